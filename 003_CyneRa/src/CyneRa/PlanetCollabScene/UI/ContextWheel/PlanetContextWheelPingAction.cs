/*
 * A context-wheel action asset that sends the player's current position and orientation as a ping,
 * throttled through a shared cooldown table. Each click first asks the table for the cooldown
 * registered by the previous ping. While that entry exists, the click only logs the time left.
 * Otherwise a new cooldown is registered through the event system, and the ping and the click
 * sound event are sent.
 */
using Custom.ContextWheel;
using Custom.CoolDownSystem;
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI.ContextWheel
{
    [CreateAssetMenu(fileName = "PlanetPingAction", menuName = "CustomContextWheel/Actions/PlanetPingAction", order = 1)]
    public class PlanetContextWheelPingAction : GenericContextWheelAction
    {
        [Header("Components")]

        [SerializeField] CustomCoolDownTableScriptable _cooldownTable;
        [SerializeField] private EventNotifier _externalEventNotifier;
        /// <summary>
        /// Holds the uniqueId of the last registered cooldown; it is the only link between clicks,
        /// since the lookup uses it to find whether the previous ping is still cooling down.
        /// </summary>
        private string _cooldownRequest;

        public override void OnActionClick(GenericContextWheel parentContextWheel, GenericContextWheelButton parentBtn)
        {
            base.OnActionClick(parentContextWheel, parentBtn);

            var cooldown = _cooldownTable.GetCoolDownInfo(_cooldownRequest);
            if (cooldown != null)
            {
                Debug.Log($"[<color=blue>PlanetContextWheelPingAction</color>]: <color=orange>action is in cooldown, {cooldown.timeLeft:F0} secs left...</color>");
                // Action is still in cooldown, log the time and return
                return;
            }

            cooldown = new CoolDownInfo(3);
            _cooldownRequest = cooldown.uniqueId;
            _externalEventNotifier.NotifyEvent("CCD_OnAddCoolDown", cooldown);

            var playerPos = parentContextWheel.FollowTarget.position;
            // Rotation that turns world up onto the follow target's up axis, so the ping is
            // oriented along the target's up rather than world up.
            var playerRot = Quaternion.FromToRotation(Vector3.up, parentContextWheel.FollowTarget.up);
            _externalEventNotifier.NotifyEvent("PlanetCollab_SendPlayerPing", (playerPos, playerRot));
            _externalEventNotifier.NotifyEvent("PlanetCollab_AudioEvent_UIClick", null);
        }
    }
}
