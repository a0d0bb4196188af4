/*
 * Undoable step that brings recorded extruded shapes back on Execute and removes them again on
 * UnExecute. Execute restores each recorded shape state to the canvas and fails without touching
 * UndoRecords when none comes back. UnExecute snapshots the state into RedoRecords before it
 * deletes the shapes by ID. Both play the action's sound only when WithTransition is set.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DataModel;
using CyneRa.Legacy;
using Sketch.Components;
using Sketch.Core;
using UnityEngine;

namespace CyneRa.Actions
{
    public class StereoAction_NewExtrudeShape : StereoAction
    {
        public StereoAction_NewExtrudeShape(DesignEditorState stateInfo, SketchShapeCanvas targetShapeCanvas,
            bool withTransition) : base(stateInfo, targetShapeCanvas, withTransition)
        {
        }

        public override async UniTask Execute(System.Action<bool, object> onExecuteComplete)
        {
            bool success = RetrieveObjects(LocalDesignEditorState);
            if (success == false)
            {
                onExecuteComplete?.Invoke(false, null);
                return;
            }

            // The undo snapshot is taken only after at least one shape has been restored to the
            // canvas.
            DesignEditorState cloned = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(cloned);

            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
            }

            onExecuteComplete?.Invoke(true, null);
        }

        public override async UniTask UnExecute(System.Action<bool, object> onUnExecuteComplete)
        {
            // Cloned before removal, while the shapes are still on the canvas; shapes that cannot
            // be found are skipped, and the callback always reports true.
            DesignEditorState cloned = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(cloned);

            foreach (UndoRedoState state in LocalDesignEditorState.shapeStatesList)
            {
                GameObject currentShap = LocalShapeCanvas.GetExistingShapeFromCanvasById(state.shapeID);
                if (currentShap == null)
                {
                    continue;
                }

                LocalShapeCanvas.RemoveShape(currentShap, false);
            }

            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
            }

            onUnExecuteComplete?.Invoke(true, null);
        }

        protected override DesignEditorState CloneRecord(DesignEditorState templateState)
        {
            List<int> extrusionShapeIDList = templateState.shapeStatesList.Select(x => x.shapeID).ToList();
            // Copied into a new list so the clone does not share the template's list; the List
            // copy constructor throws if relatedShapeIDList is null.
            List<int> relatedShapeIDs = new List<int>(templateState.relatedShapeIDList);

            DesignEditorState returnedState =
                new DesignEditorState(LocalShapeCanvas,
                    extrusionShapeIDList,
                    relatedShapeIDs,
                    templateState.actionType, templateState.cameraPos, templateState.cameraDir,
                    templateState.resizeMode, templateState.precisionType,
                    LocalShapeCanvas.editCanvasSaveInfo.lastChange, templateState.username, string.Empty);

            return returnedState;
        }

        private bool RetrieveObjects(DesignEditorState targetDesignState)
        {
            bool success = false;
            // Every state is tried even after one fails; success only means at least one shape
            // came back, so restoring one shape out of three still counts as success.
            for (int i = 0; i < targetDesignState.shapeStatesList.Count; i++)
            {
                UndoRedoState state = targetDesignState.shapeStatesList[i];
                ViewShape shap = LocalShapeCanvas.UnDoDeletedObject(state);
                if (shap != null)
                {
                    success = true;
                }
            }

            return success;
        }
    }
}
