/*
 * Runs paired tweeners as an accordion: the main tweener at each index, once its move finishes,
 * shows the follow-up tweener at the same index, and that follow-up, once its hide completes,
 * hides its main tweener. Showing therefore starts from the main list and cascades outward, while
 * hiding starts from the follow-ups and cascades back. _isVisible holds the requested open state,
 * and OnEnable collapses everything and rewires the pairs before any toggle is used.
 */
using System.Collections.Generic;
using Custom.Tool;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_AccordionHomeBase : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private List<FadeMoveTweener> _tweeners = new List<FadeMoveTweener>();
        [SerializeField] private List<FadeMoveTweener> _matchingFollowUpTweeners = new List<FadeMoveTweener>();

        [Header("Runtime")]
        [SerializeField] private bool _isVisible;

        private void OnEnable()
        {
            _isVisible = false;
            Reset();
            // Follow-ups are looked up by the main list's index, so both lists must line up pair
            // by pair and be at least as long. Removing each handler before adding it keeps
            // repeated enables from stacking duplicate subscriptions.
            for (int i = 0; i < _tweeners.Count; i++)
            {
                _tweeners[i].OnMoveFinished -= _matchingFollowUpTweeners[i].ShowUI;
                _matchingFollowUpTweeners[i].OnHideCompleted -= _tweeners[i].HideUI;
                _tweeners[i].OnMoveFinished += _matchingFollowUpTweeners[i].ShowUI;
                _matchingFollowUpTweeners[i].OnHideCompleted += _tweeners[i].HideUI;
            }
        }

        public void ToggleItems()
        {
            _isVisible = !_isVisible;
            if (_isVisible)
            {
                ShowItems();
                return;
            }
            HideItems(true);
        }

        public void ForceToggleItems(bool to)
        {
            // Unlike ToggleItems, asking for the state it is already in does nothing, so callers
            // can force it closed without reopening it.
            if (_isVisible == to) return;
            _isVisible = to;
            if (_isVisible)
            {
                ShowItems();
                return;
            }
            HideItems(true);
        }

        private void ShowItems()
        {
            if (_tweeners == null || _tweeners.Count == 0) return;
            foreach (FadeMoveTweener tweener in _tweeners)
            {
                tweener.ShowUI();
            }
        }

        private void HideItems(bool instant)
        {
            if (_tweeners == null || _tweeners.Count == 0) return;
            // Only the follow-ups are hidden by this loop; any hiding of the main tweeners comes
            // through the OnHideCompleted subscription made in OnEnable.
            foreach (FadeMoveTweener followUpTweener in _matchingFollowUpTweeners)
            {
                if (instant)
                    followUpTweener.InstantHide();
                else
                    followUpTweener.HideUI();
            }
        }

        /// <summary>
        /// Hides both lists instantly without touching _isVisible; OnEnable pairs it with clearing
        /// the flag so a re-enabled accordion starts collapsed.
        /// </summary>
        private void Reset()
        {
            if (_tweeners == null || _tweeners.Count == 0) return;
            foreach (FadeMoveTweener tweener in _tweeners)
            {
                tweener.InstantHide();
            }
            foreach (FadeMoveTweener followUpTweener in _matchingFollowUpTweeners)
            {
                followUpTweener.InstantHide();
            }
        }
    }
}
