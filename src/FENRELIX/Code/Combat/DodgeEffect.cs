/*
 * Pooled effect that adds a fixed dodge amount to a unit while active and removes it on clear,
 * ignoring the data's Modifier. Pooling follows the same initPool, createEffect and Dispose
 * pattern as the other effects.
 */
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units;

namespace FENRELIX.Code.Combat
{
    public class DodgeEffect : Effect
    {
        private static Pool<DodgeEffect> s_pool;

        private Pool<DodgeEffect> m_pool;

        /// <summary>
        /// The same constant is used in affectUnit and in clear, so the two changes cancel exactly.
        /// </summary>
        private const float DODGE_AMOUNT = 1.0f;

        public static void initPool()
        {
            s_pool = new Pool<DodgeEffect>(p => new DodgeEffect(p));
            PoolManager.add(s_pool);
        }

        public static DodgeEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }


        public static DodgeEffect createEffect(EffectData data, Weapon source)
        {
            var result = s_pool.Fetch();
            result.init(data, source);
            return result;
        }


        public static void logPoolStats()
        {
        }

        protected DodgeEffect(Pool<DodgeEffect> pool)
        {
            m_pool = pool;
        }

        /// <summary>
        /// This override only calls the base, since the class has no fields of its own to reset.
        /// </summary>
        protected override void defaults()
        {
            base.defaults();
        }

        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);

            Unit.addDodging(DODGE_AMOUNT);
        }

        protected override void clear()
        {
            Unit.addDodging(-DODGE_AMOUNT);

            base.clear();
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }

    }
}
