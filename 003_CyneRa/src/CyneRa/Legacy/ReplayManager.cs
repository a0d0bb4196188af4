/*
 * Replays a saved design on its own canvas, either as timed playback or as a learn mode in which
 * the user rebuilds the design step by step on the main canvas. The replay canvas's undo and redo
 * lists act as the step cursor: undo states are the steps already shown, and the last redo state
 * is the next step. Update advances playback by elapsed time and, in learn mode, keeps calling
 * CheckLearnStep while nothing else is in progress. ShapeLink entries pair user shape IDs with
 * replay shape IDs, and the grouping, boolean and cleanup methods keep those pairs in line with
 * both canvases. SetupReplay must run before a replay so that counters and links are reset before
 * the design loads.
 */
namespace CyneRa.Legacy {
	using DataModel;
	using System;
	using System.Linq;
	using UnityEngine;
	using System.Collections.Generic;

	public partial class ReplayManager : MonoBehaviour {
		/// <summary>
		/// Singleton set in Awake; any later ReplayManager component destroys itself, so this keeps
		/// pointing at the first one.
		/// </summary>
		public static ReplayManager Instance;

		#region Replayer Variables

		public DesignDisplay						display;
		public Material 							outlineMat;
		public Material 							outlineOnlyMat;
		public bool 								isCustom;
		public bool 								adminMode;
		public bool 								appliedBoolean;
		public bool 								correctBoolean;
		public float 								skipStepThreshold;
		public bool 								autoSkipThisStep;

		bool										_switchResizeFrom;

		bool										_showingFeedback;

		string _previousCategory;
		public bool 								alteredSteps;
		private DataModel.ModifierType			_booleanType;
		private Vector3							_axis;
		private Vector3							_direction;
		private bool								_uniformScale;
		MoveDirectionType						_handleDirection;
		bool									_playedSequence;

		public bool fontChange;

		/// <summary>
		/// Set by the UI side; this class only declares it.
		/// </summary>
		public bool 							watchedFromBeginning; // used for UI to determine if significant steps have been watched and reset is not necesssary
		public bool 							hasSeenRewindPrompt;
		public bool								stateUsesMatcap;
		public bool								matcapChosen;
		public bool								colourChosen;

		/// <summary>
		/// Reset to startingLives by SetupReplay at the start of each replay.
		/// </summary>
		public int								lives;
		bool _finished;
		private Transform						_highlightColourTransform;
		private int								_mistakes;
		private int								_mistakesThisStep;
		public LearnResult 						lastLearnResult;

		public bool								showAuthorCamera;
		public GameObject						authorCameraPrefab;
		public GameObject						stepHighlightedShape;

		CameraOrbit								_editorShapeCamOrbit;
		ReplayerUIManager						_replayerUIManager;
		ReplayerScoreManager					_replayerScoreManager;
		ReplayerGrabberManager					_replayerGrabberManager;

		/// <summary>
		/// Public despite the underscore prefix, so other components can read or change these
		/// timing and counter values.
		/// </summary>
		public int								_startIdx;
		public float							_startTime;
		public float							_stepStartTime;
		public int 								_numStepActions;
		float									_lastUpdateLog;
		float 									_lastScoreCheckLog;
		GameObject								_authorCameraObject;

		public Vector3							TargetAxis
		{
			get { return _axis; }
		}

		public float							StepTimeMultiplier { get; set; }

		public bool 							IsPlaying { get; set; }

		public bool								AnimationLock { get; private set; }

		public bool IsShowingFeedback()
		{
			return _showingFeedback; 
		}

		public MECharacter						AuthorCharacter
		{
			get { return _replayerUIManager.GetLearnUI().authorCharacter; }
		}

		public float							StepTime
		{
			get
			{
				// Base step of half a second scaled by the multiplier. For example, a multiplier
				// of 2 gives 1 second per step, which Update compares against AnimationTime.
				return 0.5f*StepTimeMultiplier;
			}
		}

		public int								CurrentStep
		{
			get
			{
				// Each applied step sits in undoStates, so the count is the number of steps
				// already replayed.
				return ReplayerShapeCanvas.undoStates.Count; 
			}
		}

