// Stand-in for NGUI's AnimationOrTween.Direction (NGUI): the direction a tween plays.
namespace AnimationOrTween
{
    public enum Direction { Reverse = -1, Toggle = 0, Forward = 1 }
}
