/*
 * Builds a flat grid mesh on the XZ plane, centred on the world origin, when the component starts.
 * It draws lines+1 segments parallel to Z and as many parallel to X, spaced scale apart and
 * rendered with line topology. Every tenth line is marked with a UV of (1,1).
 */
using UnityEngine;

namespace Sketch.Tool
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    internal sealed class DrawGrid : MonoBehaviour
    {
        public int lines = 10;     // Num of grid lines

        public float scale = 1.0f; // Distance bettwen lines

        void Start()
        {
            GetComponent<MeshFilter>().sharedMesh = GridMesh(lines, scale);
            // The mesh is built around local zero, so resetting the position keeps the grid
            // centred on the world origin.
            transform.position = Vector3.zero;
        }

        Mesh GridMesh(int lineCount, float scale)
        {
            // This is half the grid's width. With lines=10 and scale=1 it is 5, so the grid spans
            // -5 to 5 on both X and Z.
            float scaledWidth = lineCount / 2f * scale;
            // N intervals need N+1 lines, so lines=10 gives 11 lines per direction and 44
            // vertices.
            lineCount += 1;
            Vector3[] newVertices = new Vector3[lineCount * 4];
            Vector3[] newNormals = new Vector3[lineCount * 4];
            Vector2[] newUV = new Vector2[lineCount * 4];
            // Each index equals its vertex number, and line topology joins each consecutive pair
            // into one segment.
            int[] newTriangles = new int[lineCount * 4];

            int vertexCount = 0;
            for (int i = 0; i < lineCount; i++)
            {
                newTriangles[vertexCount] = vertexCount;
                // Lines where i is a multiple of 10 get UV (1,1) and the rest get (0,0). For
                // lines=10, only the two outer edges are marked.
                newUV[vertexCount] =
                    (i % 10 == 0) ? Vector2.one : Vector2.zero;
                newVertices[vertexCount++] = new Vector3(
                    i * scale - scaledWidth,
                    0,
                    -scaledWidth
                );

                newTriangles[vertexCount] = vertexCount;
                newUV[vertexCount] =
                    (i % 10 == 0)
                        ? new Vector2(1, 1)
                        : new Vector2(0, 0);
                newVertices[vertexCount++] = new Vector3(
                    i * scale - scaledWidth,
                    0,
                    scaledWidth
                );

                // This pair mirrors the first with X and Z swapped, giving the line parallel to X.
                newTriangles[vertexCount] = vertexCount;
                newUV[vertexCount] =
                    (i % 10 == 0) ? Vector2.one : Vector2.zero;
                newVertices[vertexCount++] = new Vector3(
                    -scaledWidth,
                    0,
                    i * scale - scaledWidth
                );

                newTriangles[vertexCount] = vertexCount;
                newUV[vertexCount] =
                    (i % 10 == 0) ? Vector2.one : Vector2.zero;
                newVertices[vertexCount++] = new Vector3(
                    scaledWidth,
                    0,
                    i * scale - scaledWidth
                );
            }
            for (int i = 0; i < newVertices.Length; i++)
                newNormals[i] = Vector3.up;

            Mesh mesh = new Mesh
            {
                name = "GridMesh",
                vertices = newVertices,
                normals = newNormals,
                subMeshCount = 1
            };
            // Indices must refer to vertices that already exist, so they are set after the vertex
            // array is assigned.
            mesh.SetIndices(newTriangles, MeshTopology.Lines, 0);
            mesh.uv = newUV;

            return mesh;
        }
    }
}
