using System.Linq;
using CyneRa.Legacy;
using DataModel;
using UnityEngine;
using Xunit;

namespace Tests.LegacyEditor
{
    /// <summary>
    /// J40: the boolean of overlapping shapes. The MCut library's controller cannot start (its native library answers
    /// as missing), so the editor takes its legacy CSG path: the boolean button tags the selection as the cutter.
    /// </summary>
    public class BooleanTests
    {
        [Fact]
        public void WithoutTheMCutLibraryTheBooleanButtonTagsTheSelectionForTheLegacyCutAndCancelTakesItOff()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var lower = EditorScenes.AddCube(new Vector3(1, 0, 0));
            var cutter = EditorScenes.AddCube();
            var places = new[] { lower.transform.position, cutter.transform.position };

            ShapeManager.Instance.ToggleMenuBoolean();
            EngineLoop.Frames(30);
            Assert.False(MCut_Dotnet.MCutController.HasInitialized);
            Assert.False(ShapeManager.Instance.ShouldUseMCut(ShapeManager.Instance.GetDesign()));
            // The boolean mode starts as a subtraction, the selected shape the cutter.
            Assert.Equal(ModifierType.Subtract, ShapeManager.Instance.booleanMode);
            Assert.Equal(new[] { ModifierType.Subtract }, cutter.dataModelShape.modelBase.modifiers);
            Assert.Empty(lower.dataModelShape.modelBase.modifiers);

            ShapeManager.Instance.CancelSpecialMode();
            EngineLoop.Frames(30);
            Assert.Equal(ModifierType.None, ShapeManager.Instance.booleanMode);
            Assert.Empty(cutter.dataModelShape.modelBase.modifiers);
            Assert.Equal(places, new[] { lower.transform.position, cutter.transform.position });
            Assert.True(lower.GetComponent<Renderer>().enabled && cutter.GetComponent<Renderer>().enabled);
        }
    }
}
