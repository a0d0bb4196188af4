// Stand-in for NGUI's UIWrapContent (NGUI, with the project's paging fields): a pool of child cells laid out at itemSize steps; each laid-out cell is handed to onInitializeItem.
// As its panel's clip moves (a scroll), a row of cells that falls more than half the pool behind the view is placed again on its far side, and handed on with its new index.
using System.Collections.Generic;
using UnityEngine;

public class UIWrapContent : MonoBehaviour
{
    public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex, bool changingGallery, bool down);

    public int itemSize = 100;
    public bool cullContent = true;
    public int minIndex = 0;
    public int maxIndex = 0;
    public bool hideInactive = false;
    public OnInitializeItem onInitializeItem;

    // The project's additions for paged lists: columns per row, the visible window, custom row sizes and the content size.
    public int columnCount = 1;
    public int startIdx = 0;
    public int endIdx = 0;
    public bool customSizes = false;
    public List<float> itemPositions = new List<float>();
    public List<float> itemHeights = new List<float>();
    public Vector2 minContent = Vector2.zero;

    protected List<Transform> mChildren = new List<Transform>();
    UIPanel mPanel;

    protected virtual void Start()
    {
        SortBasedOnScrollMovement();
        mPanel = GetComponentInParent<UIPanel>();
        if (mPanel != null) mPanel.onClipMove += panel => WrapContent();
    }

    public virtual void SortBasedOnScrollMovement()
    {
        mChildren.Clear();
        for (int i = 0; i < transform.childCount; ++i)
        {
            var t = transform.GetChild(i);
            if (hideInactive && !t.gameObject.activeInHierarchy) continue;
            mChildren.Add(t);
        }
        // Laid out as the project's own resets lay a list out (a new gallery): its cells cleared, no page asked for; the list's
        // search fills them.
        ResetChildPositions(true, false);
    }

    public void ResetChildPositions() { ResetChildPositions(false, true); }

    // The project's form hands its flags on to each cell: a reset for a new gallery (changingGallery) lets the
    // handlers clear the cells and ask for nothing.
    public virtual void ResetChildPositions(bool changingGallery, bool down)
    {
        if (mChildren.Count != transform.childCount)
        {
            mChildren.Clear();
            for (int i = 0; i < transform.childCount; ++i) mChildren.Add(transform.GetChild(i));
        }
        int cols = Mathf.Max(1, columnCount);
        for (int i = 0; i < mChildren.Count; ++i)
        {
            var t = mChildren[i];
            float y = customSizes && i < itemPositions.Count ? itemPositions[i] : -(i / cols) * itemSize;
            t.localPosition = new Vector3((i % cols) * itemSize, y, 0f);
            UpdateItem(t, i, changingGallery, down);
        }
    }

    protected virtual void UpdateItem(Transform item, int index, bool changingGallery, bool down)
    {
        if (onInitializeItem == null) return;
        int realIndex = startIdx + index;
        if (minIndex == maxIndex || (minIndex <= realIndex && realIndex <= maxIndex))
            onInitializeItem(item.gameObject, index, realIndex, changingGallery, down);
    }

    public int GetActiveChildCount()
    {
        int n = 0;
        for (int i = 0; i < transform.childCount; ++i) if (transform.GetChild(i).gameObject.activeSelf) n++;
        return n;
    }

    public void ResetCustomSizes() { itemPositions.Clear(); itemHeights.Clear(); }

    public float GetRelativeCustomSize()
    {
        if (itemPositions.Count == 0) return 0f;
        return Mathf.Abs(itemPositions[itemPositions.Count - 1]) + (itemHeights.Count > 0 ? itemHeights[itemHeights.Count - 1] : 0f);
    }

    bool InRange(int realIndex) { return minIndex == maxIndex || (minIndex <= realIndex && realIndex <= maxIndex); }

    /// <summary>Each cell more than half the pool's height above the view's centre goes below the pool (down: the list moves on), each one as
    /// far below goes above, as long as its new index (row by row, columnCount a row) stays within minIndex..maxIndex (unless they are equal);
    /// one whose place by the view is within them passes the indices out of them on its way (from past the end, back to the last rows).</summary>
    public void WrapContent()
    {
        if (mPanel == null || mChildren.Count == 0) return;
        int cols = Mathf.Max(1, columnCount);
        float extent = (mChildren.Count + cols - 1) / cols * itemSize, half = extent * 0.5f;
        var corners = mPanel.worldCorners;
        float centre = transform.InverseTransformPoint((corners[0] + corners[2]) * 0.5f).y;
        for (int i = 0; i < mChildren.Count; ++i)
        {
            var t = mChildren[i];
            bool down = t.localPosition.y - centre > half;
            Vector3 step = new Vector3(0f, down ? -extent : extent, 0f), last = t.localPosition;
            while (down ? last.y - centre > half : last.y - centre < -half) last += step;
            bool lands = InRange(Mathf.RoundToInt(-last.y / itemSize) * cols + Mathf.RoundToInt(last.x / itemSize));
            while (down ? t.localPosition.y - centre > half : t.localPosition.y - centre < -half)
            {
                var next = t.localPosition + step;
                int realIndex = Mathf.RoundToInt(-next.y / itemSize) * cols + Mathf.RoundToInt(next.x / itemSize);
                if (!InRange(realIndex) && !lands) break;
                t.localPosition = next;
                if (InRange(realIndex)) onInitializeItem?.Invoke(t.gameObject, i, realIndex, false, down);
            }
        }
    }
}
