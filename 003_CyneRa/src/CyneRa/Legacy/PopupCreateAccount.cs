/*
 * Controls a create-account popup. It checks that the typed username is not blank, trims it, takes
 * the class from the classes popup or the class label, and asks SocialManager to create the
 * account. ShowUsernameTakenError hides the spinner and animates a taken-name message in, and
 * OnTextChanged clears the red border and that message while the user types.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class PopupCreateAccount : MonoBehaviour
    {
        public UIInput usernameUIInput;
        public UnityEngine.GameObject loadingIndicator;
        public UnityEngine.GameObject usernameTakenObj;
        public UnityEngine.GameObject submitButton;
        public UnityEngine.GameObject cancelButton;

        /// <summary>
        /// Border colour captured in Start from the first UIInput's first sprite; OnTextChanged
        /// restores it after a red error mark.
        /// </summary>
        private Color UIInputColor;

        void Start()
        {
            UIInputColor = GetComponentInChildren<UIInput>().GetComponentInChildren<UISprite>().color;
        }

        public void OnTextChanged(UISprite border)
        {
            // Only an exact red border is restored, so other colours set elsewhere are left alone.
            if (border.color == Color.red)
            {
                border.color = UIInputColor;
            }
            if (usernameTakenObj.activeSelf)
            {
                usernameTakenObj.SetActive(false);
            }
        }

        public void OnSubmitCreateStudent()
        {
            if (usernameTakenObj.activeSelf)
            {
                usernameTakenObj.SetActive(false);
            }
            // An empty name marks the border red and sends nothing; a name of only spaces is
            // treated the same way.
            if (string.IsNullOrWhiteSpace(usernameUIInput.value))
            {
                usernameUIInput.gameObject.GetComponentInChildren<UISprite>().color = Color.red;
                return;
            }

            // Prevent a space or enter at the end of the username.
            usernameUIInput.value = usernameUIInput.value.Trim();

            loadingIndicator.SetActive(true);
            string selectedClass = "";

            // Depending if the create/edit popup is currently active/inactive, then retrieve 
            // the value from the right text box.
            if (LoginManager.Instance.classesPopup.gameObject.activeSelf)
            {
                selectedClass = LoginManager.Instance.classesPopup.value;

                // The popup's "All Classes" entry is sent as the class "General".
                if (selectedClass == "All Classes")
                {
                    selectedClass = "General";
                }
            }
            else
            {
                selectedClass = LoginManager.Instance.classNameLabel.text;
            }

            // The loading indicator stays on after this call; ShowUsernameTakenError is the shown
            // code that turns it off.
            SocialManager.Instance.CreateAccountWithUsername(usernameUIInput.value, "", LoginManager.Instance.gameObject, SocialManager.Instance.m_sGroupUsername, selectedClass);
        }

        public void ShowUsernameTakenError()
        {
            loadingIndicator.SetActive(false);
            // The message starts at zero scale and grows to full size over one second with an
            // easeOutBack ease, which overshoots slightly.
            usernameTakenObj.transform.localScale = Vector3.zero;
            usernameTakenObj.SetActive(true);
            iTween.ScaleTo(usernameTakenObj, iTween.Hash("scale", Vector3.one, "time", 1.0f, "easetype", "easeOutBack"));
        }

        public void EnableDisableColliders(bool enable)
        {
            // Toggles BoxColliders on this object and its active descendants, because
            // GetComponentsInChildren skips inactive objects by default.
            BoxCollider[] colliders = GetComponentsInChildren<BoxCollider>();
            foreach (BoxCollider box in colliders)
            {
                box.enabled = enable;
            }
        }
    }
}
