// Stand-in for UnityEngine.AnimatorStateInfo (Unity engine): the stand-in Animator plays nothing, so no state is current.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }

        public bool IsName(string name) => fullPathHash != 0 && (fullPathHash == Animator.StringToHash(name) || shortNameHash == Animator.StringToHash(name));
    }
}
