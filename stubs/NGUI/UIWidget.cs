// Stand-in for NGUI's UIWidget (NGUI): a sized, coloured UI rectangle; keeps its values (nothing is drawn).
using System;
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public delegate void OnDimensionsChanged();
    public delegate void OnPostFillCallback(UIWidget widget, int bufferOffset, System.Collections.Generic.List<Vector3> verts, System.Collections.Generic.List<Vector2> uvs, System.Collections.Generic.List<Color> cols);

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth = 0;

    public OnDimensionsChanged onChange;
    public bool autoResizeBoxCollider = false;
    public bool hideIfOffScreen = false;
    [NonSerialized] public UIPanel panel;

    public virtual Color color { get { return mColor; } set { mColor = value; } }
    public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public bool isVisible { get { return enabled && gameObject.activeInHierarchy && mColor.a > 0.001f; } }
    /// <summary>
    /// Only the widget's own alpha; NGUI's finalAlpha also multiplies in the alpha of its parent
    /// rectangles.
    /// </summary>
    public float finalAlpha { get { return mColor.a; } }

    /// <summary>
    /// Setting pivot only stores it here; NGUI's pivot setter also moves the widget so it stays in
    /// place, which rawPivot does not do.
    /// </summary>
    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
    public Pivot rawPivot { get { return mPivot; } set { mPivot = value; } }

    public Vector2 pivotOffset
    {
        get
        {
            float x = 0.5f, y = 0.5f;
            if (mPivot == Pivot.TopLeft || mPivot == Pivot.Left || mPivot == Pivot.BottomLeft) x = 0f;
            else if (mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight) x = 1f;
            if (mPivot == Pivot.BottomLeft || mPivot == Pivot.Bottom || mPivot == Pivot.BottomRight) y = 0f;
            else if (mPivot == Pivot.TopLeft || mPivot == Pivot.Top || mPivot == Pivot.TopRight) y = 1f;
            return new Vector2(x, y);
        }
    }

    public virtual int minWidth { get { return 2; } }
    public virtual int minHeight { get { return 2; } }

    public int width
    {
        get { return mWidth; }
        set { int v = Mathf.Max(value, minWidth); if (v != mWidth) { mWidth = v; onChange?.Invoke(); } }
    }

    public int height
    {
        get { return mHeight; }
        set { int v = Mathf.Max(value, minHeight); if (v != mHeight) { mHeight = v; onChange?.Invoke(); } }
    }

    public int depth { get { return mDepth; } set { mDepth = value; } }

    public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

    public Vector3[] localCorners
    {
        get
        {
            var po = pivotOffset;
            float x0 = -po.x * mWidth, y0 = -po.y * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
            return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
        }
    }

    public Vector3[] worldCorners
    {
        get
        {
            var c = localCorners;
            for (int i = 0; i < 4; i++) c[i] = transform.TransformPoint(c[i]);
            return c;
        }
    }

    public virtual Vector4 drawingDimensions
    {
        get
        {
            var po = pivotOffset;
            float x0 = -po.x * mWidth, y0 = -po.y * mHeight;
            return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight);
        }
    }

    public virtual Material material { get; set; }
    public virtual Texture mainTexture { get { return material != null ? material.mainTexture : null; } set { } }
    public virtual Shader shader { get; set; }

    public void SetDimensions(int w, int h)
    {
        int nw = Mathf.Max(w, minWidth), nh = Mathf.Max(h, minHeight);
        if (nw != mWidth || nh != mHeight) { mWidth = nw; mHeight = nh; onChange?.Invoke(); }
    }

    public void SetRect(float x, float y, float width, float height)
    {
        SetDimensions(Mathf.RoundToInt(width), Mathf.RoundToInt(height));
        var po = pivotOffset;
        transform.localPosition = new Vector3(x + po.x * width, y + po.y * height, transform.localPosition.z);
    }

    /// <summary>
    /// Does nothing here; NGUI's base version rounds the local position to whole units and resets
    /// the scale to plus or minus one.
    /// </summary>
    public virtual void MakePixelPerfect() { }
    /// <summary>
    /// Does nothing here; NGUI fits the attached box collider to the widget's size.
    /// </summary>
    public void ResizeCollider() { }
    public void MarkAsChanged() { }
    public void CreatePanel() { }
    public void ParentHasChanged() { }
}
