/*
 * Plays a frame-by-frame directional sprite. Each texture is chosen from the current frame and
 * from the angle, which the data maps to a sector, and drawn at a world or screen location or on
 * an attached Thing. Frames start advancing only after Draw has shown the first one. They then
 * follow a custom-duration fraction or step once per update until they pass EndFrame, and the
 * animation reports DEAD. An optional ChildAnimation is ticked, drawn and released alongside it,
 * and ghostInArc leaves ghost images across the headings between two angles.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Rendering;
using FENRELIX.Code.GUI;

namespace FENRELIX.Code.Things
{
    public class BookAnimation : Animation
    {
        public BookAnimation()
        {
        }

        public BookAnimation(AnimationData data, Vector2 location, double angle)
        {
            init(data, location, angle);
        }

        public BookAnimation(AnimationData data, Thing thing, double angle)
        {
            init(data, thing, angle);
        }

        public override void init(AnimationData data, Vector2 location, double angle)
        {
            defaults();
            m_data = data;
            m_angle = angle;
            m_location = location;
            setFrames();
            init();
        }

        /// <summary>
        /// Attaching also notifies the Thing through onAnimationAttached; the location overload has
        /// no owner to notify.
        /// </summary>
        public virtual void init(AnimationData data, Thing thing, double angle)
        {
            defaults();
            m_data = data;
            m_angle = angle;
            m_attachedTo = thing;
            m_attachedTo.onAnimationAttached(this);
            setFrames();
            init();
        }

        protected override void defaults()
        {
            base.defaults();
            m_firstFrameDrawn = false;
            m_useCustomDuration = false;
            m_lastDrawnTexture = TextureHandle.NULL;
        }

        /// <summary>
        /// A positive Duration, DurationFrames or RandomDurationMax switches update from per-tick
        /// stepping to time-fraction playback.
        /// </summary>
        private void setFrames()
        {
            m_frame = m_data.StartFrame;
            m_duration = m_data.Duration;
            if (m_duration > 0 || m_data.DurationFrames>0 || m_data.RandomDurationMax > 0)
            {
                m_useCustomDuration = true; // over-ride duration of frames
            }
        }

        /// <summary>
        /// The flags are cleared before setFrames so the custom-duration choice is worked out again
        /// from the data.
        /// </summary>
        public override void reset()
        {
            base.reset();
            m_firstFrameDrawn = false;
            m_useCustomDuration = false;
            setFrames();
        }

        public override LifeStatus update(float ticksPerSecond)
        {
            // The child is ticked first; a dead child goes back to its pool and is detached at
            // once.
            if (ChildAnimation != null)
            {
                if (ChildAnimation.update(ticksPerSecond) == LifeStatus.DEAD)
                {
                    AnimationManager.releaseCustom(ChildAnimation);
                    ChildAnimation = null;
                }
            }

            m_fraction = -1.0f; // force recomputing fraction for scale changes
            updateRotation(ticksPerSecond);

            updateShake(ticksPerSecond);
            updateVfx(ticksPerSecond);

            // Waiting until Draw sets m_firstFrameDrawn makes the start frame appear at least once
            // before frames move.
            if (!m_firstFrameDrawn)
            {
                return LifeStatus.ALIVE;
            }
            // While the world is not running, a custom-duration animation falls through to plain
            // stepping unless manual advancement is required.
            if (m_useCustomDuration && World.isRunning())
            {
                // allows book to advance in sync with parent
                float fraction = getFraction();
                advanceToFraction(fraction);
            }
            else if (!m_requireManualAdvancement)
            {
                // Example: StartFrame 1, EndFrame 4, HoldLastFrame false: updates show 1 to 4,
                // then frame 5 passes EndFrame and the animation dies unless it loops. With
                // HoldLastFrame true this branch stops at 4 and never ends it.
                if (m_frame < m_data.EndFrame || m_data.HoldLastFrame == false)
                {
                    m_frame++;
                }
            }
            if (shouldLoop())
            {
                if (m_frame > m_data.EndFrame)
                {
                    loop();
                }
            }
            m_sourceRectangle = getSourceRectangle();

            // Setting m_canceled makes later isFinished calls report finished whatever the frame.
            if (isFinished())
            {
                m_canceled = true;
                return LifeStatus.DEAD;
            }
            return LifeStatus.ALIVE;
        }

        public override bool isFinished()
        {
            if (m_canceled)
            {
                return true;
            }

            if (m_frame > m_data.EndFrame)
            {
                return true;
            }
            return false;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!(bool)ConfigOptions.UseAnimations || !shouldDraw())
            {
                return;
            }

            Vector2 origin = Origin;
            float zLocation = getZLocation();
            float distanceFromCamera = getDistanceFromCamera(zLocation);
            float scale = getDrawScale(distanceFromCamera);
            Vector2 location = getLocation();
            // Screen-located animations skip world projection. The offset, plus m_attachOffset
            // when unattached, is scaled by the resolution and added, and the scale is divided by
            // Camera.Zoom.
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
            // Kept for getArea, so an unattached animation's area stays Rectangle.Empty until its
            // first draw.
            m_lastDrawnTexture = texture;

            SpriteEffects spriteEffects = m_spriteEffects;
            if (shouldMirror())
            {
                spriteEffects = SpriteEffects.FlipHorizontally;
            }

            DrawManager.Drawable drawable;
            DrawManager.getDrawable(out drawable);

            drawable.Texture = texture;
            drawable.Location = location;
            drawable.Origin = origin;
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

            // This lets update start advancing frames; the child is drawn after its parent.
            m_firstFrameDrawn = true;
            if (ChildAnimation != null)
            {
                ChildAnimation.Draw(spriteBatch);
            }
        }

        public override Rectangle getArea()
        {
            if (m_attachedTo != null)
            {
                return m_attachedTo.getArea();
            }
            if (m_lastDrawnTexture.IsNull)
            {
                return Rectangle.Empty;
            }

            Rectangle area = Functions.getRectangle(getLocation(), m_lastDrawnTexture);
            area.X += (int)m_origin.X;
            area.Y += (int)m_origin.Y;
            return area;
        }

        public override TextureHandle getTexture()
        {
            // m_frames go 1->n, our sprites are 0->n-1
            int frame = m_frame;
            if (m_data.PlayBackwards == true)
            {
                frame = m_data.NumFrames-m_frame+1; // flip it so that first frame is last file, last frame is first file etc.
            }
            // Example: NumFrames 8, angle sector 2, frame 3 gives file 19; with PlayBackwards,
            // frame 3 becomes 8 - 3 + 1 = 6, giving file 22.
            int fileNum = getAngleNum() * m_data.NumFrames + frame;
            return AssetManager.getAnimationTexture(getTextureName(fileNum));
        }

        protected int getAngleNum()
        {
            return m_data.getAngleNum(m_angle);
        }

        /// <summary>
        /// Angle counts stepped through by the two methods below. Backwards moves the index toward
        /// fewer angles and wraps from 2 back to 32; forwards does the reverse.
        /// </summary>
        public static int[] NUM_ANGLES = new int[] { 32, 16, 8, 4, 2 };
        private static int m_numAnglesIndex = 0;

        public static void cycleNumAnglesBackwards()
        {
            m_numAnglesIndex++;
            if (m_numAnglesIndex >= NUM_ANGLES.Length)
            {
                m_numAnglesIndex = 0;
            }
        }

        public static void cycleNumAnglesForwards()
        {
            m_numAnglesIndex--;
            if (m_numAnglesIndex < 0)
            {
                m_numAnglesIndex = NUM_ANGLES.Length - 1;
            }
        }

        /// <summary>
        /// Preloads every frame at every sampled angle by calling getTexture for each one. The
        /// angle step is a quarter sector. m_angle and m_frame are the loop counters, so afterwards
        /// they are left at 2π or beyond and at EndFrame + 1.
        /// </summary>
        public override void LoadContent()
        {
            double inc = (Math.PI * 2) / m_data.NumAngles;
            inc *= .25; // load 4 angles per grab
            for (m_angle = 0; m_angle < Math.PI * 2; m_angle += inc)
            {
                for (m_frame = m_data.StartFrame; m_frame <= m_data.EndFrame; m_frame++)
                {
                    getTexture();
                }
            }
        }

        public override TextureHandle getFirstFrameTexture()
        {
            return m_data.getFirstFrameTexture();
        }

        protected string getTextureName(int fileNum)
        {
            return m_data.getFrameName(fileNum);
        }

        /// <summary>
        /// base.restart always runs. The frame reset and new start times happen only when the data
        /// allows restarts, and then the first frame must be drawn again before frames advance.
        /// </summary>
        public override void restart()
        {
            base.restart();
            if (!m_data.AllowRestart)
            {
                return;
            }
            m_firstFrameDrawn = false;
            m_frame = m_data.StartFrame;
            setStartTimes();
        }

        // computes the arc and spawns ghost arcs to "fade" the circular arc into the new angle
        public override void ghostInArc(double startAngle, double endAngle, float duration)
        {
            // Ghosts are made only for attached animations, and they use the owner's location,
            // scale, mirroring and map.
            if (m_attachedTo == null)
            {
                return;
            }
            float dur = duration;
            // Each step is half a sector, signed to take the shorter way round. Within π the sign
            // follows the difference; beyond π it is reversed, so the walk wraps through zero.
            double angleInc = (Math.PI * 2) / m_data.NumAngles / 2;
            double angleDiff = endAngle - startAngle;
            if (Math.Abs(angleDiff) < Math.PI)
            {
                if (angleDiff > 0)
                {
                    angleInc *= 1;
                }
                else
                {
                    angleInc *= -1;
                }
            }
            else
            {
                if (angleDiff < 0)
                {
                    angleInc *= 1;
                }
                else
                {
                    angleInc *= -1;
                }
            }

            // Example: NumAngles 16, start 0.2, end 6.0: the difference 5.8 exceeds π, so the step
            // is about -0.196. The arc is 2π - 5.8 ≈ 0.48, which gives 2 steps.
            double arcLength = Math.Abs(angleDiff) < Math.PI ? Math.Abs(angleDiff) : Math.PI * 2 - Math.Abs(angleDiff);
            int numInc = (int)(arcLength / Math.Abs(angleInc));
            TextureHandle lastTexture = TextureHandle.NULL;

            for (double i = startAngle; numInc>0; numInc--)
            {
                // numInc counts down, so successive ghosts last duration/numInc, growing to the
                // full duration on the last step.
                dur = duration / (numInc);

                TextureHandle texture = getTexture(i);
                // Consecutive steps that map to the same texture spawn only one ghost.
                if (lastTexture.IsNull || texture.Texture != lastTexture.Texture)
                {
                    VisualFx visualFx = VisualFxFactory.createGhostFx(texture, m_attachedTo.getLocation(), 0, dur,
                        m_attachedTo.getScale(), m_attachedTo.shouldMirror(), m_attachedTo.getMap());
                    m_attachedTo.getMap().addVisualFx(visualFx);
                }

                lastTexture = texture;
                i += angleInc;
                i = Functions.clampAngle(i);
            }
        }

        /// <summary>
        /// Same file arithmetic as getTexture but for any angle at the current frame, so ghostInArc
        /// can sample headings without changing m_angle.
        /// </summary>
        private TextureHandle getTexture(double angle)
        {
            // frames go 1->n, our sprites are 0->n-1
            int frame = m_frame;
            if (m_data.PlayBackwards == true)
            {
                frame = m_data.NumFrames - m_frame + 1; // flip it so that first frame is last file, last frame is first file etc.
            }
            int fileNum = m_data.getAngleNum(angle) * m_data.NumFrames + frame;
            return AssetManager.getAnimationTexture(getTextureName(fileNum));
        }

        /// <summary>
        /// m_firstFrameDrawn is set by Draw and holds back frame advancement in update;
        /// m_useCustomDuration selects fraction-driven playback.
        /// </summary>
        protected bool m_firstFrameDrawn;
        private bool m_useCustomDuration;

        private TextureHandle m_lastDrawnTexture;
    }
}
