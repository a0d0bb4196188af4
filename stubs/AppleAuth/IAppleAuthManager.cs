// Stand-in for AppleAuth.Interfaces.IAppleAuthManager (Sign in with Apple plugin): the sign-in manager's calls.
using System;

namespace AppleAuth.Interfaces
{
    public interface IAppleAuthManager
    {
        void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback);
        void Update();
    }
}
