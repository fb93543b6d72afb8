/*
 * Animates an IFloatable target's AttachOffsetZ in a straight line from its value at init to an
 * end value over a duration, with pooled instances fetched by create and released by Dispose.
 * Unlike the fade and scale transforms, start does nothing here. The start offset is therefore the
 * one captured in init, and the elapsed time is reset only there. Each update clamps the clock to
 * the duration and writes the interpolated offset.
 */
using System;
namespace FENRELIX.Code.Things
{
    internal class FloatTransform : Transform
    {
        private static Pool<FloatTransform> s_pool = new Pool<FloatTransform>(
            p =>
            {
                return new FloatTransform(p);
            }
        );

        private float m_endOffsetZ;
        private float m_startOffsetZ;
        private float m_duration;
        private float m_elapsed;

        private Pool<FloatTransform> m_pool;

        /// <summary>
        /// Registers the shared pool with PoolManager once, before the first FloatTransform is
        /// fetched.
        /// </summary>
        static FloatTransform()
        {
            PoolManager.add(s_pool);
        }

        public static FloatTransform create(IFloatable target, float end, float duration)
        {
            FloatTransform float_ = s_pool.Fetch();
            float_.init(target, end, duration);
            return float_;
        }

        public static void logPoolStats()
        {
        }

        public FloatTransform(Pool<FloatTransform> pool)
        {
        m_pool = pool;
        }

        public void init(IFloatable target, float end, float duration)
        {
            base.init(target);
            // The start offset is read only here, so any change to AttachOffsetZ between create
            // and the first update is overwritten by the interpolation.
            m_startOffsetZ = target.AttachOffsetZ;
            m_endOffsetZ = end;
            m_duration = duration;
            m_elapsed = 0f;
        }

        public override void start()
        {      
        }

        public override void update(float elapsedSec)
        {
            IFloatable floatable = (m_target as IFloatable);
            // Elapsed time never passes the duration, so the offset stops exactly on the end
            // value.
            m_elapsed = Math.Min(m_elapsed + elapsedSec, m_duration);
            
            // Near-zero durations jump to the end offset rather than divide by a tiny number.
            if (m_duration <= 0.0001f)
            {
                floatable.AttachOffsetZ = m_endOffsetZ;
            }
            else
            {
                // Example: from 10 down to 0 over 1 second, elapsed 0.25 gives (0 - 10) * 0.25 / 1
                // + 10 = 7.5.
                floatable.AttachOffsetZ = ((m_endOffsetZ - m_startOffsetZ) * m_elapsed / m_duration) + m_startOffsetZ;
            }
        }

        public override bool finished()
        {
                // update clamps elapsed to the duration, so this turns true on the update that
                // reaches it. With a zero duration, that happens after a single update.
                if (m_elapsed >= m_duration)
                {
                    return true;
                }
            
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
