using FENRELIX;
using FENRELIX.Code.Things;
using FENRELIX.Code;
using FENRELIX.Code.DataStructures;

///----------------------------------------------------------------------------
///Causes a unit to change their material (ie, armor) for a given duration.
///----------------------------------------------------------------------------
namespace FENRELIX.Code.Combat
{
    public class MaterialEffect : Effect
    {
        /// <summary>
        /// The material the unit had before this effect. clear puts it back.
        /// </summary>
        private LifeData.MaterialType m_originalMaterial;

        private static Pool<MaterialEffect> s_pool;
        private Pool<MaterialEffect> m_pool;
        /// <summary>
        /// Must run before createEffect, since s_pool stays null until then.
        /// </summary>
        public static void initPool()
        {
            s_pool = new Pool<MaterialEffect>((Pool<MaterialEffect> p) => new MaterialEffect(p));
            PoolManager.add(s_pool);
        }

        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static MaterialEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static MaterialEffect createEffect(EffectData data, Weapon source)
        {
            MaterialEffect pItem = s_pool.Fetch();
            pItem.init(data, source);
            return pItem;
        }
        public static void logPoolStats()
        {
        }

        ///----------------------------------------------------------------------------
        ///Constructs a new MaterialEffect
        ///----------------------------------------------------------------------------
        protected MaterialEffect(Pool<MaterialEffect> pool)
        {
            m_pool = pool;
        }
        
        ///----------------------------------------------------------------------------
        ///Init default values.
        ///----------------------------------------------------------------------------
        protected override void defaults()
        {
            // Reset for each reuse of a pooled instance.
            m_originalMaterial = LifeData.MaterialType.NONE;
            base.defaults();
        }

        ///----------------------------------------------------------------------------
        ///Applies the effect to a unit.
        ///----------------------------------------------------------------------------
        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);
            // The current material is read before it is replaced, so clear can restore it.
            m_originalMaterial = unit.getMaterial();
            Unit.setMaterial(m_data.Material);
        }

        protected override void clear()
        {
            // The material is restored before the base clear.
            Unit.setMaterial(m_originalMaterial);
            base.clear();
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
