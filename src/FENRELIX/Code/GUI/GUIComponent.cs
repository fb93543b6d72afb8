/*
 * Holds the state every widget shares and advances it in Update from the frame's elapsed seconds:
 * queued and running fades, the ScaleModifier tween, rotation, and expiry of the timed flasher.
 * Location, the two justifications, Scale and the custom size combine in getArea, which contains
 * and isUnderCursor test against screen or world cursors. A click on a useable component raises
 * its ComponentCommand's Activated flag, then runs OnActivated and postActivated. A command's
 * value and callback can only be attached after setCommand has created it. The global usings make
 * the two justification enums nameable without qualification elsewhere.
 */
global using Justification = FENRELIX.Code.GUI.GUIComponent.Justification;
global using VerticalJustification = FENRELIX.Code.GUI.GUIComponent.VerticalJustification;

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI.Input;

namespace FENRELIX.Code.GUI
{
    // Base of every widget. Locations are screen pixels once scaled; setScaledLocation turns a location on
    // the native 1920x1080 grid into one for the current resolution, flushed to the top, centre or bottom.
    public class GUIComponent
    {
        public enum Justification
        {
            LEFT,
            CENTER,
            RIGHT
        }

        public enum VerticalJustification
        {
            TOP,
            CENTER,
            BOTTOM
        }

        /// <summary>
        /// Decides where the spare height goes when the scaled native grid is shorter or taller
        /// than the screen; see getScaledLocation.
        /// </summary>
        public enum Flush
        {
            TOP,
            CENTER,
            BOTTOM
        }

        /// <summary>
        /// Anchor point in pixels; getArea hangs the area off it according to the horizontal and
        /// vertical justifications.
        /// </summary>
        protected Vector2 m_location;
        protected Justification m_justification = Justification.LEFT;
        protected VerticalJustification m_verticalJustification = VerticalJustification.TOP;
        protected bool m_isVisible = true;
        protected bool m_useable = true;
        protected bool m_hasFocus;
        protected bool m_inGame;
        protected GUIFlasher m_flasher;
        protected GUIFlasher m_simpleFlasher;
        protected ComponentCommand m_command;

        // product of the modifyScale factors applied since the last setScale
        private float m_resolutionScale = 1f;
        // the resolution scale and flush offset setScaledLocation last applied to m_location
        private float m_locationScale = 1f;
        private float m_locationOffsetY;
        /// <summary>
        /// Change in ScaleModifier per second toward m_scaleGoal; it is zero when no scale tween is
        /// running.
        /// </summary>
        private float m_scaleSpeed;
        private float m_scaleGoal = 1f;

        public Action OnActivated { get; set; }
        public Action OnSelected { get; set; }

        /// <summary>
        /// Kept within 0..1 by updateFade's clamp; it starts at 1, fully opaque.
        /// </summary>
        public float FadeOpacity { get; set; }
        // opacity change per second, positive while fading in
        public float FadeSpeed { get; set; }
        /// <summary>
        /// Seconds left before a queued fade-in starts over FadeInDuration; updateFade counts it
        /// down, and it is inactive at zero or below.
        /// </summary>
        public float FadeInDelay { get; set; }
        public float FadeInDuration { get; set; }
        public float FadeOutDelay { get; set; }
        public float FadeOutDuration { get; set; }

        /// <summary>
        /// Size factor used by getArea; setScale sets it and modifyScale multiplies it, and
        /// m_resolutionScale tracks the products so resetResolutionScale can undo them.
        /// </summary>
        public float Scale { get; protected set; }
        /// <summary>
        /// Kept separate from Scale and not read by getArea; the scale-in and scale-out methods
        /// tween it.
        /// </summary>
        public float ScaleModifier { get; set; }
        public float Angle { get; set; }
        // radians per second
        public float RotationSpeed { get; set; }
        public int CustomWidth { get; set; }
        public int CustomHeight { get; set; }
        public bool UseWorldLocation { get; set; }
        public bool DoNotClearOnMenuExit { get; set; }
        public string SelectionSound { get; set; }

