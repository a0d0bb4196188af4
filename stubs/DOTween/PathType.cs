// Stand-in for DG.Tweening.PathType (DOTween, asset store): straight or curved path segments.
namespace DG.Tweening
{
    public enum PathType
    {
        Linear,
        CatmullRom
    }
}
