using System;

namespace FENRELIX.Code.Helpers
{
    public static class FloatExtensions
    {
        #region private methods
        /// <summary>
        /// Pared down version of .NET Framework 2.0 Single.TryParse
        /// </summary>
        /// <param name="s"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private static bool atof(string s, out float result)
        {
            result = 0;
            if (s == null) return false;
            int len = s.Length;
            char ch;
            int i = 0;
            while (i < len)
            {
                ch = s[i];
                if (!Char.IsWhiteSpace(ch)) break;
                i++;
            }
            if (i == len) return false;  // w/s string
            int sign = 1;
            ch = s[i];
            if (ch == '+')
            {  // Leading '+'
                i++;
            }
            else if (ch == '-')
            {    // Or a leading '-'
                sign = -1;
                i++;
            }
            bool valid = false;
            float d = 0;
            while (i < len)
            {    // Get whole part
                ch = s[i];
                if (ch == 0)
                {      // String includes Char(0), so treat it like
                    i = len;    // end of string.
                    continue;
                }
                if (ch < '0' || ch > '9')
                    break;
                try
                {
                    // The sign is applied per digit, so d builds negative values directly: "-12"
                    // gives -1, then -12.
                    d = checked(d * 10 + (ch - '0') * sign);
                    valid = true;
                }
                catch (OverflowException)
                {
                    return false;
                }
                i++;
            }
            if (i == len)
            {
                if (!valid) return false;
                result = d;
                return true;
            }
            // Any other character stays in place and fails the fraction loop, so "12x" returns
            // false.
            if (s[i] == '.') i++;
            float precision = 1.0f;
            while (i < len)
            {    // Get fragment
                ch = s[i];
                if (ch < '0' || ch > '9') return false;
                try
                {
                    // Fraction digits join d and precision counts them: "-12.5" gives d=-125 and
                    // precision 10, so the result is -12.5.
                    d = checked(d * 10 + (ch - '0') * sign);
                    precision *= 10.0f;
                    valid = true;
                }
                catch (OverflowException)
                {
                    return false;
                }
                i++;
            }
            if (!valid) return false;
            result = d / precision;
            return true;
        }
        #endregion

        #region public methods
        public static bool TryParse(string s, out float result)
        {
            return atof(s, out result);
        }

        /// <summary>
        /// Checks to see if 2 floats are nearly equal to one another
        /// </summary>
        /// <param name="a">First value.</param>
        /// <param name="b">Second value.</param>
        /// <param name="epsilon">How close they have to be to be considered equal.</param>
        /// <returns>A boolean value.</returns>
        public static bool nearlyEqual(float a, float b, float epsilon)
        {
            // With a or b zero the tolerance is absolute, epsilon squared: epsilon 0.01 allows a
            // diff under 0.0001.
            float absA = Math.Abs(a);
            float absB = Math.Abs(b);
            float diff = Math.Abs(a - b);
            // relative error
            if (a * b == 0)
            {
                // a or b or both are zero
                // relative error is not meaningful here
                return diff < (epsilon * epsilon);
            }
            else
            {
                // Relative difference: a=100 and b=101 give 1/201 ≈ 0.005, which counts as equal
                // under epsilon 0.01.
                return diff / (absA + absB) < epsilon;
            }
        }
        #endregion
    }
}
