/*
 * Runs CustomNativeJob work on the .NET thread pool and hands the results back to Unity. QueueJob
 * registers each job under its hash code in three tables (job state, callback, cancellation
 * source) and queues the work with the token as its state; the worker then calls OnCompleteRequest
 * or OnCancelRequested. Completion only flips a flag, and Update polls that flag every frame, so
 * completed callbacks run on the main thread. Cancellation instead removes the entries and invokes
 * the callback directly on the thread that reports it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Custom.Tool
{
    /// <summary>
    /// A state of false means the job is queued or running; true means the worker reported
    /// completion and the next Update will deliver it.
    /// </summary>
    public class JobContainer
    {
        public bool state;
        public CustomNativeJob job;
    }

    public class CustomThreadJobSystem : MonoBehaviour
    {
        public static CustomThreadJobSystem Instance;

        public ConcurrentDictionary<int, JobContainer> JobTracker { get; private set; } = new ConcurrentDictionary<int, JobContainer>();

        /// <summary>
        /// This is a plain Dictionary, unlike the other two tables, so every access to it goes
        /// through actionLock.
        /// </summary>
        public Dictionary<int, Action<JobState, CustomNativeJob>> ActionTracker { get; private set; } = new Dictionary<int, Action<JobState, CustomNativeJob>>();

        public ConcurrentDictionary<int, CancellationTokenSource> CancellationTracker { get; private set; } = new ConcurrentDictionary<int, CancellationTokenSource>();

        private readonly object actionLock = new object();


        private void Awake()
        {
            if (Instance != null)
            {
                // Destroy(this) removes only this component; its GameObject stays.
                Destroy(this);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        private void Update()
        {
            UpdateTrackingState();
        }

        public bool QueueJob(CustomNativeJob nativeJob, Action<JobState, CustomNativeJob> ToDo)
        {
            // Keys come from the job object's hash code. Queuing the same instance again while it
            // is still tracked, or queuing two jobs with equal hashes, makes TryAdd fail and the
            // method returns false.
            int trackingKey = nativeJob.GetHashCode();

            var jobData = new JobContainer { state = false, job = nativeJob };

            if (JobTracker.TryAdd(trackingKey, jobData) == true)
            {
                var cancellationSource = new CancellationTokenSource();
                var token = cancellationSource.Token;
                if (CancellationTracker.TryAdd(trackingKey, cancellationSource) == true)
                {
                    lock (actionLock) ActionTracker.Add(trackingKey, ToDo);
                    // The token is passed as the work item's state, and CustomJob unboxes it from
                    // there.
                    ThreadPool.QueueUserWorkItem((object s) => { nativeJob.CustomJob(s, trackingKey, this); }, token);
                    return true;
                }
                else
                {
                    // Removes the first registration so that a failed queue leaves no entry
                    // behind.
                    JobTracker.TryRemove(trackingKey, out _);
                }
            }
            return false;
        }

        public void OnCompleteRequest(int key)
        {
            if (JobTracker.ContainsKey(key))
            {
                if (JobTracker.TryGetValue(key, out JobContainer nativeJobData))
                {
                    var data = new JobContainer
                    {
                        state = true,
                        job = nativeJobData.job
                    };
                    // A fresh container replaces the old one; TryUpdate succeeds only if the entry
                    // is still the instance just read, so a concurrent replacement or removal is
                    // not overwritten.
                    JobTracker.TryUpdate(key, data, nativeJobData);
                }
            }
        }

        public void UpdateTrackingState()
        {
            if (JobTracker != null && JobTracker.Count > 0)
            {
                // Keys are copied first because worker threads can add or replace entries during
                // the loop; removals wait until the loop has finished.
                List<int> jobTrackerKey = new List<int>(JobTracker.Keys);
                List<int> keysToRemove = new List<int>();

                foreach (var key in jobTrackerKey)
                {
                    if (JobTracker.TryGetValue(key, out JobContainer nativeJobData))
                    {
                        if (nativeJobData.state == true)
                        {
                            Action<JobState, CustomNativeJob> doneAction;
                            lock (actionLock) doneAction = ActionTracker[key];
                            // Reached from Update, so the Completed callback runs on the main
                            // thread.
                            doneAction?.Invoke(JobState.Completed, nativeJobData.job);
                            keysToRemove.Add(key);
                        }
                    }
                }

                foreach (var key in keysToRemove)
                {
                    lock (actionLock) ActionTracker.Remove(key);
                    if (CancellationTracker.TryRemove(key, out CancellationTokenSource doneSource))
                    {
                        doneSource.Dispose();
                    }
                    JobTracker.TryRemove(key, out _);
                }
            }
        }

        public void CancelJob(int hashCodeKey)
        {
            if (CancellationTracker.ContainsKey(hashCodeKey))
            {
                if (CancellationTracker.TryGetValue(hashCodeKey, out CancellationTokenSource cancellationSource))
                {
                    // This only sets the flag. The base CustomJob checks it once on entry, so a
                    // job that has already passed that check still completes, and an unknown key
                    // does nothing.
                    cancellationSource.Cancel();
                }
            }
        }

        public void OnCancelRequested(int key)
        {
            if (CancellationTracker.ContainsKey(key))
            {
                if (CancellationTracker.TryGetValue(key, out CancellationTokenSource cancellationSource))
                {
                    cancellationSource.Dispose();
                }

                Action<JobState, CustomNativeJob> cancelAction;
                lock (actionLock)
                {
                    ActionTracker.TryGetValue(key, out cancelAction);
                    ActionTracker.Remove(key);
                }
                JobTracker.TryRemove(key, out JobContainer nativeJobData);
                CancellationTracker.TryRemove(key, out cancellationSource);

                // Invoked on the thread that reported the cancellation, normally a pool thread, so
                // Cancelled arrives off the main thread; the job is null if it was no longer in
                // JobTracker.
                cancelAction?.Invoke(JobState.Cancelled, nativeJobData?.job);
            }
            return;
        }
    }
}
