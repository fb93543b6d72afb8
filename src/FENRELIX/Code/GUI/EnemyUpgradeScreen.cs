/*
 * Shows a grid of the upgrades listed in the "1_BaseAttacker" unit data, lets the player toggle
 * each unlocked one on or off, and shows the combined money and XP bonus. The constructor builds
 * the fixed layout, then setupItemButtons creates one UpgradeComponent per upgrade, restoring its
 * on state from the UPGRADE_RANKS counters and applying first-view and lock flags. Every selection
 * change goes through selectComponent, which moves the pulsing highlight and fills the info
 * column. Each Update recomputes the bonus text from the toggled upgrades. Choices are written
 * back to UPGRADE_RANKS only in exit, and the world stopped by the constructor is resumed in
 * onExit.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using FENRELIX.Code.Combat;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using System.Globalization;

namespace FENRELIX.Code.GUI
{
    public sealed class EnemyUpgradeScreen : MenuScreen
    {
        private MenuScreen m_originScreen;

        /// <summary>
        /// Set in setupItemButtons and read by getUpgradeData, showInfo, showUnkonwnInfo and the
        /// debug unlock, so all of those depend on setupItemButtons having run first.
        /// </summary>
        private UnitData m_unitData;

        /// <summary>
        /// Filled in the same order as m_unitData.Upgrades, five per row, which is the order
        /// keyboard navigation indexes into.
        /// </summary>
        private List<UpgradeComponent> m_upgradeButtons = new List<UpgradeComponent>();
        private List<GUIComponentNameValueLine> m_stats = new List<GUIComponentNameValueLine>();

        private GUIComponentImage m_selectionHighlight;
        private GUIComponentText m_moneyMultiplier;
        private GUIComponentText m_xpMultiplier;
        private GUIComponentImage m_moneyImage;
        private GUIComponentText m_selectionName;
        private GUIComponentImage m_selectionImage;
        private GUIComponentTextBox m_selectionDescription;

        private string m_selectedWeaponName;

        public EnemyUpgradeScreen(ScreenManager screenManager, MenuScreen originScreen) : base(screenManager)
        {
            m_originScreen = originScreen;

            m_buttonArrangement = ButtonArrangement.GRID;
            m_gamepadLocation = GamepadLocation.BOTTOM_RIGHT;

            createBackgroundImage(this, "Screen_Shrine_BG");

            m_selectionHighlight = new GUIComponentImage(Vector2.Zero);
            m_selectionHighlight.setTexture("GUI\\Shell\\shrine_cubby_hilight");
            m_selectionHighlight.setJustification(Justification.CENTER);
            m_selectionHighlight.setVerticalJustification(VerticalJustification.CENTER);
            m_selectionHighlight.setScale(2f);
            m_selectionHighlight.Pulse = true;
            m_selectionHighlight.PulseMin = 0.9f;
            m_selectionHighlight.PulseMax = 1.1f;
            m_selectionHighlight.PulseSpeed = 0.04f;
            addComponent(m_selectionHighlight);

            GUIComponentImage component = new GUIComponentImage(new Vector2(70, 120));
            component.setTexture("GUI\\Shell\\shrine_cubbies");
            component.setJustification(Justification.LEFT);
            component.setVerticalJustification(VerticalJustification.TOP);
            addComponent(component);

            Vector2 right = Vector2.Zero;
            right.X += 500;
            right.Y += 250;

            ProgressManager.getFlagSetCount(ProgressManager.FlagSet.UPGRADES_UNLOCKED);
            ProgressManager.getFlagSetCount(ProgressManager.FlagSet.UPGRADES_VIEWED);

            // Right-hand info column: the name sits at Y 110, the image 150 below it, and the
            // description box another 95 below that.
            right.X = 1550;
            right.Y = 110;

            m_selectionName = new GUIComponentText(right);
            m_selectionName.setFont(Fonts.MEDIUM_LETTERS);
            m_selectionName.setTextColor(Color.Black);
            m_selectionName.setJustification(Justification.CENTER);
            addComponent(m_selectionName);

            right.Y += 150;
            m_selectionImage = new GUIComponentImage(right);
            m_selectionImage.setJustification(Justification.CENTER);
            addComponent(m_selectionImage);

            right.Y += 95;

            int width = 420;
            // Shifting the box's left edge by half its 420 width centres it on the column, so it
            // starts at X 1340.
            m_selectionDescription = new GUIComponentTextBox(right - new Vector2(width / 2f, 0));
            m_selectionDescription.setTextColor(Color.Black);
            m_selectionDescription.DrawOutline = false;
            m_selectionDescription.setSize(width, 300);
            addComponent(m_selectionDescription);

            Vector2 current = new Vector2(1570, 730);
            m_moneyMultiplier = new GUIComponentText(current);
            m_moneyMultiplier.setFont(Fonts.SMALL_LETTERS);
            m_moneyMultiplier.setTextColor(Color.Black);
            m_moneyMultiplier.setJustification(Justification.CENTER);
            addComponent(m_moneyMultiplier);

            current.Y += 50;
            m_xpMultiplier = new GUIComponentText(current);
            m_xpMultiplier.setFont(Fonts.SMALL_LETTERS);
            m_xpMultiplier.setTextColor(Color.Black);
            m_xpMultiplier.setJustification(Justification.CENTER);
            addComponent(m_xpMultiplier);

            // This is only a starting position; updateMultipliers moves the icon every frame to
            // the left edge of the centred money text.
            m_moneyImage = new GUIComponentImage(right + new Vector2(200, 0));
            m_moneyImage.setTexture("GUI\\Icons\\Icon_Fragment");
            m_moneyImage.setJustification(Justification.RIGHT);
            m_moneyImage.setVerticalJustification(VerticalJustification.TOP);
            m_moneyImage.setScale(0.8f);
            addComponent(m_moneyImage);

            m_cancelButton = createCancelButton(this);
            m_cancelButton.setText(GameDataManager.getDisplayName("Exit"));

            // With a mouse there is no separate confirm button: the cancel button moves up 92 and
            // is relabelled Confirm. Without a mouse, a confirm button is added whose label and
            // enabled state Update keeps in step with the selected upgrade.
            if (ConfigOptions.UseMouse)
            {
                m_cancelButton.shiftLocation(new Vector2(0, -92));
                m_cancelButton.setText(GameDataManager.getDisplayName("Confirm"));
                m_cancelButton.setNormalTexture("GUI\\Shell\\button_backing01");
                m_cancelButton.setSelectedTexture("GUI\\Shell\\button_backing01", GUIComponentButton.SelectionTextureType.REPLACE, Vector2.Zero);
            }
            else
            {
                m_confirmButton = createConfirmButton(this);
                m_confirmButton.setText(GameDataManager.getDisplayName("Invoke")); 
                m_confirmButton.setSelectedTexture("GUI\\Shell\\Text_Highlight", GUIComponentButton.SelectionTextureType.UNDERLAY, new Vector2(-125, 0));
                // The button stays silent; a toggle plays its own InvokeRenounce cue in
                // UpgradeComponent.onClicked.
                m_confirmButton.setPressSound(null);
            }

            setupItemButtons();
            setupInfoPanel();
            displayInfoPanelOnce(GameDataManager.getDisplayName("Shrine_Info_Initial"));

            scaleForResolution();

            // The game world stays stopped, and the first player unit's weapon activity and
            // movement are halted, until onExit resumes the world.
            World.stop();
            AudioManager.PlayCue("ShrineOpen");

            // Menu_95 is tried only in the hub, only when playCueOnce for Menu_94 returns false,
            // and only when the structure's rank counter is exactly 2.
            if (World.getMap().isHub() && !ProgressManager.playCueOnce("Menu_94"))
            {
                if(ProgressManager.getCounterValue(ProgressManager.CounterSet.STRUCTURE_RANKS, "EnemyUpgradeStructure") == 2)
                {
                    ProgressManager.playCueOnce("Menu_95");
                }
            }

            PlayerUnit pu = PlayerManager.getFirstPlayerUnit();
            pu.cancelWeaponActivity();
            pu.stop();
        }

        /// <summary>
        /// Places icons five per row, starting at X 220 and stepping 239; each new row starts 362
        /// lower, back at X 220. m_columnLengths counts the items in each column. The first five
        /// items each open the next column, and later items only increase their own column's count.
        /// For example, seven upgrades give [2,2,1,1,1].
        /// </summary>
        private void setupItemButtons()
        {
            int itemNumber = 0;
            int column = 0;

            m_columnLengths.Clear();
            m_columnLengths.Add(0);

            Vector2 location = Vector2.Zero;

            location.X = 220;
            location.Y = 375;

            float startingY = location.Y;
            float startingX = location.X;

            m_unitData = GameDataManager.getUnitData("1_BaseAttacker");

            foreach (UpgradeData data in m_unitData.Upgrades)
            {
                UpgradeComponent component = new UpgradeComponent(data, location);
                addComponent(component);
                m_upgradeButtons.Add(component);

                // Previously taken upgrades are already selected
                if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, data.m_name) > 0)
                {
                    // Locked is still false at this point because setLocked runs further down, so
                    // setupStatus flips Selected to true and fades in the overlay. If the lock
                    // were applied first, setupStatus would return early and the saved state would
                    // not show.
                    component.Selected = false; // setupStatus toggles Selected.
                    component.setupStatus();
                }

                // First visit to menu.
                if (!ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_VIEWED, data.m_name))
                {
                    // The icon drops to zero opacity instantly and then fades in over 0.5 s while
                    // scaling in. Because the flag is set straight away, only the first
                    // construction animates.
                    component.fadeOutOverDuration(0);
                    component.fadeInOverDuration(0.5f);
                    component.scaleInOverDuration(9, 0.4f);
                    ProgressManager.setFlag(ProgressManager.FlagSet.UPGRADES_VIEWED, data.m_name); // Skip this next time
                }

                // Lock upgrades
                if (!ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_UNLOCKED, data.m_name))
                {
                    component.setLocked();
                }

                // Every item from the second row onward moves its on/off indicator below its icon;
                // first-row indicators stay 260 above the icon.
                if (location.Y > startingY)
                {
                    component.onBottomRow();
                }

                ++itemNumber;
                ++m_columnLengths[column];
                if (itemNumber % 5 == 0)
                {
                    location.Y += 362;
                    location.X = startingX;
                    column = 0;
                }
                else
                {
                    location.X += 239;
                    column += 1;
                    if (itemNumber <= 5)
                    {
                        m_columnLengths.Add(0);
                    }
                }
            }

            // With an empty upgrade list nothing is selected here, and Update hides the highlight
            // while no component is selected.
            if (m_upgradeButtons.Count > 0)
            {
                selectComponent(m_upgradeButtons[0]);
            }
        }

        /// <summary>
        /// Linear search by m_name that returns the first match, or null when no upgrade has that
        /// name; the multiplier sums dereference the result directly.
        /// </summary>
        private UpgradeData getUpgradeData(string name)
        {
            foreach(UpgradeData data in m_unitData.Upgrades)
            {
                if (data.m_name == name) return data;
            }
            return null;
        }

        public override void HandleInput(InputHandler input)
        {
            // Debug shortcut: Ctrl+U sets the unlock flag for every upgrade. Components already
            // built keep their Locked state, because setLocked only runs in setupItemButtons, so
            // the change shows the next time the screen is built.
            if (ConfigOptions.DebugKeysEnabled && input.isCtrlDown() && input.isKeyDown(Keys.U))
            {
                foreach (UpgradeData data in m_unitData.Upgrades)
                {
                    ProgressManager.setFlag(ProgressManager.FlagSet.UPGRADES_UNLOCKED, data.m_name);
                }
            }

            // Input is not enabled when dialog is up
            if (m_infoText != null && m_infoText.FadeOpacity > 0)
            {
                return;
            }

            base.HandleInput(input);

            // Keyboard and gamepad navigation moves at most once per 0.1 s, tracked by
            // m_lastSelectionTime. Only one direction is taken per call, checked in the order
            // down, up, right, left. With no direction pressed the method returns without changing
            // the selection.
            if (!ConfigOptions.UseMouse && m_upgradeButtons.Count > 0)
            {
                if (ScreenManager.isTimePast(m_lastSelectionTime + 0.1f))
                {
                    if (input.wasDownPressed())
                    {
                        ++m_currentRow;
                        AudioManager.PlayCue("ForgeSelectMaterial");
                        m_lastSelectionTime = ScreenManager.getElapsedTime();
                    }
                    else if (input.wasUpPressed())
                    {
                        --m_currentRow;
                        AudioManager.PlayCue("ForgeSelectMaterial");
                        m_lastSelectionTime = ScreenManager.getElapsedTime();
                    }
                    else if (input.wasRightPressed())
                    {
                        ++m_currentColumn;
                        AudioManager.PlayCue("ForgeSelectMaterial");
                        m_lastSelectionTime = ScreenManager.getElapsedTime();
                    }
                    else if (input.wasLeftPressed())
                    {
                        --m_currentColumn;
                        AudioManager.PlayCue("ForgeSelectMaterial");
                        m_lastSelectionTime = ScreenManager.getElapsedTime();
                    }
                    else
                    {
                        return;
                    }

                    // The column wraps over the number of columns, then the row wraps against that
                    // column's own length, so moving into a shorter column lands on a row it has.
                    // The clamp then keeps the computed index inside m_upgradeButtons.
                    m_currentColumn = Functions.wrap(m_currentColumn, 0, m_columnLengths.Count - 1);
                    m_currentRow = Functions.wrap(m_currentRow, 0, m_columnLengths[m_currentColumn] - 1);
                    int componentNum = calcComponentNumRowFirst();
                    componentNum = Functions.clamp(componentNum, 0, m_upgradeButtons.Count - 1);
                    selectComponent(m_upgradeButtons[componentNum]);
                }
            }
        }

        /// <summary>
        /// Each component's counter is overwritten with 1 when it is toggled on and 0 otherwise, so
        /// the saved ranks match the screen exactly. The screen closes only after every counter is
        /// written.
        /// </summary>
        public void exit()
        {
            foreach (UpgradeComponent comp in m_upgradeButtons)
            {
                if (comp.Selected)
                {
                    ProgressManager.setCounter(ProgressManager.CounterSet.UPGRADE_RANKS, comp.Name, 1);
                }
                else
                {
                    ProgressManager.setCounter(ProgressManager.CounterSet.UPGRADE_RANKS, comp.Name, 0);
                }
            }

            ExitScreen();
            AudioManager.PlayCue("MenuClose");
        }

        /// <summary>
        /// Starts at 1.0 and adds the value of every ScoreValueMultiplier change in every rank of
        /// each toggled-on upgrade, parsed with the invariant culture. For example, upgrades
        /// carrying "0.1" and "0.25" give 1.35, which is shown as "XP: +35%". A value float.Parse
        /// cannot read throws FormatException out of Update.
        /// </summary>
        private float calcXpMultiplier()
        {
            float xpMultiplier = 1.0f;
            foreach (UpgradeComponent comp in m_upgradeButtons)
            {
                if (comp.Selected)
                {
                    foreach (UpgradeData.Rank r in getUpgradeData(comp.Name).m_ranks)
                    {
                        foreach (UpgradeData.Rank.Change c in r.m_changes)
                        {
                            if (c.m_type == AttributeType.ScoreValueMultiplier)
                            {
                                xpMultiplier += float.Parse(c.m_newValue, CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }

            return xpMultiplier;
        }

        /// <summary>
        /// Same additive sum as calcXpMultiplier, but over MoneyDropMultiplier changes. For
        /// example, two selected upgrades each adding "0.2" give 1.4, shown as "40%".
        /// </summary>
        private float calcMoneyMultiplier()
        {
            float val = 1.0f;
            foreach (UpgradeComponent comp in m_upgradeButtons)
            {
                if (comp.Selected)
                {
                    foreach (UpgradeData.Rank r in getUpgradeData(comp.Name).m_ranks)
                    {
                        foreach (UpgradeData.Rank.Change c in r.m_changes)
                        {
                            if (c.m_type == AttributeType.MoneyDropMultiplier)
                            {
                                val += float.Parse(c.m_newValue, CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Restarts the world stopped in the constructor and resets the menu audio filter that
        /// Update drives to zero.
        /// </summary>
        protected override void onExit()
        {
            base.onExit();

            World.resume();
            AudioManager.SetMenuFilterIntensity(0);
        }

        /// <summary>
        /// The first component with an activated command consumes it: Activated is reset and the
        /// loop stops, so at most one command is handled per call. Only "CANCEL" acts, by calling
        /// exit; any other activated command is just reset.
        /// </summary>
        protected override void handleCommands()
        {
            foreach (GUIComponent comp in m_components)
            {
                ProgressHelper.getExperienceLevel();

                ComponentCommand command = comp.getCommand();
                if (command != null && command.Activated)
                {
                    if (command.m_type.Equals("CANCEL"))
                    {
                        exit();
                    }

                    command.Activated = false;
                    break;
                }
            }
        }

        /// <summary>
        /// After the base selection, non-upgrade components return early and leave the info column
        /// showing the last upgrade. Locked upgrades show their name and a 40% black silhouette
        /// with the IdolNotAvailable text instead of the description.
        /// </summary>
        protected override void selectComponent(GUIComponent componentToSelect)
        {
            base.selectComponent(componentToSelect);

            UpgradeComponent comp = componentToSelect as UpgradeComponent;
            if (comp == null)
                return;

            comp.Highlight = true;
            m_selectionHighlight.setLocation(comp.getLocation());

            if (!comp.Locked)
            {
                string item = comp.Name;
                m_selectedWeaponName = item;
                showInfo(item);
            }
            else
            {
                showUnkonwnInfo(comp.Name);
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // The filter fades in as the screen transitions on, since TransitionPosition moving
            // towards 0 raises the intensity towards 1.
            AudioManager.SetMenuFilterIntensity(1.0f - TransitionPosition);

            // Highlight is cleared on every upgrade except the selected one. In gamepad mode the
            // confirm button reads Renounce or Invoke from the selected upgrade's on state and is
            // disabled while that upgrade is locked.
            foreach (UpgradeComponent comp in m_upgradeButtons)
            {
                if (comp != m_selectedComponent)
                {
                    comp.Highlight = false;
                }
                else if(m_confirmButton != null)
                {
                    if(comp.Selected)
                    {
                        m_confirmButton.setText(GameDataManager.getDisplayName("Renounce"));
                    }
                    else
                    {
                        m_confirmButton.setText(GameDataManager.getDisplayName("Invoke"));
                    }

                    if (comp.Locked)
                    {
                        m_confirmButton.disable();
                    }
                    else
                    {
                        m_confirmButton.enable();
                    }
                }

                // While any upgrade is toggled on, displayInfoPanelOnce is called with the invoke
                // hint on every frame.
                if(comp.Selected)
                {
                    displayInfoPanelOnce(GameDataManager.getDisplayName("Shrine_Info_Invoke"));
                }
            }

            if (m_selectedComponent == null)
            {
                m_selectionHighlight.hide();
            }
            else
            {
                m_selectionHighlight.show();
            }

            updateMultipliers();
        }

        /// <summary>
        /// A multiplier of 1.0 or less shows NoBonus; otherwise the bonus percent is rounded, for
        /// example 1.456 shows as "46%". Only the XP line adds a "+" sign. The money icon is placed
        /// half the text width left of the text's centre, so it sits at the text's left edge.
        /// </summary>
        private void updateMultipliers()
        {
            float moneyBonusPercent = (calcMoneyMultiplier() - 1) * 100;
            if (moneyBonusPercent <= 0)
            {
                m_moneyMultiplier.setText(GameDataManager.getDisplayName("NoBonus"));
            }
            else
            {
                m_moneyMultiplier.setText(Math.Round(moneyBonusPercent) + "%");
            }

            m_moneyImage.setLocation(m_moneyMultiplier.getLocation() - new Vector2(m_moneyMultiplier.getArea().Width / 2f, 0));

            float xpBonusPercent = (calcXpMultiplier() - 1) * 100;
            if (xpBonusPercent <= 0)
            {
                m_xpMultiplier.setText("XP: " + GameDataManager.getDisplayName("NoBonus"));
            }
            else
            {
                m_xpMultiplier.setText("XP: +" + Math.Round(xpBonusPercent) + "%");
            }
        }

        /// <summary>
        /// Finds the upgrade by name and shows its display name, its graphic at full white tint,
        /// and its description.
        /// </summary>
        private void showInfo(string name)
        {
            UpgradeData upgradeData = null;

            foreach (UpgradeData data in m_unitData.Upgrades)
            {
                if (data.m_name == name)
                {
                    upgradeData = data;
                    break;
                }
            }

            m_selectionName.setText(GameDataManager.getDisplayName(name));
            m_selectionImage.setTexture(upgradeData.Graphic);

            m_selectionImage.setColor(Color.White);

            m_selectionDescription.setText(GameDataManager.getDescription(name));
        }

        private void showUnkonwnInfo(string name)
        {
            UpgradeData upgradeData = null;

            foreach (UpgradeData data in m_unitData.Upgrades)
            {
                if (data.m_name == name)
                {
                    upgradeData = data;
                    break;
                }
            }

            m_selectionName.setText(GameDataManager.getDisplayName(name));
            m_selectionImage.setTexture(upgradeData.Graphic);
            m_selectionImage.setColor(Functions.setOpacity(Color.Black, 0.4f));

            m_selectionDescription.setText(GameDataManager.getDisplayName("IdolNotAvailable"));
        }

        private bool hasStat(string name)
        {
            foreach (GUIComponentNameValueLine comp in m_stats)
            {
                if (comp.getName() == name) return true;
            }

            return false;
        }

        /// <summary>
        /// One grid cell made of a wobbling icon, an "off" indicator with an "on" overlay that
        /// fades in while Selected, and an activation animation. Highlight, Locked and Selected are
        /// plain flags that the screen reads and writes.
        /// </summary>
        private class UpgradeComponent : GUIComponent
        {
            public UpgradeData Data { get; private set; }
            public string Name { get; private set; }
            public string IconName { get; private set; }
            public bool Highlight { get; set; }
            public bool Locked { get; set; }
            public bool Selected { get; set; }

            private GUIComponentImage Icon;
            private GUIComponentImage SelectionIcon;
            private GUIComponentImage SelectionIconOverlay;

            private GUIComponentAnimation ActivateAnim;

            public UpgradeComponent(UpgradeData upgradeData, Vector2 location) : base(location)
            {
                Data = upgradeData;
                Name = upgradeData.m_name;
                IconName = upgradeData.Graphic;
                Icon = new GUIComponentImage(location);
                Icon.setJustification(Justification.CENTER);
                Icon.setVerticalJustification(VerticalJustification.CENTER);

                Icon.WobbleDistance = 4;
                Icon.WobbleSpeed = 0.008f;
                // The wobble shift is randomised, which keeps the icons from moving in unison.
                Icon.randomizeWobbleShift(60);

                // The indicator and animation start 260 above the icon; onBottomRow later moves
                // them below it.
                location.Y -= 260;

                SelectionIcon = new GUIComponentImage(location);
                SelectionIcon.setTexture("GUI\\Shell\\shrine_button_off");
                SelectionIcon.setJustification(Justification.CENTER);
                SelectionIcon.setVerticalJustification(VerticalJustification.CENTER);

                SelectionIconOverlay = new GUIComponentImage(location);
                SelectionIconOverlay.setTexture("GUI\\Shell\\shrine_button_on");
                SelectionIconOverlay.setJustification(Justification.CENTER);
                SelectionIconOverlay.setVerticalJustification(VerticalJustification.CENTER);
                // The "on" overlay starts fully faded out; setupStatus fades it in over 0.3 s.
                SelectionIconOverlay.fadeOutOverDuration(0);

                ActivateAnim = new GUIComponentAnimation(SelectionIcon.getLocation());

                slot(Name, IconName);
            }

            /// <summary>
            /// The overlay and the animation are advanced here so their fades and frames progress.
            /// </summary>
            public override void Update(float ticksPerSecond)
            {
                base.Update(ticksPerSecond);
                SelectionIconOverlay.Update(ticksPerSecond);
                ActivateAnim.Update(ticksPerSecond);
            }

            public void playAnim()
            {
                ActivateAnim.setAnimation("ShrineInvoke");
            }

            public void onBottomRow()
            {
                Vector2 loc = Icon.getLocation();
                loc.Y += 230;
                SelectionIcon.setLocation(loc);
                SelectionIconOverlay.setLocation(loc);
                ActivateAnim.setLocation(loc);
            }

            /// <summary>
            /// A locked component never changes state. Otherwise Selected flips, and turning on
            /// fades the overlay in and plays the ShrineInvoke animation, while turning off only
            /// fades the overlay out.
            /// </summary>
            public void setupStatus()
            {
                if (Locked)
                {
                    return;
                }
                
                Selected = !Selected;

                if (Selected)
                {
                    SelectionIconOverlay.fadeInOverDuration(0.3f);
                    playAnim();
                }
                else
                {
                    SelectionIconOverlay.fadeOutOverDuration(0.3f);
                }
            }

            /// <summary>
            /// Only unlocked components play the InvokeRenounce cue, plus the first rank's audio
            /// cue once when the upgrade has at least one rank.
            /// </summary>
            public override void onClicked(PlayerIndex playerIndex)
            {
                base.onClicked(playerIndex);
                setupStatus();

                if(!Locked)
                {
                    AudioManager.PlayCue("InvokeRenounce");
                    if(Data.m_ranks.Count > 0)
                    {
                        ProgressManager.playCueOnce(Data.m_ranks[0].AudioCue);
                    }
                }
            }

            /// <summary>
            /// A null icon leaves the texture unset. The command value becomes the upgrade's name.
            /// </summary>
            private void slot(string name, string icon)
            {
                Name = name;
                IconName = icon;
                if (icon != null)
                {
                    Icon.setTexture(icon);
                }

                setCommandValue(name);
            }

            public override void clear()
            {
                base.clear();
                Icon.clear();
            }

            /// <summary>
            /// Clears the icon texture and the command, so a locked cell shows no icon and carries
            /// no command value.
            /// </summary>
            public void setLocked()
            {
                Locked = true;
                Icon.clear();
                clearCommand();
            }

            public void select()
            {
                Icon.setColor(Color.Transparent);
            }

            public void deselect()
            {
                Icon.setColor(Color.White);
            }

            /// <summary>
            /// While Pulse is set, the icon scale swings between 1 and 1.25 times Scale. Highlight
            /// forces a white tint. Drawing order puts the overlay above the indicator and the
            /// animation above both.
            /// </summary>
            public override void Draw(SpriteBatch spriteBatch)
            {
                float scale = Scale;
                if(Pulse)
                {
                    scale *= GUIFlasher.getCurrentValue(1, 1.25f, 0.025f);
                }

                Icon.setScale(scale);

                if (Highlight)
                {
                    Icon.setColor(Color.White);
                }

                Icon.Draw(spriteBatch);
                SelectionIcon.Draw(spriteBatch);
                SelectionIconOverlay.Draw(spriteBatch);

                ActivateAnim.Draw(spriteBatch);

                base.Draw(spriteBatch);
            }

            public override bool isSelectable()
            {
                return true;
            }

            /// <summary>
            /// The area is a fixed 150 by 150 from m_location, regardless of the icon texture size.
            /// </summary>
            public override Rectangle getArea()
            {
                return Functions.getRectangle(m_location, new Point(150, 150));
            }

            /// <summary>
            /// Child images are scaled along with the cell so they stay aligned with it.
            /// </summary>
            public override void modifyScale(float modifier)
            {
                base.modifyScale(modifier);
                Icon.modifyScale(modifier);
                SelectionIcon.modifyScale(modifier);
                SelectionIconOverlay.modifyScale(modifier);
                ActivateAnim.modifyScale(modifier);
            }

            public override void setScaledLocation(float x, float y, Flush flush)
            {
                base.setScaledLocation(x, y, flush);
                Icon.scaleLocation(flush);
                SelectionIcon.scaleLocation(flush);
                SelectionIconOverlay.scaleLocation(flush);
                ActivateAnim.scaleLocation(flush);
            }
        }
    }
}
