/*
 * Reads upgrade definitions from XML and applies their changes to numeric, string and boolean
 * values. UpgradeData.read takes the Upgrade element's attributes and then one Rank per Rank
 * child. Rank.read turns its own attributes, and those of nested Change elements, into Change
 * records. Each record pairs an attribute type with a raw string and a ValueChangeType. The static
 * apply methods parse that string only when a change is applied. CurrentUpgrade tracks a name and
 * rank for an upgrade being levelled.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using FENRELIX.Code.Combat;
using Microsoft.Xna.Framework;
using System.Globalization;
namespace FENRELIX
{
    public class UpgradeData : GameData
    {
        public enum UpgradeCategory
        {
            NORMAL,
            SPECIAL,
            OVERCHARGE
        }

        public UpgradeCategory Category { get; protected set; }
        public string Graphic { get; protected set; }
        public List<Rank> m_ranks = new List<Rank>();

        public UpgradeData()
        {
            Category = UpgradeCategory.NORMAL;
        }

        /// <summary>
        /// Ranks count from zero, so three Rank elements give 2 and an upgrade with no ranks gives
        /// -1.
        /// </summary>
        public int getMaxRank()
        {
            return m_ranks.Count - 1;
        }

        /// <summary>
        /// When the reader sits on an Upgrade element, its attributes are read first. The loop then
        /// adds each Rank in order and returns only at an Upgrade end tag. Upgrade elements
        /// therefore need an end tag: a self-closing one sends the loop into the content that
        /// follows until a later Upgrade end tag or the end of input.
        /// </summary>
        public static void read(UpgradeData upgradeData, XmlTextReader reader)
        {
            if (reader.Name.Equals("Upgrade"))
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.Name.Equals("Name"))
                    {
                        upgradeData.m_name = reader.ReadContentAsCleanString();
                    }
                    else
                    {
                        GameDataManager.setPropertyByName(upgradeData, reader);
                    }
                }
            }

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Rank")
                        {
                            Rank rank = new Rank();
                            Rank.read(rank, reader);
                            upgradeData.m_ranks.Add(rank);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "Upgrade")
                        {
                            return;
                        }
                        break;

                }
            }
        }


        /// <summary>
        /// Defines a level of an upgrade
        /// contains meta data about the ramifications 
        /// of this rank on the parent upgrade
        /// </summary>
        public class Rank
        {
            /// <summary>
            /// Amount of resources required to unlock this rank
            /// may not be zero
            /// </summary>
            public int m_cost { get; protected set; }
            /// <summary>
            /// Filled from the Rank element's own attributes first, then from each Change child, in
            /// document order.
            /// </summary>
            public List<Change> m_changes = new List<Change>();
            /// <summary>
            /// Number of kills made by the player required
            /// to buy this level of an upgrade
            /// defaults to zero which means no requirement
            /// </summary>
            public int OwnerLevel { get; protected set; }
            public string AudioCue { get; protected set; }

            public Rank()
            {
                
            }

            /// <summary>
            /// ValueChangeType is a running setting that starts as ABSOLUTE. It applies to every
            /// change attribute after it, here and in later Change children. With
            /// ValueChangeType="Add" followed by two stat attributes, both become ADD changes,
            /// while a stat written before it stays ABSOLUTE. Any attribute other than Cost,
            /// OwnerLevel, AudioCue and ValueChangeType is taken as an attribute type name, with
            /// its raw text as the new value.
            /// </summary>
            public static void read(Rank rank, XmlTextReader reader)
            {
                Change.ValueChangeType changeType = Change.ValueChangeType.ABSOLUTE;
                while (reader.MoveToNextAttribute())
                {
                    if (reader.Name.Equals("Cost"))
                    {
                        rank.m_cost = reader.ReadContentAsInt();
                    }
                    else if (reader.Name.Equals("OwnerLevel"))
                    {
                        rank.OwnerLevel = reader.ReadContentAsInt();
                    }
                    else if (reader.Name.Equals("AudioCue"))
                    {
                        rank.AudioCue = reader.ReadContentAsCleanString();
                    }
                    else if (reader.Name.Equals("ValueChangeType"))
                    {
                        changeType = Change.getValueChangeType(reader.ReadContentAsCleanString());
                    }
                    else
                    {
                        Change change = new Change(changeType, Code.Combat.Attributes.getType(reader.Name), reader.Value);
                        rank.m_changes.Add(change);
                    }
                }
                
                //move back from an attribute to an element
                reader.MoveToElement();
                
                //Empty element
                if (reader.IsEmptyElement)
                {
                    // A self-closing Rank produces no Rank end tag, so without this return the
                    // loop below would read on into following siblings.
                    return;
                }

                // Reads Change children until the Rank end tag; other elements are skipped.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == "Change")
                            {
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name.Equals("ValueChangeType"))
                                    {
                                        changeType = Change.getValueChangeType(reader.ReadContentAsCleanString());
                                    }
                                    else
                                    {
                                        Change change = new Change(changeType, Code.Combat.Attributes.getType(reader.Name), reader.Value);
                                        rank.m_changes.Add(change);
                                    }
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (reader.Name == "Rank")
                            {
                                return;
                            }
                            break;

                    }
                }
            }

            /// <summary>
            /// Holds one attribute adjustment. The value stays a string until an apply method
            /// parses it for the target's type.
            /// </summary>
            public class Change
            {
                public enum ValueChangeType
                {
                    ABSOLUTE,
                    MULTIPLY,
                    ADD,
                    REPLACE_IF_NULL,
                }

                public ValueChangeType m_valueChangeType { get; protected set; }
                public AttributeType m_type { get; protected set; }
                public string m_newValue { get; protected set; }

                public Change(ValueChangeType changeType, AttributeType type, string value)
                {
                    m_valueChangeType = changeType;
                    m_type = type;
                    m_newValue = value;
                }

                /// <summary>
                /// Matching ignores case, so "multiply" and "MULTIPLY" both work. The underscores
                /// in REPLACE_IF_NULL are required, and an unknown name throws ArgumentException.
                /// </summary>
                public static ValueChangeType getValueChangeType(string str)
                {
                    return (ValueChangeType)Enum.Parse(typeof(ValueChangeType), str, true);
                }

                public static int applyIntUpgrade(float value, Change change)
                {
                    // Truncates the float result toward zero: 10 with MULTIPLY "1.25" gives 12.5
                    // and then 12.
                    return (int)applyUpgrade(value, change);
                }

                public static int applyUpgrade(int value, Change change)
                {
                    // Same truncation as applyIntUpgrade; 7 with ADD "0.9" gives 7.9 and then 7.
                    return (int)applyUpgrade((float)value, change);
                }

                public static double applyUpgrade(double value, Change change)
                {
                    // The work is done in float, so a double keeps only about seven significant
                    // digits.
                    return applyUpgrade((float)value, change);
                }

                /// <summary>
                /// ABSOLUTE replaces, MULTIPLY scales and ADD offsets: with value 10 and text "1.5"
                /// they give 1.5, 15 and 11.5. REPLACE_IF_NULL leaves numbers unchanged.
                /// </summary>
                public static float applyUpgrade(float value, Change change)
                {
                    switch (change.m_valueChangeType)
                    {
                        case ValueChangeType.ABSOLUTE:
                            return valueAsFloat(change);
                        case ValueChangeType.MULTIPLY:
                            return value * valueAsFloat(change);
                        case ValueChangeType.ADD:
                            return value + valueAsFloat(change);
                    }

                    return value;
                }

                /// <summary>
                /// For angles stored in radians but written in degrees. ABSOLUTE and ADD convert
                /// the text from degrees, while MULTIPLY uses it as a plain factor. For value π/2,
                /// both ADD "90" and MULTIPLY "2" give π.
                /// </summary>
                public static double applyDegreeUpgrade(double value, Change change)
                {
                    switch (change.m_valueChangeType)
                    {
                        case ValueChangeType.ABSOLUTE:
                            return MathHelper.ToRadians(valueAsFloat(change));
                        case ValueChangeType.MULTIPLY:
                            return value * valueAsFloat(change);
                        case ValueChangeType.ADD:
                            return value + MathHelper.ToRadians(valueAsFloat(change));
                    }

                    return value;
                }

                /// <summary>
                /// REPLACE_IF_NULL fills in only a missing value. Every other type, ABSOLUTE,
                /// MULTIPLY and ADD alike, replaces the string outright.
                /// </summary>
                public static string applyUpgrade(string value, Change change)
                {
                    switch (change.m_valueChangeType)
                    {
                        case ValueChangeType.REPLACE_IF_NULL:
                            if (value == null)
                            {
                                return change.m_newValue;
                            }
                            return value;
                    }

                    return change.m_newValue;
                }

                public static bool applyUpgrade(bool value, Change change)
                {
                    // Ignores the change type and parses the text. "true" or "False" work in any
                    // casing; other text throws FormatException.
                    return Convert.ToBoolean(change.m_newValue, CultureInfo.InvariantCulture);
                }

                public static float valueAsFloat(Change change)
                {
                    // With the invariant culture, a period is always the decimal separator,
                    // whatever the machine's locale. Non-numeric text throws FormatException.
                    return Convert.ToSingle(change.m_newValue, CultureInfo.InvariantCulture);
                }
            }
        }

    }

    /// <summary>
    /// Records an upgrade by name and rank; a new one starts at rank 1, and each rankUp call adds
    /// one.
    /// </summary>
    public class CurrentUpgrade
    {
        public string m_name;
        public int m_rank;

        public CurrentUpgrade(string name)
        {
            m_name = name;
            m_rank = 1;
        }

        public void rankUp()
        {
            m_rank++;
        }
    }
}
