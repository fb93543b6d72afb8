/*
 * Pooled sprite effect (200 objects, with the pool built in the static constructor) that moves in
 * a straight line at a set speed, spins, fades in to a maximum opacity and fades out once its
 * lifetime runs out. updateSelf moves the position by speed times elapsed seconds plus any Shift
 * and can wrap it around the camera edges. It then updates opacity and angle. Locations are
 * treated as screen positions: the draw location and scale ignore distance from the camera.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;

namespace FENRELIX.Code.Things
{
	public sealed class Flyer : Thing
	{
		static Pool<Flyer> s_pool;
		int m_textureSize;

		private float Speed
		{
			get;
			set;
		}
		private Vector2 Direction
		{
			get;
			set;
		}
		private float MaxOpacity
		{
			get;
			set;
		}
		private float FadeOpacity
		{
			get;
			set;
		}
		private float FadeSpeed
		{
			get;
			set;
		}
		private double RotationSpeed
		{
			get;
			set;
		}
		private float LifetimeRemaining
		{
			get;
			set;
		}
		private FlyerData Data
		{
			get;
			set;
		}
		private bool DieOffscreen
		{
			get;
			set;
		}
		private bool HasBeenOnScreen
		{
			get;
			set;
		}
		public Vector2 Shift
		{
			get;
			set;
		}

		static Flyer()
		{
			s_pool = new Pool<Flyer>(200, (Pool<Flyer> p) => { return new Flyer(p); });
			PoolManager.add(s_pool);
		}

		Pool<Flyer> m_pool;

		public static Flyer create(   string graphic, Vector2 location, double angle
									, float speed, float fadeInTime, float maxOpacity, double rotationSpeed
									, float lifetime, Map map, FlyerData data)
		{
			Flyer t = s_pool.Fetch();
			t.init(graphic, location, angle, speed, fadeInTime, maxOpacity, rotationSpeed, lifetime, map, data);
			return t;
		}

		public Flyer(Pool<Flyer> pool)
		{
			m_pool = pool;
		}

		public void init(string graphic, Vector2 location, double angle
						, float speed, float fadeInTime, float maxOpacity, double rotationSpeed
						, float lifetime, Map map, FlyerData data)
		{
			init(location, null, null, map);
			Data = data;
			setupAnimation(graphic);
			SpawnLocation = location;
			setLocation(SpawnLocation);
			Angle = angle;
			// Y is negated so that a positive angle points up the screen, where Y grows downward.
			Direction = new Vector2((float)Math.Cos(angle), -(float)Math.Sin(angle));
			Speed = speed;
			MaxOpacity = maxOpacity;
			if (fadeInTime == 0)
			{
				FadeOpacity = 1;
				FadeSpeed = 0;
			}
			else
			{
				FadeOpacity = 0;
				// Opacity rises by 1/fadeInTime per second, so a 2 second fade-in adds 0.5 each
				// second.
				FadeSpeed = 1.0f / fadeInTime;
			}
			RotationSpeed = rotationSpeed;
			if (lifetime > 0)
			{
				LifetimeRemaining = lifetime;
				DieOffscreen = false;
			}
			else
			{
				// A lifetime of zero or less means the flyer never times out on its own.
				LifetimeRemaining = Single.MaxValue;
				DieOffscreen = true;
			}
			HasBeenOnScreen = false;
			m_textureSize = Math.Max(m_texture.Width, m_texture.Height);
		}

		public override LifeStatus updateSelf(float elapsedSeconds)
		{
			if (m_useScreenLocation)
			{
				// Shift is cleared when screen locations are in use, so only Direction moves the
				// flyer in that case.
				Shift = Vector2.Zero;
			}
			float distance = Speed * elapsedSeconds;
			Vector2 destination = Vector2.Add(Vector2.Add(m_location, Shift), Vector2.Multiply(Direction, distance));
			
			if (Data.CameraWrap)
			{
				cameraWrap(ref destination);
			}
			setLocation(destination);

			FadeOpacity = MathHelper.Clamp(FadeOpacity + (FadeSpeed * elapsedSeconds), 0, 1);
			Opacity = MaxOpacity * FadeOpacity;
			Angle = Angle + (RotationSpeed * elapsedSeconds);

			LifetimeRemaining -= elapsedSeconds;
			if (LifetimeRemaining <= 0)
			{
				// Starts a fade-out lasting at most one second unless a fade-out is already
				// running, for example from fadeOut; the flyer is dead only once opacity reaches
				// zero.
				if (FadeSpeed >= 0)
				{
					FadeSpeed = -1;
				}
				if (FadeOpacity <= 0)
				{
					LifeStatus = LifeStatus.DEAD;
				}
			}

			return LifeStatus;
		}

		void cameraWrap(ref Vector2 location)
		{
			int size = (int)(m_textureSize * m_scale);
			Rectangle area = Functions.getSquare(location, size);

			if (area.Left > Camera.WIDTH)
			{
				// Moves the flyer to just beyond the opposite edge: a 64-pixel square past the
				// right edge is placed at X -32.
				location.X = -(size >> 1);
			}
			else if (area.Right < 0)
			{
				location.X = Camera.WIDTH + (size >> 1);
			}

			if (area.Bottom < 0)
			{
				location.Y = Camera.HEIGHT + (size >> 1);
			}
			else if (area.Top > Camera.HEIGHT)
			{
				location.Y = -(size >> 1);
			}
		}

		// Always draw
		public override bool shouldDraw()
		{
			return true;
		}

		protected override float getDrawScale(float distanceFromCamera)
		{
			// this thing's a visual effect, it's always at the relative distance of the cusor/screen
			return getScale() * GUIConstants.getResolutionScale();
		}

		protected override Vector2 getDrawLocation(Vector2 location, float zLocation)
		{
			return location;
		}

		protected override void setLocation(Vector2 destination)
		{
			Vector2 shift;
			Vector2.Subtract(ref destination, ref m_location, out shift);

			m_location = destination;
			
			// The cached rectangle is moved by the same displacement, truncated to whole pixels,
			// instead of being rebuilt.
			m_rectangle.X += (int)shift.X;
			m_rectangle.Y += (int)shift.Y;

			updateHeightScore();
		}

		public override void setAngle(double angle)
		{
			m_angle = Functions.clampAngle(angle);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			m_pool.Release(this);
		}

		public void fadeOut(float duration)
		{
			// Zeroing the lifetime keeps the expiry branch in updateSelf active, so the flyer dies
			// once this fade reaches zero.
			LifetimeRemaining = 0;

			if (duration == 0)
			{
				FadeOpacity = 0;
				return;
			}
			FadeSpeed = -(1.0f / duration);
		}
	}
}
