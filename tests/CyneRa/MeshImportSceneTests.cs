using System.IO;
using CyneRa.Legacy;
using CyneRa.MeshImportScene;
using NodeCanvas.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.CyneRaScenes
{
    /// <summary>
    /// J77: an STL file imported in the editor through the shapes panel's import popup (its STL button, offered to admins in a
    /// development build) opens the mesh importer's popup, whose pages (intro, description, adjust, snapshot, submit) are walked
    /// with the Player's lines; what is typed reaches the imported mesh, the snapshot is taken and the submit uploads it to the app
    /// server stand-in; a quit then waits for the mesh and ends on the user's yes.
    /// </summary>
    public class MeshImportSceneTests : System.IDisposable
    {
        const string Popup = "PopupCanvas/MeshImporterSnapshotViewPopup/";
        readonly AppServer.Server _server = Tests.LegacySocial.LegacyScenes.Serve();

        public void Dispose()
        {
            Tests.LegacySocial.LegacyScenes.Stop(_server);
            Debug.isDebugBuild = false;
        }

        static void Line(string line, float seconds = 0.1f)
        {
            Player.Commands.Run(line);
            EngineLoop.RunFor(seconds);
        }

        /// <summary>Boots the Player as a development build, logs in the stored admin with the login screen's lines and imports a cube from an STL file.</summary>
        MeshImporterViewPopupUI Import(out GlobalBlackboard blackboard)
        {
            EngineLoop.Reset();
            Debug.isDebugBuild = true;
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance != null && LoginManager.Instance.hasStarted && SocialManager.IsConnectedToInternet, 3000));
            EngineLoop.Frames(30);
            const string login = "Cameras/LoginScreenCamera/LoginUI/";
            Line("click " + login + "LoginOptionsPanel/LoginButton");
            Line("type " + login + "LoginUserPanel/DesktopSection/UsernameInput alan");
            Line("type " + login + "LoginUserPanel/DesktopSection/PasswordInput alan-pw");
            Assert.True(EngineLoop.RunUntil(() => ReferenceManagerEditor.Instance != null && ReferenceManagerEditor.Instance.hasStarted, 900));
            EngineLoop.RunFor(2f);

            string stl = Path.Combine(Application.persistentDataPath, "cube.stl");
            File.WriteAllText(stl, Cube());
            Line("click Cameras/PopupsCamera/HomeMenu/TopBar/DesignTab", 1f);
            Line("click StartRoot/FreeDesignPanel/ModularButtons/ShaperButton", 3f);
            Line("click StartRoot/ShapePanel/ButtonImport");
            Line("file " + stl);
            Line("click ReferenceManagerSplash/popupHighRoot/PopupShaperImport/Button (STL)");
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<MeshImporterFSM>()?.CurrentImportState != null, 120));
            blackboard = GlobalBlackboard.Find("CyneRaBlackBoard");
            return Object.FindObjectOfType<MeshImporterViewPopupUI>();
        }

        /// <summary>A 2 cm cube, as an ASCII STL file.</summary>
        static string Cube()
        {
            var p = new[] { "0 0 0", "2 0 0", "2 2 0", "0 2 0", "0 0 2", "2 0 2", "2 2 2", "0 2 2" };
            var quads = new[] { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 2, 3, 7, 6 }, new[] { 1, 2, 6, 5 }, new[] { 0, 4, 7, 3 } };
            var sb = new System.Text.StringBuilder("solid cube\n");
            foreach (var q in quads)
                foreach (var t in new[] { new[] { q[0], q[1], q[2] }, new[] { q[0], q[2], q[3] } })
                    sb.Append(" facet normal 0 0 0\n  outer loop\n   vertex " + p[t[0]] + "\n   vertex " + p[t[1]] + "\n   vertex " + p[t[2]] + "\n  endloop\n endfacet\n");
            return sb.Append("endsolid cube\n").ToString();
        }

        [Fact]
        public void AnImportedStlWalksThePopupsPagesToTheSubmitWhichReachesTheServer()
        {
            var popup = Import(out var blackboard);
            Assert.NotNull(popup);
            var imported = blackboard.GetVariableValue<DataModelMesh>("MeshImport_ImportedDataModelMesh");
            Assert.Equal(8, imported.vertices.Length);
            Assert.Equal(MeshImportPopPage_Intro.LocalPageName, popup.currentPageName);

            Line("click " + Popup + "Page_Intro/nextBtn");
            Assert.Equal("MeshImportPopPage_Description", popup.currentPageName);
            Line("type " + Popup + "Page_Description/meshNameInputField Robot");
            Line("type " + Popup + "Page_Description/meshPriceInputField 30");
            Line("type " + Popup + "Page_Description/meshDescriptionInputField A robot made at school");
            Line("click " + Popup + "Page_Description/nextBtn");
            Assert.Equal("MeshImportPopPage_UserAdjust", popup.currentPageName);
            Assert.Equal("Robot", imported.meshName);
            Assert.Equal(25, imported.cost);

            // The snapshot page's button has the screenshot state render the shapes camera into the snapshot.
            Line("click " + Popup + "Page_UserAdjust/nextBtn");
            Line("click " + Popup + "Page_Snapshot/takeSnapshotBtn", 2f);
            Assert.Equal(512, blackboard.GetVariableValue<Texture2D>("MeshImport_SnapshotTexture").width);
            Line("click " + Popup + "Page_Snapshot/nextBtn");
            Assert.Equal("MeshImportPopPage_Submit", popup.currentPageName);
            var summary = popup.transform.Find("Page_Submit/messageText").GetComponent<TextMeshProUGUI>().text;
            Assert.Contains("Name: Robot", summary);
            Assert.Contains("Total number of vertices: 8", summary);
            Assert.Contains("Total number of triangles: 12\n", summary);

            // The submit (after the editor's autosave at 15 s) uploads the mesh, its icons and puts it in the creators' store; the
            // server lists it back to a search.
            EngineLoop.RunFor(15f);
            Line("click " + Popup + "Page_Submit/submitBtn", 3f);
            Assert.True(popup.transform.Find("UploadSuccessMessage").gameObject.activeSelf);
            Assert.Contains(_server.Store.meshes, m => m.uid == imported.uniqueID && m.name == "Robot" && m.creatorStore && _server.Store.files.ContainsKey("meshes/" + m.uid + ".png"));

            // The importer's own upload leaves the mesh marked as not on the server (a design's save uploads it again), so quitting
            // with the design unchanged since the autosave waits for it and asks whether to exit now; yes ends the app.
            Application.Quit();
            EngineLoop.RunFor(2f);
            Assert.False(Application.QuitRequested);
            Assert.Equal("Waiting For Upload", GameObject.Find("PopupYesNo").GetComponent<SimplePopup>().titleLabel.text);
            // The other cameras are off meanwhile; the popups camera, which shows the prompt, stays on.
            Assert.True(ReferenceManagerSplash.Instance.popupsCamera.enabled);
            Line("click ReferenceManagerSplash/popupHighRoot/PopupYesNo/buttonLeft");
            Assert.True(Application.QuitRequested);
        }

        [Fact]
        public void TheDescriptionPageHoldsUntilTheMeshHasANameAndTheSnapshotPageUntilThereIsASnapshot()
        {
            var popup = Import(out _);
            Line("click " + Popup + "Page_Intro/nextBtn");
            Line("click " + Popup + "Page_Description/nextBtn");
            Assert.Equal("MeshImportPopPage_Description", popup.currentPageName);

            Line("type " + Popup + "Page_Description/meshNameInputField Robot");
            Line("type " + Popup + "Page_Description/meshDescriptionInputField A robot");
            Line("click " + Popup + "Page_Description/nextBtn");
            Line("click " + Popup + "Page_UserAdjust/nextBtn");
            Line("click " + Popup + "Page_Snapshot/nextBtn");
            Assert.Equal("MeshImportPopPage_Snapshot", popup.currentPageName);
        }
    }
}
