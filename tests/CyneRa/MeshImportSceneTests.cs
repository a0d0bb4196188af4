using CyneRa.Legacy;
using CyneRa.MeshImportScene;
using NodeCanvas.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests.CyneRaScenes
{
    /// <summary>J77: the mesh import scene's popup walks its pages (intro, description, adjust, snapshot, submit) on its buttons, and back; what is typed reaches the imported mesh.</summary>
    public class MeshImportSceneTests
    {
        static MeshImporterViewPopupUI Open(out GlobalBlackboard blackboard, out DataModelMesh imported)
        {
            EngineLoop.Reset();
            Player.Scenes.Register();
            // The app's shared blackboard lives in the persistent scene; the import step before
            // the popup (ShapeExplorer) put the imported mesh on it.
            var shared = new GameObject("CyneRaBlackBoard");
            blackboard = shared.AddComponent<GlobalBlackboard>();
            blackboard.identifier = "CyneRaBlackBoard";
            Object.DontDestroyOnLoad(shared);
            imported = new DataModelMesh { uniqueID = "imported-1", meshName = "cube", vertices = new Vector3[8], triangles = new int[36] };
            blackboard.AddVariable("MeshImport_ImportedDataModelMesh", imported);
            SceneManager.LoadScene(Player.MeshImporterScene.Name);
            EngineLoop.Frames(3);
            return Object.FindObjectOfType<MeshImporterViewPopupUI>();
        }

        static T Widget<T>(MeshImporterViewPopupUI popup, string page, string widget) where T : Component
        {
            return popup.transform.Find("Page_" + page + "/" + widget).GetComponent<T>();
        }

        static void Press(MeshImporterViewPopupUI popup, string page, string button)
        {
            Widget<Button>(popup, page, button).onClick.Invoke();
            EngineLoop.Frames(2);
        }

        static void Type(MeshImporterViewPopupUI popup, string field, string text)
        {
            var input = Widget<TMP_InputField>(popup, "Description", field);
            input.text = text;
            input.onEndEdit.Invoke(text);
            EngineLoop.Frames(1);
        }

        [Fact]
        public void ThePopupWalksItsPagesForwardAndBackAndTheSummaryShowsWhatWasTyped()
        {
            var popup = Open(out var blackboard, out var imported);
            Assert.NotNull(popup);
            Assert.Equal(MeshImportPopPage_Intro.LocalPageName, popup.currentPageName);

            Press(popup, "Intro", "nextBtn");
            Assert.Equal("MeshImportPopPage_Description", popup.currentPageName);
            Assert.False(popup.transform.Find("Page_Intro").gameObject.activeSelf);

            Type(popup, "meshNameInputField", "Robot");
            Type(popup, "meshPriceInputField", "30");
            Type(popup, "meshDescriptionInputField", "A robot made at school");
            Press(popup, "Description", "nextBtn");
            Assert.Equal("MeshImportPopPage_UserAdjust", popup.currentPageName);
            Assert.Equal("Robot", imported.meshName);
            Assert.Equal(25, imported.cost);

            Press(popup, "UserAdjust", "nextBtn");
            Assert.Equal("MeshImportPopPage_Snapshot", popup.currentPageName);

            blackboard.AddVariable("MeshImport_SnapshotTexture", new Texture2D(8, 8));
            Press(popup, "Snapshot", "nextBtn");
            Assert.Equal("MeshImportPopPage_Submit", popup.currentPageName);
            var summary = Widget<TextMeshProUGUI>(popup, "Submit", "messageText").text;
            Assert.Contains("Name: Robot", summary);
            Assert.Contains("Total number of vertices: 8", summary);

            Press(popup, "Submit", "backBtn");
            Assert.Equal("MeshImportPopPage_Snapshot", popup.currentPageName);
        }

        [Fact]
        public void TheDescriptionPageHoldsUntilTheMeshHasANameAndTheSnapshotPageUntilThereIsASnapshot()
        {
            var popup = Open(out var blackboard, out _);
            Press(popup, "Intro", "nextBtn");
            Press(popup, "Description", "nextBtn");
            Assert.Equal("MeshImportPopPage_Description", popup.currentPageName);

            Type(popup, "meshNameInputField", "Robot");
            Type(popup, "meshDescriptionInputField", "A robot");
            Press(popup, "Description", "nextBtn");
            Press(popup, "UserAdjust", "nextBtn");
            Press(popup, "Snapshot", "nextBtn");
            Assert.Equal("MeshImportPopPage_Snapshot", popup.currentPageName);
        }
    }
}
