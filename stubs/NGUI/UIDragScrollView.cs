// Stand-in for NGUI's UIDragScrollView (NGUI): hands the wheel turned over its object to its scroll view (the one set, else the one above it).
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    void OnScroll(float delta)
    {
        var view = scrollView != null ? scrollView : GetComponentInParent<UIScrollView>();
        if (view != null && enabled) view.Scroll(delta);
    }
}
