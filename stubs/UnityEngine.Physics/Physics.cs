// Engine stand-in: UnityEngine.Physics, RaycastHit and QueryTriggerInteraction (Unity's scene queries). Queries test
// the enabled colliders on active objects whose layer is in the layer mask: boxes as oriented boxes, spheres as
// spheres, terrain as a flat ground plane (see Collider.cs). As in Unity, a ray that starts inside a collider does
// not hit it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Ignore value (1) is absent in this stub; Candidates treats any value other than
    /// Collide, or UseGlobal while the global setting is on, as skipping triggers.
    /// </summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Collide = 2
    }

    public struct RaycastHit
    {
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;
        private Collider m_Collider;

        internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
        {
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
            m_Collider = collider;
        }

        public Vector3 point
        {
            get { return m_Point; }
            set { m_Point = value; }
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

        public Collider collider
        {
            get { return m_Collider; }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        /// <summary>
        /// Fixed at true in this stub, which has no public queriesHitTriggers property as Unity
        /// does, so UseGlobal always lets queries hit triggers.
        /// </summary>
        private static bool _queriesHitTriggers = true;

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction triggers)
        {
            bool hitTriggers = triggers == QueryTriggerInteraction.Collide
                || (triggers == QueryTriggerInteraction.UseGlobal && _queriesHitTriggers);
            foreach (var c in Collider.Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                if (c.isTrigger && !hitTriggers)
                    continue;
                yield return c;
            }
        }

        private static List<RaycastHit> CastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            var direction = ray.direction;
            if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f || float.IsNaN(maxDistance))
                return hits;
            var unit = new Ray(ray.origin, direction.normalized);
            foreach (var c in Candidates(layerMask, triggers))
            {
                if (c.RaycastShape(unit, maxDistance, out var hit))
                    hits.Add(hit);
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        // ------------------------------------------------------------------------ Raycast

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction).Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>The nearest hit along the ray within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = CastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        // ------------------------------------------------------------------------ overlaps

        /// <summary>Every collider touching or inside the sphere.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Candidates(layerMask, queryTriggerInteraction).Where(c => c.OverlapsSphere(position, radius)).ToArray();
        }
    }
}
