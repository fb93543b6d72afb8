/*
 * Pooled game event that runs a supplied action on each update until it reports itself dead. It
 * ends either when a caller's condition returns true or when world elapsed time passes a stored
 * end time. The constructor is private, so instances come from the create overloads (fetching from
 * the shared pool) and initPool must run first. Disposal clears the delegates and hands the
 * instance back to the pool it was built for.
 */
using System;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    // Calls an update every frame until a condition holds or a duration of world time has passed.
    public class PersistentGameEvent : GameEvent
    {
        private static Pool<PersistentGameEvent> s_pool;

        private Pool<PersistentGameEvent> m_pool;
        private Action m_update;
        private Func<bool> m_isFinished;
        private float m_endTime;

        public static void initPool()
        {
            // The factory passes the pool into each new instance so Dispose can release it without
            // going through the static field.
            s_pool = new Pool<PersistentGameEvent>(32, p => new PersistentGameEvent(p));
            PoolManager.add(s_pool);
        }

        public static void logPoolStats()
        {
            s_pool.LogStats("PersistentGameEvent");
        }

        public static PersistentGameEvent create(Action update, Func<bool> isFinished)
        {
            PersistentGameEvent evt = s_pool.Fetch();
            evt.init();
            evt.m_update = update;
            evt.m_isFinished = isFinished;
            return evt;
        }

        public static PersistentGameEvent create(Action update, float duration)
        {
            PersistentGameEvent evt = s_pool.Fetch();
            evt.init();
            evt.m_update = update;
            // Clearing the condition makes isFinished use the end time. The condition overload
            // leaves any earlier end time in place, but it is ignored while a condition is set.
            evt.m_isFinished = null;
            // Example: created at elapsed time 10 with duration 2.5, the event ends once time
            // passes 12.5.
            evt.m_endTime = World.getElapsedTime() + duration;
            return evt;
        }

        private PersistentGameEvent(Pool<PersistentGameEvent> pool)
        {
            m_pool = pool;
        }

        private bool isFinished()
        {
            if (m_isFinished != null)
            {
                return m_isFinished();
            }
            return World.isTimePast(m_endTime);
        }

        public override LifeStatus update()
        {
            // The check comes before the action, so an event already finished at its first update
            // never runs the action.
            if (isFinished())
            {
                return LifeStatus.DEAD;
            }
            m_update();
            return LifeStatus.ALIVE;
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            // Dropping the delegates keeps a pooled instance from holding on to whatever they
            // capture.
            m_update = null;
            m_isFinished = null;
            m_pool.Release(this);
        }
    }
}
