/*
 * Runs the maze game mode, both while a maze is built in the voxel editor and while it is played.
 * Design items (start and end points, material blocks, jump pickups, zombies and paired portals)
 * live in the design's gameData.items, and UpdateMazeData rebuilds their scene objects and painted
 * voxels from that list after loading, placing or resizing. In play mode, loading starts a camera
 * pan and title, then a countdown whose end, CountdownEnded, starts the timer that Update advances
 * while it records the avatar's path and replays a stored ghost run. ReachedMazeEnd hands the
 * rounded time to CompleteActiveGame, which updates best scores, reports the time and saves a new
 * ghost, while EndPlaying and LeftEditor undo the play state.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using DataModel;
using UnityEngine;
using Battlehub.RTCommon;
using CyneRa.Helper;

namespace CyneRa.Legacy
{
	public class MazeMaker : MakerGame
	{
		/// <summary>
		/// Seconds the play-mode camera takes to move from the end marker to the start marker,
		/// after a one-second delay.
		/// </summary>
		public float panTime = 1.5f;
		/// <summary>
		/// Subtracted from a marker's position to place the pan camera. The camera sits at that
		/// point and looks back at the marker, so this sets the viewing angle for both ends of the
		/// pan.
		/// </summary>
		public Vector3 _panOffset = new Vector3(-9.9f,6.1f,-10.2f);

		/// <summary>
		/// Indexed by a portal pair's itemValue modulo the array length, so both ends of a pair get
		/// the same colour and colours repeat once the pair numbers pass the array size.
		/// </summary>
		public Color[] portalColours;
		public GameObject gridItemPrefab;
		public Material platformMaterial;
		public Color[] gridColours = new Color[2];
		/// <summary>
		/// UpdateMazeData indexes this directly: 0 for the start marker, 1 for the end marker, 7
		/// for portals, and the item type's integer value for zombies and jump pickups. The array
		/// must therefore be long enough for each of those values.
		/// </summary>
		public GameObject[] itemPrefabs;
		public Transform itemButtonParent;
		/// <summary>
		/// Filled in Awake from the children of itemButtonParent that carry a UIButtonSelectable.
		/// Every list below that loops over item buttons uses this list.
		/// </summary>
		private List<UIButtonSelectable> _itemButtons;
		public GameObject itemSelectedShields;
		public GameObject boxAddShield;
		public GameObject jumpButton;
		public UITexture jumpIconTexture;
		public GameObject jumpCountCircle;
		public UILabel jumpCountLabel;
		public GameObject jumpCountInfinite;
		public GameObject jumpSpacePrompt;
		/// <summary>
		/// Cleared on each design creation or load. While it stays false, UpdateJumps shows the
		/// space-bar prompt whenever the avatar holds jumps.
		/// </summary>
		public bool usedJumpThisMaze;


        public Transform tutorialCameraPanStart;
		public Transform bridgeViewTransform;
		public GameObject titlePanel;
		public UILabel titleNameLabel;
		public UILabel titleAuthorLabel;
		public TweenAlpha titleTween;
		public TweenAlpha authorTween;

		public GameObject[] tutorialPanels;
		public GameObject ghostCubes;
		public GameObject endGameTutorialUiPanel;
		public GameObject tutorialPanelOverlays;

		public Color startPositionColour;
		public Color endPositionColour;
		/// <summary>
		/// Scene objects for portals, zombies and jump pickups. Each one also records the voxel
		/// points it covers, and lookups by point use those points. Start and end markers are kept
		/// apart in _startMarker and _endMarker.
		/// </summary>
		private List<ItemObject> _itemObjects = new List<ItemObject>();
		public GameObject startMarkerPrefab;
		public GameObject endMarkerPrefab;
		private GameObject _startMarker;
		private GameObject _endMarker;
		public GameObject endGameUiPanel;
		public UILabel endGameHeaderLabel;
		public UILabel endGameTimerLabel;
		public UILabel endGamePreviousLabel;
		public GameObject confettiParticle;
		public GameObject keepMakingButton;
		/// <summary>
		/// Best time in milliseconds across test runs of a design in the editor. -1 means no run
		/// has finished since the design was created or loaded.
		/// </summary>
		public int bestTimeThisCreation = -1;

		private UIButtonSelectable _previousModeButton;

		public GameObject TouchControls;
		public GameObject TouchJoystick;
		public GameObject TouchJoystickShield;
		public GameObject needStartHint;
		public GameObject needEndHint;
		public GameObject needTestHint;
		public GameObject needTestShield;
		public GameObject testShield;
		public GameObject keyboardHint;
		public GameObject resetButton;

		/// <summary>
		/// True between placing a portal's entry and placing its exit. While it is set, the next
		/// portal placed becomes the exit and takes the same itemValue.
		/// </summary>
		public bool placingPortalExit;
		/// <summary>
		/// The itemValue that the next portal pair will share. PlaceItem raises it only once a
		/// pair's exit is placed, and DesignLoaded sets it to one past the highest value already in
		/// the design.
		/// </summary>
		public int portalIdx;
		/// <summary>
		/// Array point of a portal entry still waiting for its exit. CancelPlacingPortal removes
		/// the item at this point.
		/// </summary>
		private PicaVoxel.PicaVoxelPoint _placingPortalEntryPoint;

		
		/// <summary>
		/// While true, Update adds frame time to _timer and drives ghost recording and playback.
		/// The run's time is taken from _timer when the end is reached or the run is abandoned.
		/// </summary>
		bool _counting;
		float _timer;
		bool movedHero;

		/// <summary>
		/// World positions of voxels with data value 252, kept for GetDistanceToClosestLavaBlock.
		/// EndPlaying sets this to null and StartPlaying rebuilds it when null.
		/// </summary>
		private List<Vector3> _lavaPoints;
		/// <summary>
		/// World positions of voxels with data value 253, kept for GetDistanceToClosestIceBlock. It
		/// is cleared and rebuilt in the same way as the lava list.
		/// </summary>
		private List<Vector3> _icePoints;

		public MECharacter ghost;
		public Animator ghostAnim;
		public ParticleSystem ghostTrailParticle;
		/// <summary>
		/// Seconds between recorded ghost frames. The countdown in Update runs down from this value
		/// and saves a frame once it drops below zero, so the real gap is this value plus about one
		/// frame.
		/// </summary>
		public float recordDelta = 0.25f;
		public string[] ghostLookUids;

		/// <summary>
		/// Set at countdown end only when racing is enabled and a stored ghost has at least one
		/// frame. It decides whether the ghost object is shown.
		/// </summary>
		bool _racing;
		/// <summary>
		/// Index of the next ghost frame to reach. Update blends between the frame before it and
		/// this frame.
		/// </summary>
		int _ghostFrame;
		private bool _recording;
		private float _recordTimer;
		List<DataModel.DataModelGhostFrame> _recordingGhost = new List<DataModel.DataModelGhostFrame>();
		/// <summary>
		/// Keeps a jump animation from replaying while playback stays between the same two frames.
		/// It is reset each time _ghostFrame advances.
		/// </summary>
		bool _jumpedThisFrame;
		/// <summary>
		/// Set once playback passes the last stored frame. The finish dance then plays only once,
		/// and ReachedMazeEnd uses the flag to choose the defeated animation when the player wins
		/// first.
		/// </summary>
		bool _ghostFinished;

		public GameObject raceEndGamePanel;
		public UILabel raceHeaderLabel;
		public UILabel[] raceUsernameLabels;
		public UILabel[] raceTimesLabels;
		public UILabel raceDeltaLabel;
		public UILabel raceResultLabel;

		/// <summary>
		/// Stored in PlayerPrefs as 1 or 0. Because the default is 1, racing is on for a player who
		/// has never changed the setting. When it is off, LoadGhost loads nothing and no ghost
		/// races.
		/// </summary>
		public static bool RaceMyGhost
		{
			get { return PlayerPrefs.GetInt("RaceMyGhost", 1) == 1; }
			set { PlayerPrefs.SetInt("RaceMyGhost", value ? 1 : 0); }
		}

		public override void Awake()
		{
			// The base class runs its setup first, and only then are the item buttons wired.
			base.Awake();

            _itemButtons = new List<UIButtonSelectable>();
			foreach (Transform child in itemButtonParent)
			{
				var button = child.GetComponent<UIButtonSelectable>();
				if (button != null)
				{
					_itemButtons.Add(button);
					// Each button gets its own EventDelegate that calls SelectedItem by name, with
					// the clicked button stored as the first parameter. One handler can then tell
					// which button was pressed.
					var selectedEventItem = new EventDelegate(this, nameof(SelectedItem));
					selectedEventItem.parameters[0].value = button;
					button.onClick.Add(selectedEventItem);
				}
			}

			// Kept as a field so Update can set animator values every frame without a lookup.
			ghostAnim = ghost.GetComponent<Animator>();
		}
		
		void Update()
		{
			// Update only plays ghosts and records while the run timer is active, and that is only
			// after the countdown, or straight away in the editor and the tutorial.
			if (_counting)
			{
				_timer += Time.deltaTime;
				if (_recording)
				{
					// No ghost is recorded during the tutorial, although the timer still runs.
					if (!tutorial)
					{
						// _recordTimer counts down by frame time. When it goes below zero,
						// SaveGhostFrame stores the avatar's pose and sets it back to recordDelta.
						if (_recordTimer < 0f)
						{
							SaveGhostFrame();
						}
						else
						{
							_recordTimer -= Time.deltaTime;
						}
					}
				}

				// Playback follows stored frame times against _timer, so the ghost keeps pace with
				// the real run whatever the frame rate.
				if (ghostRun != null)
				{
					// Past the last frame the ghost stops moving and plays the finish animation
					// once.
					if (_ghostFrame > ghostRun.ghostFrames.Count - 1)
					{
						if (!_ghostFinished)
						{
							_ghostFinished = true;
							ghostAnim.Play("chickenDance");
						}
					}
					else
					{
						// Moves on at most one frame per Update. If several stored frames were
						// passed in one tick, playback catches up over the next ticks.
						if (_timer > ghostRun.ghostFrames[_ghostFrame].time)
						{
							_jumpedThisFrame = false;
							_ghostFrame++;
						}

						// _ghostFrame must be at least 1 so a previous frame exists. Before the
						// first frame time has passed, the ghost stays where it was.
						if (_ghostFrame < ghostRun.ghostFrames.Count && _ghostFrame > 0)
						{
							DataModelGhostFrame lastFrame = ghostRun.ghostFrames[_ghostFrame - 1];
							float deltaTime = ghostRun.ghostFrames[_ghostFrame].time - lastFrame.time;
							float currentDeltaTime = _timer - lastFrame.time;
							// Fraction of the way from the previous frame to the next. For
							// example, frames at 0.25 s and 0.50 s with _timer at 0.40 s give
							// (0.40 - 0.25) / 0.25 = 0.6. InverseLerp clamps the result to the
							// range 0 to 1.
							float lerp = Mathf.InverseLerp(0, deltaTime, currentDeltaTime);
							
							ghost.transform.position = Vector3.Lerp(SerializableVector3ToVector3(lastFrame.points),SerializableVector3ToVector3(ghostRun.ghostFrames[_ghostFrame].points),lerp);
							ghost.transform.rotation = Quaternion.Lerp(Quaternion.Euler(SerializableVector3ToVector3(lastFrame.directions)), Quaternion.Euler(SerializableVector3ToVector3(ghostRun.ghostFrames[_ghostFrame].directions)), lerp);

							Vector3 deltaPosition = SerializableVector3ToVector3(ghostRun.ghostFrames[_ghostFrame].points) - SerializableVector3ToVector3(lastFrame.points);
							
							// The falling flag needs a step of at least 8 units in +z between two
							// stored frames and no hit within 1 unit in the +z direction on layer
							// 11, the only layer in the mask 1 << 11.
							ghostAnim.SetBool("falling", (deltaPosition.z >= 8f) && !Physics.Raycast(ghost.transform.position , new Vector3(0f,0f,2f),1f,1<< 11));
							// A step longer than 0.02 units counts as moving, and the step length
							// also drives the velocity value.
							ghostAnim.SetBool("move",(deltaPosition.magnitude > 0.02f));
							ghostAnim.SetFloat("vely",deltaPosition.magnitude);

							// The jump flag stored on the earlier frame of the pair starts the
							// jump animation, once per frame pair.
							if (lastFrame.jump && !_jumpedThisFrame)
							{
								ghost.GetComponent<Animator>().Play("jump");
								_jumpedThisFrame = true;
							}
						}
					}
				}
			}

			// In the tutorial, the keyboard hint appears once three seconds pass with the controls
			// free and the hero not yet moved. MovedHero hides it again.
			if (tutorial && !cameraLocked && !controlsLocked && !movedHero && _timer > 3f && !keyboardHint.activeSelf)
			{
				keyboardHint.SetActive(true);
			}
		}
		/// <summary>
		/// Copies the three components into a UnityEngine.Vector3. Ghost playback uses it to read
		/// stored points and Euler angles.
		/// </summary>
		public Vector3 SerializableVector3ToVector3(DataModel.SerializableVector3 sv3)
		{
			return new Vector3(sv3.x, sv3.y, sv3.z);
		}
		/// <summary>
		/// Converts a Vector3 into the serializable form that ghost frames store.
		/// </summary>
		public DataModel.SerializableVector3 Vector3ToSerializabelVector3(Vector3 v3)
		{
			return new DataModel.SerializableVector3(v3.x, v3.y, v3.z);
		}

		/// <summary>
		/// Records the avatar's current position, its rotation as Euler angles and the run time,
		/// then restarts the recording countdown. Update calls it with jump false. Any other caller
		/// can pass true to mark a jump on this frame.
		/// </summary>
		public void SaveGhostFrame(bool jump = false)
		{
			DataModelGhostFrame frame = new DataModelGhostFrame()
			{
				points = Vector3ToSerializabelVector3(mazeAvatar.transform.position),
				directions = Vector3ToSerializabelVector3(mazeAvatar.transform.rotation.eulerAngles),
				time = _timer,
				jump = jump
			};
			
			_recordingGhost.Add(frame);
			// Restarting the countdown here means a frame saved early, for example at the finish,
			// still leaves a full recordDelta gap before the next one.
			_recordTimer = recordDelta;
		}

        public override void StartTutorial()
		{
			base.StartTutorial();

			// Resets the hint state and timer so the keyboard hint in Update counts three seconds
			// from the tutorial start.
			movedHero = false;
			_timer = 0;
			tutorialPanelOverlays.SetActive(true);

			// Parks the avatar at z = -10 until a start point places it.
			avatar.transform.position = new Vector3(0f, 0f, -10f);
			// Selects the paint tool and deselects every other tool button, so the tutorial always
			// begins with painting.
			ReferenceManagerStart.Instance.selectablePaint.OnClick();
			ReferenceManagerStart.Instance.selectableCamera.ChangeSelection(false);
			ReferenceManagerStart.Instance.selectableAdd.ChangeSelection(false);
			ReferenceManagerStart.Instance.selectableSubtract.ChangeSelection(false);
			ReferenceManagerStart.Instance.selectableBoxAdd.ChangeSelection(false);
			ReferenceManagerStart.Instance.selectableBoxSubtract.ChangeSelection(false);
			ReferenceManagerStart.Instance.selectableBoxPaint.ChangeSelection(false);
			ReferenceManagerStart.Instance.selectableFillPaint.ChangeSelection(false);
			ReferenceManagerStart.Instance.selectableFace.ChangeSelection(false);
		}

		/// <summary>
		/// Prepares a newly created design for maze editing. It hides the full platform, shows the
		/// simple one, resets the finish and best-time state, and marks the maze as needing a test.
		/// </summary>
		public override void DesignCreated(EnuDesignType designType)
		{
			ReferenceManagerEditor.Instance.platformRoot.SetActive(false);
			ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(true);
			hasPressedFinish = false;

			bestTimeThisCreation = -1;

			// Puts the block size slider at its lowest value and applies it before the voxel panel
			// is shown.
			ReferenceManagerStart.Instance.blockSizeSlider.Set(0f, true);
			ReferenceManagerStart.Instance.SetBlockSize();
			ReferenceManagerStart.Instance.SwitchVoxelPanel(true);

			SetWinnable(false);

			usedJumpThisMaze = false;

			// Tags the design as a maze in progress for the current user and language. The tag is
			// added only if TagExists finds no match, so creating again does not add a duplicate
			// tag.
			DataModelTag gameInProgressTag = new DataModelTag();
			gameInProgressTag.text = "_maze_in_progress";
			gameInProgressTag.userID = SocialManager.Instance.m_nUserID;
			gameInProgressTag.languageCode = SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;

			DesignInfo previewDesign = ShapeManager.Instance.GetDesign();

			if (!DesignActionHelper.TagExists(previewDesign.tagDatas, gameInProgressTag))
			{
				previewDesign.tagDatas.Add(gameInProgressTag);
			}

			// A new design has no portals, so pair numbering starts at 0.
			portalIdx = 0;
		}

		public override void EnterGame()
		{
			// Registers this maze mode as the active game and sets the challenge type used for
			// scoring.
			GameMaker.Instance.ActiveGame = this;
			challengeType = Challenge.ChallengeType.maze;
		}

		/// <summary>
		/// Rebuilds the maze from the loaded design. In play mode it starts the title and camera
		/// pan; in edit mode it restores the editor tools and the needs-test state.
		/// </summary>
		public override void DesignLoaded(EnuDesignType designType)
		{
			ReferenceManagerEditor.Instance.platformRoot.SetActive(false);
			avatar.SetActive(false);
			avatar.GetComponent<MazeAvatar>().isLoading = false;
			
			DesignInfo designInfo = ShapeManager.Instance.GetDesign();

			// The design's items must be applied to the voxel frame before the caches are built,
			// because UpdateMazeData may repaint voxels the caches scan.
			UpdateMazeData(designInfo.gameData.items, Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame());
			CacheLavaLocations();
			CacheIceLocations();
			
			bestTimeThisCreation = -1;

			// A design opened to play starts the pan, which later leads to the countdown, and
			// resets the per-session run and rating counters.
			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.playGame)
			{
				if (!tutorial)
				{
					MasterAudio.PlaySoundAndForget("SlideIn");
				}
				StartCameraPan();
				runsThisPlay = 0;
				sawRatingThisPlay = false;
			}
			else
			{
				hasPressedFinish = false;
				ReferenceManagerStart.Instance.blockSizeSlider.Set(0f, true);
				ReferenceManagerStart.Instance.SetBlockSize();
				ReferenceManagerStart.Instance.SwitchVoxelPanel(true);
				ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(true);
				SetWinnable(false);
			}

			usedJumpThisMaze = false;
			
			// Brings the terrain's undo items in line with the world after the item voxels have
			// been repainted.
			Singleton<World>.Instance.modifyTerrain.SyncUndoItemsToWorld();

			// Continues pair numbering after the highest portal value in the design. For example,
			// portals with values 0, 0, 1 and 1 make the next pair 2. Without portals, the current
			// portalIdx is kept.
			if (designInfo.gameData.items.Exists(x => x.itemType == ItemType.PortalBlock))
			{
				int maxPortal = designInfo.gameData.items.Where(x => x.itemType == ItemType.PortalBlock).Max(x => x.itemValue);
				portalIdx = maxPortal + 1;
			}
		}

		/// <summary>
		/// Any edit marks the maze as untested again, showing the test shield.
		/// </summary>
		public override void DesignModified()
		{
			SetWinnable(false);
		}


		/// <summary>
		/// True when one of the six block-material buttons is selected: ice, lava, grass, brick,
		/// stone or wood.
		/// </summary>
		public override bool MaterialSelected()
		{
			return ReferenceManagerStart.Instance.addIceBlockButton.isSelected ||
			       ReferenceManagerStart.Instance.addLavaBlockButton.isSelected ||
			       ReferenceManagerStart.Instance.addGrassBlockButton.isSelected ||
			       ReferenceManagerStart.Instance.addBrickBlockButton.isSelected ||
			       ReferenceManagerStart.Instance.addStoneBlockButton.isSelected ||
				   ReferenceManagerStart.Instance.addWoodBlockButton.isSelected;
		}

		/// <summary>
		/// Puts every item button back to its plain sprite and unselected colour, and hides both
		/// tool shields.
		/// </summary>
		public override void DeselectItems()
		{
			foreach (UIButtonSelectable button in _itemButtons)
			{
				button.transform.GetChild(0).GetComponent<UISprite>().spriteName = "LargerCircle1";

				button.ChangeSelection(false);
				button.UpdateColor(true, true);
			}

			itemSelectedShields.SetActive(false);
			boxAddShield.SetActive(false);
		}

		/// <summary>
		/// Scans every voxel of the current frame, z then y then x, and keeps the world position of
		/// each active voxel with data 252. Its cost grows with the frame's X by Y by Z size.
		/// </summary>
		void CacheLavaLocations()
		{
			_lavaPoints = new List<Vector3>();
			for (int z = 0; z < Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().ZSize; z++)
			{
				for (int y = 0; y < Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().YSize; y++)
				{
					for (int x = 0; x < Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().XSize; x++)
					{
						PicaVoxel.PicaVoxelPoint coords = new PicaVoxel.PicaVoxelPoint(x, y, z);

						var voxelAtCoords = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelAtArrayPosition(coords);

						if (voxelAtCoords != null && voxelAtCoords.Value.Active)
						{
							if (voxelAtCoords.Value.data == 252)
							{
								_lavaPoints.Add(Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(coords));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Same scan as CacheLavaLocations, but it keeps active voxels with data 253.
		/// </summary>
		void CacheIceLocations()
		{
			_icePoints = new List<Vector3>();
			for (int z = 0; z < Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().ZSize; z++)
			{
				for (int y = 0; y < Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().YSize; y++)
				{
					for (int x = 0; x < Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().XSize; x++)
					{
						PicaVoxel.PicaVoxelPoint coords = new PicaVoxel.PicaVoxelPoint(x, y, z);

						var voxelAtCoords = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelAtArrayPosition(coords);

						if (voxelAtCoords != null && voxelAtCoords.Value.Active)
						{
							if (voxelAtCoords.Value.data == 253)
							{
								_icePoints.Add(Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(coords));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the shortest straight-line distance from the maze avatar to any cached lava
		/// voxel, or -1 when the cache is empty. It checks each point in turn, so its cost is one
		/// distance per cached voxel.
		/// </summary>
		public override float GetDistanceToClosestLavaBlock()
		{
			if (_lavaPoints.Count == 0)
			{
				return -1f;
			}

			float minDistSq = float.PositiveInfinity;

			for (int i = 0; i < _lavaPoints.Count; i++)
			{
				float distSq = Vector3.Distance(mazeAvatar.transform.position, _lavaPoints[i]);
				if (distSq < minDistSq)
				{
					minDistSq = distSq;
				}
			}

			return minDistSq;
		}


		/// <summary>
		/// Returns the shortest straight-line distance from the maze avatar to any cached ice
		/// voxel, or -1 when there are none, using the same linear search as the lava version.
		/// </summary>
		public override float GetDistanceToClosestIceBlock()
		{
			if (_icePoints.Count == 0)
			{
				return -1f;
			}

			float minDistSq = float.PositiveInfinity;

			for (int pointIndex = 0; pointIndex < _icePoints.Count; pointIndex++)
			{
				float distSq = Vector3.Distance(mazeAvatar.transform.position, _icePoints[pointIndex]);
				if (distSq < minDistSq)
				{
					minDistSq = distSq;
				}
			}

			return minDistSq;
		}


		/// <summary>
		/// Refreshes the jump button from the avatar's jump count, where -1 means unlimited jumps,
		/// a positive number is a count and 0 hides the button.
		/// </summary>
		public void UpdateJumps()
		{
			int jumps = mazeAvatar.jumps;
			if (jumps > 0 || jumps == -1)
			{
				// Unlimited jumps use the rainbow icon; a limited count uses the yellow one. The
				// icon is loaded by name from Resources.
				string jumpIconName = jumps == -1 ? "Rainbow Spring_84px" : "Yellow Spring_84px";
				jumpIconTexture.mainTexture = Resources.Load("GameMaker/MazeMaker/" + jumpIconName) as Texture2D;
				// The button pops in from zero scale only when it was hidden. Later updates only
				// bounce the count circle.
				if (!jumpButton.activeSelf)
				{
					jumpButton.transform.localScale = Vector3.zero;
					jumpButton.SetActive(true);
					iTween.ScaleTo(jumpButton, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBounce"));
				}
				// The infinity mark and the number label are exclusive: -1 shows the mark, and a
				// positive count shows the number.
				jumpCountInfinite.SetActive(jumps == -1);
				jumpCountLabel.gameObject.SetActive(jumps > 0);
				jumpCountCircle.transform.localScale = Vector3.one * 0.85f;
				jumpCountLabel.text = jumps.ToString();
				iTween.ScaleTo(jumpCountCircle, iTween.Hash("scale", Vector3.one, "time", 0.35f, "easetype", "easeOutBounce"));
				if (!usedJumpThisMaze)
				{
					jumpSpacePrompt.SetActive(true);
				}
			}
			else if (jumps == 0 && jumpButton.activeSelf)
			{
				jumpButton.SetActive(false);
			}
		}

		/// <summary>
		/// Called from each item button's click delegate with that button. It marks only the
		/// clicked button as selected, clears the palette selection, and switches to the plain add
		/// tool where the current tool would not suit.
		/// </summary>
		public void SelectedItem(UIButtonSelectable selected)
		{
			foreach (UIButtonSelectable button in _itemButtons)
			{
				// The selected button shows a dashed circle and all others the plain circle.
				button.transform.GetChild(0).GetComponent<UISprite>().spriteName = (button == selected ? "dashed_circle" : "LargerCircle1");
				
					button.ChangeSelection(selected == button);
					button.UpdateColor(true, true);
			}

			ReferenceManagerStart.Instance.DeselectPaletteButtons();
			// The two shields are shown only when the picked button is not one of the six
			// block-material buttons, so materials can still use box add and the panels the
			// shields cover.
			itemSelectedShields.SetActive(selected != ReferenceManagerStart.Instance.addLavaBlockButton && selected != ReferenceManagerStart.Instance.addIceBlockButton && selected != ReferenceManagerStart.Instance.addGrassBlockButton && selected != ReferenceManagerStart.Instance.addBrickBlockButton && selected != ReferenceManagerStart.Instance.addStoneBlockButton && selected != ReferenceManagerStart.Instance.addWoodBlockButton);
			boxAddShield.SetActive(selected != ReferenceManagerStart.Instance.addLavaBlockButton && selected != ReferenceManagerStart.Instance.addIceBlockButton && selected != ReferenceManagerStart.Instance.addGrassBlockButton && selected != ReferenceManagerStart.Instance.addBrickBlockButton && selected != ReferenceManagerStart.Instance.addStoneBlockButton && selected != ReferenceManagerStart.Instance.addWoodBlockButton);
			// The add tool is forced when a paint, face, camera, start-point or end-point tool is
			// active, or when box add is active with a non-material item. Every other tool is then
			// deselected.
			if (ReferenceManagerStart.Instance.selectableBoxPaint.isSelected || 
			     ReferenceManagerStart.Instance.selectableFillPaint.isSelected ||
				ReferenceManagerStart.Instance.selectablePaint.isSelected ||
				ReferenceManagerStart.Instance.selectableFace.isSelected ||
				ReferenceManagerStart.Instance.selectableCamera.isSelected ||
				ReferenceManagerStart.Instance.addStartPointButton.isSelected || 
				ReferenceManagerStart.Instance.addEndPointButton.isSelected ||
				(selected != ReferenceManagerStart.Instance.addLavaBlockButton && selected != ReferenceManagerStart.Instance.addIceBlockButton && selected != ReferenceManagerStart.Instance.addGrassBlockButton && selected != ReferenceManagerStart.Instance.addBrickBlockButton && selected != ReferenceManagerStart.Instance.addStoneBlockButton && selected != ReferenceManagerStart.Instance.addWoodBlockButton && ReferenceManagerStart.Instance.selectableBoxAdd.isSelected))
			{
				ReferenceManagerStart.Instance.selectableAdd.OnClick();
				ReferenceManagerStart.Instance.selectableCamera.ChangeSelection(false);
				ReferenceManagerStart.Instance.selectableSubtract.ChangeSelection(false);
				ReferenceManagerStart.Instance.selectablePaint.ChangeSelection(false);
				ReferenceManagerStart.Instance.selectableBoxAdd.ChangeSelection(false);
				ReferenceManagerStart.Instance.selectableBoxSubtract.ChangeSelection(false);
				ReferenceManagerStart.Instance.selectableBoxPaint.ChangeSelection(false);
				ReferenceManagerStart.Instance.selectableFillPaint.ChangeSelection(false);
				ReferenceManagerStart.Instance.selectableFace.ChangeSelection(false);
			}
		}

		/// <summary>
		/// Called when the hero is moved. In the tutorial it records the move and hides the
		/// keyboard hint for good.
		/// </summary>
		public void MovedHero()
		{
			if (tutorial)
			{
				movedHero = true;
				keyboardHint.SetActive(false);
			}
		}

		/// <summary>
		/// Locks the controls and, outside the tutorial, shows the selected game's title and
		/// author. It then pans the camera from the end marker to the start marker, or skips
		/// straight to PanComplete when a marker is missing.
		/// </summary>
		void StartCameraPan()
		{
			controlsLocked = true;
			if (!tutorial)
			{
				var gameTitle = GameBrowser.Instance.GetSelectedGame().title;

				// Arabic titles are passed through ArabicFixer.Fix so they render in the right
				// order in the label.
				if (ArabicSupport.ArabicFixer.HasArabicCharacters(gameTitle))
				{
					gameTitle = ArabicSupport.ArabicFixer.Fix(gameTitle, true);
				}
				titleNameLabel.text = gameTitle;

				// The author name and the localized text swap order for Arabic, so the line reads
				// right to left.
				if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
				{
					titleAuthorLabel.text = GameBrowser.Instance.GetSelectedGame().authorName + " " +
					                        SmartLocalization.LanguageManager.Instance.GetTextValue("DetailsPanel1");
				}
				else
				{
					titleAuthorLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue("DetailsPanel1") + " " +
					                        GameBrowser.Instance.GetSelectedGame().authorName;
				}

				titlePanel.SetActive(true);
				titleTween.ResetToBeginning();
				titleTween.PlayForward();
				authorTween.ResetToBeginning();
				authorTween.PlayForward();
			}

			if (_endMarker != null && _startMarker != null)
			{
				MasterAudio.PlaySoundAndForget("MazeReveal", 1f, null, 0.5f);
				CameraFader.Instance.FadeBackIn(0.5f);
				// The camera starts offset from the end marker and looking at it. iTween then
				// moves it to the same offset from the start marker and calls PanComplete on this
				// object when done.
				ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = _endMarker.transform.position - _panOffset;
				ReferenceManagerSplash.Instance.editorShapesCamera.transform.LookAt(_endMarker.transform.position, Vector3.back);
				Vector3 startPosition = _startMarker.transform.position - _panOffset;
				// The back button stays hidden during the pan, and PanComplete shows it again.
				LoginManager.Instance.backButton.SetActive(false);
				iTween.MoveTo(ReferenceManagerSplash.Instance.editorShapesCamera.gameObject, iTween.Hash("position",startPosition, "time", panTime,"delay",1f, "easetype", "easeInOutQuad", "oncomplete", nameof(PanComplete), "oncompletetarget", gameObject));
			}
			else
			{
				PanComplete();
			}
		}

		/// <summary>
		/// Ends the pan by unlocking the controls and entering the Playing state. The tutorial
		/// starts timing at once; otherwise a countdown begins.
		/// </summary>
		void PanComplete()
		{
			LoginManager.Instance.backButton.SetActive(true);
			titlePanel.SetActive(false);
			controlsLocked = false;
			GameMaker.Instance.SetState(GameState.Playing);

			if (tutorial)
			{
				_timer = 0f;
				_counting = true;
			}
			else
			{
				resetButton.SetActive(false);
				// Marks the countdown as running, plays its sound and, after 0.5 s, creates the
				// countdown object, which in turn calls CountdownEnded 3 s later.
				isCountdownActive = true;
				MasterAudio.PlaySound("CountdownFull");
				Invoke(nameof(CreateCountdown), 0.5f);
			}
		}

		/// <summary>
		/// Starts a timed run from zero. It begins recording, clears the avatar's velocity and
		/// shows the ghost if one is loaded and racing is on.
		/// </summary>
		public void CountdownEnded()
		{
			_timer = 0f;
			_ghostFrame = 0;
			_counting = true;
			_recording = true;
			mazeAvatar.ResetVelocity();

			// Racing needs the setting on and a loaded ghost with at least one frame. An empty
			// ghost file therefore shows no ghost.
			_racing = RaceMyGhost && ghostRun != null && ghostRun.ghostFrames.Count > 0;

			ghost.gameObject.SetActive(_racing);
			if (_racing)
			{
				ghostAnim.SetBool("in3d", true);
			}
			_ghostFinished = false;
			
			isCountdownActive = false;
			resetButton.SetActive(true);

			// The handle is kept so ResetPlay can stop this coroutine if it destroys the countdown
			// object first.
			killCountdown = StartCoroutine(DeleteCountdownObject());
		}

		private Coroutine killCountdown;

		/// <summary>
		/// Waits for the countdown particle system's start delay plus duration, then destroys the
		/// countdown object if it still exists. The second null check covers the object being
		/// destroyed elsewhere during the wait.
		/// </summary>
		public IEnumerator DeleteCountdownObject()
		{
			if (ReferenceManagerStart.Instance.toonCountdownObject != null)
			{
				ParticleSystem part = ReferenceManagerStart.Instance.toonCountdownObject.GetComponent<ParticleSystem>();

				yield return new WaitForSeconds(part.main.startDelay.Evaluate(0f) + part.main.duration);
				if (ReferenceManagerStart.Instance.toonCountdownObject != null)
				{
					Destroy(ReferenceManagerStart.Instance.toonCountdownObject);
				}

				killCountdown = null;
			}
		}

		/// <summary>
		/// Moves the tutorial one step on each call and shows the panel for the new step.
		/// </summary>
		public override void ProgressTutorial()
		{
			tutorialStep++;
			// Step 1 hides every game trigger, locks the controls behind the test shield, resets
			// the hero's animation and shows the first panel.
			if (tutorialStep == 1)
			{
				foreach (GameTrigger trigger in gameTriggers)
				{
					trigger.gameObject.SetActive(false);
				}

				resetButton.SetActive(false);

				controlsLocked = true;
				testShield.SetActive(true);
				mazeAvatar.ResetAnim();

				tutorialPanels[0].SetActive(true);
			}
			else if (tutorialStep == 2)
			{
				// Step 2 flies and turns the camera to the bridge view. ZoomedToBridge runs when
				// the move ends and shows the next panel.
				tutorialPanels[0].SetActive(false);
				controlsLocked = true;
				iTween.MoveTo(ReferenceManagerSplash.Instance.editorShapesCamera.gameObject,
					iTween.Hash("position", bridgeViewTransform.transform, "time", 2f, "easetype", "easeInOutCubic", "oncomplete",
						"ZoomedToBridge", "oncompletetarget", gameObject));
				iTween.RotateTo(ReferenceManagerSplash.Instance.editorShapesCamera.gameObject,
					iTween.Hash("rotation", bridgeViewTransform.transform, "time", 1.5f, "easetype", "easeInOutCubic"));
			}

			else if (tutorialStep == 3)
			{
				// Step 3 unlocks testing, shows the third panel and locks the camera.
				testShield.SetActive(false);
				tutorialPanels[1].SetActive(false);

				tutorialPanels[2].SetActive(true);
				cameraLocked = true;
			}
			else if (tutorialStep == 4)
			{
				tutorialPanels[3].SetActive(true);
			}
			else if (tutorialStep == 5)
			{
				// Step 5 swaps the third and fourth panels for the fifth.
				tutorialPanels[2].SetActive(false);
				tutorialPanels[3].SetActive(false);
				tutorialPanels[4].SetActive(true);
			}
		}

		/// <summary>
		/// iTween calls this by name when the camera reaches the bridge view. It unlocks the
		/// controls, lets the orbit camera take over from the new position and shows the ghost
		/// cubes.
		/// </summary>
		void ZoomedToBridge()
		{
			controlsLocked = false;
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues(false);
			ghostCubes.SetActive(true);
			// The second panel appears only when the tutorial is still on step 2, because
			// StartEditor also flies the camera here on later steps.
			if (tutorialStep == 2)
			{
				tutorialPanels[1].SetActive(true);
			}
		}

		/// <summary>
		/// Rebuilds maze objects from the current design. It logs an error and does nothing when
		/// there is no design, the design is not a voxel design, it has no items, or no voxel frame
		/// is loaded.
		/// </summary>
		public override void UpdateItems()
		{
			DesignInfo designInfo = ShapeManager.Instance.GetDesign();

			if (designInfo == null)
			{
				Debug.LogError("Attempting to load MazeMaker items on a null design.");
				return;
			}
			else if (designInfo.designType != EnuDesignType.Voxel)
			{
				Debug.LogError("Attempting to load MazeMaker items on a " + designInfo.designType.ToString() + " design: "+designInfo.globalUID);
				return;
			}
			else if (designInfo.gameData == null || designInfo.gameData.items == null)
			{
				Debug.LogError("Attempting to load MazeMaker items with no gamedata");
				return;
			}
			else if (Singleton<World>.Instance.modifyTerrain == null || 
			         Singleton<World>.Instance.modifyTerrain.voxelObject == null || 
			         Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame() == null)
			{
				Debug.LogError("Attempting to load MazeMaker items with no blocker data loaded");
				return;
			}


			UpdateMazeData(designInfo.gameData.items, Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame());
		}

		/// <summary>
		/// Stops the run timer at the goal. It saves a last ghost frame, shows the tutorial end
		/// panel in the tutorial, and otherwise scores the run.
		/// </summary>
		public void ReachedMazeEnd()
		{
			_counting = false;
			if (_recording)
			{
				SaveGhostFrame();
			}

			// The recording flag is read before it is cleared, so CompleteActiveGame still knows
			// whether this run recorded a ghost.
			bool tempIsRecordingGhost = _recording;
			_recording = false;

			jumpButton.SetActive(false);
			if (tutorial)
			{
				resetButton.SetActive(false);
				endGameTutorialUiPanel.SetActive(true);

				return;
			}

			// Rounds the run to whole milliseconds. For example, 12.3456 s becomes 12346.
			int milliseconds = Mathf.RoundToInt(_timer * 1000f);

			CompleteActiveGame(milliseconds, tempIsRecordingGhost);
			
			resetButton.SetActive(false);
			ReferenceManagerStart.Instance.gameBackToEditButton.SetActive(false);

			// The ghost plays its defeated animation only if it had not yet finished its own run.
			if (ghostRun != null && !_ghostFinished)
			{
				ghostAnim.Play("defeated");
			}
		}

		/// <summary>
		/// Writes the recorded frames as the ghost for the active challenge, then empties the
		/// buffer so the next run records from scratch.
		/// </summary>
		void SaveGhost()
		{
			GhostRun run = new GhostRun(_recordingGhost, ChallengeManager.Instance.activeChallenge.id);
			
			run.Save();
			
			_recordingGhost.Clear();
		}

		/// <summary>
		/// Loads this user's saved ghost for the challenge. ghostRun is cleared first, so any early
		/// return leaves no ghost to race.
		/// </summary>
		public void LoadGhost(Challenge challenge)
		{
			ghostRun = null;
			if (!RaceMyGhost)
			{
				return;
			}
			if (challenge == null)
			{
				return;
			}
			// Ghosts sit in a folder per challenge, in a file named after the challenge id and
			// user id. For example, challenge 42 and user 7 give 42/42_7.grun under PATH_GHOSTS.
			DirectoryInfo folder = new DirectoryInfo(MakerAssets.PATH_GHOSTS + challenge.id.ToString()+"/");
			
			if (!folder.Exists)
			{
				return;
			}
			FileInfo grunFile = new FileInfo(MakerAssets.PATH_GHOSTS + challenge.id.ToString()+ "/"+challenge.id.ToString()+"_"+SocialManager.Instance.m_nUserID.ToString()+".grun");

			if (!grunFile.Exists)
			{
				return;
			}

			FileStream source = grunFile.OpenRead();
			GhostRun importRun = new GhostRun();
			
			// The whole file is read into a buffer sized to its length, then passed to
			// GhostRun.Deserialize.
			byte[] result = new byte[grunFile.Length];
			source.Read(result, 0, result.Length);
			source.Close();
			
			importRun.Deserialize(result);

			ghostRun = importRun;
		}

		public GhostRun ghostRun;

		/// <summary>
		/// Sends a run time to the server. Times of zero or less are dropped, and an incomplete run
		/// marked as a best time is refused with a warning.
		/// </summary>
		void UpdateUserMazeTimeToServer(bool isComplete, bool isBestTime, int timeMilliseconds)
		{
			if (timeMilliseconds <= 0) return;

			if (!isComplete)
			{
				if (isBestTime)
				{
					Debug.LogWarning("Can't have a best time if we didn't complete.");
					return;
				}
			}

			// The time is encoded together with the challenge id as Base64 text before it goes to
			// SocialManager.
			string encryptedText = ChallengeTimeObfuscator.GetEncryptedTimeAsBase64Text(ChallengeManager.Instance.activeChallenge.id, timeMilliseconds);
			SocialManager.Instance.UpdateUserMazeTime(isComplete, ChallengeManager.Instance.activeChallenge.id, encryptedText, isBestTime);
		}

		/// <summary>
		/// Scores a finished run. In play mode it compares the run with the player's best, updates
		/// the local top-five table, sets the end screen's text and colour, and reports the time.
		/// In the editor it only tracks the best time for this design.
		/// </summary>
		public void CompleteActiveGame(int milliseconds, bool didRecordGhost)
		{
			var language = SmartLocalization.LanguageManager.Instance;

			bool needToUploadBestTime = false;

			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.playGame)
			{
				// A bestScore of -1 means the player has no time yet, so any finish counts as a
				// new best. For example, a best of 65000 ms and a run of 61234 ms gives a new best
				// with 65000 as the previous time.
				if (ChallengeManager.Instance.activeChallenge.bestScore == -1 ||
				    milliseconds < ChallengeManager.Instance.activeChallenge.bestScore)
				{
					bool isFirstTimeInGameUI = ChallengeManager.Instance.activeChallenge.bestScore == -1;

					int previousBestTime = 0;
					if (!isFirstTimeInGameUI)
					{
						previousBestTime = ChallengeManager.Instance.activeChallenge.bestScore;
					}

					ChallengeManager.Instance.activeChallenge.bestScore = milliseconds;

					UpdateUserMazeTimeToServer(true, true, milliseconds);

					// A new ghost is saved only for a new best that was recorded, and only after
					// the end panel is shown.
					if (didRecordGhost)
					{
						needToUploadBestTime = true;
					}
					
					bool insertedSelf = false;

					// If the player already has a row in the top-five table, that row takes the
					// new time.
					for (int i = 0; i < ChallengeManager.Instance.activeChallenge.bestScores.Length; i++)
					{
						BestScore b = ChallengeManager.Instance.activeChallenge.bestScores[i];
						if (b != null && b.username == SocialManager.Instance.m_sUsername)
						{
							b.score = milliseconds;
							insertedSelf = true;
							break;
						}
					}
					
					// this score wasn't already part of the best score array... but we know it's a new best score! could it be in the top 5? that's what we need to update this array with!
					if (!insertedSelf && ChallengeManager.Instance.activeChallenge.GetTimeRanking(milliseconds) < 6)
					{
						// With no row of their own and a ranking below 6, the player's entry
						// replaces slot 4, the last row. The sort below then moves it into place.
						ChallengeManager.Instance.activeChallenge.bestScores[4] = new BestScore(SocialManager.Instance.m_sUsername, milliseconds);
						insertedSelf = true;
					}

					if (insertedSelf)
					{
						// Sorts by time ascending, with empty slots treated as the largest value
						// so they end up last.
						ChallengeManager.Instance.activeChallenge.bestScores = ChallengeManager.Instance.activeChallenge.bestScores.OrderBy(x => x != null? x.score : float.MaxValue).ToArray();
					}

					int myRank = ChallengeManager.Instance.activeChallenge.GetUserRank(SocialManager.Instance.m_sUsername);
					// Rank 0 is first place. It shows confetti and the world record texts, and
					// rank -1 means the player is not in the table.
					confettiParticle.SetActive(myRank == 0);
					if (myRank != -1)
					{
						if (myRank == 0)
						{
							endGameHeaderLabel.text = language.GetTextValue("MazeManiaEndWorldRecord");
							endGamePreviousLabel.text = language.GetTextValue("MazeManiaEndSubWorldRecord");
							endGameHeaderLabel.color = new Color(0.99215686f, 0.74509805f, 0.21960784f);
							MasterAudio.PlaySoundAndForget(mazeAvatar.GetComponent<Hero>().voiceName + "FinishBest", 1f, null, 0.8f);
							// The world-record task counts only on a maze the player did not
							// write.
							if (ChallengeManager.Instance.activeChallenge.authorId != SocialManager.Instance.m_nUserID)
							{
                                TODOList.Instance.DidTask(TODOList.Objective.MazeWorldRecord);
							}
						}
						else
						{
							// Builds the place text from the rank plus one, with the suffixes ND
							// and RD for 2 and 3 and TH for the rest. For example, rank 1 gives
							// 2ND and rank 3 gives 4TH. Rank 0 never reaches here.
							endGameHeaderLabel.text = language.GetTextValue("MazeManiaEndPlaced").Replace("<arg>", (myRank + 1) + ((myRank + 1) == 2 ? "ND" : (myRank + 1) == 3 ? "RD" : "TH"));
							endGamePreviousLabel.text = language.GetTextValue("MazeManiaEndSubPlaced");
							endGameHeaderLabel.color = new Color(0.9490196f, 0.48235294f, 0.49019608f);
							MasterAudio.PlaySoundAndForget(mazeAvatar.GetComponent<Hero>().voiceName + "FinishBest", 1f, null, 0.8f);
							if (ChallengeManager.Instance.activeChallenge.authorId != SocialManager.Instance.m_nUserID)
							{
                                TODOList.Instance.DidTask(TODOList.Objective.MazeTop5);
							}
						}
					}
					else
					{
						endGameHeaderLabel.text = language.GetTextValue("MazeManiaEndPersonalBest");
						endGameHeaderLabel.color = new Color(0.50980395f, 0.7372549f, 0);
						// A first-ever finish has no earlier best to show.
						if (isFirstTimeInGameUI)
						{
							endGamePreviousLabel.text = "";
						}
						else if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
						{
							endGamePreviousLabel.text = GameBrowser.Instance.FormatMilliseconds(previousBestTime) + " " + language.GetTextValue("MazeManiaEndSubPreviousBest");
						}
						else
						{
							endGamePreviousLabel.text = language.GetTextValue("MazeManiaEndSubPreviousBest") + " " + GameBrowser.Instance.FormatMilliseconds(previousBestTime);
						}
						MasterAudio.PlaySoundAndForget(mazeAvatar.GetComponent<Hero>().voiceName + "FinishBest", 1f, null, 0.8f);
					}

					// The browser's time section is refreshed only when the browser still shows
					// this challenge.
					if (GameBrowser.Instance.GetSelectedGame().id == ChallengeManager.Instance.activeChallenge.id)
					{
						GameBrowser.Instance.UpdateSelectedTimeSection(ChallengeManager.Instance.activeChallenge);
					}
				}
				else
				{
					// A run that is not a new best shows its time next to the stored best and is
					// reported as complete but not best.
					endGameHeaderLabel.text = language.GetTextValue("MazeManiaEndYourTime");
					if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
					{
						endGamePreviousLabel.text = GameBrowser.Instance.FormatMilliseconds(ChallengeManager.Instance.activeChallenge.bestScore) + " " + language.GetTextValue("MazeManiaEndSubYourBest");
					}
					else
					{
						endGamePreviousLabel.text = language.GetTextValue("MazeManiaEndSubYourBest") + " " + GameBrowser.Instance.FormatMilliseconds(ChallengeManager.Instance.activeChallenge.bestScore);
					}
					endGameHeaderLabel.color = new Color(0, 0.6784314f, 0.65882355f);

					UpdateUserMazeTimeToServer(true,false,milliseconds);

					MasterAudio.PlaySoundAndForget(mazeAvatar.GetComponent<Hero>().voiceName + "Finish", 1f, null, 0.8f);
				}

				// Keep making is only offered when testing a maze of one's own in the editor.
				keepMakingButton.SetActive(false);
			}
			else
			{
				// In the editor, only the best time this design has had since it was created or
				// loaded is kept.
				if (bestTimeThisCreation == -1 || milliseconds < bestTimeThisCreation)
				{
					bestTimeThisCreation = milliseconds;
				}

				endGameHeaderLabel.text = language.GetTextValue("MazeManiaEndYourTime");
				if (bestTimeThisCreation != -1)
				{
					if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
					{
						endGamePreviousLabel.text = GameBrowser.Instance.FormatMilliseconds(bestTimeThisCreation) + " " + language.GetTextValue("MazeManiaEndSubYourBest");
					}
					else
					{
						endGamePreviousLabel.text = language.GetTextValue("MazeManiaEndSubYourBest") + " " + GameBrowser.Instance.FormatMilliseconds(bestTimeThisCreation);
					}
				}
				else
				{
					endGamePreviousLabel.text = "";
				}
				
				endGameHeaderLabel.color = new Color(0, 0.6784314f, 0.65882355f);
				keepMakingButton.SetActive(true);
				
				MasterAudio.PlaySoundAndForget(mazeAvatar.GetComponent<Hero>().voiceName + "FinishNormal");
			}

			endGameTimerLabel.text = GameBrowser.Instance.FormatMilliseconds(milliseconds);

			endGameUiPanel.SetActive(true);

			// SaveGhost writes the recorded frames, and LoadGhost reads them back, so the next
			// race is against this new best.
			if (needToUploadBestTime)
			{
				SaveGhost();
				LoadGhost(ChallengeManager.Instance.activeChallenge);
			}

			MasterAudio.PlaySoundAndForget("MazeFinishFanfare",1f,null,0.88f);
		}



		/// <summary>
		/// Restarts a run from the start point. An unfinished timed run in play mode is first
		/// reported to the server as incomplete.
		/// </summary>
		public void RestartMaze()
		{
			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.playGame && _counting && ChallengeManager.Instance.activeChallenge != null)
			{
				int milliseconds = Mathf.RoundToInt(_timer * 1000f);
				UpdateUserMazeTimeToServer(false,false, milliseconds);
			}

			GameMaker.Instance.ActiveGame.cameraLocked = false;
			// The back-to-edit button comes back only when testing in the editor.
			if (DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.playGame)
			{
				ReferenceManagerStart.Instance.gameBackToEditButton.SetActive(true);
			}

			endGameUiPanel.SetActive(false);
			raceEndGamePanel.SetActive(false);
			resetButton.SetActive(false);
			ResetPlay(true);
		}

		/// <summary>
		/// Snapshots the editor camera's position, rotation and field of view before closing, so
		/// CloseEndGameUi can restore that view before it saves the design.
		/// </summary>
		public override void EditorFinishButtonPressed()
		{
			snapCameraPosition = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
			snapCameraRotation = ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation;
			snapCameraFov = ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView;

			CloseEndGameUi();
		}

		/// <summary>
		/// Closes the end screen. The tutorial records that the user has made a maze; play mode
		/// then shows the rating panel; any other case leaves the editor.
		/// </summary>
		public void CloseEndGameUi()
		{
			if (tutorial)
			{
				endGameTutorialUiPanel.SetActive(false);
				GameBrowser.Instance.hasMadeMaze = true;
				// The made-maze flag is set both in the browser and in the saved local user info,
				// and a completion is sent to the server.
				SocialManager.Instance.localUserInfo.hasMadeMaze = true;
				SocialManager.Instance.localUserInfo.Save();
                SocialManager.Instance.AddUserCompletionByName("has_made_maze", "", HandleSocialEvents.Instance.gameObject);
            }
			else
			{
				endGameUiPanel.SetActive(false);
				raceEndGamePanel.SetActive(false);
				hasPressedFinish = true;
			}

			if (!tutorial && DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.playGame)
			{
				GameMaker.Instance.ShowRateGamePanel();
				sawRatingThisPlay = true;
			}
			else
			{
				// Leaving the editor needs the game out of the Playing state first.
				if (GameMaker.Instance.gameState == GameState.Playing)
				{
					GameMaker.Instance.SetState(GameState.Inactive);
				}

				// Only a non-tutorial design being built is shared and saved to the server. The
				// camera snapshot is restored first so the saved view matches the one before the
				// finish button.
				bool saveToServer = !tutorial && DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.playGame;
				if (saveToServer)
				{
					DesignInfo thisDesign = ShapeManager.Instance.GetDesign();
					if (thisDesign != null)
					{
						ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = snapCameraPosition;
						ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation = snapCameraRotation;
						ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = snapCameraFov;
						ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues(false);
						
						// Marks the design as shared and stamps the change time in ticks before
						// its metadata is saved.
						thisDesign.isShared = true;
						thisDesign.lastChange = DateTime.Now.Ticks;
						thisDesign.SaveMetadata(true);
					}
				}

				DesignManager.Instance.LeaveEditor(false, false, false, false, null,false, saveToServer);
			}
		}

		/// <summary>
		/// Clearing the design removes every item without writing item data back into voxels, and
		/// marks the maze as needing a test.
		/// </summary>
		public override void DesignCleared()
		{
			RemoveAllItems(ShapeManager.Instance.GetDesign(), true);
			SetWinnable(false);
		}

		/// <summary>
		/// Maps the selected placement button to an ItemType value, checking the buttons in a fixed
		/// order, and returns -1 when none is selected.
		/// </summary>
		public override int GetPlacingItemType()
		{
			if (ReferenceManagerStart.Instance.addStartPointButton.isSelected)
			{
				return (int) ItemType.StartPoint;
			}
			else if (ReferenceManagerStart.Instance.addEndPointButton.isSelected)
			{
				return (int) ItemType.EndPoint;
			}
			else if (ReferenceManagerStart.Instance.addIceBlockButton.isSelected)
			{
				return (int) ItemType.IceBlock;
			}
			else if (ReferenceManagerStart.Instance.addLavaBlockButton.isSelected)
			{
				return (int) ItemType.LavaBlock;
			}
			else if (ReferenceManagerStart.Instance.addGrassBlockButton.isSelected)
			{
				return (int) ItemType.GrassBlock;
			}
			else if (ReferenceManagerStart.Instance.addBrickBlockButton.isSelected)
			{
				return (int) ItemType.BrickBlock;
			}
			else if (ReferenceManagerStart.Instance.addStoneBlockButton.isSelected)
			{
				return (int) ItemType.StoneBlock;
			}
			else if (ReferenceManagerStart.Instance.addWoodBlockButton.isSelected)
			{
				return (int) ItemType.WoodBlock;
			}
			else if (ReferenceManagerStart.Instance.addSingleJumpButton.isSelected)
			{
				return (int) ItemType.SingleUseJump;
			}
			else if (ReferenceManagerStart.Instance.addInfiniteJumpButton.isSelected)
			{
				return (int) ItemType.InfiniteJump;
			}
			else if (ReferenceManagerStart.Instance.addZombieBlockButton.isSelected)
			{
				return (int) ItemType.ZombieBlock;
			}
			else if (ReferenceManagerStart.Instance.addPortalBlockButton.isSelected)
			{
				return (int) ItemType.PortalBlock;
			}

			return -1;
		}

		/// <summary>
		/// Rebuilds every maze scene object from the item list. It destroys the old markers and
		/// item objects, then for each item places a marker, spawns an object or paints the item's
		/// voxel. Chunks are rebuilt once at the end, and the maze must be tested again.
		/// </summary>
		public void UpdateMazeData(List<Item> items, PicaVoxel.Frame frame)
		{
			// DestroyImmediate makes the marker fields compare equal to null at once, so the loop
			// below creates fresh markers instead of moving destroyed ones.
			DestroyImmediate(_startMarker);
			DestroyImmediate(_endMarker);
			
			foreach (ItemObject itemObject in _itemObjects)
			{
				DestroyImmediate(itemObject.itemObj);
			}
			_itemObjects.Clear();

			foreach (DataModel.Item item in items)
			{
				PicaVoxel.PicaVoxelPoint coords = ToPicaVoxelPoint(item.itemPosition);
				// Each item's array coordinates are turned into the world position of its voxel,
				// and objects are placed relative to that position.
				Vector3 cubeWorldPosition = Singleton<World>.Instance.modifyTerrain.voxelObject.GetVoxelWorldPosition(coords.X, coords.Y, coords.Z);
				
				if (item.itemType == ItemType.StartPoint || item.itemType == ItemType.EndPoint)
				{
					// SelectColour turns the marker colour into voxel data, and the user's
					// selected colour is saved and restored around it so painting markers does not
					// change the palette.
					int tmpColour = VoxelPersistance.SelectedColor;
					int cubeData = Singleton<World>.Instance.modifyTerrain.SelectColour(item.itemType == ItemType.StartPoint ? startPositionColour : endPositionColour, 0,0,true);
					Singleton<World>.Instance.modifyTerrain.voxelObject.SetVoxelAtArrayPosition(coords, new PicaVoxel.Voxel() {data = (byte) cubeData});
					VoxelPersistance.SelectedColor = tmpColour;
					if (item.itemType == ItemType.StartPoint)
					{
						// Markers sit half a unit toward -z from the voxel centre, and their first
						// child spins once around y every five seconds without end. A second start
						// or end item only moves the existing marker.
						if (_startMarker == null)
						{
							_startMarker = Instantiate(itemPrefabs[0],
								cubeWorldPosition - Vector3.forward * 0.5f,
								startMarkerPrefab.transform.rotation);
							iTween.RotateBy(_startMarker.transform.GetChild(0).gameObject,iTween.Hash("y",-1, "time", 5f, "easetype", "linear", "looptype","loop"));
							
						}
						else
						{
							_startMarker.transform.position = cubeWorldPosition - Vector3.forward * 0.5f;
						}
					}
					else if (item.itemType == ItemType.EndPoint)
					{
						if (_endMarker == null)
						{
							_endMarker = Instantiate(itemPrefabs[1],
								cubeWorldPosition - Vector3.forward * 0.5f,
								endMarkerPrefab.transform.rotation);
							iTween.RotateBy(_endMarker.transform.GetChild(0).gameObject,iTween.Hash("y",-1, "time", 5f, "easetype", "linear", "looptype","loop"));
							// The end marker gets a BoxCollider if it has none, to give it a
							// collider.
							NGUITools.AddMissingComponent<BoxCollider>(_endMarker);
						}
						else
						{
							_endMarker.transform.position = cubeWorldPosition - Vector3.forward * 0.5f;
						}
					}
				}
				else if (item.itemType == ItemType.PortalBlock)
				{
					// Portals sit 0.75 units toward -z. The object's name is its pair number, and
					// its colour comes from portalColours.
					GameObject newItem =
						Instantiate(itemPrefabs[7],
							cubeWorldPosition - Vector3.forward * 0.75f,
							itemPrefabs[7].transform.rotation);

					// An item object covers its own voxel and the one just toward -z, so a lookup
					// at either point finds it.
					PicaVoxel.PicaVoxelPoint[] pointsToCheck = new PicaVoxel.PicaVoxelPoint[2]
					{coords, coords + new PicaVoxel.PicaVoxelPoint(0, 0, -1)};

					newItem.transform.name = item.itemValue.ToString();

					Color col = portalColours[item.itemValue%portalColours.Length];
					
					newItem.GetComponent<Portal>().SetColourAndActivate(col);
					
					_itemObjects.Add(new ItemObject(newItem, pointsToCheck, item.itemType));
				}
				else if (item.itemType == ItemType.ZombieBlock || item.itemType == ItemType.SingleUseJump || item.itemType == ItemType.InfiniteJump)
				{
					int nameIdx = (int)item.itemType;
					GameObject newItem = Instantiate(itemPrefabs[nameIdx], cubeWorldPosition - Vector3.forward * 0.5f,
						itemPrefabs[nameIdx].transform.rotation);

					PicaVoxel.PicaVoxelPoint[] pointsToCheck = new PicaVoxel.PicaVoxelPoint[2]
						{coords, coords + new PicaVoxel.PicaVoxelPoint(0, 0, -1)};

					// Zombies and jump pickups are turned a quarter turn per itemValue step, from
					// 0 to 3.
					newItem.transform.Rotate(Vector3.back, item.itemValue * 90f);

					_itemObjects.Add(new ItemObject(newItem, pointsToCheck, item.itemType));
				}
				else
				{
					// All other items are block materials. The voxel data is set to 255 minus the
					// item type's integer value.
					int cubeData = 255 - (int)item.itemType;
					Singleton<World>.Instance.modifyTerrain.voxelObject.SetVoxelAtArrayPosition(coords, new PicaVoxel.Voxel() {data = (byte)cubeData});
				}
			}

			// Chunks are rebuilt and textures reapplied once, after every voxel has been written.
			Singleton<World>.Instance.modifyTerrain.voxelObject.UpdateAllChunks();
			Singleton<World>.Instance.ApplyTexturesFromData();

			SetWinnable(false);
		}

		/// <summary>
		/// Moves the target to the other portal of pair idx. It looks for a portal item with that
		/// value whose object lies more than 3 units from the target, so the portal being entered
		/// is skipped. Only the first match is used.
		/// </summary>
		public void PortalHeroFromIdx(int idx, Transform target, Vector3 directionNormalized)
		{
			foreach (ItemObject itemObject in _itemObjects)
			{
				Item item = GetItemAtPoint(itemObject.points[0]);
				if (item != null && item.itemType == ItemType.PortalBlock && item.itemValue == idx &&
				    Vector3.Distance(target.position, itemObject.itemObj.transform.position) > 3f)
				{
					PicaVoxel.Frame frame = Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame();

					Vector3 offset = directionNormalized * 1.1f;
										
					// Converts array coordinates to world space by centring x and y on the frame
					// and shifting z back by its depth. For example, x = 3 in a 20-wide frame
					// gives 3 - 10 + 0.5 = -6.5. The target is then pushed 1.1 units along the
					// travel direction so it does not land inside the portal.
					target.position = new Vector3(item.itemPosition.x - frame.XSize / 2f + 0.5f,
						item.itemPosition.y - frame.YSize / 2f + 0.5f, item.itemPosition.z - frame.ZSize) + offset;

					itemObject.itemObj.GetComponent<Portal>().Activate();
					
					MasterAudio.PlaySoundAndForget("Portal");
					
					break;
				}
			}
		}

		public void DeleteLinkedPortal(int idx)
		{
		}

		/// <summary>
		/// Sets the stored voxel data of a zombie or jump item at the point. Any other item at the
		/// point is left alone.
		/// </summary>
		public override void PaintItemAtPoint(PicaVoxel.PicaVoxelPoint point, int data)
		{
			DesignInfo curDesign = ShapeManager.Instance.GetDesign();

			if (curDesign != null)
			{
				foreach (Item item in curDesign.gameData.items)
				{
					if (item.itemPosition.x == point.X && item.itemPosition.y == point.Y && item.itemPosition.z == point.Z)
					{
						if (item.itemType == ItemType.ZombieBlock || item.itemType == ItemType.SingleUseJump || item.itemType == ItemType.InfiniteJump)
						{
							item.itemData = (byte)data;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// After a resize, every item that now lies outside the frame is removed, then the maze is
		/// rebuilt. The loop runs backwards because RemoveItem deletes from the list it walks.
		/// </summary>
		public override void PlatformResized()
		{
			DesignInfo curDesign = ShapeManager.Instance.GetDesign();
			for (int index = curDesign.gameData.items.Count - 1; index >= 0; index--)
			{
				Item item = curDesign.gameData.items[index];
				if (Singleton<World>.Instance.modifyTerrain.voxelObject.IsPointOutsideOfFrame(ToPicaVoxelPoint(item.itemPosition)))
				{
					RemoveItem(curDesign, item, false, false);
				}
			}

			UpdateMazeData(curDesign.gameData.items, Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame());
		}

		/// <summary>
		/// Returns from play to editing. It hides the avatar and end panels, shows the editor
		/// tools, drops any recording, and restores the item objects and the valid item buttons.
		/// </summary>
		public override void StartEditor()
		{
			avatar.GetComponent<MazeAvatar>().isLoading = false;
			avatar.SetActive(false);

			endGameUiPanel.SetActive(false);
			raceEndGamePanel.SetActive(false);
			ReferenceManagerSplash.Instance.cameraCubeController.SetActive(true);
			ReferenceManagerStart.Instance.gameBackToEditButton.SetActive(false);
			ReferenceManagerStart.Instance.tabButtonParent.gameObject.SetActive(true);
			ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(true);

			ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);
			
			_recording = false;
			_recordingGhost.Clear();

			// In the tutorial, coming back on step 1 moves on to step 2, and step 4 shows the
			// ghost cubes again. The camera then flies back to the bridge view and is locked.
			if (tutorial)
			{
				if (tutorialStep == 1)
				{
					ProgressTutorial();
				}
				else if (tutorialStep == 4)
				{
					ghostCubes.SetActive(true);
				}
				
				iTween.MoveTo(ReferenceManagerSplash.Instance.editorShapesCamera.gameObject,
					iTween.Hash("position", bridgeViewTransform.transform, "time", 2f, "easetype", "easeInOutCubic", "oncomplete",
						"ZoomedToBridge", "oncompletetarget", gameObject));
				iTween.RotateTo(ReferenceManagerSplash.Instance.editorShapesCamera.gameObject,
					iTween.Hash("rotation", bridgeViewTransform.transform, "time", 1.5f, "easetype", "easeInOutCubic"));

				cameraLocked = true;
			}
			foreach (ItemObject item in _itemObjects)
			{
				item.itemObj.SetActive(true);
			}

			foreach (EditorButtonDisplayHandler handler in ReferenceManagerStart.Instance.editorButtonHandlers)
			{
				handler.ShowCorrectButtons(validItemTypes.ToList());
			}

			StopRaceSounds();
		}

		/// <summary>
		/// Tears down the maze mode on leaving the editor. It first routes to the right browser
		/// screen, then stops sounds and countdowns, destroys scene objects, resets tool buttons,
		/// hides panels and clears all play and tutorial state.
		/// </summary>
		public override void LeftEditor(DesignManager.DesignLoadReason designLoadReson)
		{
			MasterAudio.StopBus("MazeBus");
			MasterAudio.StopAllOfSound(mazeAvatar.SlipLoopCharacterSoundName);
			bool needToCloseAfterTuto = false;
			if (tutorial)
			{
				// A tutorial left after step 2 counts as done and opens the maze browser with the
				// new-to-mazes panel. An earlier exit instead goes back from the browser once
				// cleanup is finished.
				if (GameMaker.Instance.ActiveGame.tutorialStep > 2)
				{
					GameMaker.Instance.OpenGameBrowser(GameMaker.Instance.games[0]);
					GameBrowser.Instance.newToMazesSteps[0].SetActive(true);
					GameBrowser.Instance.newToMazesSteps[1].SetActive(false);
					GameBrowser.Instance.newToMazesPanel.SetActive(true);
				   
                    TODOList.Instance.DidTask(TODOList.Objective.MazeManiaTutorial);
                }
				else
				{
					needToCloseAfterTuto = true;
				}
			}
			else if (designLoadReson == DesignManager.DesignLoadReason.playGame)
			{
				GameMaker.Instance.gameBrowserPanel.SetActive(true);
				GameBrowser.Instance.browserPanel.SetActive(false);
				GameBrowser.Instance.selectedGamePanel.SetActive(true);

				// After five or more runs in one play session, with no rating shown and the game
				// not rated by the user, the rating panel is offered.
				if (runsThisPlay >= 5 && !sawRatingThisPlay && GameBrowser.Instance.GetSelectedGame().myRating == -1)
				{
					GameMaker.Instance.ShowRateGamePanel();
				}
			}
			else
			{
				GameMaker.Instance.gameBrowserPanel.SetActive(true);
				// Leaving a built maze shows the finished-game flow only if the finish button was
				// pressed.
				if (hasPressedFinish)
				{
					GameBrowser.Instance.FinishedNewGame();
				}
				else
				{
					GameBrowser.Instance.BackFromNewGame();
				}
			}

			MasterAudio.StopAllOfSound("CountdownFull");
			MasterAudio.StopAllOfSound("MazeReveal");

			// Pending countdown calls are cancelled and any countdown object destroyed, so no
			// countdown starts after leaving.
			CancelInvoke(nameof(CreateCountdown));
			CancelInvoke(nameof(CountdownEnded));
			if (ReferenceManagerStart.Instance.toonCountdownObject != null)
			{
				Destroy(ReferenceManagerStart.Instance.toonCountdownObject);
			}

			ClearItemObjects();
			DeselectItems();
			if (ReferenceManagerStart.Instance.currentColor != null)
			{
				ReferenceManagerStart.Instance.SetCurrentColor(ReferenceManagerStart.Instance.currentColor, true);
			}

			// A portal entry without an exit clears the placing state and its on-screen message.
			// The entry item stays in the design.
			if (placingPortalExit)
			{
				ShapeManager.Instance.ShowOrHidePanelShields(false);
				ShapeManager.Instance.HideMessageAtTop();
				placingPortalExit = false;
			}

			jumpButton.SetActive(false);
			jumpIconTexture.mainTexture = null;

			iTween.Stop(ReferenceManagerSplash.Instance.editorShapesCamera.gameObject);
			ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = 60f;
			ReferenceManagerSplash.Instance.cameraCubeController.SetActive(false);
			ClearHints();
			DeselectItems();
			tutorialPanelOverlays.SetActive(false);
			ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(false);
			GameMaker.Instance.tapToPlaceItemPanel.SetActive(false);
			titlePanel.SetActive(false);
			ReferenceManagerStart.Instance.SwitchVoxelPanel(false);
			ReferenceManagerStart.Instance.gameBackToEditButton.SetActive(false);
			endGameUiPanel.SetActive(false);
			raceEndGamePanel.SetActive(false);
			ghostCubes.SetActive(false);
			endGameTutorialUiPanel.SetActive(false);

			if (ReferenceManagerStart.Instance.addStartPointButton.isSelected)
			{
				ReferenceManagerStart.Instance.addStartPointButton.ChangeSelection(false);
				ReferenceManagerStart.Instance.addStartPointButton.UpdateColor(true, true);
			}

			if (ReferenceManagerStart.Instance.addEndPointButton.isSelected)
			{
				ReferenceManagerStart.Instance.addEndPointButton.ChangeSelection(false);
				ReferenceManagerStart.Instance.addEndPointButton.UpdateColor(true, true);
			}

			_counting = false;
			_recording = false;
			_recordingGhost.Clear();
			if (ghost.gameObject.activeSelf)
			{
				ghost.Clear();
				ghost.gameObject.SetActive(false);
			}

			isCountdownActive = false;
			cameraLocked = false;
			controlsLocked = false;
			ReferenceManagerEditor.Instance.platformRoot.SetActive(false);
			keyboardHint.SetActive(false);
			foreach (GameTrigger trigger in gameTriggers)
			{
				trigger.gameObject.SetActive(false);
			}

			// The tutorial flag is cleared near the end, after every check above that reads it.
			tutorial = false;

			if (needToCloseAfterTuto)
			{
				GameBrowser.Instance.BackButtonPressed();
			}
			
			resetButton.SetActive(false);
		}

		/// <summary>
		/// Drops the unmatched portal entry and leaves portal placing mode. It does nothing when no
		/// exit is awaited.
		/// </summary>
		public void CancelPlacingPortal()
		{
			if (!placingPortalExit) return;
			
			RemoveItemAtPoint(_placingPortalEntryPoint);
			ShapeManager.Instance.ShowOrHidePanelShields(false);
			ShapeManager.Instance.HideMessageAtTop();
			placingPortalExit = false;
		}
		
		/// <summary>
		/// Hides the start, end, test and tutorial hints, and shows the needs-test shield.
		/// </summary>
		public void ClearHints()
		{
			needStartHint.SetActive(false);
			needEndHint.SetActive(false);

			foreach (GameObject hint in tutorialPanels)
			{
				hint.SetActive(false);
			}

			needTestHint.SetActive(false);
			needTestShield.SetActive(true);
		}

		/// <summary>
		/// Tries to begin a run. It returns false with a hint when the design lacks a start or an
		/// end point. Otherwise it builds colliders, spawns the avatar at the start facing the end,
		/// and starts timing in the editor or loads the ghost in play mode.
		/// </summary>
		public override bool StartPlaying()
		{
			// This local copy of the avatar component hides the inherited mazeAvatar, so the rest
			// of this method uses the one taken from avatar.
			MazeAvatar mazeAvatar = avatar.GetComponent<MazeAvatar>();
			mazeAvatar.isLoading = false;
			avatar.SetActive(false);
			ClearHints();
			// Gravity is turned off for the maze run, and EndPlaying sets it back to -9.8 on y.
			Physics.gravity = new Vector3(0, 0, 0);
			bool hasStartPoint = false;
			bool hasFinish = false;

			DesignInfo designInfo = ShapeManager.Instance.GetDesign();

			PicaVoxel.Frame currentFrame = Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame();

			// Mesh colliders are generated from the current voxels before the avatar is placed.
			currentFrame.GenerateMeshColliders();

			avatar.transform.position = new Vector3(0f, 0f, -10f);

			foreach (var item in designInfo.gameData.items)
			{
				if (item.itemType == ItemType.StartPoint)
				{
					hasStartPoint = true;
					// Uses the same array-to-world mapping as PortalHeroFromIdx. If the design
					// holds more than one start point, the last one wins.
					avatar.transform.position = new Vector3(item.itemPosition.x - currentFrame.XSize / 2f + 0.5f, item.itemPosition.y - currentFrame.YSize / 2f + 0.5f, item.itemPosition.z - currentFrame.ZSize);
				}
				else if (item.itemType == ItemType.EndPoint)
				{
					hasFinish = true;
				}
			}

			if (!hasStartPoint)
			{
				needStartHint.SetActive(true);
				return false;
			}
			else if (!hasFinish)
			{
				needEndHint.SetActive(true);
				return false;
			}
			else
			{
				// The caches are built only when EndPlaying has cleared them or they were never
				// built.
				if (_lavaPoints == null)
				{
					CacheLavaLocations();
				}
				if (_icePoints == null)
				{
					CacheIceLocations();
				}
				//Hide stuff
				ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(false);
				ClearHints();
				ghostCubes.SetActive(false);

				//Spawning
				avatar.SetActive(true);
				if (!heroAppliedToAvatar)
				{
					GameMaker.Instance.TryApplyUserHeroToAvatar(this);
				}

				SetZombiesActive(true);

				Vector3 defaultDir = (_endMarker.transform.position - _startMarker.transform.position).normalized;
				// Faces the avatar from the start marker toward the end marker. For example, an
				// end directly along +x gives atan2(0, 1) = 0 and a spawn angle of 90, while one
				// along +y gives 0.
				mazeAvatar.Spawn(90f - Mathf.Rad2Deg * Mathf.Atan2(defaultDir.y, defaultDir.x));

				mazeAvatar.AddOrRemoveTriggerEvents(true);
				ReferenceManagerSplash.Instance.cameraCubeController.SetActive(false);

				// In the editor the run is timed at once. In play mode the timer waits for the
				// countdown, and only the ghost is loaded here.
				if (DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.playGame)
				{
					_timer = 0f;
					_counting = true;
				}
				else
				{
					LoadGhost(ChallengeManager.Instance.activeChallenge);
				}
				resetButton.SetActive(true);
				GameMaker.Instance.tapToPlaceItemPanel.SetActive(false);
				ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(false);

				return true;
			}
		}

		/// <summary>
		/// Stops any run and restores the editing state. A run left mid-way while moving to
		/// Inactive is first reported as incomplete.
		/// </summary>
		public override void EndPlaying(GameState state)
		{
			if (state == GameState.Inactive && GameMaker.Instance.gameState != GameState.Inactive)
			{
				if (ChallengeManager.Instance.activeChallenge != null)
				{
					if (_counting)
					{
						int milliseconds = Mathf.RoundToInt(_timer * 1000f);
						UpdateUserMazeTimeToServer(false, false, milliseconds);
					}	
				}
			}
			
			// Cancels any pending countdown calls, so leaving during the countdown cannot start a
			// run.
			CancelInvoke(nameof(CreateCountdown));
			CancelInvoke(nameof(CountdownEnded));
			isCountdownActive = false;
			_counting = false;
			GameMaker.Instance.ActiveGame.cameraLocked = false;
			ResetZombies();
			mazeAvatar.CancelZoomOnFace();
			SetZombiesActive(false);
			jumpButton.SetActive(false);

			Physics.gravity = new Vector3(0, -9.8f, 0);
			avatar.SetActive(false);
			// Both caches are cleared here. StartPlaying rebuilds whichever cache is null.
			_lavaPoints = null;
			_icePoints = null;
			
			resetButton.SetActive(false);

			// The simple platform comes back only when returning to an open editor.
			if (GameMaker.Instance.prevState == GameState.Editing && ShapeManager.Instance.isEditorEnabled)
				ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(true);
		}

		/// <summary>
		/// Sets the design used as a template for new mazes. With no argument it uses the current
		/// design, or none when that design is empty. The tutorial never changes the template.
		/// </summary>
		public override void SetTemplateDesign(DesignInfo designInfo = null)
		{
			if (tutorial)
			{
				return;
			}

			if (designInfo == null)
			{
				designInfo = ShapeManager.Instance.GetDesign();

				if (DesignManager.Instance.DesignIsEmpty(designInfo))
				{
					templateDesign = null;
				}
				else
				{
					templateDesign = designInfo;
				}
			}
			else
			{
				templateDesign = designInfo;
			}

			GameBrowser.Instance.UpdateTemplateDesign();
		}

		/// <summary>
		/// Turns the zombie at the point a quarter turn. Its itemValue cycles 0, 1, 2, 3 and back
		/// to 0, and its object rotates 90 degrees to match.
		/// </summary>
		public override void RotateItemAtPoint(PicaVoxel.PicaVoxelPoint point)
		{
			DesignInfo curDesign = ShapeManager.Instance.GetDesign();

			if (curDesign != null)
			{
				foreach (Item item in curDesign.gameData.items)
				{
					if (item.itemType == ItemType.ZombieBlock && item.itemPosition.x == point.X && item.itemPosition.y == point.Y && item.itemPosition.z == point.Z)
					{
						item.itemValue++;
						if (item.itemValue > 3)
						{
							item.itemValue = 0;
						}
						_itemObjects.Where(x => x.ContainsPoint(point)).FirstOrDefault().itemObj.transform.Rotate(Vector3.back,90f);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Finds each zombie item's object by position and passes the active state to its Zombie
		/// component. Items with no object or no component are skipped.
		/// </summary>
		public void SetZombiesActive(bool activeState)
		{
			DesignInfo designInfo = ShapeManager.Instance.GetDesign();
			if (designInfo != null && designInfo.gameData != null)
			{
				foreach (Item item in designInfo.gameData.items)
				{
					if (item.itemType == ItemType.ZombieBlock)
					{
						ItemObject itemObj = GetItemObjectAtPoint(ToPicaVoxelPoint(item.itemPosition));
						if (itemObj != null && itemObj.itemObj.TryGetComponent(out Zombie zombie))
						{
							zombie.SetActiveState(activeState);
						}
					}
				}
			}
		}

		/// <summary>
		/// Calls Reset on the Zombie component of each zombie item's object, found by position.
		/// </summary>
		public void ResetZombies()
		{
			//Reset zombies
			DesignInfo designInfo = ShapeManager.Instance.GetDesign();
			if (designInfo != null && designInfo.gameData != null)
			{
				foreach (Item item in designInfo.gameData.items)
				{
					if (item.itemType == ItemType.ZombieBlock)
					{
						ItemObject itemObj = GetItemObjectAtPoint(ToPicaVoxelPoint(item.itemPosition));
						if (itemObj != null && itemObj.itemObj.TryGetComponent(out Zombie zombie))
						{
							zombie.Reset();
						}
					}
				}
			}
		}

		/// <summary>
		/// Calls Stop on the Zombie component of each zombie item's object, found by position.
		/// </summary>
		public void StopZombies()
		{
			DesignInfo designInfo = ShapeManager.Instance.GetDesign();
			if (designInfo != null && designInfo.gameData != null)
			{
				foreach (Item item in designInfo.gameData.items)
				{
					if (item.itemType == ItemType.ZombieBlock)
					{
						ItemObject itemObj = GetItemObjectAtPoint(ToPicaVoxelPoint(item.itemPosition));
						if (itemObj != null && itemObj.itemObj.TryGetComponent(out Zombie zombie))
						{
							zombie.Stop();
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes every item, last to first, as one batch without terrain change events, then
		/// destroys all item objects.
		/// </summary>
		private void RemoveAllItems(DesignInfo design, bool cleared = false)
		{
			for (int index = design.gameData.items.Count - 1; index >= 0; index--)
			{
				RemoveItem(design, design.gameData.items[index], cleared, true);
			}

			foreach(ItemObject itemObject in _itemObjects)
			{
				DestroyImmediate(itemObject.itemObj);
			}
			_itemObjects.Clear();
		}
		
		/// <summary>
		/// Removes the scene object at the item's voxel, then removes the item itself as part of a
		/// batch, so OnItemChange is not raised.
		/// </summary>
		public override void RemoveItem(DesignInfo design, Item item)
		{
			RemoveItemObjectAtPosition(ToPicaVoxelPoint(item.itemPosition));
			RemoveItem(design, item, false, true);
		}

		/// <summary>
		/// Unlike the other removal paths, this uses Destroy, which takes effect at the end of the
		/// frame, and it keeps the design's items.
		/// </summary>
		public override void ClearItemObjects()
		{
			if (_startMarker != null)
			{
				Destroy(_startMarker);
			}

			if (_endMarker != null)
			{
				Destroy(_endMarker);
			}
			
			foreach (ItemObject itemObject in _itemObjects)
			{
				Destroy(itemObject.itemObj);
			}
			_itemObjects.Clear();
		}

		/// <summary>
		/// Removes an item from the design. It drops its marker, raises OnItemChange unless
		/// batched, and writes the item's stored data back into its voxel unless ignoreData is set.
		/// </summary>
		private void RemoveItem(DesignInfo design, Item item, bool ignoreData = false, bool batch = false)
		{
			if (item.itemType == ItemType.StartPoint)
			{
				DestroyImmediate(_startMarker);
			}
			else if (item.itemType == ItemType.EndPoint)
			{
				DestroyImmediate(_endMarker);
			}

			if (!batch)
			{
				Singleton<World>.Instance.modifyTerrain.OnItemChange(item, false);
			}
			
			// Portals never write data back into their voxel.
			ignoreData |= item.itemType == ItemType.PortalBlock;
			
			if (!ignoreData)
			{
				Singleton<World>.Instance.modifyTerrain.voxelObject.SetVoxelAtArrayPosition(
					ToPicaVoxelPoint(item.itemPosition), new PicaVoxel.Voxel() {data = (byte) item.itemData});
			}
			
			design.RemoveItem(item);
		}

		/// <summary>
		/// Removes the item at the point and returns its stored voxel data, or null when no item is
		/// there. Removing a portal also removes the other portal with the same pair number.
		/// </summary>
		public override byte? RemoveItemAtPoint(PicaVoxel.PicaVoxelPoint point, bool ignoreData = false)
		{
			DesignInfo curDesign = ShapeManager.Instance.GetDesign();

			for (var i = curDesign.gameData.items.Count - 1; i >= 0; i--)
			{
				var item = curDesign.gameData.items[i];
				
				if (point == ToPicaVoxelPoint(item.itemPosition))
				{
					if(item.itemType == ItemType.PortalBlock)
					{
						Item portalOtherItem = GetLinkedPortalItem(item);
						if (portalOtherItem != null)
						{
							RemoveItemObjectAtPosition(ToPicaVoxelPoint(portalOtherItem.itemPosition));
							RemoveItem(curDesign, portalOtherItem, ignoreData);
						}
					}
					
					RemoveItemObjectAtPosition(point);
					byte newData = item.itemData;
					RemoveItem(curDesign, item, ignoreData);

					Singleton<World>.Instance.modifyTerrain.voxelObject.UpdateAllChunks();
					return newData;
				}
			}

			return null;
		}
		
		/// <summary>
		/// Returns the first other portal with the same itemValue, or null when the pair has no
		/// other end.
		/// </summary>
		private Item GetLinkedPortalItem(Item item)
		{
			foreach (var it in ShapeManager.Instance.GetDesign().gameData.items)
			{
				if (it != item && it.itemType == ItemType.PortalBlock && it.itemValue == item.itemValue)
				{
					return it;
				}
			}

			return null;
		}


		/// <summary>
		/// Compares the point with each item's truncated position and returns the first match, or
		/// null.
		/// </summary>
		public override Item GetItemAtPoint(PicaVoxel.PicaVoxelPoint point)
		{
			foreach (var item in ShapeManager.Instance.GetDesign().gameData.items)
			{
				if (point == ToPicaVoxelPoint(item.itemPosition))
				{
					return item;
				}
			}

			return null;
		}

		/// <summary>
		/// Finds the item object covering the point, including the extra voxel toward -z that each
		/// object also covers.
		/// </summary>
		public override ItemObject GetItemObjectAtPoint(PicaVoxel.PicaVoxelPoint point)
		{
			foreach (var item in _itemObjects)
			{
				if (item.ContainsPoint(point))
				{
					return item;
				}
			}

			return null;
		}

		public ItemObject GetItemObjectFromGameObject(GameObject itemGameObject)
		{
			foreach (var item in _itemObjects)
			{
				if (item.itemObj == itemGameObject)
				{
					return item;
				}
			}

			return null;
		}
		
		
		/// <summary>
		/// True when any design item sits exactly at the point.
		/// </summary>
		public override bool ItemExistsAtPoint(PicaVoxel.PicaVoxelPoint point)
		{
			foreach (var item in ShapeManager.Instance.GetDesign().gameData.items)
			{
				if (point == ToPicaVoxelPoint(item.itemPosition))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Destroys and removes the first item object, searching from the end, that covers the
		/// point. At most one object is removed per call.
		/// </summary>
		private void RemoveItemObjectAtPosition(PicaVoxel.PicaVoxelPoint point)
		{
			for (var i = _itemObjects.Count - 1; i >= 0; i--)
			{
				var itemObject = _itemObjects[i];
				if (itemObject.ContainsPoint(point))
				{
					DestroyImmediate(itemObject.itemObj);
					_itemObjects.RemoveAt(i);
					return;
				}
			}
		}

		/// <summary>
		/// Puts the avatar back at the start with no velocity, no jumps and reset zombies, and
		/// stops timing and recording. With restartTimer it spawns again and either starts the
		/// play-mode countdown or times the run at once.
		/// </summary>
		public override void ResetPlay(bool restartTimer)
		{
			DesignInfo designInfo = ShapeManager.Instance.GetDesign();
			PicaVoxel.Frame currentFrame = Singleton<World>.Instance.modifyTerrain != null && Singleton<World>.Instance.modifyTerrain.voxelObject != null ? Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame() : null;

			// Guard against missing data: abort rather than crashing with a NullReferenceException.
			if (designInfo == null || designInfo.gameData == null || designInfo.gameData.items == null || currentFrame == null)
			{
				Debug.LogWarning("[MazeMaker] ResetPlay called with no valid maze loaded - aborting reset to avoid a NullReferenceException.");
				_counting = false;
				_recording = false;
				if (avatar != null) avatar.SetActive(false);
				return;
			}

			// The avatar waits at z = -10 unless a start point exists, and a start point moves it
			// with the same mapping as StartPlaying.
			avatar.transform.position = new Vector3(0f, 0f, -10f);
			mazeAvatar.ResetVelocity();
			mazeAvatar.ResetAnim();
			avatar.SetActive(true);
			foreach (var item in designInfo.gameData.items)
			{
				if (item.itemType == ItemType.StartPoint)
				{
					avatar.transform.position = new Vector3(item.itemPosition.x - currentFrame.XSize / 2f + 0.5f, item.itemPosition.y - currentFrame.YSize / 2f + 0.5f, item.itemPosition.z - currentFrame.ZSize);
				}
			}

			mazeAvatar.jumps = 0;
			UpdateJumps();
			ResetZombies();
			mazeAvatar.CancelZoomOnFace();


			_counting = false;
			_recording = false;
			_recordingGhost.Clear();
			if (ghost.gameObject.activeSelf)
			{
				ghost.gameObject.SetActive(false);
			}

			foreach (ItemObject itemObject in _itemObjects)
			{
				itemObject.itemObj.SetActive(true);
			}

			if (restartTimer)
			{
				Vector3 defaultDir = Vector3.zero;
				// Without both markers the direction stays zero, and atan2(0, 0) = 0 gives a spawn
				// angle of 90.
				if (_endMarker != null && _startMarker != null)
				{
					defaultDir = (_endMarker.transform.position - _startMarker.transform.position).normalized;
				}

				mazeAvatar.Spawn(90f - Mathf.Rad2Deg * Mathf.Atan2(defaultDir.y, defaultDir.x));

				if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.playGame && !tutorial)
				{
					isCountdownActive = true;
					// An old countdown object is destroyed and its cleanup coroutine stopped, so
					// that coroutine cannot destroy the countdown created next.
					if (ReferenceManagerStart.Instance.toonCountdownObject != null)
					{
						Destroy(ReferenceManagerStart.Instance.toonCountdownObject);
						if (killCountdown != null) StopCoroutine(killCountdown);
					}
					MasterAudio.PlaySound("CountdownFull");
					Invoke(nameof(CreateCountdown), 0.5f);
					resetButton.SetActive(false);
					// Each countdown restart in play mode counts as a run toward the five that
					// trigger the rating offer.
					runsThisPlay++;
				}
				else
				{
					_timer = 0f;
					_counting = true;
					resetButton.SetActive(true);
				}
			}
			else
			{
				resetButton.SetActive(true);
			}
		}

		/// <summary>
		/// Creates the countdown object under its parent and calls CountdownEnded by name three
		/// seconds later.
		/// </summary>
		void CreateCountdown()
		{
			ReferenceManagerStart.Instance.toonCountdownObject = Instantiate(ReferenceManagerStart.Instance.toonCountdownPrefab, ReferenceManagerStart.Instance.toonCountdownParent);
			Invoke("CountdownEnded", 3f);
		}

		/// <summary>
		/// Places an item of the given type at the array point, saves the design and rebuilds the
		/// maze. An item already at the point blocks placing; a clicked zombie turns a quarter turn
		/// instead, while a drag does nothing.
		/// </summary>
		public override void PlaceItem(PicaVoxel.Voxel voxel, Vector3 worldPosition, PicaVoxel.PicaVoxelPoint arrayPoint, ItemType itemType, bool dragging)
		{
			DesignInfo curDesign = ShapeManager.Instance.GetDesign();
			Item newItem = null;

			if (curDesign != null && curDesign.gameData != null)
			{
				// Looked up before the loop so start and end points can replace the single
				// existing item of their type.
				Item oldItem = curDesign.GetItemOfType(itemType);

				foreach (Item item in curDesign.gameData.items)
				{
					if (item.itemPosition.x == arrayPoint.X && item.itemPosition.y == arrayPoint.Y && item.itemPosition.z == arrayPoint.Z)
					{
						if (item.itemType == ItemType.ZombieBlock)
						{
							if (!dragging)
							{
								item.itemValue++;
								if (item.itemValue > 3)
								{
									item.itemValue = 0;
								}

								_itemObjects.Where(x => x.ContainsPoint(arrayPoint)).FirstOrDefault()
									.itemObj.transform.Rotate(Vector3.back, 90f);
							}
						}

						return;
					}
				}

				switch (itemType)
				{
					// Start and end points replace any existing one and keep the voxel's current
					// data for later restoration.
					case ItemType.StartPoint:
					case ItemType.EndPoint:
						if (oldItem != null)
						{
							RemoveItem(curDesign, oldItem, false, false);
						}

						newItem = new Item();
						newItem.itemType = itemType;
						newItem.itemPosition = ToSerializableVector(arrayPoint);
						newItem.itemData = voxel._data;
						curDesign.gameData.items.Add(newItem);
						Singleton<World>.Instance.modifyTerrain.OnItemChange(newItem, true);
						break;
					default:
						newItem = new DataModel.Item();
						newItem.itemType = itemType;
						newItem.itemPosition = ToSerializableVector(arrayPoint);
						
						// When the voxel's data is 0, the selected palette colour is stored as the
						// item data instead.
						newItem.itemData = voxel._data == 0 ? (byte) VoxelPersistance.SelectedColor : voxel._data;

						curDesign.gameData.items.Add(newItem);
						// Portals are placed in two steps that share portalIdx. The first sets
						// portal placing mode and remembers its point; the second leaves the mode
						// and moves portalIdx on for the next pair.
						if (newItem.itemType == ItemType.PortalBlock)
						{
							newItem.itemValue = portalIdx;
							if (placingPortalExit)
							{
								ShapeManager.Instance.ShowOrHidePanelShields(false);
								ShapeManager.Instance.HideMessageAtTop();
								ShapeManager.Instance.SetActiveManipulationControls(false);
								placingPortalExit = false;
								portalIdx++;
							}
							else
							{
								ShapeManager.Instance.ShowOrHidePanelShields(true);
								ShapeManager.Instance.ShowMessageAtTop("Place the portal's exit", "", false);
								placingPortalExit = true;
								_placingPortalEntryPoint = arrayPoint;
							}
						}
						Singleton<World>.Instance.modifyTerrain.OnItemChange(newItem, true);
						break;
				}

				curDesign.SaveMetadata(true);
				
				UpdateMazeData(curDesign.gameData.items, Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame());
			}
		}

		/// <summary>
		/// Only the needs-test shield follows this flag: hidden when winnable, shown when not.
		/// </summary>
		public void SetWinnable(bool newState)
		{
			needTestShield.SetActive(!newState);
		}

		private void StopRaceSounds()
		{
			mazeAvatar.StopAllSounds();
		}

		public void DemandTest()
		{
			ClearHints();

			needTestHint.SetActive(true);
		}

		/// <summary>
		/// Casts each float component to int, which truncates toward zero. For example, 3.9 becomes
		/// 3.
		/// </summary>
		public static PicaVoxel.PicaVoxelPoint ToPicaVoxelPoint(DataModel.SerializableVector3 serializedVector)
		{
			return new PicaVoxel.PicaVoxelPoint((int)serializedVector.x, (int)serializedVector.y, (int)serializedVector.z);
		}

		/// <summary>
		/// Copies the integer point into a serializable vector, as item positions are stored.
		/// </summary>
		public static SerializableVector3 ToSerializableVector(PicaVoxel.PicaVoxelPoint point)
		{
			return new SerializableVector3(point.X, point.Y, point.Z);
		}
	}
}
