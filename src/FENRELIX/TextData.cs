/*
 * Loads localized text entries from an XML file. Only HelpText blocks whose lang attribute equals
 * the requested language are read; each Text element inside one becomes a TextData named by its
 * Id. All other attributes except Namespace are applied through GameDataManager.setPropertyByName,
 * and the entries are returned in file order.
 */
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using System.Collections.Generic;
using System.Xml;

namespace FENRELIX
{
    public class TextData : GameData
    {
        public enum Namespace
        {
            DEFAULT,
            ATTRIBUTES,
        }

        /// <summary>
        /// The Namespace attribute is never read into this field, so loaded entries keep DEFAULT.
        /// </summary>
        public Namespace m_namespace;

        public string DisplayName { get; protected set; }
        public string Description { get; protected set; }

        public TextData()
        {
        }

        public static List<TextData> readTextXml(string fileName, string lang)
        {
            List<TextData> textDataList = new List<TextData>();

            using (XmlTextReader reader = new XmlTextReader(fileName))
            {
                reader.XmlResolver = null;
                // Jumps to each HelpText start in turn; a block in another language is skipped,
                // and the next ReadToFollowing moves on past it.
                while (reader.ReadToFollowing("HelpText"))
                {
                    // Ordinal comparison; a block with no lang attribute yields null and is
                    // skipped for any non-null lang.
                    if (reader.GetAttribute("lang") != lang)
                    {
                        continue;
                    }

                    TextData textData = new TextData();
                    bool finished = false;
                    // Reads inside the current block until its closing HelpText tag, so Text
                    // elements of other languages are never reached.
                    while (!finished && reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (reader.Name.Equals("Text"))
                                {
                                    // Each Text element gets its own instance.
                                    textData = new TextData();
                                    while (reader.MoveToNextAttribute())
                                    {
                                        if (reader.Name.Equals("Id"))
                                        {
                                            textData.m_name = reader.ReadContentAsCleanString();
                                        }
                                        else if (!reader.Name.Equals("Namespace"))
                                        {
                                            GameDataManager.setPropertyByName(textData, reader);
                                        }
                                    }
                                    // Added even when no Id attribute was present, in which case
                                    // m_name keeps its default.
                                    textDataList.Add(textData);
                                }
                                break;
                            case XmlNodeType.EndElement:
                                if (reader.Name.Equals("HelpText"))
                                {
                                    finished = true;
                                }
                                break;
                        }
                    }
                }
            }
            return textDataList;
        }
    }
}
