// Stand-in for Dummiesman.OBJLoader (Runtime OBJ Importer): reads an OBJ file's vertices and faces (polygons as triangle
// fans; texture coordinates, normals and materials not read) into a new object with one child holding the mesh.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Dummiesman
{
    public class OBJLoader
    {
        public GameObject Load(string path)
        {
            var positions = new List<Vector3>();
            var triangles = new List<int>();
            foreach (var raw in File.ReadAllLines(path))
            {
                var parts = raw.Trim().Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                if (parts[0] == "v" && parts.Length >= 4)
                {
                    // OBJ is right-handed: x is mirrored into Unity's left-handed space, as the importer does.
                    positions.Add(new Vector3(-Parse(parts[1]), Parse(parts[2]), Parse(parts[3])));
                }
                else if (parts[0] == "f" && parts.Length >= 4)
                {
                    var face = new List<int>();
                    for (int i = 1; i < parts.Length; i++)
                    {
                        int index = int.Parse(parts[i].Split('/')[0], CultureInfo.InvariantCulture);
                        face.Add(index < 0 ? positions.Count + index : index - 1);
                    }
                    // The mirrored x flips the winding, so each fan triangle is written in reverse.
                    for (int i = 1; i + 1 < face.Count; i++)
                    {
                        triangles.Add(face[0]);
                        triangles.Add(face[i + 1]);
                        triangles.Add(face[i]);
                    }
                }
            }

            var mesh = new Mesh();
            mesh.name = "default";
            mesh.vertices = positions.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            var root = new GameObject(Path.GetFileNameWithoutExtension(path));
            var child = new GameObject("default");
            child.transform.SetParent(root.transform, false);
            child.AddComponent<MeshFilter>().sharedMesh = mesh;
            child.AddComponent<MeshRenderer>();
            return root;
        }

        static float Parse(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
    }
}
