namespace CyneRa.Legacy
{
    /// <summary>
    /// Keep these members in the same order as SimulatedNetworkType, so that the numbers match if
    /// values pass between them.
    /// </summary>
    public enum SimluatedOfflineType
    {
        None,
        // will only test using UploadHandler and fail when the method returned true
        PerformQueryFails,
        // very similar to ProxyFail which will fail if "uploadHandler.message" in the same line
        ConnectionManagerFails,
        // will fail if both methods is used
        BothFail,
        // will fail the send method due to we want to make sure it will use back the new proxy
        ProxyFails
    }
}
