/*
 * Provides an abstract base for popup menu screens that keep an ordered list of GUI components,
 * pass each frame's input to them and draw them over a bordered backdrop. Update runs the
 * components, then the subclass hook handleCommands, then screen-space animations, and updates the
 * shared background only while no world is in progress. HandleInput forwards mouse hover, clicks,
 * key presses and button presses to the components, then moves the selection with throttled arrow
 * input when the mouse is off. Static and instance helpers build title text, background images and
 * confirm, cancel, X and Y buttons, whose layout depends on ConfigOptions.UseMouse. One static
 * MenuBackground is shared by every menu; onWorldBegin unloads its content and onWorldEnd reloads
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// Subclasses fill m_components, mostly through the create* helpers, and customize behaviour by
    /// overriding handleCommands, selectComponent, notifyComponentsOfClick, updateMouseOver and
    /// setupControls; list order in m_components decides draw order, click order and keyboard
    /// cycling order.
    /// </summary>
    public abstract class MenuScreen : GameScreen
    {
        public static float GOLDEN_RATIO = 1.618034f;
        /// <summary>
        /// HandleInput moves the selection itself only for VERTICAL (up and down) and HORIZONTAL
        /// (left and right); GRID gets no built-in navigation here, and subclasses drive it through
        /// m_currentRow, m_currentColumn and calcComponentNum.
        /// </summary>
        public enum ButtonArrangement { HORIZONTAL, VERTICAL, GRID }
        protected static float MENU_WIDTH = 288f;
        protected const float COMPONENT_SPACING_X = 170f;
        protected const float COMPONENT_SPACING_Y = 160f;
        /// <summary>
        /// Static, so one background is shared by every MenuScreen; the first constructed screen
        /// creates it and later screens reuse it, so setBackgroundImage or setBackgroundColor on
        /// any menu changes it for all of them.
        /// </summary>
        protected static MenuBackground m_background = null;

        protected GUIComponentText m_titleText;

        /// <summary>
        /// May be null; set only through selectComponent or cleared directly when cycling finds
        /// nothing selectable or the mouse is over no selectable component, and in gamepad mode the
        /// cursor is placed on it.
        /// </summary>
        protected GUIComponent m_selectedComponent;

        /// <summary>
        /// These buttons now represent the gamepad buttons:
        /// Y = Examine
        /// X = Buy
        /// A = Confirm
        /// B = Cancel
        /// </summary>
        protected GUIComponentButton m_confirmButton = null;
        protected GUIComponentButton m_cancelButton = null;
        /// <summary>
        /// Assigned only by createConfirmButton when the mouse is off, so in mouse mode these two
        /// stay null unless a subclass sets them.
        /// </summary>
        protected GUIComponentButton m_xButton = null;
        protected GUIComponentButton m_yButton = null;

        /// <summary>
        /// Both are created only by setupInfoPanel and only when ConfigOptions.MenuTutorials is on;
        /// otherwise they stay null and displayInfoPanel returns early.
        /// </summary>
        protected GUIComponentImage m_infoPanel = null;
        protected GUIComponentTextWithSymbols m_infoText = null;

        protected Color GamePadButtonTextColor { get; set; }
        protected Color GamePadButtonTextOutlineColor { get; set; }
        protected bool DrawGamePadTextOutline { get; set; }
        /// <summary>
        /// Assigned as UnuseableColor on buttons built for gamepad mode; PC_BUTTON_DIM_COLOR
        /// replaces it in mouse mode.
        /// </summary>
        protected static Color GAMEPAD_BUTTON_DIM_COLOR = new Color(0.2f, 0.2f, 0.2f);
        protected static Color PC_BUTTON_DIM_COLOR = new Color(0.45f, 0.45f, 0.45f);
        private const float GAMEPAD_BUTTON_SCALE = 0.65f;
        /// <summary>
        /// Pixel offset from the gamepad anchor: the X button moves left by it, the cancel button
        /// right, the Y button up and the confirm button down, giving a diamond; with the
        /// bottom-centre anchor, X sits at NATIVE_CENTER_X - 46 and cancel at NATIVE_CENTER_X + 46.
        /// </summary>
        private const int GAMEPAD_BUTTON_OFFSET = 46;
        /// <summary>
        /// In mouse mode the confirm and cancel buttons are placed this many pixels below the
        /// gamepad anchor, while the X button moves only 57.
        /// </summary>
        private const int PC_BUTTON_OFFSET = 132;
        protected const int PC_BUTTON_SPACING = 75;
        /// <summary>
        /// Text for the X and Y buttons is shifted left by this amount and right-justified, while
        /// confirm and cancel text is shifted right and left-justified, so labels sit outside the
        /// diamond.
        /// </summary>
        private const int GAMEPAD_BUTTON_TEXT_OFFSET_X = 34;

        /// <summary>
        /// Also reused in handleListScrolling as the hold delay after a fresh up or down press
        /// before repeat scrolling starts.
        /// </summary>
        protected const float SCALE_IN_DURATION = 0.3f;
        protected string SelectionChangeSound { get; set; }

        public enum GamepadLocation { BOTTOM_CENTER, BOTTOM_RIGHT }
        /// <summary>
        /// Chooses only the X coordinate returned by getGamepadButtonLocation; the Y coordinate
        /// comes from the title-safe area either way.
        /// </summary>
        protected GamepadLocation m_gamepadLocation = GamepadLocation.BOTTOM_CENTER;

        public float OpenTime { get; protected set; }

        private const float INFO_PANEL_SHIFT = 300f;
        /// <summary>
        /// Set only by setupInfoPanel; displayInfoPanel checks it so the panel fields are never
        /// dereferenced when tutorials are off.
        /// </summary>
        private bool m_usingInfoPanel;
        protected GUIComponentBox m_dimBox = null;

        /// <summary>
        /// Grid cursor position read by calcComponentNum and calcComponentNumRowFirst and reset to
        /// zero by cleanupGrid.
        /// </summary>
        protected int m_currentColumn;
        protected int m_currentRow;

        protected float MENU_HEIGHT = 416f;
        protected float TEXT_SPACING_Y = 32f;
        protected float LEFT_MARGIN = 32f;
        protected float RIGHT_MARGIN = 32f;

        /// <summary>
        /// Centre of the menu area; with m_size it defines the rectangle from getArea and the
        /// corner helpers used by the button and title placements.
        /// </summary>
        protected Vector2 m_location = Vector2.Zero;
        protected Vector2 m_size = Vector2.Zero;
        public bool m_drawBack = true;
        protected Color m_backColor = Color.Black;

        protected bool m_drawBorder = true;
        protected Color m_borderColor = Color.White;

        /// <summary>
        /// Order matters: components are drawn, clicked, hovered and cycled in list order, so a
        /// later component draws over an earlier one.
        /// </summary>
        protected List<GUIComponent> m_components = new List<GUIComponent>();
        protected List<UISystem> m_systems = new List<UISystem>();
        protected List<Animation> m_animations = new List<Animation>();
        /// <summary>
        /// Deaths and chained spawns are buffered in these lists because m_animations cannot be
        /// changed while updateAnimations is enumerating it.
        /// </summary>
        protected List<Animation> m_toDelete = new List<Animation>();
        protected List<Animation> m_toAdd = new List<Animation>();

        protected ButtonArrangement m_buttonArrangement = ButtonArrangement.VERTICAL;
        /// <summary>
        /// Starts at -1 so the first arrow press after opening passes the 0.1 second throttle in
        /// HandleInput.
        /// </summary>
        protected float m_lastSelectionTime = -1;
        /// <summary>
        /// Scale last applied by scaleForResolution; the next call divides the new scale by it to
        /// get the change ratio.
        /// </summary>
        protected float m_resolutionScale = 1f;

        /// <summary>
        /// Reads and writes m_titleText directly, so a subclass must assign it, usually from
        /// createTitleText, before this property is used.
        /// </summary>
        public string Title
        {
            get { return m_titleText.getText(); }
            set { m_titleText.setText(value); }
        }

        /// <summary>
        /// Number of components in each grid column, in column order; calcComponentNum sums the
        /// earlier columns to turn a row and column into a list index.
        /// </summary>
        protected List<int> m_columnLengths = new List<int>();

        /// <summary>
        /// Makes the screen a popup with 0.2 second transitions, sets default colours and a full
        /// native-screen area, and records the open time.
        /// </summary>
        protected MenuScreen(ScreenManager screenManager)
            : base()
        {
            this.ScreenManager = screenManager;

            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            // Only the first menu creates the shared background; it is built with that first
            // screen and kept for all later ones.
            if (m_background == null)
            {
                m_background = new MenuBackground(this);
            }

            // With the mouse on, the cursor is put into menu mode; otherwise the gamepad cursor is
            // parked at the origin until a selection moves it.
            if (ConfigOptions.UseMouse)
            {
                Cursor.setInMenu();
            }
            else
            {
                CursorManager.setLocations(Vector2.Zero);
            }

            m_borderColor = GUIConstants.MENU_BORDER_COLOR;
            m_backColor = GUIConstants.MENU_BACKGROUND_COLOR;

            GamePadButtonTextColor = GUIConstants.UI_TEXT_COLOR;
            GamePadButtonTextOutlineColor = GUIConstants.UI_TEXT_OUTLINE_COLOR;
            DrawGamePadTextOutline = true;

            SelectionChangeSound = "MenuCycling";

            // The menu starts as a rectangle centred on the native screen and as large as it, so
            // getArea covers the whole native screen until a subclass shrinks it.
            m_location = GUIConstants.NATIVE_CENTER;
            m_size = new Vector2(GUIConstants.NATIVE_SCREEN_WIDTH, GUIConstants.NATIVE_SCREEN_HEIGHT);

            // --- 6/6/13; Tracking this allows us to protect
            // --- against unsolicited inputs when this menu is opened.
            OpenTime = ScreenManager.getElapsedTime();
        }

        /// <summary>
        /// Applies a resolution change as a ratio against the last applied scale: going from scale
        /// 1 to 0.5 gives a ratio of 0.5, so a native-width size is halved, and calling again with
        /// no change gives a ratio of 1 and leaves sizes alone.
        /// </summary>
        public void scaleForResolution()
        {
            float newScale = GUIConstants.getResolutionScale();
            float scaleDifference = (newScale / m_resolutionScale);
            m_resolutionScale = newScale;

            // location is on the baseline 1080p grid so it scales with same
            // method as other UI elements to easily fit custom resolutions.
            m_location = GUIComponent.getScaledLocation(GUIConstants.NATIVE_CENTER_X, GUIConstants.NATIVE_CENTER_Y, GUIComponent.Flush.CENTER, newScale);

            // size is in the 1920x1080 grid so it doesn't scale and can
            // cover custom resolutions.
            // so we only need to scale it according to the scale change
            m_size.X *= scaleDifference;
            m_size.Y *= scaleDifference;

            // Each component is re-placed from its current location and scaled by the same ratio,
            // not by the absolute scale, so repeated calls don't compound.
            foreach (GUIComponent component in m_components)
            {
                component.setScaledLocation(component.getLocation(), GUIComponent.Flush.CENTER);
                component.modifyScale(scaleDifference);
            }
        }

        /// <summary>
        /// Unlike the parameterless version, passes the absolute resolution scale to modifyScale
        /// instead of a change ratio, and does nothing for a null component.
        /// </summary>
        protected void scaleForResolution(GUIComponent component)
        {
            if (component == null)
            {
                return;
            }

            float scale = GUIConstants.getResolutionScale();
            component.setScaledLocation(component.getLocation(), GUIComponent.Flush.CENTER);
            component.modifyScale(scale);
        }

        /// <summary>
        /// Dereferences the static background, so at least one MenuScreen must have been
        /// constructed before this is called; Update skips the background while a world is in
        /// progress.
        /// </summary>
        public static void onWorldBegin()
        {
            m_background.UnloadContent();
        }

        /// <summary>
        /// Restores the content that onWorldBegin unloaded; like it, needs the shared background to
        /// exist already.
        /// </summary>
        public static void onWorldEnd()
        {
            m_background.LoadContent();
        }

        /// <summary>
        /// Order per frame: base update, every component, the subclass command hook, animations,
        /// then the background only when no world is running.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            foreach (GUIComponent component in m_components)
            {
                component.Update(gameTime);
            }

            handleCommands();
            // Despite its name this holds the frame's elapsed seconds, which both the animations
            // and the background advance by.
            float ticksPerSecond = (float)gameTime.ElapsedGameTime.TotalSeconds;
            updateAnimations(ticksPerSecond);

            if (!World.isInProgress())
            {
                m_background.update(ticksPerSecond);
            }     
        }

        /// <summary>
        /// Advances every animation by the frame time; dead ones are released back to
        /// AnimationManager and, when their data names a chained animation, a replacement is
        /// created at the same spot and joins the list after the loop, so it first updates next
        /// frame.
        /// </summary>
        private void updateAnimations(float ticksPerSecond)
        {
            foreach (Animation animation in m_animations)
            {
                if (animation.update(ticksPerSecond) == LifeStatus.DEAD)
                {
                    m_toDelete.Add(animation);

                    // 6/23/2014-- adding the ability for an animation to have
                    // a chained animation to be created when it's done. Mostly
                    // used for things like the pop-up holding the amount of
                    // damage being done.
                    if(animation.Data.ChainTo != null)
                    {
                        string chainTo = animation.Data.ChainTo;

                        // * location base-ed on UI; just need to leave
                        // the animation in the same place.
                        Animation ani = AnimationManager.createCustom(
                            chainTo,
                            animation.getLocation(),
                            0);

                        // if animation is not null, mark to be added.
                        if (ani != null)
                        {
                            // Keeps the chained animation in screen coordinates like its parent,
                            // so it appears where the dead one ended.
                            ani.useScreenLocation();
                            m_toAdd.Add(ani);
                        }
                    }
                }
            }

            // Removal and release happen only after the update loop finishes, since removing
            // during the foreach would throw.
            foreach (Animation animation in m_toDelete)
            {
                m_animations.Remove(animation);
                AnimationManager.releaseCustom(animation);
            }
            m_toDelete.Clear();

            // add arised animation to list. Most commonly used
            // for damage dealt appearing after it.
            foreach (Animation animation in m_toAdd)
            {
                m_animations.Add(animation);
            }
            m_toAdd.Clear();
        }

        /// <summary>
        /// Order matters: hover selection runs first, then a click goes to every component under
        /// the cursor, then key and button presses are broadcast, then arrow navigation moves the
        /// selection, and finally the gamepad cursor follows it.
        /// </summary>
        public override void HandleInput(InputHandler input)
        {
            base.HandleInput(input);

            if (ConfigOptions.UseMouse)
            {
                updateMouseOver(input.getCursorLocation());
            }

            // Uses the cursor location even when the mouse is off, so in gamepad mode the click
            // lands wherever the cursor was last placed on the selected component.
            if (input.wasSelectPressed())
            {
                notifyComponentsOfClick(input.getCursorLocation(), input.getPlayerIndex());
            }

            if (input.wasAnyKeyPressed())
            {
                notifyComponentsOfKeyPress(input);
            }

            if (input.wasAnyButtonPressed())
            {
                notifyComponentsOfButtonPress(input);
            }

            if (m_buttonArrangement == ButtonArrangement.VERTICAL)
            {
                // Arrow navigation is off in mouse mode and limited to one step per 0.1 seconds:
                // after a move at 5.00 s, a press at 5.05 s is ignored and one at 5.11 s is taken;
                // only one of the two directions acts per frame.
                if (!ConfigOptions.UseMouse && ScreenManager.isTimePast(m_lastSelectionTime + .1f))
                {
                    if (input.wasDownPressed())
                    {
                        selectNextComponent();
                        m_lastSelectionTime = ScreenManager.getElapsedTime();
                    }
                    else if (input.wasUpPressed())
                    {
                        selectPreviousComponent();
                        m_lastSelectionTime = ScreenManager.getElapsedTime();
                    }
                }
            }
            else if (m_buttonArrangement == ButtonArrangement.HORIZONTAL)
            {
                if (!ConfigOptions.UseMouse && ScreenManager.isTimePast(m_lastSelectionTime + .1f))
                {
                    if (input.wasRightPressed())
                    {
                        selectNextComponent();
                        m_lastSelectionTime = ScreenManager.getElapsedTime();
                    }
                    else if (input.wasLeftPressed())
                    {
                        selectPreviousComponent();
                        m_lastSelectionTime = ScreenManager.getElapsedTime();
                    }
                }
            }

            // In gamepad mode the cursor is kept on the selected component each frame, or parked
            // at the origin when nothing is selected.
            if (!ConfigOptions.UseMouse)
            {
                if (m_selectedComponent != null)
                {
                    CursorManager.setLocations(m_selectedComponent.getLocation());
                }
                else
                {
                    CursorManager.setLocations(Vector2.Zero);
                }
            }
        }

        /// <summary>
        /// Steps forward through the list with wraparound, calling selectComponent on each
        /// candidate until one is selectable; with three components, index 0 selected and index 1
        /// unselectable, it selects 1, rejects it and stops on 2. After Count + 1 tries it gives up
        /// and clears the selection, and the cycle sound plays only when it ends on a different
        /// component.
        /// </summary>
        protected void selectNextComponent()
        {
            if (m_components.Count == 0)
            {
                return;
            }

            GUIComponent previousSelectedBeforeNext = m_selectedComponent;
            int currentIndex = 0;
            if (m_selectedComponent != null)
            {
                // If the selected component is no longer in the list, IndexOf gives -1 and the
                // scan starts at index 0; with no selection it starts at 0 too, so the first
                // candidate is index 1 and index 0 is reached last.
                currentIndex = m_components.IndexOf(m_selectedComponent);
            }

            int i = 0;
            int nextIndex = currentIndex;
            // The i == 0 test forces at least one step, so the current selection is never kept
            // even when it is selectable.
            while (i == 0 || !m_selectedComponent.isSelectable())
            {
                nextIndex++;
                if (nextIndex >= m_components.Count)
                {
                    nextIndex = 0;
                }

                selectComponent(m_components[nextIndex]);
                i++;

                if (i == m_components.Count + 1)
                {
                    m_selectedComponent = null;
                    break;
                }
            }

            if (m_selectedComponent != null && !ReferenceEquals(m_selectedComponent, previousSelectedBeforeNext))
            {
                AudioManager.PlayCue(SelectionChangeSound);
            }
        }

        /// <summary>
        /// Mirror of selectNextComponent going backwards; with nothing selected the scan starts
        /// from the last index, so the first candidate is Count - 2 and the last component is
        /// reached only after wrapping.
        /// </summary>
        private void selectPreviousComponent()
        {
            if (m_components.Count == 0)
            {
                return;
            }

            GUIComponent previousSelectedBeforePrevious = m_selectedComponent;
            int currentIndex = m_components.Count - 1;
            if (m_selectedComponent != null)
            {
                currentIndex = m_components.IndexOf(m_selectedComponent);
            }

            int i = 0;
            int nextIndex = currentIndex;
            while (i == 0 || !m_selectedComponent.isSelectable())
            {
                nextIndex--;
                if (nextIndex < 0)
                {
                    nextIndex = m_components.Count - 1;
                }

                selectComponent(m_components[nextIndex]);
                i++;

                if (i == m_components.Count + 1)
                {
                    m_selectedComponent = null;
                    break;
                }
            }

            if (m_selectedComponent != null && !ReferenceEquals(m_selectedComponent, previousSelectedBeforePrevious))
            {
                AudioManager.PlayCue(SelectionChangeSound);
            }
        }

        /// <summary>
        /// Resets the grid cursor to the first row and column and drops the final column length if
        /// it is zero; only that one trailing entry is checked, and m_columnLengths must not be
        /// empty or the last-index read throws.
        /// </summary>
        protected void cleanupGrid()
        {
            m_currentRow = 0;
            m_currentColumn = 0;
            if (m_columnLengths[m_columnLengths.Count - 1] == 0)
            {
                m_columnLengths.RemoveAt(m_columnLengths.Count - 1);
            }
        }

        /// <summary>
        /// Ignores null; otherwise records the component, calls its onSelected and in gamepad mode
        /// moves the cursor to it. It does not call onUnselected on the previous selection, and the
        /// cycling methods call it on every candidate they pass over, selectable or not.
        /// </summary>
        protected virtual void selectComponent(GUIComponent componentToSelect)
        {
            if (componentToSelect == null)
            {
                return;
            }

            m_selectedComponent = componentToSelect;
            m_selectedComponent.onSelected();
            if (!ConfigOptions.UseMouse)
            {
                CursorManager.setLocations(m_selectedComponent.getLocation());
            }
        }

        /// <summary>
        /// Column-major index: with column lengths [3, 3, 2], column 2 row 1 gives 3 + 3 + 1 = 7.
        /// </summary>
        protected int calcComponentNum()
        {
            int componentNum = 0;
            for (int i = 0; i < m_currentColumn; i++)
            {
                componentNum += m_columnLengths[i];
            }
            componentNum += m_currentRow;
            return componentNum;
        }

        /// <summary>
        /// Row-major index that adds the number of columns once per earlier row: with 3 columns,
        /// row 2 column 1 gives 3 + 3 + 1 = 7.
        /// </summary>
        protected int calcComponentNumRowFirst()
        {
            int componentNum = 0;
            for (int i = 0; i < m_currentRow; i++)
            {
                componentNum += m_columnLengths.Count;
            }
            componentNum += m_currentColumn;
            return componentNum;
        }

        /// <summary>
        /// Called every Update after components have updated and before animations advance;
        /// subclasses read button commands or input state here.
        /// </summary>
        protected virtual void handleCommands()
        {
        }

        /// <summary>
        /// Every component is unfocused first, then every one containing the point receives
        /// onClicked, so overlapping components all get the click rather than just the topmost.
        /// </summary>
        protected virtual void notifyComponentsOfClick(Vector2 clickLocation, PlayerIndex playerIndex)
        {
            foreach (GUIComponent component in m_components)
            {
                component.unfocus();
                if (component.contains(clickLocation))
                {
                    component.onClicked(playerIndex);
                }
            }
        }

        /// <summary>
        /// Broadcasts to every component; each component decides from the input whether the key
        /// concerns it.
        /// </summary>
        protected void notifyComponentsOfKeyPress(InputHandler input)
        {
            foreach (GUIComponent component in m_components)
            {
                component.onKeyPress(input);
            }
        }

        protected void notifyComponentsOfButtonPress(InputHandler input)
        {
            foreach (GUIComponent component in m_components)
            {
                component.onButtonPress(input);
            }
        }

        /// <summary>
        /// The first selectable component in list order under the cursor wins; if it is already
        /// selected nothing happens, so hover sounds don't repeat each frame. Otherwise it is
        /// selected, told about the hover, and plays its own SelectionSound or the menu's default;
        /// with no selectable component under the cursor the selection is cleared directly.
        /// </summary>
        protected virtual void updateMouseOver(Vector2 cursorLocation)
        {
            bool found = false;
            foreach (GUIComponent component in m_components)
            {
                if (component.isSelectable() && component.contains(cursorLocation))
                {
                    found = true;
                    if (ReferenceEquals(component, m_selectedComponent))
                    {
                        break;
                    }
                    selectComponent(component);
                    component.onMouseOver();

                    if (component.SelectionSound != null)
                    {
                        AudioManager.PlayCue(component.SelectionSound);
                    }
                    else
                    {
                        AudioManager.PlayCue(SelectionChangeSound);
                    }
                    break;
                }
            }

            if (!found)
            {
                m_selectedComponent = null;
            }
        }

        protected virtual void OnCancel()
        {
        }

        /// <summary>
        /// Everything is drawn in one deferred, non-premultiplied batch in this order: border,
        /// back, components, UI systems, then animations, so later items appear on top.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            bool isWorldInProgress = World.isInProgress();

            ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            Rectangle area = getArea();
            if (m_drawBorder)
            {
                // The border rectangle extends one pixel past the area on every side and is drawn
                // before the back.
                Rectangle borderRect = new Rectangle(area.X - 1, area.Y - 1, area.Width + 2, area.Height + 2);
                DrawManager.drawRectangle(ScreenManager.SpriteBatch, borderRect, m_borderColor);
            }
            if (m_drawBack)
            {
                DrawManager.drawRectangle(ScreenManager.SpriteBatch, area, m_backColor);
            }
            foreach (GUIComponent component in m_components)
            {
                component.Draw(ScreenManager.SpriteBatch);
            }
            foreach (UISystem sys in m_systems)
            {
                sys.Draw(ScreenManager.SpriteBatch);
            }
            foreach (Animation animation in m_animations)
            {
                animation.Draw(ScreenManager.SpriteBatch);
            }
            ScreenManager.SpriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>
        /// Converts centre and size to a rectangle, truncating to whole pixels: centre (960, 540)
        /// with size (1920, 1080) gives (0, 0, 1920, 1080).
        /// </summary>
        public Rectangle getArea()
        {
            int x = (int)(m_location.X - m_size.X / 2);
            int y = (int)(m_location.Y - m_size.Y / 2);

            return new Rectangle(x, y, (int)m_size.X, (int)m_size.Y);
        }

        public Vector2 getLocation()
        {
            return m_location;
        }

        public Vector2 getTopLeftCorner()
        {
            return new Vector2(m_location.X - (m_size.X / 2), m_location.Y - (m_size.Y / 2));
        }

        public Vector2 getBottomRightCorner()
        {
            return new Vector2(m_location.X + (m_size.X / 2), m_location.Y + (m_size.Y / 2));
        }

        public Vector2 getTitleLocation()
        {
            Vector2 location = Vector2.Zero;
            location.X = m_location.X;
            // The title sits a fixed offset below whichever is lower, the menu's top edge or the
            // top of the title-safe area, so it stays on screen when the menu covers the whole
            // display.
            location.Y = Math.Max(getTopLeftCorner().Y, GUIConstants.NATIVE_TITLE_SAFE_AREA.Y) + GUIConstants.TITLE_OFFSET_FROM_TOP;

            return location;
        }

        public Vector2 getExitButtonLocation()
        {
            Vector2 location = Vector2.Zero;
            location.X = m_location.X;
            // Clamps the menu's bottom edge to the title-safe area, then moves up by the
            // exit-button offset.
            location.Y = Math.Min(getBottomRightCorner().Y, GUIConstants.NATIVE_TITLE_SAFE_AREA.Bottom) - GUIConstants.EXIT_BUTTON_OFFSET_FROM_BOTTOM;

            return location;
        }

        public Vector2 getCancelButtonLocation()
        {
            Vector2 location = Vector2.Zero;
            // Places the cancel button 40 pixels in from the left edge and 100 up from the bottom,
            // both clamped to the title-safe area.
            location.X = Math.Max(getTopLeftCorner().X, GUIConstants.NATIVE_TITLE_SAFE_AREA.Left) + 40;
            location.Y = Math.Min(getBottomRightCorner().Y, GUIConstants.NATIVE_TITLE_SAFE_AREA.Bottom) - 100; ;

            return location;
        }

        public Vector2 getConfirmButtonLocation()
        {
            Vector2 location = Vector2.Zero;
            // Places the confirm button 230 pixels in from the clamped right edge, at the same
            // height as the cancel button.
            location.X = Math.Min(getBottomRightCorner().X, GUIConstants.NATIVE_TITLE_SAFE_AREA.Right) - 230;

            // PC/gamepad positions are the same for confirming
            location.Y = Math.Min(getBottomRightCorner().Y, GUIConstants.NATIVE_TITLE_SAFE_AREA.Bottom) - 100; ;

            return location;
        }

        /// <summary>
        /// The anchor ignores the menu's own bounds: Y is always 100 above the title-safe bottom
        /// and X is either the native centre or the fixed column at 1560.
        /// </summary>
        public Vector2 getGamepadButtonLocation()
        {
            Vector2 location = Vector2.Zero;
            location.Y = GUIConstants.NATIVE_TITLE_SAFE_AREA.Bottom - 100;
            if (m_gamepadLocation == GamepadLocation.BOTTOM_CENTER)
            {
                location.X = GUIConstants.NATIVE_CENTER_X;
            }
            else
            {
                location.X = 1560;
            }

            return location;
        }

        /// <summary>
        /// Changes the shared background, so the image also shows behind every other menu until
        /// another screen changes it.
        /// </summary>
        protected void setBackgroundImage(string name)
        {
            m_background.setImage(name);
        }

        public void setBorderColor(Color color)
        {
            m_borderColor = color;
        }

        public void setBackColor(Color color)
        {
            m_backColor = color;
        }

        public void setBackgroundColor(Color color)
        {
            m_background.setColor(color);
        }

        public void addComponent(GUIComponent component)
        {
            m_components.Add(component);
        }

        /// <summary>
        /// If the target is absent, IndexOf returns -1 and List.Insert throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void insertComponentBefore(GUIComponent newComponent, GUIComponent insertBeforeComponent)
        {
            int index = m_components.IndexOf(insertBeforeComponent);
            m_components.Insert(index, newComponent);
        }

        /// <summary>
        /// If the target is absent, IndexOf returns -1 and the new component is inserted at the
        /// front of the list.
        /// </summary>
        public void insertComponentAfter(GUIComponent newComponent, GUIComponent insertAfterComponent)
        {
            int index = m_components.IndexOf(insertAfterComponent);
            m_components.Insert(index + 1, newComponent);
        }

        /// <summary>
        /// Disables the first player unit's status for 0.25 seconds before the base exit; when no
        /// player unit exists this step is skipped.
        /// </summary>
        public override void ExitScreen()
        {
            Unit unit = PlayerManager.getFirstPlayerUnit();
            if (unit != null)
            {
                unit.Status.disableForDuration(0.25f);
            }

            base.ExitScreen();
        }

        /// <summary>
        /// Releases every animation still held, including pending deletions and chained additions,
        /// then clears each component not marked DoNotClearOnMenuExit; the components stay in the
        /// list.
        /// </summary>
        protected override void onExit()
        {
            foreach (Animation animation in m_animations)
            {
                AnimationManager.releaseCustom(animation);
            }
            m_animations.Clear();

            foreach (Animation animation in m_toDelete)
            {
                AnimationManager.releaseCustom(animation);
            }
            m_toDelete.Clear();

            foreach (Animation animation in m_toAdd)
            {
                AnimationManager.releaseCustom(animation);
            }
            m_toAdd.Clear();

            foreach (GUIComponent component in m_components)
            {
                if (!component.DoNotClearOnMenuExit)
                {
                    component.clear();
                }
            }

            base.onExit();
        }

        /// <summary>
        /// Call once during setup, after the components it should cover: the dim box, panel and
        /// text are added in that order, so they draw above earlier components and below any added
        /// later. Each starts fully faded out through a zero-length fade.
        /// </summary>
        protected void setupInfoPanel()
        {
            if (!ConfigOptions.MenuTutorials)
            {
                return;
            }
            m_usingInfoPanel = true;

            // DIM BOX
            Color dimColor = Functions.setOpacity(Color.Black, 0.4f);
            // A full native-screen box at the origin, 40 percent black, that darkens the menu
            // behind the panel while it is shown.
            m_dimBox = new GUIComponentBox(Vector2.Zero);
            m_dimBox.setColors(dimColor, dimColor);
            m_dimBox.setSize(GUIConstants.NATIVE_SCREEN_WIDTH, GUIConstants.NATIVE_SCREEN_HEIGHT);
            m_dimBox.fadeOutOverDuration(0f);
            addComponent(m_dimBox);

            // PANEL
            m_infoPanel = new GUIComponentImage(GUIConstants.NATIVE_CENTER); 
            m_infoPanel.setJustification(Justification.CENTER);
            m_infoPanel.fadeOutOverDuration(0f);
            m_components.Add(m_infoPanel);

            // TEXT
            m_infoText = new GUIComponentTextWithSymbols(GUIConstants.NATIVE_CENTER);
            m_infoText.setFont(Fonts.UI_TEXT);
            m_infoText.setJustification(Justification.CENTER);
            m_infoText.centerVertically();
            m_infoText.setTextColor(Color.Black);
            m_infoText.fadeOutOverDuration(0f);
            m_components.Add(m_infoText);
        }

        protected bool displayInfoPanelOnce(string message)
        {
            // The flag key joins ToString(), which for an unoverridden object is the full type
            // name, with the message, so each message is shown once per screen type across saved
            // progress; it returns true the first time and false afterwards.
            string key = ToString() + message;
            if (!ProgressManager.hasFlag(ProgressManager.FlagSet.FLAGS, key))
            {
                displayInfoPanel(message);
                ProgressManager.setFlag(ProgressManager.FlagSet.FLAGS, key);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing unless setupInfoPanel enabled the panel. The text width is fixed at 530
        /// before counting lines, so wrapping decides between the normal and large panel textures;
        /// the three parts fade in within 0.15 seconds and then have a delayed fade-out scheduled
        /// with a 2.2 argument.
        /// </summary>
        protected void displayInfoPanel(string message)
        {
            if (!m_usingInfoPanel)
            {
                return;
            }

            // change text
            m_infoText.setText(message);
            m_infoText.MaxWidth = 530;
            if (m_infoText.countLines() > 1)
            {
                m_infoPanel.setTexture("GUI\\HUD\\HUD_Info_Panel_Gold_LRG");
            }
            else
            {
                m_infoPanel.setTexture("GUI\\HUD\\HUD_Info_Panel_Gold");
            }

            // fade in
            m_dimBox.fadeInOverDuration(0.1f);
            m_infoPanel.fadeInOverDuration(0.1f);
            m_infoText.fadeInOverDuration(0.15f);

            // fade out
            m_dimBox.delayedFadeOut(2.2f, 0.25f);
            m_infoPanel.delayedFadeOut(2.2f, 0.25f);
            m_infoText.delayedFadeOut(2.2f, 0.15f);
        }

        /// <summary>
        /// Instance shortcuts that pass this screen to the static or instance builders below.
        /// </summary>
        protected GUIComponentText createTitleText() { return createTitleText(this); }
        protected GUIComponentImage createBackgroundImage(string name) { return createBackgroundImage(this, name); }
        protected GUIComponentButton createCancelButton() { return createCancelButton(this); }
        protected GUIComponentButton createConfirmButton() { return createConfirmButton(this); }
        /// <summary>
        /// Creates an empty, centred title at getTitleLocation and adds it to the screen; the
        /// caller normally stores it in m_titleText so the Title property works.
        /// </summary>
        public static GUIComponentText createTitleText(MenuScreen screen)
        {
            GUIComponentText text = new GUIComponentText(screen.getTitleLocation());
            text.setText("");
            text.setFont(Fonts.MENU_TITLE);
            text.setTextColor(Color.Black);
            text.setJustification(Justification.CENTER);
            text.centerVertically();
            screen.addComponent(text);
            return text;
        }

        /// <summary>
        /// Returns null and adds nothing for a null name; otherwise loads the texture from the
        /// Backgrounds folder, centres it on the menu and adds it.
        /// </summary>
        public static GUIComponentImage createBackgroundImage(MenuScreen screen, string name)
        {
            if (name == null)
            {
                return null;
            }

            GUIComponentImage image = new GUIComponentImage(screen.getLocation());
            image.setTexture("Backgrounds\\" + name);
            image.setJustification(Justification.CENTER);
            screen.addComponent(image);

            return image;
        }

        /// <summary>
        /// Builds gamepad styling first, then overrides it in mouse mode with a 432 by 64 backing
        /// and centred upper-case text; the button starts unusable, and in gamepad mode it is
        /// unselectable and scales in from nothing over SCALE_IN_DURATION. It sits 57 below the
        /// anchor with the mouse, or 46 left of it without.
        /// </summary>
        public GUIComponentButton createButtonX(MenuScreen screen)
        {
            Vector2 location = screen.getGamepadButtonLocation();
            if (ConfigOptions.UseMouse)
            {
                location.Y += 57;
            }
            else
            {
                location.X -= GAMEPAD_BUTTON_OFFSET;
            }

            GUIComponentButton button = new GUIComponentButton(location);
            button.setNormalHotTexture("GUI\\XboxController\\FaceButton_X_Color");
            button.setSelectedTexture(null);
            button.setScale(GAMEPAD_BUTTON_SCALE);
            button.setFont(Fonts.UI_TEXT);
            button.setGamepadButton(Buttons.X);
            button.setJustification(Justification.CENTER);
            button.UnuseableColor = GAMEPAD_BUTTON_DIM_COLOR;
            button.setUseable(false);
            button.setTextScale(1f);
            button.setTextColor(GamePadButtonTextColor);
            button.setTextOffset(-GAMEPAD_BUTTON_TEXT_OFFSET_X, 0f);
            button.setTextJustification(Justification.RIGHT);

            screen.addComponent(button);
            if (ConfigOptions.UseMouse)
            {
                button.setNormalTexture("GUI\\Shell\\button_backing02");
                button.setSelectedTexture("GUI\\Shell\\button_backing02",
                   GUIComponentButton.SelectionTextureType.REPLACE,
                   Vector2.Zero);
                button.setTextColor(new Color(69, 32, 0));
                button.SelectedTextColor = Color.White;
                button.setJustification(Justification.CENTER);
                button.setTextJustification(Justification.CENTER);
                button.setTextOffset(0f, -14f);
                button.setScale(1f);
                button.setTextScale(1.25f);
                button.toUpperAlways();
                button.CustomWidth = 432;
                button.CustomHeight = 64;
                button.UnuseableColor = PC_BUTTON_DIM_COLOR;
                button.SelectionSound = "MenuSelect";
            }
            else
            {
                if (DrawGamePadTextOutline)
                {
                    button.setTextOutlineColor(GamePadButtonTextOutlineColor);
                }
                button.scaleOutOverDuration(0f);
                button.scaleInOverDuration(SCALE_IN_DURATION);
                button.setUnselectable();
            }
            return button;
        }

        /// <summary>
        /// Same construction as createButtonX, but the position is always 46 above the anchor, in
        /// either input mode.
        /// </summary>
        public GUIComponentButton createButtonY(MenuScreen screen)
        {
            Vector2 location = screen.getGamepadButtonLocation();
            location.Y -= GAMEPAD_BUTTON_OFFSET;

            GUIComponentButton button = new GUIComponentButton(location);
            button.setNormalHotTexture("GUI\\XboxController\\FaceButton_Y_Color");
            button.setSelectedTexture(null);
            button.setScale(GAMEPAD_BUTTON_SCALE);
            button.setFont(Fonts.UI_TEXT);
            button.UnuseableColor = GAMEPAD_BUTTON_DIM_COLOR;
            button.setGamepadButton(Buttons.Y);
            button.setJustification(Justification.CENTER);
            button.setUseable(false);
            button.setTextScale(1f);
            button.setTextColor(GamePadButtonTextColor);
            button.setTextOffset(-GAMEPAD_BUTTON_TEXT_OFFSET_X, 0f);
            button.setTextJustification(Justification.RIGHT);

            screen.addComponent(button);
            if (ConfigOptions.UseMouse)
            {
                button.setNormalTexture("GUI\\Shell\\button_backing02");
                button.setSelectedTexture("GUI\\Shell\\button_backing02",
                    GUIComponentButton.SelectionTextureType.REPLACE,
                    Vector2.Zero);
                button.setTextColor(new Color(69, 32, 0));
                button.SelectedTextColor = Color.White;
                button.setJustification(Justification.CENTER);
                button.setTextJustification(Justification.CENTER);
                button.setTextOffset(0f, -14f);
                button.setScale(1f);
                button.setTextScale(1.25f);
                button.toUpperAlways();
                button.CustomWidth = 432;
                button.CustomHeight = 64;
                button.UnuseableColor = PC_BUTTON_DIM_COLOR;
                button.SelectionSound = "MenuSelect";
            }
            else
            {
                if (DrawGamePadTextOutline)
                {
                    button.setTextOutlineColor(GamePadButtonTextOutlineColor);
                }
                button.scaleOutOverDuration(0f);
                button.scaleInOverDuration(SCALE_IN_DURATION);
                button.setUnselectable();
            }
            return button;
        }

        /// <summary>
        /// Carries the CANCEL command, the MenuBack press sound, the Escape hotkey and the B
        /// button; with the mouse it sits 132 below the anchor with a wide backing, otherwise 46
        /// right of the anchor, unselectable and scaling in.
        /// </summary>
        public GUIComponentButton createCancelButton(MenuScreen screen)
        {
            Vector2 location = screen.getGamepadButtonLocation();
            if (ConfigOptions.UseMouse)
            {
                location.Y += PC_BUTTON_OFFSET;
            }
            else
            {
                location.X += GAMEPAD_BUTTON_OFFSET;
            }

            GUIComponentButton button = new GUIComponentButton(location);
            button.setNormalHotTexture("GUI\\XboxController\\FaceButton_B_Color");
            button.setSelectedTexture(null);
            button.setScale(GAMEPAD_BUTTON_SCALE);
            button.setCommand("CANCEL");
            button.setPressSound("MenuBack");
            button.setFont(Fonts.UI_TEXT);
            button.setText(GameDataManager.getDisplayName("Cancel"));
            button.setHotkey(Keys.Escape);
            button.setTextScale(1f);
            button.setTextColor(GamePadButtonTextColor);
            button.setTextOffset(GAMEPAD_BUTTON_TEXT_OFFSET_X, 6f);            
            button.setHotkey(Keys.Escape);
            button.setGamepadButton(Buttons.B);
            button.setJustification(Justification.CENTER);
            button.setTextJustification(Justification.LEFT);
            button.UnuseableColor = GAMEPAD_BUTTON_DIM_COLOR;
            
            screen.addComponent(button);
            if (ConfigOptions.UseMouse)
            {
                button.setNormalTexture("GUI\\Shell\\button_backing02");
                button.setSelectedTexture("GUI\\Shell\\button_backing02",
                    GUIComponentButton.SelectionTextureType.REPLACE,
                    Vector2.Zero);
                button.setTextColor(new Color(69, 32, 0));
                button.SelectedTextColor = Color.White;
                button.setJustification(Justification.CENTER);
                button.setTextJustification(Justification.CENTER);
                button.setTextOffset(0f, -14f);
                button.setScale(1f);
                button.setTextScale(1.25f);
                button.toUpperAlways();
                button.CustomWidth = 432;
                button.CustomHeight = 64;
                button.UnuseableColor = PC_BUTTON_DIM_COLOR;
                button.SelectionSound = "MenuSelect";
            }
            else
            {
                if (DrawGamePadTextOutline)
                {
                    button.setTextOutlineColor(GamePadButtonTextOutlineColor);
                }
                button.scaleOutOverDuration(0f);
                button.scaleInOverDuration(SCALE_IN_DURATION);
                button.setUnselectable();
            }
            return button;
        }

        /// <summary>
        /// Creates and adds the X and Y buttons in addition to the confirm button.
        /// </summary>
        public GUIComponentButton createConfirmButton(MenuScreen screen)
        {
            if (!ConfigOptions.UseMouse)
            {
                m_xButton = createButtonX(screen);
                m_yButton = createButtonY(screen);
            }

            m_confirmButton = createConfirmButtonOnly(screen);
            return m_confirmButton;
        }

        /// <summary>
        /// Creates and adds only the confirm button.
        /// </summary>
        public GUIComponentButton createConfirmButtonOnly(MenuScreen screen)
        {
            Vector2 location = screen.getGamepadButtonLocation();

            if (ConfigOptions.UseMouse)
            {
                location.Y += PC_BUTTON_OFFSET;
            }
            else
            {
                location.Y += GAMEPAD_BUTTON_OFFSET;
            }

            GUIComponentButton button = new GUIComponentButton(location);
            button.setNormalHotTexture("GUI\\XboxController\\FaceButton_A_Color");
            button.setSelectedTexture(null);
            button.setScale(GAMEPAD_BUTTON_SCALE);
            button.setCommand("CONFIRM");

            button.setFont(Fonts.UI_TEXT);
            button.setText(GameDataManager.getDisplayName("Confirm"));
            button.setTextScale(1f);
            button.setTextColor(GamePadButtonTextColor);
            button.setTextOffset(GAMEPAD_BUTTON_TEXT_OFFSET_X, 6f);
            button.setHotkey(Keys.Enter);
            button.setGamepadButton(Buttons.A);
            button.setJustification(Justification.CENTER);
            button.setTextJustification(Justification.LEFT);
            button.UnuseableColor = GAMEPAD_BUTTON_DIM_COLOR;

            screen.addComponent(button);
            if (ConfigOptions.UseMouse)
            {
                button.setNormalTexture("GUI\\Shell\\button_backing01");
                button.setSelectedTexture("GUI\\Shell\\button_backing01",
                    GUIComponentButton.SelectionTextureType.REPLACE,
                    Vector2.Zero);
                button.setTextColor(new Color(69, 32, 0));
                button.SelectedTextColor = Color.White;
                button.setJustification(Justification.CENTER);
                button.setTextJustification(Justification.CENTER);
                button.setTextOffset(0f, -14f);
                button.setScale(1f);
                button.setTextScale(1.25f);
                button.toUpperAlways();
                button.CustomWidth = 432;
                button.CustomHeight = 64;
                button.UnuseableColor = PC_BUTTON_DIM_COLOR;
                button.SelectionSound = "MenuSelect";
            }
            else
            {
                if (DrawGamePadTextOutline)
                {
                    button.setTextOutlineColor(GamePadButtonTextOutlineColor);
                }
                button.scaleOutOverDuration(0f);
                button.scaleInOverDuration(SCALE_IN_DURATION);
                button.setUnselectable();
            }

            // Also recorded in m_confirmButton, so callers of this method alone still leave the
            // confirm reference set on this instance.
            m_confirmButton = button;
            return m_confirmButton;
        }

        /// <summary>
        /// Hook for subclasses to react when a screen opened from this menu exits; the base does
        /// nothing.
        /// </summary>
        public virtual void onChildExited()
        {
        }

        /// <summary>
        /// A fresh up or down press scrolls once and stamps the manual time; holding repeats after
        /// SCALE_IN_DURATION and then at most every 0.17 seconds. Pressing at 10.0 and holding
        /// gives repeats near 10.3, 10.47 and 10.64. With no key and the mouse on, the pane steps
        /// one item per frame towards a cursor outside the selected item.
        /// </summary>
        protected void handleListScrolling(InputHandler input, GUIComponentVerticalScrollPane scrollPane, GUIComponent selected)
        {
            int mouseScrollAmount = 0; // backwards since scrolling scrolls this way
            if (input.wasUpPressed() || mouseScrollAmount > 0)
            {
                scrollUp(scrollPane, selected);
                m_lastManualSelectionChange = ScreenManager.getElapsedTime();
            }
            else if (input.wasDownPressed() || mouseScrollAmount < 0)
            {
                scrollDown(scrollPane, selected);
                m_lastManualSelectionChange = ScreenManager.getElapsedTime();
            }
            else if (input.isUpPressed())
            {
                if (ScreenManager.isTimePast(m_lastManualSelectionChange + SCALE_IN_DURATION) &&
                    ScreenManager.isTimePast(m_lastRepeatSelectionChange + 0.17f))
                {
                    scrollUp(scrollPane, selected);
                    m_lastRepeatSelectionChange = ScreenManager.getElapsedTime();
                }
            }
            else if (input.isDownPressed())
            {
                if (ScreenManager.isTimePast(m_lastManualSelectionChange + SCALE_IN_DURATION) &&
                    ScreenManager.isTimePast(m_lastRepeatSelectionChange + 0.17f))
                {
                    scrollDown(scrollPane, selected);
                    m_lastRepeatSelectionChange = ScreenManager.getElapsedTime();
                }
            }
            else
            {
                if (ConfigOptions.UseMouse)
                {
                    if (selected != null && isCursorInScrollArea(scrollPane))
                    {
                        Rectangle selectedArea = selected.getArea();
                        Vector2 cursorLocation = input.getCursorLocation();
                        // Scrolling waits while the cursor is on the selected item or the pane is
                        // still animating, and stops at the first or last item, which keeps it
                        // from overshooting the cursor.
                        if (!selected.isUnderCursor() && !scrollPane.IsScrolling)
                        {
                            if (cursorLocation.Y > selectedArea.Bottom && !scrollPane.isLastSelected())
                            {
                                scrollDown(scrollPane, selected);
                            }
                            else if (cursorLocation.Y < selectedArea.Top && !scrollPane.isFirstSelected())
                            {
                                scrollUp(scrollPane, selected);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rectangle.Inflate grows the pane's area both upwards and downwards by 96 times the
        /// resolution scale; at scale 1 a 400-pixel-tall pane is tested as 592 pixels tall.
        /// </summary>
        protected bool isCursorInScrollArea(GUIComponentScrollPane scrollPane)
        {
            Rectangle scrollArea = scrollPane.getArea();
            int extra = (int)(GUIConstants.getResolutionScale() * 96);
            scrollArea.Inflate(0, extra);
            return CursorManager.isAnyCursorTouchingScreenArea(scrollArea);
        }

        /// <summary>
        /// Scrolls the pane, then moves the selected and unselected notifications from the old item
        /// to the new one only when both exist and differ.
        /// </summary>
        private void scrollDown(GUIComponentVerticalScrollPane scrollPane, GUIComponent selected)
        {
            scrollPane.scrollDown();
            GUIComponent newSelected = scrollPane.getSelected();
            if (selected != null && newSelected != null && !ReferenceEquals(selected, newSelected))
            {
                selected.onUnselected();
                newSelected.onSelected();
            }
        }

        /// <summary>
        /// Mirror of scrollDown for the upward direction, with the same notification rule.
        /// </summary>
        private void scrollUp(GUIComponentVerticalScrollPane scrollPane, GUIComponent selected)
        {
            scrollPane.scrollUp();
            GUIComponent newSelected = scrollPane.getSelected();
            if (selected != null && newSelected != null && !ReferenceEquals(selected, newSelected))
            {
                selected.onUnselected();
                newSelected.onSelected();
            }
        }

        /// <summary>
        /// Prepares a centred marker that pulses between 0.9 and 1.1 scale, starting at 0.9, and
        /// stays hidden until the caller shows it.
        /// </summary>
        public static void setupNewMarker(GUIComponentImage newMarker)
        {
            newMarker.setJustification(Justification.CENTER);
            newMarker.setTexture("GUI\\Shell\\new_2");
            newMarker.setScale(0.9f);
            newMarker.Pulse = true;
            newMarker.PulseMin = 0.9f;
            newMarker.PulseMax = 1.1f;
            newMarker.PulseSpeed = 0.04f;
            newMarker.hide();
        }

        /// <summary>
        /// Clears every component, including those marked DoNotClearOnMenuExit, then empties the
        /// list.
        /// </summary>
        protected void clearComponents()
        {
            foreach (GUIComponent component in m_components)
            {
                component.clear();
            }
            m_components.Clear();
        }

        /// <summary>
        /// Collects buttons first and removes them in a second pass because the list can't change
        /// while it is enumerated; the as cast also matches subclasses of GUIComponentButton.
        /// </summary>
        protected void clearButtonComponents()
        {
            List<GUIComponent> toRemove = new List<GUIComponent>();
            foreach (GUIComponent component in m_components)
            {
                GUIComponentButton button = component as GUIComponentButton;
                if (button != null)
                {
                    component.clear();
                    toRemove.Add(button);
                }
            }

            foreach (GUIComponent component in toRemove)
            {
                m_components.Remove(component);
            }
        }

        /// <summary>
        /// Clears and removes any previously built control buttons before a subclass builds new
        /// ones; the fields keep pointing at the removed buttons until they are reassigned.
        /// </summary>
        protected virtual void setupControls()
        {
            // * Old IDs; cleaning up for good measure.
            if (m_cancelButton != null)
            {
                m_cancelButton.clear();
                m_components.Remove(m_cancelButton);
            }
            if (m_confirmButton != null)
            {
                m_confirmButton.clear();
                m_components.Remove(m_confirmButton);
            }
            if (m_xButton != null)
            {
                m_xButton.clear();
                m_components.Remove(m_xButton);
            }
            if (m_yButton != null)
            {
                m_yButton.clear();
                m_components.Remove(m_yButton);
            }
        }
        #region Protected Properties
        /// <summary>
        /// Both start at -1 so the first hold-repeat check in handleListScrolling passes without
        /// waiting.
        /// </summary>
        protected float m_lastManualSelectionChange = -1f;
        protected float m_lastRepeatSelectionChange = -1f;
        #endregion
    }
}
