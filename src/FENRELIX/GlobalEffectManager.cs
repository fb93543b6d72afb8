/*
 * Keeps at most one bloom effect and one equalizer effect alive at a time. Each is fetched from
 * its pool on the first addEffect of that type, and later calls re-apply it, which restarts or
 * extends its timing. update advances both effects each frame and disposes any whose update
 * reports it finished, which returns it to its pool. reset ends and disposes both at once.
 */
namespace FENRELIX
{
    public static class GlobalEffectManager
    {
        // Effects
        private static BloomGlobalEffect m_bloomEffect;
        private static EqGlobalEffect m_eqEffect;

        /// <summary>
        /// Adds a new global effect to the manager
        /// </summary>
        /// <param name="effectData">The effect to add</param>
        public static void addEffect(IGlobalEffectData effectData)
        {
            switch (effectData.EffectType)
            {
                case GlobalEffectData.GlobalEffectType.BLOOM:
                    {
                        if (m_bloomEffect == null)
                        {
                            m_bloomEffect = BloomGlobalEffect.create(App.getFullscreenBloom(), effectData);
                        }
                        // An effect that is already live is reused, so the new effectData is
                        // ignored and the data from its first creation keeps driving it.
                        m_bloomEffect.apply();
                        break;
                    }
                case GlobalEffectData.GlobalEffectType.EQ:
                    {
                        if (m_eqEffect == null)
                        {
                            m_eqEffect = EqGlobalEffect.create(effectData);
                        }
                        m_eqEffect.apply();
                        break;
                    }
            }
        }

        #region Update Logic

        /// <summary>
        /// Updates the global effect manager
        /// </summary>
        /// <param name="elapsedSeconds">Amount of time that has passed</param>
        public static void update(float elapsedSeconds)
        {

            if (m_bloomEffect != null && m_bloomEffect.update(elapsedSeconds))
            {
                // Dispose hands the instance back to its pool, so the field is cleared to avoid
                // touching an object that may be reused elsewhere.
                m_bloomEffect.Dispose();
                m_bloomEffect = null;
            }
            if (m_eqEffect != null && m_eqEffect.update(elapsedSeconds))
            {
                m_eqEffect.Dispose();
                m_eqEffect = null;
            }
        }

        /// <summary>
        /// Resets all fields on the global effect manager
        /// </summary>
        public static void reset()
        {
            if (m_bloomEffect != null)
            {
                // end is called directly because reset skips the fade-out, so the original bloom
                // settings are restored before disposal.
                m_bloomEffect.end();
                m_bloomEffect.Dispose();
            }
            m_bloomEffect = null;
            
            if (m_eqEffect != null)
            {
                m_eqEffect.end();
                m_eqEffect.Dispose();
            }
            m_eqEffect = null;
        }


        #endregion
    }
}
