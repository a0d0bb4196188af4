using System;
using System.Collections;
using System.Collections.Generic;
using Custom.Observables;
using Doozy.Engine;
using CyneRa.Legacy;
using SmartLocalization;
using UnityEngine;
using Custom.Tool;
using CyneRa.Common.CameraEffect;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.Data;
using Sketch.Tool;
using Sketch.UI;
using Sketch.UI.ContextWheel;
using Sketch.UI.Core;
using UnityEngine.Splines;
using Vector3 = UnityEngine.Vector3;

namespace Sketch.Core
{
    /// <summary>
    /// Each member has a fixed numeric value, and every suffix helper below falls back to
    /// millimetres for a value it does not name.
    /// </summary>
    public enum MeasurementUnit
    {
        Millimeter = 0,
        Centimeter = 1,
        Inch = 2
    }

    public class DrawingManager : MonoBehaviour
    {
        /// <summary>
        /// Backing field for CurrentMeasurementUnit. Because it is static it outlives any instance,
        /// and it stays at millimetres until EnableSketchModuleAsync replaces it with the
        /// user-settings default.
        /// </summary>
        private static MeasurementUnit _currentMeasurementUnit = MeasurementUnit.Millimeter;
        /// <summary>
        /// Raised only by the CurrentMeasurementUnit setter, and only when the new value differs
        /// from the stored one.
        /// </summary>
        public static event Action<MeasurementUnit> OnMeasurementUnitChanged;
        /// <summary>
        /// The first instance to run Awake claims this. Any later instance removes its own
        /// component and leaves this reference alone.
        /// </summary>
        public static DrawingManager Instance = null;
        /// <summary>
        /// A public delegate field rather than an event. SwitchSceneObjectsVisibility invokes it
        /// last, after the mode is stored, the edges are updated and the toast is shown.
        /// </summary>
        public static Action<SceneObjectDisplayMode> OnSceneObjectDisplayModeChange;

        /// <summary>
        /// When ticked, EnableSketchModuleAsync opens every design in preview mode, including new
        /// designs and designs by the current user.
        /// </summary>
        [Header("Settings")]
        [SerializeField]
        private bool _forcePreviewMode;

        /// <summary>
        /// Null means the 3D stereo view. Only SetCurrentSketchSurface assigns it, and it records
        /// the old value in PreviousSketchSurface at the same time.
        /// </summary>
        public static SketchOnSurface CurrentSketchSurface { get; private set; } = null;
        public static SketchOnSurface PreviousSketchSurface { get; private set; } = null;
        /// <summary>
        /// Keyed by SurfaceData.UniqueId. Start adds the default planes, CreateAndLoadSketchSurface
        /// adds new surfaces, RemoveSketchSurface removes single entries, and the live instance's
        /// OnDestroy clears the whole registry.
        /// </summary>
        public static Dictionary<string, SketchOnSurface> LoadedSurfaces { get; private set; } = new();

        /// <summary>
        /// Checks the selection for a solid first, so when a solid and a polygon are both selected
        /// the solid's parent shape is returned. It returns null when neither is selected.
        /// </summary>
        public static PolytopeShape SelectedShape
        {
            get
            {
                // Dereferences SketchInteractableSelection.Instance without a null check, so
                // reading this property needs that selection singleton to exist.
                if (SketchInteractableSelection.Instance.TryGetFirstOfType(out SketchSolidInteractable solidShape))
                {
                    return solidShape.parentSolidShape;
                }

                if (SketchInteractableSelection.Instance.TryGetFirstOfType(out SketchPolygonInteractable polyShape))
                {
                    return polyShape.parentPolygon;
                }

                return null;
            }
        }

        public static Vector3 LastCamPosition { get; set; }
        public static Quaternion LastCamRotation { get; set; }
        public static TangentMode SketchTangentMode { get; set; }
        public static int SplineResolution { get; set; } = 64;
        public static int NodeResolution { get; set; } = 16;
        public static int VertexesPerEdge { get; set; } = 5;

        public static MeasurementUnit CurrentMeasurementUnit
        {
            get
            {
                return _currentMeasurementUnit;
            }

            set
            {
                // The early return keeps listeners from firing on a no-op assignment, for example
                // setting Millimeter while Millimeter is already current.
                if (_currentMeasurementUnit == value)
                {
                    return;
                }

                _currentMeasurementUnit = value;

                OnMeasurementUnitChanged?.Invoke(_currentMeasurementUnit);
            }
        }

        public static MeasurementUnit GetDefaultMeasurementUnitFromUserSettings()
        {
            // Returns Inch only when the DimensionsManager exists and reports imperial use, and
            // Millimeter in every other case. Centimeter is never chosen here.
            return DimensionsManager.Instance != null && DimensionsManager.Instance.UsingImperialSystem
                ? MeasurementUnit.Inch
                : MeasurementUnit.Millimeter;
        }

        /// <summary>
        /// Uses the current unit, so the returned string changes as soon as CurrentMeasurementUnit
        /// changes.
        /// </summary>
        public static string GetUnitSuffix()
        {
            return GetUnitSuffix(CurrentMeasurementUnit);
        }

        public static string GetUnitSuffix(MeasurementUnit unit)
        {
            switch (unit)
            {
                case MeasurementUnit.Centimeter:
                    return "cm";
                case MeasurementUnit.Inch:
                    return "in";
                case MeasurementUnit.Millimeter:
                default:
                    return "mm";
            }
        }

        /// <summary>
        /// Takes no unit argument and always follows the current unit, for example "cm^2" while
        /// Centimeter is set.
        /// </summary>
        public static string GetUnitSuffixSq()
        {
            switch (CurrentMeasurementUnit)
            {
                case MeasurementUnit.Centimeter:
                    return "cm^2";
                case MeasurementUnit.Inch:
                    return "in^2";
                case MeasurementUnit.Millimeter:
                default:
                    return "mm^2";
            }
        }

        /// <summary>
        /// Same mapping as the squared suffix, with ^3 appended, for volume labels.
        /// </summary>
        public static string GetUnitSuffixCubed()
        {
            switch (CurrentMeasurementUnit)
            {
                case MeasurementUnit.Centimeter:
                    return "cm^3";
                case MeasurementUnit.Inch:
                    return "in^3";
                case MeasurementUnit.Millimeter:
                default:
                    return "mm^3";
            }
        }

        /// <summary>
        /// Wraps the plain suffix in &lt;sub&gt; tags for labels that render rich text.
        /// </summary>
        public static string GetUnitSuffixRichText()
        {
            switch (CurrentMeasurementUnit)
            {
                case MeasurementUnit.Centimeter:
                    return "<sub>cm</sub>";
                case MeasurementUnit.Inch:
                    return "<sub>in</sub>";
                case MeasurementUnit.Millimeter:
                default:
                    return "<sub>mm</sub>";
            }
        }

