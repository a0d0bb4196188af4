/*
 * Spawns world-space UI, such as name plates and emote dialog bubbles, as children of scene
 * objects in response to external events. The event handlers only queue boxed (InSceneUIRequest,
 * prefab) tuples. Update drains that queue only once a scene camera is found on the shared
 * blackboard, so earlier requests wait instead of being dropped. Each entry is instantiated under
 * its target, placed by offset and scale, handed the request and camera through SetData, and then
 * tracked. For UIs that report IsSingleton, older UIs of the same type on the same target are
 * hidden first.
 */
namespace CyneRa.PlanetCollabScene.UI
{
    using FishNet.Connection;
    using CyneRa.FishNetModule.Common;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;

    public class PlanetCollab_InSceneUIHandler : PlanetCollabEventBehaviour
    {
        [Header("Handler Components")]
        [SerializeField] PlanetCollabSceneUITypeToGameobjectDictionary _sceneUIDictionary = new PlanetCollabSceneUITypeToGameobjectDictionary();

        [Header("Runtime Datas")]
        [SerializeField, Custom.Editor.InspectorReadOnly] Camera _planetSceneCam;
        [SerializeField] PlanetCollabBusyIndicatorUIDictionaryScriptable _busyIndicatorUIDictionaryScriptable;



        // parent target, spawn prefab
        [Custom.Editor.InspectorReadOnly, SerializeField] List<object> _sceneObjectCandidateTrackingTargets = new List<object>();


        /// <summary>
        /// Holds the spawned UIs that are still tracked. Entries whose objects were destroyed fail
        /// IsValid and are removed at the start of each HandleSceneUIs call.
        /// </summary>
        [Custom.Editor.InspectorReadOnly, SerializeField] List<PlanetCollab_ISceneUI> _runtimeSceneUIs = new List<PlanetCollab_ISceneUI>();


        private void Update()
        {
            // Nothing is processed until a Camera is stored under the scene camera key. Queued
            // candidates stay in the list until then.
            if (!this.ValidateAllEssentialComponents()) return;

            this.ProcessSceneUICandidates();
        }

        private void Start()
        {
            // Publishes the busy indicator scriptable on the shared blackboard so it can be read
            // under this key.
            this._externalDataBlackboard.TryAddData("PlanetCollab_BusyIndicatorUIDictionaryScriptableObject", this._busyIndicatorUIDictionaryScriptable);
        }

        protected override void OnExternalEventListener(string eventName, object eventData)
        {
            // The base handler runs first for every event, including events this class ignores.
            base.OnExternalEventListener(eventName, eventData);

            if (string.IsNullOrEmpty(eventName)) return;



            switch (eventName)
            {
                // Spawns of the local player and of other players both queue the player name plate
                // prefab.
                case "PlanetCollab_OnLocalPlayerSpawned" or "PlanetCollab_OnOtherPlayerSpawned":

                    this.RegisterNamePlateCandidate(eventData, this._sceneUIDictionary[PlanetCollabInSceneUIType.PlayerNamePlate]);
                    break;
                // Other objects get the random-name plate variant instead.
                case "PlanetCollab_TryAddObjectNamePlate":

                    GameObject namePlateSceneUIPrefab = this._sceneUIDictionary[PlanetCollabInSceneUIType.RandomNamePlate];

                    this.RegisterNamePlateCandidate(eventData, namePlateSceneUIPrefab);
                    break;

                case "PlanetCollab_TryDisplayPlayerDialogEmote":

                    GameObject dialogBubblePrefab = this._sceneUIDictionary[PlanetCollabInSceneUIType.PlayerDialogBubble];

                    this.RegisterEmoteCandidate(eventData, dialogBubblePrefab);
                    break;
                default:
                    return;
            }

        }



        /// <summary>
        /// Accepts only a GameObject payload. The plate is placed 2.2 units above the target's
        /// origin in the target's local space.
        /// </summary>
        private void RegisterNamePlateCandidate(object eventData, GameObject sceneUIPrefab)
        {
            if (eventData == null) return;
            if (eventData is not GameObject _sceneObject) return;

            InSceneUIRequest sceneUIRequest = new InSceneUIRequest()
            {
                posOffset = new Vector3(0, 2.2f, 0), //head
                targetObject = _sceneObject,
            };

            this._sceneObjectCandidateTrackingTargets.Add((sceneUIRequest, sceneUIPrefab));
        }


