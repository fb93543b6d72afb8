/*
 * Supplies units of the configured allegiance whose area crosses the segment from the owner to its
 * nearest targetable enemy, and nothing when there is no enemy. The owner's area holds the
 * segment's start, so with its own allegiance it is added too; findTarget then drops it.
 */
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things.Units.AI
{
    public class TargetAIBlockingUnits : TargetAI
    {
        public TargetAIBlockingUnits(TargetAIData data, Unit owner)
            : base(data, owner)
        {
        }

        protected override void gatherCandidates(Unit owner, List<LivingThing> candidates)
        {
            // units standing on the way to the closest enemy
            Unit enemy = getClosestEnemy(owner);
            if (enemy == null)
            {
                return;
            }
            Vector2 start = owner.getLocation();
            Vector2 end = enemy.getLocation();
            foreach (Unit unit in UnitManager.getByAllegiance(owner, m_data.Allegiance))
            {
                if (Functions.isIntersecting(start, end, unit.getArea()))
                {
                    candidates.Add(unit);
                }
            }
        }
    }
}
