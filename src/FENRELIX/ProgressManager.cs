/*
 * Keeps all game progress in static memory: recorded world states per map name, named on/off flags
 * grouped by FlagSet, and named integer counters grouped by CounterSet. Every setFlag, removeFlag
 * and counter update tells ScriptManager about the change after it is made. save writes a version,
 * the world states, the flag sets and the counter sets, then PlayerTechManager data, into one
 * binary buffer and hands it to a save device; load reads the same order back and rebuilds state
 * through setFlag and setCounter. takeSnapshot copies flags and counters so restoreSnapshot can
 * roll back while keeping chosen sets. The DLC symbol defined here is what keeps the
 * [Conditional("DLC")] call to setupDlcFlag in init; without the define, init would stop setting
 * the DLC flag.
 */
#define DLC

using System;
using System.Collections.Generic;
using FENRELIX.Code;
using FENRELIX.Code.Players;
using FENRELIX.Code.DataStructures;
using System.Diagnostics;

namespace FENRELIX {
    /// <summary>
    /// Encompasses all game progress, including continued progress and per-play progress
    /// </summary>
    public static class ProgressManager
    {
        /// <summary>
        /// Appended to every file name passed to the save device in save, hasSave, loadDefault and
        /// the new game plus check in load; SAVE_PATTERN matches any name ending in it.
        /// </summary>
        public const string SAVE_EXTENSION = ".sav";
        public const string SAVE_PATTERN = "*"+SAVE_EXTENSION;
        public const string SAVE_NAME = "save";
        /// <summary>
        /// Written as the very first int of every save, and load(ILoadData) rejects any other value
        /// as CORRUPT, so any change to the layout written by save(ISaveData) must come with a new
        /// value here.
        /// </summary>
        public const int SAVE_VERSION = 2;
        /// <summary>
        /// Size handed to BinarySaveData for the save buffer; 1572864 is 1.5 * 1024 * 1024 bytes.
        /// </summary>
        public const int SAVE_SIZE = 1572864; //1.5mb
        /// <summary>
        /// Container name used for normal saves, hasSave and load(filePath).
        /// </summary>
        public static readonly string SaveContainer = "SaveGames";
        
        /// <summary>
        /// Each value keys one name-to-Counter dictionary in m_counterSets; the same counter name
        /// in two different sets gives two independent counters.
        /// </summary>
        public enum CounterSet
        {
            GENERAL = 0,
            RESTART_EXEMPT,
            SCRIPTS,
            LOCAL_SCRIPTS,
            GLOBAL_SCRIPTS,
            SEEDS,
            UPGRADE_RANKS,
            WEAPON_SEED_UPGRADES,
            MAP_LOADS,
            MAP_STARTS,
            STORE_SEEDS,
            STORE_WEAPONS,
            STORE_UPGRADES,
            STRUCTURE_RANKS,
            UNIT_DEATHS,
            PROJECTILE_KILL_DISTANCES_SQRD,
            ONSLAUGHT_SCORES,
            HARDCORE_SCORES,
        }

        /// <summary>
        /// Each value keys one HashSet of flag names in m_flagSets, created the first time a flag
        /// is set in it.
        /// </summary>
        public enum FlagSet
        {
            NULL = 0,
            MAPS_COMPLETE,
            MAPS_UNLOCKED,
            MAPS_VIEWED,
            MAPS_SAVED,
            THINGS_DEAD,
            CONVERSATIONS_COMPLETE,
            SEEDS_FOUND,
            SCRIPTS_FIRED,
            SCRIPT_FLAGS,
            LOCAL_SCRIPTS,
            GLOBAL_SCRIPTS,
            WEAPONS_UNLOCKED,
            WEAPONS_VIEWED,
            WEAPONS_FIRED,
            FLAGS,  //most new flags go here, used in old code too
            AUDIO_CUES_PLAYED,
            UPGRADES_UNLOCKED,
            UPGRADES_VIEWED,
            STORE_ITEMS_VIEWED,
            QUESTS_UNLOCKED,
            QUESTS_COMPLETE,
            QUESTS_TURNED_IN,
            CHALLENGE_FIRST_PRIZE,
            CHALLENGE_SECOND_PRIZE,
            CHALLENGE_THIRD_PRIZE,
            HINT_TEXT,
        }

