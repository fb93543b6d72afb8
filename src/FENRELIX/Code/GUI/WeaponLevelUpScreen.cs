/*
 * Builds and runs a forge screen where one weapon's upgrades are laid out as a two-column grid,
 * one row per owner level, and the player buys or swaps upgrades. The constructor places each
 * upgrade in a row and column from its ranks' OwnerLevel, then creates the option, cost and info
 * components. setOptionStates turns ProgressManager counters (seed count, upgrade ranks, maximum
 * weapon level) into purchased, available or obscured states for each row. Update refreshes the
 * detail panel and the affordability tint each frame, and HandleInput spends money and seeds or
 * swaps a row's choice. Both paths end in upgradePurchasedOrChanged, which rebuilds the weapon
 * upgrades and re-runs setOptionStates.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.GUI {
	/// <summary>
	/// A menu screen with two option columns of equal length, one row per weapon level, navigated
	/// through the base class's row and column cursor.
	/// </summary>
	public class WeaponLevelUpScreen : MenuScreen {
		private FENRELIX.Code.Combat.Weapon m_weapon;
		/// <summary>
		/// Counter key in the SEEDS set; one seed is needed to unlock a new row and one is spent on
		/// each purchase.
		/// </summary>
		private string m_seedName;
		private const int MAX_RANKS = 5;
		/// <summary>
		/// Left column by row index (owner level minus one); the first upgrade found for a level
		/// lands here.
		/// </summary>
		private UpgradeData[] m_leftUpgrades = new UpgradeData[MAX_RANKS];
		private WeaponLevelUpScreen.UpgadeOptionComponent[] m_leftOptions = new WeaponLevelUpScreen.UpgadeOptionComponent[MAX_RANKS];
		private GUIComponentImage m_selectionHighlight;
		private GUIComponentText m_upgradeName;
		private GUIComponentImage m_weaponIcon;
		private GUIComponentTextBox m_description;
		/// <summary>
		/// Cost icon and cost text per row, added in row order, so list index i matches option row
		/// i.
		/// </summary>
		private List<GUIComponentImage> m_costImage = new List<GUIComponentImage>();
		private List<GUIComponentText> m_costTexts = new List<GUIComponentText>();
		private UpgradeData[] m_rightUpgrades = new UpgradeData[MAX_RANKS];
		private WeaponLevelUpScreen.UpgadeOptionComponent[] m_rightOptions = new WeaponLevelUpScreen.UpgadeOptionComponent[MAX_RANKS];
		/// <summary>
		/// Screen that opened this one; it is told through onChildExited when this screen closes.
		/// </summary>
		private MenuScreen m_origin;
		public WeaponLevelUpScreen(ScreenManager screenManager, FENRELIX.Code.Combat.Weapon weapon, string seedName, MenuScreen origin) : base(screenManager) {
			this.m_weapon = weapon;
			this.m_seedName = seedName;
			this.m_origin = origin;
			this.m_drawBorder = false;
			this.setBackColor(Functions.setOpacity(Color.Black, 0.85f));
			this.m_buttonArrangement = MenuScreen.ButtonArrangement.HORIZONTAL;
			MenuScreen.createBackgroundImage(this, "Screen_Forge_Upgrade");
			this.m_selectionHighlight = new GUIComponentImage(Vector2.Zero);
			this.m_selectionHighlight.setTexture("GUI\\Shell\\Upgrade_Tier_Highlight");
			this.m_selectionHighlight.setJustification(Justification.CENTER);
			this.m_selectionHighlight.setVerticalJustification(VerticalJustification.CENTER);
			this.m_selectionHighlight.setScale(1f);
			this.m_selectionHighlight.Pulse = false;
			this.m_selectionHighlight.PulseMin = 0.98f;
			this.m_selectionHighlight.PulseMax = 1.02f;
			this.m_selectionHighlight.PulseSpeed = 0.01f;
			this.m_selectionHighlight.hide();
			this.addComponent(this.m_selectionHighlight);
			this.m_titleText = MenuScreen.createTitleText(this);
			this.m_titleText.setLocation(new Vector2(539f, 159f));
			this.m_titleText.setText(GameDataManager.getDisplayName(weapon.getName()));
			this.m_weapon.getOwner();
			WeaponData weaponData = GameDataManager.getWeaponData(this.m_weapon.getName());
			// nextRank is the 1-based row the player may unlock next; for example, with two
			// upgrades already held, rows 0 and 1 are filled and nextRank is 3.
			int nextRank = weapon.getNumUpgradesWithOwnerLevel() + 1;
			FENRELIX.Code.Players.ProgressHelper.setCounterIfHigher(ProgressManager.CounterSet.WEAPON_SEED_UPGRADES, this.m_weapon.getName(), nextRank - 1);
			// An upgrade is placed once in every row where one of its ranks has a positive
			// OwnerLevel; ranks with level 0 or below are skipped.
			foreach (UpgradeData upgrade in weaponData.getAllUpgrades()) {
				foreach (UpgradeData.Rank rank in upgrade.m_ranks) {
					if (rank.OwnerLevel > 0) {
						// A row's first upgrade goes left; any later upgrade at the same level is
						// written to the right slot, replacing whatever was there.
						if (this.m_leftUpgrades[rank.OwnerLevel - 1] == null) {
							this.m_leftUpgrades[rank.OwnerLevel - 1] = upgrade;
						} else {
							// Only two upgrades per level can be shown, so a third one at the same
							// level takes the place of the second.
							this.m_rightUpgrades[rank.OwnerLevel - 1] = upgrade;
						}
					}
				}
			}
			Vector2 rowLocation = new Vector2(316f, 334f);
			// The MAX_WEAPON_LEVEL counter sets how many rows are built; it is raised to and
			// stored as at least 3, so at least three rows always appear.
			int maxLevel = ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_WEAPON_LEVEL);
			if (maxLevel < 3) {
				ProgressManager.setCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_WEAPON_LEVEL, 3);
				maxLevel = 3;
			}
			for (int i = 0; i < maxLevel; i++) {
				UpgradeData leftUpgrade = this.m_leftUpgrades[i];
				UpgradeData rightUpgrade = this.m_rightUpgrades[i];
				// cost keeps the left option's rank cost and is shown as the row's single cost
				// text; the right option reads its own rank cost afterwards.
				int cost = 0;
				// The cost is the m_cost of the rank whose OwnerLevel matches this row, so an
				// upgrade used on several rows can cost differently on each.
				if (leftUpgrade != null) {
					foreach (UpgradeData.Rank rank in leftUpgrade.m_ranks) {
						if (rank.OwnerLevel - 1 == i) {
							cost = rank.m_cost;
							break;
						}
					}
					WeaponLevelUpScreen.UpgadeOptionComponent leftOption = new WeaponLevelUpScreen.UpgadeOptionComponent(leftUpgrade, leftUpgrade.Graphic, rowLocation + new Vector2(0f, 0f));
					leftOption.Cost = cost;
					this.m_leftOptions[i] = leftOption;
					this.addComponent(leftOption);
				}
				// A cost icon and text are made for every row, even one with no left upgrade, so
				// their list indexes stay in line with the row index.
				GUIComponentImage costImage = new GUIComponentImage(rowLocation + new Vector2(181f, 0f));
				costImage.setTexture("GUI\\Icons\\Icon_Fragment");
				costImage.setJustification(Justification.RIGHT);
				costImage.setVerticalJustification(VerticalJustification.CENTER);
				this.m_costImage.Add(costImage);
				this.addComponent(costImage);
				GUIComponentText costText = new GUIComponentText(rowLocation + new Vector2(189f, 0f));
				costText.addNumber(cost);
				costText.setJustification(Justification.LEFT);
				costText.centerVertically();
				this.m_costTexts.Add(costText);
				this.addComponent(costText);
				// Rows below the next rank are already owned, so their cost is hidden; with
				// nextRank 3, rows 0 and 1 hide it and rows 2 and up show it.
				if (i < nextRank - 1) {
					costImage.hide();
					costText.hide();
				}
				// The right option sits 450 units to the right of the left one in the same row.
				if (rightUpgrade != null) {
					foreach (UpgradeData.Rank rank in rightUpgrade.m_ranks) {
						if (rank.OwnerLevel - 1 == i) {
							cost = rank.m_cost;
							break;
						}
					}
					WeaponLevelUpScreen.UpgadeOptionComponent rightOption = new WeaponLevelUpScreen.UpgadeOptionComponent(rightUpgrade, rightUpgrade.Graphic, rowLocation + new Vector2(450f, 0f));
					rightOption.Cost = cost;
					this.m_rightOptions[i] = rightOption;
					this.addComponent(rightOption);
				}
				// Each row is placed 120 units below the one before it.
				rowLocation.Y += 120f;
			}
			// Must run after both option arrays are filled, because it reads and resets every
			// option up to maxLevel.
			this.setOptionStates();
			// The base grid navigation gets two columns, each maxLevel long, to match the option
			// layout.
			this.m_columnLengths.Clear();
			this.m_columnLengths.Add(maxLevel);
			this.m_columnLengths.Add(maxLevel);
			this.cleanupGrid();
			this.m_upgradeName = new GUIComponentText(new Vector2(1230f, 324f));
			this.m_upgradeName.setFont(Fonts.MEDIUM_LETTERS);
			this.m_upgradeName.setTextColor(Color.Black);
			this.m_upgradeName.setScale(0.85f);
			this.m_upgradeName.setJustification(Justification.CENTER);
			this.m_upgradeName.centerVertically();
			// Outside the default language the upgrade name is scaled down a further 0.8.
			if (!Localization.isDefaultLang()) {
				this.m_upgradeName.modifyScale(0.8f);
			}
			this.addComponent(this.m_upgradeName);
			this.m_description = new GUIComponentTextBox(new Vector2(1030f, 370f));
			this.m_description.setSize(400, 415);
			this.m_description.setTextColor(Color.Black);
			this.m_description.DrawOutline = false;
			this.addComponent(this.m_description);
			this.m_weaponIcon = new GUIComponentImage(new Vector2(1230f, 750f));
			this.m_weaponIcon.setJustification(Justification.CENTER);
			this.m_weaponIcon.setTexture(this.m_weapon.getData().Icon);
			this.m_weaponIcon.setScale(0.85f);
			this.m_weaponIcon.setColor(Functions.setOpacity(Color.White, 0.25f));
			this.addComponent(this.m_weaponIcon);
			GUIComponentButton backButton = createCancelButton(this);
			backButton.setText(GameDataManager.getDisplayName("Shell_Back"));
			backButton.OnActivated = new Action(this.exit);
			// With mouse input there is no confirm button: options are clicked directly and the
			// back button is moved instead.
			if (ConfigOptions.UseMouse) {
				backButton.shiftLocation(new Vector2(266f, -80f));
			} else {
				this.m_confirmButton = createConfirmButton(this);
				this.m_confirmButton.setText(GameDataManager.getDisplayName("Upgrade"));
				this.m_confirmButton.setPressSound(null);
			}
			// Set up the info panel before displayInfoPanelOnce uses it.
			this.setupInfoPanel();
			this.displayInfoPanelOnce(GameDataManager.getDisplayName("Forge_Info_UpgradeOptions"));
			this.scaleForResolution();
			// The shared money components from InGameUI are added so the player's fragment total
			// shows on this screen and can flash red on a failed purchase.
			InGameUI.showMoneyImmediately();
			this.addComponent(InGameUI.m_moneyImage);
			this.addComponent(InGameUI.m_moneyText);
			this.addComponent(InGameUI.m_moneyAdditionText);
			AudioManager.PlayCue("OvermapConfirm");
		}
		/// <summary>
		/// Derives each row's state from saved progress; it is called again after every purchase or
		/// swap, so it must handle rows that change state between calls.
		/// </summary>
		private void setOptionStates() {
			int nextRank = this.m_weapon.getNumUpgradesWithOwnerLevel() + 1;
			WeaponLevelUpScreen.UpgadeOptionComponent leftOption = null;
			WeaponLevelUpScreen.UpgadeOptionComponent rightOption = null;
			int maxLevel = ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_WEAPON_LEVEL);
			// Rows after the next rank are hidden, the next rank row opens only while at least one
			// seed is held, and earlier rows show which side was bought.
			for (int i = 0; i < maxLevel; i++) {
				leftOption = this.m_leftOptions[i];
				rightOption = this.m_rightOptions[i];
				// Reset first so Obscured is cleared and getName returns the real upgrade name for
				// the counter lookups below.
				leftOption.reset();
				rightOption.reset();
				if (i > nextRank - 1) {
					this.obscureIndex(i);
				} else if (i == nextRank - 1) {
					// For example, with nextRank 3 and zero seeds, row 2 is obscured just like
					// rows 3 and up.
					if (ProgressManager.getCounterValue(ProgressManager.CounterSet.SEEDS, this.m_seedName) > 0) {
						leftOption.setAvailable();
						rightOption.setAvailable();
					} else {
						this.obscureIndex(i);
					}
				} else {
					// For an owned row, the option whose UPGRADE_RANKS counter is above zero is
					// shown as purchased and the other stays available for a swap.
					bool leftPurchased = false;
					bool rightPurchased = false;
					if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, leftOption.getName()) > 0) {
						leftOption.setPurchased();
						leftPurchased = true;
					} else {
						leftOption.setAvailable();
					}
					if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, rightOption.getName()) > 0) {
						rightOption.setPurchased();
						rightPurchased = true;
					} else {
						rightOption.setAvailable();
					}
					// If both sides are recorded as bought, the right counter is cleared and
					// states are rebuilt, so each row keeps one purchased side, the left.
					if (rightPurchased & leftPurchased) {
						ProgressManager.setCounter(ProgressManager.CounterSet.UPGRADE_RANKS, rightOption.getName(), 0);
						this.setOptionStates();
					}
				}
			}
		}
		/// <summary>
		/// Closes the screen and then tells the screen that opened it.
		/// </summary>
		private void exit() {
			this.ExitScreen();
			if (this.m_origin != null) {
				this.m_origin.onChildExited();
			}
		}
		/// <summary>
		/// For the selected option, fills in name, description and highlight and labels the confirm
		/// button; then tints rows the player cannot afford.
		/// </summary>
		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
			WeaponLevelUpScreen.UpgadeOptionComponent selected = this.m_selectedComponent as WeaponLevelUpScreen.UpgadeOptionComponent;
			if (selected != null) {
				this.m_upgradeName.setText(GameDataManager.getDisplayName(selected.getName()));
				this.m_description.setStatSource(selected.Upgrade);
				this.m_description.setText(selected.getDescription());
				Vector2 location = selected.getLocation();
				// The highlight keeps the row's Y but is pinned to x 542 (scaled), so it covers
				// the whole row whichever column is selected.
				location.X = 542f * GUIConstants.getResolutionScale();
				this.m_selectionHighlight.setLocation(location);
				this.m_selectionHighlight.show();
				// The opposite option sets the button label: if it is not useable the action is a
				// free swap, otherwise a paid upgrade.
				WeaponLevelUpScreen.UpgadeOptionComponent opposite = this.getOpposite(selected);
				if (this.m_confirmButton != null) {
					if (selected.Obscured || !selected.isUseable()) {
						this.m_confirmButton.clear();
						this.m_confirmButton.setUseable(false);
					} else if (!opposite.isUseable()) {
						this.m_confirmButton.setText(GameDataManager.getDisplayName("Swap"));
						this.m_confirmButton.setUseable(true);
					} else {
						this.m_confirmButton.setText(GameDataManager.getDisplayName("Upgrade"));
						this.m_confirmButton.setUseable(true);
					}
				}
			}
			// Affordability is checked against the left option's cost only, which is also the cost
			// shown in that row; rows whose cost text is hidden are skipped.
			for (int i = 0; i < this.m_costTexts.Count; i++) {
				int cost = this.m_leftOptions[i].Cost;
				// Both options of a row that costs more than the current money turn red, and so
				// does its cost text.
				if (this.m_costTexts[i].isVisible() && FENRELIX.Code.Players.ProgressHelper.getMoney() < cost) {
					this.m_costTexts[i].setTextColor(new Color(151, 0, 0, 89));
					this.m_leftOptions[i].setUnaffordable();
					this.m_rightOptions[i].setUnaffordable();
				}
			}
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}
		private UpgradeData getUpgradeData(string name) {
			return null;
		}
		/// <summary>
		/// Greys out a row: both options get a white icon color and a dimmed name.
		/// </summary>
		private void dimIndex(int index) {
			if (this.m_leftOptions[index] != null) {
				this.m_leftOptions[index].setUnavailable();
				this.m_leftOptions[index].Dim = true;
			}
			if (this.m_rightOptions[index] != null) {
				this.m_rightOptions[index].setUnavailable();
				this.m_rightOptions[index].Dim = true;
			}
		}
		/// <summary>
		/// Disables whichever options exist in the row; null slots are skipped.
		/// </summary>
		private void disableIndex(int index) {
			if (this.m_leftOptions[index] != null) {
				this.m_leftOptions[index].disable();
			}
			if (this.m_rightOptions[index] != null) {
				this.m_rightOptions[index].disable();
			}
		}
		/// <summary>
		/// Swaps the row to the unknown icon and placeholder name, and also disables it so it
		/// cannot be bought.
		/// </summary>
		private void obscureIndex(int index) {
			if (this.m_leftOptions[index] != null) {
				this.m_leftOptions[index].obscure();
			}
			if (this.m_rightOptions[index] != null) {
				this.m_rightOptions[index].obscure();
			}
			this.disableIndex(index);
		}
		/// <summary>
		/// Fades out the active overlay on both options of the row.
		/// </summary>
		private void setIndexAvailable(int index) {
			if (this.m_leftOptions[index] != null) {
				this.m_leftOptions[index].setAvailable();
			}
			if (this.m_rightOptions[index] != null) {
				this.m_rightOptions[index].setAvailable();
			}
		}
		/// <summary>
		/// Brings both options of the row back to their real name and icon, and enables them.
		/// </summary>
		private void resetIndex(int index) {
			if (this.m_leftOptions[index] != null) {
				this.m_leftOptions[index].reset();
			}
			if (this.m_rightOptions[index] != null) {
				this.m_rightOptions[index].reset();
			}
		}
		/// <summary>
		/// Returns the row of the component by searching both columns up to the current max level,
		/// or -1 if it is in neither.
		/// </summary>
		private int getIndex(WeaponLevelUpScreen.UpgadeOptionComponent component) {
			int maxLevel = ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_WEAPON_LEVEL);
			for (int i = 0; i < maxLevel; i++) {
				if (this.m_leftOptions[i] == component) {
					return i;
				}
				if (this.m_rightOptions[i] == component) {
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Returns the other option in the same row; for a component in neither column, index is
		/// -1.
		/// </summary>
		private WeaponLevelUpScreen.UpgadeOptionComponent getOpposite(WeaponLevelUpScreen.UpgadeOptionComponent component) {
			int index = this.getIndex(component);
			if (this.m_leftOptions[index] == component) {
				return this.m_rightOptions[index];
			}
			return this.m_leftOptions[index];
		}
		/// <summary>
		/// Select buys or swaps the selected option; with no mouse, arrow keys move the grid
		/// cursor.
		/// </summary>
		public override void HandleInput(FENRELIX.Code.GUI.Input.InputHandler input) {
			// Input is ignored while the info text is still on screen, so a message cannot be
			// skipped by the same press.
			if (this.m_infoText != null && this.m_infoText.FadeOpacity > 0f) {
				return;
			}
			WeaponLevelUpScreen.UpgadeOptionComponent selected = this.m_selectedComponent as WeaponLevelUpScreen.UpgadeOptionComponent;
			if (input.wasSelectPressed()) {
				if (selected != null) {
					if (selected.isUseable()) {
						WeaponLevelUpScreen.UpgadeOptionComponent opposite = this.getOpposite(selected);
						int index = this.getIndex(opposite);
						// An opposite that is not useable is treated as the row's chosen upgrade:
						// its rank is taken back and given to the selected one, with no cost and
						// no seed spent.
						if (!opposite.isUseable()) {
							ProgressManager.changeCounter(ProgressManager.CounterSet.UPGRADE_RANKS, opposite.getName(), -1);
							this.upgradePurchasedOrChanged(selected);
							AudioManager.PlayCue("ForgeSwap");
							selected.playAnim();
						} else if (FENRELIX.Code.Players.ProgressHelper.attemptPurchase(selected.Cost) == FENRELIX.Code.Players.ProgressHelper.PurchaseResult.SUCCESS) {
							// A paid purchase spends one seed and raises the weapon's seed-upgrade
							// counter, which unlocks the next row once setOptionStates runs.
							ProgressManager.changeCounter(ProgressManager.CounterSet.SEEDS, this.m_seedName, -1);
							ProgressManager.changeCounter(ProgressManager.CounterSet.WEAPON_SEED_UPGRADES, this.m_weapon.getName(), 1);
							// If the first-purchase message was already shown once, the
							// repeat-purchase message is tried instead.
							if (!this.displayInfoPanelOnce(GameDataManager.getDisplayName("Forge_Info_Purchased"))) {
								this.displayInfoPanelOnce(GameDataManager.getDisplayName("Forge_Info_PurchasedAgain"));
							}
							this.upgradePurchasedOrChanged(selected);
							AudioManager.PlayCue("UpgradeSuccess");
							selected.playAnim();
							// index is the opposite's row, which is the same as the selected row,
							// so this hides the row's cost once it is paid.
							this.m_costImage[index].hide();
							this.m_costTexts[index].hide();
						} else {
							// Failed purchase: the row's cost and the money total flash red and an
							// error sound plays.
							this.displayInfoPanel(GameDataManager.getDisplayName("Forge_Info_InsufficientFunds"));
							this.m_costImage[index].flashForMenuDuration(Color.Red, 1f, 1f);
							this.m_costImage[index].setFlashRange(0.4f, 0.4f);
							this.m_costTexts[index].flashForMenuDuration(Color.Red, 1f, 1f);
							this.m_costTexts[index].setFlashRange(0.4f, 0.4f);
							InGameUI.m_moneyText.flashForMenuDuration(Color.Red, 1f, 1f);
							InGameUI.m_moneyText.setFlashRange(0.4f, 0.4f);
							AudioManager.PlayCue("OutOfFragments");
						}
					} else if (selected.IconActive.FadeOpacity <= 0f && ProgressManager.getCounterValue(ProgressManager.CounterSet.SEEDS, this.m_seedName) == 0) {
						// Pressing a locked option whose active overlay is fully faded out shows a
						// missing-materials message, but only when no seeds are held at all.
						this.displayInfoPanel(GameDataManager.getDisplayName("Forge_Info_InsufficientMaterials"));
					}
				}
			}
			// Cursor moves are throttled to one per 0.1 seconds of screen time, and each move
			// plays a sound and restarts that timer.
			if (!ConfigOptions.UseMouse && ScreenManager.isTimePast(this.m_lastSelectionTime + 0.1f)) {
				if (input.wasDownPressed()) {
					this.m_currentRow++;
					AudioManager.PlayCue("ForgeSelectMaterial");
					this.m_lastSelectionTime = ScreenManager.getElapsedTime();
				} else if (input.wasUpPressed()) {
					this.m_currentRow--;
					AudioManager.PlayCue("ForgeSelectMaterial");
					this.m_lastSelectionTime = ScreenManager.getElapsedTime();
				} else if (input.wasRightPressed()) {
					this.m_currentColumn++;
					AudioManager.PlayCue("ForgeSelectMaterial");
					this.m_lastSelectionTime = ScreenManager.getElapsedTime();
				} else if (input.wasLeftPressed()) {
					this.m_currentColumn--;
					AudioManager.PlayCue("ForgeSelectMaterial");
					this.m_lastSelectionTime = ScreenManager.getElapsedTime();
				}
				// Row and column are kept in range with Functions.wrap: columns run 0 to 1 and
				// rows 0 to maxLevel - 1, so pressing up on row 0 goes to the last row.
				int maxLevel = ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_WEAPON_LEVEL);
				int maxRow = maxLevel - 1;
				this.m_currentColumn = Functions.wrap(this.m_currentColumn, 0, this.m_columnLengths.Count - 1);
				this.m_currentRow = Functions.wrap(this.m_currentRow, 0, maxRow);
				// The cursor position is applied to the selected component on every throttled
				// pass, even with no key pressed.
				if (this.m_currentColumn == 0) {
					this.selectComponent(this.m_leftOptions[this.m_currentRow]);
				} else {
					this.selectComponent(this.m_rightOptions[this.m_currentRow]);
				}
			}
			base.HandleInput(input);
		}
		/// <summary>
		/// Records one more rank of the upgrade, then rebuilds every upgrade-dependent state and
		/// notifies scripts.
		/// </summary>
		private void upgradePurchasedOrChanged(WeaponLevelUpScreen.UpgadeOptionComponent component) {
			string name = component.getName();
			// Runs after any counter decrement on the opposite, so the row ends with exactly one
			// purchased side.
			ProgressManager.changeCounter(ProgressManager.CounterSet.UPGRADE_RANKS, name, 1);
			this.m_weapon.getOwner().rebuildWeaponUpgrades();
			FENRELIX.Code.Players.PlayerTechManager.rebuildWeaponUpgrades();
			// The grid is rebuilt from the updated counters, so the bought option shows as
			// purchased and the next row may open.
			this.setOptionStates();
			ScriptManager.onUpgradeUnlocked(name);
			// The first rank's audio cue is passed to playCueOnce; an upgrade with no ranks plays
			// nothing.
			if (component.Upgrade.m_ranks.Count > 0) {
				ProgressManager.playCueOnce(component.Upgrade.m_ranks[0].AudioCue);
			}
		}
		public override void UnloadContent() {
		}
		/// <summary>
		/// One grid cell: an upgrade icon with hover highlight, purchased overlay, buy animation,
		/// name text and an outline box, all moved and scaled together.
		/// </summary>
		private class UpgadeOptionComponent : GUIComponent {
			private GUIComponentImage Icon;
			private GUIComponentImage IconHighlight;
			/// <summary>
			/// Public so HandleInput can read its fade opacity: 0 means not shown as purchased.
			/// </summary>
			public GUIComponentImage IconActive;
			private GUIComponentImage TextHighlight;
			private GUIComponentAnimation ActivateAnim;
			private string m_name;
			private string m_iconName;
			private GUIComponentText Name;
			public UpgradeData Upgrade {
				get;
				private set;
			}
			public int Cost {
				get;
				set;
			}
			private GUIComponentBox Box {
				get;
				set;
			}
			public bool Highlight {
				get;
				set;
			}
			public bool Dim {
				get;
				set;
			}
			public bool Obscured {
				get;
				private set;
			}
			/// <summary>
			/// Child parts are placed around location; the icon and its overlays are centered on
			/// it, and the name sits 70 units to the right.
			/// </summary>
			public UpgadeOptionComponent(UpgradeData upgrade, string iconName, Vector2 location) : base(location) {
				this.Upgrade = upgrade;
				this.m_name = upgrade.m_name;
				this.m_iconName = iconName;
				this.TextHighlight = new GUIComponentImage(new Vector2(location.X + 120f, location.Y));
				this.TextHighlight.setJustification(Justification.CENTER);
				this.TextHighlight.setTexture("GUI\\Shell\\Text_Highlight");
				this.TextHighlight.setScale(0.85f);
				this.IconHighlight = new GUIComponentImage(location);
				this.IconHighlight.setJustification(Justification.CENTER);
				this.IconHighlight.setTexture("GUI\\Shell\\Upgrade_Highlight");
				this.IconHighlight.setScale(1f);
				this.IconActive = new GUIComponentImage(location);
				this.IconActive.setJustification(Justification.CENTER);
				this.IconActive.setTexture("GUI\\Shell\\upgrade_selected");
				this.IconActive.setScale(1f);
				// The purchased overlay starts fully faded out; setPurchased fades it in.
				this.IconActive.fadeOutOverDuration(0f);
				this.Icon = new GUIComponentImage(location);
				this.Icon.setJustification(Justification.CENTER);
				this.Icon.setScale(1f);
				if (iconName != null) {
					this.Icon.setTexture(iconName);
				}
				this.ActivateAnim = new GUIComponentAnimation(this.Icon.getLocation());
				// Vector2 is a struct, so moving this copy only affects the name and box placed
				// after it.
				location.X += 70f;
				this.Name = new GUIComponentText(location);
				this.Name.centerVertically();
				this.Name.setText(GameDataManager.getDisplayName(this.m_name));
				// Subtracting (-10, -25) places the box 10 right and 25 down from the name's
				// position.
				this.Box = new GUIComponentBox(location - new Vector2(-10f, -25f));
				this.Box.setColors(Color.Gold, Color.Transparent);
				this.Box.setJustification(Justification.LEFT);
				this.Box.Fill = false;
				this.Box.setSize(300, 50);
				this.Box.hide();
			}
			/// <summary>
			/// Advances the buy animation along with the base tick update.
			/// </summary>
			public override void Update(float ticksPerSecond) {
				base.Update(ticksPerSecond);
				this.ActivateAnim.Update(ticksPerSecond);
			}
			public void playAnim() {
				this.ActivateAnim.setAnimation("ForgeBuy");
			}
			/// <summary>
			/// Obscured options report "? ? ?", so counter lookups by name must run after reset.
			/// </summary>
			public string getName() {
				if (this.Obscured) {
					return "? ? ?";
				}
				return this.m_name;
			}
			/// <summary>
			/// The clickable area is the icon's rectangle shrunk by 32 on each side, so for a 128
			/// by 128 icon only the central 64 by 64 counts.
			/// </summary>
			public override Rectangle getArea() {
				Rectangle result = this.Icon.getArea();
				result.Inflate(-32, -32);
				return result;
			}
			/// <summary>
			/// Hover state is recomputed every frame from the cursor position.
			/// </summary>
			public override void Update(GameTime gameTime) {
				if (this.isUnderCursor()) {
					this.Highlight = true;
				} else {
					this.Highlight = false;
				}
				this.IconActive.Update(gameTime);
				base.Update(gameTime);
			}
			public override void Draw(SpriteBatch spriteBatch) {
				if (this.Pulse) {
					// While pulsing, the icon and its highlight scale together between 1 and 1.25.
					float scale = GUIFlasher.getCurrentValue(1f, 1.25f, 0.025f);
					this.IconHighlight.setScale(scale);
					this.Icon.setScale(scale);
				}
				if (this.Highlight) {
					this.IconHighlight.Draw(spriteBatch);
				}
				// Dim only sets the name color; it is not set back here when Dim is cleared.
				if (this.Dim) {
					Color color = new Color(0.65f, 0.65f, 0.65f, 0.5f);
					this.Name.setTextColor(color);
				}
				this.Icon.Draw(spriteBatch);
				this.IconActive.Draw(spriteBatch);
				if (this.Box.isVisible()) {
					this.Box.Draw(spriteBatch);
				}
				this.ActivateAnim.Draw(spriteBatch);
				base.Draw(spriteBatch);
			}
			/// <summary>
			/// Applies the scale change to every child so the cell keeps its shape.
			/// </summary>
			public override void modifyScale(float modifier) {
				base.modifyScale(modifier);
				this.TextHighlight.modifyScale(modifier);
				this.IconHighlight.modifyScale(modifier);
				this.IconActive.modifyScale(modifier);
				this.Icon.modifyScale(modifier);
				this.Name.modifyScale(modifier);
				this.Box.modifyScale(modifier);
				this.ActivateAnim.modifyScale(modifier);
			}
			/// <summary>
			/// Moves the children by the same offset as the component.
			/// </summary>
			public override void setLocation(Vector2 location) {
				// The offset must be taken before base.setLocation overwrites m_location.
				Vector2 v = location - this.m_location;
				base.setLocation(location);
				this.TextHighlight.shiftLocation(v);
				this.IconHighlight.shiftLocation(v);
				this.IconActive.shiftLocation(v);
				this.Icon.shiftLocation(v);
				this.Name.shiftLocation(v);
				this.Box.shiftLocation(v);
				this.ActivateAnim.shiftLocation(v);
			}
			/// <summary>
			/// Passes the resolution scaling on to each child after the component itself is placed.
			/// </summary>
			public override void setScaledLocation(float x, float y, GUIComponent.Flush flush) {
				base.setScaledLocation(x, y, flush);
				this.TextHighlight.scaleLocation(flush);
				this.IconHighlight.scaleLocation(flush);
				this.IconActive.scaleLocation(flush);
				this.Icon.scaleLocation(flush);
				this.Name.scaleLocation(flush);
				this.Box.scaleLocation(flush);
				this.ActivateAnim.scaleLocation(flush);
			}
			public override bool isSelectable() {
				return true;
			}
			public override void onSelected() {
				base.onSelected();
			}
			/// <summary>
			/// Hides the upgrade behind a placeholder name and the unknown icon and marks it
			/// Obscured, which changes getName and getDescription.
			/// </summary>
			public void obscure() {
				this.Name.setText(GameDataManager.getDisplayName("? ? ?"));
				this.Icon.setTexture("GUI\\Icons\\Upgrades\\upgrade_unknown");
				this.Dim = true;
				this.Obscured = true;
			}
			/// <summary>
			/// Enables the option, clears the dim and obscured flags and restores the real name and
			/// icon.
			/// </summary>
			public void reset() {
				this.enable();
				this.Dim = false;
				this.Obscured = false;
				this.Name.setText(GameDataManager.getDisplayName(this.m_name));
				this.Icon.setTexture(this.m_iconName);
			}
			/// <summary>
			/// Locked options show a localized "Locked." text instead of the upgrade description.
			/// </summary>
			public string getDescription() {
				if (this.Obscured) {
					return GameDataManager.getDisplayName("Locked") + ".";
				}
				return GameDataManager.getDescription(this.getName());
			}
			/// <summary>
			/// Disables the option and fades in the purchased overlay over 0.2 seconds.
			/// </summary>
			public void setPurchased() {
				this.disable();
				this.IconActive.fadeInOverDuration(0.2f);
			}
			/// <summary>
			/// Fades out the purchased overlay only; it does not re-enable the option.
			/// </summary>
			public void setAvailable() {
				this.IconActive.fadeOutOverDuration(0.2f);
			}
			/// <summary>
			/// Tints the icon red; it stays tinted until setUnavailable resets the color to white.
			/// </summary>
			public void setUnaffordable() {
				this.Icon.setColor(new Color(255, 45, 2, 89));
			}
			public void setUnavailable() {
				this.Icon.setColor(Color.White);
			}
		}
	}
}
