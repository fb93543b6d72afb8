/*
 * Applies a hit at once during init against a given target, then follows chain jumps from unit to
 * unit. It draws a line animation for each link and ends on its first update. target must not be
 * null, since its location sets the aim.
 */
using Microsoft.Xna.Framework;

using FENRELIX.Code.Things;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.Combat
{
    public class InstantProjectile : Projectile
    {
        public InstantProjectile() : base()
        {
        }

        public void init( 
            ProjectileData data,
            Weapon firedBy,
            Vector2 location,
            FENRELIX.Code.Things.LivingThing target,
            Map map)
        {
            init( data, firedBy, location, Functions.getAngle( location, target.getLocation() ), map );

            Vector2 beamOffset = new Vector2( firedBy.getData().FireOffsetX, firedBy.getData().FireOffsetY );

            // Without penetrations, a blocked line of sight cancels the shot with no hit and no
            // beam.
            if ( data.NumPenetrations <= 0 && Owner.Unit.hasLineOfSight( target ) == false )
            {
                return;
            }

            double angle = Functions.getAngle( location, target.getLocation() );
            // A reflecting target takes no impact and no beam is drawn.
            if ( m_data.IgnoreArmor == false && target.shouldReflect(angle) )
            {
                reflect( target );
               
                return;
            }
            
            // The projectile is moved onto the target before impact, so the impact happens at the
            // target's position.
            this.setLocation( target.getLocation() );
            impact( target );

            addAnimation( Owner.Unit, target, beamOffset );
            
            LivingThing lastThing = target;
            m_location = lastThing.getLocation();

            // Chains until jumps run out or jump returns nothing. Each link is hit and drawn from
            // the previous thing, and m_location follows the last thing hit.
            while ( m_numJumps > 0 )
            {
                LivingThing thing = jump();
                if ( thing == null )
                {
                    break;
                }

                impact( thing );
                addAnimation( lastThing, thing, beamOffset );

                lastThing = thing;
                m_location = lastThing.getLocation();
            }
        }

        /// <summary>
        /// All work is done in init, so the projectile ends on its first update.
        /// </summary>
        public override LifeStatus updateSelf( float ticksPerSecond )
        {
            return LifeStatus.DEAD;
        }

        /// <summary>
        /// Skipped when there is no texture. The line is anchored to both things and lasts
        /// BeamDrawTime, with the weapon's fire offset at the start end.
        /// </summary>
        private void addAnimation( Thing startThing, Thing endThing, Vector2 beamOffset )
        {
            if ( m_texture.IsNull == false )
            {
                LineAnimation beam = AnimationManager.createLineAnimation( m_texture, startThing, endThing, AnimationData.DEFAULT );
                beam.setDuration( m_data.BeamDrawTime );
                beam.DrawLayer = DrawLayer.OVERLAY;
                beam.StartOffset = beamOffset;
            }
        }
    }
}
