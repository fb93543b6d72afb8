/*
 * Spawns enemy units in waves around a map point, and tracks all such points as a group. Each
 * nextWave call clones the next wave's spawn entries, scaled while a loop repeats, and appends it
 * with a first spawn time to two parallel lists. Once a player has moved, the point's map thing is
 * active and a map wave is running, updateSelf spawns from every active wave whose time has passed
 * and drops waves with no units left. A spawn picks a unit type weighted by remaining count and
 * tries one random nearby spot against units, obstacles and terrain. SpawnPointManager keeps every
 * point in one static list, updates it and activates points by name or map id.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.Things
{
    public class SpawnPoint : Thing
    {
        public SpawnPoint(SpawnPointData data, MapThing mapThing, Vector2 location, Map map)
                : base(location, null, mapThing, map)
        {
            this.m_data = data;
            // The index sits one below the map's wave, so the next nextWave call uses entry
            // getWave(). At wave 0 it is -1, and the first call picks entry 0.
            this.m_waveIndex = map.getWave() - 1;
        }

        public override LifeStatus updateSelf(float ticksPerSecond)
        {
            if(!PlayerManager.hasAnyPlayerMoved())
            {
                return LifeStatus.ALIVE;
            }

            if (m_mapThing != null && !m_mapThing.m_active)
            {
                return LifeStatus.ALIVE;
            }

            if (allSpawnsFinished())
            {
                return LifeStatus.ALIVE;
            }

            if (World.getMap().getWave() == 0)
            {
                return LifeStatus.ALIVE;
            }

            // indx walks m_activeWaveData and m_nextSpawnTimes together, so both lists must keep
            // the same length and order. A failed spawn returns -1 and leaves the old, already
            // passed time in place, so it is retried on the next update.
            int indx = 0;
            foreach (SpawnWaveData waveData in m_activeWaveData)
            {
                float nextSpawnTime = m_nextSpawnTimes[indx];
                if (World.getElapsedTime() > nextSpawnTime)
                {
                    float newNextSpawnTime = spawnThing(waveData);
                    if (newNextSpawnTime > 0)
                    {
                        m_nextSpawnTimes[indx] = newNextSpawnTime;
                    }
                }

                if (isWaveFinished(waveData))
                {
                    m_toDelete.Add(indx);
                }

                indx++;
            }

            // Indices were added in ascending order, so removing from the end keeps the earlier
            // ones valid. Both lists lose the same entry.
            for (int i = m_toDelete.Count - 1; i >= 0; i--)
            {
                m_activeWaveData.RemoveAt(m_toDelete[i]);
                m_nextSpawnTimes.RemoveAt(m_toDelete[i]);
            }
            m_toDelete.Clear();

            return LifeStatus.ALIVE;
        }

        public bool allSpawnsFinished()
        {
            if (m_activeWaveData.Count == 0)
            {
                return true;
            }

            foreach (SpawnWaveData spawnWaveData in m_activeWaveData)
            {
                if (!isWaveFinished(spawnWaveData))
                {
                    return false;
                }
            }

            return true;
        }

        private bool isWaveFinished(SpawnWaveData waveData)
        {
            // A wave is finished when the remaining counts of its entries sum to zero, which
            // includes a wave with no entries.
            int total = 0;
            foreach (SpawnData spawnData in waveData.m_spawns)
            {
                total += spawnData.m_num;
            }
            if (total == 0)
            {
                return true;
            }
            return false;
        }

        private float spawnThing(SpawnWaveData waveData)
        {
            float nextSpawnTime = -1;

            int total = 0;
            foreach (SpawnData spawnData in waveData.m_spawns)
            {
                total += spawnData.m_num;
            }

            // This is a pick weighted by remaining count. With counts 3 and 1, draws 0 to 2 land
            // on the first entry and 3 on the second, because rand drops below zero inside the
            // entry whose count covers it.
            int rand = RandomMath.RandomInt(total);
            SpawnData selected = null;
            foreach (SpawnData spawnData in waveData.m_spawns)
            {
                rand -= spawnData.m_num;
                if (rand < 0)
                {
                    selected = spawnData;
                    break;
                }
            }

            if (selected != null)
            {
                Vector2 location = findValidLocation(selected);
                // Vector2.Zero is the failure value returned by findValidLocation.
                if (location != Vector2.Zero)
                {
                    LevelModifiers levelModifiers = World.getMap().getLevelModifiers();
                    UnitManager.createEnemyUnit(selected.m_name, location, levelModifiers, this.m_map);
                    selected.m_num--;

                    float maxInt = waveData.m_maxInterval;
                    float minInt = waveData.m_minInterval;

                    nextSpawnTime = World.getElapsedTime() + RandomMath.RandomFloat(minInt, maxInt);
                }
                else
                {
                    // m_spawnFailAttempts is one counter for the whole point, and only a
                    // successful placement resets it. Once it passes this entry's limit, each
                    // further failure drops one unit from the entry, so the wave can still finish.
                    if (this.m_spawnFailAttempts > selected.m_maxAttempts)
                    {
                        selected.m_num--;
                    }
                }
            }

            return nextSpawnTime;
        }

        public Vector2 findValidLocation(SpawnData spawnData)
        {
            Vector2 location = new Vector2();
            UnitData unitData = GameDataManager.getUnitData(spawnData.m_name);
            // The area takes the unit's shape, so the collision test uses the footprint the unit
            // would have. The using blocks dispose the area, parameters and result on every exit,
            // including the early return.
            using (Area area = Area.create(this.m_location, unitData.m_thingData, this))
            {
                bool found = false;
                int runNum = 0;
                // With runNum < 1 the loop body runs once, so each call tries a single random
                // spot.
                while (!found && runNum < 1)
                {
                    runNum++;
                    Vector2 xyOffset = calcOffset();
                    location = this.m_location + xyOffset;
                    area.setLocation(location);

                    Rectangle boundBox = area.getPolygonBoundBox();

                    using (GridManager.CollisionParameters colParams = GridManager.CollisionParameters.create())
                    {
                        colParams.UnitCheck = GridManager.CheckType.BOUNDING;
                        colParams.ObstacleCheck = GridManager.CheckType.BOUNDING;
                        colParams.BoundBox = boundBox;
                        colParams.Polygon = area.getPolygon();
                        // Flyers skip the obstacle and terrain checks. Units are checked only for
                        // unit types that collide with units.
                        colParams.CheckObstacles = !unitData.Flyer;
                        colParams.CheckUnits = unitData.CollideWithUnits;
                        colParams.IgnoreNoCollideUnits = true;
                        colParams.RequireCollidesWithUnits = true;
                        colParams.RequireStopsUnits = true;
                        colParams.CheckTerrain = !unitData.Flyer;
                        colParams.TerrainCheck = GridManager.CheckType.POINT_IN_POLY;

                        using (GridManager.CollisionResult result = GridManager.detectCollisions(colParams))
                        {
                            // A hit on any unit or obstacle, or a non-flyer not on solid ground,
                            // counts as a failed attempt.
                            if (result.FirstUnit() != null || result.FirstObstacle() != null || (colParams.CheckTerrain && !result.OnSolidGround))
                            {
                                this.m_spawnFailAttempts++;
                                return Vector2.Zero;
                            }
                        }

                        found = true;
                        m_spawnFailAttempts = 0;
                    }
                }

                if (!found)
                {
                    return Vector2.Zero;
                }

                return location;
            }
        }

        private Vector2 calcOffset()
        {
            Vector2 xyOffset = new Vector2();
            xyOffset.X = RandomMath.RandomInt(m_data.m_xOffsetMin, m_data.m_xOffsetMax + 1);
            xyOffset.Y = RandomMath.RandomInt(m_data.m_yOffsetMin, m_data.m_yOffsetMax + 1);

            // With both snaps, the offset moves onto the nearest edge of the offset rectangle.
            // Example: with x range -100..100 and y range -50..50, a draw of (80, 10) gives
            // distances 180, 20, 60 and 40, so X becomes 100 and the offset is (100, 10). Ties
            // fall through to the Y max edge.
            if (this.m_data.m_snapHorizontal && this.m_data.m_snapVertical)
            {
                float diffXMin = Math.Abs(xyOffset.X - this.m_data.m_xOffsetMin);
                float diffXMax = Math.Abs(xyOffset.X - this.m_data.m_xOffsetMax);
                float diffYMin = Math.Abs(xyOffset.Y - this.m_data.m_yOffsetMin);
                float diffYMax = Math.Abs(xyOffset.Y - this.m_data.m_yOffsetMax);
                if (diffXMin < diffXMax && diffXMin < diffYMin && diffXMin < diffYMax)
                {
                    xyOffset.X = this.m_data.m_xOffsetMin;
                }
                else if (diffXMax < diffXMin && diffXMax < diffYMin && diffXMax < diffYMax)
                {
                    xyOffset.X = this.m_data.m_xOffsetMax;
                }
                else if (diffYMin < diffXMin && diffYMin < diffXMax && diffYMin < diffYMax)
                {
                    xyOffset.Y = this.m_data.m_yOffsetMin;
                }
                else // diffYMax
                {
                    xyOffset.Y = this.m_data.m_yOffsetMax;
                }
                return xyOffset;
            }

            // Only X snaps, to the nearer of its min and max, and a tie goes to max. Y below snaps
            // the same way.
            if (this.m_data.m_snapHorizontal)
            {
                float diffXMin = Math.Abs(xyOffset.X - this.m_data.m_xOffsetMin);
                float diffXMax = Math.Abs(xyOffset.X - this.m_data.m_xOffsetMax);
                if (diffXMin < diffXMax)
                {
                    xyOffset.X = this.m_data.m_xOffsetMin;
                }
                else
                {
                    xyOffset.X = this.m_data.m_xOffsetMax;
                }
                return xyOffset;
            }

            if (this.m_data.m_snapVertical)
            {
                float diffYMin = Math.Abs(xyOffset.Y - this.m_data.m_yOffsetMin);
                float diffYMax = Math.Abs(xyOffset.Y - this.m_data.m_yOffsetMax);
                if (diffYMin < diffYMax)
                {
                    xyOffset.Y = this.m_data.m_yOffsetMin;
                }
                else
                {
                    xyOffset.Y = this.m_data.m_yOffsetMax;
                }
                return xyOffset;
            }

            return xyOffset;
        }

        public void nextWave()
        {
            this.m_waveIndex++;
            if (this.m_waveIndex >= 0 && this.m_waveIndex < this.m_data.m_spawnWaves.Count)
            {
                // m_spawnScale stays at its default except while a loop is repeating.
                SpawnWaveData waveData = this.m_data.m_spawnWaves[this.m_waveIndex].clone(this.m_spawnScale);

                // m_loopToWave is one-based, so the index jumps back to that earlier entry. While
                // repeats remain, the loop wave's scale is stacked and the target wave is cloned
                // with it instead. Example: entry 4 looping to wave 2 with 2 repeats sends play
                // back to entry 1 twice.
                if (waveData.m_loopToWave > 0)
                {
                    this.m_waveIndex = waveData.m_loopToWave - 1;
                    this.m_loopRepeatNum++;

                    if (this.m_loopRepeatNum <= waveData.m_repeatTimes)
                    {
                        m_spawnScale.stack(waveData.m_scale);
                        waveData = this.m_data.m_spawnWaves[this.m_waveIndex].clone(this.m_spawnScale);
                    }
                    else
                    {
                        // After the last repeat, the index resyncs to the map's wave and the
                        // counter and scale reset. If that index is past the list, the loop wave's
                        // own clone is kept.
                        this.m_waveIndex = World.getMap().getWave() - 1;
                        if (this.m_waveIndex < this.m_data.m_spawnWaves.Count)
                        {
                            waveData = this.m_data.m_spawnWaves[this.m_waveIndex].clone();
                        }
                        this.m_loopRepeatNum = 0;
                        m_spawnScale.reset();
                    }
                }

                float minInt = waveData.m_minInterval;
                // A negative first-spawn interval means the regular interval is used for the first
                // spawn.
                if (waveData.m_firstSpawnMinInterval >= 0)
                {
                    minInt = waveData.m_firstSpawnMinInterval;
                }

                float maxInt = waveData.m_maxInterval;
                if (waveData.m_firstSpawnMaxInterval >= 0)
                {
                    maxInt = waveData.m_firstSpawnMaxInterval;
                }

                float nextSpawnTime = World.getElapsedTime() + RandomMath.RandomFloat(minInt, maxInt);
                m_activeWaveData.Add(waveData);
                m_nextSpawnTimes.Add(nextSpawnTime);
            }
        }

        public bool hasMoreWaves()
        {
            // A loop in progress always reports more waves. Otherwise waves run out once the map
            // wave reaches the wave count: with 5 waves, map wave 5 gives false.
            if (this.m_loopRepeatNum > 0)
            {
                return true;
            }
            else if (World.getMap().getWave() >= this.m_data.m_spawnWaves.Count)
            {
                return false;
            }
            return true;
        }

        public override void DrawSelf(SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// activateByName matches against this name.
        /// </summary>
        public override string getName()
        {
            return this.m_data.m_name;
        }

        private SpawnPointData m_data;

        private int m_spawnFailAttempts;

        private List<SpawnWaveData> m_activeWaveData = new List<SpawnWaveData>();

        private List<float> m_nextSpawnTimes = new List<float>();

        private List<int> m_toDelete = new List<int>();

        private int m_waveIndex = -1; // Use -1 as the default so that after the wave gets incremented we're back at zero

        private SpawnWaveData.Scale m_spawnScale = new SpawnWaveData.Scale();

        private int m_loopRepeatNum = 0;
    }

    public class SpawnPointManager : ThingManager
    {
        static public void add(SpawnPoint spawnPoint)
        {
            m_spawnPoints.Add(spawnPoint);
        }

        static private void remove(SpawnPoint spawnPoint)
        {
            m_spawnPoints.Remove(spawnPoint);
        }

        public override void reset()
        {
            foreach (SpawnPoint spawnPoint in m_spawnPoints)
            {
                spawnPoint.Dispose();
            }
            m_spawnPoints.Clear();
        }

        public static List<SpawnPoint> getAll()
        {
            // The live list is returned, so changes made by callers affect the manager.
            return m_spawnPoints;
        }

        public static void activateByName(string name)
        {
            foreach (SpawnPoint spawnPoint in m_spawnPoints)
            {
                // Every point with a matching name is activated, not only the first.
                if (spawnPoint.getName().Equals(name))
                {
                    spawnPoint.activate();
                }
            }
        }

        public static void activateById(int id)
        {
            foreach (SpawnPoint spawnPoint in m_spawnPoints)
            {
                if (spawnPoint.getMapThing().getID() == id)
                {
                    spawnPoint.activate();
                }
            }
        }

        public override void update(float ticksPerSecond)
        {
            m_toDelete.Clear();
            // DEAD points are collected and removed after the loop, because removing from a list
            // inside its own foreach throws.
            foreach (SpawnPoint spawnPoint in m_spawnPoints)
            {
                if (spawnPoint.update(ticksPerSecond) == LifeStatus.DEAD)
                {
                    m_toDelete.Add(spawnPoint);
                }
            }

            foreach (SpawnPoint spawnPoint in m_toDelete)
            {
                remove(spawnPoint);
            }
            m_toDelete.Clear();
        }

        private List<SpawnPoint> m_toDelete = new List<SpawnPoint>();

        /// <summary>
        /// This list is static, so the static methods and every manager instance share one set of
        /// points. reset disposes the points and clears it.
        /// </summary>
        static private List<SpawnPoint> m_spawnPoints = new List<SpawnPoint>();
    }
}
