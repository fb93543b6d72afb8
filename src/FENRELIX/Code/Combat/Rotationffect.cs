using FENRELIX;
using FENRELIX.Code.Things;
using FENRELIX.Code;
using FENRELIX.Code.Combat;

///----------------------------------------------------------------------------
///Causes a unit to turn faster or slower over time.
///----------------------------------------------------------------------------
namespace FENRELIX.Code.Combat
{
    /// <summary>
    /// Multiplies the unit's rotation speed by Modifier, once per application.
    /// </summary>
    public class Rotationffect : Effect
    {
        private static Pool<Rotationffect> s_pool;
        private Pool<Rotationffect> m_pool;
        /// <summary>
        /// Must run before createEffect, since s_pool stays null until then.
        /// </summary>
        public static void initPool()
        {
            s_pool = new Pool<Rotationffect>((Pool<Rotationffect> p) => new Rotationffect(p));
            PoolManager.add(s_pool);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static Rotationffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static Rotationffect createEffect(EffectData data, Weapon source)
        {
            Rotationffect pItem = s_pool.Fetch();
            pItem.init(data, source);
            return pItem;
        }
        public static void logPoolStats()
        {
        }

        ///----------------------------------------------------------------------------
        ///Constructs a new Rotationffect
        ///----------------------------------------------------------------------------
        protected Rotationffect(Pool<Rotationffect> pool)
        {
            m_pool = pool;
        }
        
        ///----------------------------------------------------------------------------
        ///Applies the effect to a unit.
        ///----------------------------------------------------------------------------
        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);
            Unit.modifyRotationSpeed(m_data.Modifier);
        }
        
        ///----------------------------------------------------------------------------
        ///Reapplies the effect (causes duration to be extended).
        ///------------------------------------------------------------------
        public override void reapply()
        {
            base.reapply();

            // Stacking is capped. With a maxStacks of 2, the modifier is applied at most 3 times
            // in total, counting the first application.
            if (m_data.Stacks && m_numStacks < m_data.m_maxStacks)
            {
                Unit.modifyRotationSpeed(m_data.Modifier);
                m_numStacks++;
            }
        }


        protected override void clear()
        {
            //Gets the inverse of the original
            float mod = 1.0f / m_data.Modifier;
            // Undoes the first application plus every stack. A Modifier of 2 with 2 stacks
            // multiplied by 8, so 0.5 is applied three times here.
            for (int i = 0; i < m_numStacks + 1; ++i)
            {
                Unit.modifyRotationSpeed(mod);
            }
            base.clear();
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
