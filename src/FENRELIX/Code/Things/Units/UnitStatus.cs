/*
 * Tracks whether a unit may move, rotate and attack, and manages the timed effects on it. Each
 * capability can be switched off until a deadline in world elapsed time, and update switches it
 * back on once that deadline has passed. New effects are first staged in m_toAdd and merged into
 * m_effects on the next update. Ended effects are queued in m_toDelete and disposed by
 * cleanupEffects, so m_effects is never changed while it is being iterated. Call init, or the
 * two-argument constructor, before addEffect, because the immunity checks read the owner's data.
 */
using FENRELIX.Code.Combat;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
namespace FENRELIX.Code.Things.Units {
    /*
     * Records the current state of a unit.  Status affecting 
     * effects are managed here.*/
    public sealed class UnitStatus {
        private bool m_canMove;
        public bool CanMove {
            get {
                return m_canMove;
            }
            private set {
                m_canMove = value;
            }
        }
        private bool m_canRotate;
        public bool CanRotate {
            get {
                return m_canRotate;
            }
            private set {
                m_canRotate = value;
            }
        }
        private bool m_canAttack;
        public bool CanAttack {
            get {
                return m_canAttack;
            }
            private set {
                m_canAttack = value;
            }
        }

        /// <summary>
        /// Each deadline is in World elapsed time, and -1 means no disable is pending; update only
        /// tests values above 0.
        /// </summary>
        private float m_disableMoveUntilTime;
        private float m_disableAttackUntilTime;
        private float m_disableRotateUntilTime;

        private Unit m_owner;
        private Map m_map;

        /// <summary>
        /// m_toAdd holds effects applied since the last update, and m_toDelete collects ended
        /// effects until cleanupEffects disposes them.
        /// </summary>
        private List<IEffect> m_toAdd;
        private List<IEffect> m_toDelete;
        private List<IEffect> m_effects;
        
        private const int DEFAULT_SIZE = 16;
        public UnitStatus() {
            m_toAdd = new List<IEffect>(DEFAULT_SIZE);
            m_toDelete = new List<IEffect>(DEFAULT_SIZE);
            m_effects = new List<IEffect>(DEFAULT_SIZE);
        }
        public UnitStatus(Unit owner, Map map) : this() {
            init(owner, map);
        }

        public void init(Unit owner, Map map) {
            m_owner = owner;
            m_map = map;
            reset();
        }
        
        /// <summary>
        /// Each disable deadline is checked on its own, so one capability can come back while the
        /// others stay off.
        /// </summary>
        public void update(float ticksPerSecond) {
            if (m_disableMoveUntilTime > 0 && World.isTimePast(m_disableMoveUntilTime)) {
                CanMove = true;
                m_disableMoveUntilTime = -1;
            }
            if (m_disableRotateUntilTime > 0 && World.isTimePast(m_disableRotateUntilTime)) {
                CanRotate = true;
                m_disableRotateUntilTime = -1;
            }
            if (m_disableAttackUntilTime > 0 && World.isTimePast(m_disableAttackUntilTime)) {
                CanAttack = true;
                m_disableAttackUntilTime = -1;
            }

            //Update and cleanup the effects
            foreach (IEffect e in m_toAdd) {
                m_effects.Add(e);
            }
            m_toAdd.Clear();
            // An effect returns true from update when it has finished; it is only queued here,
            // because removing it inside this foreach would throw.
            foreach (IEffect e in m_effects) {
                if (e.update(ticksPerSecond)) m_toDelete.Add(e);
            }
            cleanupEffects();
        }

        //Disposes all effects in m_toDelete, removes them from m_toAdd and m_effects and clears m_toDelete
        private void cleanupEffects() {
            foreach (IEffect e in m_toDelete) {
                e.Dispose();
                m_effects.Remove(e);
                m_toAdd.Remove(e);
            }
            m_toDelete.Clear();
        }
        /*Clears all status'*/
        public void reset() {
            CanMove = true;
            CanRotate = true;
            CanAttack = true;
            m_disableMoveUntilTime = -1;
            m_disableRotateUntilTime = -1;
            m_disableAttackUntilTime = -1;
            clearEffects();
            cleanupEffects();
        }
        /// <summary>
        /// The same duration is applied to all three capabilities; each one keeps its own later
        /// deadline through the Math.Max in the single methods.
        /// </summary>
        public void disableForDuration(float duration) {
            if (duration <= 0) return;
            disableMoveForDuration(duration);
            disableRotateForDuration(duration);
            disableAttackForDuration(duration);
        }

