using System.Collections.Generic;
using System;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using System.Threading;

namespace FENRELIX.Code.Helpers
{
    /// <summary>
    /// Warning: Using this class on the title screen will almost definitely introduce
    /// Load times, perhaps not actually but from the users perspective. 
    /// 
    /// The title screen is a good time to load assets since there is no userinput.
    /// </summary>
    public class CustomContentManager : ContentManager
    {
        public class melvelinSucksStream : MemoryStream
        {
            public melvelinSucksStream(byte[] buf) : base(buf) { }
            public melvelinSucksStream(byte[] buf, int off, int len) : base(buf, off, len) { }
        }

        #region PackageQueueItem
        class PackageQueueItem
        {
            private Stream m_stream;

            public string Name { get; private set; }
            public string PackagePath { get; private set; }
            public IAssetLoadHelper LoadHelper { get; private set; }
            public Action<string> DoneLoading { get; private set; }
            public bool KeepLoaded { get; private set; }

            public PackageQueueItem( string name, string path, bool keepLoaded, IAssetLoadHelper loadHelper, Action<string> doneLoading )
            {
                Name = name;
                PackagePath = CustomContentManager.ConvertWinPath( path );
                LoadHelper = loadHelper;
                DoneLoading += doneLoading;
                m_stream = null;
                KeepLoaded = keepLoaded;
            }
            
            public Stream getStream()
            {
                if (m_stream == null)
                {
                    if (!File.Exists(PackagePath))
                        return null;
                    
                    m_stream = new FileStream(PackagePath, FileMode.Open, FileAccess.Read, FileShare.None, 4096, true);
                }
                return m_stream;
            }

            public void closeStream()
            {
                if ( m_stream != null )
                {
                    m_stream.Close();
                }

                m_stream = null;
            }
        }
        #endregion

        #region Constants
        const int SUCCESS = 0;
        const int EOF = 1; // End of file reached
        const int EOC = 2; // End of chunk reached
        const int ERROR = 3;
        #endregion

        #region Variables
        private Dictionary<string, object> m_loadedAssets;
        private Dictionary<string, List<string>> m_loadedPackages;
        private List<string> m_keepLoaded;
        private Dictionary<string, IDisposable> m_disposableAssets;
        private Dictionary<string, AtlasMap> m_atlasMaps;
        private static Dictionary<string, AtlasMap> newMappings = new Dictionary<string, AtlasMap>();
        private Dictionary<string, int> m_loadCounts;
        private Queue<PackageQueueItem> m_packageQueue;
        private PackageQueueItem m_currentPackage;
        private string m_packageRoot;
        private Stream m_stream;
        private string m_streamName;
        private Stream m_chunk;
        private int m_chunkOrigin;
        private byte[] m_buffer;
        private EventWaitHandle startReading;
        private EventWaitHandle startLoading;
        private Thread readThread;

        #region Load Timer
        private long m_loadStartTime;
        private int m_loadedBytes;
        #endregion
        #endregion

        #region Properties
        private float m_totalProgress;
        public float TotalProgress
        {
            get { return m_totalProgress; }
        }

        public int TextureMemoryUsage { get; private set; }
        #endregion

        internal static string cleanPath(string path)
        {
            if (path.IndexOf(Path.AltDirectorySeparatorChar) >= 0)
                path = path.Replace(Path.AltDirectorySeparatorChar, '\\');

            int parentOffset;
            for (int offset = 1; offset < path.Length; offset = Math.Max(parentOffset - 1, 1))
            {
                offset = path.IndexOf("\\..\\", offset, StringComparison.OrdinalIgnoreCase);
                if (offset < 0)
                    break;
                parentOffset = path.LastIndexOf('\\', offset - 1) + 1;
                path = path.Remove(parentOffset, offset + 4 - parentOffset);
            }
            return path;
        }
        
