/*
 * Describes one wave of spawns: its timing intervals, a list of SpawnData entries, loop and repeat
 * settings, and a nested Scale. clone builds a copy whose intervals are multiplied by a Scale's
 * interval scalar and whose entry counts are multiplied by its count scalar. save and load write
 * and read the fields in one fixed, versioned order. getTextureNames walks each entry's unit to
 * collect texture names. Scale can be multiplied into another Scale with stack and returned to
 * neutral values with reset.
 */
using System.Collections.Generic;
using FENRELIX.Code.Helpers;


namespace FENRELIX.Code.DataStructures
{
    public class SpawnWaveData : IPackageInfo
    {
        #region Protected Fields

        private const int VERSION = 2;

        /// <summary>
        /// -1 is the default for both first-spawn bounds, and version 1 data also leaves them at
        /// -1.
        /// </summary>
        public float m_firstSpawnMinInterval = -1;
        public float m_firstSpawnMaxInterval = -1;
        public float m_minInterval = 1;
        public float m_maxInterval = 1;
        public int m_loopToWave = 0;
        public List<SpawnData> m_spawns = new List<SpawnData>();
        public int m_repeatTimes = 1;
        public Scale m_scale = new Scale();

        #endregion //Protected Fields

        #region Public Methods

		public void addSpawn(SpawnData spawn)
		{
			m_spawns.Add(spawn);
		}

        /// <summary>
        /// Gets a clone of this object.
        /// </summary>
        /// <returns></returns>
        public SpawnWaveData clone()
        {
            return this.clone(new Scale());
        }

        /// <summary>
        /// Gets a new clone of this object and modifies its values with the given scale.
        /// </summary>
        /// <param name="scale"></param>
        /// <returns></returns>
		public SpawnWaveData clone(Scale scale)
		{
			SpawnWaveData data = new SpawnWaveData();
            // Only the regular intervals are scaled, while the first-spawn bounds, loop and repeat
            // values are copied unchanged. With intervals 2 and 4 and an interval scalar of 0.5,
            // the clone gets 1 and 2.
            data.m_minInterval = this.m_minInterval * scale.m_intervalScalar;
            data.m_maxInterval = this.m_maxInterval * scale.m_intervalScalar;
            data.m_firstSpawnMinInterval = this.m_firstSpawnMinInterval;
            data.m_firstSpawnMaxInterval = this.m_firstSpawnMaxInterval;
			foreach (SpawnData spawnData in m_spawns)
			{
				SpawnData d = spawnData.clone(scale.m_countScalar);
				data.m_spawns.Add(d);
            }
            data.m_loopToWave = m_loopToWave;
            data.m_repeatTimes = m_repeatTimes;
            // Scale is a class, so the clone shares this Scale instance rather than getting its
            // own, and the scale argument is not stored.
            data.m_scale = m_scale;
			return data;
		}

        public void save(ISaveData saveData)
        {
            // load reads these values back in exactly this order, so any new field has to be
            // appended after the existing ones under a higher VERSION.
            saveData.saveInt(VERSION);
            saveData.saveFloat(m_minInterval);
            saveData.saveFloat(m_maxInterval);
            saveData.saveInt(m_spawns.Count);

            foreach (SpawnData spawnData in m_spawns)
            {
                spawnData.save(saveData);
            }

            saveData.saveInt(m_loopToWave);
            saveData.saveInt(m_repeatTimes);
            saveData.saveFloat(m_scale.m_countScalar);
            saveData.saveFloat(m_scale.m_intervalScalar);
            saveData.saveFloat(m_firstSpawnMinInterval);
            saveData.saveFloat(m_firstSpawnMaxInterval);
        }

        public void load(ILoadData loadData)
        {
            int version = loadData.loadInt();
            if (version >= 1)
            {
                m_minInterval = loadData.loadFloat();
                m_maxInterval = loadData.loadFloat();

                // Each loaded entry reads its own version number from the stream and is appended
                // to m_spawns.
                int count = loadData.loadInt();
                for (int i = 0; i < count; ++i)
                {
                    SpawnData data = new SpawnData();
                    data.load(loadData);
                    m_spawns.Add(data);
                }

                m_loopToWave = loadData.loadInt();
                m_repeatTimes = loadData.loadInt();
                m_scale.m_countScalar = loadData.loadFloat();
                m_scale.m_intervalScalar = loadData.loadFloat();
            }

            if (version >= 2)
            {
                m_firstSpawnMinInterval = loadData.loadFloat();
                m_firstSpawnMaxInterval = loadData.loadFloat();
            }
        }

        public void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            // visited stops a package from being processed twice when several packages refer to
            // it.
            if (visited.Contains(this))
            {
                return;
            }
            visited.Add(this);

            foreach (SpawnData data in m_spawns)
            {
                GameDataManager.getTextureNames(GameData.Type.UNIT, data.m_name, textures, visited);
            }
        }
        #endregion Public Methods

        public class Scale
        {
            #region Protected Fields

            public float m_countScalar = 1;

            public float m_intervalScalar = 1;

            #endregion Protected Fields

            #region Public Methods
            /// <summary>
            /// Multiplies the scalars together, so stacking a count scalar of 1.5 onto one of 2
            /// gives 3.
            /// </summary>
            public void stack(Scale scale)
            {
                this.m_countScalar *= scale.m_countScalar;
                this.m_intervalScalar *= scale.m_intervalScalar;
            }

            public void reset()
            {
                m_countScalar = 1;
                m_intervalScalar = 1;
            }
            #endregion Public Methods
        }
    }
}
