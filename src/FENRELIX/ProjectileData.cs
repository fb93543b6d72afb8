/*
 * Defines the tunable data for one kind of projectile and loads it from XML. readProjectileXml
 * walks the file node by node and builds one ProjectileData per Projectile element. It fills each
 * one from attributes and child elements, and it can start a projectile from an earlier one
 * through InheritFrom, which calls Copy. Copy runs the base shallow copy, then
 * ProjectileDataShallowCopy, then rebuilds the effect and impact-graphic lists. cleanupData
 * completes the damage range before each projectile joins the result list. getTextureNames later
 * walks the loaded data, its effects and its spawned objects to collect texture names, using a
 * visited set so nothing is visited twice.
 */
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Xml;
namespace FENRELIX
{
    /// <summary>
    /// The data associated with a projectile implementation.
    /// Examples are a standard bullet, a rocket, and a laser beam.
    /// </summary>
    public class ProjectileData : GameData
    {
        /// <summary>
        /// Capacity handed to the FixedList that holds m_effects in the default constructor.
        /// </summary>
        private const int MAX_EFFECTS = 8;

        #region Data

        /// <summary>
        /// Movement kinds; the XML Type attribute is matched to these names without regard to case
        /// by getProjectileType, so "homing" selects HOMING.
        /// </summary>
        public enum ProjectileType
        {
            STRAIGHT,
            HOMING,
            BEAM,
            LOB,
            LOB_CUSTOM,
            SKY,
            ARC,
            CONE,
            INSTANT,
        }
        /// <summary>
        /// Set from the Type attribute; a new instance has the enum's zero value, STRAIGHT, until a
        /// Type or an inherited value replaces it.
        /// </summary>
        public ProjectileType m_type;

        [Package]
        public string Graphic { get; set; }
        [Package]
        public string PerfectChargeGraphic { get; set; }
        [Package]
        public string DetonateGraphic { get; set; }
        [Package]
        public string HalfwayFx { get; protected set; }
        [Package]
        public string HalfwayFx2 { get; protected set; }
        /// <summary>
        /// Unlike its neighbours this float carries no Package tag, so the Package texture pass
        /// does not consider it.
        /// </summary>
        public float HalfwayFxShiftFraction { get; protected set; }
        [Package]
        public string BounceFx { get; protected set; }

        /// <summary>
        /// Sounds have no Package tag; only the Package-tagged names and the lists handled in
        /// getTextureNames take part in texture collection.
        /// </summary>
        public string ImpactSound { get; protected set; }
        public string DeflectSound { get; protected set; }

        /// <summary>
        /// Per-material impact sounds; the constructor gives each a non-null default name, so a
        /// projectile that sets none still has one for every material.
        /// </summary>
        public string OrganicImpactSound { get; protected set; }
        public string PlantImpactSound { get; protected set; }
        public string WoodImpactSound { get; protected set; }
        public string StoneImpactSound { get; protected set; }
        public string IceImpactSound { get; protected set; }
        public string HumanoidImpactSound { get; protected set; }
        public string MetalImpactSound { get; protected set; }
        public string InvincibleImpactSound { get; protected set; }

        /// <summary>
        /// Impact graphics per material, filled by ImpactGraphic elements whose Material attribute
        /// picks the list; an element may add one name, and repeated elements append more.
        /// </summary>
        public List<string> m_organicImpactGraphicNames = new List<string>();
        public List<string> m_plantImpactGraphicNames = new List<string>();
        public List<string> m_woodImpactGraphicNames = new List<string>();
        public List<string> m_stoneImpactGraphicNames = new List<string>();
        public List<string> m_iceImpactGraphicNames = new List<string>();
        public List<string> m_metalImpactGraphicNames = new List<string>();
        public List<string> m_playerImpactGraphicNames = new List<string>();
        public List<string> m_invincibleImpactGraphicNames = new List<string>();
        /// <summary>
        /// Set piecewise by the Width and Height attributes; a missing attribute leaves that axis
        /// at 0 or at the inherited value.
        /// </summary>
        public Vector2 m_size = Vector2.Zero;
        public float DissolveVictimDuration { get; protected set; }

        [Package]
        public string KillFx { get; protected set; }
        public string KillSound { get; protected set; }
        public bool TriggerHitSound { get; protected set; }

        public Allegiance HomingAllegiance { get; protected set; }
        public float SpeedVariance { get; set; }

