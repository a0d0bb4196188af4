/*
 * Drives the game browser for user-made challenges: a list of games, a detail panel for a selected
 * game, a template picker for starting a new game, a create form that publishes it, and a share
 * panel that sends a game to favourite users or to a typed username. Each screen is a panel
 * switched with SetActive, and each transition hides one panel and shows another. Selecting or
 * playing a game stores it in _selectedGame, which playing, sharing, reporting and
 * HideSelectedGame then read. Playing fades the camera to black and continues in FadedToBlack
 * through a callback named by string. Server replies come back through the static Instance, for
 * example into AddFavouriteUsers and AddedGame.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ArabicSupport;
using DarkTonic.MasterAudio;
using CyneRa;
using SmartLocalization;
using UnityEngine;
using Random = UnityEngine.Random;

namespace CyneRa.Legacy
{
	public class GameBrowser : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Awake. Other code and ReportButtonPressed reach the browser through it.
		/// </summary>
		public static GameBrowser Instance;

		public UISprite titleProgressSprite;
		public InfiniteScrollChallenges gameScroller;

		[Space]
		public MEButtonPopout selectedMoreButton;

		[Header("Game Panel")]
		public GameObject browserPanel;
		public GameObject gridPanel;
		public ButtonPopup scopeButtonPopup;
		public ButtonPopup sortButtonPopup;
		public ButtonPopup statusButtonPopup;

		[Space(2f)]
		public GameObject newToMazesPanel;
		public GameObject[] newToMazesSteps;

		[Space(2f)]
		public GameObject titleScreenPanel;
		public Animator titleScreenAnim;

		[Space(2f)]
		public GameObject templatePanel;
		/// <summary>
		/// Filled by FillTemplateDesigns with five fixed designs when it is empty.
		/// ClearTemplateDesigns empties it, so the next fill looks the designs up again.
		/// </summary>
		public List<DesignInfo> templateDesigns = new List<DesignInfo>();
		[HideInInspector]
		public bool isSearchRequestRunning;
		/// <summary>
		/// Matched index by index with templateDesigns in FillTemplateDesigns.
		/// </summary>
		public BrowserItemClick[] templateItems;
		public GameObject templateUnclickableNext;
		public GameObject templateClickableNext;
		public UITexture templateMakeYourOwnTex;
		public GameObject templateOwnPlus;
		public UILabel templateOwnLabel;
		[HideInInspector]
		public bool hasMadeMaze;

		[Space(2f)]
		public GameObject selectedGamePanel;
		public UITexture[] selectedTextures;
		public GameObject selectedTextureLoading;
		public GameObject selectedLoading;
		public UILabel selectedTitleLabel;
		public UILabel selectedDescriptionLabel;
		public UISprite selectedDifficultySprite;
		public UIToggle selectedRaceMyGhostToggle;
		public UILabel selectedStatsRatingLabel;
		public UILabel selectedStatsSharesLabel;
		public UILabel selectedStatsCompletesLabel;
		public UILabel selectedTimespanLabel;
		public UILabel selectedAuthorName;
		public UILabel[] topTimeLabels;
		public GameObject myTimePanel;
		public UILabel myTimeLabel;

		[Space(7f)]
		public GameObject createGamePanel;

		public UIInput createGameTitleInput;
		public UIInput createGameDescriptionInput;
		public GameObject createClickableNext;
		public GameObject createUnclickableNext;
		public GameObject createGameLoading;

		[Space(7)]
		public GameObject shareGamePanel;

		public UILabel shareGameTitleLabel;
		public UIGrid shareGameUserGrid;
		public UIScrollView shareGameScrollView;
		public GameObject shareGameUserButtonPrefab;
		public GameObject shareGameLoading;
		public TweenPosition sentTween;

		/// <summary>
		/// Cache of favourite users. While it is empty, opening a share panel requests them from
		/// the server, and AddFavouriteUsers fills the grid when the reply arrives.
		/// </summary>
		List<FavouriteUser> _favouriteUsers = new List<FavouriteUser>();

		/// <summary>
		/// Game id from the most recent AddedGame. Share actions use it when _selectedGame is null.
		/// It starts at -1.
		/// </summary>
		private int _lastAddedGameId = -1;

		/// <summary>
		/// The image-loading coroutine currently running for the detail panel. It is kept so that a
		/// new selection can stop it before it overwrites the textures.
		/// </summary>
		private IEnumerator _selectedTexIEnumerator;

		/// <summary>
		/// The game shown in the detail panel or passed to PlayGame. Awake and HideSelectedGame
		/// reset it to null.
		/// </summary>
		private Challenge _selectedGame;

		/// <summary>
		/// A template clicked while a template was already in progress. It is held until the yes/no
		/// popup answers in DeleteCurrentTemplate.
		/// </summary>
		private BrowserItemClick _templateToSelect;

		/// <summary>
		/// Registers the singleton, clears any selection and sets the make-your-own tile to match
		/// the active game's template.
		/// </summary>
		public void Awake()
		{
			Instance = this;
			_selectedGame = null;

			UpdateTemplateDesign();
		}

		public void ToggleMyChallenges()
		{
			gameScroller.Search();
		}

		/// <summary>
		/// Makes the given challenge the selection and then follows the same path as the play
		/// button.
		/// </summary>
		public void PlayGame(Challenge challenge)
		{
			_selectedGame = challenge;
			PlaySelectedGame();
		}

		/// <summary>
		/// Playing needs both a selection and a template design UID, because FadedToBlack loads
		/// that design. The active challenge is set before the fade starts. The first-action
		/// analytics event is logged only while AnalyticsManager's flag is still false. The fade
		/// then invokes FadedToBlack by name on this gameObject.
		/// </summary>
		public void PlaySelectedGame()
		{
			if (_selectedGame == null)
			{
				Debug.LogError("PlaySelectedGame pressed with null selected game");
				return;
			}

			if (string.IsNullOrEmpty(_selectedGame.templateDesignUID))
			{
				Debug.LogError("trying to play a game that has no template?");
				return;
			}

			ChallengeManager.Instance.activeChallenge = _selectedGame;
			MasterAudio.PlaySoundAndForget("SlideOut");

			if (AnalyticsManager.Instance.loggedFirstAction == false)
			{
				AnalyticsManager.Instance.LogEvent("User:FirstAction:PlayGame");
				AnalyticsManager.Instance.loggedFirstAction = true;
			}

			CameraFader.Instance.FadeToBlack(1f, gameObject, "FadedToBlack", false);
		}

		/// <summary>
		/// Runs when the fade finishes. It hides the browser, sets the design module, picks the
		/// maker for the game and enters it. A template design already known to DesignManager opens
		/// straight in the editor with "Edit". Otherwise a loading indicator is shown and the
		/// preview coroutine fetches the design by its UID.
		/// </summary>
		void FadedToBlack()
		{
			AnalyticsManager.Instance.startedGame = true;

			ChallengeManager.Instance.HideChallengeScreen();
			GameMaker.Instance.gameBrowserPanel.SetActive(false);

			DesignManager.Instance.currentModule = _selectedGame.module;

			ChallengeManager.Instance.cameThroughChallenge = true;
			GameMaker.Instance.AutoSetActiveMaker(_selectedGame);
			AnalyticsManager.Instance.LogEvent("Game:" + GameMaker.Instance.ActiveGame.name + ":Play", _selectedGame.id);

			GameMaker.Instance.ActiveGame.EnterGame();

			DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.playGame;
			DesignInfo templateDesign = DesignManager.Instance.GetDesign(_selectedGame.templateDesignUID);
			if (templateDesign != null)
			{
				DesignManager.Instance.selectedDesign = templateDesign;
				DesignManager.Instance.StartGoToEditor("Edit", gameObject, false);
			}
			else
			{
				ShapeManager.Instance.ShowLoadingIndicator(false);
				string designId = _selectedGame.templateDesignUID;
				StartCoroutine(ChallengeManager.Instance.PreviewAndCustomiseDesign(designId));
			}
		}

		/// <summary>
		/// An active game without a template adopts the newest unfinished design of its challenge
		/// type, and the make-your-own tile is refreshed so it offers to keep making that design.
		/// The browser panel is then swapped for the template panel.
		/// </summary>
		public void ShowTemplateBrowser()
		{
			if (GameMaker.Instance.ActiveGame.templateDesign == null)
			{
				GameMaker.Instance.ActiveGame.templateDesign = DesignManager.Instance.GetNewestUnfinishedDesign((int)GameMaker.Instance.ActiveGame.challengeType);
				Instance.UpdateTemplateDesign();
			}

			browserPanel.SetActive(false);

			FillTemplateDesigns();
			templatePanel.SetActive(true);
		}

		/// <summary>
		/// Clears the template tiles, returns to the browser and searches again only if the
		/// scroller has no results.
		/// </summary>
		public void BackFromTemplateBrowser()
		{
			foreach (var item in templateItems)
				item.Clear(true);

			templatePanel.SetActive(false);
			browserPanel.SetActive(true);
			gameScroller.SearchIfEmpty();
		}

		/// <summary>
		/// A template whose globalUID is empty is treated as no template. Picking a template while
		/// another one is in progress asks for confirmation, and the answer goes to
		/// DeleteCurrentTemplate, which calls this method again. A null templateItem comes from the
		/// make-your-own tile: it edits the current template if there is one, and otherwise starts
		/// a blank design with "Create".
		/// </summary>
		public void SelectTemplate(BrowserItemClick templateItem)
		{
			if (GameMaker.Instance.ActiveGame.templateDesign != null && GameMaker.Instance.ActiveGame.templateDesign.globalUID == "")
			{
				GameMaker.Instance.ActiveGame.templateDesign = null;
			}

			if (templateItem != null && GameMaker.Instance.ActiveGame.templateDesign != null)
			{
				LanguageManager lm = LanguageManager.Instance;
				PopupManager.Instance.ShowYesNoPopup(lm.GetTextValue("MazeManiaNewMazeWarningTitle"), lm.GetTextValue("MazeManiaNewMazeWarningMessage"), lm.GetTextValue("ButtonYes"), lm.GetTextValue("ButtonNo"), gameObject, "DeleteCurrentTemplate");
				_templateToSelect = templateItem;
				return;
			}

			GameMaker.Instance.SetState(GameState.Editing);

			ChallengeManager.Instance.HideChallengeScreen();
			GameMaker.Instance.gameBrowserPanel.SetActive(false);

			DesignManager.Instance.currentModule = EnuDesignType.Voxel;
			AnalyticsManager.Instance.LogEvent(GameMaker.Instance.ActiveGame.name + ":Create");
			SocialManager.Instance.HitFunnelEvent(GameMaker.Instance.ActiveGame.name + " create started");

			// A chosen template opens in "Customise", with its own DesignInfo as the selected
			// design and editTemplate as the load reason.
			if (templateItem != null)
			{
				DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.editTemplate;
				DesignManager.Instance.selectedDesign = templateItem.designInfo;
				DesignManager.Instance.StartGoToEditor("Customise", gameObject, false);
			}
			else if (GameMaker.Instance.ActiveGame.templateDesign != null)
			{
				DesignManager.Instance.selectedDesign = GameMaker.Instance.ActiveGame.templateDesign;
				DesignManager.Instance.StartGoToEditor("Edit", gameObject);
			}
			else
			{
				DesignManager.Instance.StartGoToEditor("Create");
			}
		}

		/// <summary>
		/// Callback for the replace-template popup. On yes, the current template is marked deleted.
		/// The last-edited id is cleared if it matches. For an owned design, metadata is saved if
		/// the data is loaded, and the level is deleted on the server when the user is logged in
		/// and online. The template is then set to null so that the repeated SelectTemplate call
		/// passes its guard and opens the pending template. On either answer the pending template
		/// is dropped.
		/// </summary>
		void DeleteCurrentTemplate(bool delete)
		{
			if (delete)
			{
				DesignInfo DesignToClear = GameMaker.Instance.ActiveGame.templateDesign;
				DesignToClear.isDeleted = true;

				if (ShapeManager.Instance.lastEditedDesignId == DesignToClear.globalUID)
				{
					ShapeManager.Instance.lastEditedDesignId = "";
				}

				if (DesignManager.Instance.ownedDesigns.ContainsKey(DesignToClear.globalUID))
				{
					if (DesignToClear.isDataLoaded)
					{
						DesignToClear.SaveMetadata();
					}

					if (SocialManager.IsLoggedIn && SocialManager.IsConnectedToInternet)
					{
						SocialManager.Instance.DeleteLevel(DesignToClear.globalUID, HandleSocialEvents.Instance.gameObject);
					}
				}

				GameMaker.Instance.ActiveGame.templateDesign = null;
				SelectTemplate(_templateToSelect);
			}

			_templateToSelect = null;
		}

		/// <summary>
		/// Item i shows design i, so templateDesigns must have at least as many entries as
		/// templateItems. When the loaded culture's language code does not start with "en", titles
		/// are set to a single space. A thumbnail already in memory is reported to the item at
		/// once. Otherwise, when a URL exists and the device is online, the cover picture is
		/// downloaded and the item's gameObject is notified.
		/// </summary>
		void FillTemplateDesigns()
		{
			if (templateDesigns.Count == 0)
			{
				templateDesigns.Add(DesignManager.Instance.GetDesign("b404d13c-0006-4f15-ae49-f47dfe44846f"));
				templateDesigns.Add(DesignManager.Instance.GetDesign("d429453a-8649-4380-b1fd-41f0437d5c95"));
				templateDesigns.Add(DesignManager.Instance.GetDesign("6894d784-7d16-4d2b-acd1-f25051833b6c"));
				templateDesigns.Add(DesignManager.Instance.GetDesign("51b093ca-9930-4adc-9dd7-f9b15dfe1e3a"));
				templateDesigns.Add(DesignManager.Instance.GetDesign("e8ac09c5-8328-4fc1-ac9b-f872774c9f7b"));
			}

			for (int i = 0; i < templateItems.Length; i++)
			{
				if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("en") == false)
				{
					templateDesigns[i].title = " ";
				}

				templateItems[i].SetDesignInfo(templateDesigns[i]);
				templateItems[i].RefreshDesignInfo();
				if (templateDesigns[i].GetThumbnailSnapshot() != null)
				{
					templateItems[i].OnImageReceived();
				}
				else if (templateDesigns[i].GetThumbnailSnapshot() == null && templateDesigns[i].thumbnailUrl != "" && SocialManager.IsConnectedToInternet)
				{
					StartCoroutine(SocialManager.Instance.GetCoverPicture(templateDesigns[i], true, true, templateItems[i].gameObject, ""));
				}
			}
		}

		/// <summary>
		/// Empties the tiles and the design list, so the next FillTemplateDesigns looks the fixed
		/// designs up again.
		/// </summary>
		public void ClearTemplateDesigns()
		{
			foreach (var item in templateItems)
				item.Clear(true);

			templateDesigns.Clear();
		}

		public void ShowTitleScreen()
		{
			titleScreenPanel.SetActive(true);
			titleScreenAnim.Play("showTitle");
			MasterAudio.PlaySoundAndForget("MazeManiaTutorialIntro");
		}

		public void CreateGameButtonPressed()
		{
			ShowTemplateBrowser();
		}

		/// <summary>
		/// Compares by id, not by reference, and skips null entries. A list holding a different
		/// Challenge object with the same id 7 still returns true.
		/// </summary>
		public bool ListContains(List<Challenge> myList, Challenge challenge)
		{
			foreach (Challenge item in myList)
			{
				if (item == null)
					continue;

				if (item.id == challenge.id)
					return true;
			}

			return false;
		}

		/// <summary>
		/// The default filter is world scope, hot sort and ready status.
		/// </summary>
		public void ResetScopes()
		{
			ResetScopes("world", "hot", "ready");
		}

		/// <summary>
		/// Sets the three popups and the scroller's scopes from the same values, so the labels
		/// shown match the query.
		/// </summary>
		public void ResetScopes(string scope, string sort, string status)
		{
			scopeButtonPopup.SetSelectedByTitle(scope);
			sortButtonPopup.SetSelectedByTitle(sort);
			statusButtonPopup.SetSelectedByTitle(status);

			gameScroller.SetScopes(scope, sort, status);
		}

		/// <summary>
		/// A user who is not a school user and has no oAuth classes sees only world, whatever the
		/// policy. Otherwise the policy decides: Class shows only class; School shows school and
		/// class, with school selected; AllSchools and Worldwide show all three, with world
		/// selected. Any other policy leaves the popup unchanged.
		/// </summary>
		public void SetVisibleScopes(EnuPolicyScope viewingPolicy)
		{
			if (!UserSettings.Instance.IsSchoolUser && SocialManager.Instance.oAuthClasses.Count == 0)
			{
				scopeButtonPopup.SetActiveState("world", true);
				scopeButtonPopup.SetActiveState("school", false);
				scopeButtonPopup.SetActiveState("class", false);
				scopeButtonPopup.SetSelectedByTitle("world");
				return;
			}

			if (viewingPolicy == EnuPolicyScope.Class)
			{
				scopeButtonPopup.SetActiveState("world", false);
				scopeButtonPopup.SetActiveState("school", false);
				scopeButtonPopup.SetActiveState("class", true);
				scopeButtonPopup.SetSelectedByTitle("class");
			}
			else if (viewingPolicy == EnuPolicyScope.School)
			{
				scopeButtonPopup.SetActiveState("world", false);
				scopeButtonPopup.SetActiveState("school", true);
				scopeButtonPopup.SetActiveState("class", true);
				scopeButtonPopup.SetSelectedByTitle("school");
			}
			else if (viewingPolicy == EnuPolicyScope.AllSchools || viewingPolicy == EnuPolicyScope.Worldwide)
			{
				scopeButtonPopup.SetActiveState("world", true);
				scopeButtonPopup.SetActiveState("school", true);
				scopeButtonPopup.SetActiveState("class", true);
				scopeButtonPopup.SetSelectedByTitle("world");
			}
		}

		/// <summary>
		/// Returns null when no game is selected.
		/// </summary>
		public string GetSelectedGameDesignUID()
		{
			if (_selectedGame != null)
				return _selectedGame.templateDesignUID;

			return null;
		}

		/// <summary>
		/// Stops any earlier load, then loads the full-resolution image of the challenge into the
		/// detail panel's textures.
		/// </summary>
		void GetImageForSelectedGame(Challenge challenge)
		{
			if (_selectedTexIEnumerator != null)
				StopCoroutine(_selectedTexIEnumerator);

			_selectedTexIEnumerator = SetUITextureImage(selectedTextures, selectedTextureLoading, challenge, false);
			StartCoroutine(_selectedTexIEnumerator);
		}

		/// <summary>
		/// Looks for the image in three places, in order: the snapshot held by the design in
		/// memory, a file under PATH_DESIGNS named by the UID ("_thumb.jpg" for thumbnails, ".jpg"
		/// otherwise), and finally a download through GetCoverPicture. An empty template UID only
		/// hides the loading object.
		/// </summary>
		public IEnumerator SetUITextureImage(UITexture[] textures, GameObject loading, Challenge challenge, bool thumbnail)
		{
			if (challenge.templateDesignUID != string.Empty)
			{
				bool found = false;

				DesignInfo design = DesignManager.Instance.GetDesign(challenge.templateDesignUID);
				if (design != null)
				{
					if (thumbnail == true && design.GetThumbnailSnapshot() != null || thumbnail == false && design.GetFullResSnapshot(false) != null)
					{
						foreach (UITexture tex in textures)
						{
							tex.mainTexture = thumbnail ? design.GetThumbnailSnapshot() : design.GetFullResSnapshot(false);

							// Thumbnails are cropped to the centre by the ratio of widget size to
							// image size. For example, a 100×100 widget over a 200×200 image gives
							// a scale of 0.5 and a uvRect of (0.25, 0.25, 0.5, 0.5).
							// Full-resolution images keep the full width and crop the height to
							// the widget's aspect: a widget 400 wide and 200 high gives yScale 0.5
							// and a rect of (0, 0.25, 1, 0.5).
							float xScale = thumbnail ? (float)tex.width / tex.mainTexture.width : 1;
							float yScale = thumbnail ? (float)tex.height / tex.mainTexture.height : (float)tex.height / tex.width;
							tex.uvRect = new Rect(0.5f * (1 - xScale), 0.5f * (1 - yScale), xScale, yScale);
						}

						loading.SetActive(false);
						found = true;
					}
				}

				if (!found)
				{
					string picturePath = string.Empty;
					if (thumbnail)
					{
						picturePath = MakerAssets.PATH_DESIGNS + challenge.templateDesignUID + "_thumb.jpg";
					}
					else
					{
						picturePath = MakerAssets.PATH_DESIGNS + challenge.templateDesignUID + ".jpg";
					}

					FileInfo file = new FileInfo(picturePath);
					if (file.Exists)
					{
						// The 4×4 size is a placeholder, because LoadImage resizes the texture to
						// the decoded image. Images read from disk are assigned without adjusting
						// uvRect.
						var tex = new Texture2D(4, 4);
						var _fileStream = file.OpenRead();
						var textureBytes = new byte[file.Length];
						_fileStream.Read(textureBytes, 0, (int)file.Length);
						_fileStream.Close();
						tex.LoadImage(textureBytes);
						foreach (UITexture t in textures)
						{
							t.mainTexture = tex;
						}

						loading.SetActive(false);
						found = true;
					}
				}

				if (!found)
				{
					loading.SetActive(true);

					// Waits one frame at a time until DesignManager knows the design. This wait
					// has no time limit.
					while (design == null)
					{
						design = DesignManager.Instance.GetDesign(challenge.templateDesignUID);
						yield return null;
					}

					StartCoroutine(SocialManager.Instance.GetCoverPicture(design, thumbnail, false, gameObject));

					// The download wait is limited to five seconds of game time. After that, a
					// texture whose snapshot is still null is left empty and its uvRect is not
					// touched.
					float timeout = Time.time + 5f;
					while (design == null || (thumbnail == true && design.GetThumbnailSnapshot() == null) || (thumbnail == false && design.GetFullResSnapshot(false) == null))
					{
						if (Time.time >= timeout)
							break;

						yield return null;
					}

					foreach (UITexture tex in textures)
					{
						tex.mainTexture = thumbnail ? design.GetThumbnailSnapshot() : design.GetFullResSnapshot(false);
						if (tex.mainTexture == null)
							continue;
						float xScale = thumbnail ? (float)tex.width / tex.mainTexture.width : 1;
						float yScale = thumbnail ? (float)tex.height / tex.mainTexture.height : (float)tex.height / tex.width;
						tex.uvRect = new Rect(0.5f * (1 - xScale), 0.5f * (1 - yScale), xScale, yScale);
					}

					loading.SetActive(false);
					found = true;
				}
			}
			else
			{
				loading.SetActive(false);
			}
		}

		/// <summary>
		/// Rounds to the nearest hundredth of a second, with halves rounded away from zero, and
		/// formats the result as mm:ss.hh. For example, 65432 ms becomes 6543.2, then 6543, then
		/// 65430 ms, which prints "01:05.43". Because the value is a multiple of 10 ms, dividing
		/// the milliseconds by 10 gives a whole number.
		/// </summary>
		public string FormatMilliseconds(int milliseconds)
		{
			System.TimeSpan t = System.TimeSpan.FromMilliseconds(System.Math.Round(milliseconds / 10.0, System.MidpointRounding.AwayFromZero) * 10);
			string answer = string.Format(@"{0:00}:{1:00}.{2:00}",
				t.Minutes, t.Seconds,
				t.Milliseconds / 10.0);

			return answer;
		}

		/// <summary>
		/// A bestScore of -1 means the user has no time, so a placeholder is shown with the
		/// username. If the user already appears among the top times, the own-time panel is hidden.
		/// Each top slot shows its score and name, or "--:--" when the slot is null. topTimeLabels
		/// needs at least as many labels as bestScores has entries.
		/// </summary>
		public void UpdateSelectedTimeSection(Challenge challenge)
		{
			if (challenge.bestScore != -1)
			{
				if (challenge.UserInBestTimes(SocialManager.Instance.m_sUsername))
				{
					myTimePanel.SetActive(false);
				}
				else
				{
					myTimeLabel.text = FormatMilliseconds(challenge.bestScore) + " " + SocialManager.Instance.m_sUsername;
					myTimePanel.SetActive(true);
				}
			}
			else
			{
				myTimeLabel.text = "--:-- " + SocialManager.Instance.m_sUsername;
				myTimePanel.SetActive(true);
			}

			for (int i = 0; i < challenge.bestScores.Length; i++)
			{
				if (challenge.bestScores[i] != null)
					topTimeLabels[i].text = FormatMilliseconds(challenge.bestScores[i].score) + " " + challenge.bestScores[i].username;
				else
					topTimeLabels[i].text = "--:--";
			}
		}

		/// <summary>
		/// Text containing Arabic characters is reshaped with ArabicFixer for display only. The
		/// rating is sum divided by count, rounded to one decimal with halves away from zero, or
		/// "?" when there are no ratings. For example, a sum of 17 over 4 ratings gives 4.25, which
		/// shows as 4.3.
		/// </summary>
		public void SelectGame(Challenge challenge)
		{
			string realTitle = challenge.title;
			string realDescription = challenge.description;
			if (ArabicFixer.HasArabicCharacters(realTitle))
			{
				realTitle = ArabicFixer.Fix(realTitle, true);
			}

			if (ArabicFixer.HasArabicCharacters(realDescription))
			{
				realDescription = ArabicFixer.Fix(realDescription, true);
			}

			selectedTitleLabel.text = realTitle;
			selectedDescriptionLabel.text = realDescription;
			selectedStatsRatingLabel.text = challenge.rateCount == 0 ? "?" : decimal.Round((decimal)challenge.rateSum / (decimal)challenge.rateCount, 1, System.MidpointRounding.AwayFromZero).ToString();
			selectedStatsCompletesLabel.text = challenge.completes.ToString();
			selectedStatsSharesLabel.text = challenge.shares.ToString();
			selectedAuthorName.text = challenge.authorName;
			selectedTimespanLabel.text = DesignManager.Instance.GetRelativeTimespan(challenge.creationDate);
			selectedRaceMyGhostToggle.value = MazeMaker.RaceMyGhost;

			selectedDifficultySprite.gameObject.SetActive(challenge.difficulty != -1);
			if (challenge.difficulty != -1)
			{
				// Difficulty 0–3 is easy, 4–7 is medium and higher is hard. For example, 5 shows
				// difficultyMedium.
				selectedDifficultySprite.spriteName = (challenge.difficulty <= 3) ? "difficultyEasy" : (challenge.difficulty <= 7) ? "difficultyMedium" : "difficultyHard";
			}

			UpdateSelectedTimeSection(challenge);

			// Clearing the pending id stops SelectGameIfWaiting from selecting this game again
			// when a fetch reply arrives.
			ChallengeManager.Instance.selectedChallengeId = -1;
			selectedLoading.SetActive(false);

			_selectedGame = challenge;
			GetImageForSelectedGame(_selectedGame);

			browserPanel.SetActive(false);
			selectedGamePanel.SetActive(true);
			ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.gameSelectedGame;
		}

		public void ToggleRaceMyGhost(UIToggle toggle)
		{
			MazeMaker.RaceMyGhost = toggle.value;
		}

		/// <summary>
		/// Refreshes the completes and rating labels after they change, but only while the detail
		/// panel is visible.
		/// </summary>
		public void UpdateSelectedGame()
		{
			if (selectedGamePanel.activeSelf)
			{
				selectedStatsCompletesLabel.text = _selectedGame.completes.ToString();
				selectedStatsRatingLabel.text = _selectedGame.rateCount == 0 ? "?" : decimal.Round((decimal)_selectedGame.rateSum / (decimal)_selectedGame.rateCount, 1, System.MidpointRounding.AwayFromZero).ToString();
			}
		}

		/// <summary>
		/// In low memory, checked with a threshold of 15 * 1024 * 1024, the shown design's snapshot
		/// texture is destroyed. A game opened from a notification returns to the messages screen
		/// instead of the browser. A user who is not logged in stops after the panel is hidden.
		/// Without the game zone, the challenge tab goes back to the navigation map. Otherwise the
		/// browser returns with its textures cleared and searches only if the list is empty.
		/// </summary>
		public void HideSelectedGame()
		{
			if (PerfManager.Instance.IsInLowMemoryState(15 * 1024 * 1024) && _selectedGame != null)
			{
				DesignInfo design = DesignManager.Instance.GetDesign(_selectedGame.templateDesignUID); //PERF
				if (design != null && design.snapshotTexture != null)
				{
					Object.Destroy(design.snapshotTexture);
					design.snapshotTexture = null;
				}
			}

			_selectedGame = null;
			selectedGamePanel.SetActive(false);

			if (NotificationsManager.Instance.messageScroller.selectedNotification)
			{
				gameScroller.Clear();
				GameMaker.Instance.HideGameBrowser();
				GameMaker.Instance.ActiveGame = null;
				UserSettings.Instance.OnShowProfileMasterPanelClicked(false);
				UserSettings.Instance.buttonMessages.OnClick();
				return;
			}

			if (!SocialManager.Instance.m_bIsLoggedIn)
				return;

			if (!SocialManager.Instance.gameZoneAvailableForUser)
			{
				ChallengeManager.Instance.ConfigureChallengeTab(false, false, false, ChallengeManager.ChallengeLocation.navigationMap);
				return;
			}

			browserPanel.SetActive(true);
			foreach (UITexture tex in selectedTextures)
				tex.mainTexture = null;

			ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.gameBrowser;
			gameScroller.SearchIfEmpty();
		}

		/// <summary>
		/// Clears the results and the search text, leaves for the navigation map, hides the active
		/// game's avatar and clears the active game.
		/// </summary>
		public void BackButtonPressed()
		{
			gameScroller.Clear();
			gameScroller.searchInput.value = "";
			GameMaker.Instance.HideGameBrowser();
			ChallengeManager.Instance.EnterChallengeMap(ChallengeManager.ChallengeLocation.navigationMap);

			if (GameMaker.Instance.ActiveGame && GameMaker.Instance.ActiveGame.avatar != null)
				GameMaker.Instance.ActiveGame.avatar.SetActive(false);
			GameMaker.Instance.ActiveGame = null;
		}

		/// <summary>
		/// A selectedChallengeId other than -1 means a game was requested by id, for example
		/// through OpenGameById. The challenge is fetched, and the reply goes to
		/// HandleSocialEvents.
		/// </summary>
		public void GetGameIfWaiting()
		{
			if (ChallengeManager.Instance.selectedChallengeId != -1)
			{
				selectedLoading.SetActive(true);
				SocialManager.Instance.GetCustomChallenge(ChallengeManager.Instance.selectedChallengeId, HandleSocialEvents.Instance.gameObject);
			}
		}

		/// <summary>
		/// Refreshes the detail panel only when the challenge is the pending one and the panel is
		/// already open.
		/// </summary>
		public void SelectGameIfWaiting(Challenge challenge)
		{
			if (challenge != null)
			{
				if (challenge.id == ChallengeManager.Instance.selectedChallengeId)
				{
					if (selectedGamePanel.activeSelf)
					{
						SelectGame(challenge);
					}
				}
			}
		}

		public void CloseButtonPopups()
		{
			scopeButtonPopup.Close();
			sortButtonPopup.Close();
			statusButtonPopup.Close();
		}

		/// <summary>
		/// Prefills the create form from the template's title and description, then sets the Next
		/// button to match the filled fields.
		/// </summary>
		public void FinishedNewGame()
		{

			if (GameMaker.Instance.ActiveGame.templateDesign != null)
			{
				createGameTitleInput.value = GameMaker.Instance.ActiveGame.templateDesign.title;
				createGameDescriptionInput.value = GameMaker.Instance.ActiveGame.templateDesign.description;
			}

			templatePanel.SetActive(false);
			browserPanel.SetActive(false);
			createGamePanel.SetActive(true);
			SetCreateNextButtonState();
		}

		public void BackFromNewGame()
		{
			createGamePanel.SetActive(false);
			templatePanel.SetActive(true);
			browserPanel.SetActive(false);
		}

		/// <summary>
		/// Refuses to open a design the player does not own, and hides the back-to-edit button
		/// instead. Otherwise it reopens the active template with "Edit".
		/// </summary>
		public void BackToEditor()
		{
			if (GameMaker.Instance.ActiveGame == null || !DesignManager.Instance.ownerOfCurrentDesign)
			{
				Debug.LogWarning("[GameBrowser] BackToEditor blocked - the current maze isn't owned by this player (likely a leaked play/edit state). Ignoring.");
				ReferenceManagerStart.Instance.gameBackToEditButton.SetActive(false);
				return;
			}

			ChallengeManager.Instance.HideChallengeScreen();
			GameMaker.Instance.gameBrowserPanel.SetActive(false);
			DesignManager.Instance.selectedDesign = GameMaker.Instance.ActiveGame.templateDesign;
			DesignManager.Instance.StartGoToEditor("Edit"); //Don't want to go back to the customise section
		}

		/// <summary>
		/// Moves between two steps. The second press resets to step 0 and closes the panel, so
		/// reopening starts at the first step.
		/// </summary>
		public void NextNewToMazesButtonPressed()
		{
			if (newToMazesSteps[0].activeSelf)
			{
				newToMazesSteps[0].SetActive(false);
				newToMazesSteps[1].SetActive(true);
			}
			else
			{
				newToMazesSteps[1].SetActive(false);
				newToMazesSteps[0].SetActive(true);
				newToMazesPanel.SetActive(false);
			}
		}

		public void InputChanged()
		{
			// Fill shows how much of the title limit is used. For example, 12 characters against a
			// limit of 40 gives 0.3.
			float percentage = createGameTitleInput.value.Length/(float)createGameTitleInput.characterLimit;
			titleProgressSprite.fillAmount = percentage;
			SetCreateNextButtonState();
		}

		/// <summary>
		/// Next becomes clickable only when both the title and the description contain
		/// non-whitespace text.
		/// </summary>
		private void SetCreateNextButtonState()
		{
			if (createGameTitleInput.value.Trim() == "" || createGameDescriptionInput.value.Trim() == "")
			{
				createClickableNext.SetActive(false);
				createUnclickableNext.SetActive(true);
			}
			else
			{
				createClickableNext.SetActive(true);
				createUnclickableNext.SetActive(false);
			}
		}

		/// <summary>
		/// When offline, only an info popup is shown. The best time is the maze's best time for
		/// this creation, 0 for a GameKit game, and -1 otherwise. For Arabic input handled by
		/// SL_NGUIInput, the text from before display fixing is sent. The template is marked shared
		/// and saved as soon as the request is sent, without waiting for the reply.
		/// </summary>
		public void CreateGame()
		{
			if (SocialManager.Instance.m_bIsConnectedToInternet)
			{
				createGameLoading.SetActive(true);

				int bestTime = -1;
				if (GameMaker.Instance.ActiveGame is MazeMaker)
				    bestTime = ((MazeMaker) GameMaker.Instance.ActiveGame).bestTimeThisCreation;
				else if (GameMaker.Instance.ActiveGame is GameKit)
				    bestTime = 0;

				string title = createGameTitleInput.value;
				string description = createGameDescriptionInput.value;

				if (ArabicFixer.HasArabicCharacters(title) && createGameTitleInput.GetComponent<SL_NGUIInput>())
				{
					title = createGameTitleInput.GetComponent<SL_NGUIInput>().textBeforeFixes;
				}

				if (ArabicFixer.HasArabicCharacters(description) && createGameDescriptionInput.GetComponent<SL_NGUIInput>())
				{
					description = createGameDescriptionInput.GetComponent<SL_NGUIInput>().textBeforeFixes;
				}

				SocialManager.Instance.AddUserChallenge(title, description, 4, GameMaker.Instance.ActiveGame.templateDesign.globalUID, (int)GameMaker.Instance.ActiveGame.challengeType, HandleSocialEvents.Instance.gameObject, bestTime);
				GameMaker.Instance.ActiveGame.templateDesign.isShared = true;
				GameMaker.Instance.ActiveGame.templateDesign.SaveMetadata();
			}
			else
			{
				LanguageManager lm = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleStlDownload"), lm.GetTextValue("PopupAddMazeOffline"), lm.GetTextValue("ButtonOk"));
			}
		}

		/// <summary>
		/// With an active template, the tile shows its thumbnail and the "keep making" text.
		/// Without one, it shows the empty-template image from Resources, the plus icon and the
		/// "make your own" text.
		/// </summary>
		public void UpdateTemplateDesign()
		{
			bool mazeAndTemplate = (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.templateDesign != null);
			templateMakeYourOwnTex.mainTexture = mazeAndTemplate ? GameMaker.Instance.ActiveGame.templateDesign.GetThumbnailSnapshot() : Resources.Load("GameMaker/MazeMaker/empty_template") as Texture2D;
			templateOwnPlus.SetActive(!mazeAndTemplate);
			LanguageManager lm = LanguageManager.Instance;
			templateOwnLabel.text = mazeAndTemplate ? lm.GetTextValue("MazeManiaKeepMaking") : lm.GetTextValue("MazeManiaMakeYourOwn");
		}

		/// <summary>
		/// Acts only while the create panel is open. It opens the share panel over the browser,
		/// resets the sent label, loads favourites from the cache or the server, and sets the
		/// popups and search to world, new and all.
		/// </summary>
		public void AddedGame(int challengeId)
		{
			if (createGamePanel.activeSelf)
			{
				// This id is used for sharing, because no game is selected right after creation;
				// it is stored before the share panel fills, whose buttons capture it.
				_lastAddedGameId = challengeId;
				createGamePanel.SetActive(false);
				browserPanel.SetActive(true);

				sentTween.gameObject.SetActive(false);
				sentTween.ResetToBeginning();

				shareGameLoading.SetActive(true);
				shareGameTitleLabel.text = LanguageManager.Instance.GetTextValue("MazeManiaAlive");
				shareGamePanel.SetActive(true);

				if (_favouriteUsers.Count == 0)
				{
					SocialManager.Instance.GetFavouriteUsers(10, HandleSocialEvents.Instance.gameObject);
				}
				else
				{
					FillFavouriteUsers();
				}

				scopeButtonPopup.SetSelectedByTitle("world");
				sortButtonPopup.SetSelectedByTitle("new");
				statusButtonPopup.SetSelectedByTitle("all");
				gameScroller.Search("world", "new", "all", 0, true);
			}
		}

		public Challenge GetSelectedGame()
		{
			return _selectedGame;
		}

		public void ReportButtonPressed()
		{
			// Reports the selected game's id, so a game must be selected when this is called.
			PopupManager.Instance.ShowReportPopup(EnuReportPopupType.ReportMaze, Instance.GetSelectedGame().id.ToString());
			selectedMoreButton.Close();
		}

		#region Share
		public void ClearFavouriteUsers()
		{
			_favouriteUsers.Clear();
		}

		/// <summary>
		/// Appends the users. The grid is filled only while the share panel is open and still
		/// showing its loading object, so a reply arriving after the panel was filled or closed
		/// adds no buttons.
		/// </summary>
		public void AddFavouriteUsers(List<FavouriteUser> users)
		{
			_favouriteUsers.AddRange(users);
			if (shareGamePanel.activeSelf && shareGameLoading.activeSelf)
			{
				FillFavouriteUsers();
			}
		}

		/// <summary>
		/// Adds one button per cached user under the grid. Each button's EventDelegate calls
		/// ShareGame by name with values bound now: the button itself and the selected game's id,
		/// or _lastAddedGameId when nothing is selected. The buttons are removed by
		/// CloseShareGamePanel.
		/// </summary>
		void FillFavouriteUsers()
		{
			shareGameLoading.SetActive(false);

			for (int i = 0; i < _favouriteUsers.Count; i++)
			{
				FavouriteUser user = _favouriteUsers[i];
				AtUserButton atUserButton = NGUITools.AddChild(shareGameUserGrid.gameObject, shareGameUserButtonPrefab).GetComponent<AtUserButton>();
				atUserButton.SetUser(user.username, user.id, user.pictureUrl);

				EventDelegate ed = new EventDelegate(this, "ShareGame");
				ed.parameters[0].value = atUserButton;
				ed.parameters[1].value = (_selectedGame != null) ? _selectedGame.id : _lastAddedGameId;
				atUserButton.button.onClick.Add(ed);
			}

			shareGameUserGrid.Reposition();
			shareGameScrollView.ResetPosition();
		}

		/// <summary>
		/// Opens the share panel for the selected game, using the cached favourites or requesting
		/// them when the cache is empty.
		/// </summary>
		public void ShareSelectedGame()
		{
			sentTween.gameObject.SetActive(false);

			shareGameLoading.SetActive(true);
			shareGameTitleLabel.text = LanguageManager.Instance.GetTextValue("MazeManiaShare");
			shareGamePanel.SetActive(true);

			if (_favouriteUsers.Count == 0)
			{
				SocialManager.Instance.GetFavouriteUsers(10, HandleSocialEvents.Instance.gameObject);
			}
			else
			{
				FillFavouriteUsers();
			}
		}

		/// <summary>
		/// Records the id as pending for GetGameIfWaiting. It closes the shape explorer if it is
		/// open, then either leaves the editor or switches to the challenge tab at the
		/// selected-game location, setting the first game as inactive, hiding the iso world and
		/// closing notifications.
		/// </summary>
		public void OpenGameById(int challengeId)
		{
			ChallengeManager.Instance.selectedChallengeId = challengeId;
             
			if (ShapeExplorer.Instance.rootObject.activeInHierarchy == true)
			{
				ShapeExplorer.Instance.Close();
			}

			if (ShapeManager.Instance.isEditorEnabled)
				DesignManager.Instance.LeaveEditor(true);
			else
			{
				HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.challengeTab);
				HomeMenu.Instance.ChallengeTabSelectedAtLocation(ChallengeManager.ChallengeLocation.gameSelectedGame, true);
				GameMaker.Instance.SetGame(GameMaker.Instance.games[0], GameState.Inactive);
				IsoWorld.Instance.ToggleVisibility(false);
				NotificationsManager.Instance.CloseNotification(-1);
			}
		}

		/// <summary>
		/// Swapping the button for its done mark prevents sending to the same user twice from one
		/// fill. With a game selected, its local share count and the scroller's row are updated.
		/// </summary>
		public void ShareGame(AtUserButton atUserButton, int challengeId)
		{
			atUserButton.button.gameObject.SetActive(false);
			atUserButton.done.SetActive(true);

			SocialManager.Instance.SendChallengeToUser(atUserButton.userId, "", challengeId, HandleSocialEvents.Instance.gameObject);

			if (_selectedGame != null)
			{
				_selectedGame.shares++;
				selectedStatsSharesLabel.text = _selectedGame.shares.ToString();
				gameScroller.UpdateShareCount(challengeId, _selectedGame.shares);

				if (_selectedGame.authorId == SocialManager.Instance.m_nUserID)
				{
					TODOList.Instance.DidTask(TODOList.Objective.ShareMaze, 1, atUserButton.userId.ToString());
				}
			}

			TODOList.Instance.DidTask(TODOList.Objective.ShareMaze, 1, atUserButton.userId.ToString());
		}

		/// <summary>
		/// Input that is blank after trimming is ignored. A user id of -1 means the target is found
		/// by username. The sent label plays and HideSentLabel hides it after 1.5 seconds. The
		/// input is then cleared.
		/// </summary>
		public void ShareGameToUsername(UIInput nameInput)
		{
			string applyName = nameInput.value.Trim();
			if (applyName.Length > 0)
			{
				SocialManager.Instance.SendChallengeToUser(-1, nameInput.value.Trim(), _selectedGame != null ? _selectedGame.id : _lastAddedGameId, HandleSocialEvents.Instance.gameObject);

				sentTween.ResetToBeginning();
				sentTween.gameObject.SetActive(true);
				sentTween.PlayForward();
				StartCoroutine(HideSentLabel());

				nameInput.value = string.Empty;

				if (_selectedGame != null)
				{
					_selectedGame.shares++;
					selectedStatsSharesLabel.text = _selectedGame.shares.ToString();
					if (_selectedGame.authorId == SocialManager.Instance.m_nUserID)
					{
						TODOList.Instance.DidTask(TODOList.Objective.ShareMaze, 1, applyName);
					}
				}

				TODOList.Instance.DidTask(TODOList.Objective.ShareMaze, 1, applyName);
			}
		}

		IEnumerator HideSentLabel()
		{
			yield return new WaitForSeconds(1.5f);
			sentTween.gameObject.SetActive(false);
		}

		/// <summary>
		/// Destroys every user button so that the next FillFavouriteUsers starts with an empty
		/// grid.
		/// </summary>
		public void CloseShareGamePanel()
		{
			for (int i = shareGameUserGrid.transform.childCount - 1; i >= 0; i--)
			{
				Object.Destroy(shareGameUserGrid.transform.GetChild(i).gameObject);
			}
			shareGamePanel.SetActive(false);
		}
		#endregion
	}
}
