// Engine stand-in: UnityEngine.Renderer and the renderers the game uses (SpriteRenderer, LineRenderer,
// MeshRenderer, ParticleSystemRenderer). Nothing is drawn: each keeps what is set, and reports world bounds from
// its transform and its content (sprite, line points, mesh) so that visibility tests have something to test.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private static readonly Dictionary<string, Material> _defaultMaterials = new Dictionary<string, Material>();

        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private Material[] m_Materials;

        // Which entries of m_Materials are this renderer's own copies (made by reading .material).
        [NonSerialized] private bool[] _ownsInstance = new bool[0];

        public Renderer()
        {
            var name = DefaultMaterialName;
            m_Materials = name != null ? new[] { DefaultMaterial(name) } : new Material[0];
        }

        /// <summary>The built-in material a new renderer of this kind gets, or null for none.</summary>
        internal virtual string DefaultMaterialName
        {
            get { return "Default-Material"; }
        }

        private static Material DefaultMaterial(string name)
        {
            if (!_defaultMaterials.TryGetValue(name, out var m) || !Object.IsAlive(m))
            {
                m = new Material(Shader.Find(name));
                m.name = name;
                _defaultMaterials[name] = m;
            }
            return m;
        }

        /// <summary>Only switches drawing: a renderer is a component, not a behaviour, so no messages are sent.</summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        // ------------------------------------------------------------------------ materials

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                    m_Materials = new Material[1];
                m_Materials[0] = value;
                SetOwned(0, false);
            }
        }

        /// <summary>
        /// This renderer's own copy of its first material: the first read copies the shared material, and the
        /// copy then becomes the renderer's material, as in Unity.
        /// </summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                    _ownsInstance = new bool[1];
                }
                return Instance(0);
            }
            set { sharedMaterial = value; }
        }

        private Material Instance(int index)
        {
            if (_ownsInstance.Length != m_Materials.Length)
                Array.Resize(ref _ownsInstance, m_Materials.Length);
            if (!_ownsInstance[index] || !Object.IsAlive(m_Materials[index]))
            {
                var source = m_Materials[index];
                Material copy;
                if (Object.IsAlive(source))
                {
                    copy = new Material(source);
                    copy.name = source.name + " (Instance)";
                }
                else
                {
                    copy = new Material(DefaultMaterial(DefaultMaterialName ?? "Default-Material"));
                    copy.name = copy.name + " (Instance)";
                }
                m_Materials[index] = copy;
                _ownsInstance[index] = true;
            }
            return m_Materials[index];
        }

        private void SetOwned(int index, bool owned)
        {
            if (_ownsInstance.Length != m_Materials.Length)
                Array.Resize(ref _ownsInstance, m_Materials.Length);
            _ownsInstance[index] = owned;
        }

        // ------------------------------------------------------------------------ bounds

        /// <summary>The content's bounds in the object's local space; a point at the origin by default.</summary>
        internal virtual Bounds LocalContentBounds()
        {
            // A plain Renderer or a ParticleSystemRenderer reports a zero-size box at its object's
            // position here, since neither overrides this; Unity's bounds enclose what is actually
            // drawn, such as the live particles.
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        /// <summary>The content's bounds in world space, when the content is already placed in world space.</summary>
        internal virtual bool WorldContentBounds(out Bounds bounds)
        {
            bounds = default(Bounds);
            return false;
        }

        /// <summary>World-space axis-aligned box around what this renderer would draw.</summary>
        public Bounds bounds
        {
            get
            {
                if (WorldContentBounds(out var world))
                    return world;
                return TransformBounds(transform, LocalContentBounds());
            }
        }

        internal static Bounds TransformBounds(Transform t, Bounds local)
        {
            var c = local.center;
            var e = local.extents;
            var result = new Bounds(t.TransformPoint(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3(
                    c.x + ((i & 1) == 0 ? -e.x : e.x),
                    c.y + ((i & 2) == 0 ? -e.y : e.y),
                    c.z + ((i & 4) == 0 ? -e.z : e.z));
                result.Encapsulate(t.TransformPoint(corner));
            }
            return result;
        }
    }

    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_FlipX;
        [SerializeField] private bool m_FlipY;
        [SerializeField] private SpriteDrawMode m_DrawMode = SpriteDrawMode.Simple;
        [SerializeField] private Vector2 m_Size = Vector2.one;

        internal override string DefaultMaterialName
        {
            get { return "Sprites-Default"; }
        }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        internal override Bounds LocalContentBounds()
        {
            if (m_DrawMode != SpriteDrawMode.Simple)
                return new Bounds(Vector3.zero, new Vector3(m_Size.x, m_Size.y, 0f));
            if (!Object.IsAlive(m_Sprite))
                return new Bounds(Vector3.zero, Vector3.zero);
            var b = m_Sprite.bounds;
            var c = b.center;
            if (m_FlipX)
                c.x = -c.x;
            if (m_FlipY)
                c.y = -c.y;
            return new Bounds(c, b.size);
        }
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        [SerializeField] private bool m_UseWorldSpace = true;
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_WidthMultiplier = 1f;
        [SerializeField] private float m_StartWidth = 1f;
        [SerializeField] private float m_EndWidth = 1f;
        [SerializeField] private Color m_StartColor = Color.white;
        [SerializeField] private Color m_EndColor = Color.white;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set
            {
                if (value < 0)
                    value = 0;
                Array.Resize(ref m_Positions, value);
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.GetPosition index out of bounds!");
                return Vector3.zero;
            }
            return m_Positions[index];
        }

        /// <summary>Sets the first positions from the array, as many as both the array and positionCount hold.</summary>
        public void SetPositions(Vector3[] positions)
        {
            if (positions == null)
                throw new ArgumentNullException(nameof(positions));
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(positions, m_Positions, n);
        }

        public float widthMultiplier
        {
            get { return m_WidthMultiplier; }
            set { m_WidthMultiplier = value; }
        }

        internal override string DefaultMaterialName
        {
            get { return null; }
        }

        private Bounds PointsBounds()
        {
            if (m_Positions.Length == 0)
                return new Bounds(Vector3.zero, Vector3.zero);
            var b = new Bounds(m_Positions[0], Vector3.zero);
            foreach (var p in m_Positions)
                b.Encapsulate(p);
            return b;
        }

        internal override Bounds LocalContentBounds()
        {
            return PointsBounds();
        }

        internal override bool WorldContentBounds(out Bounds bounds)
        {
            // The box spans only the line's points and ignores the start, end and multiplied
            // widths; Unity's LineRenderer bounds also grow by the line's width.
            bounds = PointsBounds();
            if (m_Positions.Length == 0)
                bounds = new Bounds(transform.position, Vector3.zero);
            return m_UseWorldSpace;
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        internal override Bounds LocalContentBounds()
        {
            var filter = GetComponent<MeshFilter>();
            var mesh = filter != null ? filter.sharedMesh : null;
            return Object.IsAlive(mesh) ? mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        internal override string DefaultMaterialName
        {
            get { return "Default-ParticleSystem"; }
        }
    }
}
