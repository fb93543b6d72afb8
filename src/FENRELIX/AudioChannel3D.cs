/*
 * Adds positional sound to the 2D channel by keeping a source thing and a listener thing. Their
 * map locations are placed on the XZ plane and applied to the cue as listener and emitter
 * positions, once before play and again on every update while the cue runs. It has its own pool,
 * and release clears both thing references before returning the instance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using FENRELIX.Code.Things;
using Cue = Valvanix.MonoGame.Audio.Cue;

namespace FENRELIX
{
    public class AudioChannel3D : AudioChannel2D
    {
        private static readonly Pool<AudioChannel3D> s_pool = new Pool<AudioChannel3D>(p => new AudioChannel3D(p));

        private readonly Pool<AudioChannel3D> m_pool;
        /// <summary>
        /// Listener and emitter are reused on every update instead of being allocated per frame.
        /// </summary>
        private readonly AudioListener m_listener = new AudioListener();
        private readonly AudioEmitter m_emitter = new AudioEmitter();
        private Thing m_listenerThing;

        public Thing Source { get; private set; }

        public static AudioChannel3D create(Cue cue, Thing source, Thing listener, int id)
        {
            AudioChannel3D channel = s_pool.Fetch();
            channel.init(cue, id);
            channel.Source = source;
            channel.m_listenerThing = listener;
            return channel;
        }

        public new static void logPoolStats()
        {
            s_pool.LogStats("AudioChannel3D");
        }

        /// <summary>
        /// The base pool is null because release is overridden and returns the instance to m_pool.
        /// </summary>
        private AudioChannel3D(Pool<AudioChannel3D> pool) : base(null)
        {
            m_pool = pool;
        }

        private static Vector3 getPosition(Thing thing)
        {
            // Map Y becomes Z at height 0; for example location (3, 7) becomes (3, 0, 7).
            Vector2 location = thing.getLocation();
            return new Vector3(location.X, 0, location.Y);
        }

        private void apply3D()
        {
            m_listener.Position = getPosition(m_listenerThing);
            m_emitter.Position = getPosition(Source);
            m_cue.Apply3D(m_listener, m_emitter);
        }

        public override void play()
        {
            apply3D();
            base.play();
        }

        public override bool update(GameTime gameTime)
        {
            // Once the cue has stopped, positions are not applied and false is returned so the
            // channel is released.
            if (!base.update(gameTime))
            {
                return false;
            }
            apply3D();
            return true;
        }

        protected override void release()
        {
            // Cleared so a pooled channel keeps no things alive between uses.
            Source = null;
            m_listenerThing = null;
            m_pool.Release(this);
        }
    }
}
