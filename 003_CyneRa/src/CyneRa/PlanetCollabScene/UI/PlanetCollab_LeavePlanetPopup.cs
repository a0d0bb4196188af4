/*
 * Asks the game-state system to exit the planet by sending `PlanetCollab_OnChangeGameState` with
 * state `PlanetGameState_Exiting`.
 */
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_LeavePlanetPopup : MonoBehaviour
    {
        [SerializeField]
        private EventNotifier _externalEventNotifier;

        public void TriggerLeavePlanet()
        {
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData
            {
                CustomStringData = "PlanetGameState_Exiting"
            });
        }
    }
}
