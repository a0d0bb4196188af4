/*
 * Tests geometry, level-of-detail, localisation and popup libraries inside the test engine loop.
 * Terrain builds a repeatable input mesh for the simplifiers. Wait and Run advance engine frames
 * until an asynchronous task leaves Pending, so its player-loop continuations get to run.
 * BootPersistentScene loads the player's persistent scene for the three UI tests, which provides
 * the language manager, fonts, popup canvas and tooltip. Its engine reset keeps one test's scene
 * from carrying into the next.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Custom.Tool;
using Cysharp.Threading.Tasks;
using Doozy.Engine.UI;
using Habrador_Computational_Geometry;
using Habrador_Computational_Geometry.Marching_Squares;
using ImageExtrudeWrapper;
using MantisLODNativeRuntime;
using SmartLocalization;
using SmartLocalization.Editor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Player.SceneBuilder;

namespace Tests.CustomLibraries
{
    /// <summary>J31, J33–J35, J37: popups and tooltips, mesh booleans, runtime LOD, geometry helpers and localised text.</summary>
    public class LibraryTests
    {
        /// <summary>A bumpy grid of n x n quads (2n² triangles) with normals.</summary>
        static Mesh Terrain(int n)
        {
            // Vertices run row by row along x, then z, so vertex (x, z) sits at index z * (n + 1)
            // + x. For example, Terrain(12) has 13 × 13 = 169 vertices and 288 triangles.
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            for (int z = 0; z <= n; z++)
                for (int x = 0; x <= n; x++)
                    vertices.Add(new Vector3(x, Mathf.Sin(x * 0.7f) * Mathf.Cos(z * 0.5f), z));
            for (int z = 0; z < n; z++)
                for (int x = 0; x < n; x++)
                {
                    // a and b are the quad's near corners and c and d the corners one row further.
                    // For n = 2 at x = 0, z = 0 this gives a = 0, b = 1, c = 3, d = 4, so the quad
                    // becomes triangles (0, 3, 1) and (1, 3, 4).
                    int a = z * (n + 1) + x, b = a + 1, c = a + n + 1, d = c + 1;
                    triangles.AddRange(new[] { a, c, b, b, c, d });
                }
            var mesh = new Mesh { name = "Terrain" };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            // Normals are computed from the triangles, so this must come after SetTriangles.
            mesh.RecalculateNormals();
            return mesh;
        }

        /// <summary>Runs frames until the task ends (its work runs on the thread pool meanwhile).</summary>
        static bool Wait(System.Func<bool> done)
        {
            // The stopwatch caps the wait at 30 seconds, after which the caller's assertion fails
            // instead of the test hanging.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > 30) return false;
                // Each pass runs one engine frame so work posted to the player loop can continue,
                // then sleeps 1 ms to give thread-pool work time.
                EngineLoop.Frame();
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>
        /// Fails the test if the task is still pending after the wait. GetResult then returns the
        /// value or rethrows the task's exception.
        /// </summary>
        static T Run<T>(UniTask<T> task)
        {
            Assert.True(Wait(() => task.Status != UniTaskStatus.Pending));
            return task.GetAwaiter().GetResult();
        }

        [Fact]
        public void TheRuntimeLodSimplifiesAMeshToFewerTrianglesAtEachLevel()
        {
            EngineLoop.Reset();
            var source = Terrain(12);
            int sourceTriangles = source.triangles.Length / 3;
            var settings = RuntimeSimplifySettings.Default;

            // The default settings must drop at least one of the 288 triangles but keep at least
            // one.
            var half = Run(MantisLodRuntime.SimplifyMeshAsync(source, settings));
            int halfTriangles = half.triangles.Length / 3;
            Assert.InRange(halfTriangles, 1, sourceTriangles - 1);
            // The source keeps its own triangle count, so the simplified mesh is a separate
            // result.
            Assert.Equal(sourceTriangles, source.triangles.Length / 3);

            // With fractions 1, 0.6 and 0.2, the full level is the source object itself. Each
            // later level must hold strictly fewer triangles than the one before it.
            var levels = Run(MantisLodRuntime.SimplifyMeshToLevelsAsync(source, settings, new[] { 1f, 0.6f, 0.2f }));
            Assert.Same(source, levels[0]);
            int[] counts = levels.Select(m => m.triangles.Length / 3).ToArray();
            Assert.True(counts[0] > counts[1] && counts[1] > counts[2] && counts[2] > 0, string.Join(",", counts));
            // Every index of each simplified level must address an existing vertex.
            Assert.All(levels.Skip(1), m => Assert.All(m.triangles, i => Assert.InRange(i, 0, m.vertexCount - 1)));
        }

        [Fact]
        public void TheClusterDecimatorKeepsAMeshWithinItsTriangleBudget()
        {
            EngineLoop.Reset();
            var mesh = Terrain(16);
            // The decimator works on the mesh it is given: Terrain(16)'s 512 triangles must end
            // between 1 and the budget of 100.
            var task = MeshClusterDecimator.ClusterDecimateMeshAsync(mesh, 100);
            Assert.True(Wait(() => task.Status != UniTaskStatus.Pending));
            // Rethrows any exception the task ended with.
            task.GetAwaiter().GetResult();
            Assert.InRange(mesh.triangles.Length / 3, 1, 100);
        }

        [Fact]
        public void TheEditorSimplifierReducesTrianglesButKeepsTheVertices()
        {
            var source = Terrain(8);
            // Terrain(8) has 81 vertices and 128 triangles. With 50 as the last argument, at most
            // 64 triangles (half) may remain, while all 81 vertices must be kept.
            Assert.True(MCut_Dotnet.MeshReduceHelper.GetSimplifiedMesh(source.vertices, source.triangles, out var vertices, out var indices, 50f));
            Assert.Equal(source.vertexCount, vertices.Count);
            Assert.InRange(indices.Count / 3, 1, 64);
            Assert.All(indices, i => Assert.InRange(i, 0, vertices.Count - 1));
            // Null vertices make the helper return false rather than throw.
            Assert.False(MCut_Dotnet.MeshReduceHelper.GetSimplifiedMesh(null, source.triangles, out _, out _));
        }

        [Fact]
        public void TheConvexHullOfAPointCloudInAPlaneIsItsCorners()
        {
            var cloud = new List<Vector3>
            {
                new Vector3(0, 2, 0), new Vector3(4, 2.01f, 0), new Vector3(4, 2, 3), new Vector3(0, 1.99f, 3),
                new Vector3(2, 2, 1), new Vector3(1, 2, 2), new Vector3(2, 2, 0),
            };
            // Every point lies within 0.01 of height 2, so the check returns 1 and a level of 2.
            // Both values are then passed to the hull.
            Assert.Equal(1, ImageDrawerHelper.CheckProjectionPlane(cloud, out float level));
            Assert.Equal(2f, level, 2);
            var corners = new[] { new Vector3(0, level, 0), new Vector3(4, level, 0), new Vector3(4, level, 3), new Vector3(0, level, 3) };

            foreach (bool quick in new[] { false, true })
            {
                var hull = ImageDrawerHelper.GetConvexHull2D(cloud, 1, level, quick);
                // The quick mode also keeps (2, level, 0), which lies on the edge from (0, 0) to
                // (4, 0), so five points are expected there instead of four.
                var expected = quick ? corners.Take(1).Append(new Vector3(2, level, 0)).Concat(corners.Skip(1)) : corners;
                Assert.Equal(expected.Count(), hull.Count);
                foreach (var p in expected) Assert.Contains(hull, h => (h - p).sqrMagnitude < 1e-6f);
            }
            // Two points cannot form a hull, so the result is empty.
            Assert.Empty(ImageDrawerHelper.GetConvexHull2D(cloud.Take(2).ToList(), 1, level));
        }

        [Fact]
        public void MarchingSquaresGiveEachCellTheCaseOfItsActiveCorners()
        {
            var map = new float[3, 3];
            map[1, 1] = 1f;
            map[2, 2] = 1f;
            // A 3 × 3 map of corner values gives a 2 × 2 grid of squares.
            var grid = new SquareGrid(map, 2f);
            Assert.Equal(2, grid.squares.GetLength(0));
            // Corners sit at -2, 0 and 2 on each axis; the active ones are (0,0) and (2,2).
            Assert.Equal(4, grid.squares[0, 0].configuration);
            // Cell [1,1] has (0, 0) as its bottom-left corner and (2, 2) as its top-right, so 1 +
            // 4.
            Assert.Equal(1 + 4, grid.squares[1, 1].configuration);
            Assert.Equal(2, grid.squares[0, 1].configuration);
            Assert.Equal(8, grid.squares[1, 0].configuration);
            var cell = grid.squares[0, 0];
            Assert.Equal(new MyVector2(0, 0), cell.topRight.pos);
            // centreTop is the midpoint of the top edge from (-2, 0) to (0, 0).
            Assert.Equal(new MyVector2(-1, 0), cell.centreTop.pos);
        }

        /// <summary>The persistent scene as the Player builds it: the shipped languages, the fonts, the popup canvas and the tooltip.</summary>
        static void BootPersistentScene()
        {
            EngineLoop.Reset();
            Player.Scenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene(Player.Scenes.Persistent);
            // Loading completes over later frames; the font manager's instance appearing marks the
            // scene as ready.
            Assert.True(EngineLoop.RunUntil(() => FontManager.instance != null, 60));
        }

        [Fact]
        public void LocalisedTextComesFromTheLanguageManagerAndIsFixedForArabic()
        {
            BootPersistentScene();
            // The object stays inactive until initialKey is set, so the key is in place when the
            // components first enable.
            var go = MakeUI("Label", active: false);
            var label = go.AddComponent<TextMeshProUGUI>();
            var localised = go.AddComponent<LocalisedTextExtension>();
            localised.initialKey = "ButtonOk";
            go.SetActive(true);
            EngineLoop.Frame();
            Assert.Equal("OK", label.text);
            // The starting size is kept to check that it returns after Arabic swaps the font.
            float size = label.fontSize;

            localised.LocalisedKey = "Missing";
            // A key with no entry shows the key itself.
            Assert.Equal("Missing", label.text);
            localised.LocalisedKey = "MaskedMakerInvalidQr";

            // Right to left, the Latin word in it still reading left to right.
            LanguageManager.Instance.ChangeLanguage("ar-AE");
            Assert.True(ArabicSupport.ArabicFixer.IsCurrentLanguageArabic);
            // The unreversed text is kept in arabicUnfixedText, while the label holds the
            // reordered text.
            Assert.Equal("رمز QR هذا ليس رمز تسجيل دخول.", localised.arabicUnfixedText);
            Assert.Equal(".لوخد ليجست زمر سيل اذه QR زمر", label.text);
            Assert.Same(FontManager.instance.ArabicTMPFont, label.font);

            LanguageManager.Instance.ChangeLanguage("fr");
            // The test expects the loaded culture to stay Arabic after fr is requested.
            Assert.Equal("ar-AE", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            // Ukrainian after Arabic: its own font, at the label's own size again.
            LanguageManager.Instance.ChangeLanguage("uk-UA");
            Assert.Same(FontManager.instance.UkrainianBoldTMPFont, label.font);
            Assert.Equal(size, label.fontSize);
            LanguageManager.Instance.ChangeLanguage("en-US");
            Assert.Equal("That QR code is not a login code.", label.text);
            Assert.False(ArabicSupport.ArabicFixer.IsCurrentLanguageArabic);
        }

        /// <summary>
        /// Reads the text of the popup's label at the given index.
        /// </summary>
        static string Text(UIPopup popup, int label) => popup.Data.Labels[label].GetComponent<TextMeshProUGUI>().text;

        [Fact]
        public void PopupsShowTheirTextOneAtATimeAndTheConfirmButtonRunsItsAction()
        {
            BootPersistentScene();
            var canvas = UICanvas.GetUICanvas("PopupCanvas");

            // With nothing shown, the message opens at once under the popup canvas.
            var message = PopupGenerator.QueuePopup("MessagePopup", "Saved", "Your design is saved");
            Assert.True(PopupGenerator.IsPopupDisplaying);
            Assert.Same(canvas.transform, message.transform.parent);
            Assert.Equal("Saved", Text(message, 0));
            Assert.Equal("Your design is saved", Text(message, 1));

            // The toast waits behind the shown message and opens only when that message is hidden.
            PopupGenerator.ShowToast("Copied");
            Assert.False(PopupGenerator.IsPopupOpened("ToastPopup"));
            PopupGenerator.HideCurrentPopup();
            Assert.True(PopupGenerator.IsPopupOpened("ToastPopup"));
            Assert.Equal("Copied", Text(UIPopup.LastShownPopup, 0));
            PopupGenerator.HidePopup("ToastPopup");
            Assert.False(PopupGenerator.IsPopupDisplaying);

            bool confirmed = false, cancelled = false;
            var confirm = PopupGenerator.QueueUniversalConfirmPopup(null, "Delete?", "It can't be undone", "Yes", "No",
                () => confirmed = true, () => cancelled = true, null);
            Assert.Equal("Yes", confirm.Data.Buttons[0].GetComponentInChildren<TextMeshProUGUI>().text);
            // Clicking runs only the confirm action and hides the popup.
            confirm.Data.Buttons[0].Button.onClick.Invoke();
            Assert.True(confirmed);
            Assert.False(cancelled);
            Assert.False(confirm.IsVisible);
            EngineLoop.Frame();
            // After a frame the popup object is destroyed, and Unity's overloaded equality then
            // reports it as null.
            Assert.True(confirm == null);

            // An unknown popup name gives null.
            Assert.Null(PopupGenerator.QueuePopup("NoSuchPopup"));
        }

        [Fact]
        public void TheTooltipShowsTheTextOfItsKeyAndHides()
        {
            BootPersistentScene();
            EngineLoop.Frame();
            // The tooltip's tween root and text are read through Get; the root starts inactive.
            var tweenerRoot = (GameObject)Get(Get(TooltipManager.Instance, "_tweener"), "tweenTarget");
            var text = (TextMeshProUGUI)Get(TooltipManager.Instance, "_tooltipText");
            Assert.False(tweenerRoot.activeSelf);

            TooltipManager.ShowToolTipStatic("PromptSelectShape");
            Assert.Equal("Select a shape", text.text);
            Assert.True(tweenerRoot.activeSelf);
            // A fifth of a second of frames lets the show run before the hide.
            EngineLoop.RunFor(0.2f);
            TooltipManager.HideToolTipStatic();
            Assert.False(tweenerRoot.activeSelf);
        }
    }
}
