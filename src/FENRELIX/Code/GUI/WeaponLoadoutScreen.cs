/*
 * Builds and runs the arsenal screen, where the player sees the weapons in the primary, secondary
 * and special slots and opens a WeaponInventoryScreen to change one. The constructor pauses the
 * world, fills the slot buttons from the player's current weapons, then stores the names of those
 * weapons so later steps can tell which ones are new. Each Update refreshes the icons and names
 * from the player, so changes made by a child inventory screen show at once. onChildExited plays a
 * confirm effect on the slot that was opened. onExit resumes the world, shows a thought bubble for
 * each newly equipped weapon and may play one voice cue for a known primary and secondary pairing.
 */
using FENRELIX.Code.Combat;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.GUI
{
    public class WeaponLoadoutScreen : MenuScreen
    {
        /// <summary>
        /// Screen passed in by the caller; it is stored here but not read anywhere else in this
        /// class.
        /// </summary>
        private MenuScreen m_originScreen;

        /// <summary>
        /// With the mouse enabled the two upper buttons swap roles: the left button (named primary)
        /// shows and opens the SECONDARY slot, and the right button opens PRIMARY. setupItemButtons
        /// and onChildExited apply the same swap.
        /// </summary>
        private GUIComponentButton m_primaryWeaponButton;
        private GUIComponentText m_primaryWeaponName;
        private GUIComponentButton m_secondaryWeaponButton;
        private GUIComponentText m_secondaryWeaponName;
        private GUIComponentButton m_specialWeaponButton;
        private GUIComponentText m_specialWeaponName;
        /// <summary>
        /// Flashing text over the special slot, shown by Update only while no special weapon is
        /// equipped.
        /// </summary>
        private GUIComponentText m_equipSpecialPrompt;

        /// <summary>
        /// One highlight image that Update moves to whichever slot button is selected, and hides
        /// when none of the three is.
        /// </summary>
        private GUIComponentImage m_cursor;

        /// <summary>
        /// Shared confirm animation; onChildExited moves it onto the slot that was just changed and
        /// starts it.
        /// </summary>
        private GUIComponentAnimation m_confirmAnim;


        /// <summary>
        /// Static, so it lasts across instances of this screen. It holds the MAP_STARTS count of
        /// "ProtoTown03" at which a pairing cue last played. onExit plays no further pairing cue
        /// until that count is exceeded, outside an in-game load.
        /// </summary>
        private static int WEAPON_LOADOUT_PER_TOWN_VISIT = 0;


        /// <summary>
        /// When false, onExit still shows the new-weapon bubbles but returns before any pairing
        /// voice cue.
        /// </summary>
        public bool IsLoadoutAudioActive { get; set; }
        /// <summary>
        /// Makes exit hand over to a LoadingWeaponsDialog instead of closing at once, and lets
        /// onExit skip the per-visit limit on pairing cues.
        /// </summary>
        public bool InGameLoad { get; set; }

        /// <summary>
        /// Slot order used for m_originalLoadout: index 0 is PRIMARY, 1 SECONDARY, 2 SPECIAL. The
        /// array is passed to LoadingWeaponsDialog together with the names, so both must keep the
        /// same order.
        /// </summary>
        static Weapon.SlotType[] weaponTypesToLoad = new[] {
            Weapon.SlotType.PRIMARY,
            Weapon.SlotType.SECONDARY,
            Weapon.SlotType.SPECIAL
        };

        /// <summary>
        /// Slot whose inventory screen was last opened by handleCommands; onChildExited reads it to
        /// decide where the confirm effect goes.
        /// </summary>
        private Weapon.SlotType m_slotOpened = Weapon.SlotType.NONE;

        /// <summary>
        /// Weapon names per slot, taken when the screen opens, with null for an empty slot.
        /// </summary>
        private string[] m_originalLoadout;


        /// <summary>
        /// The order of steps matters. setupItemButtons runs before saveOriginalLoadout, so a
        /// special weapon it drops for a missing prerequisite is never recorded as part of the
        /// original loadout.
        /// </summary>
        public WeaponLoadoutScreen(ScreenManager screenManager, MenuScreen originScreen) : base(screenManager)
        {
            m_originScreen = originScreen;
            IsLoadoutAudioActive = true;

            createBackgroundImage(this, "Screen_Rack_PC");

            m_titleText = createTitleText(this);
            m_titleText.shiftLocation(new Vector2(0, -100));
            m_titleText.setText("");

            m_buttonArrangement = ButtonArrangement.HORIZONTAL;
            m_gamepadLocation = GamepadLocation.BOTTOM_RIGHT;

            string font = Fonts.ARSENAL_NAMES;

            Vector2 primaryWeaponPos = new Vector2(471, 321);
            m_primaryWeaponButton = new GUIComponentButton(primaryWeaponPos);
            m_primaryWeaponButton.setSelectedTexture("blank_invisible", GUIComponentButton.SelectionTextureType.OVERLAY, Vector2.Zero);
            // In mouse mode the left button sends SELECT_SECONDARY, matching the slot it displays
            // in setupItemButtons.
            if ((bool)ConfigOptions.UseMouse)
            {
                m_primaryWeaponButton.setCommand("SELECT_SECONDARY");
            }
            else
            {
                m_primaryWeaponButton.setCommand("SELECT_PRIMARY");
            }
            m_primaryWeaponButton.OnSelected = onSlotSelected;
            // A null press sound stops the button itself from playing one; handleCommands plays
            // "MenuConfirm" when a slot opens.
            m_primaryWeaponButton.setPressSound(null);
            m_primaryWeaponButton.CustomWidth = 228;
            m_primaryWeaponButton.CustomHeight = 228;
            addComponent(m_primaryWeaponButton);

            Vector2 primaryWeaponNamePos = new Vector2(473, 615);
            m_primaryWeaponName = new GUIComponentText(primaryWeaponNamePos);
            m_primaryWeaponName.setFont(font);
            m_primaryWeaponName.setTextColor(GUIConstants.MENU_TITLE_COLOR);
            m_primaryWeaponName.setOutlineColor(GUIConstants.MENU_TITLE_OUTLINE_COLOR);
            m_primaryWeaponName.setJustification(Justification.CENTER);
            m_primaryWeaponName.centerVertically();
            addComponent(m_primaryWeaponName);


            Vector2 secondaryWeaponPos = new Vector2(962, 314);
            m_secondaryWeaponButton = new GUIComponentButton(secondaryWeaponPos);
            m_secondaryWeaponButton.setSelectedTexture("blank_invisible", GUIComponentButton.SelectionTextureType.OVERLAY, Vector2.Zero);
            if ((bool)ConfigOptions.UseMouse)
            {
                m_secondaryWeaponButton.setCommand("SELECT_PRIMARY");
            }
            else
            {
                m_secondaryWeaponButton.setCommand("SELECT_SECONDARY");
            }
            m_secondaryWeaponButton.OnSelected = onSlotSelected;
            m_secondaryWeaponButton.setPressSound(null);
            m_secondaryWeaponButton.CustomWidth = 228;
            m_secondaryWeaponButton.CustomHeight = 228;
            addComponent(m_secondaryWeaponButton);

            Vector2 secondaryWeaponNamePos = new Vector2(968, 615);
            m_secondaryWeaponName = new GUIComponentText(secondaryWeaponNamePos);
            m_secondaryWeaponName.setFont(font);
            m_secondaryWeaponName.setTextColor(GUIConstants.MENU_TITLE_COLOR);
            m_secondaryWeaponName.setOutlineColor(GUIConstants.MENU_TITLE_OUTLINE_COLOR);
            m_secondaryWeaponName.setJustification(Justification.CENTER);
            m_secondaryWeaponName.centerVertically();
            addComponent(m_secondaryWeaponName);

           
            Vector2 specialWeaponPos = new Vector2(1478, 482);
            m_specialWeaponButton = new GUIComponentButton(specialWeaponPos);
            m_specialWeaponButton.setSelectedTexture("blank_invisible", GUIComponentButton.SelectionTextureType.OVERLAY, Vector2.Zero);
            m_specialWeaponButton.CustomWidth = 228;
            m_specialWeaponButton.CustomHeight = 228;
            m_specialWeaponButton.setCommand("SELECT_SPECIAL");
            m_specialWeaponButton.OnSelected = onSpecialSlotSelected;
            m_specialWeaponButton.FadeSelectionTexture = false;
            // Hides the special slot at once; setupItemButtons fades it in over 0.5 seconds when a
            // special weapon is equipped.
            m_specialWeaponButton.fadeOutOverDuration(0);
            m_specialWeaponButton.setPressSound(null);
            addComponent(m_specialWeaponButton);


            Vector2 specialWeaponNamePos = new Vector2(1472, 192);
            m_specialWeaponName = new GUIComponentText(specialWeaponNamePos);
            m_specialWeaponName.setFont(font);
            m_specialWeaponName.setTextColor(GUIConstants.MENU_TITLE_COLOR);
            m_specialWeaponName.setOutlineColor(GUIConstants.MENU_TITLE_OUTLINE_COLOR);
            m_specialWeaponName.setJustification(Justification.CENTER);
            m_specialWeaponName.centerVertically();
            addComponent(m_specialWeaponName);

            string infoCueToPlay = null;

            setupItemButtons();

            m_cursor = new GUIComponentImage(new Vector2(740, 1050));
            m_cursor.setTexture("GUI\\Shell\\Arsenal_Highlight");
            m_cursor.setJustification(Justification.CENTER);
            m_cursor.setVerticalJustification(VerticalJustification.CENTER);
            m_cursor.RotationSpeed = MathHelper.ToRadians(60);
            addComponent(m_cursor);

            GUIComponentImage betty = new GUIComponentImage(new Vector2(230, 1050));
            betty.setTexture("GUI\\Shell\\character_thinking");
            betty.setJustification(Justification.CENTER);
            betty.setVerticalJustification(VerticalJustification.BOTTOM);
            addComponent(betty);

            m_confirmAnim = new GUIComponentAnimation(Vector2.Zero);
            addComponent(m_confirmAnim);

            m_cancelButton = createCancelButton(this);
            m_cancelButton.setText(GameDataManager.getDisplayName("Exit"));

            // In mouse mode the cancel button is relabelled "Confirm" and no separate confirm
            // button is made. Otherwise a "Select" button is added; it cannot be used, but it is
            // drawn in white.
            if ((bool)ConfigOptions.UseMouse)
            {
                m_cancelButton.setText(GameDataManager.getDisplayName("Confirm"));
                m_cancelButton.setNormalTexture("GUI\\Shell\\button_backing01");
                m_cancelButton.setSelectedTexture("GUI\\Shell\\button_backing01", GUIComponentButton.SelectionTextureType.REPLACE, Vector2.Zero);
            }
            else
            {
                m_confirmButton = createConfirmButton(this);
                m_confirmButton.setText(GameDataManager.getDisplayName("Select"));
                m_confirmButton.setUseable(false);
                m_confirmButton.UnuseableColor = Color.White;
            }

            m_equipSpecialPrompt = new GUIComponentText(specialWeaponPos);
            m_equipSpecialPrompt.setText(GameDataManager.getDisplayName("EquipSpecialPrompt"));
            m_equipSpecialPrompt.setFont(Fonts.MENU_TITLE);
            m_equipSpecialPrompt.setTextColor(Color.Black);
            m_equipSpecialPrompt.setJustification(Justification.CENTER);
            m_equipSpecialPrompt.centerVertically();
            // The 99999 second duration keeps the prompt flashing for as long as the screen is
            // open. Update decides whether it is visible.
            m_equipSpecialPrompt.flashForMenuDuration(Color.White, 1.0f, 99999f);
            m_equipSpecialPrompt.setFlashRange(0.5f, 1.0f);
            m_equipSpecialPrompt.setScale(0.8f);
            addComponent(m_equipSpecialPrompt);

            setupInfoPanel();

            // The pairing with infoCueToPlay is only tried when displayInfoPanelOnce returns false
            // for the initial arsenal hint.
            if (!displayInfoPanelOnce(GameDataManager.getDisplayName("Arsenal_Info_Initial")))
            {
                if (infoCueToPlay != null)
                {
                    displayInfoPanel(GameDataManager.getDisplayName(infoCueToPlay) + " " + GameDataManager.getDisplayName("Now in Stock"));
                    ProgressManager.playCueOnce("ProtoTown03_27");
                }
            }

            scaleForResolution();

            selectComponent(m_primaryWeaponButton);

            // Pauses the game world while the menu is open; onExit calls World.resume.
            World.stop();

            saveOriginalLoadout();

            AudioManager.PlayCue("ArsenalOpen");
            ProgressManager.playCueOnce(null);

            // Cancels the player's weapon activity, stops the unit and deletes its spawns, so
            // nothing carries on while the world is paused.
            PlayerUnit player = PlayerManager.getFirstPlayerUnit();
            player.cancelWeaponActivity();
            player.stop();
            UnitManager.deleteSpawns(player);
        }

        /// <summary>
        /// Reads the equipped weapon for each entry of weaponTypesToLoad into the same index. A
        /// fresh array is made on each call.
        /// </summary>
        private void saveOriginalLoadout()
        {
            PlayerUnit player = PlayerManager.getFirstPlayerUnit();

            m_originalLoadout = new string[weaponTypesToLoad.Length];

            for (int i = 0; i < weaponTypesToLoad.Length; i++)
            {
                Weapon weaponEquipped = player.getEquippedWeapon(weaponTypesToLoad[i]);
                if (weaponEquipped != null)
                {
                    m_originalLoadout[i] = weaponEquipped.getName();
                }
                else
                {
                    m_originalLoadout[i] = null;
                }
            }
        }


        /// <summary>
        /// Used as OnSelected for both upper slot buttons and called by onSpecialSlotSelected; its
        /// body is empty.
        /// </summary>
        private void onSlotSelected()
        {
        }

        /// <summary>
        /// Calls onSlotSelected only when a special weapon is equipped.
        /// </summary>
        private void onSpecialSlotSelected()
        {
            Weapon weaponSpecialEquipped = PlayerManager.getFirstPlayerUnit().getEquippedWeapon(Weapon.SlotType.SPECIAL);
            if (weaponSpecialEquipped != null)
            {
                onSlotSelected();
            }
        }

        /// <summary>
        /// Runs from the constructor and again on every Update, so the buttons always show what the
        /// player holds right now. Apart from refreshing the display, it can also change the
        /// loadout: see the prerequisite check below.
        /// </summary>
        private void setupItemButtons()
        {
            PlayerUnit player = PlayerManager.getFirstPlayerUnit();

            // Picks which slot each upper button shows. Gamepad mode puts PRIMARY on the left;
            // mouse mode puts SECONDARY on the left.
            Weapon.SlotType leftSlotPosition = Weapon.SlotType.PRIMARY;
            Weapon.SlotType rightSlotPosition = Weapon.SlotType.SECONDARY;
            if ((bool)ConfigOptions.UseMouse)
            {
                leftSlotPosition = Weapon.SlotType.SECONDARY;
                rightSlotPosition = Weapon.SlotType.PRIMARY;
            }


            Weapon weaponPrimaryEquipped = player.getEquippedWeapon(leftSlotPosition);
            Weapon weaponSecondaryEquipped = player.getEquippedWeapon(rightSlotPosition);
            Weapon weaponSpecialEquipped = player.getEquippedWeapon(Weapon.SlotType.SPECIAL);

            if (weaponPrimaryEquipped != null)
            {
                m_primaryWeaponButton.setNormalTexture(weaponPrimaryEquipped.getData().Icon);
                m_primaryWeaponName.setText(GameDataManager.getDisplayName(weaponPrimaryEquipped.getName()));
            }
            else
            {
                m_primaryWeaponButton.setNormalTexture(null);
                m_primaryWeaponName.clear();
            }

            if (weaponSecondaryEquipped != null)
            {
                m_secondaryWeaponButton.setNormalTexture(weaponSecondaryEquipped.getData().Icon);
                m_secondaryWeaponName.setText(GameDataManager.getDisplayName(weaponSecondaryEquipped.getName()));
            }
            else
            {
                m_secondaryWeaponButton.setNormalTexture(null);
                m_secondaryWeaponName.clear();
            }

            // A special weapon whose data names an EquipPrereq is dropped when the player lacks
            // that prerequisite weapon. Because this runs every frame, removing the prerequisite
            // in the inventory also removes the special.
            if (weaponSpecialEquipped != null && weaponSpecialEquipped.getData().EquipPrereq != null && !player.isWeaponEquipped(weaponSpecialEquipped.getData().EquipPrereq))
            {
                player.dropWeapon(weaponSpecialEquipped);
                weaponSpecialEquipped = null;
            }

            if (weaponSpecialEquipped != null)
            {
                // Fading in over 0.5 seconds every frame while equipped. The null texture case is
                // only handled for the upper two buttons; the special button is faded out instead.
                m_specialWeaponButton.fadeInOverDuration(0.5f);
                m_specialWeaponButton.setNormalTexture(weaponSpecialEquipped.getData().Icon);
                m_specialWeaponName.setText(GameDataManager.getDisplayName(weaponSpecialEquipped.getName()));
            }
            else
            {
                m_specialWeaponButton.fadeOutOverDuration(1);
                m_specialWeaponName.clear();
            }
        }

        /// <summary>
        /// Rebuilds the player's upgrades and restores the default idle animation before leaving.
        /// With InGameLoad set, the LoadingWeaponsDialog is given the saved names and slot order,
        /// and this screen is not closed here.
        /// </summary>
        public void exit()
        {
            PlayerManager.getPlayer().rebuildUpgrades();

            PlayerUnit player = PlayerManager.getFirstPlayerUnit();
            player.returnToDefaultIdleAnimation();

            if (InGameLoad)
            {
                LoadingWeaponsDialog dialog = new LoadingWeaponsDialog(this.ScreenManager, this, m_originalLoadout, weaponTypesToLoad);
                this.ScreenManager.AddScreen(dialog);
            }
            else
            {
                ExitScreen();
            }
        }

        /// <summary>
        /// Searches every slot, not just the matching one, so a weapon moved from primary to
        /// secondary still counts as original. The check compares names with string ==, which tests
        /// value equality.
        /// </summary>
        private bool wasInOriginalLoadout(string name)
        {
            for (int i = 0; i < m_originalLoadout.Length; i++)
            {
                if (m_originalLoadout[i] == name)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Read and reset by onChildExited. When true, the next child exit plays the confirm sound
        /// and animation.
        /// </summary>
        public bool PlayConfirm { get; set; }

        /// <summary>
        /// Runs the base exit first, then resumes the world and sets the menu filter back to 0.
        /// </summary>
        protected override void onExit()
        {
            base.onExit();

            World.resume();
            AudioManager.SetMenuFilterIntensity(0);

            AudioManager.PlayCue("MenuClose");

            PlayerUnit player = PlayerManager.getFirstPlayerUnit();
            // The bubble is cleared before queueing, so only this visit's new weapons appear.
            player.ThoughtBubble.clear();

            Weapon primaryWeaponEquipped = player.getEquippedWeapon(Weapon.SlotType.PRIMARY);
            // Queues a green bubble with icon and display name for each equipped weapon whose name
            // was not in m_originalLoadout. Each of the three slots is handled in the same way.
            if (primaryWeaponEquipped != null && !wasInOriginalLoadout(primaryWeaponEquipped.getName()))
            {
                UnitThoughtBubble.StatusFx pt = player.ThoughtBubble.queue(primaryWeaponEquipped.getData().Icon, GameDataManager.getDisplayName(primaryWeaponEquipped.getName()), 0.25f);
                // The style is only set when queue returns an entry.
                if (pt != null)
                {
                    pt.TextColor = new Color(32, 145, 31);
                    pt.TextOutlineColor = Color.White;
                }
            }

            Weapon secondaryWeaponEquipped = player.getEquippedWeapon(Weapon.SlotType.SECONDARY);
            if (secondaryWeaponEquipped != null && !wasInOriginalLoadout(secondaryWeaponEquipped.getName()))
            {
                UnitThoughtBubble.StatusFx pt = player.ThoughtBubble.queue(secondaryWeaponEquipped.getData().Icon, GameDataManager.getDisplayName(secondaryWeaponEquipped.getName()), 0.25f);
                if (pt != null)
                {
                    pt.TextColor = new Color(32, 145, 31);
                    pt.TextOutlineColor = Color.White;
                }
            }

            Weapon specialWeaponEquipped = player.getEquippedWeapon(Weapon.SlotType.SPECIAL);
            if (specialWeaponEquipped != null && !wasInOriginalLoadout(specialWeaponEquipped.getName()))
            {
                UnitThoughtBubble.StatusFx pt = player.ThoughtBubble.queue(specialWeaponEquipped.getData().Icon, GameDataManager.getDisplayName(specialWeaponEquipped.getName()), 0.25f);
                if (pt != null)
                {
                    pt.TextColor = new Color(32, 145, 31);
                    pt.TextOutlineColor = Color.White;
                }
            }

            if (!IsLoadoutAudioActive)
            {
                return;
            }

            int count = ProgressManager.getCounterValue(ProgressManager.CounterSet.MAP_STARTS, "ProtoTown03");

            // Example: the count is 3 and the static value is 3 from an earlier cue, so 3 <= 3
            // returns. After the next town start raises the count to 4, a cue can play again. An
            // in-game load skips this check.
            if (count <= WEAPON_LOADOUT_PER_TOWN_VISIT && !InGameLoad)
                return;

            // The pairing lookup needs both a primary and a secondary weapon.
            if (primaryWeaponEquipped != null && secondaryWeaponEquipped != null)
            {
                //CHECK TO SEE IF PRIMARY-SECONDARY MATCHES ONE OF THE PREDEFINED COMBOS
                string cueToPlay;
                // The key is the two names joined together, tried first as primary+secondary and
                // then in the reverse order, so either slot arrangement matches.
                if (AudioCues.WEAPON_LOADOUT_SCREEN_EQUIP_ONCE.TryGetValue(primaryWeaponEquipped.getName() + secondaryWeaponEquipped.getName(), out cueToPlay))
                {
                    // The per-visit marker is only updated when playCueOnce returns true, and
                    // never during an in-game load.
                    if (ProgressManager.playCueOnce(cueToPlay) && !InGameLoad)
                    {
                        WEAPON_LOADOUT_PER_TOWN_VISIT = count;
                    }
                }
                else if (AudioCues.WEAPON_LOADOUT_SCREEN_EQUIP_ONCE.TryGetValue(secondaryWeaponEquipped.getName() + primaryWeaponEquipped.getName(), out cueToPlay))
                {
                    if (ProgressManager.playCueOnce(cueToPlay) && !InGameLoad)
                    {
                        WEAPON_LOADOUT_PER_TOWN_VISIT = count;
                    }
                }
            }
        }

        /// <summary>
        /// All input is ignored while the info panel text is still visible (FadeOpacity above 0),
        /// so the hint cannot be skipped by pressing a slot.
        /// </summary>
        public override void HandleInput(InputHandler input)
        {
            if (m_infoText != null && m_infoText.FadeOpacity > 0)
            {
                return;
            }


            base.HandleInput(input);
        }

        /// <summary>
        /// Handles at most one activated command per call: it clears the flag and returns after the
        /// first one it finds.
        /// </summary>
        protected override void handleCommands()
        {
            foreach (GUIComponent c in m_components)
            {
                ComponentCommand com = c.getCommand();
                if (com != null && com.Activated)
                {
                    com.Activated = false;
                    if (com.m_type.Equals("CANCEL"))
                    {
                        // Leaving without a special weapon opens a NoWeaponSkillConfirmDialog
                        // instead, but only when the LoadoutWarnings option is on.
                        if (PlayerManager.getFirstPlayerUnit().getEquippedWeapon(Weapon.SlotType.SPECIAL) == null && (bool)ConfigOptions.LoadoutWarnings)
                        {
                            NoWeaponSkillConfirmDialog deleteDialog = new NoWeaponSkillConfirmDialog(this.ScreenManager, this);
                            this.ScreenManager.AddScreen(deleteDialog);
                        }
                        else
                        {
                            exit();
                        }
                    }
                    else if (com.m_type.Equals("SELECT_PRIMARY"))
                    {
                        // Each SELECT command records its slot in m_slotOpened before opening the
                        // inventory for that slot, so onChildExited can find the right button
                        // later.
                        m_slotOpened = Weapon.SlotType.PRIMARY;
                        WeaponInventoryScreen winvscreen = new WeaponInventoryScreen(this.ScreenManager, this, m_slotOpened);
                        this.ScreenManager.AddScreen(winvscreen);
                        AudioManager.PlayCue("MenuConfirm");
                    }
                    else if (com.m_type.Equals("SELECT_SECONDARY"))
                    {
                        m_slotOpened = Weapon.SlotType.SECONDARY;
                        WeaponInventoryScreen winvscreen = new WeaponInventoryScreen(this.ScreenManager, this, m_slotOpened);
                        this.ScreenManager.AddScreen(winvscreen);
                        AudioManager.PlayCue("MenuConfirm");
                    }
                    else if (com.m_type.Equals("SELECT_SPECIAL"))
                    {
                        m_slotOpened = Weapon.SlotType.SPECIAL;
                        WeaponInventoryScreen winvscreen = new WeaponInventoryScreen(this.ScreenManager, this, m_slotOpened);
                        this.ScreenManager.AddScreen(winvscreen);
                        AudioManager.PlayCue("MenuConfirm");
                    }
                    com.Activated = false;
                    return;
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Ties the menu audio filter to the screen transition, so it rises as
            // TransitionPosition falls toward 0.
            AudioManager.SetMenuFilterIntensity(1 - TransitionPosition);

            // Refreshed every frame, so the icons reflect edits made in a child inventory screen.
            setupItemButtons();

            // The cursor is hidden first, then shown on the selected slot button if there is one.
            // forceSelected keeps that button's selected look, and unforceSelected clears it on
            // the others.
            m_cursor.hide();
            if (m_primaryWeaponButton == m_selectedComponent)
            {
                m_cursor.setLocation(m_primaryWeaponButton.getLocation());
                m_cursor.show();
                m_primaryWeaponButton.forceSelected();
            }
            else
            {
                m_primaryWeaponButton.unforceSelected();
            }

            if (m_secondaryWeaponButton == m_selectedComponent)
            {
                m_cursor.setLocation(m_secondaryWeaponButton.getLocation());
                m_cursor.show();
                m_secondaryWeaponButton.forceSelected();
            }
            else
            {
                m_secondaryWeaponButton.unforceSelected();
            }

            if (m_specialWeaponButton == m_selectedComponent)
            {
                m_cursor.setLocation(m_specialWeaponButton.getLocation());
                m_cursor.show();
                m_specialWeaponButton.forceSelected();
            }
            else
            {
                m_specialWeaponButton.unforceSelected();
            }

            // The prompt only shows while the special slot is empty.
            if (PlayerManager.getFirstPlayerUnit().getEquippedWeapon(Weapon.SlotType.SPECIAL) == null)
            {
                m_equipSpecialPrompt.show();
            }
            else
            {
                m_equipSpecialPrompt.hide();
            }
        }

        /// <summary>
        /// Maps the opened slot back to its button using the same mouse swap as setupItemButtons.
        /// Example: in mouse mode m_slotOpened SECONDARY equals leftSlotPosition, so the confirm
        /// effect goes over m_primaryWeaponButton.
        /// </summary>
        public override void onChildExited()
        {
            Weapon.SlotType leftSlotPosition = Weapon.SlotType.PRIMARY;
            Weapon.SlotType rightSlotPosition = Weapon.SlotType.SECONDARY;
            if ((bool)ConfigOptions.UseMouse)
            {
                leftSlotPosition = Weapon.SlotType.SECONDARY;
                rightSlotPosition = Weapon.SlotType.PRIMARY;
            }

            Vector2 confirmPos = Vector2.Zero;
            if (m_slotOpened == leftSlotPosition)
            {
                confirmPos = m_primaryWeaponButton.getLocation();
                // The left-slot and special hints only appear when PlayConfirm is set. Which of
                // the B/X hints shows depends on the input mode.
                if (PlayConfirm)
                {
                    if ((bool)ConfigOptions.UseMouse)
                    {
                        displayInfoPanelOnce(GameDataManager.getDisplayName("Arsenal_Info_EquipB"));
                    }
                    else
                    {
                        displayInfoPanelOnce(GameDataManager.getDisplayName("Arsenal_Info_EquipX"));
                    }
                }
            }
            else if (m_slotOpened == rightSlotPosition)
            {
                confirmPos = m_secondaryWeaponButton.getLocation();
                // On the right slot the hint is shown whether or not PlayConfirm is set.
                if ((bool)ConfigOptions.UseMouse)
                {
                    displayInfoPanelOnce(GameDataManager.getDisplayName("Arsenal_Info_EquipX"));
                }
                else
                {
                    displayInfoPanelOnce(GameDataManager.getDisplayName("Arsenal_Info_EquipB"));
                }
            }
            else if (m_slotOpened == Weapon.SlotType.SPECIAL)
            {
                confirmPos = m_specialWeaponButton.getLocation();
                if (PlayConfirm)
                {
                    displayInfoPanelOnce(GameDataManager.getDisplayName("Arsenal_Info_EquipRT"));
                }
            }

            // Plays "BuildItemConfirm" and starts the confirm animation at the chosen button.
            // PlayConfirm is then reset, so one confirm is played per change. If no slot matched,
            // confirmPos stays Vector2.Zero.
            if (PlayConfirm)
            {
                AudioManager.PlayCue("BuildItemConfirm");
                m_confirmAnim.setLocation(confirmPos);
                m_confirmAnim.setAnimation("ArsenalConfirm");
                PlayConfirm = false;
            }

            base.onChildExited();
        }
    }
}
