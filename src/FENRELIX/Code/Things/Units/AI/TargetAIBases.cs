using System.Collections.Generic;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    public class TargetAIBases : TargetAI
    {
        public TargetAIBases(TargetAIData data, Unit owner)
            : base(data, owner)
        {
        }

        protected override void gatherCandidates(Unit owner, List<LivingThing> candidates)
        {
            // bases are the player's generators: enemies of the player go for them, the player's side guards them
            if ((m_data.Allegiance == Allegiance.FRIENDS) != owner.isPlayerOwned())
            {
                return;
            }
            foreach (Generator generator in GeneratorManager.getAll())
            {
                candidates.Add(generator);
            }
        }
    }
}
