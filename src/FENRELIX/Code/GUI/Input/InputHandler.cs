/*
 * Each handleInput call moves the current keyboard, mouse and gamepad states into the previous
 * slots, reads new ones, and updates the player's cursor. The "was pressed" queries compare the
 * two snapshots, so they are true only on the frame a button goes down, and every query assumes
 * handleInput ran exactly once this frame. On top of the raw device queries sit the remappable
 * controls, which hand the test to the button object, and fixed menu navigation that accepts the
 * d-pad, the left stick or the arrow keys.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI.Input
{
    // Keyboard, mouse and gamepad state of one player for this frame and the last.
    // Directions are in screen space: y grows downwards.
    public class InputHandler
    {
        /// <summary>
        /// Only these buttons count for wasAnyButtonPressed; thumbstick directions are not among
        /// them.
        /// </summary>
        private static readonly Buttons[] s_buttons =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Start, Buttons.Back, Buttons.BigButton,
            Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftTrigger, Buttons.RightTrigger,
            Buttons.LeftStick, Buttons.RightStick,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight,
        };

        /// <summary>
        /// The wheel directions are left out, so getPressedButtons reports physical buttons only.
        /// </summary>
        private static readonly Controls.MouseButtons[] s_mouseButtons =
        {
            Controls.MouseButtons.Left, Controls.MouseButtons.Right, Controls.MouseButtons.Middle,
            Controls.MouseButtons.XButton1, Controls.MouseButtons.XButton2,
        };

        // Height of the drawn cursor; the "with height" location is the middle of it rather than its tip.
        private const float CURSOR_HEIGHT = 32f;

        private PlayerIndex m_playerIndex;

        private KeyboardState m_keyboard;
        private KeyboardState m_previousKeyboard;
        private MouseState m_mouse;
        private MouseState m_previousMouse;
        private GamePadState m_gamePad;
        private GamePadState m_previousGamePad;
        /// <summary>
        /// False until the first read, so comparing against a default previous mouse state never
        /// counts as movement.
        /// </summary>
        private bool m_hasState;

        public InputHandler(PlayerIndex playerIndex)
        {
            m_playerIndex = playerIndex;
        }

        // Reads this frame's state; call once per frame.
        public void handleInput()
        {
            // Copied before the new reads so the previous states hold last frame's values.
            m_previousKeyboard = m_keyboard;
            m_previousMouse = m_mouse;
            m_previousGamePad = m_gamePad;

            m_keyboard = Keyboard.GetState();
            m_mouse = Mouse.GetState();
            // With a positive command-line dead zone the pad is read raw and getStick applies that
            // threshold instead.
            if (App.m_commandLineDeadZone > 0)
            {
                m_gamePad = GamePad.GetState(m_playerIndex, GamePadDeadZone.None);
            }
            else
            {
                m_gamePad = GamePad.GetState(m_playerIndex);
            }

            Cursor cursor = CursorManager.getCursor(m_playerIndex);
            if (cursor != null)
            {
                // Rechecked every frame so a change of ConfigOptions.UseMouse takes effect at
                // once.
                cursor.checkType();
                if (ConfigOptions.UseMouse)
                {
                    // Only in mouse mode does the cursor follow the mouse; with a gamepad the
                    // screens place it.
                    cursor.setLocation(getMouseLocation());
                }
            }

            // A hidden mouse cursor comes back when the mouse moves.
            if (ConfigOptions.UseMouse && m_hasState && (m_mouse.X != m_previousMouse.X || m_mouse.Y != m_previousMouse.Y))
            {
                CursorManager.show();
            }
            // Set after the movement test so the first frame is skipped.
            m_hasState = true;
        }

        public PlayerIndex getPlayerIndex()
        {
            return m_playerIndex;
        }

        public bool isConnected()
        {
            return m_gamePad.IsConnected;
        }

        #region Keyboard

        public bool isKeyDown(Keys key)
        {
            return m_keyboard.IsKeyDown(key);
        }

        public bool wasKeyPressed(Keys key)
        {
            return m_keyboard.IsKeyDown(key) && m_previousKeyboard.IsKeyUp(key);
        }

        /// <summary>
        /// True if any key is down now that was up last frame; keys held across both frames do not
        /// count.
        /// </summary>
        public bool wasAnyKeyPressed()
        {
            foreach (Keys key in m_keyboard.GetPressedKeys())
            {
                if (m_previousKeyboard.IsKeyUp(key))
                {
                    return true;
                }
            }

            return false;
        }

        public Keys[] getPressedKeys()
        {
            return m_keyboard.GetPressedKeys();
        }

        public bool isCtrlDown()
        {
            return isKeyDown(Keys.LeftControl) || isKeyDown(Keys.RightControl);
        }

        public bool isShiftDown()
        {
            return isKeyDown(Keys.LeftShift) || isKeyDown(Keys.RightShift);
        }

        public Vector2 getWASD()
        {
            return getKeyDirection(Keys.W, Keys.S, Keys.A, Keys.D);
        }

        public Vector2 getArrowKeys()
        {
            return getKeyDirection(Keys.Up, Keys.Down, Keys.Left, Keys.Right);
        }

        /// <summary>
        /// Opposite keys cancel, so holding W and S gives Y = 0, and two axes together give a
        /// diagonal of length above 1.
        /// </summary>
        private Vector2 getKeyDirection(Keys up, Keys down, Keys left, Keys right)
        {
            Vector2 direction = Vector2.Zero;
            if (isKeyDown(up))
            {
                direction.Y -= 1;
            }
            if (isKeyDown(down))
            {
                direction.Y += 1;
            }
            if (isKeyDown(left))
            {
                direction.X -= 1;
            }
            if (isKeyDown(right))
            {
                direction.X += 1;
            }
            return direction;
        }

        #endregion

        #region Gamepad

        public bool isButtonDown(Buttons button)
        {
            return m_gamePad.IsButtonDown(button);
        }

        public bool wasButtonPressed(Buttons button)
        {
            return m_gamePad.IsButtonDown(button) && m_previousGamePad.IsButtonUp(button);
        }

        public bool wasAnyButtonPressed()
        {
            foreach (Buttons button in s_buttons)
            {
                if (wasButtonPressed(button))
                {
                    return true;
                }
            }

            return false;
        }

        public Vector2 getLeftStickLocation()
        {
            return getStick(m_gamePad.ThumbSticks.Left);
        }

        public Vector2 getRightStickLocation()
        {
            return getStick(m_gamePad.ThumbSticks.Right);
        }

        // The pad's y points up; flip it to screen space, and apply the -deadzone of the command line.
        private Vector2 getStick(Vector2 stick)
        {
            // A stick inside the threshold reads as centred: with 0.2, a stick at (0.1, 0.1) has
            // length about 0.14 and returns zero; a threshold of 0 or less lets every value
            // through.
            if (stick.Length() < App.m_commandLineDeadZone)
            {
                return Vector2.Zero;
            }

            return new Vector2(stick.X, -stick.Y);
        }

        public Vector2 getDPad()
        {
            Vector2 direction = Vector2.Zero;
            if (isButtonDown(Buttons.DPadUp))
            {
                direction.Y -= 1;
            }
            if (isButtonDown(Buttons.DPadDown))
            {
                direction.Y += 1;
            }
            if (isButtonDown(Buttons.DPadLeft))
            {
                direction.X -= 1;
            }
            if (isButtonDown(Buttons.DPadRight))
            {
                direction.X += 1;
            }
            return direction;
        }

        #endregion

        #region Mouse

        public bool isMoueButtonDown(Controls.MouseButtons button)
        {
            switch (button)
            {
                case Controls.MouseButtons.WheelUp:
                    // Any rise in the wheel value since last frame counts as WheelUp being down,
                    // for example a change of +120.
                    return getScrollWheelChange() > 0;
                case Controls.MouseButtons.WheelDown:
                    return getScrollWheelChange() < 0;
            }

            return getButtonState(m_mouse, button) == ButtonState.Pressed;
        }

        // A turn of the wheel counts as a press of WheelUp or WheelDown.
        public bool wasMouseButtonPressed(Controls.MouseButtons button)
        {
            switch (button)
            {
                case Controls.MouseButtons.WheelUp:
                case Controls.MouseButtons.WheelDown:
                    // The wheel has no previous-frame test, so each frame with a wheel change is a
                    // new press.
                    return isMoueButtonDown(button);
            }

            return getButtonState(m_mouse, button) == ButtonState.Pressed &&
                getButtonState(m_previousMouse, button) == ButtonState.Released;
        }

        public List<Controls.MouseButtons> getPressedButtons()
        {
            List<Controls.MouseButtons> buttons = new List<Controls.MouseButtons>();
            foreach (Controls.MouseButtons button in s_mouseButtons)
            {
                if (isMoueButtonDown(button))
                {
                    buttons.Add(button);
                }
            }
            return buttons;
        }

        public int getScrollWheelChange()
        {
            // Positive when the wheel turned up since the last frame, negative when down, 0 when
            // still.
            return m_mouse.ScrollWheelValue - m_previousMouse.ScrollWheelValue;
        }

        private static ButtonState getButtonState(MouseState state, Controls.MouseButtons button)
        {
            switch (button)
            {
                case Controls.MouseButtons.Left:
                    return state.LeftButton;
                case Controls.MouseButtons.Right:
                    return state.RightButton;
                case Controls.MouseButtons.Middle:
                    return state.MiddleButton;
                case Controls.MouseButtons.XButton1:
                    return state.XButton1;
                case Controls.MouseButtons.XButton2:
                    return state.XButton2;
            }

            // The wheel directions and any other value read as Released here.
            return ButtonState.Released;
        }

        // The mouse in screen coordinates, which start at the top left of the letterboxed viewport.
        private Vector2 getMouseLocation()
        {
            Viewport viewport = App.SingletonApp.GraphicsDevice.Viewport;
            // A mouse at (100, 50) with the viewport offset by (80, 0) gives (20, 50).
            return new Vector2(m_mouse.X - viewport.X, m_mouse.Y - viewport.Y);
        }

        // Follows the mouse when it is in use; otherwise the screens place the cursor on their selection.
        public Vector2 getCursorLocation()
        {
            Cursor cursor = CursorManager.getCursor(m_playerIndex);
            if (cursor == null)
            {
                // Without a cursor for this player the raw mouse location is used.
                return getMouseLocation();
            }

            return cursor.getLocation();
        }

        public Vector2 getCursorLocationWithHeight()
        {
            // Moves the point down by half the cursor height, 16.
            return getCursorLocation() + new Vector2(0, CURSOR_HEIGHT / 2);
        }

        #endregion

        #region Controls

        public bool isDown(Controls.RemappableButton button)
        {
            // The button object decides, so remapped keys and buttons are resolved there.
            return button.isDown(this);
        }

        public bool wasPressed(Controls.RemappableButton button)
        {
            return button.wasPressed(this);
        }

        // The movement the player asks for with the remappable Up, Down, Left and Right.
        public Vector2 getDirection()
        {
            // Opposite directions cancel as in getKeyDirection.
            Vector2 direction = Vector2.Zero;
            if (isDown(Controls.Up))
            {
                direction.Y -= 1;
            }
            if (isDown(Controls.Down))
            {
                direction.Y += 1;
            }
            if (isDown(Controls.Left))
            {
                direction.X -= 1;
            }
            if (isDown(Controls.Right))
            {
                direction.X += 1;
            }
            return direction;
        }

        public bool wasSelectPressed()
        {
            return wasPressed(Controls.Select);
        }

        public bool wasCancelPressed()
        {
            // Cancel is fixed to B or Escape and does not go through the remappable controls.
            return wasButtonPressed(Buttons.B) || wasKeyPressed(Keys.Escape);
        }

        #endregion

        #region Menu navigation

        public bool wasUpPressed()
        {
            // Each source is edge-tested on its own, so holding the d-pad and then pressing the Up
            // key still counts as a press.
            return wasButtonPressed(Buttons.DPadUp) || wasButtonPressed(Buttons.LeftThumbstickUp) || wasKeyPressed(Keys.Up);
        }

        public bool wasDownPressed()
        {
            return wasButtonPressed(Buttons.DPadDown) || wasButtonPressed(Buttons.LeftThumbstickDown) || wasKeyPressed(Keys.Down);
        }

        public bool wasLeftPressed()
        {
            return wasButtonPressed(Buttons.DPadLeft) || wasButtonPressed(Buttons.LeftThumbstickLeft) || wasKeyPressed(Keys.Left);
        }

        public bool wasRightPressed()
        {
            return wasButtonPressed(Buttons.DPadRight) || wasButtonPressed(Buttons.LeftThumbstickRight) || wasKeyPressed(Keys.Right);
        }

        public bool isUpPressed()
        {
            // Unlike the "was" versions, this is true on every frame the input is held.
            return isButtonDown(Buttons.DPadUp) || isButtonDown(Buttons.LeftThumbstickUp) || isKeyDown(Keys.Up);
        }

        public bool isDownPressed()
        {
            return isButtonDown(Buttons.DPadDown) || isButtonDown(Buttons.LeftThumbstickDown) || isKeyDown(Keys.Down);
        }

        #endregion
    }
}
