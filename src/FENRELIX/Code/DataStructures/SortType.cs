/*
 * Seven sort orders, covering distance, health, speed and armour.
 */
namespace FENRELIX.Code.DataStructures
{
    public enum SortType
    {
        CLOSEST,
        LOWEST_HEALTH,
        HIGHEST_HEALTH,
        SLOWEST,
        FASTEST,
        LOWEST_ARMOR,
        HIGHEST_ARMOR,
    }
}
