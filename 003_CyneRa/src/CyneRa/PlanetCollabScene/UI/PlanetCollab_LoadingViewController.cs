/*
 * Relays loading progress from the external notifier to the loading view's local notifier under
 * LoadingView-specific event names, passing each payload through unchanged. In the other
 * direction, a local loading failure asks the game to switch to the exiting state. When the final
 * animation finishes it sends the Doozy "ShowTutorialView" event, destroys its own GameObject and
 * unloads unused assets. After the loading-done cutscene trigger it stops listening to external
 * events, so later pass events are no longer relayed.
 */
using Custom.PriorityEventService;
using Doozy.Engine;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_LoadingViewController : PlanetCollab_BaseViewUIController
    {
        private void Awake()
        {
            // Removing before adding keeps a handler from being subscribed twice.
            _externalEventNotifier.OnEventNotified -= OnExternalEventRecevied;
            _externalEventNotifier.OnEventNotified += OnExternalEventRecevied;

            _localEventNotifier.OnEventNotified -= OnLocalEventReceived;
            _localEventNotifier.OnEventNotified += OnLocalEventReceived;
        }

        private void OnExternalEventRecevied(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName)) return;
            switch (eventName)
            {
                case "PlanetCollab_TriggerLoadingDoneCutscene":
                    // Unsubscribing first means only the first cutscene trigger starts the final
                    // animation.
                    _externalEventNotifier.OnEventNotified -= OnExternalEventRecevied;
                    _localEventNotifier.NotifyEvent("PlanetCollab_LoadingView_TriggerFinalAnim");
                    break;
                case "PlanetCollab_UIPass":
                    _localEventNotifier.NotifyEvent("PlanetCollab_LoadingView_UIPass", eventData);
                    break;
                case "PlanetCollab_EnvironmentPass":
                    _localEventNotifier.NotifyEvent("PlanetCollab_LoadingView_EnvironmentPass", eventData);
                    break;
                case "PlanetCollab_NetworkPass":
                    _localEventNotifier.NotifyEvent("PlanetCollab_LoadingView_NetworkPass", eventData);
                    break;
                case "PlanetCollab_PlayerSpawnPass":
                    _localEventNotifier.NotifyEvent("PlanetCollab_LoadingView_PlayerPass", eventData);
                    break;
                case "PlanetCollab_LoadingBarMessage":
                    _localEventNotifier.NotifyEvent("PlanetCollab_LoadingView_DebugMessage", eventData);
                    break;
                case "PlanetCollab_LoadingBarStepSet":
                    _localEventNotifier.NotifyEvent("PlanetCollab_LoadingView_SetDebugBarSteps", eventData);
                    break;
                default:
                    break;
            }
        }

        private void OnLocalEventReceived(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName)) return;
            switch (eventName)
            {
                case "PlanetCollab_LoadingFailed":
                    _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState",
                        new CustomEventData() { CustomStringData = "PlanetGameState_Exiting" });
                    break;
                case "PlanetCollab_LoadingView_FinalAnimFinish":
                    GameEventMessage.SendEvent("ShowTutorialView");
                    // OnDestroy then removes the remaining subscriptions.
                    Destroy(this.gameObject);
                    Resources.UnloadUnusedAssets();
                    break;

                default:
                    break;
            }
        }

        private void OnDestroy()
        {
            _localEventNotifier.OnEventNotified -= OnLocalEventReceived;
            _externalEventNotifier.OnEventNotified -= OnExternalEventRecevied;
        }
    }
}
