// Stand-in for DG.Tweening.Plugins.Options.QuaternionOptions (DOTween, asset store): options of a euler rotation tween.
namespace DG.Tweening.Plugins.Options
{
    public struct QuaternionOptions : IPlugOptions
    {
        public RotateMode rotateMode;
        public AxisConstraint axisConstraint;
        public UnityEngine.Vector3 up;
    }
}
