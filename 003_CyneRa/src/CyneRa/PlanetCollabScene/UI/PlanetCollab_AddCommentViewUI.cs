/*
 * Input panel for adding a comment. The confirm button is usable only while the trimmed text is
 * longer than one character. Pressing it sends the text to the controller through the local
 * notifier and clears the field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Custom.PriorityEventService;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_AddCommentViewUI : PlanetCollab_BaseViewUI
    {
        #region Inspector
        [SerializeField] private Button _confirmButton;
        [SerializeField] private TMP_InputField _commentText;
        #endregion

        private void Start()
        {
            InitButtonListeners(true);
        }

        private void OnEnable()
        {
            // Runs each time the panel is shown, so confirm starts disabled until enough text has
            // been typed.
            _confirmButton.enabled = false;
        }

        private void OnDestroy()
        {
            InitButtonListeners(false);
        }

        private void InitButtonListeners(bool isAdd)
        {
            // Clearing all runtime listeners before adding them means repeated calls never stack
            // duplicate handlers.
            _confirmButton.onClick.RemoveAllListeners();
            _commentText.onValueChanged.RemoveAllListeners();

            if (isAdd)
            {
                _confirmButton.onClick.AddListener(OnConfirmButtonListener);
                _commentText.onValueChanged.AddListener(UpdateTextBox);
            }
        }

        private void OnConfirmButtonListener()
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_UpdateControllerInfomation", new CustomEventData() { GenericData = _commentText.text }) ;
            // Clearing the field raises onValueChanged with an empty string, which disables the
            // button again.
            _commentText.text = string.Empty;
        }

        private void UpdateTextBox(string text)
        {
            // For example, "a" or " a " trims to one character and keeps the button disabled,
            // while "ab" enables it.
            if(text.Trim().Length > 1)
                _confirmButton.enabled = true;
            else
                _confirmButton.enabled = false;
        }
    }
}
