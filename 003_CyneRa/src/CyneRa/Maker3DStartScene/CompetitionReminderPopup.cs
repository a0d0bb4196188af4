/*
 * Countdown popup. SetData raises the invisible UI blocker, keeps an optional close callback and
 * wires both buttons to Close. The Days/Hours/Mins labels are then rewritten every frame from the
 * current competition's end time. Close drops the blocker, hides the popup and runs the callback.
 */
using CyneRa.Legacy;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Maker3DStartScene
{
    /// <summary>
    /// Competition reminder popup with a countdown to the competition end, shown as
    /// Days / Hours / Mins labels, and the close X + green tick.
    /// </summary>
    public class CompetitionReminderPopup : UIPopupExtension
    {
        [Header("Text")]
        [Tooltip("Optional — the title/body copy normally lives statically in the prefab.")]
        [SerializeField] private TextMeshProUGUI _titleText;
        [SerializeField] private TextMeshProUGUI _bodyText;

        [Header("Countdown")]
        [Tooltip("The 'Competition ends in' Days / Hours / Mins labels, driven from the competition end time.")]
        [SerializeField] private TextMeshProUGUI _daysText;
        [SerializeField] private TextMeshProUGUI _hoursText;
        [SerializeField] private TextMeshProUGUI _minsText;

        [Header("Buttons")]
        [Tooltip("Dismisses the popup.")]
        [SerializeField] private Button _closeButton;
        [Tooltip("The green tick; dismisses the popup.")]
        [SerializeField] private Button _tickButton;

        private Action _onClosed;

        public override void SetData(object dataObj)
        {
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(true);
            // Data that is not an Action leaves no callback.
            _onClosed = dataObj as Action;
            if (_closeButton != null) _closeButton.onClick.AddListener(Close);
            if (_tickButton != null) _tickButton.onClick.AddListener(Close);
            // Filling the labels now keeps them from showing prefab text until the first Update.
            RefreshCountdown();
        }

        private void Update()
        {
            RefreshCountdown();
        }

        private void RefreshCountdown()
        {
            var details = Competition.Instance != null ? Competition.Instance.currentCompetitionDetails : null;
            if (details == null) return;
            // Subtracting UtcNow means end_time must be in UTC. For example, 2 days 5 h 7 min left
            // shows 02 / 05 / 07. Past the end, the value is clamped to zero and shows 00 / 00 /
            // 00. D2 sets a minimum width, so 120 days shows 120.
            TimeSpan remaining = details.end_time - DateTime.UtcNow;
            if (remaining < TimeSpan.Zero) remaining = TimeSpan.Zero;
            if (_daysText != null) _daysText.text = remaining.Days.ToString("D2");
            if (_hoursText != null) _hoursText.text = remaining.Hours.ToString("D2");
            if (_minsText != null) _minsText.text = remaining.Minutes.ToString("D2");
        }

        private void Close()
        {
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(false);
            Hide(false);
            // The callback is cleared before it runs, so it fires once even if Close is reached
            // again.
            Action onClosed = _onClosed;
            _onClosed = null;
            onClosed?.Invoke();
        }
    }
}
