/*
 * Drives the alpha of a UI Image cover to fade the screen in, out, or in then out, as an
 * ICameraEffect that a caller steps with elapsed and total time. UpdateEffect turns the time ratio
 * into a 0–1 progress and passes it to HandleFadeIn or HandleFadeOut, which write the alpha of the
 * image colour. ResetEffect puts the alpha back at the chosen mode's starting value, and
 * ReverseType swaps the one-way modes. The serialized mode and image are the only state.
 */
using CyneRa.Common.InputSystem;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CyneRa.Common.CameraEffect
{
    public class CameraFadeEffect : MonoBehaviour, ICameraEffect
    {
        private enum FadeTypeInternal
        {
            /// <summary>
            /// DO NOTHING
            /// </summary>
            None,
            /// <summary>
            /// Opacity: 0 - 1
            /// </summary>
            FadeInOnly,
            /// <summary>
            /// Opacity: 1 - 0
            /// </summary>
            FadeOutOnly,
            /// <summary>
            /// Opacity: 0 - 1 - 0
            /// </summary>
            FadeInOut
        }
        
        [Header("Internal Components")]
        [SerializeField] private FadeTypeInternal _fadeType;
        [SerializeField] private Image _fadeCoverImage;

        /// <summary>
        /// Progress is currentTime divided by maxTime, so a caller counting up from 0 to maxTime
        /// sweeps the whole curve. For FadeInOut each half of the time gets its own 0–1 progress.
        /// With maxTime 3, currentTime 0.75 gives 0.75/1.5 = 0.5 and alpha 0.5. At 1.5 the ratio is
        /// exactly 0.5, so the second branch runs with progress 0 and alpha 1. At 2.25 it gives
        /// (2.25 − 1.5)/1.5 = 0.5 and alpha 0.5.
        /// </summary>
        public void UpdateEffect(float currentTime, float maxTime)
        {
            // Without a cover image there is nothing to fade, so every mode does nothing.
            if (_fadeCoverImage == null)
            {
                return;
            }
            
            switch (_fadeType)
            {
                case FadeTypeInternal.None:
                    return;
                case FadeTypeInternal.FadeInOnly:
                {
                    var fadeProgress = currentTime / maxTime;
                    HandleFadeIn(fadeProgress);
                }
                    break;
                case FadeTypeInternal.FadeOutOnly:
                {
                    var fadeProgress = currentTime / maxTime;
                    HandleFadeOut(fadeProgress);
                }
                    break;
                case FadeTypeInternal.FadeInOut:
                {
                    if (currentTime / maxTime < 0.5f)
                    {
                        var fadeProgress = currentTime / (maxTime / 2.0f);
                        HandleFadeIn(fadeProgress);
                    }
                    else
                    {
                        var fadeProgress = (currentTime - maxTime / 2.0f) / (maxTime / 2.0f);
                        HandleFadeOut(fadeProgress);
                    }
                }
                    break;
            }
        }

        /// <summary>
        /// Returns true only when a swap happened. None and FadeInOut are left unchanged and return
        /// false.
        /// </summary>
        public bool ReverseType()
        {
            if (_fadeType == FadeTypeInternal.FadeInOnly)
            {
                _fadeType = FadeTypeInternal.FadeOutOnly;
                return true;
            }

            if (_fadeType == FadeTypeInternal.FadeOutOnly)
            {
                _fadeType = FadeTypeInternal.FadeInOnly;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Progress outside 0–1 is skipped rather than clamped, so the alpha keeps the last
        /// in-range value it was given. Only the alpha channel is replaced, and the image's RGB
        /// stays as it is.
        /// </summary>
        private void HandleFadeIn(float progress)
        {
            if (progress > 1.0f)
            {
                return;
            }
            
            if (progress < 0.0f)
            {
                return;
            }
            
            
            var targetColor = _fadeCoverImage.color;
            targetColor.a = progress;
            _fadeCoverImage.color = targetColor;
        }
        
        /// <summary>
        /// Mirrors HandleFadeIn with alpha set to 1 minus progress, so progress 0.25 gives alpha
        /// 0.75. Out-of-range values are skipped in the same way.
        /// </summary>
        private void HandleFadeOut(float progress)
        {
            if (progress > 1.0f)
            {
                return;
            }
            
            if (progress < 0.0f)
            {
                return;
            }
            
            var targetColor = _fadeCoverImage.color;
            targetColor.a = 1 - progress;
            _fadeCoverImage.color = targetColor;
        }

        /// <summary>
        /// Sets the alpha a mode starts from: transparent for the two modes that begin by fading
        /// in, and opaque for FadeOutOnly. None leaves the image untouched.
        /// </summary>
        public void ResetEffect()
        {
            if (_fadeCoverImage == null)
            {
                return;
            }
            
            switch (_fadeType)
            {
                case FadeTypeInternal.None:
                    return;
                case FadeTypeInternal.FadeInOnly:
                case FadeTypeInternal.FadeInOut:
                {
                    var targetColor = _fadeCoverImage.color;
                    targetColor.a = 0.0f;
                    _fadeCoverImage.color = targetColor;
                }
                    break;
                case FadeTypeInternal.FadeOutOnly:
                {
                    var targetColor = _fadeCoverImage.color;
                    targetColor.a = 1.0f;
                    _fadeCoverImage.color = targetColor;
                }
                    break;
            }
        }
    }
}
