/*
 * Draws a vertical fill bar as three rectangles using the blank texture: the border, a background
 * inset by one pixel, and a fill whose height is m_fillRatio of the inner height. When
 * m_fillBackwards is set, all three are moved up by m_height so the bar rises above m_location and
 * the fill grows up from the bottom.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Rendering;

namespace FENRELIX.Code.GUI
{
  public class GUIComponentVerticalBar : GUIComponentBar
  {
    public GUIComponentVerticalBar( Vector2 location )
      : base( location )
    {
    }



    public override void Draw( SpriteBatch spriteBatch )
    {
      if ( !m_isVisible ) return;

      // The ratio applies to the inner height. For example, 0.5 with m_height 42 gives 20 pixels.
      int fillHeight = (int)(m_fillRatio * (m_height - 2));

      Rectangle borderArea = getBorderArea();
      if ( m_fillBackwards ) borderArea.Y -= m_height;

      // border
      spriteBatch.Draw( AssetManager.getBlankTexture(), borderArea, m_borderColor );

      // back border
      Rectangle backRect = new Rectangle( (int)(m_location.X + 1), (int)(m_location.Y + 1), m_width - 2, m_height - 2 );
      if ( m_fillBackwards ) backRect.Y -= m_height;
      spriteBatch.Draw( AssetManager.getBlankTexture(), backRect, m_backColor );

      Color fillColor = m_fillColor;
      // While the flasher has not expired, its current color replaces the fill color.
      if ( m_flasher != null && !m_flasher.hasExpired() )
        fillColor = m_flasher.getCurrentColor();

      // fill bar
      Rectangle fillRect = new Rectangle( (int)(m_location.X + 1), (int)(m_location.Y + 1), m_width - 2, fillHeight );
      if ( m_fillBackwards )
      {
        fillRect.Y -= m_height;
        // Puts the fill at the bottom of the background. Its bottom edge, Y + fillHeight, equals
        // m_location.Y − 1, the same as the background's bottom edge.
        fillRect.Y += m_height - 2 - fillHeight;
      }
      spriteBatch.Draw( AssetManager.getBlankTexture(), fillRect, fillColor );
    } // end Draw()
  } // end class
} // end namespace
