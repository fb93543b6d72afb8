/*
 * Parses an optionally signed decimal integer made only of ASCII digits, with no whitespace or
 * separators. Any rejected input returns false and leaves result at 0; a lone sign is rejected.
 */
namespace FENRELIX
{
    public static class Int32Extensions
    {
        public static bool TryParse(string text, out int result)
        {
            result = 0;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            int i = 0;
            bool negative = false;
            if (text[0] == '-' || text[0] == '+')
            {
                negative = text[0] == '-';
                i = 1;
                if (text.Length == 1)
                {
                    return false;
                }
            }
            long value = 0;
            for (; i < text.Length; i++)
            {
                char c = text[i];
                if (c < '0' || c > '9')
                {
                    result = 0;
                    return false;
                }
                value = value * 10 + (c - '0');
                // Digits accumulate in a long and stop once past 2147483648, the magnitude of
                // int.MinValue, so long inputs cannot overflow the accumulator.
                if (value > (long)int.MaxValue + 1)
                {
                    return false;
                }
            }
            if (negative)
            {
                value = -value;
            }
            // Example: "-2147483648" passes and becomes int.MinValue, while "2147483648" is
            // rejected here.
            if (value > int.MaxValue || value < int.MinValue)
            {
                return false;
            }
            result = (int)value;
            return true;
        }
    }
}
