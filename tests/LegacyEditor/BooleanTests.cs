using System.Linq;
using CyneRa.Legacy;
using DataModel;
using UnityEngine;
using Xunit;
using static Tests.LegacyEditor.EditorInputTests;

namespace Tests.LegacyEditor
{
    /// <summary>
    /// J40: the boolean of overlapping shapes. The MCut library's controller cannot start (its native library answers
    /// as missing), so the editor takes its legacy CSG path, whose library is not here either: the user is told the shapes
    /// could not be combined.
    /// </summary>
    public class BooleanTests
    {
        [Fact]
        public void TheMenusBooleanTellsTheUserTheShapesCouldNotBeCombinedAndCancelTakesItOff()
        {
            var cylinder = CubeAndCylinder();
            var cube = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.First().GetComponent<ViewShape>();
            var places = new[] { cube.transform.position, cylinder.transform.position };
            Tap(ScreenOf(Icon(ShapeUIType.MenuIcon)));
            EngineLoop.Frames(60);
            Tap(ScreenOf(Icon(ShapeUIType.MenuBooleanIcon)));
            EngineLoop.Frames(30);

            Assert.False(MCut_Dotnet.MCutController.HasInitialized);
            // The boolean mode starts as a subtraction, the selected shape the cutter; the cut fails and says so.
            Assert.Equal(ModifierType.Subtract, ShapeManager.Instance.booleanMode);
            Assert.Equal(new[] { ModifierType.Subtract }, cylinder.dataModelShape.modelBase.modifiers);
            Assert.Empty(cube.dataModelShape.modelBase.modifiers);
            Assert.True(ShapeManager.Instance.messagePanel.activeSelf);
            Assert.Equal(SmartLocalization.LanguageManager.Instance.GetTextValue("EditorScreenBooleanFail"), ShapeManager.Instance.messageLabel.text);
            Assert.False(cylinder.appliedCSG);

            Player.Commands.Run("click EditorRoot/SpecialModeUI/PanelRoot/BooleanPage/_cancelBtn");
            EngineLoop.Frames(30);
            Assert.Equal(ModifierType.None, ShapeManager.Instance.booleanMode);
            Assert.Empty(cylinder.dataModelShape.modelBase.modifiers);
            Assert.Equal(places, new[] { cube.transform.position, cylinder.transform.position });
            Assert.True(cube.GetComponent<Renderer>().enabled && cylinder.GetComponent<Renderer>().enabled);
        }
    }
}
