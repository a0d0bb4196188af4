namespace GardaZo.DataStructures
{
    /// <summary>
    /// Lightweight struct representing a directed half-edge reference.
    /// Wraps an integer index into the mesh's half-edge array.
    /// </summary>
    public readonly struct HalfEdgeHandle : System.IEquatable<HalfEdgeHandle>
    {
        public readonly int Index;
        
        /// <summary>
        /// -1 is the sentinel; any negative index reports IsValid as false.
        /// </summary>
        public static readonly HalfEdgeHandle Invalid = new HalfEdgeHandle(-1);

        public HalfEdgeHandle(int index)
        {
            Index = index;
        }

        /// <summary>Whether this handle points to a valid half-edge.</summary>
        public bool IsValid => Index >= 0;

        public bool Equals(HalfEdgeHandle other) => Index == other.Index;
        public override bool Equals(object obj) => obj is HalfEdgeHandle other && Equals(other);
        /// <summary>
        /// Hashing by raw index keeps handles usable as HashSet keys, as in edge resolution.
        /// </summary>
        public override int GetHashCode() => Index;
        public override string ToString() => $"HE({Index})";
        
        /// <summary>
        /// Compares indices only, so handles from different meshes with the same index are equal.
        /// </summary>
        public static bool operator ==(HalfEdgeHandle a, HalfEdgeHandle b) => a.Index == b.Index;
        public static bool operator !=(HalfEdgeHandle a, HalfEdgeHandle b) => a.Index != b.Index;
    }
}
