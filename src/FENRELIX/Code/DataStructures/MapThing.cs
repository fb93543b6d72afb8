/*
 * Holds one placed map object: its data type, name, world location, ID, group memberships,
 * activation lists, and the display and AI flags the map uses. Constructors apply defaults through
 * init, then setupEditorHelpers resolves texture, animation, offset, origin and ThingData when
 * running in the editor. save writes every field in a fixed order behind a version number. load
 * reads the fields back block by block, so older data keeps defaults for fields it lacks. The
 * drawing and area methods turn location, scale, offset, camera zoom and Z offset into screen
 * positions and rectangles, while a static counter shared by all instances hands out IDs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.DataStructures
{
    public class MapThing : IPackageInfo
    {
        #region Members

        /// <summary>
        /// Written first by save, and load uses it to decide which field blocks exist. Bump it
        /// together with a new block appended to both save and load.
        /// </summary>
        private const int VERSION = 35;

        private string
            m_name;

        /// <summary>
        /// Highest ID handed out or loaded so far, shared by every instance. New IDs come from
        /// incrementing it, and resetHighID sets it back to 0.
        /// </summary>
        private static int
            s_highID;

        private int
            m_id;

        /// <summary>
        /// A single group name kept alongside m_groupNames. It is saved in its own slot and
        /// re-added to the list after load.
        /// </summary>
        private string
            m_groupName;

        private Point
            m_location = Point.Zero;

        /// <summary>
        /// All groups this thing belongs to; getFirstGroupName reads entry 0.
        /// </summary>
        private List<string>
            m_groupNames = new List<string>();

        public bool
            m_flipHorizontal;

        public bool
            m_flipVertical;

        /// <summary>
        /// Saved and loaded independently of the two flip booleans; nothing here derives one from
        /// the other.
        /// </summary>
        public SpriteEffects
            m_flipEffect;

        /// <summary>
        /// Not written by save, so this starts empty after load and is only carried over by the
        /// copy constructor.
        /// </summary>
        private List<Point>
                m_targetHelpers = new List<Point>();

        /// <summary>
        /// Also not saved; only the copy constructor carries these over.
        /// </summary>
        private List<Rectangle>
            m_rectangles = new List<Rectangle>();

        public bool
                m_active = true,
                m_requiresSolidGround = true;

        /// <summary>
        /// Opposite corner of a MAP_AREA. The area spans from m_location to here in either
        /// direction.
        /// </summary>
        private Point
                m_endLocation = Point.Zero;

        public string
                m_activateOnEnterName;

        public int
                m_activateOnEnterID;

        /// <summary>
        /// The single name and ID fields above are saved in addition to these lists, so both forms
        /// survive a save and load.
        /// </summary>
        public List<string>
                m_activateOnEnterNames = new List<string>();

        public List<int>
                m_activateOnEnterIDs = new List<int>();

        public bool
                m_activateWhenSeen = true,
                m_useTargetAI = true,
                m_useMoveAI = true,
                m_useAttackAI = true;

        /// <summary>
        /// Grid squares this thing has been recorded in, so clearGridRecord can remove it from
        /// each. Not saved, and not copied by the copy constructor.
        /// </summary>
        private List<GridSquare>
            m_gridSquares = new List<GridSquare>();

        #endregion

        #region Setup

        /// <summary>
        /// Takes the next ID by pre-incrementing the shared counter; for example, a counter at 41
        /// gives ID 42.
        /// </summary>
        public MapThing(GameData.Type type, string name, Point location, string groupName)
            : this(type, name, location, groupName, ++s_highID)
        {
        }

        public MapThing(GameData.Type type, string name, Point location, string groupName, int id)
        {
            // DataType is set before init so init can choose the Flying default from it.
            DataType = type;
            m_name = name;
            m_location = location;
            // setGroupName stores the name even when it is null, leaving one null entry in the
            // group list.
            setGroupName(groupName);
            m_id = id;

            if (type == GameData.Type.MAP_AREA)
            {
                // New map areas default to a 384 by 384 box; a location of (100, 200) gives an end
                // of (484, 584).
                m_endLocation.X = m_location.X + 384;
                m_endLocation.Y = m_location.Y + 384;
            }

            init();
            // Passing false lets an animation or ThingData marked as a decal switch DrawLayer to
            // DECAL for freshly placed things.
            setupEditorHelpers(false);
        }

        public MapThing(GameData.Type type, string name, int x, int y) : this(type, name, new Point(x, y), null)
        {
        }

        /// <summary>
        /// After the field copy, the new thing gets a fresh ID from the shared counter and no grid
        /// squares. Passing true keeps the copied DrawLayer instead of switching it to DECAL.
        /// </summary>
        public MapThing(MapThing original)
        {
            // copy every field via reflection
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
            {
                // Each value is assigned directly, so any field holding a reference ends up
                // referring to the same object as in the original unless it is replaced below or
                // by setupEditorHelpers.
                field.SetValue(this, field.GetValue(original));
            }

            // the reflection copy shares the lists with the original, so they must be manually reset
            m_activateOnEnterNames = new List<string>();

            foreach (string name in original.m_activateOnEnterNames)
            {
                m_activateOnEnterNames.Add(name);
            }

            m_activateOnEnterIDs = new List<int>();

            foreach (int id in original.m_activateOnEnterIDs)
            {
                m_activateOnEnterIDs.Add(id);
            }

            // Point and Rectangle are value types, so copying the list also copies the elements.
            m_targetHelpers = new List<Point>(original.m_targetHelpers);
            m_rectangles = new List<Rectangle>(original.m_rectangles);
            // The copy starts registered in no grid squares.
            m_gridSquares = new List<GridSquare>();

            m_groupNames = new List<string>();

            foreach (string groupName in original.getGroupNames())
            {
                m_groupNames.Add(groupName);
            }

            // Overwrites the ID copied from the original, so the copy and the original don't share
            // an ID through this path.
            ++s_highID;
            m_id = s_highID;

            setupEditorHelpers(true);
        }

        /// <summary>
        /// init runs before load so any field missing from an older version keeps its default.
        /// Passing true then keeps the loaded DrawLayer.
        /// </summary>
        public MapThing(ILoadData loadData)
        {
            init();
            load(loadData);
            setupEditorHelpers(true);
        }

        /// <summary>
        /// Carries editable settings from another thing onto this one. Type, name, location, end
        /// location, ID, activation-on-enter values, m_flipEffect and IgnoreGridManager are left
        /// untouched.
        /// </summary>
        public void copyAttributes(MapThing oldThing)
        {
            // m_groupName becomes the old thing's first group, which may differ from its own
            // m_groupName. The list is copied so the two things don't share it.
            m_groupName = oldThing.getFirstGroupName();
            m_groupNames = new List<string>(oldThing.getGroupNames());
            m_active = oldThing.m_active;
            m_requiresSolidGround = oldThing.m_requiresSolidGround;
            ActivationRange = oldThing.ActivationRange;
            m_flipHorizontal = oldThing.m_flipHorizontal;
            m_flipVertical = oldThing.m_flipVertical;
            Angle = oldThing.Angle;
            RotationSpeed = oldThing.RotationSpeed;
            Color = oldThing.Color;
            Scale = oldThing.Scale;
            DrawLayer = oldThing.DrawLayer;
            OffsetZ = oldThing.OffsetZ;
            HealthFraction = oldThing.HealthFraction;
            Invulnerable = oldThing.Invulnerable;
            Friendly = oldThing.Friendly;
            SortModifier = oldThing.SortModifier;
            UseAsFx = oldThing.UseAsFx;
            Parallax = oldThing.Parallax;
            AttachToID = oldThing.AttachToID;
            HelpTextId = oldThing.HelpTextId;
            Flying = oldThing.Flying;
            m_activateWhenSeen = oldThing.m_activateWhenSeen;
            m_useTargetAI = oldThing.m_useTargetAI;
            m_useMoveAI = oldThing.m_useMoveAI;
            m_useAttackAI = oldThing.m_useAttackAI;
            DropLoot = oldThing.DropLoot;
            GiveXP = oldThing.GiveXP;
            FallIn = oldThing.FallIn;
            UseUnexploredHue = oldThing.UseUnexploredHue;
            Walkable = oldThing.Walkable;
            Wobble = oldThing.Wobble;
        }

        /// <summary>
        /// Defaults applied before any load or editor setup; obstacles and generators default to
        /// flying.
        /// </summary>
        private void init()
        {
            Color = Color.White;
            Scale = 1f;
            HealthFraction = 1f;
            DropLoot = true;
            GiveXP = true;
            Walkable = true;
            Wobble = true;

            if (DataType == GameData.Type.OBSTACLE || DataType == GameData.Type.GENERATOR)
            {
                Flying = true;
            }

            ActivationRange = 600f;
            DrawLayer = DrawLayer.GROUND;
        }

        /// <summary>
        /// Outside the editor this returns before anything is assigned, so Texture, Offset, Origin,
        /// WorldArea, ThingData and Anim keep whatever they already hold.
        /// </summary>
        private void setupEditorHelpers(bool loaded)
        {
            if (!World.IN_EDITOR)
            {
                return;
            }

            Vector2 offset = Vector2.Zero, origin = Vector2.Zero;

            GameData data = GameDataManager.getData(DataType, m_name);

            if (data != null)
            {
                string graphicName = data.getGraphicName();
                AnimationData animationData = GameDataManager.getAnimationData(graphicName);

                // When the graphic has animation data, its first frame becomes the texture and an
                // animation is created at the current location. Offset and origin come from that
                // data.
                if (animationData != null)
                {
                    Texture = animationData.getFirstFrameTexture();
                    Anim = AnimationManager.createCustom(graphicName, Functions.getVector2(m_location), 0);
                    offset = GameAssetManager.getOffset(animationData, Texture);
                    origin = GameAssetManager.getOrigin(animationData, Texture);

                    // The decal switch is skipped for loaded or copied things, so their stored
                    // DrawLayer wins.
                    if (animationData.DrawAsDecal && !loaded)
                        DrawLayer = DrawLayer.DECAL;
                }
            }

            // Fallback when no animation texture was found; getThingTexture also supplies offset
            // and origin through out parameters.
            if (Texture.IsNull)
                Texture = AssetManager.getThingTexture(this, out offset, out origin);

            Offset = offset;
            Origin = origin;

            if (!Texture.IsNull)
            {
                // WorldArea is cached here and in the location setters, and is only computed when
                // a texture was found.
                WorldArea = getWorldArea();

                // A zero origin is treated as unset and replaced by the texture centre.
                if (Origin == Vector2.Zero)
                    Origin = Functions.getCenter(Texture);
            }

            ThingData = getThingData(DataType, getName());

            // ThingData's offset is used only when nothing earlier supplied a non-zero offset.
            if (ThingData != null && Offset == Vector2.Zero)
            {
                Offset = Functions.getVector2(ThingData.Offset);

                if (ThingData.DrawAsDecal && !loaded)
                    DrawLayer = DrawLayer.DECAL;
            }
        }

        /// <summary>
        /// Returns the shared ThingData of a unit, obstacle or generator definition. Any other
        /// type, or a name with no definition, gives null.
        /// </summary>
        public static ThingData getThingData(GameData.Type type, string name)
        {
            switch (type)
            {
                case GameData.Type.UNIT:
                    UnitData unitData = GameDataManager.getUnitData(name);
                    if (unitData != null)
                        return unitData.m_thingData;
                    break;
                case GameData.Type.OBSTACLE:
                    ObstacleData obstacleData = GameDataManager.getObstacleData(name);
                    if (obstacleData != null)
                        return obstacleData.m_thingData;
                    break;
                case GameData.Type.GENERATOR:
                    GeneratorData generatorData = GameDataManager.getGeneratorData(name);
                    if (generatorData != null)
                        return generatorData.m_thingData;
                    break;
            }

            return null;
        }

        #endregion

        #region Save/Load

        /// <summary>
        /// Fields are written in exactly the order load reads them, and DrawLayer is stored by its
        /// name. Appending is the only change that keeps older data readable.
        /// </summary>
        public void save(ISaveData saveData)
        {
            saveData.saveInt(VERSION);
            saveData.saveString(DataType.ToString());
            saveData.saveString(m_name);
            saveData.saveInt(m_location.X);
            saveData.saveInt(m_location.Y);
            saveData.saveBool(m_active);
            saveData.saveBool(m_activateWhenSeen);
            saveData.saveInt(m_endLocation.X);
            saveData.saveInt(m_endLocation.Y);
            saveData.saveInt(m_id);
            saveData.saveInt(m_activateOnEnterID);
            saveData.saveString(m_activateOnEnterName);
            saveData.saveStringList(m_activateOnEnterNames);
            saveData.saveBool(m_requiresSolidGround);
            // m_groupName keeps its early slot while the full group list comes much later; load
            // relies on both positions.
            saveData.saveString(m_groupName);
            saveData.saveBool(m_useTargetAI);
            saveData.saveBool(m_useMoveAI);
            saveData.saveBool(m_useAttackAI);
            saveData.saveInt((int)m_flipEffect);
            saveData.saveBool(m_flipHorizontal);
            saveData.saveBool(m_flipVertical);
            saveData.saveIntList(m_activateOnEnterIDs);
            saveData.saveBool(DropLoot);
            saveData.saveInt(SortModifier);
            saveData.saveColor(Color);
            saveData.saveFloat(Scale);
            saveData.saveBool(UseUnexploredHue);
            saveData.saveFloat(HealthFraction);
            saveData.saveBool(Walkable);
            saveData.saveBool(Invulnerable);
            saveData.saveBool(UseAsFx);
            saveData.saveFloat(RotationSpeed);
            saveData.saveString(DrawLayer.ToString());
            saveData.saveFloat(OffsetZ);
            saveData.saveFloat(Angle);
            saveData.saveBool(FallIn);
            saveData.saveInt(AttachToID);
            saveData.saveFloat(ActivationRange);
            saveData.saveString(HelpTextId);
            saveData.saveBool(Flying);
            saveData.saveStringList(m_groupNames);
            saveData.saveBool(GiveXP);
            saveData.saveBool(Friendly);
            saveData.saveBool(Parallax);
            saveData.saveBool(IgnoreGridManager);
            saveData.saveBool(Wobble);
        }

        /// <summary>
        /// Sets the shared counter back to 0, so the next new thing gets ID 1.
        /// </summary>
        public static void resetHighID()
        {
            s_highID = 0;
        }

        /// <summary>
        /// Each block reads only if the data's version is at least its number. For example, data
        /// written at version 12 stops after the flip booleans, and every later field keeps its
        /// init or field default.
        /// </summary>
        public void load(ILoadData loadData)
        {
            // load version first
            int version = loadData.loadInt();

            if (version >= 1)
            {
                // GameDataManager.getType maps the saved type name back to the enum.
                DataType = GameDataManager.getType(loadData.loadString());
                m_name = loadData.loadString();
                m_location.X = loadData.loadInt();
                m_location.Y = loadData.loadInt();
            }
            if (version >= 2)
            {
                m_active = loadData.loadBool();
                m_activateWhenSeen = loadData.loadBool();
            }
            if (version >= 3)
            {
                m_endLocation.X = loadData.loadInt();
                m_endLocation.Y = loadData.loadInt();
            }
            if (version >= 4)
            {
                m_id = loadData.loadInt();
                // Keeps the shared counter at or above every loaded ID so new things don't reuse
                // one. For example, with the counter at 5, loading IDs 7 and then 3 leaves it at
                // 7.
                if (m_id > s_highID)
                    s_highID = m_id;
            }
            if (version >= 5)
            {
                m_activateOnEnterID = loadData.loadInt();
            }
            if (version >= 6)
            {
                m_activateOnEnterName = loadData.loadString();
            }
            if (version >= 7)
            {
                m_activateOnEnterNames = loadData.loadStringList();
            }
            if (version >= 8)
            {
                m_requiresSolidGround = loadData.loadBool();
            }
            if (version >= 9)
            {
                m_groupName = loadData.loadString();
                // Adds the saved single name to the group list, skipping null and duplicates.
                addToGroup(m_groupName);
            }
            if (version >= 10)
            {
                m_useTargetAI = loadData.loadBool();
                m_useMoveAI = loadData.loadBool();
                m_useAttackAI = loadData.loadBool();
            }
            if (version >= 11)
            {
                m_flipEffect = (SpriteEffects)loadData.loadInt();
            }
            if (version >= 12)
            {
                m_flipHorizontal = loadData.loadBool();
                m_flipVertical = loadData.loadBool();
            }
            if (version >= 13)
            {
                m_activateOnEnterIDs = loadData.loadIntList();
            }
            if (version >= 14)
            {
                DropLoot = loadData.loadBool();
            }
            if (version >= 15)
            {
                SortModifier = loadData.loadInt();
            }
            if (version >= 16)
            {
                Color = loadData.loadColor();
            }
            if (version >= 17)
            {
                Scale = loadData.loadFloat();
            }
            if (version >= 18)
            {
                UseUnexploredHue = loadData.loadBool();
            }
            if (version >= 19)
            {
                HealthFraction = loadData.loadFloat();
            }
            if (version >= 20)
            {
                Walkable = loadData.loadBool();
            }
            if (version >= 21)
            {
                Invulnerable = loadData.loadBool();
            }
            if (version >= 22)
            {
                UseAsFx = loadData.loadBool();
                RotationSpeed = loadData.loadFloat();
                // Parsing ignores case, and Enum.Parse throws if the saved name matches no
                // DrawLayer value.
                DrawLayer = (DrawLayer)Enum.Parse(typeof(DrawLayer), loadData.loadString(), true);
            }
            if (version >= 23)
            {
                OffsetZ = loadData.loadFloat();
            }
            if (version >= 24)
            {
                Angle = loadData.loadFloat();
            }
            if (version >= 25)
            {
                FallIn = loadData.loadBool();
            }
            if (version >= 26)
            {
                AttachToID = loadData.loadInt();
            }
            if (version >= 27)
            {
                ActivationRange = loadData.loadFloat();
            }
            if (version >= 28)
            {
                HelpTextId = loadData.loadString();
            }
            if (version >= 29)
            {
                Flying = loadData.loadBool();
            }
            if (version >= 30)
            {
                // The saved list replaces the one built at version 9, so m_groupName is added
                // again. A saved list [A, B] with name C ends as [A, B, C]; with name A it stays
                // [A, B].
                m_groupNames = loadData.loadStringList();
                addToGroup(m_groupName);
            }
            if (version >= 31)
            {
                GiveXP = loadData.loadBool();
            }
            if (version >= 32)
            {
                Friendly = loadData.loadBool();
            }
            if (version >= 33)
            {
                Parallax = loadData.loadBool();
            }
            if (version >= 34)
            {
                IgnoreGridManager = loadData.loadBool();
            }
            if (version >= 35)
            {
                Wobble = loadData.loadBool();
            }
        }

        #endregion

        #region Area/Location

        /// <summary>
        /// An animation decides visibility itself; otherwise the computed draw area is tested
        /// against the camera's draw area.
        /// </summary>
        public bool isOnCamera(MapData mapData)
        {
            if (Anim != null)
            {
                return Anim.isOnCamera();
            }

            return Camera.intersectsDrawArea(getDrawArea(mapData));
        }

        /// <summary>
        /// Map areas use their world box converted to the screen, and animated things use the
        /// animation's area. Everything else uses the texture size scaled by getDrawScale at
        /// getDrawLocation; for example, a 64 by 32 texture with Scale 1.5, ThingData scale 2 and
        /// zoom 0.5 becomes 96 by 48.
        /// </summary>
        public Rectangle getDrawArea(MapData mapData)
        {
            if (DataType == GameData.Type.MAP_AREA)
            {
                return Functions.worldToScreenArea(getWorldArea());
            }

            if (Anim != null)
            {
                return Anim.getDrawArea();
            }

            Vector2 location = getDrawLocation(mapData);
            float scale = getDrawScale();
            Point size = new Point();
            size.X = (int)(Texture.Width * scale);
            size.Y = (int)(Texture.Height * scale);

            return Functions.getRectangle(location, size);
        }

        /// <summary>
        /// Takes the world location converted normally, or through the map's parallax factor, then
        /// shifts it by the offset and raises it by the Z shift.
        /// </summary>
        public Vector2 getDrawLocation(MapData mapData)
        {
            Vector2 drawLocation;

            if (Parallax)
                drawLocation = Functions.worldToScreenParallax(Functions.getVector2(getLocation()), mapData.Parallax);
            else
            {
                drawLocation = Functions.getVector2(getLocation());
                drawLocation = Functions.convertWorldToScreenLocation(ref drawLocation);
            }

            float scale = Scale;
            if (ThingData != null)
                scale *= ThingData.Scale;

            if (!UseAsFx)
            {
                Vector2 offsetCorrection = Offset;
                // The offset scales with both Scale times ThingData scale and with zoom. For
                // example, offset (10, -20) with a combined scale of 2 and zoom 1.5 moves the
                // point by (30, -60).
                offsetCorrection = Vector2.Multiply(offsetCorrection, scale);
                offsetCorrection = Vector2.Multiply(offsetCorrection, Camera.Zoom);
                drawLocation = Vector2.Add(drawLocation, offsetCorrection);
            }

            // Subtracting from Y moves the sprite up the screen by the Z shift of getZLocation,
            // scaled with zoom.
            drawLocation.Y -= Functions.calcZShift(getZLocation()) * Camera.Zoom;

            return drawLocation;
        }

        public float getDrawScale()
        {
            float scale = Scale;

            // Parallax things ignore ThingData scale and camera zoom here, returning Scale alone.
            if (Parallax)
                return scale;

            if (ThingData != null)
                scale *= ThingData.Scale;

            scale *= Camera.Zoom;

            return scale;
        }

        public Vector2 getDrawOrigin()
        {
            // Names listed in VisualFx.OFFSET_HACKS draw around the texture centre when used as
            // FX, ignoring the stored origin.
            if (VisualFx.OFFSET_HACKS.Contains(m_name) && UseAsFx)
                return Functions.getCenter(Texture);

            return Origin;
        }

        /// <summary>
        /// Only map areas get a screen rectangle; every other type returns an empty rectangle at
        /// 0,0. Both corners are converted separately and normalised with Min and Abs, so the end
        /// may lie on either side of the start.
        /// </summary>
        public Rectangle getScreenArea()
        {
            Rectangle area = new Rectangle();

            if (DataType == GameData.Type.MAP_AREA)
            {
                Vector2 location = Functions.getVector2(getLocation());
                location = Functions.convertWorldToScreenLocation(ref location);
                Vector2 endLocation = Functions.getVector2(getEndLocation());
                endLocation = Functions.convertWorldToScreenLocation(ref endLocation);
                area.Width = (int)Math.Abs(location.X - endLocation.X);
                area.Height = (int)Math.Abs(location.Y - endLocation.Y);
                area.X = (int)Math.Min(location.X, endLocation.X);
                area.Y = (int)Math.Min(location.Y, endLocation.Y);
            }

            return area;
        }

        /// <summary>
        /// Map areas span from location to end location, normalised; for example, start (500, 300)
        /// and end (200, 400) give X 200, Y 300, width 300 and height 100. Backdrop flyers scale
        /// their location into backdrop space but keep the unscaled texture size. Things with
        /// ThingData polygon points use the polygon's bounding box, and the rest use the texture
        /// rectangle at their location.
        /// </summary>
        public Rectangle getWorldArea()
        {
            Rectangle area = new Rectangle();

            if (DataType == GameData.Type.MAP_AREA)
            {
                Vector2 location = Functions.getVector2(getLocation());
                Vector2 endLocation = Functions.getVector2(getEndLocation());

                area.X = (int)Math.Min(location.X, endLocation.X);
                area.Y = (int)Math.Min(location.Y, endLocation.Y);
                area.Width = (int)Math.Abs(location.X - endLocation.X);
                area.Height = (int)Math.Abs(location.Y - endLocation.Y);
            }
            else if (DataType == GameData.Type.BACKDROP_FLYER)
            {
                area.Width = Texture.Width;
                area.Height = Texture.Height;
                area.X = (int)(m_location.X * MapBackground.BackdropScale + MapBackground.BackdropStartLocation.X);
                area.Y = (int)(m_location.Y * MapBackground.BackdropScale + MapBackground.BackdropStartLocation.Y);
            }
            else if (ThingData != null && ThingData.m_points.Count > 0)
            {
                Area thingArea = Area.create(getLocationVector2(), ThingData, this);
                area = thingArea.getPolygonBoundBox();
            }
            else
            {
                // The zero offset adds nothing, so the rectangle is placed from the location
                // alone.
                Vector2 offset = Vector2.Zero;
                area = Functions.getRectangle(Functions.add(getLocation(), Functions.getPoint(offset)), Texture);
            }

            return area;
        }

        public int getID()
        {
            return m_id;
        }

        public Point getLocation()
        {
            return m_location;
        }

        public Vector2 getLocationVector2()
        {
            return Functions.getVector2(m_location);
        }

        public int getLocationX()
        {
            return m_location.X;
        }

        public int getLocationY()
        {
            return m_location.Y;
        }

        public Point getEndLocation()
        {
            return m_endLocation;
        }

        public void setEndLocation(Point point)
        {
            setEndLocation(point.X, point.Y);
        }

        /// <summary>
        /// Refreshes the cached WorldArea, which map areas derive from both corners.
        /// </summary>
        public void setEndLocation(int x, int y)
        {
            m_endLocation.X = x;
            m_endLocation.Y = y;
            WorldArea = getWorldArea();
        }

        public List<Point> getTargetHelpers()
        {
            return m_targetHelpers;
        }

        #endregion

        #region Setters

        public void setLocation(Point location)
        {
            setLocation(location.X, location.Y);
        }

        /// <summary>
        /// Every location change goes through here, so the cached WorldArea and any animation
        /// follow the new position.
        /// </summary>
        public void setLocation(int x, int y)
        {
            m_location.X = x;
            m_location.Y = y;

            WorldArea = getWorldArea();

            if (Anim != null)
            {
                Anim.setLocation(Functions.getVector2(m_location));
            }
        }

        /// <summary>
        /// Treats the stored location as the centre, using integer halves; for example, a 64 by 32
        /// area with top-left (100, 100) places the thing at (132, 116).
        /// </summary>
        public void setTopLeftLocation(Point location)
        {
            Rectangle area = getWorldArea();
            setLocation(location.X + area.Width / 2, location.Y + area.Height / 2);
        }

        public void move(Point amount)
        {
            setLocation(Functions.add(m_location, amount));
        }

        #endregion

        #region Group

        public string getName()
        {
            return m_name;
        }

        /// <summary>
        /// Gives null when the thing belongs to no group.
        /// </summary>
        public string getFirstGroupName()
        {
            if (m_groupNames.Count == 0)
                return null;

            return m_groupNames[0];
        }

        /// <summary>
        /// Returns the live list, so callers that change it change this thing's groups.
        /// </summary>
        public List<string> getGroupNames()
        {
            return m_groupNames;
        }

        public bool hasGroupName(string name)
        {
            if (m_groupNames.Contains(name))
                return true;

            return false;
        }

        /// <summary>
        /// True when any of the names is one of this thing's groups; an empty list gives false.
        /// </summary>
        public bool hasGroupName(List<string> names)
        {
            foreach (string name in names)
            {
                if (hasGroupName(name))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces all memberships with this one name; a null name is still added, unlike in
        /// addToGroup.
        /// </summary>
        public void setGroupName(string name)
        {
            m_groupName = name;
            m_groupNames.Clear();
            m_groupNames.Add(name);
        }

        /// <summary>
        /// Ignores null and names already present, so this path never adds a duplicate.
        /// </summary>
        public void addToGroup(string name)
        {
            if (name == null)
                return;

            if (m_groupNames.Contains(name))
                return;

            m_groupNames.Add(name);
        }

        public void removeFromGroup(string name)
        {
            m_groupNames.Remove(name);
        }

        #endregion

        #region Location/Height

        /// <summary>
        /// Sum of this thing's OffsetZ and its ThingData's OffsetZ, used for the draw Y shift.
        /// </summary>
        public float getZLocation()
        {
            float zOffset = OffsetZ;

            if (ThingData != null)
                zOffset += ThingData.OffsetZ;

            return zOffset;
        }

        #endregion

        public void activate()
        {
            World.activateMapThing(this);
        }

        #region Attributes

        public GameData.Type DataType { get; set; }
        public float ActivationRange { get; set; }
        public float OffsetZ { get; set; }
        public float Scale { get; set; }
        public float Angle { get; set; }
        public float RotationSpeed { get; set; }
        public Color Color { get; set; }
        public DrawLayer DrawLayer { get; set; }
        public bool UseAsFx { get; set; }
        public int AttachToID { get; set; }
        public string HelpTextId { get; set; }
        public bool Flying { get; set; }
        public float HealthFraction { get; set; }
        public bool Invulnerable { get; set; }
        public int SortModifier { get; set; }
        public bool DropLoot { get; set; }
        public bool GiveXP { get; set; }
        public bool Friendly { get; set; }
        public bool FallIn { get; set; }
        public bool UseUnexploredHue { get; set; }
        public bool Walkable { get; set; }
        public bool Wobble { get; set; }
        public bool IgnoreGridManager { get; set; }
        public bool Parallax { get; set; }

        #endregion

        #region Memory Optimizations

        /// <summary>
        /// Assigned by setupEditorHelpers in the editor, carried over by the copy constructor's
        /// field copy, and, for WorldArea, refreshed by the location setters.
        /// </summary>
        public TextureHandle Texture { get; protected set; }
        public Vector2 Offset { get; protected set; }
        public Vector2 Origin { get; protected set; }
        public Rectangle WorldArea { get; protected set; }
        public ThingData ThingData { get; protected set; }
        public Animation Anim { get; protected set; }

        #endregion

        #region Memory Leak Stuff

        /// <summary>
        /// Records a square this thing was registered in. There is no duplicate check, so the same
        /// square can appear twice.
        /// </summary>
        public void addGridSquare(GridSquare gridSquare)
        {
            m_gridSquares.Add(gridSquare);
        }

        /// <summary>
        /// Asks each recorded square to drop this thing, then forgets them all, so the record is
        /// empty afterwards.
        /// </summary>
        public void clearGridRecord()
        {
            foreach (GridSquare gridSquare in m_gridSquares)
            {
                gridSquare.removeInactiveMapThing(this);
            }

            m_gridSquares.Clear();
        }

        #endregion

        /// <summary>
        /// Things whose name contains _PlayerUnit add nothing. Otherwise the visited set stops
        /// repeat visits before the data manager adds the textures for this type and name.
        /// </summary>
        public void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            if (getName().Contains("_PlayerUnit"))
            {
                return;
            }

            if (visited.Contains(this))
            {
                return;
            }

            visited.Add(this);
            GameDataManager.getTextureNames(DataType, m_name, textures, visited);
        }
    }
}
