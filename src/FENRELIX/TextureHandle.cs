/*
 * Pairs a texture with an AtlasMap, so width, height, source rectangle and origin come from the
 * map's answer for that texture rather than from the texture itself. The handle converts
 * implicitly to its Texture2D.
 */
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    public struct TextureHandle
    {
        /// <summary>
        /// The default value has both fields null, so IsNull is true and the implicit conversion
        /// gives null.
        /// </summary>
        public static readonly TextureHandle NULL = new TextureHandle();

        private Texture2D m_texture;
        private AtlasMap m_map;

        public TextureHandle(Texture2D texture, AtlasMap map)
        {
            m_texture = texture;
            m_map = map;
        }

        public Texture2D Texture
        {
            get { return m_texture; }
        }

        public bool IsNull
        {
            get { return m_texture == null; }
        }

        public int Width
        {
            get { return m_map.getWidth(m_texture); }
        }

        public int Height
        {
            get { return m_map.getHeight(m_texture); }
        }

        public Rectangle SourceRectangle
        {
            get { return m_map.getSourceRect(m_texture); }
        }

        public Vector2 Origin
        {
            get { return new Vector2(m_map.Origin.X, m_map.Origin.Y); }
        }

        public Vector2 getCenter()
        {
            // Division is in float, so odd sizes land on half pixels: a width of 33 gives 16.5.
            return new Vector2(Width / 2f, Height / 2f);
        }

        public static implicit operator Texture2D(TextureHandle handle)
        {
            return handle.m_texture;
        }
    }
}
