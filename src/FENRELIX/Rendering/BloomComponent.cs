/*
 * The component's Update only advances a settings blend; bloom is drawn only when a caller invokes
 * the three-argument Draw with its source, destination and area. Settings switch at once through
 * changeSettings or blend over seconds through lerpSettings, and Draw uses whichever m_settings is
 * current. The quarter-size and scratch targets come from the shared RenderTargetManager. A
 * back-buffer resize must therefore be bracketed by preResolutionChange and postResolutionChange,
 * which recomputes the texel size and the blur scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Rendering
{
    // Bloom post-process over what has been drawn to a render target: the bright parts are
    // extracted at quarter size, blurred horizontally then vertically, and added back.
    // Effects: "BloomExtract", "BloomBlur", "BloomCombine".
    public class BloomComponent : DrawableGameComponent
    {
        // BlurAmount is given for a quarter-size target of this height (1080p)
        const float REFERENCE_QUARTER_HEIGHT = 270f;

        RenderTargetManager m_renderTargetManager;
        SpriteBatch m_spriteBatch;
        Effect m_extractEffect;
        Effect m_blurEffect;
        Effect m_combineEffect;

        /// <summary>
        /// Kept so that reset can return to what the constructor received.
        /// </summary>
        BloomSettings m_initialSettings;
        BloomSettings m_settings;
        BloomSettings m_fromSettings;
        /// <summary>
        /// Where a blend ends, and equal to m_settings whenever no blend runs.
        /// </summary>
        BloomSettings m_targetSettings;
        /// <summary>
        /// Zero means no blend is running, and Update tests it before dividing by it.
        /// </summary>
        float m_lerpDuration;
        float m_lerpElapsed;

        Vector2 m_quarterTexelSize;
        /// <summary>
        /// Blur multiplier for the current resolution: 1080 rows give a quarter height of 270 and a
        /// scale of 1, while 720 rows give 180 / 270, about 0.67.
        /// </summary>
        float m_blurScale = 1f;
        bool m_resolutionChanging;

        public BloomComponent(Game game, BloomSettings settings, RenderTargetManager renderTargetManager)
            : base(game)
        {
            m_renderTargetManager = renderTargetManager;
            m_initialSettings = settings;
            changeSettings(settings);
        }

        protected override void LoadContent()
        {
            m_spriteBatch = new SpriteBatch(GraphicsDevice);
            m_extractEffect = AssetManager.getEffect("BloomExtract");
            m_blurEffect = AssetManager.getEffect("BloomBlur");
            m_combineEffect = AssetManager.getEffect("BloomCombine");
            takeResolution();
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            if (m_lerpDuration > 0f)
            {
                // Example: a 2 second blend that is 0.5 seconds in blends at 0.25; once the
                // elapsed time reaches the duration, the target is taken exactly and the blend
                // stops.
                m_lerpElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (m_lerpElapsed >= m_lerpDuration)
                {
                    m_settings = m_targetSettings;
                    m_lerpDuration = 0f;
                }
                else
                {
                    m_settings = BloomSettings.lerp(m_fromSettings, m_targetSettings, m_lerpElapsed / m_lerpDuration);
                }
            }
            base.Update(gameTime);
        }

        public void changeSettings(BloomSettings settings)
        {
            // A null request is ignored and the current settings stay.
            if (settings == null)
            {
                return;
            }
            m_settings = settings;
            m_targetSettings = settings;
            m_lerpDuration = 0f;
        }

        public void lerpSettings(BloomSettings settings, float duration)
        {
            if (settings == null)
            {
                return;
            }
            // A zero or negative duration would leave Update treating it as no blend, so the
            // change is made at once instead.
            if (duration <= 0f)
            {
                changeSettings(settings);
                return;
            }
            // The blend starts from the current values, even mid-blend, so retargeting does not
            // jump.
            m_fromSettings = m_settings;
            m_targetSettings = settings;
            m_lerpDuration = duration;
            m_lerpElapsed = 0f;
        }

        public BloomSettings getTargetSettings()
        {
            // Mid-blend this reports the destination, not what is being drawn now.
            return m_targetSettings;
        }

        // debug key: the next preset
        public void cycleBloomSettings()
        {
            // IndexOf matches by reference: settings that are not a preset give -1 and so move to
            // the first preset, and the last preset wraps to the first.
            int index = System.Array.IndexOf(BloomSettings.PresetSettings, m_targetSettings);
            changeSettings(BloomSettings.PresetSettings[(index + 1) % BloomSettings.PresetSettings.Length]);
        }

        public void reset()
        {
            changeSettings(m_initialSettings);
        }

        // the render targets are about to be replaced: draw nothing until postResolutionChange
        public void preResolutionChange()
        {
            m_resolutionChanging = true;
        }

        public void postResolutionChange()
        {
            takeResolution();
            m_resolutionChanging = false;
        }

        void takeResolution()
        {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            // Integer quarter size, at least 1: 1920 by 1080 gives 480 by 270 and a texel size of
            // 1/480 by 1/270.
            int quarterWidth = System.Math.Max(1, pp.BackBufferWidth / 4);
            int quarterHeight = System.Math.Max(1, pp.BackBufferHeight / 4);
            m_quarterTexelSize = new Vector2(1f / quarterWidth, 1f / quarterHeight);
            m_blurScale = quarterHeight / REFERENCE_QUARTER_HEIGHT;
        }

        // Blooms the area of source (default: the faux back buffer) into the same area of
        // destination (default: the faux back buffer), and leaves the faux back buffer set.
        public void Draw(RenderTarget2D source, RenderTarget2D destination, Rectangle area)
        {
            // Any early return leaves the destination as it was, with no bloom added.
            if (m_resolutionChanging || !(bool)ConfigOptions.Bloom || m_settings.isOff())
            {
                return;
            }
            if (m_extractEffect == null || m_blurEffect == null || m_combineEffect == null)
            {
                return;
            }
            RenderTarget2D backBuffer = m_renderTargetManager.FauxBackBuffer;
            RenderTarget2D scene = source ?? backBuffer;
            RenderTarget2D target = destination ?? backBuffer;
            // QUARTER_A holds the extracted and finally the blurred bloom, and QUARTER_B the
            // half-blurred step; LightComponent also draws into QUARTER_A, and every pass here
            // overwrites its target entirely.
            RenderTarget2D bloom = m_renderTargetManager.getRenderTarget(RenderTargetManager.QUARTER_A);
            RenderTarget2D blurred = m_renderTargetManager.getRenderTarget(RenderTargetManager.QUARTER_B);
            RenderTarget2D scratch = m_renderTargetManager.getRenderTarget(RenderTargetManager.FULL_SCRATCH);
            // the scene can't be read while it is drawn to: then combine from a copy
            bool copyScene = scene == target;
            if (scene == null || target == null || bloom == null || blurred == null || (copyScene && scratch == null))
            {
                return;
            }

            using (PerfMarker marker = new PerfMarker(PerfTimerManager.Bloom))
            {
                m_extractEffect.Parameters["BloomThreshold"].SetValue(m_settings.BloomThreshold);
                drawPass(scene, bloom, m_extractEffect);

                // The blur widens with resolution, so a preset value of 4 becomes about 2.67 at
                // 720p.
                m_blurEffect.Parameters["BlurAmount"].SetValue(m_settings.BlurAmount * m_blurScale);
                // A separable blur: one horizontal pass into QUARTER_B and one vertical pass back,
                // so the result ends in bloom, which the combine reads.
                m_blurEffect.Parameters["Step"].SetValue(new Vector2(m_quarterTexelSize.X, 0f));
                drawPass(bloom, blurred, m_blurEffect);
                m_blurEffect.Parameters["Step"].SetValue(new Vector2(0f, m_quarterTexelSize.Y));
                drawPass(blurred, bloom, m_blurEffect);

                if (copyScene)
                {
                    GraphicsDevice.SetRenderTarget(scratch);
                    m_spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
                    m_spriteBatch.Draw(scene, area, area, Color.White);
                    m_spriteBatch.End();
                    scene = scratch;
                }

                GraphicsDevice.SetRenderTarget(target);
                m_combineEffect.Parameters["BloomIntensity"].SetValue(m_settings.BloomIntensity);
                m_combineEffect.Parameters["BaseIntensity"].SetValue(m_settings.BaseIntensity);
                m_combineEffect.Parameters["BloomSaturation"].SetValue(m_settings.BloomSaturation);
                m_combineEffect.Parameters["BaseSaturation"].SetValue(m_settings.BaseSaturation);
                m_combineEffect.Parameters["BloomTexture"].SetValue(bloom);
                // The combine reads the quarter-size bloom through sampler slot 1, so linear
                // filtering there smooths its enlargement.
                GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;
                m_spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, m_combineEffect);
                // Opaque blending replaces the area with the combined result; pixels outside area
                // are not drawn.
                m_spriteBatch.Draw(scene, area, area, Color.White);
                m_spriteBatch.End();
                // Unbinds the bloom texture, so the quarter target is not still bound as a texture
                // when it is next set as a render target.
                GraphicsDevice.Textures[1] = null;

                if (target != backBuffer)
                {
                    GraphicsDevice.SetRenderTarget(backBuffer);
                }
            }
        }

        // draws all of source over all of target through the effect
        void drawPass(Texture2D source, RenderTarget2D target, Effect effect)
        {
            GraphicsDevice.SetRenderTarget(target);
            m_spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
            // The source is stretched over the whole target, so the extract pass also shrinks the
            // scene to quarter size.
            m_spriteBatch.Draw(source, new Rectangle(0, 0, target.Width, target.Height), Color.White);
            m_spriteBatch.End();
        }
    }
}
