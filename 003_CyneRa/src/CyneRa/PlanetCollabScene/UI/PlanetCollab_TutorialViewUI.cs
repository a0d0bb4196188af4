/*
 * The tutorial panel itself. On the init event it fades in and shows either the PC or the mobile
 * controls group. Its finish button raises the continue event, which the controller turns into a
 * saved flag and a game state change.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_TutorialViewUI : PlanetCollab_BaseViewUI
    {
        [SerializeField] CanvasGroup _masterGroup;
        [SerializeField] CanvasGroup _mobileControls;
        [SerializeField] CanvasGroup _pcControls;
        [SerializeField] private Button _finishButton;

        public void Awake()
        {
            _localEventNotifier.OnEventNotified -= OnLocalEventReceived;
            _localEventNotifier.OnEventNotified += OnLocalEventReceived;
            // Existing listeners are cleared first, so a press only raises the continue event.
            _finishButton.onClick.RemoveAllListeners();
            _finishButton.onClick.AddListener(OnButtonPress);

        }

        void OnLocalEventReceived(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            switch (eventName)
            {
                case "PlanetCollab_TutorialView_Init":
                    SetUpView((int)eventData);
                    break;
            }
        }

        private void SetUpView(int i)
        {
            _masterGroup.DOFade(1, 0.2f).SetEase(Ease.InOutQuad);
            // Code 0 fades in the PC controls and 1 the mobile controls; any other value fades in
            // neither group, while the master group still fades in.
            switch (i)
            {
                case 0:
                    _pcControls.DOFade(1, 0.25f).SetEase(Ease.InOutQuad);
                    break;

                case 1:
                    _mobileControls.DOFade(1, 0.25f).SetEase(Ease.InOutQuad);
                    break;
            }
        }

        public void OnButtonPress()
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_TutorialView_Continue",null);
        }

        public void OnDestroy()
        {
            _localEventNotifier.OnEventNotified -= OnLocalEventReceived;
        }
    }
}
