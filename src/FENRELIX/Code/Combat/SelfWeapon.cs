/*
 * Applies its effect to the owner instead of launching anything. After base fire, unless that
 * returned Critical, it heals by HealFraction, deals random self-damage between DamageLow and
 * DamageHigh, and calls swapWeapon. It then applies flight thrust. canFire refuses a healing
 * weapon while the owner is at full health.
 */
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Combat
{
    public sealed class SelfWeapon : Weapon
    {
        private static Pool<SelfWeapon> s_pool;
        private Pool<SelfWeapon> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<SelfWeapon>(48,
                                          delegate(Pool<SelfWeapon> p) { return new SelfWeapon(p); }
                                         );
            PoolManager.add(s_pool);
        }

        public static SelfWeapon create(
            WeaponData data, Unit owner, Map map)
        {
            SelfWeapon obj = s_pool.Fetch();
            obj.init(data, owner, map);
            return obj;
        }

        public static void logPoolStats() { }

        private SelfWeapon(Pool<SelfWeapon> pool)
        {
            m_pool = pool;
        }

        protected override FireResult fire(Vector2 spawnLocation)
        {
            if(base.fire(spawnLocation) == FireResult.Critical)
            {
                return FireResult.Critical;
            }

            // Heal, damage and swap need valid projectile data; flight thrust does not.
            if (m_validProjectileData)
            {
                if (m_projectileData.HealFraction > 0f)
                {
                    m_owner.healFraction(m_projectileData.HealFraction);
                }

                if (m_projectileData.DamageLow > 0)
                {
                    // Self-damage applies only when DamageLow is positive, and is drawn from the
                    // DamageLow to DamageHigh range.
                    m_owner.takeDamage(RandomMath.RandomInt(m_projectileData.DamageLow,
                                                            m_projectileData.DamageHigh));
                }

                // Passes this weapon and ChainOnHold to the owner's swapWeapon.
                m_owner.swapWeapon(this,
                                   m_data.ChainOnHold);
            }

            if (m_data.FlightThrust > 0)
            {
                m_owner.fly(m_data.FlightThrust);
            }

            return FireResult.Normal;
        }

        protected override bool canFire()
        {
            if (m_validProjectileData)
            {
                if (m_projectileData.HealFraction > 0f)
                {
                    // Checked before the base rules, so a healing weapon never fires for an owner
                    // at full health.
                    if (m_owner.getHealthFraction() >= 1f) { return false; }
                }
            }
            return base.canFire();
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
