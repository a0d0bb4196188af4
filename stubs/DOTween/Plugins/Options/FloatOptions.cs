// Stand-in for DG.Tweening.Plugins.Options.FloatOptions (DOTween, asset store): options of a float tween.
namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions : IPlugOptions
    {
        /// <summary>Rounds the value to whole numbers.</summary>
        public bool snapping;
    }
}
