/*
 * Pooled effect that blocks a unit's attacks for the effect's duration and restarts the block on
 * each reapply. Clearing does nothing beyond the base class, because the block is handed a
 * duration through Status and nothing here lifts it early. initPool, createEffect and Dispose
 * handle pooling as in the other effects.
 */
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units;

namespace FENRELIX.Code.Combat
{
    public class DisarmEffect : Effect
    {
        private static Pool<DisarmEffect> s_pool;

        private Pool<DisarmEffect> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<DisarmEffect>(p => new DisarmEffect(p));
            PoolManager.add(s_pool);
        }

        public static DisarmEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }


        public static DisarmEffect createEffect(EffectData data, Weapon source)
        {
            var result = s_pool.Fetch();
            result.init(data, source);
            return result;
        }


        public static void logPoolStats()
        {
        }

        protected DisarmEffect(Pool<DisarmEffect> pool)
        {
            m_pool = pool;
        }

        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);

            Unit.Status.disableAttackForDuration(m_data.Duration);
        }

        public override void reapply()
        {
            base.reapply();

            // Passes the full data Duration again, so every reapply restarts the block for the
            // whole length.
            Unit.Status.disableAttackForDuration(m_data.Duration);
        }

        protected override void clear()
        {
            base.clear();
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
