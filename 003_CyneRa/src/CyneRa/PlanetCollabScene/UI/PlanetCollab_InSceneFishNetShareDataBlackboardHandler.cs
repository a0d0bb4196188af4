/*
 * Shows or hides a busy-indicator scene UI above one networked player, driven by changes to shared
 * network blackboard data. SetInSceneFishNetShareDataBlackboardHandlerData supplies the event
 * notifier, blackboard and network object. Start then reads the scene camera from that blackboard
 * and registers listeners. On the blackboard-changed event, this owner's local client network
 * state is deserialized from JSON into busy indicator info. The info's emote index picks a prefab
 * from the scriptable dictionary. That prefab is instantiated as a child and given the request and
 * camera, or the current UI is hidden.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Custom.Editor;
using Custom.PriorityEventService;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using CyneRa.FishNetModule.Client;
using CyneRa.FishNetModule.Common;
using Newtonsoft.Json;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_InSceneFishNetShareDataBlackboardHandler : PlanetCollabEventBehaviour
    {
        [Header("Handler Components")] [SerializeField]
        private PlanetCollabBusyIndicatorUIDictionaryScriptable _busyIndicatorUIDictionaryScriptable;

        [SerializeField] private FN_ClientNetworkObject _clientNetworkObject;

        [Header("Runtime Datas")]
        [InspectorReadOnly]
        [SerializeField]
        private Camera _planetSceneCam;
        /// <summary>
        /// Emote index of the UI currently shown. -1 marks that no indicator is shown.
        /// </summary>
        [Custom.Editor.InspectorReadOnly]
        [SerializeField]
        private int _currentEmoteIndex = -1;
        /// <summary>
        /// Most recent scene UI spawned by HandleSceneUIs. It is replaced when a different emote
        /// arrives and cleared on hide.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private PlanetCollab_ISceneUI _runtimeSceneUI;

        /// <summary>
        /// setup the background handler when the object is spawned
        /// </summary>
        /// <param name="eventNotifier"></param>
        /// <param name="dataBlackboard"></param>
        public void SetInSceneFishNetShareDataBlackboardHandlerData(EventNotifier eventNotifier,
            DataBlackboard dataBlackboard, FN_ClientNetworkObject fN_ClientNetworkObject)
        {
            this._externalEventNotifier = eventNotifier;
            this._externalDataBlackboard = dataBlackboard;

            this._clientNetworkObject = fN_ClientNetworkObject;

            //custom datas to wait for
            if (this._externalDataBlackboard.TryGetData("PlanetCollab_BusyIndicatorUIDictionaryScriptableObject", out var busyIndicatorUIDictionaryData))
            {
                // The busy indicator dictionary is taken from the blackboard only if it is present
                // there. Otherwise the serialized one is kept.
                this._busyIndicatorUIDictionaryScriptable = (PlanetCollabBusyIndicatorUIDictionaryScriptable)busyIndicatorUIDictionaryData;
            }
        }

        /// <summary>
        /// Overridden with an empty body and no base call, so the base class's Awake body does not
        /// run for this handler.
        /// </summary>
        protected override void Awake()
        {
        }

        protected override void OnExternalEventListener(string eventName, object eventData)
        {
            // Base handling runs first. Only the blackboard-changed event is acted on here.
            base.OnExternalEventListener(eventName, eventData);

            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            
            if (eventName == "PlanetCollab_RPC_OnNetworkBlackboardDataChanged")
            {
                this.HandleNetworkBlackboardDataChanged(eventData);
            }
        }

        private void Start()
        {
            if (!this.ValidateAllEssentialComponents())
            {
                Debug.LogError($"[{nameof(PlanetCollab_InSceneFishNetShareDataBlackboardHandler)}]: fail to init the camera component);");
            }

            // Listeners are registered even when the camera lookup failed. In that case spawned
            // UIs receive a null camera.
            this.InitListeners(true);
        }

        private void HandleNetworkBlackboardDataChanged(object eventData)
        {
            // Expects a dictionary keyed by owner id whose values map data keys to containers. A
            // null payload is ignored.
            if (eventData == null)
            {
                return;
            }

            //catching object type and index and parse them
            Dictionary<int, Dictionary<string, CustomDataContainer>> changedNetworkBlackboardData = 
                eventData as Dictionary<int, Dictionary<string, CustomDataContainer>>;
            
            //create an instanced emote
            if (changedNetworkBlackboardData.TryGetValue(this._clientNetworkObject.OwnerId, out var networkStateDictionary))
            {
                // Only the local client network state entry of this object's owner drives the
                // indicator.
                if (networkStateDictionary.TryGetValue("PlanetCollab_LocalClientNetworkState",out var localClientNetworkState))
                {
                    this.HandleBusyIndicatorEmote(localClientNetworkState);
                }
            }
        }

        private void HandleBusyIndicatorEmote(object eventData)
        {
            if (eventData == null)
            {
                return;
            }
            
            CustomDataContainer customDataContainer = eventData as CustomDataContainer;
            
            // The container's JSON text is parsed. An empty string or unparsable JSON yields null
            // and stops here.
            InSceneBusyIndicatorInfo emoteInfo = this.ParseNetworkPlayerBusyIndicatorEmoteInfo(customDataContainer.jsonData);

            if (emoteInfo == null)
            {
                return;
            }
            
            // Info whose network id differs from this object's owner is ignored, even though it
            // arrived under the owner's key.
            if (emoteInfo.networkId != this._clientNetworkObject.OwnerId)
            {
                return;
            }

            int index = emoteInfo.emoteIndex;
            PlanetCollabBusyIndicatorUIType type = PlanetCollabBusyIndicatorUIType.PlayerBusyIndicatorDotBubble;

            // An index that names a defined busy indicator type selects that type. Any other
            // index, such as 99, falls back to the dot bubble.
            if (Enum.IsDefined(typeof(PlanetCollabBusyIndicatorUIType), index))
            {
                type = (PlanetCollabBusyIndicatorUIType)index;
            }
            
            // Expects the chosen type to have an entry in the scriptable's dictionary.
            GameObject targetUIPrefab = this._busyIndicatorUIDictionaryScriptable.planetCollabBusyIndicatorUIDictionary[type];

            // A stored UI that was destroyed elsewhere counts as absent through IsValid.
            bool uiValid = this._runtimeSceneUI != null && this._runtimeSceneUI.IsValid;
            // Sameness is judged on the raw emote index, not the mapped type. Two undefined
            // indices that both map to the dot bubble still count as different.
            bool sameUIType = uiValid && this._currentEmoteIndex == emoteInfo.emoteIndex;

            // A value of 1 means show. Any other value hides.
            if (emoteInfo.isShowOrHide == 1)
            {
                // A live UI for the same index is left alone, so repeated show states do not
                // respawn it.
                if (!uiValid || !sameUIType)
                {
                    if (uiValid)
                    {
                        this._runtimeSceneUI.HideUI(true);
                        this._runtimeSceneUI = null;
                    }
                    
                    // The offset places the UI 2.4 units above this handler's transform. The info
                    // itself travels as the request's custom data.
                    InSceneUIRequest sceneUIRequest = new InSceneUIRequest()
                    {
                        posOffset = new Vector3(0,2.4f,0),
                        customData = emoteInfo
                    };
                
                    this.HandleSceneUIs((sceneUIRequest, targetUIPrefab));

                    this._currentEmoteIndex = emoteInfo.emoteIndex;
                }
            }
            else
            {
                if (uiValid)
                {
                    this._runtimeSceneUI.HideUI(true);
                    this._runtimeSceneUI = null;
                    // Resetting to -1 lets the next show request spawn whatever its index.
                    this._currentEmoteIndex = -1;
                }
            }

            Debug.Log(
                $"[<color=blue>{nameof(PlanetCollab_InSceneUIHandler)}</color>]: <color=green>player {emoteInfo.networkId} sent emote {emoteInfo.emoteIndex}</color>");
        }

        private InSceneBusyIndicatorInfo ParseNetworkPlayerBusyIndicatorEmoteInfo(string eventData)
        {
            // Empty text is treated as no data without calling the deserializer.
            if (eventData == string.Empty)
            {
                return null;
            }
            
            try
            {
                var unPackedData = JsonConvert.DeserializeObject<InSceneBusyIndicatorInfo>(eventData);
                return unPackedData;
            }
            catch (Exception e)
            {
                // Deserialization errors are logged and turned into null, which the caller treats
                // as no info.
                Debug.LogError($"[{nameof(PlanetCollab_InSceneUIHandler)}]: error ocurred | {e.Message} |");
                return null;
            }
        }

        private bool ValidateAllEssentialComponents()
        {
            if (!this._externalDataBlackboard.TryGetData("PlanetCollab_SceneCamera", out var sceneCamData))
            {
                return false;
            }

            // The as-cast yields null for a non-Camera value, which fails validation just like a
            // missing key.
            this._planetSceneCam = sceneCamData as Camera;

            if (this._planetSceneCam == null)
            {
                return false;
            }
            
            return true;
        }

        private void HandleSceneUIs(object candidateTrackingTupleObject)
        {
            // Takes an (InSceneUIRequest, GameObject prefab) tuple. Any other shape, or a null
            // prefab, does nothing.
            if (candidateTrackingTupleObject is not ITuple tuple || tuple.Length != 2 || tuple[0] is not InSceneUIRequest sceneUIRequest
                || tuple[1] is not GameObject candidatePrefab)
            {
                return;
            }
            
            GameObject uiPrefab = candidatePrefab;

            if (uiPrefab == null)
            {
                return;
            }

            // The UI is instantiated under this transform, so the offset, identity rotation and
            // override scale below are local to this object.
            GameObject instantiatedPrefab = Instantiate(uiPrefab, this.transform);

            instantiatedPrefab.transform.localPosition = sceneUIRequest.posOffset;
            instantiatedPrefab.transform.localRotation = Quaternion.identity;
            instantiatedPrefab.transform.localScale = sceneUIRequest.overrideScale;

            // The prefab must carry a PlanetCollab_ISceneUI component. Its SetData receives the
            // request paired with the scene camera.
            PlanetCollab_ISceneUI trackingUI = instantiatedPrefab.GetComponent<PlanetCollab_ISceneUI>();

            var setupResult = trackingUI.SetData((sceneUIRequest, this._planetSceneCam));

            if (setupResult == false)
            {
                // A UI that rejects its data is destroyed at once, and _runtimeSceneUI is not
                // updated.
                Destroy(instantiatedPrefab);
                return;
            }
            
            this._runtimeSceneUI = trackingUI;
        }
    }
}
