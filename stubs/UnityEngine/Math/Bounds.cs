// Engine stand-in: UnityEngine.Bounds (Unity's axis-aligned bounding box), written for the game's calls.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// An axis-aligned box kept as a center and extents (half the size). Points on the surface
    /// count as inside, and boxes that only touch count as intersecting.
    /// </summary>
    [Serializable]
    public struct Bounds : IEquatable<Bounds>, IFormattable
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Extents * 2f; }
            set { m_Extents = value * 0.5f; }
        }

        public Vector3 extents
        {
            get { return m_Extents; }
            set { m_Extents = value; }
        }

        /// <summary>The low corner; setting it keeps max where it was.</summary>
        public Vector3 min
        {
            get { return m_Center - m_Extents; }
            set { SetMinMax(value, max); }
        }

        /// <summary>The high corner; setting it keeps min where it was.</summary>
        public Vector3 max
        {
            get { return m_Center + m_Extents; }
            set { SetMinMax(min, value); }
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            m_Extents = (max - min) * 0.5f;
            m_Center = min + m_Extents;
        }

        /// <summary>Grows the box just enough to hold the point.</summary>
        public void Encapsulate(Vector3 point)
        {
            SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        }

        /// <summary>Grows the box just enough to hold the other box.</summary>
        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.m_Center - bounds.m_Extents);
            Encapsulate(bounds.m_Center + bounds.m_Extents);
        }

        /// <summary>Grows the size by amount along every axis (half on each side).</summary>
        public void Expand(float amount)
        {
            float half = amount * 0.5f;
            m_Extents += new Vector3(half, half, half);
        }

        public void Expand(Vector3 amount)
        {
            m_Extents += amount * 0.5f;
        }

        public bool Contains(Vector3 point)
        {
            Vector3 low = min;
            Vector3 high = max;
            return point.x >= low.x && point.x <= high.x
                && point.y >= low.y && point.y <= high.y
                && point.z >= low.z && point.z <= high.z;
        }

        public bool Intersects(Bounds bounds)
        {
            Vector3 low = min;
            Vector3 high = max;
            Vector3 otherLow = bounds.min;
            Vector3 otherHigh = bounds.max;
            return low.x <= otherHigh.x && high.x >= otherLow.x
                && low.y <= otherHigh.y && high.y >= otherLow.y
                && low.z <= otherHigh.z && high.z >= otherLow.z;
        }

        /// <summary>The point of the box nearest to the given point (the point itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 low = min;
            Vector3 high = max;
            return new Vector3(
                Mathf.Clamp(point.x, low.x, high.x),
                Mathf.Clamp(point.y, low.y, high.y),
                Mathf.Clamp(point.z, low.z, high.z));
        }

        /// <summary>The squared distance from the point to the box (0 when inside).</summary>
        public float SqrDistance(Vector3 point)
        {
            return (ClosestPoint(point) - point).sqrMagnitude;
        }

        public bool IntersectRay(Ray ray)
        {
            float distance;
            return IntersectRay(ray, out distance);
        }

        /// <summary>
        /// True when the ray hits the box; distance is how far along the ray it enters (0 when the
        /// origin is inside). A box wholly behind the origin is a miss.
        /// </summary>
        public bool IntersectRay(Ray ray, out float distance)
        {
            Vector3 origin = ray.origin;
            Vector3 direction = ray.direction;
            Vector3 low = min;
            Vector3 high = max;
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis];
                float d = direction[axis];
                if (Math.Abs(d) < 1e-12f)
                {
                    if (o < low[axis] || o > high[axis])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (low[axis] - o) / d;
                float t2 = (high[axis] - o) / d;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                enter = Math.Max(enter, t1);
                exit = Math.Min(exit, t2);
                if (enter > exit)
                {
                    distance = 0f;
                    return false;
                }
            }
            if (exit < 0f)
            {
                distance = 0f;
                return false;
            }
            distance = Math.Max(enter, 0f);
            return true;
        }

        public static bool operator ==(Bounds lhs, Bounds rhs)
        {
            return lhs.m_Center == rhs.m_Center && lhs.m_Extents == rhs.m_Extents;
        }

        public static bool operator !=(Bounds lhs, Bounds rhs)
        {
            return !(lhs == rhs);
        }

        public bool Equals(Bounds other)
        {
            return m_Center.Equals(other.m_Center) && m_Extents.Equals(other.m_Extents);
        }

        public override bool Equals(object other)
        {
            return other is Bounds bounds && Equals(bounds);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(m_Center, m_Extents);
        }

        public override string ToString()
        {
            return ToString(null, null);
        }

        public string ToString(string format)
        {
            return ToString(format, null);
        }

        /// <summary>"Center: (…), Extents: (…)" with two decimals unless another format is given.</summary>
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
            return "Center: " + m_Center.ToString(format, formatProvider) + ", Extents: " + m_Extents.ToString(format, formatProvider);
        }
    }
}
