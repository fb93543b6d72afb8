/*
 * Teleports the owning unit a set distance along its facing, or at a random angle, and can stop
 * short of its current target. After a successful jump it leaves a trail of ghost effects along
 * the path actually travelled and spawns the weapon's projectile at the owner's feet. Instances
 * come from a shared pool: initPool must run before create, create fetches and initialises one,
 * and Dispose hands it back to the pool it came from. canFire adds checks that the owner is alive
 * and able to move on top of the base rules.
 */
using System;
using System.Linq;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Combat
{
    public sealed class BlinkWeapon : Weapon
    {
        /// <summary>
        /// Shared pool that create draws from; it is null until initPool has run, so calling create
        /// earlier throws.
        /// </summary>
        private static Pool<BlinkWeapon> s_pool;
        /// <summary>
        /// Pool this instance was built by, kept so Dispose can return the object there.
        /// </summary>
        private Pool<BlinkWeapon> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<BlinkWeapon>(0,
                                          delegate(Pool<BlinkWeapon> p) { return new BlinkWeapon(p); }
                                         );
            PoolManager.add(s_pool);
        }

        public static BlinkWeapon create(
            WeaponData data, Unit owner, Map map)
        {
            BlinkWeapon obj = s_pool.Fetch();
            obj.init(data, owner, map);
            return obj;
        }

        public static void logPoolStats() { }
        private BlinkWeapon(Pool<BlinkWeapon> pool)
        {
            m_pool = pool;
        }

        protected override FireResult fire(Vector2 spawnLocation)
        {
            float index = 0f;
            // The default jump length comes from the projectile data's Range, not from a weapon
            // field.
            float blinkDistance = m_projectileData.Range;
            double blinkAngle = m_owner.getAngle();

            if (m_projectileData.IgnoreFireAngle)
            {
                blinkAngle = RandomMath.RandomAngle();
            }

            LivingThing target = m_owner.getTargetThing();
            if (target != null && m_projectileData.AutoAdjustForTarget)
            {
                float targetRange = m_owner.getPrimaryWeapon().getRange();
                // Stops short so the target ends up within 90% of the primary weapon's range. With
                // a target 500 units away and a range of 200, the gap is 500 - 180 = 320, so a
                // Range of 400 is cut to 320. If the target is already within 180, the gap clamps
                // to 0 and the owner does not move.
                float distanceToTarget = MathHelper.Max(Functions.distance(m_owner.getLocation(),
                                                                              target.getLocation())
                                                        - (targetRange * 0.9f), 0);
                blinkDistance = MathHelper.Min(blinkDistance, distanceToTarget);
            }

            Vector2 origin = m_owner.getLocation();
            Vector2 destination = Functions.shift(m_owner.getLocation(), blinkAngle, blinkDistance);
            // teleportTo can refuse the move or land somewhere else. Ghosts and the projectile are
            // therefore produced only on success, and they are measured from the owner's real new
            // location rather than from destination.
            if(m_owner.teleportTo(destination, true)==true)
            {
                double angle = Functions.getAngle(origin, m_owner.getLocation());
                float len = Vector2.Distance(origin, m_owner.getLocation());

                // Places one ghost every 75 units of real travel and raises the value passed as
                // index by 0.25 for each one. A 300-unit blink gives ghosts at 0, 75, 150 and 225
                // with values 0 to 0.75.
                for(float i = 0; i < len; i += 75f)
                {
                    Vector2 ghostLocation = Functions.shift(origin, angle, i);
                    VisualFx ghost = VisualFxFactory.createGhostFx(m_owner.getTexture(), ghostLocation, 0,
                                                                   index, m_owner.getScale(),
                                                                   m_owner.shouldMirror(), m_map);
                    m_map.addVisualFx(ghost);
                    index += 0.25f;
                }

                Vector2 livingLocation = m_owner.getLocation();
                // The projectile spawns at the bottom edge of the owner's area, directly below its
                // centre.
                livingLocation.Y = m_owner.getArea().Bottom;
                ProjectileManager.create(m_projectileData, this, livingLocation,
                                          m_owner.getAngle());
                if(m_owner.isPlayerControlled())
                {
                    Camera.moveToOverDuration(m_owner, 0.5f);
                }
            }

            // Base fire runs whether or not the teleport succeeded, and its result is what the
            // caller receives.
            return base.fire(spawnLocation);
        }

        protected override bool canFire()
        {
            if (base.canFire() == false)
            {
                return false;
            }

            if (m_owner.isDead())
            {
                return false;
            }

            if (m_owner.Status.CanMove == false)
            {
                return false;
            }

            return true;
        }
        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
