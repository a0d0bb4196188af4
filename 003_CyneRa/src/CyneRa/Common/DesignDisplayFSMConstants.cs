/*
 * Names the events and data slots of a design display state machine as strings. Each value comes
 * from nameof, so the string always equals the constant's name. Renaming a constant therefore
 * changes the key that senders, listeners and stored slots must share.
 */
namespace CyneRa.Common
{
    public static class DesignDisplayFSMConstants
    {
        /// <summary>
        /// The event names, from InitLoad to OnMeshRequestCompleted, are the triggers the machine
        /// reacts to. Their string values are set by the names alone.
        /// </summary>
        public const string DesignDisplayFSMEvent_InitLoad = nameof(DesignDisplayFSMEvent_InitLoad);

        public const string DesignDisplayFSMEvent_OnDisposed = nameof(DesignDisplayFSMEvent_OnDisposed);

        public const string DesignDisplayFSMEvent_ErrorThrown = nameof(DesignDisplayFSMEvent_ErrorThrown);

        public const string DesignDisplayFSMEvent_OnDesignRecreated =
            nameof(DesignDisplayFSMEvent_OnDesignRecreated);

        public const string DesignDisplayFSMEvent_OnMeshMergeCompleted =
            nameof(DesignDisplayFSMEvent_OnMeshMergeCompleted);

        public const string DesignDisplayFSMEvent_OnLODSetupUpdated =
            nameof(DesignDisplayFSMEvent_OnLODSetupUpdated);

        public const string DesignDisplayFSMEvent_OnStandaloneLODCreated =
            nameof(DesignDisplayFSMEvent_OnStandaloneLODCreated);

        public const string DesignDisplayFSMEvent_OnRequestMeshData =
            nameof(DesignDisplayFSMEvent_OnRequestMeshData);

        public const string DesignDisplayFSMEvent_OnMeshRequestCompleted =
            nameof(DesignDisplayFSMEvent_OnMeshRequestCompleted);

        /// <summary>
        /// From here on the constants name data slots rather than events. DesignId, DesignInfo and
        /// SerializedDesignInfo are three distinct strings, so storing under one leaves the other
        /// two unset.
        /// </summary>
        public const string DesignDisplayFSM_DesignId = nameof(DesignDisplayFSM_DesignId);
        public const string DesignDisplayFSM_DesignInfo = nameof(DesignDisplayFSM_DesignInfo);
        public const string DesignDisplayFSM_SerializedDesignInfo = nameof(DesignDisplayFSM_SerializedDesignInfo);
        public const string DesignDisplayFSM_Settings = nameof(DesignDisplayFSM_Settings);
        public const string DesignDisplayFSM_Root = nameof(DesignDisplayFSM_Root);
        public const string DesignDisplayFSM_DesignRoot = nameof(DesignDisplayFSM_DesignRoot);
        public const string DesignDisplayFSM_ShapeCanvas = nameof(DesignDisplayFSM_ShapeCanvas);

        /// <summary>
        /// CombinerRoot, TargetCamera and the two LOD keys are ordinary slot keys like the ones
        /// above. The blank lines around them do not change their values.
        /// </summary>
        public const string DesignDisplayFSM_CombinerRoot = nameof(DesignDisplayFSM_CombinerRoot);

        public const string DesignDisplayFSM_TargetCamera = nameof(DesignDisplayFSM_TargetCamera);

        public const string DesignDisplayFSM_ProgressiveMesh = nameof(DesignDisplayFSM_ProgressiveMesh);
        public const string DesignDisplayFSM_StandaloneLODObject = nameof(DesignDisplayFSM_StandaloneLODObject);
    }
}
