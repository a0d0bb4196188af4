// Stand-in for NGUI's UITable (NGUI): lays its active children out in columns, one row under another, on Reposition.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
    public delegate void OnReposition();
    public enum Direction { Down, Up }
    public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

    public int columns = 0;
    public Direction direction = Direction.Down;
    public Sorting sorting = Sorting.None;
    public bool hideInactive = true;
    public bool keepWithinPanel = false;
    public Vector2 padding = Vector2.zero;
    public OnReposition onReposition;

    protected bool mReposition = false;
    public bool repositionNow { set { if (value) { mReposition = true; enabled = true; } } }

    /// <summary>How deep under the table the widgets sized for each cell are looked for.</summary>
    public int maxChildDepth = 0;

    public List<Transform> GetChildList()
    {
        var list = new List<Transform>();
        for (int i = 0; i < transform.childCount; ++i)
        {
            var t = transform.GetChild(i);
            if (!hideInactive || (t != null && t.gameObject.activeSelf)) list.Add(t);
        }
        // Only Alphabetic sorting is done here; NGUI also sorts Horizontal and Vertical by
        // position.
        if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        return list;
    }

    protected virtual void Start() { Reposition(); }

    protected virtual void LateUpdate()
    {
        if (mReposition) Reposition();
        enabled = false;
    }

    public virtual void Reposition()
    {
        mReposition = false;
        float y = 0f, x = 0f, rowHeight = 0f;
        int col = 0;
        foreach (var t in GetChildList())
        {
            var w = t.GetComponent<UIWidget>();
            float wd = w != null ? w.width : 0f, ht = w != null ? w.height : 0f;
            t.localPosition = new Vector3(x + padding.x, direction == Direction.Down ? -(y + padding.y) : y + padding.y, t.localPosition.z);
            x += wd + padding.x * 2f;
            rowHeight = Mathf.Max(rowHeight, ht + padding.y * 2f);
            // Columns of 0 or less stack each child in its own row here; in NGUI, 0 means one row
            // with no limit.
            if (columns > 0 && ++col >= columns) { col = 0; x = 0f; y += rowHeight; rowHeight = 0f; }
            else if (columns <= 0) { x = 0f; y += rowHeight; rowHeight = 0f; }
        }
        onReposition?.Invoke();
    }
}
