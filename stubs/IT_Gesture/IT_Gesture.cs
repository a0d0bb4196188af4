// Stand-in for IT_Gesture (IT_Gesture input toolkit): the gesture events the code subscribes to. An IT_Gesture in the scene raises the mouse button events
// from Input each frame, as the package's basic detector does, and a one-finger drag of each mouse button (start, each step, end; its index
// the button: 0 left, 1 right, 2 middle) as its drag detector does; the other gestures are raised with the Fire* helpers (no other gesture
// recogniser runs).
using System;
using UnityEngine;

public class IT_Gesture : MonoBehaviour
{
    public static event Action<DragInfo> onDraggingStartE;
    public static event Action<DragInfo> onDraggingE;
    public static event Action<DragInfo> onDraggingEndE;
    public static event Action<DragInfo> onMFDraggingStartE;
    public static event Action<DragInfo> onMFDraggingE;
    public static event Action<DragInfo> onMFDraggingEndE;
    public static event Action<PinchInfo> onPinchE;
    public static event Action<RotateInfo> onRotateE;
    public static event Action<Vector2> onShortTapE;
    public static event Action<Vector2> onDoubleTapE;
    public static event Action<Vector2> onMouse1DownE;
    public static event Action<Vector2> onMouse1E;
    public static event Action<Vector2> onMouse1UpE;
    public static event Action<Vector2> onMouse2DownE;
    public static event Action<Vector2> onMouse2UpE;
    public static event Action<Vector2> onMouse3DownE;
    public static event Action<Vector2> onMouse3UpE;
    public static event Action<Touch> onTouchDownE;
    public static event Action<Vector2> onTouchPosE;
    public static event Action<Touch> onTouchUpE;

    // A new start of the player starts with no handlers (a reset of the engine stand-in drops those of the objects it destroyed).
    static IT_Gesture()
    {
        EngineLoop.OnReset += () => { foreach (var f in typeof(IT_Gesture).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)) if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null); };
    }

    public static void FireDraggingStart(DragInfo info) { if (info.fingerCount > 1) onMFDraggingStartE?.Invoke(info); else onDraggingStartE?.Invoke(info); }
    public static void FireDragging(DragInfo info) { if (info.fingerCount > 1) onMFDraggingE?.Invoke(info); else onDraggingE?.Invoke(info); }
    public static void FireDraggingEnd(DragInfo info) { if (info.fingerCount > 1) onMFDraggingEndE?.Invoke(info); else onDraggingEndE?.Invoke(info); }
    public static void FirePinch(PinchInfo info) { onPinchE?.Invoke(info); }
    public static void FireRotate(RotateInfo info) { onRotateE?.Invoke(info); }
    public static void FireShortTap(Vector2 pos) { onShortTapE?.Invoke(pos); }
    public static void FireDoubleTap(Vector2 pos) { onDoubleTapE?.Invoke(pos); }
    public static void FireMouse1Down(Vector2 pos) { onMouse1DownE?.Invoke(pos); }
    public static void FireMouse1(Vector2 pos) { onMouse1E?.Invoke(pos); }
    public static void FireMouse1Up(Vector2 pos) { onMouse1UpE?.Invoke(pos); }
    public static void FireMouse2Down(Vector2 pos) { onMouse2DownE?.Invoke(pos); }
    public static void FireMouse2Up(Vector2 pos) { onMouse2UpE?.Invoke(pos); }
    public static void FireMouse3Down(Vector2 pos) { onMouse3DownE?.Invoke(pos); }
    public static void FireMouse3Up(Vector2 pos) { onMouse3UpE?.Invoke(pos); }
    public static void FireTouchDown(Touch touch) { onTouchDownE?.Invoke(touch); }
    public static void FireTouchPos(Vector2 pos) { onTouchPosE?.Invoke(pos); }
    public static void FireTouchUp(Touch touch) { onTouchUpE?.Invoke(touch); }

    static IT_Gesture s_Detector;
    readonly Vector2[] m_PressPos = new Vector2[3], m_LastPos = new Vector2[3];
    readonly bool[] m_Dragging = new bool[3];

    // The detector enabled last raises the events (a scene opened over another brings its own); when it goes, another takes over.
    void OnEnable() { s_Detector = this; }
    void OnDisable() { if (s_Detector == this) s_Detector = System.Array.Find(FindObjectsOfType<IT_Gesture>(), g => g != this); }

    /// <summary>The basic detector: left, right and middle mouse buttons down, held and up, at the mouse position.</summary>
    void Update()
    {
        if (s_Detector != this) return;
        Vector2 pos = Input.mousePosition;
        if (Input.GetMouseButtonDown(0)) onMouse1DownE?.Invoke(pos);
        else if (Input.GetMouseButton(0)) onMouse1E?.Invoke(pos);
        for (int b = 0; b < 3; b++)
        {
            if (Input.GetMouseButtonDown(b)) { m_PressPos[b] = m_LastPos[b] = pos; m_Dragging[b] = false; }
            else if (Input.GetMouseButton(b))
            {
                // A drag starts once the pointer is more than a few pixels from where it was pressed, then steps with each move.
                if (!m_Dragging[b] && (pos - m_PressPos[b]).magnitude > 5f) { m_Dragging[b] = true; onDraggingStartE?.Invoke(new DragInfo(m_PressPos[b], Vector2.zero, b, 1, true)); }
                if (m_Dragging[b] && pos != m_LastPos[b]) onDraggingE?.Invoke(new DragInfo(pos, pos - m_LastPos[b], b, 1, true));
                m_LastPos[b] = pos;
            }
            if (Input.GetMouseButtonUp(b) && m_Dragging[b]) { m_Dragging[b] = false; onDraggingEndE?.Invoke(new DragInfo(pos, pos - m_LastPos[b], b, 1, true)); }
        }
        if (Input.GetMouseButtonUp(0)) onMouse1UpE?.Invoke(pos);
        if (Input.GetMouseButtonDown(1)) onMouse2DownE?.Invoke(pos);
        if (Input.GetMouseButtonUp(1)) onMouse2UpE?.Invoke(pos);
        if (Input.GetMouseButtonDown(2)) onMouse3DownE?.Invoke(pos);
        if (Input.GetMouseButtonUp(2)) onMouse3UpE?.Invoke(pos);
    }
}
