/*
 * Drives an AR view of the design editor. It checks AR Foundation availability, collects detected
 * planes, and places the shape canvas and the voxel world parent on a chosen plane, then lets the
 * user scale, rotate, pause, snapshot and stop the view. When AR is unsupported, a webcam feed
 * from an instantiated prefab is used instead, and the pause and capture code branch on
 * isARSupported. SetAREnabled resets the session and opens the setup popup; StartDetectingPlanes
 * and PositionOnRay then choose a plane, place the design and notify the popup's ARSetupWizard.
 * After placement, ToggleActiveState switches between Active and Stopped using the canvas pose
 * saved at placement, and pausing freezes the last frame while an orbit camera takes over the
 * view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;
using Custom;
using UnityEngine.UI;
using Custom.Tool;
using CyneRa.Legacy.QRCode;
using CyneRa.PlatformPermissions;
using UnityEngine.XR.ARFoundation;


#pragma warning disable 0618
#pragma warning disable 0109
namespace CyneRa.Legacy
{
    /// <summary>
    /// Singleton MonoBehaviour whose Instance is set in Awake; other code reaches it through
    /// ARManager.Instance.
    /// </summary>
    public class ARManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the last ARManager that woke, with no duplicate check.
        /// </summary>
        public static ARManager Instance;
        /// <summary>
        /// Root object for AR visuals; it is activated whenever AR is enabled, resumed or
        /// restarted, and deactivated when AR stops or the webcam is turned off.
        /// </summary>
        public GameObject aRParent;
        /// <summary>
        /// Live feed in the unsupported-AR path, taken from the webcam prefab's
        /// DeviceCameraController; DoPause pauses it and OnResumeCamera restarts it.
        /// </summary>
        public WebCamTexture webcamTexture;
        /// <summary>
        /// Its GameObject is disabled by DoPause to freeze tracking and re-enabled by ResetARSystem
        /// and OnResumeCamera.
        /// </summary>
        public ARSessionOrigin arSessionOrigin;   //set up in inspector
        /// <summary>
        /// Replaced in Start by the session origin's camera when AR is supported, and by
        /// otherUICamera in TurnOnWebcam.
        /// </summary>
        public Camera arCamera; //set up in inspector
        public ARSession arSession;   //set up in inspector
        /// <summary>
        /// Not used by the methods here; placement uses its own plane-intersection math instead of
        /// AR raycasts.
        /// </summary>
        [SerializeField] ARRaycastManager arRaycastManager;  //set up in inspector
        /// <summary>
        /// Start subscribes to its planesChanged event, and detection is switched between
        /// Horizontal and None by StartDetectingPlanes and TurnOffPlaneDetection.
        /// </summary>
        [SerializeField] ARPlaneManager arPlaneManager;  //set up in inspector

        /// <summary>
        /// Orbit limits used while paused: ResetCameraView computes them as the original orbit
        /// limits times the editor camera parent's x scale.
        /// </summary>
        public float _cameraMinDistancePaused;
        public float _cameraMaxDistancePaused;
        float _sliderValue;

        /// <summary>
        /// True between DoPause and OnResumeCamera; ResetCameraView does nothing unless it is true.
        /// </summary>
        public bool isPaused {
            get;protected set;}
        /// <summary>
        /// Mesh that gets the closest plane's geometry and the captured frame when a 3D snapshot is
        /// taken, then is hidden again on resume and by TurnOffARCamera.
        /// </summary>
        public GameObject pausedImagePlane;
        /// <summary>
        /// Shows the frozen camera frame during a non-3D pause; GetSnapshot hands it the render
        /// texture it just filled.
        /// </summary>
        public UITexture arPausedImageTexture;
        /// <summary>
        /// Current step of the AR flow; SetAREnabled, StartDetectingPlanes, OnPauseCamera and
        /// ToggleActiveState move it, and ToggleActiveState only acts in the states it checks.
        /// </summary>
        public ARState
         arState = ARState.None; 

        /// <summary>
        /// Order matters: SetAREnabled compares the integer value against ChoosingPlane to decide
        /// whether the design was still hidden when the popup closed.
        /// </summary>
        public enum ARState
        {
            None,
            UserPreparing,
            ChoosingPlane,
            PlaneSelected,
            PlaceFromPreview,
            Active,
            Stopping,
            Stopped
        }

        /// <summary>
        /// EditingAndAR shares WithEditing's underlying value, so any check against WithEditing
        /// also matches it.
        /// </summary>
        public enum ARMode
        {
            WithEditing, NoEditing, NoEditingAutoEnableWithTab,
            EditingAndAR = WithEditing
        }

        /// <summary>
        /// NoEditing and WithEditing are swapped by ToggleEdit; NoEditingAutoEnableWithTab keeps
        /// the edit button hidden in every edit-button visibility check here.
        /// </summary>
        public ARMode arMode = ARMode.NoEditing;

        /// <summary>
        /// ARSetupWizard popup created by StartSetupWizard; it is destroyed and nulled when AR is
        /// disabled, and PositionOnRay reads its wizard without a null check.
        /// </summary>
        public Doozy.Engine.UI.UIPopup setupPopup;

        /// <summary>
        /// Plane picked by PositionOnRay or OnReposition; GetSnapshot reads it for 3D captures, so
        /// a 3D capture needs a placement first.
        /// </summary>
        ARPlane _closestPlane;
        /// <summary>
        /// Screen-sized capture rectangle set together with renderTexture and photoTexture the
        /// first time a capture needs a texture.
        /// </summary>
        Rect rect;
        /// <summary>
        /// Capture target created lazily at screen size; after a non-sharing, non-3D capture it is
        /// handed to arPausedImageTexture and set to null, so the next capture allocates a fresh
        /// one.
        /// </summary>
        RenderTexture renderTexture;
        /// <summary>
        /// Instance of the QR prefab that supplies the webcam texture and camera in the
        /// unsupported-AR path; created by TurnOnWebcam and destroyed by TurnOffWebcam.
        /// </summary>
        GameObject _webcamObject;

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this accepts Shaper designs, or Voxel designs
        /// only while no game is active, and in both cases only for a normal design load.
        /// </summary>
        public static bool DoesDesignTypeShowAR(EnuDesignType designType) =>
            (designType == EnuDesignType.Shaper || designType == EnuDesignType.Voxel && !GameMaker.IsGameActive) &&
            DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.normal;

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Coroutine start: it waits for AR Foundation's availability check when the session state
        /// is still None or CheckingAvailability, so isARSupported is false until that check
        /// completes.
        /// </summary>
        IEnumerator Start()
        {
            if (ARSession.state == ARSessionState.None || ARSession.state == ARSessionState.CheckingAvailability)
            {
                yield return ARSession.CheckAvailability();
            }

            if (ARSession.state == ARSessionState.Unsupported)
            {
                isARSupported = false;
                Debug.LogWarning("AR not supported");
            }
            else
            {
                isARSupported = true;
            }

            if (isARSupported)
            {
                // Plane events and the AR camera are wired, and pause and photo freed, only when AR is
                // supported; otherwise arCamera stays as the inspector value until TurnOnWebcam replaces it.
                arPlaneManager.planesChanged += ArPlaneManager_planesChanged;
                arCamera = arSessionOrigin.camera;
                ReferenceManagerStart.Instance.arPanel.pausePhotoShield.SetActive(false);
            }

            // Builds an inverse of sizeKnobCurve by swapping each key's time and value; a key at
            // time 0.5 with value 10 becomes time 10, value 0.5. SetScale uses it to turn a scale
            // back into a knob position, which gives one answer per scale only while sizeKnobCurve
            // rises or falls steadily.
            _sizeKnobCurveInverse = new AnimationCurve();
            for (int i = 0; i < sizeKnobCurve.length; i++)
            {
                Keyframe keyframe = new Keyframe(sizeKnobCurve.keys[i].value, sizeKnobCurve.keys[i].time);
                _sizeKnobCurveInverse.AddKey(keyframe);
            }
        }

        /// <summary>
        /// Appends newly added planes to _planeList; updated and removed planes are not handled, so
        /// a destroyed plane stays in the list and compares equal to null under Unity's equality,
        /// which is why the loops over the list skip null entries.
        /// </summary>
        void ArPlaneManager_planesChanged(ARPlanesChangedEventArgs changes)
        {
            _planeList.AddRange(changes.added);

            if (setupPopup != null)
            {
                ARSetupWizard arSetupWizard = setupPopup.GetComponent<ARSetupWizard>();
                // The wizard is told about detection only once; after hasDetectedPlane is set,
                // later plane events only grow the list.
                if (arSetupWizard.hasDetectedPlane)
                {
                    return;
                }

                if (_planeList.Count > 0)
                {
                    arSetupWizard.OnPlaneDetected();
                }
            }
        }

        /// <summary>
        /// While AR is on, the mode is re-evaluated every frame when no shape action is running
        /// (the enum's default value), or when a voxel design is being moved or orbited.
        /// </summary>
        void Update()
        {
            if (isAREnabled && ((ShapeManager.Instance != null && ShapeManager.Instance.currentShapeAction == default(ShapeManager.ShapeActionType)) ||
                (ShapeManager.Instance != null && ShapeManager.Instance.GetDesignType() == EnuDesignType.Voxel && (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Move || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraOrbit))))
            {
                ShapeManager.Instance.EvaluateMode();
            }
        }

        /// <summary>
        /// Adds a FollowObject to the editor shapes camera so it tracks the AR camera, or removes
        /// it; repeated calls with the same value do nothing, and nothing happens without AR
        /// support.
        /// </summary>
        void SetCameraFollowEnabled(bool enabled)
        {
            if (isARSupported)
            {
                FollowObject followObject = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<FollowObject>();
                if (enabled && followObject == null)
                {
                    followObject = ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.AddComponent<FollowObject>();
                    followObject.target = arCamera.gameObject;
                }
                else if (!enabled && followObject != null)
                {
                    Destroy(followObject);
                }
            }
        }

        /// <summary>
        /// Hands the view from the AR camera to an orbit camera at the same pose: the parent moves
        /// to the canvas pose, the camera copies the AR camera's position, rotation and field of
        /// view, and the orbit distance is converted to parent-local units. With parent scale 2, an
        /// offset of 10 gives distance 5; original limits 1 and 4 become 2 and 8, and a limit is
        /// widened to the current distance if that lies outside.
        /// </summary>
        public void ResetCameraView()
        {
            if (!isPaused)
            {
                Debug.LogWarning("ResetCameraView doesn't do anything when AR camera is active - pause first!");
                return;
            }

            if (isARSupported)
            {
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent.position = ShapeManager.Instance.shapeCanvas.canvas.transform.position;
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent.rotation = ShapeManager.Instance.shapeCanvas.canvas.transform.rotation;
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = arCamera.transform.position;
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation = arCamera.transform.rotation;
                ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = arCamera.fieldOfView;
                CameraOrbit cameraOrbit = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
                if (cameraOrbit != null)
                {
                    cameraOrbit.target.position = ShapeManager.Instance.shapeCanvas.canvas.transform.position;
                    Vector3 offset = cameraOrbit.target.position - ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
                    cameraOrbit.totalPositionShift = Vector3.zero;
                    cameraOrbit.distance = offset.magnitude / ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent.localScale.x;
                    _cameraMinDistancePaused = originalCameraMinDistance * ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent.localScale.x;
                    _cameraMaxDistancePaused = originalCameraMaxDistance * ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent.localScale.x;
                    cameraOrbit.minDistance = cameraOrbit.distance < _cameraMinDistancePaused ? cameraOrbit.distance : _cameraMinDistancePaused;
                    cameraOrbit.maxDistance = cameraOrbit.distance > _cameraMaxDistancePaused ? cameraOrbit.distance : _cameraMaxDistancePaused;
                    cameraOrbit.UpdateInternalValues(true);
                }
            }
        }

        /// <summary>
        /// Puts the canvas and the voxel world parent back at the origin with identity rotation and
        /// unit scale, zooms the canvas to normal and hides both pause images; the camera, session
        /// and flags are left alone.
        /// </summary>
        public void TurnOffARCamera()
        {
            // Set canvas and scene to neutral position
            ShapeManager.Instance.shapeCanvas.canvas.transform.position = Vector3.zero;
            ShapeManager.Instance.shapeCanvas.canvas.transform.rotation = Quaternion.identity;
            ShapeManager.Instance.shapeCanvas.canvas.transform.localScale = Vector3.one;
            World.Instance.transform.parent.position = Vector3.zero;
            World.Instance.transform.parent.rotation = Quaternion.identity;
            World.Instance.transform.parent.localScale = Vector3.one;
            ShapeManager.Instance.ZoomCanvasToNormal();
            pausedImagePlane.SetActive(false);
            arPausedImageTexture.gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets tracking, re-enables the session origin that DoPause may have disabled, and
        /// forgets known planes so a new placement starts from scratch.
        /// </summary>
        void ResetARSystem()
        {
            arSession.Reset();
            arSessionOrigin.gameObject.SetActive(true);
            _planeList.Clear();
            _isPositioned = false;
        }

        /// <summary>
        /// Central on/off switch. If AR was already on, it resumes, clears the placement and, when
        /// staying on, restarts tracking. If it was off and is being turned on, it first records
        /// the editor camera pose and orbit limits so they can be restored later.
        /// </summary>
        public void SetAREnabled(bool enabled)
        {
            if (isAREnabled)
            {
                if (isPaused)
                {
                    OnResumeCamera();
                }
                TurnOffARCamera();

                if (enabled)
                {
                    ResetARSystem();
                }
            }
            else if (enabled)
            {
                originalCameraPosition = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
                originalCameraRotation = ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation;
                originalCameraFOV = ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView;
                CameraOrbit cameraOrbit = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
                if (cameraOrbit != null)
                {
                    originalCameraMinDistance = cameraOrbit.minDistance;
                    originalCameraMaxDistance = cameraOrbit.maxDistance;
                }
            }

            isAREnabled = enabled;
            SetCameraFollowEnabled(enabled);

            CameraCubeController.Instance.gameObject.SetActive(!enabled);
            // The manipulation camera gets a tiny near clip plane in AR, where the design is
            // scaled down to real-world size, and returns to 10 otherwise.
            ReferenceManagerSplash.Instance.manipulationControlsCamera.nearClipPlane = enabled ? 0.001f : 10f;

            if(enabled)
            {
                // The design, the voxel terrain and the selection are hidden while the user
                // prepares and picks a plane; PositionOnRay shows them again after placement.
                arState = ARState.UserPreparing;
                ShapeManager.Instance.DeselectAllShapes();
                ShapeManager.Instance.HideAllShapes();
                World.Instance.modifyTerrain.voxelObject.gameObject.SetActive(false);
                ReferenceManagerStart.Instance.arPanel.activeToggle.SetValue(true, false);
                ShowMovementUI( false);

                StartSetupWizard(enabled);

                ReferenceManagerStart.Instance.arPanel.editButton.gameObject.SetActive(false);
            }
            else
            {
                // Shapes and tab shields are restored here only if AR is turned off before a plane
                // was chosen, since later states already showed the shapes at placement.
                if (setupPopup != null)
                {
                    Destroy(setupPopup.gameObject);
                    setupPopup = null;
                    if((int)arState <= (int)ARState.ChoosingPlane)
                    {
                        ShapeManager.Instance.ShowHiddenShapes();
                        DesignManager.Instance.ToggleShieldOnTabButtons(false);
                    }
                }
                World.Instance.modifyTerrain.voxelObject.gameObject.SetActive(true);
                arState = ARState.None;
                ResetARSystem();
                ReferenceManagerStart.Instance.arPanel.shield.SetActive(true);
                ReferenceManagerStart.Instance.arPanel.designControlsShield.SetActive(true);
                ReferenceManagerStart.Instance.arPanel.activeToggle.SetValue(false, false);
                ReferenceManagerStart.Instance.arPanel.scanShield.SetActive(true);
                ReferenceManagerStart.Instance.arPanel.ResetScanIcon();
                ReferenceManagerEditor.Instance.simpleARPlatformObject.SetActive(false);
            }

            aRParent.gameObject.SetActive(enabled);
            // Voxel designs measure the world's bounds, and other designs measure the canvas's
            // world bounds; the largest side sets the starting scale.
            Bounds bounds;
            if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
            {
                bounds = World.Instance.GetDesignBounds();
            }
            else
            {
                bounds = ShapeManager.Instance.shapeCanvas.GetDesignWorldBounds();
            }
            float[] xyzDimensions = new float[] { bounds.size.x, bounds.size.y, bounds.size.z };
            _maxDimension = Mathf.Max(xyzDimensions);
            // Scales the design so its largest side maps to 100 units, e.g. a max dimension of 20
            // gives scale 5 and a knob reading to match; a zero dimension would give infinity by
            // float division.
            SetScale(100 / _maxDimension); //always set scale so canvas moves in a constant way when positioned on plane
            // OnScaleSet inside SetScale already applied _currentScale to the canvas and world;
            // these lines override that, so the design stays at _initialScale (or 1 when turning
            // off) until a placement applies _currentScale * _initialScale.
            ShapeManager.Instance.shapeCanvas.canvas.transform.localScale = (enabled ? _initialScale : 1) * Vector3.one;
            World.Instance.transform.parent.localScale = (enabled ? _initialScale : 1) * Vector3.one;
            ReferenceManagerEditor.Instance.platformRoot.SetActive(!enabled);
        }

        /// <summary>
        /// Starts horizontal plane detection, which StartSetupWizard turned off before opening the
        /// popup.
        /// </summary>
        public void StartDetectingPlanes()
        {
            arState = ARState.ChoosingPlane;
            arPlaneManager.requestedDetectionMode = UnityEngine.XR.ARSubsystems.PlaneDetectionMode.Horizontal;
        }

        /// <summary>
        /// Stops detection and disables the visualizers, renderer and collider of every known
        /// plane, so the planes stay in _planeList for placement math but are neither drawn nor hit
        /// by physics raycasts.
        /// </summary>
        public void TurnOffPlaneDetection()
        {
            arPlaneManager.requestedDetectionMode = UnityEngine.XR.ARSubsystems.PlaneDetectionMode.None;

            foreach (ARPlane arPlane in _planeList)
            {
                if(arPlane == null)
                {
                    continue;
                }

                ARPlaneMeshVisualizer arPlaneMeshVisualizer = arPlane.gameObject.GetComponent<ARPlaneMeshVisualizer>();
                if (arPlaneMeshVisualizer)
                {
                    arPlaneMeshVisualizer.enabled = false;
                }
                ARFeatheredPlaneMeshVisualizer arFeatheredPlaneMeshVisualizer = arPlane.gameObject.GetComponent<ARFeatheredPlaneMeshVisualizer>();
                if (arFeatheredPlaneMeshVisualizer)
                {
                    arFeatheredPlaneMeshVisualizer.enabled = false;
                }
                MeshRenderer meshRenderer = arPlane.gameObject.GetComponent<MeshRenderer>();
                if (meshRenderer)
                {
                    meshRenderer.enabled = false;
                }
                MeshCollider meshCollider = arPlane.gameObject.GetComponent<MeshCollider>();
                if (meshCollider)
                {
                    meshCollider.enabled = false;
                }
            }
        }

        /// <summary>
        /// Captures a screen-sized frame into photoTexture, plus the render texture used as the
        /// pause image. For sharing, selection lines are hidden and the selection is restored
        /// afterwards; the simple AR platform is hidden for the capture and re-shown if it was
        /// active.
        /// </summary>
        void GetSnapshot(bool isForSharing = false, bool is3D = false)
        {
            List<GameObject> tempSelectedShapes = new List<GameObject>(ShapeManager.Instance.selectedShapes);

            if (isForSharing)
            {
                ShapeManager.Instance.HideAllLines();
                ShapeManager.Instance.DeselectAllShapes();
            }

            bool wasSimArEnabled = false;
            if (ReferenceManagerEditor.Instance.simpleARPlatformObject.activeSelf)
            {
                ReferenceManagerEditor.Instance.simpleARPlatformObject.SetActive(false);
                wasSimArEnabled = true;
            }

            if (isARSupported)
            {
                if (renderTexture == null)
                {
                    captureHeight = Screen.height;
                    captureWidth = Screen.width;
                    rect = new Rect(0, 0, captureWidth, captureHeight);
                    renderTexture = new RenderTexture(captureWidth, captureHeight, 24);
                    photoTexture = new Texture2D(captureWidth, captureHeight, TextureFormat.RGB24, false);
                }

                // When capturing a pause frame, the Shapes layer is masked out of the AR camera so
                // the frozen background has no design in it, because the live design is drawn over
                // it by the orbit camera.
                if (!isForSharing)
                {
                    // remove Shapes layer from AR camera culling mask so shapes will not show up in the captured shot
                    arCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Shapes"));
                }

                // A shared capture during a pause copies the frozen background into the render
                // texture and then renders the editor shapes camera over it; otherwise the AR
                // camera renders the live frame alone.
                if (isForSharing && isPaused)
                {
                    Graphics.Blit(arPausedImageTexture.mainTexture, renderTexture); // Actual foreground texture
                    ReferenceManagerSplash.Instance.editorShapesCamera.targetTexture = renderTexture;
                    ReferenceManagerSplash.Instance.editorShapesCamera.Render();
                    ReferenceManagerSplash.Instance.editorShapesCamera.targetTexture = null;
                }
                else
                {
                    arCamera.targetTexture = renderTexture;
                    arCamera.Render();
                }
                RenderTexture.active = renderTexture;
                // Reads the render texture's pixels into photoTexture while it is the active
                // render target.
                photoTexture.ReadPixels(rect, 0, 0);

                // For a 3D pause, each vertex of the closest plane's mesh is mapped to its
                // normalized screen position, clamped to 0..1, so the captured frame is projected
                // onto the plane. On a 1080x1920 screen, a vertex at screen point (540, 960) gets
                // UV (0.5, 0.5).
                if (is3D)
                {
                    MeshFilter meshFilter = _closestPlane.gameObject.GetComponent<MeshFilter>();
                    pausedImagePlane.GetComponent<MeshFilter>().mesh = meshFilter.mesh;
                    pausedImagePlane.GetComponent<MeshRenderer>().material.mainTexture = renderTexture;

                    Vector2[] uv = new Vector2[meshFilter.mesh.vertexCount];
                    for (int vertexnum = 0; vertexnum < meshFilter.mesh.vertexCount; vertexnum++)
                    {
                        Vector3 wpos = _closestPlane.gameObject.transform.localToWorldMatrix.MultiplyPoint(meshFilter.mesh.vertices[vertexnum]);
                        Vector3 screenPoint = arCamera.WorldToScreenPoint(wpos);
                        Vector2 textureCoordinate = new Vector2(Mathf.Clamp(screenPoint.x / (float)Screen.width, 0f, 1f), Mathf.Clamp(screenPoint.y / (float)Screen.height, 0f, 1f));
                        uv[vertexnum] = textureCoordinate;
                    }
                    meshFilter.mesh.uv = uv;

                    pausedImagePlane.transform.parent = ShapeManager.Instance.shapeCanvas.canvas.transform;
                    pausedImagePlane.transform.position = _closestPlane.gameObject.transform.position;
                    pausedImagePlane.transform.rotation = _closestPlane.gameObject.transform.rotation;

                    pausedImagePlane.SetActive(true);
                }
                else if (!isForSharing)
                {
                    arPausedImageTexture.gameObject.SetActive(true);
                    // The earlier paused texture is released and destroyed unless it is the same
                    // object, and the field is then cleared so the next capture creates a new
                    // texture instead of overwriting the one now on display.
                    RenderTexture previousPausedTexture = arPausedImageTexture.mainTexture as RenderTexture;
                    if (previousPausedTexture != null && previousPausedTexture != renderTexture)
                    {
                        previousPausedTexture.Release();
                        Destroy(previousPausedTexture);
                    }
                    arPausedImageTexture.mainTexture = renderTexture;

                    renderTexture = null;
                }

                arCamera.targetTexture = null;
                RenderTexture.active = null;

                if (!isForSharing)
                {
                    arCamera.cullingMask |= (1 << LayerMask.NameToLayer("Shapes")); // put Shapes layer back into culling mask
                }
            }
            else
            {
                // The unsupported-AR path renders the webcam camera first and then the editor
                // shapes camera into the same texture, so the design is drawn over the feed; the
                // result is mirrored horizontally by FlipTexture.
                if (webcamTexture == null)
                {
                    webcamTexture = _webcamObject.GetComponentInChildren<DeviceCameraController>().cameraTexture;
                }

                if (renderTexture == null)
                {
                    captureHeight = Screen.height;
                    captureWidth = Screen.width;
                    rect = new Rect(0, 0, captureWidth, captureHeight);
                    renderTexture = new RenderTexture(captureWidth, captureHeight, 24);
                    photoTexture = new Texture2D(captureWidth, captureHeight, TextureFormat.RGB24, false);
                }

                Camera webcamCamera = _webcamObject.GetComponentInChildren<Camera>();
                if (webcamCamera != null)
                {
                    webcamCamera.targetTexture = renderTexture;
                    webcamCamera.Render();
                    webcamCamera.targetTexture = null;
                }
                ReferenceManagerSplash.Instance.editorShapesCamera.targetTexture = renderTexture;
                ReferenceManagerSplash.Instance.editorShapesCamera.Render();
                ReferenceManagerSplash.Instance.editorShapesCamera.targetTexture = null;

                RenderTexture.active = renderTexture;
                photoTexture.ReadPixels(rect, 0, 0);
                FlipTexture(ref photoTexture);
            }
            if (isForSharing)
            {
                ShapeManager.Instance.selectedShapes = tempSelectedShapes;
                ShapeManager.Instance.OnSelectionChanged();
            }

            if(wasSimArEnabled)
            {
                ReferenceManagerEditor.Instance.simpleARPlatformObject.SetActive(true);
            }
        }


        /// <summary>
        /// Mirrors each row left to right in place by swapping pixels from both ends toward the
        /// middle. For a row of width 4 starting at index 4, it swaps 4↔7 and 5↔6 and then stops,
        /// since i is no longer below j; rows are never swapped with each other.
        /// </summary>
        public static void FlipTexture(ref Texture2D texture)
        {
            int width = texture.width;
            int height = texture.height;
            Color32[] pix = texture.GetPixels32();
            for (int y = 0; y < height; y++)
            {
                for (int i = y * width, j = i + width - 1; i < j; ++i, --j)
                {
                    Color32 color = pix[i];
                    pix[i] = pix[j];
                    pix[j] = color;
                }
            }
            texture.SetPixels32(pix);
            texture.Apply();
        }

        /// <summary>
        /// captureWidth and captureHeight are replaced by the screen size the first time
        /// GetSnapshot creates its textures.
        /// </summary>
        public enum Format { RAW, JPG, PNG, PPM }; 
        public int captureWidth = 1960;
        public int captureHeight = 1080;
        public Format format = Format.JPG;


        /// <summary>
        /// Requests the other camera facing from the AR camera manager; the switch is a request, so
        /// currentFacingDirection may change only later.
        /// </summary>
        public void ToggleCameraFacing()
        {
            ARCameraManager cameraManager = arCamera.GetComponent<ARCameraManager>();

            if (cameraManager.currentFacingDirection == CameraFacingDirection.World)
            {
                cameraManager.requestedFacingDirection = CameraFacingDirection.User;
            }
            else
            {
                cameraManager.requestedFacingDirection = CameraFacingDirection.World;
            }
        }

        /// <summary>
        /// Acts only in certain states. Switching off before a plane is chosen fully disables AR.
        /// Switching off while Active tears down the view but keeps the session, planes and saved
        /// canvas pose, ending in Stopped. Switching on from Stopped restores that pose. Any other
        /// state and value combination is ignored.
        /// </summary>
        public void ToggleActiveState(bool isOn)
        {
            if ((arState == ARState.UserPreparing || arState == ARState.ChoosingPlane) && !isOn)
            {
                SetAREnabled(false);
                ShapeManager.Instance.OnSelectionChanged();
                ShapeManager.Instance.ZoomCanvasToNormal();
            }
            else if (arState == ARState.Active)
            {
                if (!isOn)
                {
                    // Stopping marks the state while the view is torn down; it is replaced by
                    // Stopped at the end of this branch.
                    arState = ARState.Stopping;

                    if (isPaused)
                    {
                        OnResumeCamera();
                        ReferenceManagerStart.Instance.arPanel.pauseButton.SetTheme("pause");
                    }

                    SetCameraFollowEnabled(false);
                    CameraCubeController.Instance.gameObject.SetActive(true);
                    ReferenceManagerSplash.Instance.manipulationControlsCamera.nearClipPlane = 10f;
                    TurnOffARCamera();
                    isAREnabled = false;
                    aRParent.gameObject.SetActive(false);
                    ReferenceManagerEditor.Instance.simpleARPlatformObject.SetActive(false);
                    ReferenceManagerStart.Instance.arPanel.shield.SetActive(true);
                    ReferenceManagerStart.Instance.arPanel.designControlsShield.SetActive(true);
                    ReferenceManagerStart.Instance.arPanel.scanShield.SetActive(true);
                    ReferenceManagerStart.Instance.arPanel.activeToggle.SetValue(false, false);
                    ReferenceManagerStart.Instance.arPanel.editButton.gameObject.SetActive(false);
                    ShapeManager.Instance.DeselectAllShapes();
                    ShapeManager.Instance.selectionControlsForwardNormalised = Vector3.zero;
                    ShapeManager.Instance.EvaluateMode();
                    ReferenceManagerEditor.Instance.platformRoot.SetActive(true);
                    arState = ARState.Stopped;
                }
            }
            else if (arState == ARState.Stopped & isOn)
            {
                originalCameraPosition = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
                originalCameraRotation = ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation;
                originalCameraFOV = ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView;
                // Restores the canvas and world parent to the pose saved at the last placement,
                // scale or rotation change, then resumes the camera, which also resets the orbit
                // limits.
                ShapeManager.Instance.shapeCanvas.canvas.transform.position = lastCanvasPosition;
                ShapeManager.Instance.shapeCanvas.canvas.transform.rotation = lastCanvasRotation;
                ShapeManager.Instance.shapeCanvas.canvas.transform.localScale = lastCanvasLocalScale;
                World.Instance.transform.parent.position = lastCanvasPosition;
                World.Instance.transform.parent.rotation = lastCanvasRotation;
                World.Instance.transform.parent.localScale = lastCanvasLocalScale;
                isAREnabled = true;
                OnResumeCamera();
                ReferenceManagerStart.Instance.arPanel.shield.SetActive(false);
                ReferenceManagerStart.Instance.arPanel.designControlsShield.SetActive(false);
                ReferenceManagerStart.Instance.arPanel.scanShield.SetActive(false);
                ReferenceManagerStart.Instance.arPanel.activeToggle.SetValue(true, false);
                ReferenceManagerStart.Instance.arPanel.editButton.gameObject.SetActive(isARSupported && isAREnabled && arMode != ARMode.NoEditingAutoEnableWithTab && !(ShapeManager.Instance.GetDesignType() == EnuDesignType.Voxel));
                aRParent.gameObject.SetActive(true);
                ReferenceManagerEditor.Instance.platformRoot.SetActive(false);
                ReferenceManagerSplash.Instance.manipulationControlsCamera.nearClipPlane = 0.001f;

                arState = ARState.Active;
            }
        }

        /// <summary>
        /// Switches between NoEditing and WithEditing. Entering editing selects the first shape in
        /// dictionary order that is neither merged by a boolean nor an annotation.
        /// NoEditingAutoEnableWithTab is left unchanged.
        /// </summary>
        public void ToggleEdit()
        {
            if(arMode == ARMode.NoEditing)
            {
                arMode = ARMode.WithEditing;
                ShapeManager.Instance.DeselectAllShapes();
                foreach (KeyValuePair<int, GameObject> kvPair in ShapeManager.Instance.shapeCanvas.ShapesDict)
                {
                    GameObject shapeGameObject = kvPair.Value;
                    ViewShape viewShape = shapeGameObject.GetComponent<ViewShape>();
                    if(!viewShape.dataModelShape.modelBase.wasMergedByBoolean && !viewShape.dataModelShape.modelBase.isAnnotation)
                    {
                        ShapeManager.Instance.SelectOrDeselectShape(shapeGameObject, false, false, false);
                        break;
                    }
                }
                ShapeManager.Instance.OnSelectionChanged(); // resets controls to current mode
            }
            else if(arMode == ARMode.WithEditing)
            {
                // ShowMovementUI runs while arMode is still WithEditing, so its selection
                // condition holds and it selects every eligible shape before the mode flips to
                // NoEditing.
                ShowMovementUI(true);
                arMode = ARMode.NoEditing;
                ShapeManager.Instance.OnSelectionChanged(); // resets controls to current mode
            }
        }

        public void TogglePause()
        {
            if (isPaused)
            {
                OnResumeCamera();
            }
            else
            {
                OnPauseCamera();
            }
        }

        /// <summary>
        /// In AR it forces the enabled and Active state, turns on the home scene camera and makes
        /// the editor camera clear depth only so the design draws over the frozen background, then
        /// pauses without the 3D plane capture.
        /// </summary>
        public void OnPauseCamera()
        {
            if (isARSupported)
            {
                isAREnabled = true;
                aRParent.gameObject.SetActive(true);
                ReferenceManagerEditor.Instance.platformRoot.SetActive(false);
                ReferenceManagerSplash.Instance.manipulationControlsCamera.nearClipPlane = 0.001f;
                ReferenceManagerSplash.Instance.home3DSceneCamera.enabled = true;
                ReferenceManagerSplash.Instance.editorShapesCamera.clearFlags = CameraClearFlags.Depth;
                ShapeManager.Instance.HideAllLines();
                arState = ARState.Active;
            }

            DoPause(false);
        }

        /// <summary>
        /// Order matters: isPaused must be true before ResetCameraView, which returns early
        /// otherwise, and following must stop first so FollowObject does not move the camera again.
        /// The snapshot is taken before the session origin is disabled, while the AR camera still
        /// renders the live frame.
        /// </summary>
        void DoPause(bool is3D)
        {
            isPaused = true;

            GetSnapshot(false, is3D);

            SetCameraFollowEnabled(false);
            ResetCameraView();

            if (isARSupported)
            {
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.fullScreenBottomRight;
                arSessionOrigin.gameObject.SetActive(false);
            }
            else
            {
                webcamTexture.Pause();
            }
        }

        /// <summary>
        /// Undoes a pause. It shows the edit button only for supported AR outside auto-tab mode and
        /// non-voxel designs, resumes following the AR camera, restores the original orbit limits
        /// and camera parent, copies the AR camera pose and clears the pause image. Without AR
        /// support it restarts the webcam if it is not playing.
        /// </summary>
        public void OnResumeCamera()
        {
            ReferenceManagerStart.Instance.arPanel.editButton.gameObject.SetActive(isARSupported && isAREnabled && arMode != ARMode.NoEditingAutoEnableWithTab && !(ShapeManager.Instance.GetDesignType() == EnuDesignType.Voxel));
            CameraCubeController.Instance.gameObject.SetActive(false);

            SetCameraFollowEnabled(true);
            isPaused = false;

            if (isARSupported)
            {
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.editorBottomRight;
                pausedImagePlane.SetActive(false);
                arSessionOrigin.gameObject.SetActive(true);

                CameraOrbit cameraOrbit = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
                if (cameraOrbit != null)
                {
                    cameraOrbit.minDistance = originalCameraMinDistance;
                    cameraOrbit.maxDistance = originalCameraMaxDistance;
                }
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent.position = Vector3.zero;
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent.rotation = Quaternion.identity;
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = arCamera.transform.position;
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation = arCamera.transform.rotation;
                ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = arCamera.fieldOfView;
                ReferenceManagerSplash.Instance.home3DSceneCamera.enabled = false;
                ReferenceManagerSplash.Instance.editorShapesCamera.clearFlags = CameraClearFlags.SolidColor;
            }
            else
            {
                if (webcamTexture && !webcamTexture.isPlaying)
                {
                    webcamTexture.Play();
                }
            }
        }

        /// <summary>
        /// Captures a shareable frame and starts the save flow with a title made from a fixed
        /// prefix and the design title.
        /// </summary>
        public void OnSnapshot()
        {
            GetSnapshot(true);

            StartCoroutine(SaveImage("CyneRa_" + ShapeManager.Instance.GetDesign().title));
        }

        /// <summary>
        /// Names photoTexture after the title and waits for the ARPhoto file input flow to finish.
        /// </summary>
        public IEnumerator SaveImage(string title)
        {
            photoTexture.name = title;

            yield return StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.ARPhoto));
        }

        /// <summary>
        /// Places the design where cameraRay meets the closest detected plane. Closeness is the
        /// perpendicular distance from a plane's center to the camera's forward axis: with the
        /// camera at the origin facing +z, a center at (1, 0, 5) projects to (0, 0, 5) and scores
        /// 1. If no non-null plane is in the list, _closestPlane keeps its earlier value.
        /// </summary>
        public void PositionOnRay(Ray cameraRay)
        {
            float minDistance = float.MaxValue;

            foreach (ARPlane plane in _planeList)
            {
                if (plane == null)
                {
                    continue;
                }
                Vector3 centerToCameraOnNormal = Vector3.Dot(plane.center - arCamera.transform.position, arCamera.transform.forward) * arCamera.transform.forward;
                Vector3 projectedCenter = arCamera.transform.position + centerToCameraOnNormal;
                float distance = (plane.center - projectedCenter).magnitude;

                if (distance < minDistance)
                {
                    _closestPlane = plane;
                    minDistance = distance;
                }
            }

            // If the ray is parallel to the plane or points away from it, Raycast fails and the
            // design is placed at the world origin.
            Vector3 projectedHitPoint = Vector3.zero;

            Plane planeOfPlacement = new Plane(_closestPlane.normal, _closestPlane.center);
            float distanceOfPlane;
            if (planeOfPlacement.Raycast(cameraRay, out distanceOfPlane))
            {
                projectedHitPoint = cameraRay.GetPoint(distanceOfPlane);
            }

            // Turns the canvas so its local -z axis points along the plane normal, and scales it
            // by _currentScale * _initialScale while this component is enabled, otherwise by 1.
            Quaternion placementRotation = Quaternion.FromToRotation(-Vector3.forward, _closestPlane.normal);
            Vector3 placementScale = (enabled ? _currentScale * _initialScale : 1) * Vector3.one;
            Transform canvasTransform = ShapeManager.Instance.shapeCanvas.canvas.transform;
            canvasTransform.position = projectedHitPoint;
            canvasTransform.rotation = placementRotation;
            canvasTransform.localScale = placementScale;
            // The placement pose is saved for restarting from Stopped, and the rotation is also
            // saved as the base that OnRotationChanged turns from.
            lastCanvasPosition = canvasTransform.position;
            lastCanvasRotation = canvasTransform.rotation;
            lastCanvasRotationBeforeUserRotation = canvasTransform.rotation;
            lastCanvasLocalScale = canvasTransform.localScale;

            Transform worldParent = World.Instance.transform.parent;
            worldParent.position = projectedHitPoint;
            worldParent.rotation = placementRotation;
            worldParent.localScale = placementScale;

            // Shows the design and terrain hidden by SetAREnabled, then tells the setup wizard
            // that placement is done.
            ShapeManager.Instance.ShowHiddenShapes();
            World.Instance.modifyTerrain.voxelObject.gameObject.SetActive(true);

            setupPopup.GetComponent<ARSetupWizard>().OnDesignIsPlaced();
            ReferenceManagerStart.Instance.arPanel.editButton.gameObject.SetActive(isARSupported && isAREnabled && arMode != ARMode.NoEditingAutoEnableWithTab && !(ShapeManager.Instance.GetDesignType() == EnuDesignType.Voxel));

            Debug.DrawLine(arCamera.transform.position, projectedHitPoint, Color.cyan, 5f);
        }

        /// <summary>
        /// Same closest-plane choice and placement as PositionOnRay, but it aims along the camera's
        /// forward axis through the screen center, and it neither reveals shapes nor notifies the
        /// wizard.
        /// </summary>
        public void OnReposition()
        {
            float minDistance = float.MaxValue;

            foreach (ARPlane plane in _planeList)
            {
                if (plane == null)
                {
                    Debug.LogWarning("ARPlane null in OnReposition");
                    continue;
                }
                Vector3 centerToCameraOnNormal = Vector3.Dot(plane.center - arCamera.transform.position, arCamera.transform.forward) * arCamera.transform.forward;
                Vector3 projectedCenter = arCamera.transform.position + centerToCameraOnNormal;
                float distance = (plane.center - projectedCenter).magnitude;

                if (distance < minDistance)
                {
                    _closestPlane = plane;
                    minDistance = distance;
                }
            }

            Vector3 projectedHitPoint = Vector3.zero;

            Ray ray = new Ray(arCamera.transform.position, arCamera.transform.forward); //camera position and screen middle
            Plane planeOfPlacement = new Plane(_closestPlane.normal, _closestPlane.center);
            float distanceOfPlane;
            if (planeOfPlacement.Raycast(ray, out distanceOfPlane))
            {
                projectedHitPoint = ray.GetPoint(distanceOfPlane);
            }

            ShapeManager.Instance.shapeCanvas.canvas.transform.position = projectedHitPoint;
            ShapeManager.Instance.shapeCanvas.canvas.transform.rotation = Quaternion.FromToRotation(-Vector3.forward, _closestPlane.normal);
            ShapeManager.Instance.shapeCanvas.canvas.transform.localScale = (enabled ? _currentScale * _initialScale : 1) * Vector3.one;
            lastCanvasPosition = ShapeManager.Instance.shapeCanvas.canvas.transform.position;
            lastCanvasRotation = ShapeManager.Instance.shapeCanvas.canvas.transform.rotation;
            lastCanvasRotationBeforeUserRotation = ShapeManager.Instance.shapeCanvas.canvas.transform.rotation;
            lastCanvasLocalScale = ShapeManager.Instance.shapeCanvas.canvas.transform.localScale;
            World.Instance.transform.parent.position = projectedHitPoint;
            World.Instance.transform.parent.rotation = Quaternion.FromToRotation(-Vector3.forward, _closestPlane.normal);
            World.Instance.transform.parent.localScale = (enabled ? _currentScale * _initialScale : 1) * Vector3.one;

            Debug.DrawLine(arCamera.transform.position, projectedHitPoint, Color.cyan, 5f);
        }

        /// <summary>
        /// Converts the knob position to a scale through sizeKnobCurve; it does nothing while this
        /// component is disabled.
        /// </summary>
        public void OnScaleKnobChanged(float knobValue)
        {
            if (enabled)
            {
                _currentScale = sizeKnobCurve.Evaluate(knobValue);
                OnScaleSet();
            }
        }

        /// <summary>
        /// Sets the scale directly and moves the knob to match through the inverse curve, splitting
        /// the result into whole and fractional parts: a knob value of 2.75 is passed as 0.75 with
        /// integer part 2.
        /// </summary>
        public void SetScale(float newScale)
        {
            _currentScale = newScale;
            float knobKnow = _sizeKnobCurveInverse.Evaluate(_currentScale);
            int knobIntegerPart = Mathf.FloorToInt(knobKnow);
            float knobDecimalPart = knobKnow - knobIntegerPart;
            ReferenceManagerStart.Instance.arPanel.sizeKnob.SetKnobValue(knobDecimalPart, knobIntegerPart, false);
            ReferenceManagerStart.Instance.arPanel.sizeKnob.SetKnobValue(knobDecimalPart, knobIntegerPart, false);
            OnScaleSet();
        }

        /// <summary>
        /// Shows the scale with more decimals when it is small: 0.005 as "0.005", 0.05 as "0.05", 5
        /// as "5.0". It then applies _currentScale * _initialScale to the canvas and world parent,
        /// saving the canvas scale for restarts.
        /// </summary>
        void OnScaleSet()
        {
            ReferenceManagerStart.Instance.arPanel.sizeInputField.text = _currentScale < 0.01f ? _currentScale.ToString("F3") : _currentScale < 0.1f ? _currentScale.ToString("F2") : _currentScale.ToString("F1");
            if (ShapeManager.Instance != null && ShapeManager.Instance.shapeCanvas != null)
            {
                ShapeManager.Instance.shapeCanvas.canvas.transform.localScale = _currentScale * _initialScale * Vector3.one;
                lastCanvasLocalScale = ShapeManager.Instance.shapeCanvas.canvas.transform.localScale;
            }
            if (World.Instance != null)
            {
                World.Instance.transform.parent.localScale = _currentScale * _initialScale * Vector3.one;
            }
        }

        public void OnRotationChanged(float value) //value from 0 to 1 is shown as 0 to 360; in AR, rotates around the z-axis
        {
            if (enabled)
            {
                // The rotation is built from the pose saved at placement, not the current one, so
                // repeated slider moves do not add up: 0.25 turns the design -90 degrees about its
                // local z axis and shows "90".
                Quaternion rotation = lastCanvasRotationBeforeUserRotation * Quaternion.AngleAxis(-value * 360, Vector3.forward);

                ShapeManager.Instance.shapeCanvas.canvas.transform.rotation = rotation;
                World.Instance.transform.parent.rotation = rotation;
                lastCanvasRotation = rotation;
                ReferenceManagerStart.Instance.arPanel.rotationInputField.text = ((int)(value * 360)).ToString();
            }
        }



        /// <summary>
        /// Coroutine for the unsupported-AR path. It requests camera permission, switches arCamera
        /// to otherUICamera, then polls once per frame until the permission check is done, and
        /// shows a localized popup and stops if the camera is missing or not allowed.
        /// </summary>
        public IEnumerator TurnOnWebcam()
        {
            string popupTitle = "PopupTitlePermissionCamera";
            string popupContent = "";
            CameraPermission.RequestWindowsCameraPersmission();
            popupContent = "PopupContentPermissionCameraWindows";
            arCamera = ReferenceManagerStart.Instance.otherUICamera;

            while (!CameraPermission.hasCheckedCameraPermission)
            {
                yield return null;
            }

            if (!CameraPermission.isCameraAvailable)
            {
                LanguageManager lm_instance = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm_instance.GetTextValue("PopupTitleCameraNotAvailable"), lm_instance.GetTextValue("PopupContentCameraNotAvailable"), lm_instance.GetTextValue("ButtonOk"), null, string.Empty);
                yield break;
            }

            if (!CameraPermission.isCameraAllowed)
            {
                LanguageManager lm_instance = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm_instance.GetTextValue(popupTitle), lm_instance.GetTextValue(popupContent), lm_instance.GetTextValue("ButtonOk"), null, string.Empty);
                yield break;
            }
            // Uses the QR prefab only as a webcam source: the decoder child is disabled, its
            // camera texture is kept, and the camera plane's x scale is negated to mirror the
            // feed.
            _webcamObject = Instantiate(LoginManager.Instance.qrPefab, Vector3.zero, Quaternion.identity);
            _webcamObject.name = "WebcamController";
            _webcamObject.GetComponentInChildren<QRCodeDecodeController>().gameObject.SetActive(false);
            webcamTexture = _webcamObject.GetComponentInChildren<DeviceCameraController>().cameraTexture;
            Transform _tempCameraPlaneTransform = _webcamObject.GetComponentInChildren<DeviceCameraController>().e_CameraPlaneObj.transform;
            _tempCameraPlaneTransform.localScale = Vector3.Scale(new Vector3(-1, 1, 1), _tempCameraPlaneTransform.localScale);
            // The editor camera clears depth only, so shapes draw over the webcam plane;
            // TurnOffWebcam restores SolidColor.
            ReferenceManagerSplash.Instance.editorShapesCamera.clearFlags = CameraClearFlags.Depth;
            ReferenceManagerEditor.Instance.platformRoot.SetActive(false);
            isWebcamOn = true;
            ReferenceManagerStart.Instance.arPanel.pausePhotoShield.SetActive(false);
        }

        /// <summary>
        /// Destroys the webcam object and restores the editor camera only if the webcam is on, but
        /// always deactivates aRParent.
        /// </summary>
        public void TurnOffWebcam()
        {
            if (isWebcamOn)
            {
                ReferenceManagerSplash.Instance.editorShapesCamera.clearFlags = CameraClearFlags.SolidColor;
                ReferenceManagerEditor.Instance.platformRoot.SetActive(true);
                _webcamObject.GetComponentInChildren<DeviceCameraController>().StopWork();
                Destroy(_webcamObject);
                ReferenceManagerStart.Instance.arPanel.activeToggle.SetValue(false, false);
                isWebcamOn = false;
                ReferenceManagerStart.Instance.arPanel.pausePhotoShield.SetActive(true);
            }

            aRParent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Opens the setup popup only when enabling; plane detection is switched off first and is
        /// turned on again by StartDetectingPlanes.
        /// </summary>
        void StartSetupWizard(bool enabled)
        {
            if (!enabled)
            {
                return;
            }

            TurnOffPlaneDetection();
            setupPopup = PopupGenerator.ShowViewPopup("ARSetupPopup", null);
        }

        /// <summary>
        /// Showing selects every shape that is neither merged by a boolean nor an annotation,
        /// unless mode is NoEditing and something is already selected, and shows the simple AR
        /// platform. Hiding deselects all and hides the platform.
        /// </summary>
        public void ShowMovementUI(bool enabled = true)
        {
            if (enabled)
            {
                if (arMode != ARMode.NoEditing || ShapeManager.Instance.selectedShapes.Count == 0)
                {
                    List<GameObject> listOfShapes = new List<GameObject>();
                    foreach (GameObject shapeGameObject in ShapeManager.Instance.shapeCanvas.ShapesInCanvas)
                    {
                        ViewShape viewShape = shapeGameObject.GetComponent<ViewShape>();
                        if (viewShape != null && !viewShape.dataModelShape.modelBase.wasMergedByBoolean && !viewShape.dataModelShape.modelBase.isAnnotation)
                        {
                            listOfShapes.Add(shapeGameObject);
                        }                        
                    }
                    ShapeManager.Instance.selectedShapes = listOfShapes;
                    ShapeManager.Instance.OnSelectionChanged();
                }
                ReferenceManagerEditor.Instance.simpleARPlatformObject.SetActive(true);
            }
            else
            {
                ShapeManager.Instance.DeselectAllShapes();
                ReferenceManagerEditor.Instance.simpleARPlatformObject.SetActive(false);
            }

            // Both flags always take the same value here.
            showingMovementUI = enabled;
            movementUIShownOnMouseDown = enabled;
        }

        /// <summary>
        /// Planes collected from planesChanged; it is cleared only by ResetARSystem and may hold
        /// destroyed entries.
        /// </summary>
        List<ARPlane> _planeList = new List<ARPlane>();

        /// <summary>
        /// Multiplies _currentScale in every canvas and world scale set here.
        /// </summary>
        float _initialScale = 1f;
        float _currentScale = 1f;
        /// <summary>
        /// Largest side of the design bounds from the last SetAREnabled; SetScale turns it into the
        /// starting scale 100 / _maxDimension.
        /// </summary>
        float _maxDimension = 20f;

        public bool isAREnabled = false;
        public bool isWebcamOn = false;
        bool _isPositioned = false;

        public bool isARSupported = false;

        /// <summary>
        /// Canvas pose saved at placement and on scale or rotation changes; ToggleActiveState
        /// restores it when restarting from Stopped.
        /// </summary>
        Vector3 lastCanvasPosition;
        /// <summary>
        /// Rotation right after placement; the rotation slider always turns relative to it.
        /// </summary>
        Quaternion lastCanvasRotationBeforeUserRotation;
        Quaternion lastCanvasRotation;
        Vector3 lastCanvasLocalScale;

        /// <summary>
        /// Editor camera state captured before AR starts or restarts; the orbit limits are restored
        /// on resume and scaled into the paused limits by ResetCameraView.
        /// </summary>
        public Vector3 originalCameraPosition;
        public Quaternion originalCameraRotation;
        public float originalCameraFOV;
        public float originalCameraMinDistance;
        public float originalCameraMaxDistance;

        /// <summary>
        /// Screen capture filled by GetSnapshot and named by SaveImage.
        /// </summary>
        public Texture2D photoTexture;

        /// <summary>
        /// Maps the knob position to scale; its time/value-swapped copy in _sizeKnobCurveInverse
        /// maps a scale back to a knob position.
        /// </summary>
        public AnimationCurve sizeKnobCurve;
        AnimationCurve _sizeKnobCurveInverse;

        /// <summary>
        /// Set together by ShowMovementUI.
        /// </summary>
        public bool showingMovementUI;
        public bool movementUIShownOnMouseDown;
    }
}
