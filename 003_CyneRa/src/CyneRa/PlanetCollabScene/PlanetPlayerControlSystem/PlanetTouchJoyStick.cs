/*
 * Provides an on-screen joystick for the planet scene built on TouchJoyStick, adding keyboard
 * input, a range clamp and an auto-run mode. Pointer down and drag put the knob under the pointer,
 * clamp it to ComputedMaxRange from the background centre, and derive RawValue from the knob
 * offset. Dragging nearly straight up shows an auto-run button, and releasing over it locks the
 * output to straight up until a later release elsewhere or the joystick is disabled. While neither
 * dragging nor auto-running, Update feeds the Horizontal and Vertical axes into the same values.
 * Start stops early, skipping base setup, when no camera is set and none is on the blackboard.
 */
using CyneRa.Common.InputSystem;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CyneRa.PlanetCollabScene.PlanetPlayerControlSystem {
    public class PlanetTouchJoyStick : TouchJoyStick, IPointerDownHandler {
        [Tooltip("the canvas group to use as the joystick's knob - the part that moves under your thumb")]
        [SerializeField] private CanvasGroup _knobCanvasGroup;
        [Tooltip("the canvas group to use as the joystick's background")]
        [SerializeField] private CanvasGroup _backgroundCanvasGroup;
        [SerializeField] private RectTransform _rectTransform;

        [Tooltip("auto run button component")]
        [SerializeField] private GameObject _autoRunButton; //this is the auto run button component

        /// <summary>
        /// While set, Update does not touch the output, so the forced straight-up values persist.
        /// </summary>
        private bool _autoRunActive;
        /// <summary>
        /// True from pointer down until pointer up or disable; while set, keyboard input is
        /// ignored.
        /// </summary>
        private bool _isDragging;

        /// <summary>
        /// Background world position captured in Start. _backgroundPositionTarget, where the knob
        /// returns on reset, starts equal to it.
        /// </summary>
        protected Vector3 _initialPosition;
        protected Vector3 _backgroundPositionTarget;
        protected Vector3 _newPosition;

        public RectTransform RectTransform => _rectTransform;

        [SerializeField] private Custom.PriorityEventService.DataBlackboard _externalDataBlackboard;

        /// <summary>
        /// Null when there is no EventSystem or its module is not StandaloneInputModuleExtent.
        /// OnPointerUp then finds no hit object and cannot start auto-run.
        /// </summary>
        private StandaloneInputModuleExtent _inputModule => EventSystem.current?.currentInputModule as StandaloneInputModuleExtent;

        protected override void Start() {
            // The target camera must be the camera used to render this joystick.
            if (TargetCamera == null) {
                // The blackboard camera is used only when none was assigned. Without either,
                // base.Start and the position capture below are skipped.
                if (_externalDataBlackboard.TryGetData("PlanetCollab_UICanvasCamera", out var _loadedCameraObj)) {
                    TargetCamera = (Camera)_loadedCameraObj;
                }
                else {
                    return;
                }
            }

            base.Start();

            _initialPosition = _backgroundCanvasGroup.GetComponent<RectTransform>().position;
            _backgroundPositionTarget = _initialPosition;
        }

        /// <summary>
        /// After base setup, the base class's _canvasGroup and _initialOpacity point at the knob
        /// group, and the neutral position is the background's position.
        /// </summary>
        public override void Initialize() {
            base.Initialize();
            SetKnobTransform(_knobCanvasGroup.transform);
            _canvasGroup = _knobCanvasGroup;
            _initialOpacity = _canvasGroup.alpha;
            SetNeutralPosition(_backgroundCanvasGroup.transform.position);
        }

        /// <summary>
        /// Replaces the base OnEnable with an empty body.
        /// </summary>
        protected override void OnEnable() {
        }

        /// <summary>
        /// Disabling drops drag and auto-run, hides the button, and recentres the knob.
        /// </summary>
        void OnDisable() {
            _isDragging = false;
            _autoRunActive = false;

            if (_autoRunButton != null) {
                _autoRunButton.SetActive(false);
            }

            ResetJoystick();
            _knobTransform.position = _backgroundPositionTarget;
        }

        protected override void Update() {
            if (!gameObject.activeInHierarchy) {
                return;
            }

            base.Update();

            if (_isDragging || _autoRunActive) {
                return;
            }

            // Raw axes without smoothing. A squared length above 0.001 (about 0.032 long) counts
            // as input: diagonal (1, 1) gives NormalizedValue (0.707, 0.707), Magnitude 1.414, and
            // the knob at background plus 0.707 times range on each axis.
            float horizontal = Input.GetAxisRaw("Horizontal");
            float vertical = Input.GetAxisRaw("Vertical");
            Vector2 inputDir = new Vector2(horizontal, vertical);

            if (inputDir.sqrMagnitude > 0.001f) {
                RawValue = inputDir;
                NormalizedValue = inputDir.normalized;
                Magnitude = inputDir.magnitude;

                // update knob position visually
                Vector3 backgroundPos = _backgroundCanvasGroup.transform.position;
                Vector3 knobOffset = (Vector3)NormalizedValue * ComputedMaxRange;
                _knobTransform.position = backgroundPos + knobOffset;
            }
            else {
                ResetJoystick();
            }
        }

        /// <summary>
        /// After the base reset, NormalizedValue and Magnitude are recomputed from whatever
        /// RawValue the base left, and the knob returns to _backgroundPositionTarget.
        /// </summary>
        public override void ResetJoystick() {
            base.ResetJoystick();
            NormalizedValue = RawValue.normalized;
            Magnitude = RawValue.magnitude;
            _knobTransform.position = _backgroundPositionTarget;
        }

        public override void OnPointerDown(PointerEventData data) {
            _isDragging = true;
            _targetOpacity = PressedOpacity;

            Vector3 backgroundCenter = _backgroundCanvasGroup.transform.position;

            // Z is copied from the background so the clamp measures in the screen plane. With
            // range 100, a pointer 150 right and 200 up is 250 away and is pulled to (60, 80). The
            // 1e-5 check avoids dividing by zero.
            _newPosition = ConvertToWorld(data.position);
            _newPosition.z = backgroundCenter.z; // ensure symmetrical Z

            // Clamp knob to max range
            Vector3 dirFromCenter = _newPosition - backgroundCenter;
            float distance = dirFromCenter.magnitude;
            if (distance > ComputedMaxRange && distance > 1e-5f) {
                _newPosition = backgroundCenter + (dirFromCenter / distance) * ComputedMaxRange;
            }

            _knobTransform.position = _newPosition;

            ComputeJoystickValue();
            OnPointerDownEvent?.Invoke();
        }

        public override void OnDrag(PointerEventData eventData) {
            // Uses NormalizedValue from before this event's update, so the button appears once the
            // previous value points almost straight up (y above 0.9).
            if (!_autoRunActive && NormalizedValue.y > 0.9f)
                _autoRunButton.SetActive(true);
            else
                _autoRunButton.SetActive(false);

            _isDragging = true; // mark active drag
            Vector3 backgroundCenter = _backgroundCanvasGroup.transform.position;

            Vector3 newPos = ConvertToWorld(eventData.position);
            newPos.z = backgroundCenter.z; // ensure symmetrical Z

            // Clamp knob to max range relative to background center
            Vector3 dirFromCenter = newPos - backgroundCenter;
            float distance = dirFromCenter.magnitude;
            if (distance > ComputedMaxRange && distance > 1e-5f) {
                newPos = backgroundCenter + (dirFromCenter / distance) * ComputedMaxRange;
            }

            _knobTransform.position = newPos;
            ComputeJoystickValue();
            OnDragEvent?.Invoke();
        }

        // Computes the raw input values from the knob position
        protected virtual void ComputeJoystickValue() {
            // Vector2.Distance ignores z. Inside the range, each axis offset goes through
            // EvaluateInputValue. Outside it, each axis is its share of the distance: offset (30,
            // 40) at distance 50 gives (0.6, 0.8).
            Vector3 backgroundCenter = _backgroundCanvasGroup.transform.position;
            float distance = Vector2.Distance(_knobTransform.position, backgroundCenter);

            if (distance <= ComputedMaxRange) {
                // Full sensitivity inside range 
                RawValue.x = EvaluateInputValue(_knobTransform.position.x - backgroundCenter.x);
                RawValue.y = EvaluateInputValue(_knobTransform.position.y - backgroundCenter.y);
            }
            else {
                // Reduced sensitivity outside range
                float dx = _knobTransform.position.x - backgroundCenter.x;
                float dy = _knobTransform.position.y - backgroundCenter.y;

                RawValue.x = Mathf.InverseLerp(0f, distance, Mathf.Abs(dx)) * Mathf.Sign(dx);
                RawValue.y = Mathf.InverseLerp(0f, distance, Mathf.Abs(dy)) * Mathf.Sign(dy);
            }
        }

        /// <summary>
        /// A release over the auto-run button starts auto-run; any other release ends it and
        /// recentres the knob. Either way the button is hidden afterwards.
        /// </summary>
        public override void OnPointerUp(PointerEventData data) {
            _isDragging = false;

            GameObject hitObject = null;
            if (_inputModule != null) {
                hitObject = _inputModule.GameObjectUnderPointerMouse();
            }

            if (hitObject != null && hitObject == _autoRunButton) {
                ActivateAutoRun();
            }
            else {
                _autoRunActive = false;
                ResetJoystick();
                _knobTransform.position = _backgroundPositionTarget;
            }

            _autoRunButton.SetActive(false);
            OnPointerUpEvent?.Invoke();
        }

        /// <summary>
        /// Overridden with an empty body, so the only limit on the knob is the range clamp in
        /// OnPointerDown and OnDrag.
        /// </summary>
        protected override void ClampToBounds() {
            // Do nothing
        }

        /// <summary>
        /// Forces full straight-up output and draws the knob at the top edge of the range.
        /// </summary>
        private void ActivateAutoRun() {
            _autoRunActive = true;
            _autoRunButton.SetActive(false);
            RawValue = Vector2.up;
            NormalizedValue = Vector2.up;
            Magnitude = 1;
            _knobTransform.position = _backgroundCanvasGroup.transform.position + (Vector3.up * ComputedMaxRange);
        }
    }
}
