/*
 * Makes its owner jump. fire sets an activated flag, and each update while it is set pushes the
 * owner up until FlightUpTime has passed since the fire, then pushes down by the same thrust. When
 * the owner's height reaches zero, update clears the flag and spawns the projectile at the landing
 * spot. It also checks for a bottomless pit and turns camera height tracking back on, which fire
 * turned off when the jump began at ground level. onUnequip also restores camera tracking.
 */
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Combat
{
    public sealed class JumpWeapon : Weapon
    {
        /// <summary>
        /// True from fire until landing; while set, update drives the owner's flight.
        /// </summary>
        private bool m_activated;

        private static Pool<JumpWeapon> s_pool;
        private Pool<JumpWeapon> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<JumpWeapon>(1,
                                          delegate(Pool<JumpWeapon> p) { return new JumpWeapon(p); }
                                         );
            PoolManager.add(s_pool);
        }

        public static JumpWeapon create(
            WeaponData data, Unit owner, Map map)
        {
            JumpWeapon obj = s_pool.Fetch();
            obj.init(data, owner, map);
            return obj;
        }

        public static void logPoolStats() { }

        private JumpWeapon(Pool<JumpWeapon> pool)
        {
            m_pool = pool;
        }

        protected override void defaults()
        {
            base.defaults();
            m_activated = false;
        }

        public override void update(float ticksPerSecond)
        {
            base.update(ticksPerSecond);
            if(m_activated)
            {
                // Time is measured from the last fire, so FlightUpTime 0.5 rises for half a second
                // and then thrusts downward.
                if (!World.isTimePast(getLastFireTime() + m_data.FlightUpTime))
                {
                    m_owner.fly(m_data.FlightThrust);
                }
                else
                {
                    m_owner.fly(m_data.FlightThrust * -1f);
                }

                // Uses <= rather than == so that a step that takes height below zero still counts
                // as landing.
                if (m_owner.getZLocation() <= 0)
                {
                    m_activated = false;
                    Vector2 location = m_owner.getLocation();
                    ProjectileManager.create(m_projectileData, this, location,
                                              m_owner.getAngle());
                    m_owner.checkBottomlessPit();
                    m_owner.CameraTrackZ = true;
                }
            }
        }

        protected override FireResult fire(Vector2 spawnLocation)
        {
            m_activated = true;
            // Only a jump started at ground level turns camera height tracking off.
            if(m_owner.getZLocation() == 0)
            {
                m_owner.CameraTrackZ = false;
            }

            return base.fire(spawnLocation);
        }

        protected override bool canFire()
        {
            return base.canFire();
        }

        public override void onUnequip()
        {
            // Turns tracking back on so unequipping mid-jump does not leave the camera ignoring
            // height.
            base.onUnequip();
            if(m_owner != null)
            {
                m_owner.CameraTrackZ = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
