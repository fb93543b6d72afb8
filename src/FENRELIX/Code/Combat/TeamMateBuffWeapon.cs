/*
 * Sends buff projectiles from the owner to nearby friendly units. After base fire, unless that
 * returned Critical, it walks the owner's friendly units. It fires a projectile locked onto each
 * teammate other than the owner that is within the projectile's Range and in line of sight. It
 * stops once the number sent equals NumProjectiles.
 */
using System;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Combat
{
    public sealed class TeamMateBuffWeapon : Weapon
    {
        /// <summary>
        /// Cap on targets per fire, copied from data in init.
        /// </summary>
        private int m_numProjectiles;

        private static Pool<TeamMateBuffWeapon> s_pool;
        private Pool<TeamMateBuffWeapon> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<TeamMateBuffWeapon>(4,
                                          delegate(Pool<TeamMateBuffWeapon> p) { return new TeamMateBuffWeapon(p); }
                                         );
            PoolManager.add(s_pool);
        }

        public static TeamMateBuffWeapon create(
            WeaponData data, Unit owner, Map map)
        {
            TeamMateBuffWeapon obj = s_pool.Fetch();
            obj.init(data, owner, map);
            return obj;
        }

        public static void logPoolStats() { }

        private TeamMateBuffWeapon(Pool<TeamMateBuffWeapon> pool)
        {
            m_pool = pool;
        }

        protected override void defaults()
        {
            base.defaults();
            m_numProjectiles = 0;
        }

        public override void init(WeaponData data, Unit owner, Map map)
        {
            base.init(data, owner, map);

            m_numProjectiles = data.NumProjectiles;
        }

        protected override FireResult fire(Vector2 spawnLocation)
        {
            if(base.fire(spawnLocation) == FireResult.Critical)
            {
                return FireResult.Critical;
            }

            int numBuffed = 0;
            UnitArrayList units = UnitManager.getFriendlyUnits(m_owner);
            foreach(Unit target in units)
            {
                // Distance is compared squared, so a Range of 300 accepts a squared distance under
                // 90000.
                if(target.hasSameTeam(m_owner) && target != m_owner &&
                   Functions.distanceSqrd(m_owner, target) < Functions.sqr(m_projectileData.Range) &&
                   m_owner.hasLineOfSight(target))
                {
                    double targetAngle = Functions.getAngle(m_owner, target);
                    // Every projectile starts at spawnLocation and is aimed at and given the
                    // teammate as its target.
                    ProjectileManager.create(m_projectileData, this, spawnLocation, targetAngle, target);

                    numBuffed ++;
                }
                // Checked after each unit, buffed or not, so the loop stops as soon as the count
                // equals the cap.
                if(numBuffed == m_numProjectiles) { break; }
            }

            return FireResult.Normal;
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
