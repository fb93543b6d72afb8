/*
 * Lights are kept in a list along with an ambient brightness that changes at once or blends over
 * seconds. Update advances that blend and fades lights in, and Draw reads the results. Because
 * Visible is false, the owner calls Draw, which renders ambient light plus the lights into the
 * shared quarter target QUARTER_A and multiplies that over the faux back buffer. DrawTerrainLight
 * is a separate call that uses no render target of its own.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.Things;

namespace FENRELIX.Rendering
{
    // Lighting of the world: a light map (ambient grey plus the lights, at quarter size) laid over
    // the scene with Multiplicative2x, where a grey of 0.5 leaves the scene as drawn. Brightness 0.5
    // (the maps' default) is neutral. Lights are textures "Lights\<name>" softened by the
    // "LightSource" effect. Also the scrolling terrain light texture under the things.
    public class LightComponent : DrawableGameComponent
    {
        const float NEUTRAL_BRIGHTNESS = 0.5f;
        // a fully opaque light adds this much to the light map
        const float LIGHT_STRENGTH = 0.5f;

        RenderTargetManager m_renderTargetManager;
        SpriteBatch m_spriteBatch;
        Effect m_lightSourceEffect;
        List<Light> m_lights = new List<Light>();

        /// <summary>
        /// Map brightness, kept within 0 to 1 by every setter.
        /// </summary>
        float m_brightness = NEUTRAL_BRIGHTNESS;
        float m_fromBrightness;
        float m_targetBrightness;
        /// <summary>
        /// Zero means no brightness blend is running.
        /// </summary>
        float m_brightnessDuration;
        float m_brightnessElapsed;

        public TextureHandle TerrainTexture { get; set; }
        public Vector2 TerrainVelocity { get; set; }

        public LightComponent(Game game, RenderTargetManager renderTargetManager)
            : base(game)
        {
            m_renderTargetManager = renderTargetManager;
            TerrainTexture = TextureHandle.NULL;
            TerrainVelocity = Vector2.Zero;
            // drawn by GameplayScreen between the world and the HUD, not by the game's component loop
            Visible = false;
        }

        protected override void LoadContent()
        {
            m_spriteBatch = new SpriteBatch(GraphicsDevice);
            m_lightSourceEffect = AssetManager.getEffect("LightSource");
            base.LoadContent();
        }

        public Light addLight(string name, Thing thing)
        {
            // The location is left at zero because getLocation follows the thing; the returned
            // Light is the handle for later changes and for removeLight.
            Light light = new Light(AssetManager.getTexture("Lights\\" + name), Vector2.Zero, thing);
            m_lights.Add(light);
            return light;
        }

        public Light addLight(string name, Vector2 location)
        {
            Light light = new Light(AssetManager.getTexture("Lights\\" + name), location, null);
            m_lights.Add(light);
            return light;
        }

        public void removeLight(Light light)
        {
            // Removal is by reference; a light that is not in the list is ignored.
            m_lights.Remove(light);
        }

        public float getBrightness()
        {
            return m_brightness;
        }

        public void adjustBrightness(float amount)
        {
            // The sum is clamped, so 0.9 plus 0.3 gives 1.
            adjustToBrightness(m_brightness + amount);
        }

        public void adjustToBrightness(float brightness)
        {
            m_brightness = MathHelper.Clamp(brightness, 0f, 1f);
            // Also cancels any running blend.
            m_brightnessDuration = 0f;
        }

        public void adjustToBrightness(float brightness, float duration)
        {
            if (duration <= 0f)
            {
                adjustToBrightness(brightness);
                return;
            }
            // Starts from the current brightness, even mid-blend, so retargeting does not jump.
            m_fromBrightness = m_brightness;
            m_targetBrightness = MathHelper.Clamp(brightness, 0f, 1f);
            m_brightnessDuration = duration;
            m_brightnessElapsed = 0f;
        }

        public void reset()
        {
            m_lights.Clear();
            adjustToBrightness(NEUTRAL_BRIGHTNESS);
            TerrainTexture = TextureHandle.NULL;
            TerrainVelocity = Vector2.Zero;
        }

        public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (m_brightnessDuration > 0f)
            {
                m_brightnessElapsed += elapsed;
                // Clamped so that the last frame lands exactly on the target: going from 0.5 to 1
                // over 2 seconds, 0.5 seconds in, gives 0.625.
                float fraction = MathHelper.Clamp(m_brightnessElapsed / m_brightnessDuration, 0f, 1f);
                m_brightness = MathHelper.Lerp(m_fromBrightness, m_targetBrightness, fraction);
                if (fraction >= 1f)
                {
                    m_brightnessDuration = 0f;
                }
            }
            foreach (Light light in m_lights)
            {
                if (light.FadeSpeed > 0f && light.Opacity < 1f)
                {
                    // Scaled by elapsed time so the rate holds at any frame rate: FadeSpeed 0.1 at
                    // 60 frames a second adds 0.05 a frame, which is 0.1 per thirtieth of a
                    // second; the result is capped at 1.
                    light.Opacity = MathHelper.Min(1f, light.Opacity + light.FadeSpeed * elapsed * 30f);
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // The config brightness offsets a factor around 1: map brightness 0.5 with config 0.5
            // gives ambient 0.5, and with config 0.7 gives 0.6.
            float ambient = MathHelper.Clamp(m_brightness * ((float)ConfigOptions.Brightness + 0.5f), 0f, 1f);
            RenderTarget2D lightMap = m_renderTargetManager.getRenderTarget(RenderTargetManager.QUARTER_A);
            // With no lights and a neutral ambient, the light map would be a uniform 0.5 grey that
            // changes nothing, so the pass is skipped.
            if ((m_lights.Count == 0 && ambient == NEUTRAL_BRIGHTNESS) || lightMap == null)
            {
                return;
            }

            using (PerfMarker marker = new PerfMarker(PerfTimerManager.LightDraw))
            {
                Viewport viewport = GraphicsDevice.Viewport;
                // Ratio from screen to light map: a 1920-wide viewport over a 480-wide target
                // gives 0.25.
                Vector2 toLightMap = new Vector2((float)lightMap.Width / viewport.Width, (float)lightMap.Height / viewport.Height);

                GraphicsDevice.SetRenderTarget(lightMap);
                GraphicsDevice.Clear(new Color(ambient, ambient, ambient));
                if (m_lights.Count > 0)
                {
                    // Additive blending lets overlapping lights sum on top of the ambient clear.
                    m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, m_lightSourceEffect);
                    foreach (Light light in m_lights)
                    {
                        if (light.m_texture.IsNull || light.Opacity <= 0f)
                        {
                            continue;
                        }
                        Vector2 location = light.getLocation();
                        // Converts the world location to screen pixels, then scales it down to
                        // light-map pixels.
                        location = Functions.convertWorldToScreenLocation(ref location) * toLightMap;
                        Vector2 origin = new Vector2(light.m_texture.Width / 2f, light.m_texture.Height / 2f);
                        // Camera zoom is included so that lights grow and shrink with the world.
                        Vector2 scale = toLightMap * (light.Scale * Camera.Zoom);
                        // A fully opaque light adds 0.5, so over a neutral ambient it reaches 1.0,
                        // which Multiplicative2x turns into double brightness.
                        float intensity = light.Opacity * LIGHT_STRENGTH;
                        m_spriteBatch.Draw(light.m_texture, location, null, new Color(intensity, intensity, intensity), 0f, origin, scale, SpriteEffects.None, 0f);
                    }
                    m_spriteBatch.End();
                }

                GraphicsDevice.SetRenderTarget(m_renderTargetManager.FauxBackBuffer);
                // Setting a render target resets the viewport to that target's full size, so the
                // saved viewport is restored.
                GraphicsDevice.Viewport = viewport;
                m_spriteBatch.Begin(SpriteSortMode.Immediate, RenderingStates.Multiplicative2x, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
                // The quarter-size map is stretched back over the viewport with linear filtering,
                // which softens its edges.
                m_spriteBatch.Draw(lightMap, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.White);
                m_spriteBatch.End();
            }
        }

        // the terrain light texture, tiled over the visible part of the world and drifting with
        // TerrainVelocity (world pixels a second), modulating what is drawn under it
        public void DrawTerrainLight(GameTime gameTime)
        {
            if (TerrainTexture.IsNull)
            {
                return;
            }
            Viewport viewport = GraphicsDevice.Viewport;
            // Shifting the source rectangle by velocity times the world's elapsed time makes the
            // texture drift; LinearWrap tiles it wherever the rectangle leaves the texture.
            Vector2 topLeft = Camera.getTopLeftLocation() - TerrainVelocity * World.getElapsedTime();
            Point size = Camera.getSize();
            Rectangle source = new Rectangle((int)topLeft.X, (int)topLeft.Y, size.X, size.Y);

            m_spriteBatch.Begin(SpriteSortMode.Immediate, RenderingStates.Multiplicative2x, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone);
            // The camera-sized source rectangle is stretched over the whole viewport.
            m_spriteBatch.Draw(TerrainTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), source, Color.White);
            m_spriteBatch.End();
        }
    }
}