        /// <summary>
        /// Example: elapsed time 10 and duration 2 give a deadline of 12; a later call at time 11
        /// with duration 0.5 keeps max(12, 11.5) = 12, so a shorter disable never cuts a longer one
        /// short.
        /// </summary>
        public void disableMoveForDuration(float duration) {
            if (duration <= 0) return;
            float tempTime = World.getElapsedTime() + duration;
            m_disableMoveUntilTime = Math.Max(m_disableMoveUntilTime, tempTime);
            CanMove = false;
        }
        public void disableRotateForDuration(float duration) {
            if (duration <= 0) return;
            float tempTime = World.getElapsedTime() + duration;
            m_disableRotateUntilTime = Math.Max(m_disableRotateUntilTime, tempTime);
            CanRotate = false;
        }
        public void disableAttackForDuration(float duration) {
            if (duration <= 0) return;
            float tempTime = World.getElapsedTime() + duration;
            m_disableAttackUntilTime = Math.Max(m_disableAttackUntilTime, tempTime);
            CanAttack = false;
        }

        /// <summary>
        /// Effects are ended here but disposed only by cleanupEffects; reset calls both in that
        /// order.
        /// </summary>
        private void clearEffects() {
            foreach (IEffect e in m_effects) {
                e.end();
                m_toDelete.Add(e);
            }
            foreach (IEffect e in m_toAdd) {
                e.end();
                m_toDelete.Add(e);
            }
        }

        /// <summary>
        /// Only effects already in m_effects are checked, not ones still staged in m_toAdd;
        /// disposal waits for the cleanup at the end of the next update.
        /// </summary>
        public void clearOnCollisionEffects() {
            foreach (IEffect e in m_effects) {
                if (e.getData().ClearOnCollision) {
                    e.end();
                    m_toDelete.Add(e);
                }
            }
        }

        public void clearOnAttackEffects() {
            foreach (IEffect e in m_effects) {
                if (e.getData().ClearOnAttack) {
                    e.end();
                    m_toDelete.Add(e);
                }
            }
        }

        public void clearOnDamageInflictedEffects() {
            foreach (IEffect e in m_effects) {
                if (e.getData().ClearOnDamageInflicted) {
                    e.end();
                    m_toDelete.Add(e);
                }
            }
        }

        public void addEffect(EffectData effectData) {
            addEffect(effectData, null, 0);
        }

        /// <summary>
        /// Skips the stun and DoT immunity checks in addEffect and builds the effect with no source
        /// weapon or damage.
        /// </summary>
        public void addSelfEffect(EffectData data) {
            IEffect effect = EffectFactory.createEffect(data);
            applyEffect(effect);
        }


        /// <summary>
        /// STUN, TEXT_STUN and DISARM are dropped for an ImmuneToStun owner, and DAMAGE_OVER_TIME
        /// is dropped for an ImmuneToDoTs owner, before any effect object is created.
        /// </summary>
        public void addEffect(EffectData data, Weapon source, int damage) {
            if (m_owner.getData().ImmuneToStun && 
                (data.m_type==EffectData.EffectType.STUN||
                 data.m_type==EffectData.EffectType.TEXT_STUN ||
                 data.m_type==EffectData.EffectType.DISARM)) {
                return;
            }
            if (m_owner.getData().ImmuneToDoTs && data.m_type == EffectData.EffectType.DAMAGE_OVER_TIME) {
                return;
            } 
            IEffect effect = EffectFactory.createEffect(data, source, damage);
            applyEffect(effect);
        }


        /// <summary>
        /// Effects are matched by name: when a live one with the same name exists, the new instance
        /// is disposed and the existing one is reapplied, so repeats refresh an effect instead of
        /// stacking. A new effect acts on the owner at once but is only updated after the next
        /// merge.
        /// </summary>
        private void applyEffect(IEffect newEffect) {
            IEffect effect = getEffect(newEffect);
            if (effect == null) {
                newEffect.affectUnit(m_owner);
                m_toAdd.Add(newEffect);
            } else {
                newEffect.Dispose();
                effect.reapply();
            }
        }
        public IEffect getEffect(IEffect newEffect) {
            return getEffect(newEffect.getName());
        }
        /// <summary>
        /// Effects queued for deletion are skipped, so after a clear the same name can be applied
        /// again as a fresh effect.
        /// </summary>
        public IEffect getEffect(String name) {
            foreach (IEffect effect in m_effects) {
                if (effect.getName() == name && !m_toDelete.Contains(effect)) {
                    return effect;
                }
            }
            foreach (IEffect effect in m_toAdd) {
                if (effect.getName() == name && !m_toDelete.Contains(effect)) {
                    return effect;
                }
            }
            return null;
        }
        /// <summary>
        /// Only m_effects is searched, so an effect staged since the last update is not reported
        /// yet.
        /// </summary>
        public bool hasEffectType(EffectData.EffectType effectType) {
            foreach (IEffect e in m_effects) {
                if (e.getType() == effectType) return true;
            }
            return false;
        }
        /*Returns true if it has any effect on it*/
        public bool hasEffect() {
            if (m_effects.Count > 0 || m_toAdd.Count > 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method outside DEBUG builds; each
        /// foreach casts its entries to Effect, so an entry of another IEffect type throws.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void validateStatus() {
            foreach (Effect e in m_effects) {
                IEffect effect = e;
            }
            foreach (Effect e in m_toAdd) {
                IEffect effect = e;
            }
        }
    }
}
