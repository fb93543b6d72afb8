/*
 * Draws the player's stats HUD: a panel with a layered health bar, an experience bar with optional
 * level text, and two rows of flask icons for the ammo of the consumable and special weapons.
 * Update reads the player's unit each frame, sets the bar widths, picks the health bar color by
 * health fraction, and shows, hides or red-flashes the ammo rows. show and hide pair base
 * visibility with a FADE_TIME fade, while the instant variants use zero-length fades. On intro
 * maps the whole HUD stays hidden until the unit is first below full health.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Combat;

namespace FENRELIX.Code.GUI
{
	/// <summary>
	/// HUD system to display health, experience, and ammo for the player
	/// </summary>
	public class HealthUI : UISystem
	{
		/// <summary>
		/// Background image; it is the only component placed at the location passed to the
		/// constructor or to setScaledLocation.
		/// </summary>
		private GUIComponentImage m_panel;

		/// <summary>
		/// The four health images share one position (see setScaledLocation), so backing, damage
		/// bar, live bar and frame overlap.
		/// </summary>
		private GUIComponentImage m_hpBack;
		/// <summary>
		/// Width follows getHealthMeterFraction, which can differ from the live bar's
		/// getHealthFraction.
		/// </summary>
		private GUIComponentImage m_hpBarDamage;
		private GUIComponentImage m_hpBar;
		private GUIComponentImage m_hpContainer;

		private GUIComponentImage m_xpBack;
		private GUIComponentImage m_xpBar;
		private GUIComponentImage m_xpContainer;
		private GUIComponentImage m_xpText;
		private GUIComponentText m_xpValueText;
		/// <summary>
		/// Experience snapshot taken on reset and refreshed every Update.
		/// </summary>
		private int m_currentXp;

		private List<GUIComponentImage> m_weaponImages = new List<GUIComponentImage>();
		private GUIComponentImageStack m_healthAmmo;
		private GUIComponentImageStack m_specialAmmo;

		private const float SCALE = 1f;
		private const float FADE_TIME = 0.25f;

		/// <summary>
		/// Latches once the unit drops below max health on an intro map; cleared by reset and
		/// instantHide.
		/// </summary>
		bool m_hasTakenDamage;

		public HealthUI( Vector2 location )
		{
			// Panel

			m_panel = new GUIComponentImage( location );
			m_panel.setTexture( "GUI\\HUD\\hud_stats" );
			m_panel.setJustification( Justification.LEFT );
			m_panel.setVerticalJustification( VerticalJustification.TOP );
			m_panel.setScale( SCALE );
			m_components.Add( m_panel );

			// Hp

			m_hpBack = new GUIComponentImage( Vector2.Zero );
			m_hpBack.setTexture( "GUI\\\\HUD\\\\hp_backing" );
			m_hpBack.setJustification( Justification.LEFT );
			m_components.Add( m_hpBack );

			m_hpBarDamage = new GUIComponentImage( Vector2.Zero );
			m_hpBarDamage.setTexture( "GUI\\\\HUD\\\\hp_bar_damage" );
			m_hpBarDamage.setJustification( Justification.LEFT );
			// Bars start at zero width until the first Update with a live unit sets their
			// fractions.
			m_hpBarDamage.setWidthFraction( 0 );
			m_components.Add( m_hpBarDamage );

			m_hpBar = new GUIComponentImage( Vector2.Zero );
			m_hpBar.setTexture( "GUI\\\\HUD\\\\hp_bar_green" );
			m_hpBar.setJustification( Justification.LEFT );
			m_hpBar.setWidthFraction( 0 );
			m_components.Add( m_hpBar );

			m_hpContainer = new GUIComponentImage( Vector2.Zero );
			m_hpContainer.setTexture( "GUI\\\\HUD\\\\hp_container" );
			m_hpContainer.setJustification( Justification.LEFT );
			m_components.Add( m_hpContainer );

			// XP

			m_xpBack = new GUIComponentImage( Vector2.Zero );
			m_xpBack.setTexture( "GUI\\\\HUD\\\\xp_backing" );
			m_xpBack.setJustification( Justification.LEFT );
			m_components.Add( m_xpBack );

			m_xpBar = new GUIComponentImage( Vector2.Zero );
			m_xpBar.setTexture( "GUI\\\\HUD\\\\xp_bar2" );
			m_xpBar.setJustification( Justification.LEFT );
			m_xpBar.setWidthFraction( 0 );
			m_components.Add( m_xpBar );

			m_xpContainer = new GUIComponentImage( Vector2.Zero );
			m_xpContainer.setTexture( "GUI\\\\HUD\\\\xp_container" );
			m_xpContainer.setJustification( Justification.LEFT );
			m_components.Add( m_xpContainer );

			m_xpText = new GUIComponentImage( Vector2.Zero );
			m_xpText.setTexture( "GUI\\\\HUD\\\\xp" );
			m_xpText.setJustification( Justification.RIGHT );
			m_xpText.setVerticalJustification( VerticalJustification.TOP );
			m_components.Add( m_xpText );

			// The numeric text exists only when the option is on at construction, so every later
			// use checks it for null.
			if ( ConfigOptions.XpValueDisplay )
			{
				m_xpValueText = new GUIComponentText( Vector2.Zero );
				m_xpValueText.setFont( Fonts.SMALL_LETTERS );
				m_xpValueText.setScale( 0.65f );
				m_xpValueText.setTextColor( Color.White );
				m_xpValueText.setJustification( Justification.LEFT );
				m_xpValueText.centerVertically();
				m_components.Add( m_xpValueText );
			}

			// Ammo

			m_healthAmmo = new GUIComponentImageStack( Vector2.Zero );
			m_healthAmmo.setTexture( "GUI\\Icons\\Icon_Flask" );
			// Glow image handed to the stack as the underlay for its split index, which Update
			// sets to the current ammo count.
			m_healthAmmo.SplitIndexUnderlay = AssetManager.getTexture( "GUI\\Icons\\Icon_Flask_Glow2" );
			m_healthAmmo.StackDirection = GUIComponentImageStack.Direction.Horizontal;
			m_healthAmmo.setJustification( Justification.LEFT );
			m_healthAmmo.setVerticalJustification( VerticalJustification.BOTTOM );
			m_healthAmmo.setScale( 0.55f );
			m_healthAmmo.Spacing = 25;
			// Dark, mostly opaque tint passed as the stack's second color; the split index is what
			// separates it from the normal icons.
			m_healthAmmo.SecondColor = new Color( 0, 0, 0, .8f );
			m_components.Add( m_healthAmmo );

			m_specialAmmo = new GUIComponentImageStack( Vector2.Zero );
			m_specialAmmo.setTexture( "GUI\\Icons\\Icon_FlaskRed" );
			m_specialAmmo.SplitIndexUnderlay = AssetManager.getTexture( "GUI\\Icons\\Icon_FlaskRed_Glow2" );
			m_specialAmmo.StackDirection = GUIComponentImageStack.Direction.Horizontal;
			m_specialAmmo.setJustification( Justification.LEFT );
			m_specialAmmo.setVerticalJustification( VerticalJustification.BOTTOM );
			m_specialAmmo.setScale( 0.55f );
			m_specialAmmo.Spacing = 23;
			m_specialAmmo.SecondColor = new Color( 0, 0, 0, .8f );
			m_components.Add( m_specialAmmo );

			// Every component starts fully faded out, so nothing appears until show or fadeIn
			// runs.
			instantFadeOut();

			setScaledLocation( location );
		}

		/// <summary>
		/// Stops any ammo flash still running, then hides at once and clears the damage latch
		/// through instantHide.
		/// </summary>
		public void onWorldReset()
		{
			m_healthAmmo.stopFlashing();
			m_specialAmmo.stopFlashing();
			instantHide();
		}

		public override void reset()
		{
			hide();

			// Takes a fresh experience value and clears the latch, so the intro map gating starts
			// over.
			m_currentXp = ProgressHelper.getExperience();
			m_hasTakenDamage = false;

			base.reset();
		}

		public override void Update( GameTime gameTime )
		{
			base.Update( gameTime );

			Player player = PlayerManager.getPlayer();
			PlayerUnit playerUnit = player.getUnit();

			// Without a unit nothing is updated, and components keep their last values.
			if ( playerUnit == null )
				return;

			// Set visibility of the stat onscreen
			//
			// On the Prologue map, prior to getting hurt show only the XP
            //
			if ( playerUnit.getMap().isIntro() )
			{
				// On intro maps the first moment below full health sets the latch, and from then
				// on the stats show as usual.
				if ( !playerUnit.isAtMaxHealth() )
					m_hasTakenDamage = true;

				if ( !m_hasTakenDamage )
				{
					hide();
					return;
				}
			}

			// Setting current hp and xp
			float barHpPercentage = playerUnit.getHealthFraction();
			// Fractions run from 0 (empty) to 1 (full width).
			m_hpBar.setWidthFraction(barHpPercentage);
			m_hpBarDamage.setWidthFraction(playerUnit.getHealthMeterFraction());

			// The fraction picks the texture: with a threshold of 0.25, a fraction of 0.2 gives
			// red, 0.6 gives yellow, and only exactly 1.0 gives green.
			if ( barHpPercentage < playerUnit.m_lifeData.LowHealthThreshold )
				m_hpBar.setTexture( "GUI\\HUD\\hp_bar_red" );
			else if ( barHpPercentage < 1.0f )
				m_hpBar.setTexture( "GUI\\HUD\\hp_bar_yellow" );
			else
				m_hpBar.setTexture( "GUI\\HUD\\hp_bar_green" );

			// Setting the text XP and Levelup indicators
			int xp = ProgressHelper.getExperience();
			m_currentXp = xp;
			int nextLevelXp = player.getNextLevelExperience();
			// Float casts keep this from becoming integer division: 150 of 300 experience gives
			// 0.5 rather than 0.
			float xpPercent = (float)xp / (float)nextLevelXp;
			
			m_xpBar.setWidthFraction( xpPercent );
			// Builds text such as "Lvl 3  (150 / 300)".
			if ( m_xpValueText != null )
			{
				m_xpValueText.setText( "Lvl ");
				m_xpValueText.addNumber(ProgressHelper.getExperienceLevel());
				m_xpValueText.addText("  (");
				m_xpValueText.addNumber(ProgressHelper.getExperience() );
				m_xpValueText.addText(" / ");
				m_xpValueText.addNumber( nextLevelXp );
				m_xpValueText.addText(")");
			}

			// Update ammo for equipped weapons
			Weapon healthWeapon = playerUnit.getEquippedWeapon( Weapon.SlotType.CONSUMABLE );
			if ( healthWeapon != null )
			{
				int currentAmmo = healthWeapon.getAmmo();

				m_healthAmmo.show();
				// With 2 ammo and MaxAmmo 5, the stack draws five flasks and its split index falls
				// after the second.
				m_healthAmmo.ColorSplitIndex = currentAmmo;
				m_healthAmmo.NumImages = healthWeapon.getData().MaxAmmo;

				// Flashes red only on the first frame of a trigger press with an empty weapon that
				// did not fire this frame, so holding the trigger gives one flash, not a stream.
				if ( currentAmmo == 0 && healthWeapon.getFramesTriggerHeldFor() == 1 && healthWeapon.getLastFireFrame() != World.getFrame() )
				{
					m_healthAmmo.flashForDuration( Color.Red, 1.0f, 0.2f );
					m_healthAmmo.setFlashRange( 0.9f, 0.9f );
				}
			}
			else m_healthAmmo.hide();

			Weapon specialWeapon = playerUnit.getEquippedWeapon( Weapon.SlotType.SPECIAL );
			if ( specialWeapon != null )
			{
				int currentAmmo = specialWeapon.getAmmo();

				m_specialAmmo.show();
				m_specialAmmo.ColorSplitIndex = currentAmmo;
				m_specialAmmo.NumImages = specialWeapon.getData().MaxAmmo;

				if ( currentAmmo == 0 && specialWeapon.getFramesTriggerHeldFor() == 1 && specialWeapon.getLastFireFrame() != World.getFrame() )
				{
					m_specialAmmo.flashForDuration( Color.Red, 1.0f, 0.2f );
					m_specialAmmo.setFlashRange( 0.9f, 0.9f );
				}
			}
			else 
				m_specialAmmo.hide();

			base.Update( gameTime );
		}

		public void fadeIn()
		{
			foreach ( GUIComponent component in m_components )
				component.fadeInOverDuration( FADE_TIME );
		}

		public void fadeOut()
		{
			foreach ( GUIComponent component in m_components )
				component.fadeOutOverDuration( FADE_TIME );
		}

		/// <summary>
		/// Only the panel uses the given location; the bars, labels and flask rows use fixed
		/// coordinates, all flush to the top.
		/// </summary>
		public void setScaledLocation( Vector2 location )
		{
			m_panel.setScaledLocation( location, GUIComponent.Flush.TOP );

			// Works out to (102, 66); the experience block below is at (152, 122).
			Vector2 HP_POSITION = new Vector2( 102, 266 - 200 );
			m_hpBack.setScaledLocation( HP_POSITION, GUIComponent.Flush.TOP );
			m_hpBarDamage.setScaledLocation( HP_POSITION, GUIComponent.Flush.TOP );
			m_hpBar.setScaledLocation( HP_POSITION, GUIComponent.Flush.TOP );
			m_hpContainer.setScaledLocation( HP_POSITION, GUIComponent.Flush.TOP );

			Vector2 XP_POSITION = new Vector2( 152, 322 - 200 );
			m_xpBack.setScaledLocation( XP_POSITION, GUIComponent.Flush.TOP );
			m_xpBar.setScaledLocation( XP_POSITION, GUIComponent.Flush.TOP );
			m_xpContainer.setScaledLocation( XP_POSITION, GUIComponent.Flush.TOP );
			// Puts the experience label at (160, 128), and the value text below at (177, 142).
			m_xpText.setScaledLocation( XP_POSITION.X + 8, XP_POSITION.Y + 6, GUIComponent.Flush.TOP );
			if ( m_xpValueText != null )
				m_xpValueText.setScaledLocation( XP_POSITION.X + 25, XP_POSITION.Y + 20, GUIComponent.Flush.TOP );

			// The consumable flasks start at x 122 and the special flasks at x 272, on the same
			// row.
			m_healthAmmo.setScaledLocation( new Vector2(122, 220), GUIComponent.Flush.TOP );
			m_specialAmmo.setScaledLocation( new Vector2( 272, 220 ), GUIComponent.Flush.TOP );
		}

		public override void setLocation( Vector2 location )
		{
			setScaledLocation( location );
		}

		/// <summary>
		/// Applies the scale to all components, then puts the flask rows and the experience value
		/// text back to their fixed scales, so the given scale has no effect on them.
		/// </summary>
		public void setScale( float scale )
		{
            foreach (GUIComponent component in m_components)
                component.setScale(scale);

            // Since the scale is very small for this component, scale this up to 
            // fit the insides nicely
            m_healthAmmo.setScale(0.55f);
            m_specialAmmo.setScale(0.55f);

            if (m_xpValueText != null)
                m_xpValueText.setScale( 0.65f );
			
		}

        public void resetResolutionScale()
        {
            foreach (GUIComponent component in m_components)
                component.resetResolutionScale();

            m_healthAmmo.resetResolutionScale();
            m_specialAmmo.resetResolutionScale();

            if ( m_xpValueText != null )
                m_xpValueText.resetResolutionScale();
        }

		/// <summary>
		/// Passes the modifier to every component, with no special case for the flasks or text.
		/// </summary>
		public void modifyScale( float modifier )
		{
			foreach ( GUIComponent component in m_components )
				component.modifyScale( modifier );
		}

		/// <summary>
		/// Instantly hides the panel and components, without fade transitions
		/// </summary>
		public void instantHide()
		{
			// hide starts a timed fade and instantFadeOut then cuts it to zero length; the order
			// matters so the zero-length fade is the last one set.
			hide();
			instantFadeOut();

			// Clearing the latch means the intro map hides the HUD again until the unit is hurt
			// anew.
			m_hasTakenDamage = false;
		}

		/// <summary>
		/// Instantly shows the panel and components, without fade transitions
		/// </summary>
		public void instantShow()
		{
			// A zero-length fade-in makes the components fully visible in the same frame.
			show();

			foreach ( GUIComponent component in m_components )
				component.fadeInOverDuration( 0.0f );
		}

		/// <summary>
		/// Every path that hides the HUD, including the intro check in Update, also fades it over
		/// FADE_TIME.
		/// </summary>
		public override void hide()
		{
			base.hide();
			fadeOut();

		}

		public override void show()
		{
			base.show();
			fadeIn();
		}

		/// <summary>
		/// A zero-length fade-out makes the components invisible at once without changing base
		/// visibility.
		/// </summary>
		public void instantFadeOut()
		{
			foreach ( GUIComponent component in m_components )
				component.fadeOutOverDuration( 0.0f );
		}
	}
}
