/*
 * Applies a pause driven by SuperPauseWaitForChange replies. That request is sent with the current
 * pause state and this object, and replies of that request type are handled in HandleReplies.
 * Pausing zeroes Time.timeScale and shows a popup, and Update unpauses automatically at a
 * real-time deadline. Every pause and unpause sends a new request, so the cycle continues.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;
using DG.Tweening;
using Custom.Tool;

namespace CyneRa.Legacy
{
    public class PauseManager : MonoBehaviour, IMessageReplyHandler
    {
        int _poolingRetries = -1;
        int _poolingTimeout = 240;

        public static PauseManager Instance;
        public GameObject NGUIPanel;
        public IEnumerator listenerCoroutine;
        private float _unpauseAtTime;
        private float _stopListeningAtTime;

        public bool IsListening
        {
            get
            {
                return listenerCoroutine != null;
            }
        }

        public bool IsPaused
        {
            get;
            private set;
        }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Uses realtimeSinceStartup because timeScale is 0 while paused, and scaled time would
        /// never reach the unpause deadline.
        /// </summary>
        private void Update()
        {
            if (IsListening && Time.realtimeSinceStartup > _stopListeningAtTime)
            {
                KillListener();
            }
            if (IsPaused && Time.realtimeSinceStartup > _unpauseAtTime)
            {
                Unpause();
            }
        }

        /// <summary>
        /// Start listening for super pause events for a duration (in seconds). If we're not listening now and there's a change, pause/unpause.
        /// </summary>
        /// <param name="duration"></param>
        public void StartListening(int duration)
        {
            // Each call pushes the listening deadline further out; a request is sent only when not
            // already listening.
            _stopListeningAtTime = Time.realtimeSinceStartup + duration;
            if (!IsListening)
            {
                SocialManager.Instance.SuperPauseWaitForChange(IsPaused, this.gameObject, _poolingRetries, _poolingTimeout);
            }
        }

        public void KillListener()
        {
            if (IsListening)
            {
                StopCoroutine(listenerCoroutine);
                listenerCoroutine = null;
            }
        }

        public void HandleReplies(Dictionary<string, object> aData)
        {
            if ((string)aData["request_type"] == "SuperPauseWaitForChange")
            {
                if (aData.ContainsKey("paused"))
                {
                    // The paused value may be a bool, an int where 1 means paused, or a string
                    // where t means paused. The time value is read only when paused and is an int
                    // or a numeric string, e.g. paused t and time 30 lead to Pause(30).
                    bool serverPause = (aData["paused"] is bool) ? (bool)aData["paused"] : (aData["paused"] is int ? (int)aData["paused"] == 1 : (string)aData["paused"] == "t");
                    float time = serverPause ? ((aData["time"] is int) ? (int)aData["time"] : int.Parse((string)aData["time"])) : 0;

                    // A reply that matches the current state changes nothing.
                    if (serverPause != IsPaused)
                    {
                        if (serverPause)
                        {
                            Pause(time);
                        }
                        else
                        {
                            Unpause();
                        }
                    }
                }
                else
                {
                    // A reply without a paused value re-sends the request with the unchanged
                    // state.
                    SocialManager.Instance.SuperPauseWaitForChange(IsPaused, this.gameObject, _poolingRetries, _poolingTimeout);
                }
            }
        }
        /// <summary>
        /// Pause for a duration (in seconds)
        /// </summary>
        /// <param name="duration"></param>
        public void Pause(float duration)
        {
            if (IsPaused)
            {
                return;
            }

            KillListener();

            //Hide textbox native keyboard
            if (UIInput.selection != null)
            {
                UIInput.selection.RemoveFocus();
            }

            PopupGenerator.ShowViewPopup("AppPausePopup", null);
            NGUIPanel.SetActive(true);
            // IsPaused is already true when the new request is sent, so the request carries the
            // paused state.
            _unpauseAtTime = Time.realtimeSinceStartup + duration;
            Time.timeScale = 0;
            IsPaused = true;
            SocialManager.Instance.SuperPauseWaitForChange(IsPaused, this.gameObject, _poolingRetries, _poolingTimeout);
        }

        public void Unpause()
        {
            if (!IsPaused)
            {
                return;
            }
            KillListener();
            PopupGenerator.HidePopup("AppPausePopup");
            NGUIPanel.SetActive(false);
            // Restores timeScale to exactly 1 rather than to any earlier value.
            Time.timeScale = 1;
            IsPaused = false;

            SocialManager.Instance.SuperPauseWaitForChange(IsPaused, this.gameObject, _poolingRetries, _poolingTimeout);
        }
    }
}
