// Stand-in for SpaceGraphicsToolkit.SgtBackdrop (Space Graphics Toolkit): a starfield behind the scene; keeps its star settings, not rendered.
using UnityEngine;

namespace SpaceGraphicsToolkit
{
    public class SgtBackdrop : MonoBehaviour
    {
        public Gradient StarColors { get; set; } = new Gradient();
        public int StarCount { get; set; } = 1000;
        public float Squash { get; set; }
    }
}
