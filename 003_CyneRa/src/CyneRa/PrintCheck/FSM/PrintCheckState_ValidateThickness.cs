/*
 * A print-check state that runs the vertex thickness test on the base groups' unioned meshes and
 * moves to idle once the test finishes. Enter gathers mesh filters and starts the test with
 * progress and completion callbacks. The completion callback stores the score, shows the result
 * and sets a flag that Execute polls to leave the state.
 */
using System.Collections.Generic;
using CyneRa.Helper;
using UnityEngine;

namespace CyneRa.PrintCheck.FSM
{
    public class PrintCheckState_ValidateThickness : PrintCheckState
    {
        public bool HasThicknessTextComplete { get; private set; }

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);

            // Reset on entry so Execute cannot switch to idle before this run's completion
            // callback fires.
            HasThicknessTextComplete = false;

            var tempUnionResult = ParentFSM.CurrentPrintCheckUnionResult;
            var tempPrimaryBaseGroupId = tempUnionResult.BaseUnionShapeGroupId;

            // 기판 후보 그룹 수집 — BasicBase 1개 + Solid base 0~○개
            var tempBaseFilters = new List<MeshFilter>();
            var tempScannedGroupIds = new List<int>();
            var tempTotalVerts = 0;

            // Adds a group's unioned mesh filter at most once. Groups already scanned, missing
            // from the union result or without a filter are skipped, so the primary group, added
            // first, is never listed twice.
            void TryAddBaseGroup(int groupId)
            {
                if (tempScannedGroupIds.Contains(groupId)) return;
                if (tempUnionResult.UnionedGroupInfos == null) return;
                if (!tempUnionResult.UnionedGroupInfos.TryGetValue(groupId, out var info)) return;
                if (info == null || info.UnionedShapeFilter == null) return;
                tempBaseFilters.Add(info.UnionedShapeFilter);
                tempScannedGroupIds.Add(groupId);
                var tempMesh = info.UnionedShapeFilter.sharedMesh;
                if (tempMesh != null)
                    tempTotalVerts += tempMesh.vertexCount;
            }

            TryAddBaseGroup(tempPrimaryBaseGroupId);
            if (tempUnionResult.BaseUnionShapeGroupIds != null)
            {
                foreach (var tempGroupId in tempUnionResult.BaseUnionShapeGroupIds)
                {
                    TryAddBaseGroup(tempGroupId);
                }
            }

            ParentFSM.vertexThickness.RunThicknessTest(tempBaseFilters, OnThicknessTestProgressChanged, OnThicknessTestComplete);
        }

        // 해당 state 종료 판정을 위해서만 Execute 를 사용합니다.
        public override void Execute(object dataObj)
        {
            base.Execute(dataObj);

            if (!HasThicknessTextComplete)
            {
                return;
            }

            ParentFSM.ChangeState(new PrintCheckState_Idle(), dataObj: ParentFSM);
        }

        private void OnThicknessTestProgressChanged(float value)
        {
            ParentFSM.printPanel.SetProgress(PrintCheckHelper.ValueMapper(value, 1f, 0f, 1f, 0.7f));
        }

        public void OnThicknessTestComplete()
        {
            // The reliability is cast to int, which drops any fractional part: 87.9 becomes 87.
            ParentFSM.LastResult.printScore = (int)ParentFSM.vertexThickness.GetLastReliability();
            ParentFSM.printPanel.SetPrintCheckResult(ParentFSM.LastResult);
            HasThicknessTextComplete = true;
        }
    }
}