		public int								TotalReplayerStep
		{
			get
			{
				// Uses Unity's object-to-bool conversion, so a missing or destroyed canvas reports
				// 0 steps. For example, 3 undo states and 7 redo states give 10 steps in total.
				return (ReplayerShapeCanvas == false) ? 0 : (ReplayerShapeCanvas.redoStates.Count + ReplayerShapeCanvas.undoStates.Count);
			}
		}

		public ShapeCanvas 						ReplayerShapeCanvas
		{
			get
			{
				// The display is created in Start, so this is null before Start has run.
				return (display == null) ? null : display.canv;
			}
		}

		public DesignEditorState 				CurrentReplayerState { get; private set; }

		public bool 							LearnCommentVisible
		{
			get
			{
				// True only in learn mode (matchReplay) while the UI reports a comment as visible.
				return DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay && ReplayerUIManager.CommentVisible();
			}
		}

		public DesignEditorState				NextReplayerState
		{
			get
			{
				// redoStates is used like a stack whose top is the last element, so that element
				// is the step that will be applied next.
				if (ReplayerShapeCanvas && ReplayerShapeCanvas.redoStates != null && ReplayerShapeCanvas.redoStates.Count > 0)
				{
					return ReplayerShapeCanvas.redoStates[ReplayerShapeCanvas.redoStates.Count - 1];
				}

				return null;
			}
		}

		public ReplayerUIManager				ReplayerUIManager
		{
			get
			{
				// Lazy creation: the first access instantiates the replayer UI prefab under the
				// main UI root, and every later access returns the cached component.
				if (!_replayerUIManager)
				{
					var learnUiPrefab = Resources.Load("Prefabs/DesignReplayerUI") as GameObject;

					var replayerUiInstance = Instantiate(learnUiPrefab, ReferenceManagerStart.Instance.mainUiRoot.transform);

					_replayerUIManager = replayerUiInstance.GetComponent<ReplayerUIManager>();
				}

				return _replayerUIManager;
			}
		}

		public ReplayerScoreManager				ReplayerScoreManager
		{
			get
			{
				// The score and grabber managers live on the same GameObject as the UI manager and
				// are added to it if the prefab does not already carry them.
				if (!_replayerScoreManager)
				{
					_replayerScoreManager = ReplayerUIManager.GetComponent<ReplayerScoreManager>();

					if (!_replayerScoreManager)
					{
						_replayerScoreManager = ReplayerUIManager.gameObject.AddComponent<ReplayerScoreManager>();
					}
				}

				return _replayerScoreManager;
			}
		}

		public ReplayerGrabberManager			ReplayerGrabberManager
		{
			get
			{
				if (!_replayerGrabberManager)
				{
					_replayerGrabberManager = ReplayerUIManager.GetComponent<ReplayerGrabberManager>();

					if (!_replayerGrabberManager)
					{
						_replayerGrabberManager = ReplayerUIManager.gameObject.AddComponent<ReplayerGrabberManager>();
					}
				}

				return _replayerGrabberManager;
			}
		}

		public CameraOrbit						EditorShapeCamOrbit
		{
			get
			{
				if (!_editorShapeCamOrbit)
				{
					_editorShapeCamOrbit = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
				}

				return _editorShapeCamOrbit;
			}
		}

		#endregion Replayer Variables

		#region learn

		public DesignEditorState GetUndoStepForLastMatch()
		{
			// Returns the most recent entry, or null when no match has been recorded.
			if (_undoStepsForMatches.Count > 0)
			{
				return _undoStepsForMatches[_undoStepsForMatches.Count - 1];
			}

			return null;
		}

		public void RemoveUndoStepForLastMatch()
		{
			// Callers must make sure the list is not empty, for example by checking
			// GetUndoStepForLastMatch first, because RemoveAt(-1) throws on an empty list.
			_undoStepsForMatches.RemoveAt(_undoStepsForMatches.Count - 1);
		}

