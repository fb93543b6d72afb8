/*
 * Moves a pooled projectile through the world each tick, sweeps it for hits against obstacles and
 * units, and resolves each hit as a reflection, bounce, penetration, jump to a new target or stop.
 * The pool reuses instances, so init must run before each use to reset all per-shot state and copy
 * the supplied ProjectileData into the instance's own m_data. Each tick, updateSelf handles start
 * delay, pauses, fuse and attachment, then moves in small steps and calls checkForImpact after
 * each step. Hits go through impact, which either sticks, detonates for area damage or calls
 * applyImpact for direct damage, effects and force. detonate and the spawn helpers create
 * follow-up units, obstacles, projectiles and damage fields, and setFiredBy passes ownership of
 * the firing weapon to the projectile.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Combat
{
    /// <summary>
    /// A projectile is an bullet/arrow/laser that travels from one point to another.
    /// </summary>
    public abstract class Projectile : Thing
    {
        /// <summary>
        /// This is the projectile's own ProjectileData instance, made once in the constructor and
        /// filled by Copy in every init. modifyRange and inheritDamage write into this instance.
        /// </summary>
        protected ProjectileData    m_data;

        protected float             m_damageMultiplier = 1; // Including damage up, damage level, goo protection etc.
        /// <summary>
        /// Set from the data in init and passed to takeDamage with every hit.
        /// </summary>
        protected float             m_shieldDamageMultiplier;
        /// <summary>
        /// Applied to damage in applyImpact when a crit is rolled, and also used by getAvgDamage
        /// and getRandomDamage.
        /// </summary>
        protected float             m_criticalHitMultiplier;
        /// <summary>
        /// Flat bonus added to rolled damage before m_damageMultiplier is applied. init sets it to
        /// the weapon's bonus for gun weapons, and inheritDamage copies the parent's value.
        /// </summary>
        protected int               m_damageAddition;
        protected double            m_currentDistanceSqrd; // Distance from origin, changes over time
        /// <summary>
        /// Kept squared so range checks compare squared distances. modifyRange recomputes it
        /// whenever m_data.Range changes.
        /// </summary>
        protected double            m_rangeSqrd;
        protected float             m_speed; // Tiles per second, on a straight line per tick.
        protected float             m_maxSpeed; // Follow bullet speed.
        protected float             m_spinRate; // Radians per second ("SS")
        /// <summary>
        /// Bounces left. Every call to reflect decrements it, including reflections caused by
        /// shouldReflect, not only plain bounces.
        /// </summary>
        protected int               m_numBounces;
        /// <summary>
        /// Jumps left. jump() decrements it only when a new target was found.
        /// </summary>
        protected int               m_numJumps;
        /// <summary>
        /// Hits the projectile can still pass through. checkForImpact decrements it once per hit it
        /// survives.
        /// </summary>
        protected int               m_numPenetrations;
        /// <summary>
        /// Absolute time at which the fuse runs out. float.MaxValue means no fuse. A proximity
        /// trigger can only move it earlier.
        /// </summary>
        protected float             m_fuseEndTime;

        /// <summary>
        /// When this is "this", spawnOnKill reuses this projectile's own data. Otherwise it is
        /// looked up as a projectile data name.
        /// </summary>
        protected string            m_spawnOnKill;
        protected int               m_spawnOnKillDamageThreshold;

        /// <summary>
        /// The firing weapon. It is only changed through setFiredBy, which claims the new weapon
        /// and disposes the old one.
        /// </summary>
        private Weapon              m_firedBy;
        /// <summary>
        /// Handle to the shooter. Owner.Unit can be null, and every use below checks for that or
        /// passes it on.
        /// </summary>
        private UnitManager.UnitHandle m_owner;
        protected int               m_numKills;
        protected int               m_numUnitKills;
        protected int               m_numDamage;

        // For ricochet, don't hit the same thing twice
        protected List<LivingThing> m_thingsHit = new List<LivingThing>();
        /// <summary>
        /// Seeded with the shooter in init. Cleared in checkForImpact on any sweep step with no
        /// collisions at all.
        /// </summary>
        protected Thing             m_lastBounceThing; // The last thing this bullet was reflected on (reflecting it again resets the value)
        /// <summary>
        /// Values of zero or less mean the projectile is not fading. checkForImpact only fades when
        /// this is above zero.
        /// </summary>
        protected float             m_fadeStartTime = -1;
        protected bool              m_waitingForRemoteDetonation;
        /// <summary>
        /// Frame number. Until World.getFrame() reaches it, updateSelf does nothing and shouldDraw
        /// returns false.
        /// </summary>
        protected int               m_pauseUntilFrame;

        // Start delay for bull pura
        protected float             m_startTime;
        /// <summary>
        /// False while a start delay is pending. While it is false, updateSelf returns early and
        /// shouldDraw hides the projectile.
        /// </summary>
        protected bool              m_hasStarted;

        // Height of projectiles
        public const float PROJECTILE_Z = 75f;
        /// <summary>
        /// 150, twice the default flight height. Units above it are skipped by the collision query
        /// and by blast damage.
        /// </summary>
        private const float MAX_IMPACT_Z = PROJECTILE_Z * 2f;

        public Weapon FiredBy  { get { return m_firedBy; } }
        public UnitManager.UnitHandle Owner { get { return m_owner; } }

        /// <summary>
        /// Outcome of one impact check. STOP makes updateSelf report the projectile dead, and
        /// CONTINUE lets it keep flying.
        /// </summary>
        protected enum ImpactResult { STOP, CONTINUE }

        // The set up of the projectile is different and separate from initialization of 
        // a thing because we need to pool these and reuse to aid with performance.

        public Projectile()
        {
            // Allocated only once per pooled instance. Every later init copies new data into this
            // same object.
            m_data = new ProjectileData();
        }
        
        /// <summary>
        /// Resets every per-shot field because the instance may come from the pool with state left
        /// over from an earlier shot. Weapon-based damage, range and speed modifiers are applied
        /// after the base values are taken from data, so they scale those base values.
        /// </summary>
        public virtual void init(ProjectileData data, Weapon firedBy, Vector2 location, double angle, Map map)
        {
            // The base Thing init runs first so that location, map and thing data are set up
            // before the projectile-specific fields below.
            init(location, data.m_thingData, null, map);

            // Copies into m_data so later changes such as modifyRange stay on this projectile.
            m_data.Copy(data);
            m_damageMultiplier = 1;
            m_damageAddition = 0;
            m_numKills = 0;
            m_numUnitKills = 0;
            m_numDamage = 0;
            m_thingsHit.Clear();
            m_lastBounceThing = null;
            m_waitingForRemoteDetonation = false;
            Detonated = false;
            m_pauseUntilFrame = 0;

            // The start time is absolute. For example, a StartDelay of 0.5 at elapsed time 10
            // means the projectile starts at 10.5.
            m_startTime = World.getElapsedTime() + m_data.StartDelay;
            // With no delay, the projectile starts on its first update without waiting for
            // isTimePast.
            m_hasStarted = m_data.StartDelay <= 0;
            
            m_fadeStartTime = -1;

            HasPerfectChargeBonus = false;
            // A zero height is treated as unset and replaced by the standard flight height of 75.
            if (m_zLocation == 0)
            {
                m_zLocation = PROJECTILE_Z;
            }
            
            // Stores a handle to the owner's Id instead of the unit itself, and reads the unit
            // back through Owner.Unit when needed.
            m_owner = new UnitManager.UnitHandle(firedBy.getOwner().Id);
            // Seeding the last bounce thing with the shooter makes checkForImpact skip the shooter
            // until a sweep step has no collisions.
            m_lastBounceThing = Owner.Unit; // Don't hit shooter at start.

            // The perfect-charge graphic is used only if the data defines one. Otherwise the
            // normal graphic is used even when the charge window is active.
            if (m_data.PerfectChargeGraphic != null && firedBy.isInPerfectChargeWindow())
            {
                setupAnimation(m_data.PerfectChargeGraphic);
            }
            else
            {
                setupAnimation(m_data.Graphic);
            }

            // The bonus flag, red flash and script event depend only on the charge window, not on
            // whether a special graphic exists.
            if (firedBy.isInPerfectChargeWindow())
            {
                HasPerfectChargeBonus = true;
                flash(Color.Red, 4);
                ScriptManager.onPerfectChargeShot(firedBy.getName());
            }
            
            m_criticalHitMultiplier = data.CriticalHitMultiplier;
            m_shieldDamageMultiplier = data.ShieldDamageMultiplier;
            // Adds a random spread to the base speed. For example, Speed 10 with SpeedVariance 2
            // gives a speed between 8 and 12.
            m_speed = data.Speed + RandomMath.RandomFloat(-m_data.SpeedVariance, m_data.SpeedVariance);
            m_maxSpeed = data.MaxSpeed;
            m_simpleAceleration = data.Acceleration;
            m_spinRate = data.m_spinRate;
            m_numBounces = data.NumBounces;
            m_numJumps = data.NumJumps;
            m_numPenetrations = data.NumPenetrations;
            // The Y component is negated, so a positive angle points up on screen.
            m_direction = new Vector2((float)Math.Cos(m_angle), -(float)Math.Sin(m_angle));
            m_rangeSqrd = Functions.sqr(m_data.Range);
            m_spawnOnKill = data.SpawnOnKill;
            m_spawnOnKillDamageThreshold = data.SpawnOnKillDamageThreshold;
            // Any Fuse of zero or more arms a timer counted from now. A negative Fuse disables the
            // fuse with float.MaxValue.
            if (data.Fuse >= 0)
            {
                // Set fuse
                m_fuseEndTime = World.getElapsedTime() + data.Fuse;
            }
            else
            {
                m_fuseEndTime = float.MaxValue;
            }

            ClipShotNum = firedBy.ClipShotNum;
            // Marks the shot that matches the weapon's clip size. For example, ClipShotNum 6 with
            // ClipSize 6 makes LastShot true.
            LastShot = ClipShotNum == firedBy.getData().ClipSize;

            DrawLayer = DrawLayer.GROUND;
            
            // Calls the parameterless init after the data fields are set.
            init();
            
            // With IgnoreFireAngle set, the projectile keeps whatever angle init left and does not
            // take the firing angle.
            if (!m_data.IgnoreFireAngle)
            {
                setAngle(angle);
            }
            if (m_data.ClearOnAttackEffects)
            {
                if (Owner.Unit != null)
                {
                    Owner.Unit.Status.clearOnAttackEffects();
                }
            }

            // An attached damage field is created with this projectile as its source, with one
            // damage roll taken from the DamageLow to DamageHigh range.
            if (m_data.AttachedDamageField != null)
            {
                var df = GameDataManager.getDamageFieldData(m_data.AttachedDamageField);
                int damage = RandomMath.RandomInt(m_data.DamageLow, m_data.DamageHigh);
                var newDamageField = DamageFieldManager.create(df, this, firedBy, m_map);
                newDamageField.setSourceDamage(damage);
                DamageFieldManager.add(newDamageField);
            }

            // Only gun weapons add their own modifiers. Other weapon types leave the damage, range
            // and speed taken from data.
            var gunWeapon = firedBy as GunWeapon;
            if (gunWeapon != null)
            {
                // The flat addition is applied before the multiplier, so the multiplier affects
                // later rolls through applyImpact's order: roll, add, then multiply.
                addToDamage(gunWeapon.calcDamageAddition());

                multiplyDamage(gunWeapon.calcDamageMultiplier());
                modifyRange(gunWeapon.calcRangeMultiplier());
                modifySpeed(gunWeapon.calcSpeedMultiplier());
            }
            
            // Hands weapon ownership to this projectile. Dispose later releases it by passing
            // null.
            setFiredBy(firedBy);

						// Clears the countered flag so a reused projectile can be reflected again.
						HasBeenCountered = false;
        }

        /// <summary>
        /// Steps are taken in this order: start delay, pause, detonation, fuse, attachment,
        /// movement and rotation, animation, then the stepped sweep for hits. Each early return
        /// skips every step after it for this tick.
        /// </summary>
        public override LifeStatus updateSelf(float ticksPerSecond)
        {
            if (!m_hasStarted)
            {
                if (World.isTimePast(m_startTime))
                {
                    m_hasStarted = true;
                }
                else
                {
                    return LifeStatus.ALIVE;
                }
            }

            // While paused by pauseForFrames or an owner impact pause, nothing moves and the fuse
            // is not checked.
            if (World.getFrame() < m_pauseUntilFrame)
            {
                return LifeStatus.ALIVE;
            }

            // A detonation from anywhere, such as another projectile tripping this one, removes
            // the projectile on its next update.
            if (Detonated)
            {
                return LifeStatus.DEAD;
            }

            // When the fuse runs out, the projectile either starts fading, if FuseStartFade and a
            // FadeTime are set, or detonates at once.
            if (World.isTimePast(m_fuseEndTime))
            {
                if (m_data.FuseStartFade && m_data.FadeTime > 0)
                {
                    // The fade start is set only once, so the fade is not restarted on later
                    // ticks.
                    if (m_fadeStartTime < 0)
                    {
                        m_fadeStartTime = World.getElapsedTime();
                    }
                }
                else
                {
                    detonate();
                    return LifeStatus.DEAD;
                }
            }
            else if (m_data.FuseThoughtBubble != null && m_attachedTo != null && m_fuseEndTime > 0)
            {
                // Shows a fuse countdown over the unit the projectile is stuck to while the fuse
                // is still running.
                var ownerUnit = m_attachedTo as Unit;
                if (ownerUnit != null)
                {
                    // Rounds up to whole seconds. For example, 2.3 seconds left shows "3...".
                    var timeLeft = (int)Math.Ceiling(m_fuseEndTime - World.getElapsedTime());
                    ownerUnit.ThoughtBubble.immediateUnique(m_data.FuseThoughtBubble, timeLeft + "...", 1f, 1f, 0.25f);
                }
            }

            // A stuck projectile only follows its host and does no movement or hit checks. It can
            // still end through the fuse above or by being detonated.
            if (m_attachedTo != null)
            {
                setLocation(m_attachedTo.getLocation());
                return LifeStatus.ALIVE;
            }

            // move only applies terrain shift. The forward travel happens in the stepped loop
            // below.
            move(ticksPerSecond);
            rotation(ticksPerSecond);
            // Acceleration is applied after movement, so the new speed takes effect from the next
            // tick.
            accelerate(ticksPerSecond);

            // Moved down a bit so that when a projectile has zero speed, but the animation changes, it
            // updates to that new graphic, e.g for OiO. 
            if (m_animation != null)
            {
                // The animation angle is synced even when speed is zero, so a stationary
                // projectile still shows graphic changes.
                m_animation.setAngle(getAngle());
                updateAnimation(ticksPerSecond);
            }

            // Chop up speed times ticks per second into subincrements based on the
            // size of the object.
            if (m_speed != 0)
            {
                // The step size is the projectile's smaller side, with a minimum of 1, so a fast
                // projectile cannot skip past a thin target in one tick.
                var area = getArea();
                int subincrement = Math.Min(area.Width, area.Height);
                subincrement = Math.Max(1, subincrement);

                float increments = 0;
                // Total distance for this tick. For example, speed 20 with an area of 8 by 20
                // moves in steps of 8, 8 and then 4.
                float amountToShift = m_speed * ticksPerSecond;
                while (increments < amountToShift)
                {
                    // The last step is shortened to the remainder so the total travel matches
                    // amountToShift exactly.
                    float thisShift = Math.Min(amountToShift - increments, subincrement);
                    increments += thisShift;
                    Vector2 newLocation = Vector2.Add(m_location, Vector2.Multiply(m_direction, thisShift));
                    setLocation(newLocation);

                    // Cone projectiles get no ghost trail. All other types leave a ghost at each
                    // step.
                    if (m_data.m_type != ProjectileData.ProjectileType.CONE)
                    {
                        ghost(m_data.GhostInterval, m_data.GhostDuration, m_angle, Vector2.Zero);
                    }

                    // The proximity trigger is checked at every step, not only at the end of the
                    // tick.
                    if (checkProximityTrigger())
                    {
                        if (m_data.ProximityFuse > 0)
                        {
                            // Min keeps the earliest fuse end, so being near targets again cannot
                            // push the detonation later.
                            m_fuseEndTime = Math.Min(m_fuseEndTime, World.getElapsedTime() + m_data.ProximityFuse);
                        }
                        else
                        {
                            detonate();
                            return LifeStatus.DEAD;
                        }
                    }

                    // This could include a damage field, which could kill this object (violating
                    // whatever logic we are following).
                    if (checkForImpact() == ImpactResult.STOP)
                    {
                        // Leaves the loop immediately, so the rest of this tick's travel is
                        // dropped once the projectile stops.
                        return LifeStatus.DEAD;
                    }
                }
            }
            else
            {
                // This object isn't moving, so we need to just do an impact check once.
                if (checkProximityTrigger())
                {
                    // A stationary projectile with a proximity fuse also switches to its tripped
                    // graphic. The moving branch above does not do this.
                    if (m_data.ProximityFuse > 0)
                    {
                        m_fuseEndTime = Math.Min(m_fuseEndTime, World.getElapsedTime() + m_data.ProximityFuse);
                        setAnimation(m_data.TrippedGraphic);
                    }
                    else
                    {
                        detonate();
                        return LifeStatus.DEAD;
                    }
                }

                // With zero speed there is nothing to sweep, so a single impact check at the
                // current location is enough.
                if (checkForImpact() == ImpactResult.STOP)
                {
                    return LifeStatus.DEAD;
                }
            }
            
            return LifeStatus.ALIVE;
        }
        
        /// <summary>
        /// First tests the texture area as it is. Then it tests the same rectangle centered on the
        /// location plus the animation offset, so a sprite drawn away from its position is still
        /// counted as on camera.
        /// </summary>
        public override bool isOnCamera()
        {
            var drawArea = getTextureArea(); 
            if (Camera.intersectsDrawArea(drawArea))
            {
                return true;
            }

            var location = getLocation();
            if (m_animation != null)
            {
                location += m_animation.Offset;
            }
            drawArea = Functions.center(drawArea, location);
            if (Camera.intersects(drawArea))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hides the projectile while paused or before its start delay ends, even if the base class
        /// would draw it.
        /// </summary>
        public override bool shouldDraw()
        {
            if (World.getFrame() < m_pauseUntilFrame)
            {
                return false;
            }

            if (!m_hasStarted)
            {
                return false;
            }

            return base.shouldDraw();
        }

        public override void DrawSelf(SpriteBatch spriteBatch)
        {
            if (shouldDrawShadow())
            {
                drawShadow(spriteBatch);
            }

            base.DrawSelf(spriteBatch);
        }

        /// <summary>
        /// A shadow is drawn only when the data asks for one and a texture is present.
        /// </summary>
        protected virtual bool shouldDrawShadow()
        {
            if (!m_data.DrawShadow)
            {
                return false;
            }

            if (getTexture().IsNull)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true as soon as any unit unfriendly to the owner is strictly inside the
        /// ProximityTrigger radius. A radius of zero or less turns the check off.
        /// </summary>
        protected bool checkProximityTrigger()
        {
            // Does this projectile have a proximity trigger based on radius
            if (m_data.ProximityTrigger <= 0)
            {
                return false;
            }

            foreach (var unit in UnitManager.getUnfriendlyUnits(Owner))
            {
                // Compares squared distances. For example, with a trigger radius of 3, a unit at
                // distance 2.9 trips it and one at 3 does not.
                if (Functions.distanceSqrd(m_location, unit.getLocation()) < Functions.sqr(m_data.ProximityTrigger))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Speed grows only while it is above zero and below the maximum. It is then clamped to the
        /// range 0 to m_maxSpeed, so it never ends a tick above m_maxSpeed.
        /// </summary>
        protected void accelerate(float ticksPerSecond)
        {
            if (m_speed > 0 && m_speed < m_maxSpeed)
            {
                m_speed += m_simpleAceleration * ticksPerSecond;
            }

            m_speed = Functions.clamp(m_speed, 0, m_maxSpeed);
        }

        /// <summary>
        /// Applies only the vertical ground shift of the supporting tile when MoveWithTerrain is
        /// set. Subclasses may override this to add their own motion.
        /// </summary>
        protected virtual void move(float ticksPerSecond)
        {
            if (m_data.MoveWithTerrain)
            {
                var tile = getSupportingTile();
                if (tile != null)
                {
                    var verticalShiftAmount = tile.getLastGroundShift();
                    shiftLocation(verticalShiftAmount);
                }
            }
        }

        /// <summary>
        /// Checks the fade or range end first, then runs one grid collision query. Obstacles are
        /// handled before units, and the first qualifying hit decides the result because every
        /// branch returns.
        /// </summary>
        protected virtual ImpactResult checkForImpact()
        {
            // While fading, the range check below is skipped. Only the fade can end the projectile
            // through this part.
            if (m_fadeStartTime > 0)
            {
                // Fraction of the fade that has passed. For example, with FadeTime 0.5 and 0.25
                // seconds since the start, opacity is 0.5. Above 1 the projectile stops.
                float deltaTimeSinceFade = (World.getElapsedTime()- m_fadeStartTime)/ m_data.FadeTime;
                m_color = Functions.setOpacity(m_color, 1f - deltaTimeSinceFade);

                if (deltaTimeSinceFade > 1f)
                {
                    return ImpactResult.STOP;
                }
            }    		     
            else
            {
                // Check for range end
                m_currentDistanceSqrd = Functions.distanceSqrd(m_location, SpawnLocation);
                // Past the range, the projectile fades out if FadeTime is set. Otherwise it stops
                // at once, without detonating.
                if (m_currentDistanceSqrd > m_rangeSqrd)
                {
                    if (m_data.FadeTime > 0)
                    {
                        m_fadeStartTime = World.getElapsedTime();
                    }
                    else
                    {
                        return ImpactResult.STOP;
                    }
                }
            }

            // With CheckForImpact off, the projectile flies through everything and can only end by
            // range, fade, fuse or proximity.
            if (!m_data.CheckForImpact)
            {
                return ImpactResult.CONTINUE;
            }
             
            using (var parameters = GridManager.CollisionParameters.create())
            {
                // Projectiles with a radius use circle-against-polygon tests. Those without use
                // polygon tests.
                if (m_thingData.Radius > 0)
                {
                    parameters.ObstacleCheck = GridManager.CheckType.CIRCLE_POLY;
                    parameters.UnitCheck = GridManager.CheckType.CIRCLE_POLY;
                }
                else
                {
                    parameters.ObstacleCheck = GridManager.CheckType.POLYGON;
                    parameters.UnitCheck = GridManager.CheckType.POLYGON;
                }

                parameters.BoundBox = getArea();
                parameters.Polygon = getGeometry().getPolygon();
                parameters.CheckObstacles = true;
                parameters.CheckUnits = true; // Check for obstacles and collide, colliding with units will kill this projectile

                // Only obstacles and units that stop projectiles are reported.
                parameters.RequireStopsProjectiles = true;
                parameters.IgnoreFriendly = !m_data.AffectsFriends;
                parameters.IgnoreUnfriendly = !m_data.AffectsEnemies;
                parameters.FriendTest = Owner.Unit;
                parameters.MaximumZ = MAX_IMPACT_Z;
                // Asks for the first collision only, so each step resolves at most one thing.
                parameters.FirstCollisionOnly = true;
                if (!m_data.AffectsSelf)
                {
                    // The shooter is ignored only when AffectsSelf is off. When it is on, the
                    // shooter can be hit after the last bounce thing is cleared.
                    parameters.Ignores.Add(Owner.Unit);
                }

                // Don't hit things we already hit or ignore
                foreach (LivingThing thing in m_thingsHit)
                {
                    // Everything already damaged, and victims set through ignore(), is excluded so
                    // one projectile never hits the same thing twice.
                    parameters.Ignores.Add(thing);
                }

                using (var collisionData = GridManager.detectCollisions(parameters))
                {
                    // Clears the last bounce thing only on a step with no collisions at all, so
                    // the thing just bounced off stays excluded until the projectile is clear of
                    // it.
                    if (collisionData.ObstacleCollisions.Count == 0 && collisionData.UnitCollisions.Count == 0)
                    {
                        // Use the Last collision to support grenades that can bounce from hitting a unit
                        // to hitting an obstacle. This is a global setting buuuuut that should be fine.
                        m_lastBounceThing = null;
                    }

                    foreach (var obstacle in collisionData.ObstacleCollisions)
                    {
                        // The thing just bounced off is skipped so the projectile does not collide
                        // with it again.
                        if (obstacle != m_lastBounceThing)
                        {
                            // A reflection from shouldReflect needs data that allows it, no
                            // earlier counter and no armor-ignoring. It does no damage.
                            if (m_data.CanBeReflected 
							                && !HasBeenCountered 
							                && !m_data.IgnoreArmor 
							                && obstacle.shouldReflect(m_angle))
							              {
															reflect(obstacle);
                                return ImpactResult.CONTINUE;
                              }

                            // Damage comes before the outcome is chosen, so a bouncing or
                            // penetrating projectile still hurts what it hits.
                            impact(obstacle);
                            // For obstacles, a bounce takes priority over penetration.
                            if (m_numBounces > 0)
                            {
                                reflect(obstacle, 1.0f);
                                return ImpactResult.CONTINUE;
                            }

                            // With no bounces left, each penetration lets the projectile keep
                            // going.
                            if (m_numPenetrations > 0)
                            {
                                --m_numPenetrations;
                                return ImpactResult.CONTINUE;
                            }
                             
                            // Jump to a new target if there is one
                            if (m_numJumps > 0 && jump() != null)
                            {
                                // Re-aims at the nearest valid enemy. If jump() finds none, the
                                // jump count is kept and the projectile stops.
                                return ImpactResult.CONTINUE;
                            }

                            return ImpactResult.STOP;
                        }
                    }

                    // Dodging units and the last bounce thing are passed over. The next unit in
                    // the list can still stop the projectile.
                    foreach (var unit in collisionData.UnitCollisions)
                    {
                        // Stop the projectile if we didn't dodge, and it wasn't the last thing that stopped us
                        if (!unit.isDodging() &&
                            unit != m_lastBounceThing)
                        {
							              // Same reflection rules as for obstacles, and a block
							              // effect from the unit's BlockFx is also shown at the
							              // projectile's height.
							              if (m_data.CanBeReflected 
							                  && !HasBeenCountered 
							                  && !m_data.IgnoreArmor 
							                  && unit.shouldReflect(m_angle))
							              {
															reflect(unit);
															var animation = AnimationManager.create(unit.getData().BlockFx, getLocation(), 0);
															if (animation != null)
															{
																animation.setZLocation(getZLocation());
															}
                                return ImpactResult.CONTINUE;
							              }

                            impact(unit);

                            // For units, penetration takes priority over bouncing, which is the
                            // reverse of the obstacle order.
                            if (m_numPenetrations > 0)
                            {
                                --m_numPenetrations;
                                return ImpactResult.CONTINUE;
                            }

                            if (m_numBounces > 0)
                            {
                                reflect(unit, 1.0f);
                                return ImpactResult.CONTINUE;
                            }
                             
                            // Jump to a new target if we can
                            if (m_numJumps > 0 && jump() != null)
                            {
                                return ImpactResult.CONTINUE;
                            }

                            return ImpactResult.STOP;
                        }
                    }

                    // Reached when there were no collisions, or all of them were skipped.
                    return ImpactResult.CONTINUE;
                }
            }
        }
 
        /// <summary>
        /// Returns false when the owner is gone. Otherwise the team check picks AffectsFriends or
        /// AffectsEnemies.
        /// </summary>
        protected bool affectsUnit(Unit unit)
        {
            // No Owner
            if (Owner.Unit == null)
            {
                return false;
            }

            if (Owner.Unit.hasSameTeam(unit))
            {
                return m_data.AffectsFriends;	
            }
            else 
            {
                return m_data.AffectsEnemies;
            }
        }

        /// <summary>
        /// Resolves one hit on a thing. A hit inside the immunity window does nothing. Otherwise it
        /// plays a material sound, then sticks, detonates or applies direct damage, and then
        /// applies world and owner pauses.
        /// </summary>
        protected void impact(LivingThing thing)
        {
            // Do immunity check
            if (m_data.ImmunityDuration > 0)
            {
                // The immunity check reads the hit record kept by the firing weapon, so immunity
                // covers all projectiles from that weapon, not just this one.
                var hitByProj = FiredBy.getThingHit(thing);
                // Inside ImmunityDuration of the weapon's last recorded hit on this thing, the
                // impact is dropped entirely: no sound, no damage, no pause.
                if (hitByProj.Victim != null && !World.isTimePast(hitByProj.Time + m_data.ImmunityDuration))
                {
                    return;
                }
            }

            var weaponData = FiredBy.getData();
            if (!weaponData.SilentImpact)
            {
                // With SilentImpactAfterFirst, only a projectile that has not hit anything yet
                // plays the sound.
                if (!weaponData.SilentImpactAfterFirst || m_thingsHit.Count == 0)
                {
                    // Play impact sound by the material of the thing hit
                    switch (thing.getMaterial())
                    {
                        case LifeData.MaterialType.PLAYER:
                            // We don't play the player impact sounds since we already play hitunit sounds.
                            break;
                        case LifeData.MaterialType.ORGANIC:
                            AudioManager.PlayCue3D(m_data.OrganicImpactSound, this);
                            break;
                        case LifeData.MaterialType.PLANT:
                            AudioManager.PlayCue3D(m_data.PlantImpactSound, this);
                            break;
                        case LifeData.MaterialType.WOOD:
                            AudioManager.PlayCue3D(m_data.WoodImpactSound, this);
                            break;
                        case LifeData.MaterialType.STONE:
                            AudioManager.PlayCue3D(m_data.StoneImpactSound, this);
                            break;
                        case LifeData.MaterialType.ICE:
                            AudioManager.PlayCue3D(m_data.IceImpactSound, this);
                            break;
                        case LifeData.MaterialType.HUMANOID:
                            AudioManager.PlayCue3D(m_data.HumanoidImpactSound, this);
                            break;
                        case LifeData.MaterialType.METAL:
                            AudioManager.PlayCue3D(m_data.MetalImpactSound, this);
                            break;
                        case LifeData.MaterialType.INVINCIBLE:
                            AudioManager.PlayCue3D(m_data.InvincibleImpactSound, this);
                            break;
                    }
                }
            }

            // Impact
            if (m_data.Sticky)
            {
                // A sticky projectile attaches and returns, so the damage and pause steps below
                // are skipped. The stored Z offset keeps its height relative to the host.
                m_attachedTo = thing;
                AttachOffsetZ = m_zLocation - m_attachedTo.getZLocation();
                return;
            }
            else if (m_data.DamageRadius > 0 || m_data.SpawnDamageField != null)
            {
                // Moves to the victim before detonating so the blast centers on the victim.
                if (m_data.DetonateAtVictimLocation)
                {
                    setLocation(thing.getLocation());
                }

                // Area projectiles do damage only through detonate's radius loop and spawned
                // field. No direct applyImpact is called for them.
                detonate();
            }
            else
            {
                applyImpact(thing);
            }

            // The world pauses only if the victim's health is still at or above the threshold
            // after the hit.
            if (thing.m_lifeData.Health >= m_data.MinVictimHealthToPause)
            {
                // We didn't kill whatever we hit.
                World.pauseForFrames(m_data.ImpactPauseFrames);
            }

            if (m_data.ImpactPauseOwnerFrames > 0)
            {
                if (Owner.Unit != null)
                {
                    // The owner's disable and cooldown take the frame count divided by 60 as a
                    // duration. The projectile also pauses itself for the same number of frames.
                    Owner.Unit.Status.disableForDuration(m_data.ImpactPauseOwnerFrames / 60f);
                    Owner.Unit.pauseAnimation(m_data.ImpactPauseOwnerFrames);
                    Owner.Unit.arsenalCooldownAdd(m_data.ImpactPauseOwnerFrames / 60f);
                    m_pauseUntilFrame = World.getFrame() + m_data.ImpactPauseOwnerFrames;
                }
            }
        }

        /// <summary>
        /// Holds the projectile still and hidden for the given number of frames, counted from the
        /// current frame.
        /// </summary>
        public void pauseForFrames(int frames)
        {
            m_pauseUntilFrame = World.getFrame() + frames;
        }

        private void debugDrawBlastRadius()
        {
            // Runs only when ConfigOptions.DrawExtents is on. It draws a fading green circle
            // scaled to the damage radius.
            if (ConfigOptions.DrawExtents)
            {
                var circle = AssetManager.getTexture("Circle");
                var vfx = VisualFxFactory.create(circle, getLocation(), 0, World.getMap());
                vfx.DrawLayer = FENRELIX.Code.Things.DrawLayer.OVERLAY;
                vfx.setColor(Color.Green.setOpacity(0.5f));
                // The scale makes the circle texture's half-width equal the damage radius. For
                // example, radius 64 with a 128-wide texture gives scale 1.
                vfx.Scale = m_data.DamageRadius / (circle.Width * 0.5f);
                var fadeTrans = FadeTransform.create(vfx, 0f, 1f);
                vfx.addTransform(fadeTrans);
            World.getMap().addVisualFx(vfx);
            }
        }

        /// <summary>
        /// Call this on detonation only. Can cause spawn objects and
        /// as such we need to avoid generating audio effects in here.
        /// </summary>
        public void detonate()
        {
            // The Detonated guard makes repeat calls do nothing. This includes calls from nearby
            // projectiles tripping one another in a chain.
            if (Detonated)
            {
                return;
            }

            Detonated = true;
            // Spawning happens before the blast damage, so units spawned here are inside the
            // blast. They are still skipped if they count as friendly and AffectsFriends is off.
            spawnOnDetonate();

            if (m_data.DetonateGraphic != null)
            {
                AnimationManager.create(m_data.DetonateGraphic, m_location, m_angle).setRadius(m_data.DamageRadius);
            }

            debugDrawBlastRadius();

            AudioManager.PlayCue3D(m_data.DetonateSound, this);

            // No new shake starts while the camera is already shaking.
            if (m_data.DetonateScreenShakeSpeed > 0 && !Camera.isShaking())
            {
                Camera.shake(m_data.DetonateScreenShakeSpeed, 5.0f, 0.1f);
            }

            if (m_data.DetonateRumbleIntensity > 0)
            {
                var player = PlayerManager.getPlayer();
                if (player != null)
                {
                    player.requestPersistentRumble(m_data.DetonateRumbleIntensity, m_data.DetonateRumbleDuration);
                }
            }

            // This squared radius is used only for tripping other projectiles. Units and obstacles
            // use the enlarged effective radius instead.
            float squaredRadius = Functions.sqr(m_data.DamageRadius);

            // Area damage runs only with a positive DamageRadius. Damage fields and terrain
            // knock-down are handled after this block either way.
            if (m_data.DamageRadius > 0)
            {
                var owner = Owner.Unit;
                var unitsToCheck = getUnitsToCheck();
                foreach (var unit in unitsToCheck)
                {
                    // The owner is filtered by AffectsSelf alone. Other units are dropped only
                    // when they share the owner's team and AffectsFriends is off.
                    if (unit == owner)
                    {
                        if (!m_data.AffectsSelf)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!m_data.AffectsFriends && unit.hasSameTeam(owner))
                        {
                            continue;
                        }
                    }

                    // Units higher than MAX_IMPACT_Z are out of the blast.
                    if (unit.getZLocation() > MAX_IMPACT_Z)
                    {
                        continue;
                    }

                    // With IgnoreImmobileTargets, units with no max speed are skipped unless their
                    // name contains "Ura".
                    if (m_data.IgnoreImmobileTargets && unit.getMaxSpeed() <= 0 &&
                        !unit.getName().Contains("Ura")) // Ura drone is always immobile, need him to do splash damage
                    {
                        continue;
                    }

                    // Check for pits.
                    if (m_data.IgnoreTargetsOverPits && !unit.isOverTerrain())
                    {
                        // With IgnoreTargetsOverPits, units not over terrain are skipped.
                        continue;
                    }

                    double distanceSqrd = Functions.distanceSqrd(m_location, unit.getLocation());

                    float effectiveRadius = m_data.DamageRadius;
                    // Unless RequireHitCenter is set, the target's polygon radius is added. For
                    // example, blast radius 3 and target radius 1 hit anything whose center is
                    // within 4.
                    if (!m_data.RequireHitCenter)
                    {
                        var poly = unit.getGeometry().getPolygon();
                        if (poly != null)
                        {
                            effectiveRadius += poly.Radius;
                        }
                    }

                    if (distanceSqrd < Functions.sqr(effectiveRadius))
                    {
                        applyImpact(unit);
                    }
                }

                // Obstacles take blast damage only when immobile targets are not ignored, and only
                // obstacles that stop projectiles qualify.
                if (!m_data.IgnoreImmobileTargets)
                {
                    using (var boulders = GridManager.getObstacles(Functions.getBoundBox(m_location, m_data.DamageRadius)))
                    {
                        foreach (var boulder in boulders)
                        {
                            if (boulder.stopsProjectiles())
                            {
                                double distanceSqrd = Functions.distanceSqrd(m_location, boulder.getLocation());

                                float effectiveRadius = m_data.DamageRadius;
                                if (!m_data.RequireHitCenter)
                                {
                                    var poly = boulder.getGeometry().getPolygon();
                                    if (poly != null)
                                    {
                                        effectiveRadius += poly.Radius;
                                    }
                                }

                                if (distanceSqrd < Functions.sqr(effectiveRadius))
                                {
                                    applyImpact(boulder);
                                }
                            }
                        }
                    }
                }

                // Trip any projectile mines (probably only ours) within range
                if (m_data.TripProximityTriggers)
                {
                    var allProjectiles = ProjectileManager.getAll();

                    foreach (var projectile in allProjectiles)
                    {
                        // Skips itself, projectiles that already detonated, and projectiles
                        // without a proximity trigger.
                        if (projectile == this || projectile.Detonated || projectile.getData().ProximityTrigger <= 0)
                        {
                            continue;
                        }

                        double distanceSqrd = Functions.distanceSqrd(m_location, projectile.getLocation());
                        // Uses the plain blast radius, without adding the other projectile's size.
                        if (distanceSqrd < squaredRadius)
                        {
                            projectile.detonate();
                        }
                    }
                }
            }

            if (m_data.SpawnDamageField != null)
            {
                var df = GameDataManager.getDamageFieldData(m_data.SpawnDamageField);
                int damage = RandomMath.RandomInt(m_data.DamageLow, m_data.DamageHigh);
                // The spawned field gets one damage roll from the DamageLow to DamageHigh range at
                // the detonation point.
                var newDamageField = DamageFieldManager.create(df, m_location, FiredBy, m_map, damage);
                DamageFieldManager.add(newDamageField);
            }

            // Runs on every detonation. knockDownTerrain returns at once unless the data enables
            // it.
            knockDownTerrain(m_data.DamageRadius);
        }

        /// <summary>
        /// Picks the units a blast considers. All units are used when enemies and also friends or
        /// self are affected. Only unfriendly units are used when only enemies are affected.
        /// Friendly units are used in every other case. detonate still filters this list further.
        /// </summary>
        protected List<Unit> getUnitsToCheck()
        {
            var owner = Owner.Unit;
            List<Unit> unitsToCheck = null;

            if (m_data.AffectsFriends || m_data.AffectsSelf)
            {
                if (m_data.AffectsEnemies)
                {
                    unitsToCheck = UnitManager.getAll();
                }
            }

            if (unitsToCheck == null)
            {
                if (m_data.AffectsEnemies)
                {
                    unitsToCheck = UnitManager.getUnfriendlyUnits(owner);
                }
                else
                {
                    unitsToCheck = UnitManager.getFriendlyUnits(owner);
                }
            }

            return unitsToCheck;
        }
        
        /// <summary>
        /// Knock down vulnerable terrain tiles within the radius.
        /// </summary>
        protected void knockDownTerrain(float radius)
        {
            // The radius is passed in, not read from data, so callers can use any radius.
            if (!m_data.KnockDownTerrain)
            {
                return;
            }

            double squaredRadius = Functions.sqr(radius);
            using (var terrains = GridManager.getTerrainTiles(Functions.getBoundBox(m_location, radius)))
            {
                foreach (var terrain in terrains)
                {
                    // The bound box gives square candidates. This distance check trims them to a
                    // circle.
                    if (Functions.distanceSqrd(this, terrain) > squaredRadius)
                    {
                        continue;
                    }

                    // Invulnerable tiles are never knocked down.
                    if (terrain.isInvulnerable())
                    {
                        continue;
                    }

                    terrain.knockDown();
                }
            }
        }

        /// <summary>
        /// Returns 0 when crits are disabled or there is no owner. Returns 1 when the owner has a
        /// guaranteed crit or is below its guaranteed-crit health fraction. Otherwise returns the
        /// data chance plus the owner's bonuses.
        /// </summary>
        private float getCriticalHitChance()
        {
            if (!m_data.CanCrit)
            {
                return 0f;
            }

            var owner = Owner.Unit;
            if (owner == null)
            {
                return 0;
            }

            if (owner.GuaranteeNextProjectileCrit)
            {
                return 1;
            }

            if (owner.getHealthFraction() < owner.getData().GuranteeCritHealthFraction)
            {
                return 1;
            }
            
            // The bonuses add up. For example, 0.1 base plus 0.05 CritAddition plus 0.1 at full
            // health gives 0.25.
            float chance = m_data.CriticalHitChance;
            chance += owner.getData().CritAddition;
            if (owner.isAtMaxHealth())
            {
                chance += owner.getData().FullHealthCritAddition;
            }

            return chance;
        }

        /// <summary>
        /// Damage and velocity fall off from 100% on firing to the falloff value at max range
        /// </summary>
        /// <returns>Returns strength at current percentage of distance from range </returns>
       
        private float getFallOffMultiplier(float falloff)
        {
            // Fraction of range travelled, clamped to 0 to 1, then blended from 1 toward the
            // falloff. For example, Range 10 at distance 5 with falloff 0.5 gives 0.75.
            var val = MathHelper.Clamp(Vector2.Distance(SpawnLocation, m_location) / m_data.Range, 0, 1);
            return MathHelper.Lerp(1.0f, falloff, val);
        }

        /// <summary>
        /// Computes damage in order: roll, flat addition, multiplier, self-damage factor, falloff,
        /// crit. It truncates to int at each multiply, deals the damage, then handles kill or
        /// damage bookkeeping, effects, visuals, force, the hit list and rumble. For example, a
        /// roll of 14, plus 2, times 1.5 is 24; falloff 0.75 makes 18; a 2x crit makes 36.
        /// </summary>
        private void applyImpact(LivingThing thing)
        {
            // Damage
            int damage = RandomMath.RandomInt(m_data.DamageLow, m_data.DamageHigh);
            damage += m_damageAddition;
            damage = (int)(damage * m_damageMultiplier);

            // Check if we want to damage the shooter (this is a multiplier that is 0 or 1)
            if (Owner.Unit == thing)
            {
                // Applied only when the victim is the shooter.
                damage = (int)(damage * m_data.SelfDamageMultiplier);
            }

            // A falloff of exactly 1 skips the distance calculation.
            if (m_data.DamageFalloff != 1.0f)
            {
                float fallOff = getFallOffMultiplier(m_data.DamageFalloff);
                damage = (int)(damage * fallOff);
            }

            // Critical Hit
            bool didCrit = false;
            var critChance = getCriticalHitChance();
            // Invulnerable targets never roll a crit, so their guaranteed crit is not used up.
            if (critChance > 0 && 
                !thing.isInvulnerable() &&
                RandomMath.RandomChance(critChance))
            {
                didCrit = true;
                damage = (int)(damage * m_criticalHitMultiplier);
                if (Owner.Unit != null)
                {
                    // A guaranteed crit is used up on the first crit that lands.
                    Owner.Unit.GuaranteeNextProjectileCrit = false;
                }
            }

            var victimUnit = thing as Unit;
            bool didHitArmor;
            // A true result is handled as a kill. didHitArmor tells whether armor blocked the hit.
            if (thing.takeDamage(damage, m_data.IgnoreArmor, m_shieldDamageMultiplier, didCrit, FiredBy, getImpactLocation(), out didHitArmor))
            {
                // spawnOnKill gets the damage scaled by the victim's damage-taken multiplier, and
                // its threshold test uses that value.
                spawnOnKill(thing, (int)(damage * thing.getDamageTakenMultiplier()));
                if (Owner.Unit != null)
                {
                    Owner.Unit.scoreKill(thing);
                }

                // m_numKills counts every kind of kill. m_numUnitKills counts only units, and only
                // unit kills update the kill-distance counter.
                ++m_numKills;
                if (victimUnit != null)
                {
                    ++m_numUnitKills;
                    // Set the counter if longer
                    ProgressHelper.setCounterIfHigher(ProgressManager.CounterSet.PROJECTILE_KILL_DISTANCES_SQRD, m_data.m_name, (int)m_currentDistanceSqrd);
                }
                // Kills count their full damage even when the victim was already low on health.
                m_numDamage += damage;
                QuestManager.onKill(this, thing, damage);
            }
            else if (!didHitArmor)
            {
                // Non-kill hits count damage only against vulnerable targets. Effects are still
                // tried on invulnerable units and filtered per effect in applyEffects.
                if (!thing.isInvulnerable())
                {
                    m_numDamage += damage;
                    QuestManager.onDamaged(this, thing, damage);
                }

                // Blocked hits never apply effects, because this branch runs only when armor did
                // not block.
                if (victimUnit != null)
                {
                    applyEffects(victimUnit, damage);
                }
            }

            // On-impact spawns happen for every hit, including kills and blocked hits.
            spawnOnImpact(thing);

            // A blocked hit shows the unit's block effect instead of the impact and crit visuals.
            if (didHitArmor)
            {
                if (victimUnit != null)
                {
                    var animation = AnimationManager.create(victimUnit.getData().BlockFx, getLocation(), 0);
                    if (animation != null)
                    {
                        animation.setZLocation(getZLocation());
                    }
                }
            }
            else
            {
                // Crit visuals are shown only for units. The crit graphic is turned to face back
                // along the projectile's path.
                if (victimUnit != null && didCrit)
                {
                    AudioManager.PlayCue3D(m_data.CriticalSound, victimUnit);

                    Camera.showImpactTexture(Color.Orange, 0.25f);
                    var loc = victimUnit.getLocation();
                    var crit = AnimationManager.create(m_data.CriticalFx, loc, m_angle + Math.PI);
                    if (crit != null)
                    {
                        crit.shiftZLocation(victimUnit.m_thingData.OverheadOffset / 2f);
                    }
                }

                impactGraphic(thing);

                if (victimUnit != null && victimUnit.getPlayer() != null && m_data.ImpactFilterDuration > 0)
                {
                    Camera.showImpactTexture(Color.Red.setOpacity(m_data.ImpactFilterOpacity), m_data.ImpactFilterDuration);
                }
            }
            
            // Knockback and upward force use the same distance falloff as damage, each with its
            // own falloff value.
            float velocity = m_data.ImpactVelocity;
            float verticalVelocity = m_data.ImpactUpwardVelocity;
            if (m_data.ImpactVelocityFalloff != 1.0f)
            {
                float fallOff = getFallOffMultiplier(m_data.ImpactVelocityFalloff);
                velocity *= fallOff;
                verticalVelocity *= fallOff;
            }

            // Force is applied even when armor blocked the hit.
            thing.applyForce(getImpactAngle(thing), velocity, m_data.ImpactAcceleration);
            thing.applyUpwardForce(verticalVelocity);
            
            // Adding the thing here makes checkForImpact ignore it for the rest of this
            // projectile's life.
            m_thingsHit.Add(thing);
            
            // Play some rumble
            if (victimUnit != null)
            {
                var player = victimUnit.getPlayer();
                if (player != null)
                {
                    player.requestPersistentRumble(m_data.ImpactRumbleIntensity, m_data.ImpactRumbleDuration);
                }
            }
        }

        /// <summary>
        /// The point passed to takeDamage as the hit location. Subclasses may override it.
        /// </summary>
        protected virtual Vector2 getImpactLocation()
        {
            return m_location;
        }

        /// <summary>
        /// Picks a random impact graphic for the victim's material and raises it by the configured
        /// offset, or by half the overhead height, scaled by the victim's current size against its
        /// data size.
        /// </summary>
        private void impactGraphic(LivingThing victim)
        {
            string graphic = null;
            switch (victim.getMaterial())
            {
                case LifeData.MaterialType.ORGANIC:
                    graphic = pickImpactGraphic(m_data.m_organicImpactGraphicNames);
                    break;
                
                case LifeData.MaterialType.PLANT:
                    graphic = pickImpactGraphic(m_data.m_plantImpactGraphicNames);
                    break;
                
                case LifeData.MaterialType.WOOD:
                    graphic = pickImpactGraphic(m_data.m_woodImpactGraphicNames);
                    break;

                case LifeData.MaterialType.STONE:
                    graphic = pickImpactGraphic(m_data.m_stoneImpactGraphicNames);
                    break;

                case LifeData.MaterialType.ICE:
                    graphic = pickImpactGraphic(m_data.m_iceImpactGraphicNames);
                    break;
                    
                case LifeData.MaterialType.METAL:
                    graphic = pickImpactGraphic(m_data.m_metalImpactGraphicNames);
                    break;

                case LifeData.MaterialType.HUMANOID:
                // Players share the humanoid graphics.
                case LifeData.MaterialType.PLAYER:
                    graphic = pickImpactGraphic(m_data.m_playerImpactGraphicNames);
                    break;
                    
                case LifeData.MaterialType.INVINCIBLE:
                    graphic = pickImpactGraphic(m_data.m_invincibleImpactGraphicNames);
                    break;
            }

            if (graphic != null)
            {
                var loc = victim.getLocation();
                var impactAni = AnimationManager.create(graphic, loc, m_angle + Math.PI);
                var offset = victim.m_lifeData.ImpactGraphicOffset;
                if (offset == 0)
                {
                    offset = victim.m_thingData.OverheadOffset / 2f; // Half height
                }

                // For example, an offset of 40 on a victim sized 64 against a data size of 32
                // becomes 80. A zero data width skips scaling.
                if (victim.m_thingData.Size.X > 0)
                {
                    offset *= ((float)victim.Size.X / victim.m_thingData.Size.X);
                }
                
                impactAni.shiftZLocation(offset);
            }
        }

        private string pickImpactGraphic(List<string> choices)
        {
            // An empty list returns null, so no graphic is created.
            if (choices.Count == 0)
            {
                return null;
            }
            var index = RandomMath.RandomInt(choices.Count);
            return choices[index];
        }

        private void applyEffects(Unit unit, int damage)
        {
            // One roll gates all effects. Each active effect then rolls its own proc chance. For
            // example, 0.5 times 0.5 gives a 25 percent chance for one effect.
            if (RandomMath.RandomChance(m_data.AllEffectsProcChance))
            {
                bool invulnerable = unit.isInvulnerable();

                // Apply effects to this unit
                foreach (var effectData in m_data.m_effects)
                {
                    if (!effectData.Active)
                    {
                        continue;
                    }

                    if (RandomMath.RandomChance(effectData.ProcChance))
                    {
                        // Invulnerable units receive only effects marked CanAffectInvulnerable.
                        if (!invulnerable || effectData.CanAffectInvulnerable)
                        {
                            unit.Status.addEffect(effectData, FiredBy, damage);
                        }
                    }
                }
            }
        }

 		/// <summary>
 		/// Spawn things upon a kill.
 		/// </summary>
        protected void spawnOnKill(LivingThing victim, int damage)
        {
            // Runs only when a kill spawn is set and the reported damage is strictly above the
            // threshold. For example, threshold 20 with damage 20 spawns nothing.
            if (m_spawnOnKill != null &&
                damage > m_spawnOnKillDamageThreshold)
            {
                ProjectileData data = null;
                // "this" reuses this projectile's own data instead of looking up a named
                // projectile.
                if (m_spawnOnKill.Equals("this"))
                {
                    data = m_data;
                }
                else
                {
                    data = GameDataManager.getProjectileData(m_spawnOnKill);
                }

                // Create projectile at a random angle
                var proj = ProjectileManager.create(data, FiredBy, victim.getLocation(), RandomMath.RandomDouble(Math.PI * 2.0f), null);
                // The child copies this projectile's damage range, flat addition and multiplier,
                // so it hits as hard as its parent.
                proj.inheritDamage(this);
                // The graphic name VICTIM makes the spawned projectile copy the victim's texture.
                if (data.Graphic == "VICTIM")
                {
                    proj.setTexture(victim.getTexture());
                }
            }
        }

        /// <summary>
        /// Spawns units, obstacles or projectiles at the detonation point, offset by SpawnOffsetY.
        /// The type comes from m_spawnOnImpactType, and any other type creates projectiles.
        /// </summary>
        protected void spawnOnDetonate()
        {
            if (m_data.SpawnOnDetonate == null)
            {
                return;
            }

            Vector2 location = getLocation() + new Vector2(0, m_data.SpawnOffsetY);

            // Spawned units belong to the weapon's owner and are marked as spawned by it.
            if (m_data.m_spawnOnImpactType == GameData.Type.UNIT)
            {
                // Spawn units at detonation
                for (int i = 0; i < m_data.SpawnOnImpactNum; ++i)
                {
                    var unit = UnitManager.createUnit(m_data.SpawnOnDetonate, location, m_firedBy.getOwner(), World.getMap());
                    unit.setSpawner(m_firedBy.getOwner());

                    var angle = getAngle();
                    if (m_data.SpawnSnapToNearestAngle > 0)
                    {
                        // Snaps the facing to the nearest multiple of the snap angle using integer
                        // thousandths of a radian. For example, a 90 degree snap is 1570 and an
                        // angle of 2.0 is 2000; the candidates are 1570 and 3140, and 1570 is
                        // closer, so the facing is 1.57.
                        int faceThreshold = (int)(MathHelper.ToRadians(m_data.SpawnSnapToNearestAngle) * 1000.0f);
                        int currentAngle = (int)(angle * 1000);
                        int angle1 = (currentAngle / faceThreshold) * faceThreshold;
                        int angle2 = angle1 + faceThreshold;
                        if (Math.Abs(currentAngle - angle2) < Math.Abs(currentAngle - angle1))
                        {
                            angle1 = angle2;
                        }
                        angle = angle1 / 1000.0f;
                    }
                    unit.setAngle(angle);
                    unit.setWeaponAngles(angle);
                }
            }
            else if (m_data.m_spawnOnImpactType == GameData.Type.OBSTACLE)
            {
                // Spawn obstacles at detonation
                for (int i = 0; i < m_data.SpawnOnImpactNum; ++i)
                {
                    ObstacleManager.create(m_data.SpawnOnDetonate, location, World.getMap());
                }
            }
            else
            {
                // Spawn projectiles at detonation
                ProjectileData data = null;
                // "this" makes every spawned projectile a copy of this projectile's data.
                if (m_data.SpawnOnDetonate.Equals("this"))
                {
                    data = m_data;
                }
                else
                {
                    data = GameDataManager.getProjectileData(m_data.SpawnOnDetonate);
                }

                for (int i = 0; i < m_data.SpawnOnImpactNum; ++i)
                {
                    var angle = getAngle();
                    // Without SpawnsKeepAngle, each child flies at a random angle.
                    if (!m_data.SpawnsKeepAngle)
                    {
                        angle = RandomMath.RandomDouble(Math.PI * 2.0f);
                    }

                    // These children do not inherit damage modifiers or ignore anything, unlike
                    // on-kill and on-impact spawns.
                    ProjectileManager.create(data, FiredBy, m_location, angle, null);
                }
            }
        }

        /// <summary>
        /// Spawn things upon impact.
        /// !!!
        /// Do not put interface related code such as Notifications (which pop up
        /// a tutorial) in here or you will get a bunch of tutorials verbose.
        /// Use them in Detonate instead as the projectile which creates this object
        /// is removed from the scene immediately there.
        /// It was a bug with sun lance pierce, enemies were telling you to press Q
        /// to pierce them, even after piercing the first enemy, due to this.
        /// </summary>
        protected void spawnOnImpact(LivingThing victim)
        {
            // Only projectile and unit spawn types are handled on impact. Obstacles spawn only on
            // detonation.
            if (m_data.SpawnOnImpact != null)
            {
                var location = getLocation() + new Vector2(0, m_data.SpawnOffsetY);
                // SpawnAtVictimLocation replaces the offset location entirely with the victim's
                // position.
                if (m_data.SpawnAtVictimLocation)
                {
                    location = victim.getLocation();
                }

                if (m_data.m_spawnOnImpactType == GameData.Type.PROJECTILE)
                {
                    ProjectileData data = null;
                    if (m_data.SpawnOnImpact.Equals("this"))
                    {
                        data = m_data;
                    }
                    else
                    {
                        data = GameDataManager.getProjectileData(m_data.SpawnOnImpact);
                    }

                    for (int i = 0; i < m_data.SpawnOnImpactNum; ++i)
                    {
                        var angle = RandomMath.RandomDouble(Math.PI * 2.0f);
                        var proj = ProjectileManager.create(data, FiredBy, location, angle, null);
                        // Each child ignores the victim so it cannot hit the thing that spawned it
                        // right away.
                        proj.ignore(victim);
                    }
                }
                else if (m_data.m_spawnOnImpactType == GameData.Type.UNIT)
                {
                    for (int i = 0; i < m_data.SpawnOnImpactNum; ++i)
                    {
                        var unit = UnitManager.createUnit(m_data.SpawnOnImpact, location, m_firedBy.getOwner(), m_map);
                        unit.setSpawner(m_firedBy.getOwner());
                    }
                }
            }
        }

        /// <summary>
        /// Adds to the hit list so checkForImpact excludes this thing. Null is ignored.
        /// </summary>
        private void ignore(LivingThing thingToIgnore)
        {
            if (thingToIgnore != null)
            {
                m_thingsHit.Add(thingToIgnore);
            }
        }

        /// <summary>
        /// Parent's damage values added to this when spawning new projectiles
        /// </summary>
        protected void inheritDamage(Projectile projectile)
        {
            // Writes the parent's damage range into this projectile's own data, then copies its
            // flat addition and multiplier.
            m_data.DamageLow = projectile.getData().DamageLow;
            m_data.DamageHigh = projectile.getData().DamageHigh;
            m_damageAddition = projectile.getDamageAddition();
            m_damageMultiplier = projectile.getDamageMultiplier();
        }

        /// <summary>
        /// A base value of 0 means the reflection strength comes entirely from the thing's
        /// reflection value.
        /// </summary>
        protected void reflect(LivingThing thing)
        {
            reflect(thing, 0);
        }

        /// <summary>
        /// Raises damage and speed by the combined reflection value, then either counters straight
        /// back or deflects at a random angle. It always uses up a bounce and records the thing as
        /// the last bounce thing.
        /// </summary>
        protected virtual void reflect(LivingThing thing, float baseReflectionValue)
        {
			      // Reversed heading, wrapped by clampAngle. It is the counter direction and the
			      // center of the random deflection.
			      double inversion = Functions.clampAngle(getAngle() + Math.PI);

            float reflectValue = baseReflectionValue + thing.getReflectionValue();

            // Any reflection value above 1 raises the damage multiplier by the excess, and values
            // below 1 lower it.
            m_damageMultiplier += reflectValue - 1;

            float speedMultiplier = 1;

            // The speed gain shrinks as the damage multiplier grows. For example, base 1 plus a
            // thing value of 0.5 gives 1.5; the multiplier goes from 1 to 1.5, and speed is
            // multiplied by 1 + 0.5/0.75, about 1.67.
            speedMultiplier += (reflectValue - 1) / (m_damageMultiplier * 0.5f);
            m_speed *= speedMultiplier;

            // Counter goes off!
            var victimUnit = thing as Unit;
            // Only a unit with a reflection value above 1 counters. This sets HasBeenCountered,
            // which blocks any further shouldReflect reflections.
            if (thing.getReflectionValue() > 1.0f && victimUnit != null)
            {
							  HasBeenCountered = true;
                victimUnit.onRangedCounter();

                // We want the normal angle back instead of the inversion.
							  setAngle(inversion);

                // Show status text and play sound effect over target's head
                if (victimUnit.isPlayerControlled())
                {
                    var statusFx = victimUnit.ThoughtBubble.queueUnique(victimUnit.getData().CounterIcon, GameDataManager.getDisplayName("Counter!"), 1.0f);
                    if (statusFx != null)
                    {
                        statusFx.TextColor = new Color(0, 212, 150);
                        statusFx.TextOutlineColor = Color.White;
                    }

                    Camera.showImpactTextureLowPriority(Color.White, 0.25f);
                    AudioManager.PlayCue3D("PerfectDeflect", this);
                }
                var player = victimUnit.getPlayer();
                if (player != null)
                {
                    player.requestPersistentRumble(m_data.CounterRumbleIntensity, m_data.CounterRumbleDuration);
                }
                ScriptManager.onProjectileCounter(thing);
            }
            else
            {
                // Rotate a little bit between [-MAX, MAX].
                double newAngle = RandomMath.RandomDouble(-Math.PI * 0.5f, Math.PI * 0.5f);

                // Use the inversion as the new angle
                double resultAngle = Functions.clampAngle(inversion + newAngle);   

				      // Deflection points somewhere within a quarter turn either side of straight
				      // back.
				      setAngle(resultAngle);
				      AudioManager.PlayCue3D(m_data.DeflectSound, this);
                if (victimUnit != null)
                {
                    victimUnit.onRangedBlock();
                    var player = victimUnit.getPlayer();
                    if (player != null)
                    {
                        player.requestPersistentRumble(m_data.DeflectRumbleIntensity, m_data.DeflectRumbleDuration);
                    }

                    // Mention to player that reflection isn't 100% effective
                    if (!victimUnit.isPlayerControlled() && victimUnit.getData().m_lifeData.ReflectionChance != 1)
                    {
                        var statusFx = victimUnit.ThoughtBubble.queueUnique("GUI\\Shell\\idol_mirror", GameDataManager.getDisplayName("Enemy_Reflection"), 0.6f);
                        if (statusFx != null)
                        {
                            statusFx.TextColor = new Color(34, 145, 31);
                            statusFx.TextOutlineColor = Color.White;
                        }
                    }
                }
                ScriptManager.onProjectileReflect(thing);
            }

            // Also decrements when the reflection came from shouldReflect, so the count can drop
            // below zero.
            --m_numBounces;
            // Prevents an immediate second hit on the same thing.
            m_lastBounceThing = thing;
            var anim = AnimationManager.create(thing.m_lifeData.ReflectFx, getLocation(), 0);
            if (anim != null)
            {
                anim.setZLocation(getZLocation());
            }
        }

        /// <summary>
        /// Picks the closest unfriendly unit that is within range, not already hit and in line of
        /// sight, then turns toward it and uses up one jump. Returns null with the jump count
        /// unchanged if none qualify.
        /// </summary>
        protected Unit jump()
        {
            Unit newTarget = null;
            double shortestDistanceSqrd = double.MaxValue;
            foreach (var unit in UnitManager.getUnfriendlyUnits(Owner))
            {
                double distanceSqrd = Functions.distanceSqrd(m_location, unit.getLocation());
                // Distance is measured from the current position, not the spawn point, using the
                // possibly modified range.
                if (distanceSqrd < shortestDistanceSqrd && // The closest target
                    distanceSqrd < Functions.sqr(m_data.Range) && // Within our projectile range
                    !hasHitThing(unit) && // Not the previous target
                    hasLineOfSight(unit)) // Has line of sight?
                {
                    shortestDistanceSqrd = distanceSqrd;
                    newTarget = unit;
                }
            }

            if (newTarget != null)
            {
                // Change angles
                var newAngle = Functions.getAngle(m_location, newTarget.getLocation());
                setAngle(newAngle);
                --m_numJumps;
            }

            return newTarget;
        }

        /// <summary>
        /// Spins the sprite by m_spinRate per tick, scaled by ticksPerSecond, and wraps the angle
        /// with clampAngle. It does not change the direction of travel.
        /// </summary>
        public void rotation(float ticksPerSecond)
        {
            m_rotation += m_spinRate * ticksPerSecond;
            m_rotation = (float)Functions.clampAngle((double)m_rotation);
        }

        protected bool hasHitThing(LivingThing thing)
        {
            return m_thingsHit.Contains(thing);
        }

        /// <summary>
        /// Computed from the projectile data so that weapon overlays don't leak in w/ damage/melee multipliers and
        /// mess up the number.
        /// </summary>
        public int getAvgDamage()
        {
            // Uses the midpoint of the data range, truncated, plus the flat addition, times the
            // crit multiplier, without m_damageMultiplier. For example, 10 to 15 gives 12; plus 2
            // is 14; times 1.5 is 21.
            return (int)(((int)((m_data.DamageLow + m_data.DamageHigh) / 2.0f) + m_damageAddition) * m_criticalHitMultiplier);
        }
        public int getRandomDamage()
        {
            // Same formula as the average, but with a random roll from the data range.
            return (int)((RandomMath.RandomInt(m_data.DamageLow, m_data.DamageHigh) + m_damageAddition) * m_criticalHitMultiplier);
        }

        public float getDamageMultiplier()
        {
            return m_damageMultiplier;
        }

        public int getDamageAddition()
        {
            return m_damageAddition;
        }

        public ProjectileData getData()
        {
            return m_data;
        }       

        public int getNumKills()
        {
            return m_numKills;
        }

        public int getNumDamage()
        {
            return m_numDamage;
        }

        public override string getName()
        {
            return m_data.m_name;
        }

        #region Modifiers
        public void modifySpeed(float value)
        {
            m_speed *= value;
        }

        /// <summary>
        /// Scales the range in m_data and recomputes the squared range so checkForImpact uses the
        /// new value.
        /// </summary>
        public void modifyRange(float value)
        {
            m_data.Range *= value;
            m_rangeSqrd = Functions.sqr(m_data.Range);
        }

        /// <summary>
        /// Multipliers compound. For example, 1.5 then 2 gives 3.
        /// </summary>
        public void multiplyDamage(float value)
        {
            m_damageMultiplier *= value;
        }

        public void addToDamage(int value)
        {
            m_damageAddition += value;
        }
        #endregion
        
        /// <summary>
        /// Releases the weapon through setFiredBy, which disposes it, and clears the owner handle
        /// so a pooled instance keeps no links to its last shooter.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            
            setFiredBy(null);
            m_owner = UnitManager.UnitHandle.NO_UNIT;
        }

        public virtual double getImpactAngle()
        {
            return m_angle;
        }

        /// <summary>
        /// Knockback points from the projectile to the victim, not along the flight path.
        /// </summary>
        public virtual double getImpactAngle(LivingThing victim)
        {
            return Functions.getAngle(getLocation(), victim.getLocation());
        }

        /// <summary>
        /// Claims ownership of the new weapon before disposing the old one. Passing null only
        /// disposes the current weapon.
        /// </summary>
        private void setFiredBy(Weapon weapon)
        {
            var oldWeapon = m_firedBy;
            m_firedBy = weapon;
            if (m_firedBy != null)
            {
                m_firedBy.claimOwnership();
            }

            if (oldWeapon != null)
            {
                oldWeapon.Dispose();
            }
        }

        /// <summary>
        /// Set once by detonate and reset by init. updateSelf reports the projectile dead while it
        /// is set.
        /// </summary>
        public bool Detonated
        {
            get;
            private set;
        }

        public bool HasPerfectChargeBonus
        {
            get;
            private set;
        }

        public int ClipShotNum
        {
            get;
            private set;
        }

        public bool LastShot
        {
            get;
            private set;
        }

				/// <summary>
				/// Set when a unit counters this projectile and cleared in init. While set,
				/// shouldReflect is not consulted.
				/// </summary>
				public bool HasBeenCountered
				{
					get;
					private set;
				}
    }
}
