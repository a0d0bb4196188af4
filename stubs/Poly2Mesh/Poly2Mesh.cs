// Stand-in for Poly2Mesh (outside polygon-to-mesh library): triangulates a planar outline (ear clipping) into a flat mesh.
using System.Collections.Generic;
using UnityEngine;

public static class Poly2Mesh
{
    /// <summary>An outline in world positions on a plane with the given normal.</summary>
    public class Polygon
    {
        public List<Vector3> outside = new List<Vector3>();
        public List<List<Vector3>> holes = new List<List<Vector3>>();
        public Vector3 planeNormal = Vector3.zero;
    }

    /// <summary>
    /// A mesh of the outline's points (one vertex each, in order) whose triangles face along
    /// planeNormal; null when the outline has fewer than three points or no area.
    /// </summary>
    public static Mesh CreateMesh(Polygon polygon)
    {
        if (polygon == null || polygon.outside == null || polygon.outside.Count < 3)
            return null;

        var points = polygon.outside;
        Vector3 normal = polygon.planeNormal;
        if (normal.sqrMagnitude < 1e-12f)
            normal = NewellNormal(points);
        if (normal.sqrMagnitude < 1e-12f)
            return null;
        normal.Normalize();

        Vector3 axisU = Vector3.Cross(normal, Mathf.Abs(normal.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
        Vector3 axisV = Vector3.Cross(normal, axisU);
        var flat = new List<Vector2>(points.Count);
        foreach (var p in points)
            flat.Add(new Vector2(Vector3.Dot(p, axisU), Vector3.Dot(p, axisV)));

        float area = 0f;
        for (int i = 0; i < flat.Count; i++)
        {
            var a = flat[i];
            var b = flat[(i + 1) % flat.Count];
            area += a.x * b.y - b.x * a.y;
        }
        if (Mathf.Abs(area) < 1e-10f)
            return null;

        // Ear clipping on a counter-clockwise copy of the index ring (in the (u, v) basis, where
        // counter-clockwise triangles face along the normal).
        var ring = new List<int>(flat.Count);
        for (int i = 0; i < flat.Count; i++)
            ring.Add(area > 0f ? i : flat.Count - 1 - i);

        var triangles = new List<int>();
        int guard = 0;
        while (ring.Count > 3 && guard++ < 100000)
        {
            bool clipped = false;
            for (int i = 0; i < ring.Count; i++)
            {
                int prev = ring[(i - 1 + ring.Count) % ring.Count];
                int cur = ring[i];
                int next = ring[(i + 1) % ring.Count];
                if (Cross(flat[prev], flat[cur], flat[next]) <= 1e-12f)
                    continue;
                bool containsOther = false;
                foreach (int other in ring)
                {
                    if (other == prev || other == cur || other == next)
                        continue;
                    if (InTriangle(flat[other], flat[prev], flat[cur], flat[next]))
                    {
                        containsOther = true;
                        break;
                    }
                }
                if (containsOther)
                    continue;
                AddTriangle(triangles, prev, cur, next, axisU, axisV, normal);
                ring.RemoveAt(i);
                clipped = true;
                break;
            }
            if (!clipped)
            {
                // Degenerate (collinear or self-touching) rest: fan it so no point is lost.
                for (int i = 1; i < ring.Count - 1; i++)
                    AddTriangle(triangles, ring[0], ring[i], ring[i + 1], axisU, axisV, normal);
                ring.Clear();
            }
        }
        if (ring.Count == 3)
            AddTriangle(triangles, ring[0], ring[1], ring[2], axisU, axisV, normal);

        var mesh = new Mesh();
        mesh.SetVertices(new List<Vector3>(points));
        var uvs = new Vector2[flat.Count];
        var normals = new Vector3[flat.Count];
        for (int i = 0; i < flat.Count; i++)
        {
            uvs[i] = flat[i];
            normals[i] = normal;
        }
        mesh.uv = uvs;
        mesh.SetTriangles(triangles, 0);
        mesh.normals = normals;
        mesh.RecalculateBounds();
        return mesh;
    }

    static void AddTriangle(List<int> triangles, int a, int b, int c, Vector3 axisU, Vector3 axisV, Vector3 normal)
    {
        // Cross(u, v) = n, so a counter-clockwise (u, v) triangle a, b, c has the face normal
        // Cross(b - a, c - a) along n.
        triangles.Add(a);
        triangles.Add(b);
        triangles.Add(c);
    }

    static float Cross(Vector2 a, Vector2 b, Vector2 c)
    {
        return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
    }

    static bool InTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
    {
        return Cross(a, b, p) >= 0f && Cross(b, c, p) >= 0f && Cross(c, a, p) >= 0f;
    }

    static Vector3 NewellNormal(List<Vector3> points)
    {
        Vector3 n = Vector3.zero;
        for (int i = 0; i < points.Count; i++)
        {
            var a = points[i];
            var b = points[(i + 1) % points.Count];
            n.x += (a.y - b.y) * (a.z + b.z);
            n.y += (a.z - b.z) * (a.x + b.x);
            n.z += (a.x - b.x) * (a.y + b.y);
        }
        return n;
    }
}
