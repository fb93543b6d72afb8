/*
 * Parses one script header line into a trigger, source filters, options and condition lists, then
 * decides on each trigger event whether to run its actions. Header parsing ends at the first
 * action word, which a ScriptAction takes with the rest of the line; otherwise the words after ';'
 * are read as option and value pairs. Each handler filters by source and calls fire, which checks
 * canFire, counts the firing, runs every action and, after the last allowed firing, removes the
 * script from ScriptManager. Nothing fires until startUpdates has been called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    // A map script: "Trigger [sources] [Action targets] [; Option = Value ...]", then the action lines
    // between { and } that ScriptManager adds. Sources are group names and map thing ids (or names,
    // wave numbers, counter thresholds, by trigger); none means any. It fires FireCount times
    // (default once, 0 = forever) while its required flags, counters and player conditions hold.
    public class Script
    {
        /// <summary>
        /// The first word of a line must name one of these, in any letter case, or the script is
        /// invalid.
        /// </summary>
        public enum Trigger
        {
            OnLoad,
            OnEnter,
            OnGroupEnter,
            OnSpawn,
            OnPlotUpgraded,
            OnHit,
            OnDamaged,
            OnHealed,
            OnFall,
            OnTouchdown,
            OnDestroy,
            OnDestroyAny,
            OnPlayerDeath,
            OnPlayerLifeLost,
            OnUsed,
            OnConversationStart,
            OnNoConversations,
            OnWeaponUnlocked,
            OnUpgradeUnlocked,
            OnWeaponEquipped,
            OnWeaponUnequipped,
            OnWeaponFired,
            OnPerfectChargeShot,
            OnProjectileReflect,
            OnProjectileCounter,
            OnOutOfAmmo,
            OnWaveComplete,
            OnFlagTrue,
            OnFlagFalse,
            OnCounter
        }

        /// <summary>
        /// Equality and hash both use the enum's integer value, so two triggers are equal exactly
        /// when their values are.
        /// </summary>
        public class TriggerEqualityComparer : IEqualityComparer<Trigger>
        {
            public static readonly TriggerEqualityComparer Default = new TriggerEqualityComparer();

            public bool Equals(Trigger x, Trigger y)
            {
                return x == y;
            }

            public int GetHashCode(Trigger trigger)
            {
                return (int)trigger;
            }
        }

        // "[FlagSet] Name"; the set defaults to LOCAL_SCRIPTS
        public class RequiredFlag
        {
            public ProgressManager.FlagSet Set = ProgressManager.FlagSet.LOCAL_SCRIPTS;
            public string Name;

            public bool isSet()
            {
                return ProgressManager.hasFlag(Set, Name);
            }
        }

        // "[CounterSet] Name [comparison] [Value]"; defaults: LOCAL_SCRIPTS, >=, 1
        public class RequiredCounter
        {
            public ProgressManager.CounterSet Set = ProgressManager.CounterSet.LOCAL_SCRIPTS;
            public string Name;
            public string Comparison = ">=";
            public int Value = 1;

            public bool isMet()
            {
                int current = ProgressManager.getCounterValue(Set, Name);
                switch (Comparison)
                {
                    case "=":
                    case "==":
                        return current == Value;
                    case "!=":
                        return current != Value;
                    case "<":
                        return current < Value;
                    case "<=":
                        return current <= Value;
                    case ">":
                        return current > Value;
                    // Any comparison string not listed above falls back to >=.
                    default:
                        return current >= Value;
                }
            }
        }

        public Trigger m_trigger;

        private readonly string m_line;
        /// <summary>
        /// Becomes false when the trigger word fails to parse or an option is unknown or malformed;
        /// an invalid script never fires.
        /// </summary>
        private bool m_valid;
        private bool m_updating;
        /// <summary>
        /// Counts successful firings only; canFire and fire compare it with FireCount.
        /// </summary>
        private int m_numTimesFired;
        /// <summary>
        /// Non-numeric source words: group names, thing names, conversation, weapon, flag or
        /// counter names, depending on the trigger.
        /// </summary>
        private readonly List<string> m_sourceNames = new List<string>();
        /// <summary>
        /// Numeric source words: map thing ids, wave numbers or counter thresholds, depending on
        /// the trigger.
        /// </summary>
        private readonly List<int> m_sourceIds = new List<int>();

        public List<ScriptAction> Actions { get; private set; }
        public List<RequiredFlag> RequiredFlags { get; private set; }
        public List<RequiredFlag> RequiredFalseFlags { get; private set; }
        public List<RequiredCounter> RequiredCounters { get; private set; }

        public float Fraction { get; private set; }
        public int FireCount { get; private set; }
        public bool SaveStatus { get; private set; }
        public float PlayerHealthAbove { get; private set; }
        public string RequiredWeapon { get; private set; }

        public Script(string line)
        {
            m_line = line;
            Actions = new List<ScriptAction>();
            RequiredFlags = new List<RequiredFlag>();
            RequiredFalseFlags = new List<RequiredFlag>();
            RequiredCounters = new List<RequiredCounter>();
            // Set before parse so that a FireOnce, FireCount or FireForever option can override
            // the default of one firing.
            FireCount = 1;
            parse(line.SplitWhitespace());
        }

        #region Parsing

        private static bool isNumber(string word, out int number)
        {
            // Invariant integer parsing, so "-3" and "12" are numbers on any locale while "12.5"
            // fails and is treated as a name.
            return int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
        }

        private void parse(string[] words)
        {
            int number;
            // A line is rejected if it is empty, contains // anywhere, or starts with a number.
            // The number check matters because Enum.TryParse accepts numeric strings, so "3" would
            // otherwise become the fourth trigger.
            if (words.Length == 0 || m_line.Contains("//") || isNumber(words[0], out number) ||
                !Enum.TryParse(words[0], true, out m_trigger))
            {
                m_valid = false;
                return;
            }
            m_valid = true;

            int index = 1;
            for (; index < words.Length; index++)
            {
                string word = words[index];
                ScriptAction.Action action;
                // A lone ; ends the sources and starts the options.
                if (word.Equals(";"))
                {
                    break;
                }
                else if (isNumber(word, out number))
                {
                    m_sourceIds.Add(number);
                }
                else if (Enum.TryParse(word, true, out action))
                {
                    ScriptAction scriptAction = new ScriptAction(m_line, this);
                    scriptAction.parse(words, index);
                    if (scriptAction.isValid())
                    {
                        addAction(scriptAction);
                    }
                    return;
                }
                else
                {
                    m_sourceNames.Add(word);
                }
            }
            // parseOptions starts at the ; itself and skips it. Example: "OnEnter Door 7 ;
            // FireCount = 3" gives source name Door, source id 7 and FireCount 3.
            parseOptions(words, index);
        }

        private void parseOptions(string[] words, int index)
        {
            string propertyName = null;
            for (; index < words.Length; index++)
            {
                string word = words[index];
                // Because = and ; are skipped anywhere, "FireCount = 3", "FireCount 3" and
                // "FireCount 3 ;" all pair FireCount with 3.
                if (word.Equals("=") || word.Equals(";"))
                {
                    continue;
                }
                // Words alternate name then value, so a name left without a value at the end of
                // the line has no effect.
                if (propertyName == null)
                {
                    propertyName = word;
                    continue;
                }
                if (propertyName.Equals("RequiredFlag", StringComparison.OrdinalIgnoreCase))
                {
                    RequiredFlag flag;
                    // The parse helpers return the index of the value's last word, and the loop's
                    // increment moves past it.
                    index = parseRequiredFlag(words, index, out flag);
                    RequiredFlags.Add(flag);
                }
                else if (propertyName.Equals("RequiredFalseFlag", StringComparison.OrdinalIgnoreCase))
                {
                    RequiredFlag flag;
                    index = parseRequiredFlag(words, index, out flag);
                    RequiredFalseFlags.Add(flag);
                }
                else if (propertyName.Equals("RequiredCounter", StringComparison.OrdinalIgnoreCase))
                {
                    RequiredCounter counter;
                    index = parseRequiredCounter(words, index, out counter);
                    RequiredCounters.Add(counter);
                }
                else
                {
                    setProperty(propertyName, word);
                }
                propertyName = null;
            }
        }

        // currentIndex is the first word of the value; returns the index of its last word
        public static int parseRequiredFlag(string[] words, int currentIndex, out RequiredFlag flag)
        {
            flag = new RequiredFlag();
            // The first word is read as a set only if it exactly names a FlagSet (IsDefined is
            // case-sensitive) and a word other than ; follows it. So "RequiredFlag SCRIPTS_FIRED
            // Boss" reads set SCRIPTS_FIRED and flag Boss, while "RequiredFlag SCRIPTS_FIRED"
            // alone is a LOCAL_SCRIPTS flag named SCRIPTS_FIRED.
            if (currentIndex + 1 < words.Length && !words[currentIndex + 1].Equals(";") &&
                Enum.IsDefined(typeof(ProgressManager.FlagSet), words[currentIndex]))
            {
                flag.Set = (ProgressManager.FlagSet)Enum.Parse(typeof(ProgressManager.FlagSet), words[currentIndex]);
                currentIndex++;
            }
            flag.Name = words[currentIndex];
            return currentIndex;
        }

        public static int parseRequiredCounter(string[] words, int currentIndex, out RequiredCounter counter)
        {
            counter = new RequiredCounter();
            // The optional set is detected by the same rule as in parseRequiredFlag.
            if (currentIndex + 1 < words.Length && !words[currentIndex + 1].Equals(";") &&
                Enum.IsDefined(typeof(ProgressManager.CounterSet), words[currentIndex]))
            {
                counter.Set = (ProgressManager.CounterSet)Enum.Parse(typeof(ProgressManager.CounterSet), words[currentIndex]);
                currentIndex++;
            }
            counter.Name = words[currentIndex];
            if (currentIndex + 1 < words.Length)
            {
                // An optional comparison word may follow the name; any other word leaves the
                // default >=.
                switch (words[currentIndex + 1])
                {
                    case "=":
                    case "==":
                    case "!=":
                    case "<":
                    case "<=":
                    case ">":
                    case ">=":
                        currentIndex++;
                        counter.Comparison = words[currentIndex];
                        break;
                }
            }
            int value;
            // An optional integer may follow. Example: "RequiredCounter Kills > 4" gives
            // LOCAL_SCRIPTS, Kills, > and 4, and returns the index of 4, while "RequiredCounter
            // Kills" gives Kills >= 1.
            if (currentIndex + 1 < words.Length && isNumber(words[currentIndex + 1], out value))
            {
                currentIndex++;
                counter.Value = value;
            }
            return currentIndex;
        }

        public void setProperty(string name, string value)
        {
            // A malformed bool or number marks the script invalid instead of throwing out of the
            // constructor.
            try
            {
                // Names match case-sensitively here, unlike the trigger and the Required* names;
                // an unknown name makes the script invalid.
                switch (name)
                {
                    case "FireOnce":
                        // FireOnce false means fire forever (0), not some other count.
                        FireCount = bool.Parse(value) ? 1 : 0;
                        break;
                    case "FireCount":
                        FireCount = int.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "FireForever":
                        // FireForever false leaves the current count unchanged.
                        if (bool.Parse(value))
                        {
                            FireCount = 0;
                        }
                        break;
                    case "SaveStatus":
                        SaveStatus = bool.Parse(value);
                        break;
                    case "PlayerHealthAbove":
                        PlayerHealthAbove = float.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "RequiredWeapon":
                        RequiredWeapon = value;
                        break;
                    case "Fraction":
                        Fraction = float.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    default:
                        m_valid = false;
                        break;
                }
            }
            catch (FormatException)
            {
                m_valid = false;
            }
        }

        public void addAction(ScriptAction action)
        {
            Actions.Add(action);
        }

        #endregion

        public bool isValid()
        {
            return m_valid;
        }

        // scripts parsed in the editor never fire
        public void startUpdates()
        {
            // Until this runs, canFire returns false for every trigger.
            m_updating = true;
        }

        public string getSaveFlagName()
        {
            // Joins the map name and the whole header line, so two identical lines on one map
            // share one flag.
            return World.getMap().getName() + " - " + m_line;
        }

        public void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            foreach (ScriptAction action in Actions)
            {
                action.getTextureNames(textures, visited);
            }
        }

        #region Running

        public void run()
        {
            run(null);
        }

        private void run(Thing triggeredBy)
        {
            // Every action receives the same triggering thing, which is null for triggers that
            // have none.
            foreach (ScriptAction action in Actions)
            {
                action.run(triggeredBy);
            }
        }

        private bool canFire()
        {
            if (!m_updating || !m_valid)
            {
                return false;
            }
            // A FireCount of 0 never reaches this limit; with FireCount 3 the script stops after
            // its third firing.
            if (FireCount > 0 && m_numTimesFired >= FireCount)
            {
                return false;
            }
            // Conditions are checked at fire time, in this order, and the first one that fails
            // stops the firing without counting it.
            foreach (RequiredFlag flag in RequiredFlags)
            {
                if (!flag.isSet())
                {
                    return false;
                }
            }
            foreach (RequiredFlag flag in RequiredFalseFlags)
            {
                if (flag.isSet())
                {
                    return false;
                }
            }
            foreach (RequiredCounter counter in RequiredCounters)
            {
                if (!counter.isMet())
                {
                    return false;
                }
            }
            // Player conditions look only at the first player unit; with none, a script that needs
            // health or a weapon cannot fire.
            if (PlayerHealthAbove > 0 || RequiredWeapon != null)
            {
                PlayerUnit player = PlayerManager.getFirstPlayerUnit();
                if (player == null)
                {
                    return false;
                }
                // Strictly above: with PlayerHealthAbove 0.5, a fraction of exactly 0.5 fails. A
                // value of 0 or less turns the check off.
                if (PlayerHealthAbove > 0 && player.getHealthFraction() <= PlayerHealthAbove)
                {
                    return false;
                }
                if (RequiredWeapon != null && !player.isWeaponEquipped(RequiredWeapon))
                {
                    return false;
                }
            }
            return true;
        }

        private void fire(Thing triggeredBy)
        {
            if (!canFire())
            {
                return;
            }
            // Counted before the actions run, so any firing of this script re-entered from its own
            // actions already sees the new count.
            m_numTimesFired++;
            run(triggeredBy);
            if (FireCount > 0 && m_numTimesFired >= FireCount)
            {
                // Only limited scripts are removed; with SaveStatus the line is also recorded as a
                // SCRIPTS_FIRED flag.
                ScriptManager.remove(this);
                if (SaveStatus)
                {
                    ProgressManager.setFlag(ProgressManager.FlagSet.SCRIPTS_FIRED, getSaveFlagName());
                }
            }
        }

        private bool hasSources()
        {
            return m_sourceNames.Count > 0 || m_sourceIds.Count > 0;
        }

        private bool isSourceName(string name)
        {
            // With no sources at all, every name matches.
            return !hasSources() || m_sourceNames.Contains(name);
        }

        private bool isSourceThing(Thing thing)
        {
            if (!hasSources())
            {
                return true;
            }
            MapThing mapThing = thing.getMapThing();
            // A map thing matches by its id or by any of its group names; failing that, the
            // thing's own name is checked against the source names.
            if (mapThing != null && (m_sourceIds.Contains(mapThing.getID()) || mapThing.hasGroupName(m_sourceNames)))
            {
                return true;
            }
            return m_sourceNames.Contains(thing.getName());
        }

        // OnDestroy waits until no other living thing of its sources is left
        private bool isLastSourceDestroyed(Thing destroyed)
        {
            // Gathers the active map things named by the sources; any other one still alive, or
            // any that is not a LivingThing, means this was not the last.
            using (PooledSet<Thing> things = PooledSet<Thing>.create())
            {
                World.getActiveMapThings(m_sourceNames, m_sourceIds, things);
                foreach (Thing thing in things)
                {
                    LivingThing livingThing = thing as LivingThing;
                    if (thing != destroyed && (livingThing == null || livingThing.isAlive()))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion

        #region Triggers

        public bool isSource(MapArea area)
        {
            return isSourceThing(area);
        }

        public void onLoad(Map map)
        {
            // The map argument is unused, and the script fires with no triggering thing.
            fire(null);
        }

        public void onAreaEntered(MapArea area, Thing thing)
        {
            if (isSource(area))
            {
                // Only the area is matched against the sources; the entering thing is not filtered
                // by source.
                onAreaEntered(thing);
            }
        }

        // OnEnter fires for the player's units, OnGroupEnter for any thing
        public void onAreaEntered(Thing thing)
        {
            // OnGroupEnter, like any trigger other than OnEnter, lets every thing through.
            if (m_trigger == Trigger.OnEnter && !(thing is PlayerUnit))
            {
                return;
            }
            fire(thing);
        }

        public void onSpawn(Thing thing)
        {
            if (isSourceThing(thing))
            {
                fire(thing);
            }
        }

        public void onPlotUpgraded(Thing thing)
        {
            if (isSourceThing(thing))
            {
                fire(thing);
            }
        }

        public void onTouchdown(Thing thing)
        {
            if (isSourceThing(thing))
            {
                fire(thing);
            }
        }

        public void onUsed(Thing thing)
        {
            if (isSourceThing(thing))
            {
                fire(thing);
            }
        }

        public void onProjectileReflect(Thing blocker)
        {
            if (isSourceThing(blocker))
            {
                fire(blocker);
            }
        }

        public void onProjectileCounter(Thing blocker)
        {
            if (isSourceThing(blocker))
            {
                fire(blocker);
            }
        }

        public void onHit(LivingThing thing, Weapon source)
        {
            if (isSourceThing(thing))
            {
                fire(thing);
            }
        }

        public void onDamaged(LivingThing thing)
        {
            if (isSourceThing(thing))
            {
                fire(thing);
            }
        }

        public void onHealed(LivingThing thing)
        {
            if (isSourceThing(thing))
            {
                fire(thing);
            }
        }

        public void onFall(LivingThing thing)
        {
            if (isSourceThing(thing))
            {
                fire(thing);
            }
        }

        public void onDeath(Thing thing, Weapon lastDamageSource)
        {
            if (!isSourceThing(thing))
            {
                return;
            }
            // Other death triggers fire on each source death; OnDestroy waits for the last one.
            if (m_trigger == Trigger.OnDestroy && !isLastSourceDestroyed(thing))
            {
                return;
            }
            fire(thing);
        }

        private void onPlayerKilled(Weapon lastDamageSource)
        {
            // Sources are matched against the name of the weapon that did the last damage; a null
            // weapon never matches, so with sources set a kill without a weapon does not fire.
            if (hasSources() && (lastDamageSource == null || !m_sourceNames.Contains(lastDamageSource.getName())))
            {
                return;
            }
            // The first player unit is passed to the actions as the triggering thing.
            fire(PlayerManager.getFirstPlayerUnit());
        }

        public void onPlayerDeath(Weapon lastDamageSource)
        {
            onPlayerKilled(lastDamageSource);
        }

        public void onPlayerLifeLost(Weapon lastDamageSource)
        {
            onPlayerKilled(lastDamageSource);
        }

        public void onConversationStart(ConversationData data)
        {
            // Sources are matched against the conversation's name; the script fires with no
            // triggering thing.
            if (isSourceName(data.m_name))
            {
                fire(null);
            }
        }

        public void onNoConversations(string name)
        {
            if (isSourceName(name))
            {
                fire(null);
            }
        }

        public void onWeaponUnlocked(string name)
        {
            if (isSourceName(name))
            {
                fire(null);
            }
        }

        public void onUpgradeUnlocked(string name)
        {
            if (isSourceName(name))
            {
                fire(null);
            }
        }

        public void onWeaponEquipped(string name)
        {
            if (isSourceName(name))
            {
                fire(null);
            }
        }

        public void onWeaponUnequipped(string name)
        {
            if (isSourceName(name))
            {
                fire(null);
            }
        }

        public void onWeaponFired(string name)
        {
            if (isSourceName(name))
            {
                fire(null);
            }
        }

        public void onPerfectChargeShot(string name)
        {
            if (isSourceName(name))
            {
                fire(null);
            }
        }

        public void onOutOfAmmo(string name)
        {
            if (isSourceName(name))
            {
                fire(null);
            }
        }

        public void onWaveComplete(int waveNum)
        {
            // Only numeric sources are used, as wave numbers; source names are ignored, and with
            // no numbers every wave fires.
            if (m_sourceIds.Count == 0 || m_sourceIds.Contains(waveNum))
            {
                fire(null);
            }
        }

        public void onFlagSetTrue(ProgressManager.FlagSet set, string name)
        {
            // The flag set is ignored here and in onFlagSetFalse; only the flag's name is matched.
            if (isSourceName(name))
            {
                fire(null);
            }
        }

        public void onFlagSetFalse(ProgressManager.FlagSet set, string name)
        {
            if (isSourceName(name))
            {
                fire(null);
            }
        }

        // numbers after the counter name are thresholds: the script fires once the value reaches one
        public void onCounterChanged(ProgressManager.CounterSet set, string name, int value)
        {
            // Source names choose which counters count, whatever their set. With thresholds, the
            // value must be at or above at least one: thresholds 5 and 10 pass at 7 through 5 but
            // not at 3. With no thresholds every change fires, and each later change still at or
            // above a threshold fires again, within FireCount.
            if (m_sourceNames.Count > 0 && !m_sourceNames.Contains(name))
            {
                return;
            }
            if (m_sourceIds.Count > 0 && !m_sourceIds.Exists(threshold => value >= threshold))
            {
                return;
            }
            fire(null);
        }

        #endregion
    }
}
