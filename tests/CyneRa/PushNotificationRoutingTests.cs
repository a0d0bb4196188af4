using System.Collections.Generic;
using CyneRa.Legacy;
using CyneRa.Notifications;
using Firebase.Messaging;
using UnityEngine;
using Xunit;

namespace Tests.CyneRaScenes
{
    /// <summary>
    /// J80: a push notification the user opened with a design uid queues that design's load after login. FirebaseManager's own
    /// OnMessageReceived is empty in this source (no Firebase here), so the test raises its
    /// OnPushNotificationMessageReceived event as the messaging service's handler would.
    /// </summary>
    public class PushNotificationRoutingTests
    {
        /// <summary>The app as the Player starts it: the login scene holds the push messages' manager and the router.</summary>
        static (FirebaseManager firebase, LoginManager login) Setup()
        {
            Tests.LegacySocial.LegacyScenes.BootToHome();
            var router = Object.FindObjectOfType<AndroidPushNotificationRouter>();
            return ((FirebaseManager)Player.SceneBuilder.Get(router, "_firebaseManager"), LoginManager.Instance);
        }

        static void Raise(FirebaseManager firebase, FirebaseMessage message)
        {
            var field = typeof(FirebaseManager).GetField("OnPushNotificationMessageReceived", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            ((System.Delegate)field.GetValue(firebase))?.DynamicInvoke(null, new MessageReceivedEventArgs(message));
        }

        [Fact]
        public void AnOpenedNotificationWithADesignQueuesItsLoad()
        {
            var (firebase, login) = Setup();
            const string uid = "0b7c6f2e-1c2d-4e5f-9a8b-7c6d5e4f3a2b";
            Raise(firebase, new FirebaseMessage { NotificationOpened = true, From = "", Data = new Dictionary<string, string> { { "design_uid", uid } } });
            Assert.Equal(uid, login.designToLoadAfterLogin);
        }

        [Fact]
        public void ANotificationNotOpenedLoadsNothing()
        {
            var (firebase, login) = Setup();
            Raise(firebase, new FirebaseMessage { NotificationOpened = false, From = "", Data = new Dictionary<string, string> { { "design_uid", "0b7c6f2e-1c2d-4e5f-9a8b-7c6d5e4f3a2b" } } });
            Assert.Equal("", login.designToLoadAfterLogin);
        }
    }
}
