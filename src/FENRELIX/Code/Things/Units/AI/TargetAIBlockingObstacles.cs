/*
 * Supplies the obstacles in the target set that stop units and whose area crosses the straight
 * segment from the owner to its nearest targetable enemy. With no such enemy nothing is added and
 * findTarget finds nothing. The segment is rebuilt on each search, so it follows both units as
 * they move.
 */
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things.Units.AI
{
    public class TargetAIBlockingObstacles : TargetAI
    {
        public TargetAIBlockingObstacles(TargetAIData data, Unit owner)
            : base(data, owner)
        {
        }

        protected override void gatherCandidates(Unit owner, List<LivingThing> candidates)
        {
            // breakable obstacles standing on the way to the closest enemy
            Unit enemy = getClosestEnemy(owner);
            if (enemy == null)
            {
                return;
            }
            Vector2 start = owner.getLocation();
            Vector2 end = enemy.getLocation();
            foreach (Obstacle obstacle in ObstacleManager.get(ObstacleManager.ObstacleSet.TARGETS))
            {
                if (obstacle.stopsUnits() && Functions.isIntersecting(start, end, obstacle.getArea()))
                {
                    candidates.Add(obstacle);
                }
            }
        }
    }
}