		public void								RemoveOldShapeLink()
		{
			// Remove one shapelink that is stale.  Could be due to an undo or redo action.  Will only match the first found.
			ShapeLink toRemove = null;

			foreach (ShapeLink shapeLink in shapeLinks)
			{
				// Don't count the ones marked "locked", locked means it was locked in BUT likely will be deleted by this thing...
				if (!shapeLink.locked)
				{
					GameObject replayShapeFromCanvas = ReplayerShapeCanvas.GetExistingShapeFromCanvasById(shapeLink.replayShapeId);
					GameObject userShapeFromCanvas = ShapeManager.Instance.shapeCanvas.GetExistingShapeFromCanvasById(shapeLink.userShapeId);

					// A link is stale when its replay shape is gone, or when the current step is a
					// delete being undone and the user shape is gone. Only the first such link is
					// removed per call.
					if ((replayShapeFromCanvas == null) || ((CurrentReplayerState.actionType == UndoRedoType.undo_delete) && (userShapeFromCanvas == null)))
					{
						toRemove = shapeLink;
						break;
					}
				}
			}

			if (toRemove != null)
			{
				shapeLinks.Remove(toRemove);
			}
		}

		public void								RemoveAllDeletedShapeLinks()
		{
			// Iterates backwards so that RemoveAt does not shift the indexes still to be visited.
			for (int i = shapeLinks.Count - 1; i >= 0; i--)
			{
				ShapeLink shapeLink = shapeLinks[i];

				// Skip shapes that were not added by the user.
				if (!shapeLink.locked)
				{
					GameObject replayShapeFromCanvas = ReplayerShapeCanvas.GetExistingShapeFromCanvasById(shapeLink.replayShapeId);
					GameObject userShapeFromCanvas = ShapeManager.Instance.shapeCanvas.GetExistingShapeFromCanvasById(shapeLink.userShapeId);

					// Same staleness test as RemoveOldShapeLink, except that the
					// missing-user-shape case applies to undo_add, and every matching link is
					// removed rather than only the first.
					if ((replayShapeFromCanvas == null) || ((CurrentReplayerState.actionType == UndoRedoType.undo_add) && (userShapeFromCanvas == null)))
					{
						shapeLinks.RemoveAt(i);
					}
				}
			}
		}

		#endregion learn
		#region events

		public float							AnimationTime { get; private set; }

		private void Awake()
		{
			if (Instance != null)
			{
				// Destroys only this component, not its GameObject, and returns so the existing
				// Instance is kept.
				Destroy(this);
				return;
			}

			Instance = this;

			// The multiplier must be set before the first Update, because StepTime depends on it.
			StepTimeMultiplier = ReplayUIUnit.GetStepTimeMultiplier(0.5f);
		}

		private void Start()
		{
			// The replay canvas lives under a separate "Design Replayer" GameObject owned by this
			// manager.
			display = new GameObject("Design Replayer").AddComponent<DesignDisplay>();
		}

		private void Update()
		{
			#region Replayer Updates

			if (IsPlaying)
			{
				// AnimationTime only grows here. While it stays within StepTime, AnimationLock is
				// held so other code can wait for the step animation to finish.
				AnimationTime += Time.deltaTime;
			
				ReplayerUIManager.UpdateReplaySlider();

				if (AnimationTime > StepTime)
				{
					AnimationLock = false;

					//If designAction == showReplay, then auto-play, not just waiting for animation to end to set flag
					if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay && HasNextStep())
					{
						// In showReplay mode, playback moves to the next step automatically once
						// the lock is released. In other modes, releasing the lock only marks the
						// animation as finished.
						NextStep(true);
					}
				}
				else
				{
					AnimationLock = true;
				}
			}

			#endregion Replayer Updates

			#region Learn Updates

			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
			{
				if (HasLoadedAndInitialized && (_finished == false))
				{
					bool showHighlight = ShowHighlight();

					if (showHighlight == false)
					{
						HighlightManager.Instance.HideHighlight();
					}

					// Throttles this diagnostic log to at most one entry every 3 seconds of game
					// time.
					if (Time.time > _lastUpdateLog + 3.0f)
					{
						bool willAutoCheck = _interimDisplay == string.Empty && (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay) && CurrentReplayerState != null && ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.None;
						Debug.LogFormat("PRO: Update() willAutoCheck = {0}, _interimDisplay = {1}, CurrentReplayerState.actionType = {2}, currentShapeAction = {3}", willAutoCheck, _interimDisplay, (CurrentReplayerState == null) ? "null" : CurrentReplayerState.actionType.ToString(), ShapeManager.Instance.currentShapeAction.ToString());
						_lastUpdateLog = Time.time;
					}
				}
			}

