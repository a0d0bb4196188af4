// Stand-in for UnityEngine.Rendering.PostProcessing.PostProcessVolume (Post Processing Stack v2): holds the profile it renders with; rendering is inert.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessVolume : MonoBehaviour
    {
        public bool isGlobal;
        public float weight = 1f;
        public float priority;
        public PostProcessProfile sharedProfile;

        PostProcessProfile m_Profile;

        public PostProcessProfile profile
        {
            get => m_Profile != null ? m_Profile : sharedProfile;
            set => m_Profile = value;
        }
    }
}
