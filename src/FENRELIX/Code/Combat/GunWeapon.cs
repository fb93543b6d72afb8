/*
 * Fires volleys of projectiles from a pooled gun and tracks repeat attacks on the same target.
 * Each shot counts consecutive attacks on that target, lets the base class do the common firing
 * work, then spawns NumProjectiles projectiles. These are offset by index from the spawn point,
 * given random angles within the spread, and can be staggered by frame pauses. The attack counter
 * feeds calcDamageAddition and the hand-off to a second weapon in checkAlternateWeapon, and
 * postFire stores the target that the next fire compares against. Static and instance helpers turn
 * cooldown, charge, clip and reload times into rates for stats. Subclasses are built through the
 * protected parameterless constructor, which leaves this class's pool unset, so they must override
 * Dispose.
 */
using System;
using System.Linq;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Combat
{
    public class GunWeapon : Weapon
    {
        /// <summary>
        /// Spacing between projectiles of one volley, multiplied by each projectile's index, so the
        /// first projectile sits on the spawn point.
        /// </summary>
        private float m_projectileOffset;
        /// <summary>
        /// Bonus damage added per consecutive attack on the same target; see calcDamageAddition.
        /// </summary>
        private int m_damageAcceleration;

        private static Pool<GunWeapon> s_pool;
        private Pool<GunWeapon> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<GunWeapon>(194,
                                          delegate(Pool<GunWeapon> p) { return new GunWeapon(p); }
                                         );
            PoolManager.add(s_pool);
        }

        public static GunWeapon create(
            WeaponData data, Unit owner, Map map)
        {
            GunWeapon gun = s_pool.Fetch();
            gun.init(data, owner, map);
            return gun;
        }

        public static void logPoolStats() { }

        protected GunWeapon()
        {
        }

        private GunWeapon(Pool<GunWeapon> pool)
        {
            m_pool = pool;
        }

        /// <summary>
        /// Clears the two fields this class adds, alongside the base class reset.
        /// </summary>
        protected override void defaults()
        {
            base.defaults();
            m_projectileOffset = 0f;
            m_damageAcceleration = 0;
        }

        public override void init(WeaponData data, Unit owner, Map map)
        {
            base.init(data, owner, map);

            m_projectileOffset = data.ProjectileOffset;
            m_damageAcceleration = data.DamageAcceleration;
        }

        protected override bool canFire()
        {
            if (base.canFire() == false)
            {
                return false;
            }

            // The target check applies only when the data sets RequiresTarget. In that case a
            // missing target or a misaligned barrel blocks the shot.
            if (m_owner != null)
            {
                LivingThing thing = m_owner.getTargetThing();
                if (m_data.RequiresTarget)
                {
                    if (thing == null || !isBarrelAligned(thing))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        protected override Weapon checkAlternateWeapon(Vector2 spawnLocation)
        {
            // After at least one earlier attack on the same target, firing passes to
            // SecondAttackWeapon, which copies this weapon's state and pulls its own trigger. If
            // the owner has no such weapon, the base class decides.
            Weapon altGun = m_owner.getWeapon(m_data.SecondAttackWeapon);
            if (altGun != null && m_numAttacksOnTarget > 0)
            {
                altGun.inheritState(this);
                altGun.pullTrigger(spawnLocation);
                return altGun;
            }

            return base.checkAlternateWeapon(spawnLocation);
        }

        protected override FireResult fire(Vector2 spawnLocation)
        {
            // m_lastTarget is written in postFire, so this compares against the previous shot's
            // target. A change of target resets the count to 0, while repeated shots at the same
            // target, or repeated shots with no target, count up.
            if(m_owner != null && m_lastTarget == m_owner.getTargetThing())
            {
                m_numAttacksOnTarget ++;
            }
            else
            {
                m_numAttacksOnTarget = 0;
            }

            // With ResetAfterAttack 3, consecutive shots on one target count 0, 1, 2, and the
            // fourth reaches 3 and wraps to 0, so the damage bonus cycles. A value of 0 disables
            // the wrap.
            if (m_data.ResetAfterAttack > 0)
            {
                if (m_numAttacksOnTarget >= m_data.ResetAfterAttack)
                {
                    m_numAttacksOnTarget = 0;
                }
            }

            // Projectiles spawn only when base fire reports Normal; any other result is returned
            // unchanged.
            FireResult result = base.fire(spawnLocation);
            if (result != FireResult.Normal)
            {
                return result;
            }

            // A non-empty RandomProjectile list overrides m_projectileData and is re-rolled for
            // every projectile, so one volley can mix projectile types.
            if(m_validProjectileData || m_data.RandomProjectile.Count > 0)
            {
                ProjectileData projectileData = m_projectileData;

                for (int i = 0; i < m_data.NumProjectiles; ++i)
                {
                    if(m_data.RandomProjectile.Count > 0)
                    {
                        int type = RandomMath.RandomInt(m_data.RandomProjectile.Count);
                        projectileData = GameDataManager.getProjectileData(m_data.RandomProjectile[type]);
                    }

                    Vector2 location = spawnLocation;
                    // The offset grows with i: with an offset of 10, the third projectile (i = 2)
                    // sits 20 units from the spawn point.
                    location.Y += (float)(Math.Cos(m_angle) * i * m_projectileOffset);
                    location.X += (float)(Math.Sin(m_angle) * i * m_projectileOffset);

                    // Each projectile gets its own random angle inside the spread.
                    double projectileAngle = calcFireAngle(m_owner);

                    Projectile projectile = ProjectileManager.create(projectileData, this, location,
                                                              projectileAngle, m_owner.getTargetThing(),
                                                              m_data.Spread);
                    if (m_data.ProjectileFrameInterval > 0f)
                    {
                        // Staggers the projectiles: an interval of 2 pauses them 0, 2, 4 … frames.
                        int pauseFrames = (int)Math.Round(i * m_data.ProjectileFrameInterval);
                        projectile.pauseForFrames(pauseFrames);

                        if(m_data.PlayFireSoundForPausedProjectiles && i > 0)
                        {
                            // Converts frames to seconds at 60 per second, so a 30-frame pause
                            // plays the sound 0.5 s later. The first, unpaused projectile (i = 0)
                            // is skipped.
                            World.addDelayedGameEvent(pauseFrames/60f, playFireSound);
                        }
                    }
                }
            }

            return FireResult.Normal;
        }

        private void playFireSound()
        {
            AudioManager.PlayCue3D(m_data.FireSound, m_owner);
        }

        public int calcDamageAddition()
        {
            // A linear bonus: 3 consecutive attacks with DamageAcceleration 5 add 15.
            return m_numAttacksOnTarget * m_damageAcceleration;
        }

        public float calcDamageMultiplier()
        {
            float multiplier = m_owner.getDamageOutputMultiplier();
            if (m_data.ChargeDamageMultiplier > 0)
            {
                // Interpolates from 1 at no charge to ChargeDamageMultiplier at full charge. A
                // multiplier of 3 at half charge gives 1 + 0.5 × 2 = 2, and a value of 0 or less
                // leaves this step out.
                multiplier *= 1f + (getFractionCharged() * (m_data.ChargeDamageMultiplier - 1f));
            }

            if(isInPerfectChargeWindow())
            {
                // During the perfect-charge window, the product of the weapon's and the owner's
                // PerfectChargeBonus is stacked on top.
                multiplier *= m_data.PerfectChargeBonus * m_owner.getData().PerfectChargeBonus;
            }
            return multiplier;
        }

        public float calcRangeMultiplier()
        {
            float multiplier = 1.0f;
            if (m_data.ChargeRangeMultiplier > 0)
            {
                // Uses the same interpolation as damage: ChargeRangeMultiplier 2 at full charge
                // doubles the range.
                multiplier *= 1f + (getFractionCharged() * (m_data.ChargeRangeMultiplier - 1f));
            }
            return multiplier;
        }

        public float calcSpeedMultiplier()
        {
            float multiplier = 1.0f;
            if (m_data.ChargeSpeedMultiplier > 0)
            {
                multiplier = 1f + (getFractionCharged() * (m_data.ChargeSpeedMultiplier - 1f));
            }
            return multiplier;
        }

        protected override void postFire()
        {
            base.postFire();
            if(m_owner != null)
            {
                // Recorded after firing so that the next fire compares against this shot's target.
                m_lastTarget = m_owner.getTargetThing();
            }
        }

        private double calcFireAngle(Unit unit)
        {
            if (m_data.RandomFireAngle == true)
            {
                return RandomMath.RandomAngle();
            }

            // Picks a uniform offset within half the spread on either side. A spread of 0.2
            // radians allows up to 0.1 either way from m_angle, and clampAngle then wraps the
            // result.
            double halfSpread = getSpread() / 2f;
            double angle = RandomMath.RandomDouble(-halfSpread, halfSpread);

            return Functions.clampAngle(m_angle + angle);
        }

        public override float getAvergaeDPS()
        {
            // Damage per cooldown-plus-charge cycle times projectiles per shot; unlike
            // getRateOfFire, this ignores clips and reloads.
            return m_projectileData.Damage / (m_data.Cooldown + m_data.ChargeTime) * m_data.NumProjectiles;
        }

        public override float getRateOfFire()
        {
            return getRateOfFire(m_data.Cooldown);
        }

        public override float getRateOfFire(float cooldown)
        {
            // Without a clip, this is one volley per cooldown plus charge.
            if (m_data.ClipSize <= 0)
            {
                return 1f / (cooldown + m_data.ChargeTime) * m_data.NumProjectiles;
            }
            else
            {
                // A clip costs one charge, ClipSize - 1 cooldowns between its shots and one
                // reload. With cooldown 0.5, ClipSize 4, charge 0, reload 2 and 1 projectile, the
                // rate is 4 / (1.5 + 2) ≈ 1.14 per second.
                return 1f / (cooldown * (m_data.ClipSize - 1) + m_data.ChargeTime + m_data.ReloadTime) * m_data.NumProjectiles * m_data.ClipSize;
            }
        }

        /// <summary>
        /// Uses the same formula as the instance overload, but works from data alone without a
        /// weapon instance.
        /// </summary>
        public static float getRateOfFire(WeaponData data)
        {
            if (data.ClipSize <= 0)
            {
                return 1f / (data.Cooldown + data.ChargeTime) * data.NumProjectiles;
            }
            else
            {
                return 1f / (data.Cooldown * (data.ClipSize - 1) + data.ChargeTime + data.ReloadTime) * data.NumProjectiles * data.ClipSize;
            }
        }

        /// <summary>
        /// Gives the same value as the static getRateOfFire, written as rounds per clip over
        /// seconds per clip.
        /// </summary>
        public static float getRoundsPerSecond(WeaponData data)
        {
            float secondsPerFullClip;
            if (data.ClipSize <= 0)
            {
                secondsPerFullClip = data.Cooldown + data.ChargeTime;
                return (float) data.NumProjectiles/secondsPerFullClip;
            }
            secondsPerFullClip = data.ChargeTime + (data.Cooldown*(data.ClipSize - 1)) + data.ReloadTime;
            return (float) (data.ClipSize*data.NumProjectiles)/secondsPerFullClip;
        }

        public override float getValue(AttributeType attribute)
        {
            if (attribute == AttributeType.Spread)
            {
                // Spread is stored in radians but reported in degrees.
                return (float)Functions.radiansToDegrees(m_data.Spread);
            }
            else
            {
                return base.getValue(attribute);
            }
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