        /// <summary>
        /// Names used as flag or counter keys; the set they live in is chosen by the caller, e.g.
        /// this file puts STORY_MODE_COMPLETIONS in CounterSet.GENERAL and TRIAL_MODE in
        /// FlagSet.FLAGS.
        /// </summary>
        public static readonly string GOAL_PIECES_ON_PLAYER = "GOAL_PIECES_ON_PLAYER";
        public static readonly string GOAL_PIECES_BANKED = "GOAL_PIECES_BANKED";
        public static readonly string MAP_EXPERIENCE = "MAP_EXPERIENCE";
        public static readonly string MONEY = "MONEY";
        public static readonly string MONEY_SPENT = "MONEY_SPENT";
        public static readonly string EXPERIENCE = "EXPERIENCE";
        public static readonly string EXPERIENCE_LEVEL = "EXPERIENCE_LEVEL";
        public static readonly string MAX_WEAPON_LEVEL = "MAX_WEAPON_LEVEL";
        public static readonly string MAX_IDOLS_WHEN_SPAWNS_COMPLETED = "MAX_IDOLS_WHEN_SPAWNS_COMPLETED";
        public static readonly string PLAYER_EXPLORED_TILES = "PLAYER_EXPLORED_TILES";
        public static readonly string STORY_MODE_COMPLETIONS = "STORY_MODE_COMPLETIONS";
        public static readonly string NEW_GAME_PLUS = "NEW_GAME_PLUS";
        public static readonly string CASUAL_MODE = "CASUAL_MODE";
        public static readonly string HARDCORE_MODE = "HARDCORE_MODE";
        public static readonly string BLACK_CREDITS = "BLACK_CREDITS";
        public static readonly string TRIAL_MODE = "TRIAL_MODE";

        /// <summary>
        /// Platform flag names in FlagSet.FLAGS; setupPlatformFlags clears the first three and then
        /// sets WINDOWS, while DLC is set only by setupDlcFlag.
        /// </summary>
        public static readonly string WINDOWS = "WINDOWS";
        public static readonly string STEAM = "STEAM";
        public static readonly string NACL = "NACL";
        public static readonly string DLC = "DLC";

        /// <summary>
        /// Control scheme flag names in FlagSet.FLAGS; setupControlFlags leaves exactly one of the
        /// three set.
        /// </summary>
        public static readonly string MOUSE = "MOUSE";
        public static readonly string WASD = "WASD";
        public static readonly string GAMEPAD = "GAMEPAD";

        public static readonly string QUESTS_TURNED_IN_COUNT = "QUESTS_TURNED_IN_COUNT";
        public static readonly string WEAPONS_UPGRADED = "WEAPONS_UPGRADED";
        public static readonly string ONSLAUGHT_SCORE = "ONSLAUGHT_SCORE";

        /// <summary>
        /// Set by onMapLayoutLoaded and cleared by init; unlockAllMaps walks its nodes, so it must
        /// be non-null when that runs.
        /// </summary>
        private static MapLayoutData m_currentMapLayout = null;
        /// <summary>
        /// Readonly reference mutated in place, unlike the two fields below, which restoreSnapshot
        /// replaces wholesale.
        /// </summary>
        private static readonly Dictionary<string, World.State> m_worldStates = new Dictionary<string,World.State>(); //map name to world state.
        /// <summary>
        /// Not readonly because restoreSnapshot swaps in the snapshot dictionary; anything holding
        /// the old dictionary reference keeps seeing stale data after a restore.
        /// </summary>
        private static Dictionary<FlagSet, HashSet<string>> m_flagSets = new Dictionary<FlagSet, HashSet<string>>(FlagSetEqualityComparer.Default); //named boolean values
        private static Dictionary<CounterSet, Dictionary<string, Counter>> m_counterSets = new Dictionary<CounterSet, Dictionary<string, Counter>>(CounterSetEqualityComparer.Default); //name->Counter
        /// <summary>
        /// Both stay null until takeSnapshot runs and are reset to null by init, so restoreSnapshot
        /// requires a takeSnapshot after the last init.
        /// </summary>
        private static Dictionary<FlagSet, HashSet<string>> m_snapshotFlagSets = null;
        private static Dictionary<CounterSet, Dictionary<string, Counter>> m_snapshotCounterSets = null;

        /// <summary>
        /// Compares FlagSet keys by enum value and hashes them by their numeric value; Default
        /// builds a single instance lazily on first use.
        /// </summary>
        public class FlagSetEqualityComparer : IEqualityComparer<FlagSet>
        {
            private static FlagSetEqualityComparer defaultInstance;
            public static FlagSetEqualityComparer Default {
                get
                {
                    if (defaultInstance == null) defaultInstance = new FlagSetEqualityComparer();
                    return defaultInstance;
                }
            }
            public bool Equals(FlagSet x, FlagSet y)
            {
                return x == y;  //Well duh! :)
            }

            public int GetHashCode(FlagSet obj)
            {
                return (int)obj;    //well duh
            }
        }

        /// <summary>
        /// Same scheme as FlagSetEqualityComparer, for CounterSet keys.
        /// </summary>
        public class CounterSetEqualityComparer : IEqualityComparer<CounterSet>
        {
            private static CounterSetEqualityComparer defaultInstance;
            public static CounterSetEqualityComparer Default
            {
                get
                {
                    if (defaultInstance == null) defaultInstance = new CounterSetEqualityComparer();
                    return defaultInstance;
                }
            }
            public bool Equals(CounterSet x, CounterSet y)
            {
                return x == y;  //Well duh! :)
            }

            public int GetHashCode(CounterSet obj)
            {
                return (int)obj;    //well duh
            }
        }

