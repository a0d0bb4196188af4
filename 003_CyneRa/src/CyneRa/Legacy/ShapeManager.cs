/*
 * Holds the shape editor's shared state and acts as its singleton, reached through the static
 * Instance. It keeps manipulation modes, the current shape action, the selection, loading
 * indicators, palette colours and particle settings. Awake sets Instance and the starting mode,
 * then restores palette colours from PlayerPrefs. Start trims particle effects on low-memory
 * devices. Static members such as LastUndoState read Instance without a null check, so they depend
 * on Awake having run in a scene that doesn't return early. Palette colours travel from
 * PlayerPrefs onto the button materials, and SaveLocalColour writes the current one back.
 */
using System;
using Vectrosity;
using CyneRa.PlanetCollabScene.PlanetCameraSystem;
using System.Collections.Generic;
using DataModel;
using Custom.SerializableDictionary;
using UnityEngine.SceneManagement;
using DG.Tweening;
using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.UI;
using CyneRa.PrintCheck;
using UnityEngine.EventSystems;

namespace CyneRa.Legacy
{
    public partial class ShapeManager : MonoBehaviour
    {        
        public GameObject                   picaVoxelFramePrefab;
        public AnimationCurve               freeRotateSpeedCurveByScalar;
        public ShapeCanvas                  shapeCanvas;        
        public GameObject                   editorSkybox;                                               
        const float MinRadialScaleStartDistPx = 40f;                        
        public int							defaultShapeMatcap;                                
        public bool  showLogo;        
        public bool  logoPositionSet = false;                                
        public AnimationCurve               dpiControlMultiplier;        
        public ParticleSystem               explodeParticle;                                                                                        
        public GameObject[]                 particlesToRemoveOnMobile;        
        public ParticleSystem               smokeBulkParticle;                                
        public bool                         colorWasSetSinceSelection = false;        
        /// <summary>
        /// Assigned only in Awake, and only after the early scene check passes. Callers such as
        /// LastUndoState and SaveLocalColour dereference it directly, so it must be set before they
        /// run.
        /// </summary>
        public static ShapeManager          Instance;
        
        /// <summary>
        /// Backing field for CurrentTime. LockShapes passes it to SaveChanges along with the locked
        /// design.
        /// </summary>
        public float                        currentTime                      = 0.0f;
        public LoadingIndicator             loadingIndicator;
        public LoadingIndicator             loadingIndicatorNonEditing;                                          
        public Transform                    canvas;
        public Transform                    boardOverlays;        
        public UIToggle                     trucksCheckbox;
        public UIButtonSelectable           button3DView;
        public Material                     snapTargetMaterial;
        public Material                     silhouettedDiffuseMaterial;
        [HideInInspector] public bool		isEditorEnabled                  = false;
        public Transform					currentSelectionTransform;
        public Vector3						scalePreviousRight               = new Vector3();
        public Vector3						scalePreviousRightTop;
        float                               _radialScaleStartDist			 = 0f;
        Vector3                             _radialScaleStartSize			 = Vector3.one;

        /// <summary>
        /// The GameObject of the current selection. GetSelectedShape reads its ViewShape, and null
        /// here means no shape is selected.
        /// </summary>
        GameObject							currentLayer;
        
        public UILabel						labelLayerCount;
        public GameObject					layersButton2;
        public GameObject					layersGrid;
        public UIScrollView							layersDraggablePanel;                        
        [HideInInspector] public bool		isMultiSelect; // touching two Shapes' areas at the same time        
        public GameObject					scrollViewShapes3DPanel;                
        public UIButtonSelectable undoButton;
        public UIButtonSelectable redoButton;        
        public bool							newDrawnShape                    = false;                
        public UIButtonSelectable           groupButton;
        public UIButtonSelectable           ungroupButton;                
        public ColorPicker					shaperCustomColorPicker;                        
        [HideInInspector] public bool       isTextSelected                   = false;
        [HideInInspector] public GameObject selectedText;
        [HideInInspector] public bool       hideShapeControls                = false;
        public ShapeUIPrefabs               shapeUIPrefabs;      
        public Material                     selectionLineMaterial;
        public Material                     subtractionLineMaterial;
        public float                        selectionLineWidth;
        public float                        sizeGuideLineWidth;
        public GameObject                   panelManipulationControl;        
        public ParticleSystem				groundParticle;
        public ParticleSystem				boltParticle;

