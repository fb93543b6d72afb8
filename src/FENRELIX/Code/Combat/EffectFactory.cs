/*
 * Central entry point for combat effects. initPool sets up one object pool per effect type and
 * must run before any effect is created. createEffect maps an EffectData's type to the matching
 * pooled effect class and hands it back as IEffect. The caller keeps the effect until disposing it
 * returns it to its pool. Only the damage over time branch uses the weapon source and the damage
 * figure; every other branch builds its effect without a source. logPoolStats forwards to each
 * class.
 */
using System;
using System.Linq;

using FENRELIX.Code.Things;

namespace FENRELIX.Code.Combat
{
    public static class EffectFactory
    {

        /// <summary>
        /// Registers 22 pools, one per effect class. Before this runs each class's static pool is
        /// null, and its createEffect would fail on Fetch. A new effect type needs an entry here as
        /// well as a case in createEffect.
        /// </summary>
        public static void initPool()
        {
            SpeedEffect.initPool();
            Rotationffect.initPool();
            GripEffect.initPool();
            ArmorEffect.initPool();
            ArmorCoverageEffect.initPool();
            DamageOutputEffect.initPool();
            DamageTakenEffect.initPool();
            DamageOverTime.initPool();
            HealOverTime.initPool();
            CriticalFireChanceEffect.initPool();
            DeflectEffect.initPool();
            DisarmEffect.initPool();
            DisableOnHitEffect.initPool();
            DisableInputEffect.initPool();
            WeaponFireEffect.initPool();
            WeaponSwapEffect.initPool();
            ProjectileDefenseEffect.initPool();
            DodgeEffect.initPool();
            SizeEffect.initPool();
            StealthEffect.initPool();
            MaterialEffect.initPool();
            InvulnerableEffect.initPool();
        }

        /// <summary>
        /// Shortcut with no source and zero damage. A damage over time effect with a positive
        /// Modifier built this way gets an amount of 1, from the floor of one applied below.
        /// </summary>
        public static IEffect createEffect(EffectData data)
        {
            return createEffect(data, null, 0);
        }

        /// <summary>
        /// Returns null for any type without a case, so callers must check the result. The source
        /// and damage arguments matter only in the damage over time case.
        /// </summary>
        public static IEffect createEffect(EffectData data, Weapon source, int damage)
        {
            switch (data.m_type)
            {

                case (EffectData.EffectType.SPEED):
                    return SpeedEffect.createEffect(data);
                case (EffectData.EffectType.ROTATION):
                    return Rotationffect.createEffect(data);
                case (EffectData.EffectType.GRIP):
                    return GripEffect.createEffect(data);
                case (EffectData.EffectType.ARMOR):
                    return ArmorEffect.createEffect(data);
                case (EffectData.EffectType.ARMOR_COVERAGE):
                    return ArmorCoverageEffect.createEffect(data);
                case (EffectData.EffectType.DAMAGE_OUTPUT):
                    return DamageOutputEffect.createEffect(data);
                case (EffectData.EffectType.DAMAGE_TAKEN):
                    return DamageTakenEffect.createEffect(data);
                case (EffectData.EffectType.DAMAGE_OVER_TIME):
                    // Only this effect keeps the source weapon, which it credits each time it
                    // deals damage.
                    var effect = DamageOverTime.createEffect(data, source);
                    // The Modifier acts as a fraction of the hit's damage. A Modifier of 0.25 with
                    // 10 damage gives 2.5, truncated to 2. A Modifier of 0.05 with 10 damage gives
                    // 0.5, truncated to 0 and raised to the minimum of 1. A Modifier of zero or
                    // below leaves the amount unset here.
                    if (effect.getModifier() > 0)
                    {
                        effect.setAmount(Math.Max(1, (int)((effect.getModifier()) * damage)));
                    }
                    return effect;
                case (EffectData.EffectType.HEAL_OVER_TIME):
                    return HealOverTime.createEffect(data);
                case (EffectData.EffectType.CRITICAL_FIRE_CHANCE):
                    return CriticalFireChanceEffect.createEffect(data);
                case (EffectData.EffectType.DEFLECT):
                    return DeflectEffect.createEffect(data);
                case (EffectData.EffectType.DISARM):
                    return DisarmEffect.createEffect(data);
                case (EffectData.EffectType.DISABLE_ON_HIT):
                    return DisableOnHitEffect.createEffect(data);
                case (EffectData.EffectType.DISABLE_INPUT):
                    return DisableInputEffect.createEffect(data);
                case (EffectData.EffectType.WEAPON_FIRE):
                    return WeaponFireEffect.createEffect(data);
                case (EffectData.EffectType.WEAPON_SWAP):
                    return WeaponSwapEffect.createEffect(data);
                case (EffectData.EffectType.PROJECTILE_DEFENSE):
                    return ProjectileDefenseEffect.createEffect(data);
                case (EffectData.EffectType.DODGE):
                    return DodgeEffect.createEffect(data);
                case (EffectData.EffectType.SIZE):
                    return SizeEffect.createEffect(data);
                case (EffectData.EffectType.STEALTH):
                    return StealthEffect.createEffect(data);
                case (EffectData.EffectType.MATERIAL):
                    return MaterialEffect.createEffect(data);
                case (EffectData.EffectType.INVULNERABLE):
                    return InvulnerableEffect.createEffect(data);
                // An unhandled type produces null rather than an exception.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Forwards to each effect class's own logPoolStats, in the same order as initPool.
        /// </summary>
        public static void logPoolStats()
        {
            SpeedEffect.logPoolStats();
            Rotationffect.logPoolStats();
            GripEffect.logPoolStats();
            ArmorEffect.logPoolStats();
            ArmorCoverageEffect.logPoolStats();
            DamageOutputEffect.logPoolStats();
            DamageTakenEffect.logPoolStats();
            DamageOverTime.logPoolStats();
            HealOverTime.logPoolStats();
            CriticalFireChanceEffect.logPoolStats();
            DeflectEffect.logPoolStats();
            DisarmEffect.logPoolStats();
            DisableOnHitEffect.logPoolStats();
            DisableInputEffect.logPoolStats();
            WeaponFireEffect.logPoolStats();
            WeaponSwapEffect.logPoolStats();
            ProjectileDefenseEffect.logPoolStats();
            DodgeEffect.logPoolStats();
            SizeEffect.logPoolStats();
            StealthEffect.logPoolStats();
            MaterialEffect.logPoolStats();
            InvulnerableEffect.logPoolStats();
        }
    }
}
