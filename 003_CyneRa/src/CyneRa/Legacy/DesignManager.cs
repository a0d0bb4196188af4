/*
 * Holds the gallery and editor UI references, works out from the load reason whether the open
 * design can be edited or must be fullscreen, drives the gallery search controls, and keeps the
 * design collections. Those collections are an owned-design dictionary, featured, searched and
 * previewed lists, and a recently-used cache whose keys are ordered oldest first. Awake publishes
 * the singleton and hooks gallery item wrapping. Start subscribes to language changes and applies
 * the current language at once. Clearing a list either destroys its textures under memory pressure
 * or moves its designs into the size-bounded cache, and lookups search the collections in a fixed
 * order. LoadLocalDesigns merges designs stored on the device into the owned dictionary.
 */
using System;
using CyneRa.PlanetCollabScene.PlanetCameraSystem;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IEnumerableExtension = Custom.Tool.IEnumerableExtension;
using ArabicSupport;
using DataModel;
using CyneRa.Legacy;
using Obvious.Soap;
using SmartLocalization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CyneRa.Legacy
{
    public partial class DesignManager : MonoBehaviour
    {
        /// <summary>
        /// Only SetGalleryType changes this at run time, and that method does nothing when the new
        /// value is the same.
        /// </summary>
        public DesignManager.GalleryType galleryType;
        public UIGrid tabButtonGrid;
        public WorkspacePanel workspace;
        public DesignLighting lighting;
        public MEColourPicker customColour;
        public AttributionPanel galleryAttributionPanel;
        public UIButtonSelectable[] matcapButtons;
        public FinishPanel regularFinishPanel;
        public FinishPanel competitionFinishPanel;
        public GameObject wearItNowButton;
        public GameObject wearItNowLoadingIndicator;
        [HideInInspector]
        public bool drawingLocked;
        /// <summary>
        /// Not read by any member of this class shown here.
        /// </summary>
        public string[] excludeDefaultUids;
        public UILabel specialModeLabel;
        public GameObject groupingControlPanel;
        public GameObject browserItemTemplate;
        public GameObject gridPanel;
        public UILabel backButtonLabel;
        public GameObject galleryRoot;
        public GameObject selectedGalleryItemRoot;
        public Renderer sphereRenderer;
        public GameObject buyDesignControls;
        public UILabel buyDesignLabel;
        public GameObject buyDesignCuratorPrefab;
        public Transform curatorOnscreenTransform;
        public Transform curatorOffscreenTransform;
        public float buyDesignCuratorScale;
        public ButtonPopup searchScopeOptions;
        public ButtonPopup searchSortOptions;
        public ButtonPopup searchTypeOptions;
        public ButtonPopup searchOwnerOptions;
        public GameObject[] scopeDividers;
        public GameObject searchBox;
        public UIButtonSelectable buttonGallery;
        public UIButtonSelectable buttonMyDesigns;
        public UIButtonSelectable buttonOtherUsersDesigns;
        public GameObject buttonClassMultipleExtension;
        public GameObject multiClassPopup;
        public GameObject classButtonPrefab;
        public Transform popupMultipleClassButtonParent;
        public GameObject[] disableForMultipleClassPanel;
        /// <summary>
        /// Not read by any member of this class shown here.
        /// </summary>
        private bool _multiClassVisible;
        public UIButtonSelectable buttonHallOfFame;
        public UIButtonSelectable buttonCurrentEntries;
        public GameObject[] objectsToTweenOnStart;
        public GameObject buttonClearResultsObject;
        public GameObject ownedDesignsLoadingLabel;
        [HideInInspector]
        public bool isOtherUserDesigns;
        public SpeechBubble curatorSpeechBubble;
        public GameObject offlineGalleryItem;
        public GameObject[] selectedGalleryItemsToDisableForCurator;
        [HideInInspector]
        public UIButtonSelectable currentGallery;
        [HideInInspector]
        public UIButtonSelectable previousGallery;
        [HideInInspector]
        public string searchOptionsWhenSwitchingGalleries;
        [HideInInspector]
        public bool designFromGallery;
        public GameObject menuButtons;
        public GameObject createNewDesignInfoPanel;
        public UILabel createNewDesignInfoLabel;
        public GameObject buttonResultsCreate;
        public GameObject buttonResultsSearch;
        public DesignInfo designFromNotification;
        public bool featuredDesignsReceived;
        public bool allFeaturedDesignsReceived;
        /// <summary>
        /// Assigned in Awake only when the scene guard there lets the object live.
        /// </summary>
        public static DesignManager Instance;
        [HideInInspector]
        public GameObject selectedGalleryItem;
        public DesignInfo selectedDesign;
        public UIPanel mainHomeScreenPanel;
        public LoadingIndicator loadingIndicator;
        [HideInInspector]
        public bool isPreview;
        public GameObject mapNavPopup;
        public GameObject prefabImageTarget;
        public GameObject UIPanel3D;
        public GameObject UIPanelVoxel;
        [HideInInspector]
        public bool duplicatedOthersDesign;
        public bool creatingNewDesign;
        public bool savingDesignInLeaveEditor;
        [HideInInspector]
        public bool needsScrollViewReset;
        public UIWrapContent wrapContent;
        public int currentGalleryStartIndex;
        /// <summary>
        /// Debounce flag. It is true for the one second that OnGalleryEndReachedDelay runs, and
        /// OnGalleryEndReached ignores calls while it is set.
        /// </summary>
        private bool _galleryEndReachedRunning;
        private int childIndex;
        private bool currentlyResettingGallery;
        public GameObject heartParticlePrefab;
        private int _lastGalleryStartEventIdx;
        public bool onlineLastGalleryChange;
        private Vector3 originalFeaturedButtonPosition;
        private Quaternion _origCameraRotation;
        private Vector3 _origCameraPosition;
        private Transform _shapesCameraParent;
        private GameObject _rotationParent;
        public UISlider micSensitivitySlider;
        public UISlider recordingTimeSlider;
        public bool ownerOfCurrentDesign;
        public int origMatcap;
        public GameObject buyDesignButton;
        public GameObject buyConfirmPurchaseButton;
        public int actions;
        private bool hasBeenArabic;
        private NGUIText.Alignment originalTitleAlignment;
        private NGUIText.Alignment originaleDescriptionAlignment;
        public DesignManager.FadingPhase fadingPhase;
        public DesignManager.DesignLoadReason designLoadReason;
        /// <summary>
        /// Loaded from Resources on the first ShowDesignBrowser call if the inspector left it
        /// empty.
        /// </summary>
        public GameObject _designBrowserPrefab;
        /// <summary>
        /// Created lazily by ShowDesignBrowser. It is the InfiniteScrollDesigns found under the
        /// spawned prefab's "scrollPanel" child.
        /// </summary>
        private InfiniteScrollDesigns _designBrowser;
        public bool manuallyCancelledDesignPurchase;
        public DesignInfo leaveEditorDesignOverride;

        public bool gettingMeshesForDesign { get; set; }

        public bool inMyDesignsView { get; set; }

        public Color origColor { get; set; }

        public float origMetallic { get; set; }

        public float origSmoothness { get; set; }

        public float origNormal { get; set; }

        public bool printAreaVisible { get; set; }

        public bool userEditingDesignCalledThisSession { get; set; }

        /// <summary>
        /// Returns the browser, creating it on first use under the splash popup root. With
        /// shouldCreateIfNotExist false and no browser yet, it returns that missing reference and
        /// leaves the overlay alone. Whenever a browser exists, every call turns the overlay on and
        /// runs a fresh Search.
        /// </summary>
        public InfiniteScrollDesigns ShowDesignBrowser(
          bool shouldCreateIfNotExist = true)
        {
            if (!this._designBrowser && shouldCreateIfNotExist)
            {
                if (!this._designBrowserPrefab)
                    this._designBrowserPrefab = Resources.Load("Prefabs/DesignBrowser") as GameObject;
                this._designBrowser = UnityEngine.Object.Instantiate<GameObject>(this._designBrowserPrefab, ReferenceManagerSplash.Instance.popupHighRoot.transform).transform.Find("scrollPanel").GetComponentInChildren<InfiniteScrollDesigns>();
            }
            if (!this._designBrowser)
                return this._designBrowser;
            ReferenceManagerSplash.Instance.overlayPanel.SetActive(true);
            this._designBrowser.Search();
            return this._designBrowser;
        }

        /// <summary>
        /// Editable needs one of three things: the user owns the design, the load reason is
        /// editTemplate, or a tutorial is active. Replay, AR and video recording always block it,
        /// as does a HeroLook design. A null selectedDesign does not block it. For example, an
        /// owner loading with showReplay gets false.
        /// </summary>
        public bool ShouldBeEditable()
        {
            return (this.ownerOfCurrentDesign || this.designLoadReason == DesignManager.DesignLoadReason.editTemplate || PopupTutorials.Instance.ActiveTutorial != null) && this.designLoadReason != DesignManager.DesignLoadReason.showReplay && this.designLoadReason != DesignManager.DesignLoadReason.doAR && (this.designLoadReason != DesignManager.DesignLoadReason.recordVideo && (this.selectedDesign == null || this.selectedDesign.designType != EnuDesignType.HeroLook));
        }

        /// <summary>
        /// Any load that fails ShouldBeEditable is fullscreen, so replays, AR and other users'
        /// designs all land here. Because &amp;&amp; binds tighter than ||, the playGame clause
        /// needs a non-null ActiveGame with fullScreenPlayMode. The editAsNew clause needs the game
        /// state to be Playing, and any active tutorial game also forces fullscreen.
        /// </summary>
        public bool ShouldBeFullscreen()
        {
            if (!this.ShouldBeEditable() || this.designLoadReason == DesignManager.DesignLoadReason.recordVideo || (this.designLoadReason == DesignManager.DesignLoadReason.playGame && GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.fullScreenPlayMode || this.designLoadReason == DesignManager.DesignLoadReason.editAsNew && GameMaker.Instance.gameState == GameState.Playing || GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.tutorial))
                return true;
            return this.selectedDesign != null && this.selectedDesign.designType == EnuDesignType.HeroLook;
        }

        private void Awake()
        {
            // In the two maker scenes the object removes itself when no ReferenceManagerSplash
            // exists. Instance is then never set and the wrap callback is never hooked.
            if (ReferenceManagerSplash.Instance == null && (SceneManager.GetActiveScene().name == "Maker3DStart" || SceneManager.GetActiveScene().name == "Maker3DEditor"))
            {
                UnityEngine.Object.Destroy(this.gameObject);
            }
            else
            {
                DesignManager.Instance = this;
                this.selectedDesign = null;
                UIWrapContent wrapContent = this.wrapContent;
                // Every gallery cell that UIWrapContent recycles is routed to GalleryItemWrapped.
                wrapContent.onInitializeItem = wrapContent.onInitializeItem + new UIWrapContent.OnInitializeItem(this.GalleryItemWrapped);
            }
        }

        private void Start()
        {
            // Repeats the Awake guard, so a copy that is being destroyed does no setup.
            if (ReferenceManagerSplash.Instance == null && (SceneManager.GetActiveScene().name == "Maker3DStart" || SceneManager.GetActiveScene().name == "Maker3DEditor"))
                return;
            this.currentGallery = null;
            this.currentModule = EnuDesignType.Normal;
            // Overrides whatever the inspector held with HomeMenu's tab. Later comparisons against
            // buttonMyDesigns depend on this being the same object as
            // HomeMenu.Instance.myDesignsTab.
            this.buttonMyDesigns = HomeMenu.Instance.myDesignsTab;
            this.selectedGalleryItemRoot.SetActive(false);
            this.searchOptionsWhenSwitchingGalleries = GallerySearch.Instance.GetCurrentSearchOptions(false);
            LanguageManager languageManager = LanguageManager.Instance;
            languageManager.OnChangeLanguage += new ChangeLanguageEventHandler(this.OnChangeLanguage);
            // Called directly once so the current language is applied without waiting for a change
            // event. This also resets scopes and refreshes the buttons.
            this.OnChangeLanguage(languageManager);
            foreach (GameObject go in this.objectsToTweenOnStart)
                iTween.RotateBy(go, iTween.Hash("z", -1f, "time", 7f, "easetype", "linear", "looptype", "loop"));
            // The challenge labels' alignments are recorded once here, after the language handler
            // has already run.
            this.originalTitleAlignment = ReferenceManagerStart.Instance.challengeTitleLabel.alignment;
            this.originaleDescriptionAlignment = ReferenceManagerStart.Instance.challengeDescriptionLabel.alignment;
        }

        private void OnDestroy()
        {
            // Checked first so that unsubscribing does not go through Instance when no language
            // manager exists.
            if (!LanguageManager.HasInstance)
                return;
            LanguageManager.Instance.OnChangeLanguage -= new ChangeLanguageEventHandler(this.OnChangeLanguage);
        }

        /// <summary>
        /// Rebuilds language-dependent UI: the gallery finishes its change (told whether cells are
        /// active), scopes go back to world/hot/all, and the buttons refresh with both flags false.
        /// </summary>
        private void OnChangeLanguage(LanguageManager thisLanguageManager)
        {
            this.FinishChangingTheGallery(this.wrapContent.GetActiveChildCount() > 0);
            this.ResetScopes();
            this.UpdateDesignButtons();
            if (!this.backButtonLabel)
                return;
            // On My Designs the back label gets GalleryPanel2. When viewing another user's designs
            // the label is left unchanged. Otherwise it gets GalleryPanel15.
            if (this.currentGallery == this.buttonMyDesigns)
                this.backButtonLabel.text = LanguageManager.Instance.GetTextValue("GalleryPanel2");
            else
            {
                if (this.isOtherUserDesigns)
                    return;
                this.backButtonLabel.text = LanguageManager.Instance.GetTextValue("GalleryPanel15");
            }
        }

        /// <summary>
        /// Switching type pushes GallerySearch's current scope, sort and type into the three
        /// popups. It then reapplies ordering, passing whether the My Designs button is selected.
        /// </summary>
        public void SetGalleryType(DesignManager.GalleryType newGalleryType)
        {
            if (newGalleryType == this.galleryType)
                return;
            this.galleryType = newGalleryType;
            this.searchScopeOptions.SetSelectedByTitle(GallerySearch.Instance.CurrentSelectedScope);
            this.searchSortOptions.SetSelectedByTitle(GallerySearch.Instance.CurrentSelectedSort);
            this.searchTypeOptions.SetSelectedByTitle(GallerySearch.Instance.CurrentSelectedType);
            GallerySearch.Instance.SetShowAndOrderByBySort(GallerySearch.Instance.CurrentSelectedSort, this.buttonMyDesigns.isSelected);
        }

        /// <summary>
        /// Waits a frame at a time while the shape editor is enabled. It then selects the gallery
        /// tab without its usual side effects, forces Regular type and the Normal module, and lists
        /// that author's designs.
        /// </summary>
        public IEnumerator _SearchUserInGalleryWhenReady(int userId, string username)
        {
            while (ShapeManager.Instance.isEditorEnabled)
                yield return null;
            HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.galleryTab);
            this.SetGalleryType(DesignManager.GalleryType.Regular);
            this.currentModule = EnuDesignType.Normal;
            SelectedGalleryItem.Instance.ShowDesignsByAuthor(userId, username);
        }

        public void SetVisibleGalleryScopeButtons(
          EnuPolicyScope viewingPolicy,
          bool ignoreChallengeBrowser = false)
        {
            // Outside the My Designs tab, the scope popup is shown and the sort and type popups
            // move to x 138 and 244 to sit beside it. scopeDividers must hold at least three
            // objects.
            if (HomeMenu.Instance.CurrentTab != HomeMenu.Instance.myDesignsTab)
            {
                this.searchScopeOptions.gameObject.SetActive(true);
                this.searchSortOptions.transform.localPosition = new Vector3(138f, 0.0f, 0.0f);
                this.searchTypeOptions.transform.localPosition = new Vector3(244f, 0.0f, 0.0f);
                this.scopeDividers[0].SetActive(true);
                this.scopeDividers[1].SetActive(true);
                this.scopeDividers[2].SetActive(true);
            }
            // ignoreChallengeBrowser skips both the challenge browser and the game browser, not
            // just the first.
            if (ChallengeBrowser.Instance && !ignoreChallengeBrowser)
                ChallengeBrowser.Instance.SetVisibleScopes(viewingPolicy);
            if (!GameBrowser.Instance || ignoreChallengeBrowser)
                return;
            GameBrowser.Instance.SetVisibleScopes(viewingPolicy);
        }

        /// <summary>
        /// A school account counts as one class on top of the OAuth classes. A school user with one
        /// OAuth class gives 1 + 1 = 2 and returns true; a non-school user with one gives 1 and
        /// returns false.
        /// </summary>
        public bool UserHasMultipleClasses() => (UserSettings.Instance.IsSchoolUser ? 1 : 0) + SocialManager.Instance.oAuthClasses.Count > 1;

        public void UpdateDesignButtons(
          bool hallOfFame = false,
          bool myDesigns = false)
        {
            // In competition mode the scope popup is hidden and exactly one of Hall of Fame and
            // Current Entries is selected.
            if (this.currentModule == EnuDesignType.Competition)
            {
                this.searchScopeOptions.gameObject.SetActive(false);
                if (hallOfFame)
                {
                    this.buttonHallOfFame.ChangeSelection(true);
                    this.buttonCurrentEntries.ChangeSelection(false);
                }
                else
                {
                    this.buttonCurrentEntries.ChangeSelection(true);
                    this.buttonHallOfFame.ChangeSelection(false);
                }
            }
            else if (myDesigns)
            {
                this.SetUIBarsToMyDesigns();
                this.SetVisibleGalleryScopeButtons(SocialManager.Instance.m_eViewingPolicy, true);
            }
            else
            {
                // Offline, all search controls and dividers are hidden together. Scope visibility
                // is applied only when online.
                this.searchScopeOptions.gameObject.SetActive(SocialManager.IsConnectedToInternet);
                this.searchSortOptions.gameObject.SetActive(SocialManager.IsConnectedToInternet);
                this.searchTypeOptions.gameObject.SetActive(SocialManager.IsConnectedToInternet);
                this.scopeDividers[0].SetActive(SocialManager.IsConnectedToInternet);
                this.scopeDividers[1].SetActive(SocialManager.IsConnectedToInternet);
                this.scopeDividers[2].SetActive(SocialManager.IsConnectedToInternet);
                this.searchBox.SetActive(SocialManager.IsConnectedToInternet);
                if (SocialManager.IsConnectedToInternet)
                    this.SetVisibleGalleryScopeButtons(SocialManager.Instance.m_eViewingPolicy, true);
            }
            // Maps the stored order key to a popup title: "dates" shows as "new", "hot" stays
            // "hot", and keys starting with "Top" are passed through as titles. The My Designs key
            // is consulted only when myDesigns is true. Any other key leaves the sort popup as it
            // was.
            if (myDesigns && GallerySearch.Instance.sMyDesignsOrderBy == "dates" || !myDesigns && GallerySearch.Instance.sCurrentOrderBy == "dates")
                this.searchSortOptions.SetSelectedByTitle("new");
            else if (myDesigns && GallerySearch.Instance.sMyDesignsOrderBy == "hot" || !myDesigns && GallerySearch.Instance.sCurrentOrderBy == "hot")
                this.searchSortOptions.SetSelectedByTitle("hot");
            else if (myDesigns && GallerySearch.Instance.sMyDesignsOrderBy.StartsWith("Top"))
                this.searchSortOptions.SetSelectedByTitle(GallerySearch.Instance.sMyDesignsOrderBy);
            else if (!myDesigns && GallerySearch.Instance.sCurrentOrderBy.StartsWith("Top"))
                this.searchSortOptions.SetSelectedByTitle(GallerySearch.Instance.sCurrentOrderBy);
            // In competition mode the type popup keeps its current selection.
            if (this.currentModule != EnuDesignType.Competition)
                this.searchTypeOptions.SetSelectedByTitle(myDesigns ? GallerySearch.Instance.selectedMyDesignsType : GallerySearch.Instance.CurrentSelectedType);
            // Clearing the stored search means ConfigureGalleryOnlineState will not re-show a
            // search banner after this refresh.
            this.currentResultsForText = "";
            this.currentSearchDescription = "";
        }

        /// <summary>
        /// Defaults used by OnChangeLanguage: world scope, hot sort and the "all" type.
        /// </summary>
        public void ResetScopes() => this.ResetScopes("world", "hot", "all");

        public void ResetScopes(string scope, string sort, string status)
        {
            this.searchScopeOptions.SetSelectedByTitle(scope);
            this.searchSortOptions.SetSelectedByTitle(sort);
            // The status argument drives the type popup. Only the sort is copied into
            // GallerySearch's order key before the filters are reset.
            this.searchTypeOptions.SetSelectedByTitle(status);
            GallerySearch.Instance.sCurrentOrderBy = sort;
            GallerySearch.Instance.ResetFilters();
        }

        /// <summary>
        /// sInputText must not be empty, because its first character is read. Input that starts
        /// with '_' and contains "_challenge" or "cid" counts as a challenge query: the curator
        /// says the challenge line, nothing is stored and the clear button stays as it was. For
        /// example, "_cid12" is a challenge, while "cid12" is an ordinary search.
        /// </summary>
        public void ConfigureGalleryForSearch(string sInputText, string sSearchDescription)
        {
            string sText = sInputText;
            if (sInputText[0] == '_' && (sInputText.Contains("_challenge") || sInputText.Contains("cid")))
            {
                this.curatorSpeechBubble.SaySomething("Challenge", "");
            }
            else
            {
                // Arabic text is reshaped only for the speech bubble. The raw input is what gets
                // stored for reapplying later.
                if (ArabicFixer.HasArabicCharacters(sText))
                    sText = ArabicFixer.Fix(sText, true);
                this.curatorSpeechBubble.SaySomething("Search", sText);
                this.currentResultsForText = sInputText;
                this.currentSearchDescription = sSearchDescription;
                this.buttonClearResultsObject.SetActive(true);
            }
        }

        public void ConfigureGalleryOnlineState()
        {
            // When back online, a stored search is replayed to restore the curator line and clear
            // button.
            if (SocialManager.IsConnectedToInternet && this.currentResultsForText != "")
                this.ConfigureGalleryForSearch(this.currentResultsForText, this.currentSearchDescription);
            // Returns when online or when on the My Designs tab. So only an offline gallery view
            // hides the scope and sort popups.
            if (SocialManager.IsConnectedToInternet || !(HomeMenu.Instance.CurrentTab != HomeMenu.Instance.myDesignsTab))
                return;
            this.searchScopeOptions.gameObject.SetActive(false);
            this.searchSortOptions.gameObject.SetActive(false);
        }

        /// <summary>
        /// Linear scan by globalUID that skips null entries. It and the two helpers below report
        /// the first match only.
        /// </summary>
        public bool ListContainsDesign(List<DesignInfo> listToSearch, string designId)
        {
            foreach (DesignInfo designInfo in listToSearch)
            {
                if (designInfo != null && designInfo.globalUID == designId)
                    return true;
            }
            return false;
        }

        public int GetIndexOfDesignInList(List<DesignInfo> listToSearch, string designId)
        {
            for (int index = 0; index < listToSearch.Count; ++index)
            {
                DesignInfo designInfo = listToSearch[index];
                if (designInfo != null && designInfo.globalUID == designId)
                    return index;
            }
            // -1 means not found. ClearDesignDictionary only indexes with this after
            // ListContainsDesign has confirmed the key is present.
            return -1;
        }

        public DesignInfo GetDesignInfoFromList(List<DesignInfo> listToSearch, string designId)
        {
            foreach (DesignInfo designInfo in listToSearch)
            {
                if (designInfo != null && designInfo.globalUID == designId)
                    return designInfo;
            }
            return null;
        }

        /// <summary>
        /// keepSelectedDesign protects the selected design only on the low-memory path. Otherwise
        /// the selected design moves into the recent cache like the rest.
        /// </summary>
        public void ClearSearchedDesigns() => this.ClearDesignDictionary(this.searchedDesigns, true);

        public void ClearFeaturedDesigns()
        {
            this.ClearDesignDictionary(this.featuredDesigns, true);
            // Both flags drop so that the next featured fetch is treated as starting over.
            this.featuredDesignsReceived = false;
            this.allFeaturedDesignsReceived = false;
        }

        /// <summary>
        /// Always ends with the passed list empty. Under memory pressure each design's textures are
        /// destroyed, except the selected one when keepSelectedDesign is set, and nothing is
        /// cached. Otherwise designs move into the recent cache, unless the list is the cache
        /// itself.
        /// </summary>
        private void ClearDesignDictionary(List<DesignInfo> designs, bool keepSelectedDesign = false)
        {
            if (PerfManager.Instance != null && (PerfManager.Instance.IsLowMemoryDevice() || PerfManager.Instance.IsInLowMemoryState(15728640L)))
            {
                foreach (DesignInfo design in designs)
                {
                    if (design != null && (!keepSelectedDesign || design != this.selectedDesign))
                        design.DestroyTextures(false);
                }
            }
            else if (designs != this.recentlyUsedDesigns)
            {
                foreach (DesignInfo design in designs)
                {
                    if (design != null)
                    {
                        // Removing an existing entry first means a design already in the cache
                        // moves to the newest position instead of appearing twice.
                        this.recentlyUsedDesigns.Remove(design);
                        if (this.recentlyUsedDesignKeys.Contains(design.globalUID))
                            this.recentlyUsedDesignKeys.Remove(design.globalUID);
                        // Evicts the oldest key once the cache is at capacity. For example, with
                        // maxCachedDesigns 3, keys [a,b,c] and a new design d, a's textures are
                        // destroyed and a is removed, leaving [b,c,d] after the add. An oldest key
                        // with no design in the list is not evicted.
                        if (this.recentlyUsedDesignKeys.Count >= PerfManager.Instance.maxCachedDesigns && this.ListContainsDesign(this.recentlyUsedDesigns, this.recentlyUsedDesignKeys.First.Value))
                        {
                            this.recentlyUsedDesigns[this.GetIndexOfDesignInList(this.recentlyUsedDesigns, this.recentlyUsedDesignKeys.First.Value)].DestroyTextures(false);
                            this.recentlyUsedDesigns.RemoveAt(this.GetIndexOfDesignInList(this.recentlyUsedDesigns, this.recentlyUsedDesignKeys.First.Value));
                            this.recentlyUsedDesignKeys.RemoveFirst();
                        }
                        this.recentlyUsedDesigns.Add(design);
                        this.recentlyUsedDesignKeys.AddLast(design.globalUID);
                    }
                }
            }
            designs.Clear();
        }

        public void ClearDesigns()
        {
            // ownedDesigns is a dictionary, so a temporary list of its values is cleared instead.
            // The dictionary itself is emptied on the next line.
            this.ClearDesignDictionary(IEnumerableExtension.ToList<DesignInfo>(this.ownedDesigns.Values), false);
            this.ownedDesigns.Clear();
            this.ClearDesignDictionary(this.searchedDesigns, false);
            this.ClearDesignDictionary(this.previewedDesigns, false);
            this.ClearFeaturedDesigns();
            // After the other lists have been pushed into the recent cache, clearing the cache
            // itself destroys nothing. It only empties the list, and the keys list is emptied
            // with it.
            this.ClearDesignDictionary(this.recentlyUsedDesigns, false);
            this.recentlyUsedDesignKeys.Clear();
            // Forgets both gallery buttons and returns to the Normal module before resetting the
            // gallery.
            this.currentGallery = null;
            this.previousGallery = null;
            this.currentModule = EnuDesignType.Normal;
            this.ResetGallery(false);
        }

        /// <summary>
        /// Called repeatedly as scrolling hits the end. The first call starts a one-second window,
        /// and calls during that window return at once.
        /// </summary>
        public void OnGalleryEndReached()
        {
            if (this._galleryEndReachedRunning)
                return;
            // Start and stop both use the coroutine name, because StopCoroutine by string only
            // stops coroutines started by string.
            this.StopCoroutine("OnGalleryEndReachedDelay");
            this.StartCoroutine("OnGalleryEndReachedDelay");
            // The low-memory warning is shown only off My Designs, while more featured designs
            // remain, and when PerfManager reports low memory. It is not shown if another popup is
            // already open.
            if (this.buttonMyDesigns.isSelected || this.allFeaturedDesignsReceived || !(PerfManager.Instance != null) || !PerfManager.Instance.IsInLowMemoryState(15728640L))
                return;
            if (PopupManager.Instance.CurrentPopup == null)
            {
                LanguageManager languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle1"), languageManager.GetTextValue("PopupContent1"), languageManager.GetTextValue("ButtonOk"), (GameObject)null, "", PopupType.message, "", "", false);
            }
        }

        private IEnumerator OnGalleryEndReachedDelay()
        {
            this._galleryEndReachedRunning = true;
            yield return new WaitForSeconds(1f);
            this._galleryEndReachedRunning = false;
        }

        /// <summary>
        /// Lookup order: owned, featured, searched, previewed, recently used, default designs, game
        /// templates, then the notification design, which must be set if the search reaches it. A
        /// match among the challenge browser's top designs overrides all of these. Returns null
        /// when nothing matches.
        /// </summary>
        public DesignInfo GetDesign(string uid)
        {
            DesignInfo designInfo = null;
            if (this.ownedDesigns.ContainsKey(uid))
                designInfo = this.ownedDesigns[uid];
            else if (this.ListContainsDesign(this.featuredDesigns, uid))
                designInfo = this.GetDesignInfoFromList(this.featuredDesigns, uid);
            else if (this.ListContainsDesign(this.searchedDesigns, uid))
                designInfo = this.GetDesignInfoFromList(this.searchedDesigns, uid);
            else if (this.ListContainsDesign(this.previewedDesigns, uid))
                designInfo = this.GetDesignInfoFromList(this.previewedDesigns, uid);
            else if (this.ListContainsDesign(this.recentlyUsedDesigns, uid))
            {
                // A cache hit moves the key to the newest end, so a design that keeps being looked
                // up is evicted last.
                this.recentlyUsedDesignKeys.Remove(uid);
                this.recentlyUsedDesignKeys.AddLast(uid);
                designInfo = this.GetDesignInfoFromList(this.recentlyUsedDesigns, uid);
            }
            else if (this.ListContainsDesign(MakerAssets.Instance.defaultDesigns, uid))
                designInfo = this.GetDesignInfoFromList(MakerAssets.Instance.defaultDesigns, uid);
            else if (this.ListContainsDesign(GameBrowser.Instance.templateDesigns, uid))
                designInfo = this.GetDesignInfoFromList(GameBrowser.Instance.templateDesigns, uid);
            else if (this.designFromNotification.globalUID == uid)
                designInfo = this.designFromNotification;
            for (int index = 0; index < ChallengeBrowser.Instance.selectedTopDesigns.Length; ++index)
            {
                if (ChallengeBrowser.Instance.selectedTopDesigns[index] != null && ChallengeBrowser.Instance.selectedTopDesigns[index].designInfo != null && ChallengeBrowser.Instance.selectedTopDesigns[index].designInfo.globalUID == uid)
                    return ChallengeBrowser.Instance.selectedTopDesigns[index].designInfo;
            }
            return designInfo;
        }

        /// <summary>
        /// Same search order as GetDesign, but without the notification and challenge sources. A
        /// null or empty meshUid returns null at once.
        /// </summary>
        public DesignInfo GetDesignWithMeshUid(string meshUid)
        {
            if (string.IsNullOrEmpty(meshUid))
                return null;
            DesignInfo design = Enumerable.FirstOrDefault(Enumerable.Where(this.ownedDesigns.Values, (x => x.meshUid == meshUid)));
            if (design == null)
                design = Enumerable.FirstOrDefault(Enumerable.Where(this.featuredDesigns, (x => x.meshUid == meshUid)));
            if (design == null)
                design = Enumerable.FirstOrDefault(Enumerable.Where(this.searchedDesigns, (x => x.meshUid == meshUid)));
            if (design == null)
                design = Enumerable.FirstOrDefault(Enumerable.Where(this.previewedDesigns, (x => x.meshUid == meshUid)));
            if (design == null)
                design = Enumerable.FirstOrDefault(Enumerable.Where(this.recentlyUsedDesigns, (x => x.meshUid == meshUid)));
            if (design == null)
                design = Enumerable.FirstOrDefault(Enumerable.Where(MakerAssets.Instance.defaultDesigns, (x => x.meshUid == meshUid)));
            if (design == null)
                design = Enumerable.FirstOrDefault(Enumerable.Where(GameBrowser.Instance.templateDesigns, (x => x.meshUid == meshUid)));
            return design;
        }

        /// <summary>
        /// Does nothing when not logged in. An owned design is claimed for the current user in
        /// three cases: its author is 0; its author is the default user while a different user is
        /// logged in; or its author matches a non-zero syncedId. Claiming rewrites name and picture
        /// and saves the metadata.
        /// </summary>
        public void RecheckOwnedDesigns(int syncedId = 0)
        {
            if (!SocialManager.IsLoggedIn)
                return;
            List<DesignInfo> designInfoList = new List<DesignInfo>();
            foreach (DesignInfo designInfo in this.ownedDesigns.Values)
            {
                if (designInfo.authorID == 0 || designInfo.authorID == SocialManager.Instance.m_nDefaultUserID && SocialManager.Instance.m_nUserID != SocialManager.Instance.m_nDefaultUserID || syncedId != 0 && designInfo.authorID == syncedId)
                {
                    designInfo.authorID = SocialManager.Instance.m_nUserID;
                    designInfo.authorName = SocialManager.Instance.m_sUsername;
                    designInfo.authorPictureUrl = SocialManager.Instance.m_sUserPictureUrl;
                    designInfo.SaveMetadata(true);
                }
                else if (!SocialManager.Instance.syncInProgress && designInfo.authorID != SocialManager.Instance.m_nUserID && designInfo.authorID != SocialManager.Instance.m_nDefaultUserID)
                    designInfoList.Add(designInfo);
                // Every owned design kept or dropped has its buyer cleared.
                designInfo.buyerID = 0;
            }
            // Removal happens in a second pass because the dictionary cannot be changed while its
            // values are being enumerated.
            foreach (DesignInfo designInfo in designInfoList)
                this.ownedDesigns.Remove(designInfo.globalUID);
            if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
            {
                DesignInfo design = ShapeManager.Instance.GetDesign();
                // The design open in the editor only has its author id reassigned, with no name,
                // picture or save. syncedId is not considered here.
                if (design != null && (design.authorID == 0 || design.authorID == SocialManager.Instance.m_nDefaultUserID && SocialManager.Instance.m_nUserID != SocialManager.Instance.m_nDefaultUserID))
                    design.authorID = SocialManager.Instance.m_nUserID;
            }
        }

        /// <summary>
        /// Counts owned designs currently flagged as in the print queue.
        /// </summary>
        public int GetUserPrintSlotCount() => Enumerable.Count(Enumerable.Where(this.ownedDesigns.Values, (x => x.isInPrintQueue)));

        /// <summary>
        /// localDesignList is emptied and then read after MakerAssets' coroutine finishes, so the
        /// designs it holds then are the ones merged.
        /// </summary>
        public IEnumerator LoadLocalDesigns()
        {
            this.localDesignList.Clear();
            yield return this.StartCoroutine(MakerAssets.Instance.LoadLocalDesigns());
            foreach (DesignInfo designInfo in this.localDesignList)
            {
                // Designs without a uid, or already owned, are skipped, so entries already in the
                // dictionary are never replaced.
                if (designInfo.globalUID != null && !this.ownedDesigns.ContainsKey(designInfo.globalUID))
                {
                    // Unclaimed or default-user designs are claimed only when a real user id is
                    // set.
                    if (SocialManager.Instance.m_nUserID != 0 && (designInfo.authorID == 0 || designInfo.authorID == SocialManager.Instance.m_nDefaultUserID && SocialManager.Instance.m_nUserID != SocialManager.Instance.m_nDefaultUserID))
                    {
                        designInfo.authorID = SocialManager.Instance.m_nUserID;
                        designInfo.authorName = SocialManager.Instance.m_sUsername;
                        designInfo.authorPictureUrl = SocialManager.Instance.m_sUserPictureUrl;
                        designInfo.SaveMetadata(true);
                    }
                    // Designs by other authors are left out of the owned set.
                    if (designInfo.authorID == SocialManager.Instance.m_nUserID || designInfo.authorID == SocialManager.Instance.m_nDefaultUserID)
                        this.ownedDesigns.Add(designInfo.globalUID, designInfo);
                }
            }
            this.localDesignList.Clear();
            // Clears MakerAssets' loading flag here, after the merge rather than when its own
            // coroutine ends.
            MakerAssets.Instance.isLoadingLocalDesigns = false;
        }
    }
}
