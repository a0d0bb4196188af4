using Sketch.Core;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Sketch
{
    /// <summary>J61: the home screen's advanced-module button opens the module on a new sketch; its 3D view's visibility button steps through the display modes, its info button shows the tutorial popup; its exit closes it.</summary>
    public class AdvanceModuleTests
    {
        [Fact]
        public void TheHomeScreensButtonOpensANewSketchAndTheExitClosesIt()
        {
            SketchHarness.OpenNewSketch();
            Assert.True(SceneManager.GetSceneByName(Player.AdvanceModuleScene.Name).isLoaded);
            Assert.Equal("Untitled Sketch", DrawingManager.SketchDesignDataHandler.LoadedDesign.title);
            // The three default drawing planes are tracked under their ids.
            Assert.Equal(3, DrawingManager.LoadedSurfaces.Count);
            // The legacy editor's colour picker, in its shapes panel, is not over the module (a press on it threw, HeroPart.cs:211).
            Assert.False(CyneRa.Legacy.ReferenceManagerStart.Instance.colorPicker.gameObject.activeInHierarchy);
            // The 3D view's right bar opens its first group when the view shows, the first time too.
            Assert.True(Player.Commands.FindPath(SketchHarness.Canvas + "StereoView/ToolBarRight/EditGroup").GetComponent<Custom.ExpendableButton.CustomExpendableButton>().IsExpanded);
            // Its visibility button steps through the display modes, its icon with them.
            SketchHarness.RightToolBarButton("visibility");
            var icon = Player.Commands.FindPath(SketchHarness.Canvas + "StereoView/ToolBarRight/ViewGroup/Items/visibilityButton/Image").GetComponent<UnityEngine.UI.Image>();
            Assert.Equal((SceneObjectDisplayMode.HighlightPolygons, "VisibilityHighlightPolygons"), (DrawingManager.SceneObjectDisplayMode, icon.sprite.name));
            SketchHarness.RightToolBarButton("visibility");
            Assert.Equal((SceneObjectDisplayMode.ShowSolidShapesOnly, "VisibilityShowSolidShapesOnly"), (DrawingManager.SceneObjectDisplayMode, icon.sprite.name));
            // (Each tells its mode in a toast, gone after a moment.)
            Assert.True(UnityEngine.EngineLoop.RunUntil(() => !Custom.Tool.PopupGenerator.IsPopupDisplaying, 900));
            // Its info button: the tutorial popup, closed by its close.
            SketchHarness.RightToolBarButton("info");
            Assert.True(UnityEngine.EngineLoop.RunUntil(() => Custom.Tool.PopupGenerator.IsPopupOpened("SketchTutorialPopup"), 300), SketchHarness.Dump());
            SketchHarness.Line("click PopupCanvas/SketchTutorialPopup/CloseButton");
            Assert.True(UnityEngine.EngineLoop.RunUntil(() => !Custom.Tool.PopupGenerator.IsPopupDisplaying, 300));

            // Leaving without saving asks first.
            SketchHarness.Close(false);
            Assert.False(DrawingManager.IsAdvanceModuleActive);
        }
    }
}
