/*
 * A screen shows one button for each OVERCHARGE upgrade that has ranks on the unit's first weapon.
 * An info box beside them shows the cost and the rank change for whichever button is under the
 * cursor. m_upgrades and m_upgradeButtons are filled in the same order, so one index addresses
 * both. With no upgrades the screen does not draw and exits on its first Update. Otherwise it
 * pauses the world, and activating a button sets that upgrade's UPGRADES_UNLOCKED flag, unpauses
 * and re-adds the origin screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.GUI
{
    public class UnitLevelUpScreen : MenuScreen
    {
        private MenuScreen m_originScreen;
        private string m_unitName;

        private GUIComponentInfoBox m_infoBox;

        private List<UpgradeData> m_upgrades = new List<UpgradeData>();
        private List<GUIComponentButton> m_upgradeButtons = new List<GUIComponentButton>();

        public UnitLevelUpScreen(ScreenManager screenManager, MenuScreen originScreen, string unitName)
            : base(screenManager)
        {
            m_originScreen = originScreen;
            m_unitName = unitName;

            m_location = GUIConstants.MENU_SCREEN_LOCATION;
            
            m_size = GUIConstants.NARROW_MENU_SCREEN_SIZE;
            // The narrow menu size is reshaped to twice its width and half its height.
            m_size.X *= 2;
            m_size.Y /= 2;

            Vector2 loc = getTitleLocation();

            loc.Y += 160f;

            const int WEAPON_WIDTH = 446;
            // Buttons start half of WEAPON_WIDTH (223) left of the title and advance 160 each. For
            // example, a title at X 960 gives buttons at 737, 897 and 1057.
            loc.X -= WEAPON_WIDTH / 2.0f;

            //Create a box for each weapon's updates
            foreach (UpgradeData data in GameDataManager.getWeaponData(
                GameDataManager.getUnitData(m_unitName).m_weaponNames[0]).getAllUpgrades())
            {
                // Only OVERCHARGE upgrades are listed. Because current is fixed at 0, the next
                // check skips only upgrades with an empty rank list.
                if (data.Category != UpgradeData.UpgradeCategory.OVERCHARGE)
                    continue;
                int current = 0;
                if (current == data.m_ranks.Count)
                {
                    continue;
                }

                m_upgrades.Add(data);
                GUIComponentButton button = new GUIComponentButton(loc);
                button.setText(data.m_name);
                // The command value is the upgrade's name; handleCommands uses it as the flag to
                // set.
                button.setCommand("UPGRADE");
                button.setCommandValue(data.m_name);
                m_upgradeButtons.Add(button);
                m_components.Add(button);
                
                loc.X += 160f;
            }

           
            // X goes back to the row's start, and the info box is placed 48 below the buttons.
            loc.X = m_location.X - (WEAPON_WIDTH / 2);


            loc.Y += 48f;


            m_infoBox = new GUIComponentInfoBox(loc);

            m_components.Add(m_infoBox);

            // The world is paused only when there is something to show, matching the immediate
            // exit in Update when the list is empty.
            if (m_upgrades.Count > 0)
				World.pause();

            ProgressManager.playCueOnce("0-0Narration70");
        }







        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            //Close right away if we found nothing
            if (m_upgrades.Count == 0)
                ExitScreen();

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
           
            int upgradeIndex = 0;

            // upgradeIndex moves in step with the buttons. For a hovered button, current is 0, so
            // prev is the default Rank and nxt is m_ranks[0]. The early return keeps the box
            // filled; when nothing is hovered the box is cleared.
            foreach (GUIComponentButton button in m_upgradeButtons)
            {
                if (button.isUnderCursor())
                {
                    //Determine which button is being pointed at
                    UpgradeData upgrade = m_upgrades[upgradeIndex];

                    int current = 0;
                    if (current == upgrade.m_ranks.Count)
                        continue;

                    int next = current + 1;

                    UpgradeData.Rank prev = current > 0 ? upgrade.m_ranks[current - 1] : default(UpgradeData.Rank);
                    UpgradeData.Rank nxt = upgrade.m_ranks[next - 1];

                    m_infoBox.setCost(nxt.m_cost);
                    m_infoBox.setUpgrade(prev, nxt);
                    return;
                }
                upgradeIndex++;
            }
            m_infoBox.clear();
        }

        public override void Draw(GameTime gameTime)
        {
            // Drawing is skipped when the list is empty so the screen does not appear during the
            // frame before it exits.
            if (m_upgrades.Count == 0)
                return;

            base.Draw(gameTime);
        }
        protected override void handleCommands()
        {
            // The components are scanned for the first activated command. Its Activated flag is
            // reset so it is not handled again next frame.
            foreach (GUIComponent comp in m_components)
            {
                ComponentCommand command;
                command = comp.getCommand();
                if (command != null)
                {
                    if (command.Activated)
                    {
						if (command.m_type.Equals("UPGRADE"))
						{
							//Claim the special moves and upgrades and
							//mark as claimed in progress manger
							ProgressManager.setFlag(ProgressManager.FlagSet.UPGRADES_UNLOCKED,
								command.m_value);
							ExitScreen();
							World.unpause();

							//Re-add the original pause screen so we
							//return to it.
							if (m_originScreen != null)
								this.ScreenManager.AddScreen(m_originScreen);
						}
						command.Activated = false;
						break; //in case we make any adjustments to our component vector in reactions
                    }
                }
            }
        }
        /// <summary>
        /// This empty override means cancel input does nothing here, and the base cancel handling
        /// is not run; the screen closes only through an upgrade button.
        /// </summary>
        protected override void OnCancel()
        {
        }
    }
}
