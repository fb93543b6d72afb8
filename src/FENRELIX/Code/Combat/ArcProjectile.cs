/*
 * Sweeps a projectile along a circular arc of radius m_data.Range around the firing unit's current
 * position, instead of moving it in a straight line. init works out the signed angle to sweep.
 * Each updateSelf call advances a 0-to-1 fraction, then calls move to place the tip on the circle
 * and checkForImpact to test the segment from the unit to that tip. A one-time halfway event plays
 * effects, screen shake and rumble. Reflection by player-controlled units goes through block, and
 * only debug extents are ever drawn.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;

using FENRELIX.Rendering;

namespace FENRELIX.Code.Combat
{
    public class ArcProjectile : Projectile
    {
        /// <summary>
        /// Progress through the sweep, from 0 to 1. It is recomputed each tick as m_arcTime /
        /// m_data.Speed, so Speed behaves as the length of the sweep rather than as a velocity.
        /// </summary>
        private float m_arcFraction = 0;
        /// <summary>
        /// Signed angle swept starting from ArcStart. It is negative when the sweep runs from a
        /// larger angle to a smaller one.
        /// </summary>
        private double m_arcDistance = 0;
        /// <summary>
        /// Running total of the ticksPerSecond values seen since the start delay and any pause
        /// ended.
        /// </summary>
        private float m_arcTime = 0;

        /// <summary>
        /// Latch that makes the halfway effects fire at most once per sweep.
        /// </summary>
        private bool m_crossedHalfway = false;
        /// <summary>
        /// Pivot of the arc. updateSelf refreshes it from the owner unit on every live tick, so the
        /// sweep follows a moving unit. It stays at its last value, initially zero, while the owner
        /// is gone.
        /// </summary>
        private Vector2 m_arcStart = Vector2.Zero;

        public ArcProjectile() : base()
        {
        }

        /// <summary>
        /// Resets the sweep state after the base init, so values left by an earlier init call
        /// cannot carry over.
        /// </summary>
        public override void init( ProjectileData data, Weapon firedBy, Vector2 location, double angle, Map map )
        {
            base.init( data, firedBy, location, angle, map );
            m_arcFraction = 0;
            m_arcTime = 0;
            m_crossedHalfway = false;

            // The gap between the two angles is given a sign so the sweep moves from ArcStart
            // toward ArcEnd. For example, ArcStart 1.0 and ArcEnd 0.2 make the distance negative,
            // so the angle falls as the fraction grows.
            m_arcDistance = Functions.arcDistance( m_data.ArcStart, m_data.ArcEnd );
            if ( m_data.ArcStart > m_data.ArcEnd )
            {
                m_arcDistance *= -1;
            }

            // A positive ArcSize replaces the computed distance outright, and then the sweep
            // always runs toward larger angles, whatever the order of ArcStart and ArcEnd.
            if ( m_data.ArcSize > 0 )
            {
                m_arcDistance = m_data.ArcSize;
            }

            // Arcs fired by units that are not player-controlled tell the first player unit about
            // themselves.
            if ( firedBy.getOwner().isPlayerControlled() == false )
            {
                PlayerManager.getFirstPlayerUnit().notifyIncomingProjectile( this );
            }
        }

        /// <summary>
        /// Returns ALIVE without advancing until the start time has passed and the pause frame is
        /// reached. Example: with Speed 0.5 and ticksPerSecond 0.05 on each update, the fraction
        /// reaches 0.5 after 5 updates and 1 after 10, which ends the projectile.
        /// </summary>
        public override LifeStatus updateSelf( float ticksPerSecond )
        {
            if ( World.isTimePast( m_startTime ) == false )
            {
                return LifeStatus.ALIVE;
            }

            if ( World.getFrame() < m_pauseUntilFrame )
            {
                return LifeStatus.ALIVE;
            }

            m_arcTime += ticksPerSecond;
            m_arcFraction = m_arcTime / m_data.Speed;

            // Dies as soon as the fraction hits 1, before move runs, so the tip is never placed
            // beyond the end of the arc.
            if ( m_arcFraction >= 1 )
            {
                return LifeStatus.DEAD;
            }
            else
            {
                if ( Owner.Unit != null )
                {
                    m_arcStart = Owner.Unit.getLocation();
                }

                // The halfway block is entered on every tick past 0.5, but the latch limits its
                // effects to the first such tick.
                if ( m_arcFraction > 0.5f )
                {
                    if ( m_crossedHalfway == false )
                    {
                        if ( Owner.Unit != null )
                        {
                            Vector2 halfwayStart = m_arcStart;
                            double unitAngle = Owner.Unit.getAnimationFrameAngle();
                            // The effect point is pushed out from the unit along its animation
                            // facing by HalfwayFxShiftFraction of Range.
                            // Functions.getIsometricLength adjusts that length for the facing
                            // angle.
                            float shiftLength = Functions.getIsometricLength( m_data.Range * m_data.HalfwayFxShiftFraction, unitAngle );
                            Vector2 fxLocation = Functions.shift( halfwayStart, unitAngle, shiftLength );

                            // Both halfway animations are created only while over terrain. Shake
                            // and rumble do not depend on this.
                            if ( isOverTerrain() == true )
                            {
                                AnimationManager.create( m_data.HalfwayFx, fxLocation, getAngle() );
                                AnimationManager.create( m_data.HalfwayFx2, fxLocation, getAngle() );
                            }

                            // An existing shake is left alone rather than restarted.
                            if ( m_data.DetonateScreenShakeSpeed > 0 && Camera.isShaking() == false )
                            {
                                Camera.shake( m_data.DetonateScreenShakeSpeed, 5.0f, 0.1f, Math.PI / 2.0 );
                            }

                            if ( m_data.DetonateRumbleIntensity > 0 )
                            {
                                FENRELIX.Code.Players.Player player = PlayerManager.getPlayer();
                                if ( player != null )
                                {
                                    player.requestPersistentRumble( m_data.DetonateRumbleIntensity, m_data.DetonateRumbleDuration );
                                }
                            }
                        }
                    }

                    // Set even when the owner unit is null, so the halfway effects are skipped for
                    // good rather than put off to a later tick.
                    m_crossedHalfway = true;
                }

                if ( m_data.TravelZoom > 0 )
                {
                    // The zoom request is sent again on every live tick under the "PROJECTILE"
                    // key.
                    Camera.requestZoom( "PROJECTILE", m_data.TravelZoom, 0.5f );
                }

                // Moving first means the impact check below tests the segment up to this tick's
                // new tip.
                move( ticksPerSecond );
                knockDownTerrain( 54 );

                // A STOP result ends the projectile; CONTINUE keeps it sweeping.
                if ( checkForImpact() == ImpactResult.STOP )
                {
                    return LifeStatus.DEAD;
                }
            }

            return LifeStatus.ALIVE;
        }

        /// <summary>
        /// Puts the tip on the circle at the current sweep angle. Example: m_angle 0, ArcStart
        /// -0.5, distance 1.0 and fraction 0.5 give angle 0 and an offset of (Range, 0). Y is
        /// subtracted because positive angles point up the screen while world Y grows downward.
        /// </summary>
        protected override void move( float ticksPerSecond )
        {
            Vector2 arcOffset = new Vector2();

            double arcAngle = m_data.ArcStart + m_arcFraction * m_arcDistance;
            double useAngle = Functions.clampAngle( m_angle + arcAngle );
            arcOffset.X = (float)( Math.Cos( useAngle ) * m_data.Range );
            arcOffset.Y = (float)-( Math.Sin( useAngle ) * m_data.Range );

            m_location = m_arcStart + arcOffset;
        }

        /// <summary>
        /// Treats the line from pivot to tip as a blade. A grid query by bounding box finds
        /// candidates, and Functions.isIntersecting then keeps only those the segment actually
        /// crosses. The owner (unless AffectsSelf) and everything in m_thingsHit are ignored, so a
        /// thing that blocked is not hit again.
        /// </summary>
        protected override ImpactResult checkForImpact()
        {
            Vector2 start = m_arcStart;
            Vector2 end = m_location;
            Rectangle boundBox = Functions.getBoundBox( start, end );

            using ( GridManager.CollisionParameters parameters = GridManager.CollisionParameters.create() )
            {
                parameters.ObstacleCheck = GridManager.CheckType.BOUNDING;
                parameters.UnitCheck = GridManager.CheckType.BOUNDING;
                parameters.BoundBox = boundBox;
                parameters.CheckObstacles = true;
                parameters.CheckUnits = true;
                parameters.CheckTerrain = false;
                parameters.RequireStopsProjectiles = true;
                parameters.IgnoreFriendly = (m_data.AffectsFriends == false);
                parameters.IgnoreUnfriendly = (m_data.AffectsEnemies == false);
                parameters.FriendTest = Owner.Unit;
                parameters.MaximumZ = m_data.MaxVictimZ;
                parameters.FirstCollisionOnly = true;

                if ( m_data.AffectsSelf == false )
                {
                    parameters.Ignores.Add( Owner.Unit );
                }

                foreach ( FENRELIX.Code.Things.LivingThing hitThing in m_thingsHit )
                {
                    parameters.Ignores.Add( hitThing );
                }

                using ( GridManager.CollisionResult collisionResult = GridManager.detectCollisions( parameters ) )
                {

                    foreach ( FENRELIX.Code.Things.Obstacle obstacle in collisionResult.ObstacleCollisions )
                    {
                        // Obstacles lower than the projectile's height are passed over.
                        if ( obstacle.Data.Tallness < getZLocation() )
                        {
                            continue;
                        }

                        if ( Functions.isIntersecting( start, end, obstacle.getArea() ) == true )
                        {
                            impact(obstacle);
                        }
                    }

                    foreach ( FENRELIX.Code.Things.Unit unit in collisionResult.UnitCollisions )
                    {
                        // Units with any stealth are never struck.
                        if ( unit.getStealth() > 0 )
                        {
                            continue;
                        }

                        if ( Functions.isIntersecting( start, end, unit.getArea() ) == true )
                        {
                            // Armor can reflect unless IgnoreArmor is set. A reflection stops the
                            // projectile only when the attacker can be stunned. Against a
                            // stun-immune attacker, the loop goes on to the remaining units.
                            if ( m_data.IgnoreArmor == false && unit.shouldReflect(m_angle) )
                            {
                                block(unit);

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
                                impact(unit);
                            }

                            // Shakes on every unit the segment crosses, whether it blocked or was
                            // hit.
                            if ( Camera.isShaking() == false )
                            {
                                Camera.shake( m_data.ScreenShakeSpeed, 5.0f, 0.1f, Math.PI / 2.0 );
                            }
                        }
                    }

                }

            }

            return ImpactResult.CONTINUE;
        }

        /// <summary>
        /// Reports the pivot, not the tip, as where impacts happen.
        /// </summary>
        protected override Vector2 getImpactLocation()
        {
            return m_arcStart;
        }

        /// <summary>
        /// Adds the blocker to m_thingsHit so later ticks ignore it. Only player-controlled
        /// blockers, with a living attacker, get a response. A reflection value above 1 against a
        /// stunnable attacker becomes a counter with text, flash and counter rumble; otherwise it
        /// is a plain block with deflect rumble. Either path uses up one bounce and records the
        /// blocker.
        /// </summary>
        private void block( Unit blocker )
        {
            m_thingsHit.Add( blocker );

            Animation blockFx = AnimationManager.create( blocker.getData().BlockFx, getLocation(), 0 );
            if ( blockFx != null )
            {
                blockFx.setZLocation( getZLocation() );
            }

            if ( blocker.isPlayerControlled() == true )
            {
                Unit attacker = Owner.Unit;
                if ( attacker != null )
                {
                    // Points the counter back against the projectile's direction by adding half a
                    // turn.
                    double arcReflectAngle = getAngle() + Math.PI;

                    FENRELIX.Code.Players.Player player = blocker.getPlayer();
                    if ( blocker.getReflectionValue() > 1.0f && attacker.getData().ImmuneToStun == false )
                    {
                        blocker.onCounter( arcReflectAngle );
                        UnitThoughtBubble.StatusFx notifier = blocker.ThoughtBubble.queue(blocker.getData().CounterIcon, GameDataManager.getDisplayName("Counter!"), 1.0f);
                        if (notifier != null)
                        {
                            notifier.TextColor = new Color(0, 212, 150);
                            notifier.TextOutlineColor = Color.White;
                        }
                        
                        Camera.showImpactTextureLowPriority( Color.White, 0.25f );

                        if ( player != null )
                        {
                            player.requestPersistentRumble( m_data.CounterRumbleIntensity, m_data.CounterRumbleDuration );
                        }
                    }
                    else
                    {
                        blocker.onBlock();

                        if ( player != null )
                        {
                            player.requestPersistentRumble( m_data.DeflectRumbleIntensity, m_data.DeflectRumbleDuration );
                        }
                    }

                    m_numBounces--;
                    m_lastBounceThing = blocker;
                }
            }
        }

        /// <summary>
        /// Left empty on purpose, so the arc has no sprite; only its effects and debug extents
        /// show.
        /// </summary>
        public override void DrawSelf( SpriteBatch spriteBatch )
        {
        }

        /// <summary>
        /// Debug view: a pink 3x3 marker at the tip and a green line from pivot to tip, the same
        /// segment checkForImpact tests.
        /// </summary>
        protected override void drawExtents( SpriteBatch spriteBatch )
        {
            if ( (bool)ConfigOptions.DrawExtents == false )
            {
                return;
            }

            Rectangle locationRect = new Rectangle( (int)m_location.X - 1, (int)m_location.Y - 1, 3, 3 );
            spriteBatch.Draw( AssetManager.getBlankTexture(), Functions.convertWorldToScreenArea( locationRect ), Functions.getColor( Color.HotPink, 0.5f ) );

            Vector2 start = m_arcStart;
            Vector2 end = m_location;

            GUIComponentLine extent = new GUIComponentLine( start, end );
            extent.setColor( Color.Green );
            extent.setWidth( 2 );
            extent.useWorldLocation();
            extent.Draw( spriteBatch );
        }

        /// <summary>
        /// Uses the same angle formula as move, so the reported direction is the current direction
        /// of the sweep.
        /// </summary>
        public override double getImpactAngle()
        {            
            double arcAngle = m_data.ArcStart + m_arcFraction * m_arcDistance;
            return Functions.clampAngle( m_angle + arcAngle );
        }

        /// <summary>
        /// Every victim gets the same angle; the victim argument is not used.
        /// </summary>
        public override double getImpactAngle( FENRELIX.Code.Things.LivingThing victim )
        {
            return this.getImpactAngle();
        }
    }
}
