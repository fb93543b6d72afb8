/*
 * Base movement behaviour plus the shared retreat logic. Each update recomputes m_moveDistance
 * from the tick rate and top speed, then runs the retreat check. That check scans for named
 * projectiles or nearby named units, times a retreat window, and on each recheck interval points
 * the unit's target location at a spot away from the threat. Derived classes override update,
 * shouldMove, findPath and the event hooks, which UnitAI calls when moves fail. MoveAIFlank passes
 * the illegal location list to its pathfinder.
 */
using System;
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Combat;
using Microsoft.Xna.Framework.Graphics;


namespace FENRELIX.Code.Things.Units.AI
{
    public class MoveAI
    {
        protected Unit m_owner;
        protected const float MOVE_AMOUNT = 4;
        /// <summary>
        /// Tick rate times top speed, refreshed each update; derived classes use it as the step
        /// length when projecting destinations.
        /// </summary>
        protected float m_moveDistance;
        protected MoveAIData m_data;
        //Retreat data
        protected bool m_retreating;
        protected float m_retreatStartTime;
        /// <summary>
        /// Starts at zero, so the first destination pick happens as soon as elapsed time passes
        /// RetreatRecheckDuration.
        /// </summary>
        protected float m_retreatDestinationPickTime;
        /// <summary>
        /// Filled through markIllegalLocation; UnitAI empties it after every pathfind success or
        /// failure.
        /// </summary>
        protected List<Vector2> m_illegalLocations = new List<Vector2>();
        protected Map m_map;
        /// <summary>
        /// The threat currently fled from, refreshed when a retreat starts or when its window ends.
        /// </summary>
        Thing m_retreatFrom;

        /// <summary>
        /// Outcome of findPath; the base class always reports DID_NOT_TRY.
        /// </summary>
        public enum Result
        {
            FOUND,
            NOT_FOUND,
            DID_NOT_TRY
        }

        public MoveAI(MoveAIData data, Map map, Unit owner)
        {
            m_data = data;
            m_map = map;
            m_owner = owner;
        }

        public virtual void update()
        {
            m_moveDistance = World.getTicksPerSecond() * m_owner.getMaxSpeed();
            updateRetreat(m_owner);
        }

        public virtual void DebugDraw(SpriteBatch spriteBatch)
        {

        }

