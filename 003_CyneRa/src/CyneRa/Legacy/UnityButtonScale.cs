/*
 * Scales the object on pointer events: up on hover, down while pressed, and back to the scale
 * captured in Awake otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace CyneRa.Legacy
{
    public class UnityButtonScale : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public Vector3 hover = new Vector3(1.05f, 1.05f, 1.05f);
        public Vector3 pressed = new Vector3(0.9f, 0.9f, 0.9f);

        private Vector3 _originalScale;

        /// <summary>
        /// Hover only starts from Null and exit only ends Hovered, so leaving while pressed keeps
        /// the pressed scale until release. After release, the hover scale returns only on a new
        /// enter.
        /// </summary>
        private ButtonState _buttonState;

        void Awake()
        {
            // The rest scale is taken once here, so a reset overwrites any scale that other code
            // sets later.
            _originalScale = transform.localScale;
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            _buttonState = ButtonState.Down;
            transform.localScale = pressed;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (_buttonState == ButtonState.Down)
            {
                _buttonState = ButtonState.Null;
                transform.localScale = _originalScale;
            }
        }

        void OnDisable()
        {
            // Resets so a button disabled mid-press or mid-hover comes back at its rest scale.
            _buttonState = ButtonState.Null;
            transform.localScale = _originalScale;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_buttonState == ButtonState.Null)
            {
                _buttonState = ButtonState.Hovered;
                transform.localScale = hover;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_buttonState == ButtonState.Hovered)
            {
                _buttonState = ButtonState.Null;
                transform.localScale = _originalScale;
            }
        }

        private enum ButtonState
        {
            Null,
            Hovered,
            Down
        }
    }
}
