/*
 * Static pointer helpers that hide the difference between mouse and touch platforms behind a
 * single position, tap and UI-check API. Each call picks its path by asking the current
 * StandaloneInputModuleExtent whether the platform is desktop, a Chromebook with a mouse, or
 * mobile. Touch paths remember fingers that touched a joystick-tagged object and skip them until
 * they lift. Tap detection keeps per-finger start positions and a dragging set across calls, so
 * GetTap needs polling every frame to see each touch's Began, Moved and Ended phases. Init clears
 * the finger state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using CyneRa.Common.InputSystem;

namespace CyneRa.PlanetCollabScene.InputSystem
{
    public static class PlanetInputProxy
    {
        // Drag state per finger
        private static readonly Dictionary<int, Vector2> _tapStartPos = new Dictionary<int, Vector2>();
        /// <summary>
        /// Ids whose finger moved more than the dead zone from where it began; such a finger ending
        /// is not a tap.
        /// </summary>
        private static readonly HashSet<int> _draggingIds = new HashSet<int>();
        /// <summary>
        /// Last valid pointer position; MousePosition returns it when no valid mouse or touch
        /// position is available.
        /// </summary>
        private static Vector3 _lastPointerPosition;
        /// <summary>
        /// Compared with the straight-line distance in raw screen pixels, with no DPI scaling.
        /// </summary>
        private static float _dragDeadZone = 10f; // pixels
        private const string joystickTag = "GameController";
        
        /// <summary>
        /// Replaced by a fresh set in CleanupEndedFingers, which keeps only ids still touching.
        /// </summary>
        static HashSet<int> _joystickFingerIds = new HashSet<int>();
        
        // Mouse press start position for tap detection
        private static Vector2 _mouseStartPos;
        
        /// <summary>
        /// Does not reset _lastPointerPosition or _mouseStartPos.
        /// </summary>
        public static void Init()
        {
            _joystickFingerIds.Clear();
            _tapStartPos.Clear();
            _draggingIds.Clear();
        }
        
        public static Vector3 MousePosition
        {
            get
            {
                CleanupEndedFingers();
                // Desktop/browser-style platforms: raw mouse position.
                if (CurrentInputModule.IsDesktopPlatform() || CurrentInputModule.IsChromebookPlatformHasMouse())
                {
                    // Moving onto UI or the joystick freezes the reported position at the last
                    // spot outside them.
                    if (!IsMouseOverUI() && !IsMouseOverJoystick())
                    {
                        return _lastPointerPosition = Input.mousePosition;
                    }

                    // While the mouse is over UI or the joystick, the last position off them is
                    // returned instead of the live one.
                    return _lastPointerPosition;
                }

                if (CurrentInputModule.IsMobilePlatform())
                {
                    // Return latest finger that is not over the joystick or UI
                    for (int i = Input.touchCount - 1; i >= 0; i--)
                    {
                        var touch = Input.touches[i];
                        int id = touch.fingerId;

                        if (IsFingerOverJoystick(touch))
                            _joystickFingerIds.Add(id);

                        if (!_joystickFingerIds.Contains(id) && !IsFingerOverUI(touch))
                            return _lastPointerPosition = touch.position;
                    }
                }
                
                // Also reached on mobile with no valid touches and when no platform check matches.
                return _lastPointerPosition;
            }
        }

        // TAP = touch that began & ended within small distance
        public static bool GetTap(int buttonIndex = 0)
        {
            CleanupEndedFingers();
            // Desktop / browser-style / Chromebook (mouse): press-then-release, rejected
            // if the release is too far from where the press began (a drag, not a tap).
            if (CurrentInputModule.IsDesktopPlatform() || CurrentInputModule.IsChromebookPlatformHasMouse())
            {
                // The start position is shared by every buttonIndex, so interleaved presses of
                // different buttons overwrite each other's start.
                if (Input.GetMouseButtonDown(buttonIndex))
                {
                    _mouseStartPos = (IsMouseOverUI() || IsMouseOverJoystick())
                        ? new Vector2(float.NaN, float.NaN)   // invalid marker
                        : (Vector2)Input.mousePosition;
                }

                if (Input.GetMouseButtonUp(buttonIndex))
                {
                    if (IsMouseOverUI() || IsMouseOverJoystick())
                        return false;

                    Vector2 endPos = Input.mousePosition;
                    // For example, a press at (100,100) and a release at (106,108) are 10 px
                    // apart, which is within the dead zone, so a tap is reported; 11 px would not
                    // be.
                    if (!float.IsNaN(_mouseStartPos.x) &&
                        Vector2.Distance(endPos, _mouseStartPos) <= _dragDeadZone)
                    {
                        return true;
                    }
                }
            }

            // Mobile / hybrid platform: touch with a dead zone
            else if (CurrentInputModule.IsMobilePlatform())
            {
                // Cache joystick fingers
                for (int i = 0; i < Input.touchCount; i++)
                {
                    var t = Input.touches[i];
                    if (IsFingerOverJoystick(t))
                        _joystickFingerIds.Add(t.fingerId);
                }
                CleanupEndedFingers();

                // Track all fingers
                for (int i = 0; i < Input.touchCount; i++)
                {
                    var t = Input.touches[i];
                    int id = t.fingerId;

                    if (_joystickFingerIds.Contains(id))
                        continue;

                    // When finger begins
                    if (t.phase == TouchPhase.Began)
                    {
                        // A finger that begins over UI gets no start entry, so its Ended phase is
                        // never a tap.
                        if (!IsFingerOverUI(t))
                        {
                            _tapStartPos[id] = t.position;
                            _draggingIds.Remove(id);
                        }
                    }
                    // While finger moves, detect drag
                    else if (t.phase == TouchPhase.Moved)
                    {
                        if (_tapStartPos.TryGetValue(id, out var startPos))
                        {
                            var dist = Vector2.Distance(t.position, startPos);
                            // Once marked, a finger stays dragging even if it returns inside the
                            // dead zone.
                            if (dist > _dragDeadZone)
                            {
                                _draggingIds.Add(id);
                            }
                        }
                    }
                    // When finger ends
                    else if (t.phase == TouchPhase.Ended)
                    {
                        bool wasDragging = _draggingIds.Contains(id);
                        bool startedTap = _tapStartPos.ContainsKey(id);

                        _draggingIds.Remove(id);
                        _tapStartPos.Remove(id);

                        // Only treat as tap if:
                        // - it began as a valid tap
                        // - and it never crossed deadzone
                        if (!wasDragging && startedTap)
                        {
                            // Returns at the first qualifying finger, so later touches are not
                            // processed on this call.
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// On mobile, any touch over UI counts unless it is also over the joystick; the cached
        /// joystick set is not consulted.
        /// </summary>
        public static bool IsPointerOverUI()
        {
            // Desktop/browser-style platforms: raw mouse is the "finger".
            if (CurrentInputModule.IsDesktopPlatform() || CurrentInputModule.IsChromebookPlatformHasMouse())
            {
                if (IsMouseOverUI())
                    return true;
                return false;
            }

            if (CurrentInputModule.IsMobilePlatform())
            {
                for (int i = 0; i < Input.touchCount; i++)
                {
                    var touch = Input.touches[i];

                    if (IsFingerOverUI(touch) && !IsFingerOverJoystick(touch))
                    {
                        return true; // One valid UI finger is enough
                    }
                }
            }

            return false; // Camera input is allowed
        }

        public static int TouchCount => Input.touchCount;

        public static int GetFingerIdFromTouch(int touchIndex)
        {
            // Out-of-range indexes give -1 instead of throwing.
            if (touchIndex < 0 || touchIndex >= Input.touchCount)
                return -1;
            return Input.GetTouch(touchIndex).fingerId;
        }
        
        public static bool GetKeyDown(string name)
        {
            return Input.GetKeyDown(name);
        }
        
        /// <summary>
        /// Builds a new set instead of removing in place; with no touches, the set becomes empty.
        /// </summary>
        private static void CleanupEndedFingers()
        {
            var newSet = new HashSet<int>();

            for (int i = 0; i < Input.touchCount; i++)
            {
                if (_joystickFingerIds.Contains(Input.touches[i].fingerId))
                    newSet.Add(Input.touches[i].fingerId);
            }

            _joystickFingerIds = newSet;
        }
        
        private static StandaloneInputModuleExtent CurrentInputModule => EventSystem.current?.currentInputModule as StandaloneInputModuleExtent;
        private static bool IsFingerOverUI(Touch InputTouch)       => CurrentInputModule != null && CurrentInputModule.IsTouchOverUI(InputTouch);
        private static bool IsFingerOverJoystick(Touch InputTouch) => CurrentInputModule != null && CurrentInputModule.IsTouchOverTag(InputTouch, joystickTag, true);
        private static bool IsMouseOverUI()                        => CurrentInputModule != null && CurrentInputModule.IsMouseOverUI();
        private static bool IsMouseOverJoystick()                  => CurrentInputModule != null && CurrentInputModule.IsMouseOverTag(joystickTag, true);
    }
}
