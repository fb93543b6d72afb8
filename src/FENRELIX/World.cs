/*
 * Runs one level of the game, mostly through static state, so only one world is live at a time. It
 * loads a map's data and turns each placed map thing into a live object. A thing is either created
 * at once or held inactive until the player comes near it or a script activates it. Each unpaused
 * frame steps the managers, the queued game events and the opacity fades. Active things are
 * indexed by id and by group name so other code can find them. A level starts with requestBegin
 * and then begin, which resets everything and shows a load screen whose callbacks run postLoad,
 * the weapon package load and beginWorld; start then marks it running, and end stores the per-map
 * State in progress data and resets again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FENRELIX.Code;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Players;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Rendering;

using Color = Microsoft.Xna.Framework.Color;

namespace FENRELIX
{
    /// <summary>
    /// Nearly every field is static and shared by all callers. The instance owns only the draw
    /// lists, the projectile manager and the render target manager, and its constructor registers
    /// the manager update order.
    /// </summary>
    public class World
    {
        public enum Status { NOT_RUNNING, RUNNING, VICTORY, DEFEAT }
        public enum BeginRequest { NONE, NORMAL, NOLOAD }

        /// <summary>
        /// Used by beginWorld as the duration of the music and game volume fade-in when a level
        /// starts.
        /// </summary>
        private static Tweakable<float> m_gameVolumeFadeTime = 3.0f;
        public static Tweakable<float> GameVolumeFadeTime
        {
            get
            {
                return m_gameVolumeFadeTime;
            }
            set
            {
                // Negative values are clamped to zero, so setting -2 gives a fade time of 0
                // seconds.
                m_gameVolumeFadeTime = MathHelper.Clamp( value, 0f, float.MaxValue );
            }
        }
        /// <summary>
        /// Holds the seconds of the last running frame, for example about 0.0167 at 60 frames per
        /// second. It is only written in update while the world is running.
        /// </summary>
        private static float m_ticksPerSecond = 0f;
        public static bool IN_EDITOR = false;

        public const int GRID_SQUARE_SIZE = 384;
        /// <summary>
        /// Kept at half of GRID_SQUARE_SIZE; changing one means changing the other.
        /// </summary>
        public const int HALF_GRID_SQUARE_SIZE = 192;

        /// <summary>
        /// Holds the per-map record of thing ids that persists between visits.
        /// ProgressManager.getWorldState hands it to postLoad and recordWorldState takes it back in
        /// end. DeadThings stops createThing from rebuilding a thing. ActivatedThings lets
        /// createMapThings restore a thing as already active. ExploredTiles is replayed through
        /// Terrain.exploreTiles.
        /// </summary>
        public class State
        {
            /// <summary>
            /// This is only the starting capacity; the lists grow past 1024 entries when needed.
            /// </summary>
            const int DEFAULT_SIZE = 1024;
            public string MapName { get; private set; }
            public List<int> ActivatedThings { get; private set; }
            public List<int> DeadThings { get; private set; }
            public List<int> ExploredTiles { get; private set; }
            public GeneratorManager GeneratorManager { get; private set; }

            public State( string mapName )
            {
                MapName = mapName;
                ActivatedThings = new List<int>( DEFAULT_SIZE );
                DeadThings = new List<int>( DEFAULT_SIZE );
                ExploredTiles = new List<int>( DEFAULT_SIZE );
                GeneratorManager = new GeneratorManager();
            }
            public void clear()
            {
                DeadThings.Clear();
                ActivatedThings.Clear();
                ExploredTiles.Clear();
            }
            /// <summary>
            /// Writes a version number, the map name, a timestamp, the three id lists and then the
            /// generator manager. load must read them back in exactly this order.
            /// </summary>
            public void save( ISaveData saveData )
            {
                int saveVersion = 1;
                saveData.saveInt( saveVersion );
                saveData.saveString( MapName );
                // Stored as a file-time long; load reads it and throws it away.
                saveData.saveLong( DateTime.Now.ToFileTime() );
                if ( MapName != "ProtoTown03" )
                {
                    clear();
                }
                saveData.saveIntList( ActivatedThings );
                saveData.saveIntList( DeadThings );
                saveData.saveIntList( ExploredTiles );
                GeneratorManager.save( saveData );
            }
            /// <summary>
            /// A version below 1 leaves every field, including MapName, unchanged. The generator
            /// manager is loaded against World.getMap, so the world's current map is the one it is
            /// bound to.
            /// </summary>
            public void load( ILoadData loadData )
            {
                int saveVersion = loadData.loadInt();
                if ( saveVersion >= 1 )
                {
                    MapName = loadData.loadString();
                    loadData.loadLong(); //last time map was saved.
                    ActivatedThings = loadData.loadIntList();
                    DeadThings = loadData.loadIntList();
                    ExploredTiles = loadData.loadIntList();
                    GeneratorManager.load( loadData, getMap() );
                }
            }

            /// <summary>
            /// Lets the given manager record its plot states first and then keeps that live
            /// manager, so the stored state and the world share one object. end calls this.
            /// </summary>
            public void recordGenerators( GeneratorManager generatorManager )
            {
                generatorManager.recordPlotSates();
                GeneratorManager = generatorManager;
            }
        }

        static bool m_running = false;
        static bool m_paused = false;
        /// <summary>
        /// Counts the paused updates left before update unpauses by itself. Zero means the pause
        /// has no time limit.
        /// </summary>
        static int m_pauseForFrames = 0;
        /// <summary>
        /// Zero means no level is in progress. start sets it to 1, each unpaused update adds one,
        /// and reset puts it back to 0.
        /// </summary>
        static int m_frame = 0;
        /// <summary>
        /// Counts only the frames that were simulated. m_elapsedTimeWithPause below counts every
        /// running frame, paused or not.
        /// </summary>
        static float m_elapsedTime = 0f;
        static float m_elapsedTimeWithPause = 0f;
        /// <summary>
        /// Null between levels. postLoad sets it, and createThing, makeDeathPermanent and
        /// trackExploredTile read it without a null check.
        /// </summary>
        static State m_state = null;

        private const int EVENT_COUNT = 256;
        /// <summary>
        /// New events wait here and join m_gameEvents only at the start of updateGameEvents. This
        /// way an event callback that adds another event never changes the list being enumerated.
        /// </summary>
        private static List<GameEvent> s_eventsToAdd = new List<GameEvent>();
        private static List<GameEvent> m_gameEvents = new List<GameEvent>( EVENT_COUNT );
        /// <summary>
        /// Cancelled and finished events are collected here. They are removed and disposed only
        /// after every event has been updated.
        /// </summary>
        private static List<GameEvent> s_eventsToDelete = new List<GameEvent>();
        private static HashSet<Thing> s_updateOpacity = new HashSet<Thing>();
        /// <summary>
        /// Set by reset so that running events are disposed on the next updateGameEvents call
        /// rather than in the middle of an update.
        /// </summary>
        private static bool s_clearGameEvents = false;

        /// <summary>
        /// Map things not yet created, keyed by id. A thing that needs solid ground is also
        /// registered with GridManager. All others have their id put in m_inactiveIds, which is
        /// polled every frame.
        /// </summary>
        static Dictionary<int, MapThing> m_inactiveMapThings = new Dictionary<int, MapThing>( 2400 );
        static List<int> m_inactiveIds = new List<int>( EVENT_COUNT );
        /// <summary>
        /// The id index and the group index used by the query functions. Both are filled by
        /// addActiveMapThing and addToGroup and emptied by reset.
        /// </summary>
        static Dictionary<int, Thing> m_activeMapThings = new Dictionary<int, Thing>( 2400 );
        static Dictionary<string, List<Thing>> m_activeMapThingGroups = new Dictionary<string, List<Thing>>( 64 );

        static Map m_map;
        /// <summary>
        /// Highest id in use. createMapThings raises it to the largest map id, and retrieveNextId
        /// increments before returning.
        /// </summary>
        static int s_highId = -1;
        /// <summary>
        /// Written by requestBegin and read by begin.
        /// </summary>
        static string m_nextMap;

        //Managers
        ProjectileManager m_projectileManager;
        static LootManager m_lootManager;
        static ObstacleManager m_osbtacleManager;
        /// <summary>
        /// The order of this list sets both the update order in update and the gather order in
        /// Draw.
        /// </summary>
        static List<ThingManager> m_thingManagers = new List<ThingManager>();
        static ThingManager m_thingManager = new ThingManager();
        static UnitManager m_unitManager = new UnitManager();
        static AnimationManager m_animationManager = new AnimationManager();
        static GeneratorManager m_generatorManager = new GeneratorManager();
        static SpawnPointManager m_spawnPointManager = new SpawnPointManager();
        static MapAreaManager m_mapAreaManager = new MapAreaManager();
        static DamageFieldManager m_damageFieldManager = new DamageFieldManager();

        /// <summary>
        /// Scratch list for deferring removal. Removing entries from m_inactiveMapThings while a
        /// foreach runs over it would throw InvalidOperationException.
        /// </summary>
        static List<MapThing> s_mapThingsToDelete = new List<MapThing>();

        /// <summary>
        /// -1 means the player has not died since the last reset. Otherwise it holds the elapsed
        /// time of the first frame the death was seen.
        /// </summary>
        private static float m_timeDefeated = -1f;

        RenderTargetManager m_renderTargetManager;
        /// <summary>
        /// Read by begin and set back to NONE by reset, which is why begin copies it before
        /// resetting.
        /// </summary>
        static BeginRequest m_beginRequest = BeginRequest.NONE;

        public static DateTime m_lastTimeLoaded = DateTime.Now;

        /// <summary>
        /// Managers that need the map are built here; the others are static and built once. The
        /// list additions fix the per-frame update order.
        /// </summary>
        public World( Map map, RenderTargetManager renderTargetManager )
        {
            m_map = map;
            m_renderTargetManager = renderTargetManager;

            m_projectileManager = new ProjectileManager( map );
            m_lootManager = new LootManager( map );
            m_osbtacleManager = new ObstacleManager( map );
            //Register managers in the order of the updates we want.
            m_thingManagers.Add( m_thingManager );
            m_thingManagers.Add( m_unitManager );
            m_thingManagers.Add( m_osbtacleManager );
            m_thingManagers.Add( m_generatorManager );
            m_thingManagers.Add( m_spawnPointManager );
            m_thingManagers.Add( m_mapAreaManager );
            m_thingManagers.Add( m_lootManager );
            m_thingManagers.Add( m_projectileManager );
            m_thingManagers.Add( m_damageFieldManager );

            // One list per draw layer, indexed by (int)DrawLayer, so every DrawLayer value must be
            // below 10.
            m_drawLists = new List<Thing>[10];
            m_animDrawLists = new List<Animation>[10];
            for ( int i = 0; i < 10; ++i )
            {
                m_drawLists[i] = new List<Thing>();
                m_animDrawLists[i] = new List<Animation>();
            }

            TutorialManager.init( map );
        }

        /// <summary>
        /// Reads either the binary or the XML form of the map, depending on
        /// ConfigOptions.BinaryMapFiles.
        /// </summary>
        public static MapData loadMapData( string fullMapName )
        {
            MapData mapData = new MapData();
            if ( ConfigOptions.BinaryMapFiles )
                mapData.loadBinary( fullMapName );
            else
                mapData.loadXML( fullMapName );
            return mapData;
        }

        //create a map thing from a MapData
        static void createThing( MapThing mapThing, MapData mapData )
        {
            // A thing whose id is in DeadThings is never rebuilt. Any other thing has its id added
            // to ActivatedThings once, with Contains preventing duplicates, so a later visit can
            // restore it as active.
            int id = mapThing.getID();
            if ( m_state.DeadThings.Contains( id ) )
            {
                return;
            }

            if ( !m_state.ActivatedThings.Contains( id ) )
            {
                m_state.ActivatedThings.Add( id );
            }
            // The effect path wins over the data type for every type except map areas, so an
            // obstacle flagged UseAsFx becomes a VisualFx.
            if ( mapThing.UseAsFx && mapThing.DataType != GameData.Type.MAP_AREA )
            {
                VisualFx fx = VisualFxFactory.createMapFx( mapThing, m_map );
                // Only an effect that is not attached to another thing is placed on the map. Its
                // grid inflation comes from obstacle data of the same name and stays 1 when there
                // is none.
                if ( mapThing.AttachToID <= 0 )
                {
                    float inflation = 1;
                    ObstacleData obstacleData = GameDataManager.getObstacleData( mapThing.getName() );
                    if ( obstacleData != null )
                    {
                        inflation = obstacleData.GridAreaInflation;
                    }
                    m_map.addVisualFx( fx, inflation );
                }
                addActiveMapThing( fx );
            }
            else if ( mapThing.DataType == GameData.Type.OBSTACLE )
            {
                addActiveMapThing( ObstacleManager.create( mapThing, m_map ) );
            }
            else if ( mapThing.DataType == GameData.Type.GENERATOR )
            {
                addActiveMapThing( GeneratorManager.create( mapThing, m_map ) );
            }
            else if ( mapThing.DataType == GameData.Type.SPAWN_POINT )
            {
                // Spawn point data comes from the map's own data, not from GameDataManager.
                SpawnPointData data = mapData.getSpawnPointData( mapThing.getName() );
                Vector2 loc = Functions.getVector2( mapThing.getLocation() );
                SpawnPoint spawnPoint = new SpawnPoint( data, mapThing, loc, m_map );
                SpawnPointManager.add( spawnPoint );
                addActiveMapThing( spawnPoint );
            }
            else if ( mapThing.DataType == GameData.Type.LOOT )
            {
                // One loot placement can give several Loot things, and each one is indexed.
                List<Loot> loot = LootManager.create( mapThing, 0 );
                foreach ( Loot l in loot )
                {
                    addActiveMapThing( l );
                }
            }
            else if ( mapThing.DataType == GameData.Type.MAP_AREA )
            {
                // A map area is registered in three places: its manager, the grid and the active
                // index.
                MapArea area = new MapArea( mapThing, m_map );
                MapAreaManager.add( area );
                GridManager.registerMapArea( area );
                addActiveMapThing( area );
            }
            else if ( mapThing.DataType == GameData.Type.UNIT )
            {
                UnitData unitData = GameDataManager.getUnitData( mapThing.getName() );
                if ( unitData.PlayerControlled )
                {
                    addActiveMapThing( UnitManager.createPlayerUnit( unitData, mapThing, m_map ) );
                }
                else
                {
                    addActiveMapThing( UnitManager.createEnemyUnit( unitData, Functions.getVector2( mapThing.getLocation() ), new LevelModifiers(), mapThing, m_map ) );
                }
                // The first player-owned unit found while PlayerStartLocation is still
                // Vector2.Zero sets it. A unit placed exactly at the origin leaves it at zero, so
                // a later one can overwrite it.
                if ( unitData.PlayerOwned && PlayerStartLocation == Vector2.Zero )
                {
                    PlayerStartLocation = Functions.getVector2( mapThing.getLocation() );
                }
            }
        }

        //This is the list used for most runtime referencing of things in the query by id or group functions
        public static void addActiveMapThing( Thing thing )
        {
            // Null is ignored, so callers can pass a factory result straight in.
            if ( thing == null )
                return;

            MapThing mapThing = thing.getMapThing();
            if ( mapThing != null )
            {
                // For a repeated id the id index keeps the first thing. The group lists, however,
                // get the thing appended on every call.
                if ( !m_activeMapThings.ContainsKey( mapThing.getID() ) )
                {
                    m_activeMapThings.Add( mapThing.getID(), thing );
                }
                foreach ( string groupName in mapThing.getGroupNames() )
                {
                    List<Thing> group;
                    m_activeMapThingGroups.TryGetValue( groupName, out group );
                    if ( group != null )
                    {
                        group.Add( thing );
                    }
                    else
                    {
                        group = new List<Thing>();
                        group.Add( thing );
                        m_activeMapThingGroups.Add( groupName, group );
                    }
                }
            }
            else
            {
                // A thing with no MapThing is indexed only under its own name as a group and
                // cannot be found by id.
                string name = thing.getName();
                List<Thing> group;
                m_activeMapThingGroups.TryGetValue( name, out group );
                if ( group != null )
                {
                    group.Add( thing );
                }
                else
                {
                    group = new List<Thing>();
                    group.Add( thing );
                    m_activeMapThingGroups.Add( name, group );
                }
            }
        }

        /// <summary>
        /// Takes the thing out of both inactive containers and clears its grid record. List.Remove
        /// on a missing id does nothing, so grid-registered things with no entry in inactiveIds are
        /// handled too.
        /// </summary>
        static void removeInactiveThing( MapThing mapThing, Dictionary<int, MapThing> inactiveMapThings, List<int> inactiveIds )
        {
            int id = mapThing.getID();
            inactiveMapThings.Remove( id );
            inactiveIds.Remove( id );
            mapThing.clearGridRecord();
        }

        /// <summary>
        /// Matches inactive things by group name or id. When the drawn time is positive, each match
        /// is scheduled at a growing offset instead of being created now. For example, draws of 1.4
        /// and then 1.7 schedule the first match at 1.4 seconds and the next at 3.1 seconds.
        /// Delayed matches stay in the inactive containers until their callback runs.
        /// </summary>
        public static void activateMapThings( List<string> groupNames, List<int> ids, float minInterval, float maxInterval )
        {
            s_mapThingsToDelete.Clear();
            float totalTime = (float)RandomMath.RandomDouble( minInterval, maxInterval );
            foreach ( KeyValuePair<int, MapThing> pair in m_inactiveMapThings )
            {
                MapThing mapThing = pair.Value;
                if ( mapThing.hasGroupName( groupNames ) || ids.Contains( mapThing.getID() ) )
                {
                    if ( totalTime > 0 )
                    {
                        addDelayedGameEvent( totalTime, mapThing.activate );
                        totalTime += (float)RandomMath.RandomDouble( minInterval, maxInterval );
                    }
                    else
                    {
                        // Immediate activation marks the thing active before building it. Removal
                        // from the containers waits until the dictionary loop has finished.
                        mapThing.m_active = true;
                        createThing( mapThing, m_map.Data );
                        s_mapThingsToDelete.Add( mapThing );
                    }
                }
            }
            foreach ( MapThing mapThing in s_mapThingsToDelete )
            {
                removeInactiveThing( mapThing, m_inactiveMapThings, m_inactiveIds);
            }
            s_mapThingsToDelete.Clear();
        }

        /// <summary>
        /// Activates a single thing straight away. No deferral is needed because nothing is being
        /// enumerated here.
        /// </summary>
        public static void activateMapThing( MapThing mapThing )
        {
            mapThing.m_active = true;
            createThing( mapThing, m_map.Data );
            removeInactiveThing( mapThing, m_inactiveMapThings, m_inactiveIds);
        }

        //adds to the lookup lists, not the individual thing group lists.
        public static void addToGroup( int id, string groupName, Thing thing )
        {

            // An inactive thing gets only the name on its MapThing; its group entry is built
            // later, when addActiveMapThing reads the group names on activation. If thing is
            // passed in, the id lookup is skipped, and if neither gives a thing, nothing happens.
            if ( m_inactiveMapThings.ContainsKey( id ) )
            {
                MapThing mapThing = null;
                if ( m_inactiveMapThings.TryGetValue( id, out mapThing ) ) 
                {
                    mapThing.addToGroup(groupName);
                }
            }
            else if ( thing != null || m_activeMapThings.TryGetValue(id, out thing))
            {
                thing.addToGroup(groupName);
                List<Thing> groups;
                m_activeMapThingGroups.TryGetValue(groupName, out groups);
                if ( groups != null )
                {
                    groups.Add( thing );
                }
                else
                {
                    groups = new List<Thing>();
                    groups.Add(thing);
                    m_activeMapThingGroups.Add( groupName, groups );
                }

            }
        }

        public static void removeFromGroup( int id, string groupName )
        {

            // Mirrors addToGroup, but an active thing is found only by id. An emptied group list
            // stays in the index.
            if ( m_inactiveMapThings.ContainsKey( id ) )
            {
                MapThing mapThing = null;
                if ( m_inactiveMapThings.TryGetValue(id, out mapThing))
                {
                    mapThing.removeFromGroup(groupName);
                }
            }
            else
            {
                Thing thing = null;
                if (m_activeMapThings.TryGetValue(id, out thing))
                {
                    thing.removeFromGroup(groupName);
                    List<Thing> groups;
                    m_activeMapThingGroups.TryGetValue(groupName, out groups);
                    if (groups != null) { groups.Remove(thing); }

                }
            }
        }

        public static void onDeleted( Thing thing )
        {
            // Only things with a MapThing are removed from the indexes here, by id and by each
            // group name on their MapThing.
            MapThing mapThing = thing.getMapThing();
            if ( mapThing != null )
            {
                m_activeMapThings.Remove( mapThing.getID() );
                foreach ( string name in mapThing.getGroupNames() )
                {
                    List<Thing> group;
                    m_activeMapThingGroups.TryGetValue( name, out group );
                    if ( group != null )
                    {
                        group.Remove( thing );
                    }
                }
            }
        }

        /// <summary>
        /// Adds into the caller's set: first the things found by id, skipping ids with no active
        /// thing, then every member of each named group that exists.
        /// </summary>
        public static void getActiveMapThings( List<string> groupNames, List<int> ids, PooledSet<Thing> things )
        {
            foreach ( int id in ids )
            {
                Thing thing = getActiveMapThing( id );
                if ( thing != null )
                {
                    things.Add( thing );
                }
            }

            foreach ( string name in groupNames )
            {
                List<Thing> group = getActiveMapThingGroup( name );
                if ( group != null )
                {
                    foreach ( Thing thing in group )
                    {
                        things.Add( thing );
                    }
                }
            }
        }
        /// <summary>
        /// Returns null when the id has no active thing, including when it is still inactive.
        /// </summary>
        public static Thing getActiveMapThing( int id )
        {
            Thing thing = null;
            m_activeMapThings.TryGetValue( id, out thing );
            return thing;
        }
        /// <summary>
        /// Returns the live list, not a copy, or null for an unknown group.
        /// </summary>
        public static List<Thing> getActiveMapThingGroup( string name )
        {
            List<Thing> things = null;
            m_activeMapThingGroups.TryGetValue( name, out things );
            return things;
        }

        public Status update( GameTime gameTime )
        {
            // Seconds of this frame. The early return leaves m_ticksPerSecond at the last running
            // frame's value.
            float ticksPerSecond = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if ( !m_running )
            {
                return Status.NOT_RUNNING;
            }
            m_ticksPerSecond = ticksPerSecond;
            // Called for its side effect, which is stamping m_timeDefeated the first time the
            // player is found dead.
            isDefeated();

            if ( !PlayerManager.areAllPlayersConnected() )
            {
                PauseMenuScreen pauseDialog = new PauseMenuScreen( App.getScreenManager(), null );
                App.getScreenManager().AddScreen( pauseDialog );
            }

            // Runs the simulation when unpaused, or exactly once per stepFrame call while paused,
            // because the step flag is cleared before anything else.
            if ( !m_paused || m_stepFrame )
            {
                m_stepFrame = false;

                PlayerManager.update( ticksPerSecond );
                m_elapsedTime += ticksPerSecond;
                m_frame++;

                // Inactive things are checked before the managers update, and game events run
                // after the map update and before the camera.
                updateInactiveThings( ticksPerSecond );
                foreach ( ThingManager mgr in m_thingManagers )
                {
                    mgr.update( ticksPerSecond );
                }
 
                m_animationManager.update( ticksPerSecond );
                m_map.update( ticksPerSecond );
                updateGameEvents();
                Camera.update( ticksPerSecond );
                ScriptManager.update( ticksPerSecond );

                App.getBackgroundFlyers().Update( gameTime );
                App.getForegroundFlyers().Update( gameTime );

                GlobalEffectManager.update( ticksPerSecond );

                QuestManager.update( ticksPerSecond );
            }
            else
            {
                // The paused branch counts down pauseForFrames. After pauseForFrames(3), three
                // updates are skipped, the third one unpauses, and the fourth simulates. A frame
                // taken through stepFrame does not use up the count.
                updateBuffers();
                if ( m_pauseForFrames > 0 )
                {
                    m_pauseForFrames--;
                    if ( m_pauseForFrames == 0 )
                    {
                        m_paused = false;
                    }
                }
            }
            // Grows on every running update, paused or not. m_elapsedTime grows only on simulated
            // frames.
            m_elapsedTimeWithPause += ticksPerSecond;
            return Status.RUNNING;
        }

        /// <summary>
        /// Every add method below only queues the event. An event queued before updateGameEvents
        /// runs in a frame is updated that same frame, and one queued from inside an event update
        /// waits until the next frame.
        /// </summary>
        public static void addDelayedGameEvent( float delay, DelayedGameEvent.Callback callback )
        {
            DelayedGameEvent gameEvent = DelayedGameEvent.create( delay, callback );
            s_eventsToAdd.Add( gameEvent );
        }

        public static void addDelayedGameEvent( float delay, DelayedGameEvent.CallbackWithObject callback, object obj )
        {
            DelayedGameEvent gameEvent = DelayedGameEvent.create( delay, callback, obj );
            s_eventsToAdd.Add( gameEvent );
        }

        public static void addPersistentGameEvent( Action update, Func<bool> isFinished )
        {
            PersistentGameEvent gameEvent = PersistentGameEvent.create(update, isFinished);
            s_eventsToAdd.Add( gameEvent );
        }

        public static void addPersistentGameEvent(Action update, float duration)
        {
            PersistentGameEvent gameEvent = PersistentGameEvent.create(update, duration);
            s_eventsToAdd.Add(gameEvent);
        }

        /// <summary>
        /// The event is returned so the caller can later pass it to cancelGameEvent.
        /// </summary>
        public static GameEvent addTriggeredGameEvent( TriggeredGameEvent.Trigger trigger, TriggeredGameEvent.Callback callback )
        {
            TriggeredGameEvent gameEvent = TriggeredGameEvent.create( trigger, callback );
            s_eventsToAdd.Add( gameEvent );
            return gameEvent;
        }

        /// <summary>
        /// Removal is deferred. An event still waiting in s_eventsToAdd is merged, updated once and
        /// then removed in the same updateGameEvents pass.
        /// </summary>
        public static void cancelGameEvent( GameEvent gameEvent )
        {
            s_eventsToDelete.Add( gameEvent );
        }

        /// <summary>
        /// The set ignores a second add of the same thing, so it is updated once per frame.
        /// </summary>
        public static void addOpacityUpdate(Thing thing)
        {
            s_updateOpacity.Add(thing);
        }
        public static void removeOpacityUpdate(Thing thing)
        {
            s_updateOpacity.Remove(thing);
        }

        void updateGameEvents()
        {
            // The deferred clear runs first, so events queued after a reset survive while the old
            // running ones are disposed.
            if ( s_clearGameEvents )
            {
                // Dispose (send back to the pool) all of the normal game
                // events just so we can more easily catch game event
                // leaks when in debug mode.
                foreach ( GameEvent gameEvent in m_gameEvents )
                {
                    gameEvent.Dispose();
                }
                m_gameEvents.Clear();
                s_clearGameEvents = false;

                s_updateOpacity.Clear();

                TriggeredGameEvent.logPoolStats();
                PersistentGameEvent.logPoolStats();
                DelayedGameEvent.logPoolStats();
            }

            foreach ( GameEvent gameEvent in s_eventsToAdd )
            {
                m_gameEvents.Add( gameEvent );
            }
            s_eventsToAdd.Clear();
            // Each event updates once. Those that report DEAD are queued for removal rather than
            // removed, which keeps the enumeration valid.
            foreach ( GameEvent gameEvent in m_gameEvents )
            {
                LifeStatus status = gameEvent.update();
                if ( status == LifeStatus.DEAD )
                {
                    s_eventsToDelete.Add( gameEvent );
                }
            }
            foreach ( GameEvent gameEvent in s_eventsToDelete )
            {
                m_gameEvents.Remove( gameEvent );

                // WARNING: Once Dispose() is called on a game
                // event, it's no longer valid.  Don't track it
                // or use it anywhere else after this point.
                gameEvent.Dispose();
            }
            s_eventsToDelete.Clear();

            // Finished things are collected in a pooled list and removed afterwards, because the
            // HashSet cannot change while it is being enumerated.
            using ( PooledList<Thing> thingsDoneUpdatingOpacity = PooledList<Thing>.create() )
            {
                foreach ( Thing thing in s_updateOpacity )
                {
                    // updateOpacity returns true when the opacity isn't updating anymore 
                    if ( thing.updateOpacity() )
                    {
                        thingsDoneUpdatingOpacity.Add( thing );
                    }
                }
                foreach ( Thing thing in thingsDoneUpdatingOpacity )
                {
                    s_updateOpacity.Remove( thing );
                }
            }
        }

        void updateInactiveThings( float ticksPerSecond )
        {
            using ( PerfMarker perf = new PerfMarker( PerfTimerManager.InactiveUpdateTimer ) )
            {
                // Nothing is activated until PlayerManager.hasAnyPlayerMoved is true. After that,
                // only the grid square under the first player unit is scanned for grid-registered
                // things.
                if ( !PlayerManager.hasAnyPlayerMoved() )
                {
                    return;
                }
                PlayerUnit playerUnit = PlayerManager.getFirstPlayerUnit();
                if ( playerUnit == null )
                {
                    return;
                }
                Vector2 playerLocation = playerUnit.getLocation();
                GridSquare square = GridManager.getGridSquare( playerLocation );
                if ( square == null )
                {
                    return;
                }
                // Applies the same attachment and range tests as canActivate, but without its
                // frame check.
                foreach ( MapThing mapThing in square.getInactiveMapThings() )
                {
                    if ( mapThing.m_active )
                    {
                        if ( mapThing.AttachToID > 0 && getActiveMapThing( mapThing.AttachToID ) == null )
                        {
                            continue;
                        }
                        if ( mapThing.m_requiresSolidGround && Functions.distanceSqrd( mapThing.getLocationVector2(), playerLocation ) > Functions.sqr( mapThing.ActivationRange ) )
                        {
                            continue;
                        }
                        createThing( mapThing, m_map.Data );
                        s_mapThingsToDelete.Add( mapThing );
                    }
                }

                // Things that do not need solid ground are tested with canActivate every frame,
                // whatever the player's position.
                foreach ( int id in m_inactiveIds )
                {
                    MapThing mapThing = m_inactiveMapThings[id];
                    if ( !canActivate( mapThing ) )
                    {
                        continue;
                    }
                    createThing( mapThing, m_map.Data );
                    s_mapThingsToDelete.Add( mapThing );
                }

                foreach ( MapThing mapThing in s_mapThingsToDelete )
                {
                    removeInactiveThing( mapThing, m_inactiveMapThings, m_inactiveIds );
                }
                s_mapThingsToDelete.Clear();
            }
        }

        /// <summary>
        /// A thing can activate only when it is flagged active and any thing it attaches to is
        /// already live. A thing that needs solid ground also needs a player unit, a frame above 1,
        /// and a distance within range. With ActivationRange 500 and an offset of (300, 400), the
        /// squared distance is 250000, which is not above 500 squared, so the thing activates.
        /// </summary>
        static bool canActivate( MapThing mapThing )
        {
            if ( !mapThing.m_active )
            {
                return false;
            }

            if ( mapThing.AttachToID > 0 && getActiveMapThing( mapThing.AttachToID ) == null )
            {
                return false;
            }

            if ( mapThing.m_requiresSolidGround )
            {
                PlayerUnit playerUnit = PlayerManager.getFirstPlayerUnit();
                if ( playerUnit == null || getFrame() <= 1 ) // HACK: Firstframe equip not working correctly
                {
                    return false;
                }
                if ( Functions.distanceSqrd( mapThing.getLocationVector2(), playerUnit.getLocation() ) > Functions.sqr( mapThing.ActivationRange ) )
                {
                    return false;
                }
            }
            return true;
        }

        public static bool hasInactiveThing()
        {
            return m_inactiveMapThings.Count > 0;
        }

        /// <summary>
        /// Counts only unit placements that are not player controlled.
        /// </summary>
        public static bool hasInactiveEnemyUnit()
        {
            foreach ( KeyValuePair<int, MapThing> pair in m_inactiveMapThings )
            {
                MapThing mapThing = pair.Value;
                if ( mapThing.DataType != GameData.Type.UNIT )
                {
                    continue;
                }
                UnitData data = GameDataManager.getUnitData( mapThing.getName() );
                if ( data.PlayerControlled )
                {
                    continue;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// True as soon as any inactive placement is a spawn point.
        /// </summary>
        public static bool hasInactiveSpawnPoint()
        {
            foreach ( KeyValuePair<int, MapThing> pair in m_inactiveMapThings )
            {
                if ( pair.Value.DataType == GameData.Type.SPAWN_POINT )
                {
                    return true;
                }
            }
            return false;
        }

        public static bool isDefeated()
        {
            // Only the first player's unit is checked. onPlayerDeath runs once per level because
            // m_timeDefeated stays set until reset.
            Unit player = PlayerManager.getPlayer().getUnit();
            if ( player != null && !player.isAlive() )
            {
                if ( m_timeDefeated < 0 )
                {
                    onPlayerDeath();
                }
                return true;
            }
            return false;
        }

        private static void onPlayerDeath()
        {
            m_timeDefeated = World.getElapsedTime();
        }

        static void reset()
        {
            // Clears the level state, the indexes and every subsystem. Events already queued are
            // disposed now, and running events are disposed on the next updateGameEvents call
            // through s_clearGameEvents. m_state is dropped through clearState, and the frame goes
            // back to 0, so isInProgress becomes false.
            AudioManager.MusicFadeOut(1);
            AudioManager.fadeOut(1);

            PlayerStartLocation = Vector2.Zero;
            clearState();
            s_highId = -1;
            m_frame = 0;
            m_elapsedTime = 0;
            m_elapsedTimeWithPause = 0;
            m_timeDefeated = -1;
            m_beginRequest = BeginRequest.NONE;
            m_inactiveMapThings.Clear();
            m_inactiveIds.Clear();
            m_activeMapThings.Clear();
            m_activeMapThingGroups.Clear();
            foreach ( ThingManager manager in m_thingManagers )
            {
                manager.reset();
            }
            ThingManager.clearUseable();
            s_clearGameEvents = true;
            foreach ( GameEvent gameEvent in s_eventsToAdd )
            {
                gameEvent.Dispose();
            }
            s_eventsToAdd.Clear();
            World.unpause();
            m_map.reset();
            PlayerManager.onWorldReset();
            CursorManager.onWorldReset();
            GridManager.reset();
            TutorialManager.reset();
            Debug.onWorldReset();
            GameplayScreen.getInGameUI().onWorldReset();
            Camera.reset();
            ScriptManager.reset();

            Terrain.reset();
            App.getBackgroundFlyers().Reset();
            App.getForegroundFlyers().Reset();
            GlobalEffectManager.reset();
            m_animationManager.reset();
            PooledStringBuilder.logPoolStats();

            // Pool statistics are logged above before the pools are cleared here.
            PoolManager.clear();
            App.getFullscreenBloom().reset();
            App.getLightComponent().reset();
        }

        static void loadWeaponPackage( MapData mapData )
        {
            // A map flagged NoWeapons skips weapon loading and begins right away.
            if ( mapData.NoWeapons )
            {
                beginWorld( mapData.m_name );
                return;
            }

            IAssetManager assman = AssetManager.Instance;
            assman.setCurrentContentManager( CMID.WEAPON_LOADOUT );
            PlayerUnit playerUnit = PlayerManager.getFirstPlayerUnit();

            Weapon.SlotType[] loadoutsToLoad;                           // what loadouts we're actually going to load
            HashSet<String> weaponsToLoad = new HashSet<string>();      // will keep track of the weapons in the loadouts

            // Maps where seeds can be planted load only the equipped move weapon. They also load
            // every move weapon that an upgrade rank can grant through PickupWeapon.
            if ( !mapData.CanPlantSeeds )
            {
                loadoutsToLoad = new Weapon.SlotType[] { Weapon.SlotType.PRIMARY, Weapon.SlotType.SECONDARY, Weapon.SlotType.MOVE, Weapon.SlotType.CONSUMABLE, Weapon.SlotType.SPECIAL, Weapon.SlotType.DEFENSE };
            }
            else
            {
                // if you can plant seeds, only load move loadouts
                loadoutsToLoad = new Weapon.SlotType[] { Weapon.SlotType.MOVE };

                // also, load up all the move loadouts you can buy from a trainer
                HashSet<String> tempWeaponsToLoad = new HashSet<string>();
                foreach ( UpgradeData up in playerUnit.getData().Upgrades )
                {
                    foreach ( UpgradeData.Rank rank in up.m_ranks )
                    {
                        foreach ( UpgradeData.Rank.Change change in rank.m_changes )
                        {
                            if ( change.m_type == AttributeType.PickupWeapon &&
                                GameDataManager.getWeaponData( change.m_newValue ).SlotType == Weapon.SlotType.MOVE )
                            {
                                tempWeaponsToLoad.Add( change.m_newValue );
                            }
                        }
                    }
                }
                foreach ( string w in tempWeaponsToLoad )
                {
                    weaponsToLoad.Add( w );
                }
            }

            // load up all the currently equipped weapons
            foreach ( Weapon.SlotType slotType in loadoutsToLoad )
            {
                Weapon currentWeapon = playerUnit.getEquippedWeapon( slotType );
                if ( currentWeapon != null )
                {
                    weaponsToLoad.Add( currentWeapon.getName() );
                }
            }

            // load up all the weapons currently available on the level
            foreach ( MapThing mapThing in mapData.getAllThings() )
            {
                switch ( mapThing.DataType )
                {
                    case GameData.Type.GENERATOR:
                        GeneratorData generatorData = GameDataManager.getGeneratorData( mapThing.getName() );
                        if ( generatorData.m_thingData.Interaction == null ||
                                String.IsNullOrEmpty( generatorData.m_thingData.Interaction.RefillWeaponAmmo ) )
                            continue;
                        weaponsToLoad.Add( generatorData.m_thingData.Interaction.RefillWeaponAmmo );
                        break;

                    case GameData.Type.OBSTACLE:
                        ObstacleData obstacleData = GameDataManager.getObstacleData( mapThing.getName() );
                        if ( obstacleData.m_thingData.Interaction == null ||
                                String.IsNullOrEmpty( obstacleData.m_thingData.Interaction.RefillWeaponAmmo ) )
                            continue;
                        weaponsToLoad.Add( obstacleData.m_thingData.Interaction.RefillWeaponAmmo );
                        break;

                    case GameData.Type.LOOT:
                        LootTableData ltd = GameDataManager.getLootTableData( mapThing.getName() );
                        foreach ( LootData ld in ltd.m_loot )
                        {
                            if ( ld.TypeOfLoot == LootData.LootType.WEAPON || ld.TypeOfLoot == LootData.LootType.AMMO )
                                weaponsToLoad.Add( ld.m_name );
                        }
                        break;

                    default:
                        break;
                }
            }

            // load up the weapons from the script engine
            foreach ( ScriptAction action in ScriptManager.getScripts( ScriptAction.Action.Equip ) )
            {
                foreach ( string weaponName in action.TargetNames )
                {
                    weaponsToLoad.Add( weaponName );
                }
            }

            // The first name in the set's enumeration is held back. Its load is started after all
            // the others and carries the beginWorld callback; with an empty set, beginWorld runs
            // at once.
            string bigWeaponName = null;
            foreach ( string weapon in weaponsToLoad )
            {
                if ( bigWeaponName == null )
                {
                    bigWeaponName = weapon;
                }
                else
                {
                    assman.startLoadingPackage( weapon, CMID.WEAPON_LOADOUT, true );
                }
            }

            if ( bigWeaponName != null )
            {
                assman.startLoadingPackage( bigWeaponName, CMID.WEAPON_LOADOUT, true, beginWorld );
            }
            else
            {
                beginWorld( mapData.m_name );
            }
        }

        /// <summary>
        /// For example, if the map's highest id is 57, the first call returns 58.
        /// </summary>
        public static int retrieveNextId()
        {
            s_highId++;
            return s_highId;
        }

        static void createMapThings( MapData mapData )
        {
            foreach ( MapThing mapThing in mapData.getAllThings() )
            {
                // Raised to the largest map id so that retrieveNextId never hands out an id used
                // on the map.
                s_highId = Math.Max( s_highId, mapThing.getID() );
                // These three cases clear the solid-ground flag, so the player placement,
                // invisible obstacles and map areas activate without the player being nearby.
                if ( mapThing.getName() == "_PlayerUnit" )
                {
                    mapThing.m_requiresSolidGround = false;
                }
                if ( mapThing.DataType == GameData.Type.OBSTACLE &&
                    GameDataManager.getObstacleData( mapThing.getName() ).m_thingData.Invisible )
                {
                    mapThing.m_requiresSolidGround = false;
                }
                // Mapthings representing Areas are technically "invisible", so remove their GridSquare dependency
                if ( mapThing.DataType == GameData.Type.MAP_AREA )
                {
                    mapThing.m_requiresSolidGround = false;
                }

                // At load time the frame is 0, so canActivate rejects every thing that needs solid
                // ground. Only things with no such need, and whose attachment is satisfied, are
                // built here.
                if ( !canActivate( mapThing ) )
                {
                    if ( m_state.ActivatedThings.Contains( mapThing.getID() ) )
                    {
                        // Activate the mapthing, but do it without playing the fall-in animation
                        // Generators are affected by this, but are not placed in the m_inactiveMapThings list
                        // because they don't "require solid ground"
                        // Since they don't end up in the m_inactiveMapThings list, they won't have FallIn set to
                        // false by removeInactiveThings
                        mapThing.m_active = true;
                        mapThing.FallIn = false;
                    }
                    else
                    {
                        // New inactive units that have an InactiveGraphic get a placeholder in
                        // UnitManager. Grid-registered things wait for the player's square, and
                        // the rest are polled by id.
                        m_inactiveMapThings.Add( mapThing.getID(), mapThing);
                        if ( mapThing.DataType == GameData.Type.UNIT )
                        {
                            UnitData unitData = GameDataManager.getUnitData( mapThing.getName() );
                            if ( unitData.InactiveGraphic != null )
                            {
                                UnitManager.addInactive( new InactiveThing( unitData.InactiveGraphic, mapThing.getID(), mapThing.getLocationVector2(), m_map ) );
                            }
                        }
                        if ( mapThing.m_requiresSolidGround )
                        {
                            GridManager.registerInactiveMapThing( mapThing );
                        }
                        else
                        {
                            m_inactiveIds.Add( mapThing.getID() );
                        }
                    }
               }
                else
                {
                    createThing( mapThing, mapData );
                }
            }
        }

        // what follows is two functions that are basically just an event handler on the loadscreen to handle what happens after a map is loaded

        public static void beginWorld( string packageName )
        {
            // Counts the map start, unlocks the map and saves progress. The save result sets the
            // profile's HasSave flag, and an error shows a dialog.
            ProgressManager.changeCounter( ProgressManager.CounterSet.MAP_STARTS, m_map.getName(), 1 );
            ProgressHelper.unlockMap( m_map.getName() );
            SaveResult worldResult = ProgressManager.save( ProgressHelper.getSaveGameFileName( ProfileManager.ActiveProfile ) );
            switch ( worldResult )
            {
                case SaveResult.ERROR:
                    MessageDialog messageDialog = new MessageDialog( App.getScreenManager(), GameDataManager.getDisplayName( "ErrorFailedToSave" ) );
                    App.getScreenManager().AddScreen( messageDialog );
                    break;
                case SaveResult.NOSAVE:
                    ProfileManager.ActiveProfile.HasSave = false;
                    break;
                case SaveResult.SUCCESS:
                    ProfileManager.ActiveProfile.HasSave = true;
                    break;
                default:
                    break;
            }

            SaveResult profileResult = ProfileManager.saveProfile( ProfileManager.ActiveProfile );
            // A profile save error shows a dialog only when the world save did not already show
            // one, so at most one appears.
            if ( worldResult != SaveResult.ERROR && profileResult == SaveResult.ERROR )
            {
                MessageDialog messageDialog = new MessageDialog( App.getScreenManager(), GameDataManager.getDisplayName( "ErrorFailedToSave" ) );
                App.getScreenManager().AddScreen( messageDialog );
            }

            ProgressManager.takeSnapshot();

            // Audio is reset and the music stopped before the player's lives and ammo are
            // refilled. The fade-in uses GameVolumeFadeTime.
            AudioManager.Reset();
            AudioManager.stopMusic();
            m_map.onWorldBegin();
            TutorialManager.onWorldBegin();
            GameplayScreen.getInGameUI().onWorldBegin();
            ScriptManager.onLoad( m_map );
            Player player = PlayerManager.getPlayer();
            player.depositMaxLives();
            player.getUnit().refillAllWeaponAmmo();
            AudioManager.MusicFadeIn( GameVolumeFadeTime );
            AudioManager.fadeIn( GameVolumeFadeTime );
        }

        //this is the function that is called after the map AND weapons have been loaded (called by the loadScreen)
        public static void postLoad( MapData mapData, string fullMapName )
        {
            // The order matters: m_state must be set before createMapThings, because createThing
            // reads its id lists. Scripts are parsed only after the things exist.
            Stopwatch st = Stopwatch.StartNew();

            PoolManager.init();

            m_state = ProgressManager.getWorldState( mapData.m_name );
            m_map.load( mapData, fullMapName );
            Terrain.exploreTiles( m_state.ExploredTiles );
            // The world takes over the generator manager stored in the map's state.
            m_generatorManager = m_state.GeneratorManager;

            LightComponent light = App.getLightComponent();
            light.adjustToBrightness( mapData.Brightness );
            light.TerrainVelocity = mapData.TerrainLightVelocity;

            BloomComponent fsb = App.getFullscreenBloom();
            fsb.changeSettings( BloomSettings.getSettings( "Off" ) );

            // An empty name or "None" gives TextureHandle.NULL, which makes drawGround skip the
            // terrain light pass.
            if ( !string.IsNullOrEmpty( mapData.TerrainLightTexture ) && !mapData.TerrainLightTexture.Equals( "None" ) )
                light.TerrainTexture = AssetManager.getTexture( mapData.TerrainLightTexture );
            else
                light.TerrainTexture = TextureHandle.NULL;

            st.Stop(); st.Start();

            createMapThings( mapData );
            st.Stop(); st.Start();

            ScriptManager.parseScripts( mapData.m_scripts );
            st.Stop(); st.Start();

            m_map.postLoad();
            // Store items are collected from both the inactive and the active things.
            m_map.collectStoreItems( m_inactiveMapThings, m_activeMapThings );

            m_osbtacleManager.postLoad();
            m_generatorManager.postLoad();
            MenuScreen.onWorldBegin();
            PlayerManager.onWorldStart();
            PlayerTechManager.onWorldBegin();

            st.Stop();
        }

        public static void doneLoadingLevelPackage( MapData mapData, string fullMapName )
        {
            // Runs when the level package finishes. The map is built first; beginWorld then runs
            // when the weapon load chain ends, or at once when there are no weapons.
            postLoad( mapData, fullMapName );
            loadWeaponPackage( m_map.Data );
        }

        public static LoadScreen mapLoadScreen( ScreenManager screenManager, IAssetManager assman, MapData mapData, string fullMapName )
        {
            // The package name passed to the callback is ignored.
            Action<string> callback = packageName => doneLoadingLevelPackage( mapData, fullMapName);
            ProgressManager.getCounterValue( ProgressManager.CounterSet.MAP_LOADS, mapData.m_name );
            ProgressManager.changeCounter( ProgressManager.CounterSet.MAP_LOADS, mapData.m_name, 1 );

            List<PackageLoadParams> paramList = new List<PackageLoadParams>();

            // Load up any custom packages used by any guy in the map.
            List<string> loadedSoFar = new List<string>();
            // Collects each unit's custom package, and each spawn wave unit's, once, using
            // loadedSoFar to skip repeats.
            foreach ( MapThing mapThing in mapData.getAllThings() )
            {
                if ( mapThing.DataType == GameData.Type.UNIT )
                {
                    UnitData data = GameDataManager.getUnitData( mapThing.getName() );
                    if ( !String.IsNullOrEmpty( data.CustomPackage ) && !loadedSoFar.Contains( data.CustomPackage ) )
                    {
                        loadedSoFar.Add( data.CustomPackage );
                        paramList.Add( new PackageLoadParams( data.CustomPackage, CMID.LEVEL ) );
                    }
                }
                else if ( mapThing.DataType == GameData.Type.SPAWN_POINT )
                {
                    SpawnPointData data = mapData.getSpawnPointData( mapThing.getName() );
                    foreach ( var waveData in data.m_spawnWaves )
                    {
                        foreach ( var spawnData in waveData.m_spawns )
                        {
                            UnitData someGuy = GameDataManager.getUnitData( spawnData.m_name );
                            if ( !String.IsNullOrEmpty( someGuy.CustomPackage ) && !loadedSoFar.Contains( someGuy.CustomPackage ) )
                            {
                                loadedSoFar.Add( someGuy.CustomPackage );
                                paramList.Add( new PackageLoadParams( someGuy.CustomPackage, CMID.LEVEL ) );
                            }
                        }
                    }
                }
            }

            // The map's own package is added last and carries the callback that builds the world.
            // When the load screen exits, start marks the world as running.
            PackageLoadParams param = new PackageLoadParams( mapData.m_name, CMID.LEVEL, callback, true );
            paramList.Add( param );

            var load = new LoadScreen( screenManager, assman, paramList.ToArray() );
            load.OnExit += start;
            load.trackProgress( new CMID[] { CMID.LEVEL, CMID.WEAPON_LOADOUT } );
            load.Title = GameDataManager.getDisplayName( mapData.TitleId );
            // The chosen hint is flagged as shown, so the next load picks a different one.
            string hintText = getHint( mapData );
            if ( hintText != null )
            {
                ProgressManager.setFlag( ProgressManager.FlagSet.HINT_TEXT, hintText );
                load.HintText = GameDataManager.getDisplayName( hintText );
            }
            load.ShowCharacter = mapData.ShowCharacterLoad;
            load.UseHintText = mapData.UseHintText;
            return load;
        }

        public static string getHint( MapData mapData )
        {
            // Picks the first eligible hint that has not been shown. When all have been shown, the
            // shown flags of ungated hints are cleared and the search runs again. For example,
            // with three ungated hints that have all been shown, the flags are cleared and index 0
            // is returned. If none is eligible, the MAP_LOADS counter picks one in rotation: a
            // count of 7 with 3 hints gives 7 % 3 = 1.
            if ( mapData.m_hintText.Count <= 0 )
            {
                return null;
            }
            int index = getHintTextIndex( mapData );
            if ( index < mapData.m_hintText.Count ) // found a hint that hasnt been played yet
            {
                return mapData.m_hintText[index].HintText;
            }
            for ( index = 0; index < mapData.m_hintText.Count; index++ )
            {
                HintTextData hint = mapData.m_hintText[index];
                if ( hint.FlagSet == default( ProgressManager.FlagSet ) )
                {
                    ProgressManager.removeFlag( ProgressManager.FlagSet.HINT_TEXT, hint.HintText );
                }
            }
            index = getHintTextIndex( mapData );
            if ( index < mapData.m_hintText.Count )
            {
                return mapData.m_hintText[index].HintText;
            }
            index = ProgressManager.getCounterValue( ProgressManager.CounterSet.MAP_LOADS, mapData.m_name ) % mapData.m_hintText.Count;
            return mapData.m_hintText[index].HintText;
        }

        //returns the index of the first hint that hasn't been played yet, or the hint count if there is none
        static int getHintTextIndex( MapData mapData )
        {
            // A hint whose FlagSet is the default value has no gate. Otherwise its flag must be
            // set before it can be chosen.
            for ( int index = 0; index < mapData.m_hintText.Count; index++ )
            {
                HintTextData hint = mapData.m_hintText[index];
                ProgressManager.FlagSet flagSet = hint.FlagSet;
                if ( flagSet == default( ProgressManager.FlagSet ) || ProgressManager.hasFlag( hint.FlagSet, hint.Flag ) )
                {
                    if ( !ProgressManager.hasFlag( ProgressManager.FlagSet.HINT_TEXT, hint.HintText ) )
                    {
                        return index;
                    }
                }
            }
            return mapData.m_hintText.Count;
        }

        public static void begin()
        {
            // The request is copied first because reset sets m_beginRequest back to NONE.
            BeginRequest request = m_beginRequest;
            if ( isInProgress() )
            {
                // Ending a level in progress already resets, and the reset below runs again
                // unconditionally.
                end();
            }
            
            reset();
            GameAssetManager assman = AssetManager.Instance as GameAssetManager;
            assman.setCurrentContentManager( CMID.LEVEL );

            MapData mapData = loadMapData( m_nextMap );
            // NORMAL unloads the old level and weapon content and hands off to a load screen.
            // NOLOAD builds the level, begins it and starts it right away, without the weapon
            // package load. NONE does nothing beyond the reset and the map data load.
            switch ( request )
            {
                case BeginRequest.NORMAL:
                    assman.unloadContentManager( CMID.LEVEL ); // Stop magnet auto assets from sticking around
                    assman.unloadContentManager( CMID.WEAPON_LOADOUT );
                    assman.resetMissing();

                    var manager = App.getScreenManager();
                    var loadscreen = mapLoadScreen(manager, assman, mapData, m_nextMap);
                    manager.AddScreen(loadscreen);
                    break;
                case BeginRequest.NOLOAD:
                    postLoad( mapData, m_nextMap );
                    beginWorld( mapData.m_name );
                    start();
                    break;
            }
        }

        public static bool IsBeginRequested
        {
            get
            {
                return m_beginRequest != BeginRequest.NONE;
            }
        }

        public static void requestBegin( string fullMapName )
        {
            requestBegin( fullMapName, BeginRequest.NORMAL );
        }

        /// <summary>
        /// Only records the request; the level is built later, when begin runs.
        /// </summary>
        public static void requestBegin( string fullMapName, BeginRequest request )
        {
            m_nextMap = fullMapName;
            m_beginRequest = request;
        }

        public static void end()
        {
            end( true );
        }

        public static void end( bool completeMap )
        {
            // Stores the state together with the live generator manager and marks the map as
            // saved. Completion bookkeeping runs only when completeMap is true, and reset then
            // drops the state.
            m_running = false;
            if ( m_state != null )
            {
                m_state.recordGenerators( m_generatorManager );
                ProgressManager.recordWorldState( m_map.getName(), m_state );
            }
            ProgressManager.setFlag( ProgressManager.FlagSet.MAPS_SAVED, m_map.getName() );
            if ( completeMap )
            {
                m_map.complete();
                if ( m_map.isOnslaught() )
                {
                    int numEnemyUpgrades = ProgressHelper.getNumEnemyUpgradesActive();
                    ProgressHelper.setCounterIfHigher( ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_IDOLS_WHEN_SPAWNS_COMPLETED, numEnemyUpgrades );
                }
                if ( ProgressHelper.isHardcoreMode() )
                {
                    PlayerManager.getPlayer().addActiveScore();
                    ProgressHelper.setCounterIfHigher( ProgressManager.CounterSet.HARDCORE_SCORES, m_map.getName(), PlayerManager.getPlayer().Score );
                    ProgressHelper.getTotalScore();
                }
            }
            reset();
            MenuScreen.onWorldEnd();
        }

        /// <summary>
        /// Vector2.Zero means unset. createThing fills it from the first player-owned unit, and
        /// reset clears it.
        /// </summary>
        public static Vector2 PlayerStartLocation
        {
            get;
            set;
        }

        //When we want to make dead death permanent and never come back.
        public static void makeDeathPermanent( Thing thing )
        {
            // The id goes into DeadThings so that createThing skips this placement on later visits
            // to the map. This needs an active level, because m_state is used without a check.
            MapThing mapThing = thing.getMapThing();
            if ( mapThing != null )
            {
                m_state.DeadThings.Add( mapThing.getID() );
            }
        }

        public static void trackExploredTile( int id )
        {
            // Needs an active level, because m_state is used without a null check.
            m_state.ExploredTiles.Add( id );
        }

        public static List<int> getExploredTiles()
        {
            return m_state.ExploredTiles;
        }

        public static void start()
        {
            // A frame of 1 makes isInProgress true, but canActivate still blocks things that need
            // solid ground until the first update raises the frame to 2.
            m_running = true;
            m_frame = 1;
        }

        public static void stop()
        {
            // Unlike end, stopping keeps all level state, and resume picks up from the same frame.
            m_running = false;
            PlayerManager.getPlayer().stopRumble();
        }

        public static void resume()
        {
            m_running = true;
        }

        public static void pause()
        {
            m_paused = true;
        }

        public static void togglePause()
        {
            if ( !m_paused )
            {
               pause();
            }
            else
            {
                unpause();
            }
        }

        public static void unpause()
        {
            m_paused = false;
            m_pauseForFrames = 0;
        }

        public static void pauseForFrames( int frames )
        {
            // Values of zero or less are ignored. A positive value replaces any countdown already
            // running.
            if ( frames <= 0 )
            {
                return;
            }
            m_paused = true;
            m_pauseForFrames = frames;
        }

        public static bool isPaused()
        {
            return m_paused;
        }

        public static bool isNotPaused()
        {
            return !m_paused;
        }

        static bool m_stepFrame = false;

        public static void stepFrame()
        {
            // Has no effect unless the world is paused.
            if ( m_paused )
            {
                m_stepFrame = true;
            }
        }

        public static bool isRunning()
        {
            return m_running;
        }

        public static bool isInProgress()
        {
            // True from start until reset, including while stopped or paused.
            return m_frame > 0;
        }

        void updateBuffers()
        {
            m_unitManager.updateBuffer();
        }

        List<Thing>[] m_drawLists;
        List<Animation>[] m_animDrawLists;

        /// <summary>
        /// Sorting happens in place on the frame's list, and a null comparer keeps the gather
        /// order.
        /// </summary>
        void drawLayer( SpriteBatch spriteBatch, DrawLayer layer, IComparer<Thing> comparer )
        {
            List<Thing> things = m_drawLists[(int)layer];
            if ( comparer != null )
            {
                things.Sort( comparer );
            }
            for ( int t = 0; t < things.Count; ++t )
            {
                things[t].Draw( spriteBatch );
            }
        }

        void drawAnimLayer( SpriteBatch spriteBatch, DrawLayer layer )
        {
            List<Animation> anims = m_animDrawLists[(int)layer];
            for ( int i = 0; i < anims.Count; ++i )
            {
                anims[i].Draw( spriteBatch );
            }
        }

        void drawBackdrop( SpriteBatch spriteBatch )
        {
            m_map.Background.drawBackdrop( spriteBatch );
            drawLayer( spriteBatch, DrawLayer.BACKGROUND, null );
            drawLayer( spriteBatch, DrawLayer.BACKGROUND_HIGH, null );
        }

        void drawTerrain( SpriteBatch spriteBatch )
        {
            drawLayer( spriteBatch, DrawLayer.SUBTERRAIN, ThingComparer.Scale );
            drawAnimLayer( spriteBatch, DrawLayer.SUBTERRAIN );
            m_map.drawTerrain( spriteBatch, null );
            drawLayer( spriteBatch, DrawLayer.TERRAIN, null );
        }

        void drawGround( SpriteBatch spriteBatch, GameTime gameTime )
        {
            // Ripples are batched only around the decal layer and drawn together before batching
            // is turned off again.
            DrawManager.BatchRipples = DrawManager.ShouldBatchRipples;
            using ( PerfMarker perf = new PerfMarker( PerfTimerManager.DecalDraw ) )
            {
                drawLayer( spriteBatch, DrawLayer.DECAL, ThingComparer.Scale );
                InGameUI.drawDecals( spriteBatch );
                drawAnimLayer( spriteBatch, DrawLayer.DECAL );
                DrawManager.DrawBatchedRipples( spriteBatch );
                DrawManager.BatchRipples = false;
                drawLayer( spriteBatch, DrawLayer.DECAL_HIGH, null );
            }
            using ( PerfMarker perf = new PerfMarker( PerfTimerManager.GroundDraw ) )
            {
                drawLayer( spriteBatch, DrawLayer.GROUND, ThingComparer.Height );
                drawAnimLayer( spriteBatch, DrawLayer.GROUND );
            }
            using ( PerfMarker perf = new PerfMarker( PerfTimerManager.FlyingDraw ) )
            {
                drawLayer( spriteBatch, DrawLayer.FLYING, ThingComparer.Scale );
            }

            // The terrain light needs its own drawing, so the sprite batch is ended and restarted
            // with the same settings as noBloomDraw's Begin. This is skipped in performance mode
            // or when there is no light texture.
            if ( !ConfigOptions.PerformanceMode )
            {
                LightComponent light = App.getLightComponent();
                if ( !light.TerrainTexture.IsNull )
                {
                    spriteBatch.End();
                    light.DrawTerrainLight( gameTime );
                    spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.NonPremultiplied );
                }
            }
            using ( PerfMarker perf = new PerfMarker( PerfTimerManager.OverlayDraw ) )
            {
                drawLayer( spriteBatch, DrawLayer.OVERLAY, ThingComparer.Height );
                drawAnimLayer( spriteBatch, DrawLayer.OVERLAY );
            }
        }

        void noBloomDraw( SpriteBatch spriteBatch, GameTime gameTime, GraphicsDevice graphicsDevice )
        {
            // The backdrop gets its own batch so the background flyers can draw between it and the
            // terrain.
            spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.NonPremultiplied );
            drawBackdrop( spriteBatch );
            spriteBatch.End();

            using ( PerfMarker perf = new PerfMarker( PerfTimerManager.BgFlyer ) )
                App.getBackgroundFlyers().Draw( gameTime );

            spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.NonPremultiplied );
            drawTerrain( spriteBatch );
            drawGround( spriteBatch, gameTime );
            InGameUI.drawMessageIcon( spriteBatch );

            spriteBatch.End();
        }

        public void Draw( SpriteBatch spriteBatch, GameTime gameTime )
        {
            GraphicsDevice graphicsDevice = spriteBatch.GraphicsDevice;

            // The lists are rebuilt every frame: each is cleared, then filled by the managers in
            // registration order, then by the map and the animations.
            foreach ( List<Thing> list in m_drawLists )
            {
                list.Clear();
            }

            foreach ( List<Animation> list in m_animDrawLists )
            {
                list.Clear();
            }

            using ( PerfMarker perf = new PerfMarker( PerfTimerManager.GatherThings ) )
            {
                foreach ( ThingManager manager in m_thingManagers )
                {
                    manager.gatherThingsToDraw( m_drawLists );
                }
                m_map.gatherThingsToDraw( m_drawLists );
                m_animationManager.gatherThingsToDraw( m_animDrawLists );
            }

            noBloomDraw( spriteBatch, gameTime, graphicsDevice );
        }

        public static float getElapsedTimeWithPause()
        {
            return m_elapsedTimeWithPause;
        }

        public static float getElapsedTime()
        {
            return m_elapsedTime;
        }

        public static int getFrame()
        {
            return m_frame;
        }

        public static float getTicksPerSecond()
        {
            return m_ticksPerSecond;
        }

        /// <summary>
        /// Strictly greater, so at an elapsed time of exactly 5.0 seconds, isTimePast(5.0) is
        /// false.
        /// </summary>
        public static bool isTimePast( float time )
        {
            return m_elapsedTime > time;
        }

        public static bool isTimePastWithPause(float time)
        {
            return m_elapsedTimeWithPause > time;
        }

        public static Map getMap()
        {
            return m_map;
        }

        public static void clearState()
        {
            // The lists are emptied for every map except the one named "ProtoTown03". m_state
            // becomes null either way.
            if ( m_state != null && m_state.MapName != "ProtoTown03" )
            {
                m_state.clear();
            }
            m_state = null;
        }
    }
}
