// Stand-in for NGUI's TweenTransform (NGUI): tweens position, rotation and scale from one transform to another.
using UnityEngine;

public class TweenTransform : UITweener
{
    public Transform from;
    public Transform to;
    public bool parentWhenFinished = false;

    Vector3 mPos, mScale;
    Quaternion mRot;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        if (to == null) return;
        // With no from, this stub makes a new GameObject holding the current pose and uses it as
        // from. NGUI instead keeps that pose in mPos, mRot and mScale, which stay unused here.
        if (from == null) { from = new GameObject(name + " From").transform; from.position = transform.position; from.rotation = transform.rotation; from.localScale = transform.localScale; }
        transform.position = from.position * (1f - factor) + to.position * factor;
        transform.localScale = from.localScale * (1f - factor) + to.localScale * factor;
        transform.rotation = Quaternion.Slerp(from.rotation, to.rotation, factor);
        if (parentWhenFinished && isFinished) transform.parent = to;
    }

    public static TweenTransform Begin(GameObject go, float duration, Transform to) { return Begin(go, duration, null, to); }

    public static TweenTransform Begin(GameObject go, float duration, Transform from, Transform to)
    {
        var comp = Begin<TweenTransform>(go, duration);
        comp.from = from;
        comp.to = to;
        if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
        return comp;
    }
}
