/*
 * Writes a debug log line when the sibling CustomExpendableButton finishes expanding, finishes
 * collapsing or has a sub-button clicked, by subscribing to its events in Awake. Two context-menu
 * commands collapse it, animated or instant.
 */
using UnityEngine;

namespace Custom.ExpendableButton
{
    /// <summary>Optional helper that logs lifecycle events. Useful while debugging in the editor.</summary>
    [RequireComponent(typeof(CustomExpendableButton))]
    public class CustomExpendableButtonDemoLogger : MonoBehaviour
    {
        protected CustomExpendableButton _target;

        protected virtual void Awake()
        {
            _target = GetComponent<CustomExpendableButton>();
            // Handlers are added with +=, so other subscribers on the same events keep receiving
            // them.
            _target.OnExpanded += () => Debug.Log("[ExpendableButton] '" + name + "' expanded.");
            _target.OnCollapsed += () => Debug.Log("[ExpendableButton] '" + name + "' collapsed.");
            _target.OnSubButtonClicked += (int i) => Debug.Log("[ExpendableButton] '" + name + "' sub-button " + i + " clicked.");
        }

        [ContextMenu("ResetTrigger")]
        public void ResetTrigger()
        {
            // _target is only set in Awake, so a context-menu call before that does nothing.
            if (_target != null)
                _target.ResetToInitial();
        }

        [ContextMenu("ResetTriggerInstant")]
        public void ResetTriggerInstant()
        {
            if (_target != null)
                _target.ResetToInitial(instant: true);
        }
    }
}
