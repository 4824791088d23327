/*
 * Builds one mesh at Start holding numWisps ribbons. Each ribbon is a strip of numSegmentsPerWisp
 * vertex pairs, all placed at one random point in the unit cube. U runs along the strip and V runs
 * across it. The positions carry only each wisp's point, so any ribbon shape comes from the UVs
 * and triangles, not the vertex layout.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackgroundWisps : MonoBehaviour
{
    public int numWisps = 32;

    public const int numSegmentsPerWisp = 16;

    void Start()
    {
        CreateMesh();
    }

    void CreateMesh()
    {
        int numVerticesPerWisp = numSegmentsPerWisp * 2;

        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();
        List<Vector2> uvs = new List<Vector2>();

        for (int wispID = 0; wispID < numWisps; ++wispID)
        {
            // With 16 segments the step is 1/15, so U runs 0, 1/15, ..., 1 from the first pair to
            // the last.
            float uvOfsPerSegment = 1.0f / (numSegmentsPerWisp - 1);

            Vector3 wispPos = new Vector3(Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f));

            for(int segmentID = 0; segmentID < numSegmentsPerWisp; ++segmentID)
            {
                vertices.Add(wispPos);
                uvs.Add(new Vector2(segmentID * uvOfsPerSegment, 0.0f));

                vertices.Add(wispPos);
                uvs.Add(new Vector2(segmentID * uvOfsPerSegment, 1.0f));
            }

            for (int i = 0; i < numSegmentsPerWisp - 1; ++i)
            {
                // Each wisp owns 32 vertices, and segment i of wisp w starts at w*32 + i*2. For
                // example, wisp 1 segment 2 starts at 36. The two triangles join this pair to the
                // next.
                int vertIndex = wispID * numVerticesPerWisp + i * 2;

                triangles.Add(vertIndex);
                triangles.Add(vertIndex + 1);
                triangles.Add(vertIndex + 2);

                triangles.Add(vertIndex + 2);
                triangles.Add(vertIndex + 1);
                triangles.Add(vertIndex + 3);
            }
        }

        MeshFilter filter = GetComponent<MeshFilter>();
        Mesh mesh = new Mesh();
        filter.mesh = mesh;

        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.uv = uvs.ToArray();
        // Maximal bounds stop the renderer from being culled by the bounds of the collapsed vertex
        // positions.
        mesh.bounds = new Bounds(Vector3.zero, Vector3.one * float.MaxValue);
    }
}
