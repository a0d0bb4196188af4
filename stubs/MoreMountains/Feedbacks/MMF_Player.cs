// Stand-in for MoreMountains.Feedbacks.MMF_Player (Feel): a set of game-feel feedbacks; effects are inert, the player only keeps its playing time.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMF_Player : MonoBehaviour
    {
        [Tooltip("How long a play lasts (the feedbacks themselves are effects, which do nothing here)")]
        public float TotalDuration;

        float m_EndTime = -1f;

        public bool IsPlaying => m_EndTime >= 0f && Time.time <= m_EndTime;

        public virtual void PlayFeedbacks()
        {
            m_EndTime = Time.time + TotalDuration;
        }

        public virtual void PlayFeedbacks(Vector3 position, float feedbacksIntensity = 1.0f, bool forceChangeDirection = false)
        {
            PlayFeedbacks();
        }

        public virtual void StopFeedbacks()
        {
            m_EndTime = -1f;
        }
    }
}
