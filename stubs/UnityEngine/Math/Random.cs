// Engine stand-in: UnityEngine.Random (Unity's global random number source), written for the game's calls.
using System;

namespace UnityEngine
{
    /// <summary>
    /// One shared random sequence, drawn from a System.Random. InitState (or setting seed)
    /// restarts it, so the same seed gives the same numbers again. The float Range includes both
    /// ends; the int Range excludes its max.
    /// </summary>
    public static class Random
    {
        private static int s_Seed;
        private static System.Random s_Source;

        static Random()
        {
            InitState(Environment.TickCount);
        }

        /// <summary>Restarts the sequence from the given seed.</summary>
        public static void InitState(int seed)
        {
            s_Seed = seed;
            s_Source = new System.Random(seed);
        }

        /// <summary>A float in 0..1, both ends included.</summary>
        public static float value
        {
            get { return (float)(s_Source.Next() / (double)(int.MaxValue - 1)); }
        }

        /// <summary>A float between min and max, both ends included (works with min above max too).</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        /// <summary>
        /// An int from min up to but not including max. Equal bounds give min; with min above max
        /// the result lies in (max, min].
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            if (minInclusive < maxExclusive)
            {
                return (int)s_Source.NextInt64(minInclusive, maxExclusive);
            }
            long span = (long)minInclusive - maxExclusive;
            return (int)(minInclusive - s_Source.NextInt64(0, span));
        }
    }
}
