/*
 * Shows a dimmed "Swapping Loadout" screen while weapon packages change. LoadContent walks the
 * requested slot types. For each slot whose equipped weapon on the first player unit differs by
 * name from the entry at the same index in the original loadout, it unloads the old package, if
 * there is one, and starts loading the new one into CMID.WEAPON_LOADOUT. Update advances loading
 * while the screen is active; once nothing is loading, it exits this dialog together with the
 * given weapon loadout screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Things;
using FENRELIX.Code.Players;
using FENRELIX.Code.GUI.Input;

namespace FENRELIX.Code.GUI
{
    public sealed class LoadingWeaponsDialog : MenuScreen
    {
        private WeaponLoadoutScreen m_weaponLoadoutScreen;
        private IAssetManager m_assman;
        /// <summary>
        /// Package names indexed like m_weaponTypesToLoad, so it needs at least as many entries.
        /// </summary>
        private string [] m_originalLoadout;
        private Weapon.SlotType [] m_weaponTypesToLoad;

        public LoadingWeaponsDialog(ScreenManager screenManager, WeaponLoadoutScreen weaponLoadoutScreen, string[] originalLoadout, Weapon.SlotType [] weaponTypesToLoad)
            : base(screenManager)
        {
            m_weaponLoadoutScreen = weaponLoadoutScreen;
            m_originalLoadout = originalLoadout;
            m_weaponTypesToLoad = weaponTypesToLoad;

            m_assman = AssetManager.Instance;

            m_drawBorder = false;
            setBackColor(Functions.setOpacity(Color.Black, .9f));

            // title
            GUIComponentText title = new GUIComponentText(GUIConstants.NATIVE_CENTER);
            title.setText(GameDataManager.getDisplayName("Swapping Loadout"));
            title.setFont(Fonts.MENU_TITLE);
            title.setOutlineColor(GUIConstants.MENU_TITLE_OUTLINE_COLOR);
            title.setTextColor(GUIConstants.MENU_TITLE_COLOR);
            title.setJustification(Justification.CENTER);
            title.centerVertically();
            this.addComponent(title);

            scaleForResolution();
        }

        public override void LoadContent()
        {
            PlayerUnit playerUnit = PlayerManager.getFirstPlayerUnit();

            // For each weapon type that we need to load, start loading the package for it
            for (int i = 0; i < m_weaponTypesToLoad.Length; i++)
            {
                Weapon.SlotType type = m_weaponTypesToLoad[i];
                Weapon w = playerUnit.getEquippedWeapon(type);

                // Empty slots are skipped, and any old package for them stays loaded.
                if (w != null)
                {
                    string oldWeaponPackage = m_originalLoadout[i];
                    // A matching name means the package is already in place, so nothing is
                    // unloaded or loaded.
                    if (w.getName() != oldWeaponPackage)
                    {
                        // old one can be null for bootleg weapons
                        if (oldWeaponPackage != null)
                        {
                            m_assman.unloadPackage(oldWeaponPackage);
                        }
                        m_assman.startLoadingPackage(w.getName(), CMID.WEAPON_LOADOUT, false);
                    }
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Checked before this frame's update, so if LoadContent started nothing, both screens
            // exit on the first Update.
            if (!m_assman.isLoadingAnyPackage())
            {
                this.ExitScreen();
                m_weaponLoadoutScreen.ExitScreen();
            }

            // Progress our load
            if (this.ScreenState == FENRELIX.ScreenState.Active)
                m_assman.update(gameTime, null);
        }
    }
}
