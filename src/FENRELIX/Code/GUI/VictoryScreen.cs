/*
 * Shows a trial-mode end screen that pauses the game world, lays out a title, a subtitle and five
 * bullet lines that fade in one after another, and reveals its buttons three seconds after it
 * opens. The constructor records whether the world was running before stopping it, and exitGame
 * and mainMenu use that record to decide whether to end the world. LoadContent reconfigures the
 * app-wide foreground flyers and plays the narration cue at most once per process. Update drives
 * the flyers and reveals the buttons, and it closes the screen and resumes the world as soon as
 * trial mode is off. Draw paints the flyers over the screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.GUI
{

	public class VictoryScreen : MenuScreen
	{
		/// <summary>
		/// Background image built from the "Victory_Background" asset in the constructor.
		/// </summary>
		private GUIComponentImage m_backgroundImage;
		/// <summary>
		/// Starts false and flips to true once Update has revealed the buttons, so the reveal runs
		/// a single time; LoadContent sets it back to false.
		/// </summary>
		private bool m_inputEnabled;
		/// <summary>
		/// Holds World.isRunning() from before the constructor stops the world; the exit paths only
		/// call World.end when it is true.
		/// </summary>
		private bool m_wasRunning;
		/// <summary>
		/// Static, so the narration cue plays for the first VictoryScreen of the process and not
		/// for later ones.
		/// </summary>
		private static bool m_narrationPlayed;

		public VictoryScreen(ScreenManager screenManager) : base(screenManager)
		{
			this.m_backgroundImage = MenuScreen.createBackgroundImage(this, "Victory_Background");
			this.m_drawBorder = false;
			// The back colour is black at zero opacity, so no tint covers the background image.
			this.setBackColor(Functions.setOpacity(Color.Black, 0f));
			this.GamePadButtonTextColor = Color.Black;
			this.DrawGamePadTextOutline = false;
			// The title is centred on the native X axis at y 435 and drawn in the large font.
			GUIComponentText gUIComponentText = new GUIComponentText(new Vector2(GUIConstants.NATIVE_CENTER_X, 435f));
			gUIComponentText.setText(GameDataManager.getDisplayName("TrialText1"));
			gUIComponentText.setJustification(Justification.CENTER);
			gUIComponentText.setFont(Fonts.BIG_LETTERS);
			gUIComponentText.centerVertically();
			this.addComponent(gUIComponentText);
			// The flourishes are placed after the title text is set, because their anchors come
			// from the title's measured area. The right-justified one ends at the title's left
			// edge, and the mirrored left-justified one starts at its right edge, so they frame
			// the title at any text width.
			GUIComponentImage gUIComponentImage = new GUIComponentImage(new Vector2((float)gUIComponentText.getArea().Left, gUIComponentText.getLocation().Y));
			gUIComponentImage.setTexture("GUI\\Shell\\flourish_01");
			gUIComponentImage.setJustification(Justification.RIGHT);
			gUIComponentImage.setVerticalJustification(VerticalJustification.CENTER);
			this.addComponent(gUIComponentImage);
			GUIComponentImage gUIComponentImage2 = new GUIComponentImage(new Vector2((float)gUIComponentText.getArea().Right, gUIComponentText.getLocation().Y));
			gUIComponentImage2.setTexture("GUI\\Shell\\flourish_01");
			gUIComponentImage2.setJustification(Justification.LEFT);
			gUIComponentImage2.SpriteEffects = SpriteEffects.FlipHorizontally;
			gUIComponentImage2.setVerticalJustification(VerticalJustification.CENTER);
			this.addComponent(gUIComponentImage2);
			// The subtitle sits below the title at y 520, drawn at 0.7 scale with a green outline.
			GUIComponentText gUIComponentText2 = new GUIComponentText(new Vector2(GUIConstants.NATIVE_CENTER_X, 520f));
			gUIComponentText2.setText(GameDataManager.getDisplayName("TrialText2"));
			gUIComponentText2.setJustification(Justification.CENTER);
			gUIComponentText2.setFont(Fonts.BIG_LETTERS);
			gUIComponentText2.centerVertically();
			gUIComponentText2.setScale(0.7f);
			gUIComponentText2.setOutlineColor(new Color(0, 102, 77));
			this.addComponent(gUIComponentText2);
			// Bullet text is left-justified at x 488, icons sit 36 units to its left (x 452) and
			// highlights 534 units to its right (x 1022). Each row moves down 54 units and fades
			// in 0.5 s later than the one before. For example, row 1 is at y 590 with a 0.5 s
			// delay and row 5 is at y 806 with a 2.5 s delay, so the last fade finishes at 3.0 s.
			Vector2 bulletLocation = new Vector2(488f, 590f);
			Vector2 leftColumnBump = new Vector2(-36f, 0f);
			Vector2 rightColumnBump = new Vector2(534f, 0f);
			float fadeInDelay = 0.5f;
			GUIComponentImage gUIComponentImage3 = new GUIComponentImage(bulletLocation + leftColumnBump);
			gUIComponentImage3.setTexture("GUI\\HUD\\stun");
			gUIComponentImage3.setJustification(Justification.CENTER);
			gUIComponentImage3.setScale(0.68f);
			// FadeOpacity 0 keeps the element invisible until its FadeInDelay has passed.
			gUIComponentImage3.FadeOpacity = 0f;
			gUIComponentImage3.FadeInDelay = fadeInDelay;
			gUIComponentImage3.FadeInDuration = 0.5f;
			this.addComponent(gUIComponentImage3);
			GUIComponentText component = new GUIComponentText(bulletLocation);
			component.setText(GameDataManager.getDisplayName("TrialText4"));
			component.setJustification(Justification.LEFT);
			component.setFont(Fonts.VICTORY_SCREEN_BULLET_LINE);
			component.centerVertically();
			component.setScale(0.6f);
			component.FadeOpacity = 0f;
			component.FadeInDelay = fadeInDelay;
			component.FadeInDuration = 0.5f;
			this.addComponent(component);
			// Moves to the next row: 0.5 s more delay and 54 units lower.
			fadeInDelay += 0.5f;
			bulletLocation.Y += 54f;
			GUIComponentImage gUIComponentImage4 = new GUIComponentImage(bulletLocation + rightColumnBump);
			// Only rows two and four get the trial_highlight image, centred at the right-column
			// offset.
			gUIComponentImage4.setTexture("GUI\\Shell\\trial_highlight");
			gUIComponentImage4.setJustification(Justification.CENTER);
			gUIComponentImage4.FadeOpacity = 0f;
			gUIComponentImage4.FadeInDelay = fadeInDelay;
			gUIComponentImage4.FadeInDuration = 0.5f;
			this.addComponent(gUIComponentImage4);
			GUIComponentImage gUIComponentImage5 = new GUIComponentImage(bulletLocation + leftColumnBump);
			gUIComponentImage5.setTexture("GUI\\Icons\\Icon_LevelUp");
			gUIComponentImage5.setJustification(Justification.CENTER);
			gUIComponentImage5.setScale(0.8f);
			gUIComponentImage5.FadeOpacity = 0f;
			gUIComponentImage5.FadeInDelay = fadeInDelay;
			gUIComponentImage5.FadeInDuration = 0.5f;
			this.addComponent(gUIComponentImage5);
			GUIComponentText component2 = new GUIComponentText(bulletLocation);
			component2.setText(GameDataManager.getDisplayName("TrialText5"));
			component2.setJustification(Justification.LEFT);
			component2.setFont(Fonts.VICTORY_SCREEN_BULLET_LINE);
			component2.centerVertically();
			component2.setScale(0.6f);
			component2.FadeOpacity = 0f;
			component2.FadeInDelay = fadeInDelay;
			component2.FadeInDuration = 0.5f;
			this.addComponent(component2);
			fadeInDelay += 0.5f;
			bulletLocation.Y += 54f;
			GUIComponentImage gUIComponentImage6 = new GUIComponentImage(bulletLocation + leftColumnBump);
			gUIComponentImage6.setTexture("GUI\\Icons\\Icon_Lives");
			gUIComponentImage6.setJustification(Justification.CENTER);
			gUIComponentImage6.setScale(0.8f);
			gUIComponentImage6.FadeOpacity = 0f;
			gUIComponentImage6.FadeInDelay = fadeInDelay;
			gUIComponentImage6.FadeInDuration = 0.5f;
			this.addComponent(gUIComponentImage6);
			GUIComponentText component3 = new GUIComponentText(bulletLocation);
			component3.setText(GameDataManager.getDisplayName("TrialText6"));
			component3.setJustification(Justification.LEFT);
			component3.setFont(Fonts.VICTORY_SCREEN_BULLET_LINE);
			component3.centerVertically();
			component3.setScale(0.6f);
			component3.FadeOpacity = 0f;
			component3.FadeInDelay = fadeInDelay;
			component3.FadeInDuration = 0.5f;
			this.addComponent(component3);
			fadeInDelay += 0.5f;
			bulletLocation.Y += 54f;
			GUIComponentImage gUIComponentImage7 = new GUIComponentImage(bulletLocation + rightColumnBump);
			gUIComponentImage7.setTexture("GUI\\Shell\\trial_highlight");
			gUIComponentImage7.setJustification(Justification.CENTER);
			gUIComponentImage7.FadeOpacity = 0f;
			gUIComponentImage7.FadeInDelay = fadeInDelay;
			gUIComponentImage7.FadeInDuration = 0.5f;
			this.addComponent(gUIComponentImage7);
			GUIComponentImage gUIComponentImage8 = new GUIComponentImage(bulletLocation + leftColumnBump);
			gUIComponentImage8.setTexture("GUI\\Icons\\Icon_Counter");
			gUIComponentImage8.setJustification(Justification.CENTER);
			gUIComponentImage8.setScale(0.8f);
			gUIComponentImage8.FadeOpacity = 0f;
			gUIComponentImage8.FadeInDelay = fadeInDelay;
			gUIComponentImage8.FadeInDuration = 0.5f;
			this.addComponent(gUIComponentImage8);
			GUIComponentText component4 = new GUIComponentText(bulletLocation);
			component4.setText(GameDataManager.getDisplayName("TrialText7"));
			component4.setJustification(Justification.LEFT);
			component4.setFont(Fonts.VICTORY_SCREEN_BULLET_LINE);
			component4.centerVertically();
			component4.setScale(0.6f);
			component4.FadeOpacity = 0f;
			component4.FadeInDelay = fadeInDelay;
			component4.FadeInDuration = 0.5f;
			this.addComponent(component4);
			fadeInDelay += 0.5f;
			bulletLocation.Y += 54f;
			GUIComponentImage gUIComponentImage9 = new GUIComponentImage(bulletLocation + leftColumnBump);
			gUIComponentImage9.setTexture("GUI\\Icons\\Icon_PowerShot");
			gUIComponentImage9.setJustification(Justification.CENTER);
			gUIComponentImage9.setScale(0.8f);
			gUIComponentImage9.FadeOpacity = 0f;
			gUIComponentImage9.FadeInDelay = fadeInDelay;
			gUIComponentImage9.FadeInDuration = 0.5f;
			this.addComponent(gUIComponentImage9);
			GUIComponentText component5 = new GUIComponentText(bulletLocation);
			component5.setText(GameDataManager.getDisplayName("TrialText9"));
			component5.setJustification(Justification.LEFT);
			component5.setFont(Fonts.VICTORY_SCREEN_BULLET_LINE);
			component5.centerVertically();
			component5.setScale(0.6f);
			component5.FadeOpacity = 0f;
			component5.FadeInDelay = fadeInDelay;
			component5.FadeInDuration = 0.5f;
			this.addComponent(component5);
			// Two decorative images placed outside the bullet block. Each wobbles by 6.5 units at
			// speed 0.016 and gets its own randomized wobble shift.
			GUIComponentImage gUIComponentImage10 = new GUIComponentImage(new Vector2(220f, 620f));
			gUIComponentImage10.setTexture("GUI\\Shell\\menu_squirt");
			gUIComponentImage10.setJustification(Justification.CENTER);
			gUIComponentImage10.setVerticalJustification(VerticalJustification.CENTER);
			gUIComponentImage10.WobbleDistance = 6.5f;
			gUIComponentImage10.WobbleSpeed = 0.016f;
			gUIComponentImage10.randomizeWobbleShift(30);
			this.addComponent(gUIComponentImage10);
			GUIComponentImage gUIComponentImage11 = new GUIComponentImage(new Vector2(1700f, GUIConstants.NATIVE_CENTER_Y));
			gUIComponentImage11.setTexture("GUI\\Shell\\main_menu_kid");
			gUIComponentImage11.setJustification(Justification.CENTER);
			gUIComponentImage11.setVerticalJustification(VerticalJustification.CENTER);
			gUIComponentImage11.WobbleDistance = 6.5f;
			gUIComponentImage11.WobbleSpeed = 0.016f;
			gUIComponentImage11.randomizeWobbleShift(60);
			this.addComponent(gUIComponentImage11);
			// In kiosk mode neither the Exit Game button nor the X button is created, so those
			// fields stay null; Update and the mouse branch check for null.
			if (!(bool)ConfigOptions.KioskMode)
			{
				this.m_confirmButton = createConfirmButtonOnly(this);
				this.m_confirmButton.setText(GameDataManager.getDisplayName("Exit Game"));
				// The buttons start unusable and scaled to zero, so they stay hidden and inert
				// until the three-second reveal in Update.
				this.m_confirmButton.setUseable(false);
				this.m_confirmButton.OnActivated = new System.Action(this.exitGame);
				this.m_confirmButton.setTextColor(new Color(0, 111, 18));
				this.m_confirmButton.scaleOutOverDuration(0f);
			}
			if (!(bool)ConfigOptions.KioskMode)
			{
				this.m_xButton = createButtonX(this);
				this.m_xButton.setText(GameDataManager.getDisplayName("UnlockFullGame"));
				this.m_xButton.OnActivated = new System.Action(this.buyGame);
				this.m_xButton.setUseable(false);
				this.m_xButton.setTextColor(new Color(0, 104, 142));
				this.m_xButton.scaleOutOverDuration(0f);
			}
			// The Main Menu button is created in every mode, so the screen always has a way out.
			this.m_cancelButton = createCancelButton(this);
			this.m_cancelButton.setText(GameDataManager.getDisplayName("Main Menu"));
			this.m_cancelButton.setUseable(false);
			this.m_cancelButton.OnActivated = new System.Action(this.mainMenu);
			this.m_cancelButton.setTextColor(new Color(142, 0, 0));
			this.m_cancelButton.scaleOutOverDuration(0f);
			// With the mouse enabled, the Exit Game button gets a backing texture and moves up 150
			// units, and no Y button is made. Without the mouse, a Y button is created hidden
			// instead.
			if ((bool)ConfigOptions.UseMouse)
			{
				if (this.m_confirmButton != null)
				{
					this.m_confirmButton.setNormalTexture("GUI\\Shell\\button_backing02");
					this.m_confirmButton.setSelectedTexture("GUI\\Shell\\button_backing02", GUIComponentButton.SelectionTextureType.REPLACE, Vector2.Zero);
					this.m_confirmButton.shiftLocation(new Vector2(0f, -150f));
				}
			}
			else
			{
				this.m_yButton = createButtonY(this);
				this.m_yButton.scaleOutOverDuration(0f);
			}
			// World.isRunning() must be read before World.stop(); read afterwards, m_wasRunning
			// would not reflect the state before the screen opened.
			CursorManager.show();
			this.scaleForResolution();
			this.m_wasRunning = World.isRunning();
			World.stop();
		}

		private void buyGame()
		{
		}

		private void exitGame()
		{
			// Closes this screen, ends the world only if it had been running, then shuts down the
			// whole game.
			this.ExitScreen();
			if (this.m_wasRunning)
			{
				World.end();
			}
			this.ScreenManager.Game.Exit();
		}

		private void mainMenu()
		{
			// If the world had been running, it is ended and a fresh GameStartScreen is pushed.
			// Otherwise the screen just closes and returns to whatever screen lies beneath.
			if (this.m_wasRunning)
			{
				World.end();
				GameStartScreen screen = new GameStartScreen(this.ScreenManager);
				this.ScreenManager.AddScreen(screen);
			}
			this.ExitScreen();
		}

		public override void LoadContent()
		{
			// The foreground flyers object comes from App and is not owned by this screen. It is
			// reset, activated and given the "StartScreen" settings here, and Update and Draw then
			// drive it.
			App.getForegroundFlyers().Reset();
			App.getForegroundFlyers().Active = true;
			App.getForegroundFlyers().LoadSettings("StartScreen");
			if (!VictoryScreen.m_narrationPlayed)
			{
				// The static flag is set right after the cue, so reloading this screen or opening
				// a new instance does not replay it.
				ProgressManager.playCueOnce("0-0NarrationRedux58");
				VictoryScreen.m_narrationPlayed = true;
			}
			// Clears the flag so the button reveal in Update runs again after a reload.
			this.m_inputEnabled = false;
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
			// This is checked on every frame after the base update. Once trial mode is off, the
			// screen closes and the world is unpaused and resumed, skipping the flyer update and
			// the button reveal.
			if (!ConfigOptions.TrialMode)
			{
				this.ExitScreen();
				World.unpause();
				World.resume();
				return;
			}
			App.getForegroundFlyers().Update(gameTime);
			// The three seconds after OpenTime match the end of the last bullet fade (2.5 s delay
			// + 0.5 s duration), so the buttons appear once the list has finished.
			if (!this.m_inputEnabled && FENRELIX.ScreenManager.isTimePast(this.OpenTime + 3f))
			{
				if (this.m_cancelButton != null)
				{
					this.m_cancelButton.setUseable(true);
					this.m_cancelButton.scaleInOverDuration(MenuScreen.SCALE_IN_DURATION);
				}
				if (this.m_confirmButton != null)
				{
					this.m_confirmButton.setUseable(true);
					this.m_confirmButton.scaleInOverDuration(MenuScreen.SCALE_IN_DURATION);
				}
				if (this.m_xButton != null)
				{
					this.m_xButton.setUseable(true);
					this.m_xButton.scaleInOverDuration(MenuScreen.SCALE_IN_DURATION);
				}
				// The Y button is only scaled in; its useable state is not changed here.
				if (this.m_yButton != null)
				{
					this.m_yButton.scaleInOverDuration(MenuScreen.SCALE_IN_DURATION);
				}
				this.m_inputEnabled = true;
			}
		}

		public override void Draw(GameTime gameTime)
		{
			// The flyers are drawn after the base screen so they appear over its components.
			base.Draw(gameTime);
			App.getForegroundFlyers().Draw(gameTime);
		}
	}
}
