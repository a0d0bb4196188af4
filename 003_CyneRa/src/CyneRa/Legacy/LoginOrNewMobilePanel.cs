/*
 * Shows a localized information popup whose header and body come from two inspector-set keys, and
 * defines a value struct that bundles a local user's name, password, id and root path.
 */
using CyneRa.Utilities;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class LoginOrNewMobilePanel : MonoBehaviour
    {
        /// <summary>
        /// Keys are resolved each time the popup is shown, so changing them in the inspector
        /// changes the popup text.
        /// </summary>
        [SerializeField] private string _headerLocaliseKey;
        [SerializeField] private string _bodyLocaliseKey;

        private void Awake()
        {
        }

        private void Start()
        {
        }

        private void ShowStaySafeOnlinePopup()
        {
            DebugLogUtils.LogRelease("Stay safe online!");
            string header = LanguageManager.Instance.GetTextValue(_headerLocaliseKey);
            string description = LanguageManager.Instance.GetTextValue(_bodyLocaliseKey);
            // The popup's only button is labelled "Ok!" and its callback does nothing.
            PopupManager.Instance.ShowInfoPopup(header, description, "Ok!", delegate { }, PopupType.message, "", false);
        }
    }

    /// <summary>
    /// Every field is public and mutable, and each assignment copies the whole struct, so editing
    /// one copy leaves the others unchanged.
    /// </summary>
    public struct LocalUser
    {
        public LocalUser(string username, string password, int id, string rootPath)
        {
            this.username = username;
            this.password = password;
            this.id = id;
            this.rootPath = rootPath;
        }

        public string username;
        public string password;
        public int id;
        public string rootPath;
    }
}
