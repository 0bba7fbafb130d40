// Engine stand-in: UnityEngine.Collider and the collider shapes the game uses (BoxCollider, SphereCollider,
// TerrainCollider). A collider is a shape placed by its transform; the physics queries (Physics.cs) and the
// trigger pass (Triggers.cs) test against these shapes. Nothing is simulated: bodies do not move or push apart.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        private static readonly List<Collider> _all = new List<Collider>();

        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        static Collider()
        {
            Engine.fixedStep += Triggers.Step;
        }

        public Collider()
        {
            _all.Add(this);
        }

        /// <summary>Colliders that take part in queries and triggers: enabled, alive, on an active object.</summary>
        internal static List<Collider> Live()
        {
            _all.RemoveAll(c => c._destroyed);
            return _all.Where(c => c.isLive).ToList();
        }

        internal bool isLive
        {
            get { return m_Enabled && !_destroyed && _gameObject != null && _gameObject.activeInHierarchy; }
        }

        /// <summary>A disabled collider is left out of queries and triggers (no messages are sent for the switch itself).</summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }

        /// <summary>The rigidbody the collider belongs to: on its own object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                if (_gameObject == null)
                    return null;
                for (var t = transform; t != null; t = t.parent)
                {
                    var body = t.gameObject.GetComponent<Rigidbody>();
                    if (body != null)
                        return body;
                }
                return null;
            }
        }

        /// <summary>World-space axis-aligned box around the shape.</summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        internal virtual Vector3 ClosestPointOnShape(Vector3 position)
        {
            return transform.position;
        }

        /// <summary>Where a ray (unit direction) first enters the shape within maxDistance. A ray starting inside hits nothing, as in Unity.</summary>
        internal virtual bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            return false;
        }

        internal bool OverlapsSphere(Vector3 center, float radius)
        {
            return (ClosestPointOnShape(center) - center).sqrMagnitude <= radius * radius;
        }

        /// <summary>Whether two colliders touch: a sphere or terrain against anything exactly, two boxes by their world bounds.</summary>
        internal static bool Overlaps(Collider a, Collider b)
        {
            if (a is SphereCollider sa)
                return b.OverlapsSphere(sa.worldCenter, sa.worldRadius);
            if (b is SphereCollider sb)
                return a.OverlapsSphere(sb.worldCenter, sb.worldRadius);
            if (a is TerrainCollider ta)
                return b.bounds.min.y <= ta.surfaceHeight;
            if (b is TerrainCollider tb)
                return a.bounds.min.y <= tb.surfaceHeight;
            return a.bounds.Intersects(b.bounds);
        }

        internal static Bounds TransformBounds(Transform t, Vector3 center, Vector3 size)
        {
            var e = size * 0.5f;
            var result = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3(
                    center.x + ((i & 1) == 0 ? -e.x : e.x),
                    center.y + ((i & 2) == 0 ? -e.y : e.y),
                    center.z + ((i & 4) == 0 ? -e.z : e.z));
                result.Encapsulate(t.TransformPoint(corner));
            }
            return result;
        }

        internal static float MaxAbs(Vector3 v)
        {
            return Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z)));
        }
    }

    /// <summary>A box around <see cref="center"/> of <see cref="size"/>, in the object's local space (rotated and scaled with it).</summary>
    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        private Vector3 HalfSize()
        {
            return new Vector3(Mathf.Abs(m_Size.x), Mathf.Abs(m_Size.y), Mathf.Abs(m_Size.z)) * 0.5f;
        }

        public override Bounds bounds
        {
            get { return TransformBounds(transform, m_Center, m_Size); }
        }

        internal override Vector3 ClosestPointOnShape(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position) - m_Center;
            var h = HalfSize();
            var clamped = new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
            if (clamped == local)
                return position;
            return transform.TransformPoint(clamped + m_Center);
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            // The ray in the box's local space: the same parameter t gives the same point in both spaces.
            var o = transform.InverseTransformPoint(ray.origin) - m_Center;
            var d = transform.InverseTransformPoint(ray.origin + ray.direction) - m_Center - o;
            var h = HalfSize();
            float tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            int enterAxis = -1;
            float enterSign = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = o[axis];
                float da = d[axis];
                float ha = h[axis];
                if (Mathf.Abs(da) < 1e-12f)
                {
                    if (oa < -ha || oa > ha)
                        return false;
                    continue;
                }
                float t1 = (-ha - oa) / da;
                float t2 = (ha - oa) / da;
                float sign = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    sign = 1f;
                }
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    enterAxis = axis;
                    enterSign = sign;
                }
                if (t2 < tExit)
                    tExit = t2;
                if (tEnter > tExit)
                    return false;
            }
            // Starting inside (or behind the box) is no hit.
            if (enterAxis < 0 || tEnter < 0f || tEnter > maxDistance)
                return false;
            var localNormal = Vector3.zero;
            localNormal[enterAxis] = enterSign;
            // Normals go through the inverse transpose of the local-to-world map: rotate the normal divided by scale.
            var scale = transform.lossyScale;
            var n = new Vector3(
                localNormal.x / (Mathf.Abs(scale.x) > 1e-12f ? scale.x : 1f),
                localNormal.y / (Mathf.Abs(scale.y) > 1e-12f ? scale.y : 1f),
                localNormal.z / (Mathf.Abs(scale.z) > 1e-12f ? scale.z : 1f));
            hit = new RaycastHit(ray.GetPoint(tEnter), (transform.rotation * n).normalized, tEnter, this);
            return true;
        }
    }

    /// <summary>A ball around <see cref="center"/> (local space) whose radius scales with the object's largest scale.</summary>
    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;

        internal Vector3 worldCenter
        {
            get { return transform.TransformPoint(m_Center); }
        }

        internal float worldRadius
        {
            get { return Mathf.Abs(m_Radius) * MaxAbs(transform.lossyScale); }
        }

        public override Bounds bounds
        {
            get
            {
                float r = worldRadius;
                return new Bounds(worldCenter, new Vector3(r, r, r) * 2f);
            }
        }

        internal override Vector3 ClosestPointOnShape(Vector3 position)
        {
            var c = worldCenter;
            float r = worldRadius;
            var offset = position - c;
            if (offset.sqrMagnitude <= r * r)
                return position;
            return c + offset.normalized * r;
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            var c = worldCenter;
            float r = worldRadius;
            var oc = ray.origin - c;
            float cSq = oc.sqrMagnitude - r * r;
            if (cSq <= 0f)
                return false;
            float b = Vector3.Dot(oc, ray.direction);
            float disc = b * b - cSq;
            if (disc < 0f)
                return false;
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0f || t > maxDistance)
                return false;
            var point = ray.GetPoint(t);
            hit = new RaycastHit(point, (point - c).normalized, t, this);
            return true;
        }
    }

    /// <summary>
    /// Terrain ground. The stand-in has no terrain heights: the surface is a flat, unbounded plane at the
    /// object's height, solid below; rays hit it from above.
    /// </summary>
    public class TerrainCollider : Collider
    {
        private const float Extent = 1e6f;

        internal float surfaceHeight
        {
            get { return transform.position.y; }
        }

        public override Bounds bounds
        {
            get
            {
                var p = transform.position;
                return new Bounds(p, new Vector3(Extent * 2f, 0f, Extent * 2f));
            }
        }

        internal override Vector3 ClosestPointOnShape(Vector3 position)
        {
            float y = surfaceHeight;
            return position.y <= y ? position : new Vector3(position.x, y, position.z);
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            float y = surfaceHeight;
            if (ray.origin.y <= y || ray.direction.y >= 0f)
                return false;
            float t = (y - ray.origin.y) / ray.direction.y;
            if (t > maxDistance)
                return false;
            hit = new RaycastHit(ray.GetPoint(t), Vector3.up, t, this);
            return true;
        }
    }
}
