/*
 * Loads player setups from XML. Each Player element becomes a PlayerData holding its units, each
 * unit's starting upgrades and its experience levels. The reader keeps the current player and
 * current unit in locals, and PlayerUnit, StartingUpgrade and ExperienceLevel elements attach to
 * whichever was opened last. A player joins the result when its end tag is reached, and hasUnit
 * then checks a unit name against that player's list.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace FENRELIX
{
  public class PlayerData : GameData
  {
    public List<PlayerOwnedUnitData> m_playerUnits = new List<PlayerOwnedUnitData>();
    public List<ExperienceLevel> ExperienceLevels = new List<ExperienceLevel>();

    public PlayerData()
    {
    }

    public static List<PlayerData> readPlayerXml( String fileName )
    {
      List<PlayerData> dataList = new List<PlayerData>();

      XmlTextReader reader = new XmlTextReader( fileName );
      reader.XmlResolver = null;
      PlayerData data = new PlayerData();
      PlayerOwnedUnitData unitData = null;
      while ( reader.Read() )
      {
        switch ( reader.NodeType )
        {
          case XmlNodeType.Element:
            if ( reader.Name.Equals( "Player" ) )
            {
              data = new PlayerData();
              while ( reader.MoveToNextAttribute() )
              {
                if ( reader.Name.Equals( "Name" ) )
                {
                  data.m_name = (reader.Value);
                }
                else
                {
                  GameDataManager.setPropertyByName( data, reader );
                }
              }
            }
            else if ( reader.Name.Equals( "PlayerUnit" ) )
            {
              unitData = new PlayerOwnedUnitData();
              // Must be read before moving onto the attributes, where IsEmptyElement is false. A
              // self-closing PlayerUnit has no end tag, so it is added here rather than in the
              // EndElement case.
              bool isEmptyUnit = reader.IsEmptyElement;
              while ( reader.MoveToNextAttribute() )
              {
                if ( reader.Name.Equals( "Name" ) )
                {
                  unitData.m_name = (reader.ReadContentAsCleanString());
                }
                else if ( reader.Name.Equals( "Starting" ) )
                {
                  // Follows XmlConvert rules, so "true", "false", "1" and "0" are accepted.
                  unitData.m_starting = reader.ReadContentAsBoolean();
                }
              }
              if ( isEmptyUnit )
              {
                data.m_playerUnits.Add( unitData );
              }
            }
            else if ( reader.Name.Equals( "StartingUpgrade" ) )
            {
              StartingUpgradeData upgradeData = new StartingUpgradeData();
              while ( reader.MoveToNextAttribute() )
              {
                if ( reader.Name.Equals( "Name" ) )
                {
                  upgradeData.m_name = (reader.ReadContentAsCleanString());
                }
                else if ( reader.Name.Equals( "Rank" ) )
                {
                  upgradeData.m_rank = reader.ReadContentAsInt();
                }
              }
              // Goes to the unit opened most recently, which is the enclosing PlayerUnit when the
              // upgrade is nested inside it.
              unitData.m_startingUpgrades.Add( upgradeData );
            }
            else if ( reader.Name.Equals( "ExperienceLevel" ) )
            {
              ExperienceLevel expLevel = new ExperienceLevel();
              // Added before its attributes are read; the list holds the reference, so the values
              // set below still show up.
              data.ExperienceLevels.Add( expLevel );
              while ( reader.MoveToNextAttribute() )
              {
                if ( reader.Name.Equals( "Points" ) )
                {
                  expLevel.Points = reader.ReadContentAsInt();
                }
                else if ( reader.Name.Equals( "Upgrade" ) )
                {
                  expLevel.Upgrade = reader.ReadContentAsString();
                }
              }
            }
            break;
          case XmlNodeType.EndElement:
            if ( reader.Name.Equals( "Player" ) )
            {
              dataList.Add( data );
            }
            else if ( reader.Name.Equals( "PlayerUnit" ) )
            {
              // A non-empty unit is added only once its children, including its starting upgrades,
              // have been read.
              data.m_playerUnits.Add( unitData );
            }
            break;
          case XmlNodeType.Text:
            break;
        }
      }
      reader.Close();
      return dataList;
    }

    public bool hasUnit( String name )
    {
      // Linear scan with an exact, case-sensitive name comparison; returns true on the first
      // match.
      foreach ( PlayerOwnedUnitData unit in m_playerUnits )
      {
        if ( unit.m_name == name )
        {
          return true;
        }
      }
      return false;
    }

    public class ExperienceLevel
    {
      public int Points { get; set; }
      public String Upgrade { get; set; }
    }
  }

  public class PlayerOwnedUnitData
  {
    public String m_name;
    public bool m_starting;
    public List<StartingUpgradeData> m_startingUpgrades = new List<StartingUpgradeData>();

    public PlayerOwnedUnitData()
    {
    }
  }

  public class StartingUpgradeData
  {
    public String m_name;
    public int m_rank;

    public StartingUpgradeData()
    {
    }
  }
}
