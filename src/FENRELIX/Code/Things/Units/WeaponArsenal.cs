/*
 * Holds every weapon a unit owns and decides which ones are equipped and fired. All weapons live
 * in m_weapons, and two six-entry arrays indexed by SlotType record the equipped weapon and the
 * default weapon for each slot. Normal firing takes two steps: fireWeapon only queues a weapon,
 * and update pulls the queued triggers between the per-weapon pre-attack and regular updates, and
 * only while the owner can attack. Event weapons named in the unit data (hit, block, death, kill
 * and others) are also kept in m_weapons and fired directly by the fire* methods, skipping the
 * queue. An optional allow-list limits which weapons may fire until the next world start.
 */
using System;

using FENRELIX.Code.Combat;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;
using WeaponSlotType = FENRELIX.Code.Combat.Weapon.SlotType;

using System.Collections.Generic;
using FENRELIX.Code.Helpers;
namespace FENRELIX.Code.Things.Units {
    /*
     * Contains the weapons a unit can use.  
     */
    public class WeaponArsenal:IDisposable{
        private Unit m_owner;
        private List<Weapon> m_weapons;

        private const int NUM_SLOTS = 6; // allots room for weapon swaps without removing one.
            
       
        /// <summary>
        /// The index is (int)SlotType. m_weaponSlots holds what is equipped now, and
        /// m_defaultWeaponSlots holds what equipDefaultWeapons restores; swapWeapon and
        /// equipWeaponIndexSlot differ in whether they change the defaults.
        /// </summary>
        private Weapon[] m_weaponSlots = new Weapon[NUM_SLOTS]; 
        private Weapon[] m_defaultWeaponSlots = new Weapon[NUM_SLOTS];
        private List<string> m_allowedWeapons; // if empty all weapons allowed
        private Map m_map;


        /// <summary>
        /// Filled by fireWeapon and emptied on every update, whether or not the owner could attack.
        /// </summary>
        private List<Weapon> m_weaponsToFire;
        public WeaponArsenal() {
            m_weapons = new List<Weapon>();
            m_allowedWeapons = new List<string>();
            m_weaponsToFire = new List<Weapon>();
        }
        public WeaponArsenal(Unit owner, UnitData data, Map map) : this(){
            init(owner, data, map);
        }
        /// <summary>
        /// Clears every list and both slot arrays, so one instance can be reused for a new owner.
        /// The listed weapons are added and placed in default slots before the event weapons are
        /// added, so event weapons cannot take a default slot here; addWeapon ignores a null
        /// weapon, so an event weapon that is not created is skipped.
        /// </summary>
        public void init(Unit owner, UnitData data, Map map) {
            m_owner = owner;
            m_map = map;
            m_weapons.Clear();
            m_allowedWeapons.Clear();
            Array.Clear(m_weaponSlots, 0, NUM_SLOTS);
            Array.Clear(m_defaultWeaponSlots, 0, NUM_SLOTS);

            foreach (String name in data.m_weaponNames) {
                Weapon w = Weapon.createWeapon(name, m_owner, map);
                addWeapon(w);
            }
            
            setDefaultWeapons();

            //Weapons that don't go into default
            addWeapon(Weapon.createWeapon(data.OnHitWeapon, m_owner, map));

            addWeapon(Weapon.createWeapon(data.OnCounterWeapon, m_owner, map));
            addWeapon(Weapon.createWeapon(data.OnRangedCounterWeapon, m_owner, map));
            addWeapon(Weapon.createWeapon(data.OnBlockWeapon, m_owner, map));
            addWeapon(Weapon.createWeapon(data.OnRangedBlockWeapon, m_owner, map));
            addWeapon(Weapon.createWeapon(data.OnStunWeapon, m_owner, map));
            
            addWeapon(Weapon.createWeapon(data.OnDeathWeapon, m_owner, map));
            addWeapon(Weapon.createWeapon(data.OnTouchdownWeapon, m_owner, map));
            addWeapon(Weapon.createWeapon(data.OnKillWeapon, m_owner, map));
            addWeapon(Weapon.createWeapon(data.CollisionWeapon, m_owner, map));
            
            addWeapon(Weapon.createWeapon(data.FacedByTargetWeapon, m_owner, map));
            addWeapon(Weapon.createWeapon(data.LastStandWeapon, m_owner, map));

            // Only units with player data carry a level-up weapon.
            if (data.PlayerUnitData != null) {
                addWeapon(Weapon.createWeapon(data.PlayerUnitData.OnLevelUpWeapon, m_owner, m_map));
            }



            m_weaponsToFire.Clear();
        }

