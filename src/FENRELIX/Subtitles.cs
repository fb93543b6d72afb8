/*
 * Loads subtitle text keyed by ID from per-language CSV files and shows one subtitle at a time as
 * a text animation. displaySubtitle replaces the current subtitle, first handing a still-running
 * one to hideSubtitle. hideSubtitle turns it into a fade-out held in m_prevSubtitle, so at most
 * two animations exist: an outgoing one and the current one. update must run each frame to advance
 * both and dispose whichever has died. draw renders the outgoing one first so the new one lies on
 * top.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Things;
using FENRELIX.IO.Csv;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    public static class Subtitles
    {
        private static Tweakable<float> m_subtitleFadeIn = 0.25f;
        private static Tweakable<float> m_subtitleFadeOut = 0.25f;

        public static Tweakable<float> SubtitleFadeIn
        {
            get { return m_subtitleFadeIn; }
            // Negative values clamp to zero; e.g. -0.5 is stored as 0.
            set { m_subtitleFadeIn = MathHelper.Max(0, value); }
        }

        public static Tweakable<float> SubtitleFadeOut
        {
            get { return m_subtitleFadeOut; }
            set { m_subtitleFadeOut = MathHelper.Max(0, value); }
        }

        private const int DEFAULT_CAPACITY = 1024;

        private static readonly string ID_HEADER = "ID";
        private static readonly string LINE_HEADER = "Line";

        private const string SUBTITLE_BACKDROP = "GUI\\HUD\\Subtitle_shadow";

        /// <summary>
        /// Maps ID to line text; a later load overwrites an earlier entry with the same ID.
        /// </summary>
        private static Dictionary<string, string> s_lines = new Dictionary<string, string>(2100);
        
        private static TextAnimation m_subtitle = null;
        private static TextAnimation m_prevSubtitle = null;
        
        private static readonly Vector2 SUBTITLE_DISPLAY_LOCATION = new Vector2(GUIConstants.NATIVE_CENTER_X, 888);
        private static readonly Vector2 SUPERTITLE_DISPLAY_LOCATION = new Vector2(GUIConstants.NATIVE_CENTER_X, GUIConstants.NATIVE_TITLE_SAFE_AREA.Top);
        
        public static void init(string root, string lang)
        {
            // Only *.csv files directly inside root/lang are read. GetFiles promises no order, so
            // when an ID repeats across files, which file's line wins is not fixed.
            root = Path.Combine(root, lang);

            foreach (string file in Directory.GetFiles(root, "*.csv"))
            {
                load(file);
            }
        }

        public static void load(string filePath)
        {
            using (CsvReader csv = new CsvReader(new StreamReader(filePath, Encoding.UTF8), true))
            {
                // Short rows yield null fields, which the check below treats as missing.
                csv.MissingFieldAction = MissingFieldAction.ReplaceByNull;
                csv.SkipEmptyLines = true;

                int fieldCount = csv.FieldCount;
                string[] headers = csv.GetFieldHeaders();

                while (csv.ReadNextRecord())
                {
                    string id = null;
                    string line = null;

                    for (int i = 0; i < fieldCount; i++)
                    {
                        // Headers are matched by exact, case-sensitive comparison, and any other
                        // column is ignored.
                        if (headers[i] == ID_HEADER)
                        {
                            id = csv[i];
                        }
                        else if (headers[i] == LINE_HEADER)
                        {
                            line = csv[i];
                        }
                    }

                    // Rows lacking either an ID or a Line value are skipped.
                    if (id != null && line != null)
                    {
                        s_lines[id] = line;
                    }
                }
            }
        }

        public static string getLine(string id)
        {
            string line;
            // Returns null for an unknown ID. A null id makes TryGetValue throw.
            s_lines.TryGetValue(id, out line);
            return line;
        }

        public static void reset()
        {
            m_subtitle = null;
            m_prevSubtitle = null;
        }

        public static void update(GameTime gameTime)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // A dead animation is disposed and cleared, so draw skips it from then on.
            if (m_subtitle != null && m_subtitle.update(deltaTime) == LifeStatus.DEAD)
            {
                m_subtitle.Dispose();
                m_subtitle = null;
            }

            if (m_prevSubtitle != null && m_prevSubtitle.update(deltaTime) == LifeStatus.DEAD)
            {
                m_prevSubtitle.Dispose();
                m_prevSubtitle = null;
            }
        }

        public static void draw(SpriteBatch spriteBatch)
        {
            // The outgoing subtitle is drawn first so the current one covers it.
            if (m_prevSubtitle != null)
            {
                m_prevSubtitle.Draw(spriteBatch);
            }

            if (m_subtitle != null)
            {
                m_subtitle.Draw(spriteBatch);
            }
        }

        private static void scaleForResolution(TextAnimation subtitle)
        {
            if (subtitle == null)
            {
                return;
            }

            Vector2 lineDisplayLocation = SUBTITLE_DISPLAY_LOCATION;
            // Recomputes the native position, flushed to the bottom, for the current resolution;
            // onResize applies this to both live subtitles.
            Vector2 resizedLocation = GUIComponent.getScaledLocation(lineDisplayLocation.X, lineDisplayLocation.Y, GUIComponent.Flush.BOTTOM);
            subtitle.Text.setLocation(resizedLocation);
        }

        public static void onResize()
        {
            scaleForResolution(m_subtitle);
            scaleForResolution(m_prevSubtitle);
        }

        public static void displaySubtitle(string text)
        {
            // A running subtitle is faded out rather than cut off. One that has already finished
            // is simply replaced.
            if (m_subtitle != null && !m_subtitle.isFinished())
            {
                hideSubtitle();
            }

            Vector2 lineDisplayLocation = SUBTITLE_DISPLAY_LOCATION;
            m_subtitle = AnimationManager.createSubtitle(GUIComponent.getScaledLocation(lineDisplayLocation.X, lineDisplayLocation.Y, GUIComponent.Flush.BOTTOM));
            SpriteFont font = AssetManager.getFont(Fonts.SUBTITLES);

            GUIComponentTextBox textBox = m_subtitle.Text as GUIComponentTextBox;
            textBox.setScale(1);
            textBox.WaitTime = TimeSpan.FromSeconds(4);
            textBox.setJustification(Justification.CENTER);
            textBox.setTextJustification(Justification.CENTER);
            // The box is half the screen wide and 2.5 font lines tall at the current scale; e.g.
            // LineSpacing 40 at scale 1.5 gives 150 pixels.
            textBox.setSize(GUIConstants.SCREEN_WIDTH / 2, (int)(font.LineSpacing * 2.5f * GUIConstants.getResolutionScale()));
            textBox.DrawBorder = false;
            textBox.Loop = false;
            textBox.BackgroundTexture = SUBTITLE_BACKDROP;

            m_subtitle.setText(text);
            m_subtitle.setFont(Fonts.SUBTITLES);
            m_subtitle.setColor(Color.White);
            m_subtitle.setOutlineColor(Color.Black);
            m_subtitle.setJustification(Justification.CENTER);
            m_subtitle.useScreenLocation();
            // The maximum duration keeps the subtitle up until hideSubtitle or a newer
            // displaySubtitle ends it.
            m_subtitle.setDuration(float.MaxValue);
            m_subtitle.setFadeInDuration(SubtitleFadeIn);
            m_subtitle.setIsMenuAnimation();
        }

        public static void hideSubtitle()
        {
            if (m_subtitle == null)
            {
                return;
            }

            if (!m_subtitle.isFinished())
            {
                // Zeroing the hold and fade-in before restart leaves the fade-out as its only
                // timed phase.
                m_subtitle.setDuration(0);
                m_subtitle.setFadeInDuration(0);
                m_subtitle.setFadeOutDuration(SubtitleFadeOut);

                m_subtitle.restart();

                // Any older outgoing subtitle is disposed, so only one fades at a time.
                if (m_prevSubtitle != null)
                {
                    m_prevSubtitle.Dispose();
                }

                m_prevSubtitle = m_subtitle;
            }

            // Cleared even when the subtitle had already finished, so the next displaySubtitle
            // starts fresh.
            m_subtitle = null;
        }
    }
}
