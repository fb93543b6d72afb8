/*
 * Shows the controls screen, where the player picks a keyboard, mouse or gamepad scheme from three
 * side tabs and rebinds each action. createComponents builds the tabs, the description panel and
 * one label-plus-button row per action, choosing the scheme from ConfigOptions.UseMouse and
 * ConfigOptions.UseWASD. Clicking a row stores its RemappableButton in the static ButtonToRemap.
 * HandleInput then waits until the activating mouse button or A is released, and binds the next
 * key, mouse button, wheel step or gamepad button it sees. Switching scheme only sets a dirty
 * flag, and HandleInput rebuilds and rescales the rows on its next call. On exit the bindings are
 * saved into the profile and the profile is written.
 */
#region

using System.Collections.Generic;
using System.Linq;
using FENRELIX.Code.GUI.Input;
using static FENRELIX.Code.GUI.Input.Controls;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace FENRELIX.Code.GUI {
    public class KeyMappingScreen : MainMenuScreen {
        /// <summary>
        /// The action waiting for a new binding, or null when no row is waiting. Because it is
        /// static, the nested row component can set it without a reference to the screen, and
        /// HandleInput and Update read the same value.
        /// </summary>
        public static RemappableButton ButtonToRemap = null;

        /// <summary>
        /// One clickable cell in the binding column, tied to a single RemappableButton, that shows
        /// that action's current binding.
        /// </summary>
        private class RemappableButtonComponent : GUIComponentButton {
            private RemappableButton Button {
                get;
                set;
            }

            private GUIComponentImage Backing {
                get;
                set;
            }

            public RemappableButtonComponent(Vector2 location, RemappableButton button) : base(location) {
                Button = button;
                CustomHeight = 20;
                CustomWidth = 120;
                setNormalTexture("GUI\\Shell\\button_key01");
                setSelectedTexture("GUI\\Shell\\button_key01");
                SelectedTextColor = Color.White;
            }

            /// <summary>
            /// Only marks this row's action as pending; the actual binding happens later in
            /// KeyMappingScreen.HandleInput.
            /// </summary>
            public override void onClicked(PlayerIndex playerIndex) {
                base.onClicked(playerIndex);
                KeyMappingScreen.ButtonToRemap = Button;
            }

            /// <summary>
            /// Runs every frame, so a new binding shows up as soon as HandleInput stores it. The
            /// pending row shows "_" with opacity pulsing between 0.5 and 1. Other rows show the
            /// name that fits the active scheme, falling back to the other device's name when the
            /// first comes back as "--".
            /// </summary>
            public override void Update(float ticksPerSecond) {
                base.Update(ticksPerSecond);
                if (KeyMappingScreen.ButtonToRemap == Button) {
                    setText("_");
                    FadeOpacity = GUIFlasher.getCurrentValue(.5f, 1f, .05f);
                } else {
                    FadeOpacity = 1f;
                    if (ConfigOptions.UseMouse) {
                        if (ConfigOptions.UseWASD) {
                            setText(Button.getKeyName());
                            // In the keyboard scheme the key name comes first, so a row bound only
                            // to a mouse button still shows a label.
                            if (getText() == "--") {
                                setText(Button.getMouseButtonName());
                            }
                        } else {
                            // In the mouse scheme the order is reversed: the mouse-button name
                            // first, then the key name.
                            setText(Button.getMouseButtonName());
                            if (getText() == "--") {
                                setText(Button.getKeyName());
                            }
                        }
                    } else {
                        setText(Button.getGamepadButtonName());
                    }
                }
            }
        }

        /// <summary>
        /// Keys that HandleInput refuses as a binding. When the first pressed key is in this list,
        /// HandleInput checks mouse buttons and the wheel instead.
        /// </summary>
        public static readonly Keys[] ILLEGAL_MAPPINGS = new Keys[] {
            Keys.Escape,
            Keys.PrintScreen,
            Keys.CapsLock,
            Keys.LeftWindows,
            Keys.RightWindows,
            Keys.ProcessKey,
            Keys.VolumeDown,
            Keys.VolumeUp,
            Keys.VolumeMute,
            Keys.Zoom,
            Keys.Sleep,
            Keys.Exsel,
            Keys.Execute,
            Keys.LaunchApplication1,
            Keys.LaunchApplication2,
            Keys.LaunchMail,
            Keys.MediaNextTrack,
            Keys.MediaPlayPause,
            Keys.MediaPreviousTrack,
            Keys.MediaStop,
            Keys.NumLock,
            Keys.Print,
            Keys.Scroll,
            Keys.SelectMedia,
            Keys.BrowserHome,
            Keys.BrowserSearch,
            Keys.BrowserStop,
            Keys.BrowserRefresh,
            Keys.BrowserFavorites,
            Keys.BrowserBack,
            Keys.BrowserForward,
            Keys.Apps,
            Keys.Pause
        };

        /// <summary>
        /// Grey at 40% used by resetTabs to dim unselected tabs and by Update to dim the gamepad
        /// tab in mouse schemes.
        /// </summary>
        private Color DIM_COLOR = new Color(.4f, .4f, .4f);

        private GUIComponentImage m_descriptionPanel;
        private GUIComponentText m_name;
        private GUIComponentTextBox m_description;

        private GUIComponentImage m_keyboardTab;
        private GUIComponentButton m_keyboardIcon;
        private GUIComponentImage m_mouseTab;
        private GUIComponentButton m_mouseIcon;
        private GUIComponentImage m_gamepadTab;
        private GUIComponentButton m_gamepadIcon;
        /// <summary>
        /// Update re-adds this panel after the two inactive tabs and before the active tab and its
        /// icon.
        /// </summary>
        private GUIComponentImage m_fakePanel;

        /// <summary>
        /// These three lists are rebuilt together by setupRemappableButtons, so the same index in
        /// each describes the same action.
        /// </summary>
        private List<RemappableButton> m_controls = new List<RemappableButton>();
        private List<GUIComponentText> m_controlNames = new List<GUIComponentText>();
        private List<RemappableButtonComponent> m_remappableButtons = new List<RemappableButtonComponent>();

        protected Profile m_profile;
        /// <summary>
        /// Stays false until the mouse button or A that started a remap has been released, so that
        /// the same press cannot become the new binding. It is reset to false after every
        /// successful binding.
        /// </summary>
        private bool m_allowedToMap;
        /// <summary>
        /// Dirty flag set by onControlsChanged and cleared at the end of setupRemappableButtons.
        /// While it is true, HandleInput rebuilds the rows.
        /// </summary>
        private bool m_setupRemappableButtson = true;


        public KeyMappingScreen(ScreenManager screenManager, Profile profile) : base(screenManager) {
            m_profile = profile;
        }

        /// <summary>
        /// The three tabs are stacked 148 pixels apart from (535, 370), so keyboard sits at y 370,
        /// mouse at 518 and gamepad at 666. Each icon is shifted right by a few pixels, and its
        /// highlight overlay is shifted back by the same amount so the highlight lines up with the
        /// tab.
        /// </summary>
        protected override void createComponents() {
            Vector2 controlTabLocation = new Vector2(535, 370);

            m_keyboardTab = new GUIComponentImage(controlTabLocation);
            m_keyboardTab.setTexture("GUI\\Shell\\tab01");
            m_keyboardTab.setJustification(Justification.CENTER);
            addComponent(m_keyboardTab);

            m_keyboardIcon = new GUIComponentButton(controlTabLocation + new Vector2(8, 0));
            m_keyboardIcon.setNormalTexture("GUI\\Icons\\control_keyboard");
            m_keyboardIcon.setSelectedTexture("GUI\\Shell\\tab_hilight", GUIComponentButton.SelectionTextureType.OVERLAY, new Vector2(-8, 0));
            m_keyboardIcon.setJustification(Justification.CENTER);
            m_keyboardIcon.OnActivated = pressSetKeyboardControls;
            m_keyboardIcon.setPressSound(null);
            addComponent(m_keyboardIcon);

            controlTabLocation.Y += 148;
            m_mouseTab = new GUIComponentImage(controlTabLocation);
            m_mouseTab.setTexture("GUI\\Shell\\tab01");
            m_mouseTab.setJustification(Justification.CENTER);
            addComponent(m_mouseTab);

            m_mouseIcon = new GUIComponentButton(controlTabLocation + new Vector2(2, 0));
            m_mouseIcon.setNormalTexture("GUI\\Icons\\control_mouse");
            m_mouseIcon.setSelectedTexture("GUI\\Shell\\tab_hilight", GUIComponentButton.SelectionTextureType.OVERLAY, new Vector2(-2, 0));
            m_mouseIcon.setJustification(Justification.CENTER);
            m_mouseIcon.OnActivated = pressSetMouseControls;
            m_mouseIcon.setPressSound(null);
            addComponent(m_mouseIcon);

            controlTabLocation.Y += 148;
            m_gamepadTab = new GUIComponentImage(controlTabLocation);
            m_gamepadTab.setTexture("GUI\\Shell\\tab01");
            m_gamepadTab.setJustification(Justification.CENTER);
            addComponent(m_gamepadTab);

            m_gamepadIcon = new GUIComponentButton(controlTabLocation + new Vector2(4, 0));
            m_gamepadIcon.setNormalTexture("GUI\\Icons\\control_controller");
            m_gamepadIcon.setSelectedTexture("GUI\\Shell\\tab_hilight", GUIComponentButton.SelectionTextureType.OVERLAY, new Vector2(-4, 0));
            m_gamepadIcon.setJustification(Justification.CENTER);
            m_gamepadIcon.OnActivated = pressSetGamepadControls;
            m_gamepadIcon.setPressSound(null);
            addComponent(m_gamepadIcon);

            // In gamepad mode the gamepad icon starts selected, giving controller navigation a
            // starting point.
            if (!ConfigOptions.UseMouse) {
                selectComponent(m_gamepadIcon);
            }

            m_fakePanel = new GUIComponentImage(new Vector2(602, 243));
            m_fakePanel.setTexture("GUI\\Shell\\trick_panel_01");
            addComponent(m_fakePanel);

            m_descriptionPanel = new GUIComponentImage(new Vector2(1594, 582));
            m_descriptionPanel.setScale(1f);
            m_descriptionPanel.setTexture("Backgrounds\\Screen_Map_Infopanel");
            m_descriptionPanel.setJustification(Justification.CENTER);
            m_descriptionPanel.setVerticalJustification(VerticalJustification.CENTER);
            // Flipped on both axes, which turns the panel texture 180 degrees.
            m_descriptionPanel.SpriteEffects = SpriteEffects.FlipVertically | SpriteEffects.FlipHorizontally;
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
            m_description.setTextColor(Color.Black);
            m_description.DrawOutline = false;
            m_description.DrawBorder = false;
            m_components.Add(m_description);

            // The two flags encode three schemes: UseMouse with UseWASD is keyboard, UseMouse
            // alone is mouse, and neither is gamepad. These calls also fill the name and
            // description text, and they must run before setupRemappableButtons, which reads the
            // same flags.
            if (ConfigOptions.UseMouse) {
                if (ConfigOptions.UseWASD) {
                    setKeyboardControls();
                } else {
                    setMouseControls();
                }
            } else {
                setGamepadControls();
            }

            setupRemappableButtons();
            setupControls();
            setupInfoPanel();
        }

        /// <summary>
        /// Throws away the previous rows and builds new ones for the current scheme. Keyboard adds
        /// four movement actions, mouse adds Stop, and gamepad adds neither, before the eleven
        /// shared actions. That gives 15, 12 or 11 rows.
        /// </summary>
        private void setupRemappableButtons() {
            m_controls.Clear();

            // Old rows are taken out of m_components before the lists are cleared; otherwise they
            // would stay on screen after a scheme change.
            foreach (RemappableButtonComponent btn in m_remappableButtons) {
                m_components.Remove(btn);
            }

            m_remappableButtons.Clear();

            foreach (GUIComponentText btn in m_controlNames) {
                m_components.Remove(btn);
            }

            m_controlNames.Clear();

            if (ConfigOptions.UseMouse) {
                if (ConfigOptions.UseWASD) {
                    m_controls.Add(Controls.Up);
                    m_controls.Add(Controls.Down);
                    m_controls.Add(Controls.Left);
                    m_controls.Add(Controls.Right);
                } else {
                    m_controls.Add(Controls.Stop);
                }
            }

            m_controls.Add(Controls.Dodge);
            m_controls.Add(Controls.SecondaryAttack);
            m_controls.Add(Controls.PrimaryAttack);
            m_controls.Add(Controls.SpecialAttack);
            m_controls.Add(Controls.Shield);
            m_controls.Add(Controls.Heal);
            m_controls.Add(Controls.Use);
            m_controls.Add(Controls.Reload);
            m_controls.Add(Controls.Inventory);
            m_controls.Add(Controls.CycleLeft);
            m_controls.Add(Controls.CycleRight);

            // The title is recreated on each rebuild, so scaleRemappableForResolution can rescale
            // it together with the new rows.
            m_titleText = createTitleText(this);
            m_titleText.setLocation(new Vector2(GUIConstants.NATIVE_CENTER_X, 172));
            m_titleText.setText(GameDataManager.getDisplayName("ControlsScreenTitle"));

            // Rows start 24 pixels above the option start and step 38 pixels down each. The label
            // sits 176 to the left and the button 175 to the right, so 15 rows span 14 × 38 = 532
            // pixels.
            Vector2 location = getOptionStartLocation();
            location.Y -= 24;
            foreach (RemappableButton btn in m_controls) {
                GUIComponentText text = new GUIComponentText(location + new Vector2(-176, 0));
                text.setText(GameDataManager.getDisplayName(btn.ControlName));
                text.setFont(Fonts.TINY_LETTERS);
                text.setTextColor(Color.Black);
                text.setScale(1f);
                text.setJustification(Justification.CENTER);
                text.centerVertically();
                addComponent(text);
                m_controlNames.Add(text);

                // The text set here is only a starting value; RemappableButtonComponent.Update
                // replaces it every frame.
                RemappableButtonComponent button = new RemappableButtonComponent(location + new Vector2(175, 0), btn);
                if (ConfigOptions.UseMouse) {
                    if (ConfigOptions.UseWASD) {
                        button.setText(btn.getKeyName());
                    } else {
                        button.setText(btn.getMouseButtonName());
                    }
                } else {
                    button.setText(btn.getGamepadButtonName());
                }

                button.setFont(Fonts.TINY_LETTERS);
                button.setTextColor(Color.Black);
                button.setScale(1f);
                button.setJustification(Justification.CENTER);
                button.SelectedTextColor = Color.White;
                addComponent(button);
                m_remappableButtons.Add(button);

                location.Y += 38;
            }

            // Clearing the flag here also covers the first build from createComponents. The
            // set*Controls call just before it has already raised the flag, so the next
            // HandleInput does not rebuild again.
            m_setupRemappableButtson = false;
        }

        /// <summary>
        /// Applies the current resolution scale to the title and to the rows just built. It is
        /// needed after each rebuild because the new components start unscaled.
        /// </summary>
        private void scaleRemappableForResolution() {
            float resolutionScale = GUIConstants.getResolutionScale();

            m_titleText.setScaledLocation(m_titleText.getLocation(), GUIComponent.Flush.CENTER);
            m_titleText.modifyScale(resolutionScale);

            foreach (RemappableButtonComponent btn in m_remappableButtons) {
                btn.setScaledLocation(btn.getLocation(), GUIComponent.Flush.CENTER);
                btn.modifyScale(resolutionScale);
            }

            foreach (GUIComponentText text in m_controlNames) {
                text.setScaledLocation(text.getLocation(), GUIComponent.Flush.CENTER);
                text.modifyScale(resolutionScale);
            }
        }

        /// <summary>
        /// Runs in three stages. It first opens the gate once the activating press is released,
        /// then binds the first usable input, then rebuilds the rows if the scheme changed.
        /// </summary>
        public override void HandleInput(InputHandler input) {
            base.HandleInput(input);

            // In mouse schemes the gate waits for the left mouse button to be up; in gamepad mode
            // it waits for A to be up. Those are the inputs that activate a row.
            if (ButtonToRemap != null) {
                if (ConfigOptions.UseMouse) {
                    if (!input.isMoueButtonDown(Controls.MouseButtons.Left)) {
                        m_allowedToMap = true;
                    }
                } else {
                    if (!input.isButtonDown(Buttons.A)) {
                        m_allowedToMap = true;
                    }
                }
            }

            // Keyboard and mouse schemes share this path. The first pressed key wins, Delete
            // unbinds, and otherwise the mouse buttons and then the wheel are checked. Each
            // successful binding clears ButtonToRemap and closes the gate again.
            if (ButtonToRemap != null && m_allowedToMap) {
                if (ConfigOptions.UseMouse) {
                    Keys[] keys = input.getPressedKeys();
                    // Only keys[0] is looked at. If the first pressed key is illegal, any other
                    // keys held in the same frame are ignored and mouse buttons are checked
                    // instead.
                    if (keys.Length > 0 && !ILLEGAL_MAPPINGS.Contains(keys[0])) {
                        // Delete leaves the action with no binding at all, rather than binding to
                        // Delete.
                        if (keys[0] == Keys.Delete) {
                            ButtonToRemap.clear();
                        } else {
                            // clear() runs before useKey, so the action ends up with only the new
                            // key and not with a key and a mouse button together.
                            ButtonToRemap.clear();
                            ButtonToRemap.useKey(keys[0]);
                        }

                        ButtonToRemap = null;
                        m_allowedToMap = false;
                    } else {
                        // The first held mouse button in the returned list wins.
                        List<Controls.MouseButtons> buttons = input.getPressedButtons();
                        if (buttons.Count > 0) {
                            ButtonToRemap.clear();
                            ButtonToRemap.useMouseButton(buttons[0]);
                            ButtonToRemap = null;
                            m_allowedToMap = false;
                        } else {
                            // Wheel movement is checked as a separate press, after the held-button
                            // list turns up nothing.
                            if (input.wasMouseButtonPressed(Controls.MouseButtons.WheelUp)) {
                                ButtonToRemap.clear();
                                ButtonToRemap.useMouseButton(Controls.MouseButtons.WheelUp);
                                ButtonToRemap = null;
                                m_allowedToMap = false;
                            } else if (input.wasMouseButtonPressed(Controls.MouseButtons.WheelDown)) {
                                ButtonToRemap.clear();
                                ButtonToRemap.useMouseButton(Controls.MouseButtons.WheelDown);
                                ButtonToRemap = null;
                                m_allowedToMap = false;
                            }
                        }
                    }
                } else {
                    // The order of this chain decides which button wins when several are pressed
                    // in the same frame. Buttons that are not listed, such as Start, never bind,
                    // and the row keeps waiting.
                    if (input.wasButtonPressed(Buttons.A)) {
                        ButtonToRemap.useGamepadButton(Buttons.A);
                        ButtonToRemap = null;
                        m_allowedToMap = false;
                    } else if (input.wasButtonPressed(Buttons.B)) {
                        ButtonToRemap.useGamepadButton(Buttons.B);
                        ButtonToRemap = null;
                        m_allowedToMap = false;
                    } else if (input.wasButtonPressed(Buttons.X)) {
                        ButtonToRemap.useGamepadButton(Buttons.X);
                        ButtonToRemap = null;
                        m_allowedToMap = false;
                    } else if (input.wasButtonPressed(Buttons.Y)) {
                        ButtonToRemap.useGamepadButton(Buttons.Y);
                        ButtonToRemap = null;
                        m_allowedToMap = false;
                    } else if (input.wasButtonPressed(Buttons.LeftShoulder)) {
                        ButtonToRemap.useGamepadButton(Buttons.LeftShoulder);
                        ButtonToRemap = null;
                        m_allowedToMap = false;
                    } else if (input.wasButtonPressed(Buttons.RightShoulder)) {
                        ButtonToRemap.useGamepadButton(Buttons.RightShoulder);
                        ButtonToRemap = null;
                        m_allowedToMap = false;
                    } else if (input.wasButtonPressed(Buttons.LeftTrigger)) {
                        ButtonToRemap.useGamepadButton(Buttons.LeftTrigger);
                        ButtonToRemap = null;
                        m_allowedToMap = false;
                    } else if (input.wasButtonPressed(Buttons.RightTrigger)) {
                        ButtonToRemap.useGamepadButton(Buttons.RightTrigger);
                        ButtonToRemap = null;
                        m_allowedToMap = false;
                    } else if (input.wasButtonPressed(Buttons.LeftStick)) {
                        ButtonToRemap.useGamepadButton(Buttons.LeftStick);
                        ButtonToRemap = null;
                        m_allowedToMap = false;
                    } else if (input.wasButtonPressed(Buttons.RightStick)) {
                        ButtonToRemap.useGamepadButton(Buttons.RightStick);
                        ButtonToRemap = null;
                        m_allowedToMap = false;
                    } else if (input.wasButtonPressed(Buttons.DPadDown)) {
                        ButtonToRemap.useGamepadButton(Buttons.DPadDown);
                        ButtonToRemap = null;
                        m_allowedToMap = false;
                    } else if (input.wasButtonPressed(Buttons.DPadLeft)) {
                        ButtonToRemap.useGamepadButton(Buttons.DPadLeft);
                        ButtonToRemap = null;
                        m_allowedToMap = false;
                    } else if (input.wasButtonPressed(Buttons.DPadRight)) {
                        ButtonToRemap.useGamepadButton(Buttons.DPadRight);
                        ButtonToRemap = null;
                        m_allowedToMap = false;
                    } else if (input.wasButtonPressed(Buttons.DPadUp)) {
                        ButtonToRemap.useGamepadButton(Buttons.DPadUp);
                        ButtonToRemap = null;
                        m_allowedToMap = false;
                    } else if (input.wasButtonPressed(Buttons.Back)) {
                        ButtonToRemap.useGamepadButton(Buttons.Back);
                        ButtonToRemap = null;
                        m_allowedToMap = false;
                    }
                }
            }

            // Rebuilding here rather than in the tab handlers keeps the component lists unchanged
            // while the tab press is still being handled. The screen manager and InGameUI are then
            // told that the scheme changed.
            if (m_setupRemappableButtson) {
                setupRemappableButtons();
                scaleRemappableForResolution();
                App.getScreenManager().onControlSchemeChanged();
                InGameUI.onControlSchemeChanged();
            }
        }

        /// <summary>
        /// Each frame every tab, icon and the fake panel are removed and re-added. The active
        /// scheme's tab and icon are added last, after m_fakePanel, and the two inactive pairs are
        /// added before it.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            m_components.Remove(m_keyboardTab);
            m_components.Remove(m_keyboardIcon);
            m_components.Remove(m_mouseTab);
            m_components.Remove(m_mouseIcon);
            m_components.Remove(m_gamepadTab);
            m_components.Remove(m_gamepadIcon);
            m_components.Remove(m_fakePanel);

            if (ConfigOptions.UseMouse) {
                if (ConfigOptions.UseWASD) {
                    addComponent(m_mouseTab);
                    addComponent(m_mouseIcon);
                    addComponent(m_gamepadTab);
                    addComponent(m_gamepadIcon);
                    addComponent(m_fakePanel);
                    addComponent(m_keyboardTab);
                    addComponent(m_keyboardIcon);
                } else {
                    addComponent(m_keyboardTab);
                    addComponent(m_keyboardIcon);
                    addComponent(m_gamepadTab);
                    addComponent(m_gamepadIcon);
                    addComponent(m_fakePanel);
                    addComponent(m_mouseTab);
                    addComponent(m_mouseIcon);
                }
            } else {
                addComponent(m_keyboardTab);
                addComponent(m_keyboardIcon);
                addComponent(m_mouseTab);
                addComponent(m_mouseIcon);
                addComponent(m_fakePanel);
                addComponent(m_gamepadTab);
                addComponent(m_gamepadIcon);
            }

            // A disconnected pad always dims the gamepad tab. A connected pad shows it white only
            // while the gamepad scheme is active and dims it in either mouse scheme.
            if (!PlayerManager.getPlayer().IsConnected) {
                Color color = GUIConstants.DIM_COLOR;
                m_gamepadTab.setColor(color);
                m_gamepadIcon.setColor(color);
            } else {
                if (ConfigOptions.UseMouse) {
                    m_gamepadTab.setColor(DIM_COLOR);
                    m_gamepadIcon.setColor(DIM_COLOR);
                } else {
                    m_gamepadTab.setColor(Color.White);
                    m_gamepadIcon.setColor(Color.White);
                }
            }
        }

        /// <summary>
        /// Returns early when the keyboard scheme is already active, so there is no sound and no
        /// rebuild.
        /// </summary>
        private void pressSetKeyboardControls() {
            if (ConfigOptions.UseMouse && ConfigOptions.UseWASD) {
                return;
            }

            setKeyboardControls();
            AudioManager.PlayCue("BuildItemConfirm");
        }

        /// <summary>
        /// The flags are written first because CursorManager.Visible,
        /// ProgressManager.setupControlFlags and onControlsChanged all read them. resetTabs dims
        /// the keyboard and mouse tabs before this scheme's tab is set back to white.
        /// </summary>
        private void setKeyboardControls() {
            ConfigOptions.UseMouse = true;
            ConfigOptions.UseWASD = true;
            CursorManager.Visible = ConfigOptions.UseMouse;
            ProgressManager.setupControlFlags();
            Controls.setKeyboardScheme();

            resetTabs();
            m_keyboardTab.setColor(Color.White);
            m_keyboardIcon.setColor(Color.White);

            m_name.setText(GameDataManager.getDisplayName("ControlScheme_Keyboard"));
            m_description.setText(GameDataManager.getDescription("ControlScheme_Keyboard"));

            onControlsChanged();
        }

        /// <summary>
        /// Returns early only when the mouse scheme, meaning UseMouse without WASD, is already
        /// active.
        /// </summary>
        private void pressSetMouseControls() {
            if (ConfigOptions.UseMouse && !ConfigOptions.UseWASD) {
                return;
            }

            setMouseControls();
            AudioManager.PlayCue("BuildItemConfirm");
        }

        private void setMouseControls() {
            ConfigOptions.UseMouse = true;
            ConfigOptions.UseWASD = false;
            CursorManager.Visible = ConfigOptions.UseMouse;
            ProgressManager.setupControlFlags();
            Controls.setMouseScheme();

            resetTabs();
            m_mouseTab.setColor(Color.White);
            m_mouseIcon.setColor(Color.White);

            m_name.setText(GameDataManager.getDisplayName("ControlScheme_Mouse"));
            m_description.setText(GameDataManager.getDescription("ControlScheme_Mouse"));

            onControlsChanged();
        }

        /// <summary>
        /// Skipped when the gamepad scheme is already active. The confirm sound still plays when
        /// setGamepadControls bails out because no pad is connected.
        /// </summary>
        private void pressSetGamepadControls() {
            if (!ConfigOptions.UseMouse) {
                return;
            }

            setGamepadControls();
            AudioManager.PlayCue("BuildItemConfirm");
        }

        /// <summary>
        /// Without a connected pad, this shows the missing-gamepad message in the info panel and
        /// changes nothing else. No flag is written and no rebuild is flagged.
        /// </summary>
        private void setGamepadControls() {
            if (!PlayerManager.getPlayer().IsConnected) {
                displayInfoPanel(GameDataManager.getDisplayName("MissingGamepad"));
                return;
            }

            ConfigOptions.UseMouse = false;
            ConfigOptions.UseWASD = false;
            CursorManager.Visible = ConfigOptions.UseMouse;
            ProgressManager.setupControlFlags();
            Controls.setKeyboardScheme();

            // Both the keyboard and mouse tabs are dimmed, and none is re-brightened here; the
            // gamepad tab's colour is handled in Update.
            resetTabs();
            m_name.setText(GameDataManager.getDisplayName("ControlScheme_Gamepad"));
            m_description.setText(GameDataManager.getDescription("ControlScheme_Gamepad"));

            onControlsChanged();
        }

        /// <summary>
        /// Marks the rows for a rebuild and copies the scheme into the profile, if there is one.
        /// Gamepad is stored as the inverse of UseMouse, so the keyboard scheme saves Gamepad false
        /// and WASD true.
        /// </summary>
        private void onControlsChanged() {
            m_setupRemappableButtson = true;
            CursorManager.Visible = ConfigOptions.UseMouse;
            ProgressManager.setupControlFlags();

            if (m_profile != null) {
                m_profile.Gamepad = !ConfigOptions.UseMouse;
                m_profile.WASD = ConfigOptions.UseWASD;
            }
        }

        private void resetTabs() {
            m_keyboardTab.setColor(DIM_COLOR);
            m_keyboardIcon.setColor(DIM_COLOR);
            m_mouseTab.setColor(DIM_COLOR);
            m_mouseIcon.setColor(DIM_COLOR);
        }

        /// <summary>
        /// The info panel is hidden while the base screen draws, then shown and drawn in a sprite
        /// batch of its own. This keeps it, with its dimming box, above every other component on
        /// this screen.
        /// </summary>
        public override void Draw(GameTime gameTime) {
            if (m_infoPanel != null) {
                m_dimBox.hide();
                m_infoPanel.hide();
                m_infoText.hide();
            }
            base.Draw(gameTime);

            ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            {
                if (m_infoPanel != null) {
                    m_dimBox.show();
                    m_infoPanel.show();
                    m_infoText.show();

                    m_dimBox.Draw(ScreenManager.SpriteBatch);
                    m_infoPanel.Draw(ScreenManager.SpriteBatch);
                    m_infoText.Draw(ScreenManager.SpriteBatch);
                }
            }
            ScreenManager.SpriteBatch.End();
        }

        /// <summary>
        /// Ignored while a row is waiting for input. Only the actions listed for the current
        /// scheme, which are the contents of m_controls, are reset.
        /// </summary>
        private void restoreDefaults() {
            if (ButtonToRemap != null) {
                return;
            }

            foreach (RemappableButton button in m_controls) {
                button.restoreDefaults();
            }
        }

        /// <summary>
        /// In mouse schemes the X button moves to (1594, 924), and the cancel button is renamed
        /// "Confirm" and placed 75 pixels below it. In gamepad mode the Y and confirm buttons are
        /// created instead, with the confirm button left blank and disabled.
        /// </summary>
        protected override void setupControls() {
            base.setupControls();

            m_xButton = createButtonX(this);
            m_xButton.setText(GameDataManager.getDisplayName("Restore Defaults"));
            m_xButton.OnActivated = restoreDefaults;
            m_xButton.enable();

            m_cancelButton = createCancelButton(this);
            m_cancelButton.setText(GameDataManager.getDisplayName("Shell_Back"));
            m_cancelButton.OnActivated = pressCancel;
            m_cancelButton.setPressSound("MenuBack");

            if (ConfigOptions.UseMouse) {
                m_xButton.setLocation(1594, 924);
                m_cancelButton.setText(GameDataManager.getDisplayName("Confirm"));
                m_cancelButton.setNormalTexture("GUI\\Shell\\button_backing01");
                m_cancelButton.setSelectedTexture("GUI\\Shell\\button_backing01", GUIComponentButton.SelectionTextureType.REPLACE, Vector2.Zero);
                m_cancelButton.setLocation(m_xButton.getLocation().X, m_xButton.getLocation().Y + 75);
            } else {
                m_yButton = createButtonY(this);
                m_confirmButton = createConfirmButtonOnly(this);
                m_confirmButton.setText(string.Empty);
                m_confirmButton.disable();
            }
        }

        /// <summary>
        /// Leaving is blocked while a remap is pending, so the screen never exits with
        /// ButtonToRemap still set. As a static field, it would outlive this screen.
        /// </summary>
        private void pressCancel() {
            if (ButtonToRemap != null) {
                return;
            }

            ExitScreen();
        }

        /// <summary>
        /// Rebuilds the bottom button bar for the new scheme and rescales each button. In mouse
        /// schemes m_yButton and m_confirmButton are only assigned if an earlier gamepad setup
        /// created them.
        /// </summary>
        public override void onControlSchemeChanged() {
            base.onControlSchemeChanged();
            setupControls();
            scaleForResolution(m_cancelButton);
            scaleForResolution(m_confirmButton);
            scaleForResolution(m_xButton);
            scaleForResolution(m_yButton);
        }

        /// <summary>
        /// The bindings are written against m_profile before the profile is saved, so the saved
        /// file carries the rebindings and the Gamepad and WASD flags set in onControlsChanged.
        /// </summary>
        protected override void onExit() {
            base.onExit();

            Controls.saveControls(m_profile);
            ProfileManager.saveProfile(m_profile);
        }
    }
}
