/*
 * Paged help popup. SetData raises the invisible UI blocker, stores a PlayerPrefs flag showing the
 * popup was seen, wires the buttons and opens page 0. ShowPage is the only place the view changes:
 * it clamps the index, activates that page's content, copies its title and body, recolors the dots
 * and swaps the arrows for the tick on the last page.
 */
using CyneRa.Legacy;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Maker3DStartScene
{
    /// <summary>
    /// Keys to Success popup: paged content with title and body text, arrow buttons,
    /// page dots, a close X, and a green tick on the final page.
    ///
    /// Opened with:
    ///   Custom.Tool.PopupGenerator.ShowViewPopup("KeysToSuccessPopup");
    /// It turns on the invisible UI blocker itself.
    /// </summary>
    public class KeysToSuccessPopup : UIPopupExtension
    {
        [Header("Text")]
        [SerializeField] private TextMeshProUGUI _titleText;
        [SerializeField] private TextMeshProUGUI _bodyText;

        [Header("Buttons")]
        [Tooltip("Dismisses the popup from any page.")]
        [SerializeField] private Button _closeButton;
        [SerializeField] private Button _leftArrowButton;
        [SerializeField] private Button _rightArrowButton;
        [Tooltip("Shown on the final page in place of the arrows; closes the popup.")]
        [SerializeField] private Button _tickButton;

        [Header("Page Dots")]
        [SerializeField] private List<Image> _pageDots;
        [SerializeField] private Color _activeDotColor = new Color(0.09f, 0.70f, 0.65f, 1f);
        [SerializeField] private Color _inactiveDotColor = new Color(0.85f, 0.85f, 0.85f, 1f);

        [Header("Pages")]
        [SerializeField] private List<KeyPage> _pages;

        private int _currentPage;

        public override void SetData(object dataObj)
        {
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(true);
            // Mark the popup as having been seen.
            PlayerPrefs.SetInt("SeenKeysToSuccess", 1);
            // Save writes the flag to disk now instead of waiting for a normal quit.
            PlayerPrefs.Save();
            if (_closeButton != null) _closeButton.onClick.AddListener(Close);
            if (_tickButton != null) _tickButton.onClick.AddListener(Close);
            // The arrows move relative to _currentPage, and ShowPage clamps the result, so -1 from
            // page 0 stays on page 0.
            if (_leftArrowButton != null) _leftArrowButton.onClick.AddListener(() => ShowPage(_currentPage - 1));
            if (_rightArrowButton != null) _rightArrowButton.onClick.AddListener(() => ShowPage(_currentPage + 1));
            ShowPage(0);
        }

        private void ShowPage(int index)
        {
            // With no pages, nothing is shown or changed.
            if (_pages == null || _pages.Count == 0) return;
            _currentPage = Mathf.Clamp(index, 0, _pages.Count - 1);

            // Swap which page's content is visible.
            for (int i = 0; i < _pages.Count; i++)
            {
                if (_pages[i].Content != null) _pages[i].Content.SetActive(i == _currentPage);
            }

            KeyPage page = _pages[_currentPage];
            if (_titleText != null) _titleText.text = page.Title;
            if (_bodyText != null) _bodyText.text = page.Body;

            // Dots are matched to pages by index; dots past the page count keep the inactive
            // color, and missing dots are skipped.
            for (int i = 0; i < _pageDots.Count; i++)
            {
                if (_pageDots[i] != null) _pageDots[i].color = (i == _currentPage) ? _activeDotColor : _inactiveDotColor;
            }

            // On the last page both arrows are hidden and the tick shows; on page 0 the left arrow
            // is also non-interactable. With only one page, page 0 is the last page, so only the
            // tick appears.
            bool isLastPage = _currentPage == _pages.Count - 1;
            if (_leftArrowButton != null)
            {
                _leftArrowButton.gameObject.SetActive(!isLastPage);
                _leftArrowButton.interactable = _currentPage > 0;
            }
            if (_rightArrowButton != null) _rightArrowButton.gameObject.SetActive(!isLastPage);
            if (_tickButton != null) _tickButton.gameObject.SetActive(isLastPage);
        }

        private void Close()
        {
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(false);
            Hide(false);
        }

        /// <summary>
        /// Inspector-set data for one page: text for the shared title and body labels, plus an
        /// optional content root.
        /// </summary>
        [Serializable]
        private class KeyPage
        {
            public string Title;
            [Tooltip("Root of this page's content; only the current page's content is active.")]
            public GameObject Content;
            [TextArea] public string Body;
        }
    }
}
