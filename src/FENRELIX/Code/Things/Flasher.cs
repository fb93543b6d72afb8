using System;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    // A pooled GUIFlasher for things and animations on the world clock: FlasherFactory hands
    // it out, Dispose gives it back.
    public class Flasher : GUIFlasher, IDisposable
    {
        Pool<Flasher> m_pool;
        bool m_released;

        public Flasher(Pool<Flasher> pool)
            : base(Color.White)
        {
            m_pool = pool;
        }

        public void init(Color color, Type type)
        {
            m_color = color;
            m_type = type;
            m_min = 0f;
            m_max = 1f;
            m_modulationRate = 1f / 30f;
            m_duration = 0f;
            m_startTime = getTime();
            m_released = false;
        }

        public void Dispose()
        {
            if (m_released)
            {
                return;
            }
            m_released = true;
            m_pool.Release(this);
        }
    }
}
