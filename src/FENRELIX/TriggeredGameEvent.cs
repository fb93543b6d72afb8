/*
 * Pooled game event that checks a condition each update and, the first time it holds, runs a
 * callback and reports itself dead. Instances come from a static pool through create, and
 * disposing one hands it back to that pool. initPool must run before create.
 */
using FENRELIX.Code.Things;
namespace FENRELIX
{
    public class TriggeredGameEvent : GameEvent
    {
        private static Pool<TriggeredGameEvent> s_pool;
        private Trigger m_trigger;
        private Callback m_callback;
        private Pool<TriggeredGameEvent> m_pool;

        public delegate bool Trigger();
        public delegate void Callback();

        public static void initPool()
        {
            // The factory gives each new event its pool, so Dispose can return it there.
            s_pool = new Pool<TriggeredGameEvent>(32, p => new TriggeredGameEvent(p));
            PoolManager.add(s_pool);
        }
        public static void logPoolStats()
        {

        }
        
        /// <summary>
        /// A reused instance is initialized again, so no trigger or callback from an earlier use
        /// survives.
        /// </summary>
        public static TriggeredGameEvent create(Trigger trigger, Callback callback)
        {
            TriggeredGameEvent evt = s_pool.Fetch();
            evt.init(trigger, callback);
            return evt;
        }

        private TriggeredGameEvent(Pool<TriggeredGameEvent> pool) : base()
        {
            m_pool = pool;
        }

        public void init(Trigger trigger, Callback callback)
        {
            init();
            m_trigger = trigger;
            m_callback = callback;
        }

        /// <summary>
        /// The callback runs only on the update where the trigger first returns true.
        /// </summary>
        public override LifeStatus update()
        {
            if (m_trigger())
            {
                m_callback();
                return LifeStatus.DEAD;
            }
            return LifeStatus.ALIVE;
        }

        /// <summary>
        /// Returns the instance to its pool instead of freeing anything.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            //do not pass go.  do not collect $200.
            m_pool.Release(this);
        }
    }
    
}
