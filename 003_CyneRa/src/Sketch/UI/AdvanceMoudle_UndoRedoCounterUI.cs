/*
 * Shows undo and redo counts and enables the matching buttons for one advance module mode.
 * OnEnable subscribes and OnDisable unsubscribes, and both refresh the display at once. Stereo
 * mode reads the undo and redo state collections of the sketch shape canvas and redraws on their
 * Updated events. Sketch mode takes its counts from the records manager's OnRecordActionChanged
 * event. Only the branch that matches _targetMode is wired.
 */
using Sketch.Core;
using Sketch.Helper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class AdvanceMoudle_UndoRedoCounterUI : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] TextMeshProUGUI _redoNumText;
        [SerializeField] TextMeshProUGUI _undoNumText;
        [SerializeField] Button _redoBtn;
        [SerializeField] Button _undoBtn;

        [Header("Settings")]
        [SerializeField] AdvanceModuleModeType _targetMode;

        private void OnEnable()
        {
            InitListeners(true);
        }

        private void OnDisable()
        {
            InitListeners(false);
        }

        /// <summary>
        /// Each setup step unsubscribes first, so enabling twice never doubles a handler. The
        /// stereo refresh runs even without a drawing manager and then zeros the display. The
        /// sketch refresh is skipped without a records manager, which leaves the texts as they
        /// were.
        /// </summary>
        private void InitListeners(bool isAdd)
        {
            switch (_targetMode)
            {
                case AdvanceModuleModeType.Stereo:
                    SetupStereoModeListeners(isAdd);
                    OnHandleStereoRedoUndoStatusUpdate(); // inital stereo stage
                    break;
                case AdvanceModuleModeType.Sketch:
                    SetupSketchModeListeners(isAdd);
                    if(SketchRecordsManager.Instance != null)
                    {
                        OnHandleSketchRedoActionChange(SketchRecordsManager.Instance.LoadedUndoActions.Count, SketchRecordsManager.Instance.LoadedRedoActions.Count); // inital source sketch
                    }
                    break;
                default:
                    break;
            }
        }

        #region Stereo
        private void SetupStereoModeListeners(bool isAdd)
        {
            if (DrawingManager.Instance == null)
                return;

            var sketchShapeCanvas = DrawingManager.SketchDesignDataHandler.SketchShapeCanvas;
            sketchShapeCanvas.undoStates.Updated -= OnHandleStereoRedoUndoStatusUpdate;
            sketchShapeCanvas.redoStates.Updated -= OnHandleStereoRedoUndoStatusUpdate;
            if (isAdd)
            {
                sketchShapeCanvas.undoStates.Updated += OnHandleStereoRedoUndoStatusUpdate;
                sketchShapeCanvas.redoStates.Updated += OnHandleStereoRedoUndoStatusUpdate;
            }
        }


        /// <summary>
        /// Uses the live counts. For example, 3 undo and 0 redo states show undo 3 enabled and redo
        /// 0 disabled. With no drawing manager both buttons are disabled and show 0.
        /// </summary>
        private void OnHandleStereoRedoUndoStatusUpdate()
        {
            if (DrawingManager.Instance)
            {
                var sketchShapeCanvas = DrawingManager.SketchDesignDataHandler.SketchShapeCanvas;
                _redoBtn.interactable = sketchShapeCanvas.redoStates.Count > 0;
                _undoBtn.interactable = sketchShapeCanvas.undoStates.Count > 0;
                _redoNumText.text = sketchShapeCanvas.redoStates.Count.ToString();
                _undoNumText.text = sketchShapeCanvas.undoStates.Count.ToString();
            }
            else
            {
                _redoBtn.interactable = false;
                _undoBtn.interactable = false;
                _redoNumText.text = 0.ToString();
                _undoNumText.text = 0.ToString();
            }
        }

        #endregion

        #region Sketch
        /// <summary>
        /// With no records manager nothing is subscribed, and one created later is not picked up
        /// until the component is enabled again.
        /// </summary>
        private void SetupSketchModeListeners(bool isAdd)
        {
            if (SketchRecordsManager.Instance == null)
                return;

            SketchRecordsManager.Instance.OnRecordActionChanged -= OnHandleSketchRedoActionChange;
            if (isAdd)
            {
                SketchRecordsManager.Instance.OnRecordActionChanged += OnHandleSketchRedoActionChange;
            }
        }

        /// <summary>
        /// A count of zero or less disables its button and shows 0. For example, (2, 0) enables
        /// undo showing 2 and disables redo showing 0.
        /// </summary>
        private void OnHandleSketchRedoActionChange(int numOfUndo, int numOfRedo)
        {
            if (numOfUndo > 0)
            {
                _undoBtn.interactable = true;
                _undoNumText.text = numOfUndo.ToString();
            }
            else
            {
                _undoBtn.interactable = false;
                _undoNumText.text = 0.ToString();
            }

            if (numOfRedo > 0)
            {
                _redoBtn.interactable = true;
                _redoNumText.text = numOfRedo.ToString();
            }
            else
            {
                _redoBtn.interactable = false;
                _redoNumText.text = 0.ToString();
            }
        }
        #endregion
    }
}