        /// <summary>
        /// Constructor default is 10.
        /// </summary>
        public int MinVictimHealthToPause { get; private set; }
        public int ImpactPauseFrames { get; private set; }
        public int ImpactPauseOwnerFrames { get; private set; }
        public float ImpactFilterOpacity { get; protected set; }
        public float ImpactFilterDuration { get; protected set; }
        public float ImpactRumbleIntensity { get; protected set; }
        public float ImpactRumbleDuration { get; protected set; }
        public float DeflectRumbleIntensity { get; protected set; }
        public float DeflectRumbleDuration { get; protected set; }
        public float CounterRumbleIntensity { get; protected set; }
        public float CounterRumbleDuration { get; protected set; }
        public float DetonateRumbleIntensity { get; protected set; }
        public float DetonateRumbleDuration { get; protected set; }
        public float DetonateScreenShakeSpeed { get; protected set; }

        public float MaxVictimZ { get; private set; }
        public float ImmunityDuration { get; private set; }
        public string LobFallSound { get; private set; }
        public int LobFallSoundThresholdZ { get; private set; }
        public bool CheckForImpact { get; private set; }
        public int NumGraphics { get; private set; }

        public string DetonateSound { get; set; }
        public float BeamDrawTime { get; set; }

        /// <summary>
        /// When Damage is non-zero and DamageLow or DamageHigh is left at 0, cleanupData copies
        /// Damage into them after reading.
        /// </summary>
        public int Damage { get; set; }
        public int DamageLow { get; set; }
        public int DamageHigh { get; set; }
        public float DamageRadius { get; set; }
        public bool RequireHitCenter { get; set; }

        public float CriticalHitChance { get; set; }
        public float CriticalHitMultiplier { get; set; }
        public bool CanCrit { get; set; }
        public string CriticalSound { get; protected set; }
        [Package]
        public string CriticalIcon { get; set; }
        [Package]
        public string CriticalFx { get; set; }
        public int CriticalPauseFrames { get; protected set; }

        public bool IgnoreArmor { get; set; }
        public float ShieldDamageMultiplier { get; set; }
        public float DamageFalloff { get; set; }
        /// <summary> 
        /// Healing can also cause damage, if it's set to a negative factor.
        /// </summary>
        public float HealFraction { get; set; }
        public bool AffectsFriends { get; set; }
        public bool AffectsEnemies { get; set; }
        public bool AffectsSelf { get; set; }
        public float SelfDamageMultiplier { get; set; }

        public float Range { get; set; }
        public float MinRange { get; set; }
        public float Speed { get; set; }
        public float MaxSpeed { get; set; }
        public float Acceleration { get; set; }
        /// <summary>
        /// Held in radians: the MaxAdjustRate attribute is given in degrees and converted on read,
        /// so 90 becomes about 1.5708.
        /// </summary>
        public double m_maxAdjustRate;
        /// <summary>
        /// Also stored in radians after conversion from the SpinRate attribute in degrees.
        /// </summary>
        public float m_spinRate;
        public float FadeTime { get; set; }
        public int NumBounces { get; set; }
        public int NumJumps { get; set; }
        public int NumPenetrations { get; set; }
        public bool CanBeReflected { get; set; }
        public float BounceSpeedMultiplier { get; set; }
        public float StartDelay { get; set; }

        /// <summary>
        /// ArcStart, ArcEnd and ArcSize are read in degrees and stored in radians, like the adjust
        /// and spin rates.
        /// </summary>
        public double ArcStart { get; set; }
        public double ArcEnd { get; set; }
        public double ArcSize { get; set; }

        public float Fuse { get; set; }
        public bool FuseStartFade { get; set; }

        public float ProximityTrigger { get; set; }
        public float ProximityFuse { get; set; }
        public bool TripProximityTriggers { get; set; }

        [Package]
        public string FuseThoughtBubble { get; set; }

        [Package]
        public string TrippedGraphic { get; set; }
        [Package]
        public string DescentGraphic { get; set; }

        public string SpawnOnImpact { get; set; }
        /// <summary>
        /// Read from the SpawnOnImpactType attribute; getTextureNames uses this one type to look up
        /// both SpawnOnImpact and SpawnOnDetonate.
        /// </summary>
        public GameData.Type m_spawnOnImpactType;
        public int SpawnOnImpactNum { get; set; }
        public int SpawnCap { get; set; }
        public bool SpawnsKeepAngle { get; set; }
        public float SpawnSnapToNearestAngle { get; set; }
        public string SpawnOnKill { get; set; }
        public int SpawnOnKillDamageThreshold { get; set; }
        public string SpawnOnDetonate { get; set; }
        public float SpawnOffsetY { get; set; }
        [Package(GameData.Type.DAMAGE_FIELD)]
        public string SpawnDamageField { get; set; }
        [Package(GameData.Type.DAMAGE_FIELD)]
        public string AttachedDamageField { get; set; }

        public bool Sticky { get; set; }
        public bool RemoteDetonate { get; set; }
        public bool SpawnAtVictimLocation { get; set; }
        public bool DetonateAtVictimLocation { get; set; }


