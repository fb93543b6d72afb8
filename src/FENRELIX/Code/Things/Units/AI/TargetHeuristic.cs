/*
 * Scoring strategies an AI unit uses to rank possible targets. getHeuristic builds a fresh
 * strategy object for a SortType, and each subclass records that type and overrides score so that
 * a larger number means more of the named preference. The "highest" and "fastest" scorers return
 * the value itself, while the "lowest", "slowest" and closest scorers return its reciprocal. The
 * health, armor and distance scorers override the LivingThing overload, while the speed scorers
 * override the Unit overload because they call getSpeed on a Unit.
 */
using FENRELIX.Code;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    public class TargetHeuristic
    {
        protected SortType m_sortType;

        /// <summary>
        /// Returns a new instance on every call, or null for a SortType without a case.
        /// </summary>
        public static TargetHeuristic getHeuristic(SortType sortType)
        {
            switch (sortType)
            {
                case SortType.CLOSEST:
                    return new Closest();
                case SortType.LOWEST_HEALTH:
                    return new LowestHealth();
                case SortType.HIGHEST_HEALTH:
                    return new HighestHealth();
                case SortType.SLOWEST:
                    return new Slowest();
                case SortType.FASTEST:
                    return new Fastest();
                case SortType.LOWEST_ARMOR:
                    return new LowestArmor();
                case SortType.HIGHEST_ARMOR:
                    return new HighestArmor();
                default:
                    return null;
            }
        }

        public SortType getTargetType()
        {
            return m_sortType;
        }

        /// <summary>
        /// The base score is 0 for every target, so a subclass must override one of the overloads
        /// to rank anything.
        /// </summary>
        public virtual float score(Unit unit, LivingThing target)
        {
            return 0;
        }

        /// <summary>
        /// A Unit target reaches the LivingThing overload through this forward unless a subclass
        /// overrides it. The target's static type picks the overload, so Slowest and Fastest score
        /// a target typed only as LivingThing as 0.
        /// </summary>
        public virtual float score(Unit unit, Unit target)
        {
            return score(unit, (LivingThing)target);
        }
    }


    public class Closest : TargetHeuristic
    {
        public Closest()
        {
            m_sortType = SortType.CLOSEST;
        }

        public override float score(Unit unit, LivingThing target)
        {
            // Squared distance avoids a square root and keeps the same order: distances 2 and 4
            // score 0.25 and 0.0625. A distance of zero gives positive infinity under float
            // division.
            return 1.0f / Functions.distanceSqrd(unit, target);
        }

    }

    public class LowestHealth : TargetHeuristic
    {
        public LowestHealth()
        {
            m_sortType = SortType.LOWEST_HEALTH;
        }

        public override float score(Unit unit, LivingThing target)
        {
            // Health 20 scores 0.05 and health 50 scores 0.02, so the weaker target gets the
            // larger score.
            return 1.0f / target.getHealth();
        }
    }

    public class HighestHealth : TargetHeuristic
    {
        public HighestHealth()
        {
            m_sortType = SortType.HIGHEST_HEALTH;
        }

        public override float score(Unit unit, LivingThing target)
        {
            return target.getHealth();
        }
    }

    public class Slowest : TargetHeuristic
    {
        public Slowest()
        {
            m_sortType = SortType.SLOWEST;

        }

        public override float score(Unit unit, Unit target)
        {
            // A stationary target with speed 0 scores positive infinity, above any moving target.
            return 1.0f / target.getSpeed();
        }
    }

    public class Fastest : TargetHeuristic
    {
        public Fastest()
        {
            m_sortType = SortType.FASTEST;
        }

        public override float score(Unit unit, Unit target)
        {
            return target.getSpeed();
        }
    }

    public class LowestArmor : TargetHeuristic
    {
        public LowestArmor()
        {
            m_sortType = SortType.LOWEST_ARMOR;
        }

        public override float score(Unit unit, LivingThing target)
        {
            // Zero armor gives positive infinity, which ranks above any armored target.
            return 1.0f / target.getArmor();
        }
    }

    public class HighestArmor : TargetHeuristic
    {
        public HighestArmor()
        {
            m_sortType = SortType.HIGHEST_ARMOR;
        }

        public override float score(Unit unit, LivingThing target)
        {
            return target.getArmor();
        }
    }
}
