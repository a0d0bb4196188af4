/*
 * Runs a splash sequence that fades a background group in, then a logo group, pauses, and then
 * raises a completion event for listeners. Start chains the fade-in's completion into the
 * fade-out, and the fade-out's completion into LoadNextScene. Update lets a key or click cut the
 * fade-in short and jump straight to the fade-out. Both phases run as MEC coroutines under fixed
 * tags and both kill DOTween tweens on the two CanvasGroups before starting.
 */
using System;
using System.Collections.Generic;
using CyneRa.Utilities;
using DG.Tweening;
using MEC;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace CyneRa.SplashOnlyScene
{
    public class SplashOnlySceneController : MonoBehaviour
    {
        [Header("Components")]
        [Tooltip("CanvasGroup component attached on group background gameobject.")]
        [SerializeField] public CanvasGroup _groupBackground = null;
        [Tooltip("CanvasGroup component attached on group logo gameobject.")]
        [SerializeField] public CanvasGroup _groupLogo = null;
        
        /// <summary>
        /// Kept so Update can check whether fade-out has begun and kill either phase on skip.
        /// </summary>
        private CoroutineHandle _fadeInCoroutine;
        private CoroutineHandle _fadeOutCoroutine;
        
        /// <summary>
        /// Tags for RunCoroutineSingleton; with SingletonBehavior.Abort, a coroutine is not started
        /// while another with the same tag is still running.
        /// </summary>
        private const string _splashFadeInCoroutineKey = nameof(RunSplashFadeIn);
        private const string _splashFadeOutCoroutineKey = nameof(RunSplashFadeOut);

        private void Start()
        {
            void OnComplete() => RunSplashFadeOut(LoadNextScene);
            RunSplashFadeIn(OnComplete);
        }

        private void Update()
        {
            if (!CheckIfSkip())
            {
                return;
            }

            // Once fade-out is running, further skip presses are ignored, so the completion event
            // is not requested again from here.
            if (_fadeOutCoroutine.IsRunning)
            {
                return;
            }

            // Killing the fade-in stops its onComplete, which would otherwise start a second
            // fade-out after the skip.
            Timing.KillCoroutines(_fadeInCoroutine);
            Timing.KillCoroutines(_fadeOutCoroutine);
            RunSplashFadeOut(LoadNextScene);
        }

        private void LoadNextScene()
        {
            Debug.Log("<color=green>Splash display completed...</color>");
            // The scene hand-off happens only through this event; this controller loads no scene
            // itself.
            ME_EventService.TriggerEvent("ME_SplashScenePlayComplete");
        }

        private void ResetComponents(float toValue)
        {
            ResetTweens();
            
            _groupLogo.alpha = toValue;
            _groupBackground.alpha = toValue;
        }

        private void ResetTweens()
        {
            // Passing false stops the tweens without jumping them to their end values, so alpha
            // stays where it was.
            DOTween.Kill(_groupLogo, false);
            DOTween.Kill(_groupBackground, false);
        }

        private void RunSplashFadeIn(Action onComplete)
        {
            Debug.Log("<color=green>Splash fade in...</color>");
            // Both groups start fully transparent so the fade-in always begins from alpha 0.
            ResetComponents(0f);

            _fadeInCoroutine = Timing.RunCoroutineSingleton(_SplashFadeIn(onComplete), _splashFadeInCoroutineKey, SingletonBehavior.Abort);
        }

        private void RunSplashFadeOut(Action onComplete)
        {
            Debug.Log("<color=green>Splash fade out...</color>");
            ResetTweens();

            _fadeOutCoroutine = Timing.RunCoroutineSingleton(_SplashFadeOut(onComplete), _splashFadeOutCoroutineKey, SingletonBehavior.Abort);
        }

        private IEnumerator<float> _SplashFadeIn(Action onComplete)
        {
            // Total fade-in time is two FaderAnimTime fades plus 2.2 seconds of waits; for
            // example, a 1 s fade time gives 1 + 0.4 + 1 + 1.8 = 4.2 s.
            var firstTween = _groupBackground.DOFade(1.0f, EntityCustomeEvent.FaderAnimTime);
            yield return Timing.WaitUntilDone(firstTween);
            
            yield return Timing.WaitForSeconds(0.4f);
            
            var secondTween = _groupLogo.DOFade(1.0f, EntityCustomeEvent.FaderAnimTime);
            yield return Timing.WaitUntilDone(secondTween);
            
            yield return Timing.WaitForSeconds(1.8f);
            
            onComplete.Invoke();
        }
        
        public IEnumerator<float> _SplashFadeOut(Action onComplete)
        {
            // The callback runs before the first yield, so this phase changes no alpha and
            // completes on its first step.
            onComplete.Invoke();

            yield return 0f;
        }

        private bool CheckIfSkip()
        {
            if (!IsSkipButtonPressed())
            {
                return false;
            }

            return true;
        }
        
        private bool IsSkipButtonPressed()
        {
            // Space, Escape or the left mouse button count as a skip, and only on the frame they
            // are first pressed.
            return Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(0);
        }
    }
}