        /// <summary>
        /// The mode getter returns this field, but the mode setter never writes it directly. The
        /// setter only changes the _modes collection and calls EvaluateMode, so this value holds
        /// whatever that evaluation leaves.
        /// </summary>
        EnuManipulationMode                 _mode;                        
        public CachedShapeUIs cachedShapeUIs;
        public GameObject _menuItemParent;
        public GameObject _menuBooleanItemParent;
        public GameObject[] _attachmentPoints;
        public bool _menuShowing = false;

        float							    _horizontalDelta;
        float							    _verticalDelta;
        public Transform					cachedOriginMatrix;
        UISprite scaleSprite;                
        public bool							_menuBooleanShowing		     = false;
        DrawLine                            _3DLineEndX;
        DrawLine                            _3DLineEndY;
        DrawLine                            _3DlinesPreviousX;
        DrawLine                            _3DlinesPreviousY;
        DrawLine                            _3DLineStartX;
        DrawLine                            _3DLineStartY;
        DrawLine                            _3DlinePosX;
        DrawLine                            _3DlinePosY;
        DrawLine                            _3DlinePosZ;                         
        Vector3                             _cachedMinDistX;
        Vector3                             _cachedMinDistY;
        GameObject                          _cachedGroupKing;                        
        float                               _moveLabelThreshold_X;
        float                               _moveLabelThreshold_Y;   
        public Color                        platformColor;
        public Color                        platformColorDiffuse;
        public Color                        platformColorDiffuseFastest;
        public Color[]                      platformColorsWindows;
        [HideInInspector] public bool		needsASnapshot                   = false;
        public bool							viewRotatedSinceSave             = false;
        public bool							bWaitingToGoToEditor             = false;
        [HideInInspector] public long		lastChangeSaveTime               = 0;
		public GameObject ButtonMaximise;
		ShapeActionType _currentShapeAction;
        /// <summary>
        /// Updated only inside the currentShapeAction setter. It keeps the last non-camera action,
        /// so a camera orbit, pan or zoom that follows an edit doesn't overwrite what is shown.
        /// </summary>
        ShapeActionType                     _lastShapeActionForDisplay;
        [HideInInspector] public ActionType actionType                       = ActionType.NA;
        public bool							anyActionMade                    = false;
        public bool							uiActionMade	                 = false;
        Vector3                             shapesNormalizedPivot            = new Vector3();
        Vector3                             selectionActionPivot             = new Vector3();
        public Vector3                      selectionTopLeftNormalised       = new Vector3();
        public Vector3                      selectionControlsUpNormalised    = new Vector3();
        public Vector3                      selectionControlsRightNormalised = new Vector3();
        public Vector3                      selectionControlsForwardNormalised = new Vector3();
        public ResizeSwap                   resizeSwap;
        public MenuControl                  menuControl;
        public const float DEFAULT_ZOOM_FACTOR = 4f;        
        public UIButtonSelectable			buttonZoomIn;
        public UIButtonSelectable			buttonZoomNormal;
        public UIButtonSelectable           button3DZoomIn;
        public UIButtonSelectable           button3DZoomNormal;
		public Material						materialMaker3DObject;
		public Material						materialNote;        
        public Material						wireframeMaterialMaker3DObject;        
        public Material						wireframeMaterialInGroup;
        public Material						wireframeMaterialNotInGroup;
        public Material			            wireframeInsideObject;
        public Material			            wireframeInsideBlocker;                
        public Color						colorMaker3DObject;
		public GameObject					Maker3DTextGO;
		public GameObject					Maker3DInput;
        
