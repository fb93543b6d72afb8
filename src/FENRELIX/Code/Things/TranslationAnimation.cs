/*
 * Moves a single sprite from a start point toward a fixed end point or a Thing, driven either by a
 * speed or by a duration. Along the way it can rotate, scale, ease its speed, and tie a camera
 * filter and controller rumble to its progress. Callers init it, then set an end with
 * setEndLocation and a speed or a duration. update computes a progress fraction each tick and
 * returns DEAD at the end, or once the scale nearly vanishes. Draw hands the sprite to
 * DrawManager, centred on its texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Rendering;

namespace FENRELIX.Code.Things
{
    public class TranslationAnimation : Animation
    {
        private Vector2 m_startLocation = Vector2.Zero;
        private Thing m_endThing;
        private Vector2 m_endLocation = Vector2.Zero;

        /// <summary>
        /// Squared start-to-end distance, set by setEndLocation, against which progress in speed
        /// mode is measured.
        /// </summary>
        private double m_totalDistanceSqrd;

        /// <summary>
        /// -1 marks a value as unset; while m_endSpeeed stays -1 the speed does not ease.
        /// </summary>
        private float m_startSpeed = -1;
        private float m_endSpeeed = -1;
        private float m_speed = -1;

        private double m_rotationSpeed;

        private float m_startScale = 1;
        private float m_endScale = 1;
        private float m_rumbleFraction = 0;
        private bool m_useFilter = false;
        private Color m_filterColor = Color.White;

        public TranslationAnimation() : base() { }

        public TranslationAnimation(Vector2 location, TextureHandle texture)
        {
            init(location, texture);
        }

        public TranslationAnimation(Unit unit)
        {
            init(unit);
        }

        /// <summary>
        /// Both inits set m_duration to -1, so duration mode applies only when a positive duration
        /// is set afterwards.
        /// </summary>
        public virtual void init(Vector2 location, TextureHandle texture)
        {
            defaults();

            m_texture = texture;
            m_location = location;
            m_startLocation = m_location;
            m_duration = -1;
            init();
        }

        public virtual void init(Unit unit)
        {
            defaults();

            m_texture = unit.getTexture();
            m_location = unit.getLocation();
            m_startLocation = m_location;
            m_duration = -1;
            init();
        }

        protected override void defaults()
        {
            base.defaults();
            m_startLocation = Vector2.Zero;
            m_endThing = null;
            m_endLocation = Vector2.Zero;
            m_totalDistanceSqrd = 0;
            m_startSpeed = -1;
            m_endSpeeed = -1;
            m_speed = -1;
            m_rotationSpeed = 0;

            m_startScale = 1;
            m_endScale = 1;

            m_rumbleFraction = 0;
            m_useFilter = false;
            m_filterColor = Color.White;
        }

        /// <summary>
        /// The heading is fixed here toward the end point and is not updated during movement.
        /// </summary>
        public void setEndLocation(Vector2 location)
        {
            m_endLocation = location;
            m_angle = Functions.getAngle(m_location, m_endLocation);
            m_totalDistanceSqrd = Functions.distanceSqrd(m_startLocation, m_endLocation);
        }

        /// <summary>
        /// The Thing's location is read once here for heading and distance. If the Thing moves, the
        /// heading stays the same, though the final snap uses its current location.
        /// </summary>
        public void setEndLocation(Thing endThing)
        {
            m_endThing = endThing;
            m_angle = Functions.getAngle(m_location, m_endThing.getLocation());
            m_totalDistanceSqrd = Functions.distanceSqrd(m_startLocation, m_endThing.getLocation());
        }

        public void setSpeed(float speed)
        {
            // Also records the start speed that end-speed easing begins from.
            m_speed = speed;
            m_startSpeed = m_speed;
        }

        public void setEndSpeed(float speed)
        {
            m_endSpeeed = speed;
        }

        public void setRotationSpeed(double speed)
        {
            m_rotationSpeed = speed;
        }

        public void setEndScale(float scale)
        {
            m_endScale = scale;
        }

        public override LifeStatus update(float ticksPerSecond)
        {
            // Only positive rotation speeds are applied.
            if (m_rotationSpeed > 0)
            {
                m_rotation += (float)(m_rotationSpeed * ticksPerSecond);
            }

            if (m_speed > 0)
            {
                float distance = m_speed * ticksPerSecond;
                m_location = Functions.shift(m_location, m_angle, distance);
                // A ratio of squared distances, so the fraction grows with the square of the
                // distance covered: halfway along, it is 0.25.
                float fraction = (float)(Functions.distanceSqrd(m_startLocation, m_location) / m_totalDistanceSqrd);

                updateEffects(fraction);

                if (m_endScale != 1)
                {
                    m_scale = m_startScale + ((m_endScale - m_startScale) * fraction);
                }

                if (m_endSpeeed != -1)
                {
                    // Eases with SmoothStep between the start speed and the end speed as the
                    // fraction grows.
                    m_speed = MathHelper.SmoothStep(m_startSpeed, m_endSpeeed, fraction);
                }
                if (fraction >= 1)
                {
                    // Ensure that we have no floating point errors
                    m_location = getEndLocation();
                    return LifeStatus.DEAD;
                }
            }
            else if (m_duration > 0)
            {
                // Fraction of the duration elapsed in world time; DEAD is returned only once it
                // exceeds 1.
                float fraction = (World.getElapsedTime() - m_startTime) / m_duration;
                updateEffects(fraction);
                if (fraction > 1)
                {
                    return LifeStatus.DEAD;
                }

                m_scale = m_startScale + ((m_endScale - m_startScale) * fraction);

                // A zero end location counts as having no end, so position stays put while the
                // scale still changes.
                if (getEndLocation() != Vector2.Zero)
                {
                    Vector2 distanceBetweenEndStart = Vector2.Subtract(getEndLocation(), m_startLocation);
                    distanceBetweenEndStart = Vector2.Multiply(distanceBetweenEndStart, fraction);

                    m_location = m_startLocation + distanceBetweenEndStart;
                }
            }

            // Shrinking toward an end scale of 0 ends the animation just before it reaches 0.
            if (m_scale < 0.0001f)
            {
                return LifeStatus.DEAD;
            }
            return LifeStatus.ALIVE;
        }

        public void filterOverDuration(Color color)
        {
            m_useFilter = true;
            m_filterColor = color;
        }

        public void rumbleOverDuration(float rumbleFraction)
        {
            m_rumbleFraction = rumbleFraction;
        }

        private void updateEffects(float fraction)
        {
            if (m_useFilter == true)
            {
                // The filter receives the fraction times 0.95, so at fraction 0.5 it gets 0.475.
                Camera.setFilter(Functions.getColor(m_filterColor, fraction * .95f));
            }
            if (m_rumbleFraction > 0)
            {
                // Rumble strength rises with progress, up to m_rumbleFraction at fraction 1.
                Players.PlayerManager.getPlayer().requestRumble(fraction * m_rumbleFraction);
            }
        }

        private Vector2 getEndLocation()
        {
            if (m_endThing != null)
            {
                return m_endThing.getLocation();
            }
            return m_endLocation;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (shouldDraw() == false) return;

            Vector2 renderLocation = m_location;
            // Sprites using screen location are drawn at m_location as is.
            if (m_useScreenLocation == false)
            {
                renderLocation = Functions.convertWorldToScreenLocation(ref m_location);
            }
            Vector2 origin = Functions.getCenter(m_texture);

            DrawManager.Drawable drawable;
            DrawManager.getDrawable(out drawable);
            drawable.Texture = m_texture;
            drawable.Location = renderLocation;
            drawable.Origin = origin;
            drawable.Color = m_color;
            drawable.Scale = m_scale;
            drawable.Rotation = m_rotation;
            drawable.SpriteEffect = SpriteEffects.None;
            drawable.Flasher = m_flasher;
            drawable.Refracter = m_refracter;
            drawable.Dissolver = m_dissolver;
            DrawManager.Draw(spriteBatch, ref drawable);
        }

        public float getTimeLeft()
        {
            // Distance to the fixed m_endLocation, divided by the current speed.
            return Functions.distance(m_location, m_endLocation) / m_speed;
        }

        public override void onWorldStart()
        {
            // Clears the filter and rumble effects before the base world-start handling.
            m_rumbleFraction = 0;
            m_useFilter = false;
            m_filterColor = Color.White;
            base.onWorldStart();
        }
    }
}