        /// <summary>
        /// Don't save while it's false, useful for loading - so loading triggered events don't overwrite saves in weird ways
        /// </summary>
        public static bool AllowSave = true;

        /// <summary>
        /// Reset all results of playing the game
        /// </summary>
        public static void init()
        {
            // Everything is cleared first so that the setup calls below rebuild the environment
            // flags into an empty m_flagSets.
            m_currentMapLayout = null;
            m_worldStates.Clear();
            m_flagSets.Clear();
            m_counterSets.Clear();
            m_snapshotFlagSets = null;
            m_snapshotCounterSets = null;

            // These run after the clears so trial, DLC, control and platform flags are present
            // after every init or reset; each goes through setFlag or removeFlag and so also
            // reaches ScriptManager.
            setupTrialFlag();
            setupDlcFlag();
            setupControlFlags();
            setupPlatformFlags();
        }

        public static void setupPlatformFlags()
        {
            // All three platform flags are removed before WINDOWS is set, so this method never
            // leaves STEAM or NACL set.
            removeFlag(FlagSet.FLAGS, ProgressManager.WINDOWS);
            removeFlag(FlagSet.FLAGS, ProgressManager.STEAM);
            removeFlag(FlagSet.FLAGS, ProgressManager.NACL);

            setFlag(FlagSet.FLAGS, ProgressManager.WINDOWS);
        }

        /// <summary>
        /// Calls to this method are kept only while DLC is defined, which the #define at the top of
        /// the file ensures.
        /// </summary>
        [Conditional("DLC")]
        public static void setupDlcFlag()
        {
            setFlag(FlagSet.FLAGS, ProgressManager.DLC);
        }

        /// <summary>
        /// Set/unset "TRIAL_MODE" flag according to trial state.
        /// </summary>
        public static void setupTrialFlag()
        {
            // Also called at the end of load(ILoadData), so a TRIAL_MODE flag read from a save is
            // replaced by the current ConfigOptions.TrialMode value.
            if (ConfigOptions.TrialMode)
                setFlag(FlagSet.FLAGS, ProgressManager.TRIAL_MODE);
            else
                removeFlag(FlagSet.FLAGS, ProgressManager.TRIAL_MODE);
        }

        public static void setupControlFlags()
        {
            removeFlag(FlagSet.FLAGS, MOUSE);
            removeFlag(FlagSet.FLAGS, WASD);
            removeFlag(FlagSet.FLAGS, GAMEPAD);

            // UseMouse false picks GAMEPAD whatever UseWASD says; UseMouse true with UseWASD true
            // picks WASD; UseMouse true with UseWASD false picks MOUSE.
            if (!ConfigOptions.UseMouse)
            {
                setFlag(FlagSet.FLAGS, GAMEPAD);
            }
            else if (ConfigOptions.UseWASD)
            {
                setFlag(FlagSet.FLAGS, WASD);
            }
            else
            {
                setFlag(FlagSet.FLAGS, MOUSE);
            }
        }

        /// <summary>
        /// Reset the user's earned rewards and all map attempts.
        /// </summary>
        public static void reset()
        {
            // Same effect as init: world states, flags, counters and snapshots are all dropped.
            init();
        }

        public static World.State getWorldState(string mapName)
        {
            // A map with no recorded state gets a fresh World.State that is not stored, so changes
            // to it only persist once passed to recordWorldState.
            World.State state;
            if(m_worldStates.TryGetValue(mapName, out state))
            {
                return state;
            }
            else
            {
                return new World.State(mapName);
            }
        }

        /// <summary>
        /// save for next attempt to play a map after death or quit to main menu.
        /// </summary>
        /// <param name="state"></param>
        public static void recordWorldState(string mapName, World.State state)
        {
            // Null map names are ignored, because a Dictionary key cannot be null.
            if (mapName == null) return;
            m_worldStates[mapName] = state;
        }

        /// <summary>
        /// Clears world states, this will reset any local changes to the world structures
        /// used mostly after you die to reset the map to it's original state
        /// </summary>
        /// <param name="mapName"></param>
        public static void clearWorldState(string mapName)
        {
            // Null names and "ProtoTown03" are skipped, so that map's recorded state survives this
            // call; clearWorldStates still drops it.
            if (mapName == null || mapName == "ProtoTown03") return;
            World.State state;
            if (m_worldStates.TryGetValue(mapName, out state))
            {
                // The state object is cleared before its entry is removed, so any other holder of
                // the same object also sees it emptied.
                state.clear();
            }
            m_worldStates.Remove(mapName);
        }

        /// <summary>
        /// clear world states for next try
        /// </summary>
        public static void clearWorldStates()
        {
            // Only drops the entries and does not call clear on each state, unlike
            // clearWorldState.
            m_worldStates.Clear();
        }

        public static void setFlags(FlagSet set, List<string> names)
        {
            foreach (string name in names)
            {
                setFlag(set, name);
            }
        }

