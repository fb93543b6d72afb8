/*
 * Loads the game's XML data files into static lists and dictionaries, then answers lookups,
 * resolves texture files and sets properties by reflection for the data readers. Loading can run
 * in one call through readGameData, or in stages. In the staged path, readInitGameData loads what
 * launch needs and startReadingGameData queues every remaining file. continueReadingGameData then
 * drains that queue one time slice per call until it returns false. Each loader switches the
 * process-wide current directory to the working directory so the relative "Game" paths resolve,
 * then switches it back. Lookups scan lists case-insensitively by name or read the text and
 * animation dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;

using Microsoft.Xna.Framework;

using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;

namespace FENRELIX {

    /// <summary>
    /// Manages the loading of database data.
    /// </summary>
    public static class GameDataManager {
        /// <summary>
        /// Root folder used by the parameterless readGameData and by getTextureName. It is public
        /// and writable, so changing it moves both the data load and the texture search.
        /// </summary>
        public static string ContentDirectory = "Content";
        /// <summary>
        /// Lists containing all instances of each data type.
        /// </summary>
        private static List<PlayerData> m_playerData = new List<PlayerData>();
        /// <summary>
        /// Unit records from every file under the Units folder, added in sorted file order.
        /// getUnitData() hands out this list itself, so later loads and caller changes show through
        /// it.
        /// </summary>
        private static List<UnitData> m_npcData = new List<UnitData>();
        private static List<MapData> m_mapData = new List<MapData>();
        private static List<MapLayoutData> m_mapLayoutData = new List<MapLayoutData>();
        private static List<FlyerData> m_flyerData = new List<FlyerData>();
        /// <summary>
        /// Filled from six weapon files. The same files also feed m_projectileData and
        /// m_damageFieldData, each through its own reader.
        /// </summary>
        private static List<WeaponData> m_weaponData = new List<WeaponData>();
        private static List<ProjectileData> m_projectileData = new List<ProjectileData>();
        private static List<DamageFieldData> m_damageFieldData = new List<DamageFieldData>();
        private static List<ObstacleData> m_obstacleData = new List<ObstacleData>();
        private static List<GeneratorData> m_generatorData = new List<GeneratorData>();
        /// <summary>
        /// Terrain tiles use the ObstacleData type and reader but live in their own list.
        /// getObstacleData never returns a terrain tile, and getTerrainTileData never returns an
        /// obstacle.
        /// </summary>
        private static List<ObstacleData> m_terrainTileData = new List<ObstacleData>();
        private static List<LootTableData> m_lootTableData = new List<LootTableData>();
        /// <summary>
        /// Keyed by each animation's m_name. A later file overwrites an earlier entry with the same
        /// name, so file order decides which definition survives.
        /// </summary>
        private static Dictionary<string, AnimationData> m_animationData = new Dictionary<string, AnimationData>(ASCIIStringComparer.Default);
        /// <summary>
        /// Keyed by TextData.Id through readTextData. An entry from a later file replaces one with
        /// the same Id.
        /// </summary>
        private static Dictionary<string, TextData> m_textData = new Dictionary<string, TextData>(ASCIIStringComparer.Default);
        private static List<ConversationData> m_conversationData = new List<ConversationData>();
        private static List<LeaderboardData> m_leaderboardData = new List<LeaderboardData>();

        /// <summary>
        /// Each member selects one reader branch in continueReadingGameData. MapData has no branch
        /// there, so a queued MapData entry would reach the default case and throw
        /// ArgumentException. SubtitleData passes the file to Subtitles.load instead of filling a
        /// collection here.
        /// </summary>
        private enum GameDataLoadType {
            PlayerData,
            UnitData,
            MapData,
            MapLayoutData,
            FlyerData,
            WeaponData,
            ProjectileData,
            DamageFieldData,
            ObstacleData,
            GeneratorData,
            TerrainTileData,
            LootTableData,
            AnimationData,
            TextData,
            ConversationData,
            LeaderboardData,
            SubtitleData
        }

        /// <summary>
        /// One queued piece of loading work: which reader to run, and a file path relative to the
        /// working directory that continueReadingGameData switches to.
        /// </summary>
        private struct GameDataLoadParams {
            public GameDataLoadType Type;
            public string Path;

            public GameDataLoadParams(GameDataLoadType type, string path) {
                Type = type;
                Path = path;
            }
        }
        /// <summary>
        /// Filled by startReadingGameData and drained by continueReadingGameData. Nothing here
        /// clears it, so calling startReadingGameData twice queues every file twice and each one is
        /// read twice.
        /// </summary>
        private static Queue<GameDataLoadParams> m_gameDataLoadParams = new Queue<GameDataLoadParams>();

        /// <summary>
        /// Reads one text file for the given language and stores each entry under its Id, replacing
        /// any earlier entry with that Id. The path goes through
        /// CustomContentManager.ConvertWinPath before TextData.readTextXml sees it.
        /// </summary>
        private static void readTextData(string file, Dictionary<string, TextData> textData, string lang) {
            foreach (TextData data in TextData.readTextXml(CustomContentManager.ConvertWinPath(file), lang)) {
                textData[data.Id] = data;
            }
        }

        /// <summary>
        /// Launch-time load. It reads the players, LaunchText.xml and LaunchAnimations.xml, and
        /// swaps every list the queue appends to for a fresh empty one. It must run before the
        /// queued loads, because it throws away whatever those collections already hold. If
        /// workingDir does not exist, it returns without loading anything or touching the current
        /// directory.
        /// </summary>
        public static void readInitGameData(string workingDir) {
            // Saved so the process-wide current directory can be restored at the end. The "Game"
            // paths below only resolve while workingDir is current.
            string cur = Directory.GetCurrentDirectory();
            if (!Directory.Exists(workingDir)) {
                return;
            }
            Directory.SetCurrentDirectory(workingDir);
            string baseDir = "Game" + Path.DirectorySeparatorChar;
            // Read player data
            m_playerData = new List<PlayerData>(1);
            m_playerData = PlayerData.readPlayerXml(baseDir + "Players.xml");
            // These numbers only set the starting capacity of each collection; the lists still
            // grow past them as queued files are added.
            m_npcData = new List<UnitData>(128);
            m_weaponData = new List<WeaponData>(209);
            m_projectileData = new List<ProjectileData>(181);
            m_damageFieldData = new List<DamageFieldData>(9);
            m_obstacleData = new List<ObstacleData>(322);
            m_generatorData = new List<GeneratorData>(54);
            m_lootTableData = new List<LootTableData>(182);
            m_terrainTileData = new List<ObstacleData>(226);
            m_mapLayoutData = new List<MapLayoutData>(1);
            m_flyerData = new List<FlyerData>(123);
            m_conversationData = new List<ConversationData>(66);
            m_leaderboardData = new List<LeaderboardData>(4);
            m_textData = new Dictionary<string, TextData>(1213, ASCIIStringComparer.Default);
            // startReadingGameData skips LaunchText.xml and LaunchAnimations.xml by name, so the
            // entries loaded here are not read a second time.
            readTextData(baseDir + @"Text\LaunchText.xml", m_textData, Localization.Lang);
            m_animationData = new Dictionary<string, AnimationData>(1024, ASCIIStringComparer.Default);
            foreach (AnimationData anim in AnimationData.readAnimationXml(baseDir + @"Animations\LaunchAnimations.xml")) {
                m_animationData[anim.m_name] = anim;
            }
            Directory.SetCurrentDirectory(cur);
        }

        /// <summary>
        /// Builds the loading queue without reading any data. Weapon files come first, and each is
        /// queued three times because the weapon, projectile and damage-field readers each parse
        /// the same file. Then come animations, obstacles, generators, loot, units, terrain tiles,
        /// layouts, flyers, conversations, text, leaderboards and subtitles. Players are not
        /// queued; they come only from readInitGameData.
        /// </summary>
        public static void startReadingGameData(string workingDir) {
            string cur = Directory.GetCurrentDirectory();
            if (!Directory.Exists(workingDir)) {
                return;
            }
            Directory.SetCurrentDirectory(workingDir);
            string baseDir = "Game" + Path.DirectorySeparatorChar;
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.WeaponData, baseDir + @"Weapons\Weapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.ProjectileData, baseDir + @"Weapons\Weapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.DamageFieldData, baseDir + @"Weapons\Weapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.WeaponData, baseDir + @"Weapons\RangedWeapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.ProjectileData, baseDir + @"Weapons\RangedWeapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.DamageFieldData, baseDir + @"Weapons\RangedWeapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.WeaponData, baseDir + @"Weapons\MeleeWeapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.ProjectileData, baseDir + @"Weapons\MeleeWeapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.DamageFieldData, baseDir + @"Weapons\MeleeWeapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.WeaponData, baseDir + @"Weapons\MoveWeapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.ProjectileData, baseDir + @"Weapons\MoveWeapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.DamageFieldData, baseDir + @"Weapons\MoveWeapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.WeaponData, baseDir + @"Weapons\EnemyWeapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.ProjectileData, baseDir + @"Weapons\EnemyWeapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.DamageFieldData, baseDir + @"Weapons\EnemyWeapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.WeaponData, baseDir + @"Weapons\SpecialWeapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.ProjectileData, baseDir + @"Weapons\SpecialWeapons.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.DamageFieldData, baseDir + @"Weapons\SpecialWeapons.xml"));
            // Directory.GetFiles returns no guaranteed order, so the names are sorted. This keeps
            // the load order, and therefore which duplicate animation name wins, the same on every
            // run. Every file in the folder is queued whatever its extension, except
            // LaunchAnimations.xml.
            string[] files = Directory.GetFiles(baseDir + "Animations");
            Array.Sort(files);
            foreach (string file in files) {
                if (Path.GetFileName(file) == "LaunchAnimations.xml") {
                    continue;
                }
                m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.AnimationData, file));
            }
            // Sorted for a stable order. getObstacleData returns the first match, so this order
            // decides which of two same-named obstacles is found.
            string[] fileList = Directory.GetFiles(baseDir + "Obstacles");
            Array.Sort(fileList);
            foreach (string file in fileList) {
                m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.ObstacleData, file));
            }
            // Generator and loot files are named explicitly rather than listed from a folder, so a
            // new loot file is only read once it is added here and in readGameData.
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.GeneratorData, baseDir + @"Generators.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.LootTableData, baseDir + @"Loot\MiscLoot.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.LootTableData, baseDir + @"Loot\EnemyLoot.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.LootTableData, baseDir + @"Loot\MoneyLoot.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.LootTableData, baseDir + @"Loot\StructureSeeds.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.LootTableData, baseDir + @"Loot\UpgradeLoot.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.LootTableData, baseDir + @"Loot\WeaponKits.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.LootTableData, baseDir + @"Loot\WeaponSeeds.xml"));

            // Sorted so units are added in the same order each run; getUnitData returns the first
            // name match.
            string[] unitList = Directory.GetFiles(baseDir + "Units");
            Array.Sort(unitList);
            foreach (string file in unitList) {
                m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.UnitData, file));
            }
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.TerrainTileData, baseDir + @"TerrainTiles.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.MapLayoutData, baseDir + @"MapLayouts.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.FlyerData, baseDir + @"FlyerSettings.xml"));
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.ConversationData, baseDir + @"Conversations.xml"));
            // These files are not sorted, so if two files define the same Id, the surviving entry
            // depends on GetFiles order. EndsWith is case-sensitive, so a file ending in ".XML" is
            // skipped.
            foreach (string file in Directory.GetFiles(baseDir + @"Text")) {
                if (!file.EndsWith(".xml") || Path.GetFileName(file) == "LaunchText.xml") {
                    continue;
                }
                m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.TextData, file));
            }
            m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.LeaderboardData, baseDir + @"Leaderboards.xml"));
            // Subtitles
            string dir = "Subtitles" + Path.DirectorySeparatorChar + Localization.Lang;
            if (!Directory.Exists(dir)) {
                dir = "Subtitles" + Path.DirectorySeparatorChar + Localization.DefaultLang;
            }
            // Only .csv files are queued, and they are queued in GetFiles order.
            foreach (string file in Directory.GetFiles(dir, "*.csv")) {
                m_gameDataLoadParams.Enqueue(new GameDataLoadParams(GameDataLoadType.SubtitleData, file));
            }
            Directory.SetCurrentDirectory(cur);
        }

        /// <summary>
        /// Reads queued files for about one time slice per call and returns true while work
        /// remains. Callers call it again, for example once per frame, until it returns false. If
        /// workingDir is missing, it returns false at once and leaves the queue as it is, so the
        /// result looks the same as a finished load.
        /// </summary>
        public static bool continueReadingGameData(GameTime gameTime, string workingDir) {
            string cur = Directory.GetCurrentDirectory();
            if (!Directory.Exists(workingDir)) {
                return false;
            }
            Directory.SetCurrentDirectory(workingDir);
            // 1000 / 15 is integer division and gives 66, so the budget is 66 ms, about one frame
            // at 15 frames per second.
            TimeSpan budget = TimeSpan.FromMilliseconds(1000 / 15);
            Stopwatch stopwatch = Stopwatch.StartNew();
            // The time is checked only before each file. A call always reads at least one file
            // when the queue is not empty, and one slow file can run past the 66 ms.
            while (m_gameDataLoadParams.Count > 0 && stopwatch.ElapsedMilliseconds < budget.TotalMilliseconds) {
                GameDataLoadParams param = m_gameDataLoadParams.Dequeue();
                string file = param.Path;
                switch (param.Type) {
                    case GameDataLoadType.PlayerData:
                        // startReadingGameData never queues this type; it stays so a PlayerData
                        // entry queued another way still has a reader.
                        m_playerData.AddList(PlayerData.readPlayerXml(file));
                        break;
                    case GameDataLoadType.UnitData:
                        m_npcData.AddList(UnitData.readUnitXml(file));
                        break;
                    case GameDataLoadType.WeaponData:
                        m_weaponData.AddList(WeaponData.readWeaponXml(file));
                        break;
                    case GameDataLoadType.ProjectileData:
                        m_projectileData.AddList(ProjectileData.readProjectileXml(file));
                        break;
                    case GameDataLoadType.DamageFieldData:
                        m_damageFieldData.AddList(DamageFieldData.readDamageFieldXml(file));
                        break;
                    case GameDataLoadType.ObstacleData:
                        m_obstacleData.AddList(ObstacleData.readObstacleXml(file));
                        break;
                    case GameDataLoadType.GeneratorData:
                        m_generatorData.AddList(GeneratorData.readGeneratorXml(file));
                        break;
                    case GameDataLoadType.LootTableData:
                        m_lootTableData.AddList(LootTableData.readLootXml(file));
                        break;
                    case GameDataLoadType.TerrainTileData:
                        // Terrain tiles go through the obstacle reader but into their own list.
                        m_terrainTileData.AddList(ObstacleData.readObstacleXml(file));
                        break;
                    case GameDataLoadType.MapLayoutData:
                        m_mapLayoutData.AddList(MapLayoutData.readXml(file));
                        break;
                    case GameDataLoadType.FlyerData:
                        m_flyerData.AddList(FlyerData.read(file));
                        break;
                    case GameDataLoadType.AnimationData:
                        // Animations and text go into dictionaries, so a repeated name overwrites
                        // the old entry instead of adding a second one as the lists would.
                        foreach (AnimationData anim in AnimationData.readAnimationXml(file)) {
                            m_animationData[anim.m_name] = anim;
                        }
                        break;
                    case GameDataLoadType.TextData:
                        readTextData(file, m_textData, Localization.Lang);
                        break;
                    case GameDataLoadType.ConversationData:
                        m_conversationData.AddList(ConversationData.read(file));
                        break;
                    case GameDataLoadType.LeaderboardData:
                        m_leaderboardData.AddList(LeaderboardData.readLeaderboardXml(file));
                        break;
                    case GameDataLoadType.SubtitleData:
                        // Subtitles are handed to Subtitles.load, and this class keeps nothing
                        // from them.
                        Subtitles.load(file);
                        break;
                    default:
                        // Reached by any load type without a case, such as MapData; the files
                        // still queued behind it stay in the queue.
                        throw new ArgumentException("unhandled game data load type: " + param.Type);
                }
            }
            stopwatch.Stop();
            Directory.SetCurrentDirectory(cur);
            // True means files remain and the caller must call again.
            return m_gameDataLoadParams.Count > 0;
        }

        /// <summary>
        /// Loads everything in one blocking call. Unlike the queued path, it assigns new
        /// collections instead of appending, so calling it again replaces the data rather than
        /// repeating it. It also reads LaunchText.xml and LaunchAnimations.xml, because no file is
        /// excluded. A reader that throws stops the load partway, with the later collections still
        /// holding their earlier contents.
        /// </summary>
        public static void readGameData(string workingDir) {
            string cur = Directory.GetCurrentDirectory();
            if (!Directory.Exists(workingDir)) {
                return;
            }
            Directory.SetCurrentDirectory(workingDir);
            string baseDir = "Game" + Path.DirectorySeparatorChar;
            m_playerData = PlayerData.readPlayerXml(baseDir + "Players.xml");
            // Read Unit data
            m_npcData = new List<UnitData>();
            string[] unitList = Directory.GetFiles(baseDir + "Units");
            Array.Sort(unitList);
            foreach (string file in unitList) {
                // Units are added in sorted file order, the same order the queued path uses.
                m_npcData.AddRange(UnitData.readUnitXml(file));
            }
            // Read Weapon data
            m_weaponData = WeaponData.readWeaponXml(baseDir + @"Weapons\Weapons.xml");
            m_projectileData = ProjectileData.readProjectileXml(baseDir + @"Weapons\Weapons.xml");
            m_damageFieldData = DamageFieldData.readDamageFieldXml(baseDir + @"Weapons\Weapons.xml");
            m_weaponData.AddRange(WeaponData.readWeaponXml(baseDir + @"Weapons\RangedWeapons.xml"));
            m_projectileData.AddRange(ProjectileData.readProjectileXml(baseDir + @"Weapons\RangedWeapons.xml"));
            m_damageFieldData.AddRange(DamageFieldData.readDamageFieldXml(baseDir + @"Weapons\RangedWeapons.xml"));
            m_weaponData.AddRange(WeaponData.readWeaponXml(baseDir + @"Weapons\MeleeWeapons.xml"));
            m_projectileData.AddRange(ProjectileData.readProjectileXml(baseDir + @"Weapons\MeleeWeapons.xml"));
            m_damageFieldData.AddRange(DamageFieldData.readDamageFieldXml(baseDir + @"Weapons\MeleeWeapons.xml"));
            m_weaponData.AddRange(WeaponData.readWeaponXml(baseDir + @"Weapons\MoveWeapons.xml"));
            m_projectileData.AddRange(ProjectileData.readProjectileXml(baseDir + @"Weapons\MoveWeapons.xml"));
            m_damageFieldData.AddRange(DamageFieldData.readDamageFieldXml(baseDir + @"Weapons\MoveWeapons.xml"));
            m_weaponData.AddRange(WeaponData.readWeaponXml(baseDir + @"Weapons\EnemyWeapons.xml"));
            m_projectileData.AddRange(ProjectileData.readProjectileXml(baseDir + @"Weapons\EnemyWeapons.xml"));
            m_damageFieldData.AddRange(DamageFieldData.readDamageFieldXml(baseDir + @"Weapons\EnemyWeapons.xml"));
            m_weaponData.AddRange(WeaponData.readWeaponXml(baseDir + @"Weapons\SpecialWeapons.xml"));
            m_projectileData.AddRange(ProjectileData.readProjectileXml(baseDir + @"Weapons\SpecialWeapons.xml"));
            m_damageFieldData.AddRange(DamageFieldData.readDamageFieldXml(baseDir + @"Weapons\SpecialWeapons.xml"));
            // Read Obstacle data
            m_obstacleData = new List<ObstacleData>();
            string[] fileList = Directory.GetFiles(baseDir + "Obstacles");
            Array.Sort(fileList);
            foreach (string file in fileList) {
                m_obstacleData.AddRange(ObstacleData.readObstacleXml(file));
            }
            // Read Generator data
            m_generatorData = GeneratorData.readGeneratorXml(
                baseDir + "Generators.xml");
            // Read Loot Table data
            m_lootTableData = LootTableData.readLootXml(baseDir + @"Loot\MiscLoot.xml");
            m_lootTableData.AddRange(LootTableData.readLootXml(baseDir + @"Loot\EnemyLoot.xml"));
            m_lootTableData.AddRange(LootTableData.readLootXml(baseDir + @"Loot\MoneyLoot.xml"));
            m_lootTableData.AddRange(LootTableData.readLootXml(baseDir + @"Loot\StructureSeeds.xml"));
            m_lootTableData.AddRange(LootTableData.readLootXml(baseDir + @"Loot\UpgradeLoot.xml"));
            m_lootTableData.AddRange(LootTableData.readLootXml(baseDir + @"Loot\WeaponKits.xml"));
            m_lootTableData.AddRange(LootTableData.readLootXml(baseDir + @"Loot\WeaponSeeds.xml"));
            m_terrainTileData = ObstacleData.readObstacleXml(baseDir + "TerrainTiles.xml");
            m_mapLayoutData = MapLayoutData.readXml(baseDir + "MapLayouts.xml");
            m_flyerData = FlyerData.read(baseDir + "FlyerSettings.xml");
            // Animation files are sorted, so same-named animations resolve the same way on every
            // run, as in the queued path.
            m_animationData = new Dictionary<string, AnimationData>(ASCIIStringComparer.Default);
            string[] files = Directory.GetFiles(baseDir + "Animations");
            Array.Sort(files);
            foreach (string file in files) {
                foreach (AnimationData anim in AnimationData.readAnimationXml(file)) {
                    m_animationData[anim.m_name] = anim;
                }
            }
            // Text files are limited to .xml here too, and they are not sorted.
            m_textData = new Dictionary<string, TextData>(ASCIIStringComparer.Default);
            foreach (string file in Directory.GetFiles(baseDir + "Text")) {
                if (!file.EndsWith(".xml")) {
                    continue;
                }
                readTextData(file, m_textData, Localization.Lang);
            }
            m_conversationData = ConversationData.read(baseDir + "Conversations.xml");
            m_leaderboardData = LeaderboardData.readLeaderboardXml(
                baseDir + "Leaderboards.xml");
            Directory.SetCurrentDirectory(cur);
        }

        /// <summary>
        /// Loads from ContentDirectory, which is "Content" unless changed.
        /// </summary>
        public static void readGameData() {
            readGameData(ContentDirectory);
        }

        /// <summary>
        /// Retrieve a Data from one of the lists.
        /// </summary>
        /// <param name="dataType">The type of data to retrieve.</param>
        /// <param name="name">The name of the data to retrieve.</param>
        /// <returns>The data, if found, else null</returns>
        public static GameData getData(
            GameData.Type dataType, string name) {
            // A null or empty name returns null before any lookup, which also keeps a null key
            // away from the animation dictionary.
            if (string.IsNullOrEmpty(name)) {
                return null;
            }
            switch (dataType) {
                case GameData.Type.OBSTACLE:
                    return getObstacleData(name);
                // A generator name that is not found among generators is looked up as an obstacle,
                // so this type can return either GeneratorData or ObstacleData.
                case GameData.Type.GENERATOR:
                    GeneratorData generatorData = getGeneratorData(name);
                    if (generatorData != null) {
                        return generatorData;
                    }
                    return getObstacleData(name);
                case GameData.Type.UNIT:
                    return getUnitData(name);
                case GameData.Type.PROJECTILE:
                    return getProjectileData(name);
                case GameData.Type.LOOT:
                    return getLootTableData(name);
                case GameData.Type.WEAPON:
                    return getWeaponData(name);
                case GameData.Type.DAMAGE_FIELD:
                    return getDamageFieldData(name);
                case GameData.Type.ANIMATION:
                    return getAnimationData(name);
                // Spawn points have no data record. Null here makes getTextureNames fall back to
                // the SpawnIcon asset from getAssetName.
                case GameData.Type.SPAWN_POINT:
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps a type name to GameData.Type. Enum.Parse is tried first and ignores case, so "unit"
        /// matches UNIT. A digit string such as "3" is accepted as that underlying value. If
        /// Enum.Parse throws, including for null, the exception is dropped and the display names
        /// such as "Damage Fields" or "Map Areas" are compared exactly. Anything else returns
        /// UNKNOWN.
        /// </summary>
        public static GameData.Type getType(string typeName) {
            try {
                return (GameData.Type) Enum.Parse(typeof(GameData.Type), typeName, true);
            }
            catch (Exception) {
            }
            
            if (typeName == "OBSTACLE" || typeName == "Obstacles") {
                return GameData.Type.OBSTACLE;
            }
            else if (typeName == "GENERATOR" || typeName == "Structures") {
                return GameData.Type.GENERATOR;
            }
            else if (typeName == "UNIT" || typeName == "Units") {
                return GameData.Type.UNIT;
            }
            else if (typeName == "PROJECTILE" || typeName == "Projectiles") {
                return GameData.Type.PROJECTILE;
            }
            else if (typeName == "DAMAGE_FIELD" || typeName == "Damage Fields") {
                return GameData.Type.DAMAGE_FIELD;
            }
            else if (typeName == "SPAWN_POINT" || typeName == "Spawn Points") {
                return GameData.Type.SPAWN_POINT;
            }
            else if (typeName == "LOOT" || typeName == "Loot") {
                return GameData.Type.LOOT;
            }
            else if (typeName == "MAP_AREA" || typeName == "Map Areas") {
                return GameData.Type.MAP_AREA;
            }
            else if (typeName == "TERRAIN_TILE" || typeName == "Terrain Tiles") {
                return GameData.Type.TERRAIN_TILE;
            }
            return GameData.Type.UNKNOWN;
        }
        

        /// <summary>
        /// Linear scan with a case-insensitive ordinal compare; the first entry whose name matches
        /// wins, and null means no match. A null name matches nothing, because string.Equals
        /// returns false for a null argument. The other by-name list getters below search the same
        /// way.
        /// </summary>
        public static PlayerData getPlayerData(string name) {
            foreach (PlayerData data in m_playerData) {
                if (data.m_name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return data;
                }
            }
            return null;
        }
        public static MapData getMapData(string name) {
            foreach (MapData data in m_mapData) {
                if (data.m_name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return data;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the live list, so a caller's changes are seen by every later lookup.
        /// </summary>
        public static List<UnitData> getUnitData() {
            return m_npcData;
        }
        public static UnitData getUnitData(string name) {
            foreach (UnitData data in m_npcData) {
                if (data.m_name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return data;
                }
            }
            return null;
        }

        public static List<WeaponData> getWeaponData() {
            return m_weaponData;
        }

        public static WeaponData getWeaponData(string name) {
            foreach (WeaponData data in m_weaponData) {
                if (data.m_name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return data;
                }
            }
            return null;
        }
        public static List<ProjectileData> getProjectileData() {
            return m_projectileData;
        }
        public static ProjectileData getProjectileData(string name) {
            foreach (ProjectileData data in m_projectileData) {
                if (data.m_name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return data;
                }
            }
            return null;
        }

        public static DamageFieldData getDamageFieldData(string name) {
            foreach (DamageFieldData data in m_damageFieldData) {
                if (data.m_name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return data;
                }
            }
            return null;
        }
        public static List<ObstacleData> getObstacleData() {
            return m_obstacleData;
        }
        public static ObstacleData getObstacleData(string name) {
            foreach (ObstacleData data in m_obstacleData) {
                if (data.m_name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return data;
                }
            }
            return null;
        }
        public static List<GeneratorData> getGeneratorData() {
            return m_generatorData;
        }

        public static GeneratorData getGeneratorData(string name) {
            foreach (GeneratorData data in m_generatorData) {
                if (data.m_name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return data;
                }
            }
            return null;
        }
        /// <summary>
        /// Searches only the terrain tile list, never m_obstacleData.
        /// </summary>
        public static ObstacleData getTerrainTileData(string name) {
            foreach (ObstacleData data in m_terrainTileData) {
                if (data.m_name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return data;
                }
            }
            return null;
        }
        public static List<LootTableData> getLootTableData() {
            return m_lootTableData;
        }
        public static LootTableData getLootTableData(string name) {
            foreach (LootTableData data in m_lootTableData) {
                if (data.m_name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return data;
                }
            }
            return null;
        }
        /// <summary>
        /// name must not be null, because Dictionary.TryGetValue throws ArgumentNullException for a
        /// null key. getData screens out null and empty names before calling this.
        /// </summary>
        public static AnimationData getAnimationData(string name)
        {
            AnimationData value;
            if (m_animationData.TryGetValue(name, out value)) {
                return value;
            }
            return null;
        }

        /// <summary>
        /// The null check is there because a null key would make TryGetValue throw. An unknown Id
        /// returns null.
        /// </summary>
        public static TextData getTextData(string name) {
            if (name == null) {
                return null;
            }
            TextData value;
            if (m_textData.TryGetValue(name, out value)) {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Falls back to the asset name itself, so with no text entry "Moss_Wall" is displayed as
        /// "Moss_Wall".
        /// </summary>
        public static string getDisplayName(string assetName) {
            TextData textData = getTextData(assetName);
            if (textData != null) {
                return textData.DisplayName;
            }
            return assetName;
        }

        /// <summary>
        /// With no text entry, the result is the asset name followed by a fixed filler paragraph.
        /// </summary>
        public static string getDescription(string assetName) {
            TextData textData = getTextData(assetName);
            if (textData != null) {
                return textData.Description;
            }
            return assetName + " has no description. " + 
                " Lorem ipsum dolor sit amet, consectetur adipisicing elit," + 
                " sed do eiusmod tempor incididunt ut labore et dolore magna aliqua." + 
                " Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi" + 
                " ut aliquip ex ea commodo consequat";
        }

        /// <summary>
        /// Retrieve a ConverationData by name.
        /// </summary>
        /// <param name="name">The name of the conversation.</param>
        /// <returns>The ConversationData, if found, else null.</returns>
        public static ConversationData getConversationData(string name) {
            // Null returns early. Otherwise it is a linear case-insensitive scan that returns the
            // first match.
            if (name == null) {
                return null;
            }
            foreach (ConversationData data in m_conversationData) {
                if (data.m_name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return data;
                }
            }
            return null;
        }

        public static List<MapLayoutData> getMapLayoutData() {
            return m_mapLayoutData;
        }

        public static MapLayoutData getMapLayoutData(string name) {
            if (name == null) {
                return null;
            }
            foreach (MapLayoutData data in m_mapLayoutData) {
                if (data.m_name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return data;
                }
            }
            return null;
        }
        public static FlyerData getFlyerData(string name) {
            if (name == null) {
                return null;
            }
            foreach (FlyerData data in m_flyerData) {
                if (data.m_name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return data;
                }
            }
            return null;
        }
        public static List<LeaderboardData> getLeaderboardData() {
            return m_leaderboardData;
        }
        /// <summary>
        /// Matches on the Name property rather than m_name, and returns null for a null or empty
        /// name.
        /// </summary>
        public static LeaderboardData getLeaderboardData(string name) {
            if (string.IsNullOrEmpty(name)) {
                return null;
            }
            foreach (LeaderboardData data in m_leaderboardData) {
                if (data.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Converts a string color to a Microsoft.Xna.Framework.Color
        /// </summary>
        /// <param name="colorName">The color in string format.</param>
        /// <returns>The color in Microsoft format.</returns>
        public static Color getColor(string colorName) {
            // Names match case-sensitively, and any unlisted name, including null, gives White.
            // The last three named colors are fixed RGB values; for example, RoyalBlue is red 0,
            // green 124, blue 229.
            switch (colorName) {
                case "Black":
                    return Color.Black;
                case "Red":
                    return Color.Red;
                case "Orange":
                    return Color.Orange;
                case "Magenta":
                    return Color.Magenta;
                case "Yellow":
                    return Color.Yellow;
                case "Blue":
                    return Color.Blue;
                case "Green":
                    return Color.Green;
                case "LightBlue":
                    return Color.LightBlue;
                case "RoyalBlue":
                    return new Color(0, 124, 229);
                case "SubtleTurquoise":
                    return new Color(207, 255, 234);
                case "AlmostWhite":
                    return new Color(254, 254, 254);
                case "White":
                default:
                    return Color.White;
            }
        }

        /// <summary>
        /// Reads the node's content. The literal text null becomes a null string, so a data file
        /// can leave a field empty.
        /// </summary>
        public static string getString(XmlTextReader reader) {
            string content = reader.ReadContentAsCleanString();
            if (content.Equals("null")) {
                return null;
            }
            return content;
        }

        /// <summary>
        /// True when the type has a public instance property with exactly this name.
        /// </summary>
        public static bool hasProperty(Type type, string name) {
            return type.GetProperty(name) != null;
        }

        /// <summary>
        /// Empties the property cache so the next getInfo calls query reflection again. The three
        /// counters keep their values.
        /// </summary>
        public static void clearReflectionCache() {
            s_reflectionCache.Clear();
        }

        /// <summary>
        /// Property lookups cached per type, then per name. A name with no matching property is
        /// stored as null, so an unknown name costs only one reflection call per type.
        /// </summary>
        private static Dictionary<Type, Dictionary<string, PropertyInfo>> s_reflectionCache = new Dictionary<Type, Dictionary<string, PropertyInfo>>();

        /// <summary>
        /// Tried in this order by getTextureName, so if both a .png and a .jpg file exist, the .png
        /// is chosen.
        /// </summary>
        public static string[] Extensions = new string[] { ".png", ".jpg", ".tga" };

        /// <summary>
        /// Looks up the type's dictionary, creating it on first use, then the property, calling
        /// Type.GetProperty only on a miss. Each call adds to m_cacheAttempts, and each miss adds
        /// to the matching miss counter.
        /// </summary>
        private static PropertyInfo getInfo(Type type, string name) {
            m_cacheAttempts++;
            Dictionary<string, PropertyInfo> dict;
            if (!s_reflectionCache.TryGetValue(type, out dict)) {
                dict = new Dictionary<string, PropertyInfo>();
                s_reflectionCache[type] = dict;
                m_typeCacheMiss++;
            }
            PropertyInfo info;
            if (!dict.TryGetValue(name, out info)) {
                info = type.GetProperty(name);
                dict[name] = info;
                m_propertyCacheMiss++;
            }
            return info;
        }

        /// <summary>
        /// Forwards to the by-value overload. This works for a boxed struct because reflection
        /// changes the box in place, and the caller's reference still points to that box.
        /// </summary>
        public static void setPropertyByName(ref object data, XmlReader reader) {
            setPropertyByName(data, reader);
        }

        /// <summary>
        /// Sets the property named after the reader's current element or attribute. Enums parse by
        /// name ignoring case, and structs read their members from attributes. The text null clears
        /// the property, strings are taken as text, short and byte are read as int, and other types
        /// use ReadContentAs. If the object has no property with that name, nothing is set.
        /// </summary>
        public static void setPropertyByName(object data, XmlReader reader) {
            PropertyInfo info = getInfo(data.GetType(), reader.Name);
            if (info != null) {
                if (info.PropertyType.IsEnum) {
                    info.SetValue(data, Enum.Parse(info.PropertyType,
                            reader.ReadContentAsCleanString(), true),
                        BindingFlags.Default, null,
                        null, System.Globalization.CultureInfo.InvariantCulture);
                    return;
                }
                // Non-primitive value types such as structs are filled from attributes, each
                // attribute naming one of the struct's properties. For example, Offset X="3" Y="4"
                // sets X, then Y. GetValue returns a boxed copy, the recursive call changes that
                // box, and SetValue writes it back; without the write-back the object would keep
                // its old struct. Other non-primitive value types such as decimal also take this
                // branch.
                if (info.PropertyType.IsValueType && !info.PropertyType.IsPrimitive) {
                    while (reader.MoveToNextAttribute()) {
                        object value = info.GetValue(data, null);
                        setPropertyByName(ref value, reader);
                        info.SetValue(data, value,
                            BindingFlags.Default, null,
                            null, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    return;
                }
                // The content text null sets the property to null.
                if (reader.ReadContentAsCleanString() == "null") {
                    info.SetValue(data, null, BindingFlags.Default, null,
                        null, System.Globalization.CultureInfo.InvariantCulture);
                    return;
                }
                if (info.PropertyType == typeof(string)) {
                    string value = reader.ReadContentAsCleanString();
                    info.SetValue(data, value, BindingFlags.Default, null,
                        null, System.Globalization.CultureInfo.InvariantCulture);
                    return;
                }
                object value2 = null;
                // short and byte are read as int and then narrowed. In an unchecked context, 300
                // read into a byte becomes 44.
                if (info.PropertyType == typeof(short)) {
                    value2 = (short)(int)reader.ReadContentAs(typeof(int), null);
                } else if (info.PropertyType == typeof(byte)) {
                    value2 = (byte)(int)reader.ReadContentAs(typeof(int), null);
                } else {
                    // Other types use XmlReader.ReadContentAs, which throws when the text cannot
                    // be converted to the property type.
                    value2 = reader.ReadContentAs(info.PropertyType, null);
                }
                info.SetValue(data, value2, BindingFlags.Default, null,
                    null, System.Globalization.CultureInfo.InvariantCulture);
                return;
            }
            string.Format("Unknown Property {0}", reader.Name);
        }

        /// <summary>
        /// Turns a type and name into an asset path relative to the Textures folder. Map areas and
        /// spawn points always map to fixed icons. Terrain tiles and backdrop flyers get a
        /// subfolder, and every other type returns the name unchanged.
        /// </summary>
        public static string getAssetName(GameData.Type type, string name) {
            switch (type) {
                case GameData.Type.MAP_AREA:
                    return @"Cursors\AreaIcon";
                case GameData.Type.SPAWN_POINT:
                    return @"SpawnIcon";
                case GameData.Type.TERRAIN_TILE:
                    // No prefix is the start of another, so at most one can match. For example,
                    // "Bog_Rock" becomes TerrainTiles\BogTileset\Bog_Rock and "Tile64-A" becomes
                    // TerrainTiles\Dev\Tile64-A. A name without a known prefix becomes
                    // TerrainTiles\ plus the name. name must not be null, because StartsWith is
                    // called on it.
                    string asset = @"TerrainTiles\";
                    foreach (KeyValuePair<string, string> kvp in TERRAIN_PATH_REMAP) {
                        if (name.StartsWith(kvp.Key)) {
                            asset += kvp.Value;
                            break;
                        }
                    }
                    return asset + name;
                case GameData.Type.BACKDROP_FLYER:
                    return @"BackdropFlyers\" + name;
                default:
                    return name;
            }
        }
        private static Dictionary<string, string> TERRAIN_PATH_REMAP = new Dictionary<string, string>() {
            {"Moss_", @"MossTileset\"},
            {"Reef_", @"ReefTileset\"},
            {"Bog_", @"BogTileset\"},
            {"Lush_", @"LushTileset\"},
            {"Glade_", @"GladeTileset\"},
            {"City_", @"CityTileset\"},
            {"Wild_", @"WildTileset\"},
            {"Edge_", @"EdgeTileset\"},
            {"Tile64-", @"Dev\"},
        };
        /// <summary>
        /// Builds ContentDirectory/Textures/assetName and tries each extension in turn.
        /// ChangeExtension replaces any existing extension, so "Icon.bmp" is tried as Icon.png,
        /// then Icon.jpg, then Icon.tga. It returns the asset name with the extension that exists,
        /// still relative to Textures, or null if none does.
        /// </summary>
        public static string getTextureName(string assetName) {
            string possibleName;
            string file = Path.Combine(ContentDirectory, @"Textures\");
            file = Path.Combine(file, assetName);
            foreach (string ex in Extensions) {
                possibleName = Path.ChangeExtension(file, ex);
                if (File.Exists(possibleName)) {
                    return Path.ChangeExtension(assetName, ex);
                }
            }
            return null;
        }
        /// <summary>
        /// An empty value adds nothing. If the value names a data record, that record's own
        /// getTextureNames collects its textures, and the visited set is passed along. Otherwise
        /// the value is a plain asset whose texture file must exist, or an ArgumentException names
        /// the asset.
        /// </summary>
        public static void getTextureNames(GameData.Type gameDataType, string value, 
                HashSet<string> textures, HashSet<IPackageInfo> visited) {
            if (string.IsNullOrEmpty(value)) {
                return;
            }
            GameData data = getData(gameDataType, value);
            if (data != null) {
                data.getTextureNames(textures, visited);
                return;
            }
            string assetName = getAssetName(gameDataType, value);
            string texture = getTextureName(assetName);
            if (texture == null) {
                throw new ArgumentException(
                    string.Format("can't find texture for {0}", assetName));
            }
            textures.Add(texture);
        }
        public static void getTextureNames(string value, 
                HashSet<string> textures, HashSet<IPackageInfo> visited) {
            // Treats the value as an animation name. If no animation has that name, getAssetName's
            // default case returns it unchanged, and it is looked up as a plain texture.
            getTextureNames(GameData.Type.ANIMATION, value, textures, visited);
        }
        public static void addListGraphics(List<string> list, 
                HashSet<string> textures, HashSet<IPackageInfo> visited) {
            // Stops at the first name whose texture is missing. Textures from the names before it
            // stay in the set.
            foreach (string name in list) {
                getTextureNames(name, textures, visited);
            }
        }

        /// <summary>
        /// Counters updated only by getInfo: total lookups, types seen for the first time, and
        /// property names seen for the first time per type.
        /// </summary>
        private static int m_cacheAttempts;
        private static int m_typeCacheMiss;
        private static int m_propertyCacheMiss;
    }
}
