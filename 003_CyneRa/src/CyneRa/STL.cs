/*
 * Both ExportBinary overloads gather world-space triangles through AddWorldTriangles, then
 * WriteFile opens the file and hands them to Write. ExportBinarySTLStream sends raw vertices to
 * the same Write, with no transform and no axis flip. ImportMeshesFromData picks a reader with
 * IsBinary, gets a flat list of corners, and cuts it into meshes. It applies ToZUp again and swaps
 * the same two corners, so a file from ExportBinary reads back in its original world coordinates
 * and winding.
 */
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
    /// Z-up from the editor's frame, whose up is Unity's -z (z negated, winding reversed to keep
    /// faces outward); the in-memory stream keeps the coordinates as given.
    /// </summary>
    public static class STL
    {
        /// <summary>
        /// Null filters and filters without a mesh are skipped. Each mesh goes through its own
        /// transform, so all meshes share one world space in the file. Any existing file at path is
        /// overwritten.
        /// </summary>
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

        /// <summary>
        /// The transform comes from each entry's container instead of a filter. Entries with a null
        /// mesh, container or transform are skipped, and category is not read.
        /// </summary>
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
            // With leaveOpen set to true, disposing the writer leaves the stream open. The
            // encoding only affects string writes, and Write makes none.
            var writer = new BinaryWriter(stream, Encoding.ASCII, true);
            var triangles = new List<(Vector3, Vector3, Vector3)>();
            // One or two trailing indices that don't complete a triangle are dropped.
            for (int i = 0; i + 2 < indices.Length; i += 3)
            {
                triangles.Add((vertices[indices[i]], vertices[indices[i + 1]], vertices[indices[i + 2]]));
            }
            Write(writer, triangles);
            writer.Flush();
            // Rewound to the header. The stream is 84 bytes plus 50 per triangle long.
            stream.Position = 0;
            return (stream, writer);
        }

        /// <summary>
        /// Reads a binary or ASCII STL into meshes (Z-up turned back to the editor's frame, so a file
        /// this class wrote reads back as it was), each triangle with its own three vertices and
        /// at most 65535 vertices a mesh. Data that holds no triangle gives no mesh.
        /// </summary>
        public static Mesh[] ImportMeshesFromData(byte[] data)
        {
            var corners = IsBinary(data) ? ReadBinaryCorners(data) : ReadAsciiCorners(data);
            var meshes = new List<Mesh>();
            // 65535 / 3 * 3 is 65535 itself (21845 triangles), so no triangle is split across two
            // meshes.
            const int maxVertices = 65535 / 3 * 3;
            // A chunk needs at least one full triangle. For example, 65537 corners give one full
            // mesh, and the 2 corners left start no second one.
            for (int start = 0; start + 2 < corners.Count; start += maxVertices)
            {
                // Drops corners that don't complete a triangle; for example, 100 corners from
                // start 0 give a count of 99.
                int count = Math.Min(maxVertices, corners.Count - start) / 3 * 3;
                var vertices = new Vector3[count];
                var indices = new int[count];
                for (int i = 0; i < count; i += 3)
                {
                    vertices[i] = ToZUp(corners[start + i]);
                    // Second and third corners are swapped because ToZUp mirrors z and so flips
                    // the winding. This undoes the (a, c, b) order that AddWorldTriangles writes.
                    vertices[i + 1] = ToZUp(corners[start + i + 2]);
                    vertices[i + 2] = ToZUp(corners[start + i + 1]);
                    // No vertex is shared: each triangle owns three consecutive vertices, so
                    // normals come out flat per face.
                    indices[i] = i;
                    indices[i + 1] = i + 1;
                    indices[i + 2] = i + 2;
                }
                var mesh = new Mesh { name = "STL mesh " + meshes.Count };
                mesh.vertices = vertices;
                mesh.triangles = indices;
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                meshes.Add(mesh);
            }
            return meshes.ToArray();
        }

        private static bool IsBinary(byte[] data)
        {
            // Fewer than 84 bytes can't hold the header and count, so the data goes to the ASCII
            // reader.
            if (data == null || data.Length < 84)
            {
                return false;
            }
            uint count = BitConverter.ToUInt32(data, 80);
            // The data is binary when its length matches 84 + 50 per counted triangle, or when it
            // doesn't start with "solid". For example, a count of 2 with 184 bytes is binary. The
            // 50L makes the product long, so a large uint count can't overflow it.
            return 84L + count * 50L == data.Length || Encoding.ASCII.GetString(data, 0, 5) != "solid";
        }

        private static List<Vector3> ReadBinaryCorners(byte[] data)
        {
            var corners = new List<Vector3>();
            uint count = BitConverter.ToUInt32(data, 80);
            // Stops at the header's count or at the last whole 50-byte record the data holds,
            // whichever comes first. A short file therefore gives fewer triangles instead of
            // reading past its end.
            for (long t = 0; t < count && 84 + (t + 1) * 50 <= data.Length; t++)
            {
                // Skips the 84-byte preamble, t earlier records, and this record's 12-byte normal.
                // The stored normal is never read, since meshes recalculate their own.
                int offset = (int)(84 + t * 50 + 12);
                for (int k = 0; k < 3; k++, offset += 12)
                {
                    corners.Add(new Vector3(BitConverter.ToSingle(data, offset), BitConverter.ToSingle(data, offset + 4), BitConverter.ToSingle(data, offset + 8)));
                }
            }
            return corners;
        }

        private static List<Vector3> ReadAsciiCorners(byte[] data)
        {
            var corners = new List<Vector3>();
            if (data == null)
            {
                return corners;
            }
            // Only "vertex x y z" lines count; facet, normal and loop lines are ignored, so
            // corners group into triangles by order alone. Parsing uses the invariant culture, so
            // "1.5" reads the same under any locale. Trim removes a trailing '\r'.
            foreach (var line in Encoding.ASCII.GetString(data).Split('\n'))
            {
                // A null separator splits on any whitespace, so tabs and repeated spaces both
                // work.
                var parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 4 && parts[0] == "vertex"
                    && float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float x)
                    && float.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float y)
                    && float.TryParse(parts[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float z))
                {
                    corners.Add(new Vector3(x, y, z));
                }
            }
            return corners;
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
                // ToZUp negates z, which mirrors the triangle and reverses its winding, so b and c
                // are swapped to keep faces outward.
                triangles.Add((a, c, b));
            }
        }

        /// <summary>
        /// Applying it twice returns v, which is how import undoes export.
        /// </summary>
        private static Vector3 ToZUp(Vector3 v) => new Vector3(v.x, v.y, -v.z);

        private static void WriteFile(List<(Vector3, Vector3, Vector3)> triangles, string path)
        {
            // FileMode.Create truncates an existing file. Both using blocks close the file even if
            // writing throws.
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (var writer = new BinaryWriter(stream))
            {
                Write(writer, triangles);
            }
        }

        private static void Write(BinaryWriter writer, List<(Vector3, Vector3, Vector3)> triangles)
        {
            // The title is followed by zero bytes up to the full 80.
            var header = new byte[80];
            var title = Encoding.ASCII.GetBytes("Binary STL");
            Array.Copy(title, header, title.Length);
            writer.Write(header);
            writer.Write((uint)triangles.Count);
            foreach (var (a, b, c) in triangles)
            {
                // The normal follows the corner order by the right-hand rule. A degenerate
                // triangle gives a zero vector.
                var n = Vector3.Cross(b - a, c - a).normalized;
                WriteVector(writer, n);
                WriteVector(writer, a);
                WriteVector(writer, b);
                WriteVector(writer, c);
                // The attribute count completes the 50-byte record: 12 for the normal, 36 for the
                // corners and 2 for this.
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
