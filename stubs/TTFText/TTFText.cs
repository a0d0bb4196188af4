// Stand-in for TTFText (TTF Text asset): 3D text built from a TrueType font; keeps the text, font and extrusion settings. No font files are read here, so RebuildMesh leaves the mesh and the glyph outlines empty.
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
        outlines = new TTFTextOutline[0];
        var filter = GetComponent<MeshFilter>();
        if (filter != null) filter.sharedMesh = new Mesh { name = "TTFText " + Text };
    }
}
