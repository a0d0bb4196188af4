/*
 * Relays events between the modify-design view and the model side. Model events named
 * UpdateModifyDesignViewController and local PlanetCollab_UpdateControllerInfomation events are
 * both re-sent locally as PlanetCollab_UpdateUIView, with the same payload. The local design-tool
 * events (tool swap, axis field edits and resets, undo, redo, save and exit) are passed on
 * unchanged to the external notifier. Listening begins in Start.
 */
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_ModifyDesignViewController : PlanetCollab_BaseViewUIController
    {
        public const string UpdateModifyDesignViewController = "UpdateModifyDesignViewController";

        private Transform designTransform;
        [SerializeField]
        private Custom.PriorityEventService.EventNotifier modifyDesignStateNotifier;

        private void InitListeners(bool isAdd)
        {
            // Both handlers are removed first, so passing true never double-subscribes and passing
            // false just detaches them.
            _localEventNotifier.OnEventNotified -= OnUIControllerEventNotified;
            _externalEventNotifier.OnEventNotified -= OnModelEventNotified;

            if (isAdd)
            {
                _localEventNotifier.OnEventNotified += OnUIControllerEventNotified;
                _externalEventNotifier.OnEventNotified += OnModelEventNotified;
            }
        }


        private void Start()
        {
            InitListeners(true);
        }

        private void OnModelEventNotified(string eventName, object eventData)
        {
            // Null or empty names are ignored, as are names other than the update constant.
            if (string.IsNullOrEmpty(eventName))
                return;


            //Notify UIView those updates:
            if (eventName == UpdateModifyDesignViewController)
            {
                _localEventNotifier.NotifyEvent("PlanetCollab_UpdateUIView", eventData);
            }
        }

        /// <summary>
        /// Process event received from last/external UI controller
        /// </summary>
        private void OnUIControllerEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
                return;

            // Names not listed fall through and are dropped; listed design events keep their name
            // and payload when forwarded outward.
            switch (eventName)
            {
                // Controller information becomes a view refresh on the same local notifier and
                // never reaches the model side.
                case "PlanetCollab_UpdateControllerInfomation" :
                    _localEventNotifier.NotifyEvent("PlanetCollab_UpdateUIView", eventData);
                    break;

                case "PlanetCollab_Planet_ModifyDesignSwapTool" :
                    _externalEventNotifier.NotifyEvent(eventName, eventData);
                    break;
                case "PlanetCollab_Planet_ModifyDesignResetXField" :
                    _externalEventNotifier.NotifyEvent(eventName, eventData);
                    break;
                case "PlanetCollab_Planet_ModifyDesignResetYField" :
                    _externalEventNotifier.NotifyEvent(eventName, eventData);
                    break;
                case "PlanetCollab_Planet_ModifyDesignResetZField" :
                    _externalEventNotifier.NotifyEvent(eventName, eventData);
                    break;

                case "PlanetCollab_Planet_ModifyDesignUndoAction" :
                    _externalEventNotifier.NotifyEvent(eventName, eventData);
                    break;
                case "PlanetCollab_Planet_ModifyDesignRedoAction" :
                    _externalEventNotifier.NotifyEvent(eventName, eventData);
                    break;
                case "PlanetCollab_Planet_ModifyDesignXField" :
                    _externalEventNotifier.NotifyEvent(eventName, eventData);
                    break;
                case "PlanetCollab_Planet_ModifyDesignYField" :
                    _externalEventNotifier.NotifyEvent(eventName, eventData);
                    break;
                case "PlanetCollab_Planet_ModifyDesignZField" :
                    _externalEventNotifier.NotifyEvent(eventName, eventData);
                    break;
                case "PlanetCollab_Planet_ModifyDesignSaveAndExitAction" :
                    _externalEventNotifier.NotifyEvent(eventName, eventData);
                    break;
            }
        }

    }
}
