// Stands in for a row of the leaderboard service (no leaderboard service here).
namespace Microsoft.Xna.Framework.Net
{
    public class LeaderboardEntry
    {
        public int Rank { get; private set; }
        public int Rating { get; private set; }
        public Gamer Gamer { get; private set; }
    }
}
