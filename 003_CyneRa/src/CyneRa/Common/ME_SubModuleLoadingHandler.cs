/*
 * Routes init and dispose events to sub-module loaders looked up by name in a serialized
 * dictionary. Listeners are added in Awake and removed in OnDestroy. An active-loader list keeps a
 * loader from being initialized twice while it is already running.
 */
using System.Collections.Generic;
using Custom;
using Custom.PriorityEventService;
using CyneRa.Utilities;
using UnityEngine;

namespace CyneRa.Common
{
    public class ME_SubModuleLoadingHandler : MonoBehaviour
    {
        [Header("Settings")] 
        [SerializeField] private SubModuleLoaderDictionary _subModuleLoaderDictionary = new SubModuleLoaderDictionary();
        /// <summary>
        /// Loaders whose InitModule has run and that have not been disposed since.
        /// </summary>
        [SerializeField] private List<SubModuleLoaderBase> _currentActiveLoader;
        private void Awake()
        {
            InitEventListeners(true);
        }

        private void OnDestroy()
        {
            InitEventListeners(false);
        }
        
        /// <summary>
        /// Removing first keeps the subscription single if Awake runs again, and OnDestroy (false)
        /// only removes.
        /// </summary>
        void InitEventListeners(bool isAdd)
        {
            ME_EventService.RemoveListener("ME_OnInitializingSubModule", OnInitializingSubModule);
            ME_EventService.RemoveListener("ME_OnDisposingSubmodule", OnDisposingSubModule);
            if(isAdd)
            {
                ME_EventService.AddListener("ME_OnInitializingSubModule", OnInitializingSubModule);
                ME_EventService.AddListener("ME_OnDisposingSubmodule", OnDisposingSubModule);
            }
        }

        private void OnInitializingSubModule(object data)
        {
            if (_subModuleLoaderDictionary == null) return;
            if (_subModuleLoaderDictionary.Count == 0) return;

            CustomEventData receivedData = data as CustomEventData;
            if (receivedData == null) return;
            SubModuleConfigs loaderConfigData = receivedData.GenericData as SubModuleConfigs;
            if (loaderConfigData == null) return;
            // An unregistered sub-module name is dropped silently.
            if (!_subModuleLoaderDictionary.ContainsKey(loaderConfigData.subModuleName)) return;

            SubModuleLoaderBase tempLoader = _subModuleLoaderDictionary[loaderConfigData.subModuleName];
            // A loader that is already active ignores repeated init requests.
            if (_currentActiveLoader.Contains(tempLoader)) return;
            // Marked active before InitModule runs, so a re-entrant init request during it is
            // rejected.
            _currentActiveLoader.Add(tempLoader);
            tempLoader.InitModule(loaderConfigData.subModuleData);
        }
        
        private void OnDisposingSubModule(object data)
        {
            if (_subModuleLoaderDictionary == null) return;
            if (_subModuleLoaderDictionary.Count == 0) return;

            CustomEventData receivedData = data as CustomEventData;            
            if (receivedData == null) return;
            
            SubModuleConfigs loaderConfigData = receivedData.GenericData as SubModuleConfigs;
            if (loaderConfigData == null) return;
            
            if (!_subModuleLoaderDictionary.ContainsKey(loaderConfigData.subModuleName)) return;

            SubModuleLoaderBase tempLoader = _subModuleLoaderDictionary[loaderConfigData.subModuleName];
            // DisposeModule is still called when the loader was never marked active, unlike the
            // init path, which requires it to be inactive.
            if (_currentActiveLoader.Contains(tempLoader))
            {
                _currentActiveLoader.Remove(tempLoader);
            }
            tempLoader.DisposeModule(loaderConfigData.subModuleData);
        }
    }
}
