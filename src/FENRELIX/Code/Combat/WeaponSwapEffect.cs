using FENRELIX;
using FENRELIX.Code.Things;
using FENRELIX.Code;
using FENRELIX.Code.Combat;

namespace FENRELIX.Code.Combat
{
    ///----------------------------------------------------------------------------
    ///Swaps a unit's weapon for a new temporary one for a given amount of time.
    ///----------------------------------------------------------------------------
    public class WeaponSwapEffect : Effect
    {
        /// <summary>
        /// The weapon the unit held before; its name is used to swap back.
        /// </summary>
        private Weapon m_oldWeapon;
        private Weapon m_newWeapon;
        private static Pool<WeaponSwapEffect> s_pool;
        private Pool<WeaponSwapEffect> m_pool;
        /// <summary>
        /// Must run before createEffect, since s_pool stays null until then.
        /// </summary>
        public static void initPool()
        {
            s_pool = new Pool<WeaponSwapEffect>((Pool<WeaponSwapEffect> p) => new WeaponSwapEffect(p));
            PoolManager.add(s_pool);
        }

        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static WeaponSwapEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static WeaponSwapEffect createEffect(EffectData data, Weapon source)
        {
            WeaponSwapEffect pItem = s_pool.Fetch();
            pItem.init(data, source);
            return pItem;
        }
        public static void logPoolStats()
        {
        }

        ///----------------------------------------------------------------------------
        ///Constructs a new WeaponSwapEffect
        ///----------------------------------------------------------------------------
        protected WeaponSwapEffect(Pool<WeaponSwapEffect> pool)
        {
            m_pool = pool;
        }

        ///----------------------------------------------------------------------------
        ///Init default values.
        ///----------------------------------------------------------------------------
        protected override void defaults()
        {
            m_oldWeapon = null;
            m_newWeapon = null;
            base.defaults();
        }

        ///----------------------------------------------------------------------------
        ///Applies the effect to a unit.
        ///----------------------------------------------------------------------------
        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);
            m_oldWeapon = unit.getPrimaryWeapon();
            // Keeps the weapon the swap returns, so clear can swap it out again.
            m_newWeapon = unit.swapWeapon(m_oldWeapon, m_data.m_name);
        }

        ///----------------------------------------------------------------------------
        ///Old weapon becomes new weapon again
        ///----------------------------------------------------------------------------
        protected override void clear()
        {
            // Unlike the other effects, the base clear runs before this effect's own undo step.
            base.clear();
            Unit.swapWeapon(m_newWeapon, m_oldWeapon.getName());
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }

    }
}
