/*
 * Pause overlay shown over gameplay: building it freezes the world, plays the open cue, shows the
 * cursor and stops the first player's unit. Its buttons resume play, optionally return to the hub
 * map, open help and options, or exit to the start screen. The return and exit paths both use
 * willExitWipeProgress: when it is true, a confirmation dialog comes first and the map's progress
 * is wiped before the world ends. While the screen is up, Update ties the audio menu filter to the
 * screen transition, and onExit clears it.
 */
using System;
using Microsoft.Xna.Framework;
using FENRELIX.Code;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.GUI
{
    public class PauseMenuScreen : MenuScreen
    {
        public PauseMenuScreen(ScreenManager screenManager, string titleText)
            : base(screenManager)
        {
            // The menu covers the whole native-resolution screen, and the half-opaque black back
            // color dims the game behind it.
            m_location = GUIConstants.NATIVE_CENTER;
            m_size = new Vector2(GUIConstants.NATIVE_SCREEN_WIDTH, GUIConstants.NATIVE_SCREEN_HEIGHT);

            m_drawBorder = false;
            setBackColor(Color.Black.setOpacity(.5f));


            GamePadButtonTextColor = Color.Black;
            DrawGamePadTextOutline = false;

            SelectionChangeSound = "MenuSelect";

            createBackgroundImage("Screen_Menus");
            // MENU TITLE // m_titletext
            m_titleText = createTitleText();
            m_titleText.setLocation(new Vector2(GUIConstants.NATIVE_CENTER_X, 172f));
            m_titleText.setText(GameDataManager.getDisplayName("PauseMenuScreenTitle"));

            Vector2 buttonLoc = new Vector2(GUIConstants.NATIVE_CENTER_X, 366f);

            var resumeButton = new GUIComponentButton(buttonLoc);
            resumeButton.setNormalTexture(null);
            resumeButton.setSelectedTexture("GUI\\Text_Highlight_03", GUIComponentButton.SelectionTextureType.UNDERLAY);
            resumeButton.setText(GameDataManager.getDisplayName("ResumeGame"));
            resumeButton.setGamepadButton(Buttons.B);
            resumeButton.setJustification(Justification.CENTER);
            resumeButton.setTextColor(GUIConstants.UNSELECTED_TEXT_COLOR);
            resumeButton.SelectedTextColor = Color.Black;
            resumeButton.SelectedTextScale = 1.2f;
            resumeButton.setFont(Fonts.SUBTITLES);
            resumeButton.setPressSound(null);
            // Resume is the default selection and is also bound to gamepad B, so pressing B leaves
            // the pause menu.
            resumeButton.OnActivated = (() => resume());
            resumeButton.CustomWidth = 500;
            resumeButton.CustomHeight = 34;
            m_components.Add(resumeButton);

            selectComponent(resumeButton);

            // The return-to-hub option appears only when the current map is not the hub, the hub
            // has already been reached in the story, and the map's data allows returning.
            // Otherwise the options button follows directly below resume.
            if (!World.getMap().isHub() && StoryStartScreen.hasStartedHub() && World.getMap().Data.CanReturnToHub)
            {
                buttonLoc.Y += 64;
                var returnButton = new GUIComponentButton(buttonLoc);
                returnButton.setNormalTexture(null);
                returnButton.setSelectedTexture("GUI\\Text_Highlight_03", GUIComponentButton.SelectionTextureType.UNDERLAY);
                returnButton.setText(GameDataManager.getDisplayName("Back to the Bastion"));
                returnButton.setJustification(Justification.CENTER);
                returnButton.setTextColor(GUIConstants.UNSELECTED_TEXT_COLOR);
                returnButton.SelectedTextColor = Color.Black;
                returnButton.SelectedTextScale = 1.2f;
                returnButton.setFont(Fonts.SUBTITLES);
                returnButton.setPressSound(null);
                returnButton.OnActivated = (() => returnToTown());

                addComponent(returnButton);
            }

            // Each button sits 64 units below the previous one. With the return button present,
            // options lands at Y 494 instead of 430.
            buttonLoc.Y += 64;

            var optionsButton = new GUIComponentButton(buttonLoc);
            optionsButton.setNormalTexture(null);
            optionsButton.setSelectedTexture("GUI\\Text_Highlight_03", GUIComponentButton.SelectionTextureType.UNDERLAY);
            optionsButton.setText(GameDataManager.getDisplayName("Help and Options"));
            optionsButton.setJustification(Justification.CENTER);
            optionsButton.setTextColor(GUIConstants.UNSELECTED_TEXT_COLOR);
            optionsButton.SelectedTextColor = Color.Black;
            optionsButton.SelectedTextScale = 1.2f;
            optionsButton.setFont(Fonts.SUBTITLES);
            optionsButton.OnActivated = (() => pressOptions());
            optionsButton.CustomWidth = 500;
            optionsButton.CustomHeight = 34;
            addComponent(optionsButton);

            // These two advances put the exit button 128 units below options, leaving one slot
            // empty between them.
            buttonLoc.Y += 64;

            buttonLoc.Y += 64;

            var exitButton = new GUIComponentButton(buttonLoc);
            exitButton.setNormalTexture(null);
            exitButton.setSelectedTexture("GUI\\Text_Highlight_03", GUIComponentButton.SelectionTextureType.UNDERLAY);
            exitButton.setText(GameDataManager.getDisplayName("Exit to Main Menu"));
            exitButton.setJustification(Justification.CENTER);
            exitButton.setTextColor(GUIConstants.UNSELECTED_TEXT_COLOR);
            exitButton.SelectedTextColor = Color.Black;
            exitButton.SelectedTextScale = 1.2f;
            exitButton.setFont(Fonts.SUBTITLES);
            exitButton.OnActivated = (() => exit());
            exitButton.CustomWidth = 500;
            exitButton.CustomHeight = 34;
            addComponent(exitButton);

            // Controls and resolution scaling run after every button exists, so the hint buttons
            // and all menu components are scaled together.
            setupControls();
            scaleForResolution();

            // The freeze here is undone by World.resume() in resume(). The return and exit paths
            // instead end the world.
            World.stop();
            AudioManager.PlayCue("MenuOpenNEW");
            CursorManager.show();
            PlayerManager.getFirstPlayerUnit().stop();
        }

        /// <summary>
        /// Closes the menu, unfreezes the world and plays the close cue. It is called from the
        /// resume button.
        /// </summary>
        public void resume()
        {
            ExitScreen();
            World.resume();
            AudioManager.PlayCue("MenuCloseNEW");
            ProgressManager.playCueOnce(null);
        }

        private void returnToTown()
        {
            // Confirmation is asked only when leaving would lose progress. Confirming closes the
            // dialog before the return is carried out.
            if (willExitWipeProgress())
            {
                ExitConfirmDialog confirm = new ExitConfirmDialog(ScreenManager, GameDataManager.getDisplayName("ReturnToBastion"));
                confirm.Title = " ";
                confirm.OnConfirmButton += () => { confirm.ExitScreen(); doReturnToTown(); };
                ScreenManager.AddScreen(confirm);
            }
            else
            {
                doReturnToTown();
            }
        }

        /// <summary>
        /// The wipe condition is checked again here. When it is true, the map's progress is wiped
        /// and the world ends with false; otherwise it ends with true. Then the pause screen closes
        /// and the hub map is requested.
        /// </summary>
        private void doReturnToTown()
        {
            if (willExitWipeProgress())
            {
                World.getMap().wipeProgress();
                World.end(false);
            }
            else
            {
                World.end(true);
            }
            ExitScreen();

            World.requestBegin(Map.getFullName("ProtoTown03"));
            AudioManager.PlayCue("MenuCloseNEW");
            ProgressManager.playCueOnce(null);
        }

        private void exit()
        {
            // In kiosk mode the confirmation is skipped and the exit happens at once, even when
            // progress will be wiped.
            if (!ConfigOptions.KioskMode && willExitWipeProgress())
            {
                ExitConfirmDialog confirm = new ExitConfirmDialog(ScreenManager, GameDataManager.getDisplayName("ReturnToMainMenu"));
                confirm.Title = " ";
                confirm.OnConfirmButton += () => { confirm.ExitScreen(); doExit(); };
                ScreenManager.AddScreen(confirm);
            }
            else
            {
                doExit();
            }
        }

        /// <summary>
        /// Only maps whose name starts with "Test" keep their progress. Every other map returns
        /// true, so leaving it wipes progress.
        /// </summary>
        private bool willExitWipeProgress()
        {
            if (World.getMap().getName().StartsWith("Test"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ends the world the same way as doReturnToTown, but after closing this screen it opens
        /// the game start screen instead of loading the hub.
        /// </summary>
        private void doExit()
        {
            if (willExitWipeProgress())
            {
                World.getMap().wipeProgress();
                World.end(false);
            }
            else
            {
                World.end(true);
            }

            ExitScreen();

            GameStartScreen gameStartScreen = new GameStartScreen(ScreenManager);
            ScreenManager.AddScreen(gameStartScreen);
            AudioHelper.NeverQueue(null);

        }

        /// <summary>
        /// Leaving the screen resets the menu filter to zero, so the effect does not carry on into
        /// gameplay.
        /// </summary>
        protected override void onExit()
        {
            base.onExit();
            AudioManager.SetMenuFilterIntensity(0f);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // TransitionPosition runs from 0 when the screen is fully shown to 1 when it is fully
            // hidden. The filter is therefore at full strength while the menu is open and fades
            // during the transition; halfway through, for example, gives 0.5.
            AudioManager.SetMenuFilterIntensity(1f - this.TransitionPosition);
        }

        private void pressOptions()
        {
            HelpAndOptionsScreen optionsMenu = new HelpAndOptionsScreen(ScreenManager);
            ScreenManager.AddScreen(optionsMenu);
        }

        protected override void setupControls()
        {
            base.setupControls();

            // The Back and Confirm hint buttons are created only when the mouse is not in use.
            if (!ConfigOptions.UseMouse)
            {
                // BACK button // m_cancelButton
                m_cancelButton = createCancelButton();
                m_cancelButton.setText(GameDataManager.getDisplayName("Shell_Back"));
                m_cancelButton.setPressSound(null);

                m_confirmButton = createConfirmButton();
                m_confirmButton.setText(GameDataManager.getDisplayName("Confirm"));
                m_confirmButton.setPressSound(null);
            }
        }
        public override void onControlSchemeChanged()
        {
            base.onControlSchemeChanged();
            // Rebuilding the controls creates new hint buttons, so each one is scaled again for
            // the current resolution.
            setupControls();
            scaleForResolution(m_cancelButton);
            scaleForResolution(m_confirmButton);
            scaleForResolution(m_xButton);
            scaleForResolution(m_yButton);
        }
    }
}
