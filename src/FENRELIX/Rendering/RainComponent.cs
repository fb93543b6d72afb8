using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Things;

namespace FENRELIX.Rendering
{
    // Screen-space flyers (rain, leaves, embers...) spawned from the FlyerSettings entry chosen by
    // LoadSettings. The world and the screens that show them call Update and Draw, so a paused
    // world pauses them; the game's component loop does neither. Enabled = false freezes them,
    // Active = false stops new ones.
    public class RainComponent : DrawableGameComponent, IUpdateable
    {
        const float SIMULATE_STEP = 1f / 30f;
        // how far outside the screen (1080p pixels, times the flyer's scale) a flyer can be
        const float MARGIN = 128f;

        SpriteBatch m_spriteBatch;
        FlyerData m_data;
        List<Flyer> m_flyers = new List<Flyer>();
        float m_timeToSpawn;
        Vector2 m_lastCameraLocation;

        public bool Active { get; set; }

        public RainComponent(Game game)
            : base(game)
        {
            Visible = false;
        }

        protected override void LoadContent()
        {
            m_spriteBatch = new SpriteBatch(GraphicsDevice);
            base.LoadContent();
        }

        void IUpdateable.Update(GameTime gameTime)
        {
        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled)
            {
                return;
            }
            using (PerfMarker marker = new PerfMarker(PerfTimerManager.RainComponent))
            {
                step((float)gameTime.ElapsedGameTime.TotalSeconds);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (m_flyers.Count == 0)
            {
                return;
            }
            m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            foreach (Flyer flyer in m_flyers)
            {
                flyer.Draw(m_spriteBatch);
            }
            m_spriteBatch.End();
        }

        // unknown names leave no settings: nothing more is spawned
        public void LoadSettings(string name)
        {
            m_data = GameDataManager.getFlyerData(name);
            m_timeToSpawn = 0f;
            m_lastCameraLocation = Camera.getLocation();
        }

        // runs the flyers ahead, so that the screen starts out filled
        public void simulate(float duration)
        {
            for (float time = 0f; time < duration; time += SIMULATE_STEP)
            {
                step(SIMULATE_STEP);
            }
        }

        public void fadeOut(float duration)
        {
            Active = false;
            foreach (Flyer flyer in m_flyers)
            {
                flyer.fadeOut(duration);
            }
        }

        public void Reset()
        {
            foreach (Flyer flyer in m_flyers)
            {
                flyer.Dispose();
            }
            m_flyers.Clear();
            m_data = null;
            Active = false;
            m_timeToSpawn = 0f;
        }

        void step(float elapsed)
        {
            // flyers hang in the air: they slide against the camera's movement (but not its jumps)
            Vector2 cameraLocation = Camera.getLocation();
            Vector2 shift = (m_lastCameraLocation - cameraLocation) * Camera.Zoom;
            m_lastCameraLocation = cameraLocation;
            if (shift.Length() > Camera.WIDTH)
            {
                shift = Vector2.Zero;
            }

            if (Active && m_data != null && m_data.Graphics.Count > 0)
            {
                m_timeToSpawn -= elapsed;
                while (m_timeToSpawn <= 0f && m_flyers.Count < m_data.Count)
                {
                    spawn();
                    m_timeToSpawn += Math.Max(m_data.Interval, SIMULATE_STEP);
                }
                m_timeToSpawn = Math.Max(m_timeToSpawn, 0f);
            }

            for (int i = m_flyers.Count - 1; i >= 0; --i)
            {
                Flyer flyer = m_flyers[i];
                Vector2 before = flyer.getLocation();
                flyer.Shift = shift;
                if (flyer.update(elapsed) == LifeStatus.DEAD || hasLeftScreen(flyer, flyer.getLocation() - before))
                {
                    flyer.Dispose();
                    m_flyers.RemoveAt(i);
                }
            }
        }

        void spawn()
        {
            float resolutionScale = GUIConstants.getResolutionScale();
            double angle = MathHelper.ToRadians(m_data.Angle + RandomMath.RandomFloat(-m_data.AngleVariance, m_data.AngleVariance));
            Vector2 direction = new Vector2((float)Math.Cos(angle), -(float)Math.Sin(angle));
            float scale = RandomMath.RandomFloat(m_data.ScaleMin, m_data.ScaleMax);
            Vector2 location = new Vector2(RandomMath.RandomFloat(0f, Camera.WIDTH), RandomMath.RandomFloat(0f, Camera.HEIGHT));

            // flyers that live until they leave the screen come in from its upstream edge
            if (m_data.Lifetime <= 0f && !m_data.CameraWrap)
            {
                location -= direction * distanceToLeave(location, -direction, MARGIN * resolutionScale * scale);
            }

            double rotationSpeed = MathHelper.ToRadians(m_data.RotationSpeed) * RandomMath.RandomSignFlip();
            Flyer flyer = Flyer.create(RandomMath.RandomString(m_data.Graphics), location, angle,
                RandomMath.RandomFloat(m_data.SpeedMin, m_data.SpeedMax) * resolutionScale, m_data.FadeInTime,
                m_data.Opacity, rotationSpeed, m_data.Lifetime, World.getMap(), m_data);
            flyer.Scale = scale;
            m_flyers.Add(flyer);
        }

        // beyond the screen's edge plus margin and moving further out
        bool hasLeftScreen(Flyer flyer, Vector2 moved)
        {
            if (m_data != null && (m_data.CameraWrap || m_data.Lifetime > 0f))
            {
                return false;
            }
            float margin = MARGIN * GUIConstants.getResolutionScale() * flyer.Scale;
            Vector2 location = flyer.getLocation();
            return (location.X < -margin && moved.X <= 0f) || (location.X > Camera.WIDTH + margin && moved.X >= 0f)
                || (location.Y < -margin && moved.Y <= 0f) || (location.Y > Camera.HEIGHT + margin && moved.Y >= 0f);
        }

        // distance along direction from a point on the screen to beyond its edge plus margin
        static float distanceToLeave(Vector2 location, Vector2 direction, float margin)
        {
            float distance = float.MaxValue;
            if (direction.X != 0f)
            {
                float edge = direction.X > 0f ? Camera.WIDTH + margin : -margin;
                distance = Math.Min(distance, (edge - location.X) / direction.X);
            }
            if (direction.Y != 0f)
            {
                float edge = direction.Y > 0f ? Camera.HEIGHT + margin : -margin;
                distance = Math.Min(distance, (edge - location.Y) / direction.Y);
            }
            return distance == float.MaxValue ? 0f : distance;
        }
    }
}
