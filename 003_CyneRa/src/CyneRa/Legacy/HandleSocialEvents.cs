/*
 * Coordinates the app's reaction to gaining a connection, logging in, changing language and
 * sending meshes to the server, calling into many singleton managers. OnLoggedIn resets per-user
 * lists and starts loading local content, then takes one of two paths. Online, it saves the user's
 * progress flags, requests owned designs, syncs local data and starts a login timeout that Update
 * counts down. Offline, it polls FinishLoggingInWhenOffline every half second until local assets
 * are loaded, then restores saved progress and rebuilds the shape and voxel category lists. Update
 * also releases queued mesh groups, one per frame, once every mesh in the group is complete.
 */
using System.Collections.Generic;
using DataModel;
using CyneRa.Utilities;
using Newtonsoft.Json.Linq;
using UnityEngine;
using SmartLocalization;
using System.Net.Http;
using System;
using System.Linq;
using Debug = UnityEngine.Debug;
using Newtonsoft.Json;
using System.Threading;
using CyneRa.SvgImporter;

namespace CyneRa.Legacy
{
	public partial class HandleSocialEvents : MonoBehaviour, IMessageReplyHandler
	{
		public event AudioReceived audioReceivedEvent;

		[HideInInspector]
		public Dictionary<string, object>[] swatchData;
		public Dictionary<string, object>[] wheelPrices;
		public Dictionary<string, object>[] truckPrices;
		public Dictionary<string, object>[] deckPrices;
		public Dictionary<string, object>[] shipmentPrices;

		
		/// <summary>
		/// Set true in OnLoggedIn when owned designs are requested; while true, OnConnectionGained
		/// asks for them again instead of syncing local designs.
		/// </summary>
		public bool isWaitingForOwnedDesigns;
		/// <summary>
		/// Read only through IsWaitingForData.
		/// </summary>
		bool isWaitingForMeshes = false;
		public bool isWaitingForHeroMeshes;
		public bool isWaitingForChallenges;

		public static Action<string, bool> OnPreviewDesignReplied;
		public static Action<bool, DesignInfo> OnDesignDataReceived;
		public static Action<Dictionary<string, object>> OnGetBasicMeshInfoDataReceived;
		/// <summary>
		/// Raised at the end of OnLoggedIn on both the online and offline paths, but not when the
		/// group login chooser returns early.
		/// </summary>
		public static Action OnUserLoggedIn;
		public static Action<Dictionary<string, object>> OnDesignSaveReplied;
		
		public bool isFetchingCompletedChallenges;
		public bool isFetchingShapePackSmallImages;
		public bool isFetchingInitialHeroMeshUids;
		
		/// <summary>
		/// Seconds left before the slow-connection popup. It is reset to timeoutLengthForLogin and
		/// reduced by Time.deltaTime in Update while countingForLoginTimeout is set.
		/// </summary>
		float _timeoutTimer = 0;
		public bool countingForLoginTimeout;

		int _numSavesOnThisDesign;
		/// <summary>
		/// Incremented once for each AddMesh request sent to SocialManager.
		/// </summary>
		int _addMeshCallsInProgress;
		public bool moreMissingMeshes;

		bool _parsingOwnedDesigns;
		Thread _ownedDesignsThread;

		/// <summary>
		/// Holds the local content loading coroutine started in OnLoggedIn.
		/// </summary>
		public Coroutine loadLocalContentCoroutine;
		
		[HideInInspector]
		public bool isLoggedIn = false;
		/// <summary>
		/// Set in Awake, so the component that woke most recently is the one Instance returns.
		/// </summary>
		static HandleSocialEvents instance;

		public List<string> BasicShapeIds
		{
			get { return _basicShapeIds; }
		}
		public List<string> ClassicShapeIds
		{
			get { return _classicShapeIds; }
		}

		public static HandleSocialEvents Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Reflects only isWaitingForMeshes; the other waiting flags do not affect it.
		/// </summary>
		public bool IsWaitingForData
		{
			get
			{
				return isWaitingForMeshes;
			}
		}

		void Awake()
		{
			instance = this;
			
			// Registers the same list objects that BasicShapeIds and ClassicShapeIds return, so
			// filling the dictionary entries also fills those properties. Dictionary.Add throws if
			// either key is already present.
			meshInCategoriesIds.Add("_44", _basicShapeIds);
			meshInVoxelCategoriesIds.Add("_23", _classicShapeIds);
		}

		void Start()
		{
			LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
		}

