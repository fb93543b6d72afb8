/*
 * Holds one animation definition read from XML and turns it into a table of texture names keyed by
 * frame number. readAnimationXml builds each instance from an Animation element's attributes and
 * its Slide and Random children, then calls postRead. postRead converts the angle fields from
 * degrees to radians, fills in a default base path and derives whichever of NumFrames or EndFrame
 * was omitted. It then builds the frame table through generateFrames. Frame keys combine a
 * direction index from getAngleNum with a frame index, and getTextureNames rebuilds the same names
 * on its own rather than reading the table, so the two naming schemes have to change together.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.Helpers;


namespace FENRELIX
{
    /// <summary>
    /// Apart from the public fields m_type, Slides and Random and the public setter of OffsetZ,
    /// every value has a protected setter. After loading, values therefore come from the
    /// constructor defaults, the XML attributes and postRead.
    /// </summary>
    public class AnimationData : GameData
    {
        /// <summary>
        /// Shared instance that only runs the constructor. postRead is not called on it, so its
        /// FilePath is null and its frame table is never built.
        /// </summary>
        public static readonly AnimationData DEFAULT = new AnimationData();

        /// <summary>
        /// Sets the values an attribute may override; anything not set here starts at zero, false
        /// or null. NumFrames and EndFrame are left at 0 so postRead can tell that they were
        /// omitted.
        /// </summary>
        public AnimationData()
        {
            DefaultScale = 1.0f;
            StartScale = 1.0f;
            EndScale = 1.0f;
            UseAttachedScale = true;
            NumAngles = 1;
            // Mirror copies the global option at the moment each instance is constructed, so
            // DEFAULT keeps whatever the option held when DEFAULT was created.
            Mirror = ConfigOptions.MirrorAnimations;
            ExtraMirrorFrame = true;
            // Frame keys are 1-based: BOOK frames run from StartFrame to EndFrame inclusive,
            // CONSTANT types use key 1, and slides count up from key 1.
            StartFrame = 1;
            Red = 1.0f;
            Green = 1.0f;
            Blue = 1.0f;
            Opacity = 1.0f;
            // Flash range and refract rate start from the shared standard values in GUIConstants.
            FlashMin = FENRELIX.Code.GUI.GUIConstants.STANDARD_FLASH_LOW;
            FlashMax = FENRELIX.Code.GUI.GUIConstants.STANDARD_FLASH_HIGH;
            RefractRate = FENRELIX.Code.GUI.GUIConstants.STANDARD_REFRACT_RATE;
            RefractAmount = 0;
            // The this. qualifier picks the property, while the right-hand side names the
            // RefractMode type, which shares the property's name.
            this.RefractMode = RefractMode.DEFAULT;
            // Both colour fractions default to 0.5, and HoldStartColorFraction defaults to 0.
            StartColorFraction = 0.5f;
            EndColorFraction = 0.5f;
            HoldStartColorFraction = 0.0f;
            ReRandomizeOnLoop = true;
        }

        /// <summary>
        /// Finishes an instance after all of its attributes and children are read. readAnimationXml
        /// calls it once per Animation, after the Slide children, so Slides.Count is final by then.
        /// A second call would convert the angles to radians again and rebuild the frames.
        /// </summary>
        public void postRead()
        {
            // XML gives these angles in degrees, and from here on they hold radians. DefaultAngle
            // is not in this list because the reader converts it through Functions.getAngle when
            // it parses the attribute.
            StartAngle = MathHelper.ToRadians(StartAngle);
            EndAngle = MathHelper.ToRadians(EndAngle);
            RotationSpeed = MathHelper.ToRadians(RotationSpeed);
            RandomRotationSpeedMin = MathHelper.ToRadians(RandomRotationSpeedMin);
            RandomRotationSpeedMax = MathHelper.ToRadians(RandomRotationSpeedMax);
            RotateLegs = MathHelper.ToRadians(RotateLegs);
            SetOwnerAngleValue = MathHelper.ToRadians(SetOwnerAngleValue);

            // Without an explicit FilePath the base path follows the name: a Name of Foo gives
            // Animations\Foo\Foo, and frame numbers are appended to it later.
            if (FilePath == null)
            {
                FilePath = "Animations\\" + m_name + "\\" + m_name;
            }

            FilePath = AssetManager.cleanPath(FilePath);
            // Interning lets animations that share a base path also share one string instance.
            FilePath = string.Intern(FilePath);

            switch (m_type)
            {
                case AnimationType.BOOK:
                    // Either bound may be omitted. With StartFrame 1 and EndFrame 8, NumFrames
                    // becomes 8; with StartFrame 1 and NumFrames 6, EndFrame becomes 6. When both
                    // are given, neither is changed, NumFrames acts as the stride between
                    // directions and EndFrame bounds the loop. When both are 0, EndFrame becomes
                    // StartFrame - 1, so the frame loop in generateFrames adds no BOOK frames.
                    if (NumFrames == 0 && EndFrame > 0)
                    {
                        NumFrames = EndFrame - StartFrame + 1;
                        break;
                    }
                    if (EndFrame == 0)
                    {
                        EndFrame = StartFrame + NumFrames - 1;
                    }
                    break;
                case AnimationType.SLIDE:
                    // A SLIDE has one frame per Slide child unless NumFrames was set. EndFrame
                    // follows the same formula as for BOOK.
                    if (NumFrames == 0)
                    {
                        NumFrames = Slides.Count;
                    }
                    if (EndFrame == 0)
                    {
                        EndFrame = StartFrame + NumFrames - 1;
                    }
                    break;
                default: // RANDOM, CONSTANT
                    // Single-frame types overwrite any frame values that came from XML.
                    EndFrame = 1;
                    NumFrames = 1;
                    break;
            }

            // Runs last because it needs the final FilePath, NumFrames, EndFrame and NumAngles.
            generateFrames();
        }

        /// <summary>
        /// Rebuilds m_frames from empty, mapping frame keys to interned texture names. A single
        /// pooled StringBuilder is reused for every name and released when the using block ends.
        /// </summary>
        private void generateFrames()
        {
            using (PooledStringBuilder psbT = PooledStringBuilder.create())
            {
                System.Text.StringBuilder sb = psbT.Text;

                m_frames = new Dictionary<int, string>();

                switch (m_type)
                {
                    case AnimationType.BOOK:
                        {
                            // The circle is sampled at 4 × NumAngles evenly spaced angles, and
                            // getAngleNum maps each sample to a direction index. Several samples
                            // share an index, and mirrored directions share one too, which is why
                            // each key is added only once.
                            double angleDist = MathHelper.TwoPi / NumAngles;
                            angleDist /= 4.0; // texture for every 1/4th of a circle
                            int endFrame = EndFrame;
                            for (double angle = 0; angle < MathHelper.TwoPi; angle += angleDist)
                            {
                                for (int i = StartFrame; i <= endFrame; i++)
                                {
                                    // Each direction owns a block of NumFrames keys. With
                                    // NumAngles 8, NumFrames 6 and StartFrame 1, direction 2
                                    // yields keys 13 to 18. The name is FilePath followed by the
                                    // key appended with width 4; getTextureNames writes the same
                                    // key with the D4 format, as 0013.
                                    int frameNum = getAngleNum(angle) * NumFrames + i;
                                    if (!(m_frames.ContainsKey(frameNum)))
                                    {
                                        // The shared builder is cleared before every name so that
                                        // names do not accumulate.
                                        sb.Remove(0, sb.Length);
                                        sb.Append(FilePath);
                                        sb.Concat(frameNum, 4);
                                        m_frames[frameNum] = string.Intern(sb.ToString());
                                    }
                                }
                            }
                        }
                        break;
                    case AnimationType.SLIDE:
                        {
                            double angleDist = MathHelper.TwoPi / NumAngles;
                            angleDist /= 4.0; // texture for every 1/4th of a circle
                            for (double angle = 0; angle < MathHelper.TwoPi; angle += angleDist)
                            {
                                // Slides are numbered from 1 in list order, so slide i uses frame
                                // i + 1 within its direction block.
                                for (int i = 0; i < Slides.Count; i++)
                                {
                                    // A slide without its own FilePath is named like a BOOK frame,
                                    // using the animation's base path plus a per-direction key.
                                    if (Slides[i].FilePath == null)
                                    {
                                        int frameNum = getAngleNum(angle) * NumFrames + (i + 1);
                                        if (!(m_frames.ContainsKey(frameNum)))
                                        {
                                            sb.Remove(0, sb.Length);
                                            sb.Append(FilePath);
                                            sb.Concat(frameNum, 4);
                                            m_frames[frameNum] = string.Intern(sb.ToString());
                                        }
                                    }
                                    else
                                    {
                                        // A slide with its own FilePath is stored under key i + 1
                                        // with no direction offset, so every direction shares that
                                        // one texture.
                                        if (!(m_frames.ContainsKey(i + 1)))
                                        {
                                            m_frames[i + 1] = string.Intern(Slides[i].FilePath);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case AnimationType.CONSTANT:
                    case AnimationType.CONSTANT_NOUPDATE:
                        // Constant types draw the base path itself, with no frame number appended,
                        // under key 1.
                        m_frames[1] = string.Intern(FilePath);
                        break;
                    // RANDOM and any other type get no entries, so getFrameName throws
                    // KeyNotFoundException for them.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Plain lookup in the table built by generateFrames. A key the table lacks makes the
        /// dictionary throw KeyNotFoundException, and before postRead the table is null.
        /// </summary>
        public string getFrameName(int frameNum)
        {
            return m_frames[frameNum];
        }

        public TextureHandle getFirstFrameTexture()
        {
            // Uses key 1, the first frame of direction 0. It is present for CONSTANT types, for
            // BOOK with StartFrame 1 and for SLIDE with at least one slide, as long as direction 0
            // was generated.
            return AssetManager.getAnimationTexture(getFrameName(1));
        }

        /// <summary>
        /// Maps an angle in radians to a direction index from 0 to NumAngles - 1. The angle is
        /// first adjusted by Functions.getIsometricAngle and then rounded to the nearest of
        /// NumAngles equal sectors. With one angle or fewer the result is 0.
        /// </summary>
        public int getAngleNum(double angle)
        {
            if (NumAngles <= 1) return 0;
            double angleDist = MathHelper.TwoPi / NumAngles;
            double halfAngleDist = angleDist / 2.0;

            int angleNum = 0;

            // Adding half a sector rounds to the nearest sector centre. With NumAngles 8 a sector
            // is π/4 ≈ 0.785, so an adjusted angle of 0.3 gives (0.3 + 0.393) / 0.785 ≈ 0.88,
            // which is index 0, and 0.5 gives ≈ 1.14, which is index 1.
            angleNum = (int)((Functions.getIsometricAngle(angle) + halfAngleDist) / angleDist);
            // Keeps the index in range: an adjusted angle just under 2π rounds to NumAngles and is
            // clamped to NumAngles - 1.
            angleNum = Functions.clamp(angleNum, 0, NumAngles - 1);

            if (Mirror)
            {
                // Indices strictly between NumAngles/4 and 3·NumAngles/4, using integer division,
                // are folded onto the other half. With NumAngles 8 that band is 3 to 5: 3 becomes
                // 4 - 3 = 1, 4 becomes 0 and 5 becomes 8 - 1 = 7. Only directions 0, 1, 2, 6 and 7
                // then get frames in generateFrames.
                if (angleNum > (NumAngles / 4) &&
                    angleNum < (NumAngles * 3 / 4))
                {
                    int middle = NumAngles / 2;
                    if (angleNum <= middle)
                    {
                        angleNum = middle - angleNum;
                    }
                    else
                    {
                        int diff = angleNum - middle;
                        angleNum = NumAngles - diff;
                    }
                }
            }

            return angleNum;
        }


        /// <summary>
        /// Adds every texture name this animation can draw to textures. For BOOK, SLIDE and
        /// CONSTANT it rebuilds names the way generateFrames does instead of reading m_frames. The
        /// shared visited set makes each object contribute only once, however many paths reach it.
        /// </summary>
        public override void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            if (visited.Contains(this)) return;
            visited.Add(this);
            // The PackageAttribute pass runs first, with the same two sets, before the
            // type-specific names are added.
            PackageAttribute.GetTextureNames(this, textures, visited);
            switch (m_type)
            {
                case AnimationType.BOOK:
                    {
                        double angleDist = MathHelper.TwoPi / NumAngles;
                        angleDist /= 4.0; // texture for every 1/4th of a circle
                        int endFrame = EndFrame;
                        // EndFrame is recomputed when it is 0, so the BOOK range matches
                        // postRead's result even on an instance postRead has not finished.
                        if (endFrame == 0)
                        {
                            endFrame = StartFrame + NumFrames - 1;
                        }
                        for (double angle = 0; angle < MathHelper.TwoPi; angle += angleDist)
                        {
                            for (int i = StartFrame; i <= endFrame; i++)
                            {
                                int frameNum = getAngleNum(angle) * NumFrames + i;
                                // Uses the same key and four-digit D4 format as generateFrames, so
                                // key 13 gives FilePath followed by 0013. Names go through
                                // GameDataManager.getTextureName, and null results are dropped.
                                string fileName = FilePath + frameNum.ToString("D4");
                                fileName = GameDataManager.getTextureName(fileName);
                                if (fileName != null)
                                {
                                    textures.Add(fileName);
                                }
                            }
                        }
                    }
                    break;
                case AnimationType.SLIDE:
                    {
                        double angleDist = MathHelper.TwoPi / NumAngles;
                        angleDist /= 4.0; // texture for every 1/4th of a circle
                        for (double angle = 0; angle < MathHelper.TwoPi; angle += angleDist)
                        {
                            for (int i = 0; i < Slides.Count; i++)
                            {
                                // Each slide is asked for its own textures on every angle sample,
                                // but the visited set turns the repeats into no-ops.
                                Slides[i].getTextureNames(textures, visited);
                                if (Slides[i].FilePath == null)
                                {
                                    int frameNum = getAngleNum(angle) * NumFrames + (i + 1);
                                    string fileName = FilePath + frameNum.ToString("D4");
                                    fileName = GameDataManager.getTextureName(fileName);
                                    if (fileName != null)
                                    {
                                        textures.Add(fileName);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case AnimationType.CONSTANT:
                case AnimationType.CONSTANT_NOUPDATE:
                    {
                        // Constant types contribute their base path unchanged, with no frame
                        // number.
                        string fileName = GameDataManager.getTextureName(FilePath);
                        if (fileName != null)
                        {
                            textures.Add(fileName);
                        }
                    }
                    break;
                case AnimationType.RANDOM:
                    // RANDOM types hand the names in the Random list to
                    // GameDataManager.addListGraphics along with the same sets.
                    GameDataManager.addListGraphics(Random, textures, visited);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads every Animation element of the file into a list in document order. Attributes are
        /// applied in the order they appear. Each Animation is finished with postRead only when its
        /// end tag is reached, or at once when the element is self-closing.
        /// </summary>
        public static List<AnimationData> readAnimationXml(string fileName)
        {
            List<AnimationData> types = new List<AnimationData>();
            using (XmlTextReader Reader = new XmlTextReader(CustomContentManager.ConvertWinPath(fileName)))
            {
                // A null XmlResolver stops the reader from fetching external DTDs or entities.
                Reader.XmlResolver = null;
                AnimationData current = null;
                while (Reader.Read())
                {
                    switch (Reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (Reader.Name.Equals("Animation"))
                            {
                                current = new AnimationData();
                                while (Reader.MoveToNextAttribute())
                                {
                                    if (Reader.Name.Equals("Name"))
                                    {
                                        current.m_name = Reader.ReadContentAsCleanString();
                                    }
                                    else if (Reader.Name.Equals("Type"))
                                    {
                                        // Type is parsed case-insensitively. An unknown name makes
                                        // Enum.Parse throw ArgumentException, which ends the whole
                                        // read.
                                        current.m_type = (AnimationType)Enum.Parse(typeof(AnimationType), Reader.ReadContentAsCleanString(), true);
                                    }
                                    else if (Reader.Name.Equals("OriginX"))
                                    {
                                        // Origin and Offset are Vector2 structs returned by
                                        // properties, so each component is changed on a copy and
                                        // the copy is written back. The attributes are read as
                                        // integers.
                                        Vector2 v = current.Origin;
                                        v.X = Reader.ReadContentAsInt();
                                        current.Origin = v;
                                    }
                                    else if (Reader.Name.Equals("OriginY"))
                                    {
                                        Vector2 v = current.Origin;
                                        v.Y = Reader.ReadContentAsInt();
                                        current.Origin = v;
                                    }
                                    else if (Reader.Name.Equals("OffsetX"))
                                    {
                                        Vector2 v = current.Offset;
                                        v.X = Reader.ReadContentAsInt();
                                        current.Offset = v;
                                    }
                                    else if (Reader.Name.Equals("OffsetY"))
                                    {
                                        Vector2 v = current.Offset;
                                        v.Y = Reader.ReadContentAsInt();
                                        current.Offset = v;
                                    }
                                    else if (Reader.Name.Equals("DefaultAngle"))
                                    {
                                        // DefaultAngle is converted here through
                                        // Functions.getAngle instead of in postRead.
                                        current.DefaultAngle = (float)Functions.getAngle(Reader.ReadContentAsFloat());
                                    }
                                    else
                                    {
                                        // Every other attribute is passed, with this instance, to
                                        // GameDataManager.setPropertyByName.
                                        GameDataManager.setPropertyByName(current, Reader);
                                    }
                                }
                                // MoveToElement returns from the last attribute to the element so
                                // that IsEmptyElement describes the element itself. A self-closing
                                // Animation produces no EndElement, so it is finished here
                                // instead.
                                Reader.MoveToElement();
                                if (Reader.IsEmptyElement)
                                {
                                    current.postRead();
                                    types.Add(current);
                                    current = null;
                                }
                            }
                            else if (Reader.Name.Equals("Slide"))
                            {
                                // A Slide attaches to the most recently opened Animation; outside
                                // any Animation, current is null and adding to it throws
                                // NullReferenceException. All of its attributes go through
                                // setPropertyByName, and its path is cleaned before the slide is
                                // stored.
                                SlideData sd = new SlideData();
                                while (Reader.MoveToNextAttribute())
                                {
                                    GameDataManager.setPropertyByName(sd, Reader);
                                }
                                sd.postRead();
                                current.Slides.Add(sd);
                            }
                            else if (Reader.Name.Equals("Random"))
                            {
                                // Every attribute value of a Random element is appended to the
                                // Random list, whatever the attribute is called. The same null
                                // rule as for Slide applies.
                                while (Reader.MoveToNextAttribute())
                                {
                                    current.Random.Add(Reader.ReadContentAsCleanString());
                                }
                            }


                            break;
                        case XmlNodeType.EndElement:
                            // This is the end tag of a non-empty Animation. Running postRead here,
                            // after all Slide and Random children, lets SLIDE frame counts see
                            // every slide.
                            if (Reader.Name.Equals("Animation"))
                            {
                                current.postRead();
                                types.Add(current);
                                current = null;
                            }
                            break;
                    }
                }
            }
            return types;
        }

        public static AnimationType getAnimationType(string str)
        {
            // Follows the same case-insensitive rule as the Type attribute, and unknown names
            // throw ArgumentException.
            return (AnimationType)Enum.Parse(typeof(AnimationType), str, true);
        }

        /// <summary>
        /// Settings for one slide, read from a Slide element. Of its properties, only FilePath is
        /// used by the frame and texture code in this file.
        /// </summary>
        public class SlideData : IPackageInfo
        {
            public string FilePath
            {
                get;
                protected set;
            }

            public int DurationFrames
            {
                get;
                protected set;
            }

            public int RandomDurationFramesMin
            {
                get;
                protected set;
            }

            public int RandomDurationFramesMax
            {
                get;
                protected set;
            }

            public float Scale
            {
                get;
                protected set;
            }

            public int JumpTo
            {
                get;
                protected set;
            }

            public int NumJumps
            {
                get;
                protected set;
            }

            public bool PlayBackwards
            {
                get;
                protected set;
            }

            public int NumDirectionSets
            {
                get;
                protected set;
            }

            public float Rumble
            {
                get;
                protected set;
            }

            public float LeftRumble
            {
                get;
                protected set;
            }

            public float RightRumble
            {
                get;
                protected set;
            }

            public string Sound
            {
                get;
                protected set;
            }

            [Package]
            public string VisualFx
            {
                get;
                protected set;
            }

            public float SoundPlayChance
            {
                get;
                protected set;
            }

            public float DisableOwnerForDuration
            {
                get;
                protected set;
            }

            public LockTo LockedTo
            {
                get;
                protected set;
            }

            /// <summary>
            /// Defaults apply when the Slide element omits the attribute. FilePath stays null,
            /// which makes the slide use the animation's numbered base path.
            /// </summary>
            public SlideData()
            {
                DurationFrames = 1;
                Scale = 1.0f;
                SoundPlayChance = 1.0f;
                LockedTo = LockTo.NONE;
            }

            /// <summary>
            /// Only a path that was given is cleaned and interned. Null is kept because
            /// generateFrames and getTextureNames treat null as the choice of the numbered base
            /// path.
            /// </summary>
            public void postRead()
            {
                if (FilePath != null)
                {
                    FilePath = AssetManager.cleanPath(FilePath);
                    FilePath = string.Intern(FilePath);
                }
            }

            /// <summary>
            /// Uses the same visited guard as the outer class. A slide without its own path adds
            /// only what the PackageAttribute pass finds, because its numbered texture is added by
            /// AnimationData.getTextureNames.
            /// </summary>
            public void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
            {
                if (visited.Contains(this)) return;
                visited.Add(this);
                PackageAttribute.GetTextureNames(this, textures, visited);
                if (FilePath == null) return;
                string fileName = GameDataManager.getTextureName(FilePath);
                if (fileName != null)
                {
                    textures.Add(fileName);
                }
            }
        }

        public enum LockTo { NONE, CHARGE, DISABLED, CAN_ROTATE }

        #region Member Variables

        /// <summary>
        /// Chooses the frame layout in postRead, generateFrames and getTextureNames. It is set from
        /// the Type attribute and otherwise keeps the enum's zero value.
        /// </summary>
        public AnimationType m_type;

        /// <summary>
        /// Maps frame keys to interned texture names. It is null until postRead runs
        /// generateFrames, and each run replaces it with a new table.
        /// </summary>
        private Dictionary<int, string> m_frames;

        /// <summary>
        /// Kept in document order, so position i holds slide number i + 1.
        /// </summary>
        public List<SlideData> Slides = new List<SlideData>();

        /// <summary>
        /// Filled only from Random element attribute values, and used by getTextureNames for RANDOM
        /// types.
        /// </summary>
        public List<string> Random = new List<string>();

        /// <summary>
        /// Base texture path. Numbered frames append a four-digit key to it, and CONSTANT types use
        /// it as it is. After postRead it is not null.
        /// </summary>
        public string FilePath { get; protected set; }

        // Drawing properties used by TextureDrawer
        /// <summary>
        /// Width of a single frame in pixels
        /// </summary>
        public int FrameWidth { get; protected set; }

        /// <summary>
        /// Height of a single frame in pixels
        /// </summary>
        public int FrameHeight { get; protected set; }

        /// <summary>
        /// Number of animation frames for this animation
        /// </summary>
        public int NumFrames { get; protected set; }

        /// <summary>
        /// Duration in seconds that this animation plays (ommitted == 0) 
        /// </summary>
        public float Duration { get; protected set; }

        /// <summary>
        /// Duration in number of frames that this animation plays. (ommitted == 0)
        /// </summary>
        public int DurationFrames { get; protected set; }

        /// <summary>
        /// Minimum random duration in seconds that this animation plays (ommitted == 0) 
        /// </summary>
        public float RandomDurationMin { get; protected set; }
        /// <summary>
        /// Maximum random duration in seconds that this animation plays (ommitted == 0) 
        /// </summary>
        public float RandomDurationMax { get; protected set; }

        /// <summary>
        /// This # of animations at different angles (i.e. rotating characters) (ommitted == 1)
        /// </summary>
        public int NumAngles { get; protected set; }

        /// <summary>
        /// Attaches this animation to the owner's draw space (i.e. in one of its animation slots) (ommitted == false)
        /// </summary>
        public bool AttachToOwner { get; protected set; }

        public bool RandomMirror { get; protected set; }
        public bool RandomAngle { get; protected set; }

        public float RandomOffsetX { get; protected set; }
        public float RandomOffsetY { get; protected set; }

        public bool FlipHorizontal { get; protected set; }

        public bool RandomFlipHorizontal { get; protected set; }

        public bool FlipVertical { get; protected set; }

        public bool RandomFlipVertical { get; protected set; }

        /// <summary>
        /// Set from the integer OriginX and OriginY attributes.
        /// </summary>
        public Vector2 Origin { get; protected set; }

        public int SourceRectangleY { get; protected set; }
        public int SourceRectangleHeight { get; protected set; }
        public int SourceRectangleHeightEnd { get; protected set; }

        /// <summary>
        /// Initial scaling value before modifications are performed in Draw() (ommitted == 1.0)
        /// </summary>
        public float DefaultScale { get; protected set; }

        public float RandomScaleMin { get; protected set; }
        public float RandomScaleMax { get; protected set; }

        /// <summary>
        /// Scale that will be used on the first frame
        /// </summary>
        public float StartScale { get; protected set; }
        /// <summary>
        /// Scale that will be used on the last frame
        /// </summary>
        public float EndScale { get; protected set; }

        public bool PingPongScale { get; protected set; }

        /// <summary>
        /// Applies the scale of the attached GameObject to this animation
        /// </summary>
        public bool UseAttachedScale { get; protected set; }

        public float OffsetY { get; protected set; }
        /// <summary>
        /// Draw's initial offset for value of OffsetY for animations that are supposed to rise or drop during the animation over duration
        /// </summary>
        public float StartOffsetY { get; protected set; }
        /// <summary>
        /// Draw's final offset for value of OffsetY for animations that are supposed to rise or drop during the animation over their duration
        /// </summary>
        public float EndOffsetY { get; protected set; }

        /// <summary>
        /// The only property here with a public setter, so it can be changed from outside the class
        /// after loading.
        /// </summary>
        public float OffsetZ { get; set; }
        /// <summary>
        /// Draw's initial offset for value of OffsetZ for animations that are supposed to rise or drop during the animation over duration
        /// </summary>
        public float StartOffsetZ { get; protected set; }
        /// <summary>
        /// Draw's final offset for value of OffsetZ for animations that are supposed to rise or drop during the animation over their duration
        /// </summary>
        public float EndOffsetZ { get; protected set; }
        public float ParentOffsetZ { get; protected set; }

        /// <summary>
        /// Rotation for the animation on its first frame (ommitted == 0)
        /// </summary>
        public float StartAngle { get; protected set; }
        /// <summary>
        /// Rotation for the animation on its last frame, combined with StartAngle to rotate over a period of its animation time (ommitted == 0)
        /// </summary>
        public float EndAngle { get; protected set; }
        public bool PingPongAngle { get; protected set; }

        /// <summary>
        /// Used for rotating objects continuously (ommitted == 0)
        /// </summary>
        public float RotationSpeed { get; protected set; }
        /// <summary>
        /// Like RotationSpeed, these are read in degrees and hold radians after postRead.
        /// </summary>
        public float RandomRotationSpeedMin { get; protected set; }
        public float RandomRotationSpeedMax { get; protected set; }

        public float TranslationSpeed { get; protected set; }

        /// <summary>
        /// Set from the integer OffsetX and OffsetY attributes.
        /// </summary>
        public Vector2 Offset { get; protected set; }

        public float UpperLeftOffsetX { get; protected set; }
        public float UpperLeftOffsetY { get; protected set; }

        public bool PingPongShiftOverDuration { get; protected set; }

        /// <summary>
        /// Controls the start of the animation frames used. Used mostly for frame-by-frame animation drawn over several frames. (ommitted == 1)
        /// </summary>
        public int StartFrame { get; protected set; }

        /// <summary>
        /// Controls the end of the animation frames used. Used mostly for frame-by-frame animation drawn over several frames. (ommitted == NumFrames)
        /// </summary>
        public int EndFrame { get; protected set; }

        /// <summary>
        /// Already converted through Functions.getAngle while reading, not in postRead.
        /// </summary>
        public float DefaultAngle { get; protected set; }

        public bool Rotate { get; protected set; }

        public bool Flip { get; protected set; }

        /// <summary>
        /// Starts from ConfigOptions.MirrorAnimations. When true, getAngleNum folds the middle band
        /// of directions onto the others, so fewer distinct frame keys are generated.
        /// </summary>
        public bool Mirror { get; protected set; }

        public bool ExtraMirrorFrame { get; protected set; }

        public bool DrawAsDecal { get; protected set; }

        public bool DrawAsOverlay { get; protected set; }

        public bool DrawOnGround { get; protected set; }

        public float ScaleRadius { get; protected set; }

        public bool ReRandomizeOnLoop { get; protected set; }

        /// <summary>
        /// Asks whether an animation loops or not, used in Animation and some drawing properties (isAnimationFinished() etc)
        /// </summary>
        public bool Loop { get; protected set; }
        /// <summary>
        /// If !Loop, and HoldLastFrame, it will keep drawing the last frame past duration until it is killed - useful for animations that should only play once but then stick around indefinitely
        /// </summary>
        public bool HoldLastFrame { get; protected set; }

        /// <summary>
        /// Backwards! Animations must be defined frame-by-frame from start frame, not end frame, but this allows us to draw them in reverse to save art space
        /// </summary>
        public bool PlayBackwards { get; protected set; }

        /// <summary>
        /// Plays the animation on a loop from first to last frame then back to the beginning, effectively doubling the number of frames
        /// </summary>
        public bool PingPong { get; protected set; }

        public float GhostInterval { get; protected set; }
        public float GhostDuration { get; protected set; }

        // Color properties
        public float Red { get; protected set; }
        /// <summary>
        /// Red, Green, Blue and Opacity all default to 1.
        /// </summary>
        public float Green { get; protected set; }
        public float Blue { get; protected set; }
        public float Opacity { get; protected set; }

        /// <summary>
        /// Start opacity of the directives on the first frame (ommitted == 0)
        /// </summary>
        public float StartOpacity { get; protected set; }
        /// <summary>
        /// End opacity of the directives on the last frame (ommitted == 0)
        /// </summary>
        public float EndOpacity { get; protected set; }
        public float StartRed { get; protected set; }
        public float EndRed { get; protected set; }
        public float StartGreen { get; protected set; }
        public float EndGreen { get; protected set; }
        public float StartBlue { get; protected set; }
        public float EndBlue { get; protected set; }

        public bool PingPongColor { get; protected set; }

        public float StartColorFraction { get; protected set; }
        public float EndColorFraction { get; protected set; }
        public float HoldStartColorFraction { get; protected set; } // 1 = hold first color for 100% of color fraction, etc
        public float HoldEndColorFraction { get; protected set; }

        /// <summary>
        /// Uses the spawner's color if the animation is attached to a parent object that has a color
        /// </summary>
        public bool TakeSpawnerColor { get; protected set; }

        public float FlashSpeed { get; protected set; }
        public float FlashMin { get; protected set; }
        public float FlashMax { get; protected set; }

        public float RefractRate { get; protected set; }
        public float RefractAmount { get; protected set; }
        public RefractMode RefractMode { get; protected set; }

        public float DesaturationStart { get; protected set; }

        public float DesaturationEnd { get; protected set; }

        public float Dissolve { get; protected set; }

        public float Solidify { get; protected set; }

        public bool AllowRestart { get; protected set; }
        /// <summary>
        /// The animation, if attached to a parent object, will be killed if the parent object is killed
        /// </summary>
        public bool DieWithOwner { get; protected set; }
        /// <summary>
        /// The animation, if attached to a parent object, will kill the parent if the animation is killed (reverse parents)
        /// </summary>
        public bool DieWithChild { get; protected set; }

        /// <summary>
        /// Starts a new animation chain on completion of this animation
        /// </summary>
        [Package]
        public string ChildAnimation { get; protected set; }

        [Package]
        public string VisualFx { get; protected set; }
        /// <summary>
        /// Time between VisualFx triggers
        /// </summary>
        public float VisualFxIntervalMin { get; protected set; }
        /// <summary>
        /// Time between VisualFx triggers
        /// </summary>
        public float VisualFxIntervalMax { get; protected set; }

        [Package]
        public string ChainTo { get; protected set; }


        public bool UseLegs { get; protected set; }

        /// <summary>
        /// Read in degrees and held in radians after postRead, as is SetOwnerAngleValue.
        /// </summary>
        public float RotateLegs { get; protected set; }

        public bool SetOwnerAngle { get; protected set; }

        public float SetOwnerAngleValue { get; protected set; }

        public bool SetOwnerEndAngle { get; protected set; }

        public bool DisableOwnerInput { get; protected set; }

        public bool DisableOwnerRotation { get; protected set; }

        public bool OwnerUntargetable { get; protected set; }

        public bool OwnerHasNoCollision { get; protected set; }

        public bool PauseWorld { get; protected set; }

        public bool CancelOnOwnerMove { get; protected set; }

        public float OwnerMoveFractionPlaySpeed { get; protected set; }

        public float ShakeSpeed { get; protected set; }

        public float RandomShakeSpeedMin { get; protected set; }

        public float RandomShakeSpeedMax { get; protected set; }

        public float ShakeDistance { get; protected set; }

        public float ShakeSpeedAcceleration { get; protected set; }

        public float ShakeDistanceAcceleration { get; protected set; }

        public bool ShakeVertical { get; protected set; }

        public bool ShakeHorizontal { get; protected set; }

        public float ZWobbleSpeed { get; protected set; }

        public float ZWobbleDistance { get; protected set; }

        public bool PlaysThroughPause { get; protected set; }

        public string Sound { get; protected set; }

        public bool StopSoundOnFinish { get; protected set; }

        public bool OnlyWhenVisible { get; protected set; }

        #endregion
    }
}
