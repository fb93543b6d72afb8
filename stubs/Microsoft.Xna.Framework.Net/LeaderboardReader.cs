// Stands in for the leaderboard service's reader (no leaderboard service here): every read
// completes at once with no entries.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Net
{
    public class LeaderboardReader
    {
        public IList<LeaderboardEntry> Entries { get; private set; }
        public int PageStart { get; private set; }
        public int TotalLeaderboardSize { get; private set; }
        public bool CanPageUp { get; private set; }
        public bool CanPageDown { get; private set; }

        private LeaderboardReader()
        {
            Entries = new List<LeaderboardEntry>();
        }

        private static IAsyncResult complete(LeaderboardReader reader, AsyncCallback callback, object state)
        {
            TaskCompletionSource<LeaderboardReader> source = new TaskCompletionSource<LeaderboardReader>(state);
            source.SetResult(reader);
            if (callback != null)
            {
                callback(source.Task);
            }
            return source.Task;
        }

        /// <summary>
        /// The name is ignored in this stub, whereas the real read fetches the rows of the
        /// leaderboard it names.
        /// </summary>
        public static IAsyncResult BeginGlobalRead(string leaderboardName, object state)
        {
            return complete(new LeaderboardReader(), null, state);
        }

        public static IAsyncResult BeginFriendRead(string leaderboardName, object state)
        {
            return complete(new LeaderboardReader(), null, state);
        }

        public static IAsyncResult BeginUserRead(string leaderboardName, object state)
        {
            return complete(new LeaderboardReader(), null, state);
        }

        public static LeaderboardReader EndRead(IAsyncResult result)
        {
            return ((Task<LeaderboardReader>)result).Result;
        }

        public IAsyncResult BeginPageUp(AsyncCallback callback, object state)
        {
            return complete(this, callback, state);
        }

        public IAsyncResult BeginPageDown(AsyncCallback callback, object state)
        {
            return complete(this, callback, state);
        }

        public void EndPageUp(IAsyncResult result)
        {
        }

        public void EndPageDown(IAsyncResult result)
        {
        }
    }
}
