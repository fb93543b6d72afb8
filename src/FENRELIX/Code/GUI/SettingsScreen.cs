/*
 * Abstract base for settings menus that edit a player profile through sliders, text toggles and
 * buttons built by its helper methods. Subclasses supply the profile read/write and per-control
 * confirm/apply hooks, and must fill m_sliders and m_textSliders before input or cancel handling
 * runs, since both loop over those arrays. LoadContent copies profile values into the controls.
 * Each HandleInput first blanks the confirm button, then runs base input, the highlight pass, the
 * subclass slider handler and the text-slider handler, which may re-enable it. Leaving the screen
 * saves the profile and then applies it to the running config.
 */
using FENRELIX.Code.Players;
using System;

namespace FENRELIX.Code.GUI
{
    public abstract class SettingsScreen : MainMenuScreen
    {
        protected struct TextSliderValue
        {
            public string Text;
            public Microsoft.Xna.Framework.Color Color;
        }

        /// <summary>
        /// Pairs a right-justified label with a button that shows Values[Index]. Index must stay
        /// inside Values, because updateValue indexes the array directly.
        /// </summary>
        protected class TextSlider
        {
            public GUIComponentText Label;
            public GUIComponentButton ValueText;
            public int Index;
            public TextSliderValue[] Values;

            private void updateValue()
            {
                ValueText.setText(Values[Index].Text);
                ValueText.setTextColor(Values[Index].Color);
            }

            /// <summary>
            /// No range check here, so an index outside Values throws in updateValue.
            /// </summary>
            public void set(int index)
            {
                Index = index;
                updateValue();
            }

            public void next()
            {
                // Wraps forward; with two values, Index 1 becomes 0.
                Index = (Index + 1) % Values.Length;
                updateValue();
            }

            public void prev()
            {
                // Adding Length before the modulo keeps the operand non-negative: with three
                // values, Index 0 becomes (0 + 3 - 1) % 3 = 2, whereas (0 - 1) % 3 would give -1
                // in C#.
                Index = (Index + Values.Length - 1) % Values.Length;
                updateValue();
            }
        }

        /// <summary>
        /// Positions of On and Off in the default two-value array built by createTextSlider.
        /// </summary>
        protected const int ON_INDEX = 0;
        protected const int OFF_INDEX = 1;
        /// <summary>
        /// Minimum gap between text-slider changes, measured against ScreenManager's elapsed time.
        /// </summary>
        private const float REPEAT_DELAY = 0.2f;

        public System.Action OnExit
        {
            get;
            set;
        }
        /// <summary>
        /// Time of the last text-slider change; zero until the first one.
        /// </summary>
        private float m_previousSelectTime;

        protected Microsoft.Xna.Framework.Color m_selectedTextColor = GUIConstants.SELECTED_TEXT_COLOR; 
        protected Microsoft.Xna.Framework.Color m_textColor = GUIConstants.UNSELECTED_TEXT_COLOR;

        protected GUIComponentSlider[] m_sliders;
        protected TextSlider[] m_textSliders;

        protected Profile m_profile;

        protected abstract void settingsFromProfile();
        protected abstract void defaultProfileSettings();

        protected abstract void confirmSlider(GUIComponentSlider slider);
        protected abstract void confirmTextSlider(GUIComponentButton value);

        protected abstract void handleSliderFocusInput(FENRELIX.Code.GUI.Input.InputHandler input);
        protected abstract void applyTextSliderChanges(int id);

        public SettingsScreen(ScreenManager screenManager, Profile profile)
            : base(screenManager)
        {
            m_profile = profile;
        }

        public override void LoadContent()
        {
            settingsFromProfile();
        }

        protected TextSlider createTextSlider(string labelString, Microsoft.Xna.Framework.Vector2 location)
        {
            // On sits at index 0 and Off at index 1, matching ON_INDEX and OFF_INDEX.
            TextSliderValue[] values = new TextSliderValue[2]{
                new TextSliderValue() {Text = GameDataManager.getDisplayName("On"), Color = new Microsoft.Xna.Framework.Color(0, 107, 198)},
                new TextSliderValue() {Text = GameDataManager.getDisplayName("Off"), Color = GUIConstants.UNSELECTED_TEXT_COLOR}};
            return createTextSlider(labelString, location, values);
        }