        public GameObject					scrollViewStickerSheet;
        public GameObject					scrollViewGalleryStickerSheet;        
        bool isLoading;
        public bool							editColourVisible                = false;        
        public bool							shaperTutorialActive             = false;        

        public GameObject					rotationHandlePrefab;
        public GameObject					cachedRotationHAndlerGO;
        RotationHandler						_cachedRotationHandler;                                 

        public Action<List<GameObject>> OnSelectedShapesChanged; // To Update Appliers states in Editor Module
        public Action<List<GameObject>> OnShapesToBeDeleted;  // To apply or remove appliers that are attached to shapes
        public Action OnShapeDeleteComplete; // To cache shapes and not allow them to be selected back when undoing a shape delete;        
        public GameObject                   saveIcon;
		public GameObject					messagePanel;
		public UILabel						messageLabel;
		public UISprite						messageSprite;              
        
        public bool                         shouldStackOnOtherShapes;

        bool                                _usedScale;
        bool                                _usedShear;
        bool                                _usedRotate;
        bool                                _usedExtrude;
        bool                                _usedRaise;
        bool                                _usedFlip;
        bool                                _usedSnap;
        
        public float sessionTimeInEditor;

        public bool                         groupingActive                   = false;
        public ModifierType                 booleanMode                      = ModifierType.None;
        
        ViewShape _lastSelectedShape;
        
        public static UploadProgressBar     progressBar;
        Vector3							    _initialDisplacementScale;
        bool							    _isGlobalSelect;
        public bool						    isSnappingForAnnotation          = false;
        bool                                _allSelectedShapesAreAnnotations = false;
        public UGUIPanel						tempHiddenPanel;
        DesignDisplay _importDesignDisplay;
        public bool designDisplaySelected;
        
        bool _designDisplayLoading = false;        

        public const float                                 shakeMagnitude = 2f;                

        float                               _timeOfLastTick;
        float                               _lastTickValue1;
        float                               _lastTickValue2;
        DrawLine                            _circleLine;
        DrawLine                            _sectorEdgeLine;
        const int                           CIRCLE_POINT_SIZE = 720;        
        SnappingToolController              _snappingToolController;
        RaycastHit                          _cachedShapeRaycastHit;
        /// <summary>
        /// Both this property and the public currentTime field read and write the same storage, so
        /// a write through either one is seen by both.
        /// </summary>
        public       float                  CurrentTime { get => currentTime; set => currentTime = value; }

        /// <summary>
        /// Returns the ViewShape on currentLayer, or null when nothing is selected. It can also be
        /// null when the selected object carries no ViewShape.
        /// </summary>
        public ViewShape GetSelectedShape()
        {
            if (currentLayer != null)
            {
                return currentLayer.GetComponent<ViewShape>();
            }

            return null;
        }        

        /// <summary>
        /// Assigning a value toggles it rather than setting it. If _modes already contains the
        /// value it is removed, otherwise it is added, and EvaluateMode then runs. For example,
        /// assigning RovingControls while it is present removes it, and assigning it again adds it
        /// back. Reading mode right after an assignment may therefore not return the assigned
        /// value.
        /// </summary>
        public EnuManipulationMode mode
        {
            get => _mode;
            set
            {
                if (_modes.Contains(value))
                {
                    _modes.Remove(value);
                } else
                {
                    _modes.Add(value);
                }                                
                EvaluateMode();
            }        
        }

        public float CachedRotationDelta { get; set; }

        public float CachedStartRotationAngle { get; private set; }

