using System.Collections.Generic;
using System.Linq;
using CyneRa.Legacy;
using DataModel;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.LegacyEditor
{
    /// <summary>
    /// Opens the app as the Player does up to the home scene, then the editor scene as LoginManager opens it after
    /// sign-in; and a cube under an id of a test's own choosing, for the shape store.
    /// </summary>
    static class EditorScenes
    {
        public static readonly List<string> Errors = new List<string>();

        /// <summary>A new session; with a data folder, on the same device as an earlier one (its saved files kept).</summary>
        public static void Open(string persistentDataPath = null)
        {
            EngineLoop.Reset();
            if (persistentDataPath != null) Application.persistentDataPath = persistentDataPath;
            Errors.Clear();
            s_HttpClientTested = s_CharactersAnswered = s_CreditsAnswered = false;
            Application.logMessageReceived -= Collect;
            Application.logMessageReceived += Collect;
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => ReferenceManagerStart.Instance != null && DesignManager.Instance != null, 3000));
            // The device folders of the signed-out user, as LoginManager sets them for a guest.
            MakerAssets.Instance.SetPaths(true);
            SceneManager.LoadScene(Player.EditorScene.Name, LoadSceneMode.Additive);
            Assert.True(EngineLoop.RunUntil(() => ReferenceManagerEditor.Instance != null && ReferenceManagerEditor.Instance.hasStarted, 300));
            EngineLoop.Frames(2);
            AwaitHttpClientTest();
            // (And the start's other requests, whose failures are logged as errors: with replies a few frames late they came after the clear.)
            Assert.True(EngineLoop.RunUntil(() => s_CharactersAnswered && s_CreditsAnswered, 600), "the start's requests have not ended");
            Errors.Clear();
        }


        /// <summary>
        /// As a user starts the editor from the Player's start, offline: a new local user logs in, opens the design tab and the
        /// free design panel's Shaper button (its drawer then lists the shipped basic shapes), or the one given.
        /// </summary>
        public static void SignInAndStartShaper(string module = "ShaperButton")
        {
            SignIn();
            StartShaper(module);
        }

        /// <summary>The design tab and the free design panel's Shaper button (or the one given) of the user signed in.</summary>
        public static void StartShaper(string module = "ShaperButton")
        {
            Player.Commands.Run("click Cameras/PopupsCamera/HomeMenu/TopBar/DesignTab");
            EngineLoop.RunFor(1f);
            Player.Commands.Run("click StartRoot/FreeDesignPanel/ModularButtons/" + module);
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null, 300), Report());
            EngineLoop.Frames(30);
            Errors.Clear();
        }

        /// <summary>
        /// The Player's offline sign-in of a new local user; with a data folder, on the same device as an earlier session, whose remembered
        /// login the app signs in by itself (a login typed meanwhile was a second sign-in beside the app's own).
        /// </summary>
        public static void SignIn(string persistentDataPath = null)
        {
            EngineLoop.Reset();
            if (persistentDataPath != null) Application.persistentDataPath = persistentDataPath;
            // The gesture events are static: the input managers of earlier tests' scenes (destroyed, never unsubscribed) leave them.
            foreach (var field in typeof(IT_Gesture).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
                if (typeof(System.Delegate).IsAssignableFrom(field.FieldType)) field.SetValue(null, null);
            Errors.Clear();
            s_HttpClientTested = false;
            Application.logMessageReceived -= Collect;
            Application.logMessageReceived += Collect;
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance != null && LoginManager.Instance.hasStarted && ReferenceManagerStart.Instance != null, 3000));
            EngineLoop.Frames(30);
            const string login = "Cameras/LoginScreenCamera/LoginUI/";
            if (PlayerPrefs.GetInt("AutoLogin") != 1)
                foreach (var line in new[] { "click " + login + "LoginOptionsPanel/LoginButton", "type " + login + "LoginUserPanel/DesktopSection/UsernameInput maker", "type " + login + "LoginUserPanel/DesktopSection/PasswordInput maker-pw" })
                    Player.Commands.Run(line);
            Assert.True(EngineLoop.RunUntil(() => ReferenceManagerEditor.Instance != null && ReferenceManagerEditor.Instance.hasStarted, 900), Report());
            EngineLoop.RunFor(2f);
            AwaitHttpClientTest();
        }

        /// <summary>Whether this start's HttpClient test (UnifiedHttpClient.TestUnifiedHttpClient, a HEAD request from SocialManager's start) has ended.</summary>
        static bool s_HttpClientTested;

        /// <summary>
        /// Whether this start's characters request (SocialManager's start asks for them with itself as receiver, which has no HandleReplies: the
        /// engine logs that as its reply is handled) and credits page download (UserSettings' start) have ended.
        /// </summary>
        static bool s_CharactersAnswered, s_CreditsAnswered;

        /// <summary>
        /// Runs frames at the engine's pace until the start's HttpClient test has ended: with no server its refusal is logged (an
        /// exception) on the frame after HttpClient answers, which the frames do not wait for, so on a slow machine it came after a
        /// test had begun to count errors.
        /// </summary>
        static void AwaitHttpClientTest()
        {
            var waited = System.Diagnostics.Stopwatch.StartNew();
            while (!s_HttpClientTested && waited.ElapsedMilliseconds < 10000) { System.Threading.Thread.Sleep(16); EngineLoop.Frame(); }
            Assert.True(s_HttpClientTested, "the start's HttpClient test has not ended");
        }

        /// <summary>Signs in again on the same device and opens the first of My Designs in the editor, as a user reopens a saved design.</summary>
        public static void ReopenFirstDesign(int shapes)
        {
            SignIn(Application.persistentDataPath);
            // The errors the start logs are not the reopened design's.
            Errors.Clear();
            Player.Commands.Run("click Cameras/PopupsCamera/HomeMenu/TopBar/MyDesignsTab");
            EngineLoop.RunFor(2f);
            Player.Commands.Run("click StartRoot/homePageCamera/GalleryRoot/GalleryGrid/GalleryWrapContent/GalleryItem0");
            EngineLoop.RunFor(1f);
            Player.Commands.Run("click StartRoot/Gallery/SelectedGalleryItem/Button (Edit)");
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count(s => s != null) == shapes, 600), Report());
        }

        /// <summary>A new design of the given kind, opened as the home screen's "new design" button opens it.</summary>
        public static DesignInfo NewDesign(EnuDesignType type = EnuDesignType.Shaper)
        {
            DesignManager.Instance.StartGoToEditor("Create", null, false, type);
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null, 60), Report());
            EngineLoop.Frames(3);
            return ShapeManager.Instance.GetDesign();
        }

        /// <summary>The shipped basic cube (Player/Resources/DefaultAssets), 2x2x2, its base (+z; up is -z) on its origin.</summary>
        public const string ShippedCube = "b62bcad7-6f4b-4a87-a035-620fb84134bf";

        /// <summary>The shipped cube picked from the drawer and dropped on the canvas at the given point; it is left selected.</summary>
        public static ViewShape AddCube(Vector3 at = default)
        {
            var view = ShapeManager.Instance.AddAndSelectShape(at, ShippedCube);
            EngineLoop.Frames(30);
            return view;
        }

        public static string Report() { return string.Join("\n", Errors); }

        static void Collect(string condition, string stackTrace, LogType type)
        {
            if (condition.StartsWith("UNIFIED_HTTP - Successfully Test Finished") || condition.StartsWith("UNIFIED_HTTP - Network unavailable")) s_HttpClientTested = true;
            if (condition == "SendMessage HandleReplies has no receiver!") s_CharactersAnswered = true;
            if (System.Text.RegularExpressions.Regex.IsMatch(condition, @"^\[LegacyCreditsPageHandler\]: (download|credit page successfully)")) s_CreditsAnswered = true;
            if (type != LogType.Exception && type != LogType.Error) return;
            var at = (condition + "\n" + stackTrace).Split('\n').FirstOrDefault(l => System.Text.RegularExpressions.Regex.IsMatch(l, @" in .*/0\d\d_")) ?? "";
            var entry = condition.Split('\n')[0] + " " + at.Trim();
            if (!Errors.Contains(entry)) Errors.Add(entry);
        }

        /// <summary>A 2x2x2 cube centred on its origin, in the shape store under the given id; with divisions, each face is a grid of
        /// that many squares a side (12 x divisions² triangles).</summary>
        public static DataModelMesh Cube(string id = "cube", int divisions = 1)
        {
            var mesh = new DataModelMesh();
            mesh.uniqueID = id;
            mesh.meshName = id;
            mesh.meshType = MeshType.MakerBrick;
            mesh.vertices = new[]
            {
                new Vector3(-1, -1, -1), new Vector3(1, -1, -1), new Vector3(1, 1, -1), new Vector3(-1, 1, -1),
                new Vector3(-1, -1, 1), new Vector3(1, -1, 1), new Vector3(1, 1, 1), new Vector3(-1, 1, 1),
            };
            mesh.triangles = new[] { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4, 3, 7, 6, 3, 6, 2, 0, 4, 7, 0, 7, 3, 1, 2, 6, 1, 6, 5 };
            if (divisions > 1)
            {
                var vertices = new List<Vector3>();
                var triangles = new List<int>();
                foreach (var n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
                {
                    // Across the face (u, v with u x v = n, outward as the cube's own faces turn).
                    Vector3 u = new Vector3(n.y, n.z, n.x), v = Vector3.Cross(n, u);
                    int start = vertices.Count, row = divisions + 1;
                    for (int i = 0; i <= divisions; i++)
                        for (int j = 0; j <= divisions; j++) vertices.Add(n + u * (2f * i / divisions - 1f) + v * (2f * j / divisions - 1f));
                    for (int i = 0; i < divisions; i++)
                        for (int j = 0; j < divisions; j++)
                        {
                            int a = start + i * row + j;
                            triangles.AddRange(new[] { a, a + row, a + row + 1, a, a + row + 1, a + 1 });
                        }
                }
                mesh.vertices = vertices.ToArray();
                mesh.triangles = triangles.ToArray();
            }
            mesh.uv = new Vector2[mesh.vertices.Length];
            // Unwelded for flat faces, as the store does when it reads a mesh.
            mesh.GenerateSplitMesh();
            mesh.isBaseDataLoaded = true;
            mesh.unlocked = true;
            MeshManager.Instance.AddMeshData(mesh);
            return mesh;
        }
    }
}
