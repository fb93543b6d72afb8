/*
 * Draws eight straight lines that run outward from the corners of a 384-unit square centered on
 * the location, marking off the bands directly above, below, left and right of that square.
 * calcLineLocations builds the lines from the location at that moment. After that they are drawn
 * unchanged, in world coordinates.
 */
namespace FENRELIX.Code.GUI {
    using FENRELIX.Code.Combat;
    using FENRELIX.Code.Things;
    using FENRELIX.Rendering;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System.CodeDom;
    using System.Collections.Generic;

    public class GUIComponentOrthogonalWeaponArc : GUIComponent {
        private List<GUIComponentLine> m_lines = new List<GUIComponentLine>();
        private Color m_color = Color.Pink;
        /// <summary>
        /// Default line length, used by the constructor.
        /// </summary>
        private const float INFINITE_LINE_LENGTH = 2000;

        public GUIComponentOrthogonalWeaponArc( Vector2 location )
            : base( location ) {
            calcLineLocations( INFINITE_LINE_LENGTH );
        }


        public void calcLineLocations( float length ) {
            // The list is rebuilt from scratch, so it holds exactly eight lines after each call.
            m_lines.Clear();

            Vector2 loc = m_location;
            // Top corners extend upward along negative Y. For location (0, 0) and length 2000, the
            // first line runs from (−192, −192) to (−192, −2192).
            Vector2 p1 = new Vector2( loc.X - 192, loc.Y - 192 );
            Vector2 p2 = p1 + new Vector2( 0, -length );
            GUIComponentLine line1 = new GUIComponentLine( p1, p2 );
            m_lines.Add( line1 );

            Vector2 p3 = new Vector2( loc.X + 192, loc.Y - 192 );
            Vector2 p4 = p3 + new Vector2( 0, -length );
            GUIComponentLine line2 = new GUIComponentLine( p3, p4 );
            m_lines.Add( line2 );

            // Bottom corners extend downward along positive Y.
            Vector2 p5 = new Vector2( loc.X - 192, loc.Y + 192 );
            Vector2 p6 = p5 + new Vector2( 0, +length );
            GUIComponentLine line3 = new GUIComponentLine( p5, p6 );
            m_lines.Add( line3 );

            Vector2 p7 = new Vector2( loc.X + 192, loc.Y + 192 );
            Vector2 p8 = p7 + new Vector2( 0, +length );
            GUIComponentLine line4 = new GUIComponentLine( p7, p8 );
            m_lines.Add( line4 );

            // left of square
            p1 = new Vector2( loc.X - 192, loc.Y - 192 );
            // Left corners extend along negative X, and the right corners below extend along
            // positive X.
            p2 = p1 + new Vector2( -length, 0f );
            line1 = new GUIComponentLine( p1, p2 );
            m_lines.Add( line1 );

            p3 = new Vector2( loc.X - 192, loc.Y + 192 );
            p4 = p3 + new Vector2( -length, 0f );
            line2 = new GUIComponentLine( p3, p4 );
            m_lines.Add( line2 );

            // right of square
            p5 = new Vector2( loc.X + 192, loc.Y - 192 );
            p6 = p5 + new Vector2( length, 0 );
            line3 = new GUIComponentLine( p5, p6 );
            m_lines.Add( line3 );

            p7 = new Vector2( loc.X + 192, loc.Y + 192 );
            p8 = p7 + new Vector2( length, 0 );
            line4 = new GUIComponentLine( p7, p8 );
            m_lines.Add( line4 );

            // Color and world mode are applied only here, so a later setColor reaches the lines
            // only on the next calcLineLocations call.
            updateLines();
        }



        public void setColor( Color color ) {
            m_color = color;
        }

        private void updateLines() {
            foreach( GUIComponentLine line in m_lines ) {
                line.setColor( m_color );
                line.useWorldLocation();
            }

        }


        public override void Draw( SpriteBatch spriteBatch ) {
            if( !m_isVisible ) {
                return;
            }
            foreach( GUIComponentLine line in m_lines )
            {
                line.Draw( spriteBatch );
            }
        }

    }
}