        public float ScreenShakeSpeed { get; set; }
        public float TravelZoom { get; set; }
        public float GhostInterval { get; set; }
        public float GhostDuration { get; set; }

        public float ImpactVelocity { get; set; }
        public float ImpactAcceleration { get; set; }
        public float ImpactUpwardVelocity { get; set; }
        public float ImpactVelocityFalloff { get; set; }

        public float LeadFactor { get; set; }
        public float Gravity { get; set; }
        public bool AutoAdjustForTarget { get; set; }
        public float SkyTime { get; set; }
        public bool SkipAscent { get; set; }
        public float DescentStartZ { get; set; }
        public bool DrawShadow { get; set; }
        public bool KnockDownTerrain { get; set; }
        public bool IgnoreFireAngle { get; set; }
        public bool IgnoreImmobileTargets { get; set; }
        public bool IgnoreTargetsOverPits { get; set; }
        public float AllEffectsProcChance { get; protected set; }
        public bool ClearOnAttackEffects { get; protected set; }

        /// <summary>
        /// The shallow copy assigns this reference from the parent; the Thing element handler
        /// replaces it with a new ThingData built from the current one before reading into it.
        /// </summary>
        public ThingData m_thingData = new ThingData();

        public bool MoveWithTerrain { get; protected set; }

        /// <summary>
        /// Created in the constructor with capacity MAX_EFFECTS; filled by Effect elements and by
        /// Copy, and emptied by a ClearEffects attribute.
        /// </summary>
        public FixedList<EffectData> m_effects { get; protected set; }

        #endregion Data
     
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ProjectileData()
            : base()
        {
            // Defaults below hold for every projectile that neither sets nor inherits a value.
            m_thingData = new ThingData();

            OrganicImpactSound = "OrganicImpact";
            PlantImpactSound = "PlantHit";
            WoodImpactSound = "WoodHit";
            StoneImpactSound = "BoneStoneImpact";
            IceImpactSound = "IceHit";
            HumanoidImpactSound = "HumanoidHit";
            MetalImpactSound = "MetalImpact";
            InvincibleImpactSound = "IndestructibleImpact";

            DeflectSound = "ShieldDeflect";

            HomingAllegiance = Allegiance.ENEMIES;

            TriggerHitSound = true;

            ShieldDamageMultiplier = 1f;

            SelfDamageMultiplier = 1f;

            AffectsEnemies = true;

            Range = 2000f;
            FadeTime = 0f;

            MaxSpeed = float.MaxValue;

            LeadFactor = 1f;

            AutoAdjustForTarget = true;

            Gravity = 1024f;
            DrawShadow = true;

            // Fuse defaults to -1 rather than 0.
            Fuse = -1f;
            SpawnOnImpactNum = 1;
            // SpawnCap starts at 0 and SpawnOnImpactNum at 1.
            SpawnCap = 0;

            CriticalHitMultiplier = 2f;
            CanCrit = true;
            CriticalSound = "CriticalFire";
            CriticalIcon = @"GUI\Icons\Icon_Damage";
            CriticalFx = "CriticalImpact";
            CriticalPauseFrames = 10;

            DescentStartZ = 800;

            MinVictimHealthToPause = 10;
            MaxVictimZ = 200;
            CheckForImpact = true;

            // DamageFalloff and ImpactVelocityFalloff start at 1, while BounceSpeedMultiplier
            // starts at 0.
            DamageFalloff = 1f;
            ImpactVelocityFalloff = 1f;
            BounceSpeedMultiplier = 0f;

            ImpactFilterOpacity = 1f;

            CanBeReflected = true;

            // The effect list is built here and never reassigned by Copy, which clears and refills
            // it instead.
            m_effects = new FixedList<EffectData>(MAX_EFFECTS);
            IgnoreFireAngle = false;
            AllEffectsProcChance = 1f;
            ClearOnAttackEffects = true;
            RequireHitCenter = true;
        }

        #region Constructors

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="original">The original object</param>
        public ProjectileData(ProjectileData original)
            : this()
        {
            // The chained default constructor runs first, so every field starts at its default and
            // is then overwritten from original.
            Copy(original);
        }

        #endregion Constructors

