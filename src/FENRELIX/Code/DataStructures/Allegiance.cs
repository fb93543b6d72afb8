/*
 * The two sides something can be on: friends or enemies.
 */
namespace FENRELIX.Code.DataStructures
{
    public enum Allegiance
    {
        FRIENDS,
        ENEMIES,
    }
}
