/*
 * Animates the stereo camera onto a view looking straight down at the current sketch surface, then
 * moves to the next state. Enter captures a design snapshot, caches the camera transform and
 * computes the target pose: 10 units above the last click point when heading to Move2DPoint,
 * otherwise 10 units above the surface origin. Each frame eases position and rotation toward that
 * pose and keeps the view cube in step. Within 2 degrees and 0.2 units it snaps exactly and
 * changes state. Exit syncs the view cube and sketch camera and turns edges and control points
 * back on.
 */
using Sketch.Components;
using UnityEngine;
using DG.Tweening;
using CyneRa.Common;

namespace Sketch.Core.FSM
{
    public class SlerpToPlane : SketchDrawingState
    {
        Camera _cameraToLerp;
        Quaternion _planeRotation;
        Vector3 _lookPosition;
        
        /// <summary>
        /// This is used as a per-frame blend factor of deltaTime times speed rather than a fixed
        /// duration.
        /// </summary>
        float _camLerpSpeed = 2;
        
        public SlerpToPlane(SketchStateType _nextState, Quaternion __planeRotation) : base(_nextState)
        {
            StateType = SketchStateType.SlerpToPlane;
            _planeRotation = __planeRotation;
        }

        public override void Enter()
        {
            DrawingManager.SketchDesignDataHandler.CaptureRebuildDesignSnapshot();
            
            SketchCameraManager.Instance.ViewCubeManager.SyncViewCubePositionWithCamera();
            SketchCameraManager.Instance.CacheTransform(SketchCameraManager.Instance.StereoCamera.transform);

            // Use Lerp for sketch camera toward selected plane.
            _planeRotation = Quaternion.LookRotation(-DrawingManager.CurrentSketchSurface.transform.up, DrawingManager.CurrentSketchSurface.transform.forward);
            // Move2DPoint centres the view on where the user last clicked, while every other next
            // state centres it on the surface's own position.
            if (NextState == SketchStateType.Move2DPoint)
            {
                _lookPosition = SketchOnSurface.LastClickHitPoint + 10 * DrawingManager.CurrentSketchSurface.transform.up;
            }
            else
            {
                _lookPosition = DrawingManager.CurrentSketchSurface.transform.position + 10 * DrawingManager.CurrentSketchSurface.transform.up;
            }
            
            _cameraToLerp = SketchCameraManager.Instance.StereoCamera;
            
            // The surface collider is enabled before the transition, so clicks in the next state
            // can hit the surface.
            DrawingManager.Instance.ToggleSketchSurfaceCollider(true);

            PolytopeShape.Deselect();

            base.Enter();
        }

        public override void Update()
        {
            // --- SKETCH CAM ANIMATION ONLY (Position + Rotation) ---
            _cameraToLerp.transform.position = Vector3.Lerp(_cameraToLerp.transform.position, _lookPosition, Time.deltaTime * _camLerpSpeed);
            // Each frame covers a fixed fraction of the remaining gap. At 60 fps the fraction is
            // 0.0167 × 2 ≈ 0.033, so the camera approaches the target asymptotically and would
            // never arrive exactly without the threshold below.
            _cameraToLerp.transform.rotation = Quaternion.Slerp(_cameraToLerp.transform.rotation, _planeRotation, Time.deltaTime * _camLerpSpeed);
            
            // ViewCube is synced during this transition so it rotates with the camera.
            SketchCameraManager.Instance.ViewCubeManager.SyncViewCubePositionWithCamera();
            
            // The remaining angle and distance are measured after this frame's step and compared
            // against the completion thresholds.
            var leftOverAngle = Mathf.Abs( Quaternion.Angle(_cameraToLerp.transform.rotation, _planeRotation) );
            var leftOverDistance = Vector3.Distance(_cameraToLerp.transform.position, _lookPosition);

            // --- TRANSITION COMPLETION ---
            if (leftOverAngle < 2 && leftOverDistance < 0.2f)
            {
                // The camera snaps to the exact pose, so the next state starts from a perfectly
                // aligned view instead of one that is almost aligned.
                _cameraToLerp.transform.position = _lookPosition;
                _cameraToLerp.transform.rotation = _planeRotation;

                DrawingManager.SketchStateHandler.ChangeState(NextState);
            }
        }

        public override void Exit()
        {
            base.Exit();

            // Post-transition sync to ensure dock marker is exactly in place for the new state
            SketchCameraManager.Instance.ViewCubeManager.SyncViewCubePositionWithCamera();
            
            // Store last known sketch camera state
            SketchCameraManager.Instance.SyncSketchCamToStereo();

            // Edges and control points are reactivated on exit, so they are visible in whatever
            // state follows.
            DrawingManager.Instance.SetAllEdgesActive(true);
            DrawingManager.Instance.ToggleAllCPoints(true);
        }
    }
}