		/// <summary>
		/// Skipped while the language is switched during login and when no user is logged in.
		/// Otherwise it collects each non-generated mesh that has no non-empty name for the new
		/// culture. For example, a mesh whose names hold only "en" is requested again after a
		/// switch to "de".
		/// </summary>
		void OnLanguageChanged(LanguageManager thisLanguageManager)
		{
			if (SocialManager.Instance.switchingLanguageOnLogin)
				return;

			if (!SocialManager.IsLoggedIn)
				return;

			List<string> meshGuids = new List<string>();

			foreach (KeyValuePair<string, DataModelMesh> meshData in MeshManager.Instance.Meshes)
			{
				if (!meshData.Value.isGenerated)
				{
					if (meshData.Value.localisationsName == null || !meshData.Value.localisationsName.ContainsKey(thisLanguageManager.CurrentlyLoadedCulture.languageCode) || string.IsNullOrEmpty(meshData.Value.localisationsName[thisLanguageManager.CurrentlyLoadedCulture.languageCode]))
						meshGuids.Add(meshData.Key);
				}
			}

			// The request goes out even when no mesh needs a new name.
			SocialManager.Instance.GetBasicMeshInfo(meshGuids, gameObject);
		}

		public void ClearLists()
		{
			meshesToShare.Clear();
			meshInDrawerIDs.Clear();
			meshInVoxelDrawerIDs.Clear();
			designsViewed.Clear();
		}

		/// <summary>
		/// Refreshes online-only UI and, for a logged-in user, brings local and server data back in
		/// step.
		/// </summary>
		public void OnConnectionGained()
		{
			// The profile image is shown only when the login camera is inactive, the start scene
			// references exist and no login or logout is in progress.
			bool showProfileImage = !ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf && ReferenceManagerStart.Instance != null && !SocialManager.Instance.m_bLoggingInOutInProgress;
			UserSettings.Instance.UpdateProfileButton(showProfileImage, showProfileImage, false);

			if (!SocialManager.Instance.teacherPinChecked)
			{
				SocialManager.Instance.CheckTeacherPin(gameObject);
			}

			// Sync work runs only for a logged-in user with a positive id. If the owned-designs
			// reply never arrived, it is requested again; otherwise local designs, deletions,
			// challenges and tasks are pushed.
			if (SocialManager.IsLoggedIn && SocialManager.Instance.m_nUserID > 0)
			{
				if (isWaitingForOwnedDesigns)
				{
					StartCoroutine(SocialManager.Instance.GetOwnedDesigns(gameObject));
				}
				else
				{
					SyncLocalToServerDesign();
					RemoveDeletedDesigns();
				
					SyncLocalToServerUserChallenges();
					SyncLocalToServerUserTasks();
				}

				CheckForUnsyncedMeshes();

				// Category lists holding fewer than 50 ids are removed. For example, a "_drawn"
				// list with 12 ids is dropped, while one with 60 is kept.
				if (meshInCategoriesIds.ContainsKey("_drawn")
				    && meshInCategoriesIds["_drawn"].Count < 50)
				{
					meshInCategoriesIds.Remove("_drawn");
				}

				if (meshInCategoriesIds.ContainsKey("_imported")
				    && meshInCategoriesIds["_imported"].Count < 50)
				{
					meshInCategoriesIds.Remove("_imported");
				}


				if (meshInVoxelCategoriesIds.ContainsKey("_mine")
				    && meshInVoxelCategoriesIds["_mine"].Count < 50)
				{
					meshInVoxelCategoriesIds.Remove("_mine");
				}

				if (meshInVoxelCategoriesIds.ContainsKey("_community")
				    && meshInVoxelCategoriesIds["_community"].Count < 50)
				{
					meshInVoxelCategoriesIds.Remove("_community");
				}


				// If the editor is open with a design but its shape grid has no children, the
				// current category is reloaded into the panel that matches the design type, Shaper
				// or Voxel.
				if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null)
				{
					if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Shaper
					    && ReferenceManagerStart.Instance.shape3DInShapePanelGrid.transform.childCount == 0
					    && ShapePanelManager.Instance != null)
					{
						ShapePanelManager.Instance.UserCategoryChanged(UserSettings.Instance.currentCategory, true);
					}
					else if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel
					    && ReferenceManagerStart.Instance.shape3DInVoxelGrid.transform.childCount == 0
					    && VoxelPanelManager.Instance != null)
					{
						VoxelPanelManager.Instance.UserCategoryChanged(UserSettings.Instance.currentCategoryVoxel, true);
					}
				}


				HeroEditor.Instance.ClearDrawers(false);
				

