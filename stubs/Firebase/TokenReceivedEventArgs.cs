// Stand-in for Firebase.Messaging.TokenReceivedEventArgs (Firebase Cloud Messaging): the registration token of a token event (no push service is reached here, so none comes).
using System;

namespace Firebase.Messaging
{
    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token) { Token = token; }

        public string Token { get; private set; }
    }
}
