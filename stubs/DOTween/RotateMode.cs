// Stand-in for DG.Tweening.RotateMode (DOTween, asset store): how a euler rotation tween turns.
namespace DG.Tweening
{
    public enum RotateMode
    {
        /// <summary>Shortest way, never beyond 360 degrees.</summary>
        Fast,
        /// <summary>Through the euler values as given, also beyond 360 degrees.</summary>
        FastBeyond360,
        /// <summary>Adds the given euler angles around the world axes.</summary>
        WorldAxisAdd,
        /// <summary>Adds the given euler angles around the object's local axes.</summary>
        LocalAxisAdd
    }
}
