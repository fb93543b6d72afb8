/*
 * A menu screen offers Continue, New Game and Casual Mode, plus New Game Plus and Hardcore Mode
 * once story mode has been completed at least once. A side panel shows the name and description of
 * the selected option. Each option's handler may first open a confirmation dialog. On confirmation
 * it resets or adjusts progress state, sets m_start, switches to a timed fade, and exits both this
 * screen and the screen it was opened from. When the exit runs, onExit sees m_start and calls
 * startGame, which picks a start map and asks World to begin it, while Back leaves m_start false
 * so no game is started.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX;
using FENRELIX.Code.Players;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.GUI
{
    public class StoryStartScreen : MainMenuScreen
    {
        /// <summary>
        /// Only the confirmed-start handlers set this; onExit reads it to choose between launching
        /// the game and simply returning to the previous menu.
        /// </summary>
        private bool m_start;
        /// <summary>
        /// This is the screen this one was opened from; it is exited together with this one when a
        /// game starts, so it does not remain under the game.
        /// </summary>
        private MenuScreen m_originScreen;

        private GUIComponentImage m_descriptionPanel;
        private GUIComponentText m_name;
        private GUIComponentTextBox m_description;

        /// <summary>
        /// This is the length in seconds of the fade used when a game starts. The setter clamps
        /// only the lower end, so -2 becomes 0 and 3 stays 3.
        /// </summary>
        private static Tweakable<float> m_startScreenFadeTime = 1.5f;
        public static Tweakable<float> StartScreenFadeTime
        {
            get { return m_startScreenFadeTime; }
            set { m_startScreenFadeTime = MathHelper.Clamp(value, 0, float.MaxValue); }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public StoryStartScreen(ScreenManager screenManager, MenuScreen originScreen)
            : base(screenManager)
        {
            m_originScreen = originScreen;
            // The screen starts with the standard transition so that leaving with Back does not
            // fade to black; each start handler turns the custom transition on.
            UseCustomTransition = false;
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            
            // Only after a start option, and only while transitioning off, is the back buffer
            // darkened. It is drawn after base.Draw so it covers the menu, and the amount is 255
            // minus TransitionAlpha, so it moves opposite to the screen's own alpha.
            if (UseCustomTransition && ScreenState == ScreenState.TransitionOff && TransitionPosition > 0f)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }
        
        protected override void createComponents()
        {
            m_titleText = createTitleText(this);
            m_titleText.setLocation(new Vector2(GUIConstants.NATIVE_CENTER_X, 172));
            m_titleText.setText(GameDataManager.getDisplayName("StoryStartScreenTitle"));

            Vector2 location = getOptionStartLocation();
            GUIComponentButton continueButton=null;

            // Continue appears only when canContinue holds. The location advances either way, so
            // the other buttons keep the same positions whether or not Continue is shown.
            if (canContinue())
            {
                continueButton = createOptionButton(GameDataManager.getDisplayName("Continue"), location,
                    new System.Action(pressContinue));
                continueButton.setGamepadButton(Microsoft.Xna.Framework.Input.Buttons.Start);
            }
            location.Y += OPTION_BUTTON_SPACING;
            
            GUIComponentButton newGameButton = createOptionButton(GameDataManager.getDisplayName("New Game"), location,
                                                                new System.Action(pressNewGame));
            location.Y += OPTION_BUTTON_SPACING;

            createOptionButton(GameDataManager.getDisplayName("CasualMode"), location,
                                                               new System.Action(pressCasualMode));

            location.Y += OPTION_BUTTON_SPACING;

            // New Game Plus and Hardcore Mode are added only when the story completion counter is
            // at least 1, for example after one finished playthrough.
            if (ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.STORY_MODE_COMPLETIONS) >= 1)
            {
                createOptionButton(GameDataManager.getDisplayName("New Game Plus"), location,
                                                       new System.Action(pressNewGamePlus));
                location.Y += OPTION_BUTTON_SPACING;

                createOptionButton(GameDataManager.getDisplayName("HardcoreMode"), location,
                                                       new System.Action(pressHardcoreMode));
            }
            // The same test as above is repeated here because continueButton is still null when
            // Continue was not created, so New Game is selected instead.
            if (canContinue())
                selectComponent(continueButton);
            else
                selectComponent(newGameButton);

			// The confirm prompt is shown only for gamepad or keyboard play; mouse users click the
			// option buttons directly.
			if (!ConfigOptions.UseMouse)
				createConfirmButton(this);

			GUIComponentButton backButton = createCancelButton(this);
			backButton.setText(GameDataManager.getDisplayName("Shell_Back"));
			backButton.OnActivated = new System.Action(ExitScreen);
			backButton.setPressSound("MenuBack");

            // The panel texture is flipped on both axes. The name and description are placed at
            // fixed native coordinates on top of it, and Update fills them in.
            m_descriptionPanel = new GUIComponentImage(new Vector2(1594, 582));
            m_descriptionPanel.setScale(1.00f);
            m_descriptionPanel.setTexture("Backgrounds\\Screen_Map_Infopanel");
            m_descriptionPanel.setJustification(Justification.CENTER);
            m_descriptionPanel.setVerticalJustification(VerticalJustification.CENTER);
            m_descriptionPanel.SpriteEffects = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
            addComponent(m_descriptionPanel);

            m_name = new GUIComponentText(new Vector2(1594, 328));
            m_name.setFont(Fonts.MEDIUM_LETTERS);
            m_name.setTextColor(Color.Black);
            m_name.setJustification(Justification.CENTER);
            m_name.centerVertically();
            addComponent(m_name);

            m_description = new GUIComponentTextBox(new Vector2(1372, 380));
            m_description.setSize(440, 480);
            m_description.setJustification(Justification.LEFT);
            m_description.setTextColor(Microsoft.Xna.Framework.Color.Black);
            m_description.DrawOutline = false;
            m_description.DrawBorder = false;
            m_components.Add(m_description);
        }


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Both fields are cleared every frame before the selected button is matched, so the
            // panel stays blank when the selection is not a button or matches no option.
            m_name.setText("");
            m_description.setText("");

            GUIComponentButton curButton = m_selectedComponent as GUIComponentButton;
            
            if (curButton != null)
            {
                // Options are recognized by comparing the button's text with the localized display
                // names, so each option's label must be distinct for the right description to
                // appear.
                if (curButton.getText() == GameDataManager.getDisplayName("Continue"))
                {
                    m_name.setText(GameDataManager.getDisplayName("Continue"));
                    m_description.setText(GameDataManager.getDescription("Continue"));
                }
                else if (curButton.getText() == GameDataManager.getDisplayName("New Game"))
                {
                    m_name.setText(GameDataManager.getDisplayName("New Game"));
                    m_description.setText(GameDataManager.getDescription("New Game"));
                }
                else if (curButton.getText() == GameDataManager.getDisplayName("New Game Plus"))
                {
                    m_name.setText(GameDataManager.getDisplayName("New Game Plus"));
                    m_description.setText(GameDataManager.getDescription("New Game Plus"));
                }
                else if (curButton.getText() == GameDataManager.getDisplayName("CasualMode"))
                {
                    m_name.setText(GameDataManager.getDisplayName("CasualMode"));
                    // Casual Mode takes its title from the CasualMode key but its description from
                    // the separate CasualModeNonSteam key.
                    m_description.setText(GameDataManager.getDescription("CasualModeNonSteam"));
                }
                else if (curButton.getText() == GameDataManager.getDisplayName("HardcoreMode"))
                {
                    m_name.setText(GameDataManager.getDisplayName("HardcoreMode"));
                    m_description.setText(GameDataManager.getDescription("HardcoreMode"));
                }
            }

        }
        protected override void onExit()
        {
            base.onExit();

            // base.onExit runs first. The game is started only when a start handler set m_start;
            // leaving with Back returns here without loading anything.
            if (!m_start)
                return;

            startGame();
        }




        /// <summary>
        /// Begins the game at the appropriate starting map.
        /// </summary>
        public void startGame()
        {
            #region World loading
            // The hub map is used once it has been started; otherwise the last map started is
            // used, falling back to the intro map when none is recorded. For example, with no hub
            // start and a null last map, the path is the default map path plus "ProtoIntro01.map".
            string startMap = null;
            if (hasStartedHub())
                startMap = "ProtoTown03";
            else
            {
                startMap = ProgressHelper.getLastMapStarted();
                if (startMap == null)
                    startMap = "ProtoIntro01";
            }

            World.requestBegin(MapData.getDefaultMapPath() + startMap + ".map");
            
            // The music fades back in over 0.5 seconds after the start handler faded it out during
            // the transition.
            AudioManager.MusicFadeIn(0.5f);
            #endregion
        }

        /// <summary>
        /// This returns true once the MAP_STARTS counter for the hub map is above zero. It is
        /// static, so it can be called without a screen instance.
        /// </summary>
        public static bool hasStartedHub()
        {
            if (ProgressManager.getCounterValue(ProgressManager.CounterSet.MAP_STARTS, "ProtoTown03") > 0)
                return true;
            
            return false;
        }

        /// <summary>
        /// Continuing needs a profile that can save and load, plus either a started hub or at least
        /// 2 entries in the MAP_STARTS counter set. For example, with only the intro map started
        /// the size is 1 and this returns false.
        /// </summary>
        private bool canContinue()
        {
            if (!ProfileManager.canSaveLoad())
                return false;

            if (hasStartedHub())
                return true;

            //If the player has played at least 2,
            //let him continue from there.
            if (ProgressManager.getCounterSetSize(ProgressManager.CounterSet.MAP_STARTS) >= 2)
                return true;

            return false;
        }

        /// <summary>
        /// The IsExiting guard stops a second press during the fade from restarting the sequence.
        /// </summary>
        private void pressContinue()
        {
            if (IsExiting)
                return;

            m_start = true;
            UseCustomTransition = true;
            // With the default of 1.5 the screen fades over 1.5 seconds. The music fade-out reads
            // the same TransitionOffTime, so sound and picture finish together.
            TransitionOffTime = TimeSpan.FromSeconds(StartScreenFadeTime);
            AudioManager.PlayCue("PieceBank");
            AudioManager.MusicFadeOut((float)TransitionOffTime.TotalSeconds);

            // The origin screen is closed first, then this one. This screen's onExit then sees
            // m_start and calls startGame.
            m_originScreen.ExitScreen();
            ExitScreen();
            CursorManager.Visible = false;

            // The pressed button is forced to stay highlighted while the screen fades out.
            GUIComponentButton curButton = m_selectedComponent as GUIComponentButton;
            if (curButton != null)
                curButton.forceSelected();
        }

        private void pressNewGame()
        {
            // Confirmation is requested only when the active profile already has a save.
            // Confirming closes the dialog before the confirmed path runs.
            if (ProgressManager.hasSave(ProfileManager.ActiveProfile))
            {
                ExitConfirmDialog dlg = new ExitConfirmDialog(ScreenManager, 
                    GameDataManager.getDisplayName("StartNewGame"));
                dlg.Title = GameDataManager.getDisplayName("New Game");
                dlg.setConfirmText(GameDataManager.getDisplayName("Continue"));
                dlg.OnConfirmButton += () => 
                    {
                        dlg.ExitScreen();
                        pressNewGameConfirmed();
                    };

                ScreenManager.AddScreen(dlg);
            }
            else
                pressNewGameConfirmed();
        }

        /// <summary>
        /// The IsExiting guard matters here because the confirmed path can also be reached from the
        /// dialog's callback.
        /// </summary>
        private void pressNewGameConfirmed()
        {
            if (IsExiting)
                return;
            // State is reset and saving is turned off before the start sequence, so the new game
            // does not carry over the current profile's progress.
            App.reset();

            ProgressManager.AllowSave = false;

            m_start = true;
            UseCustomTransition = true;
            TransitionOffTime = TimeSpan.FromSeconds(StartScreenFadeTime);
            AudioManager.PlayCue("PieceBank");
            AudioManager.MusicFadeOut((float)TransitionOffTime.TotalSeconds);

            m_originScreen.ExitScreen();
            ExitScreen();
            CursorManager.Visible = false;

            GUIComponentButton curButton = m_selectedComponent as GUIComponentButton;
            if (curButton != null)
                curButton.forceSelected();
        }

        private void pressNewGamePlus()
        {
            // Unlike New Game, which checks hasSave, this asks for confirmation whenever
            // canContinue is true.
            if (canContinue())
            {
                ExitConfirmDialog dlg = new ExitConfirmDialog(ScreenManager,
                    GameDataManager.getDisplayName("StartNewGamePlus"));
                dlg.Title = GameDataManager.getDisplayName("New Game Plus");
                dlg.setConfirmText(GameDataManager.getDisplayName("Continue"));
                dlg.OnConfirmButton += () =>
                {
                    dlg.ExitScreen();
                    pressNewGamePlusConfirmed();
                };

                ScreenManager.AddScreen(dlg);
            }
            else
                pressNewGamePlusConfirmed();
        }

        private void pressNewGamePlusConfirmed()
        {
            if (IsExiting)
                return;

            // New Game Plus does not call App.reset; it prepares the active profile through
            // setupNewGamePlus instead.
            ProgressHelper.setupNewGamePlus(ProfileManager.ActiveProfile);

            m_start = true;
            UseCustomTransition = true;
            TransitionOffTime = TimeSpan.FromSeconds(StartScreenFadeTime);
            AudioManager.PlayCue("PieceBank");
            AudioManager.MusicFadeOut((float)TransitionOffTime.TotalSeconds);

            m_originScreen.ExitScreen();
            ExitScreen();
            CursorManager.Visible = false;

            GUIComponentButton curButton = m_selectedComponent as GUIComponentButton;
            if (curButton != null)
                curButton.forceSelected();
        }

        private void pressCasualMode()
        {
            // Casual Mode asks for confirmation under the same canContinue condition as New Game
            // Plus, using the New Game message.
            if (canContinue())
            {
                ExitConfirmDialog dlg = new ExitConfirmDialog(ScreenManager,
                    GameDataManager.getDisplayName("StartNewGame"));
                dlg.Title = GameDataManager.getDisplayName("CasualMode");
                dlg.setConfirmText(GameDataManager.getDisplayName("Continue"));
                dlg.OnConfirmButton += () =>
                {
                    dlg.ExitScreen();
                    pressCasualModeConfirmed();
                };

                ScreenManager.AddScreen(dlg);
            }
            else
                pressCasualModeConfirmed();
        }

        private void pressCasualModeConfirmed()
        {
            if (IsExiting)
                return;
            App.reset();

            ProgressManager.AllowSave = false;
            // The casual flag is set after App.reset, with saving already turned off.
            ProgressManager.setFlag(ProgressManager.FlagSet.FLAGS, ProgressManager.CASUAL_MODE);

            m_start = true;
            UseCustomTransition = true;
            TransitionOffTime = TimeSpan.FromSeconds(StartScreenFadeTime);
            AudioManager.PlayCue("PieceBank");
            AudioManager.MusicFadeOut((float)TransitionOffTime.TotalSeconds);

            m_originScreen.ExitScreen();
            ExitScreen();
            CursorManager.Visible = false;

            GUIComponentButton curButton = m_selectedComponent as GUIComponentButton;
            if (curButton != null)
                curButton.forceSelected();
        }

        private void pressHardcoreMode()
        {
            // Hardcore Mode asks for confirmation under the same canContinue condition, with the
            // New Game Plus title and message.
            if (canContinue())
            {
                ExitConfirmDialog dlg = new ExitConfirmDialog(ScreenManager,
                    GameDataManager.getDisplayName("StartNewGamePlus"));
                dlg.Title = GameDataManager.getDisplayName("New Game Plus");
                dlg.setConfirmText(GameDataManager.getDisplayName("Continue"));
                dlg.OnConfirmButton += () =>
                {
                    dlg.ExitScreen();
                    pressHardcoreModeConfirmed();
                };

                ScreenManager.AddScreen(dlg);
            }
            else
                pressHardcoreModeConfirmed();
        }

        private void pressHardcoreModeConfirmed()
        {
            if (IsExiting)
                return;
            App.reset();

            ProgressManager.AllowSave = false;
            // Hardcore sets both the HARDCORE_MODE and NEW_GAME_PLUS flags after App.reset.
            ProgressManager.setFlag(ProgressManager.FlagSet.FLAGS, ProgressManager.HARDCORE_MODE);
            ProgressManager.setFlag(ProgressManager.FlagSet.FLAGS, ProgressManager.NEW_GAME_PLUS);

            m_start = true;
            UseCustomTransition = true;
            TransitionOffTime = TimeSpan.FromSeconds(StartScreenFadeTime);
            AudioManager.PlayCue("PieceBank");
            AudioManager.MusicFadeOut((float)TransitionOffTime.TotalSeconds);

            m_originScreen.ExitScreen();
            ExitScreen();
            CursorManager.Visible = false;

            GUIComponentButton curButton = m_selectedComponent as GUIComponentButton;
            if (curButton != null)
                curButton.forceSelected();
        }
    }
}
