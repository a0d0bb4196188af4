/*
 * Keeps a UI panel inside the device's safe area on handheld mobile devices and fills the screen
 * strip it leaves behind with plain colored images. Each pass restores the layout captured at
 * startup, builds a target safe area from Screen.safeArea (optionally shrunk by rounded-corner
 * guards), then either re-anchors axes that stretch across the parent or shifts the panel on axes
 * that don't. The panel's screen rectangle before and after that step drives both the gap-fill
 * images and the reported insets. Passes run forced on enable and one frame later, then unforced
 * from Update and dimension changes, where they return early unless the cached inputs changed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    /// <summary>
    /// Only one handler per object, because two would each capture and restore the same
    /// RectTransform layout and fight over it.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScreenSafeAreaHandler : MonoBehaviour
    {
        /// <summary>
        /// Chooses which axes may be adjusted; All enables both the horizontal and the vertical
        /// path in ApplySafeArea.
        /// </summary>
        public enum SafeAreaAdjustmentMode
        {
            Horizontal = 0,
            Vertical = 1,
            All = 2
        }

        /// <summary>
        /// The numeric values double as indices into _gapFillRects, _gapFillImages and
        /// GapFillNames, so the order here must match those arrays.
        /// </summary>
        private enum GapFillEdge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        /// <summary>
        /// Devices whose screen diagonal, computed from pixels and DPI, exceeds this many inches
        /// are skipped entirely by ShouldRunOnThisDevice.
        /// </summary>
        private const float MaxPhoneDiagonalInches = 7.6f;
        /// <summary>
        /// A panel counts as covering a screen corner only when it overlaps the corner square by at
        /// least this fraction of the corner size on both axes.
        /// </summary>
        private const float CornerOverlapRatio = 0.5f;
        /// <summary>
        /// A gap narrower than this many screen pixels gets no fill image.
        /// </summary>
        private const float GapFillMinSize = 0.5f;
        /// <summary>
        /// Pixel tolerance used both to decide whether any inset exists and to decide whether
        /// insets changed enough to raise the event.
        /// </summary>
        private const float LayoutChangeEpsilon = 0.5f;

        private static readonly string[] GapFillNames =
        {
            "SafeAreaGapFill - Left",
            "SafeAreaGapFill - Right",
            "SafeAreaGapFill - Top",
            "SafeAreaGapFill - Bottom"
        };

        /// <summary>
        /// Adjustment mode; changing it at runtime takes effect on the next forced pass, since the
        /// unforced cache check does not compare settings.
        /// </summary>
        [Header("Settings")]
        [SerializeField] private SafeAreaAdjustmentMode _adjustmentMode = SafeAreaAdjustmentMode.All;

        [Tooltip("Screen pixels used as a rounded-corner guard when IncludingCorners is enabled.")]
        [SerializeField, Min(0f)] private float _cornerPadding = 48f;

        /// <summary>
        /// When set, GetTargetSafeArea also pulls the safe area away from any screen corner the
        /// panel covers, by _cornerPadding pixels.
        /// </summary>
        [SerializeField] private bool _includingCorners;

        /// <summary>
        /// Color is reapplied on every sync of a visible fill, not only when the fill object is
        /// created.
        /// </summary>
        [Header("Gap Fill")]
        [SerializeField] private bool _createGapFillImage = true;
        [SerializeField] private Color _gapFillColor = Color.black;

        private RectTransform _rectTransform;
        /// <summary>
        /// Re-read on every CacheComponents call, so a new parent is picked up; gap fills are
        /// created under it and the panel is moved in its local space.
        /// </summary>
        private RectTransform _parentRectTransform;
        /// <summary>
        /// Cached once; its render mode decides which camera the screen-space conversions use.
        /// </summary>
        private Canvas _rootCanvas;

        /// <summary>
        /// Reused buffer for GetWorldCorners so GetScreenRect allocates nothing per pass.
        /// </summary>
        private readonly Vector3[] _worldCorners = new Vector3[4];
        /// <summary>
        /// Lazily created fill objects, indexed by GapFillEdge; entries stay null until that edge
        /// first needs a fill.
        /// </summary>
        private readonly RectTransform[] _gapFillRects = new RectTransform[4];
        private readonly Image[] _gapFillImages = new Image[4];

        /// <summary>
        /// Layout captured once before any adjustment; every pass restores it first, so adjustments
        /// never stack on top of earlier ones.
        /// </summary>
        private Vector2 _originalAnchorMin;
        private Vector2 _originalAnchorMax;
        private Vector2 _originalOffsetMin;
        private Vector2 _originalOffsetMax;
        private Vector2 _originalAnchoredPosition;
        private bool _hasOriginalLayout;
        private bool _isLayoutAdjusted;

        /// <summary>
        /// Inputs of the last completed pass; an unforced pass returns early when all three still
        /// match.
        /// </summary>
        private Rect _lastRawSafeArea;
        private Vector2Int _lastScreenSize;
        private Vector2 _lastParentSize;
        /// <summary>
        /// Last values passed to the event logic, so the event fires only on a real change.
        /// </summary>
        private Vector4 _lastReportedInsets;
        private bool _lastReportedIsAdjusted;
        private bool _hasReportedAdjustmentState;

        /// <summary>
        /// Invoked whenever this handler adds screen space, restores it, or changes the applied inset.
        /// </summary>
        public event System.Action<ScreenSafeAreaHandler> LayoutAdjustmentChanged;

        /// <summary>
        /// True when the panel has been pushed inward and the active background/gap-fill can be enabled.
        /// </summary>
        public bool IsLayoutAdjusted => _isLayoutAdjusted;

        /// <summary>
        /// Panel rectangle before the latest safe-area adjustment, in current screen pixel coordinates.
        /// </summary>
        public Rect OriginalScreenRect { get; private set; }

        /// <summary>
        /// Panel rectangle after the latest safe-area adjustment, in current screen pixel coordinates.
        /// </summary>
        public Rect AdjustedScreenRect { get; private set; }

        /// <summary>
        /// Combined newly-added screen-space gutters. X/Y/Z/W = left/right/top/bottom in pixels.
        /// </summary>
        public Vector4 AppliedInsetsPixels =>
            CalculateAppliedInsets(OriginalScreenRect, AdjustedScreenRect);

        /// <summary>
        /// Horizontal screen-space gutter added on the left side, in screen pixels.
        /// </summary>
        public float AppliedLeftInsetPixels => AppliedInsetsPixels.x;

        /// <summary>
        /// Horizontal screen-space gutter added on the right side, in screen pixels.
        /// </summary>
        public float AppliedRightInsetPixels => AppliedInsetsPixels.y;

        /// <summary>
        /// Vertical screen-space gutter added on the top side, in screen pixels.
        /// </summary>
        public float AppliedTopInsetPixels => AppliedInsetsPixels.z;

        /// <summary>
        /// Vertical screen-space gutter added on the bottom side, in screen pixels.
        /// </summary>
        public float AppliedBottomInsetPixels => AppliedInsetsPixels.w;

        /// <summary>
        /// Capturing here, before any pass, ensures the stored layout is the authored one rather
        /// than an already adjusted one.
        /// </summary>
        private void Awake()
        {
            CacheComponents();
            CaptureOriginalLayout();
        }

        /// <summary>
        /// Capture is a no-op after the first time, so re-enabling keeps the authored layout. The
        /// immediate forced pass adjusts at once; the coroutine repeats it a frame later so values
        /// that change during that first frame are applied even though the cache would otherwise
        /// match.
        /// </summary>
        private void OnEnable()
        {
            CacheComponents();
            CaptureOriginalLayout();
            ApplySafeArea(force: true);
            StartCoroutine(ApplySafeAreaNextFrame());
        }

        /// <summary>
        /// Puts the panel back to its authored layout and hides fills, then clears state, which
        /// raises the event if an adjusted state had been reported.
        /// </summary>
        private void OnDisable()
        {
            if (_isLayoutAdjusted)
                RestoreOriginalLayout();

            SetGapFillVisible(false);
            ClearAdjustmentState();
        }

        /// <summary>
        /// Fills live under the parent, not under this object, so they must be destroyed
        /// explicitly.
        /// </summary>
        private void OnDestroy()
        {
            DestroyGapFillImages();
        }

        /// <summary>
        /// Runs every frame, but the unforced pass costs only a cache comparison when nothing
        /// changed.
        /// </summary>
        private void Update()
        {
            ApplySafeArea(force: false);
        }

        /// <summary>
        /// Unity may send this callback while the component is inactive; the check keeps passes to
        /// active, enabled handlers.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            if (!isActiveAndEnabled)
                return;

            ApplySafeArea(force: false);
        }

        private IEnumerator ApplySafeAreaNextFrame()
        {
            yield return null;
            ApplySafeArea(force: true);
        }

        /// <summary>
        /// On unsupported devices the panel is restored and all state cleared, so moving to an
        /// unsupported state undoes an earlier adjustment.
        /// </summary>
        private void ApplySafeArea(bool force)
        {
            if (!CacheComponents())
                return;

            if (!_hasOriginalLayout)
                CaptureOriginalLayout();

            if (!ShouldApplySafeArea())
            {
                if (_isLayoutAdjusted)
                    RestoreOriginalLayout();

                SetGapFillVisible(false);
                ClearAdjustmentState();
                return;
            }

            Rect rawSafeArea = GetRawSafeArea();
            Vector2Int screenSize = new Vector2Int(Screen.width, Screen.height);
            Vector2 parentSize = _parentRectTransform != null ? _parentRectTransform.rect.size : Vector2.zero;

            // Only the raw safe area, screen size and parent size are compared; the panel's own
            // size and the settings are not.
            if (!force && _lastRawSafeArea == rawSafeArea && _lastScreenSize == screenSize && _lastParentSize == parentSize)
                return;

            // The cache is written before any layout write, so dimension-change callbacks raised
            // by the writes below see identical inputs and return early instead of re-entering.
            _lastRawSafeArea = rawSafeArea;
            _lastScreenSize = screenSize;
            _lastParentSize = parentSize;

            // Restoring first makes originalScreenRect and the corner-guard test measure the
            // authored layout, not the previous adjustment.
            RestoreOriginalLayout();
            Rect safeArea = GetTargetSafeArea(rawSafeArea);
            Rect originalScreenRect = GetScreenRect();

            bool canAdjustHorizontally =
                _adjustmentMode == SafeAreaAdjustmentMode.Horizontal ||
                _adjustmentMode == SafeAreaAdjustmentMode.All;
            bool canAdjustVertically =
                _adjustmentMode == SafeAreaAdjustmentMode.Vertical ||
                _adjustmentMode == SafeAreaAdjustmentMode.All;

            bool appliedHorizontalAnchors = false;
            bool appliedVerticalAnchors = false;

            if (canAdjustHorizontally || canAdjustVertically)
            {
                Vector2 anchorMin = _originalAnchorMin;
                Vector2 anchorMax = _originalAnchorMax;

                // Stretched axes get anchors equal to the safe area as a fraction of the screen.
                // Example: height 2400 with safe yMin 60 and yMax 2280 gives anchor y 0.025 to
                // 0.95.
                if (canAdjustHorizontally && UsesFullStretchOnAxis(horizontal: true))
                {
                    anchorMin.x = Mathf.Clamp01(safeArea.xMin / Screen.width);
                    anchorMax.x = Mathf.Clamp01(safeArea.xMax / Screen.width);
                    appliedHorizontalAnchors = true;
                }

                if (canAdjustVertically && UsesFullStretchOnAxis(horizontal: false))
                {
                    anchorMin.y = Mathf.Clamp01(safeArea.yMin / Screen.height);
                    anchorMax.y = Mathf.Clamp01(safeArea.yMax / Screen.height);
                    appliedVerticalAnchors = true;
                }

                // Original offsets are reapplied after the new anchors, so authored margins stay
                // relative to the safe-area anchors.
                _rectTransform.anchorMin = anchorMin;
                _rectTransform.anchorMax = anchorMax;
                _rectTransform.offsetMin = _originalOffsetMin;
                _rectTransform.offsetMax = _originalOffsetMax;
                _rectTransform.anchoredPosition = _originalAnchoredPosition;
            }

            // Axes that are enabled but not full-stretch are shifted instead of re-anchored.
            bool moveHorizontally = canAdjustHorizontally && !appliedHorizontalAnchors;
            bool moveVertically = canAdjustVertically && !appliedVerticalAnchors;

            if (moveHorizontally || moveVertically)
                MoveInsideSafeArea(safeArea, moveHorizontally, moveVertically);

            // Measured after both steps, so the fills and insets reflect the final panel position.
            Rect adjustedScreenRect = GetScreenRect();
            SyncGapFillImages(originalScreenRect, adjustedScreenRect, canAdjustHorizontally, canAdjustVertically);
            UpdateAdjustmentState(originalScreenRect, adjustedScreenRect);
        }

        /// <summary>
        /// Returns false only when there is no RectTransform, which aborts the pass; a missing
        /// parent or canvas is allowed and handled by the callers.
        /// </summary>
        private bool CacheComponents()
        {
            if (_rectTransform == null)
                _rectTransform = GetComponent<RectTransform>();

            if (_rectTransform == null)
                return false;

            if (_rectTransform.parent != null)
                _parentRectTransform = _rectTransform.parent as RectTransform;

            if (_rootCanvas == null)
                _rootCanvas = GetComponentInParent<Canvas>()?.rootCanvas;

            return true;
        }

        /// <summary>
        /// Runs at most once per component lifetime because of the flag; a later authoring change
        /// is not recaptured.
        /// </summary>
        private void CaptureOriginalLayout()
        {
            if (_hasOriginalLayout)
                return;

            if (_rectTransform == null)
                return;

            _originalAnchorMin = _rectTransform.anchorMin;
            _originalAnchorMax = _rectTransform.anchorMax;
            _originalOffsetMin = _rectTransform.offsetMin;
            _originalOffsetMax = _rectTransform.offsetMax;
            _originalAnchoredPosition = _rectTransform.anchoredPosition;
            _hasOriginalLayout = true;
        }

        /// <summary>
        /// Does nothing before a capture, so it never writes default values onto the panel.
        /// </summary>
        private void RestoreOriginalLayout()
        {
            if (!_hasOriginalLayout || _rectTransform == null)
                return;

            _rectTransform.anchorMin = _originalAnchorMin;
            _rectTransform.anchorMax = _originalAnchorMax;
            _rectTransform.offsetMin = _originalOffsetMin;
            _rectTransform.offsetMax = _originalOffsetMax;
            _rectTransform.anchoredPosition = _originalAnchoredPosition;
        }

        /// <summary>
        /// Stores both rectangles for the public properties, then derives insets and the adjusted
        /// flag from them.
        /// </summary>
        private void UpdateAdjustmentState(Rect originalScreenRect, Rect adjustedScreenRect)
        {
            OriginalScreenRect = originalScreenRect;
            AdjustedScreenRect = adjustedScreenRect;

            Vector4 appliedInsets = CalculateAppliedInsets(originalScreenRect, adjustedScreenRect);
            bool isAdjusted = HasAnyAppliedInset(appliedInsets);
            _isLayoutAdjusted = isAdjusted;

            ReportAdjustmentStateIfChanged(appliedInsets, isAdjusted);
        }

        private void ClearAdjustmentState()
        {
            OriginalScreenRect = default;
            AdjustedScreenRect = default;
            _isLayoutAdjusted = false;
            ReportAdjustmentStateIfChanged(Vector4.zero, false);
        }

        /// <summary>
        /// The first report fires only if the panel is adjusted, so a device that never needs
        /// adjusting never raises the event. After that, the event fires when the flag flips or any
        /// single inset moves by more than 0.5 px.
        /// </summary>
        private void ReportAdjustmentStateIfChanged(Vector4 appliedInsets, bool isAdjusted)
        {
            bool shouldReport = false;
            if (!_hasReportedAdjustmentState)
            {
                shouldReport = isAdjusted;
                _hasReportedAdjustmentState = true;
            }
            else
            {
                shouldReport = _lastReportedIsAdjusted != isAdjusted || VectorsDiffer(_lastReportedInsets, appliedInsets);
            }

            _lastReportedInsets = appliedInsets;
            _lastReportedIsAdjusted = isAdjusted;

            if (shouldReport)
                LayoutAdjustmentChanged?.Invoke(this);
        }

        /// <summary>
        /// Screen Y grows upward, so the top inset is original yMax minus adjusted yMax. Example:
        /// original 0..2400, adjusted 60..2280 gives top 120 and bottom 60. Negative values,
        /// meaning the panel grew past the original on that side, are clamped to 0.
        /// </summary>
        private static Vector4 CalculateAppliedInsets(Rect originalScreenRect, Rect adjustedScreenRect)
        {
            float left = Mathf.Max(0f, adjustedScreenRect.xMin - originalScreenRect.xMin);
            float right = Mathf.Max(0f, originalScreenRect.xMax - adjustedScreenRect.xMax);
            float top = Mathf.Max(0f, originalScreenRect.yMax - adjustedScreenRect.yMax);
            float bottom = Mathf.Max(0f, adjustedScreenRect.yMin - originalScreenRect.yMin);

            return new Vector4(left, right, top, bottom);
        }

        /// <summary>
        /// Insets of 0.5 px or less count as no adjustment.
        /// </summary>
        private static bool HasAnyAppliedInset(Vector4 appliedInsets)
        {
            return appliedInsets.x > LayoutChangeEpsilon ||
                   appliedInsets.y > LayoutChangeEpsilon ||
                   appliedInsets.z > LayoutChangeEpsilon ||
                   appliedInsets.w > LayoutChangeEpsilon;
        }

        private static bool VectorsDiffer(Vector4 a, Vector4 b)
        {
            return Mathf.Abs(a.x - b.x) > LayoutChangeEpsilon ||
                   Mathf.Abs(a.y - b.y) > LayoutChangeEpsilon ||
                   Mathf.Abs(a.z - b.z) > LayoutChangeEpsilon ||
                   Mathf.Abs(a.w - b.w) > LayoutChangeEpsilon;
        }

        private bool ShouldApplySafeArea()
        {
            return ShouldRunOnThisDevice();
        }

        /// <summary>
        /// Screen.safeArea is in screen pixels with the origin at the bottom-left.
        /// </summary>
        private Rect GetRawSafeArea()
        {
            return Screen.safeArea;
        }

        /// <summary>
        /// Requires a mobile platform and a handheld device type. An unknown DPI (0 or less) is
        /// treated as a phone. Example: 1080x2400 at 400 dpi gives sqrt(6926400)/400 ≈ 6.58 inches,
        /// which is within the limit, so the pass runs.
        /// </summary>
        private bool ShouldRunOnThisDevice()
        {
            if (!Application.isMobilePlatform)
                return false;

            if (SystemInfo.deviceType != DeviceType.Handheld)
                return false;

            float dpi = Screen.dpi;
            if (dpi <= 0f)
                return true;

            float diagonalInches = Mathf.Sqrt((float)(Screen.width * Screen.width + Screen.height * Screen.height)) / dpi;
            return diagonalInches <= MaxPhoneDiagonalInches;
        }

        /// <summary>
        /// Clamps each edge to the screen so later anchor fractions stay within 0..1 and deltas
        /// never target off-screen space.
        /// </summary>
        private Rect GetTargetSafeArea(Rect rawSafeArea)
        {
            Rect safeArea = rawSafeArea;

            safeArea.xMin = Mathf.Clamp(safeArea.xMin, 0f, Screen.width);
            safeArea.xMax = Mathf.Clamp(safeArea.xMax, 0f, Screen.width);
            safeArea.yMin = Mathf.Clamp(safeArea.yMin, 0f, Screen.height);
            safeArea.yMax = Mathf.Clamp(safeArea.yMax, 0f, Screen.height);

            if (!_includingCorners || _cornerPadding <= 0f)
                return safeArea;

            return ApplyCornerGuards(safeArea);
        }

        /// <summary>
        /// Tests the panel's current (restored) rectangle against four square corner zones, each of
        /// side cornerSize. For every corner it covers, the adjacent safe-area edges are pushed
        /// inward by cornerSize. Example: padding 48 gives cornerSize 48 and a required overlap of
        /// 24 px on both axes.
        /// </summary>
        private Rect ApplyCornerGuards(Rect safeArea)
        {
            Rect panelRect = GetScreenRect();
            // Capped at half the screen on each axis so opposite guards cannot cross each other.
            float cornerSize = Mathf.Min(_cornerPadding, Screen.width * 0.5f, Screen.height * 0.5f);
            float minimumOverlap = cornerSize * CornerOverlapRatio;

            // Unity screen space has Y=0 at the bottom of the screen.
            if (OverlapsCorner(panelRect, new Rect(0f, Screen.height - cornerSize, cornerSize, cornerSize), minimumOverlap))
            {
                safeArea.xMin = Mathf.Max(safeArea.xMin, cornerSize);
                safeArea.yMax = Mathf.Min(safeArea.yMax, Screen.height - cornerSize);
            }

            if (OverlapsCorner(panelRect, new Rect(Screen.width - cornerSize, Screen.height - cornerSize, cornerSize, cornerSize), minimumOverlap))
            {
                safeArea.xMax = Mathf.Min(safeArea.xMax, Screen.width - cornerSize);
                safeArea.yMax = Mathf.Min(safeArea.yMax, Screen.height - cornerSize);
            }

            if (OverlapsCorner(panelRect, new Rect(0f, 0f, cornerSize, cornerSize), minimumOverlap))
            {
                safeArea.xMin = Mathf.Max(safeArea.xMin, cornerSize);
                safeArea.yMin = Mathf.Max(safeArea.yMin, cornerSize);
            }

            if (OverlapsCorner(panelRect, new Rect(Screen.width - cornerSize, 0f, cornerSize, cornerSize), minimumOverlap))
            {
                safeArea.xMax = Mathf.Min(safeArea.xMax, Screen.width - cornerSize);
                safeArea.yMin = Mathf.Max(safeArea.yMin, cornerSize);
            }

            return safeArea;
        }

        /// <summary>
        /// Overlap on an axis is the length of the intersection; a negative result means the
        /// rectangles are apart on that axis and the test fails.
        /// </summary>
        private static bool OverlapsCorner(Rect panelRect, Rect cornerRect, float minOverlap)
        {
            float overlapWidth = Mathf.Min(panelRect.xMax, cornerRect.xMax) - Mathf.Max(panelRect.xMin, cornerRect.xMin);
            float overlapHeight = Mathf.Min(panelRect.yMax, cornerRect.yMax) - Mathf.Max(panelRect.yMin, cornerRect.yMin);
            return overlapWidth >= minOverlap && overlapHeight >= minOverlap;
        }

        /// <summary>
        /// Reads the captured anchors, not the current ones, because the current ones may already
        /// hold safe-area fractions.
        /// </summary>
        private bool UsesFullStretchOnAxis(bool horizontal)
        {
            if (horizontal)
                return Mathf.Approximately(_originalAnchorMin.x, 0f) && Mathf.Approximately(_originalAnchorMax.x, 1f);

            return Mathf.Approximately(_originalAnchorMin.y, 0f) && Mathf.Approximately(_originalAnchorMax.y, 1f);
        }

        /// <summary>
        /// The delta is computed in screen pixels, then converted to the parent's local units
        /// before it is added to anchoredPosition.
        /// </summary>
        private void MoveInsideSafeArea(Rect safeArea, bool horizontally, bool vertically)
        {
            Rect screenRect = GetScreenRect();
            Vector2 screenDelta = Vector2.zero;

            if (horizontally)
                screenDelta.x = GetAxisDelta(screenRect.xMin, screenRect.xMax, safeArea.xMin, safeArea.xMax);

            if (vertically)
                screenDelta.y = GetAxisDelta(screenRect.yMin, screenRect.yMax, safeArea.yMin, safeArea.yMax);

            if (screenDelta == Vector2.zero)
                return;

            _rectTransform.anchoredPosition += ScreenDeltaToParentLocalDelta(screenDelta);
        }

        /// <summary>
        /// Returns how far to shift on one axis to bring the rectangle inside the safe range.
        /// Example: rect 100..300 in safe 150..900 returns 50; rect 850..1000 in the same range
        /// returns -100; a fitting rect returns 0.
        /// </summary>
        private static float GetAxisDelta(float rectMin, float rectMax, float safeMin, float safeMax)
        {
            float rectSize = rectMax - rectMin;
            float safeSize = safeMax - safeMin;

            // If the UI is wider/taller than the safe area, there is no valid position that can keep
            // every edge inside. Center it as the best available compromise.
            if (rectSize > safeSize)
                return (safeMin + safeMax) * 0.5f - (rectMin + rectMax) * 0.5f;

            if (rectMin < safeMin)
                return safeMin - rectMin;

            if (rectMax > safeMax)
                return safeMax - rectMax;

            return 0f;
        }

        /// <summary>
        /// Converts all four world corners and keeps their min and max, so the result is the
        /// screen-space bounding box even if the panel is rotated.
        /// </summary>
        private Rect GetScreenRect()
        {
            _rectTransform.GetWorldCorners(_worldCorners);

            Camera cam = GetCanvasCamera();
            Vector2 min = RectTransformUtility.WorldToScreenPoint(cam, _worldCorners[0]);
            Vector2 max = min;

            for (int i = 1; i < _worldCorners.Length; i++)
            {
                Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(cam, _worldCorners[i]);
                min = Vector2.Min(min, screenPoint);
                max = Vector2.Max(max, screenPoint);
            }

            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        /// <summary>
        /// Mapping screen points (0,0) and the delta into the parent and subtracting yields the
        /// delta in local units, which folds in canvas scaling. Example: with a canvas scale factor
        /// of 2, a 40 px delta becomes 20 local units. With no parent, the screen delta is used
        /// unchanged.
        /// </summary>
        private Vector2 ScreenDeltaToParentLocalDelta(Vector2 screenDelta)
        {
            if (_parentRectTransform == null)
                return screenDelta;

            Camera cam = GetCanvasCamera();

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _parentRectTransform,
                Vector2.zero,
                cam,
                out Vector2 currentScreenPointLocal);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _parentRectTransform,
                screenDelta,
                cam,
                out Vector2 targetScreenDeltaPointLocal);

            return targetScreenDeltaPointLocal - currentScreenPointLocal;
        }

        /// <summary>
        /// Left and right fills span the full original height and top and bottom fills the full
        /// original width, so corner areas are covered by two fills. Each edge is shown only for
        /// axes enabled by the mode and gaps wider than GapFillMinSize.
        /// </summary>
        private void SyncGapFillImages(
            Rect originalScreenRect,
            Rect adjustedScreenRect,
            bool horizontally,
            bool vertically)
        {
            // Without a parent there is nowhere to place fills, so existing ones are just hidden.
            if (!_createGapFillImage || _parentRectTransform == null)
            {
                SetGapFillVisible(false);
                return;
            }

            bool showLeft = horizontally && adjustedScreenRect.xMin > originalScreenRect.xMin + GapFillMinSize;
            bool showRight = horizontally && adjustedScreenRect.xMax < originalScreenRect.xMax - GapFillMinSize;
            bool showTop = vertically && adjustedScreenRect.yMax < originalScreenRect.yMax - GapFillMinSize;
            bool showBottom = vertically && adjustedScreenRect.yMin > originalScreenRect.yMin + GapFillMinSize;

            SetGapFillRect(
                GapFillEdge.Left,
                showLeft,
                Rect.MinMaxRect(
                    originalScreenRect.xMin,
                    originalScreenRect.yMin,
                    adjustedScreenRect.xMin,
                    originalScreenRect.yMax));

            SetGapFillRect(
                GapFillEdge.Right,
                showRight,
                Rect.MinMaxRect(
                    adjustedScreenRect.xMax,
                    originalScreenRect.yMin,
                    originalScreenRect.xMax,
                    originalScreenRect.yMax));

            SetGapFillRect(
                GapFillEdge.Top,
                showTop,
                Rect.MinMaxRect(
                    originalScreenRect.xMin,
                    adjustedScreenRect.yMax,
                    originalScreenRect.xMax,
                    originalScreenRect.yMax));

            SetGapFillRect(
                GapFillEdge.Bottom,
                showBottom,
                Rect.MinMaxRect(
                    originalScreenRect.xMin,
                    originalScreenRect.yMin,
                    originalScreenRect.xMax,
                    adjustedScreenRect.yMin));
        }

        /// <summary>
        /// Hidden edges are deactivated but kept for reuse; visible edges get their object created
        /// on demand and are re-anchored and recolored each time.
        /// </summary>
        private void SetGapFillRect(GapFillEdge edge, bool isVisible, Rect screenRect)
        {
            int index = (int)edge;

            if (!isVisible)
            {
                if (_gapFillRects[index] != null)
                    _gapFillRects[index].gameObject.SetActive(false);

                return;
            }

            RectTransform gapFillRect = GetOrCreateGapFill(index);
            if (gapFillRect == null)
                return;

            gapFillRect.gameObject.SetActive(true);
            ApplyScreenRectToParentAnchors(gapFillRect, screenRect);

            Image image = _gapFillImages[index];
            if (image != null)
            {
                image.color = _gapFillColor;
                image.raycastTarget = false;
            }
        }

        /// <summary>
        /// The fill is inserted at the panel's own sibling index, which pushes the panel one slot
        /// later, so the fill renders behind it. Raycast targeting is off so the fill never blocks
        /// input.
        /// </summary>
        private RectTransform GetOrCreateGapFill(int index)
        {
            if (_gapFillRects[index] != null)
                return _gapFillRects[index];

            if (_parentRectTransform == null)
                return null;

            GameObject gapFillObject = new GameObject(
                GapFillNames[index],
                typeof(RectTransform),
                typeof(CanvasRenderer),
                typeof(Image));

            RectTransform rectTransform = gapFillObject.GetComponent<RectTransform>();
            rectTransform.SetParent(_parentRectTransform, false);
            rectTransform.SetSiblingIndex(Mathf.Max(0, _rectTransform.GetSiblingIndex()));

            Image image = gapFillObject.GetComponent<Image>();
            image.color = _gapFillColor;
            image.raycastTarget = false;

            _gapFillRects[index] = rectTransform;
            _gapFillImages[index] = image;

            return rectTransform;
        }

        /// <summary>
        /// Turns a screen rectangle into anchor fractions of the parent and zeroes offsets so the
        /// fill matches the rectangle exactly. Example: parent xMin -540 and width 1080, local x
        /// from -540 to -490 gives anchors 0 to about 0.046.
        /// </summary>
        private void ApplyScreenRectToParentAnchors(RectTransform target, Rect screenRect)
        {
            Camera cam = GetCanvasCamera();

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _parentRectTransform,
                new Vector2(screenRect.xMin, screenRect.yMin),
                cam,
                out Vector2 minLocal);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _parentRectTransform,
                new Vector2(screenRect.xMax, screenRect.yMax),
                cam,
                out Vector2 maxLocal);

            Rect parentRect = _parentRectTransform.rect;

            // A zero-sized parent would make the divisions below meaningless, so the fill is
            // hidden instead.
            if (Mathf.Approximately(parentRect.width, 0f) || Mathf.Approximately(parentRect.height, 0f))
            {
                target.gameObject.SetActive(false);
                return;
            }

            Vector2 anchorMin = new Vector2(
                (minLocal.x - parentRect.xMin) / parentRect.width,
                (minLocal.y - parentRect.yMin) / parentRect.height);

            Vector2 anchorMax = new Vector2(
                (maxLocal.x - parentRect.xMin) / parentRect.width,
                (maxLocal.y - parentRect.yMin) / parentRect.height);

            target.anchorMin = anchorMin;
            target.anchorMax = anchorMax;
            target.offsetMin = Vector2.zero;
            target.offsetMax = Vector2.zero;
            target.localScale = Vector3.one;
        }

        private void SetGapFillVisible(bool isVisible)
        {
            for (int i = 0; i < _gapFillRects.Length; i++)
            {
                if (_gapFillRects[i] != null)
                    _gapFillRects[i].gameObject.SetActive(isVisible);
            }
        }

        /// <summary>
        /// Destroy is deferred and only allowed in play mode, so edit mode uses DestroyImmediate.
        /// The slots are nulled so a later pass would recreate the fills.
        /// </summary>
        private void DestroyGapFillImages()
        {
            for (int i = 0; i < _gapFillRects.Length; i++)
            {
                if (_gapFillRects[i] == null)
                    continue;

                GameObject gapFillObject = _gapFillRects[i].gameObject;

                if (Application.isPlaying)
                    Destroy(gapFillObject);
                else
                    DestroyImmediate(gapFillObject);

                _gapFillRects[i] = null;
                _gapFillImages[i] = null;
            }
        }

        /// <summary>
        /// Returns null for overlay canvases or when no canvas was found, which
        /// RectTransformUtility treats as a plain screen-space mapping.
        /// </summary>
        private Camera GetCanvasCamera()
        {
            if (_rootCanvas == null)
                return null;

            if (_rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
                return null;

            return _rootCanvas.worldCamera;
        }
    }
}
