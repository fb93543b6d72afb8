/*
 * Pathfinds toward the target. When farther than 300 from it, the unit aims for a point 250 from
 * the target at a random offset and stops 32 short; otherwise it stops at its maximum range. The
 * path is kept in m_moveList and reused until the target has moved 300 or more from where it was
 * when the path was found, or until an invalid destination clears the list. Update does nothing;
 * movement comes from findPath, which UnitAI's state machine calls.
 */
using System;
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Combat;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace FENRELIX.Code.Things.Units.AI
{
    public class MoveAIFlank : MoveAI
    {
        /// <summary>
        /// Path nodes, with the next node to visit at the end and the final node at index 0.
        /// </summary>
        private List<PathfinderNode> m_moveList;
        Vector2 m_previousTargetLocation = Vector2.Zero;
        Vector2 m_prevGoalLocation = Vector2.Zero;
        Vector2 m_prevMoveToLocation = Vector2.Zero;
        
        public MoveAIFlank(MoveAIData data, Map map, Unit owner) :
            base(data, map, owner)
        {
            m_moveList = new List<PathfinderNode>();
        }

        public override void update()
        {
           
        }

        /// <summary>
        /// Pick location opposite the target and a little off to the side
        /// </summary>
        private Vector2 pickFlankLocation(Unit owner, Vector2 targetLocation)
        {
            // Pick location opposite the target and a little off to the side
            double angle = Functions.clampAngle(Functions.getAngle(owner.getLocation(), targetLocation) + Math.PI);
            // The reversed owner-to-target angle is spread by up to 90 degrees either way before
            // the 250 offset is applied.
            angle += RandomMath.RandomDouble(-Math.PI * 0.5, Math.PI * 0.5);
            Vector2 positionChange = Functions.shift(Vector2.Zero, angle, 250);

            return Vector2.Add(targetLocation, positionChange);
        }

        public override Result findPath(Unit owner)
        {
            var target = owner.getTarget();
            target.getTargetThing();
            // From an invalid spot the unit is nudged toward a valid one, and no search is run
            // this time.
            if (!owner.isLocationValid())
            {
                owner.attemptForceToValidLocation();
                return Result.DID_NOT_TRY;
            }
            var targetLocation = target.getLocation();

            if (m_moveList.Count > 0)
            {
                // See if target has moved enough to repath
                double distanceDelta = Functions.distanceSqrd(m_previousTargetLocation, targetLocation);
                // Squared comparison: a target that has moved less than 300 keeps the old path, so
                // no new path is computed.
                double deltaThreshold = Math.Pow(300, 2);
                if (distanceDelta < deltaThreshold)
                {
                    setNextDestination(owner);
                    return Result.FOUND;
                }
            }

            Vector2 goalLocation = targetLocation;
            float stopDistance = owner.getMaxRange(); // Stopping distance for pathfind

            var distance = Functions.distanceSqrd(owner.getLocation(), targetLocation);
            // Beyond 300 the unit heads for a flank point and stops 32 from it; within 300 it
            // paths straight at the target and stops at max range.
            if (distance > Functions.sqr(300))
            {
                goalLocation = pickFlankLocation(owner, targetLocation);
                stopDistance = 32f;
            }

            Pathfinder.calcPath(owner, goalLocation, stopDistance, m_data, m_illegalLocations, m_moveList);

            if (m_moveList.Count > 0)
            {
                m_previousTargetLocation = targetLocation;
                m_prevGoalLocation = goalLocation;
                setNextDestination(owner);
                return Result.FOUND;
            }
            return Result.NOT_FOUND;
        }

        /// <summary>
        /// Walks the path one node at a time. Until the owner is exactly on the last node it is
        /// sent there. On arrival that node is dropped, and if the final node at index 0 is in line
        /// of movement, every intermediate node is discarded.
        /// </summary>
        private void setNextDestination(Unit owner)
        {
            var lastNode = m_moveList[m_moveList.Count - 1];
            Vector2 nextDestination = lastNode.position;
            if (owner.getLocation() == nextDestination)
            {
                // We have arrived at destination
                m_moveList.Remove(lastNode);
                if (m_moveList.Count > 0)
                {
                    var nextNode = m_moveList[0];
                    if (owner.hasLineOfMovement(nextNode.position))
                    {
                        m_moveList.Clear();
                        m_moveList.Add(nextNode);
                    }
                    lastNode = m_moveList[m_moveList.Count - 1];
                    nextDestination = lastNode.position;
                }
            }
            else
            {
                // Set next destination
                owner.moveInput(nextDestination);
            }
        }

        public override void onDestinationInvalid()
        {
            forceRepath();
        }

        public void forceRepath()
        {
            m_moveList.Clear();
        }


        public override void DebugDraw(SpriteBatch spriteBatch)
        {

        }
    }
}
