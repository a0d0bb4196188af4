// Stand-in for Firebase.Messaging.MessageReceivedEventArgs (Firebase Cloud Messaging): the received message of a push event (no push service is reached here; events only come from code that raises them).
using System;

namespace Firebase.Messaging
{
    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }

        public FirebaseMessage Message { get; private set; }
    }
}
