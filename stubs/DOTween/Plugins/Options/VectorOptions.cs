// Stand-in for DG.Tweening.Plugins.Options.VectorOptions (DOTween, asset store): options of a vector tween.
namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions : IPlugOptions
    {
        /// <summary>When set, only that axis is written; the others keep their current values.</summary>
        public AxisConstraint axisConstraint;
        /// <summary>Rounds the components to whole numbers.</summary>
        public bool snapping;
    }
}