        /// <summary>
        /// Copies every setting of original into this object. Scalars, strings and references are
        /// copied directly; the lists are cleared and refilled, so this object keeps its own List
        /// and FixedList instances. The EffectData objects themselves are the same instances as in
        /// original, so setting Active on one, as activateEffect does, shows in both. m_thingData
        /// is also shared until a Thing element replaces it.
        /// </summary>
        public void Copy(ProjectileData original)
        {
            // The GameData fields go first, then this class's own scalar fields; the collections
            // are handled after both.
            base.GameDataShallowCopy(original);
            this.ProjectileDataShallowCopy(original);

            // Clearing first drops whatever this object held before, so a later InheritFrom
            // replaces the effects of an earlier one rather than adding to them.
            m_effects.Clear();
            foreach (EffectData data in original.m_effects)
            {
                m_effects.Add(data);
            }

            // Each list is emptied and refilled from original's list, so later ImpactGraphic
            // elements add to this object's own list and leave the parent's unchanged.
            m_organicImpactGraphicNames.Clear();
            m_organicImpactGraphicNames.AddList(original.m_organicImpactGraphicNames);
            m_plantImpactGraphicNames.Clear();
            m_plantImpactGraphicNames.AddList(original.m_plantImpactGraphicNames);
            m_woodImpactGraphicNames.Clear();
            m_woodImpactGraphicNames.AddList(original.m_woodImpactGraphicNames);
            m_stoneImpactGraphicNames.Clear();
            m_stoneImpactGraphicNames.AddList(original.m_stoneImpactGraphicNames);
            m_iceImpactGraphicNames.Clear();
            m_iceImpactGraphicNames.AddList(original.m_iceImpactGraphicNames);
            m_metalImpactGraphicNames.Clear();
            m_metalImpactGraphicNames.AddList(original.m_metalImpactGraphicNames);
            m_playerImpactGraphicNames.Clear();
            m_playerImpactGraphicNames.AddList(original.m_playerImpactGraphicNames);
            m_invincibleImpactGraphicNames.Clear();
            m_invincibleImpactGraphicNames.AddList(original.m_invincibleImpactGraphicNames);
        }

        #region Package Methods

        /// <summary>
        /// Collects texture names this projectile needs into textures. visited guards against
        /// cycles and repeats: a projectile reached again through a spawn or effect chain returns
        /// at once.
        /// </summary>
        public override void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            if (visited.Contains(this))
            {
                return;
            }
            // Marking before recursing stops a projectile that spawns itself, directly or through
            // others, from recursing without end.
            visited.Add(this);

            // Handles this object through PackageAttribute; the impact-graphic lists, the effects
            // and the spawned data are added by the explicit calls that follow.
            PackageAttribute.GetTextureNames(this, textures, visited);
            GameDataManager.addListGraphics(m_organicImpactGraphicNames, textures, visited);
            GameDataManager.addListGraphics(m_plantImpactGraphicNames, textures, visited);
            GameDataManager.addListGraphics(m_woodImpactGraphicNames, textures, visited);
            GameDataManager.addListGraphics(m_stoneImpactGraphicNames, textures, visited);
            GameDataManager.addListGraphics(m_iceImpactGraphicNames, textures, visited);
            GameDataManager.addListGraphics(m_metalImpactGraphicNames, textures, visited);
            GameDataManager.addListGraphics(m_playerImpactGraphicNames, textures, visited);
            GameDataManager.addListGraphics(m_invincibleImpactGraphicNames, textures, visited);
            foreach (EffectData data in m_effects)
            {
                data.getTextureNames(textures, visited);
            }
            // A null spawn name means nothing is spawned, so there is nothing to look up.
            if (SpawnOnImpact != null)
            {
                GameDataManager.getTextureNames(m_spawnOnImpactType, SpawnOnImpact, textures, visited);
            }
            if (SpawnOnDetonate != null)
            {
                // SpawnOnDetonate is resolved with m_spawnOnImpactType as well, since this class
                // keeps no separate type for detonation spawns.
                GameDataManager.getTextureNames(m_spawnOnImpactType, SpawnOnDetonate, textures, visited);
            }
        }

        #endregion Package Methods

        #region XML Reading

