/*
 * Adds getCenter as an extension on Rectangle, passing it to Functions.getCenter.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public static class RectangleExtensions
    {
        public static Vector2 getCenter(this Rectangle rectangle)
        {
            return Functions.getCenter(rectangle);
        }
    }
}
