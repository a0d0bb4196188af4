// Stand-in for NGUI's UIPanel (NGUI): keeps depth, alpha and clipping values (nothing is drawn); a move of its clip offset is told to onClipMove (a wrap content's listener).
using UnityEngine;

public class UIPanel : UIRect
{
    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth = 0;
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] Vector2 mClipOffset = Vector2.zero;
    [SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;

    public delegate void OnClippingMoved(UIPanel panel);

    public OnClippingMoved onClipMove;
    public int sortingOrder = 0;
    public int startingRenderQueue = 3000;
    public bool widgetsAreStatic = false;

    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public UIDrawCall.Clipping clipping { get { return mClipping; } set { mClipping = value; } }
    public Vector2 clipOffset { get { return mClipOffset; } set { if (mClipOffset == value) return; mClipOffset = value; onClipMove?.Invoke(this); } }
    public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }

    public Vector4 finalClipRegion
    {
        get
        {
            if (mClipping == UIDrawCall.Clipping.None) { var s = GetViewSize(); return new Vector4(0f, 0f, s.x, s.y); }
            return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
        }
    }

    public float width { get { return GetViewSize().x; } }
    public float height { get { return GetViewSize().y; } }

    public Vector3[] worldCorners
    {
        get
        {
            var r = finalClipRegion;
            float x0 = r.x - r.z * 0.5f, y0 = r.y - r.w * 0.5f, x1 = x0 + r.z, y1 = y0 + r.w;
            var c = new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
            for (int i = 0; i < 4; i++) c[i] = transform.TransformPoint(c[i]);
            return c;
        }
    }

    public Vector2 GetViewSize()
    {
        if (mClipping != UIDrawCall.Clipping.None) return new Vector2(mClipRange.z, mClipRange.w);
        return new Vector2(Screen.width, Screen.height);
    }

    public void SetRect(float x, float y, float width, float height)
    {
        mClipRange = new Vector4(x, y, width, height);
    }

    /// <summary>
    /// Both do nothing here; NGUI rebuilds its draw calls.
    /// </summary>
    public void Refresh() { }
    public void RebuildAllDrawCalls() { }
    /// <summary>
    /// Every point counts as inside here; NGUI tests the point against the panel's clipped area.
    /// </summary>
    public bool IsVisible(Vector3 worldPos) { return true; }
    public bool IsVisible(UIWidget w) { return w != null && w.isVisible; }
}
