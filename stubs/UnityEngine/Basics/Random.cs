// Stand-in for UnityEngine.Random: a seeded generator (int Range excludes max, float Range includes it).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly object Lock = new object();
        static System.Random s_Rng = new System.Random();

        /// <summary>
        /// Seeds System.Random, so a given seed gives a different sequence from Unity's
        /// xorshift-based generator.
        /// </summary>
        public static void InitState(int seed) { lock (Lock) s_Rng = new System.Random(seed); }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            lock (Lock) return s_Rng.Next(minInclusive, maxExclusive);
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            double t; lock (Lock) t = s_Rng.NextDouble();
            return (float)(minInclusive + (maxInclusive - minInclusive) * t);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double a, r;
                lock (Lock) { a = s_Rng.NextDouble() * 2 * Math.PI; r = Math.Sqrt(s_Rng.NextDouble()); }
                return new Vector2((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)));
            }
        }
    }
}
