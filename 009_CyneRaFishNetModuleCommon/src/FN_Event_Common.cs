namespace CyneRa.FishNetModule.Common
{
    /// <summary>
    /// Network object event names as the demo listens to them; the values are those of FN_CommonConstantUtils.
    /// </summary>
    public static class FN_Event_Common
    {
        public const string FN_Event_OnNetworkObjectSpawned = FN_CommonConstantUtils.FN_Event_OnNetworkObjectSpawned;
        public const string FN_Event_OnNetworkObjectDeSpawned = FN_CommonConstantUtils.FN_Event_OnNetworkObjectDeSpawned;
    }
}
