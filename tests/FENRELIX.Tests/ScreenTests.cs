using System;
using System.Collections.Generic;
using System.Reflection;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace FENRELIX.Tests
{
    [Collection("Graphics")]
    public class ScreenTests
    {
        /// <summary>
        /// Counts each call the manager makes, so tests can read which screens were updated, drawn,
        /// given input and exited.
        /// </summary>
        private class TestScreen : GameScreen
        {
            public int Updates;
            public int Draws;
            public int Inputs;
            public int Exits;
            public List<string> Presses = new List<string>();

            public TestScreen(bool popup, double onSeconds, double offSeconds)
            {
                IsPopup = popup;
                TransitionOnTime = TimeSpan.FromSeconds(onSeconds);
                TransitionOffTime = TimeSpan.FromSeconds(offSeconds);
            }

            public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
            {
                Updates++;
                // base.Update advances the transition and ScreenState that the tests read.
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            }

            public override void HandleInput(InputHandler input)
            {
                Inputs++;
                // One entry per input call: "Enter" or "-" for Enter, then "+any" if any key went
                // down this frame.
                Presses.Add((input.wasKeyPressed(Keys.Enter) ? "Enter" : "-") + (input.wasAnyKeyPressed() ? "+any" : ""));
            }

            public override void Draw(GameTime gameTime)
            {
                Draws++;
            }

            protected override void onExit()
            {
                Exits++;
            }
        }

        // MonoGame's DesktopGL keyboard state is the key list its SDL loop hands to Keyboard.SetKeys, and Game.IsActive
        // is set by that loop when the window gains focus; with no loop running, the tests set both the same way.
        private static readonly MethodInfo s_setKeys =
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic);

        private readonly GraphicsFixture m_graphics;
        /// <summary>
        /// A running total across a test's frames, so each GameTime's total grows as the game
        /// loop's would.
        /// </summary>
        private TimeSpan m_total;

        public ScreenTests(GraphicsFixture graphics)
        {
            m_graphics = graphics;
        }

        private void setActive(bool active)
        {
            // Game.IsActive reads the platform's IsActive, which is reached through Game's private
            // Platform field.
            FieldInfo field = typeof(Game).GetField("Platform", BindingFlags.Instance | BindingFlags.NonPublic);
            object platform = field.GetValue(m_graphics.Game);
            platform.GetType().GetProperty("IsActive").SetValue(platform, active);
        }

        // Runs the test on the graphics thread with a fresh ScreenManager, the window focused, and the gamepad
        // profile's settings (UseMouse off: the mouse cursor follows App's viewport, and no App runs here).

        private void run(Action<ScreenManager> test)
        {
            m_graphics.Run(delegate
            {
                bool useMouse = ConfigOptions.UseMouse;
                bool active = m_graphics.Game.IsActive;
                ConfigOptions.UseMouse = false;
                try
                {
                    setActive(true);
                    ScreenManager manager = new ScreenManager(m_graphics.Game, null, null);
                    manager.Initialize();
                    test(manager);
                }
                finally
                {
                    ConfigOptions.UseMouse = useMouse;
                    setActive(active);
                    // No key stays held into the next test.
                    s_setKeys.Invoke(null, new object[] { new List<Keys>() });
                }
            });
        }

        private void frame(ScreenManager manager, double seconds, params Keys[] held)
        {
            // Keys are set before Update, so this frame's state holds them and the previous
            // frame's becomes the last frame's.
            s_setKeys.Invoke(null, new object[] { new List<Keys>(held) });
            TimeSpan elapsed = TimeSpan.FromSeconds(seconds);
            m_total += elapsed;
            GameTime gameTime = new GameTime(m_total, elapsed);
            manager.Update(gameTime);
            manager.Draw(gameTime);
        }

        // Rule: only the top screen with focus gets input (none while the window is not active); a popup leaves the
        // screens below updating and drawn, a full screen on top hides them (still updated, not drawn), and when it
        // leaves the popup has focus again.
        [Fact]
        public void TopScreenGetsInputAndOnlyNonPopupsCoverTheScreensBelow()
        {
            run(delegate(ScreenManager manager)
            {
                TestScreen game = new TestScreen(false, 0, 0);
                TestScreen popup = new TestScreen(true, 0, 0);
                manager.AddScreen(game);
                manager.AddScreen(popup);
                frame(manager, 0.1);

                // Only the popup, as the top screen, got input, and both screens drew. The game
                // lost focus but stays Active, since a popup covers nothing.
                Assert.Equal(new[] { 0, 1 }, new[] { game.Inputs, popup.Inputs });
                Assert.Equal(new[] { 1, 1 }, new[] { game.Draws, popup.Draws });
                Assert.False(game.IsActive);
                Assert.True(popup.IsActive);
                Assert.Equal(ScreenState.Active, game.ScreenState);

                TestScreen menu = new TestScreen(false, 0, 0);
                manager.AddScreen(menu);
                // After two frames, game and popup are Hidden. They kept updating (3 each against
                // the menu's 2) but drew no more and got no input.
                frame(manager, 0.1);
                frame(manager, 0.1);

                Assert.Equal(ScreenState.Hidden, game.ScreenState);
                Assert.Equal(ScreenState.Hidden, popup.ScreenState);
                Assert.Equal(new[] { 3, 3, 2 }, new[] { game.Updates, popup.Updates, menu.Updates });
                Assert.Equal(new[] { 1, 1, 2 }, new[] { game.Draws, popup.Draws, menu.Draws });
                Assert.Equal(new[] { 0, 1, 2 }, new[] { game.Inputs, popup.Inputs, menu.Inputs });

                menu.ExitScreen();
                // With zero off time the menu is gone this frame. Its counts stay at 2 and onExit
                // ran once; game and popup draw again, and the popup has focus back.
                frame(manager, 0.1);

                Assert.Equal(1, menu.Exits);
                Assert.Equal(new[] { 4, 4, 2 }, new[] { game.Updates, popup.Updates, menu.Updates });
                Assert.Equal(new[] { 2, 2, 2 }, new[] { game.Draws, popup.Draws, menu.Draws });
                Assert.Equal(new[] { 0, 2 }, new[] { game.Inputs, popup.Inputs });

                // With the window inactive, no screen gets input.
                setActive(false);
                frame(manager, 0.1);
                Assert.Equal(new[] { 0, 2 }, new[] { game.Inputs, popup.Inputs });
            });
        }

        // Rule: TransitionPosition runs from 1 to 0 over TransitionOnTime and back over TransitionOffTime;
        // ExitScreen leaves the screen on the stack until its off transition ends, then removes it once, and the
        // screen below already has focus while it fades.
        [Fact]
        public void ScreensTransitionOnAndOffOverTheirTimes()
        {
            run(delegate(ScreenManager manager)
            {
                TestScreen below = new TestScreen(false, 0, 0);
                TestScreen screen = new TestScreen(false, 0.5, 1.0);
                manager.AddScreen(below);
                manager.AddScreen(screen);

                // 0.25 s of the 0.5 s on-time moves the position halfway, from 1 to 0.5.
                frame(manager, 0.25);
                Assert.Equal(ScreenState.TransitionOn, screen.ScreenState);
                Assert.Equal(0.5f, screen.TransitionPosition, 3);
                frame(manager, 0.25);
                Assert.Equal(ScreenState.Active, screen.ScreenState);
                Assert.Equal(0f, screen.TransitionPosition);

                screen.ExitScreen();
                // A screen transitioning off gets no input; the count is kept here to check that.
                int inputs = screen.Inputs;
                // 0.5 s of the 1.0 s off-time is halfway back. The screen is not yet removed, and
                // the screen below already gets input.
                frame(manager, 0.5);
                Assert.Equal(ScreenState.TransitionOff, screen.ScreenState);
                Assert.Equal(0.5f, screen.TransitionPosition, 3);
                Assert.Equal(0, screen.Exits);
                Assert.Equal(inputs, screen.Inputs);
                Assert.Equal(1, below.Inputs);

                // The off-time ends: the position is back at 1 and onExit runs once.
                frame(manager, 0.5);
                Assert.Equal(1, screen.Exits);
                Assert.Equal(1f, screen.TransitionPosition);
                // One frame more: the screen was updated in four frames but drawn in only three,
                // the fourth being the one it left. Below has had input on each of the three
                // frames since it got focus.
                frame(manager, 0.5);
                Assert.Equal(new[] { 4, 3, 1 }, new[] { screen.Updates, screen.Draws, screen.Exits });
                Assert.Equal(3, below.Inputs);
            });
        }

        // Rule: a key press counts only on the frame the key goes down (wasKeyPressed, wasAnyKeyPressed), not on
        // the frames it is held, and again after it is released and pressed.
        [Fact]
        public void KeyPressCountsOnlyOnTheFrameTheKeyGoesDown()
        {
            run(delegate(ScreenManager manager)
            {
                TestScreen screen = new TestScreen(false, 0, 0);
                manager.AddScreen(screen);

                // Enter down, held, held with Space newly down, released, then down again. Only
                // the first and last frames press Enter, and "+any" follows only a newly pressed
                // key.
                frame(manager, 0.1, Keys.Enter);
                frame(manager, 0.1, Keys.Enter);
                frame(manager, 0.1, Keys.Enter, Keys.Space);
                frame(manager, 0.1);
                frame(manager, 0.1, Keys.Enter);

                Assert.Equal(new[] { "Enter+any", "-", "-+any", "-", "Enter+any" }, screen.Presses);
            });
        }
    }
}
