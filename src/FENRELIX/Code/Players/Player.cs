/*
 * Holds one local player's session state and turns input, kills, damage and level-ups into effects
 * on the controlled unit, the score and the controller. The constructor calls init, which attaches
 * a unit from UnitManager, and onWorldStart re-attaches that unit, snapshots its default weapons
 * and resets the score streak. Each update runs rumble, the use-target search and the streak
 * countdown, while handleInput deals with pause and revive before passing input on to the unit.
 * Kills go through scoreKill into grantExperience and grantScore. Rumble requests build up as
 * highest-wins fractions that updateRumble sends to the gamepad and then zeroes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.Combat;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Players
{
    public class Player
    {
        // Represents a rumble request, which expires at a certain point in the future
        private struct RumbleRequest
        {
            public float Intensity { get; set; }
            /// <summary>
            /// World elapsed time at which the request lapses; requestPersistentRumble sets it to
            /// the current elapsed time plus the duration, and updateRumble drops the request once
            /// World reports that time as past.
            /// </summary>
            public float EndTime { get; set; }
        }

        private string              m_name;
        private PlayerUnit          m_unit;
        /// <summary>
        /// Nearest usable thing picked by updateUse on the latest update, or null; useThing acts on
        /// it.
        /// </summary>
        private Thing               m_useTarget;
        private InputHandler        m_inputHandler;
        private bool                m_allowInput;
        private Map                 m_map;
        private float               m_lastXpChangeTime;
        /// <summary>
        /// Set false in onWorldStart and set true by the triggered game event once the unit's
        /// previous speed fraction rises above zero.
        /// </summary>
        private bool                m_hasMoved;
        /// <summary>
        /// Pause screen opened by this player, kept so that a second Pause press resumes and clears
        /// it instead of opening another.
        /// </summary>
        private PauseMenuScreen     m_pauseMenu;
        private int                 m_previousXpTotal;
        /// <summary>
        /// Per-update rumble levels, raised with max by requestRumble, sent to the gamepad in
        /// updateRumble and then reset to zero, so a single request lasts only until the next
        /// rumble update.
        /// </summary>
        private float               m_leftRumbleFraction;
        private float               m_rightRumbleFraction;

        // The time of the last kill we scored toward a multiplier
        public float m_lastScoredKillTime = -1;

        // The location of the last kill that this player scored
        private Vector2 m_lastKillLocation = Vector2.Zero;
    
        // Various intensities of streak count sounds
        private static List<string> MULTIPLIER_SOUNDS = new List<string>() { 
            "StreakTickUp1", "StreakTickUp2", "StreakTickUp3", "StreakTickUp4", 
            "StreakTickUp5", "StreakTickUp6", "StreakTickUp7", "StreakTickUp8", 
            "StreakTickUp9", "StreakTickUp10", "StreakTickUp11", "StreakTickUp12" };

        public PlayerData           Data                            { get; private set; }                   // The data object.

        public PlayerIndex          Index                           { get; private set; }                   // This player's input index.

        public int                  Lives                           { get; private set; }                   // The number of lives this player has.

        public int                  Score                           { get; private set; }                   // The current score.

        public int                  ActiveScore                     { get; private set; }                   // The number of points in the active score pile.

        public int                  ScoreMultiplier                 { get; private set; }                   // The multiplier to the active score.

        /// <summary>
        /// Holds -1 when no streak is running; update counts it down only while it is zero or more.
        /// </summary>
        public float                ScoreTimeRemaining              { get; private set; }                   // The total amount of time left to get a point to the current multiplier.

        /// <summary>
        /// Copied from the map data in onWorldStart; grantScore uses it as the full window when a
        /// streak starts and as the cap on later extensions.
        /// </summary>
        public float                ScoreMultiplierTick             { get; private set; }                   // The total amount of time to add to the time remaining on a successive kill

        // Keep track of the total xp that was granted to the highest source, we use this during UI effects to scale things
        private int m_highestXpGranted = 80;

        /// <summary>
        /// Timed rumble requests; updateRumble re-applies each live one on every update and moves
        /// expired ones to the delete list, because removing inside the foreach would invalidate
        /// the enumerator.
        /// </summary>
        private List<RumbleRequest> m_rumbleRequests = new List<RumbleRequest>();

        // Objects to delete the next time we try to remove any requests
        private List<RumbleRequest> m_rumbleRequestsToDelete = new List<RumbleRequest>();

        /// <summary>
        /// When false and no lives remain, reviveMessage opens no death menu and also does not
        /// restore input or pause the world.
        /// </summary>
        public bool                 UseDeathMenu                    { get; set; }
        
        /// <summary>
        /// The setter also scales the unit's decal in or out over 0.2 and stops the unit when input
        /// is disabled; with no unit it only stores the flag.
        /// </summary>
        public bool                 AllowInput
        {
            get { return m_allowInput; }
            set 
            { 
                m_allowInput = value;
                if (m_unit != null)
                {
                    if (m_allowInput)
                    {
                        m_unit.scaleInDecal(0.2f);
                    }
                    else
                    {
                        m_unit.scaleOutDecal(0.2f);
                        m_unit.stop();
                    }
                }
            }
        }

        public bool                 IsConnected                     { get { return m_inputHandler.isConnected(); } }

        public Player(PlayerData data, PlayerIndex index)
        {
            Data                            = data;
            Index                           = index;

            // init runs before m_inputHandler is created, so nothing reached from init can use the
            // input handler yet.
            init();

            m_inputHandler                  = new InputHandler(Index);

            // Ctrl+End is unregistered and then registered again so that the binding runs this
            // player's closure, which disposes this player's unit, reinitialises PlayerTechManager
            // and resets the map without loading.
            Debug.unregisterDebugKey(Debug.KeyModifier.Control, Keys.End);

            Debug.registerDebugKey(Debug.KeyModifier.Control, Keys.End, () =>
            {
                if (m_unit != null)
                {
                    m_unit.Dispose();
                    // Nulling the field after disposal makes the next pickUnit fetch a fresh unit
                    // instead of reviving the disposed one.
                    m_unit = null;
                }

                PlayerTechManager.init();
                Debug.resetMap(World.BeginRequest.NOLOAD);
            });
        }

        /// <summary>
        /// The map set here is read by onWorldStart, getWarpTime, grantScore and the xp text
        /// effect, so it has to be set before any of them run.
        /// </summary>
        public void setMap(Map map)
        {
            m_map = map;
        }

        public void init()
        {
            // The old unit is only dropped here, not disposed; reset disposes it before calling
            // init.
            m_unit                          = null;
            Lives                           = 1;
            Score                           = 0;
            ActiveScore                     = 0;
            
            ProgressManager.setCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.EXPERIENCE_LEVEL, 1);

            // m_unit was just nulled, so pickUnit always takes its branch that asks UnitManager
            // for an available unit.
            pickUnit();

            // Set after pickUnit so that the setter's decal scale-in reaches the new unit.
            AllowInput                      = true;
            UseDeathMenu                    = true;
        }

        // Wipes out everything this player has done in the current save.
        public void reset()
        {
            if (m_unit != null)
            {
                m_unit.Dispose();
            }

            init();
        }

        /// <summary>
        /// Clears kill tracking, re-enables input, silences the controller and zeroes the per-map
        /// experience counter before the unit resets itself; the score streak is left for
        /// onWorldStart.
        /// </summary>
        public void onWorldReset()
        {
            m_lastKillLocation              = Vector2.Zero;
            m_lastScoredKillTime            = -1;

            AllowInput                      = true;
            UseDeathMenu                    = true;

            stopRumble();

            ProgressManager.setCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.MAP_EXPERIENCE, 0);

            if (m_unit != null)
            {
                m_unit.onWorldReset();
            }
        }

        public void onWorldStart()
        {
            // When a unit is already attached, pickUnit revives it if it is dead and forwards
            // onWorldStart; otherwise it asks for a new unit.
            pickUnit();

            m_hasMoved                      = false;

            // Taken after pickUnit so that wipeMapProgress can restore the default weapons the
            // unit had when this map started.
            snapshotDefaultWeapons();

            // checkMovement is the trigger and registerMovement the action, so m_hasMoved turns
            // true the first time the unit moves.
            World.addTriggeredGameEvent(checkMovement, registerMovement);

            Score                           = 0;
            ActiveScore                     = 0;
            ScoreMultiplier                 = 1;
            // Reads m_map, so setMap must have been called before this.
            ScoreMultiplierTick             = m_map.Data.ScoreMultiplierTick;
            // -1 marks no active streak, so update does not count down until the first scored kill
            // starts one.
            ScoreTimeRemaining              = -1;
        }

        private bool checkMovement()
        {
            if (m_unit.PreviousSpeedFraction > 0)
            {
                return true;
            }

            return false;
        }

        private void registerMovement()
        {
            m_hasMoved                      = true;
        }

        public void resetUnit()
        {
            // Drops the reference without disposing the unit; the next pickUnit will request a new
            // one.
            m_unit                          = null;
        }

        public void pickUnit()
        {
            if (m_unit != null)
            {
                if (!(m_unit.isAlive()))
                {
                    m_unit.revive();
                }

                m_unit.onWorldStart();
                return;
            }

            // When UnitManager has no free unit, m_unit stays null and the player has no unit
            // until a later pickUnit finds one.
            PlayerUnit unit                 = UnitManager.getAvailablePlayerUnit();
            if (unit != null)
            {
                m_unit                      = unit;
                m_unit.setPlayer(this);
                // Saved weapons are handed over only to a newly attached unit, not to one that is
                // reused.
                PlayerTechManager.handOverSavedWeapons(m_unit);
            }
        }

        public void update(float elapsedSeconds)
        {
            if (World.isRunning())
            {
                updateRumble();
            }
            else
            {
                // With the world stopped, vibration is forced off; exceptions from SetVibration
                // are swallowed here and in the other vibration calls, so a controller error does
                // not interrupt the update.
                try
                {
                    GamePad.SetVibration(Index, 0, 0);
                }
                catch (Exception)
                {}
            }

            // A unit that now reports a different owner is released so that this player stops
            // driving it.
            if (m_unit != null && m_unit.getPlayer() != this)
            {
                m_unit                      = null;
            }
            updateUse();
            updateExperience();
            // The streak timer only runs while input is allowed, so it is held after the unit's
            // death; a value of -1 also keeps it idle.
            if (AllowInput && ScoreTimeRemaining >= 0)
            {
                ScoreTimeRemaining         -= elapsedSeconds;
                if (ScoreTimeRemaining <= 0)
                {
                    // Expiry banks the pile into Score and the timer is left at zero or below,
                    // which stops the countdown on following updates.
                    addActiveScore();
                    AudioManager.PlayCue("StreakEnd");
                }
            }
        }

        public void addActiveScore()
        {
            // The pile is multiplied only when it is banked; for example, ActiveScore 40 at
            // multiplier 3 adds 120 to Score.
            Score                           += ActiveScore * ScoreMultiplier;
           
            ActiveScore                     = 0;
            ScoreMultiplier                 = 1;
        }

        private void updateRumble()
        {
            foreach (RumbleRequest request in m_rumbleRequests)
            {
                if (World.isTimePast(request.EndTime))
                {
                    m_rumbleRequestsToDelete.Add(request);
                }
                else
                {
                    // Live persistent requests feed the same highest-wins accumulator as one-off
                    // requests, so they are sent again on every update until their EndTime passes.
                    requestRumble(request.Intensity);
                }
            }

            // Remove deleted items
            foreach (RumbleRequest request in m_rumbleRequestsToDelete)
            {
                // Remove matches by value because RumbleRequest is a struct; equal requests are
                // each listed for deletion, so all of them are removed.
                m_rumbleRequests.Remove(request);
            }
            m_rumbleRequestsToDelete.Clear();

            try
            {
                // Rumble the gamepad
                GamePad.SetVibration(Index, m_leftRumbleFraction, m_rightRumbleFraction);
            }
            catch (Exception)
            {}
            // Zeroing after sending means each requestRumble call affects only the next vibration
            // sent.
            m_leftRumbleFraction = 0;
            m_rightRumbleFraction = 0;
        }

        private void updateExperience()
        {
        }

        #region Movement

        public bool                 hasMoved()
        {
            return m_hasMoved;
        }

        #endregion

        #region Input
        
        /// <summary>
        /// Returns 0.5 under god mode, 1 on hub maps and 3 elsewhere; god mode is checked first, so
        /// it also applies on a hub.
        /// </summary>
        private float getWarpTime()
        {
            if (ConfigOptions.GodMode)
            {
                return 0.5f;
            }

            if (m_map.isHub())
            {
                return 1;
            }
            
            return 3;
        }

        // Reads the input for this player for all things.
        public void handleInput()
        {
            m_inputHandler.handleInput();

            if (m_inputHandler.wasKeyPressed(Keys.PrintScreen))
            {
                App.TakeScreenshot();
            }

            // While the unit is dead, Pause acts as the revive button; otherwise it toggles this
            // player's pause menu.
            if (m_inputHandler.wasPressed(Controls.Pause))
            {
                if (m_unit != null && !m_unit.isAlive())
                {
                    // AllowInput stays false until reviveMessage restores it, so pressing Pause
                    // right after a death does nothing until that delayed call has run.
                    if (AllowInput)
                    {
                        InGameUI.hideInfoPanel();

                        // With no lives left, pressing Pause on the dead unit only hides the info
                        // panel.
                        if (Lives > 0)
                        {
                            m_unit.revive();
                            World.unpause();
                            
                            // The lives bubble appears only when lives are counted, which is the
                            // same condition onUnitDeath uses before it decrements Lives.
                            if (ProgressHelper.isMapUnlocked("ProtoTown03") && !ProgressHelper.isCasualMode())
                            {
                                if (Lives == 1)
                                {
                                    UnitThoughtBubble.StatusFx fx = m_unit.ThoughtBubble.queueUnique(m_unit.getData().LivesIcon, Lives + " " + GameDataManager.getDisplayName("Chance Left"), 1);
                                    if (fx != null)
                                    {
                                        fx.TextColor = new Color(0, 122, 239);
                                        fx.TextOutlineColor = Color.White;
                                    }
                                }
                                else
                                {
                                    UnitThoughtBubble.StatusFx fx = m_unit.ThoughtBubble.queueUnique(m_unit.getData().LivesIcon, Lives + " " + GameDataManager.getDisplayName("Chances Left"), 1);
                                    if (fx != null)
                                    {
                                        fx.TextColor = new Color(0, 122, 239);
                                        fx.TextOutlineColor = Color.White;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A second Pause while this player's menu is active resumes the menu and
                    // forgets the reference.
                    if (m_pauseMenu != null && m_pauseMenu.IsActive)
                    {
                        m_pauseMenu.resume();
                        m_pauseMenu = null;
                    }
                    else
                    {
                        // A new pause menu opens only while the world is running.
                        if (World.isRunning())
                        {
                            ProgressManager.playCueOnce(null);
                            
                            m_pauseMenu = new PauseMenuScreen(App.getScreenManager(), null);
                            App.getScreenManager().AddScreen(m_pauseMenu);
                        }
                    }
                }
            }

            // Input stops here when disallowed, but god mode still lets the unit receive input;
            // the pause handling above runs in either case.
            if (!AllowInput
                && !ConfigOptions.GodMode)
            {
                return;
            }

            if (m_unit != null && World.isRunning())
            {
                m_unit.handleInput(m_inputHandler);
            }
        }

        #endregion

        #region Loadout

        /// <summary>
        /// Indexed by (int)Weapon.SlotType, which is how wipeMapProgress reads it; stays null until
        /// onWorldStart runs with a unit attached.
        /// </summary>
        Weapon[] m_snapshotDefaultWeapons;              // A copy of the default weapons captured between worlds

        // Takes a copy of the player's default weapons in case we need it.
        private void snapshotDefaultWeapons()
        {
            if (m_unit != null)
            {
                // Clone makes a shallow copy, so the array is separate from the unit's but the
                // Weapon objects are the same instances.
                m_snapshotDefaultWeapons    = (Weapon[])m_unit.getDefaultWeapons().Clone();
            }
        }

        // Wipes out everything equipped as a result of the current map, and pops back to the snapshot provided
        public void wipeMapProgress()
        {
            // Needs a unit and a snapshot from onWorldStart; each weapon picked up on this map is
            // removed from the unit and from the retrieval slots.
            List<string>    dirtyWeapons    = PlayerTechManager.getCurrentMapWeaponPickups();

            // Destroy anything in the current unit as well as in any retrieval slots.
            foreach (string weaponName in dirtyWeapons)
            { 
                // Check if the unit has the weapon first, and if so, destroy it
                Weapon weapon               = m_unit.getWeapon(weaponName);
                if (weapon != null)
                {
                    // The slot type is read before destroyWeapon so that the snapshot's default
                    // weapon for that slot can be equipped again.
                    Weapon.SlotType type    = m_unit.getWeapon(weaponName).getData().SlotType;
                    m_unit.destroyWeapon(weaponName);

                    Weapon defaultWeapon    = m_snapshotDefaultWeapons[(int)type];
                    if (defaultWeapon != null)
                    {
                        m_unit.swapWeapon(type, defaultWeapon.getName());
                    }

                    // The removed weapon is disposed only after the slot has been refilled.
                    weapon.Dispose();
                }

                // Then try its retrieval slots
                weapon                      = PlayerTechManager.retrieveWeapon(weaponName);
                if (weapon != null)
                {
                    weapon.Dispose();
                }
            }

            // Last, iterate through the snapshot and move anything into an empty slot
            foreach (Weapon defaultSnapshotWeapon in m_snapshotDefaultWeapons)
            {
                // Any slot left empty is filled with its snapshot weapon; slots that still hold a
                // weapon are left as they are.
                if (defaultSnapshotWeapon != null && m_unit.getEquippedWeapon(defaultSnapshotWeapon.getData().SlotType) == null)
                {
                    m_unit.swapWeapon(defaultSnapshotWeapon.getData().SlotType, defaultSnapshotWeapon.getName());
                }
            }
        }

        #endregion

        #region Getters/Setters

        public InputHandler         getInputHandler()
        {
            return m_inputHandler;
        }

        #endregion

        #region Use Handling

        public void updateUse()
        {
            if (m_unit == null)
            {
                m_useTarget                 = null;
                InGameUI.getPlayerUI(Index).hideUseIcon();
                return;
            }

            // The search runs before the input check so that each visible thing still gets its
            // onUseable or onUnuseable call even when the result is then thrown away.
            m_useTarget                     = findUseableThing();
            if (!AllowInput || !m_unit.canUse())
            {
                m_useTarget                 = null;
                InGameUI.getPlayerUI(Index).hideUseIcon();
                return;
            }

            if (m_useTarget == null)
            {
                InGameUI.getPlayerUI(Index).hideUseIcon();
                return;
            }

            // Auto-activating targets are used at once without an icon, and are used again on each
            // update while they remain the target.
            if (m_useTarget.Interaction.Data.AutoActivate)
            {
                useThing();
                return;
            }

            InGameUI.getPlayerUI(Index).showUseIcon(m_useTarget);
        }

        // Figures out which, if any, things the player can use.
        private Thing findUseableThing()
        {
            Thing   target              = null;
            // Squared distances are compared throughout, which avoids square roots and keeps the
            // same ordering.
            double  minSqrDistance      = Single.MaxValue;
            
            foreach (Thing thing in ThingManager.getUseable())
            {
                // Things outside the camera are skipped without an onUseable or onUnuseable call.
                if (!Camera.intersects(thing.getArea()))
                {
                    continue;
                }

                if (!thing.isUseableBy(m_unit))
                {
                    thing.onUnuseable();
                    continue;
                }
                thing.onUseable();

                float useDistance       = Functions.sqr(thing.getUseDistance());
                double distance         = Functions.distanceSqrd(m_unit.getLocation(),
                                                                  thing.getUseLocation());
                // A thing qualifies only inside its own use radius and only if it is nearer than
                // every earlier candidate; for example, a use distance of 50 gives a limit of
                // 2500, and a thing at squared distance 900 beats one at 1600.
                if (distance < useDistance
                    && distance < minSqrDistance)
                {
                    target              = thing;
                    minSqrDistance      = distance;
                }
            }
    
            return target;
        }

        public Thing            getUseTarget()
        {
            return m_useTarget;
        }
        
        // Uses whatever quest item the player is near, if any.
        public bool             useThing()
        {
            if (m_useTarget == null)
            {
                return false;
            }

            m_unit.use(m_useTarget);
            return true;
        }

        #endregion

        #region Experience
        
        // Handles everything that should occur when a player's unit scores a kill
        public void     scoreKill(LivingThing victim)
        {
            // Experience uses getScoreValue, while score uses getOriginalScoreValue with 2f.
            m_lastKillLocation                  = victim.getLocation();

            grantExperience(victim.getScoreValue(), victim.getLocation());
            grantScore(victim.getOriginalScoreValue(2f), victim);

            // If the player was the one who actually did the damage, run the kill
            Weapon lastDamageSource             = victim.LastDamageSource;
            // Kills from other sources still grant experience and score, but only a kill by this
            // unit's own weapon triggers onKill.
            if (lastDamageSource != null && lastDamageSource.getOwner() == m_unit)
            {
                m_unit.onKill(victim);
            }
        }
        
        public void     grantExperience(int amount)
        {
            // Uses the unit's location for the xp text, so a unit must be attached.
            grantExperience(amount, m_unit.getLocation());
        }

        // Gives the player experience.
        public void     grantExperience(int amount, Vector2 location)
        {
            if (amount <= 0)
            {
                return;
            }

            int newXp                           = amount;

            ProgressHelper.grantExpereience(newXp);
            onExperienceGranted(newXp, location);
            m_lastXpChangeTime                  = World.getElapsedTime();

            int level                           = ProgressHelper.getExperienceLevel();
            // Past the last configured level no level-up is checked; levels are 1-based, so level
            // L needs ExperienceLevels[L-1].Points.
            if (level > Data.ExperienceLevels.Count)
            {
                return;
            }

            int xpNeeded                        = Data.ExperienceLevels[level - 1].Points;
            // At most one level-up happens per call: at level 2 with ExperienceLevels[1].Points of
            // 300, reaching 300 as reported by getExperience calls levelUp once.
            if (ProgressHelper.getExperience() >= xpNeeded)
            {
                ProgressHelper.levelUp();
                // The level read before levelUp is passed on, so onLevelUp reads its upgrade from
                // the same entry whose threshold was just reached.
                onLevelUp(level);
            }
        }

        // Gives the player a score bonus. Can only be done in "Hardcore" mode.
        public void     grantScore(int amount)
        {
            // Without a victim the points bank straight into Score at the current multiplier
            // instead of going into the active pile.
            grantScore(amount, null);
        }

        public void     grantScore(int amount, LivingThing victimKilled)
        {
            if (amount <= 0)
            {
                return;
            }

            if (!ProgressHelper.isHardcoreMode())
            {
                return;
            }

            // Disable scoring on the challenge map always
            if (m_map.isChallenge())
            {
                return;
            }

            // Disable scoring on the final battle map while the in-game UI is hidden
            if ((m_map.getName() == "FinalZulf01"
                 && !GameplayScreen.getInGameUI().isVisible()))
            {
                return;
            }


            // A kill feeds the active pile and the streak; any other points bank at once.
            if (victimKilled != null)
            {
                ActiveScore                          += amount;

                // With no running streak (-1 or expired) a new one starts at the full map tick;
                // otherwise the kill adds 0.05 per point of the victim's health, capped at the
                // tick. For example, tick 5, 2 left and victim health 40 gives 2 + 2 = 4.
                if (ScoreTimeRemaining <= 0)
                {
                    ScoreTimeRemaining                = ScoreMultiplierTick;
                    AudioManager.PlayCue("StreakStart");
                }
                else
                {
                    ScoreTimeRemaining               += 0.05f * victimKilled.m_lifeData.Health;
                    ScoreTimeRemaining                = Math.Min(ScoreTimeRemaining, m_map.Data.ScoreMultiplierTick);
                }
                // The multiplier steps up when this kill lands within 0.05 times the victim's
                // health of the previous unpaired kill's time; health 40 gives a window of 2.
                float    increaseMultiplierTime       = 0.05f * victimKilled.m_lifeData.Health;
                if (!World.isTimePast(m_lastScoredKillTime + increaseMultiplierTime))
                {
                    // Resetting to -1 after a step means the next kill only records its time, so
                    // each step takes a pair of quick kills.
                    m_lastScoredKillTime = -1;
                    ScoreMultiplier++;
                    InGameUI.onScoreMultiplierIncreased();
                    // The sound index is the multiplier minus 2, clamped to the list: multiplier 2
                    // plays the first cue, and 13 or above all play the last.
                    int multiplierSoundIndex = MathHelper.Clamp(ScoreMultiplier - 2, 0, MULTIPLIER_SOUNDS.Count - 1);
                    AudioManager.PlayCue(MULTIPLIER_SOUNDS[multiplierSoundIndex]);
                }
                else
                {
                    m_lastScoredKillTime = World.getElapsedTime();
                }
            }
            else
            {
                Score                           += amount * ScoreMultiplier;
            }

            InGameUI.onPointsPickedUp();
        }

        // Called when a player's unit is damaged
        public void onUnitDamaged(int amount)
        {
            // Each point of damage takes 0.15 off the streak timer, floored at 0, so 10 damage
            // removes 1.5; an idle timer at -1 is left alone, and a timer pushed to 0 ends the
            // streak on the next update.
            float penaltyPerDamage          = 0.15f;
            float scorePenalty              = amount * penaltyPerDamage;
            if (ScoreTimeRemaining >= 0)
            {
                ScoreTimeRemaining          = Math.Max(0, ScoreTimeRemaining - scorePenalty);
            }
        }

        private void onExperienceGranted(int amount, Vector2 location)
        {
            if (amount > m_highestXpGranted)
            {
                m_highestXpGranted          = amount;
            }

            // The size follows the square root of this grant relative to the largest grant so far,
            // which starts at 80: 20 xp gives sqrt(20)/sqrt(80) = 0.5, so scale 1.5 and rise speed
            // 1.41, and the largest grant gives 2 for both.
            float fraction                  = (float)(Math.Sqrt((double)amount) / Math.Sqrt((double)m_highestXpGranted));
            float scale                     = MathHelper.Lerp(1, 2, fraction);
            float yVelocity                 = MathHelper.Lerp(0.82f, 2, fraction);
            
            Vector2 geOrigin                = location;

            // Show the GE on screen to demonstrate to the player what happened
            if (ConfigOptions.ShowUIAnimations)
            {
                float localScale            = scale * GUIConstants.getResolutionScale();

                TextVisualFx geFx           = TextVisualFx.create(geOrigin, m_map);
                // Reads the unit's overhead offset, so a unit must be attached.
                geFx.setZLocation(m_unit.getData().m_thingData.OverheadOffset / 2);
                geFx.Text.setNumber(amount);
                geFx.Text.addText("xp");
                geFx.Text.setFont(Fonts.DAMAGE_TEXT);
                geFx.Text.setTextColor(new Color(220, 171, 255));
                geFx.Text.setOutlineColor(new Color(49, 0, 131));
                geFx.Text.OutlineThickness = 2;
                geFx.Text.setJustification(Justification.CENTER);
                geFx.Text.centerVertically();
                geFx.Text.UseWorldLocation  = true;
                // Starts at scale 0 and grows over 0.2 while it drifts 30 upward; the scale-down
                // to 0 is chained after the translate.
                geFx.Scale                  = 0;
                geFx.DrawLayer              = DrawLayer.OVERLAY;
                ScaleTransform geScaleUp    = ScaleTransform.create(geFx, localScale, 0.2f);
                geFx.addTransform(geScaleUp);
                TranslateTransform geTranslate
                    = TranslateTransform.create(geFx,
                                                geOrigin
                                                    + new Vector2(0, -30),
                                                yVelocity);
                geFx.addTransform(geTranslate);
                ScaleTransform geScaleDown  = ScaleTransform.create(geFx, 0, 0.2f);
                geTranslate.chainTo(geScaleDown);
                
                m_map.addVisualFx(geFx);
            }

            m_previousXpTotal               = amount;
        }

        
        public int      getNextLevelExperience()
        {
            int level                       = ProgressHelper.getExperienceLevel();
            // Past the last level int.MaxValue is returned, so any xp total stays below it;
            // otherwise this is the threshold of the current 1-based level.
            if (level > Data.ExperienceLevels.Count)
            {
                return int.MaxValue;
            }
            
            return Data.ExperienceLevels[level - 1].Points;
        }

        // Perform any and all effects that occur when leveling up
        private void    onLevelUp(int level)
        {
            // Entries without an upgrade skip straight to the unit's onLevelUp.
            string upgradeName              = Data.ExperienceLevels[level - 1].Upgrade;
            if (upgradeName != null)
            {
                // Increment the rank on the new upgrade
                ProgressManager.changeCounter(ProgressManager.CounterSet.UPGRADE_RANKS, 
                    upgradeName, 1);
                // The rank counter is raised before the rebuild so that rebuildUpgrades sees the
                // new rank.
                rebuildUpgrades();

                foreach (UpgradeData upgrade in m_unit.getData().Upgrades)
                {
                    if (upgrade.m_name == upgradeName)
                    {
                        // Get the first rank
                        UpgradeData.Rank rank          = upgrade.m_ranks[0];
                        // The message text comes from the first change in the upgrade's first
                        // rank, labelled as Max Health.
                        InGameUI.displayPositiveMessage(
                            "+" + rank.m_changes[0].m_newValue + " " + GameDataManager.getDisplayName("Max Health"),
                            AssetManager.getTexture(m_unit.getData().LevelUpIcon), 1);
                        break;
                    }
                }
            }

            m_unit.onLevelUp(level);
        }

        #endregion

        #region Upgrading
        
        // Ensures this player is up to date on all of his upgrades.
        public void     rebuildUpgrades()
        {
            // Reset and reapply all upgrades this player has earned

            m_unit.clearUpgrades();
            // Upgrades are cleared and then reapplied from the saved rank counters, so the unit's
            // state follows the counters rather than earlier calls.
            foreach (UpgradeData upgrade in m_unit.getData().Upgrades)
            {
                if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS,
                        upgrade.m_name) > 0)
                {
                    m_unit.applyUpgrade(upgrade.m_name);
                }
            }

            if (m_unit.getData().PickupWeapon != null)
            {
                m_unit.pickupWeapon(m_unit.getData().PickupWeapon);
            }

            // The unit's own weapon upgrades are rebuilt first, then those held by
            // PlayerTechManager.
            m_unit.rebuildWeaponUpgrades();
            PlayerTechManager.rebuildWeaponUpgrades();
        }

        public Vector2  getLastKillLocation()
        {
            return m_lastKillLocation;
        }

        #endregion

        #region Script Events

        public void onMapLoad(string newMapName, string previousMapName)
        {

        }

        public void onWaveComplete()
        {
            
        }
        
        #endregion

        public string getName()
        {
            return m_name;
        }
        
        public void     onUnitDeath()
        {
            // Lives drop only once ProtoTown03 is unlocked outside casual mode; otherwise Lives
            // keeps its value of at least 1 from init, so each death counts as a lost life, not a
            // final death.
            if (ProgressHelper.isMapUnlocked("ProtoTown03") && !ProgressHelper.isCasualMode())
            {
                Lives--;
            }

            if (Lives > 0)
            {
                ScriptManager.onPlayerLifeLost(m_unit.LastDamageSource);
            }
            else
            {
                ScriptManager.onPlayerDeath(m_unit.LastDamageSource);
            }

            // Input is cut now and reviveMessage restores it after a delay of 1.5.
            World.addDelayedGameEvent(1.5f, reviveMessage);
            AllowInput                          = false;
        }

        private void    reviveMessage()
        {
            // Mirrors the condition in onUnitDeath: when lives are not counted, the
            // unlimited-lives message is shown.
            if (!ProgressHelper.isMapUnlocked("ProtoTown03") || ProgressHelper.isCasualMode())
            {
                InGameUI.displayMessage(GameDataManager.getDisplayName("ReviveUnlimitedLives"), 99999f);
            }
            else
            {
                if (Lives > 1)
                {
                    InGameUI.displayMessage(GameDataManager.getDisplayName("ReviveLimitedLives") + " (" + Lives + " " + GameDataManager.getDisplayName("Chances Left") + ")", 99999f);
                }

                else if (Lives == 1)
                {
                    InGameUI.displayMessage(GameDataManager.getDisplayName("ReviveLimitedLives") + " (" + Lives + " " + GameDataManager.getDisplayName("Chance Left") + ")", 99999f);
                }

                else if (UseDeathMenu)
                {
                    DeathMenuScreen deathMenu = new DeathMenuScreen(App.getScreenManager());
                    App.getScreenManager().AddScreen(deathMenu);
                }
            }

            // With no lives and UseDeathMenu false, input stays disabled and the world keeps
            // running; in every other case the world pauses until Pause revives the unit in
            // handleInput.
            if (UseDeathMenu || Lives >= 1)
            {
                m_unit.onReviveMessageDelivered();
                AudioHelper.QueueCue(null);
                AllowInput                      = true;
                GC.Collect();
                World.pause();
            }
        }

        public void     depositMinLives()
        {
            Lives                               = Math.Max(Lives, 1);
        }

        public void     depositMaxLives()
        {
            // Reads MaxLives from the attached unit, so one must exist.
            Lives                               = m_unit.m_lifeData.MaxLives;
        }

        public void     depositLife()
        {
            Lives++;
            // Capped at the unit's MaxLives: with a maximum of 3 and 3 lives, depositing a life
            // leaves 3.
            Lives                               = Math.Min(Lives, (int)m_unit.m_lifeData.MaxLives);
        }

        public PlayerUnit       getUnit()
        {
            return m_unit;
        }

        // Applies a rumble to the player's controller that lasts for at least a second
        public void     requestPersistentRumble(float fraction, float duration)
        {
            // No point requesting either an invalid duration or a zero intensity rumble request
            if (fraction <= 0 
                || duration <= 0)
            {
                // Zero or negative intensity or duration is ignored.
                return;
            }

            RumbleRequest request           = new RumbleRequest();
            request.Intensity               = fraction;
            // Stored as an end time rather than a countdown, so expiry is checked against World
            // time on each update.
            request.EndTime                 = World.getElapsedTime() + duration;
            m_rumbleRequests.Add(request);
        }
        
        // Applies a rumble to the player's controller.
        public void     requestRumble(float fraction)
        {
            requestRumble(fraction, fraction);
        }

        // Applies a rumble to the player's controller for a single frame, honored by highest wins.
        public void     requestRumble(float leftFraction, float rightFraction)
        {
            // Ignored when rumble is off or mouse control is in use; persistent requests pass
            // through here too, so they are silenced as well.
            if (!ConfigOptions.Rumble || ConfigOptions.UseMouse)
            {
                return;
            }

            // Several requests in one update keep the strongest per motor rather than adding up.
            m_leftRumbleFraction            = MathHelper.Max(m_leftRumbleFraction, leftFraction);
            m_rightRumbleFraction           = MathHelper.Max(m_rightRumbleFraction, rightFraction);
        }

        public void     stopRumble()
        {
            m_leftRumbleFraction            = 0;
            m_rightRumbleFraction           = 0;

            try
            {
                // Sends zero at once and clears the timed requests, so nothing resumes on the next
                // update.
                GamePad.SetVibration(Index, m_leftRumbleFraction, m_rightRumbleFraction);
            }
            catch (Exception)
            { }

            m_rumbleRequests.Clear();
        }

        public LivingThing getMouseoverTarget(Vector2 worldLocation)
        {
            // Integer point used for the area rectangle tests below.
            Point point                     = Functions.getPoint(worldLocation);

            // Only the grid square containing the location is searched; units are checked before
            // obstacles and the first match is returned. Units with a selection radius are
            // hit-tested by distance and the rest by their area; this player's unit and
            // invulnerable things are skipped, as are obstacles that block neither projectiles nor
            // units.
            GridSquare gridSquare           = GridManager.getGridSquare(worldLocation);
            if (gridSquare != null)
            {
                foreach (Unit unit in gridSquare.getUnits())
                {
                    if (unit.isInvulnerable() || unit == m_unit)
                    {
                        continue;
                    }

                    if (unit.m_thingData.SelectionRadius != 0)
                    {
                        if (Functions.withinDistance(worldLocation, unit.getLocation(), unit.m_thingData.SelectionRadius))
                        {
                            return unit;
                        }
                    }

                    else if (unit.getArea().Contains(point))
                    {
                        return unit;
                    }
                }
                foreach (Obstacle obstacle in gridSquare.m_obstacles)
                {
                    if (obstacle.isInvulnerable()
                        || (!obstacle.stopsProjectiles()
                            && !obstacle.stopsUnits()))
                    {
                        continue;
                    }

                    if (obstacle.getArea().Contains(point))
                    {
                        return obstacle;
                    }
                }
            }

            return null;
        }
    }
}
