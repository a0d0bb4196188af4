/*
 * Collects scene references for the shape editor and, in Awake, wires them into objects held by
 * the ReferenceManagerStart, ReferenceManagerSplash, ShapeManager and GetSnapShot singletons. It
 * publishes itself as a static Instance. It copies UI controls from ReferenceManagerStart, plus a
 * checkbox and a camera from ReferenceManagerSplash, into ShapeManager. It points two viewports at
 * their source cameras and anchors and registers those viewports with GetSnapShot. Those
 * singletons must already be assigned when this Awake runs. Two properties fetch and cache
 * platform MeshRenderers on first read, and hasStarted turns true once Start has run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ReferenceManagerEditor : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake with no check for an existing value, so the last editor to awaken
        /// replaces any earlier one; reading it before any Awake gives null.
        /// </summary>
        public static ReferenceManagerEditor Instance;
        
        public Renderer baseInnerRenderer;
        /// <summary>
        /// Set true in Start so other code can tell whether this component has passed Start; it is
        /// hidden from the Inspector but still public.
        /// </summary>
        [HideInInspector] public bool hasStarted;

        public List<Camera> sceneCameras = new List<Camera>();

        public GameObject voxelObject;
        public GameObject platformRoot;
        public GameObject platformObject;
        public GameObject simplePlatformObject;
        public GameObject simpleARPlatformObject;

        public GameObject platformShadowCollector;
        public Light platformLight;
        public GameObject directionalLighting;
        public Projector baseGridProjector;
        public Transform underPlatformView;
        public ParticleSystem confettiParticleSystem;

        public GameObject[] blockerDimensionsX;
        public GameObject[] blockerDimensionsY;
        public GameObject[] blockerDimensionsZ;
        public UILabel[] blockerDimensionsLabels;

        //grids for drawer panel
        public UIGrid gradientGrid;

        public GameObject shapeEditorBackground;
        public UIButtonSelectable drawButton;
        public UIViewport modelDrawerCameraViewport;
        public UIViewport shapeEditorCameraViewport;
        public ProductCreator productCreator;
        public GameObject[] baseBoundsBars;
        [Space] public GameObject[] boundBarsForShaper;
        [Space] public BoxCollider hitboxCollider;
        public Transform topCenterTransform;
        public Transform orientationCube;

        [Header("Visual Lighting")]
        public GameObject lightingVisualObject;
        public Transform lightingRotationOrigin;
        public Material[] lightingVisualLensMaterials;

        private MeshRenderer _cachedPlatformObjectMeshRenderer;
        /// <summary>
        /// Fetches the platform MeshRenderer on first read and keeps it. Unity's bool test on the
        /// cached field also reads false for a destroyed renderer, so a destroyed or missing
        /// component means another GetComponent call on the next read. platformObject must be
        /// assigned or this throws.
        /// </summary>
        public MeshRenderer CachedPlatformObjectMeshRenderer {
            get {
                if (!_cachedPlatformObjectMeshRenderer) {
                    _cachedPlatformObjectMeshRenderer = platformObject.GetComponent<MeshRenderer>();
                }
                return _cachedPlatformObjectMeshRenderer;
            }
        }
        
        private MeshRenderer _cachedSimplePlatformObjectMeshRenderer;
        /// <summary>
        /// Same lazy caching as above, for the simple platform object.
        /// </summary>
        public MeshRenderer CachedSimplePlatformObjectMeshRenderer {
            get {
                if (!_cachedSimplePlatformObjectMeshRenderer) {
                    _cachedSimplePlatformObjectMeshRenderer = simplePlatformObject.GetComponent<MeshRenderer>();
                }
                return _cachedSimplePlatformObjectMeshRenderer;
            }
        }

        void Awake()
        {
            Instance = this;

            //set up cameras
            if (modelDrawerCameraViewport != null)
            {
                // The model drawer viewport takes its camera and corner anchors from
                // ReferenceManagerStart and is updated once right away; the shape editor viewport
                // below gets its settings but no immediate update.
                modelDrawerCameraViewport.sourceCamera = ReferenceManagerStart.Instance.otherUICamera;
                modelDrawerCameraViewport.topLeft = ReferenceManagerStart.Instance.modelDrawerTopLeftAnchor;
                modelDrawerCameraViewport.bottomRight = ReferenceManagerStart.Instance.modelDrawerBottomRightAnchor;
                modelDrawerCameraViewport.OneShotUpdate();
            }

            if (shapeEditorCameraViewport)
            {
                shapeEditorCameraViewport.sourceCamera = ReferenceManagerSplash.Instance.editorShapesCamera;
                shapeEditorCameraViewport.topLeft = ReferenceManagerStart.Instance.shapeEditorTopLeftAnchor;
                shapeEditorCameraViewport.bottomRight = ReferenceManagerStart.Instance.shapeEditorBottomRightAnchor;
            }

            // Hands ShapeManager the UI controls it drives; ShapeManager.Instance,
            // ReferenceManagerStart.Instance and ShapeManager's shapeCanvas must be non-null here,
            // or Awake throws before reaching the later steps.
            ShapeManager.Instance.saveIcon = ReferenceManagerStart.Instance.saveIcon;
            ShapeManager.Instance.messagePanel = ReferenceManagerStart.Instance.messagePanel;
            ShapeManager.Instance.messageLabel = ReferenceManagerStart.Instance.messageLabel;
            ShapeManager.Instance.messageSprite = ReferenceManagerStart.Instance.messageSprite;
            ShapeManager.Instance.boardOverlays = ReferenceManagerStart.Instance.boardOverlays;
            ShapeManager.Instance.trucksCheckbox = ReferenceManagerSplash.Instance.trucksCheckbox;
            ShapeManager.Instance.button3DView = ReferenceManagerStart.Instance.button3DView;
            ShapeManager.Instance.labelLayerCount = ReferenceManagerStart.Instance.labelLayerCount;
            ShapeManager.Instance.undoButton = ReferenceManagerStart.Instance.undoButton;
            ShapeManager.Instance.redoButton = ReferenceManagerStart.Instance.redoButton;
            ShapeManager.Instance.groupButton = ReferenceManagerStart.Instance.groupButton;
            ShapeManager.Instance.ungroupButton = ReferenceManagerStart.Instance.ungroupButton;
            ShapeManager.Instance.shapeCanvas.Text3d = ReferenceManagerStart.Instance.text3d;
            ShapeManager.Instance.ButtonMaximise = ReferenceManagerStart.Instance.buttonMaximise;
            ShapeManager.Instance.Maker3DInput = ReferenceManagerStart.Instance.maker3DInput;
            if (modelDrawerCameraViewport)
            {
                // Each present viewport's object goes into GetSnapShot's panelsToHide list, with
                // one entry added per viewport every time this Awake runs.
                GetSnapShot.Instance.panelsToHide.Add(modelDrawerCameraViewport.gameObject);
            }

            if (shapeEditorCameraViewport)
            {
                GetSnapShot.Instance.panelsToHide.Add(shapeEditorCameraViewport.gameObject);
            }

            // Unlike the viewports, productCreator is not null-checked, so it must be assigned in
            // the Inspector.
            productCreator.playbackCamera = ReferenceManagerSplash.Instance.editorShapesCamera;
            
            ReferenceManagerStart.Instance.shapeEditor.editorBackground = shapeEditorBackground;
        }

        void Start()
        {
            hasStarted = true;
        }
    }
}
