/*
 * Resolves a whole beam at once during init. It walks from the fire point along the angle in small
 * steps and queries the collision grid at each step, then dies on its first update. hitScan
 * handles obstacles that stop projectiles, reflections, chain jumps and penetrations, and draws
 * line animations for each visible segment. m_beamOffset is applied only to segments anchored
 * between two things.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Combat
{
    public class BeamProjectile : Projectile
    {
        private const float MOVE_AMOUNT = 5;

        /// <summary>
        /// Offset taken from the weapon's fire offsets; it is used as the start offset of
        /// thing-to-thing beam segments.
        /// </summary>
        private Vector2 m_beamOffset;

        public BeamProjectile() : base()
        {
        }

        /// <summary>
        /// Every collision and impact happens inside this call through hitScan. When a target is
        /// given, the beam is re-aimed at it before the walk starts.
        /// </summary>
        public void init( 
            ProjectileData data,
            Weapon firedBy,
            Vector2 location,
            double angle,
            FENRELIX.Code.Things.LivingThing target,
            Map map)
        {
            init( data, firedBy, location, angle, map );
            m_beamOffset = new Vector2( firedBy.getData().FireOffsetX, firedBy.getData().FireOffsetY );

            if ( target != null )
            {
                setAngle( Functions.getAngle( location, target.getLocation() ) );
            }

            hitScan();
        }

        /// <summary>
        /// Ends on the first update, since init has already done all the work.
        /// </summary>
        public override LifeStatus updateSelf( float ticksPerSecond )
        {
            return LifeStatus.DEAD;
        }

        /// <summary>
        /// Walks a 1x1 probe box, recentered on the projectile after each step. The walk ends when
        /// no part of the projectile's area is in map bounds, or when a return fires.
        /// currentBeamLocation marks where the next drawn segment starts, and lastThing is the
        /// previous unit in a chain, null before the first one.
        /// </summary>
        private void hitScan()
        {
            Vector2 currentBeamLocation = new Vector2( m_location.X, m_location.Y );

            FENRELIX.Code.Things.Unit lastThing = null;
            
            Rectangle boundBox = new Rectangle( (int)m_location.X, (int)m_location.Y, 1, 1 );
            using ( GridManager.CollisionParameters parameters = GridManager.CollisionParameters.create() )
            {
                parameters.ObstacleCheck = GridManager.CheckType.BOUNDING;
                parameters.UnitCheck = GridManager.CheckType.BOUNDING;
                parameters.BoundBox = boundBox;
                parameters.CheckObstacles = true;
                parameters.CheckUnits = true;
                parameters.IgnoreFriendly = (m_data.AffectsFriends == false);
                parameters.IgnoreUnfriendly = (m_data.AffectsEnemies == false);
                parameters.FriendTest = Owner.Unit;

                while ( m_map.isAnyPartInBounds( getArea() ) == true )
                {
                    move();

                    boundBox = Functions.center( boundBox, m_location );
                    parameters.BoundBox = boundBox;
                    using ( GridManager.CollisionResult collisionResult = GridManager.detectCollisions( parameters ) )
                    {

                        Obstacle obstacle = collisionResult.FirstObstacle();
                        if ( obstacle != null )
                        {
                            // Skips the thing the beam last bounced from. Otherwise, an obstacle
                            // that stops projectiles ends the beam, drawn from the spawn point to
                            // here.
                            if ( obstacle != m_lastBounceThing )
                            {
                                if ( obstacle.stopsProjectiles() == true )
                                {
                                    impact( obstacle );
                                    parameters.Ignores.Add( obstacle );

                                    addAnimation( m_location );
                                    return;
                                }
                            }
                        }

                        Unit unit = collisionResult.FirstUnit();
                        if ( unit != null )
                        {
                            // Dodging units and the last bounce target are passed through as if
                            // empty.
                            if ( unit.isDodging() == false )
                            {
                                if ( unit != m_lastBounceThing )
                                {
                                    if ( unit.shouldReflect( m_angle ) == true )
                                    {
                                        // Reflect.
                                        reflect( unit );
                                        // Draws the segment walked so far and starts the next
                                        // segment at the reflecting unit.
                                        addAnimation( currentBeamLocation, m_location );
                                        currentBeamLocation = m_location;
                                        continue;
                                    }
                                    else
                                    {
                                        impact( unit );
                                        // Ignoring the struck unit keeps the following steps from
                                        // hitting it again.
                                        parameters.Ignores.Add( unit );

                                        if ( m_numJumps > 0 )
                                        {
                                            // With jumps left, the segment is drawn from the
                                            // previous chain unit to this one. The walk then
                                            // continues only while jump returns another unit.
                                            Unit nextThing = jump();

                                            addAnimation( lastThing, unit );
                                            currentBeamLocation = m_location;

                                            lastThing = unit;

                                            if ( nextThing == null )
                                            {
                                                return;
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // Each penetration lets the beam go on through the
                                            // unit without drawing a segment there.
                                            if ( m_numPenetrations > 0 )
                                            {
                                                m_numPenetrations--;
                                                continue;
                                            }
                                            else
                                            {
                                                addAnimation( lastThing, unit );
                                                return;
                                            }

                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }

            // Otherwise, just add animation at the end.
            addAnimation( currentBeamLocation, m_location );
            return;
        }

        /// <summary>
        /// Steps by the smaller side of the projectile's area, so an 8x4 area moves 4 units per
        /// step. Y is subtracted because positive angles point up the screen.
        /// </summary>
        private void move()
        {
            int minDimension = Math.Min( this.getArea().Width, this.getArea().Height );
            m_location.X += (float)(Math.Cos( m_angle ) * minDimension);
            m_location.Y -= (float)(Math.Sin( m_angle ) * minDimension);
        }

        /// <summary>
        /// Draws from the spawn point, ignoring any earlier reflection points.
        /// </summary>
        private void addAnimation( Vector2 endLocation )
        {
            addAnimation( SpawnLocation, endLocation );
        }

        /// <summary>
        /// No line is created when there is no texture. Beams last BeamDrawTime and draw on the
        /// overlay layer.
        /// </summary>
        private void addAnimation( Vector2 startLocation, Vector2 endLocation )
        {
            if ( m_texture.IsNull == false )
            {
                LineAnimation beam = AnimationManager.createLineAnimation( m_texture, startLocation, endLocation, AnimationData.DEFAULT );
                beam.setDuration( m_data.BeamDrawTime );
                beam.DrawLayer = DrawLayer.OVERLAY;
            }
        }

        /// <summary>
        /// This form anchors the line to two things instead of fixed points, with m_beamOffset
        /// applied at the start end.
        /// </summary>
        private void addAnimation( Thing startThing, Thing endThing )
        {
            if ( m_texture.IsNull == false )
            {
                LineAnimation beam = AnimationManager.createLineAnimation( m_texture, startThing, endThing, AnimationData.DEFAULT );
                beam.setDuration( m_data.BeamDrawTime );
                beam.DrawLayer = DrawLayer.OVERLAY;
                beam.StartOffset = m_beamOffset;
            }
        }
    }
}
