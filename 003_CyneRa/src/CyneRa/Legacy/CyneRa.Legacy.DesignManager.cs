/*
 * Part of the design manager that drives the editor's tab bar, whole-canvas group selection and
 * the Finish flow for a design. SetVisibleTab shows or hides each tab's panel by sending Doozy
 * show and hide events, and it starts or stops AR and print checks as the user enters or leaves
 * tabs. The Finish button runs CompleteDesignButtonPressed, which can stop early: for a hero part
 * edit, for a paused game, for an empty design, or with a "wait" popup whose answer comes back
 * through DoSomeMoreDesign. Past those checks it closes challenge, AR and webcam state and opens
 * the competition or the regular finish panel. CurrentFinishPanel then picks whichever panel is in
 * use, and the cancel and end calls act on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using UnityEngine;
using Custom.Tool;
using CyneRa.PrintCheck;
using MEC;
using SmartLocalization;
using Doozy.Engine.UI;
using Color = UnityEngine.Color;

namespace CyneRa.Legacy
{
    public partial class DesignManager : MonoBehaviour
    {
        /// <summary>
        /// Null has the same underlying value as None, so a phase set to None also compares equal
        /// to Null.
        /// </summary>
        public enum FadingPhase{
            None,
            FadeToBlack,
            FadeBackIn,
            // The back button checks for no fade under this name.
            Null = None
        };

        /// <summary>
        /// In this part, playGame keeps the challenge panel hidden on the Challenge tab, and
        /// matchReplay keeps the tab buttons shielded.
        /// </summary>
        public enum DesignLoadReason{
            normal,
            saveImage,
            recordVideo,
            showReplay,
            doAR,
            playGame,
            editTemplate,
            matchReplay,
            editAsNew,
            none,
            userDesign,
            Editor
        };

        public int gallerySearchLimit = 30;
        public float backgroundColourCorrection = 0.1f;
        [HideInInspector] public string waitingOnHeroLookUid = "";

        public string currentResultsForText = "";
        public string currentSearchDescription = "";

        public int currentModulePopupIndex = 2;

        public OrderedDict<string, DesignInfo> ownedDesigns = new OrderedDict<string, DesignInfo>(); //modified when fetching gallery items
        public List<DesignInfo> searchedDesigns = new List<DesignInfo>(); //modified when fetching gallery items
        public enum GalleryType{
            Regular,
            Hero,
            New,
            // The regular gallery under the name the design type popup gives it (ButtonPopup.cs:186, 417).
            Rubix = Regular
        }

        public List<DesignInfo> previewedDesigns = new List<DesignInfo>(); //modified when fetching gallery items

        public List<DesignInfo> featuredDesigns = new List<DesignInfo>(); //All ready made designs get manipulated in here for the Gallery
        public int totalFeaturedDesigns = -1;


        public List<DesignInfo> recentlyUsedDesigns = new List<DesignInfo>(); //for robot builder
        public LinkedList<string> recentlyUsedDesignKeys = new LinkedList<string>();

        [HideInInspector] public List<GameObject> browserItemList = new List<GameObject>(); //For all designs, gallery, ready to print, educational, fun, favorites.
        [HideInInspector] public List<DesignInfo> localDesignList = new List<DesignInfo>();//For the "most recent" designs

        [HideInInspector] public EnuDesignType currentModule = EnuDesignType.NoModule;

        [HideInInspector] public Vector2 locationForNewDesign = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
        [HideInInspector] public string actionForNewDesign = "";

        public int currentGalleryEndIndex = 16;

        /// <summary>
        /// Holds IEnumerator routines rather than running coroutines directly.
        /// </summary>
        List<System.Collections.IEnumerator> _showDesignsIEnumerators = new List<IEnumerator>();

        public int thisGalleryCompleteItemCount = -1;

        string previousSearchOptions = "";

        public float cameraSpinSpeed = 20;

        /// <summary>
        /// Five minutes, checked against the design's creation time when a curriculum or autoPass
        /// challenge is finished.
        /// </summary>
        TimeSpan minimumEffortTime = new TimeSpan(0,5,0);

        public enum TabType{
            Tools,
            Workspace,
            Challenge,
            Presentation,
            AR,
            PrintShop
        }

        public void SetVisibleTab(TabType tabType, bool visuallySelect = true)
        {
            // With no design loaded the type becomes -1; since -1 is below 100, the workspace tab
            // button further down stays visible.
            EnuDesignType designType = ShapeManager.Instance.GetDesign() == null ? (EnuDesignType)(-1) : (EnuDesignType)ShapeManager.Instance.GetDesign().designType;

            // An open shape category panel is closed on every tab switch; a voxel design instead
            // closes its own category panel and refreshes the block size panel.
            if (DesignInfo.IsShaperEditor(designType) && ShapePanelManager.Instance != null && ShapePanelManager.Instance.categoryRootPanel.activeSelf)
            {
                ShapePanelManager.Instance.CloseCategoryPanel();
            }
            else if (designType == EnuDesignType.Voxel)
            {
                if(VoxelPanelManager.Instance != null && VoxelPanelManager.Instance.categoryRootPanel.activeSelf){
                    VoxelPanelManager.Instance.CloseCategoryPanel();
                }
                // The block size panel shows only on the Tools tab, and only when no game is
                // active.
                ReferenceManagerStart.Instance.blockSizePanel.SetActive(tabType == TabType.Tools && GameMaker.Instance.ActiveGame == null);
            }

            // Any GameKit item selection is cleared whenever a tab is set, even when the new tab
            // is the current one.
            if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame is GameKit){
                ((GameKit)(GameMaker.Instance.ActiveGame)).DeselectItemObject();
            }

            // Only design types whose numeric value is below 100 get a workspace tab.
            ReferenceManagerStart.Instance.workspaceTabButton.gameObject.SetActive((int)designType < 100);
            
            if(tabType == TabType.Workspace){
                Doozy.Engine.GameEventMessage.SendEvent("ShowWorkspace");
            }else{
                Doozy.Engine.GameEventMessage.SendEvent("HideWorkspace");
            }

            ReferenceManagerStart.Instance.challengePanel.SetActive(tabType == TabType.Challenge && designLoadReason != DesignLoadReason.playGame);

            if(tabType == TabType.AR){
                Doozy.Engine.GameEventMessage.SendEvent("ShowAR");
                // Entering the AR tab starts AR by itself only in the auto-enable mode and only
                // when AR is stopped; otherwise the state is left as the user set it.
                if (ARManager.Instance.arMode == ARManager.ARMode.NoEditingAutoEnableWithTab && ARManager.Instance.arState == ARManager.ARState.Stopped) {
                    ARManager.Instance.ToggleActiveState(true);
                }
            }else{
                Doozy.Engine.GameEventMessage.SendEvent("HideAR");
            }

            // Leaving AR for another tab turns AR off if the target is PrintShop or the AR mode's
            // value is not 0. In mode 0, switching from AR to Tools leaves AR running.
            if (ARManager.Instance.isAREnabled && tabType != TabType.AR && (tabType == TabType.PrintShop || (int)ARManager.Instance.arMode != 0)) {
                ARManager.Instance.ToggleActiveState(false);
            }

            // The presentation panel opens only for Shaper designs, so picking the Presentation
            // tab for a Voxel design sends HidePresentation.
            bool showPresentation = tabType == TabType.Presentation && designType == EnuDesignType.Shaper;
            if (showPresentation){
                Doozy.Engine.GameEventMessage.SendEvent("ShowPresentation");
            }else{
                Doozy.Engine.GameEventMessage.SendEvent("HidePresentation");
            }

            if(tabType == TabType.PrintShop){
                Doozy.Engine.GameEventMessage.SendEvent("ShowPrintShop");
            }else{
                // Leaving the print shop cancels a running print check so it does not go on in the
                // background.
                if(PrintCheckFSM.IsPrintCheckInProgress){
                    PrintCheckFSM.Instance.CancelPrintCheck();
                }
                Doozy.Engine.GameEventMessage.SendEvent("HidePrintShop");
            }

            // The NGUI shield covers the tools underneath while a full panel is up: presentation
            // (when shown), AR, Workspace or PrintShop. On Tools and Challenge it stays off.
            ReferenceManagerStart.Instance.presentationPanelNGUIShield.gameObject.SetActive(showPresentation || tabType == TabType.AR || tabType == TabType.Workspace || tabType == TabType.PrintShop);

            if(tabType != TabType.Challenge){
                ChallengeManager.Instance.challengeGetStartedButton.SetActive(false);
            }

            if(tabType != TabType.Presentation){
                PopupGenerator.HidePopup("EditorMessagePopup");
            }

            // With visuallySelect false, the panels switch but the tab button highlights keep
            // their current state.
            if (visuallySelect){

                ReferenceManagerStart.Instance.toolsTabButton.ChangeSelection(tabType == TabType.Tools);
                ReferenceManagerStart.Instance.workspaceTabButton.ChangeSelection(tabType == TabType.Workspace);
                ReferenceManagerStart.Instance.challengeTabButton.ChangeSelection(tabType == TabType.Challenge);
                ReferenceManagerStart.Instance.presentationTabButton.ChangeSelection(tabType == TabType.Presentation);
                ReferenceManagerStart.Instance.arTabButton.ChangeSelection(tabType == TabType.AR);
                ReferenceManagerStart.Instance.printShopTab.ChangeSelection(tabType == TabType.PrintShop);
            }
        }

        /// <summary>
        /// A shield is left off only when its direct parent is the given button's transform.
        /// Shields nested deeper under that button stay on.
        /// </summary>
        public void ShieldTabButtonsExceptOne(GameObject activeTabButton)
        {
            foreach(var shield in ReferenceManagerStart.Instance.tabShields){
                shield.SetActive(shield.transform.parent != activeTabButton.transform);
            }
        }

        /// <summary>
        /// A request to lift the shields is turned into keeping them while a popup tutorial is
        /// active or a match replay is loaded.
        /// </summary>
        public void ToggleShieldOnTabButtons(bool active)
        {
            if(!active){
                if(PopupTutorials.Instance.ActiveTutorial != null || designLoadReason == DesignLoadReason.matchReplay){
                    active = true;
                }
            }

            foreach(var shield in ReferenceManagerStart.Instance.tabShields){
                shield.SetActive(active);
            }

            if(!active){
                // After the blanket lift, per-tab shields are worked out again by the dynamic
                // update.
                UpdateDynamicTabButtonShields();
            }
            // The presentation badge shows only while the tab buttons are unshielded.
            ReferenceManagerStart.Instance.presentationPanel.UpdateBadge(!active);
        }

        /// <summary>
        /// Selects every shape in the canvas and records the change for undo.
        /// </summary>
        public void GroupSelectAll()
        {
            bool changes = false;

            if (!ShapeManager.Instance.groupingActive)
            {
                // The undo entry is recorded before any selection change, and only when grouping
                // is not already active.
                ShapeManager.Instance.AddToUndo(ShapeManager.Instance.shapeCanvas.ShapesInCanvas, UndoRedoType.Group);
            }

            foreach (GameObject go in ShapeManager.Instance.shapeCanvas.ShapesInCanvas)
            {
                // SelectOrDeselectShape toggles, so it is called only on shapes that are not yet
                // selected; calling it on a selected shape would deselect it.
                if (!ShapeManager.Instance.selectedShapes.Contains(go))
                {
                    ShapeManager.Instance.SelectOrDeselectShape(go);
                    changes = true;
                }
            }

            if (changes)
            {
                // Listeners are told once, after the loop, and only if at least one shape changed.
                ShapeManager.Instance.OnSelectionChanged();
            }
        }

        /// <summary>
        /// Mirror of GroupSelectAll, except that the group king stays selected.
        /// </summary>
        public void GroupDeselectAll()
        {
            bool changes = false;

            if (!ShapeManager.Instance.groupingActive)
            {
                ShapeManager.Instance.AddToUndo(ShapeManager.Instance.shapeCanvas.ShapesInCanvas, UndoRedoType.Group);
            }

            foreach (GameObject go in ShapeManager.Instance.shapeCanvas.ShapesInCanvas)
            {
                if(ShapeManager.Instance.selectedShapes.Contains(go) && go != ShapeManager.Instance.GetGroupKing()){
                    ShapeManager.Instance.SelectOrDeselectShape(go);
                    changes = true;
                }
            }

            if (changes)
            {
                ShapeManager.Instance.OnSelectionChanged();
            }
        }

        /// <summary>
        /// A design counts as empty when it is null, when a shaper-type or type-0 design has no
        /// shapes, when a voxel world has nothing in it, or when every shape in a shaper canvas is
        /// an annotation. For example, a canvas holding just two annotation labels returns true.
        /// </summary>
        public bool DesignIsEmpty(DesignInfo editedDesign){
            if (editedDesign == null){
                return true;
            }

            if((DesignInfo.IsShaperEditor(editedDesign.designType) || (int)editedDesign.designType == 0) && ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count == 0){
                return true;
            }

            if(editedDesign.designType == EnuDesignType.Voxel && Singleton<World>.Instance.IsDesignEmpty()){
                return true;
            }

            if(DesignInfo.IsShaperEditor(editedDesign.designType) && ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count > 0){ //Also check if only annotations left.
                bool onlyAnnotations = true;
                foreach(GameObject shape in ShapeManager.Instance.shapeCanvas.ShapesInCanvas){
                    // Every canvas shape is expected to carry a ViewShape component; the loop
                    // stops at the first shape that is not an annotation.
                    if(!shape.GetComponent<ViewShape>().dataModelShape.modelBase.isAnnotation){
                        onlyAnnotations = false;
                        break;
                    }
                }
                if(onlyAnnotations){
                    return true;
                }
            }
            return false;
        }

        public void SetLayerRecursively(GameObject go, int layerNumber)
        {
            // Passing true includes inactive children, and the result also contains the root's own
            // Transform, so the root gets the layer too.
            foreach (Transform trans in go.GetComponentsInChildren<Transform>(true)) {
                trans.gameObject.layer = layerNumber;
            }
        }

        /// <summary>
        /// Callback named in the effort-check popup below. A false response finishes the design
        /// with the effort check skipped; a true response returns and editing goes on.
        /// </summary>
        public void DoSomeMoreDesign(bool response)
        {
            if(!response){
                CompleteDesignButtonPressed(true);
            }
        }


        public void CompleteDesignButtonPressed(bool ignoreEffortCheck = false) //If the design has been changed and not saved, this is used to finish the design. Comes from the "Finish" button on the left panel of the designing screen.
        {
            // Shapes are deselected before any early return, so selection handles never carry over
            // into the finish panel.
            ShapeManager.Instance.DeselectAllShapes();

            // While a hero part is being edited, Finish saves that part and goes no further.
            if(HeroEditor.Instance.inPartSubedit){
                HeroEditor.Instance.SavePartPressed();
                return;
            }else if(GameMaker.Instance.PausedGame != null){
                // With a paused game, Finish acts as the back button unless the game is starting a
                // challenge; either way the rest of the flow is skipped.
                if(!(GameMaker.Instance.PausedGame as GameKit).startingChallenge){
                    LoginManager.Instance.OnBackButtonClicked();
                }
                return;
            }

            EnuDesignType thisDesignType = ShapeManager.Instance.GetDesign().designType; //Which editor type
            // An empty design logs the Finish event with value 1 and opens no panel; a design that
            // finishes normally logs 0 further down.
            if(DesignIsEmpty(ShapeManager.Instance.GetDesign())){ //If completely blank
                AnalyticsManager.Instance.LogEvent(ShapeManager.Instance.GetFriendlyModuleName(thisDesignType) + ":Button:Finish", 1);
                return;
            }

            // Check if we should ask the user to do some more designing (effort check)
            if(!ignoreEffortCheck && ChallengeManager.Instance.activeChallenge != null &&
                (ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.curriculum || ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.autoPass) &&
                ((DateTime.Now - ShapeManager.Instance.GetDesign().creationDate) < minimumEffortTime) //Is it only a few minutes since the launch of the editor?
                && ChallengeManager.Instance.activeChallenge != Onboarding.Instance.dummyCurriculumChallenge){
                
                // Reached when a curriculum or autoPass challenge (other than the onboarding
                // dummy) is finished less than five minutes after the design was created. For
                // example, created at 10:00 and finished at 10:03 gives 3 minutes, below the
                // 5-minute limit, so the popup is shown and the flow stops until DoSomeMoreDesign
                // is called.
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowYesNoPopup(lm.GetTextValue("WaitPopupHeader"), lm.GetTextValue("WaitPopupContent"), "YES", "NO", gameObject, "DoSomeMoreDesign");
                return;
            }

            AnalyticsManager.Instance.LogEvent(ShapeManager.Instance.GetFriendlyModuleName(thisDesignType) + ":Button:Finish", 0);
            if(PopupTutorials.Instance.PopupTutorialActive){
                // An open popup tutorial is moved on without waiting for the user.
                PopupTutorials.Instance.NextPressed(false);
            }

            if ((ChallengeManager.Instance.activeChallenge != null && ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.curriculum) ||
                !SocialManager.Instance.m_bIsConnectedToInternet)
            {
                ChallengeManager.Instance.CompleteActiveChallenge();       // Mark the active challenge as completed if its a curriculum challenge or we're offline
            }

            if (ChallengeBrowser.Instance.editingTemplateDesign)   // If there was a template design, say that its over now, and there is none
            {
                ChallengeBrowser.Instance.SetTemplateDesign(null);
            }
            if(GameMaker.Instance.ActiveGame != null && GameMaker.Instance.gameState == GameState.Editing){
                GameMaker.Instance.ActiveGame.SetTemplateDesign(null);
            }
            if (ReferenceManagerStart.Instance.challengePanel.activeSelf)
            {
                ReferenceManagerStart.Instance.challengePanel.SetActive(false);  // If the user is viewing the Challenge Panel, close it down
            }

            // Any AR state whose value is not 0 is switched off before leaving the editor.
            if (ARManager.Instance != null && (int)ARManager.Instance.arState != 0)
            {
                ARManager.Instance.SetAREnabled(false);
            }

            if(ARManager.Instance != null && ARManager.Instance.isWebcamOn){
                ARManager.Instance.TurnOffWebcam();
            }

            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().StopConstantRotation();  // Stop the spinning of the shapes camera
            // The tab bar is hidden for the finish screens.
            ReferenceManagerStart.Instance.tabButtonParent.SetActive(false);

            ShapeManager.Instance.ShowHideEditorSlidePanel(false);

            // ---- Is this a Competition entry ----
            bool editCompetitionEntry = Competition.Instance.editingEntryViaArena;
            // Treated as a competition entry when a new entry is being created, or when an arena
            // edit's stored submission design id matches the current design's global UID.
            // Otherwise the regular panel is used.
            if (Competition.Instance.creatingNewEntry || (editCompetitionEntry && Competition.Instance.currentCompetitionDetails != null && Competition.Instance.currentCompetitionDetails.userSubmission != null && Competition.Instance.currentCompetitionDetails.userSubmission.design_id == ShapeManager.Instance.GetDesign().globalUID))
            {
                competitionFinishPanel.OpenOnCurrentDesign();
                return;
            }
            // Not a competition entry

            regularFinishPanel.OpenOnCurrentDesign();
        }

        /// <summary>
        /// If both panels report inUse, the regular one wins; if neither does, the result is null
        /// and the cancel and end calls below do nothing.
        /// </summary>
        public FinishPanel CurrentFinishPanel{
            get{
                if(regularFinishPanel.inUse){
                    return regularFinishPanel;
                }
                if(competitionFinishPanel.inUse){
                    return competitionFinishPanel;
                }
                return null;
            }
        }

        public void CancelCompleteDesign(bool slideInPanel)
        {
            if(CurrentFinishPanel != null){
                CurrentFinishPanel.Close(slideInPanel);
            }
        }

        public void EndCompleteDesignProcess(bool skipGallery = false, bool viewMoreChallengeDesigns = false) //If we've finished, we are here. It also means we don't look at the badge (as most are on the user gallery anyway).
        {
            if(CurrentFinishPanel != null){
                CurrentFinishPanel.EndCompleteDesignProcess(skipGallery, viewMoreChallengeDesigns);
            }
        }

        public void SubmitSelectedGalleryItemDescription()
        {
            SubmitDesignDescription(false);
        }
       
        /// <summary>
        /// The text comes from the focused NGUI input if there is one, and that input loses focus;
        /// otherwise it comes from the polaroid description field. With fromCompleteProcess false,
        /// the selected gallery design is edited instead of the one in the editor.
        /// </summary>
        public void SubmitDesignDescription(bool fromCompleteProcess = true){ //If they put in a description, set it.
            string newDescription = "";
            if(UIInput.current != null){
                newDescription = UIInput.current.value;
                UIInput.current.RemoveFocus();
            }else{
                newDescription = ReferenceManagerStart.Instance.polaroidDescriptionInput.value;
            }

            DesignInfo thisDesign = fromCompleteProcess ? ShapeManager.Instance.GetDesign() : selectedDesign;

            // An empty string is never saved, so this path cannot clear a description; an
            // unchanged description is neither logged nor saved.
            if (newDescription != "" && thisDesign.description != newDescription)
            {
                AnalyticsManager.Instance.LogEvent(fromCompleteProcess ? "Finish:Design:DescriptionChanged" : "SGI:Design:DescriptionChanged", -1);
                thisDesign.description = newDescription;
                // The modification date is set before the save, so the stored design carries the
                // time of the edit.
                thisDesign.modificationDate = DateTime.Now;
                ShapeManager.Instance.lastChangeSaveTime = thisDesign.lastChange; // To go on the warning for backgrounded app
                HandleSocialEvents.Instance.SaveChanges(thisDesign, false, 0, false);
            }
        }

    }
}
