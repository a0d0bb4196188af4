/*
 * Settings asset for the top-down camera state. On top of the base profile's camera fields and
 * time setting, it adds options for drag, edge scrolling, zoom, pinch, keyboard, double-click,
 * follow target, bounds and offset.
 */
using UnityEngine;

namespace Custom.Tool
{

    /// <summary>
    /// TOP DOWN PROFILE SETTINGS
    /// </summary>
    [CreateAssetMenu(fileName = "CustomTopDownSettingProfile ", menuName = "CustomCameraSettings/CustomTopDownSettingProfile", order = 1)]
    public class CustomTopDownSettingProfile : CustomCameraSettingProfile
    {
        [Header("Camera Movement")]

        [Tooltip("Allow the Camera to be dragged.")]
        public bool dragEnabled = true;

        /// <summary>
        /// Range limits only the inspector slider, so values assigned from code are not clamped.
        /// The default drag speed is negative.
        /// </summary>
        [Range(-5f, 5f)]
        [Tooltip("Speed the camera moves when dragged.")]
        public float dragSpeed = -0.06f;

        [Header("Edge Scrolling")]

        [Tooltip("Enable/disable edge scrolling")]
        public bool enableEdgeMove = false;

        [Tooltip("Pixel Border to trigger edge scrolling")]
        public int edgeBoundary = 20;

        [Range(0f, 10f)]
        [Tooltip("Speed the camera moves Mouse enters screen edge.")]
        public float edgeSpeed = 1f;

        [Header("Zoom")]
        [Tooltip("Enable or disable zooming")]
        public bool zoomEnabled = true;

        [Tooltip("Scale drag movement with zoom level")]
        public bool linkedZoomDrag = true;

        /// <summary>
        /// Unlike minZoom, maxZoom has no Range, and nothing here keeps minZoom below maxZoom.
        /// </summary>
        [Tooltip("Maximum Zoom Level")]
        public float maxZoom = 10;

        [Tooltip("Minimum Zoom Level")]
        [Range(0.01f, 10f)]
        public float minZoom = 0.5f;

        [Tooltip("The Speed the zoom changes")]
        [Range(0.1f, 10f)]
        public float zoomStepSize = 0.5f;

        [Tooltip("Pinch Speed")]
        [Range(0.001f, 1f)]
        public float pinchSpeed = 0.01f;

        [Header("Keyboard Input")]
        [Tooltip("Enable or disable Keyboard input")]
        public bool keyboardInput = false;

        [Header("Double Click Action (DC)")]

        [Tooltip("Move to DC location")]
        public bool DCTranslate = true;

        [Tooltip("Zoom DC location")]
        public bool DCZoom = true;

        /// <summary>
        /// DCZoomTargetIn and DCZoomTargetOut share the same tooltip text. By default the in target
        /// is 4 and the out target is 10, the same as the default maxZoom.
        /// </summary>
        [Tooltip("Target Zoom Level for DC")]
        [Range(0.1f, 10f)]
        public float DCZoomTargetIn = 4;

        [Tooltip("DC Translation Speed")]
        [Range(0.01f, 1f)]
        public float DCZoomTranslateSpeed = 0.5f;

        [Tooltip("Target Zoom Level for DC")]
        [Range(0.1f, 10f)]
        public float DCZoomTargetOut = 10f;

        [Tooltip("DC Zoom Speed")]
        [Range(0.01f, 1f)]
        public float DCZoomSpeed = 0.1f;

        [Tooltip("Enable Zooming to mouse pointer")]
        public bool zoomToMouse;

        [Header("Follow Object")]
        public GameObject followTarget;

        [Header("Camera Bounds")]
        public bool clampCamera = true;
        public CameraBounds bounds;
        public Dc2dDolly dollyRail;

        [Range(0.01f, 1f)]
        public float lerpSpeed = 0.5f;
        
        
        public Vector3 offset = new Vector3(0,0,-10);
    }
}
