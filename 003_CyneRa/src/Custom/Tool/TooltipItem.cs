/*
 * Shows a localised tooltip through the TooltipManager singleton while the pointer is over this UI
 * element. Pointer enter either shows it at once or, when the manager has a positive delay, starts
 * a coroutine that shows it after that delay. Pointer exit or a click stops any pending delay and
 * hides the tooltip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Custom.Tool
{ 
    public class TooltipItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        /// <summary>
        /// The localisation key handed to the manager; the attribute keeps values saved under the
        /// older field name.
        /// </summary>
        [SerializeField][FormerlySerializedAs("toolTipStr")]private string _toolTipLocalisationKey;
        protected Coroutine _delayTriggerToolTipCoroutine;
        
        private void Awake()
        {
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            CleanUpAndReset();
            TooltipManager.HideToolTipStatic();
        }
        
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            // A delay of zero or less skips the coroutine and shows the tooltip on the same frame.
            if (TooltipManager.DelayTriggerTime > 0)
            {
                DelayToTriggerTooltip();
                return;
            }
            
            ShowToolTip();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            CleanUpAndReset();
            TooltipManager.HideToolTipStatic();
        }

        public virtual void DelayToTriggerTooltip()
        {
            // Stops any earlier pending delay first, so repeated enters do not queue several
            // shows.
            CleanUpAndReset();
           _delayTriggerToolTipCoroutine = StartCoroutine(DelayToTriggerTooltipIEum(TooltipManager.DelayTriggerTime));
        }

        protected void ShowToolTip()
        {
            TooltipManager.ShowToolTipStatic(_toolTipLocalisationKey);
        }

        protected IEnumerator DelayToTriggerTooltipIEum(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            ShowToolTip();
        }

        protected void CleanUpAndReset()
        {
            if (_delayTriggerToolTipCoroutine != null) StopCoroutine(_delayTriggerToolTipCoroutine);
        }
    }
}
