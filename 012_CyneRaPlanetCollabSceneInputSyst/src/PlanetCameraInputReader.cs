/*
 * Turns Unity's raw input state into camera-oriented queries that callers poll each frame. That
 * state includes mouse buttons and axes, touches, and trackpad values from TrackpadGestureInput.
 * The touch queries record fingers lying over joystick-tagged or UI elements, using the
 * StandaloneInputModuleExtent on the current EventSystem, and exclude those finger ids until the
 * finger lifts. TryGetMultiTouchGesture sets multiTouchActive, which TryGetSingleFingerDrag reads,
 * so the result depends on which of the two ran last. Double-click detection keeps timestamps and
 * positions between calls, and the double-click-and-hold state is sampled at most once per frame
 * through its property.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using CyneRa.Common.InputSystem;

namespace CyneRa.PlanetCollabScene.InputSystem
{
    /// <summary>
    /// Because this is a ScriptableObject, its runtime fields (finger sets, click timestamps,
    /// gesture flags) live on the asset instance, so every component that references the same asset
    /// shares them.
    /// </summary>
    [CreateAssetMenu(fileName = "PlanetCameraInputReader", menuName = "PlanetInputReader/PlanetCameraInputReader")]
    public class PlanetCameraInputReader : ScriptableObject
    {
        /// <summary>
        /// Two finger directions whose dot product of unit vectors is at least this count as
        /// parallel and are treated as a pan; 0.85 means the directions are within about 32 degrees
        /// of each other.
        /// </summary>
        [SerializeField] private float panDotThreshold = 0.85f;
        /// <summary>
        /// Compared against the length of the averaged two-finger delta after division by
        /// PixelScale, so it is in scaled units rather than raw pixels.
        /// </summary>
        [SerializeField] private float panPixelThreshold = 8f;
        /// <summary>
        /// Compared against the absolute pinch value after it has been scaled and clamped.
        /// </summary>
        [SerializeField] private float pinchPixelThreshold = 0.5f;
        /// <summary>
        /// Pinch values are clamped to plus or minus this, so one jumpy frame cannot produce a huge
        /// zoom step.
        /// </summary>
        [SerializeField] private float maxPinchPerFrame = 36f;
        /// <summary>
        /// Multiplied by PixelScale and compared with the raw pixel distance between the two
        /// fingers; fingers closer than that are always handled as a pan, never a pinch.
        /// </summary>
        [SerializeField] private float minSeparationForPinchPx = 28f;
        /// <summary>
        /// Compared with the scaled single-finger delta; smaller moves make TryGetSingleFingerDrag
        /// return false even though it still fills in the delta.
        /// </summary>
        [SerializeField] private float _minDragDistance = 10f;

        /// <summary>
        /// True until the first call that sees two valid fingers; that call only records positions
        /// and reports no gesture, and any call with fewer than two fingers sets it back to true.
        /// </summary>
        private bool firstTwoTouch = true;
        private Vector2 lastPos1 = Vector2.zero;
        private Vector2 lastPos2 = Vector2.zero;
        
        // Track fingers that started over UI/joystick (to ignore them)
        private readonly HashSet<int> _joystickFingerIds = new HashSet<int>();
        /// <summary>
        /// Ids are added by both touch queries but pruned only by CleanupEndedFingers, which
        /// TryGetSingleFingerDrag calls and TryGetMultiTouchGesture does not.
        /// </summary>
        private readonly HashSet<int> _uiFingerIds       = new HashSet<int>();
        
        /// <summary>
        /// Position of the last mouse press, compared with the next press on the desktop path.
        /// </summary>
        private Vector2 _lastMouseClickPos;
        /// <summary>
        /// Position of the last stored tap on the mobile path; zeroed after a double tap.
        /// </summary>
        private Vector2 _lastTouchPos;
        
        [Header("Double Click / Double Tap")]
        [SerializeField] private float _doubleClickThreshold = 0.7f;   // max time between taps
        [SerializeField] private float _tapMaxMovePixels = 12f;        // max movement to count as tap
        /// <summary>
        /// Starts far in the past so the first click gives a time difference far above the
        /// threshold and cannot be a double click.
        /// </summary>
        private float _lastMouseClickTime = -10f;
        /// <summary>
        /// The mobile check requires this to be above zero, so -1 marks no pending first tap, both
        /// at start and after a double tap.
        /// </summary>
        private float _lastTouchTime = -1f;
        /// <summary>
        /// Frame number of the last SampleDoubleClickHold run; -1 guarantees the first read
        /// samples.
        /// </summary>
        private int _doubleClickHoldSampledFrame = -1;
        /// <summary>
        /// Starts far in the past so the first press cannot be treated as following a short click.
        /// </summary>
        private float _lastShortClickTime = -10f;
        
        // Double-click-and-hold state, sampled once per frame in SampleDoubleClickHold
        private bool _wasLeftMousePressedForHold;
        /// <summary>
        /// Time and position at which the current left press began, read on release to decide
        /// whether it was a short click.
        /// </summary>
        private float _pressStartTime;
        private Vector2 _pressStartPos;
        private Vector2 _lastShortClickPos;
        private bool _doubleClickHoldActive;
        private const float ShortClickMaxDuration = 0.3f; // max press duration to count as a short click

        /// <summary>
        /// Tag names passed to the input module's tag checks; fingers over joystickTag are excluded
        /// from camera input, while ignoreTag fingers are only kept out of the UI set.
        /// </summary>
        private const string joystickTag = "GameController";
        private const string ignoreTag = "IgnoreTagPlanet";

        public event UnityAction<Vector2> CameraMove = delegate { };
        public event UnityAction<Vector2> CameraZoom = delegate { };
        public event UnityAction<Vector2> CameraDelta = delegate { };
        public event UnityAction<Vector2> CameraPosition = delegate { };

        public bool LeftMouseDown => Input.GetMouseButtonDown(0);
        public bool RightMousePressed => Input.GetMouseButton(1);
        public bool LeftMousePressed => Input.GetMouseButton(0);
        public bool MiddleMousePressed => Input.GetMouseButton(2);
        /// <summary>
        /// Uses the Input Manager's "Horizontal" and "Vertical" axes, so keyboard or gamepad
        /// bindings defined there drive it.
        /// </summary>
        public Vector2 RawMoveAxis => new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
        /// <summary>
        /// Zoom is carried only in Y; X is always 0.
        /// </summary>
        public Vector2 RawZoomAxis => new Vector2(0, TrackpadGestureInput.ZoomAxis);
        public Vector2 TrackpadPanDelta => TrackpadGestureInput.PanScrollDelta;

        /// <summary>
        /// True while the left button is held down after a short click made shortly
        /// before at nearly the same position.
        /// </summary>
        public bool DoubleClickHoldActive
        {
            // Reading the property performs the sampling, so it must be read every frame for press
            // and release transitions to be seen; extra reads in the same frame return the same
            // value.
            get
            {
                SampleDoubleClickHold();
                return _doubleClickHoldActive;
            }
        }

        /// <summary>
        /// Checks only the mouse pointer; touches are not considered.
        /// </summary>
        public bool IsPointerOverUIOrJoystick() => IsMouseOverUIOrJoystick();

        public Vector2 MouseDeltaRaw => new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));

        /// <summary>
        /// Drag-to-rotate delta. Mouse: raw mouse axes. Trackpad: the trackpad cursor
        /// delta from TrackpadGestureInput, scaled down by a factor of 10.
        /// </summary>
        public Vector2 RotateDragDelta
        {
            get
            {
                return TrackpadGestureInput.IsTrackpadModeSelected
                    ? TrackpadGestureInput.CursorPositionDelta * 0.1f
                    : MouseDeltaRaw;
            }
        }

        public Vector2 PointerPosition => Input.mousePosition;

        /// <summary>
        /// Removes from both sets every id that no longer appears in Input.touches; with no touches
        /// at all, both sets become empty.
        /// </summary>
        private void CleanupEndedFingers()
        {
            _joystickFingerIds.RemoveWhere(id =>
            {
                for (int i = 0; i < Input.touchCount; i++)
                    if (Input.touches[i].fingerId == id)
                        return false;
                return true;
            });

            _uiFingerIds.RemoveWhere(id =>
            {
                for (int i = 0; i < Input.touchCount; i++)
                    if (Input.touches[i].fingerId == id)
                        return false;
                return true;
            });
        }
        
        /// <summary>
        /// Null when there is no EventSystem or its current module is not a
        /// StandaloneInputModuleExtent; the helpers below then report false.
        /// </summary>
        private static StandaloneInputModuleExtent CurrentInputModule => EventSystem.current?.currentInputModule as StandaloneInputModuleExtent;
        private static bool IsFingerOverUI(Touch InputTouch)       => CurrentInputModule != null && CurrentInputModule.IsTouchOverUI(InputTouch);
        private static bool IsFingerOverJoystick(Touch InputTouch) => CurrentInputModule != null && CurrentInputModule.IsTouchOverTag(InputTouch, joystickTag, true);
        private static bool IsFingerOverIgnoreTag(Touch InputTouch) => CurrentInputModule != null && CurrentInputModule.IsTouchOverTag(InputTouch, ignoreTag, true);
        private static bool IsMouseOverUIOrJoystick()
        {
            if (CurrentInputModule == null)
            {
                return false;
            }
            // Only the joystick tag and UI are checked here; ignoreTag has no effect on the mouse.
            return CurrentInputModule.IsMouseOverTag(joystickTag, true) || CurrentInputModule.IsMouseOverUI();
        }

        /// <summary>
        /// Returns the movement of the single finger left after excluding joystick and UI fingers,
        /// scaled by PixelScale; true only when that movement reaches _minDragDistance.
        /// </summary>
        public bool TryGetSingleFingerDrag(out Vector2 delta, out Vector2 pos)
        {
            CleanupEndedFingers();

            float scale = PixelScale();

            // Cache which fingers are over joystick or UI
            for (int i = 0; i < Input.touchCount; i++)
            {
                var t = Input.touches[i];

                // A finger is added whenever it is over the element on any call, not only when it
                // begins, and stays excluded until it lifts.
                if (IsFingerOverJoystick(t))
                {
                    _joystickFingerIds.Add(t.fingerId);
                    continue;
                }

                // A finger over an ignoreTag object skips the UI check on this call, so it is not
                // put in the UI set on that basis and stays a drag candidate.
                if (IsFingerOverIgnoreTag(t))
                    continue;

                if (IsFingerOverUI(t))
                {
                    _uiFingerIds.Add(t.fingerId);
                }
            }

            // Build candidate list: skip joystick fingers AND UI fingers
            var valid = new List<Touch>();

            for (int i = 0; i < Input.touchCount; i++)
            {
                var t = Input.touches[i];

                if (_joystickFingerIds.Contains(t.fingerId))
                    continue;

                if (_uiFingerIds.Contains(t.fingerId))
                    continue;

                valid.Add(t);
            }

            // -----------------------------
            // EXACTLY ONE VALID FINGER
            // -----------------------------
            if (valid.Count != 1)
            {
                delta = Vector2.zero;
                pos = Vector2.zero;
                return false;
            }

            // Do nothing while a multi-touch gesture is active
            if (multiTouchActive)
            {
                delta = Vector2.zero;
                pos = Vector2.zero;
                return false;
            }

            // Use this single finger
            var s = valid[0];

            // Division enlarges the delta when the scale is below 1; for example, a deltaPosition
            // of (30,0) at 160 dpi and 1080 px height gives a scale of 1/3 and a delta of (90,0),
            // which passes the 10-unit minimum.
            delta = s.deltaPosition / scale;
            pos = s.position;

            // The delta and position are filled in even when this returns false.
            return delta.sqrMagnitude >= _minDragDistance * _minDragDistance;
        }
        
        /// <summary>
        /// Combines DPI (160 when unknown) with screen height relative to 1080 and divides by 3;
        /// for example, 160 dpi at 1080 px gives 0.333, and 320 dpi at 2160 px gives 2 × 2 / 3 =
        /// 1.333.
        /// </summary>
        private static float PixelScale()
        {
            float dpiScale   = (Screen.dpi > 0f ? Screen.dpi : 160f) / 160f;
            float resScale   = Screen.height / 1080f;
            float finalScale = (dpiScale * resScale)/3;
            return finalScale;
        }
        
        
        
        // Set while two or more valid fingers are down
        private bool multiTouchActive = false;
        
        /// <summary>
        /// Reports gesture 1 with panDelta for a pan, gesture 2 with pinchDelta for a pinch, and
        /// gesture 0 with false otherwise; all outputs start at zero.
        /// </summary>
        public bool TryGetMultiTouchGesture(out int gesture, out float pinchDelta, out Vector2 panDelta)
        {
            gesture = 0;
            pinchDelta = 0f;
            panDelta = Vector2.zero;

            // Cache which fingers are over joystick or UI
            for (int i = 0; i < Input.touchCount; i++)
            {
                var t = Input.touches[i];

                if (IsFingerOverJoystick(t))
                {
                    _joystickFingerIds.Add(t.fingerId);
                    continue;
                }

                if (IsFingerOverIgnoreTag(t))
                    continue;

                if (IsFingerOverUI(t))
                {
                    _uiFingerIds.Add(t.fingerId);
                }
            }

            // Build candidate list: skip joystick fingers AND UI fingers
            var touches = new List<Touch>();

            for (int i = 0; i < Input.touchCount; i++)
            {
                var t = Input.touches[i];

                if (_joystickFingerIds.Contains(t.fingerId))
                    continue;

                if (_uiFingerIds.Contains(t.fingerId))
                    continue;

                touches.Add(t);
            }

            // Sorting by fingerId makes touches[0] and touches[1] the two lowest ids, so the same
            // pair is used every frame whatever the order of Input.touches; any further fingers
            // are ignored.
            touches.Sort((a, b) => a.fingerId.CompareTo(b.fingerId));

            // Fewer than two valid fingers ends the gesture, so the next pair starts with a
            // priming call again.
            if (touches.Count < 2)
            {
                firstTwoTouch = true;
                multiTouchActive = false;
                return false;
            }

            multiTouchActive = true;

            Vector2 p1 = touches[0].position;
            Vector2 p2 = touches[1].position;

            Vector2 d1 = touches[0].deltaPosition;
            Vector2 d2 = touches[1].deltaPosition;

            d1 /= PixelScale();
            d2 /= PixelScale();

            if (firstTwoTouch)
            {
                firstTwoTouch = false;
                lastPos1 = p1;
                lastPos2 = p2;
                return false;
            }

            // A finger that barely moved gets a zero direction, giving a dot product of 0, so one
            // still finger plus one moving finger is read as a pinch unless the fingers are too
            // close.
            Vector2 dirA = d1.sqrMagnitude > 0.0001f ? d1.normalized : Vector2.zero;
            Vector2 dirB = d2.sqrMagnitude > 0.0001f ? d2.normalized : Vector2.zero;
            
            float dirDot = Vector2.Dot(dirA, dirB);
            bool parallel = dirDot >= panDotThreshold;
            // For example, 28 × 0.333 gives about 9.3 raw pixels at 160 dpi and 1080 px height.
            bool tooClose = (p1 - p2).magnitude < minSeparationForPinchPx * PixelScale();

            if (tooClose || parallel)
            {
                // For example, scaled deltas (30,0) and (24,0) average to (27,0), whose length
                // exceeds 8, so a pan is reported.
                Vector2 panAvg = 0.5f * (d1 + d2);
                if (panAvg.sqrMagnitude >= panPixelThreshold * panPixelThreshold)
                {
                    gesture = 1;
                    panDelta = panAvg;
                    return true;
                }
            }
            else
            {
                // Each finger's position one frame earlier, rebuilt from its raw delta rather than
                // the scaled one so the distance comparison stays in pixels.
                Vector2 prevMid = p1 - touches[0].deltaPosition;
                Vector2 prevMid2 = p2 - touches[1].deltaPosition;

                float prevDist = (prevMid - prevMid2).magnitude;
                float currDist = (p1 - p2).magnitude;

                // Positive when the fingers move together (distance shrinks), negative when they
                // spread. Dividing by PixelScale brings the raw pixel distance change to scaled units.
                float pinch = (prevDist - currDist) / PixelScale();
                // For example, a previous distance of 200 and a current distance of 180 at scale
                // 1/3 give 60, which is clamped to 36.
                pinch = Mathf.Clamp(pinch, -maxPinchPerFrame, maxPinchPerFrame);

                if (Mathf.Abs(pinch) >= pinchPixelThreshold)
                {
                    gesture = 2;
                    pinchDelta = pinch;
                    return true;
                }
            }

            // Reached when a pan or pinch candidate stays under its threshold.
            return false;
        }


        // ----- Double Click / Double Tap -----
        public bool TryGetDoubleClickOrTap(out Vector2 screenPos)
        {
            // Desktop, or Chromebook with a mouse: mouse clicks
            if (CurrentInputModule.IsDesktopPlatform() || CurrentInputModule.IsChromebookPlatformHasMouse())
            {
                // The stored click is replaced on every press and not cleared after a match, so
                // three quick clicks close together report two double clicks.
                Vector2 mousePos = Input.mousePosition;

                if (Input.GetMouseButtonDown(0))
                {
                    float now = Time.time;
                    float timeDiff = now - _lastMouseClickTime;
                    float moveDiff = (mousePos - _lastMouseClickPos).sqrMagnitude;

                    _lastMouseClickTime = now;
                    _lastMouseClickPos = mousePos;

                    // For example, clicks at 1.0 s and 1.5 s that are 5 px apart give 0.5 ≤ 0.7
                    // and 25 ≤ 144, so a double click is reported.
                    bool isDoubleClick =
                        timeDiff <= _doubleClickThreshold &&
                        moveDiff <= _tapMaxMovePixels * _tapMaxMovePixels;

                    if (isDoubleClick)
                    {
                        screenPos = mousePos;
                        return true;
                    }
                }
            }
            // Mobile: touch taps
            else if (CurrentInputModule.IsMobilePlatform())
            {
                screenPos = default;

                // Taps count only when exactly one finger is down.
                if (Input.touchCount != 1)
                    return false;

                Touch touch = Input.GetTouch(0);

                // Only consider taps (finger down first)
                if (touch.phase != TouchPhase.Began)
                    return false;

                float now = Time.time;
                float timeDiff = now - _lastTouchTime;

                // Check double tap
                bool isDoubleTap =
                    _lastTouchTime > 0f &&
                    timeDiff <= _doubleClickThreshold &&
                    (touch.position - _lastTouchPos).sqrMagnitude <= _tapMaxMovePixels * _tapMaxMovePixels;

                if (isDoubleTap)
                {
                    screenPos = touch.position;

                    // Reset so triple-tap doesn't count
                    _lastTouchTime = -1f;
                    _lastTouchPos = Vector2.zero;

                    return true;
                }

                // Store first tap
                _lastTouchTime = now;
                // Any qualifying touch that is not a double tap becomes the new first tap, even if
                // the previous tap was long ago.
                _lastTouchPos = touch.position;
            }

            // Reached for a press that is not a double click, for frames with no press, and when
            // neither platform check matches.
            screenPos = default;
            return false;
        }

        // Samples the double-click-and-hold state at most once per frame.
        private void SampleDoubleClickHold()
        {
            // The same frame's result is reused, so the property can be read many times per frame
            // without seeing a fake transition.
            if (_doubleClickHoldSampledFrame == Time.frameCount)
            {
                return;
            }
            _doubleClickHoldSampledFrame = Time.frameCount;

            bool down = LeftMousePressed;
            Vector2 pos = PointerPosition;

            // Transitions are found by comparing with the previous sample, so a press and release
            // that both fall between two samples are never seen.
            if (down && !_wasLeftMousePressedForHold)
            {
                // Press began: active if it closely follows a short click near the same spot
                float sinceShortClick = Time.time - _lastShortClickTime;
                float moveFromShortClick = (pos - _lastShortClickPos).sqrMagnitude;
                // For example, a short click released at 2.0 s at (100,100) followed by a press at
                // 2.4 s at (105,100) gives 0.4 ≤ 0.7 and 25 ≤ 144, so the hold becomes active.
                _doubleClickHoldActive = sinceShortClick <= _doubleClickThreshold && moveFromShortClick <= _tapMaxMovePixels * _tapMaxMovePixels;
                _pressStartTime = Time.time;
                _pressStartPos = pos;
            }
            else if (!down && _wasLeftMousePressedForHold)
            {
                // Release: remember it as a short click if it was quick and still
                float pressDuration = Time.time - _pressStartTime;
                float pressMove = (pos - _pressStartPos).sqrMagnitude;
                // For example, a press from 1.0 s to 1.2 s that moves 3 px is stored as a short
                // click; a press held 0.5 s is not.
                if (pressDuration <= ShortClickMaxDuration && pressMove <= _tapMaxMovePixels * _tapMaxMovePixels)
                {
                    _lastShortClickTime = Time.time;
                    _lastShortClickPos = pos;
                }
                // Any release ends the hold, whether or not it was short.
                _doubleClickHoldActive = false;
            }

            _wasLeftMousePressedForHold = down;
        }

        /// <summary>
        /// Clearing the sets lets fingers that were excluded before re-enabling take part again;
        /// DisableCameraActions does the same.
        /// </summary>
        public void EnableCameraActions()
        {
            _joystickFingerIds.Clear();
            _uiFingerIds.Clear();
        }

        public void DisableCameraActions()
        {
            _joystickFingerIds.Clear();
            _uiFingerIds.Clear();
        }

        /// <summary>
        /// These three forward to the current module and expect an EventSystem whose active module
        /// is a StandaloneInputModuleExtent.
        /// </summary>
        public bool IsMobilePlatform()
        {
            return CurrentInputModule.IsMobilePlatform();
        }

        public bool IsDesktopPlatform()
        {
            return CurrentInputModule.IsDesktopPlatform();
        }

        public bool IsChromebookPlatformHasMouse()
        {
            return CurrentInputModule.IsChromebookPlatformHasMouse();
        }
    }
}
