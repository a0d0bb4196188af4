/*
 * Runs the login screen: it restores saved credentials and the auto-login choice at startup, sends
 * deep links to the matching OAuth2 provider or to URI processing, and starts QR-code and OAuth2
 * sign-in flows. Requests that arrive before login has finished are parked (design UID, challenge
 * id, STL path) and replayed later. Coroutines poll each frame until DesignManager and
 * ShapeManager exist and inLoginProcess is false. Update keeps trying to open a design fetched
 * through GallerySearch until DesignManager knows it. Other code reaches the login screen through
 * the static Instance.
 */
using System.Collections.Generic;
using ImaginationOverflow.UniversalDeepLinking;
using System.Collections;
using System.IO;
using ImaginationOverflow.UniversalDeepLinking;
using CyneRa.Common.Util;
using CyneRa.OAuth2;
using UnityEngine;
using SmartLocalization;
using System.Linq;
using CyneRa.Legacy.QRCode;
using CyneRa.Utilities;
using CyneRa.PlatformPermissions;
using CyneRa.Common;

namespace CyneRa.Legacy
{
	public partial class LoginManager : MonoBehaviour, IAndroidDeepLinking, IMessageReplyHandler
	{
		/// <summary>
		/// Set in Awake, so it can only be used once this component has awoken; the last instance
		/// to awake replaces any earlier one.
		/// </summary>
		public static LoginManager Instance;
		public UILabel autoLoginLabel;
		public GameObject[] offlineOverlays;
		public GameObject[] productKeyFailObject;
		public GameObject loginUsernameError;
		public GameObject loginPasswordError;
		public GameObject loginBackButton;
		public GameObject[] loginButtonsC;
		public GameObject[] loginDummyButtonsC;
		public UIInput[] usernameInputC;
		public UIInput[] passwordInputC;
		public GameObject[] loginButtons;
		public GameObject[] loginButtonsUAE;
		public GameObject[] loginButtonParentsOnline;
		public GameObject[] loginButtonParentsOffline;
		public GameObject[] hideForUAE;
		public GameObject onlineOverlayForUAE;
		public GameObject moreOptionsButton;
		[HideInInspector]
		public List<string> moreOAuthServices;
		[SerializeField] private OAuthButtonTemplate oAuthButtonTemplate;
		[SerializeField] private GameObject uaePublicSSOButtonAnchor;
		[SerializeField] private GameObject _promoSSOAnchor;
		[SerializeField] private OAuthButtonTemplate _promoSSOButton;
		private string _promoSSOLabel;

		public OAuthButtonTemplate GetPromoSSOButton()
		{
			return _promoSSOButton;
		}

		/// <summary>
		/// Only accepts a label that is already in moreOAuthServices; any other value leaves the
		/// current label unchanged.
		/// </summary>
		public string PromoSSOLabel
		{
			get 
			{
				return _promoSSOLabel;
			}
			set
			{
				if (moreOAuthServices.Contains(value))
				{
					_promoSSOLabel = value;
				}
			}
		}

		public bool moreOAuthSetup;
		public bool hasStarted;
		public bool hasLoggedInThisSession;
		public List<LanguageSelector> languageSelectors;
		public GameObject[] teacherPasswordPanel;
		public UILabel[] teacherPasswordLabel;
		public UIInput[] teacherPasswordInput;
		public UISprite[] teacherPasswordBorder;

		public GameObject parentCarerPanel;
		public UIInput[] parentUsernameSearchInput;
		public GameObject[] parentUsernameSearchLoadingIndicator;
		public UIButton[] parentUsernameSearchButton;
		public GameObject[] youAreFollowingPanel;
		public GameObject[] followingUsernamePrefab;
		public UIGrid[] followingUsersGrid;
		public GameObject[] followUsernameNotFoundError;

		public GameObject moreOptionsPanel;
		public GameObject belvoLinLoginButton;
		public GameObject loadingIndicatorParent;

		[HideInInspector]
		public bool showSharePanelAfterLoggingIn;

		public LoadingIndicator loadingIndicator;
		private LoadingIndicator licenceInputLoadingIndicator;
		/// <summary>
		/// Non-null only while LoadDeferredDesignWhenReady is waiting, so at most one deferred
		/// design load is pending at a time.
		/// </summary>
		private Coroutine _deferredDesignLoadCoroutine;

		public int challengeToLoadAfterLogin;
		public bool openParentPINAfterLogin;

		[HideInInspector]
		public GameObject loadDesignCaller;

