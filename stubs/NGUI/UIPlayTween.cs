// Stand-in for NGUI's UIPlayTween (NGUI): plays the tweens of a target on a trigger, kept.
using System.Collections.Generic;
using UnityEngine;

public class UIPlayTween : MonoBehaviour
{
    public GameObject tweenTarget;
    public int tweenGroup = 0;
    public bool includeChildren = false;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    public void Play(bool forward)
    {
        var go = tweenTarget == null ? gameObject : tweenTarget;
        foreach (var tw in includeChildren ? go.GetComponentsInChildren<UITweener>() : go.GetComponents<UITweener>())
            if (tw.tweenGroup == tweenGroup) tw.Play(forward);
    }
}
