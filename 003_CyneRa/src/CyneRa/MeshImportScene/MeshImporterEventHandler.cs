/*
 * Turns mesh-import UI events into state-change requests and into edits on the imported mesh
 * record. Button and confirmation events are raised again on the same MeshImporterEventService as
 * "MeshImportEvent_TryChangeFSMState", carrying a state name that MeshImporterFSM looks up. Name,
 * description and price events instead write straight into the DataModelMesh held on the
 * "CyneRaBlackBoard" global blackboard under "MeshImport_ImportedDataModelMesh". Listeners are
 * registered in Start and removed in OnDestroy. The blackboard is looked up once in Start, after
 * the listeners are added.
 */
using CyneRa.Legacy;
using NodeCanvas.Framework;
using UnityEngine;

namespace CyneRa.MeshImportScene
{
    public class MeshImporterEventHandler : MonoBehaviour
    {
        /// <summary>
        /// Read by the three submit handlers; it is filled in Start and cleared on destroy.
        /// </summary>
        private GlobalBlackboard _meshImporterBlackboard;
        
        private void Start()
        {
            // The listeners go in before the blackboard lookup, but every handler that reads the
            // blackboard runs only when an event is triggered later.
            InitListeners(true);
            InitLocalBlackboard();
        }
        
        private void OnDestroy()
        {
            // The event service keeps its listeners in static members, so they must be removed
            // here; otherwise the service would keep delegates bound to this destroyed object.
            InitListeners(false);
            _meshImporterBlackboard = null;
        }
        
        private void InitLocalBlackboard()
        {
            // Keeps any blackboard already found, so repeated calls do only one lookup.
            if (_meshImporterBlackboard != null)
            {
                return;
            }
            
            _meshImporterBlackboard = GlobalBlackboard.Find("CyneRaBlackBoard");
        }
        
        private void InitListeners(bool isAdd)
        {
            // Every listener is removed first, whatever isAdd is. A second call with true
            // therefore re-registers each handler once instead of adding a duplicate, and a call
            // with false leaves none. RemoveListener logs only when something was actually
            // removed.
            MeshImporterEventService.RemoveListener("MeshImport_UIEvent_OnSnapshotBtnClick", HandleOnSnapshotBtnClickEvent);
            MeshImporterEventService.RemoveListener("MeshImport_UIEvent_OnExitBtnClick", HandleOnExitBtnClickEvent);
            MeshImporterEventService.RemoveListener("MeshImport_UIEvent_OnResyncBtnClick", HandleOnResyncBtnClickEvent);
            MeshImporterEventService.RemoveListener("MeshImport_UIEvent_OnSubmitBtnClick", HandleOnSubmitBtnClickEvent);
            
            MeshImporterEventService.RemoveListener("MeshImport_UIEvent_OnMeshNameSubmit", HandleOnMeshNameSubmitEvent);
            MeshImporterEventService.RemoveListener("MeshImport_UIEvent_OnMeshPriceSubmit", HandleOnMeshPriceSubmitEvent);
            MeshImporterEventService.RemoveListener("MeshImport_UIEvent_OnMeshDescriptionSubmit", HandleOnMeshDescriptionSubmitEvent);
            
            MeshImporterEventService.RemoveListener("MeshImport_UIEvent_OnUploadProcessMessageConfirmed", HandleOnUploadMessageConfirmEvent);
            MeshImporterEventService.RemoveListener("MeshImport_UIEvent_OnErrorMessageConfirmed", HandleOnErrorMessageConfirmEvent);
            
            
            // The parameterless handlers use the untyped overloads and the three submit handlers
            // use the CustomEventData overloads, so each is registered in the matching listener
            // list.
            if (isAdd)
            {
                MeshImporterEventService.AddListener("MeshImport_UIEvent_OnSnapshotBtnClick", HandleOnSnapshotBtnClickEvent);
                MeshImporterEventService.AddListener("MeshImport_UIEvent_OnExitBtnClick", HandleOnExitBtnClickEvent);
                MeshImporterEventService.AddListener("MeshImport_UIEvent_OnResyncBtnClick", HandleOnResyncBtnClickEvent);
                MeshImporterEventService.AddListener("MeshImport_UIEvent_OnSubmitBtnClick", HandleOnSubmitBtnClickEvent);
                
                MeshImporterEventService.AddListener("MeshImport_UIEvent_OnMeshNameSubmit", HandleOnMeshNameSubmitEvent);
                MeshImporterEventService.AddListener("MeshImport_UIEvent_OnMeshPriceSubmit", HandleOnMeshPriceSubmitEvent);
                MeshImporterEventService.AddListener("MeshImport_UIEvent_OnMeshDescriptionSubmit", HandleOnMeshDescriptionSubmitEvent);
                
                MeshImporterEventService.AddListener("MeshImport_UIEvent_OnUploadProcessMessageConfirmed", HandleOnUploadMessageConfirmEvent);
                MeshImporterEventService.AddListener("MeshImport_UIEvent_OnErrorMessageConfirmed", HandleOnErrorMessageConfirmEvent);
                
            }
        }
        
