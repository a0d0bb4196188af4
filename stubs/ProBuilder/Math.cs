// Stand-in for UnityEngine.ProBuilder.Math (ProBuilder package): averages, face normals and the nearest point between two rays.
using System.Collections.Generic;

namespace UnityEngine.ProBuilder
{
    /// <summary>
    /// Averages the points an index list picks (zero when none), normalizes a face's summed
    /// triangle cross products, and returns ray a's origin for near-parallel rays.
    /// </summary>
    public static class Math
    {
        public static Vector3 Average(IList<Vector3> array, IList<int> indexes = null)
        {
            Vector3 sum = Vector3.zero;
            int count = indexes?.Count ?? array.Count;
            if (count == 0)
                return sum;
            for (int i = 0; i < count; i++)
                sum += array[indexes == null ? i : indexes[i]];
            return sum / count;
        }

        /// <summary>The area-weighted normal of the face's triangles.</summary>
        public static Vector3 Normal(ProBuilderMesh mesh, Face face)
        {
            var positions = mesh.positions;
            var idx = face.indexes;
            Vector3 n = Vector3.zero;
            for (int t = 0; t + 2 < idx.Count; t += 3)
                n += Vector3.Cross(positions[idx[t + 1]] - positions[idx[t]], positions[idx[t + 2]] - positions[idx[t]]);
            return n.normalized;
        }

        /// <summary>The point on ray a nearest to ray b.</summary>
        public static Vector3 GetNearestPointRayRay(Ray a, Ray b)
        {
            Vector3 d1 = a.direction, d2 = b.direction, r = a.origin - b.origin;
            float aa = Vector3.Dot(d1, d1), bb = Vector3.Dot(d1, d2), cc = Vector3.Dot(d2, d2);
            float dd = Vector3.Dot(d1, r), ee = Vector3.Dot(d2, r);
            float denom = aa * cc - bb * bb;
            if (Mathf.Abs(denom) < 1e-9f)
                return a.origin;
            return a.origin + d1 * ((bb * ee - cc * dd) / denom);
        }
    }
}
