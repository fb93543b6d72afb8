/*
 * Each update, after the base update, does nothing when shouldMove says no, and when retreating it
 * heads straight for the target's location. Otherwise it walks one step along m_angle.
 * m_nextTurnTime holds the world time of the next turn, and it is reset to 0 when the step ahead
 * is invalid or when onDestinationInvalid is called.
 */
using System;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Wanders in a random direction, turning at random intervals and back towards the tether when too far from it
    /// </summary>
    public class MoveAIRandom : MoveAI
    {
        private double m_angle;
        private float m_nextTurnTime;

        public MoveAIRandom(MoveAIData data, Map map, Unit owner) :
            base(data, map, owner)
        {
            // Starts out walking the way the unit already faces.
            m_angle = owner.getAngle();
        }

        public override void update()
        {
            base.update();
            if (!shouldMove(m_owner))
            {
                return;
            }
            Target target = m_owner.getTarget();
            if (isRetreating() && target != null)
            {
                m_owner.moveInput(target.getLocation(), m_data.SpeedFraction);
                return;
            }
            Vector2 location = m_owner.getLocation();
            if (World.isTimePast(m_nextTurnTime))
            {
                turn(location);
            }
            // The step lies ahead along m_angle, at the larger of m_moveDistance and MOVE_AMOUNT.
            Vector2 destination = Functions.shift(location, m_angle, Math.Max(m_moveDistance, MOVE_AMOUNT));
            if (m_owner.isDestinationValid(destination, true) != DestinationStatus.VALID)
            {
                m_owner.stopMoving();
                m_nextTurnTime = 0;
                return;
            }
            m_owner.moveInput(destination, m_data.SpeedFraction);
        }

        private void turn(Vector2 location)
        {
            // For example, with TetherDistance 100 and the unit 120 from its tether, it turns
            // straight back toward the tether; with TetherDistance 0 every turn is random.
            if (m_data.TetherDistance > 0 && Functions.distanceSqrd(location, m_owner.TetherLocation) > Functions.sqr(m_data.TetherDistance))
            {
                m_angle = Functions.getAngle(location, m_owner.TetherLocation);
            }
            else
            {
                m_angle = RandomMath.RandomAngle();
            }
            // The next turn falls at a random time between RandomTurnIntervalMin and
            // RandomTurnIntervalMax from now.
            m_nextTurnTime = World.getElapsedTime() + RandomMath.RandomFloat(m_data.RandomTurnIntervalMin, m_data.RandomTurnIntervalMax);
        }

        /// <summary>
        /// A unit that cannot move, or is preparing to attack, never moves. With StopToAttack, a
        /// unit that can already attack its valid target without moving is halted here, so this
        /// check can also call stopMoving.
        /// </summary>
        public override bool shouldMove(Unit unit)
        {
            if (!unit.canMove())
            {
                return false;
            }
            if (unit.AI.isPreparingToAttack())
            {
                return false;
            }
            if (m_data.StopToAttack)
            {
                Target target = unit.getTarget();
                if (target != null && target.isValid())
                {
                    LivingThing targetThing = target.getTargetThing();
                    if (targetThing != null && unit.canAttack(targetThing, Unit.CheckMovement.NO))
                    {
                        unit.stopMoving();
                        return false;
                    }
                }
            }
            return true;
        }

        public override void onDestinationInvalid()
        {
            m_nextTurnTime = 0;
        }
    }
}
