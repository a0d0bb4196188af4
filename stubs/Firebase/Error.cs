// Stand-in for Firebase.Messaging.Error (Firebase Cloud Messaging): the messaging error codes.
namespace Firebase.Messaging
{
    public enum Error
    {
        None = 0,
        Unknown = 1,
    }
}
