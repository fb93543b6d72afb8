/*
 * A float rectangle that converts implicitly to and from the integer XNA Rectangle, so either can
 * be passed where the other is expected.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX.Rendering
{
    public struct RectangleF
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public static implicit operator RectangleF(Rectangle r)
        {
            return new RectangleF(r.X, r.Y, r.Width, r.Height);
        }

        public static implicit operator Rectangle(RectangleF r)
        {
            // The int casts truncate toward zero, so 2.7 becomes 2 and -0.5 becomes 0, and any
            // fractional size is lost.
            return new Rectangle((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height);
        }
    }
}
