/*
 * Adds a SpriteBatch.Draw extension with a destination rectangle and tint that returns early for a
 * null or disposed texture before forwarding to the ordinary draw call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Rendering
{
    public static class SpriteBatchExtensions
    {
        // draws nothing for a missing or unloaded texture
        public static void Draw(this SpriteBatch spriteBatch, Texture2D texture, Rectangle destination, Color color)
        {
            if (texture == null || texture.IsDisposed)
            {
                return;
            }
            spriteBatch.Draw(texture, destination, color);
        }
    }
}
