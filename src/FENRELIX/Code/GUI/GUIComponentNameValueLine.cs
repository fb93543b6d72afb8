/*
 * Shows a single row with a name on the left and a value on the right, built from two text
 * components that share a font, default colors and vertical centering. setWidth positions the two
 * texts relative to this component's location according to its justification, so the row spans the
 * given width. Color, font, text, drawing and scaling calls are passed on to both texts, or just
 * to the one they concern.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.GUI
{
	////////////////////////////////////////////////////////////////////////////////////////////////////

	public class GUIComponentNameValueLine : GUIComponent
	{
		private GUIComponentText	m_name;
		private GUIComponentText	m_value;

		/// <summary>
		/// Stays 0 until setWidth is called, so until then both texts share this component's
		/// location.
		/// </summary>
		private int		m_width;

		////////////////////////////////////////////////////////////////////////////////////////////////////

		public GUIComponentNameValueLine( Vector2 location ) : base( location )
		{
			// Both texts start at this component's own location and keep it until adjustLocations
			// runs.
			m_name	= new GUIComponentText( m_location );
			m_value	= new GUIComponentText( m_location );

			// Centered justification is what adjustLocations uses when splitting the width around
			// the location.
			m_justification	= Justification.CENTER;

			// Sets up a line that has the name on the left and the value is on the right
			m_name.setJustification( Justification.LEFT );
			m_name.centerVertically();
			m_value.setJustification( Justification.RIGHT );
			m_value.centerVertically();

			// Default the colors
			m_name.setFont( Fonts.SMALL_LETTERS );
			m_name.setTextColor( GUIConstants.MENU_TITLE_COLOR );
			m_name.setOutlineColor( GUIConstants.MENU_TITLE_OUTLINE_COLOR );

			m_value.setFont( Fonts.SMALL_LETTERS );
			m_value.setTextColor( GUIConstants.MENU_TITLE_COLOR );
			m_value.setOutlineColor( GUIConstants.MENU_TITLE_OUTLINE_COLOR );
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////

		public void setWidth( int width )
		{
			m_width = width;

			// Locations are recomputed only here, so calling setWidth again is the way to re-place
			// the texts.
			adjustLocations();	
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////

		private void adjustLocations()
		{
			Vector2	nameLocation	= Vector2.Zero;
			Vector2 valueLocation	= Vector2.Zero;

			// Centered example: location X 100 and width 200 put the name at X 0 and the value at
			// X 200; integer division makes width 201 give the same offsets of 100.
			if( m_justification == Justification.CENTER )
			{
				nameLocation	= new Vector2( m_location.X - m_width / 2, m_location.Y );
				valueLocation	= new Vector2( m_location.X + m_width / 2, m_location.Y );
			}
			else if( m_justification == Justification.LEFT )
			{
				nameLocation	= new Vector2( m_location.X, m_location.Y );
				valueLocation	= new Vector2( m_location.X + m_width, m_location.Y );
			}

			m_name.setLocation( nameLocation );
			m_value.setLocation( valueLocation );
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////

		public void setColors( Color nameColor, Color valueColor )
		{
			m_name.setTextColor( nameColor );
			m_value.setTextColor( valueColor );
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////

		public void setOutlineColors( Color nameColor, Color valueColor )
		{
			m_name.setOutlineColor( nameColor );
			m_value.setOutlineColor( valueColor );
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////

		public void setFont( string fontName )
		{
			m_name.setFont( fontName );
			m_value.setFont( fontName );
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////

		public void setName( string name )
		{
			m_name.setText( name );
		}
		
		////////////////////////////////////////////////////////////////////////////////////////////////////

		public string getName()
		{
			return m_name.getText();
		}
		
		////////////////////////////////////////////////////////////////////////////////////////////////////

		public void setValue( string value )
		{
			m_value.setText( value );
		}
		
		////////////////////////////////////////////////////////////////////////////////////////////////////

		public void setValue( int value )
		{
			m_value.setNumber( value );
		}
		
		////////////////////////////////////////////////////////////////////////////////////////////////////

		public void setValue( float value )
		{
			// Invariant culture keeps the decimal separator a period whatever the machine locale,
			// so 1.5 shows as "1.5".
			m_value.setText( Convert.ToString( value, CultureInfo.InvariantCulture ) );
		}
		
		////////////////////////////////////////////////////////////////////////////////////////////////////

		public void setValue( double value )
		{
			m_value.setText( Convert.ToString( value, CultureInfo.InvariantCulture ) );
		}
		
		////////////////////////////////////////////////////////////////////////////////////////////////////

		public override void Draw( SpriteBatch spriteBatch )
		{
			// A hidden row draws neither text, even if the texts themselves are visible.
			if( !m_isVisible )
			{
				return;
			}

			m_name.Draw( spriteBatch );
			m_value.Draw( spriteBatch );
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////

		public override void modifyScale( float modifier )
		{
			// The base scale is updated first, then the same modifier is applied to each text so
			// all three stay in step.
			base.modifyScale( modifier );

			m_name.modifyScale( modifier );
			m_value.modifyScale( modifier );
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////

		public override void setScaledLocation( float x, float y, GUIComponent.Flush flush )
		{
			// The base location is set before each text rescales its own location with the same
			// flush setting.
			base.setScaledLocation( x, y, flush );
			
			m_name.scaleLocation( flush );
			m_value.scaleLocation( flush );
		}

		////////////////////////////////////////////////////////////////////////////////////////////////////
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
}
