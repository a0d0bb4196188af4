/*
 * Common base for the planet design object states. ParseExternalComponents copies the design info,
 * external event notifier and external blackboard from the local blackboard into fields.
 * DelayInitProcess runs an action one frame later through a coroutine. Subclasses such as
 * PlanetDesignObject_ConstraintSize call ParseExternalComponents when they are entered.
 */
using System.Collections;
using Custom.Editor;
using Custom.PriorityEventService;
using Custom.Tool;
using CyneRa.Common;
using CyneRa.Common.DataModels;
using Obvious.Soap;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{ 
    public class PlanetDesignObject_Base : CustomEventStateGeneric
    {
        public const string StateName = "PlanetDesignObject_Base";
        
        [Header("Runtime")]
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] protected EventNotifier _externalEventNotifier;
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] protected DataBlackboard _externalDataBlackboard;
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] protected PlanetDesignInfo _planetDesignInfo;
        protected Coroutine _delayedProcessCoroutine = null; 
        
        public override string GetStateName => StateName;
        /// <summary>
        /// All three keys are read before anything is assigned. If any key is missing, it logs and
        /// returns with all three fields unchanged. The as casts leave a field null when the stored
        /// value has another type.
        /// </summary>
        protected virtual void ParseExternalComponents()
        {
            if (!this._localDataBlackBoard.TryGetData("DataKey_PlanetDesignInfo", out var dataPlanetDesignInfo))
            {
                Debug.LogError("[PlanetDesignObject_RequestAdd]: unable to parse planet design data...");
                return;
            }
            if (!this._localDataBlackBoard.TryGetData("DataKey_ExternalEventNotifier", out var dataExternalEventNotifier))
            {
                Debug.LogError("[PlanetDesignObject_RequestAdd]: unable to parse external event notifier...");
                return;
            }
            if (!this._localDataBlackBoard.TryGetData("DataKey_ExternalDataBlackboard", out var dataExternalDataBlackboard))
            {
                Debug.LogError("[PlanetDesignObject_RequestAdd]: unable to parse external data blackboard...");
                return;
            }
            
            this._planetDesignInfo = dataPlanetDesignInfo as PlanetDesignInfo;
            this._externalEventNotifier = dataExternalEventNotifier as EventNotifier;
            this._externalDataBlackboard = dataExternalDataBlackboard as DataBlackboard;
        }

        /// <summary>
        /// Any delayed call that is still pending is stopped first, so only the most recent action
        /// runs.
        /// </summary>
        protected virtual void DelayInitProcess(System.Action processMethod)
        {
            if (_delayedProcessCoroutine != null)
            {
                StopCoroutine(_delayedProcessCoroutine);
                this._delayedProcessCoroutine = null;
            }
            this._delayedProcessCoroutine = StartCoroutine(DelayActionIEum(processMethod));
        }
        
        private IEnumerator DelayActionIEum(System.Action processMethod)
        {
            // Waits one frame before invoking, and a null action is skipped.
            yield return null; 
            processMethod?.Invoke();
        }
    }
}
