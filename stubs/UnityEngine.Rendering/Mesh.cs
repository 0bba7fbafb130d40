// Engine stand-in: UnityEngine.Mesh and MeshFilter (Unity's triangle meshes). A mesh keeps its vertex data in
// memory and works out its bounds and normals from it; nothing is uploaded or drawn.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Each array property is cloned on every read and write, so callers never share the stored
    /// data; setting vertices refits the bounds, and uv, normals and colours must be empty or match
    /// the vertex count.
    /// </summary>
    public sealed class Mesh : Object
    {
        [SerializeField] private Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] private int[] m_Triangles = new int[0];
        [SerializeField] private Vector2[] m_UV = new Vector2[0];
        [SerializeField] private Vector3[] m_Normals = new Vector3[0];
        [SerializeField] private Color[] m_Colors = new Color[0];
        [SerializeField] private Bounds m_Bounds;

        public Mesh()
        {
        }

        internal Mesh Copy()
        {
            var copy = new Mesh();
            copy.name = name;
            copy.m_Vertices = (Vector3[])m_Vertices.Clone();
            copy.m_Triangles = (int[])m_Triangles.Clone();
            copy.m_UV = (Vector2[])m_UV.Clone();
            copy.m_Normals = (Vector3[])m_Normals.Clone();
            copy.m_Colors = (Color[])m_Colors.Clone();
            copy.m_Bounds = m_Bounds;
            return copy;
        }

        public int vertexCount
        {
            get { return m_Vertices.Length; }
        }

        /// <summary>Setting the vertices also recalculates the bounds, as Unity does.</summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        /// <summary>Indices must reference existing vertices, or the triangles are not set and an error is logged.</summary>
        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                var t = value ?? new int[0];
                if (t.Length % 3 != 0)
                {
                    Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                    return;
                }
                foreach (int i in t)
                {
                    if (i < 0 || i >= m_Vertices.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: "
                            + t.Length + ", VertexCount: " + m_Vertices.Length);
                        return;
                    }
                }
                m_Triangles = (int[])t.Clone();
            }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_UV.Clone(); }
            set { m_UV = SameLengthOrError(value, "uv"); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = SameLengthOrError(value, "normals"); }
        }

        public Color[] colors
        {
            get { return (Color[])m_Colors.Clone(); }
            set { m_Colors = SameLengthOrError(value, "colors"); }
        }

        private T[] SameLengthOrError<T>(T[] value, string what)
        {
            if (value == null || value.Length == 0)
                return new T[0];
            if (value.Length != m_Vertices.Length)
            {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return what == "uv" ? (T[])(object)m_UV : what == "normals" ? (T[])(object)m_Normals : (T[])(object)m_Colors;
            }
            return (T[])value.Clone();
        }

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// The keepVertexLayout argument is ignored in this stub, which has no vertex layout; in
        /// Unity it decides whether the vertex attribute layout is kept.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Triangles = new int[0];
            m_UV = new Vector2[0];
            m_Normals = new Vector3[0];
            m_Colors = new Color[0];
            m_Bounds = default(Bounds);
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = default(Bounds);
                return;
            }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices)
                b.Encapsulate(v);
            m_Bounds = b;
        }

        /// <summary>Each vertex normal is the normalized sum of the face normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var normals = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i];
                int b = m_Triangles[i + 1];
                int c = m_Triangles[i + 2];
                // Unity's front faces wind clockwise seen from the front in its left-handed space.
                var face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                normals[a] += face;
                normals[b] += face;
                normals[c] += face;
            }
            for (int i = 0; i < normals.Length; i++)
                normals[i] = normals[i].normalized;
            m_Normals = normals;
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        [NonSerialized] private bool _ownsMesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set
            {
                m_Mesh = value;
                _ownsMesh = false;
            }
        }

        /// <summary>
        /// This filter's own mesh: the first read copies the shared mesh (or makes an empty one), and the copy
        /// becomes the filter's mesh, as in Unity.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (!_ownsMesh || !Object.IsAlive(m_Mesh))
                {
                    var copy = Object.IsAlive(m_Mesh) ? m_Mesh.Copy() : new Mesh();
                    copy.name = (Object.IsAlive(m_Mesh) ? m_Mesh.name : string.Empty) + " Instance";
                    m_Mesh = copy;
                    _ownsMesh = true;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                _ownsMesh = true;
            }
        }
    }
}
