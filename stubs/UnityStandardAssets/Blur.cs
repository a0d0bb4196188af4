// Stand-in for UnityStandardAssets.ImageEffects.Blur (Unity Standard Assets image effects): a camera blur; keeps its settings, the image is not rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Blur : MonoBehaviour
    {
        public int iterations = 3;
        public float blurSpread = 0.6f;
        public Shader blurShader;
    }
}
