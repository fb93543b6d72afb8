/*
 * Moves a unit toward its target along a path from Pathfinder. findPath first pushes the unit back
 * to a valid spot if needed, and stops it once within the stop distance, facing the target unless
 * retreating. Otherwise it searches anew when no path is left, or when the goal has moved or a
 * destination was rejected and REPATH_INTERVAL has passed, and then steps along the path. The list
 * runs from the end back to the next node, so followPath always works on its last entry.
 */
using System;
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things.Units.AI
{
    public class MoveAIPathfind : MoveAI
    {
        private const float REPATH_INTERVAL = 0.5f;

        protected List<PathfinderNode> m_moveList;
        private Vector2 m_pathGoal;
        private float m_lastPathTime;
        private bool m_repath;

        public MoveAIPathfind(MoveAIData data, Map map, Unit owner) :
            base(data, map, owner)
        {
            m_moveList = new List<PathfinderNode>();
        }

        public override Result findPath(Unit owner)
        {
            Target target = owner.getTarget();
            if (!owner.isLocationValid())
            {
                owner.attemptForceToValidLocation();
                return Result.DID_NOT_TRY;
            }
            Vector2 goal = target.getLocation();
            float stopDistance = getStopDistance(owner, target);
            if (Functions.distanceSqrd(owner.getLocation(), goal) <= Functions.sqr(stopDistance))
            {
                // close enough: wait here, facing what we are after
                m_moveList.Clear();
                owner.stopMoving();
                if (target.getTargetThing() != null && !isRetreating())
                {
                    owner.rotateInput(Functions.getAngle(owner.getLocation(), goal));
                }
                return Result.DID_NOT_TRY;
            }

            // For example, with NodeDistance 16 the goal must drift more than 16 from the last
            // searched goal to count as moved.
            bool goalMoved = Functions.distanceSqrd(m_pathGoal, goal) > Functions.sqr(m_data.NodeDistance);
            if (m_moveList.Count == 0 || ((goalMoved || m_repath) && World.isTimePast(m_lastPathTime + REPATH_INTERVAL)))
            {
                m_repath = false;
                m_pathGoal = goal;
                m_lastPathTime = World.getElapsedTime();
                Pathfinder.calcPath(owner, goal, stopDistance, m_data, m_illegalLocations, m_moveList);
                if (m_moveList.Count == 0)
                {
                    owner.AI.onPathfindFail();
                    return Result.NOT_FOUND;
                }
                owner.AI.onPathfindSuccess();
            }
            followPath(owner);
            return Result.FOUND;
        }

        /// <summary>
        /// With a target thing, no retreat, SuccessDistance not above 0 and a primary weapon, the
        /// unit stops at its maximum range; in every other case it stops at SuccessDistance.
        /// </summary>
        private float getStopDistance(Unit owner, Target target)
        {
            if (target.getTargetThing() == null || isRetreating() || m_data.SuccessDistance > 0 || owner.getPrimaryWeapon() == null)
            {
                return m_data.SuccessDistance;
            }
            return owner.getMaxRange();
        }

        /// <summary>
        /// A node within one step (the larger of m_moveDistance and MOVE_AMOUNT) counts as reached
        /// and is dropped, and in the same call the unit heads for the node after it; reaching the
        /// last node gives no move order.
        /// </summary>
        private void followPath(Unit owner)
        {
            PathfinderNode next = m_moveList[m_moveList.Count - 1];
            if (Functions.distanceSqrd(owner.getLocation(), next.position) <= Functions.sqr(Math.Max(m_moveDistance, MOVE_AMOUNT)))
            {
                // arrived at this node
                m_moveList.RemoveAt(m_moveList.Count - 1);
                if (m_moveList.Count == 0)
                {
                    return;
                }
                next = m_moveList[m_moveList.Count - 1];
            }
            owner.moveInput(next.position, m_data.SpeedFraction);
        }

        public override void onDestinationInvalid()
        {
            m_repath = true;
        }

        public override void onTargetLost()
        {
            m_moveList.Clear();
        }

        /// <summary>
        /// Moves the stored nodes and the last searched goal by the ground shift, so goalMoved
        /// compares the target against the shifted position.
        /// </summary>
        public override void onGroundShift(Vector2 amount)
        {
            foreach (PathfinderNode node in m_moveList)
            {
                node.position += amount;
            }
            m_pathGoal += amount;
        }
    }
}
