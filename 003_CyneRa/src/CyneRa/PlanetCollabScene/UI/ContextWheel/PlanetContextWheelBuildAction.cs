/*
 * A context-wheel action asset that, when clicked, asks the game to switch into the design-adding
 * state, raises the UI click sound event and closes the wheel that raised it, then runs the base
 * click handling.
 */
using Custom.ContextWheel;
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI.ContextWheel {

    [CreateAssetMenu(fileName = "PlanetBuildAction", menuName = "CustomContextWheel/Actions/PlanetBuildAction", order = 1)]
    public class PlanetContextWheelBuildAction : GenericContextWheelAction
    {
        [SerializeField] private EventNotifier _externalEventNotifier;
        
        public override void OnActionClick(GenericContextWheel parentContextWheel, GenericContextWheelButton parentBtn)
        {
            Debug.Log($"Build Action Clicked");
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData
            {
                CustomStringData = "PlanetGameState_AddDesign"
            });
            _externalEventNotifier.NotifyEvent("PlanetCollab_AudioEvent_UIClick", null);
            // The wheel is closed through its own spawner before the base handler runs.
            parentContextWheel.ParentSpawner.HideContextWheel(parentContextWheel);

            base.OnActionClick(parentContextWheel, parentBtn);
        }
    }

}
