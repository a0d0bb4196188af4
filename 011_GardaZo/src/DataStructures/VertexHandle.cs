namespace GardaZo.DataStructures
{
    /// <summary>
    /// Lightweight struct representing a vertex reference.
    /// Wraps an integer index to provide type safety and prevent accidental misuse.
    /// </summary>
    public readonly struct VertexHandle : System.IEquatable<VertexHandle>
    {
        public readonly int Index;
        
        /// <summary>
        /// -1 is the sentinel; any negative index reports IsValid as false.
        /// </summary>
        public static readonly VertexHandle Invalid = new VertexHandle(-1);

        public VertexHandle(int index)
        {
            Index = index;
        }

        /// <summary>Whether this handle points to a valid vertex.</summary>
        public bool IsValid => Index >= 0;

        public bool Equals(VertexHandle other) => Index == other.Index;
        public override bool Equals(object obj) => obj is VertexHandle other && Equals(other);
        /// <summary>
        /// The index itself is the hash, so equal handles always land in the same bucket.
        /// </summary>
        public override int GetHashCode() => Index;
        public override string ToString() => $"V({Index})";
        
        /// <summary>
        /// Compares indices only, so handles from different meshes with the same index are equal.
        /// </summary>
        public static bool operator ==(VertexHandle a, VertexHandle b) => a.Index == b.Index;
        public static bool operator !=(VertexHandle a, VertexHandle b) => a.Index != b.Index;
    }
}
