/*
 * Holds a map background's cloud settings and the cloud kinds to draw, loaded from XML.
 * BackgroundCloudsData.read sets its own properties from the element's attributes. It then walks
 * the child nodes, building a CloudData from each Cloud element's attributes, until the closing
 * BackgroundClouds tag. Texture gathering passes through to each CloudData, which marks itself in
 * the shared visited set before collecting its [Package] properties.
 */
using System;
using System.Collections.Generic;
using FENRELIX.Code.Helpers;
using System.Xml;

namespace FENRELIX.Code.DataStructures
{
  public class BackgroundCloudsData : IPackageInfo
  {
    public int MaxClouds { get; protected set; }

    public float MinInterval { get; protected set; }
    public float MaxInterval { get; protected set; }

    public float MinSpeed { get; protected set; }
    public float MaxSpeed { get; protected set; }

    public List<CloudData> Clouds { get; protected set; }

    public BackgroundCloudsData()
    {
      Clouds = new List<CloudData>();
    }

    public void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
    {      
      foreach (CloudData cloud in Clouds)
        cloud.getTextureNames(textures, visited);
    }


    /// <summary>
    /// Expects the reader on the BackgroundClouds start element. It returns with the reader on that
    /// element's end tag, so a caller's read loop continues with whatever follows the element.
    /// </summary>
    public static void read(BackgroundCloudsData data, XmlReader reader)
    {
      while (reader.MoveToNextAttribute())
      {        
        GameDataManager.setPropertyByName(data, reader);
      } 
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
          {
            if (reader.Name == "Cloud")
            {
              CloudData cloud = new CloudData();
              // Only the Cloud element's attributes are consumed here, so the reader stays on its
              // last attribute and the next Read moves past the element.
              CloudData.read(cloud, reader);
              data.Clouds.Add(cloud);
            }
            
            break;
          }
          case XmlNodeType.EndElement:
          {
            if (reader.Name == "BackgroundClouds")
              return;
            break;
          }
        }
      }

     
    }


    
  }


  public class CloudData : IPackageInfo
  {
    [Package]
    public string Graphic { get; protected set; }

    public float MinScale { get; protected set; }
    public float MaxScale { get; protected set; }

    public void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
    {
      // The shared visited set keeps a cloud reached through more than one path from being
      // processed twice.
      if (visited.Contains(this))
        return;
      visited.Add(this);
      PackageAttribute.GetTextureNames(this, textures, visited);
    }

    public static void read(CloudData data, XmlReader reader)
    {
      while (reader.MoveToNextAttribute())
      {        
        GameDataManager.setPropertyByName(data, reader);
      }      
    }

    public CloudData()
    {
    }
  }
}