        public bool StartAngleLock { get; set; }
        /// <summary>
        /// The setter looks at the outgoing value before replacing it. Only an outgoing action
        /// other than CameraOrbit, CameraPan, CameraZoom or NA is copied into
        /// _lastShapeActionForDisplay. Example sequence Scale, CameraOrbit, Rotate: setting
        /// CameraOrbit stores Scale. Setting Rotate skips the outgoing CameraOrbit, so Scale stays
        /// stored.
        /// </summary>
        public ShapeActionType currentShapeAction
        {
            get => _currentShapeAction;
            set
            {
                if (_currentShapeAction != ShapeActionType.CameraOrbit &&
                    _currentShapeAction != ShapeActionType.CameraPan &&
                    _currentShapeAction != ShapeActionType.CameraZoom &&
                    _currentShapeAction != ShapeActionType.NA)
                {
                    _lastShapeActionForDisplay = _currentShapeAction;
                }
                
                _currentShapeAction = value;
            }
        }
        
        /// <summary>
        /// Returns false when no menuControl is assigned, instead of throwing.
        /// </summary>
        public bool MenuOpen => menuControl != null && menuControl.open;

        /// <summary>
        /// Creates the handler lazily. The prefab is instantiated only when no handler GameObject
        /// exists yet, and the component is then cached. Unity's null check treats destroyed
        /// objects as null, so a destroyed handler is rebuilt on the next read.
        /// </summary>
        public RotationHandler CachedRotationHandler
        {
            get
            {
                if (_cachedRotationHandler == null)
                {
                    if (cachedRotationHAndlerGO == null)
                    {
                        cachedRotationHAndlerGO = GameObject.Instantiate(rotationHandlePrefab);
                    }
                    _cachedRotationHandler = cachedRotationHAndlerGO.GetComponent<RotationHandler>();
                }
                return _cachedRotationHandler;
            }
        }

        public bool IsRotationHandlesOn { get; set; }
        public bool IsPreciseMoveUIOn { get; set; } 
        public bool IsPreciseScaleUIOn { get; set; } 
        public static event OnDesignLoadStartedEvent OnDesignLoadStarted;

        public bool IsFadingManipulationUI { get; set; }

        /// <summary>
        /// True when the selection is global or a design display is selected; either one is enough.
        /// </summary>
        public bool IsGlobalPosition => _isGlobalSelect || designDisplaySelected;

        public float CachedOriginScaleValue { get; set; }


        /// <summary>
        /// Runs before Start. It wires the canvas first, so shapeCanvas has its canvas even when
        /// the method returns early below.
        /// </summary>
        void Awake()
        {
            shapeCanvas.canvas = canvas;

            // With no splash reference manager in the Maker3DStart or Maker3DEditor scenes, the
            // method returns early. Instance then stays unset, no starting mode is added and the
            // palette isn't loaded.
            if (ReferenceManagerSplash.Instance == null)
            {
                if (SceneManager.GetActiveScene().name == "Maker3DStart" || SceneManager.GetActiveScene().name == "Maker3DEditor")
                    return;
            }

            Instance = this;            
            // Added straight to _modes instead of through the mode setter, so EvaluateMode isn't
            // triggered during Awake.
            _modes.Add(EnuManipulationMode.RovingControls);
            
            shaperCustomColorPicker = ReferenceManagerStart.Instance.colorPicker;
            // Needs ReferenceManagerStart.Instance and DesignManager.Instance to exist already,
            // because loading dereferences both.
            LoadLocalColourPalette();      
        }

        /// <summary>
        /// Returns the newest undo state, which is the last list entry. Returns null when the list
        /// is null or empty. Instance must already be set.
        /// </summary>
        public static DesignEditorState LastUndoState
        {
            get
            {
                if (Instance.shapeCanvas.undoStates == null || Instance.shapeCanvas.undoStates.Count <= 0) return null;
                return Instance.shapeCanvas.undoStates[Instance.shapeCanvas.undoStates.Count - 1];
            }
        }

