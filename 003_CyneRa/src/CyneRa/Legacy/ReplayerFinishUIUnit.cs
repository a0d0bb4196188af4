/*
 * Shows the end-of-replay panel. InitUI anchors each overlay to ReferenceManagerStart's
 * otherUICamera and initialises both result panels. SetDisplay(true) hides the editor slide panel,
 * stretches the shapes camera viewport to full screen, and shows the timeout or completion panel
 * chosen by lastLearnResult.timeExpired. PSCallBackUnit undoes the viewport and slide panel
 * changes.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ReplayerFinishUIUnit : ReplayUIBase
    {
        public UIWidget[] overlays;
        public ReplayLearnCompleteUnit completeUI;
        public ReplayLearnTimeoutUnit timeoutUI;
        
        private float _currentPathTarget;

        public override void InitUI()
        {
            foreach (UIWidget widget in overlays)
            {
                widget.SetAnchor(ReferenceManagerStart.Instance.otherUICamera.transform);
            }
            completeUI.InitUI();
            timeoutUI.InitUI();
        }

        public override void SetDisplay(bool to)
        {
            if (to == true)
            {
                ShapeManager.Instance.ShowHideEditorSlidePanel(false);
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.fullScreenBottomRight;

                // Only the chosen panel is reset and shown; the other keeps its current state.
                if (ReplayManager.Instance.lastLearnResult.timeExpired == true)
                {
                    timeoutUI.ResetPanel();
                    timeoutUI.SetDisplay(to);
                }
                else
                {
                    completeUI.ResetPanel();
                    completeUI.SetDisplay(to);
                }
                gameObject.SetActive(true);
            }
            else
            {
                completeUI.SetDisplay(false);
                timeoutUI.SetDisplay(false);
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Forwards to the completion panel only.
        /// </summary>
        public void UpdateTotalScore(float score, int mistakes)
        {
            completeUI.UpdateTotalScore(score, mistakes);
        }
    }
}
