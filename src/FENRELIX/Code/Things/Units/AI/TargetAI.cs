/*
 * Chooses and holds a unit's target. Subclasses add candidates in gatherCandidates. findTarget
 * filters them by targetability, squared range and optional line of sight, then keeps the highest
 * score from the heuristic picked by sort type. Targets come from periodic search in update, a
 * FIFO queue, retaliation in onDamaged, and setTarget. Queued and explicit targets are marked
 * assigned, which stops periodic search and the range check in validateTarget. A new thing
 * notifies the owner's AI, and clearing a held target calls onTargetLost. A disable window blocks
 * searching and retaliation.
 */
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GameOptions;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things.Units.AI
{
    public abstract class TargetAI
    {
        /// <summary>
        /// Seconds between automatic searches; findTarget sets the next search time to now plus
        /// this, so at elapsed 10 the next search is due after 11.
        /// </summary>
        private const float SEARCH_INTERVAL = 1.0f;

        public enum Result
        {
            FOUND_IN_QUEUE,
            FOUND,
            NOT_FOUND
        }

        protected TargetAIData m_data;
        protected Unit m_owner;
        private Target m_target = new Target();
        private TargetHeuristic m_heuristic;
        private float m_searchRange;
        /// <summary>
        /// Starting at float.MinValue means the time is already past, so searching works until
        /// disableForDuration is called.
        /// </summary>
        private float m_disabledUntil = float.MinValue;
        private float m_nextSearchTime;
        /// <summary>
        /// True for targets from the queue or setTarget; it stops update from searching again and
        /// lets validateTarget keep the target at any distance.
        /// </summary>
        private bool m_assigned;
        private List<LivingThing> m_queue = new List<LivingThing>();
        /// <summary>
        /// Reused buffer, cleared before and after each use so no candidate references stay alive
        /// between calls.
        /// </summary>
        private List<LivingThing> m_candidates = new List<LivingThing>();

        protected TargetAI(TargetAIData data, Unit owner)
        {
            m_data = data;
            m_owner = owner;
            m_searchRange = owner.getData().VisionRange;
            // Per-owner default sort type; if the data lists sort types and the default is not
            // among them, the first listed one is used, and an empty list accepts the default.
            SortType sortType = Options.getDefaultTargetType(owner.getName());
            if (data.m_sortTypes.Count > 0 && !data.m_sortTypes.Contains(sortType))
            {
                sortType = data.m_sortTypes[0];
            }
            setTargetType(sortType);
        }

        protected abstract void gatherCandidates(Unit owner, List<LivingThing> candidates);

        public void update(Unit unit)
        {
            // Re-searches only while a thing is held, the target is not assigned and the AI is not
            // disabled.
            if (m_assigned || isDisabled() || m_target.getTargetThing() == null)
            {
                return;
            }
            if (World.isTimePast(m_nextSearchTime))
            {
                findTarget(unit);
            }
        }

        public Result findTarget(Unit unit)
        {
            if (isDisabled())
            {
                return Result.NOT_FOUND;
            }
            // Set before gathering, so a search that finds nothing also waits the full interval.
            m_nextSearchTime = World.getElapsedTime() + SEARCH_INTERVAL;
            m_candidates.Clear();
            gatherCandidates(unit, m_candidates);
            // Squared distances avoid a square root: a range of 5 compares against 25.
            float rangeSqrd = Functions.sqr(m_searchRange);
            bool requireLoS = unit.getData().RequireLoS;
            LivingThing best = null;
            float bestScore = 0;
            foreach (LivingThing candidate in m_candidates)
            {
                if (candidate == null || candidate == unit || !candidate.isTargetable())
                {
                    continue;
                }
                if (Functions.distanceSqrd(unit, candidate) > rangeSqrd)
                {
                    continue;
                }
                if (requireLoS && !unit.hasLineOfSight(candidate))
                {
                    continue;
                }
                Unit candidateUnit = candidate as Unit;
                float score = candidateUnit != null ? m_heuristic.score(unit, candidateUnit) : m_heuristic.score(unit, candidate);
                // bestScore starts at 0, so the best == null test lets the first surviving
                // candidate win even with a negative score; strict > keeps the earliest of equal
                // scores in gather order.
                if (best == null || score > bestScore)
                {
                    best = candidate;
                    bestScore = score;
                }
            }
            m_candidates.Clear();
            if (best == null)
            {
                return Result.NOT_FOUND;
            }
            // Not assigned, so this target stays subject to periodic re-search and the range
            // check.
            acquire(best, false);
            return Result.FOUND;
        }

        /// <summary>
        /// Discards queued entries that are the owner or untargetable until one is usable; entries
        /// after it stay queued.
        /// </summary>
        public Result checkTargetQueue()
        {
            while (m_queue.Count > 0)
            {
                LivingThing thing = m_queue[0];
                m_queue.RemoveAt(0);
                if (thing != m_owner && thing.isTargetable())
                {
                    acquire(thing, true);
                    return Result.FOUND_IN_QUEUE;
                }
            }
            return Result.NOT_FOUND;
        }

        public void queueTarget(LivingThing thing)
        {
            m_queue.Add(thing);
        }

        /// <summary>
        /// Without a thing, a stored point keeps the target; a thing is dropped once untargetable,
        /// or when unassigned and beyond search range.
        /// </summary>
        public bool validateTarget(Unit unit)
        {
            LivingThing thing = m_target.getTargetThing();
            if (thing == null)
            {
                if (m_target.isValid())
                {
                    return true;
                }
                clearTarget();
                return false;
            }
            if (!thing.isTargetable() ||
                (!m_assigned && Functions.distanceSqrd(unit, thing) > Functions.sqr(m_searchRange)))
            {
                clearTarget();
                return false;
            }
            return true;
        }

        public void onDamaged(Unit source)
        {
            if (source == null || source == m_owner || m_owner.hasSameTeam(source) || hasTarget() || isDisabled() || !source.isTargetable())
            {
                return;
            }
            m_candidates.Clear();
            gatherCandidates(m_owner, m_candidates);
            // The attacker must be among this AI's own candidates, so attacks from outside its
            // target set are ignored.
            if (m_candidates.Contains(source))
            {
                acquire(source, false);
            }
            m_candidates.Clear();
        }

        public void setTarget(LivingThing thing)
        {
            if (thing == null)
            {
                clearTarget();
                return;
            }
            acquire(thing, true);
        }

        public void setTarget(Vector2 location)
        {
            m_target.set(location);
            m_assigned = true;
            m_owner.AI.onTargetAcquired();
        }

        public void clearTarget()
        {
            // onTargetLost fires only if something was held; clearing an empty target is silent.
            bool hadTarget = m_target.getTargetThing() != null || m_target.isValid();
            m_target.clear();
            m_assigned = false;
            if (hadTarget)
            {
                m_owner.onTargetLost();
            }
        }

        private void acquire(LivingThing thing, bool assigned)
        {
            // Notifies only on a change of thing, but the assigned flag is always rewritten, so
            // re-acquiring the same thing can switch it between assigned and searched.
            if (m_target.getTargetThing() != thing)
            {
                m_target.set(thing);
                m_owner.AI.onTargetAcquired();
            }
            m_assigned = assigned;
        }

        public Target getTarget()
        {
            return m_target;
        }

        public bool hasTarget()
        {
            return m_target.isValid();
        }

        public void disableForDuration(float duration)
        {
            // Measured from the current world time; a later call replaces the window, even with a
            // shorter one.
            m_disabledUntil = World.getElapsedTime() + duration;
        }

        public bool isDisabled()
        {
            return !World.isTimePast(m_disabledUntil);
        }

        public void setSearchRange(float range)
        {
            m_searchRange = range;
        }

        public List<SortType> getTargetTypes()
        {
            return m_data.m_sortTypes;
        }

        public SortType getCurrentTargetType()
        {
            return m_heuristic.getTargetType();
        }

        public void setTargetType(SortType sortType)
        {
            // A sort type with no heuristic falls back to CLOSEST.
            m_heuristic = TargetHeuristic.getHeuristic(sortType) ?? TargetHeuristic.getHeuristic(SortType.CLOSEST);
        }

        /// <summary>
        /// Nearest targetable unfriendly unit by squared distance, or null when there is none.
        /// </summary>
        protected Unit getClosestEnemy(Unit owner)
        {
            Unit closest = null;
            float closestDistance = 0;
            foreach (Unit unit in UnitManager.getUnfriendlyUnits(owner))
            {
                if (!unit.isTargetable())
                {
                    continue;
                }
                float distance = Functions.distanceSqrd(owner, unit);
                if (closest == null || distance < closestDistance)
                {
                    closest = unit;
                    closestDistance = distance;
                }
            }
            return closest;
        }
    }
}
