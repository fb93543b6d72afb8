using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace FENRELIX.Code.GUI
{
    public class SeedInventoryScreen : MenuScreen
    {
        public class SeedTypeComponent : GUIComponent
        {
            private GUIComponentText CountText { get; set; }

            private GUIComponentText NameText { get; set; }

            private GUIComponentImage TextHighlight;
            public bool Highlight { get; set; }

            public bool Dim { get; set; }

            private string m_name;

            private int m_count;

            private GUIComponentImage Icon;

            public UpgradeData StatSource { get; set; }

            public SeedTypeComponent(
                string name,
                int count,
                string iconName,
                Vector2 location,
                float iconScale)
                : base(location)
            {
                m_count = count;
                m_name = name;

                TextHighlight = new GUIComponentImage(new Vector2(location.X + 252, location.Y));
                TextHighlight.setJustification(Justification.CENTER);
                TextHighlight.setTexture("GUI\\Shell\\lost_and_found_highlight");

                location.X -= 70.0f;
                CountText = new GUIComponentText(location);
                CountText.setFont(Fonts.MEDIUM_LETTERS);
                CountText.setJustification(Justification.RIGHT);
                CountText.centerVertically();
                CountText.setNumber(count);
                CountText.addText("x");
                if (count == 0)
                {
                    CountText.hide();
                }

                location.X += 50.0f;
                Icon = new GUIComponentImage(location);
                Icon.setScale(iconScale);
                Icon.setJustification(Justification.CENTER);
                if (iconName != null)
                {
                    Icon.setTexture(iconName);
                }

                location.X += 70.0f;
                NameText = new GUIComponentText(location);
                NameText.setFont(Fonts.MEDIUM_LETTERS);

                NameText.centerVertically();
                NameText.setText(GameDataManager.getDisplayName(name));

            }

            public string getName()
            {
                return m_name;
            }


            public override Rectangle getArea()
            {
                Rectangle area = Rectangle.Union(Icon.getArea(), NameText.getArea());

                area.Inflate(0, 8);
                return area;
            }

            public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
            {
                if (Highlight)
                {
                    TextHighlight.Draw(spriteBatch);
                }

                if (Dim)
                {
                    Color color = new Color(.65f, .65f, .65f, .5f);
                    CountText.setTextColor(color);
                    NameText.setTextColor(color);
                    Icon.setColor(color);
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

                TextHighlight.modifyScale(modifier);
                Icon.modifyScale(modifier);
                CountText.modifyScale(modifier);
                NameText.modifyScale(modifier);
            }

            public override void setLocation(Microsoft.Xna.Framework.Vector2 location)
            {
                Vector2 offset = location - m_location;
                base.setLocation(location);

                TextHighlight.shiftLocation(offset);
                Icon.shiftLocation(offset);
                CountText.shiftLocation(offset);
                NameText.shiftLocation(offset);
            }

            public override void setScaledLocation(float x, float y, GUIComponent.Flush flush)
            {
                base.setScaledLocation(x, y, flush);
                TextHighlight.scaleLocation(flush);
                Icon.scaleLocation(flush);
                CountText.scaleLocation(flush);
                NameText.scaleLocation(flush);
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

        FENRELIX.Code.Things.Interact m_buildPlot;
        GUIComponentVerticalScrollPane m_seedPane;
        GUIComponentText m_nameText;
        GUIComponentTextBox m_description;
        GUIComponentImage m_upArrow;
        GUIComponentImage m_downArrow;

        public SeedInventoryScreen(ScreenManager screenManager, FENRELIX.Code.Things.Interact buildPlot)
            : base(screenManager)
        {
            m_drawBorder = false;
            setBackColor(Functions.setOpacity(Color.Black, 0.5f));

            m_buildPlot = buildPlot;

            m_gamepadLocation = GamepadLocation.BOTTOM_RIGHT;

            GUIComponentImage backgroundImage = createBackgroundImage(this, "Screen_Pack");
            backgroundImage.shiftLocation(new Vector2(-50, 20));

            Vector2 location = m_location;
            location.Y = (GUIConstants.NATIVE_TITLE_SAFE_AREA.Top + 147);
            m_titleText = createTitleText(this);
            m_titleText.setLocation(new Vector2(730, 162));
            m_titleText.setText(GameDataManager.getDisplayName("Pack"));

            m_upArrow = new GUIComponentImage(new Vector2(732, 250));
            m_upArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
            m_upArrow.setJustification(Justification.CENTER);
            m_upArrow.setVerticalJustification(VerticalJustification.CENTER);
            m_upArrow.setAngle(Math.PI / 2);
            m_upArrow.FadeOpacity = 0.0f;
            m_upArrow.WobbleDistance = 8.0f;
            m_upArrow.WobbleSpeed = 0.03f;
            addComponent(m_upArrow);

            location.Y += 40;

            location.Y += 95;

            float y = location.Y;
            location.X = m_location.X - 480.0f;

            Rectangle scrollArea = new Rectangle((int)location.X - 265, (int)location.Y - 55, 880, 600);
            m_seedPane = new GUIComponentVerticalScrollPane(location, 100.0f, 600.0f, scrollArea, null);
            m_seedPane.ScrollSound = "MenuSelect";
            addComponent(m_seedPane);

            if (m_buildPlot == null)
            {
                foreach (Quest quest in QuestManager.getAllQuests())
                {
                    if (ProgressManager.hasFlag(ProgressManager.FlagSet.QUESTS_COMPLETE, quest.Name) &&
                        !ProgressManager.hasFlag(ProgressManager.FlagSet.QUESTS_TURNED_IN, quest.Name))
                    {
                        SeedTypeComponent seedComponent = new SeedTypeComponent(quest.Name, 0, quest.Icon, location, 0.34f);
                        m_seedPane.addItem(seedComponent);
                    }
                }
            }

            List<KeyValuePair<string, ProgressManager.Counter>> seedList = ProgressHelper.getCounterSetSortedByAge(ProgressManager.CounterSet.SEEDS);
            if (seedList != null)
            {
                for (int pos = 0; pos < seedList.Count; pos++)
                {
                    string seed = seedList[pos].Key;
                    int count = seedList[pos].Value.Value;
                    GeneratorData generatorData = GameDataManager.getGeneratorData(seed);

                    if (generatorData != null && generatorData.m_thingData.Interaction != null && count > 0)
                    {
                        if (m_buildPlot == null || generatorData.m_thingData.Interaction.PlotType == m_buildPlot.Data.PlotType)
                        {
                            SeedTypeComponent seedComponent = new SeedTypeComponent(seed, count, generatorData.IconName, location, generatorData.m_thingData.Scale*.6f);
                            m_seedPane.addItem(seedComponent);
                        }
                    }
                }
            }

            if (m_buildPlot == null)
            {
                // upgrades
                List<UpgradeData> sortedUpgrades = new List<UpgradeData>();
                foreach (UpgradeData upgrade in PlayerManager.getFirstPlayerUnit().getData().Upgrades)
                {
                    if (upgrade.Graphic != null &&
                        ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_UNLOCKED, upgrade.m_name) &&
                        ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, upgrade.m_name) > 0)
                    {
                        sortedUpgrades.Add(upgrade);
                    }
                }
                foreach (UpgradeData upgrade in sortedUpgrades)
                {
                    SeedTypeComponent seedComponent = new SeedTypeComponent(upgrade.m_name, 0, upgrade.Graphic, location, 0.44f);
                    seedComponent.StatSource = upgrade;
                    m_seedPane.addItem(seedComponent);
                }
            }

            m_downArrow = new GUIComponentImage(new Vector2(732, 930));
            m_downArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
            m_downArrow.setJustification(Justification.CENTER);
            m_downArrow.setVerticalJustification(VerticalJustification.CENTER);
            m_downArrow.setAngle(Math.PI * 3 / 2);
            m_downArrow.FadeOpacity = 0.0f;
            m_downArrow.WobbleDistance = 8.0f;
            m_downArrow.WobbleSpeed = 0.03f;
            m_downArrow.WobbleShift = 30;
            addComponent(m_downArrow);

            location.X = m_location.X + 50.0f;
            location.Y = y;
            m_nameText = new GUIComponentText(new Vector2(1405.0f, 200.0f));
            m_nameText.setFont(Fonts.MEDIUM_LETTERS);
            m_nameText.centerVertically();
            m_nameText.setJustification(Justification.CENTER);
            if (!Localization.isDefaultLang())
            {
                m_nameText.setScale(.8f);
            }
            addComponent(m_nameText);

            location.Y += 50;

            m_description = new GUIComponentTextBox(new Vector2(1190.0f, 275.0f));
            m_description.setSize(432, 450);
            m_description.setTextColor(Color.Black);
            m_description.DrawOutline = false;
            addComponent(m_description);

            // Buttons

            GUIComponentButton cancelButton = createCancelButton(this);
            cancelButton.setText(GameDataManager.getDisplayName("Shell_Back"));
            cancelButton.setPressSound(null);
            if (ConfigOptions.UseMouse)
            {
                cancelButton.shiftLocation(new Vector2(-152, -8));
                cancelButton.OnActivated = exit;
            }
            else
            {
                GUIComponentButton confirmButton = createConfirmButton(this);
                confirmButton.setPressSound(null);
                if (m_buildPlot == null)
                {
                    confirmButton.setUseable(false);
                    confirmButton.clear();

                }
                else
                {
                    confirmButton.setText(GameDataManager.getDisplayName("Use"));
                }
            }


            scaleForResolution();

            if (m_buildPlot == null)
            {
                InGameUI.showMoneyImmediately();
                addComponent(InGameUI.m_moneyImage);
                addComponent(InGameUI.m_moneyText);
                addComponent(InGameUI.m_moneyAdditionText);
            }


            if (m_seedPane.getSelected() != null)
            {
                selectComponent(m_seedPane.getSelected());
            }

            World.stop();

            AudioManager.PlayCue("MenuOpenNEW");

            if (m_buildPlot != null)
            {
                if (m_buildPlot.Data.PlotType == InteractData.BuildPlotType.SIMPLE_GARDEN)
                {
                    ProgressManager.playCueOnce(null);
                }
                else if (m_buildPlot.Data.PlotType == InteractData.BuildPlotType.STRUCTURE)
                {
                    ProgressManager.playCueOnce("0-0NarrationRedo103");
                }
            }

            PlayerUnit playerUnit = PlayerManager.getFirstPlayerUnit();
            playerUnit.cancelWeaponActivity();
            playerUnit.stop();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            updateSelected();

            if (m_seedPane.getItemCount() >= 6)
            {
                m_upArrow.fadeInOverDuration(0.2f);
                m_downArrow.fadeInOverDuration(0.2f);

                if (m_seedPane.isFirstSelected())
                {
                    m_upArrow.fadeOutOverDuration(0.2f);
                }
                else if (m_seedPane.isLastSelected())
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
        }

        private void updateSelected()
        {
            SeedTypeComponent selected = m_seedPane.getSelected() as SeedTypeComponent;
            if (selected != null)
            {
                selected.Highlight = true;
                m_nameText.setText(GameDataManager.getDisplayName(selected.getName()));
                GeneratorData generatorData = GameDataManager.getGeneratorData(selected.getName());
                if (generatorData != null)
                {
                    if (generatorData.m_thingData.Interaction.UpgradeWeapon == null || ProgressHelper.hasWeaponForSeed(selected.getName()))
                    {
                        m_description.setText(GameDataManager.getDescription(generatorData.m_name));                        
                    }
                    else
                    {
                        m_description.setText(GameDataManager.getDescription(generatorData.UnuseableTextId));
                    }
                }
                else
                {
                    m_description.setText(GameDataManager.getDescription(selected.getName()));
                }
                m_description.setStatSource(selected.StatSource);
            }
        }

        public override void HandleInput(FENRELIX.Code.GUI.Input.InputHandler input)
        {
            SeedTypeComponent selected = m_seedPane.getSelected() as SeedTypeComponent;

            if (input.wasCancelPressed() || input.wasPressed(Controls.Inventory))
            {
                exit();
                return;
            }
            else if (m_buildPlot != null && input.wasSelectPressed() &&
                selected != null && (!ConfigOptions.UseMouse || isCursorInScrollArea(m_seedPane)))
            {

                string name = selected.getName();
                if (ProgressHelper.attemptPurchase(GameDataManager.getGeneratorData(name).Cost) == ProgressHelper.PurchaseResult.SUCCESS)
                {
                    plant(name);
                    exit();
                }
                else
                {
                    AudioManager.PlayCue("OutOfFragments");
                }
                return;
            }
            else
            {
                handleListScrolling(input, m_seedPane, selected);
            }


#if _IS_DEMO_ || _IS_DRMTROLL_
#else
            if (ConfigOptions.DebugKeysEnabled && input.isCtrlDown() && input.wasKeyPressed(Microsoft.Xna.Framework.Input.Keys.U))
            {
                foreach (GeneratorData data in GameDataManager.getGeneratorData())
                {
                    InteractData interactData = data.m_thingData.Interaction;
                    if (interactData != null && !interactData.BuildPlot && interactData.PlotType != InteractData.BuildPlotType.WORLD)
                    {
                        PlayerTechManager.pickupSchematic(data.m_name);
                    }
                }
            }
#endif

            if (ConfigOptions.UseMouse)
            {
                updateMouseOver(input.getCursorLocation());
                if (input.wasSelectPressed())
                {
                    notifyComponentsOfClick(input.getCursorLocation(), input.getPlayerIndex());
                }
            }
        }

        private void exit()
        {
            AudioManager.PlayCue("MenuCloseNEW");
            ExitScreen();
            World.resume();
        }


        private void plant(string seedName)
        {
            m_buildPlot.plant(seedName);

            PlayerUnit playerUnit = PlayerManager.getFirstPlayerUnit();
            double angle = Functions.getAngle(playerUnit, m_buildPlot.Owner);
            playerUnit.setGoalAngle(angle);
            playerUnit.setAngle(angle); // immediately face the new object
            playerUnit.setAnimation(m_buildPlot.Data.PlantAnimation);

            AudioManager.PlayCue("MenuConfirm");

            if (m_buildPlot.Data.PlotType == InteractData.BuildPlotType.SIMPLE_GARDEN)
            {
                if (!ProgressManager.playCueOnce(null))
                {
                    AudioHelper.QueueCue(null);
                }
            }
            else if (m_buildPlot.Data.PlotType == InteractData.BuildPlotType.STRUCTURE)
            {
                if (!ProgressManager.playCueOnce(null))
                {
                    AudioHelper.QueueCue(null);
                }
            }
        }

        protected override void handleCommands()
        {
            foreach (GUIComponent component in m_components)
            {
                ComponentCommand command = component.getCommand();
                if (command != null && command.Activated)
                {
                    if (command.m_type.Equals("CANCEL"))
                    {
                        exit();
                    }
                    command.Activated = false;
                    return;
                }
            }
        }

        protected override void OnCancel()
        {
        }

        public override void UnloadContent()
        {

        }
    }
}
