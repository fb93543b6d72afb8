/*
 * Tracks health, armor, invulnerability, regeneration and death for things on a map. initLife
 * loads a LifeData into the fields, and updateLife is then polled to end timed invulnerability,
 * apply regeneration and report DEAD once health is zero. Damage enters through takeDamage, which
 * applies the config and obstacle multipliers, directional armor and the last-stand clamp, shows
 * merged damage numbers, and then calls onDamaged and, on a kill, onDeath. Healing goes through
 * heal and onHealed. Both paths end in onHealthChanged, which refreshes damage-state graphics,
 * health pips, the low-health latch and shrink size. The two weapon-source properties dispose the
 * weapon they replace and claim ownership of the new one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Combat;

namespace FENRELIX.Code.Things
{
    public abstract class LivingThing : Thing
    {
        /// <summary>
        /// onDamaged uses this to push the next regeneration tick 0.75 seconds past each damaging
        /// hit.
        /// </summary>
        protected const float DAMAGE_SHIELD_REGEN_DELAY = 0.75f;
        protected const float DAMAGE_HEALTH_REGEN_DELAY = 0.75f;
        private const float FORCE_MULTIPLIER = 9f;

        protected TextureHandle m_shieldTexture;

        protected Decal m_shadowDecal;
        protected Decal m_overPitDecal;
        protected HealthMeter m_healthMeter;

        private TextAnimation m_damageText;
        private TextAnimation m_healText;

		public LifeData m_lifeData { get; protected set; }

        /// <summary>
        /// An arc in radians centred on m_angle. The full circle 2π means armor applies from every
        /// direction, and isReflecting uses the same arc for reflection.
        /// </summary>
        protected double m_armorCoverage = 2 * Math.PI;
        protected int m_health;
        protected int m_maxHealth;

        protected float m_nextHealthRegen;

        protected bool m_invulnerable;
        /// <summary>
        /// This is an elapsed-time deadline. Above zero, a timed invulnerability is pending and
        /// updateLife ends it; -1 means no deadline.
        /// </summary>
        protected float m_invulerableUntilTime;

        /// <summary>
        /// This is the fraction of damage that armor removes. For example, 0.25 keeps 75% of a hit.
        /// At 1 or more, takeDamage removes all covered damage and reports blockedByArmor.
        /// </summary>
        protected float m_armor;
        protected float m_damageTakenMultiplier = 1.0f;
        protected float m_dodging;
        protected float m_reflecting;
        protected float m_stealth;

        private Weapon m_lastHitSource;
        private Weapon m_lastDamageSource;
        /// <summary>
        /// Assigning through the setter disposes the weapon held before and claims the new one.
        /// Assigning null therefore releases the current weapon.
        /// </summary>
        public Weapon LastHitSource
        {
            get { return m_lastHitSource; }
            private set
            {
                if (m_lastHitSource != null)
                {
                    m_lastHitSource.Dispose();
                }
                m_lastHitSource = value;
                if (m_lastHitSource != null)
                {
                    m_lastHitSource.claimOwnership();
                }
            }
        }

        /// <summary>
        /// This is the elapsed time of the latest onHit. It is set even for hits that end up doing
        /// no damage.
        /// </summary>
        public float LastHitTime { get; private set; }

        public float LastDamageTime { get; private set; }

        /// <summary>
        /// This is set only when a hit does more than zero damage. onDeath reads it for dissolve,
        /// kill effect and kill sound, and onDamaged reads it for the hit-sound check.
        /// </summary>
        public Weapon LastDamageSource
        {
            get { return m_lastDamageSource; }
            private set
            {
                if (m_lastDamageSource != null)
                {
                    m_lastDamageSource.Dispose();
                }
                m_lastDamageSource = value;
                if (m_lastDamageSource != null)
                {
                    m_lastDamageSource.claimOwnership();
                }
            }
        }

        protected int m_lastDamageAmount;

        /// <summary>
        /// This latch makes onLowHealth run once each time health drops under the threshold. It is
        /// cleared when health rises back above it.
        /// </summary>
        protected bool m_lowHealth = false;
        /// <summary>
        /// This holds the health before the latest damage or heal change. takeDamage compares it
        /// with LastStandHealth.
        /// </summary>
        protected int m_previousHealth;

        /// <summary>
        /// These are the running totals in the current floating damage and heal text, so that hits
        /// landing close together merge into one number.
        /// </summary>
        private int m_previousDamageTotal;
        private int m_previousHealTotal;

        /// <summary>
        /// This is static, so it is shared by every living thing. It is the largest single damage
        /// ever shown, and it scales the size and duration of damage numbers.
        /// </summary>
        private static int s_highestDamageGranted;

        /// <summary>
        /// Scripts and falling into a pit set this flag. isTargetable also checks the animation and
        /// death before returning it.
        /// </summary>
        protected bool Targetable {get; set;}

        /// <summary>
        /// This is -1 while alive. onDeath and onFallDeath set it to the elapsed time of death.
        /// </summary>
        public float DeathTime { get; protected set; }

        public LivingThing() {}

        public LivingThing(Map map)
            : this(Vector2.Zero, null, null, map)
        { }

        public LivingThing(Vector2 location, Map map)
            : this(location, null, null, map)
        { }

        public LivingThing(Vector2 location, ThingData thingData, MapThing mapThing, Map map)
            : base(location, thingData, mapThing, map)
        { }

        /// <summary>
        /// All fields return to their unset values here. The weapon sources are assigned through
        /// their setters, so any weapon still held is disposed. LastDamageTime ends at -1.
        /// </summary>
        protected override void defaults()
        {
            base.defaults();

            m_lifeData = null;

            m_shieldTexture = TextureHandle.NULL;

            m_shadowDecal = null;
            m_overPitDecal = null;
            m_healthMeter = null;
            m_damageText = null;
            m_healText = null;

            m_health = 0;
            m_maxHealth = 0;
            m_nextHealthRegen = 0;

            m_invulnerable = false;
            m_invulerableUntilTime = 0;

            m_armor = 0;
            m_armorCoverage = 2 * Math.PI;
            m_damageTakenMultiplier = 1.0f;
            m_dodging = 0;
            m_reflecting = 0;
            m_stealth = 0;

            LastHitSource = null;
            LastHitTime = 0;

            LastDamageSource = null;
            LastDamageTime = 0;
            m_lastDamageAmount = 0;

            m_lowHealth = false;
            Targetable = true;

            DeathTime = -1;

            LastDamageTime = -1;
            m_previousDamageTotal = 0;
            m_previousHealTotal = 0;
        }

        /// <summary>
        /// This empties the loot lists inside m_lifeData itself, so initLife must have run first.
        /// </summary>
        protected void removeLoot()
        {
            m_lifeData.LootTables.Clear();
            m_lifeData.LootDropChances.Clear();
        }

        /// <summary>
        /// Loot is stripped when the map placement turns drops off or the map refuses drops for
        /// this data. A thing with no map placement keeps its loot.
        /// </summary>
        protected virtual void initLoot(LifeData data)
        {
            if (m_mapThing != null)
            {
                if (m_mapThing.DropLoot == false || (
                    m_map.shouldDropLoot(data.IgnoreMapLootSetting) == false))
                {
                    removeLoot();
                }
            }
        }

        /// <summary>
        /// Starting health is maximum health times StartingHealthFraction, truncated. For example,
        /// 150 × 0.5 gives 75. A map placement with HealthFraction below 1 then overrides this with
        /// a floor of 1, so 150 × 0.004 = 0.6 becomes 0 and then 1. Invulnerability comes from the
        /// data or the placement. The meter is created once and flagged damaged if the thing starts
        /// hurt. onHealthChanged runs last, so the damage-state graphics match the starting health.
        /// </summary>
        protected void initLife(LifeData data)
        {
            m_lifeData = data;
            m_maxHealth = data.Health;

            m_health = (int)(m_maxHealth * data.StartingHealthFraction);
            m_armor = data.Armor;
            
            m_armorCoverage = data.ArmorCoverage;

            m_invulnerable = m_lifeData.Invulnerable;

            m_reflecting = m_lifeData.Reflection;

            initLoot(m_lifeData);

            if (m_mapThing != null)
            {
                if (m_mapThing.HealthFraction < 1.0f)
                {
                    m_health = Math.Max(1, (int)(m_maxHealth * m_mapThing.HealthFraction));
                }

                if(m_mapThing.Invulnerable)
                {
                    m_invulnerable = true;
                }
            }

            if (m_lifeData.UseHealthMeter && m_healthMeter == null)
            {
                m_healthMeter = new HealthMeter(this);

                if (isAtMaxHealth() == false)
                {
                    m_healthMeter.onDamaged();
                }
            }

            onHealthChanged();
        }

        /// <summary>
        /// This holds one animation per pip. onHealthChanged cancels them from the front of the
        /// list.
        /// </summary>
        private List<Animation> m_healthPips;

        /// <summary>
        /// The pip count uses integer division: Health 100 with HealthPerPipFx 30 gives 3 pips.
        /// m_lifeData must already be set.
        /// </summary>
        protected void setupHealthPipFx()
        {
            if (m_lifeData.HealthPipFx != null)
            {
                m_healthPips = new List<Animation>();

                int pipCount = m_lifeData.Health / m_lifeData.HealthPerPipFx;

                for (int a = 0; a < pipCount; ++a)
                {
                    Animation anim = AnimationManager.create(m_lifeData.HealthPipFx,
                            this, 0);

                    m_healthPips.Add(anim);
                }
            }
        }

        /// <summary>
        /// This switches the maximum between the data value and the data value times ratio, then
        /// refills through healFraction(1.0f). heal never lowers health, so shrinking the maximum
        /// leaves current health unchanged. It returns the new maximum.
        /// </summary>
        public int debugToggleMaxHealth(float ratio)
        {
            if (m_maxHealth == m_lifeData.Health)
            {
                m_maxHealth = (int)(m_lifeData.Health * ratio);
            }
            else
            {
                m_maxHealth = m_lifeData.Health;
            }

            healFraction(1.0f);
            return m_maxHealth;
        }

        /// <summary>
        /// A dead thing returns DEAD before any other step. An expired timed invulnerability falls
        /// back to the data or map setting rather than to false, so permanent invulnerability
        /// survives a timed one.
        /// </summary>
        protected LifeStatus updateLife()
        {
            if (m_health <= 0)
            {
                return LifeStatus.DEAD;
            }

            if (m_invulerableUntilTime > 0 && World.isTimePast(
                m_invulerableUntilTime))
            {
                m_invulnerable = m_lifeData.Invulnerable ||
                    (m_mapThing != null && m_mapThing.Invulnerable);
                m_invulerableUntilTime = -1;
            }

            // HealthRegen is a fraction of maximum health applied once per HealthRegenInterval. A
            // positive value heals. A negative value drains through takeDamageFraction, which
            // ignores armor.
            if (m_lifeData.HealthRegen != 0)
            {
                bool doRegen = true;

                if (m_lifeData.AllowRegenWhileDisabled == false)
                {
                    Unit u = this as Unit;
                    if (u != null)
                    {
                        if (u.getZLocation() > 0.0001f || u.isInputEnabled() == false)
                        {
                            // We don't regen when we're in the air or not in control.
                            doRegen = false;
                        }

                        if (u.isPassedOutOrGettingUp())
                        {
                            // Do not regen while getting up.
                            doRegen = false;
                        }

                        if(u.getPlayer() != null && u.getPlayer().AllowInput == false)
                        {
                            // Don't get healed before start of round animation.
                            doRegen = false;
                        }
                    }
                }

                // Health must be strictly above MinHealthForRegen, so a thing sitting exactly at
                // that value does not regenerate.
                if (doRegen && World.isTimePast(m_nextHealthRegen) &&
                    m_health > m_lifeData.MinHealthForRegen)
                {
                    if (m_lifeData.HealthRegen > 0)
                    {
                        healFraction(m_lifeData.HealthRegen);
                    }
                    else
                    {
                        takeDamageFraction(Math.Abs(m_lifeData.HealthRegen));
                    }
                    m_nextHealthRegen = World.getElapsedTime() +
                        m_lifeData.HealthRegenInterval;
                }

                // The timer keeps being pushed forward while health is full. After a hit,
                // onDamaged resets it, so the first heal comes 0.75 seconds after the damage.
                int maxHealth = getMaxHealth();
                if (m_lifeData.HealthRegen > 0 && m_health == maxHealth)
                {
                    // We are on zero damage so delay the next health regen until
                    // we have taken damage.
                    m_nextHealthRegen = World.getElapsedTime() +
                        m_lifeData.HealthRegenInterval;
                }
            }

            return LifeStatus.ALIVE;
        }

        /// <summary>
        /// Damage is the fraction times maximum health, truncated, with a minimum of 1. For
        /// example, 0.02 × 120 = 2.4 gives 2, and 0.005 × 120 gives 1. Armor is ignored and there
        /// is no source, but invulnerability and m_damageTakenMultiplier still apply.
        /// </summary>
        public void takeDamageFraction(float fraction)
        {
            int damage = (int)(fraction * getMaxHealth());
            damage = Math.Max(1, damage);
            bool blockedByArmor;
            takeDamage(damage, true, 1.0f, false, null, Vector2.Zero, out blockedByArmor);
        }

        /// <summary>
        /// Armor applies here, but the impact point is Vector2.Zero. Partial armor coverage is
        /// therefore tested against the direction of the world origin.
        /// </summary>
        public bool takeDamage(int damageAmount)
        {
            bool blockedByArmor;
            return takeDamage(damageAmount, false, 1.0f, false, null, Vector2.Zero, out blockedByArmor);
        }

        public bool takeDamage(int damageAmount, bool ignoreArmor,
            float shieldDamageMultiplier, bool isCrit,
            Weapon source, Vector2 impactLocation)
        {
            bool blockedByArmor;
            return takeDamage(damageAmount, ignoreArmor,
            shieldDamageMultiplier, isCrit,
            source, impactLocation, out blockedByArmor);
        }

        /// <summary>
        /// This returns true only when this call kills the thing. A thing in a bottomless pit is
        /// skipped before onHit. onHit runs before the dead, invincibility and invulnerability
        /// checks, so those hits still update LastHitSource and play the hit graphic.
        /// </summary>
        public bool takeDamage(int damageAmount, bool ignoreArmor,
            float shieldDamageMultiplier, bool isCrit,
            Weapon source, Vector2 impactLocation, out bool blockedByArmor)
        {
            blockedByArmor = false;
            
            if((float)ConfigOptions.DamageMultiplier != 1.0f && source != null &&
                source.getOwner().isPlayerControlled())
            {
                damageAmount = (int)(damageAmount * (float)ConfigOptions.DamageMultiplier);
            }

            if (InBottomlessPit)
            {
                return false;
            }

            onHit(source);

            if (m_health <= 0)
            {
                return false;
            }

            if ((bool)ConfigOptions.Invincibility && isPlayerControlled())
            {
                return false;
            }

            if (m_invulnerable)
            {
                return false;
            }

            // Against an obstacle, the weapon's and the owner's ObstacleDamageMultiplier both
            // scale the damage. This needs source.getOwner() to be non-null.
            float damageTakenMult = m_damageTakenMultiplier;

            if (source != null && isObstacle())
            {
                damageTakenMult *= source.getData().ObstacleDamageMultiplier;
                damageTakenMult *= source.getOwner().getData().ObstacleDamageMultiplier;
            }


            // The result is truncated, so 5 × 0.15 = 0.75 becomes 0. A hit like that returns false
            // before any damage text appears.
            int trueDamage = (int)(damageAmount * damageTakenMult);

            if (trueDamage <= 0)
            {
                return false;
            }

            // Armor is skipped when the impact point equals the thing's own location. It is also
            // skipped when a partial arc leaves the impact more than half the coverage from the
            // facing. For example, with coverage π, an impact more than π/2 off m_angle bypasses
            // armor.
            if (!ignoreArmor && m_armor > 0)
            {
                bool hit = true;

                // Do we use armor when the impactLocation is equal to where the thing is?
                if (impactLocation == getLocation())
                {
                    hit = false;
                }
                else if (m_armorCoverage < 2.0 * Math.PI)
                {
                    double impactAngle = Functions.getAngle(getLocation(), impactLocation);

                    if (Functions.arcDistance(m_angle, impactAngle) > m_armorCoverage / 2.0)
                    {
                        hit = false;
                    }
                }

                if (hit)
                {
                    // With armor 0.3, a 10-point hit becomes 7. Armor below 1 always lets at least
                    // 1 through, so armor 0.95 on 10 damage gives 0.5, then 0, then 1. Armor of 1
                    // or more zeroes the hit and sets blockedByArmor.
                    float damageMultiplier = 1.0f - m_armor;
                    damageMultiplier = Functions.clamp(damageMultiplier, 0, 1.0f);
                    trueDamage = (int)(trueDamage * damageMultiplier);

                    if (m_armor < 1.0f)
                    {
                        trueDamage = Math.Max(1, trueDamage);
                    }
                    else
                    {
                        blockedByArmor = true;
                    }
                }
            }
            
            // Crossing from above LastStandHealth to below it pins health at that value. For
            // example, with LastStandHealth 10 and health 25, a 40-point hit leaves 10. A later
            // hit starting from exactly 10 fails the strict previous-health test and can kill.
            m_previousHealth = m_health;
            m_health -= trueDamage;

            if (m_lifeData.LastStandHealth > 0 && m_health < m_lifeData.LastStandHealth &&
                m_previousHealth > m_lifeData.LastStandHealth)
            {
                m_health = m_lifeData.LastStandHealth;
                onLastStand(); 
            }

            // Do not go below zero health (causes the enemy health meter to break during fight sequence)
            if (m_health < 0)
            {
                m_health = 0;
            }
            
            // Zero damage reaches this point only when armor blocked the whole hit. In that case
            // the previous damage record is kept and the crit is dropped.
            if (trueDamage > 0)
            {
                LastDamageTime = World.getElapsedTime();
                LastDamageSource = source;
                m_lastDamageAmount = trueDamage;
            }
            else
            {
                isCrit = false;
            }

            // Size and duration scale with the square-root ratio to the largest damage ever shown.
            // For example, with a record of 100, a 25-point hit gives 5/10 = 0.5, so the scale is
            // lerp(0.8, 1.5, 0.5) = 1.15. A crit raises that to 1.725.
            if (m_lifeData.ShowDamageNumbers)
            {
                if (trueDamage > s_highestDamageGranted)
                {
                    s_highestDamageGranted = trueDamage;
                }
                float value = (float)(Math.Sqrt(trueDamage) /
                    Math.Sqrt(s_highestDamageGranted));

                float scale = MathHelper.Lerp(.8f, 1.5f, value);
                float duration = MathHelper.Lerp(.8f, 1.5f, value);

                if (isCrit)
                {
                    scale *= 1.5f;
                    duration *= 1.5f;
                }

                // The text sits above the thing by its overhead offset plus 50 units times the
                // resolution scale, passed through the z shift.
                Vector2 location = m_location;
                location.Y -= Functions.calcZShift(m_thingData.OverheadOffset +
                    50 * GUIConstants.getResolutionScale());

                // A new text starts when there is none, when the old one has finished, or when it
                // lies more than 40 units away. The squared distance is compared with 1600.
                // Otherwise the hit merges into the running total, so 12 and then 8 shows "-20". A
                // merged text keeps its first duration, and a crit recolors and rescales it.
                if (m_damageText == null || m_damageText.isFinished() ||
                    Functions.distanceSqrd(m_damageText.getLocation(), location) >
                    Functions.sqr(40))
                {
                    m_damageText = AnimationManager.createTextAnimation(location);
                    m_damageText.setDuration(duration);
                    m_damageText.setFadeOutDuration(0.25f);
                    m_damageText.setText("-");
                    m_damageText.addNumber(trueDamage);
                    m_damageText.setFont(Fonts.DAMAGE_TEXT);
                    if (isCrit)
                    {
                        m_damageText.setColor(new Color(255, 138, 0));
                        m_damageText.setOutlineColor(new Color(255, 217, 0));
                        m_damageText.Text.OutlineThickness = 2;
                    }
                    else
                    {
                        m_damageText.setColor(Color.Red);
                        m_damageText.setOutlineColor(new Color(123, 0, 0));
                        m_damageText.Text.OutlineThickness = 2;
                    }

                    m_damageText.setScale(scale);

                    m_previousDamageTotal = trueDamage;
                }
                else
                {   
                    int combinedTotal = m_previousDamageTotal + trueDamage;
                    m_damageText.setText("-");
                    m_damageText.addNumber(combinedTotal);

                    if (isCrit)
                    {
                        m_damageText.setColor(new Color(255, 138, 0));
                        m_damageText.setOutlineColor(new Color(255, 217, 0));
                        m_damageText.Text.OutlineThickness = 2;

                        m_damageText.setScale(scale);
                    }

                    m_previousDamageTotal = combinedTotal;
                }
            }
            
            // Fully blocked hits stop here, after the damage text has been updated. They do not
            // trigger onDamaged, the attacker callback or death.
            if (trueDamage <= 0)
            {
                return false;
            }

            // onDamaged and the attacker's onInflictedDamage run before the death check. The
            // killing blow therefore flashes, shakes and notifies the attacker before onDeath.
            onDamaged(trueDamage, isCrit, source);

            if (source != null)
            {
                Unit sourceUnit = source.getOwner();
                if (sourceUnit != null)
                {
                    sourceUnit.onInflictedDamage(this, source, trueDamage);
                }
            }

            if (m_health <= 0)
            {
                onDeath();
                return true;
            }

            return false;
        }

        /// <summary>
        /// This does nothing at or above maximum health or when dead. Health is clamped to the
        /// maximum, but onHealed receives the requested amount. For example, at 95/100, heal(20)
        /// leaves 100 and reports 20.
        /// </summary>
        public void heal(int amount)
        {
            if (m_health >= getMaxHealth())
            {
                return;
            }

            if (m_health <= 0)
            {
                // We cannot heal from the dead.
                return;
            }

            m_previousHealth = m_health;
            m_health += amount;
            m_health = Functions.clamp(m_health, 0, getMaxHealth());
            onHealed(amount);
        }

        /// <summary>
        /// Zero or negative fractions are ignored. Any positive fraction heals at least 1 point, so
        /// 0.05 × 30 = 1.5 gives 1.
        /// </summary>
        public void healFraction(float fraction)
        {
            if (fraction <= 0)
            {
                return;
            }
            int amount = (int)(fraction * getMaxHealth());

            amount = Math.Max(1, amount);
            heal(amount);
        }

        /// <summary>
        /// Heal numbers merge with the same 40-unit and running-total rule as damage numbers. They
        /// use a fixed 1-second duration, keep playing through pause, and sit at the overhead
        /// offset without the extra 50 units.
        /// </summary>
        protected virtual void onHealed(int amount)
        {
            onHealthChanged();
                
            if (m_healthMeter != null)
            {
                m_healthMeter.onHealed();
            }

            if (m_lifeData.ShowHealNumbers)
            {
                Vector2 location = getLocation();
                location.Y -= Functions.calcZShift(m_thingData.OverheadOffset);

                if (m_healText == null || m_healText.isFinished() ||
                    Functions.distanceSqrd(m_healText.getLocation(), location) >
                    Functions.sqr(40))
                {
                    m_healText = AnimationManager.createTextAnimation(location);
                    m_healText.setDuration(1);
                    m_healText.setPlaysThroughPause();
                    m_healText.setText("+");
                    m_healText.addNumber(amount);
                    m_healText.setFont(Fonts.DAMAGE_TEXT);
                    m_healText.setColor(new Color(0, 239, 69));
                    m_healText.setOutlineColor(new Color(29, 113, 0));
                    m_healText.Text.OutlineThickness = 2;

                    m_previousHealTotal = amount;
                }
                else
                {
                    int combinedTotal = m_previousHealTotal + amount;
                    m_healText.setText("+");
                    m_healText.addNumber(combinedTotal);

                    m_previousHealTotal = combinedTotal;
                }
            }

            ScriptManager.onHealed(this);
        }

        /// <summary>
        /// This scales both the shadow and over-pit decals up to full size over the duration.
        /// scaleOutDecal scales them down to zero.
        /// </summary>
        public void scaleInDecal(float duration)
        {
            m_shadowDecal.scaleOverDuration(1, duration);
            m_overPitDecal.scaleOverDuration(1, duration);
        }

        public void scaleOutDecal(float duration)
        {
            m_shadowDecal.scaleOverDuration(0, duration);
            m_overPitDecal.scaleOverDuration(0, duration);
        }

        /// <summary>
        /// This only toggles visibility. The decals stay registered with the map.
        /// </summary>
        public void hideHealthDecals()
        {
            m_shadowDecal.Visible = false;
            m_overPitDecal.Visible = false;
        }

        public void showHealthDecals()
        {
            m_shadowDecal.Visible = true;
            m_overPitDecal.Visible = true;
        }

        /// <summary>
        /// This runs for every hit that gets past the pit check, including hits that do no damage.
        /// The setter claims the weapon and releases the previous one.
        /// </summary>
        protected virtual void onHit(Weapon source)
        {
            LastHitSource = source;
            LastHitTime = World.getElapsedTime();

            if (source != null)
            {
                source.recordThingHit(this);
            }

            ScriptManager.onHit(this, source);

            setAnimation(m_lifeData.HitGraphic);
        }

        /// <summary>
        /// Regeneration is delayed 0.75 seconds. Feedback is skipped for silent-impact weapons. A
        /// crit doubles the flash speed and the shake distance and speed. A black flash uses a
        /// deeper dim range than the red one.
        /// </summary>
        protected virtual void onDamaged(int amount, bool isCrit, Weapon source)
        {
            m_nextHealthRegen = World.getElapsedTime() + DAMAGE_SHIELD_REGEN_DELAY;

            if (m_lifeData.OnDamagedLootTable != null)
            {
                LootManager.create(m_lifeData.OnDamagedLootTable,
                    getLocation(), 32, this);
            }

            if (source == null || source.getData().SilentImpact == false)
            {
                float critRate = 1.0f;
                if (isCrit)
                {
                    critRate = 2.0f;
                }
                setAnimation(m_lifeData.DamagedGraphic);

                if ((bool)ConfigOptions.ShowUIAnimations && amount > 0 &&
                    m_lifeData.DamageFlashSeconds > 0)
                {
                    Color flashColor = Color.Red;
                    float dimLevel = 0.25f;
                    float dimMax = 0.6f;

                    if (source != null && source.getData().BlackDamageFlash)
                    {
                        flashColor = Color.Black;
                        dimLevel = 0.8f;
                        dimMax = 0.8f;
                    }

                    flashForDuration(flashColor, m_lifeData.DamageFlashSpeed * critRate,
                        m_lifeData.DamageFlashSeconds);
                    setFlashRange(dimLevel, dimMax);
                }

                if (m_lifeData.DamageShakeDistance > 0)
                {
                    OffsetHelper shake = OffsetHelper.create(
                        m_lifeData.DamageShakeDistance * critRate,
                        m_lifeData.DamageShakeSpeed * critRate);
                    shake.setHorizontal();
                    shake.setDuration(m_lifeData.DamageShakeDuration);
                    // With an animation, the shake is handed to it. Otherwise the thing's own
                    // ShakeOffset is driven by a persistent world event that runs updateShake
                    // until isNotShaking reports true.
                    if (m_animation != null)
                    {
                        m_animation.setShakeOffset(shake);
                    }
                    else
                    {
                        ShakeOffset = shake;
                        World.addPersistentGameEvent(updateShake, isNotShaking);
                    }
                }

                // Health is already reduced at this point. SkipHitSoundOnDeath therefore mutes the
                // hit sound on the blow that brought health to zero.
                if (m_lifeData.SkipHitSoundOnDeath == false || isDead() == false)
                {
                    if (LastDamageSource == null ||
                        LastDamageSource.getProjectileData().TriggerHitSound)
                    {
                        AudioManager.PlayCue3D(m_lifeData.HitSound, this);
                    }
                }
            }

            ScriptManager.onDamaged(this);

            onHealthChanged();
        }

        /// <summary>
        /// Thresholds are scanned from the last index down, and the first one above the current
        /// fraction picks its graphic. With [0.66, 0.33], a fraction of 0.2 picks index 1 and 0.5
        /// picks index 0. If the graphic was already showing, the animation does not change and the
        /// transition effect is skipped.
        /// </summary>
        private void onHealthChanged()
        {
            if (m_lifeData.DamageStateThresholds.Count > 0)
            {
                float healthFraction = getHealthFraction();

                for (int a = m_lifeData.DamageStateThresholds.Count - 1;
                    a >= 0; --a)
                {
                    if (healthFraction < m_lifeData.DamageStateThresholds[a])
                    {
                       Animation previous = m_animation;

                        setAnimation(m_lifeData.DamageStateGraphics[a]);

                        if (m_animation == previous)
                        {
                            break;
                        }

                        AnimationManager.create(m_lifeData.DamageStateTransitionFx,
                                this, m_angle);

                        break;
                    }
                }
            }

            // At most one pip is removed per call. For example, with HealthPerPipFx 10 and 5 pips,
            // a drop from 50 to 25 gives 25/10 = 2 < 5, which removes one pip and leaves 4.
            if(m_healthPips != null && m_healthPips.Count > 0 && (m_health / 
                m_lifeData.HealthPerPipFx) < m_healthPips.Count)
            {
                m_healthPips[0].cancel();
                m_healthPips.RemoveAt(0);
            }

            if (hasLowHealth())
            {
                if (m_lowHealth == false)
                {
                    onLowHealth();
                    m_lowHealth = true;
                }
            }
            else
            {
                m_lowHealth = false;
            }

            shrinkToHealthSize();
        }

        /// <summary>
        /// This swaps the texture only when a low-health graphic is set. The transition effect is
        /// created either way.
        /// </summary>
        protected void onLowHealth()
        {
            if (m_lifeData.LowHealthGraphic != null)
            {
                setTexture(AssetManager.getTexture(m_lifeData.LowHealthGraphic));
            }
            AnimationManager.create(m_lifeData.LowHealthTransitionEffect, this, 0);
        }

        /// <summary>
        /// Each loot table rolls its chance at the matching index, so the two loot lists are
        /// parallel. The death visual is chosen in this order: always-dissolve, then the killing
        /// projectile's dissolve unless the thing is immune, then DeathAnimation. A projectile kill
        /// sound replaces DeathSound, while DeathSoundNoOverride always plays.
        /// </summary>
        public virtual void onDeath()
        {
            DeathTime = World.getElapsedTime();
            PlayerManager.getPlayer().scoreKill(this);

            if ((bool)ConfigOptions.DropLoot)
            {
                for (int a = 0; a < m_lifeData.LootTables.Count; ++a)
                {
                    if (RandomMath.RandomChance(m_lifeData.LootDropChances[a]))
                    {
                        LootManager.create(m_lifeData.LootTables[a],
                            getLocation(), 32, this);
                    }
                }
            }

            if (m_lifeData.AlwaysDissolveDeath)
            {
                dissolve(1.0f * m_lifeData.DissolveDurationMultiplier);
                setColor(new Color(0.3f, 0.3f, 0.3f));
            }
            else if (LastDamageSource != null &&
                LastDamageSource.getProjectileData().DissolveVictimDuration > 0 &&
                m_lifeData.ImmuneToDissolveDeath == false)
            {
                ProjectileData data = LastDamageSource.getProjectileData();

                dissolve(data.DissolveVictimDuration * m_lifeData.DissolveDurationMultiplier);
                setColor(new Color(0.3f, 0.3f, 0.3f));

                AnimationManager.create(data.KillFx, getLocation(), m_angle).
                        setZLocation(getZLocation());
            }
            else if (m_lifeData.DeathAnimation != null)
            {
                Animation deathAnimation = AnimationManager.create(
                    m_lifeData.DeathAnimation, getLocation(), m_angle);
                deathAnimation.setZLocation(getZLocation());

                if (deathAnimation.Data.TakeSpawnerColor)
                {
                    deathAnimation.setColor(m_color);
                }
            }

            setAnimation(m_lifeData.DeathGraphic);

            AudioManager.StopOnOwner(this);

            if (LastDamageSource != null &&
                LastDamageSource.getProjectileData().KillSound != null)
            {
                AudioManager.PlayCue3D(
                    LastDamageSource.getProjectileData().KillSound, this);
            }
            else
            {
                AudioManager.PlayCue3D(m_lifeData.DeathSound, this);
            }
            AudioManager.PlayCue3D(m_lifeData.DeathSoundNoOverride, this);

            // The camera shake is skipped if the camera is already shaking, so simultaneous deaths
            // do not stack shakes.
            if (Camera.isShaking() == false && m_lifeData.DeathShakeSpeed > 0)
            {
                Camera.shake(m_lifeData.DeathShakeSpeed,
                    m_lifeData.DeathShakeDistance, 0.25f, Math.PI / 2);
            }

            ScriptManager.onDeath(this, LastDamageSource);
        }

        public virtual int getScoreValue()
        {
            return 0;
        }

        public virtual int getOriginalScoreValue(
            float multiplierPower)
        {
            return getScoreValue();
        }

        /// <summary>
        /// A fall death drops no loot and plays no death animation. The decals are removed
        /// immediately rather than faded, and scripts receive a null killer.
        /// </summary>
        public virtual void onFallDeath()
        {
            DeathTime = World.getElapsedTime();
            PlayerManager.getPlayer().scoreKill(this);

            m_map.removeDecalImmediately(m_shadowDecal);
            m_map.removeDecalImmediately(m_overPitDecal);            

            AudioManager.PlayCue3D(m_lifeData.FallDeathSound, this);
            ScriptManager.onDeath(this, null);
        }

        /// <summary>
        /// A living thing destroyed this way is zeroed and goes through onDeath, so it gets loot,
        /// effects and score. delete zeroes health without calling onDeath.
        /// </summary>
        public override void destroy()
        {
            if (m_health > 0)
            {
                m_health = 0;
                onDeath();
            }

            base.destroy();
        }

        public override void delete()
        {
            m_health = 0;

            base.delete();
        }

        /// <summary>
        /// The early return keeps a second fall from replaying the animation and script. takeDamage
        /// ignores hits while InBottomlessPit is set.
        /// </summary>
        public override void fallIntoBottomlessPit()
        {
            if (InBottomlessPit)
            {
                return;
            }

            base.fallIntoBottomlessPit();

            Targetable = false;
            
            setAnimation(m_lifeData.FallDeathAnimation);

            ScriptManager.onFall(this);
        }

        /// <summary>
        /// This kills only a thing that is still alive, so a thing that is already dead does not
        /// score or play the fall sound twice.
        /// </summary>
        public override void fallPenalty()
        {
            if (m_health > 0)
            {
                m_health = 0;
                onFallDeath();
            }
        }

        /// <summary>
        /// This restores health to m_maxHealth and clears death state and motion. Invulnerability,
        /// targetability and decals are not touched.
        /// </summary>
        public virtual void revive()
        {
            m_health = m_maxHealth;
            LifeStatus = LifeStatus.ALIVE;
            DeathTime = -1;
            m_velocity = Vector2.Zero;
            m_upwardVelocity = 0;
        }

        /// <summary>
        /// The thing is marked dead before teardown. Decals shrink over 0.25 seconds while being
        /// removed. The weapon sources are released through their setters, and every pip is
        /// cancelled before base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            m_health = 0;
            LifeStatus = LifeStatus.DEAD;

            if (m_shadowDecal != null)
            {
                m_shadowDecal.stopFlashing();
                m_shadowDecal.scaleOverDuration(0, 0.25f);
                m_map.removeDecal(m_shadowDecal);
            }

            if (m_overPitDecal != null)
            {
                m_overPitDecal.stopFlashing();
                m_overPitDecal.scaleOverDuration(0, 0.25f);
                m_map.removeDecal(m_overPitDecal);
            }

            if (m_healthMeter != null)
            {
                m_healthMeter.onDelete();
            }

            clearGridRecord();

            LastHitSource = null;
            LastDamageSource = null;

            if (m_healthPips != null)
            {
                foreach (Animation a in m_healthPips)
                {
                    a.cancel();
                }
                m_healthPips.Clear();
            }

            base.Dispose(disposing);
        }

        public bool isAlive()
        {
            if (m_health > 0)
            {
                return true;
            }

            return false;
        }

        public bool isDead()
        {
            return isAlive() == false;
        }

        public int getLastDamageAmount()
        {
            return m_lastDamageAmount;
        }

        /// <summary>
        /// This uses &gt;= so that health above a lowered maximum still counts as full.
        /// </summary>
        public bool isAtMaxHealth()
        {
            return m_health >= getMaxHealth();
        }

        public int getHealth()
        {
            return m_health;
        }

        public int getMaxHealth()
        {
            return m_maxHealth;
        }

        public float getHealthFraction()
        {
            return (float)m_health / (float)getMaxHealth();
        }

        public float getArmor()
        {
            return m_armor;
        }

        /// <summary>
        /// This adds armor, and negative values remove it. Stacking to 1 or more makes every
        /// covered hit deal zero damage.
        /// </summary>
        public void addArmor(float armorChange)
        {
            m_armor += armorChange;
        }

        public float getDamageTakenMultiplier()
        {
            return m_damageTakenMultiplier;
        }

        public void setDamageTakenMultiplier(float damageTaken)
        {
            m_damageTakenMultiplier = damageTaken;
        }

        public virtual bool isPlayerControlled()
        {
            return false;
        }

        public virtual float getSpeed()
        {
            return 0;
        }

        public void addDodging(float amount)
        {
            m_dodging += amount;
        }

        /// <summary>
        /// m_dodging is a counter changed by addDodging. Any positive total counts as dodging.
        /// </summary>
        public bool isDodging()
        {
            return m_dodging > 0;
        }

        public void modifyReflection(float value)
        {
            m_reflecting += value;
        }

        public float getReflectionValue()
        {
            return m_reflecting;
        }

        /// <summary>
        /// The angle is turned around by π and compared with the facing. For example, facing π/2
        /// with angle -π/2 gives π/2, a distance of 0, which is inside any positive coverage.
        /// </summary>
        private bool isReflecting(double angle)
        {
            if (m_reflecting <= 0)
            {
                return false;
            }

            double backwardsAngle = angle + Math.PI;

            if (Functions.arcDistance(m_angle, backwardsAngle) < m_armorCoverage / 2.0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The random roll comes first. Reflection also needs m_reflecting above zero and the angle
        /// inside the armor arc.
        /// </summary>
        public bool shouldReflect(double angle)
        {
            return RandomMath.RandomChance(m_lifeData.ReflectionChance) &&
                isReflecting(angle);
        }

        /// <summary>
        /// Each world start gives 0.25 seconds of invulnerability. When it expires, updateLife
        /// restores any permanent invulnerability from the data or map.
        /// </summary>
        public override void onWorldStart()
        {
            base.onWorldStart();
            m_nextHealthRegen = 0;
            m_invulnerable = false;
            setInvulnerableForDuration(0.25f);
            Targetable = true;
            DeathTime = -1;
            LastHitTime = -1;
            LastHitSource = null;
            LastDamageTime = -1;
            LastDamageSource = null;
            m_lastDamageAmount = 0;
        }

        /// <summary>
        /// Both decals use the thing's vertical offset. The over-pit decal starts fully
        /// transparent, and checkDecals then fades in whichever decal matches the ground below.
        /// m_lifeData must be set.
        /// </summary>
        protected void setupHealthDecals()
        {
            if (m_lifeData.Decal != null)
            {
                Vector2 offset = new Vector2(0, m_offset.Y);

                TextureHandle tex = AssetManager.getTexture(m_lifeData.Decal);
                m_shadowDecal = Decal.create(tex, this, offset, m_map);
                m_shadowDecal.DrawLayer = DrawLayer.DECAL_HIGH;
                m_map.AddDecal(m_shadowDecal);

                if (m_lifeData.OverPitDecal != null)
                {
                    m_overPitDecal = Decal.create(
                        AssetManager.getTexture(m_lifeData.OverPitDecal), this, offset, m_map);
                    m_overPitDecal.DrawLayer = DrawLayer.DECAL_HIGH;
                    m_overPitDecal.FadeOpacity = 0;
                    m_map.AddDecal(m_overPitDecal);
                }

                checkDecals();
            }
        }

        /// <summary>
        /// Over terrain, the shadow fades in and the pit decal fades out over 0.25 seconds. Over a
        /// pit, the reverse happens. m_shadowDecal must already exist.
        /// </summary>
        protected void checkDecals()
        {
            if (isOverTerrain())
            {
                m_shadowDecal.fadeInOverDuration(0.25f);
                if (m_overPitDecal != null)
                {
                    m_overPitDecal.fadeOutOverDuration(0.25f);
                }
            }
            else
            {
                m_shadowDecal.fadeOutOverDuration(0.25f);
                if (m_overPitDecal != null)
                {
                    m_overPitDecal.fadeInOverDuration(0.25f);
                }
            }
        }

        /// <summary>
        /// The comparison is strict, so a health fraction exactly at the threshold is not low.
        /// </summary>
        public bool hasLowHealth()
        {
            if (getHealthFraction() < m_lifeData.LowHealthThreshold)
            {
                return true;
            }

            return false;
        }

        public LifeData.MaterialType getMaterial()
        {
            return m_lifeData.Material;
        }

        /// <summary>
        /// This writes into m_lifeData rather than a per-instance field.
        /// </summary>
        public void setMaterial(LifeData.MaterialType material)
        {
            m_lifeData.Material = material;
        }

        /// <summary>
        /// Upward velocities below 1 are dropped before reaching the base class.
        /// </summary>
        public override void applyUpwardForce(float velocity)
        {
            if (velocity < 1)
            {
                return;
            }

            base.applyUpwardForce(velocity);
        }

        public void addStealth(float stealth)
        {
            m_stealth += stealth;
        }

        public float getStealth()
        {
            return m_stealth;
        }

        /// <summary>
        /// Size runs from 0.1 divided by the squared scale at zero health up to m_thingScale at
        /// full health. For example, scale 1 at half health gives lerp(0.1, 1, 0.5) = 0.55. Scale 2
        /// gives lerp(0.025, 2, 0.5) = 1.0125.
        /// </summary>
        protected void shrinkToHealthSize()
        {
            if(m_lifeData.ShrinksOnDamaged)
            {
                float shrinkOffset = Functions.sqr(m_thingScale);

                float scale = MathHelper.Lerp(0.1f/shrinkOffset, m_thingScale, 
                    getHealthFraction());
                setSize(scale);
            }
        }

        #region Invulnerability Methods

        /// <summary>
        /// Coverage is added in radians to the arc used by both the armor and reflection checks.
        /// </summary>
        public void addArmorCoverage(double coverage)
        {
            m_armorCoverage += coverage;
        }

        /// <summary>
        /// Clearing the deadline stops updateLife from ending this invulnerability. setVulnerable
        /// clears only the flag, so a pending deadline later sets it from the data and map values.
        /// </summary>
        public void setInvulnerable()
        {
            m_invulnerable = true;
            m_invulerableUntilTime = -1;
        }

        public void setVulnerable()
        {
            m_invulnerable = false;
        }

        public bool isInvulnerable()
        {
            return m_invulnerable;
        }

        /// <summary>
        /// Each call replaces the deadline, even one that was later than the new one.
        /// </summary>
        public void setInvulnerableForDuration(float duration)
        {
            m_invulnerable = true;
            m_invulerableUntilTime = World.getElapsedTime() + duration;
        }

        #endregion

        /// <summary>
        /// This handles the life-related script actions. Flash, StopFlashing and Shake do nothing
        /// here. Every action, handled or not, is then passed to the base class.
        /// </summary>
        public override void runScriptAction(ScriptAction script)
        {
            switch (script.m_action)
            {
                case ScriptAction.Action.SetInvulnerable:
                    setInvulnerable();
                    break;
                case ScriptAction.Action.SetVulnerable:
                    setVulnerable();
                    break;
                case ScriptAction.Action.ShowHealthCircle:
                    if (m_healthMeter != null)
                    {
                        m_healthMeter.show();
                    }
                    break;
                case ScriptAction.Action.HideHealthCircle:
                    if (m_healthMeter != null)
                    {
                        m_healthMeter.hide();
                    }
                    break;
                case ScriptAction.Action.SetTargetable:
                    Targetable = true;
                    break;
                case ScriptAction.Action.SetUntargetable:
                    Targetable = false;
                    break;
                case ScriptAction.Action.Flash:
                    break;
                case ScriptAction.Action.StopFlashing:
                    break;
                case ScriptAction.Action.Shake:
                    break;
            }

            base.runScriptAction(script);
        }

        public override bool isLivingThing()
        {
            return true;
        }

        /// <summary>
        /// This scans every unit and clears the AI target of any unit currently aiming at this
        /// thing.
        /// </summary>
        public void clearTargeters()
        {
            foreach (Unit u in UnitManager.getAll())
            {
                if (u.getTargetThing() == this)
                {
                    u.AI.clearTarget();
                }
            }
        }

        /// <summary>
        /// An animation marked OwnerUntargetable, or death, overrides the Targetable flag.
        /// </summary>
        public bool isTargetable()
        {
            if (m_animation != null && m_animation.Data.OwnerUntargetable)
            {
                return false;
            }

            if (isDead())
            {
                return false;
            }

            return Targetable;
        }

        /// <summary>
        /// takeDamage calls this when health is pinned at LastStandHealth. It is empty here.
        /// </summary>
        protected virtual void onLastStand()
        {

        }
    }
}
