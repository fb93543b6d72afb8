/*
 * A sprite coloured from the map picks a random speed and derives its size and saturation from
 * that speed. It may also flip itself at random on either axis. It is drawn through CustomDraw
 * with a scale and offset from the caller, and the draw is skipped when it lands off screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Things
{
	public class BackdropFlyer : Thing
	{
		const double MOVE_ANGLE = 0.38397243543875254;
		static readonly Vector2 MOVE_DIR = new Vector2((float)Math.Cos(MOVE_ANGLE), -(float)Math.Sin(MOVE_ANGLE));
		private float Speed { get; set; }

		public BackdropFlyer(string textureName, Vector2 location, Map map) : base(location, map)
		{
			SpawnLocation = location;
			setTexture(AssetManager.getTexture("BackdropFlyers\\" + textureName));
			m_color = map.Data.BackdropFlyerColor;

			init();
		}

		public BackdropFlyer(string textureName, Map map)
			: base(Vector2.Zero, map)
		{
			setTexture(AssetManager.getTexture("BackdropFlyers\\" + textureName));
			m_color = map.Data.BackdropFlyerColor;

			setupSpeed();
		}

		private void setupSpeed()
		{
			// Scale equals Speed divided by the maximum speed, and the colour is desaturated by
			// half the remainder: with a range of 50 to 100 and Speed 75, scale is 0.75 and
			// desaturation is 0.125.
			Speed = RandomMath.RandomFloat(m_map.Data.BackdropFlyerSpeedMin, m_map.Data.BackdropFlyerSpeedMax);
			float speedFraction = (Speed / m_map.Data.BackdropFlyerSpeedMax);

			m_scale = speedFraction;
			m_color = Functions.desaturateColor(m_color, (1 - speedFraction) / 2);

			if (RandomMath.coinFlip())
			{
				m_spriteEffects = m_spriteEffects | SpriteEffects.FlipHorizontally;
			}

			if (RandomMath.coinFlip())
			{
				m_spriteEffects = m_spriteEffects | SpriteEffects.FlipVertically;
			}
		}

		public override LifeStatus updateSelf(float ticksPerSecond)
		{
			return LifeStatus.DEAD;
		}

		public void CustomDraw(SpriteBatch spriteBatch, Vector2 offset, float scale)
		{
			Vector2 drawLocation = getLocation();
			// The stored location is scaled before the offset is added, so the caller's scale
			// moves the sprite as well as resizing it.
			drawLocation = Vector2.Multiply(drawLocation, scale);
			drawLocation = Vector2.Add(drawLocation, offset);
			if (!isOnCamera(drawLocation))
			{
				return;
			}

			m_drawable.Texture = m_texture;
			m_drawable.Location = drawLocation;
			m_drawable.Origin = m_origin;
			m_drawable.Color = m_color;
			m_drawable.Scale = scale * m_scale;
			m_drawable.Rotation = getDrawAngle();
			m_drawable.SpriteEffect = m_spriteEffects;
			m_drawable.Flasher = m_flasher;
			m_drawable.Refracter = m_refracter;
			m_drawable.Dissolver = m_dissolver;
			DrawManager.Draw(spriteBatch, ref m_drawable);
		}

		private bool isOnCamera(Vector2 drawLocation)
		{
			Rectangle myArea = getArea();
			// The area is recentred on the draw location and tested against a rectangle of the
			// camera's size placed at the origin.
			myArea = Functions.center(myArea, drawLocation);
			Rectangle camera = new Rectangle(0, 0, Camera.WIDTH, Camera.HEIGHT);
			if (camera.Intersects(myArea))
			{
				return true;
			}
			return false;
		}
	}
}
