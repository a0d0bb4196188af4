// Stand-in for Firebase.Messaging.AndroidNotificationParams (Firebase Cloud Messaging): a notification's Android settings.
namespace Firebase.Messaging
{
    public sealed class AndroidNotificationParams
    {
        public string ChannelId { get; set; }
    }
}
