using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.DataStructures
{
  /// <summary>
  /// A named set of loot entries read from an XML file. Organization is the file name without its
  /// extension, so every table from one file shares it.
  /// </summary>
  public class LootTableData : GameData
  {        
    public int NumDropsMin { get; protected set; }
    public int NumDropsMax { get; protected set; }
    public string Organization { get; protected set; }

    public List<LootData> m_loot = new List<LootData>();

    /// <summary>
    /// Both drop bounds start at 1. A table without NumDrops or other overriding attributes drops
    /// exactly one item.
    /// </summary>
    public LootTableData(string organization)
    {
      Organization = organization;
      NumDropsMin = 1;
      NumDropsMax = 1;
    }

    /// <summary>
    /// Use the first loot object's graphic as its thumbnail.
    /// </summary>
    /// <returns></returns>
    public override string getGraphicName() { return m_loot[0].getGraphicName(); }

    /// <summary>
    /// In addition to gathering texture names from the base class attributes, also gather from
    /// the children objects loot attributes.
    /// </summary>
    /// <param name="textures"></param>
    /// <param name="visited"></param>
    public override void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
    {
      // IMPORTANT: To prevent infinite recursion due to cycles in the graph, ensure that there are no
      // cross references in data. We also have to check if we've visited this node before, since it's
      // possible for a node's data to have a cross reference in the package attributes [Entrapment.xml]
      if (visited.Contains(this))
        return;
      // The node is marked before its children are visited, so a cycle that leads back here stops
      // at the Contains check instead of recursing.
      visited.Add(this);

      // Get the base attributes.
      PackageAttribute.GetTextureNames(this, textures, visited);

      // Get the loot attributes.
      foreach (LootData loot in m_loot)
        loot.getTextureNames(textures, visited);
    }

    /// <summary>
    /// Each LootTable element becomes one entry, added only when its end tag is read. Loot elements
    /// go into the table that is open at that moment. Returns an empty list when the file holds no
    /// LootTable.
    /// </summary>
    public static List<LootTableData> readLootXml(string fileName)
    {
      string organization = System.IO.Path.GetFileNameWithoutExtension(fileName);
      List<LootTableData> ret = new List<LootTableData>();
      XmlTextReader reader = new XmlTextReader(CustomContentManager.ConvertWinPath(fileName));      
      // With no resolver, external DTDs and entities referenced by the file are not fetched.
      reader.XmlResolver = null;
      LootTableData tableData = null;
      

      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            {
              if (reader.Name.Equals("LootTable"))
              {                  
                tableData = new LootTableData(organization);                                    
                // Attributes are handled in document order, so when two attributes set the same
                // value, the later one wins.
                while (reader.MoveToNextAttribute())
                {                    
                  if (reader.Name.Equals("Name"))                    
                    tableData.m_name = reader.ReadContentAsCleanString();                      
                  else if (reader.Name.Equals("NumDrops"))
                  {
                    // NumDrops gives a fixed count by setting both bounds, e.g. NumDrops="3" gives
                    // 3..3. A non-integer value makes ReadContentAsInt throw.
                    tableData.NumDropsMin = reader.ReadContentAsInt();
                    tableData.NumDropsMax = tableData.NumDropsMin;
                  }
                  else
                  {
                    // Any other attribute is matched to a member by its name.
                    GameDataManager.setPropertyByName(tableData, reader);                      
                  }
                }
              }
              else if (reader.Name.Equals("Loot"))
              {
                LootData loot = new LootData();
                while (reader.MoveToNextAttribute())
                {                    
                  if (reader.Name.Equals("Name"))                    
                    loot.m_name = reader.ReadContentAsCleanString();                                          
                  else if (reader.Name.Equals("Type"))
                  {
                    // The Type text is mapped to an enum value through LootData.getType.
                    loot.TypeOfLoot = LootData.getType(reader.ReadContentAsCleanString());                        
                  }
                  else
                  {
                    GameDataManager.setPropertyByName(loot, reader);                      
                  }
                }

                // Entries keep their document order; index 0 supplies the table's thumbnail
                // graphic.
                tableData.m_loot.Add(loot);
              }
              break;
            }                                
          case XmlNodeType.EndElement:
            {
              // A table counts as complete only at its closing tag.
              if (reader.Name.Equals("LootTable"))
              {
                ret.Add(tableData);
                tableData = null;
              }
              break;
            }
          case XmlNodeType.Text:
            break;            
        }
      }        

      reader.Close();
      return ret;
    }
  }

}
