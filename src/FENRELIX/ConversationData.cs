/*
 * Loads conversation definitions from an XML file. Each Conversation element becomes a
 * ConversationData whose attributes go through GameDataManager.setPropertyByName, and each Line
 * element is appended to the conversation most recently opened. There is no finishing step: a
 * conversation joins the result as soon as its start tag is read.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.Helpers;


namespace FENRELIX
{
    public class ConversationData : GameData
    {
        #region member variables

        [Package]
        public string Title { get; protected set; }
        [Package]
        public string LeftGraphic { get; protected set; }
        [Package]
        public string RightGraphic { get; protected set; }

        public string Loot { get; protected set; }
        public float Elasticity { get; protected set; }

        public bool DissolveSpeakerOnComplete { get; protected set; }

        public string SchematicPrerequisite { get; protected set; }
        public string StructurePrerequisite { get; protected set; }
        public string ConversationPrerequisite { get; protected set; }
        public string EquippedWeaponPrerequisite { get; protected set; }

        public float MaxPlayerHealth { get; protected set; }
        public int NumGoalPieces { get; protected set; }

        public string LeftVoice { get; protected set; }
        public string LeftVoiceDone { get; protected set; }
        public string RightVoice { get; protected set; }
        public string RightVoiceDone { get; protected set; }

        [Package]
        public string CursorGraphic { get; protected set; }
        public float CursorScale { get; protected set; }

        [Package]
        public string Animation { get; protected set; }
        public string Sound { get; protected set; }
        public string Narration { get; protected set; }

        [Package]
        public string IconGraphic { get; protected set; }
        public bool UnlockNewGamePlus { get; protected set; }

        public List<Line> m_lines = new List<Line>();

        #endregion    

        /// <summary>
        /// Defaults for attributes that the element omits. All other values start at zero, false or
        /// null.
        /// </summary>
        public ConversationData()
            : base()
        {
            Elasticity = 2000.0f;
            DissolveSpeakerOnComplete = false;
            CursorScale = 0.75f;

            IconGraphic = "GUI\\Lock02";
        }

        /// <summary>
        /// Returns conversations in document order. End tags are not tracked, so a Line attaches to
        /// whichever Conversation start tag came last. A Line before any Conversation finds current
        /// null and throws NullReferenceException.
        /// </summary>
        public static List<FENRELIX.ConversationData> read(string fileName)
        {
            List<FENRELIX.ConversationData> conversations = new List<FENRELIX.ConversationData>();
            using (XmlTextReader reader = new XmlTextReader(CustomContentManager.ConvertWinPath(fileName)))
            {
                // No external DTDs or entities are fetched.
                reader.XmlResolver = null;

                FENRELIX.ConversationData current = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name.Equals("Conversation"))
                            {
                                current = new FENRELIX.ConversationData();
                                while (reader.MoveToNextAttribute())
                                {
                                    GameDataManager.setPropertyByName(current, reader);
                                }
                                conversations.Add(current);
                            }
                            else if (reader.Name.Equals("Line"))
                            {
                                Line line = new Line();
                                // m_lines keeps the lines in document order.
                                current.m_lines.Add(line);
                                while (reader.MoveToNextAttribute())
                                {
                                    GameDataManager.setPropertyByName(line, reader);
                                }
                            }
                            break;
                    }
                }
            }

            return conversations;
        }

        /// <summary>
        /// One line of a conversation. Nothing in the class assigns Text or Side; read passes each
        /// Line attribute, with this object, to setPropertyByName.
        /// </summary>
        public class Line
        {
            #region Sub-types
            public enum Sides { AUTO, LEFT, RIGHT }
            #endregion

            #region Member Variables
            public string Text { get; private set; }
            /// <summary>
            /// Without a Side attribute this keeps AUTO, the enum's zero value.
            /// </summary>
            public ConversationData.Line.Sides Side { get; private set; }
            #endregion
        }
    }
}
