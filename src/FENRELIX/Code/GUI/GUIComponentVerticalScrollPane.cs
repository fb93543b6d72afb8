/*
 * Places each item at the pane's location plus its index times m_spacing, minus how far the column
 * has scrolled. m_firstVisibleIndex is the row the top should settle on, and m_scrollAmount is the
 * distance the items still have to travel to get there. select moves m_firstVisibleIndex just
 * enough to keep the selected row inside the window, which adds whole rows to m_scrollAmount, and
 * Update then shifts every item toward that target. Draw skips items whose location falls outside
 * the area.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.GUI
{
    // A column of items, m_spacing apart, of which as many as fit in the area are drawn. Moving the selection
    // past the top or bottom row scrolls the items by whole rows at ScrollSpeed pixels per second.
    public class GUIComponentVerticalScrollPane : GUIComponentScrollPane
    {
        /// <summary>
        /// The top row the pane is settling on; while m_scrollAmount is not zero the items are
        /// still moving toward it.
        /// </summary>
        private int m_firstVisibleIndex;

        public GUIComponentVerticalScrollPane(Vector2 location, float spacing, float speed, Rectangle area)
            : this(location, spacing, speed, area, null)
        {
        }

        public GUIComponentVerticalScrollPane(Vector2 location, float spacing, float speed, Rectangle area, GUIComponentImage scrollBar)
            : base(location, spacing, speed, area, scrollBar)
        {
        }

        public void addItem(GUIComponent item)
        {
            // The position counts in the pending scroll, so a new item lines up with items that
            // are still gliding.
            item.setLocation(getRowLocation(m_items.Count));
            m_items.Add(item);
        }

        public void removeItem(GUIComponent item)
        {
            int index = m_items.IndexOf(item);
            if (index < 0)
            {
                return;
            }
            m_items.RemoveAt(index);
            // Items after the removed one move up a row so no gap is left.
            for (int i = index; i < m_items.Count; i++)
            {
                m_items[i].setLocation(getRowLocation(i));
            }
            // The selection is pulled back to the last item, or to 0 when the list is empty.
            if (m_selectedIndex >= m_items.Count)
            {
                m_selectedIndex = Math.Max(m_items.Count - 1, 0);
            }
            // If the window now runs past the end, it is pulled back so the last row sits at the
            // bottom: with 10 items, 4 visible rows and the first at 6, removing one leaves 9, and
            // 6 + 4 > 9 moves the first to 5.
            if (m_firstVisibleIndex > 0 && m_firstVisibleIndex + getVisibleRowCount() > m_items.Count)
            {
                setFirstVisibleIndex(Math.Max(m_items.Count - getVisibleRowCount(), 0));
            }
        }

        // every row can be chosen: the list items of the screens don't all answer isSelectable
        public void scrollDown()
        {
            // Stops at the last row with no wrap-around; scrollUp likewise stops at row 0.
            if (m_selectedIndex + 1 < m_items.Count)
            {
                select(m_selectedIndex + 1);
            }
        }

        public void scrollUp()
        {
            if (m_selectedIndex > 0)
            {
                select(m_selectedIndex - 1);
            }
        }

        private void select(int index)
        {
            m_selectedIndex = index;
            int visibleRows = getVisibleRowCount();
            // With 4 visible rows and the first at 0, selecting row 4 moves the first to 4 - 4 + 1
            // = 1, and selecting back above it makes it the first row.
            if (index < m_firstVisibleIndex)
            {
                setFirstVisibleIndex(index);
            }
            else if (index >= m_firstVisibleIndex + visibleRows)
            {
                setFirstVisibleIndex(index - visibleRows + 1);
            }
            if (ScrollSound != null)
            {
                AudioManager.PlayCue(ScrollSound);
            }
        }

        // the items glide the rest of the way in Update
        private void setFirstVisibleIndex(int index)
        {
            // Moving the top from row 0 to row 1 with a spacing of 20 sets m_scrollAmount to -20;
            // getRowLocation still gives each item's current position, and Update shifts the items
            // up until the amount reaches 0.
            m_scrollAmount += (m_firstVisibleIndex - index) * m_spacing;
            m_firstVisibleIndex = index;
        }

        private Vector2 getRowLocation(int index)
        {
            float scrolled = m_firstVisibleIndex * m_spacing + m_scrollAmount;
            return new Vector2(m_location.X, m_location.Y + index * m_spacing - scrolled);
        }

        private int getVisibleRowCount()
        {
            // At least one row even when the area is shorter than the spacing; a height of 100
            // with a spacing of 30 gives 3.
            return Math.Max((int)(getArea().Height / m_spacing), 1);
        }

        public override void Update(float ticksPerSecond)
        {
            base.Update(ticksPerSecond);
            if (m_scrollAmount != 0f)
            {
                // Each step is capped at ScrollSpeed times ticksPerSecond and keeps the sign of
                // the remaining amount: -20 left with a cap of 9.6 moves -9.6, then -9.6, then
                // -0.8.
                float step = Math.Min(Math.Abs(m_scrollAmount), ScrollSpeed * ticksPerSecond) * Math.Sign(m_scrollAmount);
                shiftItems(new Vector2(0f, step));
                m_scrollAmount -= step;
            }
            foreach (GUIComponent item in m_items)
            {
                item.Update(ticksPerSecond);
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!m_isVisible)
            {
                return;
            }
            Rectangle area = getArea();
            foreach (GUIComponent item in m_items)
            {
                float y = item.getLocation().Y;
                // Only the item's location is tested, inclusive at both edges, so an item whose
                // location lies inside may still draw past the bottom.
                if (y >= area.Top && y <= area.Bottom)
                {
                    item.Draw(spriteBatch);
                }
            }
            if (m_scrollBar != null && m_items.Count > 1)
            {
                // The bar follows the selected index rather than the scroll: with 5 items and row
                // 2 selected it sits halfway down, and a single item skips it, which avoids
                // dividing by zero.
                float fraction = m_selectedIndex / (float)(m_items.Count - 1);
                m_scrollBar.setLocation(new Vector2(m_scrollBar.getLocation().X, area.Top + fraction * area.Height));
                m_scrollBar.Draw(spriteBatch);
            }
        }

        public override void modifyScale(float modifier)
        {
            base.modifyScale(modifier);
            // Spacing, pending scroll and speed are scaled together so rows keep their proportions
            // mid-glide.
            m_spacing *= modifier;
            m_scrollAmount *= modifier;
            ScrollSpeed *= modifier;
        }

        public override void setScaledLocation(float x, float y, Flush flush)
        {
            base.setScaledLocation(x, y, flush);
            foreach (GUIComponent item in m_items)
            {
                item.scaleLocation(flush);
            }
        }
    }
}
