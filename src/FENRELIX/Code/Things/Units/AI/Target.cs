/*
 * Holds what a unit aims at: a living thing, a fixed point, or both. set(thing) drops any stored
 * point and set(point) drops the thing, but setTargetLocation keeps the thing. A stored point wins
 * when reading the location, and Zero is returned when neither is held.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things.Units.AI
{
    public class Target
    {
        private LivingThing m_thing;
        private Vector2 m_location;
        private bool m_hasLocation;

        public void set(LivingThing thing)
        {
            m_thing = thing;
            m_hasLocation = false;
        }

        public void set(Vector2 location)
        {
            m_thing = null;
            setTargetLocation(location);
        }

        public void clear()
        {
            m_thing = null;
            m_hasLocation = false;
        }

        public LivingThing getTargetThing()
        {
            return m_thing;
        }

        public void setTargetLocation(Vector2 location)
        {
            m_location = location;
            m_hasLocation = true;
        }

        public Vector2 getLocation()
        {
            if (m_hasLocation)
            {
                return m_location;
            }
            if (m_thing != null)
            {
                return m_thing.getLocation();
            }
            return Vector2.Zero;
        }

        /// <summary>
        /// A held thing decides alone: once it dies the target is invalid, even if a point is also
        /// stored.
        /// </summary>
        public bool isValid()
        {
            if (m_thing != null)
            {
                return m_thing.isAlive();
            }
            return m_hasLocation;
        }
    }
}
