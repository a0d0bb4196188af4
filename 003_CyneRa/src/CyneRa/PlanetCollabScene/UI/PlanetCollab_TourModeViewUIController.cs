/*
 * Drives the tour-mode view by answering the view's local events. It reads the active planet
 * design table from the shared blackboard to select designs, fill the info panel and feed
 * thumbnail textures to windows. Thumbnails already cached on a design go straight to the window;
 * others are queued by design globalUID and sent as cover-picture requests from Update, one per
 * frame with at most three outstanding. When a looked-up planet is missing or incomplete, a
 * throttled refresh wipes the local blackboard and all texture bookkeeping and asks the view to
 * rebuild, after which SetUpView republishes the design list.
 */
using Custom.PriorityEventService;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using CyneRa.PlanetCollabScene.DataCaching;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_TourModeViewUIController : PlanetCollab_BaseViewUIController
    {
        /// <summary>
        /// The shared blackboard must hold "PlanetCollab_DeviceMemoryTable" by Start, and most
        /// methods also read the "PlanetCollab_ActivePlanetDesignObjects" table, keyed by planet
        /// ID, from it.
        /// </summary>
        [SerializeField] private DataBlackboard _externalBlackboard;
        /// <summary>
        /// Pending thumbnail requests keyed by design globalUID, each holding the planet ID to look
        /// up again at send time and the window that asked.
        /// </summary>
        private Dictionary<string, (string planetID, GameObject request)> _textureRequestQueue = new();
        /// <summary>
        /// globalUIDs whose request has been sent but not yet reported finished; its count caps how
        /// many requests are outstanding.
        /// </summary>
        private List<string> _sentTextureRequests = new();
        /// <summary>
        /// globalUIDs of textures currently shown in windows; the same UID can appear once per
        /// showing, and ClearTexture only destroys a design's textures when its last entry is gone.
        /// </summary>
        private List<string> _displayedTextures = new();
        /// <summary>
        /// Example: with five requests queued and none outstanding, Update sends one on each of
        /// three frames, then waits until HandleFinishTexture frees a slot.
        /// </summary>
        private int maxRequests = 3;
        /// <summary>
        /// Set in Start on low-memory devices and never reset here; while true, this class
        /// requests, finishes and destroys no textures.
        /// </summary>
        private bool _disableTextureRequest = false;
        /// <summary>
        /// Seconds left before another refresh may fire; Update lowers it every frame and it may go
        /// below zero, which just means a refresh is allowed.
        /// </summary>
        private float _refreshTimer = 0;
        private float _refreshCooldown = 5;
        /// <summary>
        /// Marks a refresh asked for during the cooldown, so that Update can fire it once the timer
        /// runs out.
        /// </summary>
        private bool _refreshRequested = false;

        void Start()
        {
            // Removing each handler before adding it keeps a single subscription per notifier.
            _localEventNotifier.OnEventNotified -= OnLocalEventReceived;
            _localEventNotifier.OnEventNotified += OnLocalEventReceived;
            _externalEventNotifier.OnEventNotified -= OnExternalEventReceived;
            _externalEventNotifier.OnEventNotified += OnExternalEventReceived;
            // The entry must exist and be a MemorySizeToIntSerializableDictionaryScriptable, as
            // its fields are read directly; a memory score of 2 or less turns texture requests
            // off.
            _externalBlackboard.TryGetData("PlanetCollab_DeviceMemoryTable", out var memoryObj);
            MemorySizeToIntSerializableDictionaryScriptable memoryTableScriptable = memoryObj as MemorySizeToIntSerializableDictionaryScriptable;
            if ((int)PlanetCollabDataCachingHelper.GetDeviceMemoryScore(memoryTableScriptable.MemorySizeToIntSerializableDictionary, memoryTableScriptable.isDebugMode) <= 2)
            {
                _disableTextureRequest = true;
            }
        }

        void Update()
        {
            // Ticked every frame, even when nothing is queued, so the refresh cooldown keeps
            // running down.
            _refreshTimer -= Time.deltaTime;
            // Retried each frame; TriggerRefresh only fires once the timer has run out and
            // otherwise just sets the flag again. Example: a refresh at t=0 sets the timer to 5,
            // and a second request at t=2 is deferred. This retry then fires it on the first frame
            // where the timer is 0 or less, near t=5.
            if (_refreshRequested)
            {
                TriggerRefresh();
            }
            if (_textureRequestQueue.Count <= 0)
            {
                return;
            }
            // Caps outstanding requests at maxRequests; the queue waits until HandleFinishTexture
            // removes a UID from the sent list.
            if (_sentTextureRequests.Count >= maxRequests)
            {
                return;
            }

            string firstKey;
            // Takes whichever entry the dictionary enumerates first; only one entry is handled per
            // frame.
            var group = _textureRequestQueue.ElementAt(0);
            firstKey = group.Key;
            // A UID already in flight is dropped from the queue rather than sent twice.
            if (_sentTextureRequests.Contains(firstKey))
            {
                _textureRequestQueue.Remove(firstKey);
                return;
            }
            if (!_externalBlackboard.TryGetData("PlanetCollab_ActivePlanetDesignObjects", out var tableData))
            {
                return;
            }
            Dictionary<string, PlanetDesignObject> activePlanets = tableData as Dictionary<string, PlanetDesignObject>;
            (string planetID, GameObject request)? requestTuple = _textureRequestQueue[firstKey];
            if (requestTuple == null)
            {
                return;
            }
            // The stored planet ID is checked again because the table may have changed since
            // queuing; on a failed check the method returns without dequeuing, leaving the entry
            // for a later frame or a refresh.
            if (!activePlanets.ContainsKey(requestTuple.Value.Item1))
            {
                TriggerRefresh();
                return;
            }
            if (activePlanets[requestTuple.Value.Item1] == null)
            {
                TriggerRefresh();
                return;
            }
            if (activePlanets[requestTuple.Value.Item1].DesignInfo == null)
            {
                TriggerRefresh();
                return;
            }
            // The payload carries the UID, the design info and the requesting window, plus two
            // flags set to true.
            _externalEventNotifier.NotifyEvent(
                   "SocialQueryEvent_Request_GetCoverPicture",
                   (firstKey, activePlanets[requestTuple.Value.Item1].DesignInfo, requestTuple.Value.Item2, true, true));
            // The UID moves from the queue to the sent list in one step, so after this frame it is
            // never in both.
            _sentTextureRequests.Add(firstKey);
            _textureRequestQueue.Remove(firstKey);
        }

        private void OnExternalEventReceived(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            switch (eventName)
            {
                // Spawning or disposing of a design object changes the active table, so either one
                // forces a refresh.
                case "PlanetCollab_OnPlanetDesignSceneObjectSpawned":
                    TriggerRefresh();
                    break;

                case "PlanetCollab_OnPlanetDesignSceneObjectDisposed":
                    TriggerRefresh();
                    break;
                // Navigation events from outside are raised again on the local notifier for the
                // view to handle.
                case "PlanetCollab_Planet_TourMode_RightNavigation":
                    _localEventNotifier.NotifyEvent("PlanetCollab_Planet_TourMode_RightNavigation", null);
                    break;
                case "PlanetCollab_Planet_TourMode_LeftNavigation":
                    _localEventNotifier.NotifyEvent("PlanetCollab_Planet_TourMode_LeftNavigation", null);
                    break;
            }
        }

        private void OnLocalEventReceived(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            switch (eventName)
            {
                case "PlanetCollab_Planet_TourMode_RequestTexture":
                    // The payload must be a CustomEventData with the planet ID as its string data
                    // and the requesting window's GameObject as its generic data.
                    CustomEventData data = eventData as CustomEventData;
                    RequestTexture(data.CustomStringData, data.GenericData as GameObject);
                    break;
                case "PlanetCollab_Planet_TourMode_SelectedDesign":
                    GoToDesign((string)eventData);
                    break;
                case "PlanetCollab_Planet_TourMode_RefreshRequestFinish":
                    // SetUpView runs half a second after the view reports that its refresh has
                    // finished, through Unity's Invoke.
                    Invoke(nameof(SetUpView), 0.5f);
                    break;
                case "PlanetCollab_Planet_TourMode_ReleaseTexture":
                    // The release payload is a CustomEventData with the planet ID in its string
                    // field.
                    CustomEventData clearData = eventData as CustomEventData;
                    ClearTexture(clearData.CustomStringData);
                    break;
                case "PlanetCollab_Planet_TourMode_RequestUpdateDesignPanel":
                    GetDesignInfo(eventData as string);
                    break;
                // The payload here is the planet ID, not the globalUID; HandleFinishTexture maps
                // one to the other.
                case "PlanetCollab_Planet_TourMode_TextureRequestFinish":
                    HandleFinishTexture((string)eventData);
                    break;
            }
        }

        /// <summary>
        /// Selects a design in the scene when it is in its display state; a design in any other
        /// state switches the game to play instead. A missing entry or destroyed object triggers a
        /// refresh, while an empty ID or a missing table only returns.
        /// </summary>
        private void GoToDesign(string planetID)
        {
            if (!_externalBlackboard.TryGetData("PlanetCollab_ActivePlanetDesignObjects", out var tableData))
            {
                return;
            }
            Dictionary<string, PlanetDesignObject> activePlanets = tableData as Dictionary<string, PlanetDesignObject>;
            if (string.IsNullOrEmpty(planetID))
            {
                return;
            }
            if (!activePlanets.ContainsKey(planetID))
            {
                TriggerRefresh();
                return;
            }
            var target = activePlanets[planetID];
            if (target == null)
            {
                TriggerRefresh();
                return;
            }
            if (target.gameObject == null)
            {
                TriggerRefresh();
                return;
            }
            // Only designs in the "PlanetDesignObject_Display" state are selected; otherwise the
            // game state request takes the place of the selection.
            if (target.CurrentState.GetStateName != "PlanetDesignObject_Display")
            {
                _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData
                {
                    CustomStringData = "PlanetGameState_Play"
                });
                return;
            }
            // Forces the design to display before announcing its transform as the selected object.
            target.SetVisibleStatus(Common.LODRuntimeDisplayState.ForceToDisplay);
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnSelectObject", target.transform);
        }

        /// <summary>
        /// Sends the design's title and author name to the local panel as a tuple; a missing or
        /// incomplete entry triggers a refresh instead.
        /// </summary>
        private void GetDesignInfo(string planetID)
        {
            if (!_externalBlackboard.TryGetData("PlanetCollab_ActivePlanetDesignObjects", out var tableData))
            {
                return;
            }
            Dictionary<string, PlanetDesignObject> activePlanets = tableData as Dictionary<string, PlanetDesignObject>;
            if (string.IsNullOrEmpty(planetID))
            {
                return;
            }
            if (!activePlanets.ContainsKey(planetID))
            {
                TriggerRefresh();
                return;
            }
            if (activePlanets[planetID] == null)
            {
                TriggerRefresh();
                return;
            }
            if (activePlanets[planetID].DesignInfo == null)
            {
                TriggerRefresh();
                return;
            }
            var panelInfo = (activePlanets[planetID].DesignInfo.title, activePlanets[planetID].DesignInfo.authorName);
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_TourMode_SendUpdateDesignPanel", panelInfo);
        }

        /// <summary>
        /// Publishes the IDs of all active planets to the local blackboard, then announces their
        /// count; with no table it announces 0 and publishes nothing. Example: three active planets
        /// give a three-ID list and an init count of 3.
        /// </summary>
        public void SetUpView()
        {
            if (!_externalBlackboard.TryGetData("PlanetCollab_ActivePlanetDesignObjects", out var tableData))
            {
                _localEventNotifier.NotifyEvent("PlanetCollab_Planet_TourMode_Init", 0);
                return;
            }
            Dictionary<string, PlanetDesignObject> activePlanets = tableData as Dictionary<string, PlanetDesignObject>;
            List<string> designIDS = new List<string>();
            foreach (var planet in activePlanets)
            {
                designIDS.Add(planet.Key);
            }
            _localDataBlackboard.TryAddData("PlanetCollab_Planet_TourMode_DesignIDS", designIDS);
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_TourMode_Init", activePlanets.Count());
        }

        /// <summary>
        /// Tears down the same state that a refresh clears, without asking for a refresh, and turns
        /// the blur setting off again.
        /// </summary>
        private void OnDisable()
        {
            _localDataBlackboard.RemoveAll();

            _textureRequestQueue.Clear();
            _sentTextureRequests.Clear();
            foreach (string texture in _displayedTextures)
            {
                FullClearTexture(texture);
            }
            _displayedTextures.Clear();
            _externalEventNotifier.NotifyEvent("PlanetCollab_BlurSettingChange", false);
        }

        /// <summary>
        /// Turns blur on and asks for a refresh; if the timer is still above zero, that refresh is
        /// deferred to Update.
        /// </summary>
        private void OnEnable()
        {
            _externalEventNotifier.NotifyEvent("PlanetCollab_BlurSettingChange", true);
            TriggerRefresh();
        }

        /// <summary>
        /// Serves a window's thumbnail request. A thumbnail already cached on the design is handed
        /// to the window at once and counted as displayed. Otherwise the design's globalUID is
        /// queued for Update to send, unless it is already queued or in flight.
        /// </summary>
        private void RequestTexture(string planetID, GameObject callbackObject)
        {
            if (_disableTextureRequest)
            {
                return;
            }
            if (string.IsNullOrEmpty(planetID))
            {
                return;
            }
            if (!_externalBlackboard.TryGetData("PlanetCollab_ActivePlanetDesignObjects", out var tableData))
            {
                return;
            }
            Dictionary<string, PlanetDesignObject> activePlanets = tableData as Dictionary<string, PlanetDesignObject>;
            if (!activePlanets.ContainsKey(planetID))
            {
                TriggerRefresh();
                return;
            }
            if (activePlanets[planetID] == null)
            {
                TriggerRefresh();
                return;
            }
            if (activePlanets[planetID].gameObject == null)
            {
                TriggerRefresh();
                return;
            }

            if (activePlanets[planetID].DesignInfo == null)
            {
                TriggerRefresh();
                return;
            }
            var texture = activePlanets[planetID].DesignInfo.GetThumbnailSnapshot();
            if (texture != null)
            {
                // A cached thumbnail with no window to receive it is neither shown nor counted.
                if (callbackObject != null)
                {
                    // The callback object must carry a PlanetCollab_TourModeViewWindow.
                    callbackObject.GetComponent<PlanetCollab_TourModeViewWindow>().ReceieveTextureDirect(texture);
                    // Counting the texture here lets ClearTexture and refreshes destroy it later.
                    _displayedTextures.Add(activePlanets[planetID].DesignInfo.globalUID);
                }
                return;
            }
            // Requests are keyed by globalUID rather than planet ID, so a later call for a UID
            // that is already queued or sent returns without recording its window.
            string key = activePlanets[planetID].DesignInfo.globalUID;
            if (_sentTextureRequests.Contains(key) || _textureRequestQueue.ContainsKey(key))
            {
                return;
            }
            _textureRequestQueue.Add(key, (planetID, callbackObject));
        }

        /// <summary>
        /// Maps the finished planet ID to its globalUID and moves that UID from the sent list to
        /// the displayed list, freeing one of the maxRequests slots.
        /// </summary>
        private void HandleFinishTexture(string planetID)
        {
            if (_disableTextureRequest)
            {
                return;
            }
            if (!_externalBlackboard.TryGetData("PlanetCollab_ActivePlanetDesignObjects", out var tableData))
            {
                return;
            }
            Dictionary<string, PlanetDesignObject> activePlanets = tableData as Dictionary<string, PlanetDesignObject>;
            if (string.IsNullOrEmpty(planetID))
            {
                return;
            }
            if (!activePlanets.ContainsKey(planetID))
            {
                TriggerRefresh();
                return;
            }
            if (activePlanets[planetID] == null)
            {
                TriggerRefresh();
                return;
            }
            if (activePlanets[planetID].gameObject == null)
            {
                TriggerRefresh();
                return;
            }

            if (activePlanets[planetID].DesignInfo == null)
            {
                TriggerRefresh();
                return;
            }
            string key = activePlanets[planetID].DesignInfo.globalUID;
            _sentTextureRequests.Remove(key);
            _displayedTextures.Add(key);
        }

        /// <summary>
        /// Fires at most once per _refreshCooldown seconds; a call inside the cooldown only sets
        /// the flag. A call that fires asks the view to refresh, restarts the timer, clears the
        /// local blackboard and both request lists, and destroys every displayed texture.
        /// </summary>
        private void TriggerRefresh()
        {
            if (_refreshTimer > 0)
            {
                _refreshRequested = true;
                return;
            }
            _refreshRequested = false;
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_TourMode_RequestRefresh", null);
            _refreshTimer = _refreshCooldown;
            _localDataBlackboard.RemoveAll();

            _textureRequestQueue.Clear();
            _sentTextureRequests.Clear();
            // Each texture is destroyed by globalUID before the list is cleared; FullClearTexture
            // ignores the per-showing count that ClearTexture keeps.
            foreach (string texture in _displayedTextures)
            {
                FullClearTexture(texture);
            }
            _displayedTextures.Clear();
        }

        /// <summary>
        /// Releases one showing of a design's texture; unlike the other lookups, a missing entry
        /// just returns without a refresh. Example: two windows showing the same design put its UID
        /// in _displayedTextures twice. The first release removes one entry and keeps the textures;
        /// the second removes the last entry and destroys them.
        /// </summary>
        private void ClearTexture(string planetID)
        {
            if (_disableTextureRequest)
            {
                return;
            }
            if (string.IsNullOrEmpty(planetID))
            {
                return;
            }
            if (!_externalBlackboard.TryGetData("PlanetCollab_ActivePlanetDesignObjects", out var tableData))
            {
                return;
            }
            Dictionary<string, PlanetDesignObject> activePlanets = tableData as Dictionary<string, PlanetDesignObject>;

            if (!activePlanets.ContainsKey(planetID))
            {
                return;
            }
            if (activePlanets[planetID] == null)
            {
                return;
            }
            if (activePlanets[planetID].DesignInfo == null)
            {
                return;
            }
            string key = activePlanets[planetID].DesignInfo.globalUID;
            _displayedTextures.Remove(key);

            // Any pending or in-flight request for this UID is dropped as well.
            _sentTextureRequests.Remove(key);
            _textureRequestQueue.Remove(key);
            if (!_displayedTextures.Contains(key))
            {
                activePlanets[planetID].DesignInfo.DestroyTextures();
                return;
            }
        }
        /// <summary>
        /// Looks up the planet whose design globalUID matches the given ID and destroys its
        /// textures whatever the tracking lists hold.
        /// </summary>
        private void FullClearTexture(string planetID)
        {
            if (_disableTextureRequest)
            {
                return;
            }
            if (string.IsNullOrEmpty(planetID))
            {
                return;
            }
            if (!_externalBlackboard.TryGetData("PlanetCollab_ActivePlanetDesignObjects", out var tableData))
            {
                return;
            }
            Dictionary<string, PlanetDesignObject> activePlanets = tableData as Dictionary<string, PlanetDesignObject>;
            string uid = planetID;
            // Callers pass entries of _displayedTextures; when no design matches, the key is null
            // and the method returns.
            planetID = activePlanets.FirstOrDefault(p => p.Value != null && p.Value.DesignInfo != null && p.Value.DesignInfo.globalUID == uid).Key;
            if (string.IsNullOrEmpty(planetID))
            {
                return;
            }

            if (!activePlanets.ContainsKey(planetID))
            {
                return;
            }
            if (activePlanets[planetID] == null)
            {
                return;
            }
            if (activePlanets[planetID].DesignInfo == null)
            {
                return;
            }
            string key = activePlanets[planetID].DesignInfo.globalUID;
            activePlanets[planetID].DesignInfo.DestroyTextures();
        }
    }
}
