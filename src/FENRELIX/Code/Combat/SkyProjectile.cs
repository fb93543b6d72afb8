/*
 * A projectile that rises from the owner, vanishes and drops onto a target point. init starts it
 * at the owner with angle π/2 and moves the target by a random offset. updateSelf then runs three
 * states: ASCENDING climbs with growing speed until it leaves the camera's draw area, IN_SKY stays
 * hidden at DescentStartZ above the target for SkyTime, and DESCENDING falls at constant speed. On
 * reaching zero height it detonates, unless it is over a pit, where it sinks at triple speed until
 * its drawn scale drops below 0.05.
 */
using System;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Combat
{
    public class SkyProjectile : Projectile
    {
        private Vector2 m_targetLocation = Vector2.Zero;
        private double m_spread;
        /// <summary>
        /// Set on landing over a pit; after that the projectile keeps falling instead of
        /// detonating.
        /// </summary>
        private bool m_inPit;
        private TravelState m_travelState;
        /// <summary>
        /// World time at which IN_SKY switches to DESCENDING.
        /// </summary>
        private float m_startDescentTime;

        private enum TravelState
        {
            ASCENDING,
            IN_SKY,
            DESCENDING
        }

        public void init(ProjectileData data, Weapon firedBy, double spread, Vector2 targetLoc, Map map)
        {
            Unit owner = firedBy.getOwner();
            base.init(data, firedBy, owner.getLocation(),
                      Math.PI / 2,
                      map);

            m_targetLocation = targetLoc;
            m_spread = spread;
            m_inPit = false;
            m_travelState = TravelState.ASCENDING;
            m_startDescentTime = 0f;

            // The offset length is the spread converted to degrees. A spread of 0.1 radians allows
            // up to about 5.7 units in a random direction.
            float spreadDegress = MathHelper.ToDegrees((float)m_spread);
            float moveAmount = RandomMath.RandomFloat(0, spreadDegress);
            double angle = RandomMath.RandomAngle();
            Vector2 disp = Functions.shift(Vector2.Zero, angle, moveAmount);
            m_targetLocation = Vector2.Add(m_targetLocation, disp);

            // SkipAscent goes straight to the hidden sky phase over the adjusted target.
            if(data.SkipAscent)
            {
                finishAscent();
            }

            DrawLayer = DrawLayer.FLYING;
        }

        public override LifeStatus updateSelf(float ticksPerSecond)
        {
            if(m_animation != null)
            {
                m_animation.setAngle(getAngle());
                updateAnimation(ticksPerSecond);
            }

            if(m_travelState == TravelState.ASCENDING)
            {
                ascend(ticksPerSecond);
                // Ascent ends once the projectile is off screen, not at a fixed height.
                if(!Camera.intersectsDrawArea(getTextureArea()))
                {
                    finishAscent();
                }
            }
            else if (m_travelState == TravelState.IN_SKY)
            {
                if(World.isTimePast(m_startDescentTime))
                {
                    Visible = true;
                    m_travelState = TravelState.DESCENDING;
                    // Switches to angle 1.5π for the fall, opposite to the π/2 used while rising.
                    setAngle(Math.PI * 1.5);
                }
            }
            else
            {
                descend(ticksPerSecond);
                if (m_inPit)
                {
                    float zLocation = getZLocation();
                    float distFromCamera = getDistanceFromCamera(zLocation);
                    // In a pit the projectile never detonates; it is removed once it draws at
                    // under 5% scale.
                    if (getDrawScale(distFromCamera) < 0.05f)
                    {
                        return LifeStatus.DEAD;
                    }
                    else
                    {
                        return LifeStatus.ALIVE;
                    }
                }
                else if (m_zLocation <= 0f)
                {
                    if (isOverPit())
                    {
                        DrawLayer = DrawLayer.SUBTERRAIN;
                        m_inPit = true;
                        // Triples speed for the sink into the pit.
                        m_speed *= 3f;
                        return LifeStatus.ALIVE;
                    }
                    else
                    {
                        detonate();
                        return LifeStatus.DEAD;
                    }
                }
            }

            return LifeStatus.ALIVE;
        }

        /// <summary>
        /// Used both for SkipAscent and for leaving the screen. It moves the projectile to the
        /// target at DescentStartZ, hides it, sets the descent graphic and schedules the fall
        /// SkyTime from now.
        /// </summary>
        private void finishAscent()
        {
            m_travelState = TravelState.IN_SKY;
            m_zLocation = m_data.DescentStartZ;
            setLocation(m_targetLocation);
            m_startDescentTime = World.getElapsedTime() + m_data.SkyTime;
            Visible = false;
            setAnimation(m_data.DescentGraphic);
        }

        private void ascend(float ticksPerSecond)
        {
            // The distance uses the speed from before this tick's acceleration is added.
            double dist = ticksPerSecond * m_speed;
            m_speed += m_simpleAceleration * ticksPerSecond;

            m_zLocation += (float)dist;
        }

        private void descend(float ticksPerSecond)
        {
            double dist = ticksPerSecond * m_speed;

            m_zLocation -= (float)dist;
        }

        protected override bool shouldDrawShadow()
        {
            // No shadow is drawn while the projectile rises or hangs hidden in the sky.
            if (m_travelState != TravelState.DESCENDING)
            {
                return false;
            }
            return base.shouldDrawShadow();
        }
    }
}
