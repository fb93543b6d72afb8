/*
 * Produces a moving 2D offset that drifts away from the origin at a set speed and turns back once
 * it strays past a maximum distance, for callers that read Offset each frame. Instances come from
 * a shared static pool: initPool registers the pool with PoolManager, create fetches an instance
 * and calls init to reset its state and pick a random heading, and Dispose returns it to the pool.
 * Update advances the offset, calls pickAngle when the turn condition holds, and applies optional
 * speed and distance growth. setHorizontal or setVertical restrict motion to one axis, and
 * setDuration sets the time at which isDone reports true.
 */
using System;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public sealed class OffsetHelper : IDisposable
    {
        /*
         * INIT
         */
        private Pool<OffsetHelper> m_pool;
        /// <summary>
        /// Called by the pool factory; it ends by marking the instance disposed, so an object
        /// waiting in the pool reads as released until init clears the flag through defaults.
        /// </summary>
        public OffsetHelper(Pool<OffsetHelper> pool)
        {
            m_pool = pool;
            defaults();
            IsDisposed = true;
        }

        /// <summary>
        /// Resets every field first, so a reused instance carries nothing over from its previous
        /// use; the squared distance is cached for the comparisons in Update.
        /// </summary>
        public void init(float maxDistance, float speed)
        {
            defaults();

            MaxDistance = maxDistance;
            MaxDistanceSqrd = Functions.sqr(MaxDistance);
            Speed = speed;

            Angle = RandomMath.RandomAngle();
        }

        /// <summary>
        /// ExpireTime of float.MaxValue means isDone stays false unless setDuration is called, and
        /// clearing IsDisposed here is what lets Dispose return a fetched instance again.
        /// </summary>
        private void defaults()
        {
            Offset = Vector2.Zero;
            MaxDistance = 0;
            MaxDistanceSqrd = 0;
            Speed = 0;
            SpeedAcceleration = 0;
            DistanceAcceleration = 0;
            Angle = 0;
            Horizontal = true;
            Vertical = true;
            ExpireTime = float.MaxValue;
            AllowPickAngle = true;

            m_lastEndPoint = Vector2.Zero;
            IsDisposed = false;
        }

        /*
         * SETTERS
         */
        public void setDuration(float duration)
        {
            // Duration counts from the world's current elapsed time, so a second call replaces the
            // earlier deadline instead of adding to it.
            ExpireTime = World.getElapsedTime() + duration;
        }

        public void setHorizontal()
        {
            Horizontal = true;
            Vertical = false;

            // The heading is snapped onto the horizontal axis at once rather than at the next
            // turn.
            pickAngle();
        }
        public void setVertical()
        {
            Horizontal = false;
            Vertical = true;

            pickAngle();
        }

        /*
         * OUTPUT
         */
        public Vector2 Offset { get; private set; }

        public float MaxDistance { get; private set; }
        float MaxDistanceSqrd { get; set; }

        public float Speed { get; private set; }
        public float SpeedAcceleration { get; set; }
        public float DistanceAcceleration { get; set; }

        double Angle { get; set; }

        bool Horizontal { get; set; }
        bool Vertical { get; set; }

        float ExpireTime { get; set; }

        bool AllowPickAngle { get; set; }

        /// <summary>
        /// Offset at the most recent turn; Update compares against it so a new turn waits until the
        /// offset has moved away from that point.
        /// </summary>
        Vector2 m_lastEndPoint = Vector2.Zero;

        /* 
         * UPDATE
         */
        public bool isDone()
        {
            if (World.isTimePast(ExpireTime))
                return true;
            return false;
        }

        /// <summary>
        /// Each step has length Speed times ticksPerSecond. A turn needs the offset outside
        /// MaxDistance and also its squared distance from the last turn point above half of
        /// MaxDistanceSqrd; for MaxDistance 10, MaxDistanceSqrd is 100, so the helper turns once
        /// the squared length passes 100 and it lies more than about 7.07 from the last end point.
        /// Without the second test it could keep reversing on consecutive frames while still
        /// outside the radius.
        /// </summary>
        public void Update(float ticksPerSecond)
        {
            //move
            Offset = Functions.shift(Offset, Angle, Speed * ticksPerSecond);

            //Found the end
            if (Offset.LengthSquared() > MaxDistanceSqrd && 
                Functions.distanceSqrd(m_lastEndPoint, Offset) > MaxDistanceSqrd * 0.5f )

            {
                m_lastEndPoint = Offset;
                pickAngle();
            }

            if (SpeedAcceleration != 0)
                Speed += SpeedAcceleration * ticksPerSecond;

            // The squared maximum is recomputed along with MaxDistance so the turn test uses the
            // grown radius.
            if (DistanceAcceleration != 0)
            {
                MaxDistance += DistanceAcceleration * ticksPerSecond;
                MaxDistanceSqrd = Functions.sqr(MaxDistance);
            }
        }

        /*
         * HELPERS
         */
        void pickAngle()
        {
            // With both axes allowed the heading reverses and is spread by up to a quarter pi
            // either way; starting from angle 0, the new heading lies between 3π/4 and 5π/4 before
            // clamping.
            if (Horizontal && Vertical)
            {
                var baseAngle = Angle + MathHelper.Pi;
                var minAngle = -MathHelper.PiOver4;
                var maxAngle = MathHelper.PiOver4;

                var resultAngle = RandomMath.RandomDouble(minAngle, maxAngle);

                Angle = Functions.clampAngle(baseAngle + resultAngle);

                return;
            }

            if (Horizontal)
            {
                // A heading strictly between π/2 and 3π/2 is replaced by 0, any other by π,
                // flipping the horizontal direction.
                if (Angle > MathHelper.PiOver2 && Angle < MathHelper.PiOver2 + MathHelper.Pi)
                    Angle = 0;
                else
                    Angle = MathHelper.Pi;
                return;
            }

            if (Vertical)
            {
                // Headings strictly between 0 and π become 3π/2 and all others π/2, flipping the
                // vertical direction.
                if (Angle > 0 && Angle < MathHelper.Pi)
                    Angle = MathHelper.Pi + MathHelper.PiOver2;
                else
                    Angle = MathHelper.PiOver2;
                return;
            }
        }

        /* 
         * DISPOSAL
         */
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            // The flag keeps a second Dispose from pushing the same instance onto the pool twice.
            if (IsDisposed)
                return;
            IsDisposed = true;

            m_pool.Release(this);
        }

        /*
         * POOL
         */
        private static Pool<OffsetHelper> s_pool;

        public static void initPool()
        {
            // The factory hands the pool to each new helper so Dispose knows where to return it;
            // PoolManager.init later prefills 32 instances.
            s_pool = new Pool<OffsetHelper>(32, (Pool<OffsetHelper> p) =>
            {
                return new OffsetHelper(p);
            });
            PoolManager.add(s_pool);
        }

        public static OffsetHelper create(float maxDistance, float speed)
        {
            // initPool must have run before this; Fetch reuses a pooled helper or builds a new one
            // when the pool is empty.
            OffsetHelper ret = s_pool.Fetch();

            //init
            ret.init(maxDistance, speed);

            return ret;
        }
    }
}
