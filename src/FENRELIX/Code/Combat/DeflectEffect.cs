/*
 * Pooled effect that adds the Modifier to a unit's reflection while active and subtracts the same
 * amount on clear. It has no reapply override of its own. initPool, createEffect and Dispose
 * manage the pooled instance as in the other effects.
 */
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units;

namespace FENRELIX.Code.Combat
{
    public class DeflectEffect : Effect
    {
        private static Pool<DeflectEffect> s_pool;

        private Pool<DeflectEffect> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<DeflectEffect>(p => new DeflectEffect(p));
            PoolManager.add(s_pool);
        }

        public static DeflectEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }


        public static DeflectEffect createEffect(EffectData data, Weapon source)
        {
            var result = s_pool.Fetch();
            result.init(data, source);
            return result;
        }


        public static void logPoolStats()
        {
        }

        protected DeflectEffect(Pool<DeflectEffect> pool)
        {
            m_pool = pool;
        }

        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);

            Unit.modifyReflection(m_data.Modifier);
        }

        protected override void clear()
        {
            // Subtracting the same Modifier that affectUnit added leaves a net change of zero.
            Unit.modifyReflection(-m_data.Modifier);

            base.clear();
        }
        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
