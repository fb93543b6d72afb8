/*
 * Shows text that drifts from its starting point along an angle, fades in, optionally fades out
 * after a set duration, and then reports DEAD. Instances come from a Pool and go back to it on
 * Dispose; init resets and reconfigures the wrapped text component for each use. Timing goes
 * through isTimePast, which picks the menu clock, the world clock or the pause-aware world clock.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI;
using FENRELIX.Rendering;

namespace FENRELIX.Code.Things
{
    public class TextAnimation : Animation
    {
        public IComponentText Text { get; private set; }
        private float m_floatSpeed = 20; // pixels per second
        private float m_fadeOutDuration = 0;
        private bool m_fadeOutStarted = false;
        /// <summary>
        /// Pool that Dispose returns this instance to.
        /// </summary>
        private Pool<TextAnimation> m_pool;

        public TextAnimation(Pool<TextAnimation> pool, IComponentText text) : base()
        {
            m_pool = pool;
            Text = text;
        }

        protected override void Dispose(bool disposing)
        {
            // Text is cleared before release, so a reused instance starts empty.
            Text.clear();
            m_pool.Release(this);
            base.Dispose(disposing);
        }

        public void init(Vector2 location)
        {
            // The default angle is π/2.
            init(location, System.Math.PI * 0.5);
        }

        public void init(Vector2 location, double angle)
        {
            // defaults runs first so float speed and fade state left from an earlier use are reset
            // before the new settings apply; the base init() comes last.
            defaults();
            
            m_data = AnimationData.DEFAULT;
            m_angle = angle;
            m_location = location;
            
            Text.clear();
            Text.setLocation(location);
            Text.setJustification(Justification.CENTER);
            Text.centerVertically();
            setFont(Fonts.MENU_DESCRIPTION);
            Text.fadeOutOverDuration(0);
            setFadeInDuration(.25f);
            
            init();
        }

        protected override void defaults()
        {
            base.defaults();
            m_floatSpeed = 20;
            m_fadeOutDuration = 0;
            m_fadeOutStarted = false;
        }

        public override LifeStatus update(float ticksPerSecond)
        {
            Text.setScale(m_scale * GUIConstants.getResolutionScale());
            // Distance moved this update: m_floatSpeed 20 with ticksPerSecond 0.5 shifts the text
            // 10 units along m_angle.
            float speed = m_floatSpeed * ticksPerSecond;
            m_location = Functions.shift(m_location, m_angle, speed);

            // Text using a screen location keeps the location set by init, even though m_location
            // still shifts.
            if (m_useScreenLocation == false)
            {
             Text.setLocation(Functions.convertWorldToScreenLocation(ref m_location));
            }

            // Fade-out starts once, on the first update after m_duration has passed, and only if a
            // fade-out duration was set.
            if (m_fadeOutStarted == false && m_fadeOutDuration > 0 && isTimePast(m_duration) == true)
            {
                m_fadeOutStarted = true;
                fadeOutOverDuration(m_fadeOutDuration);
            }
            Text.Update(ticksPerSecond);

            if (isFinished() == true)
            {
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

            // Ends after the duration plus the fade: duration 1 with a 0.5 fade reports DEAD at
            // 1.5, and with no fade it ends at m_duration.
            return isTimePast(m_duration + m_fadeOutDuration);
        }
        private bool shouldBeginFadeOut()
        {
            if (isTimePast(m_duration) == true)
            {
                return true;
            }
            return false;
        }
        private bool isTimePast(float duration)
        {
            if (m_isMenuAnimation == true)
            {
                return ScreenManager.isTimePast(m_menuStartTime + duration);
            }
            
            if (m_persistThroughPause == true)
            {
                return World.isTimePast(m_startTime + duration);
            }

            return World.isTimePastWithPause(m_startTimeWithPause + duration);
        }
        
        public void setText(string text) { Text.setText(text); }
        public void addText(string text) { Text.addText(text); }
        public void setNumber(int number) { Text.setNumber(number); }
        public void addNumber(int number) { Text.addNumber(number); }
        public void setFont(string fontName) { Text.setFont(fontName); }
        public override void setColor(Color color) { m_color = color; Text.setTextColor(color); }
        public void setOutlineColor(Color color) { Text.setOutlineColor(color); }
        public void setJustification(Justification justification) { Text.setJustification(justification); }
        public string getText() { return Text.getText(); }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (shouldDraw() == false) return;
            Text.Draw(spriteBatch);
        }

        public void setFadeInDuration(float duration) { fadeInOverDuration(duration); }
        public void setFadeOutDuration(float duration) { m_fadeOutDuration = duration; }

        private void fadeInOverDuration(float duration) { Text.fadeInOverDuration(duration); }
        /// <summary>
        /// Also notifies the OnFadeOutStart listener when one is attached.
        /// </summary>
        private void fadeOutOverDuration(float duration) { Text.fadeOutOverDuration(duration);
            if (OnFadeOutStart != null)
            {
                OnFadeOutStart();
            }
        }

        public void setFloatSpeed(float speed) { m_floatSpeed = speed; }

        public override void restart()
        {
            base.restart();
            // New start times and a cleared flag let the fade timing run again from the restart.
            setStartTimes();
            m_fadeOutStarted = false;
        }
    }
}
