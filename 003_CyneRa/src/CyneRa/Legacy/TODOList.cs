/*
 * Tracks a user's task list in two phases: onboarding tasks built from asset definitions plus
 * saved per-user progress, then timed tasks parsed from server dictionaries with a countdown. Game
 * code reports actions through the DidTask overloads, which update progress on whichever list
 * hasCompletedOnboardingTasks selects and pass finished tasks to the UI popup. RewardCollected
 * then marks a task done, and once every onboarding task is done it switches phase through
 * CompleteOnboardingTasks. Update drives the countdown and, on expiry, clears the timed tasks and
 * asks the server for new ones. Server onboarding progress is staged by
 * PrepareOnboardingUserTasksForSave and written by SaveOnboardingUserTasks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

namespace CyneRa.Legacy 
{
    public class TODOList : MonoBehaviour
    {
        public enum Objective
        {
            DesignLike,
            DesignComment,
            FollowUser,
            RainbowCard,
            MazeWorldRecord,
            SecondsOnDesign,
            ShareMission,
            ColoursInDesign,
            ImportDesign,
            ProTrainingScore,
            EnterTrainingLab,
            CompleteChallenge,
            CompleteChallengeCourse,
            BuildRocket,
            EnterCompetition,
            MazeManiaTutorial,
            MazeTop5,
            ReachLevel,
            WatchVideo,
            ShareMaze,
            SaveLook,
            DrawShape,
            SpecialEffect,
            DesignReplay,
            AddTitleDescription
        }
        
        /// <summary>
        /// Assigned in Awake, so the most recently awakened instance is the one other code reaches.
        /// </summary>
        public static TODOList Instance;

        public TODOListUI ui;

        /// <summary>
        /// Cached onboarding task definitions. When this is null, LoadOnboardingTasksForUser
        /// fetches them again from MakerAssets. OnLanguageChanged relies on this to get the
        /// definitions again.
        /// </summary>
        private DataModelTODOTask[] _onboardingTaskData;
        /// <summary>
        /// Decides which array DidTask works on: false means onboardingTasks, true means tasks.
        /// </summary>
        public bool hasCompletedOnboardingTasks = false;
        public TODOTask[] onboardingTasks;
        public TODOTask[] tasks;
        public bool hasExpiry = false;
        /// <summary>
        /// An absolute time on the Time.realtimeSinceStartup clock, set by AddTasks.
        /// </summary>
        public float expiresAt;

        /// <summary>
        /// Server records that are held between PrepareOnboardingUserTasksForSave and
        /// SaveOnboardingUserTasks.
        /// </summary>
        private Dictionary<string, object>[] _tempOnboardingUserTasks;

        void Awake()
        {
            Instance = this;

            SmartLocalization.LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
        }

        void OnDestroy()
        {
            // HasInstance is checked first so that teardown does not go through Instance when no
            // language manager exists.
            if (SmartLocalization.LanguageManager.HasInstance)
            {
                SmartLocalization.LanguageManager.Instance.OnChangeLanguage -= OnLanguageChanged;
            }
        }

        void Update()
        {
            if (SocialManager.Instance.m_bIsLoggedIn && tasks != null && hasExpiry)
            {
                // Only the hour, minute and second parts of the span are shown, so whole days are
                // dropped. For example, 5400 s shows as 1:30:00 and 90000 s (25 h) shows as
                // 1:00:00.
                float diff = expiresAt - Time.realtimeSinceStartup;
                
                ui.UpdateTimeRemaining(TimeSpan.FromSeconds(diff).Hours, TimeSpan.FromSeconds(diff).Minutes, TimeSpan.FromSeconds(diff).Seconds);

                // The display is updated before the expiry check, so on the expiring frame it
                // shows zero or a small negative value.
                if (Time.realtimeSinceStartup >= expiresAt)
                {
                    TasksExpired();
                }
            }
        }

        public void ClearTasks()
        {
            // hasExpiry is left as it is, but the tasks != null guard in Update stops the
            // countdown.
            tasks = null;
            onboardingTasks = null;
            ui.ClearTasks();
        }

        void OnLanguageChanged(SmartLocalization.LanguageManager thisLanguageManager)
        {
            if (_onboardingTaskData != null)
            {
                // The arrays are rebuilt from freshly fetched definitions. The old objects'
                // progress, done and isCompleting values are then copied back, matched by task id,
                // so state that is still only in memory survives a language switch.
                var previousTasks = onboardingTasks;
                _onboardingTaskData = null;
                LoadOnboardingTasksForUser();
                if (previousTasks != null)
                {
                    foreach (var task in onboardingTasks)
                    {
                        var previous = previousTasks.FirstOrDefault(x => x != null && x.TODOTaskId == task.TODOTaskId);
                        if (previous != null)
                        {
                            task.progress = previous.progress;
                            task.done = previous.done;
                            task.isCompleting = previous.isCompleting;
                        }
                    }
                    if (!hasCompletedOnboardingTasks || tasks != null)
                    {
                        ui.RefillTasks();
                    }
                }
            }
        }

        public void LoadOnboardingTasksForUser(bool forceFillTasks = false)
        {
            if (_onboardingTaskData == null)
            {
                _onboardingTaskData = MakerAssets.Instance.GetOnboardingTasks();
            }
            // Each definition is paired with the saved user record that has the same id. When no
            // record exists, the task starts at progress 0 and not done.
            onboardingTasks = new TODOTask[_onboardingTaskData.Length];
            int i = 0;
            foreach (var todoTask in _onboardingTaskData)
            {
                var userTask = MakerAssets.Instance.GetUserTODOTaskForTaskId(todoTask.id);
                onboardingTasks[i] = new TODOTask(todoTask.id,
                    todoTask.title,
                    todoTask.objective,
                    todoTask.points,
                    todoTask.iValue,
                    todoTask.sValue,
                    userTask?.progress ?? 0,
                    todoTask.cumulative,
                    todoTask.parentId,
                    userTask?.done ?? false,
                    todoTask.iconType);
                i++;
            }
            // After onboarding the UI shows timed tasks, so onboarding tasks are only pushed to it
            // when forced.
            if (!hasCompletedOnboardingTasks || forceFillTasks)
            {
                ui.FillTasks(onboardingTasks);
            }
        }

        public void PrepareOnboardingUserTasksForSave(Dictionary<string, object>[] taskDatas)
        {
            _tempOnboardingUserTasks = taskDatas;
        }

        /// <summary>
        /// A "done" value counts as true only when it is the string "t". The updated_at value is
        /// read as UTC and converted to local time, and an unparsable value falls back to now. The
        /// staging array is cleared at the end, so a second call with nothing newly staged does
        /// nothing.
        /// </summary>
        public void SaveOnboardingUserTasks()
        {
            if (_tempOnboardingUserTasks == null)
            {
                return; // Don't save
            }
            foreach (var taskData in _tempOnboardingUserTasks)
            {
                int taskId = int.Parse((string)taskData["todo_task_id"]);
                int progress = int.Parse((string)taskData["progress"]);
                bool done = (string)taskData["done"] == "t";
                DateTime updatedAt;
                if (DateTime.TryParse((string)taskData["updated_at"], out var backendUpdatedAt))
                {
                    updatedAt = DateTime.SpecifyKind(backendUpdatedAt, DateTimeKind.Utc).ToLocalTime();
                }
                else
                {
                    updatedAt = DateTime.Now;
                }

                var localUserTask = MakerAssets.Instance.GetUserTODOTaskForTaskId(taskId);
                if (localUserTask != null)
                {
                    // The server copy wins only when it is more than 5 seconds newer. With a local
                    // time of 12:00:00, a server time of 12:00:04 keeps the local record and
                    // 12:00:06 overwrites it.
                    if (updatedAt > localUserTask.updatedAt.AddSeconds(5))
                    {
                        localUserTask.isSynced = true;
                        localUserTask.updatedAt = updatedAt;
                        localUserTask.progress = progress;
                        localUserTask.done = done;
                        localUserTask.Save();
                    }
                }
                else
                {
                    // When no local record exists, the server values are stored as a new record
                    // that is marked synced.
                    var userTask = new DataModelUserTODOTask
                    {
                        isSynced = true,
                        taskId = int.Parse((string)taskData["todo_task_id"]),
                        userId = SocialManager.Instance.m_nUserID,
                        progress = int.Parse((string)taskData["progress"]),
                        done = (string)taskData["done"] == "t",
                        updatedAt = updatedAt
                    };
                    userTask.Save();
                }
            }
            _tempOnboardingUserTasks = null;
        }

        /// <summary>
        /// Replaces the timed tasks. A null i_value or parent_id becomes -1, and a null s_value
        /// becomes an empty string. Only the first record sets the expiry.
        /// </summary>
        public void AddTasks(Dictionary<string, object>[] taskDatas)
        {            
            tasks = new TODOTask[taskDatas.Length];
            int i = 0;
            foreach (Dictionary<string, object> taskData in taskDatas)
            {
                TODOTask t = new TODOTask(int.Parse((string) taskData["todo_task_id"]), 
				                          (string) taskData["title"], 
				                          (string) taskData["objective"], 
				                          int.Parse((string) taskData["points"]), 
				                          taskData["i_value"] != null ? int.Parse((string) taskData["i_value"]) : -1, 
				                          taskData["s_value"] != null ? (string) taskData["s_value"] : "", 
				                          int.Parse((string) taskData["progress"]), 
				                          (string) taskData["cumulative"] == "t", 
				                          taskData["parent_id"] != null ? int.Parse((string) taskData["parent_id"]) : -1, 
				                          (string) taskData["done"] == "t",
				                          (string) taskData["icon_type"]);
                tasks[i] = t;
                if (i == 0)
            	{
                    // time_remaining is parsed as a time of day, and only its hour, minute and
                    // second are used. One second is added and the result is clamped to 0..60:
                    // "01:30:59" gives 1 h 30 m 60 s, which is 5460 s. If parsing fails, spanTs is
                    // DateTime.MinValue, which gives 1 s, so the tasks expire almost at once and a
                    // refresh follows.
                    DateTime.TryParse((string)taskData["time_remaining"], out var spanTs);
                    TimeSpan timeRemaining = new TimeSpan(spanTs.Hour, spanTs.Minute, (int)Mathf.Clamp(spanTs.Second + 1, 0, 60));
                    float seconds = (int) timeRemaining.TotalSeconds;
                    expiresAt = Time.realtimeSinceStartup + seconds;
                    hasExpiry = true;
                }
                i++;
            }
            ui.FillTasks(tasks);
        }

        public void DidBasicTraining()
        {
            // Looks up the onboarding task by its exact title and reports CompleteChallenge with
            // that task's sValue.
            var basicTrainingTask = onboardingTasks.Where(x => x.title == "Finish Basic Training").FirstOrDefault();
            DidTask(Objective.CompleteChallenge, basicTrainingTask.sValue);
        }

        /// <summary>
        /// These overloads fill the unused arguments with 0 or "" before calling the private
        /// DidTask.
        /// </summary>
        public void DidTask(Objective objective)
        {
            DidTask(objective, 0, "", "");
        }

        public void DidTask(Objective objective, int iValue)
        {
            DidTask(objective, iValue, "", "");
        }

        public void DidTask(Objective objective, string sValue)
        {
            DidTask(objective, 0, sValue, "");
        }

        public void DidTask(Objective objective, int iValue, string actionId)
        {
            DidTask(objective, iValue, "", actionId);
        }

        public void DidTask(Objective objective, string sValue, string actionId)
        {
            DidTask(objective, 0, sValue, actionId);
        }

        /// <summary>
        /// Every undone task with a matching objective is handled, not just the first one. There
        /// are three kinds of task: counted tasks (iValue &gt; 0), tasks that complete on an exact
        /// sValue match, and tasks that complete on any report of the objective.
        /// </summary>
        void DidTask(Objective objective, int iValue, string sValue, string actionId)
        {
            TODOTask[] possibleTasks = hasCompletedOnboardingTasks ? tasks : onboardingTasks;
            if (possibleTasks == null)
            {
                return;
            }
            foreach (TODOTask possibleTask in possibleTasks)
            {
                if (possibleTask == null
                    || possibleTask.done 
                    || possibleTask.objective != objective)
                {
                    continue;
                }
                if (possibleTask.iValue > 0)
                {
                    // A given actionId counts at most once per task, so repeated reports of the
                    // same action are ignored.
                    if (!String.IsNullOrEmpty(actionId))
                    {
                        if (possibleTask.actionIds.Contains(actionId))
                        {
                            continue;
                        }
                        possibleTask.actionIds.Add(actionId);
                    }
                    // Cumulative tasks add to their progress, while other tasks keep the highest
                    // value reported. For a cumulative task with target 5 at progress 3, a report
                    // of 2 gives 5 and completes it. For a non-cumulative task with target 10 at
                    // progress 4, a report of 3 leaves 4 and a report of 12 completes it.
                    if (possibleTask.cumulative)
                    {
                        possibleTask.progress += iValue;
                    }
                    else if (iValue > possibleTask.progress)
                    {
                        possibleTask.progress = iValue;
                    }
                    // The raw iValue is sent to the server even when a non-cumulative task's
                    // progress did not change.
                    SocialManager.Instance.IncrementTODOTask(possibleTask.TODOTaskId, iValue);
                    if (possibleTask.progress >= possibleTask.iValue)
                    {
                        CompleteTask(possibleTask);
                    }
                    else
                    {
                        ui.RefreshTask(possibleTask);
                    }
                }
                else if (!String.IsNullOrEmpty(possibleTask.sValue))
                {
                    if (sValue == possibleTask.sValue)
                    {
                        CompleteTask(possibleTask);
                    }
                }
                else
                {
                    CompleteTask(possibleTask);
                }
            }
        }

        /// <summary>
        /// isCompleting stops a second popup while the first one is pending, and RewardCollected
        /// clears it. During onboarding, a task only completes when the UI reports it as active,
        /// but its progress is still counted.
        /// </summary>
        void CompleteTask(TODOTask task)
        {
            if (task.isCompleting)
            {
                return;
            }
            if(!hasCompletedOnboardingTasks && !ui.IsTaskActive(task))
            {
                return;
            }
            ui.ShowCompletePopup(task);
            task.isCompleting = true;
        }

        public void ImportedDesign(GameObject obj)
        {
            DidTask(Objective.ImportDesign);
        }

        /// <summary>
        /// During onboarding, the done state is also saved as a new user record. After that, the
        /// loop checks whether every onboarding task is done, and onboarding ends only when it is.
        /// </summary>
        public void RewardCollected(TODOTask task)
        {
            task.done = true;
            task.isCompleting = false;
            if (!hasCompletedOnboardingTasks)
            {
                var userTask = new DataModelUserTODOTask
                {
                    taskId = task.TODOTaskId,
                    userId = SocialManager.Instance.m_nUserID,
                    done = true
                };
                userTask.Save();
            }
            ui.CompleteTask(task);
            bool allComplete = true;
            foreach (var onboardingTask in onboardingTasks)
            {
                if (!onboardingTask.done)
                {
                    allComplete = false;
                    break;
                }
            }
            if (!hasCompletedOnboardingTasks && allComplete)
            {
                CompleteOnboardingTasks();
            }
        }

        /// <summary>
        /// Waits frame by frame until no completion popup is showing, so the new tasks do not
        /// appear over it.
        /// </summary>
        public IEnumerator ShowNewTasksWhenClear(List<TODOTask> tasks)
        {
            while (ui.currentTaskCompletePopup != null)
            {
                yield return null;
            }
            ui.ShowNewTasks(tasks);
        }

        void TasksExpired()
        {
            // Clearing hasExpiry stops Update from calling this method again. When offline, the
            // list is left empty in the Offline state without a refresh.
            hasExpiry = false;
            tasks = null;
                ui.ClearTasks();
            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                ui.SetState(TODOListUI.UIState.Offline);
                return;
            }
            ui.SetState(TODOListUI.UIState.Loading);
            SocialManager.Instance.RefreshTODOTasks(HandleSocialEvents.Instance.gameObject);
        }

        /// <summary>
        /// Estimates when the current daily assignment began as a day before its expiry (now plus
        /// the time remaining), so only records created since then count.
        /// </summary>
        public bool WasCreatedThisTODOAssignment(DateTime createdAt)
        {
            float diff = expiresAt - Time.realtimeSinceStartup;
            // With expiresAt one hour ahead, lastUpdateAt is now + 1 h − 24 h, which is 23 hours
            // ago. The method returns false whenever there is no expiry.
            var lastUpdateAt = DateTime.Now.Add(TimeSpan.FromSeconds(diff)).AddDays(-1);
            return hasExpiry && createdAt > lastUpdateAt;
        }

        /// <summary>
        /// Searches only the onboarding tasks, and the first task with a matching id decides the
        /// result. A parentId that matches no task, including -1, counts as complete.
        /// </summary>
        public bool IsParentTaskComplete(TODOTask task)
        {
            foreach (var possibleTask in onboardingTasks)
            {
                if (possibleTask.TODOTaskId == task.parentId)
                {
                    return possibleTask.done;
                }
            }
            return true;
        }

        public void CompleteOnboardingTasks()
        {
            // The flag is set before the server call, so DidTask switches to the timed tasks
            // immediately.
            hasCompletedOnboardingTasks = true;
            SocialManager.Instance.CompleteOnboardingTasks(HandleSocialEvents.Instance.gameObject);
        }
    }
}
