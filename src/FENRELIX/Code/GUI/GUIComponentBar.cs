/*
 * Draws a horizontal gauge from three stacked images: a backing, a fill cropped to a width
 * fraction, and a container on top. A second path draws plain rectangles instead: a border, an
 * inset back and up to two fill strips. That path is taken only when Fill is null. Location,
 * scale, justification and texture changes are passed on to all three images so they stay aligned
 * with the bar. The outer border area also serves hit testing.
 */
namespace FENRELIX.Code.GUI {
    using FENRELIX.Rendering;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using System;
    using System.CodeDom;
    using System.Linq;

    public class GUIComponentBar : GUIComponent {
        protected GUIComponentImage Backing { get; set; }
        protected GUIComponentImage Fill { get; set; }
        protected GUIComponentImage Container { get; set; }
        public bool DrawBorder { get; set; }

        protected int m_width = 64;
        protected int m_height = 10;
        protected Color m_borderColor = Color.Red;
        protected Color m_backColor = Color.Black;
        protected Color m_fillColor = Color.White;
        protected Color m_fillColor2 = Color.Lime;
        /// <summary>
        /// Fraction of the bar to fill; setFillRatio caps it at 1 but keeps negative values.
        /// </summary>
        protected float m_fillRatio;
        /// <summary>
        /// Second fill fraction, drawn only by the rectangle path and on top of the first fill.
        /// </summary>
        protected float m_fillRatio2;
        protected bool m_fillBackwards;

        public GUIComponentBar( Vector2 location )
            : base( location ) {
            // These calls run before the images exist, so their null checks skip the images and
            // the colors are stored only in the fields.
            setBorderColor( GUIConstants.MENU_BORDER_COLOR );
            setBackColor( GUIConstants.MENU_BACKGROUND_COLOR );
            setFillColor( Color.Purple );

            Backing = new GUIComponentImage ( location );
            Backing.setVerticalJustification ( VerticalJustification.CENTER );

            Fill = new GUIComponentImage( location );
            Fill.setVerticalJustification( VerticalJustification.CENTER );

            Container = new GUIComponentImage( location );
            Container.setVerticalJustification( VerticalJustification.CENTER );

            DrawBorder = true;
        }


        public override void Draw( SpriteBatch spriteBatch ) {
            if( !m_isVisible ) {
                return;
            }
            // Fill is created in the constructor, so the texture path is the usual one; the
            // rectangle path needs Fill to be null.
            if ( Fill != null ) {
                drawTextures( spriteBatch );
            }
            else {
                drawRectangles ( spriteBatch );
            }
        }

        private void drawRectangles( SpriteBatch spriteBatch ) {
            if( DrawBorder ) {
                Rectangle rect = getBorderArea();
                // The border covers the whole area, and the back rectangle drawn next covers all
                // of it except a one-pixel frame.
                Color borderColor = Functions.setOpacity( m_borderColor, FadeOpacity);
                SpriteBatchExtensions.Draw( spriteBatch, AssetManager.getBlankTexture(), rect, borderColor );
            }
            
            Rectangle backRect = getBackArea();
            Color backColor = Functions.setOpacity( m_backColor, FadeOpacity );
            SpriteBatchExtensions.Draw( spriteBatch, AssetManager.getBlankTexture(), backRect, backColor );

            if( m_fillRatio > 0f ) {
                // Fill width uses m_width minus the two frame pixels: m_width 64 and ratio 0.5
                // give (int)(0.5 × 62) = 31.
                int width = (int)(m_fillRatio * ( m_width - 2 ));
                Color fillColor = m_fillColor;
                // While a flasher is active, its current color replaces the fill color;
                // FadeOpacity is applied afterwards.
                if( m_flasher != null && !m_flasher.hasExpired() ) {
                    fillColor = m_flasher.getCurrentColor();
                }
                fillColor = Functions.setOpacity( fillColor, FadeOpacity );
                Rectangle fillRect = new Rectangle( backRect.X, backRect.Y, width, backRect.Height );
                SpriteBatchExtensions.Draw( spriteBatch, AssetManager.getBlankTexture(), fillRect, fillColor );
            }

            // The second strip starts at the same left edge as the first and is drawn after it, so
            // it covers the first up to its own width.
            if( m_fillRatio2 > 0f ) {
                int width = (int) ( m_fillRatio2 * ( m_width - 2 ) );
                Color fillColor = m_fillColor2;
                if( m_flasher != null && !m_flasher.hasExpired() ) {
                    fillColor = m_flasher.getCurrentColor();
                }
                fillColor = Functions.setOpacity( fillColor, FadeOpacity );
                Rectangle fillRect = new Rectangle( backRect.X, backRect.Y, width, backRect.Height );
                SpriteBatchExtensions.Draw( spriteBatch, AssetManager.getBlankTexture(), fillRect, fillColor );
            }
        }

        private void drawTextures ( SpriteBatch spriteBatch ) {
            // The width fraction is refreshed on every draw so it always reflects the latest fill
            // ratio.
            Fill.setWidthFraction ( m_fillRatio );
            // Opacity is copied to each image before it draws, and the container is drawn last so
            // it frames the other two.
            Backing.FadeOpacity = FadeOpacity;
            Backing.Draw ( spriteBatch );
            Fill.FadeOpacity = FadeOpacity;
            Fill.Draw ( spriteBatch );
            Container.FadeOpacity = FadeOpacity;
            Container.Draw ( spriteBatch );
        }

        public void setSize( int width, int height ) {
            m_width = width;
            m_height = height;
        }

