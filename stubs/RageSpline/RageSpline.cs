// Stand-in for RageSpline (RageSpline): a 2D spline shape; RefreshMesh samples its outline and builds the fill mesh (ear-clipped front face, and with an extrusion depth a back face and side walls). Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class RageSpline : MonoBehaviour, IRageSpline
{
    // The app's own names: Hollow (no fill) and Fill (a solid fill); Closed and Outline (a closed outline), Wire (an open one).
    public enum Fill { None, Solid, Gradient, Landscape, Hollow = None, Fill = Solid }
    public enum Outline { None, Loop, Free, Closed = Loop, Outline = Loop, Wire = Free }

    [SerializeField] RageCurve mSpline = new RageCurve();
    public RageCurve spline { get { return mSpline; } set { mSpline = value ?? new RageCurve(); } }

    public Fill fill = Fill.Solid;
    public Outline outline = Outline.Loop;
    public float outlineWidth = 1f;
    public Color fillColor1 = Color.white;
    public Color fillColor2 = Color.white;
    public Color outlineColor1 = Color.black;
    public Color outlineColor2 = Color.black;
    public int vertexCount = 32;
    public bool styleLocalVertexCount;
    public bool Visible = true;
    [SerializeField] float mExtrudeDepth;

    public Vector3[] rageMeshVerts { get; private set; } = new Vector3[0];
    public int[] rageMeshTris { get; private set; } = new int[0];
    public int[] rageMeshTrisWeldedVerts { get; private set; } = new int[0];
    public Vector2[] rageMeshUVs { get; private set; } = new Vector2[0];
    public float extrudeDepth { get { return mExtrudeDepth; } set { mExtrudeDepth = value; } }
    public RageTriangulator Triangulator { get; } = new RageTriangulator();

    public int GetPointCount() { return mSpline.points.Length; }
    public Vector3 GetPosition(int index) { return mSpline.points[index].point; }
    public Vector3 GetPositionWorldSpace(int index) { return transform.TransformPoint(mSpline.points[index].point); }
    public Vector3 GetInControlPosition(int index) { return mSpline.points[index].point + mSpline.points[index].inCtrl; }
    public Vector3 GetOutControlPosition(int index) { return mSpline.points[index].point + mSpline.points[index].outCtrl; }
    public Vector3 GetInControlPositionWorldSpace(int index) { return transform.TransformPoint(GetInControlPosition(index)); }
    public Vector3 GetOutControlPositionWorldSpace(int index) { return transform.TransformPoint(GetOutControlPosition(index)); }

    public void SetPoint(int index, Vector3 position) { mSpline.points[index].point = position; }
    public void SetPointWorldSpace(int index, Vector3 position) { mSpline.points[index].point = transform.InverseTransformPoint(position); }

    public void SetInControlPositionWorldSpace(int index, Vector3 position)
    {
        var p = mSpline.points[index];
        p.inCtrl = transform.InverseTransformPoint(position) - p.point;
        if (p.natural) p.outCtrl = -p.inCtrl;
    }

    public void SetOutControlPositionWorldSpace(int index, Vector3 position)
    {
        var p = mSpline.points[index];
        p.outCtrl = transform.InverseTransformPoint(position) - p.point;
        if (p.natural) p.inCtrl = -p.outCtrl;
    }

    public void AddPoint(int index, Vector3 position) { AddPoint(index, position, Vector3.zero, Vector3.zero, 1f, false); }
    public void AddPoint(int index, Vector3 position, Vector3 outControl) { AddPoint(index, position, -outControl, outControl, 1f, outControl != Vector3.zero); }

    public void AddPoint(int index, Vector3 position, Vector3 inControl, Vector3 outControl, float width, bool natural)
    {
        var list = new List<RageSplinePoint>(mSpline.points);
        list.Insert(Mathf.Clamp(index, 0, list.Count), new RageSplinePoint(position, inControl, outControl, width, natural));
        mSpline.points = list.ToArray();
    }

    public void RemovePoint(int index)
    {
        var list = new List<RageSplinePoint>(mSpline.points);
        if (index >= 0 && index < list.Count) list.RemoveAt(index);
        mSpline.points = list.ToArray();
    }

    public void ClearPoints() { mSpline.points = new RageSplinePoint[0]; }

    public bool GetNatural(int index) { return mSpline.points[index].natural; }

    public void SetNatural(int index, bool natural, bool refresh = false)
    {
        var p = mSpline.points[index];
        p.natural = natural;
        if (natural) p.inCtrl = -p.outCtrl;
        if (refresh) RefreshMesh();
    }

    public Fill GetFill() { return fill; }
    public void SetFill(Fill value) { fill = value; }
    public Outline GetOutline() { return outline; }
    public void SetOutline(Outline value) { outline = value; }
    public float GetOutlineWidth() { return outlineWidth; }
    public void SetOutlineWidth(float width) { outlineWidth = width; }
    public float antialiasingWidth = 1f;
    /// <summary>
    /// Stored only: nothing in this stub reads the width, while RageSpline uses it for the
    /// antialiased edge it adds to the shape's mesh.
    /// </summary>
    public void SetAntialiasingWidth(float width) { antialiasingWidth = width; }
    public Color GetFillColor1() { return fillColor1; }
    public Color GetFillColor2() { return fillColor2; }
    public void SetFillColor1(Color c) { fillColor1 = c; }
    public void SetFillColor2(Color c) { fillColor2 = c; }
    public Color GetOutlineColor1() { return outlineColor1; }
    public int GetVertexCount() { return vertexCount; }
    public void SetVertexCount(int count) { vertexCount = Mathf.Max(count, 3); }
    public void SetExtrustionDepth(float depth) { mExtrudeDepth = depth; }
    public void RefreshMeshInEditor() { RefreshMesh(); }
    /// <summary>
    /// The arguments are ignored; any call rebuilds the whole fill just as the parameterless
    /// RefreshMesh does.
    /// </summary>
    public void RefreshMeshInEditor(bool forceRefresh, bool triangulation, bool colors) { RefreshMesh(); }
    /// <summary>
    /// The three flags are ignored and everything is rebuilt, while RageSpline's own method uses
    /// them to skip the fill triangulation, the edge triangulation or the physics update.
    /// </summary>
    public void RefreshMesh(bool refreshFillTriangulation, bool refreshEdgeTriangulation, bool refreshPhysics) { RefreshMesh(); }
    /// <summary>
    /// Both bodies are empty: this stub makes no physics children and no Unity mesh, both of which
    /// RageSpline creates and these methods destroy.
    /// </summary>
    public void DestroyPhysicsChildren() { }
    public void DestroyMesh() { }

    /// <summary>The outline: the points themselves when no handle is set, else vertexCount samples of the curve.</summary>
    public List<Vector3> GetOutlinePoints()
    {
        var result = new List<Vector3>();
        int n = mSpline.points.Length;
        if (n == 0) return result;
        bool straight = true;
        foreach (var p in mSpline.points) if (p.inCtrl != Vector3.zero || p.outCtrl != Vector3.zero) straight = false;
        if (straight || vertexCount <= n)
        {
            foreach (var p in mSpline.points) result.Add(p.point);
        }
        else
        {
            for (int i = 0; i < vertexCount; i++) result.Add(mSpline.GetPoint((float)i / vertexCount));
        }
        // Consecutive duplicates would make zero-length edges (the outline is closed: its last point and its first are consecutive too).
        for (int i = result.Count - 1; i >= 0 && result.Count > 3; i--)
            if ((result[i] - result[(i + 1) % result.Count]).sqrMagnitude < 1e-12f) result.RemoveAt(i);
        return result;
    }

    /// <summary>Builds rageMeshVerts, rageMeshTris, rageMeshUVs and rageMeshTrisWeldedVerts from the outline.</summary>
    public void RefreshMesh()
    {
        // Only the fill is built, as plain arrays; unlike RageSpline, no outline geometry is made,
        // the outline settings play no part, and no Mesh is handed to a MeshFilter.
        var outlinePoints = GetOutlinePoints();
        if (fill == Fill.None || outlinePoints.Count < 3)
        {
            rageMeshVerts = new Vector3[0]; rageMeshTris = new int[0]; rageMeshTrisWeldedVerts = new int[0]; rageMeshUVs = new Vector2[0];
            return;
        }

        // Counter-clockwise seen down -Z so the front face looks towards the viewer. An extrusion stands half its depth either
        // side of the outline's plane (the drawer draws on the middle of the shape it extrudes).
        if (SignedArea(outlinePoints) < 0) outlinePoints.Reverse();
        var front = Triangulate(outlinePoints);
        float near = -0.5f * mExtrudeDepth, far = 0.5f * mExtrudeDepth;

        int n = outlinePoints.Count;
        var verts = new List<Vector3>();
        var tris = new List<int>();
        var welded = new List<int>();

        // Front face.
        foreach (var p in outlinePoints) verts.Add(new Vector3(p.x, p.y, near));
        for (int i = 0; i < front.Count; i += 3) { tris.Add(front[i]); tris.Add(front[i + 2]); tris.Add(front[i + 1]); }
        welded.AddRange(tris);

        if (mExtrudeDepth > 0f)
        {
            // Back face, wound the other way.
            int back = verts.Count;
            foreach (var p in outlinePoints) verts.Add(new Vector3(p.x, p.y, far));
            for (int i = 0; i < front.Count; i += 3)
            {
                tris.Add(back + front[i]); tris.Add(back + front[i + 1]); tris.Add(back + front[i + 2]);
                welded.Add(n + front[i]); welded.Add(n + front[i + 1]); welded.Add(n + front[i + 2]);
            }
            // Side walls, each quad with its own four vertices so edges stay sharp.
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                int s = verts.Count;
                verts.Add(new Vector3(outlinePoints[i].x, outlinePoints[i].y, near));
                verts.Add(new Vector3(outlinePoints[j].x, outlinePoints[j].y, near));
                verts.Add(new Vector3(outlinePoints[j].x, outlinePoints[j].y, far));
                verts.Add(new Vector3(outlinePoints[i].x, outlinePoints[i].y, far));
                tris.Add(s); tris.Add(s + 1); tris.Add(s + 2);
                tris.Add(s); tris.Add(s + 2); tris.Add(s + 3);
                welded.Add(i); welded.Add(j); welded.Add(n + j);
                welded.Add(i); welded.Add(n + j); welded.Add(n + i);
            }
        }

        rageMeshVerts = verts.ToArray();
        rageMeshTris = tris.ToArray();
        rageMeshTrisWeldedVerts = welded.ToArray();

        var min = new Vector2(float.MaxValue, float.MaxValue);
        var max = new Vector2(float.MinValue, float.MinValue);
        foreach (var v in rageMeshVerts) { min = Vector2.Min(min, v); max = Vector2.Max(max, v); }
        var size = max - min;
        rageMeshUVs = new Vector2[rageMeshVerts.Length];
        for (int i = 0; i < rageMeshVerts.Length; i++)
            rageMeshUVs[i] = new Vector2(size.x > 0 ? (rageMeshVerts[i].x - min.x) / size.x : 0f, size.y > 0 ? (rageMeshVerts[i].y - min.y) / size.y : 0f);
    }

    static float SignedArea(List<Vector3> poly)
    {
        float area = 0f;
        for (int i = 0; i < poly.Count; i++)
        {
            var a = poly[i]; var b = poly[(i + 1) % poly.Count];
            area += a.x * b.y - b.x * a.y;
        }
        return area * 0.5f;
    }

    /// <summary>Ear clipping of a counter-clockwise simple polygon in the XY plane; gives index triples (counter-clockwise).</summary>
    public static List<int> Triangulate(List<Vector3> poly)
    {
        var result = new List<int>();
        var idx = new List<int>();
        for (int i = 0; i < poly.Count; i++) idx.Add(i);
        int guard = poly.Count * poly.Count;
        while (idx.Count > 3 && guard-- > 0)
        {
            bool clipped = false;
            for (int k = 0; k < idx.Count; k++)
            {
                int ip = idx[(k + idx.Count - 1) % idx.Count], ic = idx[k], inx = idx[(k + 1) % idx.Count];
                Vector2 a = poly[ip], b = poly[ic], c = poly[inx];
                if (Cross(a, b, c) <= 1e-12f) continue;
                bool inside = false;
                foreach (int other in idx)
                {
                    if (other == ip || other == ic || other == inx) continue;
                    if (PointInTriangle(poly[other], a, b, c)) { inside = true; break; }
                }
                if (inside) continue;
                result.Add(ip); result.Add(ic); result.Add(inx);
                idx.RemoveAt(k);
                clipped = true;
                break;
            }
            if (!clipped)
            {
                // Degenerate or self-touching outline: fan the rest.
                for (int k = 1; k + 1 < idx.Count; k++) { result.Add(idx[0]); result.Add(idx[k]); result.Add(idx[k + 1]); }
                idx.Clear();
            }
        }
        if (idx.Count == 3) { result.Add(idx[0]); result.Add(idx[1]); result.Add(idx[2]); }
        return result;
    }

    static float Cross(Vector2 a, Vector2 b, Vector2 c) { return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x); }

    static bool PointInTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
    {
        float d1 = Cross(a, b, p), d2 = Cross(b, c, p), d3 = Cross(c, a, p);
        return d1 >= 0 && d2 >= 0 && d3 >= 0;
    }
}
