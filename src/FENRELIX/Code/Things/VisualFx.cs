/*
 * Pooled visual effects: a static factory fetches VisualFx instances from one shared pool and
 * initializes each with a texture, an animation, an attachment or map data. It then attaches
 * transforms for fading, moving, rotating or scaling. Each frame, updateSelf advances the
 * animation and every transform, retires finished ones and starts the transforms chained to them.
 * It reports the effect dead when a finishing transform destroys its owner or when none remain.
 * Map effects either rise in through scale and translate transforms or drop in through physics set
 * up in init. Dispose frees the transforms, clears grid records and returns the instance to its
 * pool.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code;

namespace FENRELIX.Code.Things
{

    #region FACTORY: VisualFxFactory
    public static class VisualFxFactory
    {

        /// <summary>
        /// Every factory method calls Fetch on this field, so initPool must run before any of them.
        /// </summary>
        static Pool<VisualFx> s_pool;

        #region LOAD TIME: initPool
        public static void initPool()
        {
            // The factory lambda hands each new VisualFx the pool itself, which Dispose later uses
            // to release the instance back.
            s_pool = new Pool<VisualFx>(768, (p) => new VisualFx(p));
            PoolManager.add(s_pool);
        }
        #endregion LOAD TIME: initPool

        #region ???: logPoolStats
        /// <summary>
        /// Logs the transform pools only; the VisualFx pool itself is not reported here.
        /// </summary>
        public static void logPoolStats()
        {
            FloatTransform.logPoolStats();
            FadeTransform.logPoolStats();
            ScaleTransform.logPoolStats();
            RotationTransform.logPoolStats();
            TranslateTransform.logPoolStats();
        }
        #endregion ???: logPoolStats

        #region FACTORY: create
        public static VisualFx create(TextureHandle texture, Vector2 location, double angle, Map map)
        {
            // Each create path fetches a recycled instance and then calls the matching init
            // overload, which sets it up again from scratch.
            VisualFx vfx = s_pool.Fetch();
            vfx.init(texture, location, angle, map);
            return vfx;
        }

        /// <summary>
        /// The float angle widens to double to match the init overload that takes a graphic name
        /// and an attachment.
        /// </summary>
        public static VisualFx create(string graphicName, Thing attachTo, float angle, Map map)
        {
            VisualFx vfx = s_pool.Fetch();
            vfx.init(graphicName, attachTo, angle, map);
            return vfx;
        }

        public static VisualFx create(string graphicName, Vector2 location, double angle, Map map)
        {
            VisualFx vfx = s_pool.Fetch();
            vfx.init(graphicName, location, angle, map);
            return vfx;
        }

        public static VisualFx create(Vector2 location, double angle, Map map)
        {
            VisualFx vfx = s_pool.Fetch();
            vfx.init(location, angle, map);
            return vfx;
        }
        #endregion FACTORY: create

        #region FACTORY: createGhostFx
        /// <summary>
        /// This will create a semi-transparent image with a fade transform going from 0.5 to 0.0 and then the
        /// new VisualFx will destroy itself
        /// </summary>
        public static VisualFx createGhostFx(TextureHandle texture, Vector2 location, double angle, float duration, float scale, bool mirror, Map map)
        {
            // Once the fade finishes and chains nothing further, updateSelf finds the transform
            // list empty and returns DEAD.
            VisualFx vfx = create(texture, location, angle, map);
            vfx.Opacity = 0.5f;
            vfx.Scale = scale;
            if (mirror)
            {
                vfx.flipHorizontally();
            }
            FadeTransform fadeTransform = FadeTransform.create(vfx, 0.0f, duration);
            vfx.addTransform(fadeTransform);
            return vfx;
        }
        #endregion FACTORY: createGhostFx

        #region FACTORY: uiCollectOverTimeFx
        public static VisualFx uiCollectOverTimeFx(TextureHandle texture, Vector2 start, Vector2 end, Color color, float duration, Map map)
        {
            // Speed is derived as distance over duration, so 200 units over 0.5 gives a speed of
            // 400. A duration of 0 or less becomes 1, so the same move runs at a speed of 200.
            if (duration <= 0)
            {
                duration = 1f; // don't want to divide by zero
            }
            float speed = Functions.distance(start, end) / duration;
            return uiCollectAtSpeedFx(texture, start, end, color, speed, map);
        }
        #endregion FACTORY: uiCollectOverTimeFx

        #region FACTORY: uiCollectAtSpeedFx
        public static VisualFx uiCollectAtSpeedFx(TextureHandle texture, Vector2 start, Vector2 end, Color color, float speed, Map map)
        {
            VisualFx vfx = s_pool.Fetch();
            vfx.init(texture, start, 0, map);
            vfx.setColor(color);
            // getDrawLocation returns the location unchanged when m_useScreenLocation is set, so
            // start and end act as screen positions rather than world ones.
            vfx.useScreenLocation();
            TranslateTransform translateTransform = TranslateTransform.create(vfx, end, speed, speed);
            vfx.addTransform(translateTransform);
            return vfx;
        }
        #endregion FACTORY: uiCollectAtSpeedFx

        #region FACTORY: teleportAtSpeedFx
        public static VisualFx teleportAtSpeedFx(TextureHandle texture, Vector2 start, Vector2 end, float speed, Map map)
        {
            VisualFx vfx = s_pool.Fetch();
            vfx.init(texture, start, 0, map);
            // This is the same move as the UI variant but without the color and screen-space
            // settings. Start and end therefore go through world-to-screen conversion when drawn.
            TranslateTransform translateTransform = TranslateTransform.create(vfx, end, speed, speed);
            vfx.addTransform(translateTransform);
            return vfx;
        }
        #endregion FACTORY: teleportAtSpeedFx

        #region FACTORY: teleportOverTimeFx
        public static VisualFx teleportOverTimeFx(TextureHandle texture, Vector2 start, Vector2 end, float duration, Map map)
        {
            if (duration <= 0)
            {
                duration = 1f; // don't want to divide by zero
            }
            float speed = Functions.distance(start, end) / duration;
            return teleportAtSpeedFx(texture, start, end, speed, map);
        }
        #endregion FACTORY: teleportOverTimeFx

        #region FACTORY: teleportOverTimeFx
        public static VisualFx teleportOverTimeFx(TextureHandle texture, Vector2 start, Vector2 end, float duration, Color flashColor, float flashSpeed, Map map)
        {
            VisualFx vfx = teleportOverTimeFx(texture, start, end, duration, map);
            // A flashSpeed of 0 or less skips the flash entirely.
            if (flashSpeed > 0)
            {
                vfx.flash(flashColor, flashSpeed);
            }
            return vfx;
        }
        #endregion FACTORY: teleportOverTimeFx

        #region FACTORY: createMapFx
        /// <summary>
        /// This creates a visual fx, but gets the data from a map thing
        /// </summary>
        public static VisualFx createMapFx(FENRELIX.Code.DataStructures.MapThing mapThing, Map map)
        {
            VisualFx vfx = s_pool.Fetch();
            vfx.init(mapThing, map);
            vfx.Immortal = true;
            if (mapThing.RotationSpeed != 0)
            {
                double angle = 0;
                // The rotation rate in degrees becomes radians, plus up to ±π/18 of random jitter,
                // and then gets a random sign. A RotationSpeed of 90 therefore gives about π/2 ±
                // π/18 in either direction.
                angle = MathHelper.ToRadians(mapThing.RotationSpeed) + RandomMath.RandomDouble(-Math.PI / 18, Math.PI / 18);
                angle *= RandomMath.RandomSignFlip();
                RotationTransform rotationTransform = RotationTransform.create(vfx, angle, float.MaxValue);
                vfx.addTransform(rotationTransform);
            }
            // Things that do not fall in, and all terrain tiles, grow from scale 0 to their map
            // scale over one random 0.5 to 1.0 duration. Over the same duration they slide from
            // 300 units along +Y back to their map location. Falling things are instead dropped by
            // the physics that init sets up.
            if (!mapThing.FallIn || mapThing.DataType == GameData.Type.TERRAIN_TILE) // terrain tiles do not fall in for some reason
            {
                float duration = RandomMath.RandomFloat(0.5f, 1.0f);
                vfx.Scale = 0;
                ScaleTransform scaleTransform = ScaleTransform.create(vfx, mapThing.Scale, duration);
                scaleTransform.SmoothStep = true;
                vfx.addTransform(scaleTransform);
                vfx.Location = mapThing.getLocationVector2() + new Vector2(0, 300);
                TranslateTransform translateTransform = TranslateTransform.create(vfx, mapThing.getLocationVector2(), duration);
                vfx.addTransform(translateTransform);
            }
            return vfx;
        }
        #endregion FACTORY: createMapFx

    }
    #endregion FACTORY: VisualFxFactory

    public abstract class AbstractVisualFx : Thing
    {

        #region PROPERTY: NeedsUpdate
        /// <summary>
        /// Base effects always ask to be updated; VisualFx narrows this to having at least one
        /// transform.
        /// </summary>
        public virtual bool NeedsUpdate
        {
            get { return true; }
        }
        #endregion PROPERTY: NeedsUpdate

        #region PROPERTY: Immortal
        /// <summary>
        /// During transitions, you want to make sure fxs are destroyed, so this forces that
        /// </summary>
        public bool Immortal { get; set; }
        #endregion PROPERTY: Immortal

        #region CONSTRUCTOR
        public AbstractVisualFx()
            : base()
        {
        }

        public AbstractVisualFx(Vector2 location, FENRELIX.Code.DataStructures.ThingData thingData,
            FENRELIX.Code.DataStructures.MapThing mapThing, Map map)
            : base(location, thingData, mapThing, map)
        {
        }
        #endregion CONSTRUCTOR

        #region INTERFACE: addTransform
        public virtual void addTransform(Transform t)
        {
            // by default do nothing...this is only overridden by vfx
        }
        #endregion INTERACE: addTransform

        #region FUNCTION: clearGridRecord
        /// <summary>
        /// Removes Things from grid records
        /// </summary>
        protected override void clearGridRecord()
        {
            // Grid squares that no longer resolve are skipped. The record list is emptied
            // afterwards, so a reused instance starts with no stale squares.
            foreach (Point gridPoint in m_gridSquares)
            {
                GridSquare gridSquare = GridManager.getGridSquare(gridPoint);
                if (gridSquare != null)
                    gridSquare.removeVisualFx(this);
            }
            m_gridSquares.Clear();
        }
        #endregion FUNCTION: clearGridRecord

        #region FUNCTION: shouldBeAffectedByParallax
        public bool isParallax()
        {
            return m_mapThing != null && m_mapThing.Parallax;
        }
        #endregion FUNCTION: shouldBeAffectedByParallax

        #region FUNCTION: Dispose
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Removes the effect from every grid square it was recorded in once the base dispose
            // has run.
            clearGridRecord();
        }
        #endregion FUNCTION: Dispose

    }

    public sealed class VisualFx : AbstractVisualFx
    {

        /// <summary>
        /// Active transforms, each one updated every frame in updateSelf.
        /// </summary>
        List<Transform> m_transforms;
        /// <summary>
        /// Holds transforms that finished this frame. They are kept apart because removing from
        /// m_transforms inside its own foreach would throw.
        /// </summary>
        List<Transform> m_finished;
        /// <summary>
        /// The pool this instance goes back to in Dispose.
        /// </summary>
        Pool<VisualFx> m_pool;

        #region PROPERTY: HasDrawn
        /// <summary>
        /// DrawSelf sets this and defaults clears it, so it tells whether the effect has drawn
        /// since it was last reused.
        /// </summary>
        public bool HasDrawn { get; private set; }
        #endregion PROPERTY: HasDrawn

        #region PROPERTY: NeedsUpdate
        public override bool NeedsUpdate
        {
            // An effect with no transforms reports that it needs no update.
            get { return m_transforms.Count > 0; }
        }
        #endregion PROPERTY: NeedsUpdate

        #region CONSTRUCTOR
        public VisualFx(Pool<VisualFx> pool) : base()
        {
            m_pool = pool;
            m_transforms = new List<Transform>();
            m_finished = new List<Transform>();
        }
        #endregion CONSTRUCTOR

        #region INTERNAL FUNCTION: init with MapThing
        /// <summary>
        /// This gets the data from the map thing
        /// </summary>
        public void init(FENRELIX.Code.DataStructures.MapThing mapThing, Map map)
        {
            // Missing game data leaves thingData null. For non-terrain things, the texture and
            // animation setup below is then skipped.
            GameData gameData = GameDataManager.getData(mapThing.DataType, mapThing.getName());
            FENRELIX.Code.DataStructures.ThingData thingData = null;
            if (gameData != null)
            {
                thingData = gameData.getThingData();
            }
            init(mapThing.getLocationVector2(), thingData, mapThing, map);
            if (mapThing.DataType == GameData.Type.TERRAIN_TILE)
            {
                Vector2 location, origin;
                // Terrain tiles take their texture straight from the asset manager; the location
                // and origin outputs are not used.
                TextureHandle texture = AssetManager.getThingTexture(mapThing, out location, out origin);
                setTexture(texture);
            }
            else if (gameData != null)
            {
                bool normalSetup = true;
                // Names in OFFSET_HACKS draw the first frame of their animation as a still
                // texture. If no animation data exists, they fall back to the normal animation
                // setup.
                if (OFFSET_HACKS.Contains(gameData.m_name))
                {
                    AnimationData animationData = GameDataManager.getAnimationData(gameData.getGraphicName());
                    if (animationData != null)
                    {
                        setTexture(animationData.getFirstFrameTexture());
                        normalSetup = false;
                    }
                }
                if (normalSetup)
                {
                    setupAnimation(gameData.getGraphicName());
                }
            }
            DrawLayer = mapThing.DrawLayer;
            // The closing init() runs the base init and then the fall-in check, which reads the
            // m_mapThing stored by the first init call.
            init();
        }
        #endregion INTERNAL FUNCTION: init with MapThing

        #region INTERNAL FUNCTION: init with location
        public void init(Vector2 location, double angle, Map map)
        {
            // Every overload follows the same order: first the base init with location, data and
            // map, then attachment, graphics and angle, and init() last.
            init(location, null, null, map);
            m_angle = angle;
            init();
        }
        #endregion INTERNAL FUNCTION: init with location

        #region INTERNAL FUNCTION: init with attachment
        public void init(Thing attachTo, double angle, Map map)
        {
            // Attached effects pass Vector2.Zero as their location and store the target in
            // m_attachedTo.
            init(Vector2.Zero, null, null, map);
            m_attachedTo = attachTo;
            m_angle = angle;
            init();
        }
        #endregion INTERNAL FUNCTION: init with attachment

        #region INTERNAL FUNCTION: init with graphic name
        public void init(string graphicName, Vector2 location, double angle, Map map)
        {
            init(location, null, null, map);
            setupAnimation(graphicName);
            m_angle = angle;
            init();
        }
        #endregion INTERNAL FUNCTION: init with graphic

        #region INTERNAL FUNCTION: init with graphic name
        public void init(string graphicName, Thing attachTo, double angle, Map map)
        {
            init(Vector2.Zero, null, null, map);
            m_attachedTo = attachTo;
            setupAnimation(graphicName);
            m_angle = angle;
            init();
        }
        #endregion INTERNAL FUNCTION: init with graphic name

        #region INTERNAL FUNCTION: init with texture
        public void init(TextureHandle texture, Vector2 location, double angle, Map map)
        {
            init(location, null, null, map);
            setTexture(texture);
            m_angle = angle;
            init();
        }
        #endregion INTERNAL FUNCTION: init with texture

        #region INTERNAL FUNCTION: init with texture
        public void init(TextureHandle texture, Thing attachTo, double angle, Map map)
        {
            init(Vector2.Zero, null, null, map);
            m_attachedTo = attachTo;
            setTexture(texture);
            m_angle = angle;
            init();
        }
        #endregion INTERNAL FUNCTION: init with texture

        #region FUNCTION: defaults
        protected override void defaults()
        {
            base.defaults();
            // The lists can be null here if defaults runs from the base constructor, before this
            // class's constructor body creates them.
            if (m_transforms != null)
            {
                m_transforms.Clear();
            }
            if (m_finished != null)
            {
                m_finished.Clear();
            }
            // Instances are reused from the pool, so drawn state and Immortal are cleared here to
            // keep a recycled effect from carrying them over.
            HasDrawn = false;
            Immortal = false;
        }
        #endregion FUNCTION: defaults

        #region FUNCTION: init
        protected override void init()
        {
            base.init();
            // Fall-in map things, never terrain tiles, start 1000 up with an upward velocity of
            // -2800. updatePhysics then runs as a persistent event until isAtRest holds. A shadow
            // animation is created at the thing's location.
            if (m_mapThing != null && m_mapThing.FallIn && m_mapThing.DataType != GameData.Type.TERRAIN_TILE)
            {
                m_upwardVelocity = -2800;
                m_zLocation = 1000f;
                World.addPersistentGameEvent(updatePhysics, isAtRest);
                AnimationManager.create("ObstacleFallInShadow", getLocation(), 0);
            }
        }
        #endregion FUNCTION: init

        #region INTERFACE: addTransform
        public override void addTransform(Transform t)
        {
            // A transform starts as soon as it is added, and this includes chained transforms
            // added during updateSelf.
            m_transforms.Add(t);
            t.start();
        }
        #endregion INTERACE: addTransform

        #region VIRTUAL: update
        /// <summary>
        /// Updates the visual FX
        /// </summary>
        public override LifeStatus updateSelf(float ticksPerSecond)
        {
            // The animation advances even on a frame where the effect ends up dead.
            updateAnimation(ticksPerSecond);
            foreach (Transform t in m_transforms)
            {
                t.update(ticksPerSecond);
                if (t.finished())
                {
                    m_finished.Add(t);
                    // A finishing transform that destroys its owner ends the update at once. Later
                    // transforms are not updated this frame, and m_finished is left for Dispose or
                    // defaults to clear.
                    if (t.DestroyOwnerOnFinish)
                    {
                        return LifeStatus.DEAD;
                    }
                }
            }
            // Finished transforms are removed and disposed only after the first loop. Their
            // chained transforms are added and started in their place, which keeps the effect
            // alive.
            foreach (Transform t in m_finished)
            {
                m_transforms.Remove(t);
                foreach (Transform f in t.getChains())
                {
                    addTransform(f);
                }
                t.Dispose();
            }
            m_finished.Clear();
            // With no transforms left the effect reports DEAD, so one created without any
            // transform reports DEAD on its first update.
            if (m_transforms.Count > 0)
            {
                return LifeStatus.ALIVE;
            }
            else
            {
                return LifeStatus.DEAD;
            }
        }
        #endregion VIRTUAL: update

        #region FUNCTION: draw - override VirtualGameObject::draw
        public override void DrawSelf(SpriteBatch spriteBatch)
        {
            HasDrawn = true;
            base.DrawSelf(spriteBatch);
        }
        #endregion FUNCTION: draw

        #region FUNCTION: isOnCamera
        public override bool isOnCamera()
        {
            Rectangle textureRVec = getTextureArea();
            // have to consider the parallax change in scale
            if (m_mapThing != null && m_mapThing.Parallax)
            {
                // Parallax changes the drawn size, so the area grows by half the difference on
                // each side. Width 100 at parallax 1.2 gives a widthDiff of 20 and a 120-wide
                // rectangle.
                int widthDiff = (int)(textureRVec.Width * m_map.Data.Parallax - textureRVec.Width);
                int heightDiff = (int)(textureRVec.Height * m_map.Data.Parallax - textureRVec.Height);
                textureRVec.Inflate(widthDiff / 2, heightDiff / 2);
            }
            return Camera.intersectsDrawArea(textureRVec);
        }
        #endregion FUNCTION: isOnCamera

        #region FUNCTION: getDrawLocation
        protected override Vector2 getDrawLocation(Vector2 location, float zLocation)
        {
            // Screen-location effects are returned as given. The rest are converted from world
            // space, offset by any shake, and then raised on Y by their z shift scaled by the
            // camera zoom.
            if (!m_useScreenLocation)
            {
                Vector2 drawLocation = Vector2.Zero;
                if (m_mapThing != null && m_mapThing.Parallax)
                {
                    drawLocation = Functions.worldToScreenParallax(location, m_map.Data.Parallax);
                }
                else
                {
                    drawLocation = Functions.convertWorldToScreenLocation(ref location);
                }
                if (ShakeOffset != null)
                {
                    drawLocation += ShakeOffset.Offset;
                }
                drawLocation.Y -= Functions.calcZShift(zLocation) * Camera.Zoom;
                return drawLocation;
            }
            else
            {
                return location;
            }
        }
        #endregion FUNCTION: getDrawLocation

        #region FUNCTION: getDrawScale
        protected override float getDrawScale(float distanceFromCamera)
        {
            // Parallax effects ignore camera distance and draw at their own scale.
            if (m_mapThing != null && m_mapThing.Parallax)
            {
                return getScale();
            }
            else
            {
                return base.getDrawScale(distanceFromCamera);
            }
        }
        #endregion FUNCTION: getDrawScale

        #region INTERNAL FUNCTION: setZLocation
        /// <summary>
        /// Used for allowing translation transforms to descend or ascend all 3 dimensions
        /// </summary>
        /// <param name="zLocation">the new location</param>
        public void setZLocation(float zLocation)
        {
            m_zLocation = zLocation;
        }
        #endregion INTERNAL FUNCTION: setZLocation

        #region VIRTUAL FUNCTION: isOverPit
        protected override bool isOverPit()
        {
            // Every VisualFx counts as being over a pit.
            return true;
        }
        #endregion VIRTUAL FUNCTION: isOverPit

        #region FUNCTION: fallIntoBottomlessPit
        public override void fallIntoBottomlessPit()
        {
            base.fallIntoBottomlessPit();
            // After a pit fall, physics runs as a persistent event given 5f, whereas init gives it
            // the isAtRest check instead.
            World.addPersistentGameEvent(updatePhysics, 5f);
        }
        #endregion FUNCTION: fallIntoBottomlessPit

        #region OVERRIDE: drawExtents
        protected override void drawExtents(SpriteBatch spriteBatch)
        {
            // a visual FX does not need to have an extent drawn, so just leave this function empty
            // we do this to prevent the drawing of any extent, which might otherwise have been left
            // from the last time the pool was used
        }
        #endregion OVERRIDE: drawExtents

        #region FUNCTION: Dispose
        protected override void Dispose(bool disposing)
        {
            // This guard keeps a second Dispose from releasing the same instance into the pool
            // twice.
            if (IsDisposed)
            {
                return;
            }
            base.Dispose(disposing);
            // Both active and finished transforms are disposed, since an update that returned
            // early can leave entries in m_finished.
            foreach (Transform t in m_transforms)
            {
                t.Dispose();
            }
            m_transforms.Clear();
            foreach (Transform t in m_finished)
            {
                t.Dispose();
            }
            m_finished.Clear();
            // The release comes last, so the instance is fully cleared before the pool can hand it
            // out again.
            m_pool.Release(this);
        }
        #endregion FUNCTION: Dispose

        #region DATA: Offset Hacks
        /// <summary>
        /// need this list because the graphic name for 2x2 divisions is not the same as their game data name
        /// </summary>
        public static List<string> OFFSET_HACKS = new List<string>(){
            "City_Tree01",
            "Wild_Tree01",
            "Wild_Tree02",
            "Wild_Tree03a"
        };
        #endregion DATA
    }
}
