/*
 * Builds the slider out of three child components, a text label, a bar and a highlight image, and
 * places them from its own location in layout, which runs before every draw and every pointer hit.
 * Moving or rescaling the slider therefore needs no separate update of its children. Fraction
 * changes only through setFillRatio, which clamps it and passes it on to the bar. Direction input
 * is stored by adjustSlider and used up in the next Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.GUI
{
    // A labelled bar whose fill (Fraction, 0 to 1) the player sets: by direction input at Speed fractions per
    // second, or by pointing at the bar. The bar is centred CenterOffset native pixels right of the location,
    // the label ends just left of it, and the highlight is drawn under both while the slider is selected.
    public class GUIComponentSlider : GUIComponent
    {
        /// <summary>
        /// The gap between the label's right end and the bar's left edge, multiplied by Scale.
        /// </summary>
        private const float LABEL_GAP = 20f;

        private GUIComponentText m_label;
        private GUIComponentBar m_bar;
        private GUIComponentImage m_highlight;
        private Vector2 m_direction;

        public int CenterOffset { get; set; }
        public float Speed { get; set; }
        public float SelectedTextScale { get; set; }
        public float Fraction { get; private set; }

        public GUIComponentSlider(Vector2 location)
            : base(location)
        {
            m_verticalJustification = VerticalJustification.CENTER;

            m_label = new GUIComponentText(location);
            m_label.setFont(Fonts.UI_TEXT);
            m_label.setJustification(Justification.RIGHT);
            m_label.centerVertically();

            m_bar = new GUIComponentBar(location);
            m_bar.setJustification(Justification.CENTER);

            m_highlight = new GUIComponentImage(location);
            m_highlight.setJustification(Justification.CENTER);
            m_highlight.setVerticalJustification(VerticalJustification.CENTER);
        }

        public void setLabel(string label)
        {
            m_label.setText(label);
        }

        public void setLabelColor(Color color)
        {
            m_label.setTextColor(color);
        }

        public void setSize(int width, int height)
        {
            m_bar.setSize(width, height);
        }

        public void setBackingTexture(string textureName)
        {
            m_bar.setBackingTexture(textureName);
        }

        public void setFillTexture(string textureName)
        {
            m_bar.setFillTexture(textureName);
        }

        public void setContainerTexture(string textureName)
        {
            m_bar.setContainerTexture(textureName);
        }

        public void setHighlightTexture(string textureName)
        {
            m_highlight.setTexture(textureName);
        }

        public void setFillRatio(float ratio)
        {
            // Values outside the range are clamped, so 1.2 becomes 1 and -0.3 becomes 0.
            Fraction = MathHelper.Clamp(ratio, 0f, 1f);
            m_bar.setFillRatio(Fraction);
        }

        // the direction held this frame; only its X moves the fill, in Update
        public void adjustSlider(Vector2 direction)
        {
            m_direction = direction;
        }

        public void setToScreenLocation(Vector2 location)
        {
            // Layout runs first so the bar's area matches the current location and scale.
            layout();
            Rectangle barArea = m_bar.getArea();
            // A bar with no width is skipped, which avoids dividing by zero.
            if (barArea.Width > 0)
            {
                // With the bar's left edge at 100 and a width of 200, a pointer at x = 150 gives
                // 0.25; a pointer left of the bar gives a negative ratio that clamps to 0.
                setFillRatio((location.X - barArea.Left) / barArea.Width);
            }
        }

        private void layout()
        {
            m_bar.setLocation(m_location + new Vector2(CenterOffset * Scale, 0f));
            m_label.setLocation(new Vector2(m_bar.getArea().Left - LABEL_GAP * Scale, m_location.Y));
            m_highlight.setLocation(m_location);
        }

        /// <summary>
        /// Selectability depends only on m_useable.
        /// </summary>
        public override bool isSelectable()
        {
            return m_useable;
        }

        public override void Update(float ticksPerSecond)
        {
            base.Update(ticksPerSecond);
            // X is clamped so strong analog or combined input moves no faster than Speed: x = 1,
            // Speed 0.5 and ticksPerSecond 0.02 add 0.01 to the fill.
            float x = MathHelper.Clamp(m_direction.X, -1f, 1f);
            if (x != 0f)
            {
                setFillRatio(Fraction + x * Speed * ticksPerSecond);
            }
            // The direction is cleared each frame, so the fill moves only on frames when
            // adjustSlider was called.
            m_direction = Vector2.Zero;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!m_isVisible)
            {
                return;
            }
            layout();
            // Selection here means the cursor is over the slider.
            bool selected = isUnderCursor();
            if (selected)
            {
                m_highlight.FadeOpacity = FadeOpacity;
                m_highlight.Draw(spriteBatch);
            }
            m_label.FadeOpacity = FadeOpacity;
            // A SelectedTextScale of 0 or less leaves the selected label at normal size.
            m_label.ScaleModifier = (selected && SelectedTextScale > 0f) ? SelectedTextScale : 1f;
            m_label.Draw(spriteBatch);
            m_bar.FadeOpacity = FadeOpacity;
            m_bar.Draw(spriteBatch);
        }

        /// <summary>
        /// The children are rescaled with the slider so the label gap and bar offset stay in
        /// proportion.
        /// </summary>
        public override void modifyScale(float modifier)
        {
            base.modifyScale(modifier);
            m_label.modifyScale(modifier);
            m_bar.modifyScale(modifier);
            m_highlight.modifyScale(modifier);
        }
    }
}
