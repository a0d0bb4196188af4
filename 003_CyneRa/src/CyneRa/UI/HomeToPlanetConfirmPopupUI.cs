/*
 * Asks the user for a planet code and, on confirm, sends them to that planet. Each edit of the
 * input field stores a filtered copy of the text. Confirm checks login and connection, writes that
 * copy to the global blackboard and fires the event that loads the planet submodule. The invisible
 * input blocker stays on from Start until the popup is destroyed.
 */
using System;
using System.Text.RegularExpressions;
using CyneRa.Common;
using CyneRa.Legacy;
using CyneRa.Utilities;
using NodeCanvas.Framework;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.UI
{
    public class HomeToPlanetConfirmPopupUI : UIPopupExtension
    {
        [Header("Components")] [SerializeField] private TMP_InputField _planetCodeInputField;
        [SerializeField] private Button _yesButton;
        [SerializeField] private Button _noButton;

        private string _targetPlanetCode;
        
        public override void Start()
        {
            base.Start();
            InitializeUI();
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(true);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(false);
        }

        private void InitializeUI()
        {
            // Runtime listeners are cleared before new ones are added, so repeated setup does not
            // double the handlers.
            _planetCodeInputField.onValueChanged.RemoveAllListeners();
            _planetCodeInputField.onValueChanged.AddListener(OnPlanetCodeInputValueChanged);
            _yesButton.onClick.RemoveAllListeners();
            _noButton.onClick.RemoveAllListeners();

            _yesButton.onClick.AddListener(OnConfirmBtnClicked);
            _noButton.onClick.AddListener(OnCancelBtnClicked);
        }

        private void OnPlanetCodeInputValueChanged(string toValue)
        { 
            // Removes every character other than letters, digits, underscore and period, so "ab-12
            // c" becomes "ab12c". The field itself still shows the raw text.
            string sanitized = Regex.Replace(toValue, "[^a-zA-Z0-9_.]+", string.Empty, RegexOptions.Compiled);

            // Stays null until the user edits the field, and that value is what confirm writes.
            _targetPlanetCode = sanitized;
        }
        
        private void OnConfirmBtnClicked()
        {
            // A logged-out or offline user gets only the error popup; the popup then hides either
            // way.
            if(!SocialManager.IsLoggedIn || !SocialManager.Instance.m_bIsConnectedToInternet)
            {
                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionRequiredTitle"), LanguageManager.Instance.GetTextValue("ConnectionErrorTryAgain"),
                                                 LanguageManager.Instance.GetTextValue("ButtonOk"), null, string.Empty, PopupType.message, string.Empty, string.Empty, false);
            }
            else
            {
                //set home to planet popup target planet code
                GlobalBlackboard globalBlackBoard = GlobalBlackboard.Find("CyneRaBlackBoard");
                if(globalBlackBoard == null)
                {
                    Debug.LogError("[HomeToPlanetConfirmPopupUI]: global blackboard not found...");
                    // Returning here skips Hide, so the popup stays open and the blocker stays on.
                    return;
                }
                
                globalBlackBoard.AddVariable("ME_TargetPlanetCode", _targetPlanetCode);
                // No entry source is passed here, unlike in the challenge-course confirm popup.
                var submoduleConfig = new SubModuleConfigs("PlanetCollabModuleLoader", null);
                ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new Custom.PriorityEventService.CustomEventData(submoduleConfig));
            }
            
            Hide(false);
        }

        private void OnCancelBtnClicked()
        {
            Hide(false);
        }
    }
}