        /// <summary>
        /// Base rule: move only with a valid target and a unit that can move. With StopToAttack the
        /// unit also holds position while an attack is being prepared, and halts outright once it
        /// can hit the target from where it stands.
        /// </summary>
        public virtual bool shouldMove(Unit unit)
        {
            var target = unit.getTarget();
            if (target == null || !target.isValid())
            {
                return false;
            }
            if (!unit.canMove())
            {
                return false;
            }
            if (m_data.StopToAttack)
            {
                if (unit.AI.isPreparingToAttack())
                {
                    return false;
                }
                var targetThing = target.getTargetThing();
                // CheckMovement.NO asks whether the target can be attacked without moving, so a
                // unit that already can is stopped instead of closing further.
                if (targetThing != null && unit.canAttack(targetThing, Unit.CheckMovement.NO))
                {
                    unit.stopMoving();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Find path to location
        /// </summary>
        /// <returns>FOUND if path is found</returns>
        public virtual Result findPath(Unit owner)
        {
            return Result.DID_NOT_TRY;
        }

        public virtual void onDestinationInvalid()
        {

        }
        
        /// <summary>
        /// Turn failures during a retreat are ignored so the unit keeps fleeing; otherwise they are
        /// handled like an invalid destination.
        /// </summary>
        public virtual void onCannotMakeTurn()
        {
            if (isRetreating())
            {
                return;
            }
            onDestinationInvalid();
        }

        public void markIllegalLocation(Vector2 location)
        {
            m_illegalLocations.Add(location);
        }

        public void clearIllegalLocations()
        {
            m_illegalLocations.Clear();
        }

        public virtual void onTargetLost()
        {

        }
        public MoveAIData getData()
        {
            return m_data;
        }

        /// <summary>
        /// Returns the first threat found, or null when nothing matches. Projectiles match on name
        /// alone, wherever they are, and are checked before units; units must also be closer than
        /// RetreatFromDistance.
        /// </summary>
        protected Thing shouldRetreat(Unit owner)
        {
            // Check for retreat from projectile
            if (m_data.m_retreatFromProjectiles.Count > 0)
            {
                foreach (Projectile projectile in ProjectileManager.getAll())
                {
                    foreach (string name in m_data.m_retreatFromProjectiles)
                    {
                        if (projectile.getName() == name)
                        {
                            return projectile;
                        }
                    }
                }
            }

            // Check for retreat from unit
            if (m_data.m_retreatFromUnits.Count > 0)
            {
                foreach (Unit unit in UnitManager.getAll())
                {
                    foreach (string name in m_data.m_retreatFromUnits)
                    {
                        if (unit.getName() == name &&
                            Functions.distanceSqrd(owner, unit) < Functions.sqr(m_data.RetreatFromDistance))
                        {
                            return unit;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Starts or restarts the retreat window from the current time.
        /// </summary>
        protected void retreat(Unit owner)
        {
            m_retreatStartTime = World.getElapsedTime();
            m_retreating = true;
        }

        public bool isRetreating()
        {
            return m_retreating;
        }

        /// <summary>
        /// True once RetreatDuration has passed since the last retreat start.
        /// </summary>
        protected bool isDoneRetreating()
        {
            if (World.isTimePast(m_retreatStartTime + m_data.RetreatDuration))
            {
                return true;
            }
            return false;
        }

        protected void endRetreat()
        {
            m_retreating = false;
            // Clear target so that we get a new one
            // (We may have been forced to retreat from someone other than our target)
            m_owner.AI.clearTarget();
        }

        /// <summary>
        /// Checks whether or not unit is retreating from attacker
        /// </summary>
        /// <returns>False if we did not pick a retreat destination</returns>
        protected bool updateRetreat(Unit owner)
        {
            // Check if there is anything to retreat from
            if (m_data.m_retreatFromProjectiles.Count == 0 &&
                m_data.m_retreatFromUnits.Count == 0)
            {
                return false;
            }
            // Retreat destinations are written into this target with setTargetLocation rather than
            // passed to a move call.
            var target = owner.getTarget();
            Vector2 destination = Vector2.Zero;
            
            // We are currently attempting to retreat
            if (isRetreating())
            {
                // Check if retreat is over
                if (isDoneRetreating())
                {
                    // When the window ends, threats are scanned again. A remaining threat starts a
                    // fresh window; none ends the retreat and clears the target.
                    m_retreatFrom = shouldRetreat(owner);
                    // Retreat is not over because we have more attackers
                    if (m_retreatFrom != null)
                    {
                        // Start new retreating cycle
                        retreat(owner);
                    }
                    // Retreat is over because no more attackers
                    else
                    {
                        endRetreat();
                    }
                }
            }
            else
            {
                // Check if we should retreat
                m_retreatFrom = shouldRetreat(owner);
                if (m_retreatFrom != null)
                {
                    retreat(owner);
                }
            }

            // Retreat
            if (isRetreating())
            {
                // A new destination is picked at most once per RetreatRecheckDuration. The pick
                // time only advances when a destination is set, so a failed tile search is retried
                // on the next update.
                if (World.isTimePast(m_retreatDestinationPickTime + m_data.RetreatRecheckDuration))
                {
                    // Calculate new destination
                    // Add a little randomness to our retreat angle,
                    // especially if we are frequently failing pathfinds
                    int numFails = m_owner.AI.getNumPathfindFails();
                    // The cone widens by 30 degrees per failed pathfind, capped at six steps. Zero
                    // fails give ±30 degrees, 2 fails give ±90, and 5 or more give ±180, which
                    // allows any direction.
                    var maxNumFails = Math.Min(6, numFails + 1);
                    double randomAngle = Math.PI / 6 * maxNumFails;

                    // Calculate angle away from attacker
                    double angleFromAttacker = Functions.getAngle(m_retreatFrom.getLocation(), owner.getLocation());

                    // Get random angle within the cone
                    var random = RandomMath.RandomDouble(-randomAngle, randomAngle);
                    double angleToMove = angleFromAttacker + random;
                    destination = Functions.shift(owner.getLocation(), angleToMove, m_data.RetreatToDistance);
                    if (m_data.RetreatToTile)
                    {
                        var tile = GridManager.getClosestWalkableTerrainTile(destination, 100);
                        if (tile != null)
                        {
                            // If the chosen tile is within CorneredDistance of the threat, the
                            // unit turns the opposite way, aims CorneredDistance further out and
                            // searches a wider radius of 200 for a tile.
                            if (Functions.withinDistance(tile, m_retreatFrom, m_data.CorneredDistance))
                            {
                                angleToMove = angleToMove + Math.PI;
                                destination = Functions.shift(owner.getLocation(), angleToMove, m_data.RetreatToDistance + m_data.CorneredDistance);
                                tile = GridManager.getClosestWalkableTerrainTile(destination, 200);
                            }
                        }
                        // When no tile is found, the target location is left unchanged.
                        if (tile != null)
                        {
                            destination = tile.getLocation();
                            target.setTargetLocation(destination);
                            m_retreatDestinationPickTime = World.getElapsedTime();
                        }
                    }
                    else
                    {
                        target.setTargetLocation(destination);
                        m_retreatDestinationPickTime = World.getElapsedTime();
                    }

                    // True means a destination pick was attempted this update, whether or not a
                    // tile was found.
                    return true;
                }
            }
            return false;
        }

        public virtual void onGroundShift(Vector2 amount)
        {

        }
    }
}
