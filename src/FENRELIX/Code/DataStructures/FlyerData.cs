/*
 * Flyer settings read from XML. Each Flyer element starts an entry whose attributes set properties
 * by name. Graphic elements append their Name attribute to the Graphics list of the latest Flyer,
 * wherever they appear after it. FlyerData is not GameData; it implements IPackageInfo directly so
 * getTextureNames can report its graphics.
 */
using System.Collections.Generic;
using System.Xml;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.DataStructures
{
    public class FlyerData : IPackageInfo
    {
        public string m_name;

        /// <summary>
        /// Scales and opacity default to 1; every other number defaults to 0.
        /// </summary>
        public FlyerData()
        {
            Graphics = new List<string>();
            ScaleMin = 1f;
            ScaleMax = 1f;
            Opacity = 1f;
        }

        public List<string> Graphics { get; private set; }
        public bool CameraWrap { get; private set; }
        public int Count { get; private set; }
        public float Interval { get; private set; }
        public float Angle { get; private set; }
        public float AngleVariance { get; private set; }
        public float SpeedMin { get; private set; }
        public float SpeedMax { get; private set; }
        public float ScaleMin { get; private set; }
        public float ScaleMax { get; private set; }
        public float RotationSpeed { get; private set; }
        public float FadeInTime { get; private set; }
        public float Opacity { get; private set; }
        public float Lifetime { get; private set; }

        public void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            // The visited guard stops a second walk over the same entry.
            if (visited.Contains(this))
            {
                return;
            }
            visited.Add(this);

            GameDataManager.addListGraphics(Graphics, textures, visited);
        }

        public static List<FlyerData> read(string fileName)
        {
            List<FlyerData> dataList = new List<FlyerData>();
            XmlTextReader reader = new XmlTextReader(CustomContentManager.ConvertWinPath(fileName));
            reader.XmlResolver = null;
            FlyerData data = null;
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                // Each Flyer element starts a new entry; the entry is added after all its
                // attributes are read.
                if (reader.Name.Equals("Flyer"))
                {
                    data = new FlyerData();
                    while (reader.MoveToNextAttribute())
                    {
                        if (reader.Name.Equals("Name"))
                        {
                            data.m_name = reader.ReadContentAsCleanString();
                        }
                        else
                        {
                            GameDataManager.setPropertyByName(data, reader);
                        }
                    }
                    dataList.Add(data);
                }
                else if (data != null && reader.Name.Equals("Graphic"))
                {
                    while (reader.MoveToNextAttribute())
                    {
                        // Only the Name attribute is read; any other attribute is ignored.
                        if (reader.Name.Equals("Name"))
                        {
                            data.Graphics.Add(reader.ReadContentAsCleanString());
                        }
                    }
                }
            }
            reader.Close();
            return dataList;
        }
    }
}
