/*
 * Animates an IFadeable target's Opacity in a straight line from a start value to an end value
 * over a duration, reusing instances from a static pool. create fetches an instance and calls
 * init. start resets the clock and re-reads the start opacity. update advances the clock and
 * writes the new opacity each tick, and finished reports completion. Disposing the instance hands
 * it back to the pool it was built with.
 */
using System;
namespace FENRELIX.Code.Things
{
    public class FadeTransform : Transform
    {
        private static Pool<FadeTransform> s_pool = new Pool<FadeTransform>(
            p => {
                return new FadeTransform(p);
            }
        );

        private float m_startOpacity;
        private float m_endOpacity;
        private float m_duration;
        private float m_elapsed;
        
        private Pool<FadeTransform> m_pool;

        /// <summary>
        /// Runs once, before the type is first used, so PoolManager knows about this pool before
        /// any fade is fetched from it.
        /// </summary>
        static FadeTransform()
        {
            PoolManager.add(s_pool);
        }
        
        /// <summary>
        /// Callers get a recycled instance that init fully resets. Dispose must be called when
        /// done, or the instance never returns to the pool.
        /// </summary>
        public static FadeTransform create(IFadeable target, float end, float duration)
        {
            FadeTransform fade = s_pool.Fetch();
            fade.init(target, end, duration);
            return fade;
        }

        public static void logPoolStats()
        {
        }

        public FadeTransform(Pool<FadeTransform> pool)
        {
            m_pool = pool;
        }

        public void init(IFadeable target, float end, float duration)
        {
            base.init(target);
            m_startOpacity = target.Opacity;
            m_endOpacity = end;
            m_duration = duration;
            m_elapsed = 0f;
        }

        public override void start()
        {
            m_elapsed = 0f;
            // Re-reading Opacity here lets a fade that starts some time after create begin from
            // the target's value at that moment, not its value at create time.
            m_startOpacity = (m_target as IFadeable).Opacity;
        }

        public override void update(float elapsedSec)
        {
            IFadeable fadeable = (m_target as IFadeable);
            // Clamping keeps the result from overshooting the end value. With duration 2, elapsed
            // 1.8 and a 0.5 tick, elapsed becomes 2, not 2.3.
            m_elapsed = Math.Min(m_elapsed + elapsedSec, m_duration);
            // A zero or near-zero duration snaps straight to the end value, which also avoids
            // dividing by the duration.
            if (m_duration <= 0.0001f)
            {
                fadeable.Opacity = m_endOpacity;
            }
            else
            {
                // Linear interpolation. Fading from 0 to 1 over 2 seconds, elapsed 0.5 gives (1 -
                // 0) * 0.5 / 2 + 0 = 0.25.
                fadeable.Opacity = ((m_endOpacity - m_startOpacity) * m_elapsed / m_duration) + m_startOpacity;
            }
        }

        public override bool finished()
        {
            return m_elapsed >= m_duration;
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
