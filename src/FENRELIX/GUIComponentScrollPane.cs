/*
 * Abstract base for scrolling lists of GUI components. It holds the items, a selected index,
 * spacing, scroll speed, a scroll-bar image and an area given in native-resolution units. getArea
 * converts that area into screen pixels using the resolution scale, with a vertical offset of half
 * the spare screen height. Scale changes and moves are forwarded to every item, and scale changes
 * also go to the scroll bar when there is one. m_scrollAmount is never changed in this class;
 * IsScrolling only reports whether it is nonzero.
 */
namespace FENRELIX {
    using Code.GUI;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System.Collections.Generic;

    public abstract class GUIComponentScrollPane : GUIComponent {
        protected Rectangle m_area;
        protected List<GUIComponent> m_items;
        protected float m_scrollAmount;
        protected GUIComponentImage m_scrollBar;
        protected int m_selectedIndex;
        protected float m_spacing;

        public GUIComponentScrollPane(Vector2 location, float spacing, float speed, Rectangle area, GUIComponentImage scrollBar) : base(location) {
            this.m_items = new List<GUIComponent>();
            this.m_spacing = spacing;
            this.m_selectedIndex = 0;
            this.m_area = area;
            this.ScrollSpeed = speed;
            this.m_scrollBar = scrollBar;
            // A scroll sound name is given by default; the property lets callers replace it.
            this.ScrollSound = "MenuCycling";
        }

        public override void clear() {
            // Only the items are removed; the selected index and the base state are left
            // unchanged.
            this.m_items.Clear();
        }

        public override Rectangle getArea() {
            float scale = GUIConstants.getResolutionScale();
            Rectangle area = this.m_area;
            float x = area.X;
            float y = area.Y;
            x *= scale;
            y *= scale;
            // Example: area (100,50,400,300), scale 1.5, SCREEN_HEIGHT 1200 and
            // NATIVE_SCREEN_HEIGHT 720. Spare height is 120, so X becomes 150, Y becomes
            // 75+60=135, and the size is 600x450. X and Y are rounded by adding 0.5, while width
            // and height are truncated.
            float spareHeight = GUIConstants.SCREEN_HEIGHT - (scale * GUIConstants.NATIVE_SCREEN_HEIGHT);
            spareHeight *= 0.5f;
            y += spareHeight;
            area.X = (int)(x + 0.5f);
            area.Y = (int)(y + 0.5f);
            area.Width = (int)(area.Width * scale);
            area.Height = (int)(area.Height * scale);
            return area;
        }

        public List<GUIComponent> getItems() {
            return this.m_items;
        }

        public int getItemCount() {
            return this.m_items.Count;
        }

        public GUIComponent getSelected() {
            // An empty list returns null whatever the stored index is; otherwise the index is used
            // without a bounds check here.
            if (this.m_items.Count == 0) {
                return null;
            }
            return this.m_items[this.m_selectedIndex];
        }

        public bool isFirstSelected() {
            return (this.m_selectedIndex == 0);
        }

        public bool isLastSelected() {
            // On an empty list Count-1 is -1, so this is false while isFirstSelected stays true.
            return (this.m_selectedIndex == (this.m_items.Count - 1));
        }

        public override void modifyScale(float modifier) {
            base.modifyScale(modifier);
            foreach (GUIComponent component in this.m_items) {
                component.modifyScale(modifier);
            }
            if (this.m_scrollBar != null) {
                this.m_scrollBar.modifyScale(modifier);
            }
        }

        protected void shiftItems(Vector2 offset) {
            foreach (GUIComponent component in this.m_items) {
                component.shiftLocation(offset);
            }
        }

        public override void setLocation(Vector2 location) {
            // The delta must be taken before base.setLocation changes m_location, or the items
            // would not move.
            Vector2 offset = location - this.m_location;
            for (int i = 0; i < this.m_items.Count; i++) {
                this.m_items[i].shiftLocation(offset);
            }
            base.setLocation(location);
        }

        public float ScrollSpeed { get; set; }

        public bool IsScrolling =>
            (this.m_scrollAmount != 0f);

        public string ScrollSound { get; set; }
    }
}
