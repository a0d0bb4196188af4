// Stand-in for AppleAuth.Enums.LoginOptions (Sign in with Apple plugin): what a login asks for.
namespace AppleAuth.Enums
{
    [System.Flags]
    public enum LoginOptions
    {
        None = 0,
        IncludeFullName = 1 << 0,
        IncludeEmail = 1 << 1,
    }
}
