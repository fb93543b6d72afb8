/*
 * A damage field definition loaded from XML. readDamageFieldXml makes one entry per DamageField
 * element, starting from a copy of a named parent when InheritFrom is given. Effect and
 * GlobalEffect child elements are attached to the entry that encloses them. The copy constructor
 * copies this class's own fields by reflection, then gives the copy its own effect lists.
 * getTextureNames gathers textures from the [Package] properties and the effects.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.DataStructures
{
    public class DamageFieldData : GameData
    {
        /// <summary>
        /// Instance fields declared on this class only, including auto-property backing fields;
        /// base GameData state is copied separately by GameDataShallowCopy.
        /// </summary>
        private static FieldInfo[] s_fields = typeof(DamageFieldData).GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);

        public DamageFieldData()
        {
            SourceDamageMultiplier = 1f;
            m_effects = new List<EffectData>();
            m_globalEffects = new List<GlobalEffectData>();
        }

        /// <summary>
        /// original must be non-null, because the reflected field reads need an instance.
        /// </summary>
        public DamageFieldData(DamageFieldData original)
        {
            GameDataShallowCopy(original);
            foreach (FieldInfo info in s_fields)
            {
                info.SetValue(this, info.GetValue(original));
            }
            // Reflection left the parent's list objects in place. New lists keep the child's
            // additions out of the parent, though the EffectData items in them stay shared.
            m_effects = new List<EffectData>(original.m_effects);
            m_globalEffects = new List<GlobalEffectData>(original.m_globalEffects);
        }

        [Package]
        public string Graphic { get; private set; }
        [Package]
        public string DeathAnimation { get; private set; }
        public float Radius { get; private set; }
        public float Duration { get; private set; }
        public int Damage { get; private set; }
        public float SourceDamageMultiplier { get; private set; }
        public float DamageInterval { get; private set; }
        public float EffectInterval { get; private set; }
        public float ImmunityDuration { get; private set; }
        public bool IgnoreDodging { get; private set; }
        public float MaxZ { get; private set; }

        public List<EffectData> m_effects { get; private set; }
        public List<GlobalEffectData> m_globalEffects { get; private set; }

        public override void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            // The visited set keeps shared data from being walked twice.
            if (visited.Contains(this))
            {
                return;
            }
            visited.Add(this);

            PackageAttribute.GetTextureNames(this, textures, visited);
            foreach (EffectData effectData in m_effects)
            {
                effectData.getTextureNames(textures, visited);
            }
        }

        public static List<DamageFieldData> readDamageFieldXml(string fileName)
        {
            List<DamageFieldData> dataList = new List<DamageFieldData>();
            XmlTextReader reader = new XmlTextReader(CustomContentManager.ConvertWinPath(fileName));
            reader.XmlResolver = null;
            DamageFieldData data = null;
            while (reader.Read())
            {
                // On the closing tag the current entry is cleared, so Effect elements outside any
                // DamageField are ignored.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("DamageField"))
                {
                    data = null;
                }
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if (reader.Name.Equals("DamageField"))
                {
                    data = new DamageFieldData();
                    while (reader.MoveToNextAttribute())
                    {
                        if (reader.Name.Equals("Name"))
                        {
                            data.m_name = reader.ReadContentAsCleanString();
                        }
                        else if (reader.Name.Equals("InheritFrom"))
                        {
                            string name = data.m_name;
                            data = new DamageFieldData(getData(reader.ReadContentAsCleanString(), dataList));
                            data.m_name = name;
                        }
                        else
                        {
                            GameDataManager.setPropertyByName(data, reader);
                        }
                    }
                    // Added after all attributes are read, so the list holds the final, possibly
                    // inherited, object.
                    dataList.Add(data);
                    // MoveToElement leaves the attributes so IsEmptyElement checks the element
                    // itself. A self-closing DamageField has no end tag, so it is cleared here.
                    reader.MoveToElement();
                    if (reader.IsEmptyElement)
                    {
                        data = null;
                    }
                }
                else if (data != null && reader.Name.Equals("Effect"))
                {
                    EffectData effectData = new EffectData();
                    EffectData.read(effectData, reader);
                    data.m_effects.Add(effectData);
                }
                else if (data != null && reader.Name.Equals("GlobalEffect"))
                {
                    GlobalEffectData globalEffectData = new GlobalEffectData();
                    GlobalEffectData.read(globalEffectData, reader);
                    data.m_globalEffects.Add(globalEffectData);
                }
            }
            reader.Close();
            return dataList;
        }

        /// <summary>
        /// Registered data is checked first, then entries already read from this file, which can
        /// only be ones that appear earlier in it. The result is null when neither has the name.
        /// </summary>
        private static DamageFieldData getData(string name, List<DamageFieldData> dataList)
        {
            DamageFieldData data = GameDataManager.getDamageFieldData(name);
            if (data != null)
            {
                return data;
            }
            foreach (DamageFieldData other in dataList)
            {
                if (other.m_name == name)
                {
                    return other;
                }
            }
            return null;
        }
    }
}
