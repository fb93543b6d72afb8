/*
 * Attack behaviour settings filled from the attributes of an AttackAI XML element. Defaults are
 * the ON_SIGHT algorithm and an interval range of 1 to 2.
 */
using System.Xml;

namespace FENRELIX.Code.DataStructures
{
    public class AttackAIData : GameData
    {
        public AttackAlgorithm Algorithm { get; protected set; }
        public bool CanAttackWhileMoving { get; protected set; }
        public bool MustCompleteAttack { get; protected set; }
        public bool OnlyAimAtDestination { get; protected set; }
        public float IntervalMin { get; protected set; }
        public float IntervalMax { get; protected set; }

        public AttackAIData()
        {
            Algorithm = AttackAlgorithm.ON_SIGHT;
            IntervalMin = 1;
            IntervalMax = 2;
        }

        /// <summary>
        /// Only an element named AttackAI is read. Each of its attributes goes to the property of
        /// the same name through GameDataManager.setPropertyByName.
        /// </summary>
        public static void read(AttackAIData attackAIData, XmlTextReader reader)
        {
            if (reader.Name.Equals("AttackAI"))
            {
                while (reader.MoveToNextAttribute())
                {
                    GameDataManager.setPropertyByName(attackAIData, reader);
                }
            }
        }
    }
}
