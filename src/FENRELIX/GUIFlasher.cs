using System;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    // Modulates a flash colour between a low and a high intensity. An instance is timed by the world clock,
    // or by the menu clock so that it runs while the world is paused, and expires after its duration.
    // The static helpers give a pulse shared by everything on screen, counted in menu frames.
    public class GUIFlasher
    {
        public enum Type
        {
            PULSE,
            BLINK
        }

        protected Color m_color;
        protected Type m_type = Type.PULSE;
        protected float m_min = 0f;
        protected float m_max = 1f;
        // cycles per 1/30 s
        protected float m_modulationRate = 1f / 30f;
        protected float m_startTime;
        protected float m_duration;
        protected bool m_menuTime;

        public GUIFlasher(Color color)
            : this(color, false)
        {
        }

        public GUIFlasher(Color color, bool menuTime)
        {
            m_color = color;
            m_menuTime = menuTime;
            m_startTime = getTime();
        }

        protected float getTime()
        {
            return m_menuTime ? ScreenManager.getElapsedTime() : World.getElapsedTime();
        }

        public void setDuration(float seconds)
        {
            m_duration = seconds;
            m_startTime = getTime();
        }

        public void setModulationRate(float rate)
        {
            m_modulationRate = rate;
        }

        public void setRange(float min, float max)
        {
            m_min = min;
            m_max = max;
        }

        public bool hasExpired()
        {
            return m_duration > 0f && getTime() > m_startTime + m_duration;
        }

        // the flash colour scaled by the current intensity, which starts at the top of the range
        public Color getCurrentColor()
        {
            float cycles = (getTime() - m_startTime) * 30f * m_modulationRate;
            float value;
            if (m_type == Type.BLINK)
            {
                value = (cycles - (float)Math.Floor(cycles)) < 0.5f ? m_max : m_min;
            }
            else
            {
                value = m_min + (m_max - m_min) * (0.5f + 0.5f * (float)Math.Cos(cycles * MathHelper.TwoPi));
            }
            return new Color(m_color.ToVector3() * value);
        }

        // speed in cycles per frame; the value starts at min on frame 0
        public static float getCurrentValue(float min, float max, float speed)
        {
            return getCurrentValue(min, max, speed, 0);
        }

        public static float getCurrentValue(float min, float max, float speed, int offset)
        {
            float cycles = (ScreenManager.getFrame() + offset) * speed;
            return min + (max - min) * (0.5f - 0.5f * (float)Math.Cos(cycles * MathHelper.TwoPi));
        }

        // the frame offset at which a pulse of this speed is at its max
        public static int getOffset(float speed)
        {
            return (int)(0.5f / speed);
        }
    }
}
