/*
 * Base for the 2D sketch tool panels, which show property, button and message sub-panels. OnEnable
 * subscribes to the drawing state's user action event, unsubscribing first so re-enabling does not
 * double it, and then runs the InitComponents hook. OnDisable unsubscribes. SetTitle and
 * ShowMessage only store text and raise a flag, and LateUpdate writes that text to the labels. As
 * a result, the last values set during a frame are the ones shown.
 */
using Sketch.Core;
using Sketch.Core.FSM;
using SmartLocalization.Editor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{

    public class SketchView_2DPanelsUIBase : MonoBehaviour
    {
        [Header("UI Components - SubPanels")]
        [SerializeField] private GameObject _propertyPanel;
        [SerializeField] private GameObject _buttonPanel;
        [SerializeField] private GameObject _messagePanel;
        [SerializeField]
        public Button _button;
        [SerializeField] private TMP_Text _messageTitle;
        [SerializeField] private TMP_Text _message;
        [SerializeField]
        public Button _deselectAllButton;

        private bool _setLabels;
        private string _currentTitle = "";
        private string _currentMessage = "";

        protected virtual void OnEnable()
        {
            SketchDrawingState_2DBaseState.OnUserActionChanged -= OnUserActionChanged;
            SketchDrawingState_2DBaseState.OnUserActionChanged += OnUserActionChanged;

            InitComponents();
        }

        protected virtual void OnDisable()
        {
            SketchDrawingState_2DBaseState.OnUserActionChanged -= OnUserActionChanged;
        }

        protected virtual void InitComponents()
        {

        }

        /// <summary>
        /// Hook called on each user action change while the panel is enabled. The base ignores it.
        /// </summary>
        public virtual void OnUserActionChanged(SketchUserActionType toState)
        {
        }

        /// <summary>
        /// The title is not written here but in the next LateUpdate.
        /// </summary>
        public virtual void SetTitle(string message)
        {
            _currentTitle = message;
            _messageTitle.GetComponent<LocalisedTextExtension>()._allowFixArabicAtStart = false;
            _setLabels = true;
        }

        /// <summary>
        /// The panel's visibility changes at once, while its text waits for LateUpdate.
        /// </summary>
        public virtual void ShowMessage(bool isOn, string message)
        {
            _currentMessage = message;
            _message.GetComponent<LocalisedTextExtension>()._allowFixArabicAtStart = false;
            _setLabels = true;
            _messagePanel.gameObject.SetActive(isOn);
        }

        /// <summary>
        /// An empty stored string leaves that label's current text in place. Both strings are reset
        /// afterwards, so stored text is applied once. When the language is Arabic, the message
        /// goes through DoArabicFormatting instead of a direct assignment.
        /// </summary>
        public virtual void LateUpdate()
        {
            if (_setLabels)
            {
                if (_currentTitle != "") _messageTitle.text = _currentTitle;
                if (_currentMessage != "")
                {
                    if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
                    {
                        _message.GetComponent<LocalisedTextExtension>().DoArabicFormatting(_currentMessage);
                    }
                    else
                    {
                        _message.text = _currentMessage;
                    }
                }

                _currentTitle = _currentMessage = "";
                _setLabels = false;
            }
        }

        public virtual void ShowProperties(bool isOn)
        {
            _propertyPanel.SetActive(isOn);
        }

        public virtual void ShowButton(bool isOn)
        {
            _buttonPanel.gameObject.SetActive(isOn);
        }
    }
}
