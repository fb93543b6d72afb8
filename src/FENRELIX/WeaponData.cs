/*
 * Defines the data for one weapon type, a parsed list of those weapons from an XML file, and the
 * copy logic that duplicates a definition. readWeaponXml reads the file as a stream: each Weapon
 * element creates a new WeaponData and applies its attributes in order, where InheritFrom copies a
 * weapon found through GameDataManager or defined earlier in the same file. Child elements such as
 * Effect, Spawn, RandomProjectile, BarrelOffset and Upgrade append to the weapon still open, and
 * postRead runs when the weapon closes. Copying runs in three steps: the GameData fields, then
 * every scalar property through WeaponDataShallowCopy, then the lists are cleared and refilled.
 * getTextureNames collects texture names from the weapon, its effects and its random projectiles,
 * using a visited set so nothing is walked twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    using FENRELIX.Code;
    using static FENRELIX.Code.Combat.Weapon;
    using FENRELIX.Code.Helpers;

    /*
     * WARNING warning WARNING base class copy (and ideally constructor) needs to be updated whenever you add any properties!
     */
    public class WeaponData : GameData
    {
        #region Properties
        /// <summary>
        /// Set from the Type attribute in readWeaponXml and carried over by WeaponDataShallowCopy.
        /// </summary>
        public string m_type;

        /// <summary>
        /// Defaults to PRIMARY in the parameterless constructor; the two-argument copy constructor
        /// replaces it after copying everything else.
        /// </summary>
        public SlotType SlotType { get; set; }

        public int Cost { get; protected set; }

        [Package]
        public string Icon { get; protected set; }

        [Package]
        public string AmmoIcon { get; protected set; }

        public int AmmIconPipsPerRow { get; protected set; }

        public float AmmoIconSpacing { get; protected set; }

        public bool DimMissingAmmo { get; protected set; }

        public float FlashMissingAmmoFraction { get; protected set; }

        [Package]
        public string Graphic { get; set; }

        [Package]
        public string AlternateGraphic { get; protected set; }

        [Package]
        public string FireGraphic { get; protected set; }

        [Package]
        public string TriggerReleaseGraphic { get; protected set; }

        [Package]
        public string FireFxB { get; protected set; }

        [Package]
        public string ClipStartFx { get; protected set; }

        public float FireFxShift { get; protected set; }

        [Package]
        public string IdleGraphic { get; protected set; }

        public string FireSound { get; protected set; }

        public string FireSound2 { get; protected set; }

        public string ClipStartSound { get; protected set; } // Sound that plays when the magazine begins to refill

        public bool PlayFireSoundForPausedProjectiles { get; protected set; } // override in WeaponData for the projectile fire sound to still play for paused projectiles

        public bool StopFireSoundOnRelease { get; protected set; }

        public float Cooldown { get; set; }

        public float CooldownMin { get; protected set; }

        public float CooldownMax { get; protected set; }

        public int ClipSize { get; set; }

        public float ClipRegenInterval { get; set; }

        public float ClipRegenIntervalReleased { get; set; }

        public float ReloadTime { get; set; }

        public float ReloadTimeMin { get; protected set; }

        public float ReloadTimeMax { get; protected set; }

        public bool ReloadOnRelease { get; protected set; }

        public bool ReloadOnCreation { get; protected set; }

        [Package]
        public string ReloadGraphic { get; protected set; }

        [Package]
        public string ReloadGraphicFinish { get; protected set; }

        [Package]
        public string ReloadFx { get; protected set; }

        public bool UseReloadGraphic { get; protected set; }

        public string ReloadSound { get; protected set; }

        [Package(GameData.Type.PROJECTILE)]
        public string Projectile { get; protected set; }

        public int NumProjectiles { get; set; }

        public float ProjectileOffset { get; protected set; }

        public float ProjectileFrameInterval { get; set; }

        /// <summary>
        /// Stored in radians: readWeaponXml converts the degree value written in XML, so
        /// FiringArc="90" becomes about 1.5708. Spread, RotationSpeed and BarrelArcLimit are
        /// converted the same way, and code reading them must treat them as radians.
        /// </summary>
        public double FiringArc { get; protected set; }

        public double Spread { get; set; } // target can move within spread to acquire target

        public double RotationSpeed { get; set; }

        public float BarrelLength { get; protected set; }

        public float FireOffsetX { get; protected set; }

        public float FireOffsetY { get; protected set; }

        public float ChargeTime { get; set; }

        public float ChargeVariance { get; protected set; } // time sinusoidal wave to get bonus / penalty to charge with period ChargeVariance

        [Package]
        public string ChargeGraphic { get; set; }

        [Package]
        public string ChargeFx { get; protected set; }

        public string ChargeSound { get; protected set; }

        public string ChargeFullSound { get; protected set; }

        public bool OnlyChargeOnTargetSwitch { get; protected set; } // if a weapon charges before firing, only do this charge routine at the beginning when the target becomes acquired

        public float ChargeDamageMultiplier { get; set; } // potentially better solved by effects customized to when the weapon releases

        public float ChargeRangeMultiplier { get; protected set; }

        public float ChargeSpeedMultiplier { get; protected set; }

        public float ChargeZoom { get; protected set; }

        public float ChargeSlow { get; set; }

        public float ChargeRotation { get; protected set; }

        public float FullChargeSpread { get; protected set; }

        public float FireZoom { get; protected set; }

        public float PerfectChargeBonus { get; set; } // having perfect charge makes all effects the weapon is firing have 100% chance

        public int DamageAcceleration { get; set; }

        public float OutOfRangeSelfVelocity { get; protected set; }

        public float SelfVelocity { get; set; }

        public float SelfAcceleration { get; protected set; }

        public float SelfUpwardVelocity { get; set; }

        public float FlightThrust { get; protected set; }
        public float FlightUpTime { get; protected set; }

        public bool DestroyUser { get; protected set; }

        public float Duration { get; set; }

        public float DisableOwnerForDuration { get; set; }

        public bool RootOwnerWhileFiring { get; set; }

        public float RootOwnerWhileFiringDuration { get; protected set; } // prevents twitching, see AimState

        public float DisableAttackForDuration { get; protected set; } // disables calls to prepareToFire but allows reload and alt fire

        public float ArsenalCooldown { get; set; }

        public bool IgnoreForceCooldown { get; protected set; }

        public bool ApplyCooldownToDefenseSlot { get; protected set; }

        public bool RequiresTarget { get; protected set; }

        // Assigned by user. Overrides MaxAmmo if positive
        public int StartingAmmo { get; protected set; }

        /// <summary>
        /// Defaults to -1, and StartingAmmo also starts at -1, so neither is positive unless XML or
        /// an inherited weapon sets it.
        /// </summary>
        public int MaxAmmo { get; set; }

        public bool FireOnRelease { get; protected set; }

        public bool ForceMaxChargeRelease { get; set; }

        [Package(GameData.Type.WEAPON)]
        public string SwapOnRelease { get; protected set; }

        [Package(GameData.Type.WEAPON)]
        public string SwapOnReleasedAndReady { get; protected set; }

        [Package(GameData.Type.WEAPON)]
        public string SwapOnFire { get; protected set; }

        [Package(GameData.Type.WEAPON)]
        public string SwapOnLock { get; protected set; }

        [Package(GameData.Type.WEAPON)]
        public string SwapOnUnlock { get; protected set; }

        [Package(GameData.Type.WEAPON)]
        public string SwapOnReloadFinish { get; protected set; }

        public float ChainDelay { get; protected set; }

        [Package(GameData.Type.WEAPON)]
        public string ChainOnHold { get; protected set; }

        public float MinChargeToFire { get; protected set; }

        // override cooldown when tap-firing
        public bool TriggerTapIgnoresCooldown { get; protected set; }

        public bool FullyAutomatic { get; protected set; }

        public float TriggerZoom { get; protected set; }

        public float CriticalFireChance { get; set; }

        [Package(GameData.Type.WEAPON)]
        public string CriticalFireWeapon { get; protected set; }

        [Package(GameData.Type.WEAPON)]
        public string SecondAttackWeapon { get; protected set; } // this fires when an attack of this weapon is proc'd

        [Package(GameData.Type.WEAPON)]
        public string CollisionWeapon { get; set; } // this fires when any projectile collides (for moving weapons that have a Duration) so you can get a A-hits-B-hits-C effect

        [Package(GameData.Type.WEAPON)]
        public string StationaryWeapon { get; protected set; }

        [Package(GameData.Type.WEAPON)]
        public string PackageWeapon { get; protected set; }

        [Package(GameData.Type.WEAPON)]
        public string OwnerChargeWeapon { get; protected set; }

        public float RumbleIntensity { get; protected set; }

        public float ScreenShakeSpeed { get; protected set; }

        public string NoAmmoSound { get; protected set; }

        // FYI, BarrelArcLimit must be less than two times FiringArc to work!
        public bool FixedBarrel { get; protected set; } // if true, the barrel will always point directly towards the target

        /// <summary>
        /// Defaults to 2π (a full circle) in the constructor and is given in degrees in XML.
        /// </summary>
        public double BarrelArcLimit { get; protected set; }

        public bool ReturnToNeutral { get; protected set; }

        public bool RequiresDamaged { get; protected set; }

        public bool RequiresAlive { get; protected set; }

        public bool OnlyChargeOnce { get; protected set; }

        public float WeaponRange { get; set; }

        public float MinRange { get; protected set; }

        public bool AutoLock { get; set; }

        public bool AutoLockWithMouse { get; set; } 

        public float AutoLockRange { get; protected set; }

        /// <summary>
        /// The constructor stores 360, a degree value; postRead converts any value above roughly 2π
        /// to radians once the weapon's element closes, so 360 becomes about 6.2832. A converted
        /// value sits below the threshold, so it is not converted a second time when the weapon is
        /// copied.
        /// </summary>
        public float AutoLockArcDistance { get; protected set; }

        public float AutoLockDuration { get; protected set; }

        public float AutoLockWithMouseDuration { get; set; } 

        public bool ShowLockLine { get; protected set; }

        public bool ShowAimLines { get; protected set; }

        public float MouseApproachRange { get; protected set; }

        public bool GuaranteeNextProjectileCrit { get; protected set; }

        // Resets the weapon either before releasing it, or before firing it. Can be 0 for equip or 1 for firing
        public int ResetAfterAttack { get; protected set; }

        // Whether to automatically reload when this weapon is equipped
        // True for the Ulfsark, False for the ZweiHander
        public bool ReloadOnEquip { get; protected set; }

        public float UnhingeCameraDuration { get; protected set; } // if set, this weapon will unlock the camera for the specified duration

        public float ChargeOwnerTime { get; set; } // instead of firing, charge owner forever

        public string FullChargeImpactPlayOnceSound { get; protected set; }

        public string EquipPrereq { get; protected set; }

        public bool LockTriggerForClip { get; protected set; }

        public bool ShowReloadBar { get; protected set; }

        public bool ShowAmmoBar { get; protected set; }

        // instead of reloading when the player releases the trigger, set a timer that must pass reload or which point, if firing, they can start firing again
        public float ClearTargetForDuration { get; protected set; }

        public float MaxFireZ { get; protected set; }

        public float AllEffectsProcChance { get; protected set; }

        public bool SilentImpact { get; protected set; }

        public bool SilentImpactAfterFirst { get; protected set; }

        public bool BlackDamageFlash { get; protected set; }

        public float ObstacleDamageMultiplier { get; protected set; }

        public string PlayerKillSound { get; protected set; }

        // Fire your weapon off-center
        public bool RandomFireAngle { get; protected set; }

        public bool CancelMovement { get; protected set; } // Does this gun's use stop the player from moving along the ground

        /// <summary>
        /// Projectile names taken from the Name attribute of RandomProjectile child elements;
        /// getTextureNames walks them explicitly because they live in a plain list, not in a
        /// [Package] property.
        /// </summary>
        public List<string> RandomProjectile { get; protected set; }

        /// <summary>
        /// Filled from BarrelOffset child elements; ClearBarrelOffsets on the Weapon element
        /// empties it, which matters mainly after InheritFrom has copied a parent's offsets.
        /// </summary>
        public List<BarrelOffset> BarrelOffsets { get; protected set; }

        // these are effects that occur on the weapon itself
        // there are also effects that occur on the things that it hits
        public FixedList<EffectData> m_effects { get; protected set; }

        /// <summary>
        /// Capacity passed to the FixedList of effects created in the constructor.
        /// </summary>
        public const int MAX_EFFECTS = 24;

        /// <summary>
        /// Filled from Upgrade child elements; Copy refills this list object instead of replacing
        /// it, so the field always points at the list created here.
        /// </summary>
        public List<UpgradeData> m_upgrades = new List<UpgradeData>();

        /// <summary>
        /// Filled from Spawn child elements, each read into a WeaponSpawnData through its
        /// attributes.
        /// </summary>
        public List<WeaponSpawnData> m_spawns = new List<WeaponSpawnData>();
        #endregion

        /// <summary>
        /// Sets the defaults that a weapon has before any XML attribute is applied. The copy
        /// constructors run this first and then overwrite everything through Copy, so the lists
        /// created here must exist before Copy clears and refills them.
        /// </summary>
        public WeaponData()
        {
            NumProjectiles = 1;

            FixedBarrel = false;
            // 2π radians is a full circle, so by default the barrel is not limited in angle.
            BarrelArcLimit = 2 * Math.PI;

            // for finishing moves like melee weapons that are not semi-automatic but the player must tap to swing
            FullyAutomatic = true;

            // if 0, will use projectile's collision distance
            BarrelLength = -1.0f;

            // radians
            RotationSpeed = 99999.0f;
            // A full circle of firing arc by default, in radians like the value read from XML.
            FiringArc = 2 * Math.PI;

            // -1 keeps StartingAmmo from being positive, so MaxAmmo applies unless XML sets
            // StartingAmmo.
            StartingAmmo = -1;
            MaxAmmo = -1; // infinite ammo

            MinChargeToFire = 1.0f;

            RootOwnerWhileFiringDuration = 0.02f;

            Icon = "Dev\\TempIcon";

            // default to always lock on when the trigger is pulled down
            AutoLockRange = float.MaxValue;
            // Degrees here; postRead turns this into radians after the XML is read.
            AutoLockArcDistance = 360;

            // shows auto lock target indicator
            ShowLockLine = true;

            // Created here because Copy and readWeaponXml add to it directly and never create it.
            BarrelOffsets = new List<BarrelOffset>();

            SlotType = SlotType.PRIMARY;
            ReloadOnCreation = true;

            UseReloadGraphic = true;

            // Created here for the same reason as BarrelOffsets: Copy clears and refills it.
            RandomProjectile = new List<string>();

            AmmIconPipsPerRow = int.MaxValue;
            AmmoIconSpacing = 20.0f;

            DimMissingAmmo = true;

            // This is a global setting we can manipulate for now, but ideally we want these defined per weapon
            MaxFireZ = 2.0f;

            // by default weapons have 100% proc chances, otherwise effect chances are relative
            AllEffectsProcChance = 1.0f;

            ApplyCooldownToDefenseSlot = true; // applies to blue, red, black weapons

            FlightUpTime = 0.35f;

            ShowAmmoBar = true;

            ObstacleDamageMultiplier = 1.0f;

            // Capacity is MAX_EFFECTS; Copy and the Effect branch of readWeaponXml add to this
            // instance.
            m_effects = new FixedList<EffectData>(MAX_EFFECTS);
        }

        /// <summary>
        /// Copies every field from original through the single-argument constructor, then replaces
        /// only the slot type.
        /// </summary>
        public WeaponData(WeaponData original, SlotType slotType) : this(original)
        {
            this.SlotType = slotType;
        }

        /// <summary>
        /// this() runs first so that defaults and empty lists exist, then Copy overwrites them with
        /// the original's values.
        /// </summary>
        public WeaponData(WeaponData original) : this()
        {
            Copy(original);
        }

        /// <summary>
        /// Makes this weapon match original. Inherited attributes read from XML go through here, so
        /// any XML attribute applied before InheritFrom on the same element is overwritten, and
        /// lists such as effects end up equal to the parent's until later Clear* attributes or
        /// child elements change them.
        /// </summary>
        public void Copy(WeaponData original)
        {
            // The base GameData fields are copied first, then this class's scalar properties; the
            // lists are handled below.
            this.GameDataShallowCopy(original);

            WeaponDataShallowCopy(original);

            // recreate effects
            this.m_effects.Clear();
            // The original's EffectData objects are added as they are, not constructed anew.
            foreach (EffectData effectData in original.m_effects)
            {
                m_effects.Add(effectData);
            }

            // recreate m_spawns
            this.m_spawns.Clear();
            // Clearing first keeps values from an earlier Copy or from the constructor from piling
            // up with the original's entries.
            this.m_spawns.AddList(original.m_spawns);

            // be sure to recreate the List<UpgradeData>
            this.m_upgrades.Clear();
            this.m_upgrades.AddList(original.m_upgrades);

            // BarrelOffsets and RandomProjectile are not copied by WeaponDataShallowCopy, so they
            // are refilled here.
            this.BarrelOffsets.Clear();
            this.BarrelOffsets.AddList(original.BarrelOffsets);

            this.RandomProjectile.Clear();
            this.RandomProjectile.AddList(original.RandomProjectile);
        }

        /// <summary>
        /// Adds the names of every texture this weapon needs into textures. visited is shared
        /// across the whole walk, and this weapon is added to it before anything else, so a weapon
        /// reached again through another reference returns at once and is never processed twice.
        /// </summary>
        public override void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            if (visited.Contains(this))
            {
                return;
            }
            visited.Add(this);

            // Handles this weapon's own properties; effects and random projectiles are walked
            // separately below.
            PackageAttribute.GetTextureNames(this, textures, visited);

            foreach (EffectData effectData in m_effects)
            {
                effectData.getTextureNames(textures, visited);
            }

            // Each name is resolved through GameDataManager as a projectile, with the same visited
            // set passed along.
            foreach (string projectileName in this.RandomProjectile)
            {
                GameDataManager.getTextureNames(Type.PROJECTILE, projectileName, textures, visited);
            }
        }

        /// <summary>
        /// Parses one weapon XML file into a list of WeaponData in document order. tempData is the
        /// weapon currently open: it is created at a Weapon start tag and added to the list, then
        /// reset to null, either at once for a self-closing element or at its end tag. Child
        /// elements in between are appended to it.
        /// </summary>
        public static List<WeaponData> readWeaponXml(String fileName)
        {
            List<WeaponData> newData = new List<WeaponData>();
            // The path is passed through CustomContentManager.ConvertWinPath before it is opened.
            XmlTextReader reader = new XmlTextReader(CustomContentManager.ConvertWinPath(fileName));
            // With no resolver, the reader does not fetch external resources such as DTDs that the
            // file refers to.
            reader.XmlResolver = null;
            // Null outside a Weapon element; the Effect, Spawn and RandomProjectile branches check
            // it so that those elements are skipped when no weapon is open.
            WeaponData tempData = null;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Attributes are handled in the order they appear, and each one changes
                        // tempData right away, so their order on the element decides the result.
                        if (reader.Name.Equals("Weapon"))
                        {
                            tempData = new WeaponData();
                            // Read before walking the attributes, because once the reader is on an
                            // attribute IsEmptyElement no longer describes the element. A
                            // self-closing <Weapon .../> has no EndElement, so the flag is what
                            // lets it be finished below.
                            bool isEmptyWeapon = reader.IsEmptyElement;
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name.Equals("Name"))
                                {
                                    tempData.m_name = reader.ReadContentAsCleanString();
                                }
                                else if (reader.Name.Equals("InheritFrom"))
                                {
                                    // Copy overwrites m_name with the parent's name, so the name
                                    // read earlier is saved and restored. If Name comes after
                                    // InheritFrom, the Name branch sets it anyway.
                                    string tempName = tempData.m_name;
                                    // The parent is looked up in GameDataManager first, then among
                                    // weapons already finished in this file, so a parent defined
                                    // further down the same file is not found here.
                                    WeaponData original = getData(reader.ReadContentAsCleanString(), newData);
                                    tempData.Copy(original);
                                    tempData.m_name = tempName;
                                }
          
                                else if (reader.Name.Equals("ClearSpawns"))
                                {
                                    // The Clear* attributes empty what InheritFrom copied; they
                                    // need to come after InheritFrom on the element, or the copy
                                    // fills the list again.
                                    tempData.m_spawns.Clear();
                                }
                                else if (reader.Name.Equals("ClearUpgrades"))
                                {
                                    tempData.m_upgrades.Clear();
                                }
                                else if (reader.Name.Equals("ClearUpgrade"))
                                {
                                    // Removes only the first upgrade whose name matches; if none
                                    // matches, nothing changes.
                                    string upgradeName = reader.ReadContentAsString();

                                    foreach (UpgradeData upgradeData in tempData.m_upgrades)
                                    {
                                        if (upgradeData.m_name == upgradeName)
                                        {
                                            tempData.m_upgrades.Remove(upgradeData);
                                            // Leaving the loop right after Remove is needed,
                                            // because a List<T> that changes during foreach makes
                                            // the next step of the enumerator throw.
                                            break;
                                        }
                                    }
                                }
                                else if (reader.Name.Equals("ClearEffects"))
                                {
                                    tempData.m_effects.Clear();
                                }
                                else if (reader.Name.Equals("ClearBarrelOffsets"))
                                {
                                    tempData.BarrelOffsets.Clear();
                                }
                                else if (reader.Name.Equals("Type"))
                                {
                                    tempData.m_type = reader.ReadContentAsCleanString();
                                }
                                else if (reader.Name.Equals("FiringArc"))
                                {
                                    // Degrees in XML, radians in memory; the same conversion is
                                    // used for Spread, BarrelArcLimit and RotationSpeed.
                                    tempData.FiringArc = Functions.degreesToRadians(reader.ReadContentAsDouble());
                                }
                                else if (reader.Name.Equals("Spread"))
                                {
                                    tempData.Spread = Functions.degreesToRadians(reader.ReadContentAsDouble());
                                }
                                else if (reader.Name.Equals("BarrelArcLimit"))
                                {
                                    tempData.BarrelArcLimit = Functions.degreesToRadians(reader.ReadContentAsDouble());
                                }
                                else if (reader.Name.Equals("RotationSpeed"))
                                {
                                    tempData.RotationSpeed = Functions.degreesToRadians(reader.ReadContentAsDouble());
                                }
                                else
                                {
                                    // Any other attribute is set on the property with the same
                                    // name through GameDataManager.setPropertyByName.
                                    GameDataManager.setPropertyByName(tempData, reader);
                                }
                            }
                            // Only self-closing weapons are finished here; others wait for the
                            // EndElement case.
                            if (isEmptyWeapon)
                            {
                                tempData.postRead();
                                newData.Add(tempData);
                                tempData = null;
                            }
                        }
                        else if (reader.Name.Equals("Effect"))
                        {
                            // EffectData.read reads the rest of the element itself, and the result
                            // goes into the effect list of the open weapon.
                            if (tempData != null)
                            {
                                EffectData tempEffect = new EffectData();
                                EffectData.read(tempEffect, reader);
                                tempData.m_effects.Add(tempEffect);
                            }
                        }
                        else if (reader.Name.Equals("Spawn"))
                        {
                            if (tempData != null)
                            {
                                WeaponSpawnData spawn = new WeaponSpawnData();
                                // Each attribute of the Spawn element is set on the
                                // WeaponSpawnData by name, so Offset stays 32 unless the element
                                // sets it.
                                while (reader.MoveToNextAttribute())
                                {
                                    GameDataManager.setPropertyByName(spawn, reader);
                                }
                                tempData.m_spawns.Add(spawn);
                            }
                        }
                        else if (reader.Name.Equals("RandomProjectile"))
                        {
                            if (tempData != null)
                            {
                                // Only the Name attribute is used; other attributes on the element
                                // are ignored.
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name.Equals("Name"))
                                    {
                                        tempData.RandomProjectile.Add(reader.ReadContentAsCleanString());
                                    }
                                }
                            }
                        }

                        else if (reader.Name.Equals("BarrelOffset"))
                        {
                            // Built from the element's attributes by name and appended to the open
                            // weapon's BarrelOffsets.
                            BarrelOffset barrelOffset = new BarrelOffset();
                            while (reader.MoveToNextAttribute())
                            {
                                GameDataManager.setPropertyByName(barrelOffset, reader);
                            }

                            tempData.BarrelOffsets.Add(barrelOffset);
                        }
                            
                        else if (reader.Name.Equals("Upgrade"))
                        {
                            // UpgradeData.read fills the upgrade from the reader, and it is added
                            // to the open weapon's upgrades.
                            UpgradeData tempUpgrade = new UpgradeData();
                            UpgradeData.read(tempUpgrade, reader);
                            tempData.m_upgrades.Add(tempUpgrade);
                        }
                        
                        break;
                    // The closing tag of a weapon with content finishes it: postRead normalizes
                    // AutoLockArcDistance, then the weapon is added and tempData cleared for the
                    // next one.
                    case XmlNodeType.EndElement:
                        if (reader.Name.Equals("Weapon"))
                        {
                            tempData.postRead();
                            newData.Add(tempData);
                            tempData = null;
                        }
                        break;
                    // Text content is ignored; all weapon data comes from attributes and child
                    // elements.
                    case XmlNodeType.Text:
                        break;
                }
            }
            // The reader is closed only after the loop completes; the list holds weapons in the
            // order they closed.
            reader.Close();
            return newData;
        }

        /// <summary>
        /// convert degrees to radians
        /// </summary>
        public void postRead()
        {
            // radians are really (2*pi) or 360 degrees
            if (this.AutoLockArcDistance > 6.28328530717706)
            {
                // convert from degrees to radians
                this.AutoLockArcDistance = Microsoft.Xna.Framework.MathHelper.ToRadians(this.AutoLockArcDistance);
            }
        }

        /// <summary>
        /// Finds a weapon by name for InheritFrom. Weapons already registered with GameDataManager
        /// win over a same-named weapon parsed earlier in this file. Returns null if neither has
        /// it.
        /// </summary>
        private static WeaponData getData(string name, List<WeaponData> dataList)
        {
            WeaponData result = GameDataManager.getWeaponData(name);
            if (result != null)
                return result;

            // Look for the weapon in the current data list
            foreach (WeaponData data in dataList)
            {
                // Weapons in this file are matched by exact name, and the first match in file
                // order is returned.
                if (data.m_name == name)
                    return data;
            }
            return null;
        }

        /// <summary>
        /// Returns the first upgrade whose name equals name, or null when none does.
        /// </summary>
        public UpgradeData getUpgradeData(string name)
        {
            foreach (UpgradeData data in m_upgrades)
            {
                if (data.m_name.Equals(name))
                    return data;
            }
            return null;
        }

        /// <summary>
        /// Returns this weapon's own list object, so changes made by the caller change the weapon's
        /// upgrades.
        /// </summary>
        public List<UpgradeData> getAllUpgrades()
        {
            return m_upgrades;
        }

        /// <summary>
        /// Sets Active on every effect with a matching name, not just the first, since the loop
        /// does not stop at a match.
        /// </summary>
        public void activateEffect(string name)
        {
            foreach (EffectData effect in m_effects)
            {
                if (effect.m_name.Equals(name))
                    effect.Active = true;
            }
        }

        /// <summary>
        /// One X/Y offset entry for the barrel, read from a BarrelOffset element in the weapon XML.
        /// Its setters are protected, so values come from the XML attributes or from the copy
        /// constructor.
        /// </summary>
        public class BarrelOffset
        {
            public float OffsetX { get; protected set; }

            public float OffsetY { get; protected set; }


            public BarrelOffset()
            {
            }

            /// <summary>
            /// Copies both offsets from original into a new object.
            /// </summary>
            public BarrelOffset(BarrelOffset original)
            {
                OffsetX = original.OffsetX;
                OffsetY = original.OffsetY;
            }
        }

        #region Update Lists Outside Property Declarations

        /// <summary>
        /// Copies every scalar property of this class from original; the list properties are
        /// refilled separately in Copy. A property left out here keeps its constructor default on
        /// any copy and on any weapon that inherits through InheritFrom.
        /// </summary>
        protected void WeaponDataShallowCopy(WeaponData original)
        {
            m_type = original.m_type;

            SlotType = original.SlotType;

            Cost = original.Cost;

            Icon = original.Icon;

            AmmoIcon = original.AmmoIcon;

            AmmIconPipsPerRow = original.AmmIconPipsPerRow;

            AmmoIconSpacing = original.AmmoIconSpacing;

            DimMissingAmmo = original.DimMissingAmmo;

            FlashMissingAmmoFraction = original.FlashMissingAmmoFraction;

            Graphic = original.Graphic;

            AlternateGraphic = original.AlternateGraphic;

            FireGraphic = original.FireGraphic;

            TriggerReleaseGraphic = original.TriggerReleaseGraphic;

            FireFxB = original.FireFxB;

            ClipStartFx = original.ClipStartFx;

            FireFxShift = original.FireFxShift;

            IdleGraphic = original.IdleGraphic;

            FireSound = original.FireSound;

            FireSound2 = original.FireSound2;

            ClipStartSound = original.ClipStartSound;

            PlayFireSoundForPausedProjectiles = original.PlayFireSoundForPausedProjectiles;

            StopFireSoundOnRelease = original.StopFireSoundOnRelease;

            Cooldown = original.Cooldown;

            CooldownMin = original.CooldownMin;

            CooldownMax = original.CooldownMax;

            ClipSize = original.ClipSize;

            ClipRegenInterval = original.ClipRegenInterval;

            ClipRegenIntervalReleased = original.ClipRegenIntervalReleased;

            ReloadTime = original.ReloadTime;

            ReloadTimeMin = original.ReloadTimeMin;

            ReloadTimeMax = original.ReloadTimeMax;

            ReloadOnRelease = original.ReloadOnRelease;

            ReloadOnCreation = original.ReloadOnCreation;

            ReloadGraphic = original.ReloadGraphic;

            ReloadGraphicFinish = original.ReloadGraphicFinish;

            ReloadFx = original.ReloadFx;

            UseReloadGraphic = original.UseReloadGraphic;

            ReloadSound = original.ReloadSound;

            Projectile = original.Projectile;

            NumProjectiles = original.NumProjectiles;

            ProjectileOffset = original.ProjectileOffset;

            ProjectileFrameInterval = original.ProjectileFrameInterval;

            FiringArc = original.FiringArc;

            Spread = original.Spread;

            RotationSpeed = original.RotationSpeed;

            BarrelLength = original.BarrelLength;

            FireOffsetX = original.FireOffsetX;

            FireOffsetY = original.FireOffsetY;

            ChargeTime = original.ChargeTime;

            ChargeVariance = original.ChargeVariance;

            ChargeGraphic = original.ChargeGraphic;

            ChargeFx = original.ChargeFx;

            ChargeSound = original.ChargeSound;

            ChargeFullSound = original.ChargeFullSound;

            OnlyChargeOnTargetSwitch = original.OnlyChargeOnTargetSwitch;

            ChargeDamageMultiplier = original.ChargeDamageMultiplier;

            ChargeRangeMultiplier = original.ChargeRangeMultiplier;

            ChargeSpeedMultiplier = original.ChargeSpeedMultiplier;

            ChargeZoom = original.ChargeZoom;

            ChargeSlow = original.ChargeSlow;

            ChargeRotation = original.ChargeRotation;

            FullChargeSpread = original.FullChargeSpread;

            FireZoom = original.FireZoom;

            PerfectChargeBonus = original.PerfectChargeBonus;

            DamageAcceleration = original.DamageAcceleration;

            OutOfRangeSelfVelocity = original.OutOfRangeSelfVelocity;

            SelfVelocity = original.SelfVelocity;

            SelfAcceleration = original.SelfAcceleration;

            SelfUpwardVelocity = original.SelfUpwardVelocity;

            FlightThrust = original.FlightThrust;

            FlightUpTime = original.FlightUpTime;

            DestroyUser = original.DestroyUser;

            Duration = original.Duration;

            DisableOwnerForDuration = original.DisableOwnerForDuration;

            RootOwnerWhileFiring = original.RootOwnerWhileFiring;

            RootOwnerWhileFiringDuration = original.RootOwnerWhileFiringDuration;

            DisableAttackForDuration = original.DisableAttackForDuration;

            ArsenalCooldown = original.ArsenalCooldown;

            IgnoreForceCooldown = original.IgnoreForceCooldown;

            ApplyCooldownToDefenseSlot = original.ApplyCooldownToDefenseSlot;

            RequiresTarget = original.RequiresTarget;

            StartingAmmo = original.StartingAmmo;

            MaxAmmo = original.MaxAmmo;

            FireOnRelease = original.FireOnRelease;

            ForceMaxChargeRelease = original.ForceMaxChargeRelease;

            SwapOnRelease = original.SwapOnRelease;

            SwapOnReleasedAndReady = original.SwapOnReleasedAndReady;

            SwapOnFire = original.SwapOnFire;

            SwapOnLock = original.SwapOnLock;

            SwapOnUnlock = original.SwapOnUnlock;

            SwapOnReloadFinish = original.SwapOnReloadFinish;

            ChainDelay = original.ChainDelay;

            ChainOnHold = original.ChainOnHold;

            MinChargeToFire = original.MinChargeToFire;

            TriggerTapIgnoresCooldown = original.TriggerTapIgnoresCooldown;

            FullyAutomatic = original.FullyAutomatic;

            TriggerZoom = original.TriggerZoom;

            CriticalFireChance = original.CriticalFireChance;

            CriticalFireWeapon = original.CriticalFireWeapon;

            SecondAttackWeapon = original.SecondAttackWeapon;

            CollisionWeapon = original.CollisionWeapon;

            StationaryWeapon = original.StationaryWeapon;

            PackageWeapon = original.PackageWeapon;

            OwnerChargeWeapon = original.OwnerChargeWeapon;

            RumbleIntensity = original.RumbleIntensity;

            ScreenShakeSpeed = original.ScreenShakeSpeed;

            NoAmmoSound = original.NoAmmoSound;

            FixedBarrel = original.FixedBarrel;

            BarrelArcLimit = original.BarrelArcLimit;

            ReturnToNeutral = original.ReturnToNeutral;

            RequiresDamaged = original.RequiresDamaged;

            RequiresAlive = original.RequiresAlive;

            OnlyChargeOnce = original.OnlyChargeOnce;

            WeaponRange = original.WeaponRange;

            MinRange = original.MinRange;

            AutoLock = original.AutoLock;

            AutoLockWithMouse = original.AutoLockWithMouse;

            AutoLockRange = original.AutoLockRange;

            AutoLockArcDistance = original.AutoLockArcDistance;

            AutoLockDuration = original.AutoLockDuration;

            AutoLockWithMouseDuration = original.AutoLockWithMouseDuration;

            ShowLockLine = original.ShowLockLine;

            ShowAimLines = original.ShowAimLines;

            MouseApproachRange = original.MouseApproachRange;

            GuaranteeNextProjectileCrit = original.GuaranteeNextProjectileCrit;

            ResetAfterAttack = original.ResetAfterAttack;

            ReloadOnEquip = original.ReloadOnEquip;

            UnhingeCameraDuration = original.UnhingeCameraDuration;

            ChargeOwnerTime = original.ChargeOwnerTime;

            FullChargeImpactPlayOnceSound = original.FullChargeImpactPlayOnceSound;

            EquipPrereq = original.EquipPrereq;

            LockTriggerForClip = original.LockTriggerForClip;

            ShowReloadBar = original.ShowReloadBar;
            ShowAmmoBar = original.ShowAmmoBar;
            ClearTargetForDuration = original.ClearTargetForDuration;

            MaxFireZ = original.MaxFireZ;

            AllEffectsProcChance = original.AllEffectsProcChance;

            SilentImpact = original.SilentImpact;
            SilentImpactAfterFirst = original.SilentImpactAfterFirst;

            BlackDamageFlash = original.BlackDamageFlash;

            ObstacleDamageMultiplier = original.ObstacleDamageMultiplier;

            PlayerKillSound = original.PlayerKillSound;

            RandomFireAngle = original.RandomFireAngle;

            CancelMovement = original.CancelMovement;
        }

        #endregion

    }

    /// <summary>
    /// One Spawn entry of a weapon, filled from the attributes of a Spawn element through
    /// setPropertyByName.
    /// </summary>
    public class WeaponSpawnData
    {
        public string Name { get; protected set; }

        public int Amount { get; protected set; }

        public int MaxActive { get; protected set; }

        public float Offset { get; protected set; }

        /// <summary>
        /// Offset defaults to 32 when the Spawn element does not set it.
        /// </summary>
        public WeaponSpawnData()
        {
            Offset = 32.0f;
        }

        /// <summary>
        /// Copies all four values from original into a new object.
        /// </summary>
        public WeaponSpawnData(WeaponSpawnData original)
        {
            Name = original.Name;
            Amount = original.Amount;
            MaxActive = original.MaxActive;
            Offset = original.Offset;
        }
    }
}
