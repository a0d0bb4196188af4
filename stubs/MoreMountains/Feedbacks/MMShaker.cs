// Stand-in for MoreMountains.Feedbacks.MMShaker (Feel): a shake effect on its object; effects are inert.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMShaker : MonoBehaviour
    {
        public float ShakeDuration = 0.2f;

        public bool Shaking { get; protected set; }
        public bool Initialized { get; protected set; }

        public virtual void ForceInitialization()
        {
            Initialized = true;
        }

        public virtual void Play()
        {
            if (!Initialized) ForceInitialization();
            Shaking = false;
        }

        public virtual void Stop()
        {
            Shaking = false;
        }
    }
}
