/*
 * A point in a pathfinding search; following its parent links leads back to the start node.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    public class PathfinderNode
    {
        public Vector2 position;
        public PathfinderNode parent;
        public float costFromStart;
        public bool closed;

        public PathfinderNode(Vector2 position)
        {
            this.position = position;
        }
    }
}