        /// <summary>
        /// Each button handler only requests a state by name; MeshImporterFSM ignores a name that
        /// none of its cached states carries.
        /// </summary>
        private void HandleOnSnapshotBtnClickEvent()
        {
            MeshImporterEventService.TriggerEvent("MeshImportEvent_TryChangeFSMState", new Custom.PriorityEventService.CustomEventData("MeshImportState_Screenshot"));
        }
        
        private void HandleOnExitBtnClickEvent()
        {
            // Exit, upload confirmation and error confirmation all lead to the same
            // "MeshImportState_Dispose" state.
            MeshImporterEventService.TriggerEvent("MeshImportEvent_TryChangeFSMState", new Custom.PriorityEventService.CustomEventData("MeshImportState_Dispose"));
        }
        
        private void HandleOnResyncBtnClickEvent()
        {
            MeshImporterEventService.TriggerEvent("MeshImportEvent_TryChangeFSMState", new Custom.PriorityEventService.CustomEventData("MeshImportState_Resync"));
        }
        
        private void HandleOnSubmitBtnClickEvent()
        {
            MeshImporterEventService.TriggerEvent("MeshImportEvent_TryChangeFSMState", new Custom.PriorityEventService.CustomEventData("MeshImportState_Submit"));
        }
        
        private void HandleOnUploadMessageConfirmEvent()
        {
            MeshImporterEventService.TriggerEvent("MeshImportEvent_TryChangeFSMState", new Custom.PriorityEventService.CustomEventData("MeshImportState_Dispose"));
        }
        
        private void HandleOnErrorMessageConfirmEvent()
        {
            MeshImporterEventService.TriggerEvent("MeshImportEvent_TryChangeFSMState", new Custom.PriorityEventService.CustomEventData("MeshImportState_Dispose"));
        }
        
        private void HandleOnMeshNameSubmitEvent(Custom.PriorityEventService.CustomEventData eventData)
        {
            if (eventData == null)
            {
                return;
            }
            
            // An empty or null name is ignored, so clearing the field keeps the name that was
            // there before.
            if (string.IsNullOrEmpty(eventData.CustomStringData))
            {
                return;
            }
            
            // Looked up on each call rather than cached, so the handler always edits whichever
            // mesh is on the blackboard now; a missing mesh makes the submit a no-op.
            DataModelMesh importedMesh = _meshImporterBlackboard.GetVariableValue<DataModelMesh>("MeshImport_ImportedDataModelMesh");
            
            if (importedMesh == null)
            {
                return;
            }
            
            // Both the plain meshName field and the localised name are set, so both stay the same.
            importedMesh.meshName = eventData.CustomStringData;
            
            importedMesh.SetLocalisedName(eventData.CustomStringData);
        }
        
        private void HandleOnMeshDescriptionSubmitEvent(Custom.PriorityEventService.CustomEventData eventData)
        {
            if (eventData == null)
            {
                return;
            }
            
            if (string.IsNullOrEmpty(eventData.CustomStringData))
            {
                return;
            }
            
            DataModelMesh importedMesh = _meshImporterBlackboard.GetVariableValue<DataModelMesh>("MeshImport_ImportedDataModelMesh");
            
            if (importedMesh == null)
            {
                return;
            }
            
            // Sets the description field and the localised description to the same text, as the
            // name handler does for names.
            importedMesh.localisedDescription = eventData.CustomStringData;
            
            importedMesh.SetLocalisedDescription(eventData.CustomStringData);
        }
        
        private void HandleOnMeshPriceSubmitEvent(Custom.PriorityEventService.CustomEventData eventData)
        {
            if (eventData == null)
            {
                return;
            }
            
            DataModelMesh importedMesh = _meshImporterBlackboard.GetVariableValue<DataModelMesh>("MeshImport_ImportedDataModelMesh");
            
            if (importedMesh == null)
            {
                return;
            }
            
            // Unlike the other submit handlers, there is no empty-text check, and zero is a valid
            // price. The value is rounded and then clamped to 0..25: for example -3 becomes 0, 40
            // becomes 25 and 12 stays 12.
            importedMesh.cost = Mathf.Clamp(Mathf.RoundToInt(eventData.CustomIntData), 0, 25);
        }
    }
}
