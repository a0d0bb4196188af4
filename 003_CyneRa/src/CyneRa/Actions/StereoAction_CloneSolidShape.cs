/*
 * Clones a list of solid shapes on a shape canvas as one undoable action. Execute checks the list,
 * the canvas and its save info, and then CloneSolidShape copies each shape's data model through a
 * serialize and deserialize round trip. Each copy gets a fresh shape ID and an offset position,
 * and its object is built on the canvas while the source shape plays a jump-and-shake tween. The
 * new objects share one InkClone record in UndoRecords, are selected, and get their selection
 * visuals a frame later. ApplyToHistory later moves the pending records into the canvas's undo and
 * redo stacks.
 */
using Cysharp.Threading.Tasks;
using DarkTonic.MasterAudio;
using DataModel;
using DG.Tweening;
using CyneRa.Legacy;
using Sketch.Components;
using Sketch.Core;
using Sketch.Helper;
using Sketch.UI.ContextWheel;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Actions
{
    public class StereoAction_CloneSolidShape : StereoAction
    {
        public List<SolidShape> TargetSolidShapes { get; private set; }

        public StereoAction_CloneSolidShape(List<SolidShape> targetSolidShapes, SketchShapeCanvas targetShapeCanvas, bool withTransition) : base(null, targetShapeCanvas, withTransition)
        {
            TargetSolidShapes = targetSolidShapes;
        }

        /// <summary>
        /// Nothing is awaited, so this completes synchronously. The callback's first value is true
        /// on every path; its second value is false when a check fails and true once cloning has
        /// run.
        /// </summary>
        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            bool isCloneSuccess = true;

            //check if no clone shapes objects
            if (TargetSolidShapes == null)
            {
                isCloneSuccess = false;
            }
            //no target objects input
            else if (TargetSolidShapes.Count == 0)
            {
                isCloneSuccess = false;
            }

            //no target shape canvas found
            if (LocalShapeCanvas == null)
            {
                isCloneSuccess = false;
            }
            //no edit canvas save data found
            else if (LocalShapeCanvas.editCanvasSaveInfo == null)
            {
                isCloneSuccess = false;
            }

            // Every check above runs before this point, so any failed one ends here with (true,
            // false), and nothing is cloned or recorded.
            if (!isCloneSuccess)
            {
                onExecuteComplete?.Invoke(true, false);
                return;
            }

            CloneSolidShape(TargetSolidShapes);
            onExecuteComplete?.Invoke(true, true);
        }

        /// <summary>
        /// With no state record (a user action), only one kind of record may be pending. Redo
        /// records are appended and the undo stack cleared, or undo records are appended and the
        /// redo stack cleared, and lastChange is then stamped with the current ticks, even when
        /// both lists are empty. Both kinds at once is logged and nothing is applied. With a state
        /// record (a replay), both kinds are appended, and neither stack is cleared nor lastChange
        /// touched.
        /// </summary>
        public override void ApplyToHistory()
        {
            if (LocalShapeCanvas == null)
            {
                return;
            }

            //apply based on data state
            if (LocalDesignEditorState == null)
            {
                if (RedoRecords.Count > 0 && UndoRecords.Count > 0)
                {
                    Debug.LogError("Error: unble to apply both redo and undo action records from user at the same time...");
                    return;
                }

                if (RedoRecords.Count > 0)
                {
                    LocalShapeCanvas.redoStates.AddRange(RedoRecords);
                    LocalShapeCanvas.undoStates.Clear();
                }
                else if (UndoRecords.Count > 0)
                {
                    LocalShapeCanvas.undoStates.AddRange(UndoRecords);
                    LocalShapeCanvas.redoStates.Clear();
                }

                LocalShapeCanvas.editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
            }
            else //apply based on action
            {
                if (RedoRecords.Count > 0)
                {
                    LocalShapeCanvas.redoStates.AddRange(RedoRecords);
                }

                if (UndoRecords.Count > 0)
                {
                    LocalShapeCanvas.undoStates.AddRange(UndoRecords);
                }
            }
        }

        #region Private Methods
        /// <summary>
        /// Stamps the record with the stereo camera's current world position and Euler angles, the
        /// canvas's lastChange and the local user name. It relies on editCanvasSaveInfo, which
        /// Execute has already checked; relatedShapeIDs defaults to null and parent_id to an empty
        /// string.
        /// </summary>
        private DesignEditorState CreateUndoRecord(List<GameObject> undoObjects, UndoRedoType type, string parent_id = "", List<int> relatedShapeIDs = null)
        {
            Vector3 cameraPos = SketchCameraManager.Instance.StereoCamera.transform.position;
            Vector3 cameraDir = SketchCameraManager.Instance.StereoCamera.transform.eulerAngles;

            return new DesignEditorState(LocalShapeCanvas, undoObjects, relatedShapeIDs, type, cameraPos, cameraDir, false, PrecisionType.Not, LocalShapeCanvas.editCanvasSaveInfo.lastChange,
                SocialManager.Instance.m_sUsername, parent_id);
        }

        /// <summary>
        /// clones the selected target solid shapes
        /// </summary>
        /// <param name="shapesToClone"></param>
        private void CloneSolidShape(List<SolidShape> shapesToClone)
        {
            if (shapesToClone == null) return;

            if (shapesToClone.Count == 0) return;

            // A group ID is made only when several shapes are cloned together. Three sources give
            // three clones sharing one groupUID, while a single source gives a clone with an empty
            // groupUID.
            string groupUID = shapesToClone.Count > 1 ? SocialManager.Instance.GenerateGUID() : string.Empty;

            //play cloned sound effect
            MasterAudio.PlaySoundAndForget("CopyShape");

            //ani
            Sequence seq = DOTween.Sequence();

            List<GameObject> undoShapeObjects = new List<GameObject>();
            List<int> relatedShapeIDs = new List<int>();

            //1. find clone offset
            Vector3 cloneSpaceOffset = AdvanceModuleHelper.SnapRuntimeSettings.Clone3DOffset;
            Vector3 expectCloneOffset = Sketch_ClonePreviewRenderHelper.ResolveCloneFrameDelta(shapesToClone, cloneSpaceOffset);

            //2. for each clone objects
            for (int i = 0; i < shapesToClone.Count; i++)
            {
                SolidShape targetShape = shapesToClone[i];

                SketchViewShape targetSketchViewShape = targetShape.LocalSketchViewShape;
                int relatedShapeID = targetSketchViewShape.dataModelShape.modelBase.shapeID;
                relatedShapeIDs.Add(relatedShapeID);

                Transform targetShapeTransform = targetShape.transform;
                Vector3 cachedScale = targetShapeTransform.localScale;
                Vector3 cachedPosition = targetShapeTransform.localPosition;

                //2.x scale item to smaller
                targetShapeTransform.localScale *= 0.8f;

                // The source shape, not the clone, is animated: it is shrunk to 80% at once, jumps
                // back to its cached position (height 1.875, one jump, 0.5 s) and is then shaken.
                // Jumps and shakes from all loop passes are appended one after another, but Insert
                // uses the absolute time 0.2 s, so every shape's scale restore starts then,
                // whatever its place in the sequence.
                seq.Append(targetShapeTransform.DOLocalJump(cachedPosition, 1.875f, 1, 0.5f));
                seq.Insert(0.2f, targetShapeTransform.DOScale(cachedScale, 0.3f).SetEase(Ease.OutQuad));

                seq.Append(targetShapeTransform.DOShakeScale(0.3f, 0.3f, 50, 50f));

                //clone data shape object
                byte[] originBytes = targetSketchViewShape.dataModelShape.DoSerialize();

                // The clone's model is built from the source's bytes rather than sharing the
                // source's instance, so the modelBase edits below are made on the copy.
                DataModelShape cloneDataModelShape = new DataModelShape();
                cloneDataModelShape.DoDeserialize(originBytes);

                //generate new shape id
                DataModelShape.lastShapeID++;
                // The static counter is bumped before use, so IDs keep rising: with lastShapeID at
                // 41 and two sources, the clones get 42 and 43.
                cloneDataModelShape.modelBase.shapeID = DataModelShape.lastShapeID;

                cloneDataModelShape.modelBase.groupUID = groupUID;

                //CRITICAL: create a new mesh and assign it to the cloned data model shape if the current shape is a text op
                if (cloneDataModelShape.modelBase.isText)
                {
                    // Text shapes refer to a mesh by meshUID. That mesh is cloned under a new GUID
                    // and registered with MeshManager, so the clone points at its own mesh entry.
                    DataModelMesh targettMesh = MeshManager.Instance.GetMeshData(cloneDataModelShape.modelBase.meshUID);
                    DataModelMesh currentClonedMesh = targettMesh.Clone();

                    currentClonedMesh.uniqueID = SocialManager.Instance.GenerateGUID();
                    cloneDataModelShape.modelBase.meshUID = currentClonedMesh.uniqueID;

                    MeshManager.Instance.AddMeshData(currentClonedMesh);
                }

                //set position, with offset
                Vector3 expectClonedShapePosition = GetExpectCloneShapePosition(targetShape, expectCloneOffset);

                // The source's world position plus the shared offset, e.g. a source at (1, 0, 2)
                // with an offset of (0.5, 0, 0) gives (1.5, 0, 2).
                cloneDataModelShape.SetPosition(0f, expectClonedShapePosition);

                //build gameobject 
                GameObject cloneShape = LocalShapeCanvas.AddShapeWithDataShape_Legacy(cloneDataModelShape,
                DrawingManager.SolidObjectsParentRoot.gameObject, false, true, false, true, 0f, false);

                undoShapeObjects.Add(cloneShape);
            }

            //3. record undo 
            if (undoShapeObjects.Count > 0)
            {
                DesignEditorState undoDesignEditorState = CreateUndoRecord(undoShapeObjects, UndoRedoType.InkClone, string.Empty, relatedShapeIDs);
                UndoRecords.Add(undoDesignEditorState);
            }

            //select resulting shapes
            if (undoShapeObjects.Count > 0)
            {
                List<SketchInteractableElement> newSketchInteractableElements = new List<SketchInteractableElement>();
                List<SolidShape> clonedSolidShapes = new List<SolidShape>();
                foreach (GameObject cxx in undoShapeObjects)
                {
                    // A clone joins the selection only if a SolidShape is found under its object
                    // and has an attached interactable.
                    SolidShape clonedSolidShape = cxx.GetComponentInChildren<SolidShape>();
                    if (clonedSolidShape != null && clonedSolidShape.AttachedSketchInteractable != null)
                    {
                        newSketchInteractableElements.Add(clonedSolidShape.AttachedSketchInteractable);
                        clonedSolidShapes.Add(clonedSolidShape);
                    }
                }

                if (newSketchInteractableElements.Count > 0)
                {
                    SketchInteractableElement.SetSelectedObjects(newSketchInteractableElements);
                    ApplyCloneSelectionVisualsNextFrame(clonedSolidShapes).Forget();
                }
            }

            seq.Play();
        }
        #endregion

        /// <summary>
        /// Returns Vector3.zero when the shape is null or destroyed, per Unity's object truth test;
        /// otherwise it returns the world position plus the offset.
        /// </summary>
        private Vector3 GetExpectCloneShapePosition(SolidShape cloneTargetShape, Vector3 offset)
        {
            if (!cloneTargetShape)
            {
                return Vector3.zero;
            }

            return cloneTargetShape.transform.position + offset;
        }

        /// <summary>
        /// Waits one frame after selection. Then, only while the sketch state is Move3DShape, it
        /// calls SetVisuals(false, true) on each clone that still exists and is still selected;
        /// clones deselected or destroyed in that frame are skipped.
        /// </summary>
        private async UniTaskVoid ApplyCloneSelectionVisualsNextFrame(List<SolidShape> clonedSolidShapes)
        {
            if (clonedSolidShapes == null || clonedSolidShapes.Count == 0)
            {
                return;
            }

            await UniTask.NextFrame();

            if (DrawingManager.CurrentSketchState != SketchStateType.Move3DShape)
            {
                return;
            }

            foreach (SolidShape solidShape in clonedSolidShapes)
            {
                if (solidShape == null || !solidShape.IsSelected)
                {
                    continue;
                }

                solidShape.SetVisuals(false, true);
            }
        }
    }
}
