#if WIN8METRO || WINDOWS || WINDOWS_UAP || NACL || OUYA || ANDROID
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using FENRELIX.Code.GUI;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;
using FENRELIX.Rendering;
using System.Collections.Generic;

using System.Diagnostics;

namespace FENRELIX
{
    public class App : Game
    {
        public const string STORAGE_TITLE_NAME = "Bastion";

        public const long OFFER_ID = 6359376681538420737;

        /// <summary>
        /// Sorry about this singleton. It is kind of an abuse
        /// device for setting values in events. Really wishing for friend yet.
        /// </summary>
        public static App SingletonApp;

        private GraphicsDeviceManager m_graphics;
        private StorageDevice m_storageDevice;

        private bool m_captureNextFrame = false;

        // variables for when we request a resize
        // and are waiting for the graphicsdevice to initialize.
        private Viewport m_fullViewport;
        private Viewport m_viewport;
        private bool m_requestResize = false;
        private int m_requestScreenWidth = 0;
        private int m_requestScreenHeight = 0;

        public FrameRateCounter Counter { get; private set; }
        public LightComponent LightComponent { get; private set; }
        public RainComponent BackgroundFlyers { get; private set; }
        public RainComponent ForegroundFlyers { get; private set; }

        Dictionary<BloomLayer, BloomComponent> m_bloomComponents;

        public BloomComponent FullscreenBloom
        {
            get
            {
                BloomComponent bloom = null;
                m_bloomComponents.TryGetValue(BloomLayer.Fullscreen, out bloom);
                return bloom;
            }
        }

        public RenderTargetManager RenderTargetManager { get; private set; }

        public ScreenManager ScreenManager { get; private set; }

        public List<MultiSampleType> AntiAliasCaps { get; private set; }

        public MultiSampleType AntiAlias { get; private set; }

        public long Time { get; private set; }

        public static GUIComponentAnimation SaveAnim
        {
            get;
            set;
        }

        public static int m_defaultScreenWidth = GUIConstants.SCREEN_WIDTH;
        public static int m_defaultScreenHeight = GUIConstants.SCREEN_HEIGHT;

        public enum BloomLayer
        {
            Background,
            Terrain,
            Fullscreen
        }
        public StorageContainer StorageContainer
        {
            get
            {
                return m_storageDevice.OpenContainer(STORAGE_TITLE_NAME);
            }
        }

        // WINDOWS ONLY: Due to bugs in monogame & how steam launches the app,
        // we must use hardcoded size in order to go fullscreen.
        static int m_commandLineX = 0;
        static int m_commandLineY = 0;
        static bool m_commandLineWindowed = false;
        static bool m_commandLineNoBorder = false;
        public static bool m_commandLineNoFixedTimeStep = false;
        public static float m_commandLineDeadZone = 0;

        static bool m_commandLineKioskMode = false;

        public static string getUserDataPath()
        {
            string path = null;

            // Platform determination that works on Windows Mono and FNA
            // Win and Lin use the same method in FNA
            string platform = SDL2.SDL.SDL_GetPlatform();

            if (platform.Equals("Windows"))
            {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Saved Games"), STORAGE_TITLE_NAME);
            }
            else if (platform.Equals("Linux"))
            {
                //old data (if it exists) saved here:
                string oldPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".ElvoBex", STORAGE_TITLE_NAME);

                //new data now saved here:
                path = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
                if (string.IsNullOrEmpty(path))
                {
                    //XDG_DATA_HOME not found, default to ~/.local/share/Bastion
                    path = Environment.GetEnvironmentVariable("HOME");
                    if (string.IsNullOrEmpty(path))
                    {
                        return ".";
                    }
                    path = Path.Combine(path, ".local/share");
                }
                path = Path.Combine(path, STORAGE_TITLE_NAME);

                //migrate data from the old location
                if (Directory.Exists(oldPath) && !Directory.Exists(path))
                {
                    Console.WriteLine("Migrating...");
                    CopyDirectory(oldPath, path);
                }
            }
            else if (platform.Equals("Mac OS X"))
            {
                //soft-coded for Linux-esque setup for consistency.
                path = Environment.GetEnvironmentVariable("HOME");
                if (string.IsNullOrEmpty(path))
                {
                    return ".";
                }
                path = Path.Combine(path, "Library/Application Support/com.wb.bastion");
            }
            else
            {
                // Some other platform?
                throw new NotSupportedException("Unhandled SDL2 platform!");
            }

