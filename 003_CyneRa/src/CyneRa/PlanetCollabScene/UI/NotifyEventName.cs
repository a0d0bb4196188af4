namespace CyneRa.PlanetCollabScene.UI
{
    /// <summary>
    /// Event names the planet views and their controllers send each other (view ↔ controller on
    /// the local notifier, and a few scene events on the external one); the values are the
    /// strings the other views use literally.
    /// </summary>
    public static class NotifyEventName
    {
        public const string PlanetCollab_UpdateControllerInfomation = "PlanetCollab_UpdateControllerInfomation";
        public const string PlanetCollab_UpdateUIView = "PlanetCollab_UpdateUIView";
        public const string PlanetCollab_FailFetchServerData = "PlanetCollab_FailFetchServerData";
        public const string PlanetCollab_OnChangeGameState = PlanetCollabConstantUtils.PlanetCollab_OnChangeGameState;
        public const string PlanetCollab_Request_GetDesignReactions = PlanetCollabConstantUtils.PlanetCollab_Request_GetDesignReactions;
        public const string PlanetCollab_Request_UpdateDesignReactions = PlanetCollabConstantUtils.PlanetCollab_Request_UpdateDesignReactions;
        public const string PlanetCollab_UserAction_SendCustomRPC = PlanetCollabConstantUtils.PlanetCollab_UserAction_SendCustomRPC;
    }
}
