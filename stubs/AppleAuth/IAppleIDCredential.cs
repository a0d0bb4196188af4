// Stand-in for AppleAuth.Interfaces.IAppleIDCredential (Sign in with Apple plugin): the Apple ID credential's code and token.
namespace AppleAuth.Interfaces
{
    public interface IAppleIDCredential : ICredential
    {
        byte[] AuthorizationCode { get; }
        byte[] IdentityToken { get; }
    }
}
