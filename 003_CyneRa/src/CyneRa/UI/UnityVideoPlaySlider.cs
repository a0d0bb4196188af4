/*
 * A slider that drives seeking in its UnityVideoPlayPopup. Pressing or dragging sets IsDragging so
 * the popup stops moving the thumb. Releasing seeks to the slider's 0..1 value through
 * SkipToPercent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CyneRa.UI
{
    public class UnityVideoPlaySlider : Slider
    {
        [SerializeField] private UnityVideoPlayPopup parentPopupControl;


        public override void OnDrag(PointerEventData eventData)
        {
            base.OnDrag(eventData);

            parentPopupControl.IsDragging = true;
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);

            // value is read after the base handler runs, so the seek uses the position where the
            // pointer was released.
            TrySkip(value);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            parentPopupControl.IsDragging = true;
        }

        public void TrySkip(float value)
        {
            parentPopupControl.SkipToPercent(value);
        }
    }
}
