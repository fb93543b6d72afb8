/*
 * Keeps a named set of map things keyed by ID, with visible and selectable flags that control
 * whether the group can be picked. Adding ignores any thing whose ID is already present. save
 * writes the name, the count, each thing's own save data and then the flags. load reads that same
 * sequence, building each thing from the stream and dropping any whose definition no longer
 * exists.
 */
using System.Collections.Generic;
using System.Linq;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.DataStructures
{
    public class MapThingGroup : IPackageInfo
    {
        private string
            m_name;

        /// <summary>
        /// Keyed by MapThing ID, so two things sharing an ID can't both be held.
        /// </summary>
        private Dictionary<int, MapThing>
            m_things = new Dictionary<int, MapThing>();

        private const int VERSION = 1;

        #region Visibility

        private bool
            m_visible = true,
            m_selectable = true;

        #endregion

        public MapThingGroup(string name)
        {
            m_name = name;
        }

        public MapThingGroup(ILoadData loadData)
        {
            load(loadData);
        }

        public string getName()
        {
            return m_name;
        }

        /// <summary>
        /// A second thing with an existing ID is ignored, and the first one is kept.
        /// </summary>
        public void add(MapThing thing)
        {
            if (m_things.ContainsKey(thing.getID()))
            {
                return;
            }

            m_things.Add(thing.getID(), thing);
        }

        public void remove(MapThing thing)
        {
            m_things.Remove(thing.getID());
        }

        #region Visibility

        public void toggleVisible()
        {
            m_visible = !m_visible;
        }

        public void hide()
        {
            m_visible = false;
        }

        public void show()
        {
            m_visible = true;
        }

        public bool isVisible()
        {
            return m_visible;
        }

        public void setUnselectable()
        {
            m_selectable = false;
        }

        public void setSelectable()
        {
            m_selectable = true;
        }

        public void toggleSelectable()
        {
            m_selectable = !m_selectable;
        }

        /// <summary>
        /// Reports the selectable flag alone, whereas isSelectable also requires the group to be
        /// visible.
        /// </summary>
        public bool isOnlySelectable()
        {
            return m_selectable;
        }

        public bool isSelectable()
        {
            if (!isVisible())
                return false;
            return m_selectable;
        }

        #endregion

        /// <summary>
        /// Returns a new list, so changing it leaves the group unchanged, though the things in it
        /// are the same objects.
        /// </summary>
        public List<MapThing> getThings()
        {
            return m_things.Values.ToList<MapThing>();
        }

        public void save(ISaveData saveData)
        {
            saveData.saveInt(VERSION);
            saveData.saveString(m_name);
            saveData.saveInt(m_things.Count);

            foreach (KeyValuePair<int, MapThing> pair in m_things)
            {
                pair.Value.save(saveData);
            }

            saveData.saveBool(m_visible);
            saveData.saveBool(m_selectable);
        }

        public void load(ILoadData loadData)
        {
            // load version first
            int version = loadData.loadInt();

            if (version >= 1)
            {
                m_name = loadData.loadString();
                m_things.Clear();

                int numThings = loadData.loadInt();

                for (int i = 0; i < numThings; ++i)
                {
                    // Each thing is read from the stream even if it is dropped below. This keeps
                    // the stream aligned for the next thing and still raises the shared ID
                    // counter.
                    MapThing mapThing = new MapThing(loadData);

                    // handle grouping change
                    if (mapThing.getFirstGroupName() != m_name)
                        mapThing.setGroupName(m_name);

                    // At this point the thing's group list holds only this group's name, unless
                    // the thing already listed it first. Builders are always dropped; units,
                    // obstacles, generators and loot are kept only when their definition exists,
                    // and a generator name that matches an obstacle is kept as an obstacle.
                    switch (mapThing.DataType)
                    {
                        case GameData.Type.BUILDER:
                            continue;
                        case GameData.Type.UNIT:
                            UnitData unitData = GameDataManager.getUnitData(mapThing.getName());
                            if (unitData == null)
                            {
                                continue;
                            }
                            break;
                        case GameData.Type.OBSTACLE:
                            ObstacleData obstacleData = GameDataManager.getObstacleData(mapThing.getName());
                            if (obstacleData == null)
                            {
                                continue;
                            }
                            break;
                        case GameData.Type.GENERATOR:
                            GeneratorData generatorData = GameDataManager.getGeneratorData(mapThing.getName());
                            if (generatorData == null)
                            {
                                // check to see if its an obstacle
                                ObstacleData tempObstacleData = GameDataManager.getObstacleData(mapThing.getName());
                                if (tempObstacleData != null)
                                {
                                    mapThing.DataType = GameData.Type.OBSTACLE;
                                    break;
                                }
                                continue;
                            }
                            break;
                        case GameData.Type.LOOT:
                            LootTableData lootTableData = GameDataManager.getLootTableData(mapThing.getName());
                            if (lootTableData == null)
                            {
                                continue;
                            }
                            break;
                    }

                    // When two loaded things share an ID, the first one read is kept.
                    if (!m_things.ContainsKey(mapThing.getID()))
                        m_things.Add(mapThing.getID(), mapThing);

                }

                // Read after all things, matching the order save writes them.
                m_visible = loadData.loadBool();
                m_selectable = loadData.loadBool();
            }
        }

        /// <summary>
        /// The visited set stops this group being walked twice; each thing then adds its own
        /// textures.
        /// </summary>
        public void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            if (visited.Contains(this))
            {
                return;
            }
            visited.Add(this);

            foreach (MapThing thing in m_things.Values)
            {
                thing.getTextureNames(textures, visited);
            }
        }
    }
}
