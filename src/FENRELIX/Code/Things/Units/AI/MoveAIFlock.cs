/*
 * Flocking movement: each update sums steering vectors and then moves toward the owner's position
 * plus that sum. The vectors come from nearby friendly units using the same move algorithm, a pull
 * back toward the tether location, occasional random turns, and a push away from the first player
 * unit. Every vector is scaled by m_moveDistance, so the weights below are multiples of one step.
 */
using System;
using FENRELIX.Code.Players;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace FENRELIX.Code.Things.Units.AI
{
    public class MoveAIFlock : MoveAI
    {
        float m_nextTurnTime;

        public MoveAIFlock(MoveAIData data, Map map, Unit owner) :
            base(data, map, owner)
        {

        }

        public override void update()
        {
            base.update();
            if (!shouldMove(m_owner))
            {
                return;
            }
            // Neighbours must be friendly, not the owner, share this Algorithm and lie within
            // NeighborhoodDistance; squared distances are compared throughout.
            double maxDistanceSqrd = Functions.sqr(m_data.NeighborhoodDistance);
            Unit closestUnit = null;
            double closestDistanceSquared = double.MaxValue;
            Vector2 locationSum = Vector2.Zero;
            double angleSum = 0;
            int count = 0;

            // Calculate data for flocking
            foreach (Unit unit in UnitManager.getFriendlyUnits(m_owner))
            {
				if (unit == m_owner)
				{
					continue;
				}

                var moveAI = unit.AI.getMoveAI();
                if (moveAI != null)
                {
                    if (moveAI.getData().Algorithm == getData().Algorithm)
                    {
                        var distance = Functions.distanceSqrd(m_owner, unit);
                        if (distance < maxDistanceSqrd)
                        {
                            count++;
                            if (distance < closestDistanceSquared)
                            {
                                closestDistanceSquared = distance;
                                closestUnit = unit;
                            }
                            locationSum += unit.getLocation();
                            angleSum += unit.getAngle();
                        }
                    }
                }
            }

            var myPosition = m_owner.getLocation();

            // Seperation
            var tetherDistanceSquared = Functions.distanceSqrd(myPosition, m_owner.TetherLocation);
            // Despite its name, this vector accumulates every steering term and becomes the final
            // offset.
            var seperation = Vector2.Zero;
            if (count > 0)
            {
                // Alignment
                Vector2 averageToFollowLocation = locationSum / count;
                double averageToFollowAngle = angleSum / count;

                // Seperation
                if (closestUnit != null)
                {
                    Vector2 tmp = myPosition - closestUnit.getLocation();
                    if (tmp != Vector2.Zero)
                    {
                        tmp.Normalize();
                    }
                    // Separation grows as the nearest neighbour gets closer. With CrowdingDistance
                    // 50 and a neighbour 25 away, magnitude is 2500/625 = 4, a push of 12 steps.
                    // The small constant keeps a zero distance from dividing by zero.
                    float magnitude = (float)(Functions.sqr(m_data.CrowdingDistance) / (closestDistanceSquared + 0.0001f));
                    
                    Vector2 multiplyResult;
                    Vector2.Multiply(ref tmp, m_moveDistance * magnitude * 3, out multiplyResult);
                    seperation += multiplyResult;
                }

                // Alignment
                var direction = averageToFollowAngle;
                var distance = Functions.shift(Vector2.Zero, direction, m_moveDistance) * 2;
                seperation += distance;

                // Cohesion
                Vector2 multiplyResult2;
                // Cohesion adds one step toward the neighbours' centre.
                var delta = averageToFollowLocation - myPosition;
                if (delta != Vector2.Zero)
                {
                    delta.Normalize();
                }
                Vector2.Multiply(ref delta, m_moveDistance * 1, out multiplyResult2);

                seperation += multiplyResult2;
            }

            // Align to leader
            if (m_data.TetherDistance > 0 && tetherDistanceSquared > Functions.sqr(m_data.TetherDistance))
            {
                // Seperation            
                var tmp = m_owner.TetherLocation - myPosition;
                tmp.Normalize();
                // Beyond TetherDistance the pull grows with the squared ratio; at twice the
                // distance magnitude is 4, a pull of 20 steps. A TetherDistance of zero disables
                // it.
                var magnitude = (float)(tetherDistanceSquared / Functions.sqr(m_data.TetherDistance));

                Vector2 multiplyResult;
                Vector2.Multiply(ref tmp, m_moveDistance * magnitude * 5, out multiplyResult);
                seperation += multiplyResult;
            }
            // Random turn
            else if (World.isTimePast(m_nextTurnTime))
            {
                // The random nudge of nine steps fires only when the tether pull is not active,
                // then reschedules itself between RandomTurnIntervalMin and RandomTurnIntervalMax.
                Vector2 randomDirection = RandomMath.RandomDirection();
                Vector2 randomDestination;
                Vector2.Multiply(ref randomDirection, m_moveDistance * 9, out randomDestination);
                seperation += randomDestination;
                m_nextTurnTime = World.getElapsedTime() + RandomMath.RandomFloat(m_data.RandomTurnIntervalMin, m_data.RandomTurnIntervalMax);
            }

            // Scoot away from player if too close
            PlayerUnit client = PlayerManager.getFirstPlayerUnit();
            var distanceSquared = Functions.distanceSqrd(m_owner, client);
            if (distanceSquared < Functions.sqr(300.0))
            {
                double angleAway = 0;
                var angleToClient = Functions.getAngle(m_owner, client);
                // If the player lies within 60 degrees of the unit's facing, it sidesteps left or
                // right at random; otherwise it heads straight away.
                if (Functions.arcDistance(angleToClient, m_owner.getAngle()) < Math.PI / 3)
                {
                    angleAway = angleToClient + (Math.PI / 2) * RandomMath.RandomSignFlip();
                }
                else
                {
                    angleAway = angleToClient + Math.PI;
                }

                // Strength rises as the player closes: at 150 away, magnitude is 90000/22500 = 4,
                // then scaled by seven.
                var magnitude = (float)(Functions.sqr(300.0) / distanceSquared);
                var playerAvoid = Functions.shift(Vector2.Zero, angleAway, m_moveDistance * magnitude) * 7;
                seperation += playerAvoid;
            }

            // Check for 0
            if (seperation == Vector2.Zero)
            {
                // With no steering at all, the unit keeps moving one step along its goal angle.
                seperation = Functions.shift(Vector2.Zero , m_owner.getGoalAngle(), m_moveDistance);
            }

            // Add final vector to get destination
            Vector2 destination = myPosition + seperation;

            // Move towards destination
            m_owner.moveInput(destination, m_data.SpeedFraction);
        }

        public override void onDestinationInvalid()
        {
            m_owner.stopMoving();
        }

        /// <summary>
        /// Turn failures are ignored here, unlike the base class, which treats them as an invalid
        /// destination.
        /// </summary>
        public override void onCannotMakeTurn()
        {
        }

        /// <summary>
        /// A unit that can attack while moving always moves. Otherwise it holds while preparing an
        /// attack or when it can already attack the target without moving.
        /// </summary>
        public override bool shouldMove(Unit unit)
        {
            if (!unit.canMove())
            {
                return false;
            }
            if (unit.AI.canAttackWhileMoving())
            {
                return true;
            }
            if (unit.AI.isPreparingToAttack())
            {
                return false;
            }
            var target = unit.getTarget();
            if (target != null && target.isValid())
            {
                var targetThing = target.getTargetThing();
                if (targetThing != null && unit.canAttack(targetThing, Unit.CheckMovement.NO))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
