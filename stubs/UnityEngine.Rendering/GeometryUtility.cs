// Engine stand-in: UnityEngine.GeometryUtility (Unity's camera frustum and bounds tests), the members the game calls.
// The frustum comes from the stand-in camera's projection (Camera.cs).
using System;

namespace UnityEngine
{
    public static class GeometryUtility
    {
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            if (camera == null)
                throw new ArgumentNullException(nameof(camera));
            if (planes == null)
                throw new ArgumentNullException(nameof(planes));
            if (planes.Length != 6)
                throw new ArgumentException("Planes array must be of length 6.", nameof(planes));

            // Corners: bottom-left, top-left, top-right, bottom-right.
            var n = camera.CornersAt(camera.nearClipPlane);
            var f = camera.CornersAt(camera.farClipPlane);
            var inside = (n[0] + n[2] + f[0] + f[2]) * 0.25f;

            planes[0] = Inward(n[0], n[1], f[1], inside);
            planes[1] = Inward(n[3], n[2], f[2], inside);
            planes[2] = Inward(n[0], n[3], f[3], inside);
            planes[3] = Inward(n[1], n[2], f[2], inside);
            planes[4] = Inward(n[0], n[1], n[2], inside);
            planes[5] = Inward(f[0], f[1], f[2], inside);
        }

        private static Plane Inward(Vector3 a, Vector3 b, Vector3 c, Vector3 inside)
        {
            var p = new Plane(a, b, c);
            if (p.GetDistanceToPoint(inside) < 0f)
                p.Flip();
            return p;
        }

        /// <summary>True when the box is inside or crosses every plane (on the side its normal points to).</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            if (planes == null)
                throw new ArgumentNullException(nameof(planes));
            var c = bounds.center;
            var e = bounds.extents;
            foreach (var plane in planes)
            {
                var nrm = plane.normal;
                // The box corner farthest along the normal.
                var corner = new Vector3(
                    c.x + (nrm.x >= 0f ? e.x : -e.x),
                    c.y + (nrm.y >= 0f ? e.y : -e.y),
                    c.z + (nrm.z >= 0f ? e.z : -e.z));
                if (plane.GetDistanceToPoint(corner) < 0f)
                    return false;
            }
            return true;
        }
    }
}
