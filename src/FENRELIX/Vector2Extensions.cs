/*
 * Vector2 helpers: conversion to a Point through Functions.getPoint, and the 2D cross product.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public static class Vector2Extensions
    {
        public static Point getPoint(this Vector2 vector)
        {
            return Functions.getPoint(vector);
        }

        public static float cross(this Vector2 a, Vector2 b)
        {
            // (1,0) cross (0,1) is 1, the reverse order gives -1, and parallel vectors give 0.
            return a.X * b.Y - a.Y * b.X;
        }
    }
}
