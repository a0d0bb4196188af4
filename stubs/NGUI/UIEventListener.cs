// Stand-in for NGUI's UIEventListener (NGUI): forwards the event messages UICamera sends to an object (OnClick, OnPress, OnDrag...) to delegates.
using UnityEngine;

/// <summary>
/// Each event message the object receives calls the matching delegate, if set, with this object
/// first; Get reuses the object's listener or adds one, so repeated calls share one component.
/// </summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void FloatDelegate(GameObject go, float delta);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void ObjectDelegate(GameObject go, GameObject obj);
    public delegate void KeyCodeDelegate(GameObject go, KeyCode key);

    public object parameter;

    public VoidDelegate onSubmit;
    public VoidDelegate onClick;
    public VoidDelegate onDoubleClick;
    public BoolDelegate onHover;
    public BoolDelegate onPress;
    public BoolDelegate onSelect;
    public FloatDelegate onScroll;
    public VoidDelegate onDragStart;
    public VectorDelegate onDrag;
    public VoidDelegate onDragOver;
    public VoidDelegate onDragOut;
    public VoidDelegate onDragEnd;
    public ObjectDelegate onDrop;
    public KeyCodeDelegate onKey;
    public BoolDelegate onTooltip;

    void OnSubmit() { onSubmit?.Invoke(gameObject); }
    void OnClick() { onClick?.Invoke(gameObject); }
    void OnDoubleClick() { onDoubleClick?.Invoke(gameObject); }
    void OnHover(bool isOver) { onHover?.Invoke(gameObject, isOver); }
    void OnPress(bool isPressed) { onPress?.Invoke(gameObject, isPressed); }
    void OnSelect(bool selected) { onSelect?.Invoke(gameObject, selected); }
    void OnScroll(float delta) { onScroll?.Invoke(gameObject, delta); }
    void OnDragStart() { onDragStart?.Invoke(gameObject); }
    void OnDrag(Vector2 delta) { onDrag?.Invoke(gameObject, delta); }
    void OnDragOver() { onDragOver?.Invoke(gameObject); }
    void OnDragOut() { onDragOut?.Invoke(gameObject); }
    void OnDragEnd() { onDragEnd?.Invoke(gameObject); }
    void OnDrop(GameObject go) { onDrop?.Invoke(gameObject, go); }
    void OnKey(KeyCode key) { onKey?.Invoke(gameObject, key); }
    void OnTooltip(bool show) { onTooltip?.Invoke(gameObject, show); }

    public static UIEventListener Get(GameObject go)
    {
        var listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }
}
