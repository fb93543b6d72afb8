/*
 * Helpers that turn attribute names from data into AttributeType values, round attribute numbers
 * per type and format them for display. Each type picks its own precision, unit and conversion.
 */
using System;

using Microsoft.Xna.Framework;

using FENRELIX.Code.Things;

namespace FENRELIX.Code.Combat
{
    public static class Attributes
    {
        public static AttributeType getType(string dataName)
        {
            // Matching ignores case, and a name that matches no AttributeType member makes
            // Enum.Parse throw.
            return (AttributeType)Enum.Parse(typeof(AttributeType), dataName, true);
        }

        /// <summary>
        /// Math.Round without a midpoint mode rounds halves to even, so damage 2.5 becomes 2 and
        /// 3.5 becomes 4. Types not listed pass through unchanged.
        /// </summary>
        public static float round(float value, AttributeType type)
        {
            double val = value;

            if (type == AttributeType.DamageLow || type == AttributeType.DamageHigh)
            {
                return (float)Math.Round(val, 0);
            }
            else if (type == AttributeType.Cooldown || type == AttributeType.ChargeTime)
            {
                return (float)Math.Round(val, 2);
            }
            else
            {
                return value;
            }
        }

        public static string getDisplayString(AttributeType type, float value)
        {
            if (type == AttributeType.CriticalFireChance)
            {
                // The chance is stored as a fraction and truncated rather than rounded, so 0.257
                // shows as "25%".
                return (int)(value * 100) + "%";
            }
            else if (type == AttributeType.Cooldown)
            {
                // Cooldown is shown as a rate, so a value of 0.4 is displayed as "2.5/sec".
                return Math.Round(1.0f / value, 1) + "/sec";
            }
            else if (type == AttributeType.ChargeTime || type == AttributeType.ReloadTime)
            {
                return Math.Round(value, 2) + "s";
            }
            else if (type == AttributeType.ArcSize)
            {
                // Arc size is held in radians, so π/2 shows as "90deg.".
                return Math.Round(MathHelper.ToDegrees(value), 0) + "deg.";
            }
            else
            {
                return Math.Round(value, 2) + "";
            }
        }

        /// <summary>
        /// Shows a pair such as low and high damage, each rounded to two decimals, so 3.456 and 7
        /// give "3.46 - 7". The decimal separator follows the current culture.
        /// </summary>
        public static string getDisplayString(AttributeType type, float value1, float value2)
        {
            string valueString1 = Math.Round(value1, 2).ToString();
            string valueString2 = Math.Round(value2, 2).ToString();

            return valueString1 + " - " + valueString2;
        }
    }
}
