/*
 * Keeps a panel's X/Y fields and its reset, delete and deselect buttons in step with the sketch
 * selection, and lets the user move the one selected control point by typing coordinates.
 * Selection, move, destroy, user-action and unit-change events all funnel into
 * SyncCurrentSelection and RefreshControlState, which resolve the focus point and enable or
 * disable the controls. Typed values are converted from display units and range-checked, then
 * applied through the constraint manager. Each successful move is recorded for undo, its node is
 * marked moved, and splines and meshes are rebuilt. Field text is always rewritten from the node's
 * stored position afterwards.
 */
using System.Collections.Generic;
using Sketch.Components;
using Sketch.Core;
using Sketch.Core.FSM;
using Sketch.Data;
using Sketch.Data.ContextWheel;
using Sketch.Helper;
using Sketch.UI.ContextWheel;
using Sketch.UI.Core;
using Custom.Tool;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class SketchView_MoveToolPanelUI : SketchView_2DPanelsUIBase
    {
        /// <summary>
        /// Limit on the absolute value of each coordinate in stored units; typed values are checked
        /// after conversion from display units, and the error toast converts it back for display.
        /// </summary>
        private const float MaxCoordRange = 500f;

        [Header("Position")]
        [SerializeField] private TMP_InputField _xMovement;
        [SerializeField] private TMP_InputField _yMovement;
        [SerializeField] private Button _resetXButton;
        [SerializeField] private Button _resetYButton;

        /// <summary>
        /// Set only while exactly one control point is selected, and cleared otherwise, so every
        /// edit path checks it for null first.
        /// </summary>
        private CPoint _currentFocusPoint;

        private void Awake()
        {
            // Fields start at "0.00" until OnEnable resolves the current selection.
            BindControls();
            ClearPresentValues();
        }

        protected override void OnEnable()
        {
            // Each subscription is removed before it is added so repeated enables never register a
            // handler twice.
            SketchDrawingState_2DBaseState.OnUserActionChanged -= OnUserActionChanged;
            SketchDrawingState_2DBaseState.OnUserActionChanged += OnUserActionChanged;

            CPoint.OnPointMoved -= OnCPointMovedListener;
            CPoint.OnPointDestroyed -= OnCPointDestroyedListener;
            CPoint.OnPointMoved += OnCPointMovedListener;
            CPoint.OnPointDestroyed += OnCPointDestroyedListener;

            SketchInteractableElement.OnSelectChanged -= OnCPointSelected;
            SketchInteractableElement.OnSelectChanged += OnCPointSelected;

            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
            DrawingManager.OnMeasurementUnitChanged += OnMeasurementUnitChanged;

            // Resyncs on enable because the selection may have changed while the panel was
            // disabled and not listening.
            SyncCurrentSelection();
            RefreshControlState();
        }

        protected override void OnDisable()
        {
            SketchDrawingState_2DBaseState.OnUserActionChanged -= OnUserActionChanged;
            CPoint.OnPointMoved -= OnCPointMovedListener;
            CPoint.OnPointDestroyed -= OnCPointDestroyedListener;
            SketchInteractableElement.OnSelectChanged -= OnCPointSelected;
            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
        }

        private void BindControls()
        {
            // Submit and deselect both commit input, so pressing Enter or leaving a field applies
            // it; one handler serves both axes because it reads both fields.
            if (_xMovement != null)
            {
                _xMovement.onSubmit.RemoveListener(OnPositionInputChanged);
                _xMovement.onSubmit.AddListener(OnPositionInputChanged);
                _xMovement.onDeselect.RemoveListener(OnPositionInputChanged);
                _xMovement.onDeselect.AddListener(OnPositionInputChanged);
            }

            if (_yMovement != null)
            {
                _yMovement.onSubmit.RemoveListener(OnPositionInputChanged);
                _yMovement.onSubmit.AddListener(OnPositionInputChanged);
                _yMovement.onDeselect.RemoveListener(OnPositionInputChanged);
                _yMovement.onDeselect.AddListener(OnPositionInputChanged);
            }

            if (_resetXButton != null)
            {
                _resetXButton.onClick.RemoveListener(OnResetXClicked);
                _resetXButton.onClick.AddListener(OnResetXClicked);
            }

            if (_resetYButton != null)
            {
                _resetYButton.onClick.RemoveListener(OnResetYClicked);
                _resetYButton.onClick.AddListener(OnResetYClicked);
            }

            if (_button != null)
            {
                _button.onClick.RemoveListener(DeleteSelectedPoints);
                _button.onClick.AddListener(DeleteSelectedPoints);
            }

            if (_deselectAllButton != null)
            {
                _deselectAllButton.onClick.RemoveListener(DeselectSelectedPoints);
                _deselectAllButton.onClick.AddListener(DeselectSelectedPoints);
            }
        }

        public override void ShowMessage(bool isOn, string message)
        {
        }

        public override void ShowProperties(bool isOn)
        {
        }

        public override void ShowButton(bool isOn)
        {
            // Delete and deselect buttons are controlled by RefreshControlState().
        }

        /// <summary>
        /// Position editing needs exactly one selected point with a resolved focus point, while
        /// delete and deselect need at least one; with two points selected the position controls
        /// are disabled but delete stays enabled.
        /// </summary>
        private void RefreshControlState()
        {
            int selectedCount = GetSelectedControlPointCount();
            bool canEditPosition = selectedCount == 1 && _currentFocusPoint != null;
            bool canRemoveSelection = selectedCount > 0;

            if (_xMovement != null) _xMovement.interactable = canEditPosition;
            if (_yMovement != null) _yMovement.interactable = canEditPosition;
            if (_resetXButton != null) _resetXButton.interactable = canEditPosition;
            if (_resetYButton != null) _resetYButton.interactable = canEditPosition;
            if (_button != null) _button.interactable = canRemoveSelection;
            if (_deselectAllButton != null) _deselectAllButton.interactable = canRemoveSelection;
        }

        private void SyncCurrentSelection()
        {
            // With exactly one selected point its parent point becomes the focus and its
            // coordinates are shown; zero or several selected clears the focus and shows "0.00".
            List<SketchCPointInteractable> selectedPoints = GetSelectedControlPoints();
            if (selectedPoints.Count == 1 && selectedPoints[0] != null)
            {
                _currentFocusPoint = selectedPoints[0].parentCPoint;
                SyncPresentValues();
            }
            else
            {
                _currentFocusPoint = null;
                ClearPresentValues();
            }
        }

        private static int GetSelectedControlPointCount()
        {
            return GetSelectedControlPoints().Count;
        }

        private static List<SketchCPointInteractable> GetSelectedControlPoints()
        {
            // Null entries are purged first so destroyed elements are neither counted nor
            // returned.
            SketchInteractableSelection.Instance.RemoveNulls();
            return SketchInteractableSelection.Instance.AllOfType<SketchCPointInteractable>();
        }

        private void OnCPointSelected(IEnumerable<SketchInteractableElement> selectedObjects)
        {
            if (selectedObjects == null) return;

            SyncCurrentSelection();
            RefreshControlState();
        }

        public override void OnUserActionChanged(SketchUserActionType toState)
        {
            SyncCurrentSelection();
            RefreshControlState();
        }

        private void OnCPointMovedListener(string nodeId, Vector3 moveToPos)
        {
            // Only the focused node's moves refresh the fields; moves of other points are ignored.
            if (_currentFocusPoint != null && _currentFocusPoint.UniqueNodeId == nodeId)
            {
                SyncPresentValues();
            }
        }

        private void OnCPointDestroyedListener(string nodeId)
        {
            // The focus is dropped before resyncing so a destroyed point is never shown even if
            // the selection still lists it.
            if (_currentFocusPoint != null && _currentFocusPoint.UniqueNodeId == nodeId)
            {
                _currentFocusPoint = null;
            }

            SyncCurrentSelection();
            RefreshControlState();
        }

        private void DeleteSelectedPoints()
        {
            if (GetSelectedControlPointCount() == 0) return;

            // After the deletion, an empty constraint graph triggers the same resync as a
            // user-action change to None.
            SketchCPointDeleteAction.DeletedAllSelectedCPoints();

            if (GraphNodeConstraintManager.Instance.CurrentConstraintGraph.NodePoints.Count == 0)
            {
                OnUserActionChanged(SketchUserActionType.None);
            }

            SyncCurrentSelection();
            RefreshControlState();
        }

        private void DeselectSelectedPoints()
        {
            // Asks the drawing state to deselect, then clears the panel at once instead of waiting
            // for a selection event.
            SketchDrawingState_2DBaseState.OnDeSelectedPoints?.Invoke();
            _currentFocusPoint = null;
            ClearPresentValues();
            RefreshControlState();
        }

        private void OnResetXClicked()
        {
            ResetAxisPosition(0);
        }

        private void OnResetYClicked()
        {
            ResetAxisPosition(1);
        }

        /// <summary>
        /// Axis 0 zeroes X and any other value zeroes Y, keeping the other coordinate; a node at
        /// (12.5, 3) reset on X becomes (0, 3).
        /// </summary>
        private void ResetAxisPosition(int axis)
        {
            if (_currentFocusPoint?.RefNodeData == null) return;
            Vector2 nextPosition = new Vector2(_currentFocusPoint.RefNodeData.X, _currentFocusPoint.RefNodeData.Y);
            if (axis == 0) nextPosition.x = 0;
            else nextPosition.y = 0;

            TryApplyPointPosition(nextPosition);
            SyncPresentValues();
        }

        private void OnPositionInputChanged(string input)
        {
            // Takes no action without a focus point; the input string is unused because both
            // fields are read directly.
            if (_currentFocusPoint == null) return;

            // Both fields are read and applied together; an axis whose text still matches the
            // shown value keeps the node's exact stored value.
            if (TryReadInputPosition(out Vector2 enteredPosition))
            {
                GraphSketchNode currentNode = _currentFocusPoint.RefNodeData;
                if (currentNode != null)
                {
                    if (_xMovement.text == ImperialUnitHelper.ToDisplayValue(currentNode.X).ToString("F2")) enteredPosition.x = currentNode.X;
                    if (_yMovement.text == ImperialUnitHelper.ToDisplayValue(currentNode.Y).ToString("F2")) enteredPosition.y = currentNode.Y;
                }
                TryApplyPointPosition(enteredPosition);
            }
            else
            {
                float maxRange = ImperialUnitHelper.ToDisplayValue(MaxCoordRange);
                // The range is shown in display units so it matches what the user types.
                PopupGenerator.ShowSketchToast("Invalid value [" + (-maxRange) + ", " + maxRange + "]");
            }

            // Runs on success, rejection and failed moves alike, so the fields end up showing the
            // node's actual position and rejected text is reverted.
            SyncPresentValues();
        }

        /// <summary>
        /// Returns the entered position in stored units, or false if either field is missing,
        /// unparsable or out of range.
        /// </summary>
        private bool TryReadInputPosition(out Vector2 position)
        {
            position = Vector2.zero;
            if (_xMovement == null || _yMovement == null) return false;

            // Unparsable text becomes NaN, and because any comparison with NaN is false, the range
            // check below rejects it.
            float x = InputHelper.TryGetFloatValue(_xMovement.text, out var xDisplayValue) ? ImperialUnitHelper.FromDisplayValue(xDisplayValue) : float.NaN;
            float y = InputHelper.TryGetFloatValue(_yMovement.text, out var yDisplayValue) ? ImperialUnitHelper.FromDisplayValue(yDisplayValue) : float.NaN;

            bool isWithinRange = Mathf.Abs(x) <= MaxCoordRange;
            bool isHightWithinRange = Mathf.Abs(y) <= MaxCoordRange;

            if (!isWithinRange || !isHightWithinRange)
                return false;

            position = new Vector2(x, y);
            return true;
        }

        /// <summary>
        /// Moves the focused node through the constraint manager and, on success, records the move
        /// for undo and rebuilds the surface geometry.
        /// </summary>
        private bool TryApplyPointPosition(Vector2 nextPosition)
        {
            if (_currentFocusPoint?.RefNodeData == null) return false;
            if (DrawingManager.CurrentSketchSurface == null) return false;

            GraphSketchNode node = _currentFocusPoint.RefNodeData;
            // A position that matches the node's current one counts as success without moving,
            // recording an undo entry or rebuilding.
            if (Mathf.Approximately(node.X, nextPosition.x) && Mathf.Approximately(node.Y, nextPosition.y)) return true;

            string surfaceId = DrawingManager.CurrentSketchSurface.SurfaceData.UniqueId;
            // The start position is captured before the move, which changes the node, so the undo
            // record holds the old value.
            DataModel.SerializableVector2 fromPos = node.ToSerializableVec2;

            // A move the constraint manager rejects leaves nothing recorded or rebuilt.
            if (GraphNodeConstraintManager.Instance.TryMoveNode(_currentFocusPoint.UniqueNodeId, nextPosition) != SketchNodeMoveStatusType.Success)
            {
                return false;
            }

            Dictionary<string, DataModel.PositionChangeContainer> nodeToMove = new Dictionary<string, DataModel.PositionChangeContainer>
            {
                { _currentFocusPoint.UniqueNodeId, new DataModel.PositionChangeContainer
                    {
                        FromPos = fromPos,
                        ToPos = new DataModel.SerializableVector2(nextPosition.x, nextPosition.y)
                    }
                }
            };

            SketchRecordsManager.Instance.RecordAction_MoveNodes(surfaceId, nodeToMove);
            DrawingManager.CurrentSketchSurface.SurfaceData.SurfaceConstraintGraph.MarkNodesMoved(nodeToMove.Keys);

            SketchOnSurface.RebuildSplinesOnCurrentSurface();
            SketchOnSurface.RebuildPolyMeshOnCurrentSurface();
            return true;
        }
        
        /// <summary>
        /// Formats stored coordinates in display units to two decimals, writing without raising the
        /// field's value-changed event.
        /// </summary>
        private void SyncPresentValues()
        {
            if (_currentFocusPoint != null && _currentFocusPoint.RefNodeData != null)
            {
                if (_xMovement != null)
                    _xMovement.SetTextWithoutNotify(ImperialUnitHelper.ToDisplayValue(_currentFocusPoint.RefNodeData.X).ToString("F2"));

                if (_yMovement != null)
                    _yMovement.SetTextWithoutNotify(ImperialUnitHelper.ToDisplayValue(_currentFocusPoint.RefNodeData.Y).ToString("F2"));
            }
            else
            {
                ClearPresentValues();
            }
        }

        private void OnMeasurementUnitChanged(MeasurementUnit unit)
        {
            if (_currentFocusPoint == null || _currentFocusPoint.RefNodeData == null)
                return;

            // A focused field is skipped so text the user is typing is not overwritten on a unit
            // change.
            if (_xMovement != null && !_xMovement.isFocused)
                _xMovement.SetTextWithoutNotify(ImperialUnitHelper.ToDisplayValue(_currentFocusPoint.RefNodeData.X).ToString("F2"));

            if (_yMovement != null && !_yMovement.isFocused)
                _yMovement.SetTextWithoutNotify(ImperialUnitHelper.ToDisplayValue(_currentFocusPoint.RefNodeData.Y).ToString("F2"));
        }

        private void ClearPresentValues()
        {
            if (_xMovement != null) _xMovement.SetTextWithoutNotify("0.00");
            if (_yMovement != null) _yMovement.SetTextWithoutNotify("0.00");
        }
    }
}
