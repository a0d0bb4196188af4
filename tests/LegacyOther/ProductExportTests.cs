using System.IO;
using System.Text;
using CyneRa.DesignExport;
using UnityEngine;
using Xunit;

namespace Tests.LegacyOther
{
    /// <summary>J57: a design's shapes are exported as a binary glTF file, as the product export does (ExportTransformsAsGlb).</summary>
    public class ProductExportTests
    {
        class Runner : MonoBehaviour { }

        static GameObject Shape(string name, Color colour, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            var mesh = new Mesh { name = name + "Mesh" };
            mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1) };
            mesh.triangles = new[] { 0, 2, 1, 0, 1, 3, 0, 3, 2, 1, 2, 3 };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { color = colour };
            return go;
        }

        /// <summary>Runs the export of the design as the product export's coroutine and returns the file's bytes.</summary>
        static byte[] Export(GameObject design)
        {
            var path = Path.Combine(Path.GetTempPath(), "h10-export-" + System.Guid.NewGuid().ToString("N") + ".glb");
            var runner = new GameObject("Runner").AddComponent<Runner>();
            bool done = false;
            runner.StartCoroutine(Run());
            System.Collections.IEnumerator Run()
            {
                yield return ExportGLTF.ExportTransformsGenerator(new[] { design.transform }, path);
                done = true;
            }
            Assert.True(EngineLoop.RunUntil(() => done, 60));
            var bytes = File.ReadAllBytes(path);
            File.Delete(path);
            return bytes;
        }

        static string Json(byte[] glb) => Encoding.UTF8.GetString(glb, 20, (int)System.BitConverter.ToUInt32(glb, 12));

        [Fact]
        public void TheShapesAreWrittenAsOneGlbFile()
        {
            EngineLoop.Reset();
            var design = new GameObject("Design");
            Shape("Red", Color.red, new Vector3(2, 0, 0)).transform.SetParent(design.transform, true);
            Shape("Blue", Color.blue, new Vector3(-2, 0, 0)).transform.SetParent(design.transform, true);

            var bytes = Export(design);
            Assert.Equal("glTF", Encoding.ASCII.GetString(bytes, 0, 4));
            Assert.Equal(2u, System.BitConverter.ToUInt32(bytes, 4));
            Assert.Equal((uint)bytes.Length, System.BitConverter.ToUInt32(bytes, 8));
            var json = Json(bytes);
            // The design's transform is a node whose children are its shapes.
            Assert.Contains("\"name\":\"Design\",\"children\":[1,2]", json);
            Assert.Contains("\"name\":\"Red\"", json);
            Assert.Contains("\"name\":\"Blue\"", json);
            Assert.Contains("\"POSITION\"", json);
            Assert.Contains("\"count\":4,\"type\":\"VEC3\"", json);
            // Colours go to the file in linear space (the export converts them), so red stays pure red.
            Assert.Contains("\"baseColorFactor\":[1,0,0,1]", json);
        }

        /// <summary>Two shapes share one grey material: each export writes it in linear space once, and the scene keeps its colour.</summary>
        [Fact]
        public void ASharedMaterialIsConvertedOnceAndKeepsItsColour()
        {
            EngineLoop.Reset();
            var grey = new Color(0.5f, 0.5f, 0.5f, 1f);
            var design = new GameObject("Design");
            var first = Shape("First", grey, new Vector3(2, 0, 0));
            var second = Shape("Second", grey, new Vector3(-2, 0, 0));
            second.GetComponent<MeshRenderer>().sharedMaterial = first.GetComponent<MeshRenderer>().sharedMaterial;
            first.transform.SetParent(design.transform, true);
            second.transform.SetParent(design.transform, true);

            var linear = "\"baseColorFactor\":[" + grey.linear.r.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
            Assert.Equal(2, Json(Export(design)).Split(linear).Length - 1);
            Assert.Equal(2, Json(Export(design)).Split(linear).Length - 1);
            Assert.Equal(grey, first.GetComponent<MeshRenderer>().sharedMaterial.color);
        }
    }
}
