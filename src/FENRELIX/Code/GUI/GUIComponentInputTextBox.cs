/*
 * Implements a keyboard text field drawn as a bordered box with its text. A click gives it focus,
 * and a click while it already has focus empties the text. While focused, onKeyPress adds a
 * character for each newly pressed key until m_maxChars is reached, with backspace always allowed.
 * getChar and TranslateAlphabetic map letter, digit and space keys to characters and ignore the
 * rest. Draw colours the border by focus state and places the text according to justification.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI.Input;

namespace FENRELIX.Code.GUI
{
    /*
     * This represents a box a user may type text into
     */
    public class GUIComponentInputTextBox : GUIComponent
    {
        private SpriteFont m_font;

        /// <summary>
        /// Gives the field its border and its hit area; contains and the centring in Draw both use
        /// its size.
        /// </summary>
        private GUIComponentBox m_backing;

        /// <summary>
        /// Can be null after clear; onKeyPress turns null back into an empty string and Draw skips
        /// drawing it.
        /// </summary>
        private String m_text = "";

        /// <summary>
        /// Limits typed characters only; setText can store a longer string, and backspace still
        /// works past the limit.
        /// </summary>
        private uint m_maxChars = 32;

        private Color m_textColor = Color.White;

        private bool m_drawBorder = true;

        public GUIComponentInputTextBox(Vector2 location)
            : base(location)
        {
            m_font = AssetManager.getFont(Fonts.MENU);
            m_backing = new GUIComponentBox(location);
            m_backing.setColors(Color.Red, Color.Black);
        }

        public void setSize(int width, int height)
        {
            m_backing.setSize(width, height);
        }

        public void setMaxChars(uint maxChars)
        {
            m_maxChars = maxChars;
        }

        /// <summary>
        /// Sets the field directly rather than through the base, and passes the same justification
        /// to the box so text and border line up.
        /// </summary>
        public override void setJustification(Justification justification)
        {
            m_justification = justification;
            m_backing.setJustification(justification);
        }

        public override void clear()
        {
            base.clear();
            m_text = null;
        }

        /// <summary>
        /// Focus is checked before focus() is called, so the first click only focuses and a later
        /// click while focused empties the text.
        /// </summary>
        public override void onClicked(PlayerIndex playerIndex)
        {
            if (m_hasFocus)
            {
                m_text = "";
            }
            focus();
        }

        public override bool contains(Vector2 location)
        {
            return m_backing.contains(location);
        }

        /// <summary>
        /// Looks at every key currently held but acts only on fresh presses, so a held key adds a
        /// single character. Example with a limit of 3 and text "abc": pressing D adds nothing,
        /// pressing Back gives "ab".
        /// </summary>
        public override void onKeyPress(InputHandler input)
        {
            if (!m_hasFocus)
                return;

            if (m_text == null)
                m_text = "";

            foreach (Keys key in input.getPressedKeys())
            {
                if (input.wasKeyPressed(key))
                {
                    if (key == Keys.Back)
                    {
                        if (m_text.Length > 0)
                            m_text = m_text.Remove(m_text.Length - 1, 1);
                    }
                    else if (m_text.Length < m_maxChars)
                    {
                        if (key == Keys.Space)
                        {
                            m_text = m_text.Insert(m_text.Length, " ");
                        }
                        else
                        {
                            char c = getChar(key, input.isShiftDown());
                            // A null character marks a key with no mapping, such as punctuation,
                            // which is ignored.
                            if (c != '\0')
                            {
                                m_text = m_text + c;
                            }
                        }
                    }
                }
            }
        }

        public String getText()
        {
            return m_text;
        }

        public void setText(String text)
        {
            m_text = text;
        }

        public void setTextColor(Color color)
        {
            m_textColor = color;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (m_drawBorder)
            {
                // Border colours are reapplied every frame so the box follows focus changes at
                // once.
                if (m_hasFocus)
                {
                    m_backing.setColors(Color.Blue, Color.Black);
                }
                else
                {
                    m_backing.setColors(Color.Red, Color.Black);
                }
                m_backing.Draw(spriteBatch);
            }

            Vector2 charPos = new Vector2(m_location.X, m_location.Y);

            // Centred text starts half the box width left of m_location; left-justified text is
            // indented 10 pixels; other justifications start at m_location.
            if (m_justification == Justification.CENTER)
            {
                charPos.X -= m_backing.getWidth() / 2;
            }
            else if (m_justification == Justification.LEFT)
            {
                charPos.X += 10;
            }

            if (m_text != null)
            {
                spriteBatch.DrawString(m_font, m_text, charPos, m_textColor);
            }
        }

        /// <summary>
        /// Letters follow shift alone because capsLock is fixed to false here; the digit row gives
        /// the digit unshifted and a symbol with shift. Any other key returns the null character.
        /// </summary>
        private char getChar(Keys key, bool shift)
        {
            bool capsLock = false;
            switch (key)
            {
                case Keys.A:
                    return TranslateAlphabetic('a', shift, capsLock);
                case Keys.B:
                    return TranslateAlphabetic('b', shift, capsLock);
                case Keys.C:
                    return TranslateAlphabetic('c', shift, capsLock);
                case Keys.D:
                    return TranslateAlphabetic('d', shift, capsLock);
                case Keys.E:
                    return TranslateAlphabetic('e', shift, capsLock);
                case Keys.F:
                    return TranslateAlphabetic('f', shift, capsLock);
                case Keys.G:
                    return TranslateAlphabetic('g', shift, capsLock);
                case Keys.H:
                    return TranslateAlphabetic('h', shift, capsLock);
                case Keys.I:
                    return TranslateAlphabetic('i', shift, capsLock);
                case Keys.J:
                    return TranslateAlphabetic('j', shift, capsLock);
                case Keys.K:
                    return TranslateAlphabetic('k', shift, capsLock);
                case Keys.L:
                    return TranslateAlphabetic('l', shift, capsLock);
                case Keys.M:
                    return TranslateAlphabetic('m', shift, capsLock);
                case Keys.N:
                    return TranslateAlphabetic('n', shift, capsLock);
                case Keys.O:
                    return TranslateAlphabetic('o', shift, capsLock);
                case Keys.P:
                    return TranslateAlphabetic('p', shift, capsLock);
                case Keys.Q:
                    return TranslateAlphabetic('q', shift, capsLock);
                case Keys.R:
                    return TranslateAlphabetic('r', shift, capsLock);
                case Keys.S:
                    return TranslateAlphabetic('s', shift, capsLock);
                case Keys.T:
                    return TranslateAlphabetic('t', shift, capsLock);
                case Keys.U:
                    return TranslateAlphabetic('u', shift, capsLock);
                case Keys.V:
                    return TranslateAlphabetic('v', shift, capsLock);
                case Keys.W:
                    return TranslateAlphabetic('w', shift, capsLock);
                case Keys.X:
                    return TranslateAlphabetic('x', shift, capsLock);
                case Keys.Y:
                    return TranslateAlphabetic('y', shift, capsLock);
                case Keys.Z:
                    return TranslateAlphabetic('z', shift, capsLock);
                case Keys.D0:
                    return (!shift) ? '0' : ')';
                case Keys.D1:
                    return (!shift) ? '1' : '!';
                case Keys.D2:
                    return (!shift) ? '2' : '@';
                case Keys.D3:
                    return (!shift) ? '3' : '#';
                case Keys.D4:
                    return (!shift) ? '4' : '$';
                case Keys.D5:
                    return (!shift) ? '5' : '%';
                case Keys.D6:
                    return (!shift) ? '6' : '^';
                case Keys.D7:
                    return (!shift) ? '7' : '&';
                case Keys.D8:
                    return (!shift) ? '8' : '*';
                case Keys.D9:
                    return (!shift) ? '9' : '(';
            }

            return '\0';
        }

        /// <summary>
        /// Returns uppercase when exactly one of shift and caps lock is on: shift alone gives 'A',
        /// both on give 'a'.
        /// </summary>
        private static char TranslateAlphabetic(char baseChar, bool shift, bool capsLock)
        {
            if (!(capsLock ^ shift))
            {
                return baseChar;
            }
            return Char.ToUpper(baseChar);
        }
    }
}
