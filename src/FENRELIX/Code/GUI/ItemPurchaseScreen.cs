/*
 * Shows a scrollable shop list built from the store counters in ProgressManager and lets the
 * player spend money on weapons, seeds and upgrades. The constructor fills one scroll pane with
 * ItemComponent rows in four passes, pauses the world and hides the in-game UI except the money
 * display. Each Update refreshes the detail panel for the selected row, marks it viewed, recolors
 * costs by affordability and fades the scroll arrows. A confirmed selection runs makePurchase,
 * which charges the cost and calls purchase to grant the item and decrement its counter, removing
 * the row at zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.GUI
{
    public class ItemPurchaseScreen : MenuScreen
    {
        /// <summary>
        /// Picks which grant branch purchase takes; the constructor sets one per source list, and
        /// both upgrade passes use UPGRADE.
        /// </summary>
        private enum ItemType { WEAPON, UPGRADE, SEED };

        /// <summary>
        /// One shop row: a count, icon, name and cost laid out left to right around the row
        /// location, plus a new-item marker and a highlight image, all kept in step by the
        /// overrides below. Activating it issues SELECT_WEAPON with the item name as its value,
        /// whatever its type.
        /// </summary>
        private class ItemComponent : GUIComponent
        {
            public string Name { get; private set; }
            public int Cost { get; private set; }
            /// <summary>
            /// Remaining stock; setCount keeps this and the count text in step.
            /// </summary>
            public int Count { get; private set; }
            public ItemType Type { get; private set; }

            // Data for displaying description
            public string TypeId { get; set; }
            public string SubTypeId { get; set; }
            /// <summary>
            /// Starts as the item name and is the key for both the display name and the description
            /// in updateSelected; seed rows may swap it for the generator's unusable-text id.
            /// </summary>
            public string TextId { get; set; }
            /// <summary>
            /// Passed to the description box in updateSelected; only upgrade rows set it, so other
            /// rows pass null.
            /// </summary>
            public UpgradeData StatSource { get; set; }

            private GUIComponentText CountText { get; set; }
            private GUIComponentText NameText { get; set; }
            public GUIComponentText CostText { get; private set; }
            public GUIComponentImage CostImage { get; private set; }

            /// <summary>
            /// Set by onSelected, onUnselected and updateSelected; while true, Draw shows the
            /// highlight image and Update keeps the new marker visible.
            /// </summary>
            public bool Highlight { get; set; }
            /// <summary>
            /// Set by setLocked; once true, Draw greys the name on every frame, and this class
            /// never resets it.
            /// </summary>
            public bool Dim { get; set; }

            private GUIComponentImage NewMarker;
            private GUIComponentImage TextHighlight;
            private GUIComponentImage Icon;

            /// <summary>
            /// Set by markViewed; Update hides the new marker only when this is true and the row is
            /// not highlighted, so the marker stays until the player moves off the row.
            /// </summary>
            private bool m_viewed = false;

            public ItemComponent(string name, ItemType type, int count, string icon,
                int cost, Microsoft.Xna.Framework.Vector2 location) : base(location)
            {
                Name = name;
                Type = type;
                Cost = cost;
                TextId = Name;

                // Offsets are relative to the row's x: the marker sits at x-145 and the highlight
                // at x+252, both before location is changed below.
                NewMarker = new GUIComponentImage(new Microsoft.Xna.Framework.Vector2(
                    location.X - 145, location.Y));
                MenuScreen.setupNewMarker(NewMarker);

                TextHighlight = new GUIComponentImage(new Microsoft.Xna.Framework.Vector2(
                    location.X + 252, location.Y));
                TextHighlight.setJustification(Justification.CENTER);
                TextHighlight.setTexture("GUI\\Shell\\lost_and_found_highlight");

                // location.X is walked rightward: x-70 for the right-justified count, x-20 for the
                // icon, x+50 for the name, and the cost text and image both at x+50+515 = x+565.
                location.X += -70;
                CountText = new GUIComponentText(location);
                CountText.setFont(Fonts.MEDIUM_LETTERS);
                CountText.setJustification(Justification.RIGHT);
                CountText.centerVertically();
                location.X += 50;
                Icon = new GUIComponentImage(location);
                Icon.setTexture(icon);
                Icon.setScale(0.45f);
                Icon.setJustification(Justification.CENTER);
                // Icon scale defaults to 0.45 and weapons use 0.32. Any icon path containing
                // "Lush" uses 0.15; that check comes last, so it wins even for weapons. The null
                // check keeps Contains off a null path.
                if (type == ItemType.WEAPON)
                {
                    Icon.setScale(0.32f);
                }
                if (icon != null && icon.Contains("Lush"))
                {
                    Icon.setScale(0.15f);
                }
                location.X += 70;
                NameText = new GUIComponentText(location);
                NameText.setFont(Fonts.MEDIUM_LETTERS);
                NameText.centerVertically();
                NameText.setText(GameDataManager.getDisplayName(name));
                if (!Localization.isDefaultLang())
                {
                    NameText.modifyScale(0.8f);
                }

                // The cost text is right-justified and the cost image left-justified on the same
                // anchor, so the number ends where the icon begins.
                CostText = new GUIComponentText(location + new Microsoft.Xna.Framework.Vector2(515, 0));
                CostText.setFont(Fonts.MEDIUM_LETTERS);
                CostText.addNumber(cost);
                CostText.setJustification(Justification.RIGHT);
                CostText.centerVertically();

                CostImage = new GUIComponentImage(location + new Microsoft.Xna.Framework.Vector2(515, 0));
                CostImage.setTexture("GUI\\Icons\\Icon_Fragment");
                CostImage.setJustification(Justification.LEFT);
                CostImage.setVerticalJustification(VerticalJustification.CENTER);
                CostImage.setScale(1.5f);

                // Must run after CountText is created, because setCount writes into it.
                setCount(count);

                // Every row gets the same command, with its name as the value; setLocked is the
                // only place that clears it.
                setCommand("SELECT_WEAPON");
                setCommandValue(name);
            }

            /// <summary>
            /// markNew is the only place that shows the new marker, and this method is the only
            /// place that hides it.
            /// </summary>
            public override void Update(float ticksPerSecond)
            {
                base.Update(ticksPerSecond);

                if (m_viewed && !Highlight)
                {
                    NewMarker.hide();
                }
            }

            /// <summary>
            /// The count text becomes the number followed by "x", so a count of 3 reads "3x";
            /// makePurchase calls this with the counter value after the decrement.
            /// </summary>
            public void setCount(int count)
            {
                Count = count;
                CountText.setNumber(Count);
                CountText.addText("x");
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
            /// Turns the row into an unknown placeholder: dimmed, with a generic icon and name, and
            /// with no command, so activating it sends nothing.
            /// </summary>
            public void setLocked()
            {
                Dim = true;
                Icon.setTexture("GUI\\Icons\\Icon_Unknown");
                NameText.setText(GameDataManager.getDisplayName("? ? ?"));
                clearCommand();
            }

            public void select()
            {
                Icon.setColor(Microsoft.Xna.Framework.Color.White);
            }

            public void deselect()
            {
                Icon.setColor(Microsoft.Xna.Framework.Color.White);
            }

            /// <summary>
            /// The child images and texts are separate components, so scale and position must be
            /// forwarded to each one; a child left out would stay misplaced after a resolution
            /// change.
            /// </summary>
            public override void modifyScale(float modifier)
            {
                base.modifyScale(modifier);

                NewMarker.modifyScale(modifier);
                TextHighlight.modifyScale(modifier);
                Icon.modifyScale(modifier);
                NameText.modifyScale(modifier);
                CountText.modifyScale(modifier);
                CostText.modifyScale(modifier);
                CostImage.modifyScale(modifier);
            }

            public override void setLocation(Microsoft.Xna.Framework.Vector2 location)
            {
                // The delta must be taken before base.setLocation overwrites m_location. Shifting
                // the children by it keeps the row's layout offsets, so a move from (100,300) to
                // (100,200) moves every child by (0,-100).
                Microsoft.Xna.Framework.Vector2 delta = location - m_location;

                base.setLocation(location);
                NewMarker.shiftLocation(delta);
                TextHighlight.shiftLocation(delta);
                Icon.shiftLocation(delta);
                NameText.shiftLocation(delta);
                CountText.shiftLocation(delta);
                CostText.shiftLocation(delta);
                CostImage.shiftLocation(delta);
            }

            /// <summary>
            /// The children rescale their own stored locations with the same flush mode, so they
            /// stay aligned with the row.
            /// </summary>
            public override void setScaledLocation(float x, float y, GUIComponent.Flush flush)
            {
                base.setScaledLocation(x, y, flush);

                NewMarker.scaleLocation(flush);
                TextHighlight.scaleLocation(flush);
                Icon.scaleLocation(flush);
                NameText.scaleLocation(flush);
                CountText.scaleLocation(flush);
                CostText.scaleLocation(flush);
                CostImage.scaleLocation(flush);
            }

            /// <summary>
            /// Draw order sets the layering: the marker and count first, the highlight before the
            /// icon and name so it sits behind them, and the base component last.
            /// </summary>
            public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
            {
                NewMarker.Draw(spriteBatch);
                CountText.Draw(spriteBatch);

                // While pulsing, the icon scale swings between Scale and 1.25 times Scale through
                // GUIFlasher, which replaces the type-based scale from the constructor on each
                // frame.
                if (Pulse)
                {
                    float scale = Scale * GUIFlasher.getCurrentValue(1, 1.25f, 0.025f);
                    Icon.setScale(scale);
                }

                if (Highlight)
                {
                    TextHighlight.Draw(spriteBatch);
                }

                // The grey at half opacity is reapplied on every draw, so it overrides any other
                // color set on the name.
                if (Dim)
                {
                    Microsoft.Xna.Framework.Color c = new Microsoft.Xna.Framework.Color(
                        0.65f, 0.65f, 0.65f, 0.5f);
                    NameText.setTextColor(c);
                }
                Icon.Draw(spriteBatch);
                NameText.Draw(spriteBatch);
                CostText.Draw(spriteBatch);
                CostImage.Draw(spriteBatch);

                base.Draw(spriteBatch);
            }

            /// <summary>
            /// The hit area covers only the icon and the name, grown by 8 units above and below;
            /// the count and the cost lie outside it.
            /// </summary>
            public override Microsoft.Xna.Framework.Rectangle getArea()
            {
                Microsoft.Xna.Framework.Rectangle area = Microsoft.Xna.Framework.Rectangle.Union(Icon.getArea(),
                    NameText.getArea());
                area.Inflate(0, 8);
                return area;
            }

            /// <summary>
            /// Called for every row on each Update, so the colors follow money changes right after
            /// a purchase. Money below the cost gives translucent dark red, and money equal to or
            /// above it gives green.
            /// </summary>
            public void checkAffordable()
            {
                if (ProgressHelper.getMoney() < Cost)
                {
                    CostText.setTextColor(new Microsoft.Xna.Framework.Color(151, 0, 0, 89));
                }
                else
                {
                    CostText.setTextColor(Microsoft.Xna.Framework.Color.Green);
                }
            }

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

        /// <summary>
        /// Static, so it outlives each screen instance: holds the hub map-load counter as of the
        /// last purchase cue attempt. The starting value of -1 lets the first purchase after
        /// startup qualify.
        /// </summary>
        private static int s_previousNumHubLoads = -1;
        private const string ITEM_PURCHASED_FLAG = "ITEM_PURCHASED";

        /// <summary>
        /// May be null; exit calls its onChildExited when it is set.
        /// </summary>
        private MenuScreen m_originScreen;

        private GUIComponentVerticalScrollPane m_weaponPane;
        private GUIComponentText m_nameText;
        private GUIComponentText m_typeText;
        private GUIComponentTextBox m_description;
        private GUIComponentImage m_watermarkIcon;

        private GUIComponentImage m_upArrow;
        private GUIComponentImage m_downArrow;

        /// <summary>
        /// Builds the screen in order: background and title, up arrow, pane rows, down arrow,
        /// character art, detail panel and buttons. scaleForResolution then runs before the world
        /// is paused and the player is stopped.
        /// </summary>
        public ItemPurchaseScreen(ScreenManager screenManager, MenuScreen originScreen) : base(screenManager)
        {
            m_originScreen = originScreen;
            m_gamepadLocation = MenuScreen.GamepadLocation.BOTTOM_RIGHT;
            
            MenuScreen.createBackgroundImage(this, "lost_and_found_bg");
            Microsoft.Xna.Framework.Vector2 location = m_location;
            // The first row's y is the title-safe top plus 147, then plus 40 and 110, so top +
            // 297; infoY keeps that value.
            location.Y = GUIConstants.NATIVE_TITLE_SAFE_AREA.Top + 147;

            m_titleText = MenuScreen.createTitleText(this);
            m_titleText.setLocation(new Microsoft.Xna.Framework.Vector2(730, 162));
            m_titleText.setText(GameDataManager.getDisplayName("Now Available"));

            m_upArrow = new GUIComponentImage(new Microsoft.Xna.Framework.Vector2(732, 250));
            m_upArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
            m_upArrow.setJustification(Justification.CENTER);
            m_upArrow.setVerticalJustification(VerticalJustification.CENTER);
            m_upArrow.setAngle(Math.PI / 2);
            m_upArrow.FadeOpacity = 0.0f;
            m_upArrow.WobbleDistance = 8;
            m_upArrow.WobbleSpeed = 0.03f;
            addComponent(m_upArrow);

            location.Y += 40;
            location.Y += 110;
            
            float infoY = location.Y;

            location.X = m_location.X - 480;

            // The scroll bounds start 265 left of and 55 above the first row location, and are 880
            // wide and 600 tall, matching the pane's height of 600.
            Microsoft.Xna.Framework.Rectangle scrollBounds = new Microsoft.Xna.Framework.Rectangle((int)location.X -
                265, (int)location.Y - 55, 880, 600);
            m_weaponPane = new GUIComponentVerticalScrollPane(location,
                100, 600, scrollBounds, null);
            addComponent(m_weaponPane);

            // Weapon rows skip entries with zero stock, weapons already flagged unlocked, and
            // names without weapon data. An EquipPrereq switches the type to Skill with the prereq
            // as subtype; updateSelected then looks that subtype up as a weapon for the watermark,
            // so it must name a weapon that has data.
            List<KeyValuePair<string, ProgressManager.Counter>> weaponList =
                ProgressHelper.getCounterSetSortedByName(ProgressManager.CounterSet.STORE_WEAPONS);
            if (weaponList != null)
            {
                foreach (KeyValuePair<string, ProgressManager.Counter> entry in weaponList)
                {
                    string name = entry.Key;
                    int count = entry.Value.Value;
                    if (count == 0)
                    {
                        continue;
                    }
                    if (ProgressManager.hasFlag(ProgressManager.FlagSet.WEAPONS_UNLOCKED, name))
                    {
                        continue;
                    }
                    WeaponData weapon = GameDataManager.getWeaponData(name);
                    if (weapon == null)
                    {
                        continue;
                    }

                    ItemComponent item = new ItemComponent(name, ItemType.WEAPON, count,
                        weapon.Icon, weapon.Cost, location);
                    item.TypeId = "SpecialWeaponType";
                    if (weapon.EquipPrereq != null)
                    {
                        item.TypeId = "Skill";
                        item.SubTypeId = weapon.EquipPrereq;
                    }

                    m_weaponPane.addItem(item);

                    // The new marker goes only on names that lack the STORE_ITEMS_VIEWED flag,
                    // which updateSelected sets once a row is selected.
                    if (!ProgressManager.hasFlag(ProgressManager.FlagSet.STORE_ITEMS_VIEWED, name))
                    {
                        item.markNew();
                    }
                }
            }

            // Seed rows are filtered only by stock and generator data, not by an unlocked flag.
            // Names in CONVERSATION_ITEMS get ConversationItemType, and the rest get
            // WeaponUpgradeType.
            List<KeyValuePair<string, ProgressManager.Counter>> seedList =
                ProgressHelper.getCounterSetSortedByName(ProgressManager.CounterSet.STORE_SEEDS);
            if (seedList != null)
            {
                foreach (KeyValuePair<string, ProgressManager.Counter> entry in seedList)
                {
                    string name = entry.Key;
                    int count = entry.Value.Value;
                    if (count == 0)
                    {
                        continue;
                    }

                    GeneratorData generator = GameDataManager.getGeneratorData(name);
                    if (generator == null)
                    {
                        continue;
                    }
                    
                    ItemComponent item = new ItemComponent(name, ItemType.SEED, count,
                        generator.IconName, generator.Cost, location);
                    if (ProgressHelper.CONVERSATION_ITEMS.Contains(name))
                    {
                        item.TypeId = "ConversationItemType";
                    }
                    else
                    {
                        item.TypeId = "WeaponUpgradeType";
                    }

                    m_weaponPane.addItem(item);

                    // When the generator has an unusable-text id and the player has no weapon for
                    // this seed, that id replaces TextId. The detail panel then shows that name
                    // and description, while the row itself keeps the seed's name set in the
                    // constructor.
                    if (generator.UnuseableTextId != null &&
                        !ProgressHelper.hasWeaponForSeed(name))
                    {
                        item.TextId = generator.UnuseableTextId;
                    }

                    if (!ProgressManager.hasFlag(ProgressManager.FlagSet.STORE_ITEMS_VIEWED, name))
                    {
                        item.markNew();
                    }
                }
            }

            // Player upgrades are matched by name in the first player unit's upgrade list, so a
            // player unit must exist when this set is non-null. The price is rank 0's cost, so a
            // matched upgrade needs at least one rank. The inner loop does not break, so if
            // several entries share the name, the last one is used.
            List<KeyValuePair<string, ProgressManager.Counter>> upgradeList =
                ProgressHelper.getCounterSetSortedByName(ProgressManager.CounterSet.STORE_UPGRADES);
            if (upgradeList != null)
            {
                PlayerUnit playerUnit = PlayerManager.getFirstPlayerUnit();
                foreach (KeyValuePair<string, ProgressManager.Counter> entry in upgradeList)
                {
                    string name = entry.Key;
                    int count = entry.Value.Value;
                    if (count == 0)
                    {
                        continue;
                    }

                    if (ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_UNLOCKED, name))
                    {
                        continue;
                    }

                    UpgradeData data = null;
                    foreach (UpgradeData upgradeData in playerUnit.getData().Upgrades)
                    {
                        if (upgradeData.m_name == name)
                        {
                            data = upgradeData;
                        }
                    }

                    if (data == null)
                    {
                        continue;
                    }

                    ItemComponent item = new ItemComponent(name, ItemType.UPGRADE, count,
                        data.Graphic, data.m_ranks[0].m_cost, location);
                    item.TypeId = "PlayerUpgradeType";
                    item.StatSource = data;

                    m_weaponPane.addItem(item);

                    if (!ProgressManager.hasFlag(ProgressManager.FlagSet.STORE_ITEMS_VIEWED, name))
                    {
                        item.markNew();
                    }
                }
            }

            // A second pass over the same STORE_UPGRADES set matches names against the upgrades of
            // the "1_BaseAttacker" unit data and tags them EnemyUpgradeType, under the same stock,
            // unlocked-flag and rank-0 rules as the first pass.
            upgradeList = ProgressHelper.getCounterSetSortedByName(ProgressManager.CounterSet.STORE_UPGRADES);
            if (upgradeList != null)
            {
                UnitData chaserData = GameDataManager.getUnitData("1_BaseAttacker");
                foreach (KeyValuePair<string, ProgressManager.Counter> entry in upgradeList)
                {
                    string name = entry.Key;
                    int count = entry.Value.Value;
                    if (count == 0)
                    {
                        continue;
                    }

                    if (ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_UNLOCKED, name))
                    {
                        continue;
                    }

                    UpgradeData data = null;
                    foreach (UpgradeData upgradeData in chaserData.Upgrades)
                    {
                        if (upgradeData.m_name == name)
                        {
                            data = upgradeData;
                        }
                    }

                    if (data == null)
                    {
                        continue;
                    }

                    ItemComponent item = new ItemComponent(name, ItemType.UPGRADE, count,
                        data.Graphic, data.m_ranks[0].m_cost, location);
                    item.TypeId = "EnemyUpgradeType";
                    item.StatSource = data;

                    m_weaponPane.addItem(item);

                    if (!ProgressManager.hasFlag(ProgressManager.FlagSet.STORE_ITEMS_VIEWED, name))
                    {
                        item.markNew();
                    }
                }
            }

            // Focuses the pane's initial selection so the highlight and detail panel are filled
            // from the first frame; this is skipped when the pane has no rows.
            if (m_weaponPane.getSelected() != null)
            {
                selectComponent(m_weaponPane.getSelected());
            }

            m_downArrow = new GUIComponentImage(new Microsoft.Xna.Framework.Vector2(732, 930));
            m_downArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
            m_downArrow.setJustification(Justification.CENTER);
            m_downArrow.setVerticalJustification(VerticalJustification.CENTER);
            // The two arrows share one texture, rotated 90 and 270 degrees; both start fully
            // transparent, and Update fades them in and out.
            m_downArrow.setAngle(3 * Math.PI / 2);
            m_downArrow.FadeOpacity = 0.0f;
            m_downArrow.WobbleDistance = 8;
            m_downArrow.WobbleSpeed = 0.03f;
            m_downArrow.WobbleShift = 30;
            addComponent(m_downArrow);

            GUIComponentImage characterImage = new GUIComponentImage(
                new Microsoft.Xna.Framework.Vector2(60, GUIConstants.NATIVE_SCREEN_HEIGHT));
            characterImage.setTexture("GUI\\Shell\\lost_and_found_kid");
            characterImage.setJustification(Justification.LEFT);
            characterImage.setVerticalJustification(VerticalJustification.BOTTOM);
            addComponent(characterImage);

            location.X = m_location.X + 50;
            location.Y = infoY;

            m_nameText = new GUIComponentText(
                new Microsoft.Xna.Framework.Vector2(1400, 200));
            m_nameText.setJustification(Justification.CENTER);
            m_nameText.setFont(Fonts.MEDIUM_LETTERS);
            m_nameText.setTextColor(Microsoft.Xna.Framework.Color.Black);
            m_nameText.centerVertically();
            if (!Localization.isDefaultLang())
            {
                m_nameText.modifyScale(0.82f);
            }
            addComponent(m_nameText);

            m_typeText = new GUIComponentText(
                new Microsoft.Xna.Framework.Vector2(1400, 260));
            m_typeText.setJustification(Justification.CENTER);
            m_typeText.setFont(Fonts.SMALL_LETTERS);
            m_typeText.setTextColor(Microsoft.Xna.Framework.Color.Black);
            m_typeText.centerVertically();
            addComponent(m_typeText);

            m_description = new GUIComponentTextBox(
                new Microsoft.Xna.Framework.Vector2(1190, 320));
            m_description.setSize(432, 450);
            m_description.setTextColor(Microsoft.Xna.Framework.Color.Black);
            m_description.DrawOutline = false;
            addComponent(m_description);

            m_watermarkIcon = new GUIComponentImage(
                new Microsoft.Xna.Framework.Vector2(1400, 660));
            m_watermarkIcon.setJustification(Justification.CENTER);
            m_watermarkIcon.setVerticalJustification(VerticalJustification.CENTER);
            m_watermarkIcon.setScale(1.0f);
            m_watermarkIcon.setColor(Functions.setOpacity(
                Microsoft.Xna.Framework.Color.White, 0.25f));
            m_watermarkIcon.hide();
            addComponent(m_watermarkIcon);

            GUIComponentButton cancelButton = createCancelButton(this);
            cancelButton.setText(GameDataManager.getDisplayName("Shell_Back"));
            cancelButton.OnActivated = exit;
            // With the mouse, only the cancel button is shown, moved 152 left and labelled Exit.
            // Without it, a confirm button is also created, which is why updateSelected
            // null-checks m_confirmButton. Its press sound is cleared, and HandleInput plays
            // MenuConfirm itself.
            if (ConfigOptions.UseMouse)
            {
                cancelButton.shiftLocation(new Microsoft.Xna.Framework.Vector2(-152, 0));
                cancelButton.setText(GameDataManager.getDisplayName("Exit"));
            }
            else
            {
                m_confirmButton = createConfirmButton(this);
                m_confirmButton.setText(GameDataManager.getDisplayName("Restore"));
                m_confirmButton.setPressSound(null);
            }

            setupInfoPanel();
            displayInfoPanelOnce(GameDataManager.getDisplayName("LostAndFound_Info_Initial"));

            scaleForResolution();

            // Pauses the world and hides the in-game UI while the screen is open; the money image
            // and texts are re-added here so the balance stays visible. exit resumes the world and
            // shows the UI again.
            World.stop();
            GameplayScreen.hideInGameUI();
            InGameUI.showMoneyImmediately();
            addComponent(InGameUI.m_moneyImage);
            addComponent(InGameUI.m_moneyText);
            addComponent(InGameUI.m_moneyAdditionText);

            AudioManager.PlayCue("LostFoundOpen");
            ProgressManager.playCueOnce("Menu_52");

            // Cancels the first player unit's weapon activity and stops its movement before the
            // shop takes over.
            PlayerUnit player = PlayerManager.getFirstPlayerUnit();
            player.cancelWeaponActivity();
            player.stop();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, bool otherScreenHasFocus,
            bool coveredByOtherScreen)
        {
            // The detail panel and viewed flags are refreshed on every frame, not only when the
            // selection changes.
            updateSelected();

            foreach (GUIComponent component in m_weaponPane.getItems())
            {
                ItemComponent item = component as ItemComponent;
                if (item != null)
                {
                    item.checkAffordable();
                }
            }

            // The arrows appear only with 6 or more rows. On the first row the up arrow fades out,
            // and on the last row the down arrow fades out. With fewer rows, for example 4, both
            // stay hidden.
            if (m_weaponPane.getItemCount() >= 6)
            {
                m_upArrow.fadeInOverDuration(0.2f);
                m_downArrow.fadeInOverDuration(0.2f);
                if (m_weaponPane.isFirstSelected())
                {
                    m_upArrow.fadeOutOverDuration(0.2f);
                }
                else if (m_weaponPane.isLastSelected())
                {
                    m_downArrow.fadeOutOverDuration(0.2f);
                }
            }
            else
            {
                m_upArrow.fadeOutOverDuration(0.2f);
                m_downArrow.fadeOutOverDuration(0.2f);
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // The menu audio filter follows the screen transition as 1 - TransitionPosition; exit
            // forces it back to 0.
            AudioManager.SetMenuFilterIntensity(1.0f - TransitionPosition);
        }

        private void updateSelected()
        {
            // If nothing is selected, or the selection is not an ItemComponent, the panel keeps
            // its previous contents.
            ItemComponent component = m_weaponPane.getSelected() as ItemComponent;
            if (component != null)
            {
                component.Highlight = true;
                string name = component.Name;

                // The confirm button is usable exactly when money is at least the cost, the same
                // rule checkAffordable uses for the color.
                if (m_confirmButton != null)
                {
                    if (ProgressHelper.getMoney() >= component.Cost)
                    {
                        m_confirmButton.setUseable(true);
                    }
                    else
                    {
                        m_confirmButton.setUseable(false);
                    }
                }

                m_nameText.setText(GameDataManager.getDisplayName(component.TextId));
                // The type line reads "-Type-", or "-Subtype Type-" when a subtype exists, with
                // each part passed through getDisplayName; only rows with a subtype show the
                // watermark, using that weapon's icon.
                if (string.IsNullOrEmpty(component.SubTypeId))
                {
                    m_typeText.setText("-" + GameDataManager.getDisplayName(component.TypeId) + "-");
                    m_watermarkIcon.hide();
                }
                else
                {
                    m_typeText.setText("-" + GameDataManager.getDisplayName(component.SubTypeId) + " " +
                        GameDataManager.getDisplayName(component.TypeId) + "-");
                    WeaponData weapon = GameDataManager.getWeaponData(component.SubTypeId);
                    m_watermarkIcon.setTexture(weapon.Icon);
                    m_watermarkIcon.show();
                }
                m_description.setStatSource(component.StatSource);
                m_description.setText(GameDataManager.getDescription(component.TextId));

                // Runs on every frame for the selected row. The flag stops markNew for this name
                // on later openings of the screen, and markViewed lets the marker vanish once the
                // row loses its highlight.
                ProgressManager.setFlag(ProgressManager.FlagSet.STORE_ITEMS_VIEWED, name);
                component.markViewed();
            }
        }

        public override void HandleInput(InputHandler input)
        {
            // While the info panel text is still visible, all input is ignored, including exit.
            if (m_infoText != null && m_infoText.FadeOpacity > 0.0f)
            {
                return;
            }

            // Cancel, Start and Back all exit; the early return keeps the base handler and the
            // select logic from seeing the same press.
            if (input.wasCancelPressed() || input.wasButtonPressed(Microsoft.Xna.Framework.Input.Buttons.Start) ||
                input.wasButtonPressed(Microsoft.Xna.Framework.Input.Buttons.Back))
            {
                exit();
                return;
            }

            base.HandleInput(input);

            ItemComponent selected = m_weaponPane.getSelected() as ItemComponent;
            if (input.wasSelectPressed() && selected != null)
            {
                // With the mouse, select only counts while the cursor is over the pane; with a
                // gamepad it always counts.
                if (!ConfigOptions.UseMouse || isCursorInScrollArea(m_weaponPane))
                {
                    // canAfford only decides whether the dialog opens. The charge happens in
                    // makePurchase through attemptPurchase, which does nothing unless that call
                    // returns SUCCESS.
                    if (ProgressHelper.canAfford(selected.Cost))
                    {
                        AudioManager.PlayCue("MenuConfirm");
                        ExitConfirmDialog dialog = new ExitConfirmDialog(
                            ScreenManager, GameDataManager.getDisplayName("PurchaseConfirm"), 0.75f);
                        dialog.Title = "";
                        // Both callbacks capture the row that was selected when select was
                        // pressed, so the dialog acts on that row. Confirm also closes the dialog,
                        // while cancel only moves the mouse back.
                        dialog.OnConfirmButton += () =>
                        {
                            resetMouse(selected);
                            makePurchase(selected);
                            dialog.ExitScreen();
                        };
                        dialog.OnCancelButton += () =>
                        {
                            resetMouse(selected);
                        };
                        ScreenManager.AddScreen(dialog);
                    }
                    else
                    {
                        // Insufficient funds shows an info message, flashes the row's cost image
                        // and text and the money text red, and plays an error cue.
                        displayInfoPanel(GameDataManager.getDisplayName("LostAndFound_Info_InsufficientFunds"));
                        selected.CostImage.flashForMenuDuration(Microsoft.Xna.Framework.Color.Red, 1.0f, 1.0f);
                        selected.CostImage.setFlashRange(0.4f, 0.4f);
                        selected.CostText.flashForMenuDuration(Microsoft.Xna.Framework.Color.Red, 1.0f, 1.0f);
                        selected.CostText.setFlashRange(0.4f, 0.4f);
                        InGameUI.m_moneyText.flashForMenuDuration(Microsoft.Xna.Framework.Color.Red, 1.0f, 1.0f);
                        InGameUI.m_moneyText.setFlashRange(0.4f, 0.4f);
                        AudioManager.PlayCue("OutOfFragments");
                    }
                }
            }

            // Scrolling runs last and receives the row read after base.HandleInput.
            handleListScrolling(input, m_weaponPane, selected);
        }

        /// <summary>
        /// Puts the cursor back on the row after the dialog: the row location plus 60 units scaled
        /// by getResolutionScale. With a gamepad it does nothing.
        /// </summary>
        private void resetMouse(ItemComponent selected)
        {
            if (ConfigOptions.UseMouse)
            {
                Microsoft.Xna.Framework.Vector2 mousePos = selected.getLocation();
                mousePos.X += 60 * GUIConstants.getResolutionScale();
                Microsoft.Xna.Framework.Input.Mouse.SetPosition((int)mousePos.X, (int)mousePos.Y);
            }
        }

        private void makePurchase(ItemComponent selected)
        {
            if (ProgressHelper.attemptPurchase(selected.Cost) == ProgressHelper.PurchaseResult.SUCCESS)
            {
                // purchase returns the remaining stock. Zero removes the row; otherwise the count
                // text is updated, so stock 2 falls to 1 and reads "1x".
                int count = purchase(selected.Name, selected.Type);

                if (count == 0)
                {
                    m_weaponPane.removeItem(selected);
                }
                else
                {
                    selected.setCount(count);
                }

                displayInfoPanelOnce(GameDataManager.getDisplayName("LostAndFound_Info_Purchase"));

                // One-time cues are tied to the hub map-load counter. The AudioCues list is tried
                // in order until playCueOnce returns true. For example, with the stored value -1
                // and the counter at 3, the cues are tried and 3 is stored; later purchases skip
                // this until the counter rises past 3. The stored value updates even if no cue
                // played.
                int hubLoadCount = ProgressManager.getCounterValue(
                        ProgressManager.CounterSet.MAP_LOADS, "ProtoTown03");
                if (hubLoadCount > s_previousNumHubLoads)
                {
                    foreach (string audioCue in AudioCues.ITEM_PURCHASE_SCREEN_PURCHASES_ONCE)
                    {
                        if (ProgressManager.playCueOnce(audioCue))
                        {
                            break;
                        }
                    }

                    s_previousNumHubLoads = hubLoadCount;
                }

                AudioManager.PlayCue("LostFoundPurchase");
            }
        }

        /// <summary>
        /// Closes the screen, resets the audio filter to 0, plays the close cues, resumes the
        /// world, shows the in-game UI and notifies the origin screen if one was given.
        /// </summary>
        private void exit()
        {
            ExitScreen();
            AudioManager.SetMenuFilterIntensity(0.0f);
            AudioManager.PlayCue("MenuClose");
            AudioManager.PlayCue("MenuBack");

            World.resume();
            GameplayScreen.showInGameUI();

            if (m_originScreen != null)
            {
                m_originScreen.onChildExited();
            }
        }

        // Return the new count
        private int purchase(string name, ItemType type)
        {
            // Each branch grants the item, lowers the matching store counter by one and returns
            // the new value: weapons go to the first player unit, upgrades get the
            // UPGRADES_UNLOCKED flag, and seeds go through pickupSchematic. Any other type returns
            // 0, which makePurchase treats as sold out.
            if (type == ItemType.WEAPON)
            {
                PlayerManager.getFirstPlayerUnit().pickupWeapon(name);
                ProgressManager.changeCounter(ProgressManager.CounterSet.STORE_WEAPONS, name, -1);
                return ProgressManager.getCounterValue(ProgressManager.CounterSet.STORE_WEAPONS, name);
            }
            else if (type == ItemType.UPGRADE)
            {
                // The constructor skips names flagged unlocked, so a bought upgrade is not listed
                // again even if stock remains.
                ProgressManager.setFlag(ProgressManager.FlagSet.UPGRADES_UNLOCKED, name);
                ProgressManager.changeCounter(ProgressManager.CounterSet.STORE_UPGRADES, name, -1);
                return ProgressManager.getCounterValue(ProgressManager.CounterSet.STORE_UPGRADES, name);
            }
            else if (type == ItemType.SEED)
            {
                PlayerTechManager.pickupSchematic(name);
                ProgressManager.changeCounter(ProgressManager.CounterSet.STORE_SEEDS, name, -1);
                return ProgressManager.getCounterValue(ProgressManager.CounterSet.STORE_SEEDS, name);
            }
            return 0;
        }
    }
}
