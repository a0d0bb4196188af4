/*
 * Listens to FirebaseManager's push-message event while the component is enabled and turns opened
 * notifications into a queued design load. Each message is first checked so that the design and
 * user keys appear at most once; a message that fails the check is logged and dropped. Messages
 * the user did not open are ignored. An opened message that carries a design_uid key has that uid
 * handed to LoginManager.SetDesignToLoadWhenReady.
 */
using System.Collections.Generic;
using Firebase.Messaging;
using CyneRa.Legacy;
using CyneRa.Utilities;
using UnityEngine;

namespace CyneRa.Notifications
{
    public class AndroidPushNotificationRouter : MonoBehaviour
    {
        [SerializeField] private FirebaseManager _firebaseManager;
        [SerializeField] private LoginManager _loginManager;

        private const string DesignLoadKey = "design_uid";
        private const string UserKey = "user_uid";

        private void Awake()
        {
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable means a disabled router receives nothing
        /// and re-enabling does not add a second handler.
        /// </summary>
        private void OnEnable()
        {
            _firebaseManager.OnPushNotificationMessageReceived += OnPushNotificationMessageReceived;
        }

        private void OnDisable()
        {
            _firebaseManager.OnPushNotificationMessageReceived -= OnPushNotificationMessageReceived;
        }

        /// <summary>
        /// The order is validation, then the opened check, then a key search, so messages that were
        /// not opened are still validated and logged if they are bad.
        /// </summary>
        private void OnPushNotificationMessageReceived(object sender, MessageReceivedEventArgs eventArgs)
        {
            if (!NotificationEventIsValid(eventArgs))
            {
                DebugLogUtils.LogErrorRelease("Bad push notification! " + FirebaseManager.GetMessageStringDebug(sender, eventArgs));
                return;
            }

            // Only event arguments left are notification open events
            if (!eventArgs.Message.NotificationOpened)
            {
                return;
            }

            // Opening a single design load message from notification
            foreach (KeyValuePair<string, string> pair in eventArgs.Message.Data)
            {
                // The loop only detects that the key exists; LoadDesign reads the value itself,
                // and the handler returns after the first match.
                if (pair.Key == DesignLoadKey)
                {
                    LoadDesign(eventArgs);
                    return;
                }
            }
        }

        /// <summary>
        /// Only the design uid is passed on; the user uid is read but not forwarded to
        /// LoginManager.
        /// </summary>
        private void LoadDesign(MessageReceivedEventArgs eventArgs)
        {
            IDictionary<string, string> eventData = eventArgs.Message.Data;
            // Load notification is valid, queue load when possible
            if (!eventData.TryGetValue(DesignLoadKey, out string designUid))
            {
                DebugLogUtils.LogErrorRelease("Event args didn't have design uid key! "
                                              + FirebaseManager.GetMessageStringDebug(null, eventArgs));
                return;
            }

            // User uid key is optional, needed for cross account only
            eventData.TryGetValue(UserKey, out string userUid);

            // Queues design load when user is logged in and apps are all set up
            _loginManager.SetDesignToLoadWhenReady(designUid);
        }



        /// <summary>
        /// Only null arguments and repeated keys make a message invalid, so a message with neither
        /// key still passes and is ignored later by the key search.
        /// </summary>
        private static bool NotificationEventIsValid(MessageReceivedEventArgs eventArgs)
        {
            if (eventArgs == null)
            {
                return false;
            }

            // May not contain a user key
            bool containsUserKey = false;
            bool containsDesignKey = false;

            // Each key may appear at most once
            foreach (KeyValuePair<string, string> pair in eventArgs.Message.Data)
            {
                switch (pair.Key)
                {
                    // A second occurrence of either key rejects the whole message at once.
                    case DesignLoadKey:
                        if (containsDesignKey)
                        {
                            return false;
                        }
                        containsDesignKey = true;
                        break;
                    case UserKey:
                        if (containsUserKey)
                        {
                            return false;
                        }
                        containsUserKey = true;
                        break;
                }
            }
            return true;
        }
    }
}
