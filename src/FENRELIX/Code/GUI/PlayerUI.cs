/*
 * Draws world-space overlays for one player: a lock-on line with a target triangle, two aim spread
 * lines, a target reticle, and a use prompt made of an icon, a key letter and a label. The lines
 * and reticle are one-frame decals: show calls position and show them, and drawDecals draws and
 * then hides them, so callers must repeat the show calls every frame they want them. The target
 * triangle is hidden after each Draw, and the reticle fades out on each Update unless it is shown
 * again. setPlayer must be called before the aim, reticle and input methods, since they read
 * m_player.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Combat;

namespace FENRELIX.Code.GUI
{
	/// <summary>
	/// UI written in world units for visual clarity sitting above the player in iso
	/// </summary>
	public class PlayerUI : UISystem
	{
		/// <summary>
		/// Set only through setPlayer; the constructor leaves it null.
		/// </summary>
		private Player m_player;

		/// <summary>
		/// Not added to m_components, so it is drawn only by drawDecals, as are the two aim lines.
		/// </summary>
		private GUIComponentLine m_lockOnLine;
		private GUIComponentImage TargetIndicator { get; set; }
		private GUIComponentImage TargetReticle { get; set; }

		private GUIComponentImage m_useIcon;
		private GUIComponentText m_useIconText;
		private GUIComponentText m_useText;

		public Thing UseableThing { get; set; }
		/// <summary>
		/// Frame offset that keeps the key icon's pulse phase steady while the prompt stays up; 0
		/// means none has been taken yet.
		/// </summary>
		float m_useIconPulseOffset = 0.0f;

		private GUIComponentLine m_aimLineLeft;
		private GUIComponentLine m_aimLineRight;

		/// <summary>
		/// Every component uses world coordinates and starts hidden; the use icon texture and scale
		/// depend on the mouse option.
		/// </summary>
		public PlayerUI( Vector2 location, Map map )
		{
			// Lock On Line
			m_lockOnLine = new GUIComponentLine( Vector2.Zero, Vector2.Zero );
			m_lockOnLine.DrawTime = 0.15f;
			m_lockOnLine.useWorldLocation();
			m_lockOnLine.setTexture( "GUI\\HUD\\Target_Line_Segment" );
			m_lockOnLine.setWidth( 32 );
			m_lockOnLine.hide();

			// Target Triangle
			TargetIndicator = new GUIComponentImage( Vector2.Zero );
			TargetIndicator.setTexture( "GUI\\HUD\\Target_Indicator" );
			TargetIndicator.setJustification( Justification.CENTER );
			TargetIndicator.useWorldLocation();
			TargetIndicator.hide();
			TargetIndicator.Pulse = true;
			TargetIndicator.PulseMin = 1.0f;
			TargetIndicator.PulseMax = 1.45f;
			TargetIndicator.PulseSpeed = 0.05f;
			m_components.Add( TargetIndicator );

			// Use Icon
			m_useIcon = new GUIComponentImage( Vector2.Zero );
			if ( ConfigOptions.UseMouse )
			{
				m_useIcon.setTexture( "GUI\\BlankKey" );
				m_useIcon.setScale( 0.65f );
			}
			else
			{
				m_useIcon.setHotTexture( "GUI\\XboxController\\FaceButton_X_Color" );
				m_useIcon.setScale( 0.45f );
			}
			m_useIcon.setJustification( Justification.CENTER );
			m_useIcon.useWorldLocation();
			m_useIcon.hide();
			m_components.Add(m_useIcon);

			m_useIconText = new GUIComponentText( Vector2.Zero );
			m_useIconText.setFont( Fonts.UI_TEXT );
			m_useIconText.setTextColor( Color.Black );
			m_useIconText.setJustification( Justification.CENTER );
			m_useIconText.centerVertically();
			m_useIconText.useWorldLocation();
			m_useIconText.hide();
			m_components.Add( m_useIconText );

			m_useText = new GUIComponentText( Vector2.Zero );
			m_useText.setFont( Fonts.UI_TEXT );
			m_useText.setTextColor( Color.White );
			m_useText.setOutlineColor( GUIConstants.UI_TEXT_OUTLINE_COLOR );
			m_useText.setJustification( Justification.CENTER );
			m_useText.useWorldLocation();
			m_useText.hide();
			m_components.Add( m_useText );

			// Aim Indicators
			m_aimLineLeft = new GUIComponentLine( Vector2.Zero, Vector2.Zero );
			m_aimLineLeft.DrawTime = 0.5f;
			m_aimLineLeft.useWorldLocation();
			m_aimLineLeft.setTexture( "GUI\\HUD\\Target_Line_Segment" );
			m_aimLineLeft.setWidth( 32 );
			m_aimLineLeft.hide();

			m_aimLineRight = new GUIComponentLine( Vector2.Zero, Vector2.Zero );
			m_aimLineRight.DrawTime = 0.5f;
			m_aimLineRight.useWorldLocation();
			m_aimLineRight.setTexture( "GUI\\HUD\\Target_Line_Segment" );
			m_aimLineRight.setWidth( 32 );
			m_aimLineRight.hide();

			// Target Reticle
			TargetReticle = new GUIComponentImage( Vector2.Zero );
			TargetReticle.setTexture( "GUI\\HUD\\Target_Reticle" );
			TargetReticle.setJustification( Justification.CENTER );
			TargetReticle.useWorldLocation();
			TargetReticle.Pulse = true;
			TargetReticle.PulseMin = 0.85f;
			TargetReticle.PulseMax = 1.0f;
			TargetReticle.PulseSpeed = 0.06f;
			TargetReticle.hide();
			m_components.Add( TargetReticle );

			// Marks all listed components as in-game once they are set up.
			setLocation( location );

			markComponentsInGame();
		}

		public void setScaledLocation()
		{
		}


		/// <summary>
		/// Puts scales back to the constructor values, with 0.65 or 0.45 for the use icon by input
		/// mode, then resets resolution scaling.
		/// </summary>
		public void resetScale()
		{
			TargetIndicator.setScale( 1.0f );
			TargetIndicator.resetResolutionScale();

			TargetReticle.setScale( 1.0f );
			TargetReticle.resetResolutionScale();

			if ( ConfigOptions.UseMouse )
				m_useIcon.setScale( 0.65f );
			else
				m_useIcon.setScale( 0.45f );

			m_useIcon.resetResolutionScale();
			m_useIconText.setScale( 1.0f );
			m_useIconText.resetResolutionScale();
			m_useText.setScale( 1.0f );
			m_useText.resetResolutionScale();
		}

		/// <summary>
		/// Only the listed images and texts get the modifier; the lock-on and aim lines keep their
		/// size.
		/// </summary>
		public void modifyScale( float modifier)
		{
			TargetIndicator.modifyScale( modifier );
			TargetReticle.modifyScale( modifier );
			m_useIcon.modifyScale( modifier );
			m_useIconText.modifyScale( modifier );
			m_useText.modifyScale( modifier );
		}

		/// <summary>
		/// Does nothing when UI animations are off. The target triangle is used only with a
		/// controller, raised above the target by the Z shift of its overhead offset.
		/// </summary>
		public void showLockOnLine( Unit unit, LivingThing target )
		{
			if ( !ConfigOptions.ShowUIAnimations )
				return;

			Vector2 loc = unit.getLocation();
			Vector2 targetLoc = target.getLocation();

			m_lockOnLine.setVertices( loc, targetLoc );
			m_lockOnLine.show();

			if ( !ConfigOptions.UseMouse )
			{
				Vector2 targetIndicatorLoc = target.getLocation();
				targetIndicatorLoc.Y -= Functions.calcZShift( target.m_thingData.OverheadOffset );
				TargetIndicator.setLocation( targetIndicatorLoc );
				TargetIndicator.show();
			}
		}

		/// <summary>
		/// Same as the other overload, with an explicit point and height in place of a target
		/// thing.
		/// </summary>
		public void showLockOnLine( Unit unit, Vector2 targetLocation, float height )
		{
			if ( !ConfigOptions.ShowUIAnimations )
				return;

			Vector2 loc = unit.getLocation();

			m_lockOnLine.setVertices( loc, targetLocation );
			m_lockOnLine.show();

			if ( !ConfigOptions.UseMouse )
			{
				Vector2 targetIndicatorLoc = targetLocation;
				targetIndicatorLoc.Y -= Functions.calcZShift( height );
				TargetIndicator.setLocation( targetIndicatorLoc );
				TargetIndicator.show();
			}
		}

		public void setLockOnLineColor( Color color )
		{
			m_lockOnLine.setColor( color );
		}

		#region Other

		/// <summary>
		/// Each decal is hidden right after being drawn, so it appears only in frames where a show
		/// call ran first.
		/// </summary>
		public void drawDecals( SpriteBatch spriteBatch )
		{
			m_lockOnLine.Draw( spriteBatch );
			m_lockOnLine.hide();

			m_aimLineLeft.Draw( spriteBatch );
			m_aimLineLeft.hide();

			m_aimLineRight.Draw( spriteBatch );
			m_aimLineRight.hide();

			TargetReticle.Draw( spriteBatch );
			TargetReticle.hide();
		}

		/// <summary>
		/// Flashes the target triangle and the cursor white together with the same settings.
		/// </summary>
		public void flashTargetIndicator()
		{
			TargetIndicator.flashForDuration( Color.White, 5, 0.02f );
			CursorManager.flashForDuration( Color.White, 5, 0.02f );
		}

		/// <summary>
		/// Draws two lines of weapon range from the unit, each at half the spread on either side of
		/// the unit's angle.
		/// </summary>
		public void showAimLines( Weapon weapon )
		{
			if ( !ConfigOptions.ShowUIAnimations )
				return;

			// For example, a spread of 30 puts the lines at angle + 15 and angle - 15.
			float spread = weapon.getSpread() / 2.0f;
			PlayerUnit unit = m_player.getUnit();

			Vector2 start = unit.getLocation();
			float range = weapon.getRange();
			float length = weapon.getData().ChargeTime;

			double leftTarget = unit.getAngle() + spread;
			m_aimLineLeft.setVertices( start, Functions.shift( start, leftTarget, range ) );
			// Each line takes half the weapon's ChargeTime to draw, so a charge time of 1.0 gives
			// 0.5.
			m_aimLineLeft.DrawTime = length * .5f;
			m_aimLineLeft.show();

			double rightTarget = unit.getAngle() - spread;
			m_aimLineRight.setVertices( start, Functions.shift( start, rightTarget, range ) );
			m_aimLineRight.DrawTime = length * .5f;
			m_aimLineRight.show();

			// Targeting Triangle
			if ( !ConfigOptions.UseMouse )
			{
				// With a controller the triangle marks the unit's current target, if it has one,
				// raised by its overhead offset.
				LivingThing target = unit.getTargetThing();
				if ( target != null )
				{
					Vector2 loc = target.getLocation();
					loc.Y -= Functions.calcZShift( target.m_thingData.OverheadOffset );

					TargetIndicator.setLocation( loc );
					TargetIndicator.show();
				}
			}
		}

		/// <summary>
		/// Puts the reticle at weapon range along the weapon's angle from the unit and fades it in
		/// over 0.25; Update fades it out again unless this keeps being called.
		/// </summary>
		public void showTargetReticle( Weapon weapon )
		{
			if ( !ConfigOptions.ShowUIAnimations )
				return;

			Vector2 shift = Functions.shift( m_player.getUnit().getLocation(), weapon.getAngle(), weapon.getRange() );
			TargetReticle.setLocation( shift );
			TargetReticle.show();
			TargetReticle.fadeInOverDuration( 0.25f );
		}

		public void showUseIcon( Thing useThing )
		{
			showUseIcon( useThing, useThing.getDisplayName() );
		}

		/// <summary>
		/// Records the thing as usable, places the icon at its use location, and sets the icon
		/// texture and scale from the Use binding, scaled by 0.8.
		/// </summary>
		public void showUseIcon( Thing useThing, string text )
		{
			UseableThing = useThing;
			Vector2 loc = useThing.getUseLocation();
			m_useIcon.setLocation( loc );
			m_useIcon.show();
			m_useIcon.scaleInOverDuration( 0.1f );

			float baseScale;
			string tex = Controls.Use.getTexturePath( out baseScale );

			baseScale *= 0.8f;
			m_useIcon.setHotTexture( tex );
			m_useIcon.setScale( baseScale );

			// The blank key texture means a keyboard binding, so the key's letter is drawn on top
			// and both pulse between 0.25 and 1.0 opacity; other textures stay fully opaque.
			if ( tex == "GUI\\BlankKey" )
			{
				m_useIconText.setText( Controls.Use.getKeyString() );
				m_useIconText.setLocation( loc );
				m_useIconText.show();
				m_useIconText.scaleInOverDuration( 0.1f );

				// The offset is taken only once per showing, so repeated calls keep one phase
				// until hideUseIcon clears it.
				if ( m_useIconPulseOffset == 0 )
					m_useIconPulseOffset = GUIFlasher.getOffset( 0.02f ) - World.getFrame();

				m_useIcon.FadeOpacity = GUIFlasher.getCurrentValue( 0.25f, 1.0f, 0.02f, (int)m_useIconPulseOffset );
				m_useIconText.FadeOpacity = GUIFlasher.getCurrentValue( 0.25f, 1.0f, 0.02f, (int)m_useIconPulseOffset );
			}
			else
			{
				m_useIcon.FadeOpacity = 1.0f;
				m_useIconText.FadeOpacity = 1.0f;
			}

			// The label sits 22 world units below the icon, multiplied by the resolution scale.
			loc.Y += 22 * GUIConstants.getResolutionScale();
			m_useText.setLocation( loc );
			m_useText.setText( text );
			m_useText.show();
			m_useText.scaleInOverDuration( 0.1f );
		}

		/// <summary>
		/// Converts the screen point to world space and compares squared distances, so a distance
		/// of 10 tests against 100; a collapsed icon never counts as near.
		/// </summary>
		public bool isNearUseIcon( Vector2 screenLocation, float distance )
		{
			// A scale modifier of zero or less means the icon is collapsed, as after reset.
			if ( m_useIcon.ScaleModifier <= 0 )
				return false;

			if ( Functions.distanceSqrd( m_useIcon.getLocation(), Functions.screenToWorldLocation( screenLocation ) ) < Functions.sqr( distance ) )
				return true;

			return false;
		}

		/// <summary>
		/// Collapses all three prompt parts over 0.1, clears the usable thing and resets the pulse
		/// offset for the next showing.
		/// </summary>
		public void hideUseIcon()
		{
			m_useIcon.scaleOutOverDuration( 0.1f );
			m_useIconText.scaleOutOverDuration( 0.1f );
			m_useText.scaleOutOverDuration( 0.1f );

			UseableThing = null;
			m_useIconPulseOffset = 0;
		}

		#endregion

		#region UISystem Implementation

		/// <summary>
		/// Skips all work while hidden, so the reticle fade-out is also paused.
		/// </summary>
		public override void Update( GameTime gameTime )
		{
			if ( !m_visible )
				return;

			base.Update( gameTime );

			// The reticle fades out on every update, so it lasts only while showTargetReticle
			// keeps fading it back in.
			TargetReticle.fadeOutOverDuration( 0.1f );
		}

		public override void Draw( SpriteBatch spriteBatch )
		{
			base.Draw( spriteBatch );
			// The triangle is hidden after each draw, so it needs a lock-on or aim call every
			// frame to stay visible.
			TargetIndicator.hide();
		}

		/// <summary>
		/// Accepts input only while visible and only when it comes from this player's index.
		/// </summary>
		public override bool handleInput( InputHandler input )
		{
			if ( !m_visible )
				return false;

			if ( input.getPlayerIndex() != m_player.Index )
				return false;

			return base.handleInput( input );
		}

		#endregion

		public void setPlayer( Player player )
		{
			m_player = player;
		}

		Cursor getCursor()
		{
			return CursorManager.getCursor( m_player.Index );
		}

		public override void reset()
		{
			base.reset();
			TargetIndicator.stopFlashing();
			// A zero scale modifier collapses the use prompt, so isNearUseIcon returns false until
			// it is shown again.
			m_useIcon.ScaleModifier = 0.0f;
			m_useIconText.ScaleModifier = 0.0f;
			m_useText.ScaleModifier = 0.0f;
		}
	}
}