        public bool Pulse { get; set; }
        public float PulseMin { get; set; }
        public float PulseMax { get; set; }
        // cycles per frame
        public float PulseSpeed { get; set; }

        public float WobbleDistance { get; set; }
        // cycles per frame
        public float WobbleSpeed { get; set; }
        // frames
        public int WobbleShift { get; set; }
        public bool WobbleHorizontal { get; set; }

        /// <summary>
        /// FadeSpeed and the scale speed start at 0, so nothing animates until a fade or scale
        /// method is called; the pulse bounds both start at 1.
        /// </summary>
        public GUIComponent(Vector2 location)
        {
            m_location = location;
            FadeOpacity = 1f;
            Scale = 1f;
            ScaleModifier = 1f;
            PulseMin = 1f;
            PulseMax = 1f;
        }

        #region Update and Draw
        /// <summary>
        /// Passes the frame's elapsed game time, in seconds, to the float overload.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            Update((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        /// <summary>
        /// ticksPerSecond holds the frame's elapsed seconds. A scale tween that passes its goal is
        /// snapped to it: going from 0.5 toward 1 at 2 per second, frames of 0.2 s give 0.9, then
        /// 1.3, which is clamped to 1 and stops the tween.
        /// </summary>
        public virtual void Update(float ticksPerSecond)
        {
            updateFade(ticksPerSecond);
            if (m_scaleSpeed != 0f)
            {
                ScaleModifier += m_scaleSpeed * ticksPerSecond;
                if ((m_scaleSpeed > 0f && ScaleModifier >= m_scaleGoal) || (m_scaleSpeed < 0f && ScaleModifier <= m_scaleGoal))
                {
                    ScaleModifier = m_scaleGoal;
                    m_scaleSpeed = 0f;
                }
            }
            // Angle grows without wrapping; a RotationSpeed of 3.14 over 2 seconds adds about
            // 6.28.
            Angle += RotationSpeed * ticksPerSecond;
            // Only the timed flasher is dropped on expiry; m_simpleFlasher is not touched here.
            if (m_flasher != null && m_flasher.hasExpired())
            {
                m_flasher = null;
            }
        }

