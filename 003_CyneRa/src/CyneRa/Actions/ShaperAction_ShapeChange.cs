/*
 * Swaps the mesh shown by each listed shape to the mesh named in the recorded state, for both redo
 * and undo, without any animation. For each shape still on the canvas, the buffered data model
 * supplies a mesh UID and MeshManager supplies the cached mesh data. The mesh data's uniqueID is
 * written into the view's model and its mesh info is set on the view before the rest of the buffer
 * is applied. Execute and UnExecute differ only in whether the cloned state goes to the undo or
 * the redo records.
 */
using DataModel;
using DG.Tweening;
using CyneRa.Common;
using CyneRa.Legacy;
using Obvious.Soap;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Custom.Tool;
using CyneRa.Helper;
using MCut_Dotnet;
using Shapes;
using System;
using TMPro;
using UnityEngine.Rendering;

namespace CyneRa.Actions
{
    public class ShaperAction_ShapeChange : ShaperReplayAction
    {
        public ShaperAction_ShapeChange(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition) : base(stateInfo, targetShaper, ReplayManager.Instance, withTransition, DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime)
        {
        }

        public override async Cysharp.Threading.Tasks.UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            var undoRecord = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(undoRecord);

            foreach (var tempUndoRedoState in LocalDesignEditorState.shapeStatesList)
            {
                var shapeViewGo = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempUndoRedoState.shapeID);
                if (shapeViewGo != null)
                {
                    var dataModelShape = tempUndoRedoState.ExtractBufferToDataModelShape();
                    // The mesh UID comes from the buffered model, not from the view, because the
                    // view still holds the mesh being replaced.
                    var cachedMeshData = MeshManager.Instance.GetMeshData(dataModelShape.modelBase.meshUID);
                    var existingViewShape = shapeViewGo.GetComponent<ViewShape>();
                    existingViewShape.dataModelShape.modelBase.meshUID = cachedMeshData.uniqueID;
                    existingViewShape.SetMeshInfo(cachedMeshData);
                    // The buffer is applied after the mesh swap and always without transition,
                    // since this action builds no tween sequence.
                    tempUndoRedoState.ExtractBufferInfoToShapesInCanvas(false);
                }
            }
            onExecuteComplete?.Invoke(true, null);
        }

        public override async Cysharp.Threading.Tasks.UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            var redoRecord = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(redoRecord);

            foreach (var tempUndoRedoState in LocalDesignEditorState.shapeStatesList)
            {
                var shapeViewGo = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempUndoRedoState.shapeID);
                if (shapeViewGo!=null)
                {
                    var dataModelShape = tempUndoRedoState.ExtractBufferToDataModelShape();
                    // These are the same steps as Execute, driven by whatever mesh UID this
                    // state's buffer holds.
                    var cachedMeshData = MeshManager.Instance.GetMeshData(dataModelShape.modelBase.meshUID);
                    var existingViewShape = shapeViewGo.GetComponent<ViewShape>();
                    existingViewShape.dataModelShape.modelBase.meshUID = cachedMeshData.uniqueID;
                    existingViewShape.SetMeshInfo(cachedMeshData);
                    tempUndoRedoState.ExtractBufferInfoToShapesInCanvas(false);
                }
            }
            onUnExecuteComplete?.Invoke(true, null);
        }
    }
}
