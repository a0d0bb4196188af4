namespace GardaZo.DataStructures
{
    /// <summary>
    /// Lightweight struct representing a face reference.
    /// Wraps an integer index into the mesh's face array.
    /// </summary>
    public readonly struct FaceHandle : System.IEquatable<FaceHandle>
    {
        public readonly int Index;
        
        /// <summary>
        /// -1 is the sentinel; any negative index reports IsValid as false.
        /// </summary>
        public static readonly FaceHandle Invalid = new FaceHandle(-1);

        public FaceHandle(int index)
        {
            Index = index;
        }

        /// <summary>Whether this handle points to a valid face.</summary>
        public bool IsValid => Index >= 0;

        public bool Equals(FaceHandle other) => Index == other.Index;
        public override bool Equals(object obj) => obj is FaceHandle other && Equals(other);
        /// <summary>
        /// The index itself is the hash, so equal handles always land in the same bucket.
        /// </summary>
        public override int GetHashCode() => Index;
        public override string ToString() => $"F({Index})";
        
        /// <summary>
        /// Compares indices only, so handles from different meshes compare equal.
        /// </summary>
        public static bool operator ==(FaceHandle a, FaceHandle b) => a.Index == b.Index;
        public static bool operator !=(FaceHandle a, FaceHandle b) => a.Index != b.Index;
    }
}
