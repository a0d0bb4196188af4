/*
 * Drives a password-gated assessment panel for the active challenge and records the chosen grade.
 * Update loads saved assessments from disk once a non-empty assessments path is available, and
 * runs down the lockout that a wrong password starts. ShowAssessmentPanel fills the labels and
 * dropdowns and opens the password panel. SubmitPassword swaps that panel for the assessment panel
 * on success. SubmitAssessment then builds a DataModelAssessment, sends it with a status, posts an
 * in-app notification and leaves the editor. The suggestion methods edit the feedback text and
 * resize and recolour the suggestion area, and Cancel closes both panels and restores
 * notifications.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using CyneRa.Legacy;
using CyneRa.PlanetCollabScene;
using SmartLocalization;
using DataModel;

namespace CyneRa.Legacy
{
	public class LocalAssessmentManager : MonoBehaviour {
		/// <summary>
		/// Lockout seconds after a wrong password. Update subtracts frame time while it is
		/// non-negative, then parks it at -200 so it stops changing. For example, SubmitPassword
		/// sets 2, so about two seconds pass before LocalAssessmentActive (which needs at most
		/// 0.01) allows the panel again.
		/// </summary>
		float timeout;

		/// <summary>
		/// Assigned in Awake, so it is only usable after this object has woken; a later instance
		/// replaces it.
		/// </summary>
		public static LocalAssessmentManager Instance;

		public GameObject PasswordPanel;
		public UIInput PasswordField;
		public GameObject LocalAssessmentPanel;
		public GameObject ChallengeTitle;
		public GameObject TokensText;
		public GameObject DesignBriefText;
		public GameObject CurriculumText;
		public UIPopupListEx CurriculumDropdown;

		public UIPopupListEx ResultDropdown;
		public UILabel resultLabel;
		public UIInput feedbackInput;
		public UIWidget suggestionWidget;

		public GameObject NormalFeedbackSuggestions;
		public GameObject UAEHopeMarsSuggestions;
		public GameObject UAEMissionBadgeSuggestions;
		public Transform[] suggestionButtons;

		/// <summary>
		/// Set once a disk load has run, so Update reads the folder at most once, even if the
		/// folder did not exist.
		/// </summary>
		bool hasReadFromDisk = false;

		public List<DataModelAssessment> Assessments = new List<DataModelAssessment>();

		/// <summary>
		/// Linear count of loaded assessments whose ResultIndex equals index; for records made by
		/// SubmitAssessment, 0, 1 and 2 follow the result dropdown order and -1 means no match.
		/// </summary>
		public int ResultCount(int index)
		{
			int count = 0;
			foreach (DataModelAssessment s in Assessments)
			{
				if (s.ResultIndex == index)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Deserializes every file in the assessments folder, skipping one that does not read. When
		/// two files share a ChallengeId, only the first one read is kept.
		/// </summary>
		void GetAssessmentsFromDisk()
		{
			// A missing folder loads nothing, and because Update still sets hasReadFromDisk, it is
			// not retried.
			if (Directory.Exists(MakerAssets.PATH_ASSESSMENTS))
			{
				string[] directoryEntries = Directory.GetFiles(MakerAssets.PATH_ASSESSMENTS);

				foreach (string file in directoryEntries)
				{
					var serializer = new DataModelSerializer();
					MemoryStream assessmentStream = new MemoryStream(File.ReadAllBytes(file));
					DataModelAssessment assessment = new DataModelAssessment();
					// A file that does not read is skipped, so the others are still read.
					try
					{
						serializer.Deserialize(assessmentStream, assessment, typeof(DataModelAssessment));
					}
					catch (Exception e)
					{
						Debug.LogWarning("Failed to deserialise assessment " + file + " - exception " + e);
						continue;
					}
					assessmentStream.Close();
					if (GetAssessment(assessment.ChallengeId) == null)
					{
						Assessments.Add(assessment);
					}
				}
			}
		}

		/// <summary>
		/// Linear search returning the first assessment with this ChallengeId, or null if none
		/// exists.
		/// </summary>
		public DataModelAssessment GetAssessment(int challengeID)
		{
			foreach (DataModelAssessment m in Assessments)
			{
				if (m.ChallengeId == challengeID)
				{
					return m;
				}
			}
			return null;
		}

		void Awake()
		{
			Instance = this;
		}


		// Update is called once per frame
		void Update()
		{
			if (!hasReadFromDisk)
			{
				// Waits until the path is set and not just whitespace, then loads on the first
				// such frame.
				if (MakerAssets.PATH_ASSESSMENTS != null && MakerAssets.PATH_ASSESSMENTS.Trim() != "")
				{
					GetAssessmentsFromDisk();
					hasReadFromDisk = true;
				}
			}

			if (timeout >= 0.0f)
			{
				timeout -= Time.deltaTime;
			}
			else if (timeout >= -100.0f)
			{
				timeout = -200f;
			}
		}

		/// <summary>
		/// All three must hold: a teacher password is configured, no lockout is running, and the
		/// region is one of the two UAE regions.
		/// </summary>
		public bool LocalAssessmentActive ()
		{
			return TeacherPasswordAccess.Instance.password != "" && timeout <= 0.01f && (SocialManager.Instance.activeRegion == EnuRegion.UAE || SocialManager.Instance.activeRegion == EnuRegion.UAEStaging);
		}

		public void ShowAssessmentPanel ()
		{
			// Does nothing while locked out, so a wrong password closes the panel and briefly
			// blocks reopening it.
			if (!LocalAssessmentActive())
			{
				return;
			}

			ChallengeTitle.GetComponent<UILabel>().text = ChallengeManager.Instance.activeChallenge.title;
			TokensText.GetComponent<UILabel>().text = "(+" + ChallengeManager.Instance.activeChallenge.rewardValue + " " + ChallengeManager.Instance.activeChallenge.rewardType.ToString() + ")";
			// Prefers the description and falls back to the subtitle; literal backslash-n pairs in
			// the text become real line breaks.
			DesignBriefText.GetComponent<UILabel>().text = string.IsNullOrEmpty(ChallengeManager.Instance.activeChallenge.description) ? ChallengeManager.Instance.activeChallenge.subtitle.Replace(@"\n", "\n").Trim() : ChallengeManager.Instance.activeChallenge.description.Replace(@"\n", "\n").Trim();

			// there is at least one curriculum item
			if (ChallengeManager.Instance.activeChallenge.curriculumInfo != null && ChallengeManager.Instance.activeChallenge.curriculumInfo.Count > 0)
            {
				CurriculumDropdown.gameObject.SetActive(true);
				CurriculumText.SetActive(true);

				
				CurriculumDropdown.Clear();
				foreach (ChallengeCurriculumInfo curriculumItem in ChallengeManager.Instance.activeChallenge.curriculumInfo)
				{
					CurriculumDropdown.AddItem(curriculumItem.shortName);
				}

				CurriculumDropdown.value = ChallengeManager.Instance.activeChallenge.curriculumInfo[0].shortName;
				CurriculumText.GetComponent<UILabel>().text = ChallengeManager.Instance.activeChallenge.curriculumInfo[0].description;

			}
			else
            {
				CurriculumDropdown.gameObject.SetActive(false);
				CurriculumText.SetActive(false);
			}

			// The order of these three items defines ResultIndex in SubmitAssessment: 0
			// satisfactory, 1 above, 2 below.
			ResultDropdown.Clear();
			ResultDropdown.AddItem(LanguageManager.Instance.GetTextValue("LocalAssessmentSatisfactory"));
			ResultDropdown.AddItem(LanguageManager.Instance.GetTextValue("LocalAssessmentAboveSatisfactory"));
			ResultDropdown.AddItem(LanguageManager.Instance.GetTextValue("LocalAssessmentBelowSatisfactory"));

			ResultDropdown.value = LanguageManager.Instance.GetTextValue("LocalAssessmentSatisfactory");

			// Clears the previous feedback and password so nothing carries over from an earlier
			// assessment.
			feedbackInput.label.text = "";
			feedbackInput.value = "";
			PasswordField.Set("");

			// The password panel opens first, and SubmitPassword reveals the assessment panel.
			// Notifications are hidden until Cancel shows them again.
			PasswordPanel.SetActive(true);
			LocalAssessmentPanel.SetActive(false);
			PasswordField.isSelected = true;

            NotificationsManager.Instance.HideInAppNotifications();
        }

		public void SubmitAssessment()
		{
			DataModelAssessment asss = new DataModelAssessment();
			asss.ChallengeId = ChallengeManager.Instance.activeChallenge.id;
			asss.DesignId = ChallengeManager.Instance.activeChallenge.UserDesignUID;

			string currentStatus = ResultDropdown.value;

			// Index of the dropdown item whose text equals the selected value, or -1 if none
			// matches; if texts repeat, the last match wins.
			asss.ResultIndex = -1;
			for(int i = 0; i < ResultDropdown.items.Count; i++)
			{
				if(currentStatus == ResultDropdown.items[i])
				asss.ResultIndex = i;
			}

			// Reads the label text rather than the input value. The branches below treat the
			// literal "...or write your own." the same as empty feedback.
			asss.Feedback = feedbackInput.label.text;
			asss.CurriculumName = CurriculumDropdown.value;
            
			// Submit challenge to the DB

			string newStatus = asss.ResultIndex == 2 ? "fail" : (SocialManager.Instance.m_bIsConnectedToInternet ? "pass" : "complete");
			MakerAssets.Instance.UpdateUserChallenge(ChallengeManager.Instance.activeChallenge, SocialManager.Instance.m_nUserID, ChallengeManager.Instance.activeChallenge.UserDesignUID, newStatus, asss, -1, -1, -1, -1);


            // Give the user a notification

            if (asss.ResultIndex != 2)
			{
				if(!string.IsNullOrEmpty(asss.Feedback) && asss.Feedback != "...or write your own.")

				{
					string message = "Congratulations, you've passed the [00fff6]<arg>[-] challenge! Your teacher said:\\n\\n\"[00fff6]<arg2>[-]\"";

					if (SocialManager.Instance.m_bIsConnectedToInternet)
					{
						message += "\n\nGo to the challenge and collect your reward now?";
					}

					NotificationsManager.Instance.AddInAppNotification
					(
						-95, 
						"challenge_pass", 
						"", 
						"Challenge passed!", 
						ChallengeManager.Instance.activeChallenge.id.ToString(), 
						asss.DesignId, 
						message,  
						ChallengeManager.Instance.activeChallenge.title, 
						asss.Feedback, 0, false, "", "ChallengePass", "", true, ""
					);
				}
				else 
				{
					string message = "Congratulations, you've passed the [00fff6]<arg>[-] challenge!";

					if (SocialManager.Instance.m_bIsConnectedToInternet)
					{
						message += "\n\nGo to the challenge and collect your reward now?";
					}

					NotificationsManager.Instance.AddInAppNotification
					(
						-95, 
						"challenge_pass", 
						"", 
						"Challenge passed!", 
						ChallengeManager.Instance.activeChallenge.id.ToString(), 
						asss.DesignId, 
						message,  
						ChallengeManager.Instance.activeChallenge.title, 
						"", 0, false, "", "ChallengePass", "", true, ""
					);
				}


			}
			else
			{
				if (!string.IsNullOrEmpty(asss.Feedback) && asss.Feedback != "...or write your own.")
				{
					NotificationsManager.Instance.AddInAppNotification
					(
						-95,
						"challenge_fail",
						"",
						"Challenge feedback received!",
						ChallengeManager.Instance.activeChallenge.id.ToString(),
						asss.DesignId,
						"Your teacher reviewed the [00fff6]<arg>[-] challenge and said:\\n\\n\"[00fff6]<arg2>[-]\"\\n\\nGo to the challenge now?",
						ChallengeManager.Instance.activeChallenge.title,
						asss.Feedback, 0, false, "", "ChallengeFail", "", true, ""				
					);
				}
				else 
				{
					NotificationsManager.Instance.AddInAppNotification
					(
						-95,
						"challenge_fail",
						"",
						"Challenge feedback received!",
						ChallengeManager.Instance.activeChallenge.id.ToString(),
						asss.DesignId,
						"Your teacher reviewed the [00fff6]<arg>[-] challenge.\\n\\nGo to the challenge now?",
						ChallengeManager.Instance.activeChallenge.title,
						"", 0, false, "", "ChallengeFail","", true, ""
					);
				}
			}

			// The user challenge is synced to the server only when connected; offline, only the
			// local update above happens.
			if (SocialManager.Instance.m_bIsConnectedToInternet)
			{
				SocialManager.Instance.SyncUserChallenge(ChallengeManager.Instance.activeChallenge.UserChallenge, HandleSocialEvents.Instance.gameObject);
			}

			// Exit the editor
			Cancel();
			DesignManager.Instance.LeaveEditor(false, false, false, false, null, false, false, false);
			ChallengeManager.Instance.challenges = MakerAssets.Instance.GetChallenges(1, SocialManager.Instance.localUserInfo.curriculum);
			ChallengeManager.Instance.FillChallenges();
		}

		/// <summary>
		/// A wrong password starts a two-second lockout and closes everything, so
		/// ShowAssessmentPanel refuses until the lockout ends.
		/// </summary>
		public void SubmitPassword()
		{
			if (TeacherPasswordAccess.Instance.CheckPassword(PasswordField.value))
			{
				PasswordPanel.SetActive(false);
				LocalAssessmentPanel.SetActive(true);
			}
			else
			{
				timeout = 2f;
				Cancel();
			}   
		}

		public void Cancel()
		{
			PasswordPanel.SetActive(false);
			LocalAssessmentPanel.SetActive(false);

			NotificationsManager.Instance.ShowInAppNotifications();
		}

		/// <summary>
		/// Replaces the whole feedback with the suggestion text, unlike AddFromSuggestion, which
		/// edits one entry.
		/// </summary>
		public void FillFromSuggestion(UILabel suggestionText)
		{
			feedbackInput.value = suggestionText.text;
		}

		/// <summary>
		/// Keeps the feedback as "criterion - grade" entries joined by "; ". For example, "Design -
		/// Pass" with suggestion "Design" and button "Fail" becomes "Design - Fail". Adding
		/// "Colour" with "Pass" then appends "; Colour - Pass". Only existing "Pass" or "Fail"
		/// grades are replaced, so other button texts add a new entry.
		/// </summary>
		public void AddFromSuggestion(UILabel suggestionText, UILabel buttonLabel)
		{
			if(suggestionText == null || suggestionText.text == null) {
				Debug.LogWarning("Suggestiontext was null?");
				return;
			}
			if(buttonLabel == null || buttonLabel.text == null) {
				Debug.LogWarning("Buttonlabel was null?");
				return;
			}

			// A null value becomes empty so the Contains calls below do not throw.
			if(string.IsNullOrEmpty(feedbackInput.value))
				feedbackInput.value = "";

			if(feedbackInput.value.Contains(suggestionText.text + " - Pass")) {
				feedbackInput.value = feedbackInput.value.Replace(suggestionText.text + " - Pass", suggestionText.text + " - " + buttonLabel.text);
			}
			else if(feedbackInput.value.Contains(suggestionText.text + " - Fail")) {
				feedbackInput.value = feedbackInput.value.Replace(suggestionText.text + " - Fail", suggestionText.text + " - " + buttonLabel.text);
			}
			else if(feedbackInput.value == "") {
				feedbackInput.value += suggestionText.text + " - " + buttonLabel.text;
			}
			else {
				feedbackInput.value += "; " + suggestionText.text + " - " + buttonLabel.text;
			}
		}

		/// <summary>
		/// Two specific challenge ids get their own suggestion set and fixed height and return
		/// early, skipping the result-dependent layout. Other challenges show the normal set.
		/// </summary>
		public void SetCurrentSelection()
		{

			if(ChallengeManager.Instance.activeChallenge.id == 23381) {
				NormalFeedbackSuggestions.SetActive(false);
				UAEHopeMarsSuggestions.SetActive(true);
				UAEMissionBadgeSuggestions.SetActive(false);
				suggestionWidget.height = 200;
				return;
			} else if(ChallengeManager.Instance.activeChallenge.id == 23382) {
				NormalFeedbackSuggestions.SetActive(false);
				UAEHopeMarsSuggestions.SetActive(false);
				UAEMissionBadgeSuggestions.SetActive(true);
				suggestionWidget.height = 160;
				return;
			} else {
				NormalFeedbackSuggestions.SetActive(true);
				UAEHopeMarsSuggestions.SetActive(false);
				UAEMissionBadgeSuggestions.SetActive(false);
			}


			int height;

			// Shows the first three buttons only when the raising popup's value equals its item at
			// that index; this needs at least three buttons and items. With no current popup, the
			// buttons keep their state, but height and colour are still recomputed from them.
			if(UIPopupListEx.current != null) {
				for(int i = 0; i < 3; i++) {
					suggestionButtons[i].gameObject.SetActive(UIPopupListEx.current.value == UIPopupListEx.current.items[i]);
				}
			}
			// Height is 78 when the first button is visible and 124 otherwise.
			height = suggestionButtons[0].gameObject.activeSelf ? 78 : 124;

			suggestionWidget.height = height;

			// The first button picks orange, the second lime, and any other case warm red.
			Color c = suggestionButtons[0].gameObject.activeSelf ? Colours.Instance.kombiOrange : (suggestionButtons[1].gameObject.activeSelf ? Colours.Instance.lime : Colours.Instance.warmRed);

			resultLabel.color = c;
		}

		/// <summary>
		/// Shows the description of the curriculum entry whose short name matches the dropdown. If
		/// names repeat, the last match wins; with no match the text is left unchanged.
		/// </summary>
		public void SetCurrentCurriculum()
        {
			Challenge challenge = ChallengeManager.Instance.activeChallenge;

            if (challenge != null && challenge.curriculumInfo != null)
            {
                foreach (ChallengeCurriculumInfo curriculumInfo in challenge.curriculumInfo)
                {
					if(CurriculumDropdown.value == curriculumInfo.shortName)
                    {
						CurriculumText.GetComponent<UILabel>().text = curriculumInfo.description;
                    }
                }
            }
        }
	}
}
