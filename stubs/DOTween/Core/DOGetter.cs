// Stand-in for DG.Tweening.Core.DOGetter<T> (DOTween, asset store): reads the tweened value.
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
}
