/*
 * Turns on step snapping for the 3D transform gizmo while the ruler tool is active, driven by
 * events from SketchEventService. Step-change events write new values into the shared
 * AdvanceModuleHelper.SnapRuntimeSettings and, while active, push them to the gizmo. Activation
 * first caches the gizmo's own snap state, and deactivation puts it back. Enabling and disabling
 * the component reset the shared step values to their defaults, and disabling also deactivates so
 * the gizmo is restored.
 */
using Custom.PriorityEventService;
using RuntimeGizmos;
using Sketch.Helper;
using UnityEngine;

namespace Sketch.Core
{
    /// <summary>
    /// Switches step snapping of the 3D TransformGizmo on while the ruler tool is active.
    /// While active, the gizmo's move/rotate/scale steps follow
    /// AdvanceModuleHelper.SnapRuntimeSettings, which are updated by the step-changed events.
    /// When deactivated, the gizmo's original snap state is restored.
    /// </summary>
    public class Sketch3DSnapService : MonoBehaviour
    {
        public bool IsActive { get { return _isActive; } }

        /// <summary>
        /// These values are read live from the shared settings rather than stored here, so they
        /// reflect the latest step events even while inactive.
        /// </summary>
        public float CurrentMovementSnap { get { return AdvanceModuleHelper.SnapRuntimeSettings.MoveStep; } }
        public float CurrentRotationSnap { get { return AdvanceModuleHelper.SnapRuntimeSettings.RotationStep; } }
        public float CurrentScaleSnap { get { return AdvanceModuleHelper.SnapRuntimeSettings.ScaleStep; } }

        private bool  _isActive;
        /// <summary>
        /// True only between caching and restoring; it decides whether the four cached values below
        /// hold anything meaningful.
        /// </summary>
        private bool  _hasCachedGizmoSnapState;
        private bool  _cachedSnapEnabled;
        private float _cachedMovementSnap;
        private float _cachedRotationSnap;
        private float _cachedScaleSnap;

        private void OnEnable()
        {
            // The shared steps are reset on each enable and again on disable, so steps chosen
            // earlier do not carry over.
            ResetStepValuesToDefaults();
            RegisterEventListeners();
        }

        private void OnDisable()
        {
            UnregisterEventListeners();
            // Listeners are removed first so no event can re-activate snapping while the gizmo's
            // state is being restored.
            SetActive(false);
            ResetStepValuesToDefaults();
        }

        private void OnDestroy()
        {
            UnregisterEventListeners();
        }

        private void RegisterEventListeners()
        {
            // Each listener is removed before it is added, so enabling the component again does
            // not register the same handler twice.
            SketchEventService.RemoveListener("SketchEvent_RulerToolActiveChanged", OnRulerToolActiveChanged);
            SketchEventService.AddListener("SketchEvent_RulerToolActiveChanged", OnRulerToolActiveChanged, 0);

            SketchEventService.RemoveListener("SketchEvent_MoveStepChanged", OnMoveStepChanged);
            SketchEventService.AddListener("SketchEvent_MoveStepChanged", OnMoveStepChanged, 0);

            SketchEventService.RemoveListener("SketchEvent_RotateStepChanged", OnRotateStepChanged);
            SketchEventService.AddListener("SketchEvent_RotateStepChanged", OnRotateStepChanged, 0);

            SketchEventService.RemoveListener("SketchEvent_ScaleStepChanged", OnScaleStepChanged);
            SketchEventService.AddListener("SketchEvent_ScaleStepChanged", OnScaleStepChanged, 0);
        }

        private void UnregisterEventListeners()
        {
            SketchEventService.RemoveListener("SketchEvent_RulerToolActiveChanged", OnRulerToolActiveChanged);
            SketchEventService.RemoveListener("SketchEvent_MoveStepChanged", OnMoveStepChanged);
            SketchEventService.RemoveListener("SketchEvent_RotateStepChanged", OnRotateStepChanged);
            SketchEventService.RemoveListener("SketchEvent_ScaleStepChanged", OnScaleStepChanged);
        }

