/*
 * Bridges the design info panel: it stores the latest payload from the external set-info event
 * and, when SetUpView is called, forwards it unchanged to the local panel.
 */
using Custom.PriorityEventService;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using TMPro;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_ViewDesignViewUIController : PlanetCollab_BaseViewUIController
    {
        /// <summary>
        /// Stored as object and never checked here; before the first external event it is null,
        /// which the panel's tuple check ignores.
        /// </summary>
        private object cachedTuple;

        private void Awake()
        {
            _externalEventNotifier.OnEventNotified += OnExternalEventReceived;
        }

        private void OnDestroy()
        {
            _externalEventNotifier.OnEventNotified -= OnExternalEventReceived;
        }
        void OnExternalEventReceived(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            switch (eventName)
            {
                case "PlanetCollab_ViewDesign_SendDesignPanelInfo":
                    cachedTuple = eventData;
                    break;
            }
        }

        public void SetUpView()
        {
            // Sends the last cached value, so a panel set up again shows the same design until new
            // info arrives.
            _localEventNotifier.NotifyEvent("PlanetCollab_ViewDesign_SetDesignPanel", cachedTuple);
        }
    }
}
