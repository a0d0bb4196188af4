/*
 * Runs a clone-by-offset panel for 3D solid shapes. The user types an X/Y/Z offset in display
 * units, and the panel stores it in the shared snap runtime settings. Each frame, the clone
 * preview is rebuilt only when the offset or the selected shapes' transforms differ from a cached
 * signature. While enabled, the panel keeps the sketch in the Move3DShape state, highlights the
 * source shapes and greys the rest; disabling clears the preview, restores visuals and drops the
 * signature. Confirm runs a clone action on the selected shape and its group, and a plain click on
 * empty space fires the tool-completed callback.
 */
using System.Collections.Generic;
using Custom.Tool;
using CyneRa.Actions;
using Sketch.Components;
using Sketch.Core;
using Sketch.Core.FSM;
using Sketch.Helper;
using Sketch.UI.ContextWheel;
using Sketch.UI.Core;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class StereoView_CloneToolPanelUI : MonoBehaviour
    {
        [Header("Clone Offset Input Fields")]
        [SerializeField] private TMP_InputField _inputXField;
        [SerializeField] private TMP_InputField _inputYField;
        [SerializeField] private TMP_InputField _inputZField;

        [Header("Confirm")]
        [SerializeField] private Button _confirmBtn;

        /// <summary>
        /// Together with the parallel lists at the end of the class, these fields form the
        /// signature of the last preview; while the flag is false, the next Update rebuilds the
        /// preview unconditionally.
        /// </summary>
        private Vector3 _previewSignatureOffset;
        private bool _hasPreviewSignature;

        // -------------------------------------------------------------------------
        // Lifecycle
        // -------------------------------------------------------------------------

        private void Awake()
        {
            InitUI();
        }

        private void OnEnable()
        {
            // Entering this panel forces the Move3DShape sketch state, and only calls
            // ChangeSketchState when the state actually differs.
            if (DrawingManager.CurrentSketchState != SketchStateType.Move3DShape)
                DrawingManager.ChangeSketchState(SketchStateType.Move3DShape);

            SyncOffsetIntoFields();
            // Removing before adding keeps exactly one subscription, even if OnEnable runs again
            // without a matching OnDisable.
            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
            DrawingManager.OnMeasurementUnitChanged += OnMeasurementUnitChanged;
            // Applies highlight or grey-out in the enabling frame itself instead of waiting for
            // the first Update.
            ApplySelectionVisuals(ResolveSelectedShapesForPreview());
        }

        private void OnDisable()
        {
            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
            Sketch_ClonePreviewRenderHelper.ClearPreview();
            RestoreAllShapeVisuals();
            // Clearing the signature makes the next enable rebuild the preview, even when neither
            // the selection nor the offset has changed since.
            _hasPreviewSignature = false;
            _previewSignatureIds.Clear();
            _previewSignaturePositions.Clear();
            _previewSignatureRotations.Clear();
            _previewSignatureScales.Clear();
        }

        // -------------------------------------------------------------------------
        // Per-frame update
        // -------------------------------------------------------------------------

        private void Update()
        {
            List<SolidShape> selectedShapes = ResolveSelectedShapesForPreview();

            Vector3 offset = AdvanceModuleHelper.SnapRuntimeSettings.Clone3DOffset;
            // Rebuilding the preview and shape visuals only on change avoids redoing this work
            // every frame while nothing moves.
            if (PreviewInputsChanged(selectedShapes, offset))
            {
                Sketch_ClonePreviewRenderHelper.RefreshPreview(selectedShapes, offset);
                ApplySelectionVisuals(selectedShapes);
                CachePreviewSignature(selectedShapes, offset);
            }

            CheckEmptySpaceClickToClose();
        }

        private void CheckEmptySpaceClickToClose()
        {
            // The close check passes only for a left mouse release that is not multi-touch, not
            // over UI and not the end of a drag gesture.
            if (Input.touchCount > 1) return;
            if (CyneRa.Common.UICanvasHelper.IsPointerOnUI("UI")) return;
            if (!Input.GetMouseButtonUp(0)) return;
            if (SketchInputManager.HasActiveOrRecentDragGesture) return;
            if (SketchCameraManager.Instance == null || SketchCameraManager.Instance.StereoCamera == null) return;

            Ray ray = SketchCameraManager.Instance.StereoCamera.ScreenPointToRay(Input.mousePosition);
            int sceneLayerMask = LayerMask.GetMask("3DScene");
            // A hit on the 3DScene layer means the click landed on scene geometry, so the panel
            // stays open; only a miss completes the tool.
            if (Physics.Raycast(ray, out RaycastHit _, Mathf.Infinity, sceneLayerMask))
                return;

            SketchDrawingState_3DBaseState.OnToolCompleted?.Invoke();
        }

        /// <summary>
        /// Returns null when nothing is selected or the first solid interactable has no parent
        /// shape; otherwise returns that parent together with its group's shapes.
        /// </summary>
        private List<SolidShape> ResolveSelectedShapesForPreview()
        {
            SketchInteractableSelection selection = SketchInteractableSelection.Instance;
            if (selection == null || !selection.HasSelection)
                return null;

            if (!selection.TryGetFirstOfType(out SketchSolidInteractable solidInteractable))
                return null;
            if (solidInteractable == null || solidInteractable.parentSolidShape == null)
                return null;

            return SketchGroupHelper.GetShapesIncludingGroup(solidInteractable.parentSolidShape);
        }

        /// <summary>
        /// A null list counts as zero shapes. For example, a cached signature of two shapes
        /// compared with a one-shape selection differs at the count check and returns true before
        /// any transform is read.
        /// </summary>
        private bool PreviewInputsChanged(List<SolidShape> shapes, Vector3 offset)
        {
            if (!_hasPreviewSignature) return true;
            if (_previewSignatureOffset != offset) return true;

            int count = shapes?.Count ?? 0;
            if (_previewSignatureIds.Count != count) return true;

            for (int i = 0; i < count; i++)
            {
                SolidShape shape = shapes[i];
                int id = shape != null ? shape.transform.GetInstanceID() : 0;
                if (_previewSignatureIds[i] != id) return true;
                // Null entries were cached with id 0, so a matching 0 skips the transform
                // comparisons that would otherwise dereference them.
                if (shape == null) continue;

                if (_previewSignaturePositions[i] != shape.transform.position) return true;
                if (_previewSignatureRotations[i] != shape.transform.rotation) return true;
                if (_previewSignatureScales[i] != shape.transform.localScale) return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps the four lists index-aligned with the shape list; a null shape still gets
        /// placeholder entries, so later indices stay paired.
        /// </summary>
        private void CachePreviewSignature(List<SolidShape> shapes, Vector3 offset)
        {
            _previewSignatureIds.Clear();
            _previewSignaturePositions.Clear();
            _previewSignatureRotations.Clear();
            _previewSignatureScales.Clear();

            if (shapes != null)
            {
                foreach (SolidShape shape in shapes)
                {
                    _previewSignatureIds.Add(shape != null ? shape.transform.GetInstanceID() : 0);
                    _previewSignaturePositions.Add(shape != null ? shape.transform.position : Vector3.zero);
                    _previewSignatureRotations.Add(shape != null ? shape.transform.rotation : Quaternion.identity);
                    _previewSignatureScales.Add(shape != null ? shape.transform.localScale : Vector3.one);
                }
            }

            _previewSignatureOffset = offset;
            _hasPreviewSignature = true;
        }

        private void InitUI()
        {
            if (_inputXField != null)
            {
                // Both submit and deselect commit the text, so pressing Enter and clicking away
                // apply the value the same way; the integer picks the axis (0 = x, 1 = y, 2 = z).
                _inputXField.onSubmit.AddListener(s => OnOffsetInputSubmit(s, 0));
                _inputXField.onDeselect.AddListener(s => OnOffsetInputSubmit(s, 0));
            }
            if (_inputYField != null)
            {
                _inputYField.onSubmit.AddListener(s => OnOffsetInputSubmit(s, 1));
                _inputYField.onDeselect.AddListener(s => OnOffsetInputSubmit(s, 1));
            }
            if (_inputZField != null)
            {
                _inputZField.onSubmit.AddListener(s => OnOffsetInputSubmit(s, 2));
                _inputZField.onDeselect.AddListener(s => OnOffsetInputSubmit(s, 2));
            }

            if (_confirmBtn != null)
            {
                // Remove-then-add leaves a single click handler.
                _confirmBtn.onClick.RemoveListener(OnConfirmBtnClicked);
                _confirmBtn.onClick.AddListener(OnConfirmBtnClicked);
            }
        }

        private void OnOffsetInputSubmit(string input, int axis)
        {
            bool parsed = InputHelper.TryGetFloatValue(input, out float displayVal);
            // Text that does not parse becomes NaN, and a parsed value is converted from display
            // units into stored units before the range check.
            float value = parsed ? ImperialUnitHelper.FromDisplayValue(displayVal) : float.NaN;

            // Written as a negated <= so that NaN, for which every comparison is false, is
            // rejected together with values whose magnitude exceeds 50.
            if (!(Mathf.Abs(value) <= 50f))
            {
                // The toast shows the allowed range converted back into display units, so it
                // matches what the user types.
                float maxDisplay = ImperialUnitHelper.ToDisplayValue(50f);
                PopupGenerator.ShowSketchToast(
                    LanguageManager.Instance.GetTextValue("LabelErrorInvalid", false, null)
                    + "[-" + maxDisplay + ", " + maxDisplay + "]");
                // Rewrites the field from the stored offset, discarding the rejected text.
                SyncOffsetIntoFields();
                return;
            }

            Vector3 current = AdvanceModuleHelper.SnapRuntimeSettings.Clone3DOffset;
            switch (axis)
            {
                case 0: current.x = value; break;
                case 1: current.y = value; break;
                case 2: current.z = value; break;
            }

            // Only the edited axis changes; the next Update sees a different offset in the
            // signature and rebuilds the preview.
            AdvanceModuleHelper.SnapRuntimeSettings.SetClone3DOffset(current);
            SyncOffsetIntoFields();
        }

        private void OnMeasurementUnitChanged(MeasurementUnit unit)
        {
            // While any field has focus, the resync is skipped so a unit change does not overwrite
            // text still being typed.
            if (_inputXField != null && _inputXField.isFocused) return;
            if (_inputYField != null && _inputYField.isFocused) return;
            if (_inputZField != null && _inputZField.isFocused) return;

            SyncOffsetIntoFields();
        }

        /// <summary>
        /// SetTextWithoutNotify keeps these writes from firing the submit and deselect listeners;
        /// values use two decimals, so a display value of 1.5 shows as "1.50".
        /// </summary>
        private void SyncOffsetIntoFields()
        {
            Vector3 offset = AdvanceModuleHelper.SnapRuntimeSettings.Clone3DOffset;
            if (_inputXField != null)
                _inputXField.SetTextWithoutNotify(ImperialUnitHelper.ToDisplayValue(offset.x).ToString("F2"));
            if (_inputYField != null)
                _inputYField.SetTextWithoutNotify(ImperialUnitHelper.ToDisplayValue(offset.y).ToString("F2"));
            if (_inputZField != null)
                _inputZField.SetTextWithoutNotify(ImperialUnitHelper.ToDisplayValue(offset.z).ToString("F2"));
        }

        private static void ApplySelectionVisuals(List<SolidShape> selectedShapes)
        {
            // An empty or null selection greys out every shape instead of highlighting any.
            if (selectedShapes != null && selectedShapes.Count > 0)
            {
                HighlightSourceShapes(selectedShapes);
                return;
            }

            GreyOutAllShapes();
        }

        private static void GreyOutAllShapes()
        {
            ForEachCanvasShape(shape => shape.SetVisuals(false, false, true));
        }

        private static void HighlightSourceShapes(List<SolidShape> selectedShapes)
        {
            ForEachCanvasShape(shape =>
            {
                // Contains is a linear search, so each canvas shape is checked against the whole
                // selection list.
                bool isSource = selectedShapes != null && selectedShapes.Contains(shape);
                // Sources get the first flag and every other shape the third, the same third flag
                // GreyOutAllShapes sets on all shapes.
                shape.SetVisuals(isSource, false, !isSource);
            });
        }

        private static void RestoreAllShapeVisuals()
        {
            // All flags cleared, undoing both highlight and grey-out when the panel closes.
            ForEachCanvasShape(shape => shape.SetVisuals(false, false, false));
        }

        /// <summary>
        /// Does nothing when the data handler or canvas is missing; entries without a
        /// SketchViewShape or without a parent solid shape are skipped.
        /// </summary>
        private static void ForEachCanvasShape(System.Action<SolidShape> action)
        {
            if (DrawingManager.SketchDesignDataHandler == null) return;

            SketchShapeCanvas canvas = DrawingManager.SketchDesignDataHandler.SketchShapeCanvas;
            if (canvas == null) return;

            foreach (var pair in canvas.ShapesDict)
            {
                SketchViewShape viewShape = pair.Value.GetComponent<SketchViewShape>();
                if (viewShape == null || viewShape.ParentSolidShape == null) continue;

                action(viewShape.ParentSolidShape);
            }
        }

        // -------------------------------------------------------------------------
        // Confirm — creates the cloning action
        // -------------------------------------------------------------------------

        /// <summary>
        /// On confirm: wrap the selected shapes in a StereoAction_CloneSolidShape
        /// and execute it.
        /// </summary>
        private void OnConfirmBtnClicked()
        {
            // Uses the same selection chain as ResolveSelectedShapesForPreview and returns
            // silently at the first failing check.
            if (SketchInteractableSelection.Instance == null) return;
            if (!SketchInteractableSelection.Instance.HasSelection) return;

            if (!SketchInteractableSelection.Instance.TryGetFirstOfType(out SketchSolidInteractable solidInteractable)) return;
            if (solidInteractable == null || solidInteractable.parentSolidShape == null) return;

            var cloneAction = new StereoAction_CloneSolidShape(
                SketchGroupHelper.GetShapesIncludingGroup(solidInteractable.parentSolidShape),
                DrawingManager.SketchDesignDataHandler.SketchShapeCanvas,
                true);

            // Executes first, then records the action in history, then notifies listeners of the
            // change.
            cloneAction.InstantExecute();
            cloneAction.ApplyToHistory();
            cloneAction.NotifyChanges();
        }

        /// <summary>
        /// Parallel per-shape signature lists, written by CachePreviewSignature and compared index
        /// by index in PreviewInputsChanged.
        /// </summary>
        private readonly List<int> _previewSignatureIds = new();
        private readonly List<Vector3> _previewSignaturePositions = new();
        private readonly List<Quaternion> _previewSignatureRotations = new();
        private readonly List<Vector3> _previewSignatureScales = new();
    }
}
