// Stand-in for TTFTextOutline (TTF Text asset): the closed boundaries of a glyph outline, each a list of points.
using System.Collections.Generic;
using UnityEngine;

public class TTFTextOutline
{
    public class Boundary : List<Vector3> { }

    public List<Boundary> boundaries = new List<Boundary>();
}
