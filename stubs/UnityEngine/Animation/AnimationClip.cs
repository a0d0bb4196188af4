// Stand-in for UnityEngine.AnimationClip (Unity engine): a clip's name and length (nothing plays).
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public bool legacy { get; set; }
    }
}
