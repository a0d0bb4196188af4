/*
 * One fog preset saved as an editor asset, holding the colour, atmosphere mesh radii, softness and
 * camera far clip values the fog handler applies by index.
 */
using UnityEngine;

namespace CyneRa.PlanetCollabScene.Fog
{
    [CreateAssetMenu(fileName = "NewFogData", menuName = "PlanetEnvironmentScriptable/FogData", order = 2)]
    public class PlanetCollab_FogDataScriptableObject : ScriptableObject
    {
        [Header("Settings")]
        [Tooltip("Change to true if you want fogColor to be used to change the fog colour. Else only alpha value will be used")]
        public bool debugChangeColor;
        public Color fogColor;
        public float innerMeshRadius;
        public float outerMeshRadius;
        public float outerSoftness;
        public float cameraFarClipPlane;
        
    }
}
