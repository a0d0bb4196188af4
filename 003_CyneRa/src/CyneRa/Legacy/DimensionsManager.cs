/*
 * Builds, places and refreshes the in-scene measurement widgets for the current shape selection:
 * width, height and rotation labels, a precise move control, scale arrows and two displacement
 * labels, all held in InSceneUIDictionary by type. A single instance registers itself as Instance
 * in Awake. Other code calls UpdateNow, which may create the widgets through the Init methods and
 * then places each one with UpdateDimensionPosition relative to ShapeManager's cached selection
 * icons. When a label is edited, the select, submit and deselect handlers wired in
 * CreateDimensionLabelUIObject reduce its text to a number, convert inches to millimetres and pass
 * the value to ShapeManager. Inches or millimetres come from a saved player preference or, without
 * one, from the loaded language.
 */
using SmartLocalization;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Scene component reached through its static Instance; most methods read ShapeManager.Instance
    /// and assume it is already set.
    /// </summary>
    public class DimensionsManager : MonoBehaviour
    {


        /// <summary>
        /// Assigned in Awake, so it is null until this component has woken, and a second instance
        /// would replace the first.
        /// </summary>
        public static DimensionsManager Instance;

        #region Inspector

        [SerializeField]
        GameObject _dimensionLabelPrefab;

        [SerializeField]
        GameObject _preciseMovePrefab;

        [SerializeField]
        GameObject _displacementUIPrefab;

        [SerializeField]
        GameObject _scaleArrowPrefab;

        #endregion


        #region Constants

        /// <summary>
        /// Reciprocal of INCH_TO_MM (1 / 25.4), used to turn bounds measured in millimetres into
        /// displayed inches.
        /// </summary>
        public const float MM_TO_INCH = 0.03937008f;
        public const float INCH_TO_MM = 25.4f;
        public const float MAX_MOVE_DISTANCE = 1000f;

        public const float MOVE_UNIT_THRESHOLD = 0.01f;

        #endregion


        #region Public Fields

        /// <summary>
        /// Distance the width label is pushed along the scale icon's up direction, away from the
        /// midpoint of the menu and scale icons.
        /// </summary>
        public float widthDimensionPadding;
        /// <summary>
        /// Distance the height label is pushed along the scale icon's right direction, away from
        /// the midpoint of the rotate and scale icons.
        /// </summary>
        public float heightDimensionPadding;

        /// <summary>
        /// Raised by UsingImperialSystem with the new value, only when the value actually changes.
        /// </summary>
        public Action<bool> OnImperialSystemStateChanged;

        #endregion


        #region Private Fields

        MoveDirectionType _dragStepMoveType;

        bool _usingImperialSystem;

        #endregion


        #region Properties

        /// <summary>
        /// Set true in Awake; in UpdateNow the voxel branch shows dimension labels only while this
        /// is true.
        /// </summary>
        public bool IsDimensionsEnabled { get; set; }

        public bool IsMovingOnPlane { get; set; }

        public bool UsingImperialSystem
        {
            get
            {
                return _usingImperialSystem;
            }

            set
            {
                // Guarding on change keeps repeated assignments, such as from Start and then
                // OnLanguageChanged, from raising the event again.
                if (_usingImperialSystem != value)
                {
                    _usingImperialSystem = value;
                    OnImperialSystemStateChanged?.Invoke(value);
                }
            }
        }


        public MoveDirectionType DragStepMoveType
        {
            get
            {
                return _dragStepMoveType;
            }

            set
            {
                _dragStepMoveType = value;

                // Switching to step mode resets the arrows on whichever precise control is open.
                // The move UI is checked first, so the scale arrows are reset only when the
                // precise move UI is off or not yet created.
                if (value == MoveDirectionType.MOVEDIRECTIONTYPE_STEP) // Reset the arrow offset
                {

                    if (HasMoveUIInit && ShapeManager.Instance && ShapeManager.Instance.IsPreciseMoveUIOn)
                    {
                        (InSceneUIDictionary[InSceneUIType.Move] as StepMoveUI).ResetArrows();
                    }
                    else if (HasScaleArrowUIInit && ShapeManager.Instance && ShapeManager.Instance.IsPreciseScaleUIOn)
                    {
                        (InSceneUIDictionary[InSceneUIType.ScaleArrow] as ScaleArrowUI).ResetArrows();
                    }


                }
            }
        }

        public float StepMoveDragAccumulator { get; set; }

        public float StepRotateDragAccumulator { get; set; }

        public bool IsAxisLocked { get; set; }

        public Vector3 LockedAxis { get; set; }

        public bool HasDisplacementUIInit { get; private set; }

        public bool HasDimensionUIInit { get; private set; }

        public bool HasMoveUIInit { get; private set; }

        public bool HasScaleArrowUIInit { get; private set; }

        /// <summary>
        /// Holds one widget per InSceneUIType. Entries appear only as the Init methods run, so code
        /// that indexes a type directly, such as SetShapeDimension with Move, needs that Init
        /// method to have run first.
        /// </summary>
        public Dictionary<InSceneUIType, SceneUIBase> InSceneUIDictionary { get; private set; }

        public DragMoveType CurrentMoveType { get; set; }

        /// <summary>
        /// Colours chosen by UpdateAxisColors from the selection's right and up axes; red and blue
        /// until it first runs.
        /// </summary>
        public Color CachedHorizontalColor { get { return _cachedHorizontalColor; } }

        public Color CachedVerticalColor { get { return _cachedVerticalColor; } }

        /// <summary>
        /// Numeric format strings: one decimal place for millimetres and degrees, two for inches.
        /// </summary>
        public string MetricDecimalType { get; private set; }

        public string ISDecimalType { get; private set; }

        /// <summary>
        /// Local scale of a widget straight after creation, which is the uniform 0.2 set in
        /// CreateDimensionLabelUIObject; UpdateDimensionPosition multiplies it by the control
        /// scaler.
        /// </summary>
        public Vector3 CachedInitialDimensionScale { get; private set; }

        #endregion


        #region Private methods

        private void Awake()
        {
            // Awake fills in the dictionary and default formats so they exist before any
            // Start-time caller uses them.
            Instance = this;
            HasDimensionUIInit = false;
            IsDimensionsEnabled = true;
            MetricDecimalType = "F1";
            ISDecimalType = "F2";
            InSceneUIDictionary = new Dictionary<InSceneUIType, SceneUIBase>();
        }

        private void Start()
        {
            // A saved value of 1 means imperial and any other saved value means metric. Without a
            // key the setting stays false until the language decides it.
            if (PlayerPrefs.HasKey("imperialMeasurements"))
            {
                UsingImperialSystem = PlayerPrefs.GetInt("imperialMeasurements") == 1;
            }

            // Subscribing here relies on LanguageManager.Instance existing by the time Start runs.
            LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
            SetMeasurementLabel();
        }

        private void OnLanguageChanged(LanguageManager thisLanguageManager)
        {
            // A saved preference always wins. Only when none exists does the language pick the
            // system, with en-US giving inches and every other culture millimetres.
            if (!PlayerPrefs.HasKey("imperialMeasurements"))
            {
                if (thisLanguageManager.CurrentlyLoadedCulture.languageCode == "en-US")
                {
                    UsingImperialSystem = true;
                }
                else
                {
                    UsingImperialSystem = false;
                }
            }

            SetMeasurementLabel();
        }

        private void SetMeasurementLabel()
        {
            // The toggle is off in imperial mode and on in metric mode.
            UserSettings.Instance.measurementSystemToggle.value = !UsingImperialSystem;
        }

        /// <summary>
        /// Instantiates a widget prefab, names and tags it, and wires its input events according to
        /// the given name, so only names matching a case get submit and deselect handlers. Width
        /// and height reject negatives and apply their text again on deselect. Rotate and precise
        /// move accept negatives and apply only on submit. Every widget gets the select handler,
        /// and the prefab must carry a SceneUIBase with a uiInput.
        /// </summary>
        SceneUIBase CreateDimensionLabelUIObject(GameObject prefab, string name, InSceneUIType uiType)
        {
            GameObject dimensionLabel = Instantiate(prefab);
            dimensionLabel.name = name;
            dimensionLabel.tag = "ManipulationControls";

            // Widgets are parented to the canvas only when something is selected; otherwise they
            // stay at the scene root until SetParent moves them.
            if (ShapeManager.Instance.selectedShapes.Count > 0) dimensionLabel.transform.parent = ShapeManager.Instance.canvas;

            // Setting the scale after parenting makes the local scale exactly 0.2, which the Init
            // methods later cache as CachedInitialDimensionScale.
            dimensionLabel.transform.localScale = Vector3.one * 0.2f;

            SceneUIBase sceneUI = dimensionLabel.GetComponent<SceneUIBase>();

            switch (name)
            {
                case "WidthDimensionLabel":
                    // The anchors tie the label's squash detection to children of the menu and
                    // scale icons, so those icons must already be cached in ShapeManager.
                    DimensionLabelUI dimensionUI = (DimensionLabelUI)sceneUI;
                    dimensionUI.squashDetection.leftAnchor.Set(ShapeManager.Instance.cachedShapeUIs[ShapeUIType.MenuIcon].transform.GetChild(0), 1, 0);
                    dimensionUI.squashDetection.rightAnchor.Set(ShapeManager.Instance.cachedShapeUIs[ShapeUIType.ScaleIcon].transform.GetChild(0), 0, 0);
                    dimensionUI.squashDetection.topAnchor.Set(ShapeManager.Instance.cachedShapeUIs[ShapeUIType.MenuIcon].transform.GetChild(0), 1, 45f);
                    dimensionUI.squashDetection.bottomAnchor.Set(ShapeManager.Instance.cachedShapeUIs[ShapeUIType.ScaleIcon].transform.GetChild(0), 1, 0);

                    dimensionUI.uiLabel.transform.localPosition = new Vector3(0, 17, 0);
                    dimensionUI.backgroundSprite.transform.localPosition = new Vector3(-1, 17, 0);
                    dimensionUI.outlineSprite.transform.localPosition = new Vector3(-1, 17, 0);

                    EventDelegate.Set(sceneUI.uiInput.onSubmit, (() => SetShapeDimension(sceneUI.uiInput, false)));
                    EventDelegate.Set(sceneUI.uiInput.onDeselect, (() => DeselectedDimensionInput(sceneUI.uiInput)));

                    break;

                case "HeightDimensionLabel":
                    DimensionLabelUI heightDimension = (DimensionLabelUI)sceneUI;

                    Transform forLabelPositioning = ShapeManager.Instance.cachedShapeUIs[ShapeUIType.MoveIcon].transform.Find("ForLabelPositioning");
                    // Height runs along the vertical edge, so its size trigger is switched off
                    // horizontal, and its anchors use the move icon and its ForLabelPositioning
                    // child.
                    heightDimension.squashDetection.GetComponent<TriggerOnSizeThreshold>().horizontal = false;

                    heightDimension.squashDetection.leftAnchor.Set(ShapeManager.Instance.cachedShapeUIs[ShapeUIType.MoveIcon].transform.GetChild(0), 0, 64);
                    heightDimension.squashDetection.rightAnchor.Set(ShapeManager.Instance.cachedShapeUIs[ShapeUIType.MenuIcon].transform.GetChild(0), 0, 0);
                    heightDimension.squashDetection.topAnchor.Set(forLabelPositioning, 1, 32f);
                    heightDimension.squashDetection.bottomAnchor.Set(forLabelPositioning, 0, 0);

                    EventDelegate.Set(sceneUI.uiInput.onSubmit, (() => SetShapeDimension(sceneUI.uiInput, false)));
                    EventDelegate.Set(sceneUI.uiInput.onDeselect, (() => DeselectedDimensionInput(sceneUI.uiInput)));

                    break;
                // Rotation and precise move values may be negative, and deselecting them does not
                // apply the text, so only submit changes the shape.
                case "RotateDimensionLabel":
                case "PreciseMoveUI":

                    EventDelegate.Set(sceneUI.uiInput.onSubmit, (() => SetShapeDimension(sceneUI.uiInput, true)));
                    EventDelegate.Set(sceneUI.uiInput.onDeselect, (() => DeselectedDimensionInput(sceneUI.uiInput, false)));
                    break;

                default:
                    break;
            }

            EventDelegate.Set(sceneUI.uiInput.onSelect, (() => SelectedDimensionInput(sceneUI.uiInput)));
            sceneUI.sceneUIType = uiType;
            return sceneUI;
        }

        /// <summary>
        /// Creates the horizontal and vertical displacement labels once; the flag stops a second
        /// call from adding duplicate keys, which Dictionary.Add would throw on. Both start with
        /// their child content hidden, and the vertical one takes the vertical axis colour as it
        /// stands when this runs.
        /// </summary>
        public void InitDisplacementUI()
        {
            if (HasDisplacementUIInit)
                return;

            var a = CreateDimensionLabelUIObject(_displacementUIPrefab, "HorizontalDisplacementUI", InSceneUIType.DisplacementX);
            var b = CreateDimensionLabelUIObject(_displacementUIPrefab, "VerticalDisplacementUI", InSceneUIType.DisplacementY);
            InSceneUIDictionary.Add(InSceneUIType.DisplacementX, a);
            InSceneUIDictionary.Add(InSceneUIType.DisplacementY, b);

            a.backgroundSprite.color = Color.yellow;
            b.backgroundSprite.color = CachedVerticalColor;

            a.childRoot.SetActive(false);
            b.childRoot.SetActive(false);

            // InitDimensionUI later overwrites this from the width label; both come out of the
            // same 0.2 scaling.
            CachedInitialDimensionScale = InSceneUIDictionary[InSceneUIType.DisplacementX].transform.localScale;
            HasDisplacementUIInit = true;
        }


        /// <summary>
        /// Creates the precise move control once and keeps it inactive. Its name hits the rotate
        /// case in CreateDimensionLabelUIObject, so negatives are accepted and only submit applies
        /// a value.
        /// </summary>
        public void InitMoveUI()
        {
            if (!HasMoveUIInit)
            {

                HasMoveUIInit = true;
                var a = CreateDimensionLabelUIObject(_preciseMovePrefab, "PreciseMoveUI", InSceneUIType.Move);
                a.uiInput.name = "PreciseMoveUI";
                a.IsActive = false;

                InSceneUIDictionary.Add(InSceneUIType.Move, a);
            }
        }

        /// <summary>
        /// Creates the scale arrow control once and keeps it inactive. Its name matches no case in
        /// CreateDimensionLabelUIObject, so only the select handler is wired.
        /// </summary>
        public void InitScaleArrowUI()
        {

            if (!HasScaleArrowUIInit)
            {
                HasScaleArrowUIInit = true;
                var a = CreateDimensionLabelUIObject(_scaleArrowPrefab, "PreciseScaleArrowUI", InSceneUIType.ScaleArrow);
                a.uiInput.name = "PreciseScaleArrowUI";
                a.IsActive = false;

                InSceneUIDictionary.Add(InSceneUIType.ScaleArrow, a);
            }
        }


        /// <summary>
        /// Create all in scene UI objects
        /// </summary>
        public void InitDimensionUI()
        {

            // Only the Width, Height and Rotate enum values build anything; all other values fall
            // through the switch. Replacing an existing entry instead of adding keeps a stale key
            // from making Add throw.
            if (!HasDimensionUIInit)
            {
                foreach (InSceneUIType enumEntry in Enum.GetValues(typeof(InSceneUIType)))
                {
                    switch (enumEntry)
                    {
                        case InSceneUIType.Width:

                            SceneUIBase widthDimensionLabel = CreateDimensionLabelUIObject(_dimensionLabelPrefab, "WidthDimensionLabel", InSceneUIType.Width);
                            widthDimensionLabel.uiInput.name = "WidthDimensionLabel";

                            if (!InSceneUIDictionary.ContainsKey(InSceneUIType.Width))
                                InSceneUIDictionary.Add(InSceneUIType.Width, widthDimensionLabel);
                            else
                                InSceneUIDictionary[InSceneUIType.Width] = widthDimensionLabel;

                            // Labels start hidden; UpdateNow and SetAllActive decide when they
                            // show.
                            widthDimensionLabel.gameObject.SetActive(false);

                            break;

                        case InSceneUIType.Height:

                            SceneUIBase heightDimensionLabel = CreateDimensionLabelUIObject(_dimensionLabelPrefab, "HeightDimensionLabel", InSceneUIType.Height);
                            heightDimensionLabel.uiInput.name = "HeightDimensionLabel";

                            if (!InSceneUIDictionary.ContainsKey(InSceneUIType.Height))
                                InSceneUIDictionary.Add(InSceneUIType.Height, heightDimensionLabel);
                            else
                                InSceneUIDictionary[InSceneUIType.Height] = heightDimensionLabel;

                            heightDimensionLabel.gameObject.SetActive(false);

                            break;


                        case InSceneUIType.Rotate:

                            SceneUIBase rotateDimensionLabel = CreateDimensionLabelUIObject(_dimensionLabelPrefab, "RotateDimensionLabel", InSceneUIType.Rotate);
                            rotateDimensionLabel.uiInput.name = "RotateDimensionLabel";

                            if (!InSceneUIDictionary.ContainsKey(InSceneUIType.Rotate))
                                InSceneUIDictionary.Add(InSceneUIType.Rotate, rotateDimensionLabel);
                            else
                                InSceneUIDictionary[InSceneUIType.Rotate] = rotateDimensionLabel;

                            rotateDimensionLabel.gameObject.SetActive(false);

                            break;
                    }
                }

                // Reads the width entry, which the loop above always creates.
                CachedInitialDimensionScale = InSceneUIDictionary[InSceneUIType.Width].transform.localScale;
                HasDimensionUIInit = true;
            }
        }


        /// <summary>
        /// Runs when a label gains focus. It refreshes the widgets, blocks the text panel's input
        /// while a text shape is first in the selection so typing goes to the label, and reduces
        /// the label to its first unsigned number, so 40.0 followed by the mm suffix becomes 40.0.
        /// </summary>
        public void SelectedDimensionInput(UIInput targetInput)
        {
            UpdateNow();
            if (ShapeManager.Instance.selectedShapes.Count > 0)
            {
                if (ShapeManager.Instance.selectedShapes[0].GetComponent<ViewShape>().dataModelMesh.isText)
                {
                    TextPanelState.Instance.inputField.interactable = false;
                }
            }

            // Matches digits with an optional fraction, or a bare fraction such as .5; unit
            // suffixes and signs are dropped.
            string value = Regex.Match(targetInput.value, @"(\d+(\.\d+)?)|(\.\d+)").Value;
            targetInput.value = value;
        }

        /// <summary>
        /// Called when a label loses focus. Width and height pass autoUpdate true, so leaving the
        /// field applies its text just like submit; rotate and precise move pass false and discard
        /// it. It then refreshes the widgets and gives input back to the text panel if a text shape
        /// is selected.
        /// </summary>
        public void DeselectedDimensionInput(UIInput targetInput, bool autoUpdate = true)
        {
            if (autoUpdate)
            {
                SetShapeDimension(targetInput);
            }

            UpdateNow();
            if (ShapeManager.Instance.selectedShapes.Count > 0)
            {
                if (ShapeManager.Instance.selectedShapes[0].GetComponent<ViewShape>().dataModelMesh.isText)
                {
                    TextPanelState.Instance.inputField.interactable = true;
                }
            }

            // Enables NGUI markup encoding so tags in the displayed text, such as [sup], are
            // rendered.
            targetInput.label.supportEncoding = true;
        }

        /// <summary>
        /// Parses the text of UIInput.current, not targetInput, and sends the value to ShapeManager
        /// under that input's name and type. With allowNegative a leading minus is kept, so -15
        /// stays -15; without it the same text gives 15. Text with no digits fails to parse and
        /// shows the localised measurement failure message instead.
        /// </summary>
        public void SetShapeDimension(UIInput targetInput, bool allowNegative = false)
        {
            string value;

            if (allowNegative)
                value = Regex.Match(UIInput.current.value, @"(-?(\d+(\.\d+)?)|(\.\d+))|(-?(\.\d+))").Value;
            else
                value = Regex.Match(UIInput.current.value, @"(\d+(\.\d+)?)|(\.\d+)").Value;

            float output = 0f;

            // The invariant culture makes a dot the decimal separator whatever the device
            // language.
            if (float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out output))
            {
                // Shapes are sized in millimetres. For example, typing 2 in imperial mode passes
                // 50.8. Rotation angles are not converted.
                if (UsingImperialSystem && GetDimensionUITypeByName(UIInput.current.name) != InSceneUIType.Rotate)
                    output *= INCH_TO_MM;
                // The clamp is applied after the inch conversion, so it compares millimetres.
                if (output > ShapeManager.Instance.maximumShapeScale)
                {
                    output = ShapeManager.Instance.maximumShapeScale;
                }

                // GetDimensionUITypeByName gives None for the precise move input, so its value is
                // also multiplied by 25.4 in imperial mode; only Rotate is exempt. The move label
                // refresh that follows needs InitMoveUI to have run.
                ShapeManager.Instance.SetDimensionOfSelected(UIInput.current.name, GetDimensionUITypeByName(UIInput.current.name), output);

                (InSceneUIDictionary[InSceneUIType.Move] as StepMoveUI).UpdateLabelDisplay();
            }
            else
            {
                // On a failed parse the shape is left unchanged.
                ShapeManager.Instance.ShowMessageAtTop(LanguageManager.Instance.GetTextValue("EditorScreenMeasurementFail"));
            }
            // The text panel gets its input back whether or not the value parsed.
            if (ShapeManager.Instance.selectedShapes.Count > 0)
            {
                if (ShapeManager.Instance.selectedShapes[0].GetComponent<ViewShape>().dataModelMesh.isText)
                {
                    TextPanelState.Instance.inputField.interactable = true;
                }
            }
            // Clearing isSelected lets UpdateDimensionPosition write fresh width and height values
            // into the label again, since it skips inputs that are selected.
            if (targetInput != null)
            {

                targetInput.label.supportEncoding = true;
                targetInput.isSelected = false;
            }
        }



        /// <summary>
        /// Shows or hides the dimension widgets. For voxel designs it toggles the editor's blocker
        /// dimension labels and their X, Y and Z markers instead and returns, ignoring ignoreList
        /// and the dictionary. For other designs it toggles each live entry whose type is not in
        /// ignoreList. With no design loaded nothing changes.
        /// </summary>
        public void SetAllActive(bool active, params InSceneUIType[] ignoreList)
        {
            if (ShapeManager.Instance.GetDesign() != null)
            {
                if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                {
                    foreach (var lbl in ReferenceManagerEditor.Instance.blockerDimensionsLabels)
                    {
                        lbl.gameObject.SetActive(active);
                    }

                    foreach (var lbl in ReferenceManagerEditor.Instance.blockerDimensionsX)
                    {
                        lbl.SetActive(active);
                    }

                    foreach (var lbl in ReferenceManagerEditor.Instance.blockerDimensionsY)
                    {
                        lbl.SetActive(active);
                    }

                    foreach (var lbl in ReferenceManagerEditor.Instance.blockerDimensionsZ)
                    {
                        lbl.SetActive(active);
                    }

                    return;
                }
                else
                {
                    // Iterates over a copy of the keys, and the Unity object check skips entries
                    // whose widget has been destroyed.
                    foreach (InSceneUIType uiType in new List<InSceneUIType>(InSceneUIDictionary.Keys))
                    {
                        if (InSceneUIDictionary.ContainsKey(uiType) && InSceneUIDictionary[uiType])
                        {
                            bool skip = false;

                            if (ignoreList != null)
                            {
                                foreach (InSceneUIType ignoreType in ignoreList)
                                {
                                    if (uiType == ignoreType)
                                    {
                                        skip = true;
                                        break;
                                    }
                                }
                            }


                            if (!skip)
                                InSceneUIDictionary[uiType].gameObject.SetActive(active);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the active state of specific controls
        /// </summary>
        public void SetSceneUI(bool to, InSceneUIType type)
        {
            // Toggles only the widget's child root, leaving the widget object itself active; a
            // missing dictionary, key or destroyed widget is ignored.
            if (InSceneUIDictionary != null && InSceneUIDictionary.ContainsKey(type) && InSceneUIDictionary[type])
                InSceneUIDictionary[type].childRoot.SetActive(to);
        }

        public void SetParent(GameObject parent)
        {
            // Moves every live widget under parent, which must not be null.
            foreach (InSceneUIType uiType in new List<InSceneUIType>(InSceneUIDictionary.Keys))
            {
                if (InSceneUIDictionary.ContainsKey(uiType) && InSceneUIDictionary[uiType])
                {
                    InSceneUIDictionary[uiType].transform.parent = parent.transform;
                }
            }
        }

        /// <summary>
        /// Update everything related to the Widgets
        /// </summary>
        public void UpdateNow()
        {
            // Axis colours are recomputed on every call, whichever branch follows.
            UpdateAxisColors();
            // The normal path runs only when neither precise control is open, a design other than
            // voxel or hero is loaded and the manipulation mode is not attachment. Everything
            // else, including having no design, takes the else branch.
            if (!ShapeManager.Instance.IsPreciseMoveUIOn && !ShapeManager.Instance.IsPreciseScaleUIOn && ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel && ShapeManager.Instance.GetDesign().designType != EnuDesignType.Hero && ShapeManager.Instance.mode != EnuManipulationMode.Attachment)
            {
                if (ShapeManager.Instance.selectedShapes.Count == 0)
                {
                    SetAllActive(false);
                }
                else
                {
                    // Widgets are placed relative to the group king; without one nothing is
                    // created or moved.
                    GameObject king = ShapeManager.Instance.GetGroupKing("");
                    if (king == null)
                    {
                        return;
                    }

                    // In AR no-editing mode widgets are neither created nor moved; otherwise each
                    // Init call does work only the first time.
                    if (ARManager.Instance == null || ARManager.Instance.isAREnabled == false || ARManager.Instance.arMode != ARManager.ARMode.NoEditing)
                    {
                        InitDimensionUI();
                        InitMoveUI();
                        InitScaleArrowUI();
                        UpdateDimensionPosition(king, InSceneUIType.Height);
                        UpdateDimensionPosition(king, InSceneUIType.Width);
                        UpdateDimensionPosition(king, InSceneUIType.Rotate);
                        UpdateDimensionPosition(king, InSceneUIType.Move);
                        UpdateDimensionPosition(king, InSceneUIType.ScaleArrow);
                    }
                }
            }
            else
            {
                // Voxel designs hide their labels while a locked tutorial is active, and otherwise
                // show them and refresh dimensions from world data; Move and ScaleArrow keep their
                // state.
                if (IsDimensionsEnabled && ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                {
                    if (PopupTutorials.Instance.ActiveTutorial != null && !PopupTutorials.Instance.ActiveTutorial.unlocked)
                    {
                        SetAllActive(false);
                    }
                    else
                    {
                        SetAllActive(true, new[] { InSceneUIType.Move, InSceneUIType.ScaleArrow });
                        World.Instance.SetDimensionsFromData();
                    }


                }
                else
                {
                    // While a precise control is open the other labels are hidden, but Move,
                    // Rotate and ScaleArrow keep their state, as do the displacement labels while
                    // precise move is on.
                    if (ShapeManager.Instance.IsPreciseMoveUIOn)
                        SetAllActive(false, new[] { InSceneUIType.Move, InSceneUIType.Rotate, InSceneUIType.ScaleArrow, InSceneUIType.DisplacementX, InSceneUIType.DisplacementY });
                    else
                        SetAllActive(false, new[] { InSceneUIType.Move, InSceneUIType.Rotate, InSceneUIType.ScaleArrow });

                    if (ShapeManager.Instance.IsPreciseMoveUIOn)
                    {
                        GameObject king = ShapeManager.Instance.GetGroupKing("");
                        if (king)
                        {
                            UpdateDimensionPosition(king, InSceneUIType.Move);
                        }
                    }
                    else if (ShapeManager.Instance.IsPreciseScaleUIOn)
                    {
                        // Precise scale mode places the scale arrows together with the width and
                        // height labels.
                        GameObject king = ShapeManager.Instance.GetGroupKing("");
                        if (king)
                        {
                            UpdateDimensionPosition(king, InSceneUIType.ScaleArrow);
                            UpdateDimensionPosition(king, InSceneUIType.Height);
                            UpdateDimensionPosition(king, InSceneUIType.Width);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places, orients and scales one widget against the selection controls and, for width,
        /// height and rotate, writes its measured value. A missing entry logs an error and returns,
        /// and AR no-editing mode returns at once.
        /// </summary>
        public void UpdateDimensionPosition(GameObject shape, InSceneUIType dimensionUIType)
        {
            if (ARManager.Instance != null && ARManager.Instance.isAREnabled && ARManager.Instance.arMode == ARManager.ARMode.NoEditing)
            {
                return;
            }

            // The size is shown as millimetres, or converted to inches below.
            Bounds bounds = ShapeManager.Instance.currentSelectionBounds;

            if (!InSceneUIDictionary.ContainsKey(dimensionUIType))
            {
                Debug.LogError("dimensions not found in InSceneUIDictionary " + dimensionUIType);
                return;
            }

            // Each call rescales from the cached initial scale, so repeated calls do not compound
            // the control scaler.
            InSceneUIDictionary[dimensionUIType].transform.localScale = CachedInitialDimensionScale * ShapeManager.Instance.currentControlScaler;

            switch (dimensionUIType)
            {
                case InSceneUIType.Width:

                    // Centred between the menu and scale icons and pushed out by
                    // widthDimensionPadding along the scale icon's up direction.
                    InSceneUIDictionary[dimensionUIType].transform.position =
                        (0.5f * (ShapeManager.Instance.cachedShapeUIs[ShapeUIType.MenuIcon].transform.position + ShapeManager.Instance.cachedShapeUIs[ShapeUIType.ScaleIcon].transform.position))
                        + (ShapeManager.Instance.cachedShapeUIs[ShapeUIType.ScaleIcon].transform.up * widthDimensionPadding);

                    InSceneUIDictionary[dimensionUIType].transform.rotation = shape.transform.rotation * Quaternion.LookRotation(ShapeManager.Instance.selectionControlsForwardNormalised, ShapeManager.Instance.selectionControlsUpNormalised);

                    // Projecting the bounds size onto the right axis picks the extent along it,
                    // and Abs covers a negative axis. With size (40, 20, 10) and right (1, 0, 0)
                    // the width is 40, shown as 40.0 mm, or in imperial 40 × 0.03937008 ≈ 1.5748,
                    // shown as 1.57 inches.
                    float width = Mathf.Abs(Vector3.Dot(bounds.size, ShapeManager.Instance.selectionControlsRightNormalised));

                    if (UsingImperialSystem)
                        width *= MM_TO_INCH;

                    // The text is left alone while the user is typing in it.
                    if (!InSceneUIDictionary[dimensionUIType].uiInput.isSelected)
                        InSceneUIDictionary[dimensionUIType].uiInput.value = width.ToString(UsingImperialSystem ? ISDecimalType : MetricDecimalType, System.Globalization.CultureInfo.InvariantCulture) + (UsingImperialSystem ? @" """ : " [sup]mm");
                    InSceneUIDictionary[dimensionUIType].UpdateBackgroundColor();

                    break;
                case InSceneUIType.Height:

                    InSceneUIDictionary[dimensionUIType].transform.position =
                  (0.5f * (ShapeManager.Instance.cachedShapeUIs[ShapeUIType.RotateIcon].transform.position + ShapeManager.Instance.cachedShapeUIs[ShapeUIType.ScaleIcon].transform.position))
                  + (ShapeManager.Instance.cachedShapeUIs[ShapeUIType.ScaleIcon].transform.right * heightDimensionPadding);

                    // Using minus right as the up vector turns the height label a quarter turn so
                    // it runs along the vertical edge.
                    InSceneUIDictionary[dimensionUIType].transform.rotation = shape.transform.rotation * Quaternion.LookRotation(ShapeManager.Instance.selectionControlsForwardNormalised, -ShapeManager.Instance.selectionControlsRightNormalised);

                    float height = Mathf.Abs(Vector3.Dot(bounds.size, ShapeManager.Instance.selectionControlsUpNormalised));

                    if (UsingImperialSystem)
                        height *= MM_TO_INCH;

                    if (!InSceneUIDictionary[dimensionUIType].uiInput.isSelected)
                        InSceneUIDictionary[dimensionUIType].uiInput.value = height.ToString(UsingImperialSystem ? ISDecimalType : MetricDecimalType, System.Globalization.CultureInfo.InvariantCulture) + (UsingImperialSystem ? @" """ : " [sup]mm");

                    InSceneUIDictionary[dimensionUIType].UpdateBackgroundColor();

                    break;
                case InSceneUIType.Rotate:

                    // Offset from the rotate icon by 4 units down and 6 right, each scaled by the
                    // icon's local scale magnitude, so the spacing follows the icon's size.
                    InSceneUIDictionary[dimensionUIType].transform.position =
                        ShapeManager.Instance.cachedShapeUIs[ShapeUIType.RotateIcon].transform.position
                        - ShapeManager.Instance.cachedShapeUIs[ShapeUIType.RotateIcon].transform.up * 4f * ShapeManager.Instance.cachedShapeUIs[ShapeUIType.RotateIcon].transform.localScale.magnitude
                        + ShapeManager.Instance.cachedShapeUIs[ShapeUIType.RotateIcon].transform.right * 6f * ShapeManager.Instance.cachedShapeUIs[ShapeUIType.RotateIcon].transform.localScale.magnitude;

                    InSceneUIDictionary[dimensionUIType].transform.rotation = shape.transform.rotation * Quaternion.LookRotation(ShapeManager.Instance.selectionControlsForwardNormalised, ShapeManager.Instance.selectionControlsUpNormalised);

                    // The angle is shown unsigned in degrees with one decimal whatever the unit
                    // system, and unlike width and height it is written on every call, even while
                    // selected.
                    float rotation = Mathf.Abs(ShapeManager.Instance.CachedRotationDelta);

                    InSceneUIDictionary[dimensionUIType].uiLabel.text = rotation.ToString(MetricDecimalType, System.Globalization.CultureInfo.InvariantCulture) + @" °";
                    InSceneUIDictionary[dimensionUIType].uiInput.Set(InSceneUIDictionary[dimensionUIType].uiLabel.text, false);

                    InSceneUIDictionary[dimensionUIType].UpdateBackgroundColor();
                    break;


                case InSceneUIType.Move:
                case InSceneUIType.ScaleArrow:

                    // Move and scale arrow controls share one spot, offset from the move icon by 6
                    // units down and 7.5 left, scaled by the icon's local scale magnitude.
                    InSceneUIDictionary[dimensionUIType].transform.position =
                        ShapeManager.Instance.cachedShapeUIs[ShapeUIType.MoveIcon].transform.position
                        - ShapeManager.Instance.cachedShapeUIs[ShapeUIType.MoveIcon].transform.up * 6f * ShapeManager.Instance.cachedShapeUIs[ShapeUIType.MoveIcon].transform.localScale.magnitude
                        - ShapeManager.Instance.cachedShapeUIs[ShapeUIType.MoveIcon].transform.right * 7.5f * ShapeManager.Instance.cachedShapeUIs[ShapeUIType.MoveIcon].transform.localScale.magnitude;

                    // With global positioning the control takes the selection's world rotation;
                    // otherwise it lines up with the shape's selection controls.
                    InSceneUIDictionary[dimensionUIType].transform.rotation = ShapeManager.Instance.IsGlobalPosition ? ShapeManager.Instance.currentSelectionWorldRotation : shape.transform.rotation * Quaternion.LookRotation(ShapeManager.Instance.selectionControlsForwardNormalised, ShapeManager.Instance.selectionControlsUpNormalised);

                    // This replaces the scale set at the top of the method: these controls use
                    // 0.15 times the control scaler instead of the cached initial scale.
                    InSceneUIDictionary[dimensionUIType].transform.localScale = ShapeManager.Instance.currentControlScaler * Vector3.one * 0.15f;

                    // The concrete type of the entry decides which arrow refresh runs.
                    if (InSceneUIDictionary[dimensionUIType] is StepMoveUI)
                    {
                        StepMoveUI stepMove = InSceneUIDictionary[dimensionUIType] as StepMoveUI;
                        stepMove.UpdateArrowPosition();
                        stepMove.UpdateArrowColor();
                    }
                    else if (InSceneUIDictionary[dimensionUIType] is ScaleArrowUI)
                    {
                        ScaleArrowUI scaleArrowUI = InSceneUIDictionary[dimensionUIType] as ScaleArrowUI;
                        scaleArrowUI.UpdateArrowPosition();
                        scaleArrowUI.UpdateArrowColor();
                    }

                    break;
            }
        }

        /// <summary>
        /// Defaults used until UpdateAxisColors first runs.
        /// </summary>
        Color _cachedHorizontalColor = Color.red;
        Color _cachedVerticalColor = Color.blue;
        /// <summary>
        /// Picks a colour for the horizontal and vertical selection axes by their first nonzero
        /// component, in x, y, z order: a right axis of (0, 1, 0) gives lime, and (0, 0, -1) gives
        /// the blue guide colour. Any axis with a nonzero x counts as x.
        /// </summary>
        public void UpdateAxisColors()
        {
            Color xColor = Colours.Instance.warmRed;
            Color yColor = Colours.Instance.lime;
            Color zColor = Colours.Instance.brightBlueGuides;

            _cachedHorizontalColor = ShapeManager.Instance.selectionControlsRightNormalised.x != 0 ? xColor : ShapeManager.Instance.selectionControlsRightNormalised.y != 0 ? yColor : zColor;
            _cachedVerticalColor = ShapeManager.Instance.selectionControlsUpNormalised.x != 0 ? xColor : ShapeManager.Instance.selectionControlsUpNormalised.y != 0 ? yColor : zColor;
        }

        /// <summary>
        /// Maps the three dimension label names to their types; any other name, including
        /// PreciseMoveUI, gives None, which SetShapeDimension converts from inches like a length.
        /// </summary>
        public InSceneUIType GetDimensionUITypeByName(string name)
        {
            switch (name)
            {
                case "WidthDimensionLabel":
                    return InSceneUIType.Width;

                case "HeightDimensionLabel":
                    return InSceneUIType.Height;

                case "RotateDimensionLabel":
                    return InSceneUIType.Rotate;

                default:
                    return InSceneUIType.None;
            }
        }
        #endregion
    }
}