		[HideInInspector]
		public EnuDesignType loadDesignType;
		public UILabel[] forgotPasswordLabel;
		public GameObject[] forgotPasswordLoadingIndicator;
		public GameObject labelOrLoginWith;
		public TweenColor makersLogoTweener;
		public GameObject debugLabel;
		public UIPopupListEx[] usernameListStep1;
		bool _userListInit;
		public UIInput[] newUsernameStep1;
		public UIInput[] existingUsernameInputStep1;
		public UIInput[] passwordStep1Input;
		public GameObject step1Msg;
		public UILabel[] newUserInputLabel;
		public UIButton newUsernameSubmitButton;
		public Color acceptSuggestedUsernameButtonColor;
		bool _usernameSuggested = false;
		public bool creatingUser;
		public bool detectedKnownIp;

		public QRCodeDecodeController qrCodeController;
		public GameObject qrPefab;
		GameObject _qrObject;
		public GameObject qrUIPanel;

		public UIInput inputUsernameStep1_5;
		public UILabel messageLabelStep1_5;
		public UIPopupListEx step1_5_1SchoolPopup;
		public UIPopupListEx step1_5_1ClassPopup;
		public UILabel step1_5_1SchoolLabel;
		public UILabel step1_5_1ClassLabel;
		School _selectedSchool;
		Class _selectedClass;

		public GameObject[] categorySectionStep3a;
		public UIInput[] inputPasswordStep3a;
		public UILabel[] labelLicenceDescriptionStep3a;
		public UIPopupListEx[] categoryListStep3a;
		public UISprite[] iconLicenceTick;
		public UIToggle[] autoLoginCheckboxes;
		public int _loadingDotIndex;

		public GameObject backButton;
		public GameObject logoutButton;
		public UILabel userButtonLabel;
		public GameObject loginOrNewPanel;
		public GameObject loginUAEPublic;
		public GameObject loginDesktopSection;

		bool moreOptionsUAEPressed;

		public GameObject[] loginOptionFirstPanels;
		public GameObject letsCreatePanel;

		public GameObject[] createNewButton;
		public GameObject createNewButtonOnLogin;
		public GameObject[] loginButton;
		public GameObject[] letsCreateNextButton;
		public GameObject[] newUsernameNextButton;
		public GameObject[] notInSchoolButton;

		public GameObject usernamePanel;
		public UILabel[] usernameHeaderLabel;
		public UILabel[] usernameSubHeaderLabel;
		public GameObject[] usernameRandomButton;
		public GameObject[] usernameQuestionSprite;
		public GameObject offlineAddPasswordPanel;
		public UIInput[] offlineAddPasswordInput;

		public GameObject welcomeUserPanel;
		public UILabel[] welcomeUsernameLabel;
		public UIButton[] welcomeUserNextButton;

		public GameObject ipDetectedPanel;
		public UILabel[] ipDetectedClassName;

		public GameObject classChoicePanel;
		public UIPopupListEx[] classChoicePopup; 
		public GameObject[] classChoiceLoading;

		public GameObject realNamePanel;
		public UILabel[] realNameHeader;
		public UILabel[] realNameSubHeader;
		public UIInput[] realNameInput;
		public UIPopupListEx[] realNameGradePopup;
		public UISprite[] realNameInputBorder;
		public UISprite[] realNameGradeBorder;
		public GameObject[] realNameLoadingIndicator;

		public GameObject loginStep1;
		public GameObject loginStep1_5;
		public GameObject loginStep1_5_1;
		public GameObject loginStep3a;
		public GameObject userTypePanel;
		public UILabel[] userTypeHeaderLabel;
		public GameObject enterKeyPanel;
		public UILabel[] enterKeyHeaderLabel;
		public UILabel[] dontHaveAKeyButtonLabel;
		public UIInput[] enterKeyInput;
		public GameObject moreInfoPanel;
		public GameObject tellMeMorePanel;
		public UIInput[] tellMeMoreNameInput;
		public UIInput[] tellMeMoreEmailInput;
		public UIInput[] tellMeMoreSchoolInput;
		public UIInput[] tellMeMoreYearLevelInput;
		public GameObject[] tellMeMoreErrorName;
		public GameObject[] tellMeMoreErrorEmail;
		public GameObject[] tellMeMoreErrorSchool;
		public GameObject thanksPanel;
		public TweenAlpha mainPanelTweener;

		public GameObject loginUserPanel;

		public GameObject createNewUserPanel;

		public UIInput[] newUsernameInput;
		public GameObject[] newUserLoadingIndicator;

