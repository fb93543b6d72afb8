using System;
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Things;
using FENRELIX.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace FENRELIX.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which the shared graphics device and
    /// the static Camera, AssetManager and effect parameters need.
    /// </summary>
    [Collection("Graphics")]
    public class RenderingTests
    {
        private readonly GraphicsFixture m_graphics;

        public RenderingTests(GraphicsFixture graphics)
        {
            m_graphics = graphics;
        }

        // The screen bloom as App makes it (the game's default preset, render targets as App fills them). The
        // returned function draws it and gives the bloom intensity Draw handed the combine shader.
        private Func<float> createBloom(out BloomComponent bloom, out RenderTargetManager targets)
        {
            GraphicsDevice device = m_graphics.GraphicsDevice;
            int width = device.PresentationParameters.BackBufferWidth, height = device.PresentationParameters.BackBufferHeight;
            RenderTargetManager renderTargets = new RenderTargetManager();
            renderTargets.addRenderTarget(new RenderTarget2D(device, width / 4, height / 4), RenderTargetManager.QUARTER_A);
            renderTargets.addRenderTarget(new RenderTarget2D(device, width / 4, height / 4), RenderTargetManager.QUARTER_B);
            renderTargets.addRenderTarget(new RenderTarget2D(device, width, height), RenderTargetManager.FULL);
            renderTargets.addRenderTarget(new RenderTarget2D(device, width, height), RenderTargetManager.FULL_SCRATCH);
            BloomComponent component = new BloomComponent(m_graphics.Game, GUIConstants.DefaultBloom, renderTargets);
            component.Initialize();
            // The parameter is looked up once. Reading it after each Draw gives the value Draw
            // last set, and a Draw that skips the combine pass leaves it unchanged.
            EffectParameter intensity = AssetManager.getEffect("BloomCombine").Parameters["BloomIntensity"];
            bloom = component;
            targets = renderTargets;
            return delegate
            {
                component.Draw(null, null, new Rectangle(0, 0, width, height));
                return intensity.GetValueSingle();
            };
        }

        private static BloomGlobalEffect flash(BloomComponent bloom, string setting)
        {
            // FadeIn 2 s, FadeOut 1 s, Duration 3 s: the timings that the lerp checks below are
            // worked from.
            List<DamageFieldData> fields = TestWorld.read("<DamageFields><DamageField Name=\"Flash\">" +
                "<GlobalEffect Type=\"BLOOM\" Setting=\"" + setting + "\" FadeIn=\"2\" FadeOut=\"1\" Duration=\"3\"/>" +
                "</DamageField></DamageFields>", DamageFieldData.readDamageFieldXml);
            return BloomGlobalEffect.create(bloom, fields[0].m_globalEffects[0]);
        }

        private static void update(BloomComponent bloom, double seconds)
        {
            // Only the elapsed time drives the bloom's fade; the total stays at zero.
            bloom.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));
        }

        // Job: a bloom global effect (as a damage field carries it) finds its preset by name; BloomComponent lerps the
        // screen's bloom to it over FadeIn, back over FadeOut, and the effect's end restores the original.
        [Fact]
        public void BloomEffectLerpsToItsPresetAndBack()
        {
            m_graphics.Run(delegate
            {
                BloomComponent bloom;
                RenderTargetManager targets;
                Func<float> drawnIntensity = createBloom(out bloom, out targets);
                BloomGlobalEffect effect = flash(bloom, "Strong");
                float game = GUIConstants.DefaultBloom.BloomIntensity, strong = BloomSettings.getSettings("Strong").BloomIntensity;
                Assert.Equal(game, drawnIntensity());

                effect.start();
                // 1 s into the 2 s FadeIn gives halfway between the game's intensity and the
                // preset's, to three decimals.
                update(bloom, 1);
                Assert.Equal((game + strong) / 2, drawnIntensity(), 3);
                // 2.5 s in total is past the FadeIn, so the intensity sits exactly at the preset
                // and goes no further.
                update(bloom, 1.5);
                Assert.Equal(strong, drawnIntensity());
                effect.updateFadeOut(0.1f);
                // 0.5 s of the 1 s FadeOut is halfway back again.
                update(bloom, 0.5);
                Assert.Equal((game + strong) / 2, drawnIntensity(), 3);
                // end restores the original at once, without waiting for the fade-out to finish.
                effect.end();
                Assert.Equal(game, drawnIntensity());
                // The targets made for this test are cleared before the next test makes its own.
                targets.clearAll();
            });
        }

        // Rule: an unknown preset name leaves the bloom as it is, and "Off" (which World sets while a map loads)
        // is found and makes Draw leave the scene alone.
        [Fact]
        public void UnknownBloomNameChangesNothingAndOffDrawsNothing()
        {
            m_graphics.Run(delegate
            {
                BloomComponent bloom;
                RenderTargetManager targets;
                Func<float> drawnIntensity = createBloom(out bloom, out targets);
                // After 1 s, an unknown name has not moved the intensity from the game's default.
                flash(bloom, "Sparkly").start();
                update(bloom, 1);
                Assert.Equal(GUIConstants.DefaultBloom.BloomIntensity, drawnIntensity());

                bloom.changeSettings(BloomSettings.getSettings("Off"));
                // -1 is a marker no real draw would set. With "Off", Draw skips the combine
                // shader, so the marker survives.
                AssetManager.getEffect("BloomCombine").Parameters["BloomIntensity"].SetValue(-1f);
                Assert.Equal(-1f, drawnIntensity());
                targets.clearAll();
            });
        }

        // Job: World draws its things layer by layer; an obstacle goes into the draw list of the layer its data asks
        // for (DrawAsDecal: DECAL, else GROUND), and only those in the grid squares around the camera are gathered.
        [Fact]
        public void ObstaclesAreGatheredIntoTheirDrawLayers()
        {
            // the camera loads its textures, on the graphics thread
            m_graphics.Run(delegate
            {
                Map map = TestWorld.load();
                List<ObstacleData> data = TestWorld.read("<Obstacles>" +
                    "<Obstacle Name=\"Crate\">" + TestWorld.box("", 32, 32) + "</Obstacle>" +
                    "<Obstacle Name=\"Rug\">" + TestWorld.box("DrawAsDecal=\"true\"", 32, 32) + "</Obstacle>" +
                    "</Obstacles>", ObstacleData.readObstacleXml);
                ObstacleManager obstacles = new ObstacleManager(map);
                // The crate and rug sit near the camera at (400, 300). The second crate at (1850,
                // 1050) is outside the grid squares around it, so only two things are gathered.
                Obstacle crate = ObstacleManager.create(data[0], new Vector2(500, 400), map);
                Obstacle rug = ObstacleManager.create(data[1], new Vector2(300, 300), map);
                ObstacleManager.create(data[0], new Vector2(1850, 1050), map);
                // One list per DrawLayer value, indexed by the layer's int, as gatherThingsToDraw
                // fills it.
                List<Thing>[] drawLists = new List<Thing>[Enum.GetValues(typeof(DrawLayer)).Length];
                for (int i = 0; i < drawLists.Length; i++)
                {
                    drawLists[i] = new List<Thing>();
                }

                Camera.moveTo(new Vector2(400, 300));
                obstacles.gatherThingsToDraw(drawLists);
                Assert.Equal(new Thing[] { crate }, drawLists[(int)DrawLayer.GROUND]);
                Assert.Equal(new Thing[] { rug }, drawLists[(int)DrawLayer.DECAL]);
                int gathered = 0;
                foreach (List<Thing> list in drawLists)
                {
                    gathered += list.Count;
                }
                Assert.Equal(2, gathered);
                // Camera is static, so it is put back and later tests start from its default
                // location.
                Camera.resetLocation();
            });
        }
    }
}
