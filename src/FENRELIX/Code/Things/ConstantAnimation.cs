/*
 * Shows a single texture, loaded from the data's file path during init, for a timed span, and
 * repeats it while shouldLoop allows. update ties its life to an optional ChildAnimation and to
 * the owner, then advances, rotates, translates and shakes it each tick. Draw builds a DrawManager
 * drawable the same way BookAnimation does and then draws the child.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Rendering;
using FENRELIX.Code.GUI;

namespace FENRELIX.Code.Things
{
    public class ConstantAnimation : Animation
    {
        public ConstantAnimation()
        {
        }

        public ConstantAnimation(AnimationData data, Vector2 location, double angle)
        {
            init(data, location, angle);
        }

        public ConstantAnimation(AnimationData data, Thing thing, double angle)
        {
            init(data, thing, angle);
        }

        public override void init(AnimationData data, Vector2 location, double angle)
        {
            defaults();
            m_data = data;
            m_angle = angle;
            m_location = location;
            LoadContent();
            init();
        }

        /// <summary>
        /// Unlike BookAnimation, attaching does not call onAnimationAttached on the Thing.
        /// </summary>
        public virtual void init(AnimationData data, Thing thing, double angle)
        {
            defaults();
            m_data = data;
            m_angle = angle;
            m_attachedTo = thing;
            LoadContent();
            init();
        }

        public override LifeStatus update(float ticksPerSecond)
        {
            // A dead child goes back to its pool and, when DieWithChild is set, takes this
            // animation down with it.
            if (ChildAnimation != null)
            {
                if (ChildAnimation.update(ticksPerSecond) == LifeStatus.DEAD)
                {
                    AnimationManager.releaseCustom(ChildAnimation);
                    ChildAnimation = null;
                    if (m_data.DieWithChild == true)
                    {
                        cancel();
                        return LifeStatus.DEAD;
                    }
                }
            }
            // With DieWithOwner set, a dead owner cancels this animation before any advancement
            // runs.
            if (m_attachedTo != null && m_data.DieWithOwner == true)
            {
                if (m_attachedTo.LifeStatus == LifeStatus.DEAD)
                {
                    cancel();
                    return LifeStatus.DEAD;
                }
            }
            m_sourceRectangle = getSourceRectangle();
            m_fraction = -1; // force re-compute

            updateAdvancement(ticksPerSecond);
            updateRotation(ticksPerSecond);
            updateTranslation(ticksPerSecond);
            updateShake(ticksPerSecond);

            updateVfx(ticksPerSecond);

            // A finished animation loops again unless it was cancelled or shouldLoop is false, in
            // which case it reports DEAD.
            if (isFinished())
            {
                if (!m_canceled && shouldLoop())
                {
                    loop(); // repeat constant animations
                }
                else
                {
                    return LifeStatus.DEAD;
                }
            }

            return LifeStatus.ALIVE;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!(bool)ConfigOptions.UseAnimations || !shouldDraw())
            {
                return;
            }

            float zLocation = getZLocation();
            float distanceFromCamera = getDistanceFromCamera(zLocation);
            float scale = getDrawScale(distanceFromCamera);
            Vector2 location = getLocation();
            if (m_useScreenLocation == false)
            {
                location = getDrawLocation(location, zLocation, distanceFromCamera);
            }
            else
            {
                Vector2 offset = Offset;
                if (m_attachedTo == null)
                {
                    offset += m_attachOffset;
                }
                location += offset * GUIConstants.getResolutionScale();
                location.Y += getYShift();
                scale /= Camera.Zoom;
            }
            float angle = getDrawAngle();
            TextureHandle texture = getTexture();

            SpriteEffects spriteEffects = m_spriteEffects;
            if (shouldMirror())
            {
                spriteEffects = SpriteEffects.FlipHorizontally;
            }

            DrawManager.Drawable drawable;
            DrawManager.getDrawable(out drawable);

            drawable.Texture = texture;
            drawable.Location = location;
            drawable.Origin = Origin;
            drawable.SourceRectangle = m_sourceRectangle;
            drawable.Color = getDrawColor();
            drawable.Scale = scale;
            drawable.Rotation = angle;
            drawable.SpriteEffect = spriteEffects;
            drawable.Flasher = m_flasher;
            drawable.Refracter = m_refracter;
            drawable.Dissolver = m_dissolver;
            drawable.Desaturation = getDesaturation();

            DrawManager.Draw(spriteBatch, ref drawable);

            if (ChildAnimation != null)
            {
                ChildAnimation.Draw(spriteBatch);
            }
        }

        /// <summary>
        /// The area is shifted by Offset rather than by the origin, and it is Rectangle.Empty when
        /// no texture loaded.
        /// </summary>
        public override Rectangle getArea()
        {
            if (m_texture.IsNull)
            {
                return Rectangle.Empty;
            }

            Rectangle area = Functions.getRectangle(getLocation(), m_texture);
            area.X += (int)Offset.X;
            area.Y += (int)Offset.Y;
            return area;
        }

        public override TextureHandle getTexture()
        {
            return m_texture;
        }

        public override void LoadContent()
        {
            m_texture = AssetManager.getTexture(getFilePath());
        }

        public override TextureHandle getFirstFrameTexture()
        {
            return getTexture();
        }

        /// <summary>
        /// Only the start times reset on restart; a single texture has no frames to rewind.
        /// </summary>
        public override void restart()
        {
            base.restart();
            if (!m_data.AllowRestart)
            {
                return;
            }
            setStartTimes();
        }
    }
}
