/*
 * Builds a circle around a given center whose radius reaches the farthest given point. Squared
 * distances are compared and one square root is taken at the end; an empty list gives radius 0.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public struct Circle
    {
        public Vector2 Center { get; private set; }
        public float Radius { get; private set; }

        public Circle(Vector2 center, List<Vector2> points)
            : this()
        {
            Center = center;
            float radiusSqrd = 0f;
            foreach (Vector2 point in points)
            {
                // For center (0, 0) with points (3, 4) and (1, 1), the largest squared distance is
                // 25, giving radius 5.
                radiusSqrd = Math.Max(radiusSqrd, Vector2.DistanceSquared(center, point));
            }
            Radius = (float)Math.Sqrt(radiusSqrd);
        }
    }
}
