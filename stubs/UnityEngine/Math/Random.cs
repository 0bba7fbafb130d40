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

        /// <summary>The last seed given; setting it restarts the sequence like InitState.</summary>
        public static int seed
        {
            get { return s_Seed; }
            set { InitState(value); }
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

        /// <summary>A point chosen evenly inside the circle of radius 1.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = s_Source.NextDouble() * 2.0 * Math.PI;
                double radius = Math.Sqrt(value);
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }

        /// <summary>A point chosen evenly inside the sphere of radius 1.</summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 direction = onUnitSphere;
                float radius = (float)Math.Pow(value, 1.0 / 3.0);
                return direction * radius;
            }
        }

        /// <summary>A point chosen evenly on the surface of the sphere of radius 1.</summary>
        public static Vector3 onUnitSphere
        {
            get
            {
                double z = s_Source.NextDouble() * 2.0 - 1.0;
                double angle = s_Source.NextDouble() * 2.0 * Math.PI;
                double ring = Math.Sqrt(Math.Max(0.0, 1.0 - z * z));
                return new Vector3((float)(ring * Math.Cos(angle)), (float)(ring * Math.Sin(angle)), (float)z);
            }
        }

        /// <summary>A rotation chosen evenly among all rotations.</summary>
        public static Quaternion rotation
        {
            get
            {
                // Uniform unit quaternion from three uniform numbers.
                double u1 = s_Source.NextDouble();
                double u2 = s_Source.NextDouble() * 2.0 * Math.PI;
                double u3 = s_Source.NextDouble() * 2.0 * Math.PI;
                double a = Math.Sqrt(1.0 - u1);
                double b = Math.Sqrt(u1);
                return new Quaternion(
                    (float)(a * Math.Sin(u2)),
                    (float)(a * Math.Cos(u2)),
                    (float)(b * Math.Sin(u3)),
                    (float)(b * Math.Cos(u3)));
            }
        }

        public static Quaternion rotationUniform
        {
            get { return rotation; }
        }

        /// <summary>An opaque color with hue, saturation and value each anywhere in 0..1.</summary>
        public static Color ColorHSV()
        {
            return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
        }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float hue = Mathf.Lerp(hueMin, hueMax, value);
            float saturation = Mathf.Lerp(saturationMin, saturationMax, value);
            float brightness = Mathf.Lerp(valueMin, valueMax, value);
            Color color = Color.HSVToRGB(hue, saturation, brightness, true);
            color.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return color;
        }
    }
}