        /// <summary>
        /// The button starts on values[0], which matches the default Index of 0. The label is
        /// placed 10 units left of the value and right-justified, so its text ends just before the
        /// value text.
        /// </summary>
        protected TextSlider createTextSlider(string labelString, Microsoft.Xna.Framework.Vector2 location, TextSliderValue[] values)
        {
            TextSlider textSlider = new TextSlider();
            textSlider.Values = values;

            Microsoft.Xna.Framework.Vector2 labelLocation = location;
            labelLocation.X -= 10;

            GUIComponentButton valueText = new GUIComponentButton(location);
            valueText.setText(values[0].Text);
            valueText.setFont(Fonts.UI_TEXT);
            valueText.setTextColor(values[0].Color);
            valueText.setTextJustification(Justification.LEFT);
            valueText.setSelectedTexture("GUI\\Text_Highlight_03", GUIComponentButton.SelectionTextureType.UNDERLAY, new Microsoft.Xna.Framework.Vector2(0f, -0f));
            valueText.setNormalTexture(null);
            valueText.CustomWidth = 500;
            valueText.CustomHeight = 30;

            m_components.Add(valueText);

            GUIComponentText label = new GUIComponentText(labelLocation);
            label.setText(labelString);
            label.setFont(Fonts.UI_TEXT);
            label.setTextColor(m_textColor);
            label.setJustification(Justification.RIGHT);
            label.centerVertically();
            m_components.Add(label);

            textSlider.Label = label;
            textSlider.ValueText = valueText;

            return textSlider;
        }

        /// <summary>
        /// Borderless button with an underlay highlight when selected; onActivated runs when the
        /// button is activated.
        /// </summary>
        protected GUIComponentButton createSettingsButton(
            string text,
            Microsoft.Xna.Framework.Vector2 location,
            Action onActivated)
        {
            GUIComponentButton button = new GUIComponentButton(location);
            button.setNormalTexture(null);
            button.setSelectedTexture("GUI\\Text_Highlight_03", GUIComponentButton.SelectionTextureType.UNDERLAY, new Microsoft.Xna.Framework.Vector2(0f, -0f));
            button.setText(text);
            button.setTextColor(m_textColor);
            button.setJustification(Justification.CENTER);

            button.OnActivated = onActivated;

            m_components.Add(button);

            return button;
        }

        /// <summary>
        /// Builds a fixed-size bar slider. For a non-default language the whole slider is scaled to
        /// 80%.
        /// </summary>
        protected GUIComponentSlider createSlider(string label, Microsoft.Xna.Framework.Vector2 location)
        {
            GUIComponentSlider slider = new GUIComponentSlider(location);
            slider.CenterOffset = 130;
            slider.setJustification(Justification.CENTER);
            slider.setLabel(label);
            slider.setLabelColor(m_textColor);
            slider.setSize(300, 40);
            slider.Speed = SCALE_IN_DURATION;
            slider.setBackingTexture("GUI\\adjust_bar_backing");
            slider.setFillTexture("GUI\\adjust_bar");
            slider.setContainerTexture("GUI\\adjust_bar_container");
            slider.setHighlightTexture("GUI\\Text_Highlight_03");
            slider.SelectedTextScale = 1.2f;
            slider.CustomWidth = 600;
            slider.CustomHeight = 34;
            if (!Localization.isDefaultLang())
            {
                slider.modifyScale(.8f);
            }

            addComponent(slider);

            return slider;
        }

        /// <summary>
        /// The order matters: defaults are written into the profile first, then read back so every
        /// control shows them.
        /// </summary>
        protected void restoreDefaults()
        {
            defaultProfileSettings();

            settingsFromProfile();
        }

        /// <summary>
        /// Confirms every slider and text slider through the subclass hooks before the screen
        /// closes.
        /// </summary>
        protected void handleCancel()
        {
            foreach (GUIComponentSlider slider in m_sliders)
            {
                confirmSlider(slider);
            }

            foreach (TextSlider textSlider in m_textSliders)
            {
                confirmTextSlider(textSlider.ValueText);
            }

            ExitScreen();
        }

