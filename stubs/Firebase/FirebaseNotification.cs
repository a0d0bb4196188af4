// Stand-in for Firebase.Messaging.FirebaseNotification (Firebase Cloud Messaging): the notification part of a push message.
namespace Firebase.Messaging
{
    public sealed class FirebaseNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public string Icon { get; set; }
        public string Badge { get; set; }
        public AndroidNotificationParams Android { get; set; }
    }
}
