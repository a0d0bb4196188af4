/*
 * Profile popup for a user. SetUser shows the name and, when online, asks SocialManager for user
 * info, with replies routed through HandleSocialEvents. FillUserData then fills the labels, follow
 * and block toggles and medals, and starts the avatar preview; HeroLoaded finishes it when the
 * hero is ready. Button handlers send follow and block requests or jump to the gallery or
 * challenges before closing. The static Instance points at the enabled popup. Awake swaps the
 * shared profile light's rotation and ClosePopup restores it.
 */
using ArabicSupport;
using CyneRa.Extensions;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class UserPopup : MonoBehaviour
	{
		public MEButtonPopout moreButton;

		public GameObject loadingPanel;

		public GameObject loadingIcon;

		public GameObject loadingDots;

		public GameObject buttonRoot;

		public GameObject challengesButton;

		public UIGrid medalsGrid;

		public Animator anim;

		public UIViewport uiViewport;

		public GameObject isoPanel;

		public Hero hero;

		public UILabel userNameLabel;

		public UILabel levelNumLabel;

		public UILabel levelNameLabel;

		public UILabel joinDateLabel;

		public UILabel descriptionLabel;

		public Transform backgroundTransform;

		public UIButtonSelectable followButton;

		public UIButtonSelectable blockedButton;

		public UILabel designCountLabel;

		public UILabel commentsLabel;

		public UILabel likeCountLabel;

		public UILabel viewCountLabel;

		public UILabel followerCountLabel;

		public UILabel tokensLabel;

		public UILabel mentionsLabel;

		[HideInInspector]
		public int currentUserId;

		[HideInInspector]
		public bool isFollowedByMe;

		/// <summary>
		/// Records that the description was switched to right alignment, so a later non-Arabic
		/// description can restore the original alignment.
		/// </summary>
		private bool hasBeenArabic;

		private NGUIText.Alignment originalDescriptionAlignment;

		private static UserPopup instance;

		/// <summary>
		/// The profile light's rotation before Awake replaced it; only ClosePopup puts it back.
		/// </summary>
		private Quaternion _origRotation;

		/// <summary>
		/// Null while no popup is enabled, because OnEnable sets it and OnDisable clears it.
		/// </summary>
		public static UserPopup Instance => instance;

		private void Awake()
		{
			uiViewport.sourceCamera = ReferenceManagerSplash.Instance.popupsCamera;
			// Spins the loading icon one full turn every 7 seconds at constant speed, looping
			// forever.
			iTween.RotateBy(loadingIcon, iTween.Hash("z", -1f, "time", 7f, "easetype", "linear", "looptype", "loop"));
			_origRotation = ReferenceManagerSplash.Instance.userProfileLight.transform.rotation;
			ReferenceManagerSplash.Instance.userProfileLight.transform.rotation = ReferenceManagerStart.Instance.isoGalleryLight.transform.rotation;
			originalDescriptionAlignment = descriptionLabel.alignment;
		}

		private void OnEnable()
		{
			instance = this;
			// The challenges button is shown only for user level 3 and above.
			bool active = UserSettings.Instance.userLevel >= 3;
			challengesButton.SetActive(active);
		}

		private void OnDisable()
		{
			instance = null;
		}

		public void SetUser(int nID, string sName)
		{
			currentUserId = nID;
			userNameLabel.text = sName;
			// Offline, only the name is shown and the loading panel stays up.
			if (SocialManager.IsConnectedToInternet)
			{
				SocialManager.Instance.GetUserInfo(currentUserId, HandleSocialEvents.Instance.gameObject, "");
			}
		}

		public void FillUserData(string heroUid, string sName, string sDescription, int nComments, int nDesigns, int nViews, int nLikes, int nFollowers, bool bIsFollowedByMe, bool blocked, int levelNum, string levelName, string sTime, int tokens, int mentions, int gold, int silver, System.DateTime avatarUpdatedAt)
		{
			loadingPanel.SetActive(false);
			buttonRoot.SetActive(true);
			PopupManager.SetLayer(isoPanel, LayerMask.NameToLayer("Water"));
			PopupManager.SetLayer(buttonRoot, LayerMask.NameToLayer("ImportedMeshManipulation"));
			userNameLabel.text = sName;
			joinDateLabel.text = sTime;
			// An empty description shows a localized placeholder instead.
			if (sDescription == "")
			{
				descriptionLabel.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("UserPopupNoDescription", true, null);
			}
			else
			{
				// Arabic text is reshaped and wrapped to the label width, then right-aligned.
				if (ArabicFixer.HasArabicCharacters(sDescription))
				{
					sDescription = ArabicFixer.Fix(sDescription, true);
					sDescription = ArabicFixer.GetCorrectMultiLineText(sDescription, descriptionLabel.width, descriptionLabel.bitmapFont, descriptionLabel.ArabicFontSize);
					descriptionLabel.alignment = NGUIText.Alignment.Right;
					hasBeenArabic = true;
				}
				else if (hasBeenArabic)
				{
					descriptionLabel.alignment = originalDescriptionAlignment;
					hasBeenArabic = false;
				}
				descriptionLabel.text = sDescription;
			}
			designCountLabel.text = nDesigns.ToString();
			commentsLabel.text = nComments.ToString();
			viewCountLabel.text = nViews.ToString();
			likeCountLabel.text = nLikes.ToString();
			followerCountLabel.text = nFollowers.ToString();
			followButton.ChangeSelection(bIsFollowedByMe);
			blockedButton.ChangeSelection(blocked);
			// The level name is reshaped only when the UI language is Arabic, whatever script the
			// description uses.
			if (ArabicFixer.IsCurrentLanguageArabic)
			{
				levelName = ArabicFixer.Fix(levelName, true);
			}
			levelNameLabel.text = levelName;
			levelNumLabel.text = levelNum.ToString();
			mentionsLabel.text = mentions.ToString();
			tokensLabel.text = tokens.ToString();
			// Gold medals use the prefab's own sprite; silver ones swap the sprite name; the grid
			// is repositioned only when at least one medal was added.
			if (gold > 0 || silver > 0)
			{
				for (int i = 0; i < gold; i++)
				{
					NGUITools.AddChild(medalsGrid.gameObject, PopupManager.Instance.uiMedalPrefab);
				}
				for (int j = 0; j < silver; j++)
				{
					NGUITools.AddChild(medalsGrid.gameObject, PopupManager.Instance.uiMedalPrefab).GetComponent<UISprite>().spriteName = "MAK_Follow User_Silver Medal";
				}
				medalsGrid.Reposition();
			}
			// The avatar preview runs as a coroutine on this popup; the loading dots stay visible
			// until HeroLoaded hides them.
			if (heroUid != string.Empty)
			{
				loadingDots.SetActive(true);
				PopupManager.Instance.loadingHeroesForUserPopup.Add(heroUid);
				StartCoroutine(SocialManager.Instance.PreviewDesign(heroUid, avatarUpdatedAt, HandleSocialEvents.Instance.gameObject, true, false, null));
			}
		}

		public void ClosePopup()
		{
			ReferenceManagerSplash.Instance.userProfileLight.transform.rotation = _origRotation;
			Object.Destroy(base.gameObject);
		}

		/// <summary>
		/// The follower count is bumped locally even when offline; the label must hold an integer,
		/// as FillUserData leaves it, or int.Parse throws.
		/// </summary>
		public void FollowUserButtonPressed()
		{
			if (SocialManager.Instance.m_bIsConnectedToInternet)
			{
				AnalyticsManager.Instance.LogEvent("SGI:UserPopup:Follow", 1f);
				SocialManager.Instance.FollowUser(currentUserId, HandleSocialEvents.Instance.gameObject);
				// The follow task is credited only when following someone other than the signed-in
				// user.
				if (currentUserId != SocialManager.Instance.m_nUserID)
				{
					TODOList.Instance.DidTask(TODOList.Objective.FollowUser, 1, currentUserId.ToString());
				}
			}
			followerCountLabel.text = (int.Parse(followerCountLabel.text) + 1).ToString();
		}

		public void UnfollowUserButtonPressed()
		{
			if (SocialManager.Instance.m_bIsConnectedToInternet)
			{
				AnalyticsManager.Instance.LogEvent("SGI:UserPopup:Follow", 0f);
				SocialManager.Instance.UnfollowUser(currentUserId, HandleSocialEvents.Instance.gameObject);
			}
			followerCountLabel.text = (int.Parse(followerCountLabel.text) - 1).ToString();
		}

		public void ReportUserButtonPressed()
		{
			isoPanel.SetActive(false);
			buttonRoot.SetActive(false);
			// Reports the ID held by PopupManager's currentUserPopup, then closes the menu and
			// this popup.
			PopupManager.Instance.ShowReportPopup(EnuReportPopupType.ReportUser, PopupManager.Instance.currentUserPopup.currentUserId.ToString());
			moreButton.Close();
			ClosePopup();
		}

		/// <summary>
		/// Block and unblock only close the more menu; the popup stays open.
		/// </summary>
		public void BlockUserPressed()
		{
			if (SocialManager.Instance.m_bIsConnectedToInternet)
			{
				SocialManager.Instance.BlockUser(currentUserId, HandleSocialEvents.Instance.gameObject);
			}
			moreButton.Close();
		}

		public void UnblockUserPressed()
		{
			if (SocialManager.Instance.m_bIsConnectedToInternet)
			{
				SocialManager.Instance.UnblockUser(currentUserId, HandleSocialEvents.Instance.gameObject);
			}
			moreButton.Close();
		}

		/// <summary>
		/// Each reference is checked first, so any missing part is skipped without an error.
		/// </summary>
		public void HeroLoaded()
		{
			if (anim != null)
			{
				anim.enabled = true;
			}
			if (loadingDots != null)
			{
				loadingDots.SetActive(false);
			}
			if (hero != null)
			{
				hero.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Water"));
			}
		}

		/// <summary>
		/// Own or default user opens My Designs; otherwise, with the editor off, the gallery is
		/// filtered by author at once, and with it on, DesignManager runs the search later.
		/// </summary>
		public void SearchUserInGallery()
		{
			AnalyticsManager.Instance.LogEvent("SGI:UserPopup:ViewDesigns", -1f);
			if (currentUserId == SocialManager.Instance.m_nDefaultUserID || currentUserId == SocialManager.Instance.m_nUserID)
			{
				HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.myDesignsTab);
				HomeMenu.Instance.MyDesignsTabSelected(false);
			}
			else if (!ShapeManager.Instance.isEditorEnabled)
			{
				HomeMenu.Instance.GalleryTabSelected(false);
				HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.galleryTab);
				SelectedGalleryItem.Instance.ShowDesignsByAuthor(currentUserId, userNameLabel.text);
			}
			else
			{
				HomeMenu.Instance.GalleryTabSelected(false);
				// The coroutine runs on DesignManager because ClosePopup destroys this object
				// right after, and Unity stops coroutines when their object is destroyed.
				DesignManager.Instance.StartCoroutine(DesignManager.Instance._SearchUserInGalleryWhenReady(currentUserId, userNameLabel.text));
			}
			ClosePopup();
		}

		public void SearchUserInChallenges()
		{
			HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.challengeTab);
			HomeMenu.Instance.ChallengeTabSelected(false, true);
			// Fills the challenge search box with "@" plus the shown name before the search below
			// runs.
			ChallengeBrowser.Instance.missionScroller.searchInput.value = "@" + userNameLabel.text;
			ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.challengeBrowser;
			ChallengeManager.Instance.ConfigureChallengeTab(true, false, false, ChallengeManager.ChallengeLocation.navigationMap);
			IsoWorld.Instance.ToggleVisibility(false);
			ChallengeBrowser.Instance.spaceBackground.SetActive(true);
			ChallengeBrowser.Instance.createChallengePanel.SetActive(false);
			ChallengeBrowser.Instance.selectedChallengePanel.SetActive(false);
			ChallengeBrowser.Instance.browserPanel.SetActive(true);
			ChallengeBrowser.Instance.missionScroller.Search("world", "hot", "all", 0, true, currentUserId);
			ClosePopup();
		}
	}
}
