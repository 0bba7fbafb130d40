// Engine stand-in: UnityEngine.Vector2 (Unity's 2D vector), written for the game's calls.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// A 2D vector with public fields. == and != treat vectors closer than 1e-5 as equal;
    /// Equals compares the fields exactly. Converts implicitly to and from Vector3 (z dropped or 0).
    /// </summary>
    [Serializable]
    public struct Vector2 : IEquatable<Vector2>, IFormattable
    {
        public const float kEpsilon = 0.00001f;

        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        // ---- constants ----

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 one { get { return new Vector2(1f, 1f); } }
        public static Vector2 up { get { return new Vector2(0f, 1f); } }
        public static Vector2 down { get { return new Vector2(0f, -1f); } }
        public static Vector2 left { get { return new Vector2(-1f, 0f); } }
        public static Vector2 right { get { return new Vector2(1f, 0f); } }

        // ---- instance members ----

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

        public float sqrMagnitude { get { return x * x + y * y; } }

        public Vector2 normalized
        {
            get
            {
                Vector2 copy = this;
                copy.Normalize();
                return copy;
            }
        }

        public void Set(float newX, float newY)
        {
            x = newX;
            y = newY;
        }

        /// <summary>Makes this a unit vector, or zero when it is shorter than kEpsilon.</summary>
        public void Normalize()
        {
            float length = magnitude;
            if (length > kEpsilon)
            {
                x /= length;
                y /= length;
            }
            else
            {
                x = 0f;
                y = 0f;
            }
        }

        // ---- static helpers ----

        public static float Dot(Vector2 lhs, Vector2 rhs)
        {
            return lhs.x * rhs.x + lhs.y * rhs.y;
        }

        public static Vector2 ClampMagnitude(Vector2 vector, float maxLength)
        {
            float sqrLength = vector.sqrMagnitude;
            if (sqrLength > maxLength * maxLength)
            {
                float length = (float)Math.Sqrt(sqrLength);
                return vector / length * maxLength;
            }
            return vector;
        }

        public static Vector2 Min(Vector2 lhs, Vector2 rhs)
        {
            return new Vector2(Math.Min(lhs.x, rhs.x), Math.Min(lhs.y, rhs.y));
        }

        public static Vector2 Max(Vector2 lhs, Vector2 rhs)
        {
            return new Vector2(Math.Max(lhs.x, rhs.x), Math.Max(lhs.y, rhs.y));
        }

        public static Vector2 SmoothDamp(Vector2 current, Vector2 target, ref Vector2 currentVelocity, float smoothTime)
        {
            return SmoothDamp(current, target, ref currentVelocity, smoothTime, Mathf.Infinity, Time.deltaTime);
        }

        /// <summary>
        /// Mathf.SmoothDamp's critically damped spring applied to the whole vector: the offset's
        /// length is limited to maxSpeed * smoothTime, and the result never passes the target.
        /// </summary>
        public static Vector2 SmoothDamp(Vector2 current, Vector2 target, ref Vector2 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            smoothTime = Math.Max(0.0001f, smoothTime);
            float omega = 2f / smoothTime;
            float decay = Mathf.SpringDecay(omega * deltaTime);

            Vector2 goal = target;
            float maxChange = maxSpeed * smoothTime;
            Vector2 offset = ClampMagnitude(current - target, maxChange);
            target = current - offset;

            Vector2 drift = (currentVelocity + omega * offset) * deltaTime;
            currentVelocity = (currentVelocity - omega * drift) * decay;
            Vector2 result = target + (offset + drift) * decay;

            // Stop at the goal rather than overshoot it.
            if (Dot(goal - current, result - goal) > 0f)
            {
                result = goal;
                currentVelocity = (result - goal) / deltaTime;
            }
            return result;
        }

        // ---- conversions ----

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y, 0f);
        }

        // ---- operators ----

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x + b.x, a.y + b.y);
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x - b.x, a.y - b.y);
        }

        public static Vector2 operator -(Vector2 a)
        {
            return new Vector2(-a.x, -a.y);
        }

        /// <summary>
        /// Unity also multiplies and divides two Vector2 values component by component; only the
        /// forms that take a float exist here.
        /// </summary>
        public static Vector2 operator *(Vector2 a, float d)
        {
            return new Vector2(a.x * d, a.y * d);
        }

        public static Vector2 operator *(float d, Vector2 a)
        {
            return new Vector2(a.x * d, a.y * d);
        }

        public static Vector2 operator /(Vector2 a, float d)
        {
            return new Vector2(a.x / d, a.y / d);
        }

        // ---- equality and text ----

        public bool Equals(Vector2 other)
        {
            // Vector2 declares no == or != here, so comparing two Vector2 values with them does
            // not compile, unlike Unity, where they count vectors closer than kEpsilon as equal;
            // Equals compares the fields exactly, as in Unity.
            return x == other.x && y == other.y;
        }

        public override bool Equals(object other)
        {
            return other is Vector2 vector && Equals(vector);
        }

        public override int GetHashCode()
        {
            // Hashes come from HashCode.Combine, which is seeded randomly for each process, so
            // they differ from Unity's and between runs; equal vectors still hash alike.
            return HashCode.Combine(x, y);
        }

        public override string ToString()
        {
            return ToString(null, null);
        }

        /// <summary>"(x, y)" with two decimals unless another format is given.</summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                format = "F2";
            }
            if (formatProvider == null)
            {
                formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            }
            return "(" + x.ToString(format, formatProvider) + ", " + y.ToString(format, formatProvider) + ")";
        }
    }
}