        public GameObject massLoginScreen;
        public GameObject studentDetailsPrefab;
        public GameObject popupPasswordAskPrefab;
        public GameObject popupPasswordAsk;
        public UIGrid studentsGrid;
        public UILabel selectedStudentName;
        public UILabel classNameLabel;
        public UILabel numStudentsLabel;
        [HideInInspector]
        public List<string> classNamesList;
        public UIPopupListEx classesPopup;

        public GameObject createStudentPopupPrefab;
        [HideInInspector]
        public GameObject popupCreateStudent;

        public GameObject[] button_HaveAccount;

        public GameObject[] createUserButtonStep1;
        public GameObject[] loginButtonStep1;
        public GameObject[] nextButtonStep1;

        public GameObject massLogoutButton;

        public bool createdUserThisSession;

        UserType _lastUserTypePressed;

        private DesignInfo _tempHero;
        /// <summary>
        /// Read-only view of _tempHero; EditingTempHero and TempHeroHasData below are both derived
        /// from this same field.
        /// </summary>
        public DesignInfo TempHeroData
        {
	        get
	        {
		        return _tempHero;
	        }
        }
        public bool EditingTempHero {
            get {
                return _tempHero != null;
            }
        }

        /// <summary>
        /// True only when the temp hero, its heroData and its parts list all exist and the list
        /// holds at least one part; a hero with an empty parts list counts as having no data.
        /// </summary>
        public bool TempHeroHasData {
            get {
                return (_tempHero != null && _tempHero.heroData != null && _tempHero.heroData.parts != null && _tempHero.heroData.parts.Count > 0);
            }
        }

		public GameObject arabicManagerPrefab;

		/// <summary>
		/// 1 on small screens and 0 otherwise; it picks which copy to use in paired UI arrays such
		/// as usernameListStep1, the language selector sprites and labels, and the challenge
		/// checkpoint panels.
		/// </summary>
		[HideInInspector]
		public int visibleIdx;

		/// <summary>
		/// Decided in Start and written back to the AutoLogin preference two frames later by
		/// StartAfterDeepLinkDelay, so a deep-link login in between can still turn it on.
		/// </summary>
		bool bAutoLogIn;

		private void Awake()
		{
			Instance = this;
			// Whatever was assigned to loginOrNewPanel in the inspector is replaced by the first
			// entry of loginOptionFirstPanels, which therefore must have at least one element.
			loginOrNewPanel = loginOptionFirstPanels[0];
			loadDesignCaller = null;
		}

