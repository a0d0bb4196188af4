using System.Linq;
using CyneRa.Legacy;
using CyneRa.PrintCheck;
using UnityEngine;
using Xunit;

namespace Tests.CyneRaScenes
{
    /// <summary>
    /// J74: the print check runs its states on the design in the editor (prepare, union, floating shapes, thickness)
    /// and gives its score: shapes that overlap are joined into one by MCut's union. A group reaching down to the
    /// platform stands on it; one that does not floats.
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
            // Raised (up is -z, the platform's top at z 0): its bottom 100 above the platform.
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
            // One solid of the two 40-unit cubes, 10 apart: 40 x 40 x 50.
            Assert.InRange(check.CurrentPrintCheckUnionResult.UnionedGroupInfos.Values.Single().UnionedShapeVolume, 79900f, 80100f);
            Assert.Equal(0, check.GetCurrentFloatingShapeCount());
            Assert.Equal(100, check.GetCurrentPrintScore());
        }

        [Fact]
        public void ACheckCancelledDuringItsUnionJoinsTheShapesWhenRunAgain()
        {
            var check = OpenWithCubesAt(Vector3.zero, new Vector3(10, 0, 0));
            check.RunPrintCheck(ShapeManager.Instance.shapeCanvas);
            Assert.True(EngineLoop.RunUntil(() => MCut_Dotnet.MCutController.IsMultiCCUnionActive, 600));
            // A second press while it runs cancels the check.
            check.RunPrintCheck(ShapeManager.Instance.shapeCanvas);
            Assert.True(EngineLoop.RunUntil(() => MCut_Dotnet.MCutController.IsCancellingMultiCCUnion, 600));
            Run(check);
            Assert.InRange(check.CurrentPrintCheckUnionResult.UnionedGroupInfos.Values.Single().UnionedShapeVolume, 79900f, 80100f);
        }
    }
}
