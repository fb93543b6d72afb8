// Stands in for the leaderboard service's download failure (no leaderboard service here).
using System;

namespace Microsoft.Xna.Framework.Net
{
    public class LeaderboardDownloadException : Exception
    {
    }
}
