/*
 * Keeps the six reaction toggles of the add-reaction view in step with a server through request
 * and reply events. Toggle events on the local notifier are stored in _reactionCount as 0 or 1 per
 * slot. A fetch reply fills _tempReactionCount and lights the matching toggles in the view.
 * Submitting turns the slots that are on into a comma list sent with the design id. A successful
 * submit reply works out per-slot count changes for the inspection view and tells the other
 * players by RPC. Each request stores a fresh GUID, so only the reply to the newest request is
 * handled.
 */
using System.Collections.Generic;
using System.Linq;
using Custom.PriorityEventService;
using CyneRa.FishNetModule.Common;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_AddReactionViewController : PlanetCollab_BaseViewUIController
    {
        /// <summary>
        /// These event names are shared with other components; GetPlanetDesignReactions and
        /// UpdatePlanetDesignReactions are also matched against the reply's request_type.
        /// </summary>
        public const string UpdateAddReactionViewController = "UpdateAddReactionViewController";
        public const string UpdatePlanetDesignReactions = "UpdatePlanetDesignReactions";
        public const string GetPlanetDesignReactions = "GetPlanetDesignReactions";
        [SerializeField] private EventNotifier _popupEventNotifier;
        
        /// <summary>
        /// Toggle state per slot 0 to 5, with 1 for on and 0 for off. A slot appears here only
        /// after its toggle has fired at least once.
        /// </summary>
        private Dictionary<int, int> _reactionCount = new Dictionary<int, int>();
        /// <summary>
        /// Server counts per slot, filled in by the GetPlanetDesignReactions reply. It stays null
        /// until that reply arrives or a submit fills it with zero counts.
        /// </summary>
        private Dictionary<int, int> _tempReactionCount;
        /// <summary>
        /// The design being reacted to, set by the external UpdateAddReactionViewController event.
        /// While it is null, a submit changes the game state instead of sending.
        /// </summary>
        private PlanetDesignObject _tempPlanetDesignObject;
        /// <summary>
        /// Id of the newest request; replies carrying any other id are dropped.
        /// </summary>
        private string _tempRequestID;

        private void Awake()
        {
            InitListeners(true);
        }

        private void OnDestroy()
        {
            InitListeners(false);
        }
        
        /// <summary>
        /// Removing before adding keeps each handler subscribed at most once.
        /// </summary>
        private void InitListeners(bool isAdd)
        {
            _localEventNotifier.OnEventNotified -= OnUIControllerEventNotified;
            _externalEventNotifier.OnEventNotified -= OnUIControllerEventNotifiedExternal;

            if (isAdd)
            {
                _localEventNotifier.OnEventNotified += OnUIControllerEventNotified;
                _externalEventNotifier.OnEventNotified += OnUIControllerEventNotifiedExternal;
            }
        }

        #region Event Notified

        private void OnUIControllerEventNotifiedExternal(string eventName, object objData)
        {
            if (eventName == null)
            {
                return;
            }

            switch (eventName)
            {
                case UpdateAddReactionViewController:
                {
                    var aData = (CustomEventData) objData;
                    _tempPlanetDesignObject = aData.GenericData as PlanetDesignObject;
                    return;
                }
                // The reply payload arrives as a (requestID, data) tuple boxed as object.
                case "SocialQueryEvent_OnQueryReplied":
                {
                    var aData = objData as (string, Dictionary<string, object>)?;
                    OnQueryReplied(aData.Value.Item1, aData.Value.Item2);
                    return;
                }
            }
        }
        private void OnUIControllerEventNotified(string eventName, object objData)
        {
            if (eventName == null)
            {
                return;
            }
            
            // Toggle events are named after PlanetReactionInfo members. Each maps to a fixed slot,
            // heart 0 through thinking 5, the same slot numbers used in the submit string and read
            // from fetch replies.
            if (System.Enum.TryParse(eventName, out PlanetReactionInfo targetEnum))
            {
                switch (targetEnum)
                {
                    case PlanetReactionInfo.heart:                        
                        UpdateReactionCount(0, (CustomEventData)objData);
                        break;
                    case PlanetReactionInfo.smile:
                        UpdateReactionCount(1, (CustomEventData)objData);
                        break;
                    case PlanetReactionInfo.sparkle:
                        UpdateReactionCount(2, (CustomEventData)objData);
                        break;
                    case PlanetReactionInfo.tick:
                        UpdateReactionCount(3, (CustomEventData)objData);
                        break;
                    case PlanetReactionInfo.fire:
                        UpdateReactionCount(4, (CustomEventData)objData);
                        break;
                    case PlanetReactionInfo.thinking:
                        UpdateReactionCount(5, (CustomEventData)objData);
                        break;
                }
            }

            // The add-reaction button was pressed: build and send the submit request.
            if (eventName == NotifyEventName.PlanetCollab_UpdateControllerInfomation)
            {
                UpdateAddReactionCount();
            }
            
            if (eventName == GetPlanetDesignReactions)
            {
                GetDesignReactions();
            }
        }

        #endregion
        
        /// <summary>
        /// Records the latest toggle state, overwriting any earlier one; turning slot 2 on and then
        /// off leaves 0.
        /// </summary>
        private void UpdateReactionCount(int keyValue, CustomEventData eventData)
        {
            var enumValue = eventData.CustomBoolData ? 1 : 0;
            if (!_reactionCount.ContainsKey(keyValue))
            {
                _reactionCount[keyValue] = 0;
            }
            _reactionCount[keyValue] = enumValue;
        }
        private void UpdateAddReactionCount()
        {
            // Submitting only works while the design object is in PlanetDesignObject_Display.
            // Otherwise it asks the game to switch to PlanetGameState_Play and sends nothing.
            if (_tempPlanetDesignObject == null || _tempPlanetDesignObject.CurrentState.GetStateName !=
                "PlanetDesignObject_Display")
            {
                _externalEventNotifier.NotifyEvent(NotifyEventName.PlanetCollab_OnChangeGameState,
                    new CustomEventData
                    {
                        CustomStringData = "PlanetGameState_Play"
                    });
                return;
            }
            
            var reactionString = string.Empty;
            // With no fetch reply yet, zero counts fill the map so the lookups below find every
            // slot.
            if (_tempReactionCount == null)
            {
                _tempReactionCount = ZeroCountPerSlot();
            }
            foreach (var value in _reactionCount)
            {
                // A slot is sent when its toggle is on, whatever the server count. For example,
                // toggles 0 and 3 on give "0,3". Without a reactions reply every server count
                // reads as zero.
                if ((_tempReactionCount[value.Key] == 0 && value.Value == 1) || (_tempReactionCount[value.Key] == 1 && _reactionCount[value.Key] == 1))
                {
                    reactionString += value.Key.ToString() + ",";
                }
            }
            // Drops the trailing comma, so "0,3," becomes "0,3". With no toggle on, the empty
            // string is sent as is.
            if (reactionString != string.Empty)
            {
                reactionString = reactionString.Remove(reactionString.Length - 1);
            }

            // A new GUID replaces any pending request id, so a late reply to an earlier fetch is
            // ignored.
            var requestID = System.Guid.NewGuid().ToString();
            _tempRequestID = requestID;
            // If planetDesignId does not parse as an int, no request is sent.
            if (int.TryParse(_tempPlanetDesignObject.PlanetDesignInfo.planetDesignId, out int k2_DesignID))
            {
                _externalEventNotifier.NotifyEvent(NotifyEventName.PlanetCollab_Request_UpdateDesignReactions,
                    (requestID, k2_DesignID, reactionString));
            }
        }

        /// <summary>A count of zero for each of the six reaction slots.</summary>
        private static Dictionary<int, int> ZeroCountPerSlot()
        {
            return new Dictionary<int, int>()
            {
                { 0, 0 },
                { 1, 0 },
                { 2, 0 },
                { 3, 0 },
                { 4, 0 },
                { 5, 0 },
            };
        }

        /// <summary>
        /// Asks the server for the design's current reaction counts; the reply arrives through
        /// SocialQueryEvent_OnQueryReplied and is matched on _tempRequestID.
        /// </summary>
        private void GetDesignReactions()
        {
            var requestID = System.Guid.NewGuid().ToString();
            _tempRequestID = requestID;
            if (int.TryParse(_tempPlanetDesignObject.PlanetDesignInfo.planetDesignId, out int k2_DesignID))
            {
                _externalEventNotifier.NotifyEvent(NotifyEventName.PlanetCollab_Request_GetDesignReactions, (requestID, k2_DesignID));
            }
        }

        /// <summary>
        /// Handles replies to both requests. A nonzero result goes to the request_type branch, and
        /// an unknown type there is ignored. Zero raises PlanetCollab_FailFetchServerData, which
        /// makes the view show its failure overlay.
        /// </summary>
        private void OnQueryReplied(string requestID, Dictionary<string, object> aData)
        {
            if (requestID != _tempRequestID)
            {
                return;
            }
            
            int result = (int)aData["result"];
            if (result != 0)
            {
                switch ((string)aData["request_type"])
                {
                    case UpdatePlanetDesignReactions:
                    {
                        _popupEventNotifier.NotifyEvent("EventNotifiedPopupEvent_ShowPopup", new CustomEventData()
                        {
                            CustomStringData = "PlanetCollab_FeedbackAddSuccessPopup"
                        });
                        // The view hides its loading overlay on any non-null UpdateUIView. The
                        // value -2 is neither a slot number nor the -1 clear signal.
                        _localEventNotifier.NotifyEvent(NotifyEventName.PlanetCollab_UpdateUIView, new CustomEventData()
                        {
                            CustomIntData = -2 //represent all reactions got added
                        });
            
                        // Works out the change to report for each slot: server 0 with the toggle
                        // on gives +1, server 1 with the toggle off gives -1, and anything else
                        // gives 0. For example, server {0:0, 3:1} with toggles {0:1, 3:0} yields
                        // {0:+1, 3:-1}. A server count above 1 never produces a change.
                        var updatedCountMemory = ZeroCountPerSlot();
                        // The keys are copied to a list because the loop writes into the same
                        // dictionary.
                        foreach (var key in updatedCountMemory.Keys.ToList())
                        {
                            if (_reactionCount.ContainsKey(key) && _tempReactionCount.ContainsKey(key))
                            {
                                if (_tempReactionCount[key] == 0 && _reactionCount[key] == 1)
                                {
                                    updatedCountMemory[key] += 1;
                                }
                                else if (_tempReactionCount[key] == 1 && _reactionCount[key] == 0)
                                {
                                    updatedCountMemory[key] -= 1;
                                }
                            }
                        }
                        _externalEventNotifier.NotifyEvent("UpdateDesignInspectionViewUIController",
                            new CustomEventData()
                            {
                                CustomStringData = "PlanetCollab_UpdateAddReaction",
                                GenericData = updatedCountMemory
                            });
                        
                        // The other clients are told the design changed; the sender is excluded
                        // because it has already sent its own counts to the inspection view above.
                        var contentPayLoad = new PlanetRPC_ContentPayload()
                        {
                            targetMethod = "PlanetCollab_RPC_OnPlayerUpdateDesign",
                        };
                        _externalEventNotifier.NotifyEvent(NotifyEventName.PlanetCollab_UserAction_SendCustomRPC,
                            (contentPayLoad.ToSerializedValue(), RPCTargetType.All_ExcludeSender));
                        return;
                        }
                    case GetPlanetDesignReactions:
                        {
                            var hasFoundMatchingReactions = false;

                            if (aData.TryGetValue("reactions", out var reactionsValue))
                            {
                                if (reactionsValue is Dictionary<string, object> reactionsData)
                                {
                                    // Counts are rebuilt from zero on each reply, so any slot
                                    // missing from the reply reads as 0. Slot keys must lie in 0
                                    // to 5, the keys made by ZeroCountPerSlot.
                                    _tempReactionCount = ZeroCountPerSlot();
                                
                                    foreach (var reactionPair in reactionsData)
                                    {
                                        // Every key that parses as an int lights its toggle in the
                                        // view, whatever its count. For example, {"2": 1} sets
                                        // slot 2 to 1 and turns the slot 2 toggle on. Non-numeric
                                        // keys are skipped.
                                        if (int.TryParse(reactionPair.Key, out int reactionSlot))
                                        {
                                            _tempReactionCount[reactionSlot] += System.Convert.ToInt32(reactionPair.Value);
                                            hasFoundMatchingReactions = true;
                                            _localEventNotifier.NotifyEvent(NotifyEventName.PlanetCollab_UpdateUIView,
                                                new CustomEventData
                                                {
                                                    CustomIntData = reactionSlot,
                                                });
                                        }
                                    }

                                   
                                }
                            }
                            
                            // If no usable reactions came back (the entry is missing, is not a
                            // dictionary or has no numeric key), -1 is sent, which clears every
                            // toggle in the view.
                            if (!hasFoundMatchingReactions)
                            {
                                _localEventNotifier.NotifyEvent(NotifyEventName.PlanetCollab_UpdateUIView, new CustomEventData()
                                {
                                    CustomIntData = -1
                                });
                            }
                           
                            return;
                        }
                }
            }
            else
            {
                _localEventNotifier.NotifyEvent(NotifyEventName.PlanetCollab_FailFetchServerData, null);
                return;
            }
        }
    }
}