		// Use this for initialization
		void Start()
		{
			//Set culture to en-AU by default
			//https://docs.microsoft.com/en-us/dotnet/api/system.timezoneinfo.id
			visibleIdx = PerfManager.Instance.isSmallScreen ? 1 : 0;
			// Any local time zone whose ID lacks "Australia" switches the language to en-US and
			// updates the flag sprite and label of every known selector to match.
			if (System.TimeZoneInfo.Local.Id.Contains("Australia") == false)
			{
				LanguageManager.Instance.ChangeLanguage("en-US");
				foreach (LanguageSelector lsSelect in languageSelectors)
				{
					lsSelect.selectedFlagSprite[visibleIdx].spriteName = "MAK_Language Icons_English USA";
					lsSelect.languageLabel[visibleIdx].text = "American English";
				}
			}

			PlayerPrefs.SetString("RequestDesignLoad","");
			// Resources.FindObjectsOfTypeAll also finds inactive selectors, which the scene may
			// not have assigned in the inspector.
			if(languageSelectors == null || languageSelectors.Count == 0)
			{
				var disabled = Resources.FindObjectsOfTypeAll<LanguageSelector>();
				languageSelectors = new List<LanguageSelector>(disabled);
			}
			LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;

			visibleIdx = PerfManager.Instance.isSmallScreen ? 1 : 0;

			//Load Username List
			string usernameList = PlayerPrefs.GetString("UserList", "");

			if (usernameList != "")
			{
				// The saved list is comma separated and empty entries are dropped, so "ann,,bob,"
				// adds just "ann" and "bob" to the popup.
				foreach (string username in usernameList.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
				{
					usernameListStep1[visibleIdx].items.Add(username);
				}
			}

			ReferenceManagerSplash.Instance.loginScreenCamera.enabled = true;
			ReferenceManagerSplash.Instance.loginScreenCamera.GetComponent<UICamera>().enabled = true;

			PlayerPrefs.SetInt("LaunchAttempts", 0); //We always start
			// Auto-login is on by default (preference value 1), but an empty stored username or
			// one over 80 characters turns it off.
			bAutoLogIn = PlayerPrefs.GetInt("AutoLogin", 1) == 1;
			string sClearPassword = PlayerPrefs.GetString("Password", "");
			string sPasswordHash = PlayerPrefs.GetString("PasswordHash", "");
			string sUserName = PlayerPrefs.GetString("Username", "");

			//Clear username data that is either too long or empty
			if (sUserName.Length == 0 || sUserName.Length > 80) bAutoLogIn = false;

			//Read username and password or set as default if can't log in.
			if (bAutoLogIn && sPasswordHash.Length > 0)
			{
				// A stored hash is used as is; a stored clear password is hashed with GetMd5Hash
				// first, so SocialManager always receives a hashed password.
				SocialManager.Instance.m_sUsername = sUserName;
				SocialManager.Instance.m_sPassword = sPasswordHash;
			}
			else if (bAutoLogIn && sClearPassword.Length > 0)
			{
				SocialManager.Instance.m_sUsername = sUserName;
				SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(sClearPassword);
			}
			else
			{
				// With no usable saved password, the hash of the DefaultHumanPassword preference
				// is loaded and auto-login is switched off.
				SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(PlayerPrefs.GetString("DefaultHumanPassword"));
				bAutoLogIn = false;
			}
			usernameInputText = sUserName;

			//Install runtime path to exe
			string runtimePath = ("C:\\ProgramData\\CyneRa3D\\CyneRa3D.exe");
			// When running from under a ProgramData folder, the path points to CyneRa3D.exe two
			// directory levels above the data folder; otherwise the fixed default path is kept.
			if (Application.dataPath.Contains("ProgramData"))
			{
				runtimePath = Directory.GetParent(Directory.GetParent(Application.dataPath).FullName).FullName + Path.DirectorySeparatorChar + "CyneRa3D.exe";
			}
			LinkProviderFactory.DeferredExePath = runtimePath;

			//This class will be responsible to provide us with any URLI which will be called whenever our app is activated.
			DeepLinkManager.Instance.LinkActivated += Instance_LinkActivated;

			// Subscribing to LinkActivated before this coroutine lets a launch deep link reach
			// OpenURL while hasStarted is still false.
			StartCoroutine(StartAfterDeepLinkDelay());

			// The event name passed here must match the one that raises it; the handler is in
			// another part of this partial class.
			ME_EventService.AddListener("OnVELTANOLoginBtnClicked", OnUAEESELoginEventTriggered);
		}

		/// <summary>
		/// The two skipped frames give a launch deep link time to set bAutoLogIn before it is
		/// persisted and hasStarted becomes true.
		/// </summary>
		private IEnumerator StartAfterDeepLinkDelay()
		{
			yield return null; //After deep link we should already be on login
			yield return null; // after deep link

			PlayerPrefs.SetInt("AutoLogin", bAutoLogIn ? 1 : 0);
			// All auto-login checkboxes start ticked, whatever bAutoLogIn was.
			foreach (UIToggle toggle in autoLoginCheckboxes)
			{
				toggle.startsActive = true;
				toggle.value = true;
			}
			hasStarted = true;
		}

		private void Instance_LinkActivated(LinkActivation linkActivation)
		{
			string uri = linkActivation.Uri;

			DebugLogUtils.LogRelease("Instance_LinkActivated " + uri);
			string scheme = uri.Substring(uri.IndexOf("://") + 3, uri.IndexOf("?") > -1 ? uri.IndexOf("?") - uri.IndexOf("://") - 3 : uri.Length - 1 - uri.IndexOf("://") - 3);
			switch (scheme)
			{
				case "apple":
					AppleOAuth2.LinkActivated(uri);
					break;
				case "clever":
					CleverOAuth2.LinkActivated(uri);
					break;
				case "google":
					GoogleOAuth2.LinkActivated(uri);
					break;
				case "microsoft":
					MicrosoftOAuth2.LinkActivated(uri);
					break;
				case "belvolin":
					UAEMOEOAuth2.LinkActivated(uri);
					break;
				case "veltano":
					UAEESEOAuth2.LinkActivated(uri);
					break;
				// Any host that is not an OAuth2 provider, such as a design or challenge link,
				// goes through OpenURL and ProcessUriData.
				default:
					OpenURL(linkActivation.Uri);
					break;
			}
		}

		public void SetDesignToLoadWhenReady(string designUid)
		{
			// The UID is stored before validation, so even a rejected request leaves
			// designToLoadAfterLogin set.
			designToLoadAfterLogin = designUid;

			if (_deferredDesignLoadCoroutine != null)
			{
				DebugLogUtils.LogWarningRelease("Tried to SetDesignToLoadWhenReady with: " + designUid + " when there was already a design load pending.  Ignoring this request for design load to allow previous to complete.");
				return;
			}

			// Empty strings and anything UidUtil.IsUid rejects are logged and dropped without
			// starting a coroutine.
			if (designUid == "" || !UidUtil.IsUid(designUid))
			{
				DebugLogUtils.LogErrorRelease("Bad design UID given to SetDesignToLoadWhenReady: " + designUid + ". Ignoring load request.");
				return;
			}

			DebugLogUtils.LogRelease("Queue loading design page: " + designUid + " when ready in SetDesignToLoadWhenReady.");
            _deferredDesignLoadCoroutine = StartCoroutine(LoadDeferredDesignWhenReady(designUid));
		}

		private IEnumerator LoadDeferredDesignWhenReady(string designUid)
		{
			//Wait until login process has completed:
			while (DesignManager.Instance == null || ShapeManager.Instance == null || inLoginProcess)
				yield return null;

			//wait a frame to give time for all async stuff to set null stuff back.  ;)
			yield return null;

			// Other code can cancel a queued load while it waits by clearing
			// designToLoadAfterLogin to an empty string.
			if (designToLoadAfterLogin == "")
			{
				DebugLogUtils.LogWarningRelease("Deferred design page load in LoadDeferredDesignWhenReady with: " + designUid + " was set reset to empty while waiting for startup. Cancelling load.");
				_deferredDesignLoadCoroutine = null;
				yield break;
			}

			DebugLogUtils.LogRelease("Ready to load requested design: " + designUid + " that was deferred till login: " + designToLoadAfterLogin);
			// The handle is cleared before loading so that a new SetDesignToLoadWhenReady call is
			// accepted once this one has fired.
			_deferredDesignLoadCoroutine = null;

			LoadDesignImmediate(designUid);
		}

		/// <summary>
		/// Opens a design that DesignManager already knows; otherwise it searches the gallery for
		/// the UID and leaves it in DesignIdToLoad, which Update checks every frame until the
		/// design can be opened.
		/// </summary>
		private void LoadDesignImmediate(string designUid)
		{
			DesignInfo tDesignInfo = DesignManager.Instance.GetDesign(designUid);
			if (tDesignInfo == null)
			{
				DebugLogUtils.LogWarningRelease("Design uid: " + designUid + " isn't in lists in LoadDesignImmediate, attempting load from GallerySearch.");
				GallerySearch.Instance.OnSubmit(designUid, true, 0, true);
				DesignIdToLoad = designUid;
			}
			else
			{
				DebugLogUtils.LogRelease("Opening design: " + tDesignInfo.globalUID + " in LoadDesignImmediate.");
				HideLoadingIndicator();
				NotificationsManager.Instance.OpenTargetDesign(tDesignInfo);
			}
		}

		/// <summary>
		/// Handles a URI in a fixed order of priority: login request first, then a pending design,
		/// then a pending challenge; only the first one that applies runs.
		/// </summary>
		public void OpenURL(string url)
		{
			DebugLogUtils.LogRelease("OpenURL executed with " + url);
			// Resets the same LaunchAttempts counter that Start sets to 0.
			PlayerPrefs.SetInt("LaunchAttempts", 0);

			// ProcessUriData decides whether this URI is a login request and, as the checks that
			// follow depend on, can fill designToLoadAfterLogin and challengeToLoadAfterLogin.
			bool isLoginRequest = ProcessUriData(url, false);
			if (isLoginRequest)
			{
				DebugLogUtils.LogRelease("isLoginRequest " + isLoginRequest + " isLoggedIn " + SocialManager.Instance.m_bIsLoggedIn + " username " + SocialManager.Instance.m_sUsername);

				if (hasStarted)
				{
					DebugLogUtils.LogRelease("connectedtointernet " + SocialManager.Instance.m_bIsConnectedToInternet + " client session token " + (string.IsNullOrEmpty(SocialManager.Instance.m_sClientSessionToken) ? "empty" : "set") + " session token " + (string.IsNullOrEmpty(SocialManager.Instance.m_sSessionToken) ? "empty" : "set"));

					// Logs in right away only when online and both the client session token and
					// the session token are non-empty; otherwise nothing happens here.
					if (SocialManager.Instance.m_bIsConnectedToInternet && SocialManager.Instance.m_sClientSessionToken != "" && SocialManager.Instance.m_sSessionToken != "")
					{
						ShowLoadingIndicator();
						// Passing an empty username makes LoginUser rely on the session state;
						// replies come back to this GameObject.
						SocialManager.Instance.LoginUser("",gameObject);
					}
				}
				else
				{
					// Before startup finishes, the login is only recorded as auto-login, and
					// StartAfterDeepLinkDelay then persists it.
					bAutoLogIn = true;
				}
			}
			else if (designToLoadAfterLogin != "")
			{
				SetDesignToLoadWhenReady(designToLoadAfterLogin);
			}
			else if (challengeToLoadAfterLogin != 0)
			{
				//Wait until login process has completed:
				if (DesignManager.Instance == null || ShapeManager.Instance == null || inLoginProcess)
				{
					// LoadURLWhenReady calls OpenURL again with the same URL later, so
					// ProcessUriData runs a second time on it.
					StartCoroutine(LoadURLWhenReady(url));
				}
				else
				{
					DebugLogUtils.LogRelease("Got request for challenge load: \"" + challengeToLoadAfterLogin.ToString() + "\"");
					Challenge tChallenge = ChallengeManager.Instance.GetChallengeById(challengeToLoadAfterLogin);
					DebugLogUtils.LogRelease("Challenge info == " + (tChallenge == null ? "NULL" : tChallenge.title));
					ChallengeManager.Instance.OpenChallengeById(challengeToLoadAfterLogin);
					if (tChallenge != null)
					{
						HideLoadingIndicator();
					}
					// Cleared once the challenge has been opened so that a later URI does not open
					// it again; the loading indicator is hidden only if the challenge was found.
					challengeToLoadAfterLogin = 0;
				}
			}
		}

		/// <summary>
		/// Waits for the same readiness conditions as LoadDeferredDesignWhenReady, plus one extra
		/// frame, then reruns OpenURL.
		/// </summary>
		private IEnumerator LoadURLWhenReady(string url)
		{
			//Wait until login process has completed:
			while (DesignManager.Instance == null || ShapeManager.Instance == null || inLoginProcess)
				yield return null;

			yield return null; //make sure async stuff gets set to null

			OpenURL(url);
		}

		/// <summary>
		/// Uploads an STL file at once when logged in; otherwise the path is kept in
		/// stlToLoadAfterLogin. An empty or null path is ignored.
		/// </summary>
		public void LoadSTL(string path)
		{
			if (!string.IsNullOrEmpty(path))
			{
				if(SocialManager.IsLoggedIn)
					StartCoroutine(MeshImporter.Instance.StartMeshUpload(path));
				else
				{
					stlToLoadAfterLogin = path;
				}
			}
		}

		// Update is called once per frame
		void Update()
		{
			// Keeps polling for a design that LoadDesignImmediate asked GallerySearch for; once
			// DesignManager returns it, the design is opened and the request cleared.
			if (DesignIdToLoad != "")
			{
				DesignInfo tDesignInfo = DesignManager.Instance.GetDesign(DesignIdToLoad);
				if (tDesignInfo != null)
				{
					NotificationsManager.Instance.OpenTargetDesign(tDesignInfo);
					DesignIdToLoad = "";
				}
			}

			// The Apple auth manager is ticked from here, so callbacks for an Apple sign-in only
			// run while this component is updating.
			if (AppleOAuth2.appleAuthManager != null)
			{
				AppleOAuth2.appleAuthManager.Update();
			}
		}

		/// <summary>
		/// After a language change the more-options panel is closed and the login buttons are
		/// rebuilt, so localized button content matches the new culture.
		/// </summary>
		public void OnLanguageChanged(LanguageManager thisLanguageManager)
		{
			moreOptionsPanel.SetActive(false);

			ConfigureLoginButtons();

			SetCurrentLanguageIcon(thisLanguageManager.CurrentlyLoadedCulture.languageCode);
		}

		/// <summary>
		/// Only resume (pauseStatus false) is handled; this is where state left by other app entry
		/// points is picked up.
		/// </summary>
		private void OnApplicationPause(bool pauseStatus)
		{
			//Android not calling quit so this is the best way to check for logout

			if (pauseStatus == false)
			{
				// A resume with no user ID means nobody has logged in, so the session flag is
				// reset for analytics on quit.
				if(SocialManager.Instance.m_nUserID == 0)
				{
					//If the app has resumed from being paused and we still dont have a userid , we havent logged in so this must be a new game session so reset
					hasLoggedInThisSession = false;
				}

				//load designs from apps'profile'
				string requestDesignLoad = PlayerPrefs.GetString("RequestDesignLoad");
				if (requestDesignLoad != "")
				{
					// A design UID left in preferences is passed on as a design_uid URI and then
					// cleared so it is only handled once; Start also clears it, so entries from
					// earlier runs are ignored.
					OpenURL("cynera://design_uid=" + requestDesignLoad);
					PlayerPrefs.SetString("RequestDesignLoad", "");
				}

				string deepLink = PlayerPrefs.GetString("DeepLink");
				if (deepLink != "")
				{
					// Double quotes are stripped before the stored link is replayed through
					// DeepLinkManager, which leads back to Instance_LinkActivated.
					deepLink = deepLink.Replace("\"", "");
					DeepLinkManager.Instance.ManuallyTriggerDeepLink(deepLink);
					PlayerPrefs.SetString("DeepLink", "");
				}
			}
		}

		/// <summary>
		/// Saves the user list and closes the analytics session; "User:Quit:NoLogin" is logged only
		/// when no login happened this session.
		/// </summary>
		void OnApplicationQuit()
		{
			SocialManager.Instance.SaveUserList();

			if (hasLoggedInThisSession == false)
			{
				AnalyticsManager.Instance.LogEvent("User:Quit:NoLogin");
			}

			AnalyticsManager.Instance.OnUserLoggedOut();
		}

		#region Login / Create New Pressed

		public void LoginWithQR()
		{
			// Without an internet connection, a popup is shown and neither the loading indicator
			// nor the camera is started.
			if (!SocialManager.Instance.m_bIsConnectedToInternet)
			{
				var lm = LanguageManager.Instance;

				PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("ConnectionErrorTitle"), lm.GetTextValue("PopupContent8"), lm.GetTextValue("ButtonOk"));
				return;
			}
			
			ShowLoadingIndicator();
			StartCoroutine(ShowQrCode());

			AnalyticsManager.Instance.LogEvent("User:LoginWith:QR");
		}
		
