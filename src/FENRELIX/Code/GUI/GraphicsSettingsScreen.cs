/*
 * Display settings screen that ties three text sliders (fullscreen, vsync, anti-aliasing) to both
 * the live App graphics state and the player's Profile. createComponents builds the sliders and
 * then calls setupControls. settingsFromProfile copies profile values into slider positions. When
 * a slider is confirmed, the change goes to App first and is then written back to the profile. For
 * the two on/off sliders index 0 means on; for anti-aliasing the slider index is an index into
 * App.getAntiAliasCaps(), so labels and caps must stay in the same order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI
{
    public sealed class GraphicsSettingsScreen : SettingsScreen
    {
        /// <summary>
        /// These are indexes into m_textSliders, not on-screen order: the sliders are laid out
        /// Fullscreen, Vsync, Anti-Aliasing, so ANTI_ALIAS is index 1 but drawn third.
        /// </summary>
        private const int FULLSCREEN = 0;
        private const int ANTI_ALIAS = 1;
        private const int VSYNC = 2;
        private const int TEXT_SLIDER_COUNT = 3;
        /// <summary>
        /// With no numeric sliders, m_sliders is created empty and confirmSlider and
        /// handleSliderFocusInput have nothing to handle.
        /// </summary>
        private const int SLIDER_COUNT = 0;

        public GraphicsSettingsScreen(ScreenManager screenManager, Profile profile)
            : base(screenManager, profile)
        {
        }

        /// <summary>
        /// A true value selects index 0 and false selects index 1. The anti-alias slider moves to
        /// the position of the profile's level in the caps list; if that level is not in the list,
        /// the loop ends without calling set and the slider keeps its prior index.
        /// </summary>
        protected override void settingsFromProfile()
        {
            m_textSliders[FULLSCREEN].set(m_profile.FullScreen ? 0 : 1);
            m_textSliders[VSYNC].set(m_profile.Vsync ? 0 : 1);

            MultiSampleType currentAntiAlias = m_profile.AntiAlias;
            List<MultiSampleType> availableCaps = App.getAntiAliasCaps();
            for (int ii = 0; ii < availableCaps.Count; ii++)
            {
                if (availableCaps[ii] == currentAntiAlias)
                {
                    m_textSliders[ANTI_ALIAS].set(ii);
                    break;
                }
            }
        }

        protected override void defaultProfileSettings()
        {
            m_profile.FullScreen = true;
            m_profile.Vsync = true;
            m_profile.AntiAlias = MultiSampleType.None;
        }

        protected override void confirmSlider(GUIComponentSlider slider)
        {
        }

        /// <summary>
        /// The new value is applied to the running game and then stored in the profile. For
        /// example, with caps [None, TwoSamples, FourSamples], anti-alias index 2 sets and stores
        /// FourSamples.
        /// </summary>
        protected override void confirmTextSlider(GUIComponentButton value)
        {
            int ii = getTextSliderId(value);

            applyTextSliderChanges(ii);

            switch (ii)
            {
                case FULLSCREEN:
                    m_profile.FullScreen = m_textSliders[ii].Index == 0;
                    break;
                case ANTI_ALIAS:
                    m_profile.AntiAlias = App.getAntiAliasCaps()[m_textSliders[ii].Index];
                    break;

                case VSYNC:
                    m_profile.Vsync = m_textSliders[ii].Index == 0;
                    break;
            }
        }

        /// <summary>
        /// Sends one slider's current index to App without touching the profile; ids outside the
        /// three constants match no case and do nothing.
        /// </summary>
        protected override void applyTextSliderChanges(int id)
        {
            switch (id)
            {
                case FULLSCREEN:
                    App.FullScreen(m_textSliders[id].Index == 0);
                    break;
                case ANTI_ALIAS:
                    App.setAntiAlias(App.getAntiAliasCaps()[m_textSliders[id].Index]);
                    break;
                case VSYNC:
                    App.Vsync(m_textSliders[id].Index == 0);
                    break;
            }
        }

        protected override void handleSliderFocusInput(InputHandler input)
        {
        }

        /// <summary>
        /// Labels are built in the same order as App.getAntiAliasCaps(), so label i matches cap i.
        /// That holds only while every cap is None, TwoSamples or FourSamples, because any other
        /// kind adds no label.
        /// </summary>
        private TextSliderValue[] getAntiAliasValues()
        {
            TextSliderValue noAA = new TextSliderValue { Text = GameDataManager.getDisplayName("Off"), Color = GUIConstants.UNSELECTED_TEXT_COLOR };
            TextSliderValue twoAA = new TextSliderValue { Text = GameDataManager.getDisplayName("2x"), Color = new Color(0, 107, 198) };
            TextSliderValue fourAA = new TextSliderValue { Text = GameDataManager.getDisplayName("4x"), Color = new Color(0, 107, 198) };

            List<MultiSampleType> availableCaps = App.getAntiAliasCaps();
            List<TextSliderValue> availableValues = new List<TextSliderValue>();
            foreach (MultiSampleType cap in availableCaps)
            {
                switch (cap)
                {
                    case MultiSampleType.None:
                        availableValues.Add(noAA);
                        break;
                    case MultiSampleType.TwoSamples:
                        availableValues.Add(twoAA);
                        break;

                    case MultiSampleType.FourSamples:
                        availableValues.Add(fourAA);
                        break;
                }
            }
            return availableValues.ToArray();
        }

        /// <summary>
        /// Both arrays must exist before the sliders are stored by constant index. Sliders go
        /// downward from getOptionStartLocation in steps of OPTION_BUTTON_SPACING, and the
        /// Fullscreen value text gets the first selection.
        /// </summary>
        protected override void createComponents()
        {
            m_textSliders = new TextSlider[TEXT_SLIDER_COUNT];
            m_sliders = new GUIComponentSlider[SLIDER_COUNT];
            m_titleText = MenuScreen.createTitleText(this);
            m_titleText.setLocation(new Vector2(GUIConstants.NATIVE_CENTER_X, 172));
            m_titleText.setText(GameDataManager.getDisplayName("Display"));
            m_titleText.toUpperAlways();

            Vector2 pos = getOptionStartLocation();

            m_textSliders[FULLSCREEN] = createTextSlider(GameDataManager.getDisplayName("Fullscreen") + ":", pos);
            selectComponent(m_textSliders[FULLSCREEN].ValueText);

            pos.Y += OPTION_BUTTON_SPACING;
            m_textSliders[VSYNC] = createTextSlider(GameDataManager.getDisplayName("Vsync") + ":", pos);
            TextSliderValue[] values = getAntiAliasValues();
            pos.Y += OPTION_BUTTON_SPACING;
            m_textSliders[ANTI_ALIAS] = createTextSlider(GameDataManager.getDisplayName("Anti-Aliasing") + ":", pos, values);
            setupControls();
        }

        /// <summary>
        /// X restores defaults in every control scheme. With the mouse, the cancel button is
        /// relabelled Confirm and given the shell backing texture, and no Y or confirm button is
        /// created; otherwise Y and a Select confirm button are added.
        /// </summary>
        protected override void setupControls()
        {
            base.setupControls();

            m_xButton = createButtonX(this);
            m_xButton.setText(GameDataManager.getDisplayName("Restore Defaults"));
            m_xButton.OnActivated = restoreDefaults;
            m_xButton.enable();

            m_cancelButton = createCancelButton(this);
            m_cancelButton.setText(GameDataManager.getDisplayName("Shell_Back"));
            m_cancelButton.OnActivated = handleCancel;

            if (ConfigOptions.UseMouse)
            {
                m_cancelButton.setText(GameDataManager.getDisplayName("Confirm"));
                m_cancelButton.setNormalTexture("GUI\\Shell\\button_backing01");
                m_cancelButton.setSelectedTexture("GUI\\Shell\\button_backing01", GUIComponentButton.SelectionTextureType.REPLACE, Vector2.Zero);
            }
            else
            {
                m_yButton = createButtonY(this);
                m_confirmButton = createConfirmButtonOnly(this);
                m_confirmButton.setText(GameDataManager.getDisplayName("Select"));
            }
        }

        /// <summary>
        /// Rebuilds the buttons for the new control scheme and then rescales each one.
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

        protected override void onExit()
        {
            base.onExit();
        }
    }
}
