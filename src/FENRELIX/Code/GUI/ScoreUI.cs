/*
 * Shows the hardcore-mode score HUD: a panel with banked score, high score, the pending streak
 * score and its multiplier, plus a timer bar whose fill tracks how long the current streak has
 * left. The constructor builds every image and text component and places them through
 * setScaledLocation. Update then runs each frame: it copies the main player's score values into
 * local fields, drains the streak into the banked total once the player's streak timer runs out,
 * rebuilds the texts and resizes the bar. onPointsPickedUp and onScoreMultiplierIncreased are
 * event hooks that fade texts in or start a popup, and onWorldReset zeroes the local score state.
 */
using System;
using System.Collections.Generic;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI
{
    public class ScoreUI : UISystem
    {
	    public ScoreUI(Vector2 buttonsPanelLoc)
	    {
		     // Score panel
			m_scorePanel = new GUIComponentImage( buttonsPanelLoc );
			m_scorePanel.setJustification( Justification.LEFT );
			m_scorePanel.setVerticalJustification( VerticalJustification.BOTTOM );
			m_scorePanel.setTexture("GUI\\HUD\\hud_score");
		    // Components go into m_components in construction order, and the base Draw walks that
		    // list in order, so the timer backing, bar, container and marker are drawn in that
		    // sequence.
		    m_components.Add(m_scorePanel);

		    // Timer background
			m_timerBack = new GUIComponentImage( Vector2.Zero );
			// The timer pieces and texts start at Vector2.Zero; setScaledLocation at the end of
			// the constructor moves each one to an offset from the panel location.
			m_timerBack.setTexture( "GUI\\\\HUD\\\\bonus_bar_backing" );
			m_timerBack.setJustification( Justification.LEFT );
			m_timerBack.setVerticalJustification( VerticalJustification.CENTER );
			m_components.Add( m_timerBack );

			// Timer bar
			m_timerBar = new GUIComponentImage( Vector2.Zero );
			m_timerBar.setTexture( "GUI\\\\HUD\\\\bonus_bar_red" );
			m_timerBar.setJustification( Justification.LEFT );
			m_timerBar.setVerticalJustification( VerticalJustification.CENTER );
			// The bar starts empty; Update sets its fraction from the streak time remaining.
			m_timerBar.setWidthFraction( 0.0f );
			m_components.Add( m_timerBar );

			// Timer container
			m_timerContainer = new GUIComponentImage( Vector2.Zero );
			m_timerContainer.setTexture( "GUI\\\\HUD\\\\bonus_bar_container" );
			m_timerContainer.setJustification( Justification.LEFT );
			m_timerContainer.setVerticalJustification( VerticalJustification.CENTER );
			m_components.Add( m_timerContainer );

			// Timer place
			m_timerMarker = new GUIComponentImage( Vector2.Zero );
			m_timerMarker.setTexture( "GUI\\\\HUD\\\\reload_marker" );
			m_timerMarker.setJustification( Justification.LEFT );
			m_timerMarker.setVerticalJustification( VerticalJustification.CENTER );
			// Update slides this marker to the end of the filled part of the bar and hides it when
			// no streak time is left.
			m_timerMarker.SpriteEffects = SpriteEffects.FlipHorizontally;
			m_components.Add( m_timerMarker );

			// Score text
			m_scoreText = new GUIComponentText( Vector2.Zero );
			m_scoreText.setFont( Fonts.MEDIUM_LETTERS );
			// TEXT_SCALE is the base scale here; setScale later multiplies the caller's scale by
			// it for the four score texts.
			m_scoreText.setScale( TEXT_SCALE );
		    m_scoreText.setTextColor( GUIConstants.UI_TEXT_COLOR );
			m_scoreText.setJustification( Justification.LEFT );
			// A zero-duration fade-out starts the text hidden until fadeIn or onPointsPickedUp
			// brings it in.
			m_scoreText.fadeOutOverDuration( 0.0f );
			m_scoreText.DoNotClearOnMenuExit = true;
		    m_components.Add( m_scoreText );

			// High Score text
			m_highScoreText = new GUIComponentText( Vector2.Zero );
			m_highScoreText.setFont( Fonts.SMALL_LETTERS );
			m_highScoreText.setScale( TEXT_SCALE );
			m_highScoreText.setTextColor( GUIConstants.UI_TEXT_COLOR );
			m_highScoreText.setJustification( Justification.LEFT );
			m_highScoreText.fadeOutOverDuration( 0.0f );
			m_highScoreText.DoNotClearOnMenuExit = true;
			m_components.Add( m_highScoreText );

		    // Score Addition text
			m_scoreAdditionText = new GUIComponentText( Vector2.Zero );
			m_scoreAdditionText.setFont( Fonts.MEDIUM_LETTERS );
			m_scoreAdditionText.setTextColor( GUIConstants.UI_TEXT_COLOR );
			m_scoreAdditionText.setJustification( Justification.RIGHT );
			m_scoreAdditionText.fadeOutOverDuration( 0.0f );
			m_components.Add( m_scoreAdditionText );

			// Score Multiplier text
			m_scoreMultiplierText = new GUIComponentText( Vector2.Zero );
			m_scoreMultiplierText.setFont( Fonts.MEDIUM_LETTERS );
			m_scoreMultiplierText.setTextColor( Color.Red );
            // The outline is drawn only while the multiplier is above 1; Update toggles
            // DrawOutline.
            m_scoreMultiplierText.setOutlineColor( Color.White );
			m_scoreMultiplierText.setJustification( Justification.LEFT );
			m_scoreMultiplierText.fadeOutOverDuration( 0.0f );
			m_components.Add( m_scoreMultiplierText );

			// Score Multiplier transition text
			m_scoreMultiplierTransition = new GUIComponentText( Vector2.Zero );
			m_scoreMultiplierTransition.setFont( Fonts.MEDIUM_LETTERS );
			m_scoreMultiplierTransition.setTextColor( Color.White );
			m_scoreMultiplierTransition.setJustification( Justification.CENTER );
			m_scoreMultiplierTransition.setVerticalJustification( VerticalJustification.CENTER);
			// This popup is left out of fadeIn and fadeOut, so only onScoreMultiplierIncreased,
			// show, instantShow, instantFadeOut and onWorldReset change its opacity.
			m_scoreMultiplierTransition.fadeOutOverDuration( 0.0f );
			m_components.Add( m_scoreMultiplierTransition );

			setScaledLocation(buttonsPanelLoc);
	    }

		public override void reset()
		{
			// hide clears the visible flag and starts the fade-out before the base reset walks any
			// subsystems.
			hide();
			base.reset();
		}

		public override void Update( GameTime gameTime )
		{
			base.Update( gameTime );

			Player mainPlayer = PlayerManager.getPlayer();
			// Without a unit for the main player the method stops after updating components, so
			// the texts, fields and timer bar keep their last values.
			if ( mainPlayer.getUnit() == null )
			{
				return;
			}

			// Once the player's streak timer has run out but streak points remain, they are moved
			// into the banked score in steps, so the number visibly counts up. A step is a
			// thirtieth of the streak, at least 1: a streak of 300 moves 10 points a step, and a
			// streak of 20 moves 1. While this runs, the player's own values are not read.
			if (m_streakScore > 0 && mainPlayer.ScoreTimeRemaining <= 0.0f)
			{
				// Streak finished: Bank the score
				int sizeOfTick = Math.Max( 1, Math.Abs( m_streakScore ) / 30 );
				if (m_streakScore > 0)
				{
					// Steps happen only on even frames, so a streak of 300 takes about 60 frames
					// to drain.
					if (ScreenManager.getFrame() % 2 == 0)
					{
						m_bankedScore += sizeOfTick;
						m_streakScore -= sizeOfTick;
					}

                    // The flash is restarted on every frame of draining, so it lasts until
                    // draining ends.
                    m_scoreText.flashForDuration(Color.White, 4.0f, 0.5f);
                    m_scoreText.setFlashRange(0.9f, 1.0f);

					m_lastTimeScoreTick = World.getElapsedTime();
				}
			}
			else if (!World.isPaused())
			{
				// Only while the world isn't paused do the shown values mirror the player
				// directly; once draining drives m_streakScore to 0 or below, the next update
				// lands here and resyncs.
				m_bankedScore = mainPlayer.Score;
				m_streakScore = mainPlayer.ActiveScore;
				m_streakMultiplier = mainPlayer.ScoreMultiplier;
			}

		    // The texts show only in hardcore mode while this system is visible; fadeIn or fadeOut
		    // is requested on every update, and each text is rebuilt from scratch each time.
		    if (ProgressHelper.isHardcoreMode() && m_visible)
		    {
				fadeIn();

				m_scoreText.setText(GameDataManager.getDisplayName("HudScore"));
			    m_scoreText.addText(" ");
			    m_scoreText.addNumber(m_bankedScore);

				m_highScoreText.setText(GameDataManager.getDisplayName("HudHighScore"));
				m_highScoreText.addText(" ");
				// use engine code to determine the most up-to-date high score
				int highScore = ProgressManager.getCounterValue(ProgressManager.CounterSet.HARDCORE_SCORES, World.getMap().getName());
				// check if banked score is higher than the high score
				highScore = (int)MathHelper.Max((float)m_bankedScore, (float)highScore);
				m_highScoreText.addNumber(highScore);

				m_scoreAdditionText.setText( "+" );
			    m_scoreAdditionText.addNumber(m_streakScore);

                m_scoreMultiplierText.setText( "x" );
				m_scoreMultiplierText.addNumber( m_streakMultiplier );

			    if (m_streakMultiplier == 1)
			    {
                    m_scoreMultiplierText.DrawOutline = false;
			    }
			    else
			    {
				    m_scoreMultiplierText.DrawOutline = true;
			    }

				// Multiplier 1 gives index 0 (white), 3 gives index 2, anything from 9 up clamps
				// to index 8, the last entry, and 0 or less clamps to 0.
				int colorIndex = (int)MathHelper.Clamp( m_streakMultiplier - 1, 0, MULTIPLIER_COLORS.Count - 1 );
				m_scoreMultiplierText.setTextColor(MULTIPLIER_COLORS[colorIndex]);
		    }
			else
		    {
				fadeOut();
		    }

			// While the timer runs, the shown time eases toward the player's value by a tenth of
			// the gap each update (2.0 shown, 3.0 actual gives 2.1), so a refill grows the bar
			// smoothly; once the player's time is 0 or less it snaps to that value.
			if ( mainPlayer.ScoreTimeRemaining <= 0.0f )
			{
				m_streakTimeRemaining = mainPlayer.ScoreTimeRemaining;
			}
			else
			{
				m_streakTimeRemaining = MathHelper.Lerp(m_streakTimeRemaining, mainPlayer.ScoreTimeRemaining, 0.1f);
			}

			if ( m_streakTimeRemaining > 0.0f )
			{
				// The fraction is the eased time over the length of one multiplier tick, times
				// 0.98: 1.5 left of a 3.0 tick gives 0.49.
				float currentAmount = m_streakTimeRemaining / mainPlayer.ScoreMultiplierTick * 0.98f;
				m_timerBar.setWidthFraction( currentAmount );

				// Fancy way to place the marker accurately at the 'end' of the bar
				float markerLocationX = m_timerBar.getArea().X + m_timerBar.getArea().Width * currentAmount;
				// The marker keeps its Y and moves to the bar area's left edge plus that same
				// fraction of the area's width.
				m_timerMarker.setLocation( markerLocationX, m_timerMarker.getLocation().Y );

				m_timerMarker.show();
			}
			else
			{
				m_streakTimeRemaining = mainPlayer.ScoreTimeRemaining;
				m_timerBar.setWidthFraction( 0.0f );
				m_timerMarker.hide();
			}

			// Each update grows the popup's scale by DEFAULT_ICON_SCALE;
			// onScoreMultiplierIncreased resets it to 1, so the popup swells while its 0.5 second
			// fade-out runs.
			m_scoreMultiplierTransition.ScaleModifier +=  DEFAULT_ICON_SCALE;
		}

	    public void onPointsPickedUp()
	    {
			m_scoreText.fadeInOverDuration( FADE_TIME );
			m_scoreAdditionText.fadeInOverDuration( FADE_TIME );
		    // Fades in the score and pending-addition texts and records when the pickup happened.
		    m_lastTimeScorePickedUp = World.getElapsedTime();
	    }

		public void onScoreMultiplierIncreased()
		{
			// With UI animations turned off in the options, no popup or flash is started.
			if ( !ConfigOptions.ShowUIAnimations )
			{
				return;
			}
			Vector2 location = m_scoreMultiplierText.getLocation();
			Vector2 size = m_scoreMultiplierText.getSize();
			// The popup is centred at the multiplier text's location plus its size times the
			// resolution scale divided by 2.5, and shows the player's current multiplier.
			location += size * GUIConstants.getResolutionScale() / 2.5f;
			m_scoreMultiplierTransition.setLocation( location );
			m_scoreMultiplierTransition.setText( "x" );
			m_scoreMultiplierTransition.addNumber( PlayerManager.getPlayer().ScoreMultiplier );
			// Opacity is set to full before the 0.5 second fade-out so the popup appears at once
			// and then fades; its scale is reset for Update to grow again.
			m_scoreMultiplierTransition.FadeOpacity = 1.0f;

			m_scoreMultiplierTransition.fadeOutOverDuration( 0.5f );
			m_scoreMultiplierTransition.ScaleModifier = 1.0f;

			m_scoreMultiplierText.flashForDuration( Color.White, 4.0f, 0.3f );
			m_scoreMultiplierText.setFlashRange( 0.9f, 1.0f );
		}

		public void fadeIn()
		{
			foreach ( GUIComponent component in m_components )
			{
				// The multiplier popup is skipped so the general fade does not override its own
				// fade.
				if ( component != m_scoreMultiplierTransition )
				{
					component.fadeInOverDuration( FADE_TIME );
				}
			}
		}

		public void fadeOut()
		{
			foreach ( GUIComponent component in m_components )
			{
				if ( component != m_scoreMultiplierTransition )
				{
					component.fadeOutOverDuration( FADE_TIME );
				}
			}			
		}
		
		public void setScaledLocation( Vector2 scoreLocation )
		{
			// Each offset is added to the panel location before scaling, and every component is
			// placed flush to the bottom; the timer sits at (128, -114) from the panel and the
			// marker 2 units above the timer.
			m_scorePanel.setScaledLocation( scoreLocation, GUIComponent.Flush.BOTTOM );

			Vector2 timerBarLoc = scoreLocation + new Vector2( 128.0f, -114.0f );
			m_timerBack.setScaledLocation( timerBarLoc, GUIComponent.Flush.BOTTOM );
			m_timerBar.setScaledLocation( timerBarLoc, GUIComponent.Flush.BOTTOM );
			m_timerMarker.setScaledLocation( timerBarLoc + new Vector2( 0.0f, -2.0f ), GUIComponent.Flush.BOTTOM );
			m_timerContainer.setScaledLocation( timerBarLoc, GUIComponent.Flush.BOTTOM );

            Vector2 scoreLoc = new Vector2(110.0f, -100.0f);
            m_scoreText.setScaledLocation(scoreLocation + scoreLoc, GUIComponent.Flush.BOTTOM);

            Vector2 scoreAdditionLoc = new Vector2(490.0f, -100.0f);
            m_scoreAdditionText.setScaledLocation(scoreLocation + scoreAdditionLoc, GUIComponent.Flush.BOTTOM);

            Vector2 scoreMultiplierLoc = new Vector2(494.0f, -100.0f);
            m_scoreMultiplierText.setScaledLocation(scoreLocation + scoreMultiplierLoc, GUIComponent.Flush.BOTTOM);

            Vector2 highScoreLoc = new Vector2(114.0f, -48.0f);
            m_highScoreText.setScaledLocation(scoreLocation + highScoreLoc, GUIComponent.Flush.BOTTOM);
		}

		public override void setLocation( Vector2 location )
		{
			// Routes the base location setter to the scaled placement, so m_location is not
			// updated here.
			setScaledLocation( location );
		}
		
		public void setScale( float scale )
		{
			// All components get the new scale first; the four score texts are then overwritten
			// with scale times TEXT_SCALE, so this order must stay.
			foreach ( GUIComponent component in m_components )
			{
				component.setScale( scale );
			}

			m_scoreText.setScale( scale * TEXT_SCALE );
			m_highScoreText.setScale( scale * TEXT_SCALE );
			m_scoreAdditionText.setScale( scale * TEXT_SCALE );
			m_scoreMultiplierText.setScale( scale * TEXT_SCALE );
		}
	
		public void resetResolutionScale()
		{
			foreach ( GUIComponent component in m_components )
			{
				component.resetResolutionScale();
			}
		}
		
		public void modifyScale( float modifier )
		{
			foreach ( GUIComponent component in m_components )
			{
				component.modifyScale( modifier );
			}			
		}
		
		public void instantHide()
		{
			// hide starts a FADE_TIME fade-out; the zero-duration fade-out that follows replaces
			// it.
			hide();
			instantFadeOut();
		}

		public void instantShow()
		{
			show();
			// Unlike fadeIn, this loop includes the multiplier popup.
			foreach ( GUIComponent component in m_components )
			{
				component.fadeInOverDuration( 0.0f );
			}
		}

		public override void hide()
		{
			base.hide();
			fadeOut();
		}
		
		public override void show()
		{
			base.show();
			fadeIn();
			// After showing, the popup is kept transparent and still, since fadeIn leaves it
			// alone.
			m_scoreMultiplierTransition.FadeOpacity = 0.0f;
			m_scoreMultiplierTransition.FadeSpeed = 0.0f;
		}
	
		public void instantFadeOut()
		{		
			foreach ( GUIComponent component in m_components )
			{
				component.fadeOutOverDuration( 0.0f );
			}
		}

		public void onWorldReset()
		{
			// Clears the local score state and the timer so the next Update starts from the
			// player's values; the score, addition and multiplier texts are made transparent, but
			// the high score text is not.
			m_bankedScore = 0;
			m_streakScore = 0;
			m_streakMultiplier = 1;

			m_scoreText.FadeOpacity = 0.0f;
			m_scoreAdditionText.FadeOpacity = 0.0f;
			m_scoreMultiplierText.FadeOpacity = 0.0f;

			m_scoreMultiplierTransition.FadeOpacity = 0.0f;
			m_scoreMultiplierTransition.FadeSpeed = 0.0f;
			m_scoreMultiplierTransition.ScaleModifier = 1.0f;

			m_lastTimeScorePickedUp = float.MaxValue;
			m_lastTimeScoreTick = float.MinValue;

			m_streakTimeRemaining = 0.0f;
		}

		private GUIComponentImage m_timerBack;
		private GUIComponentImage m_timerBar;
		private GUIComponentImage m_timerContainer;
		private GUIComponentImage m_timerMarker;
		private GUIComponentImage m_scorePanel;

		private GUIComponentText m_scoreText;
		private GUIComponentText m_scoreAdditionText;
		private GUIComponentText m_scoreMultiplierText;
		private GUIComponentText m_highScoreText;

		private GUIComponentText m_scoreMultiplierTransition;

	    private const float FADE_TIME = 0.25f;
	    private const float DEFAULT_ICON_SCALE = 0.25f;

		// Banked is the score not available for multiplication.  It is added to when the player
		// doesn't earn points fast enough to keep a multiplier going.
		private int m_bankedScore;
		// Streak score is the score they've earned with the current multiplier going (this value is multiplied
		// by the current multiplier for the end result.)
		private int m_streakScore;
		/// <summary>
		/// Shown after an "x"; 1 also turns off the multiplier text's outline.
		/// </summary>
		private int m_streakMultiplier;

		/// <summary>
		/// Eased copy of the player's streak time, used only to size the timer bar.
		/// </summary>
		private float m_streakTimeRemaining;

	    /// <summary>
	    /// One colour per multiplier value starting at 1; Update clamps the index into these nine
	    /// entries.
	    /// </summary>
	    private List<Color> MULTIPLIER_COLORS = new List<Color>()
	    {
		    new Color( 255, 255, 255 ),
		    new Color( 128, 255, 255 ),
		    new Color( 000, 255, 255 ),
		    new Color( 030, 255, 128 ),
		    new Color( 060, 255, 000 ),
		    new Color( 158, 203, 000 ),
		    new Color( 255, 150, 000 ),
		    new Color( 255, 013, 000 ),
		    new Color( 210, 000, 255 )
	    };

	    private float m_lastTimeScorePickedUp = float.MaxValue;
	    private float m_lastTimeScoreTick = float.MinValue;

	    const float TEXT_SCALE = 0.8f;
    }
}
