/*
 * Collects the string keys the planet collaboration scene uses to name its events, shared data
 * entries, popups, views, loading passes, server requests and networking callbacks, plus one
 * integer default. Separate code can agree on a name by referencing one member here. Code that
 * writes the literal text instead must match the value, and several values differ from their
 * constant names; each such case is noted where it occurs. The regions group the keys by area:
 * core events, cooldowns, settings, character feedback, popups, views, data keys, bootstrap
 * passes, user actions, networking callbacks and tutorial.
 */
using System;
using UnityEngine;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using Obvious.Soap;
using TMPro;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene
{
    /// <summary>
    /// Every member is const, so its value is copied into referencing code at build time; a changed
    /// value takes effect in another assembly only after that assembly is rebuilt.
    /// </summary>
    public static class PlanetCollabConstantUtils
    {
        #region CoreSystemEvent
        
        /// <summary>
        /// Scene lifecycle keys for init, preloading designs and init complete; their values equal
        /// their names.
        /// </summary>
        public const string PlanetCollab_OnInit = "PlanetCollab_OnInit";
        public const string PlanetCollab_OnPreloadPlanetDesigns = "PlanetCollab_OnPreloadPlanetDesigns";

        public const string PlanetCollab_OnDisplayedPlanetObjectChanged = "PlanetCollab_OnDisplayedPlanetObjectChanged";
        
        
        
        public const string PlanetCollab_OnPlanetInitComplete = "PlanetCollab_OnPlanetInitComplete";

        public const string PlanetCollab_OnChangeGameState = "PlanetCollab_OnChangeGameState";
        /// <summary>
        /// The value is PlanetCollab_OnChangePreviousGameState, which drops the To found in the
        /// constant name.
        /// </summary>
        public const string PlanetCollab_OnChangeToPreviousGameState = "PlanetCollab_OnChangePreviousGameState";
        /// <summary>
        /// The value is PlanetCollab_OnAddDesignInfoData, worded differently from the constant
        /// name, so match on the value when searching for literals.
        /// </summary>
        public const string PlanetCollab_OnSelectedDesignToAdd = "PlanetCollab_OnAddDesignInfoData";
        
        //WorldSpace
        public const string PlanetCollab_TrySpawnPlanetDesignObject = "PlanetCollab_TrySpawnPlanetDesignObject";
        /// <summary>
        /// The Try keys in this group name requests; their values equal their names.
        /// </summary>
        public const string PlanetCollab_TryRemovePlanetDesignSceneObject = "PlanetCollab_TryRemovePlanetDesignSceneObject";
        public const string PlanetCollab_TryUpdatePlanetDesignSceneObject = "PlanetCollab_TryUpdatePlanetDesignSceneObject";
        public const string PlanetCollab_TrySyncLatestPlanetDesigns = "PlanetCollab_TrySyncLatestPlanetDesigns";
        
        
        //Event
        public const string PlanetCollab_OnPlanetDesignSceneObjectSpawned = "PlanetCollab_OnPlanetDesignSceneObjectSpawned";
        /// <summary>
        /// Of the Spawned, Removed, Disposed and Updated notifications, only Disposed lacks a Try
        /// request above, and the SyncLatest request has no matching notification.
        /// </summary>
        public const string PlanetCollab_OnPlanetDesignSceneObjectRemoved = "PlanetCollab_OnPlanetDesignSceneObjectRemoved";
        public const string PlanetCollab_OnPlanetDesignSceneObjectDisposed = "PlanetCollab_OnPlanetDesignSceneObjectDisposed";
        public const string PlanetCollab_OnPlanetDesignSceneObjectUpdated = "PlanetCollab_OnPlanetDesignSceneObjectUpdated";
        
        //Reactions
        public const string PlanetCollab_OnPlanetDesignReactionChanged = "PlanetCollab_OnPlanetDesignReactionChanged";
        
        public const string PlanetCollab_OnPlanetDesignObjectSelected = "PlanetCollab_OnPlanetDesignObjectSelected";
        
        public const string PlanetCollab_OnPlanetDesignObjectUnSelected = "PlanetCollab_OnPlanetDesignObjectUnSelected";

        public const string PlanetCollab_OnRequestOutfitLoad = "PlanetCollab_OnRequestOutfitLoad";
        
        
        //FishNet
        public const string PlanetCollab_TryConnectToFishNetLobby = "PlanetCollab_TryConnectToFishNetLobby";
        /// <summary>
        /// Room and connection requests; each value repeats its name.
        /// </summary>
        public const string PlanetCollab_TryCreateOrJoinGameRoom = "PlanetCollab_TryCreateOrJoinGameRoom";
        public const string PlanetCollab_TryDisconnectFromServer = "PlanetCollab_TryDisconnectFromServer";
        public const string PlanetCollab_TrySpawnFishNetObject = "PlanetCollab_TrySpawnFishNetObject";
        public const string PlanetCollab_TrySpawnLocalPlayer = "PlanetCollab_TrySpawnLocalPlayer";
        public const string PlanetCollab_TryDespawnLocalPlayer = "PlanetCollab_TryDespawnLocalPlayer";

        /// <summary>
        /// Spawn and despawn notifications come as four keys, split by local player and other
        /// players.
        /// </summary>
        public const string PlanetCollab_OnLocalPlayerSpawned = "PlanetCollab_OnLocalPlayerSpawned";
        public const string PlanetCollab_OnOtherPlayerSpawned = "PlanetCollab_OnOtherPlayerSpawned";
        public const string PlanetCollab_OnLocalPlayerDespawned = "PlanetCollab_OnLocalPlayerDespawned";
        public const string PlanetCollab_OnOtherPlayerDespawned = "PlanetCollab_OnOtherPlayerDespawned";
        
        
        /// <summary>
        /// The value is PlanetCollab_TryAddObjectNamePlate, without the Random found in the
        /// constant name.
        /// </summary>
        public const string PlanetCollab_TryAddObjectRandomNamePlate = "PlanetCollab_TryAddObjectNamePlate";
        public const string PlanetCollab_TryDisplayPlayerDialogEmote = "PlanetCollab_TryDisplayPlayerDialogEmote";
        public const string PlanetCollab_TryAddOrUpdateLocalPlayerInfo = "PlanetCollab_TryAddOrUpdateLocalPlayerInfo";
        /// <summary>
        /// The value is PlanetCollab_TryUpdateLocalPlayerSharedData, leaving out AddOr, whereas the
        /// removal key on the next line keeps its full name as its value.
        /// </summary>
        public const string PlanetCollab_TryAddOrUpdateLocalPlayerSharedData = "PlanetCollab_TryUpdateLocalPlayerSharedData";
        public const string PlanetCollab_TryRemoveLocalPlayerSharedData = "PlanetCollab_TryRemoveLocalPlayerSharedData";
        
        
        /// <summary>
        /// These three values drop the On from their constant names; for example,
        /// OnResetCurrentGridSystemMode maps to PlanetCollab_ResetCurrentGridSystemMode.
        /// </summary>
        public const string PlanetCollab_OnResetCurrentGridSystemMode = "PlanetCollab_ResetCurrentGridSystemMode";
        public const string PlanetCollab_OnSetCurrentGridSystemModeBuild = "PlanetCollab_SetCurrentGridSystemModeBuild";
        public const string PlanetCollab_OnSetCurrentGridSystemModeDeconstruct = "PlanetCollab_SetCurrentGridSystemModeDeconstruct";
        public const string PlanetCollab_OnTriggerBuildableListInit = "PlanetCollab_OnTriggerBuildableListInit";
        public const string PlanetCollab_OnTriggerBuildablePlacement = "PlanetCollab_OnTriggerBuildablePlacement";

        /// <summary>
        /// Grid system init and dispose keys, paired by name; both values equal their names.
        /// </summary>
        public const string PlanetCollab_OnInitGridSystem = "PlanetCollab_OnInitGridSystem";
        public const string PlanetCollab_OnDisposeGridSystem = "PlanetCollab_OnDisposeGridSystem";

        public const string PlanetCollab_TriggerLoadingDoneCutscene = "PlanetCollab_TriggerLoadingDoneCutscene";

        #endregion


        #region CCD Events

        /// <summary>
        /// Cooldown keys use a CCD_ prefix and different wording: RequestNewCoolDown maps to
        /// CCD_OnAddCoolDown, and OnCoolDownsComplete maps to CCD_OnCoolDownRemoved.
        /// </summary>
        public const string PlanetCollab_RequestNewCoolDown = "CCD_OnAddCoolDown";
        public const string PlanetCollab_OnCoolDownsComplete = "CCD_OnCoolDownRemoved";

        #endregion

        #region SettingEvents
        /// <summary>
        /// One change key per setting: player name, player level, graphics, and four volume
        /// channels (master, background, SFX, narrative).
        /// </summary>
        public const string PlanetCollab_PlayerNameSettingChange = "PlanetCollab_PlayerNameSettingChange";
        public const string PlanetCollab_PlayerLevelSettingChange = "PlanetCollab_PlayerLevelSettingChange";
        public const string PlanetCollab_GraphicSettingChange = "PlanetCollab_GraphicSettingChange";
        public const string PlanetCollab_MasterVolumeSettingChange = "PlanetCollab_MasterVolumeSettingChange";
        public const string PlanetCollab_BackgroundVolumeSettingChange = "PlanetCollab_BackgroundVolumeSettingChange";
        public const string PlanetCollab_SFXVolumeSettingChange = "PlanetCollab_SFXVolumeSettingChange";
        public const string PlanetCollab_NarrativeVolumeSettingChange = "PlanetCollab_NarrativeVolumeSettingChange";
        #endregion SettingEvents

        #region CharacterMMFEvents

        /// <summary>
        /// Local player movement keys; crouching has separate keys for going down (Crouched) and
        /// coming up (UnCrouched).
        /// </summary>
        public const string PlanetCollab_OnLocalPlayerMoveStep = "PlanetCollab_OnLocalPlayerMoveStep";
        public const string PlanetCollab_OnLocalPlayerLanded = "PlanetCollab_OnLocalPlayerLanded";
        public const string PlanetCollab_OnLocalPlayerJumped = "PlanetCollab_OnLocalPlayerJumped";
        public const string PlanetCollab_OnLocalPlayerCrouched = "PlanetCollab_OnLocalPlayerCrouched";
        public const string PlanetCollab_OnLocalPlayerUnCrouched = "PlanetCollab_OnLocalPlayerUnCrouched";
        
        /// <summary>
        /// One key for each design edit action: add, move, rotate, scale and remove.
        /// </summary>
        public const string PlanetCollab_OnLocalPlayerAddDesign = "PlanetCollab_OnLocalPlayerAddDesign";
        public const string PlanetCollab_OnLocalPlayerMoveDesign = "PlanetCollab_OnLocalPlayerMoveDesign";
        public const string PlanetCollab_OnLocalPlayerRotateDesign = "PlanetCollab_OnLocalPlayerRotateDesign";
        public const string PlanetCollab_OnLocalPlayerScaleDesign = "PlanetCollab_OnLocalPlayerScaleDesign";
        public const string PlanetCollab_OnLocalPlayerRemoveDesign = "PlanetCollab_OnLocalPlayerRemoveDesign";

        public const string PlanetCollab_OnTogglePlayerControl = "PlanetCollab_OnTogglePlayerControl";
        /// <summary>
        /// The value equals the name, but the prefix is PlanetPlayerController_ instead of the
        /// PlanetCollab_ used by its neighbours.
        /// </summary>
        public const string PlanetPlayerController_SetJoyStickReference = "PlanetPlayerController_SetJoyStickReference";
        
        public const string PlanetCollab_SendPlayerPing = "PlanetCollab_SendPlayerPing";
        
        public const string PlanetCollab_OnLocalPlayerGhostModeChanged = "PlanetCollab_OnLocalPlayerGhostModeChanged";
        #endregion

        
        #region CharacterMoreMountainFeelEvents

        /// <summary>
        /// These parallel the local player keys above, with an MMF_ segment and no Local. There is
        /// no UnCrouched counterpart, and ghost mode appears as OnPlayerInGhostMode rather than as
        /// a changed event.
        /// </summary>
        public const string PlanetCollab_MMF_OnPlayerMoveStep = "PlanetCollab_MMF_OnPlayerMoveStep";
        public const string PlanetCollab_MMF_OnPlayerLanded = "PlanetCollab_MMF_OnPlayerLanded";
        public const string PlanetCollab_MMF_OnPlayerJumped = "PlanetCollab_MMF_OnPlayerJumped";
        public const string PlanetCollab_MMF_OnPlayerCrouched = "PlanetCollab_MMF_OnPlayerCrouched";

        public const string PlanetCollab_MMF_OnPlayerAddDesign = "PlanetCollab_MMF_OnPlayerAddDesign";
        public const string PlanetCollab_MMF_OnPlayerMoveDesign = "PlanetCollab_MMF_OnPlayerMoveDesign";
        public const string PlanetCollab_MMF_OnPlayerRotateDesign = "PlanetCollab_MMF_OnPlayerRotateDesign";
        public const string PlanetCollab_MMF_OnPlayerScaleDesign = "PlanetCollab_MMF_OnPlayerScaleDesign";
        public const string PlanetCollab_MMF_OnPlayerRemoveDesign = "PlanetCollab_MMF_OnPlayerRemoveDesign";
        
        public const string PlanetCollab_MMF_OnPlayerInGhostMode = "PlanetCollab_MMF_OnPlayerInGhostMode";
        #endregion

        #region Popup Events

        /// <summary>
        /// Both popup values start with EventNotifiedPopupEvent_, not the PopupEvent_ seen in the
        /// constant names.
        /// </summary>
        public const string PopupEvent_ShowPopup = "EventNotifiedPopupEvent_ShowPopup";
        public const string PopupEvent_HidePopup = "EventNotifiedPopupEvent_HidePopup";
        /// <summary>
        /// The constant name starts with PlanetCollabPopup_, but the value starts with
        /// PlanetCollab_, like the other popup values below it.
        /// </summary>
        public const string PlanetCollabPopup_LeavePlanetPopup = "PlanetCollab_LeavePlanetPopup";
        public const string PlanetCollab_FeedbackAddSuccessPopup = "PlanetCollab_FeedbackAddSuccessPopup";
        public const string PlanetCollab_DeleteDesignPopup = "PlanetCollab_DeleteDesignPopup";
        public const string PlanetCollab_DesignComplexityPopup = "PlanetCollab_DesignComplexityPopup";
        public const string PlanetCollab_DisconnectedPopup = "PlanetCollab_DisconnectedPopup";
        public const string PlanetCollab_RequireNewerAppVersionPopup = "PlanetCollab_RequireNewerAppVersionPopup";
        public const string PlanetCollab_MessagePopup = "PlanetCollab_MessagePopup";
        #endregion
        
        #region PlanetCollabView Events

        /// <summary>
        /// This prefix is kept apart from the view names that follow, none of which start with it;
        /// those values are bare names such as LoadingView, with no PlanetCollab_ prefix.
        /// </summary>
        public const string PlanetCollabViewPrefix = "Show";
        public const string PlanetCollabView_LoadingView = "LoadingView";
        public const string PlanetCollabView_TutorialView = "TutorialView";
        public const string PlanetCollabView_EmptyView = "EmptyView";
        public const string PlanetCollabView_PlayView = "PlayView";
        public const string PlanetCollabView_AddCommentView = "AddCommentView";
        public const string PlanetCollabView_AddReactionView = "AddReactionView";
        public const string PlanetCollabView_DesignInspectionView = "DesignInspectionView";
        public const string PlanetCollabView_FeedbackView = "FeedbackView";
        public const string PlanetCollabView_TourModeView = "TourModeView";
        public const string PlanetCollabView_ViewDesignView = "ViewDesignView";
        public const string PlanetCollabView_SettingsView = "SettingsView";
        public const string PlanetCollabView_AddDesignGalleryView = "AddDesignGalleryView";
        public const string PlanetCollabView_EmoteView = "EmoteView";
        public const string PlanetCollabView_ModifyDesignView = "ModifyDesignView";
        public const string PlanetCollabView_PlaceDesignView = "PlaceDesignView";
        #endregion
        
        #region Data Keys

        /// <summary>
        /// The data keys region continues down to the highlight, selection, scale and device keys
        /// before the bootstrap passes.
        /// </summary>
        public const string PlanetCollab_PlayerOwnedDesignOrderedDict = "PlanetCollab_PlayerOwnedDesignOrderedDict";
        public const string PlanetCollab_PlayerAllowPlaceDesignDict = "PlanetCollab_PlayerAllowPlaceDesignDict";
        public const string PlanetCollab_LocalPlayerNetworkObject = "PlanetCollab_LocalPlayerNetworkObject";
        public const string PlanetCollab_LocalPlayerController = "PlanetCollab_LocalPlayerController";
        public const string PlanetCollab_LocalFishNetClientId = "PlanetCollab_LocalFishNetClientId";
        public const string PlanetCollab_LocalClientNetworkConnection = "PlanetCollab_LocalClientNetworkConnection";
        public const string PlanetCollab_LocalPlayerGhostModeStatus = "PlanetCollab_LocalPlayerGhostModeStatus";
        /// <summary>
        /// The value is PlanetCollab_LocalClientNetworkState, unrelated in wording to the constant
        /// name.
        /// </summary>
        public const string PlanetCollab_ClientBusyIndicatorInfo = "PlanetCollab_LocalClientNetworkState";
        /// <summary>
        /// The ME_ keys cover the local user's id, display name, level, school flag, admin flag and
        /// outfit id.
        /// </summary>
        public const string PlanetCollab_ME_UserId = "PlanetCollab_ME_UserId";
        public const string PlanetCollab_ME_UserDisplayName = "PlanetCollab_ME_UserDisplayName";
        public const string PlanetCollab_ME_UserLevel = "PlanetCollab_ME_UserLevel";
        public const string PlanetCollab_ME_IsSchoolUser = "PlanetCollab_ME_IsSchoolUser";
        public const string PlanetCollab_ME_IsAdmin = "PlanetCollab_ME_IsAdmin";
        public const string PlanetCollab_ME_UserOutfitID = "PlanetCollab_ME_UserOutfitID";
        public const string PlanetCollab_SceneCamera = "PlanetCollab_SceneCamera";
        public const string PlanetCollab_CurrentPlanetConfigSettings = "PlanetCollab_CurrentPlanetConfigSettings";
        /// <summary>
        /// These two values lack the PlanetCollab_ prefix: one is the bare text 3DScene, and the
        /// other is Layer_InteractOthers.
        /// </summary>
        public const string PlanetCollab_Layer_3DScene = "3DScene";
        public const string PlanetCollab_Layer_InteractOthers = "Layer_InteractOthers";

        public const string PlanetCollab_CameraDownScaleRenderTexture = "PlanetCollab_CameraDownScaleRenderTexture";
        public const string PlanetCollab_DefaultScreenResolution = "PlanetCollab_DefaultScreenResolution";
        
        public const string PlanetCollab_CurrentPlanetSummaryInfo = "PlanetCollab_CurrentPlanetSummaryInfo";
        /// <summary>
        /// The value ends in CurrentPlanetDesigns, without the Infos found in the constant name.
        /// </summary>
        public const string PlanetCollab_CurrentPlanetDesignInfos = "PlanetCollab_CurrentPlanetDesigns";

        public const string PlanetCollab_GameRoom_ActivePlayerList = "PlanetCollab_GameRoom_ActivePlayerList";
        public const string PlanetCollab_GameRoom_ActivePlayerObjects = "PlanetCollab_GameRoom_ActivePlayerObjects";
        public const string PlanetCollab_GameRoom_AllSharedCustomDatas = "PlanetCollab_GameRoom_AllSharedCustomDatas";
        public const string PlanetCollab_GameRoom_LocalCustomDatasToShare = "PlanetCollab_GameRoom_LocalCustomDatasToShare";
        
        public const string PlanetCollab_IsCurrentActiveGridSytemCanPlace = "PlanetCollab_IsCurrentActiveGridSytemCanPlace";
        public const string PlanetCollab_GetCurrentActiveGridSytem = "PlanetCollab_GetCurrentActiveGridSytem";

        public const string PlanetCollab_IsPointOverUI = "PlanetCollab_IsPointOverUI";
        public const string PlanetCollab_GetCurrentGridSystemMousePosition = "PlanetCollab_GetCurrentGridSystemMousePosition";
        public const string PlanetCollab_AddLastMousePosition = "PlanetCollab_AddLastMousePosition";
        public const string PlanetCollab_ActivePlanetDesignObjects = "PlanetCollab_ActivePlanetDesignObjects";

        public const string PlanetCollab_ActivePlanetDesignsInLoading = "PlanetCollab_ActivePlanetDesignsInLoading";

        public const string PlanetCollab_InspectingDesignObject = "PlanetCollab_InspectingDesignObject";
        
        /// <summary>
        /// Marked Obsolete, so each reference to it raises a warning at build time, though the
        /// value stays usable.
        /// </summary>
        [Obsolete]
        public const string PlanetCollab_UserPlacedDesign = "PlanetCollab_UserPlacedDesign";
        
        //Highlight Item Constants
        public const string PlanetCollab_OnToggleHighlightManager = "PlanetCollab_OnToggleHighlightManager";
        /// <summary>
        /// The highlight and selection keys below sit inside the data keys region; their values
        /// equal their names, except SetCurrentPlayMode.
        /// </summary>
        public const string PlanetCollab_OnEmoteViewVisibilityChanged = "PlanetCollab_OnEmoteViewVisibilityChanged";

        public const string PlanetCollab_OnSelectObject = "PlanetCollab_OnSelectObject";
        public const string PlanetCollab_OnToggleObject = "PlanetCollab_OnToggleObject";
        public const string PlanetCollab_OnUnselectObject = "PlanetCollab_OnUnselectObject";
        public const string PlanetCollab_SetGameObjectHighlightEffect = "PlanetCollab_SetGameObjectHighlightEffect";
        public const string PlanetCollab_SetSelectOnClick = "PlanetCollab_SetSelectOnClick";
        public const string PlanetCollab_SetEnableHighlight = "PlanetCollab_SetEnableHighlight";
        public const string PlanetCollab_SetAutoDisable = "PlanetCollab_SetAutoDisable";
        /// <summary>
        /// The value is PlanetCollab_CurrentPlayMode, without the Set found in the constant name.
        /// </summary>
        public const string PlanetCollab_SetCurrentPlayMode = "PlanetCollab_CurrentPlayMode";
		
        //Handler Gizmo Constants
        public const string PlanetCollab_ScaleReferenceObjectRenderer = "PlanetCollab_ScaleReferenceObjectRenderer";

        /// <summary>
        /// The value is PlanetCollab_CurrentInputSystem; Priority appears only in the constant
        /// name.
        /// </summary>
        public const string PlanetCollab_CurrentInputSystemPriority = "PlanetCollab_CurrentInputSystem";

        public const string PlanetCollab_Mission_ChallengeCourseDescription = "PlanetCollab_Mission_ChallengeCourseDescription";

        /// <summary>
        /// Four design scale keys (minimum, maximum, standard, normalize) follow, then focus
        /// distance and a device memory table key.
        /// </summary>
        public const string PlanetCollab_DesignMinScale = "PlanetCollab_DesignMinScale";
        public const string PlanetCollab_DesignMaxScale = "PlanetCollab_DesignMaxScale";
        public const string PlanetCollab_DesignStandardScale = "PlanetCollab_DesignStandardScale";
        public const string PlanetCollab_DesignNormalizeScale = "PlanetCollab_DesignNormalizeScale";
        
        public const string PlanetCollab_DesignFocusDistance = "PlanetCollab_DesignFocusDistance";
        public const string PlanetCollab_DeviceMemoryTable = "PlanetCollab_DeviceMemoryTable";
        #endregion
        
        #region Bootstrap Pass
        /// <summary>
        /// Loading pass keys for UI, environment, network and player spawn, followed by two loading
        /// bar keys for the message and the step.
        /// </summary>
        public const string PlanetCollab_UIPass = "PlanetCollab_UIPass";
        public const string PlanetCollab_EnvironmentPass = "PlanetCollab_EnvironmentPass";
        public const string PlanetCollab_NetworkPass = "PlanetCollab_NetworkPass";
        public const string PlanetCollab_PlayerSpawnPass = "PlanetCollab_PlayerSpawnPass";
        public const string PlanetCollab_LoadingBarMessage = "PlanetCollab_LoadingBarMessage";
        public const string PlanetCollab_LoadingBarStepSet = "PlanetCollab_LoadingBarStepSet";
        #endregion
        

        /// <summary>
        /// This is the only non-string member; at -1 it is below zero, so it never equals an id in
        /// the zero-or-greater range.
        /// </summary>
        public const int planetCollab_DefaultAddPlanetDesignId = -1;

        #region UserAction Event Callbacks
        /// <summary>
        /// This region also holds the Request_ keys below, one per server operation: planet
        /// summary, designs, add or update, delete, reading reactions, updating reactions, and
        /// allowed designs.
        /// </summary>
        public const string PlanetCollab_UserAction_SendCustomRPC = "PlanetCollab_UserAction_SendCustomRPC";
        public const string PlanetCollab_UserAction_OnServerAddDesignComplete = "PlanetCollab_UserAction_OnServerAddDesignComplete";
        public const string PlanetCollab_UserAction_OnServerUpdateDesignComplete = "PlanetCollab_UserAction_OnServerUpdateDesignComplete";
        public const string PlanetCollab_UserAction_OnServerRemoveDesignComplete = "PlanetCollab_UserAction_OnServerRemoveDesignComplete";
        

        public const string PlanetCollab_Request_GetPlanetSummaryInfo = "PlanetCollab_Request_GetPlanetSummaryInfo";
        public const string PlanetCollab_Request_GetPlanetDesigns = "PlanetCollab_Request_GetPlanetDesigns";
        public const string PlanetCollab_Request_AddOrUpdatePlanetDesign = "PlanetCollab_Request_AddOrUpdatePlanetDesign";
        public const string PlanetCollab_Request_DeletePlanetDesign = "PlanetCollab_Request_DeletePlanetDesign";
        public const string PlanetCollab_Request_GetDesignReactions = "PlanetCollab_Request_GetDesignReactions";
        public const string PlanetCollab_Request_UpdateDesignReactions = "PlanetCollab_Request_UpdateDesignReactions";

        public const string PlanetCollab_Request_GetPlanetAllowDesign = "PlanetCollab_Request_GetPlanetAllowDesign";
        #endregion
        #region FishNet Event Callbacks

        /// <summary>
        /// The value is PlanetCollab_RPC_OnPlayerUpdateDesign, without the Other found in the
        /// constant name.
        /// </summary>
        public const string PlanetCollab_RPC_OnOtherPlayerUpdateDesign = "PlanetCollab_RPC_OnPlayerUpdateDesign";
        public const string PlanetCollab_RPC_OnNetworkPlayerListChanged = "PlanetCollab_RPC_OnNetworkPlayerListChanged";
        public const string PlanetCollab_RPC_OnNetworkBlackboardDataChanged = "PlanetCollab_RPC_OnNetworkBlackboardDataChanged";

        public const string PlanetCollab_RPC_OnOtherPlayerPinging = "PlanetCollab_RPC_OnOtherPlayerPinging";

        #endregion

        #region Tutorial

        /// <summary>
        /// Tutorial keys: one tap completion key and two flag names, IsFirstTimeTap and
        /// HasReadGhostModePopup.
        /// </summary>
        public const string PlanetCollab_PlayerTapFloorActionComplete = "PlanetCollab_PlayerTapFloorActionComplete";
        public const string PlanetCollab_Tutorial_IsFirstTimeTap = "PlanetCollab_Tutorial_IsFirstTimeTap";
        public const string PlanetCollab_Tutorial_HasReadGhostModePopup = "PlanetCollab_Tutorial_HasReadGhostModePopup" ;
        #endregion
    }
}
