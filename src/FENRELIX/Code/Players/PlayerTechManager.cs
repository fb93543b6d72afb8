/*
 * Keeps the player's weapon (tech) state in static lists: every weapon name the player data
 * defines, the weapon objects in storage, the names unlocked on the current map, and names read
 * from a save that are not yet rebuilt. init fills the name list from the "Player" unit data and
 * flags starting weapons as unlocked. unlockWeapon creates, flags and stores a new weapon and then
 * follows its bundled weapons. Saving writes stored and equipped weapon names, but loading keeps
 * only names and slots, so handOverSavedWeapons must run once the player unit exists to recreate
 * them. Which weapons count as unlocked is held in ProgressManager flags, not in these lists.
 */
using System.Collections.Generic;
using System;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Things.Units;
using FENRELIX.Code.Things;


namespace FENRELIX.Code.Players
{
    /// <summary>
    /// Due to the history of this game, tech and weapons are practically the same, so they will be used interchangeably for the time being.
    /// </summary>
    public class PlayerTechManager
    {
        /// <summary>
        /// Every weapon name from the player unit data, in data order; filled by init and walked by
        /// unlockAllTech.
        /// </summary>
        private static List<string> m_allWeaponNames = new List<string>();

        /// <summary>
        /// Weapon objects held in storage, unique by name because storeWeapon drops duplicates;
        /// init disposes and empties it.
        /// </summary>
        private static List<Weapon> m_storedWeapons = new List<Weapon>();
        /// <summary>
        /// Names unlocked since the last onWorldBegin, bundled weapons included.
        /// </summary>
        private static List<string> m_currentMapWeaponPickups = new List<string>();

        // Used to hold onto weapons in the load process.
        private static List<string> m_savedStoredWeapons = new List<string>();
        /// <summary>
        /// Parallel lists: entry i of the slot list is the slot for entry i of the name list; load
        /// adds them in pairs, and every other method that touches them clears both together.
        /// </summary>
        private static List<string> m_savedActiveWeapons = new List<string>();
        private static List<Weapon.SlotType> m_savedActiveWeaponSlots = new List<Weapon.SlotType>();

        /// <summary>
        /// Scratch list reused by retrieveRandomWeaponForSlot so no list is allocated per call; its
        /// contents only hold until the next call.
        /// </summary>
        private static List<Weapon> s_choices = new List<Weapon>();

        public PlayerTechManager()
        {

        }

        //======================
        // STATIC API 
        //======================

        public static void init()
        {
            m_allWeaponNames.Clear();

            // Order matters: stored weapons are disposed before the list is cleared, and the
            // WEAPONS_UNLOCKED flags are wiped before starting weapons are flagged again, so
            // afterwards only data marked m_starting counts as unlocked.
            foreach (Weapon weapon in m_storedWeapons)
            {
                weapon.Dispose();
            }
            m_storedWeapons.Clear();
            m_savedStoredWeapons.Clear();
            m_savedActiveWeapons.Clear();
            m_savedActiveWeaponSlots.Clear();

            ProgressManager.clearFlagSet(ProgressManager.FlagSet.WEAPONS_UNLOCKED);

            foreach (PlayerOwnedUnitData data in GameDataManager.getPlayerData("Player").m_playerUnits)
            {
                m_allWeaponNames.Add(data.m_name);

                // Player has standard
                if (data.m_starting)
                {
                    ProgressManager.setFlag(ProgressManager.FlagSet.WEAPONS_UNLOCKED, data.m_name);
                }
            }

            // This runs after the starting flags are set, so unlockWeapon returns early for
            // starting weapons because their flag is already present.
            if ( ConfigOptions.UnlockAllTech )
            {
                unlockAllTech();
            }
        }

        //-------------------------------------------

        public static void reset()
        {
            init();
        }



        //-------------------------------------------

        public static void unlockAllTech()
        {
            foreach (string techName in m_allWeaponNames)
            {
                // The player unit is fetched inside the loop; with no unit nothing is unlocked,
                // and names the unit already carries are skipped even if they are not flagged.
                Unit unit = PlayerManager.getPlayer().getUnit();
                if (unit != null)
                {
                    if (!unit.hasWeapon(techName))
                    {
                        unlockWeapon(techName);
                    }
                }
            }
        }

        //-------------------------------------------

        public static void unlock(string name)
        {
            unlockWeapon(name);
        }

        //-------------------------------------------

        public static List<string> getAllWeaponNames()
        {
            // Returns the live list, not a copy, so any change made by a caller alters what
            // unlockAllTech walks.
            return m_allWeaponNames;
        }

