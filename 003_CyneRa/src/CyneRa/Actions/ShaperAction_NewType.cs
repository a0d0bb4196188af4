/*
 * Adds a shape to the canvas in one of two modes, chosen by whether a DesignEditorState was
 * passed. In user mode, built from a mesh id, position and scale plus optional font and text, the
 * action calls AddShape and adds a fresh state to UndoRecords. In data mode, it replays a recorded
 * state by restoring its shapes, and undoes the step by removing them with a red flash. Execute
 * and UnExecute choose the mode by checking LocalDesignEditorState for null and pass the resulting
 * bool to the callback.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using DataModel;
using DG.Tweening;
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.Actions
{
    public class ShaperAction_NewType : ShaperReplayAction
    {
        /// <summary>
        /// These properties are set only by the two user-mode constructors; the state-based
        /// constructor leaves their defaults.
        /// </summary>
        public string UniqueMeshId { get; private set; }
        public Vector3 OverridePosition { get; private set; }
        public float OverrideScale { get; private set; }
        public bool IsDrawnShape { get; private set; }
        public bool IsText { get; private set; }
        public string FontName { get; private set; } = string.Empty;
        public string TextContent { get; private set; } = string.Empty;
        /// <summary>
        /// Holds the object returned by AddShape in DoActionBasedOnUser, or null if that call
        /// failed.
        /// </summary>
        public GameObject LastUserAddedGameobject { get; private set; }

        public ShaperAction_NewType(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition)
            : base(stateInfo, targetShaper, ReplayManager.Instance, withTransition,
                DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime) {}

        /// <summary>
        /// Passes a null state and withTransition true, so Execute takes the user path.
        /// isDrawnShape selects NewDrawnShape or CreateNew as the action type of the recorded
        /// state.
        /// </summary>
        public ShaperAction_NewType(string uniqueMeshId, Vector3 overridePosition, float overrideScale,
            ShapeCanvas targetShaper, bool isDrawnShape = false)
            : base(null, targetShaper, ReplayManager.Instance, true,
                DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime)
        {
            UniqueMeshId = uniqueMeshId;
            OverridePosition = overridePosition;
            OverrideScale = overrideScale;
            IsDrawnShape = isDrawnShape;
        }

        /// <summary>
        /// The text variant sets IsText and leaves IsDrawnShape false, so its record uses
        /// CreateNew.
        /// </summary>
        public ShaperAction_NewType(string uniqueMeshId, Vector3 overridePosition, float overrideScale,
            ShapeCanvas targetShaper, string fontName, string text)
            : base(null, targetShaper, ReplayManager.Instance, true,
                DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime)
        {
            UniqueMeshId = uniqueMeshId;
            OverridePosition = overridePosition;
            OverrideScale = overrideScale;
            IsText = true;
            FontName = fontName;
            TextContent = text;
        }

        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            var successAction = false;
            // A null state means the action was built from user input rather than from a recorded
            // state.
            if (LocalDesignEditorState == null)
            {
                successAction = DoActionBasedOnUser();
            }
            else
            {
                successAction = DoActionBasedOnDataState();
            }

            onExecuteComplete?.Invoke(successAction, null);
        }

        public override async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            var successAction = false;
            if (LocalDesignEditorState == null)
            {
                successAction = UnDoActionBasedOnUser();
            }
            else
            {
                successAction = UnDoActionBasedOnDataState();
            }

            onUnExecuteComplete?.Invoke(successAction, null);
        }

        /// <summary>
        /// Builds a new state from the shape ids, a copied relatedShapeIDList and the template's
        /// action, camera, resize and precision fields, taking lastChange from the canvas instead
        /// of the template.
        /// </summary>
        protected override DesignEditorState CloneRecord(DesignEditorState templateState)
        {
            var listLatest = System.Linq.Enumerable.Select(templateState.shapeStatesList, x => x.shapeID).ToList();
            var relatedListLatest = new System.Collections.Generic.List<int>(templateState.relatedShapeIDList);

            return new DesignEditorState(LocalShapeCanvas, listLatest, relatedListLatest, templateState.actionType,
                templateState.cameraPos, templateState.cameraDir, templateState.resizeMode, templateState.precisionType,
                LocalShapeCanvas.editCanvasSaveInfo.lastChange, templateState.username);
        }

        /// <summary>
        /// Returns false without adding an undo record when no recorded shape could be restored.
        /// </summary>
        protected override bool DoActionBasedOnDataState()
        {
            var transitionSequences = DOTween.Sequence();
            var foundValidObjectFromCloneRecords = RetrieveObjects(LocalDesignEditorState, ref transitionSequences);
            if (foundValidObjectFromCloneRecords == false)
            {
                return false;
            }

            var actionStartRecord = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(actionStartRecord);
            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
                TransitionSequences.Join(transitionSequences);
            }

            return true;
        }

        /// <summary>
        /// Adds the redo record first and returns true even when none of the shapes is found on the
        /// canvas.
        /// </summary>
        protected override bool UnDoActionBasedOnDataState()
        {
            var tempRecord = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(tempRecord);
            var transitionSequences = DOTween.Sequence();
            foreach (var shape in LocalDesignEditorState.shapeStatesList)
            {
                var tempObjectToDestroy = LocalShapeCanvas.GetExistingShapeFromCanvasById(shape.shapeID);
                if (tempObjectToDestroy == null)
                {
                    continue;
                }

                if (WithTransition == false)
                {
                    LocalShapeCanvas.RemoveShape(tempObjectToDestroy, false);
                    continue;
                }

                // The shape is removed with the default flag, outlined instantly, then flashed red
                // and black four times at 0.1 s per step, 0.8 s in all, before Delete runs.
                var tempViewShape = tempObjectToDestroy.GetComponent<ViewShape>();
                LocalShapeCanvas.RemoveShape(tempObjectToDestroy);
                var tempMaterial = tempViewShape.HighlightShape(LocalReplayManager.outlineOnlyMat, false, 0f);
                var shapeTransition = DOTween.Sequence();
                for (var i = 0; i < 4; i++)
                {
                    shapeTransition.Append(tempMaterial.DOColor(Color.red, 0.1f));
                    shapeTransition.Append(tempMaterial.DOColor(new Color(0f, 0f, 0f, 0f), 0.1f));
                }

                shapeTransition.OnComplete(tempViewShape.Delete);
                transitionSequences.Join(shapeTransition);
            }

            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
                TransitionSequences.Join(transitionSequences);
            }

            return true;
        }

        /// <summary>
        /// A null or empty mesh id returns false without touching the canvas or the records.
        /// </summary>
        protected override bool DoActionBasedOnUser()
        {
            if (string.IsNullOrEmpty(UniqueMeshId))
            {
                return false;
            }

            // A cached mesh gets its base data loaded before AddShape if that data is not loaded
            // yet. If the mesh is not cached at all, AddShape is still called.
            var tempShape_LocalCache = MeshManager.Instance.GetMeshData(UniqueMeshId);
            if (tempShape_LocalCache != null)
            {
                if (tempShape_LocalCache.isBaseDataLoaded == false)
                {
                    tempShape_LocalCache.GetBaseData();
                }
            }

            // AddShape receives an empty first argument, the override position, the text settings,
            // false and the override scale.
            LastUserAddedGameobject = LocalShapeCanvas.AddShape(string.Empty, UniqueMeshId, OverridePosition, IsText, FontName, TextContent, false, OverrideScale);
            if (LastUserAddedGameobject == null)
            {
                return false;
            }

            // The undo record is built from the newly added object, with zero vectors for both
            // camera arguments and the current username.
            var newDesignEditorState = new DesignEditorState(LocalShapeCanvas, LastUserAddedGameobject, IsDrawnShape ? UndoRedoType.NewDrawnShape : UndoRedoType.CreateNew, Vector3.zero
                , Vector3.zero, LocalShapeCanvas.editCanvasSaveInfo.lastChange, SocialManager.Instance.m_sUsername);
            UndoRecords.Add(newDesignEditorState);

            // User-mode constructors always pass true for transitions, so the sound plays on this
            // path, but no tween is added.
            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(newDesignEditorState.actionType);
            }

            return true;
        }

        /// <summary>
        /// Returns whether at least one shape came back; the animation for each restored shape is
        /// handed to PostReplayAction.
        /// </summary>
        private bool RetrieveObjects(DesignEditorState targetDesignState, ref Sequence transitionSequences)
        {
            var anyValidObjectCloned = false;
            foreach (var shape in targetDesignState.shapeStatesList)
            {
                var tempReEnabledViewShape = LocalShapeCanvas.UnDoDeletedObject(shape);
                if (tempReEnabledViewShape == null)
                {
                    continue;
                }

                anyValidObjectCloned = true;
                if (WithTransition == false)
                {
                    continue;
                }

                PostReplayAction(tempReEnabledViewShape, ref transitionSequences);
            }

            return anyValidObjectCloned;
        }

        /// <summary>
        /// showReplay outlines the shape with the true flag over TransitionTime at sequence start.
        /// matchReplay hides the shape now and outlines it instantly at start. Other reasons only
        /// shake. The shake lasts TransitionTime / 2, so 0.5 s for a TransitionTime of 1.
        /// </summary>
        private void PostReplayAction(ViewShape tempReEnabledViewShape, ref Sequence transitionSequences)
        {
            var shapeTransition = DOTween.Sequence();
            switch (LoadingReason)
            {
                case DesignManager.DesignLoadReason.showReplay:
                    shapeTransition.OnStart(() =>
                    {
                        tempReEnabledViewShape.HighlightShape(LocalReplayManager.outlineOnlyMat, true, TransitionTime);
                    });
                    break;
                case DesignManager.DesignLoadReason.matchReplay:
                    tempReEnabledViewShape.Hide(true);
                    shapeTransition.OnStart(() =>
                    {
                        tempReEnabledViewShape.HighlightShape(LocalReplayManager.outlineOnlyMat, false, 0f);
                    });
                    break;
            }

            shapeTransition.Append(tempReEnabledViewShape.transform.DOShakeScale(TransitionTime / 2f, 0.25f, 50));
            transitionSequences.Join(shapeTransition);
        }
    }
}
