using Custom.Tool;

namespace CyneRa.FishNetModule.Client
{
    /// <summary>
    /// Names of the state queue's own events, as the FN_ClientState_* states raise them on the local notifier.
    /// </summary>
    public static class EventConstants
    {
        public const string OnStateComplete = CustomStateQueueGeneric.OnStateComplete;
        public const string OnTryChangeState = CustomStateQueueGeneric.OnTryChangeState;
    }
}
