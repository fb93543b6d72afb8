using System.Collections.Generic;
using System.Linq;

using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace FENRELIX
{
    /// <summary>
    /// A map is composed primarily of a terrain and a background. Spawn points placed on the map 
    /// spawn units in waves; the map ends a wave once all spawns are finished and no enemy unit 
    /// remains, and begins the next wave after the level time has passed.
    /// 
    /// Completing a map that is not revisitable marks it complete and sends unused store items 
    /// found on it back to the store.
    /// </summary>
    public class Map
    {
        public const string INTRO_MAP_NAME = "ProtoIntro01";
        public const string HUB_MAP_NAME = "ProtoTown03";
        public const string FINAL_MAP_NAME = "FinalArena01";
        public const string ONSLAUGHT_MAP_PREFIX = "Onslaught";
        public const string CHALLENGE_MAP_PREFIX = "Challenge";

        public LevelModifiers getLevelModifiers()
        {
            LevelModifiers levelModifiers = new LevelModifiers();
            levelModifiers.m_healthMultiplier = m_healthMultiplier;
            levelModifiers.m_scoreMultiplier = m_valueMultiplier;
            return levelModifiers;
        }

        public string getLootTableName() { return Data.m_lootTableName; }

        public Map(MapData mapData, MapBackground background, Vector2 origin, Rectangle buildableArea)
        {
            Background = background;
            Background.Owner = this;
            m_origin = origin;
            m_buildableArea = buildableArea;

            Data = mapData;
            reset();
        }

        public void load(MapData mapData, string fullMapName)
        {
            PreviousMapName = getName();
            Data = mapData;
            GridManager.onMapLoad(this);
            Background.load(Data);
            Terrain.load(Data, this, true);

            if (!World.IN_EDITOR)
            {
                PlayerManager.getPlayer().onMapLoad(getName(), this.PreviousMapName);
            }

            LoadContent();

            this.Loaded = true;
        }

        private void LoadContent()
        {
            // Sounds.
            AudioManager.LoadLevelSounds(this.Data.m_name);
        }

        public void postLoad()
        {
        }

        public void collectStoreItems(Dictionary<int, MapThing> inactiveMapThings, Dictionary<int, Thing> activeMapThings)
        {
            m_potentialStoreItems.Clear();
            if (Data.Revisitable)
            {
                // This is a base / hub map. Not picking stuff up here.
                return;
            }

            // Collect all items on the map that we could have snagged. Unused (before store events) items will be sent to store.
            foreach (KeyValuePair<int, MapThing> inactiveItem in inactiveMapThings)
            {
                MapThing mapThing = inactiveItem.Value;
                
                // There is no thing yet at this point, only a map thing, so the loot table is looked up by name.
                if (mapThing.DataType == GameData.Type.LOOT)
                {
                    LootTableData loot = GameDataManager.getLootTableData(mapThing.getName());
                    foreach (LootData lootDrop in loot.m_loot)
                    {
                        if (lootDrop.TypeOfLoot == LootData.LootType.WEAPON ||
                            lootDrop.TypeOfLoot == LootData.LootType.SCHEMATIC ||
                            lootDrop.TypeOfLoot == LootData.LootType.UPGRADE)
                        {
                            m_potentialStoreItems.Add(mapThing);
                            break;
                        }
                    }
                }
            }

            // Active items nobody is holding can go away if the player uses the store event.
            foreach (KeyValuePair<int, Thing> activeItem in activeMapThings)
            {
                MapThing mapThing = activeItem.Value.getMapThing();
                if (mapThing != null && mapThing.DataType == GameData.Type.LOOT)
                {
                    LootTableData loot = GameDataManager.getLootTableData(mapThing.getName());
                    foreach (LootData lootDrop in loot.m_loot)
                    {
                        if (lootDrop.TypeOfLoot == LootData.LootType.WEAPON ||
                            lootDrop.TypeOfLoot == LootData.LootType.SCHEMATIC ||
                            lootDrop.TypeOfLoot == LootData.LootType.UPGRADE)
                        {
                            m_potentialStoreItems.Add(mapThing);
                            break;
                        }
                    }
                }
            }
        }

        public void trackLootUsed(Loot loot)
        {
            MapThing mapThing = loot.getMapThing();
            if (mapThing != null)
            {
                m_potentialStoreItems.Remove(mapThing);
            }
        }

        public void sendItemsToStore()
        {
            foreach (MapThing mapThing in m_potentialStoreItems)
            {
                if (mapThing.DataType == GameData.Type.LOOT)
                {
                    LootTableData loot = GameDataManager.getLootTableData(mapThing.getName());
                    foreach (LootData lootDrop in loot.m_loot)
                    {
                        if (lootDrop.TypeOfLoot == LootData.LootType.WEAPON)
                        {
                            // Make extra copy available for purchase.
                            ProgressManager.changeCounter(ProgressManager.CounterSet.STORE_WEAPONS, lootDrop.m_name, 1);
                            break;
                        }
                        else if (lootDrop.TypeOfLoot == LootData.LootType.SCHEMATIC)
                        {
                            // Make extra copy available for purchase.
                            ProgressManager.changeCounter(ProgressManager.CounterSet.STORE_SEEDS, lootDrop.m_name, 1);
                            break;
                        }
                        else if (lootDrop.TypeOfLoot == LootData.LootType.UPGRADE)
                        {
                            // Make extra copy available for purchase.
                            ProgressManager.changeCounter(ProgressManager.CounterSet.STORE_UPGRADES, lootDrop.m_name, 1);
                            break;
                        }
                    }
                }
            }
            m_potentialStoreItems.Clear();
        }

        public void wipeProgress()
        {
            PlayerManager.getPlayer().wipeMapProgress();
            m_potentialStoreItems.Clear();

            List<ProgressManager.CounterSet> retainCounterSets = new List<ProgressManager.CounterSet>();
            retainCounterSets.Add(ProgressManager.CounterSet.MAP_STARTS);
            List<ProgressManager.FlagSet> retainFlagSets = new List<ProgressManager.FlagSet>();
            retainFlagSets.Add(ProgressManager.FlagSet.QUESTS_COMPLETE);
            retainFlagSets.Add(ProgressManager.FlagSet.QUESTS_TURNED_IN);
            ProgressManager.restoreSnapshot(retainCounterSets, retainFlagSets);
            World.clearState();
            FENRELIX.Code.Players.ProgressHelper.eraseMapProgress(getName());
        }

        public void onWorldBegin()
        {
            if ((bool)ConfigOptions.Music)
            {
                AudioManager.playMusic(Data.MusicName);
            }
            World.addPersistentGameEvent(fadeIn, isFadeInComplete);
        }

        private void fadeIn()
        {
            if (World.getElapsedTime() < Data.FullBlackTime)
            {
                Camera.setFilter(Color.Black);
                return;
            }
            float gap = Functions.clamp((World.getElapsedTime() - Data.FullBlackTime) / Data.FadeInTime, 0, 1);
            Camera.setFilter(Color.Black.setOpacity(1 - gap));
        }

        private bool isFadeInComplete()
        {
            if (World.isTimePast(Data.FullBlackTime + Data.FadeInTime))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resets the map level and wave data.
        /// </summary>
        public void reset()
        {
            m_wave = 0;
            m_waveFinishedTime = 0;
            m_betweenLevels = true;
            m_waveModifierDataIndex = 0;
            m_healthMultiplier = 1;
            m_valueMultiplier = 1;
            m_hasAcheivedVictory = false;
            m_victoryTime = 0;
            UseBreath = false;
            m_takedownTargetSpawnTimes.Clear();
            Background.reset();
            GridManager.reset();
        }

        /// <summary>
        /// Updates the map.
        /// </summary>
        public void update(float ticksPerSecond)
        {
            updateLevel();
            Background.update(ticksPerSecond);
        }

        #region Backdrop methods
        /// <summary>
        /// Gathers map related things for drawing.
        /// </summary>
        /// <param name="drawLists">The list of drawLists to place things in.</param>
        public void gatherThingsToDraw(List<Thing>[] drawLists)
        {
            Background.gatherThingsToDraw(drawLists);
        }

        public void drawTerrain(SpriteBatch spriteBatch, RenderTarget2D renderTarget)
        {
            Vector2 mapSize = new Vector2(getWidth(), getHeight());
            Background.drawTerrain(spriteBatch, mapSize, renderTarget);
        }
        #endregion

        /// <summary>
        /// Updates the level: ends the current wave once it is cleared and begins the next 
        /// wave when it is due.
        /// </summary>
        public void updateLevel()
        {
            if (shouldEndCurrentWave())
            {
                endCurrentWave();
            }
            if (shouldBeginNextWave())
            {
                beginNextWave();
            }
        }

        /// <summary>
        /// Checks if the current wave should end.
        /// </summary>
        /// <returns>True if the wave should be ended; otherwise False.</returns>
        private bool shouldEndCurrentWave()
        {
            if (m_betweenLevels)
            {
                return false;
            }
            if (!allSpawnsFinished())
            {
                return false;
            }
            if (UnitManager.enemyUnitExists())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ends the current wave.
        /// </summary>
        private void endCurrentWave()
        {
            m_waveFinishedTime = World.getElapsedTime();
            m_betweenLevels = true;

            PlayerManager.onWaveComplete();
            ScriptManager.onWaveComplete(m_wave);
        }

        /// <summary>
        /// Checks if the next wave should begin.
        /// </summary>
        /// <returns>True if the next wave should begin; otherwise False.</returns>
        private bool shouldBeginNextWave()
        {
            //Checks if there are any waves left
            if (allWavesFinished())
            {
                return false;
            }
            //Checks if a new wave should not begin while there are still inactive spawn points
            if (m_wave > 0 && World.hasInactiveSpawnPoint())
            {
                return false;
            }
            //Checks if the map is in between waves
            if (!m_betweenLevels)
            {
                return false;
            }
            //Checks if the map has lost every player
            if (World.isDefeated())
            {
                return false;
            }
            //If the next wave time is past, the next wave starts
            return World.isTimePast(m_waveFinishedTime + Data.m_levelTime);
        }

        /// <summary>
        /// Begins the next wave.
        /// </summary>
        public void beginNextWave()
        {
            m_wave++;
            if (m_wave > 1) //Don't play the wave complete sound when the first wave begins.
            {
                AudioManager.PlayCue("ObejectiveComplete");
            }
            m_betweenLevels = false;

            foreach (SpawnPoint spawn in SpawnPointManager.getAll())
            {
                spawn.nextWave();
            }

            updateWaveModifierData();
        }

        /// <summary>
        /// Called when the map is beaten. Marks a map that is not revisitable as complete.
        /// </summary>
        public void complete()
        {
            if (!Data.Revisitable)
            {
                if (!FENRELIX.Code.Players.ProgressHelper.isHardcoreMode() || !FENRELIX.Code.Players.ProgressHelper.isMapCompleted(this.Data.m_name))
                {
                    ProgressManager.setFlag(ProgressManager.FlagSet.MAPS_COMPLETE, getName());
                    // Map is beaten. Send unused items back to the store.
                    this.sendItemsToStore();
                }
            }
        }

        /// <summary>
        /// Returns the world name of the current map.
        /// </summary>
        private string getWorldName()
        {
            foreach (MapLayoutData worldData in GameDataManager.getMapLayoutData())
            {
                foreach (MapNodeData node in worldData.m_mapNodes)
                {
                    if (node.m_name == this.getName())
                    {
                        return worldData.m_name;
                    }
                }
            }
            return null;
        }

        public bool hasAchievedVictory()
        {
            return m_hasAcheivedVictory;
        }

        public float getVictoryTime()
        {
            return m_victoryTime;
        }

        /// <summary>
        /// Debug method to force the end of a wave.
        /// </summary>
        /// <returns>The new wave number.</returns>
        public int debugEndWave()
        {
            endCurrentWave();
            beginNextWave();
            return m_wave;
        }

        public void debugWin()
        {
        }

        /// <summary>
        /// Determines if all waves have been played.
        /// </summary>
        /// <returns>True if all waves have been played; otherwise False.</returns>
        private bool allWavesFinished()
        {
            foreach (SpawnPoint spawn in SpawnPointManager.getAll())
            {
                if(spawn.hasMoreWaves())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Determines if all spawns for a wave have been spawned.
        /// </summary>
        /// <returns>True if all waves have been spawned; otherwise False.</returns>
        public bool allSpawnsFinished()
        {
            foreach (SpawnPoint spawn in SpawnPointManager.getAll())
            {
                if (!spawn.allSpawnsFinished())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Attempts to set data for new waves.
        /// </summary>
        private void updateWaveModifierData()
        {
            //Makes sure there is another wave modifier data to set to
            int newWaveModifierDataIndex = m_waveModifierDataIndex + 1;
            if (newWaveModifierDataIndex < Data.m_waveModifierData.Count)
            {
                //checks if the next wave will enter the new modifier data
                if (Data.m_waveModifierData[newWaveModifierDataIndex].m_wave == m_wave)
                {
                    m_waveModifierDataIndex = newWaveModifierDataIndex;
                }
            }
        }

        public bool isInBounds(Vector2 location)
        {
            if (Data == null)
            {
                return false;
            }
            if (getArea().Contains(location.getPoint()))
            {
                return true;
            }
            return false;
        }

        public bool isInBounds(Rectangle area)
        {
            if (getArea().Contains(area))
            {
                return true;
            }
            return false;
        }

        public bool isAnyPartInBounds(Rectangle area)
        {
            if (getArea().Intersects(area))
            {
                return true;
            }
            return false;
        }

        public bool isInBuildableArea(Vector2 location)
        {
            if (getBuildableArea().Contains(location.getPoint()))
            {
                return true;
            }
            return false;
        }

        public bool isInBuildableArea(Rectangle area)
        {
            if (!getBuildableArea().Contains(area))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the area that the map encompasses.
        /// </summary>
        public Rectangle getArea()
        {
            int newX = (int)m_origin.X;
            int newY = (int)m_origin.Y;
            return new Rectangle(newX, newY, getWidth(), getHeight());
        }

        /// <summary>
        /// Returns the buildable area.
        /// </summary>
        public Rectangle getBuildableArea()
        {
            return m_buildableArea;
        }

        /// <summary>
        /// Returns the map center point.
        /// </summary>
        public Vector2 getCenter()
        {
            return new Vector2(getWidth() / 2f, getHeight() / 2f);
        }

        /// <summary>
        /// Returns the wave.
        /// </summary>
        public int getWave()
        {
            return m_wave;
        }

        public void scrollBackdrop(double angle, float speed)
        {
            Background.scrollBackdrop(angle, speed);
        }

        public void stopBackdropScrolling()
        {
            Background.stopBackdropScrolling();
        }

        public float getTimeTillNextLevel()
        {
            if (m_waveFinishedTime + Data.m_levelTime >= World.getElapsedTime())
            {
                return (m_waveFinishedTime + Data.m_levelTime - World.getElapsedTime());
            }
            else
            {
                return 0;
            }
        }

        public static bool isHub(string name)
        {
            return HUB_MAP_NAME.Equals(name);
        }

        public static bool isIntro(string name)
        {
            return INTRO_MAP_NAME.Equals(name);
        }

        public static bool isOnslaught(string name)
        {
            return name != null && name.StartsWith(ONSLAUGHT_MAP_PREFIX);
        }

        public static bool isChallenge(string name)
        {
            return name != null && name.StartsWith(CHALLENGE_MAP_PREFIX);
        }

        /// <summary>
        /// Returns the name of the current map.
        /// </summary>
        public string getName()
        {
            if (Data == null)
            {
                return null;
            }
            return Data.m_name;
        }

        public bool isHub()
        {
            return isHub(getName());
        }        

        public bool isIntro()
        {
            return isIntro(getName());
        }

        public bool isOnslaught()
        {
            return isOnslaught(getName());
        }

        public bool isChallenge()
        {
            return isChallenge(getName());
        }

        public string getDisplayName()
        {
            return GameDataManager.getDisplayName(getName());
        }

        /// <summary>
        /// Returns the width of the map.
        /// </summary>
        public int getWidth()
        {
            if (Data == null)
            {
                return 1;
            }
            return Data.m_size.X;
        }

        /// <summary>
        /// Returns the height of the map.
        /// </summary>
        public int getHeight()
        {
            if (Data == null)
            {
                return 1;
            }
            return Data.m_size.Y;
        }

        /// <summary>
        /// Returns the maps data.
        /// </summary>
        public MapData Data
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns a value indicating if the map has been loaded.
        /// </summary>
        public bool Loaded
        { 
            get;
            private set;
        }

        /// <summary>
        /// Returns the maps background.
        /// </summary>
        public MapBackground Background
        {
            get;
            private set;
        }

        public float getTileFractionExplored()
        {
            return Terrain.getTileFractionExplored();
        }

        public void AddDecal(Decal decal)
        {
            this.Background.addDecal(decal);
        }

        public void removeDecal(Decal decal)
        {
            this.Background.removeDecal(decal);
        }

        public void addVisualFx(AbstractVisualFx fx)
        {
            addVisualFx(fx, 1f);
        }

        public void addVisualFx(AbstractVisualFx fx, float gridAreaInflation)
        {
            this.Background.addVisualFx(fx, gridAreaInflation);
        }

        public void removeDecalImmediately(Decal decal)
        {
            if (decal == null)
            {
                return;
            }
            decal.setScale(0);
            this.Background.removeDecal(decal);
        }

        public static string getFullName(string mapName)
        {
            return MapData.getDefaultMapPath() + mapName + ".map";
        }

        public string PreviousMapName { get; private set; }

        public bool UseBreath { get; set; }

        private int m_waveModifierDataIndex;
        private int m_wave;
        private float m_waveFinishedTime;
        private Vector2 m_origin;
        private Rectangle m_buildableArea;
        private float m_healthMultiplier = 1;
        private float m_valueMultiplier = 1;
        private bool m_betweenLevels = true;
        private bool m_hasAcheivedVictory;
        private float m_victoryTime;
        private Vector2 m_screenOrigin = new Vector2(0, 32);
        private List<float> m_takedownTargetSpawnTimes = new List<float>();
        private List<MapThing> m_potentialStoreItems = new List<MapThing>();

        public bool shouldGiveXp()
        {
            return Data.GiveXp;
        }

        public bool shouldDropLoot(bool ignoreMapSetting)
        {
            return Data.DropLoot || ignoreMapSetting;
        }

        public bool shouldGiveXp(Unit unit)
        {
            return Data.GiveXp || unit.getData().IgnoreMapXpSetting;
        }
    }

    public class LevelModifiers
    {        
        public double m_healthMultiplier = 1;
        public double m_scoreMultiplier = 1;
    }
}
