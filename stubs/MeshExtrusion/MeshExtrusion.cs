// Stand-in for MeshExtrusion (outside procedural-extrusion script): sweeps a mesh's open boundary
// through a list of matrices, with the mesh itself as the start and end caps.
using System.Collections.Generic;
using UnityEngine;

public static class MeshExtrusion
{
    /// <summary>An edge between two vertices and the one or two triangles it belongs to.</summary>
    public class Edge
    {
        public int[] vertexIndex = new int[2];
        public int[] faceIndex = new int[2];
    }

    /// <summary>
    /// The boundary edges of the mesh (edges with only one triangle), wound as their triangle.
    /// </summary>
    public static Edge[] BuildManifoldEdges(Mesh mesh)
    {
        var edges = BuildEdges(mesh.vertexCount, mesh.triangles);
        var boundary = new List<Edge>();
        foreach (var edge in edges)
        {
            if (edge.faceIndex[0] == edge.faceIndex[1])
                boundary.Add(edge);
        }
        return boundary.ToArray();
    }

    /// <summary>
    /// Every edge of the triangles; an edge shared by two triangles (met in opposite directions)
    /// is listed once with both faces, a boundary edge has the same face twice.
    /// </summary>
    public static Edge[] BuildEdges(int vertexCount, int[] triangles)
    {
        var edges = new List<Edge>();
        var open = new Dictionary<(int, int), Edge>();
        for (int t = 0; t + 2 < triangles.Length; t += 3)
        {
            int face = t / 3;
            for (int k = 0; k < 3; k++)
            {
                int a = triangles[t + k];
                int b = triangles[t + (k + 1) % 3];
                if (open.TryGetValue((b, a), out var shared) && shared.faceIndex[0] == shared.faceIndex[1])
                {
                    shared.faceIndex[1] = face;
                    open.Remove((b, a));
                    continue;
                }
                var edge = new Edge();
                edge.vertexIndex[0] = a;
                edge.vertexIndex[1] = b;
                edge.faceIndex[0] = face;
                edge.faceIndex[1] = face;
                edges.Add(edge);
                open[(a, b)] = edge;
            }
        }
        return edges.ToArray();
    }

    public static void ExtrudeMesh(Mesh srcMesh, Mesh extrudedMesh, Matrix4x4[] extrusion, bool invertFaces)
    {
        ExtrudeMesh(srcMesh, extrudedMesh, extrusion, BuildManifoldEdges(srcMesh), invertFaces);
    }

    /// <summary>
    /// Side walls: each boundary edge swept from one matrix to the next. Caps: the source mesh
    /// under the first matrix (flipped) and under the last. The result replaces extrudedMesh's data.
    /// </summary>
    public static void ExtrudeMesh(Mesh srcMesh, Mesh extrudedMesh, Matrix4x4[] extrusion, Edge[] edges, bool invertFaces = false, bool computeTangents = false)
    {
        Vector3[] inputVertices = srcMesh.vertices;
        Vector2[] inputUV = srcMesh.uv;
        int[] inputTriangles = srcMesh.triangles;
        bool hasUV = inputUV != null && inputUV.Length == inputVertices.Length;

        int steps = extrusion.Length;
        int sideVertexCount = edges.Length * 2 * steps;
        int sideIndexCount = edges.Length * 6 * Mathf.Max(0, steps - 1);
        var vertices = new Vector3[sideVertexCount + inputVertices.Length * 2];
        var uvs = new Vector2[vertices.Length];
        var triangles = new int[sideIndexCount + inputTriangles.Length * 2];

        int v = 0;
        for (int i = 0; i < steps; i++)
        {
            Matrix4x4 matrix = extrusion[i];
            float vCoord = steps > 1 ? (float)i / (steps - 1) : 0f;
            foreach (var e in edges)
            {
                vertices[v] = matrix.MultiplyPoint(inputVertices[e.vertexIndex[0]]);
                vertices[v + 1] = matrix.MultiplyPoint(inputVertices[e.vertexIndex[1]]);
                uvs[v] = new Vector2(hasUV ? inputUV[e.vertexIndex[0]].x : 0f, vCoord);
                uvs[v + 1] = new Vector2(hasUV ? inputUV[e.vertexIndex[1]].x : 1f, vCoord);
                v += 2;
            }
        }

        for (int c = 0; c < 2; c++)
        {
            Matrix4x4 matrix = extrusion[c == 0 ? 0 : steps - 1];
            int first = sideVertexCount + (c == 0 ? 0 : inputVertices.Length);
            for (int i = 0; i < inputVertices.Length; i++)
            {
                vertices[first + i] = matrix.MultiplyPoint(inputVertices[i]);
                uvs[first + i] = hasUV ? inputUV[i] : Vector2.zero;
            }
        }

        for (int i = 0; i < steps - 1; i++)
        {
            int baseIndex = edges.Length * 2 * i;
            int nextIndex = edges.Length * 2 * (i + 1);
            for (int e = 0; e < edges.Length; e++)
            {
                int t = i * edges.Length * 6 + e * 6;
                // Wound against the boundary edge's own direction, as the cap triangle that owns
                // the edge, so walls and caps form one consistently oriented closed surface.
                triangles[t] = baseIndex + e * 2;
                triangles[t + 1] = baseIndex + e * 2 + 1;
                triangles[t + 2] = nextIndex + e * 2;
                triangles[t + 3] = nextIndex + e * 2;
                triangles[t + 4] = baseIndex + e * 2 + 1;
                triangles[t + 5] = nextIndex + e * 2 + 1;
            }
        }

        int triCount = inputTriangles.Length / 3;
        int startCap = sideVertexCount;
        int endCap = sideVertexCount + inputVertices.Length;
        for (int i = 0; i < triCount; i++)
        {
            // The start cap faces back against the sweep, the end cap along it.
            triangles[sideIndexCount + i * 3] = inputTriangles[i * 3] + startCap;
            triangles[sideIndexCount + i * 3 + 1] = inputTriangles[i * 3 + 2] + startCap;
            triangles[sideIndexCount + i * 3 + 2] = inputTriangles[i * 3 + 1] + startCap;
            int o = sideIndexCount + inputTriangles.Length;
            triangles[o + i * 3] = inputTriangles[i * 3] + endCap;
            triangles[o + i * 3 + 1] = inputTriangles[i * 3 + 1] + endCap;
            triangles[o + i * 3 + 2] = inputTriangles[i * 3 + 2] + endCap;
        }

        if (invertFaces)
        {
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int tmp = triangles[i];
                triangles[i] = triangles[i + 1];
                triangles[i + 1] = tmp;
            }
        }

        extrudedMesh.Clear();
        extrudedMesh.vertices = vertices;
        extrudedMesh.uv = uvs;
        extrudedMesh.triangles = triangles;
        extrudedMesh.RecalculateNormals();
        extrudedMesh.RecalculateBounds();
        if (computeTangents)
            extrudedMesh.RecalculateTangents();
    }
}
