// Stand-in for UnityStandardAssets.ImageEffects.BloomOptimized (Unity Standard Assets image effects): a camera image effect; the image is not rendered, it keeps being on or off.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BloomOptimized : MonoBehaviour
    {
    }
}