        public CustomContentManager( IServiceProvider serviceProvider, string rootDirectory, string packageDirectory )
            : base(serviceProvider, rootDirectory)
        {
            m_loadedAssets = new Dictionary<string, object>( 1000 );
            m_loadedPackages = new Dictionary<string, List<string>>( 16 );
            m_atlasMaps = new Dictionary<string, AtlasMap>( 1000 );
            m_loadCounts = new Dictionary<string, int>( 1000 );
            m_keepLoaded = new List<string>(10);
            m_packageQueue = new Queue<PackageQueueItem>();
            m_packageRoot = Path.Combine(rootDirectory, packageDirectory);
            TextureMemoryUsage = 0;

            m_disposableAssets = new Dictionary<string, IDisposable>( 1000 );

            startReading = new AutoResetEvent(false);
            startLoading = new AutoResetEvent(false);
        }

        #region asset loading
        public void startLoadingPackage( String packageName, IAssetLoadHelper loadHelper, Action<string> doneLoading )
        {
            startLoadingPackage(packageName, false, loadHelper, doneLoading);
        }

        public void startLoadingPackage( string packageName, bool keepLoaded, IAssetLoadHelper loadHelper, Action<string> doneLoading )
        {
            string path = Path.Combine(m_packageRoot, packageName + ".pkg");
            PackageQueueItem item = new PackageQueueItem(packageName, path, keepLoaded, loadHelper, doneLoading);
            m_packageQueue.Enqueue(item);
        }

        public IEnumerable<string> loadedTextures()
        {
            foreach (List<String> assetList in m_loadedPackages.Values)
            {
                foreach(String assetName in assetList)
                {
                    yield return assetName;
                }
            }
        }

        private bool isLoadingPackage()
        {
            return m_currentPackage != null;
        }

        private int readNextAsset(Stream input, IAssetLoadHelper loadHelper, List<string> assetList)
        {
            int assetType = input.ReadByte();

            switch (assetType)
            {
                case 0xDE:
                    return readAtlas(input, loadHelper, assetList);

                case 0xAD:
                    return readTexture(input, loadHelper, assetList);

                case 0xBE:
                    return EOC;

                case 0xFF:
                    return EOF;
            }

            return ERROR;
        }

        private void incrementLoadCount(string asset)
        {
            int loadCount = 0;
            m_loadCounts.TryGetValue(asset, out loadCount);
            m_loadCounts[asset] = loadCount + 1;
        }

        private int decrementLoadCount(string asset)
        {
            int loadCount = 0;
            m_loadCounts.TryGetValue(asset, out loadCount);
            loadCount--;
            m_loadCounts[asset] = loadCount;
            return loadCount;
        }

