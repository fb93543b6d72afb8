/*
 * Shows a panel with a name, a right-aligned cost on the same row, a description text box beneath
 * them, and attribute lines that compare current and next upgrade values. Call order matters:
 * setName clears the upgrade lines, so it comes first. setCost or setPurchased decides whether the
 * lines show "current -> next" or only the current value. setDescription decides whether the lines
 * start one row below the description. Only after these should a setUpgrade overload build the
 * lines, since existing lines are never rebuilt when these values change later.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using FENRELIX.Code.Things;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Players;
using FENRELIX.Code.GUI;

namespace FENRELIX.Code.GUI
{
    public class GUIComponentInfoBox: GUIComponent
    {
        private GUIComponentText m_name;
        private GUIComponentText m_cost;
        private GUIComponentTextBox m_description;
        /// <summary>
        /// Rebuilt from scratch by each setUpgrade call and emptied by setName and clear.
        /// </summary>
        private List<GUIComponentNameValueLine> m_upgrades = new List<GUIComponentNameValueLine>();
        /// <summary>
        /// Read only when setUpgrade builds its lines; setPurchased sets it and setCost resets it.
        /// </summary>
        private bool m_purchased;

        /// <summary>
        /// Used both as the width of each upgrade line and as the horizontal gap from the name to
        /// the right-aligned cost.
        /// </summary>
        private const int UPGRADE_LINE_WIDTH = 250;
        private const int BODY_OFFSET_Y = 30;

        public GUIComponentInfoBox(Vector2 loc)
            : base(loc)
        {
            // Layout relative to the box: the name sits at (x+10, y+8), the cost 250 px to its
            // right, and the 330x100 description at (x+10, y+38).
            Vector2 nameLoc = new Vector2(m_location.X, m_location.Y);
            nameLoc.X += 10;
            nameLoc.Y = m_location.Y + 8;
            m_name = new GUIComponentText(nameLoc);
            m_name.setTextColor(GUIConstants.MENU_TITLE_COLOR);

            nameLoc.X += UPGRADE_LINE_WIDTH;
            m_cost = new GUIComponentText(nameLoc);
            m_cost.setTextColor(GUIConstants.MONEY_COLOR);
            m_cost.setJustification(Justification.RIGHT);

            nameLoc.X = m_location.X + 10;
            nameLoc.Y += BODY_OFFSET_Y;
            m_description = new GUIComponentTextBox(nameLoc);
            m_description.setSize(330, 100);
            m_description.setColors(Color.Red, Color.Black);
            m_description.setTextColor(Color.Cyan);
            m_upgrades.Clear();
        }

        public override void    Draw(SpriteBatch spriteBatch)
        {
            if(!m_isVisible)
            {
                return;
            }

            m_name.Draw(spriteBatch);
            m_cost.Draw(spriteBatch);
            m_description.Draw(spriteBatch);
            foreach (GUIComponentNameValueLine line in m_upgrades)
            {
                line.Draw(spriteBatch);
            }
        }



        /// <summary>
        /// Clears any upgrade lines, so a newly named item never shows the previous item's
        /// attributes.
        /// </summary>
        public void     setName(String name)
        {
            m_name.setText(name);
            m_upgrades.Clear();
        }
        public void     setStatSource(Weapon statSource)
        {
            m_description.setStatSource(statSource);
        }
        public void     setPurchased()
        {
            m_purchased     = true;
            m_cost.setTextColor(GUIConstants.MONEY_COLOR);
            m_cost.setText("Purchased");
        }
        /// <summary>
        /// Three cases: a positive cost shows "$" plus the amount, red-flagged when
        /// ProgressHelper.getMoney() is below it (cost 500 with 300 money uses
        /// INSUFFICIENT_MONEY_COLOR); a negative cost shows as a refund, so -200 becomes "Refund:
        /// $200"; zero clears the text.
        /// </summary>
        public void     setCost(int cost)
        {
            m_purchased     = false;
            if (cost > 0)
            {
                m_cost.setText("$" + cost);
                if (cost <= ProgressHelper.getMoney())
                {
                    m_cost.setTextColor(GUIConstants.MONEY_COLOR);
                }
                else
                {
                    m_cost.setTextColor(GUIConstants.INSUFFICIENT_MONEY_COLOR);
                }
            }
            else if (cost < 0)
            {
                m_cost.setText("Refund: $" + (0 - cost));
                m_cost.setTextColor(GUIConstants.MONEY_COLOR);
            }
            else
            {
                m_cost.setText(null);
            }
        }
        public void     setDescription(String description)
        {
            m_description.setText(description);
        }

        /// <summary>
        /// Pairs changes by index, so nextRankData.m_changes must have at least as many entries as
        /// the current rank, in the same attribute order. The lines start 125 px right of the
        /// description, and one row lower when the description has text.
        /// </summary>
        public void     setUpgrade(UpgradeData.Rank currentRankData, UpgradeData.Rank nextRankData)
        {
            m_upgrades.Clear();
            Vector2 loc = new Vector2();
            loc = m_description.getLocation();
            if(m_description.hasText())
            {
                loc.Y += BODY_OFFSET_Y;
            }
            loc.X   += 125;

            for (int i = 0; i < currentRankData.m_changes.Count; ++i)
            {
                UpgradeData.Rank.Change current = currentRankData.m_changes[i];
                UpgradeData.Rank.Change next    = nextRankData.m_changes[i];
                String curValue  = current.m_newValue;
                String nextValue = next.m_newValue;
                // For MULTIPLY changes, the next value is the current value times the next
                // multiplier, rounded for the attribute type; current "10" with next "1.5" shows
                // "10 -> 15". The strings are parsed with the invariant culture, so "1.5" reads
                // the same in any locale.
                if (current.m_valueChangeType == UpgradeData.Rank.Change.ValueChangeType.MULTIPLY)
                {
                    float curVal    = (float)Convert.ToDouble(curValue, System.Globalization.CultureInfo.InvariantCulture);
                    float nextVal   = (float)Convert.ToDouble(nextValue, System.Globalization.CultureInfo.InvariantCulture);
                    nextVal     = curVal * nextVal;
                    nextVal     = Code.Combat.Attributes.round(nextVal, next.m_type);
                    nextValue   = nextVal.ToString();
                }

                GUIComponentNameValueLine line  = new GUIComponentNameValueLine(loc);
                String attrName                 = GameDataManager.getDisplayName(current.m_type.ToString());
                line.setName(attrName);
                if (!m_purchased)
                {
                    line.setValue(curValue + " -> " + nextValue);
                }
                else
                {
                    line.setValue(curValue);
                }
                line.setColors(Color.Cyan, Color.Lime);
                line.setJustification(Justification.LEFT);
                line.setWidth(UPGRADE_LINE_WIDTH);
                m_upgrades.Add(line);

                // Each attribute line sits 16 px below the previous one.
                loc.Y   += 16;
            }
        }


		/// <summary>
		/// Takes current values from the unit's primary weapon rather than from a rank. Unlike the
		/// other overload, lines start at the description's X with no 125 px indent.
		/// </summary>
		public void     setUpgrade(Unit unit, UpgradeData.Rank rankData)
        {
            m_upgrades.Clear();
            Vector2 loc = new Vector2();
            loc = m_description.getLocation();
            if (m_description.hasText())
            {
                loc.Y += BODY_OFFSET_Y;
            }

            foreach (UpgradeData.Rank.Change change in rankData.m_changes)
            {
				float curValue  = unit.getPrimaryWeapon().getValue(change.m_type);
				String newValue = change.m_newValue;
				// Cooldown is shown as a rate of fire: the current rate and the rate the new
				// cooldown would give are each rounded to two decimals.
				if(change.m_type == AttributeType.Cooldown)
				{
	                curValue = unit.getPrimaryWeapon().getRateOfFire();
					curValue 		= (float)Math.Round(curValue, 2);
					float nextVal   = unit.getPrimaryWeapon().getRateOfFire((float)Convert.ToDouble(change.m_newValue, System.Globalization.CultureInfo.InvariantCulture));
					nextVal = (float)Math.Round(nextVal, 2);
					newValue = nextVal.ToString();
				}
                // Scales the weapon's current value by the multiplier, so damage 20 with "1.25"
                // shows "20 -> 25". Without MULTIPLY, the new value string is shown as given.
                if (change.m_valueChangeType == UpgradeData.Rank.Change.ValueChangeType.MULTIPLY)
                {
                    float nextVal   = (float)Convert.ToDouble(newValue, System.Globalization.CultureInfo.InvariantCulture);
                    nextVal     = curValue * nextVal;
                    curValue     = Code.Combat.Attributes.round(curValue, change.m_type);
                    nextVal     = Code.Combat.Attributes.round(nextVal, change.m_type);
                    newValue   = nextVal.ToString();
                }

                GUIComponentNameValueLine line  = new GUIComponentNameValueLine(loc);
                String attrName                 = GameDataManager.getDisplayName(change.m_type.ToString());
                line.setName(attrName);
                if (!m_purchased)
                {
                    line.setValue(curValue + " -> " + newValue);
                }
                else
                {
                    line.setValue(curValue);
                }
                line.setColors(Color.Cyan, Color.Lime);
                line.setJustification(Justification.LEFT);
                line.setWidth(UPGRADE_LINE_WIDTH);
                m_upgrades.Add(line);

                loc.Y   += 16;
            }
        }

        /// <summary>
        /// Empties the text of every child and drops all upgrade lines.
        /// </summary>
        public override void clear()
        {
            m_name.clear();
            m_cost.clear();
            m_description.clear();
            m_upgrades.Clear();
        }
    }// End of Class GUIComponentInfoBox
}//END NAMESPACE
