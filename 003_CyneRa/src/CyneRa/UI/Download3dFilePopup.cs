/*
 * Shows where a downloaded 3D file was saved and opens that folder in Windows Explorer when the
 * path link is clicked. SetData splits the path into folder and file name and keeps the folder for
 * the click handler. Awake turns the input blocker on and adds the click listener; OnDestroy turns
 * the blocker off and removes the listener.
 */
using System.Diagnostics;
using System.IO;
using CyneRa.Legacy;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.UI
{
    public class Download3dFilePopup: UIPopupExtension
    {
        #region Variables
        
        [SerializeField] private Button _downloadPopUpShowTextLink;
        private string savedefaultPathName;
        
        #endregion

        #region Main Methods
        
        public override void Awake()
        {
            base.Awake();
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(true);
            _downloadPopUpShowTextLink.onClick.AddListener(OpenLocalPath);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(false);
            _downloadPopUpShowTextLink.onClick.RemoveListener(OpenLocalPath);
        }
        
        public override void SetData(object dataobj)
        {
            string path = dataobj as string;
            // A null, empty or non-string argument leaves the label unchanged and the folder
            // unset, so the link then does nothing.
            if(string.IsNullOrEmpty(path))
            {
                return;
            }
            // For "C:\Exports\model.obj" the folder is "C:\Exports", and the label shows that
            // folder underlined, then a separator, then "model.obj".
            savedefaultPathName = Path.GetDirectoryName(path);
            //adding link on the downloaded folder path to openfolder
            string fileName = Path.GetFileName(path);
            _downloadPopUpShowTextLink.GetComponentInChildren<TMP_Text>().text = $"<u>{savedefaultPathName}</u>{Path.DirectorySeparatorChar}{fileName}";
        }
        #endregion

        #region Utility Methods

        private void OpenLocalPath()
        {
            if(string.IsNullOrEmpty(savedefaultPathName))
            {
                return;
            }
            // The folder is quoted so that a path containing spaces reaches Explorer as one
            // argument.
            Process.Start("explorer.exe", $"\"{savedefaultPathName}\"");
        }
        #endregion
        
    }
}
