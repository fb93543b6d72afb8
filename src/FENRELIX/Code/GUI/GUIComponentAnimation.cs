/*
 * Wraps an Animation so it can sit in a menu like any other component. setAnimation releases the
 * old animation before creating a new one, Update advances it and releases it once it reports
 * DEAD, and Draw pushes the current location, scale and faded colour onto it every frame before
 * drawing. Each release goes through AnimationManager.releaseCustom, and the field is then set to
 * null, so any later Update or Draw does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.GUI
{
    // Plays a data-defined animation (AnimationManager.createCustom) at the component's location, timed by the
    // menu clock. The animation is released when it finishes, when another is set, or on clear().
    public class GUIComponentAnimation : GUIComponent
    {
        private Animation m_animation;
        private Color m_animationColor;

        public GUIComponentAnimation(Vector2 location)
            : base(location)
        {
        }

        public void setAnimation(string name)
        {
            releaseAnimation();
            m_animation = AnimationManager.createCustom(name, m_location, 0.0);
            // An unknown name leaves m_animation null, so the component draws nothing.
            if (m_animation == null)
            {
                return;
            }
            m_animation.setIsMenuAnimation();
            if (!UseWorldLocation)
            {
                m_animation.useScreenLocation();
            }
            // The animation's own colour is kept so the fade in Draw always scales from it rather
            // than compounding frame after frame.
            m_animationColor = m_animation.getColor();
        }

        public void useScreenLocation()
        {
            UseWorldLocation = false;
            if (m_animation != null)
            {
                m_animation.useScreenLocation();
            }
        }

        public override void Update(float ticksPerSecond)
        {
            base.Update(ticksPerSecond);
            if (m_animation != null && m_animation.update(ticksPerSecond) == LifeStatus.DEAD)
            {
                releaseAnimation();
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!m_isVisible || m_animation == null)
            {
                return;
            }
            Vector2 drawLocation = m_location;
            if (WobbleHorizontal)
            {
                // Wobble moves the animation along one axis only, scaled to the resolution.
                drawLocation.X += getWobbleOffset() * GUIConstants.getResolutionScale();
            }
            else
            {
                drawLocation.Y += getWobbleOffset() * GUIConstants.getResolutionScale();
            }
            m_animation.setLocation(drawLocation);
            m_animation.setScale(Scale * ScaleModifier);
            // The alpha becomes the original alpha fraction times FadeOpacity: an alpha of 128
            // with FadeOpacity 0.5 gives about 0.25.
            m_animation.setColor(Functions.setOpacity(m_animationColor, (m_animationColor.A / 255f) * FadeOpacity));
            m_animation.Draw(spriteBatch);
        }

        public override void clear()
        {
            // The animation is handed back before the base clear runs.
            releaseAnimation();
            base.clear();
        }

        private void releaseAnimation()
        {
            if (m_animation != null)
            {
                AnimationManager.releaseCustom(m_animation);
                m_animation = null;
            }
        }
    }
}
