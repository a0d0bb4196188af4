/*
 * Runs the mesh-import flow as a state machine built from prefab states. Start clones each
 * candidate state prefab under a runtime root and indexes the clones by their state name. It then
 * subscribes to "MeshImportEvent_TryChangeFSMState" and, one second later, enters
 * "MeshImportState_Idle". Later state changes arrive only as that event, whose string data names
 * the target state and whose generic data is passed as enter data. CurrentImportState mirrors the
 * base machine's CurrentState after every change.
 */
using System.Collections.Generic;
using Custom.PriorityEventService;
using Custom.Tool;
using UnityEngine;

namespace CyneRa.MeshImportScene
{
    public class MeshImporterFSM : CustomStateMachineGeneric
    {
        [Header("Settings")]
        [Tooltip("The candidate states for mesh importer state machine.")]
        [SerializeField] private List<MeshImportState_Base> _stateCandidates = new List<MeshImportState_Base>();
        [Tooltip("The transform root for caching the runtime ins")]
        [SerializeField] private Transform _runtimeStateRoot;
        
        [Header("Runtime")]
        public MeshImportState_Base CurrentImportState;
        /// <summary>
        /// Keyed by each clone's GetStateName; the event handler and the default-state call both
        /// depend on these keys.
        /// </summary>
        public Dictionary<string, MeshImportState_Base> CachedStateDictionary = new Dictionary<string, MeshImportState_Base>();
        
        private void Start()
        {
            // On failure no listener is added and no default state is entered, so the machine
            // stays inert.
            if (!InitStates())
            {
                Debug.Log("<color=blue>[MeshImporterFSM]</color> <color=red>InitStates: Fail</color>");
                return;
            }
            
            Debug.Log("<color=blue>[MeshImporterFSM]</color> <color=green>InitStates: Success</color>");
            
            InitListeners(true);
            
            // The default state is entered one second after a successful init. A candidate whose
            // state name is "MeshImportState_Idle" must exist, or the dictionary lookup in
            // DelayInitDefaultState throws.
            Invoke(nameof(DelayInitDefaultState), 1f);
        }
        
        private void OnDestroy()
        {
            InitListeners(false);
        }
        
        private void DelayInitDefaultState()
        {
            ChangeState(CachedStateDictionary["MeshImportState_Idle"]);
        }
        
        public override void ChangeState(ICustomStateGeneric newState, object exitData = null, object enterData = null)
        {
            base.ChangeState(newState, exitData, enterData);
            
            // Set after the base change so it reflects the new state; it is null when the new
            // state is not a MeshImportState_Base.
            CurrentImportState = CurrentState as MeshImportState_Base;
        }
        
        private bool InitStates()
        {
            if (_stateCandidates == null)
            {
                return false;
            }
            
            if (_stateCandidates.Count == 0)
            {
                return false;
            }
            
            if (_runtimeStateRoot == null)
            {
                return false;
            }
            
            // Removes clones from any earlier run first, so the dictionary only ever holds this
            // run's instances.
            CleanUpExistingStates();
            
            foreach (MeshImportState_Base stateCandidate in _stateCandidates)
            {
                GameObject runtimeStateClone = Instantiate(stateCandidate.gameObject, _runtimeStateRoot);
                
                MeshImportState_Base stateIns = runtimeStateClone.GetComponent<MeshImportState_Base>();
                
                // Dictionary.Add throws if two candidates report the same state name.
                CachedStateDictionary.Add(stateIns.GetStateName, stateIns);
            }
            
            return true;
        }
        
        private void CleanUpExistingStates()
        {
            if (CachedStateDictionary == null)
            {
                return;
            }
            
            if (CachedStateDictionary.Count == 0)
            {
                return;
            }
            
            List<string> keys = new List<string>(CachedStateDictionary.Keys);
            
            foreach (string key in keys)
            {
                MeshImportState_Base stateIns = CachedStateDictionary[key];
                // Each clone is disposed before its GameObject is destroyed, then the dictionary
                // is emptied.
                stateIns.Dispose();
                
                Destroy(stateIns.gameObject);
            }
            
            CachedStateDictionary.Clear();
        }
        
        private void InitListeners(bool isAdd)
        {
            // Removing before adding keeps at most one registration, even if this runs more than
            // once.
            MeshImporterEventService.RemoveListener("MeshImportEvent_TryChangeFSMState", OnTryChangeStateEventReceived);
            
            if (isAdd)
            {
                MeshImporterEventService.AddListener("MeshImportEvent_TryChangeFSMState", OnTryChangeStateEventReceived);
            }
        }
        
        private void OnTryChangeStateEventReceived(CustomEventData eventData)
        {
            if (eventData == null)
            {
                return;
            }
            
            if (string.IsNullOrEmpty(eventData.CustomStringData))
            {
                return;
            }
            
            if (CachedStateDictionary == null)
            {
                return;
            }
            
            if (CachedStateDictionary.Count == 0)
            {
                return;
            }
            
            // Unknown state names are ignored, so a request for a state that was not among the
            // candidates does nothing.
            if (!CachedStateDictionary.ContainsKey(eventData.CustomStringData))
            {
                return;
            }
            
            MeshImportState_Base targetState = CachedStateDictionary[eventData.CustomStringData];
            
            // Only enter data is passed; exit data stays null for transitions requested by event.
            ChangeState(targetState, enterData: eventData.GenericData);
        }
    }
}
