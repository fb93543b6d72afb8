/*
 * Spins an IRotatable target at a constant angular speed for a fixed duration, keeping its Angle
 * wrapped to the range from 0 up to 2π. create takes a pooled instance and initialises it, start
 * only resets the clock, and each update adds speed times the tick to the target's current angle.
 * Dispose returns the instance to its pool.
 */
using System;
namespace FENRELIX.Code.Things
{
    public class RotationTransform : Transform
    {
        private static Pool<RotationTransform> s_pool = new Pool<RotationTransform>(
            p =>
            {
                return new RotationTransform(p);
            }
        );
        

        /// <summary>
        /// Added to the angle as speed × elapsedSec. Because the angle is wrapped by 2π, speed is
        /// in radians per unit of the tick passed to update.
        /// </summary>
        private double m_rotationSpeed;
        private float m_elapsed;
        private float m_duration;

        private Pool<RotationTransform> m_pool;

        static RotationTransform()
        {
            PoolManager.add(s_pool);
        }

        public static RotationTransform create(IRotatable target, double rotationSpeed, float duration)
        {
            RotationTransform rotation = s_pool.Fetch();
            rotation.init(target, rotationSpeed, duration);
            return rotation;
        }

        public RotationTransform(Pool<RotationTransform> pool)
        {
            m_pool = pool;
        }

        public static void logPoolStats()
        {
        }

        public void init(IRotatable target, double rotationSpeed, float duration)
        {
            base.init(target);
            m_rotationSpeed = rotationSpeed;
            m_duration = duration;
            m_elapsed = 0f;
        }

        public override void start()
        {
            m_elapsed = 0f;
        }

        public override void update(float elapsedSec)
        {
            // Once finished, later updates leave the angle alone. Elapsed is not clamped, so the
            // tick that crosses the duration still applies its full rotation.
            if (finished())
            {
                return;
            }
            IRotatable rotatable = (m_target as IRotatable);
            m_elapsed += elapsedSec;
            double unwrappedAngle = rotatable.Angle + (m_rotationSpeed * elapsedSec);
            // Wraps into the range from 0 up to 2π, and works for negative speeds too. With angle
            // 6.0, speed 1 and a 0.5 tick, 6.5 becomes 6.5 - 2π ≈ 0.217. With angle 0.1, speed -1
            // and a 0.5 tick, -0.4 has floor(-0.064) = -1, giving -0.4 + 2π ≈ 5.883.
            rotatable.Angle = unwrappedAngle - (Math.Floor(unwrappedAngle / (2 * Math.PI)) * (2 * Math.PI));
        }

        /// <summary>
        /// A zero or negative duration is finished from the start, so the target never rotates.
        /// </summary>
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
