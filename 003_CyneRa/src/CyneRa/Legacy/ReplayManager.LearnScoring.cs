/*
 * Ends replay sessions and runs the scoring and lives of the timed learn mode. SaveModifiedReplay
 * acts only when a design was loaded to show or to match a replay. In show mode it plays out the
 * remaining steps and saves the edited history. In match mode it restores the user's shape
 * category and stops the training audio. Either path then sets the load reason back to normal.
 * Scores come from ReplayerScoreManager and are shown through ReplayerUIManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using DG.Tweening;
using UnityEngine;
using Options = DG.Tweening.Plugins.Options.VectorOptions;

namespace CyneRa.Legacy
{
	public partial class ReplayManager : MonoBehaviour
	{
		public struct LearnResult
		{
			public bool timeExpired;
			public int totalSteps;
			public int completedSteps;

			public LearnResult(bool timeExpired, int totalSteps, int completedSteps)
			{
				this.timeExpired = timeExpired;
				this.totalSteps = totalSteps;
				this.completedSteps = completedSteps;
			}
		}

		/// <summary>
		/// Seconds added back to the learn timer each time UseLife runs with lives still left.
		/// </summary>
		public float learnStartTime = 30f;
		public float learnMatchTime = 10f;
		public float learnMaxTime = 30f;
		public int startingLives = 3;
		public int actionsForAdvice = 10;
		public int actionsForPopup = 10;
		public bool showOutlineOnly = true;

		public bool shouldAutoStep = true;
		public float autoStepThreshold = 95f;

		public List<GameObject> shapesToDelete = new List<GameObject>();

		private string _interimDisplay = "";
		public bool isSpinEnabled = true;

		private List<int> _lockedReplayShapes = new List<int>();
		private List<GameObject> _prePlacedShapes = new List<GameObject>();

		List<DesignEditorState> _undoStepsForMatches = new List<DesignEditorState>();

		public List<ShapeLink> shapeLinks = new List<ShapeLink>();
		public int _reportedStep = -1;
		private void SaveModifiedReplay()
		{
			var loadReason = DesignManager.Instance.designLoadReason;
			if (loadReason != DesignManager.DesignLoadReason.showReplay &&
			    loadReason != DesignManager.DesignLoadReason.matchReplay)
			{
				return;
			}

			switch (DesignManager.Instance.designLoadReason)
			{
				case DesignManager.DesignLoadReason.showReplay:
					// An unaltered show replay returns here, so its load reason stays showReplay
					// and the finish prompt is not refreshed.
					if (!alteredSteps)
					{
						return;
					}

					// Applies every remaining step first, so ConvertUndoStepsToSerializedHistory
					// runs with the whole replay in the undo states.
					while (HasNextStep())
					{
						NextStep(false);
					}

					Debug.Log("<color=green>Saving Replayer Step Changes...</color>");
					ReplayerShapeCanvas.ConvertUndoStepsToSerializedHistory();
					ReplayerShapeCanvas.designDisplay.SyncSerializedDesigndataWithLatest();
					HandleSocialEvents.Instance.SaveChanges(display.displayedDesign,
						false,
						ShapeManager.Instance.CurrentTime, false, false);
					alteredSteps = false;

					break;
				case DesignManager.DesignLoadReason.matchReplay:
					ReferenceManagerStart.Instance.shapePanelManager.UserCategoryChanged(_previousCategory, false);
					HandleSocialEvents.Instance.meshInCategoriesIds.Remove("Learn");
					DarkTonic.MasterAudio.MasterAudio.StopBus("ProTrainingBus");
					break;
			}

			DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.normal;
			ChallengeManager.Instance.pressFinishWhenDonePrompt.SetActive(Onboarding.Instance.ShouldShowFinishPrompt());
		} 
		/// <summary>
		/// updates the current step score shown in the replayer UI
		/// </summary>
		public void CalculateCurrentStepScore()
		{
			if (ReplayerShapeCanvas.undoStates.Count == 0)
			{
				return;
			}

			if (ReplayerScoreManager.replayerMatchScoreDict == null)
				return;
            
			// A score is computed and shown only when the dictionary has no entry keyed by the
			// current undo-state count. A count that is already present leaves the displayed score
			// unchanged.
			if (!ReplayerScoreManager.replayerMatchScoreDict.ContainsKey(ReplayerShapeCanvas.undoStates.Count))
			{
				var currentScore = this.ReplayerScoreManager.CalculateCurrentScore(
					ReplayerShapeCanvas.undoStates.Count, CurrentReplayerState, true);
                
				this.ReplayerUIManager.UpdateCurrentStepScore(currentScore);
			}
		}

		/// <summary>
		/// calculate total mimicked score and converts to %
		/// </summary>
		public int CalcualteTotalScore()
		{
			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
			{
				var totalScore = this.ReplayerScoreManager.CalculateTotalScore();

				this.ReplayerUIManager.UpdateTotalScore(totalScore, _mistakes);

				// The percentage is read from the finish screen after UpdateTotalScore has passed
				// it the new total and the mistake count.
				var percentCompleted = this._replayerUIManager.GetFinishUI().completeUI.GetScoreAsPercentage();
				return percentCompleted;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Ends the attempt only when the pro training timer is on for this user, and switches
		/// grouping off before the finish screen opens.
		/// </summary>
		public void TimerExpired()
		{
			if (SocialManager.Instance.proTrainingTimerOnForUser)
			{
			    ShapeManager.Instance.groupingActive = false;
			    ShowFinish(true);
			}
		}

		/// <summary>
		/// Spends one life to retry. It rewinds a step, returns to the learn page, and then either
		/// refills the timer or disables it on the last life.
		/// </summary>
		public void UseLife()
		{
			lives--;

			GoBackOneStep();
			_replayerUIManager.SetReplayerUIPage(ReplayerUIPage.LearnUI, to: true);
			Debug.LogFormat("PRO: UseLife() lives = {0}", lives);
			// With 3 starting lives, the third call brings lives to 0 and disables the timer. The
			// two calls before it each add learnStartTime seconds and resume the timer.
			if (lives == 0)
			{
				ReplayerUIManager.GetLearnUI().timerDisplay.Disable();
			}
			else
			{
				ReplayerUIManager.GetLearnUI().timerDisplay.AddTime(learnStartTime);
				ReplayerUIManager.GetLearnUI().timerDisplay.SetTimerPaused(false, false);
			}

			// Shows the slide panel again and resets the viewport corner, undoing what
			// ReplayRevealUI.SetDisplay(true) changed. It also raises the finish button shield.
			ShapeManager.Instance.ShowHideEditorSlidePanel(true);
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight =
				ReferenceManagerSplash.Instance.editorBottomRight;
			ReferenceManagerStart.Instance.shapePanelManager.finishButtonShield.SetActive(true);
			_finished = false;
		}
	}
}
