// Stand-in for UnityEngine.RuntimeAnimatorController (Unity engine): an animator's state graph asset, reduced to its
// clips (a state plays the clip of its name); no transitions.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        /// <summary>The controller's clips (read-only in Unity; the stand-in's scene builders set them).</summary>
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
}
