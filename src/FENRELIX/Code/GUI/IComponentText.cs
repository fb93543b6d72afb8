/*
 * Lets callers drive either text widget the same way: text and number content, font, colours,
 * outline, justification, scale, fades and per-character fade timing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.GUI
{
    // A text widget a TextAnimation can drive: a single line (GUIComponentText) or a wrapped box (GUIComponentTextBox).
    public interface IComponentText : IComponent
    {
        float OutlineThickness { get; set; }
        float CharacterFadeTime { get; set; }
        float CharacterFadeInterval { get; set; }

        void clear();
        void setText(string text);
        void addText(string text);
        void setNumber(int number);
        void addNumber(int number);
        string getText();
        void setFont(string fontName);
        void setTextColor(Color color);
        void setOutlineColor(Color color);
        /// <summary>
        /// Justification resolves to GUIComponent.Justification through the global using in
        /// GUIComponent.cs.
        /// </summary>
        void setJustification(Justification justification);
        void centerVertically();
        void setScale(float scale);
        void fadeInOverDuration(float duration);
        void fadeOutOverDuration(float duration);
        void Draw(SpriteBatch spriteBatch);
    }
}
