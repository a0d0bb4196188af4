// Stand-in for Firebase.Messaging.FirebaseMessage (Firebase Cloud Messaging): a push message's data and whether the user opened it from the notification.
using System.Collections.Generic;

namespace Firebase.Messaging
{
    public sealed class FirebaseMessage
    {
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
        public bool NotificationOpened { get; set; }
        public string MessageId { get; set; }
        public string From { get; set; }
        public FirebaseNotification Notification { get; set; }
        public System.Uri Link { get; set; }
    }
}
