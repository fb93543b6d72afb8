/*
 * Declares the value pair a console line holds: pooled text plus the colour it draws in.
 */
namespace FENRELIX.Code.Helpers
{
    /// <summary>
    /// Line item type.
    /// </summary>
    struct Line
    {
        public PooledStringBuilder Text;
        public Microsoft.Xna.Framework.Color Color;
        public Line(PooledStringBuilder t, Microsoft.Xna.Framework.Color c) { Text = t; Color = c; }
    }
}
