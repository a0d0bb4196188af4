/*
 * Keeps a scene-wide singleton that tracks which maker game is active and moves it between the
 * Inactive, Editing and Playing states. SetState is the single path for these moves: it calls the
 * game's StartEditor, StartPlaying or EndPlaying hooks, toggles editor panels and the camera
 * viewport, and records the previous state so Back can return to it. The browser and training-lab
 * openers first make a game active through SetGame. The rating panel keeps its choice only as the
 * number of visible stars until CloseGameRating folds it into the selected challenge's totals and
 * sends it to SocialManager.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class GameMaker : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake, so the static helpers below can only be used after this component has
		/// woken.
		/// </summary>
		public static GameMaker Instance;

		/// <summary>
		/// Ordered as EnuGameSanctuary lists: AutoSetActiveMaker reads index 0 for mazes and 1 for
		/// planets.
		/// </summary>
		public MakerGame[] games;

		/// <summary>Index into games: the maze, the planet game, then the game-kit editor game.</summary>
		public enum EnuGameSanctuary { Maze, Planet, Editor }

		public MakerGame ActiveGame { get { return _activeGame; } set { _activeGame = value; } }
		public MakerGame PausedGame { get { return _pausedGame; } set { _pausedGame = value; } }
		public static bool IsGameActive { get { return Instance.ActiveGame != null; } }

		public static bool IsInMazeMaker
		{
			get { return Instance.ActiveGame != null && Instance.ActiveGame is MazeMaker; }
		}

		public GameObject gameBrowserPanel;
		public PanelSlider editorControlPanel;

		public GameObject clickMarker;
		[HideInInspector] public Animator clickAnim;

		[Space(10)]
		[Header("Current Game")]
		public GameState gameState;

		/// <summary>
		/// The state held before the last switch; Back passes it to SetState.
		/// </summary>
		public GameState prevState;
		public Vector3 pauseLocation;
		/// <summary>
		/// An empty string means no template load is pending, and LoadFadeComplete then does
		/// nothing.
		/// </summary>
		public string loadingTemplateUID = "";

		[Space(10)]
		[Header("In Game UI")]
		public GameObject tapToPlaceItemPanel;

		public GameObject rateGamePanel;
		public UISprite[] rateGameStars;
		DesignInfo _mazeTemplate;
		MakerGame _activeGame;

		MakerGame _pausedGame;

		/// <summary>
		/// Set only by RateGame and cleared each time the panel opens, so closing without a star
		/// press sends no rating.
		/// </summary>
		bool _ratedGame;

		void Awake()
		{
			Instance = this;
			clickAnim = clickMarker.GetComponent<Animator>();
		}

		public static MazeMaker GetMazeMaker()
		{
			// The "as" cast yields null when the active game is some other MakerGame.
			return Instance.ActiveGame == null ? null : Instance.ActiveGame as MazeMaker;
		}

		public static GameKit GetGameKit()
		{
			return Instance.ActiveGame == null ? null : Instance.ActiveGame as GameKit;
		}

		/// <summary>
		/// The game becomes active before SetState runs, because SetState calls methods on
		/// ActiveGame.
		/// </summary>
		public void SetGame(MakerGame game, GameState state)
		{
			ActiveGame = game;
			SetState(state);

			var maze = game as MazeMaker;
			// Only mazes with an avatar are prepared here: the avatar is flagged as loading and
			// shown, and if the hero cannot be applied yet the maze still opens.
			if(maze != null && maze.avatar != null){
				var avatar = maze.avatar.GetComponent<MazeAvatar>();
				if(avatar != null) avatar.isLoading = true;

				maze.avatar.SetActive(true);

				if(!TryApplyUserHeroToAvatar(maze)){
					Debug.LogWarning("User hero is not available yet - opening the maze zone without it.");
				}
			}
		}

		/// <summary>
		/// Apply the current user hero onto the game's avatar.
		/// </summary>
		public bool TryApplyUserHeroToAvatar(MakerGame game)
		{
			if(game == null || game.avatar == null) return false;

			// The result is stored on the game as well as returned, so later code can see whether
			// the hero was applied.
			game.heroAppliedToAvatar = HeroEditor.Instance.TryLoadUserHeroOnHero(game.avatar.GetComponent<Hero>());
			return game.heroAppliedToAvatar;
		}

		/// <summary>
		/// States: Inactive, Editing, Playing. The branches run in order, so leaving Playing for
		/// Editing first runs the end-of-play cleanup and then the editor start.
		/// </summary>
		public void SetState(GameState state)
		{
			// Adjust visibility for certain states
			if(state != GameState.Inactive){
				// Items are visible only while editing, and this is applied before the branches
				// below.
				ActiveGame.SetItemVisibleState(state == GameState.Editing);
			}

			// Switch to not playing state
			if(gameState == GameState.Playing && state != GameState.Playing){
				MECharacterManager.Instance.HideSpeech(true);
				ActiveGame.EndPlaying(state);

				// Shows last design again
				if(DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.playGame && DesignManager.Instance.ownerOfCurrentDesign || ActiveGame.tutorial){
					ReferenceManagerStart.Instance.SwitchVoxelPanel(true);

					ReferenceManagerStart.Instance.voxelPanelManager.gameObject.SetActive(true);
					ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(true);
					// StartSliding toggles the panel, so it is only called when the panel is not
					// already heading to visible.
					if(!editorControlPanel.WillBeVisible){
						editorControlPanel.StartSliding();
					}
					ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.editorBottomRight;
				}

				ReferenceManagerStart.Instance.gameBackToEditButton.SetActive(false);

				prevState = gameState;
				gameState = state;
			}

			// Switch to editing state
			if(state == GameState.Editing){
				// Editing runs every time it is requested, even if the game was already editing.
				ActiveGame.StartEditor();

				// Adds a user completion if we have a design
				if(ShapeManager.Instance.GetDesign() != null){
					SocialManager.Instance.AddUserCompletionByName("edited_game", ShapeManager.Instance.GetDesign().globalUID, HandleSocialEvents.Instance.gameObject);
				}

				prevState = gameState;
				gameState = state;
			}

			// Switch to playing state
			if(state == GameState.Playing && gameState != GameState.Playing){
				ActiveGame.snapCameraPosition = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
				ActiveGame.snapCameraRotation = ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation;
				ActiveGame.snapCameraFov = ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView;
				ActiveGame.controlsLocked = false;
				ActiveGame.cameraLocked = false;

				// If StartPlaying returns false, gameState and prevState stay unchanged and the
				// editor UI stays as it was.
				if(ActiveGame.StartPlaying()){
					prevState = gameState;
					gameState = GameState.Playing;

					if(editorControlPanel.WillBeVisible){
						editorControlPanel.StartSliding();
					}

					ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.fullScreenBottomRight;
					ReferenceManagerStart.Instance.tabButtonParent.SetActive(false);

					// Show back to edit from game button
					ReferenceManagerStart.Instance.gameBackToEditButton.SetActive((DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.playGame && DesignManager.Instance.ownerOfCurrentDesign) || (ActiveGame.tutorial && ActiveGame.tutorialStep > 1));
				}
			}
		}

		public void OpenedCabinet(MakerGame game)
		{
			// Activates the game without an editor or play session and hides the iso world behind
			// the cabinet.
			SetGame(game, GameState.Inactive);
			IsoWorld.Instance.ToggleVisibility(false);
		}

		public void ModifyDesign()
		{
			// Only forwarded while editing, so changes made during play or while inactive do not
			// reach the game.
			if(ActiveGame != null && gameState == GameState.Editing){
				ActiveGame.DesignModified();
			}
		}

		//-------------------Transitions to Edit and Play-------------------------
		public void Back()
		{
			// Since prevState is overwritten on each switch, repeated calls can swap back and
			// forth between two states.
			SetState(prevState);
		}

		public void KeepMakingPressed()
		{
			// Snap back to last camera postion in the editor
			ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = ActiveGame.snapCameraPosition;
			ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation = ActiveGame.snapCameraRotation;
			ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = ActiveGame.snapCameraFov;

			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues(false);

			Edit();
		}

		public void Edit()
		{
			SetState(GameState.Editing);
		}

		public void Play()
		{
			SetState(GameState.Playing);
		}

		public void TriggerHit(TriggerType triggerType)
		{
			if(ActiveGame == null) return;

			// Only finish lines and timers advance the tutorial; other trigger types are ignored.
			if(triggerType == TriggerType.FinishLine || triggerType == TriggerType.Timer){
				ActiveGame.ProgressTutorial();
			}
		}

		//-------------------Opening menus-------------------------
		public void OpenGameBrowser(MakerGame game)
		{
			// Opens only while the challenge tab is selected. Users without game-zone access get
			// the challenge tab set up instead, and no game is activated.
			if(!HomeMenu.Instance.challengeTab.isSelected){
				return;
			}

			if(!SocialManager.Instance.gameZoneAvailableForUser){
				ChallengeManager.Instance.ConfigureChallengeTab(false, false, false, ChallengeManager.ChallengeLocation.navigationMap);
				return;
			}

			SetGame(game, GameState.Inactive);

			IsoWorld.Instance.ToggleVisibility(false);

			GameBrowser.Instance.selectedGamePanel.SetActive(false);
			GameBrowser.Instance.templatePanel.SetActive(false);
			GameBrowser.Instance.createGamePanel.SetActive(false);

			foreach(var item in GameBrowser.Instance.templateItems){
				item.Clear(true);
			}

			// A user who has never made a maze sees the title screen while there is no active game
			// or the maze tutorial is at step 2 or below.
			if(!SocialManager.Instance.localUserInfo.hasMadeMaze){
				if(ActiveGame == null || (ActiveGame is MazeMaker && ActiveGame.tutorialStep <= 2)){
					GameBrowser.Instance.browserPanel.SetActive(false);
					gameBrowserPanel.SetActive(true);

					GameBrowser.Instance.ShowTitleScreen();
					return;
				}
			}

			GameBrowser.Instance.titleScreenPanel.SetActive(false);
			gameBrowserPanel.SetActive(true);
			GameBrowser.Instance.browserPanel.SetActive(true);
			GameBrowser.Instance.gameScroller.Search();

			ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.gameBrowser;
		}

		public void OpenTrainingLab(MakerGame game)
		{
			if(!HomeMenu.Instance.challengeTab.isSelected){
				return;
			}

			SetGame(game, GameState.Inactive);

			StartCoroutine(ChallengeManager.Instance.GetTrainingLabChallenge());
		}

		public void StartTutorial()
		{
			HideGameBrowser();
			ChallengeManager.Instance.HideChallengeScreen();

			// Selects one fixed, known design by id as the tutorial design, then enters the editor
			// in play mode.
			DesignManager.Instance.selectedDesign = DesignManager.Instance.GetDesign("8b6bb242-2f6e-4c3e-b197-99332c3c2503");

			ActiveGame.StartTutorial();

			DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.playGame;

			DesignManager.Instance.StartGoToEditor("Customise", gameObject);
			// Resets the block size slider to its minimum and applies the new size.
			ReferenceManagerStart.Instance.blockSizeSlider.GetComponent<UISlider>().value = 0;
			ReferenceManagerStart.Instance.SetBlockSize();
		}

		public void HideGameBrowser()
		{
			GameBrowser.Instance.newToMazesPanel.SetActive(false);

			gameBrowserPanel.SetActive(false);
		}

		//-------------------Rate game panel------------------------
		public void ShowRateGamePanel()
		{
			var game = GameBrowser.Instance.GetSelectedGame();
			// Only maze challenges are rated; in other cases the panel stays closed.
			if(game == null || game.challengeType != Challenge.ChallengeType.maze) return;

			// A myRating of -1 means the user has not rated yet, so all stars start hidden. A
			// rating of 3 shows stars 0, 1 and 2.
			if(game.myRating != -1){
				for(var a = 0; a < rateGameStars.Length; a++){
					rateGameStars[a].gameObject.SetActive(a < game.myRating);
				}
			} else {
				for(var a = 0; a < rateGameStars.Length; a++){
					rateGameStars[a].gameObject.SetActive(false);
				}
			}

			_ratedGame = false;
			rateGamePanel.SetActive(true);
		}

		public void CancelRateGame()
		{
			rateGamePanel.SetActive(false);

			// Back in the editor, the maze's end-game panel is shown again.
			if(ShapeManager.Instance.isEditorEnabled){
				(ActiveGame as MazeMaker).endGameUiPanel.SetActive(true);
			}
		}

		public void RateStarPressed(GameObject star)
		{
			MasterAudio.PlaySoundAndForget("RateStar", 1f, null, 0f, "RateStar"+star.name);

			// The pressed star's object name must be its star count as an integer, such as "4";
			// int.Parse throws otherwise.
			RateGame(GameBrowser.Instance.GetSelectedGame(), int.Parse(star.name));
		}

		public void RateGame(Challenge game, int stars)
		{
			// Shows the first `stars` stars; the rating is read back from this visibility when the
			// panel closes.
			for(var a = 0; a < rateGameStars.Length; a++){
				rateGameStars[a].gameObject.SetActive(a < stars);
			}

			_ratedGame = true;
		}

		/// <summary>
		/// Counts the leading visible stars. With stars 0 to 2 visible and star 3 hidden, it
		/// returns 3; if no star is hidden it returns 5.
		/// </summary>
		int GetRatingFromPanel()
		{
			for(var a = 0; a < rateGameStars.Length; a++){
				if(!rateGameStars[a].gameObject.activeSelf){
					return a;
				}
			}

			return 5;
		}

		public void CloseGameRating()
		{
			var game = GameBrowser.Instance.GetSelectedGame();

			if(_ratedGame){
				int rating = GetRatingFromPanel();
				// Example of a first rating: rateCount goes from 10 to 11 and rateSum from 30 to
				// 34 for 4 stars. Changing 4 to 2 later leaves the count at 11 and gives rateSum
				// 34 - 4 + 2 = 32.
				if(rating != game.myRating){
					if(game.myRating == -1){
						game.rateCount ++;
						game.rateSum += rating;
					} else {
						game.rateSum -= game.myRating;
						game.rateSum += rating;
					}
					game.myRating = rating;

					SocialManager.Instance.RateChallenge(game.id, rating, HandleSocialEvents.Instance.gameObject);
				}
			}

			// Refreshed even when nothing changed, so the browser shows the current totals.
			GameBrowser.Instance.UpdateSelectedGame();

			rateGamePanel.SetActive(false);

			// Closing the rating ends a play session by going to Inactive, which runs EndPlaying
			// through SetState.
			if(gameState == GameState.Playing){
				SetState(GameState.Inactive);
			}

			if(ShapeManager.Instance.isEditorEnabled){
				DesignManager.Instance.LeaveEditor();
			}
		}

		public void EditorFinishButtonPressed()
		{
			ActiveGame.EditorFinishButtonPressed();
		}

		public void LoadFadeComplete()
		{
			if(loadingTemplateUID != ""){
				var design = DesignManager.Instance.GetDesign(loadingTemplateUID);

				// if its in our cache and we own it and it is unlocked, we can edit it
				if(design != null && design.authorID == SocialManager.Instance.m_nUserID && design.locked == false){
					DesignManager.Instance.selectedDesign = design;

					DesignManager.Instance.StartGoToEditor("Edit", gameObject);
				// If this exists we can get all the data we need from it..
				} else if(design != null){
					DesignManager.Instance.selectedDesign = design;

					DesignManager.Instance.StartGoToEditor("Customise", gameObject);

				} else {// if its not in our cache then get the template for a preview call
					ShapeManager.Instance.ShowLoadingIndicator(false);
					StartCoroutine(ChallengeManager.Instance.PreviewAndCustomiseDesign(loadingTemplateUID));
				}
			}
		}

		public void AutoSetActiveMaker(Challenge targetChallenge)
		{
			// Only fills an empty slot: an already active game is kept, and challenge types other
			// than maze and planet leave it null.
			if(ActiveGame == null){
				if(targetChallenge != null){
					switch(targetChallenge.challengeType){
						case Challenge.ChallengeType.maze:
							ActiveGame = games[0];
						break;
						case Challenge.ChallengeType.planet:
							ActiveGame = games[1];
						break;
					}
				}
			}
		}
	}
}
