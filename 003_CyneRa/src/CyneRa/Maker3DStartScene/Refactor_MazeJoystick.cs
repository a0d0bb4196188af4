/*
 * Produces a joystick value from three sources: pointer drags on a background rect, the keyboard
 * axes, and an auto-run lock. Pointer down and drag move the knob, clamped to a circle of radius
 * ComputedMaxRange. ComputeJoystickValue then derives RawValue, NormalizedValue and Magnitude from
 * the knob position. Update reads the Horizontal and Vertical axes only while _isDragging and
 * _autoRunActive are both false. Releasing a drag over the auto-run button sets the full-forward
 * value, which holds until a later release elsewhere or until the component is disabled.
 */
using CyneRa.Common.InputSystem;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CyneRa.Maker3DStartScene
{
    /// <summary>
    /// On-screen joystick for the maze, with keyboard axis input and an auto-run
    /// button that locks the knob fully forward when released over it.
    /// </summary>
    public class Refactor_MazeJoystick :
        TouchJoyStick,
        IPointerDownHandler
    {
        [Header("UI")]
        [SerializeField] private CanvasGroup _knobCanvasGroup;
        [SerializeField] private CanvasGroup _backgroundCanvasGroup;
        [SerializeField] private RectTransform _rectTransform;
        /// <summary>
        /// Shown during a drag while the stick points nearly straight up. The pointer-up check
        /// compares the hovered object to this exact GameObject, so a release over one of its
        /// children does not count.
        /// </summary>
        [SerializeField] private GameObject _autoRunButton;

        /// <summary>
        /// While true, Update does not poll the keyboard, so the forward value set by
        /// ActivateAutoRun stays in place; OnPointerDown does not clear it.
        /// </summary>
        private bool _autoRunActive;

        private bool _isDragging;

        /// <summary>
        /// Looked up on every access. It is null when there is no EventSystem or the module is
        /// another type, and then OnPointerUp can never start auto-run.
        /// </summary>
        private StandaloneInputModuleExtent _inputModule => EventSystem.current?.currentInputModule as StandaloneInputModuleExtent;

        private RectTransform _knobRect;
        private RectTransform _backgroundRect;

        /// <summary>
        /// The rects are fetched here and again in Initialize, so _knobRect is set whichever of the
        /// two runs first.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            _knobRect = _knobCanvasGroup.GetComponent<RectTransform>();
            _backgroundRect = _backgroundCanvasGroup.GetComponent<RectTransform>();
            _knobRect.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Hands the knob transform and the background's world position to the base class as the
        /// neutral point. _canvasGroup is pointed at the knob before its alpha is read as the
        /// initial opacity.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            _knobRect = _knobCanvasGroup.GetComponent<RectTransform>();
            _backgroundRect = _backgroundCanvasGroup.GetComponent<RectTransform>();
            SetKnobTransform(_knobRect);
            SetNeutralPosition(_backgroundRect.position);
            _canvasGroup = _knobCanvasGroup;
            _initialOpacity = _canvasGroup.alpha;
            _knobRect.anchoredPosition = Vector2.zero;
        }
        /// <summary>
        /// Left empty, so the base OnEnable body does not run.
        /// </summary>
        protected override void OnEnable()
        {
        }
        /// <summary>
        /// Clearing both flags makes the next enable start in keyboard mode with a centred knob.
        /// ResetJoystick needs _knobRect, which Start or Initialize sets.
        /// </summary>
        private void OnDisable()
        {
            _isDragging = false;
            _autoRunActive = false;
            if (_autoRunButton != null) _autoRunButton.SetActive(false);
            ResetJoystick();
        }

        protected override void Update()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            base.Update();

            // When the player is dragging, let the normal pointer handling control things.
            if (_isDragging || _autoRunActive)
            {
                return;
            }

            float horizontal = Input.GetAxisRaw("Horizontal");
            float vertical = Input.GetAxisRaw("Vertical");

            Vector2 inputVector = new Vector2(horizontal, vertical);

            // A threshold on the squared length of 0.001 (a length of about 0.0316) counts
            // near-zero input as none.
            if (inputVector.sqrMagnitude > 0.001f)
            {
                // Clamp into unit circle
                inputVector = Vector2.ClampMagnitude(inputVector, 1f);

                RawValue = inputVector;
                NormalizedValue = inputVector.normalized;
                Magnitude = inputVector.magnitude;

                _knobRect.anchoredPosition = inputVector * ComputedMaxRange;
            }
            else
            {
                // Runs every idle frame, so the keyboard path keeps the value zeroed whenever no
                // key is held.
                ResetJoystick();
            }
        }

        public override void ResetJoystick()
        {
            RawValue = Vector2.zero;
            NormalizedValue = Vector2.zero;
            Magnitude = 0f;
            _knobRect.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// The knob jumps straight to the pressed point rather than starting from the centre, so
        /// the first value can already be non-zero.
        /// </summary>
        public override void OnPointerDown(PointerEventData data)
        {
            _isDragging = true;
            _targetOpacity = PressedOpacity;
            Vector2 localPos = ScreenToLocal(data.position);

            SetKnobPosition(localPos);

            // Update all values
            ComputeJoystickValue();

            OnPointerDownEvent?.Invoke();
        }

        public override void OnDrag(PointerEventData eventData)
        {
            // Reads NormalizedValue from the previous event, before this drag recomputes it.
            // Because the value is a direction, only the angle counts: y>0.9 means within about
            // 25.8° of straight up, at any knob distance.
            if (!_autoRunActive && NormalizedValue.y > 0.9f)
            {
                _autoRunButton?.SetActive(true);
            }
            else
            {
                _autoRunButton?.SetActive(false);
            }

            _isDragging = true;
            Vector2 localPos = ScreenToLocal(eventData.position);

            SetKnobPosition(localPos);

            // Update all values
            ComputeJoystickValue();

            OnDragEvent?.Invoke();
        }

        public override void OnPointerUp(PointerEventData data)
        {
            _isDragging = false;

            GameObject hovered = null;
            if (_inputModule != null)
                hovered = _inputModule.GameObjectUnderPointerMouse();

            // The null check on hovered keeps a missing button (null == null) from starting
            // auto-run.
            if (hovered != null && hovered == _autoRunButton)
            {
                ActivateAutoRun();
            }
            else
            {
                _autoRunActive = false;
                ResetJoystick();
            }
            // The button is hidden after every release, whichever branch ran.
            _autoRunButton?.SetActive(false);

            OnPointerUpEvent?.Invoke();
        }

        /// <summary>
        /// Left empty because SetKnobPosition already clamps the knob to a circle.
        /// </summary>
        protected override void ClampToBounds() { }

        /// <summary>
        /// Sets the same values a knob held at the top edge would give: Raw and Normalized are
        /// (0,1) and Magnitude is 1.
        /// </summary>
        private void ActivateAutoRun()
        {
            // Lock the knob fully forward.
            _autoRunActive = true;
            _autoRunButton?.SetActive(false);
            RawValue = Vector2.up;
            NormalizedValue = Vector2.up;
            Magnitude = 1f;
            _knobRect.anchoredPosition = Vector2.up * ComputedMaxRange;
        }

        /// <summary>
        /// The null camera matches a Screen Space Overlay canvas. The point is relative to the
        /// background rect and is used unchanged as the knob's anchoredPosition.
        /// </summary>
        private Vector2 ScreenToLocal(Vector2 screenPos)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _backgroundRect,
                screenPos,
                null,
                out var localPos
            );

            return localPos;
        }

        /// <summary>
        /// Example: with a range of 100, a point at (150,0) becomes (100,0), and (30,40) is kept as
        /// it is.
        /// </summary>
        private void SetKnobPosition(Vector2 localPos)
        {
            if (localPos.magnitude > ComputedMaxRange)
            {
                localPos = localPos.normalized * ComputedMaxRange;
            }

            _knobRect.anchoredPosition = localPos;
        }

        /// <summary>
        /// Example: with a range of 100 and the knob at (50,50), RawValue is (0.5,0.5),
        /// NormalizedValue is (0.707,0.707) and Magnitude is 0.707. A length of 0.0316 of the range
        /// or less gives a zero direction.
        /// </summary>
        protected void ComputeJoystickValue()
        {
            Vector2 knobLocalPos = _knobRect.anchoredPosition;

            RawValue = knobLocalPos / ComputedMaxRange;
            NormalizedValue = RawValue.sqrMagnitude > 0.001f ? RawValue.normalized : Vector2.zero;
            Magnitude = Mathf.Clamp01(knobLocalPos.magnitude / ComputedMaxRange);
        }
    }
}
