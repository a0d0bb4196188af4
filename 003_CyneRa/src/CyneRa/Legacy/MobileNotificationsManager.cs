/*
 * Watches for the app coming back from pause. OnApplicationPause sets a static flag on resume,
 * Update starts GetLastNotification on each frame while the flag is set, and the coroutine clears
 * the flag after a 3 second wait.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SmartLocalization;

namespace CyneRa.Legacy
{

    public class MobileNotificationsManager : MonoBehaviour
    {

        static string notificationChannelId;

        static string notificationChannelName;

        static string notificationChannelDescription;

        public static MobileNotificationsManager Instance;

        static bool hasFocusAfterPause;

        void Awake()
        {
            // A second instance removes only this component, not its GameObject, and leaves the
            // first one as Instance.
            if (Instance != null)
            {
                Destroy(this);
                return;
            }
            Instance = this;
        }

        void Start()
        {
        }

        void Update()
        {
            if (hasFocusAfterPause)
            {
                StartCoroutine(GetLastNotification());
            }
        }

        void OnApplicationPause(bool pause)
        {
            // The flag is true when the app resumes and false when it pauses.
            hasFocusAfterPause = !pause;
        }

        public string TriggerTimeSpanNotification(string title, string body, string group, TimeSpan timeSpan, bool repeat)
        {
            Debug.LogError("Not implemented");

            return null;
        }


        IEnumerator GetLastNotification()
        {
            yield return new WaitForSeconds(3);

            // Several of these coroutines can be running by now. The first to finish clears the
            // flag, and the rest find it already false.
            if (hasFocusAfterPause)
            {
                hasFocusAfterPause = false;
            }
        }

    }
}
