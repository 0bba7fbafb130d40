// Engine stand-in: UnityEngine.Plane (Unity's infinite plane), written for the game's calls.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// An infinite plane: the points p with Dot(normal, p) + distance == 0. The normal is kept
    /// normalized; the side it points to is the positive side.
    /// </summary>
    [Serializable]
    public struct Plane : IFormattable
    {
        private Vector3 m_Normal;
        private float m_Distance;

        /// <summary>A plane with the given normal and distance (see the type's summary for the sign).</summary>
        public Plane(Vector3 inNormal, float d)
        {
            m_Normal = inNormal.normalized;
            m_Distance = d;
        }

        /// <summary>The plane through three points; seen from the normal's side, a, b, c go round clockwise.</summary>
        public Plane(Vector3 a, Vector3 b, Vector3 c)
        {
            m_Normal = Vector3.Cross(b - a, c - a).normalized;
            m_Distance = -Vector3.Dot(m_Normal, a);
        }

        public Vector3 normal
        {
            get { return m_Normal; }
            set { m_Normal = value; }
        }

        public float distance
        {
            get { return m_Distance; }
            set { m_Distance = value; }
        }

        public void Flip()
        {
            m_Normal = -m_Normal;
            m_Distance = -m_Distance;
        }

        /// <summary>Moves the plane through space by the translation (its normal is unchanged).</summary>
        public void Translate(Vector3 translation)
        {
            m_Distance -= Vector3.Dot(m_Normal, translation);
        }

        /// <summary>The signed distance from the plane to the point, positive on the normal's side.</summary>
        public float GetDistanceToPoint(Vector3 point)
        {
            return Vector3.Dot(m_Normal, point) + m_Distance;
        }

        /// <summary>
        /// Intersects a ray with the plane. enter is the distance along the ray to the crossing;
        /// it is 0 and false for a ray parallel to the plane. For a crossing behind the origin
        /// it is negative and the result is false.
        /// </summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, m_Normal);
            float offset = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Mathf.Approximately(along, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = offset / along;
            return enter > 0f;
        }

        public override string ToString()
        {
            return ToString(null, null);
        }

        /// <summary>"(normal:(…), distance:…)" with two decimals unless another format is given.</summary>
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
            return "(normal:" + m_Normal.ToString(format, formatProvider) + ", distance:" + m_Distance.ToString(format, formatProvider) + ")";
        }
    }
}
