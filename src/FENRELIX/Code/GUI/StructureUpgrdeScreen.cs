/*
 * A modal in-game screen offers an upgrade for a plot's structure. On construction it stops the
 * world, hides the in-game UI and lists the upgrade as a single entry in a scroll pane, with the
 * upgrade's name and description beside it. Selecting that entry calls upgradePlant on the plot,
 * clears GeneratorManager.UpgradeAvailable and closes the screen; cancelling only closes it. Both
 * paths go through exit, the only place here that resumes the world and shows the UI again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Things;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// This class provides the gui for structure upgrading.
    /// </summary> 
    public class StructureUpgrdeScreen : MenuScreen
    {
        /// <summary>
        /// m_plot receives the upgrade call. m_structure supplies the entry's name and icon data
        /// and the upgrade text id.
        /// </summary>
        private Generator m_plot;
        private Generator m_structure;

        private GUIComponentVerticalScrollPane m_seedPane;
        private GUIComponentText m_nameText;
        private GUIComponentTextBox m_description;

		private GUIComponentImage m_upArrow;
		private GUIComponentImage m_downArrow;

        public StructureUpgrdeScreen(ScreenManager screenManager, Generator plot, Generator structure)
            :base(screenManager)
        {
            m_drawBorder = false;
            setBackColor(Functions.setOpacity(Color.Black, 0.5f));

            m_plot = plot;
            m_structure = structure;

            m_gamepadLocation = GamepadLocation.BOTTOM_RIGHT;

            MenuScreen.createBackgroundImage(this,"Screen_Pack").shiftLocation(new Vector2(-50, 20));

            Vector2 location = m_location;
            location.Y = GUIConstants.NATIVE_TITLE_SAFE_AREA.Top + 147;

            m_titleText = MenuScreen.createTitleText(this);
            m_titleText.setLocation(new Vector2(730, 162));
            m_titleText.setText(GameDataManager.getDisplayName("Upgrade"));

			// Both arrows use the same texture, rotated by π/2 for up and 3π/2 for down. Both
			// start at a FadeOpacity of 0 and wobble by 8, and the down arrow also has a
			// WobbleShift of 30.
			m_upArrow = new GUIComponentImage(new Vector2(732, 250));
			m_upArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
			m_upArrow.setJustification(Justification.CENTER);
			m_upArrow.setVerticalJustification(VerticalJustification.CENTER);
			m_upArrow.setAngle(Math.PI / 2.0);
			m_upArrow.FadeOpacity = 0.0f;
			m_upArrow.WobbleDistance = 8.0f;
			m_upArrow.WobbleSpeed = 0.03f;
			addComponent(m_upArrow);

            // The entry's Y is the title safe top plus 147, 40 and 95, which is top + 282. startY
            // keeps that value so later positioning can return to it.
            location.Y += 40;
            location.Y += 95;
            float startY = location.Y;

            location.X = this.m_location.X + (-480.0f);

            //Create the seed pane
            Rectangle rect1 = new Rectangle((int)location.X - 265, (int)location.Y - 55,
                880, 600);
            m_seedPane = new GUIComponentVerticalScrollPane(location,
                100f,
                600, rect1, null);

            addComponent(m_seedPane);

            string upgrade = structure.getName();
            GeneratorData upgradeData = GameDataManager.getGeneratorData(upgrade);
            // The pane holds this one entry with a count of 1, its icon drawn at 60% of the
            // generator's thing scale.
            SeedInventoryScreen.SeedTypeComponent seed = new SeedInventoryScreen.SeedTypeComponent(upgrade,
                1, upgradeData.IconName,
                location, upgradeData.m_thingData.Scale * 0.6f);
            m_seedPane.addItem(seed);

			m_downArrow = new GUIComponentImage(new Vector2(732, 930));
			m_downArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
			m_downArrow.setJustification(Justification.CENTER);
			m_downArrow.setVerticalJustification(VerticalJustification.CENTER);
			m_downArrow.setAngle(3.0 * Math.PI / 2.0);
			m_downArrow.FadeOpacity = 0.0f;
			m_downArrow.WobbleDistance = 8.0f;
			m_downArrow.WobbleSpeed = 0.03f;
			m_downArrow.WobbleShift = 30;
			addComponent(m_downArrow);

            location.X = this.m_location.X + (50.0f);
            location.Y = startY;

            m_nameText = new GUIComponentText(new Vector2(1405, 200));
            m_nameText.setFont(Fonts.MEDIUM_LETTERS);
            m_nameText.centerVertically();
            m_nameText.setJustification(Justification.CENTER);
            // The name and description both come from the structure's UpgradeTextId, not from its
            // own name.
            m_nameText.setText(GameDataManager.getDisplayName(
                m_structure.getGeneratorData().UpgradeTextId));
            addComponent(m_nameText);

            location.Y += 50.0f;

            m_description = new GUIComponentTextBox(new Vector2(1190, 275));
            m_description.setSize(432, 450);
            m_description.setTextColor(Microsoft.Xna.Framework.Color.Black);
            m_description.DrawOutline = false;
            m_description.setText(GameDataManager.getDescription(m_structure.getGeneratorData().UpgradeTextId));
            addComponent(m_description);

            GUIComponentButton cancel = createCancelButton(this);
            cancel.setText(GameDataManager.getDisplayName("Cancel"));
            cancel.OnActivated = new System.Action(exit);
            // With a mouse, the cancel button is shifted by (-152, -8) and no confirm button is
            // created; otherwise a confirm button is added with no press sound.
            if (ConfigOptions.UseMouse)
                cancel.shiftLocation(new Vector2(-152, -8));
            else
            {
                GUIComponentButton confirm = createConfirmButton(this);
                confirm.setPressSound(null);
            }

            scaleForResolution();

            // The pane's entry is preselected so a gamepad select acts on it at once.
            if (m_seedPane.getSelected()!=null)
                selectComponent(m_seedPane.getSelected());

            // The world is stopped last; only exit resumes it, so every way of closing must go
            // through exit.
            World.stop();
            GameplayScreen.hideInGameUI();

            AudioManager.PlayCue("MenuOpen");

        }




        public override void HandleInput(InputHandler input)
        {
            if (input.wasCancelPressed())
            {
                exit();
            }
            else
            {
                SeedInventoryScreen.SeedTypeComponent seed = m_seedPane.getSelected() as SeedInventoryScreen.SeedTypeComponent;
                // Select acts only when a seed entry is selected. With a mouse, the cursor must
                // also be over the pane; otherwise the input falls through to base handling.
                if (input.wasSelectPressed() && seed != null)
                {
                    // only do activated upgrade (ie handle input) if we're using the mouse and
                    // it's over the scroll pane, otherwise
                    // pass it on.
                    if (!ConfigOptions.UseMouse || isCursorInScrollArea(m_seedPane))
                    {
                        m_plot.upgradePlant();
                        GeneratorManager.UpgradeAvailable = false;
                        exit();
                        // Returning here skips base.HandleInput after the screen has already
                        // started exiting.
                        return;
                    }
                }

                base.HandleInput(input);
            }
        }



        private void exit()
        {
            ExitScreen();
            AudioManager.PlayCue("MenuClose");
            World.resume();
            GameplayScreen.showInGameUI();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The highlight is set before base.Update so the components see it in the same frame.
            updateSelected();

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// This override is empty, so the base class's UnloadContent does not run for this screen.
        /// </summary>
        public override void UnloadContent()
        {
        }

        /// <summary>
        /// Highlight the selected seed type.
        /// </summary>
        private void updateSelected()
        {
            SeedInventoryScreen.SeedTypeComponent seed = m_seedPane.getSelected() as SeedInventoryScreen.SeedTypeComponent;
            if (seed!=null)
                seed.Highlight = true;
        
        }
        
    }
}
