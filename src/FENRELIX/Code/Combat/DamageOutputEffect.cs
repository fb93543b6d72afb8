/*
 * Pooled effect that scales a unit's damage output by the Modifier and applies it again on each
 * reapply while stacking is enabled and the stack count is below the data's maximum. On clear it
 * applies the reciprocal once per application. Pooling follows the other effects: initPool first,
 * then createEffect fetches and initialises, and Dispose releases.
 */
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units;

namespace FENRELIX.Code.Combat
{
    public class DamageOutputEffect : Effect
    {
        private static Pool<DamageOutputEffect> s_pool;

        private Pool<DamageOutputEffect> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<DamageOutputEffect>(p => new DamageOutputEffect(p));
            PoolManager.add(s_pool);
        }

        public static DamageOutputEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }


        public static DamageOutputEffect createEffect(EffectData data, Weapon source)
        {
            var result = s_pool.Fetch();
            result.init(data, source);
            return result;
        }


        public static void logPoolStats()
        {
        }

        protected DamageOutputEffect(Pool<DamageOutputEffect> pool)
        {
            m_pool = pool;
        }

        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);

            Unit.modifyDamageOutput(m_data.Modifier);
        }

        public override void reapply()
        {
            base.reapply();

            // m_numStacks counts applications beyond the first, so at most m_maxStacks extra
            // applications are made.
            if (m_data.Stacks && m_numStacks < m_data.m_maxStacks)
            {
                Unit.modifyDamageOutput(m_data.Modifier);
                m_numStacks++;
            }
        }

        protected override void clear()
        {
            var undo = 1.0f / m_data.Modifier;

            // This makes one undo for the initial application plus one per stack. With a Modifier
            // of 1.2 and two stacks, 1/1.2 is applied three times.
            for (int i = 0; i < m_numStacks+1; i++)
            {
                Unit.modifyDamageOutput(undo);
            }

            base.clear();
        }


        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
