// Stand-in for RageCurve (RageSpline): a cubic Bezier curve through its points, closed unless marked open (an SVG path left open); GetPoint samples it by t in [0,1) (an open one in [0,1], from its first point to its last).
using System;
using UnityEngine;

[Serializable]
public class RageCurve
{
    public RageSplinePoint[] points = new RageSplinePoint[0];
    public bool open;

    public RageCurve() { }

    public RageCurve(Vector3[] pts, Vector3[] ctrls, bool[] natural, float[] widths)
    {
        points = new RageSplinePoint[pts.Length];
        for (int i = 0; i < pts.Length; i++)
        {
            // ctrls holds two handles a point: in, then out.
            Vector3 inCtrl = ctrls != null && ctrls.Length > i * 2 ? ctrls[i * 2] : Vector3.zero;
            Vector3 outCtrl = ctrls != null && ctrls.Length > i * 2 + 1 ? ctrls[i * 2 + 1] : Vector3.zero;
            points[i] = new RageSplinePoint(pts[i], inCtrl, outCtrl, widths != null && widths.Length > i ? widths[i] : 1f, natural != null && natural.Length > i && natural[i]);
        }
    }

    /// <summary>Whether segment p1-p2 crosses segment p3-p4 in the XY plane (touching ends do not count).</summary>
    public static bool LinesIntersect(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
    {
        float d = (p2.x - p1.x) * (p4.y - p3.y) - (p2.y - p1.y) * (p4.x - p3.x);
        if (Mathf.Abs(d) < 1e-12f) return false;
        float u = ((p3.x - p1.x) * (p4.y - p3.y) - (p3.y - p1.y) * (p4.x - p3.x)) / d;
        float v = ((p3.x - p1.x) * (p2.y - p1.y) - (p3.y - p1.y) * (p2.x - p1.x)) / d;
        const float eps = 1e-6f;
        return u > eps && u < 1f - eps && v > eps && v < 1f - eps;
    }

    public RageCurve Clone()
    {
        var c = new RageCurve { open = open };
        c.points = new RageSplinePoint[points.Length];
        for (int i = 0; i < points.Length; i++) c.points[i] = points[i].Clone();
        return c;
    }

    /// <summary>The point at t along the curve: segment i runs from point i to point i+1 (a closed curve's last one back to point 0).</summary>
    public Vector3 GetPoint(float t)
    {
        int n = points.Length;
        if (n == 0) return Vector3.zero;
        if (n == 1) return points[0].point;
        int segments = open ? n - 1 : n;
        float f = (open ? Mathf.Clamp01(t) : Mathf.Repeat(t, 1f)) * segments;
        int i = Mathf.Min((int)f, segments - 1);
        return GetSegmentPoint(i, f - i);
    }

    public Vector3 GetSegmentPoint(int i, float u)
    {
        int n = points.Length;
        var a = points[i];
        var b = points[(i + 1) % n];
        Vector3 p0 = a.point, p1 = a.point + a.outCtrl, p2 = b.point + b.inCtrl, p3 = b.point;
        float v = 1f - u;
        return v * v * v * p0 + 3f * v * v * u * p1 + 3f * v * u * u * p2 + u * u * u * p3;
    }
}
