// Stand-in for UnityEngine.XR.ARFoundation.ARSessionOrigin (AR Foundation): the root of the AR rig and its camera.
namespace UnityEngine.XR.ARFoundation
{
    public class ARSessionOrigin : MonoBehaviour
    {
        [SerializeField] Camera m_Camera;

        public Camera camera
        {
            get { if (m_Camera == null) m_Camera = GetComponentInChildren<Camera>(); return m_Camera; }
            set { m_Camera = value; }
        }
    }
}
