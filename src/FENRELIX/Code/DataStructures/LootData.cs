/*
 * Describes one kind of loot: what it is, its values and prerequisites, how often and how many
 * times it can drop, how it is picked up, and the [Package] graphics and effects whose texture
 * names get gathered. Apart from TypeOfLoot, every property has a protected setter. The loot table
 * loader sets Name and Type itself and hands each other attribute to
 * GameDataManager.setPropertyByName.
 */
using System;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.DataStructures
{
  public class LootData : GameData
  {
    public enum LootType
    {
        CASH,
        MATERIALS,
        HEALTH,
        EXTRA_LIFE,
        SCHEMATIC,
        WEAPON,
        AMMO,
        WARP_ABILITY,
        UPGRADE,
        GOAL_PIECE,
        TURRET,
        DAMAGE_BOOST,
        INVULNERABILITY,
        BLANK,
        UNKNOWN
    }

    public LootType TypeOfLoot { get; set; }

    public float Value { get; protected set; }
    public float ValueTwo { get; protected set; }

    public string UnitPrereq { get; protected set; }
    public string WeaponPrereq { get; protected set; }

    public int NumLevelsCompletePrereq { get; protected set; }

    public int Frequency { get; protected set; }
    public int DynamicFrequencyMin { get; protected set; }
    public int DynamicFrequencyMax { get; protected set; }
    public int Cap { get; protected set; }

    [Package]
    public string Graphic { get; protected set; }
    [Package]
    public string Decal { get; protected set; }
    [Package]
    public string UseFx { get; protected set; }
    [Package]
    public string UserFx { get; protected set; }
    public string UseSound { get; protected set; }
    public float UseRumbleIntensity { get; protected set; }
    public float UseRumbleDuration { get; protected set; }

    public bool AutoPickup { get; protected set; }
    public float Magnetism { get; protected set; }
    public float Velocity { get; protected set; }
    public float UpwardVelocity { get; protected set; }
    public string TouchdownSound { get; protected set; }

    public bool PickupSequence { get; protected set; }


    /// <summary>
    /// These defaults hold for an entry that leaves the values out: the type is UNKNOWN until a
    /// Type attribute is read, the drop frequency is 1, and Cap is int.MaxValue, so there is in
    /// effect no limit.
    /// </summary>
    public LootData()
    {
      TypeOfLoot = LootType.UNKNOWN;
      Frequency = 1;
      Magnetism = 0;
      Cap = int.MaxValue;
    }

    public override string getGraphicName()
    {
      return Graphic;
    }

    /// <summary>
    /// The match ignores case, so "cash" gives CASH. A numeric string such as "3" also parses and
    /// gives EXTRA_LIFE. A name that isn't in the enum throws.
    /// </summary>
    public static LootType getType(string name)
    {
      return (LootType)Enum.Parse(typeof(LootType), name, true);
    }
  }
}
