/*
 * A generator definition read from XML. readGeneratorXml makes an entry per Generator element,
 * copying a parent named by InheritFrom. It routes Life, Thing, Interact and Rank child elements
 * to the latest entry. The copy constructor copies this class's own fields by reflection, then
 * gives life data and both rank lists their own copies. Thing data is instead replaced by a fresh
 * copy whenever a Thing or Interact element is read. getGraphicName and getThingData expose that
 * thing data to general code such as AssetManager.getThingTexture.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.DataStructures
{
    public class GeneratorData : GameData
    {
        /// <summary>
        /// Instance fields declared on this class only, including auto-property backing fields;
        /// GameDataShallowCopy handles the base GameData state.
        /// </summary>
        private static FieldInfo[] s_fields = typeof(GeneratorData).GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);

        public GeneratorData()
        {
            // Only this constructor creates thing data; a copy takes the parent's ThingData
            // reference through reflection.
            m_thingData = new ThingData();
            m_lifeData = new LifeData();
            RankGraphics = new List<string>();
            RankPlotDecals = new List<string>();
            StopsUnits = true;
            StopsProjectiles = true;
        }

        public GeneratorData(GeneratorData original)
        {
            GameDataShallowCopy(original);
            foreach (FieldInfo info in s_fields)
            {
                info.SetValue(this, info.GetValue(original));
            }
            // LifeData.read fills its target in place, so the child gets its own instance to keep
            // the parent's life data unchanged.
            m_lifeData = new LifeData(original.m_lifeData);
            RankGraphics = new List<string>(original.RankGraphics);
            RankPlotDecals = new List<string>(original.RankPlotDecals);
        }

        public LifeData m_lifeData { get; private set; }
        public ThingData m_thingData { get; private set; }

        public int Cost { get; private set; }
        [Package]
        public string IconName { get; private set; }
        public string UpgradeTextId { get; private set; }
        public string UnuseableTextId { get; private set; }
        public bool StopsUnits { get; private set; }
        public bool StopsProjectiles { get; private set; }
        public bool FallOnPlaced { get; private set; }
        [Package]
        public string PlacementFx { get; private set; }
        public float PhaseInTime { get; private set; }
        public string SpawnFromPreviousMap { get; private set; }
        [Package]
        public string PlotDecal { get; private set; }
        public List<string> RankGraphics { get; private set; }
        public List<string> RankPlotDecals { get; private set; }

        public int BuildTicks { get; private set; }
        [Package]
        public string BuildTickFx { get; private set; }
        public string BuildTickAudio { get; private set; }
        [Package]
        public string ReadyAnimation { get; private set; }
        [Package]
        public string ReadyFx { get; private set; }
        public string ReadyAudio { get; private set; }
        public int ResourcesPerTick { get; private set; }
        public double TickInterval { get; private set; }

        public override string getGraphicName()
        {
            // The graphic name comes from the thing data, not from a property of this class.
            return m_thingData.Graphic;
        }

        public override ThingData getThingData()
        {
            return m_thingData;
        }

        public override void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            if (visited.Contains(this))
            {
                return;
            }
            visited.Add(this);

            // Textures come from this entry's [Package] properties, its thing data and both rank
            // lists.
            PackageAttribute.GetTextureNames(this, textures, visited);
            PackageAttribute.GetTextureNames(m_thingData, textures, visited);
            GameDataManager.addListGraphics(RankGraphics, textures, visited);
            GameDataManager.addListGraphics(RankPlotDecals, textures, visited);
        }

        public static List<GeneratorData> readGeneratorXml(string fileName)
        {
            List<GeneratorData> dataList = new List<GeneratorData>();
            XmlTextReader reader = new XmlTextReader(CustomContentManager.ConvertWinPath(fileName));
            reader.XmlResolver = null;
            GeneratorData data = null;
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if (reader.Name.Equals("Generator"))
                {
                    data = new GeneratorData();
                    while (reader.MoveToNextAttribute())
                    {
                        if (reader.Name.Equals("Name"))
                        {
                            data.m_name = reader.ReadContentAsCleanString();
                        }
                        else if (reader.Name.Equals("InheritFrom"))
                        {
                            string name = data.m_name;
                            data = new GeneratorData(getData(reader.ReadContentAsCleanString(), dataList));
                            data.m_name = name;
                        }
                        else
                        {
                            GameDataManager.setPropertyByName(data, reader);
                        }
                    }
                    dataList.Add(data);
                }
                else if (reader.Name.Equals("Life"))
                {
                    // Life, Thing, Interact and Rank elements are applied to the latest Generator
                    // entry, so one must come earlier in the file.
                    LifeData.read(data.m_lifeData, reader);
                }
                else if (reader.Name.Equals("Thing"))
                {
                    // A new copy is made before reading, so a ThingData still shared with a parent
                    // entry is never changed by the child.
                    data.m_thingData = new ThingData(data.m_thingData);
                    ThingData.read(data.m_thingData, reader);
                }
                else if (reader.Name.Equals("Interact"))
                {
                    data.m_thingData = new ThingData(data.m_thingData);
                    ThingData.readInteract(data.m_thingData, reader);
                }
                else if (reader.Name.Equals("Rank"))
                {
                    // Each Rank appends in file order. A Rank without a Graphic adds nothing to
                    // RankGraphics, so the two lists can differ in length.
                    while (reader.MoveToNextAttribute())
                    {
                        if (reader.Name.Equals("Graphic"))
                        {
                            data.RankGraphics.Add(reader.ReadContentAsCleanString());
                        }
                        else if (reader.Name.Equals("PlotDecal"))
                        {
                            data.RankPlotDecals.Add(reader.ReadContentAsCleanString());
                        }
                    }
                }
            }
            reader.Close();
            return dataList;
        }

        private static GeneratorData getData(string name, List<GeneratorData> dataList)
        {
            // Registered data is checked first, then entries already read from this file; the
            // result is null when neither has the name.
            GeneratorData data = GameDataManager.getGeneratorData(name);
            if (data != null)
            {
                return data;
            }
            foreach (GeneratorData other in dataList)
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