        /// <summary>
        /// Reads a given XML file as ProjectileData's
        /// </summary>
        /// <param name="fileName">xml file to read as ProjectileData's</param>
        /// <returns>a list of the projectiles</returns>
        public static List<ProjectileData> readProjectileXml(string fileName)
        {
            // Results come out in file order, which also lets a later projectile inherit from an
            // earlier one through getData.
            List<ProjectileData> projectileDataList = new List<ProjectileData>();
            XmlTextReader reader = new XmlTextReader(CustomContentManager.ConvertWinPath(fileName));
            // A null resolver keeps the reader from resolving external resources such as DTDs
            // referenced by the file.
            reader.XmlResolver = null;

            ProjectileData projectileData = null;
            // Streams the file one node at a time. projectileData is the projectile being built;
            // it is null between Projectile elements, and child elements are written into it while
            // it is open.
            while (reader.Read())
            { 
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name.Equals("Projectile"))
                        {
                            // A new instance starts from constructor defaults; attributes are
                            // applied in document order, so their order matters for InheritFrom.
                            projectileData = new ProjectileData();
                            // Read before moving to the attributes, because IsEmptyElement reports
                            // false once the reader sits on an attribute. A self-closing
                            // Projectile emits no EndElement, so this flag is the only signal to
                            // finish it.
                            bool isEmptyProjectile = reader.IsEmptyElement;
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name.Equals("Name"))
                                {
                                    projectileData.m_name = reader.ReadContentAsCleanString();
                                }
                                else if (reader.Name.Equals("InheritFrom"))
                                {
                                    // InheritFrom overwrites every field with the parent's, so the
                                    // name is saved and restored. Any other attribute placed
                                    // before InheritFrom is lost, so overrides must follow it.
                                    // ClearEffects also only removes inherited effects when it
                                    // comes after InheritFrom.
                                    string currentName = projectileData.m_name;
                                    // The parent is looked up first in GameDataManager, then among
                                    // projectiles already finished in this file, so a parent
                                    // defined later in the same file is not found.
                                    ProjectileData parent = getData(reader.ReadContentAsCleanString(), projectileDataList);
                                    projectileData.Copy(parent);
                                    projectileData.m_name = currentName;
                                }
                                else if (reader.Name.Equals("ClearEffects"))
                                {
                                    projectileData.m_effects.Clear();
                                }
                                else if (reader.Name.Equals("Width"))
                                {
                                    // Width and Height set the two components of m_size
                                    // independently.
                                    projectileData.m_size.X = reader.ReadContentAsFloat();
                                }
                                else if (reader.Name.Equals("Height"))
                                {
                                    projectileData.m_size.Y = reader.ReadContentAsFloat();
                                }
                                else if (reader.Name.Equals("ImpactSound"))
                                {
                                    projectileData.ImpactSound = reader.ReadContentAsCleanString();
                                }
                                else if (reader.Name.Equals("Type"))
                                {
                                    // Parsed without regard to case; a name that matches no
                                    // ProjectileType makes Enum.Parse throw ArgumentException and
                                    // stops the load.
                                    projectileData.m_type = getProjectileType(reader.ReadContentAsCleanString());
                                }
                                else if (reader.Name.Equals("MaxAdjustRate"))
                                {
                                    // Angle attributes are authored in degrees and stored in
                                    // radians.
                                    projectileData.m_maxAdjustRate = Functions.degreesToRadians(reader.ReadContentAsFloat());
                                }
                                else if (reader.Name.Equals("SpinRate"))
                                {
                                    projectileData.m_spinRate = (float)Functions.degreesToRadians(reader.ReadContentAsFloat());
                                }
                                else if (reader.Name.Equals("ArcStart"))
                                {
                                    projectileData.ArcStart = (float)Functions.degreesToRadians(reader.ReadContentAsFloat());
                                }
                                else if (reader.Name.Equals("ArcEnd"))
                                {
                                    projectileData.ArcEnd = (float)Functions.degreesToRadians(reader.ReadContentAsFloat());
                                }
                                else if (reader.Name.Equals("ArcSize"))
                                {
                                    projectileData.ArcSize = (float)Functions.degreesToRadians(reader.ReadContentAsFloat());
                                }
                                else if (reader.Name.Equals("SpawnOnImpactType"))
                                {
                                    // Stored separately from the SpawnOnImpact name so
                                    // getTextureNames can look the spawned object up by type.
                                    projectileData.m_spawnOnImpactType = GameDataManager.getType(reader.ReadContentAsCleanString());
                                }
                                else
                                {
                                    // Every attribute without a case above is handed to
                                    // GameDataManager.setPropertyByName, with the reader
                                    // positioned on that attribute.
                                    GameDataManager.setPropertyByName(projectileData, reader);
                                }
                            }
                            // A self-closing Projectile has no children and no closing tag, so it
                            // is finished here exactly as the EndElement branch does.
                            if (isEmptyProjectile)
                            {
                                cleanupData(projectileData);
                                projectileDataList.Add(projectileData);
                                projectileData = null;
                            }
                        }
                        else if (reader.Name.Equals("Thing"))
                        {
                            // Replacing m_thingData with a new ThingData built from the current
                            // one means an object inherited through Copy is not changed when this
                            // projectile reads its own Thing settings.
                            projectileData.m_thingData = new ThingData(projectileData.m_thingData);
                            ThingData.read(projectileData.m_thingData, reader);
                        }
                        else if (reader.Name.Equals("Effect"))
                        {
                            // Effect elements found while no projectile is open are skipped.
                            if (projectileData != null)
                            {
                                EffectData effectData = new EffectData();
                                EffectData.read(effectData, reader);
                                projectileData.m_effects.Add(effectData);
                            }
                        }
                        else if (reader.Name.Equals("ImpactGraphic"))
                        {
                            // Material must appear before Name among the attributes. If Name comes
                            // first, material is still "None", no case matches, and the name is
                            // dropped. An unknown material is dropped the same way.
                            string material = "None";
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name.Equals("Material"))
                                {
                                    material = reader.ReadContentAsCleanString();
                                }
                                else if (reader.Name.Equals("Name"))
                                {
                                    // Only the exact upper-case names below are matched; "Metal"
                                    // would match no case.
                                    switch (material)
                                    {
                                        case "ORGANIC":
                                            projectileData.m_organicImpactGraphicNames.Add(reader.ReadContentAsCleanString());
                                            break;
                                        case "PLANT":
                                            projectileData.m_plantImpactGraphicNames.Add(reader.ReadContentAsCleanString());
                                            break;
                                        case "WOOD":
                                            projectileData.m_woodImpactGraphicNames.Add(reader.ReadContentAsCleanString());
                                            break;
                                        case "STONE":
                                            projectileData.m_stoneImpactGraphicNames.Add(reader.ReadContentAsCleanString());
                                            break;
                                        case "ICE":
                                            projectileData.m_iceImpactGraphicNames.Add(reader.ReadContentAsCleanString());
                                            break;
                                        case "METAL":
                                            projectileData.m_metalImpactGraphicNames.Add(reader.ReadContentAsCleanString());
                                            break;
                                        case "PLAYER":
                                            projectileData.m_playerImpactGraphicNames.Add(reader.ReadContentAsCleanString());
                                            break;
                                        case "INVINCIBLE":
                                            projectileData.m_invincibleImpactGraphicNames.Add(reader.ReadContentAsCleanString());
                                            break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Any other child element inside an open projectile is passed to
                            // setPropertyByName. Elements outside a projectile, such as the file's
                            // root, are skipped.
                            if (projectileData != null)
                            {
                                GameDataManager.setPropertyByName(projectileData, reader);
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // The closing tag ends the current projectile: its damage range is
                        // completed, it is appended, and the slot is cleared for the next one.
                        if (reader.Name.Equals("Projectile"))
                        {
                            cleanupData(projectileData);
                            projectileDataList.Add(projectileData);
                            projectileData = null;
                        }
                        break;
                    default:
                        break;
                }
            }
            // Closed only after the whole file has been read successfully.
            reader.Close();
            return projectileDataList;
        }

        /// <summary>
        /// Case-insensitive name lookup, so "lob_custom" yields LOB_CUSTOM; unknown names throw
        /// rather than fall back to a default.
        /// </summary>
        public static ProjectileType getProjectileType(string name) {
            return (ProjectileType)Enum.Parse(typeof(ProjectileType), name, true);
        }

        /// <summary>
        /// Compares ProjectileType values by their enum value, for use by hashed collections keyed
        /// on the type.
        /// </summary>
        public class ProjectileTypeEqualityComparer : IEqualityComparer<ProjectileType>
        {
            static ProjectileTypeEqualityComparer defaultInstance;

            /// <summary>
            /// A single shared instance is created lazily on first use and returned on every later
            /// call.
            /// </summary>
            public static ProjectileTypeEqualityComparer Default
            {
                get
                {
                    if (defaultInstance == null)
                    {
                        defaultInstance = new ProjectileTypeEqualityComparer();
                    }
                    return defaultInstance;
                }
            }

            /// <summary>
            /// Two values are equal only when they are the same enum member.
            /// </summary>
            public bool Equals(ProjectileType x, ProjectileType y)
            {
                return x == y;
            }

            public int GetHashCode(ProjectileType obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Given a name, retrieves a ProjectileData with same name.
        /// </summary>
        /// <param name="name">name to compare to ProjectileData names.</param>
        /// <param name="dataList">list of ProjectileDatas.</param>
        /// <returns>a ProjectileData that has the same name as the given name.</returns>
        private static ProjectileData getData(string name, List<ProjectileData> dataList)
        {
            // The global registry is checked first, so an already loaded projectile wins over one
            // of the same name earlier in this file. When neither has the name, the result is
            // null.
            ProjectileData data = GameDataManager.getProjectileData(name);
            if (data != null)
            {
                return data;
            }
            // A linear scan of the projectiles finished so far; when several share the name, the
            // first one in file order is returned.
            foreach (var projectileData in dataList)
            {
                if (projectileData.m_name == name)
                {
                    return projectileData;
                }
            }
            return null;
        }
        /// <summary>
        /// cleans up the given projectileData.
        /// </summary>
        /// <param name="projectileData">projectileData that needs to get cleaned up.</param>
        private static void cleanupData(ProjectileData projectileData)
        {            
            // Fills in a damage range left unset: Damage 10 with DamageLow 0 and DamageHigh 15
            // ends as 10 to 15. With Damage 0 both bounds stay as authored, even if they are 0.
            if (projectileData.Damage != 0)
            {
                if (projectileData.DamageLow == 0)
                {
                    projectileData.DamageLow = projectileData.Damage;
                }
                if (projectileData.DamageHigh == 0)
                {
                    projectileData.DamageHigh = projectileData.Damage;
                }
            }
        }

        #endregion XML Reading

        /// <summary>
        /// Activates an effect
        /// </summary>
        /// <param name="name">Name of effect to activate</param>
        public void activateEffect(string name)
        {
            // Every effect with the given name is activated, not only the first. The match is case
            // sensitive. Because Copy shares EffectData instances, a projectile inheriting from
            // this one sees the change too.
            foreach (EffectData data in m_effects)
            {
                if (data.m_name.Equals(name))
                {
                    data.Active = true;
                }
            }
        }

        /// <summary>
        /// Copies every field of this class one by one. m_size is a Vector2 and is copied by value,
        /// while m_thingData is copied by reference. A field added to the class must also be added
        /// here, or Copy and InheritFrom silently leave it at its default.
        /// </summary>
        protected void ProjectileDataShallowCopy(ProjectileData original)
        {
            this.m_thingData = original.m_thingData;
            this.m_size = original.m_size;
            this.Graphic = original.Graphic;
            this.PerfectChargeGraphic = original.PerfectChargeGraphic;
            this.DetonateGraphic = original.DetonateGraphic;
            this.HalfwayFx = original.HalfwayFx;
            this.HalfwayFx2 = original.HalfwayFx2;
            this.HalfwayFxShiftFraction = original.HalfwayFxShiftFraction;
            this.BounceFx = original.BounceFx;
            this.ImpactSound = original.ImpactSound;
            this.DeflectSound = original.DeflectSound;
            this.OrganicImpactSound = original.OrganicImpactSound;
            this.PlantImpactSound = original.PlantImpactSound;
            this.WoodImpactSound = original.WoodImpactSound;
            this.StoneImpactSound = original.StoneImpactSound;
            this.IceImpactSound = original.IceImpactSound;
            this.HumanoidImpactSound = original.HumanoidImpactSound;
            this.MetalImpactSound = original.MetalImpactSound;
            this.InvincibleImpactSound = original.InvincibleImpactSound;
            this.DissolveVictimDuration = original.DissolveVictimDuration;
            this.KillFx = original.KillFx;
            this.KillSound = original.KillSound;
            this.TriggerHitSound = original.TriggerHitSound;
            this.HomingAllegiance = original.HomingAllegiance;
            this.SpeedVariance = original.SpeedVariance;
            this.MinVictimHealthToPause = original.MinVictimHealthToPause;
            this.ImpactPauseFrames = original.ImpactPauseFrames;
            this.ImpactPauseOwnerFrames = original.ImpactPauseOwnerFrames;
            this.ImpactFilterOpacity = original.ImpactFilterOpacity;
            this.ImpactFilterDuration = original.ImpactFilterDuration;
            this.ImpactRumbleIntensity = original.ImpactRumbleIntensity;
            this.ImpactRumbleDuration = original.ImpactRumbleDuration;
            this.DeflectRumbleIntensity = original.DeflectRumbleIntensity;
            this.DeflectRumbleDuration = original.DeflectRumbleDuration;
            this.CounterRumbleIntensity = original.CounterRumbleIntensity;
            this.CounterRumbleDuration = original.CounterRumbleDuration;
            this.DetonateRumbleIntensity = original.DetonateRumbleIntensity;
            this.DetonateRumbleDuration = original.DetonateRumbleDuration;
            this.DetonateScreenShakeSpeed = original.DetonateScreenShakeSpeed;
            this.MaxVictimZ = original.MaxVictimZ;
            this.ImmunityDuration = original.ImmunityDuration;
            this.LobFallSound = original.LobFallSound;
            this.LobFallSoundThresholdZ = original.LobFallSoundThresholdZ;
            this.CheckForImpact = original.CheckForImpact;
            this.NumGraphics = original.NumGraphics;
            this.DetonateSound = original.DetonateSound;
            this.BeamDrawTime = original.BeamDrawTime;
            this.m_type = original.m_type;
            this.Damage = original.Damage;
            this.DamageLow = original.DamageLow;
            this.DamageHigh = original.DamageHigh;
            this.DamageRadius = original.DamageRadius;
            this.RequireHitCenter = original.RequireHitCenter;
            this.CriticalHitChance = original.CriticalHitChance;
            this.CriticalHitMultiplier = original.CriticalHitMultiplier;
            this.CanCrit = original.CanCrit;
            this.CriticalSound = original.CriticalSound;
            this.CriticalIcon = original.CriticalIcon;
            this.CriticalFx = original.CriticalFx;
            this.CriticalPauseFrames = original.CriticalPauseFrames;
            this.IgnoreArmor = original.IgnoreArmor;
            this.ShieldDamageMultiplier = original.ShieldDamageMultiplier;
            this.DamageFalloff = original.DamageFalloff;
            this.HealFraction = original.HealFraction;
            this.AffectsFriends = original.AffectsFriends;
            this.AffectsEnemies = original.AffectsEnemies;
            this.AffectsSelf = original.AffectsSelf;
            this.SelfDamageMultiplier = original.SelfDamageMultiplier;
            this.Range = original.Range;
            this.MinRange = original.MinRange;
            this.Speed = original.Speed;
            this.MaxSpeed = original.MaxSpeed;
            this.Acceleration = original.Acceleration;
            this.m_maxAdjustRate = original.m_maxAdjustRate;
            this.m_spinRate = original.m_spinRate;
            this.FadeTime = original.FadeTime;
            this.NumBounces = original.NumBounces;
            this.NumJumps = original.NumJumps;
            this.NumPenetrations = original.NumPenetrations;
            this.CanBeReflected = original.CanBeReflected;
            this.BounceSpeedMultiplier = original.BounceSpeedMultiplier;
            this.StartDelay = original.StartDelay;
            this.ArcStart = original.ArcStart;
            this.ArcEnd = original.ArcEnd;
            this.ArcSize = original.ArcSize;
            this.Fuse = original.Fuse;
            this.FuseStartFade = original.FuseStartFade;
            this.ProximityTrigger = original.ProximityTrigger;
            this.ProximityFuse = original.ProximityFuse;
            this.TripProximityTriggers = original.TripProximityTriggers;
            this.FuseThoughtBubble = original.FuseThoughtBubble;
            this.TrippedGraphic = original.TrippedGraphic;
            this.DescentGraphic = original.DescentGraphic;
            this.SpawnOnImpact = original.SpawnOnImpact;
            this.m_spawnOnImpactType = original.m_spawnOnImpactType;
            this.SpawnOnImpactNum = original.SpawnOnImpactNum;
            this.SpawnCap = original.SpawnCap;
            this.SpawnsKeepAngle = original.SpawnsKeepAngle;
            this.SpawnSnapToNearestAngle = original.SpawnSnapToNearestAngle;
            this.SpawnOnKill = original.SpawnOnKill;
            this.SpawnOnKillDamageThreshold = original.SpawnOnKillDamageThreshold;
            this.SpawnOnDetonate = original.SpawnOnDetonate;
            this.SpawnOffsetY = original.SpawnOffsetY;
            this.SpawnDamageField = original.SpawnDamageField;
            this.AttachedDamageField = original.AttachedDamageField;
            this.Sticky = original.Sticky;
            this.RemoteDetonate = original.RemoteDetonate;
            this.SpawnAtVictimLocation = original.SpawnAtVictimLocation;
            this.DetonateAtVictimLocation = original.DetonateAtVictimLocation;
            this.ScreenShakeSpeed = original.ScreenShakeSpeed;
            this.TravelZoom = original.TravelZoom;
            this.GhostInterval = original.GhostInterval;
            this.GhostDuration = original.GhostDuration;
            this.ImpactVelocity = original.ImpactVelocity;
            this.ImpactAcceleration = original.ImpactAcceleration;
            this.ImpactUpwardVelocity = original.ImpactUpwardVelocity;
            this.ImpactVelocityFalloff = original.ImpactVelocityFalloff;
            this.LeadFactor = original.LeadFactor;
            this.Gravity = original.Gravity;
            this.AutoAdjustForTarget = original.AutoAdjustForTarget;
            this.SkyTime = original.SkyTime;
            this.SkipAscent = original.SkipAscent;
            this.DescentStartZ = original.DescentStartZ;
            this.DrawShadow = original.DrawShadow;
            this.KnockDownTerrain = original.KnockDownTerrain;
            this.IgnoreFireAngle = original.IgnoreFireAngle;
            this.IgnoreImmobileTargets = original.IgnoreImmobileTargets;
            this.IgnoreTargetsOverPits = original.IgnoreTargetsOverPits;
            this.AllEffectsProcChance = original.AllEffectsProcChance;
            this.ClearOnAttackEffects = original.ClearOnAttackEffects;
            this.MoveWithTerrain = original.MoveWithTerrain;
        }
    }
}
