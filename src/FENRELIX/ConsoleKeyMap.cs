#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using KeyModifier = FENRELIX.Debug.KeyModifier;
#endregion

namespace FENRELIX
{
    //NOTE: THIS IS US BASED!
    /// <summary>
    /// This is a simple key map for the debug console. The XNA framework
    /// doesn't define a method that lets us handle text input the way a
    /// normal text widget would, so we have to figure it out and create
    /// every key combo manually. 
    /// </summary>
    public static class ConsoleKeyMap
    {
        /// <summary>
        /// A nested dictionary that uses Keys and KeyModifier states to
        /// lookup typed characters.
        /// </summary>
        private static Dictionary<Keys, Dictionary<KeyModifier, char>> mMap;

        static ConsoleKeyMap()
        {
            // Keys get only None and Shift entries here. Control or ControlShift lookups find no
            // character until SetCharacter adds one.
            mMap = new Dictionary<Keys, Dictionary<KeyModifier, char>>();

            mMap[Keys.Space] = new Dictionary<KeyModifier, char>();
            mMap[Keys.Space][KeyModifier.None] = ' ';

            char[] upper = { '!', '@', '#', '$', '%', '^', '&', '*', '(', ')' };
            for (char i = '0'; i <= '9'; i++)
            {
                // Casting the char works because the XNA Keys values for D0-D9 and A-Z equal the
                // ASCII codes of '0'-'9' and 'A'-'Z'.
                mMap[(Keys)i] = new Dictionary<KeyModifier, char>();
                mMap[(Keys)i][KeyModifier.None] = i;
                // Shifted digits follow the US top row, indexed by digit: '1' - '0' = 1 gives '!',
                // and '0' gives ')'.
                mMap[(Keys)i][KeyModifier.Shift] = upper[i - '0'];
            }
            for (char i = 'A'; i <= 'Z'; i++)
            {
                mMap[(Keys)i] = new Dictionary<KeyModifier, char>();
                // Adding 0x20 gives the lowercase letter: 'A' (0x41) becomes 'a' (0x61).
                mMap[(Keys)i][KeyModifier.None] = (char)(i + 0x20);
                mMap[(Keys)i][KeyModifier.Shift] = i;
            }
            mMap[Keys.OemPipe] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemPipe][KeyModifier.None] = '\\';
            mMap[Keys.OemPipe][KeyModifier.Shift] = '|';

            mMap[Keys.OemOpenBrackets] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemOpenBrackets][KeyModifier.None] = '[';
            mMap[Keys.OemOpenBrackets][KeyModifier.Shift] = '{';

            mMap[Keys.OemCloseBrackets] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemCloseBrackets][KeyModifier.None] = ']';
            mMap[Keys.OemCloseBrackets][KeyModifier.Shift] = '}';

            mMap[Keys.OemComma] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemComma][KeyModifier.None] = ',';
            mMap[Keys.OemComma][KeyModifier.Shift] = '<';

            mMap[Keys.OemPeriod] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemPeriod][KeyModifier.None] = '.';
            mMap[Keys.OemPeriod][KeyModifier.Shift] = '>';

            mMap[Keys.OemSemicolon] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemSemicolon][KeyModifier.None] = ';';
            mMap[Keys.OemSemicolon][KeyModifier.Shift] = ':';

            mMap[Keys.OemQuestion] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemQuestion][KeyModifier.None] = '/';
            mMap[Keys.OemQuestion][KeyModifier.Shift] = '?';

            mMap[Keys.OemQuotes] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemQuotes][KeyModifier.None] = '\'';
            mMap[Keys.OemQuotes][KeyModifier.Shift] = '"';

            mMap[Keys.OemMinus] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemMinus][KeyModifier.None] = '-';
            mMap[Keys.OemMinus][KeyModifier.Shift] = '_';

            mMap[Keys.OemPlus] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemPlus][KeyModifier.None] = '=';
            mMap[Keys.OemPlus][KeyModifier.Shift] = '+';
        }

        /// <summary>
        /// Gets the character produced by pressing a key when
        /// a modifier key (if any) is in a given state.
        /// </summary>
        /// <param name="key">The key that was pressed.</param>
        /// <param name="mod">The current state of the
        /// modifier keys.</param>
        /// <param name="ch">The found character.</param>
        /// <returns>True if the input combination has a meaning,
        /// false otherwise.</returns>
        public static bool GetCharacter(Keys key, KeyModifier mod, ref char ch)
        {
            // On a false return ch keeps whatever value the caller passed in.
            if (!mMap.ContainsKey(key))
            {
                return false;
            }
            if (!mMap[key].ContainsKey(mod))
            {
                return false;
            }
            ch = mMap[key][mod];
            return true;
        }

        /// <summary>
        /// Creates a meaning for an input combination.
        /// </summary>
        /// <param name="key">The key being pressed.</param>
        /// <param name="mod">The state of the modifier keys.</param>
        /// <param name="ch">The meaning of the given input
        /// combination.</param>
        public static void SetCharacter(Keys key, KeyModifier mod, char ch)
        {
            if (!mMap.ContainsKey(key))
            {
                mMap.Add(key, new Dictionary<KeyModifier, char>());
            }
            // Overwrites any existing character for the same key and modifier.
            mMap[key][mod] = ch;
        }

        /// <summary>
        /// Removes the meaning of an input combination.
        /// </summary>
        /// <param name="key">The key being pressed.</param>
        /// <param name="mod">The modifier keys being
        /// pressed.</param>
        /// <returns>The meaning of the combination if
        /// it had one, '\0' otherwise.</returns>
        public static char UnsetCharacter(Keys key, KeyModifier mod)
        {
            if (!mMap.ContainsKey(key))
            {
                return '\0';
            }
            if (!mMap[key].ContainsKey(mod))
            {
                return '\0';
            }
            // A combination mapped to '\0' cannot be told apart from an unmapped one by this
            // return value.
            char ch = mMap[key][mod];
            mMap[key].Remove(mod);
            // Removing a key whose last modifier is gone keeps the outer map free of empty
            // entries.
            if (mMap[key].Count == 0)
            {
                mMap.Remove(key);
            }
            return ch;
        }

        /// <summary>
        /// Gets a list of all currently registered characters.
        /// </summary>
        public static List<char> GetRegisteredCharacters()
        {
            List<char> list = new List<char>();
            foreach (Keys key in mMap.Keys)
            {
                foreach (KeyModifier mod in mMap[key].Keys)
                {
                    // A character reachable by several combinations is listed once. Order follows
                    // dictionary enumeration.
                    if (!list.Contains(mMap[key][mod]))
                    {
                        list.Add(mMap[key][mod]);
                    }
                }
            }
            return list;
        }
    }
}
