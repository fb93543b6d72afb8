using System.Collections.Generic;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Rendering;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// One animated background used on some screens in the shell game.
    /// </summary>
    public class MenuBackground
    {        
        /// <summary>
        /// Owning screen; Draw reads the viewport size from its ScreenManager, so it must not be
        /// null.
        /// </summary>
        private MenuScreen m_menuScreen;
        protected List<Animation> m_animations = new List<Animation>();
        private List<GUIComponentImage> m_images = new List<GUIComponentImage>();
        private TextureHandle m_texture;
        private TextureHandle m_foreground;
        private Color m_color = Color.Black;

        /// <summary>
        /// Construct a background.
        /// </summary>
        public MenuBackground(MenuScreen menuScreen)
        {
            m_menuScreen = menuScreen;            
            LoadContent();
        }

        /// <summary>
        /// Load the content the first time this is used.
        /// </summary>
        public void LoadContent()
        {         
        }

        /// <summary>
        /// Unload the content when we leave the game.
        /// </summary>
        public void UnloadContent()
        {            
        }

        /// <summary>
        /// Updates this background and its animations.
        /// </summary>
        /// <param name="ticksPerSecond">The tick rate passed on to the animations.</param>
        public void update(float ticksPerSecond)
        {
            updateAnimations(ticksPerSecond);
        }

        /// <summary>
        /// Standard draw method.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch to draw with.</param>
        public void Draw(SpriteBatch spriteBatch)
        {            
            Viewport viewport = m_menuScreen.ScreenManager.GraphicsDevice.Viewport;
            Rectangle whole = new Rectangle(0, 0, viewport.Width, viewport.Height);
            // NonPremultiplied because m_color carries a straight alpha from setTransparency. In
            // Deferred mode later draws land on top, so the layers go fill colour, background
            // image, foreground, animations, then images.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            DrawManager.drawRectangle(spriteBatch, whole, m_color);

            if (!m_texture.IsNull)
            {
                spriteBatch.Draw(m_texture, whole, Color.White);
            }

            if (!m_foreground.IsNull)
            {
                spriteBatch.Draw(m_foreground, whole, Color.White);
            }

            foreach (Animation animation in m_animations)
            {
                animation.Draw(spriteBatch);
            }

            foreach (GUIComponentImage image in m_images)
            {
                image.Draw(spriteBatch);
            }

            spriteBatch.End();
        }       

        /// <summary>
        /// Generates a random background location.
        /// </summary>
        /// <returns>Random location on the screen.</returns>
        private Vector2 randBackgroundLocation()
        {
            // Random.Next excludes its upper bound, so x stays within 0..SCREEN_WIDTH-1 and y
            // within 0..SCREEN_HEIGHT-1.
            int rx = ScreenManager.Rand.Next(0, GUIConstants.SCREEN_WIDTH);
            int ry = ScreenManager.Rand.Next(0, GUIConstants.SCREEN_HEIGHT);
            return new Vector2(rx, ry);
        }

        /// <summary>
        /// Updates all animations.
        /// </summary>
        private void updateAnimations(float ticksPerSecond)
        {
            // Remove any expired animations.
            List<Animation> removalList = new List<Animation>();

            foreach (Animation animation in m_animations)
            {
                LifeStatus status = animation.update(ticksPerSecond);

                if (status == LifeStatus.DEAD)
                {
                    removalList.Add(animation);                    
                }
            }

            foreach (Animation animation in removalList)
            {
                m_animations.Remove(animation);
            }
        }

        /// <summary>
        /// A null name clears the background image so Draw skips it. Any other name is looked up
        /// under the Backgrounds folder.
        /// </summary>
        public void setImage(string name)
        {      
            if (name == null)
            {
                m_texture = TextureHandle.NULL;
                return;
            }

            m_texture = AssetManager.getTexture("Backgrounds\\" + name);
        }

        public void setColor(Color color)
        {
            m_color = color;
        }

        /// <summary>
        /// Replaces only the alpha of the current colour, so call setColor first. Example: 0.5 *
        /// 255 = 127.5, and the byte cast truncates it to 127.
        /// </summary>
        public void setTransparency(float transparencyFraction)
        {
            byte alpha = (byte)(transparencyFraction*255);
            m_color = new Color(m_color.R, m_color.G, m_color.B, alpha);
        }
    }
}