        /// <summary>
        /// Delays are counted down before the fade step, so a delay that ends this frame starts its
        /// fade in the same update. A fade moves on from the current opacity: FadeSpeed 2 at
        /// opacity 0.4 over 0.1 s gives 0.6, and reaching 0 or 1 ends it.
        /// </summary>
        private void updateFade(float ticksPerSecond)
        {
            if (FadeInDelay > 0f)
            {
                FadeInDelay -= ticksPerSecond;
                if (FadeInDelay <= 0f)
                {
                    // fadeInOverDuration clears FadeOutDelay, so a fade-out queued alongside the
                    // delayed fade-in is saved, put back and then counted down below.
                    float pendingFadeOutDelay = FadeOutDelay;
                    fadeInOverDuration(FadeInDuration);
                    FadeOutDelay = pendingFadeOutDelay;
                }
            }
            if (FadeOutDelay > 0f)
            {
                FadeOutDelay -= ticksPerSecond;
                if (FadeOutDelay <= 0f)
                {
                    fadeOutOverDuration(FadeOutDuration);
                }
            }
            if (FadeSpeed != 0f)
            {
                FadeOpacity = MathHelper.Clamp(FadeOpacity + FadeSpeed * ticksPerSecond, 0f, 1f);
                // The exact comparison holds because the clamp yields exactly 0 or 1 at either
                // end.
                if (FadeOpacity == 0f || FadeOpacity == 1f)
                {
                    FadeSpeed = 0f;
                }
            }
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Drops both flashers; subclasses can override this to clear their own state too.
        /// </summary>
        public virtual void clear()
        {
            m_flasher = null;
            m_simpleFlasher = null;
        }
        #endregion

        #region Location
        public Vector2 getLocation()
        {
            return m_location;
        }

        public virtual void setLocation(Vector2 location)
        {
            m_location = location;
        }

        public void setLocation(float x, float y)
        {
            setLocation(new Vector2(x, y));
        }

        public void shiftLocation(Vector2 offset)
        {
            setLocation(m_location + offset);
        }

        public void useWorldLocation()
        {
            UseWorldLocation = true;
        }

        public static Vector2 getScaledLocation(float x, float y, Flush flush)
        {
            return getScaledLocation(x, y, flush, GUIConstants.getResolutionScale());
        }

        /// <summary>
        /// With scale 0.5, a native height of 1080 and a screen height of 600, the spare height is
        /// 60, so (100, 200) becomes (50, 100) flushed to the top, (50, 130) centred or (50, 160)
        /// at the bottom. When the scaled grid is taller than the screen, the spare height is
        /// negative and shifts the location up.
        /// </summary>
        public static Vector2 getScaledLocation(float x, float y, Flush flush, float scale)
        {
            Vector2 location = new Vector2(x * scale, y * scale);
            float spareHeight = GUIConstants.SCREEN_HEIGHT - GUIConstants.NATIVE_SCREEN_HEIGHT * scale;
            if (flush == Flush.CENTER)
            {
                location.Y += spareHeight * 0.5f;
            }
            else if (flush == Flush.BOTTOM)
            {
                location.Y += spareHeight;
            }
            return location;
        }

        // sets m_location only: subclasses scale their own children after calling this. A location this already
        // scaled is taken back to the native grid first, so a menu can be scaled again when the resolution changes.
        public virtual void setScaledLocation(float x, float y, Flush flush)
        {
            // With scale 0.5, 60 px of spare height and CENTER flush, a first call with (100, 200)
            // gives (50, 130) and stores an offset of 30; a later call with (50, 130) recovers the
            // native (100, 200). Coordinates passed after the first scaling are read as already
            // scaled, so pass the location the component holds, or call resetResolutionScale
            // first.
            float scale = GUIConstants.getResolutionScale();
            float nativeX = x / m_locationScale;
            float nativeY = (y - m_locationOffsetY) / m_locationScale;
            m_location = getScaledLocation(nativeX, nativeY, flush, scale);
            m_locationScale = scale;
            m_locationOffsetY = m_location.Y - nativeY * scale;
        }

        public void setScaledLocation(Vector2 location, Flush flush)
        {
            setScaledLocation(location.X, location.Y, flush);
        }

        /// <summary>
        /// Without a flush argument, the spare height is split evenly above and below.
        /// </summary>
        public void setScaledLocation(Vector2 location)
        {
            setScaledLocation(location.X, location.Y, Flush.CENTER);
        }

        /// <summary>
        /// Rescales the location the component already holds, for example after the resolution
        /// changes.
        /// </summary>
        public void scaleLocation(Flush flush)
        {
            setScaledLocation(m_location.X, m_location.Y, flush);
        }

        public virtual void setJustification(Justification justification)
        {
            m_justification = justification;
        }

        public void setVerticalJustification(VerticalJustification justification)
        {
            m_verticalJustification = justification;
        }

        /// <summary>
        /// Width and height are CustomWidth and CustomHeight times Scale, truncated; a centred area
        /// 101 wide at Scale 1 starts 50 px left of the anchor. With a custom size of 0, the area
        /// is empty and contains never matches.
        /// </summary>
        public virtual Rectangle getArea()
        {
            int width = (int)(CustomWidth * Scale);
            int height = (int)(CustomHeight * Scale);
            Rectangle area = new Rectangle((int)m_location.X, (int)m_location.Y, width, height);
            if (m_justification == Justification.CENTER)
            {
                area.X -= width / 2;
            }
            else if (m_justification == Justification.RIGHT)
            {
                area.X -= width;
            }
            if (m_verticalJustification == VerticalJustification.CENTER)
            {
                area.Y -= height / 2;
            }
            else if (m_verticalJustification == VerticalJustification.BOTTOM)
            {
                area.Y -= height;
            }
            return area;
        }

        public virtual bool contains(Vector2 location)
        {
            return getArea().Contains((int)location.X, (int)location.Y);
        }

        /// <summary>
        /// Hidden components never report the cursor; disabled ones still do, since m_useable is
        /// not checked.
        /// </summary>
        public virtual bool isUnderCursor()
        {
            if (!m_isVisible)
            {
                return false;
            }
            if (UseWorldLocation)
            {
                return CursorManager.isAnyCursorTouchingWorldArea(getArea());
            }
            return CursorManager.isAnyCursorTouchingScreenArea(getArea());
        }
        #endregion

        #region Scale
        /// <summary>
        /// Starts a new base scale and forgets earlier modifyScale factors, so resetResolutionScale
        /// returns to this value.
        /// </summary>
        public virtual void setScale(float scale)
        {
            Scale = scale;
            m_resolutionScale = 1f;
        }

        public virtual void modifyScale(float modifier)
        {
            Scale *= modifier;
            m_resolutionScale *= modifier;
        }

        /// <summary>
        /// After setScale(2) and then modifyScale(0.5), Scale is 1, and this restores it to 2. It
        /// also forgets the location scaling, so the next setScaledLocation treats its arguments as
        /// native coordinates.
        /// </summary>
        public void resetResolutionScale()
        {
            Scale /= m_resolutionScale;
            m_resolutionScale = 1f;
            m_locationScale = 1f;
            m_locationOffsetY = 0f;
        }

        public void scaleInOverDuration(float duration)
        {
            scaleInOverDuration(ScaleModifier, duration);
        }

        // grows (or shrinks) ScaleModifier from startModifier to 1
        public void scaleInOverDuration(float startModifier, float duration)
        {
            scaleOverDuration(startModifier, 1f, duration);
        }

        public void scaleOutOverDuration(float duration)
        {
            scaleOverDuration(ScaleModifier, 0f, duration);
        }

        /// <summary>
        /// A zero or negative duration, or a start already at the goal, applies the goal at once;
        /// otherwise going from 0 to 1 over 0.5 s sets a speed of 2 per second for Update to apply.
        /// </summary>
        private void scaleOverDuration(float start, float goal, float duration)
        {
            m_scaleGoal = goal;
            if (duration <= 0f || start == goal)
            {
                ScaleModifier = goal;
                m_scaleSpeed = 0f;
                return;
            }
            ScaleModifier = start;
            m_scaleSpeed = (goal - start) / duration;
        }
        #endregion

        #region Visibility and fades
        public virtual void show()
        {
            m_isVisible = true;
        }

        public virtual void hide()
        {
            m_isVisible = false;
        }

        public bool isVisible()
        {
            return m_isVisible;
        }

        /// <summary>
        /// Cancels both queued delays and fades up from the current opacity at 1/duration per
        /// second, so 0.25 s gives 4 per second; a component already at 1 stops on its next update.
        /// </summary>
        public void fadeInOverDuration(float duration)
        {
            FadeInDelay = 0f;
            FadeOutDelay = 0f;
            if (duration <= 0f)
            {
                FadeOpacity = 1f;
                FadeSpeed = 0f;
                return;
            }
            FadeSpeed = 1f / duration;
        }

        /// <summary>
        /// Works like fadeInOverDuration, but moves toward 0 at -1/duration per second.
        /// </summary>
        public void fadeOutOverDuration(float duration)
        {
            FadeInDelay = 0f;
            FadeOutDelay = 0f;
            if (duration <= 0f)
            {
                FadeOpacity = 0f;
                FadeSpeed = 0f;
                return;
            }
            FadeSpeed = -1f / duration;
        }

        /// <summary>
        /// Only queues the fade: updateFade starts it when the delay runs out. A delay of 0 or less
        /// never starts it, since updateFade counts down only positive delays.
        /// </summary>
        public void delayedFadeOut(float delay, float duration)
        {
            FadeOutDelay = delay;
            FadeOutDuration = duration;
        }
        #endregion

        #region Flash and wobble
        /// <summary>
        /// Replaces any current flasher. The per-second rate is divided by 30 to give a per-frame
        /// rate, so 3 cycles a second becomes 0.1.
        /// </summary>
        public void flashForDuration(Color color, float cyclesPerSecond, float seconds)
        {
            m_flasher = new GUIFlasher(color);
            m_flasher.setDuration(seconds);
            m_flasher.setModulationRate(cyclesPerSecond / 30f);
        }

        // as flashForDuration, timed by the menu clock so it runs while the world is paused
        public void flashForMenuDuration(Color color, float cyclesPerSecond, float seconds)
        {
            m_flasher = new GUIFlasher(color, true);
            m_flasher.setDuration(seconds);
            m_flasher.setModulationRate(cyclesPerSecond / 30f);
        }

        /// <summary>
        /// Affects only a flasher that already exists, so call it after one of the flash methods.
        /// </summary>
        public void setFlashRange(float min, float max)
        {
            if (m_flasher != null)
            {
                m_flasher.setRange(min, max);
            }
        }

        public void setFlasher(GUIFlasher flasher)
        {
            m_flasher = flasher;
        }

        public void stopFlashing()
        {
            m_flasher = null;
        }

        /// <summary>
        /// Passes -WobbleDistance and WobbleDistance as the bounds to GUIFlasher.getCurrentValue,
        /// along with WobbleSpeed and WobbleShift; a distance of 0 skips the call.
        /// </summary>
        public float getWobbleOffset()
        {
            if (WobbleDistance == 0f)
            {
                return 0f;
            }
            return GUIFlasher.getCurrentValue(-WobbleDistance, WobbleDistance, WobbleSpeed, WobbleShift);
        }

        public void randomizeWobbleShift(int maxShift)
        {
            WobbleShift = RandomMath.RandomInt(maxShift);
        }
        #endregion

        #region Selection and activation
        /// <summary>
        /// Base widgets are not selectable; a subclass overrides this to return true.
        /// </summary>
        public virtual bool isSelectable()
        {
            return false;
        }

        public bool isUseable()
        {
            return m_useable;
        }

        public void enable()
        {
            m_useable = true;
        }

        public void disable()
        {
            m_useable = false;
        }

        public void focus()
        {
            m_hasFocus = true;
        }

        public void unfocus()
        {
            m_hasFocus = false;
        }

        public void markInGame()
        {
            m_inGame = true;
        }

        public virtual void onSelected()
        {
            if (OnSelected != null)
            {
                OnSelected();
            }
        }

        public virtual void onUnselected()
        {
        }

        public virtual void onMouseOver()
        {
        }

        /// <summary>
        /// A disabled component ignores the click entirely. Otherwise the command flag is raised
        /// first, then OnActivated and postActivated run in that order; visibility and focus are
        /// not checked.
        /// </summary>
        public virtual void onClicked(PlayerIndex playerIndex)
        {
            if (!m_useable)
            {
                return;
            }
            if (m_command != null)
            {
                m_command.Activated = true;
            }
            if (OnActivated != null)
            {
                OnActivated();
            }
            postActivated();
        }

        // called after a click has activated the component
        public virtual void postActivated()
        {
        }

        public virtual void onKeyPress(InputHandler input)
        {
        }

        public virtual void onButtonPress(InputHandler input)
        {
        }
        #endregion

        #region Commands
        public ComponentCommand getCommand()
        {
            return m_command;
        }

        /// <summary>
        /// Replaces any existing command, dropping its value and callback, so set those again
        /// afterwards.
        /// </summary>
        public void setCommand(string type)
        {
            m_command = new ComponentCommand(type);
        }

        public void clearCommand()
        {
            m_command = null;
        }

        /// <summary>
        /// Does nothing when no command exists; setCallBack behaves the same way.
        /// </summary>
        public void setCommandValue(string value)
        {
            if (m_command != null)
            {
                m_command.m_value = value;
            }
        }

        /// <summary>
        /// Returns null both when there is no command and when its value was never set.
        /// </summary>
        public string getCommandValue()
        {
            return m_command == null ? null : m_command.m_value;
        }

        public void setCallBack(ComponentCommand.Callback callback)
        {
            if (m_command != null)
            {
                m_command.m_callback = callback;
            }
        }
        #endregion
    }
}
