/*
 * Holds top-down camera tuning as a ScriptableObject asset: horizontal speed, acceleration and
 * damping, zoom step, height limits and smoothing, and an edge tolerance. It has no logic of its
 * own.
 */
using UnityEngine;

namespace CyneRa.PlanetCollabScene.CameraSystem
{
    
    // Camera topdown state data
    [CreateAssetMenu(fileName = "CameraTopDownStateSettingProfile", menuName = "PlanetCustomCameraData/CameraTopDownStateSettingProfile")]
    public class CameraTopDownStateSettingProfile : ScriptableObject
    {
        [Header("Horizontal Translation")]
        [SerializeField] public float maxSpeed = 5f;
        [SerializeField] public float acceleration = 10f;
        [SerializeField] public float damping = 15f;

        [Header("Vertical Translation")]
        [SerializeField] public float stepSize = 2f;
        [SerializeField] public float zoomDampening = 7.5f;
        [SerializeField] public float minHeight = 5f;
        [SerializeField] public float maxHeight = 50f;
        [SerializeField] public float zoomSpeed = 2f;
        [SerializeField] public float positionSmoothTime = 0.2f;
        [SerializeField] public float rotationSmoothSpeed = 5f;
    
        [Header("Edge Movement")]
        [SerializeField, Range(0,0.1f)] public float edgeTolerance = 0.05f;
    }
}
