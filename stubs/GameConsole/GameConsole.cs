// Stands in for the outside drop-down game console (not available): opens on a key, takes a typed line, runs the bound command, shows the log.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.GUI;

namespace FENRELIX
{
    public class GameConsole : DrawableGameComponent, IGameConsole
    {
        private const int MAX_LINES = 200;
        private const int SHOWN_LINES = 12;

        private Dictionary<string, ConsoleCommandHandler> m_commands = new Dictionary<string, ConsoleCommandHandler>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<uint, Color> m_levelColors = new Dictionary<uint, Color>();
        private List<KeyValuePair<string, Color>> m_lines = new List<KeyValuePair<string, Color>>();
        private string m_input = "";
        private Keys m_closeKey;
        private KeyboardState m_previousKeyboard;
        private GameTime m_gameTime = new GameTime();
        private SpriteBatch m_spriteBatch;
        private SpriteFont m_font;
        private Texture2D m_blank;
        private HashSet<char> m_fontCharacters;

        public bool IsOpen { get; private set; }

        public GameConsole(Game game)
            : base(game)
        {
            DrawOrder = int.MaxValue;
            game.Window.TextInput += onTextInput;
        }

        public void Open(Keys closeKey)
        {
            m_closeKey = closeKey;
            m_input = "";
            m_previousKeyboard = Keyboard.GetState();
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        public void Log(string message, ConsoleMessageLevel level)
        {
            Color color;
            if (!m_levelColors.TryGetValue((uint)level, out color))
            {
                color = Color.White;
            }

            foreach (string line in message.TrimEnd('\n').Split('\n'))
            {
                m_lines.Add(new KeyValuePair<string, Color>(line, color));
            }
            if (m_lines.Count > MAX_LINES)
            {
                m_lines.RemoveRange(0, m_lines.Count - MAX_LINES);
            }
        }

        public void SetLogLevelCustomColor(uint level, Color color)
        {
            m_levelColors[level] = color;
        }

        public void BindCommandHandler(string command, ConsoleCommandHandler handler)
        {
            m_commands[command] = handler;
        }

        // Typed characters: backspace removes one, enter runs the line, other control characters are dropped.
        public void onTextInput(object sender, TextInputEventArgs e)
        {
            if (!IsOpen || e.Key == m_closeKey)
            {
                return;
            }

            if (e.Character == '\b')
            {
                if (m_input.Length > 0)
                {
                    m_input = m_input.Substring(0, m_input.Length - 1);
                }
            }
            else if (e.Character == '\r' || e.Character == '\n')
            {
                string line = m_input;
                m_input = "";
                execute(line);
            }
            else if (!char.IsControl(e.Character))
            {
                m_input += e.Character;
            }
        }

        // The first word names the command, the rest are its arguments.
        public void execute(string line)
        {
            string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }

            m_lines.Add(new KeyValuePair<string, Color>("> " + line, Color.LightGray));

            ConsoleCommandHandler handler;
            if (!m_commands.TryGetValue(words[0], out handler))
            {
                Log("Unknown command: " + words[0], ConsoleMessageLevel.DEBUG);
                return;
            }

            string[] args = new string[words.Length - 1];
            Array.Copy(words, 1, args, 0, args.Length);
            try
            {
                handler(this, m_gameTime, args);
            }
            catch (Exception e)
            {
                Log(words[0] + " failed: " + e.Message, ConsoleMessageLevel.DEBUG);
            }
        }

        public override void Update(GameTime gameTime)
        {
            m_gameTime = gameTime;

            KeyboardState keyboard = Keyboard.GetState();
            if (IsOpen && keyboard.IsKeyDown(m_closeKey) && m_previousKeyboard.IsKeyUp(m_closeKey))
            {
                Close();
            }
            m_previousKeyboard = keyboard;

            base.Update(gameTime);
        }

        protected override void LoadContent()
        {
            m_spriteBatch = new SpriteBatch(GraphicsDevice);
            m_font = AssetManager.getFont(Fonts.DEBUG);
            m_fontCharacters = m_font == null ? null : new HashSet<char>(m_font.Characters);
            m_blank = new Texture2D(GraphicsDevice, 1, 1);
            m_blank.SetData(new Color[] { Color.White });
            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            if (!IsOpen || m_font == null)
            {
                return;
            }

            Viewport viewport = GraphicsDevice.Viewport;
            int lineHeight = m_font.LineSpacing;
            int height = lineHeight * (SHOWN_LINES + 1) + 16;

            m_spriteBatch.Begin();
            m_spriteBatch.Draw(m_blank, new Rectangle(0, 0, viewport.Width, height), new Color(0, 0, 0, 200));

            Vector2 position = new Vector2(8, 8);
            for (int i = Math.Max(0, m_lines.Count - SHOWN_LINES); i < m_lines.Count; i++)
            {
                m_spriteBatch.DrawString(m_font, printable(m_lines[i].Key), position, m_lines[i].Value);
                position.Y += lineHeight;
            }
            position.Y = 8 + lineHeight * SHOWN_LINES;
            m_spriteBatch.DrawString(m_font, printable("> " + m_input + "_"), position, Color.Yellow);
            m_spriteBatch.End();

            base.Draw(gameTime);
        }

        // The font draws only the characters it holds.
        private string printable(string text)
        {
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (!m_fontCharacters.Contains(chars[i]))
                {
                    chars[i] = '?';
                }
            }
            return new string(chars);
        }
    }
}
