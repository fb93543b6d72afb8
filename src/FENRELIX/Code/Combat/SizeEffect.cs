using FENRELIX;
using FENRELIX.Code.Things;
using FENRELIX.Code;
using FENRELIX.Code.Combat;
using Microsoft.Xna.Framework;

///----------------------------------------------------------------------------
///Causes a unit to change size for a given amount of time.
///----------------------------------------------------------------------------
namespace FENRELIX.Code.Combat
{
    public class SizeEffect : Effect
    {
        private static Pool<SizeEffect> s_pool;
        private Pool<SizeEffect> m_pool;
        /// <summary>
        /// Must run before createEffect, since s_pool stays null until then.
        /// </summary>
        public static void initPool()
        {
            s_pool = new Pool<SizeEffect>((Pool<SizeEffect> p) => new SizeEffect(p));
            PoolManager.add(s_pool);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static SizeEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static SizeEffect createEffect(EffectData data, Weapon source)
        {
            SizeEffect pItem = s_pool.Fetch();
            pItem.init(data, source);
            return pItem;
        }
        public static void logPoolStats()
        {
        }

        ///----------------------------------------------------------------------------
        ///Constructs a new SizeEffect
        ///----------------------------------------------------------------------------
        protected SizeEffect(Pool<SizeEffect> pool)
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
        }
        
        public override bool update(float elapsedSeconds)
        {
            // Scale ramps from 1 to Modifier over the first LerpTime seconds and back to 1 over
            // the last LerpTime seconds.
            float newScale = 1.0f;

            float remainingTime = m_durationFinishTime - World.getElapsedTime();
            // With a Duration of 5, a LerpTime of 1 and a Modifier of 2, the scale is 1.5 at 0.5s,
            // 2 in the middle, and 1.5 with 0.5s left.
            if (remainingTime < m_data.LerpTime)
            {
                float amt = remainingTime / m_data.LerpTime;
                amt = MathHelper.Clamp(amt, 0, 1);
                newScale = MathHelper.Lerp(1.0f, m_data.Modifier, amt);
            }
            else
            {
                float amt = (World.getElapsedTime() - m_startTime) / m_data.LerpTime;
                amt = MathHelper.Clamp(amt, 0, 1);
                newScale = MathHelper.Lerp(1.0f, m_data.Modifier, amt);
            }

            // Size is set before the base update. On the final frame, clear then sets it back to
            // 1.
            Unit.setSize(newScale);

            return base.update(elapsedSeconds);
            
        }

        protected override void clear()
        {
            // The unit always returns to scale 1, whatever its size was before.
            Unit.setSize(1.0f);
            
            base.clear();
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
