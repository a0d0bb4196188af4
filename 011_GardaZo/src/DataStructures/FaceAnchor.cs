using UnityEngine;

namespace GardaZo.DataStructures
{
    /// <summary>
    /// Tolerance-based identification of a face across topology changes.
    /// Stores centroid, normal, and vertex count for matching after boolean ops, decimation, etc.
    /// </summary>
    [System.Serializable]
    public struct FaceAnchor : System.IEquatable<FaceAnchor>
    {
        public Vector3 Centroid;
        public Vector3 Normal;
        public int VertexCount;
        public bool IsNull;
        
        public static FaceAnchor Null => new FaceAnchor { IsNull = true };

        public bool Equals(FaceAnchor other)
        {
            if (IsNull != other.IsNull) return false;
            // Any two null anchors compare equal whatever their other fields hold.
            if (IsNull) return true;
            // Vector3 == compares within a tolerance of 1e-5, so centroid and normal need only lie
            // that close to the stored values.
            return VertexCount == other.VertexCount && Centroid == other.Centroid && Normal == other.Normal;
        }

        public override bool Equals(object obj)
        {
            return obj is FaceAnchor anchor && Equals(anchor);
        }

        public override int GetHashCode()
        {
            // Returns 0 for every null anchor, matching Equals treating all null anchors as equal.
            if (IsNull) return 0;
            unchecked
            {
                // Centroid and normal are compared with a tolerance in Equals, so only the
                // vertex count takes part in the hash to keep it consistent with Equals.
                return VertexCount * 397;
            }
        }

        public static bool operator ==(FaceAnchor a, FaceAnchor b) => a.Equals(b);
        public static bool operator !=(FaceAnchor a, FaceAnchor b) => !a.Equals(b);
    }
}
