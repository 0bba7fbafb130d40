// Engine stand-in: UnityEngine.Quaternion (Unity's rotation type), written for the game's calls.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// A rotation as a unit quaternion (x, y, z vector part, w scalar part). Euler angles follow
    /// Unity's convention: a rotation by (x, y, z) degrees turns z degrees about the z axis, then
    /// x degrees about the x axis, then y degrees about the y axis (all world axes). a * b applies
    /// b first, then a. == is true when the two rotations are (almost) the same.
    /// </summary>
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>, IFormattable
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        // ---- euler angles ----

        /// <summary>The rotation as Euler angles in degrees, each in 0..360.</summary>
        public Vector3 eulerAngles
        {
            get { return ToEulerDegrees(this); }
            set { this = Euler(value); }
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            return FromEulerDegrees(x, y, z);
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return FromEulerDegrees(euler.x, euler.y, euler.z);
        }

        private static Quaternion FromEulerDegrees(float ex, float ey, float ez)
        {
            // Turn about z first, then x, then y: the product applies its right-hand factor first.
            Quaternion aboutX = AxisTurn(1f, 0f, 0f, ex * Mathf.Deg2Rad);
            Quaternion aboutY = AxisTurn(0f, 1f, 0f, ey * Mathf.Deg2Rad);
            Quaternion aboutZ = AxisTurn(0f, 0f, 1f, ez * Mathf.Deg2Rad);
            return aboutY * aboutX * aboutZ;
        }

        private static Quaternion AxisTurn(float ax, float ay, float az, float radians)
        {
            double half = radians * 0.5;
            float s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        private static Vector3 ToEulerDegrees(Quaternion q)
        {
            // Rotation matrix entries of R = Ry * Rx * Rz. With pitch p, yaw h and roll r:
            // m12 = -sin p, m02 = sin h cos p, m22 = cos h cos p, m10 = cos p sin r, m11 = cos p cos r.
            q = NormalizeSafe(q);
            double qx = q.x, qy = q.y, qz = q.z, qw = q.w;
            double m12 = 2.0 * (qy * qz - qx * qw);
            double m02 = 2.0 * (qx * qz + qy * qw);
            double m22 = 1.0 - 2.0 * (qx * qx + qy * qy);
            double m10 = 2.0 * (qx * qy + qz * qw);
            double m11 = 1.0 - 2.0 * (qx * qx + qz * qz);

            double sinPitch = Math.Max(-1.0, Math.Min(1.0, -m12));
            double pitch = Math.Asin(sinPitch);
            double yaw;
            double roll;
            if (Math.Abs(sinPitch) < 0.9999995)
            {
                yaw = Math.Atan2(m02, m22);
                roll = Math.Atan2(m10, m11);
            }
            else
            {
                // Gimbal lock: yaw and roll turn about the same axis; put it all in yaw.
                double m00 = 1.0 - 2.0 * (qy * qy + qz * qz);
                double m20 = 2.0 * (qx * qz - qy * qw);
                yaw = Math.Atan2(-m20, m00);
                roll = 0.0;
            }
            return new Vector3(WrapDegrees(pitch), WrapDegrees(yaw), WrapDegrees(roll));
        }

        private static float WrapDegrees(double radians)
        {
            double degrees = radians * (180.0 / Math.PI);
            degrees %= 360.0;
            if (degrees < 0.0)
            {
                degrees += 360.0;
            }
            float result = (float)degrees;
            // A tiny negative angle can round up to exactly 360 in float.
            return result >= 360f ? 0f : result;
        }

        // ---- construction from axes and directions ----

        /// <summary>A rotation of 'angle' degrees about 'axis'; identity for a zero axis.</summary>
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float length = axis.magnitude;
            if (length < Mathf.Epsilon || length == 0f)
            {
                return identity;
            }
            Vector3 unit = axis / length;
            return AxisTurn(unit.x, unit.y, unit.z, angle * Mathf.Deg2Rad);
        }

        /// <summary>The shortest rotation that turns the direction fromDirection onto toDirection.</summary>
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Vector3 from = fromDirection.normalized;
            Vector3 to = toDirection.normalized;
            if (from == Vector3.zero || to == Vector3.zero)
            {
                return identity;
            }
            float cos = Vector3.Dot(from, to);
            if (cos >= 1f - 1e-6f)
            {
                return identity;
            }
            if (cos <= -1f + 1e-6f)
            {
                // Opposite: half a turn about any axis perpendicular to 'from'.
                Vector3 axis = Vector3.Cross(from, Vector3.right);
                if (axis.sqrMagnitude < 1e-6f)
                {
                    axis = Vector3.Cross(from, Vector3.up);
                }
                return AngleAxis(180f, axis);
            }
            Vector3 cross = Vector3.Cross(from, to);
            return NormalizeSafe(new Quaternion(cross.x, cross.y, cross.z, 1f + cos));
        }

        public static Quaternion LookRotation(Vector3 forward)
        {
            return LookRotation(forward, Vector3.up);
        }

        /// <summary>
        /// The rotation whose z axis points along forward and whose y axis is as close to
        /// upwards as possible. A zero forward gives identity.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 zAxis = forward.normalized;
            if (zAxis == Vector3.zero)
            {
                return identity;
            }
            Vector3 xAxis = Vector3.Cross(upwards, zAxis);
            if (xAxis.sqrMagnitude < 1e-12f)
            {
                // upwards is zero or along forward: the plain turn from +z to forward.
                return FromToRotation(Vector3.forward, zAxis);
            }
            xAxis = xAxis.normalized;
            Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
            return FromAxes(xAxis, yAxis, zAxis);
        }

        /// <summary>The rotation that maps the x, y and z axes onto the given orthonormal axes.</summary>
        private static Quaternion FromAxes(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis)
        {
            // Matrix entries m[row][column], with the axes as columns.
            float m00 = xAxis.x, m01 = yAxis.x, m02 = zAxis.x;
            float m10 = xAxis.y, m11 = yAxis.y, m12 = zAxis.y;
            float m20 = xAxis.z, m21 = yAxis.z, m22 = zAxis.z;
            float trace = m00 + m11 + m22;
            Quaternion q;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return NormalizeSafe(q);
        }

        // ---- measures ----

        public static float Dot(Quaternion a, Quaternion b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        }

        public static Quaternion Inverse(Quaternion rotation)
        {
            float sqrLength = Dot(rotation, rotation);
            if (sqrLength <= 0f)
            {
                return rotation;
            }
            float scale = 1f / sqrLength;
            return new Quaternion(-rotation.x * scale, -rotation.y * scale, -rotation.z * scale, rotation.w * scale);
        }

        /// <summary>The unit quaternion in q's direction, or identity for a (near) zero one.</summary>
        private static Quaternion NormalizeSafe(Quaternion q)
        {
            float length = (float)Math.Sqrt(Dot(q, q));
            if (length < Mathf.Epsilon || length == 0f)
            {
                return identity;
            }
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }

        // ---- interpolation ----

        /// <summary>Spherical interpolation from a to b along the shorter arc, t clamped to 0..1.</summary>
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            return SlerpUnclamped(a, b, Mathf.Clamp01(t));
        }

        public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            a = NormalizeSafe(a);
            b = NormalizeSafe(b);
            float cos = Dot(a, b);
            if (cos < 0f)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
                cos = -cos;
            }
            if (cos > 0.9995f)
            {
                return LerpUnclamped(a, b, t);
            }
            double theta = Math.Acos(Math.Min(cos, 1f));
            double sinTheta = Math.Sin(theta);
            float wa = (float)(Math.Sin((1.0 - t) * theta) / sinTheta);
            float wb = (float)(Math.Sin(t * theta) / sinTheta);
            return NormalizeSafe(new Quaternion(
                a.x * wa + b.x * wb,
                a.y * wa + b.y * wb,
                a.z * wa + b.z * wb,
                a.w * wa + b.w * wb));
        }

        public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            if (Dot(a, b) < 0f)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            }
            return NormalizeSafe(new Quaternion(
                a.x + (b.x - a.x) * t,
                a.y + (b.y - a.y) * t,
                a.z + (b.z - a.z) * t,
                a.w + (b.w - a.w) * t));
        }

        // ---- operators ----

        /// <summary>The combined rotation: rhs first, then lhs.</summary>
        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        /// <summary>The point turned by the rotation.</summary>
        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            // v' = v + 2w (q x v) + 2 q x (q x v), with q the vector part.
            float qx = rotation.x, qy = rotation.y, qz = rotation.z, qw = rotation.w;
            float tx = 2f * (qy * point.z - qz * point.y);
            float ty = 2f * (qz * point.x - qx * point.z);
            float tz = 2f * (qx * point.y - qy * point.x);
            return new Vector3(
                point.x + qw * tx + (qy * tz - qz * ty),
                point.y + qw * ty + (qz * tx - qx * tz),
                point.z + qw * tz + (qx * ty - qy * tx));
        }

        // ---- equality and text ----

        public bool Equals(Quaternion other)
        {
            return x == other.x && y == other.y && z == other.z && w == other.w;
        }

        public override bool Equals(object other)
        {
            return other is Quaternion q && Equals(q);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z, w);
        }

        public override string ToString()
        {
            return ToString(null, null);
        }

        /// <summary>"(x, y, z, w)" with five decimals unless another format is given.</summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                format = "F5";
            }
            if (formatProvider == null)
            {
                formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            }
            return "(" + x.ToString(format, formatProvider) + ", " + y.ToString(format, formatProvider) + ", "
                + z.ToString(format, formatProvider) + ", " + w.ToString(format, formatProvider) + ")";
        }
    }
}