        /// <summary>
        /// A function that reads an atlas and its sub textures
        /// </summary>
        /// <param name="input"></param>
        /// <param name="loadHelper"></param>
        /// <param name="assetList"></param>
        /// <returns></returns>
        private int readAtlas(Stream input, IAssetLoadHelper loadHelper, List<string> assetList)
        {
            // if texture size is less than 0, there was an error saving the atlas
            if (input.ReadInt32() < 0)
                return ERROR;

            var start = input.Position;
            //count the number of textures in the atlas
            var count = input.ReadInt32();

            newMappings.Clear();

            // for each texture in the atlas
            for (; count > 0; --count)
            {
                var assetName = input.ReadString();
                assetName = AssetManager.cleanPath(assetName);
                assetName = String.Intern(cleanPath(assetName));

                // read the source rectangle for the atlased texture
                var x = input.ReadInt32();
                var y = input.ReadInt32();
                var w = input.ReadInt32();
                var h = input.ReadInt32();

                var newRect = new Microsoft.Xna.Framework.Rectangle(x, y, w, h);
                // read the origin
                var newOrigin = new Point(input.ReadInt32(), input.ReadInt32());
                // read the original size of the texture
                var newOriginSize = new Point(input.ReadInt32(), input.ReadInt32());
                // read the scaling ratio
                var newDrawRatio = new Vector2(input.ReadSingle(), input.ReadSingle());

                incrementLoadCount(assetName);
                assetList.Add(assetName);

                // check if the texture is not already loaded or it is not in the update list of textures,
                // if the texture does not have to be loaded or be updated, go to the next
                if (!loadHelper.isAssetLoaded(assetName) && !newMappings.ContainsKey(assetName))
                {
                    // create a new map for the subtexture
                    AtlasMap map = new AtlasMap(newRect, newOrigin, newOriginSize, newDrawRatio);
                    // add the map to the list of new texture maps
                    newMappings.Add(assetName, map);
                }
            }

            // Skip reserved byte
            input.ReadByte();

            // if there are no new textures in the atlas, skip the atlas
            if (newMappings.Count == 0)
            {
                skipTexture(input);
                return SUCCESS;
            }

            // read the atlas texture
            string atlasName = readTextureWithName(input, loadHelper);

            // if the atlas is null, return error
            if (atlasName == null)
            {
                return ERROR;
            }

            // if the atlas is not among the loaded assets, there is nothing to map
            if ( !m_loadedAssets.ContainsKey(atlasName) )
            {
                return SUCCESS;
            }

            // get the loaded atlased texture
            Texture2D atlasedTexture = m_loadedAssets[atlasName] as Texture2D;

            // add the corresponding texture maps to the list of source textures
            foreach (var kv in newMappings)
            {
                if (!loadHelper.isAssetLoaded(kv.Key))
                {
                    m_atlasMaps.Add( kv.Key, kv.Value );
                    m_loadedAssets.Add( kv.Key, atlasedTexture );
                }
            }

            return SUCCESS;
        }

        private void skipTexture(Stream input)
        {
            input.SkipString();
            int size = input.ReadInt32();
            if (size < 0)
            {
                return;
            }

            input.Position += size;
        }

        private string readTextureWithName(Stream input, IAssetLoadHelper loadHelper)
        {
            string name = input.ReadString();
            int size = input.ReadInt32();
            if (size < 0)
            {
                return null;
            }

            long start = input.Position;
            // seek to the next texture in the package
            input.Position = Math.Min(start + size, input.Length);
            // if the seek position is not the end of the texture, the texture is not fully in the chunk, return
            if (input.Position != start + size)
                return null;

            // check if there are more textures to load
            if (!loadHelper.canLoad())
                return null;

            // clean path and load the texture
            name = AssetManager.cleanPath(name);
            name = String.Intern( cleanPath(name) );

            // check if texture is already loaded
            if (loadHelper.isAssetLoaded(name))
            {
                return name;
            }

            // Create stream to long asset from package chunk...

            m_stream = new melvelinSucksStream(m_buffer, m_chunkOrigin + (int)start, size);
            m_streamName = name;
            Texture2D texture = Load<Texture2D>(name, delegate(IDisposable d) { recordDisposable(name, d); });
            m_stream = null;
            m_streamName = null;

            TextureMemoryUsage += texture.MemoryUsage();

            return String.Intern(name);
        }

        /// <summary>
        /// A function that reads a single texture from a stream
        /// </summary>
        /// <param name="input"></param>
        /// <param name="loadHelper"></param>
        /// <param name="assetList"></param>
        /// <returns></returns>
        private int readTexture(Stream input, IAssetLoadHelper loadHelper, List<string> assetList)
        {
             //read, load, and get the texture
            var assetName = readTextureWithName(input, loadHelper);
            if (assetName != null)
            {
                incrementLoadCount(assetName);
                assetList.Add(assetName);
                return SUCCESS;
            }

            return ERROR;
        }

        private void doneLoadingPackage()
        {
            if (readThread != null)
            {
                readThread.Join();
            }
            
            string packageName = m_currentPackage.Name;
#if DEBUG
            var loadTime = TimeSpan.FromTicks((Stopwatch.GetTimestamp() - m_loadStartTime) * 10000000 / Stopwatch.Frequency);
            var deltaMemory = TextureMemoryUsage;
            var deltaFile = m_loadedBytes;
#endif
            m_currentPackage.closeStream();
            m_currentPackage.DoneLoading(packageName);
            m_currentPackage = null;
            m_chunk = null;
            m_buffer = null;
            readThread = null;
        }

