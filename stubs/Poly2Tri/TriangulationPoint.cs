// Stand-in for Poly2Tri.TriangulationPoint (Poly2Tri): a 2D point of a triangulation; VertexCode is the same for points at the same position.
using System.Collections.Generic;

namespace Poly2Tri
{
    public class TriangulationPoint
    {
        static readonly Dictionary<(double, double), uint> s_Codes = new Dictionary<(double, double), uint>();

        public double X, Y;

        public TriangulationPoint(double x, double y) { X = x; Y = y; }

        public float Xf { get { return (float)X; } }
        public float Yf { get { return (float)Y; } }

        public uint VertexCode
        {
            get
            {
                lock (s_Codes)
                {
                    if (!s_Codes.TryGetValue((X, Y), out uint code))
                    {
                        code = (uint)s_Codes.Count + 1;
                        s_Codes[(X, Y)] = code;
                    }
                    return code;
                }
            }
        }

        public override string ToString() { return "[" + X + "," + Y + "]"; }
    }
}
