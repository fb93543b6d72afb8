using System;
using FENRELIX;
using FENRELIX.Code.Things;
using FENRELIX.Code;
using FENRELIX.Code.Combat;

///----------------------------------------------------------------------------
///Causes a unit to destroy projectiles fired close to it
///----------------------------------------------------------------------------
namespace FENRELIX.Code.Combat
{
    public class ProjectileDefenseEffect : Effect
    {
        /// <summary>
        /// Seconds left before the next projectile can be removed. It counts down by the frame
        /// time.
        /// </summary>
        private float m_cooldownRemaining;

        private static Pool<ProjectileDefenseEffect> s_pool;
        private Pool<ProjectileDefenseEffect> m_pool;
        /// <summary>
        /// Must run before createEffect, since s_pool stays null until then.
        /// </summary>
        public static void initPool()
        {
            s_pool = new Pool<ProjectileDefenseEffect>((Pool<ProjectileDefenseEffect> p) => new ProjectileDefenseEffect(p));
            PoolManager.add(s_pool);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static ProjectileDefenseEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static ProjectileDefenseEffect createEffect(EffectData data, Weapon source)
        {
            ProjectileDefenseEffect pItem = s_pool.Fetch();
            pItem.init(data, source);
            return pItem;
        }
        public static void logPoolStats()
        {
        }

        ///----------------------------------------------------------------------------
        ///Constructs a new ProjectileDefenseEffect
        ///----------------------------------------------------------------------------
        protected ProjectileDefenseEffect(Pool<ProjectileDefenseEffect> pool)
        {
            m_pool = pool;
        }
        
        ///----------------------------------------------------------------------------
        ///Init default values.
        ///----------------------------------------------------------------------------
        protected override void defaults()
        {
            m_cooldownRemaining = 0.0f;
            base.defaults();
        }

        public override bool update(float elapsedSeconds)
        {
            //Update duration
            if (base.update(elapsedSeconds))
                return true;
            
            // No projectiles are checked while cooling down.
            if(m_cooldownRemaining > 0)
            {
                m_cooldownRemaining -= elapsedSeconds;
                return false;
            }

            // Only the nearest projectile is checked. If it is out of range, none are removed this
            // frame.
            Projectile projectile = GameFilters.getClosestProjectile(Unit.getLocation());
            if (projectile != null)
            {
                // Squared distances are compared. A range of 3 means within a squared distance of
                // 9.
                if (Functions.distanceSqrd(projectile.getLocation(), Unit.getLocation()) < Math.Pow(m_data.m_range, 2))
                {
                    ProjectileManager.remove(projectile);
                    // The cooldown only restarts after a projectile has been removed.
                    m_cooldownRemaining = m_data.m_cooldown;
                }
            }

            return false;
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