        private void OnRulerToolActiveChanged(CustomEventData data)
        {
            // Missing event data counts as the ruler tool being off.
            SetActive(data != null && data.CustomBoolData);
        }

        private void OnMoveStepChanged(CustomEventData data)
        {
            if (data == null) return;
            // The step is stored even while inactive, so the next activation starts with it.
            AdvanceModuleHelper.SnapRuntimeSettings.SetMoveStep(data.CustomFloatData);

            // While active, the gizmo is rewritten with all three current steps, and the cached
            // original state is left as it is.
            if (_isActive)
                ApplyToGizmo();
        }

        private void OnRotateStepChanged(CustomEventData data)
        {
            if (data == null) return;
            AdvanceModuleHelper.SnapRuntimeSettings.SetRotationStep(data.CustomFloatData);

            if (_isActive)
                ApplyToGizmo();
        }

        private void OnScaleStepChanged(CustomEventData data)
        {
            if (data == null) return;
            AdvanceModuleHelper.SnapRuntimeSettings.SetScaleStep(data.CustomFloatData);

            if (_isActive)
                ApplyToGizmo();
        }

        private void SetActive(bool isActive)
        {
            if (_isActive == isActive)
            {
                // A repeated deactivation still restores any cached state.
                if (!isActive)
                    RestoreGizmoSnapState();
                return;
            }

            // Only an actual change of state reaches ApplyToGizmo.
            _isActive = isActive;
            ApplyToGizmo();
        }

        private void ApplyToGizmo()
        {
            if (!_isActive)
            {
                RestoreGizmoSnapState();
                return;
            }

            TransformGizmo gizmo = GetTransformGizmo();
            // Without a gizmo nothing is cached or changed; a later step event while active tries
            // again.
            if (gizmo == null)
                return;

            // Caching happens before any value is written, so the first successful activation
            // records the gizmo's own settings and not this service's.
            CacheGizmoSnapState(gizmo);

            gizmo.SnapEnabled   = true;
            gizmo.MovementSnap  = CurrentMovementSnap;
            gizmo.RotationSnap  = CurrentRotationSnap;
            gizmo.ScaleSnap     = CurrentScaleSnap;
        }

        /// <summary>
        /// Caches the gizmo's current snap state, only if nothing is cached yet,
        /// so that our own values are never taken as the original state.
        /// </summary>
        private void CacheGizmoSnapState(TransformGizmo gizmo)
        {
            if (_hasCachedGizmoSnapState)
                return;

            _cachedSnapEnabled  = gizmo.SnapEnabled;
            _cachedMovementSnap = gizmo.MovementSnap;
            _cachedRotationSnap = gizmo.RotationSnap;
            _cachedScaleSnap    = gizmo.ScaleSnap;
            _hasCachedGizmoSnapState = true;
        }

        /// <summary>
        /// Restores the cached snap state onto the gizmo, if any, and clears the cache.
        /// If the gizmo is gone, the cache is just dropped.
        /// </summary>
        private void RestoreGizmoSnapState()
        {
            if (!_hasCachedGizmoSnapState)
                return;

            TransformGizmo gizmo = GetTransformGizmo();
            if (gizmo == null)
            {
                _hasCachedGizmoSnapState = false;
                return;
            }

            gizmo.SnapEnabled   = _cachedSnapEnabled;
            gizmo.MovementSnap  = _cachedMovementSnap;
            gizmo.RotationSnap  = _cachedRotationSnap;
            gizmo.ScaleSnap     = _cachedScaleSnap;
            _hasCachedGizmoSnapState = false;
        }

        private void ResetStepValuesToDefaults()
        {
            AdvanceModuleHelper.SnapRuntimeSettings.ResetToDefaults();
        }

        /// <summary>
        /// Returns SketchCameraManager.TransformGizmo3D, or null when the camera manager
        /// or the gizmo is not available.
        /// </summary>
        private static TransformGizmo GetTransformGizmo()
        {
            if (SketchCameraManager.Instance != null && SketchCameraManager.TransformGizmo3D != null)
                return SketchCameraManager.TransformGizmo3D;

            return null;
        }
    }
}
