/*
 * Tracks the loot lying on the map in a static list and builds loot from a static pool of Loot
 * objects registered with PoolManager. Loot is chosen by weighted random rolls over a named loot
 * table, with per-entry prerequisites, caps and a health-based frequency shift, then added to the
 * list. Money drops are instead split into pieces taken from the "Money" table. Deletion is
 * deferred: loot is queued in s_toDelete, and cleanupLoot later removes and disposes it, so m_loot
 * is never changed while it is being enumerated. Kill and drop totals give a drop multiplier, and
 * save/load write and rebuild each loot by name and location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.Things
{
    public class LootManager : ThingManager
    {
        /// <summary>
        /// Loot currently on the map; update, save, hasAnySchematics and the upgrade check in
        /// canDrop all walk this list.
        /// </summary>
        static private List<Loot> m_loot;
        /// <summary>
        /// Map things searched by activateById; nothing in this class adds to it.
        /// </summary>
        static private List<MapThing> m_inactive;
        static Pool<Loot> s_pool;
        /// <summary>
        /// Running totals compared by getDropMultiplier; reset zeroes both.
        /// </summary>
        static private int m_totalValueKilled = 0;
        static private int m_totalValueDropped = 0;
        /// <summary>
        /// Static, so the map passed to the most recently constructed LootManager is used by every
        /// static creation method.
        /// </summary>
        static private Map m_map;
        /// <summary>
        /// Loot waiting to be removed; filled by update, remove and reset, and emptied by
        /// cleanupLoot.
        /// </summary>
        static private List<Loot> s_toDelete = new List<Loot>();

        static LootManager()
        {
            m_loot = new List<Loot>();
            m_inactive = new List<MapThing>();
            s_pool = new Pool<Loot>(125, (p) => { return new Loot(p); });
            PoolManager.add(s_pool);
        }

        /// <summary>
        /// Only stores the map; the lists and pool are shared statics set up once by the static
        /// constructor.
        /// </summary>
        public LootManager(Map map)
        {
            m_map = map;
        }

        public override void update(float ticksPerSecond)
        {
            // Loot that reports DEAD is only queued here, because removing it from m_loot inside
            // this foreach would break the enumeration.
            foreach (Loot loot in m_loot)
            {
                if (loot.update(ticksPerSecond) == LifeStatus.DEAD)
                {
                    s_toDelete.Add( loot );
                }
            }
            // Also deletes anything queued by remove() since the last update.
            cleanupLoot();
        }

        private void cleanupLoot()
        {
            foreach (Loot loot in s_toDelete)
            {
                delete(loot);
            }
            // Cleared after the loop so each queued loot is deleted once.
            s_toDelete.Clear();
        }

        public override void gatherThingsToDraw(List<Thing>[] drawLists)
        {
            Rectangle cameraArea = Camera.getArea();
            // Candidates come from the grid query for the camera area, not from m_loot.
            List<Loot> lootStuffs = GridManager.getLoots(cameraArea);
            foreach (Loot loot in lootStuffs)
            {
                if (loot.isVisible())
                {
                    // Loot is drawn if its own area overlaps the camera or it reports itself as on
                    // camera.
                    if (cameraArea.Intersects(loot.getArea()) ||
                        loot.isOnCamera())
                    {
                        // DrawLayer picks which of the draw lists receives the loot.
                        drawLists[(int)loot.DrawLayer].Add(loot);
                    }
                }
            }
        }

        public void save(ISaveData saveData)
        {
            // Format is a count followed by a name and a location per loot; load reads back in the
            // same order.
            int size = m_loot.Count;
            saveData.saveInt(size);
            foreach (Loot loot in m_loot)
            {
                saveData.saveString(loot.getName());
                saveData.saveVector2(loot.getLocation());
            }
        }

        public void load(ILoadData loadData)
        {
            // Clears the totals and disposes all current loot before the saved set is rebuilt.
            reset();
            int size = loadData.loadInt();
            for (int i = 0; i < size; i++)
            {
                String name = loadData.loadString();
                Vector2 location = loadData.loadVector2();
                // Takes the first entry with this name across every loot table; names with no
                // match are skipped, so fewer loot than the saved count may be rebuilt.
                LootData data = GameDataManager.getLootTableData().SelectMany(table => table.m_loot).FirstOrDefault(loot => loot.m_name == name);
                if (data != null)
                {
                    // Rebuilt loot gets a null map thing, so any link to the thing that dropped it
                    // is not restored.
                    add(create(location, data, null, m_map));
                }
            }
        }

        /////////////////////////////////////////////////////////////////
        // LootManager.
        /////////////////////////////////////////////////////////////////

        public static void scoreKill(Unit unit)
        {
            // Kills of player-controlled units add nothing to the killed total.
            if (unit.isPlayerControlled())
            {
                return;
            }
            m_totalValueKilled += unit.getScoreValue();
        }

        /// <summary>
        /// Example: killed 100, dropped 40 gives 4.0 (40 &lt; 50); dropped 70 gives 2.0; dropped
        /// 100 or more gives 0.5. With nothing killed it stays 1.0.
        /// </summary>
        public static double getDropMultiplier()
        {
            if (m_totalValueKilled == 0)
            {
                return 1.0;
            }
            if (m_totalValueDropped < m_totalValueKilled / 2.0)
            {
                return 4.0;
            }
            if (m_totalValueDropped < m_totalValueKilled)
            {
                return 2.0;
            }
            return 0.5;
        }

        public static void moneyLooted(int value)
        {
            m_totalValueDropped += value;
        }

        /// <summary>
        /// Null loot is ignored, so callers can pass a create result straight through.
        /// </summary>
        public static void add(Loot loot)
        {
            if( loot == null )
            {
                return;
            }
            m_loot.Add(loot);
        }

        /// <summary>
        /// Removal is deferred until the next cleanupLoot, run by update or reset.
        /// </summary>
        public static void remove(Loot loot)
        {
            s_toDelete.Add(loot);
        }

        private static void delete (Loot loot)
        {
            m_loot.Remove(loot);
            loot.Dispose();
        }

        /// <summary>
        /// All loot is queued and disposed through cleanupLoot before the list is cleared, so none
        /// is dropped without Dispose.
        /// </summary>
        public override void reset()
        {
            m_totalValueKilled = 0;
            m_totalValueDropped = 0;
            s_toDelete.AddList(m_loot);
            cleanupLoot();
            m_loot.Clear();
        }

        public static List<Loot> getAll()
        {
            // Returns the live list, not a copy; changes made by callers change the manager's
            // state.
            return m_loot;
        }

        public static bool hasAnySchematics()
        {
            foreach (Loot loot in m_loot)
            {
                if (loot.Data.TypeOfLoot == LootData.LootType.SCHEMATIC)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fetches from the pool and initialises the loot but does not add it to m_loot; callers
        /// must call add.
        /// </summary>
        public static Loot create(Vector2 location, LootData data, MapThing mapThing, Map map)
        {
            Loot retVal = s_pool.Fetch();
            retVal.init(location, data, mapThing, map);
            return retVal;
        }

        /// <summary>
        /// Walks the Money table from its last entry toward the first, dropping an entry whenever
        /// its value still fits the remainder. Example with values 1, 5, 10 and value 17: 10 fits
        /// (total 10), 10 no longer fits so step to 5, 5 fits (15), step to 1, then 1 twice (17).
        /// </summary>
        public static void dropMoneyValue(int value, Vector2 location, Unit target)
        {
            LootTableData tableData = GameDataManager.getLootTableData("Money");
            int dataIndex = tableData.m_loot.Count - 1;
            int dropValue = 0;
            while (dropValue < value)
            {
                LootData data = tableData.m_loot[dataIndex];
                int dropSize = (int)data.Value;
                if (dropSize <= value - dropValue)
                {
                    // Each piece lands up to 384 units away on each axis.
                    Vector2 randomOffset = new Vector2(
                        RandomMath.RandomFloat(-384.0f, 384.0f),
                        RandomMath.RandomFloat(-384.0f, 384.0f)
                    );
                    add(create(location + randomOffset, data, null, m_map));
                    dropValue += dropSize;
                }
                else
                {
                    dataIndex--;
                }
            }
        }

        public static List<Loot> create(MapThing mapThing)
        {
            return create(mapThing, 0.0f);
        }

        public static List<Loot> create(MapThing mapThing, float randomOffset)
        {
            // The map thing's name is used as the loot table name.
            List<Loot> loots = generateLoot(mapThing, mapThing.getName(),
                Functions.getVector2(mapThing.getLocation()), randomOffset, null);
            foreach(Loot loot in loots)
            {
                add(loot);
            }
            return loots;
        }

        public static List<Loot> create(string tableName, Vector2 location)
        {
            return create(tableName, location, 0.0f, null);
        }

        public static List<Loot> create(string tableName, Vector2 location, float randomOffset, LivingThing droppedBy)
        {
            // No map thing is linked; droppedBy only scales cash and ammo counts below.
            List<Loot> loots = generateLoot(null, tableName, location, randomOffset, droppedBy);
            foreach (Loot loot in loots)
            {
                add(loot);
            }
            return loots;
        }

        /// <summary>
        // On a scale from 0 to 1, how badly does the player need
        // healing?
        /// </summary>
        private static float getDynamicFraction()
        {
            // Example: max health 100, health 40, tonic MaxAmmo 3, 1 carried plus 1 on camera: 50
            // per tonic, available 40+100=140, total 100+150=250, result 1-0.56=0.44.
            int available = 0;
            int total = 0;
            PlayerUnit player = PlayerManager.getFirstPlayerUnit();
            if (player == null)
            {
                // With no player, or a player at zero health, the result is 0 and dynamic
                // frequencies sit at their minimum.
                return 0;
            }
            
            available = player.getHealth();
            if (available == 0)
            {
                return 0;
            }
            total += player.getMaxHealth();
            Weapon healthTonics = player.getWeapon("HealthPotion");
            if (healthTonics != null)
            {
                // Each tonic counts as half of max health, truncated to an int.
                int valuePerHealthTonic = (int)(total * 0.5f);
                int numHealthTonics = healthTonics.getData().MaxAmmo;
                int numFoundHealthTonics = healthTonics.getAmmo();
                foreach (Loot loot in getAll())
                {
                    if (loot.Data.TypeOfLoot == LootData.LootType.AMMO && loot.getName().Equals("HealthPotion")
                        && loot.isOnCamera())
                    {
                        numFoundHealthTonics++;
                    }
                }
                // Tonics found can count only up to the tonic's MaxAmmo.
                numFoundHealthTonics = Math.Min(numFoundHealthTonics, numHealthTonics);
                available += numFoundHealthTonics * valuePerHealthTonic;
                total += numHealthTonics * valuePerHealthTonic;
            }
            float fraction = (float)available / total;
            return 1.0f - fraction;
        }

        private static List<Loot> generateLoot(MapThing mapThing, string tableName, Vector2 location, float randomOffset, LivingThing droppedBy)
        {
            List<Loot> lootStuffs = new List<Loot>();
            if (tableName == null)
            {
                return lootStuffs;
            }
            LootTableData tableData = GameDataManager.getLootTableData(tableName);
            if (tableData == null)
            {
                return lootStuffs;
            }
            float dynamicFraction = getDynamicFraction();
            List<LootData> generatedLootData = new List<LootData>();
            // Each roll picks at most one table entry; entries already picked in this call can
            // change what canDrop allows on later rolls.
            int numRolls = RandomMath.RandomInt(tableData.NumDropsMin, tableData.NumDropsMax);
            for (int i = 0; i < numRolls; ++i)
            {
                // It would be nice to precalculate this value and store it as a member of the table class.
                // However doing so would ignore that the per drop conditions may change.
                int numFrequencyPoints = 0;
                foreach (LootData lootData in tableData.m_loot)
                {
                    if (canDrop(lootData, generatedLootData))
                    {
                        int frequency = lootData.Frequency;
                        if (lootData.DynamicFrequencyMax > 0)
                        {
                            // Example: min 10, max 50, fraction 0.44 gives 27.6, truncated to 27.
                            // Entries with DynamicFrequencyMax of 0 or less keep their fixed
                            // Frequency.
                            frequency = (int)MathHelper.Lerp(lootData.DynamicFrequencyMin, lootData.DynamicFrequencyMax, dynamicFraction);
                        }
                        numFrequencyPoints += frequency;
                    }
                }
                // Example: frequencies 3, 5, 2 total 10; searchIndex 4 goes 4-3=1, then 1-5=-4,
                // which picks the second entry. Both loops must skip the same entries and compute
                // the same frequencies for the index to line up; they do because generatedLootData
                // is unchanged between them.
                int searchIndex = RandomMath.RandomInt(numFrequencyPoints);
                foreach (LootData lootData in tableData.m_loot)
                {
                    if (canDrop(lootData, generatedLootData))
                    {
                        int frequency = lootData.Frequency;
                        if (lootData.DynamicFrequencyMax > 0)
                        {
                            frequency = (int)MathHelper.Lerp(lootData.DynamicFrequencyMin, lootData.DynamicFrequencyMax, dynamicFraction);
                        }
                        searchIndex -= frequency;
                        if (searchIndex < 0)
                        {
                            generatedLootData.Add(lootData);
                            break;
                        }
                    }
                }
            }
            // Actually drop the loot.
            foreach (LootData lootData in generatedLootData)
            {
                // Blank entries use up a roll but drop nothing.
                if (lootData.TypeOfLoot == LootData.LootType.BLANK)
                {
                    continue;
                }
                int numDrops = 1;
                if (droppedBy != null)
                {
                    if (lootData.TypeOfLoot == LootData.LootType.CASH)
                    {
                        // The multiplier is rounded by RandomRound; if that gives 0, the entry
                        // drops nothing.
                        numDrops = RandomMath.RandomRound(numDrops * droppedBy.m_lifeData.MoneyDropMultiplier);
                    }
                    else if (lootData.TypeOfLoot == LootData.LootType.AMMO)
                    {
                        numDrops = RandomMath.RandomRound(numDrops * droppedBy.m_lifeData.AmmoDropMultiplier);
                    }
                }
                for (int i = 1; i <= numDrops; ++i)
                {
                    Vector2 dropAt = location;
                    // The offset is uniform over a square of half-width randomOffset; zero or
                    // negative drops at the exact location.
                    if (randomOffset > 0)
                    {
                        Vector2 randomOffsetVector = new Vector2(
                           RandomMath.RandomFloat(-randomOffset, randomOffset),
                           RandomMath.RandomFloat(-randomOffset, randomOffset));
                        dropAt = Vector2.Add(dropAt, randomOffsetVector);
                    }
                    Loot newLoot = create(dropAt, lootData, mapThing, m_map);
                    lootStuffs.Add(newLoot);
                }
            }

            return lootStuffs;
        }

        /// <summary>
        /// An entry is allowed only if its prerequisites are met, its cap is not reached by entries
        /// already picked in this call, and, for upgrades, it is not yet unlocked, not already
        /// picked and not already on the map.
        /// </summary>
        private static bool canDrop(LootData lootData, List<LootData> generatedLootData)
        {
            if (!hasPrereqs(lootData))
            {
                return false;
            }
            // Cap equal to int.MaxValue means uncapped, so the counting is skipped.
            if (lootData.Cap < int.MaxValue)
            {
                int numGenerated = 0;
                foreach (LootData generated in generatedLootData)
                {
                    if (generated.m_name == lootData.m_name)
                    {
                        numGenerated++;
                    }
                }
                if (numGenerated >= lootData.Cap)
                {
                    return false;
                }
            }
            switch (lootData.TypeOfLoot)
            {
                case LootData.LootType.SCHEMATIC:
                case LootData.LootType.TURRET:
                    return true;
                case LootData.LootType.UPGRADE:
                    if (ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_UNLOCKED, lootData.m_name))
                    {
                        return false;
                    }
                    if (generatedLootData.Contains(lootData))
                    {
                        return false;
                    }
                    foreach (Loot loot in LootManager.getAll())
                    {
                        if (loot.getName() == lootData.m_name)
                        {
                            return false;
                        }
                    }
                    return true;
                default:
                    return true;
            }
        }

        private static bool hasPrereqs(LootData lootData)
        {
            // Entries need at least NumLevelsCompletePrereq maps completed and, if a WeaponPrereq
            // is set, that weapon unlocked.
            if (ProgressHelper.getNumMapsCompleted() < lootData.NumLevelsCompletePrereq)
            {
                return false;
            }
            if (lootData.WeaponPrereq != null
                && false == ProgressManager.hasFlag(ProgressManager.FlagSet.WEAPONS_UNLOCKED, lootData.WeaponPrereq)
                )
            {
                return false;
            }
            return true;
        }

        public static void activateById (int id)
        {
            // Every matching map thing is activated and has loot generated; the loop does not stop
            // at the first match.
            foreach (MapThing mapThing in m_inactive)
            {
                if (mapThing.getID() == id)
                {
                    mapThing.m_active = true;
                    create(mapThing, 0.0f);
                }
            }
        }
    }
}
