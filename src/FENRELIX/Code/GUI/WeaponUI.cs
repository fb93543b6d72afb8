/*
 * Draws the equipped weapons as icons over a button panel, plus an ammo pip row and a reload bar
 * for the weapon whose ammo is being shown. The constructor builds every image, registers each one
 * in the inherited component list and then places them. Update runs each frame and rebuilds the
 * display from the player's state. Icon index i always pairs with WEAPON_SLOTS[i] and
 * BUTTON_OFFSETS[i], and setupControls can reorder WEAPON_SLOTS when the control scheme changes.
 * Fading, scaling and showing apply to the whole component list, which includes the weapon icons.
 */
using System;
using System.Collections.Generic;

using FENRELIX.Code;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;

using Microsoft.Xna.Framework;

namespace FENRELIX.Code.GUI
{
    /*
     * WeaponUI class
     * 
     * Displays the currently equipped weap images in the HOST Button Panel
     * 
     */
    public class WeaponUI : UISystem
    {
        // Slots we display and the order we display them in
        public static Weapon.SlotType[] WEAPON_SLOTS = new Weapon.SlotType[]{
                                                            Weapon.SlotType.PRIMARY,
                                                            Weapon.SlotType.SECONDARY,
                                                            Weapon.SlotType.SPECIAL};

        // Offsets the weapon images by their default offsets
        public static Vector2[] BUTTON_OFFSETS = new Vector2[]{
                                                        new Vector2(-348, -72),
                                                        new Vector2(-252, -72),
                                                        new Vector2(-155, -61)};


        /// <summary>
        /// One icon per entry in WEAPON_SLOTS, in the same order; they are filled in the
        /// constructor loop, so the count is fixed at three.
        /// </summary>
        private List<GUIComponentImage> m_weaponImages = new List<GUIComponentImage>();
        private GUIComponentImage m_buttonsPanel;
        private GUIComponentImageStack m_ammoPips;
        private GUIComponentImage m_reloadBack;
        private GUIComponentImage m_reloadBar;
        private GUIComponentImage m_reloadContainer;
        private GUIComponentImage m_reloadMarker;

        /// <summary>
        /// setupControls runs first so the icon loop and the placement at the end use the slot
        /// order for the current control scheme. setScaledLocation comes last because it places
        /// every component and needs them all to exist.
        /// </summary>
        public WeaponUI(Vector2 buttonsPanelLoc)
        {
            // Setup anything that changes based on config options, then create the UI components

            setupControls(); 
            m_buttonsPanel = new GUIComponentImage(buttonsPanelLoc);
            m_buttonsPanel.setJustification(Justification.RIGHT);
            m_buttonsPanel.setVerticalJustification(VerticalJustification.BOTTOM);
            m_buttonsPanel.fadeOutOverDuration(0.0f);
            m_buttonsPanel.setTexture("GUI\\HUD\\buttons_pc");
            m_components.Add(m_buttonsPanel);

            // Add ammo image stack

            m_ammoPips = new GUIComponentImageStack(Vector2.Zero);
            m_ammoPips.StackDirection = GUIComponentImageStack.Direction.Horizontal;
            m_ammoPips.setJustification(Justification.RIGHT);
            m_ammoPips.setVerticalJustification(VerticalJustification.BOTTOM);
            m_ammoPips.Spacing = -20;
            m_ammoPips.SecondColor = new Color(0.4f, 0.4f, 0.4f, 0.8f);
            m_components.Add(m_ammoPips);

            // Add reload UI

            m_reloadBack = new GUIComponentImage(Vector2.Zero);
            m_reloadBack.setTexture("GUI\\\\HUD\\\\reload_backing");
            m_reloadBack.setJustification(Justification.LEFT);
            m_components.Add(m_reloadBack);

            m_reloadBar = new GUIComponentImage(Vector2.Zero);
            m_reloadBar.setTexture("GUI\\\\HUD\\\\reload_bar");
            m_reloadBar.setJustification(Justification.LEFT);
            m_reloadBar.setWidthFraction(0.0f);
            m_components.Add(m_reloadBar);

            m_reloadContainer = new GUIComponentImage(Vector2.Zero);
            m_reloadContainer.setTexture("GUI\\\\HUD\\\\reload_container");
            m_reloadContainer.setJustification(Justification.LEFT);
            m_components.Add(m_reloadContainer);

            m_reloadMarker = new GUIComponentImage(Vector2.Zero);
            m_reloadMarker.setTexture("GUI\\\\HUD\\\\reload_marker");
            m_reloadMarker.setJustification(Justification.CENTER);
            m_components.Add(m_reloadMarker);

            // Add weapon slot UI

            for (int i = 0; i < WEAPON_SLOTS.Length; ++i)
            {
                GUIComponentImage weaponImage = new GUIComponentImage(buttonsPanelLoc);
                weaponImage.setJustification(Justification.CENTER);
                weaponImage.setScale(DEFAULT_ICON_SCALE);
                // Icons start invisible and only appear once Update calls show on them for an
                // occupied slot.
                weaponImage.fadeOutOverDuration(0.0f); // Start faded out
                m_weaponImages.Add(weaponImage);
                m_components.Add(weaponImage);
            }

            // Find button offsets based on initial location

            setScaledLocation(buttonsPanelLoc);
        }

