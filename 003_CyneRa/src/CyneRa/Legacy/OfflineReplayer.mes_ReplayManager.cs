/*
 * Runs the step-by-step replay of a recorded design, comparing what the user does with the current
 * replay step. ActionMade links each shape the user creates to a replay shape in shapeLinks, then
 * gates a call to CheckLearnStep, which scores the step and on a pass calls ShowFeedback;
 * FeedbackComplete then moves to the next step or to ShowFinish. A failed action goes through
 * ShowTryAgain, which TryAgainRewindTime or TryAgainFeedbackComplete later resolve.
 * _showingFeedback is shared by these paths: while it is set, scoring and counted try-agains are
 * refused, so each feedback round must be closed before the next. HighlightHandle and
 * GetIndicatorDirection pick a precision handle to highlight from an action axis and the selection
 * controls' right and up vectors, while InitUIPage, MoveCamera and SetLearnShapePack set up the
 * camera, the UI and the shape category.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using DG.Tweening;
using DG.Tweening.Core;
using DataModel;
using CyneRa.Utilities;
using UnityEngine;

namespace CyneRa.Legacy
{
	public partial class ReplayManager : MonoBehaviour
	{
		/// <summary>
		/// Chooses which precision handle to highlight for a transform step. Only the first nonzero
		/// component of axis is used, in x, y, z order; the selection controls' right vector is
		/// tried before its up vector, and whichever has a nonzero component on that world axis
		/// selects a Right/Left or an Up/Down handle. Returns false when neither vector has a
		/// component on the axis; an all-zero axis highlights nothing and still returns true.
		/// </summary>
		bool HighlightHandle(UndoRedoType actionType, Vector3 axis, Vector3 direction)
		{
			bool success = true;

			// For UndoRedoType.scale the enum name gives "PrecisionscaleHandle", and a side such
			// as "Right" is appended below.
			string prefixName = "Precision" + actionType + "Handle";

			if (axis.x != 0)
			{
				if (ShapeManager.Instance.selectionControlsRightNormalised.x != 0)
				{
					bool isForwardAxis;
					bool isForwardAnim;

					// The return value is not used; this branch has already ruled out both zero
					// cases (axis.x and the right component are nonzero), so the out flags come
					// from one of GetIndicatorDirection's sign cases.
					GetIndicatorDirection(axis.x, direction.x,
						ShapeManager.Instance.selectionControlsRightNormalised.x, out isForwardAxis,
						out isForwardAnim);

					// When isForwardAxis holds, the side follows the sign of the right component:
					// positive picks Right and negative picks Left; otherwise the opposite side is
					// picked.
					if (isForwardAxis)
					{
						if (ShapeManager.Instance.selectionControlsRightNormalised.x > 0)
							HighlightManager.Instance.Highlight(prefixName + "Right", false, !isForwardAnim,
								false, actionType == UndoRedoType.scale);
						else
							HighlightManager.Instance.Highlight(prefixName + "Left", false,
								actionType == UndoRedoType.scale ? !isForwardAnim : isForwardAnim, false,
								actionType == UndoRedoType.scale);
					}
					else
					{
						if (ShapeManager.Instance.selectionControlsRightNormalised.x > 0)
							HighlightManager.Instance.Highlight(prefixName + "Left", false, isForwardAnim,
								actionType == UndoRedoType.scale);
						else
							HighlightManager.Instance.Highlight(prefixName + "Right", false, isForwardAnim,
								actionType == UndoRedoType.scale);
					}
				}
				else if (ShapeManager.Instance.selectionControlsUpNormalised.x != 0)
				{
					bool isForwardAxis;
					bool isForwardAnim;

					GetIndicatorDirection(axis.x, direction.x,
						ShapeManager.Instance.selectionControlsUpNormalised.x, out isForwardAxis,
						out isForwardAnim);

					if (isForwardAxis)
					{
						if (ShapeManager.Instance.selectionControlsUpNormalised.x > 0)
							HighlightManager.Instance.Highlight(prefixName + "Up", false, isForwardAnim,
								actionType == UndoRedoType.scale);
						else
							HighlightManager.Instance.Highlight(prefixName + "Down", false, isForwardAnim,
								actionType == UndoRedoType.scale);
					}
					else if (ShapeManager.Instance.selectionControlsUpNormalised.x > 0)
					{
						HighlightManager.Instance.Highlight(prefixName + "Down", false, !isForwardAnim,
							false, actionType == UndoRedoType.translate);
					}
					else
					{
						HighlightManager.Instance.Highlight(prefixName + "Up", false, !isForwardAnim,
							false, actionType == UndoRedoType.translate);
					}
				}
				else
				{
					// Neither control vector runs along this axis, so no handle can be mapped and
					// the caller gets false.
					success = false;
				}
			}
			else if (axis.y != 0)
			{
				// The y and z branches repeat the x logic on their own component of axis,
				// direction and the two control vectors.
				if (ShapeManager.Instance.selectionControlsRightNormalised.y != 0)
				{
					bool isForwardAxis;
					bool isForwardAnim;

					GetIndicatorDirection(axis.y, direction.y,
						ShapeManager.Instance.selectionControlsRightNormalised.y, out isForwardAxis,
						out isForwardAnim);

					if (isForwardAxis)
					{
						if (ShapeManager.Instance.selectionControlsRightNormalised.y > 0)
							HighlightManager.Instance.Highlight(prefixName + "Right", false, !isForwardAnim,
								false, actionType == UndoRedoType.scale);
						else
							HighlightManager.Instance.Highlight(prefixName + "Left", false, !isForwardAnim,
								false, actionType == UndoRedoType.scale);
					}
					else
					{
						if (ShapeManager.Instance.selectionControlsRightNormalised.y > 0)
							HighlightManager.Instance.Highlight(prefixName + "Left", false, isForwardAnim,
								actionType == UndoRedoType.scale);
						else
							HighlightManager.Instance.Highlight(prefixName + "Right", false, isForwardAnim,
								actionType == UndoRedoType.scale);
					}
				}
				else if (ShapeManager.Instance.selectionControlsUpNormalised.y != 0)
				{
					bool isForwardAxis;
					bool isForwardAnim;

					GetIndicatorDirection(axis.y, direction.y,
						ShapeManager.Instance.selectionControlsUpNormalised.y, out isForwardAxis,
						out isForwardAnim);

					if (isForwardAxis)
					{
						if (ShapeManager.Instance.selectionControlsUpNormalised.y > 0)
							HighlightManager.Instance.Highlight(prefixName + "Up", false,
								actionType == UndoRedoType.scale ? isForwardAnim : !isForwardAnim,
								actionType == UndoRedoType.scale, false);
						else
							HighlightManager.Instance.Highlight(prefixName + "Down", false, isForwardAnim,
								actionType == UndoRedoType.scale, false);
					}
					else if (ShapeManager.Instance.selectionControlsUpNormalised.y > 0)
					{
						HighlightManager.Instance.Highlight(prefixName + "Down", false, !isForwardAnim,
							false, actionType == UndoRedoType.translate);
					}
					else
					{
						HighlightManager.Instance.Highlight(prefixName + "Up", false, !isForwardAnim,
							false, actionType == UndoRedoType.translate);
					}
				}
				else
				{
					success = false;
				}
			}
			else if (axis.z != 0)
			{
				if (ShapeManager.Instance.selectionControlsRightNormalised.z != 0)
				{
					bool isForwardAxis;
					bool isForwardAnim;

					GetIndicatorDirection(axis.z, direction.z,
						ShapeManager.Instance.selectionControlsRightNormalised.z, out isForwardAxis,
						out isForwardAnim);

					if (isForwardAxis)
					{
						if (ShapeManager.Instance.selectionControlsRightNormalised.z > 0)
							HighlightManager.Instance.Highlight(prefixName + "Right", false, !isForwardAnim,
								false, actionType == UndoRedoType.scale);
						else
							HighlightManager.Instance.Highlight(prefixName + "Left", false, !isForwardAnim,
								false, actionType == UndoRedoType.scale);
					}
					else
					{
						if (ShapeManager.Instance.selectionControlsRightNormalised.z > 0)
							HighlightManager.Instance.Highlight(prefixName + "Left", false, isForwardAnim,
								actionType == UndoRedoType.scale);
						else
							HighlightManager.Instance.Highlight(prefixName + "Right", false, isForwardAnim,
								actionType == UndoRedoType.scale);
					}
				}
				else if (ShapeManager.Instance.selectionControlsUpNormalised.z != 0)
				{
					bool isForwardAxis;
					bool isForwardAnim;

					GetIndicatorDirection(axis.z, direction.z,
						ShapeManager.Instance.selectionControlsUpNormalised.z, out isForwardAxis,
						out isForwardAnim);

					if (isForwardAxis)
					{
						if (ShapeManager.Instance.selectionControlsUpNormalised.z > 0)
							HighlightManager.Instance.Highlight(prefixName + "Up", false, isForwardAnim,
								actionType == UndoRedoType.scale);
						else
							HighlightManager.Instance.Highlight(prefixName + "Down", false, isForwardAnim,
								actionType == UndoRedoType.scale);
					}
					else if (ShapeManager.Instance.selectionControlsUpNormalised.z > 0)
					{
						HighlightManager.Instance.Highlight(prefixName + "Down", false, !isForwardAnim,
							false, actionType == UndoRedoType.translate);
					}
					else
					{
						HighlightManager.Instance.Highlight(prefixName + "Up", false, !isForwardAnim,
							false, actionType == UndoRedoType.translate);
					}
				}
				else
				{
					success = false;
				}
			}

			return success;
		}

		/// <summary>
		/// Derives two flags from signs: indicatorAxisValue is the control vector's component,
		/// axisValue the action axis component and axisDir the movement along it. Both outputs
		/// default to true and are returned unchanged, with false, when either of the first two
		/// values is zero. Example: indicator 0.7, axis 1, dir -2 gives both flags false; indicator
		/// 0.7, axis -1, dir 3 gives isForwardAxis false and isForwardAnim true.
		/// </summary>
		bool GetIndicatorDirection(float axisValue, float axisDir, float indicatorAxisValue, out bool isForwardAxis,
			out bool isForwardAnim)
		{
			isForwardAxis = true;
			isForwardAnim = true;

			if (indicatorAxisValue == 0) return false;

			if (axisValue == 0) return false;

			if (indicatorAxisValue > 0 && axisValue > 0)
			{
				// With the 0.0001 threshold a direction of exactly zero falls into this first
				// branch, the same as a negative one.
				if (axisDir < 0.0001f)
				{
					isForwardAxis = false;
					isForwardAnim = false;
				}
				else
				{
					isForwardAxis = true;
					isForwardAnim = true;
				}

				return true;
			}

			if (indicatorAxisValue > 0 && axisValue < 0)
			{
				if (axisDir < 0.0001f)
				{
					isForwardAxis = true;
					isForwardAnim = false;
				}
				else
				{
					isForwardAxis = false;
					isForwardAnim = true;
				}

				return true;
			}

			// A negative indicator with a positive axis yields the same flags as the
			// positive/positive case.
			if (indicatorAxisValue < 0 && axisValue > 0)
			{
				if (axisDir < 0.0001f)
				{
					isForwardAxis = false;
					isForwardAnim = false;
				}
				else
				{
					isForwardAxis = true;
					isForwardAnim = true;
				}

				return true;
			}

			if (indicatorAxisValue < 0 && axisValue < 0)
			{
				// With both values negative the test flips to greater than -0.0001, so a zero
				// direction here gives isForwardAxis false and isForwardAnim true.
				if (axisDir > -0.0001f)
				{
					isForwardAxis = false;
					isForwardAnim = true;
				}
				else
				{
					isForwardAxis = true;
					isForwardAnim = false;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Maps a step's action to the shape UI icon; only scale and rotate have one, and every
		/// other action gives ShapeUIType.None.
		/// </summary>
		ShapeUIType ShapeUITypeByAction(UndoRedoType actionType)
		{
			switch (actionType)
			{
				case UndoRedoType.scale:
					return ShapeUIType.ScaleIcon;
				case UndoRedoType.rotate:
					return ShapeUIType.RotateIcon;
				default:
					return ShapeUIType.None;
			}
		}

		/// <summary>
		/// Moves the editor camera to a world position and Euler rotation, optionally mirroring the
		/// pose on an author camera object; the callback is handed on to the camera orbit's
		/// MoveCamera.
		/// </summary>
		public void MoveCamera(Vector3 pos, Vector3 dir, TweenCallback callback = null)
		{
			if (showAuthorCamera)
			{
				// The author camera is instantiated on first use and reused on later calls.
				if (_authorCameraObject == null)
				{
					_authorCameraObject = Instantiate(authorCameraPrefab);
				}

				_authorCameraObject.transform.position = pos;
				_authorCameraObject.transform.eulerAngles = dir;
			}

			// Any held mouse press is released before the camera move starts.
			DesktopInputManager.Instance.ReleaseMouseDown();
			EditorShapeCamOrbit.MoveCamera(pos, dir, callback);
		}

		/// <summary>
		/// Sets up the replayer once the displayed design has loaded. A failed display hides the
		/// loader and goes back without any replayer setup; otherwise the path depends on the
		/// design load reason.
		/// </summary>
		void InitUIPage(GameObject gObj)
		{
			if (display.state == DesignDisplay.State.Failed)
			{
				ShapeManager.Instance.HideLoadingIndicator();
				LoginManager.Instance.OnBackButtonClicked();
				return;
			}

			ShapeManager.Instance.ShowHideEditorSlidePanel(false);
			ShapeManager.Instance.HideLoadingIndicator();

			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
			{
				// The 1.0 multiplier leaves the design's camera position unchanged; position,
				// rotation and field of view are copied from the replayed design, and
				// CameraOrbit.UpdateInternalValues runs only after the transform has been set.
				float okButtonShowTime = 1.0f;
				ReferenceManagerSplash.Instance.editorShapesCamera.transform.localPosition =
					okButtonShowTime * ReplayerShapeCanvas.GetDesign().cameraPosition;
				ReferenceManagerSplash.Instance.editorShapesCamera.transform.localEulerAngles =
					ReplayerShapeCanvas.GetDesign().cameraRotation;
				ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = ReplayerShapeCanvas.GetDesign().cameraFOV;
				ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues(false);

				// For match replays the "Learn" category is built before the UI and score managers
				// are initialised and the start page is shown.
				SetLearnShapePack();

				ReplayerUIManager.InitReplayerUI();
				ReplayerScoreManager.InitReplayerScores();
				ReplayerUIManager.SetGlobalReplayerUI(true);
				ReplayerUIManager.SetReplayerUIPage(ReplayerUIPage.StartUI, true);
				EditorShapeCamOrbit.ActivateConstantRotation(0);
				MasterAudio.PlaySoundAndForget("ProTrainingIntro");
			}
			else
			{
				// Other load reasons skip the start page, initialise the grabber and go straight
				// to LoadAndRewindSteps.
				ReplayerUIManager.InitReplayerUI();
				ReplayerGrabberManager.InitReplayerGrabber();
				ReplayerUIManager.SetGlobalReplayerUI(true);

				LoadAndRewindSteps();
			}
		}

		/// <summary>
		/// Builds a "Learn" shape category from the meshes used by the displayed design and makes
		/// it current. It returns early when a "Learn" entry already exists, so a second call keeps
		/// the first list and leaves the current category untouched.
		/// </summary>
		public void SetLearnShapePack()
		{
			if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey("Learn")) return;

			var types = new List<string>();

			foreach (var s in display.displayedDesign.meshUIDList)
			{
				var mesh = MeshManager.Instance.GetMeshData(s);
				// The property pattern also rejects a null result, so unknown UIDs, text meshes
				// and generated meshes are all skipped.
				if (mesh is not { isText: false, isGenerated: false }) continue;

				// Each UID is kept once, in first-seen order.
				if (!types.Contains(s)) types.Add(s);
			}

			HandleSocialEvents.Instance.meshInCategoriesIds.Add("Learn", types);

			// The category in use is saved to _previousCategory before "Learn" replaces it.
			_previousCategory = UserSettings.Instance.currentCategory;
			UserSettings.Instance.currentCategory = "Learn";
			StartCoroutine(PopulateAssets.Instance.PopulateShapes(false, EnuDesignType.NoModule, true));

			if (ShapePanelManager.Instance) ShapePanelManager.Instance.RefreshUserCategories();
		}

		/// <summary>
		/// Drops the last recorded replay step and steps back. undoStates must not be empty, since
		/// on an empty list RemoveAt(-1) throws ArgumentOutOfRangeException; alteredSteps marks
		/// that the replay list has changed.
		/// </summary>
		public void DeleteCurrentStep()
		{
			ReplayerShapeCanvas.undoStates.RemoveAt(ReplayerShapeCanvas.undoStates.Count - 1);

			PrevStep(false, false, false);
			alteredSteps = true;
		}

		/// <summary>
		/// Waits one frame, then re-runs ActionMade with checkStep and force set, so the rewind
		/// branch is not deferred a second time.
		/// </summary>
		IEnumerator RetryActionCompleteInAFrame()
		{
			yield return null;

			ActionMade(true, UndoRedoType.rewind, true);
		}

		/// <summary>
		/// Handles each user action during a step: it may undo or defer the action, records links
		/// from the user's shapes to the replay's shapes, then decides whether the step passes or a
		/// try-again is shown. A link maps a user shapeID to a replay shapeID, where -1 means no
		/// replay shape matched.
		/// </summary>
		public void ActionMade(bool checkStep = false, UndoRedoType actionType = UndoRedoType.none,
			bool force = false)
		{
			if (CurrentReplayerState == null) return;

			// doRewindResend lets a checking call with no action type through on a chooseColour
			// step even while the replay canvas has a sequence queued; any other call in that
			// state is undone and ignored.
			var doRewindResend = checkStep && actionType == UndoRedoType.none &&
			                     CurrentReplayerState.actionType == UndoRedoType.chooseColour;
			if (ReplayerShapeCanvas.IsSequenceInQueue() && !doRewindResend)
			{
				ShapeManager.Instance.Undo();
				return;
			}
			else if (actionType == UndoRedoType.rewind && !force)
			{
				// An unforced rewind is retried next frame, so the counters below are only touched
				// by the forced retry.
				StartCoroutine(RetryActionCompleteInAFrame());
				return;
			}

			_numStepActions++;
			HasActedThisStep = true;

			Debug.LogFormat("PRO: ActionMade() checkStep = {0}, actionType = {1}, _numStepActions = {2}", checkStep,
				actionType, _numStepActions);

			// Only actions that create a shape add new links.
			if (actionType == UndoRedoType.addShape ||
			    actionType == UndoRedoType.addText ||
			    actionType == UndoRedoType.booleanUnion)
			{
				// Single selection: the new shape is compared with the step's first replay shape,
				// but only when the step itself is an add action. It matches on equal meshUID, on
				// any booleanUnion step, or on an addText step when both shapes are text; failing
				// that, CompareReplayAndSourceBooleanParentIds checks the createdByShapes parents
				// against the existing links.
				if (ShapeManager.Instance.selectedShapes.Count == 1)
				{
					int replayShapeId = -1;

					if (CurrentReplayerState.shapeStatesList != null && CurrentReplayerState.shapeStatesList.Count > 0)
					{
						if (CurrentReplayerState.actionType == UndoRedoType.addShape ||
						    CurrentReplayerState.actionType == UndoRedoType.addText ||
						    CurrentReplayerState.actionType == UndoRedoType.booleanUnion)
						{
							ViewShape myShape = ShapeManager.Instance.selectedShapes[0].GetComponent<ViewShape>();
							ViewShape replayShape = CurrentReplayerState.shapeStatesList[0].GetRelatedViewShapeFromCanvas();

							bool meshesMatch = myShape.dataModelShape.modelBase.meshUID ==
							                   replayShape.dataModelShape.modelBase.meshUID;

							// Two text shapes count as a match on an addText step even when their
							// mesh IDs differ.
							bool isTextStep = CurrentReplayerState.actionType == UndoRedoType.addText;
							bool isBothTextShapes = isTextStep && myShape.dataModelShape.modelBase.isText &&
							                        replayShape.dataModelShape.modelBase.isText;

							if (meshesMatch || CurrentReplayerState.actionType == UndoRedoType.booleanUnion ||
							    isBothTextShapes)
								replayShapeId = replayShape.dataModelShape.modelBase.shapeID;

							if (replayShapeId == -1)
							{
								var myParentIds = myShape.dataModelShape.modelBase.createdByShapes;
								var replayParentIds = replayShape.dataModelShape.modelBase.createdByShapes;

								if (CanvasBooleanHelper.CompareReplayAndSourceBooleanParentIds(myParentIds,
									    replayParentIds, in shapeLinks))
									replayShapeId = replayShape.dataModelShape.modelBase.shapeID;
							}
						}
					}

					// A link is stored even when nothing matched, holding -1, which makes the
					// existence check further down fail unless some replay shape state has shapeID
					// -1.
					if (ShapeManager.Instance.selectedShapes.Count >= 1)
					{
						shapeLinks.Add(new ShapeLink(ShapeManager.Instance.selectedShapes[0]
							.GetComponent<ViewShape>().dataModelShape.modelBase.shapeID, replayShapeId));
					}
				}
				else if (ShapeManager.Instance.selectedShapes.Count > 1 &&
				         ShapeManager.Instance.shapeCanvas.undoStates != null &&
				         ShapeManager.Instance.shapeCanvas.undoStates.Count > 0)
				{
					// Multiple selection: the user's last undo state is read, and the s-th
					// selected shape is paired with the s-th entry of its relatedShapeIDList, up
					// to the shorter of the two counts. Example: 3 selected shapes and 2 related
					// ids give s = 0 and 1 only.
					var lastSourceUndoState = ShapeManager.Instance.shapeCanvas.undoStates[
						ShapeManager.Instance.shapeCanvas.undoStates.Count - 1];

					int selectedShapeCount = ShapeManager.Instance.selectedShapes.Count;
					int relatedShapeIdCount = lastSourceUndoState.relatedShapeIDList == null
						? 0
						: Mathf.Min(lastSourceUndoState.relatedShapeIDList.Count, selectedShapeCount);

					for (int s = 0; s < relatedShapeIdCount; s++)
					{
						var myRelatedSourceId = lastSourceUndoState.relatedShapeIDList[s];

						// Only related ids already linked to a replay shape are followed;
						// FirstOrDefault takes the earliest link for that user id.
						var shapeLink = shapeLinks
							.Where(x => x.userShapeId == myRelatedSourceId)
							.FirstOrDefault();

						if (shapeLink != null)
						{
							if (CurrentReplayerState.shapeStatesList != null)
							{
								if (CurrentReplayerState.relatedShapeIDList != null)
								{
									var relatedReplayShapeIdCount = Mathf.Min(CurrentReplayerState.shapeStatesList.Count,
										CurrentReplayerState.relatedShapeIDList.Count);

									// Each replay related id equal to that link's replay id yields
									// a new link for the s-th selected shape, using mesh then
									// parent matching without the booleanUnion and text shortcuts;
									// on a non-add step the new link holds -1.
									for (int r = 0; r < relatedReplayShapeIdCount; r++)
									{
										if (CurrentReplayerState.relatedShapeIDList[r] ==
										    shapeLink.replayShapeId)
										{
											int replayShapeId = -1;

											if (CurrentReplayerState.actionType == UndoRedoType.addShape ||
											    CurrentReplayerState.actionType == UndoRedoType.addText ||
											    CurrentReplayerState.actionType == UndoRedoType.booleanUnion)
											{
												ViewShape myShape =
													ShapeManager.Instance.selectedShapes[s]
														.GetComponent<ViewShape>();
												ViewShape replayShape = CurrentReplayerState.shapeStatesList[r]
													.GetRelatedViewShapeFromCanvas();

												if (myShape.dataModelShape.modelBase.meshUID ==
												    replayShape.dataModelShape.modelBase.meshUID)
												{
													replayShapeId = CurrentReplayerState.shapeStatesList[r]
														.GetRelatedViewShapeFromCanvas().dataModelShape.modelBase
														.shapeID;
												}
												else
												{
													var myParentIds = myShape.dataModelShape.modelBase.createdByShapes;
													var replayParentIds = replayShape.dataModelShape.modelBase
														.createdByShapes;

													if (CanvasBooleanHelper.CompareReplayAndSourceBooleanParentIds(
														    myParentIds, replayParentIds,
														    in shapeLinks))
														replayShapeId =
															replayShape.dataModelShape.modelBase.shapeID;
												}
											}

											shapeLinks.Add(new ShapeLink(
												ShapeManager.Instance.selectedShapes[s].GetComponent<ViewShape>()
													.dataModelShape.modelBase.shapeID, replayShapeId));
										}
									}
								}
							}
						}
					}
				}
			}

			// Every selected shape must have a link, otherwise no step check happens; as above,
			// the earliest link for a user id wins.
			List<int> actedParentIds = new List<int>();

			// A step with no shapeStatesList can never be checked here.
			bool canCheckStep = CurrentReplayerState.shapeStatesList != null;

			foreach (var actedShape in ShapeManager.Instance.selectedShapes)
			{
				ViewShape myShape = actedShape.GetComponent<ViewShape>();

				var userShapeIdToCompare = myShape.dataModelShape.modelBase.shapeID;

				var shapeLink = shapeLinks
					.Where(x => x.userShapeId == userShapeIdToCompare)
					.FirstOrDefault();

				if (shapeLink == null)
				{
					canCheckStep = false;
					break;
				}

				var replayShapeId = shapeLink.replayShapeId;

				actedParentIds.Add(replayShapeId);
			}

			if (canCheckStep)
			{
				// Each linked replay id must appear among the current step's shape states. An
				// empty selection passes both loops.
				foreach (var id in actedParentIds)
				{
					if (!CurrentReplayerState.shapeStatesList.Exists(x => x.shapeID == id))
					{
						canCheckStep = false;
						break;
					}
				}
			}

			// Short-circuit evaluation means CheckLearnStep, with its feedback side effects, only
			// runs when checkStep and all link checks pass.
			bool didAdvance = checkStep && canCheckStep && CheckLearnStep();

			Debug.LogFormat("PRO:  ActionMade() Did we advance? {0}", didAdvance ? "YES" : "NO");

			bool shouldTriggerImplicitTryAgain = false;

			// A chooseColour action that does not advance gets no try-again. _mistakesThisStep is
			// reset only when no try-again was triggered, that is after an advance or any
			// chooseColour action.
			if (!didAdvance && actionType != UndoRedoType.chooseColour)
			{
				ShowTryAgain(true);
				shouldTriggerImplicitTryAgain = true;
			}

			if (!shouldTriggerImplicitTryAgain)
			{
				_mistakesThisStep = 0;
			}
		}

		/// <summary>
		/// Scores the current step and starts feedback on a pass. Returns false once finished, with
		/// no step, while feedback is showing, or when the score is not strictly above
		/// autoStepThreshold; with a threshold of 0.8, a score of 0.8 fails and 0.81 passes.
		/// </summary>
		public bool CheckLearnStep()
		{
			if (_finished) return false;
			if (CurrentReplayerState == null) return false;

			float score, ignoreColourScore;
			// The same call also returns the score with colour left out, in ignoreColourScore.
			score = ReplayerScoreManager.GetScoreBasedOnAction(CurrentReplayerState.actionType, out ignoreColourScore);

			if (CurrentReplayerState.actionType == UndoRedoType.chooseColour ||
			    CurrentReplayerState.actionType == UndoRedoType.addShape)
			{
				// Once colourChosen is set, chooseColour and addShape steps are judged on the
				// colour-free score.
				if (colourChosen) score = ignoreColourScore;
			}

			var didPass = score > autoStepThreshold && !_showingFeedback;

			// Logging is throttled to once every 3 seconds, but a pass is always logged.
			if (Time.time > _lastScoreCheckLog + 3.0f || didPass)
			{
				Debug.LogFormat("PRO: CheckLearnStep() didPass = {0}, score = {1}, scoreIgnoringColour = {2}", didPass,
					score, ignoreColourScore);
				_lastScoreCheckLog = Time.time;
			}

			if (!(score > autoStepThreshold) || _showingFeedback) return false;

			HideAllShapes();
			ShowFeedback();

			// The user's undo list must not be empty here, since its last entry is read first.
			// When an addShape step passes with a trailing chooseColour state, the addShape state
			// before it goes into _undoStepsForMatches; otherwise the last state does.
			if (CurrentReplayerState.actionType == UndoRedoType.addShape &&
			    ShapeManager.Instance.shapeCanvas.undoStates[ShapeManager.Instance.shapeCanvas.undoStates.Count - 1]
				    .actionType == UndoRedoType.chooseColour && ShapeManager.Instance.shapeCanvas.undoStates.Count >= 2)
			{
				_undoStepsForMatches.Add(
					ShapeManager.Instance.shapeCanvas.undoStates[ShapeManager.Instance.shapeCanvas.undoStates.Count - 2]);
			}
			else
			{
				_undoStepsForMatches.Add(
					ShapeManager.Instance.shapeCanvas.undoStates[ShapeManager.Instance.shapeCanvas.undoStates.Count - 1]);
			}

			return true;
		}

		/// <summary>
		/// Advances without scoring: hides shapes and shows feedback, completing at once when
		/// skipAnim is true.
		/// </summary>
		public void ManualAdvance(bool skipAnim = false)
		{
			HideAllShapes();

			ShowFeedback(skipAnim);
		}

		/// <summary>
		/// Setting _showingFeedback blocks CheckLearnStep and counted try-agains until
		/// FeedbackComplete or TryAgainFeedbackComplete clears it.
		/// </summary>
		void ShowFeedback(bool skipAnim = false)
		{
			_showingFeedback = true;
			_replayerUIManager.GetLearnUI().invisibleOverlay.gameObject.SetActive(true);
			_replayerUIManager.GetLearnUI().boxTail.SetActive(false);
			_replayerUIManager.GetLearnUI().editorOverlay.gameObject.SetActive(false);
			_replayerUIManager.GetLearnUI().ToggleSkipButton(false);

			if (!skipAnim) _replayerUIManager.GetLearnUI().feedbackAnim.Play("show");

			// The step score is calculated before the user's shapes are snapped below.
			CalculateCurrentStepScore();

			// For transform steps each linked user shape receives the replay shape's position,
			// rotation, snap rotation and scale from time 0.0, written at the current time and
			// then re-evaluated; GetUsersShapeLink must return a shape for every replay shape
			// state.
			if (CurrentReplayerState.actionType == UndoRedoType.scale ||
			    CurrentReplayerState.actionType == UndoRedoType.rotate ||
			    CurrentReplayerState.actionType == UndoRedoType.translate)
			{
				for (int s = 0; s < CurrentReplayerState.shapeStatesList.Count; s++)
				{
					var replayShape = CurrentReplayerState.shapeStatesList[s].GetRelatedShapeGameObjectFromCanvas()
						.GetComponent<ViewShape>();
					var myShape = GetUsersShapeLink(replayShape.dataModelShape.modelBase.shapeID);

					myShape.dataModelShape.SetPosition(ShapeManager.Instance.CurrentTime,
						replayShape.dataModelShape.GetPosition(0.0f));
					myShape.dataModelShape.SetRotation(ShapeManager.Instance.CurrentTime,
						replayShape.dataModelShape.GetRotation(0.0f));
					myShape.dataModelShape.SetSnapRotation(replayShape.dataModelShape.GetSnapRotation(0.0f),
						ShapeManager.Instance.CurrentTime);
					myShape.dataModelShape.SetScale(ShapeManager.Instance.CurrentTime,
						replayShape.dataModelShape.GetScale(0.0f));
					myShape.EvaluateShape(ShapeManager.Instance.CurrentTime);

					// On scale steps the replay shape's own scale at the current time is also
					// reset to its time-0 value.
					if (CurrentReplayerState.actionType == UndoRedoType.scale)
					{
						replayShape.dataModelShape.SetScale(ShapeManager.Instance.CurrentTime,
							replayShape.dataModelShape.GetScale(0.0f));
						replayShape.EvaluateShape(ShapeManager.Instance.CurrentTime);
					}
				}
			}

			ShapeManager.Instance.ShowOrHidePanelShields(true);

			MasterAudio.PlaySoundAndForget("ProTrainingFeedback");

			// Without skipAnim the flag stays set and the step does not change until
			// FeedbackComplete is called.
			if (skipAnim)
			{
				FeedbackComplete();
			}
		}

		/// <summary>
		/// Ends pass feedback: hides the overlay, lowers the panel shields and moves to the next
		/// step, or shows the finish when none is left. autoSkipThisStep is cleared and consumes
		/// one extra NextStep, made without checking HasNextStep again; _showingFeedback is cleared
		/// only after the step has changed.
		/// </summary>
		public void FeedbackComplete()
		{
			_replayerUIManager.GetLearnUI().invisibleOverlay.gameObject.SetActive(false);
			ShapeManager.Instance.ShowOrHidePanelShields(false, true);

			if (HasNextStep())
			{
				NextStep();
				if (autoSkipThisStep)
				{
					autoSkipThisStep = false;
					NextStep();
				}
			}
			else
			{
				ShowFinish(false);
			}

			_showingFeedback = false;
		}

		/// <summary>
		/// Shows try-again feedback. A counted call is ignored while any feedback shows, so one
		/// failure is not counted twice; the box collapses over 0.33s, the same length as the delay
		/// before TryAgainFeedbackComplete restores it.
		/// </summary>
		public void ShowTryAgain(bool incrementMistakes)
		{
			if (_showingFeedback && incrementMistakes) return;

			_showingFeedback = true;
			ReplayerUIManager.GetLearnUI().boxParent.transform.DOScaleY(0.0f, 0.33f).SetEase(Ease.OutCubic);

			// The info panel path runs while the rewind prompt is unseen, or when
			// _mistakesThisStep is a positive multiple of 4, and always counts a mistake. Trace
			// with the prompt seen: counted calls at 0 to 3 take the animated path, reaching 4; at
			// 4 the panel path makes it 5, and because that is at least 3 a translate, scale or
			// rotate step shows the skip button.
			if (!hasSeenRewindPrompt || (_mistakesThisStep > 0 && _mistakesThisStep % 4 == 0))
			{
				_replayerUIManager.GetLearnUI().editorOverlay.gameObject.SetActive(true);
				_replayerUIManager.GetLearnUI().tryAgainInfoPanel.SetActive(true);
				_mistakes++;
				_mistakesThisStep++;
				if (_mistakesThisStep >= 3)
				{
					// The action type here is read from _replayerUIManager.CurrentReplayerState.
					switch (_replayerUIManager.CurrentReplayerState.actionType)
					{
						case UndoRedoType.translate:
						case UndoRedoType.scale:
						case UndoRedoType.rotate:
							_replayerUIManager.GetLearnUI().ToggleSkipButton(true);
							break;
					}
				}
			}
			else
			{
				// The animated path counts a mistake only when asked to, and moves the camera to
				// the author view.
				_replayerUIManager.GetLearnUI().invisibleOverlay.gameObject.SetActive(true);
				_replayerUIManager.GetLearnUI().tryAgainAnim.Play("show");
				SetCameraToAuthorView();
				if (incrementMistakes)
				{
					_mistakes++;
					_mistakesThisStep++;
				}

				MasterAudio.PlaySoundAndForget("Woosh", 1.0f, null, 0.0f, "Woosh2");
			}

			ShapeManager.Instance.ShowOrHidePanelShields(true);

			// HasActedThisStep is cleared on every try-again, in either path.
			HasActedThisStep = false;
		}

		/// <summary>
		/// Plays the reset sound and the camera "bend" animation, then rewinds one step through
		/// GoBackOneStep.
		/// </summary>
		public void TryAgainRewindTime()
		{
			MasterAudio.PlaySoundAndForget("ButtonResetUp");
			ReferenceManagerSplash.Instance.shapesCameraAnim.Play("bend");
			GoBackOneStep();
		}

		/// <summary>
		/// Reverses ShowTryAgain's UI: the box regrows after a 0.33s delay, the overlay hides, the
		/// shields lower and _showingFeedback is cleared.
		/// </summary>
		public void TryAgainFeedbackComplete()
		{
			ReplayerUIManager.GetLearnUI().boxParent.transform.DOScaleY(1.0f, 0.66f).SetDelay(0.33f)
				.SetEase(Ease.OutBack);
			ReplayerUIManager.GetLearnUI().invisibleOverlay.gameObject.SetActive(false);
			ShapeManager.Instance.ShowOrHidePanelShields(false, true);
			_showingFeedback = false;
		}

		/// <summary>
		/// Ends the replay; setting _finished makes CheckLearnStep return false from then on. A
		/// timeout records the number of replay steps actually recorded, while a normal finish
		/// records all steps, reports the challenge and moves the camera to the design's final
		/// pose.
		/// </summary>
		public void ShowFinish(bool timeExpired = false)
		{
			_finished = true;

			ShapeManager.Instance.ShowOrHidePanelShields();
			if (PrecisionToolUIManager.Instance != null) PrecisionToolUIManager.Instance.ExitAllPrecisionModes();
			DesignManager.Instance.SetVisibleTab(DesignManager.TabType.Tools, true);
			ReferenceManagerStart.Instance.tabButtonParent.SetActive(false);

			if (timeExpired)
			{
				lastLearnResult = new LearnResult(true, TotalReplayerStep, ReplayerShapeCanvas.undoStates.Count);
			}
			else
			{
				int totalScore = CalcualteTotalScore();

				// Update Challenge
				if (ChallengeManager.Instance.activeChallenge != null)
				{
					// Status is "complete" when the challenge has no rewardValue or is already
					// complete, otherwise "started"; only a complete status is also sent through
					// SocialManager.
					var challengeStatus = string.IsNullOrEmpty(ChallengeManager.Instance.activeChallenge.rewardValue) ||
					                      ChallengeManager.Instance.activeChallenge.Status == "complete"
						? "complete"
						: "started";

					MakerAssets.Instance
						.UpdateUserChallenge(ChallengeManager.Instance.activeChallenge,
							SocialManager.Instance.m_nUserID, ShapeManager.Instance.GetDesign().globalUID,
							challengeStatus,
							assessment: null,
							totalScore, (int)ShapeManager.Instance.GetDesign().editingTime);

					if (challengeStatus == "complete")
					{
						SocialManager.Instance.UpdateUserChallenge(ShapeManager.Instance.GetDesign().globalUID,
							challengeStatus, ChallengeManager.Instance.activeChallenge.id, null, -1, false, true,
							totalScore, (int)ShapeManager.Instance.GetDesign().editingTime);
					}

					// The path card's accuracy is raised only when totalScore strictly beats the
					// stored value.
					if (totalScore > ChallengeManager.Instance.activeChallenge.accuracy)
					{
						var card =
							ChallengeManager.Instance.GetPathCardById(ChallengeManager.Instance.activeChallenge.id);
						if (card != null)
						{
							card.challenge.accuracy = totalScore;
							card.ConfigureToStatus();
						}
					}
				}

				lastLearnResult = new LearnResult(false, TotalReplayerStep, TotalReplayerStep);
			}

			ShapeManager.Instance.DeselectAllShapes();

			// Only shapes that are active and have an enabled Renderer lose their highlight; each
			// active shape must carry a Renderer component.
			foreach (var s in ShapeManager.Instance.shapeCanvas.ShapesInCanvas)
			{
				if (!s.activeSelf || !s.GetComponent<Renderer>().enabled) continue;

				s.GetComponent<ViewShape>().RemoveHighlight();
			}

			HighlightManager.Instance.HideHighlight();

			if (timeExpired)
			{
				_replayerUIManager.SetReplayerUIPage(ReplayerUIPage.LearnFinishUI, true);
			}
			else
			{
				// MoveCamera takes a world position, so the design's camera position, which
				// InitUIPage applies as a local position, is transformed through the camera's
				// parent first; PauseAndShowComplete is passed as the move's callback.
				var transf = ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent;
				var globalCamPos = transf.TransformPoint(ReplayerShapeCanvas.GetDesign().cameraPosition);

				MoveCamera(globalCamPos, ReplayerShapeCanvas.GetDesign().cameraRotation, PauseAndShowComplete);
				_replayerUIManager.SetReplayerUIPage(ReplayerUIPage.RevealUI, true);
			}

			ShapeManager.Instance.RefreshUndoRedoClearButtons();

			// The analytics event is the module's friendly name followed by ":Replay:Timeout" or
			// ":Replay:Ended".
			AnalyticsManager.Instance.LogEvent(
				ShapeManager.Instance.GetFriendlyModuleName(ShapeManager.Instance.GetDesign().designType) +
				":Replay:" + (timeExpired ? "Timeout" : "Ended"));

			//Log funnel event
			var key = "Match-" + display.displayedDesign.linkedId;

			// The funnel key becomes "Match-<linkedId>:Complete-<replay step count>"; the duration
			// is seconds since _startTime, sent with one decimal, so 42.37 becomes "42.4".
			var success = "Complete-" + ReplayerShapeCanvas.undoStates.Count;
			var duration = Time.time - _startTime;
			key += ":" + success;

			SocialManager.Instance.HitFunnelEvent(key, duration.ToString("F1"), false);
		}

		/// <summary>
		/// Wraps the coroutine in a parameterless method so it fits the TweenCallback that
		/// MoveCamera takes.
		/// </summary>
		void PauseAndShowComplete()
		{
			StartCoroutine(cPauseAndShowComplete());
		}
	}
}
