// Stands in for the Steam sign-in and overlay service (no Steam here): nobody is signed in.
namespace Microsoft.Xna.Framework.Net
{
    public static class SteamWrapper
    {
        public static ulong SteamWrapper_GetSteamId()
        {
            return 0;
        }

        public static void ActivateGameOverlayToUser(string dialog, ulong steamId)
        {
        }
    }
}
