/*
 * Effects are loaded in Initialize, which must run before drawing. When an effect is null its path
 * falls back to plain drawing, or for dissolve to fading alpha. Draw tries one path per drawable
 * in a fixed order: held ripple, dissolve, refraction, saturation, then plain. Ripples held while
 * BatchRipples is set are drawn together by DrawBatchedRipples, reusing Drawable objects through a
 * free stack. beginShader and endShader wrap longer runs of drawing in the saturate or terrain
 * effect.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    // Draws sprites and text described by Drawable/StringDrawable inside a batch begun with
    // (Deferred, NonPremultiplied). A drawable that needs an effect (dissolve, refraction,
    // saturation) ends that batch, draws itself with the effect and begins it again.
    public static class DrawManager
    {
        /// <summary>
        /// Values index s_shaderEffects, so the array length must match the enum count; the NONE
        /// slot is never filled and stays null.
        /// </summary>
        public enum Shader
        {
            NONE,
            SATURATE,
            TERRAIN
        }

        public class Drawable
        {
            public TextureHandle Texture = TextureHandle.NULL;
            public Vector2 Location = Vector2.Zero;
            public Vector2 Origin = Vector2.Zero;
            public Color Color = Color.White;
            public Vector2 ScaleVector = Vector2.One;
            public float Rotation = 0f;
            public SpriteEffects SpriteEffect = SpriteEffects.None;
            public Rectangle? SourceRectangle = null;
            public GUIFlasher Flasher = null;
            public Refracter Refracter = null;
            public Dissolver Dissolver = null;
            public Shader Shader = Shader.NONE;
            // 0.5 keeps the colours, 0 is grey, 1 doubles the saturation
            public float Saturation = NEUTRAL_SATURATION;
            // 0 keeps the colours, 1 is grey
            public float Desaturation = 0f;

            /// <summary>
            /// Write-only shortcut that sets both axes of ScaleVector to the same value.
            /// </summary>
            public float Scale
            {
                set { ScaleVector = new Vector2(value, value); }
            }

            /// <summary>
            /// Shallow copy: Flasher, Refracter and Dissolver stay shared, so a held ripple reads
            /// their state when DrawBatchedRipples runs, not when Draw was called.
            /// </summary>
            public void copy(Drawable other)
            {
                Texture = other.Texture;
                Location = other.Location;
                Origin = other.Origin;
                Color = other.Color;
                ScaleVector = other.ScaleVector;
                Rotation = other.Rotation;
                SpriteEffect = other.SpriteEffect;
                SourceRectangle = other.SourceRectangle;
                Flasher = other.Flasher;
                Refracter = other.Refracter;
                Dissolver = other.Dissolver;
                Shader = other.Shader;
                Saturation = other.Saturation;
                Desaturation = other.Desaturation;
            }
        }

        /// <summary>
        /// A default struct has Scale 0 and transparent black colours, so getStringDrawable fills
        /// in usable defaults.
        /// </summary>
        public struct StringDrawable
        {
            public SpriteFont Font;
            public StringBuilder Text;
            public Vector2 Location;
            public Vector2 Origin;
            public Color Color;
            public float Scale;
            public float Rotation;
            public bool Outline;
            public Color OutlineColor;
            public float OutlineThickness;
        }

        const float NEUTRAL_SATURATION = 0.5f;
        // refraction of amount 1 shifts texels by up to this many pixels
        const float REFRACT_PIXELS = 3f;

        /// <summary>
        /// Eight unit offsets around the text: the outline is eight shifted copies drawn beneath
        /// it, so a thickness of 2 shifts each copy by 2 pixels.
        /// </summary>
        static readonly Vector2[] OUTLINE_DIRECTIONS =
        {
            new Vector2(-1, -1), new Vector2(0, -1), new Vector2(1, -1), new Vector2(-1, 0),
            new Vector2(1, 0), new Vector2(-1, 1), new Vector2(0, 1), new Vector2(1, 1)
        };

        /// <summary>
        /// A 1×1 white texture that drawRectangle stretches over an area and tints.
        /// </summary>
        static Texture2D s_blankTexture;
        static Effect[] s_shaderEffects = new Effect[3];
        static Effect s_refractEffect;
        static Effect s_dissolveEffect;
        static List<Drawable> s_ripples = new List<Drawable>();
        /// <summary>
        /// Spent ripples go here for reuse, so after warm-up batching allocates no new Drawables
        /// each frame.
        /// </summary>
        static Stack<Drawable> s_freeRipples = new Stack<Drawable>();

        /// <summary>
        /// Recorded on every beginShader call, even when the effect is null.
        /// </summary>
        public static float LastContrastValue { get; private set; }
        public static float LastSaturationValue { get; private set; }

        // while set, refracting drawables are held back and drawn together by DrawBatchedRipples
        public static bool BatchRipples { get; set; }

        /// <summary>
        /// Batching pays off only when the refraction effect exists.
        /// </summary>
        public static bool ShouldBatchRipples
        {
            get { return s_refractEffect != null; }
        }

        public static void Initialize(GraphicsDevice device)
        {
            s_blankTexture = new Texture2D(device, 1, 1);
            s_blankTexture.SetData(new Color[] { Color.White });

            s_shaderEffects[(int)Shader.SATURATE] = AssetManager.getEffect("Saturate");
            s_shaderEffects[(int)Shader.TERRAIN] = AssetManager.getEffect("Terrain");
            s_refractEffect = AssetManager.getEffect("Refract");
            s_dissolveEffect = AssetManager.getEffect("Dissolve");
        }

        public static void getDrawable(out Drawable drawable)
        {
            drawable = new Drawable();
        }

        public static StringDrawable getStringDrawable()
        {
            StringDrawable drawable = new StringDrawable();
            drawable.Color = Color.White;
            drawable.Scale = 1f;
            drawable.OutlineColor = Color.Black;
            drawable.OutlineThickness = 1f;
            return drawable;
        }

        public static void Draw(SpriteBatch spriteBatch, ref Drawable drawable)
        {
            if (drawable.Texture.IsNull)
            {
                return;
            }

            // Checked before dissolving, so a refracting drawable held here is later drawn without
            // dissolve; the copy lets the caller reuse its own drawable at once.
            if (drawable.Refracter != null && BatchRipples)
            {
                Drawable ripple = s_freeRipples.Count > 0 ? s_freeRipples.Pop() : new Drawable();
                ripple.copy(drawable);
                s_ripples.Add(ripple);
                return;
            }

            if (drawable.Dissolver != null)
            {
                // A fraction of 1 or more draws nothing; 0 or less falls through to the later
                // paths as if there were no dissolver.
                float dissolved = drawable.Dissolver.getDissolvedFraction();
                if (dissolved >= 1f)
                {
                    return;
                }
                if (dissolved > 0f)
                {
                    if (s_dissolveEffect == null)
                    {
                        Color faded = getColor(drawable);
                        // Alpha fades instead: A of 255 at 0.4 dissolved becomes 153.
                        faded.A = (byte)(faded.A * (1f - dissolved));
                        drawSprite(spriteBatch, drawable, faded);
                        return;
                    }
                    s_dissolveEffect.Parameters["Fraction"].SetValue(dissolved);
                    drawWithEffect(spriteBatch, drawable, s_dissolveEffect);
                    return;
                }
            }

            if (drawable.Refracter != null && s_refractEffect != null)
            {
                setRefractParameters(drawable);
                drawWithEffect(spriteBatch, drawable, s_refractEffect);
                return;
            }

            Effect saturate = s_shaderEffects[(int)Shader.SATURATE];
            // Saturation becomes Saturation × (1 − clamped Desaturation): 0.5 with 0.25 gives
            // 0.375, and a Desaturation of 1 gives 0, grey. A drawable set to TERRAIN gets no
            // effect here.
            if ((drawable.Shader == Shader.SATURATE || drawable.Desaturation > 0f) && saturate != null)
            {
                saturate.Parameters["Saturation"].SetValue(drawable.Saturation * (1f - MathHelper.Clamp(drawable.Desaturation, 0f, 1f)));
                drawWithEffect(spriteBatch, drawable, saturate);
                return;
            }

            drawSprite(spriteBatch, drawable, getColor(drawable));
        }

        /// <summary>
        /// Must be called inside a begun batch, because it ends it and afterwards leaves a plain
        /// deferred batch open. Immediate mode applies the refract parameters set before each
        /// sprite to that sprite alone.
        /// </summary>
        public static void DrawBatchedRipples(SpriteBatch spriteBatch)
        {
            if (s_ripples.Count == 0)
            {
                return;
            }
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, s_refractEffect);
            foreach (Drawable ripple in s_ripples)
            {
                setRefractParameters(ripple);
                drawSprite(spriteBatch, ripple, getColor(ripple));
                s_freeRipples.Push(ripple);
            }
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            s_ripples.Clear();
        }

        public static void DrawString(SpriteBatch spriteBatch, StringDrawable drawable)
        {
            // Nothing is drawn without a font or text.
            if (drawable.Font == null || drawable.Text == null)
            {
                return;
            }
            if (drawable.Outline)
            {
                foreach (Vector2 direction in OUTLINE_DIRECTIONS)
                {
                    spriteBatch.DrawString(drawable.Font, drawable.Text, drawable.Location + direction * drawable.OutlineThickness,
                        drawable.OutlineColor, drawable.Rotation, drawable.Origin, drawable.Scale, SpriteEffects.None, 0f);
                }
            }
            spriteBatch.DrawString(drawable.Font, drawable.Text, drawable.Location, drawable.Color, drawable.Rotation,
                drawable.Origin, drawable.Scale, SpriteEffects.None, 0f);
        }

        public static void drawRectangle(SpriteBatch spriteBatch, Rectangle area, Color color)
        {
            spriteBatch.Draw(s_blankTexture, area, color);
        }

        // ends the current batch and begins one drawn through the shader
        public static void beginShader(Shader shader, SpriteBatch spriteBatch, float contrast, float saturation)
        {
            // Requires a begun batch; with a null effect, as for NONE, the new batch draws
            // plainly.
            spriteBatch.End();
            Effect effect = s_shaderEffects[(int)shader];
            if (effect != null)
            {
                if (shader == Shader.TERRAIN)
                {
                    // Only the terrain effect takes Contrast.
                    effect.Parameters["Contrast"].SetValue(contrast);
                }
                effect.Parameters["Saturation"].SetValue(saturation);
            }
            LastContrastValue = contrast;
            LastSaturationValue = saturation;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, effect);
        }

        // ends the shader's batch and begins a plain one again
        public static void endShader(Shader shader, SpriteBatch spriteBatch)
        {
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
        }

        /// <summary>
        /// A live flash multiplies the colour channel by channel and keeps the drawable's own
        /// alpha: a white flash leaves the colour as it is, and a pure red flash keeps only the red
        /// channel.
        /// </summary>
        static Color getColor(Drawable drawable)
        {
            Color color = drawable.Color;
            if (drawable.Flasher != null && !drawable.Flasher.hasExpired())
            {
                Color flash = drawable.Flasher.getCurrentColor();
                color = new Color(color.ToVector3() * flash.ToVector3());
                color.A = drawable.Color.A;
            }
            return color;
        }

        static void setRefractParameters(Drawable drawable)
        {
            // Amount is scaled by the longer texture side, so the shift stays about REFRACT_PIXELS
            // × amount pixels: on a 64-pixel texture, amount 1 gives 3/64 ≈ 0.047. Max(size, 1)
            // keeps a zero-size texture from dividing by zero.
            float size = MathHelper.Max(drawable.Texture.Width, drawable.Texture.Height);
            s_refractEffect.Parameters["Phase"].SetValue(drawable.Refracter.getPhase());
            s_refractEffect.Parameters["Amount"].SetValue(drawable.Refracter.getAmount() * REFRACT_PIXELS / MathHelper.Max(size, 1f));
        }

        /// <summary>
        /// Ending the batch first flushes earlier sprites, which keeps draw order; Immediate mode
        /// lets the parameters just set apply to this sprite. Each such drawable costs two batch
        /// restarts.
        /// </summary>
        static void drawWithEffect(SpriteBatch spriteBatch, Drawable drawable, Effect effect)
        {
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, effect);
            drawSprite(spriteBatch, drawable, getColor(drawable));
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
        }

        static void drawSprite(SpriteBatch spriteBatch, Drawable drawable, Color color)
        {
            spriteBatch.Draw(drawable.Texture, drawable.Location, drawable.SourceRectangle, color, drawable.Rotation,
                drawable.Origin, drawable.ScaleVector, drawable.SpriteEffect, 0f);
        }
    }
}
