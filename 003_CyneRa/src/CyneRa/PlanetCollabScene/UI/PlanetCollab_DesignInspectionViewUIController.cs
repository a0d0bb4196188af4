/*
 * Keeps the inspection panel for one planet design in step with the shared blackboard. A local
 * refresh event reads the inspected design, copies its reaction counts, pushes the design and each
 * count to the view, and requests comments under a fresh id. External reaction events add deltas
 * to both the design and the local copy, then send the new totals. A comment reply counts only if
 * its id matches the latest request, and it yields the comment count shown in the view.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Custom.PriorityEventService;
using CyneRa.Common;
using Newtonsoft.Json;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using CyneRa.Common.DataModels;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_DesignInspectionViewUIController : PlanetCollab_BaseViewUIController
    {
        // ===== UI component refs
        [SerializeField] protected DataBlackboard _externalDataBlackboard = null;

        // ===== Const UI Update String
        public const string UpdateDesignInspectionViewUIController = "UpdateDesignInspectionViewUIController";

        // ===== Local private vars
        private Dictionary<int, int> _reactionCount = new Dictionary<int, int>();
        /// <summary>
        /// Number of comments taken from the last matching reply; it is 0 when that reply's result
        /// is 0.
        /// </summary>
        private int _commentCount = 0;

        /// <summary>
        /// Id of the newest comment request; replies carrying any other id are dropped, so only the
        /// latest request's answer is used.
        /// </summary>
        private string _tempRequestID;
        // ===== Fold out region : MonoBehaviour

        // Awake
        void Awake()
        {
            InitListeners(true);
        }

        // On destroy
        private void OnDestroy()
        {
            InitListeners(false);
            _externalDataBlackboard.RemoveAll();
        }

        // Add or remove the event listeners
        private void InitListeners(bool isAdd)
        {
            // Unsubscribing first stops repeated calls with true from adding the same handler
            // twice; false leaves both handlers detached.
            _localEventNotifier.OnEventNotified -= OnUIControllerEventNotified;
            _externalEventNotifier.OnEventNotified -= OnUIControllerEventNotifiedExternal;
            if (isAdd)
            {
                _localEventNotifier.OnEventNotified += OnUIControllerEventNotified;
                _externalEventNotifier.OnEventNotified += OnUIControllerEventNotifiedExternal;
            }
        }
        #region ====== EventListeners ======
        private void OnUIControllerEventNotifiedExternal(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            else if (eventName == UpdateDesignInspectionViewUIController)
            {
                UpdateUIControllerExternal((CustomEventData)eventData);
                return;
            }
            else if (eventName == "SocialQueryEvent_OnQueryReplied")
            {
                // The reply must be a (requestID, dataDict) tuple; any other payload type yields
                // null and is ignored.
                var aData = eventData as (string requestID, Dictionary<string, object> dataDict)?;
                if (aData == null)
                {
                    return;
                }

                OnQueryReplied(aData.Value.requestID, aData.Value.dataDict);
            }
        }

        private void UpdateUIControllerExternal(CustomEventData eventData)
        {
            // GenericData must hold the Dictionary<int, int> of reaction deltas that
            // UpdateAddReaction reads; a missing payload or missing data stops here.
            if (eventData == null || eventData.GenericData == null)
            {
                return;
            }
            // Only this string value leads to a reaction update; any other CustomStringData is
            // ignored.
            if (eventData.CustomStringData == "PlanetCollab_UpdateAddReaction")
            {
                UpdateAddReaction(eventData);
            }
        }

        private void OnUIControllerEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            if (eventName == "PlanetCollab_UpdateControllerInfomation")
            {
                RefreshDesignInspectionUI();
            }
        }
        #endregion ====== EventListeners ======

        private void RefreshDesignInspectionUI()
        {
            object tempPlanetDesignObjectData;
            // Nothing happens if the blackboard holds no inspected design or holds an object of
            // another type.
            if (_externalDataBlackboard.TryGetData("PlanetCollab_InspectingDesignObject", out tempPlanetDesignObjectData))
            {
                // ===== Try cast
                PlanetDesignObject tempPlanetDesignObject = tempPlanetDesignObjectData as PlanetDesignObject;
                if (tempPlanetDesignObject == null)
                {
                    return;
                }
                string tempDesignId = tempPlanetDesignObject.PlanetDesignInfo.designId;

                // Copying means later additions to _reactionCount do not touch the design's own
                // dictionary; UpdateAddReaction therefore updates both separately.
                _reactionCount = new Dictionary<int, int>(tempPlanetDesignObject.PlanetDesignInfo.emoteReactions);
                // A new GUID on every refresh makes replies to earlier requests fail the id check
                // in OnQueryReplied.
                _tempRequestID = System.Guid.NewGuid().ToString();
                _externalEventNotifier.NotifyEvent("SocialQueryEvent_Request_GetComments", (_tempRequestID, tempDesignId, 20, string.Empty, -1));
                _localEventNotifier.NotifyEvent("PlanetCollab_UpdateUIView", new CustomEventData { GenericData = tempPlanetDesignObject });

                // Update reaction UI
                foreach (KeyValuePair<int, int> kvp in _reactionCount)
                {
                    PlanetReactionInfo tempReactionType = (PlanetReactionInfo)kvp.Key;
                    // Each count goes to the view as the PlanetReactionInfo string for its key
                    // plus the count. For example, key 2 with value 5 sends the string for
                    // PlanetReactionInfo 2 and CustomIntData 5.
                    _localEventNotifier.NotifyEvent("PlanetCollab_UpdateUIView", new CustomEventData { CustomStringData = tempReactionType.ToString(), CustomIntData = _reactionCount[kvp.Key]});
                }
            }
        }

        private void UpdateAddReaction(CustomEventData eventData)
        {
            // Copies the incoming deltas into a new dictionary before iterating over them.
            Dictionary<int, int> tempDictionary = new Dictionary<int, int>((Dictionary<int, int>)eventData.GenericData);
            object tempPlanetDesignObjectData;
            if (_externalDataBlackboard.TryGetData("PlanetCollab_InspectingDesignObject", out tempPlanetDesignObjectData))
            {
                // ===== Try cast
                PlanetDesignObject tempPlanetDesignObject = tempPlanetDesignObjectData as PlanetDesignObject;
                if (tempPlanetDesignObject == null)
                {
                    return;
                }
                // Update reaction
                foreach (KeyValuePair<int, int> kvp in tempDictionary)
                {
                    // Each delta is added to an existing count or starts a new one. For example, a
                    // stored 4 plus a delta of 1 gives 5, while a new key with delta 1 is stored
                    // as 1.
                    if (tempPlanetDesignObject.PlanetDesignInfo.emoteReactions.ContainsKey(kvp.Key))
                    {
                        tempPlanetDesignObject.PlanetDesignInfo.emoteReactions[kvp.Key] += kvp.Value;
                    }
                    else
                    {
                        tempPlanetDesignObject.PlanetDesignInfo.emoteReactions[kvp.Key] = kvp.Value;
                    }         
                    // The local copy is updated the same way, and its total is the value the view
                    // receives below.
                    if (_reactionCount.ContainsKey(kvp.Key))
                    {
                        _reactionCount[kvp.Key] += kvp.Value;
                    }
                    else
                    {
                        _reactionCount[kvp.Key] = kvp.Value;
                    }

                    PlanetReactionInfo tempReactionType = (PlanetReactionInfo)kvp.Key;
                    _localEventNotifier.NotifyEvent("PlanetCollab_UpdateUIView", new CustomEventData { CustomStringData = tempReactionType.ToString(), CustomIntData = _reactionCount[kvp.Key] });
                }
                // The design was changed in place above; it is then offered to the blackboard
                // again under the same key.
                _externalDataBlackboard.TryAddData("PlanetCollab_InspectingDesignObject", tempPlanetDesignObject);
            }
        }
        
        private void HandleReplies(object data)
        {
            if (data == null)
            {
                return;
            }
            // Expects a (designId, dataDictionary) tuple; any other payload yields null and ends
            // the method.
            var aData = data as (string designId, Dictionary<string, object> dataDictionary)?;
            if (aData == null)
            { 
                return;
            }

            foreach (KeyValuePair<string, object> kvp in aData.Value.dataDictionary)
            {
                string tempKey = kvp.Key;
                object tempData = kvp.Value;
            }
        }
        private void OnQueryReplied(string requestID, Dictionary<string, object> aData)
        {
            if (requestID != _tempRequestID)
            {
                return;
            }

            // A non-zero "result" means comments are present, and the count is the length of the
            // "comments" array; for example, three dictionaries give 3. Both keys must exist with
            // these types, or the lookup or cast throws.
            if ((int)aData["result"] != 0)
            {
                Dictionary<string, object>[] tempAllComment = (Dictionary<string, object>[])aData["comments"];
                _commentCount = tempAllComment.Length;
            }
            else
            {
                _commentCount = 0;
            }
            // The count reaches the view under "PlanetCollab_UpdateAddComment" through the same
            // view event used for reactions.
            _localEventNotifier.NotifyEvent("PlanetCollab_UpdateUIView", new CustomEventData { CustomStringData = "PlanetCollab_UpdateAddComment", CustomIntData = _commentCount });
        }
    }
}
