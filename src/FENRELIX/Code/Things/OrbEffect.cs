/*
 * Shows a burst of orbs that fly out from the effect's location at random velocities and are then
 * pulled toward a set of generators. Each orb is absorbed once it gets close enough to a
 * generator. Each generator accepts up to ceil(numOrbs / generators) orbs and is then dropped, so
 * the remaining orbs steer only toward generators that are not yet full. The effect spawns orbs
 * over time and fades in and out. It dies when its duration runs out, and every live orb is drawn
 * with the effect's single texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things
{
	/// <summary>
	/// Any object which is considered an attractor for Orbs, i.e. primarily Generator.
	/// </summary>
	class Attractor
	{
		public Generator Owner { get; private set; }
		/// <summary>
		/// The number of orbs this generator has absorbed so far, compared against the effect's
		/// per-generator limit.
		/// </summary>
		public int OrbCount { get; set; }

		public Attractor( Generator g )
		{
			Owner = g;
			OrbCount = 0;
		}
	}

	/// <summary>
	/// A single orb, which will drift towards a goal and disappear when it reaches its goal.
	/// </summary>
	class Orb
	{
		public const float MAX_SPEED = 800f;

		public Vector2 Position { get; private set; }
		public LifeStatus Status { get; private set; }

		private Vector2 m_velocity;
		private Vector2 m_acceleration;

		public Orb( Vector2 pos, Vector2 vel, Vector2 acc )
		{
			Position = pos;
			m_velocity = vel;
			m_acceleration = acc;
			Status = LifeStatus.ALIVE;
			AudioManager.PlayCue( "OrbFire" );
		}

		/// <summary>
		/// Position moves with the old velocity, and velocity changes with the acceleration from
		/// the previous frame. Each axis is clamped separately, so a diagonal speed can reach about
		/// 1131 (800·√2). Acceleration is then rebuilt from scratch for the next frame.
		/// </summary>
		public void update( float seconds, float attractionConstant, HashSet<Attractor> attractors )
		{
			Position += m_velocity * seconds;
			m_velocity += m_acceleration * seconds;
			m_velocity.X = Functions.clamp( m_velocity.X, -MAX_SPEED, MAX_SPEED );
			m_velocity.Y = Functions.clamp( m_velocity.Y, -MAX_SPEED, MAX_SPEED );

			m_acceleration = Vector2.Zero;

			foreach( Attractor a in attractors )
			{
				Generator g = a.Owner;

				Vector2 dirVec = g.Location - this.Position;
				dirVec.Normalize();

				float distSquared = Vector2.DistanceSquared( g.Location, this.Position );
				Rectangle r = g.getArea();
				// The capture radius is half the generator's smaller side, computed in integer
				// math. For a 64x32 area, min(1024, 256) = 256, so the orb is absorbed within 16
				// units.
				if( distSquared < Math.Min( ( ( r.Width * r.Width ) / 4 ), ( ( r.Height * r.Height ) / 4 ) ) )
				{
					// If we're within a reasonable distance, destroy the orb and update the number of orbs on the generator.
					a.OrbCount++;
					// The plot animation starts only when a generator receives its first orb.
					if( a.OrbCount == 1 )
					{
						AnimationManager.create( "OrbPlotFx", a.Owner, 0d );
					}
					Status = LifeStatus.DEAD;
					AudioManager.PlayCue( "OrbImpact" );
				}
				// The pull grows with the generator's area and falls with squared distance. For a
				// 64x64 generator 256 units away, 30720·4096/65536 gives 1920 units/s².
				m_acceleration += dirVec * attractionConstant * r.Width * r.Height / distSquared;
			}
		}
	}

	public class OrbEffect : AbstractVisualFx
	{
		#region Constants

		private const float ATTRACTION_CONST = 30720;

		#endregion Constants

		#region Member Variables

		private HashSet<Orb> m_orbs;
		private int m_maxOrbs;
		private int m_totalOrbs;
		private int m_orbsPerAttractor;
		private float m_duration;
		private float m_elapsed;
		private float m_nextSpawnTime;
		private float m_spawnInterval;
		private HashSet<Attractor> m_attractors;

		#endregion Member Variables

		public OrbEffect( Vector2 location, Map map, int numOrbs, ICollection<Generator> attractors, TextureHandle texture, float duration ) : base( location, null, null, map )
		{
			m_orbs = new HashSet<Orb>();
			m_attractors = new HashSet<Attractor>();
			foreach( Generator g in attractors )
			{
				m_attractors.Add( new Attractor( g ) );
			}
			this.DrawLayer = DrawLayer.OVERLAY;
			m_duration = duration;
			m_elapsed = 0f;
			m_maxOrbs = numOrbs;
			// With 10 orbs and 3 generators, each generator accepts ceil(3.33) = 4 orbs.
			m_orbsPerAttractor = (int)Math.Ceiling( (float)m_maxOrbs / (float)m_attractors.Count );
			m_totalOrbs = 0;
			m_nextSpawnTime = 0f;
			// Each spawn pushes the next spawn time forward by a random 0 to m_spawnInterval. With
			// duration 4 and 8 orbs, the interval is 0.25, so all orbs appear within 1.75 s.
			m_spawnInterval = 0.5f * duration / numOrbs;

			setTexture( texture );
			setAngle( 0 );
		}

		protected void spawnOrb()
		{
			// A negative speed flips the random direction, so speeds range up to MAX_SPEED either
			// way.
			Vector2 vel = RandomMath.RandomDirection() * RandomMath.RandomBetween( -Orb.MAX_SPEED, Orb.MAX_SPEED );
			m_orbs.Add( new Orb( Location, vel, Vector2.Zero ) );
			m_totalOrbs++;
		}

		public override LifeStatus updateSelf( float elapsedSec )
		{
			// Full generators are dropped before the orbs move, so no orb is pulled toward them
			// again. Absorbed orbs are removed before they update or draw.
			m_attractors.RemoveWhere( ( Attractor a ) => { return a.OrbCount >= m_orbsPerAttractor; } );
			m_orbs.RemoveWhere( ( Orb o ) => { return o.Status == LifeStatus.DEAD; } );

			foreach( Orb o in m_orbs )
			{
				o.update( elapsedSec, ATTRACTION_CONST, m_attractors );
			}

			m_elapsed += elapsedSec;
			// At most one orb spawns per frame, even if several spawn times have already passed.
			if( m_totalOrbs < m_maxOrbs && m_elapsed >= m_nextSpawnTime )
			{
				spawnOrb();
				m_nextSpawnTime += RandomMath.RandomFloat( 0, m_spawnInterval );
			}

			// With duration 3, elapsed 0.3 gives opacity 0.4 and elapsed 2.75 gives (3−2.75)/0.5 =
			// 0.5.
			float fadeInTime = 0.75f;
			float fadeOutTime = 0.5f;
			if( m_elapsed < fadeInTime )
			{
				m_color = m_color.setOpacity( m_elapsed / fadeInTime );
			}
			else if( m_elapsed > m_duration - fadeOutTime )
			{
				float opacity = ( m_duration - m_elapsed ) / fadeOutTime;
				m_color = m_color.setOpacity( opacity );
			}
			else
			{
				m_color = m_color.setOpacity( 1 );
			}

			if( m_elapsed >= m_duration )
				return LifeStatus.DEAD;
			else
				return LifeStatus.ALIVE;
		}

		public override void DrawSelf( SpriteBatch spriteBatch )
		{
			float zLocation = this.getZLocation();
			float distanceFromCamera = getDistanceFromCamera( zLocation );

			// The drawable is set up once, and only its location changes for each orb.
			m_drawable.Texture = m_texture;
			m_drawable.Origin = m_texture.getCenter();
			m_drawable.Color = this.getColor();
			m_drawable.Scale = getDrawScale( zLocation );
			m_drawable.Rotation = getDrawAngle();
			m_drawable.SpriteEffect = m_spriteEffects;
			m_drawable.Flasher = m_flasher;
			m_drawable.Refracter = m_refracter;
			m_drawable.Dissolver = m_dissolver;

			foreach( Orb o in m_orbs )
			{
				m_drawable.Location = getDrawLocation( o.Position, zLocation );
				DrawManager.Draw( spriteBatch, ref m_drawable );
			}
		}
	}
}
