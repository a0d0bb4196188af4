// Stand-in for DG.Tweening.LoopType (DOTween, asset store): how a looping tween repeats.
namespace DG.Tweening
{
    public enum LoopType
    {
        /// <summary>Each loop starts again from the start value.</summary>
        Restart,
        /// <summary>Odd loops play backwards.</summary>
        Yoyo,
        /// <summary>Each loop continues from the end of the previous one, adding the change again.</summary>
        Incremental
    }
}