        /// <summary>
        /// notch us up another ___
        /// </summary>
        /// <param name="set"></param>
        /// <param name="name"></param>
        public static void setFlag(FlagSet set, string name)
        {
            // A null name is ignored and no script check is made.
            if (name == null)
                return;

            HashSet<string> flagSet;
            if (m_flagSets.TryGetValue(set, out flagSet))
            {
                // Setting a flag that is already present leaves the set unchanged, but
                // ScriptManager.checkFlag below still runs, so repeated sets trigger the check
                // again.
                if (!flagSet.Contains(name))
                    flagSet.Add(name);
            }
            else
            {
                // The set for this FlagSet is created lazily with the first flag.
                flagSet = new HashSet<string>();
                flagSet.Add(name);

                m_flagSets.Add(set, flagSet);
            }

            // Runs after every non-null set, including those made by init and during load.
            ScriptManager.checkFlag(set, name);
        }

        public static void removeFlags(FlagSet set, List<string> names)
        {
            foreach (string name in names)
            {
                removeFlag(set, name);
            }
        }

        /// <summary>
        /// If the FlagSet was never created, nothing happens and onFlagFalse is not called;
        /// otherwise onFlagFalse is called even when the name was not present.
        /// </summary>
        public static void removeFlag(FlagSet set, string name)
        {
            HashSet<string> flagSet;
            if (m_flagSets.TryGetValue(set, out flagSet))
            {
                flagSet.Remove(name);         

                ScriptManager.onFlagFalse(set, name);
            }
        }
        /// <summary>
        /// Returns false when the whole set has never been created.
        /// </summary>
        public static bool hasFlag(FlagSet set, string name)
        {
            HashSet<string> flagSet;
            return m_flagSets.TryGetValue(set, out flagSet) && flagSet.Contains(name);
        }

        /// <summary>
        /// Returns the live set or null when it does not exist; changing the returned set directly
        /// skips the ScriptManager notifications that setFlag and removeFlag make.
        /// </summary>
        public static HashSet<string> getFlagSet(FlagSet set)
        {
            HashSet<string> flagSet;
            m_flagSets.TryGetValue(set, out flagSet);

            return flagSet;
        }

        public static int getFlagSetCount(FlagSet set)
        {
            HashSet<string> flagSet;
            if (m_flagSets.TryGetValue(set, out flagSet))
                return flagSet.Count;

            return 0;
        }

        /// <summary>
        /// Empties the set without any ScriptManager notification and keeps its entry, so
        /// getFlagSet afterwards returns an empty set rather than null.
        /// </summary>
        public static void clearFlagSet(FlagSet set)
        {
            HashSet<string> flagSet;
            if (m_flagSets.TryGetValue(set, out flagSet))
                flagSet.Clear();
        }

        /// <summary>
        /// Updates a counter.
        /// </summary>
        /// <param name="set"></param>
        /// <param name="name"></param>
        /// <param name="amount"></param>
        public static void changeCounter(CounterSet set, string name, int amount)
        {
            // A missing counter starts at amount, as if it had been 0; an existing one is replaced
            // by a new Counter, e.g. 5 with amount -3 becomes 2, and the new Counter stamps
            // LastTimeChanged with App.getTime().
            Dictionary<string, Counter> counterSet;
            if (m_counterSets.TryGetValue(set, out counterSet))
            {
                if (counterSet.ContainsKey(name))
                {
                    counterSet[name] = new Counter(counterSet[name].Value + amount);
                }
                else
                {
                    counterSet.Add(name, new Counter(amount));
                }
            }
            else
            {
                counterSet = new Dictionary<string, Counter>();
                counterSet.Add(name, new Counter(amount));

                m_counterSets.Add(set, counterSet);
            }

            ScriptManager.checkCounter(set, name);
        }

        /// <summary>
        /// Multiplies a counter.
        /// </summary>
        /// <param name="set">Counter set</param>
        /// <param name="name">Counter name</param>
        /// <param name="amount">Amount multiplied by</param>
        public static void multiplyCounter(CounterSet set, String name, int amount)
        {
            // An existing counter is multiplied, e.g. 4 with amount 3 becomes 12; a missing name
            // in an existing set starts at amount, but when the whole set is missing the counter
            // starts at 0.
            Dictionary<string, Counter> counterSet;
            if (m_counterSets.TryGetValue(set, out counterSet))
            {
                if (counterSet.ContainsKey(name))
                {
                    counterSet[name] = new Counter(counterSet[name].Value * amount);
                }
                else
                {
                    counterSet.Add(name, new Counter(amount));
                }
            }
            else
            {
                counterSet = new Dictionary<string, Counter>();
                counterSet.Add(name, new Counter(0));

                m_counterSets.Add(set, counterSet);
            }

            ScriptManager.checkCounter(set, name);
        }

        /// <summary>
        /// Sets the counter to a specified amount
        /// </summary>
        /// <param name="set"></param>
        /// <param name="name"></param>
        /// <param name="amount"></param>
        public static void setCounter(CounterSet set, string name, int amount)
        {
            // Uses the current local time as the change time.
            setCounter(set, name, amount, DateTime.Now);
        }

