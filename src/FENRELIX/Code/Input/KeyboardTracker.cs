/*
 * Captures the XNA keyboard once per Update into an array indexed by Keys value. It exposes
 * modifier state and the raw array, and offers static translation from a key and its shift,
 * caps-lock and num-lock states to a character. The array is sized in the constructor from the
 * largest Keys value, so any pressed key can be stored by casting it to int. Update replaces the
 * array instead of editing it, so an array read earlier through KeyStates keeps that earlier
 * frame's states.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Input
{
    public class KeyboardTracker
    {
        /// <summary>
        /// Shared by all instances and set once by the static constructor.
        /// </summary>
        private static TimeSpan keyDelayTime;
        private static TimeSpan keyRepeatTime;

        private KeyState[] keyStates;

        private Keys lastPressedKey = Keys.None;
        private int repeatSignal = 0;

        private bool capsLock = false;
        private bool numLock = false;

        #region InputInterface
        public bool AltDown { get { return this.keyStates[(int)Keys.LeftAlt] == KeyState.Down || this.keyStates[(int)Keys.RightAlt] == KeyState.Down; } }
        public bool CtrlDown { get { return this.keyStates[(int)Keys.LeftControl] == KeyState.Down || this.keyStates[(int)Keys.RightControl] == KeyState.Down; } }
        public bool ShiftDown { get { return this.keyStates[(int)Keys.LeftShift] == KeyState.Down || this.keyStates[(int)Keys.RightShift] == KeyState.Down; } }
        public bool CapsLock { get { return this.capsLock; } }
        public bool NumLock { get { return this.numLock; } }
        public KeyState[] KeyStates { get { return this.keyStates; } }
        public Keys LastPressedKey { get { return this.lastPressedKey; } }
        public int RepeatSignal { get { return this.repeatSignal; } }
        #endregion

        static KeyboardTracker()
        {
            // With both magnitudes at 5, the delay is 250 + 250*5 = 1500 ms. The repeat is 33 +
            // 367*26/31, where integer division gives 9542/31 = 307, so 340 ms. A repeat magnitude
            // of 0 would give 400 ms and 31 would give 33 ms.
            int delayTimeMagnitude = 5;
            int repeatTimeMagnitude = 5;
            keyDelayTime = new TimeSpan(0, 0, 0, 0, 250 + (250 * delayTimeMagnitude));
            keyRepeatTime = new TimeSpan(0, 0, 0, 0, 33 + (367 * (31 - repeatTimeMagnitude) / 31));
        }

        public KeyboardTracker()
        {
            // Sized to the largest enum value plus one, so gaps in the Keys numbering do not
            // matter.
            int size = 0;
            foreach (Keys key in Enum.GetValues(typeof(Keys)))
                size = Math.Max(size, (int)key + 1);
            this.keyStates = new KeyState[size];
        }

        public void Update(GameTime gameTime)
        {
            // A fresh array starts every key at KeyState.Up, the enum's default, so keys released
            // since the last frame need no explicit clearing.
            KeyState[] newKeyStates = new KeyState[this.keyStates.Length];

            KeyboardState kbState = Microsoft.Xna.Framework.Input.Keyboard.GetState();
            // These reflect whether Caps Lock and Num Lock are held down this frame, as reported
            // by IsKeyDown.
            this.capsLock = kbState.IsKeyDown(Keys.CapsLock);
            this.numLock = kbState.IsKeyDown(Keys.NumLock);
            Microsoft.Xna.Framework.Input.Keys[] pressed = kbState.GetPressedKeys();
            for (int num = 0; num < pressed.Length; num++)
            {
                newKeyStates[(int)pressed[num]] = KeyState.Down;
            }
            this.keyStates = newKeyStates;
            // Reset on every Update.
            this.repeatSignal = 0;
        }
        /// <summary>
        /// Returns '\0' for any key with no printable character. Shifted number-row keys give
        /// US-style symbols, such as Shift+2 giving '@'.
        /// </summary>
        public static char TranslateChar(Keys key, bool shift, bool capsLock, bool numLock)
        {
            switch (key)
            {
                case Keys.A: return TranslateAlphabetic('a', shift, capsLock);
                case Keys.B: return TranslateAlphabetic('b', shift, capsLock);
                case Keys.C: return TranslateAlphabetic('c', shift, capsLock);
                case Keys.D: return TranslateAlphabetic('d', shift, capsLock);
                case Keys.E: return TranslateAlphabetic('e', shift, capsLock);
                case Keys.F: return TranslateAlphabetic('f', shift, capsLock);
                case Keys.G: return TranslateAlphabetic('g', shift, capsLock);
                case Keys.H: return TranslateAlphabetic('h', shift, capsLock);
                case Keys.I: return TranslateAlphabetic('i', shift, capsLock);
                case Keys.J: return TranslateAlphabetic('j', shift, capsLock);
                case Keys.K: return TranslateAlphabetic('k', shift, capsLock);
                case Keys.L: return TranslateAlphabetic('l', shift, capsLock);
                case Keys.M: return TranslateAlphabetic('m', shift, capsLock);
                case Keys.N: return TranslateAlphabetic('n', shift, capsLock);
                case Keys.O: return TranslateAlphabetic('o', shift, capsLock);
                case Keys.P: return TranslateAlphabetic('p', shift, capsLock);
                case Keys.Q: return TranslateAlphabetic('q', shift, capsLock);
                case Keys.R: return TranslateAlphabetic('r', shift, capsLock);
                case Keys.S: return TranslateAlphabetic('s', shift, capsLock);
                case Keys.T: return TranslateAlphabetic('t', shift, capsLock);
                case Keys.U: return TranslateAlphabetic('u', shift, capsLock);
                case Keys.V: return TranslateAlphabetic('v', shift, capsLock);
                case Keys.W: return TranslateAlphabetic('w', shift, capsLock);
                case Keys.X: return TranslateAlphabetic('x', shift, capsLock);
                case Keys.Y: return TranslateAlphabetic('y', shift, capsLock);
                case Keys.Z: return TranslateAlphabetic('z', shift, capsLock);

                case Keys.D0: return shift ? ')' : '0';
                case Keys.D1: return shift ? '!' : '1';
                case Keys.D2: return shift ? '@' : '2';
                case Keys.D3: return shift ? '#' : '3';
                case Keys.D4: return shift ? '$' : '4';
                case Keys.D5: return shift ? '%' : '5';
                case Keys.D6: return shift ? '^' : '6';
                case Keys.D7: return shift ? '&' : '7';
                case Keys.D8: return shift ? '*' : '8';
                case Keys.D9: return shift ? '(' : '9';
                case Keys.Add: return '+';
                case Keys.Divide: return '/';
                case Keys.Multiply: return '*';
                case Keys.Subtract: return '-';
                case Keys.Space: return ' ';
                case Keys.Tab: return '\t';

                // Keypad digits and the decimal point produce characters only when num lock is on
                // and shift is not held; otherwise they return '\0'.
                case Keys.Decimal: return (numLock && !shift) ? '.' : '\0';
                case Keys.NumPad0: return (numLock && !shift) ? '0' : '\0';
                case Keys.NumPad1: return (numLock && !shift) ? '1' : '\0';
                case Keys.NumPad2: return (numLock && !shift) ? '2' : '\0';
                case Keys.NumPad3: return (numLock && !shift) ? '3' : '\0';
                case Keys.NumPad4: return (numLock && !shift) ? '4' : '\0';
                case Keys.NumPad5: return (numLock && !shift) ? '5' : '\0';
                case Keys.NumPad6: return (numLock && !shift) ? '6' : '\0';
                case Keys.NumPad7: return (numLock && !shift) ? '7' : '\0';
                case Keys.NumPad8: return (numLock && !shift) ? '8' : '\0';
                case Keys.NumPad9: return (numLock && !shift) ? '9' : '\0';

                // OemBackslash and OemPipe map to the same pair of characters.
                case Keys.OemBackslash: return shift ? '|' : '\\';
                case Keys.OemCloseBrackets: return shift ? '}' : ']';
                case Keys.OemComma: return shift ? '<' : ',';
                case Keys.OemMinus: return shift ? '_' : '-';
                case Keys.OemOpenBrackets: return shift ? '{' : '[';
                case Keys.OemPeriod: return shift ? '>' : '.';
                case Keys.OemPipe: return shift ? '|' : '\\';
                case Keys.OemPlus: return shift ? '+' : '=';
                case Keys.OemQuestion: return shift ? '?' : '/';
                case Keys.OemQuotes: return shift ? '"' : '\'';
                case Keys.OemSemicolon: return shift ? ':' : ';';
                case Keys.OemTilde: return shift ? '~' : '`';
                default: return '\0';
            }
        }
        /// <summary>
        /// Uppercases only when exactly one of shift and caps lock is active: 'a' with both active
        /// stays 'a', and with only one active it becomes 'A'.
        /// </summary>
        public static char TranslateAlphabetic(char baseChar, bool shift, bool capsLock)
        {
            if (capsLock == shift)
                return baseChar;

            return char.ToUpper(baseChar);
        }
    }
}
