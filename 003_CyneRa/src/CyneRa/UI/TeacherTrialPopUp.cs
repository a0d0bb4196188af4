/*
 * Confirms the start of a teacher trial and, on Yes, opens the information popup by name. Awake
 * turns the invisible blocker on, and OnDestroy turns it off unless Yes was clicked. After a click
 * the blocker therefore stays on for the popup that follows.
 */
using Custom.Tool;
using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.UI
{
    public class TeacherTrialPopUp : MonoBehaviour
    {
        [SerializeField] private Button _yesButton;

        private bool _isClick;

        #region MonoBehaviorMethods

        private void Awake()
        {
            // Without a button nothing is wired and the blocker is never touched, which matches
            // the early return in OnDestroy.
            if(_yesButton == null)
            {
                return;
            }
            _yesButton.onClick.AddListener(OnClickCreateTeacherAndSchoolInformation);
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(true);
            _isClick = false;
        }

        private void OnDestroy()
        {
            if(_yesButton == null)
            {
                return;
            }

            _yesButton.onClick.RemoveListener(OnClickCreateTeacherAndSchoolInformation);
            if (!_isClick)
            {
                ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(false);
            }

        }
        #endregion

        #region UtilityMethods
        private void OnClickCreateTeacherAndSchoolInformation()
        {
           // Disabling the button stops a second click from opening another popup.
           _yesButton.enabled = false;  
           _isClick = true;
            PopupGenerator.ShowViewPopup("TeacherAndSchoolInformationPopup", null);
        }
        #endregion
    }
}
