/*
 * Plays tracked cues one at a time: s_trackedId holds at most one playing cue, and later cues wait
 * in a FIFO queue. playTracked starts a cue through AudioManager with a completion callback.
 * onTrackedDone then clears the tracked id and starts the next queued cue. All state is static and
 * shared by every caller. Reset drops the queue and the tracking but does not stop a playing cue.
 */
using System;
using System.Collections.Generic;

namespace FENRELIX
{
    // Plays narration one line at a time: queued cues wait until the tracked cue is done.
    public static class AudioHelper
    {
        private static readonly Queue<string> s_queue = new Queue<string>();
        /// <summary>
        /// NOT_PLAYING_ID means no cue is tracked.
        /// </summary>
        private static int s_trackedId = AudioManager.NOT_PLAYING_ID;

        public static bool isAnySoundQueued()
        {
            return s_queue.Count > 0;
        }

        public static bool isTrackingAnySound()
        {
            return s_trackedId != AudioManager.NOT_PLAYING_ID;
        }

        // plays the cue now, or after everything queued before it
        public static void QueueCue(string cueName)
        {
            if (string.IsNullOrEmpty(cueName))
            {
                return;
            }
            // A waiting queue also forces queuing, so a new cue cannot jump ahead of cues already
            // waiting.
            if (isAnySoundQueued() || isTrackingAnySound())
            {
                s_queue.Enqueue(cueName);
                return;
            }
            playTracked(cueName, null);
        }

        // queues narration lines, plays other cues at once
        public static void TryQueue(string cueName)
        {
            if (string.IsNullOrEmpty(cueName))
            {
                return;
            }
            if (isNarration(cueName))
            {
                QueueCue(cueName);
            }
            else
            {
                AudioManager.PlayCue(cueName);
            }
        }

        public static bool NeverQueue(string cueName)
        {
            return NeverQueue(cueName, null);
        }

        // plays the cue only if nothing is queued or playing; onDone is called only for a cue that played
        public static bool NeverQueue(string cueName, Action<string> onDone)
        {
            if (string.IsNullOrEmpty(cueName) || isAnySoundQueued() || isTrackingAnySound())
            {
                return false;
            }
            return playTracked(cueName, onDone);
        }

        public static void Reset()
        {
            s_queue.Clear();
            s_trackedId = AudioManager.NOT_PLAYING_ID;
        }

        private static bool isNarration(string cueName)
        {
            // Any name containing "Narration" or an underscore counts as narration. For example,
            // "Intro_01" is queued, while "Click" plays at once.
            return cueName.Contains("Narration") || cueName.Contains("_");
        }

        private static bool playTracked(string cueName, Action<string> onDone)
        {
            int id = AudioManager.NOT_PLAYING_ID;
            // The lambda captures the variable id rather than its value, so the completion
            // callback compares against the id PlayCue returned.
            id = AudioManager.PlayCue(cueName, (string name) => { onTrackedDone(id, name, onDone); });
            // If PlayCue fails, the tracked id becomes NOT_PLAYING_ID and nothing is tracked.
            s_trackedId = id;
            return id != AudioManager.NOT_PLAYING_ID;
        }

        private static void onTrackedDone(int id, string cueName, Action<string> onDone)
        {
            // A callback from a cue that is no longer tracked, such as one left over after Reset,
            // still reaches onDone but does not advance the queue.
            bool wasTracked = id == s_trackedId;
            if (wasTracked)
            {
                s_trackedId = AudioManager.NOT_PLAYING_ID;
            }
            if (onDone != null)
            {
                onDone(cueName);
            }
            // onDone may itself start a tracked cue, so the check is repeated before playing the
            // next queued one.
            if (wasTracked && !isTrackingAnySound())
            {
                playNext();
            }
        }

        private static void playNext()
        {
            // Cues that fail to start are dropped and the next is tried, until one plays or the
            // queue is empty.
            while (s_queue.Count > 0)
            {
                if (playTracked(s_queue.Dequeue(), null))
                {
                    return;
                }
            }
        }
    }
}
