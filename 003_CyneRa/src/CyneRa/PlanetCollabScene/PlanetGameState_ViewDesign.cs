/*
 * Close-up view state for one design. Enter runs the base entry, then reads scale settings and a
 * reference renderer from the external blackboard; if all are present it measures the design mesh,
 * derives a depth factor, orbits the camera around the design with offset and zoom limits from
 * that factor, shows the view design view and sends the title and author. Like the feedback state,
 * it goes back to play when its design is removed.
 */
using Doozy.Engine;
using CyneRa.Common;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using CyneRa.PlanetCollabScene.UI;
using Custom.Editor;
using Custom.PriorityEventService;
using CyneRa.PlanetCollabScene.CameraSystem;
using UnityEngine;
using static CyneRa.PlanetCollabScene.InputSystem.PlanetInputProxy;
using UnityEngine.EventSystems;



namespace CyneRa.PlanetCollabScene
{
    [System.Serializable]
    public class PlanetGameState_ViewDesign : PlanetGameState
    {
        public const string StateName = "PlanetGameState_ViewDesign";
        public override string GetStateName => StateName;

        [SerializeField] private DataBlackboard _externalDataBlackBoard;
        
        /// <summary>
        /// Filled in CollectionInfo on each successful entry.
        /// </summary>
        [InspectorReadOnly][SerializeField] private PlanetDesignObject _tempPlanetDesignObject;
        [InspectorReadOnly][SerializeField] private SkinnedMeshRenderer _referenceObjectRenderer;
        
        /// <summary>
        /// These five values come from the external blackboard in CollectionInfo.
        /// </summary>
        [InspectorReadOnly][SerializeField] private float _designNormalizeScale;
        [InspectorReadOnly][SerializeField] private float _designMinScale;
        [InspectorReadOnly][SerializeField] private float _designMaxScale;
        [InspectorReadOnly][SerializeField] private float _standardScale;
        [InspectorReadOnly][SerializeField] private float _designFocusDistance;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            
            // Base entry has already run, so a failure here leaves the state entered with camera
            // and view unchanged.
            if(!CollectionInfo(dataObj))
            {
                return;
            }
            
            // First MeshFilter on the design or its children; its mesh drives all sizing below.
            MeshFilter designMeshFilter = _tempPlanetDesignObject.GetComponentInChildren<MeshFilter>();

            Vector3 designMeshOriSize = designMeshFilter.sharedMesh.bounds.size;
            // Local bounds times lossy scale give world size: bounds z 2 and lossy z 0.5 give 1.
            Vector3 targetDesignObjectSize = Vector3.Scale(designMeshOriSize, designMeshFilter.transform.lossyScale);
            // The normalize scale is passed for both scale arguments; the result is a per-axis
            // scale.
            Vector3 scaleCut = DesignScaleHelper.LimitObjectScaleWithReferenceObjectWithStandardScale(designMeshFilter, _referenceObjectRenderer, _designNormalizeScale, _designNormalizeScale);
            
            // Factor is world z over (mesh z times scaleCut z times standard scale), rounded to
            // two decimals and clamped to min..max. Example: world z 1, mesh z 2, scaleCut z 0.5,
            // standard 1 give 1.00. The camera then gets offset factor times focus distance and
            // zoom limits factor times focus times min and max: with focus 3, min 0.5 and max 2
            // that is offset (0,0,3) and zoom 1.5 to 6.
            Vector3 pivotOffset = new (0, 0, Mathf.Clamp(Mathf.Round((targetDesignObjectSize.z / (designMeshOriSize.z * scaleCut.z * _standardScale)) * 100f) / 100f, _designMinScale, _designMaxScale));
            
            // invoke on planet camera system to move close up the camera to design world space position
            _externalEventNotifier.NotifyEvent("CameraFSMEvent_ChangeCameraExternal", new CameraFSMSetting()
            {
                cameraType = CameraFSMSetting.CameraChooseType.orbit,
                targetTransform = _tempPlanetDesignObject.transform,
                orbitCameraSetting = new OrbitCameraType(OrbitCameraType.OrbitCameraChooseType.designView, pivotOffset * _designFocusDistance, default, pivotOffset.z * _designFocusDistance * _designMinScale, pivotOffset.z * _designFocusDistance * _designMaxScale, default, default),
                
                isKeepPreviousAngle = true,
            });

