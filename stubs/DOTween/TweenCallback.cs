// Stand-in for DG.Tweening.TweenCallback and TweenCallback<T> (DOTween, asset store): tween event callbacks.
namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);
}
