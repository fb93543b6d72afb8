/*
 * Flies a projectile along a ballistic arc. `init` picks a launch angle and speed so the arc
 * covers a chosen ground distance. Each frame, `move` recomputes height in closed form from the
 * time since `m_launchTime` and shifts the ground position by the horizontal share of the speed.
 * `move` only raises the `m_impact` or `m_fallIntoPit` flags, and `updateSelf` acts on them in the
 * same frame: it plays impact effects, detonates, sinks into a pit, or parks the projectile for
 * remote detonation. `bounce` and `reflect` restart the arc by resetting `m_launchTime` and
 * `m_startZ` to the current height, so the height formula continues smoothly from there.
 */
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;

namespace FENRELIX.Code.Combat
{
    public class LobProjectile : Projectile
    {
        /// <summary>
        /// Launch elevation in radians. In `move`, its sine gives the vertical share of `m_speed`
        /// and its cosine the horizontal share.
        /// </summary>
        double m_theta;
        /// <summary>
        /// Time origin of the current arc. It is reset on the delayed start, on each bounce and on
        /// each reflect.
        /// </summary>
        float m_launchTime;
        Vector2 m_impactLocation = Vector2.Zero;
        /// <summary>
        /// Height the current arc starts from, fed into the height formula in `move`.
        /// </summary>
        float m_startZ;
        double m_fireDistance;
        bool m_impact;
        bool m_fallIntoPit;
        /// <summary>
        /// Compared against `AudioManager.NOT_PLAYING_ID` so the falling sound starts only once;
        /// `updateSelf` stops it on impact.
        /// </summary>
        int m_fallSoundCue;

        public LobProjectile() : base()
        {

        }

        public override void init(ProjectileData data, Weapon firedBy, Vector2 location, double angle, Map map)
        {
            base.init(data, firedBy, location, angle, map);
            m_impact = false;
            m_fallIntoPit = false;
            m_impactLocation = Vector2.Zero;
            LivingThing target = firedBy.getOwner().getTargetThing();
            if (target != null && m_data.AutoAdjustForTarget)
            {
                // Aims short of the target by a random fraction of the lead factor times the
                // target's speed, but never closer than the weapon's minimum range.
                m_fireDistance = Functions.distance(m_location, target.getLocation());
                double leadAmount = RandomMath.RandomDouble(m_data.LeadFactor);
                m_fireDistance -= leadAmount * target.getSpeed();
                if (m_fireDistance < firedBy.getMinRange())
                    m_fireDistance = firedBy.getMinRange();
                // At 45 degrees sin(2θ) is 1, so the range equation R = v² sin(2θ) / g solved for
                // v becomes sqrt(g·d). For example, g = 1000 and d = 400 give v ≈ 632.
                m_theta = 45 * Math.PI / 180;
                m_speed = (float)Math.Sqrt((m_data.Gravity * m_fireDistance) / Math.Sin(2 * m_theta));
                float speedAdjust = RandomMath.RandomFloat(-m_data.SpeedVariance, m_data.SpeedVariance);
                m_speed += speedAdjust;
            }
            else
            {
                m_fireDistance = m_data.Range;
                // Inverse range equation for a fixed speed. When g·d exceeds v², the asin argument
                // is above 1 and yields NaN, so the 45 degree maximum-range angle is used instead.
                m_theta = 0.5 * Math.Asin((m_data.Gravity * m_fireDistance) / Functions.sqr(m_speed));
                if (double.IsNaN(m_theta))
                {
                    m_theta = 45 * Math.PI / 180;
                }
                // Takes the complementary angle, which gives the same range on a higher arc: 30
                // degrees becomes 60, while the 45 degree fallback stays 45.
                m_theta = (90 * Math.PI / 180) - m_theta;
                float speedAdjust = RandomMath.RandomFloat(-m_data.SpeedVariance, m_data.SpeedVariance);
                m_speed += speedAdjust;
            }

            m_launchTime = World.getElapsedTime();
            m_startZ = getZLocation();

            // Slows launches that start higher up by a factor of 1200 / (1200 + z). A launch at z
            // = 0 keeps its speed, and one at z = 1200 is halved.
            m_speed *= 1 - m_startZ / (1200 + m_startZ);

            DrawLayer = DrawLayer.FLYING;
        }

