/*
 * Collects a teacher name, school name and school email to request a trial, and posts them to a
 * web endpoint. Awake shows the input blocker, wires the button and field listeners and prefills
 * the email from the logged-in account; OnDestroy undoes all of it. Sending validates the fields,
 * greys out and disables the button, then runs one POST coroutine. On a connection error the
 * coroutine re-enables the button with a failure message; otherwise it shows success and hides the
 * popup after one second. Editing a field clears its error marker, and Tab cycles focus through
 * the three fields.
 */
using System;
using System.Collections;
using System.Net.Mail;
using CyneRa.Legacy;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace CyneRa.UI
{
    public class TeacherAndSchoolInformationPopUp : UIPopupExtension
    {
        #region Variables
        
        [Header("Components")][SerializeField] private TMP_InputField _teacherName;
        [SerializeField] private TMP_InputField _schoolName;
        [SerializeField] private TMP_InputField _schoolEmail;
        [SerializeField] private Button _sendMessageButton;
        [SerializeField] private TMP_Text _wrongInformationText;
        
        /// <summary>
        /// Holds the running POST so that a new send can stop it first.
        /// </summary>
        private Coroutine _sendSchoolAndTeacherInformationCoroutine;
        private Coroutine _sendSchoolAndTeacherInformationAutoDestroyCoroutine;
        private const string _url = "https://dash.trial-service.example/unlock_codes/start_trial";
        private const string _textAfterSubmitInformation = "Created trial successfully!";
        private const string _textDuringSubmit = "Submitting...";
        private const string _textAfterSubmitInformationFail = "Fail to create trial, please try again";
        #endregion
        
        #region Utility Methods

        private void Update()
        {
            if(!Input.GetKeyDown(KeyCode.Tab))
            {
                return;
            }

            // EventSystem.current can be null when no event system exists, and that case is
            // treated as nothing selected.
            GameObject currSelected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;

            Selectable newIFSelected;
            // Tab order is teacher, school, email, then back to teacher. If nothing or some other
            // object is selected, focus goes to the teacher field.
            if(currSelected == _teacherName.gameObject)
            {
                newIFSelected = _schoolName;
            }
            else if(currSelected == _schoolName.gameObject)
            {
                newIFSelected = _schoolEmail;
            }
            else
            {
                newIFSelected = _teacherName;
            }

            newIFSelected.Select();
        }

        public override void Awake()
        {
            base.Awake();
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(true);
            _sendMessageButton.onClick.AddListener(OnClickSendMessage);
            _teacherName.onValueChanged.AddListener(OnTeacherChanged);
            _schoolName.onValueChanged.AddListener(OnSchoolChanged);
            _schoolEmail.onValueChanged.AddListener(OnEmailChanged);
            
            // Prefill email from the logged-in account
            string initialEmail = SocialManager.Instance.m_sEmail;
            if(initialEmail != null && !string.IsNullOrWhiteSpace(initialEmail))
            {
                // The prefilled value is trimmed, and SetTextWithoutNotify keeps OnEmailChanged
                // from running during setup.
                _schoolEmail.SetTextWithoutNotify(initialEmail.Trim());
            }
            else
            {
                // Assigning through text does notify, so ClearError runs and hides the message and
                // the email error marker.
                _schoolEmail.text = string.Empty;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(false);
            _sendMessageButton.onClick.RemoveListener(OnClickSendMessage);
            _teacherName.onValueChanged.RemoveListener(OnTeacherChanged);
            _schoolName.onValueChanged.RemoveListener(OnSchoolChanged);
            _schoolEmail.onValueChanged.RemoveListener(OnEmailChanged);
        }

        private void OnClickSendMessage()
        {
            // These values are trimmed for sending, while ValidateInput checks the untrimmed field
            // text.
            string schoolEmailAddress = _schoolEmail.text.Trim();
            string teacherName = _teacherName.text.Trim();
            string schoolName = _schoolName.text.Trim();

            if(!ValidateInput())
            {
                return;
            }
            
            _wrongInformationText.gameObject.SetActive(false);
            // Disabling the Button component blocks further clicks until a connection error
            // re-enables it.
            _sendMessageButton.enabled = false;
            
            // The button turns grey while the request is in flight.
            ChangeButtonState(_textDuringSubmit, new Color32(165, 169, 171, 255));
            SendSchoolAndTeacherDetails(teacherName, schoolEmailAddress, schoolName);
        }
        
        private void SendSchoolAndTeacherDetails(string teacherName, string schoolEmailAddress, string schoolName)
        {
            if(_sendSchoolAndTeacherInformationCoroutine != null)
            {
                StopCoroutine(_sendSchoolAndTeacherInformationCoroutine);
            }
            _sendSchoolAndTeacherInformationCoroutine = StartCoroutine(SchoolAndTeacherInformationPostRequest(teacherName, schoolEmailAddress, schoolName));
        }
        
        private IEnumerator SchoolAndTeacherInformationPostRequest(string teacherName, string schoolEmailAddress, string schoolName)
        {
            // HTML Form to POST to the specified url
            WWWForm form = new WWWForm();
            // The user id and username are sent only for a logged-in account; the three field
            // values are always sent.
            if(SocialManager.Instance.m_bIsLoggedIn)
            {
                form.AddField("user_id", SocialManager.Instance.m_nUserID);
                form.AddField("username", SocialManager.Instance.m_sUsername);
            }
            form.AddField("teacherName", teacherName);
            form.AddField("schoolName", schoolName);
            form.AddField("schoolEmailAddress", schoolEmailAddress);
            
            // The using block disposes the request after the response has been handled.
            using(UnityWebRequest uwr = UnityWebRequest.Post(_url, form))
            {
                // Send the request and wait for a response
                yield return uwr.SendWebRequest();
                // IN-CASE OF NET-WORK ERROR
                if(uwr.result == UnityWebRequest.Result.ConnectionError)
                {
                    // Only a connection error takes this branch, which shows red text and enables
                    // the button again. Every other result shows the teal success text and hides
                    // the popup after one second.
                    Debug.Log("Error While Sending: " + uwr.error);
                    ChangeButtonState(_textAfterSubmitInformationFail, new Color32(242, 123, 125, 255));
                    _sendMessageButton.enabled = true;
                }
                //IN-CASE OF SUCCESS
                else
                {
                    //$Logger: inform sever message and send button status
                    Debug.Log("Received: " + uwr.downloadHandler.text + " Http status Code: " + uwr.responseCode);
                    //CHANGE BUTTON STATE TO SEND
                    ChangeButtonState(_textAfterSubmitInformation, new Color32(0, 173, 168, 255));
                    //AUTO DESTROY POPUP AFTER PROCESS SUCCESS
                    AutoDestroy(1);
                }
            }
        }
        
        /// <summary>
        /// Checks the fields in screen order and stops at the first failure, so only one field is
        /// marked and one message is shown at a time.
        /// </summary>
        private bool ValidateInput()
        {
            if (string.IsNullOrWhiteSpace(_teacherName.text))
            {
                ShowFieldError(_teacherName, "Please enter teacher name");
                return false;
            }

            if (string.IsNullOrWhiteSpace(_schoolName.text))
            {
                ShowFieldError(_schoolName, "Please enter school name");
                return false;
            }

            if (!IsValidEmail(_schoolEmail.text))
            {
                ShowFieldError(_schoolEmail, "Please enter a valid email address");
                return false;
            }

            return true;
        }

        private void ChangeButtonState(string text, Color color)
        {
            // GetComponentInChildren searches the button's own object first, so this recolours the
            // first Image found there or below it.
            _sendMessageButton.GetComponentInChildren<Image>().color = color;
            var buttonText = _sendMessageButton.GetComponentInChildren<TMP_Text>();
            buttonText.text = text;
            // The label is set to size 16 for every state message.
            buttonText.fontSize = 16;
        }
        
        private void DisplayWrongTypeInputText(bool isInputTextEmpty, TMP_InputField inputFieldObject)
        {
            if(!isInputTextEmpty)
            {
                return;
            }

            foreach(Transform childFields in inputFieldObject.GetComponent<Transform>())
            {
                TMP_Text childText = childFields.GetComponent<TMP_Text>();
                if(childText != null)
                {
                    _wrongInformationText.text = "Please enter correct " + childText.text.ToLower() + "!";
                }
            }

            _wrongInformationText.gameObject.SetActive(isInputTextEmpty);
        }

        private void AutoDestroy(float countDown)
        {
            if(_sendSchoolAndTeacherInformationAutoDestroyCoroutine != null)
            {
                StopCoroutine(_sendSchoolAndTeacherInformationAutoDestroyCoroutine);
            }
            StartCoroutine(WaitCountDown(countDown));
        }
        
        private IEnumerator WaitCountDown(float countDown)
        {
            // WaitForSeconds counts scaled time, so the one-second delay follows Time.timeScale.
            yield return new WaitForSeconds(countDown);
            Hide(false);
        }

        private void ClearError(TMP_InputField inputField)
        {
            // Passing true includes inactive objects, so a hidden marker is still found. Only the
            // first Image whose name contains "Error" is turned off.
            foreach(var inputError in inputField.GetComponentsInChildren<Image>(true))
            {
                if(inputError.name.Contains("Error"))
                {
                    inputError.gameObject.SetActive(false);
                    break;
                }
            }
            _wrongInformationText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Any edit to a field clears that field's marker and the shared message.
        /// </summary>
        private void OnTeacherChanged(string _) => ClearError(_teacherName);
        private void OnSchoolChanged(string _) => ClearError(_schoolName);
        private void OnEmailChanged(string _) => ClearError(_schoolEmail);

        private bool IsValidEmail(string email)
        {
            // Null, empty or whitespace-only input is rejected before trimming.
            if (string.IsNullOrWhiteSpace(email)) return false;
            email = email.Trim();
            // No internal whitespace, basic pattern, then MailAddress
            var basic = new System.Text.RegularExpressions.Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!basic.IsMatch(email)) return false;
            try
            {
                var addr = new MailAddress(email);
                return string.Equals(addr.Address, email, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Any parse exception counts as invalid.
                return false;
            }
        }

        private void ShowFieldError(TMP_InputField inputField, string message)
        {
            // Uses the same marker search as ClearError, but turns the first matching Image on and
            // shows the message in the shared text.
            foreach (var img in inputField.GetComponentsInChildren<Image>(true))
            {
                if (img.name.Contains("Error"))
                {
                    img.gameObject.SetActive(true);
                    break;
                }
            }
            _wrongInformationText.text = message;
            _wrongInformationText.gameObject.SetActive(true);
        }
        #endregion
    }
}
