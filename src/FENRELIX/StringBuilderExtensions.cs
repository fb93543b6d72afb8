/*
 * Appends numbers to a StringBuilder digit by digit instead of through ToString, and adds reset,
 * compare and search helpers for the builder. The float overloads first round to a fixed count of
 * decimals. They then print the whole part and the fraction through the int overload, which
 * zero-pads the fraction to that width.
 */
using System;
using System.Text;

namespace FENRELIX
{
    public static class StringBuilderExtensions
    {
        private const uint DEFAULT_DECIMAL_PLACES = 2;

        public static StringBuilder Concat(this StringBuilder builder, int value)
        {
            return builder.Concat(value, 0);
        }

        public static StringBuilder Concat(this StringBuilder builder, int value, uint padAmount)
        {
            if (value < 0)
            {
                builder.Append('-');
            }
            // Negating through long keeps int.MinValue in range: -2147483648 becomes 2147483648u.
            uint number = value < 0 ? (uint)(-(long)value) : (uint)value;
            uint digits = 1;
            for (uint rest = number / 10; rest > 0; rest /= 10)
            {
                digits++;
            }
            // Padding goes after any minus sign, so -5 padded to 3 gives "-005".
            for (uint i = digits; i < padAmount; i++)
            {
                builder.Append('0');
            }
            int start = builder.Length;
            // Division yields the lowest digit first, so room is reserved and then filled from the
            // right: 407 writes '7', then '0', then '4' back to front.
            builder.Append('0', (int)digits);
            for (int i = start + (int)digits - 1; i >= start; i--)
            {
                builder[i] = (char)('0' + number % 10);
                number /= 10;
            }
            return builder;
        }

        public static StringBuilder Concat(this StringBuilder builder, float value)
        {
            return builder.Concat(value, DEFAULT_DECIMAL_PLACES);
        }

        public static StringBuilder Concat(this StringBuilder builder, float value, uint decimalPlaces)
        {
            double scale = Math.Pow(10, decimalPlaces);
            // With 2 places, 3.14159 becomes 314.159 and rounds to 314.
            long scaled = (long)Math.Round(Math.Abs((double)value) * scale);
            // The sign is written only if something nonzero survives rounding, so -0.001 prints
            // "0.00" rather than "-0.00".
            if (value < 0 && scaled != 0)
            {
                builder.Append('-');
            }
            // For 314 this gives 3. The int overload then prints it without a sign, since scaled
            // is absolute.
            long whole = (long)(scaled / scale);
            builder.Concat((int)whole);
            if (decimalPlaces > 0)
            {
                builder.Append('.');
                // 314 - 300 = 14 gives "3.14". For 3.05 the remainder is 5, padded to "05", so the
                // fraction's leading zero is kept.
                builder.Concat((int)(scaled - (long)(whole * scale)), decimalPlaces);
            }
            return builder;
        }

        public static StringBuilder Assign(this StringBuilder builder, string text)
        {
            // Setting Length to 0 empties the builder but keeps its capacity for reuse.
            builder.Length = 0;
            return builder.Append(text);
        }

        public static bool EqualsString(this StringBuilder builder, string text)
        {
            if (builder.Length != text.Length)
            {
                return false;
            }
            for (int i = 0; i < text.Length; i++)
            {
                if (builder[i] != text[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A start at or past the end returns -1 without searching.
        /// </summary>
        public static int IndexOf(this StringBuilder builder, char c, int start)
        {
            for (int i = start; i < builder.Length; i++)
            {
                if (builder[i] == c)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
