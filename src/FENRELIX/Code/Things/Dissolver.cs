/*
 * Progress runs on the world clock from the moment of construction. getFraction goes from 0 to 1
 * over the duration, hasExpired reports reaching 1, and getDissolvedFraction flips the value when
 * inverted.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    // Dissolves a drawable away over a duration (world time), or, inverted, solidifies it.
    public class Dissolver
    {
        float m_duration;
        bool m_inverted;
        float m_startTime;

        public Dissolver(float duration)
            : this(duration, false)
        {
        }

        public Dissolver(float duration, bool inverted)
        {
            m_duration = duration;
            m_inverted = inverted;
            m_startTime = World.getElapsedTime();
        }

        public bool hasExpired()
        {
            return getFraction() >= 1f;
        }

        public bool isInverted()
        {
            return m_inverted;
        }

        // 0 = fully drawn, 1 = gone
        public float getDissolvedFraction()
        {
            return m_inverted ? 1f - getFraction() : getFraction();
        }

        float getFraction()
        {
            // A zero or negative duration counts as finished at once, which also keeps the
            // division below from dividing by zero.
            if (m_duration <= 0f)
            {
                return 1f;
            }
            // For example, with duration 2 and 0.5 seconds gone, the fraction is 0.25, and the
            // dissolved fraction is 0.75 when inverted.
            return MathHelper.Clamp((World.getElapsedTime() - m_startTime) / m_duration, 0f, 1f);
        }
    }
}
