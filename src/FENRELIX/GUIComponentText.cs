/*
 * Renders a changeable string held in a StringBuilder, with font, colour, justification, outline,
 * pulse, flasher tint, fade and an optional per-character fade-in. Draw works out the position: a
 * world location plus a zoom-adjusted offset, or a screen location plus a resolution-scaled
 * offset. It then passes the builder to doDraw, which computes scale, colour and origin and sends
 * a string drawable to DrawManager. setText and its callers rewrite the builder and stamp
 * LastTextSetTime; the per-character fade reads that time to stagger each glyph's opacity.
 * addNumber writes integers with a comma between thousands groups.
 */
namespace FENRELIX {
    using Code.GUI;
    using FENRELIX.Code.Helpers;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Runtime.CompilerServices;
    using System.Text;

    public class GUIComponentText : GUIComponent, IComponentText, IComponent {
        public Color m_color = GUIConstants.MENU_TEXT_COLOR;
        public SpriteFont m_font;
        protected StringBuilder m_stringBuilder;

        public GUIComponentText()
            : this(Vector2.Zero) {
        }

        public GUIComponentText(Vector2 location) : base(location) {
            this.m_font = AssetManager.getFont(Fonts.SMALL_LETTERS);
            this.m_stringBuilder = new StringBuilder();
            // The outline thickness defaults to 1, but no outline is drawn until DrawOutline is
            // set, for example by setOutlineColor.
            this.OutlineThickness = 1f;
        }

        public override void clear() {
            // Only the text is emptied; the base clear is not called.
            this.m_stringBuilder.Length = 0;
        }

        /// <summary>
        /// Hidden, empty or fully faded text is skipped entirely.
        /// </summary>
        protected bool shouldDraw() {
            if (!this.m_isVisible) {
                return false;
            }
            if (this.m_stringBuilder.Length == 0) {
                return false;
            }
            return (this.FadeOpacity > 0f);
        }

        public override bool contains(Vector2 location) {
            return ((this.m_stringBuilder.Length != 0) && this.getArea().Contains(new Point((int)location.X, (int)location.Y)));
        }

        public override void Draw(SpriteBatch spriteBatch) {
            if (this.shouldDraw()) {
                Vector2 drawLocation = this.m_location;
                if (this.UseWorldLocation) {
                    // In world mode the offset is divided by Camera.Zoom before it is added in
                    // world space and converted.
                    Vector2 scaledOffset = Vector2.Multiply(this.Offset, 1f / Camera.Zoom);
                    drawLocation = Vector2.Add(this.m_location, scaledOffset);
                    drawLocation = Functions.convertWorldToScreenLocation(ref drawLocation);
                } else {
                    // In screen mode the offset is multiplied by the resolution scale and added
                    // directly.
                    drawLocation = Vector2.Add(this.m_location, Vector2.Multiply(this.Offset, GUIConstants.getResolutionScale()));
                }
                this.doDraw(spriteBatch, this.m_stringBuilder, drawLocation);
            }
        }

        public void doDraw(SpriteBatch spriteBatch, StringBuilder text, Vector2 drawLocation) {
            float scale = this.Scale * this.ScaleModifier;
            if (this.Pulse) {
                scale *= GUIFlasher.getCurrentValue(this.PulseMin, this.PulseMax, this.PulseSpeed);
            }
            Color color = this.m_color;
            // An active flasher replaces the hue but keeps the base colour's alpha.
            if ((this.m_flasher != null) && !this.m_flasher.hasExpired()) {
                color = this.m_flasher.getCurrentColor();
                color.A = this.m_color.A;
            }
            if (this.FadeOpacity < 1f) {
                color = Functions.setOpacity(color, this.FadeOpacity);
            }
            Vector2 origin = new Vector2(0f, 0f);
            // The origin comes from the unscaled measure of the whole text, so justification
            // pivots around the full string.
            Vector2 textSize = this.m_font.MeasureString(text);
            switch (this.m_justification) {
                case Justification.CENTER:
                    origin.X = textSize.X * 0.5f;
                    break;

                case Justification.RIGHT:
                    origin.X = textSize.X;
                    break;

                case Justification.LEFT:
                    break;
            }
            if (this.m_verticalJustification == VerticalJustification.CENTER) {
                // CJK text is centred at 0.7 of its measured height rather than at half.
                origin.Y = (textSize.Y * (Localization.IsCJK ? 0.7f : 0.5f));
            } else if (this.m_verticalJustification == VerticalJustification.BOTTOM) {
                origin.Y = textSize.Y;
            }
            DrawManager.StringDrawable item = DrawManager.getStringDrawable();
            item.Location = drawLocation;
            item.Font = this.m_font;
            item.Color = color;
            item.Origin = origin;
            item.Scale = scale;
            item.Outline = this.DrawOutline;
            item.OutlineThickness = this.OutlineThickness;
            item.Rotation = -this.Angle;
            item.OutlineColor = Functions.setOpacity(this.OutlineColor, this.FadeOpacity);
            // Without a per-character fade, the whole text is drawn in one call.
            if (this.CharacterFadeTime <= 0f) {
                item.Text = text;
                DrawManager.DrawString(spriteBatch, item);
            } else {
                // The pooled builder holds one character at a time and is released when the using
                // block ends. The loop reads m_stringBuilder, not the text argument.
                using (PooledStringBuilder builder = PooledStringBuilder.create()) {
                    item.Text = builder.Text;
                    float elapsedTime = World.getElapsedTime() - this.LastTextSetTime;
                    for (int i = 0; i < this.m_stringBuilder.Length; i++) {
                        char c = this.m_stringBuilder[i];
                        item.Text.Length = 0;
                        item.Text.Append(c);
                        // Each character starts fading in one interval after the one before it.
                        // Example: interval 0.05 and fade time 0.2. Character 4 starts at 0.2, so
                        // at 0.3 elapsed its opacity is 0.5, which is then multiplied by
                        // FadeOpacity.
                        float charFadeStart = i * this.CharacterFadeInterval;
                        float opacity = (elapsedTime - charFadeStart) / this.CharacterFadeTime;
                        opacity = Functions.clamp(opacity, 0f, 1f);
                        opacity *= this.FadeOpacity;
                        item.OutlineColor = Functions.setOpacity(item.OutlineColor, opacity);
                        item.Color = Functions.setOpacity(item.Color, opacity);
                        DrawManager.DrawString(spriteBatch, item);
                        // The next character moves right by this glyph's measured width times
                        // Scale; ScaleModifier and pulse are not included in the advance.
                        item.Location.X += this.m_font.MeasureString(item.Text).X * this.Scale;
                    }
                }
            }
        }

