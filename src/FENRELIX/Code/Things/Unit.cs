/*
 * Unit is a pooled, living map actor that brings together animation, weapons, AI, status effects
 * and its own movement. A unit is set up by one of the init overloads. They copy the unit data,
 * then set up life, speed, upgrades, the weapon arsenal, Status, the thought bubble and the AI, in
 * that order, because later steps read what earlier ones wrote. Each frame, updateSelf runs the
 * life update, then loot magnetism, breath, the AI, physics and movement. Movement rotates the
 * unit, computes a destination, resolves collisions in applyShift and commits the result through
 * setLocation, which keeps the grid registration current. After that come the weapon arsenal, the
 * visual updates and the charge effects. Reuse relies on defaults, onWorldStart and Dispose to
 * reset fields and return the instance to its pool. Upgrade changes are routed by attribute type
 * into the life data, the unit data or the thing data.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things.Units;
using FENRELIX.Code.Things.Units.AI;
using FENRELIX.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Pooled class: firstInit allocates the long-lived collections once, defaults clears per-use
    /// state between uses, and Dispose hands the instance back to the pool when one was given.
    /// </summary>
    public class Unit : LivingThing
    {
        /// <summary>
        /// Per-unit data that init fills with Copy; upgrades, setProperty, removeXp and the level
        /// modifiers all write into it, and clearUpgrades copies the stock definition over it
        /// again.
        /// </summary>
        protected UnitData m_data;
        /// <summary>
        /// Holds every weapon the unit carries; most of the weapon methods below simply forward to
        /// it.
        /// </summary>
        protected WeaponArsenal m_weaponArsenal;
        public UnitStatus Status { get; private set; }
        public UnitThoughtBubble ThoughtBubble { get; private set; }
        public UnitAI AI { get; private set; }
        /// <summary>
        /// Assigned by init; other units store it in SpawnedBy (see setSpawner), and onDeath
        /// matches on it to kill the units this one spawned.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Set only by the pool constructor; when it is non-null, Dispose releases this instance
        /// back into the pool as its last step.
        /// </summary>
        private Pool<Unit> m_pool;
        /// <summary>
        /// Random value between PhaseInTimeMin and PhaseInTimeMax, rolled again in init and
        /// onWorldStart; a value of zero makes isPhasedIn report true at once.
        /// </summary>
        private float m_phaseInTime;
        protected string m_teamName;
        protected short m_numKills;                                    // the number of enemies this unit has killed
        /// <summary>
        /// Multiplicative modifier starting at 1.0; modifyDamageOutput multiplies into it, so 1.5
        /// followed by 0.5 leaves 0.75, and getDamageOutputMultiplier combines it with the data's
        /// own multiplier.
        /// </summary>
        protected float m_damageOutputModifier = 1.0f;
        /// <summary>
        /// Multiplicative like the damage modifier; modifyCriticalChance multiplies it and
        /// getCriticalFireChanceModifier returns it unchanged.
        /// </summary>
        protected float m_criticalFireChanceModifier = 1.0f;
        private TextureHandle m_barrelGraphic;
        /// <summary>
        /// When positive, every damage taken disables the unit for this many seconds and plays the
        /// stun animation (see onDamaged).
        /// </summary>
        protected float m_disableOnHitDuration;
        protected Player m_player;
        protected Animation m_legAnimation;
        protected Animation m_attachedAnim;
        private Animation ChargeAnimation { get; set; }
        private Animation AimAnimation { get; set; }
        public bool ExploreTiles { get; set; }
        /// <summary>
        /// Time the current charge began, or -1 when no charge is active; charge() sets it only
        /// when it is negative, so repeated calls keep the original start.
        /// </summary>
        private float ChargeStartTime { get; set; }
        /// <summary>
        /// Refreshed by every charge() call; updateSelf ends the charge once 0.1 seconds pass
        /// without a refresh.
        /// </summary>
        private float LastChargeTime { get; set; }
        private float ChargeDuration { get; set; }
        protected bool m_allowInput = true;
        /// <summary>
        /// Backing field for TriggerLockedWeapon; assign through the property so ownership is
        /// claimed and released.
        /// </summary>
        private Weapon m_triggerLockedWeapon;
        public int SpawnedBy { get; set; }
        public bool CameraTrackZ { get; set; }
        /// <summary>
        /// Fractional part of the movement that the integer rectangle could not take yet;
        /// setLocation carries it forward so the rectangle stays in step with the float location.
        /// </summary>
        private Vector2 m_rectangleError;
        private Weapon m_lastWeaponFired;

        /// <summary>
        /// Assigning a weapon disposes the previous one and claims ownership of the new one;
        /// assigning null just releases the current weapon, which is how init, onDeath, Dispose and
        /// the pit fall clear it.
        /// </summary>
        public Weapon TriggerLockedWeapon
        {
            get { return m_triggerLockedWeapon; }
            set
            {
                if (m_triggerLockedWeapon != null)
                {
                    m_triggerLockedWeapon.Dispose();
                }

                m_triggerLockedWeapon = value;

                if (m_triggerLockedWeapon != null)
                {
                    m_triggerLockedWeapon.claimOwnership();
                }   
            }
        }

        /// <summary>
        /// Starts at SpawnLocation in init and moves to the destination whenever moveTo assigns
        /// one.
        /// </summary>
        public Vector2 TetherLocation { get; set; }
        /// <summary>
        /// World time of the last life steal, used to rate-limit onInflictedDamage by
        /// LifeStealMinInterval.
        /// </summary>
        private float LastLifeStealTime { get; set; }
        public byte NumLootTrailing { get; set; }                  // loot that is currently trailing this unit
        public bool GuaranteeNextProjectileCrit { get; set; }      // next projectile will be a crit

        private Animation m_friendlyFx;

        /// <summary>
        /// Read by hasSameTeam; onFriendlyToPlayer and onUnfriendlyToPlayer are the only code here
        /// that changes it.
        /// </summary>
        public bool FriendlyToPlayer { get; private set; }
        private List<Projectile> m_remoteDetonateProjectiles;      // list of all projectiles fired by this unit that detonate when told to
        /// <summary>
        /// Countdown in seconds until updateBreath spawns the next breath effect; when it starts at
        /// zero, a breath fires on the first eligible frame.
        /// </summary>
        private float m_timeTillNextBreath;



        /// <summary>
        /// Score value taken from the incoming data before the map, the level modifiers or upgrades
        /// change m_data.ScoreValue; getOriginalScoreValue works from this figure.
        /// </summary>
        private int OriginalScoreValue { get; set; }

        /// <summary>
        /// Star effect shown while stunned; kept so that repeated stuns reuse it and onStunRecover
        /// can cancel it.
        /// </summary>
        private Animation m_stunVFX;
        private List<string> m_groupNames;                     // the list of groups this unit is a member of

        /// <summary>
        /// Compared with the squared distance in updateSelf, which avoids a square root; units
        /// farther than 1500 from the first player unit skip their update.
        /// </summary>
        private const int UpdateRangeSquared = 2250000;     // 1500 x 1500

        /// <summary>
        /// Instance made without a pool; Dispose then has nothing to release it into.
        /// </summary>
        public Unit()
        {
            // this class is pooled, and this is the default constructor
            Id = 0;
        }

        public Unit(Pool<Unit> pool)
        {
            // this class is pooled, and this is the default constructor
            Id = 0;
            m_pool = pool;
        }

        /// <summary>
        /// Runs once per instance, not once per use; defaults later clears these collections but
        /// never allocates them again.
        /// </summary>
        protected override void firstInit()
        {
            base.firstInit();

            // Placeholder data that the init overloads overwrite with Copy.
            m_data = new UnitData(string.Empty);
            m_weaponArsenal = new WeaponArsenal();
            Status = new UnitStatus();
            AI = new UnitAI();
            LastObstacleCollisionTimes = new Dictionary<Obstacle, float>();
            m_remoteDetonateProjectiles = new List<Projectile>();
            m_groupNames = new List<string>();
        }

        /// <summary>
        /// Convenience overload for dynamically spawned units, which have no placed map thing.
        /// </summary>
        public void init(UnitData data, Vector2 location, int id, Map map)
        {
            init(data, (MapThing)null, location, id, map);
        }

        /// <summary>
        /// Main set-up path. The order matters: the base init sets m_mapThing and m_map, upgrades
        /// must land before the arsenal reads m_data, and Status and AI come after the weapons.
        /// </summary>
        public void init(UnitData data, MapThing mapThing, Vector2 location, int id, Map map)
        {
            // Base initialisation first, so that m_mapThing, m_map and m_thingData exist for
            // everything below.
            init(location, data.m_thingData, mapThing, map);
            // Captured from the caller's data before the GiveXP rule or any modifier can zero or
            // scale the score.
            OriginalScoreValue = data.ScoreValue;
            m_data.Copy(data);
            Id = id;
            setupAnimation(m_data.m_thingData);
            onIdle();

            // Units placed in the map editor take XP and group settings from their map thing.
            if (m_mapThing != null)
            {
                // Takes this map thing's id off UnitManager's inactive list now that it is live.
                UnitManager.removeInactive(m_mapThing.getID());

                if (!m_mapThing.GiveXP)
                {
                    m_data.ScoreValue = 0;
                }

                // Group names from the map thing seed the list that hasGroupName and
                // getFirstGroupName read.
                m_groupNames.AddList(m_mapThing.getGroupNames());
            }
            else
            {
                // create id for dynamic units
                if (World.getFrame() > 2)
                {
                    // Dynamic units spawned after the first two frames get a fresh world id; those
                    // created earlier keep whatever m_dynamicId already held.
                    m_dynamicId = World.retrieveNextId();
                }
            }

            // Life data must be set up before speed and upgrades, because life upgrades call
            // initLife again from the same data.
            initLife(m_data.m_lifeData);

            // dissolves should look the same as death animations by default
            if (m_data.StunGraphicName == null)
            {
                m_data.StunGraphicName = m_data.m_lifeData.HitGraphic;
            }

            // Rolls this unit's speed variance; facePlayer and the random angle below may then
            // override the spawn facing.
            setupSpeed();
            facePlayer();

            if (m_data.SpawnAtRandomAngle)
            {
                setAngle(RandomMath.RandomAngle());
            }

            // Setting the goal to the current angle stops rotate() from turning the unit right
            // after it spawns.
            setGoalAngle(m_angle);

            // Upgrades apply to player-controlled units, or to any unit on a map that is not a
            // challenge; only upgrades whose rank counter is above zero are applied.
            if (isPlayerControlled() || !m_map.isChallenge())
            {
                foreach (UpgradeData upgradeData in m_data.Upgrades)
                {
                    // applies to both map defined and dynamically spawned units
                    if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, upgradeData.m_name) > 0)
                    {
                        applyUpgrade(upgradeData.m_name);
                    }
                }
            }

            // Weapons
            m_weaponArsenal.init(this, m_data, m_map);

            if (m_data.PickupWeapon != null)
            {
                // A PickupWeapon named in the data (possibly set by an upgrade) is unlocked and
                // equipped through the player tech path.
                pickupWeapon(m_data.PickupWeapon);
            }

            if (isPlayerControlled() || !m_map.isChallenge())
            {
                // Same condition as the upgrade loop above, so weapon upgrades are rebuilt only
                // where unit upgrades were allowed.
                rebuildWeaponUpgrades();
            }
            
            // init structures
            Status.init(this, m_map);
            // A new bubble each use; defaults sets it to null between uses.
            ThoughtBubble = new UnitThoughtBubble(this);
            AI.init(data, this, m_map);

            // Status
            m_phaseInTime = (float)RandomMath.RandomDouble(m_data.PhaseInTimeMin, m_data.PhaseInTimeMax);

            // geometry stuff
            setupGeometry();

            if (m_data.WobbleSpeed > 0.0f)
            {
                // Random phase so that wobbling units of the same type do not bob in step.
                m_wobbleAngle = RandomMath.RandomDouble(0, 2 * Math.PI);
            }

            // attached animations
            if (m_data.AttachedAnim.Name != null)
            {
                // Attached animations draw on the ground layer at the data's offset; onDeath and
                // Dispose cancel them.
                m_attachedAnim = AnimationManager.create(m_data.AttachedAnim.Name, this, 0);
                m_attachedAnim.DrawLayer = DrawLayer.GROUND;
                m_attachedAnim.setAttachOffset(m_data.AttachedAnim.OffsetX, m_data.AttachedAnim.OffsetY);
            }

            ChargeStartTime = -1.0f;

            // Goes through the property so that any weapon left over from a previous use is
            // disposed.
            TriggerLockedWeapon = null;
            TetherLocation = SpawnLocation;

            if (!isPlayerControlled())
            {
                // The map decides whether AI units give XP; removeXp zeroes the score value after
                // OriginalScoreValue was already captured.
                if (!m_map.shouldGiveXp(this))
                {
                    removeXp();
                }

                if (m_map.Data.UnlimitedVision)
                {
                    // Maps with unlimited vision give AI units a very large search range, which
                    // setVisionRange also passes to the target AI.
                    setVisionRange(99999);
                }
            }

            // Collision cooldowns from any earlier use would otherwise suppress obstacle effects
            // for this one.
            LastObstacleCollisionTimes.Clear();
        }

        /// <summary>
        /// Overload used with level modifiers; it runs the full init first and then scales the
        /// result.
        /// </summary>
        public void init(UnitData data, MapThing mapThing, Vector2 location, bool playerControlled, LevelModifiers modifiers, int id, Map map)
        {
            init(data, mapThing, location, id, map);

            if (!isPlayerOwned())
            {
                // auto-scaling of AI units
                m_maxHealth = (int)(m_maxHealth * 1f);
                m_speed *= 1f;
            }

            // modifiers
            if (m_mapThing == null)
            {
                // Only dynamic units (no map thing) are scaled. Health restarts at
                // StartingHealthFraction of the new maximum: max 100, multiplier 1.5 gives 150,
                // and a fraction of 0.5 gives 75 health; a score of 20 with multiplier 2 becomes
                // 40.
                m_maxHealth = (int)(m_maxHealth * modifiers.m_healthMultiplier);
                m_health = (int)(m_maxHealth * m_lifeData.StartingHealthFraction);
                m_data.ScoreValue = (int)(m_data.ScoreValue * modifiers.m_scoreMultiplier);
            }
        }

        /// <summary>
        /// Loot is removed when the placed map thing disallows it or when the map's loot setting
        /// denies it (unless the data ignores that setting); non-player units are checked against
        /// the map setting again even without a map thing.
        /// </summary>
        protected override void initLoot(LifeData data)
        {
            if (m_mapThing != null)
            {
                // remove loot if map says so
                if (!m_mapThing.DropLoot || !m_map.shouldDropLoot(data.IgnoreMapLootSetting))
                {
                    removeLoot();
                }
            }

            if (!isPlayerControlled() && !m_map.shouldDropLoot(data.IgnoreMapLootSetting))
            {
                removeLoot();
            }
        }

        /// <summary>
        /// Resets per-use state so a pooled instance starts clean; collections are emptied rather
        /// than replaced, and the locomotion fields are reset last in locomotorDefaults.
        /// </summary>
        protected override void defaults()
        {
            base.defaults();

            m_damageOutputModifier = 1.0f;
            m_criticalFireChanceModifier = 1.0f;
            ThoughtBubble = null;
            m_remoteDetonateProjectiles.Clear();
            m_groupNames.Clear();
            m_phaseInTime = 0;
            m_teamName = null;
            m_numKills = 0;
            // The null handle makes getFireOffset fall back to the unit's area width until a
            // barrel graphic is assigned.
            m_barrelGraphic = TextureHandle.NULL;
            m_disableOnHitDuration = 0;
            m_player = null;
            m_allowInput = true;
            m_legAnimation = null;
            m_attachedAnim = null;
            ChargeAnimation = null;
            AimAnimation = null;
            ExploreTiles = false;
            ChargeStartTime = -1.0f;
            LastChargeTime = 0.0f;
            ChargeDuration = 0.0f;
            SpawnedBy = 0;
            CameraTrackZ = false;

            m_triggerLockedWeapon = null;
            TetherLocation = Vector2.Zero;
            LastLifeStealTime = 0;
            NumLootTrailing = 0;
            m_rectangleError = Vector2.Zero;
            m_lastWeaponFired = null;
            GuaranteeNextProjectileCrit = false;

            m_friendlyFx = null;
            m_timeTillNextBreath = 0;

            m_stunVFX = null;

            FriendlyToPlayer = false;

            locomotorDefaults();
        }

        /// <summary>
        /// Null or empty names return null and change nothing. A new custom animation is created
        /// only when the name differs, and the old one is released only if creation succeeded, so a
        /// failed creation keeps the previous legs. The legs restart only when they already match
        /// the name, and the method returns whatever leg animation is current.
        /// </summary>
        public Animation setLegAnimation(string animName)
        {
            if (animName == null || animName == string.Empty)
            {
                return null;
            }

            // Reuses the current leg animation when its name already matches, avoiding an extra
            // custom allocation every time the move style is set.
            if (m_legAnimation == null || m_legAnimation.getName() != animName)
            {
                Animation newLeg = AnimationManager.createCustom(animName, this, 0);

                if (newLeg != null)
                {
                    // Released only after the replacement exists, so m_legAnimation never goes
                    // null because of a failed load.
                    AnimationManager.releaseCustom(m_legAnimation);
                    m_legAnimation = newLeg;
                }
            }

            if (m_legAnimation != null && m_legAnimation.getName() == animName)
            {
                m_legAnimation.restart();
            }

            return m_legAnimation;
        }

        /// <summary>
        /// Chooses the leg animation and its playback direction: forward and backward share the
        /// walk legs, and the two strafes share the strafe legs in opposite directions.
        /// </summary>
        protected void setMoveStyle(MoveStyle moveStyle)
        {
            switch (moveStyle)
            {
                case MoveStyle.FORWARD:

                    if (setLegAnimation(m_data.WalkLegs) != null)
                    {
                        m_legAnimation.PlayBackwards = false;
                    }
                    break;

                case MoveStyle.BACKWARD:

                    if (setLegAnimation(m_data.WalkLegs) != null)
                    {
                        m_legAnimation.PlayBackwards = true;
                    }
                    break;

                case MoveStyle.STRAFE_LEFT:

                    if (setLegAnimation(m_data.StrafeLegs) != null)
                    {
                        m_legAnimation.PlayBackwards = false;

                        // When the leg animation reports it should mirror, the strafe direction is
                        // reversed so the steps match the flipped sprite; strafe right below does
                        // the opposite.
                        if (m_legAnimation.shouldMirror())
                        {
                            m_legAnimation.PlayBackwards = true;
                        }
                    }
                    break;

                case MoveStyle.STRAFE_RIGHT:

                    if (setLegAnimation(m_data.StrafeLegs) != null)
                    {
                        m_legAnimation.PlayBackwards = true;

                        if (m_legAnimation.shouldMirror())
                        {
                            m_legAnimation.PlayBackwards = false;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Each unit gets its own speed within plus or minus SpeedVariance: a speed of 200 with
        /// variance 0.1 becomes something between 180 and 220. clearUpgrades and every unit-data
        /// upgrade call this again, so the roll is repeated each time.
        /// </summary>
        private void setupSpeed()
        {
            // apply variance re: speed per unit
            float varianceMin = 1.0f - m_data.SpeedVariance;
            float varianceMax = 1.0f + m_data.SpeedVariance;
            float randomFraction = RandomMath.RandomFloat(varianceMin, varianceMax);

            m_speed = m_data.Speed * randomFraction;
            m_rotationSpeed = m_data.RotationSpeed;
        }

        /// <summary>
        /// Only non-player-owned units with SpawnFacingPlayer and a positive rotation speed turn
        /// toward the first player unit; if there is no player unit the spawn angle stays.
        /// </summary>
        private void facePlayer()
        {
            if (!isPlayerOwned() && m_data.SpawnFacingPlayer && m_data.RotationSpeed > 0)
            {
                Unit playerUnit = PlayerManager.getFirstPlayerUnit();

                if (playerUnit != null)
                {
                    setAngle(Functions.getAngle(this, playerUnit));
                }
            }
        }

        /// <summary>
        /// Called when the phase-in finishes: the unit starts fighting, its idle animation resumes,
        /// and Status holds it disabled for PostPhaseInDisable.
        /// </summary>
        public virtual void onPhasedIn()
        {
            // Moving by a zero offset still runs setLocation's grid registration, tile exploring
            // and area checks at the final position.
            setLocation(getLocation());
            setupHealthPipFx();

            m_weaponArsenal.onOwnerPhaseIn();
            setIdleAnimation();
            Status.disableForDuration(m_data.PostPhaseInDisable);

            // assume that we're loading the level if spawn time is 0. don't play sounds
            if (SpawnTime > 0.01f)
            {
                AudioManager.PlayCue3D(m_data.PhaseInEndSound, this);    
            }
        }

        /// <summary>
        /// Visual and status updates that keep running while a unit dies or lies dormant; the
        /// living path in updateSelf calls it too, after movement.
        /// </summary>
        private void deathUpdates(float elapsedSeconds)
        {
            updateAnimation(elapsedSeconds);
            ThoughtBubble.update(elapsedSeconds);

            if (m_healthMeter != null)
            {
                m_healthMeter.update(elapsedSeconds);
            }

            Status.update(elapsedSeconds);
        }

        /// <summary>
        /// Returns DEAD only when the unit may be removed; returning ALIVE keeps it in the world,
        /// which is also what happens to far-off units that are skipped.
        /// </summary>
        public override LifeStatus updateSelf(float ticksPerSecond)
        {
            // world optimization - if unit is not near player and falling into pit or not on reachable map, don't bother updating
            if (!InBottomlessPit && !m_map.isOnslaught())
            {
                // The distance skip applies only outside pits and onslaught maps, and only to
                // dynamic units or map units set to activate when seen.
                if (m_mapThing == null || m_mapThing.m_activateWhenSeen)
                {
                    Unit playerUnit = PlayerManager.getFirstPlayerUnit();
                    if (Functions.distanceSqrd(this, playerUnit) > UpdateRangeSquared)
                    {
                        return LifeStatus.ALIVE;
                    }                   
                }
            }

            LifeStatus lifeStatus = updateLife();
            if (lifeStatus == LifeStatus.DEAD)
            {
                // A dissolving unit stays alive until its dissolver expires, so the death effect
                // can finish playing.
                if (m_dissolver != null)
                {
                    if (m_dissolver.hasExpired())
                    {
                        return LifeStatus.DEAD;
                    }
                    else
                    {
                        deathUpdates(ticksPerSecond);
                        return LifeStatus.ALIVE;
                    }
                }
                else if (m_data.DormantOnDeath)
                {
                    // Dormant units stay as corpses and keep animating; with
                    // RemoveOnIdleAfterDormant they are removed once the current animation is back
                    // to the idle one.
                    deathUpdates(ticksPerSecond);

                    if (m_data.RemoveOnIdleAfterDormant && m_animation.getName() == m_animationData.m_name)
                    {
                        return lifeStatus;
                    }

                    return LifeStatus.ALIVE;
                }
                else
                {
                    return lifeStatus;
                }
            }

            // Living order: loot magnetism and breath, then the AI chooses inputs, physics runs,
            // and movement consumes those inputs before the weapons and visuals update.
            updateMagnetism();

            updateBreath(ticksPerSecond);

            AI.update(this);
            updatePhysics(ticksPerSecond);
            updateMovement(ticksPerSecond);
            m_weaponArsenal.update(ticksPerSecond);
            deathUpdates(ticksPerSecond);

            // charge effects
            if (ChargeStartTime > 0.0f && isWeaponEquipped("Hammer"))
            {
                if (ChargeAnimation == null)
                {
                    // Created lazily; the delegate lets the animation read the charge fraction
                    // every frame.
                    ChargeAnimation = AnimationManager.create(m_data.ChargeFx, this, 0);
                    ChargeAnimation.ChargeFractionDelegate = getChargeFraction;
                }

                // The owner must call charge() at least every 0.1 seconds; once it stops, the
                // charge ends and its effect is cancelled.
                if (World.isTimePast(LastChargeTime + 0.1f))
                {
                    ChargeStartTime = -1.0f;
                    ChargeAnimation.cancel();
                    ChargeAnimation = null;
                }

                // rumble
                float fraction = getChargeFraction();
                m_player.requestRumble(fraction * m_data.ChargeRumble);

                // A brief white flash marks the window between the perfect-charge fraction and
                // full charge.
                if (fraction < 1.0f && fraction > Weapon.PERFECT_CHARGE_FRACTION)
                {
                    flashForDuration(Color.White, 5.0f, 0.02f);
                }
            }
            else
            {
                ChargeStartTime = -1.0f;

                if (ChargeAnimation != null)
                {
                    ChargeAnimation.cancel();
                    ChargeAnimation = null;
                }
            }

            return LifeStatus.ALIVE;
        }

        /// <summary>
        /// When the current animation ends it moves on to its ChainTo, then to the move graphic
        /// while moving, then to the idle animation, and finally to the default when no idle data
        /// exists. While it is still running, this method handles ghosting and switches between
        /// idle and move as movement starts and stops.
        /// </summary>
        public override void updateAnimation(float ticksPerSecond)
        {
            if (m_animation.update(ticksPerSecond) == LifeStatus.DEAD)
            {
                if (m_animation.Data.ChainTo != null)
                {
                    setAnimation(m_animation.Data.ChainTo);
                }
                else if (m_animationData != null)
                {
                    if (isMoving() && m_data.MoveGraphic != null)
                    {
                        setAnimation(m_data.MoveGraphic);
                    }
                    else
                    {
                        setIdleAnimation();
                    }
                }
                else
                {
                    setDefaultAnimation();
                }
            }
            else
            {
                // Animations with a ghost interval leave trails; the trail is rotated only when
                // the animation is attached to a thing and set to rotate.
                if (m_animation.Data.GhostInterval > 0)
                {
                    double angle = 0.0;

                    if (m_animation.getAttachedToThing() != null && m_animation.Data.Rotate)
                    {
                        angle = m_animation.getAttachedToThing().getAngle();
                    }

                    ghost(m_animation.Data.GhostInterval, m_animation.Data.GhostDuration,
                          angle, m_animation.Offset);
                }

                // if currently playing idle animation and we're moving, then start moving
                if (m_animationData != null && (m_animation.getName() == m_animationData.m_name) && isMoving())
                {
                    // Leaving idle: play the move graphic with walking legs, and point the idle
                    // data back at the thing's base graphic so the unit returns to it later.
                    setAnimation(m_data.MoveGraphic);
                    setLegAnimation(m_data.WalkLegs);
                    setIdleAnimation(m_data.m_thingData.Graphic);
                }
                else if (m_animation.getName() == m_data.MoveGraphic && !isMoving())
                {
                    // Stopping while the move graphic plays ends its looping, so updateAnimation
                    // falls back to idle when it finishes.
                    onIdle();
                }
            }

            // update legs
            if (m_legAnimation != null && m_animation.Data.UseLegs && isMoving())
            {
                m_legAnimation.update(ticksPerSecond);
            }
        }

        /// <summary>
        /// Compares names only; any animation that shares the idle data's name counts as idle.
        /// </summary>
        protected bool isPlayingIdleAnimation()
        {
            if (m_animation.getName() == m_animationData.m_name)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stopping the loop lets the current animation end, and updateAnimation then picks the
        /// next one.
        /// </summary>
        protected virtual void onIdle()
        {
            m_animation.stopLooping();
        }

        /// <summary>
        /// Plays the animation from m_animationData; units without terrain underneath use
        /// NoTerrainIdleGraphic when the data provides one.
        /// </summary>
        public void setIdleAnimation()
        {
            // check if no terrain animation is assigned and we're not over terrain
            if (m_data.NoTerrainIdleGraphic != null && !isOverTerrain())
            {
                setAnimation(m_data.NoTerrainIdleGraphic);
                return;
            }

            setAnimation(m_animationData.m_name);
        }

        /// <summary>
        /// The idle data has to be reset to the base graphic before it is played, so these two
        /// calls cannot be swapped.
        /// </summary>
        public void returnToDefaultIdleAnimation()
        {
            setIdleAnimation(m_data.m_thingData.Graphic);
            setIdleAnimation();
        }

        /// <summary>
        /// True only when the full destination check (units by polygon, terrain by bounding box)
        /// passes.
        /// </summary>
        public override bool isLocationValid(Vector2 location)
        {
            if (isDestinationValid(location) == DestinationStatus.VALID)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses a point-in-polygon test against units and the caller's terrain check; teleportTo
        /// passes POINT_IN_POLY here.
        /// </summary>
        public override bool isLocationValid(Vector2 location, GridManager.CheckType terrainCheckType)
        {
            if (isDestinationValid(location, false, true, true, GridManager.CheckType.POINT_IN_POLY, terrainCheckType) == DestinationStatus.VALID)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Default check: friendly units block, units are tested by polygon and terrain by bounding
        /// box.
        /// </summary>
        public DestinationStatus isDestinationValid(Vector2 destination)
        {
            return isDestinationValid(destination, false, true, true, GridManager.CheckType.POLYGON, GridManager.CheckType.BOUNDING);
        }

        public DestinationStatus isDestinationValid(Vector2 destination, bool ignoreFriends)
        {
            return isDestinationValid(destination, ignoreFriends, true, true, GridManager.CheckType.POLYGON, GridManager.CheckType.BOUNDING);
        }

        /// <summary>
        /// Tests the unit's own shape as if it stood at destination. The first blocking reason
        /// found is returned, in the order terrain, obstacle, unit. Only obstacles that stop units
        /// block, units count only while below height 150, and flyers skip the terrain test.
        /// </summary>
        public DestinationStatus isDestinationValid(Vector2 destination, bool ignoreFriends, bool checkUnits, bool checkObstacles,
                                                    GridManager.CheckType unitCheckType, GridManager.CheckType terrainCheckType)
        {
            // destination checks
            Rectangle area = getArea(destination);
            bool isFlying = this.isFlying();
            float zLocation = getZLocation();

            // obstacles
            using (GridManager.CollisionParameters collideParams = GridManager.CollisionParameters.create())
            {
                Polygon destination_polygon;
                Area unitArea = getGeometry();
                // The clone is shifted by destination minus the current location, so the live
                // geometry stays untouched; the finally block disposes the clone.
                destination_polygon = unitArea.getPolygon().clone();

                try
                {
                    destination_polygon.Offset(destination - m_location);
                    collideParams.ObstacleCheck = GridManager.CheckType.POLYGON;
                    collideParams.UnitCheck = unitCheckType;
                    collideParams.TerrainCheck = terrainCheckType;
                    collideParams.BoundBox = area;
                    collideParams.Polygon = destination_polygon;
                    collideParams.CheckObstacles = checkObstacles && m_data.CollideWithObstacles;
                    collideParams.RequireCollidesWithUnits = true;
                    collideParams.RequireStopsUnits = true;
                    collideParams.MinimumZ = zLocation;
                    // Units at height 150 or above pass over other units, both here and in
                    // applyShift.
                    collideParams.CheckUnits = checkUnits && m_data.CollideWithUnits && zLocation < 150.0f;
                    collideParams.CheckTerrain = !isFlying;
                    collideParams.Ignores.Clear();
                    collideParams.Ignores.Add(this);
                    collideParams.IgnoreNoCollideUnits = true;

                    // ignore target, if it's defined to do so
                    if (m_data.IgnoreTargetCollision)
                    {
                        LivingThing target = getTargetThing();
                        collideParams.Ignores.Add(target);
                    }

                    collideParams.FriendTest = this;
                    collideParams.IgnoreFriendly = ignoreFriends;
                    // One collision is enough to reject a destination, so the search stops at the
                    // first one.
                    collideParams.FirstCollisionOnly = true;

                    using (GridManager.CollisionResult result = GridManager.detectCollisions(collideParams))
                    {
                        if (!isFlying)
                        {
                            if (!result.OnSolidGround)
                            {
                                return DestinationStatus.INVALID_TERRAIN;
                            }
                        }

                        foreach (Obstacle obstacle in result.ObstacleCollisions)
                        {
                            if (obstacle.stopsUnits())
                            {
                                return DestinationStatus.BLOCKED_BY_OBSTACLE;
                            }
                        }

                        // Any unit collision blocks; the loop returns on its first item.
                        foreach (Unit unit in result.UnitCollisions)
                        {
                            return DestinationStatus.BLOCKED_BY_UNIT;
                        }

                        return DestinationStatus.VALID;
                    }
                }
                finally
                {
                    if (destination_polygon != null)
                    {
                        destination_polygon.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Moves the float location and geometry exactly, but the integer rectangle only by whole
        /// units, carrying the remainder. For example, two moves of 0.6 first shift the rectangle 0
        /// with an error of 0.6, then 1.2 in total shifts it 1 and leaves 0.2.
        /// </summary>
        protected override void setLocation(Vector2 destination)
        {
            Vector2 translation = destination - m_location;
            m_location = destination;
            m_geometry.shiftLocation(translation);
            translation += m_rectangleError;
            m_rectangleError.X = translation.X - (int)translation.X;
            m_rectangleError.Y = translation.Y - (int)translation.Y;
            m_rectangle.Offset((int)translation.X, (int)translation.Y);

            // grid
            Point startLocation = GridManager.getStartLocation(m_rectangle);
            Point endLocation = GridManager.getEndLocation(m_rectangle);

            // Grid squares are updated only when the covered cell range changes, which saves work
            // on small moves.
            if (startLocation != m_prevGridStart || endLocation != m_prevGridEnd)
            {
                clearGridRecord();
                GridManager.registerUnit(this, startLocation, endLocation);
                m_prevGridStart = startLocation;
                m_prevGridEnd = endLocation;
            }

            // Every location change also explores tiles, updates the height score and checks map
            // areas, which is why a move by zero (onPhasedIn) still has effects.
            exploreTerrainTiles();
            updateHeightScore();
            MapAreaManager.checkAreas(this);
        }

        /// <summary>
        /// Any positive LootMagnetism makes every loot item that canTarget this unit chase it; the
        /// strength value itself is not used here.
        /// </summary>
        private void updateMagnetism()
        {
            if (m_data.LootMagnetism <= 0)
            {
                return;
            }

            foreach (Loot loot in LootManager.getAll())
            {
                if (loot.canTarget(this))
                {
                    loot.setTarget(this);
                }
            }
        }

        /// <summary>
        /// Spawns a breath effect 30 units ahead of the unit that drifts to 100 ahead over 1.5
        /// seconds, then waits 2 to 3 seconds before the next one. Nothing happens on maps without
        /// breath, for units without BreathFx, in pits, or while passed out.
        /// </summary>
        private void updateBreath(float elapsedSeconds)
        {
            if (!m_map.UseBreath || m_data.BreathFx == null || InBottomlessPit || isPassedOutOrGettingUp())
            {
                return;
            }

            m_timeTillNextBreath -= elapsedSeconds;

            // fire!
            if (m_timeTillNextBreath < 0)
            {
                Vector2 start = Functions.shift(getLocation(), getAngle(), 30);
                Vector2 destination = Functions.shift(getLocation(), getAngle(), 100);

                VisualFx breathFx = VisualFxFactory.create(m_data.BreathFx, start, getAngle(), getMap());
                breathFx.setZLocation(m_data.BreathOffset);
                breathFx.DrawLayer = DrawLayer.GROUND;

                TranslateTransform transform = TranslateTransform.create(breathFx, destination, 1.5f);
                breathFx.addTransform(transform);

                m_map.addVisualFx(breathFx);

                m_timeTillNextBreath = RandomMath.RandomBetween(2f, 3f);
            }
        }

        /// <summary>
        /// Only units with PlayerUnitData can be passed out; the check compares the current
        /// animation with the four pass-out, get-up and landing animations.
        /// </summary>
        public bool isPassedOutOrGettingUp()
        {
            string animName = m_animation.getName();

            if (m_data.PlayerUnitData == null)
            {
                return false;
            }

            if (animName == m_data.PlayerUnitData.PassOutAnim ||
                animName == m_data.PlayerUnitData.GetUpAnim ||
                animName == m_data.PlayerUnitData.HardLandAnim ||
                animName == m_data.PlayerUnitData.HardLandGetUpAnim)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes the unit out of every grid square it occupied, and sets the previous range to
        /// (-1,-1) so the next setLocation registers it again.
        /// </summary>
        protected override void clearGridRecord()
        {
            foreach (Point gridId in m_gridSquares)
            {
                GridSquare grid = GridManager.getGridSquare(gridId);

                if (grid != null)
                {
                    grid.removeUnit(this);
                }                
            }

            m_gridSquares.Clear();

            m_prevGridStart = new Point(-1, -1);
            m_prevGridEnd = new Point(-1, -1);
        }

        /// <summary>
        /// Explores unexplored tiles in a square of side VisionRange centred on the unit, so it
        /// reaches half the range on each side.
        /// </summary>
        private void exploreTerrainTiles()
        {
            if (!ExploreTiles)
            {
                return;
            }

            // explore around me
            Rectangle vision = new Rectangle(0, 0, (int)m_data.VisionRange, (int)m_data.VisionRange);
            vision = Functions.center(vision, getLocation());

            using (PooledList<TerrainTile> tiles = GridManager.getUnexploredTerrainTiles(vision))
            {
                foreach (TerrainTile tile in tiles)
                {
                    tile.checkExplore(this);
                }
            }
        }

        public override TextureHandle getTexture()
        {
            return m_animation.getTexture();
        }

        /// <summary>
        /// Changes only which animation counts as idle; nothing plays until setIdleAnimation() or
        /// updateAnimation picks it up. Null is ignored.
        /// </summary>
        public void setIdleAnimation(string animName)
        {
            if (animName == null)
            {
                return;
            }

            m_animationData = GameDataManager.getAnimationData(animName);
        }

        public void restartAnimation()
        {
            m_animation.restart();
        }

        public bool intersects(Rectangle area)
        {
            if(getArea().Intersects(area))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every kill is counted, but the on-kill weapon fires, at a random angle, only when the
        /// victim is a unit.
        /// </summary>
        public void scoreKill(LivingThing thing)
        {
            m_numKills++;

            if (thing.isUnit())
            {
                m_weaponArsenal.fireOnKillWeapon(RandomMath.RandomAngle());
            }
        }

        /// <summary>
        /// Returns the unit to its stock definition. It resets Status, copies the game data again,
        /// rerolls speed, rebuilds life while keeping invulnerability and keeping a dead unit dead,
        /// and strips weapon upgrades.
        /// </summary>
        public void clearUpgrades()
        {
            Status.reset();
            
            // unit data
            m_data.Copy(GameDataManager.getUnitData(m_data.m_name));

            // thing data
            m_thingData = m_data.m_thingData;
            m_grip = m_thingData.Grip;
            m_fallSpeedMultiplier = m_thingData.FallSpeedMultiplier;
            BounceMultiplier = m_thingData.BounceMultiplier;

            // life data
            setupSpeed();
            // initLife would reset these, so they are saved first and restored after it.
            bool invuln = m_invulnerable;
            bool prevDead = isDead();
            
            initLife(m_data.m_lifeData);

            m_invulnerable = invuln;
            
            if (prevDead)
            {
                m_health = 0;
            }

            // update health decals
            if (m_healthMeter != null)
            {
                m_healthMeter.onHealed();
            }

            // weapons
            m_weaponArsenal.clearUpgrades();
            pickupWeapon("Roll");     // put unit roll back - player has this baked in to their PlayerUnit.xml
        }

        public void rebuildWeaponUpgrades()
        {
            m_weaponArsenal.rebuildUpgrades();
        }

        public void upgradeWeapons(string upgradeName)
        {
            m_weaponArsenal.upgradeWeapons(upgradeName);
        }

        /// <summary>
        /// Draws the legs first and the body on top, both with the unit's flasher, refracter,
        /// dissolver, colour and scale, then places or removes the aim-scan animation.
        /// </summary>
        public override void DrawSelf(SpriteBatch spriteBatch)
        {
            Vector2 center = Functions.getCenter(m_texture);
            Color color = m_color;

            if (m_stealth > 0)
            {
                // Stealth makes the opacity flicker inside a window of plus or minus 0.12 around
                // the stealth level: at 0.5 the flasher value runs between 0.38 and 0.62, and the
                // opacity is 1 minus that value.
                float window = 0.12f;
                float min = Math.Max(0.0f, m_stealth - window);
                float max = Math.Min(1.0f, m_stealth + window);
                float opacity = 1.0f - GUIFlasher.getCurrentValue(min, max, 0.035f);
                color = Functions.setOpacity(color, opacity);
            }

            TextureHandle texture = getTexture();
            float angle = (float)m_angle;

            // legs
            if (m_legAnimation != null && m_animation.Data.UseLegs)
            {
                m_legAnimation.setFlasher(m_flasher);
                m_legAnimation.setRefracter(m_refracter);
                m_legAnimation.setDissolver(m_dissolver);

                if (color != Color.White)
                {
                    m_legAnimation.setColor(color);
                }
                else
                {
                    // go back to default color (can get set to transparent for stealth)
                    m_legAnimation.restoreDefaultColor();
                }

                m_legAnimation.setScale(m_scale);

                // rotation
                double legAngle = angle;
                // RotateLegs is a fixed angle offset from the data, so the leg sprite can be drawn
                // turned away from the body.
                legAngle += m_animation.Data.RotateLegs;
                m_legAnimation.setAngle(legAngle);
                m_legAnimation.Draw(spriteBatch);
            }

            // body
            m_animation.setFlasher(m_flasher);
            m_animation.setRefracter(m_refracter);
            m_animation.setDissolver(m_dissolver);

            if (color != Color.White)
            {
                m_animation.setColor(color);
            }
            else
            {
                // go back to default color (can get set to transparent for stealth)
                m_animation.restoreDefaultColor();
            }

            m_animation.setScale(m_scale);
            m_animation.setAngle(angle);
            m_animation.Draw(spriteBatch);

            // Aim animation
            if (AI.getTargetAI() != null && isAlive())
            {
                LivingThing target = getTargetThing();

                // The scan shows while the unit is phased in, has a scan graphic, and is not on
                // the one map named here, and only when it has no target or its target is outside
                // the firing arc.
                if (m_data.RandomAimScanGraphic != null && m_map.getName() != "ProtoTown03" && isPhasedIn())
                {
                    if (target == null || !isInFiringArc(target))
                    {
                        Weapon weapon = getEquippedWeapon(Weapon.SlotType.PRIMARY);
                        if (weapon != null)
                        {
                            if (AimAnimation == null)
                            {
                                AimAnimation = AnimationManager.create(m_data.RandomAimScanGraphic, this, 0);
                            }

                            Vector2 fireLocation = getFireLocation(weapon);
                            // The scan sits at the primary weapon's barrel, at the projectile's
                            // height, and points along the weapon angle.
                            AimAnimation.setOffsetZ(weapon.ProjectileData.m_thingData.OffsetZ);
                            AimAnimation.setLocation(fireLocation);
                            AimAnimation.setAngle(weapon.getAngle());
                        }
                    }
                    else if (AimAnimation != null)
                    {
                        AimAnimation.cancel();
                        AimAnimation = null;
                    }
                }
                else if (AimAnimation != null)
                {
                    AimAnimation.cancel();
                    AimAnimation = null;
                }
            }
        }

        public void setWeaponAngles(double angle)
        {
            m_weaponArsenal.setAngle(angle);
        }

        /// <summary>
        /// Debug-only marker: a 7x7 yellow square at the move target when extents drawing is on and
        /// the unit is on camera.
        /// </summary>
        protected override void drawExtents(SpriteBatch spriteBatch)
        {
            if (!ConfigOptions.DrawExtents)
            {
                return;
            }

            if (!isOnCamera())
            {
                return;
            }

            if (m_moveToLocation != Vector2.Zero)
            {
                Rectangle rect = new Rectangle((int) m_moveToLocation.X - 3, (int) m_moveToLocation.Y - 3, 7, 7);
                spriteBatch.Draw(AssetManager.getBlankTexture(), Functions.convertWorldToScreenArea(rect), Functions.getColor(Color.Yellow, 0.85f));
            }
        }

        private bool isUnderCursor()
        {
            if (CursorManager.isAnyCursorTouchingWorldArea(getArea()))
            {
                return true;
            }

            return false;
        }

        public bool isWeaponEquipped(string name)
        {
            return m_weaponArsenal.isWeaponEquipped(name);
        }

        public bool isWeaponEquippedAsDefault(string name)
        {
            return m_weaponArsenal.isWeaponEquippedAsDefault(name);
        }

        public Weapon firePrimaryWeapon()
        {
            return m_weaponArsenal.fireWeapon(Weapon.SlotType.PRIMARY);
        }

        public string fireCollisionWeapon(double angle)
        {
            return m_weaponArsenal.fireCollisionWeapon(angle);
        }

        /// <summary>
        /// Uses the same ownership rule as TriggerLockedWeapon: replacing the value disposes the
        /// old weapon, and setting null releases it.
        /// </summary>
        public Weapon LastWeaponFired
        {
            get
            {
                return m_lastWeaponFired;
            }
            protected set
            {
                if (m_lastWeaponFired != null)
                {
                    m_lastWeaponFired.Dispose();
                }

                m_lastWeaponFired = value;

                if (m_lastWeaponFired != null)
                {
                    m_lastWeaponFired.claimOwnership();
                }
            }
        }

        /// <summary>
        /// Fires along the unit's facing angle and keeps the result, so that ownership of the last
        /// fired weapon passes to this unit.
        /// </summary>
        public Weapon fireWeapon(Weapon.SlotType slot)
        {
            LastWeaponFired = m_weaponArsenal.fireWeapon(slot, getAngle());
            return LastWeaponFired;
        }

        public Weapon swapWeapon(Weapon originalWeapon, string newWeaponName)
        {
            return m_weaponArsenal.swapWeapon(originalWeapon, newWeaponName);
        }

        /// <summary>
        /// This should only be used for weird edge cases - picking up weapons should be the correct way to do this
        /// </summary>
        /// <param name="slotType"></param>
        /// <param name="newWeaponName"></param>
        public void swapWeapon(Weapon.SlotType slotType, string newWeaponName)
        {
            // Sources are tried in order: the player's tech weapons, then one already on this
            // unit, then a new instance if the name carries the WEAPONS_UNLOCKED flag; when none
            // matches, the slot stays empty after the drop.
            if (newWeaponName == null)
            {
                return;
            }

            // first, unequip the current weapon
            Weapon oldWeapon = getEquippedWeapon(slotType);

            if (oldWeapon != null)
            {
                dropWeapon(oldWeapon);
            }

            // is this weapon one of the player's custom weapons?
            Weapon playerWeapon = PlayerTechManager.retrieveWeapon(newWeaponName);

            if (playerWeapon != null)
            {
                pickupWeapon(playerWeapon, slotType);
                return;
            }

            // is it already equipped on the unit somewhere?
            Weapon equippedWeapon = getWeapon(newWeaponName);
            if (equippedWeapon != null)
            {
                dropWeapon(equippedWeapon);
                PlayerTechManager.retrieveWeapon(newWeaponName);       // filter it out of player techs
                pickupWeapon(equippedWeapon, slotType);
                return;
            }

            // is it a new weapon?
            if (ProgressManager.hasFlag(ProgressManager.FlagSet.WEAPONS_UNLOCKED, newWeaponName))
            {
                // it's a new weapon; create it and equip it, adding it to the unlocked flag set
                Weapon weapon = unlockWeapon(newWeaponName);
                pickupWeapon(weapon, slotType);
                return;
            }
        }

        /// <summary>
        /// Unlocks a weapon
        /// </summary>
        /// <param name="weaponName"></param>
        /// <returns></returns>
        private Weapon unlockWeapon(string weaponName)
        {
            Weapon weapon = Weapon.createWeapon(weaponName, PlayerManager.getFirstPlayerUnit(), World.getMap());

            if (weapon != null)
            {
                weapon.rebuildUpgrades();
                ProgressManager.setFlag(ProgressManager.FlagSet.WEAPONS_UNLOCKED, weaponName);
                ScriptManager.onWeaponUnlocked(weaponName);
                GeneratorManager.checkForNewConversations();

                // apply any extra unlocks that is afixed to this weapon
                foreach (string bundledWeaponName in weapon.getBundledWeapons())
                {
                    unlockWeapon(bundledWeaponName);
                }

                return weapon;
            }

            return null;
        }

        public bool isWeaponAllowed(string name)
        {
            return m_weaponArsenal.isWeaponAllowed(name);
        }

        public bool isWeaponAllowed(Weapon.SlotType slot)
        {
            return m_weaponArsenal.isWeaponAllowed(slot);
        }

        public bool isAnyTriggerHeld()
        {
            return m_weaponArsenal.isAnyTriggerHeld();
        }

        /// <summary>
        /// Lets callers of canAttack choose whether moving counts against attacking.
        /// </summary>
        public enum CheckMovement
        {
            YES,
            NO
        }

        public enum MoveStyle
        {
            FORWARD,
            BACKWARD,
            STRAFE_LEFT,
            STRAFE_RIGHT
        }

        /// <summary>
        /// Fails while moving unless the AI allows attacking on the move (only with YES), fails
        /// with no weapons, and otherwise defers to Status.
        /// </summary>
        public bool canAttack(CheckMovement checkMovement)
        {
            if (checkMovement == CheckMovement.YES && m_moving && !AI.canAttackWhileMoving())
            {
                return false;
            }

            if (m_weaponArsenal.getNumWeapons() == 0)
            {
                return false;
            }

            return Status.CanAttack;
        }

        public bool canAttack()
        {
            return canAttack(CheckMovement.YES);
        }

        public bool canAttack(LivingThing target)
        {
            return canAttack(target, CheckMovement.YES);
        }

        /// <summary>
        /// Requires a distance between the arsenal's minimum and maximum range (compared squared,
        /// so a max range of 300 becomes 90000) and a target inside the firing arc.
        /// </summary>
        public bool canAttack(LivingThing target, CheckMovement checkMovement)
        {
            if (!canAttack(checkMovement))
            {
                return false;
            }

            double distSquare = Functions.distanceSqrd(getLocation(), target.getLocation()); 

            if (distSquare > Functions.sqr(m_weaponArsenal.getMaxRange()))
            {
                return false;
            }

            if (distSquare < Functions.sqr(m_weaponArsenal.getMinRange()))
            {
                return false;
            }

            if (!isInFiringArc(target))
            {
                return false;
            }

            return true;
        }

        public Vector2 getFireLocation(Weapon weapon)
        {
            return Vector2.Add(getLocation(), getFireOffset(weapon));
        }

        /// <summary>
        /// Returns the barrel tip relative to the unit. With per-barrel offsets, the full circle is
        /// split into equal sectors: 4 offsets give sectors of π/2, and an angle of 2.0 falls in
        /// sector 1. Without them, a barrel length is used from the data, the barrel graphic width
        /// or the area width, converted to isometric length and shifted from the fire offset.
        /// </summary>
        private Vector2 getFireOffset(Weapon weapon)
        {
            double angle = weapon.getAngle();
            float length = 0.0f;
            WeaponData weaponData = weapon.getData();

            if (weaponData.BarrelOffsets.Count > 0)
            {
                double barrelDivision = (Math.PI * 2.0 / weaponData.BarrelOffsets.Count);
                int barrelNumber = (int)(angle / barrelDivision);
                // The clamp keeps negative angles on sector 0 and angles of 2π or more on the last
                // sector.
                barrelNumber = Functions.clamp(barrelNumber, 0, weaponData.BarrelOffsets.Count - 1);
                return new Vector2(weaponData.BarrelOffsets[barrelNumber].OffsetX, weaponData.BarrelOffsets[barrelNumber].OffsetY);
            }
            else if (weaponData.BarrelLength >= 0.0f)
            {
                length = weaponData.BarrelLength;
            }
            else if (!m_barrelGraphic.IsNull)
            {
                length = m_barrelGraphic.Width;
            }
            else
            {
                length = getArea().Width;
            }

            Vector2 offset = new Vector2(weaponData.FireOffsetX, weaponData.FireOffsetY);
            float isomLength = Functions.getIsometricLength(length, angle);
            return Functions.shift(offset, angle, isomLength);
        }

        public float getMaxRange()
        {
            return m_weaponArsenal.getMaxRange();
        }

        public Weapon getPrimaryWeapon()
        {
            return m_weaponArsenal.getEquippedWeapon(Weapon.SlotType.PRIMARY);
        }

        public Weapon getWeapon(string name)
        {
            if (name == null)
            {
                return null;
            }

            return m_weaponArsenal.getWeapon(name);
        }

        public List<Weapon> getWeapons()
        {
            return m_weaponArsenal.getWeapons();
        }

        public Weapon getEquippedWeapon(Weapon.SlotType slot)
        {
            return m_weaponArsenal.getEquippedWeapon(slot);
        }

        public Weapon getDefaultWeapon(Weapon.SlotType slot)
        {
            return m_weaponArsenal.getDefaultWeapon(slot);
        }

        public Weapon[] getDefaultWeapons()
        {
            return m_weaponArsenal.getDefaultWeapons();
        }

        public bool hasWeapon(string weaponName)
        {
            return m_weaponArsenal.hasWeapon(weaponName);
        }

        public void arsenalCooldown(float duration)
        {
            m_weaponArsenal.forceCooldown(duration);
        }

        public void arsenalCooldown(float duration, Weapon.SlotType slot)
        {
            m_weaponArsenal.forceCooldown(duration, slot);
        }

        public void arsenalCooldownAdd(float duration)
        {
            m_weaponArsenal.forceCooldownAdd(duration);
        }

        /// <summary>
        /// An arc of 2π or more always passes. Otherwise the target must lie within half the arc of
        /// the primary weapon's angle, so an arc of π/2 accepts targets up to π/4 on either side.
        /// </summary>
        public bool isInFiringArc(LivingThing target)
        {
            double fireArc = m_weaponArsenal.getFiringArc();

            if (fireArc >= 2 * Math.PI)
            {
                return true;
            }

            Weapon weapon = m_weaponArsenal.getEquippedWeapon(Weapon.SlotType.PRIMARY);
            double targetAngle = Functions.getAngle(this, target);

            if (Functions.arcDistance(weapon.getAngle(), targetAngle) < fireArc / 2.0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A zero target location means there is no target and counts as in range; moveTo relies on
        /// this as its arrival trigger, so arrival means being within the weapon's maximum range.
        /// </summary>
        public bool isInRangeOfTarget()
        {
            Vector2 target = getTargetLocation();

            if (target == Vector2.Zero)
            {
                return true;
            }

            if (Vector2.DistanceSquared(getLocation(), target) < Functions.sqr(getMaxRange()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the weapon's MouseApproachRange, or its max range when that is not positive, plus
        /// the target polygon's radius: 200 plus a radius of 20 becomes 220, compared as 48400
        /// squared.
        /// </summary>
        protected bool isInMouseRange(LivingThing target, Weapon weapon)
        {
            if (weapon == null)
            {
                return false;
            }

            // compute the distance range
            float distance = weapon.getData().MouseApproachRange;
            if (distance <= 0.0f)
            {
                distance = weapon.getMaxRange();
            }

            Polygon targetPolygon = target.getGeometry().getPolygon();

            if (targetPolygon != null)
            {
                float radius = targetPolygon.Radius;
                distance += radius;
            }

            double distSquare = Functions.sqr(distance);

            // is it close enough?
            if (Functions.distanceSqrd(this, target) < distSquare)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the hit-stun, announces the low-health crit guarantee, fires the on-hit weapon,
        /// alerts the AI to the attacker, and notifies the health meter and the owning player.
        /// </summary>
        protected override void onDamaged(int amount, bool isCrit, Weapon source)
        {
            base.onDamaged(amount, isCrit, source);

            // stun
            if (m_disableOnHitDuration > 0.0f)
            {
                Status.disableForDuration(m_disableOnHitDuration);

                // on stun actions
                onStun(m_disableOnHitDuration);
            }

            // low health -> increase crit chance
            if (getHealthFraction() < m_data.GuranteeCritHealthFraction && (float)m_previousHealth / (float)getMaxHealth() >= m_data.GuranteeCritHealthFraction)
            {
                UnitThoughtBubble.StatusFx fx = ThoughtBubble.queueUnique(m_data.GuranteedCritIcon, GameDataManager.getDisplayName("LowHealthGuaranteesCrit") + "!", 0.4f);

                if (fx != null)
                {
                    fx.TextColor = new Color(34, 145, 31);
                    fx.TextOutlineColor = Color.White;
                }

                flashForDuration(Color.Gold, 8, 1.0f);
                AudioManager.PlayCue("WereWhiskey");
            }

            // on hit weapons
            m_weaponArsenal.fireOnHitWeapon();

            // make sure AI unit is aware of damage - this keeps them aggressive
            if (source != null)
            {
                // Telling the AI who dealt the damage keeps it aggressive toward that unit.
                AI.onDamaged(source.getOwner());

                // handle full charge sound effect
                if ((source.LastFireCharge >= 1.0f) && (source.getData().FullChargeImpactPlayOnceSound != null))
                {
                    ProgressManager.playCueOnce(LastDamageSource.getData().FullChargeImpactPlayOnceSound);
                }
            }

            if (m_healthMeter != null)
            {
                m_healthMeter.onDamaged();
            }

            if (m_player != null)
            {
                m_player.onUnitDamaged(amount);
            }
        }

        /// <summary>
        /// Announces the full-health crit bonus whenever a heal leaves the unit at max health and
        /// the data grants a bonus.
        /// </summary>
        protected override void onHealed(int amount)
        {
            base.onHealed(amount);

            if (isAtMaxHealth() && m_data.FullHealthCritAddition > 0.0f)
            {
                UnitThoughtBubble.StatusFx fx = ThoughtBubble.queueUnique(m_data.FullHealthIcon, GameDataManager.getDisplayName("FullHealthCritBonus") + "!", 0.4f);

                if (fx != null)
                {
                    fx.TextColor = new Color(34, 145, 31);
                    fx.TextOutlineColor = Color.White;
                }

                AudioManager.PlayCue("DreadRum");
            }
        }

        public void onInflictedDamage(LivingThing victim, Weapon weapon, int amount)
        {
            // Life steal works only against unit victims and at most once per
            // LifeStealMinInterval. The heal is damage times LifeSteal clamped to 1 to 5: 40
            // damage at 0.1 heals 4, 200 heals 5, and 3 still heals 1.
            if (victim is Unit && m_data.LifeSteal > 0.0f && World.isTimePast(LastLifeStealTime + m_data.LifeStealMinInterval))
            {
                int lifeSteal = Functions.clamp((int)((float)amount * m_data.LifeSteal), 1, 5);
                heal(lifeSteal);

                LastLifeStealTime = World.getElapsedTime();
            }

            // Effects that end on dealing damage clear on every hit, whether or not life was
            // stolen.
            Status.clearOnDamageInflictedEffects();
        }

        /// <summary>
        /// Charges are cancelled before the on-death weapon fires; friends are alerted, scattered
        /// or destroyed; then attached effects stop, the death counter goes up, and base.onDeath
        /// runs last.
        /// </summary>
        public override void onDeath()
        {
            m_weaponArsenal.cancelAllWeaponCharges();

            m_weaponArsenal.fireOnDeathWeapon();
            TriggerLockedWeapon = null;

            if (!isPlayerControlled())
            {
                // Only non-player units score kills with LootManager, which is where their loot is
                // handled.
                LootManager.scoreKill(this);
            }

            // stun
            onStunRecover();

            // death friend alerts
            if (m_data.AlertFriendsOnDeathDistance > 0.0f && LastDamageSource != null)
            {
                Unit sourceUnit = LastDamageSource.getOwner();

                // Friends within AlertFriendsOnDeathDistance switch their target to the killer,
                // but only when the killer is targetable and not on this unit's side.
                if (sourceUnit.isTargetable() && !hasSameTeam(sourceUnit))
                {
                    double thresholdSqr = Functions.sqr(m_data.AlertFriendsOnDeathDistance);

                    foreach (Unit unit in UnitManager.getFriendlyUnits(this))
                    {
                        TargetAI ai = unit.AI.getTargetAI();

                        if (ai != null && Functions.distanceSqrd(this, unit) < thresholdSqr)
                        {
                            ai.setTarget(sourceUnit);
                        }
                    }
                }
            }
            
            // death friend scatter
            if (m_data.ScatterFriendsOnDeathForDuration > 0.0f && (LastDamageSource != null && !hasSameTeam(LastDamageSource.getOwner())))
            {
                foreach (Unit unit in UnitManager.getFriendlyUnits(this))
                {
                    // Only friends with the same unit name, and currently targeting the killer,
                    // drop their target and pause their target AI.
                    if (unit.getName() != getName())
                    {
                        continue;
                    }

                    TargetAI ai = unit.AI.getTargetAI();

                    if (ai != null && unit.getTargetThing() == LastDamageSource.getOwner())
                    {
                        ai.clearTarget();
                        ai.disableForDuration(m_data.ScatterFriendsOnDeathForDuration);
                    }
                }
            }

            // kill spawned units on death
            if (m_data.KillSpawnsOnDeathInterval > 0.0f)
            {
                float eventTime = m_data.KillSpawnsOnDeathInterval;

                foreach (Unit unit in UnitManager.getFriendlyUnits(this))
                {
                    if (unit.SpawnedBy == Id)
                    {
                        // Spawned units are destroyed one after another: with an interval of 1.0
                        // they go at 1.0, 1.2, 1.4 seconds and so on.
                        World.addDelayedGameEvent(eventTime, unit.destroy);
                        eventTime += 0.2f;
                    }
                }
            }

            // cancel attached animations
            if (m_attachedAnim != null)
            {
                m_attachedAnim.cancel();
            }

            if (AimAnimation != null)
            {
                AimAnimation.cancel();
                AimAnimation = null;
            }

            // updates
            ProgressManager.changeCounter(ProgressManager.CounterSet.UNIT_DEATHS, getName(), 1);

            base.onDeath();
        }

        public override void onFallDeath()
        {
            base.onFallDeath();

            if (AimAnimation != null)
            {
                AimAnimation.cancel();
                AimAnimation = null;
            }
        }

        public void use(Thing thing)
        {
            thing.onUsed(this);
        }

        /// <summary>
        /// Removes the unit from UnitManager before the base delete runs.
        /// </summary>
        public override void delete()
        {
            UnitManager.delete(this);
            base.delete();
        }

        public Target getTarget()
        {
            return AI.getTarget();
        }

        public virtual LivingThing getTargetThing()
        {
            Target target = AI.getTarget();

            if (target != null)
            {
                return target.getTargetThing();
            }

            return null;
        }

        /// <summary>
        /// Vector2.Zero serves as "no target", the same value isInRangeOfTarget checks for.
        /// </summary>
        public Vector2 getTargetLocation()
        {
            Target target = AI.getTarget();

            if (target != null)
            {
                return target.getLocation();
            }

            return Vector2.Zero;
        }

        public void onTargetLost()
        {
            // Charges are cancelled only when the attack AI need not complete its attack;
            // MustCompleteAttack keeps them going.
            AttackAI ai = AI.getAttackAI();

            // if attack AI isn't configured to multi-attack, cancel weapon charges
            if (ai != null && !ai.getData().MustCompleteAttack)
            {
                m_weaponArsenal.cancelAllWeaponCharges();
            }

            AI.onTargetLost();
        }

        public int getNumKills()
        {
            return m_numKills;
        }

        /// <summary>
        /// Rounded product of score and multiplier; Math.Round rounds halves to even, so 25 at 1.5
        /// gives 37.5 and becomes 38.
        /// </summary>
        public sealed override int getScoreValue()
        {
            return (int)Math.Round(m_data.ScoreValue * m_data.ScoreValueMultiplier);
        }

        /// <summary>
        /// Original score times multiplier raised to multiplierPower: 20 with a multiplier of 2 and
        /// power 0.5 gives 28.28, rounded to 28.
        /// </summary>
        public sealed override int getOriginalScoreValue(float multiplierPower)
        {
            return (int)Math.Round((double)OriginalScoreValue * Math.Pow((double)m_data.ScoreValueMultiplier, multiplierPower));
        }

        /// <summary>
        /// Score and loot tables are cleared before destroy, so this death gives neither.
        /// </summary>
        public void suicide()
        {
            cancelScoreValue();     // don't give xp for this unit
            cancelLoot();           // don't give loot for this unit
            destroy();
        }

        private void cancelScoreValue()
        {
            m_data.ScoreValue = 0;
        }

        private void cancelLoot()
        {
            m_lifeData.LootTables.Clear();
        }

        public string getTeamName()
        {
            return m_teamName;
        }

        public bool requiresTarget()
        {
            // Reads the primary weapon directly; the result depends on a primary weapon being
            // equipped.
            return m_weaponArsenal.getEquippedWeapon(Weapon.SlotType.PRIMARY).requiresTarget();
        }

        /// <summary>
        /// Sides are decided only by the FriendlyToPlayer flag: two units match when both flags are
        /// equal, and null never matches.
        /// </summary>
        public bool hasSameTeam(Unit other)
        {
            if (other == null)
            {
                return false;
            }

            if (FriendlyToPlayer == other.FriendlyToPlayer)
            {
                return true;
            }

            return false;
        }

        public bool isPlayerOwned()
        {
            // units placed in map editor can be tied to player, despite not being player controlled
            if (m_mapThing != null && m_mapThing.Friendly)
            {
                return true;
            }

            return m_data.PlayerOwned;
        }

        public override bool isPlayerControlled()
        {
            return m_data.PlayerControlled;
        }

        /// <summary>
        /// Stacks by multiplication, so multiplying by the reciprocal later restores the previous
        /// value.
        /// </summary>
        public void modifyDamageOutput(float damageOutput)
        {
            m_damageOutputModifier *= damageOutput;
        }

        public float getDamageOutputMultiplier()
        {
            return (m_data.DamageOutputMultiplier * m_damageOutputModifier);
        }

        public void modifyCriticalChance(float amount)
        {
            m_criticalFireChanceModifier *= amount;
        }

        public float getCriticalFireChanceModifier()
        {
            return m_criticalFireChanceModifier;
        }

        /// <summary>
        /// Non-positive durations do nothing. Otherwise recovery is scheduled after duration, the
        /// on-stun weapon fires, and the stun animation plays for the same time.
        /// </summary>
        public void onStun(float duration)
        {
            if (duration <= 0.0f)
            {
                return;
            }

            World.addDelayedGameEvent(duration, onStunRecover);
            m_weaponArsenal.fireOnStunWeapon();

            // play the stun animation for the duration of the stun
            playStunAnimation(duration);
        }

        /// <summary>
        /// Plays the stun graphic for the duration and shows the star effect, reusing one that is
        /// still running or creating a new one if it was cancelled.
        /// </summary>
        private void playStunAnimation(float duration)
        {
            // stun graphic
            Animation stunAnim = setAnimation(m_data.StunGraphicName);

            if (stunAnim != null)
            {
                stunAnim.setDuration(duration);
            }

            // star vfx
            if (m_stunVFX == null || m_stunVFX.isCanceled())
            {
                m_stunVFX = AnimationManager.create(m_data.StunFxName, this, 0);

                if (m_stunVFX != null)
                {
                    m_stunVFX.setDuration(duration);

                    // adjust the height of the vfx according to the unit's size
                    if (m_thingData.OverheadOffset != 0)
                    {
                        // The stars are lifted to the head by OverheadOffset minus OffsetZ: an
                        // overhead offset of 80 with OffsetZ 20 raises them by 60.
                        float offset = getData().m_thingData.OverheadOffset;
                        offset -= getData().m_thingData.OffsetZ;
                        m_stunVFX.changeDataOffsetZ(offset);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when no star effect is active, so onDeath, onWorldStart and Dispose can all
        /// call it.
        /// </summary>
        private void onStunRecover()
        {
            if (m_stunVFX != null)
            {
                m_stunVFX.cancel();
                m_stunVFX = null;
            }
        }

        public UnitData getData()
        {
            return m_data;
        }

        public sealed override string getName()
        {
            return m_data.m_name;
        }

        public sealed override bool isUnit()
        {
            return true;
        }

        /// <summary>
        /// Tears the unit down after base cleanup: weapons, stun, grid, attached animations, legs,
        /// aim, the owned weapons and Status. Releasing to the pool comes last, so the instance is
        /// never handed out half-cleaned.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            m_weaponArsenal.cancelAllWeaponCharges();
            m_weaponArsenal.Dispose();
            onStunRecover();
            clearGridRecord();

            // update attached animation
            if (m_attachedAnim != null)
            {
                m_attachedAnim.cancel();
                m_attachedAnim = null;
            }

            if (m_legAnimation != null)
            {
                AnimationManager.releaseCustom(m_legAnimation);
                m_legAnimation = null;
            }

            // cancel aim animation
            if (AimAnimation != null)
            {
                AimAnimation.cancel();
                AimAnimation = null;
            }

            // Setting both to null disposes the weapons this unit had claimed.
            LastWeaponFired = null;
            TriggerLockedWeapon = null;
            Status.reset();

            if (m_pool != null)
            {
                m_pool.Release(this);
            }
        }

        /// <summary>
        /// Starts the phase-in clock at SpawnTime; the graphic, shadow scale-in and rumble all run
        /// for m_phaseInTime seconds.
        /// </summary>
        public void beginPhaseIn()
        {
            SpawnTime = World.getElapsedTime();

            // play phase in graphic
            Animation anim = setAnimation(m_data.PhaseInGraphic);

            if (anim != null)
            {
                anim.setDuration(m_phaseInTime);
                anim.setAngle(m_angle);
            }

            // phase in fx
            AnimationManager.create(m_data.PhaseInFx, this, getLocation(), 0);

            setupHealthDecals();

            // scale in
            if (m_shadowDecal != null)
            {
                // Shadow decals grow from scale 0 to 1 over the phase-in, so the unit seems to
                // materialise.
                m_shadowDecal.setScale(0);
                m_shadowDecal.scaleOverDuration(1, m_phaseInTime);

                if (m_overPitDecal != null)
                {
                    m_overPitDecal.setScale(0);
                    m_overPitDecal.scaleOverDuration(1, m_phaseInTime);
                }
            }

            // assume that we're loading the level if spawn time is 0. don't play sounds
            if (SpawnTime > 0.01f)
            {
                AudioManager.PlayCue3D(m_data.PhaseInSound, this);
            }

            // phase in rumble
            if (m_data.PhaseInRumble > 0.0f)
            {
                // A persistent event calls phaseInRumble every time until isPhasedIn reports true.
                World.addPersistentGameEvent(phaseInRumble, isPhasedIn);
            }
        }

        /// <summary>
        /// The rumble grows with phase-in progress: halfway through with PhaseInRumble 0.8, it
        /// requests 0.4.
        /// </summary>
        private void phaseInRumble()
        {
            PlayerManager.requestRumble(getFractionPhasedIn() * m_data.PhaseInRumble);
        }

        public bool isPhasedIn()
        {
            if (m_phaseInTime == 0)
            {
                return true;
            }

            return World.isTimePast(SpawnTime + m_phaseInTime);
        }

        /// <summary>
        /// Progress from SpawnTime, clamped to 0..1: spawned at 10, now 10.5, phase-in of 2 gives
        /// 0.25.
        /// </summary>
        public float getFractionPhasedIn()
        {
            return Functions.clamp((World.getElapsedTime() - SpawnTime) / m_phaseInTime, 0.0f, 1.0f);
        }

        public void setPlayer(Player player)
        {
            m_player = player;
        }

        public Player getPlayer()
        {
            return m_player;
        }

        /// <summary>
        /// Flyers by data always count as flying; other units count as flying when they are more
        /// than 1 above their resting height (OffsetZ plus the wobble offset).
        /// </summary>
        public override bool isFlying()
        {
            if (m_data.Flyer)
            {
                return true;
            }

            if (m_zLocation > (m_thingData.OffsetZ + m_wobbleZOffset + 1))
            {
                return true;
            }

            return base.isFlying();
        }

        public void addRemoteDetonateProjectile(Projectile projectile)
        {
            m_remoteDetonateProjectiles.Add(projectile);
        }

        /// <summary>
        /// Every recorded projectile is detonated, then the list is cleared, so each one is
        /// triggered only once.
        /// </summary>
        protected void detonateRemoteProjectiles()
        {
            foreach (Projectile projectile in m_remoteDetonateProjectiles)
            {
                projectile.detonate();
            }

            m_remoteDetonateProjectiles.Clear();
        }

        public int getNumRemoteDetonateProjectiles()
        {
            return m_remoteDetonateProjectiles.Count;
        }

        /// <summary>
        /// The 0.2-second attack lock stops the same input that picked up the weapon from firing it
        /// at once.
        /// </summary>
        public virtual void pickupWeaponLoot(string weaponName)
        {
            pickupWeapon(weaponName);

            // Don't shoot weapon immediately after pickup
            Status.disableAttackForDuration(0.2f);
        }

        /// <summary>
        /// The weapon is unlocked in PlayerTechManager before it is retrieved, so a weapon that was
        /// never unlocked can still be picked up; when retrieval returns null nothing happens.
        /// </summary>
        public void pickupWeapon(string weaponName)
        {
            PlayerTechManager.unlockWeapon(weaponName);

            Weapon weapon = PlayerTechManager.retrieveWeapon(weaponName);

            if (weapon == null)
            {
                return;
            }

            pickupWeapon(weapon, weapon.getData().SlotType);
        }

        public void pickupWeapon(Weapon weapon, Weapon.SlotType slot)
        {
            m_weaponArsenal.pickupWeapon(weapon, slot);

            PlayerTechManager.onWeaponPickedUp(weapon.getName());
        }

        public void pickupWeaponDuringLoad(Weapon newWeapon, Weapon.SlotType slot)
        {
            m_weaponArsenal.pickupWeaponDuringLoad(newWeapon, slot);
        }

        public void dropWeapon(Weapon weapon)
        {
            m_weaponArsenal.dropWeapon(weapon);
        }

        public void refillAllWeaponAmmo()
        {
            m_weaponArsenal.refillAllAmmo();
        }

        /// <summary>
        /// Uses a very large amount, so that in effect the ammo is filled to its maximum.
        /// </summary>
        public void refillWeaponAmmo(string weaponName)
        {
            refillWeaponAmmo(weaponName, 999999);
        }

        public bool refillWeaponAmmo(string weaponName, int amount)
        {
            return m_weaponArsenal.refillAmmo(weaponName, amount);
        }

        /// <summary>
        /// Resets play state for a new world while keeping layout data: phase-in is rolled again,
        /// Status, weapons and locomotion inputs reset, and base speed and rotation speed are kept.
        /// </summary>
        public override void onWorldStart()
        {
            base.onWorldStart();

            m_phaseInTime = (float)RandomMath.RandomDouble(m_data.PhaseInTimeMin, m_data.PhaseInTimeMax);
            m_weaponArsenal.onWorldStart();
            Status.reset();

            // thing data
            m_grip = m_thingData.Grip;

            // locomotor data
            m_speedAddition = 0;
            m_speedModifier = 1.0f;
            m_rotationModifier = 1.0f;
            m_moveToLocation = Vector2.Zero;
            m_moving = false;
            LastMoveFrame = 0;
            m_rotating = false;
            LastRotationFrame = 0;
            m_strafe = false;
            m_strafeAngle = 0;
            setDefaultAnimation();
            onStunRecover();
            m_stealth = 0;
            PreviousSpeedFraction = 0.0f;
            ThoughtBubble.clear();

            // idle
            setIdleAnimation(m_data.m_thingData.Graphic);

            LastWeaponFired = null;
            TriggerLockedWeapon = null;
            // A new dictionary, not Clear, so any caller still holding the old one is not
            // affected.
            LastObstacleCollisionTimes = new Dictionary<Obstacle, float>();
            LastLifeStealTime = 0;
            GroundShift = Vector2.Zero;
            LastSupportingTile = null;
            m_timeTillNextBreath = 0;

            AnimationManager.releaseCustom(m_legAnimation);
            m_legAnimation = null;
            ChargeStartTime = -1.0f;

            // The grid range is set to (-1,-1) so the next setLocation registers the unit again.
            m_prevGridStart = new Point(-1, -1);
            m_prevGridEnd = new Point(-1, -1);
        }

        public void setDisableOnHitDuration(float duration)
        {
            m_disableOnHitDuration = duration;
        }

        public void onBlock()
        {
            m_weaponArsenal.fireOnBlockWeapon();
        }

        public void onRangedBlock()
        {
            m_weaponArsenal.fireOnRangedBlockWeapon();
        }

        public void onCounter(double angle)
        {
            m_weaponArsenal.fireOnCounterWeapon(angle);
        }

        public void onRangedCounter()
        {
            m_weaponArsenal.fireOnRangedCounterWeapon();
        }

        public void disableInput()
        {
            m_allowInput = false;
            setGoalAngle(m_angle);      // clear out any residual goal angles
        }

        public void enableInput()
        {
            m_allowInput = true;
        }

        public bool isInputEnabled()
        {
            return m_allowInput;
        }

        /// <summary>
        /// Applies the first upgrade with this name; a name that no upgrade uses does nothing.
        /// </summary>
        public void applyUpgrade(string name)
        {
            foreach (UpgradeData data in m_data.Upgrades)
            {
                if (data.m_name == name)
                {
                    applyUpgrade(data);
                    return;
                }
            }
        }

        /// <summary>
        /// Sets a property by name through reflection on both the thing data and the unit data. The
        /// value is passed as a string, so only string properties accept it, and SetValue throws
        /// for other types.
        /// </summary>
        public void setProperty(string name, string value)
        {
            // apply to all data
            PropertyInfo thingDataProp = m_thingData.GetType().GetProperty(name);
            if (thingDataProp != null)
            {
                thingDataProp.SetValue(m_thingData, value, null);
            }
        
            PropertyInfo unitDataProp = m_data.GetType().GetProperty(name);
            if (unitDataProp != null)
            {
                unitDataProp.SetValue(m_data, value, null);
            }
        }

        /// <summary>
        /// Changes one life-data attribute, then rebuilds life from the data while keeping
        /// invulnerability and keeping a dead unit at zero health. Attribute types without a case
        /// throw.
        /// </summary>
        private void applyLifeDataUpgrade(UpgradeData.Rank.Change change)
        {
            switch (change.m_type)
            {
                // life data
                case AttributeType.Health:
                    m_lifeData.Health = (short)UpgradeData.Rank.Change.applyUpgrade(m_lifeData.Health, change);
                    break;
                case AttributeType.HealthRegen:
                    m_lifeData.HealthRegen = UpgradeData.Rank.Change.applyUpgrade(m_lifeData.HealthRegen, change);
                    break;
                case AttributeType.HealthRegenInterval:
                    m_lifeData.HealthRegenInterval = UpgradeData.Rank.Change.applyUpgrade(m_lifeData.HealthRegenInterval, change);
                    break;
                case AttributeType.MaxLives:
                    m_lifeData.MaxLives = (short)UpgradeData.Rank.Change.applyUpgrade(m_lifeData.MaxLives, change);
                    break;
                case AttributeType.Reflection:
                    m_lifeData.Reflection = UpgradeData.Rank.Change.applyUpgrade(m_lifeData.Reflection, change);
                    break;
                case AttributeType.ReflectionChance:
                    m_lifeData.ReflectionChance = UpgradeData.Rank.Change.applyUpgrade(m_lifeData.ReflectionChance, change);
                    break;
                case AttributeType.Armor:
                    m_lifeData.Armor = UpgradeData.Rank.Change.applyUpgrade(m_lifeData.Armor, change);
                    break;
                case AttributeType.ArmorCoverage:
                    m_lifeData.ArmorCoverage = UpgradeData.Rank.Change.applyUpgrade(m_lifeData.ArmorCoverage, change);
                    break;
                case AttributeType.LastStandHealth:
                    m_lifeData.LastStandHealth = (short)UpgradeData.Rank.Change.applyUpgrade(m_lifeData.LastStandHealth, change);
                    break;
                case AttributeType.MoneyDropMultiplier:
                    m_lifeData.MoneyDropMultiplier = UpgradeData.Rank.Change.applyUpgrade(m_lifeData.MoneyDropMultiplier, change);
                    break;
                case AttributeType.AmmoDropMultiplier:
                    m_lifeData.AmmoDropMultiplier = UpgradeData.Rank.Change.applyUpgrade(m_lifeData.AmmoDropMultiplier, change);
                    break;
                default:
                    {
                        throw new ApplicationException("Unknown life data upgrade: " + change.m_type);
                    }
            }

            bool invuln = m_invulnerable;
            bool prevDead = isDead();

            initLife(m_data.m_lifeData);

            m_invulnerable = invuln;

            if (prevDead)
            {
                m_health = 0;
            }

            // update health decals
            if (m_healthMeter != null)
            {
                m_healthMeter.onHealed();
            }
        }

        /// <summary>
        /// Changes one unit-data attribute and then calls setupSpeed, so every unit-data upgrade
        /// also rerolls the speed variance.
        /// </summary>
        private void applyUnitDataUpgrade(UpgradeData.Rank.Change change)
        {
            switch (change.m_type)
            {
                // unit data
                case AttributeType.DamageOutputMultiplier:
                    m_data.DamageOutputMultiplier = UpgradeData.Rank.Change.applyUpgrade(m_data.DamageOutputMultiplier, change);
                    break;
                case AttributeType.LootMagnetism:
                    m_data.LootMagnetism = UpgradeData.Rank.Change.applyUpgrade(m_data.LootMagnetism, change);
                    break;
                case AttributeType.LifeSteal:
                    m_data.LifeSteal = UpgradeData.Rank.Change.applyUpgrade(m_data.LifeSteal, change);
                    break;
                case AttributeType.ScoreValue:
                    m_data.ScoreValue = UpgradeData.Rank.Change.applyUpgrade(m_data.ScoreValue, change);
                    break;
                case AttributeType.CritAddition:
                    m_data.CritAddition = UpgradeData.Rank.Change.applyUpgrade(m_data.CritAddition, change);
                    break;
                case AttributeType.FullHealthCritAddition:
                    m_data.FullHealthCritAddition = UpgradeData.Rank.Change.applyUpgrade(m_data.FullHealthCritAddition, change);
                    break;
                case AttributeType.GuranteeCritHealthFraction:
                    m_data.GuranteeCritHealthFraction = UpgradeData.Rank.Change.applyUpgrade(m_data.GuranteeCritHealthFraction, change);
                    break;
                case AttributeType.ObstacleDamageMultiplier:
                    m_data.ObstacleDamageMultiplier = UpgradeData.Rank.Change.applyUpgrade(m_data.ObstacleDamageMultiplier, change);
                    break;
                case AttributeType.ScoreValueMultiplier:
                    m_data.ScoreValueMultiplier = UpgradeData.Rank.Change.applyUpgrade(m_data.ScoreValueMultiplier, change);
                    break;
                case AttributeType.OnDeathWeapon:
                    m_data.OnDeathWeapon = UpgradeData.Rank.Change.applyUpgrade(m_data.OnDeathWeapon, change);
                    break;
                case AttributeType.Speed:
                    m_data.Speed = UpgradeData.Rank.Change.applyUpgrade(m_data.Speed, change);
                    break;
                case AttributeType.RotationSpeed:
                    m_data.RotationSpeed = UpgradeData.Rank.Change.applyUpgrade(m_data.RotationSpeed, change);
                    break;
                case AttributeType.OnHitWeapon:
                    m_data.OnHitWeapon = UpgradeData.Rank.Change.applyUpgrade(m_data.OnHitWeapon, change);
                    break;
                case AttributeType.CollisionWeapon:
                    m_data.CollisionWeapon = UpgradeData.Rank.Change.applyUpgrade(m_data.CollisionWeapon, change);
                    break;
                case AttributeType.OnKillWeapon:
                    m_data.OnKillWeapon = UpgradeData.Rank.Change.applyUpgrade(m_data.OnKillWeapon, change);
                    break;
                case AttributeType.ImmuneToStun:
                    m_data.ImmuneToStun = UpgradeData.Rank.Change.applyUpgrade(m_data.ImmuneToStun, change);
                    break;
                case AttributeType.PickupWeapon:
                    m_data.PickupWeapon = UpgradeData.Rank.Change.applyUpgrade(m_data.PickupWeapon, change);
                    break;
                default:
                    {
                        throw new ApplicationException("Unknown unit data upgrade: " + change.m_type);
                    }
            }

            setupSpeed();
        }

        /// <summary>
        /// Covers only the four thing-data attributes listed; anything else throws.
        /// </summary>
        private void applyThingDataUpgrade(UpgradeData.Rank.Change change)
        {
            switch (change.m_type)
            {
                // thing data
                case AttributeType.FallDamageFraction:
                    m_thingData.FallDamageFraction = UpgradeData.Rank.Change.applyUpgrade(m_thingData.FallDamageFraction, change);
                    break;
                case AttributeType.FlyingGraphic:
                    m_thingData.FlyingGraphic = UpgradeData.Rank.Change.applyUpgrade(m_thingData.FlyingGraphic, change);
                    break;
                case AttributeType.TouchdownRumbleIntensity:
                    m_thingData.TouchdownRumbleIntensity = UpgradeData.Rank.Change.applyUpgrade(m_thingData.TouchdownRumbleIntensity, change);
                    break;
                case AttributeType.TouchdownRumbleDuration:
                    m_thingData.TouchdownRumbleDuration = UpgradeData.Rank.Change.applyUpgrade(m_thingData.TouchdownRumbleDuration, change);
                    break;
                default:
                    {
                        throw new ApplicationException("Unknown thing data upgrade: " + change.m_type);
                    }
            }
        }

        /// <summary>
        /// Applies only the changes of the first rank; an upgrade with no ranks does nothing. Each
        /// change goes to the life, unit or thing handler, and an unknown type throws, so later
        /// changes in the rank are not applied.
        /// </summary>
        private void applyUpgrade(UpgradeData data)
        {
            if (data.m_ranks.Count == 0)
            {
                return;
            }

            foreach (UpgradeData.Rank.Change change in data.m_ranks[0].m_changes)
            {
                switch (change.m_type)
                {
                    // life data
                    case AttributeType.Health:
                    case AttributeType.HealthRegen:
                    case AttributeType.HealthRegenInterval:
                    case AttributeType.MaxLives:
                    case AttributeType.Reflection:
                    case AttributeType.ReflectionChance:
                    case AttributeType.Armor:
                    case AttributeType.ArmorCoverage:
                    case AttributeType.LastStandHealth:
                    case AttributeType.MoneyDropMultiplier:
                    case AttributeType.AmmoDropMultiplier:
                        applyLifeDataUpgrade(change);
                        break;

                    // unit data
                    case AttributeType.Speed:
                    case AttributeType.RotationSpeed:
                    case AttributeType.OnDeathWeapon:
                    case AttributeType.CollisionWeapon:
                    case AttributeType.OnHitWeapon:
                    case AttributeType.OnKillWeapon:
                    case AttributeType.ImmuneToStun:
                    case AttributeType.DamageOutputMultiplier:
                    case AttributeType.LootMagnetism:
                    case AttributeType.LifeSteal:
                    case AttributeType.ScoreValue:
                    case AttributeType.CritAddition:
                    case AttributeType.FullHealthCritAddition:
                    case AttributeType.GuranteeCritHealthFraction:
                    case AttributeType.ObstacleDamageMultiplier:
                    case AttributeType.ScoreValueMultiplier:
                    case AttributeType.PickupWeapon:
                        applyUnitDataUpgrade(change);
                        break;

                    // thing data
                    case AttributeType.FallDamageFraction:
                    case AttributeType.FlyingGraphic:
                    case AttributeType.TouchdownRumbleIntensity:
                    case AttributeType.TouchdownRumbleDuration:
                        applyThingDataUpgrade(change);
                        break;
                    default:
                        {
                            throw new ApplicationException("Unknown unit upgrade type: " + change.m_type);
                        }
                }
            }
        }

        /// <summary>
        /// Looks up a property with the attribute's name on the unit data first, then on the life
        /// data, converts it to float, and returns 0 when neither has it.
        /// </summary>
        public float getValue(AttributeType attribute)
        {
            PropertyInfo unitDataProp = m_data.GetType().GetProperty(attribute.ToString());
            if (unitDataProp != null)
            {
                return Convert.ToSingle(unitDataProp.GetValue(m_data, null));
            }

            PropertyInfo lifeDataProp = m_lifeData.GetType().GetProperty(attribute.ToString());
            if (lifeDataProp != null)
            {
                return Convert.ToSingle(lifeDataProp.GetValue(m_lifeData, null));
            }

            return 0;
        }

        public void onWeaponChargeComplete()
        {
            m_animation.onWeaponChargeComplete();
        }

        /// <summary>
        /// Attached animations start at the unit's current angle and follow it afterwards.
        /// </summary>
        public sealed override void onAnimationAttached(Animation anim)
        {
            anim.setAngle(m_angle);
            anim.attachToUnit(this);
        }

        /// <summary>
        /// The guard makes repeated calls do nothing. The trigger lock is released, decals and the
        /// health meter are hidden, and the unit is pushed forward so it streaks away: a speed of
        /// 200 gives a force of 600.
        /// </summary>
        public override void fallIntoBottomlessPit()
        {
            if (InBottomlessPit)
            {
                return;
            }

            TriggerLockedWeapon = null;

            // begin fade out shadow
            if (m_shadowDecal != null)
            {
                m_shadowDecal.fadeOutOverDuration(0.1f);
            }

            if (m_overPitDecal != null)
            {
                m_overPitDecal.fadeOutOverDuration(0.1f);
            }

            if (m_healthMeter != null)
            {
                m_healthMeter.hide();
            }

            base.fallIntoBottomlessPit();

            // apply a force to speedline this unit away
            applyForce(m_angle, m_speed * 2.5f + 100, 0);
        }

        /// <summary>
        /// Must be called each frame while charging: the start stays from the first call, and
        /// duration and last time are refreshed every time.
        /// </summary>
        public void charge(float duration)
        {
            if (ChargeStartTime < 0.0f)
            {
                ChargeStartTime = World.getElapsedTime();
            }

            ChargeDuration = duration;
            LastChargeTime = World.getElapsedTime();
        }

        /// <summary>
        /// Zero when there is no charge or no duration; otherwise the elapsed fraction clamped to
        /// 0..1, so started at 5, now 5.5, duration 2 gives 0.25.
        /// </summary>
        public float getChargeFraction()
        {
            if (ChargeDuration <= 0.0f || ChargeStartTime < 0)
            {
                return 0;
            }

            return MathHelper.Clamp((World.getElapsedTime() - ChargeStartTime) / ChargeDuration, 0.0f, 1.0f);
        }

        public override void runScriptAction(ScriptAction script)
        {
            switch (script.m_action)
            {
                case ScriptAction.Action.SetIdleAnimation:

                    // Only the first target name is used, and it changes only the idle data (see
                    // setIdleAnimation(string)).
                    string animationToSwitchTo = script.TargetNames[0];
                    setIdleAnimation(animationToSwitchTo);
                    break;

                case ScriptAction.Action.EnableAttackAI:
                    AI.enableAttackAI(m_data, m_map);
                    break;

                case ScriptAction.Action.EnableMoveAI:
                    AI.enableMoveAI(m_data, m_map);
                    break;

                case ScriptAction.Action.DisableAttackAI:
                    AI.disableAttackAI();
                    break;

                case ScriptAction.Action.DisableMoveAI:
                    AI.disableMoveAI();
                    break;

                case ScriptAction.Action.SetGoalAngle:
                    
                    setGoalAngle(script.Angle);
                    break;

                case ScriptAction.Action.AngleTowardTarget:

                    // The target is the first player unit or a map thing by id; a missing target
                    // or the unit itself leaves the goal angle as it was.
                    Thing target = null;
                    if (script.UsePlayerUnit)
                    {
                        target = PlayerManager.getFirstPlayerUnit();
                    }
                    else
                    {
                        target = World.getActiveMapThing(script.getFirstTargetId());
                    }

                    if (this != target && target != null)
                    {
                        double angle = Functions.getAngle(this, target);
                        setGoalAngle(angle);
                    }

                    break;

                case ScriptAction.Action.PutDownGently:
                    
                    // Puts the unit on the ground with gravity on and returns it to idle.
                    m_zLocation = 0;
                    IgnoreGravity = false;
                    setIdleAnimation();
                    break;
            }

            // The base handler always runs after the unit-specific cases, including actions
            // handled above.
            base.runScriptAction(script);
        }

        /// <summary>
        /// The spawner's id links this unit to KillSpawnsOnDeath, and its group names are added
        /// without removing duplicates.
        /// </summary>
        public void setSpawner(Unit spawner)
        {
            SpawnedBy = spawner.Id;
            m_groupNames.AddList(spawner.m_groupNames);
        }

        /// <summary>
        /// Only map-placed units join groups here; dynamic units ignore the call, and a name is
        /// added to the local list only once.
        /// </summary>
        public sealed override void addToGroup(string groupName)
        {
            if (m_mapThing != null)
            {
                m_mapThing.addToGroup(groupName);

                if (groupName != null && !m_groupNames.Contains(groupName))
                {
                    m_groupNames.Add(groupName);
                }
            }
        }

        public sealed override void removeFromGroup(string groupName)
        {
            base.removeFromGroup(groupName);
            m_groupNames.Remove(groupName);
        }

        public sealed override bool hasGroupName(string name)
        {
            return m_groupNames.Contains(name);
        }

        /// <summary>
        /// True when any of the names matches; a null list is false.
        /// </summary>
        public sealed override bool hasGroupName(List<string> names)
        {
            if (names == null)
            {
                return false;
            }

            foreach (string name in names)
            {
                if (hasGroupName(name))
                {
                    return true;
                }
            }

            return false;
        }

        public sealed override string getFirstGroupName()
        {
            if (m_groupNames.Count > 0)
            {
                return m_groupNames[0];
            }

            return null;
        }

        /// <summary>
        /// Returns the live list, so anything a caller changes in it changes this unit's
        /// membership.
        /// </summary>
        public sealed override List<string> getGroupNames()
        {
            return m_groupNames;
        }

        public double getAnimationFrameAngle()
        {
            if (m_animation == null)
            {
                return 0;
            }

            return m_animation.getFrameAngle();
        }

        /// <summary>
        /// Marks the unit as the player's ally and shows the friendly effect over its head when the
        /// data gives an overhead offset.
        /// </summary>
        public void onFriendlyToPlayer()
        {
            FriendlyToPlayer = true;
            m_friendlyFx = AnimationManager.create(m_data.FriendlyFx, this, 0);

            // raise the friendly sprite to the top of the unit
            if (m_friendlyFx != null && m_thingData.OverheadOffset != 0)
            {
                m_friendlyFx.changeDataOffsetZ(m_thingData.OverheadOffset);
            }
        }

        public void onUnfriendlyToPlayer()
        {
            FriendlyToPlayer = false;

            if (m_friendlyFx != null)
            {
                m_friendlyFx.cancel();
                m_friendlyFx = null;
            }
        }

        public void allowWeapons(List<string> weaponNames)
        {
            m_weaponArsenal.allowWeapons(weaponNames);
        }

        public void disallowWeapons(List<string> weaponNames)
        {
            m_weaponArsenal.disallowWeapons(weaponNames);
        }

        public void destroyWeapon(string weaponName)
        {
            m_weaponArsenal.removeWeapon(weaponName);
        }

        /// <summary>
        /// Also updates the target AI's search range, so the two values stay equal.
        /// </summary>
        public void setVisionRange(float range)
        {
            m_data.VisionRange = range;
            TargetAI ai = AI.getTargetAI();

            if (ai != null)
            {
                ai.setSearchRange(range);
            }
        }

        public void removeXp()
        {
            m_data.ScoreValue = 0;
        }

        /// <summary>
        /// Only units with a target AI move. The AI targets the location, and a triggered event
        /// clears that target once isInRangeOfTarget holds, which means once the unit is within its
        /// weapon's maximum range.
        /// </summary>
        public sealed override void moveTo(Vector2 destination, float duration)
        {
            TargetAI ai = AI.getTargetAI();

            if (ai != null)
            {
                // clear existing assignments
                ai.clearTarget();

                // set new assignment
                ai.setTarget(destination);

                // queue up behavior: clear target when destination is reached
                World.addTriggeredGameEvent(isInRangeOfTarget, ai.clearTarget);
                TetherLocation = destination;
            }
        }

        public float getHealthMeterFraction()
        {
            return m_healthMeter.getFraction();
        }

        protected override void onLastStand()
        {
            m_weaponArsenal.fireLastStandWeapon(getAngle());
        }

        /// <summary>
        /// Releases the locked weapon and cancels charges and queued fire requests, leaving the
        /// unit idle in combat.
        /// </summary>
        public void cancelWeaponActivity()
        {
            TriggerLockedWeapon = null;

            m_weaponArsenal.cancelAllWeaponCharges();
            m_weaponArsenal.cancelAllFireRequests();
        }

        /// <summary>
        /// Marked Conditional on DEBUG, so calls to it are removed from release builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void validateStatus()
        {
            // only for the player
            if (!isPlayerControlled())
            {
                return;
            }

            Status.hasEffect();
        }

        // locomoter
        protected double m_rotationSpeed;
        protected float m_speedModifier = 1.0f;
        protected float m_rotationModifier = 1.0f;
        protected float m_speed;
        protected float m_speedFraction;
        protected float m_speedAddition;
        protected bool m_moving;
        protected bool m_rotating;
        protected Vector2 m_moveToLocation = Vector2.Zero;
        protected bool m_strafe;
        protected double m_strafeAngle;
        /// <summary>
        /// Counts consecutive frames without solid ground; applyShift drops the unit into the pit
        /// on the third.
        /// </summary>
        private int m_unsupportedFrames;
        public Vector2 PrevLocation { get; private set; }
        public int LastMoveFrame { get; private set; }
        public int LastRotationFrame { get; private set; }

        public Vector2 GroundShift { get; private set; }
        protected TerrainTile LastSupportingTile { get; private set; }         // previous terrain tile that unit was on
        /// <summary>
        /// World time of the last collision with each obstacle, used to apply each obstacle's
        /// MinCollisionInterval cooldown.
        /// </summary>
        private Dictionary<Obstacle, float> LastObstacleCollisionTimes { get; set; }
        public float PreviousSpeedFraction { get; protected set; }            // speed fraction on the previous frame (prior to moving on this frame)     
        private double m_goalAngle;
        private double m_wobbleAngle;
        private Vector2 m_wobbleOffset;
        private float m_wobbleZOffset;
        /// <summary>
        /// The wobble moves the height up and down between plus and minus WobbleDistance; this flag
        /// gives the current direction.
        /// </summary>
        private bool m_wobbleZIncreasing = true;

        private void locomotorDefaults()
        {
            // only reset vars that need to be reset after world start, else you'll erase important layout data for a new world

            m_speed = 0;
            m_speedFraction = 0;
            m_speedModifier = 1.0f;
            m_speedAddition = 0;
            m_rotationSpeed = 0;
            m_rotationModifier = 1.0f;

            m_moveToLocation = Vector2.Zero;
            m_moving = false;
            LastMoveFrame = 0;
            m_rotating = false;
            LastRotationFrame = 0;
            m_strafe = false;
            m_strafeAngle = 0;
            m_unsupportedFrames = 0;
            m_goalAngle = 0;
            GroundShift = Vector2.Zero;
            LastSupportingTile = null;
            PreviousSpeedFraction = 0;

            // wobble
            m_wobbleAngle = 0;
            m_wobbleOffset = new Vector2(0, 0);
            m_wobbleZOffset = 0;
            m_wobbleZIncreasing = true;
        }

        public void moveInput(Vector2 location)
        {
            moveInput(location, 1.0f);
        }

        /// <summary>
        /// Aims at a point: the goal angle changes only when the unit is not already there, and
        /// strafing is turned off.
        /// </summary>
        public void moveInput(Vector2 location, float speedFraction)
        {
            m_moveToLocation = location;
            m_speedFraction = speedFraction;

            if (m_location != m_moveToLocation)
            {
                double angle = Functions.getAngle(m_location, m_moveToLocation);
                setGoalAngle(angle);
            }

            m_strafe = false;
            m_strafeAngle = 0;
        }

        /// <summary>
        /// Moves the unit at a specified location
        /// strafe - true for the unit to strafe while keeping head straight, false for the unit to face the location while moving
        /// </summary>
        /// <param name="location"></param>
        /// <param name="strafe"></param>
        public void moveInput(Vector2 location, float speedFraction, bool strafe)
        {
            m_moveToLocation = location;
            m_speedFraction = speedFraction;
            double angle = Functions.getAngle(m_location, m_moveToLocation);

            m_strafe = strafe;

            if (m_strafe)
            {
                m_strafeAngle = angle;
            }
            else
            {
                // if non-zero move request, rotate
                if (speedFraction > 0)
                {
                    rotateInput(angle);
                }                
            }
        }

        public void rotateInput(double angle)
        {
            this.setGoalAngle(angle);
        }

        /// <summary>
        /// Moves the unit at a specified angle
        /// </summary>
        /// <param name="angle"></param>
        public void moveInput(double angle, float speedFraction, bool strafe)
        {
            m_moveToLocation = Vector2.Zero;
            m_speedFraction = speedFraction;

            if (Status.getEffect("RollRotation") != null)
            {
                m_speedFraction = 0;
            }

            m_strafe = strafe;

            if (m_strafe)
            {
                m_strafeAngle = angle;
            }
            else
            {
                // if non-zero move request, rotate
                if (speedFraction > 0)
                {
                    rotateInput(angle);
                }
            }
        }

        /// <summary>
        /// Stops the unit from moving
        /// </summary>
        public virtual void stopMoving()
        {
            m_moveToLocation = m_location;
            m_speedFraction = 0;
        }

        public override void stop()
        {
            stopMoving();
            AI.clearTarget();
            m_weaponArsenal.cancelAllWeaponCharges();
        }

        protected virtual void onEpsilonMovement()
        {
        }

        /// <summary>
        /// Returns true if at desired destination
        /// </summary>
        /// <param name="ticksPerSecond"></param>
        protected bool updateMovement(float ticksPerSecond)
        {
            // movement
            m_moving = false;

            rotate(ticksPerSecond);
            updateWobble(ticksPerSecond);

            Vector2 destination = calcDestination(ticksPerSecond);

            // reset unit
            PreviousSpeedFraction = m_speedFraction;
            // Cleared after the destination is computed; PreviousSpeedFraction keeps the value for
            // code that reads last frame's input.
            m_speedFraction = 0;

            if (InBottomlessPit)
            {
                // by default, a falling unit can't control where it falls, so ignore all collisions and fall in a straight line
                setLocation(destination);
                return false;
            }

            PrevLocation = m_location;

            // apply movement
            if (destination != Vector2.Zero && destination != m_location)
            {
                // god mode nullifies collisions when moving
                if (ConfigOptions.GodMode && isPlayerControlled())
                {
                    // just set new location - skip all collision calculations
                    setLocation(destination);
                    m_moving = true;
                    GroundShift = Vector2.Zero;
                    return true;
                }

                // Collision motion excludes GroundShift, so being carried by the ground is not
                // treated as the unit's own push into obstacles.
                Vector2 motion = Vector2.Subtract(destination, (m_location + GroundShift));

                applyShift(destination, motion);

                // if we didn't actually move (or moved a tiny difference), kill movement so we're not stuttering
                if (Vector2.Subtract(m_location, PrevLocation + GroundShift).LengthSquared() > 0.1f)
                {
                    m_moving = true;
                }
                else
                {
                    onEpsilonMovement();
                }

                // The ground shift is used once; groundShift must set it again for the next frame.
                GroundShift = Vector2.Zero;
                return false;
            }

            GroundShift = Vector2.Zero;
            return true;
        }

        /// <summary>
        /// At or below resting height (OffsetZ plus wobble plus 1) gravity is skipped unless the
        /// unit is in a pit, so wobbling units float.
        /// </summary>
        protected override void updateGravity(float ticksPerSecond)
        {
            if (!InBottomlessPit && m_zLocation <= (m_thingData.OffsetZ + m_wobbleZOffset + 1))     // magic number: 1
            {
                return;
            }

            base.updateGravity(ticksPerSecond);
        }

        /// <summary>
        /// The touchdown weapon fires outside pits, either always or only when the named animation
        /// is playing.
        /// </summary>
        public override void onTouchdown(float fallSpeed)
        {
            base.onTouchdown(fallSpeed);

            if (!InBottomlessPit)
            {
                if (m_data.AnimToFireTouchdownWeapon == null || m_data.AnimToFireTouchdownWeapon == m_animation.getName())
                {
                    m_weaponArsenal.fireOnTouchdownWeapon();
                }                
            }
        }

        /// <summary>
        /// Builds the next position. It steps toward the target or facing, snaps to the target when
        /// it is within one step, and reverts when terrain is invalid for units that must stay on
        /// terrain. Physics and ground shift are added at the end.
        /// </summary>
        private Vector2 calcDestination(float ticksPerSecond)
        {
            Vector2 start = m_location;
            Vector2 destination = start;

            float speed = getSpeed();

            // what destination are we aiming for?
            if (speed > 0)
            {
                double distSqr = double.MaxValue;

                if (m_moveToLocation != Vector2.Zero)
                {
                    distSqr = Functions.distanceSqrd(m_location, m_moveToLocation);
                }

                float distance = ticksPerSecond * speed;

                // With speed 100 and 0.016 s the step is 1.6, so a target 1.0 away is snapped to
                // exactly, which is what lets isAtDestination use exact equality.
                if (distSqr < Functions.sqr(distance))
                {
                    // just set it equal to moveToLocation - we're at the destination
                    destination = m_moveToLocation;
                }
                else
                {
                    if (!m_strafe)
                    {
                        // Non-strafing movement follows m_direction; strafing follows the strafe
                        // angle instead.
                        Vector2 shift = Vector2.Multiply(m_direction, distance);
                        destination = Vector2.Add(destination, shift);                        
                    }
                    else
                    {
                        destination = Functions.shift(destination, m_strafeAngle, distance);
                    }
                }
            }

            // NPCs - are they stuck on a pathfinding node or doesn't work because they have to make a hard turn?
            // if so, stop
            MoveAI move = AI.getMoveAI();

            if (move != null)
            {
                if (move.getData().StayOnTerrain)
                {
                    // Friends are ignored and units and obstacles are skipped, so only terrain can
                    // revert the step; the AI is told, and the spot is marked illegal.
                    if (isDestinationValid(destination, true, false, false, GridManager.CheckType.BOUNDING, GridManager.CheckType.POLYGON) == DestinationStatus.INVALID_TERRAIN)
                    {
                        AI.onDestinationInvalid();
                        move.markIllegalLocation(destination);
                        destination = start;
                    }
                }

                if (speed > 0 && !canMakeTurn(m_location, m_moveToLocation, m_angle, getRotationSpeed(), speed))
                {
                    AI.onCannontMakeTurn();
                }
            }

            // add physics
            Vector2 physicsShift = getPhysicsShift(ticksPerSecond);
            // Physics and ground shift are added after the terrain revert, so knockback and moving
            // ground still apply when the step itself was rejected.
            destination = Vector2.Add(destination, physicsShift);

            // add ground shift
            destination = Vector2.Add(destination, GroundShift);

            return destination;
        }

        /// <summary>
        /// The minimum distance is how far the unit travels while turning 180°. Beyond it, any turn
        /// is possible; closer, the needed turn compared with a quarter circle must stay below
        /// distance divided by minimum. With rotation π rad/s and speed 100 the minimum is 100; at
        /// 50 away, a π/8 turn passes and a π/2 turn fails.
        /// </summary>
        private static bool canMakeTurn(Vector2 location, Vector2 destination, double angle, double rotationSpeed, float speed)
        {
            // if we're already at our destination, this check is redundant
            if (location == destination)
            {
                return true;
            }

            // if destination is too close to unit, tying up movement AI behavior, allow it to proceed and turn on the spot if it needs to
            double minDistance = ((Math.PI / rotationSpeed) * speed);
            double dist = Vector2.Distance(location, destination);

            if (dist > minDistance)
            {
                return true;
            }

            // unit has to rotate on the spot. is it turning more than 90 degrees, or is the destination close?
            double destAngle = Functions.getAngle(location, destination);
            double turnDistance = Functions.arcDistance(angle, destAngle);

            double epsilon = (dist / minDistance);

            // compare turn distance with epsilon. e.g. if turn distance is close to epsilon (close to 90 degree turn), return false
            if (turnDistance / (Math.PI / 2.0) < epsilon)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For obstacles that stop units, the collision is applied along the push-out direction,
        /// players lose all velocity and NPCs half. Damage, knockback, sound and effects then apply
        /// at most once per MinCollisionInterval per obstacle, and the time is recorded even when
        /// the collision is silent.
        /// </summary>
        private LifeStatus onObstacleCollision(Obstacle obstacle, Vector2 destination, Vector2 translation)
        {
            if (obstacle.stopsUnits())
            {
                if (translation != Vector2.Zero)
                {
                    float angle = (float)Functions.getAngle(Vector2.Zero, translation);
                    applyPhysicsCollision(angle);                    
                }
                
                // player: bounce (just slowly)
                if (isPlayerControlled())
                {
                    m_velocity = Vector2.Multiply(m_velocity, 0f);
                }
                // NPC: just a thud, hardly any velocity loss
                else
                {
                    m_velocity = Vector2.Multiply(m_velocity, 0.5f);
                }

                Status.clearOnCollisionEffects();
            }

            // are we in the cooldown window?
            float lastCollisionTime;

            // Inside an obstacle's cooldown window the collision effects are skipped, and the
            // recorded time is left alone.
            if (LastObstacleCollisionTimes.TryGetValue(obstacle, out lastCollisionTime) &&
                !World.isTimePast(lastCollisionTime + obstacle.Data.MinCollisionInterval))
            {
                return LifeStatus.ALIVE;
            }

            // apply collision effects
            if (!m_data.SilentObstacleCollision)
            {
                if (obstacle.Data.CollisionDamage > 0)
                {
                    takeDamage(obstacle.Data.CollisionDamage);
                }

                if (obstacle.Data.CollisionKnockback > 0)
                {
                    double knockbackAngle = Functions.getAngle(obstacle, this);
                    applyForce(knockbackAngle, (float)obstacle.Data.CollisionKnockback, 0);
                }

                AudioManager.PlayCue3D(obstacle.Data.CollisionSound, obstacle);
                obstacle.setAnimation(obstacle.Data.CollisionGraphic);
                Vector2 location = getLocation();
                Animation animation = AnimationManager.create(obstacle.Data.CollisionFx, location, m_angle + Math.PI);

                if (animation != null)
                {
                    animation.shiftZLocation(m_thingData.OverheadOffset / 2);
                }

                if (obstacle.Data.DieOnCollision)
                {
                    obstacle.destroy();
                }
            }

            LastObstacleCollisionTimes[obstacle] = World.getElapsedTime();
            return LifeStatus.ALIVE;
        }

        /// <summary>
        /// The unit that was hit fires its collision weapon back toward this one. Players stop
        /// dead; NPCs split their relative velocity, so this unit at (10,0) hitting a still unit
        /// gives it (5,0) and keeps (5,0).
        /// </summary>
        private LifeStatus onUnitCollision(Unit unit, Vector2 destination)
        {
            Status.clearOnCollisionEffects();

            // on-collision weapon
            unit.fireCollisionWeapon(m_angle + Math.PI);

            // we ran into an immovable object - destroy kinetic energy
            if (isPlayerControlled())
            {
                m_velocity = Vector2.Multiply(m_velocity, 0f);
                return LifeStatus.ALIVE;
            }

            // NOTE (FOR NPCs): it's impossible to compute true resting velocity in most scenarios. This is a
            // psuedo-psychics approximation modeled around a bumper head tap or a square body check between two NPCs

            // however, if both units are moving in the same direction (e.g. two NPCs charging toward a player) then there will
            // be no velocity added
            Vector2 deltaVelocity = Vector2.Subtract(m_velocity, unit.getVelocity());

            // epsilon burnoff
            if (Math.Abs(deltaVelocity.X) < .0001f)
            {
                deltaVelocity.X = 0;
            }

            if (Math.Abs(deltaVelocity.Y) < .0001f)
            {
                deltaVelocity.Y = 0;
            }

            if (deltaVelocity.LengthSquared() > .01f)
            {
                // apply the force evenly to both units
                Vector2 force1 = Vector2.Multiply(deltaVelocity, .5f);
                unit.applyForce(force1);

                // apply the opposing force to this unit
                Vector2 force2 = Vector2.Multiply(deltaVelocity, .5f);
                m_velocity = Vector2.Subtract(m_velocity, force2);
            }

            return LifeStatus.ALIVE;
        }

        /// <summary>
        /// Resolves one step against the grid. It notifies the AI of blocked moves, handles pit
        /// falls, tracks the supporting tile, updates the shadow decals, runs collision handlers,
        /// and then pushes the unit out by the minimum translation, committing with setLocation.
        /// </summary>
        private void applyShift(Vector2 destination, Vector2 amount)
        {
            // detying point
            Rectangle area = getArea(destination);
            Area geometry = getGeometry();
            Vector2 deltaMovement = destination - (m_location + GroundShift);

            using (GridManager.CollisionParameters collideParams = GridManager.CollisionParameters.create())
            {
                collideParams.ObstacleCheck = GridManager.CheckType.POLYGON;
                collideParams.UnitCheck = GridManager.CheckType.POLYGON;
                collideParams.BoundBox = area;
                collideParams.Polygon = geometry.getPolygon();
                collideParams.Motion = deltaMovement;
                collideParams.CheckObstacles = m_data.CollideWithObstacles;
                collideParams.MinimumZ = getZLocation();
                collideParams.CheckUnits = m_data.CollideWithUnits && getZLocation() < 150.0f;
                collideParams.CheckTerrain = !isFlying() || m_data.CheckShadow;
                collideParams.TerrainCheck = isFlying() ? GridManager.CheckType.BOUNDING : GridManager.CheckType.POLYGON;
                collideParams.LastSupportingTile = LastSupportingTile;
                collideParams.RequireCollidesWithUnits = true;
                collideParams.Ignores.Add(this);
                collideParams.IgnoreNoCollideUnits = true;

                // ignore target, if it's defined to do so
                if (m_data.IgnoreTargetCollision)
                {
                    LivingThing target = getTargetThing();

                    if (target != null)
                    {
                        collideParams.Ignores.Add(target);                        
                    }
                }

                collideParams.FriendTest = this;

                using (GridManager.CollisionResult result = GridManager.detectCollisions(collideParams))
                {
                    Vector2 translation = result.MinimumTranslationVector;

                    // Any off-ground step, unit contact or push-out counts as an invalid
                    // destination for the AI.
                    if ((!isFlying() && !result.OnSolidGround) || result.UnitCollisions.Count > 0 || translation != Vector2.Zero)
                    {
                        AI.onDestinationInvalid();
                    }

                    // check for falling on pit
                    if (!result.OnSolidGround && !isFlying() && m_data.AllowFall)
                    {
                        // only fall if we're point-in-point out of bounds
                        m_unsupportedFrames++;

                        if (m_unsupportedFrames >= 3)
                        {
                            setLocation(destination);
                            fallIntoBottomlessPit();
                            return;
                        }
                    }
                    else
                    {
                        m_unsupportedFrames = 0;

                        if (result.SupportingTile != null)
                        {
                            LastSupportingTile = result.SupportingTile;
                        }

                        // player exploring shaky tiles
                        if (ExploreTiles && m_map.Data.UnstableTileDuration > 0 && result.SupportingTile != null)
                        {
                            result.SupportingTile.destabilize();
                        }
                    }

                    // update shadow decal
                    if (m_shadowDecal != null && m_data.CheckShadow)
                    {
                        if (result.OnSolidGround)
                        {
                            m_shadowDecal.fadeInOverDuration(0.25f);

                            // hide crash decal
                            if (m_overPitDecal != null)
                            {
                                m_overPitDecal.fadeOutOverDuration(0.25f);
                            }
                        }
                        else
                        {
                            m_shadowDecal.fadeOutOverDuration(0.25f);

                            // show crash decal
                            if (m_overPitDecal != null)
                            {
                                m_overPitDecal.fadeInOverDuration(0.25f);
                            }
                        }
                    }

                    // Obstacle Collisions
                    foreach (Obstacle obstacle in result.ObstacleCollisions)
                    {
                        if (onObstacleCollision(obstacle, destination, translation) == LifeStatus.DEAD)
                        {
                            return;
                        }
                    }

                    // unit collisions - apply opposing unit knockback forces
                    foreach (Unit unit in result.UnitCollisions)
                    {
                        if (onUnitCollision(unit, destination) == LifeStatus.DEAD)
                        {
                            return;
                        }

                        // only handle the first unit collision
                        break;
                    }

                    // apply impediments
                    if (translation.LengthSquared() > deltaMovement.LengthSquared())
                    {
                        float ratio = deltaMovement.Length() / translation.Length();
                        translation = Vector2.Multiply(translation, ratio);
                    }

                    destination = Vector2.Add(destination, translation);
                    setLocation(destination);
                }
            }
        }

        /// <summary>
        /// Exact equality works because calcDestination snaps straight to the target when it is
        /// within one step.
        /// </summary>
        public bool isAtDestination()
        {
            if (m_location == m_moveToLocation)
            {
                return true;
            }

            return false;
        }

        public void setGoalAngle(double angle)
        {
            m_goalAngle = angle;
        }

        /// <summary>
        /// Exact equality works because rotate() assigns the goal angle directly on the final step.
        /// </summary>
        public bool isAtGoalAngle()
        {
            return m_angle == m_goalAngle;
        }

        public double getGoalAngle()
        {
            return m_goalAngle;
        }

        public double getRotationSpeed()
        {
            return m_rotationSpeed * m_rotationModifier;
        }

        /// <summary>
        /// Turns at most rotation speed times time per frame, taking the shorter way round, and
        /// snaps to the goal when it is within one step. The arsenal is told how far the unit
        /// turned, and the rotate graphic plays while it is turning.
        /// </summary>
        private void rotate(float ticksPerSecond)
        {
            m_rotating = false;

            if (m_angle == m_goalAngle)
            {
                return;
            }

            if (!canRotate())
            {
                return;
            }

            double startAngle = m_angle;
            double rotatedAngle = 0.0;

            double rotationAmt = ticksPerSecond * getRotationSpeed();

            // check to make sure we're not rotating too far in either direction
            if (Functions.arcDistance(m_angle, m_goalAngle) > rotationAmt)
            {
                // rotate as fast as possible!
                double angle = m_goalAngle - m_angle;

                // A raw difference under π means the direct direction is the shorter one;
                // otherwise the unit turns the other way across the wrap. Going from 0.2 to 6.0
                // (difference 5.8) rotates it negatively.
                if (Math.Abs(angle) < Math.PI)
                {
                    if (angle > 0)
                    {
                        // rotate in positive direction
                        setAngle(m_angle + rotationAmt);
                        rotatedAngle = rotationAmt;
                    }
                    else
                    {
                        // rotate in negative direction
                        setAngle(m_angle - rotationAmt);
                        rotatedAngle = -rotationAmt;
                    }
                }
                else
                {
                    // special cases - 180 degrees is the cut-off
                    if (angle < 0)
                    {
                        setAngle(m_angle + rotationAmt);
                        rotatedAngle = rotationAmt;
                    }
                    else
                    {
                        setAngle(m_angle - rotationAmt);
                        rotatedAngle = -rotationAmt;
                    }
                }

                m_rotating = true;
                LastRotationFrame = World.getFrame();
            }
            else
            {
                // we don't want to rotate too far! cap off our rotation
                rotatedAngle = m_goalAngle - m_angle;
                setAngle(m_goalAngle);

                if (rotatedAngle != 0)
                {
                    m_rotating = true;
                    LastRotationFrame = World.getFrame();
                }
            }

            // Weapons follow the body by the same delta, including zero when the unit did not
            // turn.
            m_weaponArsenal.onOwnerRotate(rotatedAngle);
                
            // update rotation graphic
            if (m_rotating)
            {
                setAnimation(m_data.RotateGraphic);

                double toAngle = m_angle;

                // ghost rotation
                if (m_data.RotationGhostDuration > 0 && m_animation != null)
                {
                    // Ghost images fill the arc from the start angle to the new angle for
                    // RotationGhostDuration.
                    m_animation.ghostInArc(startAngle, toAngle, m_data.RotationGhostDuration);
                }
            }
        }

        /// <summary>
        /// Moves the unit directly, pushes it to a nearby valid spot when asked, then stops its
        /// movement, clears support and fall records, and checks for a pit. It always returns true.
        /// </summary>
        public override bool teleportTo(Vector2 destination, bool requireValidDestination)
        {
            setLocation(destination);

            // if requested, force to a legal location until it is valid (as close to the original position as possible)
            if (requireValidDestination && !isLocationValid(getLocation(), GridManager.CheckType.POINT_IN_POLY))
            {
                forceToValidLocation(999, false);
            }

            // since Unit is so complex, and we don't know what it's going to bump into when it teleports, the best way to
            // handle teleporting for a Unit is to kill it's momentum
            stopMoving();
            LastSupportingTile = null;
            LastFallLocation = Vector2.Zero;

            checkBottomlessPit();

            return true;
        }

        /// <summary>
        /// Bobs the height up and down at half WobbleSpeed: speed 40 over 0.5 s moves 10 units. The
        /// direction reverses past plus or minus WobbleDistance, or when the height reaches 0 on
        /// the way down.
        /// </summary>
        private void updateWobble(float ticksPerSecond)
        {
            if (m_data.WobbleSpeed == 0.0f)
            {
                return;
            }

            if (m_data.OnlyWobbleWhileMoving && m_speedFraction <= 0.0f)
            {
                return;
            }

            if (!canMove())
            {
                return;
            }

            if (m_data.NoWobbleWhileAttacking)
            {
                AttackAI attackAI = AI.getAttackAI();

                if (attackAI != null && attackAI.isPreparingToAttack())
                {
                    return;
                }
            }

            float distance = m_data.WobbleSpeed * ticksPerSecond * 0.5f;

            if (m_wobbleZIncreasing)
            {
                m_wobbleZOffset += distance;
                m_zLocation += distance;

                if (m_wobbleZOffset > m_data.WobbleDistance)
                {
                    m_wobbleZIncreasing = false;
                }
            }
            else
            {
                m_wobbleZOffset -= distance;
                m_zLocation -= distance;

                if (m_wobbleZOffset < -m_data.WobbleDistance || m_zLocation <= 0)
                {
                    m_wobbleZIncreasing = true;
                }
            }
        }

        /// <summary>
        /// Uses the maximum speed, not this frame's speed, so a unit with no current input can
        /// still count as able to move.
        /// </summary>
        public bool canMove()
        {
            if (getMaxSpeed() <= 0)
            {
                return false;
            }

            return Status.CanMove;
        }

        public bool canRotate()
        {
            if (m_animation != null && m_animation.Data.DisableOwnerRotation)
            {
                return false;
            }

            if (getRotationSpeed() <= 0)
            {
                return false;
            }

            return Status.CanRotate;
        }

        /// <summary>
        /// This frame's speed: base 200, fraction 0.5, addition 20 and modifier 1.2 give (100 + 20)
        /// × 1.2 = 144; god mode triples it for player units.
        /// </summary>
        public override float getSpeed()
        {
            if (!canMove())
            {
                return 0;
            }

            float speed = (m_speed * m_speedFraction + m_speedAddition) * m_speedModifier;

            if (ConfigOptions.GodMode && isPlayerControlled())
            {
                speed *= 3;
            }

            return speed;
        }

        /// <summary>
        /// Speed at full input: the same numbers give (200 + 20) × 1.2 = 264.
        /// </summary>
        public float getMaxSpeed()
        {
            return ((m_speed + m_speedAddition) * m_speedModifier);
        }

        public void modifySpeed(float modifier)
        {
            m_speedModifier *= modifier;
        }

        public void addSpeed(float addition)
        {
            m_speedAddition += addition;
        }

        public void modifyRotationSpeed(float modifier)
        {
            m_rotationModifier *= modifier;
        }

        public bool isMoving()
        {
            return m_moving;
        }

        public bool isRotating()
        {
            return m_rotating;
        }

        /// <summary>
        /// Living units store the shift for the next updateMovement and let the move AI know. Dead
        /// units do not run updateMovement, so they are moved at once.
        /// </summary>
        public virtual void groundShift(Vector2 shift)
        {
            GroundShift = shift;

            // handle dead units
            if (isAlive())
            {
                MoveAI move = AI.getMoveAI();

                if (move != null)
                {
                    move.onGroundShift(shift);
                }
            }
            else
            {
                shiftLocation(GroundShift);
            }

            if (m_animation != null)
            {
                m_animation.groundShift(shift);
            }
        }
    }
}
