/*
 * Loads map layouts from an XML file in one forward pass and collects the textures a layout needs.
 * readXml keeps the layout and the map node currently being built. A MapLayout element starts a
 * new layout, and a MapNode element starts a node whose Connection children add neighbor names to
 * it. BackgroundClouds and Background elements go to readers that consume input up to their own
 * end tags. A node joins its layout at once if it is self-closing and otherwise at its end tag; a
 * layout is added to the result at its end tag.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Helpers;


namespace FENRELIX.Code.DataStructures
{
  public class MapNodeData
  {
    public string m_name;
    /// <summary>
    /// Neighbors are kept as names, one per Connection element, in document order; a name that
    /// repeats is kept each time it appears.
    /// </summary>
    public List<string> m_connectionNames = new List<string>();
    public Vector2 m_location = Vector2.Zero;
    public string m_graphicName;
    public bool m_startsUnlocked;
    public string AudioCue { get; private set; }
    public int GoalPiecesRequired { get; private set; }
    public string CompletedTextId { get; private set; }
    public string DescriptionIcon { get; private set; }
    public float DescriptionIconScale { get; private set; }

    public MapNodeData()
    {
      // Stays 0.85 unless loading sets another value.
      DescriptionIconScale = 0.85f;
    }
  }


  public class MapLayoutData : GameData
  {
    public List<MapNodeData> m_mapNodes = new List<MapNodeData>();

    public string BackgroundLeft { get; protected set; }
    public string BackgroundRight { get; protected set; }
    public BackgroundCloudsData BgCloudsData { get; protected set; }
    /// <summary>
    /// Indexed as [row, column]. It is filled only when a Background element is read and otherwise
    /// stays null.
    /// </summary>
    public string[,] BackgroundGrid { get; protected set; }
    

    public MapLayoutData()
    {
      // A layout with no BackgroundLeft still uses Level_Background. The right side stays null and
      // is skipped when textures are gathered.
      BackgroundLeft = "Level_Background";
      BackgroundRight = null;
      BgCloudsData = new BackgroundCloudsData();      
    }

    /// <summary>
    /// Uses the shared visited set as the other data types do. It then adds textures for each named
    /// background by looking up the entry "Backgrounds\" plus that name, and skips names that are
    /// null or empty.
    /// </summary>
    public override void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
    {
      if (visited.Contains(this))
        return;
      visited.Add(this);
      PackageAttribute.GetTextureNames(this, textures, visited);

      if (!string.IsNullOrEmpty(BackgroundLeft))
        GameDataManager.getTextureNames("Backgrounds\\" + this.BackgroundLeft, textures, visited);

      if (!string.IsNullOrEmpty(BackgroundRight))
        GameDataManager.getTextureNames("Backgrounds\\" + this.BackgroundRight, textures, visited);

    }

    public static List<MapLayoutData> readXml(string fileName)
    {
      List<MapLayoutData> ret = new List<MapLayoutData>();
      XmlTextReader reader = new XmlTextReader(CustomContentManager.ConvertWinPath(fileName));
      // Clearing XmlResolver stops the reader from fetching external resources such as DTDs.
      reader.XmlResolver = null;

     
      MapLayoutData data = null;
      MapNodeData node = null;        
     
      while (reader.Read())
      {            
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
          {
            if (reader.Name.Equals("MapLayout"))
            {
              data = new MapLayoutData();
              while (reader.MoveToNextAttribute())
              {                                              
                if (reader.Name.Equals("Name"))                                   
                  data.m_name = reader.ReadContentAsCleanString();                  
                else
                  GameDataManager.setPropertyByName(data, reader);
              }                                            
            }
            else if (reader.Name.Equals("MapNode"))
            {
              node = new MapNodeData();
              // This must be read before moving to the attributes, because on an attribute node
              // IsEmptyElement is false. A self-closing MapNode has no end tag, so it is added
              // here; a node that has Connection children is added at its end tag instead.
              bool isEmptyNode = reader.IsEmptyElement;
              while (reader.MoveToNextAttribute())
              {                
                if (reader.Name.Equals("Name"))                                    
                  node.m_name = reader.ReadContentAsCleanString();                  
                else if (reader.Name.Equals("X"))                
                  node.m_location.X = reader.ReadContentAsInt();                                  
                else if (reader.Name.Equals("Y"))                
                  node.m_location.Y = reader.ReadContentAsInt();                         
                else if (reader.Name.Equals("Graphic"))                
                  node.m_graphicName = reader.ReadContentAsCleanString();                  
                else if (reader.Name.Equals("StartsUnlocked"))                
                  node.m_startsUnlocked = reader.ReadContentAsBoolean();                  
                else
                  GameDataManager.setPropertyByName(node, reader);
              }                
              if (isEmptyNode)
                data.m_mapNodes.Add(node);
            }
            else if (reader.Name.Equals("Connection"))
            {
              // Connections attach to the node that was started most recently, so they are
              // expected to appear inside a MapNode element.
              while (reader.MoveToNextAttribute())
              {                
                if (reader.Name.Equals("Name"))                                    
                  node.m_connectionNames.Add(reader.ReadContentAsCleanString());                
              }                
            }
            else if (reader.Name.Equals("BackgroundClouds"))
            {
              // This call returns on the BackgroundClouds end tag, so this loop next reads
              // whatever follows that element.
              BackgroundCloudsData.read(data.BgCloudsData, reader);
            }
            else if (reader.Name.Equals("Background"))
            {
              readBackground(data, reader);
            }

            break;
          }

          case XmlNodeType.EndElement:
          {
            if (reader.Name.Equals("MapLayout"))
            {
              ret.Add(data);
            }
            else if (reader.Name.Equals("MapNode"))
            {
              data.m_mapNodes.Add(node);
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

    /// <summary>
    /// Collects each Row element's Columns attribute as a raw string until the Background end tag.
    /// It then builds the grid from those strings and returns with the reader on that tag.
    /// </summary>
    private static void readBackground(MapLayoutData data, XmlReader reader)
    {
      List<string> rows = new List<string>();
       
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
          {
            if (reader.Name == "Row")
            {
              while (reader.MoveToNextAttribute())
              {
                if (reader.Name == "Columns")
                {
                  rows.Add(reader.ReadContentAsString());
                }
              }
            }
            break;
          }
          case XmlNodeType.EndElement:
          {
            if (reader.Name == "Background")
            {
              // The column count comes from the first row, and every row must match it. For
              // example, rows "a b c" and "d e f" give a 2 by 3 grid with BackgroundGrid[1, 0] =
              // "d", while a row "d e" would throw. Splitting on single spaces means a double
              // space produces an empty cell that counts as a column. If there are no rows, the
              // grid is 0 by 0.
              int columns = 0;
              int rowCount = rows.Count;
              if (rowCount > 0)
              {
                columns = rows[0].Split(' ').Length;
              }
              data.BackgroundGrid = new string[rowCount, columns];
              for (int r = 0; r < rows.Count; r++)
              {
                string row = rows[r];
                string[] parsedRow = row.Split(' ');
                if (parsedRow.Length != columns)
                {
                  throw new ArgumentException(string.Format("{0} doesn't have the same number of columns as {1}", row, rows[0]));
                }
                for (int c = 0; c < parsedRow.Length; c++)
                {
                  data.BackgroundGrid[r, c] = parsedRow[c];
                }
              }

              return;
            }
            break;
          }
        }
      }
    }

  }
}
