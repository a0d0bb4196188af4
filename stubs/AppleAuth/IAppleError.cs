// Stand-in for AppleAuth.Interfaces.IAppleError (Sign in with Apple plugin): a sign-in failure.
using AppleAuth.Enums;

namespace AppleAuth.Interfaces
{
    public interface IAppleError
    {
        AuthorizationErrorCode Code { get; }
        string LocalizedDescription { get; }
    }
}
