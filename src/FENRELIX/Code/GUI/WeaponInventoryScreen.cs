/*
 * Builds and runs an equip menu for one weapon slot: the constructor gathers every weapon flagged
 * as unlocked, keeps those that fit the slot (only SPECIAL weapons on a SPECIAL screen, otherwise
 * PRIMARY or SECONDARY ones), and adds them to a scrolling pane. Weapons whose prerequisite is met
 * come first and the rest follow, dimmed. Each frame, Update refreshes the right-hand detail
 * column from the pane's current selection, marks that weapon as viewed, and fades the scroll
 * arrows. Pressing select or activating an EQUIP command swaps the weapon into the slot, first
 * moving the slot's old weapon into the opposite slot if that slot holds the chosen weapon. It
 * then closes the screen and notifies the loadout screen that opened it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Things;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.GUI
{
    public class WeaponInventoryScreen : MenuScreen
    {
        /// <summary>
        /// Loadout screen that opened this one; exit reports back to it through onChildExited, and
        /// equipping sets its PlayConfirm flag.
        /// </summary>
        private WeaponLoadoutScreen m_originScreen;
        private GUIComponentVerticalScrollPane m_weaponPane;
        private GUIComponentImage m_upArrow;
        private GUIComponentImage m_downArrow;
        private GUIComponentText m_nameText;
        private GUIComponentText m_typeText;
        private GUIComponentImage m_icon;
        private GUIComponentImage m_prereqIcon;
        private GUIComponentTextBox m_description;
        /// <summary>
        /// Decides both which weapons are listed and which slot swapWeapon fills;
        /// getOppositeSlotType pairs PRIMARY with SECONDARY, so duplicate swapping applies only to
        /// those two slots.
        /// </summary>
        private Weapon.SlotType m_slotType = Weapon.SlotType.UNKNOWN;

        public WeaponInventoryScreen(ScreenManager screenManager, WeaponLoadoutScreen originScreen, Weapon.SlotType slotType) : base(screenManager)
        {
            m_originScreen = originScreen;
            m_drawBorder = false;
            setBackColor(Functions.setOpacity(Color.Black, 0.85f));
            m_slotType = slotType;

            #region Forcing special ranged weapon skills unlocked
            // Runs before the weapon list is gathered below, so whatever these calls unlock is in
            // place when the WEAPONS_UNLOCKED flags are read.
            if (m_slotType == Weapon.SlotType.SPECIAL)
            {
                PlayerTechManager.unlockWeapon("Longbow_BouncingShot");
                PlayerTechManager.unlockWeapon("Repeater_TwirlShot");
            }
            #endregion

            m_gamepadLocation = GamepadLocation.BOTTOM_RIGHT;

            // Add Background Image
            createBackgroundImage(this, "Screen_Pack").shiftLocation(new Vector2(-50, 20));

            // Set up location from title text
            Vector2 location = m_location;
            // This value is adjusted twice below (+40, then +95), so the weapon column starts at
            // title-safe top + 282 and that height is saved as saveY.
            location.Y = GUIConstants.NATIVE_TITLE_SAFE_AREA.Top + 147.0f;

            // Add Title Text
            m_titleText = createTitleText(this);
            m_titleText.setLocation(new Vector2(730, 162));
            m_titleText.setText(GameDataManager.getDisplayName("Equip"));

            // Up Arrow
            m_upArrow = new GUIComponentImage(new Vector2(732, 250));
            m_upArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
            m_upArrow.setJustification(Justification.CENTER);
            m_upArrow.setVerticalJustification(VerticalJustification.CENTER);
            m_upArrow.setAngle(Math.PI / 2.0f);
            m_upArrow.FadeOpacity = 0.0f;
            m_upArrow.WobbleDistance = 8;
            m_upArrow.WobbleSpeed = 0.03f;
            addComponent(m_upArrow);

            // Shift down to avoid title text
            location.Y += 40.0f;
            
            // Add slight offset to all locations
            location.Y += 95.0f;

            // Save this for column 2
            float saveY = location.Y;

            // COLUMN 1
            // Weapon Name and Icon
            location.X = m_location.X + -480.0f;
            // The clip rectangle reaches 265 px left and 55 px above the pane origin and spans 880
            // x 600, so rows drawn outside that box, including the NEW markers to their left, are
            // cut off while scrolling.
            Rectangle clipRect = new Rectangle((int)location.X - 265, (int)location.Y - 55, 880, 600);
            m_weaponPane = new GUIComponentVerticalScrollPane(location, 100.0f, 600.0f, clipRect, null);
            addComponent(m_weaponPane);

            // Add weapons to white box
            List<string> weaponNames = PlayerTechManager.getAllWeaponNames();
            HashSet<string> unlockedWeaponSet = ProgressManager.getFlagSet(ProgressManager.FlagSet.WEAPONS_UNLOCKED);
            List<string> unsatisfiedWeaponList = new List<string>();
            List<string> satisfiedWeaponList = new List<string>();
            PlayerUnit playerUnit = PlayerManager.getFirstPlayerUnit();
            // A weapon is listed only if its unlocked flag is set and its slot type fits this
            // screen; for a PRIMARY screen, for example, a SPECIAL weapon is skipped but both
            // PRIMARY and SECONDARY weapons stay.
            foreach (string name in weaponNames)
            {
                if (ProgressManager.hasFlag(ProgressManager.FlagSet.WEAPONS_UNLOCKED, name))
                {
                    WeaponData weaponData = GameDataManager.getWeaponData(name);
                    if (m_slotType == Weapon.SlotType.SPECIAL)
                    {
                        if (weaponData.SlotType != Weapon.SlotType.SPECIAL)
                        {
                            continue;
                        }
                    }
                    else if (weaponData.SlotType != Weapon.SlotType.PRIMARY && weaponData.SlotType != Weapon.SlotType.SECONDARY)
                    {
                        continue;
                    }

                    // Prepeq stuff
                    if (isPrerqSatisfied(name))
                    {
                        satisfiedWeaponList.Add(name);
                    }
                    else
                    {
                        unsatisfiedWeaponList.Add(name);
                    }
                }
            }

            // Move the list of unmet prereq weapons down to after the current ones
            foreach (string name in satisfiedWeaponList)
            {
                // Both loops pass the same location, and each row is handed to the pane through
                // addItem.
                addWeaponButton(name, location);
            }
            foreach (string name in unsatisfiedWeaponList)
            {
                addWeaponButton(name, location);
            }

            // Initialize weapon list to a selectable weapon
            if (m_weaponPane.getSelected() != null)
            {
                selectComponent(m_weaponPane.getSelected());
            }

            // Down Arrow
            m_downArrow = new GUIComponentImage(new Vector2(732, 930));
            m_downArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
            m_downArrow.setJustification(Justification.CENTER);
            m_downArrow.setVerticalJustification(VerticalJustification.CENTER);
            // Uses the same arrow texture as the up arrow, but rotated 3π/2 rather than π/2 so it
            // points the other way; WobbleShift is set only on this arrow.
            m_downArrow.setAngle(3.0 * Math.PI / 2.0);
            m_downArrow.FadeOpacity = 0.0f;
            m_downArrow.WobbleDistance = 8;
            m_downArrow.WobbleSpeed = 0.03f;
            m_downArrow.WobbleShift = 30;
            addComponent(m_downArrow);

            // COLUMN 2
            // Name and Description
            location.X = m_location.X + 50.0f;
            location.Y = saveY;

            // Weapon Name
            m_nameText = new GUIComponentText(new Vector2(1405, 200));
            m_nameText.setFont(Fonts.MEDIUM_LETTERS);
            m_nameText.centerVertically();
            m_nameText.setJustification(Justification.CENTER);
            // Non-default languages get names scaled to 80%, the same rule WeaponComponent applies
            // to its row names.
            if (!Localization.isDefaultLang())
            {
                m_nameText.modifyScale(0.8f);
            }
            addComponent(m_nameText);

            // Weapon Type
            m_typeText = new GUIComponentText(new Vector2(1405, 260));
            m_typeText.setJustification(Justification.CENTER);
            m_typeText.setFont(Fonts.SMALL_LETTERS);
            m_typeText.setTextColor(Color.Black);
            m_typeText.centerVertically();
            addComponent(m_typeText);

            // Weapon Icon
            m_icon = new GUIComponentImage(new Vector2(1405, 286));
            m_icon.setJustification(Justification.CENTER);
            m_icon.setVerticalJustification(VerticalJustification.TOP);
            m_icon.setScale(0.6f);
            addComponent(m_icon);

            // Tweak ranged skill arsenal selection screen
            if (m_slotType != Weapon.SlotType.SPECIAL)
            {
                m_icon.shiftLocation(new Vector2(0, -78.0f));
                m_icon.setScale(0.8f);
            }            

            // Description
            m_description = new GUIComponentTextBox(new Vector2(1190, 438));
            m_description.setSize(432, 450);
            m_description.setTextColor(Color.Black);
            m_description.DrawOutline = false;
            addComponent(m_description);

            // Skill Prereq Icon
            m_prereqIcon = new GUIComponentImage(new Vector2(1405, 700));
            m_prereqIcon.setJustification(Justification.CENTER);
            m_prereqIcon.setVerticalJustification(VerticalJustification.CENTER);
            m_prereqIcon.setScale(1.0f);
            // Drawn white at 25% opacity so the prerequisite weapon's icon reads as a faint
            // backdrop behind the description.
            m_prereqIcon.setColor(Functions.setOpacity(Color.White, 0.25f));
            addComponent(m_prereqIcon);
            
            // Back Button
            GUIComponentButton backButton = createCancelButton(this);
            backButton.setText(GameDataManager.getDisplayName("Shell_Back"));
            backButton.setPressSound(null);
            backButton.OnActivated = exit;
            // With the mouse there is no confirm button, so m_confirmButton is not assigned here
            // and later code checks it for null before use.
            if (ConfigOptions.UseMouse)
            {
                backButton.shiftLocation(new Vector2(-154.0f, -4.0f));
            }
            else
            {
                // Select Weapon Button
                m_confirmButton = createConfirmButton(this);
                m_confirmButton.setText(GameDataManager.getDisplayName("Select"));
                m_confirmButton.setPressSound(null);
            }

            setupInfoPanel();
            scaleForResolution();
            AudioManager.PlayCue("MenuOpen");
        }

        /// <summary>
        /// Builds one row for a weapon, dimmed when its prerequisite is not met and showing a NEW
        /// marker while the WEAPONS_VIEWED flag for it is unset.
        /// </summary>
        private void addWeaponButton(string weaponName, Vector2 location)
        {
            WeaponData weaponData = GameDataManager.getWeaponData(weaponName);
            WeaponComponent weaponComp = new WeaponComponent(weaponName, weaponData.Icon, location);

            // Dim weapon button if prereqs not satisfied
            if (!isPrerqSatisfied(weaponName))
            {
                weaponComp.Dim = true;
            }

            // Mark the weapon as NEW first time player picks up
            if (!ProgressManager.hasFlag(ProgressManager.FlagSet.WEAPONS_VIEWED, weaponName))
            {
                weaponComp.markNew();
            }
           
            m_weaponPane.addItem(weaponComp);
        }

        /// <summary>
        /// The detail column is refreshed before the arrows are faded, and the base update runs
        /// last.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            updateSelected();

            // Set arrow visibility if this is a list with enough entries
            if (m_weaponPane.getItemCount() >= 6)
            {
                m_upArrow.fadeInOverDuration(0.2f);
                m_downArrow.fadeInOverDuration(0.2f);

                // Remove visibility on edge options
                if (m_weaponPane.isFirstSelected())
                {
                    m_upArrow.fadeOutOverDuration(0.2f);
                }
                else if (m_weaponPane.isLastSelected())
                {
                    m_downArrow.fadeOutOverDuration(0.2f);
                }
            }
            else // Remove both arrows if not needed for this list
            {
                m_upArrow.fadeOutOverDuration(0.2f);
                m_downArrow.fadeOutOverDuration(0.2f);
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        // Swaps to selected component of list
        private void updateSelected()
        {
            WeaponComponent selected = m_weaponPane.getSelected() as WeaponComponent;
            if (selected != null)
            {
                selected.Highlight = true;

                // Set Weapon Data
                string weaponName = selected.Name;
                WeaponData weaponData = GameDataManager.getWeaponData(weaponName);
                // The faint prerequisite icon shows the weapon named by EquipPrereq, or is cleared
                // when there is none.
                if (weaponData.EquipPrereq != null)
                {
                    WeaponData prereqWeaponData = GameDataManager.getWeaponData(weaponData.EquipPrereq);
                    m_prereqIcon.setTexture(prereqWeaponData.Icon);
                }
                else
                {
                    m_prereqIcon.clear();
                }
                // The confirm button's usable state follows the prerequisite check, so a weapon
                // that cannot be equipped greys it out.
                if (isPrerqSatisfied(weaponName))
                {
                    if (m_confirmButton != null) // When using mouse there is no confirm button
                        m_confirmButton.setUseable(true);
                }
                else
                {
                    if (m_confirmButton != null) // When using mouse there is no confirm button
                        m_confirmButton.setUseable(false);
                }

                // Set bottom half
                m_icon.setTexture(weaponData.Icon);
                m_nameText.setText(GameDataManager.getDisplayName(weaponName));

                // The type line appears only for SPECIAL weapons: "-<SpecialWeaponType>-" without
                // a prerequisite, or "-<prereq name> <Skill>-" with one, each text taken from
                // display names.
                if (weaponData.SlotType == Weapon.SlotType.SPECIAL)
                {
                    if (string.IsNullOrEmpty(weaponData.EquipPrereq))
                    {
                        m_typeText.setText("-" + GameDataManager.getDisplayName("SpecialWeaponType") + "-");
                    }
                    else
                    {
                        m_typeText.setText("-" + GameDataManager.getDisplayName(weaponData.EquipPrereq) + " " + GameDataManager.getDisplayName("Skill") + "-");
                    }
                    m_typeText.show();
                }
                else
                {
                    m_typeText.hide();
                }
                m_description.setText(GameDataManager.getDescription(weaponName));
                // Setting the flag keeps future screens from marking the row NEW; markViewed lets
                // this row hide its marker once it is no longer highlighted.
                ProgressManager.setFlag(ProgressManager.FlagSet.WEAPONS_VIEWED, weaponName);
                selected.markViewed();
            }
        }

        // If the player has this prerequisite then return true
        private bool isPrerqSatisfied(string weaponName)
        {
            WeaponData weaponData = GameDataManager.getWeaponData(weaponName);
            PlayerUnit playerUnit = PlayerManager.getFirstPlayerUnit();

            // If it doesn't have prereq return true
            if (weaponData.EquipPrereq == null)
            {
                return true;
            }
            else if (playerUnit.isWeaponEquipped(weaponData.EquipPrereq))
            {
                // If it does have prereq it must be equipped
                return true;
            }
            return false;
        }


        /// <summary>
        /// Input is ignored for 0.35 s after the screen opens and while the info panel is still
        /// visible, so a press carried over from the previous screen or made while dismissing the
        /// panel does not equip anything.
        /// </summary>
        public override void HandleInput(InputHandler input)
        {
            // Happen fast
            if (!ScreenManager.isTimePast(OpenTime + 0.35f))
            {
                return;
            }

            // No input while the info panel is up
            if (m_infoText != null && m_infoText.FadeOpacity > 0.0f)
            {
                return;
            }

            base.HandleInput(input);

            // The selection is read after base.HandleInput has run, so it reflects any movement
            // handled there this frame.
            WeaponComponent selected = m_weaponPane.getSelected() as WeaponComponent;
            if (input.wasSelectPressed() && selected != null)
            {
                // Can't select weapons by cursor on the far bottom, 
                // and the arsenal becomes impossible to use w/o mouse, 
                // so adding a restriction here
                if (!ConfigOptions.UseMouse || isCursorInScrollArea(m_weaponPane))
                {
                    equipWeapon(selected.Name);
                }
            }

            handleListScrolling(input, m_weaponPane, selected);
        }

        /// <summary>
        /// Closes the screen and plays the close sound before notifying the origin screen, which is
        /// skipped when there is none.
        /// </summary>
        private void exit()
        {
            ExitScreen();
            AudioManager.PlayCue("MenuClose");

            PlayerUnit playerUnit = PlayerManager.getFirstPlayerUnit();
            playerUnit.getEquippedWeapon(Weapon.SlotType.SPECIAL);

            // Went back to selecting weapon slot again
            if (m_originScreen != null)
            {
                m_originScreen.onChildExited();
            }
        }

        /// <summary>
        /// Checks the prerequisite, resolves duplicates, then swaps. Example on a PRIMARY screen
        /// with Bow in primary and Sword in secondary: choosing Sword first puts Bow into
        /// secondary, then Sword into primary, so the two trade places rather than Sword sitting in
        /// both slots. If the prerequisite fails, the info panel explains instead and the screen
        /// stays open.
        /// </summary>
        private void equipWeapon(string weaponName)
        {
            PlayerUnit player = PlayerManager.getFirstPlayerUnit();
            if (isPrerqSatisfied(weaponName))
            {
                Weapon.SlotType swappingSlot = getOppositeSlotType(m_slotType);

                // prevent duplicated weapon, swap over
                if (swappingSlot != Weapon.SlotType.UNKNOWN)
                {
                    Weapon swappingWeapon = player.getEquippedWeapon(swappingSlot);
                    if (swappingWeapon != null && swappingWeapon.getName() == weaponName)
                    {
                        Weapon selectedWeapon = player.getEquippedWeapon(m_slotType);
                        if (selectedWeapon != null)
                        {
                            string swappedName = selectedWeapon.getName();
                            player.swapWeapon(swappingSlot, swappedName);
                            m_originScreen.PlayConfirm = true;
                        }
                    }
                }

                // Runs whether or not the duplicate swap happened; for SPECIAL the opposite slot
                // is UNKNOWN, so only this swap occurs.
                player.swapWeapon(m_slotType, weaponName);
                m_originScreen.PlayConfirm = true;

                // Cheesy text prompt for Alt. Turret tutorial
                exit();
                // The tutorial cue is requested after exit has closed this screen; playCueOnce is
                // called each time this weapon is equipped here.
                if (weaponName == "SummonPortalTurret")
                { 
                    ProgressManager.playCueOnce("ProtoTown03_254");
                }
            }
            else
            {
                displayInfoPanel(GameDataManager.getDisplayName("Arsenal_Info_Prereq"));
            }
        }

        /// <summary>
        /// Scans components for the first activated command and handles only that one per call,
        /// clearing its Activated flag and stopping. Only commands of type "EQUIP" equip anything,
        /// using the same prerequisite and duplicate-swap steps as equipWeapon but without setting
        /// PlayConfirm. Any other activated command is just reset.
        /// </summary>
        protected override void handleCommands()
        {
            foreach (GUIComponent component in m_components)
            {
                ComponentCommand command = component.getCommand();
                if (command != null && command.Activated)
                {
                    if( command.m_type.Equals("EQUIP") )
                    {
                        // Special extra restriction in addition to isPrerqSatisfied
                        PlayerUnit player = PlayerManager.getFirstPlayerUnit();
                        if (isPrerqSatisfied(command.m_value))
                        {
                            Weapon.SlotType swappingSlot = getOppositeSlotType(m_slotType);

                            // prevent duplicated weapon, swap over
                            if( swappingSlot != Weapon.SlotType.UNKNOWN )
                            {
                                Weapon swappingWeapon = player.getEquippedWeapon(swappingSlot);
                                if (swappingWeapon != null && swappingWeapon.getName() == command.m_value)
                                {
                                    Weapon selectedWeapon = player.getEquippedWeapon(m_slotType);
                                    if (selectedWeapon != null)
                                    {
                                        string swappedName = selectedWeapon.getName();
                                        player.swapWeapon(swappingSlot, swappedName);
                                    }
                                }
                            }

                            player.swapWeapon(m_slotType, command.m_value);
                            exit();
                        }
                    }

                    command.Activated = false;
                    break;
                }
            }
        }

        /// <summary>
        /// PRIMARY and SECONDARY map to each other; any other slot type, SPECIAL included, gives
        /// UNKNOWN, which callers treat as "no swap partner".
        /// </summary>
        private Weapon.SlotType getOppositeSlotType(Weapon.SlotType slotType)
        {
            if (slotType == Weapon.SlotType.PRIMARY)
            {
                return Weapon.SlotType.SECONDARY;
            }
            else if (slotType == Weapon.SlotType.SECONDARY)
            {
                return Weapon.SlotType.PRIMARY;
            }
            return Weapon.SlotType.UNKNOWN;
        }

        /// <summary>
        /// Empty body, so the base class's UnloadContent is not run for this screen.
        /// </summary>
        public override void UnloadContent()
        {
        }

        /// <summary>
        /// One pane row made of several child components: NEW marker, highlight bar, count text,
        /// icon and name. It draws them itself and forwards every scale and move to each child so
        /// they stay aligned.
        /// </summary>
        private class WeaponComponent : GUIComponent
        {
            private GUIComponentImage TextHighlight { get; set; }
            private bool m_viewed;
            private GUIComponentImage NewMarker { get; set; }
            public string Name { get; private set; }
            private GUIComponentText CountText { get; set; }
            private GUIComponentText NameText { get; set; }
            private GUIComponentImage Icon { get; set; }
            public bool Highlight { get; set; }
            public bool Dim { get; set; }

            /// <summary>
            /// Children are placed relative to the row origin X: the NEW marker at X-100, the
            /// highlight at X+252, the count text at X-70 (after the -70 step), the icon at X-20
            /// (+50) and the name at X+50 (+70), all at the row's Y.
            /// </summary>
            public WeaponComponent(string name, string icon, Vector2 location) : base(location)
            {
                Name = name;

                // NEW
                NewMarker = new GUIComponentImage(new Vector2(location.X - 100.0f, location.Y));
                MenuScreen.setupNewMarker(NewMarker);

                // Highlight Image
                TextHighlight = new GUIComponentImage(new Vector2(location.X + 252.0f, location.Y));
                TextHighlight.setJustification(Justification.CENTER);
                TextHighlight.setTexture("GUI\\Shell\\lost_and_found_highlight");

                location.X += -70;
                CountText = new GUIComponentText(location);
                CountText.setFont(Fonts.MEDIUM_LETTERS);
                CountText.setJustification(Justification.RIGHT);
                CountText.centerVertically();
                

                // Icon
                location.X += 50;
                Icon = new GUIComponentImage(location);
                Icon.setTexture(icon);
                Icon.setScale(0.34f);
                Icon.setJustification(Justification.CENTER);

                // NameText
                location.X += 70;
                NameText = new GUIComponentText(location);
                NameText.setFont(Fonts.MEDIUM_LETTERS);
                NameText.centerVertically();
                NameText.setText(GameDataManager.getDisplayName(name));
                if (!Localization.isDefaultLang())
                {
                    NameText.modifyScale(0.8f);
                }

                // Action once pressed
                setCommand("SELECT_WEAPON");
                setCommandValue(name);
            }

            /// <summary>
            /// The NEW marker stays while the row is highlighted and hides only once the row has
            /// been viewed and the highlight moves off it.
            /// </summary>
            public override void Update(float ticksPerSecond)
            {
                base.Update(ticksPerSecond);
                if( m_viewed && !Highlight)
                {
                    NewMarker.hide();
                }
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
            /// Replaces the row's icon and name with unknown placeholders and removes its command,
            /// so activating it does nothing.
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
                Icon.setColor(Color.Lime);
            }

            public void deselect()
            {
                Icon.setColor(Color.White);
            }

            /// <summary>
            /// Area covers only the icon and the name text, not the NEW marker or the highlight bar
            /// to the right.
            /// </summary>
            public override Rectangle getArea()
            {
                return Rectangle.Union(Icon.getArea(), NameText.getArea());
            }

            /// <summary>
            /// Colors are reapplied from Dim on every draw. A dimmed row uses 65% grey at half
            /// alpha for the icon and count, and near-black at 30% alpha for the name, overriding
            /// colors set elsewhere. The highlight bar is drawn before the text and icon so it sits
            /// behind them.
            /// </summary>
            public override void Draw(SpriteBatch spriteBatch)
            {
                NewMarker.Draw(spriteBatch);
                if (Highlight)
                {
                    TextHighlight.Draw(spriteBatch);
                }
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

            public override void modifyScale(float modifier)
            {
                base.modifyScale(modifier);
                NewMarker.modifyScale(modifier);
                TextHighlight.modifyScale(modifier);
                Icon.modifyScale(modifier);
                CountText.modifyScale(modifier);
                NameText.modifyScale(modifier);
            }

            /// <summary>
            /// The shift must be taken before base.setLocation updates m_location; computed
            /// afterwards it would be zero and the children would not move.
            /// </summary>
            public override void setLocation(Vector2 location)
            {
                Vector2 shift = location - m_location;
                base.setLocation(location);
                NewMarker.shiftLocation(shift);
                TextHighlight.shiftLocation(shift);
                Icon.shiftLocation(shift);
                CountText.shiftLocation(shift);
                NameText.shiftLocation(shift);
            }

            /// <summary>
            /// Each child rescales its own stored location with the same flush setting, so the
            /// children keep their offsets from the row at any resolution.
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

            /// <summary>
            /// Selectability comes from the unlocked flag for this weapon's name, not from Dim, so
            /// rows with an unmet prerequisite can still be selected.
            /// </summary>
            public override bool isSelectable()
            {
                return ProgressManager.hasFlag(ProgressManager.FlagSet.WEAPONS_UNLOCKED, Name);
            }

            /// <summary>
            /// Highlight is set on selection and cleared on unselection; updateSelected also sets
            /// it each frame for the pane's selected row.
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
