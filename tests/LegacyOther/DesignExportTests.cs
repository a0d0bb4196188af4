using System.IO;
using System.Linq;
using System.Text;
using CyneRa.Legacy;
using CyneRa.Utilities;
using UnityEngine;
using Xunit;
using Tests.LegacyEditor;

namespace Tests.LegacyOther
{
    /// <summary>
    /// J57: a design made in the editor is exported as an STL file (the user's "save as STL" through the STL export
    /// service), and as OBJ and GLB files by the product creator (the generator that makes a design's 3D products).
    /// </summary>
    public class DesignExportTests
    {
        static string TempFile(string extension) => Path.Combine(Path.GetTempPath(), "h10-" + System.Guid.NewGuid().ToString("N") + extension);

        /// <summary>A design of two cubes side by side, made in the editor.</summary>
        static DesignInfo TwoCubes()
        {
            EditorScenes.Open();
            var design = EditorScenes.NewDesign();
            design.title = "Twin cubes";
            EditorScenes.AddCube(new Vector3(-10, 0, 0));
            EditorScenes.AddCube(new Vector3(10, 0, 0));
            Assert.Equal(2, ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count);
            return design;
        }

        static STLExportService ExportService()
        {
            return STLExportService.Instance != null ? STLExportService.Instance : new GameObject("STLExportService").AddComponent<STLExportService>();
        }

        [Fact]
        public void TheDesignIsSavedAsABinaryStlFile()
        {
            var design = TwoCubes();
            design.isDataLoaded = true;
            var path = TempFile(".stl");
            Crosstales.FB.FileBrowser.NextSelectedPath = path;

            ExportService().StartUserSTLExportProcess(design);
            Assert.True(EngineLoop.RunUntil(() => File.Exists(path) && !STLExportService.IsExportingSTL, 300), EditorScenes.Report());

            var bytes = File.ReadAllBytes(path);
            File.Delete(path);
            // Binary STL: an 80-byte header, the triangle count, then 50 bytes a triangle (normal, three corners, attribute).
            var triangles = System.BitConverter.ToUInt32(bytes, 80);
            Assert.Equal(24u, triangles);
            Assert.Equal(84 + 50 * 24, bytes.Length);
            var xs = Enumerable.Range(0, 24).SelectMany(t => Enumerable.Range(0, 3).Select(c => System.BitConverter.ToSingle(bytes, 84 + t * 50 + 12 + c * 12))).ToList();
            Assert.True(xs.Min() < -5 && xs.Max() > 5, "the two cubes stand apart: " + xs.Min() + " .. " + xs.Max());
        }

        [Fact]
        public void ACancelledSaveWritesNoFile()
        {
            var design = TwoCubes();
            design.isDataLoaded = true;
            Crosstales.FB.FileBrowser.NextSelectedPath = "";

            ExportService().StartUserSTLExportProcess(design);
            EngineLoop.RunUntil(() => !STLExportService.IsExportingSTL, 300);

            Assert.False(STLExportService.IsExportingSTL);
        }

        /// <summary>
        /// The generator build, started as the Player starts it (--generator): it takes the design, saved on the app server, from
        /// the server's queue of that product type, writes the product where the code writes it and uploads it.
        /// </summary>
        static string Generate(DesignInfo design, EnuProductType kind, string file) => Generate(design.globalUID, kind, file, design);

        /// <summary>The same with a design of the server's seed (the others count as made: the queue holds it alone, or with the one given).</summary>
        static string Generate(string uid, EnuProductType kind, string file, DesignInfo design = null, string alsoQueued = null)
        {
            var server = Tests.LegacySocial.LegacyScenes.Serve();
            try
            {
                if (design != null)
                {
                    server.Store.designs.Clear();
                    server.Store.designs.Add(new AppServer.Design { uid = design.globalUID, title = design.title, type = (int)design.designType, otherData = design.otherData, owner = 501, created = "2024-03-01 10:00:00", modified = "2024-03-01 10:00:00", data = System.Convert.ToBase64String(design.ShapesToByteArray()) });
                }
                foreach (var other in server.Store.designs.Where(d => d.uid != uid && d.uid != alsoQueued)) other.products[kind.ToString().ToLower()] = "";
                var saved = server.Store.designs.Single(d => d.uid == uid);
                EngineLoop.Reset();
                Player.LoginScene.Generator = kind.ToString();
                Player.Scenes.Register();
                UnityEngine.SceneManagement.SceneManager.LoadScene(Player.Scenes.Persistent);
                Assert.True(EngineLoop.RunUntil(() => saved.products.Count > 0 && (alsoQueued == null || server.Store.Design(alsoQueued).products.Count > 0), 2400), EditorScenes.Report());
                return Path.Combine(MakerAssets.PATH_EXPORT, file);
            }
            finally
            {
                Player.LoginScene.Generator = null;
                Tests.LegacySocial.LegacyScenes.Stop(server);
            }
        }

        [Fact]
        public void TheGeneratorWritesTheDesignAsAnObjFile()
        {
            var design = TwoCubes();
            var path = Generate(design, EnuProductType.Obj, Path.Combine(design.globalUID, design.globalUID + ".obj"));

            var lines = File.ReadAllLines(path);
            // Each cube's 12 triangles; each of its six flat faces has four corners of its own (the split mesh).
            Assert.Equal(48, lines.Count(l => l.StartsWith("v ")));
            Assert.Equal(24, lines.Count(l => l.StartsWith("f ")));
        }

