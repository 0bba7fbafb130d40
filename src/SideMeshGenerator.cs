/*
 * Builds a strip mesh that follows the points of the attached SpriteShape spline and extends each
 * point by yDistance along +Z, closing the strip back to the first point. Start gathers two
 * vertices per point, UVs from the running distance along the spline, and two triangles per point.
 * It then hands the mesh to a coroutine that assigns it to the MeshFilter at the end of the frame.
 * The mesh is built once in Start, so later spline edits do not change it.
 */
using UnityEngine;
using UnityEngine.U2D;

[RequireComponent(typeof(SpriteShapeController))]
[RequireComponent(typeof(MeshFilter))]
public class SideMeshGenerator : MonoBehaviour
{
    public float yDistance = 5f;
    public float uvScale = 1f;
    public bool flipNormals = false;

    SpriteShapeController spriteShapeController;
    MeshFilter meshFilter;
    public void Start()
    {
        spriteShapeController = GetComponent<SpriteShapeController>();
        meshFilter = GetComponent<MeshFilter>();

        System.Collections.Generic.List<Vector3> vert = new System.Collections.Generic.List<Vector3>();
        System.Collections.Generic.List<int> triangles = new System.Collections.Generic.List<int>();
        System.Collections.Generic.List<Vector2> uv = new System.Collections.Generic.List<Vector2>();

        float totalDist = 0f;
        var spline = spriteShapeController.spline;
        var pointCount = spline.GetPointCount();
        var lastPos = spline.GetPosition(0);

        for (var i = 0; i < pointCount; i++)
        {
            var worldPos = spline.GetPosition(i);
            // Vertex 2i is spline point i, and vertex 2i+1 is the same point moved yDistance along
            // +Z. Point i's quad uses vertices 2i to 2i+3.
            vert.Add(worldPos);
            vert.Add(worldPos + Vector3.forward * yDistance);

            // The first pass measures from point 0 to itself, so the running distance starts at 0.
            totalDist += Vector3.Distance(lastPos, worldPos);

            // u grows with distance in units of yDistance, and the whole vector is scaled by
            // uvScale, so v is uvScale on the spline edge and 0 on the offset edge. For example,
            // with points 3 and 4 units apart, yDistance 5 and uvScale 1, u runs 0, 0.6, 1.4.
            var tUv = new Vector2(totalDist / yDistance, 1f) * uvScale;
            var tUv2 = new Vector2(totalDist / yDistance, 0f) * uvScale;

            uv.Add(tUv);
            uv.Add(tUv2);

            lastPos = worldPos;

            // flipNormals reverses the vertex order of each triangle, which swaps the side treated
            // as front and the direction RecalculateNormals produces.
            if (flipNormals)
            {
                // Every point but the last joins to the next point's vertices. The last one joins
                // back to vertices 0 and 1 to close the loop.
                if (i < pointCount - 1)
                {
                    triangles.Add(i * 2);
                    triangles.Add((i * 2) + 2);
                    triangles.Add((i * 2) + 1);

                    triangles.Add((i * 2) + 2);
                    triangles.Add((i * 2) + 3);
                    triangles.Add((i * 2) + 1);
                }
                else
                {
                    //Add last two quad
                    triangles.Add(i * 2);
                    triangles.Add(0);
                    triangles.Add((i * 2) + 1);

                    triangles.Add(0);
                    triangles.Add(1);
                    triangles.Add((i * 2) + 1);
                }
            }
            else
            {
                if (i < pointCount - 1)
                {
                    triangles.Add(i * 2);
                    triangles.Add((i * 2) + 1);
                    triangles.Add((i * 2) + 2);

                    triangles.Add((i * 2) + 2);
                    triangles.Add((i * 2) + 1);
                    triangles.Add((i * 2) + 3);
                }
                else
                {
                    //Add last two quad
                    triangles.Add(i * 2);
                    triangles.Add((i * 2) + 1);
                    triangles.Add(0);

                    triangles.Add(0);
                    triangles.Add((i * 2) + 1);
                    triangles.Add(1);
                }
            }
        }

        Mesh mesh = new Mesh();

        mesh.vertices = vert.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.uv = uv.ToArray();
        mesh.RecalculateNormals();

        StartCoroutine(AssignMesh(mesh));
    }

    // workaround for spriteshape's attached mesh being overridden
    System.Collections.IEnumerator AssignMesh(Mesh mesh)
    {
        // Waiting for the end of the frame assigns the mesh after that frame's other updates have
        // run.
        yield return new WaitForEndOfFrame();
        meshFilter.mesh = mesh;
    }
}
