// Stand-in for DG.Tweening.PathMode (DOTween, asset store): the path's orientation mode (position only here).
namespace DG.Tweening
{
    public enum PathMode
    {
        Ignore,
        Full3D,
        TopDown2D,
        Sidescroller2D
    }
}
