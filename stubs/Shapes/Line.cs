// Stand-in for Shapes.Line (Shapes asset): a line component's end points, thickness and caps; nothing is drawn.
using UnityEngine;

namespace Shapes
{
    public class Line : ShapeRenderer
    {
        public Vector3 Start { get; set; }
        public Vector3 End { get; set; } = Vector3.right;
        public float Thickness { get; set; } = 0.125f;
        public LineEndCap EndCaps { get; set; } = LineEndCap.Round;
        public bool Dashed { get; set; }
    }
}
