/*
 * Drives a loading screen: a photo slideshow and a bouncing character play while four status icons
 * spin as looping radial fills, until named events replace each icon with a green check or a red
 * cross. Events on the local notifier also set a step count and advance a progress bar, which
 * Update eases toward the step reached. A failed check or the exit button fades in a fail overlay
 * once and then sends a loading-failed notice. The final-animation event fades the screen out,
 * zooms the planet mask and sends a notice when it is done.
 */
using System;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using FishNet;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_LoadingViewUI : PlanetCollab_BaseViewUI
    {
        public Image brightTransitionLayer;

        public PlanetsCollab_LoadingViewPhotoPlayer photoPlayer;

        public RectTransform planetMaskImage;
        public RectTransform planetCharacterImage;
        public CanvasGroup planetCharacterCanvas;
        public CanvasGroup planetLogoCanvas;

        /// <summary>
        /// Endless yoyo tween on the character, started in Awake and killed by the final animation
        /// or by OnDestroy.
        /// </summary>
        private Tween _planetCharacterBounce;
        
        // debug toggles
        [SerializeField] private CanvasGroup _toggleGroup;
        [SerializeField] private Image _networkToggle, _environmentToggle, _playerToggle, _uiToggle;

        [SerializeField] private CanvasGroup _debugBar;
        [SerializeField] private TextMeshProUGUI _debugBarText;
        [SerializeField] private Image _debugFillBar;
        [SerializeField] private Button _debugBarButton;
        
        /// <summary>
        /// Progress is current steps over total steps; both start at 1, so the bar heads to full
        /// until a step count arrives.
        /// </summary>
        private int _debugBarStepCount = 1, _debugBarStepCurrentCount = 1;
        /// <summary>
        /// Displayed fill, eased each frame toward the step ratio rather than jumping to it.
        /// </summary>
        private float _debugBarFillAmount = 0;

        /// <summary>
        /// Maps each status icon to its looping fill animation; an icon leaves the map when its
        /// result arrives, so only its first result is applied.
        /// </summary>
        private Dictionary<Image, Sequence> _sequenceTracker = new Dictionary<Image, Sequence>();

        [SerializeField] private Sprite _checkmark, _cross;

        private Color _white = Color.white;
        
        [SerializeField] private Button _exitButton;

        [SerializeField] private CanvasGroup _debugScroll;
        [SerializeField] private TextMeshProUGUI _debugScrollText;
        
        [SerializeField] private Image _failOverlay;

        /// <summary>
        /// Set by the first fail, so the overlay fade and the failure notice happen once.
        /// </summary>
        private bool _failStarted;

        private void Awake()
        {
            photoPlayer.BeginPlay();

            // The target is 25 units above the start; the yoyo loop moves there in 3 s and back,
            // forever.
            var initialPos = planetCharacterImage.transform.localPosition.y + 25f;
            _planetCharacterBounce = planetCharacterImage.transform.DOLocalMoveY(initialPos, 3f)
                .SetLoops(-1, LoopType.Yoyo)
                .SetEase(Ease.InOutQuad);

            if(_finalSequence != null)
                DOTween.Kill(_finalSequence);

            // Removing before adding keeps a single subscription if this runs again.
            _localEventNotifier.OnEventNotified -= OnLocalEventReceived;
            _localEventNotifier.OnEventNotified += OnLocalEventReceived;

            // Each icon starts spinning at once; the tracker holds its sequence so TogglePass can
            // stop it.
            _sequenceTracker[_networkToggle] = InitialiseLoadingTween(_networkToggle);
            _sequenceTracker[_environmentToggle] = InitialiseLoadingTween(_environmentToggle);
            _sequenceTracker[_playerToggle] = InitialiseLoadingTween(_playerToggle);
            _sequenceTracker[_uiToggle] = InitialiseLoadingTween(_uiToggle);

            // toggle debug bar
            _debugBarButton.onClick.RemoveAllListeners();
            _debugBarButton.onClick.AddListener(ToggleDebugScrollbar);

            _exitButton.onClick.RemoveAllListeners();
            _exitButton.onClick.AddListener(OnFailCondition);
        }

        private void OnDestroy()
        {
            _localEventNotifier.OnEventNotified -= OnLocalEventReceived;

            _planetCharacterBounce?.Kill();

            DOTween.Kill(_finalSequence);
            _finalSequence = null;
        }

        private void OnDisable()
        {
            _debugScrollText.text = string.Empty;

            _localEventNotifier.OnEventNotified -= OnLocalEventReceived;
            // Killing every tracked spin and clearing the map leaves TogglePass with no icon to
            // act on afterwards.
            foreach (KeyValuePair<Image, Sequence> tweens in _sequenceTracker)
            {
                if(tweens.Value != null)
                    DOTween.Kill(tweens.Value);
            }
            _sequenceTracker.Clear();
        }

        private void Update()
        {
            _debugBarFillAmount = Mathf.Clamp01(_debugBarFillAmount);
            // Each frame closes about 2.5 × frame time of the remaining gap. For example, with 4
            // steps and 2 messages the target is 0.5. More messages than steps push the target
            // above 1, which the clamp above trims on the next frame.
            _debugBarFillAmount = Mathf.Lerp(_debugBarFillAmount, (float)_debugBarStepCurrentCount / (float)_debugBarStepCount, Time.deltaTime * 2.5f);
            
            _debugFillBar.fillAmount = _debugBarFillAmount;
        }
        
        //--- local event ---
        
        /// <summary>
        /// Process event received from last/external UI controller
        /// </summary>
        private void OnLocalEventReceived(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName)) return;

            switch (eventName)
            {
                case "PlanetCollab_LoadingView_TriggerFinalAnim":
                    TriggerFinalZoomOut();
                    break;
                
                case "PlanetCollab_LoadingView_UIPass":
                    // The payload is unboxed as bool, so a payload of any other type throws
                    // InvalidCastException.
                    TogglePass(_uiToggle, (bool)eventData);
                    break;
                
                case "PlanetCollab_LoadingView_EnvironmentPass":
                    TogglePass(_environmentToggle, (bool)eventData);
                    break;
                
                case "PlanetCollab_LoadingView_NetworkPass":
                    TogglePass(_networkToggle, (bool)eventData);
                    break;
                    
                case "PlanetCollab_LoadingView_PlayerPass":
                    TogglePass(_playerToggle, (bool)eventData);
                    break;

                case "PlanetCollab_LoadingView_DebugMessage":
                    SetDebugBarMessage((string) eventData);
                    break;
                
                case "PlanetCollab_LoadingView_SetDebugBarSteps":
                    ResetDebugBar((int) eventData);
                    break;
            }
        }

        private Sequence _finalSequence;
        
        private void TriggerFinalZoomOut()
        {
            // A live final sequence means it has already started; OnKill below clears the field.
            if(_finalSequence != null) return;
            
            photoPlayer.StopPlay();
            
            _planetCharacterBounce.Kill();
            
            _exitButton.gameObject.SetActive(false);

            _finalSequence = DOTween.Sequence();
            // All Insert(0) fades run together over the first second; each Append then starts
            // where the sequence currently ends.
            _finalSequence.Insert(0f, _toggleGroup.DOFade(0f, 1f));
            _finalSequence.Insert(0f, _debugScroll.DOFade(0f, 1f));
            _finalSequence.Insert(0f, _debugBar.DOFade(0f, 1f));
            
            _finalSequence.Insert(0f, planetCharacterCanvas.DOFade(0f, 1f));
            _finalSequence.Insert(0f, planetLogoCanvas.DOFade(0f, 1f));

            // Timeline: the fades run from 0 to 1 s, the bright layer fades from 1 to 1.5 s, the
            // mask grows to 10× scale from 1.5 to 2.5 s, and then OnComplete fires.
            _finalSequence.Append(brightTransitionLayer.DOFade(0f, 0.5f));
            _finalSequence.Append(
                planetMaskImage
                    .DOScale(Vector3.one * 10f, 1f)
                    .SetEase(Ease.InSine));

            _finalSequence.OnComplete(() =>
            {
                _localEventNotifier.NotifyEvent("PlanetCollab_LoadingView_FinalAnimFinish", null);
            });
            
            _finalSequence.OnKill(() =>
            {
                _finalSequence = null;
            });
            _finalSequence.Play();
        }

        private void ResetImages()
        {
            brightTransitionLayer.color = _white;
            planetMaskImage.transform.localScale = Vector3.one;
        }

        private void TogglePass(Image image, bool pass)
        {
            if(_sequenceTracker.ContainsKey(image) == false) return;
            
            DOTween.Kill(_sequenceTracker[image]);
            _sequenceTracker.Remove(image);
            // The Simple type stops the fill amount from clipping the new sprite, so the check or
            // cross shows whole.
            image.type = Image.Type.Simple;
            // The icon grows from zero to full size with an elastic overshoot over 0.5 s.
            image.transform.localScale = Vector3.zero;
            image.sprite = pass ? _checkmark : _cross;
            image.color =  pass ? Color.green : Color.red;
            
            Tween t = image.GetComponent<RectTransform>().DOScale(1f, 0.5f);
            t.SetEase(Ease.OutElastic);

            // A single failed check ends loading through the same path as the exit button.
            if (pass == false)
                OnFailCondition();
        }

        private void SetDebugBarMessage(string message)
        {
            _debugBarText.text = message;
            // set debug bar
            _debugBarStepCurrentCount++;
        }

        /// <summary>
        /// Each later debug message adds one step, so the bar reaches full after count messages.
        /// </summary>
        private void ResetDebugBar(int count)
        {
            _debugBarStepCurrentCount = 0;
            _debugBarStepCount = count;
        }

        private void OnFailCondition()
        {
            if (_failStarted) return;
            _failStarted = true;
            _failOverlay.DOFade(1f, 3f)
                .OnComplete(() =>
                {
                    _localEventNotifier.NotifyEvent("PlanetCollab_LoadingFailed", null);
                });
        }

        private Sequence InitialiseLoadingTween(Image image)
        {
            Sequence seq = DOTween.Sequence();
            // One 3 s cycle: fill up in 1.5 s, reverse direction, empty in 1.5 s, reverse back; it
            // repeats until killed.
            seq.Append(image.DOFillAmount(1f, 1.5f).SetEase(Ease.InOutSine));
            seq.AppendCallback(() =>
            {
                // A destroyed Image compares equal to null in Unity, so the callback does nothing
                // once the icon is gone.
                if (image == null) return;
                image.fillClockwise = !image.fillClockwise;
            });
            seq.Append(image.DOFillAmount(0f, 1.5f).SetEase(Ease.InOutSine));
            seq.AppendCallback(() =>
            {
                if (image == null) return;
                image.fillClockwise = !image.fillClockwise;
            });
            seq.SetLoops(-1);
            seq.Play();

            return seq;
        }
        
        //--- ui event ---
        private void ToggleDebugScrollbar()
        {
        }
    }
}
