/*
 * Four named identifiers; the values carry no data or behaviour here.
 */
namespace FENRELIX.Code.GUI
{
    public enum CMID
    {
        BASE,
        LEVEL,
        WEAPON_LOADOUT,
        DEV,
    }
}