        /// <summary>
        /// Both Shaper and NotSet map to "Shaper", and Voxel maps to "Blocker". Any other design
        /// type falls back to its enum name.
        /// </summary>
        public string GetFriendlyModuleName(EnuDesignType designType)
        {
            if (designType == EnuDesignType.Shaper || designType == EnuDesignType.NotSet)
            {
                return "Shaper";
            }
            if (designType == EnuDesignType.Voxel)
            {
                return "Blocker";
            }
            return designType.ToString();
        }
        
        /// <summary>
        /// Marks every shape in the design as locked, then saves once with the current time. An
        /// empty shapeList still triggers the save.
        /// </summary>
        public void LockShapes(DesignInfo designInfo)
        {
            foreach (DataModelShape dataModelShape in designInfo.shapeList)
            {
                dataModelShape.modelBase.isLocked = true;
            }

            HandleSocialEvents.Instance.SaveChanges(designInfo, false, CurrentTime, false, false);
        }        
        /// <summary>
        /// Restores each palette button from PlayerPrefs keys built from the button's name. A
        /// button is touched only when its ShaperColour_ key exists. Metallic, smoothness, normal
        /// strength and matcap then fall back to the defaults when their own keys are missing.
        /// Buttons with the same name share stored values, and renaming a button loses its saved
        /// colour.
        /// </summary>
        void LoadLocalColourPalette()
        {
            for (int i = 0; i < ReferenceManagerStart.Instance.paletteButtons.Length; i++)
            {
                string label = ReferenceManagerStart.Instance.paletteButtons[i].name;

                if (PlayerPrefs.HasKey("ShaperColour_" + label))
                {
                    int cCol = PlayerPrefs.GetInt("ShaperColour_" + label);
                    ReferenceManagerStart.Instance.paletteButtons[i].metallic =
                        PlayerPrefs.GetFloat("ShaperMetallic_" + label, defaultShapeMetallic);
                    ReferenceManagerStart.Instance.paletteButtons[i].smoothness =
                        PlayerPrefs.GetFloat("ShaperSmoothness_" + label, defaultShapeSmoothness);
                    ReferenceManagerStart.Instance.paletteButtons[i].normalStrength =
                        PlayerPrefs.GetFloat("ShaperNormalStrength_" + label, defaultShapeNormalStrength);
                    ReferenceManagerStart.Instance.paletteButtons[i].matcap =
                        PlayerPrefs.GetInt("ShaperMatcap_" + label, defaultShapeMatcap);
                    // Renderer.material gives this renderer its own material instance, so the
                    // changes below affect only this button.
                    Material mat = ReferenceManagerStart.Instance.paletteButtons[i].gameObject.GetComponent<Renderer>().material;
                    mat.color = ColorPicker.IntToColor(cCol);
                    mat.SetFloat("_Metallic", ReferenceManagerStart.Instance.paletteButtons[i].metallic);
                    mat.SetFloat("_Glossiness", ReferenceManagerStart.Instance.paletteButtons[i].smoothness);
                    mat.SetFloat("_BumpScale", ReferenceManagerStart.Instance.paletteButtons[i].normalStrength);
                    DesignManager.Instance.customColour.SetMaterialMatcap(mat, ReferenceManagerStart.Instance.paletteButtons[i].matcap);
                }
            }
        }

        /// <summary>
        /// Shaper-type editors get each button's stored matcap. Every other design type gets matcap
        /// 0 on all buttons.
        /// </summary>
        public void SetMatcapOnPaletteButtons(EnuDesignType designType)
        {
            for (int i = 0; i < ReferenceManagerStart.Instance.paletteButtons.Length; i++)
            {
                Material mat = ReferenceManagerStart.Instance.paletteButtons[i].gameObject.GetComponent<Renderer>().material;
                DesignManager.Instance.customColour.SetMaterialMatcap(mat, DesignInfo.IsShaperEditor(designType) ? ReferenceManagerStart.Instance.paletteButtons[i].matcap : 0);
            }
        }