        private void continueLoadingPackage(GameTime gameTime, List<string> loaded)
        {
            // Check for chunk...
            if (m_chunk == null)
            {
                // Begin reading chunk when available...
                if(startLoading.WaitOne(0, false))
                {
                    m_chunkOrigin = 0;
                    m_chunk = new melvelinSucksStream(m_buffer, m_chunkOrigin, 0x0800000); // Buffer length
                }
                else
                {
                    return;
                }
            }

            TimeSpan limit = TimeSpan.FromSeconds(1);

            if (gameTime != null)
            {
                limit = TimeSpan.FromMilliseconds(33) - gameTime.ElapsedGameTime;
            }

            Stopwatch sw = Stopwatch.StartNew();
            int loadedCount = m_loadedPackages[m_currentPackage.Name].Count;

            int result;
            while (true)
            {
                result = readNextAsset(m_chunk, m_currentPackage.LoadHelper, m_loadedPackages[m_currentPackage.Name]);

                if (result == EOC)
                {
                    m_chunk = null;
                    startReading.Set();

                    if (loaded != null)
                    {
                        loaded.AddList<string>(m_loadedPackages[m_currentPackage.Name], loadedCount);
                    }

                    return;
                }
                else if (result == EOF)
                {
                    m_chunk = null;
                    startReading.Set();

                    if (loaded != null)
                    {
                        loaded.AddList<string>(m_loadedPackages[m_currentPackage.Name], loadedCount);
                    }

                    doneLoadingPackage();
                    return;
                }
                else if (result == ERROR)
                {
                    throw new ApplicationException("Error loading package: " + m_currentPackage.Name);
                }
                else if (result != SUCCESS)
                {
                    throw new ApplicationException("Unknown asset load result: " + m_currentPackage.Name);
                }
                else
                {
                    if (sw.ElapsedMilliseconds >= limit.TotalMilliseconds)
                        break;
                }
            }

            if (loaded != null)
            {
                loaded.AddList<string>(m_loadedPackages[m_currentPackage.Name], loadedCount);
            }

            sw.Stop();
        }

        private void startNextPackage()
        {
            while (m_currentPackage == null && m_packageQueue.Count > 0)
            {
                m_currentPackage = m_packageQueue.Dequeue();

                string packageName = m_currentPackage.Name;

                List<string> loadedList = null;

                // package with this name doesn't exist.
                if (!m_loadedPackages.TryGetValue(packageName, out loadedList))
                {
                    loadedList = new List<string>(128);
                    m_loadedPackages[packageName] = loadedList;
                }
                else if (loadedList.Count > 0)
                {
                    // Already loaded
                    doneLoadingPackage();
                    continue; // try next package
                }
                // If keep loaded true, add package to keep loaded indefinitely.
                if (m_currentPackage.KeepLoaded)
                {
                    m_keepLoaded.Add(packageName);
                }

                Stream stream = m_currentPackage.getStream();

                if (stream == null)
                {
                    doneLoadingPackage();
                }
                else
                {
                    // Continue loading ...
                    m_buffer = new byte[0x0800000];
                    m_chunk = null;

                    startReading.Reset();
                    startLoading.Reset();
                    readThread = new Thread(new ThreadStart(readPackage));
                    readThread.IsBackground = true;
                    readThread.Start();
                    startReading.Set();
                }

                m_loadStartTime = Stopwatch.GetTimestamp();
                m_loadedBytes = TextureMemoryUsage;
            }
        }

        private void updateProgress()
        {
            float total = m_loadedPackages.Count + m_packageQueue.Count;
            float progress = 0;

            if (isLoadingPackage())
            {
                total += 1;
            }

            if (total > 0)
            {
                m_totalProgress = (m_loadedPackages.Count + progress) / total;
            }
            else
            {
                m_totalProgress = 0;
            }
        }

