/*
 * Turns pointer drags on a UI knob into stick values. A drag places the knob at the pointer
 * projected onto the plane of its neutral position and clamps it to ComputedMaxRange around that
 * point. The knob's offset is then read back and each axis scaled into RawValue. Pressing only
 * sets the target opacity, which Update eases towards each frame, and releasing resets the values,
 * knob position and opacity target. Initialize captures the knob, canvas group, resting opacity
 * and neutral position, and runs on every enable as well as on Start.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CyneRa.Common.InputSystem
{
    /// <summary>
    /// On-screen joystick: a knob dragged within a circle of ComputedMaxRange round its neutral
    /// position gives RawValue (-1..1 on each axis), NormalizedValue and Magnitude. The knob's
    /// canvas group fades to PressedOpacity while pressed. Subclasses (the planet and maze sticks)
    /// add keyboard input and auto-run.
    /// </summary>
    public class TouchJoyStick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        [Header("Camera")]
        [Tooltip("The camera that renders the joystick's canvas")]
        public Camera TargetCamera;

        [Header("Behaviour")]
        [Tooltip("The knob's reach from the neutral position, in the units of its transform")]
        public float MaxRange = 1.5f;
        [Tooltip("The knob's opacity while pressed")]
        public float PressedOpacity = 0.5f;
        [Tooltip("How fast the opacity moves to its target")]
        public float OpacitySpeed = 10f;

        [Header("Events")]
        public UnityEvent OnPointerDownEvent = new UnityEvent();
        public UnityEvent OnDragEvent = new UnityEvent();
        public UnityEvent OnPointerUpEvent = new UnityEvent();

        /// <summary>The stick's value on each axis, -1..1 (a field: subclasses set its axes).</summary>
        public Vector2 RawValue;
        public Vector2 NormalizedValue { get; protected set; }
        public float Magnitude { get; protected set; }

        public float ComputedMaxRange => MaxRange;

        protected Transform _knobTransform;
        protected CanvasGroup _canvasGroup;
        protected float _initialOpacity = 1f;
        protected float _targetOpacity = 1f;
        protected Vector3 _neutralPosition;

        protected virtual void Start()
        {
            Initialize();
        }

        public virtual void Initialize()
        {
            if (_knobTransform == null) _knobTransform = transform;
            if (_canvasGroup == null) _canvasGroup = GetComponent<CanvasGroup>();
            // The resting opacity is whatever alpha the canvas group has when Initialize runs.
            if (_canvasGroup != null) _initialOpacity = _canvasGroup.alpha;
            _targetOpacity = _initialOpacity;
            _neutralPosition = _knobTransform.position;
        }

        protected virtual void OnEnable()
        {
            Initialize();
        }

        protected virtual void Update()
        {
            if (_canvasGroup != null)
            {
                // Unscaled time keeps the fade running while the game is paused; at the default
                // speed of 10, a fade from 1 to 0.5 takes 0.05 seconds.
                _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, _targetOpacity, OpacitySpeed * Time.unscaledDeltaTime);
            }
        }

        public virtual void SetKnobTransform(Transform knob)
        {
            _knobTransform = knob;
        }

        public virtual void SetNeutralPosition(Vector3 position)
        {
            _neutralPosition = position;
        }

        /// <summary>Places the knob at a local position, clamped to the range circle.</summary>
        public virtual void SetKnobPosition(Vector2 localPosition)
        {
            // With MaxRange 1.5, a request for (3, 0) lands at (1.5, 0).
            Vector2 clamped = Vector2.ClampMagnitude(localPosition, ComputedMaxRange);
            if (_knobTransform is RectTransform rect)
            {
                rect.anchoredPosition = clamped;
            }
            else if (_knobTransform != null)
            {
                _knobTransform.localPosition = clamped;
            }
        }

        /// <summary>A screen point in the local space of the knob's parent.</summary>
        protected virtual Vector2 ScreenToLocal(Vector2 screenPosition)
        {
            RectTransform parent = _knobTransform != null ? _knobTransform.parent as RectTransform : null;
            if (parent == null) parent = transform as RectTransform;
            // With no RectTransform to map into, the screen point is returned unchanged.
            if (parent == null) return screenPosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenPosition, TargetCamera, out Vector2 local);
            return local;
        }

        /// <summary>A screen point on the joystick's plane in world space.</summary>
        protected virtual Vector3 ConvertToWorld(Vector3 screenPosition)
        {
            if (TargetCamera == null) return screenPosition;
            // The depth is the neutral position's distance along the camera's forward axis, so the
            // world point lies on the plane through the neutral position facing the camera.
            screenPosition.z = Vector3.Dot(_neutralPosition - TargetCamera.transform.position, TargetCamera.transform.forward);
            return TargetCamera.ScreenToWorldPoint(screenPosition);
        }

        /// <summary>An offset along one axis as a share of the range, -1..1.</summary>
        protected virtual float EvaluateInputValue(float offset)
        {
            // InverseLerp clamps to 0..1 before the sign is applied: with MaxRange 1.5, an offset
            // of -0.75 gives -0.5 and an offset of -3 gives -1.
            return Mathf.InverseLerp(0f, ComputedMaxRange, Mathf.Abs(offset)) * Mathf.Sign(offset);
        }

        protected virtual void ComputeJoystickValue()
        {
            Vector2 offset = _knobTransform is RectTransform rect ? rect.anchoredPosition : (Vector2)_knobTransform.localPosition;
            RawValue.x = EvaluateInputValue(offset.x);
            RawValue.y = EvaluateInputValue(offset.y);
            // NormalizedValue keeps only the direction and is zero when RawValue is zero.
            NormalizedValue = RawValue.normalized;
            Magnitude = RawValue.magnitude;
        }

        protected virtual void ClampToBounds()
        {
            if (_knobTransform == null) return;
            // The clamp works in world space, around the neutral position captured by Initialize
            // or set by SetNeutralPosition.
            Vector3 offset = Vector3.ClampMagnitude(_knobTransform.position - _neutralPosition, ComputedMaxRange);
            _knobTransform.position = _neutralPosition + offset;
        }

        public virtual void OnPointerDown(PointerEventData data)
        {
            // Pressing does not move the knob; only a drag does.
            _targetOpacity = PressedOpacity;
            OnPointerDownEvent?.Invoke();
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (_knobTransform != null)
            {
                // The knob is placed, then clamped, then read, so the values come from the clamped
                // knob.
                _knobTransform.position = ConvertToWorld(eventData.position);
                ClampToBounds();
            }
            ComputeJoystickValue();
            OnDragEvent?.Invoke();
        }

        public virtual void OnPointerUp(PointerEventData data)
        {
            ResetJoystick();
            OnPointerUpEvent?.Invoke();
        }

        public virtual void ResetJoystick()
        {
            RawValue = Vector2.zero;
            NormalizedValue = Vector2.zero;
            Magnitude = 0f;
            _targetOpacity = _initialOpacity;
            // The knob jumps back at once, while the opacity eases back in Update.
            if (_knobTransform != null) _knobTransform.position = _neutralPosition;
        }
    }
}
