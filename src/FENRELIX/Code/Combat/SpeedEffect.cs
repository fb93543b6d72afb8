/*
 * Changes a unit's movement speed for the effect's duration, multiplying or adding according to
 * the data's change type. A multiply by zero is treated as a freeze that locks movement instead of
 * changing speed. initPool must set up the pool before createEffect fetches an instance and runs
 * init on it, and Dispose(bool) releases the instance back. reapply extends the duration and, when
 * the data allows stacking, applies the modifier again up to m_maxStacks, counting each stack in
 * m_numStacks. clear undoes the first application plus every stack.
 */
using FENRELIX;
using FENRELIX.Code.Things;
using FENRELIX.Code;
using FENRELIX.Code.Combat;

///----------------------------------------------------------------------------
///Causes a unit to move slower or faster over time.
///----------------------------------------------------------------------------
namespace FENRELIX.Code.Combat
{
    public class SpeedEffect : Effect
    {
        private static Pool<SpeedEffect> s_pool;
        private Pool<SpeedEffect> m_pool;
        public static void initPool()
        {
            s_pool = new Pool<SpeedEffect>((Pool<SpeedEffect> p) => new SpeedEffect(p));
            PoolManager.add(s_pool);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static SpeedEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static SpeedEffect createEffect(EffectData data, Weapon source)
        {
            // s_pool stays null until initPool has run. init resets the fetched object, so state
            // left from an earlier use is cleared.
            SpeedEffect pItem = s_pool.Fetch();
            pItem.init(data, source);
            return pItem;
        }
        public static void logPoolStats()
        {
        }

        ///----------------------------------------------------------------------------
        ///Constructs a new SpeedEffect
        ///----------------------------------------------------------------------------
        protected SpeedEffect(Pool<SpeedEffect> pool)
        {
            m_pool = pool;
        }
        
        ///----------------------------------------------------------------------------
        ///Applies the effect to a unit.
        ///----------------------------------------------------------------------------

        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);
            if (m_data.m_changeType == EffectData.ChangeType.MULTIPLY)
            {
                //Special case for freeze - disables movement entirely
                if (m_data.Modifier == 0.0f)
                {
                    // For a freeze, the status timer blocks movement for Duration and speed is
                    // left untouched, which is why clear only inverts a positive modifier.
                    unit.Status.disableMoveForDuration(m_data.Duration);
                    if (m_data.PlayStunGraphic)
                    {
                        Unit.onStun(m_data.Duration);
                    }
                }
                else
                {
                    Unit.modifySpeed(m_data.Modifier);
                    return;
                }
            }
            else if (m_data.m_changeType == EffectData.ChangeType.ADD)
            {
                Unit.addSpeed(m_data.Modifier);
            }
        }

        ///----------------------------------------------------------------------------
        ///Reapplies the effect (causes duration to be extended).
        ///----------------------------------------------------------------------------
        public override void reapply()
        {
            base.reapply();

            if (m_data.m_changeType == EffectData.ChangeType.MULTIPLY)
            {
                if (m_data.Modifier == 0.0f)
                {
                    // A reapplied freeze restarts the move lock for a full Duration and never
                    // counts a stack.
                    Unit.Status.disableMoveForDuration(m_data.Duration);
                    if (m_data.PlayStunGraphic)
                    {
                        Unit.onStun(m_data.Duration);
                    }
                }

                else if(m_data.Stacks && m_numStacks < m_data.m_maxStacks)
                {
                    // With m_maxStacks 2 and modifier 0.5, the first application and two reapplies
                    // give 0.5 × 0.5 × 0.5 = 0.125. Any later reapply only extends the time.
                    Unit.modifySpeed(m_data.Modifier);
                    m_numStacks++;
                }
            }
            else if(m_data.m_changeType == EffectData.ChangeType.ADD)
            {
                if (m_data.Stacks && m_numStacks < m_data.m_maxStacks)
                {
                    Unit.addSpeed(m_data.Modifier);
                    m_numStacks++;
                }
            }
        }

        protected override void clear()
        {
            if (m_data.m_changeType == EffectData.ChangeType.MULTIPLY)
            {
                //Gets the inverse of the original
                if (m_data.Modifier > 0.0f)
                {
                    // The inverse is applied once per application: 1 / 0.5 = 2, applied three
                    // times for two stacks, gives ×8 and cancels the ×0.125.
                    float mod = 1.0f / m_data.Modifier;
                    for (int i = 0; i < m_numStacks + 1; ++i)
                    {
                        Unit.modifySpeed(mod);
                    }
                }
            }
            else if (m_data.m_changeType == EffectData.ChangeType.ADD)
            {
                // The negated modifier is applied once per application: modifier 3 with two stacks
                // added 9 in total, and three steps of -3 remove it.
                float mod = 0.0f - m_data.Modifier;
                for (int i = 0; i < m_numStacks + 1; ++i)
                {
                    Unit.addSpeed(mod);
                }
            }
            // Base clear runs last, so Unit is still set for its animation and clear effects after
            // speed is restored.
            base.clear();
        }

        protected override void Dispose(bool disposing)
        {
            // Returns this object to the pool it was created for; init must run again before it is
            // reused.
            m_pool.Release(this);
        }
    }
}
