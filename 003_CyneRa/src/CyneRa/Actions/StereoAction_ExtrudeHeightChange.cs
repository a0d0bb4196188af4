/*
 * Replays an extrude height change from a stored state record. Execute and UnExecute both clone
 * the record, into UndoRecords or RedoRecords respectively. Each then writes every stored shape
 * state back into the canvas and copies the restored extruded height onto the parent solid shape.
 */
using Cysharp.Threading.Tasks;
using CyneRa.Legacy;
using Sketch.Components;
using System;
using UnityEngine;

namespace CyneRa.Actions
{
    public class StereoAction_ExtrudeHeightChange : StereoAction
    {
        public StereoAction_ExtrudeHeightChange(DesignEditorState stateInfo, SketchShapeCanvas targetShapeCanvas, bool withTransition) : base(stateInfo, targetShapeCanvas, withTransition) { }

        /// <summary>
        /// Requires a non-null LocalDesignEditorState, which is read here without a check.
        /// </summary>
        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            //1. clone current state to undo record 
            DesignEditorState newUndoRedcord = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(newUndoRedcord);

            //2. do change
            foreach (UndoRedoState ch in LocalDesignEditorState.shapeStatesList)
            {
                //to view shape
                ViewShape vsh = ch.ExtractBufferInfoToShapesInCanvas(false);
                // The height is taken from the data model just restored from the record, so
                // UpdateExtrudeStatus applies the stored value to the solid shape.
                SketchViewShape svs = vsh.GetComponent<SketchViewShape>();
                //do extrude change
                svs.ParentSolidShape.ExtrudedHeight = vsh.dataModelShape.modelBase.extrudedHeight;
                svs.ParentSolidShape.UpdateExtrudeStatus();
            }

            onExecuteComplete?.Invoke(true, null);
        }

        /// <summary>
        /// These are the same steps as Execute except for which list gets the clone, so the heights
        /// applied are always those held in LocalDesignEditorState.
        /// </summary>
        public override async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            //1. clone current state to redo record 
            DesignEditorState newUndoRedcord = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(newUndoRedcord);

            //2. do change
            foreach (UndoRedoState ch in LocalDesignEditorState.shapeStatesList)
            {
                //to view shape
                ViewShape vsh = ch.ExtractBufferInfoToShapesInCanvas(false);
                SketchViewShape svs = vsh.GetComponent<SketchViewShape>();

                //do extrude change
                svs.ParentSolidShape.ExtrudedHeight = vsh.dataModelShape.modelBase.extrudedHeight;
                svs.ParentSolidShape.UpdateExtrudeStatus();
            }

            onUnExecuteComplete?.Invoke(true, null);
        }
    }
}
