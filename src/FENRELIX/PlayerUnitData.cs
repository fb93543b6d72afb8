/*
 * Holds the animation, sound, music and weapon names for a player unit's pass-out, get-up,
 * hard-landing, death and level-up moments. These are filled from XML attributes by read.
 */
using System.Xml;

namespace FENRELIX
{
    public class PlayerUnitData
    {
        public string PassOutAnim { get; private set; }
        public string GetUpAnim { get; private set; }
        public string HardLandAnim { get; private set; }
        public string HardLandGetUpAnim { get; private set; }
        public string OnDeathMusic { get; private set; }
        public string OnLevelUpAnim { get; private set; }
        public string OnLevelUpFxAnim { get; private set; }
        public string OnLevelUpSound { get; private set; }
        public string OnLevelUpWeapon { get; private set; }

        /// <summary>
        /// Hands each attribute of the reader's current element to
        /// GameDataManager.setPropertyByName. Afterwards the reader sits on the last attribute
        /// rather than on the element.
        /// </summary>
        public static void read(PlayerUnitData data, XmlTextReader reader)
        {
            while (reader.MoveToNextAttribute())
            {
                GameDataManager.setPropertyByName(data, reader);
            }
        }
    }
}
