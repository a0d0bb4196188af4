/*
 * Switches the sketch scene between a sketch camera, a stereo orbit camera and an uninitialized
 * state, and keeps cameras, raycasters, the plane line, the view cube and the camera controller in
 * step with that choice. The single Instance is set in Awake and reached through static accessors,
 * including the two transform gizmos. SwitchTo detaches the zoom listener from the controller's
 * current state, hides everything, enables one camera pair, asks the controller to switch, and
 * then attaches the listener to the new current state. Zoom requests go to whichever controller
 * state is active, and every zoom path raises OnZoomChanged.
 */
using System;
using Custom.Tool;
using Sketch.Tool;
using UnityEngine;
using UnityEngine.EventSystems;
using CyneRa.Utilities;
using Sketch.Core.Cam;
using Unity.Mathematics;
using RuntimeGizmos;

namespace Sketch.Core
{
    /// <summary>
    /// Only the first instance to wake becomes Instance; static gizmo accessors dereference it, so
    /// they throw if no instance exists.
    /// </summary>
    public class SketchCameraManager : MonoBehaviour
    {
        public static SketchCameraManager Instance;
        /// <summary>
        /// Raised by StepZoom, ForceZoomDistance and by top-down state zoom changes; orbit state
        /// zoom changes reach it only through StepZoom or ForceZoomDistance.
        /// </summary>
        public static Action OnZoomChanged;

        #region Variables
        public SketchModuleCamType CurrentCam;

        [Header("Core Components")]
        [SerializeField] private Camera _sketchCamera;
        [SerializeField] private Camera _stereoCamera;
        [SerializeField] private PhysicsRaycaster _sketchCamRaycaster;
        [SerializeField] private PhysicsRaycaster _stereoCamRaycaster;
        [SerializeField] private SketchCameraController _sketchCamController;
        [SerializeField] private SketchViewCubeManager _sketchViewCubeManager;
        [SerializeField] private SketchPlaneLine _sketchPlaneLine;
        [SerializeField] private TransformGizmo3D _transformGizmo3D;
        [SerializeField] private TransformGizmo2D _transformGizmo2D;
        #endregion

        #region Accessors
        /// <summary>
        /// Set only by ToggleSketchModularCamSystem; SwitchTo alone does not change it.
        /// </summary>
        public bool IsActive { get; private set; }
        public Camera SketchCamera  => _sketchCamera;
        public Camera StereoCamera  => _stereoCamera;
        public SketchCameraController CamController => _sketchCamController;
        public SketchViewCubeManager ViewCubeManager => _sketchViewCubeManager;
        public static TransformGizmo3D TransformGizmo3D => Instance._transformGizmo3D;
        public static TransformGizmo2D TransformGizmo2D => Instance._transformGizmo2D;
        /// <summary>
        /// Starts as the stereo camera's pose in Awake and is overwritten by CacheTransform.
        /// </summary>
        public Vector3 DefaultStereoCamPos { get; private set; }
        public Quaternion DefaultStereoCamRot { get; private set; }
        /// <summary>
        /// Captured once in Awake and, unlike DefaultStereoCamRot, never changed by CacheTransform.
        /// </summary>
        public Quaternion ResetStereoCamRot { get; private set; }
        #endregion

        /// <summary>
        /// Stores position, rotation and scale as one TRS matrix; GetCachedCameraTransform splits
        /// it back apart.
        /// </summary>
        private Matrix4x4 _cachedCameraTransform;

        private void Awake()
        {
            // A second manager removes only its own component and leaves the existing Instance in
            // place.
            if (Instance != null)
            {
                Destroy(this);
                return;
            }
            Instance = this;
            DefaultStereoCamPos = StereoCamera.transform.position;
            DefaultStereoCamRot = StereoCamera.transform.rotation;
            ResetStereoCamRot = StereoCamera.transform.rotation;
            // If CurrentCam already equals Initialized, SwitchTo returns at once and nothing is
            // hidden or switched.
            SwitchTo(SketchModuleCamType.Initialized);
        }

        void OnDestroy()
        {
            SwitchTo(SketchModuleCamType.Uninitialize);
        }

        private void HideAllSketchSceneCameras()
        {
            SketchCamera.enabled = false;
            StereoCamera.enabled = false;
            _sketchCamRaycaster.enabled = false;
            _stereoCamRaycaster.enabled = false;
        }

