/*
 * Drives one button of a context wheel: InitUI binds it to its wheel and action, sets its label
 * and wires the click, while LerpToLocalPos slides it into place. The third-party UIButton stays
 * disabled until the first slide finishes; only then is HasInitialized set and OnButtonInitialized
 * raised, once. Clicks reach the action only after the owning wheel reports HasInitialized, and
 * pointer enter and exit record or clear this button as the wheel's hovered one.
 */
using System;
using System.Collections;
using Doozy.Engine.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Custom.ContextWheel
{
    public class GenericContextWheelButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("Core Components")]
        public TextMeshProUGUI      textMesh;
        public Image                iconImage;
        public Button               m_button;
        public UIButton             doozyUIButton;

        /// <summary>
        /// Raised once, at the end of the first slide that completes, with this button as the
        /// argument.
        /// </summary>
        public Action<GenericContextWheelButton> OnButtonInitialized;

        public bool                 HasInitialized       {get;              protected set;}
        public bool                 BasedOnSceneSapece   {get;              protected set;}

        public GenericContextWheel              ParentContextWheel        {get;              protected set;}
        public GenericContextWheelAction LocalContextWheelAction   {get;              protected set;}

        protected Coroutine                 _lerpToPositionCoroutine          = null;

        public virtual void InitUI(GenericContextWheelAction actionData, GenericContextWheel parentContextWheel, bool basedOnSceneSapece)
        {
            doozyUIButton.enabled    = false;
            ParentContextWheel  = parentContextWheel;
            BasedOnSceneSapece  = basedOnSceneSapece;

            // Buttons that are not placed in scene space are moved to the layer named UI.
            if (!BasedOnSceneSapece)
            {
                gameObject.layer = LayerMask.NameToLayer("UI");
            }

            if (actionData != null)
            {
                textMesh.text               = actionData.actionName;
                LocalContextWheelAction     = actionData;

                // OnActionInit runs after the label, action and click listener are set, so it can
                // read LocalContextWheelAction. A null action leaves the button with no listener,
                // so clicking it does nothing.
                m_button.onClick.AddListener(OnContextWheelButtonClicked);

                LocalContextWheelAction.OnActionInit(parentContextWheel, this);
            }
            else
            {
                Debug.LogError("Context Wheel Action Data NULL...");
            }
        }

        public virtual void LerpToLocalPos(Vector3 pos, float duration, float delayTime = 0f)
        {
            // Only one slide runs at a time: a running one is stopped and the new one starts from
            // the current local position. A stopped slide never reaches its final step, so
            // initialization waits for a slide that completes.
            if (_lerpToPositionCoroutine != null)
            {
                StopCoroutine(_lerpToPositionCoroutine);
                _lerpToPositionCoroutine = null;
            }

            _lerpToPositionCoroutine = StartCoroutine(LerpToLocalPositionIEum(pos, duration, delayTime));
        }

        #region implemenet IPointerEnterHandler
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            ParentContextWheel.CurrentHoveredOnButton = this;
        }
        #endregion

        #region implemenet IPointerExitHandler
        public virtual void OnPointerExit(PointerEventData eventData)
        {
            ParentContextWheel.CurrentHoveredOnButton = null;
        }
        #endregion

        protected virtual void OnContextWheelButtonClicked()
        {
            if (LocalContextWheelAction != null && ParentContextWheel.HasInitialized)
            {
                LocalContextWheelAction.OnActionClick(ParentContextWheel, this);
            }
        }

        protected virtual IEnumerator LerpToLocalPositionIEum(Vector3 pos, float duration, float delayTime)
        {
            yield return new WaitForSeconds(delayTime);

            float time          = 0f;
            Vector3 startPosition = transform.localPosition;

            // Example: with duration 0.5 and 0.25 s elapsed, t is 0.5, halfway. A zero or negative
            // duration skips the loop entirely. The last pass usually stops short of t = 1, so the
            // position is set exactly afterwards.
            while (time < duration)
            {
                transform.localPosition = Vector3.Lerp(startPosition, pos, time / duration);
                time += Time.deltaTime;
                yield return null;
            }

            transform.localPosition = pos;

            // First completed slide only: enable the UIButton and notify listeners; later slides
            // just move the button.
            if (!HasInitialized)
            {
                HasInitialized = true;
                doozyUIButton.enabled = true;
                OnButtonInitialized?.Invoke(this);
            }
        }
    }
}
