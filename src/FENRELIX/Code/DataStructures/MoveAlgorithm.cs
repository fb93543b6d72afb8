/*
 * Six named movement strategies; the declaration carries values only, no behaviour.
 */
namespace FENRELIX.Code.DataStructures
{
    public enum MoveAlgorithm
    {
        PATHFIND,
        RANDOM,
        AVOID_AND_FLEE,
        FLANK,
        FLOCK,
        WEAPON
    }
}
