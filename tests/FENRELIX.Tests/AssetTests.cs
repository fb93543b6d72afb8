using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace FENRELIX.Tests
{
    /// <summary>
    /// Sharing the "Graphics" collection makes xUnit run these tests one at a time, never in
    /// parallel with the others in it. The GraphicsFixture passed to the constructor is the
    /// collection's shared instance.
    /// </summary>
    [Collection("Graphics")]
    public class AssetTests
    {
        private readonly GraphicsFixture m_graphics;

        public AssetTests(GraphicsFixture graphics)
        {
            m_graphics = graphics;
        }

        // Text on every screen: each font Fonts names (DEBUG first, as App.LoadContent loads it) is read
        // from the built Content/Fonts/all/*.xnb by its Windows-style name, and text with a character the font
        // lacks still measures (the default character stands in) instead of throwing.
        [Fact]
        public void EveryNamedFontLoadsAndToleratesMissingGlyphs()
        {
            m_graphics.Run(delegate
            {
                // The name is checked in its backslash form, since that is the form the lookup
                // receives.
                Assert.Equal("Fonts\\all\\MonospaceTypewriterBold14", Fonts.DEBUG);
                Assert.True(AssetManager.getFont(Fonts.DEBUG).MeasureString("FENRELIX").X > 0);
                foreach (string name in Fonts.ALL_FONTS)
                {
                    SpriteFont font = AssetManager.getFont(name);
                    Assert.True(font.DefaultCharacter.HasValue, name);
                    // Both strings hold non-ASCII characters. Measuring must still give a width,
                    // because DefaultCharacter stands in for the missing glyphs.
                    Assert.True(font.MeasureString("It\u2019s \u4E2D").X > 0, name);
                }
            });
        }

        // Low-health shroud and vignette: getEffect("Shroud") gives an effect whose Radius is set each
        // frame; drawn through a SpriteBatch it leaves the middle clear and covers the edge beyond the radius.
        [Fact]
        public void ShroudEffectTakesRadius()
        {
            m_graphics.Run(delegate
            {
                Effect shroud = AssetManager.getEffect("Shroud");
                Color[] small = drawShroud(shroud, 0.5f);
                // Pixels are row-major at y * 64 + x. Index 32 * 64 + 32 is the centre pixel (32,
                // 32) and 1 * 64 + 1 is (1, 1) near the corner.
                Assert.Equal(Color.Black, small[32 * 64 + 32]);
                Assert.Equal(Color.White, small[1 * 64 + 1]);

                Color[] large = drawShroud(shroud, 1.5f);
                // With the larger radius, the near-corner pixel comes out like the centre.
                Assert.Equal(Color.Black, large[1 * 64 + 1]);
            });
        }

        // Drawing with art that was not shipped: a texture name no package or file holds gives a
        // drawable, plain grey placeholder (not null, not a crash), the same one each time.
        [Fact]
        public void MissingTextureGivesGreyPlaceholder()
        {
            m_graphics.Run(delegate
            {
                TextureHandle missing = AssetManager.getTexture("GUI\\NoSuchTexture");
                Assert.False(missing.IsNull);
                // The placeholder is 64 wide no matter what name was asked for.
                Assert.Equal(64, missing.Width);
                Color[] pixels = new Color[missing.Texture.Width * missing.Texture.Height];
                missing.Texture.GetData(pixels);
                foreach (Color pixel in pixels)
                {
                    Assert.Equal(new Color(128, 128, 128), pixel);
                }
                // Two different missing names give the very same texture object, so one
                // placeholder serves them all.
                Assert.Same(missing.Texture, AssetManager.getTexture("Other\\Missing").Texture);
            });
        }

        // Packages: a package in <root>/<layout>/ is read by the loader in the background; its plain
        // textures and atlas sub-textures are then found by the game's Windows names however the name was
        // written ('/', doubled '\', '\..\'), and the done callback reports the package.
        [Fact]
        public void PackageTexturesAreFoundByCleanedNames()
        {
            string root = newRoot();
            try
            {
                // The "720p" folder already exists because newRoot made it. File.Create does not
                // create folders.
                using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(root, "720p", "Level.pkg"))))
                {
                    w.Write(5);
                    w.Write((byte)0xAD);
                    // The ".." segment must be collapsed on lookup, so this texture is found as
                    // "Test\Red".
                    w.Write("Test/Sub/../Red");
                    writePayload(w, xnbTexture(4, 2, Color.Red));

                    w.Write((byte)0xDE);
                    w.Write(0);
                    w.Write(2);
                    // The two atlas names use different separators on purpose; both must be found
                    // by their backslash form.
                    writeAtlasEntry(w, "Test\\Atlas\\Left", new Rectangle(0, 0, 2, 2));
                    writeAtlasEntry(w, "Test/Atlas/Right", new Rectangle(2, 0, 2, 2));
                    w.Write((byte)0);
                    w.Write("Test\\AtlasSheet");
                    writePayload(w, xnbTexture(4, 2, Color.Blue));
                    w.Write((byte)0xFF);
                }

                m_graphics.Run(delegate
                {
                    List<string> done = new List<string>();
                    useLevelContent(root);
                    try
                    {
                        m_graphics.Assets.startLoadingPackage("Level", CMID.LEVEL, false, done.Add);
                        m_graphics.Assets.finishLoading();
                        // Asserting here relies on finishLoading having run the done callback
                        // before it returns.
                        Assert.Equal(new[] { "Level" }, done);

                        TextureHandle red = AssetManager.getTexture("Test\\Red");
                        Assert.False(red.IsNull);
                        // A plain texture's source rectangle covers the whole 4x2 image.
                        Assert.Equal(new Rectangle(0, 0, 4, 2), red.SourceRectangle);
                        // 4 x 2 = 8 pixels.
                        Color[] pixels = new Color[8];
                        red.Texture.GetData(pixels);
                        Assert.Equal(Color.Red, pixels[0]);
                        Assert.Same(red.Texture, AssetManager.getTexture("Test/Red").Texture);
                        // In C#, "Test\\\\Red" is Test\\Red, a doubled separator.
                        Assert.Same(red.Texture, AssetManager.getTexture("Test\\\\Red").Texture);

                        TextureHandle right = AssetManager.getTexture("Test\\Atlas\\Right");
                        // Atlas sub-textures share the sheet's texture and differ only in their
                        // source rectangle.
                        Assert.Same(AssetManager.getTexture("Test\\AtlasSheet").Texture, right.Texture);
                        Assert.Equal(new Rectangle(2, 0, 2, 2), right.SourceRectangle);
                        // Width is the sub-rectangle's 2, not the sheet's 4.
                        Assert.Equal(2, right.Width);
                        Assert.Same(right.Texture, AssetManager.getTexture("Test\\Atlas\\Left").Texture);
                    }
                    finally
                    {
                        // This runs in finally so a failed assert does not leave CMID.LEVEL
                        // content in the shared fixture for the next test.
                        m_graphics.Assets.unloadContentManager(CMID.LEVEL);
                    }
                });
            }
            finally
            {
                // This runs after Run has unloaded the content manager.
                Directory.Delete(root, true);
            }
        }

        // Packages that were not shipped: loading a package with no file is skipped - the loader
        // finishes, fires the done callback, and copes with the null callback the splash screen passes.
        [Fact]
        public void MissingPackageIsSkipped()
        {
            string root = newRoot();
            try
            {
                m_graphics.Run(delegate
                {
                    List<string> done = new List<string>();
                    useLevelContent(root);
                    try
                    {
                        m_graphics.Assets.startLoadingPackage("NoSuchPackage", CMID.LEVEL, true, null);
                        m_graphics.Assets.startLoadingPackage("AlsoMissing", CMID.LEVEL, false, done.Add);
                        m_graphics.Assets.finishLoading();
                        Assert.False(m_graphics.Assets.isLoadingAnyPackage());
                        // Only the second package appears, because the first was given a null
                        // callback.
                        Assert.Equal(new[] { "AlsoMissing" }, done);
                    }
                    finally
                    {
                        m_graphics.Assets.unloadContentManager(CMID.LEVEL);
                    }
                });
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        private static string newRoot()
        {
            // The "N" format gives 32 hex digits without hyphens, so each run gets its own folder.
            string root = Path.Combine(Path.GetTempPath(), "fenrelix-assets-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "720p"));
            return root;
        }

        // As App does for CMID.LEVEL, with the temp folder as Content and the 720p layout.
        private void useLevelContent(string root)
        {
            m_graphics.Assets.setContentManager(new CustomContentManager(m_graphics.Game.Services, root, "720p"), CMID.LEVEL);
        }

        private Color[] drawShroud(Effect shroud, float radius)
        {
            GraphicsDevice device = m_graphics.GraphicsDevice;
            Color[] pixels = new Color[64 * 64];
            using (Texture2D white = new Texture2D(device, 1, 1))
            using (RenderTarget2D target = new RenderTarget2D(device, 64, 64))
            using (SpriteBatch spriteBatch = new SpriteBatch(device))
            {
                white.SetData(new[] { Color.White });
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                // In Deferred mode the sprites and the effect are drawn at End. That is why a
                // Radius set after Begin still applies.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, shroud);
                shroud.Parameters["Radius"].SetValue(radius);
                spriteBatch.Draw(white, new Rectangle(0, 0, 64, 64), Color.White);
                spriteBatch.End();
                // The device goes back to the back buffer before the target is read, and before
                // the fixture draws anything else.
                device.SetRenderTarget(null);
                target.GetData(pixels);
            }
            return pixels;
        }

        /// <summary>
        /// The fields are written in this order after the length-prefixed name. Only the first
        /// rectangle is checked, via SourceRectangle and Width.
        /// </summary>
        private static void writeAtlasEntry(BinaryWriter w, string name, Rectangle rect)
        {
            w.Write(name);
            w.Write(rect.X);
            w.Write(rect.Y);
            w.Write(rect.Width);
            w.Write(rect.Height);
            w.Write(0);
            w.Write(0);
            w.Write(rect.Width);
            w.Write(rect.Height);
            w.Write(1f);
            w.Write(1f);
        }

        private static void writePayload(BinaryWriter w, byte[] payload)
        {
            // The payload carries an int32 length prefix so the reader knows where the next record
            // starts.
            w.Write(payload.Length);
            w.Write(payload);
        }

        // An uncompressed XNB holding one Color Texture2D of a single colour: the form package payloads take.
        private static byte[] xnbTexture(int width, int height, Color color)
        {
            MemoryStream body = new MemoryStream();
            // leaveOpen keeps body usable after the writer is disposed. body.Length, read below,
            // would throw on a closed MemoryStream.
            using (BinaryWriter w = new BinaryWriter(body, Encoding.UTF8, true))
            {
                // There is one type reader, and its name is written with BinaryWriter's 7-bit
                // length prefix.
                w.Write((byte)1);
                w.Write("Microsoft.Xna.Framework.Content.Texture2DReader");
                w.Write(0);
                w.Write((byte)0);
                // The object's reader index is 1-based, and 0 would mean null, so 1 selects
                // Texture2DReader.
                w.Write((byte)1);
                w.Write((int)SurfaceFormat.Color);
                w.Write(width);
                w.Write(height);
                w.Write(1);
                // This is the byte count of the mip data at 4 bytes per Color pixel. For example,
                // 4x2 gives 32.
                w.Write(width * height * 4);
                for (int i = 0; i < width * height; i++)
                {
                    w.Write(color.R);
                    w.Write(color.G);
                    w.Write(color.B);
                    w.Write(color.A);
                }
            }

            MemoryStream xnb = new MemoryStream();
            // Disposing this writer closes xnb. ToArray still works on a closed MemoryStream.
            using (BinaryWriter w = new BinaryWriter(xnb))
            {
                w.Write(Encoding.ASCII.GetBytes("XNBd"));
                w.Write((byte)5);
                w.Write((byte)0);
                // The file size counts the 10 header bytes: 4 for "XNBd", 1 for the version, 1 for
                // the flags and 4 for this size field.
                w.Write((int)(10 + body.Length));
                w.Write(body.ToArray());
            }
            return xnb.ToArray();
        }
    }
}
