/*
 * Ungroups shapes on the canvas as an undoable step, in one of two modes chosen by whether a
 * DesignEditorState was given at construction. With no state, the user path snapshots each target
 * shape's group UID and king flag and adds an Ungroup undo record holding the shapes' GameObjects
 * and the camera pose. It then clears the group fields and snapshots again; undo writes the first
 * snapshot back by shape ID. With a state, each direction pushes a copy of it onto the undo or
 * redo list and replays its buffered shape data into the canvas. User-path UnExecute depends on
 * snapshots left by an earlier Execute on the same instance.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using CyneRa.Legacy;
using Sketch.Components;
using Sketch.Core;
using UnityEngine;

namespace CyneRa.Actions
{
    public class StereoAction_Ungroup : StereoAction
    {
        #region --- VAR ---
        
        /// <summary>
        /// Group UID and king flag per shape ID, taken before the ungroup; undo writes these back.
        /// It stays null until the user path of Execute runs, and until then undo returns false.
        /// </summary>
        private Dictionary<int, (string groupUID, bool isGroupKing)> _beforeGroupState;
        /// <summary>
        /// Snapshot taken after the ungroup, so every entry holds an empty UID and false. Undo uses
        /// only its keys to find shapes for the redo record, and falls back to the before snapshot
        /// when it is null.
        /// </summary>
        private Dictionary<int, (string groupUID, bool isGroupKing)> _afterGroupState;
        
        /// <summary>
        /// Only the second constructor sets this, so an action built with the first constructor and
        /// a null state fails the user path.
        /// </summary>
        public List<SolidShape> TargetShapes { get; private set; }
        
        #endregion ------
        
        #region --- SETUP  ---
        
        /// <summary>
        /// Replay mode: a non-null state sends Execute and UnExecute down the data-state branch.
        /// </summary>
        public StereoAction_Ungroup(DesignEditorState stateInfo, SketchShapeCanvas targetShapeCanvas, bool withTransition) : base(stateInfo, targetShapeCanvas, withTransition) { }
        
        /// <summary>
        /// User mode: the null state routes Execute and UnExecute to the snapshot branch, and
        /// transition is enabled.
        /// </summary>
        public StereoAction_Ungroup(List<SolidShape> targetShapes, SketchShapeCanvas targetShapeCanvas) : base(null, targetShapeCanvas, true)
        {
            TargetShapes = targetShapes;
        }
        
        #endregion ------
        
        #region --- API Methods ---
        
        public override async UniTask Execute(System.Action<bool, object> onExecuteComplete)
        {
            var isSuccessToExecute = false;

            if (LocalDesignEditorState == null)
            {
                isSuccessToExecute = DoActionBasedOnUser();
            }
            else
            {
                isSuccessToExecute = DoActionBasedOnDataState();
            }
            
            // The callback receives only the success flag; the result object is always null.
            onExecuteComplete?.Invoke(isSuccessToExecute, null);
        }
        
        public override async UniTask UnExecute(System.Action<bool, object> onUnExecuteComplete)
        {
            var isSuccessToUnExecute = false;

            if (LocalDesignEditorState == null)
            {
                isSuccessToUnExecute = UnDoActionBasedOnUser();
            }
            else
            {
                isSuccessToUnExecute = UnDoActionBasedOnDataState();
            }
            
            onUnExecuteComplete?.Invoke(isSuccessToUnExecute, null);
        }
        
        /// <summary>
        /// Keeps the template's shape IDs, action type, camera pose, resize mode, precision and
        /// username. It takes lastChange from the canvas's current save info, not from the
        /// template, and passes an empty final string.
        /// </summary>
        protected override DesignEditorState CloneRecord(DesignEditorState templateState)
        {
            var shapeIDs = templateState.shapeStatesList.Select(x => x.shapeID).ToList();
            
            var result = new DesignEditorState(
                LocalShapeCanvas,
                shapeIDs,
                null,
                templateState.actionType,
                templateState.cameraPos,
                templateState.cameraDir,
                templateState.resizeMode,
                templateState.precisionType,
                LocalShapeCanvas.editCanvasSaveInfo.lastChange,
                templateState.username,
                "");
            
            return result;
        }
        
        #endregion ------
        
        #region --- Private Methods ---
        
        private bool DoActionBasedOnDataState()
        {
            if (LocalDesignEditorState == null)
                return false;
            
            // A copy goes on the undo list first; then every shape state writes its buffered data
            // into the canvas, with false passed to each extraction.
            var newRecord = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(newRecord);
            
            LocalDesignEditorState.shapeStatesList.ForEach(x => x.ExtractBufferInfoToShapesInCanvas(false));
            
            return true;
        }
        
        private bool UnDoActionBasedOnDataState()
        {
            if (LocalDesignEditorState == null)
                return false;

            var newRecord = CloneRecord(LocalDesignEditorState);
            // Same as the data-state execute, except that the copy goes on the redo list.
            RedoRecords.Add(newRecord);

            LocalDesignEditorState.shapeStatesList.ForEach(x => x.ExtractBufferInfoToShapesInCanvas(false));
            
            return true;
        }
        
        private bool DoActionBasedOnUser()
        {
            // Returning here leaves the before snapshot unset, so a later undo also returns false.
            if (TargetShapes == null || TargetShapes.Count == 0 || LocalShapeCanvas == null)
                return false;
            
            // Capture state BEFORE ungroup (all shapes in group before)
            _beforeGroupState = CaptureGroupState(TargetShapes);
            
            // Collect GameObjects for undo record
            var shapeObjects = TargetShapes
                .Where(s => s != null && s.LocalSketchViewShape != null)
                .Select(s => s.LocalSketchViewShape.gameObject)
                .ToList();
            
            // Shapes without a view are dropped. If none remain, the before snapshot is empty as
            // well, so nothing is recorded, no group field changes, and undo returns false.
            if (shapeObjects.Count == 0)
                return false;
            
            // The record stores the stereo camera's position and Euler angles at the moment of the
            // ungroup.
            var cameraPos = Sketch.Core.SketchCameraManager.Instance.StereoCamera.transform.position;
            var cameraDir = Sketch.Core.SketchCameraManager.Instance.StereoCamera.transform.eulerAngles;
            
            // Create undo record
            var newRecord = new DesignEditorState(
                LocalShapeCanvas,
                shapeObjects,
                null,
                DataModel.UndoRedoType.Ungroup,
                cameraPos,
                cameraDir,
                false,
                DataModel.PrecisionType.precision_2,
                LocalShapeCanvas.editCanvasSaveInfo.lastChange,
                CyneRa.Legacy.SocialManager.Instance.m_sUsername,
                "");
            
            // The record always uses resize mode false, precision_2 and the social manager's
            // username.
            UndoRecords.Add(newRecord);
            
            // Apply ungrouping: clear group UIDs
            ApplyUngroup();
            
            // Capture state AFTER ungroup (all shapes individual)
            _afterGroupState = CaptureGroupState(TargetShapes);
            
            return true;
        }
        
        private bool UnDoActionBasedOnUser()
        {
            // Needs a non-empty before snapshot, which exists only after a successful user-path
            // Execute.
            if (_beforeGroupState == null || _beforeGroupState.Count == 0 || LocalShapeCanvas == null)
                return false;
            
            // Create redo record (shapes after ungroup)
            var currentShapes = GetShapesFromState(_afterGroupState ?? _beforeGroupState);
            // Shapes no longer on the canvas are skipped. If none are found, no redo record is
            // added, but the restore below still runs.
            if (currentShapes.Count > 0)
            {
                var shapeObjects = currentShapes
                    .Where(s => s != null && s.LocalSketchViewShape != null)
                    .Select(s => s.LocalSketchViewShape.gameObject)
                    .ToList();
                
                if (shapeObjects.Count > 0)
                {
                    var cameraPos = Sketch.Core.SketchCameraManager.Instance.StereoCamera.transform.position;
                    var cameraDir = Sketch.Core.SketchCameraManager.Instance.StereoCamera.transform.eulerAngles;
                    
                    var newRecord = new DesignEditorState(
                        LocalShapeCanvas,
                        shapeObjects,
                        null,
                        DataModel.UndoRedoType.Ungroup,
                        cameraPos,
                        cameraDir,
                        false,
                        DataModel.PrecisionType.precision_2,
                        LocalShapeCanvas.editCanvasSaveInfo.lastChange,
                        CyneRa.Legacy.SocialManager.Instance.m_sUsername,
                        "");
                    
                    RedoRecords.Add(newRecord);
                }
            }
            
            // Restore group state (restore original group UIDs - all shapes back in group)
            RestoreGroupState(_beforeGroupState);
            
            // Returns true even when no redo record was added.
            return true;
        }
        
        /// <summary>
        /// Writes an empty UID and a false king flag straight into each shape's model base, which
        /// removes the shape from its group. Null shapes and shapes without a view are skipped.
        /// </summary>
        private void ApplyUngroup()
        {
            // Remove all shapes from group by clearing group UID
            foreach (var shape in TargetShapes)
            {
                if (shape == null || shape.LocalSketchViewShape == null)
                    continue;
                
                shape.LocalSketchViewShape.dataModelShape.modelBase.groupUID = string.Empty;
                shape.LocalSketchViewShape.dataModelShape.modelBase.isGroupKing = false;
            }
        }
        
        /// <summary>
        /// Keys are the model's shapeID, so a shape listed twice keeps one entry, and the later
        /// write wins. Example: shapes 4, 7 and 9 in group "g", with 4 as king, give {4:("g",true),
        /// 7:("g",false), 9:("g",false)}.
        /// </summary>
        private Dictionary<int, (string groupUID, bool isGroupKing)> CaptureGroupState(List<SolidShape> shapes)
        {
            var state = new Dictionary<int, (string, bool)>();
            
            foreach (var shape in shapes)
            {
                if (shape == null || shape.LocalSketchViewShape == null)
                    continue;
                
                var viewShape = shape.LocalSketchViewShape;
                var shapeID = viewShape.dataModelShape.modelBase.shapeID;
                var modelBase = viewShape.dataModelShape.modelBase;
                state[shapeID] = (modelBase.groupUID, modelBase.isGroupKing);
            }
            
            return state;
        }
        
        /// <summary>
        /// Each saved ID is looked up on the canvas again instead of holding object references. IDs
        /// missing from the canvas, or objects without a ViewShape component, are skipped without
        /// error.
        /// </summary>
        private void RestoreGroupState(Dictionary<int, (string groupUID, bool isGroupKing)> savedState)
        {
            if (savedState == null || LocalShapeCanvas == null)
                return;
            
            foreach (var kvp in savedState)
            {
                var shapeObject = LocalShapeCanvas.GetExistingShapeFromCanvasById(kvp.Key);
                if (shapeObject == null)
                    continue;
                
                var viewShape = shapeObject.GetComponent<ViewShape>();
                if (viewShape == null)
                    continue;
                
                viewShape.dataModelShape.modelBase.groupUID = kvp.Value.groupUID;
                viewShape.dataModelShape.modelBase.isGroupKing = kvp.Value.isGroupKing;
            }
        }
        
        /// <summary>
        /// Turns IDs into the SolidShape that owns each SketchViewShape. A null state or canvas
        /// gives an empty list, so callers can test Count without a null check.
        /// </summary>
        private List<SolidShape> GetShapesFromState(Dictionary<int, (string groupUID, bool isGroupKing)> state)
        {
            var shapes = new List<SolidShape>();
            if (state == null || LocalShapeCanvas == null)
                return shapes;
            
            foreach (var kvp in state)
            {
                var viewShape = LocalShapeCanvas.GetExistingShapeFromCanvasById(kvp.Key);
                if (viewShape == null)
                    continue;
                
                var sketchViewShape = viewShape.GetComponent<SketchViewShape>();
                if (sketchViewShape != null && sketchViewShape.ParentSolidShape != null)
                {
                    shapes.Add(sketchViewShape.ParentSolidShape);
                }
            }
            return shapes;
        }
        
        #endregion
    }
}
