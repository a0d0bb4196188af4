/*
 * Lets the user pick one of their classes for a challenge and then enter that class's planet.
 * Start first rebuilds the class list from user settings and the social manager, then fills the
 * dropdown from that list, then caches the global blackboard; the dropdown step must come after
 * the list is built. SetData supplies the challenge whose curriculum level is used later. On
 * confirm, the selected class and the challenge form a planet code, which is written to the
 * blackboard before a submodule-loading event is fired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using CyneRa.Legacy;
using CyneRa.Utilities;
using TMPro;
using CyneRa.Common;
using NodeCanvas.Framework;
using SmartLocalization;

namespace CyneRa.UI
{
    public class ChallengeCourseAuthClassConfirmPopup : UIPopupExtension
    {
        #region Structures
        
        /// <summary>
        /// One dropdown entry: the class source, its id and the label shown to the user.
        /// </summary>
        [Serializable]
        private class AuthClassInfo
        {
            public string type;
            public string id;
            public string titleName;
            /// <summary>
            /// Builds a fresh option each time it is read, using titleName as the dropdown text.
            /// </summary>
            public TMP_Dropdown.OptionData GetOptionData => new TMP_Dropdown.OptionData
            {
                text = titleName
            };
        }
        #endregion
        
        #region Variables

        [Header("Auth Class Popup Components")]
        [SerializeField] private TMP_Dropdown _authClassDropDown;
        [SerializeField] private Button _yesButton;
        [SerializeField] private Button _noButton;
        
        /// <summary>
        /// Rebuilt on every Start. Its index matches the dropdown option index, which is how a
        /// selection is mapped back to a class.
        /// </summary>
        private List<AuthClassInfo> _activeAuthClasses = new List<AuthClassInfo>();
        private Challenge _targetChallenge;
        private GlobalBlackboard _globalBlackBoard;
        private AuthClassInfo _selectedAuthClass;
        #endregion

        #region Main Methods

        public override void Start()
        {
            base.Start();
            InitDefaultContents();
            InitializeUI();
            InitializeComponents();
            
            // Blocks input to the UI behind the popup while it is shown; OnDestroy turns the
            // blocker off again.
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(true);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(false);
        }

        public override void SetData(object dataObj)
        {
            base.SetData(dataObj);
            // Any object that is not a Challenge leaves the target null, and confirm reads its
            // curriculum level.
            _targetChallenge = dataObj as Challenge;
        }
        #endregion

        #region Utility Methods

        private void InitializeUI()
        {
            // Runtime listeners are removed before new ones are added, so a repeated call does not
            // register handlers twice.
            _authClassDropDown.onValueChanged.RemoveAllListeners();
            
            _authClassDropDown.ClearOptions();
            _authClassDropDown.onValueChanged.AddListener(OnAuthClassDropDownValueChanged);
            var optionDataList = _activeAuthClasses.Select(x => x.GetOptionData).ToList();
            _authClassDropDown.AddOptions(optionDataList);
            // ClearOptions has already reset the value to 0, so this assignment raises no change
            // event. The explicit call below is what sets the initial selection.
            _authClassDropDown.value = 0;
            OnAuthClassDropDownValueChanged(0);
            
            _yesButton.onClick.RemoveAllListeners();
            _noButton.onClick.RemoveAllListeners();

            _yesButton.onClick.AddListener(OnConfirmBtnClicked);
            _noButton.onClick.AddListener(OnCancelBtnClicked);
        }

        private void InitializeComponents()
        {
            // The blackboard is looked up by name only once per popup.
            if (_globalBlackBoard != null)
            {
                return;
            }
            
            _globalBlackBoard = GlobalBlackboard.Find("CyneRaBlackBoard");
        }

        private void InitDefaultContents()
        {
            // Cleared first so that a second Start does not duplicate entries.
            _activeAuthClasses.Clear();

            //add ME code assigned class
            if (UserSettings.Instance.IsAssignedToAnyClass)
            {
                string classTitle = UserSettings.Instance.GetClassNameFromClassCode(UserSettings.Instance.ClassCode);
                // The ME class is added first, so it becomes the default selection when present.
                // With class code 1234 and no known name, its label is "ME - 1234".
                _activeAuthClasses.Add(new AuthClassInfo
                                       {
                                           type = "ME",
                                           id = UserSettings.Instance.ClassCode.ToString(),
                                           titleName = string.IsNullOrEmpty(classTitle) ? $"ME - {UserSettings.Instance.ClassCode}" : classTitle
                                       });
            }

            //add oauth classes
            foreach (var oAuthClass in SocialManager.Instance.oAuthClasses)
            {
                AuthClassInfo authClass = new AuthClassInfo();

                //auth class type
                switch (oAuthClass.oAuthType)
                {
                    case OAuthClass.OAuthType.Google:
                        authClass.type = "Google";
                        break;
                    case OAuthClass.OAuthType.Clever:
                        authClass.type = "Clever";
                        break;
                    case OAuthClass.OAuthType.UAEMOE:
                        authClass.type = "UAEMOE";
                        break;
                }
                
                // The id is stored as a string because it is joined into the text planet code.
                authClass.id = oAuthClass.id.ToString();
                authClass.titleName = oAuthClass.title;
                _activeAuthClasses.Add(authClass);
            }
        }
        
        private void OnConfirmBtnClicked()
        {
            // A logged-out or offline user gets only the error popup; in both branches the popup
            // then hides itself.
            if (!SocialManager.IsLoggedIn || !SocialManager.Instance.m_bIsConnectedToInternet)
            {
                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionRequiredTitle"), LanguageManager.Instance.GetTextValue("ConnectionErrorTryAgain"),
                                                 LanguageManager.Instance.GetTextValue("ButtonOk"), null, string.Empty, PopupType.message, string.Empty, string.Empty, false);
            }
            else
            {
                //set target planet code
                string targetPlanetCode = $"{_targetChallenge.curriculumLevel}_{_selectedAuthClass.type}_{_selectedAuthClass.id}";
                // With curriculum level 3, type "Google" and id 42, the code written here is
                // "3_Google_42".
                _globalBlackBoard.AddVariable("ME_TargetPlanetCode", targetPlanetCode);
                var submoduleConfig = new SubModuleConfigs("PlanetCollabModuleLoader", "ME_PlanetEnterFrom_ChallengeCourseCard");
                ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new Custom.PriorityEventService.CustomEventData(submoduleConfig));
            }
            
            Hide(false);
        }

        private void OnCancelBtnClicked()
        {
            Hide(false);
        }

        private void OnAuthClassDropDownValueChanged(int value)
        {
            // The value is the dropdown index, used directly as an index into _activeAuthClasses.
            _selectedAuthClass = _activeAuthClasses[value];
        }
        #endregion
    }
}
