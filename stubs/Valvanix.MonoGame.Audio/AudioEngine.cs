// Stands in for the sound engine of Valvanix.MonoGame.Audio, the game maker's XACT-style audio
// library (not available). It reads no settings file and plays nothing; its categories and
// global variables hold the values set on them.
using System;
using System.Collections.Generic;

namespace Valvanix.MonoGame.Audio
{
    public class AudioEngine : IDisposable
    {
        private readonly Dictionary<string, AudioCategory> m_categories = new Dictionary<string, AudioCategory>();
        private readonly Dictionary<string, float> m_globalVariables = new Dictionary<string, float>();

        public AudioEngine(string settingsFile)
        {
        }

        public AudioCategory GetCategory(string name)
        {
            AudioCategory category;
            if (!m_categories.TryGetValue(name, out category))
            {
                category = new AudioCategory();
                m_categories.Add(name, category);
            }
            return category;
        }

        public void SetGlobalVariable(string name, float value)
        {
            m_globalVariables[name] = value;
        }

        public void Update()
        {
        }

        public void Dispose()
        {
            m_categories.Clear();
            m_globalVariables.Clear();
        }
    }
}
