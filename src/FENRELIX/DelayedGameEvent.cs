/*
 * Instances come from a shared pool that initPool builds and registers with PoolManager, so
 * initPool must run before any create. create fetches one, sets its fire time to now plus the
 * delay and stores one of the two callback shapes. update returns ALIVE until that time passes,
 * then runs the callback once and reports DEAD. Dispose drops the references and hands the
 * instance back to its pool.
 */
using FENRELIX.Code.Things;

namespace FENRELIX
{
    // Calls back once, when the given number of seconds of world time has passed.
    public class DelayedGameEvent : GameEvent
    {
        public delegate void Callback();
        public delegate void CallbackWithObject(object obj);

        private static Pool<DelayedGameEvent> s_pool;

        private Pool<DelayedGameEvent> m_pool;
        private float m_fireTime;
        private Callback m_callback;
        private CallbackWithObject m_callbackWithObject;
        private object m_object;

        public static void initPool()
        {
            s_pool = new Pool<DelayedGameEvent>(32, p => new DelayedGameEvent(p));
            PoolManager.add(s_pool);
        }

        public static void logPoolStats()
        {
            s_pool.LogStats("DelayedGameEvent");
        }

        public static DelayedGameEvent create(float delay, Callback callback)
        {
            DelayedGameEvent evt = s_pool.Fetch();
            evt.init(delay);
            evt.m_callback = callback;
            return evt;
        }

        public static DelayedGameEvent create(float delay, CallbackWithObject callback, object obj)
        {
            DelayedGameEvent evt = s_pool.Fetch();
            evt.init(delay);
            evt.m_callbackWithObject = callback;
            evt.m_object = obj;
            return evt;
        }

        private DelayedGameEvent(Pool<DelayedGameEvent> pool)
        {
            m_pool = pool;
        }

        /// <summary>
        /// Clears both callbacks and the object so a reused pooled instance carries nothing from
        /// its last use; each create then sets exactly one shape.
        /// </summary>
        private void init(float delay)
        {
            init();
            // A delay of 2 at elapsed 10 fires on the first update after 12.
            m_fireTime = World.getElapsedTime() + delay;
            m_callback = null;
            m_callbackWithObject = null;
            m_object = null;
        }

        public override LifeStatus update()
        {
            if (!World.isTimePast(m_fireTime))
            {
                return LifeStatus.ALIVE;
            }
            // The plain callback wins; the object form runs only when no plain callback was set.
            if (m_callback != null)
            {
                m_callback();
            }
            else
            {
                m_callbackWithObject(m_object);
            }
            return LifeStatus.DEAD;
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            // Dropping the references lets captured objects be collected while the instance waits
            // in the pool.
            m_callback = null;
            m_callbackWithObject = null;
            m_object = null;
            m_pool.Release(this);
        }
    }
}
