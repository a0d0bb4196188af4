// Stand-in for NGUI's TweenHeight (NGUI): tweens a widget's height.
using UnityEngine;

/// <summary>
/// Height is lerped and rounded; without a UIWidget it reads 0 and writes are dropped.
/// </summary>
public class TweenHeight : UITweener
{
    public int from = 100;
    public int to = 100;

    UIWidget mWidget;
    public UIWidget cachedWidget { get { if (mWidget == null) mWidget = GetComponent<UIWidget>(); return mWidget; } }
    public int value { get { return cachedWidget != null ? cachedWidget.height : 0; } set { if (cachedWidget != null) cachedWidget.height = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.RoundToInt(from * (1f - factor) + to * factor); }

    public static TweenHeight Begin(UIWidget widget, float duration, int height)
    {
        var comp = Begin<TweenHeight>(widget.gameObject, duration);
        comp.from = widget.height;
        comp.to = height;
        if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
        return comp;
    }
}
