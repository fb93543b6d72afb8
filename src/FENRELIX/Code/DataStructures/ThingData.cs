/*
 * Holds the drawing, placement, falling and sound settings of one thing definition, read from XML.
 * A new instance starts from neutral defaults. The copy constructor duplicates another instance
 * field by field, so that read can overlay only the attributes a Thing element gives and inherit
 * the rest. read parses a Thing element's attributes and its Point children. readInteract parses
 * an Interact element into the InteractData. Each leaves the reader on its element's closing tag,
 * or on the element itself when the element is self-closing.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.DataStructures
{
    public class ThingData
    {
        /// <summary>
        /// Holds every instance field, public or not, including the hidden fields behind the
        /// auto-properties; it is gathered once for the type and used by the copy constructor.
        /// </summary>
        private static FieldInfo[] s_fields = typeof(ThingData).GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

        /// <summary>
        /// Scales, fall speed and shadow scale start at 1 and the tint at white, so neutral
        /// multipliers are in place before read overlays attributes; every other value starts at
        /// its type's default.
        /// </summary>
        public ThingData()
        {
            m_points = new List<Point>();
            Scale = 1f;
            MinScale = 1f;
            MaxScale = 1f;
            Color = Color.White;
            FallSpeedMultiplier = 1f;
            ShadowYScale = 1f;
        }

        public ThingData(ThingData original)
        {
            // Copies each field as it is, so reference members would still be shared with
            // original; the next two lines give this copy its own point list and InteractData,
            // while a null Interaction stays null.
            foreach (FieldInfo info in s_fields)
            {
                info.SetValue(this, info.GetValue(original));
            }
            m_points = new List<Point>(original.m_points);
            if (original.Interaction != null) { Interaction = new InteractData(original.Interaction); }
        }

        /// <summary>
        /// Outline points taken from Point child elements; read replaces the whole list when the
        /// element has any.
        /// </summary>
        public List<Point> m_points { get; private set; }

        [Package]
        public string Graphic { get; private set; }
        [Package]
        public string FlyingGraphic { get; set; }
        [Package]
        public string FidgetGraphic { get; private set; }
        [Package]
        public string TouchdownGraphic { get; private set; }
        [Package]
        public string OnTouchdownFxAnim { get; private set; }
        public string Shadow { get; private set; }
        public float ShadowYScale { get; private set; }
        public string Light { get; private set; }
        public Color Color { get; private set; }
        public bool Refract { get; private set; }
        public bool Invisible { get; private set; }
        public bool DrawAsDecal { get; private set; }
        public bool DrawOutline { get; private set; }
        public bool NeverObscuresPlayer { get; private set; }

        public float Scale { get; private set; }
        public float MinScale { get; private set; }
        public float MaxScale { get; private set; }
        public Point Size { get; private set; }
        public Point Offset { get; private set; }
        public Point UpperLeftOffset { get; private set; }
        public bool UseAnimationOffset { get; private set; }
        public float OriginX { get; private set; }
        public float OriginY { get; private set; }
        public float OffsetZ { get; private set; }
        public float OverheadOffset { get; private set; }
        public double StartAngle { get; private set; }
        public bool RotateGeometry { get; private set; }
        public bool MirrorGeometry { get; private set; }
        public int Radius { get; private set; }
        public int SelectionRadius { get; private set; }

        public bool Flying { get; private set; }
        public float Grip { get; private set; }
        public float FallSpeedMultiplier { get; private set; }
        public float TerminalVelocity { get; private set; }
        public float BounceMultiplier { get; private set; }
        public float BounceUpwardForce { get; private set; }
        public float BounceSideForce { get; private set; }
        public float FallDamageFraction { get; set; }
        public string FallSound { get; private set; }
        public string KnockUpSound { get; private set; }
        public string TouchdownSound { get; private set; }
        public float TouchdownRumbleIntensity { get; set; }
        public float TouchdownRumbleDuration { get; set; }

        public string RequiresDeath { get; private set; }
        public InteractData Interaction { get; private set; }

        /// <summary>
        /// Overlays the current Thing element's attributes on data, then reads its Point children
        /// up to the matching end tag; attributes that are absent keep data's existing values.
        /// </summary>
        public static void read(ThingData data, XmlTextReader reader)
        {
            // Point is a struct and the properties return copies, so X and Y are edited in locals
            // and written back once after the loop; Width="32" on its own keeps the old Height.
            Point size = data.Size;
            Point offset = data.Offset;
            Point upperLeftOffset = data.UpperLeftOffset;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case "Width": size.X = reader.ReadContentAsInt(); break;
                    case "Height": size.Y = reader.ReadContentAsInt(); break;
                    case "OffsetX": offset.X = reader.ReadContentAsInt(); break;
                    case "OffsetY": offset.Y = reader.ReadContentAsInt(); break;
                    case "UpperLeftOffsetX": upperLeftOffset.X = reader.ReadContentAsInt(); break;
                    case "UpperLeftOffsetY": upperLeftOffset.Y = reader.ReadContentAsInt(); break;
                    case "Color": data.Color = GameDataManager.getColor(reader.ReadContentAsCleanString()); break;
                    // Given in degrees, stored in radians: 90 becomes about 1.5708.
                    case "StartAngle": data.StartAngle = Functions.degreesToRadians(reader.ReadContentAsDouble()); break;
                    // Every other attribute goes to GameDataManager.setPropertyByName with the
                    // reader positioned on it.
                    default: GameDataManager.setPropertyByName(data, reader); break;
                }
            }
            data.Size = size;
            data.Offset = offset;
            data.UpperLeftOffset = upperLeftOffset;

            // Moves back from the attributes to the element; a self-closing Thing has no children,
            // and reading on would consume the markup that follows it.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return;
            }
            // The first Point clears any points inherited through a copy, so listed points replace
            // them instead of adding to them; with no Point children the inherited list is kept.
            bool newPoints = true;
            while (reader.Read())
            {
                // Stops at the first </Thing>; children other than Point are passed over.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("Thing"))
                {
                    return;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Point"))
                {
                    if (newPoints)
                    {
                        data.m_points.Clear();
                        newPoints = false;
                    }
                    // A missing X or Y stays 0, and other attributes are ignored.
                    Point point = Point.Zero;
                    while (reader.MoveToNextAttribute())
                    {
                        if (reader.Name.Equals("X"))
                        {
                            point.X = reader.ReadContentAsInt();
                        }
                        else if (reader.Name.Equals("Y"))
                        {
                            point.Y = reader.ReadContentAsInt();
                        }
                    }
                    data.m_points.Add(point);
                }
            }
        }

        /// <summary>
        /// Parses an Interact element into data.Interaction, then adds the Name of each
        /// Conversation child to its Conversations list until &lt;/Interact&gt;.
        /// </summary>
        public static void readInteract(ThingData data, XmlTextReader reader)
        {
            // Reads into a fresh InteractData, seeded from the existing one when present, so
            // earlier settings carry over as the base while the previous instance is left
            // unchanged.
            data.Interaction = data.Interaction == null ? new InteractData() : new InteractData(data.Interaction);
            InteractData.read(data.Interaction, reader);

            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return;
            }
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("Interact"))
                {
                    return;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Conversation"))
                {
                    while (reader.MoveToNextAttribute())
                    {
                        if (reader.Name.Equals("Name"))
                        {
                            data.Interaction.Conversations.Add(reader.ReadContentAsCleanString());
                        }
                    }
                }
            }
        }
    }
}
