// Stand-in for ECM2.RootMotionController (Easy Character Movement 2): hands the animator's root motion to the character; animation is inert, so there is none.
using UnityEngine;

namespace ECM2
{
    public class RootMotionController : MonoBehaviour
    {
        public virtual Vector3 ConsumeRootMotionVelocity(float deltaTime) { return Vector3.zero; }
        public virtual Quaternion ConsumeRootMotionRotation() { return Quaternion.identity; }
    }
}