            // send view design view show event
            GameEventMessage.SendEvent("ShowViewDesignView");
            (string designTitle, string authorName) containerInfo = (_tempPlanetDesignObject.DesignInfo.title, _tempPlanetDesignObject.DesignInfo.authorName);
            // Title and author go out as one tuple for the design panel.
            _externalEventNotifier.NotifyEvent("PlanetCollab_ViewDesign_SendDesignPanelInfo", containerInfo);
            
        }

        protected override void OnExternalEventNotified(string eventName, object eventData)
        {
            base.OnExternalEventNotified(eventName, eventData);

            switch (eventName)
            {
                case "PlanetCollab_OnPlanetDesignSceneObjectRemoved":
                    // The as cast to a nullable tuple gives null for any other data, which ends
                    // handling.
                    var nullableData = eventData as (string, Vector3)?;
                    if (nullableData == null)
                    {
                        return;
                    }
                    // With no design held, any removal goes back to play; otherwise the UIDs must
                    // match.
                    if(_tempPlanetDesignObject == null || _tempPlanetDesignObject.PlanetDesignInfo.planetDesignUID == nullableData.Value.Item1)
                    {
                        _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData(){CustomStringData = PlanetGameState_Play.StateName});
                    }
                    
                    break;
            }
        }

        private bool CollectionInfo(object dataObj) 
        {
            // Only null is rejected here; the design is cast with as at the end.
            if(dataObj is null)
            {
                Debug.LogError("<color=blue>[PlanetCollabGameFSM]</color> <color=red> try to get enter data object reference: Fail</color>");
                return false;
            }
            
            // get design normalize scale
            if(!_externalDataBlackBoard.TryGetData("PlanetCollab_DesignNormalizeScale", out object normalScain_data)) 
            {
                Debug.LogError($"[{nameof(PlanetGameState_ViewDesign)}]: unable to get the design normalize scale value...");
                return false;
            }
            
            // get design min scale
            if(!_externalDataBlackBoard.TryGetData("PlanetCollab_DesignMinScale", out object minScale_data)) 
            {
                Debug.LogError($"[{nameof(PlanetGameState_ViewDesign)}]: unable to get the design min scale value...");
                return false;
            }
            
            // get design max scale
            if(!_externalDataBlackBoard.TryGetData("PlanetCollab_DesignMaxScale", out object maxScale_data)) 
            {
                Debug.LogError($"[{nameof(PlanetGameState_ViewDesign)}]: unable to get the design max scale value...");
                return false;
            }
            
            // get design standard scale
            if(!_externalDataBlackBoard.TryGetData("PlanetCollab_DesignStandardScale", out object standardScale_data)) 
            {
                Debug.LogError($"[{nameof(PlanetGameState_ViewDesign)}]: unable to get the design standard scale value...");
                return false;
            }
            
            // get design focus distance
            if(!_externalDataBlackBoard.TryGetData("PlanetCollab_DesignFocusDistance", out object focusDistance_data)) 
            {
                Debug.LogError($"[{nameof(PlanetGameState_ViewDesign)}]: unable to get the design focus distance value...");
                return false;
            }
            
            if(!_externalDataBlackBoard.TryGetData("PlanetCollab_ScaleReferenceObjectRenderer", out object referennceRenderer_data)) 
            {
                Debug.LogError($"[{nameof(PlanetGameState_ViewDesign)}]: unable to get the scale reference object renderer value...");
                return false;
            }
            
            // Unboxing casts need exact boxed floats; a boxed int or double throws.
            _designNormalizeScale = (float)normalScain_data;
            _designMinScale = (float)minScale_data;
            _designMaxScale = (float)maxScale_data;
            _standardScale = (float)standardScale_data;
            _designFocusDistance = (float)focusDistance_data;
            // Direct cast; any other type throws.
            _referenceObjectRenderer = (SkinnedMeshRenderer)referennceRenderer_data;
            
            _tempPlanetDesignObject = dataObj as PlanetDesignObject;
            return true;
        }
    }
}
