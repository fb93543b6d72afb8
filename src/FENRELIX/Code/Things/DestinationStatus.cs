/*
 * Marks a destination as valid, or names what rules it out.
 */
namespace FENRELIX.Code.Things
{
    public enum DestinationStatus
    {
        VALID,
        INVALID_TERRAIN,
        BLOCKED_BY_OBSTACLE,
        BLOCKED_BY_UNIT,
    }
}
