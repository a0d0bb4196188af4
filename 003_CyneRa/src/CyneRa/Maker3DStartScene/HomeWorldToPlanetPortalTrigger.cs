/*
 * Portal trigger in the home world. When a collider enters, it queues the planet confirmation
 * popup if the user is logged in and online; otherwise it shows a connection-required message. It
 * also listens for sub-module events: it hides its parent object while the
 * PlanetCollabModuleLoader sub-module is initialized and shows it again when that module is
 * disposed.
 */
using Custom.PriorityEventService;
using Custom.Tool;
using CyneRa.Common;
using CyneRa.Legacy;
using CyneRa.Utilities;
using SmartLocalization;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;
using Custom.Editor;

namespace CyneRa.Maker3DStartScene
{
    public class HomeWorldToPlanetPortalTrigger : MonoBehaviour
    {
        /// <summary>
        /// Holds the colliders currently inside the trigger, so one object queues a popup only once
        /// per entry.
        /// </summary>
        [Header("Runtime Datas")]
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] private List<GameObject> _enteredObjects = new List<GameObject>();

        private void Start()
        {
            // Listeners are added in Start and removed in OnDestroy, not on enable, so the dispose
            // event is still heard while the parent is inactive and can turn it back on.
            InitEventListeners(true);
        }

        private void OnDestroy()
        {
            InitEventListeners(false);
        }

        private void OnTriggerEnter(Collider other)
        {
            // Add the GameObject to the list if it's not already there
            if (_enteredObjects.Contains(other.gameObject)) return;

            _enteredObjects.Add(other.gameObject);
            if (SocialManager.IsLoggedIn && SocialManager.Instance.m_bIsConnectedToInternet)
            {
                PopupGenerator.QueuePopup("HomeToPlanetConfirmPopup");
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionRequiredTitle"),
                    LanguageManager.Instance.GetTextValue("ConnectionErrorTryAgain"),
                    LanguageManager.Instance.GetTextValue("ButtonOk"),
                    null,"", PopupType.message,"","",false);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            // Remove the GameObject from the list if it's in there
            if (_enteredObjects.Contains(other.gameObject))
            {
                // Removing the object on exit lets it raise the popup again the next time it
                // enters.
                _enteredObjects.Remove(other.gameObject);
            }
        }

        private void InitEventListeners(bool isAdd)
        {
            // Listeners are removed first so that calling this twice never registers them twice;
            // with isAdd false it only removes them.
            ME_EventService.RemoveListener("ME_OnInitializingSubModule", OnInitializingSubModule);
            ME_EventService.RemoveListener("ME_OnDisposingSubmodule", OnDisposingSubModule);
            if (isAdd)
            {
                ME_EventService.AddListener("ME_OnInitializingSubModule", OnInitializingSubModule);
                ME_EventService.AddListener("ME_OnDisposingSubmodule", OnDisposingSubModule);
            }
        }

        private void OnInitializingSubModule(object data)
        {
            CustomEventData customEventData = data as CustomEventData;
            if (customEventData == null)
            {
                return;
            }

            SubModuleConfigs subModuleConfigs = customEventData.GenericData as SubModuleConfigs;
            if (subModuleConfigs == null)
            {
                return;
            }

            // Only the PlanetCollabModuleLoader sub-module affects the portal; event data of any
            // other kind is ignored.
            if (subModuleConfigs.subModuleName != "PlanetCollabModuleLoader")
            {
                return;
            }
            // Deactivating the parent hides the portal and this trigger along with it.
            transform.parent.gameObject.SetActive(false);
        }

        private void OnDisposingSubModule(object data)
        {
            CustomEventData customEventData = data as CustomEventData;
            if (customEventData == null)
            {
                return;
            }
            
            SubModuleConfigs subModuleConfigs = customEventData.GenericData as SubModuleConfigs;
            if (subModuleConfigs == null)
            {
                return;
            }
            
            if (subModuleConfigs.subModuleName != "PlanetCollabModuleLoader")
            {
                return;
            }
            transform.parent.gameObject.SetActive(true);
        }
    }
}
