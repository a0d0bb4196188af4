// Stand-in for AppleAuth.AppleAuthManager (Sign in with Apple plugin): native Apple sign-in exists on no platform here; a login request is refused.
using System;
using AppleAuth.Enums;
using AppleAuth.Interfaces;
using AppleAuth.Native;

namespace AppleAuth
{
    public class AppleAuthManager : IAppleAuthManager
    {
        public static bool IsCurrentPlatformSupported { get { return false; } }

        public AppleAuthManager(PayloadDeserializer payloadDeserializer) { }

        public void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback)
        {
            if (errorCallback != null) errorCallback(new Error());
        }

        public void Update() { }

        class Error : IAppleError
        {
            public AuthorizationErrorCode Code { get { return AuthorizationErrorCode.Failed; } }
            public string LocalizedDescription { get { return "Sign in with Apple is not available"; } }
        }
    }
}