        //Equips the weapons that do not already have a weapon in their slot
        private void setDefaultWeapons() {
            foreach (Weapon w in m_weapons) {
                if (getEquippedWeapon(w.getData().SlotType) == null) {
                    equipWeapon(w);
                }
            }
        }
        /// <summary>
        /// The order matters: pre-attack updates run before the queued triggers are pulled, and the
        /// regular weapon update and the faced-by-target check run after them.
        /// </summary>
        public void update(float ticksPerSecond) {
            weaponsPreAttackUpdate(ticksPerSecond);
            updateAttack(ticksPerSecond);
            updateWeapons(ticksPerSecond);
            checkFacedByTargetWeapon();
        }

        /// <summary>
        /// Compares the target's facing with the angle from the target to the owner; when the
        /// difference is under the weapon's FiringArc, the target is facing the owner and the
        /// trigger is pulled.
        /// </summary>
        private void checkFacedByTargetWeapon() {
            Weapon weapon = getWeapon(m_owner.getData().FacedByTargetWeapon);
            if (weapon != null) {
                LivingThing target = m_owner.getTargetThing();
                if (target != null) {
                    if (Functions.arcDistance(target.getAngle(), Functions.getAngle(target, m_owner)) < weapon.getData().FiringArc) {
                        weapon.pullTrigger();
                    }
                }
            }
        }

        /// <summary>
        /// When the owner cannot attack, queued requests are thrown away, not kept for later. A
        /// non-null animation name from pullTrigger is applied to the owner, restarted for
        /// FireOnRelease weapons, and the weapon's IdleGraphic becomes the idle animation.
        /// </summary>
        private void updateAttack(float ticksPerSecond) {
            if (!m_owner.canAttack()) {
                m_weaponsToFire.Clear(); 
                return;
            }
            
            foreach (Weapon w in m_weaponsToFire) {
                String weaponFireAnimation = w.pullTrigger(m_owner.getFireLocation(w));
                if (weaponFireAnimation != null) {
                    m_owner.setAnimation(weaponFireAnimation);
                    if (w.getData().FireOnRelease) {
                        m_owner.restartAnimation();
                    }
                    m_owner.setIdleAnimation(w.getData().IdleGraphic);
                }
            } 

            m_weaponsToFire.Clear();
        }
   

        /*This function lets you pickup a weapon and map it to a given slot.  It also saves the old weapon, if any*/
        public void pickupWeapon(Weapon newWeapon, WeaponSlotType slot) {
            if (newWeapon.getData().SlotType == WeaponSlotType.DEFENSE) {
                //This forces it to go into defense under all circumstances.
                slot = WeaponSlotType.DEFENSE;
            }
            
            addWeapon(newWeapon, slot);

            if (!canEquipWeapon(newWeapon)) {
                dropWeapon(newWeapon);
                return;
            } else {

                Weapon defaultWeapon = getDefaultWeapon(newWeapon.getData().SlotType);
                //Drops current defaultweapon in favor of new weapon
                if (defaultWeapon != null) {
                    dropWeapon(defaultWeapon);
                }
                setDefaultWeapons();
                equipWeapon(newWeapon);
            }

            validateWeapons();
        }
        

        /// <summary>
        /// Used while loading: a weapon with the same name, such as one created by init, is removed
        /// and disposed, and the new weapon is added with no unlock flag, bundled weapons or
        /// prerequisite check.
        /// </summary>
        public void pickupWeaponDuringLoad(Weapon newWeapon, WeaponSlotType slot) {
            newWeapon.getData().SlotType = slot;
            Weapon old = getWeapon(newWeapon.getName());   //Old weapon once loaded from data
            if (old != null) {                              //which should have been setup earlier
                removeWeapon(old);
                old.Dispose();
            }
            m_weapons.Add(newWeapon);
            setDefaultWeapons();
        }

