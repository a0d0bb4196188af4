/*
 * Drives the home menu's profile, settings, parent, help-chat and account-link screens from one
 * scene singleton, and animates point and token awards into the profile points bar. An award
 * spawns a particle that iTween flies along a path rebuilt from stored nodes. Its completion
 * handler either sets new bar targets through UpdateProfilePoints or starts a level-up, and Update
 * then lerps the visible bar toward the target, with _levellingUp and _waitingToLevelUp holding it
 * until the level can change. Settings handlers write PlayerPrefs and SocialManager fields
 * directly and send server requests that name HandleSocialEvents as their reply target. Quitting
 * is intercepted once so that a changed design and pending mesh uploads can finish before
 * Application.Quit runs again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ArabicSupport;
using DarkTonic.MasterAudio;
using JetBrains.Annotations;
using CyneRa.Common.ExternalLink;
using CyneRa.Common.InputSystem;
using CyneRa.OAuth2;
using CyneRa.Settings;
using CyneRa.Utilities;
using Sketch.Core;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Scene singleton reached through Instance. It holds the user's level, pack and category
    /// lists, connection state and many inspector-assigned NGUI references. Most handlers reach
    /// shared managers through those managers' own static Instance properties, so those managers
    /// must exist by the time a handler runs.
    /// </summary>
    public class UserSettings : MonoBehaviour
    {
        /// <summary>
        /// Pages the settings area can show. Settings is pinned to 5, so Question, Messages and
        /// Parent take 6, 7 and 8, and no member has 3 or 4. Adding members before Settings leaves
        /// the later values unchanged, but adding them after it shifts them.
        /// </summary>
        public enum EnuSettingsPage
        {
            None,
            Profile,
            Hero,
            Settings = 5,
            Question,
            Messages,
            Parent
        }

        /// <summary>
        /// The show handlers record the page last opened here. HideMasterPanel resets it to None.
        /// </summary>
        public EnuSettingsPage currentPageShowing;

        /// <summary>
        /// Overwritten by UpdateLevel. StarTrailComplete detects a level change by parsing the
        /// profile button's level label, not by reading this field.
        /// </summary>
        public int userLevel = 1;
        /// <summary>
        /// An empty value means no PIN has been chosen, and OnShowParentClicked then opens the
        /// start panel instead of PIN entry. OnParentPINEntered fills it from the four digit
        /// inputs, and it is sent again with every permission change.
        /// </summary>
        public string parentPIN = "";
        public string parentToken = "";

        /// <summary>
        /// Last known parent permissions. OnParentPermissionToggled compares the toggles against
        /// these values, so a toggle change that matches them sends nothing.
        /// </summary>
        private bool parentAllowsViewing = true;
        private bool parentAllowsSharing = true;
        private bool parentAllowsComments = true;

        public string currentCategory = "";
        public string currentCategoryVoxel = "";
        public string currentCategoryHero = "";

        public List<string> userCategories = new List<string>();
        public List<string> userCategoriesVoxel = new List<string>();
        public List<string> userCategoriesHero = new List<string>();

        public Dictionary<string, int> newShapesInCategory = new Dictionary<string, int>();
        public Dictionary<string, int> newBlocksInCategory = new Dictionary<string, int>();
        public Dictionary<string, int> newItemsInHeroCategory = new Dictionary<string, int>();

        /// <summary>
        /// Filled by AddFeaturedPacks, with one list per design module. Each entry's category
        /// string is also appended to the matching userCategories list, so the two lists grow
        /// together.
        /// </summary>
        public List<ShapeExplorer.ShapePackData> shapePackDatas = new List<ShapeExplorer.ShapePackData>();
        public List<ShapeExplorer.ShapePackData> blockPackDatas = new List<ShapeExplorer.ShapePackData>();
        public List<ShapeExplorer.ShapePackData> heroPackDatas = new List<ShapeExplorer.ShapePackData>();

        public string[] internalCategories;
        public string[] internalCategoriesVoxel;
        public string[] internalCategoriesHero;

        private static string _selectedGestureName;

        /// <summary>
        /// Static, so the chosen gesture mode is shared by every reader regardless of which
        /// UserSettings instance is current.
        /// </summary>
        public static String selectedGestureName
        {
            get { return _selectedGestureName; }
            set
            {
                _selectedGestureName = value;
                // Null or empty values are stored in the field but not written to PlayerPrefs, so
                // the saved input mode survives a reset to empty.
                if (!String.IsNullOrEmpty(value))
                {
                    PlayerPrefs.SetString("SelectedInputMode", value);
                    // Trackpad mode is on only when the value equals the Trackpad enum member's
                    // name exactly; any other non-empty value turns it off.
                    TrackpadGestureInput.SetTrackpadModeSelected(value == GestureOptionTable.InputMode.Trackpad.ToString());
                }
            }
        }
        public static InputSelector.GestureOption selectedGesture;

        public GameObject unreadNotificationsBadge;

        public GameObject[] itemsToHideWhenViewingSelected;
        public GameObject logButtonShield;

        public Animator chatbotAnim;

        public UISlider profilePanelPointsSlider;
        public GameObject linkOAuthServicePanel; //holder - disable is hide this whole region of the log in screen cos it's not relevant
        public UILabel linkOAuthService; //visible text showing value
        public GameObject linkOAuthServicePopupList; // dropdown component - visibleText and scrollContent removed in inspector to make combo box
        public UIButtonSelectable linkOAuthServiceButton;
        public UILabel linkOAuthServiceButtonLabel;
        public UISprite linkOAuthServiceButtonBorder;
        public UISprite linkOAuthServiceButtonBackground;
        
        public GameObject uiBlocker;
        public GameObject dashboardButton;
        /// <summary>
        /// Star and token particles still in flight. Each trail-complete handler removes its own
        /// object, and ClearPointsInformation destroys any that remain.
        /// </summary>
        private List<GameObject> _starParticles = new List<GameObject>();

        /// <summary>
        /// Original node positions of each path, keyed by path. Every award rebuilds the path's
        /// nodes from these, so repeated rescaling never compounds. A path that was never
        /// registered here makes the dictionary lookup in AwardPoints or RewardTokens throw.
        /// </summary>
        private Dictionary<iTweenPath, List<Vector3>> _initialPathPoints = new Dictionary<iTweenPath, List<Vector3>>();

        /// <summary>
        /// Flight time in seconds for ordinary star and token trails. Challenge star rewards use a
        /// fixed one second instead.
        /// </summary>
        public float starPrefabDuration = 2f;
        /// <summary>
        /// Progress added per second to the bar lerp in Update. Progress reaches 1 when the bar
        /// arrives, so at 0.25 a full move takes four seconds.
        /// </summary>
        public float pointsBarFillSpeed = .25f;
        
        
        /// <summary>
        /// Start value of the current bar lerp. The value -1 marks that no lerp is running, so the
        /// next Update captures the bar's present value as the new start.
        /// </summary>
        private float _initialSliderLerpValue = -1f;

        public GameObject spinPrefab;
        private GameObject _spinObject;

        public UIInput nameInput;
        private string sPreviousUserName;
        public UILabel profileUsernameLabel;
        public UILabel profileKarmaLabel;
        public UILabel profileEffortLabel;

        public GameObject questionBubblePrefab;
        public GameObject answerBubblePrefab;
        public Transform askAQuestionGridTransform;
        public UIInput questionInput;
        public UIScrollBar questionScrollBar;
        public UIPanel questionUIPanel;

        public UIInput descriptionInput;
        private string sPreviousDescription = "";
        public UILabel joinDateLabel;
        public UILabel settingUsernameLabel;
        public UILabel emailLabel;
        public GameObject emailHeaderLabel;
        public UIButton memberEditButton;
        public UIButton memberJoinButton;
        public UILabel memberStatusLabel;

        public UIPopupListEx whoCanCommentPopupList;

        public UIToggle measurementSystemToggle;
        public UIToggle tooltipsToggle;
        public UIToggle soundToggle;

        public GameObject logoutButton;
        public UILabel logoutButtonLabel;
        public UISprite logoutButtonIcon;
        
        private string _sPictureUrl;
        private string _heroUID;

        public GameObject licenseKeyDescription;
        public GameObject sectionUnlocked;
        public GameObject sectionLocked;
        public UILabel unlockedFor;

        public UILabel classNameLabel;
        public GameObject classSection;
        public UIButton addClassCodeButton;

        public GameObject appInstallingLoadingIndicator;
        public GameObject openNewVersionButton;
        public UILabel versionLabel;

        public UIPopupListEx languageList;

        public LoadingIndicator licenceInputLoadingIndicator;
        public LoadingIndicator webLoadingIndicator;
        [HideInInspector]
        public bool isWaitingForServerResponse;

        /// <summary>
        /// Zero is the non-school value. Any larger id makes IsSchoolUser true, which switches the
        /// parent and member screens to their school variants.
        /// </summary>
        public int ProductKeyId { get; private set; }
        /// <summary>
        /// Zero means the user is in no class, as IsAssignedToAnyClass reports.
        /// </summary>
        public int ClassCode { get; private set; }

        public bool IsSchoolUser
        {
            get { return ProductKeyId > NonSchoolUserProductKey; }
        }

        public bool IsAssignedToAnyClass
        {
            get { return ClassCode != NoClassCode; }
        }

        /// <summary>
        /// True for any member level of 1 or higher. It reads SocialManager's local user info,
        /// which must already be set.
        /// </summary>
        public bool IsFullMember
        {
            get { return SocialManager.Instance.localUserInfo.memberLevel >= 1; }
        }

        public UIToggle showTipButtonsCheckbox;
        public GameObject[] tipButtons;
        public GameObject[] overlayShields;

        public string country;
        public string language;

        public Color color;
        public Color disabledInputColour;
        public Color enabledInputTextColour;
        public Color disabledInputTextColour;
        public Color selectedColour;

        public TweenScale maskerMakerHeadTweenScale;
        public GameObject speechBubbleObject;
        public UILabel speechBubbleLabel;

        public Color toggleColor;

        public bool wasInShop;

        private bool _waitingToLevelUp;

        public ParticleSystem starPointsExplosionParticle;

        /// <summary>
        /// Maps class code to class name. UpdateClassNameList replaces the whole dictionary, and
        /// the class dropdown and settings page look codes and names up here in both directions.
        /// </summary>
        private Dictionary<int, string> classNames = new Dictionary<int, string>();

        /// <summary>
        /// True while LoadHero runs past its initial waits, and false again once it finishes.
        /// </summary>
        public bool loadingHero;
        [HideInInspector]
        public bool openingProfile;
        private string licenceInputText = "";

        /// <summary>
        /// Captured in Start, so UpdateMemberStatus can put the status label back after other code
        /// has moved or re-pivoted it.
        /// </summary>
        [HideInInspector]
        public Vector3 originalStatusPosition;
        public UIWidget.Pivot originalStatusPivot; 

        public UIPopupListEx StreamSelectionPopup;
        /// <summary>
        /// A stream name waiting to be applied. Update moves it into StreamSelectionPopup on its
        /// next frame and clears it, which lets SetReleaseOptions run before the popup is ready.
        /// </summary>
        public string setStreamSelection = "";

        private bool origSettingsPosInit = false;

        public Vector3 lblSettingsUkrainPos;
        public Vector3 originalLblSettingPos;
        public Vector3 lblProfileArabicPos;

        /// <summary>
        /// Set on the first intercepted quit. Later quit requests, including the one issued by
        /// QuitWhenUploadsComplete, are then no longer cancelled.
        /// </summary>
        private bool _quitApplication;
        string newVersionFileNameCached;

        public bool userDescriptionUpdated;

        public Vector3 _lightHelpRotation = new Vector3(331, 30, 112);
        public Vector3 lightNormalRotation = new Vector3(331, 44, 112);

        /// <summary>
        /// Connection states are stored as ints. Starting at UNKNOWN means the first
        /// SetConnectionState call always differs from the previous state and repaints the
        /// indicators.
        /// </summary>
        private int _previousConnectionState = (int)ConnectionStates.UNKNOWN;
        private int _currentConnectionState = (int)ConnectionStates.UNKNOWN;
        /// <summary>
        /// Starting 60 seconds in the past makes the log-send cooldown already elapsed at launch.
        /// After a send, the log button stays shielded for _betweenLogSends seconds.
        /// </summary>
        private float _lastLogSend = -60f;
        private float _betweenLogSends = 60f;
        #region Singleton Pattern

        private static UserSettings instance;

        public static UserSettings Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The last UserSettings to wake becomes Instance. Nothing is checked for duplicates or
        /// cleared on destroy.
        /// </summary>
        private void Awake()
        {
            instance = this;
        }
        #endregion Singleton Pattern

        private void Start()
        {
            // Subscribed here and never removed in this class, so OnLanguageChanged runs on every
            // language switch for as long as this object lives.
            LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
            
            // Captured before any language change can move or re-pivot the label.
            originalStatusPosition = memberStatusLabel.transform.localPosition;
            originalStatusPivot = memberStatusLabel.pivot;
            
            // Records each star path's authored nodes before any award moves them. Dictionary.Add
            // throws if the same path appears twice in starPaths.
            for (int i = 0; i < starPaths.Length; i++)
            {
                List<Vector3> newPoints = new List<Vector3>(starPaths[i].nodes);
                _initialPathPoints.Add(starPaths[i], newPoints);
            }
            
            // Default values: blocker lines off, tooltips off, sound on. A stored 1 means on for
            // each.
            blockerGridToggle.value = PlayerPrefs.GetInt("ShowBlockerLines", 0) == 1;
            if (tooltipsToggle != null)
                tooltipsToggle.value = PlayerPrefs.GetInt("Tooltips", 0) == 1;
            if (soundToggle != null)
                soundToggle.value = PlayerPrefs.GetInt("Sound", 1) == 1;

            // Paints the link button for the label's current service text. It returns at once if
            // the link panel is inactive.
            OnLinkWithOAuth2ServicesChange();
            
            //Hide in Scene, but better to check in this script too
            if (SocialManager.Instance.activeRegion == EnuRegion.UAE || SocialManager.Instance.activeRegion == EnuRegion.UAEStaging)
            {
                linkOAuthServicePanel.SetActive(false);
            }
            
            // Runs as a coroutine on this object, so it stops if the object is deactivated or
            // destroyed.
            StartCoroutine(LegacyCreditsPageHandler.TryDownloadCreditPage());
        }

        /// <summary>
        /// Registers a path that is not in starPaths, such as the challenge star path, so that
        /// AwardPoints and RewardTokens can rebuild it. Registering the same path twice throws,
        /// because Dictionary.Add rejects duplicate keys.
        /// </summary>
        public void AddTweenPathInitialPositions(iTweenPath path, List<Vector3> points)
        {
            _initialPathPoints.Add(path, points);
        }

        /// <summary>
        /// True from a detected level change until LevelUp empties the bars. LevelUpAfterBarFilled
        /// waits for it to turn false.
        /// </summary>
        private bool _levellingUp;

        /// <summary>
        /// Lerp parameter of the current bar fill. It rises by deltaTime × pointsBarFillSpeed each
        /// frame, and Mathf.Lerp clamps it to 1.
        /// </summary>
        private float _progress;

        /// <summary>
        /// Relabels everything whose text depends on the language. The first item of the
        /// link-service popup is the localized none text, so that item must be retranslated before
        /// the linked service is re-applied.
        /// </summary>
        void OnLanguageChanged(LanguageManager languageManager)
        {
            Debug.Log("UserSettings OnLanguageChanged " + languageManager.CurrentlyLoadedCulture.languageCode);
            string settingNone = languageManager.GetTextValue("LinkSSONone");

            UIPopupListEx linkOAuthPopup = linkOAuthServicePopupList.GetComponent<UIPopupListEx>(); 
            //readable string (not one of constants) - none, clever, google - would make downloading translations from sheet script more complex
            bool bIsNone = false;
            // Checked before the item is replaced, because once it holds the new language's text
            // the label's old text no longer matches it.
            if (linkOAuthService.text == linkOAuthPopup.items[0])
            {
                Debug.Log("label=" + linkOAuthService.text + " option_none = " + settingNone + " first item= " + linkOAuthPopup.items[0]);
                bIsNone = true;
            }
            // Only the first item is localized. The other items remain service names, which later
            // code lower-cases and compares as service ids.
            linkOAuthPopup.items[0] = settingNone;
            
            if (bIsNone)
            {
                linkOAuthPopup.SetValueSilently(linkOAuthPopup.items[0]);
            }
            
            // Re-applies the linked service so the button label and popup value take the new
            // language.
            UpdateLinkWithOAuth2Service(SocialManager.Instance.userLinkedOAuthService); // service string is from progress bar
            
            // Only the no-email placeholder needs retranslating. A real address is left as it is.
            if(string.IsNullOrEmpty(SocialManager.Instance.m_sEmail))
                emailLabel.text = LanguageManager.Instance.GetTextValue("LabelNoEmail");
            
            // Setting the popup to its own value redraws its text in the new language without
            // raising its change handler.
            whoCanCommentPopupList.SetValueSilently(whoCanCommentPopupList.value);
            UILabel buttonSettingsLabel = buttonSettings.GetComponentInChildren<UILabel>();
            UILabel buttonProfileLabel = buttonProfile.GetComponentInChildren<UILabel>();
            
            // Only the offline and sync-available labels are localized text here. The synced state
            // shows no status labels, so it needs nothing.
            if (_currentConnectionState == (int)ConnectionStates.OFFLINE)
            {
                profileConnectionStatusLabel.text = LanguageManager.Instance.GetTextValue("ConnectionStatusOffline");
                profileConnectionSubStatusLabel.text = LanguageManager.Instance.GetTextValue("ConnectionSubStatusOffline");
            }
            else if (_currentConnectionState == (int)ConnectionStates.ONLINE_UNSYNCD)
            {
                profileConnectionStatusLabel.text = LanguageManager.Instance.GetTextValue("ConnectionStatusSyncAvailable");
                profileConnectionSubStatusLabel.text = LanguageManager.Instance.GetTextValue("ConnectionSubStatusSyncAvailable");
            }

            // Slot 9 is marked as not fetched, so the next visit reloads that location's data in
            // the new language. The length check guards against a shorter array; before the home
            // scene (and its challenge manager) is loaded there is nothing fetched yet.
            bool[] loadsPerfomed = ChallengeManager.Instance != null ? ChallengeManager.Instance.locationsFetchedThisSession : null;
            if (loadsPerfomed != null && loadsPerfomed.Length > 9)
            {
                loadsPerfomed[9] = false;
            }

            // Invoke with a tiny delay defers the rebuild to a later frame, after the relabelled
            // buttons have new sizes.
            Invoke("HackForceRebuildOfGridLayout", 0.001f); //Stupid GridLayout
        }

        void HackForceRebuildOfGridLayout()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(settingsButtonsPanel.GetComponent<RectTransform>());
        }

        /// <summary>
        /// Clears the editor hold, so a pending level-up and queued awards can continue on the next
        /// frame.
        /// </summary>
        public void LeftEditor()
        {
            _waitingToLevelUp = false;
        }

        /// <summary>
        /// Empties both bars for the new level and clears _levellingUp. That releases
        /// LevelUpAfterBarFilled, which then sets the new level's targets.
        /// </summary>
        private void LevelUp()
        {
            pointsFill.value = 0;
            incomingPointsFill.value = 0;
            _levellingUp = false;
        }

        /// <summary>
        /// Each frame this advances the bar lerp, replays queued awards once no level-up is held
        /// and the top bar is visible, lifts the log-button shield when its cooldown ends, and
        /// applies a pending stream selection.
        /// </summary>
        private void Update()
        {
            if (_profileSlidersNeedFilling)
            {
                // A new lerp starts when none is running, or during a level-up whose target is not
                // yet full. In the second case the target is forced to 1, so the bar first fills
                // completely before LevelUp empties it.
                if (_initialSliderLerpValue == -1 || (_levellingUp && incomingPointsFill.value != 1))
                {
                    if (_levellingUp) incomingPointsFill.value = 1;
                    _initialSliderLerpValue = pointsFill.value;
                    _progress = 0;
                }

                // Example: start 0.2, target 0.6, speed 0.25. After two seconds progress is 0.5
                // and the bar shows 0.4; after four seconds it reaches 0.6.
                _progress += Time.deltaTime * pointsBarFillSpeed;
                var newPointsBarValue = Mathf.Lerp(_initialSliderLerpValue, incomingPointsFill.value, _progress);
                pointsFill.value = newPointsBarValue;

                // Arrival is tested with Mathf.Approximately, so a float rounding difference
                // cannot keep the lerp running forever.
                if (Mathf.Approximately(newPointsBarValue, incomingPointsFill.value))
                {
                    // At a full bar during a level-up, LevelUp runs only once the editor hold is
                    // released. While the hold lasts, the bar stays full and the fill flag stays
                    // set.
                    if (_levellingUp && !_waitingToLevelUp)
                    {
                        LevelUp();
                    }
                    else if (!_levellingUp || !_waitingToLevelUp)
                    {
                        // Filling stops only when no hold is active. Resetting the start to -1
                        // lets the next target begin a fresh lerp.
                        if (!_waitingToLevelUp)
                        {
                            _profileSlidersNeedFilling = false;
                            _initialSliderLerpValue = -1;
                        }
                    }
                }
            }

            // Awards queued while the editor held a level-up are replayed only after the hold
            // clears and only while the top bar is showing, so their stars have somewhere visible
            // to land.
            if (incomingPointsAwards.Count > 0)
            {
                if (!_waitingToLevelUp)
                {
                    if (HomeMenu.Instance.topBar.activeSelf)
                    {
                        ProcessIncomingPoints();
                    }
                }
            }

            // The shield covers the log button during the send cooldown. It is lifted here only
            // while the settings page is open, and OnShowSettingsClicked sets it again on each
            // opening.
            if (settingsSettings.activeSelf && logButtonShield.activeSelf && Time.time > (_lastLogSend + _betweenLogSends))
            {
                logButtonShield.SetActive(false);
            }
            
            //For setting stream selection before home:start has been initialised, e.g. first login
            if (string.IsNullOrEmpty(setStreamSelection) == false)
            {
                // Applied here rather than in SetReleaseOptions, because the popup may not be
                // ready when the options arrive.
                StreamSelectionPopup.value = setStreamSelection;
                setStreamSelection = "";
            }
        }


        /// <summary>
        /// Unity calls this when a quit is requested. The first request is cancelled in
        /// StartApplicationQuit so that saving can run first.
        /// </summary>
        void OnApplicationQuit()
        {
            StartApplicationQuit();
        }

        /// <summary>
        /// Runs only once. The quit is cancelled, loading indicators are shown, and
        /// QuitWhenUploadsComplete calls Application.Quit itself later. Because the flag is set by
        /// then, that second quit is not cancelled.
        /// </summary>
        public void StartApplicationQuit()
        {
            if (!_quitApplication)
            {
                // Application.CancelQuit stops the pending quit, so the save-and-upload coroutine
                // can run before the application exits.
                Application.CancelQuit();

                LoginManager.Instance.ShowLoadingIndicator();

                if (DesignManager.Instance != null && ShapeManager.Instance != null)
                {
                    DesignManager.Instance.ShowLoadingIndicator();
                    ShapeManager.Instance.ShowLoadingIndicator();
                }

                StartCoroutine(QuitWhenUploadsComplete());
                // Set after the coroutine starts. Any later quit request, including the
                // coroutine's own, then skips this block and proceeds.
                _quitApplication = true;
            }
        }

        /// <summary>
        /// When online and logged in, this saves the open design if it changed since its last save,
        /// turns cameras off, and polls pending mesh uploads until none remain. Networking is then
        /// shut down and the application quits after one more frame.
        /// </summary>
        IEnumerator QuitWhenUploadsComplete()
        {
            if (SocialManager.IsConnectedToInternet && SocialManager.IsLoggedIn)
            {
                // The design counts as changed when its lastChange differs from the time of its
                // last save. The snapshot-and-save coroutine is awaited before uploads are
                // checked.
                if (ShapeManager.Instance != null && ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().lastChange != ShapeManager.Instance.lastChangeSaveTime)
                {
                    ShapeManager.Instance.PrepareCanvasToSave();
                    yield return StartCoroutine(ShapeManager.Instance.GetSnapshotAndSave(false));
                }
                else
                    yield return new WaitForEndOfFrame();

                // Only the popups camera stays on, so the only thing left visible is the
                // upload-wait prompt.
                TurnOffAllCameras();

                // Counts polling passes. The wait prompt appears on the fifth pass, about one
                // second after polling starts, because the passes are a quarter second apart.
                int checkCount = 0;
                bool popupShown = false;
                int numMeshes = MeshManager.Instance.GetNumMeshesNotOnServer();
                while (numMeshes > 0)
                {
                    checkCount++;
                    // popupShown makes the prompt appear only once. If the user answers No,
                    // polling simply continues until the uploads finish.
                    if (checkCount > 4 && !popupShown)
                    {
                        LoginManager.Instance.HideLoadingIndicator();
                        if (DesignManager.Instance != null && ShapeManager.Instance != null)
                        {
                            DesignManager.Instance.HideLoadingIndicator();
                            ShapeManager.Instance.HideLoadingIndicator();
                        }

                        PopupManager.Instance.ShowYesNoPopup("Waiting For Upload", "We haven't finished uploading your shapes to our servers. Please wait. If you exit now some data may be lost. Exit now?", LanguageManager.Instance.GetTextValue("ButtonYes"), LanguageManager.Instance.GetTextValue("ButtonNo"), gameObject, "ExitNow");
                        popupShown = true;
                    }

                    // A quarter-second wait between passes. The loop never times out on its own;
                    // it ends only when the pending count reaches zero or the user exits through
                    // ExitNow.
                    yield return new WaitForSeconds(.25f);
                    numMeshes = MeshManager.Instance.GetNumMeshesNotOnServer();
                }
            }

            // Reached at once when offline or logged out, so the application then quits without
            // waiting for any upload.
            if (SocialManager.Instance != null)
            {
                SocialManager.Instance.ShutDownNetworking();
            }

            // Waits one frame so the final log line and any last networking work can run before
            // quitting.
            yield return new WaitForEndOfFrame();
            Debug.Log("Quitting now that uploads are complete");
            Application.Quit();
        }

        /// <summary>
        /// Every camera reference is null-checked, so this works from any scene state. The iso
        /// gallery camera is found as a child named Camera under the gallery scene.
        /// </summary>
        private void TurnOffAllCameras() //turn off all cameras except for popup camera, which we need for exit popup
        {
            if (ReferenceManagerSplash.Instance.editorShapesCamera != null) ReferenceManagerSplash.Instance.editorShapesCamera.enabled = false;
            if (ReferenceManagerSplash.Instance.manipulationControlsCamera != null) ReferenceManagerSplash.Instance.manipulationControlsCamera.enabled = false;
            if (ReferenceManagerSplash.Instance.home3DSceneCamera != null) ReferenceManagerSplash.Instance.home3DSceneCamera.enabled = false;
            if (ReferenceManagerSplash.Instance.loginScreenCamera != null) ReferenceManagerSplash.Instance.loginScreenCamera.enabled = false;
            if (ReferenceManagerSplash.Instance.designBoundsCamera != null) ReferenceManagerSplash.Instance.designBoundsCamera.enabled = false;
            // The popups camera is kept on so the exit prompt can be seen.
            if (ReferenceManagerSplash.Instance.popupsCamera != null) ReferenceManagerSplash.Instance.popupsCamera.enabled = true;
            if (ReferenceManagerStart.Instance.otherUICamera != null) ReferenceManagerStart.Instance.otherUICamera.enabled = false;
            if (ReferenceManagerStart.Instance.uiBarsEditorScreenCamera != null) ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.enabled = false;
            if (ReferenceManagerStart.Instance.homePageCamera != null) ReferenceManagerStart.Instance.homePageCamera.enabled = false;
            if (ReferenceManagerStart.Instance.uiBarsHomeScreenCamera != null) ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled = false;
            if (ReferenceManagerStart.Instance.FoldOutCategoryCamera != null) ReferenceManagerStart.Instance.FoldOutCategoryCamera.enabled = false;
            if (ReferenceManagerStart.Instance.isoGalleryScene != null)
            {
                // Transform.Find returns null when no such child exists, and the camera is then
                // skipped.
                Transform cam = ReferenceManagerStart.Instance.isoGalleryScene.transform.Find("Camera");
                if (cam) cam.GetComponent<Camera>().enabled = false;
            }
            if (IsoWorld.Instance != null && IsoWorld.Instance.isoWorldCamera != null) IsoWorld.Instance.isoWorldCamera.enabled = false;
            if (ChallengeManager.Instance != null) ChallengeManager.Instance.HideChallengeScreen();
            if (GameMaker.Instance != null && GameMaker.Instance.gameBrowserPanel != null) GameMaker.Instance.gameBrowserPanel.SetActive(false);
        }

        /// <summary>
        /// Popup callback for the upload-wait prompt, called by name with the user's answer. A No
        /// answer does nothing, and the upload polling loop keeps running.
        /// </summary>
        void ExitNow(bool confirmed)
        {
            if (confirmed)
            {
                if (SocialManager.Instance != null)
                {
                    SocialManager.Instance.ShutDownNetworking();
                }

                Application.Quit();
            }
        }

        /// <summary>
        /// Resets profile inputs, locale fields and school state, for example after logout.
        /// Password inputs are each null-checked, because some login types have no current-password
        /// field.
        /// </summary>
        public void Clear()
        {
            if (nameInput)
            {
                nameInput.value = "";
            }

            descriptionInput.value = "";
            if (joinDateLabel)
            {
                joinDateLabel.text = "Creator since";
            }
            if(currentPasswordInput != null) //no current pw for fb III
                currentPasswordInput.value = "";
            if(newPasswordInput != null)
                newPasswordInput.value = "";
            if(newPasswordConfirmationInput)
                newPasswordConfirmationInput.value = "";

            isWaitingForServerResponse = false;
            country = "";
            language = "";

            sectionUnlocked.SetActive(false);
            sectionLocked.SetActive(true);

            // Passing the field itself clears it, because UpdateClassNameList empties
            // this.classNames before adopting its argument. The class label is then blanked.
            UpdateClassNameList(ref classNames);

            // Returns to a non-school user in no class, so IsSchoolUser and IsAssignedToAnyClass
            // both become false.
            SetProductKeyAsNonSchoolUser();
            SetAsNotInAnyClass();
        }

        /// <summary>
        /// A checked toggle means metric. The stored imperialMeasurements preference and
        /// UsingImperialSystem are both the inverse of the toggle.
        /// </summary>
        public void OnMeasurementsToggled()
        {
            AnalyticsManager.Instance.LogEvent("Profile:Settings:ToggleMeasurements", measurementSystemToggle.value ? 1 : 0);

            // Stores 0 when checked and 1 when unchecked, which is the reverse of the toggle
            // value.
            PlayerPrefs.SetInt("imperialMeasurements", measurementSystemToggle.value ? 0 : 1);
            DimensionsManager.Instance.UsingImperialSystem = !measurementSystemToggle.value;
        }

        public void OnTooltipsToggled()
        {
            PlayerPrefs.SetInt("Tooltips", tooltipsToggle.value ? 1 : 0);
        }

        /// <summary>
        /// Stores the choice and fires one of two code-triggered sound events on the PerfManager
        /// object: event 2 when turned on and event 1 when turned off.
        /// </summary>
        public void OnSoundToggled()
        {
            PlayerPrefs.SetInt("Sound", soundToggle.value ? 1 : 0);
            if (soundToggle.value)
            {
                PerfManager.Instance.gameObject.GetComponent<EventSounds>().ActivateCodeTriggeredEvent2();
            }
            else
            {
                PerfManager.Instance.gameObject.GetComponent<EventSounds>().ActivateCodeTriggeredEvent1();
            }
        }

        /// <summary>
        /// Discards unsaved edits by restoring the last saved name and description, and blanks
        /// every password field.
        /// </summary>
        public void RefreshInputFields()
        {
            if (nameInput) nameInput.value = sPreviousUserName;
            descriptionInput.value = sPreviousDescription;
            currentPasswordInput.value = "";
            newPasswordInput.value = "";
            if(newPasswordConfirmationInput)
                newPasswordConfirmationInput.value = "";
        }

        /// <summary>
        /// Activates the indicator before playing its scale tween forward. A tween on an inactive
        /// object would not play.
        /// </summary>
        public void CompetitionIndicatorFadeIn()
        {
            validCompetitionIndicator.gameObject.SetActive(true);
            validCompetitionIndicator.GetComponent<TweenScale>().PlayForward();
        }

        /// <summary>
        /// Null-safe, unlike CompetitionIndicatorFadeIn, so it can run when the indicator is not
        /// assigned.
        /// </summary>
        public void HideCompetitionIndicator()
        {
            if (validCompetitionIndicator == null)
                return;

            validCompetitionIndicator.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Does nothing while the linked panel shows. Otherwise it begins the external account
        /// login, with this object as the reply target, and shows a loading indicator.
        /// </summary>
        public void ConnectToPolarButtonPressed()
        {
            if (polarLinkedPanel.activeSelf) return;
            SocialManager.Instance.PolarPreLogin(gameObject); 
            DesignManager.Instance.ShowLoadingIndicator();
        }

        /// <summary>
        /// Shows a confirmation and swaps the panels to the linked state.
        /// </summary>
        public void PolarTokenApproved()
        {
            var lm = LanguageManager.Instance;
            PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleLinkPolar"),
                                                lm.GetTextValue("PopupContentLinkPolar"), lm.GetTextValue("ButtonOk"));
            polarUnlinkedPanel.SetActive(false);
            polarLinkedPanel.SetActive(true);
        }

        /// <summary>
        /// Asks for confirmation. The popup calls ConfirmUnlinkPolar on this object with the
        /// answer.
        /// </summary>
        public void UnlinkPolarButtonPressed()
        {
            var lm = LanguageManager.Instance;
                PopupManager.Instance.ShowYesNoPopup(lm.GetTextValue("PopupTitleUnlinkPolar"),
                                                lm.GetTextValue("PopupContentUnlinkPolar"), 
                                                lm.GetTextValue("ButtonYes"), lm.GetTextValue("ButtonNo"), gameObject, "ConfirmUnlinkPolar");
        }

        /// <summary>
        /// On Yes, this sends the unlink and clears the stored token at once. OnShowSettingsClicked
        /// picks the linked or unlinked panel from whether that token is empty.
        /// </summary>
        private void ConfirmUnlinkPolar(bool unlink)
        {
            if (unlink)
            {
                SocialManager.Instance.UnlinkPolarAccount(null);
                SocialManager.Instance.polarAccessToken = string.Empty;
                polarLinkedPanel.SetActive(false);
                polarUnlinkedPanel.SetActive(true);
            }
        }

        /// <summary>
        /// Walks the list oldest first and clears it afterwards. Every queued award is
        /// removed, but only those for the current user id are played. Awards queued for another
        /// account are dropped.
        /// </summary>
        public void ProcessIncomingPoints()
        {
            for (int i = 0; i < incomingPointsAwards.Count; i++)
            {
                if (SocialManager.Instance.m_nUserID == incomingPointsAwards[i].userId)
                {
                    AwardPoints(incomingPointsAwards[i].pointsValue, incomingPointsAwards[i].currentPoints, incomingPointsAwards[i].levelPointsStart, incomingPointsAwards[i].levelPointsEnd, incomingPointsAwards[i].userLevel, incomingPointsAwards[i].levelName, incomingPointsAwards[i].tokens, false);
                }
            }
            incomingPointsAwards.Clear();
        }

        /// <summary>
        /// Destroys stars still in flight in reverse order, then drops queued awards and every fill
        /// and level-up flag. Their completion handlers can then no longer act on a stale award.
        /// </summary>
        public void ClearPointsInformation()
        {
            if (_starParticles.Count > 0)
            {
                for (int i = _starParticles.Count - 1; i >= 0; i--)
                {
                    Destroy(_starParticles[i]);
                }

                _starParticles.Clear();
            }

            incomingPointsAwards.Clear();
            _profileSlidersNeedFilling = false;
            _levellingUp = false;
            _waitingToLevelUp = false;
        }

        /// <summary>
        /// Plays one award: it spawns a star whose emission scales with the points and flies it to
        /// the points bar along a rebuilt path, and StarTrailComplete receives every value it
        /// needs. While a level-up is held in the editor, the award is queued instead.
        /// </summary>
        public void AwardPoints(int pointsValue, int currentPoints, int levelPointsStart, int levelPointsEnd, int userLevel, string levelName, int tokens, bool challengeReward = false)
        {
            // Image-maker sessions show no awards and do not queue them.
            if (SocialManager.Instance.isImageMaker) return;

            // The award is stored with the current user id, so that ProcessIncomingPoints can
            // later drop awards belonging to a different account.
            if (_waitingToLevelUp && ShapeManager.Instance.isEditorEnabled)
            {
                incomingPointsAwards.Add(new PointsAward(SocialManager.Instance.m_nUserID, pointsValue, currentPoints, levelPointsStart, levelPointsEnd, userLevel, levelName, tokens));
                return;
            }
            // Outside the editor a held level-up is released here, and this award plays
            // immediately.
            if (_waitingToLevelUp && !ShapeManager.Instance.isEditorEnabled)
            {
                _waitingToLevelUp = false;
            }

            GameObject pointsStar = Instantiate(pointsStarPrefab);
            _starParticles.Add(pointsStar);

            // Emission is half the points, rounded and clamped to 10–50. For example, 30 points
            // gives 15, 8 points gives 10 and 300 points gives 50. The child system always gets 5
            // less.
            int emission = Mathf.RoundToInt(pointsValue * .5f);
            emission = Mathf.Clamp(emission, 10, 50);
            pointsStar.GetComponent<ParticleSystem>().emissionRate = emission;
            pointsStar.transform.GetChild(0).GetComponent<ParticleSystem>().emissionRate = emission - 5;
            // Above 100 points an extra particle effect is parented at the star's origin, and the
            // main emission is halved. For example, 300 points gives a clamped 50, which is halved
            // to 25.
            if (pointsValue > 100)
            {
                GameObject expandedParticles = Instantiate(expandedPointsStarPrefab);
                expandedParticles.transform.parent = pointsStar.transform;
                expandedParticles.transform.localPosition = Vector3.zero;
                pointsStar.GetComponent<ParticleSystem>().emissionRate = (int)(emission/2f);
            }

            // The order of this list is a contract. StarTrailComplete casts index 0 to the star
            // object, indexes 1–5 and 7 to ints, index 6 to a string, and indexes 8–9 to bools.
            // Reordering it breaks those casts.
            List<object> arguments = new List<object>();
            arguments.Add(pointsStar);
            arguments.Add(pointsValue);
            arguments.Add(currentPoints);
            arguments.Add(levelPointsStart);
            arguments.Add(levelPointsEnd);
            arguments.Add(userLevel);
            arguments.Add(levelName);
            arguments.Add(tokens);
            arguments.Add(challengeReward);
            // Records whether the editor was open when the award started.
            arguments.Add(ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled);


            // Challenge rewards fly along the challenge star path, so that path must already be
            // registered through AddTweenPathInitialPositions. Other awards pick one of the star
            // paths at random.
            var path = challengeReward ? ChallengeManager.Instance.challengeStarPath : starPaths[Random.Range(0, starPaths.Length)];

            //Recalculate the locations of all the points on the path
            Vector3 endPosInLocalNGUIUnits = starPathEndTransform.localPosition - bottomLeftAnchorTransform.localPosition;

            // The target's local offset from the bottom-left anchor is treated as screen pixels,
            // scaled by screen height over 768. For example, at 1080 pixels the factor is 1.40625,
            // so an offset of (200, 50) becomes (281.25, 70.3125).
            float scaleFactor = Screen.height / 768f;
            endPosInLocalNGUIUnits.x = scaleFactor * endPosInLocalNGUIUnits.x;
            endPosInLocalNGUIUnits.y = scaleFactor * endPosInLocalNGUIUnits.y;

            // Converts that screen point into world space with the popups camera, which is the
            // camera the star is seen through.
            var endPosInWorldUnits = ReferenceManagerSplash.Instance.popupsCamera.ScreenToWorldPoint(endPosInLocalNGUIUnits);

            // The world position of the screen's bottom-left corner, divided by this template
            // vector, gives a per-axis stretch. For example, a corner at (-1.7778, -1) yields
            // about (1.333, 1), which widens the path horizontally.
            var cameraTemplateAspect = new Vector3(-1.3333f, -1f);
            var testPos = ReferenceManagerSplash.Instance.popupsCamera.ScreenToWorldPoint(Vector3.zero);
            var extraScale = new Vector3(testPos.x / cameraTemplateAspect.x, testPos.y / cameraTemplateAspect.y, 1);
            // The authored last node is the reference point. Subtracting it makes each path end at
            // the origin before scaling.
            Vector3 oldEndPos = _initialPathPoints[path][path.nodeCount - 1];
            // Each node becomes (original − original last) × stretch + target, so the last node
            // lands exactly on the target whatever shape the path has.
            for (int i = 0; i < path.nodeCount; i++)
            {
                path.nodes[i] = _initialPathPoints[path][i] - oldEndPos;
                path.nodes[i].Scale(extraScale);
                path.nodes[i] += endPosInWorldUnits;
            }
            //Playing the StarPath sound
            MasterAudio.PlaySoundAndForget("StarPath"); //this star path sound is in the database inside soundManager

            // iTween sends StarTrailComplete to this object with the argument list when the move
            // ends. Challenge stars take one second, and other stars take starPrefabDuration.
            iTween.MoveTo(pointsStar, iTween.Hash("path", iTweenPath.GetPath(path.pathName), "movetopath", false, "time", (challengeReward ? 1f : starPrefabDuration), "easetype", "linear",
                                                  "oncomplete", "StarTrailComplete", "oncompletetarget", gameObject, "oncompleteparams", arguments));
        }

        /// <summary>
        /// Same path rebuild as AwardPoints, but it always uses the challenge star path and aims at
        /// the token counter's anchor. Only the particle and the token count are passed on.
        /// </summary>
        public void RewardTokens(int tokens)
        {
            GameObject tokenParticle = Instantiate(tokenParticlePrefab);
            _starParticles.Add(tokenParticle);

            List<object> arguments = new List<object>();
            arguments.Add(tokenParticle);
            arguments.Add(tokens);

            iTweenPath path = ChallengeManager.Instance.challengeStarPath;

            // The offset is measured from the same bottom-left anchor as the star target and goes
            // through the same 768-based scaling and camera conversion.
            Vector3 endPosInLocalNGUIUnits = tokenPathEndTransform.localPosition - bottomLeftAnchorTransform.transform.localPosition;

            float scaleFactor = Screen.height / 768f;
            endPosInLocalNGUIUnits.x = scaleFactor * endPosInLocalNGUIUnits.x;
            endPosInLocalNGUIUnits.y = scaleFactor * endPosInLocalNGUIUnits.y;

            var endPosInWorldUnits = ReferenceManagerSplash.Instance.popupsCamera.ScreenToWorldPoint(endPosInLocalNGUIUnits);

            var cameraTemplateAspect = new Vector3(-1.3333f, -1f);
            var testPos = ReferenceManagerSplash.Instance.popupsCamera.ScreenToWorldPoint(Vector3.zero);
            var extraScale = new Vector3(testPos.x / cameraTemplateAspect.x, testPos.y / cameraTemplateAspect.y, 1);
            Vector3 oldEndPos = _initialPathPoints[path][path.nodeCount - 1];
            for (int i = 0; i < path.nodeCount; i++)
            {
                path.nodes[i] = _initialPathPoints[path][i] - oldEndPos;
                path.nodes[i].Scale(extraScale);
                path.nodes[i] += endPosInWorldUnits;
            }

            iTween.MoveTo(tokenParticle, iTween.Hash("path", iTweenPath.GetPath(path.pathName), "movetopath", false, "time", (starPrefabDuration), "easetype", "linear",
                                                     "oncomplete", "TokenTrailComplete", "oncompletetarget", gameObject, "oncompleteparams", arguments));
        }

        /// <summary>
        /// Stops emission and refreshes the token label from SocialManager's current total, not
        /// from the awarded count. It notifies the reward panel if that panel is showing.
        /// </summary>
        void TokenTrailComplete(List<object> arguments)
        {
            var particleObject = (GameObject)arguments[0];
            _starParticles.Remove(particleObject);
            int tokens = (int)arguments[1];

            ParticleSystem ps = particleObject.GetComponent<ParticleSystem>();
            ps.enableEmission = false;

            // NumberToShortString shortens large totals, for example 1234 becomes 1.2k.
            profileSettingsTokenCountLabel.text = NumberToShortString(SocialManager.Instance.tokens);

            if (CompleteStepsHandler.Instance.standardRewardPanel.activeSelf)
            {
                CompleteStepsHandler.Instance.RewardReceived();
            }

            // The delayed destroy lets particles already emitted finish before the object is
            // removed.
            Destroy(particleObject, 3);
        }

        /// <summary>
        /// Unpacks the list built in AwardPoints, bursts the bar's explosion effect and stops the
        /// star's emission. It then either starts a level-up or simply sets the bar's new targets.
        /// </summary>
        void StarTrailComplete(List<object> arguments)
        {
            var particleObject = (GameObject)arguments[0];
            _starParticles.Remove(particleObject);
            int pointsValue = (int)arguments[1];
            int currentPoints = (int)arguments[2];
            int levelPointsStart = (int)arguments[3];
            int levelPointsEnd = (int)arguments[4];
            int userLevel = (int)arguments[5];
            string levelName = (string)arguments[6];
            int tokens = (int)arguments[7];
            var isChallenge = (bool)arguments[8];
            var isEditor = (bool)arguments[9];

            starPointsExplosionParticle.Play();
            starPointsExplosionParticle.GetComponentInChildren<ParticleSystem>().Play();
            particleObject.GetComponent<ParticleSystem>().enableEmission = false;
            foreach (ParticleSystem ps in particleObject.GetComponentsInChildren<ParticleSystem>())
            {
                ps.enableEmission = false;
            }

            Destroy(particleObject, 3);

            // The arrival sound plays only when the top bar is visible.
            if (HomeMenu.Instance.topBar.activeInHierarchy)
            {
                MasterAudio.PlaySoundAndForget("StarPathEnd"); //follow this sound when it goes into the bar, currently there's not a good sound for it
            }

            // A level change is detected by comparing the profile button's level label with the
            // awarded level. int.Parse throws if that label does not hold a whole number.
            if (int.Parse(buttonProfileLevelNumLabel.text) != userLevel)
            {
                _levellingUp = true;
                // The level-up is held while the editor is open or meshes are still downloading.
                // Update then keeps the bar full until LeftEditor, CheckLevelUp, a new award
                // outside the editor or opening the profile clears the hold.
                _waitingToLevelUp = ShapeManager.Instance.isEditorEnabled || SocialManager.Instance.HasActiveMeshDownloads;
                StartCoroutine(LevelUpAfterBarFilled(currentPoints, levelPointsStart, levelPointsEnd, userLevel, levelName, tokens));

                // Setting the fill flag makes Update push the target to full and lerp the bar up
                // to it before LevelUp empties it.
                _profileSlidersNeedFilling = true;
                return; //never want to flicker full before levelling up
            }

            // With no level change, this only sets the new targets for Update to lerp toward.
            UpdateProfilePoints(currentPoints, levelPointsStart, levelPointsEnd, false);
        }

        /// <summary>
        /// Waits while the top bar is hidden and a sync is still running. It stops waiting as soon
        /// as either condition ends, then shows the level-up stinger in its login mode.
        /// </summary>
        public IEnumerator LevelUpWhenLoginComplete(int userLevel, string levelName, int tokensForPreviousUse)
        {
            while (!HomeMenu.Instance.topBar.activeInHierarchy && SocialManager.Instance.syncInProgress)
            {
                yield return null;
            }

            LevelUpStinger.Instance.ShowLevelUpStinger(userLevel, levelName, tokensForPreviousUse, true);
        }

        /// <summary>
        /// Waits until LevelUp has cleared _levellingUp and mouse button 1 is released. It then
        /// applies the new level, tokens and bar targets and shows the stinger. If the user has
        /// logged out meanwhile, it stops without changing anything.
        /// </summary>
        IEnumerator LevelUpAfterBarFilled(int currentPoints, int levelPointsStart, int levelPointsEnd, int userLevel, string levelName, int tokens)
        {
            while (_levellingUp || DesktopInputManager.Instance.isMouse1Down)
            {
                yield return null;
            }

            if (!HandleSocialEvents.Instance.isLoggedIn) yield break;
            
            // The awarded tokens are added to SocialManager's current total for display.
            // UpdateLevel itself does not store the token count.
            UpdateLevel(userLevel, levelName, SocialManager.Instance.tokens + tokens);
            UpdateProfilePoints(currentPoints, levelPointsStart, levelPointsEnd, false);
            LevelUpStinger.Instance.ShowLevelUpStinger(userLevel, levelName, tokens, false);
        }

        /// <summary>
        /// Sets the bar targets for the given level range. If instant is true, the visible bar
        /// jumps straight to the target; otherwise Update lerps toward it. The range and points are
        /// kept for GetPointsFillAmount.
        /// </summary>
        public void UpdateProfilePoints(int points, int pointsStart, int pointsEnd, bool instant)
        {
            if (!pointsFill.gameObject.activeSelf)
            {
                pointsFill.gameObject.SetActive(true);
                incomingPointsFill.gameObject.SetActive(true);
            }

            // Example: 150 points in a 100–300 level gives a spread of 200, a fill of 0.25 and the
            // label 50/200. A zero spread gives a non-finite float instead of throwing.
            int levelSpread = pointsEnd - pointsStart;
            float fillAmount = (points - pointsStart) / ((float)levelSpread);

            // The incoming bar and the profile panel's bar take the target directly. Only
            // pointsFill is animated.
            incomingPointsFill.value = fillAmount;
            profilePointsFill.value = fillAmount;

            if (instant)
            {
                pointsFill.value = fillAmount;
            }
            else
            {
                _profileSlidersNeedFilling = true;
            }

            // The label is rebuilt from the fill fraction. Casting to int truncates, so it shows
            // whole points gained within the level over the level's span.
            profileSettingsPointsLabel.text = ((int)(fillAmount * levelSpread)) + "/" + levelSpread;

            // Stored for GetPointsFillAmount, which the profile panel reads when it opens.
            levelPointsStart = pointsStart;
            levelPointsEnd = pointsEnd;
            currentLevelPoints = points;
        }

        /// <summary>
        /// Same fraction as UpdateProfilePoints, recomputed from the stored fields. For example,
        /// 150 points with start 100 and end 300 gives 0.25.
        /// </summary>
        public float GetPointsFillAmount()
        {
            return (float)(currentLevelPoints - levelPointsStart) / (float)(levelPointsEnd - levelPointsStart);
        }

        /// <summary>
        /// Stores the level and writes it to both level labels. StarTrailComplete later parses the
        /// button label to detect the next level change.
        /// </summary>
        public void UpdateLevel(int levelNum, string levelName, int tokens)
        {
            userLevel = levelNum;
            buttonProfileLevelNumLabel.text = levelNum.ToString();
            profileSettingsLevelNumLabel.text = levelNum.ToString();

            // Arabic level names are reshaped by ArabicFixer before display.
            if (ArabicFixer.IsCurrentLanguageArabic)
                levelName = ArabicFixer.Fix(levelName, true);

            profileSettingsLevelNameLabel.text = levelName;
        }

        /// <summary>
        /// Sets the named layer on the transform and, depth first, on every descendant.
        /// </summary>
        void ChangeLayersRecursively(Transform trans, string name)
        {
            trans.gameObject.layer = LayerMask.NameToLayer(name);
            foreach (Transform child in trans)
            {
                ChangeLayersRecursively(child, name);
            }
        }

        [UsedImplicitly]
        public void OnDashboardButtonPresssed()
        {
            ExternalLink.OpenDashboardLink();    
        }

        #region settingsSettings Page

        public GameObject settingsPageButton;
        public GameObject[] settingsPagePanels;
        public GameObject polarUnlinkedPanel;
        public GameObject polarLinkedPanel;

        /// <summary>
        /// Flips each panel's active state. Called when the first panel is hidden, it shows the
        /// panels that were hidden and hides those that were shown.
        /// </summary>
        public void ToggleSettingsPage()
        {
            foreach (var panel in settingsPagePanels)
            {
                panel.SetActive(!panel.activeSelf);
            }
        }

        public UIToggle qualityToggle;
        /// <summary>
        /// Checked selects quality level 0 and unchecked selects level 3. Both choices are logged
        /// to analytics.
        /// </summary>
        public void OnQualityToggleToggled()
        {
            AnalyticsManager.Instance.LogEvent("Profile:Settings:QualityToggled", qualityToggle.value ? 1 : 0);
            if (qualityToggle.value)
            {
                PerfManager.Instance.SetQuality(0);
            }
            else
            {
                PerfManager.Instance.SetQuality(3);
            }
        }

        public UIToggle blockerGridToggle;
        [UsedImplicitly]
        public void OnBlockerLinesToggled()
        {
            // Logged before the preference changes. The stored 1 or 0 is what Start reads back
            // into the toggle.
            AnalyticsManager.Instance.LogEvent("Profile:Settings:ToggleBlockerLines", blockerGridToggle.value ? 1 : 0);

            if (blockerGridToggle.value)
            {
                PlayerPrefs.SetInt("ShowBlockerLines", 1);
            }
            else
            {
                PlayerPrefs.SetInt("ShowBlockerLines", 0);
            }

            // Textures are reapplied only when a World singleton exists, so the change appears at
            // once in an open world.
            if (Singleton<World>.Instance != null)
            {
                Singleton<World>.Instance.ApplyTexturesFromData();
            }
        }

        public UIInput inputParentPIN1;
        public UIInput inputParentPIN2;
        public UIInput inputParentPIN3;
        public UIInput inputParentPIN4;

        public GameObject parentStartPanel;
        public GameObject parentSchoolPanel;
        public GameObject parentPINPanel;
        public GameObject parentPINEnter;
        public GameObject parentPINChoose;
        public GameObject parentPINInvalid;
        public GameObject parentSettingsPanel;
        public GameObject parentSettingsSaved;

        public UIToggle parentViewingToggle;
        public UIToggle parentSharingToggle;
        public UIToggle parentCommentsToggle;

        /// <summary>
        /// Entry point for a deep link that opens parent PIN choice. It opens the master panel
        /// without forcing, hides profile settings, selects the parent tab if needed and shows the
        /// PIN chooser.
        /// </summary>
        public void OnDeepLinkToParentPIN()
        {
            OnShowProfileMasterPanelClicked(false);
            OnHideProfileSettingsClicked();
            if (!buttonParent.isSelected)
                buttonParent.OnClick();
            OnShowParentClicked(true);
        }

        /// <summary>
        /// Decides which parent panel to show. School users get the school panel; users with no PIN
        /// who are not choosing one get the start panel; everyone else gets PIN entry, or PIN
        /// choice when chooseNewPIN is true. If the PIN panel is already open, this only reselects
        /// the parent button.
        /// </summary>
        public void OnShowParentClicked(bool chooseNewPIN = false)
        {
            AnalyticsManager.Instance.LogEvent("Profile:Button:Parent");
            // The panels are reset only when PIN entry is not already showing, so digits already
            // typed are kept.
            if (!parentPINPanel.activeSelf)
            {
                ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformSettings.position; //reset position if they have been panning camera
                ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformSettings.rotation;

                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = HomeScreenBackgroundColour.WhiteTop;
                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = HomeScreenBackgroundColour.WhiteBottom;

                ReferenceManagerSplash.Instance.userProfileLight.transform.localEulerAngles = lightNormalRotation;

                // School users never see PIN entry, whatever chooseNewPIN says.
                if (IsSchoolUser)
                {
                    parentSchoolPanel.SetActive(true);
                    parentStartPanel.SetActive(false);
                    parentPINPanel.SetActive(false);
                }
                else if (!chooseNewPIN && string.IsNullOrEmpty(parentPIN))
                {
                    parentStartPanel.SetActive(true);
                    parentPINPanel.SetActive(false);
                }
                else
                {
                    // All four digit boxes are cleared, and the invalid-PIN warning is hidden for
                    // a fresh attempt.
                    parentPINPanel.SetActive(true);
                    parentPINEnter.SetActive(!chooseNewPIN);
                    parentPINChoose.SetActive(chooseNewPIN);
                    parentPINInvalid.SetActive(false);
                    inputParentPIN1.value = "";
                    inputParentPIN2.value = "";
                    inputParentPIN3.value = "";
                    inputParentPIN4.value = "";
                }

                parentSettingsPanel.SetActive(false);
                currentPageShowing = EnuSettingsPage.Parent;
            }
            else
            {
                // The parent panel is already open, so only the tab selection is refreshed.
                buttonParent.ChangeSelection(true);
            }
        }

        /// <summary>
        /// Hides all four parent panels if any one of them is showing.
        /// </summary>
        public void OnHideParentClicked(bool ignoreColour = false)
        {
            if (parentPINPanel.activeSelf || parentSettingsPanel.activeSelf || parentSchoolPanel.activeSelf || parentStartPanel.activeSelf)
            {
                parentSchoolPanel.SetActive(false);
                parentStartPanel.SetActive(false);
                parentPINPanel.SetActive(false);
                parentSettingsPanel.SetActive(false);
            }
        }

        [UsedImplicitly]
        public void OnParentStart()
        {
            // Users with member level 0 go through the join flow first. Members go straight to the
            // external adult verification link.
            if (SocialManager.Instance.localUserInfo.memberLevel == 0)
            {
                MemberJoinButtonPressed();
            }
            else
            {
                ExternalLink.OpenVerifyAdultLink();
            }
        }

        [UsedImplicitly]
        public void OnParentForgotPIN()
        {
            ExternalLink.OpenVerifyAdultLink();
        }

        /// <summary>
        /// Called as each PIN digit box changes. A non-empty value moves hover and selection to the
        /// box to its right, using that box's UIKeyNavigation, so typing flows across the four
        /// boxes.
        /// </summary>
        public void OnParentPINDigitEntered(UIInput sender)
        {
            if (sender.value != "")
            {
                // GetRight must return an object here, because the next line reads a component
                // from it.
                UICamera.hoveredObject = sender.gameObject.GetComponent<UIKeyNavigation>().GetRight();
                UIInput uiInput = UICamera.hoveredObject.GetComponent<UIInput>();
                if (uiInput != null)
                {
                    uiInput.isSelected = true;
                }
            }
        }

        /// <summary>
        /// Joins the four one-digit boxes in order into the PIN and sends it with the parent token.
        /// The reply goes to HandleSocialEvents, and OnParentPINValid or OnParentPINInvalid then
        /// hides the loading indicator.
        /// </summary>
        public void OnParentPINEntered()
        {
            LoginManager.Instance.ShowLoadingIndicator();

            parentPIN = inputParentPIN1.value + inputParentPIN2.value + inputParentPIN3.value + inputParentPIN4.value;
            SocialManager.Instance.SendParentPIN(parentToken, parentPIN, HandleSocialEvents.Instance.gameObject);
        }

        /// <summary>
        /// Applies permissions from a server reply. The fields are set before the toggles, so if
        /// setting a toggle raises OnParentPermissionToggled, that handler finds no difference and
        /// sends nothing.
        /// </summary>
        public void UpdateParentPermissions(Dictionary<string, object> aData)
        {
            // The value "t" means allowed. Any other string, such as "f", means not allowed. A
            // missing key throws.
            parentAllowsViewing = (string)aData["allow_viewing"] == "t";
            parentAllowsSharing = (string)aData["allow_sharing"] == "t";
            parentAllowsComments = (string)aData["allow_comments"] == "t";
            parentViewingToggle.value = parentAllowsViewing;
            parentSharingToggle.value = parentAllowsSharing;
            parentCommentsToggle.value = parentAllowsComments;
            // Viewing and sharing map to Worldwide when allowed and Blocked otherwise. Comments
            // are banned when not allowed.
            SocialManager.Instance.m_eViewingPolicy = parentAllowsViewing ? EnuPolicyScope.Worldwide : EnuPolicyScope.Blocked;
            SocialManager.Instance.m_eSharingPolicy = parentAllowsSharing ? EnuPolicyScope.Worldwide : EnuPolicyScope.Blocked;
            SocialManager.Instance.banComments = !parentAllowsComments;
        }

        public void OnParentPINValid()
        {
            parentPINPanel.SetActive(false);
            parentSettingsPanel.SetActive(true);
            parentPINInvalid.SetActive(false);
            LoginManager.Instance.HideLoadingIndicator();
        }

        public void OnParentPINInvalid()
        {
            parentPINPanel.SetActive(true);
            parentPINInvalid.SetActive(true);
            parentSettingsPanel.SetActive(false);
            LoginManager.Instance.HideLoadingIndicator();
        }

        public void OnParentSettingsSaved()
        {
        }

        /// <summary>
        /// Sends only when at least one toggle differs from the last known value. The local
        /// policies are updated first, and the stored PIN goes with the request.
        /// </summary>
        public void OnParentPermissionToggled()
        {
            if (parentAllowsViewing != parentViewingToggle.value || parentAllowsSharing != parentSharingToggle.value || parentAllowsComments != parentCommentsToggle.value)
            {
                parentAllowsViewing = parentViewingToggle.value;
                parentAllowsSharing = parentSharingToggle.value;
                parentAllowsComments = parentCommentsToggle.value;
                SocialManager.Instance.m_eViewingPolicy = parentAllowsViewing ? EnuPolicyScope.Worldwide : EnuPolicyScope.Blocked;
                SocialManager.Instance.m_eSharingPolicy = parentAllowsSharing ? EnuPolicyScope.Worldwide : EnuPolicyScope.Blocked;
                SocialManager.Instance.banComments = !parentAllowsComments;
                SocialManager.Instance.SetParentPermissions(parentPIN, parentAllowsViewing, parentAllowsSharing, parentAllowsComments, HandleSocialEvents.Instance.gameObject);
            }
        }
        #endregion settingsSettings Page
        #region profileSettings Page

        /// <summary>
        /// Points and level range saved by UpdateProfilePoints and read by GetPointsFillAmount.
        /// </summary>
        public int currentLevelPoints;
        public int levelPointsStart;
        public int levelPointsEnd;
        public UISprite validCompetitionIndicator;

        public GameObject profileSortTabsParent;
        public UIButtonSelectable buttonProfileSettings;
        public UITexture heroTexture;
        public UISprite connectionIndicatorSprite;
        public UISprite buttonProfileStarSprite;
        public UILabel buttonProfileLevelNumLabel;
        public Transform starPathEndTransform;
        public Transform tokenPathEndTransform;
        public UISprite[] profileBarColourSprites;

        /// <summary>
        /// Star flight paths. Start registers each one's authored nodes in _initialPathPoints, and
        /// AwardPoints picks one at random.
        /// </summary>
        public iTweenPath[] starPaths;

        public Transform bottomLeftAnchorTransform;
        public Transform editorBottomLeftAnchorTransform;
        public AnimationCurve starPrefabCurve;
        public AnimationCurve behindSliderCurve;

        public GameObject pointsStarPrefab;
        public GameObject tokenParticlePrefab;
        public GameObject expandedPointsStarPrefab;
        /// <summary>
        /// pointsFill is the bar Update animates. incomingPointsFill holds its target, and
        /// profilePointsFill mirrors the target on the profile panel.
        /// </summary>
        public UISlider pointsFill;
        public UISlider incomingPointsFill;
        public UISlider profilePointsFill;
        public GameObject settingsSettings;
        public GameObject questionSettings;
        public GameObject downloadReport;
        public UILabel profileSettingsPointsLabel;
        public UILabel profileSettingsLevelNameLabel;
        public UILabel profileSettingsLevelNumLabel;
        public UILabel profileSettingsMedalCount;
        public UILabel profileSettingsTokenCountLabel;
        public UIButtonSelectable buttonLogout;

        /// <summary>
        /// Set whenever pointsFill still has to move toward its target. Update clears it once the
        /// bar arrives and no hold is active.
        /// </summary>
        private bool _profileSlidersNeedFilling;
        /// <summary>
        /// Awards that arrived while a level-up was held in the editor. ProcessIncomingPoints
        /// replays them once the hold clears.
        /// </summary>
        public List<PointsAward> incomingPointsAwards = new List<PointsAward>();

        public GameObject heroLoadingLabel;

        public GameObject profileOnlinePanel;
        public GameObject profileOfflinePanel;
        public GameObject profileSyncButton;

        public UILabel profileConnectionStatusLabel;

        public UILabel profileConnectionSubStatusLabel;
        public UISprite profileConnectionIndicatorSprite;
        public GameObject profileAchievementsPanel;
        public GameObject profileMasterPanel;
        public GameObject profileSettings;
        public GameObject messagesPanel;

        /// <summary>
        /// Shows the username only for a logged-in, non-default user, and sets the connection
        /// state. Online means synced. Offline means sync-available when a connection exists but
        /// the user is not connected, and offline otherwise.
        /// </summary>
        public void UpdateProfileOnlineStatus()
        {
            // The default user id counts as not logged in for this label.
            if (SocialManager.IsLoggedIn && SocialManager.Instance.m_nUserID != SocialManager.Instance.m_nDefaultUserID)
            {
                LoginManager.Instance.userButtonLabel.text = SocialManager.Instance.m_sUsername;
            }
            else
            {
                LoginManager.Instance.userButtonLabel.text = LanguageManager.Instance.GetTextValue("ConnectionStatusNotConnected");
            }

            // Online, the bars get their colours, the me-tab shield turns on and the bar joins the
            // tab's tween targets. Offline, that extra tween target is removed.
            if (SocialManager.Instance.m_bIsConnectedToInternet)
            {
                pointsFill.GetComponentInChildren<UISprite>().color = new Color(1f, .8745098f, .6039216f, .6666667f);
                incomingPointsFill.GetComponentInChildren<UISprite>().color = new Color(.8745098f, .7176471f, .38039216f, .6666667f);
                SetConnectionState((int)ConnectionStates.ONLINE_SYNCD);
                HomeMenu.Instance.meShieldObject.SetActive(true);
                HomeMenu.Instance.meTab.additionalTweenTarget = pointsFill.foregroundWidget.gameObject;
                HomeMenu.Instance.meTab.ResetDefaultColours(false, true);
            }
            else
            {
                // The true argument lets GetComponentInChildren also find the sprite when it is
                // inactive.
                pointsFill.GetComponentInChildren<UISprite>(true).color = new Color(.7529412f, .75686276f, .7647059f, .6666667f);
                incomingPointsFill.GetComponentInChildren<UISprite>(true).color = new Color(.9019608f, .9019608f, .9019608f, .6666667f);
                SetConnectionState(SocialManager.Instance.connectionAvailable ? (int)ConnectionStates.ONLINE_UNSYNCD : (int)ConnectionStates.OFFLINE);
                HomeMenu.Instance.meShieldObject.SetActive(false);
                HomeMenu.Instance.meTab.additionalTweenTarget = null;
            }
        }

        [UsedImplicitly]
        public void SyncButtonPressed()
        {
            PopupManager.Instance.ShowSyncUserPopup();
        }

        /// <summary>
        /// Only refreshes the online status. The parameters do not change what it does.
        /// </summary>
        public void UpdateProfileButton(bool show = true, bool colliderEnabled = true, bool maintainProfileSelection = false)
        {
            UpdateProfileOnlineStatus();
        }

        /// <summary>
        /// Sets the hero thumbnail. When useLocal is false and the picture URL is empty or contains
        /// atlas, it shows the bundled default picture. Otherwise it downloads the URL when online.
        /// When useLocal is true the texture is left as it is.
        /// </summary>
        private void UpdateHeroImage(bool useLocal, string utcDateString = null)
        {
            DateTime modificationDate;
            if (string.IsNullOrEmpty(utcDateString))
            {
                DesignInfo userHero = DesignManager.Instance.GetUserHero();
                modificationDate = userHero != null ? userHero.modificationDate : DateTime.MinValue;
            }
            else if (DateTime.TryParse(utcDateString, out modificationDate))
            {
                modificationDate = DateTime.SpecifyKind(modificationDate, DateTimeKind.Utc).ToLocalTime();
            }
            else
            {
                modificationDate = DateTime.Now;
            }

            if (!useLocal)
            {
                if (string.IsNullOrEmpty(_sPictureUrl) || _sPictureUrl.Contains("atlas"))
                {
                    heroTexture.mainTexture = Resources.Load("default_hero_pics/thumb") as Texture2D;
                    return;
                }
            }

            if (!useLocal && SocialManager.IsConnectedToInternet)
            {
                StartCoroutine(SocialManager.Instance.GetUserPicture(_sPictureUrl, heroTexture, false, null, utcDateString, null));
            }
        }

        /// <summary>
        /// Fills the profile from server data. The name argument is only remembered for SaveInfo's
        /// change check, while both username labels show SocialManager's username. The description
        /// becomes the saved baseline that SaveProfileSettings compares against.
        /// </summary>
        public void SetInfo(string sName, string sDescription, string sDate, string sPictureUrl, string heroUID = "", string utcDateString = "", bool useLocal = false)
        {
            sPreviousUserName = sName;
            profileUsernameLabel.text = SocialManager.Instance.m_sUsername;
            settingUsernameLabel.text = SocialManager.Instance.m_sUsername;
            sPreviousDescription = sDescription;
            descriptionInput.value = sPreviousDescription;
            if (joinDateLabel)
            {
                joinDateLabel.text = SocialManager.Instance.creatorSinceLocalisation + sDate;
            }

            // The overlay shields cover the profile whenever nobody is logged in or the default
            // user is active.
            foreach (GameObject shield in overlayShields)
            {
                shield.SetActive(!SocialManager.IsLoggedIn || SocialManager.IsDefaultUser);
            }

            _sPictureUrl = sPictureUrl;
            _heroUID = heroUID;
            UpdateHeroImage(useLocal, utcDateString);
        }

        #region featuredSettingsdPageSettings
        /// <summary>
        /// Turns server pack records into ShapePackData entries for the given module and appends
        /// them and their categories to that module's lists. It then regenerates the shop's packs
        /// if the featured panel is open. Records are appended without removing earlier ones.
        /// </summary>
        public void AddFeaturedPacks(Dictionary<string, object>[] newShapePacks, EnuDesignType module)
        {
            foreach (Dictionary<string, object> aSet in newShapePacks)
            {
                string packCategory = (string)aSet["category"];
                // The id is the category string without its first character. For example, a
                // category of c12 gives id 12. A non-numeric remainder makes int.Parse throw and
                // stops the whole loop.
                int packId = int.Parse(packCategory.Substring(1));

                // Two pack ids are left out of every module's lists.
                if (packId != 44 && packId != 23)
                {
                    string packName = (string)aSet["name"];
                    int packCost = int.Parse((string)aSet["cost"]);
                    int textPosition = int.Parse((string)aSet["text_position"]);
                    string packDescription = (string)aSet["description"];
                    string updatedAtString = (string)aSet["image_updated_at"];
                    string orderBy = (string)aSet["order_by"];
                    // If the image date cannot be parsed, the error is logged and the current time
                    // is used, so one bad date does not drop the pack.
                    DateTime updatedAt = DateTime.Now;
                    try
                    {
                        updatedAt = Convert.ToDateTime(updatedAtString);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Exception parsing updatedAtString " + updatedAtString + " message: " + ex);
                        Debug.LogException(ex);
                    }

                    ShapeExplorer.ShapePackData newSet = new ShapeExplorer.ShapePackData();
                    newSet.packId = packId;
                    newSet.packCategory = packCategory;
                    newSet.packName = packName;
                    newSet.packCost = packCost;
                    newSet.titleTextPosition = textPosition;
                    newSet.packDescription = packDescription;
                    newSet.orderBy = orderBy;
                    newSet.updatedAt = updatedAt;


                    if (module == EnuDesignType.Shaper)
                    {
                        shapePackDatas.Add(newSet);
                        userCategories.Add(packCategory);
                    }
                    else if (module == EnuDesignType.Voxel)
                    {
                        blockPackDatas.Add(newSet);
                        userCategoriesVoxel.Add(packCategory);
                    }
                    else if (module == EnuDesignType.Hero)
                    {
                        // Hero packs carry a mesh type. The key must exist, and only a null value
                        // is skipped.
                        if (aSet["mesh_type"] != null)
                        {
                            newSet.meshType = (DataModel.MeshType)int.Parse((string)aSet["mesh_type"]);
                        }
                        heroPackDatas.Add(newSet);
                        userCategoriesHero.Add(packCategory);
                    }
                }
            }

            // The shop regenerates only when it is open on the featured panel, using its current
            // sort.
            if (ShapeExplorer.Instance != null && ShapeExplorer.Instance.rootObject.activeSelf &&
                ShapeExplorer.Instance._visibleLeftPanel == "featured")
            {
                ShapeExplorer.Instance.GenerateShapePacks(ShapeExplorer.Instance._selectedSortButton);
            }
        }

        #endregion featuredSettingsdPageSettings
        #endregion profileSettings Page

        public GridLayoutGroup settingsButtonsPanel;
        public UIButtonSelectable buttonProfile;
        public UIButtonSelectable buttonHero;
        public GameObject newDesignsBadge;
        public UIButtonSelectable buttonMessages;
        public ButtonPopup buttonMessagesPopup;

        public UIButtonSelectable buttonSettings;

        public UIButtonSelectable buttonParent;
        public UIButtonSelectable buttonCredits;

        #region Show/Hide States
        #region profileSettings Page

        public UILabel commentLabel;
        public UILabel likesLabel;
        public UILabel viewsLabel;
        public UILabel downloadsLabel;
        public UILabel followsLabel;
        public UILabel mentionsLabel;

        /// <summary>
        /// Totals stored by FillUserData and SetStats.
        /// </summary>
        public int userCommentCount;
        public int userMentionCount;
        public int userViewCount;
        public int userFollowerCount;
        public int userMedalCount;
        public int userSTLDownloadCount;
        public int userKarma;

        #endregion profileSettings Page

        #region Public functions for changing the current state
        /// <summary>
        /// Opens the profile master panel. From the editor it first saves a changed, non-empty
        /// design, or offers to delete an empty one the user owns, and returns without opening.
        /// Otherwise it hides whatever competes with the panel, adds the Hero layer to the home
        /// camera and selects the profile tab. If the panel is already open, it only makes sure
        /// profile settings are showing.
        /// </summary>
        public void OnShowProfileMasterPanelClicked(bool force = false)
        {
            // Nothing opens while the mesh importer panel is showing.
            if(MeshImporter.Instance != null && MeshImporter.Instance.panel.activeInHierarchy)
                return;
            
            if (!profileMasterPanel.activeInHierarchy)
            {
                // force skips the save and delete checks below and opens the panel directly from
                // the editor.
                if (ShapeManager.Instance && ShapeManager.Instance.isEditorEnabled && !force)
                {
                    DesignInfo thisUserMeshInfo = ShapeManager.Instance.GetDesign();

                    //Do a snapshot of the current design
                    if (thisUserMeshInfo != null && !Competition.Instance.browsingCompetitionEntries && (thisUserMeshInfo.lastChange != ShapeManager.Instance.lastChangeSaveTime || ((ShapeManager.Instance.viewRotatedSinceSave && !thisUserMeshInfo.neverSaved) || (ShapeManager.Instance.needsASnapshot || (!thisUserMeshInfo.neverSaved && thisUserMeshInfo.snapshotThumbnail == null && !SocialManager.Instance.m_bLoggingInOutInProgress)))))
                    {
                        // Only a non-empty design is snapshotted and saved here. The save runs
                        // without being awaited, and the panel does not open on this call.
                        if (!DesignManager.Instance.DesignIsEmpty(thisUserMeshInfo))
                        {
                            if (ShapeExplorer.Instance && ShapeExplorer.Instance.rootObject.activeSelf)
                            {
                                ShapeExplorer.Instance.Close();
                            }

                            ShapeManager.Instance.PrepareCanvasToSave();
                            StartCoroutine(ShapeManager.Instance.GetSnapshotAndSave(false, false, false, false, true)); // don't need to wait (robot)
                            // Returning here leaves the panel closed for now, so the snapshot and
                            // save happen first.
                            return;
                        }
                    }

                    //If the design is empty show the delete popup
                    if (thisUserMeshInfo != null && DesignManager.Instance.DesignIsEmpty(thisUserMeshInfo) && thisUserMeshInfo.authorID == SocialManager.Instance.m_nUserID && !thisUserMeshInfo.neverSaved)
                    {
                        LanguageManager lm = LanguageManager.Instance;
                        PopupManager.Instance.ShowYesNoPopup(lm.GetTextValue("DialogTitle7"), lm.GetTextValue("DialogContent9"), lm.GetTextValue("ButtonYes"), lm.GetTextValue("ButtonNo"), DesignManager.Instance.gameObject, "DeleteDesignConfirmation", PopupType.delete);
                        // Marks that the profile was being opened when the delete prompt appeared.
                        openingProfile = true;
                        return;
                    }
                }

                // The profile bar is set from the stored level progress, with no animation.
                profilePanelPointsSlider.value = GetPointsFillAmount();

                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = HomeScreenBackgroundColour.YellowTop;
                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = HomeScreenBackgroundColour.YellowBottom;

                DesignManager.Instance.CloseMultiClassPopup();

                profileSortTabsParent.SetActive(true); //this shows all of the achievement icons to sort

                if (LevelUpStinger.Instance.rootObject.activeInHierarchy)
                {
                    LevelUpStinger.Instance.Close(false);
                }

                // The editor hero is shown and re-parented with a spin so it appears on the
                // profile.
                if (ReferenceManagerSplash.Instance.editorHero != null)
                {
                    ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);
                    HeroEditor.Instance.SetHeroParentWithSpin();
                }

                // The open design's side panel is hidden per module. For hero designs the hero is
                // moved to the Hero layer, which the culling-mask change below makes visible to
                // the home camera.
                if (ShapeManager.Instance && ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null)
                {
                    EnuDesignType designType = ShapeManager.Instance.GetDesign().designType;
                    if (designType == EnuDesignType.Voxel)
                    {
                        if (ReferenceManagerStart.Instance.slidePanelVoxel.initiallyShowing) ReferenceManagerStart.Instance.slidePanelVoxel.gameObject.SetActive(false);
                    }
                    else if (designType == EnuDesignType.Shaper)
                    {
                        if (ReferenceManagerStart.Instance.slidePanel3D.initiallyShowing) ReferenceManagerStart.Instance.slidePanel3D.Hide();
                    }
                    else if (designType == EnuDesignType.Hero)
                    {
                        NGUITools.SetLayer(ReferenceManagerSplash.Instance.editorHero.gameObject, LayerMask.NameToLayer("Hero"));
                        HeroEditor.Instance.heroPanel.SetActive(false);
                    }

                    // Opening the profile releases a held level-up, so the bar can finish and the
                    // level can change.
                    if (_waitingToLevelUp)
                    {
                        _waitingToLevelUp = false;
                    }
                }

                // The challenge screen's first child and its cameras are switched off rather than
                // the screen being closed.
                if (ChallengeManager.Instance && ChallengeManager.Instance.rootObject.activeInHierarchy)
                {
                    ChallengeManager.Instance.rootObject.transform.GetChild(0).gameObject.SetActive(false);
                    ChallengeManager.Instance.rootObject.GetComponent<Camera>().enabled = false;
                    ChallengeManager.Instance.rootObject.GetComponent<UICamera>().enabled = false;
                }

                // Leaving the shop resets any running lucky dip and sets wasInShop.
                if (ShapeExplorer.Instance && ShapeExplorer.Instance.rootObject.activeSelf)
                {
                    if (LevelUpStinger.Instance.luckyDipInProgress)
                        LevelUpStinger.Instance.ResetLuckyDip();
                    ShapeExplorer.Instance.rootObject.SetActive(false);
                    wasInShop = true;
                }

                profileMasterPanel.SetActive(true);
                // The dashboard button is shown only to teachers.
                dashboardButton.SetActive(SocialManager.Instance.isTeacher);

                // OR-ing in the Hero layer's bit makes the home camera draw the hero. For example,
                // a Hero layer of 9 adds the bit 512.
                int mask = ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask;
                ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask = mask | (1 << LayerMask.NameToLayer("Hero"));

                EventManager.EnableEditorCameras(false);

                // An inactive settings page is opened through the tab's click. An active one is
                // refreshed directly.
                if (!profileSettings.activeSelf)
                {
                    buttonProfile.OnClick();
                }
                else
                {
                    OnShowProfileSettingsClicked();
                }

                if (ReferenceManagerSplash.Instance.infoPanel && ReferenceManagerSplash.Instance.infoPanel.activeSelf)
                {
                    ReferenceManagerSplash.Instance.infoPanel.SetActive(false);
                }

                if (SelectedGalleryItem.Instance.gameObject.activeSelf)
                {
                    DesignManager.Instance.HideSelectedGalleryItem(true, false, false);
                }
                
                if(Competition.Instance != null && Competition.Instance.zonePanel.activeSelf)
                {
                    Competition.Instance.zonePanel.SetActive(false);
                    Competition.Instance.goBackToZone = true;
                }

                // Home-screen cameras are turned off if the home page camera was on.
                if (ReferenceManagerStart.Instance.homePageCamera.enabled)
                {
                    EventManager.EnableHomeScreenCameras(false, false, false, false);
                }
            }
            else
            {
                // The panel is already open: this closes a selected gallery item and, if profile
                // settings are hidden, shows the hero and re-selects the profile tab.
                if (SelectedGalleryItem.Instance != null && DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
                {
                    DesignManager.Instance.HideSelectedGalleryItem(false, false, false);
                }

                if (!profileSettings.activeSelf)
                {
                    if (ReferenceManagerSplash.Instance.editorHero != null)
                    {
                        ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);
                        HeroEditor.Instance.SetHeroParentWithSpin();
                    }

                    int mask = ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask;
                    ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask = mask | (1 << LayerMask.NameToLayer("Hero"));

                    buttonProfile.OnClick();
                }
            }
        }

        /// <summary>
        /// Releases a held level-up once the editor is closed and the user is still logged in.
        /// </summary>
        public void CheckLevelUp() // need to force a check of a level up when you enter edit mode again
        {
            if (_waitingToLevelUp && !ShapeManager.Instance.isEditorEnabled && HandleSocialEvents.Instance.isLoggedIn)
            {
                _waitingToLevelUp = false;
            }
        }

        /// <summary>
        /// Closes the master panel. It resets the background colour unless ignoreColour is set,
        /// removes the Hero layer from the home camera, saves the description if logged in, and
        /// restores editor or home cameras. The hero stays visible only for hero designs in the
        /// editor, and forceHideHero overrides that.
        /// </summary>
        public void HideMasterPanel(bool forceHideHero = false, bool ignoreColour = false)
        {
            if (!ignoreColour)
            {
                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = HomeScreenBackgroundColour.TealTop;
                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = HomeScreenBackgroundColour.TealBottom;
            }

            ReferenceManagerSplash.Instance.userProfileLight.transform.localEulerAngles = lightNormalRotation;

            profileMasterPanel.SetActive(false);
            dashboardButton.SetActive(false);
            if (HeroEditor.Instance != null)
            {
                HeroEditor.Instance.SetHeroParentWithSpin(false);
            }

            int mask = ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask;
            // AND-ing with the inverted bit removes only the Hero layer and leaves the rest of the
            // mask unchanged. For example, with Hero on layer 9, bit 512 is cleared.
            ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask = mask & ~(1 << LayerMask.NameToLayer("Hero"));

            currentPageShowing = EnuSettingsPage.None;

            // Saving is attempted only while logged in, so a logged-out close shows no login
            // popup.
            if (SocialManager.IsLoggedIn)
            {
                SaveProfileSettings();
            }

            // The true argument keeps the settings page's own colour change from overriding the
            // colour chosen above.
            OnHideSettingsClicked(true);

            if (ReferenceManagerStart.Instance != null)
            {
                EventManager.EnableHomeScreenCameras(false, true, false, false);
            }
            if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
            {
                EventManager.EnableEditorCameras(true);
                // Every design type from HeroBase onward counts as a hero here, which relies on
                // the enum's ordering.
                if (!forceHideHero && (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero || ShapeManager.Instance.GetDesign().designType >= EnuDesignType.HeroBase))
                {
                    NGUITools.SetLayer(ReferenceManagerSplash.Instance.editorHero.gameObject, LayerMask.NameToLayer("Shapes"));
                }
                else if (ReferenceManagerSplash.Instance.editorHero != null)
                {
                    ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);
                }
            }
            else if (ShapeManager.Instance != null && ReferenceManagerSplash.Instance.editorHero != null)
            {
                ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);
            }

            // The home camera goes back to its default pose and zoom, undoing any page pose or
            // panning.
            ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformDefault.position;
            ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformDefault.rotation;
            ReferenceManagerSplash.Instance.home3DSceneCamera.orthographicSize = 60;
            currentPageShowing = EnuSettingsPage.None;
        }

        /// <summary>
        /// Shows the saved description, reshaped and line-wrapped for the label's width and font
        /// when it contains Arabic characters. The reshaped text is also passed to the localization
        /// input component.
        /// </summary>
        public void FixDescriptionText()
        {
            if (ArabicFixer.HasArabicCharacters(sPreviousDescription))
            {
                string newDescription = ArabicFixer.Fix(sPreviousDescription, true);
                newDescription = ArabicFixer.GetCorrectMultiLineText(newDescription, descriptionInput.label.width, descriptionInput.label.bitmapFont, descriptionInput.label.ArabicFontSize);
                descriptionInput.value = newDescription;
                descriptionInput.GetComponent<SL_NGUIInput>().UpdateFixedText(newDescription);
            }
            else
            {
                descriptionInput.value = sPreviousDescription;
            }
        }

        /// <summary>
        /// Shows the profile page and requests fresh user info. On first show it fills the bar, the
        /// token count and the description, with Arabic reshaping when needed.
        /// </summary>
        public void OnShowProfileSettingsClicked()
        {
            if (MeshImporter.Instance != null && MeshImporter.Instance.panel.activeInHierarchy)
                return;

            AnalyticsManager.Instance.LogEvent("Profile:Button:Profile");
            ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformDefault.position; //reset position if they have been panning camera
            ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformDefault.rotation;
            ReferenceManagerSplash.Instance.home3DSceneCamera.orthographicSize = 60;

            ReferenceManagerSplash.Instance.userProfileLight.transform.localEulerAngles = lightNormalRotation;

            currentPageShowing = EnuSettingsPage.Profile;

            // This returns early when offline or when the user id is 0. Otherwise the reply
            // arrives through HandleSocialEvents.
            SetUserInfoInProfileSettings();

            // The bar, tokens and description are only set when the page is being opened, so a
            // repeat call keeps unsaved edits.
            if (!profileSettings.activeInHierarchy)
            {
                profilePanelPointsSlider.value = GetPointsFillAmount();

                profileSettings.SetActive(true);

                profileSettingsTokenCountLabel.text = NumberToShortString(SocialManager.Instance.tokens);

                string newDescription = sPreviousDescription;
                // Reshaping runs when the UI language is Arabic or the text contains Arabic
                // characters.
                if (ArabicFixer.IsCurrentLanguageArabic || ArabicFixer.HasArabicCharacters(sPreviousDescription))
                {
                    newDescription = ArabicFixer.Fix(sPreviousDescription, false, false);                    
                    newDescription = ArabicFixer.GetCorrectMultiLineText(newDescription, descriptionInput.label.width, descriptionInput.label.bitmapFont, descriptionInput.label.ArabicFontSize);
                    descriptionInput.GetComponent<SL_NGUIInput>().UpdateFixedText(newDescription);
                }
                descriptionInput.value = newDescription;

                if (ReferenceManagerSplash.Instance.editorHero != null)
                {
                    HeroEditor.Instance.SetHeroParentWithSpin();
                }
            }
        }

        /// <summary>
        /// Hiding profile settings moves the hero back without the spin and saves a changed
        /// description.
        /// </summary>
        public void OnHideProfileSettingsClicked()
        {
            if (profileSettings && profileSettings.activeSelf)
            {
                profileSettings.SetActive(false);
                HeroEditor.Instance.SetHeroParentWithSpin(false);

                SaveProfileSettings();
            }
        }

        /// <summary>
        /// Loads the user's hero thumbnail from the designs folder, trying globalUID_thumb.png,
        /// globalUID_thumb.jpg, globalUID.png and globalUID.jpg in that order. It falls back to the
        /// bundled default picture.
        /// </summary>
        public Texture2D GetHeroPicForCurrentUser()
        {
            DesignInfo userHero = DesignManager.Instance.GetUserHero();
            if (userHero != null)
            {
                // Each failed check switches the extension or the name, so the four candidate
                // files are tried in that order.
                string fullSaveMeshPath = MakerAssets.PATH_DESIGNS + userHero.globalUID + "_thumb.png";

                FileInfo newMeshFile = new FileInfo(fullSaveMeshPath);
                if (!newMeshFile.Exists)
                {
                    newMeshFile = new FileInfo(fullSaveMeshPath.Replace(".png", ".jpg"));
                }

                if (!newMeshFile.Exists)
                {
                    fullSaveMeshPath = MakerAssets.PATH_DESIGNS + userHero.globalUID + ".png";
                    newMeshFile = new FileInfo(fullSaveMeshPath);
                }

                if (!newMeshFile.Exists)
                {
                    newMeshFile = new FileInfo(fullSaveMeshPath.Replace(".png", ".jpg"));
                }

                // The file is read whole and decoded into a new texture. LoadImage resizes the
                // initial 4 × 4 texture to the image's size.
                if (newMeshFile.Exists)
                {
                    FileStream s = newMeshFile.OpenRead();
                    byte[] howBig = new byte[newMeshFile.Length];
                    s.Read(howBig, 0, (int)newMeshFile.Length);
                    s.Close();

                    Texture2D lastSavedPic = null;

                    lastSavedPic = new Texture2D(4, 4, TextureFormat.ARGB32, false);
                    lastSavedPic.LoadImage(howBig);
                    lastSavedPic.name = "local hero picture";
                    return lastSavedPic;
                }
            }

            return Resources.Load("default_hero_pics/thumb") as Texture2D;
        }

        /// <summary>
        /// Waits for HeroEditor and the asset bundle manager, then builds the user's hero. It uses
        /// the cached data if present, a stored thumbnail when offline, a downloaded preview when
        /// online, or a new hero design when none exists and the owned designs have been retrieved.
        /// </summary>
        public IEnumerator LoadHero(bool ownedDesignsRetrieved)
        {
            while (HeroEditor.Instance == null)
                yield return null;

            while (!AssetBundles.AssetBundleManager.IsInitialized())
                yield return null;

            // Set only after both waits, so loadingHero stays false while this is still waiting
            // for its dependencies.
            loadingHero = true;
            if (!SocialManager.Instance.isImageMaker)
            {
                DesignInfo heroDesign = DesignManager.Instance.GetUserHero();
                // Cached hero data builds the hero at once, with no network use.
                if (heroDesign != null && heroDesign.heroData != null)
                {
                    HeroEditor.Instance.LoadHeroFromData(heroDesign.heroData, true);
                }
                else if (heroDesign != null)
                {
                    // Offline without hero data, only the stored thumbnail can be shown. If none
                    // is found, the connection indicator is tinted.
                    if (!SocialManager.Instance.m_bIsConnectedToInternet)
                    {
                        Texture2D lastSavedPic = GetHeroPicForCurrentUser();
                        if (lastSavedPic)
                        {
                            heroTexture.mainTexture = lastSavedPic;
                        }
                        else
                        {
                            connectionIndicatorSprite.color = new Color(.9372549f, .21568628f, .25882354f);
                        }
                    }
                    else
                    {
                        // The reply saves the design, which reads the editor's ShapeManager: wait for the editor scene, as a new hero does below.
                        while (ShapeManager.Instance == null)
                            yield return null;
                        yield return StartCoroutine(SocialManager.Instance.PreviewDesign(heroDesign.globalUID, DateTime.MaxValue, HandleSocialEvents.Instance.gameObject));

                        // The preview reply fills heroData on the design. This waits each frame
                        // until it appears, with no timeout.
                        while (heroDesign.heroData == null)
                        {
                            yield return null;
                        }

                        HeroEditor.Instance.LoadHeroFromData(heroDesign.heroData, true);
                    }
                }
                else if (ownedDesignsRetrieved)
                {
                    // A new hero is created only once the owned designs are known, so an existing
                    // hero that has not yet been fetched is not replaced. Creating one needs the
                    // editor's ShapeManager.
                    while (ShapeManager.Instance == null)
                        yield return null;

                    ShapeManager.Instance.LoadDesign(null, gameObject, null, EnuDesignType.Hero, true);
                    HandleSocialEvents.Instance.SaveChanges(ShapeManager.Instance.GetDesign(), true, ShapeManager.Instance.CurrentTime, false);
                }
            }
            loadingHero = false;
        }

        /// <summary>
        /// Records the state for OnLanguageChanged and repaints the indicator, panels and labels. A
        /// repeat of the previous state changes nothing else.
        /// </summary>
        public void SetConnectionState(int state)
        {
            _currentConnectionState = state;

            // _currentConnectionState is always updated, but the visuals are redrawn only when the
            // state changes.
            if (_previousConnectionState == state) return;
            if (state == (int)ConnectionStates.OFFLINE) //red
            {
                connectionIndicatorSprite.color = new Color(.9372549f, .21568628f, .25882354f);

                // Any running pulse is stopped and the scale reset before the offline visuals are
                // applied.
                iTween.Stop(connectionIndicatorSprite.gameObject);
                connectionIndicatorSprite.transform.localScale = Vector2.one;
                
                profileOnlinePanel.SetActive(false);
                profileOfflinePanel.SetActive(true);
                profileSyncButton.SetActive(false);
                profileConnectionIndicatorSprite.color = new Color(.9372549f, .21568628f, .25882354f);
                profileConnectionStatusLabel.text = LanguageManager.Instance.GetTextValue("ConnectionStatusOffline");
                profileConnectionSubStatusLabel.GetComponent<SL_NGUILabel>().localizedKey = "ConnectionSubStatusOffline";
                profileConnectionSubStatusLabel.text = LanguageManager.Instance.GetTextValue("ConnectionSubStatusOffline");
                profileAchievementsPanel.SetActive(false);
                
                iTween.Stop(connectionIndicatorSprite.gameObject);
                connectionIndicatorSprite.transform.localScale = Vector3.one;
            }
            else if (state == (int)ConnectionStates.ONLINE_UNSYNCD) //yellow
            {
                connectionIndicatorSprite.color = new Color(.99215686f, .74509805f, .21960784f);
                
                iTween.Stop(connectionIndicatorSprite.gameObject);
                connectionIndicatorSprite.transform.localScale = Vector2.one;
                // Sync-available makes the indicator pulse with a ping-pong scale tween. A second
                // tween toward a slightly larger scale is started later in this branch.
                iTween.ScaleTo(connectionIndicatorSprite.gameObject,
                               iTween.Hash("scale", Vector2.one * 1.15f, "time", 1.5f, "easetype", "easeInOutQuad", "looptype", "pingPong"));
                
                profileOnlinePanel.SetActive(false);
                profileOfflinePanel.SetActive(true);
                profileSyncButton.SetActive(true);
                profileConnectionIndicatorSprite.color = new Color(.99215686f, .74509805f, .21960784f);
                profileConnectionStatusLabel.text = LanguageManager.Instance.GetTextValue("ConnectionStatusSyncAvailable");
                profileConnectionSubStatusLabel.GetComponent<SL_NGUILabel>().localizedKey = "ConnectionSubStatusSyncAvailable";
                profileConnectionSubStatusLabel.text = LanguageManager.Instance.GetTextValue("ConnectionSubStatusSyncAvailable");
                profileAchievementsPanel.SetActive(false);
                
                iTween.ScaleTo(connectionIndicatorSprite.gameObject,
                               iTween.Hash("scale", Vector3.one * 1.2f, "time", 1.5f, "easetype", "easeInOutQuad", "looptype", "pingPong"));
            }
            else if (state == (int)ConnectionStates.ONLINE_SYNCD)
            {
                // Synced shows the online panel and achievements, and any pulse is stopped.
                connectionIndicatorSprite.color = new Color(.50980395f, .7372549f, .0f);
                
                iTween.Stop(connectionIndicatorSprite.gameObject);
                connectionIndicatorSprite.transform.localScale = Vector2.one;

                profileOfflinePanel.SetActive(false);
                profileOnlinePanel.SetActive(true);
                profileSyncButton.SetActive(false);
                profileConnectionIndicatorSprite.color = new Color(.50980395f, .7372549f, .0f);
                profileAchievementsPanel.SetActive(true);
                
                iTween.Stop(connectionIndicatorSprite.gameObject);
                connectionIndicatorSprite.transform.localScale = Vector3.one;
            }

            _previousConnectionState = state;
        }

        /// <summary>
        /// Logs the display-hero event, then opens the hero with the second analytics event
        /// suppressed, so the click is counted once.
        /// </summary>
        public void DisplayHeroClicked()
        {
            AnalyticsManager.Instance.LogEvent("Profile:Button:DisplayHero");
            OnShowHeroClicked(true);
        }

        /// <summary>
        /// Opens the hero editor. If owned designs are still loading or the hero has no data, it
        /// shows the profile instead. If the hero is already open in the editor it only shows the
        /// hero panel. Another open design is left with a flag that opens the hero next, and
        /// outside the editor the hero is opened directly.
        /// </summary>
        public void OnShowHeroClicked(bool supressAnalytics = false)
        {
            if (ReferenceManagerStart.Instance.shapePanelManager.gameObject.activeSelf)
            {
                ReferenceManagerStart.Instance.shapePanelManager.gameObject.SetActive(false);
            }

            if(!supressAnalytics)
                AnalyticsManager.Instance.LogEvent("Profile:Button:Hero");
            DesignInfo heroDesign = DesignManager.Instance.GetUserHero();
            // The fallback to the profile tab covers an online user whose owned designs are still
            // loading, and any user without a hero or hero data.
            if ((SocialManager.IsConnectedToInternet && HandleSocialEvents.Instance.isWaitingForOwnedDesigns) || heroDesign == null || heroDesign.heroData == null)
            {
                buttonProfile.OnClick();
                return;
            }
            // Deselecting an active text input keeps keystrokes from reaching it once the hero
            // editor takes over.
            if (UICamera.selectedObject != null)
            {
                UIInput uiInput = UICamera.selectedObject.GetComponent<UIInput>();
                if (uiInput != null)
                {
                    uiInput.isSelected = false;
                }
            }
            // The master panel is hidden without resetting the background colour.
            HideMasterPanel(false, true);
            LoginManager.Instance.backButton.SetActive(true);
            
            if (ChallengeManager.Instance.rootObject.activeSelf)
            {
                ChallengeManager.Instance.HideChallengeScreen();
            }

            if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.isEditorEnabled)
            {
                DesignInfo currentDesignInfo = ShapeManager.Instance.GetDesign();
                // The hero panel is shown in place if the open design is the hero, or if a hero
                // part is being sub-edited.
                if ((heroDesign != null && heroDesign.globalUID == currentDesignInfo.globalUID) || HeroEditor.Instance.inPartSubedit)
                {
                    HeroEditor.Instance.heroPanel.SetActive(true);
                    if (ReferenceManagerEditor.Instance.platformRoot)
                    {
                        ReferenceManagerEditor.Instance.platformRoot.SetActive(false);
                    }

                    ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().DoOrbit(Vector2.zero);
                }
                else
                {
                    // Another design is open, so the editor is left with goToEditHero set.
                    HeroEditor.Instance.goToEditHero = true;
                    DesignManager.Instance.LeaveEditor(false);
                }
            }
            else
            {
                // Outside the editor this edits the existing hero. The Create branch is reached
                // only if heroDesign is null, which the earlier check already sends back to the
                // profile.
                DesignManager.Instance.currentModule = EnuDesignType.Hero;
                if (heroDesign != null)
                {
                    DesignManager.Instance.selectedDesign = heroDesign;
                    DesignManager.Instance.StartGoToEditor("Edit", gameObject);
                }
                else
                {
                    DesignManager.Instance.StartGoToEditor("Create", gameObject);
                }
            }
        }

        /// <summary>
        /// Moves the home camera to the my-designs pose with a wider zoom of 120 and hides the
        /// new-designs badge. The ignoreSpeech parameter does not change what it does.
        /// </summary>
        public void OnShowMyDesignsClicked(bool ignoreSpeech = false)
        {
            DesignManager.Instance.currentModule = EnuDesignType.Normal;
            EventManager.EnableHomeScreenCameras();

            ReferenceManagerSplash.Instance.userProfileLight.transform.localEulerAngles = lightNormalRotation;

            ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformMyDesigns.position;
            ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformMyDesigns.rotation;
            ReferenceManagerSplash.Instance.home3DSceneCamera.orthographicSize = 120;

            if (HomeMenu.Instance.newDesignsBadge.activeSelf)
            {
                HomeMenu.Instance.newDesignsBadge.SetActive(false);
            }
        }

        public void OnHideMyDesignsClicked()
        {
            EventManager.EnableHomeScreenCameras(false);
        }

        /// <summary>
        /// Opens the settings page, choosing panels and controls from the linked token, the log
        /// cooldown, school status and region. If the page is already open, it only reselects its
        /// tab.
        /// </summary>
        [UsedImplicitly]
        public void OnShowSettingsClicked()
        {
            AnalyticsManager.Instance.LogEvent("Profile:Button:Settings");

            if (!settingsSettings.activeSelf)
            {
                // Exactly one of the two panels shows, depending on whether the stored token is
                // empty.
                polarUnlinkedPanel.SetActive(SocialManager.Instance.polarAccessToken == string.Empty);
                polarLinkedPanel.SetActive(SocialManager.Instance.polarAccessToken != string.Empty);

                // ToggleSettingsPage flips every panel, so calling it when the first panel is
                // hidden brings the page back to its first view.
                if (!settingsPagePanels[0].activeSelf)
                {
                    ToggleSettingsPage();
                }

                // The log button stays shielded until the send cooldown ends. Update lifts the
                // shield while this page is open.
                logButtonShield.SetActive(Time.time < (_lastLogSend + _betweenLogSends));

                settingsSettings.SetActive(true);
                ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformSettings.position;
                ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformSettings.rotation;

                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = HomeScreenBackgroundColour.WhiteTop;
                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = HomeScreenBackgroundColour.WhiteBottom;

                ReferenceManagerSplash.Instance.userProfileLight.transform.localEulerAngles = lightNormalRotation;

                SetMemberStatus(SocialManager.Instance.m_sEmail);

                // The class label is blanked for non-school users.
                if (!IsSchoolUser)
                {
                    classNameLabel.text = "";
                }

                // These regions and OAuth services hide password, class code and account deletion
                // controls. The report download shows only for the two regions.
                if (SocialManager.Instance.activeRegion == EnuRegion.UAE || SocialManager.Instance.activeRegion == EnuRegion.UAEStaging ||
                    SocialManager.Instance.oAuthService == "uaemoe" || SocialManager.Instance.oAuthService == "uaeese")
                {
                    //set them off in case they were turned on when user was logged in a different way (oauth, or platform)
                    passwordHeadingLabel.gameObject.SetActive(false);                    
                    addClassCodeButton.gameObject.SetActive(false);                    
                    addChangePasswordButton.transform.parent.gameObject.SetActive(false);
                    deleteAccountButton.SetActive(false);
                    
                    if (SocialManager.Instance.activeRegion == EnuRegion.UAE || SocialManager.Instance.activeRegion == EnuRegion.UAEStaging)
                    {
                        downloadReport.SetActive(true);
                    }
                }
                else
                {
                    passwordHeadingLabel.gameObject.SetActive(true);
                    addClassCodeButton.gameObject.SetActive(true);
                    addChangePasswordButton.transform.parent.gameObject.SetActive(true);
                    deleteAccountButton.SetActive(true);
                    downloadReport.SetActive(false);
                }

                // SetValueSilently shows the current language without raising
                // OnLanguageOptionChanged.
                languageList.SetValueSilently(SocialManager.Instance.GetCurrentLanguageName());
                
                currentPageShowing = EnuSettingsPage.Settings;
            }
            else
            {
                buttonSettings.ChangeSelection(true);
            }
        }

        /// <summary>
        /// Hides the settings page. Unless ignoreColour is set, it restores yellow when the master
        /// panel is still open and teal otherwise.
        /// </summary>
        public void OnHideSettingsClicked(bool ignoreColour = false)
        {
            if (settingsSettings && settingsSettings.activeSelf)
            {
                settingsSettings.SetActive(false);
                if (!ignoreColour)
                {
                    if (profileMasterPanel.activeSelf)
                    {
                        ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = HomeScreenBackgroundColour.YellowTop;
                        ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = HomeScreenBackgroundColour.YellowBottom;
                    }
                    else
                    {
                        ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = HomeScreenBackgroundColour.TealTop;
                        ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = HomeScreenBackgroundColour.TealBottom;
                    }
                }
            }
        }

        #region messages Page
        /// <summary>
        /// Opens the messages panel and reloads the message list, unless the panel was opened for a
        /// selected notification, in which case the flag is consumed and the list is kept. If the
        /// panel is already open, this toggles the messages popup.
        /// </summary>
        public void OnShowMessagesClicked()
        {
            Debug.LogFormat("messages selected {0}", buttonMessages.isSelected);
            if (!messagesPanel.activeSelf)
            {
                ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformSettings.position;
                ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformSettings.rotation;

                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = HomeScreenBackgroundColour.WhiteTop;
                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = HomeScreenBackgroundColour.WhiteBottom;

                ReferenceManagerSplash.Instance.userProfileLight.transform.localEulerAngles = lightNormalRotation;

                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = HomeScreenBackgroundColour.YellowTop;
                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = HomeScreenBackgroundColour.YellowBottom;

                buttonMessagesPopup.RefreshSelectedIcon();
                messagesPanel.SetActive(true);
                // The flag is reset here, so only this one opening keeps the list.
                if (NotificationsManager.Instance.messageScroller.selectedNotification)
                {
                    NotificationsManager.Instance.messageScroller.selectedNotification = false;
                    return;
                }
                NotificationsManager.Instance.messageScroller.Clear();
                NotificationsManager.Instance.messageScroller.Search();

            }
            else
            {
                buttonMessagesPopup.Toggle();
            }
        }

        /// <summary>
        /// Closes the messages panel. Unless a notification is selected, it clears the lists, then
        /// resets the popup button to its first entry's icon, label and colour.
        /// </summary>
        public void OnMessagesClosed()
        {
            buttonMessagesPopup.Close();
            messagesPanel.SetActive(false);
            if (!NotificationsManager.Instance.messageScroller.selectedNotification)
            {
                NotificationsManager.Instance.messageScroller.Clear();
                NotificationsManager.Instance.messageScroller.selectedMessageScroll.Clear();
                NotificationsManager.Instance.messageScroller.selectedMessageScroll.HideWrapObjects();
            }

            // The first popup entry serves as the default look of the messages button.
            buttonMessagesPopup.selectedSprite.spriteName = buttonMessagesPopup.popupButtons[0].iconName;
            buttonMessagesPopup.selectedLabel.text = LanguageManager.Instance.GetTextValue("LabelMessages");
            buttonMessagesPopup.selectedBackground.color = buttonMessagesPopup.popupButtons[0].innerColour;
            buttonMessagesPopup.selectedSprite.MakePixelPerfect();
        }
        #endregion messages Page

        /// <summary>
        /// Shows the credits popup. Closing it calls CreditsClosed on this object.
        /// </summary>
        public void OnShowCreditsClicked()
        {
            PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("CreditsLabel"), "Add info here", LanguageManager.Instance.GetTextValue("ButtonOk"), gameObject, "CreditsClosed", PopupType.credits);
        }

        /// <summary>
        /// Returns to the profile page and moves the tab selection from credits back to profile.
        /// </summary>
        private void CreditsClosed()
        {
            OnShowProfileSettingsClicked();
            buttonCredits.ChangeSelection(false);
            buttonProfile.ChangeSelection(true);
        }
        #endregion Public functions for changing the current state

        /// <summary>
        /// Requests fresh user info only when online and the user id is not 0. The reply goes to
        /// HandleSocialEvents.
        /// </summary>
        public void SetUserInfoInProfileSettings()
        {
            if (SocialManager.IsConnectedToInternet)
            {
                if (SocialManager.Instance.m_nUserID == 0)
                    return;

                SocialManager.Instance.GetUserInfo(SocialManager.Instance.m_nUserID, HandleSocialEvents.Instance.gameObject);
            }
        }
        #endregion Show/Hide States
        /// <summary>
        /// Shows the counts in shortened form and stores every count except likes.
        /// </summary>
        public void FillUserData(int nComment, int nDownloads, int nViews, int nLikes, int nFollowers, int nMentions)
        {
            commentLabel.text = NumberToShortString(nComment);
            downloadsLabel.text = NumberToShortString(nDownloads);
            viewsLabel.text = NumberToShortString(nViews);
            likesLabel.text = NumberToShortString(nLikes);
            followsLabel.text = NumberToShortString(nFollowers);
            mentionsLabel.text = NumberToShortString(nMentions);

            userCommentCount = nComment;
            userSTLDownloadCount = nDownloads;
            userViewCount = nViews;
            userFollowerCount = nFollowers;
            userMentionCount = nMentions;
        }

        /// <summary>
        /// Shortens numbers for labels with one decimal. For example, 1234 becomes 1.2k and 2500000
        /// becomes 2.5M. Values under 1000, including negatives, are returned unchanged. The
        /// decimal separator follows the current culture.
        /// </summary>
        public string NumberToShortString(int value)
        {
            string valueString = value.ToString();

            if (value >= 1000000)
            {
                float f = value / 1000000f;
                valueString = f.ToString("F1") + "M";
            }
            else if (value >= 1000)
            {
                float f = value / 1000f;
                valueString = f.ToString("F1") + "k";
            }
           return valueString;
        }

        /// <summary>
        /// Karma is the sum of design and comment karma, so for example 40 and 12 give 52. Its
        /// label's parent is activated before the values are shown.
        /// </summary>
        public void SetStats(int designKarma, int commentKarma, int effort)
        {
            int karma = designKarma + commentKarma;

            profileKarmaLabel.transform.parent.gameObject.SetActive(true);
            profileKarmaLabel.text = NumberToShortString(karma);
            profileEffortLabel.text = NumberToShortString(effort);

            userKarma = karma;
        }

        /// <summary>
        /// Sends a changed name or description. It shows a popup when logged out or offline, and
        /// goes back without sending when nothing changed. An empty name restores the previous one
        /// and the name is not changed.
        /// </summary>
        public void SaveInfo()
        {
            if (!SocialManager.IsLoggedIn)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle17"), lm.GetTextValue("PopupContent8"), lm.GetTextValue("ButtonOk"));
                return;
            }

            if (!SocialManager.IsConnectedToInternet)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle17"), lm.GetTextValue("ConnectionError"), lm.GetTextValue("ButtonOk"));
                return;
            }

            string sName = nameInput.value.Trim();
            string sDescription = descriptionInput.value.Trim();

            // Example: name blank or unchanged and description unchanged means nothing is sent.
            // Any description change sends a request, even with a blank name.
            if (sName == "" || sPreviousUserName == sName)
            {
                if (sPreviousDescription == sDescription)
                {
                    LoginManager.Instance.OnBackButtonClicked();
                    return;
                }
            }
            
            // A blank name is replaced by the last one, so the request never carries an empty
            // name.
            if(sName == "")
            {
                nameInput.value = sPreviousUserName;
                sName = sPreviousUserName;
            }
            else
            {
                sPreviousUserName = sName;                
            }
            
            // Both baselines are updated before the request is sent, whatever the server later
            // replies.
            sPreviousDescription = sDescription;

            DesignManager.Instance.ShowLoadingIndicator();
            SocialManager.Instance.SetUserInfo(sName, sDescription, HandleSocialEvents.Instance.gameObject);
        }

        /// <summary>
        /// Stores the choice per user id, saves PlayerPrefs to disk at once, and refreshes the tip
        /// buttons.
        /// </summary>
        public void OnShowTipsCheckboxChanged()
        {
            PlayerPrefs.SetInt("ShowTips_" + SocialManager.Instance.m_nUserID, showTipButtonsCheckbox.value ? 1 : 0);
            PlayerPrefs.Save();
            RefreshShowTips(false);
        }

        /// <summary>
        /// Tips show for user 0 and otherwise follow the stored per-user setting, which defaults to
        /// on. If the checkbox is out of step, it is corrected and the method returns unless bForce
        /// is set.
        /// </summary>
        public void RefreshShowTips(bool bForce)
        {
            bool showTips = SocialManager.Instance.m_nUserID == 0 || PlayerPrefs.GetInt("ShowTips_" + SocialManager.Instance.m_nUserID, 1) == 1;

            if (showTipButtonsCheckbox != null && showTipButtonsCheckbox.value != showTips)
            {
                showTipButtonsCheckbox.value = showTips;
                if (!bForce)
                {
                    return;
                }
            }

            if (tipButtons != null)
            {
                for (int i = 0; i < tipButtons.Length; i++)
                {
                    // Stops at the first null entry, so later tip buttons in the array are left as
                    // they are.
                    if (tipButtons[i] == null)
                        break;

                    tipButtons[i].SetActive(showTips);
                }
            }
        }

        /// <summary>
        /// Handles a class pick. A known class that differs from the current one is sent to the
        /// server. A non-empty unknown name shows an error popup and clears the selection. An empty
        /// value does nothing.
        /// </summary>
        public void OnDropdownOptionChanged()
        {
            string newCategory = UIPopupListEx.current.value; //Selected Class
            int classCode = GetClassCodeFromClassName(newCategory);

            if (classCode != -1)
            {
                if (classCode != ClassCode)
                {
                    DesignManager.Instance.ShowLoadingIndicator();
                    SocialManager.Instance.SetCategory(classCode, HandleSocialEvents.Instance.gameObject);
                }
            }
            else if (newCategory != "")
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle39"), lm.GetTextValue("PopupContent11"), lm.GetTextValue("ButtonOk"));
                if (UIPopupListEx.current.value != "")
                    UIPopupListEx.current.value = "";
            }
        }

        public void OnCommentsOptionChanged()
        {
            string newOption = whoCanCommentPopupList.value == "People I follow" ? "followed" : (char.ToUpper(whoCanCommentPopupList.value[0]) + whoCanCommentPopupList.value.Substring(1));
            SocialManager.Instance.UpdateWhoCanComment(newOption, HandleSocialEvents.Instance.gameObject);
        }

        /// <summary>
        /// Applies the chosen language, refreshes the level title from the server when online, and
        /// updates the member status and version labels.
        /// </summary>
        public void OnLanguageOptionChanged()
        {
            string languageName = "";
            // The plain popup list is checked before the extended one, so its value wins if both
            // are current.
            if (UIPopupList.current)
            {
                languageName = UIPopupList.current.value;
            }
            else if (UIPopupListEx.current)
            {
                languageName = UIPopupListEx.current.value;
            }
            SocialManager.Instance.SetLanguageByName(languageName);

            var lm = LanguageManager.Instance;
            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                LoginManager.Instance.userButtonLabel.text = LanguageManager.Instance.GetTextValue("ConnectionStatusNotConnected"); //No ID to fetch yet
            }
            else
            {
                SocialManager.Instance.GetUserLevelTitle(lm.CurrentlyLoadedCulture.languageCode, HandleSocialEvents.Instance.gameObject);
            }
            // Both labels are localized text, so they are rebuilt in the new language.
            UpdateMemberStatus();
            UpdateAppVersionInfo(SocialManager.Instance.latestVersion);
        }

        public void SetProductKeyId(int productKeyId)
        {
            ProductKeyId = productKeyId;
        }

        public void SetClassCode(int newClassCode)
        {
            ClassCode = newClassCode;
        }

        /// <summary>
        /// Stores the chosen release stream under ReleaseStream. An empty string is stored if
        /// neither popup is current.
        /// </summary>
        public void OnReleaseStreamOptionChanged()
        {
            string releaseStream = "";
            if (UIPopupList.current)
            {
                releaseStream = UIPopupList.current.value;
            }
            else if (UIPopupListEx.current)
            {
                releaseStream = UIPopupListEx.current.value;
            }
            PlayerPrefs.SetString("ReleaseStream", releaseStream);
        }

        /// <summary>
        /// Fills the stream popup with every stream except one named ondisk, compared
        /// case-insensitively. A default stream is applied through Update on the next frame.
        /// </summary>
        public void SetReleaseOptions(List<WindowsUpdate.Stream> streams, WindowsUpdate.Stream defaultStream)
        {
            if (streams == null)
            {
                Debug.LogError("No streams list supplied!");
                return;
            }
            
            if(StreamSelectionPopup == null)
            {
                Debug.LogError("OI! The streamselectionpopup reference isn't set. Go set that pls.");
                return;
            }
            StreamSelectionPopup.Clear();
            
            foreach (var stream in streams)
            {
                if (stream.name.ToLower() != "ondisk")
                {
                    StreamSelectionPopup.AddItem(stream.name);
                }
            }

            if (defaultStream != null)
            {
                setStreamSelection = defaultStream.name;
            }
        }
#region SchoolPackages
        /// <summary>
        /// Linear search by name. It returns -1 when no class matches, and the first match's code
        /// if names repeat.
        /// </summary>
        public int GetClassCodeFromClassName(string className)
        {
            foreach (KeyValuePair<int, string> classNameCodePair in classNames)
            {
                if (classNameCodePair.Value == className) //categories are class name
                {
                    return classNameCodePair.Key;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns an empty string for a missing dictionary, an empty dictionary or an unknown
        /// code.
        /// </summary>
        public string GetClassNameFromClassCode(int classCode)
        {
            if (classNames == null)
                return string.Empty;
            
            if (classNames.Count == 0)
                return string.Empty;

            if (classNames.ContainsKey(classCode) == false)
                return string.Empty;
            
            return classNames[classCode];
        }

        /// <summary>
        /// Adopts the given dictionary and shows the name of the lowest class code. For example,
        /// {12: B, 3: A} shows A. An empty dictionary blanks the label.
        /// </summary>
        public void UpdateClassNameList(ref Dictionary<int, string> classNames)
        {
            this.classNames.Clear();
            this.classNames = classNames;

            if (classNames.Count > 0)
            {
                List<int> keys = new List<int>(classNames.Keys);
                // Only the first name of the sorted list is used.
                keys.Sort(delegate(int c1, int c2) { return c1.CompareTo(c2); });
                List<string> orderedNames = new List<string>();
                foreach (int key in keys)
                {
                    orderedNames.Add(classNames[key]);
                }

                classNameLabel.text = orderedNames[0];
            }            
            else
            {
                classNameLabel.text = "";
            }
        }
        
        /// <summary>
        /// Re-applies the current product key and licence holder text with a new class code.
        /// </summary>
        public void UpdateUserCategorySettings(int categoryUID)
        {
            string licenceHolder = unlockedFor ? unlockedFor.text : "";
            UpdateUserCategorySettings(ProductKeyId, licenceHolder, categoryUID);
        }

        /// <summary>
        /// Stores the product key and class code, shows the licence description for school keys,
        /// and shows the class section only for a class code in classNames. It switches unlocked
        /// and locked sections by key and hides the settings-page button.
        /// </summary>
        public void UpdateUserCategorySettings(int unlockProductKey, string unlockCodeDescription, int classCode)
        {
            // A school key also saves its id under LastUnlockCodeId.
            if (unlockProductKey != NonSchoolUserProductKey)
            {
                unlockedFor.text = unlockCodeDescription;
                licenseKeyDescription.SetActive(true);
                PlayerPrefs.SetInt(LastProductKeyPlayerPrefKey, unlockProductKey);
            }

            SetProductKeyId(unlockProductKey);
            SetClassCode(classCode);

            if (classNames.ContainsKey(classCode))
            {
                classSection.SetActive(true);                    
                classNameLabel.text = classNames[classCode];
            }
            else
            {
                classSection.SetActive(false);
                classNameLabel.text = "";
                
            }
            
            //Show display creator section
            sectionUnlocked.SetActive(unlockProductKey > NonSchoolUserProductKey);
            // Zero keeps the locked section showing, and any larger key shows the unlocked one.
            sectionLocked.SetActive(unlockProductKey <= NonSchoolUserProductKey);

            settingsPageButton.SetActive(false);
        }
        #endregion SchoolPackages
        #region SettingsPage

        /// <summary>
        /// Product key 0 marks a non-school user and class code 0 marks no class. IsSchoolUser and
        /// IsAssignedToAnyClass compare against these values.
        /// </summary>
        const int NonSchoolUserProductKey = 0;
        const int NoClassCode = 0;
        const string LastProductKeyPlayerPrefKey = "LastUnlockCodeId";

        /// <summary>
        /// Chooses the members popup. Non-members who are not school users get the add form; school
        /// users without an email get the school add form; everyone else gets the edit form.
        /// </summary>
        public void MemberJoinButtonPressed()
        {
            if (SocialManager.Instance.localUserInfo.memberLevel == 0 && !IsSchoolUser)
            {
                PopupManager.Instance.ShowMembersOnlyPopup("settingsAdd", "");
            }
            else if (IsSchoolUser && SocialManager.Instance.m_sEmail == "")
            {
                PopupManager.Instance.ShowMembersOnlyPopup("settingsAddSchool", "");
            }
            else
            {
                PopupManager.Instance.ShowMembersOnlyPopup("settingsEdit", "");
            }
        }
        
        /// <summary>
        /// Stores the email and decides whether to show it and which member button appears. An
        /// email counts as present when it is non-empty, the user is a school user, or the member
        /// level is above 0.
        /// </summary>
        public void SetMemberStatus(string email)
        {
            SocialManager.Instance.m_sEmail = email;
            
            // Example: a school user with no email still counts as having one, so the edit button
            // shows instead of join.
            bool hasValidEmail = SocialManager.Instance.m_sEmail != "" || IsSchoolUser || (SocialManager.Instance.localUserInfo.memberLevel > 0);
            
            if (!string.IsNullOrEmpty(email))
            {
                emailLabel.text = email;
            }
            else
            {
                emailLabel.text = LanguageManager.Instance.GetTextValue("LabelNoEmail");
            }
            emailLabel.gameObject.SetActive(hasValidEmail);


            // These regions and services hide both member buttons. The email header is left
            // unchanged there.
            if (SocialManager.Instance.activeRegion == EnuRegion.UAE || SocialManager.Instance.activeRegion == EnuRegion.UAEStaging ||
                SocialManager.Instance.oAuthService == "uaemoe" || SocialManager.Instance.oAuthService == "uaeese")
            {
                memberEditButton.gameObject.SetActive(false);
                memberJoinButton.gameObject.SetActive(false);
            }
            else
            {                
                memberEditButton.gameObject.SetActive(hasValidEmail);
                memberJoinButton.gameObject.SetActive(!hasValidEmail);
                emailHeaderLabel.SetActive(hasValidEmail);
            }

            // If the parent tab was selected, the settings tab is clicked instead.
            if (buttonParent.isSelected)
            {
                buttonSettings.OnClick();
            }

            UpdateMemberStatus();
        }

        /// <summary>
        /// Sets the member status label: school for school users, verified for member level above
        /// 0, none otherwise. The label's stored pivot and position are restored first.
        /// </summary>
        private void UpdateMemberStatus()
        {
            memberStatusLabel.pivot = originalStatusPivot;
            memberStatusLabel.transform.localPosition = originalStatusPosition;
            if (IsSchoolUser)
            {
                memberStatusLabel.text = LanguageManager.Instance.GetTextValue("SettingsMemberSchool");
                memberStatusLabel.color = ReferenceManagerSplash.Instance.colourLime;
            }
            else if (SocialManager.Instance.localUserInfo.memberLevel > 0)
            {
                memberStatusLabel.text = LanguageManager.Instance.GetTextValue("SettingsMemberVerified");
                memberStatusLabel.color = ReferenceManagerSplash.Instance.colourLime;
            }
            else
            {
                memberStatusLabel.text = LanguageManager.Instance.GetTextValue("SettingsMemberNone");
                memberStatusLabel.color = ReferenceManagerSplash.Instance.colourWarmRed;                
            }
        }

        public void SchoolSubscriptionButtonPressed()
        {
            AnalyticsManager.Instance.LogEvent("Profile:Settings:SchoolSubscriptionButton");
            ExternalLink.OpenSchoolSubscriptionLink();
        }
        
        /// <summary>
        /// Checks the connection, then sends the trimmed code and swaps the tick for a loading
        /// spinner at the tick's place. Nothing changes for an empty code.
        /// </summary>
        public void SubmitLicenceCode(UIInput licenseInput, UISprite licenseTick)
        {
            licenceInputText = licenseInput.value.Trim();
            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionRequiredTitle"),
                                                    LanguageManager.Instance.GetTextValue("ConnectionError"), LanguageManager.Instance.GetTextValue("ButtonOk"));
                return;
            }

            if (VerifyUnlockCode(licenceInputText, licenseInput))
            {
                licenseTick.enabled = false;
                licenceInputLoadingIndicator = PopupManager.CreateLoadingIndicator(licenseInput.gameObject, true).GetComponent<LoadingIndicator>();
                licenceInputLoadingIndicator.SetSize(licenseTick.transform.localScale);
                // The spinner sits 3 units nearer the camera than the tick, so it draws on top.
                licenceInputLoadingIndicator.transform.localPosition = (licenseTick.transform.localPosition - new Vector3(0, 0, 3));
            }
        }

        /// <summary>
        /// Trims the code and writes it back to the input. A non-empty code is sent for
        /// verification and true is returned before any reply arrives. An empty code returns false.
        /// </summary>
        public bool VerifyUnlockCode(string inputString, UIInput licenseInput)
        {
            var unlockCode = inputString.Trim();
            licenseInput.value = unlockCode;

            if (unlockCode.Length > 0)
            {
                var showNextPage = false;
                SocialManager.Instance.VerifyClassCode(unlockCode, HandleSocialEvents.Instance.gameObject, showNextPage);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the class-code checkpoint after checking the connection, and hides the master
        /// panel and dashboard button.
        /// </summary>
        public void AddClassCodeButtonPressed()
        {
            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionRequiredTitle"),
                                                    LanguageManager.Instance.GetTextValue("ConnectionError"), "OK");
                return;
            }

            profileMasterPanel.SetActive(false);
            
            ChallengeManager.Instance.OpenCheckpointOfType(true, false);
            
            dashboardButton.SetActive(false);
        }

        /// <summary>
        /// Sends a changed description. It shows a popup when logged out or offline. The new text
        /// becomes the baseline before the request is sent.
        /// </summary>
        public bool SaveProfileSettings()
        {
            // A local variable shadows the field and reads the input component from the field's
            // own object.
            UIInput descriptionInput = this.descriptionInput.gameObject.GetComponent<UIInput>();
            
            string sDescription = descriptionInput.value != null ? descriptionInput.value.Trim() : "";
            
            // An unchanged description returns at once, so hiding pages repeatedly sends nothing.
            if (sPreviousDescription == sDescription)
            {
                return false;
            }

            if (!SocialManager.IsLoggedIn)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle17"), lm.GetTextValue("PopupContent8"), lm.GetTextValue("ButtonOk"));
                return false;
            }

            if (!SocialManager.IsConnectedToInternet)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle17"), lm.GetTextValue("ConnectionError"), lm.GetTextValue("ButtonOk"));
                return false;
            }

            // The event is Added when the old description was empty, Cleared when the new one is
            // empty, and Edited otherwise.
            AnalyticsManager.Instance.LogEvent("Profile:Description:" + ((sPreviousDescription == string.Empty) ? "Added" : (sDescription == string.Empty) ? "Cleared" : "Edited"));

            sPreviousDescription = sDescription;
            SocialManager.Instance.SetProfileSettings(sDescription, HandleSocialEvents.Instance.gameObject);
            
            return false;
        }

        #endregion SettingsPage
        #region bubblepage

        /// <summary>
        /// Only warns when asked to show while offline. Nothing happens when hiding.
        /// </summary>
        public void OnQuestionButtonPressed(bool show)
        {
            if (show)
            {
                LanguageManager lm = LanguageManager.Instance;
                if (!SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("ConnectionRequiredTitle"), lm.GetTextValue("ConnectionError"), lm.GetTextValue("ButtonOk"));
                }
            }
        }

        /// <summary>
        /// Adds the bot's answer bubble, first adding the question bubble unless a bubble with that
        /// exact text is already in the grid. The grid is then repositioned and scrolled.
        /// </summary>
        public void ShowChatbotResponse(string message, string question)
        {
            bool replacingLastMessage = false;
            // Every child of the grid must have a ChatBubble, because each one's text is read.
            foreach (Transform t in askAQuestionGridTransform)
            {
                if (t.GetComponent<ChatBubble>().msgLabel.text == question)
                {
                    replacingLastMessage = true;
                    break;
                }
            }

            // An empty question adds only the answer.
            if (!replacingLastMessage && !string.IsNullOrEmpty(question))
            {
                GameObject newQuestion = NGUITools.AddChild(askAQuestionGridTransform.gameObject, questionBubblePrefab);
                newQuestion.GetComponent<ChatBubble>().SetText(question);
            }

            GameObject newGO = NGUITools.AddChild(askAQuestionGridTransform.gameObject, answerBubblePrefab);
            askAQuestionGridTransform.GetComponent<UITable>().Reposition();
            newGO.GetComponent<ChatBubble>().SetText(message);
            StartCoroutine("SetScrollValue");
        }

        /// <summary>
        /// Sends the typed question with device details, adds its bubble and scrolls. It also asks
        /// for a notification poll in 10 seconds, when a reply could be waiting.
        /// </summary>
        public void OnAskButtonPressed()
        {

            string question = questionInput.value;
            // The input is cleared before the check, so a question typed offline is discarded.
            questionInput.value = string.Empty;

            if (question.Length == 0 || !SocialManager.Instance.m_bIsConnectedToInternet)
            {
                return;
            }

            // this only covers winplayer, not web player right now
            string deviceInfo = "Device type: " + SystemInfo.deviceType.ToString() +
                                " / name: " + SystemInfo.deviceName +
                                " / model: " + SystemInfo.deviceModel.ToString() +
                                " / operating system: " + SystemInfo.operatingSystem +
                                " / Application.platform: " + Application.platform.ToString();

            // The device string lists type, name, model, operating system and platform, separated
            // by slashes.
            SocialManager.Instance.EmailUserQuestion(question, deviceInfo);


            GameObject newGO = NGUITools.AddChild(askAQuestionGridTransform.gameObject, questionBubblePrefab);
            newGO.GetComponent<ChatBubble>().SetText(question);
            askAQuestionGridTransform.GetComponent<UITable>().Reposition();
            StartCoroutine("SetScrollValue");

            NotificationsManager.Instance.NextNotificationPollInSeconds(10f);
        }
        
        /// <summary>
        /// Scrolls the chat to its end only when the content is taller than the panel's view.
        /// </summary>
        IEnumerator SetScrollValue()
        {
            var bounds = NGUIMath.CalculateRelativeWidgetBounds(askAQuestionGridTransform);

            if (bounds.size.y < questionUIPanel.GetViewSize().y)
                yield break;

            // Bad workaround. It was showing the last added message, but problem is with the UIScrollBar
            yield return null;
            yield return null;
            // Waiting two frames lets the table and scroll view settle before the scroll bar is
            // moved to the end.
            questionScrollBar.Set(1, true);
        }

        /// <summary>
        /// Offline, this raises the event for saving the log locally. Online, it opens the feedback
        /// text popup.
        /// </summary>
        public void ShowSaveLogPopup()
        {
            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                ME_EventService.TriggerEvent("ME_TryInitSaveLocalLogFileProcess");
                return;
            }

            PopupManager.Instance.ShowTextInputPopup(EnuTextInputPopupType.Feedback);
        }

        /// <summary>
        /// Sends the output log with device details when online, or opens a file save when offline.
        /// A missing log shows an error. Sending starts the cooldown that shields the log button.
        /// </summary>
        public void SaveLogFile(bool userAnswer) //called by the popup with the text input for a user comment on logfile being sent
        {
            if (!userAnswer)
                return;

            string logInfo = SocialManager.Instance.GetOutputLogData();

            
            if (!string.IsNullOrEmpty(logInfo))
            {
                if (SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    string deviceInfo = "Device type: " + SystemInfo.deviceType.ToString() +
                                        " / name: " + SystemInfo.deviceName +
                                        " / model: " + SystemInfo.deviceModel.ToString() +
                                        " / operating system: " + SystemInfo.operatingSystem +
                                        " / Application.platform: " + Application.platform.ToString();

                    SocialManager.Instance.EmailUserQuestion("", deviceInfo, logInfo, false, HandleSocialEvents.Instance.gameObject);
                    LoginManager.Instance.ShowLoadingIndicator();
                    // Starts the send cooldown. Update and OnShowSettingsClicked keep the log
                    // button shielded for _betweenLogSends seconds after this.
                    _lastLogSend = Time.time;
                }
                else
                {
                    // Offline, the log is saved to a file the user picks.
                    StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.Log, 0));
                }
            }
            else
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleStlDownload"), lm.GetTextValue("PopupLogFileCantFind"), lm.GetTextValue("ButtonOk"));
            }
        }

        /// <summary>
        /// Adds an empty question bubble only while the question page is visible.
        /// </summary>
        public void AddNewQuestionInput()
        {
            if (questionSettings.activeInHierarchy)
            {
                // The target object is created before the right side is evaluated, so the count
                // includes the new bubble. For example, with two bubbles already in place the new
                // name starts with 3.
                NGUITools.AddChild(askAQuestionGridTransform.gameObject, questionBubblePrefab).name = (askAQuestionGridTransform.childCount) + questionBubblePrefab.name;
                askAQuestionGridTransform.GetComponent<UITable>().Reposition();
            }
        }

        /// <summary>
        /// Destroys every chat bubble, walking backwards through the children.
        /// </summary>
        public void ClearChatHistory()
        {
            for (int i = askAQuestionGridTransform.childCount - 1; i >= 0; i--)
            {
                Destroy(askAQuestionGridTransform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Starts the delayed hide of the question panel.
        /// </summary>
        public void BoyTweenFinished()
        {
            StartCoroutine("TurnOffQuestionPanel");
        }

        /// <summary>
        /// After 2.5 seconds, this calls the question handler with false.
        /// </summary>
        IEnumerator TurnOffQuestionPanel()
        {
            yield return new WaitForSeconds(2.5f);
            OnQuestionButtonPressed(false);
        }
        #endregion bubblepage
        #region AccountsPage

        public UIInput currentPasswordInput;
        public UIInput newPasswordInput;
        public UIInput newPasswordConfirmationInput;

        public GameObject addChangePasswordButton;
        public UILabel passwordHeadingLabel;
        [HideInInspector]
        public PopupUserPassword popupPassword;
        public GameObject popupChangePasswordPrefab;
        public GameObject popupAddPasswordPrefab;

        [HideInInspector]
        public PopupDeleteAccount popupDeleteAccount;
        public GameObject popupDeleteAccountPrefab;
        public GameObject deleteAccountButton;

        /// <summary>
        /// If the current password matches either stored default password, the user has no password
        /// of their own, so the add form is shown. Otherwise the change form is shown.
        /// </summary>
        public void ChangePasswordButtonPopup()
        {
            //if we can login with default password, we don't have one saved
            if (SocialManager.Instance.ComparePassword(PlayerPrefs.GetString("DefaultHumanPassword")) || SocialManager.Instance.ComparePassword(PlayerPrefs.GetString("DefaultUserPassword")))
            {
                ShowUserPasswordPopup(popupAddPasswordPrefab);
            }
            else
            {
                ShowUserPasswordPopup(popupChangePasswordPrefab);
            }
        }

        /// <summary>
        /// Creates the password popup slightly nearer the camera and restores its name. Its root
        /// and icon then scale up from zero, each one only if it is assigned.
        /// </summary>
        void ShowUserPasswordPopup(GameObject objectToUse)
        {
            GameObject go = PopupManager.CreatePopup(objectToUse);
            // Moving 5 units toward the camera keeps the popup in front of the settings page.
            go.transform.localPosition -= new Vector3(0f, 0f, 5f);
            go.name = objectToUse.name; //undo the nasty save in createPopup that saves the (clone) for this page
            popupPassword = go.GetComponent<PopupUserPassword>();

            //set pivot position based login popup for best animation
            if (popupPassword.popupRoot != null)
            {
                popupPassword.popupRoot.transform.localScale = Vector3.zero;
                iTween.ScaleTo(popupPassword.popupRoot, iTween.Hash("scale", Vector3.one, "time", .5f, "easetype", "easeOutBack"));
            }

            if (popupPassword.iconRoot != null)
            {
                popupPassword.iconRoot.transform.localScale = Vector3.zero;
                iTween.ScaleTo(popupPassword.iconRoot, iTween.Hash("scale", Vector3.one, "time", .75f, "easetype", "easeOutBounce"));
            }
        }

        public void DeleteAccountButtonPopup()
        {
            ShowDeleteAccountPopup(popupDeleteAccountPrefab);
        }

        /// <summary>
        /// Same creation and scale-in as the password popup, with no icon animation.
        /// </summary>
        void ShowDeleteAccountPopup(GameObject objectToUse)
        {
            GameObject go = PopupManager.CreatePopup(objectToUse);
            go.transform.localPosition -= new Vector3(0f, 0f, 5f);
            go.name = objectToUse.name; //undo the nasty save in createPopup that saves the (clone) for this page
            popupDeleteAccount = go.GetComponent<PopupDeleteAccount>();

            //set pivot position based login popup for best animation
            if (popupDeleteAccount.popupRoot != null)
            {
                popupDeleteAccount.popupRoot.transform.localScale = Vector3.zero;
                iTween.ScaleTo(popupDeleteAccount.popupRoot, iTween.Hash("scale", Vector3.one, "time", .5f, "easetype", "easeOutBack"));                
            }
        }

        /// <summary>
        /// Enables or disables the input and tints its optional Background sprite and its Label
        /// text. A Label child must exist, because its component is read without a check.
        /// </summary>
        private void SetEnabledStateOfInput(UIInput uiInput, bool state)
        {
            if (uiInput != null)
            {
                uiInput.enabled = state;

                Transform background = uiInput.transform.Find("Background");
                if(background)
                    background.GetComponent<UISprite>().color = state ? Color.white : disabledInputColour;
            
                uiInput.transform.Find("Label").GetComponent<UILabel>().color = state ? enabledInputTextColour : disabledInputTextColour;
            }
        }

        #endregion AccountsPage

        /// <summary>
        /// Creates the spinner once, at the popups camera's corner, with its background hidden and
        /// its collider off, so the page beneath stays clickable. Repeat calls while it exists do
        /// nothing.
        /// </summary>
        public void ShowWebLoadingIndicator()
        {
            if (webLoadingIndicator == null)
            {
                webLoadingIndicator = PopupManager.CreateLoadingIndicator(ReferenceManagerSplash.Instance.popupsCamera.gameObject, true).GetComponent<LoadingIndicator>();
                webLoadingIndicator.background.enabled = false;
                webLoadingIndicator.SetSize(buttonLogout.transform.localScale);
                webLoadingIndicator.spinner.SetAnchor(ReferenceManagerSplash.Instance.popupsCamera.gameObject, 1, -30, 1, -30, 1, -10, 1, -10);
                webLoadingIndicator.transform.parent = ReferenceManagerSplash.Instance.popupsCamera.transform;
                // Disabling the collider keeps the invisible background from blocking clicks.
                webLoadingIndicator.background.GetComponent<BoxCollider>().enabled = false;
            }
        }

        /// <summary>
        /// Deletes the spinner and clears the reference, so the next show creates a new one.
        /// </summary>
        public void HideWebLoadingIndicator()
        {
            if (webLoadingIndicator)
            {
                webLoadingIndicator.DeleteMe();
                webLoadingIndicator = null;
            }
        }

#region linkToOAuthServices
        #region Google
        /// <summary>
        /// Checks the connection, logs the event, hides the editor hero and starts Google sign-in
        /// for linking.
        /// </summary>
        public void LinkWithGoogle()
        {
            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionRequiredTitle"), LanguageManager.Instance.GetTextValue("ConnectionError"), "OK");
                return;
            }

            AnalyticsManager.Instance.LogEvent("Settings:LinkTo:Google");
            ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);
            GoogleOAuth2.LoginWithGoogleOAuth2();
        }
        #endregion Google

        /// <summary>
        /// Called when the chosen service already belongs to another account. It restores the link
        /// panel, top bar and hero, then names that account in an error popup.
        /// </summary>
        public void OAuth2AlreadyLinkedWithAnotherUser(string username)
        {
            LoginManager.Instance.HideLoadingIndicator();
            linkOAuthServicePanel.SetActive(true);
            OnLinkWithOAuth2ServicesChange();
            HomeMenu.Instance.topBar.SetActive(true);
            ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);

            LanguageManager lm = LanguageManager.Instance;
            // The localized text's <arg> is replaced with the username wrapped in NGUI colour
            // tags.
            PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleStlDownload"), 
                lm.GetTextValue("SettingsAccountLinkedError").Replace("<arg>", "[c][F27B7D]" + username + "[-][/c]"), lm.GetTextValue("ButtonOk"));
        }

        /// <summary>
        /// Reads the service from the label, lower-cased. If nothing is linked, it starts linking
        /// that service. If it is already the linked service, it calls the unlink path.
        /// </summary>
        public void OnLinkOAuthServiceButtonPressed()
        {
            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionRequiredTitle"), LanguageManager.Instance.GetTextValue("ConnectionError"), "OK");
                return;
            }

            // The label text is used as the service id, so only untranslated service names can
            // match a case below.
            string service = linkOAuthService.text.ToLower();
            
            //Account isn't linked
            if (SocialManager.Instance.userLinkedOAuthService == "none")
            {
                LinkWithOAuthService(service);
                return;
            }
            
            //Account is linked already
            if (OAuth2Utils.IsValidOAuthServiceName(SocialManager.Instance.userLinkedOAuthService) &&
                SocialManager.Instance.userLinkedOAuthService == service)
            {
                UnlinkWithOAuthService(service);
            }
        }
        
        /// <summary>
        /// Starts the sign-in for one of four services and logs it with a title-cased name, such as
        /// google becoming Google. Any other name returns without logging.
        /// </summary>
        private void LinkWithOAuthService(string service)
        {
            switch (service)
            {
                
                case "apple":
                    AppleOAuth2.LoginWithAppleOAuth2(false);
                    break;
                case "clever":
                    CleverOAuth2.LoginWithCleverOAuth2();                        
                    break;                
                case "google":
                    GoogleOAuth2.LoginWithGoogleOAuth2();                        
                    break;                
                case "microsoft":
                    MicrosoftOAuth2.LoginWithMicrosoftOAuth2();                        
                    break;                
                default:
                    return;
            }

            AnalyticsManager.Instance.LogEvent("Settings:LinkTo:" + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(service.ToLower()));
        }

        private void UnlinkWithOAuthService(string service)
        {
        }

        /// <summary>
        /// Paints the link button. A recognised service that is already linked gets a disabled
        /// button on a lime background. A different recognised service gets an enabled button.
        /// Anything else, including the none text, gets a disabled button. Nothing happens while
        /// the panel is hidden.
        /// </summary>
        public void OnLinkWithOAuth2ServicesChange()
        {
            if(!linkOAuthServicePanel.activeSelf)
                return;
            
            // The label's lower-cased text is what IsValidOAuthServiceName checks.
            string userOAuthService = linkOAuthService.text.ToLower();
            
            if (OAuth2Utils.IsValidOAuthServiceName(userOAuthService))
            {
                //User already linked account
                if (userOAuthService == SocialManager.Instance.userLinkedOAuthService)
                {
                    //Disabled / Grey Button
                    linkOAuthServiceButton.isEnabled = false;
                    linkOAuthServiceButtonBorder.color = MEColors.GetColor(MEColors.EnuMEColors.LightGrey);
                    linkOAuthServiceButtonBackground.color = MEColors.GetColor(MEColors.EnuMEColors.Lime);
                }
                //Link Button
                else
                {
                    linkOAuthServiceButton.isEnabled = true;
                    linkOAuthServiceButtonBorder.color = MEColors.GetColor(MEColors.EnuMEColors.Turquoise25);
                    linkOAuthServiceButtonBackground.color = MEColors.GetColor(MEColors.EnuMEColors.Turquoise);
                }
            }
            //Disabled Button
            else
            {
                linkOAuthServiceButton.isEnabled = false;
                linkOAuthServiceButtonBorder.color = MEColors.GetColor(MEColors.EnuMEColors.LightGrey);
                linkOAuthServiceButtonBackground.color = MEColors.GetColor(MEColors.EnuMEColors.MidGrey);
            }
        }
        
        /// <summary>
        /// Applies the linked service reported by the server. An unknown name hides the panel; none
        /// lets the user choose; a known service locks the popup and shows the linked label. The
        /// uaemoe and uaeese services hide the panel.
        /// </summary>
        public void UpdateLinkWithOAuth2Service(string serviceName)
        {
            // Unknown names other than none, empty or null hide the link panel. The
            // check_sso_service name hides it without logging an error.
            if(!string.IsNullOrEmpty(serviceName) && !OAuth2Utils.IsValidOAuthServiceName(serviceName) && serviceName != "none")
            {
                if(serviceName != "check_sso_service")
                    Debug.LogError("Unrecognized OAuth Service: " + serviceName.ToUpper());
                
                linkOAuthServicePanel.SetActive(false);
                return;
            }
            
            //Only if progress bar returns a valid string, else we are keeping the previous variable
            SocialManager.Instance.userLinkedOAuthService = serviceName;

            //Hide in Scene, but needs to be checked in script too
            if (serviceName == "uaemoe" || serviceName == "uaeese")
            {
                linkOAuthServicePanel.SetActive(false);
                return;
            }

            if (!linkOAuthServicePanel.activeSelf)
            {
                linkOAuthServicePanel.SetActive(true);
            }
            
            LanguageManager lm = LanguageManager.Instance;
            
            //Linked value, so hide UIPopUpList
            if (OAuth2Utils.IsValidOAuthServiceName(serviceName))
            {
                // Turning off the collider and arrow locks the popup on the linked service.
                linkOAuthServicePopupList.GetComponent<BoxCollider>().enabled = false;
                linkOAuthServicePopupList.GetChildByName("Arrow").SetActive(false);
                linkOAuthServiceButtonLabel.text = lm.GetTextValue("SettingsLinked");
            }
            
            //Nothing linked, so show UIPopUpList
            if (serviceName == "none")
            {
                linkOAuthServicePopupList.GetComponent<BoxCollider>().enabled = true;
                linkOAuthServicePopupList.GetChildByName("Arrow").SetActive(true);
                linkOAuthServiceButtonLabel.text = lm.GetTextValue("SettingsLink");
            }
            
            UIPopupListEx linkOAuthPopup = linkOAuthServicePopupList.GetComponent<UIPopupListEx>();
            // The popup shows the title-cased service. For none, the next step replaces this with
            // the localized first item.
            linkOAuthPopup.SetValueSilently(CultureInfo.CurrentCulture.TextInfo.ToTitleCase(serviceName.ToLower()));

            if (serviceName.ToLower() == "none")
            {
                linkOAuthPopup.SetValueSilently(linkOAuthPopup.items[0]);
            }
            
            OnLinkWithOAuth2ServicesChange();            
           
            // Refreshes the member status after linking a service, since that can change the email
            // shown.
            if (SocialManager.Instance.localUserInfo != null && serviceName != "none")
            {
                SetMemberStatus(SocialManager.Instance.m_sEmail);
            }            
        }
        
        #endregion linkToOAuthServices
        #region newVersion

        /// <summary>
        /// Builds the installer path as the new version folder, a backslash and the product name
        /// with .exe. If that file exists, it is launched and the application quits. Otherwise
        /// nothing happens.
        /// </summary>
        public void OnOpenNewVersionButtonPressed()
        {
            newVersionFileNameCached = PatchUpdater.Updater.newVersionFileName + "\\" + Application.productName + ".exe";

            if (File.Exists(newVersionFileNameCached))
            {
                System.Diagnostics.Process.Start(newVersionFileNameCached);
                Application.Quit();
            }
        }

        private void SetProductKeyAsNonSchoolUser()
        {
            ProductKeyId = NonSchoolUserProductKey;
        }

        private void SetAsNotInAnyClass()
        {
            ClassCode = NoClassCode;
        }

        /// <summary>
        /// Resets the version label to the running version, then records the latest version if one
        /// was supplied and relabels.
        /// </summary>
        public void UpdateAppVersionInfo(string latestVersion)
        {
            // The stored latest version is cleared first, so an empty argument leaves no previous
            // out-of-date notice.
            SocialManager.Instance.latestVersion = string.Empty;
            versionLabel.text = SocialManager.Instance.originalVersionText;

            if (string.IsNullOrEmpty(latestVersion)) return;
            
            SocialManager.Instance.latestVersion = latestVersion;
            UpdateVersionLabel();
        }

        /// <summary>
        /// Compares the latest and running version strings as text. When they differ, the
        /// out-of-date message is shown with &lt;arg&gt; replaced and the label's collider is
        /// enabled so it can be clicked; otherwise the up-to-date text is shown and the collider is
        /// disabled.
        /// </summary>
        void UpdateVersionLabel()
        {
            Collider versionLabelCollider = versionLabel.gameObject.GetComponent<Collider>();

            LanguageManager lm = LanguageManager.Instance;

            if (SocialManager.Instance.latestVersion != SocialManager.Instance.originalVersionText)
            {
                var outOfDate = lm.GetTextValue("VersionOutOfDate");
                versionLabel.text = SocialManager.Instance.originalVersionText + " " + outOfDate.Replace("<arg>", SocialManager.Instance.latestVersion);
                versionLabelCollider.enabled = true;
            }
            else
            {
                var upToDate = lm.GetTextValue("VersionUpToDate");
                versionLabel.text = SocialManager.Instance.originalVersionText + " " + upToDate;
                versionLabelCollider.enabled = false;
            }
        }
        #endregion newVersion
    }
}
