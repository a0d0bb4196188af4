/*
 * Holds scene references for the start and editor UI and publishes the first instance through the
 * static Instance field, which other components read. Start hands competition panels, labels and
 * buttons to the Competition singleton and hooks the view-design buttons to AnnotationsManager. It
 * skips both when the splash reference manager is missing while an editor scene is active. The
 * palette methods share currentColor and colorEditIconShowing to keep highlights and edit icons in
 * step. SelectedBlockerMode, SetBlockSize and the RunScaleTween coroutine share currentScaleTween
 * and timeBlockSizeSet to show, hide and auto-collapse the block-size panel.
 */
namespace CyneRa.Legacy
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using CyneRa.Drawing;
	using CyneRa.UI;
	using Custom.Tool;
	using JetBrains.Annotations;
	using UnityEngine;
	using TMPro;
	using UnityEngine.UI;

	/// <summary>
	/// Get references to the individual components attached to children.
	/// Also manage several other os specfic UI elements that would also adjust based the platform.
	/// </summary>
	public class ReferenceManagerStart : MonoBehaviour
	{
		/// <summary>
		/// Set by the first Awake and not cleared here; ReplayerFinishUIUnit reads otherUICamera
		/// through it, so it must be assigned before that InitUI runs.
		/// </summary>
		public static ReferenceManagerStart Instance;
		public UIRoot mainUiRoot;

		public GameObject mainUiBottomAnchor;
		public GameObject mainUiTopRightAnchor;
		public GameObject mainUiTopAnchor;

		public Shader pictoMainShader;

		public UnityEngine.UI.Image cameraFadeImage;

		public ARPanel arPanel;

		public UILabel selectedShapeNameLabel;

		public PresentationPanel presentationPanel;

		public GameObject presentationPanelNGUIShield;

		public MEButtonUGUI viewDesignToggleNotesButton;
		public GameObject viewDesignPresentationButtonRoot; // turned off while presenting
		public MEButtonUGUI viewDesignPresentButton;
		public MEButtonUGUI viewDesignStopButton;
		public GameObject viewDesignProgressFillObject;
		public UnityEngine.UI.Image viewDesignProgressFillImage;
		public MEButtonUGUI viewDesignPresentNextButton;
		public MEButtonUGUI viewDesignPresentPreviousButton;

		public UISlider platformStateSlider;

		public GameObject matcapPanel;

		public Transform speechBubbleParent;
		public ShapePanelManager shapePanelManager; //the normal shapes grid panel from revit and Shape categories with the startpoint endpoitn and group.
		public VoxelPanelManager voxelPanelManager; //UISortingShapesPanel which contains category section only/no shapes grid 
		public UIToggle resizeToggle;

		public Transform gesturesParent;
		public GameObject gameBackToEditButton;

		public Light isoGalleryLight;
		public GameObject freeDesignPanel;
		public SpeechBubble freeDesignSpeech;
		public SpeechBubble speechBubbleMyDesigns;

		public UISprite[] finishSprites;
		public UILabel[] finishLabels;

		public UISprite watchVideoCompetitionSprite;
		public Collider watchVideoCompetitionCollider;
		public GameObject watchVideoCompetitionGreyOverlay;

		//ISO Gallery
		public GameObject isoGalleryScene;

		public GameObject isoMyDesigns;
		public Transform myDesignsHeroParent;

		public GameObject isoGalleryBackground;
		public GameObject isoGalleryChallengeBackground;
		public GameObject isoGalleryHeroBackground;

		public GameObject challengeGallerySection;
		public UILabel challengeGalleryLabel;
		public UISprite challengeSprite;
		public UILabel challengeTitleLabel;
		public UILabel challengeDescriptionLabel;

		public GameObject challengeMarkButton;

		//Old Tab Button Panel without the challenge panel
		public GameObject tabButtonParent;
		public UIButtonSelectable toolsTabButton;
		public UIButtonSelectable workspaceTabButton;
		public UIButtonSelectable arTabButton;
		public UIButtonSelectable presentationTabButton;
		public UIButtonSelectable challengeTabButton;
		public UIButtonSelectable printShopTab;

		//NEW CHALLENGE PANEL
		public GameObject challengePanel; //challenge panel with the button inside to "watch video competition" "download and share component buttons".

		public GameObject[] tabShields;
		public GameObject[] dynamicTabShields;
		public GameObject panelShield;

		public GameObject watchChallengeVideoEditorButton;

		public ColorPicker colorPicker;
		public PaletteColor[] paletteButtons;

		//used to manage the selection highlight for the palette buttons in the Editor/Create. Also show/hide the custom editblue format edit icon inside the buttons as well.
		public UISprite[] paletteSelectHighlight;
		public UIViewport viewportColorOptions;
		public Transform shaperColorTopLeft;
		public Transform shaperColorBottomRight;
		public Transform voxelColorTopLeft;
		public Transform voxelColorBottomRight;
		/// <summary>
		/// The last palette button passed to SetCurrentColor. ShowHideColorEditIcon matches it by
		/// Transform reference, while SetCurrentColor matches highlights by GameObject name.
		/// </summary>
		public Transform currentColor;
		/// <summary>
		/// Mirrors the last show flag given to ShowHideColorEditIcon, including the false passed by
		/// DeselectPaletteButtons.
		/// </summary>
		public bool colorEditIconShowing;

		public UISlider sliderMetallic;
		public UISlider sliderSmoothness;
		public UISlider sliderNormalStrength;

		public ShapeEditor shapeEditor;
		public Transform pointForShapeEditorTopLeft;
		public Transform pointForShapeEditorBottomRight;

		public Transform gradientSectionTopLeftAnchor;
		public Transform gradientSectionBottomRightAnchor;

		public Transform modelDrawerTopLeftAnchor;
		public Transform modelDrawerBottomRightAnchor;
		public Transform shapeEditorTopLeftAnchor;
		public Transform shapeEditorBottomRightAnchor;

		public List<Camera> sceneCameras = new List<Camera>();
		public Transform boardOverlays;
		public UIButtonSelectable button3DView;

		public UILabel labelLayerCount;
		public GameObject saveIcon;
		public GameObject messagePanel;
		public UILabel messageLabel;
		public UISprite messageSprite;

		public PanelSlider slidePanel3D;
		public GameObject heroPanel;
		public UISprite[] heroColorPresets;

		public PanelSlider slidePanelVoxel;
		public UIButtonSelectable undoButton;
		public UIButtonSelectable redoButton;

		public UIButtonSelectable groupButton;
		public UIButtonSelectable ungroupButton;

		public GameObject text3d;
		public GameObject buttonMaximise;
		public GameObject maker3DInput;

		public GameObject homePageCameraRoot;
		[Obsolete("We don't do bend no more.")]
		public GameObject bendShapePanel;
		public GameObject galleryBackground;

		public UIScrollBar shape3DGridScrollBar;
		public UIScrollBar shape2DGridScrollBar;

		public GameObject tokenAwardPanel;
		public UILabel tokenPanelMessageLabel;
		public GameObject tokenAwardScaleRoot;
		public GameObject tokenAwardIconRoot;

		public BoxCollider[] colourColliders;

		public GameObject competitionTermsAndConditionsPanel;
		public GameObject competitionSortButtons;
		public UILabel competitionTermsLabel;

		public SpeechBubble refereeSpeechBubble;

		// The new (gargoyle) version of reference manager is mainly used on the 3d printing grid. (shapeGridPanel.cs)
		// Ones below are all Competition related.
		public UISprite currentEntryIcon;
		public UIButton currentEntryButton;

		public GameObject zonePanel;
		public GameObject zoneUiPanel;
		public GameObject zoneIsoPanel;
		public GameObject competitionCountdown;
		public UILabel countdownLabelDays;
		public UILabel countdownLabelHours;
		public UILabel countdownLabelMins;

		public GameObject bannerPanel;
		public UIButtonSelectable zone_currentEntriesButton;
		public UIButtonSelectable zone_hallOfFameButton;
		public UIButtonSelectable zone_infoPanelButton;
		public UITexture zone_bannerImage;
		public UITexture zone_backgroundTexture;
		public GameObject zone_bannerLoadingIndicator;
		public UIButton zone_replaceEntryButton;
		public UIButton zone_addEntryButton;

		public GameObject competitionDescriptionPanel;
		public GameObject descriptionPanel_descriptionObject;
		public GameObject descriptionPanel_loadingObject;
		public UILabel descriptionPanel_descriptionLabel;
		public UILabel descriptionPanel_userLabel;
		public UILabel descriptionPanel_titleLabel;
		public UIButtonSelectable descriptionPanel_likeButton;
		public UISprite descriptionPanel_heartSprite;

		public UILabel hallOfFameResultLabel;
		public UILabel hallOfFameDecisionLabel;
		public UISprite hallOfFamePanelRibbonSprite;
		public UIButtonSelectable hallOfFameTabDescription;
		public UIButtonSelectable hallOfFameTabDecision;
		//end of competition related.

		public Transform firstShaperColour;
		public Transform firstBlockerColour;
		public Transform blockerSliderPos;

		public GameObject materialButtonHighlight;
		public GameObject materialButtonTextBubble;
		public GameObject shapesPositionIndicator;
		public GameObject textPositionIndicator;
		public GameObject colourPositionIndicator;
		public GameObject undoPositionIndicator;
		public GameObject singleColourPositionIndicator;

		public UIButtonSelectable[] singleColours;

		public BoxCollider[] collidersToLockForShaperTutorial;

		public GameObject blockerModeIndicator1;
		public GameObject blockerModeIndicator2;

		public UISlider blockSizeSlider;
		public UISprite[] blockSizeIcons;
		public Camera previewCamera;
		public UILabel blockSizeLabel;
		public UIToggle invertImageCheckbox;
		public UILabel invertImageLabel;

		public UIButtonSelectable selectableCamera;
		public UIButtonSelectable selectableAdd;
		public UIButtonSelectable selectableBoxAdd;
		public UIButtonSelectable selectableFace;
		public UIButtonSelectable selectableFillPaint;
		public UIButtonSelectable selectableSubtract;
		public UIButtonSelectable selectableBoxPaint;
		public UIButtonSelectable selectablePaint;
		public UIButtonSelectable selectableBoxSubtract;

		public UIButtonSelectable addStartPointButton;
		public UIButtonSelectable addEndPointButton;
		public UIButtonSelectable addIceBlockButton;
		public UIButtonSelectable addLavaBlockButton;
		public UIButtonSelectable addGrassBlockButton;
		public UIButtonSelectable addBrickBlockButton;
		public UIButtonSelectable addStoneBlockButton;
		public UIButtonSelectable addWoodBlockButton;
		public UIButtonSelectable addSingleJumpButton;
		public UIButtonSelectable addInfiniteJumpButton;
		public UIButtonSelectable addZombieBlockButton;
		public UIButtonSelectable addPortalBlockButton;
		public UIButtonSelectable addButtonButton;
		public UIButtonSelectable addBillboardButton;
		public UIButtonSelectable addPersonButton;
		public UIButtonSelectable addCheckpointButton;
		public UIButtonSelectable addDesignDisplayButton;
		public UIButtonSelectable addCameraPositionButton;
		public UIButtonSelectable addCameraTargetButton;
		public UIButtonSelectable addQuizButton;
		public UIButtonSelectable addTimerButton;

		public UIButtonSelectable[] allBlockerModeButtons;

		/// <summary>
		/// Handle of the running RunScaleTween. SelectedBlockerMode stops it before starting a new
		/// one, so two coroutines never scale the block-size panel at once.
		/// </summary>
		public Coroutine currentScaleTween;
		/// <summary>
		/// Time.time of the last block-size change or panel expansion. On small screens,
		/// RunScaleTween keeps the panel open until five seconds have passed since this value.
		/// </summary>
		public float timeBlockSizeSet;
		public GameObject blockSizePanel;
		public UIButton blockSizeUpButton;
		public UIButton blockSizeDownButton;
		public UISprite blockSizeSprite;

		public UIButton blockerUndoButton;
		public UIButton blockerRedoButton;

		public Camera homePageCamera;
		public Camera uiBarsHomeScreenCamera;
		public Camera uiBarsEditorScreenCamera;
		public Camera otherUICamera;
		public Camera FoldOutCategoryCamera;

		public UIButtonSelectable scaleModeButton;

		public UIDragScrollView shape3DDragCollider;
		public GameObject shape3DInShapePanelGrid;
		public GameObject shape3DInVoxelGrid;
		public UIScrollView shape3DInShapePanelDraggablePanel;
		public UIScrollView shape3DInVoxelDraggablePanel;

		public GameObject categoryButtonPrefab;

		// These are only used in the 2d  shape-based editor (polaroids)
		public GameObject polaroidObject;
		public Color polaroidOverlayColour;
		public UITexture polaroidUITexture;
		public UISprite polaroidOverlaySprite;
		public Transform polaroidOffScreen;
		public Transform polaroidOnScreen;
		public GameObject flashObject;

		public UIInput polaroidTitleInput;
		public UIInput polaroidDescriptionInput;
		public UILabel polaroidAuthorLabel;

		public GameObject drawnPolaroid;
		public UILabel drawnPolaroidTitleLabel;
		public UILabel drawnPolaroidAuthorLabel;

		public GameObject toonCountdownPrefab;
		public Transform toonCountdownParent;
		public GameObject toonCountdownObject;

		// Finish buttons for shaper and blocker that comes with an unbulitt view window that confirms you want to navigate to the gallery. (Active only if not on setup_create_design)
		public GameObject shaperFinishButton;
		public GameObject blockerFinishButton;

		public GameObject button_buyShapeInShaper;
		public GameObject button_buyShapeInBlocker;

		public List<EditorButtonDisplayHandler> editorButtonHandlers;

		private void Awake()
		{
			// A second instance removes only this component, not its GameObject, and returns
			// before touching Instance, so the first registered instance stays in use.
			if (Instance != null)
			{
				Debug.LogError("Found multiple " + nameof(ReferenceManagerStart) + " on " + gameObject.name + ", skipped...");
				Destroy(this);
				return;
			}

			Instance = this;
		}

		private void Start()
		{
			//If the point is to load this up instead of splash screen in contentScene set up this as a starting scene hence this part. (With the GameObject ReferenceManagerStart using the login scene)

			var forceLoadThis = ReferenceManagerSplash.Instance == null;
			// forceLoadThis is true when no splash reference manager exists. Start stops early
			// only when that holds and the active scene name is exactly Maker3DStart or
			// Maker3DEditor; any other combination goes on to the wiring below.
			var currentActiveIsEditor = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Maker3DStart" || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Maker3DEditor";

			if (forceLoadThis)
			{
				if (currentActiveIsEditor)
				{
					return; // if we have forced the Login scene to load, don't go further than this, trap with if statement!
				}
			}

			// A missing PlateVisibility key defaults to 1, so the print area starts visible, and
			// any stored value other than 1 hides it. The flag is then read back from workspace to
			// set the design area.
			DesignManager.Instance.workspace.printAreaVisible = PlayerPrefs.GetInt("PlateVisibility", 1) == 1;
			DesignManager.Instance.workspace.SetDesignAreaTo(DesignManager.Instance.workspace.printAreaVisible);

			// Competition references and zone button delegates are assigned only when Competition
			// exists; otherwise the zone buttons get no delegates from here.
			if (Competition.Instance != null)
			{
				Competition.Instance.zonePanel = zonePanel;
				Competition.Instance.zone_bannerImage = zone_bannerImage;
				Competition.Instance.zone_backgroundTexture = zone_backgroundTexture;

				Competition.Instance.zone_bannerLoadingIndicator = zone_bannerLoadingIndicator;

				Competition.Instance.competitionDescriptionPanel = competitionDescriptionPanel;
				Competition.Instance.descriptionPanel_descriptionObject = descriptionPanel_descriptionObject;
				Competition.Instance.descriptionPanel_loadingObject = descriptionPanel_loadingObject;
				Competition.Instance.descriptionPanel_descriptionLabel = descriptionPanel_descriptionLabel;
				Competition.Instance.descriptionPanel_userLabel = descriptionPanel_userLabel;
				Competition.Instance.descriptionPanel_titleLabel = descriptionPanel_titleLabel;
				Competition.Instance.descriptionPanel_likeButton = descriptionPanel_likeButton;
				Competition.Instance.descriptionPanel_heartSprite = descriptionPanel_heartSprite;

				Competition.Instance.hallOfFameResultLabel = hallOfFameResultLabel;
				Competition.Instance.hallOfFameDecisionLabel = hallOfFameDecisionLabel;
				Competition.Instance.hallOfFameTabDescription = hallOfFameTabDescription;
				Competition.Instance.hallOfFameTabDecision = hallOfFameTabDecision;
				Competition.Instance.hallOfFamePanelRibbonSprite = hallOfFamePanelRibbonSprite;

				// Start runs once per component, so this instance appends each delegate a single
				// time.
				zone_currentEntriesButton.onClickWhenSelecting.Add(new EventDelegate(Competition.Instance.GoToCurrentEntries));
				zone_hallOfFameButton.onClickWhenSelecting.Add(new EventDelegate(Competition.Instance.GoToHallOfFame));
				zone_infoPanelButton.onClickWhenSelecting.Add(new EventDelegate(Competition.Instance.GoToInfoPanel));
				currentEntryButton.onClick.Add(new EventDelegate(Competition.Instance.CurrentEntryButtonPressed));
			}

			// These uGUI listeners bind to AnnotationsManager.Instance as it is when Start runs,
			// so that manager must already be registered; unlike the competition block, there is
			// no null check here.
			viewDesignToggleNotesButton.GetComponent<Button>().onClick.AddListener(AnnotationsManager.Instance.ToggleNoteVisibility);
			viewDesignPresentButton.GetComponent<Button>().onClick.AddListener(AnnotationsManager.Instance.PresentButtonPressed);
			viewDesignPresentNextButton.GetComponent<Button>().onClick.AddListener(AnnotationsManager.Instance.NextPresentationStepButtonPressed);
			viewDesignPresentPreviousButton.GetComponent<Button>().onClick.AddListener(AnnotationsManager.Instance.PreviousPresentationStepButtonPressed);
			viewDesignStopButton.GetComponent<Button>().onClick.AddListener(AnnotationsManager.Instance.StopButtonPressed);
		}

		/// <summary>
		/// Kept for the color collider state of non redesigned UI parts.
		/// Does nothing in the new gargoyle 3D version of the editor.
		/// </summary>
		/// <param name="isEnabled">If set to <c>true</c> is enabled.</param>
		public void SetColourColliderState(bool isEnabled) { }

		/// <summary>
		/// Stores the button first, because ShowHideColorEditIcon compares against currentColor,
		/// and then updates the highlight sprites.
		/// </summary>
		public void SetCurrentColor(Transform paletteButton, bool showEditIcon = true)
		{
			currentColor = paletteButton;
			ShowHideColorEditIcon(showEditIcon);
			for (int i = 0; i < paletteSelectHighlight.Length; i++)
			{
				// Matching is by GameObject name. Selecting a button named Red gives the highlight
				// named Red the dashed_circle sprite on its first child, and every other highlight
				// gets 50x50. Each highlight needs a UISprite on child 0.
				paletteSelectHighlight[i].transform.GetChild(0).GetComponent<UISprite>().spriteName = paletteSelectHighlight[i].name == currentColor.name ? "dashed_circle" : "50x50";
			}
		}

		// Resets the highlight of every palette button to the plain circle and hides the edit icon.
		public void DeselectPaletteButtons()
		{
			for (int i = 0; i < paletteSelectHighlight.Length; i++)
			{
				// Notice that LargerCircle1 has no color name so it is used as a place holder / much easier to find.
				paletteSelectHighlight[i].transform.GetChild(0).GetComponent<UISprite>().spriteName = "LargerCircle1";
			}

			// currentColor stays assigned, so a later ShowHideColorEditIcon(true) shows the icon
			// on the previously selected button again.
			ShowHideColorEditIcon(false);
		}

		// Inside palette box we have certain objects that toggles on/off from current palette and HasVariants / Blue edit icon
		public void ShowHideColorEditIcon(bool show)
		{
			// Visits every palette button. Its selectedObjects are active only when its Transform
			// is currentColor and show is true; all others are switched off.
			foreach (PaletteColor paletteColor in paletteButtons)
			{
				bool isPaletteColorCurrentColor = paletteColor.transform == currentColor;

				foreach (GameObject go in paletteColor.selectedObjects)
				{
					go.SetActive(isPaletteColorCurrentColor && show);
				}

				// SetFromSource runs only for the current button, only when showing, and only if
				// that button has a SetColourByThreshold component.
				if (isPaletteColorCurrentColor && show && paletteColor.GetComponent<SetColourByThreshold>() != null)
				{
					paletteColor.GetComponent<SetColourByThreshold>().SetFromSource();
				}
			}

			colorEditIconShowing = show;
		}

		public void SetBlockSize()
		{
			// The cast truncates: 0.5 gives 3, and 0.99 gives 4.96, which becomes 4, so only a
			// slider value of exactly 1 reaches 5. The size then indexes blockSizeIconSizes at
			// size minus 1, so entries 0 to 4 are needed.
			Singleton<World>.Instance.modifyTerrain.selectedBlockSize = (int)(blockSizeSlider.value * 4 + 1); //slider value 0.0 - 1.0 maps to block sizes 1 - 5

			//set the sprite size
			Instance.blockSizeSprite.SetDimensions((int)Singleton<World>.Instance.modifyTerrain.blockSizeIconSizes[Singleton<World>.Instance.modifyTerrain.selectedBlockSize - 1].x, (int)Singleton<World>.Instance.modifyTerrain.blockSizeIconSizes[Singleton<World>.Instance.modifyTerrain.selectedBlockSize - 1].y);
			// Refreshing this timestamp restarts the five-second window in the small-screen
			// auto-collapse loop of RunScaleTween.
			timeBlockSizeSet = Time.time;
		}

		public void CompetitionBackButtonPressed()
		{
			Competition.Instance.ZoneBackButtonPress();
		}

		/// <summary>
		/// Receives the blocker mode button that was selected. Only add, subtract and paint open
		/// the block-size panel with an X scale of 1; every other mode collapses it to 0.
		/// </summary>
		public void SelectedBlockerMode(UIButtonSelectable button)
		{
			//make sure one blocker mode button is always selected
			foreach (UIButtonSelectable blockerMode in allBlockerModeButtons)
			{
				blockerMode.keepOneSelected = true;
			}

			float blockSizeXScale = 0f;

			if (button == selectableAdd || button == selectableSubtract || button == selectablePaint)
			{
				blockSizeXScale = 1f;
			}

			// Stops the previous coroutine, including one waiting in its auto-collapse loop,
			// before starting the tween for the new mode.
			if (currentScaleTween != null)
			{
				StopCoroutine(currentScaleTween);
			}

			currentScaleTween = StartCoroutine(RunScaleTween(blockSizeXScale));

			// Selecting add advances the tutorial only on step 2 of an active tutorial game; other
			// modes or steps leave it unchanged.
			if (button == selectableAdd && GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.tutorial && GameMaker.Instance.ActiveGame.tutorialStep == 2)
			{
				GameMaker.Instance.ActiveGame.ProgressTutorial();
			}
		}

		/// <summary>
		/// After one frame, scales the block-size panel's X to the given value. On small screens it
		/// then collapses the panel again once it has been idle for five seconds.
		/// </summary>
		private IEnumerator RunScaleTween(float x)
		{
			yield return null;

			// No tween runs when the panel is already at the target X. iTween.Stop cancels any
			// scale still running, and an inactive panel jumps straight to the target scale
			// instead of tweening.
			if (blockSizePanel.transform.localScale.x != x)
			{
				iTween.Stop(blockSizePanel);
				if (blockSizePanel.activeInHierarchy)
				{
					iTween.ScaleTo(blockSizePanel, iTween.Hash("x", x, "time", 0.5f, "easetype", "easeOutCubic"));
				}
				else
				{
					blockSizePanel.transform.localScale = new Vector3(x, 1, 1);
				}
			}

			// Waits out the 0.5 second tween before refreshing the slider.
			yield return new WaitForSeconds(0.5f);

			blockSizeSlider.ForceUpdate(); //Update visually value from on/off to whatever is currently as .value 

			// This runs only after opening on a small screen. The loop recomputes the remaining
			// wait on each pass, so a block-size change at t=3 of a wait begun at t=0 moves the
			// collapse from t=5 to t=8.
			if (PerfManager.Instance.isSmallScreen && x > 0)
			{
				timeBlockSizeSet = Time.time;
				while (Time.time - timeBlockSizeSet < 5)
				{
					yield return new WaitForSeconds(5 - (Time.time - timeBlockSizeSet));
				}
				if (blockSizePanel.activeInHierarchy)
				{
					iTween.ScaleTo(blockSizePanel, iTween.Hash("x", 0, "time", 0.5f, "easetype", "easeOutCubic"));
				}
				else
				{
					blockSizePanel.transform.localScale = new Vector3(0, 1, 1);
				}
			}
		}

		public void ShowConnectionSettings()
		{
			//used by the competitions no connection panel
			if (!UserSettings.Instance.settingsSettings.activeInHierarchy)
			{
				UserSettings.Instance.OnShowProfileMasterPanelClicked(false);
				UserSettings.Instance.buttonSettings.OnClick();
			}
		}

		public void WatchCompetitionVideoButtonPressed()
		{
			// Needs a competition, its details and a non-empty video URL. The video is marked as
			// seen before the popup opens.
			if (Competition.Instance != null && Competition.Instance.currentCompetitionDetails != null && !string.IsNullOrEmpty(Competition.Instance.currentCompetitionDetails.videoUrl))
			{
				Competition.MarkCompetitionVideoAsSeen();
				PopupGenerator.ShowViewPopup(nameof(UnityVideoPlayPopup), Competition.Instance.currentCompetitionDetails.videoUrl);
			}
		}

		public void CloseTokenRewardPanel()
		{
			tokenAwardPanel.SetActive(false);
		}

		public void SwitchVoxelPanel(bool game)
		{
			voxelPanelManager.SwitchVoxelPanel(game);
		}

		#region Competition.Terms
		public void RefreshCompetitionTermsLabelColliderSize()
		{
			StartCoroutine(DoRefresh());
		}

		/// <summary>
		/// Waits one frame before reading the label's width and height. It then fits the
		/// BoxCollider to them and offsets the centre by half the size to the right and down, so a
		/// 200 by 40 label gets its centre at (100, -20, 0).
		/// </summary>
		IEnumerator DoRefresh()
		{
			yield return null;

			BoxCollider coll = Instance.competitionTermsLabel.GetComponent<BoxCollider>();
			coll.size = new Vector3(Instance.competitionTermsLabel.width, Instance.competitionTermsLabel.height, 0);
			coll.center = new Vector3(0.5f * coll.size.x, -0.5f * coll.size.y, 0f);
		}

		[UsedImplicitly]
		public void OpenCompetitionUrl()
		{
			// Only a null termsUrl is skipped; an empty string is still passed to
			// Application.OpenURL.
			if (Competition.Instance.currentCompetitionDetails.termsUrl != null)
			{
				Application.OpenURL(Competition.Instance.currentCompetitionDetails.termsUrl);
			}
		}
		#endregion
	}
}
