/*
 * Loads leaderboard definitions from an XML file. readLeaderboardXml scans for each Leaderboard
 * element and hands it to read. read copies the element's attributes onto properties by name, then
 * collects its Column elements, each filled the same way by ColumnData.read. read returns with the
 * reader on the Leaderboard end tag, so the outer scan picks up the next leaderboard.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace FENRELIX
{
  public sealed class LeaderboardData
  {
    public String Name { get; private set; }
    public String DisplayTextId { get; private set; }

    public List<ColumnData> Columns { get; private set; }
    public sealed class ColumnData
    {
      public int Id { get; private set; }
      public DataType Type { get; private set; }
      public int Width { get; private set; }
      public String DisplayTextId { get; private set; }

      public static void read( ColumnData data, XmlReader reader )
      {
        while ( reader.MoveToNextAttribute() )
        {
          // Every attribute, Type included, goes to the property of the same name.
          GameDataManager.setPropertyByName( data, reader );
        }
      }

      public enum DataType
      {
        RANK,
        GAMERTAG,
        SCORE,
        IDOL_ICONS,
      }
    }

    public LeaderboardData()
    {
      Columns = new List<ColumnData>();
    }

    #region File I/O
    public static List<LeaderboardData> readLeaderboardXml( String fileName )
    {
      List<LeaderboardData> dataList = new List<LeaderboardData>();
      using ( XmlReader reader = XmlReader.Create( FENRELIX.Code.Helpers.CustomContentManager.ConvertWinPath( fileName ) ) )
      {
        while ( reader.Read() )
        {
          if ( reader.NodeType == XmlNodeType.Element && reader.Name == "Leaderboard" )
          {
            LeaderboardData data = new LeaderboardData();
            read( data, reader );
            dataList.Add( data );
          }
        }
      }      

      return dataList;
    }

    private static void read( LeaderboardData data, XmlReader reader )
    {
      if ( reader.Name != "Leaderboard" )
      {
        return;
      }

      while ( reader.MoveToNextAttribute() )
      {
        GameDataManager.setPropertyByName( data, reader );
      }

      // move read back to start element.
      reader.MoveToElement();

      // Check if this element ended right there.
      if ( reader.IsEmptyElement )
      {
        // A self-closing Leaderboard has no end tag. Reading on would pull the following
        // leaderboards' columns into this one.
        return;
      }

      // Each Column element met before the Leaderboard end tag is added in document order; other
      // elements are skipped.
      while ( reader.Read() )
      {
        switch ( reader.NodeType )
        {
          case XmlNodeType.Element:
            if ( reader.Name == "Column" )
            {
              ColumnData column = new ColumnData();
              ColumnData.read( column, reader );
              data.Columns.Add( column );
            }
            break;
          case XmlNodeType.EndElement:
            // Only the Leaderboard end tag stops the loop; other end tags, such as those of
            // Column, fall through.
            if ( reader.Name == "Leaderboard" )
            {
              return;
            }
            break;
        }
      }
    }
    #endregion // File I/O
  }
}
