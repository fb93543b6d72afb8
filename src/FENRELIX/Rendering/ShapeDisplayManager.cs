/*
 * Draws each Shape at once with one shared BasicEffect whose projection is rebuilt from the
 * current viewport, then disposes the shape's vertex buffer whether or not anything was drawn. A
 * filled shape of three or more vertices goes through a cached index buffer that turns the fan
 * into a triangle list; every other shape draws as a line strip. The effect and index buffer are
 * created on first use and made again if disposed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Rendering
{
    // Draws shapes as they are added. Shape coordinates have their origin at the centre
    // of the viewport and y pointing up.
    public static class ShapeDisplayManager
    {
        static BasicEffect s_effect;
        static IndexBuffer s_fanIndices;

        public static GraphicsDevice getGraphicsDevice()
        {
            return App.SingletonApp.GraphicsDevice;
        }

        public static Vector2 getLocationOffset()
        {
            Viewport viewport = getGraphicsDevice().Viewport;
            return new Vector2(viewport.Width / 2f, viewport.Height / 2f);
        }

        public static void addShape(Shape shape)
        {
            GraphicsDevice device = getGraphicsDevice();
            // Fewer than two vertices make no line, so nothing is drawn, but the buffer is still
            // disposed below.
            if (shape.m_count >= 2)
            {
                if (s_effect == null || s_effect.IsDisposed)
                {
                    s_effect = new BasicEffect(device);
                    s_effect.VertexColorEnabled = true;
                }
                Viewport viewport = device.Viewport;
                // The orthographic projection is centred on the origin, which puts (0,0)
                // mid-viewport with y up: a 1280×720 viewport spans x from -640 to 640 and y from
                // -360 to 360.
                s_effect.Projection = Matrix.CreateOrthographic(viewport.Width, viewport.Height, -1f, 1f);

                device.BlendState = BlendState.NonPremultiplied;
                device.DepthStencilState = DepthStencilState.None;
                device.RasterizerState = RasterizerState.CullNone;
                device.SetVertexBuffer(shape.m_vertices);
                s_effect.CurrentTechnique.Passes[0].Apply();

                if (shape.m_fill && shape.m_count >= 3)
                {
                    device.Indices = getFanIndices(device, shape.m_count);
                    // A fan of n vertices holds n - 2 triangles, so five vertices draw three.
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, shape.m_count - 2);
                }
                else
                {
                    device.DrawPrimitives(PrimitiveType.LineStrip, 0, shape.m_count - 1);
                }
                device.SetVertexBuffer(null);
            }
            shape.m_vertices.Dispose();
        }

        // MonoGame has no triangle fans: index the fan as a triangle list
        static IndexBuffer getFanIndices(GraphicsDevice device, int count)
        {
            int triangles = count - 2;
            // The buffer only grows: a larger one is reused for smaller shapes because its leading
            // triangles (0,1,2), (0,2,3) and so on index the same fan.
            if (s_fanIndices == null || s_fanIndices.IsDisposed || s_fanIndices.IndexCount < triangles * 3)
            {
                if (s_fanIndices != null)
                {
                    s_fanIndices.Dispose();
                }
                short[] indices = new short[triangles * 3];
                for (int i = 0; i < triangles; ++i)
                {
                    indices[i * 3] = 0;
                    indices[i * 3 + 1] = (short)(i + 1);
                    indices[i * 3 + 2] = (short)(i + 2);
                }
                s_fanIndices = new IndexBuffer(device, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
                s_fanIndices.SetData(indices);
            }
            return s_fanIndices;
        }
    }
}
