/*
 * Builds a flat disc or ring mesh on the local XZ plane and traces its edges with line renderers.
 * InitializeCircle picks the shape from the radii. A zero maxRange does nothing, a zero minRange
 * gives a filled disc fanned from a centre vertex, and anything else gives a ring. Each shape has
 * its own vertex/UV builder and triangle builder, and InitializeMesh writes the results into the
 * cached MeshFilter's mesh. U runs from 0 at the centre or inner edge to 1 at the outer edge.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class RangeCircle : MonoBehaviour
{
    [SerializeField] private LineRenderer _minRangeLine;
    [SerializeField] private LineRenderer _maxRangeLine;

    private MeshFilter _meshFilter;

    private const int DefaultVertexCount = 80;
    private const float DefaultLineWidth = 0.025f;

    private void Awake()
    {
        // InitializeMesh uses this field, so InitializeCircle only works once Awake has run.
        _meshFilter = GetComponent<MeshFilter>();
    }

    public void InitializeCircle(float minRange, float maxRange, int vertexCount = DefaultVertexCount, float lineWidth = DefaultLineWidth)
    {
        // A zero outer radius leaves the existing mesh and lines as they were. The exact
        // comparison means any other value, however small, still builds.
        if (maxRange.Equals(0f)) return;

        if (minRange.Equals(0f))
        {
            InitializeVerticesAndUVs(maxRange, lineWidth, vertexCount, out Vector3[] vertices, out Vector2[] uvs);
            InitializeTriangles(vertexCount, out int[] triangles);
            InitializeMesh(vertices, triangles, uvs);
        }
        else
        {
            InitializeVerticesAndUVs(minRange, maxRange, lineWidth, vertexCount, out Vector3[] vertices, out Vector2[] uvs);
            InitializeTriangles(vertices, out int[] triangles);
            InitializeMesh(vertices, triangles, uvs);
        }
    }

    /// <summary>
    /// Vertex 0 is the centre with u = 0, and vertices 1..vertexCount lie on the outer circle with
    /// u = 1. The same edge points also go into the outer line. For 80 vertices the arrays hold 81
    /// entries and the angle step is 2π/80 ≈ 0.0785 rad.
    /// </summary>
    private void InitializeVerticesAndUVs(float maxRange, float lineWidth, int vertexCount, out Vector3[] vertices, out Vector2[] uvs)
    {
        float angle = 0f;
        vertices = new Vector3[vertexCount + 1];
        uvs = new Vector2[vertexCount + 1];

        vertices[0] = Vector3.zero;
        uvs[0] = Vector2.zero;

        _maxRangeLine.widthMultiplier = lineWidth;
        _maxRangeLine.positionCount = vertexCount;

        for (int i = 0; i < vertexCount; i++)
        {
            // Sin on x and Cos on z put angle 0 on the +z axis and keep every point at y = 0.
            vertices[i + 1] = new Vector3(maxRange * Mathf.Sin(angle), 0f, maxRange * Mathf.Cos(angle));
            uvs[i + 1] = new Vector2(1f, 0f);

            _maxRangeLine.SetPosition(i, vertices[i + 1]);

            angle += (Mathf.PI * 2f) / vertexCount;
        }
    }

    /// <summary>
    /// Even indices hold inner points (u = 0) and odd indices hold outer points (u = 1). With 80
    /// steps, indices 0 and 1 sit at angle 0, and 2 and 3 sit at 2π/80. The second loop copies the
    /// evens into the inner line and the odds into the outer line.
    /// </summary>
    private void InitializeVerticesAndUVs(float minRange, float maxRange, float lineWidth, int vertexCount, out Vector3[] vertices, out Vector2[] uvs)
    {
        float angle = 0f;
        vertices = new Vector3[vertexCount * 2];
        uvs = new Vector2[vertexCount * 2];

        _minRangeLine.widthMultiplier = lineWidth;
        _minRangeLine.positionCount = vertexCount;
        _maxRangeLine.widthMultiplier = lineWidth;
        _maxRangeLine.positionCount = vertexCount;

        for (int i = 0; i < vertices.Length; i++)
        {
            if ((i % 2).Equals(0))
            {
                vertices[i] = new Vector3(minRange * Mathf.Sin(angle), 0f, minRange * Mathf.Cos(angle));
                uvs[i] = Vector2.zero;
            }
            else
            {
                vertices[i] = new Vector3(maxRange * Mathf.Sin(angle), 0f, maxRange * Mathf.Cos(angle));
                uvs[i] = new Vector2(1f, 0f);
                // Each inner/outer pair shares one angle, so the ring goes round once.
                angle += (Mathf.PI * 2f) / vertexCount;
            }
        }

        for (int i = 0; i < vertexCount; i++)
        {
            _minRangeLine.SetPosition(i, vertices[i * 2]);
            _maxRangeLine.SetPosition(i, vertices[i * 2 + 1]);
        }
    }

    /// <summary>
    /// Fans triangles (0, i+1, i+2) out from the centre. The last pass adds (0, vertexCount, 1) to
    /// join the final edge point back to the first. For 80 vertices that is 79 fan triangles plus
    /// 1, so 80. Below 2 vertices the loop never runs and no triangles are made.
    /// </summary>
    private void InitializeTriangles(int vertexCount, out int[] triangles)
    {
        List<int> trianglesList = new List<int>();

        for (int i = 0; i < vertexCount - 1; i++)
        {
            trianglesList.Add(0);
            trianglesList.Add(i + 1);
            trianglesList.Add(i + 2);

            if (i.Equals(vertexCount - 2))
            {
                trianglesList.Add(0);
                trianglesList.Add(i + 2);
                trianglesList.Add(1);
            }
        }

        triangles = trianglesList.ToArray();
    }

    /// <summary>
    /// Each step of 2 joins one inner/outer pair with the next pair as two triangles, the last
    /// pair with the first. For 160 vertices, i runs 0..158, which gives 80 quads.
    /// </summary>
    private void InitializeTriangles(Vector3[] vertices, out int[] triangles)
    {
        List<int> trianglesList = new List<int>();

        for (int i = 0; i < vertices.Length - 1; i += 2)
        {
            trianglesList.Add(i);
            trianglesList.Add(i + 1);
            // The modulo wraps the last pair onto the first. For 160 vertices, i = 158 yields
            // triangles 158, 159, 0 and 0, 159, 1.
            trianglesList.Add((i + 2) % vertices.Length);

            trianglesList.Add((i + 2) % vertices.Length);
            trianglesList.Add(i + 1);
            trianglesList.Add((i + 3) % vertices.Length);
        }

        triangles = trianglesList.ToArray();
    }

    private void InitializeMesh(Vector3[] vertices, int[] triangles, Vector2[] uvs)
    {
        // Clearing first drops the old triangle indices, so a shorter new vertex array never
        // leaves indices pointing past its end.
        _meshFilter.mesh.Clear();
        _meshFilter.mesh.vertices = vertices;
        _meshFilter.mesh.triangles = triangles;
        _meshFilter.mesh.uv = uvs;
        _meshFilter.mesh.RecalculateNormals();
    }
}
