// Stand-in for DG.Tweening.Plugins.Options.ColorOptions (DOTween, asset store): options of a color tween.
namespace DG.Tweening.Plugins.Options
{
    public struct ColorOptions : IPlugOptions
    {
        /// <summary>Only the alpha is written; r, g and b keep their current values.</summary>
        public bool alphaOnly;
    }
}
