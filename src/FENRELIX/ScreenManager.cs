/*
 * Runs the stack of game screens as a MonoGame component. Each Update snapshots the stack and
 * walks it from the top, passing down whether a higher screen already took input and whether a
 * non-popup covers the screens below. Draw then goes bottom to top, skips Hidden screens and
 * overlays subtitles last. The static elapsed time, frame count and instance let other code read
 * timing and fade the screen without holding a reference.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;
using FENRELIX.Rendering;

namespace FENRELIX
{
    // The stack of screens: the top screen that has focus gets the input, all are drawn from the bottom up.
    public class ScreenManager : DrawableGameComponent
    {
        /// <summary>
        /// Set by the constructor, so the static helpers use the most recently constructed manager.
        /// </summary>
        private static ScreenManager s_instance;
        private static Random s_rand = new Random();
        private static float s_elapsedTime;
        private static int s_frame;

        private List<GameScreen> m_screens = new List<GameScreen>();
        /// <summary>
        /// A copy of m_screens made each Update and consumed from its end, so screens can add or
        /// remove screens while they are being updated.
        /// </summary>
        private List<GameScreen> m_screensToUpdate = new List<GameScreen>();
        private InputHandler m_input = new InputHandler(PlayerIndex.One);
        private RenderTargetManager m_renderTargetManager;
        private CustomContentManager m_contentManager;
        private Texture2D m_blankTexture;
        private bool m_isInitialized;

        public SpriteBatch SpriteBatch { get; private set; }

        public static bool CheckSignOut { get; set; }

        public static Random Rand
        {
            get { return s_rand; }
        }

        public ScreenManager(Game game, RenderTargetManager renderTargetManager, CustomContentManager contentManager)
            : base(game)
        {
            s_instance = this;
            m_renderTargetManager = renderTargetManager;
            m_contentManager = contentManager;

            // Registers a cursor for player one when the manager is constructed.
            CursorManager.addCursor(new Cursor(PlayerIndex.One));
        }

        public override void Initialize()
        {
            base.Initialize();
            // base.Initialize runs LoadContent for the screens already present; only after that do
            // AddScreen and RemoveScreen load and unload content themselves, so no screen loads
            // twice.
            m_isInitialized = true;
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            // A 1×1 white pixel that FadeBackBufferToBlack stretches over the viewport and tints.
            m_blankTexture = new Texture2D(GraphicsDevice, 1, 1);
            m_blankTexture.SetData(new Color[] { Color.White });

            foreach (GameScreen screen in m_screens)
            {
                screen.LoadContent();
            }
        }

        protected override void UnloadContent()
        {
            foreach (GameScreen screen in m_screens)
            {
                screen.UnloadContent();
            }
        }

        public override void Update(GameTime gameTime)
        {
            s_elapsedTime = (float)gameTime.TotalGameTime.TotalSeconds;
            s_frame++;

            m_input.handleInput();
            Subtitles.update(gameTime);

            // Screens added during this frame get their first update next frame.
            m_screensToUpdate.Clear();
            m_screensToUpdate.AddRange(m_screens);

            // When the game window is not active, every screen is told another has focus, none
            // gets input, and PlayerManager input is skipped.
            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            if (!otherScreenHasFocus)
            {
                PlayerManager.handleInput();
            }

            while (m_screensToUpdate.Count > 0)
            {
                // Taking from the end visits the top screen first.
                GameScreen screen = m_screensToUpdate[m_screensToUpdate.Count - 1];
                m_screensToUpdate.RemoveAt(m_screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Only the first screen from the top that is transitioning on or active handles
                // input, and every screen below it then sees otherScreenHasFocus. A popup leaves
                // coveredByOtherScreen unchanged, so the screen beneath a popup still counts as
                // uncovered.
                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(m_input);
                        otherScreenHasFocus = true;
                    }

                    if (!screen.IsPopup)
                    {
                        coveredByOtherScreen = true;
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (GameScreen screen in m_screens)
            {
                if (screen.ScreenState == ScreenState.Hidden)
                {
                    continue;
                }

                screen.Draw(gameTime);
            }

            // Subtitles are drawn after every screen so they sit over all of them.
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            Subtitles.draw(SpriteBatch);
            SpriteBatch.End();
        }

        public void AddScreen(GameScreen screen)
        {
            AddScreen(screen, true);
        }

        // onTop false puts the screen under every screen already on the stack.
        public void AddScreen(GameScreen screen, bool onTop)
        {
            screen.ScreenManager = this;
            screen.IsExiting = false;

            if (m_isInitialized)
            {
                screen.LoadContent();
            }

            if (onTop)
            {
                m_screens.Add(screen);
            }
            else
            {
                m_screens.Insert(0, screen);
            }
        }

        public void RemoveScreen(GameScreen screen)
        {
            if (m_isInitialized)
            {
                screen.UnloadContent();
            }

            m_screens.Remove(screen);
            // Dropping it from the snapshot as well means a screen removed during Update is not
            // updated later in the same frame.
            m_screensToUpdate.Remove(screen);
        }

        // name is the full type name, as typeof(X).ToString() gives it.
        public bool hasScreen(string name)
        {
            foreach (GameScreen screen in m_screens)
            {
                // The full type name must match exactly, so a subclass of the named type does not
                // count.
                if (screen.GetType().ToString() == name)
                {
                    return true;
                }
            }

            return false;
        }

        public void onControlSchemeChanged()
        {
            foreach (GameScreen screen in m_screens)
            {
                screen.onControlSchemeChanged();
            }
        }

        public void onResize()
        {
            foreach (GameScreen screen in m_screens)
            {
                // Only MenuScreen instances rescale; other screens are left as they are.
                MenuScreen menu = screen as MenuScreen;
                if (menu != null)
                {
                    menu.scaleForResolution();
                }
            }
        }

        // Draws a black rectangle over the viewport; alpha 255 is fully black.
        public static void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = s_instance.GraphicsDevice.Viewport;

            s_instance.SpriteBatch.Begin();
            // Black has zero colour channels, so under Begin's default alpha blending the alpha
            // alone darkens the scene: 128 roughly halves its brightness.
            s_instance.SpriteBatch.Draw(s_instance.m_blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), new Color(0, 0, 0, alpha));
            s_instance.SpriteBatch.End();
        }

        // Seconds of game time, as of this frame's update; runs while the world is paused.
        public static float getElapsedTime()
        {
            return s_elapsedTime;
        }

        public static bool isTimePast(float time)
        {
            // Strictly greater, so a time equal to the current elapsed time is not yet past.
            return s_elapsedTime > time;
        }

        public static int getFrame()
        {
            // Counts Update calls, not drawn frames.
            return s_frame;
        }
    }
}