        /// <summary>
        /// Stores only the colour, as an int, and the matcap of the current palette button under
        /// its name. Metallic, smoothness and normal strength keys are not written here, so
        /// LoadLocalColourPalette reads those from defaults or from earlier saves.
        /// </summary>
        public void SaveLocalColour()
        {            
            string label = ReferenceManagerStart.Instance.currentColor.name;            
            PlayerPrefs.SetInt("ShaperColour_" + label, ColorPicker.ColorToInt(ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color));
            PlayerPrefs.SetInt("ShaperMatcap_" + label, ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>().matcap);
            // In the voxel editor the saved colour is also passed to the terrain modifier, so the
            // active block colour follows the palette.
            if (Instance.GetDesign().designType == EnuDesignType.Voxel)
            {
                World.Instance.modifyTerrain.SelectColour(ReferenceManagerStart.Instance.currentColor, true);
            }
        }

        /// <summary>
        /// Sets the picker's active colour first, then points at it and refreshes the cursor.
        /// Pointing and refreshing use that active colour.
        /// </summary>
        public void UpdateColourPicker(Color col)
        {
            shaperCustomColorPicker.activeColor = col;
            shaperCustomColorPicker.PointAtActiveColor();
            shaperCustomColorPicker.RefreshCursor();
        }        
        
        /// <summary>
        /// Sets the global shape scaling factor to 20 once at startup, before the device check.
        /// </summary>
        void Start()
        {
            globalShapeScalingFactor = 20;

            if (PerfManager.Instance.IsLowMemoryDevice())    // usually running out of particle budget
            {
                foreach (GameObject particle in particlesToRemoveOnMobile)
                {
                    Destroy(particle.gameObject);                    
                }                
                // On low-memory devices this replaces burst slot 0 of the smoke and explosion
                // systems with a smaller burst. Only the first burst entry changes.
                smokeBulkParticle.emission.SetBurst(0, new ParticleSystem.Burst(0, 20, 1, 0.01f));
                explodeParticle.emission.SetBurst(0, new ParticleSystem.Burst(0, 20, 1, 0.01f));
            }
        }

        public static void SetVectorLineCamera(Camera cam, bool destroy)
        {
            // With destroy set, the camera VectorLine used before this call is destroyed once the
            // new one is stored.
            Camera oldCam = VectorLine.GetCamera();
            VectorLine.SetCamera(cam);
            // The check that the old camera differs from the new one keeps the call from
            // destroying the camera it just installed. Passing the current camera again is
            // therefore harmless.
            if (destroy && oldCam != null && oldCam != cam)
            {
                Destroy(oldCam.gameObject);
            }
        }        

        /// <summary>
        /// The field is cleared after DeleteMe so that ShowLoadingIndicator creates a fresh
        /// indicator next time instead of reusing the deleted one.
        /// </summary>
        public void HideLoadingIndicator()
        {
            if (loadingIndicator)
            {
                loadingIndicator.DeleteMe();
                loadingIndicator = null;
            }
        }

        /// <summary>
        /// Creates an indicator only when none exists and the camera fader isn't loading. While the
        /// fader is loading and no indicator exists, nothing is shown.
        /// </summary>
        public void ShowLoadingIndicator(bool blackWithNoSpinner = false)
        {
            if (!loadingIndicator && !CameraFader.Instance.LoadingNow)
            {
                loadingIndicator = PopupManager.CreateLoadingIndicator(ReferenceManagerSplash.Instance.popupsCamera.gameObject, true).GetComponent<LoadingIndicator>();
                // The indicator is sized to a virtual height of 768, with width kept in screen
                // proportion. The integer product and division happen before the float cast. For
                // example, 1920×1080 gives 1920*768/1080, which is 1365 rather than 1365.33.
                loadingIndicator.SetSize(new Vector3((float) (Screen.width * 768 / Screen.height), 768, 1));
            }

            // The black, spinner-free look is also applied to an indicator that already existed.
            // It tints the background overlay black while keeping its alpha, and removes the
            // spinner child by name.
            if (blackWithNoSpinner && loadingIndicator)
            {
                UISprite bgSprite = loadingIndicator.transform.Find("Background (Overlay)").GetComponent<UISprite>();
                bgSprite.color = new Color(0f, 0f, 0f, bgSprite.color.a);
                Destroy(loadingIndicator.transform.Find("Sprite(LoadingIndicator)").gameObject);
            }
        }