        public override void reset()
        {
            hide();
            base.reset();
        }

        /// <summary>
        /// Time, in seconds, to fade in or out
        /// </summary>
        private const float FADE_TIME = 0.25f;
        private const float DEFAULT_ICON_SCALE = 0.25f;
        private Weapon LastWeaponAmmoShown { get; set; }

        public override void Update(GameTime gameTime)
        {
            // The base update runs even when there is no player unit. Only the weapon-specific
            // refresh below is skipped in that case.
            base.Update(gameTime);

            if (PlayerManager.getPlayer().getUnit() == null)
            {
                return;
            }

            PlayerUnit player = PlayerManager.getPlayer().getUnit();

            // Weapons

            bool anyWeapons = false;
            // Weapons the player may not use keep their icon but are drawn at alpha 96 of 255,
            // which is partly transparent.
            Color disabledColor = new Color(255, 255, 255, 96);

            // Each slot is re-read every frame, so icons follow equip changes and slot reordering
            // without separate event handling.
            for (int i = 0; i < WEAPON_SLOTS.Length; i++)
            {
                Weapon weapon = player.getEquippedWeapon(WEAPON_SLOTS[i]);

                if (weapon != null)
                {
                    if (weapon.getData().Icon != null)
                    {
                        m_weaponImages[i].setTexture(weapon.getData().Icon);

                        if (!player.isWeaponAllowed(weapon.getName()))
                        {
                            m_weaponImages[i].setColor(disabledColor);
                        }
                        else
                        {
                            m_weaponImages[i].setColor(Color.White);
                        }
                    }

                    m_weaponImages[i].show();
                    anyWeapons = true;
                }
                else
                {
                    m_weaponImages[i].hide();
                }
            }

            // With no weapon in any slot, the whole widget fades out, panel included.
            if (!anyWeapons)
            {
                // If we don't have any weapons, make sure we're faded out

                fadeOut();
            }
            else if ((bool)ConfigOptions.UseMouse)
            {
                m_buttonsPanel.setTexture("GUI\\HUD\\buttons_pc");
            }
            else
            {
                m_buttonsPanel.setHotTexture("GUI\\HUD\\buttons");
            }

            // Ammo

            Weapon lastFired = player.LastWeaponFired;

            // The ammo display is sticky. A newly fired weapon that qualifies takes over.
            // Otherwise the previously shown weapon stays until shouldShowAmmo rejects it.
            if (shouldShowAmmo(lastFired))
            {
                LastWeaponAmmoShown = lastFired;
            }
            else
            {
                if (LastWeaponAmmoShown != null)
                {
                    if (!shouldShowAmmo(LastWeaponAmmoShown))
                    {
                        LastWeaponAmmoShown = null;
                    }
                }
            }

            // Ammo and reload visuals are cleared every frame and only turned back on below, so
            // nothing stays on screen once no weapon qualifies.
            m_ammoPips.hide();
            m_reloadMarker.hide();
            m_reloadBar.setWidthFraction(0);

            // A weapon that has been unequipped keeps its reference but shows nothing.
            if (LastWeaponAmmoShown != null && LastWeaponAmmoShown.isEquipped())
            {
                if (LastWeaponAmmoShown.getData().ShowAmmoBar)
                {
                    m_ammoPips.show();
                }

                m_ammoPips.setTexture(LastWeaponAmmoShown.getData().AmmoIcon);
                m_ammoPips.NumImages = LastWeaponAmmoShown.getData().ClipSize;
                m_ammoPips.Spacing = -1 * LastWeaponAmmoShown.getData().AmmoIconSpacing;
                m_ammoPips.ImagesPerRow = LastWeaponAmmoShown.getData().AmmIconPipsPerRow;

                if (LastWeaponAmmoShown.isReloading())
                {
                    m_ammoPips.ColorSplitIndex = 0;

                    // The bar shrinks as the reload progresses, scaled to at most 0.92 of full
                    // width. For example, a reload 25% done gives (1 - 0.25) * 0.92 = 0.69.
                    float reloadFraction = (1.0f - LastWeaponAmmoShown.getReloadedFraction()) * 0.92f;
                    m_reloadBar.setWidthFraction(reloadFraction);

                    // The marker rides the right end of the bar. Its X is the bar's left edge plus
                    // the bar width times the same fraction, and its Y is kept.
                    float reloadMarkerX = m_reloadBar.getArea().X + (m_reloadBar.getArea().Width * reloadFraction);
                    m_reloadMarker.setLocation(reloadMarkerX, m_reloadMarker.getLocation().Y);
                    m_reloadMarker.show();
                }
                else
                {
                    m_ammoPips.ColorSplitIndex = LastWeaponAmmoShown.getData().ClipSize - LastWeaponAmmoShown.ClipShotNum + 1;

                    // We use this method instead of just doing "flashIfChangesToValue" because we want to flash even if
                    // we're at 0 ammo. This method allows us to specify a threshold where the flash starts.

                    if (LastWeaponAmmoShown.getData().FlashMissingAmmoFraction > 0 &&
                        LastWeaponAmmoShown.getFramesTriggerHeldFor() > 0 &&
                        m_ammoPips.ColorSplitIndex < LastWeaponAmmoShown.getData().ClipSize * LastWeaponAmmoShown.getData().FlashMissingAmmoFraction)
                    {
                        m_ammoPips.simpleFlashForDuration(Color.Red, 6, 0.1f);
                    }
                }

                // This runs after both branches, so it overrides the split set during reloading as
                // well.
                if (!LastWeaponAmmoShown.getData().DimMissingAmmo)
                {
                    m_ammoPips.ColorSplitIndex = Int32.MaxValue; // User wants everythings bright
                }
            }
        }

