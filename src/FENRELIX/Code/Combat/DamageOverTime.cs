/*
 * Pooled effect that damages its unit by a fixed amount once per cooldown interval until its
 * duration ends, crediting the weapon that caused it. The caller sets the amount after creation.
 * update is polled with the frame time and returns true once the effect has cleared itself. Both
 * timers are absolute world times, checked through World.isTimePast.
 */
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units;

namespace FENRELIX.Code.Combat
{
    public class DamageOverTime : Effect
    {
        private static Pool<DamageOverTime> s_pool;

        /// <summary>
        /// Absolute world time at which the next tick is due.
        /// </summary>
        private float m_nextDamageTime;
        /// <summary>
        /// Weapon passed to takeDamage as the origin of each tick; it is null when the effect is
        /// created without a source.
        /// </summary>
        private Weapon m_source;

        private Pool<DamageOverTime> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<DamageOverTime>(p => new DamageOverTime(p));
            PoolManager.add(s_pool);
        }


        public static DamageOverTime createEffect(EffectData data)
        {
            return createEffect(data, null);
        }


        public static DamageOverTime createEffect(EffectData data, Weapon source)
        {
            var result = s_pool.Fetch();
            result.init(data, source);
            return result;
        }


        public static void logPoolStats()
        {
        }

        protected DamageOverTime(Pool<DamageOverTime> pool)
        {
            m_pool = pool;
        }

        protected override void defaults()
        {
            base.defaults();

            // Pooled instances are reused, so the source is reset to keep a recycled effect from
            // crediting an earlier weapon.
            m_nextDamageTime = 0;
            m_source = null;
        }

        public override void init(EffectData data, Weapon source)
        {
            base.init(data, source);
            // The first tick lands one cooldown after init, not at once.
            m_nextDamageTime = World.getElapsedTime() + m_data.m_cooldown;
            m_source = source;
        }

        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);
        }

        public override bool update(float elapsedSeconds)
        {
            // Expiry is checked first, so a tick that falls due on the frame the duration ends is
            // skipped.
            if (World.isTimePast(m_durationFinishTime))
            {
                clear();
                return true; // I'm done
            }

            if (World.isTimePast(m_nextDamageTime))
            {
                Unit.takeDamage(m_amount, false, 1.0f, false, m_source, Unit.getLocation());

                // The next tick is scheduled from the current time rather than from the due time,
                // so frame lag pushes later ticks back, and at most one tick happens per update.
                m_nextDamageTime = World.getElapsedTime() + m_data.m_cooldown;
            }

            return false; // still going
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }

    }
}
