/*
 * Turns one line of script text into a runnable action and carries it out against the game world.
 * parse splits the line into words and reads them in three passes: parseAction takes the verb,
 * parseTarget collects IDs, names, "player" and "this" up to a ";" (a "to" starts a second target
 * set), and parseOptions applies name=value pairs by reflection or hands some of them to the
 * owning Script. run records the triggering thing, waits out any configured delay, then execute
 * switches on the verb. Many verbs go through runActionOnTargets, which either applies the action
 * to each target at once or spreads the targets over time and drains them from a persistent game
 * event. Parse errors never throw; they clear a validity flag that callers read through isValid.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

using Microsoft.Xna.Framework;

using FENRELIX.Code;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using FENRELIX.Rendering;

namespace FENRELIX
{
    /// <summary>
    /// A single parsed script command: its verb, its targets, its option values and the bookkeeping
    /// for delayed and staggered execution. As an IPackageInfo it can also report the textures its
    /// verb will need.
    /// </summary>
    public class ScriptAction : IPackageInfo
    {
        /// <summary>
        /// Verbs are matched to script text by Enum.Parse with case ignored, so each name here is
        /// also the keyword written in scripts. The switch in execute has no default case, so a
        /// verb that parses but has no case there is accepted and does nothing when run.
        /// </summary>
        public enum Action
        {
            Activate,
            Explore,
            Destroy,
            Delete,
            Unlock,
            UnlockUpgrade,
            UnlockQuest,
            Equip,
            LootSeed,
            Attack,
            EnableMoveAI,
            EnableAttackAI,
            DisableMoveAI,
            DisableAttackAI,
            EnableExploreTerrain,
            SwitchAllegiance,
            CheckFlags,
            CheckCounters,
            SetFlagTrue,
            SetFlagFalse,
            SetRandomFlagTrue,
            IncrementCounter,
            DecrementCounter,
            MultiplyCounter,
            SetCounter,
            SetGlobalFlagTrue,
            SetGlobalFlagFalse,
            IncrementGlobalCounter,
            DecrementGlobalCounter,
            MultiplyGlobalCounter,
            SetGlobalCounter,
            PlaySound,
            PlayMusic,
            FadeMusicOut,
            FadeMusicIn,
            AdjustEq,
            FadeToWhite,
            FadeIn,
            AdjustBrightness,
            AdjustFullscreenBloom,
            AdjustBackgroundBloom,
            AdjustZoom,
            LockCamera,
            PermanentCameraLockOn,
            PermanentCameraLockOff,
            ShakeScreen,
            DisableInput,
            EnableInput,
            Rumble,
            PlayAnimation,
            PlayOverheadAnimation,
            StopAnimation,
            SetIdleAnimation,
            Teleport,
            IgnoreGravity,
            ObeyGravity,
            PutDownGently,
            Move,
            MoveTo,
            Stop,
            RepulseFx,
            AdjustZLocation,
            SetInvulnerable,
            SetVulnerable,
            SetRed,
            SetGreen,
            SetBlue,
            SetOpacity,
            SetScale,
            SetGoalAngle,
            AngleTowardTarget,
            SetTargetable,
            SetUntargetable,
            Flash,
            StopFlashing,
            Shake,
            ShowHealthCircle,
            HideHealthCircle,
            DisplayInfoPanelText,
            DisplayObjectivePanelText,
            DoPresetMove,
            DoPresetMoveReverse,
            KnockDown,
            ForceKnockDown,
            KnockDownOrdered,
            AdjustRed,
            AdjustGreen,
            AdjustBlue,
            AdjustOpacity,
            AdjustContrast,
            AdjustSaturation,
            AdjustBackgroundRed,
            AdjustBackgroundGreen,
            AdjustBackgroundBlue,
            AdjustBackgroundSaturation,
            FireWeapon,
            FireWeaponFromUnit,
            AllowWeapon,
            DisallowWeapon,
            ReloadWeapon,
            LoadMap,
            RemoveDeathMenu,
            PlayVictorySequence,
            PlayEndCredits,
            ToggleRain,
            StartRain,
            SimulateRain,
            ClearRain,
            ToggleBackgroundFlyers,
            StartBackgroundFlyers,
            SimulateBackgroundFlyers,
            ClearBackgroundFlyers,
            ToggleTerrainExploreStatus,
            HideInGameUI,
            ShowInGameUI,
            ShowCurrentEnemyUpgrades,
            PlantSeed,
            TriggerBuildTick,
            UseableOn,
            UseableOff,
            ToggleUseable,
            ToggleFlying,
            ApplyForce,
            ApplyUpwardForce,
            AddToGroup,
            RemoveFromGroup,
            StartTimer,
            StopTimer,
            SetTimer,
            StartTimerReverse,
            DisplayTimer,
            HideTimer,
            DisplayCounter,
            HideCounter,
            HideTimerOrCounter,
            StartNextWave,
            SetHelpTextId,
            AdjustFrame,
            SetPlayerProperty,
            SetWeaponProperty,
            UnlockAchievement,
            DisableSave,
            EnableSave,
            EnableBreath,
            DisableBreath,
            OpenOvermap
        }

        /// <summary>
        /// Only PlaySound reads this. Sometimes and Never share the values of True and False, so a
        /// script that writes either alias behaves exactly like True or False.
        /// </summary>
        public enum QueueBehaviour
        {
            True,
            False,
            Always,
            NeverQueue,
            Sometimes = True,
            Never = False
        }

        /// <summary>
        /// The raw script line, kept for getLine and as part of getSaveFlagName; parse(string)
        /// overwrites it.
        /// </summary>
        private string m_line;
        /// <summary>
        /// The parsed verb; it keeps its default value when parsing fails, so check isValid before
        /// relying on it.
        /// </summary>
        public Action m_action;
        
        /// <summary>
        /// Starts true and is only ever cleared, by any failed step in parsing; nothing in this
        /// class sets it back to true.
        /// </summary>
        private bool m_valid = true;

        /// <summary>
        /// Incremented on every call to run, whether or not execution is delayed.
        /// </summary>
        private int m_numTimesFired;
        /// <summary>
        /// The thing passed to the latest run. Delayed and staggered execution read it when they
        /// finally fire, so a later run that happens before a delay ends changes what the earlier
        /// pending execution sees as "this".
        /// </summary>
        private FENRELIX.Code.Things.Thing m_lastTriggeredBy;

        /// <summary>
        /// The Script that contains this action. It may be null, and parseOptions checks for that
        /// before forwarding script-level options.
        /// </summary>
        private Script Owner { get; set; }
        /// <summary>
        /// Set by the word "player" in the main target list, before any "to".
        /// </summary>
        public bool UsePlayerUnit { get; protected set; }
        /// <summary>
        /// Set by the word "this" in the main target list; makes m_lastTriggeredBy a target when it
        /// is not null.
        /// </summary>
        public bool UseTriggeredBy { get; protected set; }

        /// <summary>
        /// Numeric target words that come before any "to". Several verbs read TargetIDs[0] as an
        /// amount rather than an ID, for example IncrementCounter, SetCounter and SetTimer.
        /// </summary>
        public List<int> TargetIDs = new List<int>();
        /// <summary>
        /// Non-numeric target words that come before any "to". Several verbs give positions a
        /// meaning: [0] is often an asset, counter or group name, and SetWeaponProperty uses [0],
        /// [1] and [2].
        /// </summary>
        public List<string> TargetNames = new List<string>();

        public TargetSet DefaultTargetSet { get; protected set; }
        /// <summary>
        /// Created when parseTarget meets "to" and null otherwise. Teleport and Move read it as the
        /// place to go, and Move does nothing without it.
        /// </summary>
        public TargetSet PostToTargetSet { get; protected set; }

        /// <summary>
        /// A second target list of the same shape as the main one, filled by the words that follow
        /// "to".
        /// </summary>
        public class TargetSet
        {
            public List<int> IDs;
            public List<string> Names;
            public bool PlayerUnit;
            public bool TriggeredBy;

            public TargetSet()
            {
                IDs = new List<int>();
                Names = new List<string>();
            }
        }

        /// <summary>
        /// DelaySeconds is a fixed wait before execute runs. When DelaySecondsMin is above zero and
        /// DelaySecondsMax is larger, run draws a random delay between them and stores it back into
        /// DelaySeconds.
        /// </summary>
        public float DelaySeconds { get; protected set; }
        public float DelaySecondsMin { get; protected set; }
        public float DelaySecondsMax { get; protected set; }

        /// <summary>
        /// Spacing for staggered execution. getInterval uses a random value between MinInterval and
        /// MaxInterval when MaxInterval is positive, and Interval otherwise.
        /// </summary>
        public float Interval { get; protected set; }
        public float MinInterval { get; protected set; }
        public float MaxInterval { get; protected set; }
        /// <summary>
        /// Attach offsets used only by PlayOverheadAnimation. The X offset is negated for mirrored
        /// things.
        /// </summary>
        public float OffsetX { get; protected set; }
        public float OffsetY { get; protected set; }

        /// <summary>
        /// A general-purpose amount read by many verbs: brightness, zoom, rumble strength, colour
        /// adjustments and frame size.
        /// </summary>
        public float Fraction { get; protected set; }
        public int Level { get; protected set; }
        /// <summary>
        /// Scripts give this in degrees. parse(string[], int) converts it to radians after the
        /// options are read, so every use in execute sees radians.
        /// </summary>
        public float Angle { get; protected set; }

        /// <summary>
        /// Time span for fades, moves and effects. Several verbs treat 0 as "use a default" or "no
        /// time limit".
        /// </summary>
        public float Duration { get; protected set; }
        public float Speed { get; protected set; }
        public float Distance { get; protected set; }
        /// <summary>
        /// AdjustEq and AdjustZoom raise Duration to at least LerpTime before they use either
        /// value.
        /// </summary>
        public float LerpTime { get; protected set; }

        /// <summary>
        /// Defaults to True in the constructor, which makes PlaySound go through
        /// AudioHelper.TryQueue unless a script sets this option.
        /// </summary>
        public QueueBehaviour Queue { get; protected set; }

        /// <summary>
        /// Colour channels for AdjustFrame. They default to white in the constructor.
        /// </summary>
        public byte R { get; protected set; }
        public byte G { get; protected set; }
        public byte B { get; protected set; }
        /// <summary>
        /// Alpha for AdjustFrame as a fraction. It is clamped to 0..1 and scaled to a byte, and it
        /// defaults to 0, which gives a fully transparent frame colour.
        /// </summary>
        public float A { get; protected set; }

        public bool BoolValue { get; protected set; }

        /// <summary>
        /// The elapsed game time at which execute runs or will run. It stays -1 until the first
        /// run.
        /// </summary>
        private float m_fireTime = -1;

        /// <summary>
        /// m_intervalThings and m_triggerTimes are parallel lists: the thing at index i fires once
        /// the world time passes the time at index i. The two ToDelete lists collect fired entries
        /// so they can be removed after the scan.
        /// </summary>
        List<Thing> m_intervalThings = new List<Thing>();
        List<float> m_triggerTimes = new List<float>();
        List<Thing> m_thingsToDelete = new List<Thing>();
        List<float> m_timesToDelete = new List<float>();

        /// <summary>
        /// Conditional("DEBUG") drops every call to this method, together with the evaluation of
        /// its arguments, from builds that do not define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        static void assert(bool condition, string message)
        {
            if (World.IN_EDITOR)
            {
                return;
            }
        }

        /// <summary>
        /// Only stores the line and sets defaults; the caller must call parse before the action is
        /// usable.
        /// </summary>
        public ScriptAction(string line, Script owner)
        {
            m_line = line;
            Owner = owner;
            // Queue starts as True, so PlaySound tries to queue its cue unless the script says
            // otherwise.
            Queue = QueueBehaviour.True;
            // R, G and B start at full white while A starts at 0, so AdjustFrame gives a
            // transparent colour unless A is set.
            R = 255; G = 255; B = 255; A = 0;
        }

        #region Parsing from a script line

        /// <summary>
        /// Entry point for a complete script line. Blank lines and comment lines mark the action
        /// invalid and stop there, before any parsing.
        /// </summary>
        public void parse(string line)
        {
            m_line = line;

            // Parse line into array of string words from the confile file
            // SplitWhitespace delimits by white space
            string[] words = line.SplitWhitespace();

            // Check for no-op line or preprocessor directive
            if ((words.Length == 0) ||
                (words[0].Equals(null)) ||
                (words[0].Equals(string.Empty)) ||
                (words[0].Equals("\n")))
            {
                // A line with no words, or whose first word is empty or a newline, holds no
                // command.
                m_valid = false;
                return;
            }
            // Any "//" anywhere in the line, even after a valid command, rejects the whole line.
            if (m_line.Contains("//"))
            {
                m_valid = false;
                return;
            }

            // The index returned by the word-level parse is not needed here, because the whole
            // line belongs to this action.
            parse(words, 0);
        }

        /// <summary>
        /// Word-level parse that can start partway through an array. The three passes must run in
        /// this order: verb first, then targets up to ";", then options. parseOptions reads until
        /// the end of the array, so the index returned is never less than words.Length.
        /// </summary>
        public int parse(string[] words, int currentIndex)
        {
            currentIndex = parseAction(words, currentIndex);
            currentIndex = parseTarget(words, currentIndex);
            currentIndex = parseOptions(words, currentIndex);

            // Converts the Angle option from degrees to radians, so a script value of 90 becomes
            // about 1.5708.
            Angle = MathHelper.ToRadians(Angle);

            return currentIndex;
        }

        /// <summary>
        /// True once run has set a positive fire time. A run with no delay at elapsed time 0 stores
        /// 0 and still counts as not run.
        /// </summary>
        private bool hasRun()
        {
            return m_fireTime > 0;
        }

        /// <summary>
        /// Reads one verb word. Enum.Parse also accepts a numeric string, so the word "4" yields
        /// the fifth enum value, Unlock.
        /// </summary>
        private int parseAction(string[] words, int currentIndex)
        {
            if (currentIndex >= words.Length)
            {
                // An empty word array has no verb, so the action is invalid.
                m_valid = false;
                return currentIndex;
            }

            try
            {
                // Ignoring case lets scripts write "activate" or "ACTIVATE".
                m_action = (Action)Enum.Parse(typeof(Action), words[currentIndex], true);   //Ignore case == true
            }
            catch (Exception)
            {
                // If the Action enum can't parse the damned thing, the command is invalid.
                m_valid = false;
            }
            // The index moves on even after a failed parse, so target and option parsing still
            // consume the rest of the line.
            currentIndex++;

            return currentIndex;
        }

        /// <summary>
        /// Collects target words until a ";" or the end of the words. Without a ";", every later
        /// word, option pairs included, is taken as a target. For example, "Flash 12 door ;
        /// Duration = 2" gives TargetIDs [12] and TargetNames ["door"], and leaves "Duration = 2"
        /// for parseOptions.
        /// </summary>
        private int parseTarget(string[] words, int currentIndex)
        {
            while (currentIndex < words.Length)
            {
                string word = words[currentIndex];
                int number;
                // The keyword checks come before the number check, so a numeric word becomes an ID
                // only when it is not ";", "to", "this" or "player".
                bool isNumber = Int32Extensions.TryParse(word, out number);

                if (word.Equals(";"))
                {
                    // The ";" is consumed here so that parseOptions starts on the first option
                    // word.
                    currentIndex++;
                    return currentIndex;
                }
                else if (word.Equals("to", StringComparison.OrdinalIgnoreCase))
                {
                    // Every word after "to" goes into this new set. A second "to" replaces the set
                    // and drops whatever the first one collected.
                    PostToTargetSet = new TargetSet();
                }
                else if (word.Equals("this", StringComparison.OrdinalIgnoreCase))
                {
                    // "this" counts toward whichever list is currently open: the post-"to" set if
                    // one exists, otherwise the main targets.
                    if (PostToTargetSet != null)
                    {
                        PostToTargetSet.TriggeredBy = true;
                    }
                    else
                    {
                        UseTriggeredBy = true;
                    }
                }
                else if (word.Equals("player", StringComparison.OrdinalIgnoreCase))
                {
                    if (PostToTargetSet != null)
                    {
                        PostToTargetSet.PlayerUnit = true;
                    }
                    else
                    {
                        UsePlayerUnit = true;
                    }
                }
                else if (isNumber)
                {
                    if (PostToTargetSet != null)
                    {
                        PostToTargetSet.IDs.Add(number);
                    }
                    else 
                    { 
                        TargetIDs.Add(number); 
                    }
                }
                else
                {
                    // Any other word is a name. This includes "=" when a line has no ";" before
                    // its options.
                    if (PostToTargetSet != null)
                    {
                        PostToTargetSet.Names.Add(word);
                    }
                    else
                    {
                        TargetNames.Add(word);
                    }
                }
                currentIndex++;
            }
            // Reaching the end without a ";" means this line has no options.
            return currentIndex;
        }

        /// <summary>
        /// Pairs up words as option name and value, skipping "=" and ";" wherever they appear.
        /// "Duration = 2", "Duration 2" and "Duration = 2 ;" therefore all set Duration to 2, and
        /// extra pairs can follow in any order.
        /// </summary>
        private int parseOptions(string[] words, int currentIndex)
        {
            // Property Name and Property Value will be any two strings around an equals
            // sign in the line
            string propertyName = null;
            string propertyValue = null;

            while (currentIndex < words.Length)
            {
                // Skip equals signs and end-of-option delimiters
                if (words[currentIndex] == "=" || 
                    words[currentIndex] == ";")
                {
                    currentIndex++;
                    continue;
                }

                // Parse one option pair:
                if (propertyName == null)
                {
                    // The first word of a pair is taken as the property name.
                    propertyName = words[currentIndex];
                }
                else
                {
                    propertyValue = words[currentIndex];

                    // This section is ugly but has to be special-cased because Script is 
                    // a different class than ScriptAction.  A better solution would go 
                    // here
                    if (propertyName.Equals("RequiredFlag", 
                        StringComparison.OrdinalIgnoreCase) && Owner != null)
                    {
                        Script.RequiredFlag flag;
                        currentIndex = Script.parseRequiredFlag(words, currentIndex, out flag);
                        Owner.RequiredFlags.Add(flag);
                    }
                    else if (propertyName.Equals("RequiredFalseFlag", 
                        StringComparison.OrdinalIgnoreCase) && Owner != null)
                    {
                        Script.RequiredFlag falseFlag;
                        currentIndex = Script.parseRequiredFlag(words, currentIndex, 
                            out falseFlag);
                        Owner.RequiredFalseFlags.Add(falseFlag);
                    }
                    else if (propertyName.Equals("RequiredCounter", 
                        StringComparison.OrdinalIgnoreCase) && Owner != null)
                    {
                        Script.RequiredCounter counter;
                        currentIndex = Script.parseRequiredCounter(words, currentIndex, out counter);
                        Owner.RequiredCounters.Add(counter);
                    }
                    else if (propertyName.Equals("FireOnce") || 
                        propertyName.Equals("FireCount") || 
                        propertyName.Equals("FireForever") ||
                        propertyName.Equals("SaveStatus") || 
                        propertyName.Equals("PlayerHealthAbove") ||
                        propertyName.Equals("RequiredWeapon"))
                    {
                        if (Owner != null)
                        {
                            Owner.setProperty(propertyName, propertyValue);
                        }
                    }
                    else
                    {
                        // Every other option is set on this action. The Fraction option is also
                        // copied to the owning Script, but only while the Script's own Fraction is
                        // still 0.
                        setProperty(propertyName, propertyValue);
                        // Special case: the fraction property should apply to a script as
                        // well as its actions
                        if (Owner != null && propertyName.Equals("Fraction") && 
                            Owner.Fraction == 0)
                        {
                            Owner.setProperty(propertyName, propertyValue);
                        }
                    }
                    // Clearing both values lets the next word start a new pair.
                    propertyName = null;
                    propertyValue = null;
                }

                currentIndex++;
            }
            return currentIndex;
        }

        /// <summary>
        /// Sets a public property by its exact, case-sensitive name through reflection. An unknown
        /// name, a bad enum value or a value that cannot be converted clears m_valid; none of these
        /// throw.
        /// </summary>
        private void setProperty(string name, string value)
        {
            PropertyInfo propertyInfo = GetType().GetProperty(name);

            if (propertyInfo != null)
            {
                // If this is an enum, use Enum.Parse to convert the value
                if (propertyInfo.PropertyType.IsEnum)
                {
                    try
                    {
                        // Enum properties such as Queue are parsed with case ignored, so "always"
                        // sets QueueBehaviour.Always.
                        propertyInfo.SetValue(this,
                            Enum.Parse(propertyInfo.PropertyType, value, true),
                            null);   //no index //ignore case == true
                    }
                    catch (Exception)
                    {
                        m_valid = false; 
                    }
                }
                else  // Otherwise, try to use the value as is.
                {
                    // The literal word "null" is passed through as a null value rather than
                    // converted.
                    if (value == "null")
                    {
                        propertyInfo.SetValue(this, null, null);
                    }
                    else
                    {
                        // The InvariantCulture keeps number parsing independent of
                        // the machine's regional settings.
                        try
                        {
                            // Conversion uses the invariant culture, so "0.5" always means one
                            // half on every machine. A value such as "abc" for a float property
                            // throws, and the catch below turns that into an invalid action.
                            object newValue = Convert.ChangeType(value, propertyInfo.PropertyType,
                                                                 CultureInfo.InvariantCulture);
                            propertyInfo.SetValue(this, newValue,
                                                  BindingFlags.Default, null, null,
                                                  CultureInfo.InvariantCulture);
                        }
                        catch (Exception)
                        {
                            m_valid = false; 
                        }
                    }
                }
            }
            else { m_valid = false; 
            }
        }
        #endregion
        
        #region Execution

        /// <summary>
        /// Base verion of run.  Prepares for other overloads of run by calculatng how long we have to wait before running this action. 
        /// </summary>
        public bool run() { return run(null); }
        /// <summary>
        /// Records the triggering thing and fire count, then either schedules execute after a delay
        /// or runs it at once; it always returns true. For example, with DelaySecondsMin 1 and
        /// DelaySecondsMax 3 each run draws a new delay, perhaps 2.4, and stores it in
        /// DelaySeconds.
        /// </summary>
        public bool run(FENRELIX.Code.Things.Thing triggeredBy)
        {
            m_lastTriggeredBy = triggeredBy;
            m_numTimesFired++;

            if (DelaySeconds > 0 || DelaySecondsMin > 0 || DelaySecondsMax > 0)
            {
                // A random delay is drawn only when the minimum is positive and the maximum
                // exceeds it; otherwise the fixed DelaySeconds is used as it is.
                if (DelaySecondsMin > 0 && DelaySecondsMax > DelaySecondsMin)
                {
                    DelaySeconds = (float)RandomMath.RandomDouble(DelaySecondsMin, DelaySecondsMax);
                }

                // m_fireTime is set to the moment execute will run, so isDurationComplete measures
                // Duration from the real start of the action.
                m_fireTime = World.getElapsedTime() + DelaySeconds;
                World.addDelayedGameEvent(DelaySeconds, new DelayedGameEvent.Callback(execute));
                return true;
            }

            // With no delay, the fire time is now and the action runs synchronously.
            m_fireTime = World.getElapsedTime();
            execute();
            return true;
        }

        /// <summary>
        /// Joins the current map name and the raw line, so a line "Activate 5" on a map named
        /// Forest gives "Forest - Activate 5". Identical lines on the same map give the same name.
        /// </summary>
        public string getSaveFlagName()
        {
            return World.getMap().getName() + " - " + m_line;
        }

        /// <summary>
        /// Real worker function.  Public version of run waits an amount of time then calls this.
        /// </summary>
        private void execute()
        {
            // Shared by the cases that need the first player unit; each case that uses it assigns
            // it first.
            PlayerUnit player = null;
            switch (m_action)
            {
                // Activates matching map things through World, passing the interval range for
                // staggering, and then the terrain pieces by name and by ID with the explore
                // argument false.
                case Action.Activate:
                    World.activateMapThings(TargetNames, TargetIDs, MinInterval, MaxInterval);
                    foreach (string name in TargetNames)
                    {
                        Terrain.activateMapThings(name, false);
                    }
                    foreach (int id in TargetIDs)
                    {
                        Terrain.activateById(id, false);
                    }
                    break;
                // Makes the same terrain calls as Activate but with true, and makes no World call.
                case Action.Explore:
                    foreach (string name in TargetNames)
                    {
                        Terrain.activateMapThings(name, true);
                    }
                    foreach (int id in TargetIDs)
                    {
                        Terrain.activateById(id, true);
                    }
                    break;
                // Verbs sent through runActionOnTargets are applied by each target's own
                // runScriptAction, which reads m_action from this object.
                case Action.Destroy:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.Delete:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.Unlock:
                    foreach (string name in TargetNames)
                    {
                        PlayerTechManager.unlock(name);
                    }
                    break;
                case Action.UnlockUpgrade:
                    foreach (string name in TargetNames)
                    {
                        ProgressManager.setFlag(ProgressManager.FlagSet.UPGRADES_UNLOCKED,
                                                name);
                    }
                    break;
                case Action.UnlockQuest:
                    QuestManager.unlockQuests(TargetNames);
                    break;
                // Every listed name is given to the first player unit as a weapon pickup.
                case Action.Equip:
                    player = PlayerManager.getFirstPlayerUnit();
                    foreach (string name in TargetNames)
                    {
                        player.pickupWeapon(name);
                    }
                    break;
                case Action.LootSeed:
                    foreach (string name in TargetNames)
                    {
                        PlayerTechManager.pickupSchematic(name);
                    }
                    break;
                // getTargetIDs adds the triggering thing and the player to the listed IDs, unlike
                // the plain TargetIDs used by many other verbs.
                case Action.Attack:
                    UnitManager.orderAttack(TargetNames, getTargetIDs());
                    break;
                case Action.EnableAttackAI:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.EnableMoveAI:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.DisableAttackAI:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.DisableMoveAI:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.EnableExploreTerrain:
                    UnitManager.enableExploreTerrain(TargetNames, TargetIDs);
                    break;
                case Action.SwitchAllegiance:
                    UnitManager.switchAllegiance(TargetNames, TargetIDs);
                    break;
                // A name that is a FlagSet value selects that set for the next name only; after
                // that, checking returns to the overload without a set. For example, "CheckFlags
                // GLOBAL_SCRIPTS a b" checks a in GLOBAL_SCRIPTS and then checks b by name alone.
                // Enum.IsDefined is case-sensitive, so a set name must match its exact case to be
                // recognised.
                case Action.CheckFlags:
                    {
                        ProgressManager.FlagSet flagSet = ProgressManager.FlagSet.LOCAL_SCRIPTS;
                        bool onlyName = false;
                        foreach (string name in TargetNames)
                        {
                            if (onlyName)
                            {
                                ScriptManager.checkFlag(flagSet, name);
                                onlyName = false;
                            }
                            else if (Enum.IsDefined(typeof(ProgressManager.FlagSet), name))
                            {
                                flagSet = (ProgressManager.FlagSet)Enum.Parse(typeof(ProgressManager.FlagSet),
                                    name, true);
                                onlyName = true;
                            }
                            else
                            {
                                ScriptManager.checkFlag(name);
                            }
                        }
                    }
                    break;
                // Only one counter is checked: the first name, or the name that follows a leading
                // CounterSet name.
                case Action.CheckCounters:
                    {
                        ProgressManager.CounterSet counterSet = ProgressManager.CounterSet.LOCAL_SCRIPTS;
                        string name = getTargetCounter(out counterSet);
                        ScriptManager.checkCounter(counterSet, name); 
                    }
                    break;
                // Unlike CheckFlags, a set name here stays in force for every name after it.
                // "SetFlagTrue a GLOBAL_SCRIPTS b c" sets a in LOCAL_SCRIPTS and sets b and c in
                // GLOBAL_SCRIPTS.
                case Action.SetFlagTrue:
                    {
                        ProgressManager.FlagSet flagSet = ProgressManager.FlagSet.LOCAL_SCRIPTS;
                        foreach (string name in TargetNames)
                        {
                            if (Enum.IsDefined(typeof(ProgressManager.FlagSet), name))
                            {
                                flagSet = (ProgressManager.FlagSet)Enum.Parse(typeof(ProgressManager.FlagSet),
                                    name, true);
                            }
                            else
                            {
                                ProgressManager.setFlag(flagSet, name);
                            }
                        }
                    }
                    break;
                case Action.SetFlagFalse:
                    {
                        ProgressManager.FlagSet flagSet = ProgressManager.FlagSet.LOCAL_SCRIPTS;
                        foreach (string name in TargetNames)
                        {
                            if (Enum.IsDefined(typeof(ProgressManager.FlagSet), name))
                            {
                                flagSet = (ProgressManager.FlagSet)Enum.Parse(typeof(ProgressManager.FlagSet),
                                    name, true);
                            }
                            else
                            {
                                ProgressManager.removeFlag(flagSet, name);
                            }
                        }
                    }
                    break;
                case Action.SetRandomFlagTrue:
                    ScriptManager.setRandomFlagTrue(TargetNames);
                    break;
                // Numeric target words are the amount. "IncrementCounter GLOBAL_SCRIPTS score 3"
                // adds 3 to score in the global set, and without a number the step is 1.
                case Action.IncrementCounter:
                    {
                        int increment = 1;
                        if (TargetIDs.Count > 0)
                        {
                            increment = TargetIDs[0];
                        }
                        ProgressManager.CounterSet counterSet = ProgressManager.CounterSet.LOCAL_SCRIPTS;
                        string name = getTargetCounter(out counterSet);
                        ProgressManager.changeCounter(counterSet, name, increment);
                    }
                    break;
                case Action.DecrementCounter:
                    {
                        // The amount is negated, so "DecrementCounter lives 2" changes lives by
                        // -2.
                        int decrement = -1;
                        if (TargetIDs.Count > 0)
                        {
                            decrement = -TargetIDs[0];
                        }
                        ProgressManager.CounterSet counterSet = ProgressManager.CounterSet.LOCAL_SCRIPTS;
                        string name = getTargetCounter(out counterSet);
                        ProgressManager.changeCounter(counterSet, name, decrement); 
                    }
                    break;
                // Needs at least one numeric word, because TargetIDs[0] is read without a check;
                // the same applies to SetCounter.
                case Action.MultiplyCounter:
                    {
                        ProgressManager.CounterSet counterSet = ProgressManager.CounterSet.LOCAL_SCRIPTS;
                        string name = getTargetCounter(out counterSet);
                        ProgressManager.multiplyCounter(counterSet, name, TargetIDs[0]);
                    }
                    break;
                case Action.SetCounter:
                    {
                        ProgressManager.CounterSet counterSet = ProgressManager.CounterSet.LOCAL_SCRIPTS;
                        string name = getTargetCounter(out counterSet);
                        ProgressManager.setCounter(counterSet, name, TargetIDs[0]);
                    }
                    break;
                case Action.SetGlobalFlagTrue:
                    ProgressManager.setFlags(ProgressManager.FlagSet.GLOBAL_SCRIPTS, TargetNames);
                    break;
                case Action.SetGlobalFlagFalse:
                    ProgressManager.removeFlags(ProgressManager.FlagSet.GLOBAL_SCRIPTS, TargetNames);
                    break;
                // The global counter verbs always use the global set. They need a name and a
                // number, reading TargetNames[0] and TargetIDs[0] directly.
                case Action.IncrementGlobalCounter:
                    ProgressManager.changeCounter(
                        ProgressManager.CounterSet.GLOBAL_SCRIPTS,
                        TargetNames[0], TargetIDs[0]);
                    break;
                case Action.DecrementGlobalCounter:
                    ProgressManager.changeCounter(
                        ProgressManager.CounterSet.GLOBAL_SCRIPTS,
                        TargetNames[0], -TargetIDs[0]);
                    break;
                case Action.MultiplyGlobalCounter:
                    ProgressManager.multiplyCounter(
                        ProgressManager.CounterSet.GLOBAL_SCRIPTS,
                        TargetNames[0], TargetIDs[0]);
                    break;
                case Action.SetGlobalCounter:
                    ProgressManager.setCounter(ProgressManager.CounterSet.GLOBAL_SCRIPTS,
                        TargetNames[0], TargetIDs[0]);
                    break;
                // The first name is the sound cue, and Queue decides how it is sent: Always queues
                // it, True tries to queue it, False plays it at once and NeverQueue uses its own
                // helper.
                case Action.PlaySound:
                    switch (Queue)
                    {
                        case QueueBehaviour.Always:
                            AudioHelper.QueueCue(TargetNames[0]);
                            break;
                        case QueueBehaviour.True:
                            AudioHelper.TryQueue(TargetNames[0]);
                            break;
                        case QueueBehaviour.False:
                            AudioManager.PlayCue(TargetNames[0]);
                            break;
                        case QueueBehaviour.NeverQueue:
                            AudioHelper.NeverQueue(TargetNames[0]);
                            break;
                    }
                    break;
                // The music name is also looked up as a target, together with any "this" or
                // "player". With no matching things the music plays on its own, with exactly one
                // it plays attached to that thing, and with two or more nothing is played.
                case Action.PlayMusic:
                    using (var things = PooledSet<Thing>.create())
                    {
                        getTargetThings(things);
                        if (things.Count == 0)
                        {
                            AudioManager.playMusic(TargetNames[0]);
                        }
                        else if (things.Count == 1)
                        {
                            foreach (Thing t in things)
                            {
                                AudioManager.playMusic(TargetNames[0], t);
                            }
                        }
                    }
                    break;
                case Action.FadeMusicOut:
                    // A Duration of 0 is treated as unset, and the fade takes 4 seconds.
                    if (Duration != 0)
                    {
                        AudioManager.MusicFadeOut(Duration);
                    }
                    else
                    {
                        AudioManager.MusicFadeOut(4.0f);
                    }
                    break;
                case Action.FadeMusicIn:
                    if (Duration != 0)
                    {
                        AudioManager.MusicFadeIn(Duration);
                    }
                    else
                    {
                        AudioManager.MusicFadeIn(4.0f);
                    }
                    break;
                case Action.AdjustEq:
                    // Raising Duration to LerpTime changes the stored property, so later runs keep
                    // the raised value.
                    if (LerpTime > Duration) 
                    { 
                        Duration = LerpTime; 
                    }
                    ScriptEqEffectData eqFx = new ScriptEqEffectData();
                    eqFx.init(Fraction, LerpTime, LerpTime, Duration);
                    GlobalEffectManager.addEffect(eqFx);
                    break;
                case Action.FadeToWhite:
                    Camera.fadeOut(Duration, Color.White);
                    break;
                case Action.FadeIn:
                    Camera.fadeIn(Duration);
                    break;
                // A Duration of 0 selects the overload that takes no time span.
                case Action.AdjustBrightness:
                    if (Duration != 0)
                    {
                        App.getLightComponent().adjustToBrightness(Fraction, Duration);
                    }
                    else
                    {
                        App.getLightComponent().adjustToBrightness(Fraction);
                    }
                    break;
                case Action.AdjustFullscreenBloom:
                    {
                        // A bloom settings name that is not found makes the action do nothing.
                        BloomSettings settings = BloomSettings.getSettings(TargetNames[0]);
                        if (settings != null)
                        {
                            App.getFullscreenBloom().lerpSettings(settings, Duration);
                        }
                    }
                    break;
                case Action.AdjustZoom:
                    // Duration is raised to at least LerpTime here too. With Duration 0 the
                    // three-argument zoom request is used instead.
                    if (LerpTime > Duration) 
                    { 
                        Duration = LerpTime; 
                    }
                    if (Duration != 0)
                    {
                        Camera.requestZoom("SCRIPT", Fraction, LerpTime, Duration);
                    }
                    else
                    {
                        Camera.requestZoom("SCRIPT", Fraction, 999999);
                    }
                    break;
                case Action.LockCamera:
                    // The camera moves to the player when "player" was given; otherwise only the
                    // first thing the target set yields is used, because of the break inside the
                    // loop.
                    if (UsePlayerUnit)
                    {
                        Camera.moveToOverDuration(PlayerManager.getFirstPlayerUnit(),
                            Duration);
                    }
                    else
                    {
                        using (var targetThings = PooledSet<Thing>.create())
                        {
                            getTargetThings(targetThings);
                            foreach (Thing thing in targetThings)
                            {
                                Camera.moveToOverDuration(thing, Duration);
                                break;
                            }
                        }
                    }
                    break;
                case Action.PermanentCameraLockOn:
                    // Sets a camera-wide flag that stays until PermanentCameraLockOff clears it.
                    Camera.IgnoreTargetRequests = true;
                    break;
                case Action.PermanentCameraLockOff:
                    Camera.IgnoreTargetRequests = false;
                    break;
                case Action.ShakeScreen:
                    Camera.shake(Speed, Distance, Duration);
                    break;
                case Action.DisableInput:
                    // Input stays off until an EnableInput action runs.
                    PlayerManager.getPlayer().AllowInput = false;
                    break;
                case Action.EnableInput:
                    PlayerManager.getPlayer().AllowInput = true;
                    break;
                case Action.Rumble:
                    // Registers requestRumble as a persistent event, with isDurationComplete as
                    // its end condition.
                    World.addPersistentGameEvent(new System.Action(this.requestRumble),
                        new Func<bool>(this.isDurationComplete));
                    break;
                case Action.PlayAnimation:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.SetIdleAnimation:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.PlayOverheadAnimation:
                    // With UI animations turned off in the config, the whole verb is skipped.
                    if (!ConfigOptions.ShowUIAnimations)
                    {
                        break;
                    }
                    // The first name is the animation name and is also used as a target name when
                    // looking up the things it attaches to.
                    string animName = TargetNames[0];
                    using (var targetThings = PooledSet<Thing>.create())
                    {
                        getTargetThings(targetThings);
                        foreach (Thing t in targetThings)
                        {
                            double angle = 0;
                            // Mirrored things get the animation rotated by pi and their X offset
                            // negated, so OffsetX 10 becomes -10 on a mirrored thing.
                            if (t.shouldMirror())
                            {
                                angle += Math.PI;
                            }
                            Animation anim = AnimationManager.create(animName, t,
                                                                     angle);
                            if (anim != null)
                            {
                                if (t.m_thingData != null &&
                                    t.m_thingData.OverheadOffset != 0)
                                {
                                    anim.setOffsetZ(t.m_thingData.OverheadOffset);
                                }
                                if (this.Duration > 0)
                                {
                                    anim.setDuration(this.Duration);
                                }
                                float xOffset = OffsetX;
                                if (t.shouldMirror())
                                {
                                    xOffset *= -1;
                                }
                                // The attach offset is applied only when at least one of the
                                // offsets is non-zero.
                                if (OffsetX != 0 || OffsetY != 0)
                                {
                                    anim.setAttachOffset(xOffset, OffsetY);
                                }
                            }
                        }
                    }
                    break;
                case Action.StopAnimation:
                    // The first name is the animation to cancel on each target.
                    string stopName = TargetNames[0];
                    using (var targetThings = PooledSet<Thing>.create())
                    {
                        getTargetThings(targetThings);
                        foreach (Thing t in targetThings)
                        {
                            AnimationManager.cancel(stopName, t);
                        }
                    }
                    break;
                case Action.Teleport:
                    // Without "to", the destination is the first TARGETS obstacle whose map thing
                    // belongs to a listed group or has a listed ID, and every resolved target then
                    // jumps to it. If no obstacle matches, nothing moves.
                    if (PostToTargetSet == null)
                    {
                        LivingThing target = null;
                        foreach (Obstacle o in ObstacleManager.get(ObstacleManager.ObstacleSet.TARGETS))
                        {
                            MapThing mt = o.getMapThing();
                            if (mt != null)
                            {
                                if (mt.hasGroupName(TargetNames) || 
                                    TargetIDs.Contains(mt.getID()))
                                {
                                    target = o;
                                    break;
                                }
                            }
                        }
                        if (target == null)
                        {
                            // break here leaves the switch case; the using blocks around it still
                            // dispose their pooled sets.
                            break;
                        }
                        using (var targetThings = PooledSet<Thing>.create())
                        {
                            getTargetThings(targetThings);
                            foreach (Thing t in targetThings)
                            {
                                t.teleportTo(target.getLocation(), false);
                            }
                        }
                    }
                    else // posting to
                    {
                        // With "to", the things after "to" are averaged into one destination and
                        // the main targets jump there. For example, markers at (0,0) and (10,4)
                        // send every main target to (5,2).
                        using (var sourceThings = PooledSet<Thing>.create())
                        {
                            using (var destThings = PooledSet<Thing>.create())
                            {
                                getTargetThings(PostToTargetSet, sourceThings);
                                Vector2 averageLocation = Vector2.Zero;
                                foreach (Thing t in sourceThings)
                                {
                                    averageLocation += t.getLocation();
                                }
                                // The empty check comes before the division, so an empty post-"to"
                                // set never divides by zero.
                                if (sourceThings.Count == 0)
                                {
                                    break;
                                }
                                averageLocation /= sourceThings.Count;
                                getTargetThings(destThings);
                                foreach (Thing t in destThings)
                                {
                                    t.teleportTo(averageLocation, false);
                                }
                            }
                        }
                    }
                    break;
                case Action.IgnoreGravity:
                    using (var things = PooledSet<Thing>.create())
                    {
                        getTargetThings(things);
                        foreach (Thing t in things)
                        {
                            t.IgnoreGravity = true;
                        }
                    }
                    break;
                case Action.ObeyGravity:
                    using (var things = PooledSet<Thing>.create())
                    {
                        getTargetThings(things);
                        foreach (Thing t in things)
                        {
                            t.IgnoreGravity = false;
                        }
                    }
                    break;
                case Action.PutDownGently:
                    runActionOnTargets(this.m_action);
                    break;
                // Move needs a "to" clause. The main targets keep their layout: each one moves to
                // the centre of the post-"to" things plus its own offset from the centre of its
                // group. For example, targets at (0,0) and (2,0) with a destination centre of
                // (10,10) end at (9,10) and (11,10) after Duration.
                case Action.Move:
                    if (PostToTargetSet == null)
                    {
                        break;
                    }
                    using (var sourceThings = PooledSet<Thing>.create())
                    using (var destThings = PooledSet<Thing>.create())
                    {
                        getTargetThings(PostToTargetSet, sourceThings);
                        Vector2 sourceCentre = Vector2.Zero;
                        foreach (Thing t in sourceThings)
                        {
                            sourceCentre += t.getLocation();
                        }
                        if (sourceThings.Count == 0)
                        {
                            break;
                        }
                        sourceCentre /= (float)sourceThings.Count;

                        getTargetThings(destThings);
                        Vector2 destCentre = Vector2.Zero;
                        foreach (Thing t in destThings)
                        {
                            destCentre = Vector2.Add(destCentre, t.getLocation());
                        }
                        destCentre = Vector2.Divide(destCentre, destThings.Count);

                        foreach (Thing t in destThings)
                        {
                            Vector2 offset = Vector2.Subtract(t.getLocation(), 
                                destCentre);
                            Vector2 newLocation = Vector2.Add(sourceCentre, offset);
                            t.moveTo(newLocation, Duration);
                        }
                    }
                    break;
                case Action.MoveTo:
                    // The destination is chosen in priority order: the player, then the triggering
                    // thing, then the first TARGETS obstacle matching the target names or IDs.
                    int targetId = -1;
                    Vector2 location = Vector2.Zero;
                    if (UsePlayerUnit)
                    {
                        player = PlayerManager.getFirstPlayerUnit();
                        location = player.getLocation();
                        targetId = player.getID();
                        
                    }
                    else if (UseTriggeredBy && m_lastTriggeredBy != null)
                    {
                        location = m_lastTriggeredBy.getLocation();
                        targetId = m_lastTriggeredBy.getID();
                    }
                    else
                    {
                        Obstacle target = ObstacleManager.getFirst(
                            ObstacleManager.ObstacleSet.TARGETS, TargetNames, TargetIDs);
                        if (target != null)
                        {
                            location = target.getLocation();
                            targetId = target.getID();
                        }
                    }
                    // A location of exactly (0,0) is treated as "no destination found", so a
                    // destination at the origin is skipped.
                    if (location != Vector2.Zero)
                    {
                        // The same names and IDs pick both the terrain pieces and the units that
                        // move, and targetId tells the movers which thing they are heading for.
                        Terrain.moveTo(TargetNames, TargetIDs, location, Speed,
                            Duration, targetId);
                        UnitManager.moveTo(TargetNames, TargetIDs, location, targetId);
                    }
                    break;
                case Action.Stop:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.RepulseFx:
                    // The effect is centred on the player or on the first matching TARGETS
                    // obstacle. The names are also passed to the background, and nothing happens
                    // when no centre is found.
                    Thing targetThing = null;
                    if (UsePlayerUnit)
                    {
                        targetThing = PlayerManager.getFirstPlayerUnit();
                    }
                    else
                    {
                        targetThing = ObstacleManager.getFirst(
                            ObstacleManager.ObstacleSet.TARGETS, TargetNames, TargetIDs);
                    }
                    if (targetThing != null)
                    {
                        World.getMap().Background.repulseFx(TargetNames,
                            targetThing.getLocation(), Speed, Distance);
                    }
                    break;
                case Action.AdjustZLocation:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.SetInvulnerable:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.SetVulnerable:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.SetGoalAngle:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.AngleTowardTarget:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.SetScale:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.SetRed:
                    runActionOnTargets(m_action);
                    break;
                case Action.SetGreen:
                    runActionOnTargets(m_action);
                    break;
                case Action.SetBlue:
                    runActionOnTargets(m_action);
                    break;
                case Action.SetOpacity:
                    runActionOnTargets(m_action);
                    break;
                case Action.SetTargetable:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.SetUntargetable:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.Flash:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.StopFlashing:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.Shake:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.ShowHealthCircle:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.HideHealthCircle:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.DisplayInfoPanelText:
                    // The first name is a key that is turned into display text before it is shown.
                    InGameUI.displayMessage(GameDataManager.getDisplayName(TargetNames[0]));
                    break;
                case Action.DisplayObjectivePanelText:
                    InGameUI.displayPositiveMessage(GameDataManager.getDisplayName(TargetNames[0]));
                    break;
                case Action.DoPresetMove:
                    ObstacleManager.doPresetMove(TargetNames, TargetIDs, false);
                    break;
                case Action.DoPresetMoveReverse:
                    ObstacleManager.doPresetMove(TargetNames, TargetIDs, true);
                    break;
                case Action.KnockDown:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.ForceKnockDown:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.KnockDownOrdered:
                    {
                        // A non-positive interval falls back to 0.03 seconds between knock-downs.
                        // Angle is in radians by this point.
                        float interval = getInterval();
                        if (interval <= 0)
                        {
                            interval = 0.03f;
                        }
                        Terrain.knockDownOrdered(TargetNames, TargetIDs, Angle, interval);
                    }
                    break;
                case Action.AdjustRed:
                    // Terrain colour changes apply only to terrain found by name; numeric IDs are
                    // not used.
                    Terrain.adjustRed(TargetNames, Fraction, Duration);
                    break;
                case Action.AdjustGreen:
                    Terrain.adjustGreen(TargetNames, Fraction, Duration);
                    break;
                case Action.AdjustBlue:
                    Terrain.adjustBlue(TargetNames, Fraction, Duration);
                    break;
                case Action.AdjustOpacity:
                    Terrain.adjustOpacity(TargetNames, Fraction, Duration);
                    break;
                case Action.AdjustContrast:
                    Terrain.adjustContrast(TargetNames, Fraction, Duration);
                    break;
                case Action.AdjustSaturation:
                    Terrain.adjustSaturation(TargetNames, Fraction, Duration);
                    break;
                case Action.AdjustBackgroundRed:
                    World.getMap().Background.adjustRed(Fraction, Duration);
                    break;
                case Action.AdjustBackgroundGreen:
                    World.getMap().Background.adjustGreen(Fraction, Duration);
                    break;
                case Action.AdjustBackgroundBlue:
                    World.getMap().Background.adjustBlue(Fraction, Duration);
                    break;
                case Action.AdjustBackgroundSaturation:
                    World.getMap().Background.adjustSaturation(Fraction, Duration);
                    break;
                case Action.FireWeapon:
                    {
                        // Creates a weapon by name, held by the script manager's shared weapon
                        // holder, and reloads it instantly so it can fire at once.
                        Weapon weapon = Weapon.createWeapon(TargetNames[0],
                            ScriptManager.WeaponHolder, World.getMap());
                        if (weapon == null)
                        {
                            break;
                        }
                        weapon.reloadInstantly();
                        LivingThing target = null;
                        // Picks a target in order: the player, then a living triggering thing,
                        // then one random position in the target set, then the active unit with
                        // the first listed ID. If the randomly chosen entry is not a LivingThing,
                        // the set yields no target.
                        if (UsePlayerUnit)
                        {
                            target = PlayerManager.getFirstPlayerUnit();
                        }
                        if (target == null && UseTriggeredBy &&
                            m_lastTriggeredBy != null && m_lastTriggeredBy.isLivingThing())
                        {
                            target = (LivingThing)m_lastTriggeredBy;
                        }
                        if (target == null)
                        {
                            using (var targetThings = PooledSet<Thing>.create())
                            {
                                getTargetThings(targetThings);
                                int targetIndex = RandomMath.RandomInt(targetThings.Count);
                                int index = 0;
                                foreach (Thing t in targetThings)
                                {
                                    LivingThing lt = t as LivingThing;
                                    if (index == targetIndex && lt != null)
                                    {
                                        target = lt;
                                        break;
                                    }
                                    index++;
                                }
                            }
                        }
                        if (target == null && TargetIDs.Count > 0)
                        {
                            target = UnitManager.getActive(TargetIDs[0]);
                        }
                        if (target != null)
                        {
                            // The holder aims at the target. The persistent event keeps pulling
                            // the trigger while isReloading returns false, and the triggered event
                            // disposes of the weapon once isReloading returns true.
                            ScriptManager.WeaponHolder.AI.getTargetAI().setTarget(target);
                            World.addPersistentGameEvent(weapon.pullTrigger, 
                                weapon.isReloading);
                            World.addTriggeredGameEvent(weapon.isReloading, 
                                weapon.Dispose);
                        }
                        else
                        {
                            // A weapon that finds no target is disposed of right away.
                            weapon.Dispose();
                        }
                    }
                    break;
                case Action.FireWeaponFromUnit:
                    {
                        // Needs a numeric ID for the firing unit and a name for the weapon. An
                        // unknown unit or weapon makes the action do nothing.
                        Unit unit = TargetIDs.Count > 0 ? UnitManager.getActive(TargetIDs[0]) : null;
                        if (unit == null)
                        {
                            break;
                        }
                        string weaponName = TargetNames[0];
                        Weapon unitWeapon = unit.getWeapon(weaponName);
                        if (unitWeapon != null)
                        {
                            unitWeapon.pullTrigger();
                        }
                    }
                    break;
                case Action.AllowWeapon:
                    // Applies the listed weapon names to the first player unit.
                    PlayerManager.getFirstPlayerUnit().allowWeapons(TargetNames);
                    break;
                case Action.DisallowWeapon:
                    PlayerManager.getFirstPlayerUnit().disallowWeapons(TargetNames);
                    break;
                case Action.ReloadWeapon:
                    player = PlayerManager.getFirstPlayerUnit();
                    // A weapon the player does not have makes the action do nothing.
                    Weapon weapon2 = player.getWeapon(TargetNames[0]);
                    if (weapon2 == null)
                    {
                        break;
                    }
                    weapon2.reload();
                    break;
                case Action.LoadMap:
                    // The screen fades for 0.5 seconds, or 0.1 seconds when reloading the current
                    // map. loadMap is scheduled for the same wait so that it runs after the fade.
                    float waitTime = 0.5f;
                    if (TargetNames[0] == World.getMap().getName())
                    {
                        waitTime = 0.1f;
                    }
                    Camera.fadeOut(waitTime);
                    World.addDelayedGameEvent(waitTime, new DelayedGameEvent.Callback(loadMap));
                    break;
                case Action.RemoveDeathMenu:
                    PlayerManager.getPlayer().UseDeathMenu = false;
                    break;
                case Action.PlayVictorySequence:
                    App.getScreenManager().AddScreen(new FENRELIX.Code.GUI.VictoryScreen(App.getScreenManager()));
                    break;
                case Action.PlayEndCredits:
                    App.getScreenManager().AddScreen(new FENRELIX.Code.GUI.EndCreditsScreen(App.getScreenManager()));
                    break;
                case Action.ToggleRain:
                    // "Rain" verbs drive the foreground flyer system; the background verbs below
                    // work the same way on the background flyers.
                    App.getForegroundFlyers().Active = !App.getForegroundFlyers().Active;
                    break;
                case Action.StartRain:
                    // The first name picks a flyer settings entry, which is loaded before the
                    // flyers are switched on.
                    App.getForegroundFlyers().LoadSettings(TargetNames[0]);
                    App.getForegroundFlyers().Active = true;
                    break;
                case Action.SimulateRain:
                    App.getForegroundFlyers().simulate(Duration);
                    break;
                case Action.ClearRain:
                    App.getForegroundFlyers().fadeOut(Duration);
                    break;
                case Action.ToggleBackgroundFlyers:
                    App.getBackgroundFlyers().Active = !App.getBackgroundFlyers().Active;
                    break;
                case Action.StartBackgroundFlyers:
                    App.getBackgroundFlyers().LoadSettings(TargetNames[0]);
                    App.getBackgroundFlyers().Active = true;
                    break;
                case Action.SimulateBackgroundFlyers:
                    App.getBackgroundFlyers().simulate(Duration);
                    break;
                case Action.ClearBackgroundFlyers:
                    App.getBackgroundFlyers().fadeOut(Duration);
                    break;
                case Action.ToggleTerrainExploreStatus:
                    // Flips a global terrain display flag each time the action runs.
                    Terrain.ShowExploreStatus = !Terrain.ShowExploreStatus;
                    break;
                case Action.HideInGameUI:
                    GameplayScreen.hideInGameUI();
                    break;
                case Action.ShowInGameUI:
                    GameplayScreen.showInGameUI();
                    break;
                case Action.ShowCurrentEnemyUpgrades:
                    GameplayScreen.getInGameUI().showCurrentEnemyUpgrades();
                    break;
                case Action.PlantSeed:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.TriggerBuildTick:
                    // Runs one build step through GeneratorManager.
                    GeneratorManager.buildTick();
                    break;
                case Action.UseableOn:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.UseableOff:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.ToggleUseable:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.ToggleFlying:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.ApplyForce:
                    // Angle is already in radians, and Speed is the strength of the force.
                    using (var targets = PooledSet<Thing>.create())
                    {
                        getTargetThings(targets);
                        foreach (Thing thing in targets)
                        {
                            thing.applyForce(Angle, Speed, 0);
                        }
                    }
                    break;
                case Action.ApplyUpwardForce:
                    using (var targets = PooledSet<Thing>.create())
                    {
                        getTargetThings(targets);
                        foreach (Thing thing in targets)
                        {
                            thing.applyUpwardForce(Speed);
                        }
                    }
                    break;
                case Action.AddToGroup:
                    // Numeric targets are added to the group named by the first name without a
                    // thing reference. The triggering thing is passed along with its own ID.
                    foreach (int id in TargetIDs)
                    {
                        World.addToGroup(id, TargetNames[0], null);
                    }
                    if (UseTriggeredBy && m_lastTriggeredBy != null)
                    {
                        World.addToGroup(m_lastTriggeredBy.getID(), TargetNames[0], m_lastTriggeredBy);
                    }
                    break;
                case Action.RemoveFromGroup:
                    foreach (int id in TargetIDs)
                    {
                        World.removeFromGroup(id, TargetNames[0]);
                    }
                    if (UseTriggeredBy && m_lastTriggeredBy != null)
                    {
                        World.removeFromGroup(m_lastTriggeredBy.getID(), TargetNames[0]);
                    }
                    break;
                case Action.StartTimer:
                    foreach (string name in TargetNames)
                    {
                        ScriptManager.startTimer(name);
                    }
                    break;
                case Action.StartTimerReverse:
                    foreach (string name in TargetNames)
                    {
                        ScriptManager.startTimerReverse(name);
                    }
                    break;
                case Action.StopTimer:
                    foreach (string name in TargetNames)
                    {
                        ScriptManager.stopTimer(name);
                    }
                    break;
                case Action.SetTimer:
                    foreach (string name in TargetNames)
                    {
                        // Every listed timer is set to the first number.
                        ScriptManager.setTimer(name, TargetIDs[0]);
                    }
                    break;
                case Action.DisplayTimer:
                    InGameUI.displayTimer(TargetNames[0]);
                    break;
                case Action.DisplayCounter:
                    {
                        // Uses the same set-switching rule as SetFlagTrue: a CounterSet name
                        // selects the set for every counter shown after it.
                        ProgressManager.CounterSet counterSet = ProgressManager.CounterSet.LOCAL_SCRIPTS;
                        foreach (string name in TargetNames)
                        {
                            if (Enum.IsDefined(typeof(ProgressManager.CounterSet), name))
                            {
                                counterSet = (ProgressManager.CounterSet)Enum.Parse(
                                    typeof(ProgressManager.CounterSet), name, true);
                            }
                            else
                            {
                                InGameUI.displayCounter(counterSet, name);
                            }
                        }
                    }
                    break;
                case Action.HideTimer:
                    InGameUI.hideTimer();
                    break;
                case Action.HideCounter:
                    InGameUI.hideCounter();
                    break;
                case Action.HideTimerOrCounter:
                    InGameUI.hideTimer();
                    InGameUI.hideCounter();
                    break;
                case Action.StartNextWave:
                    World.getMap().beginNextWave();
                    break;
                case Action.SetHelpTextId:
                    runActionOnTargets(this.m_action);
                    break;
                case Action.AdjustFrame:
                    // A of 0.5 gives an alpha byte of 127, because 127.5 is truncated by the cast;
                    // values outside 0..1 are clamped first.
                    Color color = new Color(R, G, B, 
                        (byte)(255 * MathHelper.Clamp(A, 0, 1)) );
                    Camera.showVignetteFrame(Fraction, Duration, color);
                    break;
                case Action.SetPlayerProperty:
                    player = PlayerManager.getFirstPlayerUnit();
                    // The first name is the property and the second is its value, with the word
                    // "null" turned into a real null. A value word that parseTarget classed as a
                    // number lands in TargetIDs, not here.
                    string value = TargetNames[1];
                    if (value == "null") 
                    { 
                        value = null;
                    }
                    player.setProperty(TargetNames[0], value);
                    break;
                case Action.SetWeaponProperty:
                    player = PlayerManager.getFirstPlayerUnit();
                    // Names are read by position: the weapon is [0], the property is [1] and the
                    // value is [2]. An unknown weapon makes the action do nothing.
                    Weapon weapon3 = player.getWeapon(TargetNames[0]);
                    value = TargetNames[2];
                    if (value == "null") 
                    { 
                        value = null;
                    }
                    if (weapon3 == null)
                    {
                        break;
                    }
                    weapon3.setProperty(TargetNames[1], value);
                    break;
                case Action.DisableSave:
                    // Saving stays off until EnableSave runs.
                    ProgressManager.AllowSave = false;
                    break;
                case Action.EnableSave:
                    ProgressManager.AllowSave = true;
                    break;
                case Action.EnableBreath:
                    World.getMap().UseBreath = true;
                    break;
                case Action.DisableBreath:
                    World.getMap().UseBreath = false;
                    break;
                case Action.OpenOvermap:
                    // The first name is passed to the overmap screen along with the current map.
                    App.getScreenManager().AddScreen(new FENRELIX.Code.GUI.MapLayoutScreen(
                        App.getScreenManager(), null, this.TargetNames[0], World.getMap()));
                    break;
            }
        }

        /// <summary>
        /// Runs after the LoadMap fade. It ends the world, erases the progress of maps other than
        /// hubs, and asks for the map named first. When that name matches the current map, the
        /// request is NOLOAD.
        /// </summary>
        private void loadMap()
        {
            World.end();
            ProgressHelper.eraseNonHubMapProgress();
            World.BeginRequest request = World.BeginRequest.NORMAL;
            if (World.getMap().getName() == TargetNames[0])
            {
                request = World.BeginRequest.NOLOAD;
            }
            World.requestBegin(Map.getFullName(TargetNames[0]), request);
        }

        private void requestRumble()
        {
            // Fraction is the rumble strength, asked for again on every tick while the persistent
            // event lasts.
            PlayerManager.getPlayer().requestRumble(Fraction);
        }

        /// <summary>
        /// End condition for Rumble. A Duration of 0 never completes; otherwise it completes once
        /// the world time passes the fire time plus Duration.
        /// </summary>
        private bool isDurationComplete()
        {
            if (Duration == 0)
            {
                return false;
            }
            return World.isTimePast(m_fireTime + Duration);
        }

        #endregion
        /// <summary>
        /// For example, MinInterval 0.2 with MaxInterval 0.5 gives a random value between them on
        /// each call. With MaxInterval 0, the fixed Interval is returned.
        /// </summary>
        public float getInterval()
        {
            if (MaxInterval > 0)
            {
                return RandomMath.RandomBetween(MinInterval, MaxInterval);
            }
            else
            {
                return Interval;
            }
        }

        public bool isValid()
        {
            return m_valid;
        }

        public string getLine()
        {
            return m_line;
        }

        /// <summary>
        /// Adds the textures needed by verbs that load assets by name. The visited set stops this
        /// action from being processed twice when asset references loop back to it.
        /// </summary>
        public void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            if (visited.Contains(this))
            {
                return;
            }
            visited.Add(this);

            switch (m_action)
            {
                case Action.PlayAnimation:
                    GameDataManager.getTextureNames(TargetNames[0], textures, visited);
                    break;
                case Action.PlayOverheadAnimation:
                    GameDataManager.getTextureNames(TargetNames[0], textures, visited);
                    break;
                case Action.FireWeapon:
                    GameDataManager.getTextureNames(GameData.Type.WEAPON, TargetNames[0],
                        textures, visited);
                    break;
                case Action.StartRain:
                    GameDataManager.getFlyerData(TargetNames[0]).getTextureNames(textures, visited);
                    break;
                case Action.StartBackgroundFlyers:
                    GameDataManager.getFlyerData(TargetNames[0]).getTextureNames(textures, visited);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the counter name and its set. A first name that is a CounterSet value sets the
        /// set and makes the next name the counter. "GLOBAL_SCRIPTS score" gives score in
        /// GLOBAL_SCRIPTS, while "score" alone gives score in LOCAL_SCRIPTS. With no usable name
        /// the result is null.
        /// </summary>
        private string getTargetCounter(out ProgressManager.CounterSet set)
        {
            set = ProgressManager.CounterSet.LOCAL_SCRIPTS;
            bool onlyName = false;
            foreach (string name in TargetNames)
            {
                if (onlyName)
                {
                    return name;
                }
                else if (Enum.IsDefined(typeof(ProgressManager.CounterSet), name))
                {
                    set = (ProgressManager.CounterSet)Enum.Parse(typeof(ProgressManager.CounterSet),
                        name, true);
                    onlyName = true;
                }
                else 
                {
                    return name;
                }
            }
            return null;
        }

        /// <summary>
        /// Same rule as getTargetCounter, but for flag names and FlagSet values.
        /// </summary>
        private string getTargetFlags(out ProgressManager.FlagSet set)
        {
            set = ProgressManager.FlagSet.LOCAL_SCRIPTS;
            bool onlyName = false;
            foreach (string name in TargetNames)
            {
                if (onlyName)
                {
                    return name;
                }
                else if (Enum.IsDefined(typeof(ProgressManager.FlagSet), name))
                {
                    set = (ProgressManager.FlagSet)Enum.Parse(typeof(ProgressManager.FlagSet),
                        name, true);
                    onlyName = true;
                }
                else
                {
                    return name;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the main target list: names, IDs, "player" and "this".
        /// </summary>
        private void getTargetThings(PooledSet<Thing> targetThings)
        {
            getTargetThings(TargetNames, TargetIDs, 
                UsePlayerUnit, UseTriggeredBy, targetThings);
        }

        /// <summary>
        /// Resolves the target list written after "to".
        /// </summary>
        private void getTargetThings(TargetSet set, PooledSet<Thing> targetThings)
        {
            getTargetThings(set.Names, set.IDs,
                set.PlayerUnit, set.TriggeredBy, targetThings);
        }

        /// <summary>
        /// Fills the caller's pooled set with the active map things that match the names or IDs,
        /// then adds the triggering thing and the first player unit when those flags are set.
        /// </summary>
        private void getTargetThings(List<string> targetNames, List<int> targetIDs,
            bool usePlayerUnit, bool useTriggeredBy, PooledSet<Thing> targetThings)
        {
            World.getActiveMapThings(targetNames, targetIDs, targetThings);
            if (useTriggeredBy && m_lastTriggeredBy != null)
            {
                targetThings.Add(m_lastTriggeredBy);
            }
            if (usePlayerUnit)
            {
                targetThings.Add(PlayerManager.getFirstPlayerUnit());
            }
        }

        /// <summary>
        /// Builds a new list, so callers cannot change TargetIDs. The order is the listed IDs, then
        /// the triggering thing, then the player.
        /// </summary>
        private List<int> getTargetIDs()
        {
            List<int> ids = new List<int>();
            ids.AddList(TargetIDs);
            if (UseTriggeredBy && m_lastTriggeredBy != null)
            {
                ids.Add(m_lastTriggeredBy.getID());
            }
            if (UsePlayerUnit)
            {
                ids.Add(PlayerManager.getFirstPlayerUnit().getID());
            }
            return ids;
        }

        /// <summary>
        /// Returns the first target id, or -1 if there is none.
        /// </summary>
        public int getFirstTargetId()
        {
            // Because the listed IDs come first, an explicit ID wins over "this" and "player".
            List<int> ids = getTargetIDs();
            if (ids.Count > 0)
            {
                return ids[0];
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// When getInterval is positive, each target is given its own fire time instead of being
        /// run at once. For example, with Interval 0.5 and no min or max, targets fire at now+0.5,
        /// now+1.0 and so on; with MinInterval 0.2 and MaxInterval 0.4 each gap is a new random
        /// value in that range.
        /// </summary>
        private void runActionOnTargets(Action action)
        {
            if (getInterval() > 0)
            {
                // Taking the larger of Interval and each bound means a fixed Interval also acts as
                // the lowest allowed gap.
                float minInterval = Math.Max(Interval, MinInterval);
                float maxInterval = Math.Max(Interval, MaxInterval);
                float triggerTime = (float)RandomMath.RandomDouble(
                    minInterval, maxInterval);
                using (var targetThings = PooledSet<Thing>.create())
                {
                    getTargetThings(targetThings);
                    foreach (Thing t in targetThings)
                    {
                        m_intervalThings.Add(t);
                        m_triggerTimes.Add(World.getElapsedTime() + triggerTime);
                        triggerTime += (float)RandomMath.RandomDouble(
                                minInterval, maxInterval);
                    }
                }
                // This event drains the scheduled entries each tick and stops once none are left.
                World.addPersistentGameEvent(new System.Action(this.runActionsAtInterval),
                    new Func<bool>(this.intervalActionsComplete));
            }
            else
            {
                // With no interval, every target runs the action in the same call.
                using (var targetThings = PooledSet<Thing>.create())
                {
                    getTargetThings(targetThings);
                    foreach (Thing t in targetThings)
                    {
                        t.runScriptAction(this);
                    }
                }
            }
        }

        /// <summary>
        /// Fires every entry whose time has passed. Fired entries are removed by value only after
        /// the scan, so the two parallel lists stay aligned while indices are being read.
        /// </summary>
        private void runActionsAtInterval()
        {
            for (int i = 0; i < m_intervalThings.Count; i++)
            {
                if (World.isTimePast(m_triggerTimes[i]))
                {
                    Thing thing = m_intervalThings[i];
                    thing.runScriptAction(this);
                    m_thingsToDelete.Add(thing);
                    m_timesToDelete.Add(m_triggerTimes[i]);
                }
            }
            foreach (Thing t in m_thingsToDelete)
            {
                m_intervalThings.Remove(t);
            }
            m_thingsToDelete.Clear();
            foreach (float f in m_timesToDelete)
            {
                m_triggerTimes.Remove(f);
            }
            m_timesToDelete.Clear();
        }

        /// <summary>
        /// End condition for the persistent event registered in runActionOnTargets.
        /// </summary>
        private bool intervalActionsComplete()
        {
            return m_intervalThings.Count == 0;
        }
    }
}
