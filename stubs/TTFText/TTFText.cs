// Stand-in for TTFText (TTF Text asset): 3D text built from a TrueType font. RebuildMesh reads the glyph outlines of the text from the
// font the font store holds under FontId (through SixLabors.Fonts), keeps them as outlines (one per glyph, its closed boundaries), and
// builds the mesh: each glyph's face (filled, its holes left open) on the front and back, and its sides extruded ExtrusionDepth deep,
// the back on z 0 and the front towards the viewer (-z), the first line's baseline on y 0 (the glyphs rise up +y from it): the text stands
// on its origin, as the editor sets a shape down and the advance module places it on its ground.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SixLabors.Fonts;
using UnityEngine;

public class TTFText : MonoBehaviour
{
    public enum ExtrusionModeEnum { None = 0, Simple = 1, Pipe = 2, Bevel = 3, FixedDepthExtrusion = 4, Extrude = 5 }

    public string Text { get; set; } = "";
    public string FontId { get; set; } = "";
    public ExtrusionModeEnum ExtrusionMode { get; set; } = ExtrusionModeEnum.Simple;
    public float ExtrusionDepth { get; set; } = 0.25f;

    public TTFTextOutline[] outlines = new TTFTextOutline[0];

    public void RebuildMesh()
    {
        var glyphs = new List<TTFTextOutline>();
        var store = TTFTextFontStore.Instance;
        var font = store != null ? store.embeddedFonts.FirstOrDefault(f => f.fontid == FontId) : null;
        if (font != null && font.fontFile != null && !string.IsNullOrEmpty(Text))
        {
            var family = new FontCollection().Add(new MemoryStream(font.fontFile.bytes));
            var reader = new OutlineReader();
            // One unit to the em; the font's y runs down, the mesh's up. The layout starts at the first line's top, which lies the font's
            // ascender, less half what its line height exceeds the em (the layout centres the em in the line), above the line's baseline.
            var options = new TextOptions(family.CreateFont(1f));
            var metrics = options.Font.FontMetrics;
            float baseline = (metrics.HorizontalMetrics.Ascender - (metrics.HorizontalMetrics.LineHeight - metrics.UnitsPerEm) / 2f) / metrics.UnitsPerEm;
            options.Origin = new System.Numerics.Vector2(0f, -baseline);
            TextRenderer.RenderTextTo(reader, Text, options);
            glyphs = reader.Glyphs.Where(g => g.boundaries.Count > 0).ToList();
        }
        outlines = glyphs.ToArray();
        var mesh = new Mesh { name = "TTFText " + Text };
        var vertices = new List<Vector3>();
        var triangles = new List<int>();
        foreach (var glyph in glyphs) Extrude(glyph, ExtrusionDepth, vertices, triangles);
        for (int i = 0; i < vertices.Count; i++) vertices[i] += Vector3.back * ExtrusionDepth;
        mesh.vertices = vertices.ToArray();
        mesh.uv = new Vector2[vertices.Count];
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        var filter = GetComponent<MeshFilter>();
        if (filter != null) filter.sharedMesh = mesh;
    }

    static float Area(List<Vector3> boundary)
    {
        float a = 0f;
        for (int i = 0; i < boundary.Count; i++) { var p = boundary[i]; var q = boundary[(i + 1) % boundary.Count]; a += p.x * q.y - q.x * p.y; }
        return a * 0.5f;
    }

    static bool Inside(Vector3 point, List<Vector3> boundary)
    {
        bool inside = false;
        for (int i = 0, j = boundary.Count - 1; i < boundary.Count; j = i++)
            if ((boundary[i].y > point.y) != (boundary[j].y > point.y) &&
                point.x < (boundary[j].x - boundary[i].x) * (point.y - boundary[i].y) / (boundary[j].y - boundary[i].y) + boundary[i].x) inside = !inside;
        return inside;
    }

