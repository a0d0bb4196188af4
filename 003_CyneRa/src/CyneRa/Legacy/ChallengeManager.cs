using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ArabicSupport;
using DarkTonic.MasterAudio;
using DataModel;
using DG.Tweening;
using JetBrains.Annotations;
using Newtonsoft.Json;
using NodeCanvas.Framework;
using Obvious.Soap;
using SmartLocalization;
using Unity.Mathematics;
using UnityEngine;
using Color = UnityEngine.Color;
using CyneRa.Common;
using CyneRa.Common.Util;
using CyneRa.OAuth2;
using CyneRa.PlatformPermissions;
using CyneRa.Utilities;
using Custom.PriorityEventService;
using Custom.Tool;
using FishNet.Managing;
using FishNet.Object;
using Sketch.Core;
using UnityEngine.UI;
using Vector3 = UnityEngine.Vector3;
using CyneRa.Legacy.OldPlanet;
using Battlehub.RTHandles;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Scene singleton that other managers reach through Instance. As an IMessageReplyHandler it
    /// receives, in HandleReplies, the server replies for requests that name this component's
    /// gameObject as the reply target.
    /// </summary>
    public class ChallengeManager : MonoBehaviour, IMessageReplyHandler
    {
        /// <summary>
        /// Assigned in Awake, so it stays null until this component has woken; the static
        /// CheckpointActive property dereferences it and throws NullReferenceException before then.
        /// </summary>
        public static ChallengeManager Instance;

        /// <summary>
        /// Screen the manager is on. Callers set it and then call ConfigureChallengeTab, which can
        /// overwrite it, for example back to navigationMap when a game location is requested but
        /// the game zone is unavailable.
        /// </summary>
        public ChallengeLocation currentLocation = ChallengeLocation.navigationMap;
        /// <summary>
        /// Challenges of the loaded location, kept in idx order by AddChallenge. Paging, card
        /// centring, the path status dots and most lookups read this list, and ClearChallenges
        /// empties it.
        /// </summary>
        public List<Challenge> challenges = new List<Challenge>();
        /// <summary>
        /// Filled by AddIsoChallenges, which appends without checking ids, so a second call with
        /// the same data adds the same challenges again.
        /// </summary>
        public List<Challenge> isoChallenges = new List<Challenge>();

        /// <summary>
        /// Cache of every challenge seen by id. ParseChallenge replaces an existing entry, while
        /// LoadChallenge only adds ids it has not seen; GetChallengeById falls back to it when the
        /// id is not in challenges.
        /// </summary>
        public Dictionary<int, Challenge> allParsedChallenges = new Dictionary<int, Challenge>();

        public ChallengePath path;

        public DoorEnterTrigger challengeCentralDoorEnterTrigger;

        public float maskedMakerScale = 0.75f;

        public GameObject choosePathPanel;
        public InfiniteScrollChallengePath challengePathScroller;
        public Transform challengePathCharacterParent;
        public SpeechBubble challengePathSpeechBubble;

        /// <summary>
        /// Set to true when ChallengeActionButtonPressed sends the user into a module, so code that
        /// leaves the editor can tell the design was opened from a challenge.
        /// </summary>
        [HideInInspector]
        public bool cameThroughChallenge = false;

        public GameObject challengeGetStartedButton;

        public Camera gestureCamera;

        /// <summary>
        /// Page size for GetChallengesFromPage and GetPageForId. At 999, page 1 holds idx 0 to 998
        /// and page 2 starts at idx 999.
        /// </summary>
        public static int PerPage
        {
            get => 999;
        }

        /// <summary>
        /// True while the checkpoint panel root is active. BackFromQrButtonPressed uses it to
        /// decide whether the world root is shown again.
        /// </summary>
        public static bool CheckpointActive
        {
            get => Instance.checkpointRoot.activeSelf;
        }

        /// <summary>
        /// Host name for quiz games, chosen from the active challenge's template design. It reads
        /// activeChallenge without a null check, so it must only be read while a challenge is
        /// active.
        /// </summary>
        public string QuizHostName
        {
            get
            {
                // When the template design UID equals this one fixed value the first name is
                // returned; every other template, including an empty UID, gets the second.
                if (activeChallenge.templateDesignUID == "b9482a72-0d08-4418-9e6b-aefe6ed31c24")
                {
                    return "Tulula";
                }

                return "BokKirk";
            }
        }

        /// <summary>
        /// Page used when FillChallenges or ShowChallengeScreen are given no page of their own
        /// (page -1 or challenge id -1).
        /// </summary>
        public int openPage = 1;

        public float lastTimeUpdate = -100f;
        
        public ParticleSystem confetti;

        [HideInInspector]
        public List<int> fetchingPages = new List<int>();

        /// <summary>
        /// Cleared by the navigationMap branch of ConfigureChallengeTab the first time an online
        /// user without the world unlocked reaches the map, so the hero is placed at the
        /// user-challenges exit only once.
        /// </summary>
        public bool firstTimeToWorld = true;

        /// <summary>
        /// Path id sent by the CachePathChallenges context-menu command.
        /// </summary>
        public int cacheCurriculumPathId = 9;

        public GameObject isoChallengeObject;

        public UISprite backgroundSprite;

        public UILabel headerLabel;

        public GameObject videoPanel;
        public InfiniteScrollChallenges videoScroller;
        public Transform videoCharacterParent;

        public GameObject advancedPanel;
        public InfiniteScrollChallenges advancedScroller;
        public Transform advancedCharacterParent;
        public TagsFlow advancedTagsFlow;

        public UITable advancedChallengeTagTable;
        public GameObject advancedChallengeTagLoading;
        public GameObject advancedChallengeTagPrefab;

        public GameObject advancedTagsOverlayPanel;
        public UISprite advancedTagsMoreOverlay;

        /// <summary>
        /// Distinct tag texts for the advanced room, added through AddAdvancedTutorialTag and
        /// cleared whenever the language changes.
        /// </summary>
        List<string> _advancedTutorialTags = new List<string>();
        List<string> _orderedTags = new List<string>();
        /// <summary>
        /// Set while the advanced-challenge tag request is in flight, so re-entering the advanced
        /// room does not send it a second time.
        /// </summary>
        public bool fetchingTagInfo = false;

        public Color[] advancedTagColours;

        public Challenge dailyChallenge;

        public GameObject[] passwordMismatchErrors;

        public GameObject[] linkWithButtons;
        public GameObject[] linkWithButtonsChina;

        public GameObject checkpointRoot;
        public GameObject[] checkpointQuestionMark;
        public GameObject[] checkpointExclamationPoint;

        public GameObject checkpointClassCode;
        public UILabel[] checkpointClassCodeHeaderLabel;
        public UILabel[] checkpointClassCodeSubHeaderLabel;
        public UIInput[] checkpointClassCodeInput;
        public GameObject[] checkpointClassCodeLoadingPanel;

        public GameObject checkpointDoYouUse;
        [SerializeField] private OAuthButtonTemplate[] _promoSSOButton;
        public UILabel[] checkpointDoYouUseLabel;
        public GameObject[] checkpointDoYouUseLoading;
        public PromptAfterTime[] checkpointDoYouUsePrompt;

        public GameObject checkpointPassword;
        public GameObject[] checkpointPasswordBackButton;
        public GameObject[] checkpointClassCodeSkipButton;
        public GameObject[] checkpointPasswordErrorMsg;
        public GameObject[] checkpointPasswordEnglishCharacters;
        public UILabel[] checkpointPasswordHeader;
        public UILabel[] checkpointPasswordSubHeader;
        public UIInput[] checkpointPasswordInput;
        public UIInput[] checkpointPasswordInput2;
        public GameObject[] checkpointPasswordLoading;

        public GameObject checkpointNoPassword;

        public GameObject alreadySafe;

        public GameObject checkpointRealNamePanel;
        public UILabel[] checkpointRealNameHeader;
        public UILabel[] checkpointRealNameSubHeader;
        public UIInput[] checkpointRealNameInput;
        public UIPopupListEx[] checkpointRealNameGradePopup;
        public UILabel[] checkpointRealNameWhatGradeLabel;
        public UISprite[] checkpointRealNameInputBorder;
        public UISprite[] checkpointRealNameGradeBorder;
        public GameObject[] checkpointRealNameLoadingIndicator;

        public GameObject[] moreOptionsPanel;

        public GameObject[] uaeMOELinkButton;

        public GameObject worldIntroductionPanel;

        public GameObject newRoomsPrompt;

        public GameObject pressFinishWhenDonePrompt;

        public UICenterOnChild uiCenterOnChild;
        public GameObject progressToken;
        public UIScrollView scrollView;

        public GameObject needNewVersionPanel;

        public GameObject rootObject;
        public GameObject challengeMap;
        public GameObject navigationMap;
        public GameObject choicePanel;
        public GameObject choiceIsoPanel;
        public Camera choiceCamera;
        /// <summary>
        /// Choice-room camera pose captured in Awake; the choice branch of ConfigureChallengeTab
        /// snaps or tweens the camera back to it.
        /// </summary>
        Vector3 _choiceCamPos;
        Quaternion _choiceCamRot;
        float _choiceFov;
        public Door[] choiceDoors;
        public Transform choiceCharacterParent;
        public TextureLoader choicePosterTextureLoader;
        public SpeechBubble videoRoomSpeechBubble;
        public SpeechBubble advancedTutorialSpeechBubble;

        /// <summary>
        /// Screens the manager can show. Values from firstChallenges upward are used as indexes
        /// into locationsFetchedThisSession and as ints for MakerAssets.GetChallenges.
        /// navigationMap is -1, so it never indexes the array, and checks such as currentLocation
        /// &gt; navigationMap rely on it being below every other value.
        /// </summary>
        public enum ChallengeLocation
        {
            navigationMap = -1,
            firstChallenges,
            curriculumChallenges,
            dailyChallenges,
            challengeBrowser,
            selectedCustomChallenge,
            gameBrowser,
            gameSelectedGame,
            competitionChallenges,
            choice,
            advancedChallenges,
            videoRoom,
            chooseYourPath,
            // Values the callers use that were missing:
            basicChallenges
        }
        /// <summary>
        /// Location whose challenges are in the challenges list. ConfigureChallengeTab reloads only
        /// when currentLocation differs from it, and setting it to navigationMap forces the next
        /// visit to reload.
        /// </summary>
        public ChallengeLocation currentLoadedChallenges;

        /// <summary>
        /// One flag per enum value, indexed by the location's int, marking locations whose server
        /// data was fetched this session; its length is the member count, so every non-negative
        /// value fits.
        /// </summary>
        public bool[] locationsFetchedThisSession;

        /// <summary>
        /// Set when GetUserChallengeInfo is sent. It blocks repeat requests and is passed to
        /// FillChallenges, which then skips its automatic centring on the current card.
        /// </summary>
        public bool fetchingChallengeInfo = false;

        /// <summary>
        /// Course id passed to SocialManager.GetPathChallenges when curriculum challenges are
        /// fetched online.
        /// </summary>
        public int selectedCourseId;
        public int selectedChallengeId = -1;


        /// <summary>
        /// Challenge being played, claimed or completed. ChallengeActionButtonPressed and the
        /// checkpoint set it; CompleteActiveChallenge, GrantActiveReward, the gallery and
        /// QuizHostName read it; several paths set it back to null.
        /// </summary>
        public Challenge activeChallenge;

        public GameObject popupTutorialIsoWorldStart;
        public GameObject popupTutorialUnlockedAt;
        public GameObject popupTutorialGameZoneLocked;
        /// <summary>
        /// Stopped by ClosePopupTutorials when it is set.
        /// </summary>
        public Coroutine popupTutorialCoroutine;

        /// <summary>
        /// Fallback count returned by GetNumTutorialsCompleted until the first-challenges location
        /// has been fetched this session.
        /// </summary>
        public int tutorialsComplete = 0;
        public int totalTutorials = 0;

        public iTweenPath challengeStarPath;

        /// <summary>
        /// Cleared at the end of CapsulePathComplete, once the awarded mesh is shown and registered
        /// in the shape categories.
        /// </summary>
        public bool awaitingMeshReward = false;
        public Transform capsuleSpawnPosition;
        public Transform shapeRewardPositionTransform;
        public GameObject rewardExplosionParticlePrefab;
        public GameObject pointsRewardParticlePrefab;
        public GameObject tokensRewardParticlePrefab;
        public Transform maskedMakerOffscreenTransform;
        public Transform maskedMakerOnscreenTransform;
        public GameObject countdownParentObject;
        public UILabel countdownTimeLabel;
        public bool fadedOutMission;

        GameObject _capsule;
        DataModelMesh _meshToAward;
        GameObject _shapeRewardObject;
        /// <summary>
        /// Card that the scroll view is moving to. CenteredOnChild reads it when centring finishes,
        /// to run the unlock animation if that card's challenge was newly completed.
        /// </summary>
        PathCardBase _centeringOn;
        Coroutine _unlockCoroutine;

        /// <summary>
        /// Shared by the GetTrainingLabChallenge and GetCustomChallenge coroutines, which wait
        /// until HandleReplies clears it; with both running, one reply releases both.
        /// </summary>
        bool _gettingCustomChallenge = false;
        /// <summary>
        /// Custom challenges by id, filled by HandleReplies from GetCustomChallenge replies; a
        /// repeated id replaces the older entry.
        /// </summary>
        public Dictionary<int, Challenge> customChallenges = new Dictionary<int, Challenge>();

        public Challenge trainingLabChallenge = null;
        /// <summary>
        /// Set by UnlockWorld. While set, WorldButtonPressed does not go back to the choice room,
        /// and ExitChallengeMap shows the new-rooms prompt before clearing it.
        /// </summary>
        public bool skipChoiceScreen = false;

        public const int MaxLocalCurriculum = 9;

        public string worldLocationCurriculumTitle = "WorldLocationCurriculum";

        GameObject _pathStatusUIPrefab;
        GameObject _pathStatusDotPrefab;

        GameObject _pathStatusUI;
        UITable _pathStatusTable;
        UILabel _pathStatusLabel;
        GameObject _pathStatusCustomFlag;
        UISprite _pathStatusFinishFlag;
        UISprite _pathStatusSentIcon;
        UIButton _pathStatusButtonFeedback;
        GameObject _pathStatusFeedbackUI;
        GameObject _pathStatusFeedbackUIPrefab;
        UILabel _pathStatusFeedbackLabel;

        /// <summary>
        /// One dot per entry in challenges; ShowPathStatus rebuilds the list whenever the counts
        /// differ.
        /// </summary>
        private List<GameObject> _pathStatusDots;

        public GameObject galleryRootObject;
        public UILabel galleryTitleLabel;
        public BrowserItemClick[] challengePolaroids;
        /// <summary>
        /// Starting local positions of the polaroids, captured in Start so ShowChallengeGallery can
        /// put them back before animating them again.
        /// </summary>
        Vector3[] _initalPolaroidLocalPositions;
        public Transform[] polaroidTargetTransforms;

        [HideInInspector]
        public Challenge lastClickedChallenge;

        public UILabel offlineLabel;
        /// <summary>
        /// Count of completed path challenges, which is also the idx of the current one.
        /// FillChallenges centres on the challenge with this idx, ShowPathStatus colours the dots
        /// from it, and UpdateCompletedChallenge and CenteredOnChild increment it.
        /// </summary>
        public int numCompleted = 0;
        [HideInInspector]
        public string sessionUID;
        [HideInInspector]
        public bool unlockWorld = false;

        public bool trainingLabPromptWasUp;

        public bool enableDevChallengeCaching = false;

        /// <summary>
        /// Grade label and popup of the visible layout, chosen in Start, moved for Arabic by
        /// OnLanguageChanged and kept in place by Update.
        /// </summary>
        UILabel whatGradeLabel;
        UIPopupListEx popupGrade;
        bool realNameWidgetsPositionsChanged;
        [SerializeField] Vector3 originalLabelPosition;
        [SerializeField] Vector3 originalpopupPosition;
        Vector3 arabicWhatGradeLabelPosition;
        Vector3 arabicPopupGradePosition;
        NGUIText.Alignment originalGalleryTitleAlignment;
        
        /// <summary>
        /// Location requested by the development caching key in Update.
        /// </summary>
        public ChallengeLocation hackLocation;

        /// <summary>
        /// Sets Instance before anything else so other components can reach the manager from their
        /// own Start.
        /// </summary>
        void Awake()
        {
            Instance = this;
            activeChallenge = null;

            // CenteredOnChild runs each time the centring helper finishes, which is how the unlock
            // animation is started after a scroll.
            uiCenterOnChild.onFinished += CenteredOnChild;

            // Sized from the enum's member count rather than a literal, so new locations get a
            // slot without further edits.
            locationsFetchedThisSession = new bool[Enum.GetValues(typeof(ChallengeLocation)).Length];

            // Captures the choice camera pose before any tween has moved it; the choice room
            // returns to these values.
            _choiceCamPos = choiceCamera.transform.position;
            _choiceCamRot = choiceCamera.transform.rotation;
            _choiceFov = choiceCamera.fieldOfView;

            // Enable for testing, disable for shipping
            enableDevChallengeCaching = false;
        }

        /// <summary>
        /// Runs after every Awake, so Instance references of the other managers are in place.
        /// </summary>
        void Start ()
        {
            // Stores the star path's starting nodes with UserSettings, keeping a copy of the
            // original positions apart from the path.
            UserSettings.Instance.AddTweenPathInitialPositions(challengeStarPath, new List<Vector3>(challengeStarPath.nodes));

            // The polaroids' positions are taken once here; ShowChallengeGallery restores them
            // each time it opens.
            _initalPolaroidLocalPositions = new Vector3[challengePolaroids.Length];
            for (int i = 0; i < challengePolaroids.Length; i++)
            {
                _initalPolaroidLocalPositions[i] = challengePolaroids[i].transform.localPosition;
            }

            // A user who already logged in this session but is now offline gets the waiting flag
            // cleared so local challenges can be shown.
            if (!SocialManager.IsConnectedToInternet && LoginManager.Instance.hasLoggedInThisSession)
            {
                SetOfflineChallengeData();
            }

            LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
            // Only the x of each Arabic position differs from the original; y and z are copied,
            // and which x is used depends on the layout selected by visibleIdx.
            whatGradeLabel = checkpointRealNameWhatGradeLabel[LoginManager.Instance.visibleIdx];
            popupGrade = checkpointRealNameGradePopup[LoginManager.Instance.visibleIdx];
            originalLabelPosition = whatGradeLabel.transform.localPosition;
            originalpopupPosition = popupGrade.transform.localPosition;
            arabicWhatGradeLabelPosition = LoginManager.Instance.visibleIdx == 1
                                           ? new Vector3(212, originalLabelPosition.y, originalLabelPosition.z)
                                           : new Vector3(-7, originalLabelPosition.y, originalLabelPosition.z);
            arabicPopupGradePosition = LoginManager.Instance.visibleIdx == 1
                                       ? new Vector3(-260, originalpopupPosition.y, originalpopupPosition.z)
                                       : new Vector3(-212, originalpopupPosition.y, originalpopupPosition.z);
            // Applies the current language once, since the subscription above fires only on later
            // changes.
            OnLanguageChanged(LanguageManager.Instance);
            // Saved so ShowChallengeGallery can return the title to its left-to-right alignment
            // after an Arabic title set it to right.
            originalGalleryTitleAlignment = galleryTitleLabel.alignment;
        }

        /// <summary>
        /// Reacts to a language change: clears language-dependent challenge and tag state, swaps
        /// the account-link buttons for the Chinese set or back, and moves the grade widgets for
        /// Arabic.
        /// </summary>
        void OnLanguageChanged(LanguageManager thisLanguageManager)
        {
            Debug.Log("Local: OnLanguageChanged");
            if (SocialManager.IsLoggedIn)
            {
                // Clearing and setting currentLoadedChallenges to navigationMap makes the next
                // ConfigureChallengeTab reload, because it reloads only when the loaded location
                // differs from the current one.
                ClearChallenges();
                currentLoadedChallenges = ChallengeLocation.navigationMap;
            }

            // Marks the current location unfetched so its user challenge info is requested again;
            // navigationMap is excluded because its value is -1.
            if (locationsFetchedThisSession != null && currentLocation > ChallengeLocation.navigationMap &&
                locationsFetchedThisSession.Length >= (int)currentLocation)
            {
                locationsFetchedThisSession[(int)currentLocation] = false;
            }

            // Drops the advanced tag list and active filter; the tags are fetched again because
            // AddAdvancedTutorialTag refills the list.
            _advancedTutorialTags.Clear();
            advancedScroller.tag = string.Empty;
            advancedTagsFlow.Clear();

            // The Chinese link buttons are shown only for the two Chinese culture codes checked
            // here; every other language shows the standard set.
            bool active = (thisLanguageManager.CurrentlyLoadedCulture.languageCode == "zh-CHS" ||
                thisLanguageManager.CurrentlyLoadedCulture.languageCode == "zh-HK");

            foreach (var button in linkWithButtonsChina)
            {
                button.SetActive(active);
            }

            foreach (var button1 in linkWithButtons)
            {
                button1.SetActive(!active);
            }

            // Returns early after moving the widgets, so the restore step below runs only when
            // switching away from Arabic.
            if (ArabicFixer.IsCurrentLanguageArabic)
            {
                whatGradeLabel.transform.localPosition = arabicWhatGradeLabelPosition;
                popupGrade.transform.localPosition = arabicPopupGradePosition;
                realNameWidgetsPositionsChanged = true;
                return;
            }

            // The flag makes the restore happen once, and only if the widgets were actually moved.
            if (realNameWidgetsPositionsChanged)
            {
                whatGradeLabel.transform.localPosition = originalLabelPosition;
                popupGrade.transform.localPosition = originalpopupPosition;
                realNameWidgetsPositionsChanged = false;
            }
        }

        /// <summary>
        /// Editor-only command from the component's context menu; the reply goes to
        /// HandleSocialEvents.
        /// </summary>
        [ContextMenu("Cache Path Challenges")]
        public void CachePathChallenges()
        {
            Debug.Log("Local: Cache Path Challenge");

            SocialManager.Instance.CachePathChallenges(cacheCurriculumPathId, HandleSocialEvents.Instance.gameObject);
        }

        /// <summary>
        /// Holds off world clicks for 0.2 seconds from now, stops the pending popup coroutine and
        /// hides both popups.
        /// </summary>
        public void ClosePopupTutorials()
        {
            DesktopInputManager.Instance.minTimeForWorldClick = Time.time + 0.2f;

            if (popupTutorialCoroutine != null)
            {
                StopCoroutine(popupTutorialCoroutine);
            }

            popupTutorialUnlockedAt.SetActive(false);
            popupTutorialGameZoneLocked.SetActive(false);
            trainingLabPromptWasUp = false;
        }

        /// <summary>
        /// Only clears HandleSocialEvents' waiting flag, which otherwise makes FillChallenges
        /// return without showing anything.
        /// </summary>
        public void SetOfflineChallengeData()
        {
            var isEnglish = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("en");

            HandleSocialEvents.Instance.isWaitingForChallenges = false;
        }

        /// <summary>
        /// Path ids below 9 count as present without a lookup; higher ids need at least one
        /// curriculum challenge in MakerAssets. A null list counts as none.
        /// </summary>
        public bool PathChallengesExist(int pathId)
        {
            if (pathId < 9)
            {
                return true;
            }

            List<Challenge> potentials = MakerAssets.Instance.GetChallenges((int)ChallengeLocation.curriculumChallenges, pathId);
            return potentials != null && potentials.Count > 0;
        }

        /// <summary>
        /// Opens the browser directly, bypassing ConfigureChallengeTab: hides the world, shows the
        /// root with the browser panel, and starts a search.
        /// </summary>
        public void OpenChallengeBrowser()
        {
            Debug.Log("Local: Open Challenge Browser");

            IsoWorld.Instance.ToggleVisibility(false);
            rootObject.SetActive(true);
            challengeMap.SetActive(false);

            ChallengeBrowser.Instance.spaceBackground.SetActive(true);
            ChallengeBrowser.Instance.createChallengePanel.SetActive(false);
            ChallengeBrowser.Instance.selectedChallengePanel.SetActive(false);
            ChallengeBrowser.Instance.browserPanel.SetActive(true);

            // With missions waiting, the search is narrowed to the teacher, hot and all scopes;
            // otherwise both calls run with their default arguments.
            if (SocialManager.Instance.waitingMissions.Count > 0)
            {
                ChallengeBrowser.Instance.ResetScopes("teacher", "hot", "all");
                ChallengeBrowser.Instance.missionScroller.Search("teacher", "hot", "all", 0);
            }
            else
            {
                ChallengeBrowser.Instance.ResetScopes();
                ChallengeBrowser.Instance.missionScroller.Search();
            }

            currentLocation = ChallengeLocation.challengeBrowser;

            // Done only on the first visit: the seen flag is sent to the server, stored in the
            // local user info, saved, and the introduction panel is shown.
            if (!ChallengeBrowser.Instance.seenUserChallenges)
            {
                SocialManager.Instance.AddUserCompletionByName("seen_custom_challenges", "",
                    HandleSocialEvents.Instance.gameObject);
                ChallengeBrowser.Instance.seenUserChallenges = true;
                SocialManager.Instance.localUserInfo.seenUserChallenges = true;
                SocialManager.Instance.localUserInfo.Save();
                ChallengeBrowser.Instance.newToUserChallengesPanel.SetActive(true);
            }
        }

        /// <summary>
        /// Stores the id as selectedChallengeId and then leaves the editor or jumps to the
        /// challenge tab at selectedCustomChallenge; in the editor case only the editor is left
        /// here.
        /// </summary>
        public void OpenChallengeById(int challengeId)
        {
            var ChallengeManager = Instance;
            ChallengeManager.selectedChallengeId = challengeId;
            if (ShapeExplorer.Instance.rootObject.activeInHierarchy)
            {
                ShapeExplorer.Instance.Close();
            }

            if (ShapeManager.Instance.isEditorEnabled)
            {
                DesignManager.Instance.LeaveEditor(true, false, false, false);
            }
            else
            {
                HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.challengeTab);
                HomeMenu.Instance.ChallengeTabSelectedAtLocation(ChallengeLocation.selectedCustomChallenge);
                IsoWorld.Instance.ToggleVisibility(false);
                NotificationsManager.Instance.CloseNotification();
            }
        }
        
        [UsedImplicitly]
        public void ViewPrivacyPolicy()
        {
            CyneRa.Common.ExternalLink.ExternalLink.OpenPrivacyPolicyLink();
        }

        /// <summary>
        /// Sends the user to the choice room when onboarding is active and past TrainingLabIntro,
        /// or when onboarding is over and the user level is at least 3; otherwise straight to the
        /// basic challenge map.
        /// </summary>
        public void EnterTutorialChallenges()
        {
            Debug.Log("Local: Enter Tutorial Challenges");

            AnalyticsManager.Instance.LogEvent("Challenge:World:EnterTutorial");
            TODOList.Instance.DidTask(TODOList.Objective.EnterTrainingLab);

            if (Onboarding.Instance.onboardingActive && Onboarding.Instance.phase > Onboarding.Phase.TrainingLabIntro || !Onboarding.Instance.onboardingActive && UserSettings.Instance.userLevel >= 3)
            {
                OpenChallengeChoice();
            }
            else
            {
                EnterChallengeMap(ChallengeLocation.firstChallenges);
            }
        }

        /// <summary>
        /// The previous location is handed to ConfigureChallengeTab so the choice room plays the
        /// closing animation on the door of the room just left; navigationMap means the user came
        /// from the world.
        /// </summary>
        public void OpenChallengeChoice(ChallengeLocation previous = ChallengeLocation.navigationMap)
        {
            Debug.Log("Local: Open Challenge Choice");

            currentLocation = ChallengeLocation.choice;
            
            ConfigureChallengeTab(false, false, false, previous);
        }

        /// <summary>
        /// Goes to the path chooser, not to the curriculum map; the map is reached from there.
        /// </summary>
        public void EnterCurriculumChallenges()
        {
            AnalyticsManager.Instance.LogEvent("Challenge:World:EnterCurriculum");

            currentLocation = ChallengeLocation.chooseYourPath;

            ConfigureChallengeTab();
        }

        public void EnterDailyChallenges()
        {
            Debug.Log("Local: Enter Daily Challenges");

            AnalyticsManager.Instance.LogEvent("Challenge:World:EnterDaily");
            EnterChallengeMap(ChallengeLocation.dailyChallenges);
        }

        /// <summary>
        /// Common entry for the map locations: set currentLocation, then rebuild the screen from
        /// it.
        /// </summary>
        public void EnterChallengeMap(ChallengeLocation challengeLocation)
        {
            Debug.Log("Local: Enter Challenge Map");

            currentLocation = challengeLocation;

            ConfigureChallengeTab();
        }

        /// <summary>
        /// Returns to the world map. Challenges are cleared, so ConfigureChallengeTab's
        /// navigationMap branch starts from an empty list.
        /// </summary>
        public void ExitChallengeMap()
        {
            AnalyticsManager.Instance.LogScreen("world");

            currentLocation = ChallengeLocation.navigationMap;
            ClearChallenges();

            ConfigureChallengeTab();

            // After UnlockWorld, the new-rooms prompt appears one second later unless onboarding
            // is running; HideNewRoomPrompt cancels it if the user acts first.
            if (skipChoiceScreen && !Onboarding.Instance.onboardingActive)
            {
                Invoke("ShowNewRoomsPrompt", 1f);
            }

            skipChoiceScreen = false;
            // Holds off world clicks for 0.2 seconds after leaving the map.
            DesktopInputManager.Instance.minTimeForWorldClick = Time.time + 0.2f;
        }

        public void ShowNewRoomsPrompt()
        {
            newRoomsPrompt.SetActive(true);
        }

        /// <summary>
        /// Walks the hero to the curriculum building door, or shows an offline popup when that
        /// building cannot be used.
        /// </summary>
        public void WalkToChallengeCentral()
        {
            HideNewRoomPrompt();
            MECharacterManager.Instance.DisengageAll();

            // The popup is shown when offline and the user is neither a school user nor in a UAE
            // region, or when offline and no local path challenges exist for the user's
            // curriculum; otherwise the hero walks to the door.
            if (!SocialManager.Instance.m_bIsConnectedToInternet && !UserSettings.Instance.IsSchoolUser && SocialManager.Instance.activeRegion != EnuRegion.UAE && SocialManager.Instance.activeRegion != EnuRegion.UAEStaging || !SocialManager.Instance.m_bIsConnectedToInternet && !PathChallengesExist(SocialManager.Instance.curriculum))
            {
                string offlineMessage = LanguageManager.Instance.GetTextValue("PopupContentOfflineLocation");
                // The <arg> placeholder of the offline message is replaced with the localised
                // curriculum location name.
                offlineMessage = offlineMessage.Replace("<arg>", LanguageManager.Instance.GetTextValue("WorldLocationCurriculum"));
                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("TitleOhNo"),
                    offlineMessage,
                    LanguageManager.Instance.GetTextValue("ButtonOk"));
            }
            else
            {
                ClosePopupTutorials();
                // The hero walks to the entrance and the trigger enters the building when the hero
                // arrives.
                IsoWorld.Instance.MoveHeroToLocation(challengeCentralDoorEnterTrigger.entranceTransform.position);
                challengeCentralDoorEnterTrigger.EnterWhenHeroArrives();
            }
        }

        /// <summary>
        /// Cancels the delayed call queued by ExitChallengeMap as well as hiding the prompt, so it
        /// cannot reappear.
        /// </summary>
        public void HideNewRoomPrompt()
        {
            CancelInvoke("ShowNewRoomsPrompt");
            newRoomsPrompt.SetActive(false);
        }

        /// <summary>
        /// Once the first-challenges location was fetched this session, counts local tutorials
        /// whose status is exactly "complete"; before that, returns the stored tutorialsComplete
        /// value.
        /// </summary>
        public int GetNumTutorialsCompleted()
        {
            if (locationsFetchedThisSession[(int)ChallengeLocation.firstChallenges])
            {
                List<Challenge> challenges = MakerAssets.Instance.GetChallenges((int)ChallengeLocation.firstChallenges, SocialManager.Instance.curriculum);

                int completeCount = 0;
                for (int i = 0; i < challenges.Count; i++)
                {
                    if (challenges[i].Status == "complete")
                    {
                        completeCount++;
                    }
                }

                return completeCount;
            }

            return tutorialsComplete;
        }

        /// <summary>
        /// Enables or greys out one world building, using the door type's int as an index into
        /// IsoWorld's arrays; missing entries are skipped.
        /// </summary>
        public void SetBuildingEnabled(DoorType doorType, bool enabled)
        {
            if (IsoWorld.Instance.buildingComponentsToDisable[(int)doorType])
            {
                IsoWorld.Instance.buildingComponentsToDisable[(int)doorType].SetActive(enabled);
            }

            GameObject building = IsoWorld.Instance.buildings[(int)doorType];

            if (building)
            {
                Transform arrow = building.transform.Find("arrow");
                if (arrow)
                {
                    arrow.gameObject.SetActive(enabled);
                }

                foreach (MeshRenderer mr in building.GetComponentsInChildren<MeshRenderer>())
                {
                    foreach (Material mat in mr.materials)
                    {
                        // The greyscale shader value is 0 when enabled and 1 when disabled, for
                        // every material on every renderer under the building.
                        mat.SetFloat("_Greyscale", enabled ? 0 : 1);
                    }
                }

                // Disable animation
                Animator animator = building.GetComponent<Animator>();
                // Stopping the animator freezes the building while it is disabled.
                if (animator)
                {
                    animator.enabled = enabled;
                }
            }
        }

        /// <summary>
        /// Keeps the tag list free of duplicates; tags stay in the order first added.
        /// </summary>
        public void AddAdvancedTutorialTag(string text)
        {
            if (!_advancedTutorialTags.Contains(text))
            {
                _advancedTutorialTags.Add(text);
            }
        }

        /// <summary>
        /// Hides the loading indicator shown while tags were being fetched, then lays the tags out.
        /// </summary>
        public void ShowAdvancedTutorialTags()
        {
            if (advancedChallengeTagLoading.activeSelf)
            {
                advancedChallengeTagLoading.SetActive(false);
            }

            advancedTagsFlow.PopulateWithTags(_advancedTutorialTags);
        }

        /// <summary>
        /// Toggles the expanded tag overlay: a second press collapses it through HideMoreTags.
        /// </summary>
        public void MorePressed()
        {
            if (advancedTagsOverlayPanel.activeSelf)
            {
                HideMoreTags();
                return;
            }

            advancedTagsFlow.moreButton.SetState("close");
            // Up to 10 rows are laid out while expanded; HideMoreTags goes back to one row.
            advancedTagsFlow.maxRowCount = 10;
            advancedTagsFlow.PopulateWithTags(_advancedTutorialTags);
            // The overlay height is the row count times the row height, each truncated to int
            // first; 3 rows of height 42.5 give 3 × 42 = 126.
            advancedTagsMoreOverlay.height = (int)advancedTagsFlow.currentRowCount * (int)advancedTagsFlow.rowHeight;
            advancedTagsFlow.popupPanel.SetActive(true);
            advancedTagsOverlayPanel.SetActive(true);
            UpdateTagStates();
        }

        /// <summary>
        /// Collapses the overlay only when it is open, re-laying the tags in one row with the
        /// active filter tag passed along.
        /// </summary>
        public void HideMoreTags()
        {
            if (advancedTagsOverlayPanel.activeSelf)
            {
                advancedTagsFlow.moreButton.SetState("more");
                advancedTagsFlow.maxRowCount = 1;
                advancedTagsFlow.PopulateWithTags(_advancedTutorialTags, advancedScroller.tag);
                advancedTagsOverlayPanel.SetActive(false);
                advancedTagsFlow.popupPanel.SetActive(false);
                UpdateTagStates();
            }
        }

        /// <summary>
        /// Toggles the filter: pressing the active tag, or passing null, clears it to an empty
        /// string; any other tag becomes the filter. The scroller then searches again.
        /// </summary>
        public void SearchAdvancedTutorialsByTag(TagButton tagButton)
        {
            if (tagButton == null || tagButton.tag == advancedScroller.tag)
            {
                advancedScroller.tag = string.Empty;
            }
            else
            {
                advancedScroller.tag = tagButton.tag;
            }

            HideMoreTags();
            UpdateTagStates();

            advancedScroller.Search();
        }

        /// <summary>
        /// Each button gets whether it is the active tag and whether no tag is active, so all
        /// buttons can show as available when there is no filter.
        /// </summary>
        void UpdateTagStates()
        {
            foreach (TagButton tagButton in advancedTagsFlow.tagList)
            {
                tagButton.SetState(tagButton.tag == advancedScroller.tag, advancedScroller.tag == string.Empty);
            }
        }

        /// <summary>
        /// Shows the panels for currentLocation and hides the rest. noSearch skips the browser
        /// search or the curriculum server fetch, challengesFilled skips FillChallenges because the
        /// caller already ran it, and previous chooses the door animation in the choice room.
        /// </summary>
        public void ConfigureChallengeTab(bool noSearch = false, bool fromRocketDesign = false, bool challengesFilled = false, ChallengeLocation previous = ChallengeLocation.navigationMap)
        {
            ChallengeBrowser.Instance.createChallengePanel.SetActive(false);
            ChallengeBrowser.Instance.shareChallengePanel.SetActive(false);
            GameMaker.Instance.gameBrowserPanel.SetActive(false);

            // Game locations fall back to the world map when the game zone is unavailable, before
            // any branch below reads currentLocation.
            if (!SocialManager.Instance.gameZoneAvailableForUser)
            {
                if (currentLocation == ChallengeLocation.gameBrowser || currentLocation == ChallengeLocation.gameSelectedGame)
                {
                    currentLocation = ChallengeLocation.navigationMap;
                }
            }

            // Only the first-challenges map keeps the gesture camera; every other location turns
            // it off.
            if (currentLocation != ChallengeLocation.firstChallenges)
            {
                // Think this is to disable the gestures for editing the world
                gestureCamera.enabled = false;
            }

            if (currentLocation == ChallengeLocation.navigationMap && ReferenceManagerSplash.Instance.editorHero.anim != null)
            {
                ReferenceManagerSplash.Instance.editorHero.SetIn3D(true);
            }

            // The daily-challenge camera focus is dropped unless the user is going to the daily
            // map or the world.
            if (IsoWorld.Instance.lookingAtDailyChallenge && (currentLocation != ChallengeLocation.dailyChallenges && currentLocation != ChallengeLocation.navigationMap))
            {
                IsoWorld.Instance.ResetLookingAtDailyChallenge();
            }

            // Browser locations hide the world and every room panel, show the space background,
            // and then show either the browser list or the selected challenge.
            if (currentLocation == ChallengeLocation.challengeBrowser || currentLocation == ChallengeLocation.selectedCustomChallenge)
            {
                IsoWorld.Instance.ToggleVisibility(false);
                rootObject.SetActive(true);
                challengeMap.SetActive(false);
                choosePathPanel.SetActive(false);
                choicePanel.SetActive(false);
                videoPanel.SetActive(false);
                advancedPanel.SetActive(false);
                advancedTagsFlow.gameObject.SetActive(false);

                ChallengeBrowser.Instance.spaceBackground.SetActive(true);
                ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);

                if (currentLocation == ChallengeLocation.challengeBrowser)
                {
                    ChallengeBrowser.Instance.browserPanel.SetActive(true);
                    ChallengeBrowser.Instance.missionScroller.searchInput.value = string.Empty;
                    // The search box is always emptied, but the search itself runs only without
                    // noSearch.
                    if (!noSearch)
                    {
                        ChallengeBrowser.Instance.missionScroller.Search();
                    }
                }
                else
                {
                    ChallengeBrowser.Instance.browserPanel.SetActive(false);
                    ChallengeBrowser.Instance.selectedChallengePanel.SetActive(true);
                    ChallengeBrowser.Instance.GetChallengeIfWaiting();
                }
            }
            else if (currentLocation == ChallengeLocation.gameBrowser || currentLocation == ChallengeLocation.gameSelectedGame)
            {
                challengeMap.SetActive(false);
                choicePanel.SetActive(false);
                videoPanel.SetActive(false);
                choosePathPanel.SetActive(false);
                advancedPanel.SetActive(false);
                advancedTagsFlow.gameObject.SetActive(false);

                ChallengeBrowser.Instance.spaceBackground.SetActive(false);
                ChallengeBrowser.Instance.selectedChallengePanel.SetActive(false);

                foreach (BrowserItemClick bic in GameBrowser.Instance.templateItems)
                {
                    bic.Clear();
                }

                GameBrowser.Instance.templatePanel.SetActive(false);
                GameBrowser.Instance.titleScreenPanel.SetActive(false);

                if (currentLocation == ChallengeLocation.gameBrowser)
                {
                    GameMaker.Instance.OpenGameBrowser(GameMaker.Instance.games[0]);
                }
                else
                {
                    GameMaker.Instance.OpenGameBrowser(GameMaker.Instance.games[0]);
                    currentLocation = ChallengeLocation.gameSelectedGame;
                    GameBrowser.Instance.browserPanel.SetActive(false);
                    GameBrowser.Instance.selectedGamePanel.SetActive(true);
                    GameMaker.Instance.gameBrowserPanel.SetActive(true);
                    GameBrowser.Instance.GetGameIfWaiting();
                }
            }
            else if (currentLocation == ChallengeLocation.navigationMap)
            {
                Debug.Log("Local: Challenge Nav Map");

                ChallengeBrowser.Instance.spaceBackground.SetActive(false);
                currentLoadedChallenges = currentLocation;
                challengeMap.SetActive(false);
                choicePanel.SetActive(false);
                videoPanel.SetActive(false);
                choosePathPanel.SetActive(false);
                advancedPanel.SetActive(false);
                advancedTagsFlow.gameObject.SetActive(false);
                ChallengeBrowser.Instance.browserPanel.SetActive(false);
                ChallengeBrowser.Instance.selectedChallengePanel.SetActive(false);

                // When the planet world is being loaded, only its root is turned on and the iso
                // world steps below are skipped.
                if (PlanetManager.Instance != null && PlanetManager.Instance.loadMEWorld)
                {
                    PlanetManager.Instance.planetRoot.SetActive(true);
                }
                else
                {
                    // During the OpenWorldIntro onboarding phase the hero is left hidden; at every
                    // other time it is shown in 3D.
                    if (!Onboarding.Instance.onboardingActive || Onboarding.Instance.phase != Onboarding.Phase.OpenWorldIntro)
                    {
                        ReferenceManagerSplash.Instance.editorHero.SetIn3D(true);
                        ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);
                    }
                    
                    IsoWorld.Instance.ToggleVisibility(true);

                    bool skippedTransformation = false;
                    // Returning from the game zone zooms the camera from the size the game left it
                    // at back to the map's default target.
                    if (IsoWorld.Instance.heroLocation == DoorType.game)
                    {
                        // Zooming from world to game zone...
                        MasterAudio.PlaySoundAndForget("Woosh", 1f, null, 0f, "Woosh5");

                        CameraFader.Instance.ZoomCamera(IsoWorld.Instance.isoWorldCamera, IsoWorld.Instance.currentMapDefaultCameraTarget, 1.85f, 110f, 440f);
                    }
                    else if (!IsoWorld.Instance.lookingAtDailyChallenge)
                    {
                        // Onboarding active and past OpenWorldIntro: past Unlocked gives the
                        // default map target, from CurriculumIntro on gives the curriculum
                        // building, and earlier gives the training lab. Onboarding inactive, or
                        // not yet past OpenWorldIntro, gives the unlocked-world target.
                        Transform targetTransform = Onboarding.Instance.onboardingActive && Onboarding.Instance.phase > Onboarding.Phase.OpenWorldIntro ? Onboarding.Instance.phase > Onboarding.Phase.Unlocked ? IsoWorld.Instance.currentMapDefaultCameraTarget : Onboarding.Instance.phase >= Onboarding.Phase.CurriculumIntro ? IsoWorld.Instance.challengeCentralCameraTarget : IsoWorld.Instance.trainingLabCameraTarget : IsoWorld.Instance.worldUnlockedCameraTarget;

                        // TMP to get to training lab on unlock world
                        if (Onboarding.Instance.phase == Onboarding.Phase.UnlockWorldIntro && !UserSettings.Instance.IsSchoolUser)
                        {
                            targetTransform = IsoWorld.Instance.trainingLabCameraTarget;
                        }

                        // Users who have been to the world before get an animated zoom; a first
                        // visit snaps the camera in place.
                        if (Onboarding.Instance.userHasBeenToWorld)
                        {
                            MasterAudio.PlaySoundAndForget("Woosh", 1f, null, 0f, "Woosh5");
                            CameraFader.Instance.ZoomCamera(IsoWorld.Instance.isoWorldCamera, targetTransform, 1.85f, IsoWorld.Instance.isoWorldCamera.orthographicSize, IsoWorld.Instance.IsoCameraSize);
                        }
                        else
                        {
                            // Parenting the camera target to the chosen transform, zeroing its
                            // local position and restoring the old parent moves it onto that
                            // transform's world position, because assigning Transform.parent keeps
                            // the world position.
                            Transform heroLocTransParent = IsoWorld.Instance.cameraTarget.transform.parent;
                            IsoWorld.Instance.cameraTarget.transform.parent = targetTransform;
                            IsoWorld.Instance.cameraTarget.transform.localPosition = Vector3.zero;
                            IsoWorld.Instance.cameraTarget.transform.parent = heroLocTransParent;
                            IsoWorld.Instance.isoWorldCamera.orthographicSize = Onboarding.Instance.phase == Onboarding.Phase.OpenWorldIntro ? IsoWorld.Instance.worldUnlockedIsoCameraSize : IsoWorld.Instance.IsoCameraSize;

                            // Onboarding phases that begin with the world view are started here,
                            // once the camera is set.
                            if (Onboarding.Instance.phase == Onboarding.Phase.CurriculumIntro ||
                                Onboarding.Instance.phase == Onboarding.Phase.UnlockWorldIntro)
                            {
                                Onboarding.Instance.StartPhase();
                            }
                        }

                        // Set only after the camera was placed, so the first visit took the
                        // snapping branch above.
                        Onboarding.Instance.userHasBeenToWorld = true;
                    }

                    UpdateBuildingEnabledStates();

                    // The first time an online user without the unlocked world arrives, the hero
                    // is placed at the user-challenges exit; every other arrival places the hero
                    // at the exit of the building it last entered.
                    if (SocialManager.Instance.worldAvailableForUser == false && firstTimeToWorld && SocialManager.Instance.m_bIsConnectedToInternet == true)
                    {
                        firstTimeToWorld = false;
                        if (!skippedTransformation)
                        {
                            IsoWorld.Instance.ManualHeroPlacement(IsoWorld.Instance.heroExitRoomTransforms[(int)DoorType.userChallenges]);
                        }
                    }
                    else if (!skippedTransformation)
                    {
                        IsoWorld.Instance.ManualHeroPlacement(IsoWorld.Instance.heroExitRoomTransforms[(int)IsoWorld.Instance.heroLocation]);
                    }
                }

            }
            else if (currentLocation == ChallengeLocation.choice)
            {
                if (!rootObject.activeSelf)
                {
                    rootObject.SetActive(true);
                }
                
                challengeMap.SetActive(false);
                videoPanel.SetActive(false);
                choosePathPanel.SetActive(false);
                advancedPanel.SetActive(false);
                advancedTagsFlow.gameObject.SetActive(false);

                ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);
                
                // Coming from the world, the doors are idle and the camera snaps to its saved
                // pose.
                if (previous == ChallengeLocation.navigationMap)
                {
                    foreach (var door in choiceDoors)
                    {
                        door.anim.Play("idle");
                    }
                
                    choiceCamera.transform.position = _choiceCamPos;
                    choiceCamera.transform.rotation = _choiceCamRot;
                    choiceCamera.fieldOfView = _choiceFov;
                    
                    choicePanel.SetActive(true);
                }
                else
                {
                    // Door index for the room left: the video room gives 0, advanced challenges
                    // gives 2, and any other room gives 1.
                    int openDoorIdx = previous == ChallengeLocation.videoRoom ? 0 : previous == ChallengeLocation.advancedChallenges ? 2 : 1;
                    for (int i = 0; i < choiceDoors.Length; i++)
                    {
                        string anim = i == openDoorIdx ? "open" : "idle";
                        // Playing at normalised time 1 shows the open or idle pose at once, so the
                        // left room's door appears open before its close animation plays.
                        choiceDoors[i].anim.Play(anim, 0, 1);
                    }
                    
                    choicePanel.SetActive(true);
                
                    // The camera tweens back to the saved pose over half a second while that door
                    // closes.
                    choiceCamera.transform.DOMove(_choiceCamPos, 0.5f);
                    choiceCamera.transform.DORotateQuaternion(_choiceCamRot, 0.5f);
                    choiceCamera.DOFieldOfView(_choiceFov, 0.5f);
                
                    choiceDoors[openDoorIdx].anim.Play("close");
                }
                
                MECharacterManager.Instance.SetCharacterParent(
                    MECharacterManager.Instance.trainingLabCharacter, choiceCharacterParent);

                // The poster texture is requested only until the loader reports it as set.
                if (!choicePosterTextureLoader.set)
                {
                    choicePosterTextureLoader.LoadImage("world/training_lab_poster.png", "training_lab", "training_lab_poster");
                }
                
                IsoWorld.Instance.ToggleVisibility(false);
            }
            else if (currentLocation == ChallengeLocation.videoRoom)
            {
                ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);
                GoToVideoRoom();
            }
            else if (currentLocation == ChallengeLocation.advancedChallenges)
            {
                choicePanel.SetActive(false);
                choosePathPanel.SetActive(false);
                advancedPanel.SetActive(true);
                advancedTagsFlow.gameObject.SetActive(true);

                IsoWorld.Instance.ToggleVisibility(false);
                rootObject.SetActive(true);
                ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);


                MECharacterManager.Instance.SetCharacterParent(
                    MECharacterManager.Instance.trainingLabCharacter, advancedCharacterParent);

                advancedTutorialSpeechBubble.SaySomething("EnterAdvancedTutorials");

                // Tags are requested once per session and never while a request is in flight; the
                // loading indicator stays up until ShowAdvancedTutorialTags hides it.
                if (!locationsFetchedThisSession[(int)currentLocation] && !fetchingTagInfo)
                {
                    SocialManager.Instance.GetAdvancedChallengeTags(HandleSocialEvents.Instance.gameObject);
                    advancedChallengeTagLoading.SetActive(true);
                    fetchingTagInfo = true;
                }
                
                advancedScroller.Search();
            }
            else if (currentLocation == ChallengeLocation.chooseYourPath)
            {
                ChallengeBrowser.Instance.spaceBackground.SetActive(false);
                ChallengeBrowser.Instance.browserPanel.SetActive(false);
                ChallengeBrowser.Instance.selectedChallengePanel.SetActive(false);

                challengeMap.SetActive(false);
                choicePanel.SetActive(false);
                videoPanel.SetActive(false);
                choosePathPanel.SetActive(false);

                IsoWorld.Instance.ToggleVisibility(false);
                choosePathPanel.SetActive(true);
                rootObject.SetActive(true);
                ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);

                MECharacterManager.Instance.SetCharacterParent(
                    MECharacterManager.Instance.trainingLabCharacter, challengePathCharacterParent);

                challengePathSpeechBubble.SaySomething("EnterChoosePath");

                challengePathScroller.Search();
            }
            else
            {
                if (!rootObject.activeSelf)
                {
                    rootObject.SetActive(true);
                }

                ChallengeBrowser.Instance.spaceBackground.SetActive(false);
                ChallengeBrowser.Instance.browserPanel.SetActive(false);
                ChallengeBrowser.Instance.selectedChallengePanel.SetActive(false);
                choicePanel.SetActive(false);
                videoPanel.SetActive(false);
                choosePathPanel.SetActive(false);

                scrollView.gameObject.SetActive(true);

                bool fillChallenges = false;

                // Challenges are reloaded only when the map's location changed since the last
                // load.
                if (currentLocation != currentLoadedChallenges)
                {
                    ClearChallenges();

                    // Online curriculum challenges come from the server; no local challenges are
                    // added in this branch, and with noSearch not even the request is sent.
                    if (currentLocation == ChallengeLocation.curriculumChallenges && SocialManager.Instance.m_bIsConnectedToInternet)
                    {
                        if (!noSearch)
                        {
                            path.loadingIcon.SetActive(true);
                            SocialManager.Instance.GetPathChallenges(selectedCourseId, HandleSocialEvents.Instance.gameObject);
                        }
                    }
                    else
                    {
                        // For the UAE regions the curriculum is set to a fixed value before the
                        // local challenges are looked up.
                        if (SocialManager.Instance.activeRegion == EnuRegion.UAE || SocialManager.Instance.activeRegion == EnuRegion.UAEStaging)
                        {
                            SocialManager.Instance.curriculum = 5;
                        }

                        // Local challenges for this location and curriculum are shown right away,
                        // before any server data arrives.
                        List<Challenge> localChallenges = MakerAssets.Instance.GetChallenges((int)currentLocation, SocialManager.Instance.curriculum);

                        // User progress for the location is requested once per session while
                        // online, and not again while a request is pending.
                        if (SocialManager.Instance.m_bIsConnectedToInternet && !locationsFetchedThisSession[(int)currentLocation] && !fetchingChallengeInfo)
                        {
                            SocialManager.Instance.GetUserChallengeInfo(currentLocation, HandleSocialEvents.Instance.gameObject);
                            fetchingChallengeInfo = true;
                        }

                        foreach (Challenge challenge in localChallenges)
                        {
                            AddChallenge(challenge.idx, challenge);
                        }

                        // Recorded as loaded so the next call with the same location skips the
                        // reload.
                        currentLoadedChallenges = currentLocation;

                        // When the caller already filled the cards, FillChallenges is not run a
                        // second time; its result tells whether the path is finished.
                        if (!challengesFilled)
                        {
                            fillChallenges = FillChallenges(-1, "", -1, fetchingChallengeInfo);
                        }
                    }
                }

                // Each map location sets its own background gradient and, except curriculum, its
                // header text.
                if (currentLocation == ChallengeLocation.firstChallenges)
                {
                    headerLabel.text = LanguageManager.Instance.GetTextValue("WorldLocationTraining");
                    backgroundSprite.gradientTop = new Color(129f / 255f, 199f / 255f, 197f / 255f);
                    backgroundSprite.gradientBottom = new Color(16f / 255f, 174f / 255f, 168f / 255f);
                }
                else if (currentLocation == ChallengeLocation.advancedChallenges)
                {
                    headerLabel.text = "Advanced tutorials";
                    backgroundSprite.gradientTop = new Color(219f / 255f, 151f / 255f, 224f / 255f);
                    backgroundSprite.gradientBottom = new Color(158f / 255f, 88f / 255f, 162f / 255f);
                }
                else if (currentLocation == ChallengeLocation.curriculumChallenges)
                {
                    backgroundSprite.gradientTop = new Color(255f / 255f, 220f / 255f, 146f / 255f);
                    backgroundSprite.gradientBottom = new Color(255f / 255f, 200f / 255f, 84f / 255f);
                }
                else if (currentLocation == ChallengeLocation.dailyChallenges)
                {
                    headerLabel.text = LanguageManager.Instance.GetTextValue("WorldLocationDaily");
                    backgroundSprite.gradientTop = new Color(216f / 255f, 189f / 255f, 218f / 255f);
                    backgroundSprite.gradientBottom = new Color(158f / 255f, 88f / 255f, 162f / 255f);
                }


                ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);
                challengeMap.SetActive(true);
                IsoWorld.Instance.ToggleVisibility(false);

                // Confetti plays when FillChallenges reported the path as finished.
                if (fillChallenges)
                {
                    confetti.Play();
                }
            }

            // The dashboard button is hidden whenever the challenge map ends up active.
            if (challengeMap.activeInHierarchy)
            {
                UserSettings.Instance.dashboardButton.SetActive(false);
            }
        }

        /// <summary>
        /// Sets each building's enabled look. Daily is enabled when onboarding allows it or when
        /// offline. Curriculum is enabled online when onboarding allows it, or offline for school
        /// users with local path challenges, or offline in a UAE region. The other buildings need
        /// to be online as well as their own condition.
        /// </summary>
        public void UpdateBuildingEnabledStates()
        {
            SetBuildingEnabled(DoorType.daily, Onboarding.Instance.IsBuildingEnabled(DoorType.daily) || !SocialManager.Instance.m_bIsConnectedToInternet);
            SetBuildingEnabled(DoorType.curriculum, Onboarding.Instance.IsBuildingEnabled(DoorType.curriculum) && SocialManager.Instance.m_bIsConnectedToInternet || (!SocialManager.Instance.m_bIsConnectedToInternet && UserSettings.Instance.IsSchoolUser && PathChallengesExist(SocialManager.Instance.curriculum)) || (!SocialManager.Instance.m_bIsConnectedToInternet && (SocialManager.Instance.activeRegion == EnuRegion.UAE || SocialManager.Instance.activeRegion == EnuRegion.UAEStaging)));
            SetBuildingEnabled(DoorType.home, SocialManager.Instance.worldAvailableForUser && SocialManager.Instance.m_bIsConnectedToInternet);
            SetBuildingEnabled(DoorType.stadium, Onboarding.Instance.IsBuildingEnabled(DoorType.stadium) && SocialManager.Instance.m_bIsConnectedToInternet);
            SetBuildingEnabled(DoorType.userChallenges, Onboarding.Instance.IsBuildingEnabled(DoorType.userChallenges) && SocialManager.Instance.m_bIsConnectedToInternet);
            SetBuildingEnabled(DoorType.game, SocialManager.Instance.gameZoneAvailableForUser && SocialManager.Instance.m_bIsConnectedToInternet && Onboarding.Instance.IsBuildingEnabled(DoorType.game));
        }

        /// <summary>
        /// Shows the video room from the choice room: sets the location, moves the character and
        /// searches the video list.
        /// </summary>
        public void GoToVideoRoom()
        {
            choicePanel.SetActive(false);
            
            currentLocation = ChallengeLocation.videoRoom;
            videoPanel.SetActive(true);
            MECharacterManager.Instance.SetCharacterParent(
                MECharacterManager.Instance.trainingLabCharacter, videoCharacterParent);
            videoRoomSpeechBubble.SaySomething("EnterVideoRoom");
            videoScroller.Search();
        }
        
        public void GoToBasicChallenges()
        {
            EnterChallengeMap(ChallengeLocation.firstChallenges);
        }
        
        public void GoToAdvancedChallenges()
        {
            EnterChallengeMap(ChallengeLocation.advancedChallenges);
        }

        /// <summary>
        /// Development key C caches 500 user challenges for hackLocation, only while
        /// enableDevChallengeCaching is on.
        /// </summary>
        void Update()
        {
            if (enableDevChallengeCaching && Input.GetKeyDown(KeyCode.C))
            {
                SocialManager.Instance.GetUserChallenges(500, hackLocation, HandleSocialEvents.Instance.gameObject);
            }

            // Puts the grade label back each frame, for Arabic or the original layout, whenever
            // something else has moved it.
            if (ArabicFixer.IsCurrentLanguageArabic)
            {
                if (whatGradeLabel.transform.localPosition != arabicWhatGradeLabelPosition)
                {
                    whatGradeLabel.transform.localPosition = arabicWhatGradeLabelPosition;
                }
            }
            else
            {
                if (whatGradeLabel.transform.localPosition != originalLabelPosition)
                {
                    whatGradeLabel.transform.localPosition = originalLabelPosition;
                }
            }
        }

        /// <summary>
        /// Linear search of every loaded challenge's user records for one matching user id,
        /// challenge id and design UID together; null when there is none.
        /// </summary>
        public UserChallenge GetUserChallengeFromChallenges(int userId, int challengeId, string designUid)
        {
            foreach (Challenge challenge in challenges)
            {
                if (challenge.userChallenges.Count > 0)
                {
                    foreach (UserChallenge uc in challenge.userChallenges)
                    {
                        if (uc.userId == userId && uc.challengeId == challengeId && uc.designUID == designUid)
                        {
                            return uc;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Hides the get-started button and opens the Tools tab of the design view.
        /// </summary>
        public void GetStartedButtonPressed()
        {
            challengeGetStartedButton.SetActive(false);
            DesignManager.Instance.SetVisibleTab(DesignManager.TabType.Tools);
        }
        
        /// <summary>
        /// True for challenge type 1 when the linked status is "complete", "pass" or "fail".
        /// </summary>
        public bool IsMarkedChallenge(DesignInfo design)
        {
            return (design.challengeType == 1 && (design.linkedStatus == "complete" || design.linkedStatus == "pass" || design.linkedStatus == "fail"));
        }
        
        /// <summary>
        /// True only for challenge type 15.
        /// </summary>
        public bool IsPathChallenge(DesignInfo design)
        {
            return (design.challengeType == 15);
        }

        public void BackFromChallengeGallery()
        {
            HomeMenu.Instance.OpenTab(HomeMenu.Instance.challengeTab);
        }

        /// <summary>
        /// Shows the training-lab hand after 5 seconds through Invoke by method name.
        /// </summary>
        public void ShowTrainingLabPromptHandAfterDelay()
        {
            Invoke("ShowTrainingLabPromptHand", 5f);
        }

        public void ShowTrainingLabPromptHand()
        {
            IsoWorld.Instance.trainingLabPromptHand.gameObject.SetActive(true);
        }

        /// <summary>
        /// Waits 5 seconds, then waits as long as the checkpoint and the unlocked popup are both
        /// open, and makes the training-lab character wave if the world is visible and the
        /// character has spawned.
        /// </summary>
        public IEnumerator ShowPopupTutorialSoon()
        {
            yield return new WaitForSeconds(5f);

            while (checkpointRoot.activeSelf && popupTutorialUnlockedAt.activeSelf)
            {
                yield return null;
            }

            if (IsoWorld.Instance.isoWorldRoot.activeSelf && MECharacterManager.Instance.trainingLabCharacter.HasSpawned)
            {
                MECharacterManager.Instance.trainingLabCharacter.PlayAnimation("Wave");
            }
        }

        /// <summary>
        /// Opens the challenge screen from other tabs: returns at once while a login or logout is
        /// in progress, hides the profile and free-design panels, switches from the home cameras to
        /// this root's camera, and then configures the location.
        /// </summary>
        public void ShowChallengeScreen(bool noSearch = false, int challengeId = -1)
        {
            if (SocialManager.Instance.m_bLoggingInOutInProgress)
            {
                return;
            }

            // Hide user settings panel
            if (UserSettings.Instance.profileMasterPanel.activeSelf)
            {
                UserSettings.Instance.HideMasterPanel(false, false);
            }
            
            // Hide free design panel
            if (ReferenceManagerStart.Instance.freeDesignPanel.activeSelf)
            {
                ReferenceManagerStart.Instance.freeDesignPanel.SetActive(false);
            }
            
            DesignManager.Instance.CloseMultiClassPopup();

            AnalyticsManager.Instance.LogScreen("challengeMap");
            ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = HomeScreenBackgroundColour.TealTop;
            ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = HomeScreenBackgroundColour.TealBottom;

            var uiBarCamera = ReferenceManagerStart.Instance.uiBarsHomeScreenCamera;
            uiBarCamera.enabled = false;
            uiBarCamera.GetComponent<UICamera>().enabled = false;
            uiBarCamera.gameObject.SetActive(false);

            var uiHomeCamera = ReferenceManagerStart.Instance.homePageCamera;
            uiHomeCamera.enabled = false;
            uiHomeCamera.GetComponent<UICamera>().enabled = false;
            uiHomeCamera.gameObject.SetActive(false);

            rootObject.SetActive(true);

            rootObject.GetComponent<Camera>().enabled = true;
            rootObject.GetComponent<UICamera>().enabled = true;

            // Online curriculum: requests the path challenges, with the id to show, and configures
            // with noSearch so the request is not sent twice.
            if (currentLocation == ChallengeLocation.curriculumChallenges && SocialManager.Instance.m_bIsConnectedToInternet)
            {
                SocialManager.Instance.GetPathChallenges(selectedCourseId, HandleSocialEvents.Instance.gameObject,
                    challengeId);
                ConfigureChallengeTab(true);
            }
            else
            {
                // Without an id the open page is used; with one, the page holding it. GetPageForId
                // returns -1 when the id is not loaded.
                int page = challengeId == -1 ? openPage : GetPageForId(challengeId);
                // When the location is already loaded and nothing is pending, the cards are filled
                // here and ConfigureChallengeTab is told not to fill them again.
                if (currentLocation == currentLoadedChallenges && !HandleSocialEvents.Instance.isWaitingForChallenges)
                {
                    FillChallenges(page, "", challengeId);
                    ConfigureChallengeTab(noSearch, false, true);
                }
                else
                {
                    ConfigureChallengeTab(noSearch);
                }
            }
        }

        /// <summary>
        /// Page of the challenge at list position i: floor((i + 1) / 1000) + 1. Position 0 and 998
        /// give page 1, position 999 gives page 2, and a missing id gives -1.
        /// </summary>
        public int GetPageForId(int challengeId)
        {
            for(int i = 0; i < challenges.Count; i++)
            {
                if(challenges[i].id == challengeId)
                {
                    return Mathf.FloorToInt((i + 1) / (float)(PerPage + 1)) + 1;
                }
            }

            return -1;
        }

        /// <summary>
        /// Unlocks the world: enables the locked tabs, ends onboarding if it is running, stores the
        /// unlock in the local user info, and tells the user with a popup.
        /// </summary>
        public void UnlockWorld()
        {
            unlockWorld = false;
            skipChoiceScreen = true;

            HomeMenu.Instance.SetUnlockableTabsEnabledState(true);

            if (Onboarding.Instance.onboardingActive)
            {
                Onboarding.Instance.CompleteOnboarding();
            }

            SocialManager.Instance.worldAvailableForUser = true;
            SocialManager.Instance.localUserInfo.hasUnlockedWorld = true;
            SocialManager.Instance.localUserInfo.Save();
            string headerText = LanguageManager.Instance.GetTextValue("WorldUnlockHeader");
            string body1Text = LanguageManager.Instance.GetTextValue("WorldUnlockBody");
            
            // Inform player about world unlocked...
            PopupManager.Instance.ShowInfoPopup(headerText, body1Text, "OK", null, "", PopupType.message, "", "", true);

            // Building states are refreshed now only if the world is visible; otherwise the next
            // world visit refreshes them.
            if (IsoWorld.Instance.isoWorldRoot.activeSelf)
            {
                UpdateBuildingEnabledStates();
            }

            popupTutorialUnlockedAt.SetActive(false);
        }

        /// <summary>
        /// Handles the world button. From the basic, advanced or video rooms it goes back to the
        /// choice room when the user qualifies; from the curriculum map it goes back to the path
        /// chooser; otherwise it leaves for the messages screen or the world.
        /// </summary>
        public void WorldButtonPressed()
        {
            // During onboarding the choice room is used from the Unlocked phase only; afterwards
            // it needs user level 3 or more. In both cases the current location must be one of the
            // three training-lab rooms.
            bool atChoice = Onboarding.Instance.onboardingActive 
                    ? Onboarding.Instance.phase == Onboarding.Phase.Unlocked && (currentLocation == ChallengeLocation.firstChallenges || currentLocation == ChallengeLocation.advancedChallenges || currentLocation == ChallengeLocation.videoRoom) 
                    : UserSettings.Instance.userLevel >= 3 && (currentLocation == ChallengeLocation.firstChallenges || currentLocation == ChallengeLocation.advancedChallenges || currentLocation == ChallengeLocation.videoRoom);  
            
            if (!skipChoiceScreen && atChoice)
            {
                HideMoreTags();
                OpenChallengeChoice(currentLocation);
            }
            else if (currentLocation == ChallengeLocation.curriculumChallenges)
            {
                // The curriculum list is cleared and marked unloaded, so entering a path again
                // reloads its challenges.
                ClearChallenges();
                currentLoadedChallenges = ChallengeLocation.navigationMap;
                currentLocation = ChallengeLocation.chooseYourPath;
                ConfigureChallengeTab();
            }
            else
            {
                // The first-action analytics event is logged once per session flag.
                if (!AnalyticsManager.Instance.loggedFirstAction)
                {
                    AnalyticsManager.Instance.LogEvent("User:FirstAction:OpenWorld");
                    AnalyticsManager.Instance.loggedFirstAction = true;
                }

                // A selected notification sends the user to the messages screen of the profile tab
                // instead of the world.
                if (NotificationsManager.Instance.messageScroller.selectedNotification)
                {
                    rootObject.SetActive(false);
                    ClearChallenges();
                    HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.meTab);
                    UserSettings.Instance.OnShowProfileMasterPanelClicked(false);
                    UserSettings.Instance.buttonMessages.OnClick();
                    currentLoadedChallenges = ChallengeLocation.firstChallenges;
                }
                else
                {
                    AnalyticsManager.Instance.LogEvent("Challenge:World:Open", 1);
                    ExitChallengeMap();
                }
            }
        }

        /// <summary>
        /// Collapses the tag overlay first so it is not left open when the screen returns.
        /// </summary>
        public void HideChallengeScreen()
        {
            HideMoreTags();
            rootObject.SetActive(false);
            advancedTagsFlow.gameObject.SetActive(false);
        }

        /// <summary>
        /// Looks up an id in the challenges list; the overload taking a Challenge checks the path
        /// cards instead.
        /// </summary>
        bool ChallengeExists(int challengeId)
        {
            foreach (Challenge challenge in challenges)
            {
                if (challenge.id == challengeId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// First loaded challenge whose user design UID matches, or null.
        /// </summary>
        public Challenge GetChallengeByDesignId(string designUID)
        {
            foreach (Challenge challenge in challenges)
            {
                if (challenge.UserDesignUID == designUID)
                {
                    return challenge;
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search of the path cards by challenge id; null cards and cards without a
        /// challenge are logged and skipped.
        /// </summary>
        public PathCardBase GetPathCardById(int id)
        {
            foreach (PathCardBase challengeObject in path.pathCards)
            {
                if(challengeObject == null)
                {
                    Debug.LogWarning("NULL challengeObject?");
                    continue;
                }

                if(challengeObject.challenge == null)
                {
                    Debug.LogWarning("NULL challengeObject.challenge?");
                    continue;
                }
                
                if (challengeObject.challenge.id == id)
                    return challengeObject;
            }

            return null;
        }

        /// <summary>
        /// Checks the loaded list first and then the cache of all parsed challenges, so challenges
        /// outside the current location can still be found.
        /// </summary>
        public Challenge GetChallengeById(int challengeId)
        {
            foreach (Challenge challenge in challenges)
            {
                if (challenge.id == challengeId)
                {
                    return challenge;
                }
            }

            if (allParsedChallenges.ContainsKey(challengeId))
            {
                return allParsedChallenges[challengeId];
            }

            return null;
        }

        /// <summary>
        /// An unknown id counts as not complete.
        /// </summary>
        public bool IsChallengeComplete(int challengeId)
        {
            Challenge challenge = GetChallengeById(challengeId);

            return challenge != null && IsChallengeComplete(challenge);
        }

        /// <summary>
        /// Complete means the user owns at least one design linked to this challenge id; the
        /// challenge's status is not read.
        /// </summary>
        public bool IsChallengeComplete(Challenge challenge)
        {
            return GetNewestDesignForChallenge(challenge) != null;
        }

        /// <summary>
        /// Among owned designs linked to the challenge, picks the one with the latest modification
        /// date; on equal dates the first one found is kept because the comparison is strict.
        /// </summary>
        public DesignInfo GetNewestDesignForChallenge(Challenge challenge)
        {
            DesignInfo newestDesign = null;
            DateTime latestDate = DateTime.MinValue;

            foreach (DesignInfo design in DesignManager.Instance.ownedDesigns.Values)
            {
                if (design.linkedId == challenge.id && design.modificationDate > latestDate)
                {
                    newestDesign = design;
                    latestDate = design.modificationDate;
                }
            }

            return newestDesign;
        }

        /// <summary>
        /// Requests the training-lab challenge, waits frame by frame until HandleReplies clears the
        /// flag, then plays the challenge if one was parsed; a failed reply plays nothing.
        /// </summary>
        public IEnumerator GetTrainingLabChallenge()
        {
            _gettingCustomChallenge = true;

            SocialManager.Instance.GetTrainingLabChallenge(gameObject);

            while (_gettingCustomChallenge)
            {
                yield return null;
            }

            if (trainingLabChallenge != null)
            {
                GameBrowser.Instance.PlayGame(trainingLabChallenge);
            }
        }

        /// <summary>
        /// Same wait as GetTrainingLabChallenge; the result is stored in customChallenges by
        /// HandleReplies.
        /// </summary>
        public IEnumerator GetCustomChallenge(int challengeId)
        {
            _gettingCustomChallenge = true;

            SocialManager.Instance.GetCustomChallenge(challengeId, gameObject);

            while (_gettingCustomChallenge)
            {
                yield return null;
            }
        }

        /// <summary>
        /// First owned design of the custom challenge type linked to the id, or null.
        /// </summary>
        public DesignInfo GetDesignForCustomChallenge(int challengeId)
        {
            foreach (DesignInfo design in DesignManager.Instance.ownedDesigns.Values)
            {
                if (design.challengeType == (int)Challenge.ChallengeType.custom && design.linkedId == challengeId)
                {
                    return design;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds a challenge at its position, ignoring ids already loaded. The challenge's idx is
        /// set to the given value. With three loaded, idx 5 is appended at position 3 while keeping
        /// idx 5, and idx 1 is inserted at position 1.
        /// </summary>
        public void AddChallenge(int idx, Challenge challenge)
        {
            if (ChallengeExists(challenge.id))
            {
                return;
            }

            challenge.idx = idx;

            if (idx > challenges.Count - 1)
            {
                challenges.Add(challenge);
            }
            else
            {
                challenges.Insert(idx, challenge);
            }
        }

        /// <summary>
        /// Empties the scroller, the list and the path cards, drops the active challenge and
        /// pending pages, and clears the waiting flag so a later FillChallenges is not blocked.
        /// </summary>
        public void ClearChallenges()
        {
            challengePathScroller.Clear();

            challenges.Clear();
            path.Clear();

            activeChallenge = null;
            fetchingPages.Clear();
            HandleSocialEvents.Instance.isWaitingForChallenges = false;
        }

        /// <summary>
        /// Parses each dictionary and appends it; ParseChallenge also records each one in
        /// allParsedChallenges.
        /// </summary>
        public void AddIsoChallenges(Dictionary<string, object>[] isoChallengesArray)
        {
            foreach (Dictionary<string, object> actualChallenge in isoChallengesArray)
            {
                Challenge challenge = ParseChallenge(actualChallenge);
                isoChallenges.Add(challenge);
            }
        }

        /// <summary>
        /// Compares ids with the first challenge MakerAssets returns for location value 4.
        /// </summary>
        public bool IsRocketShipChallenge(Challenge challenge)
        {
            return GetRocketShipChallenge().id == challenge.id;
        }

        public Challenge GetRocketShipChallenge()
        {
            return MakerAssets.Instance.GetChallenges(4)[0];
        }

        /// <summary>
        /// First owned design that is not deleted and has the rocket challenge type, in the
        /// dictionary's key order, or null.
        /// </summary>
        public DesignInfo GetRocketshipDesign()
        {
            foreach (string uid in DesignManager.Instance.ownedDesigns.Keys)
            {
                if (!DesignManager.Instance.ownedDesigns[uid].isDeleted && DesignManager.Instance.ownedDesigns[uid].challengeType == (int)Challenge.ChallengeType.rocket)
                {
                    return DesignManager.Instance.ownedDesigns[uid];
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a Challenge from a server row whose numbers arrive as strings. "id", "title",
        /// "description", "sub_title" and "module" must be present; a missing key throws
        /// KeyNotFoundException and a non-numeric value makes int.Parse throw FormatException.
        /// Optional fields keep their defaults when absent.
        /// </summary>
        public Challenge ParseChallenge(Dictionary<string, object> challenge)
        {
            string parseText = "Local: Parsing Challenge: ";
            int actualId = int.Parse((string)challenge["id"]);

            Debug.Log(parseText + actualId);

            Challenge newChallenge = new Challenge();

            newChallenge.id = int.Parse((string)challenge["id"]);
            // A missing challenge_type becomes -1 cast to the enum, matching no named type checked
            // below.
            newChallenge.challengeType = (Challenge.ChallengeType)(challenge.ContainsKey("challenge_type")
                ? int.Parse((string)challenge["challenge_type"])
                : -1);
            newChallenge.title = (string)challenge["title"];
            newChallenge.description = (string)challenge["description"];

            string subtitle = (string)challenge["sub_title"];
            if (!string.IsNullOrEmpty(subtitle))
            {
                // The text arrives with literal backslash-n pairs, which are turned into real line
                // breaks.
                subtitle = subtitle.Replace("\\n", "\n");
            }

            newChallenge.subtitle = subtitle;
            
            newChallenge.module = (EnuDesignType)int.Parse((string)challenge["module"]);
            // Hidden only when the value is exactly "t".
            newChallenge.hidden = challenge.ContainsKey("hidden") && (string)challenge["hidden"] == "t";

            if (challenge.ContainsKey("reward_type"))
            {
                newChallenge.rewardType = (Challenge.RewardType)int.Parse((string)challenge["reward_type"]);
            }

            if (challenge.ContainsKey("reward_value"))
            {
                newChallenge.rewardValue = (string)challenge["reward_value"];
            }

            // A missing or null design_uid becomes an empty string, which later code reads as "no
            // template design".
            newChallenge.templateDesignUID = challenge.ContainsKey("design_uid") && challenge["design_uid"] != null ? (string)challenge["design_uid"] : string.Empty;

            newChallenge.topDesignThumbUrl =
                challenge.ContainsKey("top_url") && challenge["top_url"] != null
                    ? (string)challenge["top_url"]
                    : string.Empty;

            newChallenge.url = challenge.ContainsKey("url") && challenge["url"] != null
                ? (string)challenge["url"]
                : string.Empty;
            // Without an English title the localised title is used, so checks on englishTitle fall
            // back to it.
            newChallenge.englishTitle =
                challenge.ContainsKey("english_title") && challenge["english_title"] != null
                    ? (string)challenge["english_title"]
                    : newChallenge.title;

            if (challenge.ContainsKey("completes") && challenge["completes"] != null)
            {
                newChallenge.completes = int.Parse((string)challenge["completes"]);
            }

            if (challenge.ContainsKey("rate_count") && challenge["rate_count"] != null)
            {
                newChallenge.rateCount = int.Parse((string)challenge["rate_count"]);
            }

            if (challenge.ContainsKey("rate_sum") && challenge["rate_sum"] != null)
            {
                newChallenge.rateSum = int.Parse((string)challenge["rate_sum"]);
            }

            if (challenge.ContainsKey("my_rating") && challenge["my_rating"] != null)
            {
                newChallenge.myRating = int.Parse((string)challenge["my_rating"]);
            }

            if (challenge.ContainsKey("shares"))
            {
                newChallenge.shares = int.Parse((string)challenge["shares"]);
            }

            if (challenge.ContainsKey("username"))
            {
                newChallenge.authorName = (string)challenge["username"];
            }

            if(challenge.ContainsKey("author_id") && challenge["author_id"] != null)
            {
                newChallenge.authorId = int.Parse((string)challenge["author_id"]);
            }

            if (challenge.ContainsKey("my_best_time") && challenge["my_best_time"] != null)
            {
                newChallenge.bestScore = int.Parse((string)challenge["my_best_time"]);
            }

            if (challenge.ContainsKey("difficulty") && challenge["difficulty"] != null)
            {
                newChallenge.difficulty = int.Parse((string)challenge["difficulty"]);
            }

            if (challenge.ContainsKey("curriculum_level") && challenge["curriculum_level"] != null)
            {
                newChallenge.curriculumLevel = int.Parse((string)challenge["curriculum_level"]);
            }

            if (challenge.ContainsKey("runs"))
            {
                newChallenge.runs = int.Parse((string)challenge["runs"]);
            }

            // Requires a string value; any other value, such as null, leaves inheritDesignFromId
            // at its default.
            if (challenge.ContainsKey("inherit_design_from_id") && challenge["inherit_design_from_id"] is string)
            {
                newChallenge.inheritDesignFromId = int.Parse((string)challenge["inherit_design_from_id"]);
            }
            
            // Advanced challenges read accuracy; quiz and talk-show challenges read their four
            // score and question counts.
            if (newChallenge.challengeType == Challenge.ChallengeType.advanced)
            {
                if (challenge.ContainsKey("accuracy") && challenge["accuracy"] != null)
                {
                    newChallenge.accuracy = int.Parse((string)challenge["accuracy"]);
                }
            }
            else if (newChallenge.challengeType == Challenge.ChallengeType.quiz || newChallenge.challengeType == Challenge.ChallengeType.talkShow)
            {
                if (challenge.ContainsKey("quiz_score") && challenge["quiz_score"] != null)
                {
                    newChallenge.quizScore = int.Parse((string)challenge["quiz_score"]);
                }

                if (challenge.ContainsKey("regular_quiz_score") && challenge["regular_quiz_score"] != null)
                {
                    newChallenge.quizRegularScore = int.Parse((string)challenge["regular_quiz_score"]);
                }

                if (challenge.ContainsKey("quiz_questions") && challenge["quiz_questions"] != null)
                {
                    newChallenge.quizQuestions = int.Parse((string)challenge["quiz_questions"]);
                }

                if (challenge.ContainsKey("regular_quiz_questions") && challenge["regular_quiz_questions"] != null)
                {
                    newChallenge.quizRegularQuestions = int.Parse((string)challenge["regular_quiz_questions"]);
                }
            }

            // Best times fill bestScores by position: the first row goes to index 0, the second to
            // index 1, and so on.
            if (challenge.ContainsKey("bestTimes"))
            {
                Dictionary<string, object>[] scores = (Dictionary<string, object>[])challenge["bestTimes"];

                int idx = 0;

                foreach (Dictionary<string, object> score in scores)
                {
                    newChallenge.bestScores[idx] = new BestScore((string)score["username"], int.Parse((string)score["best_time_ms"]));
                    idx++;
                }
            }

            // A parsed date is treated as UTC and converted to local time; a value that does not
            // parse becomes the current local time.
            if (challenge.ContainsKey("created_at"))
            {
                DateTime creationDate = DateTime.MaxValue;

                if (DateTime.TryParse((string)challenge["created_at"], out creationDate))
                {
                    newChallenge.creationDate = DateTime.SpecifyKind(creationDate, DateTimeKind.Utc).ToLocalTime();
                }
                else
                {
                    newChallenge.creationDate = DateTime.Now;
                }
            }

            // A string value is taken to mean no entries, so only an array of dictionaries is
            // read.
            if (challenge.ContainsKey("curriculum_info") && !(challenge["curriculum_info"].GetType() == string.Empty.GetType()))
            {
                Dictionary<string, object>[] curriculumInfo = (Dictionary<string, object>[])challenge["curriculum_info"];

                newChallenge.curriculumInfo = new List<ChallengeCurriculumInfo>();

                for (int i = 0; i < curriculumInfo.Length; i++)
                {
                    // Entries with both short_name and description are kept, with their parent id
                    // parsed from parent_curriculum_id; other entries are logged key by key and
                    // skipped.
                    if (curriculumInfo[i].ContainsKey("short_name") && curriculumInfo[i].ContainsKey("description"))
                    {
                        int parentCurriculumID = int.Parse((string)curriculumInfo[i]["parent_curriculum_id"]);
                        ChallengeCurriculumInfo actualCurriculumInfo = new ChallengeCurriculumInfo(curriculumInfo[i]["short_name"].ToString(), curriculumInfo[i]["description"].ToString(), parentCurriculumID);

                        newChallenge.curriculumInfo.Add(actualCurriculumInfo);
                    }
                    else
                    {
                        Debug.LogWarning("Curriculum has wrong keys: ");
                        foreach (string key in curriculumInfo[i].Keys)
                        {
                            Debug.LogWarning("    " + i + "," + key + ": " + (curriculumInfo[i][key] == null ? "NULL" : curriculumInfo[i][key].ToString()));
                        }
                    }
                }
            }


            // Content is one line per language, in the form language|text or language,text.
            if (challenge.ContainsKey("content"))
            {
                string content = (string)challenge["content"];
                if (!string.IsNullOrEmpty(content))
                {
                    string[] rows = content.Split(new[] { '\n' }, StringSplitOptions.None);

                    Dictionary<string, string> localizedStrings = new Dictionary<string, string>();

                    foreach (string row in rows)
                    {
                        if (string.IsNullOrEmpty(row))
                        {
                            continue;
                        }

                        // Splitting into at most two parts keeps any later separators inside the
                        // text: "en|A|B" gives language "en" and text "A|B". Without a '|', a ','
                        // is tried.
                        var splitRow = row.Split(new[] { '|' }, 2);
                        if(splitRow.Length != 2)
                        {
                            splitRow = row.Split(new[] { ',' }, 2);
                        }

                        if (splitRow.Length != 2)
                        {
                            Debug.LogWarning("Localisation format incorrect for challenge " + newChallenge.id + " line: " + row);
                        }
                        else
                        {
                            string language = splitRow[0];
                            string text = splitRow[1].Replace("\\n", "\n");
                            // Dictionary.Add throws ArgumentException if a language appears on two
                            // lines.
                            localizedStrings.Add(language, text);
                        }
                    }

                    newChallenge.contentLocalisations = localizedStrings;
                }
            }

            if (challenge.ContainsKey("DisplayName"))
            {
                newChallenge.designNameLocalisation = (string) challenge["DisplayName"];
            }

            // The newest parse replaces any earlier entry with the same id.
            if (!allParsedChallenges.ContainsKey(newChallenge.id))
            {
                allParsedChallenges.Add(newChallenge.id, newChallenge);
            }
            else
            {
                allParsedChallenges[newChallenge.id] = newChallenge;
            }
            
            return newChallenge;
        }

        /// <summary>
        /// Creates, saves and attaches a user progress record for the logged-in user. A record
        /// created offline starts unsynced; createdAt is the current time, while updatedAt is the
        /// value passed in.
        /// </summary>
        public void CreateLocalUserChallenge(Challenge challenge, string designUID, string status, DateTime updatedAt, int score = 0, int score2 = 0, int score3 = 0, string sessionUID = "", bool createdOffline = false)
        {
            UserChallenge newChallenge = new UserChallenge();
            newChallenge.userId = SocialManager.Instance.m_nUserID;
            newChallenge.challengeId = challenge.id;
            newChallenge.designUID = designUID;
            newChallenge.status = status;
            newChallenge.isSynced = !createdOffline;
            newChallenge.createdAt = DateTime.Now;
            newChallenge.updatedAt = updatedAt;
            newChallenge.score = score;
            newChallenge.score2 = score2;
            newChallenge.score3 = score3;
            newChallenge.sessionUID = sessionUID;
            newChallenge.Save();

            challenge.userChallenges.Add(newChallenge);
        }

        /// <summary>
        /// Merges one server progress row into the local records. A row with an empty status and an
        /// empty design UID is ignored, and so is a row without uc_updated_at.
        /// </summary>
        public void ParseUserChallenges(Dictionary<string, object> data, Challenge challenge)
        {
            string status = (string)data["status"];
            string userDesignUid = data.ContainsKey("user_design_uid") && data["user_design_uid"] != null ? (string)data["user_design_uid"] : string.Empty;

            if (status != "" || userDesignUid != "")
            {
                if (data.ContainsKey("uc_updated_at") && data["uc_updated_at"] != null)
                {
                    DateTime date = DateTime.Now;
                    DateTime updatedAt = DateTime.MaxValue;

                    // If the server date does not parse, the current time is used as the update
                    // time.
                    if (DateTime.TryParse((string)data["uc_updated_at"], out updatedAt))
                    {
                        date = DateTime.SpecifyKind(updatedAt, DateTimeKind.Utc).ToLocalTime();
                    }

                    // The local record is looked up with the challenge's current user design UID,
                    // not the UID from the server row.
                    UserChallenge localChallenge = MakerAssets.Instance.GetLocalUserChallenge(SocialManager.Instance.m_nUserID, challenge.id, challenge.UserDesignUID);

                    if (localChallenge != null)
                    {
                        // Check updates from the server only have a later date
                        if (date > localChallenge.updatedAt.AddSeconds(5))
                        {
                            localChallenge.isSynced = true;
                            localChallenge.updatedAt = date;
                            // The status comes from the parsed server data.
                            localChallenge.status = status;
                            localChallenge.Save();
                        }

                        // The record is attached to the challenge only if no record for the same
                        // design, user and challenge is attached yet.
                        bool matchFound = false;
                        foreach (UserChallenge uc in challenge.userChallenges)
                        {
                            if (localChallenge.designUID == uc.designUID && localChallenge.userId == uc.userId && localChallenge.challengeId == uc.challengeId)
                            {
                                matchFound = true;
                            }
                        }

                        if (!matchFound)
                        {
                            challenge.userChallenges.Add(localChallenge);
                        }
                    }
                    else
                    {
                        // Without a local record, one is created from the server's status, design
                        // UID and date.
                        CreateLocalUserChallenge(challenge, userDesignUid, status, date);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the path cards for a page and centres the view. It returns false at once while
        /// challenges are still being fetched, and otherwise returns whether ShowPathStatus reports
        /// the path as finished.
        /// </summary>
        public bool FillChallenges(int page = -1, string designUID = "", int challengeId = -1, bool fetchingChallengeInfo = false)
        {

            Debug.Log("Local: Fill Challenges");
            if (HandleSocialEvents.Instance.isWaitingForChallenges)
            {
                return false;
            }
            Debug.Log("Local: Fill Challenges After Waiting");

            // Centre target in priority order: the given challenge id, then the challenge linked
            // to the given design, then the id after the current challenge when that challenge was
            // just completed.
            int centerId = -1;
            if (challengeId != -1)
            {
                centerId = challengeId;
            }
            else if (designUID != "")
            {
                centerId = DesignManager.Instance.GetDesign(designUID).linkedId;
            }

            // The current challenge is the one whose idx equals numCompleted; if none matches, the
            // first loaded challenge is used.
            Challenge numCompletedChallenge = challenges.FirstOrDefault(s => s.idx == numCompleted);
            if (numCompletedChallenge == null && challenges.Count > 0)
            {
                numCompletedChallenge = challenges[0];
            }

            if (centerId == -1 && numCompletedChallenge != null && numCompletedChallenge.newlyCompleted)
            {
                centerId = numCompletedChallenge.id + 1;
            }

            // Cards must be populated before any centring, because the centring helpers look cards
            // up in path.pathCards. The cards are the page asked for (none: the open page), with
            // the onboarding's practice challenge first while the curriculum is being introduced.
            path.PopulateChallengeCards(GetChallengesFromPage(page == -1 ? openPage : page), true);

            // With an explicit target the centring helper runs; otherwise the current card is
            // highlighted, unless user info is still being fetched.
            if(centerId != -1)
            {
                CenterOnChallengeObject(centerId);
            }
            else if (numCompletedChallenge != null && !fetchingChallengeInfo)
            {
                _centeringOn = GetPathCardById(numCompletedChallenge.id);

                if (_centeringOn != null)
                {
                    // Cards after the third scroll into the middle; for the first three the view
                    // is reset to its starting position instead.
                    if (numCompletedChallenge.idx > 2)
                    {
                        StartCoroutine(StartCenterOnChild(_centeringOn.transform));
                    }
                    else
                    {
                        scrollView.resetPositionNow = true;
                    }

                    _centeringOn.SetHighlightedState(true);
                }

            }

            return ShowPathStatus();
        }

        /// <summary>
        /// Returns the teacher feedback of the last challenge, with literal backslash-n turned into
        /// line breaks, only when that challenge is a path assessment with an assessment attached;
        /// otherwise an empty string.
        /// </summary>
        public string GetPathFeedback()
        {
            if (challenges.Count > 0 && challenges[challenges.Count - 1].challengeType == Challenge.ChallengeType.pathAssessment && challenges[challenges.Count - 1].UserChallenge != null && challenges[challenges.Count - 1].UserChallenge.assessment != null)
            {
                return challenges[challenges.Count - 1].UserChallenge.assessment.Feedback.Replace("\\n", "\n");
            }

            return string.Empty;
        }

        /// <summary>
        /// Shows the path-passed popup with the feedback put in place of &lt;arg&gt;, or the
        /// no-feedback message when there is none.
        /// </summary>
        private void ShowTeacherFeedback()
        {
            string feedback = GetPathFeedback();

            if (!string.IsNullOrEmpty(feedback))
            {
                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ChallengePathPassedTitle"),
                    LanguageManager.Instance.GetTextValue("ChallengePathPassedMessage").Replace("<arg>", feedback),
                    LanguageManager.Instance.GetTextValue("ButtonOk"), gameObject, "");
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ChallengePathPassedTitle"),
                    LanguageManager.Instance.GetTextValue("ChallengePathPassedMessageNoFeedback"),
                    LanguageManager.Instance.GetTextValue("ButtonOk"), gameObject, "");
            }
        }

        /// <summary>
        /// Updates the status bar above the path: one dot per challenge, a label for the path's
        /// state, and the flag, finish or sent icon. Returns true only when the last challenge's
        /// status is "pass" or "complete" and numCompleted has reached it.
        /// </summary>
        public bool ShowPathStatus()
        {
            // The screen's bottom-right corner converted into the header's local space, moved left
            // by the safe-area offset.
            Vector3 cornerPosition = headerLabel.transform.parent.worldToLocalMatrix.MultiplyPoint(ReferenceManagerSplash.Instance.fullScreenBottomRight.position);
            cornerPosition.x -= SafeAreaPatch.GetOffsetXWithRate(1f);

            // The bar is created once; a null table means it has not been built yet.
            if(_pathStatusTable == null)
            {
                if(_pathStatusUIPrefab == null)
                {
                     _pathStatusUIPrefab = Resources.Load("Prefabs/PathStatusUI") as GameObject;
                }

                if (_pathStatusDotPrefab == null)
                {
                    _pathStatusDotPrefab = Resources.Load("Prefabs/PathStatusDot") as GameObject;
                }

                _pathStatusUI = Instantiate(_pathStatusUIPrefab, headerLabel.transform.parent);
                _pathStatusTable = _pathStatusUI.transform.GetComponentInChildren<UITable>();
                _pathStatusLabel = _pathStatusUI.transform.GetComponentInChildren<UILabel>();
                _pathStatusCustomFlag = _pathStatusUI.transform.Find("Flag").gameObject;
                _pathStatusFinishFlag = _pathStatusUI.transform.Find("FinishFlag").GetComponent<UISprite>();
                _pathStatusSentIcon = _pathStatusUI.transform.Find("SentIcon").GetComponent<UISprite>();
                _pathStatusButtonFeedback = _pathStatusUI.transform.GetComponentInChildren<UIButton>();
                _pathStatusDots = new List<GameObject>();
                // Set replaces any earlier handler on the feedback button.
                EventDelegate.Set(_pathStatusButtonFeedback.onClick, ShowTeacherFeedback);
            }

            // Dots are destroyed and recreated only when their count no longer matches the
            // challenge count.
            if(_pathStatusDots.Count != challenges.Count)
            {
                foreach(GameObject pathStatusDot in _pathStatusDots)
                {
                    Destroy(pathStatusDot);
                }

                _pathStatusDots.Clear();

                for(int i = 0; i < challenges.Count; i++)
                {
                     _pathStatusDots.Add(Instantiate(_pathStatusDotPrefab, _pathStatusTable.transform));
                }

                if(challenges.Count > 1)
                {
                    // Spacing spreads the dots over a fixed width: with 5 challenges, padding x is
                    // 0.5 × (348 − 40) / 4 = 38.5 and the table's x is −505.8 − 38.5 = −544.3.
                    // With a single challenge nothing is changed.
                    _pathStatusTable.padding = new Vector2(0.5f * (348 - ((challenges.Count - 1) * 10)) / (challenges.Count - 1), 0);
                    _pathStatusTable.transform.localPosition = new Vector3(-505.8f - _pathStatusTable.padding.x, 7, 0);
                    _pathStatusTable.repositionNow = true;
                }
            }

            // Dots before numCompleted get the complete colour, the dot at numCompleted the
            // current colour, and later dots white; with numCompleted 2 of 5, dots 0 and 1 are
            // complete, dot 2 current, and dots 3 and 4 white.
            for (int i = 0; i < challenges.Count; i++)
            {
                UISprite dot = _pathStatusDots[i].GetComponent<UISprite>();

                if(dot != null)
                {
                    ColorUtility.TryParseHtmlString("#F27B7D", out Color completeColour);
                    ColorUtility.TryParseHtmlString("#82BC00", out Color currentColour);

                    dot.color = i < numCompleted ?
                        completeColour : i == numCompleted ?
                        currentColour : Color.white;
                }
            }

            bool finished = false;
            bool waiting = false;
            bool hasFeedback = false;
            Color colourToConfigure;

            ColorUtility.TryParseHtmlString("#82BC41", out colourToConfigure);

            if (challenges.Count > 0)
            {
                // In progress while earlier challenges remain or the last has no status. Five
                // challenges with numCompleted 3 show in progress; numCompleted 4 with a last
                // status of "waiting" shows waiting.
                if (numCompleted < challenges.Count - 1 || challenges[challenges.Count - 1].Status == "")
                {
                    _pathStatusLabel.text = LanguageManager.Instance.GetTextValue("StatusInProgress");
                    ColorUtility.TryParseHtmlString("#82BC41", out colourToConfigure);
                }
                else if (challenges[challenges.Count - 1].Status == "waiting")
                {
                    _pathStatusLabel.text = LanguageManager.Instance.GetTextValue("StatusWaiting");
                    waiting = true;
                }
                else if (challenges[challenges.Count - 1].Status == "pass" ||
                         challenges[challenges.Count - 1].Status == "complete")
                {
                    _pathStatusLabel.text = LanguageManager.Instance.GetTextValue("StatusWellDone");
                    finished = true;
                }
                else if (challenges[challenges.Count - 1].Status == "fail")
                {
                    _pathStatusLabel.text = LanguageManager.Instance.GetTextValue("StatusTryAgain");
                    ColorUtility.TryParseHtmlString("#EF3742", out colourToConfigure);
                }

                // The feedback button appears under the same conditions GetPathFeedback uses.
                hasFeedback = challenges.Count > 0 && challenges[challenges.Count - 1].challengeType == Challenge.ChallengeType.pathAssessment && challenges[challenges.Count - 1].UserChallenge != null && challenges[challenges.Count - 1].UserChallenge.assessment != null;
            }

            // The bar sits 90 units left of the corner when the feedback button is shown and 30
            // units otherwise.
            _pathStatusUI.transform.localPosition = new Vector3(cornerPosition.x - (hasFeedback ? 90 : 30), 0, 0);

            _pathStatusButtonFeedback.gameObject.SetActive(hasFeedback);

            // Finished shows the finish flag and plays confetti; waiting shows the sent icon;
            // every other state shows the flag tinted with the state colour and stops the
            // confetti.
            if (finished)
            {
                _pathStatusCustomFlag.gameObject.SetActive(false);
                _pathStatusFinishFlag.gameObject.SetActive(true);
                _pathStatusSentIcon.gameObject.SetActive(false);
                confetti.Play();
            }
            else if (waiting)
            {
                _pathStatusCustomFlag.gameObject.SetActive(false);
                _pathStatusFinishFlag.gameObject.SetActive(false);
                _pathStatusSentIcon.gameObject.SetActive(true);
                confetti.Stop();
            }
            else
            {
                _pathStatusCustomFlag.gameObject.SetActive(true);
                _pathStatusFinishFlag.gameObject.SetActive(false);
                _pathStatusSentIcon.gameObject.SetActive(false);
                confetti.Stop();

                // Only children whose names start with "Flag" are tinted.
                foreach (Transform flag in _pathStatusCustomFlag.transform)
                {
                    if (flag.name.StartsWith("Flag"))
                    {
                        flag.GetComponent<UISprite>().color = colourToConfigure;
                    }
                }
            }

            return finished;
        }

        /// <summary>
        /// Centres the last card; an empty path does nothing.
        /// </summary>
        public void CenterOnLastChallenge()
        {
            int idx = path.pathCards.Count() - 1;

            if (idx >= 0)
            {
                CenterOnChallengeIndex(idx);
            }
        }

        /// <summary>
        /// Returns true only when a scroll was started. For the first three cards, and for ids
        /// without a card, it returns false; for those three cards it still resets the view and
        /// runs the completion step at once.
        /// </summary>
        public bool CenterOnChallengeObject(int challengeIdToShow)
        {
            _centeringOn = GetPathCardById(challengeIdToShow);

            int idx = Array.IndexOf(path.pathCards.ToArray(), _centeringOn);

            if (idx != -1)
            {
                if (idx > 2)
                {
                    return CenterOnChallengeIndex(idx);
                }
                else
                {
                    scrollView.resetPositionNow = true;
                    CenteredOnChild();
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Moves to the card after the given one. The given card stays in _centeringOn, so
        /// CenteredOnChild runs the completion for it; nothing happens for an unknown id or the
        /// last card.
        /// </summary>
        public void CenterOnNextChallengeObject(int originChallengeId)
        {
            PathCardBase origin = GetPathCardById(originChallengeId);

            if (origin == null)
            {
                return;
            }

            int originIdx = path.pathCards.IndexOf(origin);

            if (originIdx == path.pathCards.Count - 1)
            {
                return;
            }

            int destIdx = originIdx + 1;

            _centeringOn = path.pathCards[originIdx];

            if (destIdx > 2)
            {
                CenterOnChallengeIndex(destIdx);
            }
            else
            {
                scrollView.resetPositionNow = true;
                CenteredOnChild();
            }
        }

        /// <summary>
        /// Starts the scroll to the card at the index and returns true; an index past the last card
        /// returns false.
        /// </summary>
        bool CenterOnChallengeIndex(int idx)
        {
            Transform centeringOn = null;

            if (idx > path.pathCards.Count - 1)
            {
                return false;
            }

            centeringOn = path.pathCards[idx].transform;

            StartCoroutine(StartCenterOnChild(centeringOn));

            return true;
        }

        /// <summary>
        /// Reconfigures every card whose challenge has the given user design UID.
        /// </summary>
        public void UpdateChallengeStatus(string userDesignUD, string status)
        {
            foreach (PathCardBase challengeObject in path.pathCards)
            {
                if (challengeObject.challenge.UserDesignUID == userDesignUD)
                {
                    challengeObject.ConfigureToStatus();
                }
            }
        }

        void DeselectChallengeObjects()
        {
            foreach (PathCardBase challengeObject in path.pathCards)
            {
                challengeObject.SetHighlightedState(false);
            }
        }

        /// <summary>
        /// Stops the scroll view's spring and waits one frame before centring, so the spring does
        /// not fight the centring helper. The helper stays enabled until CenteredOnChild turns it
        /// off.
        /// </summary>
        IEnumerator StartCenterOnChild(Transform tr)
        {
            scrollView.StopSpring();

            yield return null;

            uiCenterOnChild.enabled = true;

            uiCenterOnChild.CenterOn(tr);
        }

        /// <summary>
        /// Starts the first card's challenge unless that card is still showing its loading panel.
        /// </summary>
        public void StartHereButtonPressed()
        {
            if (!path.pathCards[0].loadingPanel.activeSelf)
            {
                ChallengeActionButtonPressed(path.pathCards[0] as PathChallengeCard);
            }
        }

        /// <summary>
        /// Called by the centring helper when it finishes, and directly by the centring methods for
        /// the first three cards.
        /// </summary>
        void CenteredOnChild()
        {
            // The CenterOnChild will tell us when it has scrolled to the correct location using this function
            uiCenterOnChild.enabled = false;

            // Only a card whose challenge was newly completed triggers the unlock; the flag is
            // cleared so this runs once per completion.
            if (_centeringOn != null && (_centeringOn.challenge != null && _centeringOn.challenge.newlyCompleted))
            {
                // The count goes up only while the following card is still locked.
                if (_centeringOn.IsNextUnlocked == false)
                {
                    numCompleted++;
                }

                _centeringOn.challenge.newlyCompleted = false;
                _unlockCoroutine = StartCoroutine(CompleteChallenge(_centeringOn));
            }
        }

        /// <summary>
        /// Lights the dotted line to the next card one dot at a time, unlocks the next card and
        /// refreshes the status bar. Eight dots take 0.8 seconds and rise in pitch from 0.8 to
        /// 1.15. A card without a next path stops after being un-highlighted.
        /// </summary>
        IEnumerator CompleteChallenge(PathCardBase card)
        {
            int idx = Array.IndexOf(path.pathCards.ToArray(), card);

            card.SetHighlightedState(false);

            if (!card.nextPath.HasValue)
            {
                yield break;
            }

            // This is the dotted line between cards
            int i = 0;
            foreach (Transform t in card.nextPath.Value.dotParent)
            {
                Component comp = t as Component;
                comp.GetComponent<UISprite>().color = Color.white;
                iTween.PunchScale(comp.gameObject, iTween.Hash("amount", Vector3.one * 1.5f, "time", 1f));

                MasterAudio.PlaySoundAndForget("MeshPopIn", 1f, 0.8f + (i * 0.05f));

                i++;
                yield return new WaitForSeconds(0.1f);
            }

            // The last card has no successor to unlock.
            if (idx != path.pathCards.Count - 1)
            {
                path.pathCards[idx + 1].Unlock();
                MasterAudio.PlaySoundAndForget("LuckyDipJingle");
                iTween.PunchScale(path.pathCards[idx + 1].gameObject, iTween.Hash("amount", Vector3.one * 0.25f, "time", 1.5f));
            }

            ShowPathStatus();
        }

        /// <summary>
        /// Checks the displayed cards rather than the loaded list.
        /// </summary>
        bool ChallengeExists(Challenge challenge)
        {
            foreach (PathCardBase po in path.pathCards)
            {
                if (po.challenge.id == challenge.id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Selects loaded challenges with idx from (page − 1) × PerPage to that plus PerPage − 1,
        /// sorted by idx; page 1 covers idx 0 to 998.
        /// </summary>
        List<Challenge> GetChallengesFromPage(int page)
        {
            int startIdx = (page - 1) * PerPage;
            int endIdx = startIdx + (PerPage - 1);

            var results = challenges.Where(s => s.idx >= startIdx && s.idx <= endIdx).OrderBy(s => s.idx).ToList();

            // During the curriculum introduction the practice challenge goes first. Each selected
            // challenge's idx is raised by one, and this change stays on the challenge objects.
            if (Onboarding.Instance.phase == Onboarding.Phase.CurriculumIntro || Onboarding.Instance.phase == Onboarding.Phase.WaitingForCurriculum)
            {
                foreach (Challenge challenge in results)
                {
                    challenge.idx = challenge.idx + 1;
                }

                // The practice challenge is put in front and the last entry removed, so the count
                // is unchanged. If the practice challenge is not loaded yet it is requested, and
                // the list is returned without it.
                Challenge dummyCurriculumChallenge = Onboarding.Instance.GetDummyCurriculumChallenge();
                if (dummyCurriculumChallenge != null)
                {
                    results.Insert(0, dummyCurriculumChallenge);
                    results.RemoveAt(results.Count - 1);
                }
                else
                {
                    SocialManager.Instance.GetCustomChallenge(Onboarding.Instance.practiceChallengeId, HandleSocialEvents.Instance.gameObject);
                }
            }

            return results;
        }

        /// <summary>
        /// Turns off the loading state of every hero-module card once the hero is available.
        /// </summary>
        public void HeroReady()
        {
            foreach (PathCardBase potb in path.pathCards)
            {
                if (potb.challenge != null && potb.challenge.module == EnuDesignType.Hero)
                {
                    potb.SetLoadingState(false);
                }
            }
        }

        /// <summary>
        /// Answer handler for the yes/no popup opened by ChallengeActionButtonPressed, which names
        /// this method; it starts the practice challenge with help on or off.
        /// </summary>
        void UserWantsHelp(bool helpMe)
        {
            ChallengeActionButtonPressed(null, Onboarding.Instance.dummyCurriculumChallenge, true, helpMe);
        }

        /// <summary>
        /// Acts on a path card's button or on a given challenge. The order of checks is: hero
        /// readiness, the practice challenge prompt, offline availability, then the type-specific
        /// routes (advanced, planet, video, quiz). A challenge with status "pass" is claimed, a
        /// path assessment opens its submit popup, and anything else is started in its module.
        /// </summary>
        public void ChallengeActionButtonPressed(PathChallengeCard co, Challenge setChallenge = null, bool goAheadWithDummy = false, bool helpMe = false)
        {
            if (co == null && setChallenge == null)
            {
                Debug.LogError("ChallengeActionButtonPressed with null challenge object");
                return;
            }

            var challenge = setChallenge != null ? setChallenge : co.challenge;

            // Hero challenges wait until the hero design and its data are loaded; until then the
            // press does nothing.
            if (challenge.module == EnuDesignType.Hero)
            {
                // The hero designs might not be loaded yet so bail out if we're waiting on them
                if (HandleSocialEvents.Instance.isWaitingForOwnedDesigns || DesignManager.Instance.GetUserHero() == null || DesignManager.Instance.GetUserHero().heroData == null)
                {
                    // Don't do anything
                    return;
                }
            }

            var lm = LanguageManager.Instance;

            // The practice challenge first asks whether the user wants help; the answer comes back
            // through UserWantsHelp with goAheadWithDummy set.
            if (challenge != null && challenge == Onboarding.Instance.dummyCurriculumChallenge && !goAheadWithDummy)
            {
                PopupManager.Instance.ShowYesNoPopup(lm.GetTextValue("PopupTitleWantHelp"), lm.GetTextValue("PopupMsgWantHelp"), "", "", gameObject, "UserWantsHelp");
                return;
            }

            if (co != null)
            {
                co.tapGesture.SetActive(false);
            }

            DesignInfo design = DesignManager.Instance.GetDesign(challenge.UserDesignUID);
            // Offline, a non-tutorial challenge that has a user design needs that design's data
            // already loaded.
            if (challenge.challengeType != Challenge.ChallengeType.tutorial && challenge.UserDesignUID != "" && !SocialManager.Instance.m_bIsConnectedToInternet && (design == null || !design.isDataLoaded))
            {
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleStlDownload"), lm.GetTextValue("PopupMessageChallengeOffline"), lm.GetTextValue("ButtonOk"));
                return;
            }

            // Offline advanced challenges need their template design in the local cache.
            if (challenge.challengeType == Challenge.ChallengeType.advanced)
            {
                if (!SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    if (MakerAssets.Instance.GetCachedDesign(challenge.templateDesignUID, DateTime.MinValue) == null)
                    {
                        PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleStlDownload"), lm.GetTextValue("PopupMessageChallengeOffline"), lm.GetTextValue("ButtonOk"));
                        return;
                    }
                }
            }
            else if (challenge.challengeType == Challenge.ChallengeType.planetCollab)
            {
                var globalBlackboard = GlobalBlackboard.Find("CyneRaBlackBoard");
                if(globalBlackboard == null)
                {
                    Debug.LogError("[ChallengeManager]: global blackboard not found...");
                    return;
                }

                activeChallenge = challenge;

                if (SocialManager.Instance.oAuthClasses != null && SocialManager.Instance.oAuthClasses.Count > 0)
                {
                    PopupGenerator.QueuePopupWithData("ChallengeCourseAuthClassConfirmPopup", challenge, 0);
                    return;
                }

                if (!SocialManager.IsLoggedIn || !SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("ConnectionRequiredTitle"), lm.GetTextValue("ConnectionErrorTryAgain"), lm.GetTextValue("ButtonOk"));
                    return;
                }

                string planetPrefix = "ME";
                // The planet code is "level_ME_classcode": curriculum level 3 with class code ABC
                // gives "3_ME_ABC".
                string targetPlanetCode = string.Format("{0}_{1}_{2}", challenge.curriculumLevel, planetPrefix, UserSettings.Instance.ClassCode);
                globalBlackboard.AddVariable("ME_TargetPlanetCode", (object)targetPlanetCode);
                var preloadMissionData = (challenge.title, challenge.description);
                globalBlackboard.AddVariable("ME_PreloadMissionData", (object)preloadMissionData);
                globalBlackboard.AddVariable("ME_PlanetTargetChallengeCourse", (object)challenge);

                SubModuleConfigs planetModuleConfigs =
                    new SubModuleConfigs("PlanetCollabModuleLoader", "ME_PlanetEnterFrom_ChallengeCourseCard");

                // The planet module is started through the event service with the values above
                // left on the blackboard.
                ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new CustomEventData(planetModuleConfigs));
                return;
            }
            else if (challenge.challengeType == Challenge.ChallengeType.video)
            {
                if (!SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleStlDownload"), lm.GetTextValue("PopupMessageChallengeOffline"), lm.GetTextValue("ButtonOk"));
                    return;
                }
                activeChallenge = challenge;
                PopupGenerator.ShowViewPopup("UnityVideoPlayPopup", challenge.url);
                return;
            }
            else if (challenge.challengeType == Challenge.ChallengeType.quiz || challenge.challengeType == Challenge.ChallengeType.talkShow)
            {
                if (!SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleStlDownload"), lm.GetTextValue("PopupMessageChallengeOffline"), lm.GetTextValue("ButtonOk"));
                    return;
                }
            }
            activeChallenge = challenge;

            // Claiming a passed challenge: grant the reward, lock the user's design, play the
            // particles and mark the challenge complete.
            if (activeChallenge.Status == "pass")
            {
                if (!AnalyticsManager.Instance.loggedFirstAction)
                {
                    AnalyticsManager.Instance.LogEvent("User:FirstAction:GetChallengeReward");
                    AnalyticsManager.Instance.loggedFirstAction = true;
                }

                GrantActiveReward();

                // Locking the saved design keeps it from being changed after the reward; path
                // assessments are skipped.
                if (activeChallenge.challengeType != Challenge.ChallengeType.pathAssessment && activeChallenge.UserDesignUID != null)
                {
                    DesignInfo designInfo = DesignManager.Instance.GetDesign(activeChallenge.UserDesignUID);
                    if (designInfo != null)
                    {
                        designInfo.locked = true;
                        designInfo.SaveMetadata(true);
                    }
                }

                // The particles come from the card's start button, so this route needs a card.
                Instantiate(rewardExplosionParticlePrefab, co.startButton.transform.position, co.startButton.transform.rotation);
                co.transform.DOShakePosition(1f, 6, 12, 90, false, true);

                if (activeChallenge.rewardType == Challenge.RewardType.points)
                {
                    Instantiate(pointsRewardParticlePrefab, co.startButton.transform.position, Quaternion.Euler(new Vector3(270, 180, 0)));
                }
                else if (activeChallenge.rewardType == Challenge.RewardType.tokens)
                {
                    Instantiate(tokensRewardParticlePrefab, co.startButton.transform.position, Quaternion.Euler(new Vector3(270, 180, 0)));
                }

                MakerAssets.Instance.UpdateUserChallenge(activeChallenge, SocialManager.Instance.m_nUserID, activeChallenge.UserDesignUID, "complete");
                co.ConfigureToStatus();
                
                AnalyticsManager.Instance.LogEvent("Challenge:Curriculum:ClaimReward");
                
                // Cleared after the claim, since no module was opened for this challenge.
                activeChallenge = null;
            }
            else if (activeChallenge.challengeType == Challenge.ChallengeType.pathAssessment)
            {
                PopupManager.Instance.ShowChallengePathSubmitPopup(activeChallenge.description, activeChallenge.Status);

            }
            else
            {
                if (!AnalyticsManager.Instance.loggedFirstAction)
                {
                    AnalyticsManager.Instance.LogEvent("User:FirstAction:StartChallenge");
                    AnalyticsManager.Instance.loggedFirstAction = true;
                }

                AnalyticsManager.Instance.startedChallenge = true;

                HideChallengeScreen();

                DesignManager.Instance.currentModule = activeChallenge.module;

                cameThroughChallenge = true;

                // Only update this if we are opening the Hero Module. All other modules will update this when the design is loaded.
                if (DesignManager.Instance.currentModule == EnuDesignType.Hero && string.IsNullOrEmpty(activeChallenge.UserDesignUID) && DesignManager.Instance.GetUserHero() != null && activeChallenge.idx == 0)
                {
                    MakerAssets.Instance.UpdateUserChallenge(activeChallenge, SocialManager.Instance.m_nUserID, DesignManager.Instance.GetUserHero().globalUID, activeChallenge.Status);
                }
                else if (activeChallenge.challengeType == Challenge.ChallengeType.tutorial)
                {
                    MakerAssets.Instance.UpdateUserChallenge(activeChallenge, SocialManager.Instance.m_nUserID, "", activeChallenge.Status);
                }
                // Design to open: the user's hero for hero modules that have one; otherwise the
                // template for tutorials or when the user has no design yet; otherwise the user's
                // own design.
                string designUID = DesignManager.Instance.currentModule == EnuDesignType.Hero && DesignManager.Instance.GetUserHero() != null ? DesignManager.Instance.GetUserHero().globalUID : activeChallenge.challengeType == Challenge.ChallengeType.tutorial || string.IsNullOrEmpty(activeChallenge.UserDesignUID)  ? activeChallenge.templateDesignUID : activeChallenge.UserDesignUID;

                bool designFilledFromQuiz = false;
                // A challenge that inherits from another, and has no design of its own yet, opens
                // the inherited challenge's user design. The flag keeps that design from being
                // opened for editing below.
                if (activeChallenge.inheritDesignFromId != -1 && string.IsNullOrEmpty(activeChallenge.UserDesignUID))
                {
                    Challenge inheritChallenge = challenges.Where(x => x.id == activeChallenge.inheritDesignFromId).FirstOrDefault();
                    if (inheritChallenge != null)
                    {
                        designUID = inheritChallenge.UserDesignUID;
                        designFilledFromQuiz = true;
                    }
                }

                // Game-kit, quiz and talk-show challenges run as games: a new session UID is made,
                // the second game is loaded with the chosen design as template, and the screen
                // fades to black before loading.
                if (activeChallenge.challengeType == Challenge.ChallengeType.gameKit || activeChallenge.challengeType == Challenge.ChallengeType.quiz || activeChallenge.challengeType == Challenge.ChallengeType.talkShow)
                {
                    sessionUID = SocialManager.Instance.GenerateGUID();

                    GameMaker.Instance.SetGame(GameMaker.Instance.games[1], GameState.Inactive);
                    GameMaker.Instance.loadingTemplateUID = designUID;
                    DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.playGame;
                    CameraFader.Instance.FadeToBlack(0.5f, GameMaker.Instance.gameObject, "LoadFadeComplete", true);
                }
                else
                {
                    // Analytics labels the type as Curriculum, Daily, or Tutorial for everything
                    // else.
                    string activeChallengeType = activeChallenge.challengeType == Challenge.ChallengeType.curriculum ? 
                        "Curriculum" : activeChallenge.challengeType == Challenge.ChallengeType.daily ? "Daily" : "Tutorial";
                    
                    // "Redo" for a completed challenge with a design, "Resume" for a started one,
                    // otherwise "Start"; an empty design UID always gives "Start".
                    string startPhrase = designUID != "" ? activeChallenge.Status == "complete" ? "Redo" : activeChallenge.Status == "started" ? "Resume" : "Start" : "Start";

                    AnalyticsManager.Instance.LogEvent("Challenge:" + activeChallengeType + ":" + startPhrase, activeChallenge.id);
                    
                    // Advanced challenges replay their template in a new design.
                    if (activeChallenge.challengeType == Challenge.ChallengeType.advanced)
                    {
                        DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.matchReplay;
                        ReplayManager.Instance.SetupReplay(activeChallenge.templateDesignUID);
                        DesignManager.Instance.StartGoToEditor("Create", null, false, activeChallenge.module);
                    }
                    else if (designUID != "")
                    {
                        DesignInfo savedDesign = DesignManager.Instance.GetDesign(designUID);

                        // Sketch designs not loaded yet are fetched first; loaded ones open in the
                        // sketch sub-module, and the challenge is completed and its card centred
                        // at once.
                        if (activeChallenge.module == EnuDesignType.Sketch)
                        {
                            if (savedDesign == null || (savedDesign != null && !savedDesign.isDataLoaded))
                            {
                                ShapeManager.Instance.ShowLoadingIndicator();
                                StartCoroutine(PreviewAndCustomiseDesign(designUID));
                            }
                            else
                            {
                                AdvanceModuleConfig advanceModuleConfig = new AdvanceModuleConfig
                                {
                                    isEnable = true,
                                    entryType = SketchModularEntryType.FromChallengePath,
                                    targetDesign = savedDesign
                                };

                                SubModuleConfigs subModuleConfigs =
                                    new SubModuleConfigs("AdvanceModuleLoader", advanceModuleConfig);
                                
                                ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new CustomEventData(subModuleConfigs));

                                CompleteActiveChallenge();
                                CenterOnChallengeObject(activeChallenge.id);
                            }
                        }
                        else if (goAheadWithDummy & helpMe)
                        {
                            DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.matchReplay;
                            DesignInfo dummyDesign = DesignManager.Instance.GetDesign(Onboarding.Instance.dummyCurriculumChallenge.templateDesignUID);

                            ReplayManager.Instance.SetupReplay(dummyDesign.globalUID);


                            DesignManager.Instance.StartGoToEditor("Create", null, true);
                        }
                        else if (savedDesign != null && savedDesign.authorID == SocialManager.Instance.m_nUserID && !savedDesign.locked && !designFilledFromQuiz)
                        {
                            DesignManager.Instance.selectedDesign = savedDesign;
                            DesignManager.Instance.StartGoToEditor("Edit", gameObject);
                        }
                        else if (savedDesign != null)
                        {
                            DesignManager.Instance.selectedDesign = savedDesign;
                            DesignManager.Instance.StartGoToEditor("Customise", gameObject);
                        }
                        else
                        {
                            ShapeManager.Instance.ShowLoadingIndicator();
                            StartCoroutine(PreviewAndCustomiseDesign(designUID));
                        }
                    }
                    else if (activeChallenge.module == EnuDesignType.Sketch)
                    {
                        AdvanceModuleConfig advanceModuleConfig = new AdvanceModuleConfig
                        {
                            isEnable = true,
                            entryType = SketchModularEntryType.FromChallengePath
                        };

                        SubModuleConfigs subModuleConfigs =
                            new SubModuleConfigs("AdvanceModuleLoader", advanceModuleConfig);
                        
                        ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new CustomEventData(subModuleConfigs));
                    }
                    else // Design manager tutorial
                    {
                        DesignManager.Instance.StartGoToEditor("Create", null, true);
                    }

                    if (activeChallenge.module == EnuDesignType.Hero)
                    {
                        HeroEditor.Instance.UpButtonPressed();
                    }

                    // These tutorials start with the camera tool selected and every shape and
                    // paint tool deselected.
                    if (activeChallenge.englishTitle == "Beard maker" || activeChallenge.englishTitle == "Spooky painting" || activeChallenge.englishTitle == "Open a present!" || activeChallenge.englishTitle == "Alien attack!")
                    {
                        if (!ReferenceManagerStart.Instance.selectableCamera.isSelected)
                        {
                            ReferenceManagerStart.Instance.selectableCamera.OnClick();
                        }

                        ReferenceManagerStart.Instance.selectableAdd.ChangeSelection(false);
                        ReferenceManagerStart.Instance.selectableSubtract.ChangeSelection(false);
                        ReferenceManagerStart.Instance.selectablePaint.ChangeSelection(false);
                        ReferenceManagerStart.Instance.selectableBoxAdd.ChangeSelection(false);
                        ReferenceManagerStart.Instance.selectableBoxSubtract.ChangeSelection(false);
                        ReferenceManagerStart.Instance.selectableBoxPaint.ChangeSelection(false);
                        ReferenceManagerStart.Instance.selectableFillPaint.ChangeSelection(false);
                        ReferenceManagerStart.Instance.selectableFace.ChangeSelection(false);
                    }

                    if (activeChallenge.englishTitle == "Make a hat for your Hero")
                    {
                        HeroEditor.Instance.SlotSelected("", MeshType.Hat);
                    }

                    // Tutorial popups and the video are shown after the design has finished
                    // loading.
                    StartCoroutine(ShowPopupsWhenLoaded(activeChallenge));
                }
            }
        }

        /// <summary>
        /// Waits for the loading indicator to go away, then runs the popup tutorial named after the
        /// challenge's English title if such an object exists in the scene. The tutorial is built
        /// from that object's children the first time.
        /// </summary>
        public IEnumerator ShowPopupsWhenLoaded(Challenge challenge)
        {
            while (ShapeManager.Instance.loadingIndicator != null)
            {
                yield return null;
            }

            GameObject popupTutorialRoot = GameObject.Find(challenge.englishTitle);

            if (popupTutorialRoot != null)
            {
                if (!PopupTutorials.Instance.PopupTutorialExists(challenge.englishTitle))
                {
                    PopupTutorial tutorial = new PopupTutorial();
                    tutorial.name = challenge.englishTitle;

                    foreach (Transform child in popupTutorialRoot.transform)
                    {
                        Step step = new Step();
                        step.panel = child.gameObject;
                        step.skipButtonRoot = child.FindDeepChild("SkipRoot");
                        tutorial.steps.Add(step);
                    }

                    tutorial.challenge = challenge;
                    tutorial.rootPanel = popupTutorialRoot;
                    PopupTutorials.Instance.popupTutorials.Add(tutorial);
                }

                PopupTutorials.Instance.StartPopupTutorial(challenge.englishTitle);
                ReferenceManagerStart.Instance.blockSizeSlider.GetComponent<UISlider>().value = 0;
                ReferenceManagerStart.Instance.SetBlockSize();
            }

            // After the design exists, a challenge with a video URL plays it, when online and
            // outside the sketch module.
            if (!string.IsNullOrEmpty(challenge.url) && SocialManager.Instance.m_bIsConnectedToInternet && challenge.module != EnuDesignType.Sketch)
            {
                while (ShapeManager.Instance.GetDesign() == null)
                {
                    yield return null;
                }

                WatchChallengeVideoEditorButtonPressed();
            }
        }



        /// <summary>
        /// Downloads a design preview, waits for the design, selects it and opens it in the sketch
        /// sub-module or the customise editor. The preview call is told whether the active
        /// challenge is a quiz or talk show.
        /// </summary>
        public IEnumerator PreviewAndCustomiseDesign(string designUID)
        {
            SelectedGalleryItem.Instance.loadReason = SelectedGalleryItem.enuLoadReason.None;
            yield return StartCoroutine(SocialManager.Instance.PreviewDesign(designUID, DateTime.MaxValue, HandleSocialEvents.Instance.gameObject, (Instance.activeChallenge != null && (Instance.activeChallenge.challengeType == Challenge.ChallengeType.quiz || Instance.activeChallenge.challengeType == Challenge.ChallengeType.talkShow))));

            // Stops waiting when the design arrives or the loading indicator is gone, so a failed
            // download does not wait forever.
            while (DesignManager.Instance.GetDesign(designUID) == null && ShapeManager.Instance.loadingIndicator != null)
            {
                yield return null;
            }

            DesignManager.Instance.selectedDesign = DesignManager.Instance.GetDesign(designUID);
            ShapeManager.Instance.HideLoadingIndicator();

            if (activeChallenge.module == EnuDesignType.Sketch)
            {
                DesignInfo design = DesignManager.Instance.selectedDesign;
                
                AdvanceModuleConfig advanceModuleConfig = new AdvanceModuleConfig
                {
                    isEnable = true,
                    entryType = SketchModularEntryType.FromChallengePath,
                    targetDesign = design
                };

                SubModuleConfigs subModuleConfigs =
                    new SubModuleConfigs("AdvanceModuleLoader", advanceModuleConfig);
                        
                ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new CustomEventData(subModuleConfigs));
            }
            else
            {
                DesignManager.Instance.StartGoToEditor("Customise", gameObject);
            }
        }

        /// <summary>
        /// Marks the first hero challenge complete with the user's hero design locally and, when
        /// online, on the server; it is flagged as newly completed so the path animates its unlock.
        /// </summary>
        public void CompleteHeroChallenge()
        {
            DesignInfo hero = DesignManager.Instance.GetUserHero();
            Challenge heroChallenge = GetHeroChallenge();

            if (hero == null || heroChallenge == null)
            {
                Debug.LogError("Trying to complete hero challenge for new user but the " + (hero == null ? "hero design info" : "hero challenge") + " is null");
                return;
            }

            MakerAssets.Instance.UpdateUserChallenge(heroChallenge, SocialManager.Instance.m_nUserID, hero.globalUID, "complete");

            if (SocialManager.Instance.m_bIsConnectedToInternet)
            {
                SocialManager.Instance.UpdateUserChallenge(hero.globalUID, "complete", heroChallenge.id);
            }

            heroChallenge.newlyCompleted = true;
        }

        /// <summary>
        /// The hero challenge is the hero-module challenge with idx 0 among the local first
        /// challenges; GetHeroCustomPartChallenge returns the first hero one with any other idx.
        /// </summary>
        Challenge GetHeroChallenge()
        {
            List<Challenge> offlineCustom = MakerAssets.Instance.GetChallenges((int)ChallengeLocation.firstChallenges);

            foreach (Challenge challenge in offlineCustom)
            {
                if (challenge.module == EnuDesignType.Hero && challenge.idx == 0)
                {
                    return challenge;
                }
            }

            return null;
        }

        public Challenge GetHeroCustomPartChallenge()
        {
            List<Challenge> offlineCustom = MakerAssets.Instance.GetChallenges((int)ChallengeLocation.firstChallenges);

            foreach (Challenge challenge in offlineCustom)
            {
                if (challenge.module == EnuDesignType.Hero && challenge.idx != 0)
                {
                    return challenge;
                }
            }

            return null;
        }

        /// <summary>
        /// Makes the given challenge active and completes it.
        /// </summary>
        public void CompleteChallenge(Challenge challenge)
        {
            activeChallenge = challenge;
            CompleteActiveChallenge();
        }

        /// <summary>
        /// Records completion of activeChallenge. Passed challenges become complete; other
        /// unfinished ones become waiting for curriculum and path assessments, or complete
        /// otherwise. The result is then synced, flagged and shown on the card.
        /// </summary>
        public void CompleteActiveChallenge()
        {
            if (activeChallenge == null)
            {
                Debug.LogError("Active challenge is null");
                return;
            }

            string designUID = "";

            // Quiz designs are random and the design from a quiz isn't the one that is complete
            if (activeChallenge.challengeType != Challenge.ChallengeType.quiz && 
                activeChallenge.challengeType != Challenge.ChallengeType.talkShow &&  
                activeChallenge.challengeType != Challenge.ChallengeType.reward && 
                ShapeManager.Instance.GetDesign() != null)
            {
                designUID = ShapeManager.Instance.GetDesign().globalUID;
            }

            // With no design from the editor, the challenge's own user design is used.
            if (string.IsNullOrEmpty(designUID) && activeChallenge.UserDesignUID != "")
            {
                designUID = activeChallenge.UserDesignUID;
            }

            // Only quiz and talk-show results carry the session UID from their launch.
            string sessionUID = "";
            if (activeChallenge.challengeType == Challenge.ChallengeType.quiz || activeChallenge.challengeType == Challenge.ChallengeType.talkShow)
            {
                sessionUID = Instance.sessionUID;
            }

            // A passed challenge becomes complete; when it is the current one (idx equals
            // numCompleted) the count advances and the next card unlocks.
            if (activeChallenge.Status == "pass")
            {
                MakerAssets.Instance.UpdateUserChallenge(activeChallenge, SocialManager.Instance.m_nUserID, designUID, "complete");

                if (activeChallenge.idx == numCompleted)
                {
                    UpdateCompletedChallenge();
                }
            }
            else if (activeChallenge.Status != "complete")
            {
                // Video and reward challenges store no design UID.
                string desUID = activeChallenge.challengeType == Challenge.ChallengeType.video || activeChallenge.challengeType == Challenge.ChallengeType.reward ? "" : designUID;
                MakerAssets.Instance.UpdateUserChallenge(activeChallenge, SocialManager.Instance.m_nUserID, desUID, activeChallenge.challengeType == Challenge.ChallengeType.curriculum || activeChallenge.challengeType == Challenge.ChallengeType.pathAssessment? "waiting" : "complete");
            }

            // The editor design is written onto the user record, except for quiz, talk-show and
            // reward challenges.
            if (designUID != "" && activeChallenge.challengeType != Challenge.ChallengeType.quiz && activeChallenge.challengeType != Challenge.ChallengeType.talkShow && activeChallenge.challengeType != Challenge.ChallengeType.reward)
            {
                activeChallenge.UserChallenge.designUID = designUID;
            }

            // Completing the practice challenge ends the onboarding phase.
            if (Onboarding.Instance.dummyCurriculumChallenge != null)
            {
                if (activeChallenge == Onboarding.Instance.dummyCurriculumChallenge)
                {
                    Onboarding.Instance.PhaseComplete();
                }
            }

            if( !string.IsNullOrEmpty(activeChallenge.UserChallenge.designUID))
            {
                designUID = activeChallenge.UserChallenge.designUID;
            }

            // Offline, the status stays local; records created offline are saved with isSynced
            // false.
            if (SocialManager.Instance.m_bIsConnectedToInternet)
            {
                SocialManager.Instance.UpdateUserChallenge(designUID, activeChallenge.Status, activeChallenge.id, null, -1, false, true, activeChallenge.UserChallenge.score, activeChallenge.UserChallenge.score2, activeChallenge.UserChallenge.score3, sessionUID);
            }

            // A completed challenge is flagged so CenteredOnChild runs its unlock animation.
            if (activeChallenge.Status == "complete")
            {
                activeChallenge.newlyCompleted = true;

                if (activeChallenge.challengeType == Challenge.ChallengeType.pathAssessment)
                {
                    TODOList.Instance.DidTask(TODOList.Objective.CompleteChallengeCourse);
                }
            }

            // Custom and daily challenges have no path card; for the others the card is refreshed,
            // and a reward card also plays its collect animation.
            if (activeChallenge.challengeType != Challenge.ChallengeType.custom && activeChallenge.challengeType != Challenge.ChallengeType.daily)
            {
                var card = GetPathCardById(activeChallenge.id);
                if (card != null)
                {
                    if (activeChallenge.challengeType == Challenge.ChallengeType.reward)
                    {
                        (card as PathRewardCard).VisuallyCollectReward();
                    }
                    card.ConfigureToStatus(ShapeManager.Instance.isEditorEnabled);
                }
            }
            if(activeChallenge.UserChallenge != null )
            {
                activeChallenge.UserChallenge.Save();
            }
        }

        /// <summary>
        /// Advances the count and animates the current challenge's card completion.
        /// </summary>
        public void UpdateCompletedChallenge()
        {
            numCompleted++;

            _unlockCoroutine = StartCoroutine(CompleteChallenge(GetPathCardById(activeChallenge.id)));
        }


        /// <summary>
        /// Disables the reward's collider and hides the finger before granting, so the reward
        /// cannot be tapped twice.
        /// </summary>
        public void RewardClicked()
        {
            CompleteStepsHandler.Instance.standardRewardObject.GetComponent<BoxCollider>().enabled = false;
            CompleteStepsHandler.Instance.tappingFinger.SetActive(false);

            GrantActiveReward();
        }

        /// <summary>
        /// Completes the active challenge and grants its reward. Points are awarded on the server
        /// only when online; tokens are added through GainedTokens. runInBackground skips the sound
        /// and the explosion. Reward types other than points and tokens grant nothing here.
        /// </summary>
        public void GrantActiveReward(bool runInBackground = false)
        {
            if (activeChallenge != null)
            {
                string activeChallengeType = activeChallenge.challengeType == Challenge.ChallengeType.curriculum ? 
                    "Curriculum" : activeChallenge.challengeType == Challenge.ChallengeType.daily ? 
                    "Daily" : "Tutorial";
                
                AnalyticsManager.Instance.LogEvent("Challenge:" + activeChallengeType + ":Finish", activeChallenge.id);
            }

            switch (activeChallenge.rewardType)
            {
                case Challenge.RewardType.points:
                    {
                        CompleteActiveChallenge();
                        if (!runInBackground)
                        {
                            MasterAudio.PlaySoundAndForget("RewardPoints");
                            CompleteStepsHandler.Instance.ExplodeReward();
                        }

                        if (SocialManager.Instance.m_bIsConnectedToInternet)
                        {
                            // rewardValue must be a whole number string; any other value makes
                            // int.Parse throw.
                            SocialManager.Instance.AwardPoints("challenge", gameObject, false, int.Parse(activeChallenge.rewardValue));
                        }
                        break;
                    }
                case Challenge.RewardType.tokens:
                    {
                        CompleteActiveChallenge();
                        if (!runInBackground)
                        {
                            CompleteStepsHandler.Instance.ExplodeReward();
                            MasterAudio.PlaySoundAndForget("RewardTokens");
                        }
                        SocialManager.Instance.GainedTokens(int.Parse(activeChallenge.rewardValue));
                        // Reward-type challenges are done once the tokens are given, so the active
                        // challenge is cleared.
                        if (activeChallenge.challengeType == Challenge.ChallengeType.reward)
                        {
                            activeChallenge = null;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles replies for this object's requests, read from request_type; a result of 0 means
        /// failure.
        /// </summary>
        public void HandleReplies(Dictionary<string, object> aData)
        {
            string reply = (string)aData["request_type"];
            if (reply == "AwardPoints")
            {
                if ((int)aData["result"] == 0) //fail
                {
                    Debug.LogError("Failed AwardPoints call when collecting challenge reward");
                }
            }
            else if (reply == "GetCustomChallenge" || reply == "GetTrainingLabChallenge")
            {
                if ((int)aData["result"] != 0) //success
                {
                    Dictionary<string, object>[] challengeArray = (Dictionary<string, object>[])aData["challenge"];

                    if (challengeArray.Length > 0)
                    {
                        // Only the first challenge of the reply is parsed; a training-lab reply is
                        // stored in trainingLabChallenge, any other in customChallenges by id.
                        Challenge custom = ParseChallenge(challengeArray[0]);

                        if (custom != null)
                        {
                            if (reply == "GetTrainingLabChallenge")
                            {
                                trainingLabChallenge = custom;
                            }
                            else
                            {
                                if(!customChallenges.ContainsKey(custom.id))
                                {
                                    customChallenges.Add(custom.id, custom);
                                }
                                else
                                {
                                    customChallenges[custom.id] = custom;
                                }
                            }
                        }
                    }
                }

                // Cleared whether or not the request worked, so the waiting coroutines stop.
                _gettingCustomChallenge = false;
            }
        }

        /// <summary>
        /// Opens the checkpoint on one panel: password or account-link choice, class code entry,
        /// class code change, or already complete. Which one depends on forcePassword, whether a
        /// password was set, showClassCode, the school-user flag and the region.
        /// </summary>
        public void OpenCheckpointOfType(bool showClassCode, bool forcePassword = false)
        {
            AnalyticsManager.Instance.LogEvent("Checkpoint:Open");

            AnalyticsManager.Instance.LogScreen("checkpoint");
            ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(false);

            LoginManager.Instance.loginStep1.SetActive(false);

            bool isChinese = false;
            if (SocialManager.Instance.activeRegion == EnuRegion.China || SocialManager.Instance.activeRegion == EnuRegion.ChinaStaging)
            {
                isChinese = true;
            }

            // Coming from the challenge screen or the profile tab, the root and top bar are
            // hidden, the 3D camera is posed and the hero is shown.
            if (rootObject.activeSelf || HomeMenu.Instance.meTab.isSelected)
            {
                // This is the top bar with the "My Account" dropdown box
                rootObject.SetActive(false);
                HomeMenu.Instance.topBar.SetActive(false);

                // switch between character lighting depending if u're creating a new account, changing password, changing class or creating a new design
                if (!isChinese && (forcePassword || (SocialManager.Instance.WasPasswordSet() == false && showClassCode == false)))
                {
                    ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformDoYouUse[LoginManager.Instance.visibleIdx].position;
                    ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformDoYouUse[LoginManager.Instance.visibleIdx].rotation;
                }
                else
                {
                    ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformLetsCreate[LoginManager.Instance.visibleIdx].position;
                    ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformLetsCreate[LoginManager.Instance.visibleIdx].rotation;

                    ShowCheckpointHeroIcon(0);
                }

                checkpointPasswordBackButton[LoginManager.Instance.visibleIdx].SetActive(!LoginManager.Instance.creatingUser);

                ReferenceManagerSplash.Instance.home3DSceneCamera.orthographicSize = PerfManager.Instance.isSmallScreen ? 130 : 200;
                // ORing in the Hero layer bit adds it to the culling mask without removing others.
                ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask |= 1 << LayerMask.NameToLayer("Hero");
                HeroEditor.Instance.SetHeroParentWithSpin(false, true);
                ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);

                // The checkpoint challenge is the loaded challenge whose English title is
                // "CHECKPOINT", or null.
                activeChallenge = GetCheckpointChallenge();
            }

            checkpointNoPassword.SetActive(false);

            checkpointRealNamePanel.SetActive(false);

            checkpointDoYouUse.SetActive(false);
            checkpointDoYouUseLoading[LoginManager.Instance.visibleIdx].SetActive(false);

            // If u hit logout last time, then u're forced to create a password
            // If u've skipped the QR code, then u wouldve had set a password
            // Once u force the password for yourself u can also tick a checkbox to always open with forcePassword=true
            if (forcePassword || (SocialManager.Instance.WasPasswordSet() == false && showClassCode == false))
            {
                alreadySafe.SetActive(false);
                checkpointClassCode.SetActive(false);

                checkpointPassword.SetActive(false);

                // In the China regions the password panel opens directly, with both inputs
                // emptied.
                if (isChinese)
                {
                    checkpointNoPassword.SetActive(false);

                    UpdatePanel(checkpointPasswordInput, checkpointPasswordHeader, checkpointPasswordSubHeader, "CheckpointPasswordHeader", "CheckpointPasswordSubHeader", new Color(0, 173, 168) / 255f, checkpointPasswordInput2);

                    checkpointPasswordErrorMsg[LoginManager.Instance.visibleIdx].SetActive(false);
                    checkpointPassword.SetActive(true);
                    checkpointPasswordLoading[LoginManager.Instance.visibleIdx].SetActive(false);
                }
                else
                {
                    // Other regions first ask which account to link, with the username put in
                    // place of <arg>.
                    checkpointDoYouUseLabel[LoginManager.Instance.visibleIdx].text = LanguageManager.Instance.GetTextValue("LoginUserTypeHeader").Replace("<arg>", SocialManager.Instance.m_sUsername);
                    checkpointDoYouUse.SetActive(true);

                    LoginManager.Instance.SetUpMoreOptionsButtons();

                    // A promo login button is shown only when LoginManager has a promo label; it
                    // copies that button's text and texture and adds the login handler for the
                    // label.
                    if (!string.IsNullOrEmpty(LoginManager.Instance.PromoSSOLabel))
                    {
                        _promoSSOButton[LoginManager.Instance.visibleIdx].displayText.text =
                            LoginManager.Instance.GetPromoSSOButton().displayText.text;
                        _promoSSOButton[LoginManager.Instance.visibleIdx].texture.mainTexture =
                            LoginManager.Instance.GetPromoSSOButton().texture.mainTexture;

                        switch (LoginManager.Instance.PromoSSOLabel)
                        {
                            case "uaemoe":
                                // EventDelegate.Add skips a handler already in onClick, so repeat
                                // opens keep a single handler.
                                EventDelegate.Add(_promoSSOButton[LoginManager.Instance.visibleIdx].GetComponent<UIButton>().onClick, new EventDelegate(this, "LinkToUAEMOEPressed"));
                                break;

                            case "uaeese":
                                EventDelegate.Add(_promoSSOButton[LoginManager.Instance.visibleIdx].GetComponent<UIButton>().onClick, new EventDelegate(LoginManager.Instance, "LoginWithUAEESE"));
                                break;

                            case "sadept":
                                EventDelegate.Add(_promoSSOButton[LoginManager.Instance.visibleIdx].GetComponent<UIButton>().onClick, new EventDelegate(this, "LinkToSADoEPressed"));
                                break;

                            case "nswdept":
                                EventDelegate.Add(_promoSSOButton[LoginManager.Instance.visibleIdx].GetComponent<UIButton>().onClick, new EventDelegate(this, "LinkToMicrosoftPressed"));
                                break;
                        }
                    }
                    else
                    {
                        _promoSSOButton[LoginManager.Instance.visibleIdx].gameObject.SetActive(false);
                    }

                    ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformDoYouUse[LoginManager.Instance.visibleIdx].position;
                    ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformDoYouUse[LoginManager.Instance.visibleIdx].rotation;
                }
            }
            else if (UserSettings.Instance.IsSchoolUser == false) // If u're a school u dont have a Class code...
            {
                alreadySafe.SetActive(false);

                HideErrors();

                checkpointPassword.SetActive(false);

                UpdatePanel(checkpointClassCodeInput, checkpointClassCodeHeaderLabel, checkpointClassCodeSubHeaderLabel, "CheckpointEnterCodeHeader", "CheckpointEnterCodeSubHeader", new Color(0, 173, 168) / 255f);

                checkpointClassCode.SetActive(true);
                checkpointClassCodeSkipButton[LoginManager.Instance.visibleIdx].SetActive(true);
            }
            else if (showClassCode)
            {
                alreadySafe.SetActive(false);

                HideErrors();

                checkpointPassword.SetActive(false);

                UpdatePanel(checkpointClassCodeInput, checkpointClassCodeHeaderLabel, checkpointClassCodeSubHeaderLabel, "CheckpointChangeCodeHeader", "CheckpointChangeCodeSubHeader", new Color(0, 173, 168) / 255f);

                checkpointClassCode.SetActive(true);
                checkpointClassCodeSkipButton[LoginManager.Instance.visibleIdx].SetActive(false);
            }
            else
            {
                AnalyticsManager.Instance.LogEvent("Checkpoint:Open:AlreadyComplete");

                HideErrors();

                checkpointClassCode.SetActive(false);

                checkpointPassword.SetActive(false);

                alreadySafe.SetActive(true);
            }

            checkpointRoot.SetActive(true);
        }

        /// <summary>
        /// Switches from the account-link choice to the password panel with emptied inputs, focuses
        /// the first input and shows the question mark.
        /// </summary>
        public void ChoosePasswordButtonPressed()
        {
            checkpointPassword.SetActive(false);
            checkpointDoYouUse.SetActive(false);

            UpdatePanel(checkpointPasswordInput, checkpointPasswordHeader, checkpointPasswordSubHeader, "CheckpointPasswordHeader", "CheckpointPasswordSubHeader", new Color(0, 173, 168) / 255f, checkpointPasswordInput2);

            checkpointPasswordErrorMsg[LoginManager.Instance.visibleIdx].SetActive(false);
            checkpointPassword.SetActive(true);
            checkpointPasswordInput[LoginManager.Instance.visibleIdx].isSelected = true;
            checkpointPasswordLoading[LoginManager.Instance.visibleIdx].SetActive(false);

            ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformLetsCreate[LoginManager.Instance.visibleIdx].position;
            ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformLetsCreate[LoginManager.Instance.visibleIdx].rotation;

            ShowCheckpointHeroIcon(0);
        }

        private Challenge GetCheckpointChallenge()
        {
            foreach (Challenge challenge in challenges)
            {
                if (challenge.englishTitle == "CHECKPOINT")
                {
                    return challenge;
                }
            }

            return null;
        }

        /// <summary>
        /// Empties the input (and the second input if given) and sets the header and sub-header for
        /// the visible layout; the header takes the given colour.
        /// </summary>
        public void UpdatePanel(UIInput[] input, UILabel[] header, UILabel[] subHeader, string headerKey, string subHeaderKey, Color colour, UIInput[] input2 = null)
        {
            input[LoginManager.Instance.visibleIdx].value = string.Empty;
            if (input2 != null)
            {
                input2[LoginManager.Instance.visibleIdx].value = string.Empty;
            }

            header[LoginManager.Instance.visibleIdx].text = LanguageManager.Instance.GetTextValue(headerKey);
            header[LoginManager.Instance.visibleIdx].color = colour;

            UILabel label = subHeader[LoginManager.Instance.visibleIdx];
            string text = LanguageManager.Instance.GetTextValue(subHeaderKey);

            // Arabic sub-headers are re-wrapped to the label's width and Arabic font size.
            if (ArabicFixer.IsCurrentLanguageArabic)
            {
                label.text = ArabicFixer.GetCorrectMultiLineText(text, label.width, label.bitmapFont,
                    label.ArabicFontSize);
            }
            else
            {
                label.text = text;
            }
        }

        /// <summary>
        /// Closes the checkpoint and returns to where it came from: the challenge tab for a new
        /// user, the profile for the profile tab, otherwise the challenge screen with refilled
        /// cards, leaving for the world if it was visible.
        /// </summary>
        public void CloseCheckpoint()
        {
            activeChallenge = null;
            checkpointRoot.SetActive(false);

            ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask |= 1 << LayerMask.NameToLayer("Hero");
            HomeMenu.Instance.topBar.SetActive(true);

            if (LoginManager.Instance.creatingUser)
            {
                HomeMenu.Instance.ChallengeTabSelected(false, false);
                HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.challengeTab);
            }
            else if (HomeMenu.Instance.meTab.isSelected)
            {
                UserSettings.Instance.profileMasterPanel.SetActive(true);
                HeroEditor.Instance.SetHeroParentWithSpin(true);
            }
            else
            {
                rootObject.SetActive(true);
                FillChallenges();
                if (IsoWorld.Instance.visible)
                {
                    ExitChallengeMap();
                }
            }
        }


        /// <summary>
        /// Icon 0 shows the question mark with the "whatever" animation; any other value shows the
        /// exclamation point with "defeated".
        /// </summary>
        public void ShowCheckpointHeroIcon(int icon) // 0 = ?, 1 = !
        {
            ReferenceManagerSplash.Instance.editorHero.GetComponent<Animator>().CrossFade(icon == 0 ? "whatever" : "defeated", 0.25f);

            int idx = LoginManager.Instance.visibleIdx;
            GameObject showObject = icon == 0 ? checkpointQuestionMark[idx] : checkpointExclamationPoint[idx];

            if(icon == 0)
            {
                checkpointExclamationPoint[idx].SetActive(false);
            }
            else
            {
                checkpointQuestionMark[idx].SetActive(false);
            }

            // The scale is reset and any running tween stopped, so repeated calls restart the
            // pop-in from zero.
            showObject.transform.localScale = Vector3.zero;
            iTween.Stop(showObject);
            showObject.SetActive(true);
            iTween.ScaleTo(showObject, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));
        }

        public void CheckpointQrCodePressed()
        {
            AnalyticsManager.Instance.LogEvent("Checkpoint:ClassCode:QR");
            StartCoroutine(ShowQrCodeIfAllowed());
            
        }

        /// <summary>
        /// While camera permission is unchecked or denied, a loading indicator covers the
        /// permission request. Once the camera is allowed, the scanner view replaces the class code
        /// panel and the world is hidden.
        /// </summary>
        public IEnumerator ShowQrCodeIfAllowed()
        {
            if (!CameraPermission.hasCheckedCameraPermission|| !CameraPermission.isCameraAllowed)
            {
                GameObject loadingIndicator = PopupManager.CreateLoadingIndicator(ReferenceManagerSplash.Instance.popupHighRoot.gameObject, true);
                yield return StartCoroutine(LoginManager.Instance.ShowQrCode());
                Destroy(loadingIndicator);
            }
            else
            {
                //Just call show Qr code since this will just use the latest cached result
                yield return StartCoroutine(LoginManager.Instance.ShowQrCode());
            }


            if (CameraPermission.isCameraAllowed)
            {
                ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(true);

                checkpointClassCodeLoadingPanel[LoginManager.Instance.visibleIdx].SetActive(true);
                checkpointClassCode.SetActive(false);

                checkpointQuestionMark[LoginManager.Instance.visibleIdx].SetActive(false);
                checkpointExclamationPoint[LoginManager.Instance.visibleIdx].SetActive(false);

                IsoWorld.Instance.isoWorldRoot.SetActive(false);
            }
        }

        /// <summary>
        /// Sends the typed class code when the panel is open and the code is not empty;
        /// ClassCodeResponse receives the result.
        /// </summary>
        public void CheckpointSubmitClassCode()
        {
            AnalyticsManager.Instance.LogEvent("Checkpoint:ClassCode:Submit");

            string classCode = string.Empty;

            if (checkpointClassCode.activeSelf)
            {
                classCode = checkpointClassCodeInput[LoginManager.Instance.visibleIdx].value;
            }

            if (classCode != string.Empty)
            {
                if (checkpointClassCode.activeSelf)
                {
                    checkpointClassCodeLoadingPanel[LoginManager.Instance.visibleIdx].SetActive(true);
                }

                SocialManager.Instance.VerifyClassCode(classCode, HandleSocialEvents.Instance.gameObject);
            }
        }

        /// <summary>
        /// Cancels scanning, restores the class code panel, and shows the world again if the
        /// checkpoint is still open.
        /// </summary>
        public void BackFromQrButtonPressed()
        {
            AnalyticsManager.Instance.LogEvent("Checkpoint:ClassCode:CancelQR");

            ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(false);
            LoginManager.Instance.DestroyQrObject();
            checkpointClassCode.SetActive(true);
            checkpointClassCodeLoadingPanel[LoginManager.Instance.visibleIdx].SetActive(false);

            if (CheckpointActive)
            {
                IsoWorld.Instance.isoWorldRoot.SetActive(true);
            }
        }

        /// <summary>
        /// Success moves on to the real-name panel filled with the given name. Failure shows an
        /// error header on the class code panel if it is open, and the exclamation point.
        /// </summary>
        public void ClassCodeResponse(bool success, string realName = "")
        {
            checkpointClassCodeLoadingPanel[LoginManager.Instance.visibleIdx].SetActive(false);

            if (success)
            {
                AnalyticsManager.Instance.LogEvent("Checkpoint:ClassCode:AddedCode");

                checkpointClassCode.SetActive(false);

                LoginManager.Instance.ResetRealNamePanel(realName);
                checkpointRealNamePanel.SetActive(true);
            }
            else
            {
                AnalyticsManager.Instance.LogEvent("Checkpoint:ClassCode:FailedCode");

                if (checkpointClassCode.activeSelf)
                {
                    checkpointClassCodeHeaderLabel[LoginManager.Instance.visibleIdx].text = LanguageManager.Instance.GetTextValue("PopupTitleStlDownload");
                    checkpointClassCodeHeaderLabel[LoginManager.Instance.visibleIdx].color = new Color(239, 55, 66) / 255f;

                    checkpointClassCodeSubHeaderLabel[LoginManager.Instance.visibleIdx].text = LanguageManager.Instance.GetTextValue("CheckpointEnterCodeSubHeaderError");
                }

                ShowCheckpointHeroIcon(1);
            }
        }

        public void SubmitRealName()
        {
            LoginManager.Instance.SubmitRealName();
        }

        public void BackFromRealName()
        {
            UpdatePanel(checkpointClassCodeInput, checkpointClassCodeHeaderLabel, checkpointClassCodeSubHeaderLabel, "CheckpointEnterCodeHeader", "CheckpointEnterCodeSubHeader", new Color(0, 173, 168) / 255f);
            checkpointClassCode.SetActive(true);
        }

        /// <summary>
        /// Skips the class code: a new user finishes account creation; anyone else leaves the
        /// checkpoint.
        /// </summary>
        public void DontHaveProductKeyPressed()
        {
            AnalyticsManager.Instance.LogEvent("Checkpoint:ClassCode:DontHave");

            checkpointClassCode.SetActive(false);

            if (LoginManager.Instance.creatingUser)
            {
                LoginManager.Instance.OnCreatedUser();
            }
            else
            {
                CloseCheckpoint();
            }
        }

        /// <summary>
        /// Shows the skip-password confirmation in place of the password panel.
        /// </summary>
        public void SkipPasswordPressed()
        {
            HideErrors();

            checkpointPassword.SetActive(false);

            checkpointNoPassword.SetActive(true);

            ShowCheckpointHeroIcon(0);
        }

        public void ConfirmSkipPassword()
        {
            AnalyticsManager.Instance.LogEvent("Checkpoint:Password:ConfirmSkip");
            ShowClassFlowIfNeeded();
        }

        /// <summary>
        /// After the password step, chooses the class flow. Detected classes send online non-school
        /// users outside the UAE regions to the detected-class panel; a known IP opens the class
        /// code panel; otherwise the user finishes creation or the checkpoint closes.
        /// </summary>
        public void ShowClassFlowIfNeeded(Dictionary<string, object> aData = null)
        {
            // A reply carrying an UnlockCode goes straight to the last branch.
            bool isSpecVerify = aData != null && aData.ContainsKey("UnlockCode");
            if (!isSpecVerify && SocialManager.Instance.activeRegion != EnuRegion.UAE && SocialManager.Instance.activeRegion != EnuRegion.UAEStaging && SocialManager.Instance.m_bIsConnectedToInternet && LoginManager.Instance._detectedClasses.Count() > 0 && !UserSettings.Instance.IsSchoolUser)
            {
                checkpointRoot.SetActive(false);

                ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(true);
                LoginManager.Instance.loginStep1.SetActive(true);
                LoginManager.Instance.ipDetectedPanel.SetActive(true);
            }
            else if (!isSpecVerify && SocialManager.Instance.m_bIsConnectedToInternet && LoginManager.Instance.detectedKnownIp && !UserSettings.Instance.IsSchoolUser)
            {
                OpenCheckpointOfType(true);
            }
            else
            {
                if (isSpecVerify)
                {
                    // The unlock code is copied under CodeUID before the data is handed to the
                    // verify reply handler.
                    aData["CodeUID"] = aData["UnlockCode"];
                    HandleSocialEvents.Instance.VerifyCodeReply(aData);
                }

                if (LoginManager.Instance.creatingUser)
                {
                    MakerAssets.Instance.SetLocalUserInfo(false);
                    LoginManager.Instance.OnCreatedUser();
                }
                else
                {
                    CloseCheckpoint();
                }
            }
        }

        public void BackToAddPassword()
        {
            checkpointPasswordErrorMsg[LoginManager.Instance.visibleIdx].SetActive(false);

            checkpointNoPassword.SetActive(false);

            UpdatePanel(checkpointPasswordInput, checkpointPasswordHeader, checkpointPasswordSubHeader, "CheckpointPasswordHeader", "CheckpointPasswordSubHeader", new Color(0, 173, 168) / 255f, checkpointPasswordInput2);

            checkpointPassword.SetActive(true);
            checkpointPasswordLoading[LoginManager.Instance.visibleIdx].SetActive(false);
        }

        /// <summary>
        /// In China the checkpoint closes, since there is no account-link panel there; elsewhere
        /// the account-link panel returns with its camera pose.
        /// </summary>
        public void BackToDoYouUse()
        {
            bool isChinese = false;
            if (SocialManager.Instance.activeRegion == EnuRegion.China || SocialManager.Instance.activeRegion == EnuRegion.ChinaStaging)
            {
                isChinese = true;
            }

            if (isChinese)
            {
                CloseCheckpoint();
                return;
            }
            
            checkpointPassword.SetActive(false);
            checkpointDoYouUse.SetActive(true);

            ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformDoYouUse[LoginManager.Instance.visibleIdx].position;
            ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformDoYouUse[LoginManager.Instance.visibleIdx].rotation;

            checkpointQuestionMark[LoginManager.Instance.visibleIdx].SetActive(false);
            checkpointExclamationPoint[LoginManager.Instance.visibleIdx].SetActive(false);
        }

        /// <summary>
        /// Switches both password inputs between plain and hidden text and redraws their labels.
        /// </summary>
        public void CheckpointShowPasswordToggled(UIButtonSelectable showButton)
        {
            if (showButton.isSelected == true)
            {
                checkpointPasswordInput[LoginManager.Instance.visibleIdx].inputType = UIInput.InputType.Standard;
                checkpointPasswordInput2[LoginManager.Instance.visibleIdx].inputType = UIInput.InputType.Standard;
            }
            else
            {
                checkpointPasswordInput[LoginManager.Instance.visibleIdx].inputType = UIInput.InputType.Password;
                checkpointPasswordInput2[LoginManager.Instance.visibleIdx].inputType = UIInput.InputType.Password;
            }

            checkpointPasswordInput[LoginManager.Instance.visibleIdx].UpdateLabel();
            checkpointPasswordInput2[LoginManager.Instance.visibleIdx].UpdateLabel();
        }

        /// <summary>
        /// Rejects passwords under 4 characters, and passwords equal to the username ignoring case
        /// (username Sam, password sam); otherwise sends the change and shows the loading
        /// indicator.
        /// </summary>
        public void CheckpointPasswordSubmit()
        {
            if (checkpointPasswordInput[LoginManager.Instance.visibleIdx].value == string.Empty || checkpointPasswordInput[LoginManager.Instance.visibleIdx].value.Length < 4)
            {
                string errText = LanguageManager.Instance.GetTextValue("ErrorPasswordTooShort");
                checkpointPasswordErrorMsg[LoginManager.Instance.visibleIdx].GetComponentInChildren<UILabel>(true).text = errText;
                checkpointPasswordErrorMsg[LoginManager.Instance.visibleIdx].SetActive(true);

            }
            else if (checkpointPasswordInput[LoginManager.Instance.visibleIdx].value.ToLower().Equals(SocialManager.Instance.m_sUsername.ToLower()))
            {
                string errText = LanguageManager.Instance.GetTextValue("PasswordSameAsUsernameMsg");
                if (ArabicFixer.IsCurrentLanguageArabic)
                {
                    UILabel label = checkpointPasswordErrorMsg[LoginManager.Instance.visibleIdx].GetComponentInChildren<UILabel>(true);
                    errText = ArabicFixer.GetCorrectMultiLineText(errText, label.width, label.font,
                        label.ArabicFontSize);
                }

                checkpointPasswordErrorMsg[LoginManager.Instance.visibleIdx].GetComponentInChildren<UILabel>(true).text = errText;
                checkpointPasswordErrorMsg[LoginManager.Instance.visibleIdx].SetActive(true);
                return;
            }
            else
            {
                checkpointPasswordLoading[LoginManager.Instance.visibleIdx].SetActive(true);

                AnalyticsManager.Instance.LogEvent("Checkpoint:Password:Submit");
                SocialManager.Instance.ChangePassword(checkpointPasswordInput[LoginManager.Instance.visibleIdx].value, HandleSocialEvents.Instance.gameObject);
            }
        }

        public void CheckpointPasswordInputChanged()
        {
            checkpointPasswordErrorMsg[LoginManager.Instance.visibleIdx].SetActive(false);
        }

        /// <summary>
        /// A header whose red channel is above zero is in the error state, since the normal header
        /// colour has a red of zero; only then are the header texts and question mark restored. The
        /// mismatch error is always hidden.
        /// </summary>
        public void HideErrors()
        {
            if (checkpointPasswordHeader[LoginManager.Instance.visibleIdx].color.r > 0f)
            {
                checkpointPasswordHeader[LoginManager.Instance.visibleIdx].text = LanguageManager.Instance.GetTextValue("CheckpointPasswordHeader");
                checkpointPasswordHeader[LoginManager.Instance.visibleIdx].color = new Color(0, 173, 168) / 255f;

                checkpointPasswordSubHeader[LoginManager.Instance.visibleIdx].text = LanguageManager.Instance.GetTextValue("CheckpointPasswordSubHeader");

                ShowCheckpointHeroIcon(0);
            }

            passwordMismatchErrors[LoginManager.Instance.visibleIdx].SetActive(false);
        }

        /// <summary>
        /// Success continues to the class flow; on failure only the loading indicator and input
        /// selection are cleared here.
        /// </summary>
        public void AddPasswordResponse(bool success)
        {
            checkpointPasswordLoading[LoginManager.Instance.visibleIdx].SetActive(false);
            UIInput.selection = null;

            if (success)
            {
                AnalyticsManager.Instance.LogEvent("Checkpoint:Password:Set");
                ShowClassFlowIfNeeded();
            }
        }

        public void BackFromEnterPasswordPressed()
        {
            HideErrors();

            checkpointPassword.SetActive(false);

            CloseCheckpoint();
        }

        /// <summary>
        /// A new user with detected classes returns to the detected-class panel, and without them
        /// to the password step; anyone else closes the checkpoint, and the dashboard button is
        /// shown for teachers.
        /// </summary>
        public void BackFromEnterClassCodePressed()
        {
            if (LoginManager.Instance.creatingUser)
            {
                if (LoginManager.Instance._detectedClasses.Count() > 0)
                {
                    checkpointRoot.SetActive(false);

                    ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(true);
                    LoginManager.Instance.loginStep1.SetActive(true);
                    LoginManager.Instance.ipDetectedPanel.SetActive(true);
                }
                else
                {
                    OpenCheckpointOfType(false, true);
                }
            }
            else
            {
                CloseCheckpoint();
                UserSettings.Instance.dashboardButton.SetActive(SocialManager.Instance.isTeacher);
            }
        }

        /// <summary>
        /// Turns the loading indicators of every layout on or off, pausing the visible layout's
        /// prompt while loading.
        /// </summary>
        public void ToggleDoYouUseLoadingIndicators(bool show)
        {
            foreach (GameObject go in checkpointDoYouUseLoading)
            {
                go.SetActive(show);
            }

            if (show)
            {
                checkpointDoYouUsePrompt[LoginManager.Instance.visibleIdx].ManualPause();
            }
            else
            {
                checkpointDoYouUsePrompt[LoginManager.Instance.visibleIdx].ManualResume();
            }
        }

        /// <summary>
        /// Each link button logs its event, starts its provider's login with true and hides the
        /// loading indicators.
        /// </summary>
        public void LinkToApplePressed()
        {
            AnalyticsManager.Instance.LogEvent("Checkpoint:LinkTo:Apple");

            AppleOAuth2.LoginWithAppleOAuth2(true);
            ToggleDoYouUseLoadingIndicators(false);
        }

        public void LinkToCleverPressed()
        {
            AnalyticsManager.Instance.LogEvent("Checkpoint:LinkTo:Clever");

            CleverOAuth2.LoginWithCleverOAuth2(true);
            ToggleDoYouUseLoadingIndicators(false);
        }

        public void LinkToGooglePressed()
        {
            AnalyticsManager.Instance.LogEvent("Checkpoint:LinkTo:Google");

            GoogleOAuth2.LoginWithGoogleOAuth2(true);
            ToggleDoYouUseLoadingIndicators(false);
        }

        public void LinkToMicrosoftPressed()
        {
            AnalyticsManager.Instance.LogEvent("Checkpoint:LinkTo:Microsoft");

            MicrosoftOAuth2.LoginWithMicrosoftOAuth2(true);
            ToggleDoYouUseLoadingIndicators(false);
        }

        public void LinkToUAEMOEPressed()
        {
            AnalyticsManager.Instance.LogEvent("Checkpoint:LinkTo:UAEMOE");

            UAEMOEOAuth2.LoginWithUAEMOEOAuth2(true);
            ToggleDoYouUseLoadingIndicators(false);
        }

        /// <summary>
        /// Uses the same login call as LinkToMicrosoftPressed, with its own analytics event.
        /// </summary>
        public void LinkToSADoEPressed()
        {
            AnalyticsManager.Instance.LogEvent("Checkpoint:LinkTo:SADoE");

            MicrosoftOAuth2.LoginWithMicrosoftOAuth2(true);
            ToggleDoYouUseLoadingIndicators(false);
        }

        /// <summary>
        /// Replaces the link buttons with the extra provider buttons, moved into the visible panel
        /// 62 units apart starting at its first child: the first at that position, the second 62
        /// lower, the third 124 lower.
        /// </summary>
        public void MoreOptionsButtonPressed()
        {
            foreach (GameObject button in linkWithButtons)
            {
                button.SetActive(false);
            }

            LoginManager.Instance.SetUpMoreOptionsButtons();

            int count = 0;
            Vector3 offset = new Vector3(0, 62, 0);
            Vector3 pos = moreOptionsPanel[LoginManager.Instance.visibleIdx].transform.GetChild(0).localPosition;

            foreach (KeyValuePair<string, OAuthButtonTemplate> spawnedButton in LoginManager.Instance.moreOAuthServicesSpawnedButtons)
            {
                spawnedButton.Value.transform.SetParent(moreOptionsPanel[LoginManager.Instance.visibleIdx].transform);
                spawnedButton.Value.transform.localPosition = pos - offset * (count);
                NGUITools.SetChildLayer(spawnedButton.Value.transform, LayerMask.NameToLayer("Popups"));
                spawnedButton.Value.labelScrollerPanel.depth = 51;
                count++;
            }

            moreOptionsPanel[LoginManager.Instance.visibleIdx].SetActive(true);
        }

        /// <summary>
        /// Shows the standard link buttons again and hides the options panel.
        /// </summary>
        public void CloseMoreOptionsButtonPressed()
        {
            foreach (GameObject button in linkWithButtons)
            {
                button.SetActive(true);
            }

            moreOptionsPanel[LoginManager.Instance.visibleIdx].SetActive(false);
        }

        public void LinkToWeChatPressed()
        {
        }

        public void CheckpointUserLinkedError(string username)
        {
            checkpointDoYouUse.SetActive(true);
            ToggleDoYouUseLoadingIndicators(false);

            LanguageManager lm = LanguageManager.Instance;
            // The username is wrapped in colour markup so it stands out in the message.
            string errorText = lm.GetTextValue("CheckpointAccountLinkedError").Replace("<arg>", "[c][F27B7D]" + username + "[-][/c]");
            PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleStlDownload"), errorText, lm.GetTextValue("ButtonOk"), null, string.Empty);
        }

        /// <summary>
        /// Completes the active challenge when the reward reply arrives, and updates the reward
        /// panel if it is open.
        /// </summary>
        public void RewardResponseReceived()
        {
            CompleteActiveChallenge();

            if (CompleteStepsHandler.Instance.standardRewardPanel.activeSelf)
            {
                CompleteStepsHandler.Instance.RewardReceived();
            }
        }

        /// <summary>
        /// Slides the polaroid away and flies a capsule along its path; CapsulePathComplete runs at
        /// the end and uses the stored mesh.
        /// </summary>
        public void ShowMeshReward(DataModelMesh dataModelMesh)
        {
            iTween.MoveTo(ReferenceManagerStart.Instance.polaroidObject, iTween.Hash("position", ReferenceManagerStart.Instance.polaroidOffScreen.localPosition, "islocal", true, "time", 0.75f, "easetype", "easeInSine"));
            _capsule = Instantiate(LevelUpStinger.Instance.capsulePrefab, capsuleSpawnPosition.position, LevelUpStinger.Instance.capsulePrefab.transform.rotation);
            _capsule.layer = LayerMask.NameToLayer("Popups");

            foreach (Transform child in _capsule.transform)
            {
                child.gameObject.layer = LayerMask.NameToLayer("Popups");
            }

            iTween.MoveTo(_capsule, iTween.Hash("path", iTweenPath.GetPath("capsule_reward_path"), "movetopath", false, "time", 1.5f, "easetype", "easeOutQuad", "oncomplete", "CapsulePathComplete", "oncompletetarget", gameObject));

            _meshToAward = dataModelMesh;
        }

        /// <summary>
        /// Opens the capsule, shows the mesh spinning at the reward position, adds it to the shape
        /// library and the user's tag categories, and unlocks it in the shape grids.
        /// </summary>
        IEnumerator CapsulePathComplete()
        {
            iTween.RotateBy(_capsule.transform.Find("top").gameObject, iTween.Hash("x", 0.2f, "islocal", true, "time", 1f));
            yield return new WaitForSeconds(0.5f);

            DataModelShape shapeData = DataModelShape.CreateShape(_meshToAward.uniqueID, "", Vector3.zero, Vector3.one, -1, -1);

            _shapeRewardObject = new GameObject(_meshToAward.meshName);
            ViewShape view = _shapeRewardObject.AddComponent<ViewShape>();
            view.SetupView(shapeData, 0f, false, true, false, true, false);
            _shapeRewardObject.GetComponent<Renderer>().material = LevelUpStinger.Instance.rewardShapeMaterial;
            _shapeRewardObject.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _shapeRewardObject.GetComponent<Renderer>().reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

            Bounds shapeBounds = view.GetBound(true);
            // Scales the shape so its largest side becomes 0.75: bounds of 2 × 1 × 0.5 give a
            // scale of 0.375.
            float scale = 0.75f / Mathf.Max(new[] { shapeBounds.size.x, shapeBounds.size.y, shapeBounds.size.z });

            _shapeRewardObject.transform.localScale = Vector3.one * scale;
            _shapeRewardObject.transform.rotation = Quaternion.Euler(45, 0, 0);
            _shapeRewardObject.transform.position = shapeRewardPositionTransform.position;

            iTween.RotateBy(_shapeRewardObject, iTween.Hash("z", 1, "time", 10, "islocal", true, "easetype", "linear", "looptype", "loop"));

            // The new mesh goes first in each category list; a user tag without a category creates
            // one, and the user categories are refreshed.
            if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey("_shape_library"))
            {
                HandleSocialEvents.Instance.meshInCategoriesIds["_shape_library"].Insert(0, _meshToAward.uniqueID);
            }

            bool refreshUserCategories = false;

            foreach (DataModel.DataModelTag tag in _meshToAward.tagDatas)
            {
                if (tag.userID == SocialManager.Instance.m_nUserID)
                {
                    if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(tag.text))
                    {
                        HandleSocialEvents.Instance.meshInCategoriesIds[tag.text].Insert(0, _meshToAward.uniqueID);
                    }
                    else
                    {
                        HandleSocialEvents.Instance.meshInCategoriesIds.Add(tag.text, new List<string> { _meshToAward.uniqueID });
                        refreshUserCategories = true;
                    }
                }
            }

            if (refreshUserCategories)
            {
                ShapePanelManager.Instance.RefreshUserCategories();
            }

            ShapeExplorer.Instance.UnlockShapeInGrids(_meshToAward.uniqueID, true);

            _meshToAward = null;

            awaitingMeshReward = false;
        }

        public void ClearMeshReward()
        {
            if (_shapeRewardObject != null)
            {
                Destroy(_shapeRewardObject);
            }

            if (_capsule != null)
            {
                Destroy(_capsule);
            }
        }
        
        /// <summary>
        /// A design used by the daily challenge is cleared there and nothing else happens.
        /// Otherwise its stored user records are deleted, and each loaded challenge drops its first
        /// record with that design.
        /// </summary>
        public void RemoveDesignFromAnyChallenges(string designUID)
        {
            Challenge dailyChallenge = MakerAssets.Instance.GetDailyChallenge();

            if (dailyChallenge.UserDesignUID == designUID)
            {
                ClearUserDesignFromChallenge(dailyChallenge);
                return;
            }

            MakerAssets.Instance.DeleteUserChallengeWithDesignUid(designUID);

            foreach (Challenge challenge in challenges)
            {
                foreach (UserChallenge uc in challenge.userChallenges)
                {
                    if (uc.designUID == designUID)
                    {
                        challenge.userChallenges.Remove(uc);
                        AnalyticsManager.Instance.LogEvent("Challenge:DeleteDesign");
                        // Leaving the inner loop right after Remove is needed, since continuing to
                        // enumerate a List after it changes throws InvalidOperationException.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the user's status but clears the design UID, locally and, when online, on the
        /// server.
        /// </summary>
        public void ClearUserDesignFromChallenge(Challenge challenge)
        {
            if (challenge.UserChallenge != null)
            {
                MakerAssets.Instance.UpdateUserChallenge(challenge, SocialManager.Instance.m_nUserID, "", challenge.UserChallenge.status);

                if (SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    SocialManager.Instance.UpdateUserChallenge("", challenge.UserChallenge.status, challenge.id, HandleSocialEvents.Instance.gameObject);
                }
            }
        }

        /// <summary>
        /// Shows the active challenge's title and resets the polaroids, requests designs tagged
        /// with the challenge, and animates the polaroids into place.
        /// </summary>
        public void ShowChallengeGallery()
        {
            iTween.Stop(galleryRootObject, true);

            if (ArabicFixer.IsCurrentLanguageArabic)
            {
                string text = ArabicFixer.Fix(activeChallenge.title, true);
                text = ArabicFixer.GetCorrectMultiLineText(text, galleryTitleLabel.width, galleryTitleLabel.bitmapFont,
                    galleryTitleLabel.ArabicFontSize);
                galleryTitleLabel.text = text;
                galleryTitleLabel.alignment = NGUIText.Alignment.Right;
            }
            else
            {
                galleryTitleLabel.alignment = originalGalleryTitleAlignment;
                galleryTitleLabel.text = activeChallenge.title;
            }

            for (int i = 0; i < challengePolaroids.Length; i++)
            {
                challengePolaroids[i].transform.localPosition = _initalPolaroidLocalPositions[i];
                challengePolaroids[i].transform.localRotation = Quaternion.identity;
                challengePolaroids[i].Clear();
                challengePolaroids[i].gameObject.SetActive(true);
            }

            galleryRootObject.SetActive(true);

            // Up to one design per polaroid is requested under the challenge's tag;
            // FillChallengeGallery receives them.
            SocialManager.Instance.GetMatchingLevels("_challenge" + activeChallenge.id.ToString(), -1, -1, false, -1, false, challengePolaroids.Length, 0, "effort", "desc", "", false, false, HandleSocialEvents.Instance.gameObject, "challenge" + activeChallenge.id.ToString());

            for(int i = 0; i < challengePolaroids.Length; i++)
            {
                // Polaroids start 0.15 seconds apart and rotate 0.25 seconds after their move
                // begins; polaroid 3 moves at 0.45 seconds and rotates at 0.7.
                float delay = i * 0.15f;

                iTween.MoveTo(challengePolaroids[i].gameObject, iTween.Hash("position", polaroidTargetTransforms[i].localPosition, "islocal", true, "time", 0.5f, "delay", delay, "easetype", "easeOutExpo"));
                iTween.RotateTo(challengePolaroids[i].gameObject, iTween.Hash("z", polaroidTargetTransforms[i].localEulerAngles.z, "islocal", true, "time", 0.25f, "delay", delay + 0.25f, "easetype", "easeOutExpo"));
            }

            MasterAudio.PlaySoundAndForget("PolaroidsSlideIn");
        }

        public bool IsChallengePolaroid(BrowserItemClick browserItemClick)
        {
            foreach (BrowserItemClick bic in challengePolaroids)
            {
                if (bic == browserItemClick)
                {
                    return true;
                }
            }

            return false;
        }

        public void CloseChallengeGallery()
        {
            foreach (BrowserItemClick bic in challengePolaroids)
            {
                bic.Clear();
            }

            galleryRootObject.SetActive(false);
        }

        /// <summary>
        /// Fills the polaroids in order, hiding those beyond the number of designs. A cached
        /// thumbnail is shown at once; otherwise the cover picture is downloaded when online and a
        /// thumbnail URL exists.
        /// </summary>
        public void FillChallengeGallery(List<DesignInfo> designs)
        {
            for (int i = 0; i < challengePolaroids.Length; i++)
            {
                if (designs.Count > i)
                {
                    if (!challengePolaroids[i].gameObject.activeSelf)
                    {
                        challengePolaroids[i].gameObject.SetActive(true);
                    }

                    DesignInfo actualDesign = designs[i];
                    challengePolaroids[i].SetDesignInfo(actualDesign);
                    challengePolaroids[i].RefreshDesignInfo();

                    if (actualDesign.GetThumbnailSnapshot() != null)
                    {
                        challengePolaroids[i].OnImageReceived();
                    }
                    else if (actualDesign.GetThumbnailSnapshot() == null && actualDesign.thumbnailUrl != "" && SocialManager.IsConnectedToInternet)
                    {
                        StartCoroutine(SocialManager.Instance.GetCoverPicture(actualDesign, true, true, challengePolaroids[i].gameObject));
                    }
                }
                else
                {
                    challengePolaroids[i].gameObject.SetActive(false);
                }
            }
        }

        public void ContinueOnPolaroidsPressed()
        {
            DesignManager.Instance.EndCompleteDesignProcess(true, false);
        }

        /// <summary>
        /// The challenge id and title are captured before EndCompleteDesignProcess, so the search
        /// uses them whatever that call does to the active challenge.
        /// </summary>
        public void ShowMeMorePressed()
        {
            var activeLevelId = activeChallenge.id;
            var activeLevelTitle = activeChallenge.title;
            DesignManager.Instance.EndCompleteDesignProcess(true, true);
            DesignManager.Instance.createNewDesignInfoPanel.SetActive(false);
            GallerySearch.Instance.OnSubmit("_challenge" + activeLevelId, activeLevelTitle);
            HideChallengeScreen();
        }

        /// <summary>
        /// Remembers the challenge and opens its video when it has a URL.
        /// </summary>
        public void WatchChallengeVideoEditorButtonPressed()
        {
            lastClickedChallenge = activeChallenge;

            if (activeChallenge != null)
            {
                if (!string.IsNullOrEmpty(activeChallenge.url))
                {
                    PopupGenerator.ShowViewPopup("UnityVideoPlayPopup", activeChallenge.url);
                }
            }
        }

        /// <summary>
        /// Returns a loaded challenge matching id and type, or reads it from the resource files for
        /// curriculum, daily and tutorial challenges, attaching the user's saved progress records.
        /// Other types, and ids without a file, return null.
        /// </summary>
        public Challenge LoadChallenge(int challengeType, int challengeID)
        {
            Debug.Log("Loading Challenge");

            foreach (Challenge cha in challenges)
            {
                Debug.Log("Looking for " + challengeType + ", " + challengeID + ". Have " + (int)cha.challengeType + ", " + cha.id + ", " + cha.idx);
                if (cha.id == challengeID && (int)cha.challengeType == challengeType)
                {
                    Debug.Log("Already in RAM");
                    return cha;
                }
            }

            // Chinese cultures read from the zh folder and every other culture from en.
            string path = Path.Combine("challenges", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("zh")
                ? "zh" : "en");

            if (challengeType == (int)Challenge.ChallengeType.curriculum)
            {
                path = Path.Combine(path, "curriculum");
            }
            else if (challengeType == (int)Challenge.ChallengeType.daily)
            {
                path = Path.Combine(path, "daily");
            }
            else if (challengeType == (int)Challenge.ChallengeType.tutorial)
            {
                path = Path.Combine(path, "tutorial");
            }
            else
            {
                Debug.Log("We don't store challenges for " + challengeType);
                return null;
            }

            TextAsset challengeAsset = null;

            if (challengeType == (int)Challenge.ChallengeType.curriculum)
            {
                string oldPath = path;

                // We have different numbered folders in Curriculum Path Challenges, so try each of them
                for (int i = 0; i <= 9; i++)
                {
                    // Tries folders 0 to 9 in turn: curriculum challenge 42 is looked for in
                    // folder 0 first, then 1, up to 9, and the first hit wins.
                    path = Path.Combine(oldPath, Path.Combine(i.ToString(), challengeID.ToString() + ".chl"));
                    Debug.Log("Attempt load from: " + path);
                    challengeAsset = Resources.Load<TextAsset>(path);

                    if (challengeAsset != null)
                    {
                        break;
                    }
                }
            }
            else
            {
                path = Path.Combine(path, challengeID.ToString() + ".chl");
                Debug.Log("Attempt load from: " + path);
                challengeAsset = Resources.Load<TextAsset>(path);
            }

            if (challengeAsset == null)
            {
                return null;
            }

            Challenge newChallenge = new Challenge();
            newChallenge.Deserialize(challengeAsset.bytes);

            // The user's saved records for this challenge match files named with the user id, the
            // challenge id and any suffix.
            string[] userFiles = Directory.GetFiles(MakerAssets.PATH_USER_CHALLENGES, SocialManager.Instance.m_nUserID.ToString() + "_" + newChallenge.id.ToString() + "_*");

            if (userFiles.Length != 0)
            {
                foreach (string file in userFiles)
                {
                    FileInfo challengeFile = new FileInfo(file);
                    // Each file is read whole into a buffer and deserialised into a progress
                    // record attached to the challenge.
                    FileStream cfs = challengeFile.OpenRead();

                    UserChallenge newUserChallenge = new UserChallenge();

                    Byte[] serialize = new Byte[challengeFile.Length];
                    cfs.Read(serialize, 0, serialize.Length);
                    cfs.Close();
                    newUserChallenge.Deserialize(serialize);
                    newChallenge.userChallenges.Add(newUserChallenge);
                }

                // Sort so that User Challenge at 0 is the oldest one, so that the most recent one will be set in Dictionary
                if (userFiles.Length > 1)
                {
                    newChallenge.userChallenges = newChallenge.userChallenges.OrderBy(x => x.createdAt).ToList();
                }
            }

            // Added only when the id is not cached yet; an existing entry from ParseChallenge is
            // kept.
            if (!allParsedChallenges.ContainsKey(newChallenge.id))
            {
                allParsedChallenges.Add(newChallenge.id, newChallenge);
            }

            return newChallenge;
        }
    }
}
