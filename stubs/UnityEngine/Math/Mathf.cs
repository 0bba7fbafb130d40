// Engine stand-in: UnityEngine.Mathf (Unity's float math helpers), written for the game's calls.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Float math as Unity documents it. Rounding to an int uses banker's rounding (a .5 goes to
    /// the even neighbour), like Unity's Round and RoundToInt.
    /// </summary>
    public static class Mathf
    {
        public const float PI = 3.14159265358979f;
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        /// <summary>The smallest positive float (as Unity defines Mathf.Epsilon).</summary>
        public static readonly float Epsilon = float.Epsilon;

        // ---- trigonometry, powers and logarithms ----

        public static float Sin(float f)
        {
            return (float)Math.Sin(f);
        }

        public static float Cos(float f)
        {
            return (float)Math.Cos(f);
        }

        public static float Tan(float f)
        {
            return (float)Math.Tan(f);
        }

        public static float Asin(float f)
        {
            return (float)Math.Asin(f);
        }

        public static float Atan2(float y, float x)
        {
            return (float)Math.Atan2(y, x);
        }

        public static float Sqrt(float f)
        {
            return (float)Math.Sqrt(f);
        }

        public static float Pow(float f, float p)
        {
            return (float)Math.Pow(f, p);
        }

        public static float Log10(float f)
        {
            return (float)Math.Log10(f);
        }

        // ---- absolute value, sign, min and max ----

        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static int Abs(int value)
        {
            return Math.Abs(value);
        }

        public static float Min(float a, float b)
        {
            return a < b ? a : b;
        }

        public static float Min(params float[] values)
        {
            if (values == null || values.Length == 0)
            {
                return 0f;
            }
            float result = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] < result)
                {
                    result = values[i];
                }
            }
            return result;
        }

        public static int Min(int a, int b)
        {
            return a < b ? a : b;
        }

        public static int Min(params int[] values)
        {
            if (values == null || values.Length == 0)
            {
                return 0;
            }
            int result = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] < result)
                {
                    result = values[i];
                }
            }
            return result;
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        public static float Max(params float[] values)
        {
            if (values == null || values.Length == 0)
            {
                return 0f;
            }
            float result = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > result)
                {
                    result = values[i];
                }
            }
            return result;
        }

        public static int Max(int a, int b)
        {
            return a > b ? a : b;
        }

        public static int Max(params int[] values)
        {
            if (values == null || values.Length == 0)
            {
                return 0;
            }
            int result = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > result)
                {
                    result = values[i];
                }
            }
            return result;
        }

        // ---- rounding ----

        public static float Floor(float f)
        {
            return (float)Math.Floor(f);
        }

        public static float Round(float f)
        {
            return (float)Math.Round(f, MidpointRounding.ToEven);
        }

        public static int CeilToInt(float f)
        {
            return (int)Math.Ceiling(f);
        }

        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f, MidpointRounding.ToEven);
        }

        // ---- clamping and comparison ----

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        public static float Clamp01(float value)
        {
            if (value < 0f)
            {
                return 0f;
            }
            if (value > 1f)
            {
                return 1f;
            }
            return value;
        }

        /// <summary>
        /// True when the two floats differ by less than a millionth of the larger magnitude, or
        /// by less than eight times Epsilon near zero.
        /// </summary>
        public static bool Approximately(float a, float b)
        {
            float tolerance = Max(0.000001f * Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
            return Math.Abs(b - a) < tolerance;
        }

        // ---- interpolation ----

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }

        // ---- damping ----

        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime)
        {
            return SmoothDamp(current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime);
        }

        /// <summary>
        /// Moves current toward target like a critically damped spring that takes about smoothTime
        /// to arrive, never faster than maxSpeed, and never past the target.
        /// </summary>
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            smoothTime = Max(0.0001f, smoothTime);
            float omega = 2f / smoothTime;
            float decay = SpringDecay(omega * deltaTime);

            float goal = target;
            float maxChange = maxSpeed * smoothTime;
            float offset = Clamp(current - target, -maxChange, maxChange);
            target = current - offset;

            float drift = (currentVelocity + omega * offset) * deltaTime;
            currentVelocity = (currentVelocity - omega * drift) * decay;
            float result = target + (offset + drift) * decay;

            // Stop at the goal rather than overshoot it.
            if ((goal - current > 0f) == (result > goal))
            {
                result = goal;
                currentVelocity = (result - goal) / deltaTime;
            }
            return result;
        }

        public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime)
        {
            return SmoothDampAngle(current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime);
        }

        public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            target = current + DeltaAngle(current, target);
            return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, deltaTime);
        }

        /// <summary>
        /// The factor e^-x by which a critically damped spring's offset shrinks, by the cubic
        /// approximation used for smooth damping.
        /// </summary>
        internal static float SpringDecay(float x)
        {
            return 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
        }

        // ---- wrapping and angles ----

        /// <summary>Wraps t into the range 0..length.</summary>
        public static float Repeat(float t, float length)
        {
            return Clamp(t - Floor(t / length) * length, 0f, length);
        }

        /// <summary>The shortest signed difference from current to target, in degrees (-180..180].</summary>
        public static float DeltaAngle(float current, float target)
        {
            float delta = Repeat(target - current, 360f);
            if (delta > 180f)
            {
                delta -= 360f;
            }
            return delta;
        }

        // ---- noise ----

        /// <summary>
        /// Smooth 2D gradient noise in the 0..1 range. It is 0.5 at every whole-number point and
        /// varies continuously in between; the same inputs always give the same result.
        /// </summary>
        public static float PerlinNoise(float x, float y)
        {
            return PerlinNoiseGenerator.Sample(x, y);
        }
    }
}
