/*
 * Holds data for one spline: int-keyed knot details and recalculated Bezier knots, its index, its
 * closed flag and its tangent mode.
 */
using System.Collections.Generic;
using DataModel;
using UnityEngine.Splines;

namespace Sketch.Helper
{
    public class SplineInfoContainer
    {
        /// <summary>
        /// Both dictionaries start out empty rather than null.
        /// </summary>
        public Dictionary<int, NodeInfoContainer> KnotInfoDict { get; set; } = new Dictionary<int, NodeInfoContainer>();
        public Dictionary<int, BezierKnot> RecalculatedKnotInfoDict { get; set; } = new Dictionary<int, BezierKnot>();
        public int SplineIndex { get; set; }
        public bool IsClosed { get; set; }
        public TangentMode TangentMode { get; set; }
    }
}