        public void finishLoading()
        {
            while (isLoadingPackage())
            {
                continueLoadingPackage(null, null);
            }

            m_packageQueue.Clear();
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="loaded">Optional.  Can be null.</param>
        public void update(GameTime gameTime, List<string> loaded)
        {
            if (isLoadingPackage())
            {
                continueLoadingPackage(gameTime, loaded);
            }
            else
            {
                startNextPackage();
            }
              
            updateProgress();
        }

        public bool tryGetAsset<T>(string assetName, out T asset)
        {
            object tmp;
            bool returnCode = m_loadedAssets.TryGetValue(assetName, out tmp);
            
            asset = (T)tmp;
            return returnCode;
        }

        public bool hasLoadedAsset(string assetName)
        {
            if (m_loadedAssets.ContainsKey(assetName))
                return true;

            if (m_streamName != null && m_streamName.Equals(assetName))
                return true;

            return false;
        }

        public void forceLoadPackage(string packageName, IAssetLoadHelper loadHelper)
        {
            var path = Path.Combine(m_packageRoot, packageName + ".pkg");

            if (!File.Exists(path))
                return;

            List<string> loadList = null;

            if (!m_loadedPackages.TryGetValue(packageName, out loadList))
            {
                loadList = new List<string>();
                m_loadedPackages[packageName] = loadList;
            }

            var deltaMemory = TextureMemoryUsage;
            Stopwatch sw = Stopwatch.StartNew();

            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None, 4096, true))
            {
                m_buffer = new byte[0x0800000];
                bool checkedVersion = true;

                while (true)
                {
                    fs.Read(m_buffer, 0, m_buffer.Length);
                    m_chunk = new melvelinSucksStream(m_buffer);
                    m_chunkOrigin = 0;
                    if (checkedVersion)
                    {
                        int package_version = m_chunk.ReadInt32();
                        if (package_version != 5)
                        {
                            throw new ApplicationException(String.Format("{2}: package version {0}, expecting {1}", package_version, 5, packageName));
                        }

                        checkedVersion = false;
                    }
                    int result = readNextAsset(m_chunk, loadHelper, loadList);

                    while (result == SUCCESS)
                    {
                        result = readNextAsset(m_chunk, loadHelper, loadList);
                    }

                    if (result != EOC)
                    {
                        break;
                    }
                }
            }

            sw.Stop();
        }
        
        /// <summary>
        /// loadPackage
        /// </summary>
        /// <param name="packageName">type string</param>
        public void loadPackage(string packageName, IAssetLoadHelper loadHelper)
        {
            if (m_loadedPackages.ContainsKey(packageName) && m_loadedPackages[packageName].Count > 0)
                return;

            forceLoadPackage(packageName, loadHelper);
        }
        
        public void unloadPackage(string packageName)
        {
            if (m_keepLoaded.Contains(packageName))
                return;

            List<string> assetList;

            if (m_loadedPackages.TryGetValue(packageName, out assetList))
            {
                foreach (string assetName in assetList)
                {
                    Unload(assetName);
                }
                assetList.Clear();
            }
        }
        #endregion

        #region private methods
        private void recordDisposable(string name, IDisposable disposable)
        {
            if (m_disposableAssets.ContainsKey(name))
                throw new ArgumentException(String.Format("{0} already exists", name));

            m_disposableAssets.Add(name, disposable);
        }

        /// <summary>
        /// This method loads ONLY the texture itself. Atlas functionality is in another method
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="assetName"></param>
        /// <param name="recordDisposableAsset"></param>
        /// <returns></returns>
        private T Load<T>(string assetName, Action<IDisposable> recordDisposableAsset)
        {
            object result;
            string cleanedPath = cleanPath(assetName);

            if (!m_loadedAssets.TryGetValue(cleanedPath, out result))
            {
                result = ReadAsset<T>(cleanedPath, recordDisposableAsset);

                m_loadedAssets.Add(cleanedPath, result);
            }

            return (T)result;
        }
        #endregion