			// The learn step is checked only when every gate passes: auto-stepping is on, loading
			// has finished, the editor is enabled, the session is not finished, no interim display
			// is showing, the current step is not a viewpoint change, the mode is matchReplay, and
			// the user is not in the middle of a shape action.
			if (shouldAutoStep && HasLoadedAndInitialized && ShapeManager.Instance.isEditorEnabled && (CurrentReplayerState != null) && _finished == false && _interimDisplay == string.Empty && (CurrentReplayerState != null) && (CurrentReplayerState.actionType != UndoRedoType.undo_view_point) && (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay) && (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.None))
			{
				CheckLearnStep();
			}

			#endregion Learn Updates
		}
		#endregion events

		public void SetupReplay(string designUid)
		{
			if (string.IsNullOrEmpty(designUid))
			{
				// An empty uid aborts before any state is reset, so the previous session's values
				// stay as they are.
				Debug.LogError("SetupReplay with empty design uid");
				return;
			}

			ShapeManager.Instance.ShowLoadingIndicator(false);

			alteredSteps            = false;

			_reportedStep = -1;

			_mistakes = 0;
			_mistakesThisStep = 0;

			_numStepActions         = 0;
			
			lives = startingLives;

			_startTime = Time.time;
			_stepStartTime = Time.time;

			shapeLinks.Clear();
			_undoStepsForMatches.Clear();

			// Cleared so that the learn checks in Update stay idle until the new design has
			// finished loading.
			HasLoadedAndInitialized = false;

			_showingFeedback = false;

			// Falls back to DateTime.MinValue when DesignManager does not know the uid, and that
			// value is then passed to DisplayDesign.
			DateTime designDateGet = DateTime.MinValue;

			DesignInfo thisDesign;

			thisDesign = DesignManager.Instance.GetDesign(designUid);

			if (thisDesign != null)
			{
				designDateGet = thisDesign.modificationDate;
			}

			_finished = false;

			// Loading continues asynchronously, with InitUIPage passed as the callback for when
			// the display is ready.
			display.DisplayDesign(designUid, designDateGet, -1, false, InitUIPage, true, false);
		}

		public bool LearnModeInProgress()
		{
			return DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay && HasLoadedAndInitialized == true && _finished == false;
		}

		#region Event Processing

		public bool								HasLoadedAndInitialized { get; private set; }

		public bool								HasActedThisStep { get; private set; }

		#endregion Event Processing

		public bool ShapeIsFromLearnCanvas(ViewShape view)
		{
			// Only the two replay load reasons count, so shapes are never treated as learn-canvas
			// shapes in ordinary editing.
			bool isCorrectDesignType	= DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay || DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay;

			bool isFromLearnCanvas		= display != null
				&& ReplayerShapeCanvas != null
				&& view.transform.root == ReplayerShapeCanvas.transform;

			return isCorrectDesignType && isFromLearnCanvas;
		}

		public bool UidIsAuthorLoading(string uid)
		{
			return AuthorCharacter != null && AuthorCharacter.loadingUids != null && AuthorCharacter.loadingUids.Contains(uid);
		}

		public bool HasComments()
		{
			// True when any step already applied, not a future one, is a comments step.
			return ReplayerShapeCanvas.undoStates.Where(x => x.actionType == UndoRedoType.undo_comments).Count() > 0;
		}

		public bool CameraAtAuthorView(float threshold)
		{
			// Position score is 100 minus the world distance, clamped to the range 0 to 100. For
			// example, a camera 10 units away scores 90.
			float posSimilarity = Mathf.Clamp(100 - Vector3.Distance(CurrentReplayerState.cameraPos, ReferenceManagerSplash.Instance.editorShapesCamera.transform.position), 0, 100);
			// Direction is compared as the distance between Euler angle vectors divided by 180.
			// For example, an 18-degree difference on one axis gives 0.1, which scores 90, so the
			// average with the position score is 90 and is compared against the threshold.
			float rawDirSimilarity = Vector3.Distance(CurrentReplayerState.cameraDir, ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles) / 180;
			float dirSimilarity = Mathf.Clamp(100f - rawDirSimilarity * 100, 0, 100f);

			return ((posSimilarity + dirSimilarity) / 2f) > threshold;
		}

