/*
 * Runs a text tool panel that either edits a selected 3D text shape or previews a new one as a
 * ghost before it is placed. On enable it finds or loads a font store, fills the font dropdown,
 * and then either binds to the selected text shape or spawns a ghost at the origin backed by a new
 * DataModelMesh registered in MeshManager. Typing is debounced by 0.2 seconds and font changes
 * apply at once. Both rebuild geometry through the canvas's shared Text3d TTFText object, copy it
 * into the DataModelMesh and build a display mesh from its split arrays. The Place button turns
 * the ghost into a real shape through the AddText state. Selection events decide whether the panel
 * stays open, switches to another text shape, or closes the tool on the next frame.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DataModel;
using Sketch.Core.FSM;
using Sketch.Helper;
using TMPro;
using Sketch.UI.ContextWheel;
using CyneRa.Legacy;
using AssetBundles;
using Crosstales.BadWord;
using Sketch.Core;
using Sketch.Components;
namespace Sketch.UI
{
public class StereoView_AddTextToolPanelUI : MonoBehaviour
{
    [Header("UI Components")]
    [SerializeField] private TMP_InputField _textInputField;
    /// <summary>
    /// Option indices here line up with _loadedFontIds, because both are filled with the same ids
    /// and sorted the same way. Every update reads the font as _loadedFontIds[_fontDropdown.value].
    /// </summary>
    [SerializeField] private TMP_Dropdown _fontDropdown;
    [SerializeField] private Button _placeTextBtn;

    [Header("Settings")]
    [SerializeField] private float _defaultSpawnScale = 3f;
    /// <summary>
    /// Extrusion depth applied on every rebuild, whether spawning, editing or updating the ghost.
    /// </summary>
    [SerializeField] private float _defaultTextDepth = 0.3f;

    /// <summary>
    /// Set once TTFTextFontStore.Instance exists. SelectFontInDropdown and SpawnGhostAtOrigin do
    /// nothing until it is true.
    /// </summary>
    private bool _isFontStoreLoaded;
    /// <summary>
    /// True while LoadFontsOnEnable is waiting for the store. SpawnGhostAtOrigin refuses to run
    /// during that time.
    /// </summary>
    private bool _isLoadingFonts;
    /// <summary>
    /// Sorted font ids that back the dropdown options one to one. It is empty until
    /// PopulateFontDropdown runs, and every path that indexes it checks Count first.
    /// </summary>
    private List<string> _loadedFontIds = new List<string>();
    /// <summary>
    /// Mask passed to MultiManager in FilterText to select the bad-word filter.
    /// </summary>
    private ManagerMask _badWordManager = ManagerMask.BadWord;
    /// <summary>
    /// One shared delay instance, yielded again for every debounced text update.
    /// </summary>
    private static readonly WaitForSeconds _liveUpdateDelay = new WaitForSeconds(0.2f);

    // Edit-mode link tracking
    private SolidShape _selectedTextShape;
    /// <summary>
    /// Ensures only one undo record per editing session of a shape. It is reset whenever a shape is
    /// bound, spawned or reloaded by a state reset, so all edits until the next reset fall into a
    /// single undo step.
    /// </summary>
    private bool _undoRecordedForCurrentShape;
    /// <summary>
    /// Handle of the pending debounced update. Each new keystroke stops it and starts it again.
    /// </summary>
    private Coroutine _liveUpdateRoutine;

    // In-progress spawn placement (text candidate state before tool exits)
    private bool _ghostActive;
    private string _ghostMeshUID;  // UID of the DataModelMesh backing the ghost — used for live content updates without re-entering state
    /// <summary>
    /// Kept so the same PointerClick entry can be removed from the EventTrigger, which stops
    /// entries from piling up across enables.
    /// </summary>
    private EventTrigger.Entry _fontDropdownClickEntry;
    private Coroutine _resetDropdownItemAlphasRoutine;

    // True when the tool is editing an existing spawned text object rather than preparing a new one
    private bool IsEditMode => _selectedTextShape != null;

    #region Unity Lifecycle

    /// <summary>
    /// Each listener is removed before it is added, so the handler stays attached exactly once even
    /// if it was already attached. Live-update listeners are attached only after the dropdown is
    /// filled, either here or at the end of LoadFontsOnEnable.
    /// </summary>
    private void OnEnable()
    {
        RegisterFontDropdownClickHook();
        if (_placeTextBtn != null)
        {
            _placeTextBtn.onClick.RemoveListener(OnPlaceTextClicked);
            _placeTextBtn.onClick.AddListener(OnPlaceTextClicked);
        }

        UpdatePlaceButtonVisibility();

        VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
        VisualEntity.OnSelectionChanged += OnShapeSelectedListener;

        SketchDrawingState.OnStateReset -= HandleStateReset;
        SketchDrawingState.OnStateReset += HandleStateReset;

        // Cleared so a value left from an earlier enable does not block SpawnGhostAtOrigin.
        _isLoadingFonts = false;
        bool fontStoreAlreadyLoaded = TTFTextFontStore.Instance != null;
        if (fontStoreAlreadyLoaded)
        {
            _isFontStoreLoaded = true;
            PopulateFontDropdown();
            SubscribeLiveUpdate();
            TryAutoSpawnOrPopulateFromSelection();
        }
        else
        {
            StartCoroutine(LoadFontsOnEnable());
        }
    }

    /// <summary>
    /// Tears down everything OnEnable set up. The ghost is cleared and the AddText state ends ghost
    /// placement, so no preview outlives the panel. The edit binding is dropped, so the next enable
    /// reads the selection again.
    /// </summary>
    private void OnDisable()
    {
        UnregisterFontDropdownClickHook();

        if (_placeTextBtn != null)
        {
            _placeTextBtn.onClick.RemoveListener(OnPlaceTextClicked);
        }

        VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
        SketchDrawingState.OnStateReset -= HandleStateReset;
        UnsubscribeLiveUpdate();

        // Stops a pending debounced update so it cannot rebuild a shape after the panel has
        // closed.
        if (_liveUpdateRoutine != null)
        {
            StopCoroutine(_liveUpdateRoutine);
            _liveUpdateRoutine = null;
        }

        // Clean up ghost placement if panel closes while ghost is visible
        Sketch_TextGhostPreviewHelper.ClearGhost();
        _ghostActive = false;
        _ghostMeshUID = null;
        // The null-conditional lets this run even when no state handler exists.
        var currentSketchState = DrawingManager.SketchStateHandler?.CurrentState as SketchDrawingState_AddText;
        if (currentSketchState != null) currentSketchState.EndGhostPlacement();

        _selectedTextShape = null;
    }

    /// <summary>
    /// Hooks text, font and sketch-selection changes. Remove-then-add keeps one subscription when
    /// it is called from both OnEnable paths over time.
    /// </summary>
    private void SubscribeLiveUpdate()
    {
        _textInputField.onValueChanged.RemoveListener(OnTextInputChanged);
        _textInputField.onValueChanged.AddListener(OnTextInputChanged);
        _fontDropdown.onValueChanged.RemoveListener(OnFontChanged);
        _fontDropdown.onValueChanged.AddListener(OnFontChanged);
        SketchInteractableElement.OnSelectChanged -= OnSketchSelectionChanged;
        SketchInteractableElement.OnSelectChanged += OnSketchSelectionChanged;
    }

    private void UnsubscribeLiveUpdate()
    {
        _textInputField.onValueChanged.RemoveListener(OnTextInputChanged);
        _fontDropdown.onValueChanged.RemoveListener(OnFontChanged);
        SketchInteractableElement.OnSelectChanged -= OnSketchSelectionChanged;
    }

    /// <summary>
    /// If the panel is still bound to a text shape, the inputs are reloaded from the model without
    /// notifying listeners, so no rebuild fires. The undo flag is cleared, so the next edit records
    /// a fresh undo step. Otherwise the ghost and edit binding are dropped.
    /// </summary>
    private void HandleStateReset()
    {
        if (_selectedTextShape != null && _selectedTextShape.LocalSketchViewShape != null)
        {
            DataModelShapeBase modelBase = _selectedTextShape.LocalSketchViewShape.dataModelShape.modelBase;
            if (modelBase != null && modelBase.isText)
            {
                _textInputField.SetTextWithoutNotify(modelBase.text);
                SelectFontInDropdown(modelBase.fontName);
                _undoRecordedForCurrentShape = false;
                if (_liveUpdateRoutine != null)
                {
                    StopCoroutine(_liveUpdateRoutine);
                    _liveUpdateRoutine = null;
                }
                UpdatePlaceButtonVisibility();
                return;
            }
        }

        // Not in edit mode — reset ghost and edit state
        Sketch_TextGhostPreviewHelper.ClearGhost();
        _ghostActive = false;
        _ghostMeshUID = null;
        _selectedTextShape = null;
        _undoRecordedForCurrentShape = false;
        if (_liveUpdateRoutine != null)
        {
            StopCoroutine(_liveUpdateRoutine);
            _liveUpdateRoutine = null;
        }
        UpdatePlaceButtonVisibility();
    }

    /// <summary>
    /// Picks the font store bundle scene by locale and then waits until the store's singleton
    /// exists. After that it runs the same setup sequence as the synchronous branch of OnEnable.
    /// </summary>
    private IEnumerator LoadFontsOnEnable()
    {
        _isLoadingFonts = true;

        bool isChineseLocale = IsChineseLocale(SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
        if (isChineseLocale)
        {
            yield return AssetBundleManager.LoadLevelAsync("scene_font_store_chinese", "TTFTextFontStoreChinese", true);
        }
        else
        {
            AssetBundleManager.SetSourceAssetBundleDirectoryBase();
            yield return AssetBundleManager.LoadLevelAsync("scene_font_store", "TTFTextFontStore", true);
        }

        // Safety wait if LoadLevelAsync returns before scene Awake()
        while (TTFTextFontStore.Instance == null)
        {
            yield return null;
        }

        _isFontStoreLoaded = true;
        _isLoadingFonts = false;
        PopulateFontDropdown();
        SubscribeLiveUpdate();
        TryAutoSpawnOrPopulateFromSelection();
    }

    #endregion

    #region Font Management

    /// <summary>
    /// In a locale whose code starts with zh, only fonts whose ids start with Microsoft YaHei,
    /// FangSong or KaiTi are kept; otherwise every embedded font is kept. Both lists are sorted
    /// with the same default comparer. For example, ids KaiTi and FangSong both become [FangSong,
    /// KaiTi], so dropdown value 1 maps to KaiTi.
    /// </summary>
    private void PopulateFontDropdown()
    {
        _loadedFontIds.Clear();
        _fontDropdown.ClearOptions();

        bool isChineseLocale = IsChineseLocale(SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
        List<string> options = new List<string>();

        foreach (TTFTextFontStoreFont font in TTFTextFontStore.Instance.embeddedFonts)
        {
            if (isChineseLocale)
            {
                if (font.fontid.StartsWith("Microsoft YaHei") || font.fontid.StartsWith("FangSong") || font.fontid.StartsWith("KaiTi"))
                {
                    _loadedFontIds.Add(font.fontid);
                    options.Add(font.fontid);
                }
            }
            else
            {
                _loadedFontIds.Add(font.fontid);
                options.Add(font.fontid);
            }
        }
        options.Sort();
        _loadedFontIds.Sort();
        _fontDropdown.AddOptions(options);

    }

    #endregion

    /// <summary>
    /// Enters edit mode when DrawingManager.SelectedShape is a SolidShape whose model is text,
    /// loading its text and font without notifying listeners. Any other selection, or none, leads
    /// to an attempt to spawn a ghost.
    /// </summary>
    private void TryAutoSpawnOrPopulateFromSelection()
    {
        SolidShape selectedTextShape = DrawingManager.SelectedShape as SolidShape;
        if (selectedTextShape != null && selectedTextShape.LocalSketchViewShape != null && selectedTextShape.LocalSketchViewShape.dataModelShape.modelBase.isText)
        {
            _selectedTextShape = selectedTextShape;
            _undoRecordedForCurrentShape = false;
            _textInputField.SetTextWithoutNotify(selectedTextShape.LocalSketchViewShape.dataModelShape.modelBase.text);
            SelectFontInDropdown(selectedTextShape.LocalSketchViewShape.dataModelShape.modelBase.fontName);
        }
        else
        {
            SpawnGhostAtOrigin();
        }

        UpdatePlaceButtonVisibility();
    }

    /// <summary>
    /// Each guard returns quietly: fonts not ready, no fonts, tool not in AddText, or state of the
    /// wrong type. In those cases no ghost exists and the Place button stays hidden.
    /// </summary>
    private void SpawnGhostAtOrigin()
    {
        if (_isLoadingFonts || !_isFontStoreLoaded || _loadedFontIds.Count == 0)
        {
            return;
        }

        if (DrawingManager.CurrentSketchState != SketchStateType.AddText)
        {
            return;
        }

        SketchDrawingState_AddText currentSketchState = DrawingManager.SketchStateHandler.CurrentState as SketchDrawingState_AddText;
        if (currentSketchState == null)
        {
            return;
        }

        bool isChineseLocale = IsChineseLocale(SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
        string defaultText = isChineseLocale ? "文本" : "Text";
        // The first sorted id, which matches dropdown index 0 set just below.
        string fontId = _loadedFontIds[0];

        _textInputField.SetTextWithoutNotify(defaultText);
        _fontDropdown.SetValueWithoutNotify(0);

        string filteredText = FilterText(defaultText, fontId);
        // An empty result becomes a single space, so TTFText is never rebuilt from an empty
        // string.
        if (string.IsNullOrEmpty(filteredText))
        {
            filteredText = " ";
        }

        SketchShapeCanvas sketchShapeCanvas = DrawingManager.SketchDesignDataHandler.SketchShapeCanvas;
        EnsureText3dObject(sketchShapeCanvas);

        // Uses the shared Text3d object as a scratch generator. Its mesh is read right after
        // RebuildMesh and copied out before anything else can rebuild it.
        TTFText ttfTextComp = sketchShapeCanvas.Text3d.GetComponent<TTFText>();
        ttfTextComp.FontId = fontId;
        ttfTextComp.Text = filteredText;
        ttfTextComp.ExtrusionMode = TTFText.ExtrusionModeEnum.Extrude;
        ttfTextComp.ExtrusionDepth = _defaultTextDepth;
        ttfTextComp.RebuildMesh();

        Mesh sourceMesh = sketchShapeCanvas.Text3d.GetComponent<MeshFilter>().sharedMesh;
        // Stops before any DataModelMesh is created or registered, so an empty rebuild leaves no
        // ghost and no mesh data.
        if (sourceMesh == null || sourceMesh.vertexCount == 0)
        {
            return;
        }

        // Marked as generated text with base data already loaded, and filled from the freshly
        // built mesh. Outline extraction and the split mesh are derived from that geometry before
        // OnMeshChanged.
        DataModelMesh dataModelMesh = new DataModelMesh();
        dataModelMesh.isText = true;
        dataModelMesh.isGenerated = true;
        dataModelMesh.meshName = "Text";
        dataModelMesh.SetLocalisedName("Text");
        dataModelMesh.uniqueID = SocialManager.Instance.GenerateGUID();
        dataModelMesh.isBaseDataLoaded = true;
        dataModelMesh.vertices = (Vector3[])sourceMesh.vertices.Clone();
        dataModelMesh.uv = (Vector2[])sourceMesh.uv.Clone();
        dataModelMesh.triangles = (int[])sourceMesh.triangles.Clone();
        dataModelMesh.ExtractOutlineFromText(ttfTextComp);
        dataModelMesh.GenerateSplitMesh();
        dataModelMesh.OnMeshChanged();

        MeshManager.Instance.AddMeshData(dataModelMesh);
        // The UID is kept so UpdateGhostText can fetch this same mesh data later, without going
        // back through the tool state.
        _ghostMeshUID = dataModelMesh.uniqueID;

        // The AddText state records the candidate's mesh UID, font, text, origin position and
        // scale.
        currentSketchState.SetTextCandidate(dataModelMesh.uniqueID, fontId, filteredText, Vector3.zero, _defaultSpawnScale);

        Transform ghostTransform = Sketch_TextGhostPreviewHelper.CreateOrReplaceGhost(BuildDisplayMeshFromDataModel(dataModelMesh, filteredText), Vector3.zero, _defaultSpawnScale);

        // Ghost placement and the Place button start only if the helper returned a ghost
        // transform.
        if (ghostTransform != null)
        {
            _ghostActive = true;
            currentSketchState.BeginGhostPlacement(ghostTransform);
        }
    }

    #region Live Update (Edit Mode)

    /// <summary>
    /// Each keystroke restarts the 0.2 second timer. Typing "abc" quickly gives one rebuild, 0.2
    /// seconds after "c".
    /// </summary>
    private void OnTextInputChanged(string val)
    {
        if (_liveUpdateRoutine != null)
        {
            StopCoroutine(_liveUpdateRoutine);
        }
        _liveUpdateRoutine = StartCoroutine(LiveUpdateAfterDelay());
    }

    private IEnumerator LiveUpdateAfterDelay()
    {
        yield return _liveUpdateDelay;
        // Edit mode takes priority: when a shape is bound, the ghost path is never taken.
        if (IsEditMode)
        {
            UpdateExistingTextShape();
        }
        else if (_ghostActive)
        {
            UpdateGhostText();
        }
        _liveUpdateRoutine = null;
    }

    /// <summary>
    /// Font changes skip the debounce and rebuild at once, through the same edit-or-ghost branch.
    /// </summary>
    private void OnFontChanged(int index)
    {
        if (IsEditMode)
        {
            UpdateExistingTextShape();
        }
        else if (_ghostActive)
        {
            UpdateGhostText();
        }
    }

    /// <summary>
    /// Three outcomes apply. If a text solid is among the selection, nothing happens here. If the
    /// selection is empty, edit mode ends but the tool stays open. If anything else is selected,
    /// edit mode ends and the tool closes next frame.
    /// </summary>
    private void OnSketchSelectionChanged(IEnumerable<SketchInteractableElement> selectedObjects)
    {
        // Ghost placement should stick while no text object is selected, even if shape-level
        // selection callbacks report empty/non-text transitions during the same spawn flow.
        if (_ghostActive && !IsEditMode)
        {
            return;
        }

        bool hasAnySelection = false;

        if (selectedObjects != null)
        {
            foreach (SketchInteractableElement element in selectedObjects)
            {
                hasAnySelection = true;
                SketchSolidInteractable solid = element as SketchSolidInteractable;
                if (solid != null && solid.parentSolidShape != null && solid.parentSolidShape.LocalSketchViewShape != null && solid.parentSolidShape.LocalSketchViewShape.dataModelShape.modelBase.isText)
                {
                    // Text object is still selected — let OnShapeSelectedListener drive the panel
                    return;
                }
            }
        }

        if (!hasAnySelection)
        {
            // User deselected everything — collapse and exit without switching tools
            ExitEditMode();
            return;
        }

        // Something else was selected (non-text shape, wall, asset-in-group, etc.) — soft close
        ExitEditModeAndScheduleClose();
    }

    /// <summary>
    /// Reselecting the bound shape only refreshes the inputs and keeps the undo flag, so edits
    /// continue in the same undo step. A different text shape cancels any ghost, becomes the bound
    /// shape, clears the AddText candidate and takes the transform gizmo.
    /// </summary>
    public void OnShapeSelectedListener(VisualEntity targetShape, bool isSelected)
    {
        if (targetShape == null || !isSelected)
        {
            // Deselection — close panel
            ExitEditModeAndScheduleClose();
            return;
        }

        SolidShape selShape = targetShape as SolidShape;
        if (selShape == null || selShape.LocalSketchViewShape == null)
        {
            // Non-text object selected — close panel
            ExitEditModeAndScheduleClose();
            return;
        }

        DataModelShapeBase modelBase = selShape.LocalSketchViewShape.dataModelShape.modelBase;
        if (!modelBase.isText)
        {
            // Non-text object selected — close panel
            ExitEditModeAndScheduleClose();
            return;
        }

        if (selShape == _selectedTextShape)
        {
            _textInputField.SetTextWithoutNotify(modelBase.text);
            SelectFontInDropdown(modelBase.fontName);
            UpdatePlaceButtonVisibility();
            return;
        }

        // Cancel any in-progress ghost placement before switching to edit mode
        if (_ghostActive)
        {
            Sketch_TextGhostPreviewHelper.ClearGhost();
            _ghostActive = false;
            _ghostMeshUID = null;
            var currentSketchState = DrawingManager.SketchStateHandler.CurrentState as SketchDrawingState_AddText;
            if (currentSketchState != null) currentSketchState.EndGhostPlacement();
        }

        _selectedTextShape = selShape;
        _undoRecordedForCurrentShape = false;

        if (DrawingManager.CurrentSketchState == SketchStateType.AddText)
        {
            var addTextState = DrawingManager.SketchStateHandler.CurrentState as SketchDrawingState_AddText;
            if (addTextState != null)
            {
                addTextState.ClearTextCandidate();
            }
        }

        if (SketchCameraManager.TransformGizmo3D != null)
        {
            SketchCameraManager.TransformGizmo3D.ClearAndAddTarget(selShape.transform);
        }

        _textInputField.SetTextWithoutNotify(modelBase.text);
        SelectFontInDropdown(modelBase.fontName);
        UpdatePlaceButtonVisibility();
    }

    /// <summary>
    /// Reads the font from the dropdown index and filters the input. It returns early when the
    /// filtered text and font equal the model, so repeated debounced calls add no undo entries.
    /// Undo is recorded once, before the first change. The shared Text3d is then rebuilt and its
    /// geometry copied into the shape's existing DataModelMesh.
    /// </summary>
    private void UpdateExistingTextShape()
    {
        if (_selectedTextShape == null || _loadedFontIds.Count == 0)
        {
            return;
        }

        SketchViewShape viewShape = _selectedTextShape.LocalSketchViewShape;
        if (viewShape == null)
        {
            return;
        }

        string fontId = _loadedFontIds[_fontDropdown.value];
        string filteredText = FilterText(_textInputField.text, fontId);
        // Empty text is stored as a single space, matching the spawn path, so the change guard
        // compares against that space.
        if (string.IsNullOrEmpty(filteredText))
        {
            filteredText = " ";
        }

        DataModelShapeBase modelBase = viewShape.dataModelShape.modelBase;

        // Guard: only update if something actually changed
        if (modelBase.text == filteredText && modelBase.fontName == fontId)
        {
            return;
        }

        if (!_undoRecordedForCurrentShape)
        {
            List<GameObject> objectsToUndo = new List<GameObject> { viewShape.gameObject };
            DrawingManager.SketchDesignDataHandler.RecordUndoAction(objectsToUndo, UndoRedoType.TextChange);
            _undoRecordedForCurrentShape = true;
        }

        SketchShapeCanvas sketchShapeCanvas = DrawingManager.SketchDesignDataHandler.SketchShapeCanvas;
        EnsureText3dObject(sketchShapeCanvas);

        TTFText ttfTextComp = sketchShapeCanvas.Text3d.GetComponent<TTFText>();
        ttfTextComp.FontId = fontId;
        ttfTextComp.Text = filteredText;
        ttfTextComp.ExtrusionMode = TTFText.ExtrusionModeEnum.Extrude;
        ttfTextComp.ExtrusionDepth = _defaultTextDepth;
        ttfTextComp.RebuildMesh();

        Mesh sourceMesh = sketchShapeCanvas.Text3d.GetComponent<MeshFilter>().sharedMesh;
        if (sourceMesh == null || sourceMesh.vertexCount == 0)
        {
            return;
        }

        string meshUid = modelBase.meshUID;
        DataModelMesh dataModelMesh = MeshManager.Instance.GetMeshData(meshUid);
        // Geometry is replaced only when the mesh data exists and is flagged as text. The model's
        // text and font below are updated either way.
        if (dataModelMesh != null && dataModelMesh.isText)
        {
            dataModelMesh.isBaseDataLoaded = true;
            dataModelMesh.vertices = (Vector3[])sourceMesh.vertices.Clone();
            dataModelMesh.uv = (Vector2[])sourceMesh.uv.Clone();
            dataModelMesh.triangles = (int[])sourceMesh.triangles.Clone();
            dataModelMesh.ExtractOutlineFromText(ttfTextComp);
            dataModelMesh.GenerateSplitMesh();

            Mesh displayMesh = BuildDisplayMeshFromDataModel(dataModelMesh, filteredText);
            viewShape.meshForDisplay = displayMesh;
            _selectedTextShape.ApplyNewMeshToShape(displayMesh);
        }

        modelBase.text = filteredText;
        modelBase.fontName = fontId;
    }

    /// <summary>
    /// Builds a standalone Mesh from the split arrays made by GenerateSplitMesh. Normals are copied
    /// only when their count equals the vertex count; otherwise they are recalculated. UVs are
    /// optional. Bounds are always recalculated, and the mesh is named "Text3d " followed by the
    /// label.
    /// </summary>
    private Mesh BuildDisplayMeshFromDataModel(DataModelMesh dataModelMesh, string label)
    {
        Mesh displayMesh = new Mesh();
        displayMesh.vertices = (Vector3[])dataModelMesh.splitVertices.Clone();
        displayMesh.triangles = (int[])dataModelMesh.splitTriangles.Clone();

        if (dataModelMesh.splitNormals != null && dataModelMesh.splitNormals.Length == dataModelMesh.splitVertices.Length)
        {
            displayMesh.normals = (Vector3[])dataModelMesh.splitNormals.Clone();
        }
        else
        {
            displayMesh.RecalculateNormals();
        }

        if (dataModelMesh.splitUVs != null)
        {
            displayMesh.uv = (Vector2[])dataModelMesh.splitUVs.Clone();
        }

        displayMesh.RecalculateBounds();
        displayMesh.name = "Text3d " + label;
        return displayMesh;
    }

    /// <summary>
    /// Same rebuild as the edit path, but it targets the ghost's mesh data by _ghostMeshUID and
    /// records no undo. Only the ghost's visual mesh and the candidate's content change; the
    /// ghost's transform stays where the user moved it.
    /// </summary>
    private void UpdateGhostText()
    {
        if (!_ghostActive || _loadedFontIds.Count == 0 || string.IsNullOrEmpty(_ghostMeshUID))
        {
            return;
        }

        string fontId = _loadedFontIds[_fontDropdown.value];
        string filteredText = FilterText(_textInputField.text, fontId);
        if (string.IsNullOrEmpty(filteredText))
        {
            filteredText = " ";
        }

        SketchShapeCanvas sketchShapeCanvas = DrawingManager.SketchDesignDataHandler.SketchShapeCanvas;
        EnsureText3dObject(sketchShapeCanvas);

        TTFText ttfTextComp = sketchShapeCanvas.Text3d.GetComponent<TTFText>();
        ttfTextComp.FontId = fontId;
        ttfTextComp.Text = filteredText;
        ttfTextComp.ExtrusionMode = TTFText.ExtrusionModeEnum.Extrude;
        ttfTextComp.ExtrusionDepth = _defaultTextDepth;
        ttfTextComp.RebuildMesh();

        Mesh sourceMesh = sketchShapeCanvas.Text3d.GetComponent<MeshFilter>().sharedMesh;
        if (sourceMesh == null || sourceMesh.vertexCount == 0)
        {
            return;
        }

        DataModelMesh dataModelMesh = MeshManager.Instance.GetMeshData(_ghostMeshUID);
        if (dataModelMesh == null || !dataModelMesh.isText)
        {
            return;
        }

        dataModelMesh.isBaseDataLoaded = true;
        dataModelMesh.vertices = (Vector3[])sourceMesh.vertices.Clone();
        dataModelMesh.uv = (Vector2[])sourceMesh.uv.Clone();
        dataModelMesh.triangles = (int[])sourceMesh.triangles.Clone();
        dataModelMesh.ExtractOutlineFromText(ttfTextComp);
        dataModelMesh.GenerateSplitMesh();

        // Only update the visual ghost mesh
        Sketch_TextGhostPreviewHelper.UpdateGhostMesh(BuildDisplayMeshFromDataModel(dataModelMesh, filteredText));

        var currentSketchState = DrawingManager.SketchStateHandler.CurrentState as SketchDrawingState_AddText;
        if (currentSketchState != null) currentSketchState.UpdateTextCandidateContent(filteredText, fontId);
    }

    #endregion

    #region Ghost Placement (Fresh Spawn)

    /// <summary>
    /// Does nothing unless a ghost exists in the AddText state. The ghost's position, rotation and
    /// scale are copied into locals, and the shape is spawned there before the ghost is cleared.
    /// </summary>
    private void OnPlaceTextClicked()
    {
        if (!_ghostActive)
        {
            return;
        }

        var state = DrawingManager.SketchStateHandler.CurrentState as SketchDrawingState_AddText;
        if (state == null)
        {
            return;
        }

        // Snapshot ghost transform before clearing
        Transform ghostT = Sketch_TextGhostPreviewHelper.GhostTransform;
        if (ghostT == null)
        {
            return;
        }

        Vector3 pos = ghostT.position;
        Quaternion rot = ghostT.rotation;
        Vector3 scale = ghostT.localScale;

        // Spawn shape at ghost transform, then end ghost placement
        SolidShape spawnedShape = state.SpawnAtTransform(pos, rot, scale);
        Sketch_TextGhostPreviewHelper.ClearGhost();
        _ghostActive = false;
        _ghostMeshUID = null;
        state.EndGhostPlacement();

        // The spawned shape becomes the edit target here directly, since selection listeners are
        // not notified. Later typing then edits the placed shape instead of a ghost.
        if (spawnedShape != null)
        {
            _selectedTextShape = spawnedShape;
            _undoRecordedForCurrentShape = false;

            // Select the spawned shape without notifying listeners.
            List<SketchInteractableElement> selectedItems = new List<SketchInteractableElement>{ spawnedShape.AttachedSketchInteractable };
            SketchInteractableElement.SetSelectedObjects(selectedItems, false);
        }

        UpdatePlaceButtonVisibility();
    }

    /// <summary>
    /// Visible only while a ghost exists and no shape is bound.
    /// </summary>
    private void UpdatePlaceButtonVisibility()
    {
        if (_placeTextBtn == null)
        {
            return;
        }
        _placeTextBtn.gameObject.SetActive(_ghostActive && !IsEditMode);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Drops the binding and any pending debounce. It neither clears the inputs nor leaves the
    /// tool.
    /// </summary>
    private void ExitEditMode()
    {
        _selectedTextShape = null;
        _undoRecordedForCurrentShape = false;
        if (_liveUpdateRoutine != null)
        {
            StopCoroutine(_liveUpdateRoutine);
            _liveUpdateRoutine = null;
        }
    }

    private void ExitEditModeAndScheduleClose()
    {
        ExitEditMode();
        // Defer closing the tool to the next frame
        StartCoroutine(CloseToolNextFrame());
    }

    /// <summary>
    /// The close waits one frame and is skipped if a text shape was bound in the meantime. For
    /// example, when text A is deselected and text B selected in the same frame, the close from A
    /// is cancelled because B is bound.
    /// </summary>
    private IEnumerator CloseToolNextFrame()
    {
        yield return null;
        if (!IsEditMode)
        {
            SketchDrawingState_3DBaseState stateMove = DrawingManager.SketchStateHandler?.CurrentState as SketchDrawingState_3DBaseState;
            if (stateMove != null)
            {
                stateMove.CompleteToolToMoveState(null, false);
            }
        }
    }

    /// <summary>
    /// An unknown font name leaves the dropdown on its current option.
    /// </summary>
    private void SelectFontInDropdown(string fontName)
    {
        if (!_isFontStoreLoaded || _loadedFontIds.Count == 0)
        {
            return;
        }

        int index = _loadedFontIds.IndexOf(fontName);
        if (index >= 0)
        {
            _fontDropdown.SetValueWithoutNotify(index);
        }
    }

    /// <summary>
    /// Creates the shared Text3d generator once, under the canvas. Every rebuild path calls this
    /// before reading Text3d.
    /// </summary>
    private void EnsureText3dObject(ShapeCanvas shapeCanvas)
    {
        if (shapeCanvas.Text3d == null)
        {
            GameObject text3dObject = Instantiate(ReferenceManagerStart.Instance.text3d, shapeCanvas.transform);
            shapeCanvas.Text3d = text3dObject;
        }
    }

    /// <summary>
    /// Bad words are replaced first. Then, only when neither the locale nor the font is one of the
    /// three CJK prefixes, each character below a space or at 127 and above becomes a space. For
    /// example, "Café" becomes "Caf ".
    /// </summary>
    private string FilterText(string text, string fontName)
    {
        if (MultiManager.GetAll(text, _badWordManager).Count > 0)
        {
            text = MultiManager.ReplaceAll(text, _badWordManager);
        }

        bool isChineseLocale = IsChineseLocale(SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
        bool isChineseFont = fontName.StartsWith("FangSong") || fontName.StartsWith("Microsoft YaHei") || fontName.StartsWith("KaiTi");

        if (!isChineseLocale && !isChineseFont)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] < ' ' || text[i] >= 127)
                {
                    // Replace swaps every occurrence of that character at once, and the string's
                    // length stays the same, so the index loop remains valid.
                    text = text.Replace(text[i], ' ');
                }
            }
        }
        return text;
    }

    /// <summary>
    /// Matches any language code beginning with zh, such as zh-CN.
    /// </summary>
    private static bool IsChineseLocale(string langCode)
    {
        return langCode.StartsWith("zh");
    }

    #endregion

    /// <summary>
    /// Attaches a PointerClick entry to the dropdown, adding an EventTrigger if none exists. Any
    /// earlier entry is removed first, so clicks fire one handler.
    /// </summary>
    private void RegisterFontDropdownClickHook()
    {
        if (_fontDropdown == null)
        {
            return;
        }

        EventTrigger trigger = _fontDropdown.gameObject.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = _fontDropdown.gameObject.AddComponent<EventTrigger>();
        }

        if (_fontDropdownClickEntry != null)
        {
            trigger.triggers.Remove(_fontDropdownClickEntry);
        }

        _fontDropdownClickEntry = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerClick
        };
        _fontDropdownClickEntry.callback.AddListener(OnFontDropdownClicked);
        trigger.triggers.Add(_fontDropdownClickEntry);
    }

    /// <summary>
    /// Also cancels a pending alpha reset, so it cannot touch the dropdown after disable.
    /// </summary>
    private void UnregisterFontDropdownClickHook()
    {
        if (_fontDropdown != null && _fontDropdownClickEntry != null)
        {
            EventTrigger trigger = _fontDropdown.gameObject.GetComponent<EventTrigger>();
            if (trigger != null)
            {
                trigger.triggers.Remove(_fontDropdownClickEntry);
            }
        }

        _fontDropdownClickEntry = null;
        if (_resetDropdownItemAlphasRoutine != null)
        {
            StopCoroutine(_resetDropdownItemAlphasRoutine);
            _resetDropdownItemAlphasRoutine = null;
        }
    }

    /// <summary>
    /// Restarts the one-frame wait on each click, so only the latest click adjusts the list.
    /// </summary>
    private void OnFontDropdownClicked(BaseEventData _)
    {
        if (_resetDropdownItemAlphasRoutine != null)
        {
            StopCoroutine(_resetDropdownItemAlphasRoutine);
        }

        _resetDropdownItemAlphasRoutine = StartCoroutine(ResetDropdownItemAlphasNextFrame());
    }

    private IEnumerator ResetDropdownItemAlphasNextFrame()
    {
        // Waits a frame so the list opened by the click exists before it is adjusted.
        yield return null;
        ResetDropdownItemAlphas();
        _resetDropdownItemAlphasRoutine = null;
    }

    /// <summary>
    /// Finds the open list by its child name and returns if it is not there. Active item renderers
    /// are forced to white at full alpha.
    /// </summary>
    private void ResetDropdownItemAlphas()
    {
        if (_fontDropdown == null)
        {
            return;
        }

        Transform dropdownList = _fontDropdown.transform.Find("Dropdown List");
        if (dropdownList == null)
        {
            return;
        }

        CanvasRenderer[] renderers = dropdownList.GetComponentsInChildren<CanvasRenderer>(false);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].SetColor(Color.white);
            renderers[i].SetAlpha(1f);
        }

        // Grow the list to fit its content.
        RectTransform listRect = dropdownList as RectTransform;
        RectTransform contentRect = dropdownList.Find("Viewport/Content") as RectTransform;
        if (listRect != null && contentRect != null)
        {
            // The list only grows to the content's preferred height and never shrinks. A 300 unit
            // tall content in a 200 unit list becomes 300; a 150 unit one leaves it at 200.
            float preferredHeight = LayoutUtility.GetPreferredHeight(contentRect);
            if (preferredHeight > listRect.rect.height)
            {
                Vector2 size = listRect.sizeDelta;
                size.y = preferredHeight;
                listRect.sizeDelta = size;
            }
        }
    }
}
}