        #region public methods
        #region override methods
        public override T Load<T>(string assetName)
        {
            return Load<T>(assetName, null);
        }

        public AtlasMap GetAtlas(String textureName)
        {
            AtlasMap returnMap;
            if (m_atlasMaps.TryGetValue(textureName, out returnMap))
            {
                return returnMap;
            }

            var texture = Load<Texture2D>(textureName);
            var rect = new Microsoft.Xna.Framework.Rectangle(0, 0, texture.Width, texture.Height);
            var originalSize = new Point( rect.Width, rect.Height );

            return new AtlasMap(rect, Point.Zero, originalSize, Vector2.One);
        }

        /// <summary>
        /// Microsoft has strange ideas about what '/' is used for, so we're just fixing that...
        /// Win -> Unix
        /// </summary>
        /// <param name="assetName"></param>
        /// <returns></returns>
        internal static string ConvertWinPath(string path)
        {
            if (path.IndexOf('\\') >= 0)
                return path.Replace('\\', Path.DirectorySeparatorChar);
            else
                return path;
        }

        protected override Stream OpenStream(string assetName)
        {
            if(m_streamName != null && m_streamName.Equals(assetName))
            {
                return m_stream;
            }

            return base.OpenStream(ConvertWinPath(assetName));
        }
        #endregion

        public void Unload(string assetName)
        {
            if (decrementLoadCount(assetName) > 0)
            {
                return;
            }

            m_loadCounts.Remove(assetName);
            object assetFound;
            IDisposable assetDisposableFound;

            if (m_loadedAssets.TryGetValue(assetName, out assetFound))
            {
                m_loadedAssets.Remove(assetName);
                // check if this texture was an atlased one and remove it from the new atlased texture maps
                m_atlasMaps.Remove(assetName);

                var refCount = 0;
                foreach (KeyValuePair<string, object> kv in m_loadedAssets)
                {
                    if (kv.Value == assetFound)
                    {           
                        assetName = kv.Key;                        
                        refCount++;
                        if (refCount > 1)
                            return;
                    }
                }

                m_loadedAssets.Remove(assetName);

                var texture2D = assetFound as Texture2D;
                if( texture2D != null )
                    TextureMemoryUsage -= texture2D.MemoryUsage();              
            }

            if (m_disposableAssets.TryGetValue(assetName, out assetDisposableFound))
            {
                assetDisposableFound.Dispose();
                m_disposableAssets.Remove(assetName);
            }
        }

        public override void Unload()
        {
            base.Unload();

            foreach (var d in m_disposableAssets.Values)
            {
                d.Dispose();
            }

            m_disposableAssets.Clear();
            m_loadedAssets.Clear();
            m_atlasMaps.Clear();
            m_loadedPackages.Clear();
            m_keepLoaded.Clear();
            m_packageQueue.Clear();

            if (m_currentPackage != null)
                m_currentPackage.closeStream();

            m_currentPackage = null;

            TextureMemoryUsage = 0;
        }
        #endregion
        #region called on another thread
        private void readPackage()
        {
            startReading.WaitOne();
            Stream stream = m_currentPackage.getStream();

            int packageVersion = stream.ReadInt32();
            if (packageVersion != 5)
            {
                throw new ApplicationException(String.Format("{2}: package version {0}, expecting {1}", packageVersion, 5, m_currentPackage.Name));
            }

            int offset = 0;
            stream.Read(m_buffer, offset, m_buffer.Length - 4);
            startLoading.Set();

            while (true)
            {
                startReading.WaitOne();
                var count = stream.Read(m_buffer, (offset = 0), m_buffer.Length);

                if (count == 0)
                    break;

                startLoading.Set();
            }
        }

        public void resetProgress()
        {
            m_totalProgress = 0;
        }
        #endregion
    }
}