        /// <summary>
        /// Cleared to empty by every ConfigureSketchModular call and refilled from the active
        /// challenge's description only on a challenge-path entry. The URL below is not cleared, so
        /// it keeps its last value until the next challenge entry.
        /// </summary>
        public static string SketchModularEntryMessage { get; private set; }
        public static string SketchModularEntryURL { get; private set; }

        /// <summary>
        /// Becomes true at the start of EnableSketchModuleAsync and false at the start of
        /// DisableSketchModuleAsync. ToggleSketchModular uses it to ignore repeated requests, and
        /// Update counts editing time only while it is true.
        /// </summary>
        public static bool IsAdvanceModuleActive { get; private set; } = false;
        /// <summary>
        /// Decided on each enable. While it is true, autosave is not registered and
        /// ToggleSketchModular exits without saving.
        /// </summary>
        public static bool IsInPreviewMode { get; private set; } = false;
        /// <summary>
        /// Constant true, so the hardware clause in the preview-mode test never forces preview.
        /// </summary>
        public static bool IsHardwareCompatibleToUseAdvanceModular => true;

        /// <summary>
        /// Reads through SketchStateHandler, which dereferences Instance.
        /// </summary>
        public static SketchStateType CurrentSketchState => SketchStateHandler.CurrentStateType;
        public static SketchToolModeType SketchToolMode { get; private set; } = SketchToolModeType.None;
        public static SketchModularEntryType SketchModularEntryType { get; private set; } = SketchModularEntryType.None;
        /// <summary>
        /// These accessors read the live instance's serialized fields, so calling one before Awake
        /// assigns Instance throws NullReferenceException.
        /// </summary>
        public static List<SketchOnSurface> DefaultPlaneSurfaces => Instance._defaultPlaneSurfaces;
        public static Transform ParentRoot => Instance._parentRoot;
        public static Transform SurfacesRoot => Instance._surfacesRoot;
        public static Transform SolidObjectsParentRoot => Instance._solidObjectsParentRoot;
        public static Transform PolygonShapesParentRoot => Instance._polygonShapesParentRoot;

        /// <summary>
        /// Reset to false by CancelSketch, FinishSketch and DisableSketchModuleAsync.
        /// </summary>
        public static bool SnapToGrid { get; set; } = false;
        /// <summary>
        /// Only SwitchSceneObjectsVisibility raises the change notification, so assigning this
        /// directly changes the mode without updating edges or notifying listeners.
        /// </summary>
        public static SceneObjectDisplayMode SceneObjectDisplayMode { get; set; } = SceneObjectDisplayMode.DefaultMode;

        public static SketchStateHandler SketchStateHandler => Instance._sketchStateHandler;
        public static SketchDesignDataHandler SketchDesignDataHandler => Instance._sketchDesignDataHandler;
        /// <summary>
        /// Returns null until Start creates the autosave handler, and again after the live
        /// instance's OnDestroy clears it.
        /// </summary>
        public static SketchAutoSaveHandler SketchAutoSaveHandler => Instance._sketchAutoSaveHandler;

        #region Members

        /// <summary>
        /// The state, data and snapshot handlers are assigned in the Inspector. The autosave
        /// handler is a plain object created in Start.
        /// </summary>
        [Header("Sub Handlers")]
        [SerializeField] private SketchStateHandler _sketchStateHandler;
        [SerializeField] private SketchDesignDataHandler _sketchDesignDataHandler;
        [SerializeField] private SketchSnapshotHandler _sketchSnapshotHandler;
        private SketchAutoSaveHandler _sketchAutoSaveHandler;

        /// <summary>
        /// Index 0 is the plane shown whenever no sketch surface is current. CancelSketch reads
        /// indices 0 to 2, so the list needs at least three entries.
        /// </summary>
        [Header("Components")]
        [SerializeField]
        private List<SketchOnSurface> _defaultPlaneSurfaces = new List<SketchOnSurface>();

        [SerializeField] private Transform _parentRoot;
        [SerializeField] private Transform _surfacesRoot;
        [SerializeField] private Transform _solidObjectsParentRoot;
        [SerializeField] private Transform _polygonShapesParentRoot;

        /// <summary>
        /// Holds the one pending delayed callback. A new DelayInitSystem call stops it, so the
        /// older callback never runs.
        /// </summary>
        private Coroutine _delaySystemInitCoroutine = null;
        #endregion

        #region MonoBehaviour

        /// <summary>
        /// A duplicate destroys only this component (Destroy(this)), not its GameObject. Its
        /// OnDestroy then returns early because Instance is another object.
        /// </summary>
        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(this);
                return;
            }

