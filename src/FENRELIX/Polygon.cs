/*
 * Holds a pooled polygon as a list of vertices plus a derived center and enclosing radius.
 * Instances come from create, which fetches one from the shared pool and resets it, and they go
 * back to the pool through Dispose. Every transform except Offset moves the vertices and then
 * calls rebuild, which restores the expected winding and recomputes Center and Radius; code that
 * edits Points directly must call rebuild itself. polyConvexHull merges the vertices of several
 * polygons into a new pooled hull, which the caller should dispose.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public class Polygon : IDisposable
    {
        private static Pool<Polygon> s_pool = new Pool<Polygon>(p => new Polygon(p));

        /// <summary>
        /// The pool this instance returns to when it is disposed.
        /// </summary>
        private Pool<Polygon> m_pool;
        private List<Vector2> m_points = new List<Vector2>(8);
        /// <summary>
        /// True while the instance sits in the pool; it starts true, so disposing an instance that
        /// create never handed out, or disposing it twice, does nothing.
        /// </summary>
        private bool m_released = true;

        static Polygon()
        {
            PoolManager.add(s_pool);
        }

        public static Polygon create()
        {
            Polygon polygon = s_pool.Fetch();
            // A pooled instance keeps its old vertices, center and radius, so each is reset before
            // reuse.
            polygon.m_points.Clear();
            polygon.Center = Vector2.Zero;
            polygon.Radius = 0f;
            polygon.m_released = false;
            return polygon;
        }

        private Polygon(Pool<Polygon> pool)
        {
            m_pool = pool;
        }

        public List<Vector2> Points
        {
            get { return m_points; }
        }

        public Vector2 Center { get; private set; }

        public float Radius { get; private set; }

        public Polygon clone()
        {
            Polygon copy = create();
            // The points are already wound and match the copied center and radius, so rebuild is
            // not needed.
            copy.m_points.AddRange(m_points);
            copy.Center = Center;
            copy.Radius = Radius;
            return copy;
        }

        // Keeps the winding the collision code expects (each edge's normal (-y, x) points outward in screen space),
        // then recomputes the center and the enclosing radius.
        public void rebuild()
        {
            int count = m_points.Count;
            float area = 0f;
            Vector2 sum = Vector2.Zero;
            for (int i = 0; i < count; i++)
            {
                Vector2 a = m_points[i];
                Vector2 b = m_points[(i + 1) % count];
                // Shoelace term, and the total is twice the signed area. For the square
                // (0,0),(1,0),(1,1),(0,1) it totals 2, so the list is reversed.
                area += a.X * b.Y - b.X * a.Y;
                sum += a;
            }
            if (area > 0f)
            {
                m_points.Reverse();
            }
            // Center is the plain vertex average, not the area centroid. For that square it is
            // (0.5, 0.5) and Radius is about 0.707. An empty list gives zero for both.
            Center = count > 0 ? sum / count : Vector2.Zero;
            float radiusSqrd = 0f;
            foreach (Vector2 point in m_points)
            {
                radiusSqrd = Math.Max(radiusSqrd, Vector2.DistanceSquared(Center, point));
            }
            Radius = (float)Math.Sqrt(radiusSqrd);
        }

        public void Offset(Vector2 amount)
        {
            for (int i = 0; i < m_points.Count; i++)
            {
                m_points[i] += amount;
            }
            // Translation keeps the winding and all distances, so the center is shifted directly
            // and Radius stays as it is.
            Center += amount;
        }

        public void flipHorizontal(Vector2 origin)
        {
            for (int i = 0; i < m_points.Count; i++)
            {
                // Mirroring reverses the winding, which is why rebuild follows.
                m_points[i] = new Vector2(2f * origin.X - m_points[i].X, m_points[i].Y);
            }
            rebuild();
        }

        public void flipVertical(Vector2 origin)
        {
            for (int i = 0; i < m_points.Count; i++)
            {
                m_points[i] = new Vector2(m_points[i].X, 2f * origin.Y - m_points[i].Y);
            }
            rebuild();
        }

        public void rotate(Vector2 origin, double angle)
        {
            // angle is in radians, since Math.Cos and Math.Sin take radians.
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);
            for (int i = 0; i < m_points.Count; i++)
            {
                Vector2 d = m_points[i] - origin;
                m_points[i] = new Vector2(origin.X + d.X * cos - d.Y * sin, origin.Y + d.X * sin + d.Y * cos);
            }
            rebuild();
        }

        public void scale(Vector2 origin, float amount)
        {
            for (int i = 0; i < m_points.Count; i++)
            {
                // An amount of 0 collapses every point onto origin, leaving Radius at 0.
                m_points[i] = origin + (m_points[i] - origin) * amount;
            }
            rebuild();
        }

        // The largest y of the midpoints of the sides: how far down the screen the polygon reaches, for draw sorting.
        public float highestSideYValue()
        {
            // An empty polygon returns float.MinValue.
            float highest = float.MinValue;
            int count = m_points.Count;
            for (int i = 0; i < count; i++)
            {
                // For a side from (0,0) to (0,4), the midpoint y is 2.
                highest = Math.Max(highest, (m_points[i].Y + m_points[(i + 1) % count].Y) * 0.5f);
            }
            return highest;
        }

        public static Polygon polyConvexHull(List<Polygon> polygons)
        {
            List<Vector2> points = new List<Vector2>();
            foreach (Polygon polygon in polygons)
            {
                points.AddRange(polygon.Points);
            }
            // Monotone chain: points are sorted by X, with ties broken by Y. Pass 0 walks them
            // forward to build one chain, and pass 1 walks them backward to build the other.
            points.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));

            Polygon hull = create();
            List<Vector2> h = hull.m_points;
            for (int pass = 0; pass < 2; pass++)
            {
                // start limits popping to the current chain, so pass 1 cannot remove points from
                // the first chain.
                int start = h.Count;
                for (int i = 0; i < points.Count; i++)
                {
                    Vector2 p = pass == 0 ? points[i] : points[points.Count - 1 - i];
                    // Popping on a cross of zero or less drops clockwise turns as well as
                    // collinear or duplicate points.
                    while (h.Count >= start + 2 && cross(h[h.Count - 2], h[h.Count - 1], p) <= 0f)
                    {
                        h.RemoveAt(h.Count - 1);
                    }
                    h.Add(p);
                }
                // The last point of each chain is the first point of the other chain, so it is
                // dropped to avoid a repeated vertex.
                h.RemoveAt(h.Count - 1);
            }
            // The chains come out counterclockwise with y up, and rebuild reverses them into the
            // winding the rest of the code uses.
            hull.rebuild();
            return hull;
        }

        private static float cross(Vector2 o, Vector2 a, Vector2 b)
        {
            // This is the z component of (a - o) x (b - o). It is positive when o, a, b turn
            // counterclockwise with y up; for example, o (0,0), a (1,0), b (1,1) gives 1.
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }

        public void Dispose()
        {
            if (m_released)
            {
                return;
            }
            m_released = true;
            m_pool.Release(this);
        }
    }
}
