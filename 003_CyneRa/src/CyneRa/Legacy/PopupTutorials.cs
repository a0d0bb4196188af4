/*
 * Runs named, step-by-step popup tutorials: the tutorial is looked up in popupTutorials, one
 * step's panel and highlighted buttons are shown at a time, and shape controls, tab buttons and
 * the overlay stay restricted until EndCurrentTutorial undoes this and clears the current
 * tutorial. Steps advance through NextPressed, which other handlers (shape deletion, painting,
 * countdown end, timer end) call at specific step indices. It also runs the timed "Catch the
 * rabbit" game: the rabbit shape group jumps between spawn locations, each sighting scores a point
 * with flash, reticle and tick animations, and the timer's end stores the best score. Hooks for
 * the tabs, hero and new-to-tabbed-UI tutorials change UI panel depths and layers and restore them
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using DataModel;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using SmartLocalization;

namespace CyneRa.Legacy
{
	public class PopupTutorials : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake; ActionMade and outside callers reach the component through it, so only the
		/// last component to wake is reachable this way.
		/// </summary>
		public static PopupTutorials Instance;
		public GameObject overlay;
		public Material dragLineMaterial;
		public float dragLineWidth;
		public float dragLineSteps;
		public UILabel newToTabbedUiLabel;
		public GameObject[] bugCatcherCrosses;
		public GameObject backFromShopPanel;
		/// <summary>
		/// Sightings in the current rabbit run: StartCatchTheRabbit sets it to 0, SawRabbit adds
		/// one, and StopCatchTheRabbit compares it with the challenge's best score.
		/// </summary>
		public int score;
		/// <summary>
		/// SpawnRabbit selects every canvas shape whose groupUID equals this value as the rabbit.
		/// </summary>
		public string rabbitGroupUid;
		public Vector3 rabbitEulerOffset;
		/// <summary>
		/// Rabbit positions. The first spawn always uses index 0. Later spawns pick a random index
		/// that differs from the previous one. Each location's right and up vectors also set the
		/// rabbit's rotation.
		/// </summary>
		public Transform[] spawnLocations;
		public TimerDisplay timer;
		/// <summary>
		/// True from StartCatchTheRabbit until StopCatchTheRabbit or EndCurrentTutorial. While it
		/// is true, Update recentres the reticle and a second start is ignored.
		/// </summary>
		public bool catchTheRabbitRunning;
		public UILabel scoreTotalLabel;
		public UILabel footerLabel;
		public UILabel hintLabelZoomIn;
		public GameObject magicPoofPrefab;
		public UIWidget cameraReticle;
		public Transform editorLeft;
		public Transform editorRight;
		public Transform cameraReticleScaleParent;
		/// <summary>
		/// Set by StopCatchTheRabbit only when the score is strictly greater than the stored best,
		/// so a tie is not a record.
		/// </summary>
		public bool gotNewRecord;
		public Transform tickTransform;
		private DG.Tweening.Sequence _reticleSequence;
		private DG.Tweening.Sequence _tickSequence;

		/// <summary>
		/// True from ShowCountdown until CountdownEnded or CancelCountdown runs; EndCurrentTutorial
		/// checks it to cancel a countdown that is still running.
		/// </summary>
		public bool isCountingDown;
		/// <summary>
		/// Null means no tutorial is active; every Active* property and most handlers key on this.
		/// </summary>
		private PopupTutorial _currentTutorial;
		/// <summary>
		/// Index into _currentTutorial.steps. StartPopupTutorial resets it to 0, NextPressed
		/// increments it and PreviousStep decrements it.
		/// </summary>
		private int _currentTutorialIdx;
		/// <summary>
		/// Records that PauseTutorial hid an overlay that was showing, so ResumeTutorial re-shows
		/// the overlay only in that case.
		/// </summary>
		private bool _disabledOverlay;
		/// <summary>
		/// Counts ActionMade calls since the last NextPressed; on the fourth call the skip button
		/// slides in.
		/// </summary>
		private int _actionsOnStep;
		/// <summary>
		/// Once the skip button is showing it stays shown: NextPressed moves it off the old step
		/// and puts it straight onto the new one.
		/// </summary>
		private bool _showingSkip;
		/// <summary>
		/// The tab that was open when the tabs tutorial started; TabsTutorialEnded reopens it.
		/// </summary>
		private UIButtonSelectable _initialTab;
		public List<PopupTutorial> popupTutorials = new List<PopupTutorial>();
		/// <summary>
		/// -1 until the first spawn. SawRabbit places its poof at this index, so a spawn must have
		/// happened first.
		/// </summary>
		private int _currentSpawnIdx = -1;
		/// <summary>
		/// Users whose m_nUserID is above this value have the "tabs" tutorial end on reaching index
		/// 5, and TabsTutorialNext skips its index-4 branch for them.
		/// </summary>
		public int lastUserIdToShowOldTutorials = 332679;

		public bool PopupTutorialActive => _currentTutorial != null;

		public PopupTutorial ActiveTutorial => _currentTutorial;

		public string ActiveTutorialName =>
			_currentTutorial == null
				? ""
				: _currentTutorial.name;

		public int ActiveTutorialStep => _currentTutorialIdx;

		/// <summary>
		/// The current step's panel, or null when no tutorial is active.
		/// </summary>
		public GameObject ActiveTutorialPanel =>
			_currentTutorial == null
				? null
				: _currentTutorial.steps[_currentTutorialIdx].panel;

		/// <summary>
		/// False when no tutorial is active; otherwise true only when the index equals the last
		/// step's index.
		/// </summary>
		public bool IsTutorialOnLastStep =>
			_currentTutorial != null
			&& _currentTutorialIdx == _currentTutorial.steps.Count - 1;

		private void Awake()
		{
			Instance = this;
		}

		/// <summary>
		/// Keeps the reticle horizontally centred between the editor edges; for example, left x
		/// -200 and right x 600 give x 200, and y is left unchanged.
		/// </summary>
		private void Update()
		{
			if (catchTheRabbitRunning)
			{
				float midPoint = (editorLeft.localPosition.x + editorRight.localPosition.x) / 2;
				cameraReticle.transform.localPosition = new Vector2(midPoint, cameraReticle.transform.localPosition.y);
			}
		}

		/// <summary>
		/// Sets the tutorial and step 0 first, then applies the challenge-specific locks, runs
		/// onStart, applies the overlay and shape-control settings, shields the tab buttons and
		/// finally shows step 0. Because the lookup result is assigned before the null check, an
		/// unknown name leaves no tutorial active.
		/// </summary>
		public void StartPopupTutorial(string name)
		{
			// PlayerPrefs.GetInt returns 0 when the key is missing, so scale mode is also switched
			// on when this option was never stored.
			if (name == "Grow your hair" && PlayerPrefs.GetInt("OptionScaleProportional-Shaper") == 0)
			{
				ShapeManager.Instance.SetScaleMode(true);
			}

			_currentTutorial = GetPopupTutorialByName(name);
			_currentTutorialIdx = 0;
			if (_currentTutorial == null)
			{
				Debug.LogError($"StartPopupTutorial failed with name {name}");
				return;
			}

			// Only challenge tutorials whose English title is one of these nine get lock settings;
			// the challenge title decides this, not the tutorial name.
			if (_currentTutorial.challenge != null)
			{
				if (_currentTutorial.challenge.englishTitle == "Fish out of water" ||
				    _currentTutorial.challenge.englishTitle == "Your favourite colours" ||
				    _currentTutorial.challenge.englishTitle == "Make a tower!" ||
				    _currentTutorial.challenge.englishTitle == "Grow your hair" ||
				    _currentTutorial.challenge.englishTitle == "Bug catcher" ||
				    _currentTutorial.challenge.englishTitle == "Where's my candy?" ||
				    _currentTutorial.challenge.englishTitle == "Happy banana" ||
				    _currentTutorial.challenge.englishTitle == "Fancy shapes" ||
				    _currentTutorial.challenge.englishTitle == "Catch the rabbit"
				   )
				{
					// Within the listed titles, shape controls are hidden for all but "Grow your
					// hair", and movement is locked for all but "Fish out of water".
					_currentTutorial.hideShapeControls = _currentTutorial.challenge.englishTitle != "Grow your hair"  && _currentTutorial.challenge.englishTitle != "Alien attack!";
					_currentTutorial.lockMovement = _currentTutorial.challenge.englishTitle != "Fish out of water";
					if (_currentTutorial.challenge.englishTitle == "Grow your hair" || _currentTutorial.challenge.englishTitle == "Alien attack!")
					{
						// Adds "scale" to showControls, which ControlBlockedByTutorial checks when
						// shape controls are not hidden.
						_currentTutorial.showControls.Add("scale");
					}
					if (_currentTutorial.challenge.englishTitle == "Grow your hair")
					{
						// The ids are appended to the tutorial's existing list rather than
						// replacing it; DeletedAllNonLockedShapes checks ids with Contains.
						_currentTutorial.lockShapeIds.AddRange(new List<int>{
							10, 13, 14, 15, 16, 17, 18
						});
					}
					else if (_currentTutorial.challenge.englishTitle == "Bug catcher")
					{
						// Enumerable.Range(0, 41) yields shape ids 0 to 40 inclusive.
						_currentTutorial.lockShapeIds.AddRange(Enumerable.Range(0, 41));
					}
					else if (_currentTutorial.challenge.englishTitle == "Fish out of water")
					{
						_currentTutorial.lockShapeIds.Add(1);
					}
					else if (_currentTutorial.challenge.englishTitle == "Where's my candy?" ||
					         _currentTutorial.challenge.englishTitle == "Happy banana" ||
					         _currentTutorial.challenge.englishTitle == "Fancy shapes" ||
					         _currentTutorial.challenge.englishTitle == "Catch the rabbit"
					        )
					{
						// not allowed to delete any of these
						_currentTutorial.lockShapeIds.AddRange(Enumerable.Range(0, 200));
					}

					// Closing the menu instantly and deselecting its icon button keeps the
					// button's state in step with the closed menu.
					if (_currentTutorial.challenge.englishTitle == "Bug catcher" && ShapeManager.Instance.MenuOpen)
					{
						// close the menu in case it's open
						ShapeManager.Instance.menuControl.CloseInstant(); // then deselect the button there
						ShapeManager.Instance.cachedShapeUIs[ShapeUIType.MenuIcon].GetComponent<UIButtonSelectable>().ChangeSelection(false);
					}

					if (_currentTutorial.challenge.englishTitle == "Catch the rabbit")
					{
						DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.playGame;
					}
				}
			}

			// Clears unlocked so ControlBlockedByTutorial enforces this tutorial's restrictions
			// again.
			_currentTutorial.unlocked = false;
			_currentTutorial.onStart?.Execute();
			overlay.SetActive(_currentTutorial.requiresOverlay);
			ShapeManager.Instance.hideShapeControls = _currentTutorial.hideShapeControls;
			DesignManager.Instance.ToggleShieldOnTabButtons(true);
			// Every step panel is switched off except step 0, so panels left on by an earlier run
			// are hidden.
			UpdateCurrentTutorial();
		}

		/// <summary>
		/// Linear scan for the first tutorial with this name. Unlike GetPopupTutorialByName, it
		/// logs nothing when there is no match.
		/// </summary>
		public bool PopupTutorialExists(string tutorialName)
		{
			foreach (var popupTutorial in popupTutorials)
			{
				if (popupTutorial.name == tutorialName)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Runs onNext before the index changes, resets the action count and advances the index.
		/// The tutorial ends past the last step, or when "tabs" reaches index 5 for users above
		/// lastUserIdToShowOldTutorials; for those users the step at index 5 is never shown.
		/// </summary>
		public void NextPressed(bool loading = false)
		{
			if (_currentTutorial == null)
			{
				return;
			}

			_currentTutorial.onNext?.Execute();

			if (_showingSkip)
			{
				var oldSkipButtonRoot = GetSkipChild(_currentTutorialIdx);
				if (oldSkipButtonRoot != null)
				{
					oldSkipButtonRoot.DOKill();
					// DOKill stops any slide in progress, then the old step's skip child goes back
					// to local y 84, the offset it slides in from.
					oldSkipButtonRoot.localPosition = new Vector2(0f, 84f);
				}
			}

			_actionsOnStep = 0;
			_currentTutorialIdx++;
			if (_currentTutorialIdx >= _currentTutorial.steps.Count ||
			    (ActiveTutorialName == "tabs" && _currentTutorialIdx == 5 && SocialManager.Instance.m_nUserID > lastUserIdToShowOldTutorials)
			   )
			{
				EndCurrentTutorial();
			}
			else
			{
				UpdateCurrentTutorial();
				if (_showingSkip)
				{
					var newSkipButtonRoot = GetSkipChild(_currentTutorialIdx);
					if (newSkipButtonRoot != null)
					{
						newSkipButtonRoot.DOKill();
						// The new step's skip child is placed at zero immediately, without
						// animation, because the skip button is already showing.
						newSkipButtonRoot.localPosition = Vector2.zero;
					}
				}
			}
		}

		/// <summary>
		/// Returns null when no tutorial is active, the index is out of range, or the step has no
		/// skip root or the root has no children; otherwise returns the root's first child, which
		/// is the object that gets animated.
		/// </summary>
		private Transform GetSkipChild(int idx)
		{
			if (_currentTutorial == null || idx < 0 || idx >= _currentTutorial.steps.Count)
			{
				return null;
			}
			
			var parent = _currentTutorial.steps[idx].skipButtonRoot;
			if (parent == null || parent.childCount == 0)
			{
				return null;
			}

			return parent.GetChild(0);
		}

		/// <summary>
		/// Does nothing at step 0 or with no tutorial. Unlike NextPressed, it runs no onNext, keeps
		/// the action count and leaves the skip button where it is.
		/// </summary>
		public void PreviousStep()
		{
			if (_currentTutorial == null || _currentTutorialIdx == 0)
			{
				return;
			}

			_currentTutorialIdx--;

			UpdateCurrentTutorial();
		}

		/// <summary>
		/// Every step is visited, not just the old and new ones, so afterwards only the current
		/// step's panel and highlight buttons are active.
		/// </summary>
		private void UpdateCurrentTutorial()
		{
			if (_currentTutorial == null)
			{
				return;
			}

			for (int i = 0; i < _currentTutorial.steps.Count; i++)
			{
				_currentTutorial.steps[i].panel.SetActive(i == _currentTutorialIdx);
				if (_currentTutorial.steps[i].buttonsToHighlight != null &&
				    _currentTutorial.steps[i].buttonsToHighlight.Length > 0)
				{
					foreach (var item in _currentTutorial.steps[i].buttonsToHighlight)
					{
						item.SetActive(i == _currentTutorialIdx);
					}
				}
			}
		}

		/// <summary>
		/// Cancels a running countdown, clears the skip state and runs onComplete. For
		/// "newToTabbedUi" it then returns without hiding panels, the overlay or shields and
		/// without clearing _currentTutorial, so what follows is left to onComplete.
		/// </summary>
		public void EndCurrentTutorial()
		{
			if (_currentTutorial == null)
			{
				return;
			}

			if (isCountingDown)
			{
				CancelCountdown();
			}

			_showingSkip = false;
			// The name is read before onComplete runs, so the check applies to the tutorial being
			// ended even if onComplete changes _currentTutorial.
			var deleteBaseOnEnd = _currentTutorial.name == "newToTabbedUi";

			_currentTutorial.onComplete?.Execute();

			if (deleteBaseOnEnd)
			{
				return;
			}
			
			for (int i = 0; i < _currentTutorial.steps.Count; i++)
			{
				_currentTutorial.steps[i].panel.SetActive(false);
				if (_currentTutorial.steps[i].buttonsToHighlight != null &&
				    _currentTutorial.steps[i].buttonsToHighlight.Length > 0)
				{
					foreach (var item in _currentTutorial.steps[i].buttonsToHighlight)
					{
						item.SetActive(false);
					}
				}
			}

			if (catchTheRabbitRunning)
			{
				catchTheRabbitRunning = false;
			}

			if (ReferenceManagerStart.Instance.toonCountdownObject != null)
			{
				// The countdown object is destroyed here even when no countdown was flagged as
				// running.
				Destroy(ReferenceManagerStart.Instance.toonCountdownObject);
			}

			overlay.SetActive(false);
			ShapeManager.Instance.hideShapeControls = false;
			DesignManager.Instance.ToggleShieldOnTabButtons(false);
			// Both entries are indexed directly, so bugCatcherCrosses needs at least two elements.
			bugCatcherCrosses[0].SetActive(false);
			bugCatcherCrosses[1].SetActive(false);
			_currentTutorial = null;
		}

		/// <summary>
		/// Also works with no tutorial active: the overlay is still hidden and its state is
		/// remembered for ResumeTutorial.
		/// </summary>
		public void PauseTutorial()
		{
			if (_currentTutorial != null && _currentTutorial.rootPanel)
			{
				_currentTutorial.rootPanel.SetActive(false);
			}

			if (overlay.activeSelf)
			{
				overlay.SetActive(false);
				_disabledOverlay = true;
			}

			if (_currentTutorial != null
			    && _currentTutorial.name == "hero")
			{
				// The hero tutorial removes its added UI panels while paused, so those widgets
				// drop back under the hidden overlay.
				HeroTutorialPaused();
			}
		}

		public void ResumeTutorial()
		{
			if (_currentTutorial != null && _currentTutorial.rootPanel)
			{
				_currentTutorial.rootPanel.SetActive(true);
			}

			if (_disabledOverlay)
			{
				overlay.SetActive(true);
				_disabledOverlay = false;
			}

			if (_currentTutorial != null
			    && _currentTutorial.name == "hero")
			{
				// HeroTutorialResumed restores only the colour-button panel, not the hair-tab or
				// items panels.
				HeroTutorialResumed();
			}
		}

		/// <summary>
		/// Expects an active tutorial, because the step is read through Instance.ActiveTutorial.
		/// The fourth call on a step (count above 3) slides the skip child to local y 0 over one
		/// second with an OutBack ease.
		/// </summary>
		public void ActionMade()
		{
			_actionsOnStep++;
			if (_actionsOnStep > 3 && !_showingSkip)
			{
				var step = Instance.ActiveTutorial.steps[Instance.ActiveTutorialStep];
				if (step.skipButtonRoot != null)
				{
					step.skipButtonRoot.GetChild(0).DOLocalMoveY(0, 1f).SetEase(Ease.OutBack);

					_showingSkip = true;
				}
			}
		}

		/// <summary>
		/// Starts the "hero" tutorial only when the editor is enabled and the current module is
		/// Hero; otherwise does nothing.
		/// </summary>
		public void StartPopupTutorialButtonPressed()
		{
			if (ShapeManager.Instance.isEditorEnabled && DesignManager.Instance.currentModule == EnuDesignType.Hero)
			{
				StartPopupTutorial("hero");
			}
		}

		private PopupTutorial GetPopupTutorialByName(string name)
		{
			foreach (var item in popupTutorials)
			{
				if (item.name == name)
				{
					return item;
				}
			}

			Debug.LogError($"tried to start popup tutorial ({name}) but it's missing");
			return null;
		}

		/// <summary>
		/// Returns not blocked when no tutorial is active or the tutorial is unlocked. Otherwise
		/// every control is blocked when shape controls are hidden, and any control missing from
		/// showControls is blocked. For example, "Grow your hair" allows "scale" but blocks
		/// "rotate".
		/// </summary>
		public bool ControlBlockedByTutorial(string control)
		{
			if (_currentTutorial == null || _currentTutorial.unlocked)
			{
				return false;
			}

			if (_currentTutorial.hideShapeControls)
			{
				return true;
			}

			if (!_currentTutorial.showControls.Contains(control))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Expects an active tutorial. With no locked ids, the result is true only when the canvas
		/// is empty. Otherwise it is true when every remaining shape's id is locked. For example,
		/// locks {1} with canvas ids {1, 1} give true, while {1, 5} give false.
		/// </summary>
		public bool DeletedAllNonLockedShapes()
		{
			if (_currentTutorial.lockShapeIds.Count == 0)
			{
				if (ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count == 0)
				{
					return true;
				}

				return false;
			}

			foreach (var item in ShapeManager.Instance.shapeCanvas.ShapesInCanvas)
			{
				var viewShape = item.GetComponent<ViewShape>();
				if (!_currentTutorial.lockShapeIds.Contains(viewShape.dataModelShape.modelBase.shapeID))
				{
					return false; // found one!
				}
			}

			return true;
		}

		/// <summary>
		/// Deleting a shape from the menu advances "Bug catcher" only at step index 5.
		/// </summary>
		public void ShapeDeletedFromMenu()
		{
			if (_currentTutorial != null
			    && _currentTutorial.name == "Bug catcher"
			    && _currentTutorialIdx == 5
			   )
			{
				NextPressed();
			}
		}

		/// <summary>
		/// Painting advances "Spooky painting" only at step indices 2, 4 and 6. ActiveTutorialName
		/// returns an empty string, never null, when no tutorial is active.
		/// </summary>
		public void PaintedBlocks()
		{
			if (ActiveTutorialName != null && ActiveTutorialName == "Spooky painting")
			{
				if (_currentTutorialIdx == 2 || _currentTutorialIdx == 4 || _currentTutorialIdx == 6)
				{
					NextPressed();
				}
			}
		}

		/// <summary>
		/// Only direct children of each step panel whose name contains "Sprite (Overlay)" are
		/// toggled; deeper descendants are not searched.
		/// </summary>
		public void SetOverlaysActive(bool active)
		{
			if (_currentTutorial == null)
			{
				return;
			}

			for (int i = 0; i < _currentTutorial.steps.Count; i++)
			{
				foreach (Transform child in _currentTutorial.steps[i].panel.transform)
				{
					if (child.name.Contains("Sprite (Overlay)"))
					{
						child.gameObject.SetActive(active);
					}
				}
			}
		}

		/// <summary>
		/// Expects an active tutorial. Jumps to the last step without running onNext and shows that
		/// step's panel with the overlay off. The tutorial stays active until it is advanced or
		/// ended.
		/// </summary>
		public void ForceTutorialToFinishStep()
		{
			_currentTutorialIdx = _currentTutorial.steps.Count - 1;

			if (ActiveTutorialName == "hero")
			{
				HeroTutorialEnded();
			}

			UpdateCurrentTutorial();
			overlay.SetActive(false);
		}

		public void StartCatchTheRabbit()
		{
			if (catchTheRabbitRunning)
			{
				return;
			}

			score = 0;
			SpawnRabbit(true);
			// StopCatchTheRabbit is passed as the timer's callback, so the run ends and the
			// tutorial advances when the timer finishes.
			timer.StartTimer(60, StopCatchTheRabbit);
			catchTheRabbitRunning = true;

		}

		/// <summary>
		/// Non-initial spawns redraw until the index differs from the current one, so
		/// spawnLocations needs at least two entries for this loop to finish.
		/// </summary>
		private void SpawnRabbit(bool initial = false)
		{
			int newSpawnIdx = _currentSpawnIdx;

			if (initial)
			{
				newSpawnIdx = 0;
			}
			else
			{
				do
				{
					newSpawnIdx = UnityEngine.Random.Range(0, spawnLocations.Length);
				} while (newSpawnIdx == _currentSpawnIdx);
			}

			// When nothing is selected, every canvas shape in the rabbit group is added to the
			// selection and OnSelectionChanged is raised before the move.
			if (ShapeManager.Instance.selectedShapes.Count == 0)
			{
				// should only ever run once.
				foreach (var item in ShapeManager.Instance.shapeCanvas.ShapesInCanvas)
				{
					if (item.GetComponent<ViewShape>().dataModelShape.modelBase.groupUID == rabbitGroupUid)
					{
						ShapeManager.Instance.selectedShapes.Add(item);
					}
				}
				ShapeManager.Instance.OnSelectionChanged();
			}

			ShapeManager.Instance.MoveShapeToPosition(spawnLocations[newSpawnIdx].position, true, true);
			
			var groupKing = ShapeManager.Instance.GetGroupKing("");
			// Vector3.Angle is unsigned, from 0 to 180 degrees, so the sign comes from the up
			// vectors. A positive dot product gives -1; for example, a 90 degree angle with
			// aligned ups rotates by -90 about forward, around the spawn position.
			var angle = Vector3.Angle(groupKing.transform.right, spawnLocations[newSpawnIdx].right);
			var flip = Vector3.Dot(groupKing.transform.up, spawnLocations[newSpawnIdx].up) > 0
				? -1
				: 1;
			ShapeManager.Instance.RotateShapeByAngle(flip * angle, Vector3.forward, spawnLocations[newSpawnIdx].position);
			
			ShapeManager.Instance.DeselectAllShapes();

			// Saved after the move so the next spawn avoids this index and SawRabbit's poof can
			// use it.
			_currentSpawnIdx = newSpawnIdx;
		}

		/// <summary>
		/// Plays the sound, flashes the screen, squashes the reticle, spawns a poof and bounces a
		/// tick, then scores and respawns. The poof is placed before SpawnRabbit changes
		/// _currentSpawnIdx, so it marks where the rabbit was seen.
		/// </summary>
		public void SawRabbit()
		{
			MasterAudio.PlaySoundAndForget("Snapshot");

			// fade in flash
			Color flashColour = Color.white;
			// Starting at alpha 0 makes iTween fade in from fully transparent.
			flashColour.a = 0f;
			ReferenceManagerStart.Instance.flashObject.GetComponent<Renderer>().material.color = flashColour;
			ReferenceManagerStart.Instance.flashObject.SetActive(true);
			// iTween calls FadedIn by name on this gameObject; FadedIn then starts a one-second
			// fade-out that calls FadeComplete, so these method names must match the strings.
			iTween.FadeTo(ReferenceManagerStart.Instance.flashObject, iTween.Hash("alpha", 1, "time", 0.1f, "easetype", "linear", "oncomplete", "FadedIn", "oncompletetarget", gameObject));

			// scale the camera reticle
			if (_reticleSequence != null)
			{
				// Killing the previous sequence lets quick repeated sightings restart the squash
				// from its current scale instead of running two tweens at once.
				_reticleSequence.Kill();
			}
			_reticleSequence = DOTween.Sequence();
			// Squashes the reticle's Y scale to 0.05 over 0.15 s, then restores it to 1 over 0.35
			// s.
			_reticleSequence.Append(cameraReticleScaleParent.DOScaleY(0.05f, 0.15f).SetEase(Ease.InCubic));
			_reticleSequence.Append(cameraReticleScaleParent.DOScaleY(1, 0.35f).SetEase(Ease.OutCubic));
			_reticleSequence.Play();

			// magic poof
			Instantiate(magicPoofPrefab, spawnLocations[_currentSpawnIdx].position, spawnLocations[_currentSpawnIdx].rotation);

			// little tick to show you got it
			if (_tickSequence != null)
			{
				_tickSequence.Kill();
			}
			tickTransform.localScale = Vector3.zero;
			tickTransform.gameObject.SetActive(true);
			_tickSequence = DOTween.Sequence();
			// Bounces in over 0.5 s, holds for 0.5 s, then shrinks over 0.25 s;
			// TickSequenceComplete hides the tick after these 1.25 s.
			_tickSequence.Append(tickTransform.DOScale(1, 0.5f).SetEase(Ease.OutBounce));
			_tickSequence.AppendInterval(0.5f);
			_tickSequence.Append(tickTransform.DOScale(0, 0.25f).SetEase(Ease.InCubic));
			_tickSequence.OnComplete(TickSequenceComplete);
			_tickSequence.Play();

			score++;
			SpawnRabbit();
		}

		private void TickSequenceComplete()
		{
			tickTransform.gameObject.SetActive(false);
		}

		public void ShowZoomInHint()
		{
			if (hintLabelZoomIn != null)
			{
				hintLabelZoomIn.gameObject.SetActive(true);
			}
		}

		public void HideZoomInHint()
		{
			if (hintLabelZoomIn != null)
			{
				hintLabelZoomIn.gameObject.SetActive(false);
			}
		}

		private void FadedIn()
		{
			iTween.FadeTo(ReferenceManagerStart.Instance.flashObject, iTween.Hash("alpha", 0, "time", 1f, "easetype", "easeOutCubic", "oncomplete", "FadeComplete", "oncompletetarget", gameObject));
		}

		private void FadeComplete()
		{
			ReferenceManagerStart.Instance.flashObject.SetActive(false);
		}

		/// <summary>
		/// The sound starts now. StartCountdown runs 0.33 s later and CountdownEnded 3 s after
		/// that, so the tutorial advances about 3.33 s after this call. Invoke uses method names,
		/// so renaming those methods breaks the chain.
		/// </summary>
		public void ShowCountdown()
		{
			MasterAudio.PlaySoundAndForget("CountdownFull");
			Invoke("StartCountdown", 0.33f);
			isCountingDown = true;
		}

		private void StartCountdown()
		{
			ReferenceManagerStart.Instance.toonCountdownObject = Instantiate(ReferenceManagerStart.Instance.toonCountdownPrefab, ReferenceManagerStart.Instance.toonCountdownParent);
			Invoke("CountdownEnded", 3f);
		}

		/// <summary>
		/// Destroys the countdown object and stops its sound. Pending StartCountdown and
		/// CountdownEnded calls are cancelled as well.
		/// </summary>
		public void CancelCountdown()
		{
			// Does nothing once CountdownEnded has run, because the flag is false by then.
			if (isCountingDown)
			{
				CancelInvoke("StartCountdown");
				CancelInvoke("CountdownEnded");
				if (ReferenceManagerStart.Instance.toonCountdownObject != null)
				{
					Destroy(ReferenceManagerStart.Instance.toonCountdownObject);
				}
				MasterAudio.StopAllOfSound("CountdownFull");
				isCountingDown = false;
			}
		}

		private void CountdownEnded()
		{
			// NextPressed runs while the flag is still true, so if it ends the tutorial,
			// EndCurrentTutorial calls CancelCountdown, which destroys the countdown object and
			// stops the sound.
			NextPressed();
			isCountingDown = false;
		}

		/// <summary>
		/// Restores the editor slide panel, the editor viewport and the zoom that
		/// StopCatchTheRabbit changed, then restarts the tutorial.
		/// </summary>
		public void RetryCatchTheRabbit()
		{
			ShapeManager.Instance.ShowHideEditorSlidePanel(true);
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.editorBottomRight;
			ShapeManager.Instance.ZoomCanvasToNormal();
			StartPopupTutorial("Catch the rabbit");
		}

		public void StopCatchTheRabbit()
		{
			// For example, with a best of 4, a score of 5 sets a record and stores 5, while a
			// score of 3 keeps 4.
			gotNewRecord = score > ChallengeManager.Instance.activeChallenge.bestScore;
			if (gotNewRecord)
			{
				ChallengeManager.Instance.activeChallenge.bestScore = score;
			}

			// A run with no sightings reports nothing and does not mark the challenge completed.
			if (score >= 1)
			{
				// After the update above, both branches yield the stored best score.
				var bestScore = gotNewRecord ? score : ChallengeManager.Instance.activeChallenge.bestScore;
				SocialManager.Instance.UpdateUserChallenge("", "complete", ChallengeManager.Instance.activeChallenge.id, null, bestScore, gotNewRecord);
				MakerAssets.Instance.UpdateUserChallenge(
					ChallengeManager.Instance.activeChallenge,
					SocialManager.Instance.m_nUserID,
					string.Empty,
					"complete",
					null,
					-1,
					-1,
					-1,
					bestScore);

				ChallengeManager.Instance.activeChallenge.newlyCompleted = true;
				var card = ChallengeManager.Instance.GetPathCardById(ChallengeManager.Instance.activeChallenge.id);
				if (card != null)
				{
					card.ConfigureToStatus(ShapeManager.Instance.isEditorEnabled);
				}
			}

			catchTheRabbitRunning = false;
			ShapeManager.Instance.DeselectAllShapes();
			scoreTotalLabel.text = score.ToString();
			// Uses the singular text key for exactly one photo and the plural key for any other
			// count, including zero.
			footerLabel.text = score == 1 ? LanguageManager.Instance.GetTextValue("CatchTheRabbitPhoto") : LanguageManager.Instance.GetTextValue("CatchTheRabbitPhotos");

			ShapeManager.Instance.ShowHideEditorSlidePanel(false);
			// Switches the shapes camera to full screen so the results step is shown without the
			// editor panel.
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.fullScreenBottomRight;
			NextPressed();
		}

		public void TabsTutorialStarted()
		{
			// Remembers the current tab before switching to the challenge tab; TabsTutorialEnded
			// reopens it.
			_initialTab = HomeMenu.Instance.CurrentTab;
			HomeMenu.Instance.OpenTab(HomeMenu.Instance.challengeTab, false);
		}

		/// <summary>
		/// Puts the me-tab panel depths back to 11, 11, 12 and 13, undoing the values set at index
		/// 3 of TabsTutorialNext.
		/// </summary>
		public void TabsTutorialEnded()
		{
			// this is pretty ick
			HomeMenu.Instance.meShadowPanel.depth = 11;
			HomeMenu.Instance.usernameScrollPanel.depth = 11;
			HomeMenu.Instance.mePicturePanel.depth = 12;
			HomeMenu.Instance.newDesignsBadge.GetComponent<UIPanel>().depth = 13;

			HomeMenu.Instance.OpenTab(_initialTab, false);
			_initialTab = null;
		}

		/// <summary>
		/// Branches on the current index: 0 opens gallery, 1 design, 2 my designs, 3 the me tab
		/// with raised panel depths. Index 4 restores the depths and opens challenges, but only for
		/// users at or below lastUserIdToShowOldTutorials.
		/// </summary>
		public void TabsTutorialNext()
		{
			if (_currentTutorialIdx == 0)
			{
				HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.galleryTab);
				HomeMenu.Instance.OpenTab(HomeMenu.Instance.galleryTab, false);
			}
			else if (_currentTutorialIdx == 1)
			{
				HomeMenu.Instance.OpenTab(HomeMenu.Instance.designTab, false);
			}
			else if (_currentTutorialIdx == 2)
			{
				HomeMenu.Instance.OpenTab(HomeMenu.Instance.myDesignsTab, false);
			}
			else if (_currentTutorialIdx == 3)
			{

				HomeMenu.Instance.OpenTab(HomeMenu.Instance.meTab, false);

				// this is pretty ick
				HomeMenu.Instance.meShadowPanel.depth = 43;
				HomeMenu.Instance.usernameScrollPanel.depth = 43;
				HomeMenu.Instance.mePicturePanel.depth = 44;
				HomeMenu.Instance.newDesignsBadge.GetComponent<UIPanel>().depth = 45;
			}
			else if (_currentTutorialIdx == 4 && SocialManager.Instance.m_nUserID <= lastUserIdToShowOldTutorials)
			{
				// this is pretty ick
				HomeMenu.Instance.meShadowPanel.depth = 11;
				HomeMenu.Instance.usernameScrollPanel.depth = 11;
				HomeMenu.Instance.mePicturePanel.depth = 12;
				HomeMenu.Instance.newDesignsBadge.GetComponent<UIPanel>().depth = 13;

				HomeMenu.Instance.OpenTab(HomeMenu.Instance.challengeTab, false);
			}
		}

		public void HeroTutorialStarted()
		{
			// The hair tab button gets its own panel on the Popups layer at depth 41;
			// HeroTutorialEnded removes it.
			var panel = HeroEditor.Instance.hairTabButton.AddComponent<UIPanel>();
			DesignManager.Instance.SetLayerRecursively(panel.gameObject, LayerMask.NameToLayer("Popups"));
			panel.depth = 41;
			panel.gameObject.SetActive(false);
			panel.gameObject.SetActive(true); // reset the panel when we unpause ourselves
		}

		public void HeroTutorialPaused()
		{
			HeroTutorialEnded();
		}

		public void HeroTutorialResumed()
		{
			if (HeroEditor.Instance.itemsUiPanel.gameObject.GetComponent<UIPanel>())
			{
				Destroy(HeroEditor.Instance.itemsUiPanel.gameObject.GetComponent<UIPanel>());
			}

			AddPanelToHeroColour();
		}

		/// <summary>
		/// Removes each panel the hero tutorial may have added, only if it is present, and moves
		/// the items panel back to UILayer. HeroTutorialPaused reuses this cleanup.
		/// </summary>
		public void HeroTutorialEnded()
		{
			if (HeroEditor.Instance.hairTabButton.gameObject.GetComponent<UIPanel>() != null)
			{
				Destroy(HeroEditor.Instance.hairTabButton.gameObject.GetComponent<UIPanel>());
			}

			if (HeroEditor.Instance.itemsUiPanel.gameObject.GetComponent<UIPanel>() != null)
			{
				Destroy(HeroEditor.Instance.itemsUiPanel.gameObject.GetComponent<UIPanel>());
				// The part grid's parent panel depth goes back to 2, undoing the 42 set at step 0.
				HeroEditor.Instance.partGrid.GetComponentInParent<UIPanel>().depth = 2;
			}

			if (HeroEditor.Instance.colourButtonParent.gameObject.GetComponent<UIPanel>() != null)
			{
				Destroy(HeroEditor.Instance.colourButtonParent.gameObject.GetComponent<UIPanel>());
			}
			DesignManager.Instance.SetLayerRecursively(HeroEditor.Instance.itemsUiPanel.gameObject, LayerMask.NameToLayer("UILayer"));
		}

		private void AddPanelToHeroColour()
		{
			var panel = HeroEditor.Instance.colourButtonParent.gameObject.AddComponent<UIPanel>();
			DesignManager.Instance.SetLayerRecursively(panel.gameObject, LayerMask.NameToLayer("Popups"));
			panel.depth = 41;
			panel.gameObject.SetActive(false);
			panel.gameObject.SetActive(true); // reset the panel when we unpause ourselves
		}

		/// <summary>
		/// Branches on the current index. Index 0 removes the sort-button panel, switches to hair
		/// sorting if the skin panel is showing, and raises the items panel to 41 and the part grid
		/// to 42. Index 1 lowers them and adds the colour panel. Index 2 removes the colour panel
		/// and hides the overlay.
		/// </summary>
		public void HeroTutorialNext()
		{
			if (_currentTutorialIdx == 0)
			{
				Destroy(HeroEditor.Instance.sortButtonParent.gameObject.GetComponent<UIPanel>());
				if (HeroEditor.Instance.skinPanel.activeSelf)
				{
					HeroEditor.Instance.hairSortButton.OnClick();
				}
				var panel = HeroEditor.Instance.itemsUiPanel.gameObject.AddComponent<UIPanel>();
				DesignManager.Instance.SetLayerRecursively(panel.gameObject, LayerMask.NameToLayer("Popups"));
				panel.depth = 41;
				HeroEditor.Instance.partGrid.GetComponentInParent<UIPanel>().depth = 42;
				panel.gameObject.SetActive(false);
				panel.gameObject.SetActive(true); // reset the panel when we unpause ourselves
				HeroEditor.Instance.SlotSelected("Hair", MeshType.Helmet);
			}
			else if (_currentTutorialIdx == 1)
			{
				Destroy(HeroEditor.Instance.itemsUiPanel.gameObject.GetComponent<UIPanel>());
				HeroEditor.Instance.partGrid.GetComponentInParent<UIPanel>().depth = 2;
				AddPanelToHeroColour();
			}
			else if (_currentTutorialIdx == 2)
			{
				var panel = HeroEditor.Instance.colourButtonParent.gameObject.GetComponent<UIPanel>();
				if (panel)
				{
					Destroy(panel);
				}
				overlay.SetActive(false);
			}
		}

		public void NewToTabbedUiTutorialStarted()
		{
			// The "<arg>" placeholder in the localised intro is replaced with the username wrapped
			// in colour markup.
			newToTabbedUiLabel.text = LanguageManager.Instance
											.GetTextValue("NewToTabbedUiIntro")
											.Replace("<arg>", $"[c][F27B7D]{SocialManager.Instance.m_sUsername}[-][/c]");
		}

		/// <summary>
		/// Hides step 0, shows the top bar, selects the challenge tab, then starts "tabs", which
		/// replaces the current tutorial.
		/// </summary>
		public void NewToTabbedUiTutorialEnded()
		{
			if (_currentTutorial == null)
			{
				return;
			}
			
			_currentTutorial.steps[0].panel.SetActive(false);
			HomeMenu.Instance.topBar.SetActive(true);
			HomeMenu.Instance.challengeTab.OnClick();
			StartPopupTutorial("tabs");
		}

		/// <summary>
		/// At step index 3, a deletion advances the tutorial. Otherwise the first deletion shows
		/// cross 0 and the second shows cross 1; later deletions change nothing.
		/// </summary>
		public void DeletedBug()
		{
			if (_currentTutorialIdx == 3)
			{
				NextPressed();
			}
			else if (!bugCatcherCrosses[0].activeSelf)
			{
				bugCatcherCrosses[0].SetActive(true);
			}
			else if (!bugCatcherCrosses[1].activeSelf)
			{
				bugCatcherCrosses[1].SetActive(true);
			}
		}

		public void CompleteNewPartTutorial()
		{
			ChallengeManager.Instance.CompleteActiveChallenge();
			// The title is read here, so activeChallenge must be cleared only after this line.
			TODOList.Instance.DidTask(TODOList.Objective.CompleteChallenge, ChallengeManager.Instance.activeChallenge.englishTitle);

			ChallengeManager.Instance.activeChallenge = null;
			SocialManager.Instance.doneCustomPartTutorial = true;
			SocialManager.Instance.localUserInfo.doneCustomPartTutorial = true;
			// The flag is set on both SocialManager and the local user info, and only the local
			// info is saved.
			SocialManager.Instance.localUserInfo.Save();
		}
	}
}
