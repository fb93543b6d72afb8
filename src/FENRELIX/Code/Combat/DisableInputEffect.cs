/*
 * Pooled effect that switches off a unit's input while active and switches it back on when
 * cleared. Reapplying runs only the base behaviour and does not disable input again. createEffect
 * fetches and initialises instances once initPool has run, and Dispose releases them to their
 * pool.
 */
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units;

namespace FENRELIX.Code.Combat
{
    public class DisableInputEffect : Effect
    {
        private static Pool<DisableInputEffect> s_pool;

        private Pool<DisableInputEffect> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<DisableInputEffect>(p => new DisableInputEffect(p));
            PoolManager.add(s_pool);
        }

        public static DisableInputEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }


        public static DisableInputEffect createEffect(EffectData data, Weapon source)
        {
            var result = s_pool.Fetch();
            result.init(data, source);
            return result;
        }


        public static void logPoolStats()
        {
        }

        protected DisableInputEffect(Pool<DisableInputEffect> pool)
        {
            m_pool = pool;
        }

        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);

            // This call is paired with enableInput in clear, so each effect disables and
            // re-enables input exactly once.
            Unit.disableInput();
        }

        public override void reapply()
        {
            base.reapply();
        }

        protected override void clear()
        {
            Unit.enableInput();

            base.clear();
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