    /// <summary>A glyph's faces (each outer boundary filled, the boundaries inside it its holes) at z 0 and depth, and its sides.</summary>
    static void Extrude(TTFTextOutline glyph, float depth, List<Vector3> vertices, List<int> triangles)
    {
        var boundaries = glyph.boundaries.Where(b => b.Count >= 3 && Mathf.Abs(Area(b)) > 1e-8f).ToList();
        // The outer boundaries run the other way round from the holes; the largest boundary is an outer one.
        if (boundaries.Count == 0) return;
        float outerSign = Mathf.Sign(Area(boundaries.OrderByDescending(b => Mathf.Abs(Area(b))).First()));
        var outers = boundaries.Where(b => Mathf.Sign(Area(b)) == outerSign).ToList();
        foreach (var outer in outers)
        {
            var polygon = new Poly2Tri.Polygon(outer.Select(p => new Poly2Tri.PolygonPoint(p.x, p.y)).ToList());
            foreach (var hole in boundaries.Where(b => Mathf.Sign(Area(b)) != outerSign && Inside(b[0], outer)))
                polygon.AddHole(new Poly2Tri.Polygon(hole.Select(p => new Poly2Tri.PolygonPoint(p.x, p.y)).ToList()));
            var context = new Poly2Tri.DTSweepContext();
            context.PrepareTriangulation(polygon);
            Poly2Tri.DTSweep.Triangulate(context);
            foreach (var t in polygon.Triangles)
            {
                var a = new Vector3(t.Points[0].Xf, t.Points[0].Yf, 0f); var b = new Vector3(t.Points[1].Xf, t.Points[1].Yf, 0f); var c = new Vector3(t.Points[2].Xf, t.Points[2].Yf, 0f);
                // The front faces -z (towards the viewer), the back +z.
                if (Vector3.Cross(b - a, c - a).z > 0f) { var s = b; b = c; c = s; }
                Face(vertices, triangles, a, b, c);
                Face(vertices, triangles, a + Vector3.forward * depth, c + Vector3.forward * depth, b + Vector3.forward * depth);
            }
        }
        // The sides: a quad along each edge of each boundary, facing out of the glyph's filled area.
        foreach (var boundary in boundaries)
        {
            for (int i = 0; i < boundary.Count; i++)
            {
                var p = boundary[i]; var q = boundary[(i + 1) % boundary.Count];
                var back = Vector3.forward * depth;
                // Along a counter-clockwise outer boundary (and so a clockwise hole) the filled area is on the left: its side faces right.
                bool flip = outerSign < 0;
                if (flip) { Face(vertices, triangles, p, q + back, q); Face(vertices, triangles, p, p + back, q + back); }
                else { Face(vertices, triangles, p, q, q + back); Face(vertices, triangles, p, q + back, p + back); }
            }
        }
    }

    static void Face(List<Vector3> vertices, List<int> triangles, Vector3 a, Vector3 b, Vector3 c)
    {
        triangles.Add(vertices.Count); vertices.Add(a);
        triangles.Add(vertices.Count); vertices.Add(b);
        triangles.Add(vertices.Count); vertices.Add(c);
    }

    /// <summary>Collects the glyphs' closed boundaries, curves flattened into short lines.</summary>
    class OutlineReader : IGlyphRenderer
    {
        public readonly List<TTFTextOutline> Glyphs = new List<TTFTextOutline>();
        TTFTextOutline.Boundary m_Boundary;
        System.Numerics.Vector2 m_Last;
        const int CurveSteps = 6;

        static Vector3 P(System.Numerics.Vector2 v) { return new Vector3(v.X, -v.Y, 0f); }

        public bool BeginGlyph(in FontRectangle bounds, in GlyphRendererParameters parameters) { Glyphs.Add(new TTFTextOutline()); return true; }
        public void EndGlyph() { }
        public void BeginFigure() { m_Boundary = new TTFTextOutline.Boundary(); }
        public void MoveTo(System.Numerics.Vector2 point) { m_Boundary.Add(P(point)); m_Last = point; }
        public void LineTo(System.Numerics.Vector2 point) { m_Boundary.Add(P(point)); m_Last = point; }

        public void QuadraticBezierTo(System.Numerics.Vector2 control, System.Numerics.Vector2 point)
        {
            for (int i = 1; i <= CurveSteps; i++)
            {
                float t = i / (float)CurveSteps, u = 1f - t;
                m_Boundary.Add(P(u * u * m_Last + 2f * u * t * control + t * t * point));
            }
            m_Last = point;
        }

        public void CubicBezierTo(System.Numerics.Vector2 control1, System.Numerics.Vector2 control2, System.Numerics.Vector2 point)
        {
            for (int i = 1; i <= CurveSteps; i++)
            {
                float t = i / (float)CurveSteps, u = 1f - t;
                m_Boundary.Add(P(u * u * u * m_Last + 3f * u * u * t * control1 + 3f * u * t * t * control2 + t * t * t * point));
            }
            m_Last = point;
        }

        public void EndFigure()
        {
            // A closing point that repeats the first is dropped.
            if (m_Boundary.Count > 1 && (m_Boundary[0] - m_Boundary[m_Boundary.Count - 1]).sqrMagnitude < 1e-12f) m_Boundary.RemoveAt(m_Boundary.Count - 1);
            if (m_Boundary.Count >= 3 && Glyphs.Count > 0) Glyphs[Glyphs.Count - 1].boundaries.Add(m_Boundary);
        }

        public void BeginText(in FontRectangle bounds) { }
        public void EndText() { }
        public TextDecorations EnabledDecorations() { return TextDecorations.None; }
        public void SetDecoration(TextDecorations textDecorations, System.Numerics.Vector2 start, System.Numerics.Vector2 end, float thickness) { }
    }
}
