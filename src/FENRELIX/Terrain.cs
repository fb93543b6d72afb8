/*
 * Holds the map's terrain as a static list of layers, one per layer record of the loaded map data,
 * and passes per-frame updates, drawing and level events (activation, exploration, knock-downs,
 * colour and shader transitions) on to them. Initialize must run before load, because each Layer
 * sorts its tiles with the DrawSort comparison it assigns. Each Layer keeps its tiles in draw
 * order plus a binary spatial tree of tile indices. preDraw uses that tree to pick the on-camera
 * indices, and Draw then renders only those. Terrain.Draw groups consecutive drawable layers under
 * one terrain shader pass and restarts the pass only when contrast or saturation changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Things;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;


namespace FENRELIX
{
    public static class Terrain
    {
        /// <summary>
        /// Comparisons taken from TerrainTile and assigned by Initialize. They stay null until it
        /// runs, and List.Sort throws on a null Comparison, so no Layer may be built before
        /// Initialize.
        /// </summary>
        public static System.Comparison<TerrainTile> DrawSort;
        public static System.Comparison<TerrainTile> AngleSort;
        public static bool ShowExploreStatus { get; set; }
        /// <summary>
        /// Denominator for getTileFractionExplored; it is only zeroed here, by reset, and is set
        /// elsewhere through the public setter.
        /// </summary>
        public static int NumTilesInBounds { get; set; }
        /// <summary>
        /// Counted up once per onTileExplored call and zeroed by reset.
        /// </summary>
        static private int NumTilesExplored { get; set; }
        static private float LastExploreTime { get; set; }
        static private float PreviousPercentExplored { get; set; }

        public static Color DEFAULT_TERRAIN_COLOR = Color.Green;

        /// <summary>
        /// Layers in the order of mapData's layer list; that order is both the update order and the
        /// draw order.
        /// </summary>
        static private List<Layer> m_layers = new List<Layer>();

        #region init

        public static void Initialize(GraphicsDevice device)
        {
            DrawSort = new System.Comparison<TerrainTile>(TerrainTile.DrawSort);
            AngleSort = new System.Comparison<TerrainTile>(TerrainTile.AngleSort);
        }

        /** Get rid of all terrain. */
        public static void reset()
        {
            ShowExploreStatus = false;
            NumTilesInBounds = 0;
            NumTilesExplored = 0;
            LastExploreTime = 0;
            PreviousPercentExplored = 0;
            // Each layer disposes its tiles before the list is dropped, so tiles from the old map
            // don't outlive it.
            foreach (Layer layer in m_layers)
            {
                layer.onDelete();
            }
            m_layers.Clear();
        }

        public static void load(MapData mapData, Map map, bool loadInactive)
        {
            // Resetting first disposes layers from any previously loaded map and restarts the
            // exploration counters at zero.
            reset();

            //only contain terrain from this file
            foreach (TerrainLayerData indData in mapData.m_terrainLayerData)
            {
                // loadInactive is passed through so a layer can also build tiles that are inactive
                // or need solid ground.
                addLayer(indData, map, loadInactive);
            }
        }

        /// <summary>
        /// Every layer checks every tile against the list, so the cost grows with tile count times
        /// ID count.
        /// </summary>
        public static void exploreTiles(List<int> tileIDs)
        {
            foreach (Layer layer in m_layers)
            {
                layer.exploreTiles(tileIDs);
            }
        }
        private static void addLayer(TerrainLayerData data, Map map, bool loadInactive)
        {
            Layer layer = new Layer(data, map, loadInactive);
            m_layers.Add(layer);
        }
        #endregion

        #region draw/update

        public static void Draw(SpriteBatch spriteBatch, RenderTarget2D renderTarget)
        {
            using (PerfMarker marker = new PerfMarker(PerfTimerManager.TerrainDraw))
            {
                if (m_layers.Count == 0)
                {
                    return;
                }
                Layer layer;

                // NaN placeholders; the first drawable layer overwrites both before any comparison
                // reads them.
                float curContrast = float.NaN;
                float curSaturation = float.NaN;

                // preDraw must run on a layer before its Draw, because it fills that layer's index
                // list. Layers with nothing on camera are skipped and never open a shader pass.
                int i;
                //find first layer with tiles to draw
                for (i = 0; i < m_layers.Count; ++i)
                {
                    layer = m_layers[i];
                    if (layer.preDraw())
                    {
                        curContrast = layer.Data.Contrast;
                        curSaturation = layer.Data.Saturation;
                        DrawManager.beginShader(DrawManager.Shader.TERRAIN, spriteBatch, layer.Data.Contrast, layer.Data.Saturation);
                        layer.Draw(spriteBatch);
                        break;
                    }
                }
                // No layer had visible tiles, so no shader pass was begun and none must be ended.
                if (i == m_layers.Count)
                {
                    return;
                }

                //terrain draw is set - draw all terrain layers with same effect
                for (int j = i + 1; j < m_layers.Count; ++j)
                {
                    var nextLayer = m_layers[j];
                    // Consecutive layers with equal contrast and saturation share one pass; layers
                    // with contrasts 1, 1, 0.5 give two passes, restarting before the third.
                    if (nextLayer.preDraw())
                    {
                        //change state if next layer different than previous
                        if (curContrast != nextLayer.Data.Contrast || curSaturation != nextLayer.Data.Saturation)
                        {
                            DrawManager.endShader(DrawManager.Shader.TERRAIN, spriteBatch);
                            DrawManager.beginShader(DrawManager.Shader.TERRAIN, spriteBatch, nextLayer.Data.Contrast, nextLayer.Data.Saturation);
                            curContrast = nextLayer.Data.Contrast;
                            curSaturation = nextLayer.Data.Saturation;
                        }
                        nextLayer.Draw(spriteBatch);
                    }
                }

                // Closes whichever pass is open: the first one or the last restarted one.
                DrawManager.endShader(DrawManager.Shader.TERRAIN, spriteBatch);
            }
        }

        public static void Update(float elapsedSec)
        {
            foreach (Layer layer in m_layers)
            {
                layer.Update(elapsedSec);
            }
        }
        #endregion
        #region gets/sets
        /// <summary>
        /// Matches by map-thing ID in every layer, so a tile is found whichever layer holds it.
        /// </summary>
        public static void activateById(int id, bool markExplored)
        {
            foreach (Layer layer in m_layers)
            {
                layer.activateById(id, markExplored);
            }
        }

        public static void activateMapThings(string groupName, bool markExplored)
        {
            // A null group name is ignored rather than passed on to the layers.
            if (groupName == null)
            {
                return;
            }

            foreach (Layer layer in m_layers)
            {
                layer.activateByGroup(groupName, markExplored);
            }
        }

        /// <summary>
        /// Each layer decides for itself whether its own name or the IDs select its tiles.
        /// </summary>
        public static void knockDown(List<string> groupNames, List<int> ids, bool ignoreLarge)
        {
            foreach (Layer layer in m_layers)
            {
                layer.knockDown(groupNames, ids, ignoreLarge);
            }
        }

        public static void knockDownOrdered(List<string> groupNames, List<int> ids, double angle, float interval)
        {
            foreach (Layer layer in m_layers)
            {
                layer.knockDownOrdered(groupNames, ids, angle, interval);
            }
        }

        /// <summary>
        /// Only layers whose name is listed get a transition. It starts from the current red
        /// channel scaled to 0..1 (128 gives about 0.502) and replaces any red transition still
        /// running; Layer.Update applies it.
        /// </summary>
        public static void adjustRed(List<string> groupNames, float fraction, float duration)
        {
            foreach (Layer layer in m_layers)
            {
                if (groupNames.Contains(layer.Data.Name))
                {
                    layer.RedTransition = new TransitionHelper(layer.Data.Color.R / 255f, fraction, duration);
                }
            }
        }
        public static void adjustGreen(List<string> groupNames, float fraction, float duration)
        {
            foreach (Layer layer in m_layers)
            {
                if (groupNames.Contains(layer.Data.Name))
                {
                    layer.GreenTransition = new TransitionHelper(layer.Data.Color.G / 255f, fraction, duration);
                }
            }
        }
        public static void adjustBlue(List<string> groupNames, float fraction, float duration)
        {
            foreach (Layer layer in m_layers)
            {
                if (groupNames.Contains(layer.Data.Name))
                {
                    layer.BlueTransition = new TransitionHelper(layer.Data.Color.B / 255f, fraction, duration);
                }
            }
        }
        /// <summary>
        /// Opacity starts from the alpha channel the same way; updateTransitions applies it before
        /// the red, green and blue channels.
        /// </summary>
        public static void adjustOpacity(List<string> groupNames, float fraction, float duration)
        {
            foreach (Layer layer in m_layers)
            {
                if (groupNames.Contains(layer.Data.Name))
                {
                    layer.OpacityTransition = new TransitionHelper(layer.Data.Color.A / 255f, fraction, duration);
                }
            }
        }

        /// <summary>
        /// Contrast and saturation start from the stored value unscaled, since they are not byte
        /// channels.
        /// </summary>
        public static void adjustContrast(List<string> groupNames, float fraction, float duration)
        {
            foreach (Layer layer in m_layers)
            {
                if (groupNames.Contains(layer.Data.Name))
                {
                    layer.ContrastTransition = new TransitionHelper(layer.Data.Contrast, fraction, duration);
                }
            }
        }

        public static void adjustSaturation(List<string> groupNames, float fraction, float duration)
        {
            foreach (Layer layer in m_layers)
            {
                if (groupNames.Contains(layer.Data.Name))
                {
                    layer.SaturationTransition = new TransitionHelper(layer.Data.Saturation, fraction, duration);
                }
            }
        }
        /// <summary>
        /// Moves a group as a block. It takes the mean location of the selected things, leaving out
        /// excludeID, and sends each thing to destination plus its offset from that mean, so their
        /// arrangement is kept. For example, things at (0,0) and (10,0) sent to (100,50) get centre
        /// (5,0) and end at (95,50) and (105,50).
        /// </summary>
        public static void moveTo(List<string> groupNames, List<int> ids, Vector2 destination, float speed, float duration, int excludeID)
        {
            Vector2 center = Vector2.Zero;
            // The set is disposed when the using block ends, so no reference to it should escape.
            using (PooledSet<Thing> things = PooledSet<Thing>.create())
            {
                World.getActiveMapThings(groupNames, ids, things);
                int count = 0;
                foreach (Thing thing in things)
                {
                    if (thing.getID() == excludeID)
                    {
                        continue;
                    }
                    center = Vector2.Add(center, thing.getLocation());
                    ++count;
                }
                // If every thing was excluded, count is 0 and the centre becomes NaN, but the
                // second loop then moves nothing.
                center = Vector2.Divide(center, (float)count);
                // A positive speed replaces the given duration with the time the centre needs to
                // reach the destination: 100 units at speed 50 gives 2, and every thing uses that
                // same duration.
                if (speed > 0)
                {
                    duration = Vector2.Distance(center, destination) / speed;
                }
                foreach (Thing thing in things)
                {
                    if (thing.getID() == excludeID)
                    {
                        continue;
                    }
                    Vector2 vOffset = Vector2.Subtract(thing.getLocation(), center);
                    Vector2 newDest = Vector2.Add(destination, vOffset);
                    thing.moveTo(newDest, duration);
                }
            }
        }
        /// <summary>
        /// Float division, so with NumTilesInBounds at 0 this yields NaN or infinity rather than
        /// throwing.
        /// </summary>
        public static float getTileFractionExplored()
        {
            return NumTilesExplored / (float)NumTilesInBounds;
        }

        /// <summary>
        /// Called once per explored tile; LastExploreTime records the world clock at that moment.
        /// </summary>
        public static void onTileExplored()
        {
            ++NumTilesExplored;
            LastExploreTime = World.getElapsedTime();
        }
        #endregion
        /// <summary>
        /// Owns one terrain layer's tiles, kept in draw order, plus a binary tree over their
        /// indices that is used to cull them against the camera.
        /// </summary>
        public class Layer
        {
            #region members and such
            /// <summary>
            /// Union of all tile draw areas, grown by 3 on each side; it is the root area of the
            /// tree and the quick camera test in preDraw.
            /// </summary>
            private Rectangle m_area = Rectangle.Empty;
            /// <summary>
            /// Sorted by DrawSort. The tree and m_drawTiles hold indices into this list, so they
            /// are valid only until its order or contents change.
            /// </summary>
            private List<TerrainTile> m_tiles;
            /// <summary>
            /// Tiles that get updateSelf each frame; dead ones leave this set in Update but stay in
            /// m_tiles.
            /// </summary>
            public HashSet<TerrainTile> UpdateSet;
            /// <summary>
            /// Reused buffer for dead tiles, because a HashSet cannot be changed while it is being
            /// enumerated.
            /// </summary>
            private List<TerrainTile> m_removeSet;
            /// <summary>
            /// Ascending indices of this frame's on-camera tiles, filled by preDraw and read by
            /// Draw.
            /// </summary>
            private List<int> m_drawTiles;
            private Node<int> m_root;
            /// <summary>
            /// Set by markChanged or removeTile; Update then recomputes the area and tree, but only
            /// while UseTree is true.
            /// </summary>
            private bool m_dirty;

            //transition helpers. OpacityTransition starts proportional to
            //a/255, which means we'll need to change the data's color data.
            public TerrainLayerData Data { get; private set; }
            /// <summary>
            /// When false, preDraw skips the layer-area test and checks every tile, and Update does
            /// not rebuild the tree.
            /// </summary>
            public bool UseTree { get; set; }
            /// <summary>
            /// Each transition is null when idle; updateTransitions applies its value each frame
            /// and nulls it once it is done.
            /// </summary>
            public TransitionHelper RedTransition { get; set; }
            public TransitionHelper GreenTransition { get; set; }
            public TransitionHelper BlueTransition { get; set; }
            public TransitionHelper OpacityTransition { get; set; }
            public TransitionHelper ContrastTransition { get; set; }
            public TransitionHelper SaturationTransition { get; set; }
            #endregion


            public Layer(TerrainLayerData data, Map map, bool loadInactive)
            {
                Data = data;
                m_tiles = new List<TerrainTile>();
                UpdateSet = new HashSet<TerrainTile>();
                foreach (MapThing mapThing in Data.m_tiles)
                {
                    // Fx map things become visual effects on the map (except in the editor) and
                    // never become tiles.
                    if (mapThing.UseAsFx)
                    {
                        if (!World.IN_EDITOR)
                        {
                            VisualFx fx = VisualFxFactory.createMapFx(mapThing, map);
                            map.addVisualFx(fx);
                        }
                    }
                    else if (loadInactive || (mapThing.m_active && !mapThing.m_requiresSolidGround))
                    {
                        // A tile is built when inactive loading is requested, or when the thing is
                        // active and doesn't need solid ground. Outside the editor it is also
                        // registered as an active map thing.
                        TerrainTile newTile = TerrainTile.CreateTerrainTile(mapThing, map, this);
                        m_tiles.Add(newTile);
                        if (!World.IN_EDITOR)
                        {
                            World.addActiveMapThing(newTile);
                        }
                    }
                }
                // Capacities match the tile count, so the per-frame lists rarely need to grow.
                m_removeSet = new List<TerrainTile>(m_tiles.Count);
                m_drawTiles = new List<int>(m_tiles.Count);

                // Order matters: makeTree sizes the tree from m_area, and sortTiles needs m_root
                // to fill the leaves after sorting.
                calcArea();
                makeTree();
                sortTiles();
                m_dirty = false;
                UseTree = true;
            }

            #region internal functions

            /// <summary>
            /// Fills the tree with tile indices. Internal nodes cut their rectangle in half,
            /// alternating a horizontal cut (vertical true) with a vertical one, and recurse; a
            /// height of 51 splits into 25 and 26. Each node's area then shrinks to what its tiles
            /// actually cover.
            /// </summary>
            private Rectangle setupArea(Node<int> node, Rectangle area, bool vertical)
            {
                node.area = area;
                if (node.contents == null)
                {
                    Rectangle a1;
                    Rectangle a2;
                    if (vertical)
                    {
                        a1 = area;
                        a1.Height /= 2;
                        a2 = area;
                        a2.Y = a1.Bottom;
                        a2.Height = area.Height - a1.Height;
                    }
                    else
                    {
                        a1 = area;
                        a1.Width /= 2;
                        a2 = area;
                        a2.X = a1.Right;
                        a2.Width = area.Width - a1.Width;
                    }
                    a1 = setupArea(node.left, a1, !vertical);
                    a2 = setupArea(node.right, a2, !vertical);
                    // An internal node's area shrinks to its children's combined bounds, so
                    // gatherTiles can reject it sooner.
                    node.area = Rectangle.Intersect(node.area, Rectangle.Union(a1, a2));
                }
                else
                {

                    // A leaf lists every tile whose draw area overlaps it, so a tile crossing a
                    // cut appears in more than one leaf; gatherTiles drops the repeats.
                    node.contents.Clear();
                    Rectangle union = new Rectangle();
                    // All tiles are scanned for each leaf, so a rebuild costs leaves times tiles.
                    for (int i = 0; i < m_tiles.Count; ++i)
                    {
                        Rectangle drawArea = m_tiles[i].getDrawArea();
                        if (drawArea.Intersects(node.area))
                        {
                            node.contents.Add(i);
                            Rectangle.Union(ref union, ref drawArea, out union);
                        }
                    }
                    node.area = Rectangle.Intersect(union, node.area);
                }
                return node.area;
            }

            /// <summary>
            /// Defers the rebuild to the next Update instead of doing it here.
            /// </summary>
            public void markChanged()
            {
                m_dirty = true;
            }

            /// <summary>
            /// Picks a depth from how many target areas (camera width times height over 8 times the
            /// default zoom) the layer covers. The integer ratio's natural log is divided by Log2E
            /// and truncated: a ratio of 1000 gives 6.908 / 1.4427 = 4.79, so depth 4 and 16
            /// leaves.
            /// </summary>
            private void makeTree()
            {
                int area = m_area.Width * m_area.Height;
                int targetArea = (int)(Camera.WIDTH * Camera.HEIGHT / (8 * Camera.DefaultZoom));
                int depth = (int)(Math.Log(area / targetArea) / MathHelper.Log2E);
                // Layers with fewer than 32 tiles get a single leaf, so preDraw tests each tile
                // directly. Depth is capped at 8, which means at most 256 leaves.
                if (m_tiles.Count < 32 || depth < 0)
                {
                    depth = 0;
                }
                else if (depth > 8)
                {
                    depth = 8;
                }
                m_root = makeTree(depth);
            }

            /// <summary>
            /// Builds a full tree of the given depth. Leaves are the only nodes with a contents
            /// list, and that is how the other methods tell them apart.
            /// </summary>
            private Node<int> makeTree(int depth)
            {
                Node<int> node = new Node<int>();
                if (depth == 0)
                {
                    node.right = null;
                    node.left = null;
                    node.contents = new List<int>();
                }
                else
                {
                    node.contents = null;
                    node.right = makeTree(depth - 1);
                    node.left = makeTree(depth - 1);
                }
                return node;
            }

            /// <summary>
            /// Disposes each tile and empties the tile list and UpdateSet; reset calls this before
            /// dropping the layer.
            /// </summary>
            public void onDelete()
            {
                foreach (TerrainTile tile in m_tiles)
                {
                    tile.Dispose();
                }
                m_tiles.Clear();
                UpdateSet.Clear();
            }
            private void calcArea()
            {
                m_area = Rectangle.Empty;
                foreach (TerrainTile tile in m_tiles)
                {
                    Rectangle rect = tile.getDrawArea();
                    Rectangle.Union(ref m_area, ref rect, out m_area);
                }
                m_area.Inflate(3, 3);
            }

            /// <summary>
            /// Indices after the removed tile shift down by one, so m_dirty forces a rebuild before
            /// the tree is used again.
            /// </summary>
            private void removeTile(TerrainTile tile)
            {
                m_dirty = true;
                tile.Dispose();
                m_tiles.Remove(tile);
                UpdateSet.Remove(tile);
            }

            /// <summary>
            /// Sorting comes first, then the leaves are rebuilt, because leaf contents are indices
            /// into the sorted list.
            /// </summary>
            private void sortTiles()
            {
                m_tiles.Sort(Terrain.DrawSort);
                setupArea(m_root, m_area, true);
            }

            #endregion


            /// <summary>
            /// Compares each tile's map-thing ID with the list; tiles not listed are left as they
            /// are.
            /// </summary>
            public void exploreTiles(List<int> tileIDs)
            {
                foreach (TerrainTile tile in m_tiles)
                {
                    MapThing mapThing = tile.getMapThing();
                    if (tileIDs.Contains(mapThing.getID()))
                    {
                        tile.markExplored();
                    }
                }
            }

            #region update/draw functions

            public void Update(float elapsedSec)
            {
                // The rebuild happens before tiles update, so this frame's preDraw sees a tree
                // that matches m_tiles.
                if (UseTree && m_dirty)
                {
                    calcArea();
                    sortTiles();
                    m_dirty = false;
                }

                //Location data will be updated directly as TerrainTiles update.
                //Such code is arrangement independent.
                updateTransitions();
                // Dead tiles are collected rather than removed here, since removing from a HashSet
                // inside its foreach throws.
                foreach (TerrainTile tile in UpdateSet)
                {
                    if (tile.LifeStatus == LifeStatus.DEAD)
                    {
                        m_removeSet.Add(tile);
                    }
                    else
                    {
                        tile.updateSelf(elapsedSec);
                    }
                }
                foreach (TerrainTile tile in m_removeSet)
                {
                    UpdateSet.Remove(tile);
                }
                m_removeSet.Clear();
            }


            //make sure camera intersects with this 
            public bool preDraw()
            {
                //assume tiles can't move
                if (!Data.Visible)
                {
                    return false;
                }
                // With the tree on, a camera that misses the inflated layer area skips the whole
                // layer without touching any tile.
                if (!Camera.intersects(m_area) && UseTree)
                {
                    return false;
                }

                m_drawTiles.Clear();

                // A single-leaf tree or a disabled tree falls back to testing every tile. Indices
                // go in ascending order, so they follow draw order.
                if (m_root.contents != null || !UseTree)
                {
                    for (int i = 0; i < m_tiles.Count; ++i)
                    {
                        if (m_tiles[i].isOnCamera())
                        {
                            m_drawTiles.Add(i);
                        }
                    }
                }
                else
                {
                    // Otherwise the camera rectangle walks the tree, and only tiles in overlapping
                    // leaves are tested.
                    Rectangle area = Camera.getArea();
                    gatherTiles(m_root, m_drawTiles, area);
                }
                // False tells Terrain.Draw to skip this layer and not open a shader pass for it.
                return (m_drawTiles.Count > 0);
            }

            /// <summary>
            /// Draws only the indices preDraw picked this frame. It relies on preDraw having run
            /// first and on m_tiles not changing in between.
            /// </summary>
            public void Draw(SpriteBatch spriteBatch)
            {
                using (PerfMarker marker = new PerfMarker(PerfTimerManager.DrawTiles))
                {
                    foreach (int index in m_drawTiles)
                    {
                        m_tiles[index].Draw(spriteBatch);
                    }
                }
            }
            /// <summary>
            /// Applies opacity first, then red, green and blue, each writing into Data.Color. A
            /// transition is dropped right after its final value has been applied once.
            /// </summary>
            private void updateTransitions()
            {
                bool colorChanged = false;

                //OPACITY
                if (OpacityTransition != null)
                {
                    Data.Color = Functions.setOpacity(Data.Color, OpacityTransition.getCurrentValue());
                    if (OpacityTransition.isDone())
                    {
                        OpacityTransition = null;
                    }
                    colorChanged = true;
                }
                if (RedTransition != null)
                {
                    Data.Color = Functions.setRed(Data.Color, RedTransition.getCurrentValue());
                    if (RedTransition.isDone())
                    {
                        RedTransition = null;
                    }
                    colorChanged = true;
                }
                if (GreenTransition != null)
                {
                    Data.Color = Functions.setGreen(Data.Color, GreenTransition.getCurrentValue());
                    if (GreenTransition.isDone())
                    {
                        GreenTransition = null;
                    }
                    colorChanged = true;
                }
                if (BlueTransition != null)
                {
                    Data.Color = Functions.setBlue(Data.Color, BlueTransition.getCurrentValue());
                    if (BlueTransition.isDone())
                    {
                        BlueTransition = null;
                    }
                    colorChanged = true;
                }
                // Any channel change makes every tile in the layer rerun setupColor, even if only
                // one channel moved.
                if (colorChanged)
                {
                    //cause tiles to update their colors
                    foreach (TerrainTile tile in m_tiles)
                    {
                        tile.setupColor();
                    }
                }

                //shader-related things
                if (ContrastTransition != null)
                {
                    // Contrast and saturation need no per-tile work; Terrain.Draw reads them from
                    // Data when it chooses shader passes.
                    Data.Contrast = ContrastTransition.getCurrentValue();
                    if (ContrastTransition.isDone())
                    {
                        ContrastTransition = null;
                    }
                }
                if (SaturationTransition != null)
                {
                    Data.Saturation = SaturationTransition.getCurrentValue();
                    if (SaturationTransition.isDone())
                    {
                        SaturationTransition = null;
                    }
                }
            }

            /// <summary>
            /// Collects on-camera tile indices into a sorted list with no repeats. Subtrees whose
            /// shrunk area misses the camera are skipped entirely.
            /// </summary>
            private void gatherTiles(Node<int> node, List<int> tiles, Rectangle area)
            {
                if (!node.area.Intersects(area))
                {
                    return;
                }
                if (node.contents != null)
                {
                    // When the camera covers the whole leaf, every tile in it is taken without
                    // calling isOnCamera.
                    bool fullyContains = area.Contains(node.area);
                    foreach (int i in node.contents)
                    {
                        if (fullyContains || m_tiles[i].isOnCamera())
                        {
                            // Insertion keeps the list sorted and free of repeats. With [2,5,9], 0
                            // goes to the front and 12 to the end, 5 is found and skipped, and 7
                            // gets BinarySearch result ~2 and lands at index 2. An index added to
                            // an empty list is then found by the search and not added twice.
                            if (tiles.Count == 0)
                            {
                                tiles.Add(i);
                            }
                            if (tiles[0] > i)
                            {
                                tiles.Insert(0, i);
                            }
                            else if (tiles[tiles.Count - 1] < i)
                            {
                                tiles.Add(i);
                            }
                            else
                            {
                                int index = tiles.BinarySearch(i);
                                if (index < 0)
                                {
                                    tiles.Insert(~index, i);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Visiting order doesn't matter, because each insert keeps the list sorted.
                    gatherTiles(node.left, tiles, area);
                    gatherTiles(node.right, tiles, area);
                }
            }
            #endregion

            #region events
            //LevelEvents
            public void activateById(int id, bool markExplored)
            {
                // Every tile with this ID is activated, and also marked explored when markExplored
                // is set.
                foreach (TerrainTile tile in m_tiles)
                {
                    if (tile.getMapThing().getID() == id)
                    {
                        tile.activate();
                        if (markExplored)
                        {
                            tile.markExplored();
                        }
                    }
                }
            }
            public void activateByGroup(string groupName, bool markExplored)
            {
                // Same as activateById, but a tile matches when its map thing carries the group
                // name.
                foreach (TerrainTile tile in m_tiles)
                {
                    if (tile.getMapThing().hasGroupName(groupName))
                    {
                        tile.activate();
                        if (markExplored)
                        {
                            tile.markExplored();
                        }
                    }
                }
            }

            /// <summary>
            /// If the layer's own name is in groupNames, all of its tiles are knocked down and ids
            /// is ignored; otherwise only tiles whose map-thing ID is listed are.
            /// </summary>
            public void knockDown(List<string> groupNames, List<int> ids, bool ignoreLarge)
            {
                if (groupNames.Contains(Data.Name))
                {
                    foreach (TerrainTile tile in m_tiles)
                    {
                        tile.knockDown(ignoreLarge);
                    }
                }
                else if (ids.Count > 0)
                {
                    foreach (TerrainTile tile in m_tiles)
                    {
                        int id = tile.getMapThing().getID();
                        if (ids.Contains(id))
                        {
                            tile.knockDown(ignoreLarge);
                        }
                    }
                }
            }
            /// <summary>
            /// Selects tiles the same way as knockDown, but makes them fall one after another in
            /// angle order.
            /// </summary>
            public void knockDownOrdered(List<string> groupNames, List<int> ids, double angle, float interval)
            {
                List<TerrainTile> affectedTiles = new List<TerrainTile>();

                if (groupNames.Contains(Data.Name))
                {
                    affectedTiles.AddList(m_tiles);
                }
                else if (ids.Count > 0)
                {
                    foreach (TerrainTile tile in m_tiles)
                    {
                        int id = tile.getMapThing().getID();
                        if (ids.Contains(id))
                        {
                            affectedTiles.Add(tile);
                        }
                    }
                }
                // AngleSortAngle is static and is read by the comparison, so it must be set right
                // before this sort.
                TerrainTile.AngleSortAngle = angle;
                affectedTiles.Sort(Terrain.AngleSort);

                // Delays grow by interval per tile: with interval 0.25 the first four tiles get
                // delays of 0, 0.25, 0.5 and 0.75.
                float delay = 0;
                foreach (TerrainTile tile in affectedTiles)
                {
                    tile.delayedKnockDown(delay);
                    delay += interval;
                }
            }
            #endregion

            /// <summary>
            /// Tree node: leaves have contents and null children, and internal nodes have children
            /// and null contents.
            /// </summary>
            private class Node<T>
            {
                public Rectangle area;
                public Node<T> left;
                public Node<T> right;
                public List<T> contents;
            }
        }
    }
}