        /// <summary>
        /// Recolours the labels every frame by comparing each control with m_selectedComponent.
        /// Scales are set from the resolution scale each time, not multiplied, so the 1.2x
        /// enlargement of the focused text slider never compounds.
        /// </summary>
        protected void handleScreenFocusInput(FENRELIX.Code.GUI.Input.InputHandler input)
        {
            foreach (GUIComponentSlider slider in m_sliders)
            {
                slider.adjustSlider(Microsoft.Xna.Framework.Vector2.Zero);
                if (slider == m_selectedComponent)
                {
                    slider.setLabelColor(m_selectedTextColor);
                }
                else
                {
                    slider.setLabelColor(m_textColor);
                }
            }

            foreach (TextSlider textSlider in m_textSliders)
            {
                if (textSlider.ValueText == m_selectedComponent)
                {
                    textSlider.Label.setTextColor(GUIConstants.SELECTED_TEXT_COLOR);
                    textSlider.Label.setScale(1.2f * GUIConstants.getResolutionScale());
                    textSlider.ValueText.setScale(1.2f * GUIConstants.getResolutionScale());
                }
                else
                {
                    textSlider.Label.setTextColor(GUIConstants.UNSELECTED_TEXT_COLOR);
                    textSlider.Label.setScale(1.0f * GUIConstants.getResolutionScale());
                    textSlider.ValueText.setScale(1.0f * GUIConstants.getResolutionScale());
                }
            }
        }

        /// <summary>
        /// Acts only when the focused component is the value button of a text slider; any other
        /// focus gives id -1 and nothing happens.
        /// </summary>
        private void handleTextSliderFocusInput(FENRELIX.Code.GUI.Input.InputHandler input)
        {
            GUIComponentButton valueText = m_selectedComponent as GUIComponentButton;
            int id = getTextSliderId(valueText);
            if (id < 0)
            {
                return;
            }
            else
            {
                if (m_confirmButton != null)
                {
                    // Re-enables the confirm button that HandleInput disabled at the start of this
                    // frame, relabelled as a toggle.
                    m_confirmButton.setText(GameDataManager.getDisplayName("Toggle"));
                    m_confirmButton.enable();
                }

                // While inside the repeat delay, the method returns before either the stick or the
                // select press is read, so a held stick steps once every 0.2 rather than every
                // frame.
                if (!ScreenManager.isTimePast(m_previousSelectTime + REPEAT_DELAY))
                {
                    return;
                }

                Microsoft.Xna.Framework.Vector2 stick = input.getLeftStickLocation();
                // Half deflection is the threshold. Right steps forward and left steps back, and
                // each change is passed to the subclass through applyTextSliderChanges.
                if (stick.X >= .5f)
                {
                    m_textSliders[id].next();
                    applyTextSliderChanges(id);
                    m_previousSelectTime = ScreenManager.getElapsedTime();
                }
                else if (stick.X <= -.5f)
                {
                    m_textSliders[id].prev();
                    applyTextSliderChanges(id);
                    m_previousSelectTime = ScreenManager.getElapsedTime();
                }
                // Select always steps forward. It is checked separately from the stick, so in one
                // frame a stick push and a select press can both advance the value.
                if (input.wasSelectPressed())
                {
                    m_textSliders[id].next();
                    applyTextSliderChanges(id);
                    m_previousSelectTime = ScreenManager.getElapsedTime();
                }
            }
        }

        /// <summary>
        /// The confirm button is disabled and cleared every frame, and stays that way unless a text
        /// slider has focus.
        /// </summary>
        public override void HandleInput(FENRELIX.Code.GUI.Input.InputHandler input)
        {
            if (m_confirmButton != null)
            {
                m_confirmButton.disable();
                m_confirmButton.clear();
            }
            base.HandleInput(input);

            handleScreenFocusInput(input);
            handleSliderFocusInput(input);
            handleTextSliderFocusInput(input);
        }

        /// <summary>
        /// The profile is saved first and then applied to ConfigOptions.
        /// </summary>
        protected override void onExit()
        {
            base.onExit();
            

            // Save the profile when these options are changed
            ProfileManager.saveProfile(m_profile);
            ConfigOptions.applyProfile(m_profile);

            
        }

        /// <summary>
        /// Linear search by reference over the value buttons; returns -1 when none matches,
        /// including for null.
        /// </summary>
        protected int getTextSliderId(GUIComponentButton sliderValue)
        {
            for (int i = 0; i < m_textSliders.Length; ++i)
            {
                if (m_textSliders[i].ValueText == sliderValue)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
