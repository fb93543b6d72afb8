/*
 * Provides the base record that data types build on: a name, also exposed as Id, and a MapThing
 * reference. Its virtual hooks either return null or collect textures through PackageAttribute.
 * Subclasses such as EffectData override getTextureNames and reuse GameDataShallowCopy when
 * copying.
 */
using FENRELIX.Code.DataStructures;

using FENRELIX.Code.Helpers;
using System;

using System.Collections.Generic;

namespace FENRELIX
{
    public struct AttachedAnimDef
    {
        public string Name { get; set; }
        public float OffsetX { get; set; }
        public float OffsetY { get; set; }
    }
    public class GameData : IPackageInfo
    {
        public enum Type
        {
            UNKNOWN,
            OBSTACLE,
            GENERATOR,
            UNIT,
            PROJECTILE,
            DAMAGE_FIELD,
            SPAWN_POINT,
            LOOT,
            MAP_AREA,
            TERRAIN_TILE,
            BACKDROP_FLYER,
            WEAPON,
            ANIMATION,
            TERRAIN,
            BUILDER,
        }

        public string m_name;
        /// <summary>
        /// Reads and writes m_name, so Id and m_name always agree.
        /// </summary>
        public string Id
        {
            get { return m_name; }
            protected set { m_name = value; }
        }
        public MapThing m_mapThing;

        public GameData()
        {
        }

        public GameData(string name)
        {
            m_name = name;
        }

        public virtual string getGraphicName()
        {
            return null;
        }

        public virtual ThingData getThingData()
        {
            return null;
        }

        public virtual void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            // Returns early for an object already in visited, so recursive texture walks over
            // linked data end.
            if (visited.Contains(this))
            {
                return;
            }
            visited.Add(this);

            PackageAttribute.GetTextureNames(this, textures, visited);
        }

        protected void GameDataShallowCopy(GameData original)
        {
            // Copies both fields by plain assignment; nothing is cloned.
            m_name = original.m_name;
            m_mapThing = original.m_mapThing;
        }
    }
}
