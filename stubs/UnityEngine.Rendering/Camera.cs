// Engine stand-in: UnityEngine.Camera (Unity's camera), a state holder that draws nothing; Camera.main and the
// screen, viewport and world conversions use a plain pinhole (perspective) or box (orthographic) projection
// taken from the camera's transform, so every conversion and its inverse agree with each other.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TransparencySortMode
    {
        Default = 0,
        Perspective = 1,
        Orthographic = 2,
        CustomAxis = 3
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public sealed class Camera : Behaviour
    {
        private const string MainCameraTag = "MainCamera";

        [NonSerialized] private static readonly List<Camera> _all = new List<Camera>();

        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] private float m_Depth;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] private Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private TransparencySortMode m_TransparencySortMode = TransparencySortMode.Default;
        [SerializeField] private Vector3 m_TransparencySortAxis = new Vector3(0f, 0f, 1f);

        // An aspect set by code holds; otherwise it follows the pixel size.
        [NonSerialized] private float _aspectOverride = -1f;

        public Camera()
        {
            _all.Add(this);
        }

        private static IEnumerable<Camera> Live()
        {
            _all.RemoveAll(c => c._destroyed);
            return _all.Where(c => c._gameObject != null && c.isActiveAndEnabled).ToArray();
        }

        /// <summary>The first enabled camera on an active object tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get { return Live().FirstOrDefault(c => c.gameObject.CompareTag(MainCameraTag)); }
        }

        // ------------------------------------------------------------------------ settings

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        public float nearClipPlane
        {
            get { return m_NearClipPlane; }
            set { m_NearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return m_FarClipPlane; }
            set { m_FarClipPlane = value; }
        }

        public RenderTexture targetTexture
        {
            get { return m_TargetTexture; }
            set { m_TargetTexture = value; }
        }

        public TransparencySortMode transparencySortMode
        {
            get { return m_TransparencySortMode; }
            set { m_TransparencySortMode = value; }
        }

        public Vector3 transparencySortAxis
        {
            get { return m_TransparencySortAxis; }
            set { m_TransparencySortAxis = value; }
        }

        /// <summary>The pixel area drawn to: the rect over the target texture, or over the screen.</summary>
        public Rect pixelRect
        {
            get
            {
                float w = m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
                float h = m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
                var r = m_Rect;
                float xMin = Mathf.Clamp01(r.xMin) * w;
                float yMin = Mathf.Clamp01(r.yMin) * h;
                float xMax = Mathf.Clamp01(r.xMax) * w;
                float yMax = Mathf.Clamp01(r.yMax) * h;
                return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
            }
        }

        /// <summary>Width over height of the pixel area, unless code set another aspect.</summary>
        public float aspect
        {
            get
            {
                if (_aspectOverride > 0f)
                    return _aspectOverride;
                var r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { _aspectOverride = value; }
        }

        // ------------------------------------------------------------------------ projection

        // Camera space: x right, y up, z forward (the view direction), relative to the camera's transform
        // position and rotation (scale does not apply to a camera's view).
        private Vector3 WorldToCamera(Vector3 world)
        {
            return Quaternion.Inverse(transform.rotation) * (world - transform.position);
        }

        private Vector3 CameraToWorld(Vector3 local)
        {
            return transform.position + transform.rotation * local;
        }

        // Half extents of the view at camera-space depth z (for perspective) or anywhere (orthographic).
        private Vector2 HalfExtentsAt(float z)
        {
            float halfHeight = m_Orthographic
                ? m_OrthographicSize
                : Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        /// <summary>Viewport point (0..1 over the camera's rect, z = distance along the view) of a world point.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = WorldToCamera(position);
            var half = HalfExtentsAt(local.z);
            if (Mathf.Approximately(half.x, 0f) || Mathf.Approximately(half.y, 0f))
                return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + 0.5f * local.x / half.x, 0.5f + 0.5f * local.y / half.y, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var half = HalfExtentsAt(position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
            return CameraToWorld(local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            float x = r.width > 0f ? (position.x - r.x) / r.width : 0f;
            float y = r.height > 0f ? (position.y - r.y) / r.height : 0f;
            return new Vector3(x, y, position.z);
        }

        /// <summary>
        /// The ray from the near plane through a viewport point: away from the camera's position for a
        /// perspective camera, along the view direction for an orthographic one.
        /// </summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            var origin = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            Vector3 direction;
            if (m_Orthographic)
            {
                direction = transform.rotation * Vector3.forward;
            }
            else
            {
                var far = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane + 1f));
                direction = far - origin;
            }
            return new Ray(origin, direction);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        /// <summary>World corners of the view at a camera-space depth, in the order bottom-left, top-left, top-right, bottom-right.</summary>
        internal Vector3[] CornersAt(float z)
        {
            return new[]
            {
                ViewportToWorldPoint(new Vector3(0f, 0f, z)),
                ViewportToWorldPoint(new Vector3(0f, 1f, z)),
                ViewportToWorldPoint(new Vector3(1f, 1f, z)),
                ViewportToWorldPoint(new Vector3(1f, 0f, z))
            };
        }
    }
}
