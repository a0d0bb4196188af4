// Stand-in for DG.Tweening.Plugins.Options.IPlugOptions (DOTween, asset store): marks a tween plugin's options.
namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions { }
}
