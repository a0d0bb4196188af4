/*
 * Decides whether to show the tutorial. The first time a user enters, it tells the tutorial view
 * which control set to show. When that user presses continue, it records a per-user flag in
 * PlayerPrefs and switches the game to play, so later entries by the same user go straight to
 * play. LateInit does nothing unless the user ID is on the shared blackboard.
 */
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_TutorialViewController : PlanetCollab_BaseViewUIController
    {
        [SerializeField] DataBlackboard _externalDataBlackboard;
        string passKey;
        void Awake()
        {
            _localEventNotifier.OnEventNotified -= OnLocalEventReceived;
            _localEventNotifier.OnEventNotified += OnLocalEventReceived;
        }

        public void LateInit()
        {
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_ME_UserId", out var tempUserId))
            {
                return;
            }
            // The stored value must be a boxed int, or this cast throws.
            int userId = (int)tempUserId;
            // Example: user ID 42 gives the key "PlanetCollab_TutorialFirstPass42", so each user
            // on a device has a separate flag.
            passKey = "PlanetCollab_TutorialFirstPass" + userId;
            if (PlayerPrefs.HasKey(passKey) == false)
            {
                _localEventNotifier.NotifyEvent("PlanetCollab_TutorialView_Init", IdentifyPlatform());
            }
            else
            {
                _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData
                {
                    CustomStringData = "PlanetGameState_Play"
                });
            }
        }
        /// <summary>
        /// Returns 1 only on iPhone or Android with no mouse present, which selects mobile
        /// controls; every other case, including a mobile device with a mouse, returns 0 for PC
        /// controls.
        /// </summary>
        private int IdentifyPlatform()
        {

            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                if (Input.mousePresent)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 0;
            }
        }

        void OnLocalEventReceived(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            switch (eventName)
            {
                case "PlanetCollab_TutorialView_Continue":
                    // A press while the view is still showing comes before LateInit has built the key.
                    if (passKey == null && _externalDataBlackboard.TryGetData("PlanetCollab_ME_UserId", out var userId))
                        passKey = "PlanetCollab_TutorialFirstPass" + (int)userId;
                    // LateInit reads only whether the key exists, so the stored 1 just marks it.
                    PlayerPrefs.SetInt(passKey,1);
                    _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData
                    {
                        CustomStringData = "PlanetGameState_Play"
                    });
                    break;
            }
        }

        void OnDestroy()
        {
            _localEventNotifier.OnEventNotified -= OnLocalEventReceived;
        }
    }
}