        public override LifeStatus updateSelf(float ticksPerSecond)
        {
            // Delayed launch: the projectile waits until `m_startTime` passes and dies if its
            // owner is gone. It then jumps to the owner's fire location and restarts the arc clock
            // so flight begins from there.
            if (!m_hasStarted)
            {
                Unit owner = Owner.Unit;
                if (owner == null)
                {
                    return LifeStatus.DEAD;
                }

                if (!World.isTimePast(m_startTime))
                {
                    return LifeStatus.ALIVE;
                }

                m_hasStarted = true;
                setLocation(owner.getFireLocation(FiredBy));
                m_launchTime = World.getElapsedTime();
            }

            // An expired fuse detonates the projectile whatever its flight state.
            if (World.isTimePast(m_fuseEndTime))
            {
                detonate();
                return LifeStatus.DEAD;
            }

            // After landing in remote-detonation mode, the projectile only follows the thing it is
            // attached to until something sets `Detonated`. This branch also keeps the impact
            // effects below from replaying on later frames.
            if (m_waitingForRemoteDetonation)
            {
                if (Detonated)
                {
                    return LifeStatus.DEAD;
                }

                if (m_attachedTo != null)
                {
                    setLocation(m_attachedTo.getLocation());
                }
                return LifeStatus.ALIVE;
            }

            move(ticksPerSecond);

            if (m_animation != null)
                m_animation.update(ticksPerSecond);
            ghost(m_data.GhostInterval, m_data.GhostDuration, m_angle, Vector2.Zero);

            // A projectile sinking into a pit keeps moving while its speed decays by 8% per frame.
            // It is removed once its camera-based draw scale falls below 0.05.
            if (m_fallIntoPit)
            {
                m_speed *= 0.92f;
                float zLoc = getZLocation();
                float distance = getDistanceFromCamera(zLoc);
                if (getDrawScale(distance) < 0.05f)
                {
                    return LifeStatus.DEAD;
                }
                else
                {
                    return LifeStatus.ALIVE;
                }
            }

            if (m_impact)
            {
                // Runs on the same frame `move` set `m_impact`. Every path below either returns
                // `DEAD` or sets `m_waitingForRemoteDetonation`, so these effects play once.
                AudioManager.StopCue(m_fallSoundCue);
                AudioManager.PlayCue3D(m_data.ImpactSound, this);
                PlayerManager.getPlayer().requestPersistentRumble(m_data.ImpactRumbleIntensity, m_data.ImpactRumbleDuration);
                if (m_data.RemoteDetonate)
                {
                    if (Owner.Unit != null)
                    {
                        Owner.Unit.addRemoteDetonateProjectile(this);

                        m_waitingForRemoteDetonation = true;

                        // Sticky projectiles attach to the first living thing overlapping their
                        // area, and the waiting branch above then tracks that thing's location.
                        if (m_data.Sticky)
                        {
                            using (GridManager.CollisionParameters collisionParameters = GridManager.CollisionParameters.create())
                            {
                                collisionParameters.ObstacleCheck = GridManager.CheckType.BOUNDING;
                                collisionParameters.UnitCheck = GridManager.CheckType.BOUNDING;
                                collisionParameters.BoundBox = getArea();
                                using (GridManager.CollisionResult result = GridManager.detectCollisions(collisionParameters))
                                {
                                    m_attachedTo = result.FirstLivingThing();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without an owner unit to register with, remote detonation is impossible,
                        // so the projectile detonates at once.
                        detonate();
                        return LifeStatus.DEAD;
                    }
                }
                else
                {
                    detonate();
                    return LifeStatus.DEAD;
                }
            }

            return LifeStatus.ALIVE;
        }

        protected override void move(float ticksPerSecond)
        {
            // Height is z = z0 + v·sinθ·t − ½·g·t². For example, with z0 = 0, v·sinθ = 500 and g =
            // 1000, the height at t = 0.5 is 250 − 125 = 125, which is the apex; it lands at t =
            // 1.
            float timeSinceFire = World.getElapsedTime() - m_launchTime;
            float lastZ = m_zLocation;

            m_zLocation = m_startZ + (float)(m_speed * Math.Sin(m_theta) * timeSinceFire ) - 0.5f * m_data.Gravity * Functions.sqr(timeSinceFire);

            // Starts the falling sound on the first frame the height drops, which is just past the
            // apex.
            if (m_data.LobFallSound != null && m_fallSoundCue == AudioManager.NOT_PLAYING_ID && m_zLocation < lastZ)
            {
                m_fallSoundCue = AudioManager.PlayCue3D(m_data.LobFallSound, this);
            }

            // Horizontal motion is stepped each frame, unlike height, which comes from total
            // elapsed time.
            double distance = m_speed * (Math.Cos(m_theta)) * ticksPerSecond;

            setLocation(Functions.shift(m_location, m_angle, (float)(distance)));

            // Collisions are tested only near the ground (height 100 or less), after launch, and
            // never while sinking into a pit.
            if (timeSinceFire > 0 && m_zLocation <= 100 && !m_fallIntoPit)
            {
                using (GridManager.CollisionParameters collisionParameters = GridManager.CollisionParameters.create())
                {
                    collisionParameters.ObstacleCheck = GridManager.CheckType.BOUNDING;
                    collisionParameters.UnitCheck = GridManager.CheckType.BOUNDING;
                    collisionParameters.TerrainCheck = GridManager.CheckType.BOUNDING;
                    collisionParameters.BoundBox = getArea(getLocation());
                    collisionParameters.Polygon = getGeometry().getPolygon();
                    collisionParameters.CheckObstacles = false;
                    collisionParameters.CheckUnits = true;
                    collisionParameters.IgnoreFriendly = !m_data.AffectsFriends;
                    collisionParameters.IgnoreUnfriendly = !m_data.AffectsEnemies;
                    collisionParameters.FriendTest = Owner.Unit;
                    collisionParameters.MaximumZ = m_startZ;
                    // Terrain is tested only once the projectile reaches ground level, which is
                    // where pit detection happens.
                    collisionParameters.CheckTerrain = (m_zLocation <= 0 && !m_fallIntoPit);
                    if (!m_data.AffectsSelf)
                    {
                        if (Owner.Unit != null)
                        {
                            collisionParameters.Ignores.Add(Owner.Unit);
                        }
                    }
                    using (GridManager.CollisionResult result = GridManager.detectCollisions(collisionParameters))
                    {
                        foreach (Unit unit in result.UnitCollisions)
                        {
                            // Dead, dodging and just-reflected units are skipped. A reflecting
                            // unit turns the projectile and the loop goes on, while any other hit
                            // unit ends the move as an impact and skips the spin update.
                            if (!unit.isDead() && !unit.isDodging() && unit != m_lastBounceThing)
                            {
                                if (unit.shouldReflect(m_angle))
                                {
                                    reflect(unit);
                                }
                                else
                                {
                                    m_impact = true;
                                    return;
                                }
                            }
                        }
                        if (m_zLocation <= 0)
                        {
                            // On ground contact the height is clamped to 0. If the ground is not
                            // solid, the projectile falls into a pit and draws below the terrain;
                            // otherwise it bounces when a multiplier is set or impacts.
                            m_impactLocation = m_location;
                            m_zLocation = Functions.clamp(m_zLocation, 0, m_zLocation);
                            if (!result.OnSolidGround)
                            {
                                DrawLayer = DrawLayer.SUBTERRAIN;
                                m_fallIntoPit = true;
                            }
                            else
                            {
                                if (m_data.BounceSpeedMultiplier > 0)
                                {
                                    bounce(m_data.BounceSpeedMultiplier);
                                }
                                else
                                {
                                    m_impact = true;
                                }
                            }
                            return;
                        }
                    }
                }
            }

            // Spin is applied only on frames that end without a collision return.
            m_rotation += ticksPerSecond * m_data.m_spinRate;
        }

        private void bounce(float speedMultiplier)
        {
            // Restarts the arc from the current height at a scaled speed with the same elevation.
            // A multiplier of 0.5 halves both the rise and the ground speed.
            m_launchTime = World.getElapsedTime();
            m_startZ = m_zLocation;

            m_speed *= speedMultiplier;
            AudioManager.PlayCue3D(m_thingData.TouchdownSound, this);
        }
        
        protected override void reflect(LivingThing thing, float baseReflectionValue)
        {
            m_launchTime = World.getElapsedTime();
            m_startZ = m_zLocation;

            // Reverses the heading. The unit's reflection value, minus one, is added to the damage
            // multiplier.
            double newAngle = Functions.clampAngle(getAngle() + Math.PI);
            m_damageMultiplier += thing.getReflectionValue() - 1;

            Unit unit = thing as Unit;

            // A reflection value above 1 is a counter: speed doubles and the projectile flies
            // straight back. Otherwise it is a block: speed halves and the return heading is
            // scattered by up to 45 degrees either way.
            if (thing.getReflectionValue() > 1 && unit != null)
            {
                unit.onRangedCounter();
                m_speed *= 2;
                setAngle(newAngle);
                unit.ThoughtBubble.queueUnique(unit.getData().CounterIcon, GameDataManager.getDisplayName("Counter!"), 1);
                AudioManager.PlayCue3D("PerfectDeflect", this);
                Camera.showImpactTexture(Color.White, 0.25f);
            }
            else
            {
                unit.onRangedBlock();
                m_speed *= 0.5f;
                double offset = RandomMath.RandomDouble(-Math.PI / 4, Math.PI / 4);
                double final = Functions.clampAngle(newAngle + offset);
                setAngle(final);
                AudioManager.PlayCue3D("ShieldDeflect", this);
                // The reflection notice is shown only for computer-controlled units whose
                // reflection chance is not exactly 1.
                if (!unit.isPlayerControlled())
                {
                    if (unit.getData().m_lifeData.ReflectionChance != 1)
                    {
                        UnitThoughtBubble.StatusFx fx = unit.ThoughtBubble.queueUnique("GUI\\Shell\\idol_mirror", GameDataManager.getDisplayName("Enemy_Reflection"), 0.6f);
                        if (fx != null)
                        {
                            fx.TextColor = new Color(34, 145, 31);
                            fx.TextOutlineColor = Color.White;
                        }
                    }
                }
            }
            // Uses up a bounce and records the reflector so the next collision pass in `move`
            // ignores it.
            m_numBounces--;
            m_lastBounceThing = thing;
        }
    }
}
