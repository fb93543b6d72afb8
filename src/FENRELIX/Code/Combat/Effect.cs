/*
 * Runs the shared lifecycle of a timed combat effect on one unit. init resets state through the
 * virtual defaults and copies the given EffectData. affectUnit then records the start and finish
 * times and starts the flashes, a thought bubble, an overhead animation and a 3D sound. update is
 * polled each frame and returns true once the finish time has passed, after end has run clear at
 * most once. Dispose detaches the unit and hands off to the derived Dispose(bool).
 */
using FENRELIX.Code.Things;
using FENRELIX.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Diagnostics;

namespace FENRELIX.Code.Combat
{
    public abstract class Effect : IEffect, IDisposable
    {
        ///----------------------------------------------------------------------------
        ///Checks if an effect is disposed or not
        ///----------------------------------------------------------------------------
        public bool IsDisposed { get; private set; }

        ///----------------------------------------------------------------------------
        ///Returns the unit that this effect is applied to.
        ///----------------------------------------------------------------------------
        public Things.Unit Unit { get { return m_unit; } }

        /// <summary>
        /// One instance per effect, created in the constructor and filled by Copy in each init
        /// rather than replaced, so a reused object keeps the same EffectData instance.
        /// </summary>
        protected EffectData m_data;

        /// <summary>
        /// Counts reapplications that stacked beyond the first application and is reset to 0 by
        /// defaults, so derived effects undo their change m_numStacks + 1 times when they clear.
        /// </summary>
        protected int m_numStacks;

        protected int m_amount;

        ///----------------------------------------------------------------------------
        ///Time at which the effect finishes.
        ///----------------------------------------------------------------------------
        protected float m_durationFinishTime;

        ///----------------------------------------------------------------------------
        ///Time the effect was initially created.
        ///----------------------------------------------------------------------------
        protected float m_startTime;

        ///----------------------------------------------------------------------------
        ///Unit the effect is effecting.
        ///----------------------------------------------------------------------------
        private Things.Unit m_unit;

        ///----------------------------------------------------------------------------
        /// Original value of the attribute this effect is modifying
        ///----------------------------------------------------------------------------
        protected float m_originalValue;

        ///----------------------------------------------------------------------------
        ///Indicates the effect is finished.
        ///----------------------------------------------------------------------------
        protected bool m_cleared;

        ///----------------------------------------------------------------------------
        ///Overhead animation/graphic that appears above the unit's name bar if the
        ///unit has one
        ///----------------------------------------------------------------------------
        private Animation m_overheadFx;

        protected abstract void Dispose(bool disposing);

        protected Effect()
        {
            // defaults is a virtual call here, made before any derived constructor body runs, so
            // an override must not depend on fields a derived constructor sets or on m_data, which
            // is created after it. Forcing IsDisposed to true makes a new object read as disposed
            // until init calls defaults, which sets it back to false.
            defaults();
            this.IsDisposed = true;
            m_data = new EffectData();
        }

        ///----------------------------------------------------------------------------
        ///Init default values.
        ///----------------------------------------------------------------------------
        protected virtual void defaults()
        {
            m_numStacks = 0;
            m_amount = 0;
            m_durationFinishTime = 0;
            m_startTime = 0f;
            setUnit(null);
            m_originalValue = 0.0f;
            m_cleared = false;
            IsDisposed = false;
            m_overheadFx = null;
        }

        ///----------------------------------------------------------------------------
        ///Initialize
        ///----------------------------------------------------------------------------
        public virtual void init(EffectData data, Weapon source)
        {
            // Resetting first gives a recycled effect zero stacks, no unit and m_cleared false, so
            // end will run clear again for this use.
            defaults();
            this.m_data.Copy(data);
            this.m_amount = data.Amount;
        }
        
        ///----------------------------------------------------------------------------
        ///Applies the effect to a unit.
        ///----------------------------------------------------------------------------
        public virtual void affectUnit(Things.Unit unit)
        {
            setUnit(unit);
            m_startTime = World.getElapsedTime();
            // Finish time is absolute world time: an effect applied at 12 with Duration 4 gets
            // start 12 and finish 16.
            m_durationFinishTime = World.getElapsedTime() + m_data.Duration;
            // A non-white tint flashes for the whole duration, and a separate white flash runs
            // when FlashDuration is positive; both can be queued together.
            if (m_data.m_tint != Color.White)
            {
                unit.flashForDuration(m_data.m_tint, m_data.FlashSpeed, m_data.Duration);
            }
            if (m_data.FlashDuration > 0)
            {
                unit.flashForDuration(Color.White, m_data.FlashSpeed, m_data.FlashDuration);
            }
            if (m_data.ThoughtBubbleIcon != null)
            {
                var statusFx = unit.ThoughtBubble.queue(m_data.ThoughtBubbleIcon, GameDataManager.getDisplayName(m_data.ThoughtBubbleText),
                    m_data.ThoughtBubbleScale);
                if (statusFx != null)
                {
                    statusFx.TextColor = new Color(34, 145, 31); //dark green
                    statusFx.TextOutlineColor = Color.White;
                }
            }
            m_overheadFx = AnimationManager.create(m_data.OverheadFx, Unit, 0);
            // The overhead graphic is shifted only when it was created and the unit sets a nonzero
            // OverheadOffset. The unit's own OffsetZ is subtracted, so OverheadOffset 40 with
            // OffsetZ 10 gives a shift of 30.
            if (m_overheadFx != null && Unit.getData().m_thingData.OverheadOffset != 0f)
            {
                //noRequiredHeight is to compensate for Unit anims that lie low on the ground
                float noRequiredHeight = Unit.getData().m_thingData.OverheadOffset;
                noRequiredHeight -= unit.getData().m_thingData.OffsetZ;

                m_overheadFx.changeDataOffsetZ(noRequiredHeight);
            }

            AudioManager.PlayCue3D(m_data.Sound, unit);
        }
        
