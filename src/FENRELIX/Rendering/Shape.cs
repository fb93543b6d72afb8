using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Rendering
{
    // A one-shot primitive: a triangle fan (first vertex the hub) when filled, else a line strip.
    public class Shape
    {
        public VertexBuffer m_vertices;
        public int m_count;
        public bool m_fill;

        public Shape(VertexBuffer vertices, int count, bool fill)
        {
            m_vertices = vertices;
            m_count = count;
            m_fill = fill;
        }
    }
}
