/*
 * Holds the game's remappable input bindings as static RemappableButton fields. Each binding can
 * pair a keyboard key, a gamepad button and a mouse button, and answers held or pressed queries
 * against an InputHandler. The static constructor builds two complete schemes into KeyboardScheme
 * and MouseScheme. setKeyboardScheme or setMouseScheme then points the static fields at one list's
 * objects by ControlName. saveControls writes each scheme to its own per-profile file as a count
 * followed by serialized buttons. loadControls copies stored bindings back onto the existing list
 * objects by matching ControlName, so the active fields see the change at once.
 */
using System;
using System.Collections.Generic;
using EasyStorage;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI.Input
{
    /// <summary>
    /// All state here is static and shared process-wide; the button fields are usable only after
    /// the static constructor has built both schemes and selected the keyboard one.
    /// </summary>
    public static class Controls
    {
        // For accessing a RemappableButton easily in the code
        public static RemappableButton Up;
        public static RemappableButton Down;
        public static RemappableButton Left;
        public static RemappableButton Right;

        public static RemappableButton Move;
        public static RemappableButton Dodge;
        public static RemappableButton Stop;
        public static RemappableButton SecondaryAttack;
        public static RemappableButton PrimaryAttack;
        public static RemappableButton SpecialAttack;
        public static RemappableButton Shield;
        public static RemappableButton Heal;
        public static RemappableButton Reload;
        public static RemappableButton Use;
        public static RemappableButton Inventory;
        public static RemappableButton Pause;
        public static RemappableButton Revive;
        public static RemappableButton CycleLeft;
        public static RemappableButton CycleRight;
        public static RemappableButton Select;

        /// <summary>
        /// With the setup below, each list holds twenty entries in addButtons order, some of them
        /// null: the keyboard list has null Move and Stop, and the mouse list has null Up, Down,
        /// Left and Right.
        /// </summary>
        public static List<RemappableButton> KeyboardScheme;
        public static List<RemappableButton> MouseScheme;

        /// <summary>
        /// Content path of the generic key texture that getTexturePath returns, at scale 0.74, for
        /// any bound key while the mouse option is on.
        /// </summary>
        public const string BLANK_KEY_PATH = "GUI\\BlankKey";

        /// <summary>
        /// Size argument handed to each BinarySaveData created in saveControls, one per scheme
        /// file.
        /// </summary>
        public const int CONTROL_SIZE = 1024;
        /// <summary>
        /// Appended to the profile name to form the keyboard scheme's file name, so a profile named
        /// P1 saves to P1.keyctrls; the mouse scheme uses the extension below in the same way.
        /// </summary>
        public const string KEYBOARD_CONTROLS_EXTENSION = ".keyctrls";
        public const string MOUSE_CONTROLS_EXTENSION = ".mousectrls";

        /// <summary>
        /// Mouse inputs as bit values: each base button is a single bit from 1 &lt;&lt; 20 up to 1
        /// &lt;&lt; 24, so Left is 1048576. The wheel values carry the XButton2 bit plus a bit of
        /// their own; WheelUp is 16777216 | 33554432 = 50331648. Neither wheel value equals
        /// XButton2, so exact comparisons against XButton2 do not match them.
        /// </summary>
        public enum MouseButtons
        {
            None = 0,
            Left = 1 << 20,
            Right = 1 << 21,
            Middle = 1 << 22,
            XButton1 = 1 << 23,
            XButton2 = 1 << 24,
            WheelUp = XButton2 | (1 << 25),
            WheelDown = XButton2 | (1 << 26),
        }

        // holds the info of a remappable controller button
        public class RemappableButton
        {
            // to allow for save upgrades
            private const int VERSION = 1;

            /// <summary>
            /// Lookup key that ties a button to its slot: loadScheme, getButton and loadKeyMappings
            /// all match on this string, so it has to be unique within a scheme and stable across
            /// saves.
            /// </summary>
            public string ControlName { get; set; }
            /// <summary>
            /// Each binding is paired with a Use flag, and the value is consulted only when its
            /// flag is true; turning a flag off disables a binding without losing the stored value.
            /// </summary>
            public Keys Key;
            public bool UseKey;
            public Buttons GamepadButton;
            public bool UseGamepadButton;
            public MouseButtons MouseButton;
            public bool UseMouseButton;

            /// <summary>
            /// Snapshot taken by setDefaults and put back by restoreDefaults; ControlName and
            /// RequiresShift are not part of it.
            /// </summary>
            public Keys DefaultKey;
            public bool DefaultUseKey;
            public Buttons DefaultGamepadButton;
            public bool DefaultUseGamepadButton;
            public MouseButtons DefaultMouseButton;
            public bool DefaultUseMouseButton;
            /// <summary>
            /// When true, isDown reports false unless shift is held. It is saved, loaded and copied
            /// with the bindings, but no constructor sets it.
            /// </summary>
            public bool RequiresShift { get; set; }

            /// <summary>
            /// Returned by the name getters when the binding they describe is turned off.
            /// </summary>
            public const string NO_MAPPING_NAME = "--";
            /// <summary>
            /// Short labels used by getGamepadButtonName when GameAssetManager.UseHotTexture is
            /// true, keyed by the Buttons value cast to int. The sixteen entries cover the face
            /// buttons, D-pad, shoulders, triggers, stick clicks, Start and Back.
            /// </summary>
            private static Dictionary<int, string> PS4Names = new Dictionary<int, string>()
            {
                {(int)Buttons.A,      "X" },
                {(int)Buttons.B,      "O" },
                {(int)Buttons.X,      "Sq" },
                {(int)Buttons.Y,      "Tri" },
                {(int)Buttons.Start,  "Options" },
                {(int)Buttons.Back,   "Share" },
                {(int)Buttons.DPadUp,    "D-Up" },
                {(int)Buttons.DPadDown,  "D-Dn" },
                {(int)Buttons.DPadLeft,  "D-Lt" },
                {(int)Buttons.DPadRight, "D-Rt" },
                {(int)Buttons.LeftShoulder, "L1" },
                {(int)Buttons.RightShoulder, "R1" },
                {(int)Buttons.LeftTrigger, "L2" },
                {(int)Buttons.RightTrigger, "R2" },
                {(int)Buttons.LeftStick, "L3" },
                {(int)Buttons.RightStick, "R3" },
            };

            /// <summary>
            /// Picks one label with priority key, then mouse, then gamepad, and passes the raw enum
            /// or mouse string through GameDataManager.getDisplayName. A button with both UseKey
            /// and UseGamepadButton set therefore shows only its key. It never uses the label
            /// table.
            /// </summary>
            public string getButtonName()
            {
                if(UseKey)
                    return GameDataManager.getDisplayName(Key.ToString());
                else if(UseMouseButton)
                    return GameDataManager.getDisplayName(Controls.getMouseButtonString(MouseButton));
                else if(UseGamepadButton)
                    return GameDataManager.getDisplayName(GamepadButton.ToString());

                return NO_MAPPING_NAME;
            }
            /// <summary>
            /// Per-device variants of getButtonName for showing each binding separately; each
            /// returns NO_MAPPING_NAME when its own flag is off, whatever the other flags say.
            /// </summary>
            public string getKeyName()
            {
                if(UseKey)
                    return GameDataManager.getDisplayName(Key.ToString());

                return NO_MAPPING_NAME;
            }
            public string getMouseButtonName()
            {
                if(UseMouseButton)
                    return GameDataManager.getDisplayName(Controls.getMouseButtonString(MouseButton));

                return NO_MAPPING_NAME;
            }
            /// <summary>
            /// With UseHotTexture on, the table lookup requires GamepadButton to be one of its
            /// sixteen keys; Dictionary throws KeyNotFoundException for any other value, such as a
            /// thumbstick direction.
            /// </summary>
            public string getGamepadButtonName()
            {
                if(UseGamepadButton)
                {
                    if(GameAssetManager.UseHotTexture)
                        return PS4Names[(int)GamepadButton];
                    else
                        return GameDataManager.getDisplayName(GamepadButton.ToString());
                }

                return NO_MAPPING_NAME;
            }

            /// <summary>
            /// Records the current bindings as the values restoreDefaults returns to. The binding
            /// constructors call it last, and the scheme setups call it again after changing a key
            /// so that the new key becomes the default.
            /// </summary>
            public void setDefaults()
            {
                DefaultKey = Key;
                DefaultMouseButton = MouseButton;
                DefaultGamepadButton = GamepadButton;
                DefaultUseKey = UseKey;
                DefaultUseMouseButton = UseMouseButton;
                DefaultUseGamepadButton = UseGamepadButton;
            }

            /// <summary>
            /// Puts back the snapshot from the most recent setDefaults. Buttons built by the
            /// parameterless or name-only constructor, or by load, never took that snapshot, so
            /// their fields revert to type defaults such as Keys.None and false.
            /// </summary>
            public void restoreDefaults()
            {
                Key = DefaultKey;
                MouseButton = DefaultMouseButton;
                GamepadButton = DefaultGamepadButton;
                UseKey = DefaultUseKey;
                UseMouseButton = DefaultUseMouseButton;
                UseGamepadButton = DefaultUseGamepadButton;
            }

            /// <summary>
            /// Creates a slot with nothing enabled; with every Use flag false, isDown and
            /// wasPressed always return false for it.
            /// </summary>
            public RemappableButton(string name)
            {
                ControlName = name;
                Key = Keys.None;
                GamepadButton = Buttons.Back;//highly unlikely that unset buttons will default
                MouseButton = MouseButtons.None;
                UseKey = false;
                UseGamepadButton = false;
                UseMouseButton = false;
            }

            /// <summary>
            /// Used by load, which fills ControlName and every binding from the stream afterwards.
            /// </summary>
            public RemappableButton()
            {
                Key = Keys.None;
                GamepadButton = Buttons.Back;//highly unlikely that unset buttons will default
                MouseButton = MouseButtons.None;
                UseKey = false;
                UseGamepadButton = false;
                UseMouseButton = false;
            }

            /// <summary>
            /// The binding constructors set only the fields they receive, and the rest keep their
            /// type defaults. A key-only button therefore has GamepadButton 0, and getTexturePath
            /// finds no gamepad texture for it.
            /// </summary>
            public RemappableButton(string name, Keys key)
            {
                ControlName = name;
                Key = key;
                UseKey = true;

                setDefaults();
            }

            public RemappableButton(string name, Buttons gamepadButton)
            {
                ControlName = name;
                GamepadButton = gamepadButton;
                UseGamepadButton = true;

                setDefaults();
            }

            public RemappableButton(string name, Keys key, Buttons gamepadButton)
            {
                ControlName = name;
                Key = key;
                UseKey = true;
                GamepadButton = gamepadButton;
                UseGamepadButton = true;

                setDefaults();
            }

            public RemappableButton(string name, MouseButtons mouseButton)
            {
                ControlName = name;
                MouseButton = mouseButton;
                UseMouseButton = true;

                setDefaults();
            }

            public RemappableButton(string name, MouseButtons mouseButton, Buttons gamepadButton)
            {
                ControlName = name;
                MouseButton = mouseButton;
                UseMouseButton = true;
                GamepadButton = gamepadButton;
                UseGamepadButton = true;

                setDefaults();
            }

            /// <summary>
            /// A Keys.None key leaves UseKey false, so passing it yields a gamepad-and-mouse button
            /// such as Select. The gamepad and mouse bindings are enabled unconditionally, even
            /// when MouseButtons.None is given.
            /// </summary>
            public RemappableButton(string name, Keys key, Buttons gamepadButton, MouseButtons mouseButton)
            {
                ControlName = name;
                if (key != Keys.None)
                {
                    Key = key;
                    UseKey = true;
                }
                GamepadButton = gamepadButton;
                UseGamepadButton = true;
                MouseButton = mouseButton;
                UseMouseButton = true;

                setDefaults();
            }

            /// <summary>
            /// Held-state test, checked in the order key, mouse, gamepad, with the first match
            /// winning; the shift requirement is tested first and overrides everything. Gamepad
            /// input counts only while ConfigOptions.UseMouse is false, so in mouse mode a button
            /// mapped to A on the pad is ignored.
            /// </summary>
            public bool isDown(InputHandler input)
            {
                if(RequiresShift && !input.isShiftDown())
                    return false;

                if (UseKey && input.isKeyDown(Key))
                {
                    return true;
                }
                else if (UseMouseButton && input.isMoueButtonDown(MouseButton))
                {
                    return true;
                }
                else if (!(bool)ConfigOptions.UseMouse && UseGamepadButton && input.isButtonDown(GamepadButton))
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Edge-triggered counterpart of isDown, with the same device order and the same
            /// UseMouse gate on the gamepad; unlike isDown, it does not check RequiresShift.
            /// </summary>
            public bool wasPressed(InputHandler input)
            {
                if (UseKey && input.wasKeyPressed(Key))
                {
                    return true;
                }
                else if (UseMouseButton && input.wasMouseButtonPressed(MouseButton))
                {
                    return true;
                }
                else if (!(bool)ConfigOptions.UseMouse && UseGamepadButton && input.wasButtonPressed(GamepadButton))
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// useKey and useMouseButton store the value and enable the binding but do not call
            /// setDefaults. A change made here is undone by restoreDefaults unless setDefaults
            /// follows, as in the French branches of the scheme setups.
            /// </summary>
            public void useKey(Keys key)
            {
                UseKey = true;
                Key = key;
            }

            public void useMouseButton(MouseButtons mouseButton)
            {
                UseMouseButton = true;
                MouseButton = mouseButton;
            }

            /// <summary>
            /// Stores the gamepad value only; UseGamepadButton keeps whatever it was.
            /// </summary>
            public void useGamepadButton(Buttons gamepadButton)
            {
                GamepadButton = gamepadButton;
            }

            /// <summary>
            /// Turns off the key and mouse bindings but keeps their values, and leaves the gamepad
            /// binding as it is.
            /// </summary>
            public void clear()
            {
                UseKey = false;
                UseMouseButton = false;
            }

            /// <summary>
            /// Returns an empty string, not NO_MAPPING_NAME, when no key is bound; otherwise it
            /// gives the same text as getKeyName.
            /// </summary>
            public string getKeyString()
            {
                if(!UseKey)
                    return string.Empty;

                return GameDataManager.getDisplayName(Key.ToString());
            }

            /// <summary>
            /// Chooses a prompt icon and its draw scale. In mouse mode, a bound key wins with the
            /// blank key at 0.74, then the five single-bit mouse buttons at 1.0. Everything else
            /// falls through to the gamepad checks, including WheelUp, WheelDown and every case
            /// while UseMouse is false. Those checks test GamepadButton by value without looking at
            /// UseGamepadButton.
            /// </summary>
            public string getTexturePath(out float scale)
            {
                if ((bool)ConfigOptions.UseMouse && UseKey)
                {
                    scale = 0.74f;
                    return BLANK_KEY_PATH;
                }
                else if ((bool)ConfigOptions.UseMouse && UseMouseButton)
                {
                    if (MouseButton == MouseButtons.Left)
                    {
                        scale = 1.0f;
                        return "GUI\\LeftMouse";
                    }
                    else if (MouseButton == MouseButtons.Right)
                    {
                        scale = 1.0f;
                        return "GUI\\RightMouse";
                    }
                    else if (MouseButton == MouseButtons.Middle)
                    {
                        scale = 1.0f;
                        return "GUI\\MiddleMouse";
                    }
                    else if (MouseButton == MouseButtons.XButton1)
                    {
                        scale = 1.0f;
                        return "GUI\\MB4";
                    }
                    else if (MouseButton == MouseButtons.XButton2)
                    {
                        scale = 1.0f;
                        return "GUI\\MB5";
                    }
                }

                // Face buttons draw at 0.65; triggers, shoulders and sticks at 0.4; Back and Start
                // at 0.8. For example, Heal, bound to Y, resolves to the Y face texture at 0.65
                // when UseMouse is false.
                if (GamepadButton == Buttons.A)
                {
                    scale = 0.65f;
                    return "GUI\\XboxController\\FaceButton_A_Color";
                }
                else if (GamepadButton == Buttons.B)
                {
                    scale = 0.65f;
                    return "GUI\\XboxController\\FaceButton_B_Color";
                }
                else if (GamepadButton == Buttons.X)
                {
                    scale = 0.65f;
                    return "GUI\\XboxController\\FaceButton_X_Color";
                }
                else if (GamepadButton == Buttons.Y)
                {
                    scale = 0.65f;
                    return "GUI\\XboxController\\FaceButton_Y_Color";
                }
                else if (GamepadButton == Buttons.LeftTrigger)
                {
                    scale = 0.4f;
                    return "GUI\\XboxController\\xboxControllerLeftTrigger";
                }
                else if (GamepadButton == Buttons.RightTrigger)
                {
                    scale = 0.4f;
                    return "GUI\\XboxController\\xboxControllerRightTrigger";
                }
                else if (GamepadButton == Buttons.LeftShoulder)
                {
                    scale = 0.4f;
                    return "GUI\\XboxController\\xboxControllerLeftShoulder";
                }
                else if (GamepadButton == Buttons.RightShoulder)
                {
                    scale = 0.4f;
                    return "GUI\\XboxController\\xboxControllerRightShoulder";
                }
                else if (GamepadButton == Buttons.Back)
                {
                    scale = 0.8f;
                    return "GUI\\XboxController\\xboxControllerBack";
                }
                else if (GamepadButton == Buttons.Start)
                {
                    scale = 0.8f;
                    return "GUI\\XboxController\\xboxControllerStart";
                }
                else if (GamepadButton == Buttons.LeftStick || GamepadButton == Buttons.LeftThumbstickDown)
                {
                    scale = 0.4f;
                    return "GUI\\XboxController\\xboxControllerLeftThumbstick";
                }
                else if (GamepadButton == Buttons.RightStick || GamepadButton == Buttons.RightThumbstickDown)
                {
                    scale = 0.4f;
                    return "GUI\\XboxController\\xboxControllerRightThumbstick";
                }

                // An empty path with scale 1 means no icon matched; scale must still be assigned
                // because an out parameter has to be set on every return path.
                scale = 1f;
                return string.Empty;
            }

            /// <summary>
            /// Writes a fixed record: VERSION, the name, the three enums, then the four flags. load
            /// reads the same fields in the same order and rejects a record whose leading int
            /// differs from VERSION, so any change here has to be mirrored there.
            /// </summary>
            public void save(ISaveData saveData)
            {
                saveData.saveInt(VERSION);
                saveData.saveString(ControlName);
                saveData.saveEnum(Key);
                saveData.saveEnum(GamepadButton);
                saveData.saveEnum(MouseButton);
                saveData.saveBool(UseKey);
                saveData.saveBool(UseGamepadButton);
                saveData.saveBool(UseMouseButton);
                saveData.saveBool(RequiresShift);
            }

            /// <summary>
            /// Copies the bindings and RequiresShift but not ControlName or the Default snapshot. A
            /// loaded mapping replaces the live values, while restoreDefaults still returns to the
            /// built-in ones.
            /// </summary>
            public void copy(RemappableButton other)
            {
                Key = other.Key;
                GamepadButton = other.GamepadButton;
                MouseButton = other.MouseButton;
                UseKey = other.UseKey;
                UseGamepadButton = other.UseGamepadButton;
                UseMouseButton = other.UseMouseButton;
                RequiresShift = other.RequiresShift;
            }

            // returns null if there is a problem
            public static RemappableButton load(ILoadData loadData)
            {
                // A version mismatch returns null before the rest of the record is read, and
                // loadKeyMappings skips null results.
                if(loadData.loadInt() != VERSION) // doing it this way for now
                    return null;

                // Fields are read in exactly the order save wrote them; loadEnum is given the enum
                // type to read.
                RemappableButton loadedButton = new RemappableButton();
                loadedButton.ControlName = loadData.loadString();
                loadedButton.Key = (Keys)loadData.loadEnum(typeof(Keys));
                loadedButton.GamepadButton = (Buttons)loadData.loadEnum(typeof(Buttons));
                loadedButton.MouseButton = (MouseButtons)loadData.loadEnum(typeof(MouseButtons));
                loadedButton.UseKey = loadData.loadBool();
                loadedButton.UseGamepadButton = loadData.loadBool();
                loadedButton.UseMouseButton = loadData.loadBool();
                loadedButton.RequiresShift = loadData.loadBool();

                return loadedButton;
            }
        }
        
        #region
        /// <summary>
        /// Order matters here. setupMouseScheme reassigns every static button field and leaves Up
        /// through Right null, so the final setKeyboardScheme is what points the fields back at the
        /// keyboard list's objects. Without it, the game would start on the mouse scheme's objects.
        /// </summary>
        static Controls()
        {
            setupKeyboardScheme();
            setupMouseScheme();

            setKeyboardScheme();
        }

        /// <summary>
        /// Builds a new object for every keyboard slot. Move and Stop are set to null here and stay
        /// as null placeholders in KeyboardScheme.
        /// </summary>
        private static void setupKeyboardScheme()
        {
            Up = new RemappableButton("HowToPlay_Up", Keys.W, Buttons.DPadUp);
            Down = new RemappableButton("HowToPlay_Down", Keys.S, Buttons.DPadDown);
            Left = new RemappableButton("HowToPlay_Left", Keys.A, Buttons.DPadLeft);
            Right = new RemappableButton("HowToPlay_Right", Keys.D, Buttons.DPadRight);

            Move = null;
            // Keyboard defaults pair keys with gamepad buttons. The two basic attacks pass
            // Keys.None, so they have no key and use the left and right mouse buttons. Some slots
            // share an input: Pause and Revive both use Escape and Start, and Use shares X with
            // PrimaryAttack.
            Dodge = new RemappableButton("HowToPlay_A", Keys.Space, Buttons.A);
            Stop = null;
            SecondaryAttack = new RemappableButton("HowToPlay_Attack1", Keys.None, Buttons.B, MouseButtons.Left);
            PrimaryAttack = new RemappableButton("HowToPlay_Attack2", Keys.None, Buttons.X, MouseButtons.Right);
            SpecialAttack = new RemappableButton("HowToPlay_RT", Keys.Q, Buttons.RightTrigger, MouseButtons.Middle);
            Shield = new RemappableButton("HowToPlay_RS", Keys.LeftShift, Buttons.LeftTrigger, MouseButtons.XButton1);
            Heal = new RemappableButton("HowToPlay_Y", Keys.F, Buttons.Y);

            Reload = new RemappableButton("HowToPlay_Reload", Keys.R, Buttons.RightStick);
            Use = new RemappableButton("Use", Keys.E, Buttons.X);

            Inventory = new RemappableButton("HowToPlay_Back", Keys.Tab, Buttons.Back);
            Pause = new RemappableButton("HowToPlay_Start", Keys.Escape, Buttons.Start);
            Revive = new RemappableButton("Revive", Keys.Escape, Buttons.Start);
            CycleLeft = new RemappableButton("CycleTargetForward", Keys.PageUp, Buttons.LeftShoulder, Controls.MouseButtons.WheelUp);
            CycleRight = new RemappableButton("CycleTargetBack", Keys.PageDown, Buttons.RightShoulder, Controls.MouseButtons.WheelDown);
            Select = new RemappableButton("Select", Keys.None, Buttons.A, Controls.MouseButtons.Left);

            // For the French language, the code rebinds Up to Z, Left to Q and SpecialAttack to A,
            // then takes a new default snapshot so restoreDefaults keeps these keys.
            if (Localization.Lang == "fr")
            {
                Up.useKey(Keys.Z);
                Up.setDefaults();

                Left.useKey(Keys.Q);
                Left.setDefaults();

                SpecialAttack.useKey(Keys.A);
                SpecialAttack.setDefaults();
            }
            

            // The list is filled from the static fields just assigned, so it holds the same
            // objects those fields point to.
            KeyboardScheme = new List<RemappableButton>();
            addButtons(KeyboardScheme);
        }

        /// <summary>
        /// Builds the same slots as fresh objects for mouse play. Movement uses Move on the left
        /// mouse button and Stop on S, and the four direction slots are null. PrimaryAttack moves
        /// to W and SecondaryAttack to the right mouse button.
        /// </summary>
        private static void setupMouseScheme()
        {
            Up = null;
            Down = null;
            Left = null;
            Right = null;

            Move = new RemappableButton("HowToPlay_LS", MouseButtons.Left);
            Dodge = new RemappableButton("HowToPlay_A", Keys.Space, Buttons.A);
            Stop = new RemappableButton("HowToPlay_Stop", Keys.S);
            SecondaryAttack = new RemappableButton("HowToPlay_Attack1", Keys.None, Buttons.B, MouseButtons.Right);
            PrimaryAttack = new RemappableButton("HowToPlay_Attack2", Keys.W, Buttons.X);
            SpecialAttack = new RemappableButton("HowToPlay_RT", Keys.Q, Buttons.RightTrigger, MouseButtons.Middle);
            Shield = new RemappableButton("HowToPlay_RS", Keys.LeftShift, Buttons.LeftTrigger, MouseButtons.XButton1);
            Heal = new RemappableButton("HowToPlay_Y", Keys.F, Buttons.Y);

            Reload = new RemappableButton("HowToPlay_Reload", Keys.R, Buttons.RightStick);
            Use = new RemappableButton("Use", Keys.E, Buttons.X);

            Inventory = new RemappableButton("HowToPlay_Back", Keys.Tab, Buttons.Back);
            Pause = new RemappableButton("HowToPlay_Start", Keys.Escape, Buttons.Start);
            Revive = new RemappableButton("Revive", Keys.Escape, Buttons.Start);
            CycleLeft = new RemappableButton("CycleTargetForward", Keys.PageUp, Buttons.LeftShoulder, Controls.MouseButtons.WheelUp);
            CycleRight = new RemappableButton("CycleTargetBack", Keys.PageDown, Buttons.RightShoulder, Controls.MouseButtons.WheelDown);
            Select = new RemappableButton("Select", Keys.None, Buttons.A, Controls.MouseButtons.Left);

            // Only SpecialAttack changes for French; Up and Left are null in this scheme.
            if (Localization.Lang == "fr")
            {
                SpecialAttack.useKey(Keys.A);
                SpecialAttack.setDefaults();
            }
            MouseScheme = new List<RemappableButton>();
            addButtons(MouseScheme);
        }

        /// <summary>
        /// Sets the slot order for both lists, including the null slots. Saving skips nulls and
        /// loading matches by ControlName, so this order does not affect the files.
        /// </summary>
        private static void addButtons(List<RemappableButton> buttons)
        {
            buttons.Clear();
            buttons.Add(Up);
            buttons.Add(Down);
            buttons.Add(Left);
            buttons.Add(Right);
            buttons.Add(Move);
            buttons.Add(Dodge);
            buttons.Add(Stop);
            buttons.Add(SecondaryAttack);
            buttons.Add(PrimaryAttack);
            buttons.Add(SpecialAttack);
            buttons.Add(Shield);
            buttons.Add(Heal);
            buttons.Add(Reload);
            buttons.Add(Use);
            buttons.Add(Inventory);
            buttons.Add(Pause);
            buttons.Add(Revive);
            buttons.Add(CycleLeft);
            buttons.Add(CycleRight);
            buttons.Add(Select);
        }

        // gets the newly loaded controls
        private static void loadScheme(List<RemappableButton> schemeButtons)
        {
            // Each field takes the first list entry whose ControlName matches. A name absent from
            // the list, such as HowToPlay_LS in the keyboard list, sets the field to null; this is
            // how switching schemes clears the unused slots.
            Up = getButton(schemeButtons, "HowToPlay_Up");
            Down = getButton(schemeButtons, "HowToPlay_Down");
            Left = getButton(schemeButtons, "HowToPlay_Left");
            Right = getButton(schemeButtons, "HowToPlay_Right");
            Move = getButton(schemeButtons, "HowToPlay_LS");
            Dodge = getButton(schemeButtons, "HowToPlay_A");
            Stop = getButton(schemeButtons, "HowToPlay_Stop");
            SecondaryAttack = getButton(schemeButtons, "HowToPlay_Attack1");
            PrimaryAttack = getButton(schemeButtons, "HowToPlay_Attack2");
            SpecialAttack = getButton(schemeButtons, "HowToPlay_RT");
            Shield = getButton(schemeButtons, "HowToPlay_RS");
            Heal = getButton(schemeButtons, "HowToPlay_Y");
            Reload = getButton(schemeButtons, "HowToPlay_Reload");
            Use = getButton(schemeButtons, "Use");
            Inventory = getButton(schemeButtons, "HowToPlay_Back");
            Pause = getButton(schemeButtons, "HowToPlay_Start");
            Revive = getButton(schemeButtons, "Revive");
            CycleLeft = getButton(schemeButtons, "CycleTargetForward");
            CycleRight = getButton(schemeButtons, "CycleTargetBack");
            Select = getButton(schemeButtons, "Select");
        }

        /// <summary>
        /// Linear scan that tolerates null entries and returns null when nothing matches.
        /// </summary>
        private static RemappableButton getButton(List<RemappableButton> buttons, string name)
        {
            foreach (RemappableButton button in buttons)
            {
                if (button != null && button.ControlName == name)
                    return button;
            }

            return null;
        }
        #endregion

        #region SET CONTROLS HANDLING
        /// <summary>
        /// setKeyboardScheme and setMouseScheme re-point the static fields without creating
        /// objects. Remappings made through the fields therefore live on in the list objects and
        /// are still there after switching back.
        /// </summary>
        public static void setKeyboardScheme()
        {
            loadScheme(KeyboardScheme);
        }

        public static void setMouseScheme()
        {
            loadScheme(MouseScheme);
        }

        /// <summary>
        /// Unlike RemappableButton.isDown, this checks all three devices without the RequiresShift
        /// or UseMouse gates.
        /// </summary>
        public static bool isButtonDown(InputHandler input, RemappableButton button)
        {
            if(button.UseKey && input.isKeyDown(button.Key))
                return true;

            if(button.UseGamepadButton && input.isButtonDown(button.GamepadButton))
                return true;

            if(button.UseMouseButton && input.isMoueButtonDown(button.MouseButton))
                return true;

            return false;
        }

        #region SAVE/LOAD
        public static SaveResult saveControls(Profile profile)
        {
            // make sure we can save
            if (!ProfileManager.canSaveLoad())
                return SaveResult.NOSAVE;

            // The spinner animation starts before the device check, so it is set even when the
            // method returns NOSAVE below.
            App.SaveAnim.setAnimation("AutoSaveSpinner");

            ISaveDevice saveDevice = ProfileManager.SaveDevice;
            if (saveDevice == null)
                return SaveResult.NOSAVE;

            try
            {
                // save the keyboard mapping file
                ISaveData saveData = new BinarySaveData(CONTROL_SIZE, false);
                // The count of non-null slots is written first so loadKeyMappings knows how many
                // records follow; with the default setup, the keyboard list's twenty slots give
                // 18.
                saveData.saveInt(KeyboardScheme.FindAll(b => b != null).Count);
                foreach (RemappableButton remappableButton in KeyboardScheme)
                {
                    if (remappableButton != null)
                        remappableButton.save(saveData);
                }

                // If the keyboard file fails to save, the method returns ERROR before the mouse
                // file is written.
                string fileName = profile.Name + KEYBOARD_CONTROLS_EXTENSION;
                if (!saveDevice.Save(ProfileManager.ProfileContainer, fileName, saveData.toStream))
                    return SaveResult.ERROR;

                // save the mouse mapping file
                saveData = new BinarySaveData(CONTROL_SIZE, false);
                // A fresh buffer is used for the mouse file so its stream starts with its own
                // count; the default mouse list gives 16.
                saveData.saveInt(MouseScheme.FindAll(b => b != null).Count);
                foreach (RemappableButton remappableButton in MouseScheme)
                {
                    if (remappableButton != null)
                        remappableButton.save(saveData);
                }

                fileName = profile.Name + MOUSE_CONTROLS_EXTENSION;
                if (!saveDevice.Save(ProfileManager.ProfileContainer, fileName, saveData.toStream))
                    return SaveResult.ERROR;
            }
            catch (Exception)
            {
                // Any exception from serialization or the device becomes ERROR; a keyboard file
                // already written before the failure is left in place.
                return SaveResult.ERROR;
            }

            return SaveResult.SUCCESS;
            
        }

        /// <summary>
        /// Returns SUCCESS only when the mouse file loads. A loaded keyboard file with a missing or
        /// unreadable mouse file still ends in NOFILE, and any exception is swallowed and also
        /// gives NOFILE. Loaded bindings are copied into the existing scheme objects, so the active
        /// fields reflect them without a set scheme call.
        /// </summary>
        public static LoadResult loadControls(Profile profile)
        {
            try
            {
                // make sure we can load
                if (!ProfileManager.canSaveLoad())
                    return LoadResult.NOLOAD;

                // get the device
                ISaveDevice saveDevice = ProfileManager.SaveDevice;
                if (saveDevice == null)
                    return LoadResult.NOLOAD;

                string fileName = profile.Name + KEYBOARD_CONTROLS_EXTENSION;
                if (saveDevice.FileExists(ProfileManager.ProfileContainer, fileName))
                {
                    ILoadData loadData = new BinaryLoadData(false);
                    if (saveDevice.Load(ProfileManager.ProfileContainer, fileName, loadData.fromStream))
                    {
                        // Each file is read into its own BinaryLoadData and applied only when the
                        // device reports a successful load.
                        loadKeyMappings(loadData, KeyboardScheme);
                    }
                }

                fileName = profile.Name + MOUSE_CONTROLS_EXTENSION;
                if (saveDevice.FileExists(ProfileManager.ProfileContainer, fileName))
                {
                    ILoadData loadData = new BinaryLoadData(false);
                    if (saveDevice.Load(ProfileManager.ProfileContainer, fileName, loadData.fromStream))
                    {
                        loadKeyMappings(loadData, MouseScheme);
                        return LoadResult.SUCCESS;
                    }
                }
            }
            catch (Exception)
            {
                // Don't have to worry about anything
            }

            return LoadResult.NOFILE;
        }

        /// <summary>
        /// Reads the leading count, then that many records. A record whose ControlName matches a
        /// non-null slot has its bindings copied onto that slot. Records with unknown names are
        /// read and dropped, and slots without a record keep their current bindings.
        /// </summary>
        private static void loadKeyMappings(ILoadData loadData, List<RemappableButton> buttons)
        {
            int numbuttons = loadData.loadInt();
            for (int i = 0; i < numbuttons; i++)
            {
                RemappableButton remappableButton = RemappableButton.load(loadData);
                if (remappableButton != null)
                {
                    foreach (var button in buttons)
                    {
                        if (button != null && button.ControlName == remappableButton.ControlName)
                        {
                            button.copy(remappableButton);
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Turns a mouse value into the key passed to GameDataManager.getDisplayName. The seven
        /// named buttons map to fixed strings; None and any other value go through Enum.ToString,
        /// which gives the number for a value with no named member.
        /// </summary>
        public static string getMouseButtonString(MouseButtons mouseButton)
        {
            switch (mouseButton)
            {
                case Controls.MouseButtons.Left: return "MouseButtonLeft";
                case Controls.MouseButtons.Right: return "MouseButtonRight";
                case Controls.MouseButtons.Middle: return "MouseButtonMiddle";
                case Controls.MouseButtons.XButton1: return "XButton1";
                case Controls.MouseButtons.XButton2: return "XButton2";
                case Controls.MouseButtons.WheelUp: return "WheelUp";
                case Controls.MouseButtons.WheelDown: return "WheelDown";
            }
            return mouseButton.ToString();
        }
        #endregion
    }
}
