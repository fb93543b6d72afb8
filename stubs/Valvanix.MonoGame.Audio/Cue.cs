// Stands in for a cue of Valvanix.MonoGame.Audio (not available). It has no sound data and plays
// nothing, but it moves between playing, paused and stopped like a real cue: once played it is
// done after SILENT_LENGTH seconds of playing time (time spent paused does not count).
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Audio;

namespace Valvanix.MonoGame.Audio
{
    public class Cue : IDisposable
    {
        public const double SILENT_LENGTH = 2.0;

        private enum State
        {
            Prepared,
            Playing,
            Paused,
            Stopped
        }

        private State m_state;
        private readonly Stopwatch m_playTime = new Stopwatch();

        public string Name { get; private set; }

        public bool IsPlaying
        {
            get { return getState() == State.Playing; }
        }

        public bool IsStopped
        {
            get { return getState() == State.Stopped; }
        }

        internal Cue(string name)
        {
            Name = name;
            m_state = State.Prepared;
        }

        private State getState()
        {
            if (m_state == State.Playing && m_playTime.Elapsed.TotalSeconds >= SILENT_LENGTH)
            {
                m_playTime.Stop();
                m_state = State.Stopped;
            }
            return m_state;
        }

        public void Play()
        {
            if (m_state == State.Prepared)
            {
                m_state = State.Playing;
                m_playTime.Start();
            }
        }

        public void Pause()
        {
            if (getState() == State.Playing)
            {
                m_playTime.Stop();
                m_state = State.Paused;
            }
        }

        public void Resume()
        {
            if (m_state == State.Paused)
            {
                m_playTime.Start();
                m_state = State.Playing;
            }
        }

        public void Stop(AudioStopOptions options)
        {
            m_playTime.Stop();
            m_state = State.Stopped;
        }

        public void Apply3D(AudioListener listener, AudioEmitter emitter)
        {
        }

        public void Dispose()
        {
            Stop(AudioStopOptions.Immediate);
        }
    }
}
