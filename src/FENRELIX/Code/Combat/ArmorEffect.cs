/*
 * Pooled effect that lowers a unit's armor by the Modifier on first application and, when the data
 * allows stacking, by another Modifier on each reapply. On clear it returns the whole sum at once.
 * Instances come from a static pool filled by initPool and go back to it on Dispose.
 */
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units;

namespace FENRELIX.Code.Combat
{
    public class ArmorEffect : Effect
    {
        private static Pool<ArmorEffect> s_pool;

        private Pool<ArmorEffect> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<ArmorEffect>(p => new ArmorEffect(p));
            PoolManager.add(s_pool);
        }

        public static ArmorEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }


        public static ArmorEffect createEffect(EffectData data, Weapon source)
        {
            var result = s_pool.Fetch();
            result.init(data, source);
            return result;
        }


        public static void logPoolStats()
        {
        }

        protected ArmorEffect(Pool<ArmorEffect> pool)
        {
            m_pool = pool;
        }

        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);

            // Subtracting means a positive Modifier weakens armor, while a negative one would
            // raise it.
            Unit.addArmor(-m_data.Modifier);
        }

        public override void reapply()
        {
            base.reapply();

            // Stacking has no upper limit here, unlike the capped stacks in the damage output
            // effect.
            if (m_data.Stacks)
            {
                m_numStacks++;
                Unit.addArmor(-m_data.Modifier);
            }
        }

        protected override void clear()
        {
            // Restores the first application plus one per stack. With a Modifier of 5 and two
            // stacking reapplies, 15 armor was removed, and 5 * (2 + 1) adds 15 back.
            Unit.addArmor(m_data.Modifier * (m_numStacks + 1));

            base.clear();
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
