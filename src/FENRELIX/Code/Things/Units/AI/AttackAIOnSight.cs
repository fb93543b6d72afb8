/*
 * Fires at the current target whenever the unit can hit it, turning fixed-barrel units to face it
 * first. Each update walks a chain of early exits: no target AI, a retreating move AI, a lost or
 * dead target, or a failed canAttack. All but the first clear the preparing flag that movement AI
 * reads to hold the unit still. When MustCompleteAttack is set, a started attack keeps firing
 * until the weapon enters cooldown or reload.
 */
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units;
using Microsoft.Xna.Framework.Graphics;


namespace FENRELIX.Code.Things.Units.AI
{
    public class AttackAIOnSight : AttackAI
    {
        private int m_lastAttackFrame;

        public AttackAIOnSight(AttackAIData data)
            : base(data)
        {

        }

        public override void update(Unit unit)
        {
            var targetAI = unit.AI.getTargetAI();
            if (targetAI == null)
            {
                return;
            }
            var moveAI = unit.AI.getMoveAI();
            if (moveAI != null && moveAI.isRetreating())
            {
                m_preparingToAttack = false;
                return;
            }
            var weapon = unit.getPrimaryWeapon();
            // Once the weapon is reloading or cooling down, the current attack counts as done,
            // which also releases the MustCompleteAttack lock below.
            if (isBetweenAttacks(weapon))
            {
                m_preparingToAttack = false;
            }
            // Keeps firing without re-checking the target, so an attack already begun is not
            // abandoned when the target changes state.
            if (m_data.MustCompleteAttack && m_preparingToAttack)
            {
                attack(unit);
                return;
            }
            var target = targetAI.getTarget();
            if (target == null)
            {
                m_preparingToAttack = false;
                return;
            }
            LivingThing targetThing = target.getTargetThing();
            if (targetThing == null || !targetThing.isAlive())
            {
                m_preparingToAttack = false;
                return;
            }
            // Aiming happens before the canAttack check, so the unit keeps turning toward a target
            // it cannot yet hit.
            if (shouldAim(unit, targetThing, weapon))
            {
                var angle = Functions.getAngle(unit.getLocation(), targetThing.getLocation());
                unit.rotateInput(angle);
            }
            if (!unit.canAttack(targetThing))
            {
                m_preparingToAttack = false;
                weapon.cancelCharge();
                return;
            }
            attack(unit);
        }

        /// <summary>
        /// Only fixed-barrel weapons need the body turned. The heading is left alone when the unit
        /// cannot rotate, is required to be at its destination and is not, or is moving while
        /// moving attacks are off.
        /// </summary>
        bool shouldAim(Unit unit, LivingThing targetThing, Weapon weapon)
        {
            if (!weapon.getData().FixedBarrel)
            {
                return false;
            }
            if (!unit.canRotate())
            {
                return false;
            }
            if (m_data.OnlyAimAtDestination && !unit.isAtDestination())
            {
                return false;
            }
            if (!m_data.CanAttackWhileMoving && unit.isMoving())
            {
                return false;
            }
            var moveAI = unit.AI.getMoveAI();
            if (moveAI != null && moveAI.getData().StopToRotate)
            {
                // With StopToRotate the unit waits until it has stopped turning for two frames; a
                // rotation on frame 100 blocks aiming on frame 101 and allows it on frame 102.
                if (unit.isRotating() || unit.LastRotationFrame > World.getFrame() - 2)
                {
                    return false;
                }
            }
            return true;
        }

        bool isBetweenAttacks(Weapon weapon)
        {
            // Clip weapons are judged by reload progress, others by cooldown; a nonzero fraction
            // means the weapon is still recovering.
            if (weapon.getData().ClipSize > 0)
            {
                if (weapon.getReloadedFraction() > 0)
                {
                    return true;
                }
            }
            else if (weapon.getCooldownFraction() > 0)
            {
                return true;
            }
            return false;
        }

        void attack(Unit unit)
        {
            m_preparingToAttack = true;
            m_lastAttackFrame = World.getFrame();
            unit.firePrimaryWeapon();
        }
    }
}