        /// <summary>
        /// Finds the player who sent the emote from the networkId in the JSON payload, using the
        /// active player objects dictionary on the blackboard. A missing dictionary, an unknown id
        /// or a null entry causes the emote to be skipped. The bubble is placed at 2.4, just above
        /// the 2.2 name plate offset, and the parsed info travels as customData.
        /// </summary>
        private void RegisterEmoteCandidate(object eventData, GameObject sceneUIPrefab)
        {
            if (eventData == null) return;

            InSceneDialogBubbleInfo inSceneDialogBubbleInfo = this.ParseNetworkPlayerDialogEmoteInfo(eventData);
            if (inSceneDialogBubbleInfo == null) return;


            if (!this._externalDataBlackboard.TryGetData("PlanetCollab_GameRoom_ActivePlayerObjects", out object networkPlayerRequestObject)) return;
            Dictionary<int, FN_ClientNetworkObject> targetRelatedPlayerObjects = (Dictionary<int, FN_ClientNetworkObject>)networkPlayerRequestObject;
            if (targetRelatedPlayerObjects == null) return;

            if (!targetRelatedPlayerObjects.ContainsKey(inSceneDialogBubbleInfo.networkId)) return;
            FN_ClientNetworkObject targetPlayerNetworkObject = targetRelatedPlayerObjects[inSceneDialogBubbleInfo.networkId];
            if (targetPlayerNetworkObject == null) return;

            InSceneUIRequest sceneUIRequest = new InSceneUIRequest()
            {
                posOffset = new Vector3(0, 2.4f, 0), //head
                targetObject = targetPlayerNetworkObject.gameObject,
                customData = inSceneDialogBubbleInfo,
            };

            this._sceneObjectCandidateTrackingTargets.Add((sceneUIRequest, sceneUIPrefab));

            Debug.Log($"[<color=blue>{nameof(PlanetCollab_InSceneUIHandler)}</color>]: <color=green>player {inSceneDialogBubbleInfo.networkId} sent emote {inSceneDialogBubbleInfo.emoteIndex}</color>");
        }

        private InSceneDialogBubbleInfo ParseNetworkPlayerDialogEmoteInfo(object eventData)
        {
            // The payload must be a (string, RPCTargetType, NetworkConnection) tuple, and only its
            // JSON string is used. Malformed JSON is logged and returns null.
            if (eventData is not ValueTuple<string, RPCTargetType, NetworkConnection> _emoteData) return null;

            try
            {
                return JsonConvert.DeserializeObject<InSceneDialogBubbleInfo>(_emoteData.Item1);
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(PlanetCollab_InSceneUIHandler)}]: error ocurred | {e.Message} |");
            }

            return null;
        }


        private bool ValidateAllEssentialComponents()
        {

            // Reads the camera again every frame, so a replaced blackboard entry takes effect on
            // the next Update.
            if (!this._externalDataBlackboard.TryGetData("PlanetCollab_SceneCamera", out object planetSceneCameraObject)) return false;
            this._planetSceneCam = planetSceneCameraObject as Camera;
            if (this._planetSceneCam == null) return false;

            return true;
        }




        private void ProcessSceneUICandidates()
        {
            if (this._sceneObjectCandidateTrackingTargets == null) return;
            if (this._sceneObjectCandidateTrackingTargets.Count == 0) return;

            // Handles every queued request in the same frame. The queue is then emptied, including
            // entries that were skipped.
            foreach (object arrayElement in this._sceneObjectCandidateTrackingTargets)
            {
                this.HandleSceneUIs(arrayElement);
            }

            this._sceneObjectCandidateTrackingTargets.Clear();
        }


        private void HandleSceneUIs(object candidateTrackingTupleObject)
        {
            // Pruning here stops the tracked list from growing with destroyed UIs.
            this._runtimeSceneUIs.RemoveAll(x => !x.IsValid);

            // Matches the boxed tuple by position; entries of any other shape are dropped.
            if (candidateTrackingTupleObject is not (InSceneUIRequest _request, GameObject _sceneUIPrefab)) return;
            GameObject targetTransformObject = _request.targetObject;
            GameObject sceneUIPrefab = _sceneUIPrefab;

            if (targetTransformObject == null) return;
            if (sceneUIPrefab == null) return;

            // Parenting to the target makes the UI follow it, and the offset and scale below are
            // relative to the target's transform.
            GameObject instantiatedSceneUIObject = Instantiate(sceneUIPrefab, targetTransformObject.transform);
            instantiatedSceneUIObject.transform.localPosition = _request.posOffset;
            instantiatedSceneUIObject.transform.localRotation = Quaternion.identity;
            instantiatedSceneUIObject.transform.localScale = _request.overrideScale;


            PlanetCollab_ISceneUI targetSceneUIInterface = instantiatedSceneUIObject.GetComponent<PlanetCollab_ISceneUI>();
            
            // The new instance is not tracked yet, so it never hides itself. Only earlier UIs with
            // the same GetUIType whose parent is this target are hidden. For example, a second
            // random-name request for the same object destroys the first plate.
            if (targetSceneUIInterface.IsSingleton)
            {
                foreach (PlanetCollab_ISceneUI activeSceneUIInterface in this._runtimeSceneUIs)
                {
                    if (!activeSceneUIInterface.IsValid) continue;
                    if (activeSceneUIInterface.GetUIType != targetSceneUIInterface.GetUIType) continue;
                    if (activeSceneUIInterface.TrackingParent != targetTransformObject) continue;

                    activeSceneUIInterface.HideUI(true);
                }
            }



            // Request and camera go to SetData as one boxed tuple. If the request is rejected, the
            // instance is destroyed and is never tracked.
            bool isDataSet = targetSceneUIInterface.SetData((_request, this._planetSceneCam));
            if (!isDataSet)
            {
                Destroy(instantiatedSceneUIObject);
                return;
            }

            this._runtimeSceneUIs.Add(targetSceneUIInterface);
        }


    }
}
