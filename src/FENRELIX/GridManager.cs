/*
 * Holds a row-major array of cells covering the loaded map's area; onMapLoad sizes it and reset
 * empties it. Each register method files a thing in every cell its area touches and lets the thing
 * record those cells. The query methods walk the cells under a rectangle and merge what they hold,
 * dropping duplicates. detectCollisions builds on these queries: it filters obstacles and units
 * using pooled CollisionParameters, tests each one with the chosen CheckType, fills a pooled
 * CollisionResult, then looks for a walkable supporting tile. initPools and onMapLoad must run
 * first. Several queries share the static s_seen set, and two of them return static lists.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    // The world split into square cells. Each cell lists the things that overlap it, so that
    // queries and collision tests only look at the things near an area.
    public static class GridManager
    {
        /// <summary>
        /// The edge length of a cell in world units. For example, with origin 0, x = 600 falls in
        /// column 600 / 256 floored, which is 2.
        /// </summary>
        public const int SQUARE_SIZE = 256;

        /// <summary>
        /// BOUNDING compares rectangles only. It is also used whenever the query has no polygon,
        /// whatever type was asked for.
        /// </summary>
        public enum CheckType
        {
            BOUNDING,
            POLYGON,
            POINT_IN_POLY,
            CIRCLE_POLY,
        }

        /// <summary>
        /// A pooled query for detectCollisions. Take it from create and Dispose it after use, since
        /// Dispose returns it to the pool.
        /// </summary>
        public class CollisionParameters : IDisposable
        {
            private static Pool<CollisionParameters> s_pool = new Pool<CollisionParameters>(p => new CollisionParameters());

            private CollisionParameters()
            {
                Ignores = new HashSet<Thing>();
            }

            public static void initPool()
            {
                s_pool.Init();
            }

            /// <summary>
            /// Resets every field, so nothing carries over from an earlier user of the same pooled
            /// object. By default all three kinds are checked by bounding box, with no Z limits.
            /// </summary>
            public static CollisionParameters create()
            {
                CollisionParameters parameters = s_pool.Fetch();
                parameters.BoundBox = Rectangle.Empty;
                parameters.Polygon = null;
                parameters.Motion = Vector2.Zero;
                parameters.CheckObstacles = true;
                parameters.CheckUnits = true;
                parameters.CheckTerrain = true;
                parameters.ObstacleCheck = CheckType.BOUNDING;
                parameters.UnitCheck = CheckType.BOUNDING;
                parameters.TerrainCheck = CheckType.BOUNDING;
                parameters.FirstCollisionOnly = false;
                parameters.FriendTest = null;
                parameters.IgnoreFriendly = false;
                parameters.IgnoreUnfriendly = false;
                parameters.IgnoreNoCollideUnits = false;
                parameters.RequireCollidesWithUnits = false;
                parameters.RequireStopsUnits = false;
                parameters.RequireStopsProjectiles = false;
                parameters.LastSupportingTile = null;
                // The full float range lets every Z location pass the height filter.
                parameters.MinimumZ = float.MinValue;
                parameters.MaximumZ = float.MaxValue;
                parameters.Ignores.Clear();
                return parameters;
            }

            public Rectangle BoundBox { get; set; }
            public Polygon Polygon { get; set; }
            public Vector2 Motion { get; set; }
            public bool CheckObstacles { get; set; }
            public bool CheckUnits { get; set; }
            public bool CheckTerrain { get; set; }
            public CheckType ObstacleCheck { get; set; }
            public CheckType UnitCheck { get; set; }
            public CheckType TerrainCheck { get; set; }
            public bool FirstCollisionOnly { get; set; }
            /// <summary>
            /// When FriendTest is null, IgnoreFriendly and IgnoreUnfriendly have no effect, because
            /// the team test only runs when it is set.
            /// </summary>
            public Unit FriendTest { get; set; }
            public bool IgnoreFriendly { get; set; }
            public bool IgnoreUnfriendly { get; set; }
            public bool IgnoreNoCollideUnits { get; set; }
            public bool RequireCollidesWithUnits { get; set; }
            public bool RequireStopsUnits { get; set; }
            public bool RequireStopsProjectiles { get; set; }
            /// <summary>
            /// findSupportingTile tries this tile before searching the grid.
            /// </summary>
            public TerrainTile LastSupportingTile { get; set; }
            public float MinimumZ { get; set; }
            public float MaximumZ { get; set; }
            public HashSet<Thing> Ignores { get; private set; }

            /// <summary>
            /// Drops the thing references, so a pooled object does not keep them alive, and then
            /// returns itself to the pool. Do not use it after this call.
            /// </summary>
            public void Dispose()
            {
                Polygon = null;
                FriendTest = null;
                LastSupportingTile = null;
                Ignores.Clear();
                s_pool.Release(this);
            }
        }

        /// <summary>
        /// Filled by detectCollisions. The caller disposes it, which returns it to the pool.
        /// </summary>
        public class CollisionResult : IDisposable
        {
            private static Pool<CollisionResult> s_pool = new Pool<CollisionResult>(p => new CollisionResult());

            private CollisionResult()
            {
                UnitCollisions = new List<Unit>();
                ObstacleCollisions = new List<Obstacle>();
            }

            public static void initPool()
            {
                s_pool.Init();
            }

            public static CollisionResult create()
            {
                CollisionResult result = s_pool.Fetch();
                result.UnitCollisions.Clear();
                result.ObstacleCollisions.Clear();
                result.MinimumTranslationVector = Vector2.Zero;
                result.OnSolidGround = false;
                result.SupportingTile = null;
                return result;
            }

            public List<Unit> UnitCollisions { get; private set; }
            public List<Obstacle> ObstacleCollisions { get; private set; }
            /// <summary>
            /// The sum of the translation vectors of the colliding obstacles that stop units. Units
            /// never add to it.
            /// </summary>
            public Vector2 MinimumTranslationVector { get; set; }
            public bool OnSolidGround { get; set; }
            public TerrainTile SupportingTile { get; set; }

            public Unit FirstUnit()
            {
                return UnitCollisions.Count > 0 ? UnitCollisions[0] : null;
            }

            public Obstacle FirstObstacle()
            {
                return ObstacleCollisions.Count > 0 ? ObstacleCollisions[0] : null;
            }

            /// <summary>
            /// Prefers the first unit over the first obstacle, and returns null when the result
            /// holds neither.
            /// </summary>
            public LivingThing FirstLivingThing()
            {
                if (UnitCollisions.Count > 0)
                {
                    return UnitCollisions[0];
                }
                return FirstObstacle();
            }

            public void Dispose()
            {
                UnitCollisions.Clear();
                ObstacleCollisions.Clear();
                SupportingTile = null;
                s_pool.Release(this);
            }
        }

        /// <summary>
        /// Cell (x, y) sits at index y * s_columns + x. The array stays null until the first
        /// onMapLoad, and the methods check for that.
        /// </summary>
        private static GridSquare[] s_squares = null;
        private static int s_columns = 0;
        private static int s_rows = 0;
        private static Point s_origin = Point.Zero;
        /// <summary>
        /// Tiles kept outside the cells. getTerrainTiles and getClosestWalkableTerrainTile scan
        /// them one by one.
        /// </summary>
        private static List<TerrainTile> s_untrackedTiles = new List<TerrainTile>();
        /// <summary>
        /// A scratch set that each list query clears before removing duplicates, so one such query
        /// must not run while another is iterating.
        /// </summary>
        private static HashSet<Thing> s_seen = new HashSet<Thing>();
        /// <summary>
        /// These two lists are returned directly by getLoots and getDamageFields.
        /// </summary>
        private static List<Loot> s_loots = new List<Loot>();
        private static List<DamageField> s_damageFields = new List<DamageField>();

        public static void initPools()
        {
            CollisionParameters.initPool();
            CollisionResult.initPool();
        }

        public static void onMapLoad(Map map)
        {
            Rectangle area = map.getArea();
            s_origin = area.Location;
            // Ceiling division: a width of 1000 gives (1000 + 255) / 256 = 4 columns. Max(1, ...)
            // keeps at least one cell for an empty area.
            int columns = Math.Max(1, (area.Width + SQUARE_SIZE - 1) / SQUARE_SIZE);
            int rows = Math.Max(1, (area.Height + SQUARE_SIZE - 1) / SQUARE_SIZE);
            // The array is reallocated only when the cell counts change; otherwise the existing
            // cells are reused and cleared below.
            if (s_squares == null || columns != s_columns || rows != s_rows)
            {
                s_columns = columns;
                s_rows = rows;
                s_squares = new GridSquare[columns * rows];
                for (int i = 0; i < s_squares.Length; i++)
                {
                    s_squares[i] = new GridSquare();
                }
            }
            // Runs in both cases, so no thing from the previous map stays filed.
            reset();
        }

        public static void reset()
        {
            if (s_squares != null)
            {
                foreach (GridSquare square in s_squares)
                {
                    square.clear();
                }
            }
            s_untrackedTiles.Clear();
        }

        // Things outside the grid go to the nearest edge cells, so every thing is always somewhere in the grid.
        private static int column(float x)
        {
            // Clamping files any position outside the map in an edge cell. For example, x = origin
            // - 1 floors to column -1, which clamps to 0.
            return MathHelper.Clamp((int)Math.Floor((x - s_origin.X) / SQUARE_SIZE), 0, s_columns - 1);
        }

        private static int row(float y)
        {
            return MathHelper.Clamp((int)Math.Floor((y - s_origin.Y) / SQUARE_SIZE), 0, s_rows - 1);
        }

        public static Point getStartLocation(Rectangle area)
        {
            // Returns Point.Zero when there is no grid. The query loops still do nothing then,
            // because each one checks s_squares.
            if (s_squares == null)
            {
                return Point.Zero;
            }
            // XNA's Right and Bottom are X + Width and Y + Height, one past the last pixel. So a
            // rectangle at 0 with width 256 ends in column 1 and is filed in two columns.
            return new Point(column(area.Left), row(area.Top));
        }

        public static Point getEndLocation(Rectangle area)
        {
            if (s_squares == null)
            {
                return Point.Zero;
            }
            return new Point(column(area.Right), row(area.Bottom));
        }

        public static GridSquare getGridSquare(Point gridLocation)
        {
            // Coordinates outside the grid give null here, whereas the Vector2 overload clamps to
            // an edge cell.
            if (s_squares == null || gridLocation.X < 0 || gridLocation.Y < 0 || gridLocation.X >= s_columns || gridLocation.Y >= s_rows)
            {
                return null;
            }
            return s_squares[gridLocation.Y * s_columns + gridLocation.X];
        }

        public static GridSquare getGridSquare(Vector2 location)
        {
            if (s_squares == null)
            {
                return null;
            }
            return s_squares[row(location.Y) * s_columns + column(location.X)];
        }

        // The area a thing is filed under: its area together with the bounds of its collision polygon.
        private static Rectangle getGridArea(Thing thing)
        {
            // The union with the polygon's box ensures a polygon sticking out of the thing's area
            // is still filed in every cell it reaches.
            Rectangle area = thing.getArea();
            Area geometry = thing.getGeometry();
            if (geometry.getPolygon() != null && geometry.getPolygon().Points.Count > 0)
            {
                area = Rectangle.Union(area, geometry.getPolygonBoundBox());
            }
            return area;
        }

        public static void registerUnit(Unit unit, Point start, Point end)
        {
            // The cell range comes from the caller and is not clamped, so start and end must
            // already lie inside the grid.
            if (s_squares == null)
            {
                return;
            }
            for (int y = start.Y; y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    // Filing goes both ways: the cell lists the unit, and the unit records the
                    // cell coordinates.
                    s_squares[y * s_columns + x].addUnit(unit);
                    unit.addGridSquare(new Point(x, y));
                }
            }
        }

        public static void registerObstacle(Obstacle obstacle)
        {
            // In the register methods below, the null check sits in the loop condition, so nothing
            // is filed while there is no grid.
            Rectangle area = getGridArea(obstacle);
            Point start = getStartLocation(area), end = getEndLocation(area);
            for (int y = start.Y; s_squares != null && y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    s_squares[y * s_columns + x].addObstacle(obstacle);
                    obstacle.addGridSquare(new Point(x, y));
                }
            }
        }

        public static void registerTerrainTile(TerrainTile tile)
        {
            Rectangle area = getGridArea(tile);
            Point start = getStartLocation(area), end = getEndLocation(area);
            for (int y = start.Y; s_squares != null && y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    s_squares[y * s_columns + x].addTerrainTile(tile);
                    tile.addGridSquare(new Point(x, y));
                }
            }
        }

        public static void registerLoot(Loot loot)
        {
            Rectangle area = getGridArea(loot);
            Point start = getStartLocation(area), end = getEndLocation(area);
            for (int y = start.Y; s_squares != null && y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    s_squares[y * s_columns + x].addLoot(loot);
                    loot.addGridSquare(new Point(x, y));
                }
            }
        }

        public static void registerDamageField(DamageField damageField)
        {
            Rectangle area = getGridArea(damageField);
            Point start = getStartLocation(area), end = getEndLocation(area);
            for (int y = start.Y; s_squares != null && y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    s_squares[y * s_columns + x].addDamageField(damageField);
                    damageField.addGridSquare(new Point(x, y));
                }
            }
        }

        public static void registerMapArea(MapArea mapArea)
        {
            Rectangle area = getGridArea(mapArea);
            Point start = getStartLocation(area), end = getEndLocation(area);
            for (int y = start.Y; s_squares != null && y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    s_squares[y * s_columns + x].addMapArea(mapArea);
                    mapArea.addGridSquare(new Point(x, y));
                }
            }
        }

        public static void registerVisualFx(AbstractVisualFx fx, float gridAreaInflation)
        {
            Rectangle area = getGridArea(fx);
            if (gridAreaInflation != 1f)
            {
                // The inflation is a scale factor. For example, 1.5 on a 100-wide area grows each
                // side by 25, giving 150.
                area.Inflate((int)(area.Width * (gridAreaInflation - 1f) / 2f), (int)(area.Height * (gridAreaInflation - 1f) / 2f));
            }
            Point start = getStartLocation(area), end = getEndLocation(area);
            for (int y = start.Y; s_squares != null && y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    s_squares[y * s_columns + x].addVisualFx(fx);
                    fx.addGridSquare(new Point(x, y));
                }
            }
        }

        // An inactive map thing is filed in every cell within its activation range, so that the
        // player's cell alone tells which ones may wake up.
        public static void registerInactiveMapThing(MapThing mapThing)
        {
            // The square's size is twice the activation range. Unlike the other things, the map
            // thing records the GridSquare object rather than its coordinates.
            Rectangle area = Functions.getSquare(mapThing.getLocationVector2(), (int)(mapThing.ActivationRange * 2f));
            Point start = getStartLocation(area), end = getEndLocation(area);
            for (int y = start.Y; s_squares != null && y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    GridSquare square = s_squares[y * s_columns + x];
                    square.addInactiveMapThing(mapThing);
                    mapThing.addGridSquare(square);
                }
            }
        }

        public static void addUntrackedTerrainTile(TerrainTile tile)
        {
            // A linear Contains check keeps each tile in the list once.
            if (!s_untrackedTiles.Contains(tile))
            {
                s_untrackedTiles.Add(tile);
            }
        }

        public static void removeUntrackedTerrainTile(TerrainTile tile)
        {
            s_untrackedTiles.Remove(tile);
        }

        public static PooledSet<Unit> getUnits(Rectangle area)
        {
            // A set merges things that span several cells. The caller must dispose it, as
            // gatherObstaclesToDraw does with using.
            PooledSet<Unit> units = PooledSet<Unit>.create();
            Point start = getStartLocation(area), end = getEndLocation(area);
            for (int y = start.Y; s_squares != null && y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    units.UnionWith(s_squares[y * s_columns + x].getUnits());
                }
            }
            return units;
        }

        public static PooledSet<Obstacle> getObstacles(Rectangle area)
        {
            PooledSet<Obstacle> obstacles = PooledSet<Obstacle>.create();
            Point start = getStartLocation(area), end = getEndLocation(area);
            for (int y = start.Y; s_squares != null && y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    // Reads the cell's m_obstacles field directly rather than through a getter.
                    obstacles.UnionWith(s_squares[y * s_columns + x].m_obstacles);
                }
            }
            return obstacles;
        }

        public static PooledSet<AbstractVisualFx> getVisualFx(Rectangle area)
        {
            PooledSet<AbstractVisualFx> visualFx = PooledSet<AbstractVisualFx>.create();
            Point start = getStartLocation(area), end = getEndLocation(area);
            for (int y = start.Y; s_squares != null && y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    visualFx.UnionWith(s_squares[y * s_columns + x].getVisualFx());
                }
            }
            return visualFx;
        }

        public static PooledList<MapArea> getMapAreas(Rectangle area)
        {
            // The list keeps the order of first appearance, and s_seen drops repeats.
            PooledList<MapArea> mapAreas = PooledList<MapArea>.create();
            s_seen.Clear();
            Point start = getStartLocation(area), end = getEndLocation(area);
            for (int y = start.Y; s_squares != null && y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    foreach (MapArea mapArea in s_squares[y * s_columns + x].getMapAreas())
                    {
                        if (s_seen.Add(mapArea))
                        {
                            mapAreas.Add(mapArea);
                        }
                    }
                }
            }
            return mapAreas;
        }

        // Every terrain tile filed near the area, and the untracked (moving) tiles that touch it.
        public static PooledList<TerrainTile> getTerrainTiles(Rectangle area)
        {
            PooledList<TerrainTile> tiles = PooledList<TerrainTile>.create();
            s_seen.Clear();
            Point start = getStartLocation(area), end = getEndLocation(area);
            for (int y = start.Y; s_squares != null && y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    foreach (TerrainTile tile in s_squares[y * s_columns + x].getTerrainTiles())
                    {
                        if (s_seen.Add(tile))
                        {
                            tiles.Add(tile);
                        }
                    }
                }
            }
            // Untracked tiles are matched by a direct intersection with the area rather than by
            // cell. s_seen also keeps out one that is already filed in a cell.
            foreach (TerrainTile tile in s_untrackedTiles)
            {
                if (area.Intersects(getGridArea(tile)) && s_seen.Add(tile))
                {
                    tiles.Add(tile);
                }
            }
            return tiles;
        }

        public static PooledList<TerrainTile> getUnexploredTerrainTiles(Rectangle area)
        {
            // Only filed cells are searched; untracked tiles never appear in this result.
            PooledList<TerrainTile> tiles = PooledList<TerrainTile>.create();
            s_seen.Clear();
            Point start = getStartLocation(area), end = getEndLocation(area);
            for (int y = start.Y; s_squares != null && y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    foreach (TerrainTile tile in s_squares[y * s_columns + x].getUnexploredTerrainTiles())
                    {
                        if (s_seen.Add(tile))
                        {
                            tiles.Add(tile);
                        }
                    }
                }
            }
            return tiles;
        }

        // The list is reused by the next call.
        public static List<Loot> getLoots(Rectangle area)
        {
            // A loot that spans several cells appears once, thanks to s_seen.
            s_loots.Clear();
            s_seen.Clear();
            Point start = getStartLocation(area), end = getEndLocation(area);
            for (int y = start.Y; s_squares != null && y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    foreach (Loot loot in s_squares[y * s_columns + x].getLoots())
                    {
                        if (s_seen.Add(loot))
                        {
                            s_loots.Add(loot);
                        }
                    }
                }
            }
            return s_loots;
        }

        // The list is reused by the next call.
        public static List<DamageField> getDamageFields(Rectangle area)
        {
            s_damageFields.Clear();
            s_seen.Clear();
            Point start = getStartLocation(area), end = getEndLocation(area);
            for (int y = start.Y; s_squares != null && y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    foreach (DamageField damageField in s_squares[y * s_columns + x].getDamageFields())
                    {
                        if (s_seen.Add(damageField))
                        {
                            s_damageFields.Add(damageField);
                        }
                    }
                }
            }
            return s_damageFields;
        }

        public static void gatherObstaclesToDraw(List<Thing>[] drawLists, Rectangle area)
        {
            // Each on-camera obstacle goes into the draw list indexed by its DrawLayer value. The
            // set is disposed once the loop ends.
            using (PooledSet<Obstacle> obstacles = getObstacles(area))
            {
                foreach (Obstacle obstacle in obstacles)
                {
                    if (obstacle.isOnCamera())
                    {
                        drawLists[(int)obstacle.DrawLayer].Add(obstacle);
                    }
                }
            }
        }

        // Searches ring after ring of cells around the location, at most maxAttempts rings.
        public static TerrainTile getClosestWalkableTerrainTile(Vector2 location, int maxAttempts)
        {
            TerrainTile closest = null;
            float closestDistSqrd = float.MaxValue;
            // Untracked tiles compete first, whatever their distance, so one of them may win even
            // when a filed tile lies nearer in a ring that is never searched.
            foreach (TerrainTile tile in s_untrackedTiles)
            {
                float distSqrd = Vector2.DistanceSquared(location, tile.getLocation());
                if (tile.Walkable && distSqrd < closestDistSqrd)
                {
                    closest = tile;
                    closestDistSqrd = distSqrd;
                }
            }
            if (s_squares == null)
            {
                return closest;
            }

            int cx = column(location.X), cy = row(location.Y);
            // The number of rings needed to reach the farthest grid edge. For example, with 10
            // columns and cx = 2, that is max(2, 7) = 7.
            int maxRing = Math.Max(Math.Max(cx, s_columns - 1 - cx), Math.Max(cy, s_rows - 1 - cy));
            for (int ring = 0; ring < maxAttempts && ring <= maxRing; ring++)
            {
                for (int y = cy - ring; y <= cy + ring; y++)
                {
                    for (int x = cx - ring; x <= cx + ring; x++)
                    {
                        // Only the border of each square is visited, because its inner cells were
                        // covered by earlier rings. Ring 0 is just the centre cell.
                        bool onRing = Math.Abs(x - cx) == ring || Math.Abs(y - cy) == ring;
                        if (!onRing || x < 0 || y < 0 || x >= s_columns || y >= s_rows)
                        {
                            continue;
                        }
                        foreach (TerrainTile tile in s_squares[y * s_columns + x].getTerrainTiles())
                        {
                            float distSqrd = Vector2.DistanceSquared(location, tile.getLocation());
                            if (tile.Walkable && distSqrd < closestDistSqrd)
                            {
                                closest = tile;
                                closestDistSqrd = distSqrd;
                            }
                        }
                    }
                }
                // A tile found in a farther ring lies at least ring * SQUARE_SIZE away.
                if (closest != null && closestDistSqrd <= (float)ring * SQUARE_SIZE * ring * SQUARE_SIZE)
                {
                    break;
                }
            }
            return closest;
        }

        /// <summary>
        /// Obstacles are checked first, then units unless a first-only hit was already found, then
        /// terrain. The caller disposes the result.
        /// </summary>
        public static CollisionResult detectCollisions(CollisionParameters parameters)
        {
            CollisionResult result = CollisionResult.create();
            Vector2 translation = Vector2.Zero;
            bool found = false;

            if (parameters.CheckObstacles)
            {
                using (PooledSet<Obstacle> obstacles = getObstacles(parameters.BoundBox))
                {
                    foreach (Obstacle obstacle in obstacles)
                    {
                        // An obstacle occupies heights from its Z up to Z + Tallness, and it is
                        // skipped when that span lies wholly above MaximumZ or below MinimumZ.
                        // Units are tested only against MaximumZ.
                        if (parameters.Ignores.Contains(obstacle)
                            || (parameters.RequireStopsUnits && !obstacle.stopsUnits())
                            || (parameters.RequireStopsProjectiles && !obstacle.stopsProjectiles())
                            || (parameters.RequireCollidesWithUnits && !obstacle.collidesWithUnits())
                            || obstacle.getZLocation() > parameters.MaximumZ
                            || obstacle.getZLocation() + obstacle.Data.Tallness < parameters.MinimumZ)
                        {
                            continue;
                        }
                        Vector2 mtv;
                        if (collides(parameters, parameters.ObstacleCheck, obstacle, out mtv))
                        {
                            result.ObstacleCollisions.Add(obstacle);
                            // Obstacles that do not stop units are still listed, but they do not
                            // push the shape.
                            if (obstacle.stopsUnits())
                            {
                                translation += mtv;
                            }
                            if (parameters.FirstCollisionOnly)
                            {
                                // Only an obstacle hit sets found, which skips the unit pass
                                // entirely.
                                found = true;
                                break;
                            }
                        }
                    }
                }
            }

            if (parameters.CheckUnits && !found)
            {
                using (PooledSet<Unit> units = getUnits(parameters.BoundBox))
                {
                    foreach (Unit unit in units)
                    {
                        if (parameters.Ignores.Contains(unit)
                            || (parameters.IgnoreNoCollideUnits && !unit.getData().CollideWithUnits)
                            || unit.getZLocation() > parameters.MaximumZ)
                        {
                            continue;
                        }
                        if (parameters.FriendTest != null)
                        {
                            bool friendly = parameters.FriendTest.hasSameTeam(unit);
                            if ((friendly && parameters.IgnoreFriendly) || (!friendly && parameters.IgnoreUnfriendly))
                            {
                                continue;
                            }
                        }
                        Vector2 mtv;
                        if (collides(parameters, parameters.UnitCheck, unit, out mtv))
                        {
                            result.UnitCollisions.Add(unit);
                            if (parameters.FirstCollisionOnly)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            result.MinimumTranslationVector = translation;

            if (parameters.CheckTerrain)
            {
                result.SupportingTile = findSupportingTile(parameters);
                // OnSolidGround simply mirrors whether a supporting tile was found.
                result.OnSolidGround = result.SupportingTile != null;
            }
            return result;
        }

        /// <summary>
        /// An empty polygon on the thing counts as none, and its area rectangle is used instead. A
        /// query without a polygon always falls back to BOUNDING.
        /// </summary>
        private static bool collides(CollisionParameters parameters, CheckType checkType, Thing thing, out Vector2 translation)
        {
            translation = Vector2.Zero;
            Polygon polygon = thing.getGeometry().getPolygon();
            if (polygon != null && polygon.Points.Count == 0)
            {
                polygon = null;
            }
            if (parameters.Polygon == null || parameters.Polygon.Points.Count == 0)
            {
                checkType = CheckType.BOUNDING;
            }

            switch (checkType)
            {
                case CheckType.POINT_IN_POLY:
                {
                    // Tests the query polygon's centre after moving it by Motion.
                    Vector2 point = parameters.Polygon.Center + parameters.Motion;
                    if (polygon == null)
                    {
                        return thing.getArea().Contains((int)point.X, (int)point.Y);
                    }
                    return PolygonHelpers.PointInPolygon(polygon, point);
                }
                case CheckType.CIRCLE_POLY:
                {
                    Circle circle = new Circle(parameters.Polygon.Center, parameters.Polygon.Points);
                    if (polygon == null)
                    {
                        using (Polygon area = Functions.getPolygon(thing.getArea()))
                        {
                            return PolygonHelpers.PolygonCollision(area, circle, parameters.Motion).WillIntersect;
                        }
                    }
                    return PolygonHelpers.PolygonCollision(polygon, circle, parameters.Motion).WillIntersect;
                }
                case CheckType.POLYGON:
                {
                    // Only this case reports a translation vector, and only when the shapes will
                    // intersect after Motion.
                    PolygonHelpers.PolygonCollisionResult collision = polygon == null
                        ? PolygonHelpers.PolygonCollision(parameters.Polygon, thing.getArea(), parameters.Motion)
                        : PolygonHelpers.PolygonCollision(parameters.Polygon, polygon, parameters.Motion);
                    if (collision.WillIntersect)
                    {
                        translation = collision.MinimumTranslationVector;
                        return true;
                    }
                    return false;
                }
                default:
                    // The bounding test ignores Motion.
                    return parameters.BoundBox.Intersects(thing.getArea());
            }
        }

        // The walkable tile under the tested shape (moved by Motion), trying the last supporting tile first.
        private static TerrainTile findSupportingTile(CollisionParameters parameters)
        {
            Polygon moved = null;
            if (parameters.Polygon != null && parameters.Polygon.Points.Count > 0)
            {
                // The clone lets Offset move the copy, not the caller's polygon. The finally block
                // disposes it even on an early return.
                moved = parameters.Polygon.clone();
                moved.Offset(parameters.Motion);
            }
            try
            {
                // The previous tile is tried first, which avoids the grid query when the shape
                // still rests on it.
                if (parameters.LastSupportingTile != null && supports(parameters, moved, parameters.LastSupportingTile))
                {
                    return parameters.LastSupportingTile;
                }
                using (PooledList<TerrainTile> tiles = getTerrainTiles(parameters.BoundBox))
                {
                    // Returns the first walkable match in list order: filed cells row by row, then
                    // untracked tiles.
                    foreach (TerrainTile tile in tiles)
                    {
                        if (supports(parameters, moved, tile))
                        {
                            return tile;
                        }
                    }
                }
                return null;
            }
            finally
            {
                if (moved != null)
                {
                    moved.Dispose();
                }
            }
        }

        private static bool supports(CollisionParameters parameters, Polygon moved, TerrainTile tile)
        {
            // An unwalkable tile never supports.
            if (!tile.Walkable)
            {
                return false;
            }
            Polygon tilePolygon = tile.getGeometry().getPolygon();
            if (tilePolygon == null || tilePolygon.Points.Count == 0)
            {
                // A tile without a polygon is matched by rectangle overlap alone.
                return parameters.BoundBox.Intersects(tile.getArea());
            }
            // Without a moved polygon, every test falls back to the bounding box against the
            // tile's polygon.
            CheckType checkType = moved == null ? CheckType.BOUNDING : parameters.TerrainCheck;
            switch (checkType)
            {
                case CheckType.POINT_IN_POLY:
                    return PolygonHelpers.PointInPolygon(tilePolygon, moved.Center);
                case CheckType.CIRCLE_POLY:
                    return PolygonHelpers.PolygonCollision(tilePolygon, new Circle(moved.Center, moved.Points)).Intersect;
                case CheckType.POLYGON:
                    return PolygonHelpers.PolygonCollision(moved, tilePolygon, Vector2.Zero).Intersect;
                default:
                    // This branch uses BoundBox without Motion, unlike the polygon tests above.
                    return PolygonHelpers.PolygonCollision(tilePolygon, parameters.BoundBox, Vector2.Zero).Intersect;
            }
        }

        public static void DebugDraw(SpriteBatch spriteBatch)
        {
            if (s_squares == null)
            {
                return;
            }
            Rectangle cameraArea = Camera.getArea();
            Point start = getStartLocation(cameraArea), end = getEndLocation(cameraArea);
            for (int y = start.Y; y <= end.Y; y++)
            {
                for (int x = start.X; x <= end.X; x++)
                {
                    // Only each visible cell's top and left one-pixel edges are drawn; its
                    // neighbours supply the rest. A cell is red when it holds units and yellow
                    // otherwise.
                    GridSquare square = s_squares[y * s_columns + x];
                    Rectangle area = Functions.worldToScreenArea(new Rectangle(s_origin.X + x * SQUARE_SIZE, s_origin.Y + y * SQUARE_SIZE, SQUARE_SIZE, SQUARE_SIZE));
                    Color color = square.getUnits().Count > 0 ? Color.Red : Color.Yellow;
                    DrawManager.drawRectangle(spriteBatch, new Rectangle(area.X, area.Y, area.Width, 1), color);
                    DrawManager.drawRectangle(spriteBatch, new Rectangle(area.X, area.Y, 1, area.Height), color);
                }
            }
        }
    }
}
