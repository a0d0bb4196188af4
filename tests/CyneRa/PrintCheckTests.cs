using CyneRa.Legacy;
using CyneRa.PrintCheck;
using UnityEngine;
using Xunit;

namespace Tests.CyneRaScenes
{
    /// <summary>
    /// J74: the print check runs its states on the design in the editor (prepare, union, floating shapes, thickness)
    /// and gives its score. MCut's native library is not here: shapes that overlap are grouped but not merged, and
    /// the print-platform cut check's in/out query does not run (its bounds test against the platform's cut slab does);
    /// the check still completes. A group reaching down to the platform stands on it; one that does not floats.
    /// </summary>
    public class PrintCheckTests
    {
        static PrintCheckFSM OpenWithCubesAt(params Vector3[] positions)
        {
            Tests.LegacyEditor.EditorScenes.Open();
            Tests.LegacyEditor.EditorScenes.NewDesign();
            foreach (var position in positions) Tests.LegacyEditor.EditorScenes.AddCube(position);
            return PrintCheckFSM.Instance;
        }

        static void Run(PrintCheckFSM check)
        {
            check.RunPrintCheck(ShapeManager.Instance.shapeCanvas);
            Assert.Equal(PrintCheckStateType.Union, check.CurrentPrintCheckState);
            Assert.True(EngineLoop.RunUntil(() => check.CurrentPrintCheckState == PrintCheckStateType.Complete, 600));
        }

        [Fact]
        public void AShapeRaisedOffThePlatformIsFoundFloatingAndCostsTheScore()
        {
            var check = OpenWithCubesAt(Vector3.zero, new Vector3(300, 0, 0));
            // Raised (up is -z, the platform's top at z 0): its bottom 80 above the platform.
            ShapeManager.Instance.selectedShapes[0].GetComponent<ViewShape>().Move(new Vector3(300, 0, -100), ShapeManager.Instance.CurrentTime);
            Run(check);
            Assert.Equal(1, check.GetCurrentFloatingShapeCount());
            Assert.Equal(100 - check.floatingShapeScoreReduction, check.GetCurrentPrintScore());
        }

        [Fact]
        public void TouchingShapesMakeOnePrintWithFullScore()
        {
            var check = OpenWithCubesAt(Vector3.zero, new Vector3(10, 0, 0));
            Run(check);
            Assert.Equal(0, check.GetCurrentFloatingShapeCount());
            Assert.Equal(100, check.GetCurrentPrintScore());
        }
    }
}
