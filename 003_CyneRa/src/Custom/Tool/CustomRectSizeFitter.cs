/*
 * Keeps a target RectTransform sized to a local RectTransform's sizeDelta plus fixed padding. It
 * resyncs when enabled, when this object's rect changes, and shortly after its children change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Custom.Tool
{
public class CustomRectSizeFitter : UIBehaviour
{
    [Header("Components")]
    public RectTransform localRectTransform;
    public RectTransform targetRectTransform;

    [Header("Settings")]
    public float verticalPadding;
    public float horizontalPadding;

    protected override void OnEnable()
    {
        base.OnEnable();

        SyncRectSizeWithPadding();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        SyncRectSizeWithPadding();
    }

    void OnTransformChildrenChanged()
    {
        CancelInvoke("SyncRectSizeWithPadding");
        // Cancelling first collapses a burst of child changes into one resync 0.1 s after the
        // last; Invoke finds the method by its name string, so the string must match the method.
        Invoke("SyncRectSizeWithPadding", 0.1f);
    }


    [ContextMenu("SyncRectSizeWithPadding")]
    public void SyncRectSizeWithPadding()
    {
        if (this.targetRectTransform && this.localRectTransform)
        {
            // Padding is added to sizeDelta: with sizeDelta (200, 50), horizontal 20 and vertical
            // 10, the target becomes (220, 60).
            this.targetRectTransform.sizeDelta = 
                new Vector2(this.localRectTransform.sizeDelta.x + this.horizontalPadding, this.localRectTransform.sizeDelta.y + this.verticalPadding);
        }   
    }
}
}
