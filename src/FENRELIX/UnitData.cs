/*
 * Describes a unit type loaded from an XML definition file. It covers movement, combat, AI, visual
 * and player-only settings, plus lists of weapons, upgrades, experience thresholds and slaves.
 * readUnitXml walks the file node by node. Each Npc element starts a new UnitData, and the child
 * elements after it fill that same object until the next Npc appears. Inheritance copies an
 * already known unit through the copy constructor, which sets defaults and then calls Copy. Copy
 * shares most reference-typed members with the parent but gives the four lists their own contents.
 * getTextureNames and getMaxRange read the finished data back, looking weapons and projectiles up
 * through GameDataManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
	/// <summary>
	/// Builds on GameData, from which m_name and GameDataShallowCopy are used here; several setters
	/// are public, so instances stay changeable after loading.
	/// </summary>
	public class UnitData : GameData
	{
        /// <summary>
        /// Not shared with a parent: Copy copies into this instance's own LifeData instead of
        /// taking the parent's reference, so Life elements can be read straight into it.
        /// </summary>
        public LifeData m_lifeData = new LifeData();
        /// <summary>
        /// UnitDataShallowCopy assigns this by reference, so an inheriting unit starts out sharing
        /// its parent's ThingData. The reader clones it before applying Thing or Interact elements,
        /// which leaves the parent untouched.
        /// </summary>
        public ThingData m_thingData = new ThingData();

        //it is most likely invalid to have multiple weapons
        //i cannot even think of a use case where this would be desireable
		public List<string> m_weaponNames = new List<string>();
        /// <summary>
        /// Shared by reference with the parent after inheritance. A TargetAI element replaces it
        /// with a new object, and SortType elements add heuristics to the most recently read
        /// TargetAI in the file.
        /// </summary>
        public TargetAIData m_targetAIData;
        /// <summary>
        /// Filled by a unit's first MoveAI element; the second goes to m_moveAiTargetData and any
        /// further ones are dropped. A unit that inherits both slots ignores its own MoveAI
        /// elements unless the ClearAI attribute nulled them first.
        /// </summary>
        public MoveAIData m_moveAiNoTargetData;
        public MoveAIData m_moveAiTargetData;
        public AttackAIData m_attackAIData;
        /// <summary>
        /// readUnitXml reads no slave elements itself; an inheriting unit receives its parent's
        /// entries through Copy.
        /// </summary>
        public List<SlaveData> m_slaveData = new List<SlaveData>();
        /// <summary>
        /// Kill counts from the Kills attribute of ExperienceLevel elements, in file order and
        /// appended after any inherited entries.
        /// </summary>
        public List<int> ExperienceLevels = new List<int>();
        

        public bool PlayerControlled { get; protected set; }
        public bool PlayerOwned { get; protected set; }
        public bool DisplayInEditor { get; protected set; }
        /// <summary>
        /// readUnitXml sets this to the definition file's name without extension. An inheriting
        /// unit keeps its own value even when the parent came from another file.
        /// </summary>
        public string Organization { get; protected set; }
        [Package]
        public string MoveGraphic { get; protected set; }
        [Package]
        public string RotateGraphic { get; protected set; }
        [Package]
        public string WalkLegs { get; protected set; }
        [Package]
        public string StrafeLegs { get; protected set; }
        [Package]
        public string StunGraphicName { get; set; }
        [Package]
        public string StunFxName { get; set; }
        
        [Package]
        public string InactiveGraphic { get; set; }
        [Package]
        public string NoTerrainIdleGraphic { get; protected set; }
        public string CustomPackage { get; protected set; }
        public float Speed { get; set; } //HACK: needs to be settable
        /// <summary>
        /// Radians. The RotationSpeed XML attribute is given in degrees and converted on read, so
        /// 180 becomes about 3.1416; the constructor default of 99999 is not converted.
        /// </summary>
        public double RotationSpeed { get; set; }
        public float SpeedVariance { get; protected set; }
        public bool Flyer { get; protected set; }
        public bool AllowFall { get; protected set; }
        public bool CollideWithObstacles { get; protected set; }
        public bool CollideWithUnits { get; protected set; }
        public float BackpedalSpeedModifier { get; protected set; }
        public bool SilentObstacleCollision { get; protected set; }
        public bool SpawnFacingPlayer { get; protected set; }
        public bool SpawnAtRandomAngle { get; protected set; }

        //Can be null
        [Package(GameData.Type.WEAPON)]
        public string OnHitWeapon { get; set; }
        public float OnHitWeaponHealthFraction { get; protected set; }
        //Can be null
        [Package(GameData.Type.WEAPON)]
        public string OnDeathWeapon { get; set; }
        [Package(GameData.Type.WEAPON)]
        public string OnTouchdownWeapon { get; protected set; }
        [Package(GameData.Type.WEAPON)]
        public string OnBlockWeapon { get; protected set; }
        [Package(GameData.Type.WEAPON)]
        public string OnRangedBlockWeapon { get; protected set; }
        [Package(GameData.Type.WEAPON)]
        public string OnCounterWeapon { get; protected set; }
        [Package(GameData.Type.WEAPON)]
        public string OnRangedCounterWeapon { get; protected set; }
        [Package(GameData.Type.WEAPON)]
        public string OnStunWeapon { get; protected set; }
        [Package(GameData.Type.WEAPON)]
        public string CollisionWeapon { get; set; }
        [Package(GameData.Type.WEAPON)]
        public string FacedByTargetWeapon { get; protected set; }
        [Package(GameData.Type.WEAPON)]
        public string LastStandWeapon { get; protected set; }
        [Package(GameData.Type.WEAPON)]
        public string OnKillWeapon { get; set; }
        public bool RequireLoS { get; protected set; }
        public float VisionRange { get; set; }
        public int ScoreValue { get; set; }
        public float ScoreValueMultiplier { get; set; }//Used when ScoreValue isn't supplied
        public bool IgnoreMapXpSetting { get; set; }

        public float PhaseInTimeMin { get; protected set; }
        public float PhaseInTimeMax { get; protected set; }
        [Package]
        public string PhaseInGraphic { get; protected set; }
        [Package]
        public string PhaseInFx { get; protected set; }
        public float PhaseInRumble { get; protected set; }
        public string PhaseInSound { get; protected set; }
        public string PhaseInEndSound { get; protected set; }
        public float WobbleDistance { get; protected set; }
        public float WobbleSpeed { get; protected set; }
        public bool OnlyWobbleWhileMoving { get; protected set; }
        public bool NoWobbleWhileAttacking { get; protected set; }

        public bool ImmuneToStun { get; set; }
        public bool ImmuneToDoTs { get; protected set; }
        public float DamageOutputMultiplier { get; set; }

        /// <summary>
        /// Ạmount of damage dealt healed, as a percent of damage the unit deals
        /// </summary>
        public float LifeSteal { get; set; }
        /// <summary>
        /// Minimum time between successive lifesteal happeneings in seconds
        /// Default is zero, meaning no minimum interval
        /// </summary>
        public float LifeStealMinInterval { get; protected set; }
        /// <summary>
        /// Percent chance of dealing a critical hit, goes from zero to one
        /// </summary>
        public float CritAddition { get; set; }
        public float FullHealthCritAddition { get; set; }
        public float ObstacleDamageMultiplier { get; set; }

        //Weather this enemy can damage other enemies or follow AI logic regarding bounty targets
        public bool IgnoreTargetCollision { get; protected set; }
        public bool DormantOnDeath { get; protected set; }
        public bool RemoveOnIdleAfterDormant { get; protected set; }
        public float AlertFriendsOnDeathDistance { get; protected set; }
        public float ScatterFriendsOnDeathForDuration { get; protected set; }
        public float KillSpawnsOnDeathInterval { get; protected set; }

        /// <summary>
        /// Defines how distance a unit will be attracted by a piece of loot
        /// </summary>
        public float LootMagnetism { get; set; }
        public AttachedAnimDef AttachedAnim { get; protected set; }
        public bool DrawShadow { get; protected set; }
        /// <summary>
        /// Within this class, only the constructor (true) and UnitDataShallowCopy assign it.
        /// </summary>
        public bool CheckShadow { get; private set; }
        public PlayerUnitData PlayerUnitData { get; protected set; }

        //Only applys to melee weapons
        public float PerfectChargeBonus { get; protected set; }
        [Package]
        public string ChargeFx { get; protected set; }
        public float ChargeRumble { get; protected set; }
        public float PostPhaseInDisable { get; protected set; }
        public float GuranteeCritHealthFraction { get; set; }
        public string AnimToFireTouchdownWeapon { get; protected set; }
        [Package]
        public string ReloadingIcon { get; protected set; }
        [Package]
        public string CounterIcon { get; protected set; }
        [Package]
        public string PowerShotIcon { get; protected set; }
        [Package]
        public string LevelUpIcon { get; protected set; }
        [Package]
        public string LivesIcon { get; protected set; }
        [Package]
        public string ExploreIcon { get; protected set; }
        [Package]
        public string FullHealthIcon { get; protected set; }
        [Package]
        public string GuranteedCritIcon { get; protected set; }
        [Package]
        public string BlockFx { get; protected set; }
        [Package]
        public string FriendlyFx { get; protected set; }
        [Package]
        public string FallPenaltyFx { get; set; }
        [Package]
        public string BreathFx { get; set; }
        public float BreathOffset { get; set; }
        public float RotationGhostDuration { get; set; }

        //Player specific
        public List<UpgradeData> Upgrades { get; protected set; }
        [Package]
        public string RandomAimScanGraphic { get; protected set; }
        public string PickupWeapon { get; set; }

		/// <summary>
		/// Sets the defaults every unit starts from, including ones that Copy overwrites in the
		/// copy constructor. Members not set here keep their type's zero, false or null.
		/// </summary>
		public UnitData(string organization)
		{
            Organization = organization;
            DisplayInEditor = true;
            m_thingData = new ThingData();
            m_lifeData = new LifeData();
            RequireLoS = true;
            IgnoreTargetCollision = true;
            VisionRange = float.MaxValue;
            RotationSpeed = 99999.0;
            DamageOutputMultiplier = 1.0f;
            ObstacleDamageMultiplier = 1.0f;
            CollideWithUnits = true;
            CollideWithObstacles = true;
            PerfectChargeBonus = 1.0f;
            SpawnFacingPlayer = true;
            FriendlyFx = "HeartBubbles";

            StunFxName = "StunIndicator";
            OnHitWeaponHealthFraction = 1.0f;
            ScoreValueMultiplier = 1.0f;
            Upgrades = new List<UpgradeData>();
            BreathOffset = 75.0f;

            CheckShadow = true;
            AllowFall = true;
		}


        /// <summary>
        /// Copy constructor
        /// </summary>
        public UnitData(UnitData original) : this(original.Organization)
        {
            // The chained constructor has already set the defaults, so Copy overwrites them with
            // the original's values. Organization is passed only because that constructor needs
            // it; Copy sets it again.
            Copy(original);
        }

        /// <summary>
        /// The two shallow copies assign fields. Each list is emptied before being refilled, so
        /// calling Copy again on the same object does not append duplicates.
        /// </summary>
        public void Copy(UnitData original)
        {
            GameDataShallowCopy(original);
            UnitDataShallowCopy(original);
            m_lifeData.Copy(original.m_lifeData);

            ExperienceLevels.Clear();
            ExperienceLevels.AddList(original.ExperienceLevels);

            m_weaponNames.Clear();
            m_weaponNames.AddList(original.m_weaponNames);

            Upgrades.Clear();
            Upgrades.AddList(original.Upgrades);

            m_slaveData.Clear();
            m_slaveData.AddList(original.m_slaveData);
        }

		/// <summary>
		/// Returns the units in the order of their Npc elements. The parser does not track nesting:
		/// a child element such as Life or Weapon goes to whichever Npc came last. One that appears
		/// before any Npc throws a NullReferenceException on the null unitData. Nulling XmlResolver
		/// keeps the reader from resolving external resources.
		/// </summary>
		public static List<UnitData> readUnitXml(string fileName)
		{
            string organization = Path.GetFileNameWithoutExtension(fileName);
			List<UnitData> retVal = new List<UnitData>();
            XmlTextReader reader = new XmlTextReader(fileName);
            reader.XmlResolver = null;
            // Kept across Npc elements so that later SortType elements can find it.
            TargetAIData targetData = null;
            UnitData unitData = null;
            while(reader.Read()) 
			{
				switch (reader.NodeType)
				{
                    case XmlNodeType.Element:
                        if (reader.Name.Equals("Npc"))
                        {
                            unitData = new UnitData(organization);
                            // Attributes are handled in document order, which matters for
                            // InheritFrom. It replaces unitData with a copy of the parent, so
                            // attributes set before it are lost, except Name, the editor flag and
                            // Organization. Attributes after it override the inherited values.
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name.Equals("Name"))
                                {
                                    unitData.m_name = reader.ReadContentAsCleanString();
                                }
                                else if (reader.Name.Equals("InheritFrom"))
                                {
                                    // These three are saved because the copy constructor
                                    // overwrites them with the parent's values.
                                    string name = unitData.m_name;
                                    bool editor = unitData.DisplayInEditor;
                                    string org = unitData.Organization;

                                    // getData returns null for an unknown parent name, and the
                                    // copy constructor then throws a NullReferenceException when
                                    // it reads Organization.
                                    unitData = new UnitData(getData(reader.ReadContentAsCleanString(), retVal));
                                    unitData.m_name = name;
                                    unitData.DisplayInEditor = editor;
                                    unitData.Organization = org;
                                }                                
                                else if (reader.Name.Equals("ClearWeapons"))
                                {
                                    unitData.m_weaponNames.Clear();
                                }
                                else if (reader.Name.Equals("ClearUpgrades"))
                                {
                                    unitData.Upgrades.Clear();
                                }
                                else if (reader.Name.Equals("ClearUpgrade"))
                                {
                                    // Removes only the first upgrade with this name. The break
                                    // also ends the loop before the removal can invalidate the
                                    // foreach enumerator.
                                    string upgradeName = reader.ReadContentAsString();
                                    foreach (UpgradeData data in unitData.Upgrades)
                                    {
                                        if (data.m_name == upgradeName)
                                        {
                                            unitData.Upgrades.Remove(data);
                                            break;
                                        }
                                    }
                                }
                                else if (reader.Name.Equals("ClearAI"))
                                {
                                    // Dropping all four AI objects frees both move slots, so this
                                    // unit's own MoveAI elements can fill them.
                                    unitData.m_targetAIData = null;
                                    unitData.m_moveAiNoTargetData = null;
                                    unitData.m_moveAiTargetData = null;
                                    unitData.m_attackAIData = null;
                                }
                                else if (reader.Name.Equals("ClearTargetAI"))
                                {
                                    unitData.m_targetAIData = null;
                                }
                                else if (reader.Name.Equals("RotationSpeed"))
                                {
                                    unitData.RotationSpeed = Functions.degreesToRadians(reader.ReadContentAsDouble());
                                }
                                else
                                {
                                    GameDataManager.setPropertyByName(unitData, reader);
                                }
                            }
                            // Added before its child elements are read; the list holds the
                            // reference, so those children still land in this entry.
                            retVal.Add(unitData);
                        }
                        else if (reader.Name.Equals("Life"))
                        {
                            // Read into this unit's own LifeData, which Copy filled from the
                            // parent, instead of a fresh one.
                            LifeData.read(unitData.m_lifeData, reader);
                        }
                        else if (reader.Name.Equals("Thing"))
                        {
                            // Cloned first because an inherited m_thingData is the parent's
                            // object; reading into it directly would also change the parent.
                            unitData.m_thingData = new ThingData(unitData.m_thingData);
                            ThingData.read(unitData.m_thingData, reader);
                        }
                        else if (reader.Name.Equals("Interact"))
                        {
                            unitData.m_thingData = new ThingData(unitData.m_thingData);
                            ThingData.readInteract(unitData.m_thingData, reader);
                        }
                        else if (reader.Name.Equals("Upgrade"))
                        {
                            // Appended after inherited upgrades; to drop inherited ones,
                            // ClearUpgrades or ClearUpgrade must appear on the Npc element.
                            UpgradeData upgradeData = new UpgradeData();
                            UpgradeData.read(upgradeData, reader);
                            unitData.Upgrades.Add(upgradeData);
                        }
                        else if (reader.Name.Equals("ExperienceLevel"))
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name.Equals("Kills"))
                                {
                                    unitData.ExperienceLevels.Add(reader.ReadContentAsInt());
                                }
                            }
                        }
                        else if (reader.Name.Equals("Weapon"))
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name.Equals("Name"))
                                {
                                    // Appended after inherited weapons; getMaxRange looks only at
                                    // the first entry of the list.
                                    unitData.m_weaponNames.Add(reader.ReadContentAsCleanString());
                                }
                            }
                        }
                        else if (reader.Name.Equals("TargetAI"))
                        {
                            // A fresh object for each TargetAI, so target data shared with a
                            // parent is not altered.
                            TargetAIData tData = new TargetAIData();
                            while (reader.MoveToNextAttribute())
                            {
                                GameDataManager.setPropertyByName(tData, reader);
                            }
                            targetData = tData;
                            unitData.m_targetAIData = tData;
                        }
                        else if (reader.Name.Equals("SortType"))
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name.Equals("Heuristic"))
                                {
                                    // Heuristic names match without regard to case. An unknown
                                    // name throws ArgumentException, and a SortType with no
                                    // earlier TargetAI in the file throws on the null targetData.
                                    SortType sortType = (SortType)System.Enum.Parse(typeof(SortType), reader.ReadContentAsCleanString(), true);
                                    targetData.m_sortTypes.Add(sortType);
                                }
                            }
                        }
                        else if (reader.Name.Equals("MoveAI"))
                        {
                            if (unitData.m_moveAiNoTargetData == null)
                            {
                                unitData.m_moveAiNoTargetData = new MoveAIData();
                                MoveAIData.read(unitData.m_moveAiNoTargetData, reader);
                            }
                            else if (unitData.m_moveAiTargetData == null)
                            {
                                unitData.m_moveAiTargetData = new MoveAIData();
                                MoveAIData.read(unitData.m_moveAiTargetData, reader);
                            }
                        }
                        else if (reader.Name.Equals("AttackAI"))
                        {
                            // Each AttackAI builds a new object, so only the last one in a unit
                            // counts and an inherited one is never changed.
                            unitData.m_attackAIData = new AttackAIData();
                            AttackAIData.read(unitData.m_attackAIData, reader);
                        }
                        else if (reader.Name.Equals("PlayerUnitData"))
                        {
                            // Replaces the PlayerUnitData shared with the parent instead of
                            // reading into it.
                            unitData.PlayerUnitData = new PlayerUnitData();
                            PlayerUnitData.read(unitData.PlayerUnitData, reader);
                        }
                        break;
                    case XmlNodeType.Text:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    case XmlNodeType.Document:
                        break;
                    default:
                        break;
                }
			}

			reader.Close();
			return retVal;
		}

        /// <summary>
        /// Looks in GameDataManager first, then among units already read from this file in order. A
        /// unit registered there wins over a same-named one earlier in the file, and null comes
        /// back when neither has it. Units later in the file are not yet in dataList, so a parent
        /// must come before its child.
        /// </summary>
        private static UnitData getData(string name, List<UnitData> dataList)
        {
            UnitData data = GameDataManager.getUnitData(name);
            if (data != null)
            {
                return data;
            }

            foreach (UnitData otherData in dataList)
            {
                if (otherData.m_name == name)
                {
                    return otherData;
                }
            }
            return null;
        }

        public override string getGraphicName()
        {
            return m_thingData.Graphic;
        }

        public override ThingData getThingData()
        {
            return m_thingData;
        }

        /// <summary>
        /// Uses only the first weapon, returning its projectile's Range; a unit with no weapons
        /// reports 0.
        /// </summary>
        public float getMaxRange()
        {
            if (m_weaponNames.Count == 0)
            {
                return 0.0f;
            }

            return GameDataManager.getProjectileData(GameDataManager.getWeaponData(m_weaponNames[0]).Projectile).Range;
        }

        /// <summary>
        /// Marks this object visited before recursing, so shared or circular references are walked
        /// once. Gathers textures from this object's own properties, its attached animation and
        /// each weapon.
        /// </summary>
        public override void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            if (visited.Contains(this))
            {
                return;
            }
            visited.Add(this);

            PackageAttribute.GetTextureNames(this, textures, visited);
            GameDataManager.getTextureNames(AttachedAnim.Name, textures, visited);

            foreach (string weaponName in m_weaponNames)
            {
                GameDataManager.getTextureNames(GameData.Type.WEAPON, weaponName, textures, visited);
            }
        }

        /// <summary>
        /// Reference-typed members (m_thingData, the four AI objects, AttachedAnim, PlayerUnitData)
        /// are assigned rather than cloned, so the copy shares them with the original. m_lifeData
        /// and the lists are left to Copy.
        /// </summary>
        protected void UnitDataShallowCopy(UnitData original)
        {
            m_thingData = original.m_thingData;
            PlayerControlled = original.PlayerControlled;
            PlayerOwned = original.PlayerOwned;
            DisplayInEditor = original.DisplayInEditor;
            Organization = original.Organization;
            MoveGraphic = original.MoveGraphic;
            RotateGraphic = original.RotateGraphic;
            WalkLegs = original.WalkLegs;
            StrafeLegs = original.StrafeLegs;
            StunGraphicName = original.StunGraphicName;
            StunFxName = original.StunFxName;
            InactiveGraphic = original.InactiveGraphic;
            NoTerrainIdleGraphic = original.NoTerrainIdleGraphic;
            CustomPackage = original.CustomPackage;
            Speed = original.Speed;
            RotationSpeed = original.RotationSpeed;
            SpeedVariance = original.SpeedVariance;
            Flyer = original.Flyer;
            AllowFall = original.AllowFall;
            CollideWithObstacles = original.CollideWithObstacles;
            CollideWithUnits = original.CollideWithUnits;
            BackpedalSpeedModifier = original.BackpedalSpeedModifier;
            SilentObstacleCollision = original.SilentObstacleCollision;
            SpawnFacingPlayer = original.SpawnFacingPlayer;
            SpawnAtRandomAngle = original.SpawnAtRandomAngle;
            OnHitWeapon = original.OnHitWeapon;
            OnHitWeaponHealthFraction = original.OnHitWeaponHealthFraction;
            OnDeathWeapon = original.OnDeathWeapon;
            OnTouchdownWeapon = original.OnTouchdownWeapon;
            OnBlockWeapon = original.OnBlockWeapon;
            OnRangedBlockWeapon = original.OnRangedBlockWeapon;
            OnCounterWeapon = original.OnCounterWeapon;
            OnRangedCounterWeapon = original.OnRangedCounterWeapon;
            OnStunWeapon = original.OnStunWeapon;
            CollisionWeapon = original.CollisionWeapon;
            FacedByTargetWeapon = original.FacedByTargetWeapon;
            LastStandWeapon = original.LastStandWeapon;
            OnKillWeapon = original.OnKillWeapon;
            RequireLoS = original.RequireLoS;
            VisionRange = original.VisionRange;
            m_targetAIData = original.m_targetAIData;
            m_moveAiNoTargetData = original.m_moveAiNoTargetData;
            m_moveAiTargetData = original.m_moveAiTargetData;
            m_attackAIData = original.m_attackAIData;
            ScoreValue = original.ScoreValue;
            ScoreValueMultiplier = original.ScoreValueMultiplier;
            IgnoreMapXpSetting = original.IgnoreMapXpSetting;
            PhaseInTimeMin = original.PhaseInTimeMin;
            PhaseInTimeMax = original.PhaseInTimeMax;
            PhaseInGraphic = original.PhaseInGraphic;
            PhaseInFx = original.PhaseInFx;
            PhaseInRumble = original.PhaseInRumble;
            PhaseInSound = original.PhaseInSound;
            PhaseInEndSound = original.PhaseInEndSound;
            WobbleDistance = original.WobbleDistance;
            WobbleSpeed = original.WobbleSpeed;
            OnlyWobbleWhileMoving = original.OnlyWobbleWhileMoving;
            NoWobbleWhileAttacking = original.NoWobbleWhileAttacking;
            ImmuneToStun = original.ImmuneToStun;
            ImmuneToDoTs = original.ImmuneToDoTs;
            DamageOutputMultiplier = original.DamageOutputMultiplier;
            LifeSteal = original.LifeSteal;
            LifeStealMinInterval = original.LifeStealMinInterval;
            CritAddition = original.CritAddition;
            FullHealthCritAddition = original.FullHealthCritAddition;
            ObstacleDamageMultiplier = original.ObstacleDamageMultiplier;
            IgnoreTargetCollision = original.IgnoreTargetCollision;
            DormantOnDeath = original.DormantOnDeath;
            RemoveOnIdleAfterDormant = original.RemoveOnIdleAfterDormant;
            AlertFriendsOnDeathDistance = original.AlertFriendsOnDeathDistance;
            ScatterFriendsOnDeathForDuration = original.ScatterFriendsOnDeathForDuration;
            KillSpawnsOnDeathInterval = original.KillSpawnsOnDeathInterval;
            LootMagnetism = original.LootMagnetism;
            AttachedAnim = original.AttachedAnim;
            DrawShadow = original.DrawShadow;
            CheckShadow = original.CheckShadow;
            PlayerUnitData = original.PlayerUnitData;
            PerfectChargeBonus = original.PerfectChargeBonus;
            ChargeFx = original.ChargeFx;
            ChargeRumble = original.ChargeRumble;
            PostPhaseInDisable = original.PostPhaseInDisable;
            GuranteeCritHealthFraction = original.GuranteeCritHealthFraction;
            AnimToFireTouchdownWeapon = original.AnimToFireTouchdownWeapon;
            ReloadingIcon = original.ReloadingIcon;
            CounterIcon = original.CounterIcon;
            PowerShotIcon = original.PowerShotIcon;
            LevelUpIcon = original.LevelUpIcon;
            LivesIcon = original.LivesIcon;
            ExploreIcon = original.ExploreIcon;
            FullHealthIcon = original.FullHealthIcon;
            GuranteedCritIcon = original.GuranteedCritIcon;
            BlockFx = original.BlockFx;
            FriendlyFx = original.FriendlyFx;
            FallPenaltyFx = original.FallPenaltyFx;
            BreathFx = original.BreathFx;
            BreathOffset = original.BreathOffset;
            RotationGhostDuration = original.RotationGhostDuration;
            RandomAimScanGraphic = original.RandomAimScanGraphic;
            PickupWeapon = original.PickupWeapon;
        }
	}
}
