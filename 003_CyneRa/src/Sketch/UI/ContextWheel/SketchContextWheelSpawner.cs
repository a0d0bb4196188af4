/*
 * Points the inherited context-wheel spawner at the advance module's UI and scene cameras. On
 * Start it listens for sub-module init and dispose events. Only events whose string data is
 * "AdvanceModuleLoader" set or clear the tracking cameras and canvas, and subscribe to or drop
 * sketch drawing-state changes. Each state change then picks the stereo camera for stereo states
 * and the sketch camera for any other state. OnDestroy removes both sets of listeners.
 */
using Custom.ContextWheel;
using Custom.PriorityEventService;
using CyneRa.Utilities;
using Sketch.Core;
using Sketch.Core.FSM;
using UnityEngine;

namespace Sketch.UI.ContextWheel
{
    public class SketchContextWheelSpawner : GenericContextWheelSpawner
    {
        protected override void Start()
        {
            base.Start();
            InitEventListeners(true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            InitEventListeners(false);
            InitAdvanceModuleListeners(false);
        }

        private void InitEventListeners(bool isAdd)
        {
            // Both listeners are removed first, so a call with true never double-subscribes and a
            // call with false only clears them.
            ME_EventService.RemoveListener("ME_OnSubModuleInitialized", HandleOnInitAdvanceModule);
            ME_EventService.RemoveListener("ME_OnDisposingSubmodule", HandleOnDisposeAdvanceModule);
            if (isAdd)
            {
                ME_EventService.AddListener(
                    "ME_OnSubModuleInitialized", HandleOnInitAdvanceModule
                );
                ME_EventService.AddListener(
                    "ME_OnDisposingSubmodule", HandleOnDisposeAdvanceModule
                );
            }
        }

        private void InitComponents(bool isInit)
        {
            // Passing false nulls all three, which the dispose handler uses so that no module
            // camera or canvas stays referenced after disposal.
            TrackingUICamera = isInit ? AdvanceModuleUIManager.Instance.MasterCanvasCam : null;
            TrackingSceneCamera = isInit ? SketchCameraManager.Instance.StereoCamera : null;
            trackingCanvas = isInit ? AdvanceModuleUIManager.Instance.MasterCanvas : null;
        }

        private void InitAdvanceModuleListeners(bool isAdd)
        {
            // The same remove-then-add pattern keeps a single drawing-state subscription across
            // repeated init events.
            SketchDrawingState.OnStateChanged -= OnDrawingStateChanged;
            if (isAdd)
            {
                SketchDrawingState.OnStateChanged += OnDrawingStateChanged;
            }
        }

        private void HandleOnInitAdvanceModule(CustomEventData eventData)
        {
            if (eventData == null)
            {
                return;
            }

            // Null data, empty strings and other module names are ignored, so only the loader's
            // events change the tracking setup.
            if (string.IsNullOrEmpty(eventData.CustomStringData))
            {
                return;
            }

            if (eventData.CustomStringData != "AdvanceModuleLoader")
            {
                return;
            }

            InitComponents(true);
            InitAdvanceModuleListeners(true);
        }

        private void HandleOnDisposeAdvanceModule(CustomEventData eventData)
        {
            if (eventData == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(eventData.CustomStringData))
            {
                return;
            }

            if (eventData.CustomStringData != "AdvanceModuleLoader")
            {
                return;
            }

            InitComponents(false);
            InitAdvanceModuleListeners(false);
        }

        private void OnDrawingStateChanged(SketchStateType ToState)
        {
            if (SketchStateHandler.IsStereoState(ToState))
            {
                TrackingSceneCamera = SketchCameraManager.Instance.StereoCamera;
                return;
            }
            TrackingSceneCamera = SketchCameraManager.Instance.SketchCamera;
        }
    }
}
