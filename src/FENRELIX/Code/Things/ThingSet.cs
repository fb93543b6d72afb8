/*
 * Names five groups of things, two of which hold only blocking units or blocking obstacles.
 */
namespace FENRELIX.Code.Things
{
    public enum ThingSet
    {
        UNITS,
        BASES,
        OBSTACLES,
        BLOCKING_UNITS,
        BLOCKING_OBSTACLES
    }
}