            return path;
        }

        static void CopyDirectory(string oldPath, string newPath)
        {
            Console.WriteLine("Copying directory " + oldPath + " to " + newPath + "...");
            Directory.CreateDirectory(newPath);

            DirectoryInfo oldDirectory = new DirectoryInfo(oldPath);

            DirectoryInfo[] dirs = oldDirectory.GetDirectories();
            foreach (FileInfo fi in oldDirectory.GetFiles())
            {
                Console.Write("\tCopying file " + fi.Name + "...");
                fi.CopyTo(Path.Combine(newPath, fi.Name), false);
                Console.WriteLine(" Done!");
            }

            foreach (DirectoryInfo di in dirs)
            {
                CopyDirectory(di.FullName, Path.Combine(newPath, di.Name));
            }
            Console.WriteLine("Done!");
        }

        private static string GetDefaultBrowserPath()
        {
            string urlAssociation = @"http\shell\open\command";
            var browserPathKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(urlAssociation, false);
            return StringToPath((string)browserPathKey.GetValue(null, null));
        }

        public static void OpenUrl(string sUrl)
        {
            string platformStoreID = "GOG";
            if (sUrl.Contains("studio.example"))
            {
                sUrl = string.Format("{0}?utm_source=inGame&utm_medium={1}&utm_campaign={2}&utm_content={3}", sUrl, platformStoreID, STORAGE_TITLE_NAME, Localization.Lang);
            }

            try
            {
                Process.Start(new ProcessStartInfo(sUrl) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
        }

        static string StringToPath(string str)
        {
            char delimiter = ' ';
            int startIdx = 0;
            if (str[0] == '"')
            {
                delimiter = '"';
                startIdx = 1;
            }

            for (int i = 1; i < str.Length; ++i)
            {
                if (str[i] == delimiter)
                {
                    return str.Substring(startIdx, i - startIdx);
                }
            }

            return str;
        }

        public App()
        {
            m_defaultScreenWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
            m_defaultScreenHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
            setLetterBoxViewports(m_defaultScreenWidth, m_defaultScreenHeight);

            ConfigOptions.setMachineOptions(Environment.MachineName);
            ConfigOptions.setReleaseOptions();
            ConfigOptions.setShipOptions();

            m_graphics = new GraphicsDeviceManager(this);

            // intialize a default screen size.
            m_graphics.PreferredBackBufferWidth = FENRELIX.Code.GUI.GUIConstants.SCREEN_WIDTH;
            m_graphics.PreferredBackBufferHeight = FENRELIX.Code.GUI.GUIConstants.SCREEN_HEIGHT;

            // Disabling MSAA for now.  Uses up a lot of video memory
            m_graphics.PreferMultiSampling = false;

            // For FPS management
            m_graphics.SynchronizeWithVerticalRetrace = true;
            IsFixedTimeStep = !m_commandLineNoFixedTimeStep;

            Window.IsBorderless = m_commandLineNoBorder;

            m_graphics.IsFullScreen = (Boolean)ConfigOptions.FullScreen && !m_commandLineWindowed;

            // added to prepare graphics after setting up.
            m_graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(PreparingGraphicsDeviceSettings);

            ConfigOptions.detectGraphicsCaps();

            string layout = "";
            if (m_defaultScreenHeight <= 900)
            {
                layout = "720p";
            }

            CustomContentManager contentManager = new CustomContentManager(Services, "Content", layout);
            base.Content = contentManager;

            GameAssetManager assetManager = new GameAssetManager(contentManager);
            assetManager.setContentManager(new CustomContentManager(Services, "Content", layout), CMID.LEVEL);
            assetManager.setContentManager(new CustomContentManager(Services, "Content", layout), CMID.WEAPON_LOADOUT);
            assetManager.setContentManager(new CustomContentManager(Services, "Content", layout), CMID.DEV);
            assetManager.setCurrentContentManager(CMID.BASE);

            AssetManager.initialize(assetManager);

            RenderTargetManager = new RenderTargetManager();

            ScreenManager = new ScreenManager(this, RenderTargetManager, contentManager);
            Components.Add(ScreenManager);

            LightComponent = new LightComponent(this, RenderTargetManager);
            Components.Add(LightComponent);

            BackgroundFlyers = new RainComponent(this);
            Components.Add(BackgroundFlyers);

            ForegroundFlyers = new RainComponent(this);
            Components.Add(ForegroundFlyers);

            m_bloomComponents = new Dictionary<BloomLayer, BloomComponent>();

            m_bloomComponents[BloomLayer.Fullscreen] = createBloomComponent(GUIConstants.DefaultBloom, "fullscreen", Debug.KeyModifier.Control, Keys.B);
            Components.Add(FullscreenBloom);

            Counter = new FrameRateCounter(this);
            Counter.Visible = (bool)ConfigOptions.ShowFPS;
            Components.Add(Counter);

            GameConsole gameConsole = new GameConsole(this);
            Services.AddService(typeof(IGameConsole), gameConsole);
            Components.Add(gameConsole);

            Time = System.DateTime.UtcNow.ToFileTimeUtc();

            AntiAliasCaps = new List<MultiSampleType>();
            AntiAliasCaps.Add(MultiSampleType.None);
        }

        private void PreparingGraphicsDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            PresentationParameters pp = e.GraphicsDeviceInformation.PresentationParameters;
            SurfaceFormat format = e.GraphicsDeviceInformation.Adapter.CurrentDisplayMode.Format;

            AntiAliasCaps.Clear();
            AntiAliasCaps.Add(MultiSampleType.None);
            AntiAliasCaps.Add(MultiSampleType.FourSamples);
            AntiAliasCaps.Add(MultiSampleType.TwoSamples);

            pp.RenderTargetUsage = RenderTargetUsage.PreserveContents;
        }

        public BloomComponent createBloomComponent(BloomSettings settings, string name, Debug.KeyModifier mod, Keys key)
        {
            BloomComponent bloom = new BloomComponent(this, settings, RenderTargetManager);
            Debug.registerDebugKey(mod, key, () => { bloom.cycleBloomSettings(); });

            return bloom;
        }

        private void setLetterBoxViewports(int width, int height)
        {
            m_fullViewport.Width = width;
            m_fullViewport.Height = height;
            m_fullViewport.X = 0;
            m_fullViewport.Y = 0;
            if (width * GUIConstants.NATIVE_SCREEN_HEIGHT > height * GUIConstants.NATIVE_SCREEN_WIDTH)
            {
                m_viewport.Width = height * GUIConstants.NATIVE_SCREEN_WIDTH / GUIConstants.NATIVE_SCREEN_HEIGHT;
                m_viewport.Height = height;
                m_viewport.X = (width - m_viewport.Width) / 2;
                m_viewport.Y = 0;
            }
            else
            {
                m_viewport.Width = width;
                m_viewport.Height = width * GUIConstants.NATIVE_SCREEN_HEIGHT / GUIConstants.NATIVE_SCREEN_WIDTH;
                m_viewport.X = 0;
                m_viewport.Y = (height - m_viewport.Height) / 2;
            }
        }

        public void requestResize(int width, int height)
        {
            m_requestResize = true;
            m_requestScreenWidth = width;
            m_requestScreenHeight = height;
        }

        internal void resize(int width, int height, bool fixupSize = false)
        {
            setLetterBoxViewports(width, height);
            int viewportWidth = m_viewport.Width;
            int viewportHeight = m_viewport.Height;

            GUIConstants.resize(viewportWidth, viewportHeight);
            foreach (var bloom in m_bloomComponents.Values)
            {
                bloom.preResolutionChange();
            }

            if (!fixupSize)
            {
                m_graphics.PreferredBackBufferWidth = width;
                m_graphics.PreferredBackBufferHeight = height;
                m_graphics.IsFullScreen = ProfileManager.ActiveProfile.FullScreen && !m_commandLineWindowed;
                m_graphics.ApplyChanges();
            }

            ScreenManager.onResize();

            foreach (var bloom in m_bloomComponents.Values)
            {
                bloom.postResolutionChange();
            }

            var inGameUI = GameplayScreen.getInGameUI();
            if (inGameUI != null)
            {
                inGameUI.resize(viewportWidth, viewportHeight);
            }

            if (SaveAnim != null)
            {
                var pos = new Vector2(200.4f, 950.4f);
                SaveAnim.resetResolutionScale();
                SaveAnim.setScaledLocation(pos);
                SaveAnim.setScale(GUIConstants.getResolutionScale());
            }

            Subtitles.onResize();
            Camera.setSize(viewportWidth, viewportHeight);

            if (!fixupSize)
            {
                ProfileManager.setActiveProfileResolution(new Point(width, height));
            }
        }

        public static bool ValidateBackBuffer()
        {
            return SingletonApp.validateBackBuffer();
        }

        public bool validateBackBuffer()
        {
            if ((GraphicsDevice.PresentationParameters.BackBufferWidth != m_fullViewport.Width ||
                GraphicsDevice.PresentationParameters.BackBufferHeight != m_fullViewport.Height))
            {
                resize(m_fullViewport.Width, m_fullViewport.Height);
                return false;
            }

            return true;
        }

        private void InitializeRenderTargets(GraphicsDevice graphicsDevice, bool initial)
        {
            RenderTargetManager.clearAll();

            PresentationParameters pp = graphicsDevice.PresentationParameters;
            int totalTargetSize = 0;

            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            if (!initial)
            {
                if (m_fullViewport.Width != width || m_fullViewport.Height != height)
                {
                    resize(width, height, true);
                }
            }

            int multiSampleCount = 0;
            if (AntiAlias == MultiSampleType.TwoSamples)
                multiSampleCount = 2;
            else if (AntiAlias == MultiSampleType.FourSamples)
                multiSampleCount = 4;

            SurfaceFormat format = pp.BackBufferFormat;

            RenderTarget2D target;
            // quarter refractive, background bloom, and terrain bloom
            target = new RenderTarget2D(graphicsDevice, width / 4, height / 4, false, format, DepthFormat.None, multiSampleCount, RenderTargetUsage.PreserveContents);
            RenderTargetManager.addRenderTarget(target, 0);
            totalTargetSize += width / 4 * height / 4 * 4;
            //refractive terrain bloom
            target = new RenderTarget2D(graphicsDevice, width / 4, height / 4, false, format, DepthFormat.None, multiSampleCount, RenderTargetUsage.PreserveContents);
            RenderTargetManager.addRenderTarget(target, 1);
            totalTargetSize += width / 4 * height / 4 * 4;
            // full and terrain
            target = new RenderTarget2D(graphicsDevice, width, height, false, format, DepthFormat.None, multiSampleCount, RenderTargetUsage.PreserveContents);
            RenderTargetManager.addRenderTarget(target, 2);
            totalTargetSize += width * height * 4;
            //fullscreen buffer 2
            target = new RenderTarget2D(graphicsDevice, width, height, false, format, DepthFormat.None, multiSampleCount, RenderTargetUsage.PreserveContents);
            RenderTargetManager.addRenderTarget(target, 3);
            totalTargetSize += width * height * 4;

            Texture2D resolveTarget;
            resolveTarget = new Texture2D(graphicsDevice, width, height, false, format);
            RenderTargetManager.addResolveTarget(resolveTarget, 0);
            totalTargetSize += width * height * 4;

            getCounter().RenderBufferMem = totalTargetSize;
        }

        protected override void Initialize()
        {
            // Start timer
            System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();

            IGameConsole console = (IGameConsole)Services.GetService(typeof(IGameConsole));
            Debug.initLog("Log.txt", console);
            if (console != null)
            {
                console.SetLogLevelCustomColor(0, Color.Red);
                Debug.AddConsoleCommands(console);
                Debug.registerDebugKey(Debug.KeyModifier.None, Keys.OemTilde, () =>
                {
                    if (!console.IsOpen)
                    {
                        console.Open(Keys.OemTilde);
                    }
                });
            }

            base.Initialize();

            InitializeRenderTargets(m_graphics.GraphicsDevice, true);
            m_graphics.GraphicsDevice.DeviceReset += (object sender, System.EventArgs args) => { InitializeRenderTargets(m_graphics.GraphicsDevice, false); };

            DrawManager.Initialize(m_graphics.GraphicsDevice);
            Terrain.Initialize(m_graphics.GraphicsDevice);

            ProfileManager.Initialize(this);
            GameDataManager.readInitGameData(GameDataManager.ContentDirectory);
            GameDataManager.startReadingGameData(GameDataManager.ContentDirectory);
            AudioManager.ShowSubtitle = Subtitles.displaySubtitle;
            AudioManager.HideSubtitle = (string s) => { Subtitles.hideSubtitle(); };

            // If the system language isn't the default language the game is in, subtitles are default on
            ConfigOptions.Subtitles = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName != Localization.DefaultLang;

            FENRELIX.Code.Players.PlayerTechManager.init();

            Debug.registerDebugKey(Debug.KeyModifier.ControlShift, Keys.S,
            () =>
            {
                // Dump the script file list
                foreach (var mapFile in Directory.EnumerateFiles(Path.Combine(Content.RootDirectory, "Maps")))
                {
                    if (Path.GetExtension(mapFile) != ".map")
                        continue;

                    var md = new Code.DataStructures.MapData();
                    md.loadBinary(mapFile);

                    using (var stream = File.OpenWrite(Path.GetFileNameWithoutExtension(mapFile) + ".scripts"))
                    {
                        using (var writer = new StreamWriter(stream))
                        {
                            foreach (var script in md.m_scripts)
                            {
                                writer.Write(script);
                            }
                        }
                    }
                }
            }
            );

            // Load save file
            ProfileManager.loadDefault();

            AntiAlias = ProfileManager.ActiveProfile.AntiAlias;

            Point r = ProfileManager.getActiveProfileResolution();
            if (m_commandLineX > 0)
            {
                r.X = m_commandLineX;
            }
            if (m_commandLineY > 0)
            {
                r.Y = m_commandLineY;
            }
            this.resize(r.X, r.Y);

            TutorialManager.postInit();

            ScreenManager.AddScreen(LoadScreen.splashScreen(ScreenManager));

            SaveAnim = new GUIComponentAnimation(Vector2.Zero);
            var location = new Vector2(200.4f, 950.4f);
            SaveAnim.setScaledLocation(location);
            SaveAnim.setScale(GUIConstants.getResolutionScale());
            SaveAnim.useScreenLocation();

            Activated += (object sender, EventArgs args) =>
            {
                AudioManager.resumeAll();
            };

            Deactivated += (object sender, EventArgs args) =>
            {
                AudioManager.pauseAll();
            };

            // Stop timer
            timer.Stop();
            long t = timer.ElapsedMilliseconds;
        }

        public static void CreateGameplayScreen()
        {
            SingletonApp.createGameplayScreen();
        }

        public void createGameplayScreen()
        {
            // BACKGROUND PROTOTYPE
            Effect terrainEffect = AssetManager.getEffect("Terrain");

            // This is the block that is protoyped from the other map look.
            List<TextureHandle> backgroundTextures = new List<TextureHandle>();

            MapBackground background = new MapBackground(terrainEffect, backgroundTextures);

            Map map = new Map(new FENRELIX.Code.DataStructures.MapData(), background, Vector2.Zero, new Rectangle(0, 0, GUIConstants.SCREEN_WIDTH, GUIConstants.SCREEN_HEIGHT));
            Code.Players.PlayerManager.init(map);
            World world = new World(map, RenderTargetManager);

            InGameUI inGameUI = new InGameUI(map);
            GameplayScreen gameScreen = new GameplayScreen(ScreenManager, inGameUI, map, world, FullscreenBloom, LightComponent, BackgroundFlyers, ForegroundFlyers);
            ScreenManager.AddScreen(gameScreen, false);

            Code.Players.PlayerManager.reset();
            Code.Players.PlayerManager.setMap(map);

            TransitionHelper.initPool();
            GridManager.initPools();

            Code.Things.VisualFxFactory.initPool();
            Code.Things.TextVisualFx.initPool();
            Code.Things.Decal.initPool();
            FlasherFactory.init();
            Code.Things.DamageFieldManager.init();

            // Create pool for persistent event and delay timers
            PersistentGameEvent.initPool();
            DelayedGameEvent.initPool();
            TriggeredGameEvent.initPool();

            Code.Combat.EffectFactory.initPool();
            Code.Things.ProjectileManager.initPool();
            Code.Things.AnimationManager.initPool();

            Code.Combat.GunWeapon.initPool();
            Code.Combat.BlinkWeapon.initPool();
            Code.Combat.JetpackWeapon.initPool();
            Code.Combat.JumpWeapon.initPool();
            Code.Combat.NovaWeapon.initNovaPool();
            Code.Combat.SelfWeapon.initPool();
            Code.Combat.SpawnWeapon.initPool();
            Code.Combat.TeamMateBuffWeapon.initPool();

            OffsetHelper.initPool();
        }

        SpriteFont spriteFont;
        Line[] lines;

        protected override void LoadContent()
        {
            spriteFont = AssetManager.getFont(Code.GUI.Fonts.DEBUG);

            lines = new Line[1];

            base.LoadContent();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            base.GraphicsDevice.Viewport = m_viewport;
            Time++;

            SaveAnim.Update(gameTime);
            base.Update(gameTime);

            if (m_requestResize)
            {
                resize(m_requestScreenWidth, m_requestScreenHeight);

                m_requestResize = false;
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            // render all screens to a texture
            base.GraphicsDevice.SetRenderTarget(RenderTargetManager.FauxBackBuffer);

            if (m_captureNextFrame)
            {
                captureScreenshot(gameTime);
                m_captureNextFrame = false;
            }
            else
            {
                base.GraphicsDevice.Viewport = m_fullViewport;
                base.GraphicsDevice.Clear(GUIConstants.BACKGROUND_COLOR);

                base.GraphicsDevice.Viewport = m_viewport;
                base.Draw(gameTime);
            }

            saveSpinner(ScreenManager.SpriteBatch);

            CursorManager.Draw(ScreenManager.SpriteBatch);

            // Now render the texture on the backbuffer at the correct resolution. GOOD TO GO!
            base.GraphicsDevice.SetRenderTarget(null);

            ScreenManager.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
            ScreenManager.SpriteBatch.Draw(RenderTargetManager.FauxBackBuffer, Vector2.Zero, Color.White);
            ScreenManager.SpriteBatch.End();

            PerfTimerManager.endFrame();
        }

        private void watermark(SpriteBatch spriteBatch)
        {
            int i = 0;
            lines[i].Text = Code.Helpers.PooledStringBuilder.create();
            lines[i].Color = Color.White;
            lines[i].Text.Text.Append("Ratings Submission - Property of Example Publisher");
            ++i;

            // Find the center of the string
            Vector2 textPosition = GUIConstants.SCREEN_UR_CORNER;
            Vector2 dimensions, shadowPosition;
            
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            foreach (var line in lines)
            {
                dimensions = spriteFont.MeasureString(line.Text.Text);

                textPosition.X = (GUIConstants.SCREEN_UR_CORNER.X - dimensions.X);

                shadowPosition = textPosition + Vector2.One;
                spriteBatch.DrawString(spriteFont, line.Text.Text, shadowPosition, Color.Black);
                spriteBatch.DrawString(spriteFont, line.Text.Text, textPosition, line.Color);

                textPosition.Y += dimensions.Y;

                line.Text.Dispose();
            }

            spriteBatch.End();
        }

        private void saveSpinner(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            SaveAnim.Draw(spriteBatch);

            spriteBatch.End();
        }

        public void takeScreenshot()
        {
            m_captureNextFrame = true;
        }

        public void setFullScreen(bool fullScreen)
        {
            m_graphics.IsFullScreen = fullScreen;
            m_graphics.ApplyChanges();
        }

        public void setVsync(bool vsync)
        {
            m_graphics.SynchronizeWithVerticalRetrace = vsync;
            m_graphics.ApplyChanges();
        }

        private void captureScreenshot(GameTime gameTime)
        {
            string path = getUserDataPath();
            Directory.CreateDirectory(path);
            RenderTarget2D frame = RenderTargetManager.FauxBackBuffer;
            using (Stream stream = File.Create(Path.Combine(path, string.Format("Screenshot {0:yyyy-MM-dd HH-mm-ss-fff}.png", DateTime.Now))))
            {
                frame.SaveAsPng(stream, frame.Width, frame.Height);
            }
        }

        protected override void OnExiting(Object sender, ExitingEventArgs args)
        {
            base.OnExiting(sender, args);
        }

        public static void Resize(int width, int height)
        {
            SingletonApp.requestResize(width, height);
        }

        public static Rectangle getScreenArea()
        {
            return new Rectangle(0, 0, SingletonApp.m_graphics.GraphicsDevice.Viewport.Width, SingletonApp.m_graphics.GraphicsDevice.Viewport.Height);
        }

        public static StorageContainer getStorageContainer()
        {
            return SingletonApp.StorageContainer;
        }

        public static void TakeScreenshot()
        {
            SingletonApp.takeScreenshot();
        }

        public static ScreenManager getScreenManager()
        {
            return SingletonApp.ScreenManager;
        }

        public static BloomComponent getFullscreenBloom()
        {
            return SingletonApp.FullscreenBloom;
        }

        public static LightComponent getLightComponent()
        {
            return SingletonApp.LightComponent;
        }

        public static RainComponent getBackgroundFlyers()
        {
            return SingletonApp.BackgroundFlyers;
        }

        public static RainComponent getForegroundFlyers()
        {
            return SingletonApp.ForegroundFlyers;
        }

        public static FrameRateCounter getCounter()
        {
            return SingletonApp.Counter;
        }

        public static bool isFullScreen()
        {
            return SingletonApp.m_graphics.IsFullScreen;
        }

        public static void FullScreen(bool fullScreen)
        {
            SingletonApp.setFullScreen(fullScreen);
        }

        public static bool isVsync()
        {
            return SingletonApp.m_graphics.SynchronizeWithVerticalRetrace;
        }

        public static void Vsync(bool vsync)
        {
            SingletonApp.setVsync(vsync);
        }

        public static long getTime()
        {
            return SingletonApp.Time;
        }

        public static List<MultiSampleType> getAntiAliasCaps()
        {
            return SingletonApp.AntiAliasCaps;
        }

        public static void setAntiAlias(MultiSampleType multiSampleType)
        {
            SingletonApp.AntiAlias = multiSampleType;

            SingletonApp.m_graphics.ApplyChanges();
        }

        public static bool isSupportedResolution(int width, int height)
        {
            return true;
        }

        public static bool isLowResDisplay(int thresholdWidth)
        {
            foreach (var mode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
            {
                if (mode.Width >= thresholdWidth)
                {
                    return false;
                }
            }
            return true;
        }

        public static void reset()
        {
            ProgressManager.reset();
            FENRELIX.Code.Players.PlayerTechManager.reset();
            FENRELIX.Code.Players.PlayerManager.reset();
            TutorialManager.reset();
            QuestManager.reset();
            FENRELIX.Code.Things.GeneratorManager.UpgradeAvailable = false;

            var gamePlayUI = GameplayScreen.getInGameUI();
            if (gamePlayUI != null)
            {
                gamePlayUI.show();
            }
        }

        public static void Run<T>() where T : App, new()
        {
            if (Debugger.IsAttached)
            {
                using (App app = new T())
                {
                    SingletonApp = app;
                    app.Run();
                }
                return;
            }

            try
            {
                using (App app = new T())
                {
                    SingletonApp = app;
                    app.Run();
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                using (ExceptionGame app = new ExceptionGame(e))
                {
                    app.Run();
                }
            }
        }

        static void Main(string[] args)
        {
            Environment.SetEnvironmentVariable("FNA_AUDIO_DISABLE_SOUND", "1");

            for (int i = 0; i < args.Length; i++)
			{
                string arg = args[i];

                if (arg == "-l" || arg == "--lang" || arg == "-lang")
                {
                    ++i;
                    if (i < args.Length)
                    {
                        Localization.setLang(args[i]);
                    }
                }

                if (arg == "-x")
                {
                    ++i;
                    if (i < args.Length)
                    {
                        m_commandLineX = int.Parse(args[i]);
                    }
                }
                if (arg == "-y")
                {
                    ++i;
                    if (i < args.Length)
                    {
                        m_commandLineY = int.Parse(args[i]);
                    }
                }
                if (arg == "-windowed")
                {
                    m_commandLineWindowed = true;
                }
                if (arg == "-noborder")
                {
                    m_commandLineNoBorder = true;
                }
                if (arg == "-nofixedstep")
                {
                    m_commandLineNoFixedTimeStep = true;
                }
                if (arg == "-deadzone")
                {
                    ++i;
                    if (i < args.Length)
                    {
                        m_commandLineDeadZone = float.Parse(args[i]);
                    }
                }
                if (arg == "-isomovement")
                {
                    ConfigOptions.IsometricMovement = true;
                }
                if (arg == "-orthomovement")
                {
                    ConfigOptions.IsometricMovement = false;
                }
                if (arg == "-kiosk")
                {
                    m_commandLineKioskMode = true;
                }
			}

            Run<App>();
        }
    }
}
#endif
