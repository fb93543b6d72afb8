/*
 * Pooled effect that replaces a unit's damage taken multiplier with the Modifier and remembers the
 * previous value so clear can write it back. Reapplying can only raise the multiplier. Its
 * constructor is private, so only its own initPool factory builds instances.
 */
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units;

namespace FENRELIX.Code.Combat
{
    public class DamageTakenEffect : Effect
    {
        private static Pool<DamageTakenEffect> s_pool;

        private Pool<DamageTakenEffect> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<DamageTakenEffect>(p => new DamageTakenEffect(p));
            PoolManager.add(s_pool);
        }

        public static DamageTakenEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }


        public static DamageTakenEffect createEffect(EffectData data, Weapon source)
        {
            var result = s_pool.Fetch();
            result.init(data, source);
            return result;
        }


        public static void logPoolStats()
        {
        }

        private DamageTakenEffect(Pool<DamageTakenEffect> pool)
        {
            m_pool = pool;
        }

        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);

            // The value is saved before it is overwritten. clear restores this exact value,
            // whatever changes were made in between.
            m_originalValue = Unit.getDamageTakenMultiplier();
            Unit.setDamageTakenMultiplier(m_data.Modifier);
        }

        public override void reapply()
        {
            base.reapply();

            // Only replace if we're higher
            if (m_data.Modifier > Unit.getDamageTakenMultiplier())
            {
                // If the current value is 1.5, a Modifier of 2 replaces it here, while 1.25 leaves
                // 1.5 in place.
                Unit.setDamageTakenMultiplier(m_data.Modifier);
            }
        }

        protected override void clear()
        {
            Unit.setDamageTakenMultiplier(m_originalValue);

            base.clear();
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
