/*
 * Pooled effect that passes the Modifier to the unit's critical chance on application and passes
 * its reciprocal on clear. Reapply adds nothing beyond the base class, so the change is made once
 * per effect. Instances are fetched and initialised through createEffect after initPool has run,
 * and Dispose releases them to their pool.
 */
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units;

namespace FENRELIX.Code.Combat
{
    public class CriticalFireChanceEffect : Effect
    {
        private static Pool<CriticalFireChanceEffect> s_pool;

        private Pool<CriticalFireChanceEffect> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<CriticalFireChanceEffect>(p => new CriticalFireChanceEffect(p));
            PoolManager.add(s_pool);
        }

        public static CriticalFireChanceEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }


        public static CriticalFireChanceEffect createEffect(EffectData data, Weapon source)
        {
            var result = s_pool.Fetch();
            result.init(data, source);
            return result;
        }


        public static void logPoolStats()
        {
        }

        protected CriticalFireChanceEffect(Pool<CriticalFireChanceEffect> pool)
        {
            m_pool = pool;
        }

        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);

            Unit.modifyCriticalChance(m_data.Modifier);
        }

        public override void reapply()
        {
            base.reapply();
        }

        protected override void clear()
        {
            // A Modifier of 1.5 is undone with about 0.667. A Modifier of zero makes this float
            // division yield infinity.
            var undo = 1.0f /  m_data.Modifier;
            Unit.modifyCriticalChance(undo);

            base.clear();
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
