// Stand-in for NGUI's UIDragScrollView (NGUI): forwards drags to a scroll view, kept.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}