		public void SetCameraToAuthorView()
		{
			if (CurrentReplayerState == null)
			{
				return;
			}

			MoveCamera(CurrentReplayerState.cameraPos, CurrentReplayerState.cameraDir, null);

			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
			{
				// Reads the cached field rather than the lazy property, so the UI manager must
				// already have been created.
				_replayerUIManager.GetLearnUI().cameraButtonHighlight.SetActive(false);
			}
		}

		public void UpdateViewPoint()
		{
			// Overwrites the current step's stored camera with the live editor camera and flags
			// the steps as edited through alteredSteps.
			CurrentReplayerState.cameraPos = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
			CurrentReplayerState.cameraDir = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;
			alteredSteps = true;
		}

		public void ClearCommentCameraData()
		{
			if (CurrentReplayerState.actionType == UndoRedoType.undo_comments)
			{
				// Only comments steps are affected. Their camera data is set to zero vectors and
				// the steps are flagged as edited.
				CurrentReplayerState.cameraPos	= Vector3.zero;
				CurrentReplayerState.cameraDir	= Vector3.zero;
				alteredSteps = true;
			}
		}

		public void LoadProTraining()
		{
			// Loads the active challenge's template design into the replayer, then opens the
			// editor in the "Create" context for that challenge's module.
			SetupReplay(ChallengeManager.Instance.activeChallenge.templateDesignUID);
			DesignManager.Instance.StartGoToEditor("Create", null, false, ChallengeManager.Instance.activeChallenge.module, false);
		}

