/*
 * Shows a full-screen announcement over a background image: a heading with ornaments, a subtitle,
 * a five-row list of icons and text that fade in one row after another, and two wobbling pieces of
 * art. The buttons start hidden and unusable. Three seconds after the screen opens, Update makes
 * the confirm button usable and scales every created button in. The confirm button leads to
 * mainMenu, which makes sure a GameStartScreen exists before this screen exits. The constructor
 * pauses the world, and LoadContent resets the audio and starts a cue and music.
 */
using System;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI
{
    public class NewGamePlusUnlockScreen : MenuScreen
    {
        /// <summary>
        /// Name of the full-screen background texture created in the constructor.
        /// </summary>
        private const string MENU_BACKGROUND_TEXTURE = "Victory_Background";

        private GUIComponentImage m_backgroundImage;
        
        public NewGamePlusUnlockScreen(ScreenManager screenManager) : base(screenManager)
        {           
            m_backgroundImage = createBackgroundImage(this, MENU_BACKGROUND_TEXTURE);
            m_drawBorder = false;
            // A fully transparent back color leaves the background image as the only fill.
            setBackColor(Color.Black.setOpacity(0.0f));
            // Button labels are drawn in black without an outline.
            GamePadButtonTextColor = Color.Black;
            DrawGamePadTextOutline = false;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            // Text1
            GUIComponentText text1 = new GUIComponentText(new Vector2(GUIConstants.NATIVE_CENTER_X, 435));
            text1.setText(GameDataManager.getDisplayName("TrialText1"));
            text1.setJustification(Justification.CENTER);            
            text1.setFont(Fonts.BIG_LETTERS);
            text1.centerVertically();
            addComponent(text1);

            // Reads text1's area, so it must come after the text, font and vertical centering are
            // set. The left flourish is right-justified so it ends at the text's left edge, and
            // the right one is left-justified and flipped to mirror it.
            GUIComponentImage ornamentLeft = new GUIComponentImage(new Vector2(text1.getArea().Left, text1.getLocation().Y));
            ornamentLeft.setTexture("GUI\\Shell\\flourish_01");
            ornamentLeft.setJustification(Justification.RIGHT);
            ornamentLeft.setVerticalJustification(VerticalJustification.CENTER);
            addComponent(ornamentLeft);

            GUIComponentImage ornamentRight = new GUIComponentImage(new Vector2(text1.getArea().Right, text1.getLocation().Y));
            ornamentRight.setTexture("GUI\\Shell\\flourish_01");
            ornamentRight.setJustification(Justification.LEFT);
            ornamentRight.SpriteEffects = SpriteEffects.FlipHorizontally;
            ornamentRight.setVerticalJustification(VerticalJustification.CENTER);
            addComponent(ornamentRight);

            // Text2
            GUIComponentText text2 = new GUIComponentText(new Vector2(GUIConstants.NATIVE_CENTER_X, 520));
            text2.setText(GameDataManager.getDisplayName("NGPScreenLine2"));
            text2.setJustification(Justification.CENTER);
            // The subtitle gets a custom outline color and is drawn at 0.7 scale.
            text2.setOutlineColor(new Color(0, 102, 77));
            text2.setFont(Fonts.BIG_LETTERS);
            text2.centerVertically();
            text2.setScale(0.7f);
            addComponent(text2);

            // Bullet list
            const int lineNumberStart = 488;
            // Text sits at x 488 with the first row at y 590 and rows 54 apart, so the rows fall
            // at 590, 644, 698, 752 and 806. Icons sit 36 to the left at x 452, and highlights sit
            // 534 to the right at x 1022.
            const int verticalBump = 590;
            const int spaceBetweenBullets = 54;
            const int LeftColumnXBump = -36;
            const int RightColumnXBump = 534;
            // Each row uses the current delay and then adds 0.5, so the rows fade in at 0.5, 1.0,
            // 1.5, 2.0 and 2.5.
            float baseDelay = 0.5f;

            Vector2 bulletLocation = new Vector2(lineNumberStart, verticalBump);
            Vector2 leftColumnBump = new Vector2(LeftColumnXBump, 0);
            Vector2 rightColumnBump = new Vector2(RightColumnXBump, 0);
            // ++++++++++++++++++++++++++++++++++++++
            // Icon_Stun

            GUIComponentImage highlight1 = new GUIComponentImage(bulletLocation + leftColumnBump);
            highlight1.setTexture("GUI\\HUD\\stun");
            highlight1.setJustification(Justification.CENTER);
            highlight1.setScale(0.68f);            
            // Every list item starts fully transparent and fades in over 0.5 once its row's delay
            // passes.
            highlight1.FadeOpacity = 0.0f;
            highlight1.FadeInDelay = baseDelay;
            highlight1.FadeInDuration = 0.5f;
            addComponent(highlight1);

            GUIComponentText identifier1 = new GUIComponentText(bulletLocation);
            identifier1.setText(GameDataManager.getDisplayName("NGPScreenLine3"));
            identifier1.setJustification(Justification.LEFT);
            identifier1.setFont(Fonts.VICTORY_SCREEN_BULLET_LINE);
            identifier1.centerVertically();
            identifier1.setScale(0.6f);
            identifier1.FadeOpacity = 0.0f;
            identifier1.FadeInDelay = baseDelay;
            identifier1.FadeInDuration = 0.5f;
            addComponent(identifier1);
            baseDelay += 0.5f;

            // ++++++++++++++++++++++++++++++++++++++
            // Icon_LevelUp
            bulletLocation.Y = bulletLocation.Y + leftColumnBump.Y + spaceBetweenBullets;

            // Highlights appear only on the second and fourth rows, in the right column. They keep
            // their default scale.
            GUIComponentImage highlight2 = new GUIComponentImage(bulletLocation + rightColumnBump);
            highlight2.setTexture("GUI\\Shell\\trial_highlight");
            highlight2.setJustification(Justification.CENTER);
            
            highlight2.FadeOpacity = 0.0f;
            highlight2.FadeInDelay = baseDelay;
            highlight2.FadeInDuration = 0.5f;
            addComponent(highlight2);

            GUIComponentImage UI1 = new GUIComponentImage(bulletLocation + leftColumnBump);
            UI1.setTexture("GUI\\Icons\\Icon_LevelUp");
            UI1.setJustification(Justification.CENTER);
            UI1.setScale(0.8f);
            UI1.FadeOpacity = 0.0f;
            UI1.FadeInDelay = baseDelay;
            UI1.FadeInDuration = 0.5f;
            addComponent(UI1);

            GUIComponentText identifier2 = new GUIComponentText(bulletLocation);
            identifier2.setText(GameDataManager.getDisplayName("NGPScreenLine4"));
            identifier2.setJustification(Justification.LEFT);
            identifier2.setFont(Fonts.VICTORY_SCREEN_BULLET_LINE);
            identifier2.centerVertically();
            identifier2.setScale(0.6f);
            identifier2.FadeOpacity = 0.0f;
            identifier2.FadeInDelay = baseDelay;
            identifier2.FadeInDuration = 0.5f;
            addComponent(identifier2);
            // leftColumnBump.Y is 0, so each row advance is just spaceBetweenBullets.
            baseDelay += 0.5f;

            // ++++++++++++++++++++++++++++++++++++++
            // Icon_Lives
            bulletLocation.Y = bulletLocation.Y + leftColumnBump.Y + spaceBetweenBullets;

            GUIComponentImage UI3 = new GUIComponentImage(bulletLocation + leftColumnBump);
            UI3.setTexture("GUI\\Icons\\Icon_Lives");
            UI3.setJustification(Justification.CENTER);
            UI3.setScale(0.8f);
            UI3.FadeOpacity = 0.0f;
            UI3.FadeInDelay = baseDelay;
            UI3.FadeInDuration = 0.5f;
            addComponent(UI3);

            GUIComponentText identifier3 = new GUIComponentText(bulletLocation);
            identifier3.setText(GameDataManager.getDisplayName("NGPScreenLine5"));
            identifier3.setJustification(Justification.LEFT);
            identifier3.setFont(Fonts.VICTORY_SCREEN_BULLET_LINE);
            identifier3.centerVertically();
            identifier3.setScale(0.6f);
            identifier3.FadeOpacity = 0.0f;
            identifier3.FadeInDelay = baseDelay;
            identifier3.FadeInDuration = 0.5f;
            addComponent(identifier3);
            baseDelay += 0.5f;

            // ++++++++++++++++++++++++++++++++++++++
            // Icon_Counter
            bulletLocation.Y = bulletLocation.Y + leftColumnBump.Y + spaceBetweenBullets;

            GUIComponentImage highlight4 = new GUIComponentImage(bulletLocation + rightColumnBump);
            highlight4.setTexture("GUI\\Shell\\trial_highlight");
            highlight4.setJustification(Justification.CENTER);
            
            highlight4.FadeOpacity = 0.0f;
            highlight4.FadeInDelay = baseDelay;
            highlight4.FadeInDuration = 0.5f;
            addComponent(highlight4);

            GUIComponentImage UI2 = new GUIComponentImage(bulletLocation + leftColumnBump);
            UI2.setTexture("GUI\\Icons\\Icon_Counter");
            UI2.setJustification(Justification.CENTER);
            UI2.setScale(0.8f);
            UI2.FadeOpacity = 0.0f;
            UI2.FadeInDelay = baseDelay;
            UI2.FadeInDuration = 0.5f;
            addComponent(UI2);

            GUIComponentText identifier4 = new GUIComponentText(bulletLocation);
            identifier4.setText(GameDataManager.getDisplayName("NGPScreenLine6"));
            identifier4.setJustification(Justification.LEFT);
            identifier4.setFont(Fonts.VICTORY_SCREEN_BULLET_LINE);
            identifier4.centerVertically();
            identifier4.setScale(0.6f);
            identifier4.FadeOpacity = 0.0f;
            identifier4.FadeInDelay = baseDelay;
            identifier4.FadeInDuration = 0.5f;
            addComponent(identifier4);
            baseDelay += 0.5f;

            // ++++++++++++++++++++++++++++++++++++++
            // Icon_PowerShot
            bulletLocation.Y = bulletLocation.Y + leftColumnBump.Y + spaceBetweenBullets;

            GUIComponentImage UI4 = new GUIComponentImage(bulletLocation + leftColumnBump);
            UI4.setTexture("GUI\\Icons\\Icon_PowerShot");
            UI4.setJustification(Justification.CENTER);
            UI4.setScale(0.8f);
            UI4.FadeOpacity = 0.0f;
            UI4.FadeInDelay = baseDelay;
            UI4.FadeInDuration = 0.5f;
            addComponent(UI4);

            GUIComponentText identifier5 = new GUIComponentText(bulletLocation);
            identifier5.setText(GameDataManager.getDisplayName("NGPScreenLine7"));
            identifier5.setJustification(Justification.LEFT);
            identifier5.setFont(Fonts.VICTORY_SCREEN_BULLET_LINE);
            identifier5.centerVertically();
            identifier5.setScale(0.6f);
            identifier5.FadeOpacity = 0.0f;
            identifier5.FadeInDelay = baseDelay;
            identifier5.FadeInDuration = 0.5f;
            // The last row adds no further delay.
            addComponent(identifier5);

            // Wobbling side art
            GUIComponentImage squirt = new GUIComponentImage(new Vector2(220, 620));
            squirt.setTexture("GUI\\Shell\\menu_squirt");
            squirt.setJustification(Justification.CENTER);
            squirt.setVerticalJustification(VerticalJustification.CENTER);
            // Both pieces of art share the same wobble distance and speed, but each gets its own
            // argument to randomizeWobbleShift.
            squirt.WobbleDistance = 6.5f;
            squirt.WobbleSpeed = 0.016f;
            squirt.randomizeWobbleShift(30);
            addComponent(squirt);

            GUIComponentImage kid = new GUIComponentImage(new Vector2(1700, GUIConstants.NATIVE_CENTER_Y));
            kid.setTexture("GUI\\Shell\\main_menu_kid");
            kid.setJustification(Justification.CENTER);
            kid.setVerticalJustification(VerticalJustification.CENTER);
            kid.WobbleDistance = 6.5f;
            kid.WobbleSpeed = 0.016f;
            kid.randomizeWobbleShift(60);
            addComponent(kid);

            // Continue button

            m_confirmButton = createConfirmButtonOnly(this);
            m_confirmButton.setText(GameDataManager.getDisplayName("Main Menu"));           
            // Starts unusable and scaled out with zero duration, so it is hidden at once. Update
            // enables it after three seconds.
            m_confirmButton.setUseable(false);
            m_confirmButton.OnActivated = mainMenu;
            m_confirmButton.setTextColor(new Color(0, 111, 18));
            m_confirmButton.scaleOutOverDuration(0);
            // Without the mouse, the cancel, X and Y buttons are created and scaled out too.
            // Cancel and X are also made unusable and cleared, while Y is only scaled out.
            if (!ConfigOptions.UseMouse)
            {
                m_cancelButton = createCancelButton(this);
                m_cancelButton.setUseable(false);
                m_cancelButton.clear();
                m_cancelButton.scaleOutOverDuration(0);

                m_xButton = createButtonX(this);
                m_xButton.setUseable(false);
                m_xButton.clear();
                m_xButton.scaleOutOverDuration(0);

                m_yButton = createButtonY(this);
                m_yButton.scaleOutOverDuration(0);
            }

            scaleForResolution();
            // Nothing in this class resumes the world.
            World.pause();
            
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // Audio is reset before fading in, so the cue and music start from a clean state.
            AudioManager.Reset();
            AudioManager.fadeIn(0.5f);
            AudioManager.PlayCue("ObejectiveComplete");
            AudioManager.playMusic("TownMusicRough");
        }

        private void mainMenu()
        {
            // Screens are looked up by the type's full name string. A new GameStartScreen is added
            // only if none exists, and it is added before this screen exits.
            Type gameStartType = typeof (GameStartScreen);
            if (!ScreenManager.hasScreen(gameStartType.ToString()))
            {
                GameStartScreen gameStartScreen = new GameStartScreen(ScreenManager);
                ScreenManager.AddScreen(gameStartScreen);
            }

            ExitScreen();
        }
        
        #region Update and Draw
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Once three seconds have passed, this block runs on every later Update, so the button
            // calls repeat each frame. The null checks are needed because cancel, X and Y are only
            // created here when the mouse is off.
            if (ScreenManager.isTimePast(OpenTime + 3f))
            {                
                m_confirmButton.setUseable(true);
                m_confirmButton.scaleInOverDuration(SCALE_IN_DURATION);

                if (m_cancelButton != null)
                {
                    m_cancelButton.scaleInOverDuration(SCALE_IN_DURATION);
                }
                if (m_xButton != null)
                {
                    m_xButton.scaleInOverDuration(SCALE_IN_DURATION);
                }
                if (m_yButton != null)
                {
                    m_yButton.scaleInOverDuration(SCALE_IN_DURATION);
                }

                if (ConfigOptions.UseMouse)
                {
                    // In mouse mode the cursor is shown only after the buttons appear.
                    CursorManager.show();
                }
            }
        }
        #endregion Update and Draw
    }
}