        /// <summary>
        /// Starts a FADE_TIME fade on every registered component, weapon icons included.
        /// </summary>
        public void fadeIn()
        {
            foreach (GUIComponent c in m_components)
            {
                c.fadeInOverDuration(FADE_TIME);
            }
        }

        public void fadeOut()
        {
            foreach (GUIComponent c in m_components)
            {
                c.fadeOutOverDuration(FADE_TIME);
            }
        }

        /// <summary>
        /// Gives the rules for whether a weapon's ammo may be shown. A null or unequipped weapon is
        /// rejected. So is one without a projectile graphic, and one that has neither a reload bar
        /// nor a clip of more than one shot. Every other case returns true, so the reload and
        /// clip-regen checks do not change the result.
        /// </summary>
        private bool shouldShowAmmo(Weapon weapon)
        {
            if (weapon == null)
            {
                return false;
            }

            if (!weapon.isEquipped())
            {
                return false;
            }

            if (weapon.ProjectileData == null || weapon.ProjectileData.Graphic == null)
            {
                return false; // Melee attack is using this button, not a gun
            }

            if (!weapon.getData().ShowReloadBar && weapon.getData().ClipSize <= 1)
            {
                return false;
            }

            if (weapon.isReloading())
            {
                return true;
            }

            if (weapon.getData().ClipRegenInterval > 0.0f)
            {
                if (weapon.isClipFull())
                {
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Plays a pop-in on every slot whose weapon has this name. The icon is set to the
        /// resolution-scaled default size, then the scale animates and the opacity fades from zero
        /// over 0.4 seconds.
        /// </summary>
        public void onWeaponPickedUp(String weaponName)
        {
            Unit player = PlayerManager.getPlayer().getUnit();

            for (int i = 0; i < WEAPON_SLOTS.Length; ++i)
            {
                Weapon weapon = player.getEquippedWeapon(WEAPON_SLOTS[i]);

                if (weapon != null && weapon.getName() == weaponName)
                {
                    float scale = GUIConstants.getResolutionScale() * DEFAULT_ICON_SCALE;
                    m_weaponImages[i].setScale(scale);
                    m_weaponImages[i].scaleInOverDuration(5.0f, 0.4f);
                    m_weaponImages[i].FadeOpacity = 0.0f;
                    m_weaponImages[i].fadeInOverDuration(0.4f);
                }
            }
        }

        public void stopFlashing()
        {
            for (int i = 0; i < WEAPON_SLOTS.Length; ++i)
            {
                m_weaponImages[i].stopFlashing();
            }
        }

        #region Location/Scale

        /// <summary>
        /// Only the panel and the weapon icons follow the given location; each icon is the panel
        /// location plus its BUTTON_OFFSETS entry. The ammo pips and the reload parts use fixed
        /// coordinates: pips at (1790, 862), the reload parts at (1482, 852), and the marker 20
        /// units lower at (1482, 872).
        /// </summary>
        public void setScaledLocation(Vector2 buttonsPanelLoc)
        {
            m_buttonsPanel.setScaledLocation(buttonsPanelLoc, GUIComponent.Flush.BOTTOM);

            for (int i = 0; i < WEAPON_SLOTS.Length; ++i)
            {
                m_weaponImages[i].setScaledLocation(buttonsPanelLoc + WeaponUI.BUTTON_OFFSETS[i], GUIComponent.Flush.BOTTOM);
            }

            const int AMMO_OFFSET_X = 1907;

            m_ammoPips.setScaledLocation(new Vector2(AMMO_OFFSET_X - 117, 862), GUIComponent.Flush.BOTTOM);

            Vector2 reloadLoc = new Vector2(AMMO_OFFSET_X - 425, 852);
            m_reloadBack.setScaledLocation(reloadLoc, GUIComponent.Flush.BOTTOM);
            m_reloadBar.setScaledLocation(reloadLoc, GUIComponent.Flush.BOTTOM);
            m_reloadMarker.setScaledLocation(reloadLoc + new Vector2(0, 20), GUIComponent.Flush.BOTTOM);
            m_reloadContainer.setScaledLocation(reloadLoc, GUIComponent.Flush.BOTTOM);
        }

        /// <summary>
        /// Redirects the base location setter so that moving the widget also repositions every
        /// child through the scaled layout.
        /// </summary>
        public override void setLocation(Vector2 location)
        {
            setScaledLocation(location);
        }

        /// <summary>
        /// The weapon icons are also in m_components, so they get the requested scale first and are
        /// then pinned back to DEFAULT_ICON_SCALE.
        /// </summary>
        public void setScale(float scale)
        {
            foreach (GUIComponent c in m_components)
            {
                c.setScale(scale);
            }
            
            foreach (GUIComponentImage c in m_weaponImages)
            {
                c.setScale(DEFAULT_ICON_SCALE);
            }
        }

        public void resetResolutionScale()
        {
            foreach (GUIComponent c in m_components)
            {
                c.resetResolutionScale();
            }

            foreach (GUIComponentImage c in m_weaponImages)
            {
                c.resetResolutionScale();
            }
        }

        /// <summary>
        /// Unlike setScale, this also changes the weapon icons, since they are part of
        /// m_components.
        /// </summary>
        public void modifyScale(float modifier)
        {
            foreach (GUIComponent c in m_components)
            {
                c.modifyScale(modifier);
            }
        }

        #endregion

        /// <summary>
        /// hide starts FADE_TIME fades, and instantFadeOut then replaces them with zero-length
        /// ones. The sticky ammo weapon and the pip images are cleared, so the next Update starts
        /// from nothing.
        /// </summary>
        public void instantHide()
        {
            hide();
            instantFadeOut();
            LastWeaponAmmoShown = null;
            m_ammoPips.clear();
            m_ammoPips.stopFlashing();
        }

        /// <summary>
        /// show starts timed fades, which are then replaced by zero-duration fade-ins so the widget
        /// appears at once.
        /// </summary>
        public void instantShow()
        {
            show();

            foreach (GUIComponent c in m_components)
            {
                c.fadeInOverDuration(0);
            }
        }

        /// <summary>
        /// Flashing is stopped before fading out, so icons do not keep flashing while hidden.
        /// </summary>
        public override void hide()
        {
            base.hide();
            stopFlashing();
            fadeOut();
        }

        public override void show()
        {
            base.show();
            fadeIn();
        }

        public void instantFadeOut()
        {
            foreach (GUIComponent c in m_components)
            {
                c.fadeOutOverDuration(0);
            }
        }

        #region Mouse Picking

        /// <summary>
        /// Returns the weapon in the first slot whose icon contains the cursor, or null when none
        /// does. The player comes from getFirstPlayerUnit, not from the getPlayer path used
        /// elsewhere.
        /// </summary>
        public Weapon getWeaponImage(Vector2 cursorLocation)
        {
            PlayerUnit player = PlayerManager.getFirstPlayerUnit();

            for (int i = 0; i < WEAPON_SLOTS.Length; ++i)
            {
                if (m_weaponImages[i] != null)
                {
                    if (m_weaponImages[i].contains(cursorLocation))
                    {
                        return player.getEquippedWeapon(WEAPON_SLOTS[i]);
                    }
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Only the slot order is rebuilt here. The icons keep their positions and get new textures
        /// on the next Update, because Update reads WEAPON_SLOTS afresh.
        /// </summary>
        public void onControlSchemeChanged()
        {
            setupControls();
        }

        /// <summary>
        /// Sets up the weapon button config options
        /// </summary>
        public void setupControls()
        {
            // The mouse scheme swaps the first two entries, so icon 0 and BUTTON_OFFSETS[0] show
            // the secondary weapon instead of the primary. WEAPON_SLOTS is static, so this order
            // applies to every WeaponUI.
            if ((bool)ConfigOptions.UseMouse)
            {
                WEAPON_SLOTS = new Weapon.SlotType[]{
                    Weapon.SlotType.SECONDARY,
                    Weapon.SlotType.PRIMARY,
                    Weapon.SlotType.SPECIAL};
            }
            else
            {
                WEAPON_SLOTS = new Weapon.SlotType[]{
                    Weapon.SlotType.PRIMARY,
                    Weapon.SlotType.SECONDARY,
                    Weapon.SlotType.SPECIAL};
            }
        }
    }
}
