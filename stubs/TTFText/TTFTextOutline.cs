// Stand-in for TTFTextOutline (TTFText): the closed outlines (boundaries) of laid-out text.
using System.Collections.Generic;
using UnityEngine;

public class TTFTextOutline
{
    /// <summary>One closed contour, as a list of points.</summary>
    public class Boundary : List<Vector3>
    {
        public Boundary() { }
        public Boundary(IEnumerable<Vector3> points) : base(points) { }
    }

    public List<Boundary> boundaries = new List<Boundary>();
}
