using System.Linq;
using System.Text;
using CyneRa.Legacy;
using CyneRa.SvgImporter;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.CyneRaScenes
{
    /// <summary>
    /// J75: an SVG file imports into shapes with the right outlines (SvgImporterHelper over the RageSvgIn, Clipper2 and Poly2Tri
    /// stand-ins). The app starts as the Player starts it: a user logs in with the login screen's lines and starts a Shaper
    /// design from the home screen; the import goes through the shapes panel's import button and the file dialog.
    /// The numbers below were checked with the helper's geometry functions run over the stand-ins.
    /// </summary>
    public class SvgImportTests : System.IDisposable
    {
        AppServer.Server _server;

        public void Dispose() { if (_server != null) Tests.LegacySocial.LegacyScenes.Stop(_server); }

        static void Line(string line, float seconds = 0.1f)
        {
            Player.Commands.Run(line);
            EngineLoop.RunFor(seconds);
        }

        /// <summary>Logs in (a stored user of the app server stand-in, or offline a new local user) and starts a Shaper design.</summary>
        void OpenEditor(bool online = false)
        {
            EngineLoop.Reset();
            if (online) _server = Tests.LegacySocial.LegacyScenes.Serve();
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance != null && LoginManager.Instance.hasStarted && ReferenceManagerStart.Instance != null
                                                 && SocialManager.IsConnectedToInternet == online, 3000));
            EngineLoop.Frames(30);
            const string login = "Cameras/LoginScreenCamera/LoginUI/";
            Line("click " + login + "LoginOptionsPanel/LoginButton");
            Line("type " + login + "LoginUserPanel/DesktopSection/UsernameInput " + (online ? "ada" : "svgmaker"));
            Line("type " + login + "LoginUserPanel/DesktopSection/PasswordInput " + (online ? "ada-pw" : "svg-pw"));
            Assert.True(EngineLoop.RunUntil(() => ReferenceManagerEditor.Instance != null && ReferenceManagerEditor.Instance.hasStarted, 900));
            EngineLoop.RunFor(2f);
            Line("click Cameras/PopupsCamera/HomeMenu/TopBar/DesignTab", 1f);
            Line("click StartRoot/FreeDesignPanel/ModularButtons/ShaperButton", 3f);
            Assert.True(ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null);
        }

        static string ShownPopupTitle()
        {
            var shown = Object.FindObjectsOfType<SimplePopup>();
            return shown.Length == 0 ? null : shown[shown.Length - 1].titleLabel.text;
        }

        static DataModelMesh Import(string svg)
        {
            int before = MeshManager.Instance.Meshes.Count;
            var data = Encoding.UTF8.GetBytes(svg);
            SvgImporterHelper.ImportSvg(ref data, "drawing", new[] { "imported" }, false);
            EngineLoop.Frames(2);
            Assert.Equal(before + 1, MeshManager.Instance.Meshes.Count);
            return MeshManager.Instance.Meshes.Values.Last();
        }

        [Fact]
        public void TwoOverlappingSquaresOfOneColourImportAsOneSolidOfTheirUnion()
        {
            OpenEditor(true);
            int before = MeshManager.Instance.Meshes.Count;
            string file = System.IO.Path.Combine(Application.persistentDataPath, "squares.svg");
            System.IO.File.WriteAllText(file, "<svg xmlns='http://www.w3.org/2000/svg'><rect x='0' y='0' width='10' height='10' fill='#f00'/><rect x='5' y='5' width='10' height='10' fill='#f00'/></svg>");
            // The shapes panel's import button, the file the dialog answers, and the popup's SVG button; the server allows the import.
            Line("click StartRoot/ShapePanel/ButtonImport");
            Line("file " + file);
            Line("click ReferenceManagerSplash/popupHighRoot/PopupShaperImport/Button (SVG)", 2f);
            Assert.Equal(before + 1, MeshManager.Instance.Meshes.Count);
            var mesh = MeshManager.Instance.Meshes.Values.Last();

            // The union outline has 8 corners: two caps of 8 points and 8 wall quads of 4 points.
            Assert.Equal(32, mesh.vertices.Length);
            Assert.Equal(28 * 3, mesh.triangles.Length);
            Assert.Equal(-0.5f, mesh.vertices.Min(v => v.x), 3);
            Assert.Equal(0.5f, mesh.vertices.Max(v => v.y), 3);
            Assert.Equal("_drawn", mesh.category);
            Assert.Contains(mesh.tagDatas, t => t.text == "svg");
            Assert.Contains(mesh.tagDatas, t => t.text == "svg-color:FF0000FF");
            Assert.Contains(ShapeManager.Instance.selectedShapes, s => s.GetComponent<ViewShape>().dataModelMesh == mesh);
            Assert.Equal("Import complete", ShownPopupTitle());
        }

        [Fact]
        public void AnEvenOddPathImportsWithItsHole()
        {
            OpenEditor();
            var mesh = Import("<svg xmlns='http://www.w3.org/2000/svg'><path fill-rule='evenodd' fill='#00f' d='M0 0 H20 V20 H0 Z M5 5 H15 V15 H5 Z'/></svg>");
            // Outer and hole rings of 4 points: caps of 8 points each and 8 wall quads; the back cap covers 0.75 of the square.
            Assert.Equal(32, mesh.vertices.Length);
            Assert.Equal(32 * 3, mesh.triangles.Length);
        }

        [Fact]
        public void AnOpenStrokedPathImportsAsItsStrokesRibbon()
        {
            OpenEditor();
            var mesh = Import("<svg xmlns='http://www.w3.org/2000/svg'><path fill='none' stroke='#0a0' stroke-width='2' d='M0 0 H20 V20'/></svg>");
            // One outline and no hole: wall quads of 4 vertices a point and caps of two triangles fewer than its points (a ring
            // closed back to the start would have as many triangles as points).
            Assert.Equal(mesh.vertices.Length - 4, mesh.triangles.Length / 3);
        }

        [Fact]
        public void PiecesOfTwoColoursImportAsASolidEachThatStaysOnTheCanvas()
        {
            OpenEditor();
            var data = Encoding.UTF8.GetBytes("<svg xmlns='http://www.w3.org/2000/svg'><rect width='10' height='10' fill='#f00'/><circle cx='30' cy='5' r='5' fill='#00f'/></svg>");
            SvgImporterHelper.ImportSvg(ref data, "drawing", null, false);
            EngineLoop.Frames(2);
            // One shape a piece, each with the editor's depth (a flat one would be deleted as it is selected).
            var shapes = Object.FindObjectsOfType<ViewShape>();
            Assert.Equal(2, shapes.Length);
            Assert.All(shapes, s => Assert.True(s.dataModelMesh.vertices.Max(v => v.z) - s.dataModelMesh.vertices.Min(v => v.z) > 0.01f));
        }

        [Fact]
        public void PiecesOfTwoColoursEachTakeTheCallersTags()
        {
            OpenEditor();
            var data = Encoding.UTF8.GetBytes("<svg xmlns='http://www.w3.org/2000/svg'><rect width='10' height='10' fill='#f00'/><circle cx='30' cy='5' r='5' fill='#00f'/></svg>");
            SvgImporterHelper.ImportSvg(ref data, "drawing", new[] { "imported" }, false);
            EngineLoop.Frames(2);
            // Each piece's shape carries the tags given with the file, as a single shape does.
            var shapes = Object.FindObjectsOfType<ViewShape>();
            Assert.Equal(2, shapes.Length);
            Assert.All(shapes, s => Assert.Contains(s.dataModelMesh.tagDatas, t => t.text == "imported"));
        }

        [Fact]
        public void AFileThatIsNotSvgOrEmbedsAnImageIsRefusedWithAPopup()
        {
            OpenEditor();
            int before = MeshManager.Instance.Meshes.Count;
            var data = Encoding.UTF8.GetBytes("<svg xmlns='http://www.w3.org/2000/svg'><image href='data:image/png;base64,AAAA'/></svg>");
            SvgImporterHelper.ImportSvg(ref data, "raster", null, false);
            Assert.Equal(before, MeshManager.Instance.Meshes.Count);
            Assert.Equal("File error", ShownPopupTitle());
        }

        [Fact]
        public void WithoutAnAnswerFromTheServerTheImportIsNotStarted()
        {
            OpenEditor();
            int before = MeshManager.Instance.Meshes.Count;
            var data = Encoding.UTF8.GetBytes("<svg xmlns='http://www.w3.org/2000/svg'><rect width='10' height='10'/></svg>");
            SvgImporterHelper.TryImportSvg(ref data, "drawing", null, false);
            EngineLoop.RunFor(1f);
            Assert.Equal(before, MeshManager.Instance.Meshes.Count);
            Assert.Equal("Connection error", ShownPopupTitle());
        }
    }
}
