/*
 * Pooled sprite drawn on a decal layer, optionally attached to another Thing whose scale it takes
 * on. Its scale transition and its fade advance independently. create fetches from the 96-object
 * pool that initPool must set up first, and Dispose returns the object to that pool. After
 * scaleOverDuration registers the decal, the map background drives the scale animation by calling
 * updateScale. Fading steps forward once per DrawSelf call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;

namespace FENRELIX.Code.Things
{
	public class Decal : Thing
	{
		static Pool<Decal> s_pool;
		TransitionHelper m_scaleTransition;

		Pool<Decal> m_pool;

		public float ScaleModifier
		{
			get;
			set;
		}
		public bool HideWithUI
		{
			get;
			set;
		}

		public float FadeOpacity
		{
			get;
			set;
		}
		protected float FadeSpeed
		{
			get;
			set;
		}

		public static void initPool()
		{
			s_pool = new Pool<Decal>(96, (Pool<Decal> p) => { return new Decal(p); });
			PoolManager.add(s_pool);
		}

		public static Decal create(TextureHandle texture, Thing attachedTo, Vector2 offset, Map map)
		{
			Decal t = s_pool.Fetch();
			t.init(texture, attachedTo, offset, map);
			return t;
		}

		protected Decal(Pool<Decal> pool)
		{
			m_pool = pool;
		}

		protected override void firstInit()
		{
			base.firstInit();
			// Made once per pooled object so defaults() can reset it instead of allocating a new
			// one on reuse.
			m_scaleTransition = new TransitionHelper(1, 1, 0);
		}

		public void init(TextureHandle texture, Thing attachedTo, Vector2 offset, Map map)
		{
			init(Vector2.Zero, null, null, map);
			setTexture(texture);
			m_attachedTo = attachedTo;
			m_attachOffset = offset;
			DrawLayer = DrawLayer.DECAL;

			ScaleModifier = 1;
			FadeOpacity = 1;
		}

		protected override void defaults()
		{
			base.defaults();

			m_scaleTransition.reset(1, 1, 0);
			ScaleModifier = 1;
			FadeOpacity = 1;
			FadeSpeed = 0;
			HideWithUI = false;
		}

		public override LifeStatus updateSelf(float ticksPerSecond)
		{
			return LifeStatus.ALIVE;
		}

		public void setScale(float scale)
		{
			// A zero-length transition from the old scale to the new one keeps a later updateScale
			// from restoring the old value.
			m_scaleTransition.reset(m_scale, scale, 0.0f);
			m_scale = scale;
		}

		public void scaleOverDuration(float endScale, float duration)
		{
			m_scaleTransition.reset(m_scale, endScale, duration);
			m_map.Background.addDecalUpdate(this);
		}

		public bool updateScale()
		{
			m_scale = m_scaleTransition.getCurrentValue();
			// Returns true once the transition has finished, so the caller can stop updating this
			// decal.
			return m_scaleTransition.isDone();
		}

		protected override float getDrawScale(float distanceFromCamera)
		{
			float drawScale = base.getDrawScale(distanceFromCamera);
			drawScale *= ScaleModifier;
			if (m_attachedTo != null)
			{
				// Attached decals grow and shrink with their host: a host at scale 2 and a
				// ScaleModifier of 0.5 leave the base scale unchanged.
				drawScale *= m_attachedTo.getScale();
			}

			return drawScale;
		}

		public override Rectangle getArea()
		{
			return Functions.getRectangle(getLocation(), m_texture);
		}

		protected override void drawExtents(SpriteBatch spriteBatch)
		{
			// disallow super's method from being called
		}

		public override float getZLocation()
		{
			return 0;
		}

		// in very rare cases, decals that are off-camera should be considered visible, like the
		// "receding background" decals that don't scale until they get off-camera. Checking the
		// decal's overall draw area against the passed in draw area accounts for this.
		public bool shouldDraw(Rectangle area)
		{
			if (HideWithUI)
			{
				if (!GameplayScreen.getInGameUI().isVisible())
				{
					return false;
				}
			}

			if (getTexture().IsNull)
			{
				return false;
			}

			if (!isVisible())
			{
				return false;
			}

			if (area.Intersects(m_rectangle))
			{
				return true;
			}
			return isOnCamera();
		}

		public override bool shouldDraw()
		{
			if (HideWithUI)
			{
				if (!GameplayScreen.getInGameUI().isVisible())
				{
					return false;
				}
			}
			return base.shouldDraw();
		}

		public override void DrawSelf(SpriteBatch spriteBatch, Color color)
		{
			if (FadeSpeed != 0)
			{
				// Fading advances by FadeSpeed on each draw and stops when opacity reaches either
				// end, so the real rate depends on how often the decal is drawn.
				FadeOpacity = FadeOpacity + FadeSpeed;
				if (FadeOpacity >= 1)
				{
					FadeOpacity = 1;
					FadeSpeed = 0;
				}
				else if (FadeOpacity <= 0)
				{
					FadeOpacity = 0;
					FadeSpeed = 0;
				}
			}
			// FadeOpacity scales the incoming alpha: alpha 255 with FadeOpacity 0.5 draws at half
			// opacity.
			color = Functions.setOpacity(color, color.A / 255.0f * FadeOpacity);
			base.DrawSelf(spriteBatch, color);
		}

		public void fadeInOverDuration(float duration)
		{
			// A zero duration snaps to full opacity instead of dividing by zero; otherwise a 0.5
			// second fade adds about 0.033 per draw.
			if (duration == 0)
			{
				FadeOpacity = 1;
				return;
			}
			// 60 hardcoded for physics fps
			FadeSpeed = 0.01667f / duration;
		}

		public void fadeOutOverDuration(float duration)
		{
			if (duration == 0)
			{
				FadeOpacity = 0;
				return;
			}
			// 60 hardcoded for physics fps
			FadeSpeed = -(0.01667f / duration);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// The object goes back to the pool after base disposal, so a later create may hand out
			// this same object.
			m_pool.Release(this);
		}
	}
}
