/*
 * Steps a text label through a list of entries with left and right buttons, treating each entry as
 * a localization key. Every change goes through ValidateNavigation. It corrects the index, updates
 * the label's LocalizedTextExtension if one is present, and reports the selected entry through
 * _displayChangeCallback.
 */
namespace CyneRa.PlanetCollabScene.UI
{
    using CyneRa.Common;
    using System;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class PlanetCollab_SettingSelector : MonoBehaviour
    {
        [SerializeField] Button _leftNavButton;
        [SerializeField] Button _rightNavButton;
        [SerializeField] TextMeshProUGUI _displayText;
        [SerializeField] List<string> _displayList;
        [SerializeField] bool _loopable = true;

        int index;

        public Action<string> _displayChangeCallback;

        private void Awake()
        {
            // Clearing runtime listeners first means each click moves the index by exactly one
            // step.
            _leftNavButton.onClick.RemoveAllListeners();
            _rightNavButton.onClick.RemoveAllListeners();

            _leftNavButton.onClick.AddListener(NavigateLeft);
            _rightNavButton.onClick.AddListener(NavigateRight);
        }

        private void NavigateLeft()
        {
            index--;
            ValidateNavigation();
        }
        private void NavigateRight()
        {
            index++;
            ValidateNavigation();
        }
        /// <summary>
        /// Corrects an out-of-range index with a single wrap, not with modulo. With looping, any
        /// negative index becomes the last entry and any index at or past the end becomes 0.
        /// Without looping, the index is clamped and the method returns without touching the label
        /// or the callback. For example, with 3 entries and looping, -1 becomes 2 and 3 becomes 0.
        /// </summary>
        private void ValidateNavigation()
        {
            if (index < 0)
            {
                if (!_loopable)
                {
                    index = 0;
                    return;
                }
                else
                {
                    index = _displayList.Count - 1;
                }
            }
            if (index >= _displayList.Count)
            {
                if (!_loopable)
                {
                    index = _displayList.Count - 1;
                    return;
                }
                else
                {
                    index = 0;
                }

            }

            var LangComponent = _displayText.GetComponent<LocalizedTextExtension>();
            if (LangComponent)
            {
                LangComponent.LocalisedKey = _displayList[index];
                LangComponent.GetCacheData();
                LangComponent.LocaliseAndFormatToCurrentLanguage();
            }

            _displayChangeCallback?.Invoke(_displayList[index]);
        }

        public void InitSelector(int i)
        {
            // With looping, an out-of-range value is left to ValidateNavigation, so 5 on a 3-entry
            // list selects entry 0. Without looping, clamping first means the label and callback
            // are updated.
            index = _loopable ? i : Mathf.Clamp(i, 0, _displayList.Count - 1);
            ValidateNavigation();
        }


    }
}
