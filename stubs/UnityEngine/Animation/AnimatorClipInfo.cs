// Stand-in for UnityEngine.AnimatorClipInfo (Unity engine): a clip an animator layer plays, with its weight.
namespace UnityEngine
{
    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; set; }
        public float weight { get; set; }
    }
}
