/*
 * Gives its owner bursts of flight from a thrust store that works like a clip. Each fire with
 * positive FlightThrust spends one unit. Once ReloadTime has passed since the last fire, update
 * refills one unit per Cooldown, capped at ClipSize. canFire lets firing on consecutive frames
 * continue, but needs a quarter of ClipSize to start a new burst, and onWorldStart refills the
 * store.
 */
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Combat
{
    public sealed class JetpackWeapon : Weapon
    {
        /// <summary>
        /// Remaining thrust, kept between 0 and ClipSize while refilling.
        /// </summary>
        private int m_thrust;
        /// <summary>
        /// World time after which the next unit of thrust may be added.
        /// </summary>
        private float m_nextThrustRecharge;

        private static Pool<JetpackWeapon> s_pool;
        private Pool<JetpackWeapon> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<JetpackWeapon>(0,
                                          delegate(Pool<JetpackWeapon> p) { return new JetpackWeapon(p); }
                                         );
            PoolManager.add(s_pool);
        }

        public static JetpackWeapon create(
            WeaponData data, Unit owner, Map map)
        {
            JetpackWeapon obj = s_pool.Fetch();
            obj.init(data, owner, map);
            return obj;
        }

        public static void logPoolStats() { }

        private JetpackWeapon(Pool<JetpackWeapon> pool)
        {
            m_pool = pool;
        }

        protected override void defaults()
        {
            base.defaults();
            m_thrust = 0;
            m_nextThrustRecharge = 0f;
        }

        public override void init(WeaponData data, Unit owner, Map map)
        {
            base.init(data, owner, map);

            // The store starts full.
            m_thrust = m_data.ClipSize;
        }

        public override void update(float ticksPerSecond)
        {
            // No refill happens while the weapon is still being fired. With ReloadTime 1, thrust
            // starts returning only one second after the last fire.
            if (World.isTimePast(getLastFireTime() + m_data.ReloadTime))
            {
                if (World.isTimePast(m_nextThrustRecharge))
                {
                    m_thrust ++;
                    m_nextThrustRecharge = World.getElapsedTime() + m_data.Cooldown;
                }

                m_thrust = Functions.clamp(m_thrust, 0, m_data.ClipSize);
            }
        }

        protected override FireResult fire(Vector2 spawnLocation)
        {
            // With FlightThrust at 0 or less, firing neither lifts the owner nor spends thrust.
            if (m_data.FlightThrust > 0)
            {
                m_owner.fly(m_data.FlightThrust);
                m_thrust --;
            }

            return base.fire(spawnLocation);
        }

        protected override bool canFire()
        {
            // The checks run in order: empty store first, then the consecutive-frame exemption,
            // then the quarter threshold. With ClipSize 20, a new burst needs 5 thrust, while an
            // ongoing one runs down to 1.
            if (m_thrust <= 0)
            {
                return false;
            }

            //If are firing in consecutive frames, we are still flying
            if(getLastFireFrame() == World.getFrame() - 1)
            {
                return true;
            }

            //Make sure we don't fire twice in one refill.
            if (m_thrust < m_data.ClipSize * 0.25f)
            {
                return false;
            }

            return true;

        }

        public override void onWorldStart()
        {
            base.onWorldStart();
            // Refills the store and allows an immediate recharge at world start.
            m_thrust = m_data.ClipSize;
            m_nextThrustRecharge = 0;
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
