using UnityEngine;

namespace CyneRa
{
    /// <summary>
    /// Box-projected UVs for a vertex list taken three at a time as triangles: each triangle is
    /// projected on the axis plane its normal faces most, and the coordinates are scaled.
    /// </summary>
    public static class UvCalculator
    {
        public static Vector2[] CalculateUVs(Vector3[] vertices, float scale = 1f)
        {
            var uvs = new Vector2[vertices.Length];
            for (int i = 0; i < vertices.Length; i += 3)
            {
                // A trailing one or two vertices borrow the first vertices to make a triangle.
                int i0 = i;
                int i1 = (i + 1) % vertices.Length;
                int i2 = (i + 2) % vertices.Length;
                Vector3 v0 = vertices[i0], v1 = vertices[i1], v2 = vertices[i2];
                Vector3 n = Vector3.Cross(v1 - v0, v2 - v0);
                float ax = Mathf.Abs(n.x), ay = Mathf.Abs(n.y), az = Mathf.Abs(n.z);
                for (int k = i; k < i + 3 && k < vertices.Length; k++)
                {
                    Vector3 p = vertices[k];
                    if (ax >= ay && ax >= az) uvs[k] = new Vector2(p.z, p.y) * scale;
                    else if (ay >= az) uvs[k] = new Vector2(p.x, p.z) * scale;
                    else uvs[k] = new Vector2(p.x, p.y) * scale;
                }
            }

            return uvs;
        }
    }
}
