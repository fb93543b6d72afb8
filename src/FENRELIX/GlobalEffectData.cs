/*
 * Describes one global screen effect, either BLOOM or EQ, loaded from XML attributes. read fills
 * an instance one attribute at a time, and getEffectType turns the Type text into the enum.
 */
using System;
using System.Xml;

namespace FENRELIX
{
  public class GlobalEffectData : GameData, IGlobalEffectData
  {
    public enum GlobalEffectType
    {
      BLOOM,
      EQ
    }

    public GlobalEffectType EffectType { get; protected set; }
    public float Fraction { get; protected set; }
    public float FadeIn { get; protected set; }
    public float FadeOut { get; protected set; }
    public float Duration { get; protected set; }
    public String Setting { get; protected set; }
    public String Sound { get; protected set; }

    public GlobalEffectData()
    {
      // Defaults to 1, so an effect with no Fraction attribute keeps this value.
      Fraction = 1f;
    }

    public static void read(GlobalEffectData effectData, XmlTextReader reader)
    {
      while (reader.MoveToNextAttribute())
      {
        if (reader.Name.Equals("Name"))
        {
          effectData.m_name = reader.Value;
        }
        else if (reader.Name.Equals("Type"))
        {
          effectData.EffectType = getEffectType(reader.ReadContentAsCleanString());
        }
        else
        {
          GameDataManager.setPropertyByName(effectData, reader);
        }
      }
    }


    public static GlobalEffectType getEffectType(String name)
    {
      // The parse ignores case, so "bloom" gives BLOOM. A name that matches no member makes
      // Enum.Parse throw.
      return (GlobalEffectType)Enum.Parse(typeof(GlobalEffectType), name, true);
    }
  }
}