        /// <summary>
        /// Only the upper bound is enforced: 1.4 becomes 1, while −0.2 stays and the rectangle path
        /// then draws no strip.
        /// </summary>
        public void setFillRatio( float ratio ) {
            m_fillRatio = ratio;
            if( m_fillRatio > 1f ) {
                m_fillRatio = 1f;
            }
        }

        public void setFillRatio2( float ratio ) {
            m_fillRatio2 = ratio;
            if( m_fillRatio2 > 1f ) {
                m_fillRatio2 = 1f;
            }
        }

        public void fillBackwards() {
            m_fillBackwards = true;
        }

        /// <summary>
        /// maxValue is not checked. 5 over 0 gives infinity, which the clamp turns into 1, and 0
        /// over 0 gives NaN, which passes the clamp unchanged.
        /// </summary>
        public void setValues( float currentValue, float maxValue ) {
            setFillRatio( currentValue / maxValue );
        }

        public void setBorderColor( Color color ) {
            m_borderColor = color;
        }

        /// <summary>
        /// When Backing is null, as it is while the constructor runs, only the field changes.
        /// </summary>
        public void setBackColor( Color color ) {
            m_backColor = color;
            if ( Backing != null ) {
                Backing.setColor ( m_backColor );
            }
        }

        public void setFillColor( Color color ) {
            m_fillColor = color;
            if ( Fill != null ) {
                Fill.setColor ( m_fillColor );
            }
        }

        public void setFillColor2( Color color ) {
            m_fillColor2 = color;
        }

        public override Rectangle getArea() {
            return getBorderArea();
        }

        /// <summary>
        /// With a backing image, the bar's size is that image's size; getWidth and getHeight fall
        /// back to m_width and m_height only when there is no backing image.
        /// </summary>
        private int getWidth() {
            if( Backing != null ) {
                return Backing.getArea().Width;
            }
            return m_width;
        }

        private int getHeight() {
            if( Backing != null ) {
                return Backing.getArea().Height;
            }
            return m_height;
        }

        /// <summary>
        /// Anchored on the fill image's location when there is one. With center justification,
        /// width 64 at X 100 gives X 68; with vertical centering, height 10 at Y 50 gives Y 45.
        /// </summary>
        protected Rectangle getBorderArea() {
            int width = getWidth();
            int height = getHeight();
            
            Vector2 loc = m_location;
            
            if ( Fill != null ) {
                loc = Fill.getLocation ();
            }
            
            int x = (int)loc.X;
            if( m_justification == Justification.CENTER ) {
                x -= (int)(width / 2f);
            }

            int y = (int)loc.Y;
            if ( m_verticalJustification == VerticalJustification.CENTER ) {
                y -= (int)( height / 2f );
            }

            return new Rectangle( x, y, width, height );
        }

        /// <summary>
        /// Shrinks the size by two and offsets the position by one. Centered horizontally, width 64
        /// at X 100 gives X = 101 − 31 = 70. Centered vertically, height 10 at Y 50 gives Y = 50 −
        /// 4 = 46, with a size of 62 by 8.
        /// </summary>
        protected Rectangle getBackArea() {
            int width = getWidth();
            int height = getHeight();

            Vector2 loc = m_location;
            if ( Fill != null ) {
                loc = Fill.getLocation ();
            }

            int x = (int)loc.X + 1;
            if ( m_justification == Justification.CENTER ) {
                x -= ( width - 2 ) / 2;
            }

            int y = (int)(loc.Y + 1f );
            if( m_verticalJustification == VerticalJustification.CENTER ) {
                y = (int)( loc.Y - ( height - 2 ) / 2 );
            }

            return new Rectangle( x, y, width - 2, height - 2 );
        }

        public override bool contains( Vector2 location ) {
            // Hit testing uses the outer border area, not the inset back.
            return getBorderArea().Contains( Functions.getPoint( location ) );
        }

        public override bool isUnderCursor() {
            // When m_inGame is set, the bar reports that it is not under the cursor while the
            // cursor is in a menu.
            if( m_inGame && Cursor.isInMenu() ) {
                return false;
            }
            return base.isUnderCursor();
        }

        public override void modifyScale( float modifier ) {
            base.modifyScale( modifier );
            // The cast truncates: 64 × 1.5 gives 96, but 10 × 1.25 = 12.5 becomes 12.
            m_width = (int)(m_width * modifier);
            m_height = (int)( m_height * modifier );
            Backing.modifyScale ( modifier );
            Fill.modifyScale ( modifier );
            Container.modifyScale ( modifier );
        }

        public override void setLocation( Vector2 location ) {
            // The shift is taken from the old location before the base call, so the images move by
            // the same delta and keep their offsets from the bar.
            Vector2 shift = location - m_location;
            base.setLocation( location );
            Backing.shiftLocation ( shift );
            Fill.shiftLocation ( shift );
            Container.shiftLocation ( shift ); 
        }

        public override void setScaledLocation( float x, float y, Flush flush ) {
            base.setScaledLocation( x, y, flush );
            // Each image rescales its own location with the same flush setting.
            Backing.scaleLocation( flush );
            Fill.scaleLocation( flush );
            Container.scaleLocation( flush );
        }

        public void setBackingTexture ( string path ) {
            Backing.setTexture ( path );
        }

        public void setFillTexture ( string path ) {
            Fill.setTexture ( path );
        }

        public void setContainerTexture ( string path ) {
            Container.setTexture ( path );
        }

        /// <summary>
        /// Justification is pushed to all three images so their alignment matches the area math
        /// above.
        /// </summary>
        public override void setJustification ( Justification justification ) {
            base.setJustification ( justification );
            Backing.setJustification ( justification );
            Fill.setJustification ( justification );
            Container.setJustification ( justification );
        }
    }
}