        [Conditional("DEBUG")]
        public void validateStatus()
        {
        }

        public virtual bool update(float elapsedSeconds)
        {
            // Once the finish time has passed this returns true on every call, but end runs clear
            // only the first time.
            if (World.isTimePast(m_durationFinishTime))
            {
                end();
                return true;
            }
            return false;
        }

        ///----------------------------------------------------------------------------
        ///Reapplies the effect (causes duration to be extended).
        ///----------------------------------------------------------------------------
        public virtual void reapply()
        {
            // The finish time is reset from now rather than extended: Duration 5 reapplied at
            // world time 3 ends at 8.
            m_durationFinishTime = World.getElapsedTime() + m_data.Duration;
        }

        ///----------------------------------------------------------------------------
        ///Get what fraction the effect has completed
        ///----------------------------------------------------------------------------
        protected float getFraction()
        {
            // Duration 10, finish at 25 and now 20 give 1 - 5/10 = 0.5; the clamp keeps the result
            // in 0 to 1.
            return MathHelper.Clamp(1 - ((m_durationFinishTime - World.getElapsedTime()) / m_data.Duration), 0, 1);
        }

        public void end()
        {
            if (!m_cleared)
            {
                clear();
            }
        }

        /// <summary>
        /// Derived overrides undo their change and then call this. Unit must still be set, so clear
        /// has to run before Dispose detaches it.
        /// </summary>
        protected virtual void clear()
        {
            m_cleared = true;
            if (m_data.CancelAnimationOnClear != null)
            {
                Unit.cancelAnimation(m_data.CancelAnimationOnClear);
            }
            if (Unit.isAlive())
            {
                if (m_data.IdleOnClear)
                {
                    Unit.setIdleAnimation();
                }
                else
                {
                    Unit.setAnimation(m_data.ClearGraphic);
                }
                AnimationManager.create(m_data.ClearFx, Unit.getLocation(), Unit.getAngle());
            }
            if (m_overheadFx != null)
            {
                m_overheadFx.cancel();
            }
        }

        ///----------------------------------------------------------------------------
        ///Does this effect have a graphic?
        ///----------------------------------------------------------------------------
        public bool hasAnimation()
        {
            if (m_data.m_graphicName == null)
                return false;
            else
                return true;
        }

        public float getModifier()
        {
            return m_data.Modifier;
        }

        public void setAmount(int amount)
        {
            m_amount = amount;
        }

        public string getName()
        {
            return m_data.m_name;
        }

        public EffectData.EffectType getType()
        {
            return m_data.m_type;
        }

        public float getDuration()
        {
            return m_data.Duration;
        }

        public float getRemainingDuration()
        {
            return m_durationFinishTime - World.getElapsedTime();
        }

        public EffectData getData()
        {
            return m_data;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (m_data.m_graphicName != null)
            {
                TextureHandle texture = AssetManager.getTexture(m_data.m_graphicName);
                // Using the texture midpoint as origin centres the drawing on the unit's screen
                // position, at scale 1 with no rotation.
                Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
                Vector2 unitLocation = Unit.getLocation();
                unitLocation = Functions.convertWorldToScreenLocation(ref unitLocation);
                spriteBatch.Draw(texture, unitLocation, null, Color.White, 0.0f, origin, 1.0f, SpriteEffects.None, 0.0f);
            }
        }

        private void setUnit(Things.Unit unit)
        {
            m_unit = unit;
        }

        public void Dispose()
        {
            // A second Dispose does nothing. After a dispose, only init, through defaults, marks
            // the object live again.
            if (IsDisposed)
                return;

            // The unit is detached before the derived Dispose(bool) runs; in the pooled subclasses
            // that call releases this object back to its pool.
            setUnit(null);

            Dispose(true);
            this.IsDisposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
