/*
 * Offers each unit returned for the configured allegiance; findTarget then removes the owner,
 * untargetable units and those out of range or sight.
 */
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    public class TargetAIUnits : TargetAI
    {
        public TargetAIUnits(TargetAIData data, Unit owner)
            : base(data, owner)
        {
        }

        protected override void gatherCandidates(Unit owner, List<LivingThing> candidates)
        {
            foreach (Unit unit in UnitManager.getByAllegiance(owner, m_data.Allegiance))
            {
                candidates.Add(unit);
            }
        }
    }
}
