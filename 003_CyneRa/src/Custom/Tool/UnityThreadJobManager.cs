using System;
using System.Collections.Generic;
using UnityEngine;

namespace Custom.Tool
{
    /// <summary>
    /// Runs actions on the main thread: any thread may hand one to ExecuteInUpdate, and the
    /// manager object made by InitUnityThread runs the queued actions in its next Update, in the
    /// order they came. An action that throws is logged and the rest still run.
    /// </summary>
    public class UnityThreadJobManager : MonoBehaviour
    {
        private static UnityThreadJobManager _instance;
        private static readonly List<Action> _queued = new List<Action>();
        private readonly List<Action> _running = new List<Action>();

        /// <summary>
        /// Creates the manager object once (kept across scenes); hidden in the hierarchy unless
        /// visible. Calling it again does nothing.
        /// </summary>
        public static void InitUnityThread(bool visible = false)
        {
            if (_instance != null) return;
            var go = new GameObject("UnityThreadJobManager");
            if (!visible) go.hideFlags = HideFlags.HideAndDontSave;
            _instance = go.AddComponent<UnityThreadJobManager>();
            DontDestroyOnLoad(go);
        }

        public static void ExecuteInUpdate(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (_queued)
            {
                _queued.Add(action);
            }
        }

        private void Update()
        {
            lock (_queued)
            {
                if (_queued.Count == 0) return;
                _running.AddRange(_queued);
                _queued.Clear();
            }

            foreach (Action action in _running)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            _running.Clear();
        }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
        }
    }
}
