/*
 * Fires a cone that grows outward from the spawn point. Each check hits at most one obstacle or
 * unit found inside a wedge centered on the firing angle, and the wedge's apex follows the owner
 * unit. checkForImpact first handles range and fading, then scans obstacles, then candidate units.
 * DrawSelf fans NumGraphics stretched copies of the texture across the wedge and spawns ghost
 * copies every GhostInterval. m_impactLocation is the apex, shared by the collision tests and
 * getImpactLocation.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;

using FENRELIX.Rendering;

namespace FENRELIX.Code.Combat
{
    public class ConeProjectile : Projectile
    {
        /// <summary>
        /// World time when ghosts were last spawned. Starting at zero lets the first draw spawn
        /// ghosts once world time passes GhostInterval.
        /// </summary>
        private float m_lastConeGhostTime = 0;
        /// <summary>
        /// Apex of the hit wedge, refreshed from the owner unit.
        /// </summary>
        private Vector2 m_impactLocation;

        public ConeProjectile() : base()
        {
        }

        /// <summary>
        /// Overrides the start time to now plus StartDelay. Owner.Unit must be non-null here
        /// because the apex is read from it.
        /// </summary>
        public override void init( ProjectileData data, Weapon firedBy, Vector2 location, double angle, Map map )
        {
            base.init( data, firedBy, location, angle, map );

            m_startTime = World.getElapsedTime() + m_data.StartDelay;
            m_lastConeGhostTime = 0.0f;

            m_impactLocation = Owner.Unit.getLocation();
        }

        protected override ImpactResult checkForImpact()
        {
            // Adding the owner to m_thingsHit on each check keeps it out of the unit scan when
            // AffectsSelf is false.
            if ( Owner.Unit != null )
            {
                if ( m_data.AffectsSelf == false )
                {
                    m_thingsHit.Add( Owner.Unit );
                }

                m_impactLocation = Owner.Unit.getLocation();
            }

            // Once fading has begun, opacity falls in a straight line and range is no longer
            // checked. Example: FadeTime 0.5 with 0.25 seconds gone gives progress 0.5 and opacity
            // 0.5. The cone stops once progress passes 1.
            if ( m_fadeStartTime > 0 )
            {
                float fadeProgress = (World.getElapsedTime() - m_fadeStartTime) / m_data.FadeTime;
                m_color = Functions.setOpacity( m_color, 1.0f - fadeProgress );

                if ( fadeProgress > 1 )
                {
                    return ImpactResult.STOP;
                }
            }
            else
            {
                // Passing Range either starts a fade, when FadeTime is positive, or stops the cone
                // at once.
                m_currentDistanceSqrd = Functions.distanceSqrd( m_location, SpawnLocation );
                if ( m_currentDistanceSqrd > Functions.sqr( m_data.Range ) )
                {
                    if ( m_data.FadeTime > 0 )
                    {
                        m_fadeStartTime = World.getElapsedTime();
                    }
                    else
                    {
                        return ImpactResult.STOP;
                    }
                }
            }

            // With CheckForImpact off, the cone is visual only and never strikes anything.
            if ( m_data.CheckForImpact == false )
            {
                return ImpactResult.CONTINUE;
            }

            // The reach used for hits is the current distance from the apex to the tip, compared
            // squared to avoid square roots.
            Vector2 start = m_impactLocation;
            float distance = Vector2.Distance( start, m_location );
            double distanceSqrd = Functions.sqr( distance );

            // Check for obstacles.
            using ( PooledSet<Obstacle> obstacles = GridManager.getObstacles( Functions.getBoundBox(start, distance) ) )
            foreach ( Obstacle obstacle in obstacles )
            {
                // Is it too tall?
                if ( obstacle.Data.Tallness < getZLocation() )
                {
                    continue;
                }

                if ( obstacle.stopsProjectiles() == true && m_thingsHit.Contains( obstacle ) == false )
                {
                    // This distance is measured from SpawnLocation, while the angle below is
                    // measured from the apex.
                    if ( Functions.distanceSqrd( SpawnLocation, obstacle.getLocation() ) > distanceSqrd )
                    {
                        continue;
                    }

                    double angle = Functions.getAngle( start, obstacle.getLocation() );

                    // A target is inside the wedge when its angle is within half of ArcSize of the
                    // firing angle. For example, ArcSize 1.0 allows 0.5 radians on either side.
                    if ( Functions.arcDistance( m_angle, angle ) < m_data.ArcSize / 2.0 )
                    {
                        impact( obstacle );

                        // Every hit returns straight away, so one call strikes at most one thing.
                        // A penetration only decides whether the cone keeps going into later
                        // ticks.
                        if ( m_numPenetrations > 0 )
                        {
                            m_numPenetrations--;
                            return ImpactResult.CONTINUE;
                        }

                        return ImpactResult.STOP;
                    }
                }
            }

            IEnumerable<Unit> possibleTargets = null;
            // Picks the candidate pool. Enemies-only uses unfriendly units, and both flags use
            // every unit. Friends-only, or neither flag set, falls to the friendly list.
            if ( m_data.AffectsFriends == true && m_data.AffectsEnemies == true )
            {
                possibleTargets = FENRELIX.Code.Things.UnitManager.getAll();
            }
            else if ( m_data.AffectsEnemies == true )
            {
                possibleTargets = FENRELIX.Code.Things.UnitManager.getUnfriendlyUnits( Owner );
            }
            else
            {
                possibleTargets = FENRELIX.Code.Things.UnitManager.getFriendlyUnits( Owner );
            }

            foreach ( Unit unit in possibleTargets )
            {
                // Skips units already hit, stealthed, dodging or above MaxVictimZ before doing any
                // distance or angle work.
                if ( m_thingsHit.Contains( unit ) == true )
                {
                    continue;
                }

                if ( unit.getStealth() > 0 )
                {
                    continue;
                }

                if ( unit.isDodging() == true )
                {
                    continue;
                }

                // Is it too tall?
                if ( unit.getZLocation() > m_data.MaxVictimZ )
                {
                    continue;
                }

                // See if its within range and angle.
                if ( Functions.distanceSqrd( start, unit.getLocation() ) > distanceSqrd )
                {
                    continue;
                }

                double angle = Functions.getAngle( start, unit.getLocation() );

                if ( Functions.arcDistance( m_angle, angle ) < m_data.ArcSize / 2.0 )
                {
                    // It's in the arc spawn location.
                    if ( m_data.IgnoreArmor == false && unit.shouldReflect(m_angle) )
                    {
                        reflect( unit );

                        Animation blockFx = AnimationManager.create( unit.getData().BlockFx, getLocation(), 0 );
                        if ( blockFx != null )
                        {
                            blockFx.setZLocation( getZLocation() );
                        }

                        if ( Owner.Unit != null )
                        {
                            if ( Owner.Unit.getData().ImmuneToStun == false )
                            {
                                return ImpactResult.STOP;
                            }
                        }
                    }
                    else
                    {
                        impact( unit );
                    }

                    if ( Camera.isShaking() == false )
                    {
                        Camera.shake( m_data.ScreenShakeSpeed, 5.0f, 0.1f, Math.PI / 2.0 );
                    }

                    if ( m_numPenetrations > 0 )
                    {
                        m_numPenetrations--;
                        return ImpactResult.CONTINUE;
                    }

                    return ImpactResult.STOP;
                }
            }

            return ImpactResult.CONTINUE;
        }

        public override void DrawSelf( SpriteBatch spriteBatch )
        {
            DrawSelf( spriteBatch, m_color );
        }

        /// <summary>
        /// Spreads NumGraphics copies evenly across the wedge. Example: ArcSize 0.6 with 4 graphics
        /// gives a step of 0.2, at -0.3, -0.1, 0.1 and 0.3 from m_angle.
        /// </summary>
        public override void DrawSelf( SpriteBatch spriteBatch, Color color )
        {
            Color useColor = color;
            if ( shouldDraw() == false )
            {
                return;
            }

            bool doShadow = shouldDrawShadow();
            bool doGhostInterval = false;

            float distance = Vector2.Distance( SpawnLocation, m_location );
            double arcBetweenEach = m_data.ArcSize / (double)(m_data.NumGraphics - 1);
            double currentAngle = m_angle - m_data.ArcSize / 2.0;

            float myZ = this.getZLocation();
            float distanceFromCamera = getDistanceFromCamera( myZ );

            for ( int i = 0; i < m_data.NumGraphics; ++i )
            {
                // Stretches the texture along its width to match the cone's length. Example: width
                // 64 and distance 128 give ratio 2 and xOffset 32, so the copy is placed 96 out
                // from the spawn point along its angle.
                float widthRatio = distance / m_texture.Width;
                float xOffset = Math.Max( 0, m_texture.Width * widthRatio - m_texture.Width ) * 0.5f;

                // Just going to recompute it every time because of sprite batch restart.
                Vector2 location = Functions.shift( SpawnLocation, currentAngle, distance - xOffset );
                Vector2 drawLocation = getDrawLocation( location, myZ );

                // Negated because angles are measured upward while screen rotation turns the other
                // way.
                float rotation = 0.0f - (float)currentAngle - m_rotation;

                if ( doShadow == true )
                {
                    Vector2 shadowLocation = Functions.shift( SpawnLocation, currentAngle, distance );
                    drawShadow( spriteBatch, shadowLocation, rotation );
                }

                m_drawable.Texture = m_texture;
                m_drawable.Location = drawLocation;
                m_drawable.Origin = m_origin;
                m_drawable.Color = useColor;
                m_drawable.ScaleVector = Vector2.Multiply( ScaleVector, getDrawScale( distanceFromCamera ) );
                m_drawable.ScaleVector.X *= widthRatio;
                m_drawable.Rotation = rotation;
                m_drawable.SpriteEffect = m_spriteEffects;
                m_drawable.Flasher = m_flasher;
                m_drawable.Refracter = m_refracter;
                m_drawable.Dissolver = m_dissolver;

                DrawManager.Draw( spriteBatch, ref m_drawable );

                // Each copy may leave a ghost. The timestamp is updated once after the loop, so
                // every copy in the same draw ghosts together.
                if ( m_data.GhostInterval > 0 )
                {
                    if ( World.isTimePast( m_lastConeGhostTime + m_data.GhostInterval ) == true )
                    {
                        ghost( location, currentAngle );
                        doGhostInterval = true;
                    }
                }

                currentAngle += arcBetweenEach;
            }

            if ( doGhostInterval == true )
            {
                m_lastConeGhostTime = World.getElapsedTime();
            }
        }

        /// <summary>
        /// Leaves a fading copy with the cone's current color and height on the map, lasting
        /// GhostDuration.
        /// </summary>
        private void ghost( Vector2 location, double angle )
        {
            VisualFx ghost = VisualFxFactory.createGhostFx( this.getTexture(), location, angle, m_data.GhostDuration, this.getScale(), this.shouldMirror(), m_map );
            ghost.setColor( m_color );
            ghost.setZLocation( this.getZLocation() );
            m_map.addVisualFx( ghost );
        }

        /// <summary>
        /// Debug view: a pink marker at the tip and a green line from the spawn point to the tip.
        /// </summary>
        protected override void drawExtents( SpriteBatch spriteBatch )
        {
            if ( (bool)ConfigOptions.DrawExtents == false )
            {
                return;
            }

            Rectangle locationRect = new Rectangle( (int)m_location.X - 1, (int)m_location.Y - 1, 3, 3 );
            spriteBatch.Draw( AssetManager.getBlankTexture(), Functions.convertWorldToScreenArea( locationRect ), Functions.getColor( Color.HotPink, 0.5f ) );

            GUIComponentLine extent = new GUIComponentLine( SpawnLocation, m_location );
            extent.setColor( Color.Green );
            extent.setWidth( 2 );
            extent.useWorldLocation();
            extent.Draw( spriteBatch );
        }

        protected override Vector2 getImpactLocation()
        {
            return m_impactLocation;
        }

        /// <summary>
        /// Every victim is pushed along the firing direction, not along its own bearing from the
        /// cone.
        /// </summary>
        public override double getImpactAngle( FENRELIX.Code.Things.LivingThing victim )
        {
            return m_angle;
        }
    }
}
