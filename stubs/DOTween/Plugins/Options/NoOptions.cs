// Stand-in for DG.Tweening.Plugins.Options.NoOptions (DOTween, asset store): a tween plugin without options.
namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions : IPlugOptions { }
}
