// Stand-in for NGUI's TweenColor (NGUI): tweens the colour of the object's UIWidget, or else of its renderer's material.
using UnityEngine;

/// <summary>
/// Colour goes to the UIWidget, else to the renderer's own material instance; with neither it reads
/// white and writes are dropped.
/// </summary>
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    UIWidget mWidget;

    public Color value
    {
        get { if (mWidget == null) mWidget = GetComponent<UIWidget>(); return mWidget != null ? mWidget.color : Material != null ? Material.color : Color.white; }
        set { if (mWidget == null) mWidget = GetComponent<UIWidget>(); if (mWidget != null) mWidget.color = value; else if (Material != null) Material.color = value; }
    }

    Material Material
    {
        get { var r = GetComponent<Renderer>(); return r != null && r.sharedMaterial != null ? r.material : null; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        var comp = Begin<TweenColor>(go, duration);
        comp.from = comp.value;
        comp.to = color;
        if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
        return comp;
    }

    public override void SetStartToCurrentValue() { from = value; }
    public override void SetEndToCurrentValue() { to = value; }
}
