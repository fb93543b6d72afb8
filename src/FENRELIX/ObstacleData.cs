/*
 * Defines obstacle types and loads them from XML in document order. Each Obstacle element starts a
 * new ObstacleData tagged with the file name, and its attributes set properties. An InheritFrom
 * attribute swaps the instance for a copy of an earlier or registered obstacle. The Life, Thing
 * and Interact elements that follow fill in the most recent obstacle. Copying shares the source's
 * ThingData but copies LifeData into the new object, so the reader makes a fresh ThingData before
 * changing it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
  public class ObstacleData : GameData
  {
    #region Things

    public LifeData m_lifeData { get; set; }
    public ThingData m_thingData { get; set; }

    #endregion // Things

    #region Game Rules

    public bool StopsUnits { get; set; }
    public bool StopsProjectiles { get; set; }
    public float Reflection { get; protected set; }
    public float Tallness { get; protected set; }
    public bool PlayerControlled { get; protected set; }
    public bool TrackPlayer { get; protected set; }
    public float PresetMoveAngle { get; protected set; }
    public float PresetMoveDistance { get; protected set; }
    public float PresetMoveDuration { get; protected set; }
    public String PresetMoveSound { get; protected set; }

    #endregion // Game Rules

    public String Organization { get; protected set; }
    public bool DisplayInEditor { get; protected set; }
    public bool IsWater { get; protected set; }

    #region Collisions

    public int CollisionDamage { get; protected set; }
    public int CollisionKnockback { get; protected set; }
    [Package]
    public String CollisionFx { get; protected set; }
    [Package]
    public String CollisionGraphic { get; protected set; }
    public String CollisionSound { get; protected set; }
    public float MinCollisionInterval { get; protected set; }
    public float MaxCollisionZ { get; private set; }
    public bool Walkable { get; protected set; }
    public bool DieOnCollision { get; private set; }


    #endregion //Collisions

    public float GridAreaInflation { get; private set; }

    public ObstacleData( String organization )
    {
      Organization = organization;
      DisplayInEditor = true;

      // Each obstacle owns its ThingData and LifeData from the start. Copy relies on this when it
      // copies LifeData into this instance.
      m_thingData = new ThingData();
      m_lifeData = new LifeData();

      // Sets defaults.
      StopsUnits = true;
      StopsProjectiles = true;
      Tallness = 85;
      Walkable = true;
      MaxCollisionZ = 150;
      GridAreaInflation = 1;
    }

    /// <summary>
    /// Runs the main constructor first, so defaults and a fresh LifeData exist before Copy
    /// overwrites them from original.
    /// </summary>
    public ObstacleData( ObstacleData original ) : this( original.Organization )
    {
      Copy( original );
    }

    public void Copy( ObstacleData original )
    {
      GameDataShallowCopy( original );
      ObstacleDataShallowCopy( original );
      // LifeData is copied into this instance's own object, while ObstacleDataShallowCopy took
      // ThingData by reference.
      m_lifeData.Copy( original.m_lifeData );
    }

    public override String getGraphicName()
    {
      return m_thingData.Graphic;
    }

    public override ThingData getThingData()
    {
      return m_thingData;
    }

    #region File I/O

    public static List<ObstacleData> readObstacleXml( String fileName )
    {
      // The organization is the file name without folder or extension, e.g. "data/Rocks.xml" gives
      // "Rocks".
      String filename = Path.GetFileNameWithoutExtension( fileName );

      List<ObstacleData> dataList = new List<ObstacleData>();
      XmlTextReader reader = new XmlTextReader( CustomContentManager.ConvertWinPath( fileName ) );
      reader.XmlResolver = null;
      ObstacleData data = null;
      while ( reader.Read() )
      {
        switch ( reader.NodeType )
        {
          case XmlNodeType.Element:
            if ( reader.Name.Equals( "Obstacle" ) )
            {
              data = new ObstacleData( filename );
              while ( reader.MoveToNextAttribute() )
              {
                if ( reader.Name.Equals( "Name" ) )
                {
                  data.m_name = (reader.ReadContentAsCleanString());
                }
                else if ( reader.Name.Equals( "InheritFrom" ) )
                {
                  // Saves the Name, DisplayInEditor and Organization already set on this element,
                  // since the copy below takes the base's values and would overwrite them.
                  String copiedName = data.m_name;
                  bool copiedDisplayInEditor = data.DisplayInEditor;
                  String copiedOrganization = data.Organization;
                  data = new ObstacleData( getData( reader.ReadContentAsCleanString(), dataList ) );
                  data.m_name = copiedName;
                  data.DisplayInEditor = copiedDisplayInEditor;
                  data.Organization = copiedOrganization;
                  // The base already went through postRead, so its angle is in radians. Converting
                  // back to degrees keeps the postRead call below from converting it twice; e.g.
                  // 90 became about 1.571 and returns to 90.
                  data.PresetMoveAngle = MathHelper.ToDegrees( data.PresetMoveAngle );
                  // The copy shares the base's ThingData, so a fresh one is made to keep later
                  // edits off the base.
                  data.m_thingData = new ThingData( data.m_thingData );
                  if (data.m_thingData.Interaction != null)
                  {
                    // Empties the conversation list reached through the new ThingData, so the
                    // obstacle does not carry the base's conversations.
                    data.m_thingData.Interaction.Conversations.Clear();
                  }
                }
                else
                {
                  GameDataManager.setPropertyByName( data, reader );
                }
              }
              // Runs after all attributes, so PresetMoveAngle, whether set here or inherited, is
              // turned from degrees into radians once.
              data.postRead();
              dataList.Add( data );
            }

            // Life
            else if ( reader.Name.Equals( "Life" ) )
            {
              // Child elements apply to whichever obstacle was read last.
              LifeData.read( data.m_lifeData, reader );
            }

            // Thing
            else if ( reader.Name.Equals( "Thing" ) )
            {
              // Copied before reading, so an inheriting obstacle does not change the ThingData it
              // shares with its base.
              data.m_thingData = new ThingData( data.m_thingData );
              ThingData.read( data.m_thingData, reader );
            }

            else if ( reader.Name.Equals( "Interact" ) )
            {
              data.m_thingData = new ThingData( data.m_thingData );
              ThingData.readInteract( data.m_thingData, reader );
            }

            break;
          case XmlNodeType.Text:
            break;
          case XmlNodeType.EndElement:
            break;
        }
      }
      reader.Close();
      return dataList;
    }

    public void postRead()
    {
      PresetMoveAngle = MathHelper.ToRadians( PresetMoveAngle );
    }

    /// <summary>
    /// Looks in the registered obstacle data first, then in obstacles read earlier from this file.
    /// A base must therefore be registered or appear above the obstacle that inherits from it.
    /// Names match exactly, and the result is null if neither source has the name.
    /// </summary>
    private static ObstacleData getData( String name, List<ObstacleData> dataList )
    {
      ObstacleData returnData = GameDataManager.getObstacleData( name );
      if ( returnData != null )
      {
        return returnData;
      }

      foreach ( ObstacleData data in dataList )
      {
        if ( data.m_name == name )
        {
          return data;
        }
      }

      return null;
    }

    #endregion // File I/O

    protected void ObstacleDataShallowCopy( ObstacleData original )
    {
      // Reference copy: both obstacles hold the same ThingData until one of them replaces it.
      m_thingData = original.m_thingData;
      StopsUnits = original.StopsUnits;
      StopsProjectiles = original.StopsProjectiles;
      Reflection = original.Reflection;
      Tallness = original.Tallness;
      PlayerControlled = original.PlayerControlled;
      TrackPlayer = original.TrackPlayer;
      PresetMoveAngle = original.PresetMoveAngle;
      PresetMoveDistance = original.PresetMoveDistance;
      PresetMoveDuration = original.PresetMoveDuration;
      PresetMoveSound = original.PresetMoveSound;
      Organization = original.Organization;
      DisplayInEditor = original.DisplayInEditor;
      IsWater = original.IsWater;
      CollisionDamage = original.CollisionDamage;
      CollisionKnockback = original.CollisionKnockback;
      CollisionFx = original.CollisionFx;
      CollisionGraphic = original.CollisionGraphic;
      CollisionSound = original.CollisionSound;
      MinCollisionInterval = original.MinCollisionInterval;
      MaxCollisionZ = original.MaxCollisionZ;
      Walkable = original.Walkable;
      DieOnCollision = original.DieOnCollision;
      GridAreaInflation = original.GridAreaInflation;
    }
  }
}
