/*
 * Turns string-keyed UI events into Doozy popup show and hide calls. The component subscribes to a
 * serialized EventNotifier in Awake and unsubscribes in OnDestroy. Each notification carrying a
 * CustomEventData is routed by key to a show or a hide handler. Show requests display the popup at
 * once or through the queue, and hide requests close a named popup or the last one shown. A static
 * helper reports whether a popup name is visible.
 */
using Doozy.Engine.UI;
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.Common.EventNotifiedPopups
{
    public class EventNotifiedPopupSpawner : MonoBehaviour
    {
        private const string EventNotifiedPopupEvent_ShowPopup = "EventNotifiedPopupEvent_ShowPopup";
        private const string EventNotifiedPopupEvent_HidePopup = "EventNotifiedPopupEvent_HidePopup";

        [Header("Components")]
        [SerializeField] private EventNotifier _uiEventNotifier;
  
        protected void Awake()
        {
            InitEventListener(true);
        }

        protected void OnDestroy()
        {
            InitEventListener(false);
        }

        private void InitEventListener(bool isAdd)
        {
            // Removing first keeps at most one subscription of this handler, even after repeated
            // calls with true; false leaves it unsubscribed.
            _uiEventNotifier.OnEventNotified -= OnUIEventNotified;
            if (isAdd)
            {
                _uiEventNotifier.OnEventNotified += OnUIEventNotified;
            }
        }

        private void OnUIEventNotified(string eventKey, object eventData)
        {
            if (string.IsNullOrEmpty(eventKey))
                return;

            // Null payloads and payloads of any other type are dropped silently, as are keys other
            // than the two constants.
            if ((eventData as CustomEventData) == null)
                return;

            var eventPackage = eventData as CustomEventData;
            if (eventKey == EventNotifiedPopupEvent_ShowPopup)
            {
                OnHandleShowPopup(eventPackage);
            }
            else if (eventKey == EventNotifiedPopupEvent_HidePopup)
            {
                OnHandleHidePopup(eventPackage);
            }
        }

        private void OnHandleShowPopup(CustomEventData evenData)
        {
            // CustomIntData picks the mode: 0 shows at once, 1 queues, and any other value does
            // nothing.
            switch (evenData.CustomIntData)
            {
                case 0:
                    ShowViewPopup(evenData.CustomStringData, evenData.GenericData);
                    break;
                case 1:
                    // CustomFloatData is truncated to the queue rank, so 2.9 becomes rank 2.
                    QueuePopupWithData(evenData.CustomStringData, evenData.GenericData, (int)evenData.CustomFloatData);
                    break;
                default:
                    break;
            }
        }

        private void OnHandleHidePopup(CustomEventData evenData)
        {
            // A null or empty name hides the popup shown last; CustomBoolData asks for an instant
            // hide.
            if (string.IsNullOrEmpty(evenData.CustomStringData))
                HideCurrentPopup(evenData.CustomBoolData);
            else
                HidePopup(evenData.CustomStringData, evenData.CustomBoolData);
        }

        private void HideCurrentPopup(bool instantAction = false)
        {
            var currentPopup = UIPopup.LastShownPopup;
            if (currentPopup) currentPopup.Hide(instantAction);
        }

        private void HidePopup(string popupName, bool instant = false)
        {
            UIPopup.HidePopup(popupName, instant);
        }

        private UIPopup QueuePopupWithData(string prefabTypeName, object data = null, int queueRank = 0)
        {
            // Returns null without showing anything when no popup exists for the name. A popup
            // without an IPopupData component is still shown, just without data.
            UIPopup popup = UIPopup.GetPopup(prefabTypeName);
            if (popup == null) return null;
            IPopupData handler = popup.GetComponent<IPopupData>();
            if (handler != null) handler.SetData(data);
            // Rank and queue flag are set before ShowPopup, which gets AddToPopupQueue (true
            // here), so the manager orders it by rank.
            popup.QueueRank = queueRank;
            popup.AddToPopupQueue = true;
            UIPopupManager.ShowPopup(popup, popup.AddToPopupQueue, false);

            return popup;
        }

        private UIPopup ShowViewPopup(string prefabTypeName, object data = null)
        {
            UIPopup popup = UIPopup.GetPopup(prefabTypeName);
            if (popup == null) return null;
            IPopupData handler = popup.GetComponent<IPopupData>();
            if (handler != null) handler.SetData(data);
            UIPopupManager.ShowPopup(popup, false, false);

            return popup;
        }

        public static bool IsPopupOpened(string popupPrefabName)
        {
            // Exact PopupName match over the visible popups; static, so callers need no spawner
            // instance.
            foreach (var visiblePopup in UIPopup.VisiblePopups)
            {
                if (visiblePopup.PopupName == popupPrefabName)
                    return true;
            }
            return false;
        }
    }
}
