/*
 * Helpers for whitespace-tolerant parsing: a prefix test that skips leading whitespace, and a
 * split on space, tab, CR and LF that drops empty pieces.
 */
using System;

namespace FENRELIX
{
    public static class StringExtensions
    {
        private static readonly char[] s_whitespace = new char[] { ' ', '\t', '\r', '\n' };

        public static bool StartsWithIgnoreWhitespace(this string text, string prefix)
        {
            int start = 0;
            while (start < text.Length && char.IsWhiteSpace(text[start]))
            {
                start++;
            }
            // "  #define" matches prefix "#def" after two spaces are skipped. The length check
            // rejects text whose remainder is shorter than the prefix. This test uses
            // char.IsWhiteSpace, which covers more characters than the four the split uses.
            return string.CompareOrdinal(text, start, prefix, 0, prefix.Length) == 0 && text.Length - start >= prefix.Length;
        }

        public static string[] SplitWhitespace(this string text)
        {
            return text.Split(s_whitespace, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