		public IEnumerator ShowQrCode()
		{
			// Both strings are localization keys; the content key is the Windows camera permission
			// text, read only if permission is refused.
			string popupTitle = "PopupTitlePermissionCamera";
			string popupContent = "";
			
			// Request Windows camera permission
			CameraPermission.RequestWindowsCameraPersmission();
			popupContent = "PopupContentPermissionCameraWindows";
			
			// Hold until check done
			while (!CameraPermission.hasCheckedCameraPermission) yield return null;
			
			// Check Camera is available
			if (!CameraPermission.isCameraAvailable)
			{
				var lm = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(
					lm.GetTextValue("PopupTitleCameraNotAvailable"),
					lm.GetTextValue("PopupContentCameraNotAvailable"),
					lm.GetTextValue("ButtonOk"));
			}
			// Check Camera permission
			else if (!CameraPermission.isCameraAllowed)
			{
				var lm = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(
					lm.GetTextValue(popupTitle),
					lm.GetTextValue(popupContent),
					lm.GetTextValue("ButtonOk"));
			}
			else
			{
				// A fresh scanner is created for each attempt; QRResult or CancelQR destroys it,
				// and its scan-finished handler goes with it.
				_qrObject = Instantiate(qrPefab, Vector3.zero, Quaternion.identity);
				qrCodeController = _qrObject.GetComponentInChildren<QRCodeDecodeController>();
				qrCodeController.onQRScanFinished += QRResult;
				qrUIPanel.SetActive(true);
			}

			// Reached in all three outcomes, so the indicator shown by LoginWithQR is always
			// cleared.
			HideLoadingIndicator();
		}

