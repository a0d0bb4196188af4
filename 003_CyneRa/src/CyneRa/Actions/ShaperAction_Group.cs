/*
 * Replays a grouping step by copying the group id and isGroupKing flag stored in each recorded
 * shape state onto the matching shape on the canvas. Execute adds a clone of
 * LocalDesignEditorState to UndoRecords and then applies the values. UnExecute adds a clone to
 * RedoRecords and then applies values read from the same state, without highlighting. Both read
 * their values through GetExtractedGroupInfo, which returns arrays indexed like shapeStatesList. A
 * highlight is shown only on Execute, only with transitions on, and only for showReplay.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.Actions
{
    public class ShaperAction_Group : ShaperReplayAction
    {
        public ShaperAction_Group(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition)
            : base(stateInfo, targetShaper, ReplayManager.Instance, withTransition,
                DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime) {}

        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            // The clone is added to UndoRecords before any shape's group values are overwritten
            // below.
            var actionStartRecord = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(actionStartRecord);
            ApplyGroupInfoToShapes(LocalDesignEditorState);
            // The callback always reports success; shapes missing from the canvas are skipped
            // without affecting the result.
            onExecuteComplete?.Invoke(true, null);
        }

        public override async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            var tempRecord = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(tempRecord);
            // Writes the groupUID and isGroupKing values decoded from LocalDesignEditorState, the
            // same state Execute reads, and shows no highlight.
            ApplyUnGroupInfoToShapes(LocalDesignEditorState);
            onUnExecuteComplete?.Invoke(true, null);
        }

        /// <summary>
        /// Decodes each shape state's buffer once and returns two arrays of equal length, where
        /// index i belongs to shapeStatesList[i]. Callers loop over the same list with the same
        /// index, so skipped shapes never shift the pairing. An empty list gives two empty arrays.
        /// </summary>
        private (string[] groupUidList, bool[] isGroupKingList) GetExtractedGroupInfo(List<UndoRedoState> targetShapeStates)
        {
            var groupUidList = new string[targetShapeStates.Count];
            var isGroupKingList = new bool[targetShapeStates.Count];
            for (var i = 0; i < targetShapeStates.Count; i++)
            {
                var dataModel = targetShapeStates[i].ExtractBufferToDataModelShape();
                groupUidList[i] = dataModel.modelBase.groupUID;
                isGroupKingList[i] = dataModel.modelBase.isGroupKing;
            }

            return (groupUidList, isGroupKingList);
        }

        private void ApplyGroupInfoToShapes(DesignEditorState targetDesignState)
        {
            // Decoding covers every state, including ones whose view shape turns out to be
            // missing, so the arrays stay aligned with the loop index.
            var extractedGroupInfo = GetExtractedGroupInfo(targetDesignState.shapeStatesList);
            // groupChangeFromInfo keeps each shape's group id from before the change; only
            // groupChangeToInfo is passed on to the highlight step.
            var groupChangeToInfo = new List<GroupChange>();
            var groupChangeFromInfo = new List<GroupChange>();
            for (var i = 0; i < targetDesignState.shapeStatesList.Count; i++)
            {
                var tempViewShape = targetDesignState.shapeStatesList[i].GetRelatedViewShapeFromCanvas();
                if (tempViewShape == null)
                {
                    continue;
                }

                // This entry must be built before groupUID is overwritten two lines below, or it
                // would hold the new id.
                groupChangeFromInfo.Add(new GroupChange(tempViewShape, tempViewShape.dataModelShape.modelBase.groupUID));
                groupChangeToInfo.Add(new GroupChange(tempViewShape, extractedGroupInfo.groupUidList[i]));
                tempViewShape.dataModelShape.modelBase.groupUID = extractedGroupInfo.groupUidList[i];
                tempViewShape.dataModelShape.modelBase.isGroupKing = extractedGroupInfo.isGroupKingList[i];
            }

            ShowGroupReplayHighlights(groupChangeToInfo);
        }

        private void ApplyUnGroupInfoToShapes(DesignEditorState targetDesignState)
        {
            var extractedGroupInfo = GetExtractedGroupInfo(targetDesignState.shapeStatesList);
            for (var i = 0; i < targetDesignState.shapeStatesList.Count; i++)
            {
                var tempViewShape = targetDesignState.shapeStatesList[i].GetRelatedViewShapeFromCanvas();
                if (tempViewShape == null)
                {
                    continue;
                }

                tempViewShape.dataModelShape.modelBase.groupUID = extractedGroupInfo.groupUidList[i];
                tempViewShape.dataModelShape.modelBase.isGroupKing = extractedGroupInfo.isGroupKingList[i];
            }
        }

        /// <summary>
        /// Returns at once when transitions are off; a LoadingReason other than showReplay matches
        /// no case and does nothing.
        /// </summary>
        private void ShowGroupReplayHighlights(List<GroupChange> groupChangeToInfo)
        {
            if (WithTransition == false)
            {
                return;
            }

            switch (LoadingReason)
            {
                case DesignManager.DesignLoadReason.showReplay:
                    // Picks the last non-empty group id in the list. For entries "", "g1" and
                    // "g2", groupUid ends as "g2". If none is non-empty, it stays string.Empty,
                    // and the loop below then matches only entries whose id is exactly empty, not
                    // null.
                    var groupUid = string.Empty;
                    foreach (var groupChange in groupChangeToInfo)
                    {
                        if (string.IsNullOrEmpty(groupChange.groupUid) == false)
                        {
                            groupUid = groupChange.groupUid;
                        }
                    }

                    for (var i = 0; i < groupChangeToInfo.Count; i++)
                    {
                        var groupChange = groupChangeToInfo[i];
                        if (groupUid != groupChange.groupUid)
                        {
                            continue;
                        }

                        // Shapes flagged wasMergedByBoolean are left unhighlighted even when they
                        // belong to the chosen group.
                        if (groupChange.vs.dataModelShape.modelBase.wasMergedByBoolean)
                        {
                            continue;
                        }

                        // Outlines each matching shape with the outline-only material over
                        // TransitionTime.
                        groupChange.vs.HighlightShape(LocalReplayManager.outlineOnlyMat, false, TransitionTime);
                    }

                    break;
            }
        }
    }
}
