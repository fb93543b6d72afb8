// Stands in for the network error of the leaderboard service (no leaderboard service here).
using System;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkException : Exception
    {
    }
}
