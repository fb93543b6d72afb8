/*
 * Shows a forge screen that lists every weapon seed the player has found as a grid of icon
 * buttons, with a name, icon and description panel for the current selection. setupItemButtons
 * fills m_weaponButtons and m_columnLengths; HandleInput moves a row/column cursor over them for
 * keyboard or gamepad, Update highlights the selected button and refreshes the panel every frame,
 * and handleCommands turns an activated button into a WeaponLevelUpScreen. That child screen gets
 * this screen as its origin, and onChildExited then refreshes seed counts and completion stars.
 * The constructor stops the world and the player's unit, and exit resumes the world.
 */
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using FENRELIX;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.GUI
{ 
    public class WeaponUpgradeScreen : MenuScreen
    {
        public WeaponUpgradeScreen(ScreenManager screenManager, MenuScreen originScreen) : base(screenManager)
        {
            m_originScreen = originScreen;

            m_buttonArrangement = ButtonArrangement.GRID;

            // Components are drawn in the order they are added, so the background and decorative
            // images go in before the buttons and text that sit on top of them.
            MenuScreen.createBackgroundImage(this, "Screen_Forge");

            GUIComponentImage gui = new GUIComponentImage(new Vector2(343, 133));
            gui.setTexture("GUI\\Shell\\box_walls");
            gui.setJustification(Justification.LEFT);
            gui.setVerticalJustification(VerticalJustification.TOP);
            addComponent(gui);

            GUIComponentImage sitting = new GUIComponentImage(new Vector2(125, 550));
            sitting.setTexture("GUI\\Shell\\character_sitting");
            sitting.setJustification(Justification.LEFT);
            sitting.setVerticalJustification(VerticalJustification.TOP);
            addComponent(sitting);

            m_titleText = MenuScreen.createTitleText(this);
            m_titleText.shiftLocation(new Vector2(0, -100));
            // The title is emptied; the selection name below takes its place on the right-hand
            // side of the screen.
            m_titleText.setText("");

            // Selection Name.
            Vector2 curLocation = Vector2.Zero;
            curLocation.Y += 250;

            curLocation.X = 1515;
            // This overwrites the Y offset set just above, so the name lines up with the title
            // height at X 1515.
            curLocation.Y = getTitleLocation().Y;
            m_selectionName = new GUIComponentText(curLocation);
            m_selectionName.setFont(Fonts.MEDIUM_LETTERS);
            m_selectionName.setTextColor(Color.Black);
            m_selectionName.setJustification(Justification.CENTER);
            addComponent(m_selectionName);

            // Selection Description.
            curLocation.Y += 165;

            // The icon sits 165 units below the name, and its texture is set per selection by
            // showInfo and showUnkonwnInfo.
            m_descriptionIcon = new GUIComponentImage(curLocation);
            m_descriptionIcon.setScale(0.7f);
            m_descriptionIcon.setJustification(Justification.CENTER);
            m_descriptionIcon.setVerticalJustification(VerticalJustification.CENTER);
            addComponent(m_descriptionIcon);
                
            curLocation.Y += 95;
            int boxWidth = 428;
            // The box's left edge is moved back by half its width (214) so the 428-wide text block
            // is centred on the same X as the name and icon.
            m_selectionDescription = new GUIComponentTextBox(curLocation - new Vector2(boxWidth / 2, 0));
            m_selectionDescription.setSize(boxWidth, 500);
            m_selectionDescription.setTextColor(Color.Black);
            m_selectionDescription.DrawOutline = false;
            addComponent(m_selectionDescription);

            GUIComponentButton cancelButton = createCancelButton(this);
            cancelButton.setText(GameDataManager.getDisplayName("Exit"));

            // In mouse mode no confirm button is created, so m_confirmButton stays null and every
            // later use checks it for null first.
            if ((bool)ConfigOptions.UseMouse)
            {
                cancelButton.shiftLocation(new Vector2(550, -50));
            }
            else
            {
                m_confirmButton = createConfirmButton(this);
                m_confirmButton.setText(GameDataManager.getDisplayName("Select"));
            }

            // The item buttons and the info panel have to exist before scaleForResolution runs, so
            // that they are scaled along with the rest of the screen.
            setupItemButtons();
            setupInfoPanel();

            displayInfoPanelOnce(GameDataManager.getDisplayName("Forge_Info_Initial"));

            scaleForResolution();

            // The world stays stopped while the forge is open; exit is the step that calls
            // World.resume.
            World.stop();

            AudioManager.PlayCue("ForgeOpen");

            ProgressManager.playCueOnce(null);

            // The first player unit is assumed to exist; its weapon activity is cancelled and it
            // is stopped so it does nothing while the menu is up.
            PlayerUnit playerUnit = PlayerManager.getFirstPlayerUnit();
            playerUnit.cancelWeaponActivity();
            playerUnit.stop();
        }

        /// <summary>
        /// Runs when a child screen such as WeaponLevelUpScreen closes. It brings every button's
        /// seed count up to date and adds a completion star once the upgrade counter of the seed's
        /// weapon reaches 5 or more. Stars are only ever added here, never removed.
        /// </summary>
        public override void onChildExited()
        {
            WeaponComponent[,] gridComponents = m_weaponButtons;
            int lastRow = gridComponents.GetUpperBound(0);
            int lastColumn = gridComponents.GetUpperBound(1);
            for (int i = gridComponents.GetLowerBound(0); i <= lastRow; i++)
            {
                for (int j = gridComponents.GetLowerBound(1); j <= lastColumn; j++)
                {
                    WeaponComponent gridComponent = gridComponents[i, j];

                    if (gridComponent != null)
                    {
                        gridComponent.setCount(ProgressManager.getCounterValue(ProgressManager.CounterSet.SEEDS, gridComponent.Name));

                        // Buttons exist only for generators that have an Interaction with an
                        // UpgradeWeapon, so this lookup can dereference them without checks.
                        GeneratorData data = GameDataManager.getGeneratorData(gridComponent.Name);

                        if (ProgressManager.getCounterValue(ProgressManager.CounterSet.WEAPON_SEED_UPGRADES, data.m_thingData.Interaction.UpgradeWeapon) >= 5)
                        {
                            gridComponent.markComplete();
                        }
                    }
                }
            }


            // WEAPONS_UPGRADED is set to the number of entries in the WEAPON_SEED_UPGRADES counter
            // set, that is, how many weapons have an upgrade counter at all, whatever its level.
            ProgressManager.setCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.WEAPONS_UPGRADED, ProgressManager.getCounterSetSize(ProgressManager.CounterSet.WEAPON_SEED_UPGRADES));

            // The confirm button was hidden when the child screen opened, so it is shown again
            // here.
            if (m_confirmButton != null)
            {
                m_confirmButton.show();
            }
        }


        /// <summary>
        /// Builds the button grid. Each seed fills its column from top to bottom, so a button's
        /// array index is [m_columnLengths[column], column], while its screen position moves in
        /// row-major order: 193 units per column and 162 per row, four columns wide. Existing
        /// buttons are removed first so the method can run again without leaving duplicates.
        /// </summary>
        private void setupItemButtons()
        {
            Vector2 curLocation = new Vector2(448, 281);
            WeaponComponent[,] gridComponents = m_weaponButtons;
            int lastRow = gridComponents.GetUpperBound(0);
            int lastColumn = gridComponents.GetUpperBound(1);
            for (int i = gridComponents.GetLowerBound(0); i <= lastRow; i++)
            {
                for (int j = gridComponents.GetLowerBound(1); j <= lastColumn; j++)
                {
                    WeaponUpgradeScreen.WeaponComponent gridComponent = gridComponents[i, j];
                    m_components.Remove(gridComponent);
                }
            }
            for (int m = 0; m < m_weaponButtons.GetLength(0); m++)
            {
                for (int n = 0; n < m_weaponButtons.GetLength(1); n++)
                {
                    m_weaponButtons[m, n] = null;
                }
            }

            PlayerUnit playerUnit = PlayerManager.getFirstPlayerUnit();
            List<string> allWeaponNames = PlayerTechManager.getAllWeaponNames();
            // Visible seeds are decided by the SEEDS_FOUND check below; these locals and
            // playerUnit are not read later.
            HashSet<string> knownSeedNames = ProgressManager.getFlagSet(ProgressManager.FlagSet.WEAPONS_UNLOCKED);
            int index = 0;
            int column = 0;
            // The list starts with one entry for column 0. More entries are added only while the
            // first row fills, so it ends with at most four entries, one per column in use.
            m_columnLengths.Clear();
            m_columnLengths.Add(0);

            float x = curLocation.X;
            foreach (GeneratorData gridConfig in GameDataManager.getGeneratorData())
            {
                // A generator becomes a button only if it has an Interaction of plot type WEAPON
                // that names an UpgradeWeapon, and its seed has been found.
                if (gridConfig == null)
                {
                    continue;
                }

                if (gridConfig.m_thingData.Interaction == null)
                {
                    continue;
                }

                if (gridConfig.m_thingData.Interaction.PlotType != InteractData.BuildPlotType.WEAPON)
                {
                    continue;
                }

                if (gridConfig.m_thingData.Interaction.UpgradeWeapon == null)
                {
                    continue;
                }

                string gridName = gridConfig.m_name;

                if (ProgressManager.hasFlag(ProgressManager.FlagSet.SEEDS_FOUND, gridName))
                {
                    int count = ProgressManager.getCounterValue(ProgressManager.CounterSet.SEEDS, gridName);
                    WeaponUpgradeScreen.WeaponComponent gridButton = new WeaponUpgradeScreen.WeaponComponent(gridName, count, gridConfig.IconName, curLocation);
                    gridButton.UnusueabeTextId = gridConfig.UnuseableTextId;
                    // At this point the cursor always rests on a valid cell, because the skip loop
                    // below runs after each placement.
                    m_weaponButtons[m_columnLengths[column], column] = gridButton;

                    addComponent(gridButton);

                    if (ProgressHelper.hasWeaponForSeed(gridButton.Name) == false)
                    {
                        gridButton.markNoWeapon();
                    }
                    // Here completion needs the counter to be exactly 5, while onChildExited
                    // accepts 5 or more.
                    if (ProgressManager.getCounterValue(ProgressManager.CounterSet.WEAPON_SEED_UPGRADES, gridConfig.m_thingData.Interaction.UpgradeWeapon) == 5)
                    {
                        gridButton.markComplete();
                    }
                    index++;
                    m_columnLengths[column]++;
                    // index counts cells in row-major order, so every fourth cell ends a row and
                    // the cursor wraps back to column 0 on the next row.
                    if (index % 4 == 0)
                    {
                        curLocation.Y += 162;
                        curLocation.X = x;
                        column = 0;
                    }
                    else
                    {
                        curLocation.X += 193;
                        column++;
                        // A column gets its length entry the first time the cursor reaches it,
                        // which only happens during the first row (index 1 to 4).
                        if (index <= 4)
                        {
                            m_columnLengths.Add(0);
                        }
                    }
                    // This skips the cells that isInvalidCell cuts away. For example, after eight
                    // buttons index is 8 and the cursor is at column 0 with that column 2 long.
                    // Cell (2,0) and then (2,1) are invalid, so index goes to 10 and the ninth
                    // button lands at [2,2].
                    while (isInvalidCell(m_columnLengths[column], column))
                    {
                        index++;
                        if (index % 4 == 0)
                        {
                            curLocation.Y += 162;
                            curLocation.X = x;
                            column = 0;
                        }
                        else
                        {
                            curLocation.X += 193;
                            column++;
                            if (index <= 4)
                            {
                                m_columnLengths.Add(0);
                            }
                        }
                    }
                }
            }
            // With rows 0 and 1 full, row 2 holding columns 2 and 3, and row 3 holding column 3,
            // the layout has room for eleven buttons.
            cleanupGrid();
        }

        /// <summary>
        /// Returns true for the cells left out of the stepped layout: columns 0 and 1 in row 2, and
        /// columns 0 to 2 in row 3. Any other row/column pair counts as valid, including rows past
        /// the 4x4 array.
        /// </summary>
        private bool isInvalidCell(int row, int column)
        {
            if (row == 2)
            {
                if (column == 0 || column == 1) 
                {
                    return true;
                }
            }
            else if (row == 3)
            {
                if (column == 0 || column == 1 || column == 2)
                {
                    return true;
                }
            }

            return false;
        }




        public override void HandleInput(InputHandler input)
        {
            // When debug keys are on, Ctrl+U sets MAX_WEAPON_LEVEL to 5. It then picks up five
            // schematics for each generator other than 1_Base_Plant that has an Interaction which
            // is not a build plot, not of WORLD plot type, and does not spend a goal piece.
            if ((bool)ConfigOptions.DebugKeysEnabled && input.isCtrlDown() && input.wasKeyPressed(Microsoft.Xna.Framework.Input.Keys.U))
            {
                ProgressManager.setCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_WEAPON_LEVEL, 5);
                List<GeneratorData> generators = GameDataManager.getGeneratorData();
                foreach (GeneratorData generator in generators)
                {
                    if (generator.m_name == "1_Base_Plant")
                    {
                        continue;
                    }
                    InteractData interactData = generator.m_thingData.Interaction;
                    if (interactData != null && interactData.BuildPlot == false && interactData.PlotType != InteractData.BuildPlotType.WORLD && interactData.SpendGoalPiece == false)
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            PlayerTechManager.pickupSchematic(generator.m_name);
                        }
                    }
                }
            }

            // All input, including base handling, is ignored while the info text is still visible
            // (its fade opacity is above zero).
            if (m_infoText != null && m_infoText.FadeOpacity > 0)
            {
                return;
            }
            base.HandleInput(input);
            // An empty list means setupItemButtons has not built a grid yet, so there is nothing
            // to navigate.
            if (m_columnLengths.Count <= 0)
            {
                return;
            }
            // Keyboard navigation only runs in non-mouse mode and at most once every 0.1 seconds
            // after the last move. When that time has passed, the button under the cursor is
            // selected again each frame, even if no key was pressed.
            if (!(bool)ConfigOptions.UseMouse && ScreenManager.isTimePast((float)(m_lastSelectionTime + 0.1)))
            {
                if (input.wasDownPressed())
                {
                    m_currentRow++;
                    AudioManager.PlayCue("ForgeSelectMaterial");
                    m_lastSelectionTime = ScreenManager.getElapsedTime();
                    // Up and down wrap the row within the current column's own length. For
                    // example, in column 0, which holds 2 buttons, pressing down from row 1 goes
                    // back to row 0.
                    m_currentRow = Functions.wrap(m_currentRow, 0, m_columnLengths[m_currentColumn] - 1);
                    m_currentColumn = Functions.clamp(m_currentColumn, 0, m_columnLengths.Count - 1);
                }
                else if (input.wasUpPressed())
                {
                    m_currentRow--;
                    AudioManager.PlayCue("ForgeSelectMaterial");
                    m_lastSelectionTime = ScreenManager.getElapsedTime();
                    m_currentRow = Functions.wrap(m_currentRow, 0, m_columnLengths[m_currentColumn] - 1);
                    m_currentColumn = Functions.clamp(m_currentColumn, 0, m_columnLengths.Count - 1);
                }
                else if (input.wasRightPressed())
                {
                    m_currentColumn++;
                    AudioManager.PlayCue("ForgeSelectMaterial");
                    m_lastSelectionTime = ScreenManager.getElapsedTime();
                    // Left and right wrap the column across the columns in use, and then clamp the
                    // row to the new column's length. Moving left from [3,3] into column 2, which
                    // is 3 long, puts the cursor on row 2.
                    m_currentColumn = Functions.wrap(m_currentColumn, 0, m_columnLengths.Count - 1);
                    m_currentRow = Functions.clamp(m_currentRow, 0, m_columnLengths[m_currentColumn] - 1);
                }
                else if (input.wasLeftPressed())
                {
                    m_currentColumn--;
                    AudioManager.PlayCue("ForgeSelectMaterial");
                    m_lastSelectionTime = ScreenManager.getElapsedTime();
                    m_currentColumn = Functions.wrap(m_currentColumn, 0, m_columnLengths.Count - 1);
                    m_currentRow = Functions.clamp(m_currentRow, 0, m_columnLengths[m_currentColumn] - 1);
                }

                // The cell can be null where a column has fewer buttons than the cursor allows; in
                // that case the selection stays as it was.
                GUIComponent component = m_weaponButtons[m_currentRow, m_currentColumn];
                if (component != null)
                {
                    selectComponent(component);
                }
            }
        }

        /// <summary>
        /// Closes the screen and undoes the World.stop call made in the constructor.
        /// </summary>
        private void exit()
        {
            ExitScreen();
            World.resume();
            AudioManager.PlayCue("MenuClose");
        }

        protected override void onExit()
        {
            base.onExit();
            // Update raises the menu audio filter while the screen is up, so it is set back to
            // zero here.
            AudioManager.SetMenuFilterIntensity(0.0f);

            // The celebration cue plays only when exactly 11 weapons have upgrade counters, which
            // matches the eleven grid cells, and every one of them is at 5 or more.
            if (ProgressManager.getCounterSetSize(ProgressManager.CounterSet.WEAPON_SEED_UPGRADES) == 11)
            {
                bool isComplete = true;
                Dictionary<string, ProgressManager.Counter> upgrades = ProgressManager.getCounterSet(ProgressManager.CounterSet.WEAPON_SEED_UPGRADES);
                if (upgrades != null)
                {
                    foreach (KeyValuePair<string, ProgressManager.Counter> upgrade in upgrades)
                    {
                        if (upgrade.Value.Value < 5)
                        {
                            isComplete = false;
                            break;
                        }
                    }

                    if (isComplete)
                    {
                        ProgressManager.playCueOnce("Menu_151");
                    }
                }
            }
        }

        /// <summary>
        /// Handles at most one activated command per call, because the loop breaks after the first
        /// one. CANCEL closes the screen. SELECT_WEAPON reads the seed name from the command value
        /// and finds the weapon it upgrades: first through PlayerTechManager.inspectWeapon, then
        /// through the player unit's own weapons.
        /// </summary>
        protected override void handleCommands()
        {
            foreach (GUIComponent component in m_components)
            {
                ComponentCommand command = component.getCommand();
                if (command == null || !command.Activated)
                {
                    continue;
                }
                if (command.m_type.Equals("CANCEL"))
                {
                    exit();
                }
                else
                {
                    if (command.m_type.Equals("SELECT_WEAPON"))
                    {
                        GeneratorData generatorData = GameDataManager.getGeneratorData(command.m_value);
                        if (generatorData != null)
                        {
                            string upgradeWeapon = generatorData.m_thingData.Interaction.UpgradeWeapon;
                            Weapon weapon = PlayerTechManager.inspectWeapon(upgradeWeapon);
                            if (weapon == null)
                            {
                                weapon = PlayerManager.getFirstPlayerUnit().getWeapon(upgradeWeapon);
                            }

                            if (weapon != null)
                            {
                                // The screen passes itself in so the level-up screen can report
                                // back to it, which triggers onChildExited when it closes.
                                WeaponLevelUpScreen screen = new WeaponLevelUpScreen(ScreenManager, weapon, command.m_value, this);
                                ScreenManager.AddScreen(screen);

                                if (m_confirmButton != null)
                                {
                                    m_confirmButton.hide();
                                }
                            }
                            else
                            {
                                // No weapon was found for this seed, so the info panel explains it
                                // instead of opening the level-up screen.
                                displayInfoPanel(GameDataManager.getDisplayName("Forge_Info_NoWeapon"));
                            }
                        }
                    }
                }
                // The command is marked as handled, which also runs the button's callback, before
                // the loop stops.
                command.onActivated();
                break;
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // The filter intensity is the complement of TransitionPosition, so it changes in step
            // with the screen's transition.
            AudioManager.SetMenuFilterIntensity(1 - TransitionPosition);

            int i = 0;
            WeaponComponent[,] gridComponents = m_weaponButtons;
            int lastRow = gridComponents.GetUpperBound(0);
            int lastColumn = gridComponents.GetUpperBound(1);
            for (int row = gridComponents.GetLowerBound(0); row <= lastRow; row++)
            {
                for (int j = gridComponents.GetLowerBound(1); j <= lastColumn; j++)
                {
                    WeaponComponent gridComponent = gridComponents[row, j];
                    if (gridComponent == null)
                    {
                        continue;
                    }
                    // Only the selected button is highlighted. The detail panel shows the seed
                    // itself if the player owns its weapon, otherwise the button's unusable-text
                    // id; a button with no command value shows the locked placeholder.
                    if (gridComponent == m_selectedComponent)
                    {
                        gridComponent.Highlight = true;
                        if (gridComponent.getCommandValue() != null)
                        {
                            if (ProgressHelper.hasWeaponForSeed(gridComponent.Name))
                            {
                                showInfo(gridComponent.Name);
                            }
                            else
                            {
                                showInfo(gridComponent.UnusueabeTextId);
                            }
                        }
                        else
                        {
                            showUnkonwnInfo();
                        }
                    }
                    else
                    {
                        gridComponent.Highlight = false;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Sets the name and description from the given id and falls back to the lock icon at scale
        /// 1. If the id is a generator whose upgrade weapon has weapon data, the weapon's icon is
        /// shown at scale 0.7 instead. An id that is not a generator name, such as an unusable-text
        /// id, keeps the lock icon.
        /// </summary>
        private void showInfo(string name)
        {
            m_selectionName.setText(GameDataManager.getDisplayName(name));
            m_selectionDescription.setText(GameDataManager.getDescription(name));

            m_descriptionIcon.setTexture("GUI\\Lock02");
            m_descriptionIcon.ScaleModifier = 1;

            var generator = GameDataManager.getGeneratorData(name);
            if (generator != null)
            {
                var weapon = GameDataManager.getWeaponData(generator.m_thingData.Interaction.UpgradeWeapon);
                if (weapon != null)
                {
                    m_descriptionIcon.setTexture(weapon.Icon);
                    m_descriptionIcon.ScaleModifier = 0.7f;
                }
            }
        }

        /// <summary>
        /// Shows the placeholder name, the lock icon and the display name for Locked followed by a
        /// full stop. The icon's scale modifier is left as it was.
        /// </summary>
        private void showUnkonwnInfo()
        {
            m_selectionName.setText(GameDataManager.getDisplayName("? ? ?"));
            m_descriptionIcon.setTexture("GUI\\Lock02");
            m_selectionDescription.setText(GameDataManager.getDisplayName("Locked") + ".");
        }

        /// <summary>
        /// Indexed [row, column]. Cells with no button stay null, and every loop over the grid
        /// skips them.
        /// </summary>
        private WeaponUpgradeScreen.WeaponComponent[,] m_weaponButtons = new WeaponUpgradeScreen.WeaponComponent[4, 4];
        private MenuScreen m_originScreen;
        private GUIComponentText m_selectionName;
        private GUIComponentTextBox m_selectionDescription;

        private GUIComponentImage m_descriptionIcon;

        #region Inner Classes

        /// <summary>
        /// A grid button made of several images layered around one location. The count tag sits
        /// offset by (102, 51); the highlight, icon, dim, lock and star images are centred 60 units
        /// to the right. Its command SELECT_WEAPON carries the seed name, which handleCommands
        /// reads.
        /// </summary>
        private class WeaponComponent : GUIComponent
        {
            public WeaponComponent(string name, int count, string icon, Vector2 location) : base(location)
            {
                Name = name;
                Vector2 numberLocation = location + new Vector2(102, 51);
                CountBack = new GUIComponentImage(numberLocation);
                CountBack.setTexture("GUI\\Shell\\number_tag");
                CountBack.setJustification(Justification.CENTER);
                CountText = new GUIComponentText(numberLocation);
                CountText.setTextColor(Color.Black);
                CountText.centerVertically();
                location.X += 60;
                IconHighlight = new GUIComponentImage(location);
                IconHighlight.setJustification(Justification.CENTER);
                IconHighlight.setTexture("GUI\\Shell\\box_highlight");
                IconDim = new GUIComponentImage(location);
                IconDim.setJustification(Justification.CENTER);
                IconDim.setTexture("GUI\\Icons\\Icon_Dim");
                IconLock = new GUIComponentImage(location);
                IconLock.setJustification(Justification.CENTER);
                IconLock.setTexture("GUI\\Lock02");
                IconLock.hide();
                // The completion star is pulled 12 units up and to the left of the icon's centre
                // and drawn at 0.65 scale. It starts hidden until markComplete shows it.
                IconComplete = new GUIComponentImage(location + new Vector2(-12, -12));
                IconComplete.setJustification(Justification.CENTER);
                IconComplete.setTexture("GUI\\Shell\\memorial_completed_star");
                IconComplete.setScale(0.65f);
                IconComplete.hide();
                Icon = new GUIComponentImage(location);
                Icon.setTexture(icon);
                Icon.setJustification(Justification.CENTER);

                setCommand("SELECT_WEAPON");
                setCommandValue(name);
                // When the command is activated this callback runs, and it dims the button if the
                // seed name is in the WEAPONS_UNLOCKED flag set.
                setCallBack(new FENRELIX.Code.GUI.ComponentCommand.Callback(onActivated));

                setCount(count);
            }

            /// <summary>
            /// Darkens the icon to 20% grey and shows the lock over it; setCount uses the same grey
            /// when there are no seeds.
            /// </summary>
            public void markNoWeapon()
            {
                Icon.setColor(new Color(0.2f, 0.2f, 0.2f));
                IconLock.show();
            }
            public void markComplete()
            {
                IconComplete.show();
            }

            /// <summary>
            /// A count of zero or less greys out the icon. A positive count does not restore the
            /// icon's colour.
            /// </summary>
            public void setCount(int count)
            {
                Count = count;
                CountText.setNumber(count);
                if (count <= 0)
                {
                    Icon.setColor(new Color(0.2f, 0.2f, 0.2f));
                }
            }

            private void onActivated()
            {
                if (ProgressManager.hasFlag(ProgressManager.FlagSet.WEAPONS_UNLOCKED, m_command.m_value))
                {
                    setLocked();
                }
            }

            public void setLocked()
            {
                Dim = true;
            }

            public void select()
            {
                Icon.setColor(Color.HotPink);
            }

            public void deselect()
            {
                Icon.setColor(Color.White);
            }

            /// <summary>
            /// Draw order sets the layering: the highlight goes under the icon, the dim overlay,
            /// lock and star go on top of it, and the count tag is drawn last. While Pulse is set,
            /// the highlight and icon scale between 1.0 and 1.25 from GUIFlasher.
            /// </summary>
            public override void Draw(SpriteBatch spriteBatch)
            {
                if (Pulse)
                {
                    float scale = GUIFlasher.getCurrentValue(1.0f, 1.25f, 0.025f);
                    IconHighlight.setScale(scale);
                    Icon.setScale(scale);
                }

                if (Highlight)
                {
                    IconHighlight.Draw(spriteBatch);
                }

                Icon.Draw(spriteBatch);

                if (Dim)
                {
                    IconDim.Draw(spriteBatch);
                }

                // The lock and star are drawn every frame; whether they appear depends on their
                // own show and hide state.
                IconLock.Draw(spriteBatch);
                IconComplete.Draw(spriteBatch);


                CountBack.Draw(spriteBatch);
                CountText.Draw(spriteBatch);

                base.Draw(spriteBatch);
            }

            public override bool isSelectable()
            {
                return true;
            }

            /// <summary>
            /// The hit area and selection area are those of the highlight box, not the smaller
            /// icon.
            /// </summary>
            public override Microsoft.Xna.Framework.Rectangle getArea()
            {
                return IconHighlight.getArea();
            }

            /// <summary>
            /// Passes the resolution scale on to every child image and text, so scaleForResolution
            /// resizes the whole composite.
            /// </summary>
            public override void modifyScale(float modifier)
            {
                base.modifyScale(modifier);
                CountBack.modifyScale(modifier);
                CountText.modifyScale(modifier);
                IconHighlight.modifyScale(modifier);
                Icon.modifyScale(modifier);
                IconLock.modifyScale(modifier);
                IconComplete.modifyScale(modifier);
                IconDim.modifyScale(modifier);
            }

            /// <summary>
            /// The base call moves this component, and each child then rescales its own stored
            /// location with the same flush setting.
            /// </summary>
            public override void setScaledLocation(float x, float y, Flush flush)
            {
                base.setScaledLocation(x, y, flush);
                CountBack.scaleLocation(flush);
                CountText.scaleLocation(flush);
                IconHighlight.scaleLocation(flush);
                Icon.scaleLocation(flush);
                IconLock.scaleLocation(flush);
                IconComplete.scaleLocation(flush);
                IconDim.scaleLocation(flush);
            }

            public string Name { get; private set; }
            private int Count { get; set; }

            private GUIComponentImage IconHighlight;
            private GUIComponentImage Icon;
            private GUIComponentImage IconLock;
            private GUIComponentImage IconComplete;
            private GUIComponentImage IconDim;
            private GUIComponentImage CountBack;
            private GUIComponentText CountText;
            public bool Highlight { get; set; }
            public bool Dim { get; set; }
            /// <summary>
            /// The text id shown in the info panel when the player lacks the weapon for this seed;
            /// it is copied from the generator's UnuseableTextId.
            /// </summary>
            public string UnusueabeTextId { get; set; }
        }

        #endregion
    }
}
