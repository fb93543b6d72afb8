using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public static class PolygonHelpers
    {
        /// <summary>
        /// When a method does not set a field, both flags are false and the vector is zero.
        /// </summary>
        public struct PolygonCollisionResult
        {
            public bool WillIntersect; // Are the polygons going to intersect forward in time?
            public bool Intersect; // Are the polygons currently intersecting?
            public Vector2 MinimumTranslationVector; // The translation to apply to polygon A (source) to push the polygons apart.
        }
        private static List<Vector2> s_axes = new List<Vector2>();

        /// <summary>
        /// Loose point in poly check
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="polygonB"></param>
        /// <param name="velocity"></param>
        /// <returns></returns>
        public static PolygonCollisionResult PolygonCollision(Vector2 pt, Polygon polygonB, Vector2 velocity)
        {
            // The point is truncated to int and tested as a 1x1 rectangle. The cast rounds toward
            // zero, so (3.7, -2.2) becomes the box at (3, -2).
            using (Polygon polygonA = Functions.getPolygon(new Rectangle((int)pt.X, (int)pt.Y, 1, 1)))
            {
                return PolygonCollision(polygonA, polygonB, velocity);
            }
        }

        /// <summary>
        /// An axis counts as parallel when its cross value with any listed axis is within 0.0001 of
        /// zero. An empty list gives false.
        /// </summary>
        static bool isParallelAxis(Vector2 axis, List<Vector2> axes)
        {
            for (int i = 0; i < axes.Count; i++)
            {
                if (Math.Abs(axes[i].cross(axis)) < 0.0001f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check to see if two polygons are colliding. Does not take into account
        ///   rotation, however it should be faster than the other method in that
        ///   case. Finds the minimum translational distance projected onto the axes
        ///   of the two polygons.
        ///   
        ///   See also: http://www.metanetsoftware.com/technique/tutorialA.html
        /// </summary>
        /// <param name="polygonA"></param>
        /// <param name="polygonB"></param>
        /// <param name="velocity"></param>
        /// <returns></returns>
        public static PolygonCollisionResult PolygonCollision(Polygon polygonA, Polygon polygonB, Vector2 velocity)
        {
            // The result depends on the cache only through which edge is tried first. That decides
            // how soon a separating axis ends the loop and, on equal overlaps, which axis supplies
            // the translation.
            return PolygonCollisionOpt(polygonA, polygonB, velocity);
        }

        /// <summary>
        /// Same test as PolygonCollisionOpt, but it always starts at polygon A's first edge and
        /// touches no shared state.
        /// </summary>
        private static PolygonCollisionResult PolygonCollisionOptNoCache(Polygon polygonA, Polygon polygonB, Vector2 velocity)
        {
            PolygonCollisionResult result = new PolygonCollisionResult();
            result.Intersect = true;
            result.WillIntersect = true;

            int topCount = polygonA.Points.Count;
            int bottomCount = polygonB.Points.Count;
            Vector2 centerDelta = polygonA.Center - polygonB.Center;

            // We start with a large number because we are looking for the MINIMUM overlap

            float minDist = float.PositiveInfinity;
            Vector2 translationAxis = new Vector2();
            Vector2 edge;

            int totalEdgeCount = (topCount + bottomCount);
            int firstEdge = 0;
            for (int i = 0; i < totalEdgeCount; i++)
            {
                int edgeIndex = (firstEdge + i) % (totalEdgeCount);

                // index less than top calculation for top polygon edge
                // take modulo bottom top polygon, find truncated index negative for bottom polygon
                // this saves us reputitive evaluations

                int bottomEdgeIndex = edgeIndex - topCount;
                if (edgeIndex < topCount)
                {
                    edge = Vector2.Subtract(polygonA.Points[(edgeIndex + 1) % topCount], polygonA.Points[edgeIndex]);
                }
                else
                {
                    edge = Vector2.Subtract(polygonB.Points[(bottomEdgeIndex + 1) % bottomCount], polygonB.Points[bottomEdgeIndex]);
                }

                // Find the axis perpendicular to the current edge
                Vector2 axis = new Vector2(-edge.Y, edge.X);

                float minA = 0;
                float minB = 0;
                float maxA = 0;
                float maxB = 0;
                float axisDist;

                if (edgeIndex < topCount)
                {
                    float dotAxisCenter = axis.X * centerDelta.X + axis.Y * centerDelta.Y;
                    if (dotAxisCenter >= 0)
                        continue;

                    axis.Normalize();

                    // Project the other polygon onto the axis
                    ProjectPolygon(axis, polygonB, ref minB, ref maxB);

                    // The edge point gives the extreme of this polygon along its own normal
                    maxA = axis.X * polygonA.Points[edgeIndex].X + axis.Y * polygonA.Points[edgeIndex].Y;

                    axisDist = minB - maxA;
                    if (axisDist > 0) { result.Intersect = false; }

                    float axisVelocity = axis.X * velocity.X + axis.Y * velocity.Y;
                    if (axisVelocity > 0) { axisDist -= axisVelocity; }
                }
                else
                {
                    float dotAxisCenter = axis.X * centerDelta.X + axis.Y * centerDelta.Y;
                    if (dotAxisCenter <= 0)
                        continue;

                    axis.Normalize();

                    // Project the other polygon onto the axis
                    ProjectPolygon(axis, polygonA, ref minA, ref maxA);

                    maxB = axis.X * polygonB.Points[bottomEdgeIndex].X + axis.Y * polygonB.Points[bottomEdgeIndex].Y;

                    axisDist = minA - maxB;
                    if (axisDist > 0) { result.Intersect = false; }

                    float axisVelocity = axis.X * velocity.X + axis.Y * velocity.Y;
                    if (axisVelocity < 0) { axisDist += axisVelocity; }
                }

                // If the distance is greater than 0 then the intervals do not
                // intersect each other. Collinear shapes (distance == 0) will
                // intersect.
                if (axisDist > 0) { result.WillIntersect = false; }

                // If neither polygon is going to cross the other along this axis we are
                // not going to collide.
                if (!result.Intersect && !result.WillIntersect) { break; }

                // In some cases the interval distance is 0 which would imply that the
                // two shapes are collinear and thefore intersecting (because they share
                // points.) We want that possibility in our search for the axis with the
                // least amount of overlap so we take the absolute value of the axis.
                axisDist = Math.Abs(axisDist);

                if (axisDist < minDist)
                {
                    minDist = axisDist;
                    translationAxis = axis;
                    if (centerDelta.X * translationAxis.X + centerDelta.Y * translationAxis.Y < 0)
                    { translationAxis = -translationAxis; }
                }
            }

            if (result.WillIntersect && minDist < float.PositiveInfinity)
            {
                result.MinimumTranslationVector = translationAxis * minDist;
            }

            return result;
        }

        /// <summary>
        /// Separating-axis test that only tries each polygon's edges facing the other polygon's
        /// center. It is valid only for convex polygons whose (-edge.Y, edge.X) normals point
        /// outward, because the edge's own vertex is taken as that polygon's extreme along the
        /// normal.
        /// </summary>
        private static PolygonCollisionResult PolygonCollisionOpt(Polygon polygonA, Polygon polygonB, Vector2 velocity)
        {
            PolygonCollisionResult result = new PolygonCollisionResult();
            result.Intersect = true;
            result.WillIntersect = true;

            int topCount = polygonA.Points.Count;
            int bottomCount = polygonB.Points.Count;
            Vector2 centerDelta = polygonA.Center - polygonB.Center;

            // We start with a large number because we are looking for the MINIMUM overlap

            float minDist = float.PositiveInfinity;
            Vector2 translationAxis = new Vector2();
            Vector2 edge;

            // small circular buffer with prime order splits to map polygon pairs to cache

            int totalEdgeCount = (topCount + bottomCount);
            // Unchecked uint math keeps the hash non-negative before the modulo, giving a bucket
            // in 0..1998. Swapping A and B generally lands in a different bucket. The bucket is
            // written only when a separating axis ends the loop, so the next test of the same pair
            // starts at that axis.
            uint hash = unchecked(((uint)polygonA.GetHashCode()) * HASH_PRIME + (uint)polygonB.GetHashCode()) % NUM_CACHE_BUCKETS;
            // A bucket may hold an index stored by another pair with more edges; the modulo below
            // keeps any non-negative start in range.
            int firstEdge = edgeCache[hash];
            // Edge indices run over A's edges, then B's. With 4 and 3 edges, 0–3 are A's and 4–6
            // are B's edges 0–2; a cached start of 5 visits 5, 6, 0, 1, 2, 3, 4.
            for (int i = 0; i < totalEdgeCount; i++)
            {
                // cache line hit on one of the known colliding edges
                int edgeIndex = (firstEdge + i) % (totalEdgeCount);

                // index less than top calculation for top polygon edge
                // take modulo bottom top polygon, find truncated index negative for bottom polygon
                // this saves us reputitive evaluations

                int bottomEdgeIndex = edgeIndex - topCount;
                if (edgeIndex < topCount)
                {
                    edge = Vector2.Subtract(polygonA.Points[(edgeIndex + 1) % topCount], polygonA.Points[edgeIndex]);
                }
                else
                {
                    edge = Vector2.Subtract(polygonB.Points[(bottomEdgeIndex + 1) % bottomCount], polygonB.Points[bottomEdgeIndex]);
                }

                // Find the axis perpendicular to the current edge
                Vector2 axis = new Vector2(-edge.Y, edge.X);

                float minA = 0;
                float minB = 0;
                float maxA = 0;
                float maxB = 0;
                float axisDist;

                if (edgeIndex < topCount)
                {
                    // Only the sign is needed here, so the facing check runs before the more
                    // costly normalization.
                    float dotAxisCenter = axis.X * centerDelta.X + axis.Y * centerDelta.Y;
                    if (dotAxisCenter >= 0)
                        continue;

                    // The axis must be unit length so the projected gaps below are real distances
                    // and comparable across axes.
                    axis.Normalize();

                    // Project the other polygon onto the axis
                    ProjectPolygon(axis, polygonB, ref minB, ref maxB);

                    // The edge point gives the extreme of this polygon along its own normal
                    maxA = axis.X * polygonA.Points[edgeIndex].X + axis.Y * polygonA.Points[edgeIndex].Y;

                    // This is the gap between A's extreme and B's near side. For example, 3 means
                    // separated by 3 now, and -2 means overlapping by 2.
                    axisDist = minB - maxA;
                    if (axisDist > 0) { result.Intersect = false; }

                    float axisVelocity = axis.X * velocity.X + axis.Y * velocity.Y;
                    // The normal points toward B, so only motion toward B shrinks the gap. A gap
                    // of 3 with 5 units of motion along the axis becomes -2.
                    if (axisVelocity > 0) { axisDist -= axisVelocity; }
                }
                else
                {
                    float dotAxisCenter = axis.X * centerDelta.X + axis.Y * centerDelta.Y;
                    if (dotAxisCenter <= 0)
                        continue;

                    axis.Normalize();

                    // Project the other polygon onto the axis
                    ProjectPolygon(axis, polygonA, ref minA, ref maxA);

                    maxB = axis.X * polygonB.Points[bottomEdgeIndex].X + axis.Y * polygonB.Points[bottomEdgeIndex].Y;

                    axisDist = minA - maxB;
                    if (axisDist > 0) { result.Intersect = false; }

                    float axisVelocity = axis.X * velocity.X + axis.Y * velocity.Y;
                    // B's normal points toward A, so A approaching B has a negative component, and
                    // adding it shrinks the gap.
                    if (axisVelocity < 0) { axisDist += axisVelocity; }
                }

                // If the distance is greater than 0 then the intervals do not
                // intersect each other. Collinear shapes (distance == 0) will
                // intersect.
                if (axisDist > 0) { result.WillIntersect = false; }

                // If neither polygon is going to cross the other along this axis we are
                // not going to collide.
                if (!result.Intersect && !result.WillIntersect) { edgeCache[hash] = edgeIndex; break; }

                // In some cases the interval distance is 0 which would imply that the
                // two shapes are collinear and thefore intersecting (because they share
                // points.) We want that possibility in our search for the axis with the
                // least amount of overlap so we take the absolute value of the axis.
                axisDist = Math.Abs(axisDist);

                // Strict < keeps the first axis found on ties, which is why the starting edge can
                // change the result.
                if (axisDist < minDist)
                {
                    minDist = axisDist;
                    translationAxis = axis;
                    // This keeps the translation pointing from B's center toward A's, so adding it
                    // to A moves A away from B.
                    if (Vector2.Dot(centerDelta, translationAxis) < 0)
                    { translationAxis = -translationAxis; }
                }
            }

            // If every edge was skipped, for example when the centers coincide and each dot
            // product is 0, minDist stays infinite. Both flags then stay true with a zero
            // translation.
            if (result.WillIntersect && minDist < float.PositiveInfinity)
            {
                result.MinimumTranslationVector = translationAxis * minDist;
            }

            return result;
        }

        /// <summary>
        /// Full separating-axis test: it projects both polygons on every edge normal and widens A's
        /// interval by the velocity component.
        /// </summary>
        private static PolygonCollisionResult PolygonCollisionOld(Polygon polygonA, Polygon polygonB, Vector2 velocity)
        {
            PolygonCollisionResult result = new PolygonCollisionResult();
            result.Intersect = true;
            result.WillIntersect = true;

            int topCount = polygonA.Points.Count;
            int bottomCount = polygonB.Points.Count;

            // We start with a large number because we are looking for the MINIMUM overlap
            float minDist = float.PositiveInfinity;
            Vector2 translationAxis = new Vector2();
            Vector2 edge;

            // Loop through all the edges of both polygons
            for (int edgeIndex = 0; edgeIndex < topCount + bottomCount; edgeIndex++)
            {
                if (edgeIndex < topCount)
                    edge = Vector2.Subtract(polygonA.Points[(edgeIndex + 1) % (topCount)], polygonA.Points[edgeIndex]);
                else
                {
                    int bottomEdgeIndex = edgeIndex - topCount;
                    edge = Vector2.Subtract(polygonB.Points[(bottomEdgeIndex + 1) % bottomCount], polygonB.Points[bottomEdgeIndex]);
                }

                // Find the axis perpendicular to the current edge
                Vector2 axis = new Vector2(-edge.Y, edge.X);
                axis.Normalize();

                // Find the projection of the polygon on the current axis
                float minA = 0; float minB = 0; float maxA = 0; float maxB = 0;
                ProjectPolygon(axis, polygonA, ref minA, ref maxA);
                ProjectPolygon(axis, polygonB, ref minB, ref maxB);

                if (IntervalDistance(minA, maxA, minB, maxB) > 0)
                    result.Intersect = false;

                float axisVelocity = Vector2.Dot(axis, velocity);

                // if axisVelocity < 0 then blast that interval toward the other
                if (axisVelocity < 0)
                    minA += axisVelocity;
                else
                    maxA += axisVelocity;

                // Calculate the distance between the two intervals.
                float axisDist = IntervalDistance(minA, maxA, minB, maxB);
                if (axisDist > 0)
                    result.WillIntersect = false;


                // If neither polygon is going to cross the other along this axis we are
                // not going to collide.
                if (!result.Intersect && !result.WillIntersect)
                    break;

                // In some cases the interval distance is 0 which would imply that the
                // two shapes are collinear and thefore intersecting (because they share
                // points.) We want that possibility in our search for the axis with the
                // least amount of overlap so we take the absolute value of the axis.
                axisDist = Math.Abs(axisDist);

                if (axisDist < minDist)
                {
                    minDist = axisDist;
                    translationAxis = axis;
                    if (Vector2.Dot(polygonA.Center - polygonB.Center, translationAxis) < 0)
                        translationAxis = -translationAxis;
                }
            }

            if (result.WillIntersect)
                result.MinimumTranslationVector = translationAxis * minDist;

            return result;
        }

        /// <summary>
        /// Ray cast forwards to see if the point in polyA will impact polyB, and what the tangent at the point of 
        /// impact is.  Outputs a list of polygons used to find tangents
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="polygonB"></param>
        /// <param name="velocity"></param>
        /// <param name="outpolys"></param>
        /// <returns></returns>
        public static PolygonCollisionResult PolygonContainment(Vector2 pt, Polygon polygonB, Vector2 velocity, ref List<Polygon> outpolys)
        {
            using (Polygon polygonA = Functions.getPolygon(new Rectangle((int)pt.X, (int)pt.Y, 1, 1)))
            {
                return PolygonContainment(polygonA, polygonB, velocity, ref outpolys);
            }
        }

        /// <summary>
        /// Ray cast forwards to see if polyA will impact polyB, and what the tangent at the point of 
        /// impact is.  Outputs a list of polygons used to find tangents
        /// </summary>
        /// <param name="polygonA"></param>
        /// <param name="polygonB"></param>
        /// <param name="velocity"></param>
        /// <param name="outpolys"></param>
        /// <returns></returns>
        public static PolygonCollisionResult PolygonContainment(Polygon polygonA, Polygon polygonB, Vector2 velocity, ref List<Polygon> outpolys)
        {
            // The flags are inverted relative to PolygonCollision. They start true and are cleared
            // as soon as any probe box around B's boundary is touched or will be touched.
            PolygonCollisionResult result = new PolygonCollisionResult();
            result.Intersect = true;
            result.WillIntersect = true;

            // tmp is a copy of A that is moved by each correction, so later probe boxes test the
            // corrected position. box is refilled and rebuilt for every probe.
            using (Polygon tmp = polygonA.clone())
            using (Polygon box = Polygon.create())
            {
                int pointCount = polygonB.Points.Count;
                // The probe length is the squared speed plus one, so velocity (3, 4) gives 25 + 1
                // = 26.
                float extraEdgeLength = velocity.LengthSquared() + 1;
                Vector2 edge;
                Vector2 normal = new Vector2();
                Vector2 pt1, pt2, dim2;
                Vector2 dim1 = new Vector2();

                // We will create 2 poly boxes around each vertice, extend forward by projectileVelocity along its normal, and 
                // test for collision
                for (int i = 0; i < pointCount; i++)
                {
                    pt1 = polygonB.Points[i];
                    // Previous and next vertices wrap around, so vertex 0 pairs with the last
                    // vertex.
                    pt2 = polygonB.Points[(i == 0 ? pointCount - 1 : i - 1)];
                    Vector2 pt3 = polygonB.Points[(i == pointCount - 1 ? 0 : i + 1)];

                    // generate outside of pt1
                    edge = pt1 - pt2;
                    normal.X = -edge.Y;
                    normal.Y = edge.X;
                    normal.Normalize();

                    box.Points.Clear();

                    dim2 = pt3 - pt1;
                    dim2.Normalize();
                    dim1.X = -dim2.Y;
                    dim1.Y = dim2.X;
                    float side = Functions.ptSideOfLine(dim1, Vector2.Zero, normal);
                    // dim1 is the sum of the outgoing edge's unit normal and the incoming edge's
                    // unit normal, so its length lies between 0 and 2.
                    dim1 += normal;

                    if (side > 0) // box off normal to edge
                    {
                        // Equal normals give length 2 and thickness max(0, 0.5) = 0.5.
                        // Perpendicular normals give about 1.414 and thickness about 0.586.
                        float extraThicknessLength = Math.Max(2 - dim1.Length(), 0.5f);
                        dim1.Normalize();
                        dim1 *= extraEdgeLength;

                        dim2.X = -dim1.Y;
                        dim2.Y = dim1.X;
                        dim2 *= extraThicknessLength;

                        box.Points.Add(pt1 - dim2);
                        box.Points.Add(pt1 + dim2);
                        box.Points.Add(pt1 + dim2 + dim1);
                        box.Points.Add(pt1 - dim2 + dim1);
                    }
                    else  // box on edge
                    {
                        // Perpendicular normals give a thickness of about 1.414 / 2 = 0.707. The
                        // result never goes below 0.5.
                        float extraThicknessLength = Math.Max(dim1.Length() / 2, 0.5f);
                        dim1.Normalize();
                        dim1 *= extraEdgeLength;
                        edge.Normalize();

                        box.Points.Add(pt1);
                        box.Points.Add(pt1 - (edge * extraThicknessLength));
                        box.Points.Add(pt1 - (edge * extraThicknessLength) + dim1);
                        box.Points.Add(pt1 + (dim2 * extraThicknessLength) + dim1);
                        box.Points.Add(pt1 + (dim2 * extraThicknessLength));
                    }

                    box.rebuild();
                    // The caller receives independent clones, because box is overwritten for the
                    // next probe. Passing null skips collecting them.
                    if (outpolys != null) outpolys.Add(box.clone());

                    // Corrections accumulate in the order the vertices are visited, so results can
                    // differ with the starting vertex.
                    PolygonCollisionResult resnormal = PolygonHelpers.PolygonCollision(tmp, box, velocity);
                    if (resnormal.Intersect)
                        result.Intersect = false; // we are already contained in polygon B 
                    if (resnormal.WillIntersect)
                        result.WillIntersect = false;

                    if ((resnormal.Intersect || resnormal.WillIntersect))
                    {
                        result.MinimumTranslationVector += resnormal.MinimumTranslationVector;
                        tmp.Offset(resnormal.MinimumTranslationVector);
                    }

                    // The normal becomes probe length; this second box extrudes the incoming edge
                    // from pt2 to pt1 along it.
                    normal *= extraEdgeLength;
                    {

                        box.Points.Clear();
                        box.Points.Add(pt1);
                        box.Points.Add(pt2);
                        box.Points.Add(pt2 + normal);
                        box.Points.Add(pt1 + normal);
                        box.rebuild();
                        if (outpolys != null) outpolys.Add(box.clone());

                        PolygonCollisionResult resarch = PolygonCollision(tmp, box, velocity);
                        if (resarch.Intersect)
                            result.Intersect = false; // we are already contained in polygon B 
                        if (resarch.WillIntersect)
                            result.WillIntersect = false;

                        if (resarch.Intersect || resarch.WillIntersect)
                        {
                            result.MinimumTranslationVector += resarch.MinimumTranslationVector;
                            tmp.Offset(resarch.MinimumTranslationVector);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get the distance between two intervals. Either
        /// (minB - maxA) or (minA - maxB) should be negative. 
        /// So, we return the distance with the negative sign.
        /// </summary>
        /// <param name="minA"></param>
        /// <param name="maxA"></param>
        /// <param name="minB"></param>
        /// <param name="maxB"></param>
        /// <returns></returns>
        public static float IntervalDistance(float minA, float maxA, float minB, float maxB)
        {
            // For A = [0,5] and B = [3,8] the result is 3 - 5 = -2, an overlap. For A = [0,2] and
            // B = [5,9] it is 5 - 2 = 3, a gap.
            if (minA < minB)
                return minB - maxA;
            else
                return minA - maxB;
        }

        /// <summary>
        /// Project a polygon onto the given axis. Determine the minimums and maximums along the axis.
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="polygon"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public static void ProjectPolygon(Vector2 axis, Polygon polygon, ref float min, ref float max)
        {
            float axis_x = axis.X;
            float axis_y = axis.Y;

            // The polygon needs at least one point, or the indexer throws. The incoming min and
            // max values are ignored and overwritten.
            int lastPoint = polygon.Points.Count - 1;

            float dotProduct = axis_x * polygon.Points[lastPoint].X + axis_y * polygon.Points[lastPoint].Y;
            min = dotProduct;
            // The last point seeds min and max and is projected again by the loop. The unrolled
            // loop runs while four indices down to lastPoint - 3 remain. For 6 points it covers 5,
            // 4, 3 and 2, and the tail covers 1 and 0.
            max = dotProduct;

            // performance hack: will measuably improve profiling because this is such a hot loop
            for (; lastPoint >= 3; lastPoint--)
            {
                dotProduct = polygon.Points[lastPoint].X * axis_x + polygon.Points[lastPoint].Y * axis_y;
                if (dotProduct < min) min = dotProduct;
                else if (dotProduct > max) max = dotProduct;

                // inline
                lastPoint--;
                dotProduct = polygon.Points[lastPoint].X * axis_x + polygon.Points[lastPoint].Y * axis_y;
                if (dotProduct < min) min = dotProduct;
                else if (dotProduct > max) max = dotProduct;

                lastPoint--;
                dotProduct = polygon.Points[lastPoint].X * axis_x + polygon.Points[lastPoint].Y * axis_y;
                if (dotProduct < min) min = dotProduct;
                else if (dotProduct > max) max = dotProduct;

                lastPoint--;
                dotProduct = polygon.Points[lastPoint].X * axis_x + polygon.Points[lastPoint].Y * axis_y;
                if (dotProduct < min) min = dotProduct;
                else if (dotProduct > max) max = dotProduct;
            }

            for (; lastPoint >= 0; lastPoint--)
            {
                dotProduct = polygon.Points[lastPoint].X * axis_x + polygon.Points[lastPoint].Y * axis_y;
                if (dotProduct < min) min = dotProduct;
                else if (dotProduct > max) max = dotProduct;
            }
        }

        /// <summary>
        /// Optimized punch-card algorithm
        /// Top answer for fastest PIP method with decent memory 
        /// re: http://tog.acm.org/resources/GraphicsGems/gemsiv/ptpoly_haines/ptinpoly.c
        /// 
        /// Expects a polygon in clockwise order
        /// </summary>
        /// <param name="poly"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static bool PointInPolygon(Polygon poly, Vector2 p)
        {
            float pX = p.X;
            float pY = p.Y;
            List<Vector2> verts = poly.Points;
            int size = poly.Points.Count;
            // The polygon needs at least one point. The scan starts with the closing edge from the
            // last vertex to vertex 0.
            Vector2 lastPt = verts[size-1];
            bool oddNodes = false;
            bool flag1 = lastPt.Y >= pY;
            for (int i = 0; i < size; i++)
            {
                Vector2 pt = verts[i];
                bool flag2 = pt.Y >= pY;
                if (flag1 != flag2)
                {
                    // Cross-multiplied test for whether the edge meets the horizontal line through
                    // p to the right of p. Comparing with flag2 accounts for the sign of the
                    // edge's Y extent, so no division is needed.
                    if ( ((pt.Y - pY) * (lastPt.X - pt.X) >= ((pt.X - pX) * (lastPt.Y - pt.Y))) == flag2)
                        oddNodes = !oddNodes;
                }

                flag1 = flag2;
                lastPt = pt;
            }

            return oddNodes;
        }

        /// <summary>
        /// Crossing-count test in which any point on a vertex or an edge counts as inside.
        /// </summary>
        public static bool PointInPolygonOld(Polygon poly, Vector2 p)
        {
            int crossings = 0;
            List<Vector2> verts = poly.Points;
            int size = verts.Count;
          
            // For each edge
            Vector2 lastV = verts[0];
            Vector2 tV;
            
            for (int n = 1; n <= size; n++)
            {
                if (p == lastV)
                    return true;

                tV = verts[n % size];

                // if point is on horizontal line but outside of x-coord, ignore
                // (not on segment)
                if (p.Y < Math.Min(lastV.Y, tV.Y) || p.Y > Math.Max(lastV.Y, tV.Y))
                {
                    lastV = tV;
                    continue;
                }

                // if y-segment passes through, and is to the right of, the point
                if (p.Y > Math.Min(lastV.Y, tV.Y) && p.Y < Math.Max(lastV.Y, tV.Y) &&
                    p.X <= Math.Max(lastV.X, tV.X))
                {
                    if (lastV.Y == tV.Y && p.X >= Math.Min(lastV.X, tV.X))
                    {
                        // Point lies exactly on a horizontal line
                        return true;
                    }

                    if (lastV.X == tV.X)
                    {
                        // Vertical line
                        if (lastV.X == p.X)
                        {
                            // If the point is on the line, we're all the way in
                            return true;
                        }

                        crossings++;
                    }
                    else
                    {
                        float xintersection =
                            (p.Y - lastV.Y) * (tV.X - lastV.X) / (tV.Y - lastV.Y) + lastV.X;

                        if (Math.Abs(p.X - xintersection) < 0.0001f)
                        {
                            // Exactly on the line
                            return true;
                        }
                        else if (p.X < xintersection)
                        {
                            // This line should intersect our ray eventually
                            crossings++;
                        }
                    }
                }
                // This covers the case where you have a horizontal segment, and
                // the point is to the right of this line, and on the horizontal
                // line, but the segment doesn't span the line, so we need to
                // "continue" but we haven't changed the crossings...
                else if (p.Y == tV.Y && p.X <= tV.X)
                {
                    // Looks one vertex ahead to decide whether a vertex on p's horizontal line is
                    // a real crossing or a touch that leaves the parity unchanged.
                    Vector2 t = verts[(n + 1) % size];

                    if (p.Y >= Math.Min(lastV.Y, t.Y) && p.Y <= Math.Max(lastV.Y, t.Y))
                    {
                        crossings++;
                    }
                    else
                    {
                        // Pretend like we crossed the line twice (so we don't change
                        // the parity of the crossings)
                        crossings += 2;
                    }
                }
                lastV = tV;
            }

            if (crossings % 2 == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Overlap test that sets both flags together and never sets the translation vector. An
        /// edge within the radius counts, touching included, and otherwise the center must be
        /// inside the polygon.
        /// </summary>
        public static PolygonCollisionResult PolygonCollision(Polygon p, Circle c)
        {
            PolygonCollisionResult result;

            List<Vector2> verts = p.Points;
            int size = verts.Count;
            Vector2 lastV = verts[size - 1];
            Vector2 tV;
            result = new PolygonCollisionResult();
            for (int n = 0; n < size; n++)
            {
                tV = verts[n];
                // early out if we have an edge in circle
                if (Functions.PtDistToLineSeg(c.Center, lastV, tV) <= c.Radius)
                {
                    result.Intersect = true;
                    result.WillIntersect = true;
                    return result;
                }

                lastV = tV;
            }

            // early out if we are in polygon
            if (PointInPolygon(p, c.Center))
            {
                result.Intersect = true;
                result.WillIntersect = true;
                return result;
            }

            return result;
        }

        public static PolygonCollisionResult PolygonCollision(Polygon polygonA, Circle c, Vector2 velocity)
        {
            // A zero velocity has no sweep, so the static test is used.
            if (velocity == Vector2.Zero)
            {
                return PolygonCollision(polygonA, c);
            }

            PolygonCollisionResult result;

            // A center already inside the polygon is reported before any sweep.
            if (PointInPolygon(polygonA, c.Center))
            {
                result = new PolygonCollisionResult();
                result.Intersect = true;
                result.WillIntersect = true;
                return result;
            }

            // velocity swept circle / edge collision detction
            Vector2 cPos = c.Center;
            Vector2 cEndPos = c.Center + velocity;

            List<Vector2> verts = polygonA.Points;
            int size = verts.Count;
            Vector2 lastV = verts[size - 1];
            Vector2 tV;
            result = new PolygonCollisionResult();
            for (int n = 0; n < size; n++)
            {
                tV = verts[n];
                // early out if we have an edge in circle
                if (Functions.EdgeEdgeDistance(cPos, cEndPos, lastV, tV) <= c.Radius)
                {
                    // The segment from the start center to the end center came within the radius
                    // of this edge. Both flags are set together, so a current overlap and a future
                    // one give the same result.
                    result.Intersect = true;
                    result.WillIntersect = true;
                    break;
                }

                lastV = tV;
            }

            return result;
        }

        public static PolygonCollisionResult PolygonCollision(Polygon polygonA, Rectangle b, Vector2 velocity)
        {
            // The rectangle is converted to a temporary polygon that is disposed when the test
            // returns.
            using (Polygon polygonB = Functions.getPolygon(b))
            {
                return PolygonHelpers.PolygonCollision(polygonA, polygonB, velocity);
            }
        }
        

        /// <summary>
        /// The cache has 1999 buckets, a prime number, used as the modulo for pair hashes.
        /// </summary>
        const int NUM_CACHE_BUCKETS = 1999;
        const int HASH_PRIME = 41;
        /// <summary>
        /// Entries start at 0, so the first test of a pair begins at polygon A's first edge.
        /// </summary>
        static int[] edgeCache = new int[NUM_CACHE_BUCKETS];
    }
}
