/*
 * A debug overlay: Update rolls the count of Draw calls into m_frameRate once per second of game
 * time. Draw counts itself and writes the rate and RenderBufferMem as a shadowed line.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI;

namespace FENRELIX.Rendering
{
    // Frames drawn in the last second and the memory of the render targets, at the top left.
    public class FrameRateCounter : DrawableGameComponent
    {
        SpriteBatch m_spriteBatch;
        SpriteFont m_font;
        StringBuilder m_text = new StringBuilder(64);
        TimeSpan m_elapsed = TimeSpan.Zero;
        int m_frameCounter;
        int m_frameRate;

        // bytes
        public int RenderBufferMem { get; set; }

        public FrameRateCounter(Game game)
            : base(game)
        {
        }

        protected override void LoadContent()
        {
            m_spriteBatch = new SpriteBatch(GraphicsDevice);
            m_font = AssetManager.getFont(Fonts.DEBUG);
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            m_elapsed += gameTime.ElapsedGameTime;
            if (m_elapsed >= TimeSpan.FromSeconds(1))
            {
                // Subtracting keeps the overshoot, so 1.02 seconds leaves 0.02 toward the next
                // second instead of dropping it.
                m_elapsed -= TimeSpan.FromSeconds(1);
                m_frameRate = m_frameCounter;
                m_frameCounter = 0;
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Counted before the font check, so frames are counted even when nothing can be
            // written.
            m_frameCounter++;
            if (m_font == null)
            {
                return;
            }
            m_text.Clear();
            m_text.Append("fps: ").Append(m_frameRate);
            // Integer division truncates to whole megabytes, so 3.9 MB shows as 3.
            m_text.Append("  render targets: ").Append(RenderBufferMem / (1024 * 1024)).Append(" MB");

            m_spriteBatch.Begin();
            // A black copy one pixel down and to the right serves as a shadow under the white
            // text.
            m_spriteBatch.DrawString(m_font, m_text, new Vector2(33, 33), Color.Black);
            m_spriteBatch.DrawString(m_font, m_text, new Vector2(32, 32), Color.White);
            m_spriteBatch.End();
        }
    }
}
