// Stand-in for NGUI's UIRect (NGUI): base of widgets and panels; keeps its anchors and alpha.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative = 0f;
        public int absolute = 0;
        [NonSerialized] public UIRect rect;
        [NonSerialized] public Camera targetCam;

        public AnchorPoint() { }
        public AnchorPoint(float relative) { this.relative = relative; }

        public void Set(float relative, float absolute) { this.relative = relative; this.absolute = Mathf.FloorToInt(absolute + 0.5f); }
        public void Set(Transform target, float relative, float absolute)
        {
            this.target = target;
            this.relative = relative;
            this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }
        /// <summary>
        /// Always takes the first offset at relative 0; NGUI picks the smallest of the three
        /// offsets, at relative 0, 0.5 or 1.
        /// </summary>
        public void SetToNearest(float abs0, float abs1, float abs2) { relative = 0f; absolute = Mathf.FloorToInt(abs0 + 0.5f); }
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint(1f);

    public abstract float alpha { get; set; }

    /// <summary>The nearest UIRect above this one, shown or not (NGUI looks it up component by component).</summary>
    public UIRect parent { get { return transform.parent != null ? System.Linq.Enumerable.FirstOrDefault(transform.parent.GetComponentsInParent<UIRect>(true)) : null; } }

    public bool isAnchored { get { return leftAnchor.target || rightAnchor.target || topAnchor.target || bottomAnchor.target; } }

    public virtual void SetAnchor(Transform t)
    {
        leftAnchor.target = t; rightAnchor.target = t; topAnchor.target = t; bottomAnchor.target = t;
        ResetAnchors(); UpdateAnchors();
    }

    public virtual void SetAnchor(GameObject go) { SetAnchor(go != null ? go.transform : null); }

    public virtual void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        var t = go != null ? go.transform : null;
        leftAnchor.target = t; rightAnchor.target = t; topAnchor.target = t; bottomAnchor.target = t;
        leftAnchor.relative = 0f; rightAnchor.relative = 1f; bottomAnchor.relative = 0f; topAnchor.relative = 1f;
        leftAnchor.absolute = left; rightAnchor.absolute = right; bottomAnchor.absolute = bottom; topAnchor.absolute = top;
        ResetAnchors(); UpdateAnchors();
    }

    public virtual void SetAnchor(GameObject go, float left, int leftOffset, float bottom, int bottomOffset, float right, int rightOffset, float top, int topOffset)
    {
        var t = go != null ? go.transform : null;
        leftAnchor.target = t; rightAnchor.target = t; topAnchor.target = t; bottomAnchor.target = t;
        leftAnchor.relative = left; rightAnchor.relative = right; bottomAnchor.relative = bottom; topAnchor.relative = top;
        leftAnchor.absolute = leftOffset; rightAnchor.absolute = rightOffset; bottomAnchor.absolute = bottomOffset; topAnchor.absolute = topOffset;
        ResetAnchors(); UpdateAnchors();
    }

    /// <summary>
    /// Does nothing here; NGUI finds each anchor's rect and camera from its target.
    /// </summary>
    public void ResetAnchors() { }
    public void ResetAndUpdateAnchors() { ResetAnchors(); UpdateAnchors(); }
    /// <summary>
    /// Does nothing here, so anchors never move the rect; NGUI moves and resizes it to follow its
    /// anchor targets.
    /// </summary>
    public void UpdateAnchors() { }

    public virtual void Invalidate(bool includeChildren) { }

    /// <summary>NGUI's per-frame refresh: updates the anchors, then lets the widget refresh itself.</summary>
    public void Update()
    {
        UpdateAnchors();
        OnUpdate();
    }

    protected virtual void OnUpdate() { }
}
