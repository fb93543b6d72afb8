/*
 * Represents one named terrain layer: its tiles, the layers linked beneath it, and drawing
 * settings such as colour, shader, contrast, saturation, mask and blend filter. A layer is built
 * either from a name with default settings or from versioned load data. In load data each version
 * adds fields after the previous ones, and linked layers are read recursively. save writes every
 * field at the current version. Visibility and selection can be toggled, and getTextureNames
 * gathers texture names from the tiles and the linked layers.
 */
using FENRELIX.Code.Helpers;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.DataStructures
{
    public class TerrainLayerData : IPackageInfo
    {
        public enum BlendFilter
        {
            NONE,
            MULTIPLY,
            MASK,
        }

        private const int VERSION = 7;

        public List<MapThing> m_tiles = new List<MapThing>();
        public List<TerrainLayerData> m_linkedLayers = new List<TerrainLayerData>();
        public BlendFilter m_blendFilter; //default none
        public bool m_mask; // default false.

        public string Name { get; private set; }
        public Color Color { get; set; }
        public DrawManager.Shader Shader { get; set; }
        public float Contrast { get; set; }
        public float Saturation { get; set; }
        public bool Visible { get; set; }
        public bool Selectable { get; set; }

        public TerrainLayerData(string name)
        {
            init();
            Name = name;
        }

        /// <summary>
        /// Holds the defaults shared by both constructors; the loading constructor relies on them
        /// for every field that an older version does not contain.
        /// </summary>
        private void init()
        {
            Visible = true;
            Selectable = true;
            Color = Color.White;
            Shader = DrawManager.Shader.NONE;
            Contrast = 0.0f;
            Saturation = 0.5f;
        }

        public TerrainLayerData(ILoadData loadData)
        {
            init();
            int version = loadData.loadInt();
            if (version >= 1)
            {
                Name = loadData.loadString();
                Color = loadData.loadColor();
            }
            if (version >= 2)
            {
                m_tiles.Clear();
                int count = loadData.loadInt();
                for (int i = 0; i < count; ++i)
                {
                    MapThing thing = new MapThing(loadData);
                    // skip this maping thing if it comes from an older version
                    // that could have terrain tiles with no textures.
                    if (World.IN_EDITOR && thing.Texture.IsNull)
                    {
                        continue;
                    }
                    // Outside the editor every loaded tile is kept; in the editor, dropped tiles
                    // are also missing from the tile count written by the next save.
                    m_tiles.Add(thing);
                }
            }
            if (version >= 3)
            {
                m_linkedLayers.Clear();
                int count = loadData.loadInt();
                for (int i = 0; i < count; ++i)
                {
                    // Each linked layer is a full TerrainLayerData with its own version number, so
                    // the nesting can go to any depth.
                    TerrainLayerData linkedData = new TerrainLayerData(loadData);
                    m_linkedLayers.Add(linkedData);
                }
            }
            if (version >= 4)
            {
                m_mask = loadData.loadBool();
            }
            if (version >= 5)
            {
                // Stored as the enum's integer value, matching the cast in save.
                m_blendFilter = (BlendFilter)loadData.loadInt();
            }
            if (version >= 6)
            {
                // Shader and contrast were added together in version 6 and saturation alone in
                // version 7, so version 6 data keeps the default saturation of 0.5.
                Shader = (DrawManager.Shader)loadData.loadInt();
                Contrast = loadData.loadFloat();
            }
            if (version >= 7)
            {
                Saturation = loadData.loadFloat();
            }
        }

        /// <summary>
        /// Writes fields in the same order the loading constructor reads them and always tags them
        /// with the current VERSION, so every block is read back.
        /// </summary>
        public void save(ISaveData saveData)
        {
            saveData.saveInt(VERSION);
            saveData.saveString(Name);
            saveData.saveColor(Color);
            saveData.saveInt(m_tiles.Count);
            foreach (MapThing tile in m_tiles)
            {
                tile.save(saveData);
            }
            saveData.saveInt(m_linkedLayers.Count);
            foreach (TerrainLayerData child in m_linkedLayers)
            {
                child.save(saveData);
            }
            saveData.saveBool(m_mask);
            saveData.saveInt((int)m_blendFilter);
            saveData.saveInt((int)Shader);
            saveData.saveFloat(Contrast);
            saveData.saveFloat(Saturation);
        }

        public void add(MapThing tile)
        {
            m_tiles.Add(tile);
        }

        public void remove(MapThing tile)
        {
            m_tiles.Remove(tile);
        }

        public void toggleVisible()
        {
            Visible = !Visible;
        }

        public void toggleSelectable()
        {
            Selectable = !Selectable;
        }

        /// <summary>
        /// Reports the selectable flag regardless of visibility, unlike isSelectable.
        /// </summary>
        public bool isOnlySelectable()
        {
            return Selectable;
        }

        public bool isSelectable()
        {
            // A hidden layer can never be selected, even when Selectable is true.
            if (!Visible)
            {
                return false;
            }
            return Selectable;
        }

        /// <summary>
        /// Returns the live list, so a caller's changes affect this layer directly.
        /// </summary>
        public List<MapThing> getTiles()
        {
            return m_tiles;
        }

        public void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            // visited prevents repeated work when a layer or tile is reached along more than one
            // path.
            if (visited.Contains(this))
            {
                return;
            }
            visited.Add(this);

            foreach (MapThing tile in m_tiles)
            {
                tile.getTextureNames(textures, visited);
            }
            foreach (TerrainLayerData linkedData in m_linkedLayers)
            {
                linkedData.getTextureNames(textures, visited);
            }
        }
    }
}
