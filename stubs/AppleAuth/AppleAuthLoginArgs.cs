// Stand-in for AppleAuth.AppleAuthLoginArgs (Sign in with Apple plugin): the options of a login request.
using AppleAuth.Enums;

namespace AppleAuth
{
    public struct AppleAuthLoginArgs
    {
        public readonly LoginOptions Options;

        public AppleAuthLoginArgs(LoginOptions options)
        {
            Options = options;
        }
    }
}
