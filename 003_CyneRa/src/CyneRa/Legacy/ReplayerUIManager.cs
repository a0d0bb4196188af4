/*
 * Routes replayer UI requests to the page units kept in a dictionary keyed by ReplayerUIPage. It
 * shows one page at a time, initialises all of them, and passes score, comment, slider and label
 * updates to the unit that owns each one. Each helper looks up a fixed page and casts it to the
 * concrete unit type it expects. The current editor state is read from the replay shape canvas's
 * undo stack.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class ReplayerUIManager : MonoBehaviour
	{
		public ReplayerUIDictionary replayerUIDictionary;
		
		[SerializeField]
		private UIPanel _rootPanel;

		public bool IsDisplaying 
		{
			get { return _rootPanel.gameObject.activeSelf; }
		}
		public ShapeCanvas ReplayerShapeCanvas
		{
			get
			{
				return ReplayManager.Instance.ReplayerShapeCanvas;
			}
		}
		public DesignEditorState CurrentReplayerState
		{
			get
			{
				// The newest entry on the undo stack is treated as the current state; there is
				// none when the canvas is missing or has no undo states.
				if (ReplayerShapeCanvas && ReplayerShapeCanvas.undoStates != null && ReplayerShapeCanvas.undoStates.Count > 0)
				{
					
					return ReplayerShapeCanvas.undoStates[ReplayerShapeCanvas.undoStates.Count - 1];
				}
				
				return null;
			}
		}

		public void SetGlobalReplayerUI(bool to)
		{
			_rootPanel.gameObject.SetActive(to);
		}

		public void SetReplayerUIPage(ReplayerUIPage page, bool to)
		{
			if (to)
			{
				// Showing a page hides every other page, so only one is displayed at a time.
				foreach (var entry in replayerUIDictionary)
				{
					if (entry.Key == page)
					{
						entry.Value.SetDisplay(true);
					}
					else
					{
						entry.Value.SetDisplay(false);
					}
				}
			}
			else
			{
				// Hiding touches only the named page and leaves the others as they are.
				replayerUIDictionary[page].SetDisplay(false);
			}
		}

		public void CloseAllPage()
		{
			foreach (var entry in replayerUIDictionary)
			{
				entry.Value.SetDisplay(false);
			}
		}

		public void SetPlayPauseButton(bool playing)
		{
			ReplayUIUnit rui = replayerUIDictionary[ReplayerUIPage.ReplayUI] as ReplayUIUnit;
			rui.playPauseButton.SetState(playing ? "pause" : "play");
		}

		public void SetSpinButton(bool spinning)
		{
			ReplayUIUnit rui = replayerUIDictionary[ReplayerUIPage.ReplayUI] as ReplayUIUnit;
			// The spin button reuses the same two state names as play/pause: "pause" while
			// spinning and "play" when stopped.
			rui.spinButton.SetState(spinning ? "pause" : "play");
		}

		public void InitReplayerUI()
		{
			foreach (var entry in replayerUIDictionary)
			{
				entry.Value.InitUI();
			}
		}

		public void UpdateCurrentStepScore(float score)
		{
			var rluu = replayerUIDictionary[ReplayerUIPage.LearnUI] as ReplayLearnUIUnit;
			rluu.UpdateScoreLabel(score);
		}

		public void UpdateTotalScore(int score, int mistakes)
		{
			var rfuu = replayerUIDictionary[ReplayerUIPage.LearnFinishUI] as ReplayerFinishUIUnit;
			// The int score is passed to the finish unit's UpdateTotalScore together with the
			// mistake count.
			rfuu.UpdateTotalScore(score, mistakes);
		}

		public void UpdateReplaySlider()
		{
			var rlui = replayerUIDictionary[ReplayerUIPage.ReplayUI] as ReplayUIUnit;
			rlui.UpdateReplaySlider();
		}

		public void ShowComment(string text)
		{
			var rluu = replayerUIDictionary[ReplayerUIPage.LearnUI] as ReplayLearnUIUnit;
			rluu.ShowComment(text);
		}

		public void HideComment()
		{
			if(CommentVisible())
			{
				var rluu = replayerUIDictionary[ReplayerUIPage.LearnUI] as ReplayLearnUIUnit;
				rluu.HideComment();
			}
		}

		public void DestroyCommenter()
		{
			var rluu = replayerUIDictionary[ReplayerUIPage.LearnUI] as ReplayLearnUIUnit;
			rluu.DestroyCommenter();
		}

		public ReplayLearnUIUnit GetLearnUI()
		{
			return replayerUIDictionary[ReplayerUIPage.LearnUI] as ReplayLearnUIUnit;
		}

		public ReplayerFinishUIUnit GetFinishUI()
		{
			return replayerUIDictionary[ReplayerUIPage.LearnFinishUI] as ReplayerFinishUIUnit;
		}

		public void UpdateDescriptionLabel(ReplayActionInfo rai)
		{
			var rluu = replayerUIDictionary[ReplayerUIPage.LearnUI] as ReplayLearnUIUnit;
			// With no editor state yet, null is passed, so the learn UI gets no action info.
			if (CurrentReplayerState != null)
			{
				rluu.UpdateDescriptionLabel(rai);
			}
			else
			{
				rluu.UpdateDescriptionLabel(null);
			}
		}

		public void UpdateUsername(string username)
		{
			var rui = replayerUIDictionary[ReplayerUIPage.ReplayUI] as ReplayUIUnit;
			rui.UpdateUsername(username);
		}

		public bool CommentVisible()
		{
			// Checking Count first keeps the lookup from running on an empty dictionary, and the
			// rluu check returns false when the entry is not a ReplayLearnUIUnit.
			if (replayerUIDictionary.Count > 0)
			{
				var rluu = replayerUIDictionary[ReplayerUIPage.LearnUI] as ReplayLearnUIUnit;
				if (rluu)
				{
					return rluu.commentObject.activeSelf;
				}
			}

			return false;
		}
	}
}
