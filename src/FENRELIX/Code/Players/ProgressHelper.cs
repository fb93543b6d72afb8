/*
 * Static helpers that read and change game progress kept in ProgressManager's named flag sets and
 * counter sets. They cover money, experience, goal pieces, map flags, scores and onslaught
 * bitmasks, and this class keeps no state of its own apart from two public name lists. New game
 * plus takes two steps in order. unlockNewGamePlus bumps the completion count and saves a snapshot
 * under the profile name plus "_newGamePlus". setupNewGamePlus loads that snapshot with ".sav"
 * appended, then clears most story progress while keeping counters it does not touch, such as
 * money and experience.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Players
{
    public class ProgressHelper
    {
        /// <summary>
        /// Adds one point per entry in several flag sets, ten per experience level, the total size
        /// of STRUCTURE_RANKS, the entry count of UNIT_DEATHS, and two GENERAL counters. Example: 3
        /// goal pieces banked, level 2, nothing else, and one story completion gives 3 + 20 + 100 =
        /// 123.
        /// </summary>
        public static int getScore()
        {
            int score = getGoalPiecesBanked() +
                        getExperienceLevel() * 10 +
                        ProgressManager.getFlagSetCount( ProgressManager.FlagSet.MAPS_COMPLETE ) +
                        ProgressManager.getFlagSetCount( ProgressManager.FlagSet.CONVERSATIONS_COMPLETE ) +
                        ProgressManager.getFlagSetCount( ProgressManager.FlagSet.SEEDS_FOUND ) +
                        ProgressManager.getFlagSetCount( ProgressManager.FlagSet.WEAPONS_UNLOCKED ) +
                        ProgressManager.getFlagSetCount( ProgressManager.FlagSet.WEAPONS_FIRED ) +
                        ProgressManager.getFlagSetCount( ProgressManager.FlagSet.UPGRADES_UNLOCKED ) +
                        ProgressManager.getFlagSetCount( ProgressManager.FlagSet.QUESTS_TURNED_IN ) +
                        ProgressManager.getFlagSetCount( ProgressManager.FlagSet.CHALLENGE_FIRST_PRIZE ) +
                        ProgressManager.getCounterSetTotalSize( ProgressManager.CounterSet.STRUCTURE_RANKS ) +
                        ProgressManager.getCounterSetSize( ProgressManager.CounterSet.UNIT_DEATHS ) +
                        ProgressManager.getCounterValue( ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_WEAPON_LEVEL ) +
                        ProgressManager.getCounterValue( ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_IDOLS_WHEN_SPAWNS_COMPLETED );

            // Completions are capped at 2, so the new-game-plus bonus is at most 200.
            int newGamePlus = Math.Min( 2, ProgressManager.getCounterValue( ProgressManager.CounterSet.GENERAL, ProgressManager.STORY_MODE_COMPLETIONS ) );

            return score + newGamePlus * 100;
        }

        public static int getGoalPiecesBanked()
        {
            return ProgressManager.getCounterValue( ProgressManager.CounterSet.GENERAL, ProgressManager.GOAL_PIECES_BANKED );
        }

        public static int getGoalPiecesOnPlayer()
        {
            return ProgressManager.getCounterValue( ProgressManager.CounterSet.GENERAL, ProgressManager.GOAL_PIECES_ON_PLAYER );
        }

        public static void pickUpGoalPiece()
        {
            ProgressManager.changeCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.GOAL_PIECES_ON_PLAYER, 1 );
        }

        /// <summary>
        /// Moves one piece from carried to banked in two separate counter changes, without checking
        /// that any piece is carried.
        /// </summary>
        public static void bankGoalPiece()
        {
            ProgressManager.changeCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.GOAL_PIECES_ON_PLAYER, -1 );
            ProgressManager.changeCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.GOAL_PIECES_BANKED, 1 );
        }

        /// <summary>
        /// Outcomes of attemptPurchase. Only an unaffordable cost is reported as a failure.
        /// </summary>
        public enum PurchaseResult
        {
            SUCCESS,
            NOT_ENOUGH_MONEY,
        }

        /// <summary>
        /// The check is strictly greater-than, so a cost equal to the balance succeeds and leaves
        /// MONEY at 0. Example: money 50 and cost 50 succeeds, while cost 51 returns
        /// NOT_ENOUGH_MONEY and changes nothing. On success the same amount is also added to
        /// MONEY_SPENT.
        /// </summary>
        public static PurchaseResult attemptPurchase( int cost )
        {
            if( cost > ProgressManager.getCounterValue( ProgressManager.CounterSet.GENERAL, ProgressManager.MONEY ) )
            {
                return PurchaseResult.NOT_ENOUGH_MONEY;
            }

            ProgressManager.changeCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.MONEY, -cost );
            ProgressManager.changeCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.MONEY_SPENT, cost );

            return PurchaseResult.SUCCESS;
        }

        /// <summary>
        /// Same test as attemptPurchase, without changing any counter.
        /// </summary>
        public static bool canAfford( int cost )
        {
            if( cost > ProgressManager.getCounterValue( ProgressManager.CounterSet.GENERAL, ProgressManager.MONEY ) )
            {
                return false;
            }

            return true;
        }

        public static int getMoney()
        {
            return ProgressManager.getCounterValue( ProgressManager.CounterSet.GENERAL, ProgressManager.MONEY );
        }

        public static void depositMoney( int amount )
        {
            ProgressManager.changeCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.MONEY, amount );
        }

        /// <summary>
        /// Finds the weapon named by the seed's UpgradeWeapon through PlayerTechManager first, then
        /// on the first player unit. It is true if either lookup finds it, and false when the seed
        /// has no generator data.
        /// </summary>
        public static bool hasWeaponForSeed( string seedName )
        {
            GeneratorData data = GameDataManager.getGeneratorData( seedName );
            if( data != null )
            {
                string weaponName = data.m_thingData.Interaction.UpgradeWeapon;
                Weapon weapon = PlayerTechManager.inspectWeapon( weaponName );
                if( weapon == null )
                {
                    weapon = PlayerManager.getFirstPlayerUnit().getWeapon( weaponName );
                }

                if( weapon != null )
                {
                    return true;
                }
            }

            return false;
        }

        public static int getExperience()
        {
            return ProgressManager.getCounterValue( ProgressManager.CounterSet.GENERAL, ProgressManager.EXPERIENCE );
        }

        public static int getExperienceLevel()
        {
            return ProgressManager.getCounterValue( ProgressManager.CounterSet.GENERAL, ProgressManager.EXPERIENCE_LEVEL );
        }

        /// <summary>
        /// Adds the amount to both the overall EXPERIENCE counter and the MAP_EXPERIENCE counter.
        /// </summary>
        public static void grantExpereience( int amount )
        {
            ProgressManager.changeCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.EXPERIENCE, amount );
            ProgressManager.changeCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.MAP_EXPERIENCE, amount );
        }

        /// <summary>
        /// Experience is set to 0 rather than reduced by a threshold, so any experience above the
        /// level-up point is dropped.
        /// </summary>
        public static void levelUp()
        {
            ProgressManager.setCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.EXPERIENCE, 0 );
            ProgressManager.changeCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.EXPERIENCE_LEVEL, 1 );
        }

        public static int getTotalScore()
        {
            // Sums the whole HARDCORE_SCORES set through getCounterSetTotalSize, rather than
            // reading one counter.
            return ProgressManager.getCounterSetTotalSize( ProgressManager.CounterSet.HARDCORE_SCORES );
        }

        /// <summary>
        /// Counts the upgrades of the "1_BaseAttacker" unit data whose rank counter is above 0.
        /// </summary>
        public static int getNumEnemyUpgradesActive()
        {
            UnitData enemyData = GameDataManager.getUnitData( "1_BaseAttacker" );

            int num = 0;

            foreach( UpgradeData enemyUpgrade in enemyData.Upgrades )
            {
                if( ProgressManager.getCounterValue( ProgressManager.CounterSet.UPGRADE_RANKS, enemyUpgrade.m_name ) > 0 )
                {
                    ++num;
                }
            }

            return num;
        }

        /// <summary>
        /// Onslaught scores share the UPGRADE_RANKS counter set, keyed by the onslaught's name.
        /// </summary>
        public static int getLastOnslaughtScore( string onslaught )
        {
            return ProgressManager.getCounterValue( ProgressManager.CounterSet.UPGRADE_RANKS, onslaught );
        }

        public static void setLastOnlaughtScore( int score, string onslaught )
        {
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, onslaught, score );
        }

        /// <summary>
        /// Builds a bitmask with bit i set when enemy upgrade i has a rank above 0, and counts
        /// those upgrades in num. A stored mask with more set bits than num is kept and returned.
        /// Otherwise the new mask is stored and returned. Only bit counts are compared, not which
        /// bits are set. Example: upgrades 0 and 2 active give mask 5 (101) and num 2. A stored 7
        /// (three bits) is returned as is, while a stored 3 (two bits) is replaced by 5.
        /// </summary>
        public static int getOnslaughtScore( string onslaught )
        {
            UnitData enemyData = GameDataManager.getUnitData( "1_BaseAttacker" );

            int onslaughtSetScore = 0;
            int num = 0;
            for( int i = 0; i < enemyData.Upgrades.Count; ++i )
            {
                UpgradeData enemyUpgrade = enemyData.Upgrades[i];
                if( ProgressManager.getCounterValue( ProgressManager.CounterSet.UPGRADE_RANKS, enemyUpgrade.m_name ) > 0 )
                {
                    onslaughtSetScore |= ( 1 << i );
                    ++num;
                }
            }

            int lastOnslaughtScore = getLastOnslaughtScore( onslaught );
            int tmp = lastOnslaughtScore;
            int bitCount = 0;

            // Counts set bits by clearing the lowest one each pass. Example: 6 (110) becomes 4
            // (100) and then 0, which is two passes.
            while( tmp != 0 )
            {
                tmp &= ( tmp - 1 );
                bitCount++;
            }

            if( bitCount > num )
            {
                return lastOnslaughtScore;
            }

            setLastOnlaughtScore( onslaughtSetScore, onslaught );

            return onslaughtSetScore;
        }

        /// <summary>
        /// Starts at 1. For each enemy upgrade whose rank counter is nonzero, it adds every
        /// ScoreValueMultiplier change found in all of that upgrade's listed ranks. Example: one
        /// active upgrade with two ranks, each carrying "0.25", gives 1.5.
        /// </summary>
        public static float calcXpMultiplier()
        {
            UnitData enemyData = GameDataManager.getUnitData( "1_BaseAttacker" );

            float multiplier = 1;

            foreach( UpgradeData enemyUpgrade in enemyData.Upgrades )
            {
                if( ProgressManager.getCounterValue( ProgressManager.CounterSet.UPGRADE_RANKS, enemyUpgrade.m_name ) != 0 )
                {
                    foreach( UpgradeData.Rank rank in enemyUpgrade.m_ranks )
                    {
                        foreach( UpgradeData.Rank.Change change in rank.m_changes )
                        {
                            if( change.m_type == AttributeType.ScoreValueMultiplier )
                            {
                                // Parsing with InvariantCulture reads a '.' decimal point the same
                                // way under any system locale.
                                multiplier += float.Parse( change.m_newValue, System.Globalization.CultureInfo.InvariantCulture );
                            }
                        }
                    }
                }
            }

            return multiplier;
        }

        public static bool isCasualMode()
        {
            return ProgressManager.hasFlag( ProgressManager.FlagSet.FLAGS, ProgressManager.CASUAL_MODE );
        }

        public static bool isHardcoreMode()
        {
            return ProgressManager.hasFlag( ProgressManager.FlagSet.FLAGS, ProgressManager.HARDCORE_MODE );
        }

        public static void unlockMap( string mapName )
        {
            ProgressManager.setFlag( ProgressManager.FlagSet.MAPS_UNLOCKED, mapName );
        }

        public static bool isMapSaved( string mapName )
        {
            return ProgressManager.hasFlag( ProgressManager.FlagSet.MAPS_SAVED, mapName );
        }

        /// <summary>
        /// Drops the saved world state and the MAPS_SAVED flag. The map's unlocked and completed
        /// flags stay set.
        /// </summary>
        public static void eraseMapProgress( string mapName )
        {
            ProgressManager.clearWorldState( mapName );
            ProgressManager.removeFlag( ProgressManager.FlagSet.MAPS_SAVED, mapName );
        }

        public static bool isMapUnlocked( string mapName )
        {
            return ProgressManager.hasFlag( ProgressManager.FlagSet.MAPS_UNLOCKED, mapName );
        }

        public static int getNumMapsCompleted()
        {
            return ProgressManager.getFlagSetCount( ProgressManager.FlagSet.MAPS_COMPLETE );
        }

        public static bool isMapCompleted( string name )
        {
            return ProgressManager.hasFlag( ProgressManager.FlagSet.MAPS_COMPLETE, name );
        }

        /// <summary>
        /// Clears every MAPS_SAVED flag and then restores the one for "ProtoTown03" if it was set
        /// before. World states are not cleared here.
        /// </summary>
        public static void eraseNonHubMapProgress()
        {
            bool hasOriginalHubMap = false;
            if( isMapSaved( "ProtoTown03" ) )
            {
                hasOriginalHubMap = true;
            }
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.MAPS_SAVED );
            if( hasOriginalHubMap )
            {
                ProgressManager.setFlag( ProgressManager.FlagSet.MAPS_SAVED, "ProtoTown03" );
            }
        }

        /// <summary>
        /// Returns the entry in MAP_STARTS changed most recently, or null when the set is missing
        /// or empty.
        /// </summary>
        public static string getLastMapStarted()
        {
            List<KeyValuePair<string, ProgressManager.Counter>> sortedList = getCounterSetSortedByAge( ProgressManager.CounterSet.MAP_STARTS );

            if( sortedList == null )
            {
                return null;
            }

            if( sortedList.Count > 0 )
            {
                return sortedList[0].Key;
            }

            return null;
        }

        /// <summary>
        /// Same newest-first walk, but skips "ProtoTown03". Returns null if that is the only entry.
        /// </summary>
        public static string getLastNonHubMapStarted()
        {
            List<KeyValuePair<string, ProgressManager.Counter>> sortedList = getCounterSetSortedByAge( ProgressManager.CounterSet.MAP_STARTS );

            if( sortedList == null )
            {
                return null;
            }

            foreach( KeyValuePair<string, ProgressManager.Counter> pair in sortedList )
            {
                if( pair.Key != "ProtoTown03" )
                {
                    return pair.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies the dictionary into a list, so sorting leaves the stored set untouched. The
        /// comparison has its arguments reversed, which puts the newest LastTimeChanged first.
        /// List.Sort is not stable, so entries with equal times may come out in any order. Returns
        /// null when the set does not exist.
        /// </summary>
        public static List<KeyValuePair<string, ProgressManager.Counter>> getCounterSetSortedByAge( ProgressManager.CounterSet setName )
        {
            Dictionary<string, ProgressManager.Counter> counterSet = ProgressManager.getCounterSet( setName );
            if( counterSet == null )
            {
                return null;
            }

            List<KeyValuePair<string, ProgressManager.Counter>> myList = new List<KeyValuePair<string, ProgressManager.Counter>>( counterSet );
            myList.Sort(
                delegate( KeyValuePair<string, ProgressManager.Counter> firstPair,
                 KeyValuePair<string, ProgressManager.Counter> nextPair )
                {
                    return nextPair.Value.LastTimeChanged.CompareTo( firstPair.Value.LastTimeChanged );
                }
            );

            return myList;
        }

        /// <summary>
        /// The comparison is also reversed here, so keys come out in descending order. For example,
        /// "A" and "B" sort as "B", "A".
        /// </summary>
        public static List<KeyValuePair<string, ProgressManager.Counter>> getCounterSetSortedByName( ProgressManager.CounterSet setName )
        {
            Dictionary<string, ProgressManager.Counter> counterSet = ProgressManager.getCounterSet( setName );
            if( counterSet == null )
            {
                return null;
            }

            List<KeyValuePair<string, ProgressManager.Counter>> myList = new List<KeyValuePair<string, ProgressManager.Counter>>( counterSet );
            myList.Sort(
                delegate( KeyValuePair<string, ProgressManager.Counter> firstPair,
                 KeyValuePair<string, ProgressManager.Counter> nextPair )
                {
                    return nextPair.Key.CompareTo( firstPair.Key );
                }
            );

            return myList;
        }

        /// <summary>
        /// Example: current 5 with amount 7 sets 7, while amount 5 or lower leaves 5 in place.
        /// </summary>
        public static void setCounterIfHigher( ProgressManager.CounterSet set, string name, int amount )
        {
            int currentValue = ProgressManager.getCounterValue( set, name );
            if( amount > currentValue )
            {
                ProgressManager.setCounter( set, name, amount );
            }
        }

        public static string getSaveGameFileName( Profile profile )
        {
            return profile.Name;
        }

        public static string getNewGamePlusFileName( Profile profile )
        {
            return profile.Name + "_newGamePlus";
        }

        /// <summary>
        /// The completion count is bumped before the save, so the snapshot already holds the new
        /// count that getScore later reads.
        /// </summary>
        public static void unlockNewGamePlus( Profile profile )
        {
            ProgressManager.changeCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.STORY_MODE_COMPLETIONS, 1 );
            ProgressManager.save( getNewGamePlusFileName( profile ) );
        }

        /// <summary>
        /// Loads the snapshot, then clears flag sets, four quests, the listed seeds, counter sets,
        /// goal pieces, world states and upgrade ranks. After that it strips default weapons, moves
        /// saved weapons to the store and marks the game as new game plus. Counters and flag sets
        /// not named here are carried over as they were loaded.
        /// </summary>
        public static void setupNewGamePlus( Profile profile )
        {
            ProgressManager.load( getNewGamePlusFileName( profile ) + ".sav" );

            ProgressManager.clearFlagSet( ProgressManager.FlagSet.AUDIO_CUES_PLAYED );
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.CONVERSATIONS_COMPLETE );
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.FLAGS );
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.GLOBAL_SCRIPTS );
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.LOCAL_SCRIPTS );
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.MAPS_COMPLETE );
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.MAPS_SAVED );
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.MAPS_UNLOCKED );
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.MAPS_VIEWED );
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.SCRIPT_FLAGS );
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.SCRIPTS_FIRED );
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.STORE_ITEMS_VIEWED );
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.THINGS_DEAD );
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.CHALLENGE_FIRST_PRIZE );
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.CHALLENGE_SECOND_PRIZE );
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.CHALLENGE_THIRD_PRIZE );
            ProgressManager.clearFlagSet( ProgressManager.FlagSet.HINT_TEXT );

            // Only these four quests are reset. Other QUESTS_COMPLETE and QUESTS_TURNED_IN entries
            // survive into the new run.
            ProgressManager.removeFlag( ProgressManager.FlagSet.QUESTS_COMPLETE, "BuildMemorialQuest" );
            ProgressManager.removeFlag( ProgressManager.FlagSet.QUESTS_TURNED_IN, "BuildMemorialQuest" );
            ProgressManager.removeFlag( ProgressManager.FlagSet.QUESTS_COMPLETE, "FirstPrizeChallengeQuest" );
            ProgressManager.removeFlag( ProgressManager.FlagSet.QUESTS_TURNED_IN, "FirstPrizeChallengeQuest" );
            ProgressManager.removeFlag( ProgressManager.FlagSet.QUESTS_COMPLETE, "CollectNonWeaponSeedsQuest" );
            ProgressManager.removeFlag( ProgressManager.FlagSet.QUESTS_TURNED_IN, "CollectNonWeaponSeedsQuest" );
            ProgressManager.removeFlag( ProgressManager.FlagSet.QUESTS_COMPLETE, "AllStructuresQuest" );
            ProgressManager.removeFlag( ProgressManager.FlagSet.QUESTS_TURNED_IN, "AllStructuresQuest" );

            // Each listed item loses its found flag and has its seed count set to 0, so it can be
            // found again.
            foreach( string item in CONVERSATION_ITEMS )
            {
                ProgressManager.removeFlag( ProgressManager.FlagSet.SEEDS_FOUND, item );
                ProgressManager.setCounter( ProgressManager.CounterSet.SEEDS, item, 0 );
            }

            foreach( string structures in STRUCTURE_ITEMS )
            {
                ProgressManager.removeFlag( ProgressManager.FlagSet.SEEDS_FOUND, structures );
                ProgressManager.setCounter( ProgressManager.CounterSet.SEEDS, structures, 0 );
            }

            ProgressManager.clearCounterSet( ProgressManager.CounterSet.GLOBAL_SCRIPTS );
            ProgressManager.clearCounterSet( ProgressManager.CounterSet.LOCAL_SCRIPTS );
            ProgressManager.clearCounterSet( ProgressManager.CounterSet.MAP_LOADS );
            ProgressManager.clearCounterSet( ProgressManager.CounterSet.MAP_STARTS );
            ProgressManager.clearCounterSet( ProgressManager.CounterSet.SCRIPTS );
            ProgressManager.clearCounterSet( ProgressManager.CounterSet.STRUCTURE_RANKS );
            ProgressManager.clearCounterSet( ProgressManager.CounterSet.STORE_SEEDS );
            ProgressManager.clearCounterSet( ProgressManager.CounterSet.STORE_UPGRADES );
            ProgressManager.clearCounterSet( ProgressManager.CounterSet.STORE_WEAPONS );

            ProgressManager.setCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.GOAL_PIECES_ON_PLAYER, 0 );
            ProgressManager.setCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.GOAL_PIECES_BANKED, 0 );

            ProgressManager.clearWorldStates();

            // Only player upgrades that have a Graphic are reset to rank 0. Those without one keep
            // their loaded rank.
            foreach( UpgradeData data in GameDataManager.getUnitData( "_PlayerUnit" ).Upgrades )
            {
                if( data.Graphic != null )
                {
                    ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, data.m_name, 0 );
                }
            }

            // Every enemy upgrade rank is zeroed. getOnslaughtScore and calcXpMultiplier then see
            // none active until they are ranked again.
            foreach( UpgradeData data in GameDataManager.getUnitData( "1_BaseAttacker" ).Upgrades )
            {
                ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, data.m_name, 0 );
            }

            FENRELIX.Code.Things.PlayerUnit player = PlayerManager.getFirstPlayerUnit();
            // With no player unit, the weapon steps are skipped. When a unit exists,
            // rebuildUpgrades runs after the rank counters above were zeroed.
            if( player != null )
            {
                player.getPlayer().rebuildUpgrades();
                player.dropWeapon( player.getDefaultWeapon( Weapon.SlotType.PRIMARY ) );
                player.dropWeapon( player.getDefaultWeapon( Weapon.SlotType.SECONDARY ) );
                player.dropWeapon( player.getDefaultWeapon( Weapon.SlotType.SPECIAL ) );
                player.dropWeapon( player.getDefaultWeapon( Weapon.SlotType.DEFENSE ) );
                player.dropWeapon( player.getDefaultWeapon( Weapon.SlotType.MOVE ) );
                player.dropWeapon( player.getDefaultWeapon( Weapon.SlotType.CONSUMABLE ) );
            }

            PlayerTechManager.moveSavedWeaponsToStore();

            // Must come after FLAGS is cleared earlier in this method, or that clear would erase
            // it.
            ProgressManager.setFlag( ProgressManager.FlagSet.FLAGS, ProgressManager.NEW_GAME_PLUS );

            // These setup calls run after all the clears, so nothing they set is wiped in the same
            // call.
            ProgressManager.setupDlcFlag();
            ProgressManager.setupControlFlags();
            ProgressManager.setupPlatformFlags();

            QuestManager.reset();
        }

        /// <summary>
        /// Overwrites only the named counters and flags with fixed values and does not clear
        /// earlier progress. Weapon upgrades get ranks only, while the general upgrades below also
        /// get their UPGRADES_UNLOCKED flag.
        /// </summary>
        public static void setupMidGameDemo()
        {
            ProgressManager.setCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.EXPERIENCE_LEVEL, 4 );
            ProgressManager.setCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.EXPERIENCE, 11000 );
            ProgressManager.setCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.MONEY, 357 );

            unlockMap( "ProtoTown03" );

            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Machete_Bleed", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Machete_CritMultiplier", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Machete_CritChance_2", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Machete_CritMultiplier_2", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Shotgun_SpreadDown", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Shotgun_Damage", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Shotgun_ReloadTime", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Shotgun_Knocback_2", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Spear_CritChance", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Hammer_Damage", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Hammer_UppercutKnockup", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Hammer_Damage_2", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Longbow_NumPenetrations", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Longbow_Damage", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Longbow_NumPenetrations_2", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Repeater_ClipSize", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Repeater_Spray", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Repeater_ReloadTime_2", 1 );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Repeater_Damage_2", 1 );

            ProgressManager.setFlag( ProgressManager.FlagSet.UPGRADES_UNLOCKED, "ExtraLives" );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "ExtraLives", 1 );

            ProgressManager.setFlag( ProgressManager.FlagSet.UPGRADES_UNLOCKED, "PotionCapacityAndPotency" );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "PotionCapacityAndPotency", 1 );

            ProgressManager.setFlag( ProgressManager.FlagSet.UPGRADES_UNLOCKED, "FinalHitpointShield" );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "FinalHitpointShield", 1 );

            ProgressManager.setFlag( ProgressManager.FlagSet.UPGRADES_UNLOCKED, "LowHealthGuaranteesCrit" );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "LowHealthGuaranteesCrit", 1 );

            ProgressManager.setFlag( ProgressManager.FlagSet.UPGRADES_UNLOCKED, "Level_2" );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Level_2", 1 );

            ProgressManager.setFlag( ProgressManager.FlagSet.UPGRADES_UNLOCKED, "Level_3" );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Level_3", 1 );

            ProgressManager.setFlag( ProgressManager.FlagSet.UPGRADES_UNLOCKED, "Level_4" );
            ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, "Level_4", 1 );

            ProgressManager.setFlag( ProgressManager.FlagSet.WEAPONS_VIEWED, "Hammer" );
            ProgressManager.setFlag( ProgressManager.FlagSet.WEAPONS_VIEWED, "Hammer_Whirlwind" );
            ProgressManager.setFlag( ProgressManager.FlagSet.WEAPONS_VIEWED, "Repeater" );
            ProgressManager.setFlag( ProgressManager.FlagSet.WEAPONS_VIEWED, "Repeater_TwirlShot" );
            ProgressManager.setFlag( ProgressManager.FlagSet.WEAPONS_VIEWED, "Longbow" );
            ProgressManager.setFlag( ProgressManager.FlagSet.WEAPONS_VIEWED, "Longbow_BouncingShot" );
        }

        /// <summary>
        /// setupNewGamePlus resets the found flag and seed count of each name here. The list is
        /// public, static and mutable, so changing it changes what that reset covers.
        /// </summary>
        public static List<string> CONVERSATION_ITEMS = new List<string>
        {
            "Souvenir_BastionExists",
            "City_Plant01",
            "City_Plant02",
            "City_Plant03",
            "City_Plant04",
            "City_Plant05",
            "City_CarbineUnlockPlant01",
            "Survivor01_Item",
            "Siege01_Item",
            "Shrine01_Item",
            "Onslaught01_Item",
            "Survivor02_Item",
            "Crossroads02_Item",
            "MusicBox_Item",
            "Hunt01_Item",
            "Platforms01_Item",
            "Fortress01_Item",
            "Onslaught02_Item",
            "Attack01_Item",
            "Voyage01_Item",
            "Rescue01_Item",      
            "Souvenir_SummonPortalTurret",
        };
        /// <summary>
        /// Given the same found-flag and seed-count reset as CONVERSATION_ITEMS in
        /// setupNewGamePlus.
        /// </summary>
        public static List<string> STRUCTURE_ITEMS = new List<string>
        {
            "WeaponRack",
            "UpgradeRack",
            "WeaponStore",
            "EnemyUpgradeStructure",
            "ItemPurchaseStructure",
            "QuestProgressStructure",
        };
    }
}
