/*
 * Runs one unit's weapon through a frame-driven cycle. While the trigger is held, callers invoke
 * pullTrigger, which goes through canFire, charge, fire and postFire. Once per frame update runs,
 * then clears m_pullingTrigger at its end, so a frame with no pullTrigger reads as a release and
 * runs onTriggerRelease. Cooldown, charge and reload are stored as absolute world times and tested
 * with World.isTimePast. Upgrades rewrite per-instance copies of the weapon and projectile data,
 * and resetData restores them. createWeapon picks a subclass by the data's type string, and
 * Dispose is reference-counted through claimOwnership.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units.AI;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Combat {
	/// <summary>
	/// Subclasses must supply Dispose(bool) and may override defaults, init, canFire, fire,
	/// postFire, update and the rate-of-fire queries.
	/// </summary>
	public abstract class Weapon : IDisposable {
		/// <summary>
		/// Because this is a struct, recordThingHit must write a modified copy back into ThingsHit
		/// for the change to stick.
		/// </summary>
		public struct ThingHit {
			public LivingThing Victim { get; set; }

			public float Time { get; set; }
		}

		/// <summary>
		/// fire returns one of these and getFireAnimName turns it into an animation name; the base
		/// fire returns only Normal or Alternate.
		/// </summary>
		protected enum FireResult {
			None,
			Normal,
			Critical,
			Alternate,
			Return,
			Unknown
		}

		/// <summary>
		/// resetData keeps the slot across data reloads, and postFire uses DEFENSE to put the
		/// owner's defense slot on cooldown.
		/// </summary>
		public enum SlotType {
			PRIMARY,
			SECONDARY,
			MOVE,
			DEFENSE,
			CONSUMABLE,
			SPECIAL,
			UNKNOWN,
			NONE,
			MELEE,
			STICK
		}

		/// <summary>
		/// A charge fraction strictly between this value and 1 is the perfect window; with
		/// ChargeTime 2 that runs from 1.7 s into the charge until just before 2 s.
		/// </summary>
		public const float PERFECT_CHARGE_FRACTION = 0.85f;

		/// <summary>
		/// Per-instance copy filled by init through Copy, changed by upgrades and setProperty, and
		/// restored from GameDataManager by resetData.
		/// </summary>
		protected WeaponData m_data;

		protected Unit m_owner;

		protected bool m_pullingTrigger;

		protected float m_cooldownFinishedTime;

		/// <summary>
		/// -1 means unlimited: hasAmmo treats it as available and spendAmmo leaves it unchanged.
		/// </summary>
		protected int m_ammo = -1;

		/// <summary>
		/// One-based index of the next shot in the clip; the clip is empty once it exceeds
		/// ClipSize. With ClipSize 3 it is 4 after three postFire calls. onReloadFinished sets it
		/// back to 1, and clip regen in update lowers it by one per interval.
		/// </summary>
		public int ClipShotNum { get; protected set; }

		/// <summary>
		/// World time of the last clip regen step; update compares it with the regen interval.
		/// </summary>
		protected float LastClipRegenTime { get; set; }

		/// <summary>
		/// World time at which the running reload ends; update calls onReloadFinished once it has
		/// passed.
		/// </summary>
		protected float m_reloadFinishedTime;

		protected float m_reloadStartTime;

		/// <summary>
		/// Set by reload, cleared by onReloadFinished or reloadInstantly; canFire refuses while it
		/// is set.
		/// </summary>
		protected bool m_reloading;

		/// <summary>
		/// World time at which charging reaches full. getFractionCharged derives the fraction from
		/// it, and cancelCharge pushes it ChargeTime into the future.
		/// </summary>
		protected float m_chargeFinishedTime;

		/// <summary>
		/// Charge effect created by charge and advanced by hand to match the charge fraction;
		/// cancelCharge cancels it and clears the reference.
		/// </summary>
		protected Animation m_chargeAnimation;

		protected ProjectileData m_projectileData;

		/// <summary>
		/// True only when init found projectile data. Range queries, getValue and resetData check
		/// it before they read m_projectileData.
		/// </summary>
		protected bool m_validProjectileData;

		/// <summary>
		/// update compares it with the owner's current target when OnlyChargeOnTargetSwitch is set.
		/// </summary>
		protected LivingThing m_lastTarget;

		protected int m_numAttacksOnTarget;

		/// <summary>
		/// Current barrel angle; rotateBarrel turns it toward m_goalAngle, and onOwnerRotate shifts
		/// it with the owner.
		/// </summary>
		protected double m_angle;

		protected double m_goalAngle;

		protected bool m_equipped;

		/// <summary>
		/// Set to the world time in onEquip; update's SwapOnReleasedAndReady check waits until it
		/// has passed.
		/// </summary>
		protected float m_equippedTime;

		protected Map m_map;

		/// <summary>
		/// Cue handles hold AudioManager.NOT_PLAYING_ID when nothing plays, so charge starts each
		/// cue once and cancelCharge knows what to stop.
		/// </summary>
		private int m_chargeSound;

		private int m_chargeFullSound;

		protected int m_fireSound;

		protected bool m_enabled = true;

		/// <summary>
		/// -1 until the first shot; fire sets it to the current frame.
		/// </summary>
		private int m_lastFireFrame = -1;

		private float m_lastFireTime;

		/// <summary>
		/// Number of pullTrigger calls since the last release, so 1 marks the first frame of a
		/// press. onTriggerRelease sets it to 0, and inheritState zeroes it as well.
		/// </summary>
		private int m_framesTriggerHeldFor;

		private float m_lastTimeTriggerPulled;

		private int m_numRapidTriggerPulls;

		/// <summary>
		/// Alternation state for getFireAnimName; null means the next normal shot starts again with
		/// Graphic.
		/// </summary>
		private string m_previousFireAnimName;

		/// <summary>
		/// Set by charge; cancelCharge stops animation and sounds only while it is set.
		/// </summary>
		private bool m_charging;

		/// <summary>
		/// Reused effect objects refreshed on every charging frame rather than allocated each time.
		/// </summary>
		protected EffectData m_chargeSlow;

		protected EffectData m_chargeRotation;

		/// <summary>
		/// Charge fraction recorded at the start of the last fire, before any alternate weapon
		/// takes over.
		/// </summary>
		public float LastFireCharge { get; private set; }

		/// <summary>
		/// Each victim at most once, holding its latest hit time; recordThingHit keeps it that way
		/// and defaults replaces the list.
		/// </summary>
		public List<ThingHit> ThingsHit { get; set; }

		/// <summary>
		/// Starts at 1 in defaults; claimOwnership raises it and Dispose lowers it, disposing only
		/// when it reaches zero.
		/// </summary>
		private int m_refCount;

		/// <summary>
		/// The constructor sets this true after calling defaults, so a new instance counts as
		/// disposed until init runs defaults again and clears it.
		/// </summary>
		public bool IsDisposed { get; private set; }

		protected float m_nextRandomScanTime;

		public ProjectileData ProjectileData {
			get { return m_projectileData; }
		}

		/// <summary>
		/// Data holders are allocated once here; init and resetData fill them through Copy rather
		/// than replacing them. defaults is virtual, so a subclass override runs here before the
		/// subclass constructor body.
		/// </summary>
		public Weapon() {
			m_data = new WeaponData();
			m_projectileData = new ProjectileData();
			m_chargeSlow = new EffectData();
			m_chargeRotation = new EffectData();
			defaults();
			IsDisposed = true;
		}

		/// <summary>
		/// Puts every per-use field back to its starting value; both the constructor and init call
		/// it.
		/// </summary>
		protected virtual void defaults() {
			m_owner = null;
			m_enabled = true;
			m_pullingTrigger = false;
			m_cooldownFinishedTime = 0;
			m_ammo = -1;
			ClipShotNum = 1;
			LastClipRegenTime = 0;
			m_reloadFinishedTime = 0;
			m_reloadStartTime = 0;
			m_reloading = false;
			m_chargeFinishedTime = 0;
			m_chargeAnimation = null;
			m_lastTarget = null;
			m_numAttacksOnTarget = 0;
			m_angle = 0;
			m_goalAngle = 0;
			m_equipped = false;
			m_equippedTime = 0;
			m_map = null;
			m_chargeSound = AudioManager.NOT_PLAYING_ID;
			m_chargeFullSound = AudioManager.NOT_PLAYING_ID;
			m_fireSound = AudioManager.NOT_PLAYING_ID;
			m_lastFireFrame = -1;
			m_lastFireTime = 0;
			m_framesTriggerHeldFor = 0;
			m_lastTimeTriggerPulled = 0;
			m_numRapidTriggerPulls = 0;
			m_previousFireAnimName = null;
			m_charging = false;
			LastFireCharge = 0;
			// A new list drops hit records from any earlier use of this instance.
			ThingsHit = new List<ThingHit>();
			m_validProjectileData = false;
			IsDisposed = false;
			m_refCount = 1;
		}

		/// <summary>
		/// defaults must run first to wipe earlier state, and m_data must be copied before reload
		/// and cancelCharge, which read ReloadTime and ChargeTime from it.
		/// </summary>
		public virtual void init(WeaponData data, Unit owner, Map map) {
			defaults();

			m_data.Copy(data);
			m_map = map;
			m_owner = owner;
			if (m_data.ReloadOnCreation) {
				reload();
			}

			// m_charging is false after defaults, so this only starts the charge timer from zero,
			// optionally with variance.
			cancelCharge();

			// When no projectile data is found, m_validProjectileData stays false and the range
			// and value queries treat the weapon as having no projectile.
			ProjectileData projData = GameDataManager.getProjectileData(data.Projectile);
			if (projData != null) {
				m_validProjectileData = true;
				m_projectileData.Copy(projData);
			}
			double angle = 0;
			if (m_owner != null) {
				angle = m_owner.getAngle();
			}

			m_angle = angle;

			// StartingAmmo of 0 or more overrides MaxAmmo; MaxAmmo 10 with StartingAmmo 3 gives 3,
			// and StartingAmmo -1 gives 10.
			m_ammo = data.MaxAmmo;
			if (m_data.StartingAmmo >= 0) {
				m_ammo = m_data.StartingAmmo;
			}
		}

		public void enable() {
			m_enabled = true;
		}

		public void disable() {
			m_enabled = false;
		}

		public int getFramesTriggerHeldFor() {
			return m_framesTriggerHeldFor;
		}

		public int getNumRapidTriggerPulls() {
			return m_numRapidTriggerPulls;
		}

		/// <summary>
		/// Fires from the owner's location, so m_owner must be set.
		/// </summary>
		public void pullTrigger() {
			pullTrigger(m_owner.getLocation());
		}

		/// <summary>
		/// Called on every frame the trigger is held and returns null on every path here. Setting
		/// m_pullingTrigger first means update will not treat this frame as a release, even when
		/// the rest of the method returns early.
		/// </summary>
		public string pullTrigger(Vector2 spawnLocation) {
			m_pullingTrigger = true;
			m_framesTriggerHeldFor++;

			// Semi-automatic weapons act only on the first frame of a hold; frames 2 and later of
			// the same press return here.
			if (!m_data.FullyAutomatic && m_framesTriggerHeldFor > 1) {
				return null;
			}

			// On a fresh press, zeroing the cooldown finish time lets canFire pass the cooldown
			// check at once.
			if (m_data.TriggerTapIgnoresCooldown && m_framesTriggerHeldFor == 1) {
				m_cooldownFinishedTime = 0;
			}

			m_lastTimeTriggerPulled = World.getElapsedTime();

			if (m_data.TriggerZoom > 0) {
				Camera.requestZoom("WEAPON", m_data.TriggerZoom, 0.5f);
			}

			if (m_data.RootOwnerWhileFiring) {
				// The owner is rooted only when a shot is possible: there is ammo or a clip is
				// already in progress.
				if (hasAmmo() || ClipShotNum > 1) {
					m_owner.Status.disableMoveForDuration(m_data.RootOwnerWhileFiringDuration);
				}
			}

			if (canFire()) {
				// Registers this weapon as trigger-locked on the owner; postFire clears it once
				// the clip is empty.
				if (m_data.LockTriggerForClip) {
					m_owner.TriggerLockedWeapon = this;
				}

				// charge returns true once the fraction reaches MinChargeToFire, or at once when
				// ChargeTime is 0 or less. FireOnRelease weapons skip the shot here and fire in
				// onTriggerRelease.
				if (charge(spawnLocation)) {
					if (m_owner != null) {
						m_owner.onWeaponChargeComplete();
					}
					if (!m_data.FireOnRelease) {
						FireResult firedOne = fire(spawnLocation);
						if (m_owner != null) {
							string animName = getFireAnimName(firedOne);
							Animation anim = m_owner.setAnimation(animName);
							if (anim != null) {
								anim.attachToUnit(m_owner);
							}
						}
						// postFire runs even when fire handed off to an alternate weapon, so this
						// weapon still takes its cooldown and advances its clip.
						postFire();
					}
				}
			}

			return null;
		}

		/// <summary>
		/// A Normal result alternates when AlternateGraphic is set, giving Graphic, then
		/// AlternateGraphic, then Graphic. Without it, the name stays Graphic after the first shot.
		/// Critical uses the critical weapon's graphic, and any other result resets the name to
		/// null, so the next normal shot starts again at Graphic.
		/// </summary>
		private string getFireAnimName(FireResult result) {
			if (result == FireResult.Normal) {
				if (m_previousFireAnimName == null) {
					m_previousFireAnimName = m_data.Graphic;
				}
				else if (m_data.AlternateGraphic != null) {

					if (m_previousFireAnimName == m_data.Graphic) {
						m_previousFireAnimName = m_data.AlternateGraphic;
					}
					else {
						m_previousFireAnimName = m_data.Graphic;
					}
				}
			}
			else if (result == FireResult.Critical) {
				m_previousFireAnimName = m_owner.getWeapon(m_data.CriticalFireWeapon).getData().Graphic;
			}
			else {
				m_previousFireAnimName = null;
			}
			return m_previousFireAnimName;
		}

		/// <summary>
		/// Checks run in this order. The no-ammo, reloading and empty-clip refusals play
		/// NoAmmoSound only on the first frame of a press by a player-controlled owner, so holding
		/// the trigger does not repeat the cue.
		/// </summary>
		protected virtual bool canFire() {
			if (!m_enabled) {
				return false;
			}
			// A clip already in progress (ClipShotNum above 1) may keep firing without ammo,
			// because fire spends ammo only on the first shot of a clip.
			if (!hasAmmo() && ClipShotNum <= 1) {
				if (m_owner != null && m_owner.isPlayerControlled()) {
					if (m_framesTriggerHeldFor == 1) {
						AudioManager.PlayCue3D(m_data.NoAmmoSound, getOwner());
					}
				}
				return false;
			}
			if (m_owner != null) {
				if (m_owner.InBottomlessPit) {
					return false;
				}

				if (m_data.RequiresDamaged) {
					// A health fraction of 1 means full health, so RequiresDamaged weapons refuse
					// then.
					if (m_owner.getHealthFraction() >= 1f) {
						return false;
					}
				}

				if (m_data.RequiresAlive) {
					if (m_owner.isDead()) {
						return false;
					}
				}
			}
			if (!World.isTimePast(m_cooldownFinishedTime)) {
				return false;
			}
			if (isReloading()) {
				if (m_owner != null && m_owner.isPlayerControlled()) {
					if (m_framesTriggerHeldFor == 1) {
						AudioManager.PlayCue3D(m_data.NoAmmoSound, getOwner());
					}
				}
				return false;
			}

			if (m_data.ClipSize > 0 && isClipEmpty()) {
				if (m_owner != null && m_owner.isPlayerControlled()) {
					if (m_framesTriggerHeldFor == 1) {
						AudioManager.PlayCue3D(m_data.NoAmmoSound, getOwner());
					}
				}
				return false;
			}
			// When SpawnCap is positive, firing is refused once the number of active units of the
			// impact or detonate spawn type reaches it; with cap 3 and three active, canFire
			// returns false.
			if (m_projectileData != null) {
				if (m_projectileData.SpawnCap > 0) {
					if (m_projectileData.SpawnOnImpact != null) {
						if (UnitManager.getNumActive(m_projectileData.SpawnOnImpact) >= m_projectileData.SpawnCap) {
							return false;
						}
					}
					if (m_projectileData.SpawnOnDetonate != null) {
						if (UnitManager.getNumActive(m_projectileData.SpawnOnDetonate) >= m_projectileData.SpawnCap) {
							return false;
						}
					}
				}
			}
			return true;
		}

		public bool hasAmmo() {
			if (m_ammo == -1 || m_ammo > 0) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unlimited ammo (-1) is left alone. Otherwise num is subtracted only from a positive
		/// count and the result is clamped to 0 through MaxAmmo, so ammo 2 minus 5 gives 0. The
		/// out-of-ammo script event is raised whenever the clamped count is 0.
		/// </summary>
		protected void spendAmmo(int num) {
			if (m_ammo == -1) {
				//Infinite
				return;
			}
			if (m_ammo > 0) {
				m_ammo = m_ammo - num;
			}
			m_ammo = Functions.clamp(m_ammo, 0, m_data.MaxAmmo);
			if (m_owner.isPlayerControlled()) {
				// The thought bubble is queued as a delayed game event, and ammoThoughtBubble
				// reads m_ammo when it runs.
				World.addDelayedGameEvent(1, ammoThoughtBubble);
			}
			if (m_ammo == 0) {
				ScriptManager.onOutOfAmmo(getName());
			}
		}

		private void ammoThoughtBubble() {
			m_owner.ThoughtBubble.lowPriority(m_data.AmmoIcon, m_ammo + " " + GameDataManager.getDisplayName("LivesLeft"), 0.8f);
		}

		public int getAmmo() {
			return m_ammo;
		}

		public bool isAmmoFull() {
			if (m_ammo == m_data.MaxAmmo) {
				return true;
			}
			return false;
		}

		public float getLastFireTime() {
			return m_lastFireTime;
		}

		public int getLastFireFrame() {
			return m_lastFireFrame;
		}

		/// <summary>
		/// True when the hold count covers every frame since the last shot. A shot on frame 100 and
		/// a 12-frame hold at frame 110 gives true; a release and a re-press held 3 frames gives
		/// false.
		/// </summary>
		public bool wasTriggerHeldContinuously() {
			if (m_framesTriggerHeldFor >= (World.getFrame() - m_lastFireFrame)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// The critical weapon is tried first, only at full charge and on a random roll or the
		/// guarantee option. The stationary weapon is tried next, only when the owner has zero
		/// velocity and both its current and previous speed are under half its maximum. The chosen
		/// weapon copies timing and angle through inheritState and fires through its own
		/// pullTrigger, which runs its own canFire. Returns null when neither applies.
		/// </summary>
		protected virtual Weapon checkAlternateWeapon(Vector2 spawnLocation) {
			Weapon critWeapon = m_owner.getWeapon(m_data.CriticalFireWeapon);
			if (critWeapon != null) {
				if (getFractionCharged() >= 1) {
					if (RandomMath.RandomChance(getCriticalFireChance()) || ConfigOptions.GuranteeCrit.Value) {
						critWeapon.inheritState(this);
						critWeapon.pullTrigger(spawnLocation);
						return critWeapon;
					}
				}
			}
			Weapon replacementWeapon = m_owner.getWeapon(m_data.StationaryWeapon);
			if (replacementWeapon != null) {
				if (m_owner.getVelocity() == Vector2.Zero && m_owner.getSpeed() < m_owner.getMaxSpeed() * 0.5f && m_owner.PreviousSpeedFraction < 0.5f) {
					replacementWeapon.inheritState(this);
					replacementWeapon.pullTrigger(spawnLocation);
					return replacementWeapon;
				}
			}
			return null;
		}
		protected virtual FireResult fire(Vector2 spawnLocation) {
			// Frame, time and charge are recorded before the alternate check, so inheritState
			// hands the current values to any weapon that takes over.
			m_lastFireFrame = World.getFrame();
			m_lastFireTime = World.getElapsedTime();
			LastFireCharge = getFractionCharged();

			// When an alternate weapon fires, this weapon skips its own self effects, effects and
			// ammo spending.
			if (checkAlternateWeapon(spawnLocation) != null)
				return FireResult.Alternate;

			applySelfEffects();

			// The same strict window as isInPerfectChargeWindow; a full charge of exactly 1 does
			// not count as a power shot.
			if (m_data.PerfectChargeBonus > 0 &&
				LastFireCharge > PERFECT_CHARGE_FRACTION &&
				LastFireCharge < 1) {
				UnitThoughtBubble.StatusFx fx = m_owner.ThoughtBubble.queue(m_owner.getData().PowerShotIcon, GameDataManager.getDisplayName("Power Shot!"), 1f);
				if (fx != null) {
					fx.TextColor = new Color(255, 138, 0);
					fx.TextOutlineColor = Color.White;
				}
				Camera.showImpactTexture(new Color(0, 255, 234), 0.25f);
				AudioManager.PlayCue3D("CriticalFire", m_owner);
			}

			Vector2 fireLocation = spawnLocation;
			// Moves the effect origin FireFxShift along the barrel angle.
			if (m_data.FireFxShift != 0) {
				fireLocation = Functions.shift(fireLocation, m_angle, m_data.FireFxShift);
			}

			AnimationManager.create(m_data.FireGraphic, m_owner, fireLocation, m_angle);
			AnimationManager.create(m_data.FireFxB, m_owner, fireLocation, m_angle);
			if (m_data.FireZoom > 0) {
				// The zoom is held for slightly longer than one cooldown.
				Camera.requestZoom("WEAPON", m_data.FireZoom, m_data.Cooldown + 0.05f);
			}
			if (m_data.UnhingeCameraDuration > 0) {
				// Camera tracking is turned off here; update turns it back on once
				// UnhingeCameraDuration has passed since this shot.
				Camera.TrackPlayers = false;
			}
			// Ammo is spent only on the first shot of a clip; with ClipSize 3 and no regen, one
			// ammo covers three shots.
			if (ClipShotNum == 1) {
				spendAmmo(1);
				AnimationManager.create(m_data.ClipStartFx, m_owner, m_owner.getLocation(), m_angle);
				AudioManager.PlayCue3D(m_data.ClipStartSound, getOwner());
			}
			// With StopFireSoundOnRelease, a playing fire cue is kept rather than restarted and is
			// stopped on release or when the clip empties. Otherwise each shot starts a new cue
			// and the handle is overwritten.
			if (!m_data.StopFireSoundOnRelease || m_fireSound == AudioManager.NOT_PLAYING_ID) {
				m_fireSound = AudioManager.PlayCue3D(m_data.FireSound, getOwner());
			}
			AudioManager.PlayCue3D(m_data.FireSound2, getOwner());
			if (m_data.DestroyUser) {
				m_owner.suicide();
			}

			if (m_data.ChargeOwnerTime > 0) {
				m_owner.charge(m_data.ChargeOwnerTime);
			}

			if (ConfigOptions.UseMouse.Value && m_data.CancelMovement) {
				m_owner.stopMoving();
			}

			return FireResult.Normal;
		}

		private void onCriticalFire(Vector2 spawnLocation) {
			TextAnimation text = AnimationManager.createTextAnimation(spawnLocation);
			text.setAngle(Math.PI * 1.5);
			text.setDuration(0.75f);
			text.setText(GameDataManager.getDisplayName("Critical!"));
			text.setFont(GUI.Fonts.DAMAGE_TEXT);
			text.setColor(Color.Black);
			text.setOutlineColor(Color.Red);
			text.setFadeOutDuration(0.25f);
			AudioManager.PlayCue3D("CriticalFire", getOwner());
		}

		/// <summary>
		/// Treats the modifier as a number of independent rolls: 1 - (1 - p)^m. With p 0.2 and m 2
		/// this gives 1 - 0.64 = 0.36, and with m 1 it stays 0.2.
		/// </summary>
		private float getCriticalFireChance() {
			float result = 1.0f - m_data.CriticalFireChance;
			result = (float)Math.Pow(result, m_owner.getCriticalFireChanceModifier());
			return 1.0f - result;
		}

		/// <summary>
		/// One AllEffectsProcChance roll gates all effects, then each active effect makes its own
		/// ProcChance roll. The forces below apply on every call.
		/// </summary>
		protected void applySelfEffects() {
			if (RandomMath.RandomChance(m_data.AllEffectsProcChance)) {
				foreach (EffectData effect in m_data.m_effects) {
					if (effect.Active) {
						if (RandomMath.RandomChance(effect.ProcChance)) {
							m_owner.Status.addSelfEffect(effect);
						}
					}
				}
			}
			m_owner.applyForce(m_owner.getAngle(), m_data.SelfVelocity, m_data.SelfAcceleration);
			m_owner.applyUpwardForce(m_data.SelfUpwardVelocity);
			// When there is no target, or the target lies beyond getMaxRange, an extra forward
			// push is applied. Squared distances are compared, so with a max range of 10 a squared
			// distance of 150 is greater than 100 and triggers the push.
			if (m_data.OutOfRangeSelfVelocity > 0) {
				//Target not in weapon range.
				Thing target = m_owner.getTargetThing();
				if (target == null) {
					m_owner.applyForce(m_owner.getAngle(), m_data.OutOfRangeSelfVelocity, 0);
				}
				else if (Functions.distanceSqrd(m_owner, target) > Functions.sqr(getMaxRange())) {
					m_owner.applyForce(m_owner.getAngle(), m_data.OutOfRangeSelfVelocity, 0);
				}
			}

			if (m_data.GuaranteeNextProjectileCrit) {
				m_owner.GuaranteeNextProjectileCrit = true;
			}
		}

		/// <summary>
		/// Zeroing the hold count makes the following pullTrigger count its first frame as 1, so it
		/// passes the semi-automatic and first-press checks.
		/// </summary>
		public void inheritState(Weapon weapon) {
			m_framesTriggerHeldFor = 0;
			m_lastFireTime = weapon.getLastFireTime();
			m_lastFireFrame = weapon.getLastFireFrame();
			m_angle = weapon.getAngle();
		}

		/// <summary>
		/// Can only extend the cooldown. With the finish at 5, now 3 and duration 1, max(5, 4)
		/// keeps 5.
		/// </summary>
		public void forceCooldown(float duration) {
			if (m_data.IgnoreForceCooldown) {
				return;
			}
			m_cooldownFinishedTime = Math.Max(m_cooldownFinishedTime, World.getElapsedTime() + duration);
		}

		/// <summary>
		/// Adds to the stored finish time even if it lies in the past; with the finish at 1, now 3
		/// and an add of 1, the result is 2, which is already past.
		/// </summary>
		public void forceCooldownAdd(float duration) {
			if (m_data.IgnoreForceCooldown) {
				return;
			}
			m_cooldownFinishedTime += duration;
		}

		/// <summary>
		/// Starts the cooldown and advances the clip. An emptied clip either reloads or is left to
		/// clip regen. Then the charge is dropped, any swap-on-fire runs, and progress is recorded.
		/// </summary>
		protected virtual void postFire() {
			if (m_data.ArsenalCooldown > 0) {
				m_owner.arsenalCooldown(m_data.ArsenalCooldown);
			}
			if (m_data.ApplyCooldownToDefenseSlot) {
				m_owner.arsenalCooldown(m_data.Cooldown, SlotType.DEFENSE);
			}
			cooldown();
			ClipShotNum++;
			if (m_data.LockTriggerForClip && isClipEmpty()) {
				m_owner.TriggerLockedWeapon = null;
			}
			if (isClipEmpty()) {
				// A positive ClipRegenInterval means update refills the clip one shot at a time
				// instead of a full reload.
				if (m_data.ClipRegenInterval <= 0) {
					reload();
				}
				if (m_owner != null) {
					if (m_data.UseReloadGraphic) {
						m_owner.setAnimation(m_data.ReloadGraphic);
					}
					AnimationManager.create(m_data.ReloadFx, m_owner, m_owner.getLocation(), m_angle);
					if (m_data.ClipSize > 1 && m_owner.isPlayerControlled()) {
                        UnitThoughtBubble.StatusFx fx = m_owner.ThoughtBubble.lowPriority(m_owner.getData().ReloadingIcon, GameDataManager.getDisplayName("Reloading"), 1f);
                        if (fx != null) {
                            fx.TextColor = new Color(288, 0, 0);
                            fx.TextOutlineColor = Color.White;
                        }
					}
					m_owner.Status.disableAttackForDuration(m_data.DisableAttackForDuration);
					m_owner.Status.disableForDuration(m_data.DisableOwnerForDuration);
					if (m_data.StopFireSoundOnRelease) {
						AudioManager.StopCue(m_fireSound);
						m_fireSound = AudioManager.NOT_PLAYING_ID;
					}
					AudioManager.PlayCue(m_data.ReloadSound);
				}
				if (m_data.ClearTargetForDuration > 0f) {
					TargetAI ai = m_owner.AI.getTargetAI();
					if (ai != null) {
						ai.clearTarget();
						ai.disableForDuration(m_data.ClearTargetForDuration);
					}
				}
			}
			// OnlyChargeOnTargetSwitch and OnlyChargeOnce keep the built-up charge across shots.
			if (!m_data.OnlyChargeOnTargetSwitch && !m_data.OnlyChargeOnce) {
				cancelCharge();
			}

			if (m_data.SwapOnFire != null) {
				m_owner.swapWeapon(this, m_data.SwapOnFire);
			}

			if (m_owner != null) {
				string name = getName();
				ProgressManager.setFlag(ProgressManager.FlagSet.WEAPONS_FIRED, name);
				ScriptManager.onWeaponFired(name);
			}

			m_owner.setIdleAnimation(m_data.IdleGraphic);
		}

		/// <summary>
		/// Runs once per frame after any pullTrigger calls. It clears m_pullingTrigger at the end,
		/// so the next frame's trigger state comes only from new pullTrigger calls.
		/// </summary>
		public virtual void update(float ticksPerSecond) {
			// At full charge the trigger is treated as released, so a FireOnRelease weapon fires
			// by itself.
			if (m_data.ForceMaxChargeRelease && getFractionCharged() >= 1f) {
				m_pullingTrigger = false;
			}

			if (!m_pullingTrigger) {
				// onTriggerRelease zeroes the hold count, so a release is handled only once.
				if (m_framesTriggerHeldFor > 0) {
					onTriggerRelease();
				}
				if (isEquipped()) {
					if (m_data.SwapOnReleasedAndReady != null) {
						if (World.isTimePast(m_equippedTime)) {		//The current weapon is truly equipped, not just substituted.
							if (World.isTimePast(m_cooldownFinishedTime)) {
								if (!m_owner.isAnyTriggerHeld()) {
									if (m_owner.canAttack()) {
										m_owner.swapWeapon(this, m_data.SwapOnReleasedAndReady);
									}
								}
							}
						}
					}
				}
			}

			// The charge is dropped when the trigger is up, during a reload, or during cooldown
			// unless OnlyChargeOnce is set; with OnlyChargeOnTargetSwitch it is dropped only when
			// the target has changed.
			if (!m_pullingTrigger || isReloading() || (!World.isTimePast(m_cooldownFinishedTime) && !m_data.OnlyChargeOnce)) {
				if (m_data.OnlyChargeOnTargetSwitch) {
					if (m_lastTarget != m_owner.getTargetThing()) {
						cancelCharge();
					}
				}
				else {
					cancelCharge();
				}
			}
			// Restores one clip shot per interval, using the released interval when one is set and
			// the trigger is up. With interval 0.5, ClipShotNum 3 and the last regen at 10, it
			// drops to 2 at 10.5 and to 1 at 11.0. LastClipRegenTime is only set here, so the
			// first step after a pause can come immediately.
			if (m_data.ClipRegenInterval > 0) {
				float value = m_data.ClipRegenInterval;
				if (!m_pullingTrigger) {
					if (m_data.ClipRegenIntervalReleased > 0) {
						value = m_data.ClipRegenIntervalReleased;
					}
				}
				if (ClipShotNum > 1) {
					if(World.isTimePast(LastClipRegenTime + value)) {
						LastClipRegenTime = World.getElapsedTime();
						ClipShotNum--;
					}
				}
			}
			if (isReloading()) {
				if (World.isTimePast(m_reloadFinishedTime)) {
					onReloadFinished();
				}
			}
			else {
				// With ReloadOnRelease, a partly used clip starts reloading as soon as the trigger
				// is up.
				if (m_data.ReloadOnRelease) {
					if (!m_pullingTrigger) {
						if (ClipShotNum > 1) {
							reload();
						}
					}
				}
			}
			// The camera is sent back to the owner only once the unhinge time has passed since the
			// last shot and the player allows input.
			if (m_data.UnhingeCameraDuration > 0f && !Camera.TrackPlayers) {
				if (World.isTimePast(m_lastFireTime + m_data.UnhingeCameraDuration)) {
					if (m_owner.getPlayer().AllowInput) {
						Camera.moveToOverDuration(m_owner, 0.4f);
					}
				}
			}
			m_pullingTrigger = false;
		}

		/// <summary>
		/// Turns the barrel first, then handles ChainOnHold. Once ChainDelay has passed since the
		/// last shot, a trigger held continuously since that shot swaps to the chained weapon.
		/// </summary>
		public void preAttackUpdate(float ticksPerSecond) {
			rotateBarrel(ticksPerSecond);
			if (m_data.ChainOnHold != null) {
				if (World.isTimePast(m_lastFireTime + m_data.ChainDelay)) {
					//Fire delay is expired.
					if (wasTriggerHeldContinuously()) {
						//Player did not release the trigger after last fire.
						m_owner.swapWeapon(this, m_data.ChainOnHold);
					}
					else if (m_framesTriggerHeldFor >= 14) {
						if (m_data.m_name == "Spear") {
							//Special case for spear. Need to stop attacking spear when attack is being released.
							m_owner.swapWeapon(this, m_data.ChainOnHold);
						}
					}
				}
			}
		}

		/// <summary>
		/// The charge fraction must be read for FireOnRelease before cancelCharge further down
		/// restarts the timer. The shot then needs canFire to pass and the fraction to reach
		/// MinChargeToFire.
		/// </summary>
		private void onTriggerRelease() {
			if (m_data.FireOnRelease) {
				if (canFire()) {
					if (getFractionCharged() >= m_data.MinChargeToFire) {
						FireResult result = fire(m_owner.getFireLocation(this));
						if (result == FireResult.Critical) {
							Weapon weapon = m_owner.getWeapon(m_data.CriticalFireWeapon);
							m_owner.setAnimation(weapon.getData().Graphic);
						}
						else {
							m_owner.setAnimation(m_data.Graphic);
						}
						postFire();
					}
				}
			}
			if (m_owner.getAnimationName() == m_data.Graphic) {
				m_owner.stopLoopingAnimation();
			}
			if (m_data.SwapOnRelease != null) {
				m_owner.swapWeapon(this, m_data.SwapOnRelease);
			}
			m_owner.setAnimation(m_data.TriggerReleaseGraphic);
			m_framesTriggerHeldFor = 0;
			cancelCharge();
			if (m_data.StopFireSoundOnRelease) {
				AudioManager.StopCue(m_fireSound);
				m_fireSound = AudioManager.NOT_PLAYING_ID;
			}
		}

		/// <summary>
		/// Keeps the barrel's angle relative to the owner when the owner turns.
		/// </summary>
		public void onOwnerRotate(double amount) {
			m_angle += amount;
		}

		/// <summary>
		/// Does nothing when RotationSpeed is 0 or less, so FixedBarrel snapping needs a positive
		/// speed. Otherwise the goal is the target, or the owner's facing for ReturnToNeutral. The
		/// barrel turns at most RotationSpeed times ticksPerSecond per call and snaps onto the goal
		/// once it is within one step.
		/// </summary>
		private void rotateBarrel(float ticksPerSecond) {
			if (m_data.RotationSpeed <= 0) {
				return;
			}
			if (m_data.FixedBarrel) {
				m_angle = m_owner.getAngle();
				return;
			}
			if (!m_owner.isMoving() || m_owner.AI.canAttackWhileMoving()) {
				LivingThing target = m_owner.getTargetThing();
				if (target != null || m_data.ReturnToNeutral) {
					if (target != null) {
						m_goalAngle = Functions.getAngle(m_owner, target);
					}
					else if (m_data.ReturnToNeutral) {
						m_goalAngle = m_owner.getAngle();
					}
					double max = Double.MaxValue;
					double min = Double.MinValue;
					// A goal outside the arc of the owner's facing plus or minus half
					// BarrelArcLimit is moved to the nearer edge of that arc.
					if (m_data.BarrelArcLimit < 2 * Math.PI) {
						double halfArc = m_data.BarrelArcLimit / 2;
						min = Functions.clampAngle(m_owner.getAngle() - halfArc);
						max = Functions.clampAngle(m_owner.getAngle() + halfArc);
						if (!Functions.isAngleBetween(max, min, m_goalAngle)) {
							double distanceFromMax = Functions.arcDistance(m_goalAngle, max);
							double distanceFromMin = Functions.arcDistance(m_goalAngle, min);
							if (distanceFromMax < distanceFromMin) {
								m_goalAngle = max;
							}
							else {
								m_goalAngle = min;
							}
						}
					}
					double increment = ticksPerSecond * m_data.RotationSpeed;
					if (Functions.arcDistance(m_angle, m_goalAngle) > increment) {
						double diff = m_goalAngle - m_angle;
						// A raw difference under pi means turn straight toward the goal; otherwise
						// turn the other way across the wrap. From 0.1 to 6.0 the difference is
						// 5.9, so the angle decreases through 0.
						if (Math.Abs(diff) < Math.PI) {
							if (diff > 0) {
								m_angle += increment;
							}
							else {
								m_angle -= increment;
							}
						}
						else {
							if (diff < 0) {
								m_angle += increment;
							}
							else {
								m_angle -= increment;
							}
						}
					}
					else {
						m_angle = m_goalAngle;
					}
				}
			}
		}

		/// <summary>
		/// Barrels that are not fixed always count as aligned. A fixed barrel needs the target
		/// within half the spread plus a small tolerance, so with Spread 0.2 that is within about
		/// 0.1 radians.
		/// </summary>
		protected bool isBarrelAligned(LivingThing target) {
			if (!m_data.FixedBarrel) {
                return true;
            }

			double angle = Functions.getAngle(m_owner, target);
			if (Functions.arcDistance(m_angle, angle) < m_data.Spread / 2 + 0.0001f) {
                return true;
            }
			return false;
		}

		/// <summary>
		/// Runs on each held frame from pullTrigger. It drives the charge animation, sounds, zoom,
		/// slow and aim UI from the charge fraction and returns whether the fraction has reached
		/// MinChargeToFire. With ChargeTime 1 and MinChargeToFire 0.5, it returns false for the
		/// first half second of a hold.
		/// </summary>
		protected bool charge(Vector2 spawnLocation) {
			if (m_data.ChargeTime <= 0) {
				return true;
			}
			float fraction = getFractionCharged();
			if (m_chargeAnimation != null) {
				if (fraction < 1) {
					m_chargeAnimation.advanceToFraction(fraction);
				}
                else if (m_data.ChargeDamageMultiplier > 0) {
                    m_chargeAnimation.advanceFrame();
                    if (m_chargeAnimation.isFinished()) {
                        m_chargeAnimation.rewindFrames(20);
                    }
                }
			}
			
			// The charge cue starts once per charge and the full cue starts once at full;
			// cancelCharge stops both and resets their handles.
			if (fraction < 1) {
				if (m_chargeSound == AudioManager.NOT_PLAYING_ID) {
					m_chargeSound = AudioManager.PlayCue3D(m_data.ChargeSound, getOwner());
				}
				// Unlike the cues above, the perfect-window cue and flash play on every frame
				// inside the window.
				if (fraction > PERFECT_CHARGE_FRACTION && m_data.PerfectChargeBonus > 0f) {
					AudioManager.PlayCue3D("WeaponChargeFull", getOwner());
					m_owner.flashForDuration(Color.White, 5, 0.02f);
					InGameUI.getPlayerUI(ProfileManager.PlayerIndex).flashTargetIndicator();
				}
				if (m_data.ChargeFullSound != null) {
					if (m_data.ChargeFullSound.Equals("HammerFull")) {
						if (getFractionCharged() > 0.9f) {
							AudioManager.PlaySingleInstance("HammerFullStart");
						}
					}
				}
			}			
			else {
				if (m_chargeFullSound == AudioManager.NOT_PLAYING_ID) {
					m_chargeFullSound = AudioManager.PlayCue3D(m_data.ChargeFullSound, getOwner());
				}
			}
			if (fraction > 0.0001f) {
				if (fraction < 1) {
					m_owner.setAnimation(m_data.ChargeGraphic);
				}
				if (m_data.ChargeZoom > 0) {
					// The zoom is interpolated from 1 toward ChargeZoom; with ChargeZoom 2 and
					// fraction 0.5 it requests 1.5.
					float zoom = MathHelper.Lerp(1, m_data.ChargeZoom, fraction);
					Camera.requestZoom("WEAPON", zoom, 0.1f);
				}
				if(m_data.ChargeSlow > 0) {
					m_chargeSlow.m_name = "chargeSlow";
					m_chargeSlow.m_type = EffectData.EffectType.SPEED;
					m_chargeSlow.Modifier = m_data.ChargeSlow;
					// The short duration is renewed every charging frame, so the slow ends soon
					// after charging stops.
					m_chargeSlow.Duration = 0.03f;
					m_owner.Status.addEffect(m_chargeSlow);
				}
				if (m_data.ChargeRotation > 0) {
					m_chargeRotation.m_name = "chargeRotation";
					m_chargeRotation.m_type = EffectData.EffectType.ROTATION;
					m_chargeRotation.Modifier = m_data.ChargeRotation;
					m_chargeRotation.Duration = 0.03f;
					m_owner.Status.addEffect(m_chargeRotation);
				}
				if (m_data.ShowAimLines) {
					InGameUI.getPlayerUI(m_owner.getPlayer().Index).showAimLines(this);
				}
				if (m_owner.isPlayerControlled()) {
					if (m_projectileData.m_type == ProjectileData.ProjectileType.LOB) {
						InGameUI.getPlayerUI(m_owner.getPlayer().Index).showTargetReticle(this);
					}
				}
			}
			updateRumble();
			// The charge animation is created lazily and only while charging is still in progress;
			// requireManualAdvancement lets the fraction drive its frames.
			if (!World.isTimePast(m_chargeFinishedTime) && m_data.ChargeFx != null && m_chargeAnimation == null) {
				m_chargeAnimation = AnimationManager.create(m_data.ChargeFx, m_owner, 0);
				m_chargeAnimation.setAttachOffset(m_data.FireOffsetX, m_data.FireOffsetY);
				m_chargeAnimation.requireManualAdvancement();
			}
			m_charging = true;

			if (fraction >= m_data.MinChargeToFire) {
				return true;
			}

			return false;
		}

		public bool isInPerfectChargeWindow() {
			if (m_data.PerfectChargeBonus > 0) {
				float fraction = getFractionCharged();
				if (fraction > PERFECT_CHARGE_FRACTION && fraction < 1) {
					return true;
				}
			}
			return false;
		}

		private void chargeStart() {
			
		}

		/// <summary>
		/// Scales rumble by progress beyond MinChargeToFire. With ChargeTime 2 and MinChargeToFire
		/// 0.5, full charge is 1 s past the minimum; at fraction 0.75 the time beyond the minimum
		/// is 1.5 - 1 = 0.5 s, giving half of RumbleIntensity. Below the minimum the value is
		/// negative and no rumble is requested.
		/// </summary>
		private void updateRumble() {
			Player player = m_owner.getPlayer();
			if (player != null) {
				float secsToFire = m_data.ChargeTime * (1 - m_data.MinChargeToFire);
				float timeBeingCharged = getFractionCharged() * m_data.ChargeTime - m_data.MinChargeToFire * m_data.ChargeTime;
				float fractionCharged = timeBeingCharged / secsToFire;
				if (fractionCharged > 0) {
					player.requestRumble(fractionCharged * m_data.RumbleIntensity);
				}
			}
		}

		/// <summary>
		/// Returns 1 minus the remaining charge time over ChargeTime, clamped to 0 through 1. With
		/// ChargeTime 2, the finish at 10 and now 9.5, that is 1 - 0.25 = 0.75. A ChargeTime of 0
		/// counts as fully charged.
		/// </summary>
		public float getFractionCharged() {
			if (m_data.ChargeTime == 0) {
				return 1f;
			}
			return MathHelper.Clamp(1 - (m_chargeFinishedTime - World.getElapsedTime()) / m_data.ChargeTime, 0f, 1f);
		}

		/// <summary>
		/// The 0.01 offset puts the fraction slightly above the request. With ChargeTime 2,
		/// fraction 0.5 and now 10, the finish becomes 10.99 and the fraction reads about 0.505.
		/// </summary>
		public void overrideCharge(float fraction) {
			m_chargeFinishedTime = World.getElapsedTime() + ((m_data.ChargeTime * (1 - fraction)) - 0.01f);
		}

		public void clearUpgrades() {
			resetData();
		}

		/// <summary>
		/// Reloads the base data by name, discarding upgrades and setProperty changes, while
		/// keeping the slot type. The projectile data is reloaded too when it was valid.
		/// </summary>
		private void resetData() {
			SlotType slot = m_data.SlotType;
			m_data.Copy(GameDataManager.getWeaponData(m_data.m_name));
			m_data.SlotType = slot;
			if (m_validProjectileData) {
				ProjectileData projData = GameDataManager.getProjectileData(m_projectileData.m_name);
				m_projectileData.Copy(projData);
			}
		}

		/// <summary>
		/// Applies each upgrade whose rank counter is above zero once, whatever the count, then
		/// fills ammo to the possibly changed MaxAmmo.
		/// </summary>
		public void rebuildUpgrades() {
			clearUpgrades();
			foreach (UpgradeData upgrade in m_data.getAllUpgrades()) {
				if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, upgrade.m_name) > 0) {
					applyUpgrade(upgrade.m_name);
				}
			}
			m_ammo = m_data.MaxAmmo;
			m_previousFireAnimName = null;
		}

		/// <summary>
		/// Returns the cost from applyUpgrade(UpgradeData), or 0 when no upgrade has that name.
		/// </summary>
		public virtual int applyUpgrade(string name) {
			foreach (UpgradeData data in m_data.m_upgrades) {
				if (data.m_name == name) {
					return applyUpgrade(data);
				}
			}
			return 0;
		}

		/// <summary>
		/// Sets a WeaponData property by name through reflection. Case-insensitive "true" and
		/// "false" become booleans; any other value is passed as a string, so the property must
		/// accept a string. An unknown name is ignored.
		/// </summary>
		public void setProperty(string name, string value) {
			PropertyInfo prop = m_data.GetType().GetProperty(name);
			if (prop != null) {
				if (value != null && value.Equals("true", StringComparison.OrdinalIgnoreCase)) {
					prop.SetValue(m_data, true, null);
				}
				else if (value != null && value.Equals("false", StringComparison.OrdinalIgnoreCase)) {
					prop.SetValue(m_data, false, null);
				}
				else {
					prop.SetValue(m_data, value, null);
				}
			}
			m_previousFireAnimName = null;
		}

		/// <summary>
		/// Applies only the first rank's changes, in their listed order, and returns that rank's
		/// cost. An EFFECT change sets the effect name that later Duration and MODIFIER changes in
		/// the same rank act on, so those must come after it. Unknown change types throw
		/// ApplicationException.
		/// </summary>
		public int applyUpgrade(UpgradeData data) {
			UpgradeData.Rank rank = data.m_ranks[0];
			string effectName = null;
			foreach (UpgradeData.Rank.Change change in rank.m_changes) {
				switch (change.m_type) {
					case AttributeType.Damage:
						m_projectileData.Damage = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.Damage, change);
						break;
					case AttributeType.DamageLow:
						m_projectileData.DamageLow = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.DamageLow, change);
						break;
					case AttributeType.DamageHigh:
						m_projectileData.DamageHigh = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.DamageHigh, change);
						break;
					case AttributeType.DamageFalloff:
						m_projectileData.DamageFalloff = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.DamageFalloff, change);
						break;
					case AttributeType.Cooldown:
						m_data.Cooldown = UpgradeData.Rank.Change.applyUpgrade(m_data.Cooldown, change);
						break;
					case AttributeType.ArsenalCooldown:
						m_data.ArsenalCooldown = UpgradeData.Rank.Change.applyUpgrade(m_data.ArsenalCooldown, change);
						break;
					case AttributeType.ClipSize:
						m_data.ClipSize = UpgradeData.Rank.Change.applyUpgrade(m_data.ClipSize, change);
						break;
					case AttributeType.ClipRegenInterval:
						m_data.ClipRegenInterval = UpgradeData.Rank.Change.applyUpgrade(m_data.ClipRegenInterval, change);
						break;
					case AttributeType.ClipRegenIntervalReleased:
						m_data.ClipRegenIntervalReleased = UpgradeData.Rank.Change.applyUpgrade(m_data.ClipRegenIntervalReleased, change);
						break;
					case AttributeType.ReloadTime:						
						m_data.ReloadTime = UpgradeData.Rank.Change.applyUpgrade(m_data.ReloadTime, change);
						break;
					case AttributeType.ChargeTime:
						m_data.ChargeTime = UpgradeData.Rank.Change.applyUpgrade(m_data.ChargeTime, change);
						break;
					case AttributeType.DamageRadius:
						m_projectileData.DamageRadius = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.DamageRadius, change);
						break;
					case AttributeType.CriticalHitChance:
						m_projectileData.CriticalHitChance = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.CriticalHitChance, change);
						break;
					case AttributeType.CriticalHitMultiplier:
						m_projectileData.CriticalHitMultiplier = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.CriticalHitMultiplier, change);
						break;
					case AttributeType.CriticalFireChance:
						m_data.CriticalFireChance = UpgradeData.Rank.Change.applyUpgrade(m_data.CriticalFireChance, change);
						break;
					case AttributeType.Range:
						m_projectileData.Range = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.Range, change);
						break;
					case AttributeType.WeaponRange:
						m_data.WeaponRange = UpgradeData.Rank.Change.applyUpgrade(m_data.WeaponRange, change);
						break;
					case AttributeType.Speed:
						m_projectileData.Speed = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.Speed, change);
						break;
					case AttributeType.SpeedVariance:
						m_projectileData.SpeedVariance = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.SpeedVariance, change);
						break;
					case AttributeType.MaxSpeed:
						m_projectileData.MaxSpeed = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.MaxSpeed, change);
						break;
					case AttributeType.Acceleration:
						m_projectileData.Acceleration = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.Acceleration, change);
						break;
					case AttributeType.TYPE:
						m_projectileData.m_type = ProjectileData.getProjectileType(change.m_newValue);
						break;
					case AttributeType.MaxAdjustRate:
						// Angle attributes go through applyDegreeUpgrade rather than applyUpgrade.
						m_projectileData.m_maxAdjustRate = UpgradeData.Rank.Change.applyDegreeUpgrade(m_projectileData.m_maxAdjustRate, change);
						break;
					case AttributeType.ArcSize:
						m_projectileData.ArcSize = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.ArcSize, change);
						break;
					case AttributeType.NumBounces:
						m_projectileData.NumBounces = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.NumBounces, change);
						break;
					case AttributeType.NumJumps:
						m_projectileData.NumJumps = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.NumJumps, change);
						break;
					case AttributeType.NumPenetrations:
						m_projectileData.NumPenetrations = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.NumPenetrations, change);
						break;
					case AttributeType.ProximityTrigger:
						m_projectileData.ProximityTrigger = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.ProximityTrigger, change);
						break;
					case AttributeType.SpawnOnKill:
						m_projectileData.SpawnOnKill = change.m_newValue;
						break;
					case AttributeType.SpawnOnKillDamageThreshold:
						m_projectileData.SpawnOnKillDamageThreshold = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.SpawnOnKillDamageThreshold, change);
						break;
					case AttributeType.SpawnDamageField:
						m_projectileData.SpawnDamageField = change.m_newValue;
						break;
					case AttributeType.IgnoreArmor:
						m_projectileData.IgnoreArmor = Convert.ToBoolean(change.m_newValue);
						break;
					case AttributeType.ShieldDamageMultiplier:
						m_projectileData.ShieldDamageMultiplier = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.ShieldDamageMultiplier, change);
						break;
					case AttributeType.Spread:
						m_data.Spread = UpgradeData.Rank.Change.applyDegreeUpgrade(m_data.Spread, change);
						break;
					case AttributeType.DamageAcceleration:
						m_data.DamageAcceleration = UpgradeData.Rank.Change.applyUpgrade(m_data.DamageAcceleration, change);
						break;
					case AttributeType.NumProjectiles:
						m_data.NumProjectiles = UpgradeData.Rank.Change.applyUpgrade(m_data.NumProjectiles, change);
						break;
					case AttributeType.ProjectileFrameInterval:
						m_data.ProjectileFrameInterval = UpgradeData.Rank.Change.applyUpgrade(m_data.ProjectileFrameInterval, change);
						break;
					case AttributeType.Duration:
						EffectData effect = getEffectData(effectName);
						if (effect != null) {
							effect.Duration = UpgradeData.Rank.Change.applyUpgrade(effect.Duration, change);
						}
						break;
					case AttributeType.RotationSpeed:
						m_data.RotationSpeed = UpgradeData.Rank.Change.applyDegreeUpgrade(m_data.RotationSpeed, change);
						break;
					case AttributeType.DisableOwnerForDuration:
						m_data.DisableOwnerForDuration = UpgradeData.Rank.Change.applyUpgrade(m_data.DisableOwnerForDuration, change);
						break;
					case AttributeType.RootOwnerWhileFiring:
						m_data.RootOwnerWhileFiring = Convert.ToBoolean(change.m_newValue);
						break;
					case AttributeType.PerfectChargeBonus:
						m_data.PerfectChargeBonus = UpgradeData.Rank.Change.applyUpgrade(m_data.PerfectChargeBonus, change);
						break;
					case AttributeType.SelfVelocity:
						m_data.SelfVelocity = UpgradeData.Rank.Change.applyUpgrade(m_data.SelfVelocity, change);
						break;
					case AttributeType.SelfUpwardVelocity:
						m_data.SelfUpwardVelocity = UpgradeData.Rank.Change.applyUpgrade(m_data.SelfUpwardVelocity, change);
						break;
					case AttributeType.ChargeSlow:
						m_data.ChargeSlow = UpgradeData.Rank.Change.applyUpgrade(m_data.ChargeSlow, change);
						break;
					case AttributeType.ChargeOwnerTime:
						m_data.ChargeOwnerTime = UpgradeData.Rank.Change.applyUpgrade(m_data.ChargeOwnerTime, change);
						break;
					case AttributeType.ImpactVelocity:
						m_projectileData.ImpactVelocity = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.ImpactVelocity, change);
						break;
					case AttributeType.ImpactUpwardVelocity:
						m_projectileData.ImpactUpwardVelocity = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.ImpactUpwardVelocity, change);
						break;
					case AttributeType.ImpactVelocityFalloff:
						m_projectileData.ImpactVelocityFalloff = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.ImpactVelocityFalloff, change);
						break;
					case AttributeType.Graphic:
						m_projectileData.Graphic = change.m_newValue;
						break;
					case AttributeType.WeaponGraphic:
						m_data.Graphic = change.m_newValue;
						break;
					case AttributeType.ChargeGraphic:
						m_data.ChargeGraphic = change.m_newValue;
						break;
					case AttributeType.ChargeDamageMultiplier:
						m_data.ChargeDamageMultiplier = UpgradeData.Rank.Change.applyUpgrade(m_data.ChargeDamageMultiplier, change);
						break;
					case AttributeType.DetonateGraphic:
						m_projectileData.DetonateGraphic = change.m_newValue;
						break;
					case AttributeType.ProjectileGraphic:
						m_projectileData.Graphic = change.m_newValue;
						break;
					case AttributeType.SelfDamageMultiplier:
						m_projectileData.SelfDamageMultiplier = UpgradeData.Rank.Change.applyUpgrade(m_projectileData.SelfDamageMultiplier, change);
						break;
					case AttributeType.CollisionWeapon:
						m_data.CollisionWeapon = change.m_newValue;
						break;
					case AttributeType.AutoLock:
						m_data.AutoLock = Convert.ToBoolean(change.m_newValue);
						break;
					case AttributeType.ForceMaxChargeRelease:
						m_data.ForceMaxChargeRelease = Convert.ToBoolean(change.m_newValue);
						break;
					case AttributeType.MaxAmmo:
						m_data.MaxAmmo = UpgradeData.Rank.Change.applyUpgrade(m_data.MaxAmmo, change);
						break;
					case AttributeType.CanBeReflected:
						m_projectileData.CanBeReflected = Convert.ToBoolean(change.m_newValue);
						break;
					// The effect is activated in both the weapon and the projectile data, so
					// either can carry it.
					case AttributeType.EFFECT:
						effectName = change.m_newValue;
						m_data.activateEffect(effectName);
						if (m_validProjectileData) {
							m_projectileData.activateEffect(effectName);
						}
						break;
					case AttributeType.MODIFIER:
						EffectData modEffect = getEffectData(effectName);
						if (modEffect != null) {
							modEffect.Modifier = UpgradeData.Rank.Change.applyUpgrade(modEffect.Modifier, change);
						}
						break;
					// Unlocks a weapon through PlayerTechManager instead of changing this weapon.
					case AttributeType.UNLOCKWEAPON:
						PlayerTechManager.unlockWeapon(change.m_newValue);
						break;
					default:
						throw new ApplicationException("Unknown weapon/projectile upgrade: " + change.m_type);
				}
			}
			return rank.m_cost;
		}

		/// <summary>
		/// Weapon effects are searched before projectile effects, and the first name match wins.
		/// </summary>
		private EffectData getEffectData(string name) {
			foreach (EffectData effect in m_data.m_effects) {
				if (effect.m_name == name) {
					return effect;
				}
			}
			foreach (EffectData effect in m_projectileData.m_effects) {
				if (effect.m_name == name) {
					return effect;
				}
			}
			return null;
		}

		public int getNumUpgrades() {
			int total = 0;
			foreach (UpgradeData upgrade in m_data.getAllUpgrades()) {
				int count = ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, upgrade.m_name);
				total += count;
			}
			return total;
		}

		/// <summary>
		/// Counts only upgrades whose first rank has a positive OwnerLevel.
		/// </summary>
		public int getNumUpgradesWithOwnerLevel() {
			int total = 0;
			foreach (UpgradeData upgrade in m_data.getAllUpgrades()) {
				if (upgrade.m_ranks[0].OwnerLevel > 0) {
					int count = ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, upgrade.m_name);
					total += count;
				}
			}
			return total;
		}

        /// <summary>
        /// Looks the attribute name up as a WeaponData property first, then as a ProjectileData
        /// property. Projectile Range and damage values are scaled by their charge multipliers at
        /// full charge, so Range 10 with ChargeRangeMultiplier 1.5 returns 15. Returns 0 when
        /// nothing matches.
        /// </summary>
        public virtual float getValue(AttributeType attribute) {
			PropertyInfo prop = m_data.GetType().GetProperty(attribute.ToString());
			if (prop != null) {
				return Convert.ToSingle(prop.GetValue(m_data, null));
			}
			if (m_validProjectileData) {
				prop = m_projectileData.GetType().GetProperty(attribute.ToString());
				if (prop != null) {
					float value = Convert.ToSingle(prop.GetValue(m_projectileData, null));
					if (attribute == AttributeType.Range) {
						if (m_data.ChargeRangeMultiplier > 0) {
							value *= m_data.ChargeRangeMultiplier;
						}
					}
					if (attribute == AttributeType.Damage || attribute == AttributeType.DamageLow || attribute == AttributeType.DamageHigh) {
						if (m_data.ChargeDamageMultiplier > 0) {
							value *= m_data.ChargeDamageMultiplier;
						}
					}
					return value;
				}
			}
			if (attribute == AttributeType.RotationSpeed) {
				return (float)Functions.radiansToDegrees(m_data.RotationSpeed);
			}
			return 0;
		}

		/// <summary>
		/// The type match is exact and case-sensitive; missing data or an unrecognised type gives
		/// null.
		/// </summary>
		public static Weapon createWeapon(string name, Unit owner, Map map) {
			WeaponData data = GameDataManager.getWeaponData(name);
			if (data == null) {
				return null;
			}
			if (data.m_type.Equals("GUN")) {
				return GunWeapon.create(data, owner, map);
			}
			if (data.m_type.Equals("NOVA")) {
				return NovaWeapon.create(data, owner, map);
			}
			if (data.m_type.Equals("TEAM_MATE_BUFF")) {
				return TeamMateBuffWeapon.create(data, owner, map);
			}
			if (data.m_type.Equals("SELF")) {
				return SelfWeapon.create(data, owner, map);
			}
			if (data.m_type.Equals("SPAWN")) {
				return SpawnWeapon.create(data, owner, map);
			}
			if (data.m_type.Equals("JUMP")) {
				return JumpWeapon.create(data, owner, map);
			}
			if (data.m_type.Equals("BLINK")) {
				return BlinkWeapon.create(data, owner, map);
			}
			if (data.m_type.Equals("JETPACK")) {
				return JetpackWeapon.create(data, owner, map);
			}
			return null;
		}

		public static void logAllPoolStats() {
			GunWeapon.logPoolStats();
			NovaWeapon.logPoolStats();
			TeamMateBuffWeapon.logPoolStats();
			SelfWeapon.logPoolStats();
			SpawnWeapon.logPoolStats();
			JumpWeapon.logPoolStats();
			BlinkWeapon.logPoolStats();
			JetpackWeapon.logPoolStats();
		}

		public string getName() {
			return m_data.m_name;
		}

		public float getCooldown() {
			return m_data.Cooldown;
		}

		/// <summary>
		/// A positive WeaponRange overrides the projectile range. Otherwise the range scales
		/// linearly from 1 to ChargeRangeMultiplier with charge, so range 10, multiplier 2 and
		/// fraction 0.5 give 15.
		/// </summary>
		public float getRange() {
			if (m_data.WeaponRange > 0) {
				return m_data.WeaponRange;
			}
			if (!m_validProjectileData) {
				return 0;
			}
			float range = m_projectileData.Range;
			if(m_data.ChargeRangeMultiplier > 0) {
				float amount = 1 + getFractionCharged() * (m_data.ChargeRangeMultiplier - 1);
				range *= amount;
			}
			return range;
		}

		/// <summary>
		/// Uses the full multiplier, so range 10 with multiplier 2 gives 20; applySelfEffects
		/// compares against this value.
		/// </summary>
		public float getMaxRange() {
			if (!m_validProjectileData) {
				return 0;
			}
			float range = m_projectileData.Range;
			if (m_data.ChargeRangeMultiplier > 0) {
				float amount = 1 + (m_data.ChargeRangeMultiplier - 1);
				range *= amount;
			}
			return range;
		}

		public float getMinRange() {
			if (!m_validProjectileData) {
				return 0;
			}
			return m_projectileData.MinRange;
		}

		public ProjectileData getProjectileData() {
			return m_projectileData;
		}

		public virtual float getAvergaeDPS() {
			return 0f;
		}

		public virtual float getRateOfFire() {
			return 0f;
		}

		public virtual float getRateOfFire(float cooldown) {
			return 0f;
		}

		public virtual int getNumProjectiles() {
			return 1;
		}

		public bool isReloading() {
			return m_reloading;
		}

		/// <summary>
		/// With ClipSize 0 this reports empty at any ClipShotNum of 1 or more, so postFire takes
		/// its empty-clip branch after each shot.
		/// </summary>
		public bool isClipEmpty() {
			if (ClipShotNum > m_data.ClipSize) {
				return true;
			}
			return false;
		}

		public bool isClipFull() {
			if (ClipShotNum == 1) {
				return true;
			}
			return false;
		}

		public float getReloadFinishedTime() {
			return m_reloadFinishedTime;
		}

		public float getCooldownFinishedTime() {
			return m_cooldownFinishedTime;
		}

		public void forceReload() {
			reload();
		}

		/// <summary>
		/// Uses a random time between ReloadTimeMin and ReloadTimeMax when ReloadTimeMin is
		/// positive. Calling it during a reload restarts the timer, and update ends the reload.
		/// </summary>
		public void reload() {
			float time = m_data.ReloadTime;
			if (m_data.ReloadTimeMin > 0) {
				time = RandomMath.RandomFloat(m_data.ReloadTimeMin, m_data.ReloadTimeMax);
			}
			m_reloadStartTime = World.getElapsedTime();
			m_reloadFinishedTime = World.getElapsedTime() + time;
			m_reloading = true;
		}

		/// <summary>
		/// Refills the clip. The swap and finishing animation run only when equipped, and the
		/// animation only when the owner is showing the reload or idle graphic.
		/// </summary>
		private void onReloadFinished() {
			ClipShotNum = 1;
            if (isEquipped()) {
                if (m_data.SwapOnReloadFinish != null) {
                    m_owner.swapWeapon(this, m_data.SwapOnReloadFinish);
                }
				if (m_owner.getAnimationName() == m_data.ReloadGraphic || m_owner.getAnimationName() == m_data.IdleGraphic) {
					m_owner.setAnimation(m_data.ReloadGraphicFinish);
				}
            }
			m_reloading = false;
		}

		/// <summary>
		/// A random time replaces Cooldown when CooldownMin is positive, and an existing longer
		/// cooldown is kept.
		/// </summary>
		private void cooldown() {
			float time = m_data.Cooldown;
			if (m_data.CooldownMin > 0) {
				time = RandomMath.RandomFloat(m_data.CooldownMin, m_data.CooldownMax);
			}
			m_cooldownFinishedTime = Math.Max(m_cooldownFinishedTime, World.getElapsedTime() + time);
		}

		/// <summary>
		/// Returns false without change when ammo is full. Otherwise the result is clamped to
		/// MaxAmmo, so max 10, ammo 8 and an add of 5 give 10.
		/// </summary>
		public bool refillAmmo(int amount) {
			if (isAmmoFull()) {
				return false;
			}
			m_ammo += amount;
			m_ammo = Functions.clamp(m_ammo, 0, m_data.MaxAmmo);
			AudioManager.PlayCue("GemCollect");
			return true;
		}

		/// <summary>
		/// Returns the remaining reload time as a share of ReloadTime, near 1 just after reload and
		/// 0 once done.
		/// </summary>
		public float getReloadedFraction() {
			float timeLeft = m_reloadFinishedTime - World.getElapsedTime();
			if (timeLeft <= 0) {
				return 0;
			}
			return timeLeft / m_data.ReloadTime;
		}

		public float getCooldownFraction() {
			float timeLeft = m_cooldownFinishedTime - World.getElapsedTime();
			if (timeLeft <= 0) {
				return 0;
			}
			return timeLeft / m_data.Cooldown;
		}

		/// <summary>
		/// Clears the flag directly, so update does not call onReloadFinished and ClipShotNum stays
		/// as it is.
		/// </summary>
		public void reloadInstantly() {
			m_reloadFinishedTime = World.getElapsedTime() - 0.0001f;
			m_reloading = false;
		}

		public bool requiresTarget() {
			return m_data.RequiresTarget;
		}

		public Unit getOwner() {
			return m_owner;
		}

		public double getAngle() {
			return m_angle;
		}

		public void setAngle(double angle) {
			m_angle = angle;
		}

		/// <summary>
		/// Restarts the charge timer on every call, with a random offset within ChargeVariance;
		/// with ChargeTime 1 and variance 0.2 full charge comes 0.8 to 1.2 s later. Animation and
		/// sound cleanup runs only while charging.
		/// </summary>
		public void cancelCharge() {
			m_chargeFinishedTime = World.getElapsedTime() + m_data.ChargeTime;
			if (m_data.ChargeVariance != 0) {
				m_chargeFinishedTime += RandomMath.RandomFloat(-m_data.ChargeVariance, m_data.ChargeVariance);
			}
			if (m_chargeAnimation != null) {
				if (!m_chargeAnimation.isCanceled()) {
					m_chargeAnimation.cancel();
					m_chargeAnimation = null;
				}
			}
			if (!m_charging) {
				return;
			}
			if (m_owner != null) {
				if (m_owner.cancelAnimation(m_data.ChargeGraphic)) {
					m_owner.setIdleAnimation();
				}
			}
			AudioManager.StopCue(m_chargeSound);
			AudioManager.StopCue(m_chargeFullSound);
			m_chargeFullSound = AudioManager.NOT_PLAYING_ID;
			m_chargeSound = AudioManager.NOT_PLAYING_ID;
			m_charging = false;
		}

		/// <summary>
		/// Interpolates toward FullChargeSpread by charge; with Spread 0.4, FullChargeSpread 0.1
		/// and fraction 0.5 the result is 0.25.
		/// </summary>
		public float getSpread() {
			float spread = (float)m_data.Spread;
			if (m_data.FullChargeSpread > 0 ) {
				spread = MathHelper.Lerp(spread, m_data.FullChargeSpread, getFractionCharged());
			}
			return spread;
		}

		public void handleDeletion() {
			cancelCharge();
		}

		public WeaponData getData() {
			return m_data;
		}

		/// <summary>
		/// ReloadOnEquip starts both a reload and a cooldown, so the weapon cannot fire right after
		/// being equipped.
		/// </summary>
		public void onEquip() {
			m_equipped = true;
			m_equippedTime = World.getElapsedTime();
			m_numRapidTriggerPulls = 0;
            if (m_data.ReloadOnEquip) {
                reload();
                cooldown();
            }
			ScriptManager.onWeaponEquipped(getName());
			GeneratorManager.checkForNewConversations();
		}

		/// <summary>
		/// The unequip script event runs only if the weapon was equipped. The owner's idle graphic
		/// reverts to its base graphic only when it is still this weapon's idle graphic.
		/// </summary>
		public virtual void onUnequip() {
            if (m_equipped) {
            	ScriptManager.onWeaponUnequipped(getName());
            }
			if (m_owner.getIdleAnimationName() == m_data.IdleGraphic) {
				m_owner.setIdleAnimation(m_owner.getData().m_thingData.Graphic);
			}
			m_equipped = false;
			m_numRapidTriggerPulls = 0;
			if(m_data.UnhingeCameraDuration > 0 && !Camera.TrackPlayers) {
				Camera.moveToOverDuration(m_owner, 0.4f);
			}
            cancelCharge();			
		}

		public void onDropped() {
			if (m_equipped) {
				onUnequip();
			}
		}

		public bool isEquipped() {
			return m_equipped;
		}

		/// <summary>
		/// Clears stored times and the clip, charge and reload state, but leaves ammo, data, owner
		/// and the equipped flag as they are.
		/// </summary>
		public virtual void onWorldStart() {
			m_pullingTrigger = false;
			m_cooldownFinishedTime = 0;
			m_chargeFinishedTime = 0;
			m_reloading = false;
			m_reloadStartTime = 0;
			m_reloadFinishedTime = 0;
			ClipShotNum = 1;
			LastClipRegenTime = 0;
			m_lastFireFrame = -1;
			m_lastFireTime = 0;
			m_lastTarget = null;
			m_numAttacksOnTarget = 0;
			m_angle = 0;
			m_goalAngle = 0;
			m_equippedTime = 0;
			m_previousFireAnimName = null;
			m_nextRandomScanTime = 0;
		}

		/// <summary>
		/// Names the other weapons this one can swap to or fire, in a fixed order; nulls are
		/// skipped and duplicates are kept.
		/// </summary>
		public List<string> getBundledWeapons() {
			List<string> bundled = new List<string>();
			addNonNull(getData().SwapOnFire, bundled);
			addNonNull(getData().SwapOnRelease, bundled);
			addNonNull(getData().SwapOnLock, bundled);
			addNonNull(getData().SwapOnUnlock, bundled);
			addNonNull(getData().CollisionWeapon, bundled);
			addNonNull(getData().PackageWeapon, bundled);
			addNonNull(getData().ChainOnHold, bundled);
			addNonNull(getData().OwnerChargeWeapon, bundled);
			addNonNull(getData().CriticalFireWeapon, bundled);
			addNonNull(getData().SecondAttackWeapon, bundled);
			addNonNull(getData().StationaryWeapon, bundled);
			return bundled;
		}

		private void addNonNull(string name, List<string> list) {
			if (name != null) {
				list.Add(name);
			}
		}

        public void claimOwnership() {
            m_refCount++;
        }

        /// <summary>
        /// Updates the time of an existing victim or appends a new entry, so each victim appears
        /// once.
        /// </summary>
        public void recordThingHit(LivingThing victim) {
            for (int i = 0; i < ThingsHit.Count; i++) {
                ThingHit thingHit = ThingsHit[i];
                if (victim == thingHit.Victim) {
                    thingHit.Time = World.getElapsedTime();
                    ThingsHit[i] = thingHit;
                    return;
                }
            }
            {
                ThingHit thingHit = new ThingHit();
                thingHit.Victim = victim;
                thingHit.Time = World.getElapsedTime();
                ThingsHit.Add(thingHit);
            }
        }

        /// <summary>
        /// Returns a default ThingHit, with a null victim and time 0, when the victim has no
        /// record.
        /// </summary>
        public ThingHit getThingHit(LivingThing victim) {
            for (int i = 0; i < ThingsHit.Count; i++) {
                ThingHit thingHit = ThingsHit[i];
                if (victim == thingHit.Victim) {
                    return thingHit;
                }
            }
            return new ThingHit();//Should not get here.
        }

		public float getAutoLockDuration() {
			if (ConfigOptions.UseMouse.Value && m_data.AutoLockWithMouseDuration > 0) {
				return m_data.AutoLockWithMouseDuration;
			}
			return m_data.AutoLockDuration;
		}

		/// <summary>
		/// After one claimOwnership the count is 2: the first Dispose lowers it to 1 and returns,
		/// and the second reaches 0 and runs Dispose(true). Calls after that return at once.
		/// </summary>
		public void Dispose() {
			if (IsDisposed) {
				return;
			}
			m_refCount--;
			if (m_refCount > 0) {
				return;
			}

			Dispose(true);
			IsDisposed = true;
			GC.SuppressFinalize(this);
		}

		protected abstract void Dispose(bool disposing);
	}
}