            Instance = this;
        }

        /// <summary>
        /// The state machine is started before the autosave handler exists and before the default
        /// planes are registered. The dimension managers start on the stereo camera because the
        /// session opens in the 3D view.
        /// </summary>
        private void Start()
        {
            _sketchStateHandler.InitSketchStateMachine();

            _sketchAutoSaveHandler = new SketchAutoSaveHandler();

            InitDefaultSurfaces();

            VisualDimensionsManager.Instance.SetCamera(SketchCameraManager.Instance.StereoCamera);
            GraphDimensionManager.Instance.Init(SketchCameraManager.Instance.StereoCamera);
        }

        private void Update()
        {
            // Time counts only while the module is active, a design is loaded, the design is not
            // in preview, and the last input was under ten seconds ago. An idle user therefore
            // stops adding time after ten seconds.
            if (IsAdvanceModuleActive && // is advance Module active
                _sketchDesignDataHandler != null && // valid sketch system
                SketchDesignDataHandler.LoadedDesign != null &&
                !IsInPreviewMode &&
                DesktopInputManager.Instance.TimeSinceLastAction < 10f)
            {
                var info = SketchDesignDataHandler.LoadedDesign;
                // Adds the frame's scaled delta, about 0.0167 s per frame at 60 fps, to the
                // design's running editing time.
                info.editingTime += Time.deltaTime;
                // "total" grows every counted frame. At most one of the 3D or 2D metrics is added
                // on top.
                AddToEditTimeMetric(info, "total");

                // Stereo states count as 3D. Any other state except None, Idle and DataInitState
                // counts as 2D, and those three states add only to "total".
                if (SketchStateHandler.IsStereoState(CurrentSketchState, true))
                {
                    AddToEditTimeMetric(info, "sketch_3d");
                }
                else if (CurrentSketchState != SketchStateType.None &&
                    CurrentSketchState != SketchStateType.Idle && CurrentSketchState != SketchStateType.DataInitState)
                {
                    AddToEditTimeMetric(info, "sketch_2d");
                }
            }
        }

        /// <summary>
        /// Creates the key at zero on first use and then adds the frame delta. A missing
        /// "sketch_2d" key, for example, becomes 0 and then about 0.0167 after one frame at 60 fps.
        /// </summary>
        private static void AddToEditTimeMetric(DesignInfo design, string metric)
        {
            if (!design.editTimeMetrics.ContainsKey(metric))
            {
                design.editTimeMetrics.Add(metric, 0.0f);
            }

            design.editTimeMetrics[metric] += Time.deltaTime;
        }

        /// <summary>
        /// This runs even on a duplicate destroyed in Awake, so only the live instance resets the
        /// shared state machine and clears the static LoadedSurfaces.
        /// </summary>
        private void OnDestroy()
        {
            if (Instance != this)
            {
                return;
            }

            // Only the live instance gets past the guard above. It resets the state machine first
            // and then removes the autosave schedule, so no save fires after teardown.
            _sketchStateHandler.DisposeAndResetStateMachine();

            if (_sketchAutoSaveHandler != null)
            {
                _sketchAutoSaveHandler.DeregisterAutoSavingSchedule();
                _sketchAutoSaveHandler = null;
            }

            LoadedSurfaces.Clear();
        }

        /// <summary>
        /// Surfaces without data are skipped. A second plane with the same UniqueId is not
        /// registered, because the tracking call refuses keys that already exist.
        /// </summary>
        private void InitDefaultSurfaces()
        {
            foreach (SketchOnSurface surface in _defaultPlaneSurfaces)
            {
                if (surface.SurfaceData != null)
                {
                    AddOrRemoveSurfaceTracking(surface.SurfaceData.UniqueId, surface, true);
                }
            }
        }

        /// <summary>
        /// Returns false when an add finds the key already present (the existing entry is kept) or
        /// a remove finds no key. Callers in this class ignore the return value.
        /// </summary>
        private bool AddOrRemoveSurfaceTracking(string surfacePlane, SketchOnSurface targetSurface,
            bool isAdd)
        {
            if (isAdd)
            {
                if (!LoadedSurfaces.ContainsKey(surfacePlane))
                {
                    LoadedSurfaces.Add(surfacePlane, targetSurface);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (LoadedSurfaces.ContainsKey(surfacePlane))
                {
                    LoadedSurfaces.Remove(surfacePlane);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only one delayed callback can be pending. Disabling during the enable delay, for
        /// example, cancels the enable's pending callback.
        /// </summary>
        private void DelayInitSystem(Action onComplete)
        {
            if (_delaySystemInitCoroutine != null)
            {
                StopCoroutine(_delaySystemInitCoroutine);
                _delaySystemInitCoroutine = null;
            }

            _delaySystemInitCoroutine = StartCoroutine(DelayInitSystemIEum(onComplete));
        }

        #endregion

        #region Enable/Disable Advance Modular System

        /// <summary>
        /// WaitForSeconds uses scaled time, so this one-second wait lasts longer when
        /// Time.timeScale is lowered.
        /// </summary>
        private IEnumerator DelayInitSystemIEum(Action onComplete)
        {
            yield return new WaitForSeconds(1f);

            onComplete?.Invoke();
        }

        /// <summary>
        /// The flags are cleared at once, so a second ToggleSketchModular(false) during the exit is
        /// ignored. The fade and loading popup start before any saving.
        /// </summary>
        private static void DisableSketchModuleAsync(bool allowSave, Action OnComplete = null)
        {
            IsAdvanceModuleActive = false;
            SketchTangentMode = TangentMode.Broken;
            SnapToGrid = false;

            GlobalCameraEffectManager.TriggerEffect(CameraEffectType.GenericFadeInOut, 2f, true, 0);
            PopupGenerator.ShowViewPopup("LoadingIconPopup");

            if (allowSave)
            {
                // Saving finishes through the snapshot callback, which reports whether content was
                // saved. That flag decides whether the active challenge is completed.
                TrySaveSketchDesignWithSnapshot(delegate(bool didSave) { DisablingSketchModuleAfterSaveAction(OnComplete, didSave); });
            }
            else
            {
                // The no-save branch removes the autosave schedule first, so no autosave can run
                // while the design is being discarded.
                SketchAutoSaveHandler.DeregisterAutoSavingSchedule();
                DesignInfo designInfoToSave = SketchDesignDataHandler.LoadedDesign;

                if (designInfoToSave != null)
                {
                    // A design that was never saved is marked deleted. If it appears in the owned
                    // designs, its metadata is saved and, when the user is logged in and online,
                    // the remote copy is deleted as well.
                    if (designInfoToSave.neverSaved)
                    {
                        designInfoToSave.isDeleted = true;

                        if (DesignManager.Instance.ownedDesigns.ContainsKey(designInfoToSave.globalUID))
                        {
                            designInfoToSave.SaveMetadata();

                            if (SocialManager.IsLoggedIn && SocialManager.IsConnectedToInternet)
                            {
                                SocialManager.Instance.DeleteLevel(designInfoToSave.globalUID,
                                    HandleSocialEvents.Instance.gameObject);
                            }
                        }
                    }
                    else if (designInfoToSave.isDataLoaded) // invalidates sketch current data for appending next time
                    {
                        // The save runs before invalidation, while the design state is still
                        // loaded.
                        SketchDesignDataHandler.SaveOriginalDataToLocalAndServer();
                        SketchDesignDataHandler.InvalidateLocalDesignState();
                    }
                }

                // Passes false, so exiting without saving never completes the active challenge.
                DisablingSketchModuleAfterSaveAction(OnComplete, false);
            }
        }

        /// <summary>
        /// The module flag and unit are set before loading starts, so Update and unit-based labels
        /// treat the session as active during loading.
        /// </summary>
        private static void EnableSketchModuleAsync(DesignInfo sketchDesignToLoad = null, Action OnComplete = null)
        {
            IsAdvanceModuleActive = true;
            CurrentMeasurementUnit = GetDefaultMeasurementUnitFromUserSettings();
            SketchTangentMode = TangentMode.Broken;

            // A null design means a new design is being created.
            bool showBeginnerGuide =
                sketchDesignToLoad == null; //only show sketch beginner guide when creating new design
            PopupGenerator.ShowViewPopup("LoadingIconPopup");

            // DataInitState holds during loading. Update leaves it out of the 2D metric, although
            // it still adds to "total" once a design is loaded.
            SketchStateHandler.ChangeState(SketchStateType.DataInitState);
            // A loaded design opens in preview when another user wrote it. For example, authorID
            // 42 with current user 7 gives preview, while a null design (a new one) gives edit
            // mode.
            IsInPreviewMode = sketchDesignToLoad != null &&
                              (sketchDesignToLoad.authorID != SocialManager.Instance.m_nUserID ||
                               IsHardwareCompatibleToUseAdvanceModular == false);

            if (Instance._forcePreviewMode)
            {
                IsInPreviewMode = true;
            }

            // Fast loading is always requested here. The preview flag is passed as well, and it
            // also decides whether autosave is registered.
            InitializeDesignLoadingProcess(sketchDesignToLoad, IsInPreviewMode, true,
                delegate(bool loadingResult)
                {
                    // The load result is acted on only after the one-second delay coroutine, and a
                    // later DelayInitSystem call can cancel it.
                    Instance.DelayInitSystem(delegate
                    {
                        if (loadingResult)
                        {
                            PopupGenerator.HidePopup("LoadingIconPopup");
                            SketchStateHandler.ChangeState(SketchStateType.Idle);

                            // Because the hardware check is always true, a user's own design
                            // reaches this message only through _forcePreviewMode.
                            if (IsInPreviewMode && sketchDesignToLoad != null)
                            {
                                if (sketchDesignToLoad.authorID == SocialManager.Instance.m_nUserID)
                                {
                                    var messageContainer = new SketchMessageInfoContainer
                                    {
                                        TitleTextLocalised =
                                            LanguageManager.Instance.GetTextValue("LabelInfo"),
                                        BodyTextLocalised =
                                            LanguageManager.Instance.GetTextValue("PopupLabelEnableFullEdit")
                                    };

                                    PopupGenerator.QueuePopupWithData("SketchMessagePopup", messageContainer);
                                }
                            }
                            else if (showBeginnerGuide)
                            {
                                PopupGenerator.QueuePopupWithData("SketchBeginnerGuidePopup", null);
                            }
                            // The caller's OnComplete runs only after a successful load. On
                            // failure the inline delegate below runs instead.
                            OnComplete?.Invoke();
                            
                            SketchCameraManager.Instance.ToggleSketchModularCamSystem(IsAdvanceModuleActive, SketchModuleCamType.StereoCamera);
                        }
                        else
                        {
                            // A failed load exits without saving, restores the pre-sketch UI and
                            // camera, and then shows a connection error popup.
                            DisableSketchModuleAsync(false, delegate
                            {
                                ConfigureSketchModular(false);
                                SketchCameraManager.Instance.ToggleSketchModularCamSystem(IsAdvanceModuleActive, SketchModuleCamType.StereoCamera);

                                SketchMessageInfoContainer messageContainer = new SketchMessageInfoContainer
                                {
                                    TitleTextLocalised =
                                        LanguageManager.Instance.GetTextValue("TitleOhNo"),
                                    BodyTextLocalised =
                                        LanguageManager.Instance.GetTextValue("ConnectionErrorTryAgain")
                                };

                                PopupGenerator.QueuePopupWithData("SketchMessagePopup", messageContainer);
                            });
                        }
                    });
                });
        }

        /// <summary>
        /// State and views are reset at once. The challenge is completed only after a real save,
        /// and the final teardown waits one second.
        /// </summary>
        private static void DisablingSketchModuleAfterSaveAction(Action OnComplete, bool didSave)
        {
            ResetSketchStateAndViews();
            if (didSave)
            {
                TryCompleteActiveChallenge();
            }

            Instance.DelayInitSystem(delegate { FinaliseDisablingSketchModule(OnComplete, didSave); });
        }

        /// <summary>
        /// OnComplete runs before the challenge bookkeeping and before the root is hidden. The
        /// active challenge is cleared whether or not anything was saved.
        /// </summary>
        private static void FinaliseDisablingSketchModule(Action OnComplete, bool didSave)
        {
            OnComplete?.Invoke();

            if (ChallengeManager.Instance.activeChallenge != null)
            {
                if (didSave && ChallengeManager.Instance.activeChallenge.newlyCompleted)
                {
                    TODOList.Instance.DidTask(TODOList.Objective.CompleteChallenge,
                        ChallengeManager.Instance.activeChallenge.englishTitle);
                    ChallengeManager.Instance.CenterOnNextChallengeObject(ChallengeManager.Instance.activeChallenge
                        .id);
                }

                ChallengeManager.Instance.activeChallenge = null;
            }

            PopupGenerator.HidePopup("LoadingIconPopup");
            SketchCameraManager.Instance.ToggleSketchModularCamSystem(IsAdvanceModuleActive, SketchModuleCamType.StereoCamera);
            ParentRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Deselects and sets the None state before the design data is cleaned up, then resets the
        /// listeners and removes autosave.
        /// </summary>
        private static void ResetSketchStateAndViews()
        {
            PolytopeShape.Deselect();

            SketchStateHandler.ChangeState(SketchStateType.None);
            AdvanceModuleUIManager.ShowView("EmptyView");

            CleanUpLoadedDesign();
            SketchInternalEventHandler.InitOrResetListenrs(false);
            SketchAutoSaveHandler.DeregisterAutoSavingSchedule();
        }

        /// <summary>
        /// Only a challenge whose status is not exactly "complete" is completed, so a finished
        /// challenge is not completed twice.
        /// </summary>
        private static void TryCompleteActiveChallenge()
        {
            if (ChallengeManager.Instance.activeChallenge != null &&
                ChallengeManager.Instance.activeChallenge.Status != "complete")
            {
                ChallengeManager.Instance.CompleteActiveChallenge();
            }
        }

        /// <summary>
        /// Activates the sketch root and listeners before loading. Autosave is registered only for
        /// editable loads while the module is active, so preview and background loads never
        /// autosave. Both callers ignore the returned bool.
        /// </summary>
        private static bool InitializeDesignLoadingProcess(DesignInfo designToLoad, bool enablePreviewMode,
            bool enableFastLoading, Action<bool> onLoadingComplete)
        {
            ParentRoot.gameObject.SetActive(true);
            SketchInternalEventHandler.InitOrResetListenrs(true);

            if (!enablePreviewMode && IsAdvanceModuleActive)
            {
                SketchAutoSaveHandler.RegisterAutoSavingSchedule();
            }

            return SketchDesignDataHandler.LoadDesign(designToLoad, enablePreviewMode,
                enableFastLoading, onLoadingComplete);
        }

        /// <summary>
        /// The entry type is stored only when entering. On exit the stored type chooses which UI to
        /// restore and is then reset to None. Entering FromExistingDesign, for example, turns the
        /// home-page camera off, and exiting turns it back on.
        /// </summary>
        public static void ConfigureSketchModular(bool to, SketchModularEntryType type = SketchModularEntryType.None)
        {
            if (to)
            {
                SketchModularEntryType = type;
            }

            // Turn on or off some special cameras from splash
            ReferenceManagerSplash.Instance.sceneCameras[5].gameObject.SetActive(!to);
            ReferenceManagerSplash.Instance.popupsCamera.gameObject.SetActive(!to);
            // Cleared on every call. Only a challenge-path entry with an active challenge refills
            // it.
            SketchModularEntryMessage = string.Empty;
            switch (SketchModularEntryType)
            {
                case SketchModularEntryType.FromModularPage:
                    ReferenceManagerStart.Instance.freeDesignPanel.SetActive(!to);

                    break;
                case SketchModularEntryType.FromExistingDesign:
                    DesignManager.Instance.designFromGallery = to;

                    // manually configure because HomePageTriggerButtonHandler.Instance.OnSketchExitCompleteAction invokes too late
                    ReferenceManagerStart.Instance.homePageCamera.enabled = !to;
                    ReferenceManagerStart.Instance.homePageCamera.GetComponent<UICamera>().enabled = !to;
                    ReferenceManagerStart.Instance.homePageCamera.gameObject.SetActive(!to);

                    break;
                case SketchModularEntryType.FromChallengePath:
                    // On exit the challenge tab is restored on the navigation map, and a quit is
                    // logged when the challenge is not yet complete.
                    if (!to)
                    {
                        ChallengeManager.Instance.ConfigureChallengeTab(false, false, false,
                            ChallengeManager.ChallengeLocation.navigationMap);
                        if (ChallengeManager.Instance.activeChallenge != null &&
                            ChallengeManager.Instance.activeChallenge.Status != "complete")
                        {
                            AnalyticsManager.Instance.LogEvent("Challenge:Quit",
                                ChallengeManager.Instance.activeChallenge.id);
                        }
                    }
                    else if (ChallengeManager.Instance.activeChallenge != null)
                    {
                        // On entry the description and URL are stored, then shown in a video popup
                        // as a (title, message, url) tuple.
                        SketchModularEntryMessage =
                            ChallengeManager.Instance.activeChallenge.description;
                        SketchModularEntryURL = ChallengeManager.Instance.activeChallenge.url;
                        
                        string title = LanguageManager.Instance.GetTextValue(
                            "WorldLocationCurriculum");
                        PopupGenerator.QueuePopupWithData("SketchUnityVideoPopup",
                            (title, SketchModularEntryMessage, SketchModularEntryURL));
                    }

                    break;
            }

            if (!to)
            {
                SketchModularEntryType = SketchModularEntryType.None;
            }

            // Sent after all the camera and panel changes above, so listeners see the final
            // configuration.
            GameEventMessage.SendEvent(to ? "EnterSketchModular" : "ExitSketchModular");
        }

        /// <summary>
        /// Requests that match the current state are ignored. An exit from preview never saves:
        /// with allowSave true and preview on, false is passed.
        /// </summary>
        public static void ToggleSketchModular(bool to, DesignInfo sketchDesignToLoad = null,
            Action OnComplete = null, bool allowSave = true)
        {
            if (IsAdvanceModuleActive == to)
            {
                return;
            }

            if (to)
            {
                EnableSketchModuleAsync(sketchDesignToLoad, OnComplete);
            }
            else
            {
                DisableSketchModuleAsync(!IsInPreviewMode && allowSave, OnComplete);
            }
        }

        #endregion

        #region Util Methods

        /// <summary>
        /// Returns null when there is no instance, handler or loaded design. Otherwise it returns
        /// the shapes whose GameObject is active and whose renderer is enabled, which can be an
        /// empty list.
        /// </summary>
        public static List<Sketch.Components.SolidShape> ExtractAdvancedModularVisibleShapes()
        {
            if (Instance == null)
            {
                return null;
            }

            if (SketchDesignDataHandler == null)
            {
                return null;
            }

            if (SketchDesignDataHandler.LoadedDesign == null)
            {
                return null;
            }

            List<Components.SolidShape> result = new List<Sketch.Components.SolidShape>();
            foreach (GameObject shapeObject in SketchDesignDataHandler.SketchShapeCanvas.ShapesInCanvas)
            {
                if (shapeObject != null && shapeObject.activeSelf)
                {
                    Components.SolidShape shape = shapeObject.GetComponent<Components.SolidShape>();
                    if (shape != null && shape.AttachedMeshRenderer != null && shape.AttachedMeshRenderer.enabled)
                    {
                        result.Add(shape);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Every check must pass. The canvas must be waiting for missing meshes, and the loaded
        /// design's globalUID must equal the requested id; any mismatch returns false.
        /// </summary>
        public static bool IsAdvanceModuleWaittingForMeshes(string requestDesignId)
        {
            if (Instance == null)
            {
                return false;
            }

            if (SketchDesignDataHandler == null)
            {
                return false;
            }

            if (SketchDesignDataHandler.SketchShapeCanvas == null)
            {
                return false;
            }

            if (!SketchDesignDataHandler.SketchShapeCanvas.isWaitingForMissingMeshes)
            {
                return false;
            }

            if (SketchDesignDataHandler.LoadedDesign == null)
            {
                return false;
            }

            if (SketchDesignDataHandler.LoadedDesign.globalUID != requestDesignId)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns without doing anything when there is no instance or data handler, so it can be
        /// called during teardown.
        /// </summary>
        public static void CleanUpLoadedDesign()
        {
            if (Instance == null)
            {
                return;
            }

            if (SketchDesignDataHandler == null)
            {
                return;
            }

            SketchDesignDataHandler.CleanUpAllDataAndSpawns();
        }

        #endregion

        #region Sketch System Core Methods

        /// <summary>
        /// Null switches to the stereo view: dimensions move to the stereo camera and solids and
        /// polygons become interactable. A surface switches to its sketch camera, reloads its
        /// records, blocks solids and other surfaces' polygons, and rebuilds its splines.
        /// </summary>
        public static void SetCurrentSketchSurface(SketchOnSurface targetSurface)
        {
            if (targetSurface == null)
            {
                GraphDimensionManager.Instance.Init(SketchCameraManager.Instance.StereoCamera);
                VisualDimensionsManager.Instance.SetCamera(SketchCameraManager.Instance.StereoCamera);
                SketchDesignDataHandler.SetSolidShapesInteractableMode(true);
                // With an empty exception id, every surface whose key differs from it gets
                // interactability turned on.
                SetPolyShapesInteractableMode(string.Empty, true);
                SketchOnSurface.OnSketchDisplayStatusChanged?.Invoke("0", true);
            }
            else
            {
                SketchOnSurface.OnSketchDisplayStatusChanged?.Invoke(targetSurface.SurfaceData.UniqueId, false);
            }

            // The old surface is deactivated before the swap, so at most one surface has IsActive
            // set.
            if (CurrentSketchSurface != null)
            {
                CurrentSketchSurface.IsActive = false;
            }

            PreviousSketchSurface = CurrentSketchSurface;
            CurrentSketchSurface = targetSurface;

            if (CurrentSketchSurface != null)
            {
                CurrentSketchSurface.IsActive = true;
                GraphDimensionManager.Instance.Init(SketchCameraManager.Instance.SketchCamera);
                VisualDimensionsManager.Instance.SetCamera(SketchCameraManager.Instance.SketchCamera);
                SketchRecordsManager.Instance.ReloadExistingRecords(CurrentSketchSurface.SurfaceData);
                SketchDesignDataHandler.SetSolidShapesInteractableMode(false);
                // The current surface's polygons get !false, which is true, and every other
                // surface's polygons get false.
                SetPolyShapesInteractableMode(CurrentSketchSurface.SurfaceData.UniqueId, false);
                SketchOnSurface.RebuildSplinesOnSurface(CurrentSketchSurface);
            }

            // Hides the previous plane, or default plane 0 when there was none. Going from null to
            // surface B hides plane 0 and shows B. Going from surface A to null hides A and shows
            // plane 0.
            if (PreviousSketchSurface != null)
            {
                PreviousSketchSurface.VisualDrawingSurface.SetActive(false);
            }
            else
            {
                DefaultPlaneSurfaces[0].VisualDrawingSurface.SetActive(false);
            }

            if (CurrentSketchSurface == null)
            {
                DefaultPlaneSurfaces[0].VisualDrawingSurface.SetActive(true);
            }
            else
            {
                CurrentSketchSurface.VisualDrawingSurface.SetActive(true);
            }
        }

        public static void ChangeSketchState(SketchStateType toState)
        {
            SketchStateHandler.ChangeState(toState);
        }

        /// <summary>
        /// Returns (saved, contentChanged). A design only counts as saveable when its author is 0,
        /// the current user or the default user, and its data is loaded. An empty design returns
        /// (false, false) even though SaveSketchDesign has already run.
        /// </summary>
        public static (bool, bool) ManualSaveSketchDesign()
        {
            DesignInfo designInfoToSave = SketchDesignDataHandler.LoadedDesign;

            if (designInfoToSave == null)
            {
                return (false, false);
            }

            if ((designInfoToSave.authorID == 0 ||
                 designInfoToSave.authorID == SocialManager.Instance.m_nUserID ||
                 designInfoToSave.authorID ==
                 SocialManager.Instance.m_nDefaultUserID) &&
                designInfoToSave.isDataLoaded)
            {
                // Outside the stereo states, the open surface's records are written into the
                // surface data and the data model before the design is saved.
                if (!SketchStateHandler.IsStereoState(CurrentSketchState, true))
                {
                    SketchRecordsManager.Instance.SaveLoadedRecordDataToSurface();
                    SketchDesignDataHandler.SaveSurfaceDataToDataModel(CurrentSketchSurface.SurfaceData);
                }

                SketchDesignDataHandler.SaveSketchDesign();

                if (!SketchDesignDataHandler.IsNotEmptySketchDesign(designInfoToSave))
                {
                    return (false, false);
                }

                // Sync and upload happen only when the handler reports modified data, so an
                // unchanged design returns (true, false).
                bool hasContentChanges = SketchDesignDataHandler.HasDesignDataModified;

                if (hasContentChanges)
                {
                    SketchDesignDataHandler.SyncSerializedDesigndataWithLatest();
                    HandleSocialEvents.Instance.SaveChanges(designInfoToSave, true, CyneRa.Legacy.ShapeManager.Instance.currentTime); 
                }

                return (true, hasContentChanges);
            }

            return (false, false);
        }

        /// <summary>
        /// Clears the current design and then loads in preview mode, so background loads never
        /// register autosave.
        /// </summary>
        public static void LoadDesignInBackground(DesignInfo designToLoad, Action<bool> onLoadComplete)
        {
            CleanUpLoadedDesign();
            InitializeDesignLoadingProcess(designToLoad, true, true, onLoadComplete);
        }

        #endregion

        #region Shape Movement

        public static void InitShapeRotParent()
        {
            SketchDesignDataHandler.InitAndResetStereoShapeRotationParent();
        }

        /// <summary>
        /// Uses the rotation root as a pivot. The root is placed at the shape's current local pose,
        /// the shape is parented to it, the root is rotated to toRot, and the shape goes back to
        /// the canvas. Assigning Transform.parent keeps the world pose, so the shape keeps the
        /// rotated pose.
        /// </summary>
        public static void SetShapeRotParent(Transform targetShape, Quaternion targetShapeCurrentRot,
            Vector3 targetShapeCurrentPos, Quaternion toRot)
        {
            // Resets the rotation root before each use. If the shape is already under the root,
            // the root's pose is not reapplied.
            InitShapeRotParent();
            if (targetShape.parent != SketchDesignDataHandler.StereoShapeRotationRoot.transform)
            {
                SketchDesignDataHandler.StereoShapeRotationRoot.transform.localPosition =
                    targetShapeCurrentPos;
                SketchDesignDataHandler.StereoShapeRotationRoot.transform.localRotation =
                    targetShapeCurrentRot;
                targetShape.parent = SketchDesignDataHandler.StereoShapeRotationRoot.transform;
            }

            SketchDesignDataHandler.StereoShapeRotationRoot.transform.localRotation = toRot;

            targetShape.parent = SketchDesignDataHandler.SketchShapeCanvas.transform;
        }

        /// <summary>
        /// Same pivot approach, but Rotate turns the root by a relative angle in degrees about the
        /// axis in its local space. For example, an up axis and 90 turn the shape a quarter turn
        /// about its own vertical.
        /// </summary>
        public static void SetShapeRotParent(Transform targetShape, Quaternion targetShapeCurrentRot,
            Vector3 targetShapeCurrentPos, Vector3 toRotAxis, float toRotAmout)
        {
            InitShapeRotParent();
            if (targetShape.parent != SketchDesignDataHandler.StereoShapeRotationRoot.transform)
            {
                SketchDesignDataHandler.StereoShapeRotationRoot.transform.localPosition =
                    targetShapeCurrentPos;
                SketchDesignDataHandler.StereoShapeRotationRoot.transform.localRotation =
                    targetShapeCurrentRot;
                targetShape.parent = SketchDesignDataHandler.StereoShapeRotationRoot.transform;
            }

            SketchDesignDataHandler.StereoShapeRotationRoot.transform.Rotate(toRotAxis, toRotAmout);
            targetShape.parent = SketchDesignDataHandler.SketchShapeCanvas.transform;
        }

        #endregion

        #region Sketch System Handler Methods

        /// <summary>
        /// The early return means choosing the current tool again does not re-enter its state.
        /// Straight-edged tools use Broken tangents; circle, spline and scale use AutoSmooth. None
        /// and unknown values go to Move2DPoint and leave the tangent mode as it was.
        /// </summary>
        public void SetSketchToolMode(SketchToolModeType to)
        {
            if (SketchToolMode == to)
            {
                return;
            }

            SketchToolMode = to;

            switch (SketchToolMode)
            {
                case SketchToolModeType.Line:
                    SketchTangentMode = TangentMode.Broken;
                    _sketchStateHandler.ChangeState(SketchStateType.SketchingShape);
                    break;
                case SketchToolModeType.Circle:
                    SketchTangentMode = TangentMode.AutoSmooth;
                    _sketchStateHandler.ChangeState(SketchStateType.DragCircleShape);
                    break;
                case SketchToolModeType.Polygon:
                    SketchTangentMode = TangentMode.Broken;
                    _sketchStateHandler.ChangeState(SketchStateType.DragPolygonShape);
                    break;
                case SketchToolModeType.Rectangle:
                    SketchTangentMode = TangentMode.Broken;
                    _sketchStateHandler.ChangeState(SketchStateType.DragRectangleShape);
                    break;
                case SketchToolModeType.Spline:
                    SketchTangentMode = TangentMode.AutoSmooth;
                    _sketchStateHandler.ChangeState(SketchStateType.SketchingShape);
                    break;
                case SketchToolModeType.Scale:
                    SketchTangentMode = TangentMode.AutoSmooth;
                    _sketchStateHandler.ChangeState(SketchStateType.Scale2DShape);
                    break;
                case SketchToolModeType.None:
                default:
                    _sketchStateHandler.ChangeState(SketchStateType.Move2DPoint);
                    break;
            }
        }

        /// <summary>
        /// Resets the mode without changing state. Afterwards SetSketchToolMode(None) does nothing,
        /// because the mode already equals None.
        /// </summary>
        public void ResetSketchToolMode()
        {
            SketchToolMode = SketchToolModeType.None;
        }

        /// <summary>
        /// An id already in the registry reuses that surface, with no placement, data load or graph
        /// init. A new surface is instantiated under SurfacesRoot, loaded, given a constraint graph
        /// and registered.
        /// </summary>
        public SketchOnSurface CreateAndLoadSketchSurface(SurfaceData surfaceDataToLoad, bool setToCurrentSurface = true, bool isLoading = false)
        {
            GameObject sketchSurfaceObject = null;
            SketchOnSurface surfaceRef = null;

            if (LoadedSurfaces.ContainsKey(surfaceDataToLoad.UniqueId))
            {
                sketchSurfaceObject = LoadedSurfaces[surfaceDataToLoad.UniqueId].gameObject;
                surfaceRef = sketchSurfaceObject.GetComponent<SketchOnSurface>();
            }
            else
            {
                sketchSurfaceObject = Instantiate(SketchDrawingResourceManager.SketchSurfaceTemplatePrefab, SurfacesRoot);
                sketchSurfaceObject.name = "Surface " + surfaceDataToLoad.UniqueId;

                // When a new surface is made by clicking a polygon, the surface is moved onto the
                // plane through the polygon's pivot along the hit normal. With the pivot at
                // (0,0,0), normal up and hit (1,2,3), dist is 2 and the position is (0,2,0).
                if (!isLoading && SketchOnSurface.LastClickedPolygon != null)
                {
                    Debug.Log("Click Point: " + SketchOnSurface.LastClickHitPoint);
                    Plane surfacePlane = new Plane(SketchOnSurface.LastClickHitNormal, SketchOnSurface.LastClickedPolygon.transform.position);
                    float dist = surfacePlane.GetDistanceToPoint(SketchOnSurface.LastClickHitPoint);
                    sketchSurfaceObject.transform.position =
                        SketchOnSurface.LastClickedPolygon.transform.position + SketchOnSurface.LastClickHitNormal * dist;
                    // The surface faces along the hit normal with an up direction taken from the
                    // camera's down vector projected onto world up. It is then turned 90 degrees
                    // about local x.
                    sketchSurfaceObject.transform.rotation =
                        Quaternion.LookRotation(SketchOnSurface.LastClickHitNormal, Vector3.Project(-SketchCameraManager.Instance.StereoCamera.transform.up, Vector3.up));
                    sketchSurfaceObject.transform.Rotate(Vector3.right, 90);
                    sketchSurfaceObject.transform.localScale = Vector3.one;

                    // The placed transform is written back into the data so a later load
                    // reproduces this pose.
                    surfaceDataToLoad.SurfaceTransformMatrix = sketchSurfaceObject.transform.localToWorldMatrix.ToSerializableMatrix();
                }

                surfaceRef = sketchSurfaceObject.GetComponent<SketchOnSurface>();
                surfaceRef.LoadSurfaceData(surfaceDataToLoad, true);
                GraphNodeConstraintManager.Instance.InitGraph(surfaceRef.SurfaceData);
                AddOrRemoveSurfaceTracking(surfaceDataToLoad.UniqueId, surfaceRef, true);
            }

            if (setToCurrentSurface)
            {
                Debug.Log("tempSketch Setting true: " + surfaceRef.SurfaceData.UniqueId);
                surfaceRef.VisualDrawingSurface.SetActive(true);
                SetCurrentSketchSurface(surfaceRef);
            }

            return surfaceRef;
        }

        /// <summary>
        /// Unregisters before Destroy, which Unity defers to the end of the frame, so the registry
        /// no longer lists the surface during that frame. CurrentSketchSurface is not changed here.
        /// </summary>
        public bool RemoveSketchSurface(string surfacePlane)
        {
            if (!LoadedSurfaces.ContainsKey(surfacePlane))
            {
                return false;
            }

            SketchOnSurface surfaceToRemove = LoadedSurfaces[surfacePlane];
            AddOrRemoveSurfaceTracking(surfacePlane, null, false);
            Destroy(surfaceToRemove.gameObject);
            return true;
        }

        /// <summary>
        /// Unity's bool conversion treats a destroyed surface as null, so the collider is touched
        /// only on a live surface.
        /// </summary>
        public void ToggleSketchSurfaceCollider(bool on)
        {
            if (CurrentSketchSurface)
            {
                CurrentSketchSurface.VisualSurfaceCollider.enabled = on;
            }
        }

        /// <summary>
        /// Clears the tool first, so the next tool choice always enters its state. It then waits
        /// for a plane pick, with dimensions moved to the sketch camera and hidden.
        /// </summary>
        public void BeginSketch()
        {
            ResetSketchToolMode();
            _sketchStateHandler.ChangeState(SketchStateType.WaitForPlaneSelection);
            VisualDimensionsManager.Instance.SetCamera(SketchCameraManager.Instance.SketchCamera);
            VisualDimensionsManager.Instance.HideDimensions();
        }

        /// <summary>
        /// Unlike FinishSketch, this writes nothing back from the surface's records before leaving
        /// it. It then returns to 3D shape moving and the stereo view.
        /// </summary>
        public void CancelSketch()
        {
            SnapToGrid = false;
            ToggleSketchSurfaceCollider(false);
            SetCurrentSketchSurface(null);
            _sketchStateHandler.ChangeState(SketchStateType.Move3DShape);
            VisualDimensionsManager.Instance.SetCamera(SketchCameraManager.Instance.StereoCamera);
            VisualDimensionsManager.Instance.HideDimensions();
            DefaultPlaneSurfaces[0].ToggleSurfaceHighlight(false);
            DefaultPlaneSurfaces[1].ToggleSurfaceHighlight(false);
            DefaultPlaneSurfaces[2].ToggleSurfaceHighlight(false);
            AdvanceModuleUIManager.ShowView("StereoView");
        }

        /// <summary>
        /// Records are saved while CurrentSketchSurface is still set, because
        /// SetCurrentSketchSurface(null) clears it. After that call
        /// CurrentSketchSurface.SurfaceData would throw.
        /// </summary>
        public void FinishSketch()
        {
            SnapToGrid = false;
            SketchRecordsManager.Instance.SaveLoadedRecordDataToSurface();
            _sketchDesignDataHandler.SaveSurfaceDataToDataModel(CurrentSketchSurface.SurfaceData);
            SetAllEdgesActive(false);
            ToggleAllCPoints(false);
            ToggleSketchSurfaceCollider(false);
            SetCurrentSketchSurface(null);
            _sketchStateHandler.ChangeState(SketchStateType.SlerpToPrevious);
            VisualDimensionsManager.Instance.SetCamera(SketchCameraManager.Instance.StereoCamera);
            VisualDimensionsManager.Instance.HideDimensions();
        }

        public void ToggleStereoViewToolMode(bool isOn, SketchStateType type)
        {
            // Turning a stereo tool on hides every surface's edges and control points so they do
            // not clutter the 3D view.
            if (SketchStateHandler.IsStereoState(type, false))
            {
                if (isOn)
                {
                    SetAllEdgesActive(false);
                    ToggleAllCPoints(false);
                }
            }

            if (isOn)
            {
                _sketchStateHandler.ChangeState(type);
            }
            else
            {
                SketchStateType stereoState = type == SketchStateType.Move3DShape
                    ? SketchStateType.Select3DAxis
                    : SketchStateType.Scale3DAxis;
                // The axis-selector states are not among the handler's states, so a tool turned off would stay
                // active: it goes back to moving shapes instead.
                _sketchStateHandler.ChangeState(_sketchStateHandler.LoadedSketchStates.ContainsKey(stereoState) ? stereoState : SketchStateType.Move3DShape);
            }
        }

        /// <summary>
        /// Entries whose surface is null are skipped. Both this and ToggleAllCPoints act on every
        /// loaded surface, including the default planes.
        /// </summary>
        public void SetAllEdgesActive(bool visible)
        {
            foreach (var surface in LoadedSurfaces)
            {
                if (surface.Value != null)
                {
                    surface.Value.EdgeRoot.gameObject.SetActive(visible);
                }
            }
        }

        public void ToggleAllCPoints(bool to)
        {
            foreach (var surface in LoadedSurfaces)
            {
                if (surface.Value != null)
                {
                    surface.Value.CPointRoot.gameObject.SetActive(to);
                }
            }
        }

        /// <summary>
        /// The surface whose key matches exceptSurfaceId gets the opposite value, so exactly that
        /// surface's polygons differ from the rest.
        /// </summary>
        private static void SetPolyShapesInteractableMode(string exceptSurfaceId, bool to)
        {
            foreach (var surface in LoadedSurfaces)
            {
                if (surface.Value != null)
                {
                    surface.Value.SetPolygonShapesInteractableMode(exceptSurfaceId == surface.Key ? !to : to);
                }
            }
        }

        /// <summary>
        /// Sets the shared PolygonShape flag and also applies the state to each loaded surface.
        /// </summary>
        public static void ForcePolyShapesHighlightState(bool to)
        {
            PolygonShape.ForceHighlightState = to;
            foreach (var surface in LoadedSurfaces)
            {
                if (surface.Value != null)
                {
                    surface.Value.ForcePolyShapesHighlightState(to);
                }
            }
        }

        /// <summary>
        /// The early return means re-selecting the current mode shows no toast. Edges are shown
        /// only for HighlightPolygons. Any other mode than the two named below uses the default
        /// toast key.
        /// </summary>
        public static void SwitchSceneObjectsVisibility(SceneObjectDisplayMode to)
        {
            if (to == SceneObjectDisplayMode)
            {
                return;
            }

            SceneObjectDisplayMode = to;
            Instance.SetAllEdgesActive(SceneObjectDisplayMode == SceneObjectDisplayMode.HighlightPolygons);

            string toastText = "SketchToastText_SceneObjectDisplay_Default";
            switch (SceneObjectDisplayMode)
            {
                case SceneObjectDisplayMode.HighlightPolygons:
                    toastText = "SketchToastText_SceneObjectDisplay_Polygon";
                    break;
                case SceneObjectDisplayMode.ShowSolidShapesOnly:
                    toastText = "SketchToastText_SceneObjectDisplay_SolidShape";
                    break;
            }
            
            PopupGenerator.ShowSketchToast(LanguageManager.Instance.GetTextValue(toastText));

            OnSceneObjectDisplayModeChange?.Invoke(SceneObjectDisplayMode);
        }

        /// <summary>
        /// Uses the same author and data-loaded check as ManualSaveSketchDesign, and takes a
        /// snapshot in both outcomes. Modified (or forced) non-empty content is saved with its
        /// images and reports true. Otherwise only the images are uploaded and false is reported.
        /// </summary>
        private static void TrySaveSketchDesignWithSnapshot(Action<bool> OnSaveRequestComplete,
            bool forceSave = false)
        {
            DesignInfo designInfoToSave = SketchDesignDataHandler.LoadedDesign;
            if (designInfoToSave == null)
            {
                return;
            }

            if ((designInfoToSave.authorID == 0 ||
                 designInfoToSave.authorID == SocialManager.Instance.m_nUserID ||
                 designInfoToSave.authorID ==
                 SocialManager.Instance.m_nDefaultUserID) &&
                designInfoToSave.isDataLoaded)
            {
                SketchDesignDataHandler.SaveSketchDesign(); 
                bool hasContentModified = SketchDesignDataHandler.HasDesignDataModified;

                if (SketchDesignDataHandler.IsNotEmptySketchDesign(designInfoToSave) &&
                    (hasContentModified || forceSave))
                {
                    Instance.GetAndSaveSketchSnapshot(delegate(Texture2D _)
                    {
                        // Runs after the snapshot completes. The flags mark the design as saved
                        // but not yet synced before it is handed to the social save.
                        designInfoToSave.SaveImages("");
                        designInfoToSave.neverSaved = false;
                        designInfoToSave.isDataLoaded = true;
                        designInfoToSave.isSynced = false;
                        HandleSocialEvents.Instance.SaveChanges(designInfoToSave, true,
                            CyneRa.Legacy.ShapeManager.Instance.currentTime, false);

                        OnSaveRequestComplete?.Invoke(true);
                    }, false, true);
                }
                else
                {
                    Instance.GetAndSaveSketchSnapshot(delegate(Texture2D _)
                    {
                        Instance.StartCoroutine(
                            SocialManager.Instance.UploadDesignImages(designInfoToSave));
                        OnSaveRequestComplete?.Invoke(false);
                    }, false, true);
                }
            }
        }

        /// <summary>
        /// Forwards to the serialized snapshot handler. The save path above asks for a
        /// non-fullscreen shot from the current camera view.
        /// </summary>
        public void GetAndSaveSketchSnapshot(Action<Texture2D> OnSnapshotComplete, bool isFullScreen = false,
            bool useCurrentCameraView = false)
        {
            _sketchSnapshotHandler.GetAndSaveSketchSnapshot(OnSnapshotComplete, isFullScreen, useCurrentCameraView);
        }

        #endregion

        #region Debug

        /// <summary>
        /// Inspector context-menu entry that puts the state machine straight into
        /// ChangeSketchTangent.
        /// </summary>
        [ContextMenu("ToggleTestingState")]
        [Obsolete("Remove when spline tangent tool completed")]
        public void ToggleTestingState()
        {
            SketchStateHandler.ChangeState(SketchStateType.ChangeSketchTangent);
        }

        #endregion
    }
}
