using System.Linq;

using FENRELIX.Rendering;

namespace FENRELIX
{
    /// <summary>
    /// Global effect that tweens the Bloom value
    /// </summary>
    public sealed class BloomGlobalEffect : GlobalEffect
    {
        #region Fields

        // Pooling
        private static Pool<BloomGlobalEffect> s_pool;
        /// <summary>
        /// Each instance holds its pool so Dispose can return it there.
        /// </summary>
        private Pool<BloomGlobalEffect> m_pool;

        // Effect
        private BloomComponent m_bloom;
        private BloomSettings m_targetSettings;
        /// <summary>
        /// Captured at init and restored by the fade-out and by end.
        /// </summary>
        private BloomSettings m_originalSettings;
        /// <summary>
        /// Set once the fade-out lerp has begun, so it is only started once per fade-out.
        /// </summary>
        private bool m_fadingOut;

        #endregion

        #region Initialization

        /// <summary>
        /// Static Constructor for BloomGlobalEffect
        /// </summary>
        static BloomGlobalEffect()
        {
            // Runs once per type, so the pool is registered with PoolManager a single time.
            s_pool = new Pool<BloomGlobalEffect>(p => new BloomGlobalEffect(p));
            PoolManager.add(s_pool);
        }

        /// <summary>
        /// Creates a new instance of the BloomGlobalEffect class
        /// </summary>
        /// <param name="data">The global effect data</param>
        /// <returns>The BloomGlobalEffect</returns>
        public static BloomGlobalEffect create(BloomComponent bloom, IGlobalEffectData data)
        {
            // A fetched instance may be a reused one; init overwrites every per-use field before
            // it is handed out.
            BloomGlobalEffect bge = s_pool.Fetch();
            bge.init(bloom, data);
            return bge;
        }
        
        /// <summary>
        /// Creates a new instance of the BloomGlobalEffect
        /// </summary>
        /// <param name="pool">The pool it came from</param>
        public BloomGlobalEffect(Pool<BloomGlobalEffect> pool)
        {
            m_pool = pool;
        }

        /// <summary>
        /// Initializes the BloomGlobalEffect instance
        /// </summary>
        /// <param name="data">The global effect data</param>
        public void init(BloomComponent bloom, IGlobalEffectData data)
        {
            // Base init must run first because m_data is read on the following lines.
            init(data);
            m_bloom = bloom;
            m_targetSettings = BloomSettings.getSettings(m_data.Setting);
            // This is the bloom's target settings at init time, not its current blend, so a
            // mid-tween bloom is restored to where it was heading.
            m_originalSettings = bloom.getTargetSettings();
        }

        #endregion

        /// <summary>
        /// Applies the global effect
        /// </summary>
        public override void start()
        {
            m_bloom.lerpSettings(m_targetSettings, m_data.FadeIn);
            m_fadingOut = false;
        }

        /// <summary>
        /// Updates the persistent global effect
        /// </summary>
        /// <param name="elapsedSeconds">Amount of time that has passed</param>
        public override void updateDuration(float elapsedSeconds)
        {
            // Clearing the flag lets a later fade-out phase start a fresh lerp back to the
            // original settings.
            m_fadingOut = false;
        }

        /// <summary>
        /// Updates the persistent global effect
        /// </summary>
        /// <param name="elapsedSeconds">Amount of time that has passed</param>
        public override void updateFadeIn(float elapsedSeconds)
        {
            m_fadingOut = false;
        }

        /// <summary>
        /// Updates the persistent global effect, fading out
        /// </summary>
        /// <param name="elapsedSeconds">Amount of time that has passed</param>
        public override void updateFadeOut(float elapsedSeconds)
        {
            // Called on every fade-out update; without the flag a new lerp would be started on
            // each call.
            if (!m_fadingOut)
            {
                m_bloom.lerpSettings(m_originalSettings, m_data.FadeOut);
                m_fadingOut = true;
            }
        }

        /// <summary>
        /// Ends the persistent global effect
        /// </summary>
        public override void end()
        {
            // Snaps to the original settings however far the fade-out lerp has progressed.
            m_bloom.changeSettings(m_originalSettings);
        }

        /// <summary>
        /// Releases all resources used by this BloomGlobalEffect.
        /// </summary>
        /// <param name="disposing">Whether or not to release memory</param>
        protected override void Dispose(bool disposing)
        {
            // The guard keeps a repeated Dispose from releasing the same instance into the pool
            // twice.
            if (!IsDisposed)
            {
                m_pool.Release(this);
            }
            base.Dispose(disposing);
        }

    }
}
