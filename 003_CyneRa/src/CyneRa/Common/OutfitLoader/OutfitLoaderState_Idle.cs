/*
 * Waiting state of the outfit loader. It reacts only to "OutfitLoader_Event_InitLoad", which
 * LoadOutfit raises after filling the blackboard, and answers by reporting a successful
 * "OnStateComplete"; other events are passed to the base class alone.
 */
using Custom.PriorityEventService;
using DataModel;
using UnityEngine;

namespace CyneRa.Common.OutfitLoader
{
    public class OutfitLoaderState_Idle : OutfitLoaderState_Base
    {
        public new const string StateName = nameof(OutfitLoaderState_Idle);
        public override string GetStateName => StateName;


        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log("[<color=blue>OutfitLoaderFSM</color>]: <color=green>entering state - Idle</color>");
        }

        protected override void OnEventNotified(string eventName, object eventData)
        {
            base.OnEventNotified(eventName, eventData);
            if (string.IsNullOrEmpty(eventName)) return;

            if (eventName == "OutfitLoader_Event_InitLoad")
            {
                OnInitLoadListener();
            }
        }

        private void OnInitLoadListener()
        {
            // The state does no work of its own; a success report is all it needs to end once a
            // load is requested.
            _localEventNotifier.NotifyEvent("OnStateComplete", true);
        }
    }
}