		public void CheckGroupStatus(out bool addingToGroup, out ViewShape viewShapeToChange)
		{
			// Both outputs start as "no change needed". Only one of the exits below sets them.
			addingToGroup			= false;
			viewShapeToChange		= null;
			// The first map records which user group UID each replay group UID was first matched
			// to. The second counts the linked replay shapes seen in each replay group.
			Dictionary<string, string> groupKingMap = new Dictionary<string, string>();
			Dictionary<string, int> groupCountMap = new Dictionary<string, int>();
			List<int> shapeIDsAlreadyInGroup = new List<int>();

			foreach (var shapeState in CurrentReplayerState.shapeStatesList)
			{
				var shape				= shapeState.GetRelatedShapeGameObjectFromCanvas();

				if (shape != null)
				{
					ViewShape shapeToCheck = shape.GetComponent<ViewShape>();
					var modelShapeToCheck = shapeToCheck.dataModelShape.modelBase;
					ShapeLink shapeLink = shapeLinks.Where(x => x.replayShapeId == modelShapeToCheck.shapeID).FirstOrDefault();
					
					if (shapeLink != null)
					{
						GameObject userShapeGameObject = ShapeManager.Instance.shapeCanvas.GetExistingShapeFromCanvasById(shapeLink.userShapeId);

						if (userShapeGameObject == null)
						{
							Debug.LogError("UserShape is null for shape ID " + shapeLink.userShapeId + " replay shape id " + shapeLink.replayShapeId);
						}
						else
						{
							ViewShape userShapeFromReplayShape = userShapeGameObject.GetComponent<ViewShape>();

							// Ungrouped pairs on both sides need nothing and are skipped.
							if (modelShapeToCheck.groupUID != "" || userShapeFromReplayShape.dataModelShape.modelBase.groupUID != "")
							{
								if (modelShapeToCheck.groupUID != "")
								{
									bool userShapeIsSelected = ShapeManager.Instance.selectedShapes.Contains(userShapeGameObject);

									// When the replay shape is grouped, its linked user shape must
									// be grouped and also selected. Otherwise that user shape is
									// the one the user still needs to add.
									if (userShapeFromReplayShape.dataModelShape.modelBase.groupUID == "" || !userShapeIsSelected)
									{
										addingToGroup = true;
										viewShapeToChange = userShapeFromReplayShape;
										break;
									}

									shapeIDsAlreadyInGroup.Add(shapeLink.userShapeId);

									if (!groupKingMap.ContainsKey(modelShapeToCheck.groupUID))
									{
										groupKingMap.Add(modelShapeToCheck.groupUID, userShapeFromReplayShape.dataModelShape.modelBase.groupUID);
										groupCountMap.Add(modelShapeToCheck.groupUID, 1);
									}
									else
									{
										groupCountMap[modelShapeToCheck.groupUID] += 1;
										// A later member of the same replay group whose user
										// counterpart sits in a different user group is flagged,
										// unless that replay shape is its group's king.
										if (groupKingMap[modelShapeToCheck.groupUID] != userShapeFromReplayShape.dataModelShape.modelBase.groupUID && !modelShapeToCheck.isGroupKing)
										{
											addingToGroup = true;
											viewShapeToChange = userShapeFromReplayShape;
											break;
										}
									}
								}
								else
								{
									// Covers a replay shape with no group whose user counterpart
									// is grouped.
									bool userShapeIsPartofGroupWihoutReplayCounterpart = false;

									foreach (var shapeStateTemp in CurrentReplayerState.shapeStatesList)
									{
										var shapeTemp = shapeStateTemp.GetRelatedShapeGameObjectFromCanvas();

										if (shapeTemp != null)
										{
											var shapeToCheckTemp = shapeTemp.GetComponent<ViewShape>();

											if (shapeToCheckTemp.dataModelShape.modelBase.groupUID != string.Empty)
											{
												userShapeIsPartofGroupWihoutReplayCounterpart = true;
												break;
											}
										}
									}

									// A single selected shape next to a grouped replay shape
									// counts as an ordinary group addition, so nothing is flagged.
									// In every other case the user shape must change its group.
									if (ShapeManager.Instance.selectedShapes.Count == 1 && userShapeIsPartofGroupWihoutReplayCounterpart)
									{
										// Do nothing since this just needs to be a regular group addition and not a change to its group.
									}
									else
									{
										viewShapeToChange = userShapeFromReplayShape;
										break;
									}
								}
							}
						}
					}
				}
			}

			// A shape flagged in the first pass takes priority, and the count check below is
			// skipped.
			if (viewShapeToChange != null)
			{
				return;
			}

			foreach (KeyValuePair<string, string> entry in groupKingMap)
			{
				int replayShapeGroupCount = groupCountMap[entry.Key];
				int userShapeGroupCount = 0;

				foreach (GameObject gameObjectShape in ShapeManager.Instance.shapeCanvas.ShapesInCanvas)
				{
					ViewShape shape = gameObjectShape.GetComponent<ViewShape>();

					// Counts user canvas shapes in the mapped user group, leaving out
					// boolean-merged shapes. Any such shape that was not linked during the first
					// pass is an extra member and is returned immediately.
					if (shape.dataModelShape.modelBase.groupUID != "" && shape.dataModelShape.modelBase.groupUID == entry.Value && shape.dataModelShape.modelBase.wasMergedByBoolean == false)
					{
						userShapeGroupCount += 1;

						if (!shapeIDsAlreadyInGroup.Contains(shape.dataModelShape.modelBase.shapeID))
						{
							viewShapeToChange = shape;
							return;
						}
					}
				}

				// For example, a replay group with 3 linked shapes whose user group holds 3 or
				// fewer shapes still reports addingToGroup as true.
				if (replayShapeGroupCount >= userShapeGroupCount)
				{
					addingToGroup = true;
				}
			}
		}

		[Obsolete("This method has known issue that only adds one boolean result, if boolean has multiple result, this logic blocks will faill and only add one, use GeneratedBooleanShapes instead.")]
		public void GeneratedBooleanShape(int shapeID)
		{
			if (HasLoadedAndInitialized && CurrentReplayerState != null && CurrentReplayerState.actionType == UndoRedoType.boolean_change && correctBoolean == true)
			{
				// Links the given user shape ID to the first shape in the current step that was
				// not merged by the boolean, using the same user-then-replay argument order as
				// ShapeLink elsewhere.
				var generatedShape = CurrentReplayerState.shapeStatesList.Where(x => x.ExtractBufferToDataModelShape().modelBase.wasMergedByBoolean == false).FirstOrDefault();

				if (generatedShape != null)
				{
					int replayShapeID = generatedShape.ExtractBufferToDataModelShape().modelBase.shapeID;

					shapeLinks.Add(new ShapeLink(shapeID, replayShapeID));
				}
			}
		}

