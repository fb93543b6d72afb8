/*
 * Shows a vertical list of strings in fixed rows 20 pixels apart and 200 pixels wide, with the
 * selected row drawn in a second colour. A click turns the cursor's height below the top edge into
 * a row index, and the command receives that row's string as its value.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using FENRELIX.Code.GUI.Input;

/*
 * This represents a list of options which can be selected.
 */
namespace FENRELIX.Code.GUI
{
    public class GUIComponentListBox : GUIComponent
    {
        private const int ITEM_SPACING_Y = 20;
        private const int WIDTH = 200;

        public SpriteFont m_font;
        private List<String> m_items = new List<String>();
        /// <summary>
        /// Minus one means no row is selected, so Draw highlights none.
        /// </summary>
        private int m_selectionIndex = -1;

        public Color m_itemColor = Color.Cyan;
        public Color m_selectedItemColor = Color.Lime;

        public GUIComponentListBox(Vector2 location)
            : base(location)
        {
            m_font = AssetManager.getFont(Fonts.MENU);
        }

        public override void clear()
        {
            m_items.Clear();
        }

        public void addItem(String item)
        {
            m_items.Add(item);
        }

        public void setItemColor(Color color)
        {
            m_itemColor = color;
        }

        public void setSelectionIndex(int index)
        {
            m_selectionIndex = index;
        }

        /// <summary>
        /// With duplicates the last match wins; with no match the current selection is left
        /// unchanged.
        /// </summary>
        public void setSelectionValue(String value)
        {
            int index = 0;
            foreach (String item in m_items)
            {
                if (item == value)
                {
                    m_selectionIndex = index;
                }
                index++;
            }
        }

        public override void onClicked(PlayerIndex playerIndex)
        {
            // Integer division by the row spacing picks the row: cursor Y 145 with the list at Y
            // 100 gives 45 / 20 = 2, the third item.
            int newIndex = (int)(CursorManager.getCursor(playerIndex).getLocation().Y -
                    m_location.Y);
            m_selectionIndex = newIndex / ITEM_SPACING_Y;

            if (m_command != null)
            {
                m_command.Activated = true;
                m_command.m_value = m_items[m_selectionIndex];
            }
        }

        public override bool contains(Vector2 location)
        {
            return (getArea().Contains(Functions.getPoint(location)));
        }

        public override Rectangle getArea()
        {
            // Height grows with the item count, so an empty list has zero height and takes no
            // clicks.
            return new Rectangle((int)m_location.X, (int)m_location.Y, WIDTH, m_items.Count * ITEM_SPACING_Y);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!m_isVisible)
                return; //if this is not visible, don't draw

            Vector2 charPos = new Vector2(m_location.X, m_location.Y);

            int index = 0;
            // Rows are drawn top to bottom in list order, matching the index that onClicked
            // computes.
            foreach (String item in m_items)
            {
                Color itemColor = this.m_itemColor;
                if (index == m_selectionIndex)
                {
                    itemColor = this.m_selectedItemColor;
                }
                spriteBatch.DrawString(m_font, item, charPos, itemColor);
                charPos.Y += ITEM_SPACING_Y;

                index++;
            }
        }
    }
}
