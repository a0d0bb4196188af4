// Stand-in for SpaceGraphicsToolkit.SgtAtmosphere (Space Graphics Toolkit): an atmosphere/fog shell; keeps the values set, rendering is inert.
using UnityEngine;

namespace SpaceGraphicsToolkit
{
    public class SgtAtmosphere : MonoBehaviour
    {
        public Color Color { get; set; } = Color.white;
        public float InnerMeshRadius { get; set; } = 1f;
        public float OuterMeshRadius { get; set; } = 1.1f;
        public float OuterSoftness { get; set; }
    }
}
