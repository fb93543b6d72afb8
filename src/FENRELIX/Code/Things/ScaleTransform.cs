/*
 * Animates an IScalable target's Scale from a start value to an end value over a duration, using
 * linear or smoothed easing. Instances are pooled: create fetches and initialises one, start
 * resets the clock and re-reads the start scale, update writes the eased scale each tick, and
 * Dispose releases the instance back to its pool. Easing is linear unless SmoothStep is set after
 * create, because init always clears it.
 */
using Microsoft.Xna.Framework;
using System;
namespace FENRELIX.Code.Things
{
    public class ScaleTransform : Transform
    {
        private static Pool<ScaleTransform> s_pool = new Pool<ScaleTransform>(768,
            p => {
                return new ScaleTransform(p);
            }
        );

        private float m_startScale;
        private float m_endScale;
        private float m_duration;
        private float m_elapsed;
        
        private Pool<ScaleTransform> m_pool;

        /// <summary>
        /// Chooses the XNA Hermite ease (MathHelper.SmoothStep) over MathHelper.Lerp. It must be
        /// set after create or init, since init resets it to false.
        /// </summary>
        public bool SmoothStep
        {
            get;
            set;
        }

        static ScaleTransform() {
            PoolManager.add(s_pool);
        }

        public static void logPoolStats() {
        }

        public static ScaleTransform create(IScalable target, float end, float duration)
        {
            ScaleTransform scale = s_pool.Fetch();
            scale.init(target, end, duration);
            return scale;
        }

        public ScaleTransform(Pool<ScaleTransform> pool)
        {
            m_pool = pool;
        }

        public void init(IScalable target, float end, float duration)
        {
            base.init(target);
            m_startScale = target.Scale;
            m_endScale = end;
            m_duration = duration;
            m_elapsed = 0f;
            // Reset because pooled instances keep their old property values, so a reused transform
            // would otherwise inherit the last user's easing choice.
            SmoothStep = false;
        }

        public override void start()
        {
            m_elapsed = 0f;
            // Capturing the scale here means the tween starts from whatever Scale the target has
            // when the transform starts, not when it was created.
            m_startScale = (m_target as IScalable).Scale;
        }

        public override void update(float elapsedSec)
        {
            IScalable scalable = (m_target as IScalable);
            m_elapsed = Math.Min(m_elapsed + elapsedSec, m_duration);
            if (m_duration <= 0.0001f)
            {
                scalable.Scale = m_endScale;
            }
            else
            {
                // Because elapsed is clamped to the duration, t stays within 0 to 1 and the final
                // frame lands exactly on the end scale.
                float t = m_elapsed / m_duration;
                // Scaling from 1 to 2 at t = 0.25: linear gives 1.25, while SmoothStep gives 1 +
                // 0.25² × (3 - 2 × 0.25) = 1.15625, so it starts slower and eases out.
                if (SmoothStep)
                { scalable.Scale = MathHelper.SmoothStep(m_startScale, m_endScale, t); }
                else
                { scalable.Scale = MathHelper.Lerp(m_startScale, m_endScale, t); }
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
