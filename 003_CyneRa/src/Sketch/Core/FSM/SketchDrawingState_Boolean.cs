/*
 * Runs a two-step boolean tool on solid shapes. In the first step, left-clicks on solids toggle
 * them into the cut set; in the second, they go into the source set. Each click adds or removes
 * the clicked shape's whole group. OnPlayerConfirmSelection moves from cut selection to source
 * selection and then sends both sets to PerformBoolean. When the callback returns, the result may
 * be recoloured to match the first source shape, and the result is handed to the move state. The
 * selection step is held in a static property, and every change to it is broadcast through a
 * static event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Custom.ContextWheel;
using Custom.Tool;
using CyneRa.Actions;
using CyneRa.Common;
using MCut_Dotnet;
using Newtonsoft.Json.Serialization;
using Obvious.Soap;
using Sketch.Components;
using Sketch.UI;
using Sketch.UI.ContextWheel;
using UnityEngine;

namespace Sketch.Core.FSM
{
    public class SketchDrawingState_Boolean : SketchDrawingState_3DBaseState
    {
        /// <summary>
        /// These static events let the UI follow the selection step and both shape sets without
        /// holding a reference to this state.
        /// </summary>
        public static Action<SketchDrawingBooleanStateType> OnSketchDrawingBooleanStateChanged;
        public static Action<HashSet<SolidShape>> OnSelectedCutShapesChanged;
        public static Action<HashSet<SolidShape>> OnSelectedSourceShapesChanged;
        /// <summary>
        /// This field is static, so the current step is shared by every instance of this state.
        /// </summary>
        private static SketchDrawingBooleanStateType _booleanSelectionState;
        public McutOperationType OperationType { get; set; }

        public static SketchDrawingBooleanStateType BooleanSelectionState
        {
            get => _booleanSelectionState;
            // The setter raises the change event on every assignment, even when the value is the
            // same.
            set
            {
                _booleanSelectionState = value;
                OnSketchDrawingBooleanStateChanged?.Invoke(_booleanSelectionState);
            }
        }

        public override string TutorialKey => "3DTool_Boolean";

        public HashSet<SolidShape> SelectedCutShapes { get; private set; } = new HashSet<SolidShape>();
        public HashSet<SolidShape> SelectedSourceShapes { get; private set; } = new HashSet<SolidShape>();

        /// <summary>
        /// Per-channel value that, together with an alpha of 255, marks a source colour as the
        /// default one, which the result is not recoloured to.
        /// </summary>
        private byte _defaultColorValue = 200;

        public SketchDrawingState_Boolean(SketchStateType _nextState) : base(_nextState)
        {
            StateType = SketchStateType.Boolean3DShape;
        }

        /// <summary>
        /// Selection is cleared and the context wheel is disabled before base.Enter runs, so clicks
        /// go to picking solids; each entry starts at the cut-selection step.
        /// </summary>
        public override void Enter()
        {
            PolytopeShape.Deselect();
            GenericContextWheelInteractable.AllowInteractable = false;
            BooleanSelectionState = SketchDrawingBooleanStateType.SelectingCutShapes;
            base.Enter();
            PlayFirstTimeTutorialVideo();
        }

        public override void Update()
        {
            base.Update();
            // A release over UI, or a click handled as an empty-space exit, must not also toggle a
            // shape.
            if (UICanvasHelper.IsPointerOnUI("UI")) return;
            if (TryExitOnEmptySpaceClick()) return;

            if (Input.GetMouseButtonUp(0))
            {
                // Only colliders on the "3DScene" layer with the "SplineSolid" tag that carry a
                // SketchSolidInteractable count as solid hits.
                if (Physics.Raycast(SketchCameraManager.Instance.StereoCamera.ScreenPointToRay(Input.mousePosition),
                        out RaycastHit hitInfo, Mathf.Infinity, LayerMask.GetMask("3DScene")))
                {
                    if (hitInfo.collider.CompareTag("SplineSolid"))
                    {
                        SketchSolidInteractable solidMesh = hitInfo.collider.GetComponent<SketchSolidInteractable>();
                        if (solidMesh != null)
                        {
                            SolidShape target = solidMesh.parentSolidShape;
                            // Clicking one grouped shape selects or deselects all members of its
                            // group together.
                            var targetShapes = SketchGroupHelper.GetShapesIncludingGroup(target);
                            // The Processing and None steps have no case here, so clicks are
                            // ignored while a boolean runs or after the state has been cleaned up.
                            switch (BooleanSelectionState)
                            {
                                case SketchDrawingBooleanStateType.SelectingCutShapes:
                                    // Membership is tested on the clicked shape only; if it is
                                    // absent, every group member is added and highlighted,
                                    // otherwise every member is removed and unhighlighted.
                                    if (!SelectedCutShapes.Contains(target))
                                    {
                                        foreach (var targetShape in targetShapes)
                                        {
                                            SelectedCutShapes.Add(targetShape);
                                            targetShape.ToggleHighlight(true);
                                        }
                                    }
                                    else
                                    {
                                        foreach (var targetShape in targetShapes)
                                        {
                                            SelectedCutShapes.Remove(targetShape);
                                            targetShape.ToggleHighlight(false);
                                        }
                                    }

                                    // Listeners receive the live set itself, not a copy.
                                    OnSelectedCutShapesChanged?.Invoke(SelectedCutShapes);

                                    break;
                                case SketchDrawingBooleanStateType.SelectingSourceShapes:
                                    if (!SelectedSourceShapes.Contains(target))
                                    {
                                        foreach (var targetShape in targetShapes)
                                        {
                                            SelectedSourceShapes.Add(targetShape);
                                            targetShape.ToggleHighlight(true);
                                        }
                                    }
                                    else
                                    {
                                        foreach (var targetShape in targetShapes)
                                        {
                                            SelectedSourceShapes.Remove(targetShape);
                                            targetShape.ToggleHighlight(false);
                                        }
                                    }

                                    OnSelectedSourceShapesChanged?.Invoke(SelectedSourceShapes);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cleanup runs before base.Exit. It leaves the step at None and turns the context wheel
        /// back on, which ResetStateVariables does not do.
        /// </summary>
        public override void Exit()
        {
            CleanUpState();
            base.Exit();
        }

        /// <summary>
        /// Used for cancel, boolean failure and boolean success. It returns to cut selection while
        /// staying in this state and keeps the context wheel disabled.
        /// </summary>
        public override void ResetStateVariables()
        {
            base.ResetStateVariables();
            ClearSelections();
            PolytopeShape.Deselect();
            GenericContextWheelInteractable.AllowInteractable = false;
            BooleanSelectionState = SketchDrawingBooleanStateType.SelectingCutShapes;
        }

        private void CleanUpState()
        {
            ClearSelections();
            BooleanSelectionState = SketchDrawingBooleanStateType.None;
            GenericContextWheelInteractable.AllowInteractable = true;
        }

        /// <summary>
        /// Both sets are unhighlighted and made interactable again before they are cleared. Each
        /// step iterates a ToList snapshot, and the cleared sets are then broadcast.
        /// </summary>
        private void ClearSelections()
        {
            ResetHighlightShapes(SelectedCutShapes.ToList());
            ResetHighlightShapes(SelectedSourceShapes.ToList());
            ToggleShapesInteractableMode(SelectedCutShapes.ToList(), true);
            ToggleShapesInteractableMode(SelectedSourceShapes.ToList(), true);
            SelectedCutShapes.Clear();
            SelectedSourceShapes.Clear();
            OnSelectedCutShapesChanged?.Invoke(SelectedCutShapes);
            OnSelectedSourceShapesChanged?.Invoke(SelectedSourceShapes);
        }

        private void ResetHighlightShapes(List<SolidShape> solidShapes)
        {
            if (solidShapes != null && solidShapes.Count > 0)
            {
                foreach (var solidShape in solidShapes)
                {
                    if (solidShape != null)
                    {
                        solidShape.ToggleHighlight(false);
                    }
                }
            }
        }

        /// <summary>
        /// Null lists and null entries are skipped, so shapes that were destroyed while selected do
        /// not stop the loop.
        /// </summary>
        private void ToggleShapesInteractableMode(List<SolidShape> solidShapes, bool isInteractable)
        {
            if (solidShapes != null && solidShapes.Count > 0)
            {
                foreach (var solidShape in solidShapes)
                {
                    if (solidShape != null)
                    {
                        solidShape.SetInteractableMode(isInteractable);
                    }
                }
            }
        }

        public void OnPlayerCancel()
        {
            ResetStateVariables();
        }


        /// <summary>
        /// Confirming is a two-stage step. From cut selection it locks the cut shapes and moves to
        /// source selection. From source selection it starts the boolean. In any other step it does
        /// nothing.
        /// </summary>
        public void OnPlayerConfirmSelection()
        {
            switch (BooleanSelectionState)
            {
                case SketchDrawingBooleanStateType.SelectingCutShapes:
                    // Confirmed cut shapes lose their highlight and become non-interactable, so
                    // clicks in the source step cannot hit them.
                    ResetHighlightShapes(SelectedCutShapes.ToList());
                    ToggleShapesInteractableMode(SelectedCutShapes.ToList(), false);
                    BooleanSelectionState = SketchDrawingBooleanStateType.SelectingSourceShapes;
                    return;
                case SketchDrawingBooleanStateType.SelectingSourceShapes:
                    ResetHighlightShapes(SelectedSourceShapes.ToList());
                    ToggleShapesInteractableMode(SelectedSourceShapes.ToList(), false);

                    // The result colour is taken from the first keyframe's primary colour of
                    // whichever source shape the set enumerates first. Its channels are 0–255
                    // values and are scaled to 0–1 for Color.
                    var firstSolidShapeColor = SelectedSourceShapes
                        .First().LocalSketchViewShape.dataModelShape.modelBase.keyframes[0].colorPrimary;
                    var targetResultColor = new Color(firstSolidShapeColor.r / 255f,
                        firstSolidShapeColor.g / 255f,
                        firstSolidShapeColor.b / 255f,
                        firstSolidShapeColor.a / 255f);
                    var needToApplyColor = true;
                    // A source colour of (200,200,200,255) leaves the result untouched, while
                    // (255,0,0,255) becomes Color(1,0,0,1) and is applied.
                    if (firstSolidShapeColor.r == _defaultColorValue
                        && firstSolidShapeColor.g == _defaultColorValue
                        && firstSolidShapeColor.b == _defaultColorValue
                        && firstSolidShapeColor.a == 255
                       )
                    {
                        needToApplyColor = false;
                    }

                    // The loading popup stays up until the callback runs; both the failure path
                    // and the success path hide it first.
                    PopupGenerator.ShowViewPopup("LoadingIconPopup");
                    // The cut shapes, the source shapes, the ImprovedV1 mcut version and the
                    // chosen OperationType are passed on; the callback receives the result objects
                    // or a non-empty error string.
                    DrawingManager.SketchDesignDataHandler.PerformBoolean(SelectedCutShapes.ToList(),
                        SelectedSourceShapes.ToList(), McutVersionType.ImprovedV1, OperationType,
                        (resultShapes, error) =>
                        {
                            PopupGenerator.HidePopup("LoadingIconPopup");
                            if (!string.IsNullOrEmpty(error))
                            {
                                // On failure, a localised alert is queued and the selection
                                // returns to the cut step, so no shapes are handed on.
                                var messageInfoContainer = new SketchMessageInfoContainer
                                {
                                    TitleTextLocalised = SmartLocalization.LanguageManager
                                        .Instance.GetTextValue("PopupLabelAlert"),
                                    BodyTextLocalised = SmartLocalization.LanguageManager
                                        .Instance.GetTextValue("EditorScreenBooleanFail")
                                };

                                PopupGenerator.QueuePopupWithData("SketchMessagePopup", messageInfoContainer);

                                ResetStateVariables();
                                return;
                            }

                            if (needToApplyColor)
                            {
                                var colorActionTargetShapes = resultShapes.Select(x => x.GetComponent<SketchViewShape>()).ToList();
                                // The recolour goes through an action that is executed
                                // immediately, recorded in history and announced. This makes it
                                // undoable like a user colour change.
                                var colorAction = new StereoAction_ColorChange(colorActionTargetShapes, targetResultColor);
                                colorAction.InstantExecute();
                                colorAction.ApplyToHistory();
                                colorAction.NotifyChanges();

                                foreach (var targetShape in colorActionTargetShapes)
                                {
                                    // Each result's highlight effect is refreshed after the colour
                                    // change.
                                    targetShape.ParentSolidShape.AttachedHighlightEffect.Refresh(false);
                                }
                                
                            }
                            
                            // Result objects are mapped to the SolidShape in their children; null
                            // results and results without one are skipped before control passes to
                            // the move state.
                            var solidShapes = new List<SolidShape>();
                            if (resultShapes != null)
                            {
                                foreach (var shape in resultShapes)
                                {
                                    if (shape == null)
                                        continue;
                                    var solidShape = shape.GetComponentInChildren<SolidShape>();
                                    if (solidShape != null)
                                        solidShapes.Add(solidShape);
                                }
                            }

                            ResetStateVariables();
                            CompleteToolToMoveState(solidShapes);
                        });
                    // The step is set to Processing once the request has been issued, which blocks
                    // clicks and further confirms until the callback resets it.
                    BooleanSelectionState = SketchDrawingBooleanStateType.Processing;
                    return;
            }
        }
    }
}
