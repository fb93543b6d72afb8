/*
 * Turns the projectile toward the nearest unit that matches the filter, then lets the base class
 * move it along the new angle. The target is chosen again on every move call. The turn per call is
 * capped at m_maxAdjustRate times ticksPerSecond radians, with a snap when the target is closer
 * than one step. A zero or negative rate makes the projectile fly straight.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using FENRELIX.Code.Things;
using FENRELIX.Code.Players;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Combat
{
    public class HomingProjectile : Projectile
    {
        /// <summary>
        /// Set again on every move call; it is not kept as a fixed target between ticks.
        /// </summary>
        private UnitManager.UnitHandle m_currentTarget;

        public HomingProjectile() : base()
        {
        }

        public override void init( ProjectileData data, Weapon firedBy, Vector2 location, double angle, Map map )
        {
            base.init( data, firedBy, location, angle, map );
        }

        protected override void move( float ticksPerSecond )
        {
            if ( m_data.m_maxAdjustRate > 0 )
            {
                ThingFilter filter = ThingFilter.create();
                filter.IgnoreUnit = null;
                filter.IgnoreFriends = true;
                filter.IgnoreDisarmed = false;
                filter.MaxDistance = m_data.Range * 2;
                if ( m_data.HomingAllegiance != Allegiance.FRIENDS )
                {
                    // FacingBonus is set inversely to the turn rate: a rate of 4 gives 16. It is
                    // not set when homing on friends.
                    filter.FacingBonus = 64.0f / (float)m_data.m_maxAdjustRate;
                }
                filter.RequiresInvulnerableLoS = false;
                filter.MaxZ = 150;
                filter.RequireTargetable = true;
                filter.Allegiance = m_data.HomingAllegiance;
                Unit closestEnemy = GameFilters.getClosestEnemy( this.Owner.Unit, filter );
                if ( closestEnemy != null )
                {
                    m_currentTarget = new UnitManager.UnitHandle( closestEnemy.Id );
                }
                else
                {
                    m_currentTarget = UnitManager.UnitHandle.NO_UNIT;
                }

                if ( m_currentTarget != UnitManager.UnitHandle.NO_UNIT )
                {
                    // Try Adjusting Angle.
                    double angleToTarget = Functions.getAngle( m_location, m_currentTarget.Unit.getLocation() );
                    double dAngle = m_data.m_maxAdjustRate * ticksPerSecond;

                    // Snaps straight onto the target angle when it is closer than one step, so the
                    // projectile does not overshoot and wobble.
                    if ( Functions.arcDistance( m_angle, angleToTarget ) < dAngle )
                    {
                        setAngle( angleToTarget );
                    }
                    else
                    {
                        double arc1 = 0;
                        double arc2 = 0;

                        // arc1 measures the gap going toward larger angles and arc2 the gap going
                        // the other way, wrapping through a full turn. Example: m_angle 0.1 and
                        // target 6.0 give arc1 5.9 and arc2 about 0.38, so the angle decreases.
                        if ( m_angle < angleToTarget )
                        {
                            arc1 = Math.Abs( angleToTarget - m_angle );
                            arc2 = Math.Abs( m_angle + Math.PI * 2.0 - angleToTarget );
                        }
                        else
                        {
                            arc2 = Math.Abs( m_angle - angleToTarget );
                            arc1 = Math.Abs( angleToTarget + Math.PI * 2.0 - m_angle );
                        }

                        if ( arc1 < arc2 )
                        {
                            // Rotate to the right.
                            setAngle( m_angle + dAngle );
                        }
                        else
                        {
                            setAngle( m_angle - dAngle );
                        }
                    }
                }

            }

            // Runs whether or not the angle changed.
            base.move( ticksPerSecond );
        }
    }
}
