// Stand-in for AppleAuth.Interfaces.ICredential (Sign in with Apple plugin): a credential a sign-in returns.
namespace AppleAuth.Interfaces
{
    public interface ICredential
    {
    }
}
