/*
 * A side panel switches ShapeManager between the Boolean modifier, recorded as Intersect, and the
 * Subtract modifier, and binds its cancel and apply buttons to ShapeManager's special-mode calls.
 * Each toggle change turns off the toggle and its collider. A polling coroutine, started on
 * enable, turns them back on once the "EditorProgressPopup" is found closed on two checks a second
 * apart. InitUI binds the handlers once and, on every call, sets the toggle to match the current
 * mode.
 */
using System.Collections;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class BooleanSidePanelUI : SpecialModeUIBase
    {
        public GameObject applyButtonShield;
        [SerializeField]
        private UIButton _cancelBtn;
        [SerializeField]
        private UIButton _applyBtn;
        [SerializeField]
        private UIToggle _modeToggle;
        [SerializeField]
        private BoxCollider _m_interactableCollider;
        /// <summary>
        /// uGUI Toggle on the same object as _modeToggle; it is fetched in InitUI, so InitUI must
        /// run before the coroutine or UpdateBooleanMode uses it.
        /// </summary>
        private UnityEngine.UI.Toggle _toggle;
        public BooleanMode CurrentMode { get; set; }
        
        /// <summary>
        /// Makes handler binding and the Toggle lookup happen on the first InitUI call only.
        /// </summary>
        private bool _hasInit;
        private Coroutine _trackingBooleanStatusCoroutine;

        void OnEnable()
        {
            InitBooleanStatusTracking();
        }
        
        public override void InitUI()
        {
            if (!_hasInit)
            {
                _hasInit = true;
                EventDelegate.Set(_modeToggle.onChange, UpdateBooleanMode);
                EventDelegate.Set(_cancelBtn.onClick, ShapeManager.Instance.CancelSpecialMode);
                EventDelegate.Set(_applyBtn.onClick, ShapeManager.Instance.ApplyChangesFromSpecialMode);
                _toggle = _modeToggle.GetComponent<UnityEngine.UI.Toggle>();
            }
    
            _modeToggle.Set(ShapeManager.Instance.booleanMode == (DataModel.ModifierType.Boolean), false);
        }
        
        /// <summary>
        /// Stops any earlier loop so that only one polling coroutine runs after each enable.
        /// </summary>
        void InitBooleanStatusTracking()
        {
            if (_trackingBooleanStatusCoroutine != null)
            {
                StopCoroutine(_trackingBooleanStatusCoroutine);
                _trackingBooleanStatusCoroutine = null;
            }
    
            _trackingBooleanStatusCoroutine = StartCoroutine(TrackingBooleanStatusIEum());
        }
        
        IEnumerator TrackingBooleanStatusIEum()
        {
            WaitForSeconds tempWaitForSecs = new WaitForSeconds(0.5f);
            WaitForSeconds tempDelayForSecs = new WaitForSeconds(1f);
            
            // Timing example: after the one-second start delay, a popup that has closed is seen at
            // the next check and confirmed one second later, so controls return about 1 to 1.5
            // seconds after it closes.
            yield return tempDelayForSecs;

            while (true)
            {
                if (!Custom.Tool.PopupGenerator.IsPopupOpened("EditorProgressPopup"))
                {
                    yield return tempDelayForSecs;
                    if (!Custom.Tool.PopupGenerator.IsPopupOpened("EditorProgressPopup"))
                    {
                        _toggle.enabled = true;
                        _modeToggle.enabled = true;
                        _m_interactableCollider.enabled = true;
                    }
                }
    
                yield return tempWaitForSecs;
            }
        }

        /// <summary>
        /// Input is turned off first so the toggle cannot be flipped again mid-change; only the
        /// polling coroutine turns it back on.
        /// </summary>
        void UpdateBooleanMode()
        {
            _toggle.enabled = false;
            _modeToggle.enabled = false;
            _m_interactableCollider.enabled = false;

            if (_modeToggle.value)
            {
                // SetBoolean and anyActionMade are touched only when the mode actually changes;
                // choosing the current mode leaves them alone but still turns off input.
                if (ShapeManager.Instance.booleanMode != DataModel.ModifierType.Boolean)
                {
                    CurrentMode = BooleanMode.Intersect;
                    ShapeManager.Instance.SetBoolean(DataModel.ModifierType.Boolean);

                    ShapeManager.Instance.anyActionMade = true;
                }
                
            }
            else
            {
                if (ShapeManager.Instance.booleanMode != DataModel.ModifierType.Subtract)
                {
                    CurrentMode = BooleanMode.Subtract;
                    ShapeManager.Instance.SetBoolean(DataModel.ModifierType.Subtract);

                    ShapeManager.Instance.anyActionMade = true;
                }
                
            }
        }

    }
}
