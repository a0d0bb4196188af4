/*
 * Runs a shape-drawing editor screen by turning button, toggle and input events into calls on the
 * RuntimeEditor singleton, which holds the spline being edited. The class also keeps its own undo
 * and redo stacks of snapshots. CreateOrEditShape opens the editor: it loads the mesh data for the
 * stored shape id, or starts empty, and hides the selected shape's renderer while an existing
 * shape is being edited. The SaveChanges coroutine or DiscardChanges closes the editor again,
 * re-enables that renderer and clears both stacks. AddToUndo captures the current state for one
 * kind of change, and UndoRedo swaps a stored snapshot with the live state so the same entry can
 * move back and forth between the stacks.
 */
using SmartLocalization;
using UnityEngine;
using System.Collections.Generic;
using DataModel;
using CyneRa.Helper;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Awake stores the most recently woken component in a static field, so Instance and
    /// IsShapeEditorEnabled refer to that one object.
    /// </summary>
    public class ShapeEditor : MonoBehaviour
    {   
        /// <summary>
        /// The sharp and smooth buttons work as a pair. RefreshPointType selects exactly one of
        /// them, and ChangePointType reads the smooth one to set the active point's smoothness.
        /// </summary>
        public UIButtonSelectable buttonPointSharp;
        public UIButtonSelectable buttonPointSmooth;
        public UIButton buttonPointDelete;
        /// <summary>
        /// Its isSelected state decides whether OnAdvancedOptionsButtonClicked toggles the advanced
        /// panel or asks before starting a new shape.
        /// </summary>
        public UIButtonSelectable buttonAdvancedOptions;
        public UILabel advancedOptionsLabel;
        public GameObject advancedOptions;
        public GameObject editorBackground;
        /// <summary>
        /// These buttons are given the "enabled" or "disabled" state string whenever undoStates or
        /// redoStates changes.
        /// </summary>
        public MEButton undoButton;
        public MEButton redoButton;
        public UIButtonSelectable adjustCurvesButton;
        public UILabel adjustCurvesButtonLabel;
        public UIButton buttonDrawNew;
        /// <summary>
        /// Its value is copied into snapToGrid when it is clicked.
        /// </summary>
        public UIToggle toggleSnapToGrid;

        public UIButton buttonIncreaseGridSize;
        public UIButton buttonDecreaseGridSize;

        /// <summary>
        /// The input always shows gridSize as text. It is rewritten after every change, including
        /// rejected input, so it never shows an out-of-range value.
        /// </summary>
        public UIInput gridSizeInput;

        /// <summary>
        /// Root object of the editor, whose active flag is what IsShapeEditorEnabled reports. If it
        /// is not assigned, Awake takes it from ReferenceManagerSplash.
        /// </summary>
        public GameObject meshCreator;
        /// <summary>
        /// Shown when the editor opens while the draw button is selected, and hidden again by
        /// CloseDrawInfo.
        /// </summary>
        public GameObject drawInfo;
        [HideInInspector]
        public bool showControlPoints = true;
        [HideInInspector]
        public bool snapToGrid;
        [HideInInspector]
        public bool drawShape;
        /// <summary>
        /// Grid spacing. The stepping and input methods keep it within 2 to 90, and Start writes
        /// the default into the input.
        /// </summary>
        public int gridSize = 10;

        /// <summary>
        /// Set by CreateOrEditShape. When false, saving and discarding re-enable the selected
        /// shape's renderer, and saving also recalculates bounds.
        /// </summary>
        private bool bCreatingNewShape;
        /// <summary>
        /// Tag texts copied from the edited mesh on opening. SaveChanges turns them back into tags
        /// on the created mesh and then empties the array.
        /// </summary>
        private string[] aShapeTags;
        /// <summary>
        /// Written through the out parameter of CreateMeshObject in SaveChanges.
        /// </summary>
        public Bounds shapeBounds;

        /// <summary>
        /// An empty string means no stored shape, so CreateOrEditShape starts from an empty curve
        /// at maximum detail.
        /// </summary>
        private string sCurrentShapeId = "";
        public string SelectedShapeId
        {
            get { return sCurrentShapeId; }
        }
        private static ShapeEditor instance;
        public static ShapeEditor Instance
        {
            get { return instance; }
        }
        /// <summary>
        /// Always false in image-maker mode; otherwise true only when an instance exists and its
        /// meshCreator is active.
        /// </summary>
        public static bool IsShapeEditorEnabled
        {
            get
            {
                if (SocialManager.Instance.isImageMaker)
                    return false;
                return instance != null && instance.meshCreator != null && instance.meshCreator.activeSelf;
            }
        }
        /// <summary>
        /// Detail used for a new shape, and the exclusive upper limit for
        /// IncrementOrDecrementCurveCount.
        /// </summary>
        private int MAX_CURVE_AMOUNT = 360;
        private List<DataModelTag> tagDatas = new List<DataModelTag>();
        /// <summary>
        /// Both lists act as stacks whose top is the last element. UndoRedo moves entries between
        /// them, and saving, discarding or starting a new shape clears both.
        /// </summary>
        private List<ShapeEditorState> undoStates = new List<ShapeEditorState>();
        private List<ShapeEditorState> redoStates = new List<ShapeEditorState>();
        /// <summary>
        /// The instance is assigned first, so it is already set when the RuntimeEditor's Init runs.
        /// meshCreator must be resolved before the search, and includeInactive true finds the
        /// editor even while meshCreator is hidden. Only the first RuntimeEditor found is
        /// initialised.
        /// </summary>
        void Awake()
        {
            instance = this;
            if (meshCreator == null && ReferenceManagerSplash.Instance != null)
            {
                meshCreator = ReferenceManagerSplash.Instance.meshCreator;
            }
            RuntimeEditor[] runtimeEditors = meshCreator.GetComponentsInChildren<RuntimeEditor>(true);
            if (runtimeEditors != null && runtimeEditors.Length > 0)
                runtimeEditors[0].Init();
            // In image-maker mode the whole editor object is switched off after setup.
            if (SocialManager.Instance.isImageMaker)
                gameObject.SetActive(false);
        }

        void Start()
        {
            gridSizeInput.value = gridSize.ToString();
        }

        /// <summary>
        /// If the button has just been deselected and more than two points exist, closing the panel
        /// would start over, so a yes/no popup is shown. It receives this gameObject and the name
        /// of DrawNewShapeFromAdvanced. Otherwise the panel follows the button.
        /// </summary>
        public void OnAdvancedOptionsButtonClicked()
        {
            AnalyticsManager.Instance.LogEvent("Shaper:Draw:AdvancedButton", buttonAdvancedOptions.isSelected ? 1f : 0f);
            if (!buttonAdvancedOptions.isSelected && RuntimeEditor.Instance.GetPointCount() > 2)
            {
                LanguageManager languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowYesNoPopup(languageManager.GetTextValue("PopupTitleDrawNew"), languageManager.GetTextValue("PopupContentDrawNew"), languageManager.GetTextValue("ButtonYes"), languageManager.GetTextValue("ButtonCancel"), gameObject, "DrawNewShapeFromAdvanced");
            }
            else
            {
                advancedOptions.SetActive(buttonAdvancedOptions.isSelected);
                // A selected button shows the "DrawShowPro" text and a deselected one shows
                // "DrawHidePro".
                advancedOptionsLabel.text = LanguageManager.Instance.GetTextValue(buttonAdvancedOptions.isSelected ? "DrawShowPro" : "DrawHidePro");

                // With both histories empty there is nothing to undo or redo, so both buttons are
                // greyed out when the panel appears.
                if (advancedOptions.activeSelf && undoStates.Count == 0 && redoStates.Count == 0)
                {
                    undoButton.SetState("disabled");
                    redoButton.SetState("disabled");
                }
                // Control points are shown only when Adjust Curves and the advanced panel are both
                // on.
                RuntimeEditor.Instance.ShowOrHideControls(showControlPoints && buttonAdvancedOptions.isSelected);
            }
        }
        public void OnDrawNewButtonClicked()
        {
            // With two or fewer points there is nothing worth keeping, so no confirmation is shown
            // and nothing happens.
            if (RuntimeEditor.Instance.GetPointCount() <= 2)
                return;
            LanguageManager languageManager = LanguageManager.Instance;
            PopupManager.Instance.ShowYesNoPopup(languageManager.GetTextValue("PopupTitleDrawNew"), languageManager.GetTextValue("PopupContentDrawNew"), languageManager.GetTextValue("ButtonYes"), languageManager.GetTextValue("ButtonCancel"), gameObject, "DrawNewShape");
        }
        /// <summary>
        /// On yes, the history is cleared and a new shape is opened. The button is then deselected
        /// and the click handler re-run, which closes the panel through the normal path as long as
        /// the fresh shape has at most two points. On cancel, the button is reselected so it
        /// matches the still-open panel.
        /// </summary>
        public void DrawNewShapeFromAdvanced(bool proceed)
        {
            if (proceed)
            {
                DrawNewShape(true);
                buttonAdvancedOptions.ChangeSelection(false);
                OnAdvancedOptionsButtonClicked();
            }
            else
                buttonAdvancedOptions.ChangeSelection(true);

        }
        /// <summary>
        /// A false argument does nothing. A true one drops both histories before opening the editor
        /// as a new shape.
        /// </summary>
        public void DrawNewShape(bool drawNew)
        {
            if (drawNew)
            {
                undoStates.Clear();
                redoStates.Clear();
                CreateOrEditShape(true);
            }
        }
        /// <summary>
        /// Logs 1 or 0 for the new toggle state, then shows or hides the runtime controls and
        /// relabels the button.
        /// </summary>
        public void OnAdjustCurvesToggleClicked()
        {
            AnalyticsManager.Instance.LogEvent("Shaper:Draw:ShowControls", adjustCurvesButton.isSelected ? 1f : 0f);
            showControlPoints = adjustCurvesButton.isSelected;
            if (RuntimeEditor.Instance != null)
            {
                RuntimeEditor.Instance.ShowOrHideControls(showControlPoints);
            }
            RefreshCurveButtonStates();
        }

        public void RefreshCurveButtonStates()
        {
            // A selected button shows "LabelPosition" and a deselected one shows
            // "ButtonLabelEdit".
            adjustCurvesButtonLabel.text = LanguageManager.Instance.GetTextValue(adjustCurvesButton.isSelected ? "LabelPosition" : "ButtonLabelEdit");
        }
        public void OnSnapToGridToggleClicked()
        {
            AnalyticsManager.Instance.LogEvent("Shaper:Draw:SnapToGrid", toggleSnapToGrid.value ? 1f : 0f);
            snapToGrid = toggleSnapToGrid.value;
            if (RuntimeEditor.Instance != null)
            {
                RuntimeEditor.Instance.ShowOrHideGrid();
            }
        }
        public void OnIncreaseGridSizeButtonPressed()
        {
            // Passes false because the parameter means decrease.
            IncrementOrDecrementGridSize(false);
        }

        public void OnDecreaseGridSizeButtonPresed()
        {
            IncrementOrDecrementGridSize(true);
        }

        /// <summary>
        /// Steps are 2 below 10 and 10 from 10 upward. For example, increasing goes 2, 4, 6, 8, 10,
        /// 20, and decreasing goes 30, 20, 10, 8. Both directions clamp, so a typed 11 decreases to
        /// max(1, 2) = 2, and 85 increases to 90. At either limit nothing changes except the
        /// analytics event.
        /// </summary>
        private void IncrementOrDecrementGridSize(bool decrease)
        {
            AnalyticsManager.Instance.LogEvent("Shaper:Draw:SnapToGrid", decrease ? 0f : 1f);
            if (decrease && (gridSize > 2))
            {
                if (gridSize > 10)
                {
                    gridSize = Mathf.Max(gridSize - 10, 2);
                }
                else
                {
                    gridSize = Mathf.Max(gridSize - 2, 2);
                }
                gridSizeInput.value = gridSize.ToString();
                RuntimeEditor.Instance.RefreshGrid();
            }
            else if (!decrease && (gridSize < 90))
            {
                if (gridSize < 10)
                {
                    gridSize += 2;
                }
                else
                {
                    gridSize = Mathf.Min(gridSize + 10, 90);
                }
                gridSizeInput.value = gridSize.ToString();
                RuntimeEditor.Instance.RefreshGrid();
            }
        }

        /// <summary>
        /// Trims and parses the text, then clamps it: "150" becomes 90 and "0" becomes 2.
        /// Unparseable text is replaced by the previous gridSize, and the grid is not refreshed.
        /// </summary>
        public void SetGridSizeFromInput()
        {
            int value = 0;
            string input = gridSizeInput.value.Trim();
            if (int.TryParse(input, out value))
            {
                gridSize = Mathf.Clamp(value, 2, 90);
                gridSizeInput.value = gridSize.ToString();
                RuntimeEditor.Instance.RefreshGrid();
            }
            else
            {
                gridSizeInput.value = gridSize.ToString();
            }
        }

        /// <summary>
        /// The stored list is replaced when the counts differ or any element is a different object.
        /// The casts to object force a reference comparison instead of any overloaded equality. If
        /// every element is the same object, the old list is kept.
        /// </summary>
        public void OnTagsSaved(List<DataModelTag> aTags)
        {
            if (aTags.Count != tagDatas.Count)
            {
                tagDatas = aTags;
                return;
            }
            for (int i = 0; i < aTags.Count; i++)
            {
                if ((object)aTags[i] != (object)tagDatas[i])
                {
                    tagDatas = aTags;
                    break;
                }
            }
        }
        /// <summary>
        /// Steps the detail by the current point count. For example, with a detail of 40 and 6
        /// points, incrementing asks for 46 if that is below 360, and decrementing asks for 34 if
        /// that is above 1. The new value goes only to RefreshSlider.
        /// </summary>
        public void IncrementOrDecrementCurveCount(bool bIncrement)
        {
            int iAmountOfPoints = RuntimeEditor.Instance.GetAmountOfDetail();
            int iSplitAmount = RuntimeEditor.Instance.GetPointCount();
            if (bIncrement)
            {
                if (iAmountOfPoints + iSplitAmount < MAX_CURVE_AMOUNT)
                {
                    RefreshSlider(iAmountOfPoints + iSplitAmount);
                }
            }
            else if (iAmountOfPoints - iSplitAmount > 1)
            {
                RefreshSlider(iAmountOfPoints - iSplitAmount);
            }
        }
        public void RefreshSlider(int curveAmount)
        {
        }

        /// <summary>
        /// Does nothing when no point is selected. Otherwise it selects exactly one of the sharp
        /// and smooth buttons to match the point.
        /// </summary>
        public void RefreshPointType(bool isPointSelected, bool isSmoothed = false)
        {
            if (isPointSelected)
            {
                RefreshCurveButtonStates();

                buttonPointSharp.ChangeSelection(!isSmoothed);
                buttonPointSmooth.ChangeSelection(isSmoothed);
            }
        }

        public void ClearShapeId()
        {
            // After this, the next CreateOrEditShape loads no mesh data.
            sCurrentShapeId = "";
        }

        public void ChangePointType()
        {
            // With neither button selected, the point is left unchanged. Otherwise smoothness
            // follows the smooth button.
            if (buttonPointSharp.isSelected || buttonPointSmooth.isSelected)
            {

                RuntimeEditor.Instance.SetPointSmoothness(buttonPointSmooth.isSelected);
            }
        }

        /// <summary>
        /// Runs only when more than two points exist. With fewer, the coroutine ends at once and
        /// the editor stays open. WaitForEndOfFrame resumes after rendering, so two frames are
        /// drawn with the loading indicator before the mesh is built.
        /// </summary>
        public System.Collections.IEnumerator SaveChanges()
        {
            if (RuntimeEditor.Instance.GetPointCount() > 2)
            {
                ShapeManager.Instance.ShowLoadingIndicator(false);
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();

                // When the returned flag is false, the popup with the intersecting-lines text is
                // shown, but closing continues. createdMesh is null-checked in the steps below.
                bool bInteresting = RuntimeEditor.Instance.CreateMeshObject("Shape", out shapeBounds, out DataModelMesh createdMesh);
                if (!bInteresting)
                {
                    LanguageManager languageManager = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitleIntersectingLines"), languageManager.GetTextValue("PopupContentIntersectingLines"), languageManager.GetTextValue("ButtonOk"));
                }
                RuntimeEditor.Instance.CleanUp();
                meshCreator.SetActive(false);
                if (editorBackground)
                    editorBackground.SetActive(false);

                RuntimeEditor.Instance.Reset();
                // Each non-null stored text becomes a tag stamped with the current user id and
                // loaded language code. It is added unless DesignActionHelper.TagExists finds it
                // already on the mesh. No tags are added when no mesh was created.
                foreach (string currentTag in aShapeTags)
                {
                    if (currentTag != null && createdMesh != null)
                    {
                        DataModelTag tag = new DataModelTag();
                        tag.text = currentTag;
                        tag.userID = SocialManager.Instance.m_nUserID;
                        tag.languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
                        if(!DesignActionHelper.TagExists(createdMesh.tagDatas, tag))
                            createdMesh.tagDatas.Add(tag);
                    }
                }
                aShapeTags = new string[0];

                // When an existing shape was edited, its renderer, hidden by CreateOrEditShape, is
                // shown again and the mesh is told it changed.
                if (!bCreatingNewShape)
                {
                    if (ShapeManager.Instance.selectedShapes.Count == 1)
                    {
                        Renderer rendShape = ShapeManager.Instance.selectedShapes[0].GetComponent<Renderer>();
                        if (rendShape != null)
                        {
                            rendShape.enabled = true;
                        }
                    }
                    
                    if (createdMesh != null)
                        createdMesh.OnMeshChanged();
                }

                // The capture process opens only when the returned flag is true and either a new
                // shape was drawn or exactly one shape is selected.
                if (bCreatingNewShape || ShapeManager.Instance.selectedShapes.Count == 1)
                {
                    if (bInteresting)
                    {
                        ShapeCapture.Instance.OpenCaptureProcess(EnuDesignType.Shaper, createdMesh);
                    }
                }

                if (!bCreatingNewShape)
                {
                    //This line is placed here just in case scale order is other than xyz
                    ShapeManager.Instance.CalculateBounds();
                }

                // If the draw button is still selected, draw mode is left and the surrounding UI
                // is restored.
                if (ShapePanelManager.Instance != null && ShapePanelManager.Instance.drawButton != null && ShapePanelManager.Instance.drawButton.isSelected)
                {
                    ShapePanelManager.Instance.drawButton.ChangeSelection(false);
                    ShapePanelManager.Instance.OnDrawButtonClicked(false);
                    ShapeManager.Instance.EvaluateMode();
                    ShapeManager.Instance.HideLoadingIndicator();
                    DesignManager.Instance.ToggleShieldOnTabButtons(false);
                    ChallengeManager.Instance.pressFinishWhenDonePrompt.SetActive(Onboarding.Instance.ShouldShowFinishPrompt());
                }

                // A saved shape ends the editing session, so its history is dropped.
                undoStates.Clear();
                redoStates.Clear();
                ShapeManager.Instance.RefreshUndoRedoClearButtons();
            }
        }


        public void CloseDrawInfo()
        {
            drawInfo.SetActive(false);
        }

        public void ShowSaveDialog()
        {
            // With fewer than two points the editor is left through the back button without
            // asking. With exactly two points the dialog is still shown.
            if (RuntimeEditor.Instance.GetPointCount() < 2)
            {
                LoginManager.Instance.OnBackButtonClicked();
                return;
            }
            LanguageManager languageManager = LanguageManager.Instance;
            PopupManager.Instance.ShowYesNoPopup(languageManager.GetTextValue("DialogTitle10"), languageManager.GetTextValue("DialogContent15"), languageManager.GetTextValue("ButtonYes"), languageManager.GetTextValue("ButtonNo"), gameObject, "ConfirmCancelEditor");
        }

        /// <summary>
        /// Only a yes discards. A no leaves the editor open and untouched.
        /// </summary>
        public void ConfirmCancelEditor(bool bDiscard)
        {
            if (bDiscard)
                DiscardChanges();
        }

        /// <summary>
        /// Performs the same closing steps as SaveChanges without building a mesh, and logs the
        /// failed-create event. It calls OnDrawButtonClicked with true, while SaveChanges passes
        /// false.
        /// </summary>
        public void DiscardChanges()
        {
            RuntimeEditor.Instance.CleanUp();
            meshCreator.SetActive(false);
            if (editorBackground)
                editorBackground.SetActive(false);

            if (!bCreatingNewShape && ShapeManager.Instance.selectedShapes.Count == 1)
            {
                Renderer rendShape = ShapeManager.Instance.selectedShapes[0].GetComponent<Renderer>();
                if (rendShape != null)
                {
                    rendShape.enabled = true;
                }
            }

            undoStates.Clear();
            redoStates.Clear();
            ShapeManager.Instance.RefreshUndoRedoClearButtons();
            DesignManager.Instance.ToggleShieldOnTabButtons(false);
            ChallengeManager.Instance.pressFinishWhenDonePrompt.SetActive(Onboarding.Instance.ShouldShowFinishPrompt());
            ShapePanelManager.Instance.drawButton.ChangeSelection(false);
            AnalyticsManager.Instance.LogEvent("Shaper:ShapeCreate:Failed");
            ShapePanelManager.Instance.OnDrawButtonClicked(true);
        }
        /// <summary>
        /// The undo buttons start disabled because each opening is a new session. With a stored id,
        /// detail comes from the loaded mesh; otherwise it is MAX_CURVE_AMOUNT. When bIsNew is true
        /// and an id is stored, the mesh data is still loaded and handed to Reset, but without its
        /// id or tags.
        /// </summary>
        public void CreateOrEditShape(bool bIsNew = false)
        {
            bCreatingNewShape = bIsNew;
            int vertexCount;
            string previousId = "";

            undoButton.SetState("disabled");
            redoButton.SetState("disabled");

            drawShape = ShapePanelManager.Instance.drawButton.isSelected;
            if (drawShape)
            {
                drawInfo.SetActive(true);
            }

            DataModelMesh meshData = null;

            aShapeTags = new string[] { };
            if (sCurrentShapeId != "")
            {
                vertexCount = (meshData = MeshManager.Instance.GetMeshData(sCurrentShapeId)).vertexCount;

                // Mesh data without points cannot be edited, so a popup is shown and the method
                // returns before the editor is activated.
                if (meshData.points == null)
                {
                    LanguageManager languageManager = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupContent42"), languageManager.GetTextValue("PopupContent43"), languageManager.GetTextValue("ButtonOk"));
                    return;
                }
                if (!bIsNew)
                {
                    previousId = sCurrentShapeId;
                    if (meshData.tagDatas.Count > 0)
                    {
                        aShapeTags = new string[meshData.tagDatas.Count];
                        for (int i = 0; i < aShapeTags.Length; i++)
                        {
                            aShapeTags[i] = meshData.tagDatas[i].text;
                        }
                    }
                }
            }
            else
            {
                vertexCount = MAX_CURVE_AMOUNT;
            }
            meshCreator.SetActive(true);
            if (editorBackground)
                editorBackground.SetActive(true);

            // If no RuntimeEditor exists, the editor object stays shown but nothing is loaded into
            // it.
            if (RuntimeEditor.Instance == null)
                return;

            RefreshSlider(RuntimeEditor.Instance.SetAmountOfDetail(vertexCount, false, false));

            RuntimeEditor.Instance.Reset(meshData, previousId);

            // The single selected shape is hidden while its copy is edited. SaveChanges and
            // DiscardChanges re-enable it.
            if (!bCreatingNewShape && ShapeManager.Instance.selectedShapes.Count == 1)
            {
                Renderer rendShape = ShapeManager.Instance.selectedShapes[0].GetComponent<Renderer>();
                rendShape.enabled = false;
            }

            ShapeManager.Instance.HideManipulationControls(false);
        }

        /// <summary>
        /// Each branch first reads the stored values, then overwrites state.shapeData with a
        /// snapshot of the live values of the same kind, then applies the stored values. The entry
        /// then moves to the other stack, so undoing and then redoing returns to the starting
        /// state. The snapshot must be taken before the curve is changed, or the old state would be
        /// lost.
        /// </summary>
        public void UndoRedo(bool isUndo)
        {
            List<ShapeEditorState> origin, target;
            if (isUndo)
            {
                origin = undoStates;
                target = redoStates;
            }
            else
            {
                origin = redoStates;
                target = undoStates;
            }
            if (origin.Count == 0)
                return;

            ShapeEditorState state = origin[origin.Count - 1];
            if (state.actionType == EnuShapeEditorUndoRedoType.PointChange)
            {
                // Rebuilds the point array from the stored points, with control i*2 as the
                // in-handle and i*2+1 as the out-handle. The natural flag is kept from the old
                // point at the same index, and indices that are new default to true.
                Vector3[] previousPointsList = state.shapeData.points;
                Vector3[] controlsList = state.shapeData.controls;
                state.shapeData = GetShapeStateBase(state.shapeData, state.actionType);
                RageCurve rageCurve = RuntimeEditor.Instance.GetRageCurve();
                if (rageCurve != null)
                {
                    RageSplinePoint[] previousPointDatas = rageCurve.points;
                    rageCurve.points = new RageSplinePoint[previousPointsList.Length];
                    int pointIndex;
                    for (pointIndex = 0; pointIndex < previousPointsList.Length; pointIndex++)
                    {
                        rageCurve.points[pointIndex] = new RageSplinePoint(previousPointsList[pointIndex], controlsList[pointIndex * 2], controlsList[pointIndex * 2 + 1], 1f, pointIndex < previousPointDatas.Length ? previousPointDatas[pointIndex].natural : true);
                    }

                    // Adds runtime controls for the new indices. For example, going from 3 to 5
                    // points creates controls 3 and 4.
                    pointIndex = previousPointDatas.Length;
                    for (; pointIndex < previousPointsList.Length; pointIndex++)
                    {
                        RuntimeEditor.Instance.CreateControl(pointIndex);
                    }

                    // Removes surplus controls from the highest index downward, so the remaining
                    // indices stay valid. For example, going from 5 to 3 points removes 4 and then
                    // 3.
                    pointIndex = previousPointDatas.Length - 1;
                    for (; pointIndex >= previousPointsList.Length; pointIndex--)
                    {
                        RuntimeEditor.Instance.RemoveActiveControlAt(pointIndex);
                    }
                }
                RuntimeEditor.Instance.RefreshMesh();
                RuntimeEditor.Instance.RefreshEditorGUI();
            }
            else if (state.actionType == EnuShapeEditorUndoRedoType.PointTypeChange)
            {
                // Only points whose natural flag differs from the stored one get their flag and
                // handles restored. The stored arrays must cover every current point. If the
                // active point changed, the sharp/smooth buttons are updated, and the mesh is
                // rebuilt only when something changed.
                bool[] previousNaturalList = state.shapeData.natural;
                Vector3[] controlsList = state.shapeData.controls;
                state.shapeData = GetShapeStateBase(state.shapeData, state.actionType);
                bool found = false;
                RageCurve rageCurve = RuntimeEditor.Instance.GetRageCurve();
                if (rageCurve != null)
                {
                    RageSplinePoint[] previousPointList = rageCurve.points;
                    RageSplinePoint pointData;
                    int activeControlIndex = RuntimeEditor.Instance.GetActiveControlIndex();
                    for (int controlIndex = 0; controlIndex < previousPointList.Length; controlIndex++)
                    {
                        pointData = previousPointList[controlIndex];
                        if (pointData.natural != previousNaturalList[controlIndex])
                        {
                            pointData.natural = previousNaturalList[controlIndex];
                            pointData.inCtrl = controlsList[controlIndex * 2];
                            pointData.outCtrl = controlsList[controlIndex * 2 + 1];
                            RuntimeEditor.Instance.RefreshControl(controlIndex);
                            found = true;
                            if (activeControlIndex == controlIndex)
                            {
                                RefreshPointType(true, pointData.natural);
                            }
                        }
                    }
                }
                if (found)
                {
                    RuntimeEditor.Instance.RefreshMesh();
                }
            }
            else if (state.actionType == EnuShapeEditorUndoRedoType.VertexCountChange)
            {
                // Restores the stored detail level and passes the value the runtime editor
                // actually applied to RefreshSlider.
                int vertexCount = state.shapeData.vertexCount;
                state.shapeData = GetShapeStateBase(state.shapeData, state.actionType);
                RefreshSlider(RuntimeEditor.Instance.SetAmountOfDetail(vertexCount, true, false));
            }
            else if (state.actionType == EnuShapeEditorUndoRedoType.ShapeTypeChange)
            {
                bool shapeFill = state.shapeData.isFilled;
                state.shapeData = GetShapeStateBase(state.shapeData, state.actionType);
                RuntimeEditor.Instance.SetShapeFill(shapeFill, false);
            }


            target.Add(state);
            origin.RemoveAt(origin.Count - 1);

            redoButton.SetState(redoStates.Count > 0 ? "enabled" : "disabled");
            undoButton.SetState(undoStates.Count > 0 ? "enabled" : "disabled");
        }

        /// <summary>
        /// Captures the current state into a fresh mesh object. Starting a new branch of history
        /// discards everything that could be redone.
        /// </summary>
        public void AddToUndo(EnuShapeEditorUndoRedoType type)
        {
            ShapeEditorState state = new ShapeEditorState(GetShapeStateBase(null, type), type);
            undoStates.Add(state);
            redoStates.Clear();

            undoButton.SetState("enabled");
            redoButton.SetState("disabled");
        }

        /// <summary>
        /// Pops the newest snapshot without applying it and leaves the redo stack alone. Nothing
        /// happens when the stack is empty.
        /// </summary>
        public void RemoveFromUndo()
        {
            if (undoStates.Count > 0)
            {
                undoStates.RemoveAt(undoStates.Count - 1);
                undoButton.SetState(undoStates.Count > 0 ? "enabled" : "disabled");
            }
        }

        /// <summary>
        /// Fills only the fields for the given change type into the given object, or into a new one
        /// marked as not on the server. Fields belonging to other types are left as they were. The
        /// detail and fill types return before the curve is read.
        /// </summary>
        public DataModelMesh GetShapeStateBase(DataModelMesh meshData, EnuShapeEditorUndoRedoType type)
        {
            if (meshData == null)
            {
                meshData = new DataModelMesh();
                meshData.isOnServer = false;
            }
            if (type == EnuShapeEditorUndoRedoType.VertexCountChange)
            {
                meshData.vertexCount = RuntimeEditor.Instance.GetAmountOfDetail();
                return meshData;
            }
            else if (type == EnuShapeEditorUndoRedoType.ShapeTypeChange)
            {
                meshData.isFilled = RuntimeEditor.Instance.GetShapeFill();
                return meshData;
            }
            RageCurve rageCurve = RuntimeEditor.Instance.GetRageCurve();
            if (rageCurve != null)
            {
                RageSplinePoint[] pointDatas = rageCurve.points;
                // Two handles are stored per point, in then out. For example, with 4 points the
                // array has 8 entries, and point 2 uses entries 4 and 5. If there is no curve,
                // point fields are left as they were.
                meshData.controls = new Vector3[pointDatas.Length * 2];
                RageSplinePoint point;
                if (type == EnuShapeEditorUndoRedoType.PointChange)
                {
                    meshData.points = new Vector3[pointDatas.Length];
                    for (int index = 0; index < pointDatas.Length; index++)
                    {
                        point = pointDatas[index];
                        meshData.points[index] = point.point;
                        meshData.controls[index * 2] = point.inCtrl;
                        meshData.controls[index * 2 + 1] = point.outCtrl;
                    }
                }
                else if (type == EnuShapeEditorUndoRedoType.PointTypeChange)
                {
                    meshData.natural = new bool[pointDatas.Length];
                    for (int index = 0; index < pointDatas.Length; index++)
                    {
                        point = pointDatas[index];
                        meshData.natural[index] = point.natural;
                        meshData.controls[index * 2] = point.inCtrl;
                        meshData.controls[index * 2 + 1] = point.outCtrl;
                    }
                }
            }
            return meshData;
        }

        public void OnDeletePointButtonPressed()
        {
            RuntimeEditor.Instance.DeleteActiveControl();
        }
    }
}