        //-------------------------------------------
        // When saving, we make sure all weapons are stored.
        // When loading, we clear all stored weapons and wait for weapons to be handed over to the player after it's been created.
        // We keep a copy of all the saved weapons to hand out to the player once it's assembled, though.
        public static void save(ISaveData saveData)
        {
            // Stored weapons.
            saveData.saveInt(m_storedWeapons.Count);
            // Layout written: stored count, one name per stored weapon, then equipped count and a
            // name plus slot for each. With two stored and one equipped weapon that is int 2,
            // name, name, int 1, name, slot; load reads in this exact order.
            foreach (Weapon weapon in m_storedWeapons)
            {
                saveData.saveString(weapon.getName());
            }

            // Active weapons.
            PlayerUnit playerUnit = PlayerManager.getFirstPlayerUnit();
            if (playerUnit != null)
            {
                List<Weapon> weapons = playerUnit.getWeapons();
                saveData.saveInt(weapons.Count);
                foreach (Weapon weapon in weapons)
                {
                    saveData.saveString(weapon.getName());
                    saveData.saveEnum(weapon.getData().SlotType); // So we know which slot it goes in.
                }
            }
            else
            {
                // Writing a zero keeps the layout complete when there is no player unit, so load
                // reads an empty equipped list.
                saveData.saveInt(0);
            }
        }

        /// <summary>
        /// Only names and slots are read here; no Weapon objects exist until handOverSavedWeapons
        /// runs with a unit.
        /// </summary>
        public static void load(ILoadData loadData)
        {
            m_savedStoredWeapons.Clear();
            {
                int count = loadData.loadInt();
                for (int i = 0; i < count; ++i)
                {
                    string weapon = loadData.loadString();
                    m_savedStoredWeapons.Add(weapon);
                }
            }

            m_savedActiveWeapons.Clear();
            m_savedActiveWeaponSlots.Clear();
            {
                int count = loadData.loadInt();
                for (int i = 0; i < count; ++i)
                {
                    string weaponName = loadData.loadString();
                    m_savedActiveWeapons.Add(weaponName);
                    Weapon.SlotType slot = (Weapon.SlotType)loadData.loadEnum(Weapon.SlotType.UNKNOWN.GetType());
                    m_savedActiveWeaponSlots.Add(slot);
                }
            }
        }

        //-------------------------------------------

        public static void handOverSavedWeapons(Unit unit)
        {
            // Collects every weapon recreated here so that upgrades are rebuilt only after both
            // stored and equipped weapons exist.
            List<Weapon> all = new List<Weapon>();

            // Stored weapons.
            foreach (string weaponName in m_savedStoredWeapons)
            {
                Weapon weapon = Weapon.createWeapon(weaponName, unit, World.getMap());
                if (weapon != null)
                {
                    // Goes through storeWeapon, so a name already in storage is not added twice,
                    // but the weapon is still added to all and gets its upgrades rebuilt.
                    storeWeapon(weapon);
                    all.Add(weapon);
                }
            }
            m_savedStoredWeapons.Clear();

            // Active weapons.
            {
                int sindex = 0;
                foreach (string weaponName in m_savedActiveWeapons)
                {
                    Weapon weapon = Weapon.createWeapon(weaponName, unit, World.getMap());
                    if (weapon != null)
                    {
                        Weapon.SlotType slot = m_savedActiveWeaponSlots[sindex];
                        unit.pickupWeaponDuringLoad(weapon, slot);
                        all.Add(weapon);
                    }

                    // Advanced even when createWeapon returns null, so later names stay matched
                    // with their saved slots.
                    ++sindex;
                }
            }
            m_savedActiveWeapons.Clear();
            m_savedActiveWeaponSlots.Clear();

            // Reapply upgrades to all weapons.
            foreach (Weapon weapon in all)
            {
                weapon.rebuildUpgrades();
            }
        }

        //-------------------------------------------

        public static void rebuildWeaponUpgrades()
        {
            // Covers stored weapons only; weapons equipped on the unit are not in m_storedWeapons.
            foreach (Weapon weapon in m_storedWeapons)
            {
                weapon.rebuildUpgrades();
            }
        }

        //-------------------------------------------

        public static Weapon unlockWeapon(string name)
        {
            // Returns null both for a name that is already unlocked and for a name createWeapon
            // cannot build, so the result alone does not tell the two apart.
            if (ProgressManager.hasFlag(ProgressManager.FlagSet.WEAPONS_UNLOCKED, name))
            {
                return null;
            }

            // The weapon is created for the first player unit and the current map even though it
            // goes into storage.
            Weapon weapon = Weapon.createWeapon(name, PlayerManager.getFirstPlayerUnit(), World.getMap());
            if (weapon != null)
            {
                weapon.rebuildUpgrades();

                // The flag is set before bundled weapons are unlocked, so a bundle that names this
                // weapon again stops at the check above instead of recursing forever.
                ProgressManager.setFlag(ProgressManager.FlagSet.WEAPONS_UNLOCKED, name);
                ScriptManager.onWeaponUnlocked(name);
                // Recorded on every unlock, bundled weapons included, until onWorldBegin clears
                // the list.
                m_currentMapWeaponPickups.Add(name);
                storeWeapon(weapon);

                foreach (string bundledWeapon in weapon.getBundledWeapons())
                {
                    unlockWeapon(bundledWeapon);
                }

                FENRELIX.Code.Things.GeneratorManager.checkForNewConversations();

                return weapon;
            }

            return null;
        }

