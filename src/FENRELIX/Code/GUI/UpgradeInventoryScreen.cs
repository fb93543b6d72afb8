/*
 * Lists the first player unit's unlocked upgrades in a vertical scroll pane and lets the player
 * put one into the loadout slot this screen was opened from. The constructor adds upgrades with no
 * rank first, then ranked ones, which are dimmed. Each frame, Update copies the pane's selection
 * into the details panel, marks it viewed, and fades the scroll arrows. After a short delay, input
 * can cancel or equip. Equipping moves the rank from the slot's old upgrade to the new one, fills
 * the slot, and leaves through exit, which calls the origin screen's onChildExited.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.GUI
{
    public class UpgradeInventoryScreen : MenuScreen
    {
        /// <summary>
        /// The screen that gets onChildExited when this one closes; it may be null, and exit checks
        /// for that.
        /// </summary>
        UpgradeLoadoutScreen m_originScreen;
        /// <summary>
        /// The loadout slot being filled; its Name is the upgrade it holds now, and equipUpgrade
        /// sets that upgrade's rank back to 0.
        /// </summary>
        private UpgradeLoadoutScreen.UpgradeComponent m_slot;

        GUIComponentVerticalScrollPane m_upgradePane;
        GUIComponentText m_nameText;
        GUIComponentText m_statusText;
        GUIComponentImage m_watermarkIcon;
        GUIComponentTextBox m_description;

        /// <summary>
        /// The two arrows only appear when the pane holds six or more rows; see Update.
        /// </summary>
        GUIComponentImage m_upArrow;
        GUIComponentImage m_downArrow;

        public UpgradeInventoryScreen(ScreenManager screenManager, UpgradeLoadoutScreen originScreen,
            UpgradeLoadoutScreen.UpgradeComponent upgradeSlot)
            : base(screenManager)
        {
            m_originScreen = originScreen;
            m_slot = upgradeSlot;
            m_drawBorder = false;

            setBackColor(Color.Black.setOpacity(0.85f));
            m_gamepadLocation = GamepadLocation.BOTTOM_RIGHT;

            createBackgroundImage("Screen_Pack").shiftLocation(new Vector2(-50, 20));
            Vector2 location = this.m_location;
            location.Y = GUIConstants.NATIVE_TITLE_SAFE_AREA.Top + 147;

            m_titleText = createTitleText();
            m_titleText.setLocation(new Vector2(730, 162));
            m_titleText.setText(GameDataManager.getDisplayName("Equip"));

            #region UpArrow
            m_upArrow = new GUIComponentImage(new Vector2(732.0f, 250.0f));
            m_upArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
            m_upArrow.setJustification(GUIComponent.Justification.CENTER);
            m_upArrow.setVerticalJustification(GUIComponent.VerticalJustification.CENTER);
            m_upArrow.setAngle(Math.PI / 2);
            m_upArrow.FadeOpacity = 0.0f;
            m_upArrow.WobbleDistance = 8.0f;
            m_upArrow.WobbleSpeed = 0.03f;
            addComponent(m_upArrow);
            #endregion

            location.Y += 40;
            location.Y += 95;
            // Saved so the details column can go back to the pane's top height later.
            float heightTop = location.Y;
            location.X = m_location.X + -480.0f;
            // The pane's area starts 265 px left of and 55 px above the pane origin and is 880 by
            // 600 px.
            Rectangle area = new Rectangle((int)location.X - 265, (int)location.Y - 55, 880, 600);
            m_upgradePane = new GUIComponentVerticalScrollPane(location, 100.0f, 600.0f, area);

            addComponent(m_upgradePane);

            // Two lists so that unranked upgrades are added to the pane ahead of ranked ones.
            List<UpgradeData> boughtUpgrades = new List<UpgradeData>();
            List<UpgradeData> availableUpgrades = new List<UpgradeData>();
            foreach (UpgradeData upgrade in PlayerManager.getFirstPlayerUnit().getData().Upgrades)
            {
                // Upgrades without a Graphic are skipped, because the row icon and the watermark
                // both need one; so are upgrades without the unlocked flag.
                if (upgrade.Graphic == null ||
                    !ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_UNLOCKED, upgrade.m_name))
                    continue;

                // A rank above 0 means the upgrade is already in a slot; such upgrades go at the
                // end of the list.
                if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, upgrade.m_name) > 0)
                {
                    boughtUpgrades.Add(upgrade);
                }
                else
                {
                    availableUpgrades.Add(upgrade);
                }
            }

            foreach (var u in availableUpgrades)
            {
                addWeaponButton(u, location);
            }

            foreach (var u in boughtUpgrades)
            {
                addWeaponButton(u, location);
            }

            // Gives the screen the same selection the pane already has, so the first frame's
            // details and input match it.
            if (m_upgradePane.getSelected() != null)
                selectComponent(m_upgradePane.getSelected());

            #region DownArrow
            m_downArrow = new GUIComponentImage(new Vector2(732.0f, 930.0f));
            m_downArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
            m_downArrow.setJustification(GUIComponent.Justification.CENTER);
            m_downArrow.setVerticalJustification(GUIComponent.VerticalJustification.CENTER);
            // The same texture as the up arrow, rotated 3π/2 instead of π/2 so that it points the
            // other way.
            m_downArrow.setAngle(Math.PI * 1.5);
            m_downArrow.FadeOpacity = 0.0f;
            m_downArrow.WobbleDistance = 8.0f;
            m_downArrow.WobbleSpeed = 0.03f;
            m_downArrow.WobbleShift = 30;
            addComponent(m_downArrow);
            #endregion

            location.X = m_location.X + 50.0f;
            location.Y = heightTop;
            m_nameText = new GUIComponentText(new Vector2(1405.0f, 200.0f));
            m_nameText.setFont(Fonts.MEDIUM_LETTERS);
            m_nameText.centerVertically();
            m_nameText.setJustification(GUIComponent.Justification.CENTER);
            // For any language but the default, the heading name is drawn at 82% scale.
            if (!Localization.isDefaultLang())
                m_nameText.modifyScale(0.82f);
            addComponent(m_nameText);

            m_statusText = new GUIComponentText(new Vector2(1200.0f, 300.0f));
            m_statusText.setFont(Fonts.MEDIUM_LETTERS);
            m_statusText.centerVertically();
            m_statusText.setTextColor(Color.Black);
            addComponent(m_statusText);

            m_watermarkIcon = new GUIComponentImage(new Vector2(1405.0f, 375.0f));
            m_watermarkIcon.setJustification(GUIComponent.Justification.CENTER);
            m_watermarkIcon.setVerticalJustification(GUIComponent.VerticalJustification.CENTER);
            m_watermarkIcon.setScale(1.8f);
            m_watermarkIcon.setColor(Color.White.setOpacity(0.2f));
            addComponent(m_watermarkIcon);

            location.Y += 50;
            m_description = new GUIComponentTextBox(new Vector2(1190.0f, 350.0f));
            m_description.setSize(432, 450);
            m_description.setTextColor(Color.Black);
            m_description.DrawOutline = false;
            addComponent(m_description);

            GUIComponentButton cancelButton = createCancelButton(this);
            cancelButton.setText(GameDataManager.getDisplayName("Shell_Back"));
            cancelButton.setPressSound("MenuClose");
            // With a mouse, only the back button is shown, moved by (-162, -6); otherwise a Select
            // button is added as well.
            if (ConfigOptions.UseMouse)
                cancelButton.shiftLocation(new Vector2(-162, -6));
            else
            {
                GUIComponentButton confirmButton = createConfirmButton(this);
                confirmButton.setText(GameDataManager.getDisplayName("Select"));
                // No press sound here; a successful equip plays its own cue.
                confirmButton.setPressSound(null);
            }
            // Runs after every component is added, so all of them get scaled.
            scaleForResolution();

            AudioManager.PlayCue("MenuOpen");
        }

        /// <summary>
        /// Builds one pane row. A ranked upgrade is dimmed, and equipUpgrade refuses dimmed rows.
        /// Upgrades without the viewed flag get the NEW marker.
        /// </summary>
        private void addWeaponButton(UpgradeData upgradeData, Vector2 location)
        {
            var button = new UpgradeComponent(upgradeData, location);

            if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, upgradeData.m_name) > 0)
                button.Dim = true;

            m_upgradePane.addItem(button);

            if (!ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_VIEWED, upgradeData.m_name))
                button.markNew();
        }

        #region Update
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Runs every frame, so the details panel always shows the current selection.
            updateSelected();

            // Both arrows fade in, then the one at the end the selection has reached fades out.
            // Example: with 8 rows and the first one selected, the up arrow fades and the down
            // arrow stays.
            if (m_upgradePane.getItemCount() >= 6)
            {
                m_upArrow.fadeInOverDuration(0.2f);
                m_downArrow.fadeInOverDuration(0.2f);

                if (m_upgradePane.isFirstSelected())
                    m_upArrow.fadeOutOverDuration(0.2f);
                else if (m_upgradePane.isLastSelected())
                    m_downArrow.fadeOutOverDuration(0.2f);
            }
            else
            {
                m_upArrow.fadeOutOverDuration(0.2f);
                m_downArrow.fadeOutOverDuration(0.2f);
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        private void updateSelected()
        {
            // Only UpgradeComponent rows feed the details panel; anything else leaves it
            // unchanged.
            var selected = m_upgradePane.getSelected() as UpgradeComponent;
            if (selected != null)
            {
                selected.Highlight = true;

                // Dim is true exactly for upgrades with a rank above 0, so those are shown as
                // already active.
                if (selected.Dim)
                    m_statusText.setText(GameDataManager.getDisplayName("Already Active"));
                else
                    m_statusText.setText(GameDataManager.getDisplayName("Available"));

                m_nameText.setText(GameDataManager.getDisplayName(selected.Data.m_name));

                m_watermarkIcon.setTexture(selected.Data.Graphic);
                m_description.setStatSource(selected.Data);
                m_description.setText(GameDataManager.getDescription(selected.Data.m_name));
                // Saves the viewed flag for later visits. markViewed lets the row hide its NEW
                // marker once the selection moves away.
                ProgressManager.setFlag(ProgressManager.FlagSet.UPGRADES_VIEWED, selected.Data.m_name);
                selected.markViewed();
            }
        }
        #endregion

        #region Input
        public override void HandleInput(InputHandler input)
        {          
            // Input is ignored for the first 0.35 s after opening, so the press that opened the
            // screen cannot also act on it.
            if (!FENRELIX.ScreenManager.isTimePast(OpenTime + 0.35f))
                return;

            // Input is blocked while the info text is still visible.
            if (m_infoText != null && m_infoText.FadeOpacity > 0)
                return;

            // Cancel, Start and Back all close the screen the same way.
            if (input.wasCancelPressed() || input.wasButtonPressed(Buttons.Start) || input.wasButtonPressed(Buttons.Back))
            {
                exit();
            }

            // This calls handleCommands which checks for clicks on buttons
            base.HandleInput(input);

            var selected = m_upgradePane.getSelected() as UpgradeComponent;
            if (input.wasSelectPressed() && selected != null)
            {
                // With a mouse, select only equips when the cursor is inside the pane's scroll
                // area, so a click on the back button does not also equip the selected row.
                if (!ConfigOptions.UseMouse || isCursorInScrollArea(m_upgradePane))
                    equipUpgrade(selected);
            }

            handleListScrolling(input, m_upgradePane, selected);
        }
        #endregion  

        #region Handle Command
        /// <summary>
        /// Closes this screen and then tells the origin screen that its child has exited.
        /// </summary>
        private void exit()
        {
            ExitScreen();
            var player = PlayerManager.getFirstPlayerUnit();
            Weapon current = player.getEquippedWeapon(Weapon.SlotType.SPECIAL);
            if (m_originScreen != null)
            {
                m_originScreen.onChildExited();
            }
        }

        /// <summary>
        /// Moves the rank from the slot's current upgrade to the chosen one. Example: the slot
        /// holds A and B is chosen; A's rank becomes 0, B's becomes 1, and the slot shows B. On the
        /// next visit, A is available and B is dimmed.
        /// </summary>
        private void equipUpgrade(UpgradeComponent upgrade)
        {
            if (upgrade.Dim)
                return;

            // A slot with no Name holds nothing, so there is no rank to clear.
            if (m_slot.Name != null)
                ProgressManager.setCounter(ProgressManager.CounterSet.UPGRADE_RANKS, m_slot.Name, 0);

            ProgressManager.setCounter(ProgressManager.CounterSet.UPGRADE_RANKS, upgrade.Data.m_name, 1);
            m_slot.slot(upgrade.Data.m_name, upgrade.Data.Graphic);
            exit();
            AudioManager.PlayCue("DistilleryBottleReplace");
        }

        /// <summary>
        /// Replaces the base command handling. Only CANCEL does anything here; any other activated
        /// command is just reset. The method returns after the first activated command, so each
        /// call handles at most one.
        /// </summary>
        protected override void handleCommands()
        {
            foreach (GUIComponent component in m_components)
            {
                ComponentCommand command = component.getCommand();
                if (command == null)
                {
                    continue;
                }

                if (command.Activated)
                {
                    if (command.m_type.Equals("CANCEL"))
                    {
                        this.exit();
                    }
                    command.Activated = false;
                    return;
                }
            }
        }
        #endregion

        #region UnloadContent
        public override void UnloadContent()
        {

        }
        #endregion

        /// <summary>
        /// One list row with a NEW marker, a highlight bar, count text, an icon and a name, all
        /// positioned relative to the row location. It tells the pane its area, selectability and
        /// selection changes.
        /// </summary>
        private class UpgradeComponent : GUIComponent
        {
            private GUIComponentImage NewMarker;
            private GUIComponentImage TextHighlight;

            private GUIComponentImage Icon;

            private bool m_viewed;

            public UpgradeData Data { get; private set; }
            private GUIComponentText CountText { get; set; }
            private GUIComponentText NameText { get; set; }

            public bool Highlight { get; set; }
            public bool Dim { get; set; }

            public UpgradeComponent(UpgradeData data, Vector2 location) :base(location)
            {
                Data = data;

                // Child offsets from the row origin: the marker is at -100 and the highlight at
                // +252. Count, icon and name follow from the running changes below: -70, then -20,
                // then +50.
                NewMarker = new GUIComponentImage(new Vector2(location.X - 100.0f, location.Y));
                MenuScreen.setupNewMarker(NewMarker);

                TextHighlight = new GUIComponentImage(new Vector2(location.X + 252, location.Y));
                TextHighlight.setJustification(Justification.CENTER);
                TextHighlight.setTexture("GUI\\Shell\\lost_and_found_highlight");

                location.X += -70;
                CountText = new GUIComponentText(location);
                CountText.setFont(Fonts.MEDIUM_LETTERS);
                CountText.setJustification(Justification.RIGHT);
                CountText.centerVertically();

                location.X += 50;
                Icon = new GUIComponentImage(location);
                Icon.setScale(0.44f);
                Icon.setJustification(Justification.CENTER);
                Icon.setTexture(Data.Graphic);

                location.X += 70;
                NameText = new GUIComponentText(location);
                NameText.setFont(Fonts.MEDIUM_LETTERS);
                NameText.centerVertically();
                NameText.setText(GameDataManager.getDisplayName(Data.m_name));
                if (!Localization.isDefaultLang())
                    NameText.modifyScale(0.8f);
                // The row carries a SELECT_WEAPON command whose value is the upgrade name.
                setCommand("SELECT_WEAPON");
                setCommandValue(Data.m_name);
            }

            #region Update
            /// <summary>
            /// The NEW marker hides only when the row has been viewed and is no longer highlighted,
            /// so it stays visible while the row is still selected.
            /// </summary>
            public override void Update(float ticksPerSecond)
            {
                base.Update(ticksPerSecond);
                
                if (m_viewed && !Highlight)
                    NewMarker.hide();
            }

            public void markNew()
            {
                NewMarker.show();
            }

            public void markViewed()
            {
                m_viewed = true;
            }

            /// <summary>
            /// Shows the row as unknown: dimmed, with a placeholder icon and name and no command.
            /// </summary>
            public void setLocked()
            {
                Dim = true;
                Icon.setTexture("GUI\\Icons\\Icon_Unknown");
                NameText.setText(GameDataManager.getDisplayName("? ? ?"));
                clearCommand();
            }
            #endregion

            #region Selected Logic
            public void select()
            {
                Icon.setColor(Color.Lime);
            }

            public void deselect()
            {
                Icon.setColor(Color.White);
            }
            #endregion

            #region Component Logic
            /// <summary>
            /// The hit area joins the icon and name bounds and adds 8 px above and below; the
            /// marker and highlight are not included.
            /// </summary>
            public override Rectangle getArea()
            {
                Rectangle rectangle = Rectangle.Union(Icon.getArea(), NameText.getArea());
                rectangle.Inflate(0, 8);
                return rectangle;
            }

            public override void Draw(SpriteBatch spriteBatch)
            {
                NewMarker.Draw(spriteBatch);

                if (Highlight)
                    TextHighlight.Draw(spriteBatch);

                // Colours are set again on every draw from Dim, so changing Dim takes effect on
                // the next frame.
                if (Dim)
                {
                    Color dim = new Color(0.65f, 0.65f, 0.65f, 0.5f);
                    CountText.setTextColor(dim);
                    NameText.setTextColor(new Color(0.1f, 0.1f, 0.1f, 0.3f));
                    Icon.setColor(dim);
                }
                else
                {
                    CountText.setTextColor(Color.Black);
                    NameText.setTextColor(Color.Black);
                    Icon.setColor(Color.White);
                }

                CountText.Draw(spriteBatch);
                Icon.Draw(spriteBatch);
                NameText.Draw(spriteBatch);

                base.Draw(spriteBatch);
            }

            /// <summary>
            /// Passes the same scale factor to every child so they stay in proportion with the row.
            /// </summary>
            public override void modifyScale(float modifier)
            {
                base.modifyScale(modifier);

                NewMarker.modifyScale(modifier);
                TextHighlight.modifyScale(modifier);
                Icon.modifyScale(modifier);
                CountText.modifyScale(modifier);
                NameText.modifyScale(modifier);
            }

            public override void setLocation(Vector2 location)
            {
                // The offset is taken before base.setLocation changes m_location; after that, each
                // child moves by the same offset.
                var translation = location - m_location;
                
                base.setLocation(location);

                // Same as unscaled translation for modified menu resolutions
                NewMarker.shiftLocation(translation);
                TextHighlight.shiftLocation(translation);
                Icon.shiftLocation(translation);
                CountText.shiftLocation(translation);
                NameText.shiftLocation(translation);
            }

            /// <summary>
            /// Each child re-scales its own location with the same flush setting the row used.
            /// </summary>
            public override void setScaledLocation(float x, float y, GUIComponent.Flush flush)
            {
                base.setScaledLocation(x, y, flush);

                NewMarker.scaleLocation(flush);
                TextHighlight.scaleLocation(flush);
                Icon.scaleLocation(flush);
                CountText.scaleLocation(flush);
                NameText.scaleLocation(flush);
            }
            #endregion

            public override bool isSelectable() { return true; }
            /// <summary>
            /// Selection changes in the pane switch the highlight bar that Draw shows.
            /// </summary>
            public override void onSelected()
            {
                Highlight = true;

                base.onSelected();
            }
            public override void onUnselected()
            {
                Highlight = false;

                base.onUnselected();
            }
        } 
    }
}
