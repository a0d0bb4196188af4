// Stand-in for NGUI's UIScrollView (NGUI): a scrolled panel; keeps its scroll state, moves its content on request, with the wheel and with a drag
// (no dragging physics: the content moves at once, and stops at its start, where its clip offset was 0, and at its end, where its widgets end); its scroll bars
// place it and follow it.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
    public enum DragEffect { None, Momentum, MomentumAndSpring }
    public enum ShowCondition { Always, OnlyIfNeeded, WhenDragging }

    public delegate void OnDragNotification();

    public static System.Collections.Generic.List<UIScrollView> list = new System.Collections.Generic.List<UIScrollView>();

    public Movement movement = Movement.Horizontal;
    public DragEffect dragEffect = DragEffect.MomentumAndSpring;
    public bool restrictWithinPanel = true;
    public bool disableDragIfFits = false;
    public bool smoothDragStart = true;
    public float momentumAmount = 35f;
    public float scrollWheelFactor = 0.25f;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;
    public ShowCondition showScrollBars = ShowCondition.OnlyIfNeeded;
    public Vector2 customMovement = new Vector2(1f, 0f);
    public Vector3 currentMomentum = Vector3.zero;

    public OnDragNotification onDragStarted;
    public OnDragNotification onDragFinished;
    public OnDragNotification onMomentumMove;
    public OnDragNotification onStoppedMoving;
    // The project's addition: run when the content is scrolled to its end.
    public OnDragNotification onEndReached;
    // The project's addition: set to reset the position on the next frame.
    public bool resetPositionNow;

    UIPanel mPanel;
    Bounds mBounds;
    bool mPressed;
    Plane mPlane;
    Vector3 mLastPos;
    bool mCalculatedBounds;

    public UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }
    public bool isDragging { get { return false; } }

    public Bounds bounds
    {
        get
        {
            if (!mCalculatedBounds) { mCalculatedBounds = true; mBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, transform); }
            return mBounds;
        }
    }

    public bool canMoveHorizontally { get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f); } }
    public bool canMoveVertically { get { return movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f); } }
    public virtual bool shouldMoveHorizontally { get { return canMoveHorizontally && (panel == null || bounds.size.x > panel.GetViewSize().x); } }
    public virtual bool shouldMoveVertically { get { return canMoveVertically && (panel == null || bounds.size.y > panel.GetViewSize().y); } }

    protected virtual void OnEnable() { list.Add(this); }
    protected virtual void OnDisable() { list.Remove(this); }

    // Its own scroll bars place the content as they are moved (as their values are set).
    protected virtual void Start()
    {
        if (horizontalScrollBar != null) EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
        if (verticalScrollBar != null) EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
    }

    void OnScrollBar() { SetDragAmount(horizontalScrollBar != null ? horizontalScrollBar.value : 0f, verticalScrollBar != null ? verticalScrollBar.value : 0f, false); }

    public void InvalidateBounds() { mCalculatedBounds = false; }
    public void DisableSpring() { }
    public void StopSpring() { }
    public void UpdateScrollbars() { UpdateScrollbars(true); }

    /// <summary>Sets its scroll bars to the content's place (the share SetDragAmount takes; 0 where it has no span), their change not placing it again.</summary>
    public virtual void UpdateScrollbars(bool recalculateBounds)
    {
        if (recalculateBounds) InvalidateBounds();
        if (panel == null) return;
        Vector2 s = span;
        if (horizontalScrollBar != null) horizontalScrollBar.Set(s.x > 0f ? panel.clipOffset.x / s.x : 0f, false);
        if (verticalScrollBar != null) verticalScrollBar.Set(s.y > 0f ? -panel.clipOffset.y / s.y : 0f, false);
    }
    public bool RestrictWithinBounds(bool instant) { return false; }
    public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical) { return false; }

    /// <summary>The span from the view at its start to the far side of its widgets (right, down).</summary>
    Vector2 span
    {
        get
        {
            Vector4 clip = panel.finalClipRegion;
            Vector2 offset = panel.clipOffset;
            return new Vector2(Mathf.Max(0f, bounds.max.x - (clip.x + clip.z * 0.5f - offset.x)), Mathf.Max(0f, clip.y - clip.w * 0.5f - offset.y - bounds.min.y));
        }
    }

    /// <summary>Places the content at that share (0 start, 1 end) of the span from the view at its start to the far side of its widgets, on each axis it moves along.</summary>
    public virtual void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        if (panel == null) return;
        Vector2 s = span, offset = panel.clipOffset;
        Vector2 target = new Vector2(canMoveHorizontally ? x * s.x : offset.x, canMoveVertically ? -y * s.y : offset.y);
        MoveRelative(offset - target);
    }

    public void ResetPosition()
    {
        InvalidateBounds();
        SetDragAmount(0f, 0f, false);
        currentMomentum = Vector3.zero;
    }

    public void UpdatePosition() { }

    protected virtual void LateUpdate()
    {
        if (resetPositionNow) { resetPositionNow = false; ResetPosition(); }
    }

    public virtual void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        if (panel != null) { var co = panel.clipOffset; co.x -= relative.x; co.y -= relative.y; panel.clipOffset = co; }
        UpdateScrollbars(true);
    }

    public void MoveAbsolute(Vector3 absolute)
    {
        var a = transform.InverseTransformPoint(absolute);
        var b = transform.InverseTransformPoint(Vector3.zero);
        MoveRelative(a - b);
    }

    public void PositionAtEnd() { InvalidateBounds(); SetDragAmount(1f, 1f, false); }
    public void DisableScroll() { enabled = false; }
    /// <summary>A press on the content (a UIDragScrollView's): the plane it lies in, where a drag's pointer is followed.</summary>
    public void Press(bool pressed)
    {
        mPressed = pressed && enabled && gameObject.activeInHierarchy && UICamera.currentCamera != null;
        if (!mPressed) return;
        var ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
        mPlane = new Plane(transform.rotation * Vector3.back, transform.position);
        mPressed = mPlane.Raycast(ray, out float distance);
        mLastPos = ray.GetPoint(distance);
    }

    /// <summary>The pointer dragged while pressed: the content follows it in its plane along its movement; it stops at its start and at its end.</summary>
    public void Drag()
    {
        if (!mPressed || !enabled || !gameObject.activeInHierarchy) return;
        var ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
        if (!mPlane.Raycast(ray, out float distance)) return;
        Vector3 pos = ray.GetPoint(distance), offset = transform.InverseTransformDirection(pos - mLastPos);
        mLastPos = pos;
        MoveWithin(new Vector3(canMoveHorizontally ? offset.x : 0f, canMoveVertically ? offset.y : 0f, 0f));
    }

    /// <summary>The wheel turned over the content: a turn of 1 (ten notches) moves it by scrollWheelFactor times 1000 pixels along its
    /// movement, a turn down bringing the later content in; it stops at its start and at its end.</summary>
    public void Scroll(float delta)
    {
        if (!enabled || !gameObject.activeInHierarchy || scrollWheelFactor == 0f) return;
        float d = delta * scrollWheelFactor * 1000f;
        MoveWithin(new Vector3(canMoveHorizontally ? d : 0f, canMoveVertically ? -d : 0f, 0f));
    }

    /// <summary>Moves the content, no further back than its start nor on past its end: once moved (a wrap content's cells placed for
    /// the view), it goes back by as much as the view reaches past its widgets' far side, still no further back than its start.</summary>
    void MoveWithin(Vector3 relative)
    {
        if (panel != null) { relative.x = Mathf.Min(relative.x, panel.clipOffset.x); relative.y = Mathf.Max(relative.y, panel.clipOffset.y); }
        MoveRelative(relative);
        if (panel == null) return;
        InvalidateBounds();
        if (bounds.size == Vector3.zero) return;
        Vector4 clip = panel.finalClipRegion;
        float pastRight = canMoveHorizontally ? Mathf.Max(0f, clip.x + clip.z * 0.5f - bounds.max.x) : 0f;
        float pastBottom = canMoveVertically ? Mathf.Max(0f, bounds.min.y - (clip.y - clip.w * 0.5f)) : 0f;
        if (pastRight > 0f || pastBottom > 0f) MoveRelative(new Vector3(Mathf.Min(pastRight, panel.clipOffset.x), Mathf.Max(-pastBottom, panel.clipOffset.y), 0f));
    }
}
