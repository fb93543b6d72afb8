/*
 * Coordinates one unit's targeting, movement and attacking. Each update first runs a small state
 * machine that validates or finds a target and asks the active move AI for a path, then updates
 * the target, move and attack AIs in that order. Two move AIs are held, one for when a target
 * exists and one for when none does, and target events swap between them. Pathfind outcomes are
 * counted here and feed the retreat cone in MoveAI. Any of the three parts may be null when the
 * map thing or unit data leaves it out.
 */
using System.Collections.Generic;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Things.Units.AI
{
    public sealed class UnitAI
    {
        private TargetAI m_targetAI;
        private MoveAI m_moveAiNoTarget;
        private MoveAI m_moveAiTarget;
        /// <summary>
        /// The active move AI, always one of the two above or null.
        /// </summary>
        private MoveAI m_moveAI;
        private AttackAI m_attackAI;
        /// <summary>
        /// Counts pathfind-related failures since the last success; reset only by onPathfindSuccess
        /// and defaults.
        /// </summary>
        private int m_numPathfindFails;

        private Unit Owner { get; set; }

        public enum State
        {
            START,
            VALIDATE_TARGET,
            FIND_TARGET,
            FIND_PATH,
            END
        }

        public UnitAI() {}
        public UnitAI(UnitData data, Unit owner, Map map) : this()
        {
            init(data, owner, map);
        }

        private void defaults()
        {
            m_targetAI = null;
            m_moveAiNoTarget = null;
            m_moveAiTarget = null;
            m_moveAI = null;
            m_attackAI = null;
            m_numPathfindFails = 0;
        }

        /// <summary>
        /// Target AI is created first because enableMoveAI reads it to choose the starting move AI.
        /// A null map thing enables all three parts; otherwise its flags choose which ones exist.
        /// </summary>
        public void init(UnitData data, Unit owner, Map map)
        {
            defaults();
            Owner = owner;
            var mapThing = owner.getMapThing();
            if (mapThing == null || mapThing.m_useTargetAI)
            {
                m_targetAI = createTargetAI(data.m_targetAIData, owner);
            }
            if (mapThing == null || mapThing.m_useMoveAI)
            {
                enableMoveAI(data, map);
            }
            if (mapThing == null || mapThing.m_useAttackAI)
            {
                enableAttackAI(data, map);
            }
        }

        public void enableMoveAI(UnitData data, Map map)
        {
            m_moveAiNoTarget = createMoveAI(data.m_moveAiNoTargetData, map);
            // Without separate target movement data, the same MoveAI instance serves both roles,
            // so swapping on target events changes nothing.
            if (data.m_moveAiTargetData != null)
            {
                m_moveAiTarget = createMoveAI(data.m_moveAiTargetData, map);
            }
            else
            {
                m_moveAiTarget = m_moveAiNoTarget;
            }
            if (m_targetAI != null && m_targetAI.getTarget() != null && m_targetAI.getTarget().getTargetThing() != null)
            {
                m_moveAI = m_moveAiTarget;
            }
            else
            {
                m_moveAI = m_moveAiNoTarget;
            }
        }

        public void disableMoveAI()
        {
            m_moveAiNoTarget = null;
            m_moveAiTarget = null;
            m_moveAI = null;
        }

        public void enableAttackAI(UnitData data, Map map)
        {
            m_attackAI = createAttackAI(data.m_attackAIData, map);
        }

        public void disableAttackAI()
        {
            m_attackAI = null;
        }

        public void update(Unit unit)
        {
            // The state machine runs before the per-part updates, so a target found or path chosen
            // here is used by the move and attack AIs in the same update.
            runStateMachine();
            if (m_targetAI != null)
            {
                m_targetAI.update(unit);
            }
            if (m_moveAI != null)
            {
                m_moveAI.update();
            }
            if (m_attackAI != null)
            {
                m_attackAI.update(unit);
            }
        }

        private bool hasTargetAI()
        {
            return m_targetAI != null;
        }

        /// <summary>
        /// Skips all work for units that can neither move nor attack, and for units without target
        /// AI. The loop always ends: no state leads back to an earlier one, so the longest run is
        /// VALIDATE_TARGET, FIND_TARGET, FIND_PATH, then END.
        /// </summary>
        private void runStateMachine()
        {
            if (!Owner.canMove() && !Owner.canAttack()) return;
            if (!hasTargetAI()) return;
            State state;
            if (m_targetAI.hasTarget())
            {
                state = State.VALIDATE_TARGET;
            }
            else
            {
                clearTarget();
                state = State.FIND_TARGET;
            }
            while (state != State.END)
            {
                switch (state)
                {
                    case State.VALIDATE_TARGET:
                        state = validateTarget();
                        break;
                    case State.FIND_TARGET:
                        state = findTarget();
                        break;
                    case State.FIND_PATH:
                        state = findPath();
                        break;
                    default:
                        state = State.END;
                        break;
                }
            }
        }

        private State validateTarget()
        {
            if (!m_targetAI.validateTarget(Owner))
            {
                return State.FIND_TARGET;
            }
            return State.FIND_PATH;
        }

        /// <summary>
        /// A disabled target AI ends the cycle. The queue is checked before a full search, and only
        /// a FOUND_IN_QUEUE result from either call leads on to pathfinding; any other result ends
        /// the cycle.
        /// </summary>
        private State findTarget()
        {
            if (m_targetAI.isDisabled())
            {
                return State.END;
            }
            var result = m_targetAI.checkTargetQueue();
            if (result != TargetAI.Result.FOUND_IN_QUEUE)
            {
                result = m_targetAI.findTarget(Owner);
            }
            if (result == TargetAI.Result.FOUND_IN_QUEUE)
            {
                return State.FIND_PATH;
            }
            else
            {
                return State.END;
            }
        }

        public State findPath()
        {
            if (m_moveAI == null)
            {
                return State.END;
            }
            // A move AI that declines to move, for example while an attack is being prepared, gets
            // no pathfind.
            if (!m_moveAI.shouldMove(Owner))
            {
                return State.END;
            }
            // The Result is discarded, and the state machine always ends after this step.
            m_moveAI.findPath(Owner);
            return State.END;
        }

        public Target getTarget()
        {
            if (m_targetAI == null)
            {
                return null;
            }
            return m_targetAI.getTarget();
        }

        public void pickTarget(Unit unit)
        {
            if (m_targetAI != null)
            {
                m_targetAI.findTarget(unit);
            }
        }

        public void clearTarget()
        {
            if (m_targetAI != null)
            {
                m_targetAI.clearTarget();
            }
        }

        /// <summary>
        /// Unlike getTarget, the target-type accessors below require a target AI, and stopAttacking
        /// requires an attack AI.
        /// </summary>
        public List<SortType> getTargetTypes()
        {
            return m_targetAI.getTargetTypes();
        }

        public SortType getCurrentTargetType()
        {
            return m_targetAI.getCurrentTargetType();
        }

        public void setTargetType(SortType targetType)
        {
            m_targetAI.setTargetType(targetType);
        }

        public void stopAttacking()
        {
            m_attackAI.stopAttacking();
        }

        public bool isPreparingToAttack()
        {
            if (m_attackAI == null)
            {
                return false;
            }
            return m_attackAI.isPreparingToAttack();
        }

        /// <summary>
        /// With no attack AI, movement is never held back for attacking.
        /// </summary>
        public bool canAttackWhileMoving()
        {
            if (m_attackAI == null)
            {
                return true;
            }
            return m_attackAI.canAttackWhileMoving();
        }

        public TargetAI getTargetAI()
        {
            return m_targetAI;
        }

        public MoveAI getMoveAI()
        {
            return m_moveAI;
        }

        public AttackAI getAttackAI()
        {
            return m_attackAI;
        }

        public void onDamaged(Unit source)
        {
            if (m_targetAI != null)
            {
                m_targetAI.onDamaged(source);
            }
        }

        /// <summary>
        /// The old move AI is notified before it is replaced by the no-target one.
        /// </summary>
        public void onTargetLost()
        {
            if (m_moveAI != null)
            {
                m_moveAI.onTargetLost();
            }
            m_moveAI = m_moveAiNoTarget;
        }

        public void onTargetAcquired()
        {
            m_moveAI = m_moveAiTarget;
        }

        public void onDestinationInvalid()
        {
            var moveAi = getMoveAI();
            if (moveAi != null)
            {
                moveAi.onDestinationInvalid();
            }
            // Invalid destinations and failed turns both count as pathfind failures, widening the
            // retreat cone in MoveAI.
            m_numPathfindFails++;
        }

        public void onCannontMakeTurn()
        {
            var moveAi = getMoveAI();
            if (moveAi != null)
            {
                moveAi.onCannotMakeTurn();
            }
            m_numPathfindFails++;
        }

        public int getNumPathfindFails()
        {
            return m_numPathfindFails;
        }

        /// <summary>
        /// Expects an active move AI for its timeout. Moving is disabled for a random 50% to 150%
        /// of FailedPathfindTimeout (a timeout of 2 gives 1 to 3), which spreads the retries of
        /// units that failed at the same time.
        /// </summary>
        public void onPathfindFail()
        {
            m_numPathfindFails++;
            var retryDuration = m_moveAI.getData().FailedPathfindTimeout;
            retryDuration = RandomMath.RandomFloat(retryDuration * 0.5f, retryDuration * 1.5f);
            Owner.Status.disableMoveForDuration(retryDuration);
            Owner.setIdleAnimation();
            if (m_moveAI != null)
            {
                m_moveAI.clearIllegalLocations();
            }
        }

        /// <summary>
        /// Success resets the failure count and the illegal-location list.
        /// </summary>
        public void onPathfindSuccess()
        {
            m_numPathfindFails = 0;
            if (m_moveAI != null)
            {
                m_moveAI.clearIllegalLocations();
            }
        }

        /// <summary>
        /// Picks the target AI class from ThingSet; null data or an unlisted set yields no target
        /// AI.
        /// </summary>
        private TargetAI createTargetAI(TargetAIData data, Unit owner)
        {
            if (data == null)
            {
                return null;
            }
            if (data.ThingSet == ThingSet.UNITS)
            {
                return new TargetAIUnits(data, owner);
            }
            else if (data.ThingSet == ThingSet.BASES)
            {
                return new TargetAIBases(data, owner);
            }
            else if (data.ThingSet == ThingSet.OBSTACLES)
            {
                return new TargetAIObstacles(data, owner);
            }
            else if (data.ThingSet == ThingSet.BLOCKING_UNITS)
            {
                return new TargetAIBlockingUnits(data, owner);
            }
            else if (data.ThingSet == ThingSet.BLOCKING_OBSTACLES)
            {
                return new TargetAIBlockingObstacles(data, owner);
            }
            return null;
        }

        /// <summary>
        /// Same pattern keyed on MoveAlgorithm; each move AI receives Owner, so init must set Owner
        /// before this runs.
        /// </summary>
        private MoveAI createMoveAI(MoveAIData data, Map map)
        {
            if (data == null)
            {
                return null;
            }
            if (data.Algorithm == MoveAlgorithm.RANDOM)
            {
                return new MoveAIRandom(data, map, Owner);
            }
            else if (data.Algorithm == MoveAlgorithm.PATHFIND)
            {
                return new MoveAIPathfind(data, map, Owner);
            }
            else if (data.Algorithm == MoveAlgorithm.AVOID_AND_FLEE)
            {
                return new MoveAIAvoidAndFlee(data, map, Owner);
            }
            else if (data.Algorithm == MoveAlgorithm.FLANK)
            {
                return new MoveAIFlank(data, map, Owner);
            }
            else if (data.Algorithm == MoveAlgorithm.FLOCK)
            {
                return new MoveAIFlock(data, map, Owner);
            }
            else if (data.Algorithm == MoveAlgorithm.WEAPON)
            {
                return new MoveAIWeapon(data, map, Owner);
            }
            return null;
        }

        /// <summary>
        /// Keyed on AttackAlgorithm; null data or an unlisted algorithm returns null, leaving the
        /// unit without attacks.
        /// </summary>
        public AttackAI createAttackAI(AttackAIData data, Map map)
        {
            if (data == null)
            {
                return null;
            }
            if (data.Algorithm == AttackAlgorithm.ON_SIGHT)
            {
                return new AttackAIOnSight(data);
            }
            else if (data.Algorithm == AttackAlgorithm.RANDOM)
            {
                return new AttackAIRandom(data, map);
            }
            else if (data.Algorithm == AttackAlgorithm.INTERVAL)
            {
                return new AttackAIInterval(data);
            }
            return null;
        }
    }
}