        public override Rectangle getArea() {
            Rectangle rectangle = new Rectangle();
            // The box uses Scale only. CENTER centres it on both axes whatever the vertical
            // justification is. Any other justification puts its top-left at the location.
            Vector2 size = this.m_font.MeasureString(this.m_stringBuilder) * this.Scale;
            rectangle.Width = (int)size.X;
            rectangle.Height = (int)size.Y;
            if (this.m_justification == Justification.CENTER) {
                rectangle.X = (int)(this.m_location.X - (rectangle.Width / 2f));
                rectangle.Y = (int)(this.m_location.Y - (rectangle.Height / 2f));
            } else {
                rectangle.X = (int)this.m_location.X;
                rectangle.Y = (int)this.m_location.Y;
            }
            return rectangle;
        }

        public void setTextColor(Color color) {
            this.m_color = color;
        }

        public void setOutlineColor(Color color) {
            this.OutlineColor = color;
            this.DrawOutline = true;
        }

        public string getText() {
            return this.m_stringBuilder.ToString();
        }

        /// <summary>
        /// The size is unscaled, straight from the font measure.
        /// </summary>
        public Vector2 getSize() {
            return this.m_font.MeasureString(this.m_stringBuilder);
        }

        public override void setJustification(Justification justification) {
            this.m_justification = justification;
        }

        public void centerVertically() {
            this.m_verticalJustification = VerticalJustification.CENTER;
        }

        public void setFont(string fontName) {
            this.m_font = AssetManager.getFont(fontName);
        }

        /// <summary>
        /// Clears first, uppercases when AlwaysUpperCase is set, and stamps the time, which
        /// restarts the per-character fade.
        /// </summary>
        public void setText(string text) {
            this.clear();
            if (this.AlwaysUpperCase) {
                text = text.ToUpper();
            }
            this.m_stringBuilder.Append(text);
            this.LastTextSetTime = World.getElapsedTime();
        }

        public void toUpper() {
            // Goes through setText, so this also resets LastTextSetTime.
            string text = this.m_stringBuilder.ToString();
            text = text.ToUpper();
            this.setText(text);
        }

        public void toUpperAlways() {
            // The current text is uppercased before the flag is set, and every later setText
            // uppercases too.
            this.toUpper();
            this.AlwaysUpperCase = true;
        }

        public void addText(string text) {
            // Appends without stamping LastTextSetTime and without applying AlwaysUpperCase.
            this.m_stringBuilder.Append(text);
        }

        public void setNumber(int number) {
            // Replaces the text without stamping LastTextSetTime.
            this.clear();
            this.addNumber(number);
        }

        public void addNumber(int number, uint pad) {
            this.m_stringBuilder.Concat(number, pad);
        }

        public void addNumber(int number) {
            // Values below 1000, including every negative number, are written without separators.
            if (number < 0x3e8) {
                this.m_stringBuilder.Concat(number);
            } else {
                // The group count is floor(log10(n)/3). Example: for 1234567 that is 2. Step 2
                // writes 1 and leaves 234567. Step 1 writes 234 with pad 3 and leaves 567. The
                // tail writes 567 with pad 3, giving 1,234,567.
                int groupCount = (int)(Math.Log10((double)number) / 3.0);
                for (int i = groupCount; i > 0; i--) {
                    int groupDivisor = (int)Math.Pow(1000.0, (double)i);
                    if (i == groupCount) {
                        this.m_stringBuilder.Concat(number / groupDivisor);
                    } else {
                        this.m_stringBuilder.Concat(number / groupDivisor, 3);
                    }
                    number %= groupDivisor;
                    this.m_stringBuilder.Append(',');
                }
                // The last group is written with pad 3 after the final comma, as the inner groups
                // are.
                this.m_stringBuilder.Concat(number, 3);
            }
        }

        public bool DrawOutline { get; set; }

        public Color OutlineColor { get; set; }

        public float OutlineThickness { get; set; }

        public Vector2 Offset { get; set; }

        public float CharacterFadeTime { get; set; }

        public float CharacterFadeInterval { get; set; }

        private float LastTextSetTime { get; set; }

        public bool AlwaysUpperCase { get; set; }
    }
}