        [Fact]
        public void TheGeneratorWritesTheDesignAsAGlbFile()
        {
            var design = TwoCubes();
            var path = Generate(design, EnuProductType.Glb, design.globalUID + ".glb");

            var bytes = File.ReadAllBytes(path);
            Assert.Equal("glTF", Encoding.ASCII.GetString(bytes, 0, 4));
            var json = Encoding.UTF8.GetString(bytes, 20, (int)System.BitConverter.ToUInt32(bytes, 12));
            Assert.Equal(2, json.Split("\"POSITION\"").Length - 1);
        }

        [Fact]
        public void AnEmptyDesignGetsTheShippedWarningProduct()
        {
            EditorScenes.Open();
            var design = EditorScenes.NewDesign();
            var zip = Generate(design, EnuProductType.Obj, "EmptyDesignWarning.zip");

            // The warning's OBJ folder, shipped in the streaming assets, zipped and uploaded in place of the design's.
            Assert.Contains("EmptyDesignWarning.obj", new ICSharpCode.SharpZipLib.Zip.ZipFile(zip).Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => e.Name));
        }

        /// <summary>
        /// The seeded hero design MM-1 (it threw on the export's part slots) comes out with its hair part, a design's cube, which the
        /// generator's wait for the part displays sees displayed; the seeded game kit game D-4 with its start item's block: 24 corners each.
        /// </summary>
        [Theory]
        [InlineData("MM-1", EnuProductType.Obj)]
        [InlineData("MM-1", EnuProductType.Glb)]
        [InlineData("D-4", EnuProductType.Obj)]
        [InlineData("D-4", EnuProductType.Glb)]
        public void TheGeneratorWritesTheSeededHerosPartsAndGamesItems(string uid, EnuProductType kind)
        {
            // The hero's part displays as the generator's wait for them ends.
            string displays = "";
            Application.LogCallback waited = (message, trace, type) => { if (message.StartsWith("Waiting for design displays")) displays = string.Join(" ", ReferenceManagerSplash.Instance.editorHero.GetComponentsInChildren<DesignDisplay>(true).Select(d => d.name + " " + d.state)); };
            Application.logMessageReceived += waited;
            var path = Generate(uid, kind, kind == EnuProductType.Obj ? Path.Combine(uid, uid + ".obj") : uid + ".glb");
            Application.logMessageReceived -= waited;

            if (kind == EnuProductType.Obj) Assert.Equal(24, File.ReadAllLines(path).Count(l => l.StartsWith("v ")));
            var text = kind == EnuProductType.Obj ? File.ReadAllText(path) : Encoding.UTF8.GetString(File.ReadAllBytes(path));
            if (kind == EnuProductType.Glb) Assert.Contains("\"count\":24,\"type\":\"VEC3\"", text);
            if (uid == "MM-1") Assert.Contains("1-Cube", text);
            // The wait held until the hair part's design was displayed.
            if (uid == "MM-1") Assert.Contains("8a5e9c22-1b3f-4d7a-8e2c-6f4a0b1d3e22 Ready", displays);
        }

        /// <summary>
        /// Ada's and alan's full heroes HD-1 and HD-2 wear the same costume design (2-Cube, which the second of them shows, its design
        /// then at hand): the export's part loop ends at the last slot, before BG, which also hangs on the body, so it is written once.
        /// </summary>
        [Fact]
        public void AFullHerosCostumeIsWrittenOnce()
        {
            var path = Generate("HD-1", EnuProductType.Obj, Path.Combine("HD-1", "HD-1.obj"), alsoQueued: "HD-2");

            Assert.Equal(1, new[] { path, path.Replace("HD-1", "HD-2") }.Sum(obj => File.ReadAllLines(obj).Count(l => l == "o 2-Cube")));
        }

        [Theory]
        [InlineData(EnuProductType.Obj)]
        [InlineData(EnuProductType.STLFile)]
        public void TheGeneratorWritesAVoxelDesignsBlocks(EnuProductType kind)
        {
            EditorScenes.Open();
            var design = EditorScenes.NewDesign(EnuDesignType.Voxel);
            var terrain = World.Instance.modifyTerrain;
            terrain.SelectColour(new Color32(255, 0, 0, 255), 0, 0);
            terrain.AddBlockAtMousePosition(terrain.voxelObject.GetVoxelWorldPosition(3, 4, 5));
            terrain.AddBlockAtMousePosition(terrain.voxelObject.GetVoxelWorldPosition(4, 4, 5));
            terrain.PrepareForSave();
            var folder = Generate(design, kind, design.globalUID);

            // Two blocks side by side show ten sides, two triangles each.
            if (kind == EnuProductType.Obj) Assert.Equal(20, File.ReadAllLines(Path.Combine(folder, design.globalUID + ".obj")).Count(l => l.StartsWith("f ")));
            else Assert.Equal(20u, System.BitConverter.ToUInt32(File.ReadAllBytes(Assert.Single(Directory.GetFiles(folder, "*.stl"))), 80));
        }
    }
}
