/*
 * Moves a float linearly from a start to a goal over a duration, measured on either the world
 * clock or the screen clock. Instances come from a shared pool of 256, which initPool must create
 * before create is called. set swaps a field to a new transition and releases the one it held.
 * Nothing advances on its own: callers poll getCurrentValue or IsDone.
 */
using System;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public class TransitionHelper
    {
        private const int POOL_SIZE = 256;

        private static Pool<TransitionHelper> s_pool;

        private float m_start;
        private float m_goal;
        private float m_duration;
        private float m_startTime;
        private bool m_useScreenTime;

        public Func<bool> IsDone { get; private set; }

        public TransitionHelper(float start, float goal, float duration)
        {
            // Binds the delegate once to this instance, so it can be passed around as a completion
            // check.
            IsDone = isDone;
            reset(start, goal, duration);
        }

        public static void initPool()
        {
            s_pool = new Pool<TransitionHelper>(POOL_SIZE, (Pool<TransitionHelper> p) => { return new TransitionHelper(0, 0, 0); });
            PoolManager.add(s_pool);
        }

        public static TransitionHelper create(float start, float goal, float duration)
        {
            TransitionHelper transition = s_pool.Fetch();
            // Pooled instances may have been switched to screen time, so the clock is reset before
            // reset reads the start time.
            transition.m_useScreenTime = false;
            transition.reset(start, goal, duration);
            return transition;
        }

        public static void set(ref TransitionHelper field, TransitionHelper value)
        {
            // Assigning the same instance again does not release it. Assigning null releases the
            // old one and clears the field.
            if (field != null && field != value)
            {
                s_pool.Release(field);
            }
            field = value;
        }

        public void useScreenTime()
        {
            // The elapsed time carries across clocks: if 1.5 s have passed, the start is set 1.5 s
            // before the new clock's now, so the value does not jump.
            float elapsed = getTime() - m_startTime;
            m_useScreenTime = true;
            m_startTime = getTime() - elapsed;
        }

        public void useWorldTime()
        {
            float elapsed = getTime() - m_startTime;
            m_useScreenTime = false;
            m_startTime = getTime() - elapsed;
        }

        public void reset(float start, float goal, float duration)
        {
            m_start = start;
            m_goal = goal;
            m_duration = duration;
            m_startTime = getTime();
        }

        public void setNewGoal(float goal, float duration)
        {
            // Retargets from where it is now: halfway from 0 to 10 restarts from 5.
            reset(getCurrentValue(), goal, duration);
        }

        public float getCurrentValue()
        {
            // A zero or negative duration snaps to the goal, and isDone reports true.
            if (m_duration <= 0)
            {
                return m_goal;
            }
            // Start 0, goal 10, duration 2 and 0.5 s elapsed give 2.5. The clamp holds the value
            // at the goal once time runs past the end.
            float fraction = MathHelper.Clamp((getTime() - m_startTime) / m_duration, 0f, 1f);
            return MathHelper.Lerp(m_start, m_goal, fraction);
        }

        public bool isDone()
        {
            return m_duration <= 0 || getTime() - m_startTime >= m_duration;
        }

        private float getTime()
        {
            if (m_useScreenTime)
            {
                return ScreenManager.getElapsedTime();
            }
            return World.getElapsedTime();
        }
    }
}