        /*Adds weapons and its bundled weapons to my arsenal*/
        private Weapon addWeapon(Weapon weapon) {

            if (weapon == null) return null;
            // Keeps the slot type already in the weapon's data.
            return addWeapon(weapon, weapon.getData().SlotType);
        }
        /*Adds the weapon and puts it in the given slot*/
        private Weapon addWeapon(Weapon weapon, WeaponSlotType slot) {
            if(m_owner.isPlayerControlled()) { 
                ProgressManager.setFlag(ProgressManager.FlagSet.WEAPONS_UNLOCKED,weapon.getName());
            }
            weapon.getData().SlotType = slot;
            m_weapons.Add(weapon);

            foreach (string weaponName in weapon.getBundledWeapons()) {
                Weapon w = PlayerTechManager.retrieveWeapon(weaponName);
                if (w != null) {
                    addWeapon(w, slot);
                }
            }
            
            return weapon;
        }

        public void refillAllAmmo() {
            foreach (Weapon w in m_weapons) {
                w.refillAmmo(999999); // fill to max.
            }
        }
        /// <summary>
        /// "SPECIAL" refills whatever is equipped in the SPECIAL slot and returns false when
        /// nothing is there. Any other name first makes the owner pick up that weapon, then refills
        /// the first weapon in the arsenal with that name, returning false when none exists.
        /// </summary>
        public bool refillAmmo(String name, int amount) {
            if (name == "SPECIAL") {
                Weapon w = getEquippedWeapon(WeaponSlotType.SPECIAL);                
                return w?.refillAmmo(amount) ?? false;
            }
            m_owner.pickupWeapon(name);
            foreach (Weapon w in m_weapons) {
                if (w.getName().Equals(name)) {
                    return w.refillAmmo(amount);
                }
            }
            return false;
        }

        /*Check to see if the unit can still hold any of its weapons*/
        private void validateWeapons() {
            for (int i = 0; i < m_weaponSlots.Length; i++) {
                Weapon w = m_weaponSlots[i];
                if (w != null && !canEquipWeapon(w)) {
                    dropWeapon(w);
                }
            }
        }

        /*Note! cache not changed by this call*/
        public Weapon[] getDefaultWeapons() {
            return m_defaultWeaponSlots;
        }
        /*Equips all weapons that are in the defaults and then 
         * equips weapons that are not in slots*/
        private void equipDefaultWeapons() {
            foreach (Weapon w in m_defaultWeaponSlots) {
                equipWeapon(w, false);
            }
            foreach (Weapon w in m_weapons) {   // equip regular weapons not in default slots
                if (getEquippedWeapon(w.getData().SlotType) == null) {
                    equipWeapon(w, false);
                }
            }
        }
        /*Equips the given weapon*/
        private void equipWeapon(Weapon weapon) {
            equipWeapon(weapon, true);
        }
        private int getSlotIndex(WeaponSlotType type) {
            return (int)type;
        }
       
