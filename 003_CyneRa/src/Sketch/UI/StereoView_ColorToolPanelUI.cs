/*
 * Edits the colour of a selected solid shape while the sketch is in the change-shape-colour state,
 * and adds a screen eyedropper. A selection arrives through the state's static selection event, or
 * from the current state on enable, and copies the shape's first keyframe primary colour into the
 * local picker. The apply button sends the picker colour back through that state. Clicking the
 * pick button sets a shared picking flag, fades the button, covers the master canvas with an
 * invisible blocker and swaps the cursor. Update then samples the pixel under the mouse at frame
 * end until the button is released or Escape is pressed.
 */
using System.Collections;
using CyneRa.Extensions;
using Sketch.Components;
using Sketch.Core;
using Sketch.Core.FSM;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class StereoView_ColorToolPanelUI : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField]
        private FlexibleColorPicker _localColorPicker;
        [SerializeField]
        private Button _applyBtn;
        [SerializeField]
        private Button _colorPickBtn;

        [Header("Mouse Colour Pick")]
        [SerializeField]
        private Texture2D _colorPickCursor;
        /// <summary>
        /// Offset of the click point inside the cursor image, used for both the assigned cursor and
        /// the generated one.
        /// </summary>
        [SerializeField]
        private Vector2 _colorPickCursorHotspot = new Vector2(4, 28);
        [SerializeField]
        private Sprite _colorPickButtonIcon;

        /// <summary>
        /// Used only when the pick button is cloned at runtime: the clone is min(48, apply height)
        /// wide and sits 10 units left of the shrunken apply button.
        /// </summary>
        private const float RuntimeColorPickButtonGap = 10f;
        private const float RuntimeColorPickButtonSize = 48f;
        /// <summary>
        /// One cached yield instruction is shared by every sampling coroutine, so sampling each
        /// frame allocates nothing new.
        /// </summary>
        private readonly WaitForEndOfFrame _frameEnd = new WaitForEndOfFrame();
        /// <summary>
        /// A 1x1 texture created on the first sample and reused for every later read.
        /// </summary>
        private Texture2D _sampleTexture;
        /// <summary>
        /// The generated cursor and icon belong to this component and are destroyed in OnDestroy;
        /// serialized assets are never destroyed here.
        /// </summary>
        private Texture2D _generatedColorPickCursor;
        private Sprite _generatedColorPickButtonIcon;
        /// <summary>
        /// Exists only while picking; it is created on start and destroyed on stop.
        /// </summary>
        private GameObject _colorPickRaycastBlocker;
        private CanvasGroup _colorPickButtonCanvasGroup;
        private Canvas _rootCanvas;
        /// <summary>
        /// Frame on which picking began, or -1 when idle; Update skips that frame so the release
        /// that clicked the pick button does not end picking at once.
        /// </summary>
        private int _colorPickStartedFrame = -1;
        /// <summary>
        /// True while a sampling coroutine waits for frame end, which keeps at most one sample
        /// pending.
        /// </summary>
        private bool _isSamplingColor;
        /// <summary>
        /// Set on mouse release; the pending sample still runs, then picking stops.
        /// </summary>
        private bool _finishColorPickAfterSample;

        /// <summary>
        /// Set only through the selection listener and cleared on disable.
        /// </summary>
        public SolidShape SelectedSolidShape { get; private set; }

        /// <summary>
        /// Static, so it is shared by every instance of this panel and readable by other code.
        /// </summary>
        public static bool IsMouseColorPicking { get; private set; }

        private void OnEnable()
        {
            // Removing before adding keeps repeated enables from registering the handler twice.
            SketchDrawingState_Change3DShapeColor.OnShapeSelectionChanged -= OnShapeSelectedListener;
            SketchDrawingState_Change3DShapeColor.OnShapeSelectionChanged += OnShapeSelectedListener;

            // Picks up a selection made while the panel was disabled, when the event was not being
            // heard.
            if (DrawingManager.SketchStateHandler.CurrentState is SketchDrawingState_Change3DShapeColor state &&
                state.SelectedShape != null)
            {
                OnShapeSelectedListener(state.SelectedShape);
            }
        }

        private void OnDisable()
        {
            // Deactivating the object stops its coroutines, so the sampling flag is reset here;
            // otherwise Update would never start another sample.
            StopMouseColorPicking();
            _isSamplingColor = false;
            SelectedSolidShape = null;
            SketchDrawingState_Change3DShapeColor.OnShapeSelectionChanged -= OnShapeSelectedListener;
        }

        private void Start()
        {
            InitComponents();
        }

        /// <summary>
        /// Order matters: Escape cancels before any sampling, the start frame is skipped, and a
        /// release still gets one last sample at that position.
        /// </summary>
        private void Update()
        {
            if (!IsMouseColorPicking)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                StopMouseColorPicking();
                return;
            }

            if (Time.frameCount == _colorPickStartedFrame)
            {
                return;
            }

            if (Input.GetMouseButtonUp(0))
            {
                _finishColorPickAfterSample = true;
            }

            if (!_isSamplingColor)
            {
                StartCoroutine(SampleColorUnderCursor(Input.mousePosition));
            }
        }

        /// <summary>
        /// Only the generated textures and sprite are destroyed; the serialized cursor and icon are
        /// left alone.
        /// </summary>
        private void OnDestroy()
        {
            StopMouseColorPicking();

            if (_sampleTexture != null)
            {
                Destroy(_sampleTexture);
            }

            if (_generatedColorPickButtonIcon != null)
            {
                Destroy(_generatedColorPickButtonIcon);
            }

            if (_generatedColorPickCursor != null)
            {
                Destroy(_generatedColorPickCursor);
            }
        }

        /// <summary>
        /// Runs in Start, after OnEnable, so SyncPresentValues can overwrite the white default when
        /// a selection already came in.
        /// </summary>
        private void InitComponents()
        {
            if (_localColorPicker != null)
            {
                _localColorPicker.ChangeMode(FlexibleColorPicker.MainPickingMode.HS);
                _localColorPicker.SetColor(Color.white);
                SyncPresentValues();
            }

            // Must come before the listener is added below so that a cloned button also gets the
            // pick handler.
            EnsureColorPickButton();

            if (_applyBtn != null)
            {
                _applyBtn.onClick.AddListener(OnColorApplyBtnClicked);
            }

            if (_colorPickBtn != null)
            {
                _colorPickBtn.onClick.AddListener(OnColorPickBtnClicked);
                _colorPickBtn.interactable = true;
            }
        }

        private void OnColorApplyBtnClicked()
        {
            // Applies only while a shape is selected and the sketch is still in the colour-change
            // state; otherwise the click does nothing.
            if (SelectedSolidShape != null &&
                DrawingManager.SketchStateHandler.CurrentState is SketchDrawingState_Change3DShapeColor state)
            {
                state.ChangeTargetShapeColor(SelectedSolidShape.LocalSketchViewShape, _localColorPicker.color);
                SelectedSolidShape.AttachedHighlightEffect.Refresh(false);
            }
        }

        private void OnColorPickBtnClicked()
        {
            if (_localColorPicker == null)
            {
                return;
            }

            // Ignores a second click while picking is active; the button is also made
            // non-interactable then.
            if (IsMouseColorPicking)
            {
                return;
            }

            IsMouseColorPicking = true;
            _finishColorPickAfterSample = false;
            _colorPickStartedFrame = Time.frameCount;
            SetColorPickButtonPicking(true);
            EnsureColorPickRaycastBlocker();
            Cursor.SetCursor(GetColorPickCursorTexture(), _colorPickCursorHotspot, CursorMode.Auto);
        }

        /// <summary>
        /// The blocker check lets this instance clean up even when another instance has already
        /// cleared the shared flag.
        /// </summary>
        private void StopMouseColorPicking()
        {
            if (!IsMouseColorPicking && _colorPickRaycastBlocker == null)
            {
                return;
            }

            IsMouseColorPicking = false;
            _finishColorPickAfterSample = false;
            _colorPickStartedFrame = -1;
            // A null texture restores the default system cursor.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            SetColorPickButtonPicking(false);
            DestroyColorPickRaycastBlocker();
        }

        /// <summary>
        /// The mouse position is captured when the coroutine starts and read after rendering
        /// completes. ReadPixels needs the finished frame in the active render target.
        /// </summary>
        private IEnumerator SampleColorUnderCursor(Vector2 screenPosition)
        {
            _isSamplingColor = true;
            yield return _frameEnd;

            // Picking may have been cancelled by Escape or by disabling during the wait, so the
            // flag is checked again before the sample is used.
            if (IsMouseColorPicking && TrySampleScreenColor(screenPosition, out Color sampledColor))
            {
                _localColorPicker.SubmitColorAsHex(sampledColor);
            }

            var shouldFinish = _finishColorPickAfterSample;
            _isSamplingColor = false;

            if (shouldFinish)
            {
                StopMouseColorPicking();
            }
        }

        /// <summary>
        /// Returns false and white when the screen has no size. Example: a mouse at (1920.4, -3) on
        /// a 1920x1080 screen rounds to x 1920, which clamps to 1919, and y clamps to 0.
        /// </summary>
        private bool TrySampleScreenColor(Vector2 screenPosition, out Color sampledColor)
        {
            sampledColor = Color.white;

            if (Screen.width <= 0 || Screen.height <= 0)
            {
                return false;
            }

            if (_sampleTexture == null)
            {
                // RGB24 has no alpha channel, so the sampled colour always comes back opaque.
                _sampleTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);
                _sampleTexture.name = "ColorToolPanel Screen Sample";
                _sampleTexture.filterMode = FilterMode.Point;
            }

            var x = Mathf.Clamp(Mathf.RoundToInt(screenPosition.x), 0, Screen.width - 1);
            var y = Mathf.Clamp(Mathf.RoundToInt(screenPosition.y), 0, Screen.height - 1);

            _sampleTexture.ReadPixels(new Rect(x, y, 1, 1), 0, 0);
            _sampleTexture.Apply(false);
            sampledColor = _sampleTexture.GetPixel(0, 0);
            return true;
        }

        /// <summary>
        /// Fades the button's parent, or the button when it has no parent, to 0.55 alpha and stops
        /// it taking raycasts. A missing CanvasGroup is added once and then cached.
        /// </summary>
        private void SetColorPickButtonPicking(bool isPicking)
        {
            if (_colorPickBtn == null)
            {
                return;
            }

            _colorPickBtn.interactable = !isPicking;

            if (_colorPickButtonCanvasGroup == null)
            {
                Transform visualRoot = _colorPickBtn.transform.parent != null ? _colorPickBtn.transform.parent : _colorPickBtn.transform;
                _colorPickButtonCanvasGroup = visualRoot.GetComponent<CanvasGroup>();

                if (_colorPickButtonCanvasGroup == null)
                {
                    _colorPickButtonCanvasGroup = visualRoot.gameObject.AddComponent<CanvasGroup>();
                }
            }

            _colorPickButtonCanvasGroup.alpha = isPicking ? 0.55f : 1f;
            _colorPickButtonCanvasGroup.blocksRaycasts = !isPicking;
        }

        /// <summary>
        /// When no pick button is assigned, the apply button's parent container is cloned as a
        /// sibling in the grandparent. Both parents must be RectTransforms; if not, the panel runs
        /// without a pick button.
        /// </summary>
        private void EnsureColorPickButton()
        {
            if (_colorPickBtn != null)
            {
                return;
            }

            if (_applyBtn == null)
            {
                return;
            }

            var applyButtonRoot = _applyBtn.transform.parent as RectTransform;
            if (applyButtonRoot == null)
            {
                return;
            }

            var colorPickParentRoot = applyButtonRoot.parent as RectTransform;
            if (colorPickParentRoot == null)
            {
                return;
            }

            var colorPickRootObject = Instantiate(applyButtonRoot.gameObject, colorPickParentRoot);
            colorPickRootObject.name = "ColorPickBtn";

            var colorPickRoot = colorPickRootObject.GetComponent<RectTransform>();
            ConfigureRuntimeColorPickButtonLayout(applyButtonRoot, colorPickRoot);
            // Searches inactive children too, so the clone's button is found even if it starts
            // hidden.
            _colorPickBtn = colorPickRootObject.GetComponentInChildren<Button>(true);

            if (_colorPickBtn == null)
            {
                return;
            }

            _colorPickBtn.onClick.RemoveAllListeners();
            AddRuntimeColorPickButtonIcon(colorPickRootObject);
        }

        /// <summary>
        /// Splits the apply container's width between the two buttons, keeping the left edge.
        /// Example: apply width 300, height 40, pivot x 0.5, x 0. The pick width is min(48,40)=40
        /// and the apply width is max(120,300-40-10)=250. The left edge is -150, the pick centre is
        /// -130 and the apply centre is 25, so the right edge stays at 150. Originals narrower than
        /// 170 extend past their old right edge.
        /// </summary>
        private void ConfigureRuntimeColorPickButtonLayout(RectTransform applyButtonRoot, RectTransform colorPickRoot)
        {
            if (applyButtonRoot == null || colorPickRoot == null)
            {
                return;
            }

            float availableWidth = applyButtonRoot.sizeDelta.x;
            float colorPickWidth = Mathf.Min(RuntimeColorPickButtonSize, applyButtonRoot.sizeDelta.y);
            float applyWidth = Mathf.Max(120f, availableWidth - colorPickWidth - RuntimeColorPickButtonGap);
            float availableLeft = applyButtonRoot.anchoredPosition.x - applyButtonRoot.sizeDelta.x * applyButtonRoot.pivot.x;

            colorPickRoot.sizeDelta = new Vector2(colorPickWidth, applyButtonRoot.sizeDelta.y);
            colorPickRoot.anchoredPosition = new Vector2(
                availableLeft + colorPickWidth * colorPickRoot.pivot.x,
                applyButtonRoot.anchoredPosition.y);

            applyButtonRoot.sizeDelta = new Vector2(applyWidth, applyButtonRoot.sizeDelta.y);
            applyButtonRoot.anchoredPosition = new Vector2(
                availableLeft + colorPickWidth + RuntimeColorPickButtonGap + applyWidth * applyButtonRoot.pivot.x,
                applyButtonRoot.anchoredPosition.y);
        }

        private void AddRuntimeColorPickButtonIcon(GameObject colorPickRoot)
        {
            if (colorPickRoot == null || _colorPickBtn == null)
            {
                return;
            }

            // Hides every text label copied from the apply button so that only the icon shows.
            foreach (var labelText in colorPickRoot.GetComponentsInChildren<TMP_Text>(true))
            {
                labelText.text = string.Empty;
                labelText.gameObject.SetActive(false);
            }

            var icon = GetColorPickButtonSprite();
            if (icon == null)
            {
                return;
            }

            var iconObject = new GameObject("EyeDropperIcon", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            iconObject.transform.SetParent(_colorPickBtn.transform, false);

            var iconRect = iconObject.GetComponent<RectTransform>();
            iconRect.anchorMin = new Vector2(0.5f, 0.5f);
            iconRect.anchorMax = new Vector2(0.5f, 0.5f);
            iconRect.anchoredPosition = Vector2.zero;
            iconRect.sizeDelta = new Vector2(28f, 28f);

            var iconImage = iconObject.GetComponent<Image>();
            iconImage.sprite = icon;
            iconImage.preserveAspect = true;
            // Turning off raycasts on the icon lets clicks reach the button's own graphic.
            iconImage.raycastTarget = false;
        }

        /// <summary>
        /// Uses the serialized sprite first, then the cached generated one, then builds one from
        /// the cursor texture. That texture may be the serialized cursor; only the sprite is stored
        /// for destruction.
        /// </summary>
        private Sprite GetColorPickButtonSprite()
        {
            if (_colorPickButtonIcon != null)
            {
                return _colorPickButtonIcon;
            }

            if (_generatedColorPickButtonIcon != null)
            {
                return _generatedColorPickButtonIcon;
            }

            var texture = GetColorPickCursorTexture();
            if (texture == null)
            {
                return null;
            }

            _generatedColorPickButtonIcon = Sprite.Create(
                texture,
                new Rect(0, 0, texture.width, texture.height),
                new Vector2(0.5f, 0.5f),
                100f);
            return _generatedColorPickButtonIcon;
        }

        private Texture2D GetColorPickCursorTexture()
        {
            if (_colorPickCursor != null)
            {
                return _colorPickCursor;
            }

            if (_generatedColorPickCursor == null)
            {
                _generatedColorPickCursor = CreateGeneratedColorPickCursor();
            }

            return _generatedColorPickCursor;
        }

        /// <summary>
        /// A fully transparent Image stretched over the master canvas and placed as its last
        /// sibling is drawn on top. It takes every UI raycast while picking, so clicks on other UI
        /// do nothing. Without a master canvas, picking goes on with no blocker.
        /// </summary>
        private void EnsureColorPickRaycastBlocker()
        {
            if (_colorPickRaycastBlocker != null)
            {
                return;
            }

            _rootCanvas = _rootCanvas != null ? _rootCanvas : AdvanceModuleUIManager.Instance.MasterCanvas;
            if (_rootCanvas == null)
            {
                return;
            }

            _colorPickRaycastBlocker = new GameObject(
                "ColorPickRaycastBlocker",
                typeof(RectTransform),
                typeof(CanvasRenderer),
                typeof(Image));
            // The blocker copies this panel's layer, so cameras and raycasters that handle the
            // panel also handle it.
            _colorPickRaycastBlocker.layer = gameObject.layer;
            _colorPickRaycastBlocker.transform.SetParent(_rootCanvas.transform, false);
            _colorPickRaycastBlocker.transform.SetAsLastSibling();

            var rectTransform = _colorPickRaycastBlocker.GetComponent<RectTransform>();
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;

            var image = _colorPickRaycastBlocker.GetComponent<Image>();
            image.color = new Color(0f, 0f, 0f, 0f);
            image.raycastTarget = true;
        }

        private void DestroyColorPickRaycastBlocker()
        {
            if (_colorPickRaycastBlocker == null)
            {
                return;
            }

            Destroy(_colorPickRaycastBlocker);
            // Destroy is deferred, so the reference is cleared at once to let the next pick create
            // a fresh blocker.
            _colorPickRaycastBlocker = null;
        }

        /// <summary>
        /// Builds a 32x32 texture cleared to transparent and draws three segments on it. Each
        /// segment gets a 5-wide outline and then a 3-wide colour on top, leaving a one-pixel
        /// border. The pixels are uploaded once by Apply.
        /// </summary>
        private Texture2D CreateGeneratedColorPickCursor()
        {
            var size = 32;
            var cursor = new Texture2D(size, size, TextureFormat.RGBA32, false);
            cursor.name = "Generated Color Pick Cursor";
            cursor.filterMode = FilterMode.Point;

            var pixels = new Color32[size * size];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color32(0, 0, 0, 0);
            }

            cursor.SetPixels32(pixels);

            var outline = new Color32(12, 18, 24, 255);
            var fill = new Color32(255, 255, 255, 255);
            var accent = new Color32(0, 173, 168, 255);

            // The colour pass must follow its outline pass, or the outline would cover it.
            DrawLine(cursor, 7, 25, 23, 9, outline, 5);
            DrawLine(cursor, 7, 25, 23, 9, fill, 3);
            DrawLine(cursor, 3, 29, 9, 23, outline, 5);
            DrawLine(cursor, 3, 29, 9, 23, accent, 3);
            DrawLine(cursor, 21, 7, 26, 12, outline, 5);
            DrawLine(cursor, 21, 7, 26, 12, accent, 3);

            cursor.Apply(false);
            return cursor;
        }

        /// <summary>
        /// Steps along the longer axis so that each step moves at most one pixel per axis, stamping
        /// steps+1 blocks. Example: (7,25) to (23,9) gives 16 steps with x rising and y falling by
        /// one each, so 17 blocks. A zero-length line stamps one block.
        /// </summary>
        private void DrawLine(Texture2D texture, int x0, int y0, int x1, int y1, Color32 color, int width)
        {
            var steps = Mathf.Max(Mathf.Abs(x1 - x0), Mathf.Abs(y1 - y0));
            if (steps <= 0)
            {
                SetPixelBlock(texture, x0, y0, width, color);
                return;
            }

            for (int step = 0; step <= steps; step++)
            {
                var t = step / (float)steps;
                var x = Mathf.RoundToInt(Mathf.Lerp(x0, x1, t));
                var y = Mathf.RoundToInt(Mathf.Lerp(y0, y1, t));
                SetPixelBlock(texture, x, y, width, color);
            }
        }

        /// <summary>
        /// Stamps a square of side 2*(width/2)+1, clipped to the texture: width 5 gives 5x5, width
        /// 3 gives 3x3 and width 4 also gives 5x5.
        /// </summary>
        private void SetPixelBlock(Texture2D texture, int centerX, int centerY, int width, Color32 color)
        {
            var radius = Mathf.Max(0, width / 2);
            for (int x = centerX - radius; x <= centerX + radius; x++)
            {
                for (int y = centerY - radius; y <= centerY + radius; y++)
                {
                    if (x < 0 || x >= texture.width || y < 0 || y >= texture.height)
                    {
                        continue;
                    }

                    texture.SetPixel(x, y, color);
                }
            }
        }

        /// <summary>
        /// Reads the primary colour of the shape's first keyframe, so the shape needs at least one
        /// keyframe. With no selection, the picker keeps its current colour.
        /// </summary>
        private void SyncPresentValues()
        {
            if (SelectedSolidShape != null)
            {
                var theColor =
                    HelperExtension.SerializableColorToColor32(SelectedSolidShape.LocalSketchViewShape.dataModelShape
                        .modelBase.keyframes[0].colorPrimary);
                _localColorPicker.SetColor(theColor);
            }
        }

        #region Action Events

        /// <summary>
        /// Called by the selection event and from OnEnable. A selection is accepted only while the
        /// panel is active in the hierarchy; a null shape or an inactive panel clears it.
        /// </summary>
        public void OnShapeSelectedListener(SolidShape targetShape)
        {
            if (gameObject.activeInHierarchy && targetShape != null)
            {
                SelectedSolidShape = targetShape;
                SyncPresentValues();
            }
            else
            {
                SelectedSolidShape = null;
            }
        }

        #endregion
    }
}
