/*
 * Offers every obstacle in the target set; findTarget leaves range, targetability and sight checks
 * to itself and the choice among them to the heuristic.
 */
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    public class TargetAIObstacles : TargetAI
    {
        public TargetAIObstacles(TargetAIData data, Unit owner)
            : base(data, owner)
        {
        }

        protected override void gatherCandidates(Unit owner, List<LivingThing> candidates)
        {
            foreach (Obstacle obstacle in ObstacleManager.get(ObstacleManager.ObstacleSet.TARGETS))
            {
                candidates.Add(obstacle);
            }
        }
    }
}
