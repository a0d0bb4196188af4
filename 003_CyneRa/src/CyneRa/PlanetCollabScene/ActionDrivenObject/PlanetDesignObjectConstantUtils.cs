/*
 * Holds the loading states a planet design object can pass through, plus string constants naming
 * the data keys and events tied to such objects. Each data key's value repeats its constant name,
 * while two event values differ from theirs.
 */
#region

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    /// <summary>
    /// None is declared first, so it has the value 0 and is what an unassigned field of this type
    /// holds.
    /// </summary>
    public enum PlanetDesignObjectLoadingStateQueueType
    {
        None,
        Initialized,
        WaitingForConfirm,
        Confirmed,
        IsLoading,
        Loaded,
        ErrorOut,
    }

    public static class PlanetDesignObjectConstantUtils
    {
        #region Data Keys

        /// <summary>
        /// Each value equals its own constant name, so code that writes the literal text matches
        /// code that references the constant.
        /// </summary>
        public const string DataKey_DesignInfo = "DataKey_DesignInfo";
        public const string DataKey_PlanetDesignInfo = "DataKey_PlanetDesignInfo";
        public const string DataKey_ExternalEventNotifier = "DataKey_ExternalEventNotifier";
        public const string DataKey_ExternalDataBlackboard = "DataKey_ExternalDataBlackboard";
        public const string DataKey_ActiveVFXKeys = "DataKey_ActiveVFXKeys";
        public const string DataKey_DesignDisplayFSM = "DataKey_DesignDisplayFSM";
        public const string DataKey_LODObject = "DataKey_LODObject";
        public const string DataKey_ObjectRoot = "DataKey_ObjectRoot";
        public const string DataKey_IsRequestAdd = "DataKey_IsRequestAdd";

        #endregion

        public const string Event_TrySubmitPlanetObjectDataChangesToServer = "Event_TrySubmitPlanetObjectDataChangesToServer";


        public const string Event_OnPlanetObjectDisplayed = "Event_OnPlanetObjectDisplayed";
        public const string Event_OnPlanetObjectDisposed = "Event_OnPlanetObjectDisposed";
        /// <summary>
        /// The value ends in OnUserConfirmDesign, without the Complexity in the constant name, so a
        /// search for the name's text will not find the literal.
        /// </summary>
        public const string Event_OnUserConfirmDesignComplexity = "Event_OnUserConfirmDesign";
        public const string Event_OnAllowPlanetObjectToBuild = "Event_OnAllowPlanetObjectToBuild";

        /// <summary>
        /// Unlike the other events here, the value starts with PlanetCollab_ rather than repeating
        /// the constant name.
        /// </summary>
        public const string Event_OnPlanetDesignQueueInLoad = "PlanetCollab_OnPlanetDesignQueueInLoad";
    }
}
