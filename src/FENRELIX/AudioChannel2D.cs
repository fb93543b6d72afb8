/*
 * Wraps one Cue as a pooled IAudioChannel. create fetches an instance from a static pool and binds
 * the cue and id. play, pause, resume and stop forward to the cue, and update reports whether it
 * is still running. Dispose frees the cue and raises OnSoundDone once with the cue name. It then
 * returns the object to its pool through release, which subclasses override to clear their own
 * state.
 */
using System;
using Microsoft.Xna.Framework;
using Valvanix.MonoGame.Audio;

namespace FENRELIX
{
    public class AudioChannel2D : IAudioChannel
    {
        /// <summary>
        /// The factory passes the pool into each new instance so the instance knows where to return
        /// itself.
        /// </summary>
        private static readonly Pool<AudioChannel2D> s_pool = new Pool<AudioChannel2D>(p => new AudioChannel2D(p));

        /// <summary>
        /// Per-instance pool used by release; AudioChannel3D passes null here and releases through
        /// its own pool instead.
        /// </summary>
        private readonly Pool<AudioChannel2D> m_pool;
        protected Cue m_cue;

        public int Id { get; private set; }
        public string Name { get; private set; }

        public bool IsPlaying
        {
            get { return m_cue != null && m_cue.IsPlaying; }
        }

        public event Action<string> OnSoundDone;

        public static AudioChannel2D create(Cue cue, int id)
        {
            AudioChannel2D channel = s_pool.Fetch();
            channel.init(cue, id);
            return channel;
        }

        public static void logPoolStats()
        {
            s_pool.LogStats("AudioChannel2D");
        }

        protected AudioChannel2D(Pool<AudioChannel2D> pool)
        {
            m_pool = pool;
        }

        protected void init(Cue cue, int id)
        {
            m_cue = cue;
            Id = id;
            Name = cue.Name;
        }

        public virtual void play()
        {
            m_cue.Play();
        }

        public void pause()
        {
            m_cue.Pause();
        }

        public void resume()
        {
            m_cue.Resume();
        }

        public void stop(AudioStopOptions options)
        {
            m_cue.Stop(options);
        }

        // false once the cue has stopped, so that AudioManager releases the channel
        public virtual bool update(GameTime gameTime)
        {
            return !m_cue.IsStopped;
        }

        // the sound is done when its channel is released; listeners hear of it after the cue is gone
        public void Dispose()
        {
            // With the cue already gone, a second Dispose does nothing, so the channel is released
            // to the pool only once.
            if (m_cue == null)
            {
                return;
            }
            // Subscribers are detached before the cue is freed, so when the pool hands this object
            // out again, earlier listeners are not called for the next cue.
            Action<string> onSoundDone = OnSoundDone;
            OnSoundDone = null;
            m_cue.Dispose();
            m_cue = null;
            if (onSoundDone != null)
            {
                onSoundDone(Name);
            }
            // Released after the callback, so handlers still run while Name holds this cue's name.
            release();
        }

        protected virtual void release()
        {
            m_pool.Release(this);
        }
    }
}
