using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace CyneRa
{
    /// <summary>
    /// Binary STL writing: an 80-byte header, the triangle count, then per triangle its normal,
    /// three corners and a zero attribute. Files written for export are in world space turned
    /// Z-up (Unity's y and z swapped, winding reversed to keep faces outward); the in-memory
    /// stream keeps the coordinates as given.
    /// </summary>
    public static class STL
    {
        public static void ExportBinary(MeshFilter[] meshFilters, string path)
        {
            var triangles = new List<(Vector3, Vector3, Vector3)>();
            foreach (var filter in meshFilters)
            {
                if (filter == null || filter.sharedMesh == null) continue;
                AddWorldTriangles(triangles, filter.sharedMesh, filter.transform);
            }
            WriteFile(triangles, path);
        }

        public static void ExportBinary(Dictionary<Mesh, TransDataContainer> meshesAndTransData, string path)
        {
            var triangles = new List<(Vector3, Vector3, Vector3)>();
            foreach (var pair in meshesAndTransData)
            {
                if (pair.Key == null || pair.Value == null || pair.Value.objTransform == null) continue;
                AddWorldTriangles(triangles, pair.Key, pair.Value.objTransform);
            }
            WriteFile(triangles, path);
        }

        /// <summary>The triangles as a binary STL in memory, positioned at its start; the caller closes both.</summary>
        public static (Stream stream, BinaryWriter writer) ExportBinarySTLStream(Vector3[] vertices, int[] indices)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream, Encoding.ASCII, true);
            var triangles = new List<(Vector3, Vector3, Vector3)>();
            for (int i = 0; i + 2 < indices.Length; i += 3)
            {
                triangles.Add((vertices[indices[i]], vertices[indices[i + 1]], vertices[indices[i + 2]]));
            }
            Write(writer, triangles);
            writer.Flush();
            stream.Position = 0;
            return (stream, writer);
        }

        private static void AddWorldTriangles(List<(Vector3, Vector3, Vector3)> triangles, Mesh mesh, Transform transform)
        {
            var matrix = transform.localToWorldMatrix;
            var vertices = mesh.vertices;
            var indices = mesh.triangles;
            for (int i = 0; i + 2 < indices.Length; i += 3)
            {
                var a = ToZUp(matrix.MultiplyPoint3x4(vertices[indices[i]]));
                var b = ToZUp(matrix.MultiplyPoint3x4(vertices[indices[i + 1]]));
                var c = ToZUp(matrix.MultiplyPoint3x4(vertices[indices[i + 2]]));
                triangles.Add((a, c, b));
            }
        }

        private static Vector3 ToZUp(Vector3 v) => new Vector3(v.x, v.z, v.y);

        private static void WriteFile(List<(Vector3, Vector3, Vector3)> triangles, string path)
        {
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (var writer = new BinaryWriter(stream))
            {
                Write(writer, triangles);
            }
        }

        private static void Write(BinaryWriter writer, List<(Vector3, Vector3, Vector3)> triangles)
        {
            var header = new byte[80];
            var title = Encoding.ASCII.GetBytes("Binary STL");
            Array.Copy(title, header, title.Length);
            writer.Write(header);
            writer.Write((uint)triangles.Count);
            foreach (var (a, b, c) in triangles)
            {
                var n = Vector3.Cross(b - a, c - a).normalized;
                WriteVector(writer, n);
                WriteVector(writer, a);
                WriteVector(writer, b);
                WriteVector(writer, c);
                writer.Write((ushort)0);
            }
        }

        private static void WriteVector(BinaryWriter writer, Vector3 v)
        {
            writer.Write(v.x);
            writer.Write(v.y);
            writer.Write(v.z);
        }
    }
}
