using System.Linq;

namespace FENRELIX
{
    /// <summary>
    /// An equalizer effect that lerps cross-over filter values
    /// </summary>
    public sealed class EqGlobalEffect : GlobalEffect
    {
        // Pooling
        private static Pool<EqGlobalEffect> s_pool;
        /// <summary>
        /// Each instance keeps the pool that built it so Dispose can return it there.
        /// </summary>
        private Pool<EqGlobalEffect> m_pool;

        /// <summary>
        /// Static constructor for the EqGlobalEffect class
        /// </summary>
        static EqGlobalEffect()
        {
            s_pool = new Pool<EqGlobalEffect>((p) => new EqGlobalEffect(p));
            PoolManager.add(s_pool);
        }

        /// <summary>
        /// Creates a new instance of the EqGlobalEffect class
        /// </summary>
        /// <param name="data">The global effect data</param>
        /// <returns>The EqGlobalEffect</returns>
        public static EqGlobalEffect create(IGlobalEffectData data)
        {
            EqGlobalEffect eqge = s_pool.Fetch();
            // init must follow Fetch: a pooled instance stays marked disposed with zeroed timing
            // until init runs.
            eqge.init(data);
            return eqge;
        }

        /// <summary>
        /// Creates a new instance of the EqGlobalEffect
        /// </summary>
        /// <param name="pool">The pool it came from</param>
        private EqGlobalEffect(Pool<EqGlobalEffect> pool)
        {
            m_pool = pool;
        }

        /// <summary>
        /// Updates the persistent global effect while duration is fading in
        /// </summary>
        /// <param name="elapsedSeconds">Amount of time that has passed</param>
        public override void updateFadeIn(float elapsedSeconds)
        {
            var time = World.getElapsedTime();
            // Intensity rises linearly from 0 at the start time to Fraction at the fade-in end.
            // For example, FadeIn 2 and Fraction 0.8 give 0.2 at 0.5 s in. It reads the world
            // clock, not elapsedSeconds.
            var fade = ((time - m_startTime) / m_data.FadeIn) * m_data.Fraction;
            AudioManager.SetGameFilterIntensity(fade);
        }

        /// <summary>
        /// Updates the persistent global effect during duration
        /// </summary>
        /// <param name="elapsedSeconds">Amount of time that has passed</param>
        public override void updateDuration(float elapsedSeconds)
        {
            AudioManager.SetGameFilterIntensity(m_data.Fraction);
        }

        /// <summary>
        /// Updates the persistent global effect while duration is fading out
        /// </summary>
        /// <param name="elapsedSeconds">Amount of time that has passed</param>
        public override void updateFadeOut(float elapsedSeconds)
        {
            var time = World.getElapsedTime();
            // fade grows from 0 to Fraction across the fade-out, so the intensity falls from
            // Fraction to 0. For example, FadeOut 2 and Fraction 0.8 give 0.8 - 0.4 = 0.4 at 1 s
            // in.
            var fade = ((time - m_durationEndTime) / m_data.FadeOut) * m_data.Fraction;
            AudioManager.SetGameFilterIntensity(m_data.Fraction - fade);
        }

        /// <summary>
        /// Ends the persistent global effect
        /// </summary>
        public override void end()
        {
            AudioManager.SetGameFilterIntensity(0);
        }

        /// <summary>
        /// Releases all resources used by this EqGlobalEffect.
        /// </summary>
        /// <param name="disposing">Whether or not to release memory</param>
        protected override void Dispose(bool disposing)
        {
            // This is checked before base.Dispose sets IsDisposed, so the instance goes back to
            // the pool once per init. Calling base first would skip the release.
            if (!IsDisposed)
            {
                m_pool.Release(this);
            }
            base.Dispose(disposing);
        }
    }
}
