/*
 * Holds movement and retreat settings for an AI unit. The parameterless constructor sets the
 * defaults, and read then takes values from a MoveAI XML element. read sets scalar settings from
 * attributes and collects the names of projectiles and units to retreat from, using both
 * attributes and child elements. The copy constructor copies instance fields through reflection
 * and then gives the copy its own retreat lists.
 */
using System;
using System.Collections.Generic;
using FENRELIX.Code.Helpers;
using System.Xml;
using System.Reflection;

namespace FENRELIX.Code.DataStructures
{
  /// <summary>
  /// Range that the AI can test against to determine how close to its destination it must be before it
  /// gives things a rest.  Config that's applied while walking towards the player.
  /// </summary>
  public class MoveAIData : GameData
  {
    public float NodeDistance { get; protected set; }
    public float LookAheadDistance { get; protected set; }
    public float LookBehindDistance { get; protected set; }
    public float FailedPathfindTimeout { get; protected set; }
    public float AvoidLocationDistance { get; protected set; }
    public float SuccessDistance { get; protected set; }
    public MoveAlgorithm Algorithm { get; protected set; }
    public float RandomTurnIntervalMin { get; protected set; }
    public float RandomTurnIntervalMax { get; protected set; }
    public float TetherDistance { get; protected set; }
    public bool StopToAttack { get; protected set; }
    public bool StopToRotate { get; protected set; }
    public float SpeedFraction { get; protected set; }
    public float TightTurnModifier { get; protected set; }
    public float NeighborhoodDistance { get; protected set; }
    public float CrowdingDistance { get; protected set; }


    #region Retreat settings
    public List<string> m_retreatFromProjectiles = new List<string>();
    public List<string> m_retreatFromUnits = new List<string>();
    public float RetreatFromDistance { get; protected set; }
    public float RetreatToDistance { get; protected set; }
    public float RetreatDuration { get; protected set; }
    public float RetreatRecheckDuration { get; protected set; }
    public bool RetreatToTile { get; protected set; }
    public float CorneredDistance { get; protected set; }
    public bool StayOnTerrain { get; protected set; }
    #endregion


    public MoveAIData()
    {
      // Unless the data says otherwise, units pathfind and stop to attack. Settings that are not
      // assigned here, such as SuccessDistance, TetherDistance and StayOnTerrain, start at zero or
      // false.
      Algorithm = MoveAlgorithm.PATHFIND;
      StopToAttack = true;

      NodeDistance = 32;
      LookAheadDistance = 256;
      LookBehindDistance = 128;
      FailedPathfindTimeout = 1;
      AvoidLocationDistance = 32;
      SpeedFraction = 1;
      TightTurnModifier = 100;


      RetreatFromDistance = 350;
      RetreatToDistance = 300;
      RetreatDuration = 3;
      RetreatRecheckDuration = 0.1f;

      CorneredDistance = 0;
      RetreatToTile = true;
    }

    public MoveAIData(MoveAIData original)
    {
      // Clone the singleton fields 
      FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
      // Copies each instance field that GetFields returns for this object's runtime type. Any list
      // fields among them are copied by reference, so the fresh lists built below keep the clone's
      // retreat names separate from the original's.
      foreach (FieldInfo field in fields)
      {
        field.SetValue(this, field.GetValue(original));
      }

      // Clone the list fields
      m_retreatFromProjectiles = new List<string>();
      foreach (string s in original.m_retreatFromProjectiles)
        m_retreatFromProjectiles.Add(s);
      m_retreatFromUnits = new List<string>();
      foreach (string s in original.m_retreatFromUnits)
        m_retreatFromUnits.Add(s);
    }


    /// <summary>
    /// Expects the reader on the MoveAI start element. If the reader is anywhere else, the
    /// attribute step is skipped and only the child elements are scanned.
    /// </summary>
    public static void read(MoveAIData moveAIData, XmlTextReader reader)
    {
      if (reader.Name.Equals("MoveAI"))
      {        
        // This must be captured before moving to the attributes, because on an attribute node
        // IsEmptyElement is false.
        bool isEmpty = reader.IsEmptyElement;
        while (reader.MoveToNextAttribute())
        {          
          // The attribute form adds a single name, and child elements below can add more. The
          // attribute is spelled RetreatFromUnits while the child element is RetreatFromUnit.
          if (reader.Name.Equals("RetreatFromProjectile"))          
            moveAIData.m_retreatFromProjectiles.Add(reader.ReadContentAsCleanString());          
          else if (reader.Name.Equals("RetreatFromUnits"))          
            moveAIData.m_retreatFromUnits.Add(reader.ReadContentAsCleanString());          
          else
            GameDataManager.setPropertyByName(moveAIData, reader);
        }        
        // A self-closing MoveAI element has no children and no end tag, so reading further would
        // go past it into whatever follows.
        if (isEmpty)
          return;
      }

      // The loop stops at the next node named MoveAI, which is normally its end tag. End tags of
      // RetreatFromProjectile and RetreatFromUnit also match the checks below, but they have no
      // attributes, so no name is added twice.
      while (reader.Read())
      {        
        if (reader.Name.Equals("MoveAI"))
          break;

        if (reader.Name.Equals("RetreatFromProjectile"))
        {
          while (reader.MoveToNextAttribute())
          {
            if (reader.Name.Equals("Name"))            
              moveAIData.m_retreatFromProjectiles.Add(reader.ReadContentAsCleanString());            
          }
        }
        else if (reader.Name.Equals("RetreatFromUnit"))
        {
          while (reader.MoveToNextAttribute())
          {
            if (reader.Name.Equals("Name"))            
              moveAIData.m_retreatFromUnits.Add(reader.ReadContentAsCleanString());            
          }
        }
      }
    }
  }
}