		public void GeneratedBooleanShapes(DesignEditorState mainCanvasBooleanChangeState)
		{
			// Every guard must pass: loading has finished, the replay step is a boolean change,
			// the user's boolean was marked correct, and the main-canvas state is also a boolean
			// change.
			if (!HasLoadedAndInitialized)
			{
				return;
			}

			if (CurrentReplayerState == null)
			{
				return;
			}

			if (CurrentReplayerState.actionType != UndoRedoType.boolean_change)
			{
				return;
			}

			if (correctBoolean != true)
			{
				return;
			}

			if (mainCanvasBooleanChangeState.actionType != UndoRedoType.boolean_change)
			{
				return;
			}

			// order by shape id
			var booleanResultReplayerShapeStates = CurrentReplayerState.shapeStatesList.Where(x => x.ExtractBufferToDataModelShape().modelBase.booleanMaster != BooleanMasterType.NONE).ToList().OrderBy(x => x.shapeID).ToList();
			var booleanResultMainCanvasShapeStates = mainCanvasBooleanChangeState.shapeStatesList.Where(x => x.ExtractBufferToDataModelShape().modelBase.booleanMaster != BooleanMasterType.NONE).ToList().OrderBy(x => x.shapeID).ToList();

			// Results are paired by their position after sorting by ID. For example, replay
			// results 12 and 15 with user results 40 and 41 give the links 40 to 12 and 41 to 15.
			// Extra user results are ignored.
			for (int index = 0; index < booleanResultReplayerShapeStates.Count; index++)
			{
				if (index >= booleanResultMainCanvasShapeStates.Count)
				{
					// If the user produced fewer boolean results than the replay, this logs and
					// stops, keeping the links already made.
					Debug.LogError("[ReplayManager]: boolean result out of bound, skipped...");
					return;
				}

				var tempReplayerShapeState = booleanResultReplayerShapeStates[index];
				var tempMainCanvasShapeState = booleanResultMainCanvasShapeStates[index];

				var existingShapeLinks = shapeLinks.Where(x => x.userShapeId == tempMainCanvasShapeState.shapeID).ToList();

				if(existingShapeLinks.Count == 0)
				{
					shapeLinks.Add(new ShapeLink(tempMainCanvasShapeState.shapeID, tempReplayerShapeState.shapeID));
				}
				else
				{
					// Instead of adding a duplicate, every existing link for this user shape is
					// repointed to the new pair.
					foreach(ShapeLink shapeLink in existingShapeLinks)
					{
						shapeLink.userShapeId = tempMainCanvasShapeState.shapeID;
						shapeLink.replayShapeId = tempReplayerShapeState.shapeID;
					}
					Debug.Log("[ReplayManager]: found existing ShapeLinks, replaced all...");
				}
			}
		}

		public void SnapShapeToMatchPosition(GameObject shape)
		{
			if (CurrentReplayerState.shapeStatesList == null || CurrentReplayerState.shapeStatesList.Count == 0)
			{
				Debug.LogError("Trying to snap a shape to match it's replay counterpart, but no shape exists in undo history");
				return;
			}

			// Takes the position of the step's first shape at time 0, applies it at the editor's
			// current time, and then re-evaluates the view so the move shows on screen.
			var shapePosition = CurrentReplayerState.shapeStatesList[0].ExtractBufferToDataModelShape().GetPosition(0f);
			shape.GetComponent<ViewShape>().dataModelShape.SetPosition(ShapeManager.Instance.CurrentTime, shapePosition);
			shape.GetComponent<ViewShape>().EvaluateShape(ShapeManager.Instance.CurrentTime, false, false, false);
		}

		private void HideAllHighlights()
		{
			// Shapes on the replay canvas only lose their outline, through RemoveHighlightOnly.
			foreach (GameObject g in ReplayerShapeCanvas.ShapesInCanvas)
			{
				ViewShape vs = g.GetComponent<ViewShape>();

				if (vs != null)
				{
					vs.RemoveHighlightOnly();
				}
			}

			foreach (GameObject g in ShapeManager.Instance.shapeCanvas.ShapesInCanvas)
			{
				ViewShape vs = g.GetComponent<ViewShape>();

				if (vs != null && vs.dataModelShape.modelBase.wasMergedByBoolean == false)
				{
					// Unmerged user shapes get the full RemoveHighlight call.
					vs.RemoveHighlight();
				}
				else if (vs != null)
				{
					// This makes sure that there isn't an outline for a shape is in the process of becoming merged by a boolean operation.  Logic was only removing highlights so this ended being orphaned.
					vs.RemoveHighlightOnly();
				}
			}
		}
	}
}
