using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class TODOListUI : MonoBehaviour
	{
		public UILabel headerLabel;
		public Transform taskGrid;
		public float taskPadding;
		public GameObject taskDisplayPrefab;
		public GameObject dummyPaddingPrefab;
		public GameObject offlineLabel;
		public GameObject loadingIcon;
		public GameObject timePanel;
		public UILabel timeRemainingLabel;
		public float completeStingerDuration;
		public Color[] progressColours;
		public GameObject taskCompletePopupPrefab;
		public PopupTODOComplete currentTaskCompletePopup;
		public GameObject popupNewTaskPrefab;
		public PopupTODONew currentNewTaskPopup;
		public IconInfo[] iconInfos;

		private List<TODOTaskDisplay> _taskDisplays = new List<TODOTaskDisplay>();
		private GameObject _dummyPadding;
		/// <summary>
		/// Set when rows change while the grid is inactive, so OnEnable runs the pending layout;
		/// RepositionTasks clears it.
		/// </summary>
		private bool _repositionNow;

		private void OnEnable()
		{
			if (_repositionNow)
			{
				StartCoroutine("RepositionTasks");
			}
		}

		public void RefillTasks()
		{
			FillTasks(TODOList.Instance.hasCompletedOnboardingTasks ? TODOList.Instance.tasks : TODOList.Instance.onboardingTasks);
		}
		
		public void FillTasks(TODOTask[] tasks)
		{
			ClearTasks();
			loadingIcon.SetActive(false);
			foreach (TODOTask task in tasks)
			{
				// In daily mode every task is shown; during onboarding only tasks with no parent
				// (parentId zero or below) or whose parent is already complete are shown.
				if(TODOList.Instance.hasCompletedOnboardingTasks || task.parentId <= 0 || TODOList.Instance.IsParentTaskComplete(task))
				{
					TODOTaskDisplay display = NGUITools.AddChild(taskGrid.gameObject, taskDisplayPrefab).GetComponent<TODOTaskDisplay>();
					display.SetValue(task);
					_taskDisplays.Add(display);
				}
			}
			// Added after all rows, so it is the last child and is laid out below them.
			_dummyPadding = NGUITools.AddChild(taskGrid.gameObject, dummyPaddingPrefab);
			headerLabel.text = TODOList.Instance.hasCompletedOnboardingTasks ? LanguageManager.Instance.GetTextValue("TODODailyTasks") : LanguageManager.Instance.GetTextValue("TODOTrainingTasks");
			timePanel.SetActive(TODOList.Instance.hasCompletedOnboardingTasks);
			
			if (taskGrid.gameObject.activeInHierarchy)
			{
				StartCoroutine("RepositionTasks");
			}
			else
			{
				_repositionNow = true;
			}

			SetState(UIState.Filled);
		}

		private IEnumerator RepositionTasks()
		{
			// Waiting a frame lets rows destroyed by ClearTasks disappear first, since Unity
			// defers Destroy to the end of the frame.
			yield return null;
			
			float nextY = 0f;
			for (int i = 0; i < taskGrid.transform.childCount; i++)
			{
				Transform child = taskGrid.transform.GetChild(i);
				child.transform.localPosition = new Vector2(0f, nextY);
				TODOTaskDisplay display = child.GetComponent<TODOTaskDisplay>();
				if (display != null)
				{
					// Only task rows advance the cursor, and other children such as the padding
					// are placed but take no space. With rows 80 high and taskPadding 10, rows sit
					// at 0, -90 and -180, and the padding sits at -270.
					nextY -= display.backgroundSprite.height + taskPadding;
				}
			}
			_repositionNow = false;
		}
		
		public int GetIndexInList(TODOTaskDisplay display)
		{
			return _taskDisplays.IndexOf(display);
		}

		public void ClearTasks()
		{
			for (int i = taskGrid.transform.childCount - 1; i >= 0; i--)
			{
				Destroy(taskGrid.GetChild(i).gameObject);
			}
			_taskDisplays.Clear();
			if(_dummyPadding)
			{
				Destroy(_dummyPadding);
			}
		}
		
		public void ShowCompletePopup(TODOTask task)
		{
			GameObject popup = Instantiate(taskCompletePopupPrefab);
			popup.transform.parent = ReferenceManagerSplash.Instance.popupHighRoot;
			popup.transform.localPosition = Vector3.zero;
			popup.transform.localRotation = Quaternion.identity;
			popup.transform.localScale = Vector3.one;

			popup.name = taskCompletePopupPrefab.name;
			currentTaskCompletePopup = popup.GetComponent<PopupTODOComplete>();
			currentTaskCompletePopup.SetTask(task);
		}
		

		public bool IsTaskActive(TODOTask task)
		{
			return _taskDisplays.Where(x => x.todoTaskId == task.TODOTaskId).FirstOrDefault() != null;
		}

		public void RefreshTask(TODOTask task)
		{
			TODOTaskDisplay display = _taskDisplays.Where(x => x.todoTaskId == task.TODOTaskId).FirstOrDefault(); 
			if (display != null)
			{
				display.UpdateProgress(task);
			}
		}

		public void CompleteTask(TODOTask task)
		{
			TODOTaskDisplay display = _taskDisplays.Where(x => x.todoTaskId == task.TODOTaskId).FirstOrDefault(); 

			if(display == null)
			{
				return;
			}

			int index = _taskDisplays.IndexOf(display);
			display.Done();
			// Child tasks exist only during onboarding; in daily mode completing a task just marks
			// its row done.
			if (!TODOList.Instance.hasCompletedOnboardingTasks)
			{
				List<TODOTask> childTasks = new List<TODOTask>();
				//Show any child tasks
				foreach (TODOTask childTask in TODOList.Instance.onboardingTasks)
				{
					// Child rows are appended at the end of the grid, not placed under their
					// parent.
					if (childTask.parentId == task.TODOTaskId)
					{
						TODOTaskDisplay childDisplay = NGUITools.AddChild(taskGrid.gameObject, taskDisplayPrefab).GetComponent<TODOTaskDisplay>();
						childDisplay.SetValue(childTask);
						_taskDisplays.Add(childDisplay);
						childTasks.Add(childTask);
					}
				}

				if (childTasks.Count > 0)
				{
					TODOList.Instance.StartCoroutine(TODOList.Instance.ShowNewTasksWhenClear(childTasks));
				}
				// Newly added child displays need layout, done now if the grid is active, otherwise
				// the next time the list is enabled.
				if (taskGrid.gameObject.activeInHierarchy)
				{
					StartCoroutine("RepositionTasks");
				}
				else
				{
					_repositionNow = true;
				}
			}
		}

		public void SetState(UIState state)
		{
			// Filled hides both the loading icon and the offline label.
			loadingIcon.SetActive(state == UIState.Loading);
			offlineLabel.SetActive(state == UIState.Offline);
		}

		public void UpdateTimeRemaining(int hours, int minutes, int seconds)
		{
			// Shows hours and minutes when at least an hour remains, otherwise minutes and
			// seconds, each padded to two digits. For example, 2,5,9 gives "02h 05m" and 0,5,9
			// gives "05m 09s".
			string time = hours > 0 ? hours.ToString("00") + "h " + minutes.ToString("00") + "m" : minutes.ToString("00") + "m " + seconds.ToString("00") + "s";
			// The localised text holds an <arg> placeholder that receives the time.
			string final = LanguageManager.Instance.GetTextValue("TODOTimeRemains").Replace("<arg>", time);
			timeRemainingLabel.text = final;
		}

		public void ShowNewTask(TODOTask task)
		{
			// Wraps the single task so both paths go through one popup.
			ShowNewTasks(new List<TODOTask> { task });
		}
		
		public void ShowNewTasks(List<TODOTask> tasks)
		{
			GameObject popup = Instantiate(popupNewTaskPrefab);
			popup.transform.parent = ReferenceManagerSplash.Instance.popupHighRoot;
			popup.transform.localPosition = Vector3.zero;
			popup.transform.localRotation = Quaternion.identity;
			popup.transform.localScale = Vector3.one;

			popup.name = popupNewTaskPrefab.name;
			currentNewTaskPopup = popup.GetComponent<PopupTODONew>();
			currentNewTaskPopup.AddTasks(tasks);
		}
		
		
		[System.Serializable]
		public struct IconInfo
		{
			public IconType iconType;
			public Color bgColour;
			public Vector2 iconSize;
			public string spriteName;
			public Vector2 iconOffset;
		}
		
		public enum IconType
		{
			Egg,
			Shaper,
			Blocker,
			Maze,
			Mission,
			Map,
			Eagle,
			Heart,
			Follow,
			Comment,
			Shop,
			Video,
			Competition,
			Edit,
			Hanger,
			Replay
		}
		
		public enum UIState
		{
			Filled,
			Loading,
			Offline
		}
	}
}
