/*
 * Moves an ITranslatable target toward an end point on each update, in one of two modes: over a
 * fixed duration with smoothstep easing, or at a speed that eases from a start value to an end
 * value as distance is covered. Instances come from a shared static pool through the create
 * methods, which fetch an instance and then call the matching init; Dispose hands the instance
 * back to that pool. start re-reads the target's current location, so the path begins wherever the
 * target is at that moment. With CameraWrap set, a target that leaves the camera area is moved to
 * the opposite side, and both ends of its path shift by the same offset.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    class TranslateTransform : Transform
    {
        #region Variables

        /// <summary>
        /// A pool for transforms of this type
        /// </summary>
        static Pool<TranslateTransform> s_pool;  //created when class initialized
        Vector2 m_endLocation;
	    Vector2 m_startLocation;
	    Vector2 m_dir;
	    float m_speed;
        float m_startSpeed;
        float m_endSpeed;
        /// <summary>
        /// Squared distance from start to end. Speed mode divides the squared distance covered by
        /// this, so its percent is a ratio of squares: halfway along gives 0.25.
        /// </summary>
        float m_totalDistanceSqrd;
        /// <summary>
        /// update uses timed mode when this is positive and speed mode otherwise.
        /// </summary>
        float m_duration;
        float m_elapsed;
        Pool<TranslateTransform> m_pool;
        #endregion

        #region Properties
        public bool CameraWrap { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Builds the pool once and registers it with PoolManager, so create can fetch from it.
        /// </summary>
        static TranslateTransform()
        {
            //create the pool
            s_pool = new Pool<TranslateTransform>(768,
                delegate(Pool<TranslateTransform> p) { return new TranslateTransform(p); });
            PoolManager.add(s_pool);
        }

        public static TranslateTransform create(ITranslatable target,Vector2 end,float startSpeed,float endSpeed)
        {
            TranslateTransform T = s_pool.Fetch();
            T.init(target,end, startSpeed, endSpeed);
            return T;
        }

        public static TranslateTransform create(ITranslatable target, Vector2 end, float duration)
        {
            TranslateTransform T = s_pool.Fetch();
            T.init(target, end, duration);
            return T;
        }

        /// <summary>
        /// log the current internal state of this class
        /// </summary>
        static public void logPoolStats()
        {
        }

        public TranslateTransform(Pool<TranslateTransform> pool)
        {
            m_pool = pool;
        }

        /// <summary>
        /// In timed mode, update interpolates between the start and end locations by elapsed
        /// divided by duration, so speed is not used.
        /// </summary>
        public void init(ITranslatable target,Vector2 end, float duration)
        {
            base.init(target);
            m_duration = duration;
            m_elapsed = 0;
            m_endLocation = end;
            m_startLocation = target.Location;
            m_dir = m_endLocation - m_startLocation;
            m_dir.Normalize();
            m_totalDistanceSqrd = (float)Functions.distanceSqrd(m_startLocation, m_endLocation);
        }

        public void init(ITranslatable target, Vector2 end, float startSpeed, float endSpeed)
        {
            base.init(target);
            m_endLocation = end;
            m_startLocation = target.Location;
            m_speed = startSpeed;
            m_startSpeed = startSpeed;
            m_endSpeed = endSpeed;
            m_dir = m_endLocation - m_startLocation;
            // Skips normalizing when start equals end, because a zero-length vector has no
            // direction to scale to unit length.
            if (m_dir != Vector2.Zero)
                m_dir.Normalize();
            m_totalDistanceSqrd = (float)Functions.distanceSqrd(m_startLocation, m_endLocation);
            CameraWrap = false;
        }

        #endregion

        protected override void defaults()
        {
            base.defaults();
            m_endLocation = Vector2.Zero;
            m_startLocation = Vector2.Zero;
            m_dir = Vector2.Zero;
            m_speed = 0;
            m_startSpeed = 0;
            m_endSpeed = 0;
            m_totalDistanceSqrd = 0;
            m_duration = 0;
            m_elapsed = 0;
        }

        /// <summary>
        /// Recomputes the start point, direction and distance from the target's current location
        /// and resets the timer, so motion runs from where the target actually is.
        /// </summary>
        public override void start()
        {
            m_elapsed = 0;
            ITranslatable target = m_target as ITranslatable;
            m_startLocation = target.Location;
            m_dir = m_endLocation - m_startLocation;
            if (m_dir != Vector2.Zero)
                m_dir.Normalize();
            m_totalDistanceSqrd = (float)Functions.distanceSqrd(m_startLocation, m_endLocation);
        }
        
        public override void update(float elapsedSec)
        {
            ITranslatable target = m_target as ITranslatable;
            if (m_duration > 0)
            {
                // Clamping keeps percent at 1 or below, so the last step lands exactly on the end
                // location. With duration 2 and elapsed 1.9, adding 0.2 clamps to 2, giving
                // percent 1.
                m_elapsed = Math.Min(m_elapsed + elapsedSec, m_duration);
                float percent = m_elapsed / m_duration;
                target.Location = Vector2.SmoothStep(m_startLocation, m_endLocation, percent);
            }
            else
            {
                // With speed 100 and a 0.016 s frame, the target moves 1.6 units along the unit
                // direction.
                float currentFrameDist = (m_speed * elapsedSec);
                target.Location += (m_dir * currentFrameDist);
                float currentDistSqrd = (float)Functions.distanceSqrd(m_startLocation, target.Location);
                float percent = currentDistSqrd / m_totalDistanceSqrd;
                if (m_startSpeed != m_endSpeed)
                {
                    // Eases speed by the squared-distance ratio; a quarter of the way along,
                    // percent is about 0.0625.
                    m_speed = MathHelper.SmoothStep(m_startSpeed, m_endSpeed, percent);
                }
                // Snaps to the end once it is reached or passed, so the exact equality test in
                // finished succeeds.
                if (percent >= 1)
                {
                    target.Location = m_endLocation;
                }
            }
            if (CameraWrap)
            {
                Vector2 newLoc = cameraWrap(target.Location);
                // Shifting both endpoints keeps the timed interpolation and the distance ratio
                // continuing from the wrapped position instead of pulling the target back.
                if (newLoc != target.Location)
                {
                    Vector2 diff = Vector2.Subtract(newLoc, target.Location);
                    m_startLocation = Vector2.Add(m_startLocation, diff);
                    m_endLocation = Vector2.Add(m_endLocation, diff);
                    target.Location = newLoc;
                }
            }
        }

        /// <summary>
        /// Uses a square sized by the texture's larger side times Scale for a Thing, and a 1x1
        /// rectangle at the location for any other target.
        /// </summary>
        private Vector2 cameraWrap(Vector2 location)
        {
            Vector2 newLoc = location;
            Rectangle r;
            Thing t = m_target as Thing;
            if (t != null)
            {
                TextureHandle tex = t.getTexture();
                float maxSize = (float)Math.Max(tex.Width, tex.Height) * t.Scale;
                Point size = new Point((int)maxSize, (int)maxSize);
                r = Functions.getRectangle(location, size);
            }
            else
            {
                r = new Rectangle((int)location.X, (int)location.Y, 1, 1);
            }
            Rectangle area = Camera.getArea();

            // A target fully past one side is placed half its width beyond the opposite side, so
            // it re-enters from that side.
            if (r.Left > area.Right)
            {
                
                newLoc.X = area.Left - (float)((float)r.Width * 0.5);
            }
            else if (r.Right < area.Left)
            {
                
                newLoc.X = area.Right + (float)((float)r.Width * 0.5);
            }
            if (r.Bottom < area.Top)
            {
                 
                newLoc.Y = area.Bottom + (float)((float)r.Height * 0.5);
            }
            else if (r.Top > area.Bottom)
            {
                
                newLoc.Y = area.Top - (float)((float)r.Height * 0.5);
            }
            return newLoc;
        }


        /// <summary>
        /// Exact equality, so this is true only after update has snapped the target or interpolated
        /// it onto the end point.
        /// </summary>
        public override bool finished()
        {
                return ((m_target as ITranslatable).Location.Equals(m_endLocation));
        }

        protected override void Dispose(bool disposing)
        {
            // Returns this instance to the pool it was built for instead of discarding it.
            m_pool.Release(this);
        }

    }
}
