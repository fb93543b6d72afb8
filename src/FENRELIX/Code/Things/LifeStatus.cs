/*
 * Two life states, ALIVE and DEAD, and no others.
 */
namespace FENRELIX.Code.Things
{
    public enum LifeStatus
    {
        ALIVE,
        DEAD,
    }
}
