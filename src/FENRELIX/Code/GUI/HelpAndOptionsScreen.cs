/*
 * Help and options menu: a column of buttons, each of which pushes a new screen onto the
 * ScreenManager when activated. Screens that edit settings receive ProfileManager.ActiveProfile,
 * while the help and profile screens get only the manager. The profile button stays visible but is
 * disabled and dimmed while a world is in progress, and the back button closes this screen.
 */
using Microsoft.Xna.Framework;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.GUI
{
    public sealed class HelpAndOptionsScreen : MainMenuScreen
    {
        public HelpAndOptionsScreen(ScreenManager screenManager)
            : base(screenManager)
        {
        }

        /// <summary>
        /// Buttons are stacked from getOptionStartLocation, each one OPTION_BUTTON_SPACING lower
        /// than the last, and Controls starts selected. The Controls entry opens key mapping,
        /// Display opens GraphicsSettingsScreen, and Resolution opens GraphicOptionsScreen.
        /// </summary>
        protected override void createComponents()
        {            
            m_titleText = MenuScreen.createTitleText(this);
            m_titleText.setLocation(new Vector2(GUIConstants.NATIVE_CENTER_X, 172));
            m_titleText.setText(GameDataManager.getDisplayName("HelpAndOptionsScreenTitle"));
            Vector2 pos = getOptionStartLocation();
            GUIComponentButton optionsButton;
            optionsButton = createOptionButton(GameDataManager.getDisplayName("Controls"), pos, pressKeyMapping);
            selectComponent(optionsButton);

            pos.Y += OPTION_BUTTON_SPACING;
            createOptionButton(GameDataManager.getDisplayName("How to Play"), pos, pressHowTo);

            pos.Y += OPTION_BUTTON_SPACING;
            createOptionButton(GameDataManager.getDisplayName("Settings"), pos, pressSettings);

            pos.Y += OPTION_BUTTON_SPACING;
            createOptionButton(GameDataManager.getDisplayName("Display"), pos, pressGraphics);

            pos.Y += OPTION_BUTTON_SPACING;
            createOptionButton(GameDataManager.getDisplayName("Resolution"), pos, pressResolution);

            pos.Y += OPTION_BUTTON_SPACING;
            GUIComponentButton profileButton;
            profileButton = createOptionButton(GameDataManager.getDisplayName("ProfileAlt1"), pos, pressProfile);
            // While a world is in progress the profile button is disabled, and both its normal and
            // selected colours become the dim colour at half opacity, so it looks unavailable
            // whether or not it is highlighted.
            if (World.isInProgress())
            {
                profileButton.disable();
                profileButton.setTextColor(MenuScreen.GAMEPAD_BUTTON_DIM_COLOR.setOpacity(0.5f));
                profileButton.SelectedColor = MenuScreen.GAMEPAD_BUTTON_DIM_COLOR.setOpacity(0.5f);
            }

            setupControls();
        }

        private void pressControls()
        {
            ControlsScreen controlsScreen = new ControlsScreen(ScreenManager);
            ScreenManager.AddScreen(controlsScreen);
        }

        /// <summary>
        /// Key mapping is edited against the active profile, which is handed to the new screen.
        /// </summary>
        private void pressKeyMapping()
        {
            KeyMappingScreen mappingScreen = new KeyMappingScreen(ScreenManager, ProfileManager.ActiveProfile);
            ScreenManager.AddScreen(mappingScreen);
        }

        private void pressHowTo()
        {
            HowToPlayScreen screen = new HowToPlayScreen(ScreenManager);
            ScreenManager.AddScreen(screen);
        }

        private void pressSettings()
        {
            SettingsScreen settings = new MiscSettingsScreen(ScreenManager, ProfileManager.ActiveProfile);
            ScreenManager.AddScreen(settings);
        }

        private void pressGraphics()
        {
            GraphicsSettingsScreen graphics = new GraphicsSettingsScreen(ScreenManager, ProfileManager.ActiveProfile);
            ScreenManager.AddScreen(graphics);
        }

        private void pressResolution()
        {
            GraphicOptionsScreen graphics = new GraphicOptionsScreen(ScreenManager, ProfileManager.ActiveProfile);
            ScreenManager.AddScreen(graphics);
        }

        private void pressProfile()
        {
            ProfileScreen profile = new ProfileScreen(ScreenManager);
            ScreenManager.AddScreen(profile);
        }

        /// <summary>
        /// Recreates the buttons for the new control scheme and then rescales each one.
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

        /// <summary>
        /// Back closes this screen and plays the MenuBack sound. A confirm button is added only
        /// when the mouse is not in use.
        /// </summary>
        protected override void setupControls()
        {
            base.setupControls();

            m_cancelButton = createCancelButton(this);
            m_cancelButton.setText(GameDataManager.getDisplayName("Shell_Back"));
            m_cancelButton.setPressSound("MenuBack");
            m_cancelButton.OnActivated = ExitScreen;
            
            if(ConfigOptions.UseMouse == false)
            {
                m_confirmButton = createConfirmButton(this);                
            }
        }
    }
}
