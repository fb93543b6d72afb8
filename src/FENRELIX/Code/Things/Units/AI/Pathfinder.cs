/*
 * Finds a way for a unit with an A* search over a grid of points spaced NodeDistance apart (at
 * least 8). The grid is laid out from the unit's location and points are created as they are
 * reached; the result is then thinned. calcPath keeps the search inputs in static fields and tries
 * the trivial cases first; otherwise it runs search and smooth, and a finally block clears the
 * state. Because this state is static, one search can run at a time and calls must not overlap or
 * run on several threads.
 */
using System;
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things.Units.AI
{
    public static class Pathfinder
    {
        private const float MIN_NODE_DISTANCE = 8;
        /// <summary>
        /// One search gives up after 600 expanded nodes, and all searches together stop at 2000 per
        /// frame until endFrame; search then returns null and the path stays empty.
        /// </summary>
        private const int MAX_NODES_PER_SEARCH = 600;
        private const int MAX_NODES_PER_FRAME = 2000;
        private const float DIAGONAL = 1.4142135f;

        private static readonly Point[] s_directions =
        {
            new Point(1, 0), new Point(0, 1), new Point(-1, 0), new Point(0, -1),
            new Point(1, 1), new Point(-1, 1), new Point(-1, -1), new Point(1, -1)
        };

        /// <summary>
        /// Keys are grid offsets from the start in steps; a null value records a point already
        /// found invalid or out of bounds, so it is not checked again.
        /// </summary>
        private static Dictionary<Point, PathfinderNode> s_nodes = new Dictionary<Point, PathfinderNode>();
        /// <summary>
        /// Priority is the cost so far plus the straight distance to the goal, lowest first; a node
        /// can be queued several times.
        /// </summary>
        private static PriorityQueue<PathfinderNode, float> s_open = new PriorityQueue<PathfinderNode, float>();
        private static int s_frameNodes;

        // state of the search in progress
        private static Unit s_owner;
        private static MoveAIData s_data;
        private static List<Vector2> s_illegalLocations;
        private static Vector2 s_start;
        private static float s_step;
        private static Rectangle s_bounds;

        public static void endFrame(bool isMaster)
        {
            s_frameNodes = 0;
        }

        /// <summary>
        /// Fills path with the way from the owner to within stopDistance of goal: path[0] is the end,
        /// the last entry is the next place to walk to. Path stays empty if no way is found.
        /// </summary>
        public static void calcPath(Unit owner, Vector2 goal, float stopDistance, MoveAIData data, List<Vector2> illegalLocations, List<PathfinderNode> path)
        {
            path.Clear();
            s_owner = owner;
            s_data = data;
            s_illegalLocations = illegalLocations;
            s_start = owner.getLocation();
            s_step = Math.Max(data.NodeDistance, MIN_NODE_DISTANCE);
            try
            {
                if (Functions.distanceSqrd(s_start, goal) <= Functions.sqr((double)stopDistance))
                {
                    path.Add(new PathfinderNode(s_start));
                    return;
                }
                // For example, a clear straight line to the goal gives a one-node path holding the
                // goal itself, with no grid search.
                if (isWalkable(s_start, goal, stopDistance))
                {
                    path.Add(new PathfinderNode(goal));
                    return;
                }
                PathfinderNode end = search(goal, stopDistance);
                if (end != null)
                {
                    smooth(end, path);
                }
            }
            finally
            {
                // Runs even on return or exception, so no node, queue entry or reference to the
                // unit outlives the call; s_start, s_step and s_bounds are rewritten by the next
                // search.
                s_nodes.Clear();
                s_open.Clear();
                s_owner = null;
                s_data = null;
                s_illegalLocations = null;
            }
        }

        private static PathfinderNode search(Vector2 goal, float stopDistance)
        {
            s_bounds = Functions.getBoundBox(s_start, goal);
            // The margin is the larger of LookBehindDistance and the step, truncated to an int;
            // for example, step 16 and LookBehindDistance 40 give 40 on every side.
            int margin = (int)Math.Max(s_data.LookBehindDistance, s_step);
            s_bounds.Inflate(margin, margin);

            PathfinderNode first = new PathfinderNode(s_start);
            s_nodes[Point.Zero] = first;
            s_open.Enqueue(first, Vector2.Distance(s_start, goal));
            int searched = 0;
            while (s_open.Count > 0 && searched < MAX_NODES_PER_SEARCH && s_frameNodes < MAX_NODES_PER_FRAME)
            {
                PathfinderNode node = s_open.Dequeue();
                // A node queued again at a lower cost leaves its older entries in the queue, and
                // they are skipped here.
                if (node.closed)
                {
                    continue;
                }
                node.closed = true;
                searched++;
                s_frameNodes++;

                float goalDistance = Vector2.Distance(node.position, goal);
                if (goalDistance <= stopDistance)
                {
                    return node;
                }
                // Near the goal (within one diagonal step), a walkable straight line lets the path
                // end exactly at the goal, on a fresh node outside the grid.
                if (goalDistance <= s_step * DIAGONAL && isWalkable(node.position, goal, stopDistance))
                {
                    PathfinderNode last = new PathfinderNode(goal);
                    last.parent = node;
                    return last;
                }

                // Recovers the grid key by rounding the node's offset from the start; for example,
                // step 16 and a node at start + (32, -16) give key (2, -1).
                Point key = new Point((int)Math.Round((node.position.X - s_start.X) / s_step), (int)Math.Round((node.position.Y - s_start.Y) / s_step));
                foreach (Point direction in s_directions)
                {
                    PathfinderNode next = getNode(new Point(key.X + direction.X, key.Y + direction.Y));
                    if (next == null || next.closed)
                    {
                        continue;
                    }
                    bool diagonal = direction.X != 0 && direction.Y != 0;
                    // A diagonal move needs both straight neighbours beside it to exist, so the
                    // path never slips between two invalid points.
                    if (diagonal && (getNode(new Point(key.X + direction.X, key.Y)) == null || getNode(new Point(key.X, key.Y + direction.Y)) == null))
                    {
                        // don't cut corners
                        continue;
                    }
                    // For example, with step 16, a diagonal move from a node of cost 32 costs 32 +
                    // 22.6, plus any turn cost; new nodes start at float.MaxValue, so the first
                    // time one is reached always sets its cost and parent.
                    float cost = node.costFromStart + (diagonal ? s_step * DIAGONAL : s_step) + getTurnCost(node, next.position);
                    if (cost < next.costFromStart)
                    {
                        next.costFromStart = cost;
                        next.parent = node;
                        s_open.Enqueue(next, cost + Vector2.Distance(next.position, goal));
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Points outside s_bounds or failing isValid are stored as null, so the bounds also cap
        /// how many nodes one search can create.
        /// </summary>
        private static PathfinderNode getNode(Point key)
        {
            PathfinderNode node;
            if (s_nodes.TryGetValue(key, out node))
            {
                return node;
            }
            Vector2 position = new Vector2(s_start.X + key.X * s_step, s_start.Y + key.Y * s_step);
            node = null;
            if (s_bounds.Contains(position) && isValid(position))
            {
                node = new PathfinderNode(position);
                node.costFromStart = float.MaxValue;
            }
            s_nodes[key] = node;
            return node;
        }

        /// <summary>
        /// Only turns of about a right angle or more cost extra, scaled by TightTurnModifier; for
        /// example, modifier 10 adds 5 for a right angle and 10 for a full reversal.
        /// </summary>
        private static float getTurnCost(PathfinderNode node, Vector2 next)
        {
            if (node.parent == null || s_data.TightTurnModifier <= 0)
            {
                return 0;
            }
            double turn = Functions.arcDistance(Functions.getAngle(node.parent.position, node.position), Functions.getAngle(node.position, next));
            if (turn < Math.PI / 2 - 0.01)
            {
                return 0;
            }
            return (float)(s_data.TightTurnModifier * turn / Math.PI);
        }

        /// <summary>
        /// A point is rejected if it lies within AvoidLocationDistance of any illegal location, or
        /// if the owner could not stand there.
        /// </summary>
        private static bool isValid(Vector2 location)
        {
            foreach (Vector2 illegal in s_illegalLocations)
            {
                if (Functions.withinDistance(location, illegal, s_data.AvoidLocationDistance))
                {
                    return false;
                }
            }
            return s_owner.isDestinationValid(location, true, false, true, GridManager.CheckType.POLYGON, GridManager.CheckType.BOUNDING) == DestinationStatus.VALID;
        }

        /// <summary>
        /// Checks the straight way from a to b, up to tail short of b
        /// </summary>
        private static bool isWalkable(Vector2 a, Vector2 b, float tail)
        {
            float length = Vector2.Distance(a, b);
            // Samples every half step; for example, length 40 with step 16 gives ceil(40 / 8) = 5
            // points, the last of them at b.
            int count = Math.Max(1, (int)Math.Ceiling(length / (s_step * 0.5f)));
            for (int i = 1; i <= count; i++)
            {
                Vector2 point = Vector2.Lerp(a, b, (float)i / count);
                // Samples run in order toward b, so the first one within tail of b ends the
                // checks; the owner's line-of-movement test still covers the full way to b.
                if (tail > 0 && Vector2.Distance(point, b) < tail)
                {
                    break;
                }
                if (!isValid(point))
                {
                    return false;
                }
            }
            return s_owner.hasLineOfMovement(a, b, s_owner.getTargetThing());
        }

        /// <summary>
        /// Walks the found chain from the start and keeps only the nodes the owner can't go straight past,
        /// looking at most LookAheadDistance ahead
        /// </summary>
        private static void smooth(PathfinderNode end, List<PathfinderNode> path)
        {
            for (PathfinderNode node = end; node != null; node = node.parent)
            {
                path.Add(node);
            }
            path.Reverse();
            int current = 0;
            int kept = 0;
            // From each kept point, skip ahead while the point after next is within
            // LookAheadDistance and walkable in a straight line; the furthest such node is written
            // to the front and becomes current, so the start itself is dropped.
            while (current < path.Count - 1)
            {
                int next = current + 1;
                while (next + 1 < path.Count &&
                       Vector2.Distance(path[current].position, path[next + 1].position) <= s_data.LookAheadDistance &&
                       isWalkable(path[current].position, path[next + 1].position, 0))
                {
                    next++;
                }
                path[kept++] = path[next];
                current = next;
            }
            // Cuts off the unused tail; for example, chain S, A, B, C where S to B is walkable but
            // S to C is not leaves B, C.
            path.RemoveRange(kept, path.Count - kept);
            foreach (PathfinderNode node in path)
            {
                node.parent = null;
            }
            // Reversed again so the last entry is the next node to walk to, as
            // MoveAIPathfind.followPath expects.
            path.Reverse();
        }
    }
}