        public void ToggleSketchModularCamSystem(bool to, SketchModuleCamType initCamType = SketchModuleCamType.Initialized)
        {
            IsActive = to;
            SwitchTo(to ? initCamType : SketchModuleCamType.Uninitialize);
            // The view cube and plane line follow IsActive here, after SwitchTo, so this overrides
            // the plane line state SwitchTo just set.
            ViewCubeManager.gameObject.SetActive(IsActive);
            _sketchPlaneLine.gameObject.SetActive(IsActive);
        }

        public void CacheTransform(Transform original) {
            _cachedCameraTransform = Matrix4x4.TRS(original.position, original.rotation, original.localScale);
            DefaultStereoCamPos = original.position;
            DefaultStereoCamRot = original.rotation;
        }

        public (Vector3 position, Quaternion rotation, Vector3 scale) GetCachedCameraTransform() {
            // Column 3 is the translation, columns 2 and 1 are the scaled forward and up axes, and
            // each column's length is that axis' scale; for a scale of (2,2,2) column 0 has
            // magnitude 2, and LookRotation normalizes the axes so scale does not distort the
            // rotation.
            return (
                _cachedCameraTransform.GetColumn(3), 
                Quaternion.LookRotation(_cachedCameraTransform.GetColumn(2), _cachedCameraTransform.GetColumn(1)),
                new Vector3(_cachedCameraTransform.GetColumn(0).magnitude, _cachedCameraTransform.GetColumn(1).magnitude, _cachedCameraTransform.GetColumn(2).magnitude)
            );
        }

        public void SwitchTo(SketchModuleCamType type)
        {
            // Repeating the current type is a no-op, so listeners are not detached and
            // re-attached.
            if (CurrentCam == type) { return; }
            CurrentCam = type;

            HideAllSketchSceneCameras();
            // The listener must come off the old state before SwitchToCamera changes
            // CurrentCamState, otherwise the old state keeps invoking OnZoomChanged.
            AddOrRemoveStateListener(_sketchCamController.CurrentCamState, false);
            switch (CurrentCam)
            {
                // Handles Initialized, Uninitialize and any other value: all cameras stay hidden
                // and the controller gets an empty camera name.
                default:
                    _sketchPlaneLine.gameObject.SetActive(false);
                    _sketchCamController.SwitchToCamera(string.Empty);
                    break;
                case SketchModuleCamType.SketchCamera:
                    SketchCamera.enabled = true;
                    _sketchCamRaycaster.enabled = true;
                    _sketchPlaneLine.gameObject.SetActive(false);
                    _sketchCamController.SwitchToCamera(SketchModuleCamType.SketchCamera.ToString());
                    // Requires DrawingManager.CurrentSketchSurface to be set when switching to the
                    // sketch camera.
                    _sketchCamController.SetFocusTarget(DrawingManager.CurrentSketchSurface.transform);
                    break;
                case SketchModuleCamType.StereoCamera:
                    StereoCamera.enabled = true;
                    _stereoCamRaycaster.enabled = true;
                    _sketchPlaneLine.gameObject.SetActive(true);
                    _sketchCamController.SwitchToCamera("StereoOrbitCamera");
                    _sketchCamController.SetFocusTarget(DrawingManager.Instance.transform);
                    break;

            }
            // Reads CurrentCamState again, which now refers to the state chosen by SwitchToCamera
            // above.
            AddOrRemoveStateListener(_sketchCamController.CurrentCamState, true);
        }

        public void SyncSketchCamToStereo()
        {
            // Copies only position and rotation; projection settings of each camera are left as
            // they are.
            SketchCamera.transform.position = StereoCamera.transform.position;
            SketchCamera.transform.rotation = StereoCamera.transform.rotation;
        }

        public void SyncStereoCamToSketch()
        {
            StereoCamera.transform.position = SketchCamera.transform.position;
            StereoCamera.transform.rotation = SketchCamera.transform.rotation;
        }

        public void Toggle3DTransformGizmo(bool to, SketchStateType toMode, Action<CommandUndoRedo.ICommand> onTranformGizmoValueChangedAction)
        {
            // Removing first keeps the handler from being subscribed twice when the gizmo is
            // enabled repeatedly; removing a handler that is not subscribed does nothing.
            RuntimeGizmos.TransformGizmo.onCommandGroupAdded -= onTranformGizmoValueChangedAction;
            if (to)
            {
                RuntimeGizmos.TransformGizmo.onCommandGroupAdded += onTranformGizmoValueChangedAction;
                RuntimeGizmos.TransformGizmo.mode = toMode;
            }
            else
            {
                RuntimeGizmos.TransformGizmo.mode = SketchStateType.None;
            }

            // Unity's null check also skips a gizmo whose object has been destroyed; the 2D toggle
            // below has no such check.
            if (TransformGizmo3D)
            {
                TransformGizmo3D.enabled = to;
            }
        }

