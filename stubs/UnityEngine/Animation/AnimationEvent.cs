// Stand-in for UnityEngine.AnimationEvent (Unity engine): the values an animation event hands its receiver.
namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public string functionName { get; set; }
        public float time { get; set; }
        public AnimatorClipInfo animatorClipInfo { get; set; }
    }
}