        //-------------------------------------------

        public static void onWeaponPickedUp(string name)
        {
            // unlockWeapon does nothing for a name that is already unlocked, but the UI is told
            // about the pickup either way.
            unlockWeapon(name);
            InGameUI.onWeaponPickedUp(name);
        }

        //-------------------------------------------

        public static void storeWeapon(Weapon weapon)
        {
            // Storage is keyed by name: a second weapon with the same name is ignored rather than
            // swapped in.
            if (hasStoredWeapon(weapon.getName()))
            {
                return;
            }

            m_storedWeapons.Add(weapon);
        }

        //-------------------------------------------

        private static bool hasStoredWeapon(string name)
        {
            foreach (Weapon storedWeapon in m_storedWeapons)
            {
                if (storedWeapon.getName() == name)
                {
                    return true;
                }
            }

            return false;
        }

        //-------------------------------------------

        public static List<Weapon> getStoredWeapons()
        {
            return m_storedWeapons;
        }

        //-------------------------------------------

        public static Weapon retrieveWeapon(string name)
        {
            foreach (Weapon storedWeapon in m_storedWeapons)
            {
                if (storedWeapon.getName() == name)
                {
                    // Removing and returning at once keeps the foreach from moving on over a
                    // changed list, which would throw.
                    m_storedWeapons.Remove(storedWeapon);
                    return storedWeapon;
                }
            }

            return null;
        }

        //-------------------------------------------
        // Used when upgrading a unit.
        public static Weapon retrieveRandomWeaponForSlot(WeaponArsenal arsenal, Weapon.SlotType slot)
        {
            // Get all.
            s_choices.Clear();
            foreach (Weapon storedWeapon in m_storedWeapons)
            {
                // A weapon must match the slot and pass arsenal.canEquipWeapon; unlike
                // retrieveWeapon, the chosen weapon stays in storage.
                if (storedWeapon.getData().SlotType == slot && arsenal.canEquipWeapon(storedWeapon))
                {
                    s_choices.Add(storedWeapon);
                }
            }
            
            // Pick one.
            if (s_choices.Count > 0)
            {
                // With three matches, RandomMath.RandomInt is given 3 and its result indexes
                // s_choices; with no matches the method returns null.
                int index = RandomMath.RandomInt(s_choices.Count);
                return s_choices[index];
            }

            return null;
        }

        //-------------------------------------------

        public static Weapon inspectWeapon(string name)
        {
            // Same name lookup as retrieveWeapon, but the weapon stays in storage.
            foreach (Weapon storedWeapon in m_storedWeapons)
            {
                if (storedWeapon.getName() == name)
                {
                    return storedWeapon;
                }
            }

            return null;
        }

        //-------------------------------------------

        public static void onWorldBegin()
        {
            // Starts a fresh pickup record for each world and lets every stored weapon run its
            // onWorldStart.
            m_currentMapWeaponPickups.Clear();

            foreach (Weapon weapon in m_storedWeapons)
            {
                weapon.onWorldStart();
            }
        }

        //-------------------------------------------

        public static List<string> getCurrentMapWeaponPickups()
        {
            return m_currentMapWeaponPickups;
        }

        //-------------------------------------------

        public static void pickupSchematic(string seedName)
        {
            // Raises the per-seed counter by one and flags the seed as found, then asks both
            // managers to look for conversations that may now apply.
            ProgressManager.changeCounter(ProgressManager.CounterSet.SEEDS, seedName, 1);
            ProgressManager.setFlag(ProgressManager.FlagSet.SEEDS_FOUND, seedName);
            FENRELIX.Code.Things.GeneratorManager.checkForNewConversations();
            ObstacleManager.checkForNewConversations();
        }

        //-------------------------------------------

        public static void moveSavedWeaponsToStore()
        {
            // Turns the saved equipped names into stored names and drops their slots, so the next
            // handOverSavedWeapons stores these weapons instead of equipping them.
            m_savedStoredWeapons.AddRange(m_savedActiveWeapons);
            m_savedActiveWeapons.Clear();
            m_savedActiveWeaponSlots.Clear();
        }
    }
}
