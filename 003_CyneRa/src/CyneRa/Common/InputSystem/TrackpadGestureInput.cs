using UnityEngine;

namespace CyneRa.Common.InputSystem
{
    /// <summary>
    /// Reads the scroll wheel as mouse or trackpad gestures. In mouse mode the wheel zooms. In
    /// trackpad mode a two-finger scroll pans and a pinch (which arrives as scroll with Control held)
    /// zooms. The mode is the "SelectedInputMode" player preference until set.
    /// </summary>
    public static class TrackpadGestureInput
    {
        private const string InputModePrefKey = "SelectedInputMode";
        private const string TrackpadModeName = "Trackpad";

        private static bool? _isTrackpadModeSelected;
        private static int _cursorSampleFrame = -1;
        private static Vector2 _lastCursorPosition;
        private static Vector2 _cursorPositionDelta;

        public static bool IsTrackpadModeSelected
        {
            get
            {
                if (_isTrackpadModeSelected == null)
                    _isTrackpadModeSelected = PlayerPrefs.GetString(InputModePrefKey, "") == TrackpadModeName;
                return _isTrackpadModeSelected.Value;
            }
        }

        public static void SetTrackpadModeSelected(bool isSelected)
        {
            _isTrackpadModeSelected = isSelected;
        }

        /// <summary>
        /// Zoom steps this frame; positive zooms in (one wheel notch is 1).
        /// </summary>
        public static float ZoomAxis
        {
            get
            {
                if (!IsTrackpadModeSelected || IsPinchModifierHeld())
                    return Input.mouseScrollDelta.y;
                return 0f;
            }
        }

        /// <summary>
        /// Two-finger scroll this frame, in scroll units; zero in mouse mode and while pinching.
        /// </summary>
        public static Vector2 PanScrollDelta
        {
            get
            {
                if (IsTrackpadModeSelected && !IsPinchModifierHeld())
                    return Input.mouseScrollDelta;
                return Vector2.zero;
            }
        }

        /// <summary>
        /// Cursor movement in screen pixels since the previous frame; zero on the first frame it is
        /// read after a frame without a read.
        /// </summary>
        public static Vector2 CursorPositionDelta
        {
            get
            {
                int frame = Time.frameCount;
                if (frame != _cursorSampleFrame)
                {
                    Vector2 position = Input.mousePosition;
                    _cursorPositionDelta = frame == _cursorSampleFrame + 1 ? position - _lastCursorPosition : Vector2.zero;
                    _lastCursorPosition = position;
                    _cursorSampleFrame = frame;
                }
                return _cursorPositionDelta;
            }
        }

        private static bool IsPinchModifierHeld()
        {
            return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        }
    }
}
