/*
 * Builds a circle outline, or a filled pie-shaped slice of a circle, as a vertex list and hands it
 * to ShapeDisplayManager as a Shape. This happens on every visible Draw, so each frame queues a
 * fresh vertex buffer. The nested Arc class decides which angles belong to the slice, and
 * setRadius and setArc change the geometry used on the next draw. CreateCircle picks the outline
 * or the filled slice from m_fill.
 */
namespace FENRELIX.Code.GUI {
    using FENRELIX.Rendering;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using System;
    using System.CodeDom;

    public class GUIComponentArc : GUIComponent {
        /// <summary>
        /// Slice of a circle given by a center angle and a total width in radians.
        /// </summary>
        class Arc {
            private double m_centerAngle;
            private double m_lowAngle;
            private double m_highAngle;
            private double m_arcSize;


            /// <summary>
            /// The width is split in half around the center; for example, center 0 and width π/2
            /// spans −π/4 to π/4.
            /// </summary>
            public Arc( double centerAngle, double arcSize ) {
                m_centerAngle = centerAngle;
                double high = arcSize / 2;
                m_lowAngle = Functions.clampAngle( centerAngle - high );
                m_highAngle = Functions.clampAngle( centerAngle + high );

                m_arcSize = arcSize;
            }


            /// <summary>
            /// An angle is inside when its arc distance from the center is strictly less than half
            /// the width, so points exactly on the edges are left out.
            /// </summary>
            public bool containsAngle( double angle ) {
                double dist = Functions.arcDistance( m_centerAngle, angle );
                if( dist < m_arcSize / 2 ) {
                    return true;
                }
                return false;
            }
        }


        Arc m_arc;
        Color m_borderColor = Color.Black;
        static Color FILL_COLOR = Color.Silver;
        /// <summary>
        /// Silver at alpha 128, about half transparent; both shape builders give every vertex this
        /// color.
        /// </summary>
        Color m_fillColor = new Color( (int)FILL_COLOR.R, (int)FILL_COLOR.G, (int)FILL_COLOR.B, 128 );
        /// <summary>
        /// Only the X component is used as the radius, and setRadius writes it.
        /// </summary>
        Vector3 m_radius = new Vector3( 10, 0, 0 );
        Vector2 m_drawLocation = new Vector2( 20, 0 );
        bool m_fill = false;
        private const int NUM_VERTICIES = 160;
        private static Vector3 AXIS = new Vector3( 0, 0, -1 );

        public GUIComponentArc( Vector2 location ) : base( location ) 
        {
            m_location = location;
            // The default slice is the whole circle.
            m_arc = new Arc( 0, 2 * Math.PI );
        }

        /// <summary>
        /// Converts the component location into shape space by subtracting ShapeDisplayManager's
        /// current offset.
        /// </summary>
        public Vector2 getDrawLocation() {
            Vector2 o = ShapeDisplayManager.getLocationOffset();
            return new Vector2 { 
                X = m_location.X - o.X,
                Y = m_location.Y - o.Y
            };
        }  
        
        /// <summary>
        /// Rotates the radius vector about the −Z axis in steps of 360/159 degrees, so vertex 0 and
        /// vertex 159 land on the same point and close the loop. This outline ignores m_arc and
        /// always covers the full circle.
        /// </summary>
        public void CreateEmptyCircle() {
            VertexPositionColor[] vertexData = new VertexPositionColor[ NUM_VERTICIES ];
            
            Vector3 loc;
            Vector2 drawLocation = getDrawLocation();
            for( int i = 0; i < NUM_VERTICIES; i++ ) {
                loc = Vector3.Transform( m_radius, Matrix.CreateFromAxisAngle( AXIS, MathHelper.ToRadians( (float)i * 360f/(float)(NUM_VERTICIES-1) ) ) );
                loc.X += drawLocation.X;
                // Screen Y is subtracted rather than added, so the shape's Y axis runs opposite to
                // screen Y.
                loc.Y -= drawLocation.Y;

                vertexData[i] = new VertexPositionColor( loc, m_fillColor );
            }

            VertexBuffer vertexBuffer = new VertexBuffer( ShapeDisplayManager.getGraphicsDevice(), typeof( VertexPositionColor ), NUM_VERTICIES, BufferUsage.WriteOnly );
            vertexBuffer.SetData( vertexData );
            ShapeDisplayManager.addShape( new Shape( vertexBuffer, NUM_VERTICIES, m_fill ) );
        }

        public void CreateFilledCircle() {

            VertexPositionColor[] vertexData = new VertexPositionColor[ NUM_VERTICIES ];

            Vector3 loc;
            Vector2 drawLocation = getDrawLocation();

            // Vertex 0 is the center, and the kept perimeter points follow it.
            vertexData[0] = new VertexPositionColor( new Vector3( drawLocation.X, -drawLocation.Y, 0 ), m_fillColor );
            // The angle steps 158 times from 2π down to 0. At i = 159 it is 2π − 158·delta = 0, so
            // the last perimeter point repeats the first.
            double delta = 2.0 * Math.PI / (double)(NUM_VERTICIES-2);
            double angle = 2.0 * Math.PI;
            int numUsed = 1;
            
            for( int i = 1; i < NUM_VERTICIES; i++ ) {
                
                // if within the arc, draw the point
                if( m_arc.containsAngle( angle ) ) {
                    loc = new Vector3( m_radius.X * (float)Math.Cos( angle ), m_radius.X * (float)Math.Sin( angle ), 0 );
                    loc.X += drawLocation.X;
                    loc.Y -= drawLocation.Y;

                    // Points outside the slice are skipped, so numUsed counts the center plus only
                    // the kept points.
                    vertexData[numUsed] = new VertexPositionColor( loc, m_fillColor );
                    numUsed++;
                }
                angle -= delta;
            }

            VertexBuffer vertexBuffer = new VertexBuffer( ShapeDisplayManager.getGraphicsDevice(), 
                typeof( VertexPositionColor ),
                NUM_VERTICIES, BufferUsage.WriteOnly );
            vertexBuffer.SetData( vertexData );
            // The buffer always holds 160 vertices, but the Shape is told to use only the first
            // numUsed of them.
            ShapeDisplayManager.addShape( new Shape( vertexBuffer, numUsed, m_fill ) );

        }

        public override void Draw( SpriteBatch spriteBatch ) {
            if( !m_isVisible ) {
                return;
            }
            if( m_arc == null ) {
                return;
            }
            CreateCircle();
        }

        public void setRadius( float radius ) {
            m_radius.X = radius;
        }

        public void setArc( double centerAngle, double arcSize ) {
            m_arc = new Arc( centerAngle, arcSize );
        }

        public void CreateCircle() {
            // m_fill starts false, so the outline is drawn unless the flag has been changed.
            if( !m_fill ) {
                CreateEmptyCircle();
                return;
            }

            CreateFilledCircle();
        }







    }
}
