namespace CyneRa.Common.SocialEvents
{
    public enum SimulatedNetworkType
    {
        None,
        // will only test using UploadHandler and fail when the method returned true
        PerformQueryFails,
        // very similar to ProxyFail which will fail if "uploadHandler.message" in the same line
        ConnectionManagerFails,
        // will fail if both methods is used
        BothFail,
        // will fail the send method due to we want to make sure it will use back the new proxy
        ProxyFails,
    }
}
