/*
 * Shows a credits image saved on the device if one exists, and otherwise the default credits
 * popup. On Start, TryLoadCreditPage reads the file from persistentDataPath into a runtime
 * texture, stretches it over popupHighRoot and swaps which root is active. OnDestroy frees that
 * texture. The static coroutine TryDownloadCreditPage writes a fetched image to the same path, so
 * a download appears only in an instance that starts after it completes.
 */
using UnityEngine.Networking;
using System.Collections;
using System.IO;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class LegacyCreditsPageHandler : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private GameObject _rootDefaultPopup;
        [SerializeField] private GameObject _rootRuntimeCreditPage;
        [SerializeField] private UITexture _runtimeCreditsUITexture;

        public const string CreditPagePathName = "CreditPage.png";
        public const string CreditPageUrl = "https://assets.example/assets/world/credits.png";

        /// <summary>
        /// Kept only so that Dispose can destroy the texture this component created.
        /// </summary>
        private Texture _loadedCreditTex;

        private void Start()
        {
            TryLoadCreditPage();
        }

        private void OnDestroy()
        {
            Dispose();
        }

        private void TryLoadCreditPage()
        {
            string path = Path.Combine(Application.persistentDataPath, CreditPagePathName);
            if (File.Exists(path))
            {
                byte[] bytes = File.ReadAllBytes(path);
                // LoadImage replaces the 2x2 size with the dimensions of the decoded image.
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(bytes); 
                _loadedCreditTex = tex;

                _runtimeCreditsUITexture.mainTexture = tex;

                // Relative values of 0 on the left and bottom and 1 on the right and top, all with
                // zero offset, make the texture exactly fill popupHighRoot.
                _runtimeCreditsUITexture.leftAnchor.Set(ReferenceManagerSplash.Instance.popupHighRoot, 0f, 0f);
                _runtimeCreditsUITexture.rightAnchor.Set(ReferenceManagerSplash.Instance.popupHighRoot, 1f, 0f);
                
                _runtimeCreditsUITexture.bottomAnchor.Set(ReferenceManagerSplash.Instance.popupHighRoot, 0f, 0f);
                _runtimeCreditsUITexture.topAnchor.Set(ReferenceManagerSplash.Instance.popupHighRoot, 1f, 0f);
                // ResetAnchors and Update make NGUI resolve the new anchor targets and apply them
                // now.
                _runtimeCreditsUITexture.ResetAnchors();
                _runtimeCreditsUITexture.Update();
       
                _rootDefaultPopup.SetActive(false);
                _rootRuntimeCreditPage.SetActive(true);
                
                Debug.Log($"[LegacyCreditsPageHandler]: loaded credit page from = {path}");
            }
            else
            {
                _rootDefaultPopup.SetActive(true);
                _rootRuntimeCreditPage.SetActive(false);
                
                Debug.Log($"[LegacyCreditsPageHandler]: path = '{path}' not found, default credit loaded...");
            }
        }

        private void Dispose()
        {
            if (_loadedCreditTex != null)
            {
                // Textures created at runtime are not freed along with the component, so they are
                // destroyed explicitly.
                Destroy(_loadedCreditTex);
            }
        }

        /// <summary>
        /// Static and instance-free, so any MonoBehaviour can run it through StartCoroutine.
        /// </summary>
        public static IEnumerator TryDownloadCreditPage()
        {
            using UnityWebRequest www = UnityWebRequest.Get(LocalServer.Redirect(CreditPageUrl)); // the server is reached on this machine
            yield return www.SendWebRequest();

            // Any of these three error results is logged, and any previously saved file is left in
            // place.
            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError || www.result == UnityWebRequest.Result.DataProcessingError)
            {
                Debug.LogError($"[LegacyCreditsPageHandler]: download Error = {www.error}");
            }
            else
            {
                string path = Path.Combine(Application.persistentDataPath, CreditPagePathName);

                try
                {
                    byte[] fileData = www.downloadHandler.data;
                    // Overwrites the previous image; the next TryLoadCreditPage call reads this
                    // file.
                    File.WriteAllBytes(path, fileData);
                    Debug.Log($"[LegacyCreditsPageHandler]: credit page successfully updated to {path}");
                }
                catch (IOException ex)
                {
                    Debug.LogError($"[LegacyCreditsPageHandler]: download credit page failed = {ex.Message}");
                }
            }
        }
    }
}
