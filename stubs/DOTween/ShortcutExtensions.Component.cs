// Stand-in for DG.Tweening.ShortcutExtensions, Component part (DOTween, asset store): kill, play and pause the tweens
// whose target is a given component (Transform, Camera, Image...).
using UnityEngine;

namespace DG.Tweening
{
    public static partial class ShortcutExtensions
    {
        /// <summary>Kills the tweens targeting this component; with complete they first jump to their end. Returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static int DOPlay(this Component target)
        {
            return TweenManager.ForEach(target, t => t.Play());
        }

        public static int DOPause(this Component target)
        {
            return TweenManager.ForEach(target, t => t.Pause());
        }
    }
}
