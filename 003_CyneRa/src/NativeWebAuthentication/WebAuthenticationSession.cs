#if UNITY_IOS || UNITY_STANDALONE_OSX
namespace NativeWebAuthentication
{
    [System.Obsolete("Use WebAuthenticationSession for iOS and macOS support")]
    public class iOSWebAuthenticaionSession
    {
        
    }
    
    public class UnitySafariViewController
    {
        
    }

    public class WebAuthenticationSession
    {

    }
}
#else
namespace NativeWebAuthentication
{
    public class WebAuthenticationSession
    {

    }
        
    public class UnitySafariViewController
    {
        
    }
}
#endif
