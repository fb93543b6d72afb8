/*
 * Declares private presence key strings and three entry points: one for the inactive state, one
 * for a named map and one for the menu. Each takes the XNA PlayerIndex of the local player it
 * applies to.
 */
using Microsoft.Xna.Framework;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.Live
{
    public static class Presence
    {
        private const string MENU_PRESENCE = "MenuPresence";
        private const string BASTION_PRESENCE = "BastionPresence";
        private const string MAP_PRESENCE = "MapPresence";
        private const string ONSLAUGHT_PRESENCE = "OnslaughtPresence";
        private const string MAP_CONTEXT = "MAP";
        private const string FAR_OFF_PLACE = "FarOffPlace";
        private const string INACTIVE_PRESENCE = "InactivePresence";

        public static void setInactivePresence( PlayerIndex index )
        {
        }

        public static void setMapPresence( string mapName, PlayerIndex index )
        {
        }

        public static void setMenuPresence( PlayerIndex index )
        {
        }
    }
}
