/*
 * Simulates a lob without true height, using scale instead. `init` chooses a speed so that
 * deceleration by `m_simpleAceleration` brings the speed to zero at half the fire distance. Each
 * frame, `move` decelerates the projectile and grows its scale until that apex, then accelerates
 * it and shrinks it. Impact is flagged once the distance from the spawn point reaches the fire
 * distance, and `updateSelf` then detonates or parks the projectile for remote detonation.
 */
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using System;

namespace FENRELIX.Code.Combat
{
    public class LobProjectileCustom : Projectile
    {
        const float GRAVITY = 1024f;
        double m_theta;
        float m_launchTime;
        double m_fireDistance;
        bool m_pastApex;
        bool m_impact;
        float m_scaleChangePerSecond;

        public LobProjectileCustom() : base()
        {

        }

        public override void init(ProjectileData data, Weapon firedBy, Vector2 location, double angle, Map map)
        {
            base.init(data, firedBy, location, angle, map);

            // Aims at the target, shortened by a random lead times the target's speed and floored
            // at the weapon's minimum range.
            if (firedBy.getOwner().getTargetThing() != null)
            {
                LivingThing target = firedBy.getOwner().getTarget().getTargetThing();
                m_fireDistance = Functions.distance(m_location, target.getLocation());
                double leadAmount = RandomMath.RandomDouble(m_data.LeadFactor);
                m_fireDistance -= leadAmount * target.getSpeed();
                if (m_fireDistance < firedBy.getMinRange())
                    m_fireDistance = firedBy.getMinRange();
            }
            else
            {
                m_fireDistance = m_data.Range;
                m_speed = m_data.Speed;
                m_theta = 0.5 * Math.Asin((GRAVITY * m_fireDistance) / Functions.sqr(m_speed));
            }

            m_launchTime = World.getElapsedTime();
            // Solves d/2 = ½·a·t² for the time to the apex and gives the matching launch speed
            // a·t. For example, d = 400 and a = 200 give t ≈ 1.41 and speed ≈ 283.
            float timeToCover = (float)Math.Sqrt((2 * (m_fireDistance/2) / m_simpleAceleration));
            m_speed = timeToCover * m_simpleAceleration;
            m_scale = 0.1f;
            // Scale grows by 1.0 over the ascent, from 0.1 to about 1.1 at the apex, and shrinks
            // by the same amount on the descent.
            m_scaleChangePerSecond = (float)(1.0 / timeToCover);
            DrawLayer = DrawLayer.FLYING;
        }

        public override LifeStatus updateSelf(float ticksPerSecond)
        {
            // Once parked for remote detonation, the projectile only follows its attached thing
            // until something sets `Detonated`.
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
            
            if (m_impact)
            {
                if (m_data.RemoteDetonate)
                {
                    if (Owner.Unit != null)
                    {
                        Owner.Unit.addRemoteDetonateProjectile(this);

                        // Here the projectile attaches to the first overlapping living thing
                        // whenever it parks, without any sticky check.
                        using (GridManager.CollisionParameters collisionParameters = GridManager.CollisionParameters.create())
                        {
                            collisionParameters.UnitCheck = GridManager.CheckType.BOUNDING;
                            collisionParameters.ObstacleCheck = GridManager.CheckType.BOUNDING;
                            collisionParameters.BoundBox = getArea();
                            using (GridManager.CollisionResult result = GridManager.detectCollisions(collisionParameters))
                            {
                                m_attachedTo = result.FirstLivingThing();
                            }
                        }

                        m_waitingForRemoteDetonation = true;
                    }
                    else
                    {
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
            // Distance is measured before this frame's step, so the frame that crosses the fire
            // distance still moves, and impact is flagged on the following frame.
            double distanceTraveled = Functions.distance(this.SpawnLocation, m_location);
            if (!m_pastApex)
            {
                // Decelerates until the speed reaches zero, which marks the apex, then accelerates
                // symmetrically on the way down.
                m_speed -= m_simpleAceleration * ticksPerSecond;
                if (m_speed <= 0)
                {
                    m_speed = 0;
                    m_pastApex = true;
                }
                m_scale += m_scaleChangePerSecond * ticksPerSecond;
            }
            else
            {
                m_speed += m_simpleAceleration * ticksPerSecond;
                m_scale -= m_scaleChangePerSecond * ticksPerSecond;
            }
            if (distanceTraveled >= m_fireDistance)
            {
                m_impact = true;
            }
            double distance = ticksPerSecond * m_speed;

            rotation(ticksPerSecond);

            m_location.X += (float)(Math.Cos(m_angle) * distance);
            // Y is decreased for a positive sine, so angles turn counterclockwise in screen
            // coordinates where Y points down.
            m_location.Y -= (float)(Math.Sin(m_angle) * distance);
            setLocation(m_location);
        }
    }
}
