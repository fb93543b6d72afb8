/*
 * Debug screen that lists perf timer averages while the world is frozen. Each line from
 * PerfTimerManager becomes cyan debug text, stacked 20 units apart starting at the safe area's
 * top-left corner. A line equal to "Worst:" starts a second column 800 units to the right, back at
 * the top. The Continue button (Enter or gamepad B) closes the screen and resumes the world.
 */
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace FENRELIX.Code.GUI
{
    public class PerfTimerScreen : MenuScreen
    {
        private List<GUIComponentText> m_lines = new List<GUIComponentText>();

        public PerfTimerScreen(ScreenManager screenManager) : base(screenManager)
        {
            m_location = GUIConstants.SCREEN_CENTER;
            m_size = GUIConstants.FULL_SCREEN;

            var startLocation = new Vector2(GUIConstants.NATIVE_TITLE_SAFE_AREA.Left, GUIConstants.NATIVE_TITLE_SAFE_AREA.Top);
            var location = startLocation;

            foreach (var line in PerfTimerManager.displayTimerAverages())
            {
                // For example, if "Worst:" is the fourth line, the first three sit at offsets 0,
                // 20 and 40, and "Worst:" goes back to the top of the new column.
                if (line.Equals("Worst:"))
                {
                    location.X += 800;
                    location.Y = startLocation.Y;
                }
                var text = new GUIComponentText(location);
                text.setFont(Fonts.DEBUG);
                text.setText(line);
                text.setTextColor(Color.Cyan);
                m_lines.Add(text);
                m_components.Add(text);
                location.Y += 20.0f;
            }

            location = getExitButtonLocation();
            var button = new GUIComponentButton(location);
            button.setCommand("CONTINUE");
            button.setText("Continue");
            button.setHotkey(Keys.Enter);
            button.setGamepadButton(Buttons.B);
            button.setJustification(Justification.CENTER);
            button.OnActivated = (() => exit());

            m_components.Add(button);
            selectComponent(button);

            World.stop();
        }

        public override void HandleInput(InputHandler input)
        {
            base.HandleInput(input);

            input.wasButtonPressed(Buttons.X);
        }

        /// <summary>
        /// Pairs with World.stop() in the constructor.
        /// </summary>
        private void exit()
        {
            ExitScreen();
            World.resume();
        }
    }
}
