// Stand-in for RageSpline's fill triangulator (RageSpline): ear clipping of an outline (either winding) into triangle indices; it stops where no ear is left, so an outline that crosses or touches itself gives fewer than n-2 triangles.
using System.Collections.Generic;
using UnityEngine;

public class RageTriangulator
{
    public int[] Triangulate(Vector2[] points)
    {
        var result = new List<int>();
        int n = points == null ? 0 : points.Length;
        if (n < 3) return result.ToArray();

        float area = 0f;
        for (int i = 0, j = n - 1; i < n; j = i++) area += points[j].x * points[i].y - points[i].x * points[j].y;
        var idx = new List<int>(n);
        for (int i = 0; i < n; i++) idx.Add(area >= 0f ? i : n - 1 - i);

        int cur = 0, stalled = 0;
        while (idx.Count > 3 && stalled <= idx.Count)
        {
            int k = cur % idx.Count;
            int a = idx[(k + idx.Count - 1) % idx.Count], b = idx[k], c = idx[(k + 1) % idx.Count];
            if (Cross(points[a], points[b], points[c]) > 0f && NoneInside(points, idx, a, b, c))
            {
                result.Add(a); result.Add(b); result.Add(c);
                idx.RemoveAt(k);
                cur = k;
                stalled = 0;
                continue;
            }
            cur = k + 1;
            stalled++;
        }
        if (idx.Count == 3 && Cross(points[idx[0]], points[idx[1]], points[idx[2]]) > 0f)
        {
            result.Add(idx[0]); result.Add(idx[1]); result.Add(idx[2]);
        }
        return result.ToArray();
    }

    static float Cross(Vector2 a, Vector2 b, Vector2 c) { return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x); }

    static bool NoneInside(Vector2[] points, List<int> idx, int a, int b, int c)
    {
        Vector2 pa = points[a], pb = points[b], pc = points[c];
        foreach (int i in idx)
        {
            if (i == a || i == b || i == c) continue;
            Vector2 p = points[i];
            if (p == pa || p == pb || p == pc) continue;
            if (Cross(pa, pb, p) >= 0f && Cross(pb, pc, p) >= 0f && Cross(pc, pa, p) >= 0f) return false;
        }
        return true;
    }
}
