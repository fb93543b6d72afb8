// Stands in for the leaderboard service's gamer record (no leaderboard service here).
namespace Microsoft.Xna.Framework.Net
{
    public class Gamer
    {
        public ulong Id { get; private set; }
        public string Gamertag { get; private set; }
    }
}
