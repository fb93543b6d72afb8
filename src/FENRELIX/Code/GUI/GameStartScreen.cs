/*
 * Builds and runs the title menu: a title, four stacked option buttons, an animated kid image and
 * a build-number label, plus on-screen back and confirm prompts when no mouse is used. Each button
 * handler either pushes another screen onto the ScreenManager or starts the exit flow, while back
 * replaces this screen with ControllerStartScreen. LoadContent starts the menu audio and, unless
 * progress is being reset, reloads the active profile's default progress; the story completion
 * count then picks the kid texture. Every Update eases the kid toward the last selected button,
 * advances the foreground flyers, and runs a command-line direct map load once.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// Displays a very basic start screen including a Press Any Key message
    /// </summary>
    public class GameStartScreen : MainMenuScreen
    {
        /// <summary>
        /// Resets app state and allows saving before any component is built; the cursor is shown
        /// only in mouse mode.
        /// </summary>
        public GameStartScreen(ScreenManager screenManager)
            : base(screenManager)
        {
            App.reset();
            ProgressManager.AllowSave = true;
            CursorManager.Visible = (bool)ConfigOptions.UseMouse;
        }
        
        #region Content

        protected override void createComponents()
        {
            // The title Y of 172 and the kid position are in native 1920x1080 coordinates.
            m_titleText = MenuScreen.createTitleText(this);
            m_titleText.setLocation(new Vector2(GUIConstants.NATIVE_CENTER_X, 172));
            m_titleText.setText(GameDataManager.getDisplayName("GameStartScreenTitle"));
            Vector2 option_location = getOptionStartLocation();
            // Buttons start at getOptionStartLocation, and each next one sits
            // OPTION_BUTTON_SPACING lower. Story is selected first, which also gives the kid its
            // first target in Update.
            m_storyButton = createOptionButton(GameDataManager.getDisplayName("Story"), option_location, pressStory);

            selectComponent(m_storyButton);

            option_location.Y += OPTION_BUTTON_SPACING;

            createOptionButton(GameDataManager.getDisplayName("Help and Options"), option_location, pressOptions);

            option_location.Y += OPTION_BUTTON_SPACING;

            createOptionButton(GameDataManager.getDisplayName("ValvanixAlt"), option_location, pressContact);

            option_location.Y += OPTION_BUTTON_SPACING;

            createOptionButton(GameDataManager.getDisplayName("Exit Game"), option_location, pressExit);

            // Y 1480 is below the 1080-high native screen and is the same Y that Update uses when
            // exiting, so the image starts out of view and slides up toward the selected button.
            Vector2 kid_location_native  = new Vector2(358,1480);
            m_kid = new GUIComponentImage(kid_location_native);
            m_kid.setTexture("GUI\\Shell\\main_menu_kid");
            m_kid.setJustification(Justification.CENTER);
            m_kid.setVerticalJustification(VerticalJustification.CENTER);
            m_kid.SpriteEffects = SpriteEffects.FlipHorizontally;
            m_kid.WobbleDistance = 6.5f;
            m_kid.WobbleSpeed = 0.016f;
            m_kid.randomizeWobbleShift(60);
            addComponent(m_kid);

            // Anchored at the title-safe bottom-right, (1776, 999) by the GUIConstants values;
            // right justification makes the text end at that point.
            GUIComponentText version_number = new GUIComponentText(new Vector2(GUIConstants.NATIVE_TITLE_SAFE_AREA.Right, GUIConstants.NATIVE_TITLE_SAFE_AREA.Bottom));
            version_number.setFont(Fonts.TINY_LETTERS);
            version_number.setTextColor(Color.White);
            version_number.setText(BuildNumber.GetBuildString());
            version_number.setJustification(Justification.RIGHT);
            version_number.setScale(0.75f);
            m_components.Add(version_number);

            // Runs last so the prompt buttons are created after the menu options.
            setupControls();
        }

        /// <summary>
        /// Mouse mode gets no prompt buttons; there Escape is handled in HandleInput instead, so
        /// back is reachable in both schemes.
        /// </summary>
        protected override void setupControls()
        {
            base.setupControls();
            if (!(bool)ConfigOptions.UseMouse)
            {
                m_cancelButton = createCancelButton(this);
                m_cancelButton.setText(GameDataManager.getDisplayName("Shell_Back"));
                m_cancelButton.setPressSound("MenuBack");
                m_cancelButton.OnActivated = pressBack;
                m_confirmButton = createConfirmButton(this);
            }

        }

        #endregion

        #region Input
        public override void HandleInput(Input.InputHandler input)
        {
            if ((bool)ConfigOptions.UseMouse)
            {
                if(input.wasKeyPressed(Keys.Escape))
                {
                    pressBack();
                }
            }

            base.HandleInput(input);
        }

        /// <summary>
        /// Switching schemes rebuilds the prompts and rescales them for the current resolution.
        /// </summary>
        public override void onControlSchemeChanged()
        {
            base.onControlSchemeChanged();
            setupControls();
            scaleForResolution(m_cancelButton);
            scaleForResolution(m_confirmButton);
            scaleForResolution(m_xButton);
            scaleForResolution(m_yButton);
        }

        #endregion

        #region Load Content

        public override void LoadContent()
        {
            // Audio is reset before the start-screen cue and music begin.
            AudioManager.Reset();
            AudioManager.fadeIn(.5f);
            AudioManager.PlayCue("CameraPanSHORT");
            AudioManager.playMusic("TownMusicRough");
            App.getForegroundFlyers().LoadSettings("StartScreen");
            App.getForegroundFlyers().Active= true;
            // When progress is not being reset, app state is reset again and the active profile's
            // default progress is loaded; the completion counter read next depends on that load.
            if (!ProfileManager.shouldResetProgress())
            {
                App.reset();
                m_LoadResult = ProgressManager.loadDefault(ProfileManager.ActiveProfile);
            }
            if(ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.STORY_MODE_COMPLETIONS) >= 1)
            {
                m_kid.setTexture("GUI\\Shell\\main_menu_kid_2");
            }

        }


        private void pressStory()
        {
            StoryStartScreen story_screen = new StoryStartScreen(ScreenManager, this);
            ScreenManager.AddScreen(story_screen);
        }

        private void pressOptions()
        {
            HelpAndOptionsScreen screen = new HelpAndOptionsScreen(ScreenManager);
            ScreenManager.AddScreen(screen);
        }

        private void pressContact()
        {
            ContactScreen contact_screen = new ContactScreen(ScreenManager);
            ScreenManager.AddScreen(contact_screen);
        }

        /// <summary>
        /// Adds the controller start screen before exiting this one, so the replacement is already
        /// on the stack while this screen transitions off.
        /// </summary>
        private void pressBack()
        {
            ControllerStartScreen previous_screen = new ControllerStartScreen(ScreenManager);
            ScreenManager.AddScreen(previous_screen);
            ExitScreen();

        }

        /// <summary>
        /// Finish callback for the exit cue; the cue name is ignored and the game quits.
        /// </summary>
        private void exitGameOnSoundDone(string cue)
        {
            ScreenManager.Game.Exit();
        }

        /// <summary>
        /// In trial mode, exit shows VictoryScreen instead of the confirm dialog.
        /// </summary>
        private void pressExit()
        {
            // is this the trial build?
            if ((bool)ConfigOptions.TrialMode)
            {
                VictoryScreen victory_screen = new VictoryScreen(ScreenManager);
                ScreenManager.AddScreen(victory_screen);
                return;
            }
            ExitConfirmDialog exit_dialog = new ExitConfirmDialog(ScreenManager, GameDataManager.getDisplayName("GameExit_Message"));
            exit_dialog.Title = GameDataManager.getDisplayName("GameExit_Title");
            // On confirm, the world ends and both screens close. If any sound is still queued or
            // tracked, the game quits at once. Otherwise a cue is played with exitGameOnSoundDone
            // as its finish callback, and a zero handle makes it quit immediately instead.
            exit_dialog.OnConfirmButton += delegate
            {
                World.end();
                exit_dialog.ExitScreen();
                ExitScreen();
                if (AudioHelper.isAnySoundQueued() || AudioHelper.isTrackingAnySound())
                {
                    ScreenManager.Game.Exit();
                }
                else
                {
                    int handle = AudioManager.PlayCue(null, exitGameOnSoundDone);
                    if (handle == 0)
                    {
                        ScreenManager.Game.Exit();
                    }
                }
            };
            ScreenManager.AddScreen(exit_dialog);
        }
        #endregion Load Content


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            App.getForegroundFlyers().Update(gameTime);
            const float KID_SELECTION_OFFSET_Y = 108f;

            // The kid targets 108 below the button selected as of the previous Update, because
            // m_lastSelectedComponent is read before it is refreshed. With nothing selected, it
            // keeps its last target.
            Vector2 kid_destination = m_kid.getLocation();
            if (m_lastSelectedComponent != null)
            {
                kid_destination.Y = m_lastSelectedComponent.getLocation().Y + KID_SELECTION_OFFSET_Y;
            }
            if (m_selectedComponent != null)
            {
                m_lastSelectedComponent = m_selectedComponent;
            }

            // if we're exiting, move the kid way offscreen
            if (IsExiting || ScreenState == ScreenState.TransitionOff)
            {
                kid_destination.Y = 1480;
            }

            // Moves 20% of the remaining distance per call, with Y capped at 20 either way.
            // Example: from Y 1480 toward a target of 608, the raw step is -174.4 and is clamped
            // to -20; once only 50 remain, the step is 10, so the motion eases in. The step is not
            // scaled by elapsed time.
            Vector2 vector = Vector2.Subtract(kid_destination, m_kid.getLocation());
            if (vector != Vector2.Zero)
            {
                vector *= 0.2f;
                if (vector.Y > 20)
                {
                    vector.Y = 20;
                }
                else if (vector.Y < -20)
                {
                    vector.Y = -20;
                }

                m_kid.shiftLocation(vector);
            }

            // remove the unlock option if it's no longer applicable
            if (!(bool)ConfigOptions.TrialMode && m_unlockButton != null)
            {
                m_components.Remove(m_unlockButton);
                m_unlockButton = null;

                // re-select so that the menu indicators are correct
                selectComponent(m_storyButton);
            }

            var menu_screen_name = typeof(LoadScreen);

            // Load a specific map if specified by the command line.
            if(ConfigOptions.DirectLoad != null)
            {
                if (!ScreenManager.hasScreen(menu_screen_name.ToString()))
                {
                    string mapname = ConfigOptions.DirectLoad;
                    World.requestBegin(MapData.getDefaultMapPath() + mapname + ".map");
                    AudioManager.MusicFadeIn(0.5f);
                    ExitScreen();
                    ConfigOptions.DirectLoad = null;
                }
            }

            // The texture is chosen again every frame, so a change in the completion counter shows
            // without reloading.
            if (ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.STORY_MODE_COMPLETIONS) >= 1)
            {
                m_kid.setTexture("GUI\\Shell\\main_menu_kid_2");
            }
            else
            {
                m_kid.setTexture("GUI\\Shell\\main_menu_kid");
            }
        }

        /// <summary>
        /// The flyers draw after the menu so they appear over it.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            App.getForegroundFlyers().Draw(gameTime);
            
        }
        #region Member methods


        private void pressUnlock()
        {

        }

        #endregion Member methods
        #region Data members

        private GUIComponentImage m_kid;

        private GUIComponentButton m_storyButton;
        private GUIComponentButton m_unlockButton;

        private LoadResult m_LoadResult;

        /// <summary>
        /// Keeps the last non-null selection so the kid stays put when nothing is selected.
        /// </summary>
        private GUIComponent m_lastSelectedComponent;
        #endregion Data members
    }
}
