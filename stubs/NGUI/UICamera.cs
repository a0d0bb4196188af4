// Stand-in for NGUI's UICamera (NGUI): the UI event source; Notify sends an event message (OnClick, OnPress...) to an object, as UICamera does for the object under the pointer;
// a turn of the mouse wheel goes to the object under the pointer (OnScroll), the collider the deepest camera with events on sees there, and so does
// a press of the left button (OnPress), the drag that follows it (OnDrag) and its release (OnPress).
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public enum ControlScheme { Mouse, Touch, Controller }
    public enum EventType { World_3D, UI_3D, World_2D, UI_2D }

    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    public class MouseOrTouch
    {
        public KeyCode key = KeyCode.None;
        public Vector2 pos;
        public Vector2 lastPos;
        public Vector2 delta;
        public Vector2 totalDelta;
        public Camera pressedCam;
        public GameObject last;
        public GameObject current;
        public GameObject pressed;
        public GameObject dragged;
        public float pressTime = 0f;
        public float clickTime = 0f;
        public bool touchBegan = true;
        public bool pressStarted = false;
        public bool dragStarted = false;
        public int ignoreDelta = 0;
    }

    public static MouseOrTouch currentTouch;
    public static int currentTouchID = -100;
    public static GameObject hoveredObject;
    public static GameObject fallThrough;
    public static RaycastHit lastHit;
    public static Vector2 lastEventPosition;
    public static bool ignoreInput = false;
    public static bool inputHasFocus { get { return UIInput.selection != null; } }
    public static VoidDelegate onClick;
    public static VoidDelegate onDoubleClick;
    public static BoolDelegate onPress;
    public static BoolDelegate onHover;
    public static ControlScheme currentScheme = ControlScheme.Mouse;
    public static Camera currentCamera;

    static GameObject mSelected;

    public static GameObject selectedObject
    {
        get { return mSelected; }
        set
        {
            if (mSelected == value) return;
            var prev = mSelected;
            mSelected = value;
            if (prev != null) Notify(prev, "OnSelect", false);
            if (value != null) Notify(value, "OnSelect", true);
        }
    }

    public EventType eventType = EventType.UI_3D;
    public LayerMask eventReceiverMask = -1;
    public bool useMouse = true;
    public bool useTouch = true;
    public bool useKeyboard = true;
    public bool allowMultiTouch = true;
    public float tooltipDelay = 1f;
    public float mouseDragThreshold = 4f;
    public float touchDragThreshold = 40f;

    public Camera cachedCamera { get { return GetComponent<Camera>(); } }

    static int s_LastFrame = -1;
    static MouseOrTouch s_Mouse;

    void Update()
    {
        // One event camera a frame hands out the wheel and the left button.
        if (s_LastFrame == Time.frameCount) return;
        s_LastFrame = Time.frameCount;
        float wheel = Input.GetAxis("Mouse ScrollWheel");
        bool pressed = Input.GetMouseButtonDown(0);
        if ((wheel != 0f || pressed) && !ignoreInput)
        {
            Camera under = null;
            GameObject go = null;
            foreach (var ui in FindObjectsOfType<UICamera>())
            {
                var cam = ui.cachedCamera;
                if (!ui.enabled || cam == null || !cam.enabled || (under != null && cam.depth <= under.depth)) continue;
                if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out var hit, cam.farClipPlane, cam.cullingMask & ui.eventReceiverMask)) { under = cam; go = hit.collider.gameObject; }
            }
            if (wheel != 0f && go != null) Notify(go, "OnScroll", wheel);
            if (pressed && go != null) s_Mouse = new MouseOrTouch { pos = Input.mousePosition, lastPos = Input.mousePosition, pressedCam = under, pressed = go, dragged = go };
        }
        if (s_Mouse != null) ProcessMouse();
    }

    /// <summary>The left button's press on the object under the pointer: OnPress(true) to it, OnDrag with each move once the pointer has
    /// gone past the drag threshold, and OnPress(false) at release.</summary>
    void ProcessMouse()
    {
        var touch = s_Mouse;
        currentTouch = touch;
        currentTouchID = -1;
        currentCamera = touch.pressedCam;
        touch.pos = Input.mousePosition;
        touch.delta = touch.pos - touch.lastPos;
        touch.lastPos = touch.pos;
        if (touch.touchBegan)
        {
            touch.touchBegan = false;
            Notify(touch.pressed, "OnPress", true);
        }
        else if (touch.delta != Vector2.zero)
        {
            touch.totalDelta += touch.delta;
            touch.dragStarted |= touch.totalDelta.magnitude > mouseDragThreshold;
            if (touch.dragStarted) Notify(touch.dragged, "OnDrag", touch.delta);
        }
        if (!Input.GetMouseButton(0))
        {
            Notify(touch.pressed, "OnPress", false);
            s_Mouse = null;
        }
        currentTouch = null;
        currentTouchID = -100;
        currentCamera = null;
    }

    public static bool isDragging { get { return currentTouch != null && currentTouch.dragStarted; } }

    /// <summary>Sends an event message to the object, as UICamera does; a click also runs the static onClick.</summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy) return;
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
        if (funcName == "OnClick") onClick?.Invoke(go);
        else if (funcName == "OnDoubleClick") onDoubleClick?.Invoke(go);
        else if (funcName == "OnPress" && obj is bool p) onPress?.Invoke(go, p);
        else if (funcName == "OnHover" && obj is bool h) onHover?.Invoke(go, h);
    }

    /// <summary>A full click on an object: hover, press, release, click, as UICamera sends them.</summary>
    public static void Click(GameObject go)
    {
        if (go == null || ignoreInput) return;
        currentTouch = new MouseOrTouch { pos = Input.mousePosition, current = go, pressed = go };
        currentTouchID = -1;
        hoveredObject = go;
        Notify(go, "OnHover", true);
        Notify(go, "OnPress", true);
        selectedObject = go;
        Notify(go, "OnPress", false);
        Notify(go, "OnClick", null);
        currentTouch = null;
        currentTouchID = -100;
    }

    public static Camera FindCameraForLayer(int layer)
    {
        foreach (var c in Object.FindObjectsOfType<UICamera>())
        {
            var cam = c.GetComponent<Camera>();
            if (cam != null && (cam.cullingMask & (1 << layer)) != 0) return cam;
        }
        return null;
    }

    public static bool Raycast(Vector3 inPos) { return false; }
    public static bool IsPressed(GameObject go) { return currentTouch != null && currentTouch.pressed == go; }
}
