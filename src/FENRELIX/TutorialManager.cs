/*
 * Static registry and driver for all tutorials and a queue of timed tutorial messages. init
 * creates the two tutorials in a fixed order, which is also the save and load order. Each frame
 * update activates pending tutorials, updates active ones and removes those that complete. It then
 * advances the message queue, and when the last message expires it calls onMessagesComplete on the
 * active tutorials. Once every tutorial is complete, update returns at once until reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENRELIX
{
    public class TutorialManager
    {
        private static List<Tutorial> m_allTutorials = new List<Tutorial>();
        private static List<Tutorial> m_activeTutorials = new List<Tutorial>();

        public static Tutorial.IntroMap IntroMap;
        public static Tutorial.Money Money;

        private static bool m_allTutorialsComplete = false;

        private const float TEXT_FADE_IN_DURATION = 2.5f;
        private const float TEXT_FADE_OUT_DURATION = 1f;

        /// <summary>
        /// 0-based index into m_messages; the public methods speak in 1-based numbers
        /// (trasitionToMessage, getActiveMessageNum).
        /// </summary>
        private static int m_activeMessageIndex = 0;
        private static float m_activeMessageStartTime = 0f;

        private static List<Message> m_messages = new List<Message>();

        /// <summary>
        /// Holds finished tutorials while m_activeTutorials is being iterated, since removing from
        /// a List inside its own foreach throws.
        /// </summary>
        private static List<Tutorial> m_toDelete = new List<Tutorial>();

        public TutorialManager()
        {
        }

        public static void init(Map map)
        {
            IntroMap = new Tutorial.IntroMap(map, App.getFullscreenBloom());
            Money = new Tutorial.Money(map);
            m_allTutorials.Add(IntroMap);
            m_allTutorials.Add(Money);
            
        }

        /// <summary>
        /// Sets the all-complete flag from saved state, so a fully finished save never runs the
        /// update loop.
        /// </summary>
        public static void postInit()
        {
            m_allTutorialsComplete = true;
            foreach (var i in m_allTutorials)
            {
                i.postInit();
                if (!i.isComplete())
                {
                    m_allTutorialsComplete = false;
                }
            }
        }

        /// <summary>
        /// Clearing the flag lets update run again; the active list itself is left as it is.
        /// </summary>
        public static void reset()
        {
            m_allTutorialsComplete = false;

            clearMessages();

            foreach (var i in m_allTutorials)
            {
                i.reset();
            }
        }

        public static void onWorldBegin()
        {
            foreach (var i in m_allTutorials)
            {
                i.onWorldBegin();
            }
        }

        public static void update()
        {
            if(!ConfigOptions.TutorialsOn)
            {
                return;
            }
            if (m_allTutorialsComplete)
            {
                return;
            }

            // Assumed true and cleared by any tutorial that is not complete.
            m_allTutorialsComplete = true;
            foreach (var i in m_allTutorials)
            {
                // Tutorials already activated or complete are skipped, so shouldActivate is only
                // polled for pending ones.
                if (!i.isActivatedOrComplete())
                {
                    i.checkActivate();
                }
                if (!i.isComplete())
                {
                    m_allTutorialsComplete = false;
                }
            }

            m_toDelete.Clear();
            foreach (var i in m_activeTutorials)
            {
                i.update();
                if (i.isComplete())
                {
                    m_toDelete.Add(i);
                }
            }
            foreach (var i in m_toDelete)
            {
                m_activeTutorials.Remove(i);
            }
            m_toDelete.Clear();

            // With three messages at index 0, when message 0's duration passes (time measured with
            // pause), trasitionToMessage(2) sets index 1. After message 2 expires the index
            // becomes 3, equal to Count, and onMessagesComplete fires once; the guard keeps this
            // block from running again.
            if (m_messages.Count > 0 && m_activeMessageIndex < m_messages.Count)
            {
                Message activeMessage = m_messages[m_activeMessageIndex];
                if (World.isTimePastWithPause(m_activeMessageStartTime + activeMessage.m_duration))
                {
                    trasitionToMessage(m_activeMessageIndex + 1 + 1);
                    if (m_activeMessageIndex >= m_messages.Count)
                    {
                        foreach (var i in m_activeTutorials)
                        {
                            i.onMessagesComplete();
                        }
                    }
                }
            }
        }

        public static void save(ISaveData saveData)
        {
            foreach (var i in m_allTutorials)
            {
                i.save(saveData);
            }
        }

        public static void load(ILoadData loadData)
        {
            foreach (var i in m_allTutorials)
            {
                i.load(loadData);
            }
        }

        public static void addActiveTutorial(Tutorial tutorial)
        {
            m_activeTutorials.Add(tutorial);
        }

        public static bool hasActiveTutorial()
        {
            return m_activeTutorials.Count > 0;
        }

        #region Tutoiral Messages

        /// <summary>
        /// The first message in an empty queue starts at once (number 1 is index 0); later ones
        /// wait their turn.
        /// </summary>
        public static void addMessage(string text, float duration)
        {
            Message message = new Message(text, duration);
            m_messages.Add(message);
            if (m_messages.Count == 1)
            {
                trasitionToMessage(1);
            }
        }

        /// <summary>
        /// Changes only the text of the active message and keeps its duration. An empty queue gets
        /// the message added first, and nothing happens when the index is past the end.
        /// </summary>
        public static void updateMessage(string text, float duration)
        {
            if (m_messages.Count == 0)
            {
                TutorialManager.addMessage(text, duration);
            }
            if(m_messages.Count <= m_activeMessageIndex)
            {
                return;
            }
            m_messages[m_activeMessageIndex].m_text = text;
        }

        /// <summary>
        /// Takes a 1-based number and restarts the timing for that message from the current
        /// pause-inclusive time.
        /// </summary>
        public static void trasitionToMessage(int num)
        {
            m_activeMessageIndex = num - 1;
            m_activeMessageStartTime = World.getElapsedTimeWithPause();
        }

        public static void clearMessages()
        {
            m_messages.Clear();
            m_activeMessageIndex = 0;
            m_activeMessageStartTime = 0f;
        }

        public static int getActiveMessageNum()
        {
            return m_activeMessageIndex + 1;
        }

        #endregion

        class Message
        {
            /// <summary>
            /// Kept mutable so updateMessage can swap the text of the message being shown.
            /// </summary>
            public string m_text;
            public float m_duration;

            public Message(string text, float duration)
            {
                m_text = text;
                m_duration = duration;
            }
        }
    }
}
