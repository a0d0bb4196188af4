// Stand-in for UnityEngine.Input (Unity engine): keys, mouse, axes and touches. The Player and the tests set them
// with the Set* methods; "down" and "up" last for the frame after they were set, as in Unity.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static Touch[] s_Touches = new Touch[0];
        static Vector3 s_MousePosition, s_LastMousePosition;
        static string s_InputString = "";

        public static Vector3 mousePosition { get { return s_MousePosition; } }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool mousePresent { get; set; } = true;
        public static bool touchSupported { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static int touchCount { get { return s_Touches.Length; } }
        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
        public static bool anyKey { get { return s_Held.Count > 0; } }
        public static bool anyKeyDown { get { return s_Down.Count > 0; } }
        public static string inputString { get { return s_InputString; } }

        public static Touch GetTouch(int index) { return s_Touches[index]; }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static bool GetKey(string name) { return GetKey(ToKeyCode(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(ToKeyCode(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(ToKeyCode(name)); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static bool GetButton(string name) { return GetKey(ButtonKey(name)); }
        public static bool GetButtonDown(string name) { return GetKeyDown(ButtonKey(name)); }
        public static bool GetButtonUp(string name) { return GetKeyUp(ButtonKey(name)); }

        /// <summary>
        /// A name other than these four gives KeyCode.None, so the button reads as never pressed,
        /// while Unity throws for a button that is not set up in the input settings.
        /// </summary>
        static KeyCode ButtonKey(string name)
        {
            switch (name) { case "Jump": return KeyCode.Space; case "Fire1": return KeyCode.Mouse0; case "Submit": return KeyCode.Return; case "Cancel": return KeyCode.Escape; default: return KeyCode.None; }
        }

        static KeyCode ToKeyCode(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "space": return KeyCode.Space;
                case "return": case "enter": return KeyCode.Return;
                case "escape": return KeyCode.Escape;
                case "left shift": return KeyCode.LeftShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
            }
            // A key name that is neither listed above nor a KeyCode name gives KeyCode.None and
            // reads as false, while Unity throws for an unknown key name.
            return System.Enum.TryParse(name, true, out KeyCode k) ? k : KeyCode.None;
        }

        public static float GetAxisRaw(string name)
        {
            if (s_Axes.TryGetValue(name, out var v)) return v;
            switch (name)
            {
                case "Horizontal": return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
                case "Vertical": return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
                case "Mouse X": return (s_MousePosition.x - s_LastMousePosition.x) * 0.1f;
                case "Mouse Y": return (s_MousePosition.y - s_LastMousePosition.y) * 0.1f;
                case "Mouse ScrollWheel": return mouseScrollDelta.y * 0.1f;
            }
            // An axis name not set and not listed above reads 0 here, while Unity throws for an
            // axis that is not set up.
            return 0f;
        }

        /// <summary>
        /// No smoothing is applied: keyboard axes jump straight to -1, 0 or 1, while Unity's
        /// GetAxis eases them by the axis's sensitivity and gravity.
        /// </summary>
        public static float GetAxis(string name) { return GetAxisRaw(name); }

        // ---- Set by the Player and the tests (not part of Unity's API) ----

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) { if (s_Held.Add(key)) s_Down.Add(key); }
            else if (s_Held.Remove(key)) s_Up.Add(key);
        }

        /// <summary>Presses and releases a key: down this frame, up the next.</summary>
        public static void PressKey(KeyCode key) { SetKey(key, true); s_ReleaseNext.Add(key); }
        static readonly HashSet<KeyCode> s_ReleaseNext = new HashSet<KeyCode>();

        public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }
        public static void SetMousePosition(Vector3 position) { s_MousePosition = position; }
        public static void SetMouseScroll(Vector2 delta) { mouseScrollDelta = delta; }
        public static void SetAxis(string name, float value) { s_Axes[name] = value; }
        public static void ClearAxis(string name) { s_Axes.Remove(name); }
        public static void SetTouches(params Touch[] touches) { s_Touches = touches ?? new Touch[0]; }
        public static void SetInputString(string text) { s_InputString = text ?? ""; }

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            foreach (var k in s_ReleaseNext.ToList()) { s_Held.Remove(k); s_Up.Add(k); }
            s_ReleaseNext.Clear();
            mouseScrollDelta = Vector2.zero;
            s_LastMousePosition = s_MousePosition;
            s_InputString = "";
        }

        internal static void Reset()
        {
            s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_ReleaseNext.Clear(); s_Axes.Clear();
            s_Touches = new Touch[0];
            s_MousePosition = s_LastMousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
            s_InputString = "";
        }
    }
}
