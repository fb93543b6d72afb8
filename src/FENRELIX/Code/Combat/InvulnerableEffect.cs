using FENRELIX;
using FENRELIX.Code.Things;
using FENRELIX.Code;
using FENRELIX.Code.Combat;

namespace FENRELIX.Code.Combat
{
    ///----------------------------------------------------------------------------
    ///Causes a unit to not be able to be damaged for a given duration.
    ///Unit must be damageable and destructible, so implicitly must have a life unit.
    ///----------------------------------------------------------------------------
    public class InvulnerableEffect : Effect
    {

        private static Pool<InvulnerableEffect> s_pool;
        private Pool<InvulnerableEffect> m_pool;
        /// <summary>
        /// Must run before createEffect, since s_pool stays null until then.
        /// </summary>
        public static void initPool()
        {
            s_pool = new Pool<InvulnerableEffect>((Pool<InvulnerableEffect> p) => new InvulnerableEffect(p));
            PoolManager.add(s_pool);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static InvulnerableEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static InvulnerableEffect createEffect(EffectData data, Weapon source)
        {
            InvulnerableEffect pItem = s_pool.Fetch();
            pItem.init(data, source);
            return pItem;
        }
        public static void logPoolStats()
        {
        }
        ///----------------------------------------------------------------------------
        ///Constructs a new InvulnerableEffect
        ///----------------------------------------------------------------------------
        protected InvulnerableEffect(Pool<InvulnerableEffect> pool)
        {
            m_pool = pool;
        }
        
        ///----------------------------------------------------------------------------
        ///Init default values.
        ///----------------------------------------------------------------------------
        protected override void defaults()
        {
            base.defaults();
        }
        
        ///----------------------------------------------------------------------------
        ///Applies the effect to a unit.
        ///----------------------------------------------------------------------------
        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);
            // A Modifier of 0 makes the unit vulnerable, and any other value makes it
            // invulnerable.
            if (m_data.Modifier == 0.0f)
                unit.setVulnerable();
            else
                unit.setInvulnerable();
        }
        
        protected override void clear()
        {
            // Sets the opposite of what affectUnit set. The state the unit had before is not
            // recorded.
            if (m_data.Modifier == 0.0f)
                Unit.setInvulnerable();
            else
                Unit.setVulnerable();
            // Vulnerability is switched back before the base clear.
            base.clear();
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
