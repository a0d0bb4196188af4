/*
 * Handles UI button clicks for the design editor, gallery, popups and account actions, and
 * switches the cameras and panels used when moving between the editor and the home gallery. Each
 * component stores a click type and an optional target object set in the Inspector. OnClick
 * switches on the click type and either calls a manager singleton directly or calls a private
 * helper that reads objectToUse and the clicked object's own name. Many branches compare
 * GameObject names against fixed strings, so renaming a button or popup in a scene changes which
 * branch runs. The public static methods EnableEditorCameras and EnableHomeScreenCameras hold no
 * instance state; the home-screen method raises OnHomeScreenGalleryDisplayComplete once it has
 * finished showing the gallery.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using DarkTonic.MasterAudio;
using CyneRa.Common.ExternalLink;
using CyneRa.Legacy.OldPlanet;
using CyneRa.Utilities;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// One component sits on each clickable UI object. OnClick is public so it can be reached by
    /// message dispatch, as HidePanel does to another object with SendMessage("OnClick").
    /// Components can also be added and configured at runtime, as ShowPopupScreen does for the tag
    /// popup buttons.
    /// </summary>
    [System.Obsolete("This is one of the worst systems. Do not attach new code to this ever please. Do not attach these to scripts please.")]
    public class EventManager : MonoBehaviour
    {
        /// <summary>
        /// Parameterless callback signature used only by the gallery-complete event below.
        /// </summary>
        public delegate void OnHomeScreenGalleryDisplayCompleteEvent();

        /// <summary>
        /// Raised only on the enable path of EnableHomeScreenCameras, after every camera,
        /// background and speech bubble for the gallery has been set. Because the event is static,
        /// each subscriber stays referenced until it unsubscribes.
        /// </summary>
        public static event OnHomeScreenGalleryDisplayCompleteEvent OnHomeScreenGalleryDisplayComplete;
        
        /// <summary>
        /// Selects the branch in OnClick. Values with no case there, such as MoveUp or
        /// GradientLinear, fall through to default and do nothing.
        /// </summary>
        [SerializeField] private enuClickType clicktype;
        /// <summary>
        /// The meaning depends on clicktype. It can be a prefab to clone (ShowPopup,
        /// ShowUserPopup), an open popup to message or destroy (ClosePopup), an input to focus, or
        /// an object to toggle. OnClick's Tags branch and ShowPopupScreen assign it at runtime.
        /// </summary>
        [SerializeField] private GameObject objectToUse;
        public static GameObject _3DUIPanel;
        /// <summary>
        /// When this is non-null and enabled, the ZoomToNormal and ZoomIn clicks go to
        /// SkateboardTouchActions instead of ShapeManager.
        /// </summary>
        public static Camera skateboard3DCamera;
        public static string moduleChosen;

        /// <summary>
        /// Unity stores serialized enum fields as integers, so the explicit values below pin what
        /// existing buttons in scenes and prefabs do. Inserting a member before an explicit value
        /// would renumber the members that follow it and silently change those buttons.
        /// </summary>
        public enum enuClickType
        {
            InstantiateObject,
            RateOrUnrateComment,
            Undo,
            Redo,
            Delete,
            SelectTextInput,
            ShareDesign,
            HideDesignDetailsPanel,
            /// <summary>
            /// Skips 8. The implicit members that follow count up from here: ShowPopup is 10,
            /// HidePanel 11, and so on up to CancelMeshCreation at 24, which leaves 25 and 26
            /// unassigned.
            /// </summary>
            DuplicateLayer = 9,
            ShowPopup,
            HidePanel,
            IncrementCurveCount,
            DecrementCurveCount,
            ShowPopupScreen,
            DeleteDesign,
            [System.Obsolete("Old UI system to do with TagsFlow")]
            AddNewTag,
            LikeOrUnlikeDesign,
            Submit,
            LeaveEditor,
            FavoriteOrUnfavoriteDesign,
            LogOut,
            FinishMeshCreation,
            CreateOrEditMesh,
            CancelMeshCreation,

            /// <summary>
            /// ClosePopup is 28 and SwitchToEditor 29, running up to MultiSelectOff at 36.
            /// </summary>
            ChangeGallery = 27,
            ClosePopup,
            SwitchToEditor,
            PanelSlider,
            MoveUp,
            MoveDown,
            MoveTop,
            MoveBottom,
            MultiSelectOn,
            MultiSelectOff,

            /// <summary>
            /// FollowOrUnfollowUser is 43, SetUserInfo 44 and ShowUserPopup 45.
            /// </summary>
            FontChange = 42,
            FollowOrUnfollowUser,
            SetUserInfo,
            ShowUserPopup,

            /// <summary>
            /// EnableMode is 49 and ClearAll 50.
            /// </summary>
            SubtractShape = 48,
            EnableMode,
            ClearAll,

            /// <summary>
            /// ToggleRotateMode is 55 and ToggleScaleMode 56.
            /// </summary>
            DrawShape = 54,
            ToggleRotateMode,
            ToggleScaleMode,

            /// <summary>
            /// The implicit run continues through GradientClick at 106, the outline width pair at
            /// 107 and 108, and FillColor and OutlineColor at 109 and 110.
            /// </summary>
            GradientLinear = 100,
            GradientRadial,
            GradientColor1,
            GradientColor2,
            GradientReverse,
            TextureColorClick,
            GradientClick,

            IncrementOutlineWidth,
            DecrementOutlineWidth,

            FillColor,
            OutlineColor,

            /// <summary>
            /// EyeDropper is 113.
            /// </summary>
            SearchDesigns = 112,
            EyeDropper,

            /// <summary>
            /// The next members take 118 through 124. ShowTextInputPopup ends the run at 124.
            /// </summary>
            ExpandMusic = 117,
            ExpandTimeLine,
            ShowImageFileBrowser,
            ShapeTypeChange,

            PointTypeChange,
            PointDelete,

            EnableOrDisableObject,
            ShowTextInputPopup,
            
            /// <summary>
            /// MakeGradientVertical is 127.
            /// </summary>
            MakeGradientHorizontal = 126,
            MakeGradientVertical,
            
            /// <summary>
            /// 128 is the value MakeGradientVertical plus one would give anyway, so this assignment
            /// pins the number without changing it. ZoomIn is 129.
            /// </summary>
            ZoomToNormal = 128,
            ZoomIn,

            /// <summary>
            /// Starts the 200 block. Show3DView is 201 and SkipLogin 202.
            /// </summary>
            Buy = 200,
            Show3DView,
            SkipLogin,
            /// <summary>
            /// 203 is unassigned. The implicit members that follow run from 205 to AddToStickers at
            /// 213.
            /// </summary>
            LogInWithFacebook = 204,
            ShareOnFacebook,
            GradientFlat,
            ShowHideBtnCustomise,
            LogOutFromFacebook,
            SaveToDisk,
            ResetPassword,
            Maker3DChangeBG,
            Maker3DChangeColor,
            AddToStickers,
            /// <summary>
            /// ProgressTutorial is 215, SetAvatarSliders 216, OpenWebsite 217 and SetAvatarMode
            /// 218.
            /// </summary>
            ProgressTutorial = 215,
            SetAvatarSliders,
            [System.Obsolete("Unused")]
            OpenWebsite,
            SetAvatarMode,
            /// <summary>
            /// AddComment is 220 and CancelComment 221.
            /// </summary>
            AddComment = 220,
            CancelComment,
            /// <summary>
            /// AddToCart is 226. The run continues to MinMaxWindow at 238, with ChangeLanguage at
            /// 235 and ShowSaveMessage at 237.
            /// </summary>
            AddToCart = 226,
            OpenShoppingCart,
            RemoveFromCart,
            SetBlockerMode,
            ToggleDimensions,
            ShowModulePurchase,
            ProgressOllieTutorial,
            CancelTutorial,
            ExitApplication,
            ChangeLanguage,
            ToggleGearMachine,
            ShowSaveMessage,
            MinMaxWindow,
            
            /// <summary>
            /// ShowUserSettings is 241.
            /// </summary>
            ShowUserPasswordPopup = 240,
            ShowUserSettings,
        }

        /// <summary>
        /// Chooses one of three branches by the current design type, then runs a common tail keyed
        /// on enable. The Voxel and Planet branches require enable to be true, so every call with
        /// enable false takes the final else branch whatever the design type. That branch turns the
        /// editor cameras off and leaves UIPanel3D active and UIPanelVoxel inactive.
        /// </summary>
        public static void EnableEditorCameras(bool enable)
        {
            // GetDesign() is called again in each condition, and the null check runs before
            // designType is read.
            if (enable && ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
            {
                // The camera is re-centred on the design only when the shapes camera exists, right
                // after it is enabled.
                if (ReferenceManagerSplash.Instance.editorShapesCamera != null)
                {
                    ReferenceManagerSplash.Instance.editorShapesCamera.enabled = enable;
                    ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UICamera>().enabled = enable;

                    ShapeManager.Instance.ReCenterDesignToCamera();
                }

                if (ReferenceManagerSplash.Instance.manipulationControlsCamera != null)
                {
                    ReferenceManagerSplash.Instance.manipulationControlsCamera.enabled = enable;
                    ReferenceManagerSplash.Instance.manipulationControlsCamera.GetComponent<UICamera>().enabled = enable;
                }

                if (ReferenceManagerStart.Instance.uiBarsEditorScreenCamera != null)
                {
                    ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.enabled = enable;
                    ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.GetComponent<UICamera>().enabled = enable;
                }

                if (ReferenceManagerStart.Instance.otherUICamera != null)
                {
                    ReferenceManagerStart.Instance.otherUICamera.enabled = enable;
                    ReferenceManagerStart.Instance.otherUICamera.GetComponent<UICamera>().enabled = enable;
                }

                if (enable)
                {
                    // A full-screen viewport is used when the design is a competition entry the
                    // user cannot edit, when DesignManager asks for full screen, or when a match
                    // replay is loading. Otherwise the editor's own bottom-right corner is used.
                    if ((DesignManager.Instance.currentModule == EnuDesignType.Competition && !Competition.Instance.CanEditSelectedDesign())
                        || DesignManager.Instance.ShouldBeFullscreen()
                        || DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
                    {
                        ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight
                            = ReferenceManagerSplash.Instance.fullScreenBottomRight;

                    }
                    else
                    {
                        ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight
                            = ReferenceManagerSplash.Instance.editorBottomRight;
                    }
                }

                // Unlike the camera toggles above, the viewport and FoldOutCategoryCamera lines
                // have no null check of their own.
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().enabled = enable;

                ReferenceManagerStart.Instance.FoldOutCategoryCamera.enabled = enable;
                ReferenceManagerStart.Instance.FoldOutCategoryCamera.GetComponent<UICamera>().enabled = enable;

                if (DesignManager.Instance.UIPanel3D != null)
                {
                    DesignManager.Instance.UIPanel3D.SetActive(false);
                }

                if (DesignManager.Instance.UIPanelVoxel != null)
                {
                    DesignManager.Instance.UIPanelVoxel.SetActive(true);
                }

                // The World singleton is marked active for voxel editing and the counting flag on
                // modifyTerrain is reset to false.
                Singleton<World>.Instance.isActive = true;
                Singleton<World>.Instance.modifyTerrain.counting = false;

                // Closes only the custom colour panel when the colour picker is open as the voxel
                // editor appears.
                if (MEColourPicker.IsColourPickerActive && enable)
                {
                    DesignManager.Instance.customColour.CloseCustomColourPanelOnly();
                }
            }
            //Planets
            else if (enable && ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Planet)
            {
                // Planet designs turn these UI cameras off, even though enable is true on this
                // path. The shapes camera, its viewport and the 3D and voxel panels are left as
                // they were.
                if (ReferenceManagerStart.Instance.uiBarsEditorScreenCamera != null)
                {
                    ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.enabled = false;
                    ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.GetComponent<UICamera>().enabled = false;
                }

                if (ReferenceManagerSplash.Instance.manipulationControlsCamera != null)
                {
                    ReferenceManagerSplash.Instance.manipulationControlsCamera.enabled = false;
                    ReferenceManagerSplash.Instance.manipulationControlsCamera.GetComponent<UICamera>().enabled = false;
                }

                if (ReferenceManagerStart.Instance.otherUICamera != null)
                {
                    ReferenceManagerStart.Instance.otherUICamera.enabled = false;
                    ReferenceManagerStart.Instance.otherUICamera.GetComponent<UICamera>().enabled = false;
                }
                
                ReferenceManagerStart.Instance.FoldOutCategoryCamera.enabled = false;
                ReferenceManagerStart.Instance.FoldOutCategoryCamera.GetComponent<UICamera>().enabled = false;
            }
            else
            {
                // The general branch handles every non-Voxel, non-Planet design, and every disable
                // call.
                if (ReferenceManagerSplash.Instance.editorShapesCamera != null)
                {
                    ReferenceManagerSplash.Instance.editorShapesCamera.enabled = enable;
                    ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UICamera>().enabled = enable;

                    if (enable)
                    {
                        // Adds a fourth full-screen case to the three used for voxels: an active
                        // planet root in the scene.
                        if ((DesignManager.Instance.currentModule == EnuDesignType.Competition && !Competition.Instance.CanEditSelectedDesign())
                            || DesignManager.Instance.ShouldBeFullscreen()
                            || DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay
                            || (PlanetManager.Instance != null && PlanetManager.Instance.planetRoot.activeSelf))
                        {
                            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight
                                = ReferenceManagerSplash.Instance.fullScreenBottomRight;

                        }
                        else
                        {
                            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight 
                                = ReferenceManagerSplash.Instance.editorBottomRight;
                        }
                    }

                    ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().enabled = enable;

                    // This sits outside the enable check, so for the image maker the canvas zoom
                    // is reset when the editor is enabled and again when it is disabled, as long
                    // as the shapes camera exists.
                    if (SocialManager.Instance.isImageMaker)
                    {
                        ShapeManager.Instance.ZoomCanvasToNormal();
                    }
                }


                if (ReferenceManagerStart.Instance.uiBarsEditorScreenCamera != null)
                {
                    ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.enabled = enable;
                    ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.GetComponent<UICamera>().enabled = enable;
                }

                if (ReferenceManagerSplash.Instance.manipulationControlsCamera != null)
                {
                    ReferenceManagerSplash.Instance.manipulationControlsCamera.enabled = enable;
                    ReferenceManagerSplash.Instance.manipulationControlsCamera.GetComponent<UICamera>().enabled = enable;
                }

                if (ReferenceManagerStart.Instance.otherUICamera != null)
                {
                    ReferenceManagerStart.Instance.otherUICamera.enabled = enable;
                    ReferenceManagerStart.Instance.otherUICamera.GetComponent<UICamera>().enabled = enable;
                }

                ReferenceManagerStart.Instance.FoldOutCategoryCamera.enabled = enable;
                ReferenceManagerStart.Instance.FoldOutCategoryCamera.GetComponent<UICamera>().enabled = enable;

                if (DesignManager.Instance.UIPanel3D != null)
                {
                    DesignManager.Instance.UIPanel3D.SetActive(true);
                }

                if (DesignManager.Instance.UIPanelVoxel != null)
                {
                    DesignManager.Instance.UIPanelVoxel.SetActive(false);
                }
            }

            // The tail is shared by all three branches. A null design maps to NoModule, so the two
            // Hero checks below pass when no design is loaded.
            if (enable)
            {
                EnuDesignType currentDesignType = (ShapeManager.Instance.GetDesign() != null) 
                    ? ShapeManager.Instance.GetDesign().designType 
                    : EnuDesignType.NoModule;
                
                // Tab buttons appear only when all five conditions hold: the user owns the design,
                // the design is not an uneditable competition entry, it is not a Hero or HeroLook
                // design, and it was loaded for the normal reason. For example, a gallery design
                // opened by a non-owner hides the tabs.
                ReferenceManagerStart.Instance.tabButtonParent.SetActive(
                    DesignManager.Instance.ownerOfCurrentDesign 
                    && (DesignManager.Instance.currentModule != EnuDesignType.Competition || Competition.Instance.CanEditSelectedDesign()) 
                    && currentDesignType != EnuDesignType.Hero
                    && currentDesignType != EnuDesignType.HeroLook 
                    && DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.normal);

                if (ShapeManager.Instance.GetDesign() != null)
                {
                    if (ShapeManager.Instance.GetDesign().bgColor != null)
                    {
                        // The design's background and light colours are matched to the workspace
                        // colour buttons. The strings name the child image each button uses for
                        // the comparison, as UpdateSelectedColorButton expects.
                        DesignManager.Instance.workspace.UpdateSelectedColorButton(ref DesignManager.Instance.workspace.backgroundColourButtons, 
                            ref DesignManager.Instance.workspace.selectedBackgroundColourButton, 
                            ShapeManager.Instance.GetDesign().bgColor, 
                            "Image (Top)");
                    }

                    if (ShapeManager.Instance.GetDesign().lightColor != null)
                    {
                        DesignManager.Instance.workspace.UpdateSelectedColorButton(ref DesignManager.Instance.workspace.lightingColourButtons,
                            ref DesignManager.Instance.workspace.selectedLightingColourButton,
                            ShapeManager.Instance.GetDesign().lightColor,
                            "Image (Colour)");
                    }
                }
                
                // While editing, the back button is shown and the home top bar and dashboard
                // button are hidden.
                LoginManager.Instance.backButton.SetActive(true);
                HomeMenu.Instance.topBar.SetActive(false);
                UserSettings.Instance.dashboardButton.SetActive(false);

                if (WarningManager.Instance != null)
                {
                    WarningManager.Instance.currentCamera = ReferenceManagerSplash.Instance.editorShapesCamera;
                }

                // The home 3D camera stays on while a planet root is active, and is switched off
                // for any other editor session.
                if (PlanetManager.Instance == null || !PlanetManager.Instance.planetRoot.activeSelf)
                {
                    ReferenceManagerSplash.Instance.home3DSceneCamera.enabled = false;
                }
            }
            else
            {
                // Disabling the editor hides the tab buttons, both slide panels and the hero
                // panel, and turns the home 3D camera back on. This mirrors what the enable path
                // switched off.
                ReferenceManagerStart.Instance.tabButtonParent.SetActive(false);
                ReferenceManagerStart.Instance.slidePanel3D.Hide();
                ReferenceManagerStart.Instance.slidePanelVoxel.gameObject.SetActive(false);
                ReferenceManagerStart.Instance.heroPanel.SetActive(false);

                ReferenceManagerSplash.Instance.home3DSceneCamera.enabled = true;
            }
        }

        /// <summary>
        /// Shows or hides the home gallery or My Designs view. showMyDesigns picks the view,
        /// fromSelectedGalleryItem silences the curator's greeting, and supressAnalytics skips the
        /// screen log. Competition mode uses its own zone panels instead of the regular gallery
        /// objects.
        /// </summary>
        public static void EnableHomeScreenCameras(bool enable = true, bool showMyDesigns = false, bool fromSelectedGalleryItem = false, bool supressAnalytics = false)
        {
            if (DesignManager.Instance.currentModule != EnuDesignType.Competition)
            {
                //to Move to gallery from my designs view
                if (!showMyDesigns && DesignManager.Instance.inMyDesignsView)
                {
                    DesignManager.Instance.SetUIBarsToGallery();
                }
                else if (showMyDesigns)
                {
                    DesignManager.Instance.SetUIBarsToMyDesigns();
                }

                if(ReferenceManagerStart.Instance.uiBarsHomeScreenCamera != null)
                {
                    ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled = enable && !showMyDesigns;
                    ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.GetComponent<UICamera>().enabled = enable && !showMyDesigns;
                    ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.gameObject.SetActive(enable && !showMyDesigns);
                }

                ReferenceManagerStart.Instance.isoGalleryScene.SetActive(enable && !showMyDesigns);
                ReferenceManagerStart.Instance.isoMyDesigns.SetActive(enable && showMyDesigns);
            }
            else
            {
                // In competition mode the zone panels are only ever turned on here. Disabling does
                // not hide them.
                if (enable)
                {
                    ReferenceManagerStart.Instance.zoneUiPanel.SetActive(true);
                    ReferenceManagerStart.Instance.zoneIsoPanel.SetActive(true);
                    Competition.Instance.zonePanel.SetActive(true);
                }
            }

            if (ReferenceManagerStart.Instance.homePageCamera != null)
            {
                ReferenceManagerStart.Instance.homePageCamera.enabled = enable;
                ReferenceManagerStart.Instance.homePageCamera.GetComponent<UICamera>().enabled = enable;
                ReferenceManagerStart.Instance.homePageCamera.gameObject.SetActive(enable);
            }

            if (enable)
            {
                // Exactly one of the three backgrounds below ends up active. Hero wins when the
                // editor is showing a Hero design, then challenge when the challenge tab is
                // selected, otherwise the plain gallery background.
                bool challengeSelected = HomeMenu.Instance.challengeTab.isSelected;
                bool fromHero = ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null 
                                                                      && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero;
                
                ReferenceManagerStart.Instance.isoGalleryBackground.SetActive(!challengeSelected && !fromHero);
                ReferenceManagerStart.Instance.isoGalleryChallengeBackground.SetActive(challengeSelected && !fromHero);
                ReferenceManagerStart.Instance.isoGalleryHeroBackground.SetActive(fromHero);

                // The challenge section shows only when the challenge tab is selected and no
                // competition zone panel is open.
                ReferenceManagerStart.Instance.challengeGallerySection.SetActive(challengeSelected && !Competition.Instance.zonePanel.activeSelf);
                ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled = !challengeSelected;
                ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.GetComponent<UICamera>().enabled = !challengeSelected;
                ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.gameObject.SetActive(!challengeSelected) ;

                if (showMyDesigns)
                {
                    ReferenceManagerStart.Instance.isoMyDesigns.SetActive(true);

                    // My Designs moves the home camera to its own stored transform, uses
                    // orthographic size 120 and a blue gradient. The gallery path below changes
                    // only the gradient.
                    ReferenceManagerSplash.Instance.userProfileLight.transform.localEulerAngles
                        = UserSettings.Instance.lightNormalRotation;

                    ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position
                        = ReferenceManagerSplash.Instance.home3DSceneTransformMyDesigns.position;

                    ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation
                        = ReferenceManagerSplash.Instance.home3DSceneTransformMyDesigns.rotation;

                    ReferenceManagerSplash.Instance.home3DSceneCamera.orthographicSize = 120;

                    ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = Sketch.Core.HomeScreenBackgroundColour.BlueTop;
                    ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = Sketch.Core.HomeScreenBackgroundColour.BlueBottom;

                    // ORs in the Hero layer bit so hero objects render in My Designs while other
                    // layers stay unchanged. For example, if the Hero layer were 9, bit 512 would
                    // be added. Nothing in this class clears the bit again.
                    int cullingMask = ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask;
                    ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask = cullingMask | (1 << LayerMask.NameToLayer("Hero"));

                    if (ReferenceManagerSplash.Instance.editorHero != null)
                    {
                        ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);
                    }

                    // The greeting depends on the owned design count: 0 or 1 gives ShowNone, 2 to
                    // 4 gives ShowSome, and 5 or more gives ShowLots. For example, 3 owned designs
                    // choose ShowSome.
                    if (DesignManager.Instance.ownedDesigns.Count <= 1) 
                    { 
                        ReferenceManagerStart.Instance.speechBubbleMyDesigns.SaySomething("ShowNone", ""); 
                    }
                    else if (DesignManager.Instance.ownedDesigns.Count < 5) 
                    {
                        ReferenceManagerStart.Instance.speechBubbleMyDesigns.SaySomething("ShowSome", ""); 
                    }
                    else 
                    {
                        ReferenceManagerStart.Instance.speechBubbleMyDesigns.SaySomething("ShowLots", ""); 
                    }

                }
                else
                {
                    // The regular gallery uses teal; any other gallery type uses yellow.
                    if (DesignManager.Instance.galleryType == DesignManager.GalleryType.Regular)
                    {
                        ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = Sketch.Core.HomeScreenBackgroundColour.TealTop;
                        ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = Sketch.Core.HomeScreenBackgroundColour.TealBottom;
                    }
                    else
                    {
                        ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = Sketch.Core.HomeScreenBackgroundColour.YellowTop;
                        ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = Sketch.Core.HomeScreenBackgroundColour.YellowBottom;
                    }
                }
                
                if (!supressAnalytics)
                {
                    AnalyticsManager.Instance.LogScreen(showMyDesigns ? "myDesigns" : "gallery");
                }

                // The curator says Offline first when there is no connection. Online, it greets
                // only when no search is active, and passes an empty speech id when the view was
                // reached from a selected gallery item.
                if (!SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    DesignManager.Instance.curatorSpeechBubble.SaySomething("Offline", "");
                }
                else if (string.IsNullOrEmpty(DesignManager.Instance.currentSearchDescription))
                {
                    var speechID = fromSelectedGalleryItem 
                        ? "" 
                        : DesignManager.Instance.currentModule == EnuDesignType.Competition ? "EnterCompetitionGallery" : "EnterGallery";

                    DesignManager.Instance.curatorSpeechBubble.SaySomething(speechID, "");
                }

                // Invoked last so that handlers see the fully configured gallery. The
                // null-conditional call skips the event when there are no subscribers.
                OnHomeScreenGalleryDisplayComplete?.Invoke();
            }
            else
            {
                // Disabling only hides the curator bubble. The cameras were already switched off
                // above.
                DesignManager.Instance.curatorSpeechBubble.Hide();
            }
        }

        /// <summary>
        /// Dispatches on clicktype. Several cases also branch on this object's name or on
        /// objectToUse's name, so one click type can act differently on different buttons.
        /// </summary>
        public void OnClick()
        {
            switch (clicktype)
            {
                case enuClickType.Undo:
                    Undo();
                    break;

                case enuClickType.Redo:
                    Redo();
                    break;

                case enuClickType.Delete:
                    DeleteShape();
                    break;

                case enuClickType.ShareDesign:
                    ShareDesign();
                    break;

                case enuClickType.DuplicateLayer:
                    ShapeManager.Instance.DuplicateLayers();
                    break;

                case enuClickType.ShowPopup:
                    ShowPopup();
                    break;

                case enuClickType.SearchDesigns:
                    GallerySearch.Instance.OnSubmit(GallerySearch.Instance.searchInput.value, "");
                    break;

                case enuClickType.ShowPopupScreen:
                    ShowPopupScreen();
                    break;

                case enuClickType.ShowTextInputPopup:
                    ShowTextInputPopup();
                    break;

                case enuClickType.ShowUserPopup:
                    ShowUserPopup();
                    break;

                case enuClickType.AddNewTag:
                    AddNewTag();
                    break;

                case enuClickType.Submit:
                    Submit();
                    break;

                case enuClickType.LikeOrUnlikeDesign:
                    LikeOrUnlikeDesign();
                    break;

                case enuClickType.FavoriteOrUnfavoriteDesign:
                    FavoriteOrUnfavoriteDesign();
                    break;

                case enuClickType.DeleteDesign:
                    DesignManager.Instance.DeleteDesignByUserRequest();
                    break;

                case enuClickType.FollowOrUnfollowUser:
                    FollowOrUnfollowUser();
                    break;

                case enuClickType.SetUserInfo:
                    SetUserInfo();
                    break;

                case enuClickType.LogOut:
                    LogOut();
                    break;

                case enuClickType.HidePanel:
                    HidePanel();
                    break;

                case enuClickType.ClosePopup:
                    // These two named objects destroy their target directly and skip ClosePopup's
                    // button-name dispatch.
                    if (name == "ButtonCloseCreateScreen" || name == "PopupSyncUser")
                    {
                        Destroy(objectToUse);
                    }
                    else
                    {
                        ClosePopup();
                    }

                    break;

                case enuClickType.InstantiateObject:
                    if (objectToUse)
                    {
                        // Copying the name back removes the "(Clone)" suffix Unity adds, which
                        // keeps later name checks such as ClosePopup's working on the copy.
                        var i = (GameObject)Instantiate(objectToUse);
                        i.name = objectToUse.name;
                    }
                    break;

                case enuClickType.ChangeGallery:
                    ChangeGallery();
                    break;

                case enuClickType.SwitchToEditor:

                    // Any pending new-design action is dropped before switching, and its location
                    // is reset to (Infinity, Infinity).
                    if (DesignManager.Instance.actionForNewDesign != "")
                    {
                        DesignManager.Instance.locationForNewDesign = new Vector2(Mathf.Infinity, Mathf.Infinity);
                        DesignManager.Instance.actionForNewDesign = "";
                    }

                    // Branch order matters because most checks use case-sensitive Contains. A name
                    // containing "AR" takes the AR path even if it also contains "Edit". "Button
                    // (Continue)" must match exactly. Any name matching none of the checks opens a
                    // new Shaper design with "Create".
                    if (gameObject.name.Contains("AR"))
                    {
                        DesignManager.Instance.designFromGallery = true;
                        UserSettings.Instance.HideMasterPanel(false);
                        DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.doAR;
                        DesignManager.Instance.StartGoToEditor("Customise", gameObject, false, EnuDesignType.NoModule);
                    }
                    else if (gameObject.name == "Button (Continue)")
                    {
                        DesignManager.Instance.StartGoToEditor("Resume", gameObject, false, EnuDesignType.NoModule);
                    }
                    else if (gameObject.name.Contains("Edit"))
                    {
                        DesignManager.Instance.designFromGallery = true;

                        //edit voxel design purpose
                        if (DesignManager.Instance.selectedDesign != null
                            && DesignManager.Instance.selectedDesign.designType == EnuDesignType.Voxel
                            && DesignManager.Instance.selectedDesign.linkedId > 0
                            && DesignManager.Instance.selectedDesign.challengeType == 14)
                        {
                            GameMaker.Instance.ActiveGame = GameMaker.Instance.games[1];
                            DesignManager.Instance.StartGoToEditor("Customise", gameObject, false, EnuDesignType.NoModule);
                        }
                        else
                        {
                            DesignManager.Instance.StartGoToEditor("Edit", gameObject, false, EnuDesignType.NoModule);
                        }
                    }
                    else if (gameObject.name.Contains("Customise") || gameObject.name.Contains("Copy"))
                    {
                        if (gameObject.name.Contains("Copy"))
                        {
                            AnalyticsManager.Instance.LogEvent("SGI:Button:Copy");
                        }

                        // Sketch copies are handed off through ME_EventService, and break leaves
                        // before designFromGallery is set or the editor is started here.
                        if (DesignManager.Instance.selectedDesign != null
                            && DesignManager.Instance.selectedDesign.designType == EnuDesignType.Sketch)
                        {
                            ME_EventService.TriggerEvent("ME_OnInitializingSketchDesignCopy",
                                new Custom.PriorityEventService.CustomEventData(DesignManager.Instance.selectedDesign));
                            break;
                        }

                        if (DesignManager.Instance.selectedDesign != null
                            && DesignManager.Instance.selectedDesign.designType == EnuDesignType.Voxel
                            && DesignManager.Instance.selectedDesign.linkedId > 0
                            && DesignManager.Instance.selectedDesign.challengeType == 14)
                        {
                            GameMaker.Instance.ActiveGame = GameMaker.Instance.games[1];
                        }

                        DesignManager.Instance.designFromGallery = true;

                        UserSettings.Instance.HideMasterPanel(false);
                        DesignManager.Instance.StartGoToEditor("Customise", gameObject, false, EnuDesignType.NoModule);
                    }
                    else
                    {
                        // currentModule is set before StartGoToEditor so the new design starts in
                        // the Shaper module.
                        DesignManager.Instance.currentModule = EnuDesignType.Shaper; 
                        DesignManager.Instance.StartGoToEditor("Create", gameObject, false, EnuDesignType.NoModule);
                    }

                    break;

                case enuClickType.PanelSlider:
                    SlidePanel();
                    break;

                case enuClickType.FontChange:
                    FontChange();
                    break;

                case enuClickType.ExpandTimeLine:
                    ExpandOrCollapsePanel(true);
                    break;

                case enuClickType.ExpandMusic:
                    ExpandOrCollapsePanel(false);
                    break;

                case enuClickType.PointTypeChange:
                    ShapeEditor.Instance.ChangePointType();
                    break;

                case enuClickType.PointDelete:
                    RuntimeEditor.Instance.DeleteActiveControl();
                    break;

                case enuClickType.HideDesignDetailsPanel:
                    // Both selections are cleared before the details panel is hidden.
                    DesignManager.Instance.selectedGalleryItem = null;

                    DesignManager.Instance.selectedDesign = null;
                    DesignManager.Instance.HideSelectedGalleryItem(false, false, false);

                    break;

                case enuClickType.EnableOrDisableObject:

                    if (name == "Button (Tags)"
                        || name == "Button (CancelTags)"
                        || name == "Button (OKTags)")
                    {
                        // The target is filled in only on the first click, when it is empty, so
                        // menuButtons is changed only on that click. On later clicks the Tags
                        // buttons just toggle homePageCameraRoot. Buttons set up with a target,
                        // such as those added by ShowPopupScreen, never touch menuButtons.
                        if (objectToUse == null)
                        {
                            objectToUse = ReferenceManagerStart.Instance.homePageCameraRoot;

                            if (name == "Button (Tags)")
                            {
                                ReferenceManagerSplash.Instance.menuButtons.SetActive(false);
                            }
                            else
                            {
                                ReferenceManagerSplash.Instance.menuButtons.SetActive(true);
                            }
                        }

                        objectToUse.SetActive(!objectToUse.activeSelf);
                    }
                    else if (objectToUse.name == "TitleTextbox")
                    {
                        // Title editing is refused, with no message, when the design has a real
                        // author who is neither the default user nor the current user.
                        if (DesignManager.Instance.selectedDesign.authorID != 0
                            && DesignManager.Instance.selectedDesign.authorID != SocialManager.Instance.m_nDefaultUserID
                            && DesignManager.Instance.selectedDesign.authorID != SocialManager.Instance.m_nUserID)
                        {
                            break;
                        }

                        // Swaps the title label for its input field, copies the label text in when
                        // the design has a title, and focuses the input.
                        gameObject.SetActive(false);

                        objectToUse.SetActive(true);

                        if (DesignManager.Instance.selectedDesign.title != "")
                        {
                            objectToUse.GetComponent<UIInput>().value = gameObject.GetComponent<UILabel>().text;
                        }
                        else
                        {
                            objectToUse.GetComponent<UIInput>().value = "";
                        }

                        objectToUse.GetComponent<UIInput>().isSelected = true;
                    }
                    else
                    {
                        objectToUse.SetActive(!objectToUse.activeSelf);
                    }
                    break;

                case enuClickType.ClearAll:
                    // The Bomb event is logged before any check, so it is recorded even when the
                    // save dialog opens instead or the design type has no clear action.
                    DesignInfo d = ShapeManager.Instance.GetDesign();
                    if (d != null)
                    {
                        AnalyticsManager.Instance.LogEvent(ShapeManager.Instance.GetFriendlyModuleName(d.designType) + ":Button:Bomb");
                    }

                    if (ShapeEditor.IsShapeEditorEnabled)
                    {
                        ShapeEditor.Instance.ShowSaveDialog();
                    }
                    else
                    {
                        var design = ShapeManager.Instance.GetDesign();
                        // Shaper-editor types delete every shape and Voxel clears the world. Any
                        // other type gets only the analytics event.
                        if (DesignInfo.IsShaperEditor(design.designType))
                        {
                            ShapeManager.Instance.DeleteAllShapes();
                            MasterAudio.PlaySoundAndForget("DeleteShape");
                        }
                        else if (design.designType == EnuDesignType.Voxel)
                        {
                            Singleton<World>.Instance.ClearAll();
                            MasterAudio.PlaySoundAndForget("DeleteShape");
                        }
                    }

                    break;

                case enuClickType.DrawShape:
                    ShapePanelManager.Instance.OnDrawButtonClicked(false);
                    break;

                case enuClickType.SelectTextInput:
                    UIInput textInput = objectToUse.GetComponent<UIInput>();
                    // Focus is forced only when the input is visible in the hierarchy and not
                    // already selected.
                    if (objectToUse.activeInHierarchy && !textInput.isSelected)
                    {
                        textInput.isSelected = true;
                    }
                    break;

                case enuClickType.CreateOrEditMesh:

                    // These two checks are separate ifs. The second re-reads the flag after
                    // ShowSaveDialog, so a new shape starts only when the shape editor is off at
                    // that point.
                    if (ShapeEditor.IsShapeEditorEnabled)
                    {
                        ShapeEditor.Instance.ShowSaveDialog();
                    }

                    if (!ShapeEditor.IsShapeEditorEnabled)
                    {
                        ShapeEditor.Instance.ClearShapeId();
                        ShapeEditor.Instance.CreateOrEditShape();
                    }

                    break;

                case enuClickType.FinishMeshCreation:
                    // The coroutine runs on ShapeEditor, so it keeps running after this button is
                    // hidden or destroyed.
                    ShapeEditor.Instance.StartCoroutine(ShapeEditor.Instance.SaveChanges());
                    break;

                case enuClickType.CancelMeshCreation:
                    ShapeEditor.Instance.ShowSaveDialog();
                    break;

                case enuClickType.ShowImageFileBrowser:
                    // The file browser is skipped while the blocker tutorial is active, but the
                    // popup is closed either way.
                    if (!Singleton<World>.Instance.blockerTutorialActive)
                    {
                        MakerAssets.Instance.StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.Texture));
                    }
                    ClosePopup();
                    break;

                case enuClickType.ZoomToNormal:
                    // Zoom goes to the skateboard camera when it is showing. Otherwise it goes to
                    // the design, which is re-centred when the bottom panel is visible and zoomed
                    // to normal when it is not.
                    if (skateboard3DCamera != null && skateboard3DCamera.enabled)
                    {
                        SkateboardTouchActions.Instance.ZoomToNormal();
                    }
                    else if (PanelSlider.bottomPanelVisible)
                    {
                        ShapeManager.Instance.ReCenterDesignToCamera();
                    }
                    else
                    {
                        ShapeManager.Instance.ZoomCanvasToNormal();
                    }
                    break;

                case enuClickType.ZoomIn:
                    if (skateboard3DCamera != null && skateboard3DCamera.enabled)
                    {
                        SkateboardTouchActions.Instance.ZoomIn();
                    }
                    else
                    {
                        ShapeManager.Instance.ZoomIn();
                    }
                    break;

                case enuClickType.IncrementCurveCount:
                    ShapeEditor.Instance.IncrementOrDecrementCurveCount(true);
                    break;

                case enuClickType.DecrementCurveCount:
                    ShapeEditor.Instance.IncrementOrDecrementCurveCount(false);
                    break;

                case enuClickType.EyeDropper:
                    ColorPicker.EnableOrDisableDropper(!ColorPicker.isEyeDropperEnabled);
                    break;

                case enuClickType.MinMaxWindow:
                    // Full screen drops to a 1024x768 window. Windowed mode goes full screen at
                    // the size of the last entry in Screen.resolutions.
                    if (Screen.fullScreen)
                    {
                        Screen.SetResolution(1024, 768, false);
                    }
                    else
                    {
                        Screen.SetResolution(Screen.resolutions[Screen.resolutions.Length - 1].width,
                            Screen.resolutions[Screen.resolutions.Length - 1].height, true);
                    }
                    break;
                case enuClickType.ChangeLanguage:
                    // Only the newly selected language button acts. Its GameObject name is used as
                    // the language code, and the language is reloaded only when it differs from
                    // the current one.
                    if (!gameObject.GetComponent<UIButtonSelectable>().isSelected)
                    {
                        break;
                    }

                    var languageManager = LanguageManager.Instance;
                    if (languageManager.CurrentlyLoadedCulture.languageCode != transform.gameObject.name)
                    {
                        languageManager.ChangeLanguage(transform.gameObject.name);
                    }
                    break;
                case enuClickType.CancelComment:
                    SelectedGalleryItem.Instance.CancelComment();
                    break;
                case enuClickType.SetBlockerMode:
                    // ButtonPlace sets destroyMode to false and ButtonDestroy sets it to true.
                    if (this.name == "ButtonPlace")
                    {
                        Singleton<World>.Instance.modifyTerrain.destroyMode = false;
                    }
                    else if (this.name == "ButtonDestroy")
                    {
                        Singleton<World>.Instance.modifyTerrain.destroyMode = true;
                    }
                    break;
                case enuClickType.Buy:
                    break;
                case enuClickType.Show3DView:
                    break;
                case enuClickType.SkipLogin:
                    break;
                case enuClickType.LogInWithFacebook:
                    break;
                case enuClickType.ShareOnFacebook:
                    break;
                case enuClickType.ShowHideBtnCustomise:
                    ShowHideBtnCustomise();
                    break;
                case enuClickType.LogOutFromFacebook:
                    break;
                case enuClickType.ShowUserPasswordPopup:
                    ShowUserPasswordPopup();
                    break;
                case enuClickType.SaveToDisk:
                    // The STL event is logged before ShowExportPopup decides which popup, if any,
                    // applies.
                    AnalyticsManager.Instance.LogEvent("SGI:Button:STL");
                    ShowExportPopup();
                    break;
                case enuClickType.ResetPassword:
                    LoginManager.Instance.PressedForgotPassword();
                    AnalyticsManager.Instance.LogEvent("User:Button:ForgotPassword");
                    break;
                case enuClickType.ShowUserSettings:
                    UserSettings.Instance.OnShowProfileSettingsClicked();
                    break;
                case enuClickType.Maker3DChangeBG:
                    // Copies this button's sprite onto the target sprite.
                    objectToUse.GetComponent<UISprite>().spriteName = gameObject.GetComponent<UISprite>().spriteName;
                    break;
                case enuClickType.Maker3DChangeColor:
                    break;
                case enuClickType.AddToStickers:
                    break;
                case enuClickType.ProgressTutorial:
                    break;
                case enuClickType.ProgressOllieTutorial:
                    break;
                case enuClickType.CancelTutorial:
                    break;
                case enuClickType.SetAvatarSliders:
                    break;
                case enuClickType.OpenWebsite:
                    // A target named exactly "MEStoreLink" opens the store link, and a name
                    // containing "license" opens the licensing link. A missing target, or any
                    // other name, opens the default web store link.
                    if (objectToUse != null && objectToUse.name == "MEStoreLink")
                    {
                        ExternalLink.OpenAppleWebStoreLink();
                    }
                    else if (objectToUse != null && objectToUse.name.Contains("license"))
                    {
                        ExternalLink.OpenModelLicensingLink();
                    }
                    else
                    {
                        ExternalLink.OpenWebStoreLink();
                    }

                    break;
                    
                case enuClickType.SetAvatarMode:
                    break;
                case enuClickType.AddToCart:
                    break;
                case enuClickType.OpenShoppingCart:
                    break;
                case enuClickType.RemoveFromCart:
                    break;
                case enuClickType.ToggleDimensions:
                    break;
                case enuClickType.ShowModulePurchase:
                    break;
                case enuClickType.ToggleGearMachine:
                    break;
                case enuClickType.ExitApplication:
                    Debug.Log("Quitting - user clicked to exit application");
                    Application.Quit();
                    break;
                case enuClickType.ShowSaveMessage:
                    // The message appears only while the editor is open.
                    if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
                    {
                        string message = "Saved to My Designs on this device";

                        // The shown text is the localized EditorScreen28 when logged in and
                        // online, and EditorScreen29 otherwise.
                        if (SocialManager.IsLoggedIn && SocialManager.IsConnectedToInternet)
                        {
                            message = "Saved to My Designs in the cloud";

                            message = LanguageManager.Instance.GetTextValue("EditorScreen28");
                        }
                        else
                        {
                            message = LanguageManager.Instance.GetTextValue("EditorScreen29");
                        }

                        ShapeManager.Instance.ShowMessageAtTop(message, "", false);
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Voxel designs undo through the world's terrain history and all other types through
        /// ShapeManager. A design must be loaded, since designType is read without a null check.
        /// The tab button shields are refreshed after either undo.
        /// </summary>
        void Undo()
        {
            if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
            {
                AnalyticsManager.Instance.LogEvent("Blocker:Button:Undo");
                Singleton<World>.Instance.modifyTerrain.Undo(true);
            }
            else
            {
                AnalyticsManager.Instance.LogEvent("Shaper:Button:Undo");
                ShapeManager.Instance.Undo();
            }

            DesignManager.Instance.UpdateDynamicTabButtonShields();
        }

        void DeleteShape()
        {
            ShapeManager.Instance.DeleteShape(true, false, true);
        }

        /// <summary>
        /// Mirrors Undo, using the terrain redo or the ShapeManager redo, then refreshes the tab
        /// button shields.
        /// </summary>
        void Redo()
        {
            if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
            {
                AnalyticsManager.Instance.LogEvent("Blocker:Button:Redo");
                Singleton<World>.Instance.modifyTerrain.Redo();
            }
            else
            {
                AnalyticsManager.Instance.LogEvent("Shaper:Button:Redo");
                ShapeManager.Instance.Redo();
            }

            DesignManager.Instance.UpdateDynamicTabButtonShields();
        }


        /// <summary>
        /// Acts only when this button is selected, and passes the text of the target label as the
        /// font choice.
        /// </summary>
        void FontChange()
        {
            if (GetComponent<UIButtonSelectable>().isSelected)
            {
                EventDelegatemanager.FontChange(objectToUse.GetComponent<UILabel>().text);
            }
        }

        /// <summary>
        /// Acts only when the shape editor is open and this button is selected. It deselects the
        /// button and asks to save first. In any other state the click does nothing here.
        /// </summary>
        void ExpandOrCollapsePanel(bool bIsTimeLine)
        {
            UIButtonSelectable buttonSelectable = GetComponent<UIButtonSelectable>();
            bool isMusicAndTimelineMode = buttonSelectable.isSelected;

            if (ShapeEditor.IsShapeEditorEnabled && isMusicAndTimelineMode)
            {
                buttonSelectable.ChangeSelection(false);
                ShapeEditor.Instance.ShowSaveDialog();
                return;
            }
        }
        

        void ShowHideBtnCustomise()
        {
            // The target must be the customisable button. Its enabled state follows this button's
            // selection.
            if (objectToUse.name == "Button (Customisable)")
            {
                bool isSelected = gameObject.GetComponent<UIButtonSelectable>().isSelected;
                objectToUse.GetComponent<UIButtonSelectable>().isEnabled = isSelected;
            }
        }

        void SlidePanel()
        {
            objectToUse.GetComponent<PanelSlider>().StartSliding();
        }

        /// <summary>
        /// Flips the shared flag locally before any request. Online, the new value is sent to the
        /// server. Offline, the design is marked unsynced and its metadata saved. Designs with no
        /// global id return before the flag changes or anything is logged.
        /// </summary>
        void ShareDesign()
        {
            DesignInfo designInfo = DesignManager.Instance.selectedDesign;

            if (designInfo == null || string.IsNullOrEmpty(designInfo.globalUID))
                return;

            designInfo.isShared = !designInfo.isShared;

            if (SocialManager.IsConnectedToInternet)
            {
                SocialManager.Instance.ShareDesign(designInfo.globalUID, designInfo.isShared, HandleSocialEvents.Instance.gameObject);
            }
            else 
            {
                designInfo.isSynced = false;
                designInfo.SaveMetadata();
            }
            
            AnalyticsManager.Instance.LogEvent("SGI:Button:PublicEye");
        }

        void ShowPopup()
        {
            // The popup takes the prefab's name, which later name checks such as ClosePopup and
            // Submit rely on.
            PopupManager.CreatePopup(objectToUse).name = objectToUse.name;
        }

        void ShowPopupScreen()
        {
            // The Buy button asks to save when the shape editor is open, and shows a connection
            // error when offline. In both cases no popup is created.
            if (gameObject.name == "Button (Buy)")
            {
                if (ShapeEditor.IsShapeEditorEnabled)
                {
                    UIButtonSelectable buttonSelectable = GetComponent<UIButtonSelectable>();
                    if (buttonSelectable.isSelected)
                    {
                        buttonSelectable.ChangeSelection(false);
                    }
                    ShapeEditor.Instance.ShowSaveDialog();
                    return;
                }
                else if (!SocialManager.IsConnectedToInternet)
                {
                    LanguageManager data = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(data.GetTextValue("PopupTitle4"), data.GetTextValue("ConnectionError"), data.GetTextValue("ButtonOk"));
                    return;
                }
            }

            GameObject popup = PopupManager.CreatePopup(objectToUse);
            popup.name = objectToUse.name;

            CommentList commentList = popup.GetComponent<CommentList>();
            if (commentList)
            {
                DesignInfo info = DesignManager.Instance.selectedDesign;

                commentList.SetDesignInfo(info);

                // With no cached comments, the first 10 are requested and a loader is shown, but
                // only when online. Offline, the popup stays empty. Cached comments are shown at
                // once.
                if (info.commentList.Count == 0)
                {
                    if (SocialManager.IsConnectedToInternet)
                    {
                        SocialManager.Instance.GetComments(info.globalUID, 10, "", HandleSocialEvents.Instance.gameObject);
                        commentList.ShowMainLoadingIndicator();
                    }
                }
                else
                {
                    commentList.PopulateWithComments();
                }
            }
            else
            {
                TagsFlow tagsFlow = popup.GetComponentInChildren<TagsFlow>();

                // The tag popup's Cancel and OK buttons get EventManager components at runtime
                // that toggle the enclosing SelectedGalleryItem. Their names match OnClick's Tags
                // branch and the target is already set, so a click only toggles that object.
                if (objectToUse.name == "ScreenTagsNew")
                {
                    EventManager cancelEvent = (EventManager)popup.transform.Find("Button (CancelTags)").gameObject.AddComponent(typeof(EventManager));
                    cancelEvent.clicktype = enuClickType.EnableOrDisableObject;
                    cancelEvent.objectToUse = GetComponentInParent<SelectedGalleryItem>().gameObject;

                    EventManager okEvent = (EventManager)popup.transform.Find("Button (OKTags)").gameObject.AddComponent(typeof(EventManager));
                    okEvent.clicktype = enuClickType.EnableOrDisableObject;
                    okEvent.objectToUse = GetComponentInParent<SelectedGalleryItem>().gameObject;
                }
            }
        }
        
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        void ShowTextInputPopup()
        {
            // Only the report button is handled. The more-options popout closes before the
            // connection check, so it closes even when the report is refused.
            if (gameObject.name == "Button (ReportDesign)")
            {
                AnalyticsManager.Instance.LogEvent("SGI:Button:Report");
                SelectedGalleryItem.Instance.moreButtonPopout.Close();
                if (!SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    var dataLanguage = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(dataLanguage.GetTextValue("ConnectionRequiredTitle"), 
                                                        dataLanguage.GetTextValue("ConnectionError"), "OK");
                    return;
                }
                else
                {
                    PopupManager.Instance.ShowReportPopup(EnuReportPopupType.ReportDesign, DesignManager.Instance.selectedDesign.globalUID);
                }
            }
        }

        /// <summary>
        /// Returns quietly when offline. The author is taken from the first source found: an
        /// enclosing comment, then the open game panel, then the open challenge panel, then the
        /// selected gallery design.
        /// </summary>
        public void ShowUserPopup()
        {
            if (!SocialManager.Instance.m_bIsConnectedToInternet)
                return;

            int userId = 0;
            string username = "";

            GameObject button = gameObject;
            
            Comment comment = transform.GetComponentInParent<Comment>();
            if (comment)
            {
                GameObject p = transform.parent.gameObject;

                userId = comment.commentData.userId;
                username = comment.commentData.username;
            }
            else if (GameBrowser.Instance.selectedGamePanel.activeInHierarchy && GameBrowser.Instance.GetSelectedGame() != null)
            {
                Challenge game = GameBrowser.Instance.GetSelectedGame();
                
                GameObject p = GameBrowser.Instance.selectedGamePanel;

                userId = game.authorId;
                username = game.authorName;
            }
            else if (ChallengeBrowser.Instance.selectedChallengePanel.activeInHierarchy && ChallengeBrowser.Instance.GetSelectedChallenge() != null)
            {
                Challenge challenge = ChallengeBrowser.Instance.GetSelectedChallenge();

                GameObject p = ChallengeBrowser.Instance.selectedChallengePanel;

                userId = challenge.authorId;
                username = challenge.authorName;
            }
            else
            {
                userId = DesignManager.Instance.selectedDesign.authorID;
                username = DesignManager.Instance.selectedDesign.authorName;

                GameObject panel = DesignManager.Instance.selectedGalleryItemRoot;
            }

            //do not show the user popup when it is a signed-out design
            if (userId == 0)
            {
                return;
            }
            GameObject userController = PopupManager.CreatePopup(objectToUse);
            // The popup is moved 5 units down the z axis from where CreatePopup placed it.
            userController.transform.localPosition -= new Vector3(0, 0, 5);
            userController.name = objectToUse.name;

            UserPopup userPopup = userController.GetComponent<UserPopup>();
            userPopup.SetUser(userId, username);
            // Registered on PopupManager, which holds the current user popup.
            PopupManager.Instance.currentUserPopup = userPopup;

            AnalyticsManager.Instance.LogEvent("SGI:Button:UserProfile");
        }

        public void ShowUserPasswordPopup()
        {
            // Uses the same z offset as ShowUserPopup. The popup's component is stored on
            // UserSettings.
            GameObject profileController = PopupManager.CreatePopup(objectToUse);
            profileController.transform.localPosition -= new Vector3(0, 0, 5);
            profileController.name = objectToUse.name;

            UserSettings.Instance.popupPassword = profileController.GetComponent<PopupUserPassword>();
        }

        [System.Obsolete("Really old UI system thing.")]
        void AddNewTag()
        {
            // SendMessage without options requires a receiver, so Unity logs an error if the
            // target has no OnSubmit.
            objectToUse.SendMessage("OnSubmit");
        }

        void Submit()
        {
            GameObject popup = null;

            // Buttons placed under an anchor object use their grandparent as the popup. The anchor
            // check is case-insensitive because of ToLower.
            if ((transform.parent.name.ToLower().Contains("anchor")))
            {
                popup = transform.parent.parent.gameObject;
            }
            else
            {
                popup = transform.parent.gameObject;
            }

            // Only the comments popup is handled. Login is checked before connectivity, and each
            // refusal shows its own message.
            if (popup.name == "ScreenComments")
            {
                if (!SocialManager.IsLoggedIn)
                {
                    LanguageManager data = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(data.GetTextValue("PopupTitle7"), data.GetTextValue("PopupContent8"), data.GetTextValue("ButtonOk"));
                    return;
                }
                else
                if (!SocialManager.IsConnectedToInternet)
                {
                    LanguageManager data = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(data.GetTextValue("PopupTitle7"), data.GetTextValue("ConnectionError"), data.GetTextValue("ButtonOk"));
                    return;
                }

                var commentInput = objectToUse.GetComponent<UIInput>();
                // Whitespace-only input counts as empty. The field is cleared and a warning is
                // shown.
                var value = commentInput.value.Trim();

                if (value != "")
                {
                    DesignInfo designInfo = DesignManager.Instance.selectedDesign;
                    // The timestamp is UTC with milliseconds and uses the invariant culture, so
                    // the format does not change with device locale.
                    string serverDateTime = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                    // A comment replies to the first cached comment, or uses 0 when none are
                    // cached. For example, if the first cached comment has id 57, parentId is 57.
                    int parentId = designInfo.commentList.Count > 0 ? designInfo.commentList[0].id : 0;
                    SocialManager.Instance.AddComment(designInfo.globalUID, serverDateTime, value, parentId, HandleSocialEvents.Instance.gameObject);
                    // The popup is destroyed right after the request is sent, without waiting for
                    // the server's reply.
                    Destroy(popup);
                }
                else
                {
                    commentInput.value = "";

                    var data = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(data.GetTextValue("PopupTitle7"), data.GetTextValue("PopupContent9"), data.GetTextValue("ButtonOk"));
                }
            }
        }

        void ClosePopup()
        {
            // Buttons are grouped by name. For left and right buttons, SimplePopup and
            // TextInputPopup targets get a button message and any other target is destroyed. Only
            // the right-button message is sent with DontRequireReceiver.
            if (gameObject.name == "Button (Left)" || gameObject.name == "Button (TopLeft)" || gameObject.name == "Button (OK)")
            {
                if (objectToUse == null)
                {
                    return;
                }
                else if (objectToUse.GetComponent<SimplePopup>() != null || objectToUse.GetComponent<TextInputPopup>() != null)
                {
                    objectToUse.SendMessage("OnLeftButtonClicked");
                }
                else
                {
                    Destroy(objectToUse);
                }
            }
            else if (gameObject.name == "Button (Right)" || gameObject.name == "Button (TopRight)" || gameObject.name == "Button (Cancel)")
            {
                if (objectToUse == null)
                {
                    return;
                }
                else if (objectToUse.GetComponent<SimplePopup>() != null || objectToUse.GetComponent<TextInputPopup>() != null)
                {
                    objectToUse.SendMessage("OnRightButtonClicked", SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    Destroy(objectToUse);
                }
            }
            else if (gameObject.name == "Button (Center)" || gameObject.name == "Button (TopCenter)")
            {
                // The center, bottom and overlay branches message the target without a null check.
                // The overlay is treated as a right-button press.
                objectToUse.SendMessage("OnCenterButtonClicked");
            }
            else if (gameObject.name == "Button (BottomLeft)")
            {
                objectToUse.SendMessage("OnBottomLeftButtonClicked");
            }
            else if (gameObject.name == "Button (BottomCenter)")
            {
                objectToUse.SendMessage("OnBottomCenterButtonClicked");
            }
            else if (gameObject.name == "Button (BottomRight)")
            {
                objectToUse.SendMessage("OnBottomRightButtonClicked");
            }
            else if (gameObject.name == "Background (Overlay)")
            {
                objectToUse.SendMessage("OnRightButtonClicked");
            }
            else
            {
                // Any other button destroys its target, except PopupPlayback, which is closed by
                // clearing the current gallery item instead.
                if (objectToUse == null)
                {
                    return;
                }
                else if (objectToUse.name == "PopupPlayback")
                {
                    DesignManager.Instance.SetCurrentGalleryItem(null, false);
                }
                else
                {
                    Destroy(objectToUse);
                }
            }
        }

        [System.Obsolete("This is terrible. Find a way to remove this forever.")]
        void HidePanel()
        {
            // The target's click sound is turned off around the forwarded click. SendMessage runs
            // synchronously, so the sound is back on before this method continues.
            if (objectToUse)
            {
                UIPlaySound sound = objectToUse.GetComponent<UIPlaySound>();

                if (sound)
                {
                    sound.enabled = false;
                }

                objectToUse.SendMessage("OnClick");

                if (sound)
                {
                    sound.enabled = true;
                }
            }

            // The min/max panel is refreshed whether or not a target was clicked.
            if (MinMaxPanel.Instance)
            {
                MinMaxPanel.Instance.Refresh();
            }
        }

        void ChangeGallery()
        {
            // A button with a selectable target acts for that sub-gallery button and forces it
            // selected. Otherwise this button acts as the main gallery button.
            bool isMainButton = true;

            var subGalleryButton = gameObject.GetComponent<UIButtonSelectable>();

            if (objectToUse != null && objectToUse.GetComponent<UIButtonSelectable>() != null)
            {
                isMainButton = false;
                subGalleryButton = objectToUse.GetComponent<UIButtonSelectable>();

                if (!subGalleryButton.isSelected)
                {
                    subGalleryButton.ChangeSelection(true);
                }
            }

            // The gallery changes only when the chosen button is selected and differs from the
            // current gallery, so repeat clicks do nothing.
            if (subGalleryButton.isSelected && subGalleryButton != DesignManager.Instance.currentGallery)
            {
                DesignManager.Instance.ChangeGallery(subGalleryButton, isMainButton);
            }
        }

        /// <summary>
        /// With no design passed, it acts on the selected design. The Like event is logged before
        /// the connection check, so offline taps are logged too, unless supressAnalytics is set.
        /// </summary>
        public static void LikeOrUnlikeDesign( DesignInfo _designInfo = null, bool supressAnalytics = false)
        {
            DesignInfo designInfo;
            
            if(_designInfo == null)
            {
                designInfo = DesignManager.Instance.selectedDesign;
            }
            else
            {
                designInfo = _designInfo;
            }

            if (!supressAnalytics)
            {
                AnalyticsManager.Instance.LogEvent("SGI:Button:Like");
            }

            if (SocialManager.IsConnectedToInternet)
            {
                // Liking plays a sound, sends the like and counts a to-do task unless the design
                // is the user's own. Unliking only plays its sound and sends the unlike.
                bool wantsToLike = !designInfo.isLikedByMe;
                if (wantsToLike)
                {
                    MasterAudio.PlaySound("HeartUpLike");
                    SocialManager.Instance.LikeDesign(designInfo.globalUID);

                    if (designInfo.authorID != SocialManager.Instance.m_nUserID)
                    {
                        TODOList.Instance.DidTask(TODOList.Objective.DesignLike, 1, designInfo.globalUID);
                    }
                }
                else
                {
                    MasterAudio.PlaySound("HeartUpUnlike");
                    SocialManager.Instance.UnlikeDesign(designInfo.globalUID);
                }

                // The local state flips before any reply arrives. For example, a design with 10
                // likes that was not liked becomes liked with 11, and its parent's count, if the
                // parent is known locally, also rises by one.
                designInfo.isLikedByMe = !designInfo.isLikedByMe;
                designInfo.likes += designInfo.isLikedByMe ? 1 : -1;
                designInfo.SaveMetadata();

                if (designInfo.parentUID != "")
                {
                    DesignInfo parentDesign = DesignManager.Instance.GetDesign(designInfo.parentUID);

                    if (parentDesign != null)
                    {
                        parentDesign.likes = wantsToLike ? parentDesign.likes + 1 : parentDesign.likes - 1;
                        parentDesign.SaveMetadata();
                    }
                }
            }
            else
            {
                LanguageManager data = LanguageManager.Instance;
                // Offline, the popup title reflects the action the user tried: PopupTitle9 when
                // the design was already liked, PopupTitle8 otherwise.
                PopupManager.Instance.ShowInfoPopup(designInfo.isLikedByMe ? data.GetTextValue("PopupTitle9") : data.GetTextValue("PopupTitle8"), data.GetTextValue("ConnectionError"), data.GetTextValue("ButtonOk"));
            }

            // The UI is refreshed online and offline. Every gallery tile showing the same global
            // id is redrawn, and in competition browsing the heart sprite and button follow the
            // new state.
            if (DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
            {
                SelectedGalleryItem.Instance.RefreshSelectableButtons(designInfo.isLikedByMe);

                foreach (Transform child in DesignManager.Instance.wrapContent.transform)
                {
                    var bic = child.GetComponent<BrowserItemClick>();
                    if (bic.designInfo != null)
                    {
                        if (bic.designInfo.globalUID == designInfo.globalUID)
                        {
                            bic.RefreshDesignInfo(true);
                        }
                    }
                }
            }
            else if (Competition.Instance.browsingCompetitionEntries)
            {
                Competition.Instance.descriptionPanel_heartSprite.spriteName = designInfo.isLikedByMe ? "MAK_Heart Solid" : "MAK_Heart Outline";
                Competition.Instance.descriptionPanel_likeButton.ChangeSelection(designInfo.isLikedByMe);

                if (designInfo.isLikedByMe)
                {
                    // The heart particle is added only when the design becomes liked, and is moved
                    // onto the UILayer so the UI camera draws it.
                    var particle = NGUITools.AddChild(Competition.Instance.descriptionPanel_heartSprite.gameObject, DesignManager.Instance.heartParticlePrefab);
                    DesignManager.Instance.SetLayerRecursively(particle, LayerMask.NameToLayer("UILayer"));
                }
            }
        }

        void FavoriteOrUnfavoriteDesign()
        {
            DesignInfo designInfo = DesignManager.Instance.selectedDesign;

            // isFavoritedRequestRunning is set after a request is sent, so repeat taps are dropped
            // until it is cleared. This class does not clear it or change isFavorited; both depend
            // on the request's outcome.
            if (designInfo.isFavoritedRequestRunning)
            {
                return;
            }

            if (SocialManager.IsLoggedIn)
            {
                if (SocialManager.IsConnectedToInternet)
                {
                    if (designInfo.isFavorited)
                    {
                        SocialManager.Instance.UnfavoriteDesign(designInfo.globalUID, HandleSocialEvents.Instance.gameObject);
                    }
                    else
                    {
                        SocialManager.Instance.FavoriteDesign(designInfo.globalUID, HandleSocialEvents.Instance.gameObject);
                    }
                    designInfo.isFavoritedRequestRunning = true;
                }
                else
                {
                    LanguageManager data = LanguageManager.Instance;
                    // The popup title follows the attempted action: PopupTitle12 when the design
                    // is already a favorite, PopupTitle11 otherwise.
                    PopupManager.Instance.ShowInfoPopup(designInfo.isFavorited ? data.GetTextValue("PopupTitle12") : data.GetTextValue("PopupTitle11"), data.GetTextValue("ConnectionError"), data.GetTextValue("ButtonOk"));
                }
            }
            else
            {
                LanguageManager data = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(designInfo.isFavorited ? data.GetTextValue("PopupTitle12") : data.GetTextValue("PopupTitle11"), data.GetTextValue("PopupContent8"), data.GetTextValue("ButtonOk"));
            }

            if (DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
            {
                // The details buttons are refreshed with false on every path.
                SelectedGalleryItem.Instance.RefreshSelectableButtons(false);
            }
        }

        /// <summary>
        /// Reads the follow state and user id from the open UserPopup. The not-logged-in message
        /// uses PopupContent8, the same content shown for favorites and comments.
        /// </summary>
        void FollowOrUnfollowUser()
        {
            if (SocialManager.IsLoggedIn)
            {
                if (SocialManager.IsConnectedToInternet)
                {
                    if (UserPopup.Instance.isFollowedByMe)
                    {
                        SocialManager.Instance.UnfollowUser(UserPopup.Instance.currentUserId, HandleSocialEvents.Instance.gameObject);
                    }
                    else
                    {
                        SocialManager.Instance.FollowUser(UserPopup.Instance.currentUserId, HandleSocialEvents.Instance.gameObject);
                    }
                }
                else
                {
                    LanguageManager data = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(UserPopup.Instance.isFollowedByMe ? data.GetTextValue("PopupTitle14") : data.GetTextValue("PopupTitle13"), data.GetTextValue("ConnectionError"), data.GetTextValue("ButtonOk"));
                }
            }
            else
            {
                LanguageManager data = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(UserPopup.Instance.isFollowedByMe ? data.GetTextValue("PopupTitle14") : data.GetTextValue("PopupTitle13"), data.GetTextValue("PopupContent8"), data.GetTextValue("ButtonOk"));
            }
        }

        void SetUserInfo()
        {
            // The panel is closed before the user info is saved.
            HidePanel();
            UserSettings.Instance.SaveInfo();
        }

        void LogOut()
        {
            // The event is logged before logout, and the panel is closed afterwards.
            AnalyticsManager.Instance.LogEvent("User:Button:LogOut");
            LoginManager.Instance.LogOut();
            HidePanel();
        }

        /// <summary>
        /// Combines every active MeshFilter under this component's GameObject into textObject's
        /// mesh. GetComponentsInChildren skips inactive objects. Vertices are baked with each
        /// source's local-to-world matrix, and each source is deactivated after it is added.
        /// </summary>
        Transform CombineTextMeshes(GameObject textObject)
        {
            MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
            CombineInstance[] combine = new CombineInstance[meshFilters.Length];

            for (int i = 0; i < meshFilters.Length; i++)
            {
                combine[i].mesh = meshFilters[i].sharedMesh;
                combine[i].transform = meshFilters[i].transform.localToWorldMatrix;
                meshFilters[i].gameObject.SetActive(false);
            }

            // Clearing the mesh and then reading MeshFilter.mesh makes Unity create a fresh Mesh,
            // so the combined geometry goes into a new mesh rather than one that was shared.
            textObject.transform.GetComponent<MeshFilter>().mesh = null;
            textObject.transform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
            textObject.transform.gameObject.SetActive(true);

            return textObject.transform;
        }

        public static void ShowModulePurchasePopup(EnuDesignType type)
        {
            var languageManager = LanguageManager.Instance;
            // Shows the same product-key popup, parented to PopupManager's object, for every
            // design type.
            PopupManager.Instance.ShowNeedKeyPopup(PopupManager.Instance.gameObject, "StlDownloadHaveProductKey");
        }

        public static void ShowExportPopup()
        {
            DesignInfo selectedDesign = DesignManager.Instance.selectedDesign;

            // Signed-out and default users get the connection-required popup. For other users, a
            // design whose type's export flag is false starts the STL export at once; otherwise
            // the download limit is checked.
            if (SocialManager.IsLoggedIn && !SocialManager.IsDefaultUser)
            {
                if (((selectedDesign.designType == EnuDesignType.Shaper || selectedDesign.designType == EnuDesignType.HeroLook) && !SocialManager.Instance.m_bCanExportKeychain)
                    || (selectedDesign.designType == EnuDesignType.Voxel && !SocialManager.Instance.m_bCanExportBlocker))
                {
                    STLExportService.Instance.StartUserSTLExportProcess(DesignManager.Instance.selectedDesign);
                }
                else
                {
                    LanguageManager data = LanguageManager.Instance;

                    // A limit of 0 means unlimited. For example, with a limit of 5 and 5 downloads
                    // the limit popup appears, while a limit of 0 with 40 downloads shows the
                    // get-STL popup.
                    if (SocialManager.Instance.stlLimit > 0 && SocialManager.Instance.stlDownloads >= SocialManager.Instance
                            .stlLimit)
                    {
                        AnalyticsManager.Instance.LogEvent("User:PressGetStlAtLimit");
                        PopupManager.Instance.ShowInfoPopup(data.GetTextValue("PopupTitleStlDownload"),
                            data.GetTextValue("PopupContentStlLimit"),
                            data.GetTextValue("ButtonOk"));
                    }
                    else
                    {
                        PopupManager.Instance.ShowGetStlPopup();
                    }
                }
            }
            else
            {
                LanguageManager data = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(data.GetTextValue("ConnectionRequiredTitle"), data.GetTextValue("ConnectionError"), "OK");
            }
            
            // The send popout closes on every path.
            SelectedGalleryItem.Instance.sendMEButtonPopout.Close();
        }

        /// <summary>
        /// Uses the first object as the base, adds a BooleanRT set to Union, and unions each other
        /// object into it in list order. Entries equal to the base are skipped. The list returned
        /// holds only the base's MeshFilter.
        /// </summary>
        List<MeshFilter> BRTMeshFilterList(List<GameObject> gol)
        {
            List<MeshFilter> newMesesh = new List<MeshFilter>();

            GameObject parent = gol[0];

            BooleanRT rt = parent.AddComponent<BooleanRT>();
            rt.type = BooleanRTLib.BooleanType.Union;
            rt.obj1 = parent.transform;

            foreach (GameObject meshObject in gol)
            {
                if (meshObject != parent)
                {
                    rt.obj2 = meshObject.transform;
                    rt.ExecuteNow();
                }
            }

            newMesesh.Add(parent.GetComponent<MeshFilter>());

            return newMesesh;
        }

    }
}
