/*
 * Pooled effect that sets a unit's disable-on-hit duration to the Modifier while active and sets
 * it to zero on clear. Reapply runs only the base behaviour. Pool setup, creation and release
 * follow the same pattern as the other effects.
 */
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units;

namespace FENRELIX.Code.Combat
{
    public class DisableOnHitEffect : Effect
    {
        private static Pool<DisableOnHitEffect> s_pool;

        private Pool<DisableOnHitEffect> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<DisableOnHitEffect>(p => new DisableOnHitEffect(p));
            PoolManager.add(s_pool);
        }

        public static DisableOnHitEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }


        public static DisableOnHitEffect createEffect(EffectData data, Weapon source)
        {
            var result = s_pool.Fetch();
            result.init(data, source);
            return result;
        }


        public static void logPoolStats()
        {
        }

        protected DisableOnHitEffect(Pool<DisableOnHitEffect> pool)
        {
            m_pool = pool;
        }

        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);

            // The duration is assigned, not added, so overlapping effects of this type do not sum,
            // and the latest one wins.
            Unit.setDisableOnHitDuration(m_data.Modifier);
        }

        public override void reapply()
        {
            base.reapply();
        }

        protected override void clear()
        {
            // Clear writes zero rather than a saved earlier value, so any duration set before this
            // effect is not brought back.
            Unit.setDisableOnHitDuration(0);

            base.clear();
        }
        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
