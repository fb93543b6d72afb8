/*
 * Describes a spawn point with x and y offset ranges, an ordered list of spawn waves and two snap
 * flags. Its data is saved behind a version number and loaded block by block, and texture
 * collection walks every wave.
 */
using System.Collections.Generic;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.DataStructures
{
    public class SpawnPointData : GameData
    {
        private const int VERSION = 2;

        /// <summary>
        /// The Y range defaults to -100..100, while the X range defaults to 0..0.
        /// </summary>
        public int
            m_yOffsetMin = -100,
            m_yOffsetMax = 100,
            m_xOffsetMin,
            m_xOffsetMax;

        public List<SpawnWaveData>
            m_spawnWaves = new List<SpawnWaveData>();

        public bool
                m_snapHorizontal,
                m_snapVertical;

        public SpawnPointData(string name) : base(name)
        {
        }

        public override string getGraphicName()
        {
            return "SpawnIcon";
        }

        /// <summary>
        /// Inserts a new empty wave at the given index. List.Insert accepts 0 through Count, where
        /// Count appends, and throws outside that range.
        /// </summary>
        public SpawnWaveData addWave(int index)
        {
            SpawnWaveData spawnWaveData = new SpawnWaveData();

            m_spawnWaves.Insert(index, spawnWaveData);
            return spawnWaveData;
        }

        public void save(ISaveData saveData)
        {
            saveData.saveInt(VERSION);
            saveData.saveString(m_name);
            saveData.saveInt(m_xOffsetMin);
            saveData.saveInt(m_xOffsetMax);
            saveData.saveInt(m_yOffsetMin);
            saveData.saveInt(m_yOffsetMax);
            saveData.saveInt(m_spawnWaves.Count);

            foreach (SpawnWaveData spawnWaveData in m_spawnWaves)
            {
                spawnWaveData.save(saveData);
            }

            saveData.saveBool(m_snapHorizontal);
            saveData.saveBool(m_snapVertical);
        }

        /// <summary>
        /// Loaded waves are appended to the existing list without clearing it, and data from
        /// version 1 leaves both snap flags false.
        /// </summary>
        public void load(ILoadData loadData)
        {
            // load version first
            int version = loadData.loadInt();

            if (version >= 1)
            {
                m_name = loadData.loadString();
                m_xOffsetMin = loadData.loadInt();
                m_xOffsetMax = loadData.loadInt();
                m_yOffsetMin = loadData.loadInt();
                m_yOffsetMax = loadData.loadInt();

                int numWaves = loadData.loadInt();

                for (int i = 0; i < numWaves; ++i)
                {
                    SpawnWaveData spawnWaveData = new SpawnWaveData();
                    spawnWaveData.load(loadData);
                    m_spawnWaves.Add(spawnWaveData);
                }
            }
            if (version >= 2)
            {
                m_snapHorizontal = loadData.loadBool();
                m_snapVertical = loadData.loadBool();
            }
        }

        /// <summary>
        /// The visited set stops this definition being walked twice before each wave adds its
        /// textures.
        /// </summary>
        public override void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            if (visited.Contains(this))
            {
                return;
            }
            visited.Add(this);

            foreach (SpawnWaveData spawnWaveData in m_spawnWaves)
            {
                spawnWaveData.getTextureNames(textures, visited);
            }
        }
    }
}
