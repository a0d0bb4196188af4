/*
 * Shows a world-space starmap button while the avatar is within 8 units of the starmap during
 * play, and hides it otherwise, using DOTween scale animations. Update calls show or hide every
 * frame. A four-state field makes repeated calls do nothing and lets a call reverse an animation
 * that is still running. Awake points the button's FaceCamera and the canvas at the planet camera
 * when a canvas is assigned.
 */
using DataModel;
using DG.Tweening;
using CyneRa.Legacy.MiniGameKit;
using Newtonsoft.Json;
using Obvious.Soap;
using SpaceGraphicsToolkit;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CyneRa.Legacy.OldPlanet
{
    public class MissionControl : MonoBehaviour
    {
        public Starmap starmap;
        public Transform rocketLandingPoint;
        public Canvas worldCanvas;
        public Transform starmapTransform;
        public Transform starmapButtonParent;

        private enum ButtonState
        {
            Showing, Shown, Hiding, Hidden
        }

        private ButtonState _starmapButtonState = ButtonState.Hidden;

        #region MonoBehaviour

        private void Awake()
        {
            if (worldCanvas)
            {
                starmapButtonParent.GetComponent<FaceCamera>().camera = PlanetManager.Instance.cam;
                worldCanvas.worldCamera = PlanetManager.Instance.cam;
            }
        }

        private void Update()
        {
            if (starmapTransform != null && PlanetManager.Instance.planetState == PlanetManager.PlanetState.Playing)
            {
                if (Vector3.Distance(starmapTransform.transform.position,
                    PlanetManager.Instance.avatar.transform.position) < 8f)
                {
                    ShowStarmapButton();
                }
                else
                {
                    HideStarmapButton();
                }
            }
            else
            {
                HideStarmapButton();
            }
        }

        #endregion

        #region Public

        public void ShowStarmapButton()
        {
            // Acts only from Hiding or Hidden, so calling it every frame starts the animation
            // once.
            if (_starmapButtonState == ButtonState.Hiding ||
                _starmapButtonState == ButtonState.Hidden)
            {
                _starmapButtonState = ButtonState.Showing;
                // Killing the hide tween stops its completion from deactivating the button after
                // it has begun to show again.
                starmapButtonParent.transform.DOKill();
                starmapButtonParent.transform.localScale = Vector3.zero;
                starmapButtonParent.gameObject.SetActive(true);
                // Scales from zero to full size over 0.66 s with an overshoot, then marks the
                // state as Shown.
                starmapButtonParent.transform.DOScale(Vector3.one, 0.66f)
                    .SetEase(Ease.OutBack)
                    .OnComplete(StarmapButtonShown);

                var script = GetComponent<Script>();
            }
        }

        private void StarmapButtonShown()
        {
            _starmapButtonState = ButtonState.Shown;
        }

        public void HideStarmapButton()
        {
            if (_starmapButtonState == ButtonState.Showing ||
                _starmapButtonState == ButtonState.Shown)
            {
                _starmapButtonState = ButtonState.Hiding;
                // Killing the show tween keeps its completion from setting Shown partway through
                // hiding. The tween starts from the current scale, so a half-shown button shrinks
                // from there.
                starmapButtonParent.transform.DOKill();
                starmapButtonParent.transform.DOScale(Vector3.zero, 0.33f)
                    .SetEase(Ease.InCubic)
                    .OnComplete(DisableStarmapButton);
            }
        }

        /// <summary>
        /// Runs only when the hide tween completes, and leaves the button inactive until it is
        /// shown again.
        /// </summary>
        private void DisableStarmapButton()
        {
            starmapButtonParent.gameObject.SetActive(false);
            _starmapButtonState = ButtonState.Hidden;
        }

        #endregion
    }
}
