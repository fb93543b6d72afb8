// Stands in for a sound category of Valvanix.MonoGame.Audio (not available): it holds its volume.
namespace Valvanix.MonoGame.Audio
{
    public class AudioCategory
    {
        private float m_volume = 1f;

        public void SetVolume(float volume)
        {
            m_volume = volume;
        }
    }
}