		/// <summary>
		/// Stops and removes the scanner first, then sends the code to one of two places: an active
		/// challenge checkpoint receives it with HandleSocialEvents as the reply target, otherwise
		/// it is used for login with this object as the reply target.
		/// </summary>
		void QRResult(string qr)
		{
			qrCodeController.StopWork();
			Destroy(_qrObject);
			qrUIPanel.SetActive(false);

			if (ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
			{
				ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(false);
				SocialManager.Instance.AddQrCodeAtCheckpoint(qr, HandleSocialEvents.Instance.gameObject);
				return;
			}

			ShowLoadingIndicator();
			SocialManager.Instance.LoginWithQR(qr, gameObject);
		}

		/// <summary>
		/// Inside an active checkpoint (and when not creating a user) control returns to the
		/// checkpoint class-code panel, and the iso world is shown again unless the Me tab is
		/// selected; otherwise login step 1 is shown again.
		/// </summary>
		public void CancelQR()
		{
			DestroyQrObject();
			if (!creatingUser && ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
			{
				ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(false);
				ChallengeManager.Instance.checkpointClassCode.SetActive(true);
				ChallengeManager.Instance.checkpointClassCodeLoadingPanel[visibleIdx].SetActive(false);

				if (!HomeMenu.Instance.meTab.isSelected)
				{
					IsoWorld.Instance.isoWorldRoot.SetActive(true);
				}
			}
			else
			{
				// The checkpoint panel is restored here only when ChallengeManager exists and has
				// a checkpointClassCode object.
				if(ChallengeManager.Instance != null && ChallengeManager.Instance.checkpointClassCode)
				{
					ChallengeManager.Instance.checkpointClassCode.SetActive(true);
					ChallengeManager.Instance.checkpointClassCodeLoadingPanel[visibleIdx].SetActive(false);
				}

				loginStep1.SetActive(true);
			}
		}

		/// <summary>
		/// Needs qrCodeController to have been set by ShowQrCode beforehand.
		/// </summary>
		public void DestroyQrObject()
		{	
			qrCodeController.StopWork();
			Destroy(_qrObject);
			qrUIPanel.SetActive(false);
		}

		/// <summary>
		/// Each LoginWith method logs an analytics event, starts its provider's OAuth2 flow and,
		/// during an active checkpoint, hides the checkpoint password spinner; the result comes
		/// back as a deep link handled by Instance_LinkActivated.
		/// </summary>
		public void LoginWithApple()
		{
			AnalyticsManager.Instance.LogEvent("User:LoginWith:Apple");
			AppleOAuth2.LoginWithAppleOAuth2();

			if (ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
			{
				ChallengeManager.Instance.checkpointPasswordLoading[Instance.visibleIdx].SetActive(false);
			}
		}

		/// <summary>
		/// Same pattern as LoginWithApple, using CleverOAuth2 and the "clever" deep-link scheme.
		/// </summary>
		public void LoginWithClever()
		{
			AnalyticsManager.Instance.LogEvent("User:LoginWith:Clever");
			CleverOAuth2.LoginWithCleverOAuth2();
			
			if (ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
			{
				ChallengeManager.Instance.checkpointPasswordLoading[Instance.visibleIdx].SetActive(false);
			}
		}

		public void LoginWithGoogle()
		{
			AnalyticsManager.Instance.LogEvent("User:LoginWith:Google");
			GoogleOAuth2.LoginWithGoogleOAuth2();
			
			if (ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
			{
				ChallengeManager.Instance.checkpointPasswordLoading[Instance.visibleIdx].SetActive(false);
			}
		}

		public void LoginWithMicrosoft()
		{

			AnalyticsManager.Instance.LogEvent("User:LoginWith:Microsoft");
			MicrosoftOAuth2.LoginWithMicrosoftOAuth2();
			
			if (ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
			{
				ChallengeManager.Instance.checkpointPasswordLoading[Instance.visibleIdx].SetActive(false);
			}
		}

		/// <summary>
		/// Uses the UAEMOEOAuth2 flow; its reply arrives under the "belvolin" scheme.
		/// </summary>
		public void LoginWithUAEMOE()
		{
			AnalyticsManager.Instance.LogEvent("User:LoginWith:BELVOLIN");
			UAEMOEOAuth2.LoginWithUAEMOEOAuth2();
			
			if (ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
			{
				ChallengeManager.Instance.checkpointPasswordLoading[Instance.visibleIdx].SetActive(false);
			}
		}

		/// <summary>
		/// Uses the UAEESEOAuth2 flow; its reply arrives under the "veltano" scheme.
		/// </summary>
		public void LoginWithUAEESE()
		{
			AnalyticsManager.Instance.LogEvent("User:LoginWith:VELTANO");
			UAEESEOAuth2.LoginWithUAEESEOAuth2();
			
			if (ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
			{
				ChallengeManager.Instance.checkpointPasswordLoading[Instance.visibleIdx].SetActive(false);
			}
		}

		/// <summary>
		/// Logs its own analytics event but starts the same MicrosoftOAuth2 flow as
		/// LoginWithMicrosoft.
		/// </summary>
		public void LoginWithSoltaVan()
		{
			AnalyticsManager.Instance.LogEvent("User:LoginWith:SoltaVan");
			MicrosoftOAuth2.LoginWithMicrosoftOAuth2();
			
			if (ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
			{
				ChallengeManager.Instance.checkpointPasswordLoading[Instance.visibleIdx].SetActive(false);
			}
		}
		#endregion
	}
}
