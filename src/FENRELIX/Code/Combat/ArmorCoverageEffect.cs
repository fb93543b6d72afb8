/*
 * Pooled effect that widens a unit's armor coverage angle by the effect data's Modifier, read as
 * degrees and converted to radians, and takes the same angle back when cleared. initPool must run
 * before createEffect, which fetches an instance from the shared pool and initialises it with the
 * data and optional weapon. Dispose returns the instance to that pool, so it must not be used
 * afterwards.
 */
using Microsoft.Xna.Framework;

using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units;

namespace FENRELIX.Code.Combat
{
    public class ArmorCoverageEffect : Effect
    {
        private static Pool<ArmorCoverageEffect> s_pool;

        private Pool<ArmorCoverageEffect> m_pool;

        public static void initPool()
        {
            // The factory lambda hands each new instance the pool that built it, so Dispose can
            // release it through m_pool without touching the static field.
            s_pool = new Pool<ArmorCoverageEffect>(p => new ArmorCoverageEffect(p));
            PoolManager.add(s_pool);
        }

        public static ArmorCoverageEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }


        public static ArmorCoverageEffect createEffect(EffectData data, Weapon source)
        {
            var result = s_pool.Fetch();
            result.init(data, source);
            return result;
        }


        public static void logPoolStats()
        {
        }

        protected ArmorCoverageEffect(Pool<ArmorCoverageEffect> pool)
        {
            m_pool = pool;
        }

        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);

            // A Modifier of 15 gives about 0.2618 radians, and clear subtracts that same value.
            var modifierRadians = MathHelper.ToRadians(m_data.Modifier);
            Unit.addArmorCoverage(modifierRadians);
        }

        /// <summary>
        /// Reapplying adds no further coverage, so the angle this class adds never exceeds one
        /// Modifier, and clear removes exactly that amount.
        /// </summary>
        public override void reapply()
        {
            base.reapply();
        }

        protected override void clear()
        {
            var modifierRadians = MathHelper.ToRadians(m_data.Modifier);
            Unit.addArmorCoverage(-modifierRadians);

            base.clear();
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
