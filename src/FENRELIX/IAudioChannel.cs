/*
 * Contract for a sound channel: id and name, playing state, a completion event carrying a string,
 * play, pause, resume and stop controls, and a per-frame update returning a flag.
 */
using System;
using Microsoft.Xna.Framework;
using Valvanix.MonoGame.Audio;

namespace FENRELIX
{
    public interface IAudioChannel : IDisposable
    {
        int Id { get; }
        string Name { get; }
        bool IsPlaying { get; }

        event Action<string> OnSoundDone;

        void play();
        void pause();
        void resume();
        void stop(AudioStopOptions options);
        bool update(GameTime gameTime);
    }
}
