/*
 * Feedback state of the planet game FSM. On entry it takes the design object passed in, hands it
 * to the feedback view controller and shows the feedback view. While active, it returns to the
 * play state when its design, or any design if none is held, is removed from the scene.
 */
using Doozy.Engine;
using CyneRa.Common;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using Custom.Editor;
using Custom.PriorityEventService;
using CyneRa.PlanetCollabScene.CameraSystem;
using UnityEngine;

namespace CyneRa.PlanetCollabScene
{
    [System.Serializable]
    public class PlanetGameState_UserFeedback : PlanetGameState
    {
        public const string StateName = "PlanetGameState_UserFeedback";
        public override string GetStateName => StateName;


        [SerializeField] private DataBlackboard _externalDataBlackBoard;
        
        /// <summary>
        /// Kept across entries; an entry with non-design data leaves the earlier value in place.
        /// </summary>
        private PlanetDesignObject _tempPlanetDesignObject;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            
            // Base entry runs first, and a failed collect only logs, so the view still gets the
            // previous or a null design.
            if(!CollectInformation(dataObj))
            {
                Debug.Log("Cannot collection information");
            } 
            
            _externalEventNotifier.NotifyEvent("UpdateFeedbackViewController", new CustomEventData(){GenericData = _tempPlanetDesignObject});
            GameEventMessage.SendEvent("ShowFeedbackView") ;
        }

        private bool CollectInformation(object dataObj)
        {
            PlanetDesignObject tempPDO = dataObj as PlanetDesignObject;
            if(tempPDO == null)
            {
                return false;
            }
            
            _tempPlanetDesignObject = tempPDO;
            
            return true;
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
                    // With no design held, any removal goes back to play; otherwise the design's
                    // UID must equal the tuple's first item.
                    if(_tempPlanetDesignObject == null || _tempPlanetDesignObject.PlanetDesignInfo.planetDesignUID == nullableData.Value.Item1)
                    {
                        _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData(){CustomStringData = PlanetGameState_Play.StateName});
                    }
                    
                    break;
            }
        }
    }
}