        /// <summary>
        /// Works like HideLoadingIndicator but on the separate non-editing indicator, so the two
        /// can be shown and hidden on their own.
        /// </summary>
        public void HideNonEditingLoadingIndicator()
        {
            if (loadingIndicatorNonEditing)
            {
                loadingIndicatorNonEditing.DeleteMe();
                loadingIndicatorNonEditing = null;
            }
        }

        /// <summary>
        /// Unlike ShowLoadingIndicator, this doesn't check whether the camera fader is loading. It
        /// uses the same 768-high sizing with integer division.
        /// </summary>
        public void ShowNonEditingLoadingIndicator(bool blackWithNoSpinner = false)
        {
            if (!loadingIndicatorNonEditing)
            {
                loadingIndicatorNonEditing = PopupManager.CreateLoadingIndicator(ReferenceManagerSplash.Instance.popupsCamera.gameObject, true).GetComponent<LoadingIndicator>();
                loadingIndicatorNonEditing.SetSize(new Vector3((float)(Screen.width * 768 / Screen.height), 768, 1));
            }
        }
        
        /// <summary>
        /// Looks the shape up on the shape canvas by id. Whatever the canvas returns, including
        /// null, is passed straight back.
        /// </summary>
        public GameObject GetShapeById(int shapeId)
        {
            return shapeCanvas.GetExistingShapeFromCanvasById(shapeId);
        }

        /// <summary>
        /// Unity's implicit bool check skips missing or destroyed cached UIs. When one exists, only
        /// its Collider is toggled, so it stays visible but stops or starts taking hits.
        /// </summary>
        public void SetShapeUITypeEnabled(ShapeUIType shapeUIType, bool enabled)
        {
            if (cachedShapeUIs[shapeUIType])
            {
                cachedShapeUIs[shapeUIType].GetComponent<Collider>().enabled = enabled;
            }
        }
        
        /// <summary>
        /// A running print check is cancelled first so that it doesn't carry on against shapes that
        /// are about to become boolean operands. Each call enters boolean mode; nothing here
        /// switches it back off.
        /// </summary>
        public void ToggleMenuBoolean()
        {
            if(PrintCheckFSM.IsPrintCheckInProgress)
                PrintCheckFSM.Instance.CancelPrintCheck();
            EnterBooleanMode();
        }

        /// <summary>
        /// Switches to subtract-highest-solid boolean mode and flags that an action was made. It
        /// then rebuilds CachedBooleanSelectedShapeIDs from the current selection.
        /// </summary>
        public void EnterBooleanMode()
        {
            SetBoolean(ModifierType.SubtractHighestSolid);
            anyActionMade = true;

            // The list is cleared first so that ids from an earlier boolean session don't mix with
            // the current selection.
            CachedBooleanSelectedShapeIDs.Clear();
            for (int i = 0; i < selectedShapes.Count; i++)
            {
                // Null entries in selectedShapes, such as destroyed objects, are skipped. For
                // example, a selection of [A, null, B] caches only the ids of A and B.
                if (selectedShapes[i] != null)
                {
                    ViewShape viewShape = selectedShapes[i].GetComponent<ViewShape>();

                    // Each non-null selected object must carry a ViewShape with its data model,
                    // because the shape id is read without a null check.
                    CachedBooleanSelectedShapeIDs.Add(viewShape.dataModelShape.modelBase.shapeID);
                }
            }
        }
    }
}
