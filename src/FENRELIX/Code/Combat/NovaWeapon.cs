/*
 * Fires a ring of projectiles around the owner. NumProjectiles of them start BarrelLength from the
 * owner, spaced evenly around a full circle from angle 0, with no target. It does not use
 * GunWeapon's fire or its attack counting; baseFire does its own effects, sounds, ammo and camera
 * work. It then applies the inherited damage, range and speed scaling to each projectile, and has
 * its own pool, set up by initNovaPool.
 */
using System;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Combat
{
    public class NovaWeapon : GunWeapon
    {
        /// <summary>
        /// Separate from GunWeapon's pool; create throws until initNovaPool has run.
        /// </summary>
        private static Pool<NovaWeapon> s_pool;
        private Pool<NovaWeapon> m_pool;

        public static void initNovaPool()
        {
            s_pool = new Pool<NovaWeapon>(16,
                                          delegate(Pool<NovaWeapon> p) { return new NovaWeapon(p); }
                                         );
            PoolManager.add(s_pool);
        }

        public static NovaWeapon create(
            WeaponData data, Unit owner, Map map)
        {
            NovaWeapon nova = s_pool.Fetch();
            nova.init(data, owner, map);
            return nova;

        }

        public static void logPoolStats() { }
        private NovaWeapon(Pool<NovaWeapon> pool)
        {
            m_pool = pool;
        }

        protected override FireResult fire(Vector2 spawnLocation)
        {
            // Effects run before spawning. m_numAttacksOnTarget is not updated here, so
            // calcDamageAddition uses whatever value it already holds.
            baseFire(m_owner, spawnLocation);

            Vector2 targetlocation = m_owner.getLocation();
            // With 8 projectiles the step is π/4, giving angles 0, π/4 … 7π/4.
            double angleStep = ((Math.PI * 2) / m_data.NumProjectiles);
            double angle = 0f;

            for (int i = 0; i < m_data.NumProjectiles; ++i)
            {
                Vector2 location = new Vector2(targetlocation.X, targetlocation.Y);
                // Each projectile starts BarrelLength out along its own angle, so the ring begins
                // at that radius.
                location = Functions.shift(location, angle, m_data.BarrelLength);

                Projectile projectile = ProjectileManager.create(m_projectileData, this, location,
                                                          angle, (LivingThing)null);
                if (m_data.ProjectileFrameInterval > 0f)
                {
                    projectile.pauseForFrames((int)Math.Round(i * m_data.ProjectileFrameInterval));
                }

                ProjectileData data = projectile.getData();
                projectile.addToDamage(calcDamageAddition());
                projectile.multiplyDamage(calcDamageMultiplier());
                // Range is scaled on the data object that the projectile returns, using the
                // charge-based range multiplier.
                data.Range *= calcRangeMultiplier();

                if (m_data.ChargeSpeedMultiplier > 0)
                {
                    // Same interpolation as calcSpeedMultiplier: ChargeSpeedMultiplier 2 at half
                    // charge gives 1.5.
                    float speed = 1f + (getFractionCharged() * (m_data.ChargeSpeedMultiplier - 1f));
                    projectile.modifySpeed(speed);
                }
                angle += angleStep;
            }

            return FireResult.Normal;
        }

        private void baseFire(Unit unit, Vector2 spawnLocation)
        {
            applySelfEffects();

            AnimationManager.create(m_data.FireGraphic, m_owner, m_owner.getLocation(),
                m_angle);

            AnimationManager.create(m_data.FireFxB, m_owner, m_owner.getLocation(),
                m_angle);

            if (m_data.FireZoom > 0f)
            {
                Camera.requestZoom("WEAPON", m_data.FireZoom, m_data.Cooldown + 0.05f);
            }

            if (m_data.UnhingeCameraDuration > 0f)
            {
                Camera.TrackPlayers = false;
            }

            // Ammo is spent only on the first shot of a clip, together with the clip-start effect
            // and sound.
            if (ClipShotNum == 1)
            {
                spendAmmo(1);
                AnimationManager.create(m_data.ClipStartFx, m_owner,
                    m_owner.getLocation(), m_angle);

                AudioManager.PlayCue3D(m_data.ClipStartSound, getOwner());
            }

            int fireSound = AudioManager.PlayCue3D(m_data.FireSound, getOwner());

            // Keeps the first recorded fire sound id; later ids are not stored while one is held.
            if (m_fireSound == AudioManager.NOT_PLAYING_ID)
            {
                m_fireSound = fireSound;
            }

            AudioManager.PlayCue3D(m_data.FireSound2, getOwner());

            // Destroys the unit passed in, which fire passes as the owner, after all effects have
            // started.
            if (m_data.DestroyUser)
            {
                unit.destroy();
            }
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
