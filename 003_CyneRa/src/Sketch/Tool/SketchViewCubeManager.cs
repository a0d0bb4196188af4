/*
 * Drives a view cube that is drawn by its own camera in a screen corner, and turns pointer input
 * on it into moves of the active stereo orbit camera state. The cube camera's viewport is moved
 * away from right and top safe-area insets. On touch input a tap makes the viewport grow with a
 * short animation, and a later tap outside it makes it shrink again. A highlight mesh marks the
 * face, edge or corner under the pointer, or the region that was clicked while the camera turns to
 * it. Update runs the scale animation before the highlight each frame, and the safe-area logic
 * does nothing until InitComponents has set the base viewport rect.
 */
using System.Collections.Generic;
using Custom.Tool;
using Sketch.Core;
using Sketch.Core.Cam;
using Sketch.Helper;
using Sketch.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sketch.Tool
{
    public class SketchViewCubeManager : CustomViewCubeManager
    {
        /// <summary>
        /// Phase of the touch-only viewport scaling. While the grow animation runs, the state stays
        /// Standard and _isMobileEnlargeAnimating carries the phase; it only becomes Enlarged when
        /// that animation completes.
        /// </summary>
        private enum ViewCubeScaleState
        {
            Standard,   // 原始大小
            Enlarged,   // 放大打开状态
            Shrinking,  // 收起动画
        }

        /// <summary>
        /// When left empty in the inspector, this is filled on the first camera sync from the orbit
        /// state's setting profile and then kept.
        /// </summary>
        [SerializeField]
        private Transform _orbitTargetTransform;

        /// <summary>
        /// Added to the scaled inset only when that inset is above zero, so with no insets the
        /// viewport stays at its base position.
        /// </summary>
        [SerializeField, Min(0f)]
        private float _safeAreaViewportExtraPaddingPixels = 64f;
        /// <summary>
        /// Scales the raw inset in pixels before the padding is added; the Min(1) attribute keeps
        /// it at 1 or above in the inspector.
        /// </summary>
        [SerializeField, Min(1f)]
        private float _safeAreaViewportOffsetMultiplier = 1f;
        /// <summary>
        /// Both the right and the top insets of these handlers are read, and for each axis the
        /// largest value among the active, adjusted handlers is used.
        /// </summary>
        [Header("Safe Area")]
        [SerializeField]
        private ScreenSafeAreaHandler[] _rightSideSafeAreaHandlers;

        /// <summary>
        /// Holds the handlers that currently have OnSafeAreaLayoutAdjustmentChanged attached, so
        /// that unsubscribing removes exactly those even if the inspector array changed in between.
        /// </summary>
        private readonly List<ScreenSafeAreaHandler> _subscribedSafeAreaHandlers = new List<ScreenSafeAreaHandler>();

        // ===== 放大功能 =====
        private ViewCubeScaleState _scaleState = ViewCubeScaleState.Standard;
        /// <summary>
        /// The base rect after the safe-area shift; it is the rect shown in the Standard state, and
        /// the enlarged rect is derived from it.
        /// </summary>
        private Rect _defaultViewportRect;
        private Rect _enlargedViewportRect;
        /// <summary>
        /// Progress from 0 to 1, shared by the grow and the shrink animation; a tap during a shrink
        /// mirrors it so the rect does not jump.
        /// </summary>
        private float _scaleAnimProgress;
        /// <summary>
        /// Compared against hit coordinates scaled to -1..1; an axis counts as being at the cube's
        /// boundary when its absolute value is above this.
        /// </summary>
        private const float EdgeCornerThreshold = 0.35f;
        private const float MobileViewCubeEnlargedScale = 2f;
        /// <summary>
        /// Duration in seconds of each animation; at 60 fps each frame adds about 0.0167 / 0.15 ≈
        /// 0.11 progress, so an animation takes about 9 frames.
        /// </summary>
        private const float ScaleAnimDuration = 0.15f;

        // 移动端拖拽中触摸分类
        private bool _isMobileEnlargeAnimating;
        /// <summary>
        /// Set by a press that starts the grow animation, so that releasing that same press does
        /// not also turn the camera.
        /// </summary>
        private bool _wasEnlargingTouch;

        /// <summary>
        /// Tolerance in viewport units, about 0.24 px on a 2400 px wide screen; smaller safe-area
        /// shifts do not re-apply the rect.
        /// </summary>
        private const float ViewportRectEpsilon = 0.0001f;
        private Rect _baseViewportRect;
        /// <summary>
        /// Stays false until InitComponents runs, so that an OnEnable or safe-area event that comes
        /// earlier does not use an unset base rect.
        /// </summary>
        private bool _hasBaseViewportRect;

        #region Hover Highlight

        [Header("Hover Highlight")]
        [SerializeField] private Material _highlightMaterial;

        /// <summary>
        /// Cube primitive built at init, parented under the view cube root and moved and scaled for
        /// each region.
        /// </summary>
        private GameObject _highlightObject;
        private MeshRenderer _highlightRenderer;
        /// <summary>
        /// The last region the highlight was placed for; DeactivateHighlight resets it so that the
        /// next hover places the mesh again.
        /// </summary>
        private ViewCubeFaceType _currentHoverRegion = ViewCubeFaceType.None;
        /// <summary>
        /// Reused on every hover raycast so that no new list is allocated each frame.
        /// </summary>
        private readonly List<RaycastResult> _hoverRaycastResults = new List<RaycastResult>();

        // Shared highlight sizes
        private const float HighlightFaceSize = 0.52f;
        /// <summary>
        /// Sizes are in the cube root's local units, in which the cube spans -0.5..0.5 on each
        /// axis; an edge bar is 0.52 long and 0.12 thick.
        /// </summary>
        private const float HighlightEdgeLength = 0.52f;
        private const float HighlightEdgeThickness = 0.12f;
        private const float HighlightCornerSize = 0.2f;
        /// <summary>
        /// Thickness of a face slab and the distance the highlight stands out from the cube
        /// surface; the same value is also used as the aspect-ratio tolerance in InitComponents.
        /// </summary>
        private const float HighlightOffset = 0.01f;

        #endregion
        /// <summary>
        /// Region picked by a click; while set, it keeps the highlight on that region during the
        /// camera's slerp, ahead of any hover logic.
        /// </summary>
        private ViewCubeFaceType _lerpTargetRegion = ViewCubeFaceType.None;

        #region Init / CleanUp
        protected override void InitComponents()
        {
            var aCam = Camera.main;
            // An aspect within 0.01 of 4:3 (about 1.323 to 1.343) gets a rect that starts further
            // left and higher up than on other screens.
            if (aCam != null && Mathf.Abs(aCam.aspect - (4f / 3f)) < HighlightOffset)
            {
                Debug.Log($"[{nameof(SketchViewCubeManager)}]: {aCam.name}.aspect = {aCam.aspect}, Screen is 4:3");
                _baseViewportRect = new Rect(0.755f, 0.85f, 1f, 1f);
            }
            else
            {
                if (aCam != null)
                {
                    Debug.Log($"[{nameof(SketchViewCubeManager)}]: {aCam.name}.aspect = {aCam.aspect}, Screen is NOT 4:3");
                }
                else
                {
                    Debug.Log($"[{nameof(SketchViewCubeManager)}]: Main camera is missing, using default view cube viewport");
                }
                _baseViewportRect = new Rect(0.8f, 0.8f, 1f, 1f);
            }
            // Must be set before ApplySafeAreaViewportOffset below, which returns early while this
            // flag is false.
            _hasBaseViewportRect = true;
            _defaultViewportRect = _baseViewportRect;
            // The visual camera gets its base rect before base.InitComponents runs and before the
            // safe-area shift is worked out.
            if (_viewCubeVisualCamera != null)
            {
                _viewCubeVisualCamera.rect = _defaultViewportRect;
            }
            base.InitComponents();
            SetFollowCam(SketchCameraManager.Instance.StereoCamera);

            CreateHighlightObject();
            // Forced so that the rect and the enlarged rect are applied even when the safe-area
            // result equals the base rect and the equality shortcut would skip them.
            ApplySafeAreaViewportOffset(true);
            // Runs last so that the scale state restarts at Standard over the default rect that
            // the safe-area step has just set.
            ApplyMobileViewCubeScale();
        }

        protected override void CleanUp()
        {
            // Handlers are detached before the base cleanup so that no layout event reaches this
            // object while it is being torn down.
            UnsubscribeSafeAreaHandlers();
            base.CleanUp();
            if (_highlightObject != null)
            {
                Destroy(_highlightObject);
            }
        }

        private void OnEnable()
        {
            // Subscribing again on each enable follows the OnDisable unsubscribe; layout changes
            // missed while disabled are then picked up by the recalculation below.
            SubscribeSafeAreaHandlers();

            if (_hasBaseViewportRect)
            {
                ApplySafeAreaViewportOffset(false);
            }
        }

        private void OnDisable()
        {
            UnsubscribeSafeAreaHandlers();
        }

        /// <summary>
        /// On mouse input nothing here applies and the viewport stays at the default rect. On touch
        /// input it rebuilds the enlarged rect and drops any half-finished animation.
        /// </summary>
        private void ApplyMobileViewCubeScale()
        {
            if (PlatformDetectionHelper.UseMouseInput) return;
            if (_viewCubeVisualCamera == null) return;

            RebuildEnlargedViewportRect();

            // 重置状态（每次InitComponents执行时都确保干净的状态）
            _scaleState = ViewCubeScaleState.Standard;
            _scaleAnimProgress = 0f;
            _isMobileEnlargeAnimating = false;
            _viewCubeVisualCamera.rect = _defaultViewportRect;
        }

        /// <summary>
        /// Moves the grow or shrink animation forward by one frame, then checks for a tap that
        /// should collapse an enlarged cube. The grow branch comes first, so a tap during a shrink,
        /// which sets the grow flag, takes over at once.
        /// </summary>
        private void UpdateMobileViewCubeScale()
        {
            if (PlatformDetectionHelper.UseMouseInput) return;
            if (_viewCubeVisualCamera == null) return;

            // ===== 触摸开始时的动画 =====
            if (_isMobileEnlargeAnimating)
            {
                _scaleAnimProgress += Time.deltaTime / ScaleAnimDuration;
                // Progress is capped at 1 and the state becomes Enlarged only here, which is what
                // allows the collapse check below to run on the following taps.
                if (_scaleAnimProgress >= 1f)
                {
                    _scaleAnimProgress = 1f;
                    _isMobileEnlargeAnimating = false;
                    _scaleState = ViewCubeScaleState.Enlarged;
                }
                // The rect is set even on the finishing frame, so it ends exactly at the enlarged
                // rect when progress is 1.
                _viewCubeVisualCamera.rect = LerpRect(_defaultViewportRect, _enlargedViewportRect, _scaleAnimProgress);
            }
            // ===== 收起动画 =====
            else if (_scaleState == ViewCubeScaleState.Shrinking)
            {
                _scaleAnimProgress += Time.deltaTime / ScaleAnimDuration;
                if (_scaleAnimProgress >= 1f)
                {
                    _scaleAnimProgress = 1f;
                    _scaleState = ViewCubeScaleState.Standard;
                    // On completion the exact default rect is set rather than the interpolated
                    // one.
                    _viewCubeVisualCamera.rect = _defaultViewportRect;
                }
                else
                {
                    _viewCubeVisualCamera.rect = LerpRect(_enlargedViewportRect, _defaultViewportRect, _scaleAnimProgress);
                }
            }

            // ===== 放大打开后的下一次点击：检测是否点空白区域以收回 =====
            if (_scaleState == ViewCubeScaleState.Enlarged &&
                !IsInteracting &&
                Input.GetMouseButtonDown(0))
            {
                // A tap inside the enlarged rect leaves it open; a base-class interaction in
                // progress (IsInteracting) blocks the collapse as well.
                if (!IsPointerInsideViewCubeRect(Input.mousePosition))
                {
                    _scaleState = ViewCubeScaleState.Shrinking;
                    _scaleAnimProgress = 0f;
                }
            }
        }

        /// <summary>
        /// Converts the current camera rect from viewport fractions to pixels. Both that rect and
        /// Input.mousePosition have their origin at the bottom left, so Contains compares like with
        /// like; a width of 1 from x=0.6 on a 1920 px screen spans 1152 to 3072 px.
        /// </summary>
        private bool IsPointerInsideViewCubeRect(Vector2 screenPos)
        {
            var rect = _viewCubeVisualCamera.rect;
            var screenRect = new Rect(
                rect.x * Screen.width, rect.y * Screen.height,
                rect.width * Screen.width, rect.height * Screen.height);
            return screenRect.Contains(screenPos);
        }

        /// <summary>
        /// Interpolates each of x, y, width and height on its own; Mathf.Lerp clamps t to 0..1.
        /// </summary>
        private static Rect LerpRect(Rect a, Rect b, float t)
        {
            return new Rect(
                Mathf.Lerp(a.x, b.x, t),
                Mathf.Lerp(a.y, b.y, t),
                Mathf.Lerp(a.width, b.width, t),
                Mathf.Lerp(a.height, b.height, t));
        }

        private void SubscribeSafeAreaHandlers()
        {
            // Detaching first means that calling this twice does not attach the handler delegate
            // twice.
            UnsubscribeSafeAreaHandlers();

            if (_rightSideSafeAreaHandlers == null)
            {
                return;
            }

            for (int i = 0; i < _rightSideSafeAreaHandlers.Length; i++)
            {
                var handler = _rightSideSafeAreaHandlers[i];
                // Null entries are skipped, and the Contains check stops an array that lists the
                // same handler twice from getting two subscriptions.
                if (handler == null || _subscribedSafeAreaHandlers.Contains(handler))
                {
                    continue;
                }

                handler.LayoutAdjustmentChanged += OnSafeAreaLayoutAdjustmentChanged;
                _subscribedSafeAreaHandlers.Add(handler);
            }
        }

        private void UnsubscribeSafeAreaHandlers()
        {
            for (int i = 0; i < _subscribedSafeAreaHandlers.Count; i++)
            {
                var handler = _subscribedSafeAreaHandlers[i];
                // A handler that has been destroyed compares equal to null in Unity and is
                // skipped; Clear below still drops it from the list.
                if (handler == null)
                {
                    continue;
                }

                handler.LayoutAdjustmentChanged -= OnSafeAreaLayoutAdjustmentChanged;
            }

            _subscribedSafeAreaHandlers.Clear();
        }

        /// <summary>
        /// The sender is not looked at: the offset is worked out again from all configured
        /// handlers, which catches the combined effect of several insets.
        /// </summary>
        private void OnSafeAreaLayoutAdjustmentChanged(ScreenSafeAreaHandler handler)
        {
            // A disabled manager ignores the event; OnEnable runs the recalculation when it
            // becomes active again.
            if (!isActiveAndEnabled)
            {
                return;
            }

            ApplySafeAreaViewportOffset(false);
        }

        /// <summary>
        /// Works out the safe-area-shifted default rect and, if it moved by more than the epsilon
        /// or force is set, stores it and applies it in a way that respects any running scale
        /// animation. Touch input also rebuilds the enlarged rect so that it grows from the new
        /// corner.
        /// </summary>
        private void ApplySafeAreaViewportOffset(bool force)
        {
            if (_viewCubeVisualCamera == null || !_hasBaseViewportRect)
            {
                return;
            }

            Rect adjustedViewportRect = CalculateSafeAreaAdjustedViewportRect();
            // Without force, small changes are dropped, which avoids resetting the camera rect on
            // events that change nothing.
            if (!force && ViewportRectsApproximatelyEqual(_defaultViewportRect, adjustedViewportRect))
            {
                return;
            }

            _defaultViewportRect = adjustedViewportRect;
            if (!PlatformDetectionHelper.UseMouseInput)
            {
                RebuildEnlargedViewportRect();
            }

            ApplyCurrentScaleViewportRect();
        }

        /// <summary>
        /// Takes the largest right inset and the largest top inset over the active, adjusted
        /// handlers and moves the base rect left and down by the padded offsets. With no handlers
        /// configured, the base rect comes back unchanged.
        /// </summary>
        private Rect CalculateSafeAreaAdjustedViewportRect()
        {
            if (_rightSideSafeAreaHandlers == null || _rightSideSafeAreaHandlers.Length == 0)
            {
                return _baseViewportRect;
            }

            float appliedRightInsetPixels = 0f;
            float appliedTopInsetPixels = 0f;
            for (int i = 0; i < _rightSideSafeAreaHandlers.Length; i++)
            {
                var handler = _rightSideSafeAreaHandlers[i];
                // Handlers that are inactive or that report no layout adjustment add nothing, so
                // if all of them are like that both insets stay 0.
                if (handler == null || !handler.isActiveAndEnabled || !handler.IsLayoutAdjusted)
                {
                    continue;
                }

                appliedRightInsetPixels = Mathf.Max(appliedRightInsetPixels, handler.AppliedRightInsetPixels);
                appliedTopInsetPixels = Mathf.Max(appliedTopInsetPixels, handler.AppliedTopInsetPixels);
            }

            Rect adjustedViewportRect = _baseViewportRect;
            // Example: a right inset of 44 px with multiplier 1 and padding 64 gives 108 px; on a
            // 2400 px wide screen that is 0.045, so x moves from 0.8 to 0.755.
            float horizontalOffsetPixels = GetSafeAreaViewportOffsetPixels(appliedRightInsetPixels);
            float verticalOffsetPixels = GetSafeAreaViewportOffsetPixels(appliedTopInsetPixels);

            // Max(1, …) keeps a zero screen size from causing a division by zero; Clamp01 keeps
            // the shifted origin inside the viewport.
            adjustedViewportRect.x = Mathf.Clamp01(_baseViewportRect.x - (horizontalOffsetPixels / Mathf.Max(1f, Screen.width)));
            adjustedViewportRect.y = Mathf.Clamp01(_baseViewportRect.y - (verticalOffsetPixels / Mathf.Max(1f, Screen.height)));
            return adjustedViewportRect;
        }

        private float GetSafeAreaViewportOffsetPixels(float insetPixels)
        {
            // Zero or negative insets give no offset, so the padding is only added when there
            // really is an inset on that side.
            if (insetPixels <= 0f)
            {
                return 0f;
            }

            return (insetPixels * _safeAreaViewportOffsetMultiplier) + _safeAreaViewportExtraPaddingPixels;
        }

        /// <summary>
        /// Builds the enlarged rect so that its margin from the right and top edges is twice the
        /// default one, keeping width and height as they are. Example: default x=0.8 gives
        /// widthScale 0.4 and enlarged x=0.6; the 4:3 default y=0.85 gives heightScale 0.3 and
        /// enlarged y=0.7. A default origin at or below 0.5 clamps the scale to 1, so the enlarged
        /// origin is 0.
        /// </summary>
        private void RebuildEnlargedViewportRect()
        {
            float widthScale = Mathf.Clamp01((1f - _defaultViewportRect.x) * 2f);
            float heightScale = Mathf.Clamp01((1f - _defaultViewportRect.y) * 2f);
            _enlargedViewportRect = new Rect(1f - widthScale, 1f - heightScale, _defaultViewportRect.width, _defaultViewportRect.height);
        }

        /// <summary>
        /// Sets the camera rect to match the current phase, with the same precedence as the
        /// per-frame animation (grow first, then shrink, then the resting state), so a safe-area
        /// change during an animation keeps progress and moves only the end points.
        /// </summary>
        private void ApplyCurrentScaleViewportRect()
        {
            if (PlatformDetectionHelper.UseMouseInput)
            {
                _viewCubeVisualCamera.rect = _defaultViewportRect;
                return;
            }

            if (_isMobileEnlargeAnimating)
            {
                _viewCubeVisualCamera.rect = LerpRect(_defaultViewportRect, _enlargedViewportRect, _scaleAnimProgress);
                return;
            }

            if (_scaleState == ViewCubeScaleState.Shrinking)
            {
                _viewCubeVisualCamera.rect = LerpRect(_enlargedViewportRect, _defaultViewportRect, _scaleAnimProgress);
                return;
            }

            _viewCubeVisualCamera.rect = _scaleState == ViewCubeScaleState.Enlarged ? _enlargedViewportRect : _defaultViewportRect;
        }

        private static bool ViewportRectsApproximatelyEqual(Rect a, Rect b)
        {
            return Mathf.Abs(a.x - b.x) <= ViewportRectEpsilon &&
                   Mathf.Abs(a.y - b.y) <= ViewportRectEpsilon &&
                   Mathf.Abs(a.width - b.width) <= ViewportRectEpsilon &&
                   Mathf.Abs(a.height - b.height) <= ViewportRectEpsilon;
        }
        /// <summary>
        /// Puts the cube root at the visual camera's current local position.
        /// </summary>
        public void SyncViewCubePositionWithCamera()
        {
            _viewCubeVisualRoot.localPosition = _viewCubeVisualCamera.transform.localPosition;
        }

        /// <summary>
        /// Copies the follow camera's local pose onto the cube's visual camera and puts the cube
        /// root at the orbit target's local position. It only runs while the active camera state is
        /// the stereo orbit state.
        /// </summary>
        protected override void SyncCameraViewToViewCube()
        {
            if (_viewCubeFollowCamera == null)
            {
                return;
            }

            if (SketchCameraManager.Instance.CamController.CurrentCamState is not
                SketchStereoOrbitCameraState aCurSketchStereoOrbitCameraState)
            {
                return;
            }

            // The target is looked up from the orbit state's profile only while the serialized
            // reference is empty; after that the stored value is reused.
            if (_orbitTargetTransform == null)
            {
                var setting = aCurSketchStereoOrbitCameraState.SettingProfile;
                _orbitTargetTransform = setting.obitTarget;
            }

            _viewCubeVisualCamera.transform.localPosition = _viewCubeFollowCamera.transform.localPosition;
            _viewCubeVisualCamera.transform.localRotation = _viewCubeFollowCamera.transform.localRotation;
            // Unity's implicit bool check on the transform; if no target could be found, the root
            // keeps its last position.
            if (_orbitTargetTransform)
            {
                _viewCubeVisualRoot.localPosition = _orbitTargetTransform.localPosition;
            }
        }

        /// <summary>
        /// Left empty on purpose, so the base class status handling is not run; clicks and drags
        /// are settled in HandleDraggingAndReset.
        /// </summary>
        protected override void HandleUserActionStatus()
        {
        }

        /// <summary>
        /// After the base handling, on touch input this decides whether the press is an enlarge tap
        /// or a normal tap on an already enlarged cube.
        /// </summary>
        protected override void OnPointerDownListener(PointerEventData eData)
        {
            base.OnPointerDownListener(eData);

            if (!PlatformDetectionHelper.UseMouseInput)
            {
                // 移动端：点击非放大状态（Standard 或 Shrinking）时，放大并自动跳转
                if (_scaleState == ViewCubeScaleState.Standard ||
                    _scaleState == ViewCubeScaleState.Shrinking)
                {
                    _isMobileEnlargeAnimating = true;
                    _wasEnlargingTouch = true;
                    // Picking up a running shrink mirrors its progress: a shrink at 0.3 is showing
                    // the same rect as a grow at 0.7, so the grow goes on from there. Because the
                    // state stays Standard while the grow animation runs, a second tap during it
                    // starts the grow again from 0.
                    _scaleAnimProgress = _scaleState == ViewCubeScaleState.Shrinking ? (1f - _scaleAnimProgress) : 0f;
                }
                else
                {
                    // A press on the enlarged cube is a normal tap, so its release may turn the
                    // camera.
                    _wasEnlargingTouch = false;
                }
            }
        }

        protected override void OnDragListener(PointerEventData eData)
        {
            base.OnDragListener(eData);
            // The first drag event switches the status to Dragging; HandleDraggingAndReset later
            // reads this to tell a drag from a click.
            if (UserActionStatus != ViewCubePointerStatusType.Dragging)
            {
                UserActionStatus = ViewCubePointerStatusType.Dragging;
            }

            // Each drag event rotates at once by its own pixel delta instead of waiting for the
            // release.
            RotateCamBy(eData.delta);
        }

        private void Update()
        {
            UpdateMobileViewCubeScale();
            UpdateHoverHighlight();
        }

        /// <summary>
        /// 检测单次点击：抬起前没有拖拽时，跳转到点击的区域
        /// </summary>
        protected override void HandleDraggingAndReset()
        {
            // A release after a drag only resets the status, so the camera keeps the orientation
            // the drag left it in.
            if (UserActionStatus == ViewCubePointerStatusType.PointerUp &&
                LastActionStatus == ViewCubePointerStatusType.Dragging)
            {
                UserActionStatus = ViewCubePointerStatusType.None;
                return;
            }

            // A release right after a press counts as a click. Other status pairs are not touched
            // here.
            if (UserActionStatus == ViewCubePointerStatusType.PointerUp &&
                LastActionStatus == ViewCubePointerStatusType.PointerDown)
            {
                if (!PlatformDetectionHelper.UseMouseInput)
                {
                    // On touch input, the release of the press that enlarged the cube only clears
                    // the flag; the next tap on the enlarged cube turns the camera.
                    if (!_wasEnlargingTouch)
                    {
                        RotateCamToFace(UserActionPointerData);
                    }
                    _wasEnlargingTouch = false;
                }
                else
                {
                    RotateCamToFace(UserActionPointerData);
                }
                UserActionStatus = ViewCubePointerStatusType.None;
            }
        }

        private void CreateHighlightObject()
        {
            // Built from a cube primitive, so its mesh spans -0.5..0.5 and the local scales in
            // PositionHighlight give its size in cube root units directly.
            _highlightObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
            _highlightObject.name = "ViewCubeHighlight";
            // Passing false keeps the local transform, so later positions are in the cube root's
            // own space.
            _highlightObject.transform.SetParent(_viewCubeVisualRoot, false);
            // Put on the cube root's layer; the hover raycast picks results by this layer.
            _highlightObject.layer = _viewCubeVisualRoot.gameObject.layer;

            // The collider is removed at once with DestroyImmediate so that hover raycasts never
            // hit the highlight itself.
            var col = _highlightObject.GetComponent<Collider>();
            if (col != null) DestroyImmediate(col);

            _highlightRenderer = _highlightObject.GetComponent<MeshRenderer>();
            _highlightRenderer.sharedMaterial = _highlightMaterial;

            // Hidden until a hover or click gives it a region.
            _highlightObject.SetActive(false);
            Debug.Log($"[ViewCubeHighlight] Highlight object created, layer: {_highlightObject.layer}");
        }

        private void ActivateHighlight()
        {
            _highlightObject.SetActive(true);
            _highlightRenderer.enabled = true;
        }

        /// <summary>
        /// Besides hiding the mesh, this zeroes its scale and forgets the hover region, so the next
        /// hover places the highlight again even when the region is the same one.
        /// </summary>
        private void DeactivateHighlight()
        {
            _highlightObject.transform.localPosition = Vector3.zero;
            _highlightObject.transform.localScale = Vector3.zero;
            _highlightRenderer.enabled = false;
            _highlightObject.SetActive(false);
            _currentHoverRegion = ViewCubeFaceType.None;
        }

        /// <summary>
        /// Picks the highlight in priority order: the clicked region while the camera is still
        /// animating to it, then hidden during a drag, then the region under the pointer.
        /// </summary>
        private void UpdateHoverHighlight()
        {
            if (_highlightObject == null || _viewCubeVisualCamera == null) return;

            // Once the orbit state stops its slerp, or is no longer the active state, the click
            // target is cleared and hover highlighting comes back on the next frame.
            if(_lerpTargetRegion != ViewCubeFaceType.None)
            {
                if(SketchCameraManager.Instance.CamController.CurrentCamState is SketchStereoOrbitCameraState state && state.IsSlerpAnimating)
                {
                    ActivateHighlight();
                }
                else
                {
                    _lerpTargetRegion = ViewCubeFaceType.None;
                    DeactivateHighlight();
                }
                return;
            }

            if (UserActionStatus == ViewCubePointerStatusType.Dragging)
            {
                DeactivateHighlight();
                return;
            }

            var hoverRegion = GetMouseHoverRegion();

            if (hoverRegion == ViewCubeFaceType.None)
            {
                DeactivateHighlight();
                return;
            }

            // The mesh is moved only when the region changes; otherwise it just stays active.
            if (hoverRegion != _currentHoverRegion)
            {
                _currentHoverRegion = hoverRegion;
                PositionHighlight(hoverRegion);
            }

            ActivateHighlight();
        }

        /// <summary>
        /// Returns the region of the view cube under the mouse or touch position, or None. It first
        /// checks the camera rect on screen, then raycasts through the current EventSystem and
        /// converts the first hit on the cube layer into the root's local space.
        /// </summary>
        private ViewCubeFaceType GetMouseHoverRegion()
        {
            // A touch-only device with no finger down has no pointer, so hovering is skipped
            // rather than reading a stale position.
            if (Input.touchSupported && !Input.mousePresent && Input.touchCount == 0)
                return ViewCubeFaceType.None;

            var rect = _viewCubeVisualCamera.rect;
            var screenRect = new Rect(
                rect.x * Screen.width, rect.y * Screen.height,
                rect.width * Screen.width, rect.height * Screen.height);

            // Skipping the raycast for positions outside the cube camera's rect keeps this cheap
            // for most frames.
            if (!screenRect.Contains(Input.mousePosition))
                return ViewCubeFaceType.None;

            var pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = Input.mousePosition;
            _hoverRaycastResults.Clear();
            EventSystem.current.RaycastAll(pointerData, _hoverRaycastResults);

            int viewCubeLayer = _viewCubeVisualRoot.gameObject.layer;
            Vector3 hitWorldPos = Vector3.zero;
            bool foundHit = false;

            foreach (var result in _hoverRaycastResults)
            {
                // Only the first result on the cube's layer is used; the results come back in the
                // order that RaycastAll sorts them.
                if (result.gameObject.layer == viewCubeLayer)
                {
                    hitWorldPos = result.worldPosition;
                    foundHit = true;
                    break;
                }
            }

            // A zero world position is treated as no hit, so a result without a 3D position is not
            // classified.
            if (!foundHit || hitWorldPos == Vector3.zero)
                return ViewCubeFaceType.None;

            Vector3 localPos = _viewCubeVisualRoot.InverseTransformPoint(hitWorldPos);
            return ClassifyLocalPosition(localPos);
        }

        /// <summary>
        /// Maps a point in the cube root's local space to one of 6 faces, 12 edges or 8 corners. It
        /// doubles the coordinates to -1..1 and counts the axes that are past the threshold: one
        /// axis gives a face, two an edge, three a corner. +X is Front, +Y is Top and +Z is Right.
        /// </summary>
        private ViewCubeFaceType ClassifyLocalPosition(Vector3 localPos)
        {
            Vector3 unit = localPos * 2f;

            float absX = Mathf.Abs(unit.x);
            float absY = Mathf.Abs(unit.y);
            float absZ = Mathf.Abs(unit.z);

            // Example: a local point (0.5, 0.1, 0.3) becomes (1, 0.2, 0.6); X and Z pass 0.35 and
            // Y does not, so the count is 2 and the result is FrontRight.
            bool isXEdge = absX > EdgeCornerThreshold;
            bool isYEdge = absY > EdgeCornerThreshold;
            bool isZEdge = absZ > EdgeCornerThreshold;

            bool posX = unit.x > 0;
            bool posY = unit.y > 0;
            bool posZ = unit.z > 0;

            int edgeCount = (isXEdge ? 1 : 0) + (isYEdge ? 1 : 0) + (isZEdge ? 1 : 0);

            if (edgeCount == 3)
            {
                if (posX && posY && posZ) return ViewCubeFaceType.FrontTopRight;
                if (posX && posY && !posZ) return ViewCubeFaceType.FrontTopLeft;
                if (posX && !posY && posZ) return ViewCubeFaceType.FrontBotRight;
                if (posX && !posY && !posZ) return ViewCubeFaceType.FrontBotLeft;
                if (!posX && posY && posZ) return ViewCubeFaceType.BackTopRight;
                if (!posX && posY && !posZ) return ViewCubeFaceType.BackTopLeft;
                if (!posX && !posY && posZ) return ViewCubeFaceType.BackBotRight;
                if (!posX && !posY && !posZ) return ViewCubeFaceType.BackBotLeft;
            }
            else if (edgeCount == 2)
            {
                if (isXEdge && isYEdge)
                {
                    if (posX && posY) return ViewCubeFaceType.FrontTop;
                    if (posX && !posY) return ViewCubeFaceType.FrontBot;
                    if (!posX && posY) return ViewCubeFaceType.BackTop;
                    if (!posX && !posY) return ViewCubeFaceType.BackBot;
                }
                if (isYEdge && isZEdge)
                {
                    if (posY && posZ) return ViewCubeFaceType.RightTop;
                    if (posY && !posZ) return ViewCubeFaceType.LeftTop;
                    if (!posY && posZ) return ViewCubeFaceType.RightBot;
                    if (!posY && !posZ) return ViewCubeFaceType.LeftBot;
                }
                if (isXEdge && isZEdge)
                {
                    if (posX && posZ) return ViewCubeFaceType.FrontRight;
                    if (posX && !posZ) return ViewCubeFaceType.FrontLeft;
                    if (!posX && posZ) return ViewCubeFaceType.BackRight;
                    if (!posX && !posZ) return ViewCubeFaceType.BackLeft;
                }
            }
            else if (edgeCount == 1)
            {
                if (isXEdge) return posX ? ViewCubeFaceType.Front : ViewCubeFaceType.Back;
                if (isYEdge) return posY ? ViewCubeFaceType.Top : ViewCubeFaceType.Bot;
                if (isZEdge) return posZ ? ViewCubeFaceType.Right : ViewCubeFaceType.Left;
            }

            // Reached when no axis passes the threshold, i.e. a point near the cube's center.
            return ViewCubeFaceType.None;
        }

        /// <summary>
        /// Moves and scales the highlight mesh over a region in the root's local space. Faces are
        /// thin slabs 0.01 outside the surface; edge bars and corner blocks are pushed inward so
        /// that their outer side is 0.01 outside the cube.
        /// </summary>
        private void PositionHighlight(ViewCubeFaceType region)
        {
            const float facePart = HighlightFaceSize;
            const float edgePart = HighlightEdgeLength;
            const float edgeT = HighlightEdgeThickness;
            const float cornerSize = HighlightCornerSize;
            const float offset = HighlightOffset;
            // Example: an edge bar is centered at 0.5 + 0.01 − 0.06 = 0.45, so it spans 0.39 to
            // 0.51 on each of its two outward axes; a corner block centered at 0.41 spans 0.31 to
            // 0.51.
            const float halfET = edgeT * 0.5f;
            const float halfCS = cornerSize * 0.5f;

            Vector3 pos;
            Vector3 scale;

            switch (region)
            {
                // ===== Faces =====
                case ViewCubeFaceType.Front:
                    // A face slab is 0.01 thick across its normal axis and 0.52 wide on the two
                    // others, centered on the face.
                    pos = new Vector3(0.5f + offset, 0f, 0f);
                    scale = new Vector3(offset, facePart, facePart);
                    break;
                case ViewCubeFaceType.Back:
                    pos = new Vector3(-0.5f - offset, 0f, 0f);
                    scale = new Vector3(offset, facePart, facePart);
                    break;
                case ViewCubeFaceType.Top:
                    pos = new Vector3(0f, 0.5f + offset, 0f);
                    scale = new Vector3(facePart, offset, facePart);
                    break;
                case ViewCubeFaceType.Bot:
                    pos = new Vector3(0f, -0.5f - offset, 0f);
                    scale = new Vector3(facePart, offset, facePart);
                    break;
                case ViewCubeFaceType.Right:
                    pos = new Vector3(0f, 0f, 0.5f + offset);
                    scale = new Vector3(facePart, facePart, offset);
                    break;
                case ViewCubeFaceType.Left:
                    pos = new Vector3(0f, 0f, -0.5f - offset);
                    scale = new Vector3(facePart, facePart, offset);
                    break;

                // ===== Edges (on existing faces) =====
                case ViewCubeFaceType.FrontTop:
                    // Edge bars are long along the axis that neither of the two named faces uses;
                    // FrontTop is offset on X and Y and runs along Z.
                    pos = new Vector3(0.5f + offset - halfET, 0.5f + offset - halfET, 0f);
                    scale = new Vector3(edgeT, edgeT, edgePart);
                    break;
                case ViewCubeFaceType.FrontBot:
                    pos = new Vector3(0.5f + offset - halfET, -0.5f - offset + halfET, 0f);
                    scale = new Vector3(edgeT, edgeT, edgePart);
                    break;
                case ViewCubeFaceType.BackTop:
                    pos = new Vector3(-0.5f - offset + halfET, 0.5f + offset - halfET, 0f);
                    scale = new Vector3(edgeT, edgeT, edgePart);
                    break;
                case ViewCubeFaceType.BackBot:
                    pos = new Vector3(-0.5f - offset + halfET, -0.5f - offset + halfET, 0f);
                    scale = new Vector3(edgeT, edgeT, edgePart);
                    break;
                case ViewCubeFaceType.RightTop:
                    pos = new Vector3(0f, 0.5f + offset - halfET, 0.5f + offset - halfET);
                    scale = new Vector3(edgePart, edgeT, edgeT);
                    break;
                case ViewCubeFaceType.RightBot:
                    pos = new Vector3(0f, -0.5f - offset + halfET, 0.5f + offset - halfET);
                    scale = new Vector3(edgePart, edgeT, edgeT);
                    break;
                case ViewCubeFaceType.LeftTop:
                    pos = new Vector3(0f, 0.5f + offset - halfET, -0.5f - offset + halfET);
                    scale = new Vector3(edgePart, edgeT, edgeT);
                    break;
                case ViewCubeFaceType.LeftBot:
                    pos = new Vector3(0f, -0.5f - offset + halfET, -0.5f - offset + halfET);
                    scale = new Vector3(edgePart, edgeT, edgeT);
                    break;
                case ViewCubeFaceType.FrontRight:
                    pos = new Vector3(0.5f + offset - halfET, 0f, 0.5f + offset - halfET);
                    scale = new Vector3(edgeT, edgePart, edgeT);
                    break;
                case ViewCubeFaceType.FrontLeft:
                    pos = new Vector3(0.5f + offset - halfET, 0f, -0.5f - offset + halfET);
                    scale = new Vector3(edgeT, edgePart, edgeT);
                    break;
                case ViewCubeFaceType.BackRight:
                    pos = new Vector3(-0.5f - offset + halfET, 0f, 0.5f + offset - halfET);
                    scale = new Vector3(edgeT, edgePart, edgeT);
                    break;
                case ViewCubeFaceType.BackLeft:
                    pos = new Vector3(-0.5f - offset + halfET, 0f, -0.5f - offset + halfET);
                    scale = new Vector3(edgeT, edgePart, edgeT);
                    break;

                // ===== Corners (vertices) =====
                case ViewCubeFaceType.FrontTopRight:
                    // Corner blocks are 0.2 on each side and sit offset on all three axes
                    // according to the signs of the region name.
                    pos = new Vector3(0.5f + offset - halfCS, 0.5f + offset - halfCS, 0.5f + offset - halfCS);
                    scale = new Vector3(cornerSize, cornerSize, cornerSize);
                    break;
                case ViewCubeFaceType.FrontTopLeft:
                    pos = new Vector3(0.5f + offset - halfCS, 0.5f + offset - halfCS, -0.5f - offset + halfCS);
                    scale = new Vector3(cornerSize, cornerSize, cornerSize);
                    break;
                case ViewCubeFaceType.FrontBotRight:
                    pos = new Vector3(0.5f + offset - halfCS, -0.5f - offset + halfCS, 0.5f + offset - halfCS);
                    scale = new Vector3(cornerSize, cornerSize, cornerSize);
                    break;
                case ViewCubeFaceType.FrontBotLeft:
                    pos = new Vector3(0.5f + offset - halfCS, -0.5f - offset + halfCS, -0.5f - offset + halfCS);
                    scale = new Vector3(cornerSize, cornerSize, cornerSize);
                    break;
                case ViewCubeFaceType.BackTopRight:
                    pos = new Vector3(-0.5f - offset + halfCS, 0.5f + offset - halfCS, 0.5f + offset - halfCS);
                    scale = new Vector3(cornerSize, cornerSize, cornerSize);
                    break;
                case ViewCubeFaceType.BackTopLeft:
                    pos = new Vector3(-0.5f - offset + halfCS, 0.5f + offset - halfCS, -0.5f - offset + halfCS);
                    scale = new Vector3(cornerSize, cornerSize, cornerSize);
                    break;
                case ViewCubeFaceType.BackBotRight:
                    pos = new Vector3(-0.5f - offset + halfCS, -0.5f - offset + halfCS, 0.5f + offset - halfCS);
                    scale = new Vector3(cornerSize, cornerSize, cornerSize);
                    break;
                case ViewCubeFaceType.BackBotLeft:
                    pos = new Vector3(-0.5f - offset + halfCS, -0.5f - offset + halfCS, -0.5f - offset + halfCS);
                    scale = new Vector3(cornerSize, cornerSize, cornerSize);
                    break;

                // None or any value not listed hides the highlight and leaves its transform as it
                // is.
                default:
                    DeactivateHighlight();
                    return;
            }

            _highlightObject.transform.localPosition = pos;
            _highlightObject.transform.localScale = scale;
            // The rotation is reset so that the axis-aligned scales above match the cube's axes.
            _highlightObject.transform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Finds the clicked region from the pointer's current raycast, using the same
        /// classification as hovering when a world position exists.
        /// </summary>
        private ViewCubeFaceType GetHitRegion(PointerEventData eData)
        {
            // A zero world position is taken as missing; the region then comes from the world
            // normal of the raycast through GetHitFace.
            var worldPos = eData.pointerCurrentRaycast.worldPosition;
            if (worldPos == Vector3.zero)
            {
                // Fallback for mobile touch where worldPosition is zero
                return GetHitFace(eData.pointerCurrentRaycast.worldNormal);
            }

            Vector3 localPos = _viewCubeVisualRoot.InverseTransformPoint(worldPos);
            return ClassifyLocalPosition(localPos);
        }

        /// <summary>
        /// On a click, stores the hit region so the highlight stays on it and starts the orbit
        /// state's move to the matching view direction. Nothing happens outside the stereo orbit
        /// state or when no region was hit.
        /// </summary>
        private void RotateCamToFace(PointerEventData eData)
        {
            if (SketchCameraManager.Instance.CamController.CurrentCamState is not SketchStereoOrbitCameraState)
            {
                return;
            }

            var region = GetHitRegion(eData);
            if (region == ViewCubeFaceType.None)
            {
                return;
            }

            // Setting this before the camera move makes UpdateHoverHighlight keep the highlight on
            // the target until the slerp ends.
            _lerpTargetRegion = region;
            PositionHighlight(_lerpTargetRegion);
            ActivateHighlight();
            // 点击面体行为：使用Slerp动画旋转相机到对应视图
            if (SketchCameraManager.Instance.CamController.CurrentCamState is SketchStereoOrbitCameraState aCamState)
            {
                // The cast goes by numeric value, so ViewCubeFaceType and CustomViewDirection have
                // to keep the same values for the same regions.
                var viewDirection = (CustomViewDirection)region;
                aCamState.SetToViewDirection(viewDirection,true);
            }
        }

        /// <summary>
        /// Passes the drag delta to the orbit state with its axes swapped: a horizontal drag of 10
        /// px becomes (0, 10), and an upward drag of 5 px becomes (−5, 0).
        /// </summary>
        private void RotateCamBy(Vector2 dragDelta)
        {
            if (SketchCameraManager.Instance.CamController.CurrentCamState is SketchStereoOrbitCameraState aCamState)
            {
                aCamState.RotateCamBy(new Vector2(-dragDelta.y, dragDelta.x));
            }
        }

        #endregion
    }
}