        /*It sets the slot that the weapon goes into as the default weapon for that slot.
         * for example, the primary weapon that is put here becomes the primary weapon for the
         * unit*/
        public void equipWeapon(Weapon weapon, bool setAsDefault) {
            if (weapon == null) return;
            int index = getSlotIndex(weapon.getData().SlotType);
                //if you add a new weapon type, you need to add it to
                //slot type and also add an index for it here, and increase
                //the array size of the weapon slots
            if (0 <= index && index < m_weaponSlots.Length) {
                Weapon unequip = m_weaponSlots[index]; 
                if(unequip != null && unequip != weapon)
                    unequip.onUnequip();
                m_weaponSlots[index] = weapon;
                if (setAsDefault) m_defaultWeaponSlots[index] = weapon;
                weapon.onEquip();
            }
        }
        private bool isWeaponEquipped(Weapon weapon) {
            return isWeaponEquipped(weapon.getName());
        }
        /*Checks to see if the weapon with the given name is already equipped*/ 
        public bool isWeaponEquipped(String name) {
            for (int i = 0; i < m_weaponSlots.Length; i++) {
                Weapon w = m_weaponSlots[i];
                if (w != null && w.getName().Equals(name)) {
                    return true;
                }
            }
            return false;
        }
        public bool isWeaponEquippedAsDefault(String name) {
            for (int i = 0; i < m_defaultWeaponSlots.Length; i++) {
                Weapon w = m_defaultWeaponSlots[i];
                if (w != null && w.getName().Equals(name)) {
                    return true;
                }
            }
            return false;
        }
        public Weapon getEquippedWeapon(WeaponSlotType type) {
            int index = getSlotIndex(type);
            if (0 <= index && index < m_weaponSlots.Length) {
                return m_weaponSlots[index];
            }
            return null;
        }
        public Weapon getDefaultWeapon(WeaponSlotType type) {
            int index = getSlotIndex(type);
            if (0 <= index && index < m_defaultWeaponSlots.Length) {
                return m_defaultWeaponSlots[index];
            }
            return null;
        }
        /*Checks to see if the unit can hold the type of weapon given 
         * (includes checking prereqs)*/
        public bool canEquipWeapon(Weapon weapon) {
            if (weapon == null) return false;
            if (weapon.getData().EquipPrereq != null && !isWeaponEquipped(weapon.getData().EquipPrereq)) {
                return false;
            }
            return true;
        }
        /*Gets the weapon with the given name in my arsenal*/
        public Weapon getWeapon(String name) {
            if (name == null) return null;
            foreach (Weapon w in m_weapons) {
                if (w.getName().Equals(name)) {
                    return w;
                }
            }
            return null;
        }
        public bool hasWeapon(String name) {
            foreach (Weapon w in m_weapons) {
                if (w.getName().Equals(name)) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The original weapon is unequipped even when no weapon with the new name exists. The
        /// replacement takes on the original's SlotType and is equipped without becoming the
        /// default.
        /// </summary>
        public Weapon swapWeapon(Weapon originalWeapon, String newWeaponName) {
            if (newWeaponName == null) return null;
            originalWeapon.onUnequip(); 
            Weapon newWeapon = getWeapon(newWeaponName);
            if (newWeapon != null) {
                newWeapon.getData().SlotType = originalWeapon.getData().SlotType;
                equipWeapon(newWeapon, false);
                return newWeapon;
            }
            return null;

        }
        public void forceCooldown(float duration) {
            foreach (Weapon w in m_weapons) {
                w.forceCooldown(duration);
            }
        }
        /// <summary>
        /// Filters by the SlotType stored in each weapon's data, so weapons that are owned but not
        /// equipped are included too.
        /// </summary>
        public void forceCooldown(float duration, WeaponSlotType slot) {
            foreach (Weapon w in m_weapons) {
                if (w.getData().SlotType == slot) {
                    w.forceCooldown(duration);
                }
            }
        }
        public void forceCooldownAdd(float duration) {
            foreach (Weapon w in m_weapons) {
                w.forceCooldownAdd(duration);
            }
        }
        /// <summary>
        /// Every weapon with SwapOnLock set is swapped; swapWeapon does not add to or remove from
        /// m_weapons, so iterating it here does not throw.
        /// </summary>
        public void onLockTargetAcquired() {
            foreach (Weapon w in m_weapons) {
                if (w.getData().SwapOnLock != null) {
                    swapWeapon(w, w.getData().SwapOnLock);
                }
            }
        }
        public void onLockTargetLost() {
            foreach (Weapon w in m_weapons) {
                if (w.getData().SwapOnUnlock != null) {
                    swapWeapon(w, w.getData().SwapOnUnlock);
                }
            }
        }
        public Weapon fireWeapon(Weapon.SlotType slot) {
            return fireWeapon(slot, false, 0);
        }
        public Weapon fireWeapon(Weapon.SlotType slot, double angle) {
            return fireWeapon(slot, true, angle);
        }
        /// <summary>
        /// Fires the collision weapon named by whatever is equipped in the slot, at the owner's
        /// location; returns null when that weapon is missing.
        /// </summary>
        public String fireCollisionWeapon(Weapon.SlotType slot) {
            Weapon startingWeapon = getEquippedWeapon(slot); 
            if(startingWeapon != null && startingWeapon.getData().CollisionWeapon!=null)
                return getWeapon(startingWeapon.getData().CollisionWeapon)?.pullTrigger(m_owner.getLocation());
            return null;
        }
        public bool isWeaponAllowed(String name) {
            // onWorldStart clears the list, so any limit lasts only until the next world start.
            if (m_allowedWeapons.Count == 0) return true;
            if (m_allowedWeapons.Contains(name)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An empty slot counts as not allowed.
        /// </summary>
        public bool isWeaponAllowed(WeaponSlotType slot) {
            Weapon w = getEquippedWeapon(slot);
            if(w == null) return false;
            return isWeaponAllowed(w.getName());
        }


        /*Sets the firing angle for the weapon and adds the weapon to a list to shoot
         * later*/
        private Weapon fireWeapon(WeaponSlotType slot, bool useAngle, double angle) {
            Weapon weapon = getEquippedWeapon(slot);
            if (weapon == null) {
                return null;
            }
            if (!isWeaponAllowed(weapon.getName())) {
                return null;
            }
            if (m_owner.isPlayerControlled() && m_owner.getZLocation() > weapon.getData().MaxFireZ) {
                return null;
            }

            if (weapon.getData().OwnerChargeWeapon!=null && m_owner.getChargeFraction()>0) {
                String ownerChargeWeaponName = weapon.getData().OwnerChargeWeapon;
                weapon = getWeapon(ownerChargeWeaponName);
                if (weapon == null) {
                    return null;
                } else {
                    weapon.overrideCharge(m_owner.getChargeFraction());

                }
            }
            if (useAngle)
                weapon.setAngle(angle);
            m_weaponsToFire.Add(weapon);
            return weapon;
        }


        /// <summary>
        /// The index refers to the weapon names in the unit data; out-of-range values are ignored.
        /// The weapon becomes the default for its slot and is aimed along the owner's current
        /// angle.
        /// </summary>
        public void equipWeaponIndexSlot(int index) {
            if (index < 0 || index >= m_owner.getData().m_weaponNames.Count) return;
            Weapon w = getWeapon(m_owner.getData().m_weaponNames[index]);
            equipWeapon(w);
            w?.setAngle(m_owner.getAngle());
        }

        private void weaponsPreAttackUpdate(float ticksPerSecond) {
            foreach (Weapon weapon in m_weapons) {
                weapon.preAttackUpdate(ticksPerSecond);
            }

        }

        private void updateWeapons(float ticksPerSecond) {
            foreach (Weapon weapon in m_weapons) {
                weapon.update(ticksPerSecond);
            }
        }
        /// <summary>
        /// These require a weapon in the PRIMARY slot; getEquippedWeapon returns null when it is
        /// empty.
        /// </summary>
        public float getMaxRange() {
            return getEquippedWeapon(WeaponSlotType.PRIMARY).getRange();
        }

        public float getMinRange() {
            return getEquippedWeapon(WeaponSlotType.PRIMARY).getMinRange();
        }
        public double getFiringArc() {
            return getEquippedWeapon(WeaponSlotType.PRIMARY).getData().FiringArc;
        }

        /// <summary>
        /// Squared distances are compared, so no square root is needed. Example: with a range of 2
        /// to 10, a squared distance of 50 is in range because 4 ≤ 50 ≤ 100.
        /// </summary>
        public bool isInRange(Thing target) {
            double distSqrd = Functions.distanceSqrd(m_owner, target);
            if (distSqrd > Functions.sqr(getMaxRange())) return false;
            if (distSqrd < Functions.sqr(getMinRange())) return false;
            return true;
        }

        /// <summary>
        /// Only a weapon that is actually in the arsenal is dropped: it gets onDropped, is stored
        /// in PlayerTechManager, and its bundled weapons are dropped by name, recursively.
        /// </summary>
        public void dropWeapon(Weapon weapon) {
            if (weapon == null) return;
            if (removeWeapon(weapon)) {
                weapon.onDropped();
                PlayerTechManager.storeWeapon(weapon);
                foreach (string weaponName in weapon.getBundledWeapons()) {
                    dropWeapon(weaponName);
                }
            }
        }

        private void dropWeapon(string name) {
            Weapon w = getWeapon(name);
            if (w != null) {
                dropWeapon(w);
            }
        }
        /*Sets the given weapon name null in the array of weapons
         * and removes the given weapon from the array of weapons*/
        public bool removeWeapon(String weaponName) {
            Weapon weaponToRemove = getWeapon(weaponName);
            return removeWeapon(weaponToRemove);
        }
        /// <summary>
        /// Clears the slot for the weapon's SlotType in each array only when that exact instance is
        /// the one there.
        /// </summary>
        private bool removeWeapon(Weapon weaponToRemove) {
            if (!m_weapons.Contains(weaponToRemove)) {
                return false;
            }
            m_weapons.Remove(weaponToRemove);
            int i = getSlotIndex(weaponToRemove.getData().SlotType);
            if (m_weaponSlots[i] == weaponToRemove) m_weaponSlots[i] = null;
            if (m_defaultWeaponSlots[i] == weaponToRemove) m_defaultWeaponSlots[i] = null;
            return true;
        }
        public void cancelAllWeaponCharges() {
            foreach (Weapon w in m_weapons) {
                w.cancelCharge();
            }
        }
        public void cancelAllFireRequests() {
            m_weaponsToFire.Clear();
        }
        public void rebuildUpgrades() {
            foreach (Weapon w in m_weapons) {
                w.rebuildUpgrades();
            }
        }
        public void clearUpgrades() {
            foreach (Weapon w in m_weapons) {
                w.clearUpgrades();
            }
        }
        public void upgradeWeapons(string upgradeName) { 
            foreach (Weapon w in m_weapons) {
                UpgradeData data = w.getData().getUpgradeData(upgradeName);
                if (data!=null) {
                    w.applyUpgrade(data);
                }
            }
        }
        public void onOwnerRotate(double amount) {
            foreach (Weapon w in m_weapons) {
                w.onOwnerRotate(amount);
            }
        }
        /// <summary>
        /// Weapons marked ReloadOnCreation are reloaded and lose any charge in progress.
        /// </summary>
        public void onOwnerPhaseIn() {
            foreach (Weapon w in m_weapons) {
                if (w.getData().ReloadOnCreation) {
                    w.reload();
                    w.cancelCharge();
                }
            }
        }
        public int getNumWeapons() {
            return m_weapons.Count;
        }
        /*fires the on hit weapon and returns the fire animation*/
        public String fireOnHitWeapon() {
            Weapon w = getWeapon(m_owner.getData().OnHitWeapon);
            if (w!=null && m_owner.getHealthFraction() <= m_owner.getData().OnHitWeaponHealthFraction) {
                return w.pullTrigger(m_owner.getLocation());
            }
            return null;
        }
        /// <summary>
        /// Like the other event-weapon methods, aims the named weapon and fires it from the owner's
        /// location, returning the fire animation, or null when the weapon is absent.
        /// </summary>
        public String fireOnBlockWeapon() {
            Weapon w = getWeapon(m_owner.getData().OnBlockWeapon);
            if (w != null) {
                w.setAngle(m_owner.getAngle());
                return w.pullTrigger(m_owner.getLocation());
            }
            return null;
        }

        public String fireOnRangedBlockWeapon() {
            Weapon w = getWeapon(m_owner.getData().OnRangedBlockWeapon);
            if (w != null) {
                w.setAngle(m_owner.getAngle());
                return w.pullTrigger(m_owner.getLocation());
            }
            return null;
        }
        public String fireOnCounterWeapon(double angle) {
            Weapon w = getWeapon(m_owner.getData().OnCounterWeapon);
            if (w != null) {
                w.setAngle(angle);
                return w.pullTrigger(m_owner.getLocation());
            }
            return null;
        }
        public String fireOnRangedCounterWeapon() {
            Weapon w = getWeapon(m_owner.getData().OnRangedCounterWeapon);
            if (w != null) {
                w.setAngle(m_owner.getAngle());
                return w.pullTrigger(m_owner.getLocation());
            }
            return null;
        }
        public void fireOnStunWeapon() {
            Weapon w = getWeapon(m_owner.getData().OnStunWeapon);
            if (w != null) {
                w.setAngle(m_owner.getAngle());
                w.pullTrigger(m_owner.getLocation());
            }
        }
        /// <summary>
        /// Aims in a random direction before firing.
        /// </summary>
        public void fireOnDeathWeapon() {
            Weapon w = getWeapon(m_owner.getData().OnDeathWeapon);
            if (w != null) {
                w.setAngle(RandomMath.RandomDouble(2 * Math.PI));
                w.pullTrigger(m_owner.getLocation());
            }
        }
        public String fireCollisionWeapon(double angle) {
            Weapon w = getWeapon(m_owner.getData().CollisionWeapon);
            if (w != null) {
                w.setAngle(angle);
                return w.pullTrigger(m_owner.getLocation());
            }
            return null;
        }
        public String fireOnKillWeapon(double angle) {
            Weapon w = getWeapon(m_owner.getData().OnKillWeapon);
            if (w != null) {
                w.setAngle(angle);
                return w.pullTrigger(m_owner.getLocation());
            }
            return null;
        }

        public String fireLastStandWeapon(double angle) {
            Weapon w = getWeapon(m_owner.getData().LastStandWeapon);
            if (w != null) {
                w.setAngle(angle);
                return w.pullTrigger(m_owner.getLocation());
            }
            return null;
        }

        /// <summary>
        /// Unlike the other event weapons, this one checks the allow-list and applies its animation
        /// to the owner directly.
        /// </summary>
        public void fireOnTouchdownWeapon() {
            String weaponName = m_owner.getData().OnTouchdownWeapon;
            if (!isWeaponAllowed(weaponName)) return;
            Weapon w = getWeapon(weaponName);
            if (w != null) {
                Vector2 location = m_owner.getLocation();
                String animation = w.pullTrigger(location);
                if (animation != null) {
                    m_owner.setAnimation(animation);
                }
            }
        }
        public String fireLevelUpWeapon(double angle) {
            PlayerUnitData data = m_owner.getData().PlayerUnitData;
            if (data != null) {
                Weapon w = getWeapon(data.OnLevelUpWeapon);
                if (w != null) {
                    w.setAngle(angle);
                    return w.pullTrigger(m_owner.getLocation());
                }
            }
            return null;

        }
        /// <summary>
        /// Pending fires are dropped and the defaults are re-equipped before each weapon gets
        /// onWorldStart; clearing the allow-list afterwards lifts any firing limit.
        /// </summary>
        public void onWorldStart() {
            m_weaponsToFire.Clear();
            equipDefaultWeapons(); //so weapons scale with upgrades.
            
            foreach (Weapon w in m_weapons) {
                w.onWorldStart();
            }
            m_allowedWeapons.Clear();
        }
        public List<Weapon> getWeapons() {
            return m_weapons;
        }
        public void allowWeapons(List<String> weaponNames) {
            m_allowedWeapons.AddList(weaponNames);
        }
        /// <summary>
        /// Removes one occurrence of each name; once the list is empty, every weapon is allowed
        /// again.
        /// </summary>
        public void disallowWeapons(List<String> weaponNames) {
            foreach (String name in weaponNames) {
                m_allowedWeapons.Remove(name);
            }
        }

        /// <summary>
        /// True as soon as any owned weapon has had its trigger held for at least one frame.
        /// </summary>
        public bool isAnyTriggerHeld() {
            foreach (Weapon w in m_weapons) {
                if (w.getFramesTriggerHeldFor() > 0) {
                    return true;
                }
            }
            return false;

        }

        public void setAngle(double angle) {
             foreach (Weapon w in m_weapons) {
                 w.setAngle(angle);
             }
        }
        
        /// <summary>
        /// Disposes every owned weapon; the slot arrays and the list are left as they are.
        /// </summary>
        public void Dispose() {
            foreach (Weapon w in m_weapons) {
                w.Dispose();
            }
        }
    }
}
