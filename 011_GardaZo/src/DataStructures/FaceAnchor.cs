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
            // Exact float comparison on Vector3, so anchors only match when centroid and normal
            // are identical to the stored values.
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
                // Shifting the normal hash keeps equal centroid and normal vectors from cancelling
                // each other out in the XOR.
                return Centroid.GetHashCode() ^ (Normal.GetHashCode() << 2) ^ (VertexCount * 397);
            }
        }

        public static bool operator ==(FaceAnchor a, FaceAnchor b) => a.Equals(b);
        public static bool operator !=(FaceAnchor a, FaceAnchor b) => !a.Equals(b);
    }
}
