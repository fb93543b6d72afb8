/*
 * Describes how a damageable thing behaves: health and regeneration, armor, death and damage
 * visuals and sounds, the look of the health meter, loot drops and damage states. An instance
 * starts from the parameterless constructor's defaults and is filled by read from a Life element
 * and its Loot and DamageState children. Copy clones it by pairing the field-by-field
 * LifeDataShallowCopy with a rebuild of each of the four lists. getTextureNames gathers textures
 * from the [Package] properties, the numbered health pip decals, the damage state graphics and the
 * loot tables, sharing a visited set to avoid repeats.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.DataStructures
{
	public class LifeData : IPackageInfo
    {
        public enum MaterialType
        {
            NONE = 0,
            ORGANIC,
            PLANT,
            WOOD,
            STONE,
            METAL,
            ICE,
            HUMANOID,
            INVINCIBLE,
            PLAYER,
        };

        /// <summary>
        /// Defaults that stand until read or Copy replaces them. The lists start empty so that Copy
        /// and read can clear them and append to them.
        /// </summary>
        public LifeData()
        {
            Health = 1;
            StartingHealthFraction = 1;
            LowHealthThreshold = 0.4f;
            Material = MaterialType.NONE;
            DamageFlashSpeed = 4;
            DamageFlashSeconds = 0.7f;
            MaxLives = 1;
            UseHealthMeter = false;
            HealthMeterScale = 1;
            HealthMeterFalloffSpeed = 1.0f;
            // getTextureNames appends a two-digit pip index to each prefix, giving names that end
            // in 00 through 24 with the default NumPips of 24.
            PowerDecalPrefix = "Decals\\Power_Circle_Green\\Power_Circle_Green_";
            PowerDecalLastPipPrefix = "Decals\\Power_Circle_Gray\\Power_Circle_Gray_";
            NumPips = 24;
            HealthMeterRed = 0.145f;
            HealthMeterGreen = 0.486f;
            HealthMeterBlue = 0.961f;
            HealthMeterOpacity = 1.0f;
            MoneyDropMultiplier = 1;
            AmmoDropMultiplier = 1;
            LastStandHealth = 0;
            Reflection = 0;
            ReflectionChance = 1;
            DamageStateThresholds = new List<float>();
            DamageStateGraphics = new List<string>();
            LootTables = new List<string>();
            LootDropChances = new List<float>();
            // 6.2831855 is 2π radians, which is a full 360 degrees. read stores ArmorCoverage in
            // radians, so this default covers the whole circle.
            ArmorCoverage = 6.2831855f;
            ShowDamageNumbers = true;
            ShowHealNumbers = false;
            AllowRegenWhileDisabled = true;
            DissolveDurationMultiplier = 1;
        }

        /// <summary>
        /// Chaining to this() creates the four lists before Copy clears and refills them. The other
        /// defaults it sets are then overwritten by the original's values.
        /// </summary>
        public LifeData(LifeData original)
            : this()
        {
            Copy(original);
        }

        public short Health { get; set; }
        public float HealthRegen { get; set; }
        public float HealthRegenInterval { get; set; }
        public short MinHealthForRegen { get; private set; }
        public bool AllowRegenWhileDisabled { get; private set; }
        public float StartingHealthFraction { get; protected set; }
        public bool Invulnerable { get; protected set; }
        public float LowHealthThreshold { get; protected set; }
        [Package]
        public string LowHealthGraphic { get; protected set; }
        [Package]
        public string LowHealthTransitionEffect { get; protected set; }
        [Package]
        public string DamageStateTransitionFx { get; protected set; }
        public float Armor { get; set; }
        public float ArmorCoverage { get; set; }
        [Package]
        public string DeathAnimation { get; protected set; }
        [Package]
        public string DeathGraphic { get; protected set; }
        [Package]
        public string FallDeathAnimation { get; protected set; }

        [Package]
        public string HitGraphic { get; protected set; }
        [Package]
        public string DamagedGraphic { get; protected set; }
        [Package]
        public string ReflectFx { get; protected set; }
        public string DeathSound { get; protected set; }
        public string DeathSoundNoOverride { get; protected set; }
        public string FallDeathSound { get; protected set; }
        public float DeathShakeSpeed { get; protected set; }
        public float DeathShakeDistance { get; protected set; }
        [Package]
        public string Decal { get; protected set; }
        [Package]
        public string OverPitDecal { get; protected set; }
        [Package]
        public string DamageDecal { get; protected set; }
        [Package]
        public string HealthPipFx { get; protected set; }
        public byte HealthPerPipFx { get; protected set; }
        [Package(GameData.Type.LOOT)]
        public string OnDamagedLootTable { get; protected set; }

        public string HitSound { get; protected set; }
        public bool SkipHitSoundOnDeath { get; protected set; }

        public MaterialType Material { get; set; }
        public bool ShrinksOnDamaged { get; protected set; }
        public float DamageFlashSpeed { get; protected set; }
        public float DamageFlashSeconds { get; protected set; }
        public float DamageShakeDistance { get; protected set; }
        public float DamageShakeSpeed { get; protected set; }
        public float DamageShakeDuration { get; protected set; }
        public short MaxLives { get; set; }
        public bool UseHealthMeter { get; private set; }
        public float HealthMeterScale { get; private set; }
        public float HealthMeterFalloffSpeed { get; private set; }
        public string PowerDecalPrefix { get; protected set; }
        public string PowerDecalLastPipPrefix { get; protected set; }
        public byte NumPips { get; protected set; }
        public float HealthMeterRed { get; protected set; }
        public float HealthMeterGreen { get; protected set; }
        public float HealthMeterBlue { get; protected set; }
        public float HealthMeterOpacity { get; protected set; }
        public float MoneyDropMultiplier { get; set; }
        public float AmmoDropMultiplier { get; set; }
        public short LastStandHealth { get; set; }
        public float Reflection { get; set; }
        public float ReflectionChance { get; set; }
        public bool ShowDamageNumbers { get; protected set; }
        public bool ShowHealNumbers { get; protected set; }
        public bool AlwaysDissolveDeath { get; protected set; }
        public bool ImmuneToDissolveDeath { get; protected set; }
        public float DissolveDurationMultiplier { get; protected set; }
        public float ImpactGraphicOffset { get; protected set; }
        public bool IgnoreMapLootSetting { get; set; }

        /// <summary>
        /// DamageStateThresholds and DamageStateGraphics are filled side by side from DamageState
        /// elements, and LootTables and LootDropChances from Loot elements. Matching entries share
        /// an index only when every element supplies both of its attributes.
        /// </summary>
        public List<float> DamageStateThresholds { get; protected set; }
        public List<string> DamageStateGraphics { get; protected set; }
        public List<string> LootTables { get; set; }
        public List<float> LootDropChances { get; set; }

		/// <summary>
		/// Copies the scalar and string values first. Each list is then cleared and refilled rather
		/// than reassigned, so this instance keeps its own lists and later changes to the
		/// original's lists do not appear here.
		/// </summary>
		public void Copy(LifeData original)
		{
            LifeDataShallowCopy(original);

            DamageStateThresholds.Clear();
            DamageStateThresholds.AddList(original.DamageStateThresholds);

            DamageStateGraphics.Clear();
            DamageStateGraphics.AddList(original.DamageStateGraphics);

            LootTables.Clear();
            LootTables.AddList(original.LootTables);

            LootDropChances.Clear();
            LootDropChances.AddList(original.LootDropChances);
		}

        /// <summary>
        /// Parses a Life element: its attributes first, then, unless the element is empty, its Loot
        /// and DamageState children up to the closing Life node. If the reader is not on a Life
        /// element, parsing goes straight to the child loop.
        /// </summary>
        public static void read(LifeData lifeData, XmlTextReader reader)
        {
            if (reader.Name.Equals("Life"))
            {
                // This must be read before moving to the attributes, because IsEmptyElement
                // describes the current node and is false on an attribute node.
                bool isEmpty = reader.IsEmptyElement;
                while (reader.MoveToNextAttribute())
                {
                    if (reader.Name.Equals("ArmorCoverage"))
                    {
                        // The XML gives degrees, stored here as radians; for example, 90 becomes
                        // about 1.5708 and 360 becomes the 2π default.
                        lifeData.ArmorCoverage = (float)Functions.degreesToRadians(reader.ReadContentAsDouble());
                    }
                    else if(reader.Name.Equals("ClearLoot"))
                    {
                        // ClearLoot empties both loot lists whatever its value, dropping entries
                        // copied from a template or added by earlier attributes. Loot children are
                        // read after all attributes, so they still append to the emptied lists.
                        lifeData.LootTables.Clear();
                        lifeData.LootDropChances.Clear();
                    }
                    else
                    {
                        GameDataManager.setPropertyByName(lifeData, reader);
                    }
                }
                // An empty Life element has no children and no end tag, so reading on would
                // consume nodes that belong after it.
                if (isEmpty)
                    return;
            }
            // Stops at the next node named Life, normally the end tag. Any node named neither Loot
            // nor DamageState is passed over.
            while (reader.Read())
            {
                if (reader.Name.Equals("Life"))
                    break;

                if (reader.Name.Equals("Loot"))
                {
                    while (reader.MoveToNextAttribute())
                    {
                        if (reader.Name.Equals("TableName"))
                        {
                            // Each TableName appends one entry. A Loot element without a
                            // DropChance leaves LootDropChances shorter than LootTables, which
                            // shifts the pairing of later entries.
                            lifeData.LootTables.Add(reader.ReadContentAsCleanString());
                        }
                        else if (reader.Name.Equals("DropChance"))
                        {
                            lifeData.LootDropChances.Add(reader.ReadContentAsFloat());
                        }
                    }
                }
                else if (reader.Name.Equals("DamageState"))
                {
                    while (reader.MoveToNextAttribute())
                    {
                        // Threshold and Graphic are appended to separate lists in the same way, so
                        // a DamageState element missing either attribute breaks the pairing by
                        // index.
                        if (reader.Name.Equals("Threshold"))
                            lifeData.DamageStateThresholds.Add(reader.ReadContentAsFloat());
                        else if (reader.Name.Equals("Graphic"))
                            lifeData.DamageStateGraphics.Add(reader.ReadContentAsCleanString());
                    }
                }
            }
        }

        /// <summary>
        /// The visited check comes first, so an object reached again through another path adds
        /// nothing and cannot recurse without end.
        /// </summary>
        public void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            if (visited.Contains(this))
                return;

            visited.Add(this);

            PackageAttribute.GetTextureNames(this, textures, visited);

            // The bound is inclusive, so NumPips + 1 indices are tried for each prefix. With the
            // default of 24, suffixes 00 to 24 give 25 green and 25 gray lookups. D2 pads to at
            // least two digits, so 5 becomes 05 and 100 stays 100.
            for (int i = 0; i <= NumPips; ++i)
            {
                string value = i.ToString("D2");
                // Decal names that GameDataManager cannot resolve come back null and are left out,
                // so a pip count larger than the available art adds nothing extra.
                string decal = GameDataManager.getTextureName(PowerDecalPrefix + value);
                if (decal != null)
                {
                    textures.Add(decal);
                }

                decal = GameDataManager.getTextureName(PowerDecalLastPipPrefix + value);
                if (decal != null)
                {
                    textures.Add(decal);
                }
            }

            foreach(string graphic in DamageStateGraphics)
            {
                // Damage state graphics are looked up by name alone, while loot tables below are
                // looked up under the LOOT type.
                GameDataManager.getTextureNames(graphic, textures, visited);
            }

            foreach (string table in LootTables)
            {
                GameDataManager.getTextureNames(GameData.Type.LOOT, table, textures, visited);
            }
        }

        /// <summary>
        /// Assigns the scalar and string properties from original one by one and leaves the four
        /// lists to Copy, so string values are shared, which is harmless because strings are
        /// immutable. It is protected so that derived types can reuse it. A property added to the
        /// class is not cloned by Copy until it gets a line here.
        /// </summary>
        protected void LifeDataShallowCopy(LifeData original)
        {
            Health = original.Health;
            HealthRegen = original.HealthRegen;
            HealthRegenInterval = original.HealthRegenInterval;
            MinHealthForRegen = original.MinHealthForRegen;
            AllowRegenWhileDisabled = original.AllowRegenWhileDisabled;
            StartingHealthFraction = original.StartingHealthFraction;
            Invulnerable = original.Invulnerable;
            LowHealthThreshold = original.LowHealthThreshold;
            LowHealthGraphic = original.LowHealthGraphic;
            LowHealthTransitionEffect = original.LowHealthTransitionEffect;
            DamageStateTransitionFx = original.DamageStateTransitionFx;
            Armor = original.Armor;
            ArmorCoverage = original.ArmorCoverage;
            DeathAnimation = original.DeathAnimation;
            DeathGraphic = original.DeathGraphic;
            FallDeathAnimation = original.FallDeathAnimation;
            HitGraphic = original.HitGraphic;
            DamagedGraphic = original.DamagedGraphic;
            ReflectFx = original.ReflectFx;
            DeathSound = original.DeathSound;
            DeathSoundNoOverride = original.DeathSoundNoOverride;
            FallDeathSound = original.FallDeathSound;
            DeathShakeSpeed = original.DeathShakeSpeed;
            DeathShakeDistance = original.DeathShakeDistance;
            Decal = original.Decal;
            OverPitDecal = original.OverPitDecal;
            DamageDecal = original.DamageDecal;
            HealthPipFx = original.HealthPipFx;
            HealthPerPipFx = original.HealthPerPipFx;
            OnDamagedLootTable = original.OnDamagedLootTable;
            HitSound = original.HitSound;
            SkipHitSoundOnDeath = original.SkipHitSoundOnDeath;
            Material = original.Material;
            ShrinksOnDamaged = original.ShrinksOnDamaged;
            DamageFlashSpeed = original.DamageFlashSpeed;
            DamageFlashSeconds = original.DamageFlashSeconds;
            DamageShakeDistance = original.DamageShakeDistance;
            DamageShakeSpeed = original.DamageShakeSpeed;
            DamageShakeDuration = original.DamageShakeDuration;
            MaxLives = original.MaxLives;
            UseHealthMeter = original.UseHealthMeter;
            HealthMeterScale = original.HealthMeterScale;
            HealthMeterFalloffSpeed = original.HealthMeterFalloffSpeed;
            PowerDecalPrefix = original.PowerDecalPrefix;
            PowerDecalLastPipPrefix = original.PowerDecalLastPipPrefix;
            NumPips = original.NumPips;
            HealthMeterRed = original.HealthMeterRed;
            HealthMeterGreen = original.HealthMeterGreen;
            HealthMeterBlue = original.HealthMeterBlue;
            HealthMeterOpacity = original.HealthMeterOpacity;
            MoneyDropMultiplier = original.MoneyDropMultiplier;
            AmmoDropMultiplier = original.AmmoDropMultiplier;
            LastStandHealth = original.LastStandHealth;
            Reflection = original.Reflection;
            ReflectionChance = original.ReflectionChance;
            ShowDamageNumbers = original.ShowDamageNumbers;
            ShowHealNumbers = original.ShowHealNumbers;
            AlwaysDissolveDeath = original.AlwaysDissolveDeath;
            ImmuneToDissolveDeath = original.ImmuneToDissolveDeath;
            DissolveDurationMultiplier = original.DissolveDurationMultiplier;
            ImpactGraphicOffset = original.ImpactGraphicOffset;
            IgnoreMapLootSetting = original.IgnoreMapLootSetting;
        }
	}
}
