// Stand-in for UnityStandardAssets.ImageEffects.DepthOfField (Unity Standard Assets image effects): keeps the focus target; the image is not rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class DepthOfField : MonoBehaviour
    {
        public Transform focalTransform;
        public float focalLength = 10f;
        public float focalSize = 0.05f;
        public float aperture = 0.5f;
    }
}
