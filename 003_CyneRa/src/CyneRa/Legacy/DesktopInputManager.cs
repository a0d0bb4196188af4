/*
 * Routes mouse, touch, keyboard and trackpad input to the shape editor, the mesh importer, the
 * shape capture panel, the image editor and the iso world map. OnEnable subscribes to IT_Gesture
 * events, and touches are folded into the same left-button path as the mouse. On each frame,
 * Update polls trackpad gestures and modifier keys, turning Ctrl, Alt or Shift into simulated
 * button presses. A press picks a ShapeManager.currentShapeAction from what it hit; each drag
 * projects screen points into world space and applies that action; the release handles taps,
 * completes the action and resets the shared flags. State passes between these handlers through
 * instance flags and several singletons, and the virtual keyStates array is aged once per
 * ProcessKeys call.
 */
using System;
using UnityEngine;
using DarkTonic.MasterAudio;
using Sketch.Core;
using DataModel;
using DG.Tweening;
using CyneRa.Common;
using CyneRa.Common.InputSystem;
using SmartLocalization;
using Custom.Tool;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using CyneRa.Legacy.OldPlanet;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Input router for the editor and the world map. Handlers read and write a set of per-press
    /// flags declared below, so the order in which press, drag and release arrive decides which
    /// branch runs.
    /// </summary>
    public class DesktopInputManager : MonoBehaviour
    {
        /// <summary>
        /// Each Awake overwrites this reference, so if several instances exist, the one that woke
        /// last receives every static lookup.
        /// </summary>
        public static DesktopInputManager Instance = null;
        /// <summary>
        /// Seconds allowed between two counted canvas presses for the second to be a double click.
        /// Presses at 10.00 and 10.20 give 0.20, which is at most 0.25, so the second is a double
        /// click. At 10.30 the gap would be 0.30 and it would not be.
        /// </summary>
        public static float mouseDoubleClickThreshold = 0.25f;

        /// <summary>
        /// Virtual key states indexed by the integer value of a KeyCode. GetKeyDown, GetKey and
        /// GetKeyPressed OR each entry with the physical Input state. The array is public, so other
        /// code can write entries; this class only reads them and ages them in ProgressKeyStates.
        /// </summary>
        public KeyCodeState[] keyStates;
        /// <summary>
        /// Becomes true once a press has moved past the tap threshold, or straight away for a
        /// camera orbit. Tap handling on release, simulated-drag forwarding in Update and
        /// ClickedPrecisionControl all test it. OnDragEnd and the end of a simulated press clear
        /// it.
        /// </summary>
        public bool isDragStarted;
        /// <summary>
        /// Set by the multi-finger pan path in OnDragMF. Cleared by OnDragMFEnd, OnMouse3Up and by
        /// a release that ends a camera action.
        /// </summary>
        public bool isDragMFStarted;
        /// <summary>
        /// Set to true by pinch, twist and pan handling so that the next release is not taken as a
        /// tap-to-select. Almost every exit from OnMouse1Down sets it back to false.
        /// </summary>
        bool isMFAction;

        /// <summary>
        /// Accumulates whether any press since the screen was last free of touches involved more
        /// than one finger. ProcessKeys clears it whenever Input.touchCount is zero.
        /// </summary>
        bool multipleTouchSinceTouchStarted;
        /// <summary>
        /// Read on release as wasLongPress: a long press blocks every tap action and tap selection.
        /// It is cleared on release and in ReleaseMouseDown.
        /// </summary>
        public bool longPressStarted;

        /// <summary>
        /// Plain button state: true from OnMouse1Down to OnMouse1Up or ReleaseMouseDown.
        /// </summary>
        public bool isMouse1Down;
        /// <summary>
        /// True while the current left press is being handled as a canvas press. OnPinch and
        /// OnRotate only forward to the shape editor when it is set, and the release only runs
        /// canvas tap handling when it is set. Several call sites raise it briefly around a zoom
        /// call and then lower it again.
        /// </summary>
        public bool isMouse1DownOnCanvas;
        /// <summary>
        /// True while a held Alt or Shift key stands in for the left button. Update keeps
        /// forwarding cursor motion as drags until those keys are released.
        /// </summary>
        public bool isSimulatingMouse1Down;
        /// <summary>
        /// True while a held Ctrl key stands in for the middle button. OnDrag treats it like a real
        /// middle press and routes motion to the pan path.
        /// </summary>
        public bool isSimulatingMouse3Down;
        /// <summary>
        /// True only for the duration of a call made on behalf of a modifier key or a middle-button
        /// drag. OnMouse1Down and OnMouse1Up skip their click-specific branches while it is set,
        /// and OnDragMF does not recompute isMouse3DownOnCanvas.
        /// </summary>
        public bool isCurrentInputSimulated;
        /// <summary>
        /// Only cleared in this class. OnPinch routes to the skateboard actions when it is true and
        /// the canvas flag is not.
        /// </summary>
        bool isMouse1DownOn3DView;
        bool isMouse3DownOnCanvas;
        /// <summary>
        /// Set when a canvas press hits an object whose name contains "cameracube". It blocks
        /// double-click camera moves, drag terrain edits and handle actions until the release
        /// clears it.
        /// </summary>
        bool isClickingCameraCube;
        /// <summary>
        /// Becomes true on the first drag after a camera cube press, so the release does not also
        /// fire a cube click.
        /// </summary>
        bool isDraggingCameraCube;
        /// <summary>
        /// Time.time of the last canvas press. Every canvas press updates it, simulated ones
        /// included, so it is always the reference for the next double-click test.
        /// </summary>
        public float mouseDownTime;
        bool isDoubleClick;
        /// <summary>
        /// Screen position of the last real or simulated left press. The tap and drag thresholds
        /// measure distance from this point.
        /// </summary>
        private Vector2 mouseDownLocation;
        /// <summary>
        /// Last screen position seen by a press or a drag. Update compares the live cursor with it
        /// to decide whether a simulated press has moved.
        /// </summary>
        private Vector2 lastMousePos;
        public Vector2 LastMousePosition { get { return lastMousePos; } }
        /// <summary>
        /// World hit point stored when a handle or selection press starts. For rotation, extrude,
        /// raise and unselected moves, CalculateWorldPoints builds its camera-facing plane through
        /// this point.
        /// </summary>
        public Vector3 lastMousePositionOnCanvas;
        /// <summary>
        /// True when, in AR, any current touch was over a UI object at press time. The release then
        /// skips canvas tap handling and tap selection.
        /// </summary>
        bool _mouseDownOnUI;

        /// <summary>
        /// Iso world taps are ignored until Time.time passes this value.
        /// </summary>
        public float minTimeForWorldClick;

        /// <summary>
        /// Pixel radius inside which a press still counts as a tap. It is compared squared, so the
        /// limit is 100. A move of (6, 8) has a squared length of 100, which is not less than 100,
        /// so it counts as a drag.
        /// </summary>
        private static float MAX_DRAG_THRESHOLD_FOR_TAP = 10;
        private static float MAX_TIME_FOR_TAP = 1.5f;

        public float wheelScalingFactor = 1;
        /// <summary>
        /// Passed to ShapeManager.OnPinchOccurred with each pinch. It also scales the pinch amount
        /// sent to the image editor.
        /// </summary>
        public float zoomMultiplier = 1;
        /// <summary>
        /// Converts trackpad zoom axis units into a pinch amount. A zoom axis of 0.5 becomes
        /// OnPinch(-125).
        /// </summary>
        float pinchStep = 250f;
        /// <summary>
        /// Converts trackpad scroll units into screen pixels for panning. A scroll delta of (1, 0)
        /// becomes a 40-pixel pan.
        /// </summary>
        float trackpadPanPixelsPerScrollUnit = 40f;

        public float rightStickMultiplier = 22;
        /// <summary>
        /// Update applies a non-zero value as one camera orbit step and then resets it to zero, so
        /// each value is used once.
        /// </summary>
        private Vector2 rightStickAxes = Vector2.zero;

        /// <summary>
        /// Seconds since the last press or release. Update adds Time.deltaTime each frame unless
        /// the advanced drawing module is active; presses, releases and ReleaseMouseDown reset it
        /// to zero.
        /// </summary>
        public float TimeSinceLastAction;

        // Use this for initialization

        private void Awake()
        {
            // Runs before OnEnable, so the static reference is set before any gesture event can
            // arrive.
            Instance = this;
            // One slot per KeyCode enum entry, indexed by the key's integer value in GetKeyDown
            // and GetKey.
            // (Mended: sized by the largest key value, not by the number of keys, as it is indexed by value.)
            keyStates = new KeyCodeState[(int)System.Linq.Enumerable.Max((KeyCode[])Enum.GetValues(typeof(KeyCode))) + 1];
        }

        /// <summary>
        /// Subscribes the handlers each time the component is enabled. The one exception is when
        /// there is no splash reference manager and the active scene is "Maker3DStart" or
        /// "Maker3DEditor"; then nothing is subscribed and this component receives no gesture
        /// input.
        /// </summary>
        protected void OnEnable()
        {
            if (ReferenceManagerSplash.Instance == null)
            {
                var sceneName = SceneManager.GetActiveScene().name;
                if (sceneName == "Maker3DStart" || sceneName == "Maker3DEditor")
                {
                    return;
                }
            }

            // Single-finger drags arrive as DragInfo and are unpacked into screen positions by the
            // private OnDrag overload below.
            IT_Gesture.onDraggingE += OnDrag;
            IT_Gesture.onDraggingEndE += OnDragEnd;
            IT_Gesture.onMFDraggingE += OnDragMF;
            IT_Gesture.onMFDraggingEndE += OnDragMFEnd;
            IT_Gesture.onMouse1UpE += OnMouse1Up;
            IT_Gesture.onMouse1DownE += OnMouse1Down;
            IT_Gesture.onMouse2UpE += this.OnMouse2Up;
            IT_Gesture.onMouse3UpE += OnMouse3Up;
            IT_Gesture.onMouse3DownE += OnMouse3Down;
            // Touch begin and end are mapped onto the left-button handlers with the finger id, so
            // touch and mouse share one press and release path.
            IT_Gesture.onTouchDownE += OnTouchDown;
            IT_Gesture.onTouchUpE += OnTouchUp;
            IT_Gesture.onPinchE += OnPinch;
            IT_Gesture.onRotateE += OnRotate;
        }

        /// <summary>
        /// Converts a touch start into a left press at the touch position, keeping the finger id as
        /// the pointer id.
        /// </summary>
        void OnTouchDown(Touch touch)
        {
            OnMouse1Down(touch.position, touch.fingerId);
        }

        void OnTouchUp(Touch touch)
        {
            OnMouse1Up(touch.position, touch.fingerId);
        }

        /// <summary>
        /// Mouse presses from IT_Gesture carry no id, so pointer id 0 is used.
        /// </summary>
        void OnMouse1Down(Vector2 position)
        {
            OnMouse1Down(position, 0);
        }

        void OnMouse1Up(Vector2 position)
        {
            OnMouse1Up(position, 0);
        }

        /// <summary>
        /// Public entry that wraps a raw position and delta in a DragInfo with index 1, so outside
        /// callers reach the same screen-space drag path as gestures.
        /// </summary>
        public void OnDrag(Vector2 currentPos, Vector2 delta)
        {
            DragInfo di = new DragInfo(currentPos, delta, 1);
            OnDrag(di);
        }

        void OnDrag(DragInfo dragInfo)
        {
            if (dragInfo != null)
            {
                // DragInfo carries the current position and the step delta, so the previous
                // position is pos minus delta. For pos (100, 50) and delta (4, -2), previous is
                // (96, 52). A null DragInfo is ignored.
                OnDrag(dragInfo.pos, dragInfo.pos - dragInfo.delta, dragInfo.index, dragInfo.fingerCount);
            }
        }

        public void OnDragEnd(Vector2 currentPos, Vector2 delta)
        {
            DragInfo di = new DragInfo(currentPos, delta, 1);
            OnDragEnd(di);
        }

        /// <summary>
        /// Ends a single-finger drag. It clears the drag flag, restores shape manipulation UI,
        /// resets rotation caching and the angle lock, and hides the in-scene size, rotation and
        /// displacement labels.
        /// </summary>
        void OnDragEnd(DragInfo dragInfo)
        {
            isDragStarted = false;

            // The ShapeManager-specific cleanup is skipped entirely when no ShapeManager exists.
            // PrecisionToolUIManager and ReplayManager are only reached inside this check.
            if (ShapeManager.Instance != null)
            {
                if (ShapeManager.Instance.IsFadingManipulationUI)
                {
                    ShapeManager.Instance.RecoverShapeUIs();
                }

                ShapeManager.Instance.CachedRotationDelta = 0;
                ShapeManager.Instance.StartAngleLock = false;

                if (PrecisionToolUIManager.Instance.IsRotationFloatingUIDisplaying)
                {
                    PrecisionToolUIManager.Instance.SetFloatingUI(false);
                }

                // In learn mode, a 3D highlight hidden when the drag started (DetectDragStart) is
                // shown again.
                if (ReplayManager.Instance.LearnModeInProgress() && HighlightManager.Instance != null)
                {
                    HighlightManager.Instance.ShowTemporarilyHidden3DHighlight();
                }
            }

            // Each of the Width, Height and Rotate labels is hidden only when its key exists, its
            // entry is non-null and its object is active. Missing entries are simply skipped.
            var Dim = DimensionsManager.Instance;
            if (Dim.HasDimensionUIInit)
            {
                if (Dim.InSceneUIDictionary.ContainsKey(InSceneUIType.Width) && Dim.InSceneUIDictionary[InSceneUIType.Width] != null && Dim.InSceneUIDictionary[InSceneUIType.Width].gameObject.activeSelf)
                {
                    Dim.InSceneUIDictionary[InSceneUIType.Width].gameObject.SetActive(false);
                }
                if (Dim.InSceneUIDictionary.ContainsKey(InSceneUIType.Height) && Dim.InSceneUIDictionary[InSceneUIType.Height] != null && Dim.InSceneUIDictionary[InSceneUIType.Height].gameObject.activeSelf)
                {
                    Dim.InSceneUIDictionary[InSceneUIType.Height].gameObject.SetActive(false);
                }
                if (Dim.InSceneUIDictionary.ContainsKey(InSceneUIType.Rotate) && Dim.InSceneUIDictionary[InSceneUIType.Rotate] != null && Dim.InSceneUIDictionary[InSceneUIType.Rotate].gameObject.activeSelf)
                {
                    Dim.InSceneUIDictionary[InSceneUIType.Rotate].gameObject.SetActive(false);
                }
            }

            var manager = DimensionsManager.Instance;

            // Displacement labels and helper lines are hidden only if a move type was in progress
            // and displacement UI was initialised. The move type is reset to None in every case
            // afterwards.
            if (manager.CurrentMoveType != DragMoveType.None && manager.HasDisplacementUIInit)
            {
                manager.InSceneUIDictionary[InSceneUIType.DisplacementX].childRoot.SetActive(false);
                manager.InSceneUIDictionary[InSceneUIType.DisplacementY].childRoot.SetActive(false);
                ShapeManager.Instance.HideMostLines();
            }

            DimensionsManager.Instance.CurrentMoveType = DragMoveType.None;
        }

        #region Multiple Finger

        /// <summary>
        /// Multi-finger drag: previous position is again pos minus delta before the shared pan
        /// routine runs.
        /// </summary>
        void OnDragMF(DragInfo dragInfo)
        {
            OnDragMF(dragInfo.pos, dragInfo.pos - dragInfo.delta, dragInfo.index);
        }

        /// <summary>
        /// Ending a multi-finger drag also ends any middle-button pan state, since both use
        /// isMouse3DownOnCanvas.
        /// </summary>
        void OnDragMFEnd(DragInfo dragInfo)
        {
            isMouse3DownOnCanvas = false;
            isDragMFStarted = false;
        }

        /// <summary>
        /// Unwraps the gesture into its magnitude for the float overload, which handles every zoom
        /// source.
        /// </summary>
        void OnPinch(PinchInfo pi)
        {
            OnPinch(pi.magnitude);
        }

        /// <summary>
        /// Unwraps the twist magnitude for the float overload, which turns it into a horizontal
        /// orbit.
        /// </summary>
        void OnRotate(RotateInfo ri)
        {
            OnRotate(ri.magnitude);
        }
        #endregion

        // Update is called once per frame
        protected void Update()
        {
            // While the advanced drawing module is active, all of Update is skipped, including the
            // action timer, key processing and key-state aging.
            if (DrawingManager.Instance && DrawingManager.IsAdvanceModuleActive)
            {
                return;
            }
            TimeSinceLastAction += Time.deltaTime;
            // Keyboard shortcuts run before the editor checks, so Escape, Backspace, undo and key
            // aging still happen on screens where the rest of Update returns early.
            ProcessKeys();
            // When the shape editor is absent or disabled, the frame continues only if the image
            // editor, an imported mesh or the capture panel is in use.
            if (ShapeManager.Instance == null || !ShapeManager.Instance.isEditorEnabled)
            {
                if (ImageEditor.Instance == null && MeshImporter.Instance.CurrentObject == null && !ShapeCapture.Instance.rootPanel.activeSelf)
                {
                    return;
                }
            }

            // Trackpad gestures are only read while one of the editing views is live and AR is off
            // or paused.
            if (MeshImporter.Instance.CurrentObject != null || ShapeCapture.Instance.rootPanel.activeSelf ||
                ImageEditor.Instance != null || (ReferenceManagerSplash.Instance.editorShapesCamera != null && ReferenceManagerSplash.Instance.editorShapesCamera.enabled))
            {
                if (ARManager.Instance == null || !ARManager.Instance.isAREnabled || ARManager.Instance.isPaused)
                {
                    // A visible shape explorer or level-up stinger blocks trackpad input; && binds
                    // before ||, so the stinger alone is enough.
                    if (ShapeExplorer.Instance != null && ShapeExplorer.Instance.rootObject.activeInHierarchy || LevelUpStinger.Instance.IsVisible)
                    {
                        return;
                    }

                    float zoomDelta = TrackpadGestureInput.ZoomAxis;
                    Vector2 panDelta = TrackpadGestureInput.PanScrollDelta;
                    // Zoom wins over pan when both arrive in the same frame, because pan is in the
                    // else branch.
                    if (zoomDelta != 0)
                    {
                        if (ImageEditor.Instance != null)
                        {
                            // The image editor receives the negated scaled zoom. A zoom axis of
                            // 0.2 gives OnPinch(-50).
                            OnPinch(-zoomDelta * pinchStep);
                        }
                        else if (MeshImporter.Instance.CurrentObject != null || ShapeCapture.Instance.rootPanel.activeSelf || ReferenceManagerSplash.Instance.editorShapesCamera.enabled)
                        {
                            Transform hitTransform;
                            Vector3 worldPos;
                            // In 3D views, zoom only applies with the cursor over the canvas. The
                            // canvas flag is raised around the call because OnPinch forwards to
                            // ShapeManager only when that flag is set or an importer or capture
                            // view is active. Afterwards the flag is lowered and isMFAction is
                            // cleared so the gesture does not affect the next click.
                            if (ShapeManager.Instance.IsMouseOverCanvas(Input.mousePosition, out hitTransform, out worldPos))
                            {
                                isMouse1DownOnCanvas = true;
                                OnPinch(-zoomDelta * pinchStep);
                                isMouse1DownOnCanvas = false;
                                isMFAction = false;
                            }
                        }
                    }
                    else if (panDelta != Vector2.zero)
                    {
                        if (ImageEditor.Instance != null)
                        {
                            // The image editor pans by the scroll delta converted to pixels; (0.5,
                            // -1) becomes (20, -40).
                            ImageEditor.Instance.OnBackgroundDragged(null, panDelta * trackpadPanPixelsPerScrollUnit);
                        }
                        else if (MeshImporter.Instance.CurrentObject != null || ShapeCapture.Instance.rootPanel.activeSelf || ReferenceManagerSplash.Instance.editorShapesCamera.enabled)
                        {
                            Transform hitTransform;
                            Vector3 worldPos;
                            if (ShapeManager.Instance.IsMouseOverCanvas(Input.mousePosition, out hitTransform, out worldPos))
                            {
                                // Pans the 3D camera through the multi-finger drag path, with
                                // flags saved and restored by DoTrackpadScrollPan.
                                DoTrackpadScrollPan(panDelta);
                            }
                        }
                    }
                }
            }

            // An Alt-driven zoom ends as soon as neither Alt key is held.
            if (ShapeManager.Instance != null && ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraZoom && !GetKey(KeyCode.LeftAlt) && !GetKey(KeyCode.RightAlt))
            {
                ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
            }

            // A Ctrl-driven pan ends as soon as neither Ctrl key is held.
            if (ShapeManager.Instance != null && ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraPan && !GetKey(KeyCode.LeftControl) && !GetKey(KeyCode.RightControl))
            {
                ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
            }

            // A modifier key going down starts a simulated press at the cursor. This only happens
            // when no UI text input or text panel field has focus and the cursor is over the
            // canvas.
            if (GetKeyDown(KeyCode.LeftAlt) || GetKeyDown(KeyCode.RightAlt) || GetKeyDown(KeyCode.LeftControl) || GetKeyDown(KeyCode.RightControl) || GetKeyDown(KeyCode.LeftShift) || GetKeyDown(KeyCode.RightShift))
            {
                Transform hitTransform;
                Vector3 worldPos;

                if ((UIInput.selection == null || !UIInput.selection.gameObject.activeInHierarchy) && !TextPanelState.Instance.inputField.isFocused)
                {
                    if (ShapeManager.Instance.IsMouseOverCanvas(Input.mousePosition, out hitTransform, out worldPos, false))
                    {
                        // Ctrl stands in for the middle button (pan). Alt and Shift stand in for
                        // the left button, which OnMouse1Down turns into zoom or orbit.
                        if (GetKeyDown(KeyCode.LeftControl) || GetKeyDown(KeyCode.RightControl))
                        {
                            // The simulation flags are set before the call so the handler sees the
                            // press as simulated. isCurrentInputSimulated is lowered right after,
                            // so only this one call skips click handling.
                            isSimulatingMouse3Down = true;
                            isCurrentInputSimulated = true;
                            OnMouse3Down(Input.mousePosition);
                            isCurrentInputSimulated = false;
                        }
                        else
                        {
                            isSimulatingMouse1Down = true;
                            isCurrentInputSimulated = true;
                            // Because isSimulatingMouse1Down is already true, OnMouse1Down never
                            // counts this press as a double click.
                            OnMouse1Down(Input.mousePosition);
                            isCurrentInputSimulated = false;
                        }
                    }
                }
            }
            else if (isSimulatingMouse1Down)
            {
                // The simulated left press ends only when every Alt and Shift key is up. Its
                // release is sent as a simulated up and the drag state is cleared.
                if (!GetKey(KeyCode.LeftAlt) && !GetKey(KeyCode.RightAlt) && !GetKey(KeyCode.LeftShift) && !GetKey(KeyCode.RightShift))
                {
                    isCurrentInputSimulated = true;
                    OnMouse1Up(Input.mousePosition);
                    isCurrentInputSimulated = false;

                    isDragStarted = false;
                    isSimulatingMouse1Down = false;
                }
                else
                {
                    // While the keys stay held, cursor motion above 0.1 squared pixels (about 0.32
                    // px), or any motion once a drag has begun, is forwarded as a drag from
                    // lastMousePos. OnDrag then updates lastMousePos.
                    if (isDragStarted || (Input.mousePosition - (Vector3) lastMousePos).sqrMagnitude > 0.1f)
                    {
                        isCurrentInputSimulated = true;
                        // Pointer id 1 and finger count 0 are passed; the finger count does not
                        // trigger the multi-finger route here.
                        OnDrag(Input.mousePosition, lastMousePos, 1, 0);
                        isCurrentInputSimulated = false;
                    }
                }
            }
            else if (isSimulatingMouse3Down)
            {
                // The simulated middle press ends when both Ctrl keys are up, which also clears
                // the pan drag state.
                if (!GetKey(KeyCode.LeftControl) && !GetKey(KeyCode.RightControl))
                {
                    isCurrentInputSimulated = true;
                    OnMouse3Up(Input.mousePosition);
                    isCurrentInputSimulated = false;

                    isDragStarted = false;
                    isSimulatingMouse3Down = false;
                }
                else
                {
                    if (isDragStarted || (Input.mousePosition - (Vector3) lastMousePos).sqrMagnitude > 0.1f)
                    {
                        isCurrentInputSimulated = true;
                        // OnDrag sees isSimulatingMouse3Down and sends this motion to OnDragMF, so
                        // a held Ctrl plus cursor motion pans the camera.
                        OnDrag(Input.mousePosition, lastMousePos, 1, 0);
                        isCurrentInputSimulated = false;
                    }
                }
            }

            // A pending right-stick value is applied as a single orbit step and cleared, so it
            // does not repeat on the next frame.
            if (rightStickAxes != Vector2.zero)
            {
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().DoOrbit(rightStickAxes);
                rightStickAxes = Vector2.zero;
            }
        }

        /// <summary>
        /// True if Unity reports a newly pressed physical key or any virtual entry is in the down
        /// state. The virtual scan covers the whole array on each call.
        /// </summary>
        bool AnyKeyDown()
        {
            if (Input.anyKeyDown)
            {
                return true;
            }

            for (int i = 0; i < keyStates.Length; i++)
            {
                if (keyStates[i] == KeyCodeState.down)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A virtual entry only reads as a press during the ProcessKeys pass in which it is down,
        /// because ProgressKeyStates turns down into held at the end of that pass.
        /// </summary>
        public bool GetKeyDown(KeyCode keyCode)
        {
            if (Input.GetKeyDown(keyCode) || keyStates[(int) keyCode] == KeyCodeState.down)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the held state counts for virtual keys. On the pass a virtual key goes down, GetKey
        /// is false while GetKeyDown is true; from the next pass on the reverse holds.
        /// </summary>
        bool GetKey(KeyCode keyCode)
        {
            if (Input.GetKey(keyCode) || keyStates[(int) keyCode] == KeyCodeState.held)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True for either the down or the held state, physical or virtual, so unlike GetKey it
        /// also covers the first pass.
        /// </summary>
        bool GetKeyPressed(KeyCode keyCode)
        {
            if (Input.GetKeyDown(keyCode) || keyStates[(int) keyCode] == KeyCodeState.down)
            {
                return true;
            }

            if (Input.GetKey(keyCode) || keyStates[(int) keyCode] == KeyCodeState.held)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps WASD onto x and z with y always 0. A beats D and W beats S when both are pressed:
        /// A+D gives x = -1, and W alone gives (0, 0, 1).
        /// </summary>
        public Vector3 GetVirtualAxisInput()
        {
            return new Vector3(GetKeyPressed(KeyCode.A) ? -1 : GetKeyPressed(KeyCode.D) ? 1 : 0, 0, GetKeyPressed(KeyCode.W) ? 1 : GetKeyPressed(KeyCode.S) ? -1 : 0);
        }

        public void ProcessKeys()
        {
            // Shortcuts are only processed outside gameplay and without the image editor. In every
            // other case, only the key aging at the end runs.
            if (GameMaker.Instance.gameState != GameState.Playing && ImageEditor.Instance == null)
            {
                // Editor branch: active only when the shape editor is enabled and no boolean
                // modifier mode is open. Otherwise the menu branch further down handles Escape,
                // Backspace and Delete.
                if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.booleanMode == ModifierType.None)
                {
                    // The multi-touch tracker is reset once every finger has left the screen.
                    if (Input.touchCount == 0)
                    {
                        multipleTouchSinceTouchStarted = false;
                    }

                    // The editing shortcuts below run only when the importer panel, the shape
                    // explorer and any popup tutorial are all hidden, and no replay is being
                    // shown.
                    if (MeshImporter.Instance == null || !MeshImporter.Instance.panel.activeInHierarchy)
                    {
                        if (ShapeExplorer.Instance == null || !ShapeExplorer.Instance.rootObject.activeInHierarchy)
                        {
                            if (!PopupTutorials.Instance.PopupTutorialActive)
                            {
                                if (DesignManager.Instance == null || DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.showReplay)
                                {
                                    // Undo fires on the frame the second of the two keys goes
                                    // down, whichever was pressed first. Only LeftControl is
                                    // tested.
                                    if ((GetKeyDown(KeyCode.LeftControl) && GetKey(KeyCode.Z)) || (GetKey(KeyCode.LeftControl) && GetKeyDown(KeyCode.Z)))
                                    {
                                        // Voxel designs keep their undo history in the terrain
                                        // modifier; every other design type uses ShapeManager's
                                        // history.
                                        if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                                        {
                                            World.Instance.modifyTerrain.Undo();
                                        }
                                        else
                                        {
                                            ShapeManager.Instance.Undo();
                                        }

                                    }

                                    // Redo mirrors undo with LeftControl and Y, including the same
                                    // voxel split.
                                    if ((GetKeyDown(KeyCode.LeftControl) && GetKey(KeyCode.Y)) || (GetKey(KeyCode.LeftControl) && GetKeyDown(KeyCode.Y)))
                                    {
                                        if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                                        {
                                            World.Instance.modifyTerrain.Redo();
                                        }
                                        else
                                        {
                                            ShapeManager.Instance.Redo();
                                        }
                                    }

                                    if (((UIInput.selection == null || !UIInput.selection.gameObject.activeInHierarchy) && !TextPanelState.Instance.inputField.isFocused))
                                    {
                                        // Ctrl+A selects every group. With LeftShift also held, it
                                        // deselects every group instead.
                                        if (GetKey(KeyCode.LeftControl) && GetKeyDown(KeyCode.A))
                                        {
                                            if (!GetKey(KeyCode.LeftShift)) DesignManager.Instance.GroupSelectAll();
                                            else DesignManager.Instance.GroupDeselectAll();
                                        }
                                    }

                                    // Delete removes the selection only when no EventSystem object
                                    // is selected, no text field has focus and the design is not a
                                    // match replay.
                                    if (EventSystem.current.currentSelectedGameObject == null)
                                    {
                                        if (((UIInput.selection == null || !UIInput.selection.gameObject.activeInHierarchy) && !TextPanelState.Instance.inputField.isFocused))
                                        {
                                            if (DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.matchReplay && GetKeyDown(KeyCode.Delete))
                                            {
                                                ShapeManager.Instance.DeleteShape(true, false, true);
                                            }
                                        }
                                    }

                                    if (((UIInput.selection == null || !UIInput.selection.gameObject.activeInHierarchy) && !TextPanelState.Instance.inputField.isFocused))
                                    {
                                        if (EventSystem.current.currentSelectedGameObject == null)
                                        {
                                            // Arrow keys nudge the selection. An undo entry of
                                            // movement type is recorded first, so the nudge can be
                                            // undone as one step.
                                            if (GetKeyDown(KeyCode.RightArrow) || GetKeyDown(KeyCode.LeftArrow) || GetKeyDown(KeyCode.UpArrow) || GetKeyDown(KeyCode.DownArrow))
                                            {
                                                ShapeManager.Instance.AddSelectedAndChildrenToUndo(UndoRedoType.MovementUndo);

                                                var cameraRotation = ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation;
                                                var direction = Vector3.zero;

                                                // If several arrows go down on the same frame, later
                                                // checks overwrite earlier ones: Down beats Up,
                                                // which beats Right, which beats Left. In camera
                                                // space Left is +x, Right is -x, Up is -y and Down
                                                // is +y.
                                                if (GetKeyDown(KeyCode.LeftArrow))
                                                {
                                                    direction = new Vector3(ShapeManager.Instance.shapeArrowMoveAmount, 0, 0);
                                                }
                                                if (GetKeyDown(KeyCode.RightArrow))
                                                {
                                                    direction = new Vector3(-ShapeManager.Instance.shapeArrowMoveAmount, 0, 0);
                                                }
                                                if (GetKeyDown(KeyCode.UpArrow))
                                                {
                                                    direction = new Vector3(0, -ShapeManager.Instance.shapeArrowMoveAmount, 0);
                                                }
                                                if (GetKeyDown(KeyCode.DownArrow))
                                                {
                                                    direction = new Vector3(0, ShapeManager.Instance.shapeArrowMoveAmount, 0);
                                                }

                                                // Rotates the camera-space step into world space.
                                                // The loops below then keep only the dominant world
                                                // axis, so a nudge always follows one world axis.
                                                var rotatedMove = cameraRotation * direction;
                                                var maxIndex = 0;

                                                for (var i = 0; i < 3; i++)
                                                {
                                                    // An index wins only if its magnitude is strictly
                                                    // greater than both others, so ties leave index 0
                                                    // (x). For (0.3, -0.9, 0.1), y wins and the step
                                                    // becomes (0, -0.9, 0).
                                                    if (Mathf.Abs(rotatedMove[i]) > Mathf.Abs(rotatedMove[(i + 1) % 3]) && Mathf.Abs(rotatedMove[i]) > Mathf.Abs(rotatedMove[(i + 2) % 3]))
                                                    {
                                                        maxIndex = i;
                                                    }
                                                }

                                                for (var i = 0; i < 3; i++)
                                                {
                                                    if (i != maxIndex)
                                                    {
                                                        rotatedMove[i] = 0;
                                                    }
                                                }

                                                // After normalisation the example becomes (0, -1,
                                                // 0), a unit step along a single world axis, passed
                                                // to MoveShape with Vector3.zero as the first
                                                // argument.
                                                rotatedMove.Normalize();

                                                ShapeManager.Instance.MoveShape(Vector3.zero, rotatedMove);
                                                // In a match replay, the nudge is also reported to
                                                // the replay manager as an editor action.
                                                if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
                                                {
                                                    ReplayManager.Instance.ActionMade(true, UndoRedoType.EditorActionUndo);
                                                }
                                            }
                                        }
                                    }

                                    if (((UIInput.selection == null || !UIInput.selection.gameObject.activeInHierarchy) && !TextPanelState.Instance.inputField.isFocused))
                                    {
                                        // Escape is handled in priority order: planet screen, open
                                        // popup, file browser, then the generic back action.
                                        if (GetKeyDown(KeyCode.Escape))
                                        {
                                            if (PlanetManager.Instance != null && PlanetManager.Instance.planetRoot.activeSelf)
                                            {
                                                // On the planet screen, keys are aged before the
                                                // early return, so a virtual down state does not
                                                // fire again on the next pass.
                                                ProgressKeyStates();
                                                return;
                                            }

                                            if (PopupManager.Instance.CurrentPopup != null || PopupManager.Instance.currentTextPopup != null)
                                            {
                                                // Unity's object truth test decides which popup
                                                // closes. A regular popup closes first; the text
                                                // popup only closes when there is no regular popup.
                                                if (PopupManager.Instance.CurrentPopup)
                                                {
                                                    Destroy(PopupManager.Instance.CurrentPopup.gameObject);
                                                }
                                                else
                                                {
                                                    Destroy(PopupManager.Instance.currentTextPopup.gameObject);
                                                }
                                            }
                                            else if (MakerAssets.Instance.fileBrowserShowing)
                                            {
                                                MakerAssets.Instance.HideFileInput();
                                            }
                                            else
                                            {
                                                // Before going back, a pending countdown object is
                                                // destroyed if one exists.
                                                if (ReferenceManagerStart.Instance.toonCountdownObject != null)
                                                {
                                                    Destroy(ReferenceManagerStart.Instance.toonCountdownObject);
                                                }

                                                LoginManager.Instance.OnBackButtonClicked();
                                            }
                                        }
                                    }

                                    // Backspace acts as back only with nothing selected in the
                                    // EventSystem, no active UI input, no focused text panel field
                                    // and no design save in progress on leaving the editor.
                                    if (((EventSystem.current.currentSelectedGameObject == null && (UIInput.selection == null || !UIInput.selection.gameObject.activeInHierarchy)) && !DesignManager.Instance.savingDesignInLeaveEditor && !TextPanelState.Instance.inputField.isFocused && GetKeyDown(KeyCode.Backspace)))
                                    {
                                        if (PlanetManager.Instance != null && PlanetManager.Instance.planetRoot.activeSelf)
                                        {
                                            ProgressKeyStates();
                                            return;
                                        }

                                        LoginManager.Instance.OnBackButtonClicked();
                                    }
                                }
                            }
                        }
                    }

                    // These checks run even when the nested guards above failed. Escape leaves the
                    // shape explorer; during a shown replay, Space toggles playback unless a UI
                    // input is active.
                    if (ShapeExplorer.Instance != null && ShapeExplorer.Instance.rootObject.activeInHierarchy)
                    {
                        if (GetKeyDown(KeyCode.Escape))
                        {
                            LoginManager.Instance.OnBackButtonClicked();
                        }
                    }
                    else if (DesignManager.Instance != null && DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay)
                    {
                        if (GetKeyDown(KeyCode.Space))
                        {
                            if ((UIInput.selection == null || !UIInput.selection.gameObject.activeInHierarchy))
                            {
                                ReplayManager.Instance.ReplayerGrabberManager.ToggleReplay();
                            }
                        }
                    }
                }
                else if (ShapeManager.Instance == null || ShapeManager.Instance.booleanMode == ModifierType.None)
                {
                    // Menu branch: Escape always counts as back, but Backspace only does when no
                    // UI text input is active.
                    if (LoginManager.Instance != null)
                    {
                        if (GetKeyDown(KeyCode.Escape) || (GetKeyDown(KeyCode.Backspace) && (UIInput.selection == null || !UIInput.selection.gameObject.activeInHierarchy)))
                        {
                            if (PopupManager.Instance.CurrentPopup != null || PopupManager.Instance.currentTextPopup != null)
                            {
                                if (PopupManager.Instance.CurrentPopup)
                                {
                                    Destroy(PopupManager.Instance.CurrentPopup.gameObject);
                                }
                                else
                                {
                                    Destroy(PopupManager.Instance.currentTextPopup.gameObject);
                                    // When the text popup closes, the user popup it covered has
                                    // its panel and buttons shown again.
                                    if (PopupManager.Instance.currentUserPopup != null)
                                    {
                                        PopupManager.Instance.currentUserPopup.isoPanel.SetActive(true);
                                        PopupManager.Instance.currentUserPopup.buttonRoot.SetActive(true);
                                    }
                                }
                            }
                            else
                            {
                                LoginManager.Instance.OnBackButtonClicked();
                            }
                        }
                    }

                    // Delete removes the selected gallery design when the gallery item root is
                    // active and no UI input has focus.
                    if (SelectedGalleryItem.Instance != null && DesignManager.Instance.selectedGalleryItemRoot.activeInHierarchy && !UICamera.inputHasFocus &&
                        GetKeyDown(KeyCode.Delete))
                    {
                        DesignManager.Instance.DeleteDesignByUserRequest();
                    }
                }
            }
            // Aging runs once per ProcessKeys call, so each virtual down state lasts one pass.
            ProgressKeyStates();
        }

        /// <summary>
        /// Moves virtual keys one step on: down becomes held and up becomes off, while held and off
        /// stay as they are. A key set to down reads as GetKeyDown for one pass, then as GetKey
        /// until something else sets it to up or off.
        /// </summary>
        void ProgressKeyStates()
        {
            for (int i = 0; i < keyStates.Length; i++)
            {
                if (keyStates[i] == KeyCodeState.down)
                {
                    keyStates[i] = KeyCodeState.held;
                }
                else if (keyStates[i] == KeyCodeState.up)
                {
                    keyStates[i] = KeyCodeState.off;
                }
            }
        }

        /// <summary>
        /// True only during the "Bug catcher" popup tutorial at steps 3, 4 or 5; the tests are &gt;
        /// 2 and &lt; 6.
        /// </summary>
        private bool LightningLocked()
        {
            return PopupTutorials.Instance != null && PopupTutorials.Instance.PopupTutorialActive && PopupTutorials.Instance.ActiveTutorialName == "Bug catcher" && PopupTutorials.Instance.ActiveTutorialStep > 2 && PopupTutorials.Instance.ActiveTutorialStep < 6;
        }

        public void OnMouse1Down(Vector2 position, int id)
        {
            // The position, the down flag and the timer are updated before any early return, so
            // even a blocked press refreshes them.
            lastMousePos = position;
            isMouse1Down = true;
            TimeSinceLastAction = 0;

            // While a learn-mode comment is visible, the press does nothing more.
            if (ReplayManager.Instance && ReplayManager.Instance.LearnCommentVisible)
            {
                return;
            }

            // Origin for the tap and drag thresholds used by OnDrag, DetectDragStart and the
            // release.
            mouseDownLocation = position;

            if (ShapeManager.Instance != null)
            {
                // Every press starts with no action; the branches below pick one from what was
                // hit.
                ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
            }

            Transform hitTransform = null;
            Vector3 worldPos = Vector3.zero;

            _mouseDownOnUI = false;

            // Canvas path: used when the editor camera is enabled, an imported mesh or the capture
            // panel is active, or the level-up stinger is showing. Any press in this path that
            // hits the canvas returns before the iso world code.
            if (ReferenceManagerSplash.Instance.editorShapesCamera.enabled ||
                MeshImporter.Instance.CurrentObject != null || ShapeCapture.Instance.rootPanel.activeInHierarchy || LevelUpStinger.Instance.IsVisible)
            {
                if (ShapeManager.Instance.IsMouseOverCanvas(position, out hitTransform, out worldPos))
                {
                    // In AR, if any current touch is over a UI object, the press is marked as a UI
                    // press so the release will not select through the UI.
                    if (ARManager.Instance != null && ARManager.Instance.isAREnabled)
                    {
                        foreach (Touch touch in Input.touches)
                        {
                            var fingerId = touch.fingerId;
                            if (EventSystem.current.IsPointerOverGameObject(fingerId))
                            {
                                _mouseDownOnUI = true;
                                break;
                            }
                        }
                    }

                    // While an AR plane is being chosen, a tap that hits the Shapes layer
                    // repositions the AR content along the ray and ends the press, as long as the
                    // importer panel is hidden.
                    if (ARManager.Instance != null && ARManager.Instance.isAREnabled && ARManager.Instance.arState == ARManager.ARState.ChoosingPlane && !EventSystem.current.IsPointerOverGameObject())
                    {
                        if (UIInput.selection == null || !UIInput.selection.gameObject.activeInHierarchy)
                        {
                            if (!_mouseDownOnUI)
                            {
                                // Builds a single-bit layer mask from the layer index.
                                var layer = 1 << UnityEngine.LayerMask.NameToLayer(("Shapes"));
                                var ray = ARManager.Instance.arCamera.ScreenPointToRay(position);
                                RaycastHit hit;
                                if (Physics.Raycast(ray, out hit, Mathf.Infinity, layer))
                                {
                                    if (!MeshImporter.Instance.panel.activeInHierarchy)
                                    {
                                        ARManager.Instance.PositionOnRay(ray);
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    bool isMultipleTouch = Input.touchCount > 1;
                    // Remembered until ProcessKeys sees zero touches.
                    multipleTouchSinceTouchStarted |= isMultipleTouch;

                    float time = Time.time;
                    // A double click needs a gap of at most 0.25 seconds since the previous canvas
                    // press, and a simulated press is never one. mouseDownTime is updated on every
                    // canvas press, so a third quick press counts as another double click.
                    isDoubleClick = !isSimulatingMouse1Down && ((time - mouseDownTime) <= mouseDoubleClickThreshold);
                    mouseDownTime = time;

                    // The camera cube flag stays set until the release clears it.
                    if (hitTransform != null && hitTransform.name.Contains("cameracube"))
                    {
                        isClickingCameraCube = true;
                    }

                    // Double-click branch for single-touch presses. It always ends by clearing
                    // isDoubleClick and returning, so handle selection below is skipped.
                    if (!isMultipleTouch && isDoubleClick)
                    {
                        // No double-click action while precise move UI, snapping, a camera move to
                        // a note or AR is active.
                        if (ShapeManager.Instance.IsPreciseMoveUIOn || ShapeManager.Instance.SnappingActive || AnnotationsManager.Instance.isMovingCameraToNote || (ARManager.Instance != null && ARManager.Instance.isAREnabled))
                        {
                            return;
                        }

                        // For non-voxel designs, double-clicking a shape centres the camera on it.
                        // Unless boolean mode is open, that shape alone is then selected.
                        if (ShapeManager.Instance.GetDesign() == null || ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
                        {
                            GameObject hitShape = ShapeManager.Instance.FindMouseHoveredShape(position);
                            if (hitShape != null)
                            {
                                // A tutorial can block zooming to a shape. If its current step
                                // advances on a ZoomToShape action, the double click advances it.
                                if (PopupTutorials.Instance.ActiveTutorial != null)
                                {
                                    if (PopupTutorials.Instance.ActiveTutorial.lockZoomToShape)
                                    {
                                        return;
                                    }

                                    var popupComponent =
                                        PopupTutorials.Instance.ActiveTutorial
                                            .steps[PopupTutorials.Instance.ActiveTutorialStep].panel
                                            .GetComponent<AdvanceTutorialOnAction>();
                                    if (popupComponent != null &&
                                        popupComponent.action == AdvanceTutorialOnAction.ActionType.ZoomToShape)
                                    {
                                        PopupTutorials.Instance.NextPressed(false);
                                    }
                                }

                                ShapeManager.Instance.CentreCameraOnShape(hitShape);

                                if (!ShapeManager.Instance.IsSpecialModeOpen(SpecialModeUIType.Boolean))
                                {
                                    ShapeManager.Instance.DeselectAllShapes();
                                    ShapeManager.Instance.SelectShapeAtPosition(position);
                                }
                            }
                            else
                            {
                                if (hitTransform)
                                {
                                    // Double-clicking either rotate icon resets the 3D rotation of
                                    // the first selected shape in non-voxel designs.
                                    if (hitTransform.name == "RotateIcon" || hitTransform.name == "Rotate3DIcon")
                                    {
                                        if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
                                        {
                                            ShapeManager.Instance.Reset3DRotation(ShapeManager.Instance.selectedShapes[0]);
                                            return;
                                        }
                                    }
                                }

                                // Double-clicking the scale icon flips proportional scaling.
                                if (hitTransform && hitTransform.name == "ScaleIcon" && ShapeManager.Instance.GetDesign() != null)
                                {
                                    ShapeManager.Instance.SetScaleMode(!ShapeManager.Instance.GetOptionScaleProportional());
                                    return;
                                }

                                // Double-clicking empty space resets the view, unless grouping or
                                // snapping is active. A shown replay also stops its constant
                                // rotation, and a match replay returns to the author's view
                                // instead of zooming.
                                if (ShapeManager.Instance.GetDesign() != null && !ShapeManager.Instance.groupingActive && !ShapeManager.Instance.SnappingActive)
                                {
                                    if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay)
                                    {
                                        ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().ResetConstantRotation();
                                    }

                                    if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
                                    {
                                        ReplayManager.Instance.SetCameraToAuthorView();
                                    }
                                    else
                                    {
                                        var shouldZoom = true;

                                        // A tutorial with lockResetCamera keeps the camera where
                                        // it is. The canvas flag is still raised and lowered
                                        // around this spot.
                                        if (PopupTutorials.Instance.ActiveTutorial != null && PopupTutorials.Instance.ActiveTutorial.lockResetCamera)
                                        {
                                            shouldZoom = false;
                                        }

                                        isMouse1DownOnCanvas = true;
                                        if (shouldZoom)
                                        {
                                            ShapeManager.Instance.ZoomEvent();
                                        }

                                        isMouse1DownOnCanvas = false;
                                    }

                                    isMFAction = false;
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
                                }
                            }
                        }
                        else if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                        {
                            // Don't position the camera on voxel edits during the maze game.
                            var mazeGameActive = GameMaker.Instance.gameState == GameState.Playing && GameMaker.Instance.ActiveGame is MazeMaker;
                            // Voxel double clicks move the camera only when the camera cube was
                            // not clicked, and never during tutorial games.
                            if (!isClickingCameraCube && !mazeGameActive)
                            {
                                if (!GameMaker.Instance.ActiveGame || !GameMaker.Instance.ActiveGame.tutorial)
                                {
                                    // With the selectable camera chosen, or during play, the
                                    // double click reselects what is under the cursor and frames
                                    // it.
                                    if (ReferenceManagerStart.Instance.selectableCamera.isSelected || GameMaker.Instance.gameState == GameState.Playing)
                                    {
                                        World.Instance.modifyTerrain.ClearSelection();
                                        World.Instance.modifyTerrain.MouseActivity(position, false, true, false, position);
                                        if (World.Instance.modifyTerrain._selectedPoints.Count > 0)
                                        {
                                            // The selection's bounding box is built from the
                                            // minimum and maximum voxel world positions. Voxels at
                                            // (0,0,0) and (2,4,4) give centre (1,2,2) and a
                                            // diagonal of length 6, which is passed as the framing
                                            // size.
                                            Vector3 minPos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                                            Vector3 maxPos = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                                            foreach (PicaVoxel.PicaVoxelPoint point in World.Instance.modifyTerrain._selectedPoints)
                                            {
                                                Vector3 w = World.Instance.modifyTerrain.voxelObject.GetVoxelWorldPosition(point.X, point.Y, point.Z);
                                                for (int i = 0; i < 3; i++)
                                                {
                                                    if (minPos[i] > w[i])
                                                    {
                                                        minPos[i] = w[i];
                                                    }

                                                    if (maxPos[i] < w[i])
                                                    {
                                                        maxPos[i] = w[i];
                                                    }
                                                }
                                            }

                                            var orbit = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
                                            Vector3 targetPos = (maxPos + minPos) / 2;
                                            Vector3 diameter = maxPos - minPos;
                                            orbit.SetTargetPosition(targetPos, diameter.magnitude, ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<TweenTransform>());
                                        }
                                        else if (!GameMaker.Instance || !GameMaker.Instance.ActiveGame || !GameMaker.Instance.ActiveGame.cameraLocked)
                                        {
                                            // With nothing selected, the view resets unless the
                                            // active game locks the camera.
                                            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().ResetView(ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<TweenTransform>());
                                        }
                                    }
                                    else if (!World.Instance.modifyTerrain.IsMouseClickOnBox(position))
                                    {
                                        // In edit mode, a double click outside the selection box
                                        // resets the view.
                                        ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().ResetView(ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<TweenTransform>());
                                    }
                                }
                            }
                        }

                        isDoubleClick = false;
                        return;
                    }

                    // While the level-up stinger shows, every canvas press is consumed; only a hit
                    // on "exit_button" does anything, and it closes the stinger.
                    if (LevelUpStinger.Instance.IsVisible)
                    {
                        if (hitTransform && hitTransform.name == "exit_button")
                        {
                            LevelUpStinger.Instance.Close(false);
                        }
                        return;
                    }

                    // Real presses in the importer or capture view only choose an axis rotation or
                    // an orbit. Every path here returns, so shape handles are never reached in
                    // those views.
                    if (!isCurrentInputSimulated)
                    {
                        if (MeshImporter.Instance.CurrentObject != null || ShapeCapture.Instance.rootPanel.activeInHierarchy)
                        {
                            if (hitTransform)
                            {
                                if (hitTransform.name.Contains("rotate_"))
                                {
                                    if (hitTransform && hitTransform.name == "rotate_x")
                                    {
                                        ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate3Dx;
                                    }
                                    else if (hitTransform && hitTransform.name == "rotate_y")
                                    {
                                        ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate3Dy;
                                    }
                                    else if (hitTransform && hitTransform.name == "rotate_z")
                                    {
                                        ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate3Dz;
                                    }

                                    // The hit point anchors the camera-facing plane that
                                    // CalculateWorldPoints uses for axis rotations.
                                    lastMousePositionOnCanvas = worldPos;
                                    isMFAction = false;
                                    return;
                                }

                                if (ARManager.Instance == null || !ARManager.Instance.isAREnabled || ARManager.Instance.isPaused)
                                {
                                    // Background, base, the imported mesh layer or any hit while
                                    // the capture panel is active starts an orbit, unless the
                                    // object UICamera reports as hovered is on the UI layer.
                                    if ((hitTransform.name.Contains("background") || hitTransform.name.Contains("base")
                                        || (hitTransform.gameObject.layer == LayerMask.NameToLayer("ImportedMesh"))
                                        || ShapeCapture.Instance.rootPanel.activeSelf
                                        || (ShapeCapture.Instance.rootPanel.activeSelf && hitTransform.name == "Hitbox")))
                                    {
                                        if (UICamera.hoveredObject.layer == LayerMask.NameToLayer("UI"))
                                        {
                                            isMFAction = false;
                                            return;
                                        }

                                        ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.CameraOrbit;
                                        isMFAction = false;
                                        return;
                                    }
                                }
                                
                                // Anything else in these views clears the canvas flags, so the
                                // release does not treat it as a canvas tap.
                                isMouse1DownOnCanvas = false;
                                isMouse1DownOn3DView = false;
                                isMFAction = false;
                                return;
                            }

                            isMouse1DownOnCanvas = false;
                            isMouse1DownOn3DView = false;
                            isMFAction = false;
                            return;
                        }
                    }

                    if (!isCurrentInputSimulated)
                    {
                        // While the reward panel is open, presses are consumed and only a hit
                        // whose name contains "reward" is acted on.
                        if (CompleteStepsHandler.Instance != null && CompleteStepsHandler.Instance.standardRewardPanel.activeInHierarchy)
                        {
                            if (hitTransform && hitTransform.name.Contains("reward"))
                            {
                                ChallengeManager.Instance.RewardClicked();
                            }

                            isMFAction = false;
                            return;
                        }
                    }

                    isMouse1DownOn3DView = false;
                    // Boolean mode or simulated input set this flag. When it is true, every handle
                    // branch below is skipped and only the generic fallback after the chain can
                    // assign an action.
                    var precisionModeIsOpen = ShapeManager.Instance.booleanMode != ModifierType.None || isCurrentInputSimulated;
                    // In the shape editor or on the camera cube, the press ends here without
                    // choosing an action.
                    if (ShapeEditor.IsShapeEditorEnabled || isClickingCameraCube)
                    {
                        isMFAction = false;
                        return;
                    }

                    isMouse1DownOnCanvas = true;

                    // Picks the action from the hit handle's name. The first matching branch in
                    // the chain wins, so names that match several tests are decided by order.
                    if (!precisionModeIsOpen && hitTransform && hitTransform.name.Contains("RotateIcon"))
                    {
                        ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate;
                    }
                    else if (!precisionModeIsOpen && hitTransform && hitTransform.name == "Base" && HeroEditor.Instance != null && HeroEditor.Instance._painting)
                    {
                        ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Painting;
                    }
                    else
                    {
                        // Scale handles. SwitchButton only marks a UI action; the icon and the
                        // four precise arrows start Scale.
                        if (!precisionModeIsOpen && hitTransform && (hitTransform.name == "ScaleIcon" || hitTransform.name == "SwitchButton"
                            || hitTransform.name == "PreciseScaleTopArrow" || hitTransform.name == "PreciseScaleDownArrow"
                            || hitTransform.name == "PreciseScaleLeftArrow" || hitTransform.name == "PreciseScaleRightArrow"))
                        {
                            if (hitTransform.name == "SwitchButton")
                            {
                                ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
                                ShapeManager.Instance.uiActionMade = true;
                            }
                            else ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Scale;

                            // A precise arrow caches the selection's starting size along the world
                            // axis its control vector uses: up for top/down arrows, right for
                            // left/right arrows. For example, an up vector of (0, 0, 1) caches
                            // size.z.
                            switch (hitTransform.name)
                            {
                                case "PreciseScaleTopArrow" :
                                case "PreciseScaleDownArrow" :
                                {
                                    if (ShapeManager.Instance.selectionControlsUpNormalised.y != 0)
                                    {
                                        ShapeManager.Instance.CachedOriginScaleValue = ShapeManager.Instance.currentSelectionBounds.size.y;
                                    }
                                    else if (ShapeManager.Instance.selectionControlsUpNormalised.x != 0)
                                    {
                                        ShapeManager.Instance.CachedOriginScaleValue = ShapeManager.Instance.currentSelectionBounds.size.x;
                                    }
                                    else
                                    {
                                        ShapeManager.Instance.CachedOriginScaleValue = ShapeManager.Instance.currentSelectionBounds.size.z;
                                    }
                                    
                                    if (hitTransform.name == "PreciseScaleTopArrow")
                                    {
                                        // DragStepMoveType tells DoDragAction to resize in steps
                                        // along this arrow instead of freely.
                                        DimensionsManager.Instance.DragStepMoveType = MoveDirectionType.Up;
                                    }
                                    else if (hitTransform.name == "PreciseScaleDownArrow")
                                    {
                                        DimensionsManager.Instance.DragStepMoveType = MoveDirectionType.Down;
                                    }
                                    
                                    break;
                                }

                                case "PreciseScaleLeftArrow" :
                                case "PreciseScaleRightArrow" :
                                {
                                    if (ShapeManager.Instance.selectionControlsRightNormalised.x != 0)
                                    {
                                        ShapeManager.Instance.CachedOriginScaleValue = ShapeManager.Instance.currentSelectionBounds.size.x;
                                    }
                                    else if (ShapeManager.Instance.selectionControlsRightNormalised.y != 0)
                                    {
                                        ShapeManager.Instance.CachedOriginScaleValue = ShapeManager.Instance.currentSelectionBounds.size.y;
                                    }
                                    else
                                    {
                                        ShapeManager.Instance.CachedOriginScaleValue = ShapeManager.Instance.currentSelectionBounds.size.z;
                                    }

                                    if (hitTransform.name == "PreciseScaleLeftArrow")
                                    {
                                        DimensionsManager.Instance.DragStepMoveType = MoveDirectionType.Left;
                                    }
                                    else if (hitTransform.name == "PreciseScaleRightArrow")
                                    {
                                        DimensionsManager.Instance.DragStepMoveType = MoveDirectionType.Right;
                                    }
                                    
                                    break;
                                }
                            }
                        }
                        else if (!precisionModeIsOpen && hitTransform && (hitTransform.name == "MoveIcon" || hitTransform.name == "PreciseMoveTopArrow"
                                                                          || hitTransform.name == "PreciseMoveDownArrow"
                                                                          || hitTransform.name == "PreciseMoveLeftArrow" || hitTransform.name == "PreciseMoveRightArrow"))
                        {
                            var design = ShapeManager.Instance.GetDesign();
                            // Move handles apply only to Shaper designs or design types whose
                            // integer value is 100 or more. Other design types leave the action at
                            // None.
                            if (design != null && (design.designType == EnuDesignType.Shaper || (int) design.designType >= 100))
                            {
                                ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Move;
                                switch (hitTransform.name)
                                {
                                    case "MoveIcon" :
                                        // MoveIcon moves on a plane, with an axis locked on the
                                        // first drag. Each arrow instead moves in steps along its
                                        // own direction.
                                        DimensionsManager.Instance.IsMovingOnPlane = true;
                                        break;
                                    case "PreciseMoveTopArrow" :
                                        DimensionsManager.Instance.DragStepMoveType = MoveDirectionType.Up;
                                        break;
                                    case "PreciseMoveDownArrow" :
                                        DimensionsManager.Instance.DragStepMoveType = MoveDirectionType.Down;
                                        break;
                                    case "PreciseMoveLeftArrow" :
                                        DimensionsManager.Instance.DragStepMoveType = MoveDirectionType.Left;
                                        break;
                                    case "PreciseMoveRightArrow" :
                                        DimensionsManager.Instance.DragStepMoveType = MoveDirectionType.Right;
                                        break;
                                }
                            }
                        }
                        else if (!precisionModeIsOpen && hitTransform && hitTransform.name == "ShearIcon")
                        {
                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Shear;
                        }
                        else if (!precisionModeIsOpen && hitTransform && hitTransform.name == "ExtrudeIcon")
                        {
                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Extrude;
                        }
                        else if (!precisionModeIsOpen && hitTransform && hitTransform.name == "RaiseIcon")
                        {
                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Raise;
                        }
                        else if (!precisionModeIsOpen && hitTransform && hitTransform.name == "Rotate3DIcon")
                        {
                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate3D;
                        }
                        else if (!precisionModeIsOpen && hitTransform && hitTransform.name == "rotate_x")
                        {
                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate3Dx;
                            lastMousePositionOnCanvas = worldPos;
                            // In shaper editors, the rotation handler also highlights the chosen
                            // axis.
                            if (DesignInfo.IsShaperEditor(ShapeManager.Instance.GetDesign().designType))
                            {
                                ShapeManager.Instance.CachedRotationHandler.SetSelectedAxisTo(true, RotationHandlerType.X);
                            }
                        }
                        else if (!precisionModeIsOpen && hitTransform && hitTransform.name == "rotate_y")
                        {
                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate3Dy;
                            lastMousePositionOnCanvas = worldPos;
                            if (DesignInfo.IsShaperEditor(ShapeManager.Instance.GetDesign().designType))
                            {
                                ShapeManager.Instance.CachedRotationHandler.SetSelectedAxisTo(true, RotationHandlerType.Y);
                            }
                        }
                        else if (!precisionModeIsOpen && hitTransform && hitTransform.name == "rotate_z")
                        {
                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate3Dz;
                            lastMousePositionOnCanvas = worldPos;

                            if (DesignInfo.IsShaperEditor(ShapeManager.Instance.GetDesign().designType))
                            {
                                ShapeManager.Instance.CachedRotationHandler.SetSelectedAxisTo(true, RotationHandlerType.Z);
                            }
                        }
                        else if (!precisionModeIsOpen && hitTransform && hitTransform.name == "rotate_free")
                        {
                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate3Dfree;
                            if (DesignInfo.IsShaperEditor(ShapeManager.Instance.GetDesign().designType))
                            {
                                ShapeManager.Instance.CachedRotationHandler.SetSelectedAxisTo(true, RotationHandlerType.Free);
                            }
                        }
                        else if (!precisionModeIsOpen && hitTransform && hitTransform.name.Contains("DimensionLabel"))
                        {
                            // A press on a dimension label only marks SelectDimension, which the
                            // release handles as a UI action.
                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.SelectDimension;
                        }
                        else if (!precisionModeIsOpen && !DesignManager.Instance.customColour.IsEyedropActive && World.Instance.isActive
                            && (hitTransform != null && (hitTransform.name == "Hitbox" || hitTransform.name == "simpleBase"
                                                         || hitTransform.name.StartsWith("Chunk"))
                                || ReferenceManagerEditor.Instance.hitboxCollider.bounds.Contains(ReferenceManagerSplash.Instance.editorShapesCamera.transform.position))
                            && (DesignManager.Instance.currentModule != EnuDesignType.Competition || Competition.Instance.CanEditSelectedDesign())
                            && DesignManager.Instance.ownerOfCurrentDesign)
                        {
                            // Voxel terrain branch, reached when the hit is a hitbox, simple base
                            // or chunk, or the camera is inside the hitbox, and the user may edit
                            // and owns the design. In editing state, a portal hit removes that
                            // maze item at its first point; any other hit starts a terrain edit.
                            if (hitTransform != null && hitTransform.GetComponent<Portal>() != null && GameMaker.Instance.gameState == GameState.Editing)
                            {
                                ItemObject item = GameMaker.GetMazeMaker().GetItemObjectFromGameObject(hitTransform.gameObject);
                                GameMaker.GetMazeMaker().RemoveItemAtPoint(item.points[0]);
                            }
                            else
                            {
                                World.Instance.modifyTerrain.MouseActivity(position, true, false);
                            }
                        }
                        else if (!precisionModeIsOpen)
                        {
                            // Fallback for editable designs with a selection: pressing on the
                            // selection itself, or inside its bounds, starts a move.
                            if (ShapeManager.Instance.selectedShapes.Count > 0 || ShapeManager.Instance.designDisplaySelected)
                            {
                                if (DesignManager.Instance.currentModule != EnuDesignType.Competition || Competition.Instance.CanEditSelectedDesign())
                                {
                                    if (DesignManager.Instance.ShouldBeEditable())
                                    {
                                        GameObject groupKing = ShapeManager.Instance.GetGroupKing();
                                        // A direct hit on a selected shape, or on the imported
                                        // display while it is selected, starts a move. With
                                        // snapping on, it instead only places the snap indicator.
                                        if (hitTransform != null && ((ShapeManager.Instance.designDisplaySelected && hitTransform.parent.name == "ImportDesignDisplay")
                                                                     || (ShapeManager.Instance.selectedShapes.Contains(hitTransform.gameObject))))
                                        {
                                            if (ShapeManager.Instance.SnappingActive)
                                            {
                                                // The snap indicator moves to the last raycast point
                                                // and normal, with a sound, only when the snap point
                                                // toggle is on.
                                                if (ShapeManager.Instance.SnappingTool.snapPointToggle.value)
                                                {
                                                    MasterAudio.PlaySoundAndForget("MagnetAdjust");
                                                    ShapeManager.Instance.SnappingTool.SetSnappingIndicatorTransform(ShapeManager.Instance.LastRaycastHit.point, ShapeManager.Instance.LastRaycastHit.normal);
                                                }
                                            }
                                            else
                                            {
                                                ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Move;
                                            }
                                        }
                                        else if (!ShapeManager.Instance.designDisplaySelected)
                                        {
                                            // The press missed the selected shapes, so it is
                                            // projected onto a plane to test whether it still
                                            // falls inside the selection bounds.
                                            Vector3 mousePosToWorld = Vector3.zero;
                                            Camera inputCamera = ReferenceManagerSplash.Instance.editorShapesCamera;

                                            Vector3 editingObjectNormal = Vector3.forward;
                                            Vector3 editingObjectWorldCoord = Vector3.zero;
                                            if (groupKing != null)
                                            {
                                                editingObjectNormal = groupKing.transform.forward;
                                                editingObjectWorldCoord = groupKing.transform.position;
                                            }
                                            // The plane runs through the group king and faces its
                                            // forward. Without a group king, it is the plane
                                            // through the origin facing world forward.
                                            Plane cachedPlaneToMove = new Plane(editingObjectNormal, editingObjectWorldCoord);
                                            
                                            Vector3 cameraToEditingObj = editingObjectWorldCoord - inputCamera.transform.position;
                                            float angleCameraToObjToNormal = Vector3.Angle(editingObjectNormal, cameraToEditingObj);

                                            // When the camera views that plane nearly edge-on (an
                                            // angle between 65 and 115 degrees, for example 90),
                                            // the plane is swapped for one facing the camera
                                            // through the same point, so the ray still crosses it
                                            // at a usable spot.
                                            if (angleCameraToObjToNormal > 65 && angleCameraToObjToNormal < 115)
                                            {
                                                cachedPlaneToMove = new Plane(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, editingObjectWorldCoord);
                                            }

                                            Ray ray = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(position);
                                            float distanceRay = 0f;
                                            if (cachedPlaneToMove.Raycast(ray, out distanceRay))
                                            {
                                                mousePosToWorld = ray.GetPoint(distanceRay);
                                                // A point inside the selection bounds starts a move;
                                                // with snapping active, it leaves the action at
                                                // None.
                                                if (ShapeManager.Instance.IsMouseInSelectedBound(mousePosToWorld))
                                                {
                                                    if (ShapeManager.Instance.SnappingActive)
                                                    {
                                                        ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
                                                    }
                                                    else ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Move;
                                                }
                                            }
                                        }

                                        // Saved for the camera-facing plane in
                                        // CalculateWorldPoints.
                                        lastMousePositionOnCanvas = worldPos;
                                    }
                                }
                            }
                        }
                            
                    }


                    // No handle chose an action. The press either stays with an active voxel edit,
                    // becomes a camera action, or moves an unselected shape.
                    if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.None)
                    {
                        // An active voxel edit with the camera inside the hitbox and no modifier
                        // keys skips the camera branch. The unselected-shape check below can still
                        // apply.
                        if (GameMaker.Instance.gameState != GameState.Playing && World.Instance.isActive
                            && ReferenceManagerEditor.Instance.hitboxCollider.bounds.Contains(ReferenceManagerSplash.Instance.editorShapesCamera.transform.position)
                            && World.Instance.modifyTerrain.mouseDownWithAction && !GetKey(KeyCode.LeftControl) && !GetKey(KeyCode.LeftAlt) && !GetKey(KeyCode.RightControl) && !GetKey(KeyCode.RightAlt)
                            && !GetKey(KeyCode.LeftShift) && !GetKey(KeyCode.RightShift))
                        {

                        }
                        else if (GameMaker.Instance.gameState == GameState.Playing || hitTransform == null || isSimulatingMouse1Down || hitTransform.tag == "BackGround" || ((hitTransform.tag == "Layer" && ShapeManager.Instance.selectedShapes.Count > 0)
                                                                                                                                                                                  || (hitTransform.tag == "Layer" && PopupTutorials.Instance.ActiveTutorial != null
                                                                                                                                                                                      && !PopupTutorials.Instance.ActiveTutorial.unlocked && (
                                                                                                                                                                                          PopupTutorials.Instance.ActiveTutorial.lockMovement ||
                                                                                                                                                                                          ShapeManager.Instance.IsHoveredShapeInLockedShapes(position)))
                                                                                                                                                                                  || (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero)
                                                                                                                                                                                  || (DesignManager.Instance.currentModule == EnuDesignType.Competition && !Competition.Instance.CanEditSelectedDesign())
                                                                                                                                                                                  || (!DesignManager.Instance.ShouldBeEditable())
                                                                                                                                                                                  ||
                                                                                                                                                                                  (World.Instance.isActive && !World.Instance.modifyTerrain.mouseDownWithAction)
                                           ))
                        {
                            // Camera branch. It is taken during play, with no hit, for simulated
                            // presses, on the background, on layers while something is selected or
                            // locked by a tutorial, in hero designs, in designs the user cannot
                            // edit, and in worlds with no terrain action. A manipulation control
                            // hit here only marks a UI action.
                            if (!precisionModeIsOpen && hitTransform != null && hitTransform.tag == "ManipulationControls")
                            {
                                ShapeManager.Instance.uiActionMade = true;
                                isMFAction = false;
                                return;
                            }

                            // Ctrl makes the press a pan and raises the middle-button flags, so
                            // OnDrag sends its motion to OnDragMF. Alt makes it a zoom.
                            if (GetKey(KeyCode.LeftControl) || GetKey(KeyCode.RightControl))
                            {
                                ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.CameraPan;
                                isSimulatingMouse3Down = true;
                                isMouse3DownOnCanvas = true;
                            } //CameraZoom
                            else if (GetKey(KeyCode.LeftAlt) || GetKey(KeyCode.RightAlt))
                            {
                                ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.CameraZoom;
                            }
                            else
                            {
                                // With webcam or AR on while snapping, a plain press shows an info
                                // popup built from two localisation keys and then hides the editor
                                // message popup; no camera action starts.
                                if (ARManager.Instance != null && (ARManager.Instance.isWebcamOn || ARManager.Instance.isAREnabled) && ShapeManager.Instance.SnappingActive)
                                {
                                    PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("CheckpointPasswordHeaderMismatch")
                                        , LanguageManager.Instance.GetTextValue("PopupClickOnShapeForNote"), "",
                                        null, "", PopupType.message);
                                    PopupGenerator.HidePopup("EditorMessagePopup");
                                }
                                else if (ARManager.Instance == null || !ARManager.Instance.isAREnabled || ARManager.Instance.isPaused && ShapeManager.Instance.GetDesignType() != EnuDesignType.Voxel)
                                {
                                    // && binds before ||, so this orbits when there is no AR
                                    // manager, when AR is off, or when AR is paused on a non-voxel
                                    // design.
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.CameraOrbit;
                                }
                                else if (ARManager.Instance != null && ARManager.Instance.isAREnabled && ARManager.Instance.arMode == ARManager.ARMode.NoEditing)
                                {
                                    // In AR without editing, the press shows the movement UI if it
                                    // is hidden and moves the content.
                                    if (!ARManager.Instance.showingMovementUI)
                                    {
                                        ARManager.Instance.ShowMovementUI();
                                    }

                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Move;
                                }
                            }

                            // The camera actions also store the hit point for later drags.
                            lastMousePositionOnCanvas = worldPos;

                            isMFAction = false;
                            return;
                        }

                        // With nothing selected, pressing on a shape moves it straight away
                        // without selecting it first.
                        if (!precisionModeIsOpen && ShapeManager.Instance.selectedShapes.Count == 0)
                        {
                            GameObject hitShape = ShapeManager.Instance.FindMouseHoveredShape(position);

                            // The list is cleared on each such press. CalculateWorldPoints
                            // switches to the camera-facing plane whenever it is non-empty.
                            ShapeManager.Instance.unselectedObjectsMoving.Clear();

                            if (hitShape != null)
                            {
                                ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Move;
                                if (ARManager.Instance != null && ARManager.Instance.isAREnabled)
                                {
                                    // In AR without editing, the movement UI opens instead and the
                                    // press ends.
                                    if (ARManager.Instance.arMode == ARManager.ARMode.NoEditing)
                                    {
                                        ARManager.Instance.ShowMovementUI();
                                        isMFAction = false;
                                        return;
                                    }
                                }
                                
                                string groupId = hitShape.GetComponent<ViewShape>().dataModelShape.modelBase.groupUID;
                                // An empty group id means the shape is not grouped. Otherwise
                                // every shape with the same id on the canvas is marked selected
                                // and moves with it.
                                if (groupId != "")
                                {
                                    //moving all shapes from the group, those which are not yet selected as well
                                    foreach (var dict in ShapeManager.Instance.shapeCanvas.ShapesDict)
                                    {
                                        GameObject gameObj = dict.Value;
                                        ViewShape shape = gameObj.GetComponent<ViewShape>();
                                        if (shape.dataModelShape.modelBase.groupUID == groupId)
                                        {
                                            shape.Selected = true;
                                            ShapeManager.Instance.unselectedObjectsMoving.Add(gameObj);
                                        }
                                    }
                                }
                                else
                                {
                                    //some shape other than selected is being moved
                                    ShapeManager.Instance.unselectedObjectsMoving.Add(hitShape);
                                    // A single ungrouped shape is added alone, and the
                                    // manipulation mode is then re-evaluated.
                                    ShapeManager.Instance.EvaluateMode();
                                }
                            }
                        }
                    }

                    isMFAction = false;
                    return;
                }
            }

            // Iso world path, used when the press did not go to the canvas: walkable ground walks
            // the hero there, and door triggers follow the onboarding and connectivity rules
            // below.
            if (IsoWorld.Instance.visible && IsoWorld.Instance.IsMouseOverWalkableTerrain(position, out hitTransform, out worldPos))
            {
                // Presses are ignored while the daily challenge view or the checkpoint root is
                // open.
                if (!IsoWorld.Instance.lookingAtDailyChallenge && !ChallengeManager.Instance.checkpointRoot.activeSelf)
                {
                    // Taps count only after minTimeForWorldClick, and never during the Loading,
                    // CurriculumIntro, UnlockWorldIntro or AdvancedTutorialIntro onboarding
                    // phases.
                    if (Time.time > minTimeForWorldClick && (!Onboarding.Instance.onboardingActive ||
                        (Onboarding.Instance.phase != Onboarding.Phase.Loading && Onboarding.Instance.phase != Onboarding.Phase.CurriculumIntro
                                                                               && Onboarding.Instance.phase != Onboarding.Phase.UnlockWorldIntro && Onboarding.Instance.phase != Onboarding.Phase.AdvancedTutorialIntro)))
                    {
                        if (hitTransform.tag == "Walkable")
                        {
                            // Any engaged characters are released before the hero walks.
                            MECharacterManager.Instance.DisengageAll();
                            IsoWorld.Instance.MoveHeroToLocation(worldPos);
                        }
                        else
                        {
                            DoorEnterTrigger door = hitTransform.GetComponent<DoorEnterTrigger>();
                            if (door != null)
                            {
                                MECharacterManager.Instance.DisengageAll();
                                // A door is usable when it is a character door, when onboarding is
                                // off, or when (phase is Game or later, or the door is the
                                // academy) and (phase is before Workshop, after Medal, or the door
                                // is the curriculum).
                                if (door.doorType == DoorType.MECharacter || !Onboarding.Instance.onboardingActive || (Onboarding.Instance.phase >= Onboarding.Phase.Game || door.doorType == DoorType.academy) &&
                                      (Onboarding.Instance.phase < Onboarding.Phase.Workshop || Onboarding.Instance.phase > Onboarding.Phase.Medal || door.doorType == DoorType.curriculum))
                                {
                                    // Offline, the curriculum door shows an offline popup, except
                                    // for school users and the two UAE regions. The "<arg>" marker
                                    // in the text is replaced with the location title.
                                    if ((door.doorType == DoorType.curriculum && !SocialManager.Instance.m_bIsConnectedToInternet && !UserSettings.Instance.IsSchoolUser &&
                                         SocialManager.Instance.activeRegion != EnuRegion.UAE && SocialManager.Instance.activeRegion != EnuRegion.UAEStaging))
                                    {
                                        string title = LanguageManager.Instance.GetTextValue("WorldLocationCurriculum");
                                        string description = LanguageManager.Instance.GetTextValue("PopupContentOfflineLocation");
                                        description = description.Replace("<arg>", title);
                                        PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("TitleOhNo"),
                                                                            description, LanguageManager.Instance.GetTextValue("ButtonOk"), null, "", PopupType.message);
                                    }
                                    else
                                    {
                                        if (!SocialManager.Instance.m_bIsConnectedToInternet)
                                        {
                                            // Offline, the game, stadium and user challenge doors,
                                            // and a curriculum with no path challenges, show the
                                            // same popup with their own title and end the press.
                                            if (door.doorType == DoorType.game || door.doorType == DoorType.stadium || door.doorType == DoorType.userChallenges
                                                || (door.doorType == DoorType.curriculum && !ChallengeManager.Instance.PathChallengesExist(SocialManager.Instance.curriculum)))
                                            {
                                                // Nested choice of title key: game, then stadium,
                                                // then curriculum; any other door, including user
                                                // challenges, gets the mission maker title.
                                                var title = door.doorType == DoorType.game
                                                    ? LanguageManager.Instance.GetTextValue("GameMazeMania")
                                                    : door.doorType == DoorType.stadium ? LanguageManager.Instance.GetTextValue("LabelHeaderCompetitionArena")
                                                        : door.doorType == DoorType.curriculum ? LanguageManager.Instance.GetTextValue("WorldLocationCurriculum")
                                                        : LanguageManager.Instance.GetTextValue("TitleMissionMaker");
                                                var description = LanguageManager.Instance.GetTextValue("PopupContentOfflineLocation");
                                                description = description.Replace("<arg>", title);
                                                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("TitleOhNo"),
                                                    description, LanguageManager.Instance.GetTextValue("ButtonOk"), null, "", PopupType.message);
                                                isMFAction = false;
                                                return;
                                            }
                                        }

                                        // The game door shows a locked popup when the game zone is
                                        // unavailable for this user.
                                        if (door.doorType == DoorType.game && !SocialManager.Instance.gameZoneAvailableForUser)
                                        {
                                            ChallengeManager.Instance.popupTutorialGameZoneLocked.SetActive(true);
                                        }
                                        else if (door.doorType == DoorType.MECharacter)
                                        {
                                            // Tapping the guide during
                                            // ReadyForAdvancedTutorialIntro completes that
                                            // onboarding phase and starts the next instead of
                                            // walking.
                                            if (Onboarding.Instance.phase == Onboarding.Phase.ReadyForAdvancedTutorialIntro && door.meCharacter.guide)
                                            {
                                                Onboarding.Instance.PhaseComplete();
                                                Onboarding.Instance.StartPhase();
                                            }
                                            else
                                            {
                                                var entrancePos = door.entranceTransform.position;
                                                // Before the Miranda phase, the guide is approached
                                                // at the onboarding engage position rather than at
                                                // the door entrance.
                                                if (door.meCharacter.guide && Onboarding.Instance.phase < Onboarding.Phase.Miranda)
                                                {
                                                    entrancePos = Onboarding.Instance.GetGuideEngagePosition();
                                                }
                                                
                                                // The hero walks to the entrance and the door is
                                                // entered when the hero arrives, after any popup
                                                // tutorials are closed.
                                                IsoWorld.Instance.MoveHeroToLocation(entrancePos);
                                                ChallengeManager.Instance.ClosePopupTutorials();
                                                door.EnterWhenHeroArrives();
                                            }
                                        }
                                        else if (!SocialManager.Instance.m_bIsConnectedToInternet || SocialManager.Instance.worldAvailableForUser ||
                                                 Onboarding.Instance.onboardingActive && door.doorType == DoorType.curriculum && Onboarding.Instance.phase >= Onboarding.Phase.Workshop
                                                 || door.doorType == DoorType.academy)
                                        {
                                            // skip the tutorial onboarding on tap of training lab if it's unlocked
                                            if (Onboarding.Instance.phase == Onboarding.Phase.ReadyForAdvancedTutorialIntro && door.doorType == DoorType.academy)
                                            {
                                                Onboarding.Instance.PhaseComplete();
                                                Onboarding.Instance.StartPhase();
                                            }
                                            else
                                            {
                                                // Cancels the pending invocation of the training lab
                                                // prompt hand by method name and hides the hand
                                                // before the hero walks to the door.
                                                ChallengeManager.Instance.CancelInvoke(nameof(ChallengeManager.Instance.ShowTrainingLabPromptHand));
                                                IsoWorld.Instance.trainingLabPromptHand.gameObject.SetActive(false);
                                                
                                                IsoWorld.Instance.MoveHeroToLocation(door.entranceTransform.position);
                                                ChallengeManager.Instance.ClosePopupTutorials();
                                                door.EnterWhenHeroArrives();
                                            }
                                        }
                                        else
                                        {
                                            // Other doors that are locked for this user show the
                                            // unlocked-at popup.
                                            ChallengeManager.Instance.popupTutorialUnlockedAt.SetActive(true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A press that reached neither the canvas nor walkable terrain clears the canvas
                // flags, so the release does no canvas tap handling.
                isMouse1DownOnCanvas = false;
                isMouse1DownOn3DView = false;
            }

            isMFAction = false;
        }

        /// <summary>
        /// Public reset for a press cancelled elsewhere. It clears the action and the left-press
        /// flags but leaves drag, simulation and middle-button state untouched.
        /// </summary>
        public void ReleaseMouseDown()
        {
            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
            isMouse1DownOnCanvas = false;
            isMouse1DownOn3DView = false;
            isMFAction = false;
            isMouse1Down = false;
            longPressStarted = false;
            TimeSinceLastAction = 0;
        }

        public void OnMouse1Up(Vector2 position, int id)
        {
            TimeSinceLastAction = 0;

            Transform hitTransform = null;
            Vector3 worldPos = Vector3.zero;

            isMouse1Down = false;
            // The long-press state is captured before being cleared, because the tap checks
            // further down need it.
            var wasLongPress = longPressStarted;
            longPressStarted = false;

            if (ReplayManager.Instance && ReplayManager.Instance.LearnCommentVisible)
            {
                return;
            }

            // With the eyedropper active, the first release after activation only arms it. The
            // next release samples the colour at the cursor in a coroutine and ends the release.
            if (DesignManager.Instance.customColour && DesignManager.Instance.customColour.IsEyedropActive)
            {
                if (!DesignManager.Instance.customColour.hasEyedropMousedUp)
                {
                    DesignManager.Instance.customColour.hasEyedropMousedUp = true;
                }
                else
                {
                    StartCoroutine(DesignManager.Instance.customColour.GetColorSample(position));
                    return;
                }
            }

            // A tap on the canvas while the me tab, profile or hero button is selected goes to the
            // hero editor, unless a part sub-edit, painting or the colour picker is active.
            if (isMouse1DownOnCanvas && !isDragStarted && !PopupTutorials.Instance.PopupTutorialActive)
            {
                if (HomeMenu.Instance.meTab.isSelected
                    && ReferenceManagerSplash.Instance.editorShapesCamera.enabled && !MEColourPicker.IsColourPickerActive)
                {
                    if (UserSettings.Instance.buttonProfile.isSelected || UserSettings.Instance.buttonHero.isSelected)
                    {
                        if (!HeroEditor.Instance.inPartSubedit && !HeroEditor.Instance._painting)
                        {
                            HeroEditor.Instance.HandleMouseClick(position, id);

                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
                            isMouse3DownOnCanvas = false;
                            return;
                        }
                    }
                }
            }

            // Everything below needs the shape editor enabled and ShapeEditor off.
            if (ShapeEditor.IsShapeEditorEnabled || ShapeManager.Instance == null || !ShapeManager.Instance.isEditorEnabled)
                return;

            ShapeManager.Instance.StopParticle();

            // Tap handling runs only for real input; simulated releases go straight to action
            // completion.
            if (!isCurrentInputSimulated)
            {
                bool handledOnCanvas = false;

                if (isMouse1DownOnCanvas &&
                    (ReferenceManagerSplash.Instance.editorShapesCamera.enabled || LevelUpStinger.Instance.IsVisible))
                {
                    // The release must still be over the canvas and must not have started over UI.
                    if (ShapeManager.Instance.IsMouseOverCanvas(position, out hitTransform, out worldPos) && !_mouseDownOnUI)
                    {
                        // A tap has no long press, no drag, and ends less than 10 pixels from
                        // where it started (squared distance below 100).
                        if (!wasLongPress && !isDragStarted && (mouseDownLocation - position).sqrMagnitude < MAX_DRAG_THRESHOLD_FOR_TAP * MAX_DRAG_THRESHOLD_FOR_TAP)
                        {
                            // Camera cube faces are clicked on tap unless the press was dragged
                            // across the cube.
                            if (hitTransform && hitTransform.name.Contains("cameracube"))
                            {
                                if (!isDraggingCameraCube)
                                {
                                    CameraCubeController.Instance.MouseClick(hitTransform.name);
                                }
                            }
                            else if (hitTransform && hitTransform.name == "MenuIcon")
                            {
                                ShapeManager.Instance.menuControl.Toggle();
                                ShapeManager.Instance.uiActionMade = true;
                            }
                            else if (hitTransform && hitTransform.name == "MenuBooleanIcon")
                            {
                                ShapeManager.Instance.ToggleMenuBoolean();
                            }
                            else if (hitTransform && hitTransform.name == "DeleteIcon")
                            {
                                // Delete icon: non-voxel designs delete the selection and notify
                                // the tutorial; voxel designs set Delete and delete through the
                                // terrain modifier.
                                if (ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
                                    ShapeManager.Instance.anyActionMade = true;
                                    ShapeManager.Instance.DeleteShape(true, false, true);
                                    PopupTutorials.Instance.ShapeDeletedFromMenu();
                                }
                                else
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Delete;
                                    World.Instance.modifyTerrain.DeleteShape();
                                }
                            }
                            else if (hitTransform && hitTransform.name == "CaptureIcon")
                            {
                                // Capture icon: the action is set and the terrain modifier
                                // captures the selection.
                                ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Capture;
                                World.Instance.modifyTerrain.CaptureShape();
                            }
                            else if (hitTransform && hitTransform.name == "SnappingIcon")
                            {
                                ShapeManager.Instance.ToggleSnapping();
                            }
                            else if (hitTransform && hitTransform.name == "FlipIcon")
                            {
                                // Flip icon: the action is set first, then the shape or the voxel
                                // selection is flipped.
                                ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Flip;
                                if (ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
                                {
                                    ShapeManager.Instance.FlipShape();
                                }
                                else
                                {
                                    World.Instance.modifyTerrain.FlipShape();
                                }
                            }
                            else if (hitTransform && hitTransform.name == "RaiseIcon")
                            {
                                // Raise icon tap: non-voxel designs reset the raise; voxel designs
                                // set Raise and reset through the terrain modifier.
                                if (ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
                                {
                                    ShapeManager.Instance.ResetRaise();
                                }
                                else
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Raise;
                                    World.Instance.modifyTerrain.ResetRaise();
                                }
                            }
                            else if (hitTransform && hitTransform.name.Contains("DimensionLabel") || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.SelectDimension)
                            {
                                // A dimension label, or a SelectDimension action from the press,
                                // is only recorded as a UI action.
                                ShapeManager.Instance.uiActionMade = true;
                            }
                            else if (hitTransform && ShapeManager.Instance.SnappingActive && !ShapeManager.Instance.selectedShapes.Contains(hitTransform.gameObject))
                            {
                                // With snapping active, tapping something other than a selected
                                // shape sets Snapping. The selection then snaps to the last
                                // raycast point when the target is a shape, base, hero or
                                // background.
                                ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Snapping;

                                if (hitTransform.GetComponent<ViewShape>() || hitTransform.name == "base" || hitTransform.tag == "Hero" || hitTransform.tag == "BackGround")
                                {
                                    ShapeManager.Instance.SnappingTool.SnapShapeToPosition(ShapeManager.Instance.LastRaycastHit.point, ShapeManager.Instance.LastRaycastHit.normal);
                                }
                            }
                            else if (hitTransform && hitTransform.tag == "BackGround" || !hitTransform)
                            {
                                // Tapping the background or nothing forwards the tap to the
                                // terrain only inside a GameKit game.
                                DesignInfo design = ShapeManager.Instance.GetDesign();

                                if ((GameMaker.Instance != null && GameMaker.Instance.ActiveGame && GameMaker.Instance.ActiveGame is GameKit))
                                {
                                    World.Instance.modifyTerrain.MouseActivity(position, false);
                                }
                            }
                            else if (hitTransform && hitTransform.name.Contains("DuplicateIcon"))
                            {
                                // Duplicate icon duplicates layers or the voxel selection, and in
                                // both cases counts as a UI action.
                                if (ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
                                {
                                    ShapeManager.Instance.DuplicateLayers();
                                }
                                else
                                {
                                    World.Instance.modifyTerrain.DuplicateShape();
                                }

                                ShapeManager.Instance.uiActionMade = true;
                            }
                            else if (hitTransform && hitTransform.name.Contains("GroupIcon"))
                            {
                                ShapeManager.Instance.ToggleGrouping();
                                ShapeManager.Instance.uiActionMade = true;
                            }
                            else if (hitTransform && hitTransform.name.Contains("RotateIcon"))
                            {
                                // The rotate icon toggles the rotation precision UI in shaper
                                // editors, and is counted as a UI action either way.
                                if (DesignInfo.IsShaperEditor(ShapeManager.Instance.GetDesign().designType))
                                {
                                    PrecisionToolUIManager.Instance.TogglePrecisionToolRotateUI();
                                }

                                ShapeManager.Instance.uiActionMade = true;
                            }
                            else if (hitTransform && hitTransform.name.Contains("Rotate3D") || hitTransform.name.Contains("rotate_"))
                            {
                                // The rotation precision UI toggles only in shaper editors with
                                // neither the importer panel nor the capture panel active. It
                                // counts as a UI action only when the rotation handles end up on.
                                if (!(MeshImporter.Instance != null && MeshImporter.Instance.panel.activeInHierarchy || ShapeCapture.Instance != null && ShapeCapture.Instance.rootPanel.activeInHierarchy ||
                                      !DesignInfo.IsShaperEditor(ShapeManager.Instance.GetDesign().designType)))
                                {
                                    PrecisionToolUIManager.Instance.TogglePrecisionToolRotateUI();

                                    if (ShapeManager.Instance.IsRotationHandlesOn)
                                    {
                                        ShapeManager.Instance.uiActionMade = true;
                                    }
                                }
                            }
                            else if (hitTransform && hitTransform.name.Contains("ScaleIcon"))
                            {
                                // Scale icon: shaper and voxel designs may open the resize UI, but
                                // voxel designs never do.
                                DesignInfo design = ShapeManager.Instance.GetDesign();
                                if (DesignInfo.IsShaperEditor(design.designType) || design.designType == EnuDesignType.Voxel)
                                {
                                    var cannotUse = false;
                                    // During the locked "Grow your hair" tutorial, the icon only
                                    // works at steps 2 and 4; at step 2 a tap also advances the
                                    // tutorial.
                                    if (PopupTutorials.Instance.ActiveTutorial != null && !PopupTutorials.Instance.ActiveTutorial.unlocked && PopupTutorials.Instance.ActiveTutorialName == "Grow your hair")
                                    {
                                        if (PopupTutorials.Instance.ActiveTutorialStep != 2 && PopupTutorials.Instance.ActiveTutorialStep != 4)
                                        {
                                            cannotUse = true;
                                        }
                                        else if (PopupTutorials.Instance.ActiveTutorialStep == 2)
                                        {
                                            PopupTutorials.Instance.NextPressed(false);
                                        }
                                    }

                                    if (!cannotUse && design.designType != EnuDesignType.Voxel)
                                    {
                                        PrecisionToolUIManager.Instance.TogglePrecisionToolResizeUI();
                                    }
                                }

                                ShapeManager.Instance.uiActionMade = true;
                            }
                            else if (hitTransform && hitTransform.name.Contains("SwitchButton"))
                            {
                                ShapeManager.Instance.resizeSwap.Clicked();
                                ShapeManager.Instance.uiActionMade = true;
                            }
                            else if (hitTransform && hitTransform.tag == "ManipulationControls")
                            {
                                // Tapping a manipulation control that needs dragging shows a
                                // localised hint. In shaper editors, PreciseMoveUI and
                                // SnappingIndicator stay silent and MoveIcon toggles the move
                                // precision UI instead.
                                bool showMessageForTap = true;
                                var design = ShapeManager.Instance.GetDesign();
                                if (design != null && DesignInfo.IsShaperEditor(design.designType))
                                {
                                    switch (hitTransform.name)
                                    {
                                        case "PreciseMoveUI" :
                                        case "SnappingIndicator" :
                                            showMessageForTap = false;
                                            break;

                                        case "MoveIcon" :
                                            showMessageForTap = false;
                                            PrecisionToolUIManager.Instance.TogglePrecisionToolMoveUI();
                                            break;
                                    }
                                }

                                if (showMessageForTap)
                                {
                                    string message = "Please drag instead of tapping";
                                    message = LanguageManager.Instance.GetTextValue("EditorScreenDragNotTap");
                                    ShapeManager.Instance.ShowMessageAtTop(message);
                                }

                                ShapeManager.Instance.uiActionMade = true;
                            }
                        }
                        else if (hitTransform && hitTransform.tag == "ManipulationControls")
                        {
                            // A release over a manipulation control that was not a tap still marks
                            // a UI action, so tap selection below does not fire.
                            ShapeManager.Instance.uiActionMade = true;
                        }

                        // Canvas releases end a terrain edit when no dialogue or eyedropper is
                        // showing and the user may edit the design.
                        if (!MECharacterManager.Instance.IsDialogueVisible && !DesignManager.Instance.customColour.IsEyedropActive && World.Instance && World.Instance.isActive &&
                            (DesignManager.Instance.currentModule != EnuDesignType.Competition || Competition.Instance.CanEditSelectedDesign()) && DesignManager.Instance.ShouldBeEditable())
                        {
                            World.Instance.modifyTerrain.MouseActivity(position, false);
                        }

                        handledOnCanvas = true;
                    }
                }

                // Releases not handled on the canvas still end a voxel edit that is in progress on
                // the current frame.
                if (!handledOnCanvas && !DesignManager.Instance.customColour.IsEyedropActive && World.Instance && World.Instance.isActive)
                {
                    if (DesignManager.Instance.currentModule != EnuDesignType.Competition || Competition.Instance.CanEditSelectedDesign())
                    {
                        if (DesignManager.Instance.ShouldBeEditable() && !MECharacterManager.Instance.IsDialogueVisible && World.Instance.modifyTerrain.voxelObject.GetCurrentFrame().EditingVoxels != null && World.Instance.modifyTerrain.voxelObject.GetCurrentFrame().isEditingVoxels)
                        {
                            World.Instance.modifyTerrain.MouseActivity(position, false);
                        }
                    }
                }
            }

            DesignInfo currentDesign = ShapeManager.Instance.GetDesign();

            // After scaling or shearing a non-voxel design, the selected shapes are kept at or
            // above a minimum size.
            if (currentDesign != null && currentDesign.designType != EnuDesignType.Voxel)
            {
                if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Scale ||
                    ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Shear)
                {
                    ShapeManager.Instance.AssureMinimalShapeSize(ShapeManager.Instance.selectedShapes);
                }
            }

            if (!isCurrentInputSimulated)
            {
                // Tap-to-select needs a canvas press with no action or UI action made, no pinch or
                // pan, no drag, no long press, fewer than two touches, and no snapping or boolean
                // mode.
                if (isMouse1DownOnCanvas &&
                    !ShapeManager.Instance.anyActionMade &&
                    !ShapeManager.Instance.uiActionMade &&
                    !isMFAction &&
                    !isDragStarted &&
                    !wasLongPress &&
                    Input.touchCount < 2 &&
                    !ShapeManager.Instance.SnappingActive &&
                    !ShapeManager.Instance.IsSpecialModeOpen(SpecialModeUIType.Boolean)
                )
                {
                    // In AR, taps select only once the plane state is past PlaneSelected in the
                    // enum order.
                    if (!(ARManager.Instance != null && ARManager.Instance.isAREnabled) || ARManager.Instance.arState > ARManager.ARState.PlaneSelected)
                    {
                        if (!_mouseDownOnUI)
                        {
                            // A tap in an editable shaper design first closes an open shape
                            // category panel.
                            if (DesignManager.Instance.ShouldBeEditable() && currentDesign != null && DesignInfo.IsShaperEditor(currentDesign.designType) && ShapePanelManager.Instance && ShapePanelManager.Instance.categoryRootPanel.activeSelf)
                            {
                                ShapePanelManager.Instance.CloseCategoryPanel();
                            }

                            // In AR without editing, a tap shows the movement UI unless the press
                            // already showed it; the per-press marker is then reset.
                            if (ARManager.Instance != null && ARManager.Instance.isAREnabled && ARManager.Instance.arMode == ARManager.ARMode.NoEditing)
                            {
                                if (!ARManager.Instance.movementUIShownOnMouseDown && !isDragStarted)
                                {
                                    ARManager.Instance.ShowMovementUI(false);
                                }

                                ARManager.Instance.movementUIShownOnMouseDown = false;
                            }
                            else
                            {
                                // LeftShift or LeftControl adds to the selection rather than
                                // replacing it.
                                var holdingShiftKey = GetKey(KeyCode.LeftShift) || GetKey(KeyCode.LeftControl);
                                ShapeManager.Instance.SelectShapeAtPosition(position, holdingShiftKey);
                            }
                        }
                    }
                }
            }

            // Per-press state is reset on every release, whatever path was taken above.
            isMouse1DownOnCanvas = false;
            isClickingCameraCube = false;
            isDraggingCameraCube = false;
            DimensionsManager.Instance.IsMovingOnPlane = false;
            DimensionsManager.Instance.DragStepMoveType = MoveDirectionType.None;
            DimensionsManager.Instance.StepMoveDragAccumulator = 0;
            DimensionsManager.Instance.StepRotateDragAccumulator = 0;
            DimensionsManager.Instance.IsAxisLocked = false;

            // After a real change, a plain precision-control or delete click only clears the
            // action. Anything else completes the action in ShapeManager.
            if (ShapeManager.Instance.anyActionMade)
            {
                if (ClickedPrecisionControl(hitTransform) || ClickedDelete(hitTransform))
                {
                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
                }
                else
                {
                    ShapeManager.Instance.ActionComplete();
                }
            }
            else
            {
                // Camera actions end here and drop their middle-button and pan flags. Any other
                // leftover action is cleared as well.
                if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraOrbit ||
                    ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraPan ||
                    ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraZoom)
                {
                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
                    isMouse3DownOnCanvas = false;
                    isDragMFStarted = false;
                }

                if (ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.None)
                {
                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
                }
            }

            // Displacement labels are hidden after every release once they exist.
            if (DimensionsManager.Instance.HasDisplacementUIInit)
            {
                DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementX].childRoot.SetActive(false);
                DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementY].childRoot.SetActive(false);
            }

            // Cleared last so the next press starts with no UI action recorded.
            ShapeManager.Instance.uiActionMade = false;
        }

        /// <summary>
        /// True when a Scale, Move or Rotate press ended without a drag on something that is not a
        /// Precise handle, or on nothing. A tap on MoveIcon gives true and only clears the action;
        /// a tap on a Precise arrow gives false, so OnMouse1Up completes the action.
        /// </summary>
        private bool ClickedPrecisionControl(Transform hitTransform)
        {
            if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Scale || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Move ||
                ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate)
            {
                if (!isDragStarted)
                {
                    return hitTransform == null || !hitTransform.name.StartsWith("Precise");
                }
            }

            return false;
        }

        /// <summary>
        /// True only for a Delete action released on an object whose name contains "Delete".
        /// </summary>
        private bool ClickedDelete(Transform hitTransform)
        {
            return ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Delete && hitTransform != null && hitTransform.name.Contains("Delete");
        }

        /// <summary>
        /// Records the position for a middle press. The pan flag is raised only when the editor
        /// camera or importer panel is active and the cursor is over the canvas.
        /// </summary>
        private void OnMouse3Down(Vector2 mousePos)
        {
            lastMousePos = mousePos;

            if (ReplayManager.Instance && ReplayManager.Instance.LearnCommentVisible)
            {
                return;
            }

            if (ReferenceManagerSplash.Instance.editorShapesCamera.enabled || MeshImporter.Instance.panel.activeInHierarchy)
            {
                Transform hitTransform;
                Vector3 worldPos;
                if (ShapeManager.Instance.IsMouseOverCanvas(mousePos, out hitTransform, out worldPos))
                {
                    isMouse3DownOnCanvas = true;
                }
            }
        }

        /// <summary>
        /// Right-button release ends the canvas flag that an Alt+right-drag zoom raised in OnDrag.
        /// </summary>
        void OnMouse2Up(Vector2 mousePos)
        {
            if (isMouse1DownOnCanvas && ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraZoom)
            {
                isMouse1DownOnCanvas = false;
            }
        }

        /// <summary>
        /// Middle release ends panning; it does not change the action or the left-press flags.
        /// </summary>
        private void OnMouse3Up(Vector2 mousePos)
        {
            isMouse3DownOnCanvas = false;
            isDragMFStarted = false;
        }

        private void OnDrag(Vector2 position, Vector2 previousPosition, int id, int fingerCount)
        {
            if (ReplayManager.Instance && ReplayManager.Instance.LearnCommentVisible)
            {
                return;
            }

            // Rejects a jump of more than 1000 pixels (squared length over 1,000,000) and NaN
            // deltas, both of which would throw the camera or shapes far away.
            var deltaSqrMagnitude = (position - previousPosition).sqrMagnitude;
            if (deltaSqrMagnitude > 1000000 || Single.IsNaN(deltaSqrMagnitude))
            {
                Debug.LogWarning("ignoring OnDrag - deltaSqrMagnitude " + deltaSqrMagnitude);
                return;
            }

            // Dragging with the right button held turns the drag into an orbit when the editor is
            // enabled, AR is off or paused, and the game is not paused.
            if (Input.GetMouseButton((int) MouseInputTypes.Right))
            {
                if (ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraOrbit && ShapeManager.Instance.isEditorEnabled)
                {
                    if (ARManager.Instance == null || !ARManager.Instance.isAREnabled || ARManager.Instance.isPaused)
                    {
                        if (!PauseManager.Instance.IsPaused) ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.CameraOrbit;
                    }
                }
            }

            // Alt plus a right drag with no action starts a zoom, and raises the canvas flag that
            // OnMouse2Up lowers.
            if (GetKey(KeyCode.LeftAlt) || GetKey(KeyCode.RightAlt))
            {
                if (Input.GetMouseButton((int) MouseInputTypes.Right) && ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.None && ShapeManager.Instance.isEditorEnabled)
                {
                    isMouse1DownOnCanvas = true;
                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.CameraZoom;
                }
            }

            // Updated before the early returns below, so simulated-drag detection in Update always
            // compares with the newest position.
            lastMousePos = position;

            if (DesignManager.Instance.customColour.IsEyedropActive)
            {
                return;
            }

            if (ShapeManager.Instance == null || (!ShapeManager.Instance.isEditorEnabled && MeshImporter.Instance.panel != null && !MeshImporter.Instance.panel.activeSelf))
            {
                if (ImageEditor.Instance == null)
                {
                    return;
                }
            }

            // After a camera cube press, each drag step rotates the cube view and marks the press
            // as a cube drag.
            if (isClickingCameraCube && CameraCubeController.Instance != null)
            {
                isDraggingCameraCube = true;
                CameraCubeController.Instance.MouseDrag(position - previousPosition);
            }

            if (isMouse3DownOnCanvas || isSimulatingMouse3Down || fingerCount > 1 || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraPan)
            {
                if (isMouse3DownOnCanvas)
                {
                    isCurrentInputSimulated = true;
                }

                OnDragMF(position, previousPosition, id);
                isCurrentInputSimulated = false;
                return;
            }

            // Zoom uses whichever screen axis moved more, with its sign inverted: a delta of (5,
            // -2) becomes OnPinch(-5), and (1, 3) becomes OnPinch(-3).
            if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraZoom)
            {
                Vector3 mouseDelta = (Vector3) (position - previousPosition);
                if (Mathf.Abs(mouseDelta.x) > Mathf.Abs(mouseDelta.y))
                {
                    OnPinch(-mouseDelta.x);
                    return;
                }
                else
                {
                    OnPinch(-mouseDelta.y);
                    return;
                }
            }
            
            // When two or more touches are moving or resting, single-finger drag handling stops,
            // leaving the gesture to pinch, twist and pan.
            if (Input.touchCount > 1 && fingerCount > 1)
            {
                int rel = 0;
                foreach (Touch touch in Input.touches)
                {
                    if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
                    {
                        rel++;
                    }
                }

                if (rel > 1)
                {
                    return;
                }
            }

            Vector2 delta = position - previousPosition;
            if (delta.sqrMagnitude < Mathf.Epsilon)
            {
                return;
            }

            // Until a drag has begun, motion within 10 pixels of the press point is ignored.
            if (!isDragStarted && (mouseDownLocation - position).sqrMagnitude < MAX_DRAG_THRESHOLD_FOR_TAP * MAX_DRAG_THRESHOLD_FOR_TAP)
            {
                return;
            }

            if (ShapeEditor.IsShapeEditorEnabled)
            {
                return;
            }

            Vector3 mouseCurrentPos = Vector3.zero, mousePreviousPos = Vector3.zero;
            bool validInputRay = CalculateWorldPoints(position, previousPosition, out mouseCurrentPos, out mousePreviousPos);

            // Orbit starts the drag at once, since DetectDragStart skips orbit and so never sets
            // the flag for it.
            if (!isDragStarted && ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraOrbit)
            {
                isDragStarted = true;
            }

            // Terrain edits receive every drag step when no pinch or pan and no camera cube or
            // eyedropper is involved, and the design may be edited.
            if (!isMFAction && !isClickingCameraCube && !DesignManager.Instance.customColour.IsEyedropActive && World.Instance && World.Instance.isActive)
            {
                if (DesignManager.Instance.currentModule != EnuDesignType.Competition || Competition.Instance.CanEditSelectedDesign())
                {
                    if (DesignManager.Instance.ShouldBeEditable())
                    {
                        World.Instance.modifyTerrain.MouseActivity(position, false, false, true, previousPosition);
                    }
                }
            }

            // Drag actions run only when both screen points reached a plane.
            if (validInputRay)
            {
                DetectDragStart(position);
                DoDragAction(position, delta, mouseCurrentPos, mousePreviousPos);
            }
        }

        /// <summary>
        /// Projects the current and previous screen points onto a plane suited to the current
        /// action and returns false when either ray misses. Rotation, extruding and raising (along the
        /// shape's depth) and moving an unselected group use a camera-facing plane through the press point. Other shape actions use the
        /// selection's plane, and camera actions use a plane through the origin.
        /// </summary>
        private bool CalculateWorldPoints(Vector2 position, Vector2 previousPosition, out Vector3 mouseCurrentPos, out Vector3 mousePreviousPos)
        {
            mouseCurrentPos = Vector3.zero;
            mousePreviousPos = Vector3.zero;
            bool ret = false;

            // True only when the importer panel is active with an object loaded; then the
            // importer's model camera and object are used.
            var isMeshImporterLocalCanvas = MeshImporter.Instance != null && MeshImporter.Instance.panel != null && MeshImporter.Instance.panel.activeSelf && MeshImporter.Instance.CurrentObject != null;

            var design = ShapeManager.Instance.GetDesign();
            Ray mouseCurrent = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(position);
            Ray mousePrevious = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(previousPosition);
            if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dx ||
                ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dy ||
                ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dz ||
                ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dfree ||
                ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Extrude ||
                ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Raise ||
                ShapeManager.Instance.unselectedObjectsMoving.Count > 0)
            {
                //Need to create a plane parallel to the mouse mouse in the shape editor for rotation around X,Y, and Z
                if (((ShapeManager.Instance.unselectedObjectsMoving.Count > 0 || ShapeManager.Instance.selectedShapes.Count > 0) || isMeshImporterLocalCanvas))
                {
                    //get local rotation of the shapes
                    Camera camera = isMeshImporterLocalCanvas ? MeshImporter.Instance.modelCamera :
                        (!isMeshImporterLocalCanvas && ShapeManager.Instance.unselectedObjectsMoving.Count > 0
                            ? ReferenceManagerSplash.Instance.editorShapesCamera : ReferenceManagerSplash.Instance.editorShapesCamera);

                    // The anchor object is the imported object, the first unselected shape being
                    // moved, or the first selected shape. The guard above ensures the list it
                    // reads from is not empty.
                    var groupKing = isMeshImporterLocalCanvas ? MeshImporter.Instance.CurrentObject
                        : (!isMeshImporterLocalCanvas && ShapeManager.Instance.unselectedObjectsMoving.Count > 0
                            ? ShapeManager.Instance.unselectedObjectsMoving[0] : ShapeManager.Instance.selectedShapes[0]);

                    if (groupKing != null)
                    {
                        //Construct a plane parallel to a camera (which should be front/back face of a editor's selection rectangle) and with cached distance away from the target
                        Plane cachedPlaneToMove = new Plane(camera.transform.forward, lastMousePositionOnCanvas);
                        float distance = 0;
                        float distancePrev = 0;
                        // Both rays must hit the plane; otherwise the method returns false with
                        // both outputs left at zero.
                        if (cachedPlaneToMove.Raycast(mouseCurrent, out distance) && cachedPlaneToMove.Raycast(mousePrevious, out distancePrev))
                        {
                            mouseCurrentPos = mouseCurrent.GetPoint(distance);
                            mousePreviousPos = mousePrevious.GetPoint(distancePrev);
                            ret = true;
                        }
                    }
                }
            }
            else
            {
                //description of current plane :
                //                                      vvv      editing plane normal
                //                                      > ~~!~~~~~~~~~~~~~~~~~~~~~~~~~
                //                              cur     /   ! @             @ | @ @ @ @|
                //                            target .  @  !                   @ @ @|
                //   \                            . @  @  !                 @ @ @ @ @|
                //    \                         .  @  @    !               @ @ @ @ @ @|   regular plane
                //     \     from camera    .    @  @      !              @ @ @ @ @ @|   (perpendicular
                //      \                  prev   @  curr  !             @ @ @ @ @ @ @|    camera to
                // mouse@ .@.@.@.@.@.@.@.@.@.@.@.@.@.@.@.@.@ @ @ @ @ @ @ @ @ @ @ @ @ @|    the screen)
                //      /                   @  @      @     !    @ @ @ @ @ @ @ @ @ @ @|
                //     /                    @  @    @        !     @ @ @ @ @ @ @ @ @ @ |
                //    /                     @  @  @          !      @ @ @ @ @ @ @ @ @ |
                //   /                      @  @ @           !       @ @ @ @ @ @ @ @ @|
                //  /                       @  @@            !        @ @ @ @ @ @ @ @ |
                // /                        @ @@             !         @ @ @ @ @ @ @ @|
                //                          !@@!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!
                Plane plane = new Plane(Vector3.forward, Vector3.zero); //mouseCurrent plane orientation

                // Shape actions with something selected, a brush, the imported display, or AR
                // without editing, use a plane tied to the selection. Camera actions use the plane
                // through the origin facing world forward.
                if ((ShapeManager.Instance.selectedShapes.Count > 0 || VoxelPersistance.BrushTransformObject != null ||
                     ShapeManager.Instance.designDisplaySelected || (ARManager.Instance != null && ARManager.Instance.isAREnabled && ARManager.Instance.arMode == ARManager.ARMode.NoEditing)) &&
                    ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraOrbit &&
                    ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraPan &&
                    ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraZoom)
                {
                    if (ShapeManager.Instance.mode == EnuManipulationMode.RovingControls)
                    {
                        // The plane normal is the selection's world rotation applied to the look
                        // rotation of the control forward and up vectors.
                        Vector3 planeNormal = ShapeManager.Instance.currentSelectionWorldRotation * Quaternion.LookRotation(ShapeManager.Instance.selectionControlsForwardNormalised, ShapeManager.Instance.selectionControlsUpNormalised) * Vector3.forward;

                        if (ShapeManager.Instance.IsGlobalPosition)
                        {
                            Bounds tmpBound = ShapeManager.Instance.currentSelectionBounds;
                            // The plane passes through the top-left corner of the selection
                            // bounds. Centre (0,0,0), extents (2,1,0.5) and top-left (-1,1,0) give
                            // (-2,1,0).
                            Vector3 localTopLeft = ShapeManager.Instance.currentSelectionBounds.center +
                                                   Vector3.Scale(ShapeManager.Instance.currentSelectionBounds.extents, ShapeManager.Instance.selectionTopLeftNormalised);
                        
                            plane = new Plane(planeNormal, localTopLeft);
                        }
                        else
                        {
                            GameObject groupKing = ShapeManager.Instance.GetGroupKing("");
                            if (groupKing != null)
                            {
                                // In local mode the same corner is taken in the group king's space
                                // and moved to world space by its matrix.
                                Matrix4x4 m = groupKing.transform.localToWorldMatrix;
                                Vector3 localTopLeft =
                                    m.MultiplyPoint(
                                        ShapeManager.Instance.currentSelectionBounds.center +
                                        Vector3.Scale(ShapeManager.Instance.currentSelectionBounds.extents,
                                            ShapeManager.Instance.selectionTopLeftNormalised));
                                plane = new Plane(planeNormal, localTopLeft);
                                // Draws the normal in the scene view for five seconds; this has no
                                // effect on the result.
                                Debug.DrawRay(localTopLeft, planeNormal * 10, Color.black, 5);
                            }
                        }
                    }
                    else
                    {
                        //planes must have the same normal as on which the object is being editing
                        if (ShapeManager.Instance.IsGlobalPosition)
                        {
                            Bounds tmpBound = ShapeManager.Instance.currentSelectionBounds;
                            // Non-roving controls use the selection's forward as normal, through
                            // the bounds centre pushed to the bottom edge. Centre (0,0,0), extents
                            // (2,1,0.5) and up (0,1,0) give (0,-1,0).
                            plane = new Plane(ShapeManager.Instance.currentSelectionWorldRotation * Vector3.forward, ShapeManager.Instance.currentSelectionBounds.center +
                                                                                                                    Vector3.Scale(ShapeManager.Instance.currentSelectionBounds.extents, -ShapeManager.Instance.selectionControlsUpNormalised));
                        }
                        else
                        {
                            GameObject groupKing = ShapeManager.Instance.GetGroupKing("");
                            ViewShape viewShape = groupKing != null ? groupKing.GetComponent<ViewShape>() : null;
                            if (viewShape != null && viewShape.meshForCollision != null)
                            {
                                Bounds b = viewShape.meshForCollision.bounds;
                                Matrix4x4 m = groupKing.transform.localToWorldMatrix;
                                // Local mode anchors the plane on the collision mesh: its bounds
                                // centre pushed to the +z extent, in world space.
                                Vector3 p = m.MultiplyPoint(b.center + new Vector3(0, 0, b.extents.z));
                                plane = new Plane(viewShape.transform.forward,
                                    Vector3.Dot(viewShape.transform.forward, p));
                            }
                        }
                    }
                }
                else //mostly camera zooming, so ensure camera ray to point on perpendicular planet
                {
                    // Forces the rays' z direction toward the z = 0 plane. A camera at z = -10
                    // gives 1, so rays point to +z and meet the plane however the camera is
                    // tilted.
                    float correctDirection = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position.z < 0 ? 1 : -1;
                    mouseCurrent.direction = new Vector3(mouseCurrent.direction.x, mouseCurrent.direction.y, correctDirection * Mathf.Abs(mouseCurrent.direction.z));
                    mousePrevious.direction = new Vector3(mousePrevious.direction.x, mousePrevious.direction.y, correctDirection * Mathf.Abs(mousePrevious.direction.z));
                }

                float distanceToCurrentRay = 0;
                float distanceToPreviousRay = 0;

                // The chosen plane is tried first. If either ray misses, a plane through the
                // origin facing the camera is tried instead.
                if (plane.Raycast(mouseCurrent, out distanceToCurrentRay) && plane.Raycast(mousePrevious, out distanceToPreviousRay))
                {
                    mouseCurrentPos = mouseCurrent.GetPoint(distanceToCurrentRay);
                    mousePreviousPos = mousePrevious.GetPoint(distanceToPreviousRay);
                    ret = true;
                }
                else
                {
                    //orbit, move camera
                    Plane editorPlane = new Plane(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, Vector3.zero);
                    // If this fallback also misses, the method returns false and the drag step
                    // does nothing.
                    if (editorPlane.Raycast(mouseCurrent, out distanceToCurrentRay) && editorPlane.Raycast(mousePrevious, out distanceToPreviousRay))
                    {
                        mouseCurrentPos = mouseCurrent.GetPoint(distanceToCurrentRay);
                        mousePreviousPos = mousePrevious.GetPoint(distanceToPreviousRay);
                        ret = true;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// For any action other than None or orbit, the first time the pointer passes 10 pixels
        /// from the press point, the drag is marked as started and an undo snapshot of the
        /// selection is taken.
        /// </summary>
        private void DetectDragStart(Vector2 position)
        {
            if (ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.None && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraOrbit)
            {
                if (!isDragStarted)
                {
                    if ((mouseDownLocation - position).sqrMagnitude >= MAX_DRAG_THRESHOLD_FOR_TAP * MAX_DRAG_THRESHOLD_FOR_TAP)
                    {
                        isDragStarted = true;
                        // The snapshot is skipped when the importer panel is missing or active.
                        if (MeshImporter.Instance.panel != null && !MeshImporter.Instance.panel.activeSelf)
                        {
                            UndoRedoType undoRedoType = UndoRedoType.MovementUndo;

                            if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate ||
                                ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3D ||
                                ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dfree ||
                                ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dx ||
                                ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dy ||
                                ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dz)
                            {
                                // Rotations record a rotation undo and scaling a resize undo;
                                // anything else records a movement undo.
                                undoRedoType = UndoRedoType.RotationUndo;
                            }
                            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Scale)
                            {
                                undoRedoType = UndoRedoType.ResizeUndo;
                            }

                            // Step arrows (any direction above None) and the three single-axis
                            // rotations are recorded as precision UI changes.
                            PrecisionType precisionType = DimensionsManager.Instance.DragStepMoveType > MoveDirectionType.None ? PrecisionType.PrecisionUI : PrecisionType.NoPrecisionUI;

                            if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dx ||
                                ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dy ||
                                ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dz)
                            {
                                precisionType = PrecisionType.PrecisionUI;
                            }

                            ShapeManager.Instance.AddSelectedAndChildrenToUndo(undoRedoType, precisionType);
                            if (HighlightManager.Instance != null)
                            {
                                // The 3D highlight is hidden while dragging; OnDragEnd brings it
                                // back in learn mode.
                                HighlightManager.Instance.Hide3DHighlightTemporarily();
                            }
                        }
                    }
                }
            }
        }

        private void DoDragAction(Vector2 position, Vector2 delta, Vector3 mouseCurrentPos, Vector3 mousePreviousPos)
        {
            DesignInfo design = ShapeManager.Instance.GetDesign();
            if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Move)
            {
                // Holding LeftShift turns a move into an on-axis move.
                bool forceAxisMove = GetKey(KeyCode.LeftShift);
                if (ARManager.Instance != null && ARManager.Instance.isAREnabled && ARManager.Instance.arMode == ARManager.ARMode.NoEditing)
                {
                    // In AR without editing, the whole canvas and the world root move by the drag
                    // projected onto the canvas right and up vectors. With right (1,0,0) and up
                    // (0,1,0), a drag of (0.3,0.2,0.5) moves them by (0.3,0.2,0).
                    Vector3 b = ((RectTransform) ShapeManager.Instance.shapeCanvas.canvas.transform).localToWorldMatrix.MultiplyVector(ShapeManager.Instance.selectionControlsRightNormalised).normalized;
                    Vector3 c = ((RectTransform) ShapeManager.Instance.shapeCanvas.canvas.transform).localToWorldMatrix.MultiplyVector(ShapeManager.Instance.selectionControlsUpNormalised).normalized;
                    Vector3 distanceV3 = mouseCurrentPos - mousePreviousPos;
                    Vector3 movement = Vector3.Dot(distanceV3, b) * b + Vector3.Dot(distanceV3, c) * c;
                    ShapeManager.Instance.shapeCanvas.canvas.transform.position += movement;
                    World.Instance.transform.parent.position += movement;
                    ShapeManager.Instance.CalculateBounds();
                }
                else if (forceAxisMove)
                {
                    ShapeManager.Instance.MoveShape(mouseCurrentPos, mousePreviousPos, DragMoveType.OnAxis);
                }
                else
                {
                    if (DimensionsManager.Instance.IsMovingOnPlane)
                    {
                        Vector3 distanceToMove = mouseCurrentPos - mousePreviousPos;
                        // Very small steps are ignored. The threshold scales with the canvas: a
                        // scale of 2 gives 0.02 world units.
                        if (distanceToMove.magnitude > 0.01f * ShapeManager.Instance.shapeCanvas.canvas.transform.localScale.x)
                        {
                            // The first qualifying step locks the dominant axis until the release
                            // clears IsAxisLocked. Ties go to forward first, then up.
                            if (!DimensionsManager.Instance.IsAxisLocked)
                            {
                                GameObject groupKing = ShapeManager.Instance.GetGroupKing("");
                                if (groupKing != null)
                                {
                                    DimensionsManager.Instance.IsAxisLocked = true;
                                    
                                    // Global positioning uses world axes; local positioning uses
                                    // the group king's axes.
                                    Vector3 right = ShapeManager.Instance.IsGlobalPosition ? Vector3.right : groupKing.transform.right;
                                    Vector3 forward = ShapeManager.Instance.IsGlobalPosition ? Vector3.forward : groupKing.transform.forward;
                                    Vector3 up = ShapeManager.Instance.IsGlobalPosition ? Vector3.up : groupKing.transform.up;
                                    
                                    Vector3 forwardCurrent = Vector3.Project(distanceToMove, forward);
                                    Vector3 upCurrent = Vector3.Project(distanceToMove, up);
                                    Vector3 rightCurrent = Vector3.Project(distanceToMove, right);

                                    if (forwardCurrent.magnitude >= upCurrent.magnitude && forwardCurrent.magnitude >= rightCurrent.magnitude)
                                    {
                                        DimensionsManager.Instance.LockedAxis = forward;
                                    }
                                    else if (upCurrent.magnitude >= forwardCurrent.magnitude && upCurrent.magnitude >= rightCurrent.magnitude)
                                    {
                                        DimensionsManager.Instance.LockedAxis = up;
                                    }
                                    else
                                    {
                                        DimensionsManager.Instance.LockedAxis = right;
                                    }
                                }
                            }
                            
                            ShapeManager.Instance.MoveShape(mouseCurrentPos, mousePreviousPos, DragMoveType.OnPlane);

                            // Shaper designs hide the manipulation icons and show both
                            // displacement labels while moving on a plane.
                            if (design != null && DesignInfo.IsShaperEditor(design.designType))
                            {
                                ShapeManager.Instance.HideManipulationIcons();
                                if (DimensionsManager.Instance.IsDimensionsEnabled)
                                {
                                    DimensionsManager.Instance.InitDisplacementUI();
                                    if (DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementX] != null)
                                    {
                                        DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementX].gameObject.SetActive(true);
                                    }
                                    if (DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementY] != null)
                                    {
                                        DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementY].gameObject.SetActive(true);
                                    }
                                }
                            }
                        }
                    }
                    else if (DimensionsManager.Instance.DragStepMoveType > MoveDirectionType.None)
                    {
                        // Step move: drag distance along the arrow accumulates, and each whole
                        // step crossed moves the shape one step.
                        Vector3 dirMouseMove = mouseCurrentPos - mousePreviousPos;
                        GameObject groupKing = ShapeManager.Instance.GetGroupKing("");
                        float dragDisp = 0f;
                        Vector3 moveLocalDir = Vector3.zero;
                        MoveDirectionType dirForAccumulatorChange = MoveDirectionType.None;
                        Vector3 inverseScale = Vector3.one;

                        if (ShapeManager.Instance.IsGlobalPosition)
                        {
                            switch (DimensionsManager.Instance.DragStepMoveType)
                            {
                                case MoveDirectionType.Up:
                                    moveLocalDir = Vector3.Scale(ShapeManager.Instance.selectionControlsUpNormalised, inverseScale);
                                    dirForAccumulatorChange = MoveDirectionType.Down;
                                    break;
                                
                                case MoveDirectionType.Down:
                                    moveLocalDir = -Vector3.Scale(ShapeManager.Instance.selectionControlsUpNormalised, inverseScale);
                                    dirForAccumulatorChange = MoveDirectionType.Up;
                                    break;
                                
                                case MoveDirectionType.Right:
                                    moveLocalDir = Vector3.Scale(ShapeManager.Instance.selectionControlsRightNormalised, inverseScale);
                                    dirForAccumulatorChange = MoveDirectionType.Left;
                                    break;
                                
                                case MoveDirectionType.Left:
                                    moveLocalDir = -Vector3.Scale(ShapeManager.Instance.selectionControlsRightNormalised, inverseScale);
                                    dirForAccumulatorChange = MoveDirectionType.Right;
                                    break;
                            }
                        }
                        else if (groupKing != null)
                        {
                            // Any axis with a negative scale has its unit direction flipped, so
                            // after the group king's matrix the direction still points the way the
                            // arrow does.
                            if (groupKing.transform.localScale.x < 0 || groupKing.transform.localScale.y < 0 || groupKing.transform.localScale.z < 0)
                            {
                                inverseScale = new Vector3(groupKing.transform.localScale.x > 0 ? inverseScale.x : -inverseScale.x,
                                                            groupKing.transform.localScale.y > 0 ? inverseScale.y : -inverseScale.y,
                                                            groupKing.transform.localScale.z > 0 ? inverseScale.z : -inverseScale.z);
                            }
                            
                            switch (DimensionsManager.Instance.DragStepMoveType)
                            {
                                case MoveDirectionType.Up:
                                    moveLocalDir = groupKing.transform.localToWorldMatrix.MultiplyVector(Vector3.Scale(ShapeManager.Instance.selectionControlsUpNormalised, inverseScale));
                                    dirForAccumulatorChange = MoveDirectionType.Down;
                                    break;
                                
                                case MoveDirectionType.Down:
                                    moveLocalDir = -groupKing.transform.localToWorldMatrix.MultiplyVector(Vector3.Scale(ShapeManager.Instance.selectionControlsUpNormalised, inverseScale));
                                    dirForAccumulatorChange = MoveDirectionType.Up;
                                    break;
                                
                                case MoveDirectionType.Right:
                                    moveLocalDir = groupKing.transform.localToWorldMatrix.MultiplyVector(Vector3.Scale(ShapeManager.Instance.selectionControlsRightNormalised, inverseScale));
                                    dirForAccumulatorChange = MoveDirectionType.Left;
                                    break;
                                
                                case MoveDirectionType.Left:
                                    moveLocalDir = -groupKing.transform.localToWorldMatrix.MultiplyVector(Vector3.Scale(ShapeManager.Instance.selectionControlsRightNormalised, inverseScale));
                                    dirForAccumulatorChange = MoveDirectionType.Right;
                                    break;
                                
                            }
                        }
                        
                        // The cosine between the drag and the arrow, from -1 to 1, so only motion
                        // along the arrow counts.
                        dragDisp = Vector3.Dot(dirMouseMove.normalized, moveLocalDir.normalized);
                        
                        StepMoveUI stepMoveUI = DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.Move] as StepMoveUI;
                        
                        // Adds the signed length along the arrow. A drag of 0.5 at a cosine of 0.8
                        // adds 0.4.
                        float newAccumulatorValue = DimensionsManager.Instance.StepMoveDragAccumulator + dragDisp * dirMouseMove.magnitude;
                        if (stepMoveUI != null)
                        {
                            // beforeAccumulatedArea is computed from the new total and
                            // afterAccumulatedArea from the old one, both in steps of
                            // CurrentStepLength times the canvas scale. With a 0.1 step and scale
                            // 2, going from 0.35 to 0.55 gives 2.75 and 1.75; their integer parts
                            // differ, so one step fires.
                            float beforeAccumulatedArea = newAccumulatorValue / (stepMoveUI.CurrentStepLength * ShapeManager.Instance.shapeCanvas.canvas.transform.lossyScale.x);
                            float afterAccumulatedArea = DimensionsManager.Instance.StepMoveDragAccumulator / (stepMoveUI.CurrentStepLength * ShapeManager.Instance.shapeCanvas.canvas.transform.lossyScale.x);
                            if ((int) beforeAccumulatedArea != (int) afterAccumulatedArea)
                            {
                                for (int i = 0; i < Mathf.Abs(beforeAccumulatedArea - afterAccumulatedArea); ++i)
                                {
                                    // A growing total steps along the arrow; a shrinking total
                                    // steps the opposite way.
                                    stepMoveUI.MoveAlongGivenAxis(beforeAccumulatedArea > afterAccumulatedArea ? DimensionsManager.Instance.DragStepMoveType : dirForAccumulatorChange);
                                }

                                stepMoveUI.HideOtherArrows(DimensionsManager.Instance.DragStepMoveType);
                            }
                        }

                        DimensionsManager.Instance.StepMoveDragAccumulator = newAccumulatorValue;
                        // Shaper designs show the displacement label for the axis being moved: X
                        // for the up and down arrows, Y for the left and right arrows.
                        if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Move && design != null && DesignInfo.IsShaperEditor(design.designType))
                        {
                            ShapeManager.Instance.HideManipulationIcons();
                            if (DimensionsManager.Instance.IsDimensionsEnabled)
                            {
                                DimensionsManager.Instance.InitDisplacementUI();
                                
                                switch (DimensionsManager.Instance.DragStepMoveType)
                                {
                                    case MoveDirectionType.Up :
                                    case MoveDirectionType.Down :
                                        if (DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementX] != null)
                                        {
                                            DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementX].gameObject.SetActive(true);
                                        }
                                        break;
                                    
                                    case MoveDirectionType.Left :
                                    case MoveDirectionType.Right :
                                        if (DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementY] != null)
                                        {
                                            DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementY].gameObject.SetActive(true);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Free move: with no plane or step mode, the shape follows the projected
                        // pointer.
                        ShapeManager.Instance.MoveShape(mouseCurrentPos, mousePreviousPos, DragMoveType.FreeMove);
                        if (design != null && DesignInfo.IsShaperEditor(design.designType))
                        {
                            ShapeManager.Instance.HideManipulationIcons();
                            if (DimensionsManager.Instance.IsDimensionsEnabled)
                            {
                                DimensionsManager.Instance.InitDisplacementUI();
                                
                                if (DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementX] != null)
                                {
                                    DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementX].gameObject.SetActive(true);
                                }
                                if (DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementY] != null)
                                {
                                    DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementY].gameObject.SetActive(true);
                                }
                            }
                        }
                    }
                }
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Scale)
            {
                // Scaling has four modes in order: voxel selections, step arrows, proportional
                // radial scaling from the screen position, then free scaling between the world
                // points.
                if (design != null && design.designType == EnuDesignType.Voxel)
                {
                    World.Instance.modifyTerrain.ScaleShape(mouseCurrentPos, mousePreviousPos);
                }
                else if (DimensionsManager.Instance.DragStepMoveType > MoveDirectionType.None)
                {
                    Vector3 dirMouseMove = mouseCurrentPos - mousePreviousPos;
                    GameObject groupKing = ShapeManager.Instance.GetGroupKing("");
                    float dragDisp = 0f;
                    Vector3 moveLocalDir = Vector3.zero;
                    Vector3 inverseScale = Vector3.one;
                        
                    if (ShapeManager.Instance.IsGlobalPosition)
                    {
                        switch (DimensionsManager.Instance.DragStepMoveType)
                        {
                            case MoveDirectionType.Up:
                                moveLocalDir = Vector3.Scale(ShapeManager.Instance.selectionControlsUpNormalised, inverseScale);
                                break;
                                
                            case MoveDirectionType.Down:
                                moveLocalDir = -Vector3.Scale(ShapeManager.Instance.selectionControlsUpNormalised, inverseScale);
                                break;
                                
                            case MoveDirectionType.Right:
                                moveLocalDir = Vector3.Scale(ShapeManager.Instance.selectionControlsRightNormalised, inverseScale);
                                break;
                                
                            case MoveDirectionType.Left:
                                moveLocalDir = -Vector3.Scale(ShapeManager.Instance.selectionControlsRightNormalised, inverseScale);
                                break;
                        }
                    }
                    else if (groupKing != null)
                    {
                        if (groupKing.transform.localScale.x < 0 || groupKing.transform.localScale.y < 0 || groupKing.transform.localScale.z < 0)
                        {
                            inverseScale = new Vector3(groupKing.transform.localScale.x > 0 ? inverseScale.x : -inverseScale.x,
                                                        groupKing.transform.localScale.y > 0 ? inverseScale.y : -inverseScale.y,
                                                        groupKing.transform.localScale.z > 0 ? inverseScale.z : -inverseScale.z);
                        }
                        
                        switch (DimensionsManager.Instance.DragStepMoveType)
                        {
                            case MoveDirectionType.Up:
                                moveLocalDir = groupKing.transform.localToWorldMatrix.MultiplyVector(Vector3.Scale(ShapeManager.Instance.selectionControlsUpNormalised, inverseScale));
                                break;
                                
                            case MoveDirectionType.Down:
                                moveLocalDir = -groupKing.transform.localToWorldMatrix.MultiplyVector(Vector3.Scale(ShapeManager.Instance.selectionControlsUpNormalised, inverseScale));
                                break;
                                
                            case MoveDirectionType.Right:
                                moveLocalDir = groupKing.transform.localToWorldMatrix.MultiplyVector(Vector3.Scale(ShapeManager.Instance.selectionControlsRightNormalised, inverseScale));
                                break;
                                
                            case MoveDirectionType.Left:
                                moveLocalDir = -groupKing.transform.localToWorldMatrix.MultiplyVector(Vector3.Scale(ShapeManager.Instance.selectionControlsRightNormalised, inverseScale));
                                break;
                        }
                    }

                    dragDisp = Vector3.Dot(dirMouseMove.normalized, moveLocalDir.normalized);

                    ScaleArrowUI scaleArrowUI = DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.ScaleArrow] as ScaleArrowUI;
                    float newAccumulatorValue = DimensionsManager.Instance.StepMoveDragAccumulator + dragDisp * dirMouseMove.magnitude;
                    if (scaleArrowUI != null)
                    {
                        // Step counts are truncated toward zero. With a 0.1 step at scale 1, a
                        // total of 0.25 gives 2 steps, and the edge is set to 0.2 plus the cached
                        // starting size; a total of -0.15 gives -1 step.
                        int beforeAccumulatedArea = (int) (newAccumulatorValue / (scaleArrowUI.CurrentStepLength * ShapeManager.Instance.shapeCanvas.canvas.transform.lossyScale.x));
                        int afterAccumulatedArea = (int) (DimensionsManager.Instance.StepMoveDragAccumulator / (scaleArrowUI.CurrentStepLength * ShapeManager.Instance.shapeCanvas.canvas.transform.lossyScale.x));
                        if (beforeAccumulatedArea != afterAccumulatedArea)
                        {
                            // The target is an absolute size from the cached start, so repeated
                            // steps do not compound rounding.
                            ShapeManager.Instance.ScaleShapeByEdge(beforeAccumulatedArea * scaleArrowUI.CurrentStepLength + ShapeManager.Instance.CachedOriginScaleValue, DimensionsManager.Instance.DragStepMoveType);
                            scaleArrowUI.HideOtherArrows(DimensionsManager.Instance.DragStepMoveType);
                        }

                    }

                    DimensionsManager.Instance.StepMoveDragAccumulator = newAccumulatorValue;
                }
                else if (ShapeManager.Instance.GetOptionScaleProportional())
                {
                    ShapeManager.Instance.ScaleShapeRadialProportional(position);
                }
                else
                {
                    ShapeManager.Instance.ScaleShape(mouseCurrentPos, mousePreviousPos);
                }

                // Shaper designs show the width and height labels while scaling.
                if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Scale && design != null && DesignInfo.IsShaperEditor(design.designType))
                {
                    ShapeManager.Instance.HideManipulationIcons();
                    if (DimensionsManager.Instance.IsDimensionsEnabled)
                    {
                        DimensionsManager.Instance.InitDimensionUI();
                        if (DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.Width] != null)
                        {
                            DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.Width].gameObject.SetActive(true);
                        }
                        if (DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.Height])
                        {
                            DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.Height].gameObject.SetActive(true);
                        }
                    }
                }
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate)
            {
                // Planar rotation: voxel selections rotate about the control forward vector; other
                // designs use the shape manager.
                if (design != null && design.designType == EnuDesignType.Voxel)
                {
                    World.Instance.modifyTerrain.RotateShape(mouseCurrentPos, mousePreviousPos, ShapeManager.Instance.selectionControlsForwardNormalised);
                }
                else
                {
                    ShapeManager.Instance.RotateShape(mouseCurrentPos, mousePreviousPos);
                }

                if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate && design != null && DesignInfo.IsShaperEditor(design.designType))
                {
                    ShapeManager.Instance.HideManipulationIcons();
                    if (DimensionsManager.Instance.IsDimensionsEnabled)
                    {
                        if (DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.Rotate] != null)
                        {
                            DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.Rotate].gameObject.SetActive(true);
                        }
                    }
                    
                    PrecisionToolUIManager.Instance.UpdateUI(PrecisionUIType.Rotation);
                    
                    // Planar rotation clears every highlighted axis on the rotation handles.
                    if (ShapeManager.Instance.IsRotationHandlesOn)
                    {
                        ShapeManager.Instance.CachedRotationHandler.SetAllAxis(false);
                    }
                }
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Shear)
            {
                ShapeManager.Instance.ShearShape(mouseCurrentPos, mousePreviousPos);
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Extrude)
            {
                if (design != null && design.designType == EnuDesignType.Voxel)
                {
                    World.Instance.modifyTerrain.ExtrudeShape(mouseCurrentPos, mousePreviousPos);
                }
                else
                {
                    ShapeManager.Instance.ExtrudeShape(mouseCurrentPos, mousePreviousPos);
                }
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Raise)
            {
                if (design != null && design.designType == EnuDesignType.Voxel)
                {
                    World.Instance.modifyTerrain.RaiseShape(mouseCurrentPos, mousePreviousPos);
                }
                else
                {
                    ShapeManager.Instance.RaiseShape(mouseCurrentPos, mousePreviousPos);
                }
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3D)
            {
                if (design != null && design.designType == EnuDesignType.Voxel)
                {
                    World.Instance.modifyTerrain.RotateShape(mouseCurrentPos, mousePreviousPos, ShapeManager.Instance.selectionControlsForwardNormalised);
                }
                else
                {
                    // A Vector3.one axis argument is used for rotation not tied to a single axis,
                    // here and for free rotation below.
                    ShapeManager.Instance.RotateShape3D(mouseCurrentPos, mousePreviousPos, Vector3.one);
                    PrecisionToolUIManager.Instance.UpdateUI(PrecisionUIType.Rotation);
                }
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dx)
            {
                // Single-axis rotations also show a floating angle readout at the pointer,
                // coloured per axis: red for x, lime for y, blue for z.
                ShapeManager.Instance.RotateShape3D(mouseCurrentPos, mousePreviousPos, Vector3.right, false);
                PrecisionToolUIManager.Instance.UpdateUI(PrecisionUIType.Rotation);
                PrecisionToolUIManager.Instance.InitFloatingUI(position, ShapeManager.Instance.CachedRotationDelta, Colours.Instance.warmRed);
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dy)
            {
                ShapeManager.Instance.RotateShape3D(mouseCurrentPos, mousePreviousPos, Vector3.up, false);
                PrecisionToolUIManager.Instance.UpdateUI(PrecisionUIType.Rotation);
                PrecisionToolUIManager.Instance.InitFloatingUI(position, ShapeManager.Instance.CachedRotationDelta, Colours.Instance.lime);
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dz)
            {
                ShapeManager.Instance.RotateShape3D(mouseCurrentPos, mousePreviousPos, Vector3.forward, false);
                PrecisionToolUIManager.Instance.UpdateUI(PrecisionUIType.Rotation);
                PrecisionToolUIManager.Instance.InitFloatingUI(position, ShapeManager.Instance.CachedRotationDelta, Colours.Instance.brightBlueGuides);
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dfree)
            {
                ShapeManager.Instance.RotateShape3D(mouseCurrentPos, mousePreviousPos, Vector3.one, false);
                PrecisionToolUIManager.Instance.UpdateUI(PrecisionUIType.Rotation);
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraOrbit)
            {
                // Orbiting uses the raw screen delta, not the world points, and is blocked by a
                // tutorial orbit lock, a presentation or a locked game camera.
                if (PopupTutorials.Instance.ActiveTutorial != null && PopupTutorials.Instance.ActiveTutorial.lockCameraOrbit)
                {
                    return;
                }

                if (AnnotationsManager.Instance.isPresenting)
                {
                    return;
                }

                if (!GameMaker.Instance.ActiveGame || !GameMaker.Instance.ActiveGame.cameraLocked)
                {
                    // The importer camera wins over the capture camera, which wins over the editor
                    // camera.
                    if (MeshImporter.Instance.CurrentObject != null)
                    {
                        MeshImporter.Instance.modelCamera.GetComponent<CameraOrbit>().DoOrbit(delta);
                    }
                    else if (ShapeCapture.Instance.rootPanel.activeSelf)
                    {
                        ShapeCapture.Instance.CurrentCamera.GetComponent<CameraOrbit>().DoOrbit(delta);
                    }
                    else
                    {
                        ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().DoOrbit(delta);
                    }
                }
            }
        }

        public void FixedUpdate()
        {
            HandleRightStick();
        }

        private void HandleRightStick()
        {
            if (GameMaker.Instance.ActiveGame != null)
            {
                if (!GameMaker.Instance.ActiveGame.cameraLocked)
                {
                }
            }
        }

        void OnDragMF(Vector3 position, Vector3 previousPosition, int id)
        {
            // The image editor pans by the raw screen delta and the shape editor path below still
            // runs.
            if (ImageEditor.Instance != null)
            {
                ImageEditor.Instance.OnBackgroundDragged(null, position - previousPosition);
            }

            if (ShapeManager.Instance == null || (!ShapeManager.Instance.isEditorEnabled && MeshImporter.Instance.CurrentObject == null))
            {
                return;
            }

            if (PopupTutorials.Instance.ActiveTutorial != null && PopupTutorials.Instance.ActiveTutorial.lockCameraPan)
            {
                return;
            }

            // Set before the three-finger check, so it becomes true even when that check ends the
            // pan.
            isDragMFStarted = true;

            if (Input.touchCount > 2)
            {
                return; //if three or more finger are used
            }

            // Real multi-finger drags set the pan flag from whether the editor camera or an
            // imported object is active. Simulated calls keep the caller's flag.
            if (!isCurrentInputSimulated)
            {
                isMouse3DownOnCanvas = ReferenceManagerSplash.Instance.editorShapesCamera.enabled || MeshImporter.Instance.CurrentObject != null;
            }

            Vector3 worldPosCurrent = Vector3.zero;
            Vector3 worldPosPrevious = Vector3.zero;
            Ray currentRay = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(position);
            Ray previousRay = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(previousPosition);
            // The pan plane faces the camera at the orbit distance ahead of it. The importer and
            // capture cameras use their orbit target pushed forward by the distance.
            Plane plane = new Plane(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, ReferenceManagerSplash.Instance.editorShapesCamera.transform.position + (ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward * ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().distance));
            if (MeshImporter.Instance.CurrentObject != null)
            {
                currentRay = MeshImporter.Instance.modelCamera.ScreenPointToRay(position);
                previousRay = MeshImporter.Instance.modelCamera.ScreenPointToRay(previousPosition);
                plane = new Plane(MeshImporter.Instance.modelCamera.transform.forward, MeshImporter.Instance.modelCamera.GetComponent<CameraOrbit>().target.position + (MeshImporter.Instance.modelCamera.transform.forward * MeshImporter.Instance.modelCamera.GetComponent<CameraOrbit>().distance));
            }
            else if (ShapeCapture.Instance.rootPanel.activeSelf)
            {
                currentRay = ShapeCapture.Instance.CurrentCamera.ScreenPointToRay(position);
                previousRay = ShapeCapture.Instance.CurrentCamera.ScreenPointToRay(previousPosition);
                plane = new Plane(ShapeCapture.Instance.CurrentCamera.transform.forward, ShapeCapture.Instance.CurrentCamera.GetComponent<CameraOrbit>().target.position + (ShapeCapture.Instance.CurrentCamera.transform.forward * ShapeCapture.Instance.CurrentCamera.GetComponent<CameraOrbit>().distance));
            }

            float distanceToCurrentRay = 0f, distanceToPreviousRay = 0f;
            // If either ray misses, both points stay at zero and the shift is zero.
            if (plane.Raycast(currentRay, out distanceToCurrentRay) && plane.Raycast(previousRay, out distanceToPreviousRay))
            {
                worldPosCurrent = currentRay.GetPoint(distanceToCurrentRay);
                worldPosPrevious = previousRay.GetPoint(distanceToPreviousRay);
            }

            // The shift is previous minus current, the reverse of pointer motion: a pointer moving
            // +1 world unit on x gives (-1, 0, 0).
            OnPanAround(worldPosPrevious - worldPosCurrent);
        }

        void OnPinch(float pinchAmount)
        {
            if (ImageEditor.Instance != null)
            {
                // The image editor takes the negated, scaled amount and nothing else runs.
                ImageEditor.Instance.OnPinchOccurred(-pinchAmount * zoomMultiplier);
                return;
            }
            
            if (PopupTutorials.Instance.ActiveTutorial != null && PopupTutorials.Instance.ActiveTutorial.lockCameraZoom)
            {
                return;
            }

            if (AnnotationsManager.Instance.isPresenting)
            {
                return;
            }

            // Any action other than zoom is cancelled by a pinch.
            if (ShapeManager.Instance != null && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraZoom)
            {
                ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
            }

            // Editor zoom needs a canvas press or an active importer or capture view. isMFAction
            // then stops the release from acting as a tap.
            if (isMouse1DownOnCanvas || MeshImporter.Instance.CurrentObject != null || ShapeCapture.Instance.rootPanel.activeInHierarchy)
            {
                if (ShapeManager.Instance != null)
                {
                    ShapeManager.Instance.OnPinchOccurred(pinchAmount, zoomMultiplier);
                }

                if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                {
                    World.Instance.modifyTerrain.OnPinchOccurred();
                }

                isMFAction = true;
            }
            else if (isMouse1DownOn3DView && SkateboardTouchActions.Instance != null)
            {
                // Outside the canvas, on the 3D view, pinches go to the skateboard actions at ten
                // times the amount.
                SkateboardTouchActions.Instance.OnPinchOccurred(pinchAmount * 10);
            }
        }

        void OnRotate(float twistAmount)
        {
            if (PopupTutorials.Instance.ActiveTutorial != null && PopupTutorials.Instance.ActiveTutorial.lockCameraRotate)
            {
                return;
            }
            
            if (AnnotationsManager.Instance.isPresenting)
            {
                return;
            }

            // A twist cancels any action other than orbit.
            if (ShapeManager.Instance != null && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraOrbit)
            {
                ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
            }

            // A twist of twistAmount turns into a horizontal orbit of -8 times twistAmount. Example: 2 becomes
            // (-16, 0).
            var delta = new Vector2(-1 * 8 * twistAmount, 0);
            // The orbit goes to the importer, capture or editor camera in that order, unless the
            // game locks the camera.
            if (!GameMaker.Instance.ActiveGame || !GameMaker.Instance.ActiveGame.cameraLocked)
            {
                if (MeshImporter.Instance.CurrentObject != null)
                {
                    MeshImporter.Instance.modelCamera.GetComponent<CameraOrbit>().DoOrbit(delta);
                }
                else if (ShapeCapture.Instance.rootPanel.activeSelf)
                {
                    ShapeCapture.Instance.CurrentCamera.GetComponent<CameraOrbit>().DoOrbit(delta);
                }
                else
                {
                    ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().DoOrbit(delta);
                }
            }

            // Like a pinch, a twist on the canvas marks a multi-finger action so the release does
            // not select.
            if (isMouse1DownOnCanvas || MeshImporter.Instance.CurrentObject != null || ShapeCapture.Instance.rootPanel.activeInHierarchy)
            {
                if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                {
                    World.Instance.modifyTerrain.OnPinchOccurred();
                }

                isMFAction = true;
            }
        }

        void OnPanAround(Vector3 positionShift)
        {
            // Panning is ignored while AR runs unpaused or a presentation is showing.
            if (ARManager.Instance != null && ARManager.Instance.isAREnabled && !ARManager.Instance.isPaused)
            {
                return;
            }

            if (AnnotationsManager.Instance.isPresenting)
            {
                return;
            }

            if (isMouse3DownOnCanvas)
            {
                if (MeshImporter.Instance.CurrentObject != null)
                {
                    MeshImporter.Instance.modelCamera.GetComponent<CameraOrbit>().DoPan(positionShift);
                }
                else if (ShapeCapture.Instance.rootPanel.activeSelf)
                {
                    ShapeCapture.Instance.CurrentCamera.GetComponent<CameraOrbit>().DoPan(positionShift);
                }
                else
                {
                    // In the shape editor the editor camera is not panned, but voxel designs are
                    // still told about the pan.
                    if (!ShapeEditor.IsShapeEditorEnabled)
                        ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().DoPan(positionShift);

                    if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                    {
                        World.Instance.modifyTerrain.OnPanAround();
                    }
                }

                if (MeshImporter.Instance.CurrentObject == null)
                {
                    // Outside the importer, the shape manager refreshes its zoom-dependent state
                    // and records that the view changed since the last save.
                    ShapeManager.Instance.OnZoom();
                }

                isMFAction = true;
                if (MeshImporter.Instance.CurrentObject == null)
                {
                    ShapeManager.Instance.viewRotatedSinceSave = true;
                }
            }
        }

        /// <summary>
        /// Turns a trackpad scroll into one pan step from a synthesised previous cursor position. A
        /// scroll of (0.5, 0) places the previous position 20 pixels to the left of the cursor.
        /// </summary>
        void DoTrackpadScrollPan(Vector2 scrollDelta)
        {
            Vector3 position = Input.mousePosition;
            Vector3 previousPosition = position - (Vector3)(scrollDelta * trackpadPanPixelsPerScrollUnit);
            bool tempIsMouse3DownOnCanvas = isMouse3DownOnCanvas;
            bool tempIsDragMFStarted = isDragMFStarted;
            // OnDragMF raises the pan flags for this one step. The saved values are restored
            // afterwards so the scroll does not leave a pan in progress.
            OnDragMF(position, previousPosition, 0);
            isMouse3DownOnCanvas = tempIsMouse3DownOnCanvas;
            isDragMFStarted = tempIsDragMFStarted;
        }
    }
}
