/*
 * Contract for tweening UI on a TweenTarget GameObject: show, hide, reset, instant hide.
 */
using UnityEngine;

namespace Custom.Tool
{
    public interface ICustomTweener
    {
        [Tooltip("The target object to apply tween action.")]
        GameObject TweenTarget { get; set; }

        void ShowUI();
        void HideUI();
        void ResetUI();
        void InstantHide();
    }
}
