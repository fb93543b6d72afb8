/*
 * Finds game assets across several content managers, one slot per CMID value; the constructor
 * fills the BASE slot and setContentManager fills the others. Package loads are started
 * asynchronously per slot and counted, so isLoadingAnyPackage and finishLoading can tell when
 * every completion callback has come back. A texture lookup first normalises the name and takes
 * the first slot that already holds it. Failing that, it tries a loose load through the current
 * slot, remembers names that failed, and hands back a grey placeholder instead. Fonts, effects,
 * the root directory and the graphics device always come from the BASE slot.
 */
using System;
using System.Collections.Generic;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX
{
    public class GameAssetManager : IAssetManager, IAssetLoadHelper
    {
        private const int MISSING_TEXTURE_SIZE = 64;
        private static readonly string[] HOT_PAD_NAMES = { "PS4", "PS5", "PLAYSTATION" };

        /// <summary>
        /// Both arrays are sized by CMID.DEV + 1 and indexed by (int)id, so every id used must lie
        /// between 0 and DEV. Slots that were never set stay null.
        /// </summary>
        private readonly CustomContentManager[] m_contentManagers = new CustomContentManager[(int)CMID.DEV + 1];
        /// <summary>
        /// Raised when a package load starts and lowered in its completion callback. A slot counts
        /// as idle when its value is zero.
        /// </summary>
        private readonly int[] m_pendingPackages = new int[(int)CMID.DEV + 1];
        /// <summary>
        /// Normalised names whose loose load threw ContentLoadException. They are not tried again
        /// until resetMissing clears the set.
        /// </summary>
        private readonly HashSet<string> m_missing = new HashSet<string>();
        private CMID m_current;
        private TextureHandle m_blankTexture;
        private TextureHandle m_missingTexture;

        /// <summary>
        /// True only when player one's pad is connected, has a display name, and that name contains
        /// one of HOT_PAD_NAMES once upper-cased. For example, a name containing "ps5" matches.
        /// </summary>
        public static bool UseHotTexture
        {
            get
            {
                GamePadCapabilities caps = GamePad.GetCapabilities(PlayerIndex.One);
                if (!caps.IsConnected || caps.DisplayName == null)
                {
                    return false;
                }

                string name = caps.DisplayName.ToUpperInvariant();
                foreach (string padName in HOT_PAD_NAMES)
                {
                    if (name.Contains(padName))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public GameAssetManager(CustomContentManager baseContentManager)
        {
            m_contentManagers[(int)CMID.BASE] = baseContentManager;
            m_current = CMID.BASE;
        }

        /// <summary>
        /// A zero Origin counts as unset, and the texture's centre is used instead.
        /// </summary>
        public static Vector2 getOrigin(AnimationData data, TextureHandle texture)
        {
            if (data.Origin != Vector2.Zero)
            {
                return data.Origin;
            }
            return texture.getCenter();
        }

        /// <summary>
        /// Nonzero upper-left offsets replace Offset with a position measured from the texture
        /// centre. For example, UpperLeftOffsetX 10 on a 64-wide texture gives 10 - 32 = -22.
        /// </summary>
        public static Vector2 getOffset(AnimationData data, TextureHandle texture)
        {
            Vector2 offset = data.Offset;
            if (data.UpperLeftOffsetX != 0 || data.UpperLeftOffsetY != 0)
            {
                offset.X = data.UpperLeftOffsetX - texture.Width / 2f;
                offset.Y = data.UpperLeftOffsetY - texture.Height / 2f;
            }
            return offset;
        }

        public void setContentManager(CustomContentManager contentManager, CMID id)
        {
            m_contentManagers[(int)id] = contentManager;
        }

        public void setCurrentContentManager(CMID id)
        {
            m_current = id;
        }

        /// <summary>
        /// The slot must already be set. Zeroing its counter means isLoadingAnyPackage no longer
        /// waits on loads started in this slot.
        /// </summary>
        public void unloadContentManager(CMID id)
        {
            m_contentManagers[(int)id].Unload();
            m_pendingPackages[(int)id] = 0;
        }

        public void resetMissing()
        {
            m_missing.Clear();
        }

        public void startLoadingPackage(string packageName, CMID id, bool keepLoaded)
        {
            startLoadingPackage(packageName, id, keepLoaded, null);
        }

        public void startLoadingPackage(string packageName, CMID id, bool keepLoaded, Action<string> doneLoading)
        {
            int index = (int)id;
            // The increment happens before the load starts, so isLoadingAnyPackage reports true
            // even before the content manager does any work.
            m_pendingPackages[index]++;
            // The wrapping delegate captures index and lowers the counter before running the
            // caller's own callback, if one was given.
            m_contentManagers[index].startLoadingPackage(packageName, keepLoaded, this, delegate(string name)
            {
                m_pendingPackages[index]--;
                if (doneLoading != null)
                {
                    doneLoading(name);
                }
            });
        }

        public void loadPackage(string packageName, CMID id)
        {
            m_contentManagers[(int)id].loadPackage(packageName, this);
        }

        /// <summary>
        /// No slot is given, so the package is unloaded from every slot that is set.
        /// </summary>
        public void unloadPackage(string packageName)
        {
            foreach (CustomContentManager contentManager in m_contentManagers)
            {
                if (contentManager != null)
                {
                    contentManager.unloadPackage(packageName);
                }
            }
        }

        public void update(GameTime gameTime, List<string> loaded)
        {
            foreach (CustomContentManager contentManager in m_contentManagers)
            {
                if (contentManager != null)
                {
                    contentManager.update(gameTime, loaded);
                }
            }
        }

        /// <summary>
        /// Blocks, pumping update with null for both arguments, until every slot's counter is zero.
        /// It therefore returns only after each started package's callback has run.
        /// </summary>
        public void finishLoading()
        {
            while (isLoadingAnyPackage())
            {
                update(null, null);
            }
        }

        public bool isLoadingAnyPackage()
        {
            foreach (int pending in m_pendingPackages)
            {
                if (pending > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The mean of TotalProgress over the given slots, e.g. 0.5 and 1.0 give 0.75. An empty
        /// array counts as fully loaded (1).
        /// </summary>
        public float getProgress(CMID[] ids)
        {
            float total = 0;
            foreach (CMID id in ids)
            {
                total += m_contentManagers[(int)id].TotalProgress;
            }
            return ids.Length > 0 ? total / ids.Length : 1;
        }

        public void resetProgress(CMID[] ids)
        {
            foreach (CMID id in ids)
            {
                m_contentManagers[(int)id].resetProgress();
            }
        }

        public IEnumerable<string> loadedTextures()
        {
            foreach (CustomContentManager contentManager in m_contentManagers)
            {
                if (contentManager != null)
                {
                    foreach (string name in contentManager.loadedTextures())
                    {
                        yield return name;
                    }
                }
            }
        }

        /// <summary>
        /// Returns TextureHandle.NULL for a null or empty name. An unknown name gets the grey 64x64
        /// placeholder, which is built on first need and then reused.
        /// </summary>
        public TextureHandle getTexture(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return TextureHandle.NULL;
            }

            TextureHandle texture;
            if (!tryGetTexture(name, out texture))
            {
                if (m_missingTexture.IsNull)
                {
                    m_missingTexture = createTexture(MISSING_TEXTURE_SIZE, new Color(128, 128, 128));
                }
                texture = m_missingTexture;
            }
            return texture;
        }

        internal bool tryGetTexture(string name, out TextureHandle texture)
        {
            // Both cleanPath passes run here, so the names compared against slots and stored in
            // m_missing share one form.
            name = CustomContentManager.cleanPath(AssetManager.cleanPath(name));

            // Slots are searched in CMID order, and the first one that holds the name wins.
            foreach (CustomContentManager contentManager in m_contentManagers)
            {
                Texture2D loaded;
                if (contentManager != null && contentManager.tryGetAsset(name, out loaded))
                {
                    texture = new TextureHandle(loaded, contentManager.GetAtlas(name));
                    return true;
                }
            }

            // Only the current slot attempts a loose load. A failure is recorded, so later lookups
            // for that name skip straight to returning NULL.
            if (!m_missing.Contains(name))
            {
                CustomContentManager current = m_contentManagers[(int)m_current];
                try
                {
                    Texture2D loose = current.Load<Texture2D>(name);
                    texture = new TextureHandle(loose, current.GetAtlas(name));
                    return true;
                }
                catch (ContentLoadException)
                {
                    m_missing.Add(name);
                }
            }

            texture = TextureHandle.NULL;
            return false;
        }

        internal TextureHandle getBlankTexture()
        {
            // A 1x1 white texture, created on first request and reused afterwards.
            if (m_blankTexture.IsNull)
            {
                m_blankTexture = createTexture(1, Color.White);
            }
            return m_blankTexture;
        }

        internal SpriteFont getFont(string name)
        {
            return m_contentManagers[(int)CMID.BASE].Load<SpriteFont>(name);
        }

        internal Effect getEffect(string name)
        {
            // Effect names are looked up under an "Effects\" folder of the BASE slot.
            return m_contentManagers[(int)CMID.BASE].Load<Effect>("Effects\\" + name);
        }

        internal string getRootDirectory()
        {
            return m_contentManagers[(int)CMID.BASE].RootDirectory;
        }

        public bool isAssetLoaded(string assetName)
        {
            foreach (CustomContentManager contentManager in m_contentManagers)
            {
                if (contentManager != null && contentManager.hasLoadedAsset(assetName))
                {
                    return true;
                }
            }
            return false;
        }

        public bool canLoad()
        {
            // Loading is possible only once the BASE slot's service provider yields a graphics
            // device service that has a device.
            return getGraphicsDevice() != null;
        }

        private GraphicsDevice getGraphicsDevice()
        {
            IServiceProvider services = m_contentManagers[(int)CMID.BASE].ServiceProvider;
            IGraphicsDeviceService service = (IGraphicsDeviceService)services.GetService(typeof(IGraphicsDeviceService));
            return service != null ? service.GraphicsDevice : null;
        }

        private TextureHandle createTexture(int size, Color color)
        {
            // Fills a size-by-size texture with one colour and wraps it with an AtlasMap built
            // from its full rectangle.
            Texture2D texture = new Texture2D(getGraphicsDevice(), size, size);
            Color[] pixels = new Color[size * size];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = color;
            }
            texture.SetData(pixels);

            Rectangle rect = new Rectangle(0, 0, size, size);
            return new TextureHandle(texture, new AtlasMap(rect, Point.Zero, new Point(size, size), Vector2.One));
        }
    }
}
