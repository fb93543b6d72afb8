/*
 * Creates things around its owner when fired, unless base fire returns Critical. For each entry in
 * the weapon's spawn list, a name found as obstacle data places one obstacle on the grid corner
 * nearest the owner, if no obstacle already fills that square. Any other name spawns Amount enemy
 * units around the owner, unless MaxActive is already reached. Each unit is recorded with the
 * owner as its spawner, then moved until its location is valid.
 */
using System;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Combat
{
    public sealed class SpawnWeapon : Weapon
    {
        private static Pool<SpawnWeapon> s_pool;
        private Pool<SpawnWeapon> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<SpawnWeapon>(4,
                                          delegate(Pool<SpawnWeapon> p) { return new SpawnWeapon(p); }
                                         );
            PoolManager.add(s_pool);
        }

        public static SpawnWeapon create(
            WeaponData data, Unit owner, Map map)
        {
            SpawnWeapon obj = s_pool.Fetch();
            obj.init(data, owner, map);
            return obj;
        }

        public static void logPoolStats() { }

        private SpawnWeapon(Pool<SpawnWeapon> pool)
        {
            m_pool = pool;
        }

        protected override FireResult fire(Vector2 spawnLocation)
        {
            if(base.fire(spawnLocation) == FireResult.Critical)
            {
                return FireResult.Critical;
            }

            createSpawns();

            return FireResult.Normal;
        }

        private void createSpawns()
        {
            // Each name is looked up as an obstacle first; a miss is treated as a unit name.
            foreach(WeaponSpawnData spawn in m_data.m_spawns)
            {
                ObstacleData obstacle = GameDataManager.getObstacleData(spawn.Name);
                if (obstacle != null)
                {
                    Vector2 spawnLocation = Functions.snapToClosestGridCorner(m_owner.getLocation());
                    // The box covers one grid square, starting at the snapped corner.
                    Rectangle spawnBoundingBox = new Rectangle((int)spawnLocation.X, (int)spawnLocation.Y, World.GRID_SQUARE_SIZE, World.GRID_SQUARE_SIZE);

                    using (GridManager.CollisionParameters parameters = GridManager.CollisionParameters.create())
                    {
                        parameters.UnitCheck = GridManager.CheckType.BOUNDING;
                        parameters.ObstacleCheck = GridManager.CheckType.BOUNDING;
                        parameters.BoundBox = spawnBoundingBox;
                        // Only obstacles block an obstacle spawn; units are not checked.
                        parameters.CheckUnits = false;

                        using (GridManager.CollisionResult result = GridManager.detectCollisions(parameters))
                        {
                            if (result.ObstacleCollisions.Count == 0)
                            {
                                ObstacleManager.create(obstacle, spawnLocation, m_map);
                            }
                        }
                    }
                }
                else
                {
                    // A MaxActive of 0 or less means no cap. The cap is checked once per entry,
                    // before any of its Amount units are created.
                    if (spawn.MaxActive > 0 &&
                        UnitManager.getNumActive(spawn.Name) >= spawn.MaxActive)
                    {
                        continue;
                    }

                    double angleToPlace = 0;

                    for (int i = 0; i < spawn.Amount; ++i)
                    {
                        Vector2 spawnLocation = m_owner.getLocation();
                        // A single unit spawns exactly on the owner; several are placed at
                        // distance Offset around it.
                        if (spawn.Amount > 1)
                        {
                            spawnLocation.X += (float)Math.Cos(angleToPlace) * spawn.Offset;
                            spawnLocation.Y += (float)Math.Sin(angleToPlace) * spawn.Offset;
                        }

                        LevelModifiers modifiers = World.getMap().getLevelModifiers();
                        Unit unit = UnitManager.createEnemyUnit(spawn.Name, spawnLocation,
                                                              modifiers, m_map);

                        unit.setSpawner(m_owner);
                        validateLocation(unit);

                        // Advances the placement angle by a random step drawn with 2π/Amount as
                        // its argument, which is a quarter turn for four units.
                        angleToPlace += RandomMath.RandomDouble((2d * Math.PI) / spawn.Amount);
                    }
                }
            }
        }

        /// <summary>
        /// Searches in rings: eight points 45° apart at 15 units, then the ring widens by 5 units
        /// each time all eight fail. Each test teleports the unit and offsets from its current
        /// location, so tries build on one another rather than on the spawn point.
        /// </summary>
        private void validateLocation(Unit unit)
        {
            double angleToTest = 0;
            float distance = 15f;

            // Repeats until the unit's own location reports VALID.
            while (unit.isDestinationValid(unit.getLocation(), false) != DestinationStatus.VALID)
            {
                Vector2 test;
                test.X = unit.getLocation().X + (float)(Math.Cos(angleToTest)) * distance;
                test.Y = unit.getLocation().Y + (float)(Math.Sin(angleToTest)) * distance;

                unit.teleportTo(test, true);

                angleToTest += Math.PI / 4;
                if (angleToTest >= Math.PI * 2)
                {
                    distance += 5f;
                    angleToTest = 0;
                }
            }
        }


        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
