/*
 * Turns a button into the switch between the advance module's sketch and stereo modes, picked by
 * the serialized mode. A sketch-mode switcher publishes its button's world position to the sketch
 * global blackboard in Awake, ahead of Start. Start wires the click and OnDestroy clears it. A
 * click in stereo mode finishes the sketch. In sketch mode it begins one unless preview mode is
 * on, and then the current UI selection is cleared.
 */
using NodeCanvas.Framework;
using Sketch.Core;
using Sketch.Helper;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class AdvanceModule_ModeSwitcherUI : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private AdvanceModuleModeType _mode;

        [Header("Components")]
        [SerializeField] Button _canInteractBtn;

        private void Awake()
        {
            if (_mode == AdvanceModuleModeType.Sketch)
            {
                UpdateCreateNewSketchBtnPositionToBlackBoard();
            }
        }

        private void Start()
        {
            InitSwitcherButton(true);
        }

        private void OnDestroy()
        {
            InitSwitcherButton(false);
        }

        /// <summary>
        /// Removing first keeps repeated calls from stacking the handler. Passing false only
        /// removes it.
        /// </summary>
        private void InitSwitcherButton(bool isAdd)
        {
            _canInteractBtn.onClick.RemoveAllListeners();
            if(isAdd)
            {
                _canInteractBtn.onClick.AddListener(OnCanInteractBtnClicked);
            }
        }

        private void OnCanInteractBtnClicked()
        {
            switch (_mode)
            {
                case AdvanceModuleModeType.Stereo:
                    DrawingManager.Instance.FinishSketch();
                    break;
                case AdvanceModuleModeType.Sketch:
                    // In preview mode the click is ignored, and the return also skips clearing the
                    // selection below.
                    if (DrawingManager.IsInPreviewMode)
                    {
                        return;
                    }
                    DrawingManager.Instance.BeginSketch();
                    break;
                default:
                    break;
            }

            // Clearing the selected object leaves the clicked button unselected.
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        private void UpdateCreateNewSketchBtnPositionToBlackBoard()
        {
            var sketchBlackBoard = GlobalBlackboard.Find("SketchGlobalBlackBoard");
            // Without the blackboard the position is simply not published.
            if (sketchBlackBoard == null) return;

            sketchBlackBoard.SetVariableValue("SketchUI_CreateNewSketchBtnPosition", _canInteractBtn.transform.position);
        }
    }
}
