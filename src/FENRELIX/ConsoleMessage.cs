using System;

namespace FENRELIX
{
    /// <summary>
    /// Struct to keep track of a single message the game internals have displayed.
    /// </summary>
    public struct ConsoleMessage
    {
        /// <summary>
        /// Debug level.
        /// </summary>
        public uint Level { get { return mLevel; } }

        /// <summary>
        /// Game-time that it was sent (input from code)
        /// </summary>
        public TimeSpan GameTime { get { return mGameTime; } }
        /// <summary>
        /// Real time it was sent
        /// </summary>
        public TimeSpan RealTime { get { return mRealTime; } }
        /// <summary>
        /// Message
        /// </summary>
        public string Text{ get { return mText; } }

        /// <summary>
        /// A default instance has Level 0, zero GameTime and RealTime, and a null Text.
        /// </summary>
        private uint mLevel;
        private TimeSpan mGameTime;
        private TimeSpan mRealTime;
        private string mText;


        /// <summary>
        /// Values are stored as given, so a null txt leaves Text null; Level is unsigned and cannot
        /// be negative.
        /// </summary>
        public ConsoleMessage(uint lev, TimeSpan gametime, TimeSpan realtime, string txt)
        {
            mLevel = lev;
            mGameTime = gametime;
            mRealTime = realtime;
            mText = txt;
        }
    }
}
