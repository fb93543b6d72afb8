/*
 * Draws a rectangle of a set size with a one-pixel border, either filled with a back color or as a
 * bare outline, using the blank texture for every piece. getArea gives the rectangle used for both
 * drawing and hit testing, and centers it on the location when justification is CENTER.
 */
namespace FENRELIX.Code.GUI {
    using FENRELIX.Rendering;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using System;
    using System.CodeDom;
    using System.Linq;

    public class GUIComponentBox : GUIComponent {
        /// <summary>
        /// Size starts at zero, so the box shows nothing and contains no point until setSize is
        /// called.
        /// </summary>
        protected int m_width = 0;
        protected int m_height = 0;
        protected const int BORDER_SIZE = 1;
        public bool Fill { get; set; }
        
        protected Color m_borderColor = GUIConstants.MENU_BORDER_COLOR;
        protected Color m_backColor = Color.Black;

        public GUIComponentBox( Vector2 location )
            : base( location ) {
            Fill = true;
        }

        public void setColors( Color borderColor, Color backColor ) {
            m_borderColor = borderColor;
            m_backColor = backColor;
        }

        public void setSize( int width, int height ) {
            m_width = width;
            m_height = height;
        }

        public override bool contains( Vector2 location ) {
            return getArea().Contains( Functions.getPoint( location ) );
        }

        public int getWidth() {
            return m_width;
        }

        public int getHeight() {
            return m_height;
        }

        public override void modifyScale( float modifier ) {
            base.modifyScale( modifier );
            // The cast truncates, so 21 × 1.5 = 31.5 becomes 31.
            m_width = (int)( m_width * modifier );
            m_height = (int)( m_height * modifier );
        }

        public override void Draw( SpriteBatch spriteBatch ) {
            if( !m_isVisible ) {
                return;
            }
            if( Fill ) {
                // Opacity is the color's own alpha times FadeOpacity: alpha 128 with fade 0.5
                // gives about 0.25.
                Color borderColor = Functions.setOpacity( m_borderColor, ( m_borderColor.A / 255f ) * FadeOpacity );
                Rectangle rect = getArea();
                // The border color fills the whole area, and the back rectangle, one pixel smaller
                // on every side, covers it to leave a one-pixel frame.
                SpriteBatchExtensions.Draw( spriteBatch, AssetManager.getBlankTexture(), rect, borderColor );

                Color backColor = Functions.setOpacity( m_backColor, ( m_backColor.A / 255f ) *FadeOpacity );
                Rectangle backRect = new Rectangle( rect.X + BORDER_SIZE, rect.Y + BORDER_SIZE, rect.Width - BORDER_SIZE * 2, rect.Height - BORDER_SIZE * 2 );
                SpriteBatchExtensions.Draw( spriteBatch, AssetManager.getBlankTexture(), backRect, backColor );
            }
            else {
                Color borderColor = Functions.setOpacity( m_borderColor, ( m_borderColor.A / 255f ) * FadeOpacity );
                Rectangle rect = getArea();
                // Outline mode draws four one-pixel strips. The bottom and right strips start at
                // Bottom and Right, which lie just past the area, so the outline spans one pixel
                // more than the area in each direction.
                Rectangle topRect = new Rectangle( rect.X, rect.Y, rect.Width, BORDER_SIZE );
                SpriteBatchExtensions.Draw( spriteBatch, AssetManager.getBlankTexture(), topRect, borderColor );
                Rectangle leftRect = new Rectangle( rect.X, rect.Y, BORDER_SIZE, rect.Height );
                SpriteBatchExtensions.Draw( spriteBatch, AssetManager.getBlankTexture(), leftRect, borderColor );
                Rectangle bottomRect = new Rectangle( rect.X, rect.Bottom, rect.Width, BORDER_SIZE );
                SpriteBatchExtensions.Draw( spriteBatch, AssetManager.getBlankTexture(), bottomRect, borderColor );
                Rectangle rightRect = new Rectangle( rect.Right, rect.Y, BORDER_SIZE, rect.Height );
                SpriteBatchExtensions.Draw( spriteBatch, AssetManager.getBlankTexture(), rightRect, borderColor );
            }
        }

        public override Rectangle getArea() {
            // Centering subtracts half the size on both axes with integer division: location (100,
            // 100) and size 50 × 21 give (75, 90, 50, 21).
            Rectangle rect = new Rectangle( (int)m_location.X, (int)m_location.Y, m_width, m_height );
            if( m_justification == Justification.CENTER ) {
                rect.X -= m_width / 2;
                rect.Y -= m_height / 2;
            }
            return rect;
        }
    }
}
