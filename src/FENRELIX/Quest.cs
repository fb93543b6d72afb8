/*
 * Defines the game's quests and the static manager that tracks them. Each quest compares a current
 * value against a goal. Stat quests work out that value from ProgressManager counters and flags
 * each time they are asked. Skill quests build it up in m_currentValue as QuestManager forwards
 * kill and damage events from combat. QuestManager sorts every quest into locked, active or
 * complete lists from saved flags. It unlocks quests by name, and each update moves active quests
 * whose value has reached the goal into the complete list, firing their completion feedback.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Things;
using FENRELIX.Code.Players;

namespace FENRELIX
{

// ----------------------------------------------------------------------------
public class Quest
{
    /// <summary>
    /// Half-width of the random icon offset on each axis: the base constructor picks X and Y
    /// between -40 and 40 independently.
    /// </summary>
    protected const float RANDOM_OFFSET = 40.0f;

    // Protected Member Data
    protected int m_currentValue;

    public String Name { get; protected set; }

    public String Icon { get; protected set; }

    public int RewardMoney { get; protected set; }

    public int GoalValue { get; protected set; }

    public String TurnedInTextId { get; protected set; }

    public String TurnInAudioCue { get; protected set; }

    /// <summary>
    /// When false, the quest is one of the skill quests, whose progress is a single best result
    /// rather than a running total.
    /// </summary>
    public bool ShowProgress { get; protected set; }

    /// <summary>
    /// Starts as a random offset set in the base constructor; most subclasses replace it with a
    /// fixed offset after the base constructor has run.
    /// </summary>
    public Vector2 IconOffset { get; protected set; }

    /// <summary>
    /// Defaults that subclasses override: the unknown icon, a goal of 1, visible progress and a
    /// random icon offset. A subclass that sets none of these keeps all of them, as
    /// WeaponUpgradeQuest does for Icon and IconOffset.
    /// </summary>
    public Quest()
    {
        Icon = "GUI\\Icons\\Icon_Unknown";
        GoalValue = 1;
        ShowProgress = true;
        IconOffset = new Vector2(RandomMath.RandomFloat( -RANDOM_OFFSET, RANDOM_OFFSET ), RandomMath.RandomFloat( -RANDOM_OFFSET, RANDOM_OFFSET ));
    }

    /// <summary>
    /// Does nothing by default; QuestManager calls it for every active quest on each kill, and
    /// skill quests override it to filter on the projectile's name.
    /// </summary>
    public virtual void onKill( Projectile projectile, LivingThing victim, int damageAmount )
    {
    }

    /// <summary>
    /// Does nothing by default; QuestManager calls it for every active quest on each damage event.
    /// </summary>
    public virtual void onDamaged( Projectile projectile, LivingThing victim, int damageAmount )
    {
    }

    /// <summary>
    /// Completion is reached as soon as the value meets or passes the goal, so overshooting still
    /// counts: ExploreTilesQuest with 13500 tiles against 13000 is complete. QuestManager checks
    /// this every update for active quests only.
    /// </summary>
    public virtual bool isComplete()
    {
        if (getCurrentValue() >= GoalValue)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Virtual so stat quests can compute the value fresh from saved progress; the base version
    /// returns what event handlers have stored.
    /// </summary>
    public virtual int getCurrentValue()
    {
        return m_currentValue;
    }

    /// <summary>
    /// Called once by QuestManager.checkForCompletion when the quest moves from active to complete.
    /// Setting the QUESTS_COMPLETE flag is what lets QuestManager.init place the quest straight
    /// into the complete list after a reload.
    /// </summary>
    public virtual void onComplete()
    {
        InGameUI.displayPositiveMessage( GameDataManager.getDisplayName( "Completed" ) + ": " + GameDataManager.getDisplayName( Name ), AssetManager.getTexture( Icon ), 0.3f );
        ProgressManager.setFlag( ProgressManager.FlagSet.QUESTS_COMPLETE, Name );
        // The hint is scheduled 1.5 seconds later so it appears after the completion message
        // rather than alongside it.
        World.addDelayedGameEvent( 1.5f, displayHint );
        AudioManager.PlayCue( "MemorialQuestComplete" );
    }

    private void displayHint()
    {
        InGameUI.displayLowPiorityInfoMessage( GameDataManager.getDisplayName( "OpenPackCue" ) );
    }

    /// <summary>
    /// Pays the reward and records the turn-in; QuestManager never calls this, so the caller
    /// decides when a complete quest is turned in. The money is deposited on every call.
    /// </summary>
    public void turnIn()
    {
        ProgressHelper.depositMoney( RewardMoney );
        InGameUI.onMoneyPickedUp();
        ProgressManager.setFlag( ProgressManager.FlagSet.QUESTS_TURNED_IN, Name );
        // The counter is set from the size of the turned-in flag set, not incremented, so it
        // always matches the number of distinct quest names flagged as turned in.
        ProgressManager.setCounter( ProgressManager.CounterSet.GENERAL, ProgressManager.QUESTS_TURNED_IN_COUNT, ProgressManager.getFlagSetCount( ProgressManager.FlagSet.QUESTS_TURNED_IN ) );
        AudioManager.PlayCue( "MemorialCashOut" );
    }
}

// ----------------------------------------------------------------------------
public class BuildMemorialQuest : Quest
{
    public BuildMemorialQuest()
    {
        Name = "BuildMemorialQuest";
        TurnedInTextId = "BuildMemorialQuest_Complete";
        TurnInAudioCue = "Menu_156";
        RewardMoney = 250;
        GoalValue = 1;

        Icon = "GUI\\Shell\\vigil_memorial";
        IconOffset = new Vector2( 50.0f, 50.0f );
    }

    /// <summary>
    /// Collapses the structure counter to 0 or 1, so with GoalValue 1 the quest completes as soon
    /// as that counter is positive: a value of 3 still yields 1.
    /// </summary>
    public override int getCurrentValue()
    {
        int structureCount = ProgressManager.getCounterValue( ProgressManager.CounterSet.STRUCTURE_RANKS, "QuestProgressStructure" );
        if (structureCount > 0)
        {
            return 1;
        }
        return 0;
    }
}

// ----------------------------------------------------------------------------
public class FirstPrizeChallengeQuest : Quest
{
    public FirstPrizeChallengeQuest()
    {
        Name = "FirstPrizeChallengeQuest";
        TurnedInTextId = "FirstPrizeChallengeQuest_Complete";
        TurnInAudioCue = "Menu_157";
        RewardMoney = 5000;
        GoalValue = 7;

        Icon = "GUI\\Shell\\vigil_family";
        IconOffset = new Vector2( 30.0f, 68.0f );
    }

    /// <summary>
    /// Counts how many flags are set in the first-prize challenge set; completes once 7 are set.
    /// </summary>
    public override int getCurrentValue()
    {
        return ProgressManager.getFlagSetCount( ProgressManager.FlagSet.CHALLENGE_FIRST_PRIZE );
    }
}

// ----------------------------------------------------------------------------
public class CollectNonWeaponSeedsQuest : Quest
{
    public CollectNonWeaponSeedsQuest()
    {
        Name = "CollectNonWeaponSeedsQuest";
        TurnedInTextId = "CollectNonWeaponSeedsQuest_Complete";
        TurnInAudioCue = "Menu_158";
        RewardMoney = 1500;
        GoalValue = 15;

        Icon = "GUI\\Shell\\vigil_culture";
        IconOffset = new Vector2( 15.0f, 44.0f );
    }

    /// <summary>
    /// Counts only names in ProgressHelper.CONVERSATION_ITEMS that are flagged as found, so found
    /// seeds outside that list add nothing. With 15 of the listed names flagged the quest
    /// completes.
    /// </summary>
    public override int getCurrentValue()
    {
        int count = 0;
        foreach (string itemName in ProgressHelper.CONVERSATION_ITEMS)
        {
            if (ProgressManager.hasFlag( ProgressManager.FlagSet.SEEDS_FOUND, itemName ))
            {
                count++;
            }
        }
        
        return count;
    }
}

// ----------------------------------------------------------------------------
public class OwnSpecialWeaponsQuest : Quest
{
    public OwnSpecialWeaponsQuest()
    {
        Name = "OwnSpecialWeaponsQuest";
        TurnedInTextId = "OwnSpecialWeaponsQuest_Complete";
        TurnInAudioCue = "Menu_159";
        RewardMoney = 2000;
        GoalValue = 20;

        Icon = "GUI\\Shell\\vigil_service";
        IconOffset = new Vector2( 10.0f, 68.0f );
    }

    public override int getCurrentValue()
    {
        int count = 0;

        // Unlocked Weapons
        HashSet<String> allUnlockedWeapons = ProgressManager.getFlagSet( ProgressManager.FlagSet.WEAPONS_UNLOCKED );
        // A null flag set means none have been recorded, and the count stays 0.
        if (allUnlockedWeapons != null)
        {
            foreach (String name in allUnlockedWeapons)
            {
                // Each unlocked weapon name is looked up in the game data; only weapons whose slot
                // type is SPECIAL count toward the goal of 20.
                if (GameDataManager.getWeaponData( name ).SlotType == FENRELIX.Code.Combat.Weapon.SlotType.SPECIAL)
                {
                    count++;
                }
            }
        }
        return count;
    }
}

// ----------------------------------------------------------------------------
public class ExploreTilesQuest : Quest
{
    public ExploreTilesQuest()
    {
        Name = "ExploreTilesQuest";
        TurnedInTextId = "ExploreTilesQuest_Complete";
        TurnInAudioCue = "Menu_160";
        RewardMoney = 2000;
        GoalValue = 13000;

        Icon = "GUI\\Shell\\vigil_country";
        IconOffset = new Vector2( -10.0f, 54.0f );
    }

    /// <summary>
    /// Reads the explored-tile counter directly; completes at 13000.
    /// </summary>
    public override int getCurrentValue()
    {
        return ProgressManager.getCounterValue( ProgressManager.CounterSet.GENERAL, ProgressManager.PLAYER_EXPLORED_TILES );
    }
}

// ----------------------------------------------------------------------------
public class KillEnemyTypesQuest : Quest
{
    public KillEnemyTypesQuest()
    {
        Name = "KillEnemyTypesQuest";
        TurnedInTextId = "KillEnemyTypesQuest_Complete";
        TurnInAudioCue = "Menu_161";
        RewardMoney = 1000;
        GoalValue = 15;

        Icon = "GUI\\Shell\\vigil_mercy";
        IconOffset = new Vector2( -38.0f, 62.0f );
    }

    /// <summary>
    /// Enemy types whose deaths count, one point per type; the two Mudgator variants are handled
    /// separately in getCurrentValue.
    /// </summary>
    private static string[] ALLOWED_ENEMIES =
    {
        //Allowed unit deaths
        "LightMelee",
        "HeavyMelee",
        "BigSupport",
        "Turret",
        "Turtle",
        "Spineweed",
        "Stabweed",
        "Firefly",
        "Stinkweed",
        "Frog",
        "Bull",
        "Deepspawn",
        "FlyingSwarmer",
        "Lasso",
        "Ura_Melee_Male"
    };

    /// <summary>
    /// Counts distinct enemy types killed, not kills. Only the presence of a key in the unit-death
    /// counters is checked, never the counter's value. Both Mudgator keys together add a single
    /// point. For keys LightMelee, Frog, Mudgator, Mudgator_Small and one type not on the list: 2
    /// listed types + 1 for Mudgator = 3.
    /// </summary>
    public override int getCurrentValue()
    {
        int count = 0;

        // Unit Deaths
        bool killedMudgator = false;
        Dictionary<String, ProgressManager.Counter> deathCounters = ProgressManager.getCounterSet( ProgressManager.CounterSet.UNIT_DEATHS );
        if (deathCounters != null)
        {
            foreach (KeyValuePair<String, ProgressManager.Counter> pair in deathCounters)
            {
                String enemyType = pair.Key;
                if (enemyType == "Mudgator" || enemyType == "Mudgator_Small")
                {
                    killedMudgator = true;
                }
                else
                {
                    // Linear scan of the list; break stops after the first match so a key adds at
                    // most one point.
                    foreach (String allowedEnemy in ALLOWED_ENEMIES)
                    {
                        if (enemyType == allowedEnemy)
                        {
                            count++;
                            break;
                        }
                    }
                }
            }

            // Added once after the loop so Mudgator and Mudgator_Small together count as one type.
            if (killedMudgator)
            {
                count++;
            }
        }

        return count;
    }
}

// ----------------------------------------------------------------------------
public class MultiWeaponUpgradeQuest : Quest
{
    public MultiWeaponUpgradeQuest()
    {
        Name = "MultiWeaponUpgradeQuest";
        TurnedInTextId = "MultiWeaponUpgradeQuest_Complete";
        TurnInAudioCue = "Menu_174";
        RewardMoney = 2000;
        GoalValue = 5;

        Icon = "GUI\\Shell\\vigil_invention";
        IconOffset = new Vector2( 58.0f, 25.0f );
    }

    /// <summary>
    /// Counts weapon seed upgrade counters that have reached rank 3 or more. Counter values 1, 3
    /// and 5 give 2; five counters at rank 3 or above complete the quest.
    /// </summary>
    public override int getCurrentValue()
    {
        int minUpgradeRank = 3;
        int upgradedToMin = 0;

        Dictionary<String, ProgressManager.Counter> upgradeCounters = ProgressManager.getCounterSet( ProgressManager.CounterSet.WEAPON_SEED_UPGRADES );
        if (upgradeCounters != null)
        {
            foreach (var pair in upgradeCounters)
            {
                ProgressManager.Counter counter = pair.Value;

                if (counter.Value >= minUpgradeRank)
                {
                    ++upgradedToMin;
                }
            }
        }
        
        return upgradedToMin;
    }
}

// ----------------------------------------------------------------------------
public class MoneySpentQuest : Quest
{
    public MoneySpentQuest()
    {
        Name = "MoneySpentQuest";
        TurnedInTextId = "MoneySpentQuest_Complete";
        TurnInAudioCue = "Menu_175";
        RewardMoney = 2500;
        GoalValue = 10000;

        Icon = "GUI\\Shell\\vigil_city";
        IconOffset = new Vector2( 20.0f, -20.0f );
    }

    /// <summary>
    /// Reads the money-spent counter; completes once 10000 has been spent.
    /// </summary>
    public override int getCurrentValue()
    {
        return ProgressManager.getCounterValue( ProgressManager.CounterSet.GENERAL, ProgressManager.MONEY_SPENT );
    }
}

// ----------------------------------------------------------------------------
public class ExperienceLevelQuest : Quest
{
    public ExperienceLevelQuest()
    {
        Name = "ExperienceLevelQuest";
        TurnedInTextId = "ExperienceLevelQuest_Complete";
        TurnInAudioCue = "Menu_176";
        RewardMoney = 1500;
        GoalValue = 5;

        Icon = "GUI\\Shell\\vigil_self";
        IconOffset = new Vector2( 10.0f, 18.0f );
    }

    /// <summary>
    /// Reads the experience level counter; completes at level 5.
    /// </summary>
    public override int getCurrentValue()
    {
        return ProgressManager.getCounterValue( ProgressManager.CounterSet.GENERAL, ProgressManager.EXPERIENCE_LEVEL );
    }
}

// ----------------------------------------------------------------------------
public class AllStructuresQuest : Quest
{
    public AllStructuresQuest()
    {
        Name = "AllStructuresQuest";
        TurnedInTextId = "AllStructuresQuest_Complete";
        TurnInAudioCue = "Menu_177";
        RewardMoney = 2000;
        GoalValue = 12;

        Icon = "GUI\\Shell\\vigil_sanctuary";
        IconOffset = new Vector2( -15.0f, -18.0f );
    }

    /// <summary>
    /// Sums the ranks of all structures rather than counting structures: ranks 3, 4 and 5 give 12,
    /// which meets the goal, and so would a single structure at rank 12.
    /// </summary>
    public override int getCurrentValue()
    {
        int count = 0;
        
        // Level ups
        Dictionary<string, ProgressManager.Counter> counterSet = ProgressManager.getCounterSet( ProgressManager.CounterSet.STRUCTURE_RANKS );
        if (counterSet != null)
        {
            foreach (var pair in counterSet)
            {
                ProgressManager.Counter counter = pair.Value;

                count += counter.Value;
            }
        }

        return count;
    }
}

// ----------------------------------------------------------------------------
public class BeatOnslaughtWithIdolsQuest : Quest
{
    public BeatOnslaughtWithIdolsQuest()
    {
        Name = "BeatOnslaughtWithIdolsQuest";
        TurnedInTextId = "BeatOnslaughtWithIdolsQuest_Complete";
        TurnInAudioCue = "Menu_178";
        RewardMoney = 3000;
        GoalValue = 1;

        Icon = "GUI\\Shell\\vigil_spirit";
        IconOffset = new Vector2( 5.0f, 8.0f );
    }

    /// <summary>
    /// Reads a general counter; because GoalValue is 1, any value of 1 or more completes the quest.
    /// </summary>
    public override int getCurrentValue()
    {
        return ProgressManager.getCounterValue( ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_IDOLS_WHEN_SPAWNS_COMPLETED );
    }
}

// ----------------------------------------------------------------------------
public class WeaponUpgradeQuest : Quest
{
    public WeaponUpgradeQuest()
    {
        Name = "WeaponUpgradeQuest";
        TurnedInTextId = "WeaponUpgradeQuest_Complete";
        TurnInAudioCue = "Menu_4";
        RewardMoney = 2000;
        GoalValue = 5;
    }

    /// <summary>
    /// For each weapon, adds the ranks of all of its upgrades, then keeps the highest total over
    /// all weapons. Weapon A with upgrade ranks 2 and 1 totals 3, weapon B with one upgrade at rank
    /// 4 totals 4, so the value is 4. Ranks spread over several weapons do not combine toward the
    /// goal of 5.
    /// </summary>
    public override int getCurrentValue()
    {
        int maxUpgrades = 0;

        // All possible weapon upgrades
        foreach (String weaponName in PlayerTechManager.getAllWeaponNames())
        {
            int numUpgrades = 0;
            List<UpgradeData> allUpgrades = GameDataManager.getWeaponData( weaponName ).getAllUpgrades();

            // All possible slot levels for this upgrade
            foreach (UpgradeData data in allUpgrades)
            {
                numUpgrades += ProgressManager.getCounterValue( ProgressManager.CounterSet.UPGRADE_RANKS, data.m_name );
            }

            if (numUpgrades > maxUpgrades)
            {
                maxUpgrades = numUpgrades;
            }
        }

        return maxUpgrades;
    }
}

// ----------------------------------------------------------------------------
public class HammerSkillQuest : Quest
{
    /// <summary>
    /// Projectile names from the hammer's attacks; kills by any other projectile are ignored.
    /// </summary>
    System.Collections.Generic.List<string> ALLOWED_PROJECTILES = new List<string>() { "Hammer", "Hammer_Uppercut", "Hammer_Overhead", "Hammer_Charge" };

    public HammerSkillQuest()
    {
        Name = "HammerSkillQuest";
        TurnedInTextId = "HammerSkillQuest_Complete";
        TurnInAudioCue = "Menu_162";
        RewardMoney = 500;
        GoalValue = 1;

        Icon = "GUI\\Shell\\vigil_hammer";
        ShowProgress = false;
        IconOffset = new Vector2( 63.0f, -10.0f );
    }

    /// <summary>
    /// A single qualifying kill completes the quest. It must be by a hammer projectile, on a
    /// non-obstacle, and with damage strictly above 70: a blow of 71 counts, 70 does not.
    /// </summary>
    public override void onKill( Projectile projectile, LivingThing victim, int damageAmount )
    {
        if(!ALLOWED_PROJECTILES.Contains( projectile.getName() ))
        {
            return;
        }

        // Only care about non-obstacles
        if (victim.isObstacle())
        {
            return;
        }

        if (damageAmount > 70)
        {
            // Sets the value straight to the goal, so the next checkForCompletion finishes the
            // quest.
            m_currentValue = GoalValue;
        }
    }
}

// ----------------------------------------------------------------------------
public class LongbowSkillQuest : Quest
{
    private const string PROJECTILE_NAME = "Longbow";

    public LongbowSkillQuest()
    {
        Name = "LongbowSkillQuest";
        TurnedInTextId = "LongbowSkillQuest_Complete";
        TurnInAudioCue = "Menu_163";
        RewardMoney = 500;
        GoalValue = 3;

        Icon = "GUI\\Shell\\vigil_bow";
        ShowProgress = false;
        IconOffset = new Vector2( 20.0f, 13.0f );
    }

    /// <summary>
    /// Keeps the highest kill count reached by a single perfectly charged longbow projectile. Since
    /// this runs on each kill, the third kill by one such arrow makes the value 3 and completes the
    /// quest.
    /// </summary>
    public override void onKill( Projectile projectile, LivingThing victim, int damageAmount )
    {
        if (projectile.getName() != PROJECTILE_NAME)
        {
            return;
        }

        // Only care about non-obstacles
        if (victim.isObstacle())
        {
            return;
        }

        // Kills by arrows without the perfect-charge bonus leave the value unchanged.
        if (projectile.HasPerfectChargeBonus)
        {
            m_currentValue = Math.Max( m_currentValue, projectile.getNumKills() );
        }
    }
}

// ----------------------------------------------------------------------------
public class RepeaterSkillQuest : Quest
{
    private const string PROJECTILE_NAME = "Repeater";

    public RepeaterSkillQuest()
    {
        Name = "RepeaterSkillQuest";
        TurnedInTextId = "RepeaterSkillQuest_Complete";
        TurnInAudioCue = "Menu_164";
        RewardMoney = 500;
        GoalValue = 1;

        Icon = "GUI\\Shell\\vigil_repeater";
        ShowProgress = false;
        IconOffset = new Vector2( -8.0f, 44.0f );
    }

    public override void onKill( Projectile projectile, LivingThing victim, int damageAmount )
    {
        if (projectile.getName() != PROJECTILE_NAME)
        {
            return;
        }

        // Only care about non-obstacles
        if (victim.isObstacle())
        {
            return;
        }

        // Both conditions are needed: the kill must come from the shot marked as last, and the
        // victim's maximum health must be above 20.
        if (projectile.LastShot && victim.getMaxHealth() > 20)
        {
            m_currentValue = GoalValue;
        }
    }
}

// ----------------------------------------------------------------------------
public class ShieldSkillQuest : Quest
{
    private const string PROJECTILE_NAME = "PlayerCounter";

    public ShieldSkillQuest()
    {
        Name = "ShieldSkillQuest";
        TurnedInTextId = "ShieldSkillQuest_Complete";
        TurnInAudioCue = "Menu_165";
        RewardMoney = 500;
        GoalValue = 1;

        Icon = "GUI\\Shell\\vigil_shield";
        ShowProgress = false;
        IconOffset = new Vector2( 13.0f, 29.0f );
    }

    public override void onKill( Projectile projectile, LivingThing victim, int damageAmount )
    {
        if (projectile.getName() != PROJECTILE_NAME)
        {
            return;
        }

        // Only care about non-obstacles
        if (victim.isObstacle())
        {
            return;
        }

        // The shield counter's owner unit may be null; then the kill cannot count, because there
        // is no health to test.
        Unit owningUnit = projectile.Owner.Unit;
        if (owningUnit != null)
        {
            // Completes only if the owner is below 20 percent health when the counter kills, for
            // example 15 of 100.
            if (owningUnit.getHealthFraction() < 0.2f)
            {
                m_currentValue = GoalValue;
            }
        }
    }
}

// ----------------------------------------------------------------------------
public class MacheteSkillQuest : Quest
{
    private const string PROJECTILE_NAME = "Machete";

    /// <summary>
    /// Length in seconds of the window in which machete hits are counted.
    /// </summary>
    private const float TIME_LIMIT = 5.0f;
    /// <summary>
    /// Start of the current counting window; both handlers share it with m_hits.
    /// </summary>
    private float m_firstHitTime;
    private int m_hits;

    public MacheteSkillQuest()
    {
        Name = "MacheteSkillQuest";
        TurnedInTextId = "MacheteSkillQuest_Complete";
        TurnInAudioCue = "Menu_166";
        RewardMoney = 500;
        GoalValue = 15;

        Icon = "GUI\\Shell\\vigil_machette";
        ShowProgress = false;
        IconOffset = new Vector2( 0.0f, -15.0f );
    }

    /// <summary>
    /// Kills and damage share one hit counter. A new window starts when World reports the time past
    /// the current window's end. Example: first hit at 10 s, then hits up to 15 s extend the
    /// streak; a hit at 15.5 s resets it to 1 and starts a window at 15.5 s. The best streak is
    /// kept, and 15 completes the quest.
    /// </summary>
    public override void onKill( Projectile projectile, LivingThing victim, int damageAmount )
    {
        if (projectile.getName() != PROJECTILE_NAME)
        {
            return;
        }

        // Only care about non-obstacles
        if (victim.isObstacle())
        {
            return;
        }
        
        if(World.isTimePast( m_firstHitTime + TIME_LIMIT ))
        {
            m_hits = 0;
            m_firstHitTime = World.getElapsedTime();
        }

        ++m_hits;
        // The best streak survives resets, because a reset clears only m_hits.
        m_currentValue = Math.Max( m_currentValue, m_hits );
    }

    /// <summary>
    /// Same logic as onKill, so damaging hits and kills add to one streak within the same window.
    /// </summary>
    public override void onDamaged( Projectile projectile, LivingThing victim, int damageAmount )
    {
        if (projectile.getName() != PROJECTILE_NAME)
        {
            return;
        }

        // Only care about non-obstacles
        if (victim.isObstacle())
        {
            return;
        }

        if (World.isTimePast( m_firstHitTime + TIME_LIMIT ))
        {
            m_hits = 0;
            m_firstHitTime = World.getElapsedTime();
        }

        ++m_hits;
        m_currentValue = Math.Max( m_currentValue, m_hits );
    }
}

// ----------------------------------------------------------------------------
public class ShotgunSkillQuest : Quest
{
    private const string PROJECTILE_NAME = "Shotgun";

    public ShotgunSkillQuest()
    {
        Name = "ShotgunSkillQuest";
        TurnedInTextId = "ShotgunSkillQuest_Complete";
        TurnInAudioCue = "Menu_167";
        RewardMoney = 500;
        GoalValue = 10;

        Icon = "GUI\\Shell\\vigil_musket";
        ShowProgress = false;
        IconOffset = new Vector2( -50.0f, 18.0f );
    }

    /// <summary>
    /// Records the kill count of the shotgun projectile that just killed; reaching 10 completes the
    /// quest.
    /// </summary>
    public override void onKill( Projectile projectile, LivingThing victim, int damageAmount )
    {
        if (projectile.getName() != PROJECTILE_NAME)
        {
            return;
        }

        // Only care about non-obstacles
        if (victim.isObstacle())
        {
            return;
        }

        // Assigned rather than maxed, so the value always reflects the latest shotgun projectile's
        // kill count.
        m_currentValue = projectile.getNumKills();
    }
}

// ----------------------------------------------------------------------------
public class SpearSkillQuest : Quest
{
    private const string DAMAGE_PROJECTILE_NAME = "Spear";
    private const string KILL_PROJECTILE_NAME = "SpearThrow";

    /// <summary>
    /// Last non-obstacle target hit by the spear's melee projectile; onKill compares against it.
    /// </summary>
    private LivingThing m_victim;
    
    public SpearSkillQuest()
    {
        Name = "SpearSkillQuest";
        TurnedInTextId = "SpearSkillQuest_Complete";
        TurnInAudioCue = "Menu_169";
        RewardMoney = 500;
        GoalValue = 1;

        Icon = "GUI\\Shell\\vigil_spear";
        ShowProgress = false;
        IconOffset = new Vector2( 6.0f, -5.0f );
    }

    /// <summary>
    /// Only remembers the victim; the quest progresses in onKill when a thrown spear kills that
    /// same target.
    /// </summary>
    public override void onDamaged( Projectile projectile, LivingThing victim, int damageAmount )
    {
        if (projectile.getName() != DAMAGE_PROJECTILE_NAME)
        {
            return;
        }

        // Only care about non-obstacles
        if (victim.isObstacle())
        {
            return;
        }

        m_victim = victim;
    }

    /// <summary>
    /// Completes when a SpearThrow kill lands on the victim last hit by the Spear projectile.
    /// Hitting another target with Spear in between replaces the stored victim.
    /// </summary>
    public override void onKill( Projectile projectile, LivingThing victim, int damageAmount )
    {
        if (projectile.getName() != KILL_PROJECTILE_NAME)
        {
            return;
        }

        // Only care about non-obstacles
        if (victim.isObstacle())
        {
            return;
        }

        if (victim == m_victim)
        {
            m_currentValue = GoalValue;
        }
    }
}

// ----------------------------------------------------------------------------
public class RevolversSkillQuest : Quest
{
    private const string PROJECTILE_NAME = "Revolvers";
    private const float TIME_LIMIT = 5.0f;

    private float m_firstHitTime;
    private int m_hits;

    /// <summary>
    /// Target of the current streak; switching targets restarts the count.
    /// </summary>
    private LivingThing m_victim;

    public RevolversSkillQuest()
    {
        Name = "RevolversSkillQuest";
        TurnedInTextId = "RevolversSkillQuest_Complete";
        TurnInAudioCue = "Menu_168";
        RewardMoney = 500;
        GoalValue = 12;

        Icon = "GUI\\Shell\\vigil_pistol";
        ShowProgress = false;
        IconOffset = new Vector2( 48.0f, 16.0f );
    }

    /// <summary>
    /// The streak counts hits on one victim within 5 seconds of the first hit. A different victim
    /// or an expired window resets the count to 1 and starts a new window. Kills and damage share
    /// the counter, and 12 completes the quest.
    /// </summary>
    public override void onKill( Projectile projectile, LivingThing victim, int damageAmount )
    {
        if (projectile.getName() != PROJECTILE_NAME)
        {
            return;
        }

        // Only care about non-obstacles
        if (victim.isObstacle())
        {
            return;
        }

        if (World.isTimePast( m_firstHitTime + TIME_LIMIT ) || victim != m_victim)
        {
            m_hits = 0;
            m_firstHitTime = World.getElapsedTime();
            m_victim = victim;
        }

        ++m_hits;
        m_currentValue = Math.Max( m_currentValue, m_hits );
    }

    /// <summary>
    /// Mirrors onKill so damaging hits and the killing hit add to the same streak.
    /// </summary>
    public override void onDamaged( Projectile projectile, LivingThing victim, int damageAmount )
    {
        if (projectile.getName() != PROJECTILE_NAME)
        {
            return;
        }

        // Only care about non-obstacles
        if (victim.isObstacle())
        {
            return;
        }

        if (World.isTimePast( m_firstHitTime + TIME_LIMIT ) || victim != m_victim)
        {
            m_hits = 0;
            m_firstHitTime = World.getElapsedTime();
            m_victim = victim;
        }

        ++m_hits;
        m_currentValue = Math.Max( m_currentValue, m_hits );
    }
}

// ----------------------------------------------------------------------------
public class RifleSkillQuest : Quest
{
    private const string PROJECTILE_NAME = "Rifle";

    public RifleSkillQuest()
    {
        Name = "RifleSkillQuest";
        TurnedInTextId = "RifleSkillQuest_Complete";
        TurnInAudioCue = "Menu_170";
        RewardMoney = 500;
        GoalValue = 1;

        Icon = "GUI\\Shell\\vigil_carbine";
        ShowProgress = false;
        IconOffset = new Vector2( 21.0f, 24.0f );
    }

    /// <summary>
    /// Completes on a rifle kill made beyond 85 percent of the projectile's range, measured in a
    /// straight line from where it spawned. With Range 100, the projectile must be more than 85
    /// units from its spawn point.
    /// </summary>
    public override void onKill( Projectile projectile, LivingThing victim, int damageAmount )
    {
        if (projectile.getName() != PROJECTILE_NAME)
        {
            return;
        }

        // Only care about non-obstacles
        if (victim.isObstacle())
        {
            return;
        }

        if (Vector2.Distance( projectile.getLocation(), projectile.SpawnLocation ) > projectile.getData().Range * 0.85f)
        {
            m_currentValue = GoalValue;
        }
    }
}

// ----------------------------------------------------------------------------
public class FlamethrowerSkillQuest : Quest
{
    private const string PROJECTILE_NAME = "Flamethrower";

    /// <summary>
    /// Kills in the current streak; m_firstKillFrame of 0 marks that no streak is running.
    /// </summary>
    private int m_kills;
    private int m_firstKillFrame;
    /// <summary>
    /// Elapsed time of the streak's first kill, compared against the owner's last damage time.
    /// </summary>
    private float m_firstKillTime;

    public FlamethrowerSkillQuest()
    {
        Name = "FlamethrowerSkillQuest";
        TurnedInTextId = "FlamethrowerSkillQuest_Complete";
        TurnInAudioCue = "Menu_171";
        RewardMoney = 500;
        GoalValue = 20;

        Icon = "GUI\\Shell\\vigil_flamethrower";
        ShowProgress = false;
        IconOffset = new Vector2( 0.0f, -5.0f );
    }

    /// <summary>
    /// Counts flamethrower kills made during one continuous trigger hold without the owner taking
    /// damage. The best streak is kept, and 20 completes the quest.
    /// </summary>
    public override void onKill( Projectile projectile, LivingThing victim, int damageAmount )
    {
        if (projectile.getName() != PROJECTILE_NAME)
        {
            return;
        }

        // Only care about non-obstacles
        if (victim.isObstacle())
        {
            return;
        }

        // Reset if owner has been damaged
        if (projectile.Owner.Unit != null)
        {
            // Damage taken after the streak began clears it before this kill is evaluated.
            if (projectile.Owner.Unit.LastDamageTime > m_firstKillTime)
            {
                m_kills = 0;
                m_firstKillFrame = 0;
                m_firstKillTime = 0;
            }
        }

        // No streak running: this kill starts one and records its frame and time.
        if (m_firstKillFrame == 0)
        {
            m_firstKillFrame = World.getFrame();
            m_firstKillTime = World.getElapsedTime();
            ++m_kills;
        }
        else
        {
            // The trigger must have been held longer than the frames since the first kill, so the
            // hold started before that kill. First kill at frame 100, now frame 160: a hold of 70
            // frames continues the streak, while a hold of 30 means the trigger was released and
            // the streak clears.
            if (projectile.FiredBy.getFramesTriggerHeldFor() > World.getFrame() - m_firstKillFrame)
            {
                ++m_kills;
            }
            else
            {
                m_kills = 0;
                m_firstKillFrame = 0;
                m_firstKillTime = 0;
            }
        }

        m_currentValue = Math.Max( m_currentValue, m_kills );
    }
}

// ----------------------------------------------------------------------------
public class MortarSkillQuest : Quest
{
    private const string PROJECTILE_NAME = "Mortar";

    public MortarSkillQuest()
    {
        Name = "MortarSkillQuest";
        TurnedInTextId = "MortarSkillQuest_Complete";
        TurnInAudioCue = "Menu_172";
        RewardMoney = 500;
        GoalValue = 999;

        Icon = "GUI\\Shell\\vigil_mortar";
        ShowProgress = false;
        IconOffset = new Vector2( 12.0f, 15.0f );
    }

    /// <summary>
    /// Keeps the highest damage count of a single mortar projectile; completion needs 999.
    /// </summary>
    public override void onDamaged( Projectile projectile, LivingThing victim, int damageAmount )
    {
        if (projectile.getName() != PROJECTILE_NAME)
        {
            return;
        }

        // Only care about non-obstacles
        if (victim.isObstacle())
        {
            return;
        }

        m_currentValue = Math.Max( m_currentValue, projectile.getNumDamage() );
    }

    /// <summary>
    /// Same as onDamaged, so a killing hit also updates the best count.
    /// </summary>
    public override void onKill( Projectile projectile, LivingThing victim, int damageAmount )
    {
        if (projectile.getName() != PROJECTILE_NAME)
        {
            return;
        }

        // Only care about non-obstacles
        if (victim.isObstacle())
        {
            return;
        }

        m_currentValue = Math.Max( m_currentValue, projectile.getNumDamage() );
    }
}

// ----------------------------------------------------------------------------
public class CannonSkillQuest : Quest
{
    private const string PROJECTILE_NAME = "Cannon";

    public CannonSkillQuest()
    {
        Name = "CannonSkillQuest";
        TurnedInTextId = "CannonSkillQuest_Complete";
        TurnInAudioCue = "Menu_173";
        RewardMoney = 500;
        GoalValue = 3;

        Icon = "GUI\\Shell\\vigil_cannon";
        ShowProgress = false;
        IconOffset = new Vector2( -37.0f, 30.0f );
    }

    /// <summary>
    /// Keeps the most kills by one cannon projectile; 3 completes the quest.
    /// </summary>
    public override void onKill( Projectile projectile, LivingThing victim, int damageAmount )
    {
        if (projectile.getName() != PROJECTILE_NAME)
        {
            return;
        }

        // Only care about non-obstacles
        if (victim.isObstacle())
        {
            return;
        }

        m_currentValue = Math.Max( m_currentValue, projectile.getNumKills());
    }
}


// ----------------------------------------------------------------------------
public class QuestManager
{
    /// <summary>
    /// Every quest instance, in the order init adds them; getAllQuests returns this list itself.
    /// </summary>
    private static List<Quest> m_allQuests;
    /// <summary>
    /// Each quest sits in exactly one of the locked, active and complete lists, and all three hold
    /// the same instances as m_allQuests.
    /// </summary>
    private static List<Quest> m_lockedQuests;
    private static List<Quest> m_activeQuests;
    private static List<Quest> m_completeQuests;

    /// <summary>
    /// Static constructor
    /// </summary>
    static QuestManager()
    {
        m_allQuests = new List<Quest>();
        m_lockedQuests = new List<Quest>();
        m_activeQuests = new List<Quest>();
        m_completeQuests = new List<Quest>();
        
        // Runs init on first use, so the lists are filled from saved flags before any other member
        // is touched.
        init();
    }

    /// <summary>
    /// Rebuilds every quest as a new instance, so progress held only in m_currentValue and streak
    /// fields is lost. Each quest is then sorted by saved flags: the complete flag wins over the
    /// unlocked flag, and a quest with neither is locked. Calling it again is safe because all
    /// lists are cleared first.
    /// </summary>
    public static void init()
    {
        // All Quests
        m_allQuests.Clear();
        m_allQuests.Add( new BuildMemorialQuest() );
        m_allQuests.Add( new FirstPrizeChallengeQuest() );
        m_allQuests.Add( new CollectNonWeaponSeedsQuest() );
        m_allQuests.Add( new OwnSpecialWeaponsQuest() );
        m_allQuests.Add( new ExploreTilesQuest() );
        m_allQuests.Add( new KillEnemyTypesQuest() );
    
        // ------------------------------
        // Weapon specific
        m_allQuests.Add( new HammerSkillQuest() );
        m_allQuests.Add( new LongbowSkillQuest() );
        m_allQuests.Add( new RepeaterSkillQuest() );
        m_allQuests.Add( new ShieldSkillQuest() );
        m_allQuests.Add( new MacheteSkillQuest() );
        m_allQuests.Add( new ShotgunSkillQuest() );
        m_allQuests.Add( new RevolversSkillQuest() );
        m_allQuests.Add( new SpearSkillQuest() );
        m_allQuests.Add( new RifleSkillQuest() );
        m_allQuests.Add( new FlamethrowerSkillQuest() );
        m_allQuests.Add( new MortarSkillQuest() );
        m_allQuests.Add( new CannonSkillQuest() );

        // ------------------------------
        // Skill candidates
        m_allQuests.Add( new MultiWeaponUpgradeQuest() );
        m_allQuests.Add( new MoneySpentQuest() );
        m_allQuests.Add( new ExperienceLevelQuest() );
        m_allQuests.Add( new AllStructuresQuest() );
        m_allQuests.Add( new BeatOnslaughtWithIdolsQuest() );

        // Clean current lists
        m_lockedQuests.Clear();
        m_activeQuests.Clear();
        m_completeQuests.Clear();

        // Go through all quests, evaluating which state they should be in, repeatable.
        foreach (Quest quest in m_allQuests)
        {
            if (ProgressManager.hasFlag( ProgressManager.FlagSet.QUESTS_COMPLETE, quest.Name ))
            {
                m_completeQuests.Add( quest );
            }
            else if (ProgressManager.hasFlag( ProgressManager.FlagSet.QUESTS_UNLOCKED, quest.Name ))
            {
                m_activeQuests.Add( quest );
            }
            else
            {
                m_lockedQuests.Add( quest );
            }
        }
    }

    /// <summary>
    /// Moves a locked quest to active and saves the unlocked flag so init restores it after a
    /// reload. Names that are unknown, already active or complete are ignored.
    /// </summary>
    public static void unlockQuest( String questName )
    {
        // Check if this quest should be unlocked.
        foreach (Quest quest in m_lockedQuests)
        {
            if (questName == quest.Name)
            {
                // Ok, move it from locked to active and set our flags so it is unlocked properly if it is quit and continued.
                m_activeQuests.Add( quest );
                m_lockedQuests.Remove( quest );
                ProgressManager.setFlag( ProgressManager.FlagSet.QUESTS_UNLOCKED, quest.Name );
                // Returning right after removal matters: continuing the foreach over a list that
                // was just modified would throw InvalidOperationException.
                return;
            }
        }
    }

    /// <summary>
    /// Unlocks each name in turn; names that are unknown or not locked are skipped.
    /// </summary>
    public static void unlockQuests( List<String> questNames )
    {
        // For each quest to unlock, call the singular quest version.
        foreach (String questName in questNames)
        {
            unlockQuest( questName );
        }
    }

    /// <summary>
    /// Rebuilds everything from the current saved flags through init.
    /// </summary>
    public static void reset()
    {
        // Factory reset, for now.
        init();
    }

    /// <summary>
    /// elapsedSeconds is not used; each call only runs the completion check.
    /// </summary>
    public static void update( float elapsedSeconds )
    {
        checkForCompletion();
    }

    /// <summary>
    /// Two passes are needed because removing from m_activeQuests while iterating it would throw.
    /// The first pass fires onComplete and adds finished quests to the complete list. The second
    /// removes everything in the complete list from the active one; Remove on a quest that is not
    /// there does nothing.
    /// </summary>
    private static void checkForCompletion()
    {
        // All active quests
        foreach (Quest quest in m_activeQuests)
        {
            if (quest.isComplete())
            {
                quest.onComplete();
                m_completeQuests.Add( quest );
            }
        }

        // Remove all completed quests from active list
        foreach( Quest quest in m_completeQuests )
        {
            m_activeQuests.Remove( quest );
        }
    }
    
    public static List<Quest> getAllQuests()
    {
        return m_allQuests;
    }

    /// <summary>
    /// Only active quests receive events, so locked and already complete quests gain no progress
    /// from kills.
    /// </summary>
    public static void onKill( Projectile projectile, LivingThing victim, int damageAmount )
    {
        // All quests
        foreach( Quest quest in m_activeQuests )
        {
            quest.onKill( projectile, victim, damageAmount );
        }
    }


    /// <summary>
    /// Forwards damage events to active quests only, the same way onKill does.
    /// </summary>
    public static void onDamaged( Projectile projectile, LivingThing victim, int damageAmount )
    {
        // All quests
        foreach (Quest quest in m_activeQuests)
        {
            quest.onDamaged( projectile, victim, damageAmount );
        }
    }
}
}
