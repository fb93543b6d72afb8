using System;

namespace FENRELIX
{
    /// <summary>
    /// Base class for global effects (over-time, lasting effects on the screen/audio)
    /// </summary>
    public abstract class GlobalEffect : IDisposable
    {
        #region Properties

        /// <summary>
        /// Whether or not the global effects is disposed
        /// </summary>
        public bool IsDisposed { get; private set; }

        #endregion

        #region Fields

        // Data
        protected IGlobalEffectData m_data;

        // Timing
        protected float m_startTime;
        /// <summary>
        /// These are absolute world times, each built on the previous one: start, then +FadeIn,
        /// +Duration and +FadeOut.
        /// </summary>
        protected float m_fadeInEndTime;
        protected float m_durationEndTime;
        protected float m_fadeOutEndTime;
        
        #endregion

        #region Initialization

        /// <summary>
        /// Creates a new instance of the GlobalEffect class, setting IsDisposed
        ///  to true
        /// </summary>
        public GlobalEffect()
        {
            // A new instance that has not been through init counts as disposed, so Dispose before
            // init does nothing.
            IsDisposed = true;
        }

        /// <summary>
        /// Initializes this GlobalEffect
        /// </summary>
        /// <param name="data">The data defining this GlobalEffect</param>
        public virtual void init(IGlobalEffectData data)
        {
            m_data = data;
            IsDisposed = false;
        
            // Timing
            m_startTime = 0;
            // All boundaries collapse to zero here. apply rebuilds them from the world clock once
            // it finds them past.
            m_fadeInEndTime = 0;
            m_durationEndTime = 0;
            m_fadeOutEndTime = 0;
        }

        #endregion

        #region Update Logic

        /// <summary>
        /// Applies the base global effect
        /// </summary>
        public void apply()
        {
            float elapsedTime = World.getElapsedTime();

            // check to see if we need to reset everything
            if (World.isTimePast(m_fadeOutEndTime) ||
                World.isTimePast(m_durationEndTime))
            {
                m_startTime = elapsedTime;
                m_fadeInEndTime = m_startTime + m_data.FadeIn;
                m_durationEndTime = m_fadeInEndTime + m_data.Duration;
                m_fadeOutEndTime = m_durationEndTime + m_data.FadeOut;
                
                start();
            }
            else if (World.isTimePast(m_fadeInEndTime))
            {

                // If it is mid-duration, the fade-in is kept and the duration end moves to now +
                // Duration. For example, Duration 5 and FadeOut 1 applied at time 10 end the
                // duration at 15 and the fade-out at 16. While still fading in, no timing changes.
                m_durationEndTime = elapsedTime + m_data.Duration;
                m_fadeOutEndTime = m_durationEndTime + m_data.FadeOut;
            }

            // The cue plays on every apply, whichever branch ran.
            AudioManager.PlayCue(m_data.Sound);
        }

        /// <summary>
        /// Updates the persistent global effect
        /// </summary>
        /// <param name="elapsedSeconds">Amount of time that has passed</param>
        /// <returns>Whether or not the effect has finished</returns>
        public bool update(float elapsedSeconds)
        {
            // Boundaries are tested latest first so each call runs exactly one phase. Reordering
            // would let an earlier phase run after its end.
            if (World.isTimePast(m_fadeOutEndTime))
            {
                // end runs on the same call that reports completion, before the caller disposes.
                end();
                return true;
            }
            else if (World.isTimePast(m_durationEndTime))
            {
                updateFadeOut(elapsedSeconds);
            }
            else if (World.isTimePast(m_fadeInEndTime))
            {
                updateDuration(elapsedSeconds);
            }
            else
            {
                updateFadeIn(elapsedSeconds);
            }

            return false;
        }

        /// <summary>
        /// Applies the global effect
        /// </summary>
        public virtual void start()
        {

        }

        /// <summary>
        /// Updates the persistent global effect while in fadeout
        /// </summary>
        /// <param name="elapsedSeconds">Amount of time that has passed</param>
        public virtual void updateFadeOut(float elapsedSeconds)
        {

        }

        /// <summary>
        /// Ends the persistent global effect
        /// </summary>
        public virtual void end()
        {

        }

        /// <summary>
        /// Updates the persistent global effect during duration
        /// </summary>
        /// <param name="elapsedSeconds">Amount of time that has passed</param>
        public virtual void updateDuration(float elapsedSeconds)
        {

        }

        /// <summary>
        /// Updates the persistent global effect while in fadein
        /// </summary>
        /// <param name="elapsedSeconds">Amount of time that has passed</param>
        public virtual void updateFadeIn(float elapsedSeconds)
        {

        }

        #endregion

        #region Dispose Logic

        /// <summary>
        /// Releases the resources used by the GlobalEffect
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by this GlobalEffect.
        /// </summary>
        /// <param name="disposing">Whether or not to release memory</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {        
                // Clear fields
                m_data = null;
                // Any later Dispose does nothing until init runs again.
                IsDisposed = true;
            }
        }

        #endregion
    }
}
