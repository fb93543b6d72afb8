/*
 * Provides the shared base for main-menu style screens: common colours and selection sound with no
 * border or backing, a fixed-size button style with an underlay highlight, a start point for
 * option columns, and debug shortcuts in input handling. Unless customSetup is true, the
 * constructor adds the start background only when no world is in progress, then the menu
 * background, and then calls the subclass's createComponents and scales everything. That call runs
 * inside the base constructor, so subclass field initializers have run by then but subclass
 * constructor bodies have not.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FENRELIX;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using FENRELIX.Code.GUI;

namespace FENRELIX.Code.GUI
{
    public abstract class MainMenuScreen : MenuScreen
    {
        /// <summary>
        /// Vertical gap between option buttons, available to subclasses.
        /// </summary>
        protected float OPTION_BUTTON_SPACING = 62f;

        /// <summary>
        /// Builds the screen's components. It is called from the base constructor unless
        /// customSetup is set, so it can't rely on values the subclass constructor body assigns.
        /// </summary>
        protected abstract void createComponents();

        public MainMenuScreen(ScreenManager screenManager)
            : this(screenManager, false)
        {
        }

        /// <summary>
        /// With customSetup true only the styling below runs; backgrounds, components and scaling
        /// are left to the subclass.
        /// </summary>
        public MainMenuScreen(ScreenManager screenManager, bool customSetup)
            : base(screenManager)
        {
            GamePadButtonTextColor = Color.Black;
            DrawGamePadTextOutline = false;

            SelectionChangeSound = "MenuSelect";

            m_drawBack = false;
            m_drawBorder = false;
            setBackgroundColor(Color.Transparent);


            if (!customSetup)
            {
                if (!World.isInProgress())
                {
                    MenuScreen.createBackgroundImage(this, "Screen_Start");
                }
                MenuScreen.createBackgroundImage(this, "Screen_Menus");
                createComponents();
                scaleForResolution();
            }
        }


        // Creates an option button on the screen at the given location
        protected GUIComponentButton createOptionButton(string text, Vector2 location, Action onActivated = null)
        {
            GUIComponentButton button = new GUIComponentButton(location);
            setOptionButtonStyle(button);
            button.setText(text);
            button.OnActivated = onActivated;
            // Added straight to m_components; the returned button lets callers adjust it further.
            m_components.Add(button);

            return button;
        }

        /// <summary>
        /// Public and static so any screen can give buttons the same look: no normal texture, a
        /// highlight drawn under the text when selected, black text enlarged 1.2× on selection, and
        /// a fixed 500 by 34 size.
        /// </summary>
        public static void setOptionButtonStyle(GUIComponentButton button)
        {
            button.setNormalTexture(null);
            button.setSelectedTexture("GUI\\Text_Highlight_03", GUIComponentButton.SelectionTextureType.UNDERLAY, new Vector2(0, 0));
            button.setTextColor(GUIConstants.UNSELECTED_TEXT_COLOR);
            button.SelectedTextColor = Color.Black;
            button.SelectedTextScale = 1.2f;
            button.setFont(Fonts.SUBTITLES);
            button.setJustification(Justification.CENTER);
            button.CustomWidth = 500;
            button.CustomHeight = 34;
        }

        protected Vector2 getOptionStartLocation()
        {
            // Options start at the horizontal center, 366 units down.
            return new Vector2(GUIConstants.NATIVE_CENTER_X, 366f);
        }

        public override void HandleInput(InputHandler input)
        {
            base.HandleInput(input);

            // Debug shortcuts apply only while debug keys are enabled; the branches are checked in
            // order and at most one runs per call.
            if ((bool)ConfigOptions.DebugKeysEnabled == true)
            {
                // Holding both shoulder buttons, like Ctrl+U below, replaces this menu with the
                // map loading screen.
                if (input.isButtonDown(Buttons.LeftShoulder) && input.isButtonDown(Buttons.RightShoulder))
                {
                    ExitScreen();
                    LoadMapScreen levelSelectScreen = new LoadMapScreen(this.ScreenManager, this);
                    this.ScreenManager.AddScreen(levelSelectScreen);
                }
                else if (input.isButtonDown(Buttons.LeftTrigger) && input.isButtonDown(Buttons.RightTrigger))
                {
                    LoadSaveScreen saveScreen = new LoadSaveScreen(this.ScreenManager);
                    this.ScreenManager.AddScreen(saveScreen);
                }
                else if (input.isCtrlDown() && input.wasKeyPressed(Keys.U))
                {
                    ExitScreen();
                    LoadMapScreen levelSelectScreen = new LoadMapScreen(this.ScreenManager, this);
                    this.ScreenManager.AddScreen(levelSelectScreen);
                }
                else if (input.isCtrlDown() && input.wasKeyPressed(Keys.S))
                {
                    // Names the dev save after the machine and the current time as day-month-year
                    // hour-minute, with hyphens instead of slashes and colons.
                    ProgressManager.devSave(Environment.MachineName + " " + String.Format("{0:d-M-yyyy HH-mm}", DateTime.Now));
                }
                else if (input.isCtrlDown() && input.wasKeyPressed(Keys.Delete))
                {
                    App.reset();
                }
                else if (input.isCtrlDown() && input.wasKeyPressed(Keys.OemPlus))
                {
                    // Adds one story-mode completion to the general counters.
                    ProgressManager.changeCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.STORY_MODE_COMPLETIONS, 1);
                }
            }
            else if (input.isCtrlDown() && input.isShiftDown() && input.wasKeyPressed(Keys.D))
            {
                // Ctrl+Shift+D, checked only while debug keys are off, turns them on.
                ConfigOptions.DebugKeysEnabled = (Tweakable<bool>)true;
            }
        }
    }
}
