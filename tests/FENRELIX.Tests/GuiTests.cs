using System;
using System.Reflection;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Justification = FENRELIX.Code.GUI.GUIComponent.Justification;
using VerticalJustification = FENRELIX.Code.GUI.GUIComponent.VerticalJustification;

namespace FENRELIX.Tests
{
    [Collection("Graphics")]
    public class GuiTests
    {
        /// <summary>
        /// Screens are checked with hasScreen by the type's full name.
        /// </summary>
        private static readonly string HOW_TO_PLAY = typeof(HowToPlayScreen).ToString();
        private static readonly string KEY_MAPPING = typeof(KeyMappingScreen).ToString();

        private readonly GraphicsFixture m_graphics;
        /// <summary>
        /// xUnit makes a new GuiTests for each test, so game time starts at 0 in every test.
        /// </summary>
        private float m_time;

        public GuiTests(GraphicsFixture graphics)
        {
            m_graphics = graphics;
        }

        // Menus: a GUIComponentText is placed by its justification - LEFT/TOP draws from its location,
        // CENTER centres on it and RIGHT/BOTTOM ends on it, by the measured size of the text.
        [Fact]
        public void TextJustificationPlacesTextAroundItsLocation()
        {
            m_graphics.Run(delegate
            {
                Rectangle reference = drawText(Justification.LEFT, VerticalJustification.TOP);
                Vector2 size = AssetManager.getFont(Fonts.MENU_TITLE).MeasureString("HHH");
                // Glyphs may not start exactly at the location, so a few pixels of slack are
                // allowed; the top lies somewhere within one line height.
                Assert.InRange(reference.Left, 200, 210);
                Assert.InRange(reference.Top, 100, 100 + (int)size.Y);

                Rectangle center = drawText(Justification.CENTER, VerticalJustification.CENTER);
                // Centred text starts half the measured size earlier, within a pixel of rounding.
                // With a width of 90 and reference left 202, the expected left is 157.
                Assert.InRange(center.Left - (reference.Left - size.X / 2), -1, 1);
                Assert.InRange(center.Top - (reference.Top - size.Y / 2), -1, 1);

                Rectangle right = drawText(Justification.RIGHT, VerticalJustification.BOTTOM);
                Assert.InRange(right.Left - (reference.Left - size.X), -1, 1);
                Assert.InRange(right.Top - (reference.Top - size.Y), -1, 1);
            });
        }

        // Menus with a gamepad: up/down move the selection over the option buttons only, wrapping at
        // both ends, the cursor follows it, and A activates the selected button (Help and Options -> How to Play).
        [Fact]
        public void PadMovesSelectionAndConfirmActivatesSelectedButton()
        {
            m_graphics.Run(delegate
            {
                bool useMouse = ConfigOptions.UseMouse;
                // UseMouse is global, so it is saved and restored in finally to leave other tests
                // unaffected.
                ConfigOptions.UseMouse = false;
                try
                {
                    ScreenManager screens = newScreenManager();
                    HelpAndOptionsScreen menu = new HelpAndOptionsScreen(screens);
                    screens.AddScreen(menu);
                    // A frame first, so the menu has been updated once before any input.
                    frame(screens);

                    // Controls is selected first; up wraps past the pad hints to the last option, Profile.
                    menu.HandleInput(pad(Buttons.DPadUp));
                    // Option 5 is the sixth button, at native y 366 + 62 * 5 = 676.
                    Assert.Equal(optionLocation(5), cursorLocation());
                    frame(screens);
                    menu.HandleInput(pad(Buttons.DPadDown));
                    Assert.Equal(optionLocation(0), cursorLocation());
                    frame(screens);
                    // The frame in between lets this move count instead of being ignored as a
                    // second move within 0.1 s.
                    menu.HandleInput(pad(Buttons.DPadDown));
                    Assert.Equal(optionLocation(1), cursorLocation());

                    menu.HandleInput(pad(Buttons.A));
                    Assert.True(screens.hasScreen(HOW_TO_PLAY));
                    Assert.False(screens.hasScreen(KEY_MAPPING));
                }
                finally
                {
                    ConfigOptions.UseMouse = useMouse;
                }
            });
        }

        // Menus with the mouse: a click activates the button under the cursor and nothing else, and a
        // button's hotkey activates it (Escape on Back closes Help and Options).
        [Fact]
        public void ClickActivatesOnlyTheButtonUnderTheCursor()
        {
            m_graphics.Run(delegate
            {
                bool useMouse = ConfigOptions.UseMouse;
                ConfigOptions.UseMouse = true;
                try
                {
                    ScreenManager screens = newScreenManager();
                    HelpAndOptionsScreen menu = new HelpAndOptionsScreen(screens);
                    screens.AddScreen(menu);

                    // This point is not over any button, so the click must open nothing.
                    CursorManager.setLocations(new Vector2(5, 5));
                    menu.HandleInput(click());
                    Assert.False(screens.hasScreen(HOW_TO_PLAY));

                    // Offset from the anchor but still over option 1.
                    CursorManager.setLocations(optionLocation(1) + new Vector2(100, 5));
                    menu.HandleInput(click());
                    Assert.True(screens.hasScreen(HOW_TO_PLAY));
                    Assert.False(screens.hasScreen(KEY_MAPPING));

                    Assert.False(menu.IsExiting);
                    menu.HandleInput(keys(Keys.Escape));
                    Assert.True(menu.IsExiting);
                }
                finally
                {
                    ConfigOptions.UseMouse = useMouse;
                }
            });
        }

