/*
 * Runs the home screen's bottom tab bar, with the one instance set in Awake reachable through the
 * static Instance. OpenTab sends a tab to its handler and then calls SilentlySelectTab, which
 * passes true to ChangeSelection only for that tab. Each handler hides whatever else is showing
 * (challenge screen, profile panel, competition zone, free design panel, a running game) through
 * the shared singleton managers before showing its own content. The challenge, gallery, design and
 * my-designs handlers stop early when the shape editor is open and pass their tab to
 * DesignManager.LeaveEditor instead. Other members move the top bar, lock or unlock tabs, switch
 * the hero-only layout and report whether the selected tab is on its root view.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using CyneRa.OAuth2;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy {

public class HomeMenu : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so it is null until then, and a later HomeMenu overwrites it.
	/// </summary>
	public static HomeMenu Instance;

	public GameObject topBar;

	public UIButtonSelectable challengeTab;

	public UIButtonSelectable galleryTab;

	public UIButtonSelectable designTab;

	public UIButtonSelectable myDesignsTab;

	public UIButtonSelectable meTab;

	public GameObject[] borders;

	public Collider[] disableCollidersWhenLocked;

	public GameObject[] enableObjectsWhenLocked;

	public UITexture[] makeGreyscaleWhenLocked;

	public Material texGreyScaleMat;

	public GameObject overlay;

	public UIWidget anchorWidget;

	public GameObject newDesignsBadge;

	public UIPanel meShadowPanel;

	public UIPanel usernameScrollPanel;

	public UIPanel mePicturePanel;

	public UIPanel meOtherPanel;

	public UISprite challengeTabIcon;

	public UILabel challengeTabLabel;

	public GameObject meShieldObject;

	/// <summary>
	/// Checks challenge, gallery, design, my-designs, then me, and returns the first selected tab,
	/// or null when none is selected; GetSelectedTab checks in a different order, so the two differ
	/// only when more than one tab is selected.
	/// </summary>
	public UIButtonSelectable CurrentTab
	{
		get
		{
			if (!challengeTab.isSelected)
			{
				if (!galleryTab.isSelected)
				{
					if (!designTab.isSelected)
					{
						if (!myDesignsTab.isSelected)
						{
							if (!meTab.isSelected)
							{
								return null;
							}
							return meTab;
						}
						return myDesignsTab;
					}
					return designTab;
				}
				return galleryTab;
			}
			return challengeTab;
		}
	}

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		// Loops a punch of 50 about z on the new-designs badge, lasting 1.75 seconds after a 3
		// second delay.
		iTween.PunchRotation(newDesignsBadge, iTween.Hash("z", 50f, "delay", 3f, "time", 1.75f, "looptype", "loop"));
	}

	/// <summary>
	/// Tweens the bar to y 464, which is 80 units above the shown height of 384, over one second;
	/// when the bar is inactive in the hierarchy the position is set at once, so it is already in
	/// place when the bar becomes active.
	/// </summary>
	public void HideTopBar()
	{
		if (topBar.activeInHierarchy)
		{
			topBar.transform.DOLocalMoveY(464f, 1f);
		}
		else
		{
			topBar.transform.localPosition = new Vector2(topBar.transform.localPosition.x, 464f);
		}
	}

	/// <summary>
	/// Same as HideTopBar but to y 384.
	/// </summary>
	public void ShowTopBar()
	{
		if (topBar.activeInHierarchy)
		{
			topBar.transform.DOLocalMoveY(384f, 1f);
		}
		else
		{
			topBar.transform.localPosition = new Vector2(topBar.transform.localPosition.x, 384f);
		}
	}

	/// <summary>
	/// Only the gallery and my-designs handlers receive supressAnalytics. A tab that matches none
	/// of the five runs no handler, but SilentlySelectTab still deselects all five; with null,
	/// every tab ends up deselected.
	/// </summary>
	public void OpenTab(UIButtonSelectable tab, bool supressAnalytics = false)
	{
		if (tab == challengeTab)
		{
			ChallengeTabSelected();
		}
		else if (tab == meTab)
		{
			MeTabSelected();
		}
		else if (tab == galleryTab)
		{
			GalleryTabSelected(supressAnalytics);
		}
		else if (tab == designTab)
		{
			DesignTabSelected();
		}
		else if (tab == myDesignsTab)
		{
			MyDesignsTabSelected(supressAnalytics);
		}
		SilentlySelectTab(tab);
	}

	public void SilentlySelectTab(UIButtonSelectable tabToSelect)
	{
		List<UIButtonSelectable> tabs = new List<UIButtonSelectable>
		{
			challengeTab,
			meTab,
			galleryTab,
			designTab,
			myDesignsTab
		};
		foreach (UIButtonSelectable item in tabs)
		{
			bool changeSelection = item == tabToSelect;
			item.ChangeSelection(changeSelection);
		}
	}

	public UIButtonSelectable GetSelectedTab()
	{
		if (challengeTab.isSelected)
		{
			return challengeTab;
		}
		if (meTab.isSelected)
		{
			return meTab;
		}
		if (galleryTab.isSelected)
		{
			return galleryTab;
		}
		if (designTab.isSelected)
		{
			return designTab;
		}
		if (myDesignsTab.isSelected)
		{
			return myDesignsTab;
		}
		return null;
	}

	/// <summary>
	/// With enabled true, colliders are on, lock markers hidden and textures drop back to a null
	/// material; with false, colliders are off, markers shown and textures use texGreyScaleMat.
	/// </summary>
	public void SetUnlockableTabsEnabledState(bool enabled)
	{
		foreach (Collider collider in disableCollidersWhenLocked)
		{
			collider.enabled = enabled;
		}
		foreach (GameObject lockedObject in enableObjectsWhenLocked)
		{
			lockedObject.SetActive(!enabled);
		}
		foreach (UITexture texture in makeGreyscaleWhenLocked)
		{
			texture.material = (enabled ? null : texGreyScaleMat);
		}
	}

	/// <summary>
	/// Works only while the iso world root is active; cancelling the pending
	/// ShowTrainingLabPromptHand invoke keeps it from firing again after the hand is shown here and
	/// set to play "point".
	/// </summary>
	public void PressedLockedTab()
	{
		if (IsoWorld.Instance.isoWorldRoot.activeSelf)
		{
			ChallengeManager.Instance.CancelInvoke("ShowTrainingLabPromptHand");
			IsoWorld.Instance.trainingLabPromptHand.gameObject.SetActive(value: true);
			IsoWorld.Instance.trainingLabPromptHand.Play("point");
		}
	}

	/// <summary>
	/// Hero-only mode hides the four other tabs and the borders and leaves the me tab; the top bar
	/// is shown only in hero-only mode.
	/// </summary>
	public void ToggleHeroOnly(bool heroOnly)
	{
		challengeTab.gameObject.SetActive(!heroOnly);
		galleryTab.gameObject.SetActive(!heroOnly);
		designTab.gameObject.SetActive(!heroOnly);
		myDesignsTab.gameObject.SetActive(!heroOnly);
		for (int i = 0; i < borders.Length; i++)
		{
			borders[i].SetActive(!heroOnly);
		}
		if (heroOnly)
		{
			// The added panel and depths 51 to 54 draw the me tab and its parts above the rest.
			// An existing panel is reused, so repeated calls in hero-only mode add only one UIPanel.
			UIPanel mePanel = meTab.gameObject.GetComponent<UIPanel>();
			if (mePanel == null)
			{
				mePanel = meTab.gameObject.AddComponent<UIPanel>();
			}
			mePanel.depth = 51;
			meShadowPanel.depth = 52;
			mePicturePanel.depth = 53;
			meShieldObject.GetComponent<UIPanel>().depth = 54;
			newDesignsBadge.SetActive(value: false);
		}
		else
		{
			// Removing the added panel puts the me tab back under its parent panel; Object.Destroy
			// takes effect at the end of the frame.
			UIPanel panel = meTab.gameObject.GetComponent<UIPanel>();
			if (panel != null)
			{
				UnityEngine.Object.Destroy(panel);
			}
			// Hero-only mode turned the badge off, so its state is handed back to DesignManager
			// here.
			DesignManager.Instance.UpdateNewDesignsBadge();
			meShadowPanel.depth = 11;
			mePicturePanel.depth = 12;
			meShieldObject.GetComponent<UIPanel>().depth = 13;
		}
		topBar.SetActive(heroOnly);
	}

	/// <summary>
	/// While a daily challenge is being viewed with the iso world showing, the tab only goes back
	/// from it and returns, skipping the promise prompt; with the world hidden, the flag is reset
	/// and the normal path runs.
	/// </summary>
	public void ChallengeTabSelected(bool force = false, bool noSearch = false)
	{
		NotificationsManager.Instance.messageScroller.selectedNotification = false;
		if (IsoWorld.Instance.lookingAtDailyChallenge)
		{
			if (IsoWorld.Instance.isoWorldRoot.activeInHierarchy)
			{
				IsoWorld.Instance.BackFromDailyChallenge();
				return;
			}
			IsoWorld.Instance.ResetLookingAtDailyChallenge();
		}
		if (GameMaker.Instance.ActiveGame != null)
		{
			GameMaker.Instance.ActiveGame.EndPlaying(GameState.Inactive);
			GameMaker.Instance.ActiveGame = null;
		}
		ChallengeTabSelectedAtLocation(ChallengeManager.ChallengeLocation.navigationMap);
		// Users at level 3 or above who have not promised get this in-app notification every time
		// this point is reached.
		if (UserSettings.Instance.userLevel >= 3 && !SocialManager.Instance.hasPromised)
		{
			string textValue = LanguageManager.Instance.GetTextValue("NotificationAskPromise");
			NotificationsManager.Instance.AddInAppNotification(-100, "makers_promise", "", textValue, "", "", "", "", "", 0, isLocalized: false, "", "", "", localAssessment: false, "");
		}
	}

	/// <summary>
	/// Hides the free design panel and moves the anchor widget before the editor check, so both
	/// happen even when the editor is left instead.
	/// </summary>
	public void ChallengeTabSelectedAtLocation(ChallengeManager.ChallengeLocation location, bool force = false, bool noSearch = false)
	{
		ReferenceManagerStart.Instance.freeDesignPanel.SetActive(value: false);
		anchorWidget.transform.position = challengeTab.transform.position;
		// ShapeManager.Instance is tested for existence here, unlike the other handlers.
		if (ShapeManager.Instance && ShapeManager.Instance.isEditorEnabled)
		{
			DesignManager.Instance.LeaveEditor(fromNotification: false, viewMoreChallengeDesigns: false, forced: false, forcedNoChallenge: false, challengeTab, openSettings: false, fromCompleteButton: false, dontSave: false);
			return;
		}
		if (Competition.Instance.zonePanel.activeSelf)
		{
			Competition.Instance.DisplayCompetitionZone(visible: false);
		}
		// Does nothing more when the iso world root and main square are both active and the target
		// is the navigation map; any other case ends a running game and opens the challenge
		// screen.
		if (!IsoWorld.Instance.isoWorldRoot.activeSelf || location != ChallengeManager.ChallengeLocation.navigationMap || !IsoWorld.Instance.mainSquare.activeSelf)
		{
			if (GameMaker.Instance.ActiveGame != null)
			{
				GameMaker.Instance.ActiveGame.EndPlaying(GameState.Inactive);
				GameMaker.Instance.ActiveGame = null;
			}
			// The navigation map is never written to currentLocation here, so the last other
			// location stays stored.
			if (location != ChallengeManager.ChallengeLocation.navigationMap)
			{
				ChallengeManager.Instance.currentLocation = location;
			}
			ChallengeManager.Instance.ShowChallengeScreen(noSearch);
			DesignManager.Instance.currentModule = EnuDesignType.Normal;
			DesignManager.Instance.CloseTutorialPrompt();
		}
	}

	/// <summary>
	/// Unlike the other handlers this one does not check the editor, and it hides the challenge
	/// screen unconditionally.
	/// </summary>
	public void MeTabSelected()
	{
		CameraFader.Instance.CancelCameraFades();
		UserSettings.Instance.buttonSettings.GetComponentInChildren<UILabel>();
		UserSettings.Instance.buttonProfile.GetComponentInChildren<UILabel>();
		NotificationsManager.Instance.messageScroller.selectedNotification = false;
		IsoWorld.Instance.ToggleVisibility(show: false);
		ChallengeManager.Instance.ClosePopupTutorials();
		ChallengeManager.Instance.HideChallengeScreen();
		GameMaker.Instance.HideGameBrowser();
		AnalyticsManager.Instance.LogScreen("profile");
		// loggedFirstAction is shared by the me, gallery, design and my-designs handlers, so only
		// the first of them the user opens logs its first-action event.
		if (!AnalyticsManager.Instance.loggedFirstAction)
		{
			AnalyticsManager.Instance.LogEvent("User:FirstAction:MeTab", -1f);
			AnalyticsManager.Instance.loggedFirstAction = true;
		}
		ReferenceManagerStart.Instance.freeDesignPanel.SetActive(value: false);
		anchorWidget.transform.position = meTab.transform.position;
		UserSettings.Instance.OnShowProfileMasterPanelClicked();
		UserSettings.Instance.FixDescriptionText();
		if (GameMaker.Instance.ActiveGame != null)
		{
			GameMaker.Instance.ActiveGame.EndPlaying(GameState.Inactive);
			GameMaker.Instance.ActiveGame = null;
		}
		// A stored linked service name that is neither a valid OAuth service name nor "none" is
		// refreshed through OAuth2Utils using the user's id, name and session tokens.
		if (!OAuth2Utils.IsValidOAuthServiceName(SocialManager.Instance.userLinkedOAuthService) && SocialManager.Instance.userLinkedOAuthService != "none")
		{
			OAuth2Utils.UpdateUserLinkedOAuthService(SocialManager.Instance.m_nUserID, SocialManager.Instance.m_sUsername, SocialManager.Instance.m_sSessionToken, SocialManager.Instance.m_sClientSessionToken);
		}
	}

	/// <summary>
	/// The free design panel is hidden before the editor check, so it closes even when the editor
	/// is left instead.
	/// </summary>
	public void GalleryTabSelected(bool supressAnalytics = false)
	{
		CameraFader.Instance.CancelCameraFades();
		NotificationsManager.Instance.messageScroller.selectedNotification = false;
		IsoWorld.Instance.ToggleVisibility(show: false);
		ChallengeManager.Instance.ClosePopupTutorials();
		GameMaker.Instance.HideGameBrowser();
		if (!AnalyticsManager.Instance.loggedFirstAction)
		{
			AnalyticsManager.Instance.LogEvent("User:FirstAction:GalleryTab");
			AnalyticsManager.Instance.loggedFirstAction = true;
		}
		ReferenceManagerStart.Instance.freeDesignPanel.SetActive(value: false);
		anchorWidget.transform.position = galleryTab.transform.position;
		if (ShapeManager.Instance.isEditorEnabled)
		{
			DesignManager.Instance.LeaveEditor(fromNotification: false, viewMoreChallengeDesigns: false, forced: false, forcedNoChallenge: false, galleryTab, openSettings: false, fromCompleteButton: false, dontSave: false);
			return;
		}
		if (ChallengeManager.Instance.rootObject.activeSelf)
		{
			ChallengeManager.Instance.HideChallengeScreen();
		}
		if (UserSettings.Instance.profileMasterPanel.activeSelf)
		{
			UserSettings.Instance.HideMasterPanel();
		}
		if (Competition.Instance.zonePanel.activeSelf)
		{
			Competition.Instance.DisplayCompetitionZone(visible: false);
		}
		if (ReferenceManagerSplash.Instance.editorHero != null)
		{
			ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(value: false);
		}
		DesignManager.Instance.SetGalleryType(DesignManager.GalleryType.Regular);
		DesignManager.Instance.currentModule = EnuDesignType.Normal;
		// Opens the regular gallery with its search cleared; the home cameras are then turned on
		// with showMyDesigns false.
		DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonGallery, clearCurrentSearch: true);
		EventManager.EnableHomeScreenCameras(enable: true, showMyDesigns: false, fromSelectedGalleryItem: false, supressAnalytics);
		if (GameMaker.Instance.ActiveGame != null)
		{
			GameMaker.Instance.ActiveGame.EndPlaying(GameState.Inactive);
			GameMaker.Instance.ActiveGame = null;
		}
	}

	public void DesignTabSelected()
	{
		CameraFader.Instance.CancelCameraFades();
		NotificationsManager.Instance.messageScroller.selectedNotification = false;
		IsoWorld.Instance.ToggleVisibility(show: false);
		ChallengeManager.Instance.ClosePopupTutorials();
		GameMaker.Instance.HideGameBrowser();
		AnalyticsManager.Instance.LogScreen("freeDesign");
		if (!AnalyticsManager.Instance.loggedFirstAction)
		{
			AnalyticsManager.Instance.LogEvent("User:FirstAction:FreeDesignTab");
			AnalyticsManager.Instance.loggedFirstAction = true;
		}
		anchorWidget.transform.position = designTab.transform.position;
		if (ShapeManager.Instance.isEditorEnabled)
		{
			DesignManager.Instance.LeaveEditor(fromNotification: false, viewMoreChallengeDesigns: false, forced: false, forcedNoChallenge: false, designTab, openSettings: false, fromCompleteButton: false, dontSave: false);
			return;
		}
		DesignManager.Instance.CloseMultiClassPopup();
		if (ChallengeManager.Instance.rootObject.activeSelf)
		{
			ChallengeManager.Instance.HideChallengeScreen();
		}
		if (UserSettings.Instance.profileMasterPanel.activeSelf)
		{
			UserSettings.Instance.HideMasterPanel();
		}
		if (Competition.Instance.zonePanel.activeSelf)
		{
			Competition.Instance.DisplayCompetitionZone(visible: false);
		}
		if (ReferenceManagerSplash.Instance.editorHero != null)
		{
			ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(value: false);
		}
		// Each home camera is turned off three ways (the Camera, its UICamera and its GameObject)
		// before the free design panel is shown.
		ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled = false;
		ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.GetComponent<UICamera>().enabled = false;
		ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.gameObject.SetActive(value: false);
		ReferenceManagerStart.Instance.homePageCamera.enabled = false;
		ReferenceManagerStart.Instance.homePageCamera.GetComponent<UICamera>().enabled = false;
		ReferenceManagerStart.Instance.homePageCamera.gameObject.SetActive(value: false);
		DesignManager.Instance.ClearGalleryItems();
		ReferenceManagerStart.Instance.freeDesignPanel.SetActive(value: true);
		ReferenceManagerStart.Instance.freeDesignSpeech.SaySomething("Welcome");
		if (GameMaker.Instance.ActiveGame != null)
		{
			GameMaker.Instance.ActiveGame.EndPlaying(GameState.Inactive);
			GameMaker.Instance.ActiveGame = null;
		}
		// Clearing previousGallery leaves no earlier gallery recorded once the free design view is
		// open.
		DesignManager.Instance.previousGallery = null;
	}

	public void MyDesignsTabSelected(bool supressAnalytics = false)
	{
		CameraFader.Instance.CancelCameraFades();
		NotificationsManager.Instance.messageScroller.selectedNotification = false;
		IsoWorld.Instance.ToggleVisibility(show: false);
		// Places the hero at a fixed point, 26.5 along z, before the my-designs gallery opens.
		IsoWorld.Instance.hero.transform.position = new Vector3(0f, 0f, 26.5f);
		ChallengeManager.Instance.ClosePopupTutorials();
		GameMaker.Instance.HideGameBrowser();
		if (!AnalyticsManager.Instance.loggedFirstAction)
		{
			AnalyticsManager.Instance.LogEvent("User:FirstAction:MyDesignsTab", -1f);
			AnalyticsManager.Instance.loggedFirstAction = true;
		}
		anchorWidget.transform.position = myDesignsTab.transform.position;
		if (ShapeManager.Instance.isEditorEnabled)
		{
			DesignManager.Instance.LeaveEditor(fromNotification: false, viewMoreChallengeDesigns: false, forced: false, forcedNoChallenge: false, myDesignsTab, openSettings: false, fromCompleteButton: false, dontSave: false);
			return;
		}
		HeroEditor.Instance.SetHeroParentWithSpin(spinning: false, checkpoint: false);
		DesignManager.Instance.CloseMultiClassPopup();
		if (ChallengeManager.Instance.rootObject.activeSelf)
		{
			ChallengeManager.Instance.HideChallengeScreen();
		}
		if (UserSettings.Instance.profileMasterPanel.activeSelf)
		{
			UserSettings.Instance.HideMasterPanel();
		}
		if (Competition.Instance.zonePanel.activeSelf)
		{
			Competition.Instance.DisplayCompetitionZone(visible: false);
		}
		if (ReferenceManagerStart.Instance.freeDesignPanel.activeSelf)
		{
			ReferenceManagerStart.Instance.freeDesignPanel.SetActive(value: false);
		}
		DesignManager.Instance.SetGalleryType(DesignManager.GalleryType.Regular);
		DesignManager.Instance.currentModule = EnuDesignType.Normal;
		DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonMyDesigns, clearCurrentSearch: true);
		// Same camera call as the gallery tab but with showMyDesigns true.
		EventManager.EnableHomeScreenCameras(enable: true, showMyDesigns: true, fromSelectedGalleryItem: false, supressAnalytics);
		if (newDesignsBadge.activeSelf)
		{
			newDesignsBadge.SetActive(value: false);
		}
		if (GameMaker.Instance.ActiveGame != null)
		{
			GameMaker.Instance.ActiveGame.EndPlaying(GameState.Inactive);
			GameMaker.Instance.ActiveGame = null;
		}
	}

	public void DesignTabDeselected()
	{
		ReferenceManagerStart.Instance.freeDesignPanel.SetActive(value: false);
	}

	/// <summary>
	/// True when the selected tab shows its top-level view and the editor is not open: the
	/// challenge screen with no competition zone, a gallery or my-designs list with no selected
	/// item, the free design panel, or the profile master panel with its settings both active.
	/// </summary>
	public bool OnRootPanel()
	{
		bool editorEnabled = ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled;
		if (challengeTab.isSelected && ChallengeManager.Instance.rootObject.activeSelf && !Competition.Instance.zonePanel.activeSelf && !editorEnabled)
		{
			return true;
		}
		if (galleryTab.isSelected && !DesignManager.Instance.selectedGalleryItemRoot.activeSelf && !editorEnabled)
		{
			return true;
		}
		if (designTab.isSelected && ReferenceManagerStart.Instance.freeDesignPanel.activeSelf && !editorEnabled)
		{
			return true;
		}
		if (meTab.isSelected && UserSettings.Instance.profileMasterPanel.activeSelf && UserSettings.Instance.profileSettings.activeSelf && !editorEnabled)
		{
			return true;
		}
		if (myDesignsTab.isSelected && !DesignManager.Instance.selectedGalleryItemRoot.activeSelf && !editorEnabled)
		{
			return true;
		}
		return false;
	}
}
}
