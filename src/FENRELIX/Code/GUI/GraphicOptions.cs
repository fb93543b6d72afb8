/*
 * Shows a resolution picker: one button per width/height pair from the normal or the
 * low-resolution table, with unsupported sizes disabled and a star marking the size the back
 * buffer currently uses. Choosing a button stores the size in the profile, resizes the app only
 * when the size differs, and moves the star. The profile is saved when the screen exits.
 * createComponents must fill the buttons before LoadContent selects the one matching the profile.
 */
using System;
using Microsoft.Xna.Framework;

using FENRELIX.Code.Players;
using FENRELIX.Code.GUI.Input;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// Represents a options screen that holds configurable graphics options
    /// </summary>
	public class GraphicOptionsScreen : MainMenuScreen
	{
        public GraphicOptionsScreen(ScreenManager screenManager, Profile profile)
            : base(screenManager)
        {
            m_profile = profile;
            // Centered on the native 1920x1080 screen and covering all of it.
            m_location = new Vector2(GUIConstants.NATIVE_SCREEN_WIDTH / 2, GUIConstants.NATIVE_SCREEN_HEIGHT / 2);
            m_size = new Vector2(GUIConstants.NATIVE_SCREEN_WIDTH, GUIConstants.NATIVE_SCREEN_HEIGHT);
        }

        #region Load Content

        /// <summary>
        /// Selects the button whose pair matches the saved profile resolution; if none matches,
        /// nothing is selected here.
        /// </summary>
        public override void LoadContent()
        {
            Point resolution = m_profile.getResolution();
            for (int i = 0; i < m_widths.Length; ++i)
            {
                if (m_widths[i] == resolution.X && m_heights[i] == resolution.Y)
                {
                    selectComponent(m_resolutionButtons[i]);
                }
            }
        }

        protected override void createComponents()
        {
            // Both fields point at the shared static tables rather than copies.
            m_widths = WIDTH_VALUES;
            m_heights = HEIGHT_VALUES;
            if (App.isLowResDisplay(GUIConstants.NATIVE_SCREEN_WIDTH))
            {
                m_widths = LORES_WIDTH_VALUES;
                m_heights = LORES_HEIGHT_VALUES;
            }

            m_titleText = MenuScreen.createTitleText(this);
            m_titleText.setText(GameDataManager.getDisplayName("Resolution"));
            m_titleText.toUpperAlways();
            Vector2 optionLocation = getOptionStartLocation();

            m_resolutionButtons = new GUIComponentButton[m_widths.Length];
            for (int i = 0; i < m_widths.Length; ++i)
            {
                // Per-iteration copy so each delegate captures its own index; capturing i would
                // give every delegate the final value, m_widths.Length, which setResolution
                // rejects.
                int index = i;
                GUIComponentButton button = createOptionButton(m_widths[i] + " x " + m_heights[i], optionLocation, delegate()
                {
                    setResolution(index);
                });


                // Unsupported sizes stay listed but are disabled, unusable and drawn in the dim
                // color at half opacity.
                if (!App.isSupportedResolution(m_widths[i], m_heights[i]))
                {
                    button.disable();
                    button.setUseable(false);
                    button.setTextColor(MenuScreen.GAMEPAD_BUTTON_DIM_COLOR.setOpacity(0.5f));
                }

                m_resolutionButtons[i] = button;
                optionLocation.Y += OPTION_BUTTON_SPACING;
            }

            m_activeMarker = new GUIComponentImage(Vector2.Zero);
            m_activeMarker.setJustification(Justification.CENTER);
            m_activeMarker.setTexture("GUI\\Shell\\memorial_completed_star");
            m_activeMarker.setScale(.5f);
            // The star sits 200 left of the first button; updateActiveMarker later changes only
            // its Y.
            optionLocation = m_resolutionButtons[0].getLocation() + new Vector2(-200, 0);
            m_activeMarker.setLocation(optionLocation);
            addComponent(m_activeMarker);
            // Uses the real back-buffer size, so the star marks the applied resolution even when
            // the profile holds another one.
            updateActiveMarker(ScreenManager.GraphicsDevice.PresentationParameters.BackBufferWidth, ScreenManager.GraphicsDevice.PresentationParameters.BackBufferHeight);

            if (!(bool)ConfigOptions.UseMouse)
            {
                createConfirmButton(this);
            }
            // The back button exists in both input modes and just exits, which triggers the
            // profile save in onExit.
            GUIComponentButton cancelButton = createCancelButton(this);
            cancelButton.setText(GameDataManager.getDisplayName("Shell_Back"));
            cancelButton.OnActivated = ExitScreen;
            cancelButton.setPressSound("MenuBack");
        }

        /// <summary>
        /// Finds the first matching pair (for example, 1366x768 is index 2 in the normal table),
        /// aligns the star with that button and shows it; sizes missing from the table hide the
        /// star.
        /// </summary>
        private void updateActiveMarker(int width, int height)
        {
            for (int i = 0; i < m_widths.Length; ++i)
            {
                if (m_widths[i] == width && m_heights[i] == height)
                {
                    GUIComponentButton optionButton = m_resolutionButtons[i];
                    Vector2 markerLocation = m_activeMarker.getLocation();
                    markerLocation.Y = optionButton.getLocation().Y;
                    m_activeMarker.setLocation(markerLocation);
                    m_activeMarker.show();
                    return;
                }
            }

            m_activeMarker.hide();
        }

        /// <summary>
        /// The profile is updated even when the size is unchanged, but App.Resize runs only on a
        /// real change.
        /// </summary>
        private void setResolution(int index)
        {
            if (index < 0 || index >= m_widths.Length)
            {
                throw new IndexOutOfRangeException();
            }

            Point currentRes = m_profile.getResolution();
            int width = m_widths[index];
            int height = m_heights[index];
            m_profile.setResolution(new Point(width, height));
            if (currentRes.X != width || currentRes.Y != height)
            {
                App.Resize(width, height);
            }
            updateActiveMarker(width, height);
        }

        #endregion
        #region Exit Screen
        /// <summary>
        /// Saves the profile every time the screen closes, whether or not the resolution changed.
        /// </summary>
        protected override void onExit()
        {
            base.onExit();
            ProfileManager.saveProfile(m_profile);
        }

        #endregion

        #region Data members

        /// <summary>
        /// Parallel tables: index i pairs WIDTH_VALUES[i] with HEIGHT_VALUES[i] (index 5 is
        /// 1600x1200), so both arrays must keep the same length and order.
        /// </summary>
        public static int[] WIDTH_VALUES = { 1024, 1280, 1366, 1440, 1600, 1600, 1680, 1920, 1920 };
        public static int[] HEIGHT_VALUES = { 768, 1024, 768, 900, 900, 1200, 1050, 1080, 1200 };

        public static int[] LORES_WIDTH_VALUES = { 1024, 1280, 1280, 1280, 1366, 1440, 1600, 1680 };
        public static int[] LORES_HEIGHT_VALUES = { 768, 720, 800, 1024, 768, 900, 900, 1050 };

        private Profile m_profile;

        private GUIComponentButton[] m_resolutionButtons;
        private GUIComponentImage m_activeMarker;

        private int[] m_widths;
        private int[] m_heights;

        #endregion

    }
}
