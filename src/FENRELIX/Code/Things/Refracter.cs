using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    // Heat-haze wobble of a drawable: DrawManager shifts its texels by up to
    // amount * a few pixels, in waves that cycle rate times per frame (at 30 frames a second).
    public class Refracter
    {
        float m_rate;
        float m_amount;
        float m_startTime;

        public Refracter(float rate, float amount)
            : this(rate, amount, RefractMode.DEFAULT)
        {
        }

        // DEFAULT is the only mode
        public Refracter(float rate, float amount, RefractMode mode)
        {
            m_rate = rate;
            m_amount = amount;
            m_startTime = World.getElapsedTime();
        }

        public float getPhase()
        {
            return (World.getElapsedTime() - m_startTime) * m_rate * 30f * MathHelper.TwoPi;
        }

        public float getAmount()
        {
            return m_amount;
        }
    }
}
