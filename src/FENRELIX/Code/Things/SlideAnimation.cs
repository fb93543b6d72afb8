/*
 * Plays a frame sequence in which each frame, or slide, carries its own data: how long it shows,
 * how often it jumps back or reverses, and its sounds, effects, rumble, scale and optional lock.
 * setupSlideIndex copies the per-slide counters into pooled SlideInfo objects, so they can be used
 * up without changing the shared AnimationData, and places the index on the first slide. Each
 * update either waits on a lock or, once the slide's time has passed, calls slideDone. slideDone
 * spends direction changes and jumps before moving on through nextSlide or previousSlide. Those
 * two handle looping, ping-pong, holding and finishing, and slideStart fires the effects of the
 * slide being entered.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.Things
{
    public class SlideAnimation : BookAnimation
    {
        /// <summary>
        /// Mutable per-instance copy of one slide's counters. It is fetched from a shared static
        /// pool and returned to it by Dispose. initPool must have run before create, since create
        /// fetches from s_pool.
        /// </summary>
        protected class SlideInfo : IDisposable
        {
            private static Pool<SlideInfo> s_pool;
            private Pool<SlideInfo> m_pool;

            public static void initPool()
            {
                // The factory passes the pool into the private constructor, so each instance knows
                // which pool Dispose returns it to.
                s_pool = new Pool<SlideInfo>(1024 + 512, (Pool<SlideInfo> p) =>
                {
                    return new SlideInfo(p);
                });
                PoolManager.add(s_pool);
            }
            /// <summary>
            /// init zeroes the counters of the fetched instance before the caller fills them in.
            /// </summary>
            public static SlideInfo create() { SlideInfo item = s_pool.Fetch(); item.init(); return item; }

            // Properties
            public int NumDirectionSets { get; set; }
            public int NumJumps { get; set; }
            public int DurationFrames { get; set; }

            private SlideInfo(Pool<SlideInfo> pool)
            {
                m_pool = pool;
                init();
            }

            protected void init()
            {
                NumDirectionSets = 0;
                NumJumps = 0;
                DurationFrames = 0;
            }

            public void Dispose()
            {
                m_pool.Release(this);
            }
        }
        
        /// <summary>
        /// Zero-based index into m_data.Slides of the slide now shown; getFrame adds 1 to it for
        /// texture naming.
        /// </summary>
        private int m_currentSlideIndex;
        /// <summary>
        /// Game frame at which the current slide began; isSlideDone measures the slide's duration
        /// from here.
        /// </summary>
        private int m_currentSlideStartFrame;

        public static void initPool()
        {
            SlideInfo.initPool();
        }

        /// <summary>
        /// One entry per slide in m_data.Slides, at matching indices; setupSlideIndex rebuilds it.
        /// </summary>
        private List<SlideInfo> m_slideInfos = new List<SlideInfo>(64);

        public SlideAnimation() : base() { }

        public SlideAnimation(AnimationData data, Vector2 location, double angle) : base(data, location, angle) { }

        public SlideAnimation(AnimationData data, Thing thing, double angle) : base(data, thing, angle) { }

        /// <summary>
        /// Slide setup runs after the base init and reads m_data and PlayBackwards as they stand at
        /// that point.
        /// </summary>
        public override void init(AnimationData data, Vector2 location, double angle)
        {
            base.init(data, location, angle);
            setupSlideIndex();
        }

        public override void init(AnimationData data, Thing thing, double angle)
        {
            base.init(data, thing, angle);
            setupSlideIndex();
        }

        protected override void defaults()
        {
            base.defaults();
            m_currentSlideIndex = 0;
            m_currentSlideStartFrame = 0;
        }

        /// <summary>
        /// Returns every SlideInfo to the pool and empties the list, so repeated setup or disposal
        /// holds on to no pooled objects.
        /// </summary>
        private void cleanupSlideInfos()
        {
            foreach (SlideInfo slideInfo in m_slideInfos)
            {
                slideInfo.Dispose();
            }
            m_slideInfos.Clear();
        }

        private void setupSlideIndex()
        {
            // Earlier copies are released first, because restart calls this again on a live
            // instance.
            cleanupSlideInfos();

            for (int i = 0; i < m_data.Slides.Count; i++)
            {
                SlideInfo slideInfo = SlideInfo.create();
                slideInfo.NumDirectionSets = m_data.Slides[i].NumDirectionSets;
                slideInfo.NumJumps = m_data.Slides[i].NumJumps;
                slideInfo.DurationFrames = m_data.Slides[i].DurationFrames;
                m_slideInfos.Add(slideInfo);
            }

            // The index starts one step outside its target, so the move that follows lands on the
            // target and runs both the zero-duration skip and slideStart. StartFrame and EndFrame
            // are 1-based. Forward with StartFrame 1, the index starts at -1 and nextSlide raises
            // it to 0. Backward with EndFrame 8, previousSlide lowers it to 7.
            if (PlayBackwards)
            {
                m_currentSlideIndex = m_data.EndFrame;
                previousSlide();
            }
            else
            {
                m_currentSlideIndex = m_data.StartFrame - 2;
                nextSlide();
            }
        }

        protected override void Dispose(bool disposing)
        {
            cleanupSlideInfos();
            base.Dispose(disposing);
        }

        public override LifeStatus update(float ticksPerSecond)
        {
            // While paused nothing advances, including child animations, rotation, shake and
            // effects.
            if (Paused == true)
            {
                return LifeStatus.ALIVE;
            }

            if (ChildAnimation != null)
            {
                if (ChildAnimation.update(ticksPerSecond) == LifeStatus.DEAD)
                {
                    AnimationManager.releaseCustom(ChildAnimation);
                    ChildAnimation = null;
                }
            }
            m_fraction = -1;
            updateRotation(ticksPerSecond);
            updateShake(ticksPerSecond);
            updateVfx(ticksPerSecond);
            if (m_attachedTo != null && m_data.DieWithOwner == true)
            {
                if (m_attachedTo.LifeStatus == LifeStatus.DEAD)
                {
                    cancel();
                    return LifeStatus.DEAD;
                }
            }

            // Skips slide handling when the index is outside the slide list.
            if (m_currentSlideIndex < m_data.Slides.Count)
            {
                AnimationData.SlideData data = m_data.Slides[m_currentSlideIndex];
                // Rumble is requested on every update while this slide is current. A single Rumble
                // strength takes precedence over separate left and right strengths.
                if (data.Rumble > 0)
                {
                    PlayerManager.getPlayer().requestRumble(data.Rumble);
                }
                else if (data.LeftRumble > 0 || data.RightRumble > 0)
                {
                    PlayerManager.getPlayer().requestRumble(data.LeftRumble, data.RightRumble);
                }

                // A CHARGE-locked slide on a unit ends only through onWeaponChargeComplete;
                // without a unit it falls through to timing. A DISABLED-locked slide on a unit
                // ends as soon as the unit can move or rotate again; without a unit it is timed as
                // well. Every other slide ends once isSlideDone reports that its duration has
                // passed.
                if (data.LockedTo != AnimationData.LockTo.CHARGE || m_attachedToUnit == null)
                {
                    if (data.LockedTo == AnimationData.LockTo.DISABLED &&
                        m_attachedToUnit != null)
                    {
                        if (m_attachedToUnit.canMove() || m_attachedToUnit.canRotate())
                        {
                            slideDone();
                        }
                    }
                    else if (isSlideDone() == true)
                    {
                        slideDone();
                    }
                }
            }

            // Refreshed after any slide change, so the draw that follows uses the current slide.
            m_sourceRectangle = getSourceRectangle();
            if (isFinished() == true)
            {
                // On finishing, the owner can be turned to the final frame's angle; for a unit,
                // its goal angle is set to the same value.
                if (m_data.SetOwnerEndAngle == true && m_attachedTo != null)
                {
                    double endAngle = getFrameAngle();
                    m_attachedTo.setAngle(endAngle);
                    if (m_attachedToUnit != null)
                    {
                        m_attachedToUnit.setGoalAngle(endAngle);
                    }
                }

                return LifeStatus.DEAD;
            }

            return LifeStatus.ALIVE;
        }

        /// <summary>
        /// Speeds of zero or less never end a slide by time. Otherwise the duration is divided by
        /// the speed and rounded: 10 frames at speed 2 last 5 game frames, and at speed 0.5 they
        /// last 20.
        /// </summary>
        private bool isSlideDone()
        {
            if (PlaySpeed <= 0)
            {
                // Nothing moves so no need to process more.
                return false;
            }

            int timeToEndSlide = (int)Math.Round(m_slideInfos[m_currentSlideIndex].DurationFrames / PlaySpeed);
            if (getGameFrame() >= m_currentSlideStartFrame + timeToEndSlide)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Menu animations count screen frames and others count world frames; the slide start frame
        /// is recorded on the same clock.
        /// </summary>
        private int getGameFrame()
        {
            if (m_isMenuAnimation == true)
            {
                return ScreenManager.getFrame();
            }
            return World.getFrame();
        }

        /// <summary>
        /// A fixed duration defers to the base, and otherwise a charge delegate is used if one is
        /// set. Failing both, progress is the share of slides passed: index 3 of 8 slides gives
        /// 0.375.
        /// </summary>
        protected override float updateFraction()
        {
            if (m_duration > 0)
            {
                return base.updateFraction();
            }

            if (ChargeFractionDelegate != null)
            {
                return ChargeFractionDelegate();
            }
            return (float)m_currentSlideIndex / (float)(m_data.Slides.Count);
        }

        /// <summary>
        /// First spends a direction change if any are left, taking this slide's PlayBackwards as
        /// the direction for the step that follows. A remaining jump then sends the index to the
        /// slide's 1-based JumpTo and starts that slide directly, skipping the zero-duration check.
        /// Only when no jumps remain does it step to the neighbouring slide. Example: NumJumps 2
        /// and JumpTo 3 send play back to index 2 the first two times this slide ends. The counts
        /// come back only when setupSlideIndex runs again.
        /// </summary>
        private void slideDone()
        {
            if (m_slideInfos[m_currentSlideIndex].NumDirectionSets > 0)
            {
                m_slideInfos[m_currentSlideIndex].NumDirectionSets--;
                PlayBackwards = m_data.Slides[m_currentSlideIndex].PlayBackwards;
            }

            if (m_slideInfos[m_currentSlideIndex].NumJumps > 0)
            {
                m_slideInfos[m_currentSlideIndex].NumJumps--;

                // This if the jump to is in the exclusive range (0 to NumSlides)
                m_currentSlideIndex = m_data.Slides[m_currentSlideIndex].JumpTo - 1;
                m_currentSlideStartFrame = getGameFrame();
                slideStart();
                return;
            }

            if (PlayBackwards)
            {
                previousSlide();
            }
            else
            {
                nextSlide();
            }
        }

        /// <summary>
        /// An out-of-range index is ignored. A random duration is rolled again each time the slide
        /// is entered and stored in its SlideInfo, where isSlideDone reads it. The sound plays by
        /// chance, the effect spawns at this location with angle 0, and an owning unit is disabled
        /// for the given time.
        /// </summary>
        private void slideStart()
        {
            if (m_currentSlideIndex < 0 ||
                m_currentSlideIndex >= m_data.Slides.Count)
            {
                return;
            }

            AnimationData.SlideData data = m_data.Slides[m_currentSlideIndex];
            if (data.RandomDurationFramesMin > 0)
            {
                m_slideInfos[m_currentSlideIndex].DurationFrames = RandomMath.RandomInt(data.RandomDurationFramesMin, data.RandomDurationFramesMax);
            }
            if (data.Sound != null && RandomMath.RandomChance(data.SoundPlayChance) == true)
            {
                AudioManager.PlayCue3D(data.Sound, m_attachedTo);
            }
            if (data.VisualFx != null)
            {
                AnimationManager.create(data.VisualFx, getLocation(), 0);
            }
            if (data.DisableOwnerForDuration > 0 && m_attachedToUnit != null)
            {
                m_attachedToUnit.Status.disableForDuration(data.DisableOwnerForDuration);
            }
        }

        /// <summary>
        /// Moves forward and records the start frame. Past the last slide, ping-pong reverses
        /// direction at the second-to-last slide before EndFrame, so the end slide is not shown
        /// twice. It bounces only when play still runs in the data's starting direction, or when
        /// the animation loops. Otherwise play loops back to StartFrame, holds on EndFrame, or
        /// finishes.
        /// </summary>
        private void nextSlide()
        {
            ++m_currentSlideIndex;
            m_currentSlideStartFrame = getGameFrame();
            if (m_currentSlideIndex >= m_data.Slides.Count)
            {
                if (m_data.PingPong == true && (PlayBackwards == m_data.PlayBackwards || shouldLoop() == true))
                {
                    PlayBackwards = !PlayBackwards;
                    m_currentSlideIndex = m_data.EndFrame - 2;
                }
                else if (shouldLoop() == true)
                {
                    m_currentSlideIndex = m_data.StartFrame - 1;
                }
                else if (m_data.HoldLastFrame == true)
                {
                    m_currentSlideIndex = m_data.EndFrame - 1;
                }
                else
                {
                    done();
                }
            }

            // Slides with zero duration are skipped by recursing in the same direction. Once
            // done() has run, no skip happens and slideStart still runs for the clamped index.
            if (m_done == false && m_slideInfos[m_currentSlideIndex].DurationFrames == 0)
            {
                nextSlide();
                return;
            }

            slideStart();
        }

        /// <summary>
        /// Mirror of nextSlide. Below the first slide, ping-pong resumes at index 1, looping jumps
        /// to EndFrame, and holding stays on the first slide.
        /// </summary>
        private void previousSlide()
        {
            --m_currentSlideIndex;
            m_currentSlideStartFrame = getGameFrame();
            if (m_currentSlideIndex < 0)
            {
                if (m_data.PingPong == true && (PlayBackwards == m_data.PlayBackwards || shouldLoop() == true))
                {
                    PlayBackwards = !PlayBackwards;
                    m_currentSlideIndex = 1;
                }
                else if (shouldLoop() == true)
                {
                    m_currentSlideIndex = m_data.EndFrame - 1;
                }
                else if (m_data.HoldLastFrame == true)
                {
                    m_currentSlideIndex = 0;
                }
                else
                {
                    done();
                }
            }

            if (m_done == false && m_slideInfos[m_currentSlideIndex].DurationFrames == 0)
            {
                previousSlide();
                return;
            }

            slideStart();
        }

        /// <summary>
        /// Marks the animation finished and clamps the index into the list, so later texture and
        /// scale lookups stay in range. It re-enables input on the owner unit when the data
        /// disables owner input.
        /// </summary>
        private void done()
        {
            m_done = true;
            clampIndex();
            if (m_data.DisableOwnerInput && m_attachedToUnit != null)
            {
                m_attachedToUnit.enableInput();
            }
        }

        private void clampIndex()
        {
            m_currentSlideIndex = Functions.clamp(m_currentSlideIndex, 0, m_data.Slides.Count - 1);
        }

        public override bool isFinished()
        {
            if (m_canceled)
            {
                return true;
            }

            if (m_done == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 1-based frame number used in texture names.
        /// </summary>
        private int getFrame()
        {
            return m_currentSlideIndex + 1;
        }

        /// <summary>
        /// A slide's own file path takes priority. Otherwise the index combines angle and frame:
        /// with NumFrames 12, angle number 2 and slide index 4, the frame is 5 and the texture
        /// index is 2 × 12 + 5 = 29.
        /// </summary>
        public override TextureHandle getTexture()
        {
            AnimationData.SlideData data = m_data.Slides[m_currentSlideIndex];
            if (data.FilePath != null)
            {
                return AssetManager.getAnimationTexture(data.FilePath);
            }

            // Leave off the 0 because we don't want 0000 to be at the end, its 001
            int frame = getFrame();
            int angleNum = getAngleNum();
            int textureIndex = angleNum * m_data.NumFrames + frame;
            return AssetManager.getAnimationTexture(getTextureName(textureIndex));
        }

        public override float getDrawScale(float distanceFromCamera)
        {
            // Each slide's Scale multiplies the base draw scale.
            return base.getDrawScale(distanceFromCamera) * m_data.Slides[m_currentSlideIndex].Scale;
        }

        public override void restart()
        {
            base.restart();

            // We don't want to do this for animations that go forever so that they get their next round animation
            //If an animation is not allowed to restart, we exit here without resetting the slide index.
            if (m_data.AllowRestart == false)
            {
                return;
            }

            m_firstFrameDrawn = false;
            // setupSlideIndex copies counters and durations from the data again, discarding jumps
            // and direction changes already used and any rolled durations.
            setupSlideIndex();
        }

        public override void LoadContent()
        {
            // We precache at 90 degrees, since we're using straight angles.
            double increment = (Math.PI * 2) / (double)m_data.NumAngles;
            // Fills the texture cache by visiting every angle step and every slide from StartFrame
            // onward. m_angle and m_currentSlideIndex serve as the loop cursors, so getTexture
            // resolves each combination. The step is a quarter of one angle's arc: NumAngles 8
            // gives π/16, which is 32 angle passes. m_slideInfos must already hold an entry for
            // every slide.
            increment *= (1.0 / 4.0);
            m_angle = 0;
            while (m_angle < Math.PI * 2)
            {
                m_currentSlideIndex = m_data.StartFrame - 1;
                while (m_currentSlideIndex < m_data.Slides.Count)
                {
                    // Don't bother fetching for instantaneous frames
                    if (m_slideInfos[m_currentSlideIndex].DurationFrames != 0)
                    {
                        getTexture();
                    }
                    ++m_currentSlideIndex;
                }
                m_angle += increment;
            }
        }

        public override void onWeaponChargeComplete()
        {
            // Only a current slide locked to CHARGE reacts to a completed charge.
            if (m_data.Slides[m_currentSlideIndex].LockedTo == AnimationData.LockTo.CHARGE)
            {
                slideDone();
            }
        }
    }
}
