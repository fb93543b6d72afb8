using FENRELIX;
using FENRELIX.Code.Things;
using FENRELIX.Code;
using FENRELIX.Code.Combat;

///----------------------------------------------------------------------------
///Causes a unit to heal over time.
///----------------------------------------------------------------------------
namespace FENRELIX.Code.Combat
{
    /// <summary>
    /// Heals the unit once per cooldown until the duration ends.
    /// </summary>
    public class HealOverTime : Effect
    {
        /// <summary>
        /// The world time of the next heal tick.
        /// </summary>
        private float m_nextHealTime;

        private static Pool<HealOverTime> s_pool;
        private Pool<HealOverTime> m_pool;
        /// <summary>
        /// Must run before createEffect, since s_pool stays null until then.
        /// </summary>
        public static void initPool()
        {
            s_pool = new Pool<HealOverTime>((Pool<HealOverTime> p) => new HealOverTime(p));
            PoolManager.add(s_pool);
        }

        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static HealOverTime createEffect(EffectData data)
        {
            return createEffect(data, null);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static HealOverTime createEffect(EffectData data, Weapon source)
        {
            HealOverTime pItem = s_pool.Fetch();
            pItem.init(data, source);
            return pItem;
        }
        public static void logPoolStats()
        {
        }

        ///----------------------------------------------------------------------------
        ///Constructs a new HealOverTime
        ///----------------------------------------------------------------------------
        protected HealOverTime(Pool<HealOverTime> pool)
        {
            m_pool = pool;
        }

        ///----------------------------------------------------------------------------
        ///Init default values.
        ///----------------------------------------------------------------------------
        protected override void defaults()
        {
            base.defaults();
            m_nextHealTime = 0.0f;
        }

        ///----------------------------------------------------------------------------
        ///Initialize
        ///----------------------------------------------------------------------------
        override public void init(EffectData data, Weapon source)
        {
            base.init(data, source);
            // The first tick is scheduled from init, not from affectUnit. With init at 10s and a
            // cooldown of 1, the first heal is at 11s.
            m_nextHealTime = World.getElapsedTime() + m_data.m_cooldown;
        }
        
        ///----------------------------------------------------------------------------
        ///Applies the effect to a unit.
        ///----------------------------------------------------------------------------
        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);
        }
        
        public override bool update(float elapsedSeconds)
        {
            // Unlike the base update, this calls clear directly rather than end.
            if (World.isTimePast(m_durationFinishTime))
            {
                clear();
                return true;
            }

            if (World.isTimePast(m_nextHealTime))
            {
                // A nonzero Amount heals a flat amount. Otherwise Modifier is passed to
                // healFraction.
                if (m_data.Amount != 0)
                    Unit.heal(m_data.Amount);
                else
                    Unit.healFraction(m_data.Modifier);
                // The next tick counts from the current time, so a late frame pushes back every
                // later tick.
                m_nextHealTime = World.getElapsedTime() + m_data.m_cooldown;
            }
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
