/*
 * Defines the abstract base for sprite animations. An instance is configured from an AnimationData
 * record, a name looked up as data and texture, or a bare texture, and init() turns the data's
 * optional settings into randomized duration, scale, mirroring, shake, flashing, dissolving, a
 * child animation and a sound cue. Subclasses implement update and Draw and use the protected
 * helpers, which derive a 0–1 progress fraction and interpolate offset, angle, scale, color,
 * source height and desaturation from it. Most public setters forward to ChildAnimation, so a
 * parent and its chain of children stay in step. Dispose releases only the helpers this instance
 * owns.
 */
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace FENRELIX.Code.Things {

    /// <summary>
    /// Implements IDisposable so the flasher, shake and wobble helpers it holds can be released;
    /// subclasses supply the per-tick update and the Draw call.
    /// </summary>
    public abstract class Animation : IDisposable
    {

        /// <summary>
        /// The protected helpers below take either a ticksPerSecond or an elapsedSeconds value, so
        /// an implementation passes the matching quantity to each one it calls.
        /// </summary>
        public abstract LifeStatus update(float ticksPerSecond);
        public abstract void Draw(SpriteBatch spriteBatch);

        /// <summary>
        /// Null until a data-based init runs, and stays null for a bare-texture animation; many
        /// members read it without a null check, so they require an animation built from data.
        /// </summary>
        protected AnimationData m_data;

        public AnimationData Data
        {
            get
            {
                return m_data;
            }
        }

        public delegate void Callback();

        // update variables
        protected float m_menuStartTime;
        /// <summary>
        /// Start stamps for the world clock and the pause-aware world clock; getStartTime picks the
        /// stamp that matches the clock getCurrentTime reads, so elapsed time is always measured on
        /// a single clock.
        /// </summary>
        protected float m_startTime;
        protected float m_startTimeWithPause;
        /// <summary>
        /// World frame counter at start, paired with DurationFrames in updateFraction.
        /// </summary>
        protected int m_logicStartFrame;
        protected bool m_done;
        /// <summary>
        /// Starts at 1 so a single-image animation has a valid frame count before any data is
        /// applied.
        /// </summary>
        protected int m_numFrames = 1;
        protected float m_currentFrame;
        protected float m_duration; // maximum lifespan of the animation in seconds
        /// <summary>
        /// Set from data or by a coin flip in init(); shouldMirror adds an angle test on top of it.
        /// </summary>
        protected bool m_mirror;

        // draw variables
        protected Vector2 m_origin;
        protected Vector2 m_offset;
        protected int m_frameWidth;
        protected int m_frameHeight;
        /// <summary>
        /// True makes the timing helpers use World.getElapsedTime; false switches them to
        /// World.getElapsedTimeWithPause. The data flag PlaysThroughPause sets it false.
        /// </summary>
        protected bool m_persistThroughPause = true;
        /// <summary>
        /// When set, the ScreenManager clock is used and this takes precedence over the pause flag
        /// in every timing helper.
        /// </summary>
        protected bool m_isMenuAnimation = false;
        /// <summary>
        /// Added to the attached thing's location in getLocation; init adds a random shift to it
        /// and loop may replace it.
        /// </summary>
        protected Vector2 m_attachOffset = Vector2.Zero;
        protected bool m_requireManualAdvancement = false;
        /// <summary>
        /// Reset to the data's StartFrame each time loop() runs.
        /// </summary>
        protected int m_advanceToFrame = 1;
        /// <summary>
        /// Clutter animations are hidden by shouldDraw while the world is paused.
        /// </summary>
        protected bool m_clutter = false;

        public Vector2 Offset
        {
            get
            {
                return m_offset;
            }
        }

        public Vector2 Origin
        {
            get
            {
                return m_origin;
            }
        }

        /// <summary>
        /// Defaults to OVERLAY; init() may replace it from the data's decal, overlay and ground
        /// flags.
        /// </summary>
        public DrawLayer DrawLayer { get; set; }

        /// <summary>
        /// Base height offset taken from data; changeDataOffsetZ and setOffsetZ adjust it, and
        /// getZLocation adds the data's animated Z offset on top.
        /// </summary>
        protected float OffsetZ { get; private set; }

        protected int m_frame;
        protected TextureHandle m_texture;
        protected Vector2 m_location = Vector2.Zero;
        protected Color m_color = Color.White;
        /// <summary>
        /// Records whether m_flasher was created here; only an owned flasher is disposed when it is
        /// replaced or on Dispose.
        /// </summary>
        protected bool m_ownFlasher = false;
        protected Flasher m_flasher = null;
        protected Refracter m_refracter = null;
        protected Dissolver m_dissolver = null;
        protected float m_zLocation = 0;
        protected double m_angle = 0;
        protected float m_scale = 1;
        protected float m_randomScale = 1;
        protected float m_rotation = 0;
        protected Rectangle? m_sourceRectangle;
        protected SpriteEffects m_spriteEffects;
        /// <summary>
        /// Thing the animation follows for location, height, scale and sound position.
        /// </summary>
        protected Thing m_attachedTo = null;
        /// <summary>
        /// Unit used for owner-related data flags: input disabling, goal angle and cancel-on-move.
        /// </summary>
        protected Unit m_attachedToUnit = null;
        /// <summary>
        /// Unit location captured when attached; hasOwnerMoved compares against it and groundShift
        /// moves it.
        /// </summary>
        protected Vector2 m_attachedToStartLocation = Vector2.Zero;
        public Callback OnFadeOutStart { get; set; }
        public bool PlayBackwards { get; set; }
        public float PlaySpeed { get; set; }
        /// <summary>
        /// Created by init() when the data names a child; the cascading setters recurse through
        /// this link, so a chain of any length receives each change.
        /// </summary>
        public Animation ChildAnimation { get; protected set; }
        public Animation ParentAnimation { get; protected set; }
        /// <summary>
        /// Assignments go through setShakeOffsetInternal, so the replaced helper is disposed unless
        /// it is the parent's shared instance.
        /// </summary>
        protected OffsetHelper ShakeOffset
        {
            get
            {
                return m_shakeOffset;
            }
            set
            {
                setShakeOffsetInternal(value);
            }
        }
        private OffsetHelper m_shakeOffset;
        /// <summary>
        /// Assignments dispose the previously stored helper; its vertical offset is added to the
        /// height used by getDrawLocation.
        /// </summary>
        protected OffsetHelper WobbleOffsetZ
        {
            get
            {
                return m_wobbleZ;
            }
            set
            {
                setWobbleZInternal(value);
            }
        }
        private OffsetHelper m_wobbleZ;
        /// <summary>
        /// Non-null only while a smooth advance started by advanceToFractionSmoothly is running;
        /// updateAdvancement clears it when the transition is done.
        /// </summary>
        private TransitionHelper AdvanceToFraction;
        /// <summary>
        /// Overrides the data's Loop flag in shouldLoop until resumeLooping or restart clears it.
        /// </summary>
        protected bool m_stopLooping;
        protected bool m_useScreenLocation;

        // game mechanic related effects
        protected bool m_canceled;

        /// <summary>
        /// Amount added to m_rotation per unit of ticksPerSecond by updateRotation; taken from
        /// data, or drawn at random when the data's minimum and maximum differ.
        /// </summary>
        private float RotationSpeed { get; set; }
        public bool Paused { get; set; }

        public delegate float getFractionCustom();
        /// <summary>
        /// When set, its return value replaces the time- or frame-based progress entirely in
        /// updateFraction.
        /// </summary>
        public getFractionCustom ChargeFractionDelegate;

        // audio
        private int m_soundId;

        // reset targets
        private Thing m_resetAttachTo = null;
        /// <summary>
        /// Hold the values passed to reset(Thing, double) only for the length of that call, so
        /// reset() can apply them.
        /// </summary>
        private double m_resetAngle = 0;
        /// <summary>
        /// Captured by init() before random offsets are added, so reset() returns to the unshifted
        /// base location.
        /// </summary>
        private Vector2 m_initLocation;

        // cleanup
        public bool IsDisposed { get; private set; }

        // cycling visual fx
        private float m_timeTillNextVfx;
        /// <summary>
        /// Last radius passed to setRadius, kept even when the data has no ScaleRadius to derive a
        /// scale from.
        /// </summary>
        public float ScaleRadius { get; private set; }

        // optimization
        protected float m_fraction = 0;

        /// <summary>
        /// Runs defaults() and then marks the instance disposed, so Dispose does nothing until an
        /// init overload calls defaults() again and clears the flag.
        /// </summary>
        public Animation()
        {
            defaults();
            this.IsDisposed = true;
        }

        /// <summary>
        /// Runs neither defaults() nor init(): only the field initializers and the given location
        /// apply, and m_data stays null.
        /// </summary>
        public Animation(Vector2 location)
        {
            this.m_location = location;
            this.DrawLayer = DrawLayer.OVERLAY;
        }

        /// <summary>
        /// Places the animation at the origin with angle zero.
        /// </summary>
        public Animation(String name)
            : this(name, Vector2.Zero, 0)
        {
        }

        public Animation(AnimationData data)
            : this(data, Vector2.Zero, 0)
        {
        }

        public Animation(String name, Vector2 location, double angle)
        {
            init(name, location, angle);
        }

        /// <summary>
        /// All data-based constructors end in the shared init path, so the same randomization
        /// applies however the animation is created.
        /// </summary>
        public Animation(AnimationData data, Vector2 location, double angle)
        {
            init(data, location, angle);
        }

        /// <summary>
        /// Builds a single-frame animation with no data; frame size comes from the texture.
        /// </summary>
        public Animation(TextureHandle texture, Vector2 location, double angle, float duration)
        {
            init(texture, location, angle, duration);
        }

        public Animation(String name, Vector2 location, double angle, float duration)
        {
            init(name, location, angle, duration);
        }

        /// <summary>
        /// Resolves the name to data and continues with the data overload, so the texture here
        /// comes from the data's own name.
        /// </summary>
        public virtual void init(String name, Vector2 location, double angle)
        {
            init(GameDataManager.getAnimationData(name), location, angle);
        }

        /// <summary>
        /// defaults() runs first so no state from an earlier configuration survives; the texture is
        /// loaded only when the data has a name, and init() may still replace it through the
        /// virtual getTexture.
        /// </summary>
        public virtual void init(AnimationData data, Vector2 location, double angle)
        {
            defaults();
            m_data = data;
            m_location = location;
            if (m_data.m_name != null)
            {
                this.m_texture = AssetManager.getTexture("Animations\\" + m_data.m_name);
            }
            m_numFrames = m_data.NumFrames;
            m_frameWidth = m_data.FrameWidth;
            m_frameHeight = m_data.FrameHeight;
            m_angle = angle;
            init();
        }

        /// <summary>
        /// m_duration is set before init(), which only overwrites it when m_data is non-null, so
        /// with no data here the given duration is kept.
        /// </summary>
        public virtual void init(TextureHandle texture, Vector2 location, double angle, float duration)
        {
            defaults();
            m_texture = texture;
            m_location = location;
            m_duration = duration;
            m_angle = angle;
            m_numFrames = 1;
            m_frameWidth = m_texture.Texture.Width;
            m_frameHeight = m_texture.Texture.Height;
            init();
        }

        /// <summary>
        /// The texture is always loaded by name even when no data exists; duration is assigned
        /// after init() so it wins over the data's Duration and any random duration.
        /// </summary>
        public virtual void init(String name, Vector2 location, double angle, float duration)
        {
            defaults();
            m_texture = AssetManager.getTexture("Animations\\" + name);
            m_location = location;
            m_angle = angle;
            AnimationData data = GameDataManager.getAnimationData(name);
            m_data = data;

            // multi-part animation
            if (data != null)
            {
                m_numFrames = data.NumFrames;
                m_frameWidth = data.FrameWidth;
                m_frameHeight = data.FrameHeight;
            }
            // single part
            else
            {
                m_numFrames = 1;
                m_frameWidth = m_texture.Width;
                m_frameHeight = m_texture.Height;
            }
            init();
            m_duration = duration;
        }

        /// <summary>
        /// Restores every field to its starting value; assigning null to ShakeOffset and
        /// WobbleOffsetZ goes through the internal setters, so helpers still held are disposed (the
        /// shake helper only when it is not the parent's).
        /// </summary>
        protected virtual void defaults()
        {
            m_data = null;
            m_menuStartTime = 0;
            m_startTime = 0;
            m_startTimeWithPause = 0;
            m_logicStartFrame = 0;
            m_done = false;
            m_numFrames = 1;
            m_currentFrame = 0;
            m_duration = 0;
            m_mirror = false;
            m_origin = Vector2.Zero;
            m_offset = Vector2.Zero;
            m_frameWidth = 0;
            m_frameHeight = 0;
            m_persistThroughPause = true;
            m_isMenuAnimation = false;
            m_attachOffset = Vector2.Zero;
            m_requireManualAdvancement = false;
            m_advanceToFrame = 1;
            m_clutter = false;
            this.DrawLayer = DrawLayer.OVERLAY;
            OnFadeOutStart = null;

            m_frame = 0;
            m_texture = TextureHandle.NULL;
            m_color = Color.White;
            m_ownFlasher = false;
            m_flasher = null;
            m_refracter = null;
            m_dissolver = null;

            m_location = Vector2.Zero;
            m_zLocation = 0;
            m_angle = 0;
            m_scale = 1;
            m_randomScale = 1;
            m_rotation = 0;
            m_sourceRectangle = null;
            m_spriteEffects = SpriteEffects.None;
            m_attachedTo = null;
            m_attachedToUnit = null;
            m_attachedToStartLocation = Vector2.Zero;

            PlayBackwards = false;
            PlaySpeed = 1;
            ChildAnimation = null;
            ParentAnimation = null;
            ShakeOffset = null;
            WobbleOffsetZ = null;
            Paused = false;
            AdvanceToFraction = null;
            m_stopLooping = false;
            m_useScreenLocation = false;
            m_canceled = false;
            ChargeFractionDelegate = null;

            m_soundId = 0;
            // Clearing the flag lets Dispose run again after the instance is initialized anew.
            this.IsDisposed = false;
            ScaleRadius = 0;
            m_timeTillNextVfx = 0f;
            m_fraction = 0;
        }

        /// <summary>
        /// Second stage shared by every init overload and by reset(): captures the base location,
        /// stamps all clocks, then applies each optional data setting. Order matters: m_texture
        /// must be final before origin, offset, source rectangle width and random mirroring read
        /// its size, and the child is created with the angle before random mirroring or RandomAngle
        /// changes it.
        /// </summary>
        protected void init()
        {
            m_initLocation = m_location;
            setStartTimes();
            m_texture = getTexture();
            PlaySpeed = 1f;
            if (m_data != null)
            {
                this.m_duration = m_data.Duration;
                // A positive RandomDurationMin replaces the fixed Duration with a random value
                // between the minimum and maximum; RandomScaleMin works the same way for the extra
                // scale factor.
                if (m_data.RandomDurationMin > 0)
                {
                    m_duration = RandomMath.RandomFloat(m_data.RandomDurationMin, m_data.RandomDurationMax);
                }
                if (m_data.RandomScaleMin > 0)
                {
                    m_randomScale = RandomMath.RandomFloat(m_data.RandomScaleMin, m_data.RandomScaleMax);
                }
                // Origin and offset depend on both the data and the texture, which is why the
                // texture is resolved above first.
                m_origin = GameAssetManager.getOrigin(m_data, m_texture);
                m_offset = GameAssetManager.getOffset(m_data, m_texture);
                OffsetZ = m_data.OffsetZ;
                // Multiplies the current tint by the data color; defaults() and reset() leave the
                // tint white, so the result is the data color itself.
                this.m_color = Functions.multiplyColors(this.m_color, new Color(m_data.Red, m_data.Green, m_data.Blue, m_data.Opacity));
                if (m_data.RefractAmount > 0)
                {
                    this.m_refracter = new Refracter(m_data.RefractRate, m_data.RefractAmount, m_data.RefractMode);
                }
                // The flasher is created with the data tint and owned by this instance, then
                // limited to the data's minimum–maximum range.
                if (m_data.FlashSpeed > 0)
                {
                    this.flash(m_color, m_data.FlashSpeed);
                    this.m_flasher.setRange(m_data.FlashMin, m_data.FlashMax);
                }
                // Dissolve takes precedence; solidify is only used when no dissolve duration is
                // set.
                if (m_data.Dissolve > 0)
                {
                    this.dissolve(m_data.Dissolve);
                }
                else if (m_data.Solidify > 0)
                {
                    this.solidify(m_data.Solidify);
                }
                // The rectangle spans the full texture width from SourceRectangleY with the
                // starting height; getSourceRectangle later animates only the height.
                if (m_data.SourceRectangleY > 0 || m_data.SourceRectangleHeight > 0 || m_data.SourceRectangleHeightEnd > 0)
                {
                    m_sourceRectangle = new Rectangle(0, m_data.SourceRectangleY, m_texture.Width, m_data.SourceRectangleHeight);
                }

                PlayBackwards = m_data.PlayBackwards;
                // The child follows the attached thing when there is one, otherwise sits at this
                // location; the parent link lets the child recognize a shared shaker and apply
                // ParentOffsetZ.
                if (m_data.ChildAnimation != null)
                {
                    if (m_attachedTo != null)
                    {
                        ChildAnimation = AnimationManager.createCustom(m_data.ChildAnimation, m_attachedTo, m_angle);
                    }
                    else
                    {
                        ChildAnimation = AnimationManager.createCustom(m_data.ChildAnimation, m_location, m_angle);
                    }
                    ChildAnimation.ParentAnimation = this;
                }
                m_mirror = m_data.Mirror;
                // Random mirroring reflects the origin across the texture width and turns the
                // angle half a circle: with width 64 and origin X 20, the origin becomes 44.
                if (m_data.RandomMirror && RandomMath.coinFlip())
                {
                    m_mirror = true;
                    m_origin.X = m_texture.Width - m_origin.X;
                    m_angle += Math.PI;
                    m_angle = Functions.clampAngle(m_angle);
                }
                if (m_data.RandomAngle)
                {
                    m_angle = RandomMath.RandomAngle();
                }
                this.RotationSpeed = m_data.RotationSpeed;
                if (m_data.RandomRotationSpeedMin != m_data.RandomRotationSpeedMax)
                {
                    this.RotationSpeed = RandomMath.RandomBetween(m_data.RandomRotationSpeedMin, m_data.RandomRotationSpeedMax);
                }
                // Flip flags are OR'd into the sprite effects, so a fixed flip and a random one
                // can combine with flips inherited below.
                if (m_data.FlipHorizontal ||
                    (m_data.RandomFlipHorizontal && RandomMath.coinFlip()))
                {
                    m_spriteEffects |= SpriteEffects.FlipHorizontally;
                }
                if (m_data.FlipVertical ||
                    (m_data.RandomFlipVertical && RandomMath.coinFlip()))
                {
                    m_spriteEffects |= SpriteEffects.FlipVertically;
                }

                // extra offsets
                m_location.X += RandomMath.RandomFloat(-m_data.RandomOffsetX, m_data.RandomOffsetX);
                // The same ranges are drawn independently for the free location and the attach
                // offset; getLocation uses only one of them depending on whether a thing is
                // attached.
                m_location.Y += RandomMath.RandomFloat(-m_data.RandomOffsetY, m_data.RandomOffsetY);

                m_attachOffset.X += RandomMath.RandomFloat(-m_data.RandomOffsetX, m_data.RandomOffsetX);
                m_attachOffset.Y += RandomMath.RandomFloat(-m_data.RandomOffsetY, m_data.RandomOffsetY);

                // Turns the attached thing to the data's angle at start, before any shaker or
                // sound is set up.
                if (m_data.SetOwnerAngle && m_attachedTo != null)
                {
                    m_attachedTo.setAngle(m_data.SetOwnerAngleValue);
                }

                // A random shake speed is used only when the maximum exceeds the minimum; a shaker
                // is created when either speed or acceleration is positive, and vertical wins over
                // horizontal when both are set.
                float shakeSpeed = m_data.ShakeSpeed;
                if (m_data.RandomShakeSpeedMax > m_data.RandomShakeSpeedMin)
                {
                    shakeSpeed = RandomMath.RandomFloat(m_data.RandomShakeSpeedMin, m_data.RandomShakeSpeedMax);
                }
                if (shakeSpeed > 0 || m_data.ShakeSpeedAcceleration > 0)
                {
                    ShakeOffset = OffsetHelper.create(m_data.ShakeDistance, shakeSpeed);
                    ShakeOffset.SpeedAcceleration = m_data.ShakeSpeedAcceleration;
                    ShakeOffset.DistanceAcceleration = m_data.ShakeDistanceAcceleration;
                    if (m_data.ShakeVertical)
                    {
                        ShakeOffset.setVertical();
                    }
                    else if (m_data.ShakeHorizontal)
                    {
                        ShakeOffset.setHorizontal();
                    }
                }
                if (m_data.ZWobbleDistance > 0)
                {
                    WobbleOffsetZ = OffsetHelper.create(m_data.ZWobbleDistance, m_data.ZWobbleSpeed);
                    WobbleOffsetZ.setVertical();
                }
                // Checked in sequence so a later flag overrides an earlier one: ground beats
                // overlay, overlay beats decal.
                if (m_data.DrawAsDecal)
                {
                    this.DrawLayer = DrawLayer.DECAL;
                }
                if (m_data.DrawAsOverlay)
                {
                    this.DrawLayer = DrawLayer.OVERLAY;
                }
                if (m_data.DrawOnGround)
                {
                    this.DrawLayer = DrawLayer.GROUND;
                }
                // PlaysThroughPause switches the timing helpers to the pause-aware world clock by
                // clearing m_persistThroughPause.
                if (m_data.PlaysThroughPause)
                {
                    m_persistThroughPause = false;
                }
                // A pause started here is undone by cancel().
                if (m_data.PauseWorld)
                {
                    World.pause();
                }
                // No cue plays while the world frame is 0 or when the name is empty or "None"; the
                // cue is positioned on the attached thing and its id kept so onFinish can stop it.
                if (World.getFrame() > 0 && !String.IsNullOrEmpty(m_data.Sound) && m_data.Sound != "None")
                {
                    this.m_soundId = AudioManager.PlayCue3D(m_data.Sound, m_attachedTo);
                }
            }
            // Runs with or without data: the attached map thing's flips are OR'd into whatever
            // flips were already chosen.
            if (m_attachedTo != null)
            {
                MapThing thing = m_attachedTo.getMapThing();
                if (thing != null)
                {
                    if (thing.m_flipHorizontal)
                    {
                        m_spriteEffects |= SpriteEffects.FlipHorizontally;
                    }
                    if (thing.m_flipVertical)
                    {
                        m_spriteEffects |= SpriteEffects.FlipVertically;
                    }
                }
            }
        }

        /// <summary>
        /// Adds RotationSpeed × ticksPerSecond to m_rotation, negated while mirrored so mirrored
        /// copies turn the other way; speed 0.1 with 2 ticks per second adds 0.2, or −0.2 when
        /// shouldMirror() holds.
        /// </summary>
        protected void updateRotation(float ticksPerSecond)
        {
            if (RotationSpeed != 0f)
            {
                float amount = RotationSpeed * ticksPerSecond;
                if (shouldMirror()) 
                {
                    amount *= -1f;
                }
                m_rotation += amount;
            }
        }

        /// <summary>
        /// Moves the draw offset, not the location, along the current angle by TranslationSpeed ×
        /// elapsed seconds; requires data.
        /// </summary>
        protected void updateTranslation(float elapsedSeconds)
        {
            if (m_data.TranslationSpeed != 0f)
            {
                float amount = m_data.TranslationSpeed * elapsedSeconds;
                m_offset = Functions.shift(m_offset, m_angle, amount);
            }
        }

        /// <summary>
        /// Disposes the previously stored wobble helper before keeping the new one.
        /// </summary>
        private void setWobbleZInternal(OffsetHelper wobble)
        {
            if (m_wobbleZ != null)
            {
                m_wobbleZ.Dispose();
            }
            m_wobbleZ = wobble;
        }

        /// <summary>
        /// The shared-helper test compares by reference with the parent's current shaker, so a
        /// child only disposes a helper it received from somewhere else.
        /// </summary>
        private void setShakeOffsetInternal(OffsetHelper shaker)
        {
            if (m_shakeOffset != null)
            {
                // children of parents own their shaker. so simply set, don't dispose.
                if (ParentAnimation == null || m_shakeOffset != ParentAnimation.ShakeOffset)
                {
                    m_shakeOffset.Dispose();
                }
            }
            m_shakeOffset = shaker;
        }

        /// <summary>
        /// Hands the same instance down the whole chain; each child then holds its parent's shaker
        /// and neither disposes nor updates it.
        /// </summary>
        public void setShakeOffset(OffsetHelper shaker)
        {
            ShakeOffset = shaker;
            if (ChildAnimation != null)
            {
                ChildAnimation.setShakeOffset(shaker);
            }
        }

        /// <summary>
        /// Only the owner advances a shaker, so a shared one moves once per tick; a finished owned
        /// shaker is cleared through the setter, which disposes it. The wobble has no done test and
        /// is advanced on every call.
        /// </summary>
        protected void updateShake(float ticksPerSecond)
        {
            if (ShakeOffset != null)
            {
                // children of parents own their shaker. so simply set to null, don't dispose.
                if (ParentAnimation == null || ShakeOffset != ParentAnimation.ShakeOffset)
                {
                    ShakeOffset.Update(ticksPerSecond);
                    if (ShakeOffset.isDone())
                    {
                        ShakeOffset = null;
                    }
                }
            }
            if (WobbleOffsetZ != null)
            {
                WobbleOffsetZ.Update(ticksPerSecond);
            }
        }

        /// <summary>
        /// Counts down between spawns; the timer starts at 0, so the first call with a VisualFx
        /// spawns at once. With an interval of 0.25 and 0.1 seconds per call, the third later call
        /// spawns the next one. Each spawn copies this animation's height and, when its data asks,
        /// its color.
        /// </summary>
        protected void updateVfx(float elapsedSeconds)
        {
            if (m_data.VisualFx == null)
            {
                return;
            }
            m_timeTillNextVfx -= elapsedSeconds;
            if (m_timeTillNextVfx <= 0)
            {
                Animation vfx = AnimationManager.create(m_data.VisualFx, getLocation(), getAngle());
                vfx.setZLocation(getZLocation());
                if (vfx.Data.TakeSpawnerColor)
                {
                    vfx.setColor(getColor());
                }
                m_timeTillNextVfx = RandomMath.RandomBetween(m_data.VisualFxIntervalMin, m_data.VisualFxIntervalMax);
            }
        }

        /// <summary>
        /// Resets to the plain data color rather than a product with the current tint, and repeats
        /// down the child chain.
        /// </summary>
        public void restoreDefaultColor()
        {
            m_color = new Color(m_data.Red, m_data.Green, m_data.Blue, m_data.Opacity);
            if (ChildAnimation != null)
            {
                ChildAnimation.restoreDefaultColor();
            }
        }

        /// <summary>
        /// All three clocks and the logic frame are stamped together, so changing the pause or menu
        /// flags later still finds a matching start time.
        /// </summary>
        protected void setStartTimes()
        {
            m_menuStartTime = ScreenManager.getElapsedTime();
            m_startTime = World.getElapsedTime();
            m_startTimeWithPause = World.getElapsedTimeWithPause();
            m_logicStartFrame = World.getFrame();
        }

        /// <summary>
        /// Cancellation finishes at once; HoldLastFrame never finishes by time; with no positive
        /// duration the animation never finishes here. Otherwise the same clock priority as
        /// getCurrentTime decides when start plus duration has passed.
        /// </summary>
        public virtual bool isFinished()
        {
            if (m_canceled)
            {
                return true;
            }
            if (m_data.HoldLastFrame)
            {
                return false;
            }
            if (m_duration > 0)
            {
                if (m_isMenuAnimation)
                {
                    return ScreenManager.isTimePast(m_menuStartTime + m_duration);
                }
                if (m_persistThroughPause)
                {
                    return World.isTimePast(m_startTime + m_duration);
                }
                return World.isTimePastWithPause(m_startTimeWithPause + m_duration);
            }
            return false;
        }

        /// <summary>
        /// Stops only the most recent cue, since loop() overwrites m_soundId each time it plays the
        /// sound.
        /// </summary>
        public void onFinish()
        {
            if (m_data.StopSoundOnFinish) {
                AudioManager.StopCue(this.m_soundId);
            }
        }

        /// <summary>
        /// Priority is menu clock, then world clock, then pause-aware clock; getStartTime must keep
        /// the same order so the two values come from one clock.
        /// </summary>
        protected float getCurrentTime()
        {
            if (m_isMenuAnimation)
            {
                return ScreenManager.getElapsedTime();
            }
            if (m_persistThroughPause)
            {
                return World.getElapsedTime();
            }
            return World.getElapsedTimeWithPause();
        }

        protected float getStartTime()
        {
            if (m_isMenuAnimation)
            {
                return m_menuStartTime;
            }
            if (m_persistThroughPause)
            {
                return m_startTime;
            }
            return m_startTimeWithPause;
        }

        protected int getLogicStartFrame()
        {
            return m_logicStartFrame;
        }

        /// <summary>
        /// Plain increment with no bound; range limits are left to the caller.
        /// </summary>
        public void advanceFrame()
        {
            m_frame++;
        }

        /// <summary>
        /// Frame count falls back to EndFrame − StartFrame + 1 when NumFrames is 0. With StartFrame
        /// 2 and EndFrame 9 that is 8 frames, so fraction 0.5 gives frame 2 + 4 = 6. Negative
        /// fractions clamp to StartFrame, and with HoldLastFrame any fraction of 1 or more lands on
        /// EndFrame.
        /// </summary>
        public void advanceToFraction(float fraction)
        {
            int numFrames = m_data.NumFrames > 0 ? m_data.NumFrames : m_data.EndFrame - m_data.StartFrame + 1;
            m_frame = m_data.StartFrame + (int)(fraction * numFrames);
            if (m_frame < m_data.StartFrame)
            {
                m_frame = m_data.StartFrame;
            }
            else if (m_data.HoldLastFrame && fraction >= 1f)
            {
                m_frame = m_data.EndFrame;
            }
        }

        /// <summary>
        /// Starts a transition from the current progress fraction to the target; updateAdvancement
        /// applies it on later ticks.
        /// </summary>
        public void advanceToFractionSmoothly(float fraction, float duration)
        {
            AdvanceToFraction = new TransitionHelper(getFraction(), fraction, duration);
        }

        /// <summary>
        /// Each call jumps the frame to the transition's current value and drops the transition
        /// once it reports done.
        /// </summary>
        protected void updateAdvancement(float ticksPerSecond)
        {
            if (AdvanceToFraction != null)
            {
                float fraction = AdvanceToFraction.getCurrentValue();
                advanceToFraction(fraction);
                if (AdvanceToFraction.isDone())
                {
                    AdvanceToFraction = null;
                }
            }
        }

        /// <summary>
        /// Clamps at StartFrame: frame 5 rewound by 10 with StartFrame 2 ends at 2.
        /// </summary>
        public void rewindFrames(int numFrames)
        {
            m_frame -= numFrames;
            if (m_frame < m_data.StartFrame)
            {
                m_frame = m_data.StartFrame;
            }
        }

        public void stopLooping()
        {
            m_stopLooping = true;
        }

        public void resumeLooping()
        {
            m_stopLooping = false;
        }

        protected bool shouldLoop()
        {
            if (m_stopLooping)
            {
                return false;
            }
            return m_data.Loop;
        }

        /// <summary>
        /// Restarts frames and clocks; with ReRandomizeOnLoop the random duration and scale are
        /// drawn again and each attach offset axis with a positive range is replaced, not added to.
        /// The sound replays without the frame-0 check used in init.
        /// </summary>
        protected void loop()
        {
            m_frame = m_data.StartFrame;
            m_advanceToFrame = m_data.StartFrame;
            setStartTimes();
            if (m_data.ReRandomizeOnLoop)
            {
                if (m_data.RandomDurationMin > 0)
                {
                    m_duration = RandomMath.RandomFloat(m_data.RandomDurationMin, m_data.RandomDurationMax);
                }
                if (m_data.RandomScaleMin > 0)
                {
                    m_randomScale = RandomMath.RandomFloat(m_data.RandomScaleMin, m_data.RandomScaleMax);
                }
                if (m_data.RandomOffsetX > 0)
                {
                    m_attachOffset.X = RandomMath.RandomFloat(-m_data.RandomOffsetX, m_data.RandomOffsetX);
                }
                if (m_data.RandomOffsetY > 0)
                {
                    m_attachOffset.Y = RandomMath.RandomFloat(-m_data.RandomOffsetY, m_data.RandomOffsetY);
                }
            }
            if (!String.IsNullOrEmpty(m_data.Sound) && m_data.Sound != "None")
            {
                this.m_soundId = AudioManager.PlayCue3D(m_data.Sound, m_attachedTo);
            }
        }

        /// <summary>
        /// A finished animation is never drawn, and clutter is hidden while the world is paused.
        /// </summary>
        public bool shouldDraw()
        {
            if (m_done)
            {
                return false;
            }
            if (World.isPaused() && m_clutter)
            {
                return false;
            }
            return true;
        }

        public virtual TextureHandle getFirstFrameTexture()
        {
            return m_texture;
        }

        /// <summary>
        /// Frame-sized box centered on the stored location, ignoring scale and attachment: location
        /// (100, 50) with a 32×16 frame gives (84, 42, 32, 16).
        /// </summary>
        public virtual Rectangle getArea()
        {
            int x = (int)(m_location.X - m_frameWidth / 2.0f);
            int y = (int)(m_location.Y - m_frameHeight / 2.0f);
            return new Rectangle(x, y, m_frameWidth, m_frameHeight);
        }

        public Thing getAttachedToThing()
        {
            return m_attachedTo;
        }

        /// <summary>
        /// Requires an attached thing; the offset is drawn from the width and height of its area.
        /// </summary>
        public void setRandomAttachOffset()
        {
            Rectangle area = m_attachedTo.getArea();
            m_attachOffset.X = RandomMath.RandomInt(area.Width);
            m_attachOffset.Y = RandomMath.RandomInt(area.Height);
        }

        public void setAttachOffset(float x, float y)
        {
            m_attachOffset.X = x;
            m_attachOffset.Y = y;
        }

        public String getName() 
        {
            return m_data.m_name;
        }

        /// <summary>
        /// When attached, the thing's location plus the attach offset replaces the stored location
        /// entirely.
        /// </summary>
        public Vector2 getLocation()
        {
            if (m_attachedTo != null)
            {
                return m_attachedTo.getLocation() + m_attachOffset;
            }
            return m_location;
        }

        /// <summary>
        /// Sets the base tint for the whole chain; getDrawColor still overrides any channel the
        /// data animates.
        /// </summary>
        public virtual void setColor(Color color)
        {
            m_color = color;
            if (ChildAnimation != null)
            {
                ChildAnimation.setColor(color);
            }
        }

        /// <summary>
        /// Disposes the old flasher only when this instance created it, then records whether the
        /// new one is owned.
        /// </summary>
        protected void setFlasherInternal(Flasher flasher, bool ownership)
        {
            if (m_flasher != null && m_ownFlasher)
            {
                m_flasher.Dispose();
            }
            m_flasher = flasher;
            m_ownFlasher = ownership;
        }

        /// <summary>
        /// A null flasher is ignored, so stopFlashing is the way to clear it; a flasher set here is
        /// never owned, so it is not disposed on replacement.
        /// </summary>
        public void setFlasher(Flasher flasher)
        {
            if (flasher != null)
            {
                setFlasherInternal(flasher, false);
                if (ChildAnimation != null)
                {
                    ChildAnimation.setFlasher(flasher);
                }
            }
        }

        /// <summary>
        /// A null refracter is ignored; stopRefracting clears it down the chain.
        /// </summary>
        public void setRefracter(Refracter refracter)
        {
            if (refracter != null)
            {
                this.m_refracter = refracter;
                if (ChildAnimation != null)
                {
                    ChildAnimation.setRefracter(refracter);
                }
            }
        }

        /// <summary>
        /// A null dissolver is ignored, so a dissolver is never cleared through this call.
        /// </summary>
        public void setDissolver(Dissolver dissolver)
        {
            if (dissolver != null)
            {
                this.m_dissolver = dissolver;
                if (ChildAnimation != null)
                {
                    ChildAnimation.setDissolver(dissolver);
                }
            }
        }

        public void stopRefracting()
        {
            this.m_refracter = null;
            if (ChildAnimation != null)
            {
                ChildAnimation.stopRefracting();
            }
        }

        /// <summary>
        /// Derives scale from the data's reference radius: reference 50 and radius 100 give scale
        /// 2. With no reference radius the scale is left as it was and only the radius is stored.
        /// </summary>
        public float setRadius(float radius)
        {
            ScaleRadius = radius;
            if (m_data.ScaleRadius > 0)
            {
                m_scale = radius / m_data.ScaleRadius;
            }
            return m_scale;
        }

        /// <summary>
        /// getScale ignores this value when the data asks to use the attached thing's scale.
        /// </summary>
        public void setScale(float scale)
        {
            this.m_scale = scale;
            if (ChildAnimation != null)
            {
                ChildAnimation.setScale(scale);
            }
        }

        /// <summary>
        /// Mirrored only for angles in the left half, between a quarter and three quarters of a
        /// full turn: an angle of π returns true, 0 returns false. Without ExtraMirrorFrame both
        /// bounds are shifted by a small epsilon, so an angle exactly at a quarter turn stays
        /// unmirrored.
        /// </summary>
        public bool shouldMirror()
        {
            if (!m_mirror)
            {
                return false;
            }
            if (m_data.ExtraMirrorFrame)
            {
                if (m_angle > Math.PI / 2.0 && m_angle < Math.PI / 2.0 * 3.0) {
                    return true;
                }
            }
            else if (m_angle > Math.PI / 2.0 + Functions.EPSILON && m_angle < Math.PI / 2.0 * 3.0 + Functions.EPSILON)
            {
                return true;
            }
            return false;
        }

        public void setPersistsThroughPause()
        {
            m_persistThroughPause = true;
        }

        public void setPlaysThroughPause()
        {
            m_persistThroughPause = false;
        }

        public void setIsMenuAnimation()
        {
            m_isMenuAnimation = true;
        }

        public void markAsClutter()
        {
            m_clutter = true;
        }

        public void useScreenLocation()
        {
            m_useScreenLocation = true;
        }

        public void requireManualAdvancement()
        {
            m_requireManualAdvancement = true;
        }

        /// <summary>
        /// Marks the animation finished and undoes the side effects of attachment and init: owner
        /// input is re-enabled and a world pause started by the data is lifted.
        /// </summary>
        public void cancel()
        {
            m_canceled = true;
            if (m_data.DisableOwnerInput && m_attachedToUnit != null)
            {
                m_attachedToUnit.enableInput();
            }
            if (m_data.PauseWorld)
            {
                World.unpause();
            }
        }

        public bool isCanceled()
        {
            return m_canceled;
        }

        /// <summary>
        /// Clears the finish, cancel and looping flags in every case; the data's play direction is
        /// restored only when the data allows restarts.
        /// </summary>
        public virtual void restart()
        {
            m_stopLooping = false;
            m_done = false;
            m_canceled = false;
            if (!m_data.AllowRestart)
            {
                return;
            }
            PlayBackwards = m_data.PlayBackwards;
        }

        /// <summary>
        /// Restores most per-instance state and the base location without calling defaults(), so
        /// the data and texture are kept, then reruns init() to draw fresh random values and replay
        /// data side effects such as sound and world pause.
        /// </summary>
        public virtual void reset()
        {
            m_attachedTo = m_resetAttachTo;
            m_angle = m_resetAngle;
            m_color = Color.White;
            m_spriteEffects = SpriteEffects.None;
            m_done = false;
            m_numFrames = 1;
            m_currentFrame = 0;
            m_persistThroughPause = true;
            m_isMenuAnimation = false;
            m_attachOffset = Vector2.Zero;
            m_requireManualAdvancement = false;
            m_advanceToFrame = 1;
            m_clutter = false;
            m_frame = 1;
            m_location = m_initLocation;
            init();
        }

        /// <summary>
        /// Stashes the attach target and angle for reset() to apply, then clears them so a later
        /// parameterless reset reattaches to nothing at angle 0.
        /// </summary>
        public void reset(Thing attachTo, double angle)
        {
            m_resetAttachTo = attachTo;
            m_resetAngle = angle;
            reset();
            m_resetAttachTo = null;
            m_resetAngle = 0;
        }

        /// <summary>
        /// Zeroes only the world clock stamps and logic frame; the menu clock stamp is left as it
        /// is.
        /// </summary>
        public virtual void onWorldStart()
        {
            m_startTime = 0;
            m_startTimeWithPause = 0;
            m_logicStartFrame = 0;
        }

        /// <summary>
        /// Progress source in priority order: custom delegate, elapsed time over duration, elapsed
        /// logic frames over DurationFrames, then current frame over NumFrames. Two seconds of
        /// duration with 0.5 elapsed gives 0.25, as does 30 of 120 logic frames. With none
        /// available it returns 0.
        /// </summary>
        protected virtual float updateFraction()
        {
            if (ChargeFractionDelegate != null)
            {
                return ChargeFractionDelegate();
            }
            float fraction = 0f;
            if (m_duration > 0)
            {
                fraction = (getCurrentTime() - getStartTime()) / m_duration;
            }
            else if (m_data.DurationFrames > 0)
            {
                fraction = (World.getFrame() - getLogicStartFrame()) / (float)m_data.DurationFrames;
            }
            else if (m_data.NumFrames > 0)
            {
                fraction = m_frame / (float)m_data.NumFrames;
            }
            return fraction;
        }

        /// <summary>
        /// A negative cached value marks it for recomputation; the recomputed value is clamped to
        /// 0–1, so 1.3 is stored as 1.
        /// </summary>
        protected float getFraction()
        {
            if (m_fraction < 0)
            {
                m_fraction = Functions.clamp(updateFraction(), 0, 1);
            }
            return m_fraction;
        }

        /// <summary>
        /// Eases the vertical offset from start to end; in ping-pong mode it goes there and back,
        /// so fraction 0.25 eases halfway out and 0.75 halfway back.
        /// </summary>
        protected float getYShift()
        {
            float yShift = 0;
            if (m_data.StartOffsetY != m_data.EndOffsetY)
            {
                float fraction = getFraction();
                if (m_data.PingPongShiftOverDuration)
                {
                    if (fraction < 0.5f)
                    {
                        yShift = MathHelper.SmoothStep(m_data.StartOffsetY, m_data.EndOffsetY, fraction * 2f);
                    }
                    else
                    {
                        yShift = MathHelper.SmoothStep(m_data.EndOffsetY, m_data.StartOffsetY, (fraction - 0.5f) * 2f);
                    }
                }
                else
                {
                    yShift = MathHelper.SmoothStep(m_data.StartOffsetY, m_data.EndOffsetY, fraction);
                }
            }
            return yShift;
        }

        /// <summary>
        /// Converts to screen space, adds shake, then adds the data offset plus animated Y shift
        /// scaled by the camera distance ratio and by the attached thing's scale (or this scale in
        /// the editor), and finally lifts the point by the height shift times the camera zoom. The
        /// wobble only changes the height used in that last step.
        /// </summary>
        public Vector2 getDrawLocation(Vector2 location, float zLocation, float distanceFromCamera)
        {
            Vector2 drawLocation = Functions.convertWorldToScreenLocation(ref location);
            if (ShakeOffset != null)
            {
                drawLocation += ShakeOffset.Offset;
            }
            Vector2 offset = this.Offset;
            offset.Y += getYShift();
            offset = Vector2.Multiply(offset, Camera.DEFAULT_CAMERA_Z / distanceFromCamera);
            if (m_attachedTo != null)
            {
                offset = Vector2.Multiply(offset, m_attachedTo.Scale);
            }
            else if (World.IN_EDITOR)
            {
                offset = Vector2.Multiply(offset, m_scale);
            }
            drawLocation = Vector2.Add(drawLocation, offset);
            float wobbleZ = zLocation;
            if (WobbleOffsetZ != null)
            {
                wobbleZ += WobbleOffsetZ.Offset.Y;
            }
            drawLocation.Y -= Functions.calcZShift(wobbleZ) * Camera.Zoom;
            return drawLocation;
        }

        /// <summary>
        /// Height precedence: a ParentOffsetZ with a parent uses the parent's height plus that
        /// offset and ignores this animation's own offsets; otherwise the attached thing's height,
        /// else the stored height, each plus the base and animated offsets.
        /// </summary>
        public float getZLocation()
        {
            var offsetZ = OffsetZ;
            if (m_data.StartOffsetZ != m_data.EndOffsetZ)
            {
                offsetZ += MathHelper.SmoothStep(m_data.StartOffsetZ, m_data.EndOffsetZ, getFraction());
            }
            if (m_data.ParentOffsetZ != 0 && ParentAnimation != null)
            {
                return ParentAnimation.getZLocation() + m_data.ParentOffsetZ;
            }
            if (m_attachedTo != null)
            {
                return m_attachedTo.getZLocation() + offsetZ;
            }
            return m_zLocation + offsetZ;
        }

        /// <summary>
        /// Without data the draw angle is the negated sum of angle and spin. With data it starts
        /// from DefaultAngle, subtracts that sum only when Rotate is set, and adds the animated
        /// angle, eased in ping-pong mode and linear otherwise.
        /// </summary>
        public float getDrawAngle()
        {
            if (m_data == null)
            {
                return -((float)m_angle+ m_rotation);
            }
            float drawAngle = m_data.DefaultAngle;
            if (m_data.Rotate)
            {
                drawAngle -= ((float)m_angle+ m_rotation);
            }
            if (m_data.StartAngle != m_data.EndAngle)
            {
                float fraction = getFraction();
                float angle = 0;
                if (m_data.PingPongAngle)
                {
                    if (fraction < 0.5f)
                    {
                        angle = MathHelper.SmoothStep(m_data.StartAngle, m_data.EndAngle, fraction * 2f);
                    }
                    else
                    {
                        angle = MathHelper.SmoothStep(m_data.EndAngle, m_data.StartAngle, (fraction - 0.5f) * 2f);
                    }
                }
                else
                {
                    angle = MathHelper.Lerp(m_data.StartAngle, m_data.EndAngle, fraction);
                }
                drawAngle += angle;
            }
            return drawAngle;
        }

        public void setAngle(double angle)
        {
            this.m_angle = angle;
            if (ChildAnimation != null)
            {
                ChildAnimation.setAngle(angle);
            }
        }

        public double getAngle()
        {
            return m_angle;
        }

        /// <summary>
        /// Snaps the isometric angle to the nearest of NumAngles directions: with 8 angles the step
        /// is π/4, so 0.5 gives (0.5 + π/8) / (π/4) ≈ 1.14, index 1, and returns π/4. The index is
        /// clamped to NumAngles − 1.
        /// </summary>
        public double getFrameAngle()
        {
            double angleIncrement = Math.PI * 2f / m_data.NumAngles;
            double halfAngle = angleIncrement / 2f;
            return Functions.clamp((int)((Functions.getIsometricAngle(m_angle) + halfAngle) / angleIncrement), 0, m_data.NumAngles - 1) * angleIncrement;
        }

        /// <summary>
        /// Shifts the base height offset down the chain, whereas setOffsetZ changes only this
        /// animation.
        /// </summary>
        public void changeDataOffsetZ(float amount)
        {
            OffsetZ += amount;
            if (ChildAnimation != null)
            {
                ChildAnimation.changeDataOffsetZ(amount);
            }
        }

        public void setOffsetZ(float value)
        {
            OffsetZ = value;
        }

        public void setSpriteEffects(SpriteEffects effects)
        {
            m_spriteEffects = effects;
            if (ChildAnimation != null)
            {
                ChildAnimation.setSpriteEffects(effects);
            }
        }

        public void setDuration(float duration)
        {
            this.m_duration = duration;
            if (ChildAnimation != null)
            {
                ChildAnimation.setDuration(duration);
            }
        }

        public virtual TextureHandle getTexture()
        {
            return m_texture;
        }

        /// <summary>
        /// Straight-line distance from the camera: height 10, z 4 and projection 8 give √(36 + 64)
        /// = 10.
        /// </summary>
        public float getDistanceFromCamera(float zLocation)
        {
            return (float)Math.Sqrt(Functions.sqr(Camera.Height - zLocation) + Functions.sqr(Camera.Projection));
        }

        /// <summary>
        /// Scale shrinks with camera distance relative to the default camera height, then is
        /// multiplied by the random scale and, with data, by the default scale and the animated
        /// scale, eased in ping-pong mode and linear otherwise.
        /// </summary>
        public virtual float getDrawScale(float distanceFromCamera)
        {
            float drawScale = (getScale() * Camera.DEFAULT_CAMERA_Z) / distanceFromCamera;
            drawScale *= m_randomScale;
            if (m_data != null)
            {
                drawScale *= m_data.DefaultScale;
                if (m_data.StartScale != m_data.EndScale)
                {
                    float fraction = getFraction();
                    float scale = 1;
                    if (m_data.PingPongScale)
                    {
                        if (fraction < 0.5f)
                        {
                            scale = MathHelper.SmoothStep(m_data.StartScale, m_data.EndScale, fraction * 2f);
                        }
                        else
                        {
                            scale = MathHelper.SmoothStep(m_data.EndScale, m_data.StartScale, (fraction - 0.5f) * 2f);
                        }
                    }
                    else
                    {
                        scale = MathHelper.Lerp(m_data.StartScale, m_data.EndScale, fraction);
                    }
                    drawScale *= scale;
                }
            }
            return drawScale;
        }

        /// <summary>
        /// Starts from the base tint and overrides only the channels whose data start and end
        /// differ.
        /// </summary>
        protected Color getDrawColor()
        {
            Color drawColor = this.m_color;
            if (m_data.StartOpacity != m_data.EndOpacity)
            {
                drawColor = Functions.setOpacity(drawColor, getColorValue(m_data.StartOpacity, m_data.EndOpacity));
            }
            if (m_data.StartRed != m_data.EndRed)
            {
                drawColor = Functions.setRed(drawColor, getColorValue(m_data.StartRed, m_data.EndRed));
            }
            if (m_data.StartGreen != m_data.EndGreen)
            {
                drawColor = Functions.setGreen(drawColor, getColorValue(m_data.StartGreen, m_data.EndGreen));
            }
            if (m_data.StartBlue != m_data.EndBlue)
            {
                drawColor = Functions.setBlue(drawColor, getColorValue(m_data.StartBlue, m_data.EndBlue));
            }
            return drawColor;
        }

        /// <summary>
        /// Ping-pong eases over the first StartColorFraction and back over the last
        /// EndColorFraction, holding end between: with both 0.25, fraction 0.1 eases at 0.4 and 0.9
        /// eases back at 0.6. HoldStart keeps start then eases; with hold 0.3, fraction 0.65 eases
        /// at 0.5. HoldEnd eases over fraction ÷ (1 − hold), so hold 0.6 at fraction 0.2 eases at
        /// 0.5.
        /// </summary>
        private float getColorValue(float start, float end)
        {
            float fraction = getFraction();
            float oneMinusFraction = 1 - fraction;
            float value = 1;
            if (m_data.PingPongColor)
            {
                if (fraction < m_data.StartColorFraction)
                {
                    value = MathHelper.SmoothStep(start, end, fraction / m_data.StartColorFraction);
                }
                else if (oneMinusFraction < m_data.EndColorFraction)
                {
                    value = MathHelper.SmoothStep(end, start, 1 - oneMinusFraction / m_data.EndColorFraction);
                }
                else
                {
                    value = end;
                }
            }
            else if (m_data.HoldStartColorFraction > 0)
            {
                if (fraction < m_data.HoldStartColorFraction)
                {
                    value = start;
                }
                else
                {
                    value = MathHelper.SmoothStep(start, end, 1 - oneMinusFraction / (1 - m_data.HoldStartColorFraction));
                }
            }
            else if (m_data.HoldEndColorFraction > 0)
            {
                if (fraction > m_data.HoldEndColorFraction)
                {
                    value = end; 
                }
                else
                {
                    value = MathHelper.SmoothStep(start, end, fraction / (1 - m_data.HoldEndColorFraction));
                }
            }
            else
            {
                value = MathHelper.SmoothStep(start, end, fraction);
            }
            return value;
        }

        public float getScale()
        {
            if (m_attachedTo != null && m_data.UseAttachedScale)
            {
                return m_attachedTo.getScale();
            }
            return m_scale;
        }

        /// <summary>
        /// Creates an owned flasher for this animation only, unlike setFlasher; the modulation rate
        /// is cycles per second divided by 30, so 3 becomes 0.1.
        /// </summary>
        public void flash(Color color, float cyclesPerSecond)
        {
            Flasher flasher = FlasherFactory.create(color);
            flasher.setModulationRate(cyclesPerSecond / 30f);
            setFlasherInternal(flasher, true);
        }

        /// <summary>
        /// Disposes the flasher only where it is owned, so a shared flasher handed down by
        /// setFlasher is simply released by each child.
        /// </summary>
        public void stopFlashing()
        {
            setFlasherInternal(null, false);
            if (ChildAnimation != null)
            {
                ChildAnimation.stopFlashing();
            }
        }

        /// <summary>
        /// Each call replaces any existing dissolver with a new one for this animation only.
        /// </summary>
        public void dissolve(float duration)
        {
            this.m_dissolver = new Dissolver(duration);
        }

        public void solidify(float duration)
        {
            this.m_dissolver = new Dissolver(duration, true);
        }

        /// <summary>
        /// Records the unit and its start location, then applies the owner flags; with
        /// CancelOnOwnerMove a world event calls cancel once hasOwnerMoved reports true.
        /// </summary>
        public void attachToUnit(Unit unit)
        {
            m_attachedToUnit = unit;
            m_attachedToStartLocation = m_attachedToUnit.getLocation();

            if (m_data.SetOwnerAngle && m_attachedToUnit != null)
            {
                m_attachedToUnit.setGoalAngle(m_data.SetOwnerAngleValue);
            }
            if (m_data.DisableOwnerInput)
            {
                m_attachedToUnit.disableInput();
            }
            if (m_data.CancelOnOwnerMove)
            {
                World.addTriggeredGameEvent(hasOwnerMoved, cancel);
            }
        }

        /// <summary>
        /// Moves the recorded start location with the ground so hasOwnerMoved keeps comparing like
        /// with like.
        /// </summary>
        public void groundShift(Vector2 shift)
        {
            m_attachedToStartLocation += shift;
        }

        /// <summary>
        /// Compares the recorded start with the unit's location plus its ground shift; any
        /// difference counts as movement.
        /// </summary>
        private bool hasOwnerMoved()
        {
            if (m_attachedToUnit != null && m_attachedToStartLocation != (m_attachedToUnit.getLocation() + m_attachedToUnit.GroundShift))
            {
                return true;
            }
            return false;
        }

        public virtual void onWeaponChargeComplete() { }

        /// <summary>
        /// Falls back to frame counts at 60 per second: 90 DurationFrames gives 1.5 seconds.
        /// </summary>
        public float getDuration()
        {
            if (m_duration > 0)
            {
                return m_duration;
            }
            if (m_data.DurationFrames > 0)
            {
                return m_data.DurationFrames / 60f;
            }
            return m_data.NumFrames / 60f;
        }

        public void reverse()
        {
            this.PlayBackwards = !this.PlayBackwards;
        }

        protected String getFilePath()
        {
            return m_data.FilePath;
        }

        public virtual void LoadContent() { }

        /// <summary>
        /// Replaces the stored location down the chain; it has no effect on where an attached
        /// animation is drawn.
        /// </summary>
        public void setLocation(Vector2 location)
        {
            this.m_location = location;
            if (ChildAnimation != null)
            {
                ChildAnimation.setLocation(location);
            }
        }

        public void move(Vector2 amount)
        {
            m_location += amount;
            if (ChildAnimation != null)
            {
                ChildAnimation.move(amount);
            }
        }

        /// <summary>
        /// Returns null when neither height is positive; otherwise eases the height between start
        /// and end heights (there and back in ping-pong mode) and keeps the X, Y and width built by
        /// init(), which sets the rectangle whenever either height is positive.
        /// </summary>
        protected Rectangle? getSourceRectangle()
        {
            if (m_data.SourceRectangleHeight <= 0 && m_data.SourceRectangleHeightEnd <= 0)
            {
                return null;
            }
            int height = 0;
            float fraction = getFraction();
            if (m_data.PingPongShiftOverDuration)
            {
                if (fraction < 0.5f)
                {
                    height = (int)MathHelper.SmoothStep(m_data.SourceRectangleHeight, m_data.SourceRectangleHeightEnd, fraction * 2f);
                }
                else
                {
                    height = (int)MathHelper.SmoothStep(m_data.SourceRectangleHeightEnd, m_data.SourceRectangleHeight, (fraction - 0.5f) * 2f);
                }
            }
            else
            {
                height = (int)MathHelper.SmoothStep(m_data.SourceRectangleHeight, m_data.SourceRectangleHeightEnd, fraction);
            }
            return new Rectangle(m_sourceRectangle.Value.X, m_sourceRectangle.Value.Y, m_sourceRectangle.Value.Width, height);
        }

        /// <summary>
        /// Sets only this animation's height, whereas shiftZLocation moves the whole chain.
        /// </summary>
        public void setZLocation(float zLocation)
        {
            m_zLocation = zLocation;
        }

        public void shiftZLocation(float amount)
        {
            m_zLocation += amount;
            if (ChildAnimation != null)
            {
                ChildAnimation.shiftZLocation(amount);
            }
        }

        /// <summary>
        /// Runs the same distance, location and scale steps as drawing, then places the full
        /// texture so its scaled origin sits at the draw location.
        /// </summary>
        public Rectangle getDrawArea()
        {
            float zLocation = getZLocation();
            float distanceFromCamera = getDistanceFromCamera(zLocation);
            Vector2 location = getLocation();
            Vector2 drawLocation = getDrawLocation(location, zLocation, distanceFromCamera);
            float scale = getDrawScale(distanceFromCamera);
            Point drawSize = new Point((int)(this.m_texture.Width * scale), (int)(this.m_texture.Height * scale));

            return new Rectangle()
            {
                X = (int)(drawLocation.X - this.m_origin.X * scale),
                Y = (int)(drawLocation.Y - this.m_origin.Y * scale),
                Width = drawSize.X,
                Height = drawSize.Y,
            };
        }

        /// <summary>
        /// Visible when this animation or any animation further down its child chain intersects the
        /// camera's draw area.
        /// </summary>
        public bool isOnCamera()
        {
            if (Camera.intersectsDrawArea(getDrawArea()))
            {
                return true;
            }
            if (ChildAnimation != null)
            {
                return ChildAnimation.isOnCamera();
            }
            return false;
        }
        
        /// <summary>
        /// Interpolates linearly over progress only when start and end differ; otherwise no
        /// desaturation.
        /// </summary>
        protected float getDesaturation()
        {
            if (m_data.DesaturationStart != m_data.DesaturationEnd)
            {
                return MathHelper.Lerp(m_data.DesaturationStart, m_data.DesaturationEnd, getFraction());
            }
            return 0;
        }

        /// <summary>
        /// The IsDisposed guard makes repeated calls harmless.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            Dispose(true);
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the flasher if owned, the shaker unless shared with the parent, and the wobble
        /// helper.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            setFlasherInternal(null, false);
            setShakeOffsetInternal(null);
            setWobbleZInternal(null);
        }

        public Color getColor()
        {
            return m_color;
        }

        /// <summary>
        /// Default does nothing; subclasses may override it.
        /// </summary>
        public virtual void ghostInArc(double startAngle, double endAngle, float duration)
        {
        }
    }
}
