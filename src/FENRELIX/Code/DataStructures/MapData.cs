/*
 * Holds one game map's settings, spawn points, terrain layers, backdrop, scripts and hint text,
 * and moves them between memory and disk. Saving writes a versioned sequence of values through an
 * ISaveData to the map file, then writes the MapProperty-marked properties and the hint text to an
 * XML file beside it with the .prop extension. Loading copies the whole map file into memory and
 * replays that sequence, reading each field only if the stored version is high enough, so older
 * files leave newer fields at their constructor defaults. It then applies the .prop file, whose
 * values replace any the stream set. getTextureNames walks the map's parts to gather the texture
 * names they refer to.
 */
using System;
using System.Diagnostics; 
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using Microsoft.Xna.Framework;
using FENRELIX.Rendering;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// Pairs a wave number with health and value multipliers; both multipliers start at 1.0, so a
    /// value multiplied by an unset modifier stays the same.
    /// </summary>
    public class WaveModifierData
    {
        public int m_wave;
        public float m_healthMultiplier = 1.0f;
        public float m_valueMultiplier = 1.0f;
    }

    /// <summary>
    /// Map information
    /// </summary>
    public class MapData : GameData
    {
        /// <summary>
        /// Relative folder that getDefaultMapPath joins onto the asset root directory.
        /// </summary>
        public const string DEFAULT_MAP_PATH = "Maps/";
        public const string MAP_EXTENSION = ".map";
        public const string MAP_PROP_ELEMENT_NAME = "MapProperties";
        /// <summary>
        /// The properties file name is made by swapping the map file's extension for this one, so
        /// "level.map" pairs with "level.prop" in the same folder.
        /// </summary>
        public const string MAP_PROP_EXTENSION = ".prop";
        /// <summary>
        /// Element and attribute names shared by saveProperties and loadProperties; changing one
        /// breaks reading .prop files written with the old name.
        /// </summary>
        const string HINT_TEXT_ELEMENT = "HintText";
        const string FLAG_SET_ATTRIBUTE = "FlagSet";
        const string FLAG_ATTRIBUTE = "Flag";

        /// <summary>
        /// Written first by save and compared by load before each block of fields. A new field is
        /// appended at the end of save, read in load under a new version check, and this number is
        /// raised to match.
        /// </summary>
        public const int VERSION = 32;
        public int m_gridSize = 32;     // grid size used by potential fields (must be power of 2)
        public string m_lootTableName;
        public string m_backgroundName;
        public float m_levelTime;
        /// <summary>
        /// Map size in pixels; files older than version 4 keep this default.
        /// </summary>
        public Point m_size = new Point(1920, 1080);
        public float m_waveHealthMultiplier = 1.0f; 
        public float m_waveValueMultiplier = 1.0f; 
        /// <summary>
        /// Loose things; load fills this only from files older than version 20, and save does not
        /// write it.
        /// </summary>
        public List<MapThing> m_things = new List<MapThing>();
        /// <summary>
        /// Groups of things, stored in the map file from version 20 on; getAllThings joins their
        /// things after m_things.
        /// </summary>
        public List<MapThingGroup> ThingGroups = new List<MapThingGroup>();
        public List<SpawnPointData> m_spawnPointData = new List<SpawnPointData>();
        public List<WaveModifierData> m_waveModifierData = new List<WaveModifierData>();
        public List<TerrainLayerData> m_terrainLayerData = new List<TerrainLayerData>();
        /// <summary>
        /// Hint text is stored only in the .prop file, never in the binary map stream.
        /// </summary>
        public List<HintTextData> m_hintText = new List<HintTextData>();
        /// <summary>
        /// Script sources, parsed through ScriptManager when texture names are collected.
        /// </summary>
        public List<string> m_scripts = new List<string>();
        /// <summary>
        /// Backdrop tile names; getTextureNames looks each one up under the "BackdropTiles\\"
        /// prefix.
        /// </summary>
        public List<string> BackdropTiles = new List<string>();
        public List<MapThing> PreplacedBackdropFlyers = new List<MapThing>();
        public List<string> BackdropFlyers = new List<string>();

        /// <summary>
        /// map-specific properties
        /// </summary>
        public int StartingCash { get; set; }
        /// <summary>
        /// MapProperty marks a property for the .prop file. Several marked ones, such as this one,
        /// are also in the binary stream; because loadProperties runs after load, a value in the
        /// .prop file wins over the stream's.
        /// </summary>
        [MapProperty] public float ScrollSpeed { get; set; }
        /// <summary>
        /// Saved and loaded as a float, so a double such as 0.1 comes back as about 0.10000000149.
        /// </summary>
        [MapProperty] public double ScrollAngle { get; set; }
        [MapProperty] public float PathfinderBonus { get; set; }
        [MapProperty] public string MusicName { get; set; }
        [MapProperty] public string AmbienceName { get; set; }
        [MapProperty] public float Brightness { get; set; }
        /// <summary>
        /// Stored only in the .prop file, so a map without one keeps the constructor default of
        /// true.
        /// </summary>
        [MapProperty] public bool UseHintText { get; set; }
        /// <summary>
        /// Properties without MapProperty are persisted only through the binary stream, in the
        /// order save writes them.
        /// </summary>
        public Color BackdropColor { get; set; }
        public int BackdropRows { get; set; }
        public int BackdropColumns { get; set; }
        public float BackdropSaturation { get; set; }
        public float BackdropTileRefractRate { get; set; }
        public float BackdropTileRefractAmount { get; set; }
        public float BackdropFlyerIntervalMin { get; set; }
        public float BackdropFlyerIntervalMax { get; set; }
        public float BackdropFlyerSpeedMin { get; set; }
        public float BackdropFlyerSpeedMax { get; set; }
        public Color BackdropFlyerColor { get; set; }
        public float BackdropFlyerRefractRate { get; set; }
        public float BackdropFlyerRefractAmount { get; set; }
        [MapProperty] public float FullBlackTime { get; set; }
        [MapProperty] public float FadeInTime { get; set; }
        public float BackdropFlyerParallax { get; set; }
        [MapProperty] public float Parallax { get; set; }
        public BloomSettings BackgroundBloomSetting { get; set; }
        public BloomSettings TerrainBloomSetting { get; set; }
        public TerrainTile.TerrainTileType TerrainType { get; set; }
        [MapProperty] public bool PlayerStartFall { get; set; }
        [MapProperty] public string TileAssembleSound { get; set; }
        /// <summary>
        /// Not set in the constructor, so it holds the Color default value until a version 19 or
        /// later file sets it.
        /// </summary>
        public Color UnexploredColor { get; set; }
        public float UnexploredContrast { get; set; }
        public float UnexploredSaturation { get; set; }
        public float TilePhaseInTimeMin { get; set; }
        public float TilePhaseInTimeMax { get; set; }
        /// <summary>
        /// Not written by save; it keeps its constructor default unless a .prop element with this
        /// exact name sets it, since loadProperties looks up any public property by name.
        /// </summary>
        public float ExploreVisionMultiplier { get; set; }
        /// <summary>
        /// Null until a version 25 or later file sets it.
        /// </summary>
        public string TerrainLightTexture { get; set; }
        public Vector2 TerrainLightVelocity { get; set; }
        [MapProperty]
        public bool KeepWeapons { get; set; }
        [MapProperty]
        public bool CanPlantSeeds { get; set; }
        [MapProperty]
        public bool NoWeapons { get; set; }
        /// <summary>
        /// Stored in the stream from version 28 and also in the .prop file; the constructor seeds
        /// it from m_name.
        /// </summary>
        [MapProperty]
        public string TitleId { get; set; }
        [MapProperty]
        public string LoadImage { get; set; }
        /// <summary>
        /// Has no constructor default, so it is 0 unless the .prop file sets it.
        /// </summary>
        [MapProperty]
        public float UnstableTileDuration { get; set; }
        [MapProperty]
        public bool ShowCharacterLoad { get; set; }
        [MapProperty]
        public bool DropLoot { get; set; }
        [MapProperty]
        public bool GiveXp { get; set; }
        [MapProperty]
        public bool UnlimitedVision { get; set; }
        [MapProperty]
        public bool Revisitable { get; set; }
        [MapProperty]
        public bool CanReturnToHub { get; set; }
        /// <summary>
        /// This and the two tick settings live only in the .prop file; without one they keep the
        /// constructor defaults of 1, 15.0 and 1.0.
        /// </summary>
        [MapProperty]
        public int StartingScoreMultiplier { get; set; }
        [MapProperty]
        public float ScoreMultiplierTick { get; set; }
        [MapProperty]
        public float ScoreMultiplierTickIncrease { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public MapData()
            :base()
        {
            // These defaults are what a map keeps for any field its file version predates, and for
            // any .prop-only property with no element in the file.
            BackdropColor = Color.White;
            BackdropRows = 1;
            BackdropColumns = 1;
            BackdropSaturation = 0.5f;
            BackdropTileRefractRate = 0.1f;
            BackdropTileRefractAmount = 1.0f;
            BackdropFlyerIntervalMin = 1.0f;
            BackdropFlyerIntervalMax = 2.0f;
            BackdropFlyerSpeedMin = 100.0f;
            BackdropFlyerSpeedMax = 200.0f;
            BackdropFlyerColor = Color.White;
            BackdropFlyerRefractRate = 0.1f;
            BackdropFlyerRefractAmount = 1.0f;
            BackdropFlyerParallax = 1.0f;
            PathfinderBonus = 1.0f;
            Brightness = 0.5f;
            FullBlackTime = 1.0f;
            FadeInTime = 2.0f;
            Parallax = 10.0f;
            TileAssembleSound = "MapAssemble";
            UnexploredContrast = 0;
            UnexploredSaturation = 0.5f;
            TilePhaseInTimeMin = 0.5f;
            TilePhaseInTimeMax = 1.0f;
            ExploreVisionMultiplier = 1.0f;
            // Both bloom settings start from the same preset entry; files from version 16 on
            // replace them with loaded settings.
            BackgroundBloomSetting = BloomSettings.PresetSettings[8];
            TerrainBloomSetting = BloomSettings.PresetSettings[8];
            // Replaces the field-initialised list with one holding a single "Default" layer; a
            // file older than version 7 keeps this layer, while later files clear it before
            // loading theirs.
            m_terrainLayerData = new List<TerrainLayerData>();
            m_terrainLayerData.Add(new TerrainLayerData("Default"));
            // Copies the name as it is now; a later change to m_name, such as the one load makes,
            // does not update TitleId.
            TitleId = m_name;
            UseHintText = true;
            ShowCharacterLoad = true;
            DropLoot = true;
            GiveXp = true;
            UnlimitedVision = false;
            Revisitable = false;
            CanReturnToHub = true;
            StartingScoreMultiplier = 1;
            ScoreMultiplierTick = 15.0f;
            ScoreMultiplierTickIncrease = 1.0f;
        }

        /// <summary>
        /// Retrieves textures associated with the level
        /// </summary>
        /// <param name="textures">The list of textures</param>
        /// <param name="visited">Packages that have been visited for the same request</param>
        public override void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            // The visited set lets shared or nested packages be walked once per request and stops
            // cycles; a map already visited adds nothing.
            if (visited.Contains(this))
                return;
            // Added before walking the children so that a child pointing back to this map returns
            // at once.
            visited.Add(this);

            // packages in this instance
            PackageAttribute.GetTextureNames(this, textures, visited);

            // terrain layers
            foreach (TerrainLayerData layer in m_terrainLayerData)
                layer.getTextureNames(textures, visited);

            // backdrop tiles
            foreach (string name in BackdropTiles)
                GameDataManager.getTextureNames("BackdropTiles\\" + name, textures, visited);

            // backdrop flyers
            foreach (string name in BackdropFlyers)
                GameDataManager.getTextureNames("BackdropFlyers\\" + name, textures, visited);

            // find textures from things
            foreach (MapThing thing in PreplacedBackdropFlyers)
                thing.getTextureNames(textures, visited);

            // find textures from groups
            foreach (MapThingGroup group in ThingGroups)
                group.getTextureNames(textures, visited);

            // find textures from spawn points
            foreach (SpawnPointData spawn in m_spawnPointData)
                spawn.getTextureNames(textures, visited);

            // find textures from scripts
            ScriptManager.reset();
            // The shared ScriptManager is reset and fed this map's scripts before getAllScripts is
            // read, so the scripts walked below come from this parse; only those reporting isValid
            // contribute textures.
            ScriptManager.parseScripts(m_scripts);
            foreach (Script script in ScriptManager.getAllScripts())
            {
                if (script.isValid())
                    script.getTextureNames(textures, visited);
            }

            // find textures from plots
            if (CanPlantSeeds)
            {
                // Plot textures are gathered only when seeds can be planted on this map, from the
                // global generator list rather than from the map's own things.
                foreach (GeneratorData plotData in GameDataManager.getGeneratorData())
                {
                    InteractData interactData = plotData.m_thingData.Interaction;
                    // A generator qualifies when it has interaction data, is not itself a build
                    // plot and its plot type is not WORLD; generators with no Interaction are
                    // skipped.
                    if (interactData != null && !interactData.BuildPlot && interactData.PlotType != InteractData.BuildPlotType.WORLD)
                        plotData.getTextureNames(textures, visited);
                }
            }
        }

        /// <summary>
        /// Save the game object properties to a separate file
        /// </summary>
        /// <param name="fullFileName"></param>
        public void saveProperties(string fullFileName)
        {
            // properties require an XML text writer
            fullFileName = Path.ChangeExtension(fullFileName, MAP_PROP_EXTENSION);
            // Indentation puts each element on its own line in the written file.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // XmlWriter.Create makes the .prop file, replacing any existing one at that path.
            using (XmlWriter writer = XmlWriter.Create(fullFileName, settings))
            { 
                writer.WriteStartElement(MAP_PROP_ELEMENT_NAME);

                // write the elements
                foreach (PropertyInfo info in this.GetType().GetProperties())
                {
                    System.Type elementType = info.PropertyType;
                    // Only properties carrying MapProperty, on this type or inherited, are
                    // written; each becomes an element named after the property.
                    if (info.IsDefined(typeof(MapPropertyAttribute), true))
                    {
                        object value = info.GetValue(this, null);
                        // Booleans are lowered because bool.ToString gives "True", while XML
                        // reading expects "true". Other values use the invariant culture, so 0.5
                        // is written as "0.5" whatever the machine's culture. A null value gives
                        // an empty element.
                        writer.WriteElementString(info.Name, value == null ? null : elementType.Equals(typeof(bool)) ? value.ToString().ToLower() : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }

                // hint text is written differently- grouped together
                ProgressManager.FlagSet setFilter = ProgressManager.FlagSet.NULL;
                // Hints in a row that share both Flag and FlagSet go into one HintText element,
                // their texts joined by single spaces. For (A,f1,"h1"), (A,f1,"h2"), (B,f1,"h3")
                // the output is "h1 h2" under A/f1, then "h3" under B/f1; matching hints that are
                // not next to each other get separate elements.
                string flagFilter = null;
                foreach (HintTextData hintText in m_hintText)
                    if (!hintText.Flag.Equals(flagFilter) || hintText.FlagSet != setFilter)
                    { // new element
                        // Closes the previous group's element; on the first hint flagFilter is
                        // still null, so there is nothing to close.
                        if (flagFilter != null)
                            writer.WriteEndElement();
                        flagFilter = hintText.Flag;
                        setFilter = hintText.FlagSet;
                        writer.WriteStartElement(HINT_TEXT_ELEMENT);
                        writer.WriteAttributeString(FLAG_SET_ATTRIBUTE, setFilter.ToString());
                        writer.WriteAttributeString(FLAG_ATTRIBUTE, flagFilter);
                        writer.WriteValue(hintText.HintText);
                    }
                    else
                    { // just whitespace and lines
                        // loadProperties splits element content on single spaces, so a hint text
                        // must hold no space to come back as one entry.
                        writer.WriteWhitespace(" ");
                        writer.WriteValue(hintText.HintText);
                    }

                // Closes the last open group; with no hint text at all, no HintText element was
                // started.
                if (flagFilter != null)
                    writer.WriteEndElement();   // HINT_TEXT_ELEMENT
                writer.WriteEndElement();   // MAP_PROP_ELEMENT_NAME
            }
        }

        /// <summary>
        /// Saves this game object to a stream
        /// </summary>
        /// <param name="mapSaveData"></param>
        /// <returns>false if save failed</returns>
        public bool save(string fullFileName, ISaveData mapSaveData)
        {
            // Only the current layout is written, so the version is always VERSION and load reads
            // every block.
            mapSaveData.saveInt(VERSION);   // always the current version
            
            // spawn
            mapSaveData.saveInt(m_spawnPointData.Count);
            // Each list is written as its count followed by its items, which load relies on to
            // know how many to read.
            foreach (SpawnPointData spawnData in m_spawnPointData)
                spawnData.save(mapSaveData);

            // properties
            mapSaveData.saveInt(StartingCash);
            // The write order from here down must match load's read order exactly; these first
            // fields belong to versions 1 to 6.
            mapSaveData.saveString(m_name);
            mapSaveData.saveString(m_lootTableName);
            mapSaveData.saveFloat(PathfinderBonus);
            mapSaveData.saveFloat(ScrollSpeed);
            // Narrowed to float to match load, which reads this field with loadFloat.
            mapSaveData.saveFloat((float)ScrollAngle);
            mapSaveData.saveInt(m_size.X);
            mapSaveData.saveInt(m_size.Y);
            mapSaveData.saveString(MusicName);
            mapSaveData.saveString(AmbienceName);
            
            // terrain
            mapSaveData.saveInt(m_terrainLayerData.Count);
            // Writes each entry in the list, including any linked layers that load placed in it.
            foreach (TerrainLayerData data in m_terrainLayerData)
                data.save(mapSaveData);

            // scripts
            mapSaveData.saveStringList(m_scripts);
           
            // backdrop
            mapSaveData.saveStringList(BackdropTiles);
            mapSaveData.saveInt(BackdropColumns);
            mapSaveData.saveColor(BackdropColor);
            mapSaveData.saveStringList(BackdropFlyers);
            mapSaveData.saveFloat(BackdropFlyerIntervalMin);
            mapSaveData.saveFloat(BackdropFlyerIntervalMax);
            mapSaveData.saveFloat(BackdropFlyerSpeedMin);
            mapSaveData.saveFloat(BackdropFlyerSpeedMax);
            mapSaveData.saveColor(BackdropFlyerColor);
            mapSaveData.saveFloat(FullBlackTime);
            mapSaveData.saveFloat(FadeInTime);
            mapSaveData.saveFloat(BackdropFlyerRefractRate);
            mapSaveData.saveFloat(BackdropFlyerRefractAmount);
            mapSaveData.saveInt(BackdropRows);
            mapSaveData.saveFloat(BackdropTileRefractRate);
            mapSaveData.saveFloat(BackdropTileRefractAmount);
            // Loose things in m_things are not written; only pre-placed backdrop flyers and,
            // below, thing groups carry things.
            mapSaveData.saveInt(PreplacedBackdropFlyers.Count);
            foreach (MapThing thing in PreplacedBackdropFlyers)
                thing.save(mapSaveData);

            // version 16
            BackgroundBloomSetting.save(mapSaveData);
            TerrainBloomSetting.save(mapSaveData);

            // version 17
            mapSaveData.saveFloat(BackdropFlyerParallax);

            // version 18
            mapSaveData.saveString(TileAssembleSound);

            // version 19
            mapSaveData.saveEnum(TerrainType);
            mapSaveData.saveColor(UnexploredColor);

            // version 20
            mapSaveData.saveInt(ThingGroups.Count);
            foreach (MapThingGroup group in ThingGroups)
                group.save(mapSaveData);

            // version 21
            mapSaveData.saveFloat(Brightness);

            // version 22
            mapSaveData.saveBool(PlayerStartFall);

            // version 23
            mapSaveData.saveFloat(UnexploredContrast);
            mapSaveData.saveFloat(UnexploredSaturation);

            // version 24
            mapSaveData.saveFloat(TilePhaseInTimeMin);
            mapSaveData.saveFloat(TilePhaseInTimeMax);

            // version 25
            mapSaveData.saveString(TerrainLightTexture);
            mapSaveData.saveVector2(TerrainLightVelocity);

            // version 26
            mapSaveData.saveBool(KeepWeapons);

            // version 27
            mapSaveData.saveBool(CanPlantSeeds);

            // version 28
            mapSaveData.saveString(TitleId);
            
            // version 29
            mapSaveData.saveBool(NoWeapons);

            // version 30
            mapSaveData.saveFloat(Parallax);

            // version 31
            mapSaveData.saveFloat(BackdropSaturation);

            // version 32
            mapSaveData.saveVector2(Camera.getLocation());
            // Saves the global camera's current position and zoom, so the map records the view at
            // the time of saving; load applies it only in the editor.
            mapSaveData.saveFloat(Camera.Zoom);


            // write the map binary data
            {
                try 
                {
                    // File.Create replaces any existing map file; the stream is written from the
                    // data gathered above.
                    using (FileStream stream = File.Create(fullFileName))
                    {
                        mapSaveData.toStream(stream);

                        // The .prop file is written while the map file is still open, inside the
                        // same try, so a failure in either makes save return false, even when the
                        // map file has already been written.
                        saveProperties(fullFileName);
                    }
                }
                catch(Exception)
                {
                    // Any exception from the file writes becomes a false result; errors from the
                    // calls before the try are not caught here.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Load the game object properties from a separate file
        /// </summary>
        /// <param name="fullFileName"></param>
        private void loadProperties(string fullFileName)
        {
            // properties are saved as an XML text file
            fullFileName = Path.ChangeExtension(fullFileName, MAP_PROP_EXTENSION);
            // With no .prop file, the method returns before the hint list is cleared, so existing
            // hint text and all property values stay as they are.
            if (!File.Exists(fullFileName))
                return; 

            // Hint text is rebuilt entirely from the file rather than merged with what was there.
            m_hintText.Clear();

            // Uses the default reader settings; all nodes after the root element are visited, and
            // only elements are acted on.
            using (XmlReader reader = XmlReader.Create(fullFileName))
            {
                // load class elements
                if (!reader.ReadToFollowing(MAP_PROP_ELEMENT_NAME))
                    return;
                // Reads node by node through the rest of the document; text and whitespace between
                // elements are passed over.
                while (reader.Read())
                {
                    XmlNodeType nodeType = reader.NodeType;
                    if (nodeType == XmlNodeType.Element)
                    {
                        // parse element
                        string name = reader.Name;
                        // Hint text elements carry their flag in attributes and several hints in
                        // their content, so they cannot be set through a property.
                        if (name.Equals(HINT_TEXT_ELEMENT))
                        { // special case for hint text
                            ProgressManager.FlagSet set = ProgressManager.FlagSet.NULL;
                            string flagName = string.Empty;
                            // Attributes missing from the element leave FlagSet as NULL and the
                            // flag name empty; the FlagSet value is matched to the enum ignoring
                            // case.
                            while (reader.MoveToNextAttribute())
                                if (reader.Name.Equals(FLAG_SET_ATTRIBUTE))
                                    set = (ProgressManager.FlagSet)Enum.Parse(typeof(ProgressManager.FlagSet), reader.Value, true);
                                else if (reader.Name.Equals(FLAG_ATTRIBUTE))
                                    flagName = reader.Value;
                            // Returns the reader from the last attribute to the element itself,
                            // which ReadElementContentAsString requires.
                            reader.MoveToElement();
                            // The element's text and the single-space whitespace saveProperties
                            // wrote between hints read back as one string, so "h1 h2" splits into
                            // two entries sharing the element's flag.
                            string[] hintStrings = reader.ReadElementContentAsString().Split(new char[]{' '});
                            foreach(string hintString in hintStrings)
                                m_hintText.Add(new HintTextData(set, flagName, hintString));
                        }
                        else
                        {
                            // find the property
                            PropertyInfo info = this.GetType().GetProperty(name);
                            // Any public property of the runtime type whose name matches exactly
                            // is set, whether or not it carries MapProperty; elements with no
                            // matching property are ignored. The content is converted to the
                            // property's type.
                            if (info != null)
                                info.SetValue(this, reader.ReadElementContentAs(info.PropertyType, null), null);
                        }
                    }
                }

            } // end properties file reading
        }

        /// <summary>
        /// Loads data from a stream
        /// </summary>
        /// <param name="loadData"></param>
        private void load(ILoadData loadData)
        {
            // Each block below reads only if the file's version is at least the one that
            // introduced it, so the reads stay aligned with the order save wrote them.
            int version = loadData.loadInt();
            if (version >= 1)
            {
                // Files older than version 20 store loose things ahead of the spawn points, so
                // they must be read here even when all are dropped.
                if (version < 20)
                {
                    m_things.Clear();
                    int numThings = loadData.loadInt();  // in most cases this will be zero
                    for (int i = 0; i < numThings; i++)
                    {
                        // Every thing is built from the stream before it is filtered, so skipped
                        // things still use up their bytes and the following fields stay aligned.
                        MapThing thing = new MapThing(loadData);
                        if (thing.DataType == GameData.Type.TERRAIN)
                            continue;  // backwards compatibility, this should no longer happen
                        if (thing.DataType == GameData.Type.UNIT && GameDataManager.getUnitData(thing.getName()) == null)
                            continue;  // this shouldn't happen BUT cant break backwards compatibility
                        if (thing.DataType == GameData.Type.OBSTACLE && GameDataManager.getObstacleData(thing.getName()) == null)
                            continue;  // this shouldn't happen BUT cant break backwards compatibility
                        // A generator with no generator data is turned into an obstacle when
                        // obstacle data of that name exists, and is dropped otherwise.
                        if (thing.DataType == GameData.Type.GENERATOR && GameDataManager.getGeneratorData(thing.getName()) == null)
                        {
                            if (GameDataManager.getObstacleData(thing.getName()) != null)
                                thing.DataType = GameData.Type.OBSTACLE;  // this thing was originally an obstacle
                            else
                                continue;  // this shouldn't happen BUT cant break backwards compatibility
                        }
                        if (thing.DataType == GameData.Type.LOOT && GameDataManager.getLootTableData(thing.getName()) == null)
                            continue;  // this shouldn't happen BUT cant break backwards compatibility
                        m_things.Add(thing);
                    }
                }

                // Spawn points are cleared and replaced, so loading does not add to any already
                // held.
                m_spawnPointData.Clear();
                int numSpawnPoints = loadData.loadInt();
                for (int i = 0; i < numSpawnPoints; i++)
                {
                    // Each spawn point starts with an empty name, which its own load then sets.
                    SpawnPointData spawnData = new SpawnPointData(string.Empty);
                    spawnData.load(loadData);
                    m_spawnPointData.Add(spawnData);
                }

                StartingCash = loadData.loadInt();
                m_name = loadData.loadString();
                m_lootTableName = loadData.loadString();
            }
            // A block skipped because the file is too old leaves that field at the value set by
            // the constructor or by earlier code.
            if (version >= 2)
            {
                PathfinderBonus = loadData.loadFloat();
            }
            if (version >= 3)
            {
                ScrollSpeed = loadData.loadFloat();
                ScrollAngle = loadData.loadFloat();
            }
            if (version >= 4)
            {
                m_size.X = loadData.loadInt();
                m_size.Y = loadData.loadInt();
            }
            if (version >= 5)
            {
                MusicName = loadData.loadString();
            }
            if (version >= 6)
            {
                AmbienceName = loadData.loadString();
            }
            if (version >= 7)
            {
                // The constructor's Default layer is removed here, so a version 7 or later file
                // decides the full layer list.
                m_terrainLayerData.Clear();
                int numTerrainLayers = loadData.loadInt();
                for (int i = 0; i < numTerrainLayers; i++)
                {
                    // Linked layers are added right after the layer that owns them, flattening
                    // them into one list: two stored layers, the first with one link, give three
                    // entries, layer one, its link, then layer two.
                    TerrainLayerData data = new TerrainLayerData(loadData);
                    m_terrainLayerData.Add(data);
                    // add linked layers too
                    foreach (TerrainLayerData link in data.m_linkedLayers)
                        m_terrainLayerData.Add(link);
                }
            }
            if (version >= 8)
            {
                m_scripts = loadData.loadStringList();
            }
            if (version >= 9)
            {
                BackdropTiles = loadData.loadStringList();
                BackdropColumns = loadData.loadInt();
                BackdropColor = loadData.loadColor();
            }
            if (version >= 10)
            {
                BackdropFlyers = loadData.loadStringList();
                BackdropFlyerIntervalMin = loadData.loadFloat();
                BackdropFlyerIntervalMax = loadData.loadFloat();
                BackdropFlyerSpeedMin = loadData.loadFloat();
                BackdropFlyerSpeedMax = loadData.loadFloat();
                BackdropFlyerColor = loadData.loadColor();
            }
            if (version >= 11)
            {
                FullBlackTime = loadData.loadFloat();
                FadeInTime = loadData.loadFloat();
            }
            if (version >= 12)
            {
                BackdropFlyerRefractRate = loadData.loadFloat();
                BackdropFlyerRefractAmount = loadData.loadFloat();
            }
            if (version >= 13)
            {
                BackdropRows = loadData.loadInt();
            }
            if (version >= 14)
            {
                BackdropTileRefractRate = loadData.loadFloat();
                BackdropTileRefractAmount = loadData.loadFloat();
            }
            if (version >= 15)
            {
                // Terrain things among the backdrop flyers are read and then dropped, which keeps
                // the stream aligned.
                PreplacedBackdropFlyers.Clear();
                int numThings = loadData.loadInt();  
                for (int i = 0; i < numThings; i++)
                {
                    MapThing thing = new MapThing(loadData);
                    if (thing.DataType == GameData.Type.TERRAIN)
                        continue;  // backwards compatibility, this should no longer happen
                    PreplacedBackdropFlyers.Add(thing);
                }
            }
            if (version >= 16)
            {
                BackgroundBloomSetting = new BloomSettings(loadData);
                TerrainBloomSetting = new BloomSettings(loadData);
            }
            if (version >= 17)
            {
                BackdropFlyerParallax = loadData.loadFloat();
            }
            if (version >= 18)
            {
                TileAssembleSound = loadData.loadString();
            }
            if (version >= 19)
            {
                TerrainType = (TerrainTile.TerrainTileType)loadData.loadEnum(typeof(TerrainTile.TerrainTileType));
                UnexploredColor = loadData.loadColor();
            }
            if (version >= 20)
            {
                // Groups are appended to ThingGroups without clearing it first, so loading is
                // meant for a MapData that holds no groups yet.
                int numGroups = loadData.loadInt();
                for (int i = 0; i < numGroups; i++)
                    ThingGroups.Add(new MapThingGroup(loadData));
            }
            if (version >= 21)
            {
                Brightness = loadData.loadFloat();
            }
            if (version >= 22)
            {
                PlayerStartFall = loadData.loadBool();
            }
            if (version >= 23)
            {
                UnexploredContrast = loadData.loadFloat();
                UnexploredSaturation = loadData.loadFloat();
            }
            if (version >= 24)
            {
                TilePhaseInTimeMin = loadData.loadFloat();
                TilePhaseInTimeMax = loadData.loadFloat();
            }
            if (version >= 25)
            {
                TerrainLightTexture = loadData.loadString();
                TerrainLightVelocity = loadData.loadVector2();
            }
            if (version >= 26)
            {
                KeepWeapons = loadData.loadBool();
            }
            if (version >= 27)
            {
                CanPlantSeeds = loadData.loadBool();
            }
            if (version >= 28)
            {
                TitleId = loadData.loadString();
            }
            if (version >= 29)
            {
                NoWeapons = loadData.loadBool();
            }
            if (version >= 30)
            {
                Parallax = loadData.loadFloat();
            }
            if (version >= 31)
            {
                BackdropSaturation = loadData.loadFloat();
            }

            // The camera values are always read from a current-version file, but applied only in
            // the editor; elsewhere they are read and discarded.
            if (version >= VERSION)
            {
                Vector2 position = loadData.loadVector2();
                float zoom = loadData.loadFloat();
                if (World.IN_EDITOR)
                {
                    Camera.moveTo(position);
                    Camera.setZoom(zoom);
                }
            }
        }

        /// <summary>
        /// Reads map data from an xml file
        /// </summary>
        /// <param name="fullFileName"></param>
        public void loadXML(string fullFileName)
        {
            // The thing ID counter is reset before the file check, so it is reset even when the
            // file is missing and nothing loads.
            MapThing.resetHighID();

            // A missing map file leaves this MapData unchanged apart from the ID reset, and the
            // .prop file is not read either.
            if (!File.Exists(fullFileName))
                return;       
     
            using (MemoryStream memStream = new MemoryStream())
            {
                Stopwatch sw;
                // read from disk and parse the data
                {
                    sw = Stopwatch.StartNew();
                    ILoadData loadData;
                    using (FileStream stream = File.OpenRead(fullFileName))
                    {
                        // SetLength sizes the memory stream's buffer to the whole file, and
                        // reading straight into GetBuffer leaves the memory stream's position at
                        // 0, so parsing starts at the first byte.
                        memStream.SetLength(stream.Length);
                        stream.Read(memStream.GetBuffer(), 0, (int)stream.Length);
                        stream.Close();
                    }
                    // The stopwatch timings in this method are taken but not kept or reported.
                    loadData = new XMLLoadData(memStream);
                    sw.Stop();

                    sw = Stopwatch.StartNew();
                    load(loadData);
                    // The .prop file is read after the stream, so for a property stored in both,
                    // its value replaces the stream's.
                    loadProperties(fullFileName);

                    sw.Stop();
                }
            }
        }

        /// <summary>
        /// Reads map data from a binary file
        /// </summary>
        /// <param name="fullFileName"></param>
        public void loadBinary(string fullFileName)
        {
            // Same steps as loadXML, but the in-memory bytes are parsed through a BinaryReader
            // instead of the XML loader.
            MapThing.resetHighID();

            if (!File.Exists(fullFileName))
                return;

            using (MemoryStream memStream = new MemoryStream())
            {
                // The reader wraps the memory stream before it is filled; because the file is
                // copied into the buffer directly, the stream's position is still 0 when load
                // starts reading.
                using (BinaryReader reader = new BinaryReader(memStream))
                {
                    Stopwatch sw;
                    
                    // read from disk and parse the data
                    {
                        sw = Stopwatch.StartNew();
                        using (FileStream stream = File.OpenRead(fullFileName))
                        {
                            memStream.SetLength(stream.Length);
                            stream.Read(memStream.GetBuffer(), 0, (int)stream.Length);
                            stream.Close();
                        }
                        sw.Stop();

                        sw = Stopwatch.StartNew();
                        // load runs before loadProperties so that .prop values replace overlapping
                        // ones from the binary data.
                        load(new BinaryLoadData(reader));
                        loadProperties(fullFileName);
                        sw.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// returns all map things
        /// </summary>
        public List<MapThing> getAllThings()
        {
            // Builds a new list each call: the loose things first, then each group's things in
            // group order. Adding to or removing from the result does not change m_things or the
            // groups.
            List<MapThing> things = new List<MapThing>();
            things.AddRange(m_things);
            foreach (MapThingGroup group in ThingGroups)
                things.AddRange(group.getThings());
            return things;
        }

        /// <summary>
        /// returns the data for a particular spawn point
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public SpawnPointData getSpawnPointData(string name)
        {
            // Linear search by exact, case-sensitive name; with duplicate names the first spawn
            // point wins, and null means no match.
            foreach (SpawnPointData data in m_spawnPointData)
                if (data.m_name == name)
                    return data;
            return null;
        }

        /// <summary>
        /// Returns the default map path
        /// </summary>
        /// <returns></returns>
        public static string getDefaultMapPath()
        {
            // Joins the asset root with "Maps/", so a root of "Content" gives "Content" plus the
            // separator plus "Maps/".
            return Path.Combine(AssetManager.getRootDirectory(), DEFAULT_MAP_PATH);
        }
    }
}