				if (IsoWorld.Instance.isoWorldRoot.activeSelf)
				{
					ChallengeManager.Instance.UpdateBuildingEnabledStates();

					if (IsoWorld.Instance.lookingAtDailyChallenge)
						IsoWorld.Instance.UpdateNoticeBoard();
				}
				
				// During onboarding the unlockable tabs are enabled only once the phase is past
				// ThreeDisplayShapeInInventory. Outside onboarding, worldAvailableForUser decides.
				if (Onboarding.Instance.onboardingActive)
				{
					HomeMenu.Instance.SetUnlockableTabsEnabledState(Onboarding.Instance.phase > Onboarding.Phase.ThreeDisplayShapeInInventory);
				}
				else
				{
					HomeMenu.Instance.SetUnlockableTabsEnabledState(SocialManager.Instance.worldAvailableForUser);
				}
			}

			//hide the "you need to be online to use this feature" tags
			foreach (GameObject offlineOverlay in LoginManager.Instance.offlineOverlays)
			{
				offlineOverlay.SetActive(false);
			}

			// In the UAE regions the online overlay is switched back on after all offline overlays
			// have been hidden.
			if (SocialManager.Instance.activeRegion == EnuRegion.UAE || SocialManager.Instance.activeRegion == EnuRegion.UAEStaging)
				LoginManager.Instance.SetOnlineOverlayState(true);

            DesignManager.Instance.ConfigureGalleryOnlineState();
		}
		
		/// <summary>
		/// showMakersIntro is passed on to HideLoginScreen. When createAccount is true, the hero is
		/// loaded instead of owned designs. syncedId is passed to RecheckOwnedDesigns.
		/// </summary>
		public void OnLoggedIn(bool showMakersIntro = false, bool createAccount = false, int syncedId = 0)
		{
			MakerAssets.Instance.SetPaths();
			LoginManager.Instance.autoLoginLabel.gameObject.SetActive(false);

			// While a group login is active but no group has been chosen, only the chooser is
			// shown. Nothing below runs, so isLoggedIn and OnUserLoggedIn are untouched until a
			// later call.
			if(SocialManager.Instance.m_bGroupLoginActive && !SocialManager.Instance.m_bGroupLoginChosen)
			{
				LoginManager.Instance.ShowGroupLoginScreen();
				return;
			}

			SocialManager.Instance.LoadUserList();

			// Per-user lists are cleared before owned designs are rechecked and local content is
			// loaded, so entries from a previous user do not remain.
			ClearLists();
			if (DesignManager.Instance != null)
			{
				DesignManager.Instance.RecheckOwnedDesigns(syncedId);
			}
			loadLocalContentCoroutine = StartCoroutine(MakerAssets.Instance.LoadLocalContent());

			// Competition images are cached only when the current competition details are present.
			if (Competition.Instance != null && Competition.Instance.currentCompetitionDetails != null)
			{
				StartCoroutine(MakerAssets.Instance.CacheRuntimeImages("competitions/", "competition_" + Competition.Instance.currentCompetitionDetails.id, Competition.Instance.currentCompetitionDetails.banner_url));
				StartCoroutine(MakerAssets.Instance.CacheRuntimeImages("training_lab/", "training_lab_poster", "world/training_lab_poster.png"));
			}

			if (MakerAssets.showTimeStamps)
				Debug.LogWarning("Timestamp: " + new TimeSpan(DateTime.Now.Ticks - MakerAssets.ticksAtStart).TotalSeconds.ToString("N2") + " - HandleSocialEvents->OnLoggedIn after loading local content");

			UserSettings.Instance.RefreshShowTips(true);

			if (DesignManager.Instance != null)
			{
				DesignManager.Instance.isPreview = false;
				DesignManager.Instance.SetVisibleGalleryScopeButtons(SocialManager.Instance.m_eViewingPolicy);
				DesignManager.Instance.userEditingDesignCalledThisSession = false;
			}

			if (ShapePanelManager.Instance != null && ShapePanelManager.Instance.drawButton.isSelected)
			{
				ShapePanelManager.Instance.drawButton.ChangeSelection(false);
				ShapePanelManager.Instance.OnDrawButtonClicked(false);
			}


			TODOList.Instance.SaveOnboardingUserTasks();
			AnalyticsManager.Instance.OnUserLoggedIn();

            // The online path needs an internet connection and a user who is not the image maker;
            // every other case takes the offline branch below.
            if (SocialManager.IsConnectedToInternet && !SocialManager.Instance.isImageMaker)
			{
				if (SocialManager.IsLoggedIn)
				{
					Utilities.UnifiedHttpClient.SendLogFile();
					// Starts the countdown that Update turns into the slow-connection popup.
					_timeoutTimer = timeoutLengthForLogin;
					countingForLoginTimeout = true;

					// Copies the current progress flags into localUserInfo and saves it.
					// FinishLoggingInWhenOffline reads these same fields back when the next login
					// happens offline.
					SocialManager.Instance.localUserInfo.hasCreatedFirstDesign = SocialManager.Instance.userHasCreatedFirstDesign;
					SocialManager.Instance.localUserInfo.hasUsedFinishProcess = SocialManager.Instance.userHasUsedFinishProcess;
					SocialManager.Instance.localUserInfo.hasMadeMaze = GameBrowser.Instance.hasMadeMaze;
					SocialManager.Instance.localUserInfo.hasUnlockedWorld = SocialManager.Instance.worldAvailableForUser;
					SocialManager.Instance.localUserInfo.doneCustomPartTutorial = SocialManager.Instance.doneCustomPartTutorial;
					SocialManager.Instance.localUserInfo.curriculum = SocialManager.Instance.curriculum;
					SocialManager.Instance.localUserInfo.onboardingStep = (int)Onboarding.Instance.phase;
					SocialManager.Instance.localUserInfo.unlockCode = UserSettings.Instance.ProductKeyId;
					SocialManager.Instance.localUserInfo.classCode = UserSettings.Instance.ClassCode;
					SocialManager.Instance.localUserInfo.memberLevel = SocialManager.Instance.tempMemberLevel;
					SocialManager.Instance.localUserInfo.finishedOnboardingTasks = TODOList.Instance.hasCompletedOnboardingTasks;
					SocialManager.Instance.localUserInfo.Save();

					// A new account loads its hero straight away, and isWaitingForOwnedDesigns is
					// left as it was. Otherwise owned designs are requested and their loading
					// labels follow the waiting flag.
					if (createAccount)
					{
						StartCoroutine(UserSettings.Instance.LoadHero(true));
					}
					else
					{
						StartCoroutine(SocialManager.Instance.GetOwnedDesigns(gameObject));
						isWaitingForOwnedDesigns = true;

						if (DesignManager.Instance != null)
						{
							DesignManager.Instance.ownedDesignsLoadingLabel.SetActive(isWaitingForOwnedDesigns);
						}

						UserSettings.Instance.heroLoadingLabel.SetActive(isWaitingForOwnedDesigns);
					}

					StartCoroutine(SyncLocalToServerMesh());

					SyncLocalToServerUserChallenges();
					SyncLocalToServerUserTasks();

					if (ChallengeManager.Instance != null)
					{
						ChallengeManager.Instance.ClearChallenges();
					}

					RemoveDeletedDesigns();

					if (ChallengeManager.Instance != null)
						ChallengeManager.Instance.UpdateBuildingEnabledStates();

					// Marks challenges, completed challenges and hero meshes as pending for this
					// login.
					isWaitingForChallenges = true;
					isFetchingCompletedChallenges = true;
					isWaitingForHeroMeshes = true;

					// Small shape pack images are requested only on devices that are not flagged
					// as low-memory.
					if (!PerfManager.Instance.IsLowMemoryDevice())
					{
						isFetchingShapePackSmallImages = true;
						ShapeExplorer.Instance.GetSmallShapePackImages();
					}
				}

				NotificationsManager.Instance.SwitchPollingStatus(true, true);

				// The login screen is hidden here only when no sync is running and the login did
				// not come from offline mode. offlineFromLogin is cleared only afterwards, so this
				// check sees the value from the earlier login. While a sync runs, the timeout is
				// stopped so the slow-connection popup cannot appear.
				if (!SocialManager.Instance.syncInProgress && !SocialManager.Instance.offlineFromLogin)
				{
					StartCoroutine(LoginManager.Instance.HideLoginScreen(showMakersIntro));
				}
				else if (SocialManager.Instance.syncInProgress)
				{
					//if it happens to be more than 60 seconds with syncing in online mode
					countingForLoginTimeout = false;
				}

				// A queued STL path is uploaded once and then cleared, so a later login does not
				// upload it again.
				if (!string.IsNullOrEmpty(LoginManager.Instance.stlToLoadAfterLogin))
				{
					StartCoroutine(MeshImporter.Instance.StartMeshUpload(LoginManager.Instance.stlToLoadAfterLogin));
					LoginManager.Instance.stlToLoadAfterLogin = "";
				}

				UserSettings.Instance.settingsPageButton.SetActive(false);
				SocialManager.Instance.offlineFromLogin = false;
			}
			else
			{
				// Offline: the timeout is stopped, offlineFromLogin is set except for the image
				// maker, and FinishLoggingInWhenOffline is invoked immediately and then every 0.5
				// seconds until it cancels itself.
				countingForLoginTimeout = false;

				if (!SocialManager.Instance.isImageMaker)
				{
					SocialManager.Instance.offlineFromLogin = true;
				}

				InvokeRepeating("FinishLoggingInWhenOffline", 0f, 0.5f);
			}


			//Make the assumption that we are logged in
			isLoggedIn = true;
			OnUserLoggedIn?.Invoke();
		}

		/// <summary>
		/// Runs two independent tasks each frame: the login timeout countdown and the release of
		/// ready mesh groups.
		/// </summary>
		private void Update()
		{
			if (countingForLoginTimeout)
			{
				// The check comes before the decrement, so the popup appears on the first frame
				// after the timer has gone below zero. It is shown only while the login camera is
				// active, and its answer is routed to CancelDataRetrieval on this object.
				if (_timeoutTimer < 0)
				{
					countingForLoginTimeout = false;

					//not occupied by a popup
					if (ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf)
					{
						LanguageManager lm = LanguageManager.Instance;
						PopupManager.Instance.ShowYesNoPopup(lm.GetTextValue("DialogTitle17"), lm.GetTextValue("DialogContent29"), lm.GetTextValue("ButtonGoOffline"), lm.GetTextValue("ButtonWait"), gameObject, "CancelDataRetrieval", PopupType.message, 10, false, false);
						LoginManager.Instance.HideLoadingIndicator();
						PopupManager.Instance.currentPopupData = "SlowConnectionOnLogin";
					}

				}

				_timeoutTimer -= Time.deltaTime;
			}

			// Only the first queued group is examined, so at most one group is released per frame.
			if (meshGroupsReadyToProcess.Count > 0)
			{
				string groupId = meshGroupsReadyToProcess[0];
				ConvertableDataModelMesh meshInGroupForSerialisation = null;

				bool isGroupReadyToProcess = true;

				//check its all good to add
				foreach (ConvertableDataModelMesh meshData in meshesToConvert)
				{
					if (meshData.groupId == groupId)
					{
						if (meshData.complete)
						{
							if (meshInGroupForSerialisation == null)
								meshInGroupForSerialisation = meshData;
						}
						else
						{
							// An incomplete group stays at the head of the queue and is checked
							// again next frame, so groups queued behind it wait.
							isGroupReadyToProcess = false;
							break;
						}
					}
				}

				if (isGroupReadyToProcess)
				{
					// Loading of the open design is finished only if it was waiting for missing
					// meshes and its globalUID matches this group's design. The image maker and a
					// pending editor transition each have their own finish call.
					if (ShapeManager.Instance != null && ShapeManager.Instance.shapeCanvas.isWaitingForMissingMeshes
					    && ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().globalUID ==
					    meshInGroupForSerialisation.sDesignID)
					{
						if (SocialManager.Instance.isImageMaker)
						{
							ProductCreator.Instance.FinishLoadingDesign();
						}
						else if (ShapeManager.Instance.bWaitingToGoToEditor)
						{
							DesignManager.Instance.FinishLoadingDesign();
						}

						ShapeManager.Instance.shapeCanvas.isWaitingForMissingMeshes = false;
						ShapeManager.Instance.shapeCanvas.missingMeshes.Clear();
					}


					//clean out data structures
					for (int i = meshesToConvert.Count - 1; i >= 0; i--)
					{
						if (meshesToConvert[i].groupId == groupId)
						{
							meshesToConvert.RemoveAt(i);
						}
					}

					meshGroupsReadyToProcess.Remove(groupId);
				}
			}
		}

		public void GetInfoForNewAccount()
		{
			RemoveDeletedDesigns();
		}

		/// <summary>
		/// Called by the slow-connection popup. Going offline returns to the login screen; waiting
		/// restarts the full timeout and shows the loading indicator again.
		/// </summary>
		public void CancelDataRetrieval(bool goOffline)
		{
			PopupManager.Instance.currentPopupData = "";

			if (goOffline)
			{
				LoginManager.Instance.ShowLoginScreen();
			}
			else
			{
				_timeoutTimer = timeoutLengthForLogin;
				countingForLoginTimeout = true;
				LoginManager.Instance.ShowLoadingIndicator();
			}
		}

		/// <summary>
		/// Sets the SocialManager credentials before OnLoggedIn runs, so that its logged-in and
		/// offline checks see this user. Onboarding tasks are loaded and PlayerPrefs are written
		/// only after OnLoggedIn returns.
		/// </summary>
		public void LoginOffline(string username, string password, int userId)
		{
			SocialManager.Instance.m_sUsername = username;
			SocialManager.Instance.m_sPassword = password;
			SocialManager.Instance.m_nUserID = userId;

			HomeMenu.Instance.SetUnlockableTabsEnabledState(true);

			OnLoggedIn();

			TODOList.Instance.LoadOnboardingTasksForUser(false);

			PlayerPrefs.SetInt("AutoLogin", 1);
			PlayerPrefs.SetString("Username", username);
			PlayerPrefs.SetInt("UserID", userId);
			PlayerPrefs.SetString("PasswordHash", password);
		}

		/// <summary>
		/// Called repeatedly by InvokeRepeating. It returns without doing anything until the start
		/// scene references exist and MakerAssets has finished loading local designs and meshes,
		/// then runs once and cancels further calls at the end.
		/// </summary>
		public void FinishLoggingInWhenOffline()
		{
			if (ReferenceManagerStart.Instance == null || MakerAssets.Instance == null || MakerAssets.Instance.isLoadingLocalDesigns || MakerAssets.Instance.isLoadingLocalMeshes)
				return;

			//Load onboarding phase
			if (SocialManager.Instance.localUserInfo != null)
			{
				SocialManager.Instance.userHasCreatedFirstDesign = SocialManager.Instance.localUserInfo.hasCreatedFirstDesign;
				SocialManager.Instance.userHasUsedFinishProcess = SocialManager.Instance.localUserInfo.hasUsedFinishProcess;
				SocialManager.Instance.doneCustomPartTutorial = SocialManager.Instance.localUserInfo.doneCustomPartTutorial;
				GameBrowser.Instance.hasMadeMaze = SocialManager.Instance.localUserInfo.hasMadeMaze;
				SocialManager.Instance.worldAvailableForUser = SocialManager.Instance.localUserInfo.hasUnlockedWorld;
				ChallengeBrowser.Instance.seenUserChallenges = SocialManager.Instance.localUserInfo.seenUserChallenges;
				SocialManager.Instance.curriculum = SocialManager.Instance.localUserInfo.curriculum;
				Onboarding.Instance.phase = (Onboarding.Phase)SocialManager.Instance.localUserInfo.onboardingStep;
				UserSettings.Instance.SetProductKeyId(SocialManager.Instance.localUserInfo.unlockCode);
				UserSettings.Instance.SetClassCode(SocialManager.Instance.localUserInfo.classCode);
				SocialManager.Instance.tempMemberLevel = SocialManager.Instance.localUserInfo.memberLevel;
				TODOList.Instance.hasCompletedOnboardingTasks = SocialManager.Instance.localUserInfo.finishedOnboardingTasks;
			}

			UserSettings.Instance.profileUsernameLabel.text = SocialManager.Instance.m_sUsername;
			if (!LoginManager.Instance.creatingUser)
			{
				HeroEditor.Instance.PopulateDefaultHeroMeshes(true);
				StartCoroutine(UserSettings.Instance.LoadHero(true));
			}

			// Appends the internal categories without checking for duplicates already in the
			// lists.
			UserSettings.Instance.userCategories.AddRange(UserSettings.Instance.internalCategories);
			UserSettings.Instance.userCategoriesVoxel.AddRange(UserSettings.Instance.internalCategoriesVoxel);
			
			List<DataModelMesh> drawnShapes = new List<DataModelMesh>();
			List<DataModelMesh> importedShapes = new List<DataModelMesh>();
			List<DataModelMesh> ownedVoxels = new List<DataModelMesh>();
			List<DataModelMesh> communityVoxels = new List<DataModelMesh>();
			List<DataModelMesh> offlineShapes = new List<DataModelMesh>();
			List<DataModelMesh> offlineVoxels = new List<DataModelMesh>();

			// Sorts usable meshes into drawer lists. Null, locked and deleted meshes are skipped,
			// and so are meshes in the "_44" and "_23" categories, which have their own lists. A
			// mesh must also return true from GetBaseData(false). Shapes and plugins are grouped
			// by category. A voxel model owned by the current user goes to "_mine" even if its
			// category is "_community". Mesh types other than these three are ignored.
			foreach (DataModelMesh meshInDrawer in MeshManager.Instance.Meshes.Values)
			{
				if (meshInDrawer == null || !meshInDrawer.unlocked || meshInDrawer.wasDeleted)
					continue;
				
				if ((meshInDrawer.category == "_44" || meshInDrawer.category == "_23"))
					continue;
				
				if (meshInDrawer.GetBaseData(false))
				{
					if (meshInDrawer.meshType == MeshType.Shape || meshInDrawer.meshType == MeshType.Plugin)
					{
						if (meshInDrawer.category == "_drawn")
						{
							drawnShapes.Add(meshInDrawer);
						}
						else if (meshInDrawer.category == "_imported")
						{
							importedShapes.Add(meshInDrawer);
						}
						else
						{
							offlineShapes.Add(meshInDrawer);
						}
					}
					else if (meshInDrawer.meshType == MeshType.VoxelModel)
					{
						if (meshInDrawer.ownerID == SocialManager.Instance.m_nUserID)
						{
							ownedVoxels.Add(meshInDrawer);
						}
						else if (meshInDrawer.category == "_community")
						{
							communityVoxels.Add(meshInDrawer);
						}
						else
						{
							offlineVoxels.Add(meshInDrawer);
						}
					}
				}
			}

			// The "_drawn" key always exists after this point, but its list is replaced only when
			// local drawn shapes were found; otherwise the existing list is kept.
			if (!meshInCategoriesIds.ContainsKey("_drawn"))
			{
				meshInCategoriesIds.Add("_drawn", new List<string>());
			}

			if (drawnShapes.Count > 0)
			{
				//change user category list
				meshInCategoriesIds["_drawn"] = MakerAssets.Instance.GetLocalMeshListForCategory(drawnShapes);
			}

			if (!meshInCategoriesIds.ContainsKey("_imported"))
			{
				meshInCategoriesIds.Add("_imported", new List<string>());
			}
			if (importedShapes.Count > 0)
			{
				meshInCategoriesIds["_imported"] = MakerAssets.Instance.GetLocalMeshListForCategory(importedShapes);
			}

			// The "_offline" category is added to the user's categories only when at least one
			// shape fell outside "_drawn" and "_imported".
			if (offlineShapes.Count > 0)
			{
				if (!UserSettings.Instance.userCategories.Contains("_offline"))
					UserSettings.Instance.userCategories.Add("_offline");

				if (!meshInCategoriesIds.ContainsKey("_offline"))
				{
					meshInCategoriesIds.Add("_offline", new List<string>());
				}
				meshInCategoriesIds["_offline"] = MakerAssets.Instance.GetLocalMeshListForCategory(offlineShapes);
			}

			//do the same for the voxel categories
			if (!meshInVoxelCategoriesIds.ContainsKey("_mine"))
			{
				meshInVoxelCategoriesIds.Add("_mine", new List<string>());
			}

			if (ownedVoxels.Count > 0)
			{
				//change user category list
				meshInVoxelCategoriesIds["_mine"] = MakerAssets.Instance.GetLocalMeshListForCategory(ownedVoxels);
			}

			if (!meshInVoxelCategoriesIds.ContainsKey("_community"))
			{
				meshInVoxelCategoriesIds.Add("_community", new List<string>());
			}
			if (communityVoxels.Count > 0)
			{
				meshInVoxelCategoriesIds["_community"] = MakerAssets.Instance.GetLocalMeshListForCategory(communityVoxels);
			}

			if (offlineVoxels.Count > 0)
			{
				if (!UserSettings.Instance.userCategoriesVoxel.Contains("_offline"))
					UserSettings.Instance.userCategoriesVoxel.Add("_offline");

				if (!meshInVoxelCategoriesIds.ContainsKey("_offline"))
				{
					meshInVoxelCategoriesIds.Add("_offline", new List<string>());
				}
				meshInVoxelCategoriesIds["_offline"] = MakerAssets.Instance.GetLocalMeshListForCategory(offlineVoxels);
			}

			// Any other current category is reset to "_44". For example, "_offline" becomes "_44",
			// while "_imported" stays.
			if (UserSettings.Instance.currentCategory != "_drawn" && UserSettings.Instance.currentCategory != "_imported" && UserSettings.Instance.currentCategory != "_44")
			{
				UserSettings.Instance.currentCategory = "_44";
			}

			if (UserSettings.Instance.currentCategoryVoxel != "_mine" && UserSettings.Instance.currentCategoryVoxel != "_community"
				&& UserSettings.Instance.currentCategoryVoxel != "_23")
			{
				UserSettings.Instance.currentCategoryVoxel = "_23";
			}




			// Offline mode always clears the teacher flag and marks the custom part tutorial as
			// done, overriding the value restored above.
			SocialManager.Instance.isTeacher = false;
			SocialManager.Instance.doneCustomPartTutorial = true;

			if (ChallengeManager.Instance != null)
			{
				ChallengeManager.Instance.SetOfflineChallengeData();
			}

			SocialManager.Instance.m_bIsLoggedIn = true;
			StartCoroutine(LoginManager.Instance.HideLoginScreen());

			//profile pic may not show properly on startup in offline mode, this fixes it
			Texture2D heroPic = UserSettings.Instance.GetHeroPicForCurrentUser();
			if (heroPic)
				UserSettings.Instance.heroTexture.mainTexture = heroPic;

			// Stops the repeating invoke started by OnLoggedIn, so this setup runs only once per
			// offline login.
			CancelInvoke("FinishLoggingInWhenOffline");
		}

		/// <summary>
		/// Sends a mesh to the server only when the user is logged in and online; otherwise nothing
		/// is sent.
		/// </summary>
		public void AddMesh(DataModelMesh meshData)
		{
			if (SocialManager.IsLoggedIn && SocialManager.IsConnectedToInternet)
			{
				//create string array of tags
				List<string> tmpTagStrings = new List<string>();
				// Tags are sent as one comma-joined string, for example "car,red" for two tags.
				foreach (DataModelTag tmpTag in meshData.tagDatas)
				{
					tmpTagStrings.Add(tmpTag.text);
				}

				Texture2D thumbnailTexture = meshData.GetTexture();
				Texture2D largeTexture = meshData.GetLargeTexture();
				Texture2D extraTexture = meshData.GetExtraTexture();

				Texture2D readableThumbnail = null;
				Texture2D readableLarge = null;
				Texture2D readableExtra = null;

				Texture2D thumbnailToSend = thumbnailTexture;
				Texture2D largeToSend = largeTexture;
				Texture2D extraToSend = extraTexture;

				// When a texture cannot be read, IsNotReadable supplies a readable copy, and that
				// copy is encoded in place of the original.
				if (thumbnailTexture != null && ImageCompression.IsNotReadable(thumbnailTexture, out readableThumbnail))
				{
					thumbnailToSend = readableThumbnail;
				}

				if (largeTexture != null && ImageCompression.IsNotReadable(largeTexture, out readableLarge))
				{
					largeToSend = readableLarge;
				}

				if (extraTexture != null && ImageCompression.IsNotReadable(extraTexture, out readableExtra))
				{
					extraToSend = readableExtra;
				}

				// The counter is incremented before the request is made.
				_addMeshCallsInProgress++;
				SocialManager.Instance.AddMesh(
					meshData.uniqueID,
					meshData.meshName,
					meshData.GetLocalisedDescription() != null
						? meshData.GetLocalisedDescription()
						: "",
					meshData.cost,
					meshData.designUid,
					meshData.parentUID,
					meshData.readOnly,
					meshData.isPublic,
					meshData.isInDrawer,
					meshData.isInToyDesignerDrawer,
					meshData.isInVoxelDrawer,
					meshData.isInHeroDrawer,
					meshData.meshType,
					string.Join(",", tmpTagStrings.ToArray()),
					meshData.DoSerializeBase(),
					thumbnailToSend != null ? thumbnailToSend.EncodeToJPG(95) : null,
					largeToSend != null ? largeToSend.EncodeToJPG(95) : null,
					extraToSend != null ? extraToSend.EncodeToPNG() : null,
					false,
					-1,
					false,
					false,
					gameObject,
					SvgImporterHelper.CountsTowardSvgImportAllowance(meshData));

				// Only the temporary readable copies are destroyed; the mesh's own textures are
				// left alone.
				if (readableThumbnail != null)
				{
					Destroy(readableThumbnail);
				}

				if (readableLarge != null)
				{
					Destroy(readableLarge);
				}

				if (readableExtra != null)
				{
					Destroy(readableExtra);
				}
			}

		}


		/// <summary>
		/// When onlyMetadata is true, null is passed in place of the serialised mesh data. The
		/// description is always sent as an empty string.
		/// </summary>
		public void EditMesh(DataModelMesh meshData, bool onlyMetadata)
		{
			if (SocialManager.IsLoggedIn && SocialManager.IsConnectedToInternet)
			{
				List<string> tmpTagStrings = new List<string>();
				foreach (DataModelTag tmpTag in meshData.tagDatas)
				{
					tmpTagStrings.Add(tmpTag.text);
				}

				//create string array of tags
				SocialManager.Instance.EditMesh(meshData.uniqueID, meshData.meshName, "", meshData.cost, string.Join(",", tmpTagStrings.ToArray()), "", onlyMetadata ? null : meshData.DoSerializeBase(), false, meshData.designUid, gameObject);
			}
		}
	}
}
