// Stand-in for TTFText (TTFText): 3D text; no font outlines can be read here, so each character is laid out as a block glyph (a rectangle, half an em wide) and RebuildMesh builds its faces (extruded by ExtrusionDepth when extruding) into the MeshFilter.
using System.Collections.Generic;
using UnityEngine;

public class TTFText : MonoBehaviour
{
    public enum ExtrusionModeEnum { None, Simple, Extrude, Bevel, FixedDepthExtrusion, Pipe }

    public string Text = "";
    public string FontId = "";
    public ExtrusionModeEnum ExtrusionMode = ExtrusionModeEnum.Simple;
    public float ExtrusionDepth = 0.2f;
    public float Size = 1f;

    /// <summary>One outline a character, then one holding every character's boundary.</summary>
    public TTFTextOutline[] outlines = new TTFTextOutline[0];

    public void RebuildMesh()
    {
        var perChar = new List<TTFTextOutline>();
        var all = new TTFTextOutline();
        float advance = 0.6f * Size, w = 0.5f * Size, h = 1f * Size;
        float x = 0f;
        foreach (char c in Text ?? "")
        {
            if (!char.IsWhiteSpace(c))
            {
                var b = new TTFTextOutline.Boundary(new[] { new Vector3(x, 0, 0), new Vector3(x + w, 0, 0), new Vector3(x + w, h, 0), new Vector3(x, h, 0) });
                var o = new TTFTextOutline();
                o.boundaries.Add(b);
                perChar.Add(o);
                all.boundaries.Add(b);
            }
            x += advance;
        }
        perChar.Add(all);
        outlines = perChar.ToArray();

        bool extrude = ExtrusionMode == ExtrusionModeEnum.Extrude || ExtrusionMode == ExtrusionModeEnum.FixedDepthExtrusion || ExtrusionMode == ExtrusionModeEnum.Bevel;
        float depth = extrude ? ExtrusionDepth : 0f;
        var verts = new List<Vector3>();
        var tris = new List<int>();
        foreach (var b in all.boundaries)
        {
            int s = verts.Count;
            foreach (var p in b) verts.Add(p);
            tris.AddRange(new[] { s, s + 2, s + 1, s, s + 3, s + 2 });
            if (depth > 0f)
            {
                int k = verts.Count;
                foreach (var p in b) verts.Add(p + new Vector3(0, 0, depth));
                tris.AddRange(new[] { k, k + 1, k + 2, k, k + 2, k + 3 });
                for (int i = 0; i < 4; i++)
                {
                    int j = (i + 1) % 4;
                    tris.AddRange(new[] { s + i, s + j, k + j, s + i, k + j, k + i });
                }
            }
        }

        var mesh = new Mesh { name = "TTFText " + Text };
        mesh.vertices = verts.ToArray();
        mesh.triangles = tris.ToArray();
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        var filter = GetComponent<MeshFilter>() ?? gameObject.AddComponent<MeshFilter>();
        filter.sharedMesh = mesh;
    }
}
