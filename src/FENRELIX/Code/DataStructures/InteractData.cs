/*
 * Holds the settings for an interaction, fills them from the attributes of an Interact XML
 * element, clones them, and collects the texture names they refer to. The static constructor
 * caches the class's instance fields once, and Copy uses that cached list to clone value-type and
 * string fields by reflection. getTextureNames walks the [Package] properties first and then each
 * named conversation. All of these calls share one visited set, so no object is processed twice.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.DataStructures
{
	public class InteractData : GameData
	{
        public enum BuildPlotType 
        {
            UPGRADE = 0,
            WORLD,
            STRUCTURE,
            STRUCTURE_LAND_POINT,
            SIMPLE_GARDEN,
            WEAPON,
            GOAL_UPGRADE,
        };

        /// <summary>
        /// Shared instance with the parameterless constructor's defaults and a Distance of 150. It
        /// is built before fields_of_class is assigned, which works because the constructor it runs
        /// never calls Copy.
        /// </summary>
        public static readonly InteractData LootInteractData;
        static InteractData()
        {
            LootInteractData = new InteractData();
            LootInteractData.Distance = 150;

            // Instance fields include the private backing fields of the auto-properties, so
            // NonPublic is what lets Copy reach values such as Distance that have only a private
            // setter.
            fields_of_class = typeof(InteractData).GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// Defaults for a fresh instance. The copy constructor skips them because Copy overwrites
        /// these fields from the original anyway.
        /// </summary>
        public InteractData()
        {
            LoadMapDelay = 0.5f;
            AmmoAmount = 999999;
            NumUses = int.MaxValue;
            Conversations = new List<string>();
        }
        public InteractData(InteractData original)
        {
            // The list must exist before Copy runs, because Copy clears it and refills it from the
            // original.
            Conversations = new List<string>();
            Copy(original);
        }

        public float Distance { get; private set; }
        public bool AutoActivate { get; private set; }
        public float OffsetX { get; private set; }
        public float OffsetY { get; private set; }
        public float NoEnemiesInDistance { get; private set; }

        [Package]
        public string UnuseableAnimation { get; private set; }
        [Package]
        public string VisualFx { get; private set; }
        [Package]
        public string LureFx { get; private set; }
        public string AudioFx { get; private set; }
        public string AudioFx2 { get; private set; }
        [Package]
        public string OnUseAnimation { get; private set; }
        [Package]
        public string ToggleOffAnimation { get; private set; }

        public int NumUses { get; private set; }
        public float Cooldown { get; private set; }
        public bool IsToggle { get; private set; }
        public string ConfirmStringId { get; private set; }
        public bool RequireUseableSeedToConfirm { get; private set; }
        public string OpenMenu { get; private set; }
        public float OpenMenuDelay { get; private set; }
        public string OpenOvermap { get; private set; }
        public string LoadMap { get; private set; }
        public bool LoadPreviousMap { get; private set; }
        public float LoadMapDelay { get; private set; }
        public string UnitProfile { get; private set; }
        public List<string> Conversations { get; private set; }
        public bool UseChoiceScreen { get; private set; }
        [Package]
        public string ConversationAvailableFx { get; private set; }
        [Package]
        public string UserAnimation { get; private set; }
        [Package]
        public string UserFx { get; private set; }
        public float UserVelocity { get; private set; }
        public float UserUpwardVelocity { get; private set; }
        public string UpgradeWeapon { get; private set; }
        public string UpgradeUnit { get; private set; }
        public bool HealsUser { get; private set; }
        public string RefillWeaponAmmo { get; private set; }
        public int AmmoAmount { get; private set; }
        public bool SpendGoalPiece { get; private set; }
        public bool AllowStructureUpgrade { get; private set; }
        [Package]
        public string PlantAnimation { get; private set; }
        public bool BuildPlot { get; private set; }
        public BuildPlotType PlotType { get; private set; }
        public bool DestroyWhenBuiltOn { get; private set; }
        public bool DestroyOnUse { get; private set; }

        private static FieldInfo[] fields_of_class;
        /// <summary>
        /// Makes this instance match original. Value-type and string fields are set by reflection,
        /// and Conversations is rebuilt as this instance's own list, so later edits to one
        /// instance's list do not show in the other.
        /// </summary>
        public void Copy(InteractData original)
        {
            foreach(FieldInfo info in fields_of_class)
            {
                // Strings are immutable, so sharing the reference is enough. Fields of any other
                // reference type are left untouched here, so each one needs explicit handling like
                // Conversations below.
                if (info.FieldType.IsValueType || info.FieldType == typeof(string))
                {
                   info.SetValue(this, info.GetValue(original));
                }
            }

            Conversations.Clear();
            foreach(string name in original.Conversations)
            {
                Conversations.Add(name);
            }
        }

        /// <summary>
        /// Adds the textures named by the [Package] properties and by each listed conversation. The
        /// visited set is checked and updated first, so an object reached again through a shared or
        /// cyclic reference adds nothing.
        /// </summary>
        public override void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            if (visited.Contains(this))
                return;

            visited.Add(this);

            PackageAttribute.GetTextureNames(this, textures, visited);

            foreach(string conv in Conversations)
            {
                // A name with no registered conversation gives null and is skipped.
                ConversationData data = GameDataManager.getConversationData(conv);
                if (data != null)
                {
                    data.getTextureNames(textures, visited);
                }
            }
        }

        /// <summary>
        /// Acts only when the reader is on an Interact element and passes each attribute by name to
        /// setPropertyByName. Child nodes are not read, so advancing past the element is left to
        /// the caller.
        /// </summary>
        public static void read(InteractData interactData, XmlTextReader reader)
        {
            if (reader.Name.Equals("Interact"))
            {
                while (reader.MoveToNextAttribute())
                {
                    GameDataManager.setPropertyByName(interactData, reader);
                }
            }
        }
	}
}
