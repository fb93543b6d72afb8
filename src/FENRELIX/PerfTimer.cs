/*
 * Accumulates microsecond timings for one named code section. Each start/end pair adds one call to
 * the current frame's total and to the lifetime totals. endFrame, run once per frame by
 * PerfTimerManager, stores the frame's total in a 60-slot rolling window and in the worst-frame
 * records, then zeroes it. Setting Active adds or removes the timer from PerfTimerManager.Timers,
 * which the per-frame pass and the reports walk. An inactive timer ignores start, end and
 * endFrame. Calls to the Conditional methods are compiled away unless PERFTIMER is defined where
 * they are called.
 */
using System.Collections.Generic;
using System.Diagnostics;


namespace FENRELIX
{
    public class PerfTimer
    {
        string m_name;
        Stopwatch m_stopWatch;
        /// <summary>
        /// Microseconds summed over the current frame; endFrame clears it.
        /// </summary>
        long m_frameTime;
        int m_frameNumCalls;
        /// <summary>
        /// Microseconds summed since the last reset; getAverageTime divides this by the frames
        /// elapsed since StartFrame.
        /// </summary>
        long m_totalTime;
        int m_numCalls;
        const int WINDOW_SIZE = 60;
        /// <summary>
        /// Circular buffer holding the last 60 frame totals, written at m_windowFrame.
        /// </summary>
        long[] m_window = new long[WINDOW_SIZE];
        int m_windowFrame;
        /// <summary>
        /// Recorded only on frames where the master timer reached a new worst, so the worst figures
        /// of all timers describe the same frame.
        /// </summary>
        long m_worstTime;
        int m_worstNumCalls;
        /// <summary>
        /// Tracks this timer's own slowest frame whatever the master did, and reset does not clear
        /// it.
        /// </summary>
        long m_personalWorstTime;
        int m_personalWorstNumCalls;
        long m_lastCallTime;

        bool m_active;
        public bool Active
        {
            get
            {
                return m_active;
            }

            set
            {
                // List.Add does not check for duplicates, so setting true twice lists the timer
                // twice, while Remove takes out one occurrence.
                m_active = value;
                if (m_active)
                {
                    PerfTimerManager.Timers.Add(this);
                }
                else
                {
                    PerfTimerManager.Timers.Remove(this);
                }
            }
        }

        public PerfTimer(string name)
        {
            m_name = name;
            m_stopWatch = new Stopwatch();
            // Runs while PerfTimerManager's static fields are being built, so Timers must already
            // exist; Remove is a no-op here because the new timer is not in the list.
            Active = false;
        }

        [Conditional("PERFTIMER")]
        public void start()
        {
            if (!Active)
            {
                return;
            }
            m_stopWatch.Start();
        }

        [Conditional("PERFTIMER")]
        public void end()
        {
            if (!Active)
            {
                return;
            }
            m_stopWatch.Stop();
            // NOTE:  a potential rounding error here (since Microseconds are truncated currently), but less overhead of operations
            long time = m_stopWatch.ElapsedTicks * 1000 * 1000 / Stopwatch.Frequency;

            m_lastCallTime = time;

            // Needed because Stopwatch.Start resumes from the accumulated elapsed time, so without
            // it each call would add all earlier calls again.
            m_stopWatch.Reset();

            m_frameTime += time;
            ++m_frameNumCalls;

            m_totalTime += time;
            ++m_numCalls;
        }

        #region For Looking at Particular Chunks of Code
        [Conditional("PERFTIMER")]
        public void end(float msThreshold)
        {

        }

        [Conditional("PERFTIMER")]
        public void end(float msThreshold, string reason)
        {
            if (!Active)
            {
                return;
            }

            int microSecThreshold = (int)(msThreshold*1000);

            long time = m_lastCallTime;
        }
        #endregion

        bool isOverallTimer()
        {
            if (this == PerfTimerManager.MasterGameTimer || this == PerfTimerManager.GameLogicTimer || this == PerfTimerManager.GameGraphicTimer)
            {
                return true;
            }
            return false;
        }

        [Conditional("PERFTIMER")]
        public void reset()
        {
            m_frameTime = 0;
            m_frameNumCalls = 0;
            m_totalTime = 0;
            m_numCalls = 0;
            m_windowFrame = 0;
            m_worstTime = 0;
            m_worstNumCalls = 0;
            m_lastCallTime = 0;

            m_stopWatch.Reset();
        }

        public bool isWorst()
        {
            // Only meaningful before endFrame zeroes m_frameTime, so the caller must read it
            // first.
            return m_frameTime > m_worstTime;
        }

        [Conditional("PERFTIMER")]
        public void endFrame(bool isWorst)
        {
            if (!Active)
            {
                return;
            }

            // The first 60 game frames never set a worst, which keeps start-up spikes out. The
            // flag comes from the master timer, not from this timer's own time.
            if (isWorst && World.getFrame() >= WINDOW_SIZE)
            {
                m_worstTime = m_frameTime;
                m_worstNumCalls = m_frameNumCalls;
            }
            if (m_frameTime > m_personalWorstTime)
            {
                m_personalWorstTime = m_frameTime;
                m_personalWorstNumCalls = m_frameNumCalls;
            }
            // The index wraps to 0 after 60 writes, overwriting the oldest frame.
            m_window[m_windowFrame] = m_frameTime;

            m_windowFrame++;
            if (m_windowFrame == WINDOW_SIZE)
            {
                m_windowFrame = 0;
            }

            m_frameTime = 0;
            m_frameNumCalls = 0;
        }

        public double getAverageTime()
        {
            // Example: 50,000 µs over 10 frames since StartFrame gives 5,000 µs per frame.
            return (float)m_totalTime / PerfTimerManager.getNumFrames();
        }

        public float getAverageNumCalls()
        {
            return (float)m_numCalls / PerfTimerManager.getNumFrames();
        }

        public double getWindowAverageTime()
        {
            // All 60 slots are averaged, so slots not yet written count as zero. So do slots left
            // from before a reset, since reset does not clear the buffer.
            long windowTime = 0;
            for (int f = 0; f < WINDOW_SIZE; f++)
            {
                windowTime += m_window[f];
            }
            return (double)windowTime / WINDOW_SIZE;
        }

        public long getWorstTime() { return m_worstTime; }
        public int getWorstNumCalls() { return m_worstNumCalls; }
        public long getPersonalWorstTime() { return m_personalWorstTime; }
        public int getPersonalWorstNumCalls() { return m_personalWorstNumCalls; }

        public string getName() { return m_name; }
    }
}