        public static void setCounter(CounterSet set, string name, int amount, DateTime lastTimeChanged)
        {
            Dictionary<string, Counter> counterSet;
            if (m_counterSets.TryGetValue(set, out counterSet))
            {
                if (counterSet.ContainsKey(name))
                {
                    counterSet[name] = new Counter(amount);
                }
                else
                {
                    counterSet.Add(name, new Counter(amount));
                }
            }
            else
            {
                counterSet = new Dictionary<string, Counter>();
                counterSet.Add(name, new Counter(amount));

                m_counterSets.Add(set, counterSet);
            }
            // Whichever branch ran above, the entry is replaced here so that LastTimeChanged holds
            // the given time as a Windows file time, which load converts back with
            // DateTime.FromFileTime.
            counterSet[name] = new Counter(amount) { LastTimeChanged = lastTimeChanged.ToFileTime() };

            ScriptManager.checkCounter(set, name);
        }

        /// <summary>
        /// Tells an absent counter apart from one whose value is 0, which getCounterValue cannot.
        /// </summary>
        public static bool hasCounter(CounterSet set, string name)
        {
            Dictionary<string, Counter> counterSet;
            if (m_counterSets.TryGetValue(set, out counterSet) && counterSet.ContainsKey(name))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A missing set or name reads as 0.
        /// </summary>
        public static int getCounterValue(CounterSet set, string name)
        {
            Dictionary<string, Counter> counterSet;
            if (m_counterSets.TryGetValue(set, out counterSet) && counterSet.ContainsKey(name))
            {
                return counterSet[name].Value;
            }
            return 0;
        }

        /// <summary>
        /// A value type, so dictionaries hold copies and every update above stores a whole new
        /// Counter; the constructor stamps LastTimeChanged with App.getTime().
        /// </summary>
        public struct Counter
        {
            public int Value;
            public long LastTimeChanged;

            public Counter(int value)
            {
                Value = value;
                LastTimeChanged = App.getTime();
            }
        }

        /// <summary>
        /// Returns the live dictionary or null; changes to it skip ScriptManager.checkCounter.
        /// </summary>
        public static Dictionary<string, Counter> getCounterSet(CounterSet set)
        {
            Dictionary<string, Counter> counterSet;
            if (m_counterSets.TryGetValue(set, out counterSet))
            {
                return counterSet;
            }
            else
            {
                return null;
            }
        }

        public static int getCounterSetSize(CounterSet set)
        {
            Dictionary<string, Counter> counterSet;
            if (m_counterSets.TryGetValue(set, out counterSet))
            {
                return counterSet.Count;
            }
            
            return 0;
        }

        /// <summary>
        /// Adds up the values of every counter in the set, e.g. {a:3, b:4} gives 7; a missing set
        /// gives 0.
        /// </summary>
        public static int getCounterSetTotalSize(CounterSet setName)
        {
            int count = 0;
            Dictionary<string, Counter> counterSet = getCounterSet(setName);
            if(counterSet != null)
            {
                foreach (KeyValuePair<string, Counter> pair in counterSet)
                {
                    count += pair.Value.Value;
                }
            }
            return count;
        }

        /// <summary>
        /// Wipe the set
        /// </summary>
        /// <param name="set"></param>
        public static void clearCounterSet(CounterSet set)
        {
            // Removes the whole entry without notifications, so getCounterSet returns null
            // afterwards, unlike clearFlagSet, which keeps an empty set.
            m_counterSets.Remove(set);
        }

        /// <summary>
        /// Play a cue exactly once, all future calls are noops.
        /// returns true if the cue has never been played before.
        /// returns false if the cue is currently playing.
        /// </summary>
        /// <param name="cueName"></param>
        public static bool playCueOnce(string cueName)
        {
            // "NarrationDebug" is queued on every call through AudioHelper.QueueCue, never
            // recorded as played, and always returns true.
            if (cueName == "NarrationDebug")
            {
                AudioHelper.QueueCue(cueName);
                return true;
            }

            HashSet<string> cuesPlayed = getFlagSet(FlagSet.AUDIO_CUES_PLAYED);
            // A null set means no cue has been recorded yet. The cue is marked played only when
            // AudioHelper.NeverQueue returns true, so a refused cue can be tried again by a later
            // call.
            if (cuesPlayed == null || !cuesPlayed.Contains(cueName))
            {
                if (AudioHelper.NeverQueue(cueName))
                {
                    setFlag(FlagSet.AUDIO_CUES_PLAYED, cueName);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike the overload above, this one has no "NarrationDebug" case, and onDone is handed
        /// to AudioHelper.NeverQueue when the cue is tried.
        /// </summary>
        public static bool playCueOnce(string cueName, Action<string> onDone)
        {
            HashSet<string> cuesPlayed = getFlagSet(FlagSet.AUDIO_CUES_PLAYED);
            if (cuesPlayed == null || !cuesPlayed.Contains(cueName))
            {
                if (AudioHelper.NeverQueue(cueName, onDone))
                {
                    setFlag(FlagSet.AUDIO_CUES_PLAYED, cueName);
                    return true;
                }
            }

            // Called with the cue name when the cue was already played or NeverQueue returned
            // false, so callers always get a callback on those paths; onDone must be non-null
            // here.
            onDone(cueName);

            return false;
        }

        /// <summary>
        /// Play a list of cues in sequence, exactly once per cue. 
        /// </summary>
        /// <param name="cueNames"></param>
        public static bool playEachCueOnce(List<string> cueNames)
        {
            // Stops at the first cue that gets queued and returns true, so later cues wait for
            // later calls: for [A, B, C] with A already played, the first call queues B and the
            // next call queues C.
            foreach (string cueName in cueNames)
            {
                if (!hasFlag(FlagSet.AUDIO_CUES_PLAYED, cueName))
                {
                    if (AudioHelper.NeverQueue(cueName))
                    {
                        setFlag(FlagSet.AUDIO_CUES_PLAYED, cueName);
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Updates our maplayout when the map has a new one available.
        /// </summary>
        /// <param name="mapLayout"></param>
        public static void onMapLayoutLoaded(MapLayoutData mapLayout)
        {
            // The layout is stored first because unlockAllMaps reads it.
            m_currentMapLayout = mapLayout;

            if (ConfigOptions.UnlockAllMaps)
            {
                unlockAllMaps();
            }
        }

        public static void unlockAllMaps()
        {
            // Throws if no layout has been loaded since the last init, because m_currentMapLayout
            // is then null.
            foreach (MapNodeData node in m_currentMapLayout.m_mapNodes)
            {
                ProgressHelper.unlockMap(node.m_name);
            }
        }

        public static void playAutoSaveSpinner()
        {
            App.SaveAnim.setAnimation("AutoSaveSpinner");
        }

        public static SaveResult save(string saveFileName)
        {
            return save(saveFileName, ProfileManager.SaveDevice);
        }

        public static SaveResult devSave(string saveFileName)
        {
            return save(saveFileName, ProfileManager.DevSaveDevice);
        }

        private static SaveResult save(string saveFileName, EasyStorage.ISaveDevice saveDevice)
        {
            // When saving is blocked or ProfileManager forbids it, NOSAVE is returned before the
            // spinner starts or any data is written.
            if (!AllowSave)
                return SaveResult.NOSAVE;

            if (!ProfileManager.canSaveLoad())
            {
                return SaveResult.NOSAVE;
            }
            playAutoSaveSpinner();

            // ProgressManager data is written before PlayerTechManager data, and load(ILoadData)
            // reads them in the same order, so the two must stay in step.
            ISaveData saveData = new BinarySaveData(SAVE_SIZE, true);
            save(saveData);

            PlayerTechManager.save(saveData);

            try
            {
                // saveData.toStream is passed as the callback that writes the buffer; a false
                // return or any exception from the device becomes ERROR.
                if (!saveDevice.Save(SaveContainer, saveFileName + SAVE_EXTENSION, saveData.toStream))
                {
                    return SaveResult.ERROR;
                }
            }
            catch (Exception)
            {
                return SaveResult.ERROR;
            }
            return SaveResult.SUCCESS;
        }

        public static LoadResult loadDefault(Profile profile)
        {
            // The profile-based name plus SAVE_EXTENSION is loaded from SaveContainer with
            // checksum checking on.
            string fileName = ProgressHelper.getSaveGameFileName(profile);

            return load(fileName + SAVE_EXTENSION);
        }

        public static bool hasSave(string saveFileName)
        {
            EasyStorage.ISaveDevice saveDevice = ProfileManager.SaveDevice;
            // Returns false when there is no save device or ProfileManager forbids save and load.
            if (saveDevice == null)
                return false;

            if (!ProfileManager.canSaveLoad())
            {
                return false;
            }
            try
            {
                return saveDevice.FileExists(SaveContainer, saveFileName + SAVE_EXTENSION);
            }
            catch (Exception)
            {
                // An exception while checking is reported as a save being present.
                return true;
            }
        }

        public static bool hasSave(Profile profile)
        {
            string fileName = ProgressHelper.getSaveGameFileName(profile);

            return ProgressManager.hasSave(fileName);
        }

        /// <summary>
        /// Picks the device whose copy of the file has the newer timestamp, and remote wins ties:
        /// with remote at 10:00 and local at 10:05, local is used. With no remote, the local device
        /// is returned even if null; with a remote but no local device, null is returned.
        /// </summary>
        private static EasyStorage.ISaveDevice getMostRecentSaveDevice(string container, string filePath)
        {
            EasyStorage.ISaveDevice remote = ProfileManager.RemoteSaveDevice; 
            if (remote == null) 
                return ProfileManager.LocalSaveDevice; 
 
            DateTime remoteTimestamp = remote.FileTimestamp(container, filePath); 
 
            EasyStorage.ISaveDevice local = ProfileManager.LocalSaveDevice; 
            if (local == null) 
                return null; 
 
            DateTime localTimestamp = local.FileTimestamp(container, filePath); 
 
            if (remoteTimestamp >= localTimestamp) 
                return remote;

            return local;
        }

        public static LoadResult load(string container, string filePath, bool checksum)
        {
            // With ResetProgress set, nothing is read and in-memory progress stays as it is.
            if (ConfigOptions.ResetProgress)
            {
                return LoadResult.NOLOAD;
            }

            if (ProfileManager.ActiveProfile == null)
            {
                return LoadResult.NOLOAD;
            }

            if (!ProfileManager.canSaveLoad())
            {
                return LoadResult.NOLOAD;
            }
            try
            {
                EasyStorage.ISaveDevice saveDevice = getMostRecentSaveDevice(container, filePath);
                if (saveDevice == null)
                    return LoadResult.NOLOAD;

                if (!saveDevice.FileExists(container, filePath))
                {
                    // A missing file gives NOSAVE when the profile says it has a save, otherwise
                    // NOLOAD.
                    return ProfileManager.ActiveProfile.HasSave ? LoadResult.NOSAVE : LoadResult.NOLOAD;
                }
                // loadData.fromStream is the callback that fills the buffer from the device, with
                // checksum tracking when checksum is true.
                BinaryLoadData loadData = new BinaryLoadData(checksum);
                if (!saveDevice.Load(container, filePath, loadData.fromStream))
                {
                    return LoadResult.CORRUPT;
                }

                // A checksum mismatch counts as CORRUPT only when checking was requested.
                if (checksum && loadData.ChecksumFailed)
                {
                    return LoadResult.CORRUPT;
                }
                // Loading adds to what is already in memory rather than clearing it first; if
                // reading throws partway, whatever was already applied stays and CORRUPT is
                // returned.
                LoadResult result = load((ILoadData)loadData);
                if (result != LoadResult.SUCCESS)
                {
                    return result;
                }

                // If a new game plus file exists next to the save, STORY_MODE_COMPLETIONS is set
                // to exactly 1, replacing the loaded value, e.g. 3 becomes 1.
                string newGamePlus = ProgressHelper.getNewGamePlusFileName(ProfileManager.ActiveProfile);
                if (saveDevice.FileExists(container, newGamePlus + SAVE_EXTENSION))
                {
                    setCounter(CounterSet.GENERAL, ProgressManager.STORY_MODE_COMPLETIONS, 1);
                }
            }
            catch(Exception)
            {
                // Any exception while choosing the device, reading or applying data is reported as
                // CORRUPT.
                return LoadResult.CORRUPT;
            }

            return LoadResult.SUCCESS;
        }

        /// <summary>
        /// Loads from the standard container with checksum checking on.
        /// </summary>
        public static LoadResult load(string filePath)
        {
            return load(SaveContainer, filePath, true);
        }
        
        /// <summary>
        /// Layout: version int; world state count, then per entry a map name and World.State data;
        /// flag set count, then per set the enum, a flag count and the names; counter set count,
        /// then per set the enum, a counter count and per counter a name, int value and long
        /// LastTimeChanged.
        /// </summary>
        private static void save(ISaveData saveData)
        {
            //save a format version first
            saveData.saveInt(SAVE_VERSION);

            //save scripted map modifications
            saveData.saveInt(m_worldStates.Count);
            foreach (KeyValuePair<string, World.State> worldState in m_worldStates)
            {
                saveData.saveString(worldState.Key);
                worldState.Value.save(saveData);
            }

            //save flag sets
            saveData.saveInt(m_flagSets.Count);
            foreach (KeyValuePair<FlagSet, HashSet<String>> flagSetPair in m_flagSets)
            {
                saveData.saveEnum(flagSetPair.Key);

                HashSet<String> flagSet = flagSetPair.Value;
                saveData.saveInt(flagSet.Count);
                foreach (string flagName in flagSet)
                {
                    saveData.saveString(flagName);
                }
            }

            //save counter sets
            saveData.saveInt(m_counterSets.Count);
            foreach (KeyValuePair<CounterSet, Dictionary<string,Counter>> counterSetPair in m_counterSets)
            {
                saveData.saveEnum(counterSetPair.Key);

                Dictionary<string, Counter> counterSet = counterSetPair.Value;
                // A null counter dictionary is written as an empty set, so the count written above
                // still matches the entries that follow.
                if (counterSet == null)
                {
                    saveData.saveInt(0);
                    continue;
                }
                saveData.saveInt(counterSet.Count);
                foreach (KeyValuePair<string, Counter> counter in counterSet)
                {
                    saveData.saveString(counter.Key);
                    saveData.saveInt(counter.Value.Value);
                    saveData.saveLong(counter.Value.LastTimeChanged);
                }
            }
        }

        private static LoadResult load(ILoadData loadData)
        {
            // The version is checked before anything is read or changed, so a mismatched save
            // leaves memory untouched.
            if (loadData.loadInt() != SAVE_VERSION)
            {   //sorry don't know how to read any other format
                return LoadResult.CORRUPT;
            }

            //load scripted map modifications
            int worldStateCount = loadData.loadInt();
            for (int ii = 0; ii < worldStateCount; ++ii)
            {
                string mapName = loadData.loadString();
                // Each loaded state replaces any entry already recorded under the same map name.
                World.State worldState = new World.State(null);
                worldState.load(loadData);
                m_worldStates[mapName] = worldState;
            }

            //load flag sets
            int flagSetCount = loadData.loadInt();
            for (int ii = 0; ii < flagSetCount; ++ii)
            {   //flag set enum
                // FlagSet.FLAGS.GetType() is simply the FlagSet type, which loadEnum needs in
                // order to read the value back.
                FlagSet flagSetEnum = (FlagSet)loadData.loadEnum(FlagSet.FLAGS.GetType());

                //load flags
                int flagCount = loadData.loadInt();
                for (int jj = 0; jj < flagCount; ++jj)
                {
                    string flag = loadData.loadString();
                    // Going through setFlag means ScriptManager.checkFlag runs for every loaded
                    // flag.
                    setFlag(flagSetEnum, flag);
                }
            }

            //load counter sets
            int counterSetCount = loadData.loadInt();
            for (int ii = 0; ii < counterSetCount; ++ii )
            {   //counter set enum
                CounterSet counterSetEnum = (CounterSet)loadData.loadEnum(CounterSet.GENERAL.GetType());

                //load counters
                int counterCount = loadData.loadInt();
                for (int jj = 0; jj < counterCount; ++jj)
                {
                    string counterName = loadData.loadString();
                    int counterValue = loadData.loadInt();
                    long lastTimeChanged = loadData.loadLong();
                    // The stored file time is turned back into a DateTime so setCounter can
                    // restore it as the counter's LastTimeChanged.
                    setCounter(counterSetEnum, counterName, counterValue, DateTime.FromFileTime(lastTimeChanged));
                }
            }

            // PlayerTechManager reads its part after the counters, matching the order in save.
            PlayerTechManager.load(loadData);

            // The trial flag is recomputed from the current config after all saved flags are in.
            setupTrialFlag();

            // QuestManager.reset runs last, once all flags and counters are loaded.
            QuestManager.reset();

            return LoadResult.SUCCESS;
        }

        /// <summary>
        /// Take a snapshot of our flags and counters.
        /// </summary>
        public static void takeSnapshot()
        {
            // Each flag set and counter dictionary is copied into a new collection, and Counter is
            // a struct, so later changes to live progress do not reach the snapshot.
            m_snapshotFlagSets = new Dictionary<FlagSet, HashSet<string>>(FlagSetEqualityComparer.Default);
            foreach(KeyValuePair<FlagSet, HashSet<string>> flag in m_flagSets)
            {
                m_snapshotFlagSets.Add(flag.Key, new HashSet<string>(flag.Value));
            }

            m_snapshotCounterSets = new Dictionary<CounterSet, Dictionary<string, Counter>>(CounterSetEqualityComparer.Default);
            foreach (KeyValuePair<CounterSet, Dictionary<string, Counter>> counterSet in m_counterSets)
            {
                m_snapshotCounterSets.Add(counterSet.Key, new Dictionary<string, Counter>(counterSet.Value));
            }
        }

        /// <summary>
        /// Revert to a previous flag and counter snapshot, saving the exemption.
        /// </summary>
        public static void restoreSnapshot(List<CounterSet> exemptions, List<FlagSet> flagExemptions)
        {
            // Exempt sets are captured by reference before the swap; a set that does not exist yet
            // is captured as null.
            var savedCounterExemptions = new List<Dictionary<string, Counter>>();
            foreach (CounterSet exempty in exemptions)
            {
                savedCounterExemptions.Add(getCounterSet(exempty));
            }

            var savedFlagsExemptions = new List<HashSet<string>>();
            foreach (FlagSet exempty in flagExemptions)
            {
                savedFlagsExemptions.Add(getFlagSet(exempty));
            }
            
            // The snapshot dictionaries themselves become live, not copies, so later changes alter
            // them and a second restore without a new takeSnapshot does not return to the original
            // values.
            m_counterSets = m_snapshotCounterSets;
            m_flagSets = m_snapshotFlagSets;
            
            int ii = 0;

            foreach (CounterSet exempty in exemptions)
            {
                // Lists are paired by position with the exemption lists. A null capture keeps the
                // snapshot's version of that set. Otherwise the current contents win: with
                // RESTART_EXEMPT exempt, its counters survive while GENERAL reverts. No
                // ScriptManager notifications are sent during a restore.
                if (savedCounterExemptions[ii] != null)
                {
                    m_counterSets[exempty] = savedCounterExemptions[ii];
                }
                ++ii;
            }

            ii = 0;

            foreach (FlagSet exempty in flagExemptions)
            {
                if (savedFlagsExemptions[ii] != null)
                {
                    m_flagSets[exempty] = savedFlagsExemptions[ii];
                }
                ++ii;
            }
        }
    }
}
