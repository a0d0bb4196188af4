// Stand-in for AppleAuth.Native.PayloadDeserializer (Sign in with Apple plugin): reads the native replies, of which there are none here.
namespace AppleAuth.Native
{
    public class PayloadDeserializer
    {
    }
}