        // Draws "HHH" at (200, 100) into a cleared target and returns the box of the drawn pixels.
        private Rectangle drawText(Justification justification, VerticalJustification verticalJustification)
        {
            GraphicsDevice device = m_graphics.GraphicsDevice;
            GUIComponentText text = new GUIComponentText(new Vector2(200, 100));
            text.setFont(Fonts.MENU_TITLE);
            text.setTextColor(Color.White);
            text.setText("HHH");
            text.setJustification(justification);
            text.setVerticalJustification(verticalJustification);

            // Row-major and 400 wide: index 40250 is x = 250, y = 100.
            Color[] pixels = new Color[400 * 200];
            using (RenderTarget2D target = new RenderTarget2D(device, 400, 200))
            using (SpriteBatch spriteBatch = new SpriteBatch(device))
            {
                device.SetRenderTarget(target);
                // Cleared to transparent so that only the drawn text has alpha.
                device.Clear(Color.Transparent);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                text.Draw(spriteBatch);
                spriteBatch.End();
                // Unbound before reading back, which also restores the back buffer for later
                // draws.
                device.SetRenderTarget(null);
                target.GetData(pixels);
            }

            // right stays -1 if no pixel passes, which the assert below catches.
            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            for (int i = 0; i < pixels.Length; i++)
            {
                // Above half alpha, so faint anti-aliased edges do not widen the box.
                if (pixels[i].A > 128)
                {
                    int x = i % 400, y = i / 400;
                    left = Math.Min(left, x);
                    top = Math.Min(top, y);
                    right = Math.Max(right, x);
                    bottom = Math.Max(bottom, y);
                }
            }
            Assert.True(right >= 0, "no text was drawn");
            // right and bottom are inclusive: left 200 and right 259 give a width of 60.
            return new Rectangle(left, top, right - left + 1, bottom - top + 1);
        }

        private ScreenManager newScreenManager()
        {
            ScreenManager screens = new ScreenManager(m_graphics.Game, null, m_graphics.Content);
            screens.Initialize();
            return screens;
        }

        // One frame of the screen stack, 0.2 s later than the last (menus ignore a second move within 0.1 s).
        private void frame(ScreenManager screens)
        {
            m_time += 0.2f;
            screens.Update(new GameTime(TimeSpan.FromSeconds(m_time), TimeSpan.FromSeconds(0.2)));
        }

        // Where MainMenuScreen puts option button n (62 native pixels apart from 960, 366), scaled to the screen.
        private static Vector2 optionLocation(int n)
        {
            return GUIComponent.getScaledLocation(960f, 366f + 62f * n, GUIComponent.Flush.CENTER);
        }

        private static Vector2 cursorLocation()
        {
            return CursorManager.getCursor(PlayerIndex.One).getLocation();
        }

        private static InputHandler pad(Buttons button)
        {
            // Sticks and triggers at zero, with only the given button pressed.
            return input(new KeyboardState(), new GamePadState(Vector2.Zero, Vector2.Zero, 0f, 0f, button), new MouseState());
        }

        private static InputHandler keys(Keys key)
        {
            return input(new KeyboardState(key), new GamePadState(), new MouseState());
        }

        private static InputHandler click()
        {
            // The mouse state's own position stays at (0, 0); the tests place the cursor through
            // CursorManager.setLocations.
            MouseState mouse = new MouseState(0, 0, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released,
                ButtonState.Released, ButtonState.Released);
            return input(new KeyboardState(), new GamePadState(), mouse);
        }

        // An InputHandler whose current frame holds the given state and whose last frame held nothing,
        // as after handleInput() read a fresh press.
        private static InputHandler input(KeyboardState keyboard, GamePadState gamePad, MouseState mouse)
        {
            InputHandler handler = new InputHandler(PlayerIndex.One);
            // The names must match InputHandler's private fields. GetField returns null for a
            // missing name, so a rename makes setField throw. The previous-frame fields stay at
            // their defaults, so each press reads as new.
            setField(handler, "m_keyboard", keyboard);
            setField(handler, "m_gamePad", gamePad);
            setField(handler, "m_mouse", mouse);
            return handler;
        }

        private static void setField(InputHandler handler, string name, object value)
        {
            typeof(InputHandler).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(handler, value);
        }
    }
}
