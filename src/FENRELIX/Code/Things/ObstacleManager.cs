/*
 * Keeps every live obstacle in static, categorised lists (all, updating, visible, targets,
 * projectile blockers) and runs the per-frame update over the UPDATE list. create fetches an
 * obstacle from a 2500-entry pool, initialises it and files it through add. Requests made during
 * the frame (addUpate, delete, checkForDeletion) are queued and applied by update at fixed points,
 * so the lists are not changed while being iterated. dispose takes an obstacle out of every list
 * and returns it to the pool. save and load write and read map-placed obstacles and spawned ones
 * as two counted sections.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using FENRELIX.Code;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things
{
    public class ObstacleManager : ThingManager
    {
        public enum ObstacleSet { ALL, UPDATE, VISIBLE, PICKED_UP, TARGETS, STOPS_PROJECTILES };

        /// <summary>
        /// Orders obstacles by the bottom edge of their area, then by X. For example, bottoms 200
        /// and 180 give 20, so the second sorts first.
        /// </summary>
        public static Comparison<Obstacle> HeightComparison =
            (thing1, thing2) =>
            {
                int     diff    = thing1.getArea().Bottom - thing2.getArea().Bottom;
                if( diff == 0 ) 
                { 
                    diff    = thing1.getArea().X - thing2.getArea().X; 
                }
                return diff;
            };

        /// <summary>
        /// Obstacles that reported doneUpdating this frame, removed from UPDATE after the loop
        /// ends.
        /// </summary>
        private                         List<Obstacle>                                          m_toRemove  = new List<Obstacle>();

        private static                  Dictionary<ObstacleSet, List<Obstacle>>                 m_obstacleSets;
        private static                  Map                                                     m_map;

        /// <summary>
        /// Pending additions to UPDATE. As a set, it ignores repeat requests, and it lets addUpate
        /// be called while update is iterating the list.
        /// </summary>
        private static                  HashSet<Obstacle>                                       s_toAdd     = new HashSet<Obstacle>();
        private static                  List<Obstacle>                                          m_toDelete  = new List<Obstacle>();
        /// <summary>
        /// Dead obstacles waiting for readyForDeletion before they are queued in m_toDelete.
        /// </summary>
        private static                  List<Obstacle>                                          m_checkForDeletion = 
                                                                                                                    new List<Obstacle>();
        private static                  bool                                                    updating;

        /// <summary>
        /// Gives the set dictionary a direct comparison of enum values as integers instead of the
        /// default comparer.
        /// </summary>
        public class ObstacleSetEqualityComparer : IEqualityComparer<ObstacleSet>
        {
            private static ObstacleSetEqualityComparer defaultInstance;
            public static ObstacleSetEqualityComparer Default
            {
                get
                {
                    if (defaultInstance == null) { defaultInstance = new ObstacleSetEqualityComparer(); }
                    return defaultInstance;
                }
            }

            public bool Equals(ObstacleSet x, ObstacleSet y)
            {
                return x == y;
            }

            public int GetHashCode(ObstacleSet obj)
            {
                return (int)obj;
            }
        }

        public ObstacleManager( Map map )
        {
            // The sets and map are static, so building a manager replaces the lists for every
            // caller.
            m_map               = map;
            m_obstacleSets      = new Dictionary<ObstacleSet,List<Obstacle>>(ObstacleSetEqualityComparer.Default);
            m_obstacleSets.Add  ( ObstacleSet.ALL,      new List<Obstacle>() );
            m_obstacleSets.Add  ( ObstacleSet.UPDATE,   new List<Obstacle>() );
            m_obstacleSets.Add  ( ObstacleSet.VISIBLE,  new List<Obstacle>() );
            m_obstacleSets.Add  ( ObstacleSet.PICKED_UP,new List<Obstacle>() );
            m_obstacleSets.Add  ( ObstacleSet.TARGETS,  new List<Obstacle>() );
            m_obstacleSets.Add  ( ObstacleSet.STOPS_PROJECTILES, new List<Obstacle>() );
        }

        public static void addUpate( Obstacle obstacle )
        {
            // Only obstacles of exactly this type are tracked; subclass instances are ignored
            // here, in delete and in checkForDeletion.
            if ( obstacle.GetType() != typeof( Obstacle ) ) { return; }
            if ( !s_toAdd.Contains(obstacle) ) { s_toAdd.Add(obstacle); } 
        }

        /// <summary>
        /// Appends to the list for setType, creating and registering the list if it is missing.
        /// </summary>
        private static void addToSet( Obstacle obstacle, ObstacleSet setType )
        {
            List<Obstacle>  set;
            if ( m_obstacleSets.TryGetValue( setType, out set ) )
            {             
                set.Add(obstacle);
                return;
            }

            set     = new List<Obstacle>();
            set.Add(obstacle);
            m_obstacleSets.Add( setType, set );
        }

        /// <summary>
        /// Returns null for a set type with no list.
        /// </summary>
        public static List<Obstacle> get( ObstacleSet setType )
        {
            List<Obstacle>  set;
            m_obstacleSets.TryGetValue( setType, out set );
            return set;
        }

        /// <summary>
        /// Returns the first obstacle in set order whose map thing matches any given id or group
        /// name. Obstacles without a map thing never match.
        /// </summary>
        public static Obstacle getFirst( ObstacleSet setType, List<string> groupNames, List<int> ids )
        {
            foreach ( Obstacle entry in get(setType) )
            {
                MapThing        mapThing    = entry.getMapThing();
                if ( mapThing != null )
                {
                    if ( ids.Contains(mapThing.getID()) || mapThing.hasGroupName(groupNames) )
                    {
                        return entry;
                    }                    
                }
            }

            return null;
        }

        public override void update( float ticksPerSecond )
        {
            List<Obstacle>  updateSet   = get( ObstacleSet.UPDATE );
            // Pending additions are merged before the loop, and duplicates already in the list are
            // skipped.
            foreach ( Obstacle obs in s_toAdd )
            {
                if ( !updateSet.Contains( obs ) ) { updateSet.Add(obs); }
            }
            s_toAdd.Clear();

            updating                    = true;
            foreach ( Obstacle obs in updateSet )
            {

                // update each object
                if ( obs.update(ticksPerSecond) == LifeStatus.DEAD )
                {
                    // If the return is dead, delete it.
                    m_toDelete.Add( obs );
                }
                else if ( obs.doneUpdating() )
                {
                    m_toRemove.Add( obs );
                }
            }

            updating                    = false;
            foreach ( Obstacle obs in m_toRemove ) { updateSet.Remove(obs); }
            m_toRemove.Clear();

            // Dead obstacles are checked each frame and queued once their dissolve has finished.
            foreach ( Obstacle obs in m_checkForDeletion )
            {
                if ( obs.readyForDeletion() ) { m_toDelete.Add(obs); }
            }
            
            cleanupObstacles();
        }

        [Conditional("DEBUG")]
        public static void validateObstacles()
        {
            foreach (Obstacle obstacle in get( ObstacleSet.ALL ))
            {
            }
        }

        /// <summary>
        /// dispose also strips each obstacle out of every set, including UPDATE, and it is removed
        /// from the deletion-check list so it is not checked again.
        /// </summary>
        private void cleanupObstacles()
        {
            foreach ( Obstacle obs in m_toDelete )
            {
                dispose(obs);
                m_checkForDeletion.Remove(obs);
            }
            m_toDelete.Clear();
        }

        public override void gatherThingsToDraw( List<Thing>[] drawLists )
        {
            if ( !ConfigOptions.DrawExtents )
            {
                // The usual path asks the grid for obstacles within the camera area.
                Rectangle   area    = Camera.getArea();
                GridManager.gatherObstaclesToDraw( drawLists, area );
            }
            else
            {
                foreach ( Obstacle obj in get( ObstacleSet.ALL ) )
                {
                    // Always draw the objecs out here if they're not in the grid
                    // so if the debug drawing command turns on just those, they'll draw.
                    if ( obj.isOnCamera() )             { drawLists[(int)obj.DrawLayer].Add(obj); }
                }
            }
        }

        /// <summary>
        /// Output has two counted sections: map-placed obstacles saved through their MapThing, then
        /// spawned obstacles saved as name and location only. load must read them in the same
        /// order.
        /// </summary>
        public void save( ISaveData saveData )
        {
            List<MapThing>  mapObstacles    = new List<MapThing>();
            List<Obstacle>  saveObstacles   = new List<Obstacle>();
            
            foreach ( Obstacle obstacle in get( ObstacleSet.ALL ) )
            {
                // save off the ones that were part of the map
                MapThing        mapThing    = obstacle.getMapThing();
                if ( mapThing != null ) { mapObstacles.Add(mapThing);  continue; }

                // save off the ones that were added by the level designer
                saveObstacles.Add(obstacle);
            }

            int         mapCount            = mapObstacles.Count;
            saveData.saveInt(mapCount);
            foreach ( MapThing thing in mapObstacles )
            {
                thing.save(saveData);
            }

            int         saveCount           = saveObstacles.Count;
            saveData.saveInt(saveCount);
            foreach ( Obstacle thing in saveObstacles )
            {
                saveData.saveString(thing.getName());
                saveData.saveVector2(thing.getLocation());
            }
        }

        public void load( ILoadData loadData )
        {
            // All current obstacles are disposed before the saved ones are recreated.
            reset();

            int     mapCount            = loadData.loadInt();
            for ( int i = 0; i < mapCount; ++i )
            {
                create( new MapThing(loadData), m_map );
            }

            int     saveCount           = loadData.loadInt();
            for ( int i = 0; i < saveCount; ++i )
            {
                string      name        = loadData.loadString();
                Vector2     location    = loadData.loadVector2();
                create( name, location, m_map );
            }
        }

        public void postLoad()
        {
        }

        private static Rectangle merge( Rectangle rect1, Rectangle rect2 )
        {
            // They have to match on some axis, or there's no way they're contiguous
            if ( rect1.Y == rect2.Y && rect1.Height == rect2.Height )
            {
                if ( rect1.X + rect1.Width == rect2.X )
                {
                    return new Rectangle( rect1.X, rect1.Y, rect1.Width + rect2.Width, rect1.Height );
                }
                else if ( rect2.X + rect2.Width == rect1.X )
                {
                    return new Rectangle( rect2.X, rect2.Y, rect2.Width + rect1.Width, rect2.Height );
                }
            }

            if ( rect1.X == rect2.X && rect1.Width == rect2.Width )
            {
                if ( rect1.Y + rect1.Height == rect2.Y ) 
                { 
                    return new Rectangle( rect1.X, rect1.Y, rect1.Width, rect1.Height + rect2.Height );
                }
                else if ( rect2.Y + rect2.Height == rect1.Y )
                {
                    return new Rectangle( rect2.X, rect2.Y, rect2.Width, rect2.Height + rect1.Height );
                }
            }

            return Rectangle.Empty;
        }

        /// <summary>
        /// Files a new obstacle into ALL and into each matching category, then lets it finish setup
        /// through onAdded. Invulnerable obstacles are kept out of TARGETS except the one named
        /// InvisibleTarget.
        /// </summary>
        private static void add( Obstacle obstacle )
        {
            addToSet( obstacle, ObstacleSet.ALL );

            if ( obstacle.AlwaysUpdate ) 
            {                               
                addToSet( obstacle, ObstacleSet.UPDATE ); 
            }
            if ( obstacle.Data.StopsProjectiles )
            {
                addToSet( obstacle, ObstacleSet.STOPS_PROJECTILES );
            }

            if ( obstacle.isVisible() )
            {
                addToSet( obstacle, ObstacleSet.VISIBLE );
            }

            // Special case hack for the retarget assist, so we don't generate conversation
            // events to states listening for revenge targets.
            if ( !obstacle.isInvulnerable() || obstacle.getName().Equals("InvisibleTarget") ) 
            { 
                addToSet( obstacle, ObstacleSet.TARGETS ); 
            }
            
            obstacle.onAdded();
        }

        public static void delete( Obstacle obstacle )
        {
            if ( obstacle.GetType() != typeof( Obstacle ) ) { return; }
            m_toDelete.Add(obstacle);
        }

        public static void checkForDeletion( Obstacle obstacle )
        {
            if ( obstacle.GetType() != typeof( Obstacle ) ) { return; }
            m_checkForDeletion.Add(obstacle);
        }

        /// <summary>
        /// Removes the obstacle from every set. Only an obstacle not yet disposed is disposed and
        /// released to the pool, so a second dispose does not release it twice.
        /// </summary>
        private static void dispose( Obstacle obstacle )
        {
            foreach ( KeyValuePair<ObstacleSet,List<Obstacle>> entry in m_obstacleSets )
            {
                entry.Value.Remove( obstacle );
            }

            if ( !obstacle.IsDisposed )
            {
                obstacle.Dispose();
                m_obstaclePool.Release(obstacle);
            }
        }

        public override void reset()
        {
            // Pending additions and deletion checks are dropped first so nothing refers to
            // obstacles after they are pooled.
            s_toAdd.Clear();
            m_checkForDeletion.Clear();

            // Every obstacle is queued and disposed, and then each set is emptied.
            m_toDelete.AddList( get( ObstacleSet.ALL ) );
            cleanupObstacles();

            foreach (KeyValuePair<ObstacleSet,List<Obstacle>> entry in m_obstacleSets)
            {
                entry.Value.Clear();
            }
        }

        private static Pool<Obstacle>                                                            m_obstaclePool;

        static ObstacleManager()
        {
            // The pool holds up to 2500 obstacles and makes a new one on demand.
            m_obstaclePool          = new Pool<Obstacle>(2500, ( Pool<Obstacle> p ) => { return new Obstacle(); });
            PoolManager.add         ( m_obstaclePool );
        }

        public static Obstacle create( string name, Vector2 location, Map map )
        {
            return create( GameDataManager.getObstacleData( name ), location, map );
        }
        
        public static Obstacle create( ObstacleData data, Vector2 location, Map map )
        {
            // An obstacle created by name or data has no MapThing, so save stores it as name and
            // location.
            Obstacle        obstacle        = m_obstaclePool.Fetch();
            obstacle.init                   ( data, null, location, map );
            add                             ( obstacle );

            return obstacle;
        }

        public static Obstacle create( MapThing mapThing, Map map )
        {
            ObstacleData    data            = GameDataManager.getObstacleData(mapThing.getName());
            Vector2         location        = Functions.getVector2(mapThing.getLocation());
            Obstacle        obstacle        = m_obstaclePool.Fetch();
            
            obstacle.init                   ( data, mapThing, location, map );
            add                             ( obstacle );

            return obstacle;
        }

        /// <summary>
        /// Only obstacles in the UPDATE set are searched. Obstacles with a preset move are always
        /// there, because needsUpdate makes them AlwaysUpdate and doneUpdating never releases them.
        /// A match by group name or by id starts the move once.
        /// </summary>
        public static void doPresetMove( List<string> groupNames, List<int> ids, bool reverse )
        {
            foreach ( Obstacle entry in get(ObstacleSet.UPDATE) )
            {
                MapThing        mapThing    = entry.getMapThing();
                if ( mapThing != null)
                {
                    if ( mapThing.hasGroupName( groupNames) ) { entry.doPresetMove( reverse); }
                    else if ( ids.Contains( mapThing.getID()) ) { entry.doPresetMove( reverse); }
                }
            }
        }

        /// <summary>
        /// Only obstacles currently in the UPDATE set are asked to check for a new conversation.
        /// </summary>
        public static void checkForNewConversations()
        {
            foreach ( Obstacle object1 in get(ObstacleSet.UPDATE) )
            {
                object1.checkNextConversation();
            }
        }
    }
}
