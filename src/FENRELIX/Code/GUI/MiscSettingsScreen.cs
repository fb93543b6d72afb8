/*
 * Lets the player set brightness, music, effects and dialogue volume, subtitles and vibration, and
 * stores the choices in a profile. createComponents lays the options out in a column under a
 * framed brightness preview box. settingsFromProfile fills the sliders from the profile and copies
 * the volumes and brightness into ConfigOptions. While a slider has focus, handleSliderFocusInput
 * moves it and updates ConfigOptions at once, so changes can be heard and seen before they are
 * confirmed. The confirm methods write the values back to the profile. Draw tints the preview box
 * with the resulting light level.
 */
using System.Linq;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using FENRELIX.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// Settings screen for brightness, music, effects and dialogue volume, subtitles and vibration.
    /// </summary>
    public sealed class MiscSettingsScreen : SettingsScreen
    {
        /// <summary>
        /// Indexes into m_sliders. The same numbers are matched against IndexOf results in
        /// confirmSlider and handleSliderFocusInput.
        /// </summary>
        private const int BRIGHTNESS = 0;
        private const int MUSIC = 1;
        private const int FX = 2;
        private const int DIALOGUE = 3;
        private const int SLIDER_COUNT = 4;

        /// <summary>
        /// Indexes into m_textSliders, kept separate from the slider indexes above.
        /// </summary>
        private const int SUBTITLES = 0;
        private const int RUMBLE = 1;
        private const int TEXT_SLIDER_COUNT = 2;

        /// <summary>
        /// The box has transparent colors. Its area is where Draw paints the brightness preview.
        /// </summary>
        private GUIComponentBox m_box;
        private GUIComponentImage m_boxImage;
        private GUIComponentAnimation m_anim;
        /// <summary>
        /// Latches true on the first frame the left mouse button is seen up. Nothing here sets it
        /// back to false.
        /// </summary>
        private bool m_mouseButtonReleased;

        public MiscSettingsScreen(ScreenManager screenManager, Profile profile) : base(screenManager, profile)
        {
        }

        protected override void createComponents()
        {
            m_sliders = new GUIComponentSlider[SLIDER_COUNT];
            m_textSliders = new TextSlider[TEXT_SLIDER_COUNT];

            m_titleText = createTitleText(this);            
            m_titleText.setLocation(new Vector2(GUIConstants.NATIVE_CENTER_X, 172f));
            m_titleText.setText(GameDataManager.getDisplayName("SettingsScreenTitle"));

            Vector2 optionLocation = getOptionStartLocation();
            optionLocation.Y += OPTION_BUTTON_SPACING;

            // The box is offset up and to the left of the option column's first row. The frame
            // image is then placed relative to the box, so moving the box also moves the frame.
            m_box = new GUIComponentBox(optionLocation + new Vector2(-41.4f, -99f));
            m_box.setColors(Color.Transparent, Color.Transparent);
            m_box.setSize(100, 133);
            m_box.modifyScale(0.9f);
            this.addComponent(m_box);

            m_boxImage = new GUIComponentImage(m_box.getLocation() + new Vector2(-8f, -6f));
            m_boxImage.setTexture("GUI\\Shell\\brightness_box");
            m_boxImage.setJustification(Justification.LEFT);
            addComponent(m_boxImage);

            m_anim = new GUIComponentAnimation(optionLocation);
            m_anim.setAnimation("PlayerBrightnessIdle");
            m_anim.modifyScale(0.8f);
            this.addComponent(m_anim);

            // Only 0.8 of the normal spacing separates the preview from the brightness slider.
            optionLocation.Y += (OPTION_BUTTON_SPACING * 0.8f);

            GUIComponentSlider slider = createSlider(GameDataManager.getDisplayName("Brightness"), optionLocation);
            m_sliders[BRIGHTNESS] = slider;
            // The brightness slider starts out selected.
            selectComponent(slider);

            optionLocation.Y += OPTION_BUTTON_SPACING;
            slider = createSlider(GameDataManager.getDisplayName("Music Volume"), optionLocation);
            m_sliders[MUSIC] = slider;

            optionLocation.Y += OPTION_BUTTON_SPACING;
            slider = createSlider(GameDataManager.getDisplayName("Fx Volume"), optionLocation);
            m_sliders[FX] = slider;

            optionLocation.Y += OPTION_BUTTON_SPACING;
            slider = createSlider(GameDataManager.getDisplayName("Dialogue Volume"), optionLocation);
            m_sliders[DIALOGUE] = slider;

            optionLocation.Y += OPTION_BUTTON_SPACING;
            // Text sliders use index 0 for on and 1 for off, matching settingsFromProfile and
            // confirmTextSlider.
            TextSlider textSlider = createTextSlider(GameDataManager.getDisplayName("Subtitles") + ":", optionLocation);
            m_textSliders[SUBTITLES] = textSlider;

            optionLocation.Y += OPTION_BUTTON_SPACING;
            textSlider = createTextSlider(GameDataManager.getDisplayName("Vibration") + ":", optionLocation);
            m_textSliders[RUMBLE] = textSlider;

            m_xButton = createButtonX(this);
            m_xButton.setText(GameDataManager.getDisplayName("Restore Defaults"));
            m_xButton.OnActivated = restoreDefaults;
            m_xButton.enable();

            m_cancelButton = createCancelButton(this);
            m_cancelButton.setText(GameDataManager.getDisplayName("Shell_Back"));
            m_cancelButton.OnActivated = handleCancel;

            // With the mouse, the cancel button becomes a confirm button with its own backing
            if (ConfigOptions.UseMouse)
            {
                m_cancelButton.setText(GameDataManager.getDisplayName("Confirm"));
                m_cancelButton.setNormalTexture("GUI\\Shell\\button_backing01");
                m_cancelButton.setSelectedTexture("GUI\\Shell\\button_backing01", GUIComponentButton.SelectionTextureType.REPLACE, Vector2.Zero);
            }
            else
            {
                // Without the mouse, a Y button and a Select confirm button are added as well.
                m_yButton = createButtonY(this);

                m_confirmButton = createConfirmButtonOnly(this);
                m_confirmButton.setText(GameDataManager.getDisplayName("Select"));
            }
        }

        protected override void settingsFromProfile()
        {            
            m_sliders[BRIGHTNESS].setFillRatio(m_profile.Brightness);
            m_sliders[MUSIC].setFillRatio(m_profile.MusicVolume);
            m_sliders[DIALOGUE].setFillRatio(m_profile.DialogueVolume);
            m_sliders[FX].setFillRatio(m_profile.FxVolume);

            // true maps to index 0 and false to index 1.
            m_textSliders[SUBTITLES].set(m_profile.Subtitles ? 0 : 1);
            m_textSliders[RUMBLE].set(m_profile.Rumble ? 0 : 1);

            // Pushes the profile's values into the live settings. Brightness goes through
            // clampBrightness, while the volumes are copied unchanged.
            ConfigOptions.MusicVolume = (Tweakable<float>)m_profile.MusicVolume;
            ConfigOptions.Brightness = (Tweakable<float>)ConfigOptions.clampBrightness(m_profile.Brightness);
            ConfigOptions.FxVolume = (Tweakable<float>)m_profile.FxVolume;
            ConfigOptions.DialogueVolume = (Tweakable<float>)m_profile.DialogueVolume;
        }

        /// <summary>
        /// Whenever no active profile is active (you can't play this game so why have anything like accomplishments saved?) any of the screens that call this
        /// need to set their defults to whatever the shell says they are isntead of calling it through the profile.
        /// see usage
        /// </summary>
        protected override void defaultProfileSettings()
        {
            // The profile values here are written directly. The sliders only show them once
            // settingsFromProfile runs again.
            m_profile.Brightness = 0.5f;
            m_profile.MusicVolume = 1f;
            m_profile.DialogueVolume = 1f;
            m_profile.FxVolume = 1f;

            // Subtitles take the Profile default, while rumble is always switched on.
            m_profile.Subtitles = Profile.DEFAULT_SUBTITLES;
            m_profile.Rumble = true;
        }


        protected override void confirmSlider(GUIComponentSlider slider)
        {
            // IndexOf returns -1 for a slider that is not in the array, and then no case matches
            // and nothing is written. The slider's fraction goes only to the profile here, because
            // ConfigOptions already follows it in handleSliderFocusInput.
            int index = m_sliders.ToList().IndexOf(slider);

            switch (index)
            {
                case BRIGHTNESS:
                    m_profile.Brightness = slider.Fraction;                    
                    break;

                case MUSIC:
                    m_profile.MusicVolume = slider.Fraction;
                    break;

                case FX:
                    m_profile.FxVolume = slider.Fraction;
                    break;

                case DIALOGUE:
                    m_profile.DialogueVolume = slider.Fraction;
                    break;
            }
        }

        protected override void confirmTextSlider(GUIComponentButton value)
        {            
            // Index 0 means on, so a text slider at index 1 stores false.
            int index = getTextSliderId(value);
            switch (index)
            {
                case SUBTITLES:
                    m_profile.Subtitles = m_textSliders[index].Index == 0;
                    break;

                case RUMBLE:
                    m_profile.Rumble = m_textSliders[index].Index == 0;
                    break;
            }
        }

        protected override void handleSliderFocusInput(InputHandler input)
        {

            GUIComponentSlider slider = m_selectedComponent as GUIComponentSlider;
            // Input is ignored unless the selected component is a slider.
            if (slider == null)
            {
                return;
            }

            if (ConfigOptions.UseMouse)
            {
                if (!input.isMoueButtonDown(Controls.MouseButtons.Left))
                {
                    m_mouseButtonReleased = true;
                }
                // Because of the latch, a press held from before the first release is ignored.
                // After that, holding the left button over the slider moves it to the cursor.
                if (m_mouseButtonReleased && input.isMoueButtonDown(Controls.MouseButtons.Left) && slider.isUnderCursor())
                {
                    slider.setToScreenLocation(input.getCursorLocation());
                }
            }

            // The four directional sources are added into one vector. For example, stick and D-pad
            // pushed the same way give a larger step than either alone.
            slider.adjustSlider(input.getLeftStickLocation() + input.getDPad() + input.getWASD() + input.getArrowKeys());


            // Live preview: the matching ConfigOptions value follows the slider every frame, and
            // brightness is clamped the same way as in settingsFromProfile.
            int index = m_sliders.ToList().IndexOf(slider);
            switch (index)
            {
                case MUSIC:
                    ConfigOptions.MusicVolume = (Tweakable<float>)slider.Fraction;
                    break;
                case BRIGHTNESS:
                    ConfigOptions.Brightness = (Tweakable<float>)ConfigOptions.clampBrightness(slider.Fraction);
                    break;
                case FX:
                    ConfigOptions.FxVolume = (Tweakable<float>)slider.Fraction;
                    break;
                case DIALOGUE:
                    ConfigOptions.DialogueVolume = (Tweakable<float>)slider.Fraction;
                    break;

            }
        }

        

        /// <summary>
        /// Nothing to apply on this screen.
        /// </summary>
        /// <param name="id"></param>
        protected override void applyTextSliderChanges(int id)
        {
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // Scales the light component's brightness by the setting plus 0.5, then clamps to 0 to
            // 1. For example, light 0.8 with setting 0.5 gives 0.8, and light 1 with setting 0.9
            // gives 1.4, which is clamped to 1.
            float ambientAmount = MathHelper.Clamp(App.getLightComponent().getBrightness() * ((float)ConfigOptions.Brightness + 0.5f), 0, 1);         //bring it up to the active light level, could be higher than the game's actual brightness
            // Nothing is drawn at exactly 0.5. Otherwise a gray square with that value is
            // stretched over the box area with the multiplicative blend state.
            if (ambientAmount != 0.5f)
            {
                ScreenManager.SpriteBatch.Begin(SpriteSortMode.Immediate, RenderingStates.Multiplicative2x);

                Color col = new Color(ambientAmount, ambientAmount, ambientAmount);
                Rectangle brightness = m_box.getArea();
                
                this.ScreenManager.SpriteBatch.Draw(AssetManager.getBlankTexture(), brightness, col);

                ScreenManager.SpriteBatch.End();
            }
        }
    }
}
