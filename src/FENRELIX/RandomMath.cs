/*
 * Random helpers for the whole program, all drawing from one shared Random, so every call advances
 * the same sequence: coin flips, chances, integer and float ranges, angles, unit directions and
 * list picks.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public static class RandomMath
    {
        private static Random s_random = new Random();

        public static bool coinFlip()
        {
            return s_random.Next(2) == 0;
        }

        public static bool RandomChance(float chance)
        {
            return s_random.NextDouble() < chance;
        }

        /// <summary>
        /// Returns 0 up to max - 1; max itself is never returned.
        /// </summary>
        public static int RandomInt(int max)
        {
            return s_random.Next(max);
        }

        public static int RandomInt(int min, int max)
        {
            // min is inclusive and max exclusive, as with Random.Next.
            return s_random.Next(min, max);
        }

        public static int RandomRound(float value)
        {
            int whole = (int)Math.Floor(value);
            // Rounds up with probability equal to the fraction, so 2.3 gives 3 three times in ten
            // and 2 otherwise, averaging 2.3; -1.25 floors to -2 and rises to -1 with chance 0.75.
            if (RandomChance(value - whole))
            {
                whole++;
            }
            return whole;
        }

        public static float RandomFloat(float min, float max)
        {
            return min + (float)s_random.NextDouble() * (max - min);
        }

        public static float RandomBetween(float min, float max)
        {
            return RandomFloat(min, max);
        }

        public static double RandomDouble(double max)
        {
            return s_random.NextDouble() * max;
        }

        public static double RandomDouble(double min, double max)
        {
            return min + s_random.NextDouble() * (max - min);
        }

        public static double RandomAngle()
        {
            return s_random.NextDouble() * Math.PI * 2.0;
        }

        public static Vector2 RandomDirection()
        {
            double angle = RandomAngle();
            // Y is negated so that angles turn counterclockwise on a screen whose Y grows
            // downward.
            return new Vector2((float)Math.Cos(angle), -(float)Math.Sin(angle));
        }

        public static float RandomSignFlip()
        {
            return coinFlip() ? 1f : -1f;
        }

        public static string RandomString(List<string> options)
        {
            return options[s_random.Next(options.Count)];
        }
    }
}
