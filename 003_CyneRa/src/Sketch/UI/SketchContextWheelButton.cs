/*
 * A context-wheel button that takes its label from the localized action name, hooks its click to
 * the action, and styles itself by its place in the wheel. SetBtnType picks rounded or square
 * sprites, plus the inner image's offset and size, for a first, last, single or default button.
 * Pointer enter, exit, down and up recolour the border, icon and text. Pointer up returns to the
 * normal colours, not the hover ones. Clicks do nothing until InitUI has run, since InitUI
 * attaches the click listener.
 */
using System;
using Custom.ContextWheel;
using Sketch.Core;
using Sketch.Data.ContextWheel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class SketchContextWheelButton : GenericContextWheelButton, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private Image _borderImage;

        [Header("Settings - Sprite")]

        [SerializeField] private Sprite _topHalfRoundedBackgroundSprite;
        [SerializeField] private Sprite _botHalfRoundedBackgroundSprite;
        [SerializeField] private Sprite _fullRoundedBackgroundSprite;
        [SerializeField] private Sprite _fullBackgroundSprite;

        [Header("Settings - Color")]

        [SerializeField] private Color _hoverColor;
        [SerializeField] private Color _clickColor;
        [SerializeField] private Color _normalColor;
        [SerializeField] private Color _textResetColor;

        [Header("Settings - Transform")]

        [SerializeField] private RectTransform _iconImageRect;
        [SerializeField] private Vector2 _topHalfInnerImageSize;
        [SerializeField] private Vector2 _botHalfInnerImageSize;
        [SerializeField] private Vector2 _reducedInnerImageSize;
        [SerializeField] private Vector2 _fullInnerImageSize;

        public SketchContextWheelButtonType BtnType { get; private set; }

        public override void InitUI(GenericContextWheelAction actionData, GenericContextWheel parentContextWheel, bool basedOnSceneSapece)
        {
            // The doozyUIButton component is switched off, leaving clicks to the m_button listener
            // added below.
            doozyUIButton.enabled = false;

            ParentContextWheel = parentContextWheel;
            BasedOnSceneSapece = basedOnSceneSapece;

            // Only buttons not drawn in scene space move to the UI layer; scene-space buttons keep
            // their layer.
            if (!BasedOnSceneSapece)
            {
                gameObject.layer = LayerMask.NameToLayer("UI");
            }

            // With no action data, the label, listener and action init are all skipped, so the
            // button does nothing on click.
            if (actionData != null)
            {
                textMesh.text = SmartLocalization.LanguageManager.Instance.GetTextValue(actionData.actionName, true);

                //Disable word fix from localization
                var localisation = textMesh.GetComponent<SmartLocalization.Editor.LocalisedTextExtension>();

                // The extension is optional; when present, its Arabic fix at start is turned off
                // for this text.
                if(localisation)
                {
                    localisation._allowFixArabicAtStart = false;
                }
                
                LocalContextWheelAction = actionData;

                m_button.onClick.AddListener(OnContextWheelButtonClicked);

                // The action's init hook runs last, after LocalContextWheelAction is set and the
                // listener is attached.
                LocalContextWheelAction.OnActionInit(parentContextWheel, this);
            }
        }

        /// <summary>
        /// Specify what UI we use for base on type
        /// </summary>
        /// <param name="type"></param>
        public void SetBtnType(SketchContextWheelButtonType type)
        {
            BtnType = type;

            // First and Last nudge the inner image 1 unit down or up inside their half-rounded
            // shapes; Single and Default stay centred.
            switch (BtnType)
            {
                case SketchContextWheelButtonType.First:
                    _borderImage.sprite = _topHalfRoundedBackgroundSprite;
                    iconImage.sprite = _topHalfRoundedBackgroundSprite;

                    _iconImageRect.localPosition = new Vector3(0, -1, 0);
                    _iconImageRect.sizeDelta = _topHalfInnerImageSize;

                    break;
                case SketchContextWheelButtonType.Last:
                    _borderImage.sprite = _botHalfRoundedBackgroundSprite;
                    iconImage.sprite = _botHalfRoundedBackgroundSprite;

                    _iconImageRect.localPosition = new Vector3(0, 1, 0);
                    _iconImageRect.sizeDelta = _botHalfInnerImageSize;

                    break;
                case SketchContextWheelButtonType.Single:
                    _borderImage.sprite = _fullRoundedBackgroundSprite;
                    iconImage.sprite = _fullRoundedBackgroundSprite;

                    _iconImageRect.localPosition = Vector3.zero;
                    _iconImageRect.sizeDelta = _fullInnerImageSize;

                    break;
                case SketchContextWheelButtonType.Default:
                // Default and any unlisted value share the square sprite and the reduced inner
                // size.
                default:
                    _borderImage.sprite = _fullBackgroundSprite;
                    iconImage.sprite = _fullBackgroundSprite;

                    _iconImageRect.localPosition = Vector3.zero;
                    _iconImageRect.sizeDelta = _reducedInnerImageSize;

                    break;
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            iconImage.color = _hoverColor;
            textMesh.color = Color.black;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            // Only the icon and text are reset here, so if the pointer leaves while pressed, the
            // border keeps the click colour until pointer up.
            base.OnPointerExit(eventData);

            iconImage.color = _normalColor;
            textMesh.color = _textResetColor;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _borderImage.color = _clickColor;
            iconImage.color = _clickColor;
            textMesh.color = Color.white;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Unity sends pointer up to the object that received pointer down, so these colours
            // reset even when the pointer is released elsewhere.
            _borderImage.color = _normalColor;
            iconImage.color = _normalColor;
            textMesh.color = _textResetColor;
        }
    }
}
