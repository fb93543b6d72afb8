/*
 * A transformable object whose 2D location can be read and set.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    public interface ITranslatable : ITransformable
    {
        Vector2 Location { get; set; }
    }
}
