/*
 * Represents one terrain tile of a map layer. A tile stays hidden and idle until it is explored,
 * then phases in over a random time and only becomes walkable when that ends. It can later be
 * moved, delayed-fallen, destabilised or knocked down. Any change that needs per-frame work sets
 * TileState and adds the tile to its Layer's UpdateSet, and updateSelf then dispatches on that
 * state. Position changes flow through setLocation, which keeps the geometry, integer rectangles,
 * height score and GridManager records in step. Falling tiles check units, obstacles, loot and
 * damage fields above them for bottomless pits before destroy marks the tile dead.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.Things
{
    public abstract class TerrainTile : Thing
    {
        /// <summary>
        /// Each state has its own bit, but updateSelf, getLastGroundShift and moveTo compare the
        /// whole value, so only a single-state value is acted on. Clearing a bit with &amp;= ~
        /// therefore usually leaves NOUPDATE.
        /// </summary>
        [Flags]
        public enum State
        {
            NOUPDATE = 0,
            PHASINGIN = 1,
            MOVING = 2,
            DELAYED_FALLING = 4,
            FALLING = 8,
            DESTABLIZED = 16,
        }

        public enum TerrainTileType
        {
            FLOATIN = 0,
            HUE = 1,
        }

        /// <summary>
        /// Picks the concrete tile from the map's terrain type. HUE maps only get a hue tile when
        /// the map thing asks for the unexplored hue. Every other case, including unknown types,
        /// falls back to a float-in tile.
        /// </summary>
        public static TerrainTile CreateTerrainTile(MapThing mapThing, Map map, Terrain.Layer layer)
        {
            switch(map.Data.TerrainType)
            {
                case TerrainTileType.FLOATIN:
                    return new FloatInTerrainTile(mapThing, map, FloatInTerrainTile.FLOAT_ANIM_NAME, layer);
                case Things.TerrainTile.TerrainTileType.HUE:
                    if (mapThing.UseUnexploredHue) {
                        return new HueTerrainTile(mapThing, map, map.Data.UnexploredColor, layer);
                    } else {
                        return new FloatInTerrainTile(mapThing, map, FloatInTerrainTile.FLOAT_ANIM_NAME, layer);
                    }
                default:
                    return new FloatInTerrainTile(mapThing, map, FloatInTerrainTile.FLOAT_ANIM_NAME, layer);
            }
        }

        private bool m_explored;
        private float m_exploredTime;

        private float m_knockDownDelay;
        private float m_randomPhaseInTime;
        private float m_randomDirection;
        protected float m_transitionOffsetY;
        protected float m_transitionScale = 1f;

        private TransitionHelper m_moverX;
        private TransitionHelper m_moverY;
        private TransitionHelper m_knockdownTransition;
        private TransitionHelper m_unstableTransition;

        private Vector2 m_wobbleOffset = Vector2.Zero;
        private Vector2 m_randWobbleDir;

        private Rectangle m_area = Rectangle.Empty;

        /// <summary>
        /// Fractional part of movement not yet applied to the integer rectangles, carried over to
        /// later moves so slow drifts still add up.
        /// </summary>
        private Vector2 m_rectangleError;

        /// <summary>
        /// Shift applied in the most recent movement update. getLastGroundShift reports it only
        /// while the tile is moving.
        /// </summary>
        private Vector2 LastShift = Vector2.Zero;

        private const float MAX_WOBBLE_DISTANCE = 2;
        private const float WOBBLE_SPEED = .03f;
        /// <summary>
        /// Radius and step of the wobble. destabilize grows them from these defaults toward 3 while
        /// the tile is unstable.
        /// </summary>
        private float m_wobbleDistance = MAX_WOBBLE_DISTANCE;
        private float m_wobbleSpeed = WOBBLE_SPEED;

        private Color m_unstableStartColor = Color.White;

        protected bool m_ignoreGridManager;

        public TerrainTile(MapThing mapThing, Map map, Terrain.Layer layer)
            : base(Functions.getVector2(mapThing.getLocation()), null, mapThing, map)
        {
            m_name = mapThing.getName();
            TileState = State.NOUPDATE;
            Walkable = false;
            Layer = layer;

            Vector2 size, origin;
            m_texture = AssetManager.getThingTexture(GameData.Type.TERRAIN_TILE, m_name, out size, out origin);
            m_origin = Functions.getCenter(m_texture);

            Data = GameDataManager.getTerrainTileData(m_name);
            if (Data != null) { m_thingData = Data.m_thingData; }
            // A tile is shown without waiting for a unit to come near when it is active outside
            // the editor and either needs no solid-ground check or its ID was explored before.
            bool exploreOnCreate = false;
            if (m_mapThing != null)
            {
                // Tints the tile by its layer's colour.
                m_color = Functions.multiplyColors(m_color, Layer.Data.Color);
                m_ignoreGridManager = m_mapThing.IgnoreGridManager;
                if (m_mapThing.m_active && !World.IN_EDITOR)
                {
                    if (!m_mapThing.m_requiresSolidGround || World.getExploredTiles().Contains(mapThing.getID())) //IF we've found this tile before in game, we shouldn't have to see it again just to know it's safe
                    { exploreOnCreate = true; }
                }
            }

            DrawLayer = DrawLayer.TERRAIN;
            init();

            if (m_mapThing != null)
            {
                // Tiles whose geometry bounds are under 20 in width or height are marked
                // non-walkable on the map thing. This is read again in onPhasedInEnd.
                Rectangle squareCoord = m_geometry.getPolygonBoundBox();
                if (squareCoord.Width < 20 || squareCoord.Height < 20)
                { m_mapThing.Walkable = false; }
            }



            //now that the rotation has been set, we can determine our giant football area
            float width = m_texture.Width, height = m_texture.Height;
            // When the tile is rotated, both sides become the larger side so the draw area covers
            // every angle. For example, 100×40 becomes 100×100. The second Max already sees the
            // updated width.
            if (m_angle != 0)
            {
                width = Math.Max(width, height);
                height = Math.Max(width, height);
            }

            // The draw area is built here, before markExplored runs, because exploring checks this
            // area against the map bounds.
            m_area = Functions.getRectangle(getLocation(), width, height, mapThing.Scale);
            if (m_map.isAnyPartInBounds(m_area))
            {
                // Counts tiles that touch the map bounds. markExplored calls
                // Terrain.onTileExplored for the same set of tiles.
                Terrain.NumTilesInBounds++;
            }

            if (exploreOnCreate) { markExplored(); }
        }

        public override bool shouldRotateGeometry() { return true; }

        public TerrainTile.State TileState { get; protected set; }

        /// <summary>
        /// The mover and transition properties all route through TransitionHelper.set, so assigning
        /// a new value or null goes through that helper instead of a plain field write.
        /// </summary>
        private TransitionHelper MoverX {
            get {
                return m_moverX;
            }
            set {
                TransitionHelper.set(ref m_moverX, value);
            }
        }

        private TransitionHelper MoverY {
            get {
                return m_moverY;
            }
            set {
                TransitionHelper.set(ref m_moverY, value);
            }
        }

        protected TransitionHelper KnockdownTransition
        {
            get
            {
                return m_knockdownTransition;
            }
            set
            {
                TransitionHelper.set(ref m_knockdownTransition, value);
            }
        }

        private TransitionHelper UnstableTransition
        {
            get
            {
                return m_unstableTransition;
            }
            set
            {
                TransitionHelper.set(ref m_unstableTransition, value);
            }
        }

        public bool Walkable { get; private set; }

        public Terrain.Layer Layer { get; protected set; }

        /// <summary>
        /// Rebuilds the colour from the map thing's colour and the layer colour. The constructor
        /// instead tints the existing m_color.
        /// </summary>
        public void setupColor() {
            m_color = Functions.multiplyColors(m_mapThing.Color, Layer.Data.Color);
        }

        public Rectangle getDrawArea()
        {
            return m_area;
        }

        private void setLocation(float x, float y)
        {
            setLocation(new Vector2(x, y));
        }

        protected override void setLocation(Vector2 destination)
        {
            // The shift is measured before m_location is overwritten. The geometry moves by the
            // exact float amount.
            Vector2 shiftAmount = destination - m_location;
            m_location = destination;
            m_geometry.shiftLocation(shiftAmount);

            //back end rectangle drift track it
            shiftAmount = Vector2.Add(shiftAmount, m_rectangleError);

            m_rectangleError.X = shiftAmount.X - (int)shiftAmount.X;
            m_rectangleError.Y = shiftAmount.Y - (int)shiftAmount.Y;

            m_rectangle.Offset((int)shiftAmount.X, (int)shiftAmount.Y);

            m_area.Offset((int)shiftAmount.X, (int)shiftAmount.Y);

            // In the editor, only position and rectangles are updated. Height score and grid
            // registration are skipped.
            if (World.IN_EDITOR)
            { return; }

            updateHeightScore();

            if (!m_ignoreGridManager)
            {
                // The old grid squares are cleared before re-registering, so the tile is not
                // listed in squares it has left.
                clearGridRecord();
                GridManager.registerTerrainTile(this);
            }
        }

        /// <summary>
        /// Tiles that ignore the grid manager are kept in a separate untracked list. All others are
        /// removed from each grid square they recorded, skipping squares that no longer exist.
        /// </summary>
        protected override void clearGridRecord()
        {
            if (m_ignoreGridManager) {
                GridManager.removeUntrackedTerrainTile(this);
            } else {
                foreach (Point value in m_gridSquares) {
                    GridSquare sq = GridManager.getGridSquare(value);
                    if (sq != null) { sq.removeTerrainTile(this); }
                }
                m_gridSquares.Clear();
            }
        }

        public bool isExplored()
        {
            return m_explored;
        }

        /// <summary>
        /// Explores the tile only once, and may finish the phase-in at once. Tiles explored before
        /// frame 3, such as those explored on creation, skip the random phase-in and the assemble
        /// sound. Later ones get a random wobble direction, a phase-in time within the map's
        /// min–max range and a random sign, and bump the player explored-tiles counter.
        /// </summary>
        public virtual void markExplored()
        {
            if (m_explored) { return; }

            m_explored = true;
            m_exploredTime = World.getElapsedTime();
            TileState = State.PHASINGIN;
            // Joining the update set is what lets updateSelf see PHASINGIN and end the phase-in.
            Layer.UpdateSet.Add(this);

            foreach (Point value in m_gridSquares)
            {
                GridManager.getGridSquare(value).exploreTile(this);
            }

            if (!World.IN_EDITOR)
            {
                // Recording the ID is what lets later tiles built from this map thing skip the
                // solid-ground wait in the constructor.
                World.trackExploredTile(m_mapThing.getID());
                if (m_map.isAnyPartInBounds(m_area)) {
                    Terrain.onTileExplored();
                }
            }
            if (World.getFrame() > 2) {
                m_randWobbleDir = RandomMath.RandomDirection(); //setup the wobble direction for phasing in

                m_randomPhaseInTime = (float)RandomMath.RandomDouble(m_map.Data.TilePhaseInTimeMin,
                    m_map.Data.TilePhaseInTimeMax); //setup random phasin times

                m_randomDirection = RandomMath.RandomSignFlip();  //setup a random direction


                //only track switch for player tiles I guess
                ProgressManager.changeCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.PLAYER_EXPLORED_TILES, 1);
            } else {
                onPhasedInEnd();
            }
        }

        protected bool shouldExplore()
        { return shouldExplore(1.0f); }

        /// <summary>
        /// Compares squared distances to avoid a square root. With vision range 10 and multiplier
        /// 1.5, the tile is within reach when its squared distance to the first player unit is at
        /// most 225.
        /// </summary>
        protected bool shouldExplore(float visionRangedMultiplier)
        {
            if (!m_mapThing.m_active)
            {   return false;   }

            PlayerUnit player = PlayerManager.getFirstPlayerUnit();
            if (Functions.distanceSqrd(this, player) > Functions.sqr(player.getData().VisionRange * visionRangedMultiplier))
            {   return false;   }

            return true;
        }

        /// <summary>
        /// Explores the tile once any given unit comes strictly inside the map thing's activation
        /// range. Inactive or already explored tiles are ignored.
        /// </summary>
        public void checkExplore(Unit unit)
        {
            if (!m_mapThing.m_active)
            {   return;    }

            if (m_explored)
            {   return; }

            if (Functions.distanceSqrd(this, unit) < Functions.sqr(m_mapThing.ActivationRange))
            {
                markExplored();
            }
        }

        /// <summary>
        /// Fraction of the phase-in time since exploring. Explored at 5.0 with a 2.0 phase-in, time
        /// 6.0 gives 0.5. It keeps growing past 1.
        /// </summary>
        public float getFractionPhasedIn()
        {
            return (World.getElapsedTime() - m_exploredTime) / m_randomPhaseInTime;
        }

        /// <summary>
        /// The value passed in is subtracted straight from the knock-down delay. If knockDown
        /// declines, the state stays DELAYED_FALLING and the call is retried on each later update.
        /// </summary>
        public override LifeStatus updateSelf(float ticksPerSecond)
        {
            switch (TileState)
            {
                case State.PHASINGIN:
                    if (getFractionPhasedIn() >= 1.0d)
                    {
                        onPhasedInEnd();
                    }
                    break;
                case State.MOVING:
                    updateMovement();
                    if (isAtDestination())
                    {
                        // Clearing the only set bit returns the tile to NOUPDATE once both movers
                        // are done.
                        TileState &= ~State.MOVING;
                    }
                    break;
                case State.DELAYED_FALLING:
                    m_knockDownDelay -= ticksPerSecond;
                    if (m_knockDownDelay <= 0f)
                    {
                        knockDown();
                    }
                    break;
                case State.FALLING:
                    updateKnockDown();
                    break;
                case State.DESTABLIZED:
                    updateUnstable();
                    break;
            }

            return LifeStatus;
        }

        /// <summary>
        /// Returns a shift only while the state is exactly MOVING. Callers get zero otherwise, even
        /// right after a move ends.
        /// </summary>
        public Vector2 getLastGroundShift()
        {
            if (TileState != State.MOVING)
            {
                return Vector2.Zero;
            }
            return LastShift;
        }

        protected bool isPhasedIn()
        {
            return getFractionPhasedIn() >= 1.0f;
        }

        /// <summary>
        /// Walkable requires both the tile data and the map thing to allow it. Missing data or map
        /// thing counts as allowing it.
        /// </summary>
        protected void onPhasedInEnd()
        {
            Walkable = true;
            if (Data != null)
            {
                if (!Data.Walkable) { Walkable = false; }
            }
                if (m_mapThing != null)
                {
                    if (!m_mapThing.Walkable)
                    { Walkable = false; }
                }
                if (World.getFrame() > 2) {
                    AudioManager.PlayCue(m_map.Data.TileAssembleSound);
                }
                // Tiles outside grid tracking are added to the untracked list only when walkable,
                // which clearGridRecord later removes them from.
                if (m_ignoreGridManager && Walkable)
                {
                    GridManager.addUntrackedTerrainTile(this);
                }

            // Resets the draw offset and scale that falling animations change, and clears
            // PHASINGIN so updateSelf stops ending the phase-in.
            m_transitionOffsetY = 0;
            m_transitionScale = 1.0f;
            TileState &= ~State.PHASINGIN;
        }

        /// <summary>
        /// A tile counts as large when its scaled texture passes 540 in either side. A 300-wide
        /// texture at scale 2 is 600 wide, so it is large. Large tiles do not wobble, and
        /// destabilize and a plain knockDown ignore them.
        /// </summary>
        private bool isLarge()
        {
            if (m_texture.Width*Scale > 540 || m_texture.Height*Scale > 540)
            { return true; }
            return false;
        }

        /// <summary>
        /// The offset is advanced once per call, so wobble speed depends on how often this is
        /// called. At the default step of 0.03 from rest, it takes about 67 calls to leave the
        /// 2-unit radius. While the world is paused or not running, the last offset is returned
        /// unchanged.
        /// </summary>
        protected Vector2 getWobbleOffset()
        {
            using (new PerfMarker(PerfTimerManager.WobbleTimer)) {
                if (m_mapThing != null)
                {
                    if (!m_mapThing.Wobble) { return Vector2.Zero; }
                }

                if (!World.isRunning() || World.isPaused())
                {
                    return m_wobbleOffset;
                }

                if (isLarge())
                {
                    return Vector2.Zero;
                }

                m_wobbleOffset.X += m_randWobbleDir.X * m_wobbleSpeed;
                m_wobbleOffset.Y += m_randWobbleDir.Y * m_wobbleSpeed;

                // Past the radius, the offset is pulled in by 4%, the direction is reversed, and
                // then it is turned by up to ±45°, so the next steps head back inside.
                if (m_wobbleOffset.LengthSquared() > Functions.sqr(m_wobbleDistance))
                {
                    //	if we're out of the wobble box, we should rotate to another angle inside it
                    //	to keep ripples trickling

                    m_wobbleOffset = Vector2.Multiply(m_wobbleOffset, 0.96f);
                    Vector2.Multiply(ref m_randWobbleDir, -1f, out m_randWobbleDir);

                    double rotationAngle = RandomMath.RandomDouble(-Math.PI / 4, Math.PI / 4); //+- 45 degrees
                    m_randWobbleDir = Functions.rotate(m_randWobbleDir, rotationAngle);
                }

                return m_wobbleOffset;
            }
        }


        public override bool isOnCamera()
        { return Camera.intersects(m_area); }

        /// <summary>
        /// Orders by the area's bottom edge plus the map thing's sort modifier, so lower tiles draw
        /// later, with ties broken by X. The differences are plain integer subtractions.
        /// </summary>
        public static System.Comparison<TerrainTile> DrawSort = delegate(TerrainTile thing1, TerrainTile thing2)
        {
            Rectangle rect1 = thing1.getArea(), rect2 = thing2.getArea();
            int tile1Compare = rect1.Bottom + thing1.getMapThing().SortModifier, tile2Compare = rect2.Bottom + thing2.getMapThing().SortModifier;
            int compareResult = tile1Compare - tile2Compare;
            if (compareResult == 0)
            {
                compareResult = rect1.X - rect2.X;
            }
            return compareResult;
        };

        /// <summary>
        /// AngleSort reads this shared static, so it must be set to the wanted direction before
        /// sorting.
        /// </summary>
        public static double AngleSortAngle = 0d;
        /// <summary>
        /// Returns 1 when the direction from the first tile to the second lies within 90° of
        /// AngleSortAngle, otherwise -1. It returns 0 only when both arguments are the same
        /// instance.
        /// </summary>
        public static System.Comparison<TerrainTile> AngleSort = delegate(TerrainTile thing1, TerrainTile thing2) {
            if (thing1 != thing2) {
                if (Functions.arcDistance(Functions.getAngle(thing1, thing2), AngleSortAngle) < (Math.PI / 2d)) {
                    return 1;
                } else {
                    return -1;
                }
            } else {
                return 0;
            }
        };

        public override void runScriptAction(ScriptAction script)
        {
            // RepulseFx and AdjustZLocation are accepted but do nothing here. The base handler
            // runs after every action.
            switch (script.m_action)
            {
                case ScriptAction.Action.SetInvulnerable:
                    m_mapThing.Invulnerable = true;
                    break;
                case ScriptAction.Action.SetVulnerable:
                    m_mapThing.Invulnerable = false;
                    break;
                case ScriptAction.Action.KnockDown:
                    knockDown();
                    break;
                case ScriptAction.Action.ForceKnockDown:
                    knockDown(false);
                    break;
                case ScriptAction.Action.Stop:
                    stop();
                    break;
                case ScriptAction.Action.RepulseFx:
                    break;
                case ScriptAction.Action.AdjustZLocation:
                    break;
            }
            base.runScriptAction(script);
        }

        public bool isInvulnerable()
        {
            return m_mapThing.Invulnerable;
        }

        /// <summary>
        /// Replaces the whole state with DELAYED_FALLING and joins the update set. updateSelf then
        /// counts the delay down and calls knockDown.
        /// </summary>
        public void delayedKnockDown(float delay)
        {
            m_knockDownDelay = delay;
            TileState = State.DELAYED_FALLING;
            Layer.UpdateSet.Add(this);
        }

        public void knockDown()
        {
            knockDown(true);
        }

        /// <summary>
        /// With ignoreLarge true, large tiles refuse to fall. ForceKnockDown passes false so they
        /// fall too. Tiles still phasing in, or already falling, ignore the call.
        /// </summary>
        public void knockDown(bool ignoreLarge)
        {

            if (!isPhasedIn())
            { return; }

            if (ignoreLarge && isLarge()) { return; }

            if (KnockdownTransition != null) { return; }

            TileState = State.FALLING;
            Layer.UpdateSet.Add(this);
            Walkable = false;

            // Falls over a random 0.75–1.5 seconds of world time. Walkable is cleared first, so
            // the pit checks on units and damage fields right after see that this tile no longer
            // holds them up.
            float time = (float)RandomMath.RandomDouble(0.75, 1.5);
            KnockdownTransition = TransitionHelper.create(0, 1, time);
            KnockdownTransition.useWorldTime();
            using (PooledSet<Unit> units = GridManager.getUnits(m_area)) {
                foreach (Unit unit in units) {
                    unit.checkBottomlessPit();
                }
            }
            foreach (DamageField damageField in DamageFieldManager.getAll()) {
                if (m_area.Intersects(damageField.getArea())) {
                    damageField.checkBottomlessPit();
                }
            }
        }

        public bool isFalling()
        {   return KnockdownTransition != null; }

        /// <summary>
        /// Drops the tile 300 units down while shrinking it to nothing, both with smooth easing.
        /// Obstacles and loot are only checked for pits once the fall is done, just before the tile
        /// is destroyed.
        /// </summary>
        private void updateKnockDown()
        {
            float fraction = KnockdownTransition.getCurrentValue();
            m_transitionOffsetY = MathHelper.SmoothStep(0, 300, fraction);
            m_transitionScale = MathHelper.SmoothStep(1, 0, fraction);

            if (KnockdownTransition.isDone())
            {
                using(PooledSet<Obstacle> obstacles = GridManager.getObstacles(m_area)) {
                    foreach (Obstacle obstacle in obstacles) {
                        obstacle.checkBottomlessPit();
                    }
                }
                foreach (Loot loot in GridManager.getLoots(m_area)) {
                    loot.checkBottomlessPit();
                }
                destroy();
            }
        }

        /// <summary>
        /// Ignored for tiles that are still phasing in, large, invulnerable, flying, already
        /// unstable or already falling. Otherwise the tile rattles for the map's unstable duration
        /// and then falls.
        /// </summary>
        public void destabilize() {
            if (!isPhasedIn()) { return; }
            if (isLarge()) { return; }
            if(isInvulnerable()) { return; }
            if(isFlying()) { return; }
            if (UnstableTransition != null) { return; }
            if (isFalling()) { return; }

            TileState = State.DESTABLIZED;
            Layer.UpdateSet.Add(this);
            UnstableTransition = TransitionHelper.create(0, 1, m_map.Data.UnstableTileDuration);
            UnstableTransition.useWorldTime();
            // The current colour is saved so updateUnstable can blend from it toward red.
            m_unstableStartColor = m_color;
            AudioManager.PlayCue3D("TileRattle2", this);
        }

        private void updateUnstable()
        {
            float fraction = UnstableTransition.getCurrentValue();
            m_color = Color.Lerp(m_unstableStartColor, Color.Red, fraction);

            // Both wobble radius and step grow toward 3 as the tile destabilises, so the shaking
            // gets wider and faster.
            m_wobbleDistance = MathHelper.SmoothStep(MAX_WOBBLE_DISTANCE, 3f, fraction);
            m_wobbleSpeed = MathHelper.SmoothStep(WOBBLE_SPEED, 3f, fraction);

            if (UnstableTransition.isDone())
            {
                // The transition is cleared before knockDown so the tile is no longer seen as
                // unstable. knockDown then installs the falling transition.
                UnstableTransition = null;
                TileState &= ~State.DESTABLIZED;
                knockDown();
            }
        }

        private bool isDead()
        {
            return LifeStatus == LifeStatus.DEAD;
        }

        public ObstacleData Data { get; protected set; }

        /// <summary>
        /// Removes the tile from the grid, marks it dead, drops its transitions so nothing updates
        /// further, and reports the death to scripts.
        /// </summary>
        public override void destroy() {
            clearGridRecord();
            LifeStatus = LifeStatus.DEAD;
            TileState = State.NOUPDATE;
            KnockdownTransition = null;
            UnstableTransition = null;
            ScriptManager.onDeath(this, null);
        }

        public override void moveTo(Vector2 destination, float duration)
        {
            // Refuses to move when the state is exactly one of these, so falling or phasing-in
            // tiles stay put. Otherwise the state is replaced by MOVING.
            if (TileState == State.DELAYED_FALLING
                || TileState == State.FALLING || TileState == State.DESTABLIZED || TileState == State.PHASINGIN
            )
            { return; }
            TileState = State.MOVING;
            Layer.UpdateSet.Add(this);

            // Both axes tween from the current location over the same duration, on world time.
            MoverX = TransitionHelper.create(m_location.X, destination.X, duration);
            MoverX.useWorldTime();
            MoverY = TransitionHelper.create(m_location.Y, destination.Y, duration);
            MoverY.useWorldTime();
        }

        public override void stop()
        {
            MoverX = null;
            MoverY = null;
            TileState &= ~State.MOVING;
        }

        /// <summary>
        /// The carried shift is measured against the tile's position before it moves, so riders are
        /// tested against the old geometry. Only walkable tiles that are not falling carry units,
        /// non-flying obstacles, loot and damage fields. An item is carried when its
        /// polygon-derived circle intersects the tile polygon. Obstacles without a polygon are
        /// skipped.
        /// </summary>
        private void updateMovement()
        {
            Vector2 currentLocation = getLocation();
            Vector2 destination = new Vector2(MoverX.getCurrentValue(), MoverY.getCurrentValue());
            Vector2 shift = Vector2.Subtract(destination, currentLocation);
            LastShift = shift;
            if (KnockdownTransition == null && Walkable) {
                Rectangle actualArea = getArea();
                AnimationManager.onGroundShift(actualArea, shift);
                Area geom = getGeometry();
                Polygon geomPoly = geom.getPolygon();
                using (PooledSet<Unit> units = GridManager.getUnits(actualArea)) {
                    foreach (Unit unit in units) {
                        geom = unit.getGeometry();
                        Polygon unitPoly = geom.getPolygon();
                        Circle unitCircle = new Circle(unitPoly.Center, unitPoly.Points);
                        if (PolygonHelpers.PolygonCollision(geomPoly, unitCircle).Intersect) {
                            unit.groundShift(shift);
                        }
                    }
                }

                using (PooledSet<Obstacle> obstacles = GridManager.getObstacles(actualArea)) {
                    foreach (Obstacle obstacle in obstacles) {
                        if (!obstacle.isFlying()) {
                            geom = obstacle.getGeometry();
                            Polygon obPoly = geom.getPolygon();
                            if (obPoly != null) {
                                Circle obCircle = new Circle(obPoly.Center, obPoly.Points);
                                if (PolygonHelpers.PolygonCollision(geomPoly, obCircle).Intersect) {
                                    obstacle.shiftLocation(shift);
                                }
                            }
                        }
                    }
                }

                foreach (Loot loot in GridManager.getLoots(actualArea)) {
                    geom = loot.getGeometry();
                    Polygon lootPoly = geom.getPolygon();
                    Circle lootCircle = new Circle(lootPoly.Center, lootPoly.Points);
                    if (PolygonHelpers.PolygonCollision(geomPoly, lootCircle).Intersect) {
                        loot.shiftLocation(shift);
                    }
                }

                foreach (DamageField damageField in GridManager.getDamageFields(actualArea)) {
                    geom = damageField.getGeometry();
                    Polygon dmgPoly = geom.getPolygon();
                    Circle dmgCircle = new Circle(dmgPoly.Center, dmgPoly.Points);
                    if (PolygonHelpers.PolygonCollision(geomPoly, dmgCircle).Intersect) {
                        damageField.shiftLocation(shift);
                    }
                }
            }
            setLocation(destination);
            // After the tile moves, the layer is told to stop using its tree.
            Layer.UseTree = false;
        }

        /// <summary>
        /// A missing mover counts as done, so a stopped tile reports it has arrived.
        /// </summary>
        public bool isAtDestination()
        {
            if (MoverX == null || MoverX.isDone())
            {
                if (MoverY == null || MoverY.isDone())
                {
                    return true;
                }
            }
            return false;
        }

    }
}
