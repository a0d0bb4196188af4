/*
 * Builds plain GameObjects carrying a unit cube mesh, exports them with STL.ExportBinary to a
 * temporary file and reads the bytes back by the binary STL layout: an 80-byte header, a uint32
 * triangle count at offset 80, then one 50-byte record per triangle (a 12-byte normal, three
 * 12-byte vertices, a 2-byte attribute). The tests check the count and file length, that positions
 * are in world space with Unity's z negated, that normals still point outward, and that no shapes
 * give a bare header.
 */
using System.IO;
using CyneRa;
using UnityEngine;
using Xunit;

namespace Tests.CyneRaScenes
{
    /// <summary>J76: a design's shapes export to a binary STL file (world space, Z up: the editor's up is Unity's -z).</summary>
    public class STLExportTests
    {
        /// <summary>
        /// Eight corners of the unit cube from (0,0,0) to (1,1,1), with two triangles per face, 12
        /// in all.
        /// </summary>
        static Mesh Cube()
        {
            var mesh = new Mesh();
            mesh.vertices = new[]
            {
                new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0),
                new Vector3(0, 0, 1), new Vector3(1, 0, 1), new Vector3(1, 1, 1), new Vector3(0, 1, 1),
            };
            mesh.triangles = new[]
            {
                0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4,
                2, 3, 7, 2, 7, 6, 1, 2, 6, 1, 6, 5, 0, 4, 7, 0, 7, 3,
            };
            return mesh;
        }

        /// <summary>
        /// Each call gets its own cube mesh as the shared mesh, placed at the given world position.
        /// </summary>
        static MeshFilter Shape(string name, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            var filter = go.AddComponent<MeshFilter>();
            filter.sharedMesh = Cube();
            go.AddComponent<MeshRenderer>();
            return filter;
        }

        [Fact]
        public void TwoShapesExportToABinarySTLWithAllTheirTrianglesInWorldSpace()
        {
            EngineLoop.Reset();
            var a = Shape("ShapeA", Vector3.zero);
            var b = Shape("ShapeB", new Vector3(5, 0, -3));
            var path = Path.Combine(Path.GetTempPath(), "cynera-export-" + System.Guid.NewGuid().ToString("N") + ".stl");

            STL.ExportBinary(new[] { a, b }, path);

            var bytes = File.ReadAllBytes(path);
            // The count sits right after the 80-byte header; two cubes of 12 triangles each give
            // 24.
            uint count = System.BitConverter.ToUInt32(bytes, 80);
            Assert.Equal(24u, count);
            // 84 bytes of header and count plus 24 records of 50 bytes is 1284.
            Assert.Equal(84 + 24 * 50, bytes.Length);

            // The second shape's corners are moved to its place; Unity's -z becomes the file's z.
            float maxX = float.MinValue, maxZ = float.MinValue;
            for (int t = 0; t < count; t++)
                for (int k = 0; k < 3; k++)
                {
                    // Each record starts at 84 + t * 50; the extra 12 skips the normal and k * 12
                    // picks the vertex, with its z at o + 8.
                    int o = 84 + t * 50 + 12 + k * 12;
                    maxX = System.Math.Max(maxX, System.BitConverter.ToSingle(bytes, o));
                    maxZ = System.Math.Max(maxZ, System.BitConverter.ToSingle(bytes, o + 8));
                }
            // ShapeB's x runs from 5 to 6; its Unity z runs from -3 to -2, which becomes 2 to 3 in
            // the file, while ShapeA gives 0 to -1, so the largest file z is 3.
            Assert.Equal(6f, maxX);
            Assert.Equal(3f, maxZ);
        }

        [Fact]
        public void FacesStayOutwardAfterTheAxisSwap()
        {
            EngineLoop.Reset();
            var path = Path.Combine(Path.GetTempPath(), "cynera-normals-" + System.Guid.NewGuid().ToString("N") + ".stl");
            STL.ExportBinary(new[] { Shape("Cube", Vector3.zero) }, path);
            var bytes = File.ReadAllBytes(path);

            // Every facet's normal points away from the cube's centre, (0.5, 0.5, -0.5) in the file.
            for (int t = 0; t < 12; t++)
            {
                // The normal is the record's first 12 bytes and its first vertex follows at o +
                // 12.
                int o = 84 + t * 50;
                var n = new Vector3(System.BitConverter.ToSingle(bytes, o), System.BitConverter.ToSingle(bytes, o + 4), System.BitConverter.ToSingle(bytes, o + 8));
                var p = new Vector3(System.BitConverter.ToSingle(bytes, o + 12), System.BitConverter.ToSingle(bytes, o + 16), System.BitConverter.ToSingle(bytes, o + 20));
                // The first vertex lies on the facet's face, so a positive dot product with its
                // offset from the centre means the normal points outward; the centre (0.5, 0.5,
                // 0.5) in Unity becomes z -0.5 in the file.
                Assert.True(Vector3.Dot(n, p - new Vector3(0.5f, 0.5f, -0.5f)) > 0f, "facet " + t);
            }
        }

        [Fact]
        public void AnEmptyDesignWritesAHeaderWithNoTriangles()
        {
            var path = Path.Combine(Path.GetTempPath(), "cynera-empty-" + System.Guid.NewGuid().ToString("N") + ".stl");
            // With no mesh filters only the header and a zero count are written.
            STL.ExportBinary(new MeshFilter[0], path);
            var bytes = File.ReadAllBytes(path);
            Assert.Equal(84, bytes.Length);
            Assert.Equal(0u, System.BitConverter.ToUInt32(bytes, 80));
        }
    }
}
