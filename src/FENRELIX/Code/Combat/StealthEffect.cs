using FENRELIX;
using FENRELIX.Code.Things;
using FENRELIX.Code;
using FENRELIX.Code.Combat;

///----------------------------------------------------------------------------
///Causes a unit to become more or less stealthy over time
///----------------------------------------------------------------------------
namespace FENRELIX.Code.Combat
{
    public class StealthEffect : Effect
    {
        private static Pool<StealthEffect> s_pool;
        private Pool<StealthEffect> m_pool;
        /// <summary>
        /// Must run before createEffect, since s_pool stays null until then.
        /// </summary>
        public static void initPool()
        {
            s_pool = new Pool<StealthEffect>((Pool<StealthEffect> p) => new StealthEffect(p));
            PoolManager.add(s_pool);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static StealthEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static StealthEffect createEffect(EffectData data, Weapon source)
        {
            StealthEffect pItem = s_pool.Fetch();
            pItem.init(data, source);
            return pItem;
        }
        public static void logPoolStats()
        {
        }

        ///----------------------------------------------------------------------------
        ///Constructs a new StealthEffect
        ///----------------------------------------------------------------------------
        protected StealthEffect(Pool<StealthEffect> pool)
        {
            m_pool = pool;
        }
        
        ///----------------------------------------------------------------------------
        ///Applies the effect to a unit.
        ///----------------------------------------------------------------------------
        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);
            // Stealth is additive, so this effect's share can be removed on clear.
            Unit.addStealth(m_data.Modifier);
            // Targeters are cleared only when the unit's total stealth is above zero after the
            // change.
            if (Unit.getStealth() > 0.0f)
            {
                unit.clearTargeters();
            }
        }
        
        ///----------------------------------------------------------------------------
        ///Reapplies the effect (causes duration to be extended).
        ///----------------------------------------------------------------------------
        public override void reapply()
        {
            // Only extends the duration. Stealth is never added twice, so clear removes exactly
            // one Modifier.
            base.reapply();
        }

        protected override void clear()
        {
            // Removes the same amount affectUnit added.
            Unit.addStealth(-m_data.Modifier);
            base.clear();
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