        public void Toggle2DTransformGizmo(bool to, SketchStateType toMode, Action<string, UnityEngine.Vector3> onTargetMovedAction, Action<CommandUndoRedo.ICommand> onTranformGizmoValueChangedAction)
        {
            RuntimeGizmos.TransformGizmo2D.OnTargetMoved -= onTargetMovedAction;
            RuntimeGizmos.TransformGizmo.onCommandGroupAdded -= onTranformGizmoValueChangedAction;
            if (to)
            {
                RuntimeGizmos.TransformGizmo2D.OnTargetMoved += onTargetMovedAction;
                RuntimeGizmos.TransformGizmo.onCommandGroupAdded += onTranformGizmoValueChangedAction;
                RuntimeGizmos.TransformGizmo.mode = toMode;
            }
            else
            {
                RuntimeGizmos.TransformGizmo.mode = SketchStateType.None;
            }
            TransformGizmo2D.enabled = to;
        }

        public void StepZoom(bool isZoomIn)
        {
            // Orbit state: zoom in subtracts DistanceStep from TargetDistance, e.g. 10 and 2 give
            // 8, zoom out gives 12.
            if(CamController.CurrentState is SketchStereoOrbitCameraState)
            {
                SketchStereoOrbitCameraState _state = CamController.CurrentState as SketchStereoOrbitCameraState;
                _state.SetZoomDistance(isZoomIn ? _state.SettingProfile.TargetDistance - _state.SettingProfile.DistanceStep : _state.SettingProfile.TargetDistance + _state.SettingProfile.DistanceStep);
            }
            else if (CamController.CurrentState is SketchTopDownCameraState)
            {
                SketchTopDownCameraState _state = CamController.CurrentState as SketchTopDownCameraState;
                // Top-down state zooms by orthographic size, e.g. size 5 with step 1 becomes 4 on
                // zoom in and 6 on zoom out.
                _state.SetZoomDistance(isZoomIn ? _state.SettingProfile.targetCamera.orthographicSize - _state.SettingProfile.zoomStepSize : _state.SettingProfile.targetCamera.orthographicSize + _state.SettingProfile.zoomStepSize);
            }
            // Fires even when the current state is neither type and nothing was changed.
            OnZoomChanged?.Invoke();
        }

        public void ForceZoomDistance(float expectValue)
        {
            if (CamController.CurrentState is SketchStereoOrbitCameraState)
            {
                SketchStereoOrbitCameraState _state = CamController.CurrentState as SketchStereoOrbitCameraState;
                // The target value is written into the profile first and then applied, so later
                // StepZoom calls step from this value.
                _state.SettingProfile.TargetDistance = expectValue;
                _state.SetZoomDistance(_state.SettingProfile.TargetDistance);
            }
            else if (CamController.CurrentState is SketchTopDownCameraState)
            {
                SketchTopDownCameraState _state = CamController.CurrentState as SketchTopDownCameraState;
                _state.SettingProfile.targetCamera.orthographicSize = expectValue;
                _state.SetZoomDistance(_state.SettingProfile.targetCamera.orthographicSize);
            }
            OnZoomChanged?.Invoke();
        }

        public void ResetActiveCamera()
        {
            // Resetting relies entirely on the active state's Dispose.
            CamController.CurrentCamState.Dispose();
        }

        private void OnSubCameraStateZoomChangeListener(float zoomVlaue)
        {
            OnZoomChanged?.Invoke();            
        }

        /// <summary>
        /// Only top-down states expose OnZoomChange here; other states are ignored for both adding
        /// and removing, and removing before adding prevents duplicate subscriptions.
        /// </summary>
        private void AddOrRemoveStateListener(CustomCameraState targetState, bool isAdd)
        {
            if (targetState is SketchTopDownCameraState)
            {
                SketchTopDownCameraState _newState = targetState as SketchTopDownCameraState;
                _newState.OnZoomChange -= OnSubCameraStateZoomChangeListener;
                if (isAdd)
                {
                    _newState.OnZoomChange += OnSubCameraStateZoomChangeListener;
                }
            }
        }


    }
}
