/*
 * Transition state that eases the stereo camera back to a cached pose, then changes to NextState.
 * Entry syncs the stereo camera to the sketch camera and stores the cached pose in DrawingManager.
 * If an extruded shape was modified outside preview mode, it also starts an async solid rebuild,
 * and Update waits while that rebuild is flagged. A failed rebuild leaves the flag set, stops
 * auto-save and shows a popup whose OK closes the module without saving.
 */
using System;
using Custom.PriorityEventService;
using Custom.Tool;
using Cysharp.Threading.Tasks;
using CyneRa.Common;
using CyneRa.Utilities;
using Sketch.UI;
using UnityEngine;

namespace Sketch.Core.FSM
{
    public class SlerpToPrevious : SketchDrawingState
    {
        /// <summary>
        /// Stereo camera captured in Enter; Update moves this camera.
        /// </summary>
        private Camera _lerpCamera;
        /// <summary>
        /// True while the rebuild runs; it stays true after a failure, so the camera never moves
        /// and the state never advances.
        /// </summary>
        private bool _isRebuildingSolids;
        /// <summary>
        /// Interpolation factor per second; at a 0.0167 s frame time each frame covers about 3.3%
        /// of the remaining gap.
        /// </summary>
        private float _lerpCamSpeed = 2;

        public SlerpToPrevious(SketchStateType _nextState) : base(_nextState)
        {
            StateType = SketchStateType.SlerpToPrevious;
        }

        public override void Enter()
        {
            _lerpCamera = SketchCameraManager.Instance.StereoCamera;
            AdvanceModuleUIManager.ShowView("EmptyView");
            SketchCameraManager.Instance.SyncStereoCamToSketch();
            SketchCameraManager.Instance.SwitchTo(SketchModuleCamType.StereoCamera);
            var camTransform = SketchCameraManager.Instance.GetCachedCameraTransform();
            DrawingManager.LastCamPosition = camTransform.Item1;
            DrawingManager.LastCamRotation = camTransform.Item2;
            base.Enter();

            // Rebuild only for a modified extruded shape outside preview mode; otherwise Update
            // starts interpolating at once.
            if (SketchDrawingState_2DBaseState.HasModifiedExtrudedShape && !DrawingManager.IsInPreviewMode)
            {
                _isRebuildingSolids = true;
                RebuildSolidShapesAfterSketchDataChangedAsync().Forget();
            }
        }

        public override void Update()
        {
            if (_isRebuildingSolids)
            {
                return;
            }
            // Each frame covers a fraction of the remaining distance, which eases in but never
            // lands exactly, hence the threshold snap below.
            _lerpCamera.transform.position = Vector3.Lerp(_lerpCamera.transform.position, DrawingManager.LastCamPosition, Time.deltaTime * _lerpCamSpeed);
            _lerpCamera.transform.rotation = Quaternion.Slerp(_lerpCamera.transform.rotation, DrawingManager.LastCamRotation, Time.deltaTime * _lerpCamSpeed);
            
            SketchCameraManager.Instance.ViewCubeManager.SyncViewCubePositionWithCamera();
            var angleCheck = Mathf.Abs(Quaternion.Angle(_lerpCamera.transform.rotation, DrawingManager.LastCamRotation));
            var dist =  Vector3.Distance(_lerpCamera.transform.position, DrawingManager.LastCamPosition);
            // Within 2 degrees and 0.2 units the pose is snapped to the target and the state
            // changes; for example, a gap of 0.15 units and 1 degree ends the transition.
            if (angleCheck < 2 && dist < 0.2f)
            {
                _lerpCamera.transform.position = DrawingManager.LastCamPosition;
                _lerpCamera.transform.rotation = DrawingManager.LastCamRotation;
                DrawingManager.ChangeSketchState(NextState);
            }
        }

        /// <summary>
        /// Asynchronously rebuilds solid shapes with the updated sketch data.
        /// </summary>
        private async UniTaskVoid RebuildSolidShapesAfterSketchDataChangedAsync()
        {
            var tempShouldQuitWithoutSaving = false;
            PopupGenerator.ShowViewPopup("LoadingIconPopup");
            try
            {
                var rebuildSuccessful = await DrawingManager.SketchDesignDataHandler.RebuildSolidShapesAfterSketchDataChangedAsync(SketchDrawingState_2DBaseState.ReferencedShapeIds);
                
                tempShouldQuitWithoutSaving = !rebuildSuccessful;
            }
            catch (Exception e)
            {
                DebugLogUtils.LogErrorRelease("SlerpToPrevious - RebuildSolidShapesAfterSketchDataChangedAsync: " + e.Message);
                tempShouldQuitWithoutSaving = true;
            }
            // The one-second wait keeps the loading popup up before hiding it, on success and on
            // failure.
            await Awaitable.WaitForSecondsAsync(1f);
            PopupGenerator.HidePopup("LoadingIconPopup", false);
            // Both shared flags are cleared whatever the rebuild outcome.
            SketchDrawingState_2DBaseState.SetExtrudedShapeModifiedFlag(false);
            SketchDrawingState_2DBaseState.SetUserAllowChange(false);

            if (!tempShouldQuitWithoutSaving)
            {
                _isRebuildingSolids = false;
            }
            
            if (tempShouldQuitWithoutSaving)
            {
                ShowRebuildFailedPopup();
                return;
            }
        }

        private void ShowRebuildFailedPopup()
        {
            // Auto-save scheduling is removed before the failure popup is queued.
            DrawingManager.SketchAutoSaveHandler.DeregisterAutoSavingSchedule();
            var sketchMessageInfo = new SketchMessageInfoContainer
            {
                Mode = 0,
                TitleTextLocalised = SmartLocalization.LanguageManager.Instance.GetTextValue("LabelInfo"),
                BodyTextLocalised =
                    "An unexpected error occurred while rebuilding the 3D model from the updated sketch. The design will close without saving to prevent invalid data from being saved.",
                OnOKAction = QuitWithoutSave
            };
            PopupGenerator.QueuePopupWithData("SketchMessagePopup", sketchMessageInfo);
        }
        
        private void QuitWithoutSave()
        {
            // Closes the module through the ME_OnDisposingSubmodule event, with saving disabled in
            // the loader config.
            var config = new AdvanceModuleConfig()
            {
                allowSave = false,
                moduleMode = AdvanceModuleMode.Default
            };
            var wrapper = new SubModuleConfigs("AdvanceModuleLoader", config);
            ME_EventService.TriggerEvent("ME_OnDisposingSubmodule", new CustomEventData(wrapper));
        }

        public override void Exit()
        {
            // Turns off the control-point display mode and re-syncs the view cube with the
            // camera's final pose.
            base.Exit();
            Sketch.UI.ContextWheel.SketchCPointInteractable.IsInDisplayingMode = false;
            SketchCameraManager.Instance.ViewCubeManager.SyncViewCubePositionWithCamera();
        }
    }
}
