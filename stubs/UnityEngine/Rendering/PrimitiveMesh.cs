// Part of the Unity engine stand-in: the meshes of GameObject.CreatePrimitive (a unit cube, a UV sphere of diameter 1, a unit quad).
namespace UnityEngine
{
    internal static class PrimitiveMesh
    {
        public static Mesh Build(PrimitiveType type)
        {
            var mesh = new Mesh { name = type.ToString() };
            // Capsule gets the sphere mesh and Cylinder falls through to the cube, unlike Unity,
            // which builds a real capsule and cylinder.
            if (type == PrimitiveType.Sphere || type == PrimitiveType.Capsule) Sphere(mesh);
            else if (type == PrimitiveType.Quad || type == PrimitiveType.Plane) Quad(mesh, type == PrimitiveType.Plane ? 10f : 1f, type == PrimitiveType.Plane);
            else Cube(mesh);
            // No UVs are set, unlike Unity's primitive meshes, which have them.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        static void Cube(Mesh mesh)
        {
            var v = new System.Collections.Generic.List<Vector3>();
            var t = new System.Collections.Generic.List<int>();
            Vector3[] normals = { Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back };
            foreach (var n in normals)
            {
                // Two axes across the face, chosen so the triangles wind clockwise seen from outside.
                Vector3 a = Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
                Vector3 b = Vector3.Cross(a, n);
                int start = v.Count;
                v.Add((n - a - b) * 0.5f); v.Add((n - a + b) * 0.5f); v.Add((n + a + b) * 0.5f); v.Add((n + a - b) * 0.5f);
                t.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
            }
            mesh.vertices = v.ToArray();
            mesh.triangles = t.ToArray();
        }

        static void Sphere(Mesh mesh, int rings = 12, int segments = 16)
        {
            var v = new System.Collections.Generic.List<Vector3>();
            var t = new System.Collections.Generic.List<int>();
            for (int r = 0; r <= rings; r++)
            {
                float phi = Mathf.PI * r / rings;
                for (int s = 0; s <= segments; s++)
                {
                    float theta = 2f * Mathf.PI * s / segments;
                    v.Add(new Vector3(Mathf.Sin(phi) * Mathf.Cos(theta), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(theta)) * 0.5f);
                }
            }
            for (int r = 0; r < rings; r++)
                for (int s = 0; s < segments; s++)
                {
                    int a = r * (segments + 1) + s, b = a + segments + 1;
                    t.AddRange(new[] { a, a + 1, b, b, a + 1, b + 1 });
                }
            mesh.vertices = v.ToArray();
            mesh.triangles = t.ToArray();
        }

        static void Quad(Mesh mesh, float size, bool horizontal)
        {
            float h = size * 0.5f;
            mesh.vertices = horizontal
                ? new[] { new Vector3(-h, 0, -h), new Vector3(-h, 0, h), new Vector3(h, 0, h), new Vector3(h, 0, -h) }
                : new[] { new Vector3(-h, -h, 0), new Vector3(-h, h, 0), new Vector3(h, h, 0), new Vector3(h, -h, 0) };
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        }
    }
}
