using FENRELIX;
using FENRELIX.Code.Things;
using FENRELIX.Code;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;
///----------------------------------------------------------------------------
///Changes a unit's grip for a given amount of time.
///----------------------------------------------------------------------------
namespace FENRELIX.Code.Combat
{
    /// <summary>
    /// Multiplies the unit's grip by Modifier while active and multiplies by the inverse when
    /// cleared.
    /// </summary>
    public class GripEffect : Effect
    {

        private static Pool<GripEffect> s_pool;
        private Pool<GripEffect> m_pool;
        /// <summary>
        /// Must run before createEffect, since s_pool stays null until then.
        /// </summary>
        public static void initPool()
        {
            s_pool = new Pool<GripEffect>((Pool<GripEffect> p) => new GripEffect(p));
            PoolManager.add(s_pool);
        }

        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static GripEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static GripEffect createEffect(EffectData data, Weapon source)
        {
            // Fetch reuses or constructs an instance. init resets its state from data.
            GripEffect pItem = s_pool.Fetch();
            pItem.init(data, source);
            return pItem;
        }
        public static void logPoolStats()
        {
        }

        ///----------------------------------------------------------------------------
        ///Constructs a new GripEffect
        ///----------------------------------------------------------------------------
        protected GripEffect(Pool<GripEffect> pool)
        {
            m_pool = pool;
        }
        
        ///----------------------------------------------------------------------------
        ///Applies the effect to a unit.
        ///----------------------------------------------------------------------------
        public override void affectUnit(Unit unit)
        {
            // base.affectUnit stores the unit, which the Unit property below relies on.
            base.affectUnit(unit);
            //want grip to be immediately restored
            Unit.modifyGrip(m_data.Modifier);
        }

        protected override void clear()
        {
            // Uses the inverse factor, so Modifier must be nonzero. For example, a Modifier of 2
            // applies 0.5.
            float invAmount = 1f / m_data.Modifier;
            Unit.modifyGrip(invAmount);
            // Grip is restored before the base clear changes animations and the flag.
            base.clear();
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
