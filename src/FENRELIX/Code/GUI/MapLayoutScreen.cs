/*
 * Shows an overworld map of unlocked map nodes over a tiled background, lets the player pick one
 * and either enter it or return to the map already in progress. The constructor unlocks nodes from
 * banked goal pieces, builds the nodes, info panel, arrows, buttons and a black cover box, pauses
 * World and selects the last visited map. With the mouse, scroll shifts everything at once;
 * otherwise selectMapNode sets m_scrollStart and m_scrollEnd and updateScroll eases the selected
 * node between them. Update refreshes nodes, panel text and buttons each frame, and once the cover
 * box is fully opaque with m_loadMap set, loadMap exits and requests that map.
 */
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// Screen opened over a paused World; the two input modes chosen by ConfigOptions.UseMouse
    /// change selection, scrolling, button layout and drawing throughout.
    /// </summary>
    public class MapLayoutScreen : MenuScreen
    {
        /// <summary>
        /// Seconds that a keyboard or gamepad selection takes to ease the map into place; writing
        /// this field directly skips the clamp that the property below applies.
        /// </summary>
        public static Tweakable<float> m_scrollDuration = 0.45f;
        public static Tweakable<float> ScrollDuration
        {
          get { return m_scrollDuration; }
          // Negative values clamp to 0, e.g. -1 becomes 0, which gives m_scrollLerp a zero-length
          // transition so updateScroll jumps straight to the end.
          set { m_scrollDuration = MathHelper.Clamp(value, 0f, float.MaxValue); }
        }
        /// <summary>
        /// Holds only the nodes built for unlocked maps; selection, scrolling and per-frame updates
        /// walk this list, while direction lookups walk the layout data.
        /// </summary>
        private List<GUIComponentMapNode> m_mapNodes = new List<GUIComponentMapNode>();

        /// <summary>
        /// A background cloud image paired with its horizontal speed; updateClouds multiplies Speed
        /// by elapsed seconds, so it is in units per second.
        /// </summary>
        protected class Cloud
        {
            public GUIComponentImage Image { get; set; }
            public float Speed { get; set; }

            public Cloud ()
            {
                Image = new GUIComponentImage(Vector2.Zero);
            }
        }

        private MenuScreen m_originScreen;
        private MapLayoutData m_mapLayoutData;
        private List<GUIComponentLine> m_connectionLines;
        private List<GUIComponentImage> m_backgroundImages;
        /// <summary>
        /// The node that the marker, info panel and confirm button follow; mouse clicks and
        /// selectMapNode both set it.
        /// </summary>
        private GUIComponentMapNode m_selectedNode;
        /// <summary>
        /// Lets selectMapNode reject reselecting the same node so an ongoing scroll is not
        /// restarted; updateScroll clears it when nothing is selected.
        /// </summary>
        private GUIComponentMapNode m_previousSelectedNode;

        /// <summary>
        /// A fixed pool of clouds created once; hidden clouds are the ones updateClouds may
        /// respawn, so the count on screen never exceeds MaxClouds.
        /// </summary>
        private List<Cloud> m_backgroundClouds;
        /// <summary>
        /// Total game time in seconds after which updateClouds may show another hidden cloud.
        /// </summary>
        private float m_nextCloudTime;
        /// <summary>
        /// Running index into the cloud data list, always used modulo its count so it cycles
        /// through the graphics in order.
        /// </summary>
        private int m_nextCloudIndex;

        private GUIComponentImage m_descriptionPanel;
        private GUIComponentText m_name;
        private GUIComponentTextBox m_description;
        private GUIComponentImage m_descriptionIcon;
        /// <summary>
        /// Runs 0 to 1 on screen time; updateScroll feeds its value to a SmoothStep between the two
        /// positions below.
        /// </summary>
        private TransitionHelper m_scrollLerp;
        /// <summary>
        /// Position of the selected node when its scroll began; scrollToPoint also compares against
        /// it to skip repeat requests.
        /// </summary>
        private Vector2 m_scrollStart;
        /// <summary>
        /// Position the selected node will sit at when the scroll ends, already limited so the
        /// background does not leave the screen.
        /// </summary>
        private Vector2 m_scrollEnd;

        private GUIComponentAnimation m_markerAnim;
        private const float MAP_NODE_UNSELECTED_SCALE = 0.7f;
        private const float MAP_NODE_SELECTED_SCALE = 0.9f;
        /// <summary>
        /// Negative Y places the marker above the selected node; Update multiplies it by the
        /// resolution scale, e.g. a scale of 0.5 gives 50 units up.
        /// </summary>
        private const float MARKER_SHIFT = -100f;
        /// <summary>
        /// Seconds after OpenTime during which HandleInput ignores everything.
        /// </summary>
        private const float INPUT_DELAY = .5f;
        /// <summary>
        /// Set once a map is being entered or the current map resumed; nothing here clears it
        /// again, so input stays blocked until the screen exits.
        /// </summary>
        private bool m_disableInput;

        /// <summary>
        /// Full-screen black box drawn last; exitAndLoad fades it in, and Update waits for it to
        /// reach full opacity before calling loadMap.
        /// </summary>
        private GUIComponentBox m_box;

        /// <summary>
        /// Elapsed screen time of the last stick or D-pad step, used to allow at most one step
        /// every 0.2 seconds.
        /// </summary>
        private float m_previousSelectTime;
        /// <summary>
        /// True while a voice cue plays; it blocks clicks in HandleInput and makes Update disable
        /// the confirm and Info buttons.
        /// </summary>
        private bool m_audioPlaying;
        /// <summary>
        /// Passed to Camera.drawVignetteFrame in Draw; loaded in LoadContent.
        /// </summary>
        private Effect m_lowHealthEffect;

        /// <summary>
        /// The four edge arrows exist only in mouse mode and stay null otherwise, so every use of
        /// them is inside a UseMouse check.
        /// </summary>
        private GUIComponentImage m_upArrow;
        private GUIComponentImage m_downArrow;
        private GUIComponentImage m_leftArrow;
        private GUIComponentImage m_rightArrow;

        /// <summary>
        /// Full map name queued by exitAndLoad; a non-null value together with an opaque m_box
        /// makes Update call loadMap once.
        /// </summary>
        private string m_loadMap;
        /// <summary>
        /// Builds the whole screen in order: background and clouds first, then nodes, marker,
        /// panel, decorations, buttons and the cover box. Clouds go into m_components before the
        /// nodes and Draw walks that list in order, so nodes paint over clouds. Selection happens
        /// only after scaleForResolution, so it works from the positions that call leaves.
        /// </summary>
        public MapLayoutScreen(ScreenManager screenManager, MenuScreen originScreen, string mapLayoutName, Map map)
            : base(screenManager)
        {
            m_disableInput = false;
            m_originScreen = originScreen;
            m_mapLayoutData = GameDataManager.getMapLayoutData(mapLayoutName);

            ProgressManager.onMapLayoutLoaded(m_mapLayoutData);

            // Starts with a zero range; selectLastVisitedMap resets it before updateScroll first
            // reads it.
            m_scrollLerp = new TransitionHelper(0, 0, 0);
            m_scrollLerp.useScreenTime();

            // Default off-transition; CANCEL shortens it to 0.2 seconds and loadMap to 0.01.
            TransitionOffTime = TimeSpan.FromSeconds(1.0f);

            setupBackground();
            setupBackgroundClouds();

            // Becomes true if any node is revealed for the first time during this opening, which
            // plays an extra cue at the end of the constructor.
            bool firstTime = false;
            // True when ProtoTown03 has been started at most once, which makes
            // selectLastVisitedMap ignore the last visited map.
            bool firstTimeInHub = ProgressManager.getCounterValue(ProgressManager.CounterSet.MAP_STARTS,
                "ProtoTown03") <= 1;

            foreach (MapNodeData nodeData in m_mapLayoutData.m_mapNodes)
            {
                // Unlocking runs before the unlocked check below so a node whose requirement was
                // just met appears now, e.g. a node needing 3 pieces unlocks once 3 or more are
                // banked.
                if (ProgressHelper.getGoalPiecesBanked() >= nodeData.GoalPiecesRequired)
                {
                    ProgressHelper.unlockMap(nodeData.m_name);
                }

                // Locked maps get no component at all, so they can be neither drawn nor selected.
                if (ProgressHelper.isMapUnlocked(nodeData.m_name))
                {
                    GUIComponentMapNode mapNode = new GUIComponentMapNode(nodeData, this);
                    mapNode.setScale(MAP_NODE_UNSELECTED_SCALE);

                    m_mapNodes.Add(mapNode);
                    m_components.Add(mapNode);

                    // First sighting: opacity drops to zero at once, then fades in over 0.5
                    // seconds while scaling in; the flag makes this happen only once per map.
                    if (!ProgressManager.hasFlag(ProgressManager.FlagSet.MAPS_VIEWED, nodeData.m_name))
                    {
                        mapNode.fadeOutOverDuration(0.0f);
                        mapNode.fadeInOverDuration(0.5f);
                        mapNode.scaleInOverDuration(9, 0.4f);

                        ProgressManager.setFlag(ProgressManager.FlagSet.MAPS_VIEWED, nodeData.m_name);

                        firstTime = true;
                    }

                    // A map is playable when not yet completed, or always in hardcore mode;
                    // completed maps in normal mode get no activation from this branch.
                    if (!ProgressHelper.isMapCompleted(nodeData.m_name) || ProgressHelper.isHardcoreMode())
                    {
                        mapNode.WobbleDistance = 3.0f;
                        mapNode.WobbleSpeed = 0.01f;
                        mapNode.randomizeWobbleShift(60);
                        string mapName = mapNode.getFullMapName();

                        // Does not load right away: it queues the name in m_loadMap and fades
                        // m_box in over one second, and Update calls loadMap once the box is
                        // opaque. m_disableInput stops further selection during that fade.
                        Action exitAndLoad = () =>
                                             {
                                                //Don't enter the map when the click lands on the info button:
                                                if (ConfigOptions.UseMouse && 
                                                    m_yButton.isUseable() && 
                                                    m_yButton.isUnderCursor()) { return; }

                                                mapNode.flashForMenuDuration(Color.White, 1.0f, 1.0f);
                                                m_disableInput = true;
                                                AudioManager.PlayCue("OvermapConfirm");
                                                m_loadMap = mapName;
                                                m_box.fadeInOverDuration(1f);
                                                AudioManager.MusicFadeOut(1f);
                                             };
                                             
                        //Confirm users going into the final arena:
                        if (nodeData.m_name.Equals("FinalArena01"))
                        {
                            // The dialog's confirm delegate runs ExitAction first and then
                            // exitAndLoad, since a multicast delegate invokes handlers in the
                            // order they were added.
                            mapNode.OnActivated = () =>
                            {
                                ExitConfirmDialog dialog = new ExitConfirmDialog(screenManager, 
                                    GameDataManager.getDisplayName("EnterFinalMapSequence"));

                                dialog.OnConfirmButton = dialog.ExitAction;
                                dialog.OnConfirmButton += exitAndLoad;

                                dialog.Title = ""; //Title is embedded into the string we passed into the constructor.
                                dialog.setConfirmText(GameDataManager.getDisplayName("Ready"));
                                dialog.setCancelText(GameDataManager.getDisplayName("Shell_Back"));

                                this.ScreenManager.AddScreen(dialog);
                            };
                        }
                        else
                        {
                            mapNode.OnActivated = exitAndLoad;
                        }

                        // In mouse mode the node component itself is disabled; entering goes
                        // through the confirm button, whose loadSelectedMap invokes the selected
                        // node's OnActivated.
                        if (ConfigOptions.UseMouse)
                        {
                            mapNode.disable();
                        }
                    }
                    else
                    {
                        mapNode.markCompleted();
                    }

                    // Maps never started show a sparkle animation.
                    if (ProgressManager.getCounterValue(ProgressManager.CounterSet.MAP_STARTS, nodeData.m_name) < 1)
                    {
                        mapNode.setAnimation("MapScreenSparkle");
                    }

                    // The node of the map currently in progress gets this action even when
                    // completed, replacing any set above: it resumes World and closes the screen
                    // instead of loading anything.
                    if (nodeData.m_name.Equals(map.Data.m_name))
                    {
                        mapNode.OnActivated = () =>
                                              {
                                                mapNode.flashForMenuDuration(Color.White, 4f, 0.5f);
                                                m_disableInput = true;
                                                AudioManager.PlayCue("OvermapConfirm");
                                                World.resume();
                                                ExitScreen();
                                                Camera.resetVignette();
                                              };
                    }
                }
            }

            // Hidden or shown and positioned above the selected node by Update each frame.
            m_markerAnim = new GUIComponentAnimation(Vector2.Zero);
            m_markerAnim.setAnimation("OvermapArrowIndicator");
            addComponent(m_markerAnim);

            Vector2 descLocation = new Vector2();
            descLocation.X = GUIConstants.NATIVE_CENTER_X;
            descLocation.Y = getBottomRightCorner().Y - 200;
            // Panel anchored by its top-right corner at native coordinates, shrunk to 0.8; the
            // name, description and icon below are laid out from its area.
            m_descriptionPanel = new GUIComponentImage(new Vector2(1900, 20));
            m_descriptionPanel.setScale(0.8f);
            m_descriptionPanel.setTexture("Backgrounds\\Screen_Map_Infopanel");
            m_descriptionPanel.setJustification(Justification.RIGHT);
            m_descriptionPanel.setVerticalJustification(VerticalJustification.TOP);
            addComponent(m_descriptionPanel);

            // Get Desc Panel Loc (taking into account new sizing)
            Rectangle descPanelArea = m_descriptionPanel.getArea();
            // The name is centred horizontally on the panel and 95 below its top, e.g. an area at
            // X 1400 with width 400 puts the name at X 1600.
            Vector2 panelLoc = new Vector2(descPanelArea.X, descPanelArea.Y);
            panelLoc.X += descPanelArea.Width / 2;
            panelLoc.Y += 95;
            m_name = new GUIComponentText(panelLoc);
            m_name.setFont(Fonts.SMALL_LETTERS);
            m_name.setTextColor(Color.Black);
            m_name.setJustification(Justification.CENTER);
            m_name.centerVertically();
            addComponent(m_name);


            // The description box sits at a fixed spot; its height is the panel height less 150 so
            // it stays within the panel.
            Vector2 descBoxLoc = new Vector2(1480, 150);
            m_description = new GUIComponentTextBox(descBoxLoc);
            m_description.setSize(350, descPanelArea.Height - 150);
            m_description.setJustification(Justification.LEFT);
            m_description.setTextColor(Color.Black);
            m_description.DrawOutline = false;
            m_description.DrawBorder = false;
            m_components.Add(m_description);

            // Get Desc Icon BoxLoc
            Vector2 descIconBoxLoc = new Vector2(descPanelArea.X, descPanelArea.Y);
            descIconBoxLoc.X += descPanelArea.Width / 2;
            // Y is set from the panel height alone, not added to the panel's top, and the icon is
            // drawn at a quarter opacity behind the text.
            descIconBoxLoc.Y = descPanelArea.Height - 200;
            m_descriptionIcon = new GUIComponentImage(descIconBoxLoc);
            m_descriptionIcon.setScale(0.85f);
            m_descriptionIcon.setColor(Functions.setOpacity(Color.White, 0.25f));
            m_descriptionIcon.setJustification(Justification.CENTER);
            m_descriptionIcon.setVerticalJustification(VerticalJustification.CENTER);
            addComponent(m_descriptionIcon);

            // Decorative character image anchored bottom-left with its own wobble phase.
            GUIComponentImage mapChar = new GUIComponentImage(new Vector2(50, 910));
            mapChar.setScale(0.8f);
            mapChar.setTexture("Launch\\map_character");
            mapChar.setJustification(Justification.LEFT);
            mapChar.setVerticalJustification(VerticalJustification.BOTTOM);
            mapChar.WobbleDistance = 6.5f;
            mapChar.WobbleSpeed = 0.016f;
            mapChar.randomizeWobbleShift(60);
            addComponent(mapChar);

            // Mouse-mode edge arrows all use one texture rotated: right 0, up π/2, left π, down
            // 3π/2. They start fully transparent, and Update fades each one in while the
            // background extends past that screen edge; a WobbleShift of 30 puts down and right
            // out of phase with up and left.
            if (ConfigOptions.UseMouse)
            {
                m_upArrow = new GUIComponentImage(new Vector2(GUIConstants.NATIVE_CENTER_X, 50));
                m_upArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
                m_upArrow.setJustification(Justification.CENTER);
                m_upArrow.setVerticalJustification(VerticalJustification.CENTER);
                m_upArrow.setAngle(Math.PI / 2.0);
                m_upArrow.FadeOpacity = 0f;
                m_upArrow.WobbleDistance = 8f;
                m_upArrow.WobbleSpeed = 0.02f;
                addComponent(m_upArrow);

                m_downArrow = new GUIComponentImage(new Vector2(GUIConstants.NATIVE_CENTER_X, 1030));
                m_downArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
                m_downArrow.setJustification(Justification.CENTER);
                m_downArrow.setVerticalJustification(VerticalJustification.CENTER);
                m_downArrow.setAngle(3 * Math.PI / 2.0);
                m_downArrow.FadeOpacity = 0f;
                m_downArrow.WobbleDistance = 8f;
                m_downArrow.WobbleSpeed = 0.02f;
                m_downArrow.WobbleShift = 30;
                addComponent(m_downArrow);

                m_leftArrow = new GUIComponentImage(new Vector2(50, GUIConstants.NATIVE_CENTER_Y));
                m_leftArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
                m_leftArrow.setJustification(Justification.CENTER);
                m_leftArrow.setVerticalJustification(VerticalJustification.CENTER);
                m_leftArrow.setAngle(Math.PI);
                m_leftArrow.FadeOpacity = 0f;
                m_leftArrow.WobbleDistance = 8f;
                m_leftArrow.WobbleSpeed = 0.02f;
                m_leftArrow.WobbleHorizontal = true;
                addComponent(m_leftArrow);

                m_rightArrow = new GUIComponentImage(new Vector2(1870, GUIConstants.NATIVE_CENTER_Y));
                m_rightArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
                m_rightArrow.setJustification(Justification.CENTER);
                m_rightArrow.setVerticalJustification(VerticalJustification.CENTER);
                m_rightArrow.setAngle(0);
                m_rightArrow.FadeOpacity = 0f;
                m_rightArrow.WobbleDistance = 8f;
                m_rightArrow.WobbleSpeed = 0.02f;
                m_rightArrow.WobbleShift = 30;
                m_rightArrow.WobbleHorizontal = true;
                addComponent(m_rightArrow);
            }

            // In mouse mode the confirm button enters the selected map through loadSelectedMap.
            m_confirmButton = createConfirmButtonOnly(this);
            m_confirmButton.setText(GameDataManager.getDisplayName("Fly"));
            if (ConfigOptions.UseMouse)
            {
                m_confirmButton.OnActivated = loadSelectedMap;
            }

            // The Info button plays the selected node's voice cue through playMapCue.
            m_yButton = createButtonY(this);
            m_yButton.setText(GameDataManager.getDisplayName("Info"));
            m_yButton.OnActivated = playMapCue;
            m_yButton.setUseable(true);

            m_cancelButton = createCancelButton(this);

            // Mouse mode stacks the three buttons in one column, 75 units apart.
            if (ConfigOptions.UseMouse)
            {
                m_confirmButton.setLocation(1660, 624);
                m_yButton.setLocation(1660, 699);
                m_cancelButton.setLocation(1660, 774);

                SelectionChangeSound = "MenuSelect";
            }
            else
            {
                createButtonX(this);
            }

            // Covers the whole native screen and starts transparent; drawing it last lets its fade
            // hide everything before a map loads.
            m_box = new GUIComponentBox(Vector2.Zero);
            m_box.setColors(Color.Black, Color.Black);
            m_box.setSize(GUIConstants.NATIVE_SCREEN_WIDTH, GUIConstants.NATIVE_SCREEN_HEIGHT);
            m_box.FadeOpacity = 0;
            addComponent(m_box);

            scaleForResolution();
            selectLastVisitedMap(firstTimeInHub);
            if (ConfigOptions.UseMouse && m_selectedNode != null)
            {
                // Mouse mode jumps at once instead of easing: the offset moves the selected node
                // to the screen centre, e.g. a node at (2400, 540) with centre (960, 540) gives
                // (-1440, 0), which scroll then limits against the background edges.
                scroll(-1 * (m_selectedNode.getLocation() - GUIConstants.SCREEN_CENTER));

                //Don't have any components selected, otherwise components under cursor 
                //will grow on click.
                m_selectedComponent = null;
            }

            ProgressHelper.eraseNonHubMapProgress();

            AudioManager.PlayCue("OvermapOpen");
            int goalPiecesBanked = ProgressHelper.getGoalPiecesBanked();
            string moreUnlockCue;
            // One-time cue keyed by the number of goal pieces banked; it is skipped once its flag
            // is set.
            if (AudioCues.MAP_LAYOUT_SCREEN_OPEN_ONCE.TryGetValue(goalPiecesBanked, out moreUnlockCue) &&
                !ProgressManager.hasFlag(ProgressManager.FlagSet.AUDIO_CUES_PLAYED, moreUnlockCue))
            {
                this.m_audioPlaying = true;
                // While the cue plays, m_audioPlaying blocks clicks, and the callback clears it.
                // The flag is recorded only when NeverQueue reports the cue started; otherwise
                // m_audioPlaying is cleared at once so input is not left blocked.
                if (AudioHelper.NeverQueue(moreUnlockCue, (x) => { this.m_audioPlaying = false; }))
                {
                    ProgressManager.setFlag(ProgressManager.FlagSet.AUDIO_CUES_PLAYED, moreUnlockCue);
                }
                else
                {
                    this.m_audioPlaying = false;
                }
            }
            if (firstTime)
            {
                AudioManager.PlayCue("MoosePhaseIn");
            }

            // Pausing World and showing the vignette are undone on every exit path: the
            // current-map action and CANCEL resume World, and those two and loadMap reset the
            // vignette, as does onExit.
            World.stop();
            Camera.showVignetteFrameImmediate(0.325f, float.MaxValue, Functions.setOpacity(Color.Black, 0.75f));

            CursorManager.show();
        }

        /// <summary>
        /// Does nothing without a selection; otherwise runs whatever action the node carries:
        /// exitAndLoad, the final-arena dialog or the resume action. Update disables the confirm
        /// button when the selected node has no OnActivated.
        /// </summary>
        private void loadSelectedMap()
        {
            if (m_selectedNode == null) { return; }
            m_selectedNode.OnActivated();
        }

        /// <summary>
        /// Loads the effect that Draw passes to the vignette before the base class loads its
        /// content.
        /// </summary>
        public override void LoadContent()
        {
            m_lowHealthEffect = AssetManager.getEffect("Shroud");
            base.LoadContent();
        }

        /// <summary>
        /// Lays the background grid out row by row, each image placed by its top-left corner at a
        /// running X. A row advances Y by the height of its last image. With a 2 by 3 grid of 1000
        /// by 600 tiles, X runs 0, 1000, 2000 and Y runs 0, 600. The first array index is the row.
        /// </summary>
        private void setupBackground()
        {
            int rows = m_mapLayoutData.BackgroundGrid.GetUpperBound(0) + 1; //GetUpperBound returns the index,
            int cols = m_mapLayoutData.BackgroundGrid.GetUpperBound(1) + 1; //so add one to get size.
            m_backgroundImages = new List<GUIComponentImage>(rows * cols);

            float nextX = 0f;
            float nextY = 0f;

            for (int y = 0; y < rows; y++)
            {
                nextX = 0;
                for (int x = 0; x < cols; x++)
                {
                    GUIComponentImage image = createBackgroundImage(this, m_mapLayoutData.BackgroundGrid[y, x]);
                    image.setJustification(Justification.LEFT);
                    image.setVerticalJustification(VerticalJustification.TOP);
                    image.setLocation(nextX, nextY);
                    m_backgroundImages.Add(image);

                    Rectangle area = image.getArea();
                    nextX += area.Width;

                    if(x == cols - 1)
                    {
                        nextY += area.Height;
                    }
                }
            }
        }

        /// <summary>
        /// Creates MaxClouds clouds at once, cycling through the cloud data from a random start.
        /// Starting Y is the screen height divided by i + 1, e.g. a height of 1080 gives 1080, 540,
        /// 360. Each cloud is hidden on a coin flip, and hidden clouds form the pool updateClouds
        /// respawns from.
        /// </summary>
        private void setupBackgroundClouds()
        {
            BackgroundCloudsData cloudsData = m_mapLayoutData.BgCloudsData;
            int maxClouds = cloudsData.MaxClouds;

            m_backgroundClouds = new List<Cloud>(maxClouds);
            m_nextCloudIndex = RandomMath.RandomInt(cloudsData.Clouds.Count);

            for (int i = 0; i < maxClouds; i++)
            {
                Cloud cloud = new Cloud();
                m_backgroundClouds.Add(cloud);

                CloudData cData = cloudsData.Clouds[m_nextCloudIndex % cloudsData.Clouds.Count];
                ++m_nextCloudIndex;

                cloud.Image.setJustification(GUIComponent.Justification.LEFT);
                cloud.Image.setTexture(cData.Graphic);
                cloud.Image.setScale(RandomMath.RandomFloat(cData.MinScale, cData.MaxScale));
                Vector2 location = new Vector2(
                    RandomMath.RandomFloat(0, GUIConstants.NATIVE_SCREEN_WIDTH),
                    GUIConstants.NATIVE_SCREEN_HEIGHT / (i + 1));
                cloud.Image.setLocation(location);
                cloud.Speed = RandomMath.RandomFloat(cloudsData.MinSpeed, cloudsData.MaxSpeed);

                if(RandomMath.coinFlip())
                {
                    cloud.Image.hide();
                }

                m_components.Add(cloud.Image);
            }

            // Zero makes the first updateClouds call spawn straight away, because total game time
            // is already past it.
            m_nextCloudTime = 0f;
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from non-debug builds; it draws a
        /// green line for each connection whose target map is unlocked.
        /// </summary>
        [Conditional("DEBUG")]
        private void setupConnectionLines()
        {
            m_connectionLines = new List<GUIComponentLine>();
            foreach (MapNodeData mapNode in m_mapLayoutData.m_mapNodes)
            {
                foreach (string connectionName in mapNode.m_connectionNames)
                {
                    MapNodeData otherMapNode = null;
                    // Linear search for the connected node by name; with n nodes the whole method
                    // costs about n squared comparisons per connection.
                    foreach (MapNodeData data in m_mapLayoutData.m_mapNodes)
                    {
                        if(data.m_name == connectionName)
                        {
                            otherMapNode = data;
                            break;
                        }
                    }

                    if (otherMapNode.m_startsUnlocked || ProgressHelper.isMapUnlocked(otherMapNode.m_name))
                    {
                        GUIComponentLine line = new GUIComponentLine(mapNode.m_location, otherMapNode.m_location);
                        line.setColor(Color.Green);
                        line.setWidth(2);
                        m_connectionLines.Add(line);
                        m_components.Add(line);
                    }
                }
            }
        }

        /// <summary>
        /// Disables confirm and Info while the cue plays, dimming and clearing them in gamepad
        /// mode. The callback re-enables confirm only if the map is still playable. Update
        /// re-decides both buttons every frame from m_audioPlaying and the cue flag, so these calls
        /// mostly take effect until then.
        /// </summary>
        private void playMapCue()
        {
            GUIComponentMapNode node = getSelectedNode();
            if (node != null)
            {
                if (m_confirmButton != null)
                {
                    m_confirmButton.disable();
                    if (!ConfigOptions.UseMouse)
                    {
                        m_confirmButton.setTextColor(GUIConstants.DIM_COLOR);
                    }
                }
                m_yButton.disable();
                if (!ConfigOptions.UseMouse)
                    m_yButton.clear();

                this.m_audioPlaying = true;
                node.playAudioCue((x) =>
                {
                    if (m_confirmButton != null)
                    {
                        if (!ProgressHelper.isMapCompleted(node.getMapName()) || ProgressHelper.isHardcoreMode())
                        {
                            m_confirmButton.enable();
                        }
                        if (!ConfigOptions.UseMouse)
                        {
                            m_confirmButton.setTextColor(Color.White);
                        }
                    }
                    this.m_audioPlaying = false;
                });
            }
        }

        /// <summary>
        /// Falls back to ProtoTown03 when no map was visited, during the first hub visits, or when
        /// the last map has no node because it is locked. Resetting the lerp with duration 0 makes
        /// updateScroll place the node at m_scrollEnd immediately; in mouse mode updateScroll
        /// returns early and the constructor scrolls instead.
        /// </summary>
        private void selectLastVisitedMap(bool firstTimeInHub)
        {
            string mapName = ProgressHelper.getLastNonHubMapStarted();
            if (mapName == null || firstTimeInHub)
            {
                mapName = "ProtoTown03";
            }

            if (selectMapNode(mapName) == null)
            {
                mapName = "ProtoTown03";
                selectMapNode(mapName);
            }

            m_scrollLerp.reset(0, 1, 0);
            updateScroll();
        }

        /// <summary>
        /// Returns null when no unlocked node has that name, and also when that node is already the
        /// previous selection.
        /// </summary>
        private GUIComponentMapNode selectMapNode(string mapName)
        {
            foreach (GUIComponentMapNode mapNode in m_mapNodes)
            {
                if(mapNode.getMapName() == mapName)
                {
                    return selectMapNode(mapNode);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for a null node or for reselecting the previous node, leaving the current
        /// scroll untouched.
        /// </summary>
        private GUIComponentMapNode selectMapNode(GUIComponentMapNode selected)
        {
            if (selected == null)
            {
                return null;
            }

            if (selected == m_previousSelectedNode)
            {
                return null;
            }
            // The scroll restarts from the node's current position; offset is how far it must move
            // to reach the centre.
            m_scrollLerp.reset(0, 1, ScrollDuration);
            m_scrollStart = selected.getLocation();
            Vector2 offset = GUIConstants.SCREEN_CENTER - m_scrollStart;

            //Prevent scrolling too far off of the screen.
            Rectangle bounds = m_backgroundImages[0].getArea();
            foreach (GUIComponentImage image in m_backgroundImages)
            {
                bounds = Rectangle.Union(bounds, image.getArea());
            }

            // Each axis is limited so the background edge stops at the screen edge, e.g. Left -300
            // with offset 500 becomes 300. On the right, Right 2500 with a width of 1920 and
            // offset -1000 becomes max(-580, -1000) = -580.
            if(bounds.Left <= 0 && offset.X > 0)
            {
                offset.X = Math.Min(-bounds.Left, offset.X);
            }
            else if(bounds.Right >= GUIConstants.SCREEN_WIDTH && offset.X < 0)
            {
                offset.X = Math.Max(GUIConstants.SCREEN_WIDTH - bounds.Right, offset.X);
            }

            if(bounds.Top <= 0 && offset.Y > 0)
            {
                offset.Y = Math.Min(-bounds.Top, offset.Y);
            }
            else if(bounds.Bottom >= GUIConstants.SCREEN_HEIGHT && offset.Y < 0)
            {
                offset.Y = Math.Max(GUIConstants.SCREEN_HEIGHT - bounds.Bottom, offset.Y);
            }

            // Where the node will rest, possibly short of the centre when near a map edge.
            m_scrollEnd = m_scrollStart + offset;

            if (!ConfigOptions.UseMouse)
            {
                // Gamepad mode enlarges the node straight away; mouse mode scales by hover in
                // Update.
                selected.setScale(GUIConstants.getResolutionScale() * MAP_NODE_SELECTED_SCALE);
            }

            // Both selection fields point at the same node afterwards, so the next call with this
            // node is rejected.
            selectComponent(selected);
            m_previousSelectedNode = selected;
            m_selectedNode = selected;
            return selected;
        }

        /// <summary>
        /// Applies the same edge-limited target as selectMapNode to an arbitrary point without
        /// changing the selection; a point equal to the current start changes nothing.
        /// </summary>
        private void scrollToPoint(Vector2 location)
        {
            if (m_scrollStart == location)
            {
                return;
            }
            m_scrollLerp.reset(0, 1, ScrollDuration);
            m_scrollStart = location;
            Vector2 offset = GUIConstants.SCREEN_CENTER - m_scrollStart;

            //Prevent scrolling too far off of the screen.
            Rectangle bounds = m_backgroundImages[0].getArea();
            foreach (GUIComponentImage image in m_backgroundImages)
            {
                bounds = Rectangle.Union(bounds, image.getArea());
            }

            if(bounds.Left <= 0 && offset.X > 0)
            {
                offset.X = Math.Min(-bounds.Left, offset.X);
            }
            else if(bounds.Right >= GUIConstants.SCREEN_WIDTH && offset.X < 0)
            {
                offset.X = Math.Max(GUIConstants.SCREEN_WIDTH - bounds.Right, offset.X);
            }

            if(bounds.Top <= 0 && offset.Y > 0)
            {
                offset.Y = Math.Min(-bounds.Top, offset.Y);
            }
            else if(bounds.Bottom >= GUIConstants.SCREEN_HEIGHT && offset.Y < 0)
            {
                offset.Y = Math.Max(GUIConstants.SCREEN_HEIGHT - bounds.Bottom, offset.Y);
            }

            m_scrollEnd = m_scrollStart + offset;
        }

        /// <summary>
        /// Shifts nodes, background, animations and clouds at once by the offset, after limiting it
        /// the same way as selectMapNode. The marker, panel and buttons are not shifted, so they
        /// stay fixed on screen.
        /// </summary>
        private void scroll(Vector2 offset)
        {

            //Prevent scrolling too far off of the screen.
            Rectangle bounds = m_backgroundImages[0].getArea();
            foreach (GUIComponentImage image in m_backgroundImages)
            {
                bounds = Rectangle.Union(bounds, image.getArea());
            }

            if(bounds.Left <= 0 && offset.X > 0)
            {
                offset.X = Math.Min(-bounds.Left, offset.X);
            }
            else if(bounds.Right >= GUIConstants.SCREEN_WIDTH && offset.X < 0)
            {
                offset.X = Math.Max(GUIConstants.SCREEN_WIDTH - bounds.Right, offset.X);
            }

            if(bounds.Top <= 0 && offset.Y > 0)
            {
                offset.Y = Math.Min(-bounds.Top, offset.Y);
            }
            else if(bounds.Bottom >= GUIConstants.SCREEN_HEIGHT && offset.Y < 0)
            {
                offset.Y = Math.Max(GUIConstants.SCREEN_HEIGHT - bounds.Bottom, offset.Y);
            }

            foreach (GUIComponentMapNode mapNode in m_mapNodes)
            {
                mapNode.shiftLocation(offset);
            }

            foreach (GUIComponentImage image in m_backgroundImages)
            {
                image.shiftLocation(offset);
            }

            foreach (FENRELIX.Code.Things.Animation anim in m_animations)
            {
                anim.move(offset);
            }

            foreach (Cloud cloud in m_backgroundClouds)
            {
                cloud.Image.shiftLocation(offset);
            }
        }

        [Conditional("DEBUG")]
        private void connectionLinesScroll(Vector2 offset)
        {
            foreach (GUIComponentLine line in m_connectionLines)
            {
                line.shiftLocation(offset);
            }
        }

        /// <summary>
        /// Moves all map content so the selected node lands on the eased position. The offset is
        /// measured from the node's current spot, so repeated calls do not add up: once the lerp
        /// finishes, each further offset is zero. Returns early in mouse mode.
        /// </summary>
        private void updateScroll()
        {
            if (ConfigOptions.UseMouse)
            {
                return;
            }

            GUIComponentMapNode selected = getSelectedNode();
            if (selected == null)
            {
                // With nothing selected, clearing this lets the next selectMapNode accept any
                // node.
                m_previousSelectedNode = null;
                return;
            }

            Vector2 scrollLocation = Vector2.SmoothStep(m_scrollStart, m_scrollEnd, m_scrollLerp.getCurrentValue());
            Vector2 offset = scrollLocation - selected.getLocation();

            foreach (GUIComponentMapNode mapNode in m_mapNodes)
            {
                mapNode.shiftLocation(offset);
            }

            foreach (GUIComponentImage image in m_backgroundImages)
            {
                image.shiftLocation(offset);
            }

            foreach (FENRELIX.Code.Things.Animation anim in m_animations)
            {
                anim.move(offset);
            }

            foreach (Cloud cloud in m_backgroundClouds)
            {
                cloud.Image.shiftLocation(offset);
            }

            // Gamepad mode keeps the cursor on the eased node position.
            if (!ConfigOptions.UseMouse)
            {
                CursorManager.setLocations(scrollLocation);
            }
        }

        /// <summary>
        /// Returns m_selectedNode only if it is still in m_mapNodes, otherwise null.
        /// </summary>
        private GUIComponentMapNode getSelectedNode()
        {
            foreach (GUIComponentMapNode mapNode in m_mapNodes)
            {
                if (m_selectedNode == mapNode)
                {
                    return mapNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns early while input is disabled or during the first INPUT_DELAY seconds, then
        /// passes clicks, keys and buttons to the components before handling mode-specific
        /// movement. The Ctrl+U debug unlock runs last.
        /// </summary>
        public override void HandleInput(InputHandler input)
        {
            if(m_disableInput)
            {
                return;
            }
            if (!ScreenManager.isTimePast(OpenTime + INPUT_DELAY))
            {
                //Check a fraction of a second after being opened before registering input.
                return;
            }

            // Clicks are ignored while a voice cue plays, so nothing can be activated over it.
            if (input.wasSelectPressed() && !m_audioPlaying)
            {
                notifyComponentsOfClick(input.getCursorLocation(), input.getPlayerIndex());
            }

            if(input.wasAnyKeyPressed())
            {
                notifyComponentsOfKeyPress(input);
            }

            if (input.wasAnyButtonPressed())
            {
                notifyComponentsOfButtonPress(input);
            }

            if (ConfigOptions.UseMouse)
            {
                updateMouseOver(input.getCursorLocation());
                // Clicking the already selected node flashes the confirm button; any clicked node
                // becomes the selection.
                GUIComponentMapNode selected = m_selectedComponent as GUIComponentMapNode;
                if(selected != null && input.wasSelectPressed())
                {
                    if(selected == m_selectedNode)
                    {
                        m_confirmButton.flashForMenuDuration(Color.White, 2, 0.5f);
                    }
                    m_selectedNode = selected;
                    AudioManager.PlayCue("OvermapMove");
                }

                // The inner rectangle has 7.5% margins and is 85% of the screen, e.g. 1920 by 1080
                // gives X 144 to 1776 and Y 81 to 999. A cursor outside it pans at a fixed speed
                // per call, shifting content along the line from the cursor to the centre.
                Rectangle edgeBounds = new Rectangle((int)Math.Floor(GUIConstants.SCREEN_WIDTH * 0.075f),
                    (int)Math.Floor(GUIConstants.SCREEN_HEIGHT * 0.075f),
                    (int)Math.Floor(GUIConstants.SCREEN_WIDTH * 0.85f),
                    (int)Math.Floor(GUIConstants.SCREEN_HEIGHT * 0.85f));
                float panSpeed = 16f * GUIConstants.getResolutionScale();
                if(!edgeBounds.Contains(Functions.getPoint(input.getCursorLocation())))
                {
                    Vector2 offset =  GUIConstants.SCREEN_CENTER - input.getCursorLocation();
                    offset.Normalize();
                    offset *= panSpeed;
                    scroll(offset);
                }
                else
                {
                    // Keys pan only while the cursor is inside the inner rectangle; X is negated
                    // and Y passed as returned, at the same speed as edge panning.
                    Vector2 keyboardDirection = input.getWASD() + input.getArrowKeys();
                    if(keyboardDirection != Vector2.Zero)
                    {
                        keyboardDirection.Normalize();
                        keyboardDirection.X *= -1;
                        keyboardDirection *= panSpeed;
                        scroll(keyboardDirection);
                    }
                }
            }
            else
            {
                // Stick, D-pad and WASD are summed, so pressing two at once still gives one
                // direction.
                Vector2 direction = input.getLeftStickLocation();
                direction += input.getDPad();
                direction += input.getWASD();
                direction.Y *= -1; //y is up is positive in the following angle code:

                // At most one step every 0.2 seconds while a direction is held.
                if (direction != Vector2.Zero && ScreenManager.isTimePast(m_previousSelectTime + 0.2f))
                {
                    GUIComponentMapNode selected = getSelectedNode();
                    if (selected != null)
                    {
                        // The input angle is matched against the connections of the selected node;
                        // the loop selects a node only if one with the returned name exists, so a
                        // locked or missing target selects nothing.
                        double angle = Functions.getAngle(Vector2.Zero, direction);
                        string nextMap = getNameInDirection(selected.getMapName(), angle);

                        foreach (GUIComponentMapNode mapNode in m_mapNodes)
                        {
                            if (mapNode.getMapName() == nextMap)
                            {
                                selectMapNode(mapNode);
                                AudioManager.PlayCue("OvermapMove");
                                m_previousSelectTime = ScreenManager.getElapsedTime();
                                break;
                            }
                        }
                    }
                }
            }

            if (ConfigOptions.DebugKeysEnabled && input.isCtrlDown() && input.isKeyDown(Keys.U))
            {
                ProgressManager.unlockAllMaps();
                foreach (GUIComponentMapNode mapNode in m_mapNodes)
                {
                    mapNode.unlock();
                }
            }
        }

        /// <summary>
        /// A connection may be listed on either node, so both ends are checked, with the angle
        /// always taken from the current node toward its neighbour. A neighbour matches when that
        /// angle is less than π/4 from the input, a 90° cone. The first match in data order wins
        /// and null means none. Only the listed target is checked for being unlocked.
        /// </summary>
        private string getNameInDirection(string currentName, double direction)
        {
            foreach (MapNodeData mapNode in m_mapLayoutData.m_mapNodes)
            {
                foreach (string connectionName in mapNode.m_connectionNames)
                {
                    MapNodeData otherMapNode = null;
                    foreach (MapNodeData data in m_mapLayoutData.m_mapNodes)
                    {
                        if (data.m_name == connectionName)
                        {
                            otherMapNode = data;
                            break;
                        }
                    }

                    if (otherMapNode.m_startsUnlocked || ProgressHelper.isMapUnlocked(otherMapNode.m_name))
                    {
                        if (otherMapNode.m_name == currentName)
                        {
                            double otherDirection = Functions.getAngle(otherMapNode.m_location, mapNode.m_location);
                            if (Functions.arcDistance(otherDirection, direction) < MathHelper.PiOver4)
                            {
                                return mapNode.m_name;
                            }
                        }
                        else if (mapNode.m_name == currentName)
                        {
                            double otherDirection = Functions.getAngle(mapNode.m_location, otherMapNode.m_location);
                            if (Functions.arcDistance(otherDirection, direction) < MathHelper.PiOver4)
                            {
                                return otherMapNode.m_name;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Acts on the first activated command found and clears its flag; only CANCEL does
        /// anything, resuming World, using a 0.2 second transition and resetting the vignette.
        /// Later components wait for the next call.
        /// </summary>
        protected override void handleCommands()
        {
            foreach (GUIComponent compA in m_components)
            {
                ComponentCommand command = compA.getCommand();
                if(command != null)
                {
                    if (command.Activated)
                    {
                        if (command.m_type.Equals("CANCEL"))
                        {
                            World.resume();
                            TransitionOffTime = TimeSpan.FromSeconds(0.2f);
                            ExitScreen();
                            Camera.resetVignette();
                        }
                        command.Activated = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Moves each visible cloud right by Speed times elapsed seconds, e.g. 40 per second at 60
        /// frames moves about 0.67 per frame, and hides it once its X passes the screen width.
        /// </summary>
        private void updateClouds(GameTime gameTime)
        {
            foreach (Cloud cloud in m_backgroundClouds)
            {
                if(!cloud.Image.isVisible())
                {
                    continue;
                }
                Vector2 delta = Vector2.UnitX;
                delta *= cloud.Speed;
                delta *= (float)gameTime.ElapsedGameTime.TotalSeconds;

                cloud.Image.shiftLocation(delta);
                if (cloud.Image.getLocation().X > GUIConstants.SCREEN_WIDTH)
                {
                    cloud.Image.hide();
                }
            }

            //Check to see if time to spawn a new cloud
            float timeInterval = m_nextCloudTime - (float)gameTime.TotalGameTime.TotalSeconds;
            if(timeInterval < 0)
            {
                BackgroundCloudsData cloudsData = m_mapLayoutData.BgCloudsData;
                // Reuses the first hidden cloud, starting it one image width left of the screen so
                // it slides in. If all are visible nothing spawns, yet the timer below is still
                // reset.
                foreach (Cloud cloud in m_backgroundClouds)
                {
                    if(cloud.Image.isVisible())
                    {
                        continue;
                    }

                    CloudData cData = cloudsData.Clouds[m_nextCloudIndex % cloudsData.Clouds.Count];
                    ++m_nextCloudIndex;

                    cloud.Image.show();
                    cloud.Image.setTexture(cData.Graphic);
                    cloud.Image.setScale(RandomMath.RandomFloat(cData.MinScale, cData.MaxScale));
                    Rectangle area = cloud.Image.getArea();
                    Vector2 location = new Vector2(-area.Width,
                        RandomMath.RandomFloat(0f, GUIConstants.NATIVE_SCREEN_HEIGHT));
                    cloud.Image.setLocation(location);
                    scaleForResolution(cloud.Image);
                    cloud.Speed = RandomMath.RandomFloat(cloudsData.MinSpeed, cloudsData.MaxSpeed);
                    break;
                }
                // The next spawn comes a random interval later, between MinInterval and
                // MaxInterval seconds.
                m_nextCloudTime = (float)gameTime.TotalGameTime.TotalSeconds +
                    RandomMath.RandomFloat(cloudsData.MinInterval, cloudsData.MaxInterval);
            }
        }

        /// <summary>
        /// Draws in two batches around the vignette: map content first, then the panel, mouse-mode
        /// buttons and cover box, so those stay above the vignette. The screen's background is
        /// drawn only while World is not in progress.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!World.isInProgress())
            {
                m_background.Draw(ScreenManager.SpriteBatch);
            }

            ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            Rectangle area = getArea();

            if (m_drawBorder)
            {
                Rectangle borderArea = new Rectangle(area.X - 1, area.Y - 1, area.Width + 2, area.Height + 2);
                DrawManager.drawRectangle(ScreenManager.SpriteBatch, borderArea, m_borderColor);
            }

            if (m_drawBack)
            {
                DrawManager.drawRectangle(ScreenManager.SpriteBatch, area, m_backColor);
            }

            foreach (GUIComponent component in m_components)
            {
                if (component == m_descriptionPanel || component == m_name ||
                    component == m_description || component == m_descriptionIcon || 
                    component == m_box)
                {
                    //Skip these, we draw them again later on over everything else.
                    continue;
                }
                // Mouse mode draws the right arrow and the buttons in the second batch; the other
                // three arrows stay in the first.
                if(ConfigOptions.UseMouse && (component == m_rightArrow || 
                    component == m_confirmButton || component == m_yButton ||
                    component == m_cancelButton))
                {
                    //We handle these separately when using the mouse. 
                    continue;
                }
                component.Draw(ScreenManager.SpriteBatch);
            }

            foreach (UISystem system in m_systems)
            {
                system.Draw(ScreenManager.SpriteBatch);
            }

            foreach (FENRELIX.Code.Things.Animation anim in m_animations)
            {
                anim.Draw(ScreenManager.SpriteBatch);
            }
            ScreenManager.SpriteBatch.End();

            Camera.drawVignetteFrame(ScreenManager.SpriteBatch, m_lowHealthEffect);
            ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            m_descriptionPanel.Draw(ScreenManager.SpriteBatch);
            m_name.Draw(ScreenManager.SpriteBatch);
            m_description.Draw(ScreenManager.SpriteBatch);
            m_descriptionIcon.Draw(ScreenManager.SpriteBatch);
            if(ConfigOptions.UseMouse)
            {
                m_rightArrow.Draw(ScreenManager.SpriteBatch);
                m_confirmButton.Draw(ScreenManager.SpriteBatch);
                m_yButton.Draw(ScreenManager.SpriteBatch);
                m_cancelButton.Draw(ScreenManager.SpriteBatch);
            }
            m_box.Draw(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.End();
        }

        /// <summary>
        /// Runs the base update, then the deferred map load, panel and marker refresh, and after
        /// 0.4 seconds the scroll, clouds, node states and edge arrows.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Clearing m_loadMap right after keeps loadMap from running on later frames while the
            // box stays opaque.
            if (m_box.FadeOpacity >= 1f && m_loadMap != null)
            {
                loadMap();
                m_loadMap = null;
            }

            // In mouse mode the marker and panel are cleared each frame and refilled below only
            // while a node is selected.
            if (ConfigOptions.UseMouse)
            {
                m_markerAnim.hide();

                m_name.clear();
                m_description.setText(string.Empty);
                m_descriptionIcon.clear();
            }

            AudioManager.SetMenuFilterIntensity(1f - TransitionPosition);
            GUIComponentMapNode selected = m_selectedNode;
            if (selected != null)
            {
                Vector2 markerOffset = (Vector2.UnitY * MARKER_SHIFT) * GUIConstants.getResolutionScale();
                m_markerAnim.setLocation(selected.getLocation() + markerOffset);
                m_markerAnim.show();
            }

            float currentTime = ScreenManager.getElapsedTime();
            // For the first 0.4 seconds after opening, scrolling, clouds and node updates wait,
            // though the marker is already placed.
            if (currentTime < OpenTime + 0.4f)
            {
                return;
            }

            updateScroll();
            updateClouds(gameTime);

            // Ramps 0 to 1 over 0.75 seconds from opening; because of the wait above it already
            // starts near 0.53, and completed normal-mode nodes dim toward DIM_COLOR by that
            // amount.
            float fadeAmount = MathHelper.Clamp((currentTime - OpenTime) / 0.75f, 0, 1.0f);
            foreach (GUIComponentMapNode mapNode in m_mapNodes)
            {
                if (ProgressHelper.isMapCompleted(mapNode.getMapName()) &&
                    !ProgressHelper.isHardcoreMode())
                {
                    Color dimColor = Color.Lerp(Color.White, GUIConstants.DIM_COLOR, fadeAmount);
                    mapNode.Color = dimColor;
                }

                // Mouse mode scales by hover (m_selectedComponent) rather than by m_selectedNode.
                if (ConfigOptions.UseMouse)
                {
                    if (mapNode == m_selectedComponent)
                    {
                        mapNode.setScale(GUIConstants.getResolutionScale() * MAP_NODE_SELECTED_SCALE);
                    }
                    else
                    {
                        mapNode.setScale(GUIConstants.getResolutionScale() * MAP_NODE_UNSELECTED_SCALE);
                    }
                }

                if (mapNode != null && mapNode == m_selectedNode)
                {
                    m_name.setText(mapNode.getDisplayName());
                    m_description.setText(mapNode.getDescription());
                    if(mapNode.getData().DescriptionIcon != null)
                    {
                        m_descriptionIcon.setTexture(mapNode.getData().DescriptionIcon);
                        m_descriptionIcon.setScale(GUIConstants.getResolutionScale() * 
                            mapNode.getData().DescriptionIconScale);
                    }
                    else
                    {
                        m_descriptionIcon.clear();
                    }

                    if (!ConfigOptions.UseMouse)
                    {
                        mapNode.setScale(GUIConstants.getResolutionScale()*MAP_NODE_SELECTED_SCALE);
                    }

                    if(m_confirmButton != null)
                    {
                        // A node without an action, such as a completed map in normal mode, or a
                        // playing cue, disables confirm; gamepad mode also dims its text.
                        if (mapNode.OnActivated == null || m_audioPlaying)
                        {
                            m_confirmButton.disable();
                            if (!ConfigOptions.UseMouse)
                            {
                                m_confirmButton.setTextColor(GUIConstants.DIM_COLOR);
                            }
                        }
                        else
                        {
                            m_confirmButton.enable();
                            if (!ConfigOptions.UseMouse)
                            {
                                m_confirmButton.setTextColor(Color.White);
                            }
                        }
                    }

                    // Info is disabled while a cue plays or once this node's cue has been flagged
                    // as played.
                    if(m_audioPlaying || 
                        ProgressManager.hasFlag(ProgressManager.FlagSet.AUDIO_CUES_PLAYED,
                          mapNode.getData().AudioCue))
                    {
                        m_yButton.disable();
                        if(!ConfigOptions.UseMouse)
                            m_yButton.clear();
                    }
                    else
                    {
                        m_yButton.enable();
                        if(!ConfigOptions.UseMouse)
                            m_yButton.setText(GameDataManager.getDisplayName("Info"));
                    }
                }
                else if (!ConfigOptions.UseMouse)
                {
                    mapNode.setScale(GUIConstants.getResolutionScale()*MAP_NODE_UNSELECTED_SCALE);
                }
            }

            // Each edge arrow shows only while the background extends beyond that side of the
            // screen.
            if(ConfigOptions.UseMouse)
            {
                Rectangle bounds = m_backgroundImages[0].getArea();
                foreach(GUIComponentImage image in m_backgroundImages)
                {
                    bounds = Rectangle.Union(bounds, image.getArea());
                }

                if(bounds.Top < 0)
                {
                    m_upArrow.fadeInOverDuration(0.2f);
                }
                else
                {
                    m_upArrow.fadeOutOverDuration(0.2f);
                }

                if(bounds.Bottom > GUIConstants.SCREEN_HEIGHT)
                {
                    m_downArrow.fadeInOverDuration(0.2f);
                }
                else
                {
                    m_downArrow.fadeOutOverDuration(0.2f);
                }

                if(bounds.Left < 0)
                {
                    m_leftArrow.fadeInOverDuration(0.2f);
                }
                else
                {
                    m_leftArrow.fadeOutOverDuration(0.2f);
                }

                if(bounds.Right > GUIConstants.SCREEN_WIDTH)
                {
                    m_rightArrow.fadeInOverDuration(0.2f);
                }
                else
                {
                    m_rightArrow.fadeOutOverDuration(0.2f);
                }
            }
        }

        /// <summary>
        /// Nearly instant transition, then stops the music and asks World to begin the queued map;
        /// Update clears m_loadMap afterwards.
        /// </summary>
        private void loadMap()
        {
            TransitionOffTime = TimeSpan.FromSeconds(0.01f);
            ExitScreen();
            Camera.resetVignette();
            AudioManager.stopMusic();

            World.requestBegin(m_loadMap);
        }

        /// <summary>
        /// Runs on every exit, so the menu audio filter and vignette are always reset however the
        /// screen closes.
        /// </summary>
        protected override void onExit()
        {
            base.onExit();
            AudioManager.SetMenuFilterIntensity(0);
            Camera.resetVignette();
        }
    }
}
