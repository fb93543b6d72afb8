// Stands in for a wave bank of Valvanix.MonoGame.Audio (not available): it reads no file.
using System;

namespace Valvanix.MonoGame.Audio
{
    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine audioEngine, string waveBankFile)
        {
        }

        public WaveBank(AudioEngine audioEngine, string streamingWaveBankFile, int offset, short packetSize)
        {
        }

        public void Dispose()
        {
        }
    }
}
