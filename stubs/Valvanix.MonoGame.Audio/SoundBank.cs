// Stands in for a sound bank of Valvanix.MonoGame.Audio (not available): it reads no file and
// hands out a silent cue for every name.
using System;

namespace Valvanix.MonoGame.Audio
{
    public class SoundBank : IDisposable
    {
        public SoundBank(AudioEngine audioEngine, string soundBankFile)
        {
        }

        public Cue GetCue(string name)
        {
            return new Cue(name);
        }

        public void Dispose()
        {
        }
    }
}
