/*
 * Drives a search box over a LoopGridView and reports to a controller through the local event
 * notifier. Awake finds the grid. Start subscribes the button and text listeners and sends the
 * grid as GenericData. After that, every search or clear sends the current text as
 * CustomStringData under the same PlanetCollab_UpdateControllerInfomation event. Unity runs
 * OnEnable before Start, so on first activation a null notification goes out before the one
 * carrying the grid.
 */
using Custom.PriorityEventService;
using CyneRa.PlanetCollabScene.UI;
using SuperScrollView;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_AddDesignGalleryViewUI : PlanetCollab_BaseViewUI
    {
        /// <summary>
        /// Set once in Awake from the first LoopGridView on this object or its children; it stays
        /// null if there is none.
        /// </summary>
        private LoopGridView _tempLoopGridViewReference;
        [SerializeField] private TMP_InputField _inputText;
        [SerializeField] private Button _searchButton;
        [SerializeField] private Button _clearButton;


        /// <summary>
        /// Removing first means repeated calls never stack duplicate handlers, and
        /// RemoveAllListeners drops only listeners added from code. Passing false just
        /// unsubscribes, as OnDestroy does.
        /// </summary>
        private void InitListeners(bool isAdd)
        {
            _localEventNotifier.OnEventNotified -= OnUIViewEventNotified;
            _searchButton.onClick.RemoveAllListeners();
            _clearButton.onClick.RemoveAllListeners();
            _inputText.onValueChanged.RemoveAllListeners();

            if (isAdd)
            {
                _localEventNotifier.OnEventNotified += OnUIViewEventNotified;
                _searchButton.onClick.AddListener(SearchButtonListener);
                _clearButton.onClick.AddListener(ClearButtonListener);
                _inputText.onValueChanged.AddListener(InputTextListener);
            }
        }

        private void Awake()
        {
            _tempLoopGridViewReference =
                GetComponentInChildren<LoopGridView>();
        }
        
        private void Start()
        {
            InitListeners(true);
            _localEventNotifier.NotifyEvent(NotifyEventName.PlanetCollab_UpdateControllerInfomation,
                new CustomEventData()
                {
                    GenericData = _tempLoopGridViewReference
                });
        }

        private void OnEnable()
        {
            // The search is reset each time the view opens. The clear button is hidden directly
            // because on first enable the value-changed listener has not been added yet.
            _inputText.text = string.Empty;
            _clearButton.gameObject.SetActive(false);
            _localEventNotifier.NotifyEvent(NotifyEventName.PlanetCollab_UpdateControllerInfomation,
                null);
        }

        private void OnDestroy()
        {
            InitListeners(false);
        }

        #region Event Notified

        private void OnUIViewEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            // Only PlanetCollab_UpdateUIView is acted on, and its payload is cast to
            // CustomEventData.
            if (eventName == NotifyEventName.PlanetCollab_UpdateUIView)
            {
                UpdateUIView((CustomEventData)eventData);
            }
        }

        #endregion
        private void UpdateUIView(CustomEventData eventData)
        {
        }

        /// <summary>
        /// Sends the text as typed, including an empty string.
        /// </summary>
        public void SearchButtonListener()
        {
            _localEventNotifier.NotifyEvent(NotifyEventName.PlanetCollab_UpdateControllerInfomation, new CustomEventData
            {
                CustomStringData = _inputText.text,
            });
        }

        private void ClearButtonListener()
        {
            // When the text actually changes, the input field's value-changed event also runs
            // InputTextListener, which hides the clear button.
            _inputText.text = string.Empty;
            _localEventNotifier.NotifyEvent(NotifyEventName.PlanetCollab_UpdateControllerInfomation, new CustomEventData
            {
                CustomStringData = _inputText.text,
            });
        }

        /// <summary>
        /// The clear button is visible exactly when the box holds text: "a" shows it and "" hides
        /// it.
        /// </summary>
        private void InputTextListener(string textInput)
        {
            if (textInput == string.Empty)
            {
                _clearButton.gameObject.SetActive(false);
            }
            else
            {
                _clearButton.gameObject.SetActive(true);
            }
        }
    }
}
