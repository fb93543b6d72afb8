using Microsoft.Xna.Framework;
using FENRELIX.Code.Things;

namespace FENRELIX.Rendering
{
    // A light in the world, at a location or following a thing. LightComponent adds it to the
    // light map each frame.
    public class Light
    {
        public TextureHandle m_texture;
        public Vector2 m_location;
        public Thing m_thing;

        public float Scale { get; set; }
        public float Opacity { get; set; }
        // opacity gained per frame (30 a second) until the light is fully on
        public float FadeSpeed { get; set; }

        public Light(TextureHandle texture, Vector2 location, Thing thing)
        {
            m_texture = texture;
            m_location = location;
            m_thing = thing;
            Scale = 1f;
            Opacity = 1f;
            FadeSpeed = 0f;
        }

        public Vector2 getLocation()
        {
            return m_thing != null ? m_thing.getLocation() : m_location;
        }
    }
}
