/*
 * Holds one configurable effect definition, filled from XML attributes by read. read handles a few
 * attributes itself and hands every other one to GameDataManager.setPropertyByName. Copy and the
 * copy constructor duplicate a definition by running GameData's shallow copy and then this class's
 * own, so a copy shares any reference-typed members with its source. getTextureNames gathers
 * texture names through PackageAttribute. For WEAPON_FIRE effects it also gathers them from the
 * weapon data with the same name, using a shared visited set so each object is walked once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Xml;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.DataStructures;

namespace FENRELIX
{
    public class EffectData : GameData, ICopyable<EffectData>
    {
        [Package]
        public string m_graphicName;
        /// <summary>
        /// Starts as opaque white. A Tint attribute replaces it, and Opacity passes the current
        /// value and a float to Functions.getColor, so the result depends on attribute order.
        /// </summary>
        public Color m_tint = Color.White;
        [Package]
        public string ClearGraphic { get; protected set; }
        public bool IdleOnClear { get; protected set; }

        [Package]
        public string ClearFx { get; protected set; }
        [Package]
        public string OverheadFx { get; protected set; }

        public float ProcChance { get; protected set; }
        public bool Stacks { get; set; }
        /// <summary>
        /// Defaults to int.MaxValue, so there is no smaller limit unless a MaxStacks attribute is
        /// read.
        /// </summary>
        public int m_maxStacks = int.MaxValue;
        public bool Stomps { get; set; }
        public float Modifier { get; set; }
        public float m_range;
        public float m_cooldown;
        public int Amount { get; protected set; }
        public float Duration { get; set; }
        public float LerpTime { get; set; }
        public bool Active { get; set; }
        public enum ChangeType
        {
            ADD,
            MULTIPLY
        }
        /// <summary>
        /// Defaults to MULTIPLY, and getChangeType also falls back to MULTIPLY for any text other
        /// than exactly ADD.
        /// </summary>
        public ChangeType m_changeType = ChangeType.MULTIPLY;
        public LifeData.MaterialType Material { get; protected set; }
        public enum EffectType
        {
            SPEED,
            ROTATION,
            GRIP,
            ARMOR,
            ARMOR_COVERAGE,
            DAMAGE_OUTPUT,
            DAMAGE_TAKEN,
            DAMAGE_OVER_TIME,
            HEAL_OVER_TIME,
            CRITICAL_FIRE_CHANCE,
            DISARM,
            DISABLE_ON_HIT,
            DISABLE_INPUT,
            WEAPON_FIRE,
            WEAPON_SWAP,
            PROJECTILE_DEFENSE,
            DEFLECT,
            DODGE,
            STEALTH,
            SIZE,
            MATERIAL,
            INVULNERABLE,
            STUN,
            TEXT_STUN,
            UNKNOWN
        }
        /// <summary>
        /// Set by read through getEffectType; getTextureNames treats only WEAPON_FIRE specially.
        /// </summary>
        public EffectType m_type { get; set; }
        public bool ClearOnCollision { get; protected set; }
        public bool ClearOnAttack { get; protected set; }
        public bool ClearOnDamageInflicted { get; protected set; }
        public string CancelAnimationOnClear { get; protected set; }
        public bool IgnorePause { get; protected set; }
        public bool PlayStunGraphic { get; protected set; }
        public float FlashDuration { get; protected set; }
        public float FlashSpeed { get; protected set; }
        public bool CanAffectInvulnerable { get; protected set; }
        [Package]
        public string ThoughtBubbleIcon { get; protected set; }
        public string ThoughtBubbleText { get; protected set; }
        public float ThoughtBubbleScale { get; protected set; }
        public string Sound { get; protected set; }

        /// <summary>
        /// Sets the non-zero defaults that XML may leave unset: active, a ProcChance of 1, type
        /// UNKNOWN and a bubble scale of 1.
        /// </summary>
        public EffectData()
        {
            Active = true;
            ProcChance = 1;
            m_type = EffectType.UNKNOWN;
            ThoughtBubbleScale = 1;
        }

        /// <summary>
        /// Skips the default constructor's settings, but Copy overwrites each of them from the
        /// source anyway.
        /// </summary>
        public EffectData(EffectData original)
        {
            Copy(original);
        }

        /// <summary>
        /// Base fields are copied first, then effect fields; both steps assign values directly
        /// rather than cloning them.
        /// </summary>
        public void Copy(EffectData original)
        {
            GameDataShallowCopy(original);
            EffectDataShallowCopy(original);
        }

        public override void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            // Checking and adding this object before recursing stops any path that leads back to
            // it from looping.
            if (visited.Contains(this))
            {
                return;
            }
            visited.Add(this);

            PackageAttribute.GetTextureNames(this, textures, visited);

            switch (m_type)
            {
                case EffectType.WEAPON_FIRE:
                    {
                        // The weapon is looked up by the effect's own name, so a WEAPON_FIRE
                        // effect finds weapon textures only when a weapon shares its name; a null
                        // result adds none.
                        WeaponData weaponData = GameDataManager.getWeaponData(m_name);

                        if (weaponData != null)
                        {
                            weaponData.getTextureNames(textures, visited);
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Reads only the attributes of the current element, advancing until none are left. Names
        /// are matched case-sensitively, and anything unmatched goes to setPropertyByName.
        /// </summary>
        public static void read(EffectData effectData, XmlTextReader reader)
        {
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name.Equals("Name"))
                {
                    effectData.m_name = reader.Value;
                }
                else if (reader.Name.Equals("Type"))
                {
                    effectData.m_type = getEffectType(reader.ReadContentAsCleanString());
                }
                else if (reader.Name.Equals("Range"))
                {
                    effectData.m_range = reader.ReadContentAsFloat();
                }
                else if (reader.Name.Equals("Cooldown"))
                {
                    effectData.m_cooldown = reader.ReadContentAsFloat();
                }
                else if (reader.Name.Equals("Graphic"))
                {
                    effectData.m_graphicName = reader.Value;
                }
                else if (reader.Name.Equals("ChangeType"))
                {
                    effectData.m_changeType = getChangeType(reader.ReadContentAsCleanString());
                }
                else if (reader.Name.Equals("Tint"))
                {
                    // This assignment replaces the whole value, so an Opacity read before Tint is
                    // lost, while an Opacity read after Tint works on the new color.
                    effectData.m_tint = GameDataManager.getColor(reader.ReadContentAsCleanString());
                }
                else if (reader.Name.Equals("Opacity"))
                {
                    effectData.m_tint = Functions.getColor(effectData.m_tint, reader.ReadContentAsFloat());
                }
                else if (reader.Name.Equals("MaxStacks"))
                {
                    effectData.m_maxStacks = reader.ReadContentAsInt();
                }
                else
                {
                    GameDataManager.setPropertyByName(effectData, reader);
                }
            }
        }

        public static EffectData.ChangeType getChangeType(string type)
        {
            // Exact, case-sensitive match: ADD gives ADD, while add or any other text gives
            // MULTIPLY.
            if (type == "ADD")
            {
                return ChangeType.ADD;
            }
            return ChangeType.MULTIPLY;
        }

        public static EffectData.EffectType getEffectType(string name)
        {
            // Case is ignored, so damage_taken gives DAMAGE_TAKEN. Enum.Parse throws
            // ArgumentException for a name not in EffectType, and it also accepts numeric text
            // such as 3, which gives ARMOR.
            return (EffectData.EffectType)Enum.Parse(typeof(EffectData.EffectType), name, true);
        }


            /// <summary>
            /// Assigns every effect member directly from original, including Active and ProcChance.
            /// A member added to this class needs a line here, or copies will keep its default.
            /// </summary>
            protected void EffectDataShallowCopy(EffectData original)
        {
            m_type = original.m_type;
            m_graphicName = original.m_graphicName;
            m_tint = original.m_tint;
            ClearGraphic = original.ClearGraphic;
            IdleOnClear = original.IdleOnClear;
            ClearFx = original.ClearFx;
            OverheadFx = original.OverheadFx;
            ProcChance = original.ProcChance;
            Stacks = original.Stacks;
            m_maxStacks = original.m_maxStacks;
            Stomps = original.Stomps;
            Modifier = original.Modifier;
            m_range = original.m_range;
            m_cooldown = original.m_cooldown;
            Amount = original.Amount;
            Duration = original.Duration;
            LerpTime = original.LerpTime;
            Active = original.Active;
            m_changeType = original.m_changeType;
            Material = original.Material;
            ClearOnCollision = original.ClearOnCollision;
            ClearOnAttack = original.ClearOnAttack;
            ClearOnDamageInflicted = original.ClearOnDamageInflicted;
            CancelAnimationOnClear = original.CancelAnimationOnClear;
            IgnorePause = original.IgnorePause;
            PlayStunGraphic = original.PlayStunGraphic;
            FlashDuration = original.FlashDuration;
            FlashSpeed = original.FlashSpeed;
            CanAffectInvulnerable = original.CanAffectInvulnerable;
            ThoughtBubbleIcon = original.ThoughtBubbleIcon;
            ThoughtBubbleText = original.ThoughtBubbleText;
            ThoughtBubbleScale = original.ThoughtBubbleScale;
            Sound = original.Sound;
        }
    }
}
