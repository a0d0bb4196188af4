/*
 * Drives the design editor's entry path and the gallery UI around it. StartGoToEditor launches the
 * GoToEditor coroutine, which works out the design type and whether the user may edit it, calls
 * ConfigureEditor to switch panels, grids and tabs for that type, and then loads the design:
 * straight away from memory, by a server fetch for the selected design, or after the editor scene
 * loads. Server loads come back either to FinishLoadingDesign, which fills the canvas and ends in
 * FillCanvasComplete, or to RetryLoadingDesign, which maps the receiver object's name back to an
 * editor action. State such as selectedDesign, designLoadReason, currentModule and
 * ownerOfCurrentDesign is shared with other parts of the class and read at several points in this
 * sequence.
 */
using System.Collections;
using CyneRa.PlanetCollabScene.PlanetCameraSystem;
using System.Collections.Generic;
using System.Linq;
using CyneRa.Legacy.OldPlanet;
using CyneRa.Utilities;
using SmartLocalization;
using Battlehub.RTHandles;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyneRa.Legacy
{
    public partial class DesignManager : MonoBehaviour
    {
        /// <summary>
        /// Returns from the gallery to the screen it was opened from: the competition zone when the
        /// module is Competition, otherwise the challenge screen if the user arrived through a
        /// challenge. The home screen cameras are disabled in every case.
        /// </summary>
        public void LeaveGallery()
        {
            if (currentModule == EnuDesignType.Competition)
            {
                // Cleared before the zone is shown, so that later GoToEditor calls send design
                // data requests to the clicked button rather than to the competition object.
                Competition.Instance.browsingCompetitionEntries = false;
                Competition.Instance.DisplayCompetitionZone(true);
            }
            else if (ChallengeManager.Instance.cameThroughChallenge)
            {
                ChallengeManager.Instance.ShowChallengeScreen(false);
            }

            EventManager.EnableHomeScreenCameras(false);
        }

        /// <summary>
        /// In the My Designs view the scope selector is hidden and the owner filter is shown; the
        /// third scope divider is hidden to match the missing scope selector.
        /// </summary>
        public void SetUIBarsToMyDesigns()
        {
            searchScopeOptions.gameObject.SetActive(false);
            searchOwnerOptions.gameObject.SetActive(true);
            searchBox.SetActive(true);
            searchSortOptions.gameObject.SetActive(true);
            searchTypeOptions.gameObject.SetActive(true);
            scopeDividers[0].SetActive(true);
            scopeDividers[1].SetActive(true);
            scopeDividers[2].SetActive(false);

            // Records which view is showing; SetUIBarsToGallery clears it again.
            inMyDesignsView = true;
        }

        /// <summary>
        /// Unlike SetUIBarsToMyDesigns, this only hides the owner filter and leaves the search box,
        /// sort and type options as they were.
        /// </summary>
        public void SetUIBarsToGallery()
        {
            searchOwnerOptions.gameObject.SetActive(false);
            UpdateDesignButtons(false, false);

            inMyDesignsView = false;
        }

        /// <summary>
        /// Refreshes the profile button before checking for a level up.
        /// </summary>
        public void CloseTutorialPrompt()
        {
            UserSettings.Instance.UpdateProfileButton();
            UserSettings.Instance.CheckLevelUp();
        }

        /// <summary>
        /// Hiding is deferred by a coroutine, so a call made in the same frame as
        /// ShowLoadingIndicator still ends with the indicator hidden two frames later.
        /// </summary>
        public void HideLoadingIndicator()
        {
            StartCoroutine(HideLoadingIndicatorAfterDelay());
        }

        IEnumerator HideLoadingIndicatorAfterDelay()
        {
            yield return null;
            yield return null;
            // Unity's overloaded bool test is false once the indicator object has been destroyed
            // during the two frame wait, so the hide step is skipped in that case.
            if (loadingIndicator)
            {
                loadingIndicator.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The indicator is not shown while the camera fader reports a load in progress. The
        /// blackWithNoSpinner argument is not read by this method.
        /// </summary>
        public void ShowLoadingIndicator(bool blackWithNoSpinner = false)
        {
            if (!CameraFader.Instance.LoadingNow)
            {
                loadingIndicator.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Sets up the editor UI for a design type before a design is loaded into it. GoToEditor
        /// calls it once per editor entry with the type and ownership it has worked out. The
        /// ownership flag is kept in ownerOfCurrentDesign, which the next GoToEditor run reads when
        /// it looks up a linked challenge.
        /// </summary>
        public void ConfigureEditor(EnuDesignType designType, bool isDesignOwner)
        {

            ownerOfCurrentDesign = isDesignOwner;

            // back to the 3D probuilder grid
            ReferenceManagerStart.Instance.shape3DGridScrollBar.gameObject.SetActive(designType != EnuDesignType.Planet);


            // Select Energy by default
            if (ReferenceManagerStart.Instance.currentColor == null)
            {
                // Only runs when no colour is selected, so a colour picked in an earlier session
                // is kept.
                ReferenceManagerStart.Instance.SetCurrentColor(ReferenceManagerStart.Instance.paletteButtons[0].transform);
            }


            // The image maker always gets the directional light, unless TurnOnEditorLights returns
            // early for a PlanetMaker game.
            if (SocialManager.Instance.isImageMaker)
            {
                TurnOnEditorLights();
            }

            ShapeManager.Instance.SetMatcapOnPaletteButtons(designType);

            switch (designType)
            {

                case EnuDesignType.Voxel:
                    break;

                case EnuDesignType.Planet:
                    break;

                // Every type other than Voxel and Planet gets a platform size from player
                // preferences. Each dimension defaults to 80 when the preference was never stored,
                // and the values are passed in the order z, x, y.
                default:
                    int x = PlayerPrefs.GetInt("PlatformSizeX", 80); //Width
                    int z = PlayerPrefs.GetInt("PlatformSizeY", 80); //Depth
                    int y = PlayerPrefs.GetInt("PlatformSizeZ", 80); //Height
                    Instance.workspace.SetPlatformSize(z, x, y, designType, false);
                    break;

            }


            // The z-axis input is only shown for voxel designs.
            Instance.workspace.zAxisInputParent.SetActive(designType == EnuDesignType.Voxel);

            // Platform buttons are only available when no game is active.
            Instance.workspace.SetPlatformButtonsActive(GameMaker.Instance.ActiveGame == null);
            // Shaper-family editors, NoModule, Hero and HeroLook share the shape editor UI, so the
            // voxel object is hidden for all of them.
            if (DesignInfo.IsShaperEditor(designType) || designType == EnuDesignType.NoModule || designType == EnuDesignType.Hero || designType == EnuDesignType.HeroLook)
            {
                if (ReferenceManagerEditor.Instance.voxelObject)
                {
                    ReferenceManagerEditor.Instance.voxelObject.SetActive(false);
                }

                if (ReferenceManagerEditor.Instance.platformRoot)
                {
                    // The platform is shown only when the user may edit, is creating a competition
                    // entry, or is outside the Competition module, and only for types below
                    // LoadedHero other than Hero. Hero designs and hero save slots have no
                    // platform.
                    ReferenceManagerEditor.Instance.platformRoot.SetActive((currentModule != EnuDesignType.Competition || (Competition.Instance.CanEditSelectedDesign() || Competition.Instance.creatingNewEntry)) && designType != EnuDesignType.Hero && designType < EnuDesignType.LoadedHero);
                }

                // if they are editing the hero then disable the panel and show the hero editor
                if (designType == EnuDesignType.Hero || designType == EnuDesignType.HeroLook)
                {
                    ReferenceManagerStart.Instance.slidePanel3D.Hide();
                    // The hero panel is only shown for an editable Hero design; HeroLook opens the
                    // hero without it.
                    ReferenceManagerStart.Instance.heroPanel.SetActive(ShouldBeEditable() && designType == EnuDesignType.Hero);

                    if (ReferenceManagerSplash.Instance.editorHero != null)
                    {
                        ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);
                        // Reparents the editor hero under the spawn transform and zeroes its local
                        // position, so it appears exactly at the spawn point.
                        ReferenceManagerSplash.Instance.editorHero.transform.parent = ReferenceManagerSplash.Instance.heroSpawnTransform;
                        ReferenceManagerSplash.Instance.editorHero.transform.localPosition = Vector3.zero;
                    }
                }
                else
                {
                    ReferenceManagerStart.Instance.heroPanel.SetActive(false);
                    // The 3D slide panel is hidden for match replays and image saves even when the
                    // design could be edited.
                    ReferenceManagerStart.Instance.slidePanel3D.SetVisible(ShouldBeEditable() && designLoadReason != DesignLoadReason.matchReplay && designLoadReason != DesignLoadReason.saveImage);
                }

                // Types at or above LoadedHero are hero save slots, so the header shows the slot
                // name instead of the localized module title.
                if (designType >= EnuDesignType.LoadedHero)
                {
                    ReferenceManagerStart.Instance.shapePanelManager.headerLabel.text = HeroEditor.Instance.GetSaveSlotName(designType);
                }
                else
                {
                    ReferenceManagerStart.Instance.shapePanelManager.headerLabel.text = LanguageManager.Instance.GetTextValue("ModuleMenu13");
                }

                // The show/hide parts button is only for save slot types, not for HeroLook.
                HeroEditor.Instance.showHidePartsButton.gameObject.SetActive(designType >= EnuDesignType.LoadedHero && designType != EnuDesignType.HeroLook);

                PopulateAssets.Instance.UpdateGridShapes(designType);

                // Pro training shields are only shown when replaying a match.
                ReferenceManagerStart.Instance.shapePanelManager.proTrainingShields.SetActive(designLoadReason == DesignLoadReason.matchReplay);
            }
            else if (designType == EnuDesignType.Voxel)
            {
                ReferenceManagerStart.Instance.heroPanel.SetActive(false);
                if (ReferenceManagerEditor.Instance.voxelObject)
                {
                    ReferenceManagerEditor.Instance.voxelObject.SetActive(true);
                }

                if (ReferenceManagerEditor.Instance.platformRoot)
                {
                    // Unlike the shape branch, a voxel platform in the Competition module needs
                    // CanEditSelectedDesign; creating a new entry does not count here.
                    ReferenceManagerEditor.Instance.platformRoot.SetActive((currentModule != EnuDesignType.Competition || Competition.Instance.CanEditSelectedDesign()));
                }

                // The voxel tool panel slides in only for the owner on a normal load. A replay,
                // template edit or any other load reason leaves it hidden.
                bool shouldVoxelSlidePanelBeVisible = isDesignOwner && designLoadReason == DesignLoadReason.normal;

                ReferenceManagerStart.Instance.SwitchVoxelPanel(false);

                ReferenceManagerStart.Instance.slidePanelVoxel.gameObject.SetActive(shouldVoxelSlidePanelBeVisible);

                // A slide is only started when the panel's pending visibility differs from the
                // wanted one, so repeated calls do not slide it back and forth.
                if (shouldVoxelSlidePanelBeVisible != ReferenceManagerStart.Instance.slidePanelVoxel.WillBeVisible)
                {
                    ReferenceManagerStart.Instance.slidePanelVoxel.StartSliding();
                }

                if (UIPanel3D != null)
                {
                    UIPanel3D.SetActive(true);
                }
            }
            else if (designType == EnuDesignType.Planet)
            {
                PlanetManager.Instance.SetPlanetActive(true);
            }

            // Activate/Deactivate base objects for dimensions and bounding box
            foreach (GameObject barObject in ReferenceManagerEditor.Instance.baseBoundsBars)
            {
                // A bar is shown for every voxel design, or for a Shaper design only when it is
                // one of the shaper bars and the print area is visible. In both cases it stays
                // hidden for the image maker and while the planet root is active. Example: a Voxel
                // design with no planet showing turns on every bar, while a Shaper design with the
                // print area hidden turns off all of them.
                barObject.SetActive((designType == EnuDesignType.Voxel ||
                                     (designType == EnuDesignType.Shaper
                                      && ReferenceManagerEditor.Instance.boundBarsForShaper.Contains(barObject) && Instance.workspace.printAreaVisible))
                                    && !SocialManager.Instance.isImageMaker
                                    && (PlanetManager.Instance == null || !PlanetManager.Instance.planetRoot.activeSelf));
            }

            // The four loops below show the blocker dimension labels and axis markers only for
            // voxel designs.
            foreach (UILabel blockerDimensionsLabel in ReferenceManagerEditor.Instance.blockerDimensionsLabels)
            {
                blockerDimensionsLabel.gameObject.SetActive(designType == EnuDesignType.Voxel);
            }
            foreach (GameObject blockerDimensionsX in ReferenceManagerEditor.Instance.blockerDimensionsX)
            {
                blockerDimensionsX.SetActive(designType == EnuDesignType.Voxel);
            }
            foreach (GameObject blockerDimensionsY in ReferenceManagerEditor.Instance.blockerDimensionsY)
            {
                blockerDimensionsY.SetActive(designType == EnuDesignType.Voxel);
            }
            foreach (GameObject blockerDimensionsZ in ReferenceManagerEditor.Instance.blockerDimensionsZ)
            {
                blockerDimensionsZ.SetActive(designType == EnuDesignType.Voxel);
            }

            // make sure that if the user is looking at a shape on the right that, even if they jump to the planet module that goes up in the middle of nowhere and clicks on the planet
            // that it doesnt zoom them in and freak out.
            if (PlanetManager.Instance == null || !PlanetManager.Instance.planetRoot.activeSelf) {
                // Moves the orbit camera's target back to the world origin.
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().target.position = Vector3.zero;
            }


            // Tab Buttons
            ReferenceManagerStart.Instance.presentationTabButton.gameObject.SetActive(designType == EnuDesignType.Shaper && designLoadReason == DesignLoadReason.normal);

            // True only when a challenge is active, its idx is 0 and the type is at or above
            // LoadedHero; in that case the challenge tab stays hidden even though a challenge is
            // active.
            bool isShaperAndFinishOnly = (ChallengeManager.Instance.activeChallenge != null) && (ChallengeManager.Instance.activeChallenge.idx == 0) && !(designType < EnuDesignType.LoadedHero);
            ReferenceManagerStart.Instance.challengeTabButton.gameObject.SetActive(ChallengeManager.Instance.activeChallenge != null && !isShaperAndFinishOnly);
            // The print shop tab needs a Shaper design on a normal load with no game running.
            ReferenceManagerStart.Instance.printShopTab.gameObject.SetActive(designType == EnuDesignType.Shaper && designLoadReason == DesignLoadReason.normal && !GameMaker.IsGameActive);

            ReferenceManagerStart.Instance.arTabButton.gameObject.SetActive(ARManager.DoesDesignTypeShowAR(designType) && designLoadReason == DesignLoadReason.normal);

            // Runs after every tab's visibility has been set.
            ResetEditorTabPosition();
        }

        /// <summary>
        /// The directional light is left as it is while a PlanetMaker game is active.
        /// </summary>
        public void TurnOnEditorLights()
        {
            if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame is PlanetMaker)
                return;

            ReferenceManagerEditor.Instance.directionalLighting.SetActive(true);
        }

        /// <summary>
        /// Finds the hero design to use. For the image maker this is the product creator's current
        /// design. Otherwise it is the temporary hero if one is being edited, else the first owned
        /// design that is a Hero and not deleted. If none is found, or the image maker has no
        /// product creator, it returns null.
        /// </summary>
        public DesignInfo GetUserHero()
        {
            if (!SocialManager.Instance.isImageMaker)
            {
                if (LoginManager.Instance.EditingTempHero)
                {
                    return LoginManager.Instance.TempHeroData;
                }
                else
                {
                    // With several non-deleted heroes, the result depends on the dictionary's
                    // enumeration order.
                    foreach (DesignInfo design in ownedDesigns.Values)
                    {
                        if (!design.isDeleted && design.designType == EnuDesignType.Hero)
                        {
                            return design;
                        }
                    }
                }
            }
            else if (ProductCreator.Instance != null)
            {
                return ProductCreator.Instance.currentDesign;
            }

            return null;
        }

        /// <summary>
        /// Switches from the home screen to the editor cameras and hides the selected gallery item,
        /// then fills the canvas asynchronously. FillCanvasComplete is the callback that ends the
        /// editor entry.
        /// </summary>
        public void FinishLoadingDesign()
        {
            EventManager.EnableHomeScreenCameras(false);
            EventManager.EnableEditorCameras(true);
            if (Instance.selectedGalleryItemRoot.activeSelf)
            {
                Instance.selectedGalleryItemRoot.SetActive(false);
            }

            ShapeManager.Instance.StartFillCanvas(FillCanvasComplete);
        }

        /// <summary>
        /// Completes the load with success, then clears gettingMeshesForDesign so another mesh
        /// fetch for a design can begin.
        /// </summary>
        public void FillCanvasComplete()
        {
            FinishGoingToEditor(true);
            gettingMeshesForDesign = false;
        }

        /// <summary>
        /// Starts the editor again for a design whose data has arrived, choosing the action from
        /// the receiver's name. Example: "Button (Copy)" gives Customise. "challenge_manager" gives
        /// Customise when the design is locked or written by someone else, and Edit otherwise
        /// through the "challenge_" prefix. A name starting with "Game" gives Customise during a
        /// template edit and Edit otherwise. The order of the branches therefore matters.
        /// </summary>
        public void RetryLoadingDesign(GameObject receiver, DesignInfo designInfo = null)
        {
            // A linked voxel design with challenge type 5 is opened under the first game, whatever
            // the receiver is.
            if (designInfo != null && designInfo.designType == EnuDesignType.Voxel && designInfo.linkedId > 0 && designInfo.challengeType == 5)
            {
                // Load voxels under challenge
                GameMaker.Instance.ActiveGame = GameMaker.Instance.games[0];
                StartGoToEditor("Edit", receiver);
            }
            else if (receiver.name == "copy_me" || receiver.name.Contains("Customise") || receiver.name == "Button (Expand)" || receiver.name == "competition_manager" ||
                     (receiver.name == "challenge_manager" && designInfo != null && (designInfo.locked || designInfo.authorID != SocialManager.Instance.m_nUserID)) ||
                     receiver.name == "Button (Copy)" || (receiver.name.StartsWith("Game") && designLoadReason == DesignLoadReason.editTemplate))

            {
                StartGoToEditor("Customise", receiver);
            }
            else if (receiver.name == "Button (Edit)" || receiver.name.StartsWith("challenge_") || receiver.name == "User Settings" || receiver.name == "Button (Replay)" || receiver.name == "Button (AR)" ||
                     receiver.name.StartsWith("Game"))
            {
                StartGoToEditor("Edit", receiver);
            }
            else
            {
                // Receivers matching none of the names fall through to the save dialog if the
                // shape editor is enabled.
                if (ShapeEditor.IsShapeEditorEnabled)
                {
                    ShapeEditor.Instance.ShowSaveDialog();
                }

                
                if (!ShapeEditor.IsShapeEditorEnabled && SocialManager.Instance.isImageMaker)
                {
                    Debug.LogError("Removed SaveToDisk here");
                }
            }
        }

        /// <summary>
        /// Called when the user opens a design to edit it. Selects the module then loads the design into it.
        /// </summary>
        public void StartGoToEditor(string action, GameObject button = null, bool showChallengeDescription = false, EnuDesignType setModule = EnuDesignType.NoModule, bool preserveCamera = false)
        {
            // The coroutine runs on this component, so disabling or destroying it stops the editor
            // entry partway.
            StartCoroutine(GoToEditor(action, button, showChallengeDescription, setModule, preserveCamera));
        }

        /// <summary>
        /// Runs the whole editor entry over several frames. It settles the action, clears
        /// notification flags, and finds the design type and ownership from the selected design,
        /// the last edited design or a new design. It then configures the editor, loads or requests
        /// the design data, waits two frames and refreshes the owner's panels and the undo/redo
        /// buttons.
        /// </summary>
        IEnumerator GoToEditor(string action, GameObject button, bool showChallengeDescription, EnuDesignType setModule, bool preserveCamera)
        {
            // Sketch designs cannot be loaded here: Create drops the sketch and starts a new
            // design, and any other action ends the coroutine before anything is changed.
            if (selectedDesign != null && selectedDesign.designType == EnuDesignType.Sketch)
            {
                if (action == "Create")
                {
                    selectedDesign = null;
                }
                else
                {
                    DebugLogUtils.LogErrorRelease("Unable to load sketch design using GoToEditor, loading aborted...");
                    yield break;
                }
            }

            // HeroLook designs are always opened as a copy, so Edit becomes Customise.
            if (selectedDesign != null && selectedDesign.designType == EnuDesignType.HeroLook && action == "Edit")
            {
                action = "Customise";
            }

            if (SelectedGalleryItem.Instance)
            {
                // Game kit challenges skip the full screen loading indicator and its two frame
                // wait.
                if (ChallengeManager.Instance.activeChallenge == null || ChallengeManager.Instance.activeChallenge.challengeType != Challenge.ChallengeType.gameKit)
                {
                    SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();

                    if (SocialManager.IsConnectedToInternet) { SocialManager.Instance.GenerateStorageToken(); }

                    yield return null;
                    yield return null;
                }
            }

            // The drawers are filled here unless social data is still on its way or a temporary
            // hero is being edited; later code shows shape loading indicators while they are still
            // empty.
            if (!PopulateAssets.Instance.hasPopulatedDrawers && !HandleSocialEvents.Instance.IsWaitingForData && !LoginManager.Instance.EditingTempHero)
            {
                PopulateAssets.Instance.PopulateItemsInDrawers();
            }

            if (NotificationsManager.Instance != null)
            {
                if (NotificationsManager.Instance.cameThroughNotification)
                {
                    NotificationsManager.Instance.cameThroughNotification = false;
                }

                if (NotificationsManager.Instance.messageScroller.selectedNotification)
                {
                    NotificationsManager.Instance.messageScroller.selectedNotification = false;
                }
            }

            bool isDesignOwner = false;

            var designType = EnuDesignType.NoModule;

            // Both Customise and Edit need a selected design. Without one, the action falls
            // through to the Resume check and then to Create.
            if (selectedDesign != null && (action == "Customise" || action == "Edit"))
            {
                // A challenge type and linked id above -1 mark a challenge link, and -1 marks no
                // link, as the unlinking below shows.
                if (selectedDesign.challengeType > -1 && selectedDesign.linkedId > -1 && !HeroEditor.Instance.leavingCustomPart)
                {
                    Challenge linkedChallenge = null;

                    // Type 3 links to a custom challenge, which is fetched and awaited first. It
                    // stays null if the fetch does not add it to customChallenges.
                    if (selectedDesign.challengeType == 3)
                    {
                        yield return StartCoroutine(ChallengeManager.Instance.GetCustomChallenge(selectedDesign.linkedId));
                        if (ChallengeManager.Instance.customChallenges.ContainsKey(selectedDesign.linkedId))
                        {
                            linkedChallenge = ChallengeManager.Instance.customChallenges[selectedDesign.linkedId];
                        }
                    }
                    else
                    {
                        linkedChallenge = ChallengeManager.Instance.GetChallengeByDesignId(selectedDesign.globalUID);
                        // The fallback load is only tried when the previous ConfigureEditor call
                        // recorded the user as owner.
                        if (linkedChallenge == null && ownerOfCurrentDesign)
                        {
                            linkedChallenge = ChallengeManager.Instance.LoadChallenge(selectedDesign.challengeType, selectedDesign.linkedId);
                        }
                    }

                    if (linkedChallenge != null)
                    {
                        // The link is removed and saved when the design's type no longer matches
                        // the challenge's module.
                        if (selectedDesign.designType != linkedChallenge.module)
                        {
                            // If the user has changed the module type since the challenge was made, unlink this
                            selectedDesign.linkedId = -1;
                            selectedDesign.linkedTitle = string.Empty;
                            selectedDesign.challengeType = -1;
                            selectedDesign.SaveMetadata(true);
                        }
                        else if (!ChallengeManager.Instance.cameThroughChallenge && selectedDesign.designType != EnuDesignType.Hero)
                        {
                            ChallengeManager.Instance.activeChallenge = linkedChallenge;
                        }
                    }
                }

                designType = selectedDesign.designType;
                // && binds tighter than ||, so the user owns the design when a temporary hero is
                // being edited, when they are the author and are customising or the design is
                // unlocked, or when the active game is a tutorial. Example: an author editing a
                // locked design is not the owner, but customising it they are.
                isDesignOwner = LoginManager.Instance.EditingTempHero ||
                                selectedDesign.authorID == SocialManager.Instance.m_nUserID && (action == "Customise" || !selectedDesign.locked) ||
                                (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.tutorial);

                if (designType == EnuDesignType.Hero || designType == EnuDesignType.HeroLook)
                {
                    // Puts the editor hero on the hidden hero layer while a hero design loads.
                    NGUITools.SetLayer(ReferenceManagerSplash.Instance.editorHero.gameObject, LayerMask.NameToLayer(HeroEditor.Instance.hiddenHeroMask));
                }
                HeroEditor.Instance.leavingCustomPart = false;
            }
            else if (action == "Resume" && ShapeManager.Instance.lastEditedDesignId != "")
            {
                // Resume reads the last edited id from ShapeManager; unlike Edit, the challenge
                // found here is always made active.
                Challenge linkedChallenge = null;

                if (selectedDesign != null && selectedDesign.challengeType == 3)
                {
                    yield return StartCoroutine(ChallengeManager.Instance.GetCustomChallenge(selectedDesign.linkedId));
                    if (ChallengeManager.Instance.customChallenges.ContainsKey(selectedDesign.linkedId))
                    {
                        linkedChallenge = ChallengeManager.Instance.customChallenges[selectedDesign.linkedId];
                    }
                }
                else if (selectedDesign != null)
                {
                    linkedChallenge = ChallengeManager.Instance.GetChallengeByDesignId(selectedDesign.globalUID);
                    if (linkedChallenge == null)
                    {
                        linkedChallenge = ChallengeManager.Instance.LoadChallenge(selectedDesign.challengeType, selectedDesign.linkedId);
                    }
                }

                if (linkedChallenge != null)
                {
                    ChallengeManager.Instance.activeChallenge = linkedChallenge;
                }

                // GetDesign is called more than once for the same id. A null result would throw
                // on any of these lines.
                designType = GetDesign(ShapeManager.Instance.lastEditedDesignId).designType;
                isDesignOwner = GetDesign(ShapeManager.Instance.lastEditedDesignId).authorID == SocialManager.Instance.m_nUserID && (action == "Customise" || !(selectedDesign ?? GetDesign(ShapeManager.Instance.lastEditedDesignId)).locked);
            }
            else
            {
                // Creating a new design uses setModule when given, otherwise the current module,
                // and the user always owns it.
                selectedDesign = null;
                designType = setModule != EnuDesignType.NoModule ? setModule : currentModule;
                action = "Create";
                isDesignOwner = true;
            }

            // Configures the editor before any load begins.
            ConfigureEditor(designType, isDesignOwner);
            if (!PopulateAssets.Instance.hasPopulatedDrawers)
            {
                if (DesignInfo.IsShaperEditor(designType) && ShapePanelManager.Instance != null)
                {
                    ShapePanelManager.Instance.shapesLoadingIndicator.SetActive(true);
                }
                else if (designType == EnuDesignType.Voxel && VoxelPanelManager.Instance != null)
                {
                    VoxelPanelManager.Instance.shapesLoadingIndicator.SetActive(true);
                }
            }

            if (designType == EnuDesignType.Hero)
            {
                HeroEditor.Instance.MakeHeroPartsClickable();
            }

            DesignInfo canvasInfo = null;
            // Reuses a copy in the design collection whose data is already loaded; a fetch is only
            // needed when neither copy has its data.
            if (action == "Customise" || action == "Edit")
            {
                canvasInfo = selectedDesign;
                // Customising counts as copying someone else's design, except when the load is for
                // playing a game.
                if (action == "Customise" && designLoadReason != DesignLoadReason.playGame)
                {
                    duplicatedOthersDesign = true;
                }

                // Check there is not another design in the collection thats loaded.

                if (!canvasInfo.isDataLoaded)
                {
                    DesignInfo syncedCopy = GetDesign(canvasInfo.globalUID);
                    if (syncedCopy != null && syncedCopy.isDataLoaded)
                    {
                        canvasInfo = syncedCopy;
                    }
                }

                // Offline, a Hero design can still open from its local hero data.
                bool shouldUseLocalDataWhenOffline = !SocialManager.IsConnectedToInternet && canvasInfo.designType == EnuDesignType.Hero && canvasInfo.heroData != null;

                if (canvasInfo.isDataLoaded || shouldUseLocalDataWhenOffline)
                {
                    if (ShapeManager.Instance != null)
                    {
                        bool loadSuccessful = ShapeManager.Instance.LoadDesign(canvasInfo, button, null, canvasInfo.designType, action == "Customise");
                        FinishGoingToEditor(loadSuccessful);
                    }
                    else
                    {
                        // Without a ShapeManager the editor scene is not loaded yet, so the load
                        // is handed to LoginManager to run after that scene loads.
                        ShowLoadingIndicator();
                        LoginManager.Instance.SetDesignToLoadAfterLoadingEditorScene(button, canvasInfo.designType);
                    }

                }
                else
                {
                    // A fetch is started and this coroutine does not wait for it. While
                    // competition entries are being browsed, the Competition object receives the
                    // data instead of the button.
                    if (!Competition.Instance.browsingCompetitionEntries)
                    {
                        SocialManager.Instance.GetDesignData(canvasInfo.globalUID, button);
                    }
                    else
                    {
                        SocialManager.Instance.GetDesignData(canvasInfo.globalUID, Competition.Instance.gameObject);
                    }
                }
            }
            else if (action == "Resume" && ShapeManager.Instance.lastEditedDesignId != "")
            {
                canvasInfo = GetDesign(ShapeManager.Instance.lastEditedDesignId);
                bool loadSuccessful = ShapeManager.Instance.LoadDesign(canvasInfo, button, null);
                FinishGoingToEditor(loadSuccessful);
            }
            else
            {
                GameObject managerButton = gameObject;

                if (ShapeManager.Instance != null)
                {
                    if (designType == EnuDesignType.Hero || designType == EnuDesignType.HeroLook)
                    {
                        // Waits frame by frame until the editor hero exists; the coroutine stays
                        // suspended until it is assigned.
                        while (ReferenceManagerSplash.Instance.editorHero == null)
                        {
                            yield return null;
                        }
                        canvasInfo = ShapeManager.Instance.GetDesign();
                        bool loadSuccessful = ShapeManager.Instance.LoadDesign(canvasInfo, ChallengeManager.Instance.gameObject, null);
                        FinishGoingToEditor(loadSuccessful);
                    }
                    else
                    {
                        // A new non-hero design is loaded with no design info, as a copy, and can
                        // keep the current camera.
                        bool loadSuccessful = ShapeManager.Instance.LoadDesign(null, managerButton, null, designType, true, preserveCamera: preserveCamera);
                        FinishGoingToEditor(loadSuccessful);
                    }
                }
                else
                {
                    ShowLoadingIndicator();
                    LoginManager.Instance.SetDesignToLoadAfterLoadingEditorScene(managerButton, designType);
                }
                // Every Create path marks the design as not coming from the gallery.
                designFromGallery = false;
            }

            // Waits two frames after the load call before refreshing the owner's panels.
            yield return null;
            yield return null;

            // Owner-only panel refreshes run outside the Competition module, or inside it only
            // when the selected design may be edited.
            if (currentModule != EnuDesignType.Competition || Competition.Instance.CanEditSelectedDesign())
            {
                if (isDesignOwner)
                {

                    if (designType == EnuDesignType.Voxel)
                    {
                        // Reselects the current colour in the voxel terrain tools so they match
                        // the palette.
                        Singleton<World>.Instance.modifyTerrain.SelectColour(ReferenceManagerStart.Instance.currentColor, true);
                        if (VoxelPanelManager.Instance != null)
                        {
                            VoxelPanelManager.Instance.RefreshUserCategories();
                        }

                        ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().HandleDesignBoundsVisibilty();
                    }
                    else if (designType != EnuDesignType.Planet)
                    {
                        ReferenceManagerStart.Instance.shapePanelManager.RefreshUserCategories();
                        ReferenceManagerStart.Instance.shapePanelManager.SetFinishSkin(designType);
                    }
                }
            }

            if (canvasInfo != null)
            {
                Debug.LogWarning("Design " + canvasInfo.globalUID + (canvasInfo.isSynced ? " is synced" : " isnot synced"));
            }

            // Both undo/redo sets are refreshed whatever the design type.
            ShapeManager.Instance.RefreshUndoRedoClearButtons();

            Singleton<World>.Instance.modifyTerrain.RefreshUndoRedoClearButtons();

            if (ShapePanelManager.Instance)
            {
                // Shaper-only buttons are enabled exactly when the type is a shaper editor.
                ShapePanelManager.Instance.EnableDisableShaperExclusiveButtons(DesignInfo.IsShaperEditor(designType));
            }
        }

        /// <summary>
        /// Maps the integer codes 2, 3, 8 and 9 to fixed module names; any other code gives an
        /// empty string.
        /// </summary>
        public string GetDeprecatedModuleName(int designTypeInt)
        {
            // These are deprecated modules, return the text otherwise we won't be able to open the saved designs from deprecated mods
            switch (designTypeInt)
            {
                case 2:
                    return "Doodler";
                case 3:
                    return "Character";
                case 8:
                    return "Toy Designer";
                case 9:
                    return "Cogger";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Empties the searched and featured designs, then puts the selected design back into the
        /// search results when a gallery item is still selected, before resetting the gallery.
        /// </summary>
        public void ClearGalleryItems()
        {
            ClearSearchedDesigns();
            ClearFeaturedDesigns();

            // If we still have our selected design after clearing (which it is if we've only just opened the gallery) then add it to the search
            if (selectedDesign != null && selectedGalleryItem != null)
            {
                searchedDesigns.Add(selectedDesign);
            }
            ResetGallery();

            // previousGallery is only overwritten when a gallery is open, so calling this twice
            // keeps the gallery from before the first call.
            if (currentGallery != null)
            {
                previousGallery = currentGallery;
            }

            currentGallery = null;
        }
    }


}
