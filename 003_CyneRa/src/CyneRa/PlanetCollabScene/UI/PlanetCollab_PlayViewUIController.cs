/*
 * Turns external design-object events into inspection state and local UI events. The blackboard
 * key "PlanetCollab_InspectingDesignObject" holds the object being inspected: a selection stores
 * it and requests the DesignInspect game state, an unselection clears it, and a removal clears it
 * only when the removed UID matches. Each clear sends UpdateUIView with false on the local
 * notifier, and a completed floor tap is forwarded there unchanged. Awake subscribes and OnDestroy
 * unsubscribes, so events only arrive while this object exists.
 */
using UnityEngine;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using DataModel;
using Custom.PriorityEventService;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_PlayViewUIController : PlanetCollab_BaseViewUIController
    {
        [SerializeField] protected DataBlackboard _externalDataBlackboard;
        private void Awake()
        {
            InitListeners(true);
        }

        private void OnDestroy()
        {
            InitListeners(false);
        }

        private void InitListeners(bool isAdd)
        {
            _externalEventNotifier.OnEventNotified -= OnExternalControllerEventNotified;
            if (isAdd)
            {
                _externalEventNotifier.OnEventNotified += OnExternalControllerEventNotified;
            }
        }

        private void OnExternalControllerEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName)) return;
            switch (eventName)
            {
                case "PlanetCollab_OnPlanetDesignObjectSelected":
                {
                    // A direct cast, so a payload that is not a PlanetDesignObject throws rather
                    // than being skipped.
                    PlanetDesignObject planetDesignObject = (PlanetDesignObject)eventData;
                    _externalDataBlackboard.TryAddData("PlanetCollab_InspectingDesignObject", planetDesignObject);
                    _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData
                    {
                        CustomStringData = "PlanetGameState_DesignInspect",
                        GenericData = planetDesignObject
                    });
                    break;
                }
                case "PlanetCollab_OnPlanetDesignObjectUnSelected":
                {
                    //Unhide UI
                    _externalDataBlackboard.TryRemoveData("PlanetCollab_InspectingDesignObject");
                    _localEventNotifier.NotifyEvent("PlanetCollab_UpdateUIView", new CustomEventData
                    {
                        CustomBoolData = false,
                    });
                    break;
                }
                case "PlanetCollab_OnPlanetDesignSceneObjectRemoved":
                {
                    if (_externalDataBlackboard.TryGetData("PlanetCollab_InspectingDesignObject",
                            out object inspectingObjectData))
                    {
                        PlanetDesignObject currentInspectingDesignObject =
                            (PlanetDesignObject)inspectingObjectData;
                        // Acts only when the payload is a (string, Vector3) tuple whose string
                        // matches the inspected object's UID; removal of any other object leaves
                        // inspection unchanged.
                        if (eventData is (string planetDesignUID, Vector3 oldPosition))
                        {
                            if (currentInspectingDesignObject.PlanetDesignInfo.planetDesignUID == planetDesignUID)
                            {
                                _externalDataBlackboard.TryRemoveData("PlanetCollab_InspectingDesignObject");
                                //Unhide UI If deleted object was received
                                _localEventNotifier.NotifyEvent("PlanetCollab_UpdateUIView", new CustomEventData
                                {
                                    CustomBoolData = false,
                                });
                            }
                        }
                    }
                    break;
                }
                case "PlanetCollab_PlayerTapFloorActionComplete":
                {
                    // Re-raised on the local notifier with no payload, where the play view hides
                    // its tap hint.
                    _localEventNotifier.NotifyEvent("PlanetCollab_PlayerTapFloorActionComplete", null);
                    break;
                }
            }
        }
    }
}
