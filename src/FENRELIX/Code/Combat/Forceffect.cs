using FENRELIX;
using FENRELIX.Code.Things;
using FENRELIX.Code;
using FENRELIX.Code.Combat;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Combat
{
    ///----------------------------------------------------------------------------------
    ///Forces a unit to move in a direction/position.
    ///----------------------------------------------------------------------------------
    public class Forceffect : Effect
    {
        /// <summary>
        /// This shared pool is built in the static constructor on first use of the type. The other
        /// effects need initPool instead.
        /// </summary>
        private static Pool<Forceffect> s_pool;
        /// <summary>
        /// The pool this instance returns to when disposed.
        /// </summary>
        private Pool<Forceffect> m_pool;
        static Forceffect()
        {
            // The factory passes the pool to each new object so it can release itself later.
            s_pool = new Pool<Forceffect>((Pool<Forceffect> p) => new Forceffect(p));
            PoolManager.add(s_pool);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static Forceffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static Forceffect createEffect(EffectData data, Weapon source)
        {
            // Fetch hands back a reused or new instance. init then resets it, so callers never see
            // state left from an earlier use.
            Forceffect pItem = s_pool.Fetch();
            pItem.init(data, source);
            return pItem;
        }
        public static void logPoolStats()
        {
        }
        ///----------------------------------------------------------------------------
        ///Constructs a new Forceffect
        ///----------------------------------------------------------------------------
        protected Forceffect(Pool<Forceffect> pool)
            : base()
        {
            // Keeps the owning pool for Dispose(bool).
            m_pool = pool;
        }
        
        ///----------------------------------------------------------------------------
        ///Applies the effect to a unit.
        ///----------------------------------------------------------------------------
        public override void affectUnit(Unit unit)
        {
            
        }
        
        ///----------------------------------------------------------------------------
        ///Reapplies the effect (causes duration to be extended).
        ///----------------------------------------------------------------------------
        public override void reapply()
        {
        }

        protected override void clear()
        {
        }

        /// <summary>
        /// Returns this instance to the pool it was built for.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
