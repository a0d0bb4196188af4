using Sketch.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Sketch
{
    /// <summary>J61: the module opens and closes through AdvanceModuleLoader, as the modular page opens it.</summary>
    public class AdvanceModuleTests
    {
        [Fact]
        public void OpensOnANewSketchAndClosesThroughItsLoader()
        {
            SketchHarness.OpenNewSketch();
            Assert.True(SceneManager.GetSceneByName(Player.AdvanceModuleScene.Name).isLoaded);
            Assert.True(DrawingManager.IsAdvanceModuleActive);
            Assert.Equal(SketchStateType.Move3DShape, DrawingManager.CurrentSketchState);
            Assert.Equal("Untitled Sketch", DrawingManager.SketchDesignDataHandler.LoadedDesign.title);
            // The three default drawing planes are tracked under their ids.
            Assert.Equal(3, DrawingManager.LoadedSurfaces.Count);

            SketchHarness.Close(false);
            Assert.False(DrawingManager.IsAdvanceModuleActive);
        }
    }
}
