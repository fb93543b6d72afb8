/*
 * Creates, updates, draws and recycles every projectile, keeping one static object pool per
 * projectile type. create picks the pool from the ProjectileData type, initialises the fetched
 * projectile with the map from the latest constructor call, and queues it. update moves queued
 * projectiles into the live list and updates each one; projectiles that report DEAD are disposed
 * and returned to their matching pool. initPool registers all the pools with PoolManager, and
 * reset disposes both live and queued projectiles.
 */
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{


    public class ProjectileManager : ThingManager
    {
        #region Constants

        private const int STRAIGHT_POOL_SIZE = 128;
        private const int SMALL_POOL_SIZE = 16;
        private const int MEDIUM_PPOL_SIZE = 32;
        private const int DEFAULT_SIZE = 64;

        #endregion //Constants

        #region Protected Fields

        /// <summary>
        /// Static but assigned by the constructor, so a ProjectileManager must be built before
        /// create is called, and every later projectile uses the most recent map.
        /// </summary>
        static Map m_map;
        /// <summary>
        /// The pools are built in static initialisers; initPool only registers these existing
        /// pools.
        /// </summary>
        static Pool<StraightProjectile> m_straightPool =
            new Pool<StraightProjectile>(STRAIGHT_POOL_SIZE, p => new StraightProjectile());

        static Pool<HomingProjectile> m_homingPool =
            new Pool<HomingProjectile>(MEDIUM_PPOL_SIZE, p => new HomingProjectile());

        static Pool<BeamProjectile> m_beamPool =
            new Pool<BeamProjectile>(SMALL_POOL_SIZE, p => new BeamProjectile());

        static Pool<LobProjectile> m_lobPool =
            new Pool<LobProjectile>(MEDIUM_PPOL_SIZE, p => new LobProjectile());

        static Pool<LobProjectileCustom> m_customLobPool =
            new Pool<LobProjectileCustom>(SMALL_POOL_SIZE, p => new LobProjectileCustom());

        static Pool<SkyProjectile> m_skyPool =
            new Pool<SkyProjectile>(SMALL_POOL_SIZE, p => new SkyProjectile());

        static Pool<ArcProjectile> m_arcPool =
            new Pool<ArcProjectile>(MEDIUM_PPOL_SIZE, p => new ArcProjectile());

        static Pool<ConeProjectile> m_conePool =
            new Pool<ConeProjectile>(SMALL_POOL_SIZE, p => new ConeProjectile());

        static Pool<InstantProjectile> m_instantPool =
            new Pool<InstantProjectile>(SMALL_POOL_SIZE, p => new InstantProjectile());

        private static List<Projectile> m_projectiles = new List<Projectile>(DEFAULT_SIZE);
        private static List<Projectile> m_projectilesToAdd = new List<Projectile>(DEFAULT_SIZE);
        private List<Projectile> m_toDelete = new List<Projectile>(DEFAULT_SIZE);

        #endregion //Protected Fields

        #region Properties

        #endregion //Properties

        #region Public Methods

        /// <summary>
        /// Needs to run so that PoolManager knows about every projectile pool.
        /// </summary>
        public static void initPool()
        {
            PoolManager.add(m_straightPool);
            PoolManager.add(m_homingPool);
            PoolManager.add(m_beamPool);
            PoolManager.add(m_lobPool);
            PoolManager.add(m_customLobPool);
            PoolManager.add(m_skyPool);
            PoolManager.add(m_arcPool);
            PoolManager.add(m_conePool);
            PoolManager.add(m_instantPool);
        }

        #endregion //Public Methods

        public ProjectileManager(Map map)
        {
            m_map = map;
        }

        public override void update(float ticksPerSecond)
        {
            //outside the loop to avoid exceptions
            foreach (Projectile projectile in m_projectilesToAdd)
            {
                m_projectiles.Add(projectile);
            }
            // Cleared after copying, so each queued projectile is added once.
            m_projectilesToAdd.Clear();


            // Projectiles that report DEAD are gathered first and removed after the loop, because
            // remove changes m_projectiles.
            foreach (Projectile projectile in m_projectiles)
            {
                if (projectile.update(ticksPerSecond) == LifeStatus.DEAD)
                {
                    m_toDelete.Add(projectile);
                }
            }
            cleanupProjectiles();
        }

        void cleanupProjectiles()
        {
            foreach (Projectile projectile in m_toDelete)
            {
                remove(projectile);
            }
            m_toDelete.Clear();
        }



        public override void gatherThingsToDraw(List<Thing>[] drawLists)
        {
            foreach (Projectile projectile in m_projectiles)
            {
                // With DrawExtents on, every projectile is drawn even when shouldDraw would hide
                // it.
                if (ConfigOptions.DrawExtents || projectile.shouldDraw())
                {
                    drawLists[(int)projectile.DrawLayer].Add(projectile);
                }
            }
        }

        /// <summary>
        /// Additions are queued, and the projectile joins the live list at the start of the next
        /// update.
        /// </summary>
        static void add(Projectile projectile)
        {
            m_projectilesToAdd.Add(projectile);
        }

        private static void release(Projectile projectile)
        {
            // The pool is chosen from the data type, and the as-cast relies on each projectile
            // being the class that create fetched for that type.
            switch (projectile.getData().m_type)
            {
                case ProjectileData.ProjectileType.ARC:
                    m_arcPool.Release(projectile as ArcProjectile);
                    break;
                case ProjectileData.ProjectileType.BEAM:
                    m_beamPool.Release(projectile as BeamProjectile);
                    break;
                case ProjectileData.ProjectileType.CONE:
                    m_conePool.Release(projectile as ConeProjectile);
                    break;
                case ProjectileData.ProjectileType.HOMING:
                    m_homingPool.Release(projectile as HomingProjectile);
                    break;
                case ProjectileData.ProjectileType.INSTANT:
                    m_instantPool.Release(projectile as InstantProjectile);
                    break;
                case ProjectileData.ProjectileType.LOB:
                    m_lobPool.Release(projectile as LobProjectile);
                    break;
                case ProjectileData.ProjectileType.LOB_CUSTOM:
                    m_customLobPool.Release(projectile as LobProjectileCustom);
                    break;
                case ProjectileData.ProjectileType.SKY:
                    m_skyPool.Release(projectile as SkyProjectile);
                    break;
                case ProjectileData.ProjectileType.STRAIGHT:
                    m_straightPool.Release(projectile as StraightProjectile);
                    break;
            }
        }

        public static void remove(Projectile projectile)
        {
            // Dispose runs before the projectile goes back to its pool, so it is disposed before
            // it can be fetched again.
            projectile.Dispose();
            m_projectiles.Remove(projectile);
            release(projectile);
        }

        public override void reset()
        {
            // Queued projectiles are included because they were already fetched from pools and
            // also need releasing.
            m_toDelete.AddList(m_projectiles);
            m_toDelete.AddList(m_projectilesToAdd);
            cleanupProjectiles();
            m_projectiles.Clear();
            // remove only takes projectiles out of the live list, so this clear is what drops the
            // queued entries.
            m_projectilesToAdd.Clear();
        }

        /// <summary>
        /// Returns the live list, not a copy, and it excludes projectiles still waiting in the add
        /// queue.
        /// </summary>
        public static List<Projectile> getAll()
        {
            return m_projectiles;
        }

        /// <summary>
        /// Handles all different types of projectiles
        /// </summary>
        public static Projectile create(ProjectileData data, Weapon firedBy, Vector2 location, double angle)
        {
            // Defaults to no target and zero spread.
            return create(data, firedBy, location, angle, null, 0);
        }

        /// <summary>
        /// Handles all different types of projectiles
        /// </summary>
        public static Projectile create(ProjectileData data, Weapon firedBy, Vector2 location, double angle, LivingThing target)
        {
            return create(data, firedBy, location, angle, target, 0);
        }

        /// <summary>
        /// Handles all different types of projectiles
        /// </summary>
        public static Projectile create(ProjectileData data, Weapon firedBy, Vector2 location, double angle, LivingThing target, double spread)
        {
            Projectile projectile = null;
            switch (data.m_type)
            {
                case ProjectileData.ProjectileType.STRAIGHT:
                    {
                        var sp = m_straightPool.Fetch();
                        // Most types are initialised from location and angle with the shared map.
                        sp.init(data, firedBy, location, angle, m_map);
                        projectile = sp;
                        break;
                    }
                case ProjectileData.ProjectileType.HOMING:
                    {
                        var hp = m_homingPool.Fetch();
                        hp.init(data, firedBy, location, angle, m_map);
                        projectile = hp;
                        break;
                    }
                case ProjectileData.ProjectileType.BEAM:
                    {
                        var bp = m_beamPool.Fetch();
                        // Only beam and instant projectiles receive the target.
                        bp.init(data, firedBy, location, angle, target, m_map);
                        projectile = bp;
                        break;
                    }
                case ProjectileData.ProjectileType.LOB:
                    {
                        var lp = m_lobPool.Fetch();
                        lp.init(data, firedBy, location, angle, m_map);
                        projectile = lp;
                        break;
                    }
                case ProjectileData.ProjectileType.LOB_CUSTOM:
                    {
                        var lp = m_customLobPool.Fetch();
                        lp.init(data, firedBy, location, angle, m_map);
                        projectile = lp;
                        break;
                    }
                case ProjectileData.ProjectileType.SKY:
                    {
                        // Sky projectiles ignore location and angle; they start at the owner's
                        // current target, or at the owner itself if there is none, and they take
                        // the spread.
                        var loc = firedBy.getOwner().getTargetThing() != null
                            ? firedBy.getOwner().getTargetThing().getLocation()
                            : firedBy.getOwner().getLocation();

                        var sp = m_skyPool.Fetch();
                        sp.init(data, firedBy, spread, loc, m_map);
                        projectile = sp;
                        break;
                    }
                case ProjectileData.ProjectileType.ARC:
                    {
                        var ap = m_arcPool.Fetch();
                        ap.init(data, firedBy, location, angle, m_map);
                        projectile = ap;
                        break;
                    }
                case ProjectileData.ProjectileType.CONE:
                    {
                        var ap = m_conePool.Fetch();
                        ap.init(data, firedBy, location, angle, m_map);
                        projectile = ap;
                        break;
                    }
                case ProjectileData.ProjectileType.INSTANT:
                    {
                        // the target coming in
                        target = target == null ? GameFilters.getClosestEnemy(firedBy.getOwner()) : target;
                        // If there is no enemy, nothing is fetched from the pool and create
                        // returns null.
                        if (target != null)
                        {
                            var ip = m_instantPool.Fetch();
                            ip.init(data, firedBy, location, target, m_map);
                            projectile = ip;
                        }
                        break;
                    }
            }

            // A null projectile, from an unmatched type or an instant shot with no target, is not
            // queued, so callers get null back.
            if (projectile != null)
            {
                add(projectile);
            }
            return projectile;
        }
    }
}
