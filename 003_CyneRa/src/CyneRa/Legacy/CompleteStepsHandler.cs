/*
 * Drives the finish screen shown after a design is completed. ResetToStandardPanel shows either a
 * reward-claim view or the bottom panel with skip and finish buttons. ExplodeReward then plays the
 * reward effects and, two seconds later, RewardReceived returns to the standard view, or ends the
 * completion process when a popup tutorial exists for the active challenge. Update and
 * ResetToStandardPanel share timeRewardPanelOpened and _tapShown, so the tapping-finger hint
 * appears once, five seconds after the reward panel opens. The other handlers toggle the design's
 * public sharing, save a share image and store an edited title.
 */
using System;
using System.Collections;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class CompleteStepsHandler : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Awake, so it refers to whichever instance ran Awake last.
		/// </summary>
		public static CompleteStepsHandler Instance;
		/// <summary>
		/// ResetToStandardPanel sets this back to 1 whenever a current finish panel exists.
		/// </summary>
		private int _currentCompleteStep = 1;
		public GameObject completeMasterPanel;

		public GameObject[] buttonShields;
		public GameObject polaroidPanel;

		public GameObject standardMasterPanel;
		public GameObject standardRewardObject;
		public GameObject standardRewardPanel;

		public GameObject standardBottomPanel;
		public GameObject inputTutorialObject;

		public GameObject strikethroughPublic;
		public GameObject tokenRewardMesh;

		public GameObject pointsRewardMesh;

		public GameObject tappingFinger;
		public SpeechBubble speechBubble;
		public GameObject skipButton;

		public GameObject finishButton;
		public GameObject cancelButton;

		public GameObject overlay;
		public Renderer authorRenderer;

		public GameObject rewardExplosionParticlePrefab;
		public GameObject pointsRewardParticlePrefab;

		public GameObject tokensRewardParticlePrefab;

		public UILabel authorPhoneLabel;
		public UITexture authorPhoneTexture;
		public GameObject descriptionError;

		public bool tutorial;
		private int currentButtonIndex;
		public bool hasDoneLastStep;
		/// <summary>
		/// Time.time when the reward panel was last opened; Update waits until five seconds after
		/// this value.
		/// </summary>
		private float timeRewardPanelOpened;
		/// <summary>
		/// Set once the finger hint has been shown or the reward has been exploded, so Update does
		/// not show the hint again.
		/// </summary>
		private bool _tapShown;

		public int CurrentCompleteStep
		{
			get
			{
				return _currentCompleteStep;
			}
			set
			{
				_currentCompleteStep = value;
			}
		}

		private void Awake()
		{
			Instance = this;
		}

		private void Start()
		{
			iTween.RotateBy(standardRewardObject, iTween.Hash("y", -1f, "time", 10f, "easetype", "easeInOutQuad", "looptype", "loop"));
		}

		private void Update()
		{
			// Example: if the panel opened at 12s, the finger appears on the first frame after
			// 17s, and only once until ResetToStandardPanel clears _tapShown.
			if (standardRewardPanel.activeInHierarchy && !_tapShown && Time.time > timeRewardPanelOpened + 5f)
			{
				tappingFinger.SetActive(true);
				_tapShown = true;
			}
		}

		public void SetShieldVisibility(bool show)
		{
			GameObject[] shields = buttonShields;
			foreach (GameObject shield in shields)
			{
				shield.SetActive(show);
			}
		}

		public void ResetToStandardPanel(bool showReward, bool stepsDone = false)
		{
			standardMasterPanel.SetActive(true);
			overlay.SetActive(true);
			// With no current finish panel, only the master panel and overlay are shown, and the
			// step counter keeps its value.
			if (!(DesignManager.Instance.CurrentFinishPanel == null))
			{
				DesignManager.Instance.CurrentFinishPanel.rootPanel.SetActive(true);
				// The reward and bottom panels apply only to the regular finish panel; any other
				// panel goes straight to the speech step.
				if (DesignManager.Instance.CurrentFinishPanel == DesignManager.Instance.regularFinishPanel)
				{
					standardRewardPanel.SetActive(showReward);
					standardBottomPanel.SetActive(!showReward);
					polaroidPanel.SetActive(true);
					if (showReward)
					{
						// Restarts the hint timer, so Update shows the finger five seconds from
						// now unless the reward is tapped first.
						timeRewardPanelOpened = Time.time;
						_tapShown = false;
						tappingFinger.SetActive(false);
						pointsRewardMesh.SetActive(ChallengeManager.Instance.activeChallenge.rewardType == Challenge.RewardType.points);
						// The token mesh shows only for token rewards.
						tokenRewardMesh.SetActive(ChallengeManager.Instance.activeChallenge.rewardType == Challenge.RewardType.tokens);
						standardRewardObject.SetActive(true);
						// Re-enables the collider, so the reward object can be tapped again.
						standardRewardObject.GetComponent<BoxCollider>().enabled = true;
					}
					else
					{
						if (tutorial)
						{
							// Stops the skip button's tween and resets its rotation before it is
							// shown or hidden.
							iTween.Stop(skipButton.gameObject);
							skipButton.transform.localRotation = Quaternion.identity;
						}
						// In tutorial mode, skip shows until the steps are done and finish
						// replaces it afterwards; outside tutorial mode, only finish shows.
						skipButton.SetActive(!stepsDone && tutorial);
						finishButton.SetActive(!tutorial | stepsDone);
						// The member-only popup shows at most once, because hasShownMemberPopup is
						// set right after it.
						if (!SocialManager.Instance.CurrentUserHasFullMemberPrivileges && !SocialManager.Instance.hasShownMemberPopup)
						{
							PopupManager.Instance.ShowMembersOnlyPopup("finish_panel", "");
							SocialManager.Instance.hasShownMemberPopup = true;
						}
					}
				}
				MaskedMakers.Instance.ShowMaskedMakersOnCompleteScreen();
				// Example: with showReward false, tutorial true and stepsDone false this gives
				// TutorialInputs; with stepsDone true it gives Standard.
				string stepType = (showReward ? "ClaimReward" : ((tutorial && !stepsDone) ? "TutorialInputs" : "Standard"));
				if (DesignManager.Instance.CurrentFinishPanel == DesignManager.Instance.competitionFinishPanel)
				{
					DesignManager.Instance.CurrentFinishPanel.speechBubble.SaySomething(stepType, "");
				}
				else
				{
					speechBubble.SaySomething(stepType, "");
				}
				_currentCompleteStep = 1;
			}
		}

		public void RewardReceived()
		{
			// The null checks come first, so short-circuiting keeps PopupTutorialExists from
			// running on a missing instance or challenge.
			if (PopupTutorials.Instance == null || ChallengeManager.Instance.activeChallenge == null || !PopupTutorials.Instance.PopupTutorialExists(ChallengeManager.Instance.activeChallenge.englishTitle))
			{
				ResetToStandardPanel(false);
			}
			else
			{
				DesignManager.Instance.EndCompleteDesignProcess(false, false);
			}
		}

		public void ExplodeReward()
		{
			// Acts only while the reward panel is visible; hiding the reward object below also
			// stops further taps on it.
			if (!(ChallengeManager.Instance.activeChallenge == null) && standardRewardPanel.activeInHierarchy)
			{
				// Stops Update from showing the finger hint now that the reward has been tapped.
				_tapShown = true;
				standardRewardObject.SetActive(false);
				UnityEngine.Object.Instantiate(rewardExplosionParticlePrefab, standardRewardObject.transform.position, pointsRewardParticlePrefab.transform.rotation);
				iTween.ShakePosition(standardMasterPanel, iTween.Hash("x", 10f, "islocal", true, "time", 1f));
				// Reward types other than points and tokens get only the explosion.
				if (ChallengeManager.Instance.activeChallenge.rewardType == Challenge.RewardType.points)
				{
					UnityEngine.Object.Instantiate(pointsRewardParticlePrefab, standardRewardObject.transform.position, pointsRewardParticlePrefab.transform.rotation);
				}
				else if (ChallengeManager.Instance.activeChallenge.rewardType == Challenge.RewardType.tokens)
				{
					UnityEngine.Object.Instantiate(tokensRewardParticlePrefab, standardRewardObject.transform.position, pointsRewardParticlePrefab.transform.rotation);
				}
				StartCoroutine(RewardAnimationComplete());
			}
		}

		private IEnumerator RewardAnimationComplete()
		{
			// Gives the particles and shake time to play before the panel changes.
			yield return new WaitForSeconds(2f);
			RewardReceived();
		}

		public void PublicButtonPressed()
		{
			DesignInfo design = ShapeManager.Instance.GetDesign();
			// Designs without a global UID are ignored.
			if (design != null && !string.IsNullOrEmpty(design.globalUID))
			{
				// The strikethrough is the inverse of sharing: making it visible marks the design
				// as not shared.
				strikethroughPublic.SetActive(!strikethroughPublic.activeSelf);
				bool isShared = !strikethroughPublic.activeSelf;
				design.isShared = isShared;
				design.SaveMetadata(true);
				if (SocialManager.Instance.m_bIsConnectedToInternet)
				{
					SocialManager.Instance.ShareDesign(design.globalUID, isShared, HandleSocialEvents.Instance.gameObject);
				}
				else
				{
					// When offline, the design is flagged as unsynced instead of being shared.
					design.isSynced = false;
				}
				string stepType = (isShared ? "PublicOn" : "PublicOff");
				speechBubble.SaySomething(stepType, "");
			}
		}

		public void SaveShareButtonPressed()
		{
			AnalyticsManager.Instance.LogEvent("SGI:Button:SaveImage", -1f);
			StartCoroutine(MakerAssets.Instance.SaveImageForSharing(ShapeManager.Instance.GetDesign().title));
		}

		public void SubmitDesignTitle()
		{
			string title = "";
			if (UIInput.current != null)
			{
				title = UIInput.current.value;
				// For Arabic text, the input's textBeforeFixes is used in place of the displayed
				// value.
				if (ArabicSupport.ArabicFixer.HasArabicCharacters(title) && UIInput.current.GetComponent<SL_NGUIInput>())
				{
					title = UIInput.current.GetComponent<SL_NGUIInput>().textBeforeFixes;
				}
				UIInput.current.RemoveFocus();
			}
			else
			{
				// With no focused NGUI input, the title is read from the polaroid title field.
				title = ReferenceManagerStart.Instance.polaroidTitleInput.value;
				if (ArabicSupport.ArabicFixer.HasArabicCharacters(title) && ReferenceManagerStart.Instance.polaroidTitleInput.GetComponent<SL_NGUIInput>())
				{
					title = ReferenceManagerStart.Instance.polaroidTitleInput.GetComponent<SL_NGUIInput>().textBeforeFixes;
				}
			}
			DesignInfo design = ShapeManager.Instance.GetDesign();
			// Empty or unchanged titles are not saved, and the modification date is left as it is.
			if (title != "" && design.title != title)
			{
				design.title = title;
				design.modificationDate = DateTime.Now;
				ShapeManager.Instance.lastChangeSaveTime = design.lastChange;
				HandleSocialEvents.Instance.SaveChanges(design, false, 0f, false, false);
			}
		}
	}
}
