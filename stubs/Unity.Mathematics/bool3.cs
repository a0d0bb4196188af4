// Stand-in for Unity.Mathematics.bool3 (Unity.Mathematics package): 3-component bool vector (result of float3 comparisons).
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct bool3 : IEquatable<bool3>
    {
        public bool x;
        public bool y;
        public bool z;

        public bool3(bool x, bool y, bool z) { this.x = x; this.y = y; this.z = z; }

        public bool Equals(bool3 rhs) => x == rhs.x && y == rhs.y && z == rhs.z;
        public override bool Equals(object o) => o is bool3 v && Equals(v);
        /// <summary>
        /// Hash values differ from Unity's, which come from math.hash.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"bool3({x}, {y}, {z})";
    }
}
