// Engine stand-in: UnityEngine.AI.NavMesh, NavMeshHit, NavMeshPath and NavMeshPathStatus (Unity's navigation mesh
// queries). There is no baked mesh: the walkable surface is everywhere, so SamplePosition finds the point itself
// and a path is the straight line from start to end. A host or test may describe areas with the stand-in-only
// NavMesh.areaAt.
using System;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathInvalid = 2
    }

    public struct NavMeshHit
    {
        private Vector3 m_Position;
        private Vector3 m_Normal;
        private float m_Distance;
        private int m_Mask;
        private int m_Hit;

        public Vector3 position
        {
            get { return m_Position; }
            set { m_Position = value; }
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

        /// <summary>The area bit of the surface at the hit point.</summary>
        public int mask
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public bool hit
        {
            get { return m_Hit != 0; }
            set { m_Hit = value ? 1 : 0; }
        }
    }

    public sealed class NavMeshPath
    {
        private Vector3[] _corners = new Vector3[0];
        private NavMeshPathStatus _status = NavMeshPathStatus.PathInvalid;

        /// <summary>The path's corner points, start to end (a copy).</summary>
        public Vector3[] corners
        {
            get { return (Vector3[])_corners.Clone(); }
        }

        public NavMeshPathStatus status
        {
            get { return _status; }
        }

        internal void Set(Vector3[] corners, NavMeshPathStatus status)
        {
            _corners = corners;
            _status = status;
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// Stand-in only: the area index (0..31) of the surface at a point, or -1 where there is no surface. When
        /// unset, the surface is everywhere and its area at a point is the first area the query accepts.
        /// </summary>
        public static Func<Vector3, int> areaAt;

        // The area of the surface at a point for a query that accepts areaMask, or -1 when the query finds none.
        private static int AreaFor(Vector3 point, int areaMask)
        {
            if (areaMask == 0)
                return -1;
            if (areaAt == null)
            {
                for (int i = 0; i < 32; i++)
                {
                    if ((areaMask & (1 << i)) != 0)
                        return i;
                }
                return -1;
            }
            int area = areaAt(point);
            if (area < 0 || area > 31 || (areaMask & (1 << area)) == 0)
                return -1;
            return area;
        }

        /// <summary>The nearest surface point to sourcePosition within maxDistance: the point itself, where the surface is.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default(NavMeshHit);
            int area = maxDistance >= 0f ? AreaFor(sourcePosition, areaMask) : -1;
            if (area < 0)
            {
                hit.position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
                hit.distance = float.PositiveInfinity;
                return false;
            }
            hit.position = sourcePosition;
            hit.normal = Vector3.up;
            hit.distance = 0f;
            hit.mask = 1 << area;
            hit.hit = true;
            return true;
        }

        /// <summary>The straight path from sourcePosition to targetPosition; false when either end is off the accepted surface.</summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            if (AreaFor(sourcePosition, areaMask) < 0 || AreaFor(targetPosition, areaMask) < 0)
            {
                path.Set(new Vector3[0], NavMeshPathStatus.PathInvalid);
                return false;
            }
            path.Set(new[] { sourcePosition, targetPosition }, NavMeshPathStatus.PathComplete);
            return true;
        }
    }
}
