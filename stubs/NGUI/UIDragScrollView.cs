// Stand-in for NGUI's UIDragScrollView (NGUI): hands the wheel turned over its object, and a press and drag on it, to its scroll view (the one set,
// else the one above it).
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    UIScrollView view { get { return scrollView != null ? scrollView : GetComponentInParent<UIScrollView>(); } }

    void OnScroll(float delta)
    {
        if (view != null && enabled) view.Scroll(delta);
    }

    void OnPress(bool pressed)
    {
        if (view != null && enabled) view.Press(pressed);
    }

    void OnDrag(Vector2 delta)
    {
        if (view != null && enabled) view.Drag();
    }
}
