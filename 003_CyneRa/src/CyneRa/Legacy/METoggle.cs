/*
 * A Slider used as an on/off switch. A tap flips the committed state, and a drag moves the slider
 * freely until release, when it snaps to 0 or 1. Either way SetValue commits the state, recolours
 * colourImage and raises onToggled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace CyneRa.Legacy
{
    [Serializable]
    public class METoggle : Slider, IBeginDragHandler, IEndDragHandler, IPointerClickHandler
    {
        public Image colourImage;

        public Color onColour;
        public Color offColour;

        public Toggle.ToggleEvent onToggled;

        public bool isOn
        {
            // Compares the raw slider value, so mid-drag values such as 0.6 read as off until the
            // release commits them.
            get { return m_Value == 1; }
        }

		public bool wasOn;
        private bool _processing;

        private bool _dragging;

        protected override void Awake()
        {
            base.Awake();
           
            wasOn = isOn;
        }

        public void SetValue(bool on, bool sendCallback = true)
        {
            // OnEndDrag returns early while this is set, so an end of drag raised during the
            // callback does not commit a second time.
            _processing = true;

            // The false argument stops Slider's own onValueChanged from firing, so onToggled is
            // the only notification.
            Set(on ? 1 : 0, false);

            wasOn = on;

            UpdateVisual();
            
            if (sendCallback) onToggled?.Invoke(on);

            _processing = false;
        }
      

        public void UpdateVisual()
        {
            colourImage.color = Color.Lerp(offColour, onColour, m_Value);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _dragging = true;
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if(!_dragging) return;
            
            base.OnDrag(eventData);
            
            UpdateVisual();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_processing) return;

            // Snaps to the nearer end: 0.7 gives on and 0.3 gives off, while 0.5 rounds to 0 under
            // Mathf's round-half-to-even.
            var value = Mathf.RoundToInt(this.value);
            SetValue(value == 1, true);
            _dragging = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Ignores the click that comes with releasing a drag, since OnEndDrag commits that
            // state instead.
            if(_dragging) return;

            SetValue(!wasOn);
        }
    }
}
