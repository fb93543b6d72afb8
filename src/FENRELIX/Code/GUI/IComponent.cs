/*
 * Something that can be placed at a location and updated.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.GUI
{
    public interface IComponent
    {
        void setLocation(Vector2 location);
        void Update(float ticksPerSecond);
    }
}
