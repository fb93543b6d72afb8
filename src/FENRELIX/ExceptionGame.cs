using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
    // The crash screen that App.Run falls back to: it shows the exception until a key is pressed.
    public class ExceptionGame : Game
    {
        private Exception m_exception;
        private SpriteBatch m_spriteBatch;
        private SpriteFont m_font;

        public ExceptionGame(Exception exception)
        {
            m_exception = exception;
            // App's disposed device leaves its GL context in a list that the next run loop deletes, when its display is
            // already closed (a crash in GraphicsDevice.DisposeContexts): this screen ends the process, so let it go as it is.
            ((List<IntPtr>)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
        }

        protected override void LoadContent()
        {
            m_spriteBatch = new SpriteBatch(GraphicsDevice);
            try
            {
                m_font = Content.Load<SpriteFont>(CustomContentManager.ConvertWinPath(Fonts.DEBUG));
            }
            catch (Exception)
            {
                m_font = null;
            }
        }

        protected override void Update(GameTime gameTime)
        {
            if (Keyboard.GetState().GetPressedKeys().Length > 0 || GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
            {
                Exit();
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.DarkRed);
            if (m_font != null)
            {
                m_spriteBatch.Begin();
                m_spriteBatch.DrawString(m_font, "FENRELIX has crashed. Press any key to exit.\n\n" + m_exception, new Vector2(20, 20), Color.White);
                m_spriteBatch.End();
            }
            base.Draw(gameTime);
        }
    }
}
