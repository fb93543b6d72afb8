using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// The screen that comes up when you try to leave the weapon loadout screen without giving the weapon skill a button
    /// </summary>
    public class NoWeaponSkillConfirmDialog : MenuScreen
    {
        // The parent screen
        private WeaponLoadoutScreen m_weaponLoadoutScreen;

        public NoWeaponSkillConfirmDialog(ScreenManager screenManager, WeaponLoadoutScreen loadoutScreen) : base(screenManager)
        {
            m_weaponLoadoutScreen = loadoutScreen;
            
            // ++++++++++++++++++++++++++++++++++++++++++++
            // Draw the gray behind it so we can really get a focus on it and have that wonderful just dimmed effect
            m_drawBorder = false;
            setBackColor(Color.Black.setOpacity(0.9f));
            
            // The warning text, which may run over multiple lines
            GUIComponentTextWithSymbols menuText = new GUIComponentTextWithSymbols(GUIConstants.NATIVE_CENTER);
            menuText.setText(GameDataManager.getDisplayName("NoWeaponSkillWarning"));
            menuText.setFont(Fonts.MENU_TITLE);
            menuText.setOutlineColor(GUIConstants.MENU_TITLE_OUTLINE_COLOR);
            menuText.setTextColor(GUIConstants.MENU_TITLE_COLOR);
            menuText.setJustification(Justification.CENTER);
            menuText.centerVertically();
            // Wraps the warning within the title-safe width scaled to the current resolution, so
            // long translations run onto more lines.
            menuText.MaxWidth = GUIConstants.NATIVE_TITLE_SAFE_AREA.Width * GUIConstants.getResolutionScale();
            addComponent(menuText);                                                                 
            
            // ++++++++++++++++++++++++++++++++++++++++++++
            // Create the buttons
            GUIComponentButton yesButton = createConfirmButton(this);
            yesButton.OnActivated = onConfirm;

            // Only with mouse input, the confirm button moves up 75 pixels relative to its default
            // place.
            if (ConfigOptions.UseMouse)
            {
                yesButton.shiftLocation(new Vector2(0, -75));
            }

            GUIComponentButton cancelButton = createCancelButton(this);            
            cancelButton.OnActivated = onCancel;
            // Cancel plays the back sound, since it returns to the loadout screen.
            cancelButton.setPressSound("MenuBack");

            scaleForResolution();
        }
        

        public override void UnloadContent()
        {
            
        }

        #region Input
        /// <summary>
        /// Exit the screen without doing the thing.
        /// </summary>
        private void onCancel()
        {
            ExitScreen();
        }

        /// <summary>
        /// Do the thing.
        /// </summary>
        private void onConfirm()
        {
            // Closes this dialog first, then tells the parent loadout screen to exit, leaving it
            // with no weapon skill assigned to a button.
            ExitScreen();
            m_weaponLoadoutScreen.exit();
        }                              
        #endregion
    }
}
