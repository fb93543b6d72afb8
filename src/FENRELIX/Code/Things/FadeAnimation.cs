/*
 * Fades a single texture out over m_duration, counted from init, and reports DEAD once its opacity
 * reaches zero. It draws the texture centred, scaled by Camera.Zoom and rotated by the negated
 * angle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Rendering;

namespace FENRELIX.Code.Things
{
    public class FadeAnimation : Animation
    {
        private float m_startingOpacity = 1.0f;
        private float m_opacity = 1.0f;

        public FadeAnimation() {}

        public FadeAnimation(TextureHandle texture, Vector2 location, double angle)
        {
            init(texture, location, angle);
        }

        public virtual void init(TextureHandle texture, Vector2 location, double angle)
        {
            defaults();
            m_texture = texture;
            m_startTime = World.getElapsedTime();
            m_angle = angle;
            m_location = location;
        }

        protected override void defaults()
        {
            base.defaults();
            m_startingOpacity = 1.0f;
            m_opacity = 1.0f;
        }

        /// <summary>
        /// Takes effect only when called after init, because defaults resets the starting opacity
        /// to 1.
        /// </summary>
        public void setOpacity(float opacity)
        {
            m_startingOpacity = opacity;
        }

        public override LifeStatus update(float ticksPerSecond)
        {
            // Example: duration 2, starting opacity 0.8, 1 unit elapsed gives fraction 0.5 and
            // opacity 0.4. At 2 units the opacity reaches 0 and the animation dies.
            float fraction = 1 - (World.getElapsedTime() - m_startTime)/m_duration; 

            m_opacity = m_startingOpacity * fraction;

            if (m_opacity <= 0)
            {
                return LifeStatus.DEAD;
            }
            return LifeStatus.ALIVE;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!shouldDraw())
            {
                return;
            }

            Vector2 location = m_location;
            if (m_useScreenLocation == false)
            {
                location = Functions.convertWorldToScreenLocation(ref m_location);
            }
            float angle = -((float)m_angle);
            Color color = Functions.getColor(m_color, m_opacity);
            Vector2 origin = new Vector2(m_texture.Width / 2.0f, m_texture.Height / 2.0f);

            spriteBatch.Draw(m_texture, location, null, color, angle, origin, Camera.Zoom, m_spriteEffects, 0.0f);
        }
    }
}
