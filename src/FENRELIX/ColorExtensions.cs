/*
 * Lets a colour's opacity be set with extension syntax, passing straight to Functions.setOpacity.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public static class ColorExtensions
    {
        public static Color setOpacity(this Color color, float opacity)
        {
            return Functions.setOpacity(color, opacity);
        }
    }
}
