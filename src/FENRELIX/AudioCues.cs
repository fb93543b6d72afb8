using System.Collections.Generic;

namespace FENRELIX
{
    // Narration cues that menus and the player play once each. Their names come from the sound
    // bank; none ships, so the catalogue is empty.
    public static class AudioCues
    {
        public static readonly List<string> PLAYER_IDLES = new List<string>();
        public static readonly List<string> ITEM_PURCHASE_SCREEN_PURCHASES_ONCE = new List<string>();
        public static readonly Dictionary<int, string> MAP_LAYOUT_SCREEN_OPEN_ONCE = new Dictionary<int, string>();
        public static readonly Dictionary<string, string> UPGRADE_LOADOUT_SCREEN_EQUIP_ONCE = new Dictionary<string, string>();
        public static readonly Dictionary<string, string> WEAPON_LOADOUT_SCREEN_EQUIP_ONCE = new Dictionary<string, string>();
    }
}
