namespace GardaZo.DataStructures
{
    /// <summary>
    /// Canonical edge identifier using original vertex indices.
    /// The smaller index is always stored first for consistent hashing/comparison.
    /// </summary>
    public readonly struct EdgePair : System.IEquatable<EdgePair>
    {
        /// <summary>Smaller vertex index</summary>
        public readonly int VertexA;
        
        /// <summary>Larger vertex index</summary>
        public readonly int VertexB;

        /// <summary>
        /// Create canonical edge pair (auto-sorts indices).
        /// </summary>
        public EdgePair(int a, int b)
        {
            // When a equals b both branches store the same value, so a self-loop pair is still
            // canonical.
            if (a < b)
            {
                VertexA = a;
                VertexB = b;
            }
            else
            {
                VertexA = b;
                VertexB = a;
            }
        }

        public bool Equals(EdgePair other)
        {
            // Field-wise comparison is enough only because the constructor sorted the indices; (3,
            // 7) and (7, 3) both store A=3, B=7.
            return VertexA == other.VertexA && VertexB == other.VertexB;
        }

        public override bool Equals(object obj)
        {
            return obj is EdgePair edge && Equals(edge);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Wraps on overflow instead of throwing; a pair like (1, 2) hashes to 397 ^ 2 =
                // 399.
                return (VertexA * 397) ^ VertexB;
            }
        }

        public override string ToString()
        {
            return $"Edge({VertexA}, {VertexB})";
        }

        public static bool operator ==(EdgePair a, EdgePair b) => a.Equals(b);
        public static bool operator !=(EdgePair a, EdgePair b) => !a.Equals(b);
    }
}
