// Stand-in for DG.Tweening.Core.DOSetter<T> (DOTween, asset store): writes the tweened value.
namespace DG.Tweening.Core
{
    public delegate void DOSetter<in T>(T pNewValue);
}
