/*
 * Holds the things registered in one square of a grid, with one list per kind and add, remove and
 * get methods for each. Terrain tiles are also kept in a second list of the tiles not yet
 * explored: addTerrainTile fills it, and exploreTile and removeTerrainTile take tiles out. The
 * getters return the live lists, so callers see the square's contents and can change them
 * directly. clear empties every list at once.
 */
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things
{
    public class GridSquare
    {
        /// <summary>
        /// Unlike the other lists this one is public and has no getter, so obstacles are read
        /// through the field itself.
        /// </summary>
        public List<Obstacle> m_obstacles = new List<Obstacle>();
        private List<Unit> m_units = new List<Unit>();
        private List<TerrainTile> m_terrainTiles = new List<TerrainTile>();
        /// <summary>
        /// A subset of m_terrainTiles: a tile that is already explored when added never enters it.
        /// </summary>
        private List<TerrainTile> m_unexploredTiles = new List<TerrainTile>();
        private List<Loot> m_loots = new List<Loot>();
        private List<DamageField> m_damageFields = new List<DamageField>();
        private List<MapArea> m_mapAreas = new List<MapArea>();
        private List<AbstractVisualFx> m_visualFx = new List<AbstractVisualFx>();
        private List<MapThing> m_inactiveMapThings = new List<MapThing>();

        public void clear()
        {
            m_obstacles.Clear();
            m_units.Clear();
            m_terrainTiles.Clear();
            m_unexploredTiles.Clear();
            m_loots.Clear();
            m_damageFields.Clear();
            m_mapAreas.Clear();
            m_visualFx.Clear();
            m_inactiveMapThings.Clear();
        }

        public List<Unit> getUnits()
        {
            return m_units;
        }

        public List<TerrainTile> getTerrainTiles()
        {
            return m_terrainTiles;
        }

        public List<TerrainTile> getUnexploredTerrainTiles()
        {
            return m_unexploredTiles;
        }

        public List<Loot> getLoots()
        {
            return m_loots;
        }

        public List<DamageField> getDamageFields()
        {
            return m_damageFields;
        }

        public List<MapArea> getMapAreas()
        {
            return m_mapAreas;
        }

        public List<AbstractVisualFx> getVisualFx()
        {
            return m_visualFx;
        }

        public List<MapThing> getInactiveMapThings()
        {
            return m_inactiveMapThings;
        }

        /// <summary>
        /// Adds without checking for duplicates, and List.Remove takes out only the first match, so
        /// a unit added twice is still listed once after one removeUnit.
        /// </summary>
        public void addUnit(Unit unit)
        {
            m_units.Add(unit);
        }

        public void addObstacle(Obstacle obstacle)
        {
            m_obstacles.Add(obstacle);
        }

        public void addLoot(Loot loot)
        {
            m_loots.Add(loot);
        }

        public void addDamageField(DamageField damageField)
        {
            m_damageFields.Add(damageField);
        }

        public void addMapArea(MapArea mapArea)
        {
            m_mapAreas.Add(mapArea);
        }

        public void addVisualFx(AbstractVisualFx fx)
        {
            m_visualFx.Add(fx);
        }

        public void addInactiveMapThing(MapThing mapThing)
        {
            m_inactiveMapThings.Add(mapThing);
        }

        /// <summary>
        /// Explored state is read only here, so a tile explored later must pass through exploreTile
        /// to leave the unexplored list.
        /// </summary>
        public void addTerrainTile(TerrainTile tile)
        {
            m_terrainTiles.Add(tile);
            if (!tile.isExplored())
            {
                m_unexploredTiles.Add(tile);
            }
        }

        public void removeUnit(Unit unit)
        {
            m_units.Remove(unit);
        }

        public void removeObstacle(Obstacle obstacle)
        {
            m_obstacles.Remove(obstacle);
        }

        public void removeLoot(Loot loot)
        {
            m_loots.Remove(loot);
        }

        public void removeDamageField(DamageField damageField)
        {
            m_damageFields.Remove(damageField);
        }

        public void removeMapArea(MapArea mapArea)
        {
            m_mapAreas.Remove(mapArea);
        }

        public void removeVisualFx(AbstractVisualFx fx)
        {
            m_visualFx.Remove(fx);
        }

        public void removeInactiveMapThing(MapThing mapThing)
        {
            m_inactiveMapThings.Remove(mapThing);
        }

        /// <summary>
        /// Removing from both lists is harmless when the tile was already explored, since
        /// List.Remove then just returns false.
        /// </summary>
        public void removeTerrainTile(TerrainTile tile)
        {
            m_terrainTiles.Remove(tile);
            m_unexploredTiles.Remove(tile);
        }

        /// <summary>
        /// Leaves the tile in m_terrainTiles and changes only the unexplored list.
        /// </summary>
        public void exploreTile(TerrainTile tile)
        {
            m_unexploredTiles.Remove(tile);
        }
    }
}
