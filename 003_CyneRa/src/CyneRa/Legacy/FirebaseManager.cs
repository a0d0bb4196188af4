/*
 * Firebase Cloud Messaging helpers. LogTaskCompletion turns a finished Task into a success flag
 * and logs any cancellation or Firebase error. GetMessageStringDebug turns a received push message
 * into a multi-line debug string. The static analytics methods share the isFirebaseInitialized
 * flag and return at once while it is false, and deviceToken is a static string that starts empty.
 */
using System.Collections.Generic;
using Firebase.Messaging;
using Firebase;
using System.Threading.Tasks;
using System;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Legacy
{

    public class FirebaseManager : MonoBehaviour
    {
        /// <summary>
        /// Matches the signature of Firebase's message-received handler, so listeners get the same
        /// sender and MessageReceivedEventArgs.
        /// </summary>
        public delegate void OnPushNotificationMessageReceivedEvent(object sender, Firebase.Messaging.MessageReceivedEventArgs eventArgs);
        public event OnPushNotificationMessageReceivedEvent OnPushNotificationMessageReceived;

        public static string deviceToken = string.Empty;

        static bool isFirebaseInitialized = false;

        const string topic = "CyneRa";

        /// <summary>
        /// Returns true only for a task that ran to completion. The canceled and faulted checks
        /// must come first, because Task.IsCompleted is also true for canceled and faulted tasks;
        /// in any other order a failure would be reported as success.
        /// </summary>
        static bool LogTaskCompletion(Task task, string operation)
        {
            bool complete = false;
            if (task.IsCanceled)
            {
                Debug.Log("[FirebaseManager]: log task operation canceled...");
            }
            else if (task.IsFaulted)
            {
                Debug.LogError("[FirebaseManager]: " + operation + " encountered an error.");
                // Flatten unwraps nested AggregateExceptions so each underlying exception gets its
                // own log line.
                foreach (System.Exception exception in task.Exception.Flatten().InnerExceptions)
                {
                    string errorCode = "";
                    // Only Firebase exceptions carry an ErrorCode, which is cast to the
                    // Messaging.Error enum so its name is logged; any other exception is logged
                    // with an empty code.
                    Firebase.FirebaseException firebaseEx = exception as Firebase.FirebaseException;
                    if (firebaseEx != null)
                    {
                        errorCode = ((Firebase.Messaging.Error)firebaseEx.ErrorCode).ToString();
                    }

                    Debug.LogError(string.Format("[{0}]: {1} | {2} |", "FirebaseManager", errorCode, exception));
                }
            }
            else if (task.IsCompleted)
            {
                complete = true;
            }

            return complete;
        }

        private void Start()
        {
        }

        void OnDestroy()
        {

        }

        public static void LogAnalyticsScreen(string screenName)
        {
            if (isFirebaseInitialized == false)
                return;
        }

        public static void LogAnalyticsEvent(string eventName, float eventValue = -1f)
        {
            if (isFirebaseInitialized == false)
                return;
        }

        public static void SetUserProperty(string name, string property)
        {
            if (isFirebaseInitialized == false)
                return;
        }

        private void InitializeFirebase()
        {
        }


        void OnMessageReceived(object sender, Firebase.Messaging.MessageReceivedEventArgs e)
        {
        }

        static void OnTokenReceived(object sender, Firebase.Messaging.TokenReceivedEventArgs token)
        {
        }

        /// <summary>
        /// Builds the string by appending one line for each field that is present. Notification
        /// fields appear only when Notification is set, and the Android channel only when that
        /// sub-object exists; sender, link and data follow. For example, a message with id m1, no
        /// notification, an empty From, no link and Data {k: v} gives "OnMessageReceived: m1\n -
        /// .Data: \n - -k: v".
        /// </summary>
        public static string GetMessageStringDebug(object sender, Firebase.Messaging.MessageReceivedEventArgs eventArgs)
        {
            string outMessage = "OnMessageReceived: " + eventArgs.Message.MessageId;

            if (eventArgs.Message.Notification != null)
            {
                outMessage += "\n - .Title: " + eventArgs.Message.Notification.Title;
                outMessage += "\n - .Badge: " + eventArgs.Message.Notification.Badge;
                outMessage += "\n - .Body: " + eventArgs.Message.Notification.Body;
                outMessage += "\n - .Icon" + eventArgs.Message.Notification.Icon;

                if (eventArgs.Message.Notification.Android != null)
                {
                    outMessage += "\n - .Android channel_id: " + eventArgs.Message.Notification.Android.ChannelId;
                }
            }

            if (eventArgs.Message.From.Length > 0)
                outMessage += "\n - .From" + eventArgs.Message.From;

            if (eventArgs.Message.Link != null)
                outMessage += "\n - .Link" + eventArgs.Message.Link.ToString();

            if (eventArgs.Message.Data.Count > 0)
            {
                outMessage += "\n - .Data: ";
                foreach (KeyValuePair<string, string> iter in eventArgs.Message.Data)
                {
                    outMessage += "\n - -" + iter.Key + ": " + iter.Value;
                }
            }

            return outMessage;
        }

    }
}
