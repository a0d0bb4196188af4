/*
 * Snaps a set of solid shapes to a magnet point as one undoable action, or replays a recorded
 * snap. Execute and UnExecute choose the path by whether LocalDesignEditorState is null. On the
 * user path the shapes rotate about an anchor and are then shifted so the anchor lands
 * MagnetDistance in front of the magnet. On the recorded path the shape states stored in that
 * state are applied to the canvas. Each path adds a DesignEditorState to UndoRecords or
 * RedoRecords before it changes any shape.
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
    public class StereoAction_MagnetShape : StereoAction
    {
        /// <summary>
        /// Shapes moved on the user path; null entries are skipped in every loop, and a null or
        /// empty list makes the action fail.
        /// </summary>
        public List<SolidShape> TargetSolidShapes { get; private set; }
        public Vector3 MagnetPosition { get; private set; }
        public Quaternion MagnetRotation { get; private set; }
        public Vector3 AnchorPosition { get; private set; }
        public Quaternion AnchorRotation { get; private set; }
        /// <summary>
        /// Distance along the magnet's forward axis at which the anchor is placed; zero puts the
        /// anchor exactly on MagnetPosition.
        /// </summary>
        public float MagnetDistance { get; private set; }

        // Constructor for a recorded state
        public StereoAction_MagnetShape(DesignEditorState stateInfo, SketchShapeCanvas targetShapeCanvas, bool withTransition) : base(
            stateInfo, targetShapeCanvas, withTransition)
        {
        }

        // Constructor for User Behaviour (Uses List<SolidShape>)
        public StereoAction_MagnetShape(List<SolidShape> targetSolidShapes,
            Vector3 magnetPosition, Quaternion magnetRotation,
            Vector3 anchorPosition, Quaternion anchorRotation, float magnetDistance,
            SketchShapeCanvas targetShapeCanvas, bool withTransition) : base(null, targetShapeCanvas, withTransition)
        {
            TargetSolidShapes = targetSolidShapes;
            MagnetPosition = magnetPosition;
            MagnetRotation = magnetRotation;
            AnchorPosition = anchorPosition;
            AnchorRotation = anchorRotation;
            MagnetDistance = magnetDistance;
        }

        /// <summary>
        /// No work is awaited here; the callback gets the chosen path's result and a null payload,
        /// and it receives false only when a guard in that path fails.
        /// </summary>
        public override async UniTask Execute(System.Action<bool, object> onExecuteComplete)
        {
            bool success = false;

            // A null state means the action was built with the user constructor, so the stored
            // magnet and anchor values drive the change.
            if (LocalDesignEditorState == null)
            {
                success = DoActionBasedOnUser();
            }
            else
            {
                success = DoActionBasedOnDataState();
            }

            onExecuteComplete?.Invoke(success, null);
        }

        public override async UniTask UnExecute(System.Action<bool, object> onUnExecuteComplete)
        {
            bool success = false;

            if (LocalDesignEditorState == null)
            {
                success = UnDoActionBasedOnUser();
            }
            else
            {
                success = UnDoActionBasedOnDataState();
            }

            onUnExecuteComplete?.Invoke(success, null);
        }

        /// <summary>
        /// Rebuilds a state from the template's shape IDs alone: related shape IDs are dropped, the
        /// canvas's current lastChange replaces the template's, and the parent id is left empty,
        /// while the other settings are copied from the template.
        /// </summary>
        protected override DesignEditorState CloneRecord(DesignEditorState templateState)
        {
            List<int> extrusionShapeIDList = templateState.shapeStatesList.Select(x => x.shapeID).ToList();

            DesignEditorState returnedState =
                new DesignEditorState(LocalShapeCanvas,
                    extrusionShapeIDList,
                    null,
                    templateState.actionType, templateState.cameraPos, templateState.cameraDir,
                    templateState.resizeMode, templateState.precisionType,
                    LocalShapeCanvas.editCanvasSaveInfo.lastChange, templateState.username, string.Empty);

            return returnedState;
        }

        private bool DoActionBasedOnDataState()
        {
            if (LocalDesignEditorState == null)
            {
                return false;
            }

            // Captures a clone of the current shape states as the undo record first, then restores
            // the recorded shape states.
            DesignEditorState cloned = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(cloned);

            foreach (UndoRedoState state in LocalDesignEditorState.shapeStatesList)
            {
                state.ExtractBufferInfoToShapesInCanvas();
            }

            return true;
        }

        private bool UnDoActionBasedOnDataState()
        {
            if (LocalDesignEditorState == null)
            {
                return false;
            }

            // The snapshot goes to RedoRecords, and then the same recorded shape states that
            // DoActionBasedOnDataState applies are applied again.
            DesignEditorState cloned = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(cloned);

            foreach (UndoRedoState state in LocalDesignEditorState.shapeStatesList)
            {
                state.ExtractBufferInfoToShapesInCanvas();
            }

            return true;
        }

        private bool DoActionBasedOnUser()
        {
            if (TargetSolidShapes == null || TargetSolidShapes.Count == 0 || LocalShapeCanvas == null)
            {
                return false;
            }

            // Null entries are dropped so the undo record lists only live GameObjects; if every
            // entry is null the action fails before any record is added.
            List<GameObject> targetshapes = TargetSolidShapes.Where(s => s != null).Select(s => s.gameObject).ToList();
            if (targetshapes.Count == 0)
            {
                return false;
            }

            Vector3 cameraPos = SketchCameraManager.Instance.StereoCamera.transform.position;
            Vector3 cameraDir = SketchCameraManager.Instance.StereoCamera.transform.eulerAngles;

            // Built before any transform changes, so UnDoActionBasedOnUser can put each shape back
            // where it stood; the stereo camera pose is stored with it.
            DesignEditorState undoRecord = new DesignEditorState(LocalShapeCanvas, targetshapes, null,
                UndoRedoType.MAGNETSHAPE, cameraPos, cameraDir, false, PrecisionType.MINUSCULE,
                LocalShapeCanvas.editCanvasSaveInfo.lastChange,
                SocialManager.Instance.m_sUsername, string.Empty);
            UndoRecords.Add(undoRecord);

            Quaternion inverseOldRot = Quaternion.Inverse(AnchorRotation);
            // Rotation that turns the anchor orientation into the magnet orientation. Example: an
            // identity anchor and a magnet turned 90 degrees about Y give a 90-degree delta, so
            // each shape orbits 90 degrees about a vertical axis through AnchorPosition.
            Quaternion deltaRot = MagnetRotation * inverseOldRot;

            // 1. Rotate each shape around anchor
            foreach (SolidShape shape in TargetSolidShapes)
            {
                if (shape == null) continue;

                Quaternion originalRot = shape.transform.rotation;

                // The orbit uses deltaRot applied to world up as its axis and the delta's Y Euler
                // angle as its angle; AnchorPosition is the pivot and so does not move, which step
                // 2 depends on.
                shape.transform.RotateAround(AnchorPosition, deltaRot * Vector3.up, deltaRot.eulerAngles.y);

                // The full delta is then applied to the orientation held before the orbit, so it
                // is turned only once.
                Quaternion newWorldRot = deltaRot * originalRot;
                shape.transform.rotation = newWorldRot;
            }

            // 2. Position shapes (Centering on hit point)
            Vector3 anchorDelta = MagnetPosition + (MagnetRotation * Vector3.forward * MagnetDistance) - AnchorPosition;
            foreach (SolidShape shape in TargetSolidShapes)
            {
                if (shape == null) continue;
                shape.transform.position += anchorDelta;
            }

            return true;
        }

        private bool UnDoActionBasedOnUser()
        {
            // Needs a record from a prior user-path Execute; the last undo record is read here but
            // never removed from UndoRecords.
            if (UndoRecords.Count == 0 || LocalShapeCanvas == null)
            {
                return false;
            }

            DesignEditorState undoRecord = UndoRecords[UndoRecords.Count - 1];

            // Shapes are looked up on the canvas by their stored IDs, and any ID with no shape
            // left on the canvas is skipped.
            List<GameObject> targetshapes = undoRecord.shapeStatesList
                .Select(s => LocalShapeCanvas.GetExistingShapeFromCanvasById(s.shapeID))
                .Where(go => go != null)
                .ToList();

            // A redo record of the current pose is taken only when at least one recorded shape
            // still exists, but the recorded states are applied either way and the method returns
            // true.
            if (targetshapes.Count > 0)
            {
                Vector3 cameraPos = SketchCameraManager.Instance.StereoCamera.transform.position;
                Vector3 cameraDir = SketchCameraManager.Instance.StereoCamera.transform.eulerAngles;

                DesignEditorState redoRecord = new DesignEditorState(LocalShapeCanvas, targetshapes, null,
                    UndoRedoType.MAGNETSHAPE, cameraPos, cameraDir, false, PrecisionType.MINUSCULE,
                    LocalShapeCanvas.editCanvasSaveInfo.lastChange,
                    SocialManager.Instance.m_sUsername, string.Empty);
                RedoRecords.Add(redoRecord);
            }

            foreach (UndoRedoState state in undoRecord.shapeStatesList)
            {
                state.ExtractBufferInfoToShapesInCanvas();
            }

            return true;
        }
    }
}
