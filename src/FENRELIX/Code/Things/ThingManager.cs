/*
 * Serves as a base manager whose update, collision, reset and draw-gathering hooks do nothing
 * unless overridden. It also holds one static list of useable Things, shared by every instance and
 * reached through static add, remove, query and clear calls.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using FENRELIX.Code;

namespace FENRELIX.Code.Things
{
    public class ThingManager
    {
        static List<Thing> m_useable = new List<Thing>();

        public ThingManager()
        {
        }

        #region FUNCTION: update
        public virtual void update(float ticksPerSecond)
        {
        }
        #endregion FUNCTION: update

        #region FUNCTION: detectThingCollision
        public virtual Thing detectThingCollision()
        {
            return null;
        }
        #endregion FUNCTION: detectThingCollision

        #region FUNCTION: Reset
        public virtual void reset()
        {
        }
        #endregion

        #region USEABLE
        public static void clearUseable()
        {
            m_useable.Clear();
        }

        /// <summary>
        /// Returns the live shared list, not a copy, so changes made by a caller affect every other
        /// user.
        /// </summary>
        public static List<Thing> getUseable()
        {
            return m_useable;
        }

        public static void addUseable(Thing thing)
        {
            // The Contains check keeps each Thing in the list at most once, so a single
            // removeUseable call fully removes it.
            if (!m_useable.Contains(thing))
            {
                m_useable.Add(thing);
            }
        }

        public static void removeUseable(Thing thing)
        {
            m_useable.Remove(thing);
        }

        public static bool hasUseable(Thing thing)
        {
            return m_useable.Contains(thing);
        }
        #endregion

        public virtual void gatherThingsToDraw(List<Thing>[] drawLists)
        {

        }

    }
}
