using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace FENRELIX.Tests
{
    // One MonoGame Game with a real GraphicsDevice (under Xvfb), shared by every test in the "Graphics"
    // collection. The GL context belongs to the thread that made it, so all graphics work goes through Run,
    // which executes on that one thread. The asset managers are set up as App's constructor does:
    // a CustomContentManager rooted at "Content" inside a GameAssetManager handed to AssetManager. ContentManager
    // finds "Content" beside the test assembly: the game project's Content/, built fonts included, is copied into
    // the test output through the project reference.
    public sealed class GraphicsFixture : IDisposable
    {
        private readonly BlockingCollection<Action> m_work = new BlockingCollection<Action>();
        private readonly Thread m_thread;

        public Game Game { get; private set; }
        public GraphicsDevice GraphicsDevice { get; private set; }
        public CustomContentManager Content { get; private set; }
        public GameAssetManager Assets { get; private set; }

        public GraphicsFixture()
        {
            m_thread = new Thread(loop);
            // Background, so a graphics thread stuck in a test cannot keep the test process alive
            // after the run.
            m_thread.IsBackground = true;
            m_thread.Start();
            Run(delegate
            {
                Game = new Game();
                GraphicsDeviceManager graphics = new GraphicsDeviceManager(Game);
                graphics.PreferredBackBufferWidth = GUIConstants.SCREEN_WIDTH;
                graphics.PreferredBackBufferHeight = GUIConstants.SCREEN_HEIGHT;
                ((IGraphicsDeviceManager)graphics).CreateDevice();
                GraphicsDevice = Game.GraphicsDevice;

                Content = new CustomContentManager(Game.Services, "Content", "");
                Assets = new GameAssetManager(Content);
                AssetManager.initialize(Assets);
            });
        }

        private void loop()
        {
            // Blocks while the queue is empty and ends only after CompleteAdding, so every queued
            // action runs in order on this thread.
            foreach (Action action in m_work.GetConsumingEnumerable())
            {
                action();
            }
        }

        // Runs the action on the graphics thread and rethrows what it throws (assertions included).
        public void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                m_work.Add(delegate
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        // Caught rather than left to escape, which would end the graphics thread
                        // and leave the caller waiting forever; captured so Throw keeps the
                        // original stack trace.
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    // Set on both paths so Wait always returns.
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                error.Throw();
            }
        }

        public void Dispose()
        {
            Run(delegate
            {
                Game.Dispose();
            });
            // Only after the game is disposed on its own thread; this ends the loop so Join can
            // return.
            m_work.CompleteAdding();
            m_thread.Join();
        }
    }

    [CollectionDefinition("Graphics")]
    public class GraphicsCollection : ICollectionFixture<GraphicsFixture>
    {
    }
}
